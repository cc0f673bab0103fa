using UnityEngine;
using Xunit;

// Input through the first commit's chain (onTouchEvent, sys_touch_ctrl, key_ctrl, icade_key_ctrl, key_proc)
// on the first-run notice (gamPha 79), which takes a tap on its button or OK (joyTrg & 0x1400) after 3 s.
public class InputTests
{
	readonly gameSystem g = Priv.Boot();

	object App { get { return Priv.Get(g, "gameLibWork"); } }
	long J(string name) { return (long)Priv.Get(App, name); }
	void Frames(int n) { for (int i = 0; i < n; i++) Host.Frame(); }
	void Touch(int x, int y, TouchPhase ph) { Input.host_touch(0, x, Screen.height - y, ph); Host.Frame(); }
	void ToNoticeButton() { while (((long[,])Priv.Get(g, "sys_button_key"))[12, 0] == -1) Host.Frame(); }

	[Theory]
	[InlineData(KeyCode.UpArrow, 0x01L)]
	[InlineData(KeyCode.RightArrow, 0x40L)]
	public void Held_arrow_gives_its_direction_and_triggers_once(KeyCode key, long bit)
	{
		Frames(20);
		Input.host_key(key, true);
		Host.Frame();
		Assert.Equal(new[] { bit, bit, bit }, new[] { J("joy"), J("joyTrg"), J("joyNowTrg") });
		Host.Frame();
		Assert.Equal(new[] { bit, 0, 0 }, new[] { J("joy"), J("joyTrg"), J("joyNowTrg") });
		Input.host_key(key, false);
		Host.Frame();
		Assert.Equal(0, J("joy"));
	}

	[Fact]
	public void Return_is_ok_once_and_closes_the_notice()
	{
		ToNoticeButton();
		Input.host_key(KeyCode.Return, true);
		Host.Frame();
		Assert.Equal(0x400, J("joyTrg"));
		Assert.Equal(5, (int)Priv.Get(App, "genCnt"));
		Host.Frame();
		Assert.Equal(new[] { 0x400L, 0, 0 }, new[] { J("joy"), J("joyTrg"), J("joyNowTrg") });
		Input.host_key(KeyCode.Return, false);
		Host.Frame();
	}

	[Theory]
	[InlineData(130, 120, 1L << 17)]	// inside the button at (100,100) 60x40
	[InlineData(300, 120, 0L)]
	public void Tap_presses_the_button_under_it(int x, int y, long bit)
	{
		Frames(20);
		Priv.Call(g, "sys_key_req", 17, 100, 100, 60, 40, 0, 0);
		Touch(x, y, TouchPhase.Began);
		Assert.Equal(new[] { bit, bit }, new[] { J("joy"), J("joyNowTrg") });
		Touch(x, y, TouchPhase.Ended);
	}

	[Fact]
	public void Tap_on_the_notice_presses_then_triggers_on_release()
	{
		ToNoticeButton();
		Touch(480, 320, TouchPhase.Began);
		Assert.Equal(new[] { 0x1000L, 0, 0x1000 }, new[] { J("joy"), J("joyTrg"), J("joyNowTrg") });
		Touch(480, 320, TouchPhase.Ended);
		Assert.Equal(0x1000, J("joyTrg"));
		Assert.Equal(5, (int)Priv.Get(App, "genCnt"));
	}
}
