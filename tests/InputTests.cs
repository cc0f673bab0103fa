using UnityEngine;
using Xunit;

// Input through the first commit's chain (onTouchEvent, sys_touch_ctrl, key_ctrl, icade_key_ctrl, key_proc)
// on the first-run notice (gamPha 79), which takes a tap on its button or OK (joyTrg & 0x1400) after 3 s.
public class InputTests : Play
{
	long J(string name) { return (long)Priv.Get(App, name); }
	void Touch(int x, int y, TouchPhase ph) { Input.host_touch(0, x, Screen.height - y, ph); Host.Frame(); }

	[Fact]
	public void Held_arrow_gives_its_direction_and_triggers_once()
	{
		Frames(20);
		Input.host_key(KeyCode.LeftArrow, true);
		Host.Frame();
		Assert.Equal(new[] { 0x80L, 0x80, 0x80 }, new[] { J("joy"), J("joyTrg"), J("joyNowTrg") });
		Host.Frame();
		Assert.Equal(new[] { 0x80L, 0, 0 }, new[] { J("joy"), J("joyTrg"), J("joyNowTrg") });
		Input.host_key(KeyCode.LeftArrow, false);
		Host.Frame();
		Assert.Equal(0, J("joy"));
	}

	[Fact]
	public void Return_is_ok_once_and_closes_the_notice()
	{
		Until(() => Has(12));
		Input.host_key(KeyCode.Return, true);
		Host.Frame();
		Assert.Equal(0x400, J("joyTrg"));
		Assert.Equal(5, A("genCnt"));
		Host.Frame();
		Assert.Equal(new[] { 0x400L, 0, 0 }, new[] { J("joy"), J("joyTrg"), J("joyNowTrg") });
		Input.host_key(KeyCode.Return, false);
		Host.Frame();
	}

	[Fact]
	public void Tap_on_the_notice_presses_then_triggers_on_release()
	{
		Until(() => Has(12));
		Touch(480, 320, TouchPhase.Began);
		Assert.Equal(new[] { 0x1000L, 0, 0x1000 }, new[] { J("joy"), J("joyTrg"), J("joyNowTrg") });
		Touch(480, 320, TouchPhase.Ended);
		Assert.Equal(0x1000, J("joyTrg"));
		Assert.Equal(5, A("genCnt"));
	}

	// old_mv_x holds the x of each pointer slot that is down, -1 for one that is up
	[Fact]
	public void Lifting_one_finger_releases_its_slot_alone()
	{
		Until(() => Has(12));
		Touch(100, 100, TouchPhase.Began);
		Input.host_touch(1, 480, Screen.height - 320, TouchPhase.Began);
		Host.Frame();
		Assert.Equal(new[] { 100, 480, -1 }, (int[])Priv.Get(g, "old_mv_x"));
		Touch(100, 100, TouchPhase.Ended);
		Assert.Equal(new[] { -1, 480, -1 }, (int[])Priv.Get(g, "old_mv_x"));
		Input.host_touch(1, 480, Screen.height - 320, TouchPhase.Ended);
		Host.Frame();
		Assert.Equal(new[] { -1, -1, -1 }, (int[])Priv.Get(g, "old_mv_x"));
	}
}
