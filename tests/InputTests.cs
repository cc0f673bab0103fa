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
	[InlineData(KeyCode.DownArrow, 0x08L)]
	[InlineData(KeyCode.LeftArrow, 0x80L)]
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

	// On the field (title -> New Game -> Normal, see FieldTests) each held arrow walks the party its
	// own way (icade_joy_tbl, 81.cs); a tap then walks it to a tile from off the 18-px grid (33.cs hosei).
	[Fact]
	public void On_the_field_each_arrow_walks_its_way_and_a_tap_walks_to_the_tile()
	{
		object app = App;
		int Pha() { return (int)Priv.Get(app, "gamPha"); }
		int[] Pos() { int i = (int)Priv.Get(app, "plyIdx"); return new int[] { ((short[])Priv.Get(app, "gchr_x"))[i], ((short[])Priv.Get(app, "gchr_y"))[i] }; }
		void Press(KeyCode k) { Input.host_key(k, true); Host.Frame(); Input.host_key(k, false); Host.Frame(); }
		Frames(120);
		Touch(480, 320, TouchPhase.Began); Touch(480, 320, TouchPhase.Ended);	// the notice
		Frames(20);
		Press(KeyCode.UpArrow); Press(KeyCode.Return);							// the analytics question
		for (int i = 0; i < 600 && !Font.requested.ToString().Contains("New Game"); i++) Host.Frame();
		Touch(331, 434, TouchPhase.Began); Touch(331, 434, TouchPhase.Ended);	// New Game
		Frames(20);
		Touch(480, 434, TouchPhase.Began); Touch(480, 434, TouchPhase.Ended);	// Normal
		for (int i = 0; i < 300 && (Pha() != 13 || (int)Priv.Get(g, "coroutine_pha") != 0); i++) Host.Frame();
		Frames(65);
		for (int i = 0; i < 20 && (int)Priv.Get(app, "scr_msg_wait") != 0; i++) { Press(KeyCode.Return); Frames(60); }
		Assert.Equal(new[] { 900, 900 }, Pos());		// tile (15,15)
		foreach (var (key, dx, dy) in new[] { (KeyCode.UpArrow, 0, -1), (KeyCode.DownArrow, 0, 1), (KeyCode.LeftArrow, -1, 0), (KeyCode.RightArrow, 1, 0) }) {
			int[] p0 = Pos();
			Input.host_key(key, true);
			Frames(5);
			Input.host_key(key, false);
			Frames(5);
			Assert.Equal(new[] { dx, dy }, new[] { System.Math.Sign(Pos()[0] - p0[0]), System.Math.Sign(Pos()[1] - p0[1]) });
		}
		Assert.NotEqual(0, Pos()[1] % 18);
		int sx = (int)Priv.Get(app, "scr_x"), sy = (int)Priv.Get(app, "scr_y");
		Touch(1050 - sx, 810 - sy, TouchPhase.Began); Touch(1050 - sx, 810 - sy, TouchPhase.Ended);	// tile (17,13)
		Frames(60);
		Assert.Equal(new[] { 17 * 60, 13 * 60 }, Pos());
	}
}
