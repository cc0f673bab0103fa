using System;
using UnityEngine;
using Xunit;

// A player at the program's start on a fresh save folder: the host's frames, keys and taps, and the
// game state the tests read. Each test class gets a new boot.
public abstract class Play
{
	protected gameSystem g = Priv.Boot();

	protected object App { get { return Priv.Get(g, "gameLibWork"); } }
	protected int A(string n) { return Convert.ToInt32(Priv.Get(App, n)); }
	protected int G(string n) { return Convert.ToInt32(Priv.Get(g, n)); }
	protected int Pha { get { return A("gamPha"); } }
	protected short[] H { get { return (short[])Priv.Get(App, "scr_hensu"); } }
	protected sbyte[] F { get { return (sbyte[])Priv.Get(App, "scr_flg"); } }
	protected string Line0 { get { return ((string[])Priv.Get(App, "scr_msg"))[0]; } }
	protected string Text { get { return Font.requested.ToString(); } }
	protected int Depth { get { return G("delegate_idx"); } }
	protected int[] Pos { get { int i = A("plyIdx"); return new int[] { ((short[])Priv.Get(App, "gchr_x"))[i], ((short[])Priv.Get(App, "gchr_y"))[i] }; } }
	protected int Gold { get { return (int)Priv.Call(g, "sint_get", App, H, 308); } }
	protected string Log { get { return string.Join("/", (string[])Priv.Get(App, "scr_keep_msg")); } }
	protected int BtlPha { get { return Convert.ToInt32(Priv.Get(App, "btl_pha")); } }

	protected static void Frames(int n) { for (int i = 0; i < n; i++) Host.Frame(); }
	protected void Until(Func<bool> c, int n = 2000) { for (int i = 0; i < n && !c(); i++) Host.Frame(); Assert.True(c(), "pha " + Pha); }
	protected static void Key(KeyCode k) { Input.host_key(k, true); Host.Frame(); Input.host_key(k, false); Host.Frame(); }
	// a key held for n frames
	protected static void Hold(KeyCode k, int n) { Input.host_key(k, true); Frames(n); Input.host_key(k, false); Host.Frame(); }
	// a key until c holds (a press may fall in the frames a new screen ignores keys)
	protected void Press(KeyCode k, Func<bool> c) { for (int i = 0; i < 20 && !c(); i++) { Key(k); Host.Frame(); } Assert.True(c(), k + " pha " + Pha); }
	protected void Ok(Func<bool> c) { Press(KeyCode.Return, c); }
	// the first OK shows the whole page, the next one turns it
	protected void Page() { string l = Line0; Ok(() => Line0 != l); }
	protected static void Tap(float x, float y)
	{
		y = Screen.height - y;
		Input.host_touch(0, x, y, TouchPhase.Began); Input.host_mouse(x, y, true); Host.Frame();
		Input.host_touch(0, x, y, TouchPhase.Ended); Input.host_mouse(x, y, false); Host.Frame();
	}
	protected bool Has(int key) { return ((long[,])Priv.Get(g, "sys_button_key"))[key, 0] != -1; }
	protected void TapKey(int key)
	{
		long[,] k = (long[,])Priv.Get(g, "sys_button_key");
		Tap(k[key, 0] + k[key, 2] / 2, k[key, 1] + k[key, 3] / 2);
	}
	// taps sys key `key` until c holds (the first tap may only move the cursor)
	protected void TapKey(int key, Func<bool> c)
	{
		for (int i = 0; i < 9 && !c(); i++) { Until(() => Has(key)); TapKey(key); }
		Assert.True(c(), "pha " + Pha);
	}
	// taps the map tile (tx,ty) on the screen
	protected void TapTile(int tx, int ty) { Tap(tx * 60 + 30 - A("scr_x"), ty * 60 + 30 - A("scr_y")); }
	// until the map is loaded and its script has placed the party
	protected void WaitField() { Until(() => Pha == 13 && G("coroutine_pha") == 0 && A("worpFlg") == 0); Frames(5); }

	// the first run's notice and analytics question (answered "send"), then the title menu
	protected void ToTitle()
	{
		Until(() => Pha == 79 && Has(12));
		Ok(() => Pha != 79);
		Until(() => Pha == 111 && Has(13));
		TapKey(13, () => Pha != 111);
		Until(() => Pha == 7 && A("fade_cnt") == 0 && Has(12));
	}

	// New Game at a level (0 Easy, 1 Normal), the field starts with the opening message
	protected void Opening(int level = 0)
	{
		ToTitle();
		TapKey(12, () => Pha == 57);
		TapKey(12 + level, () => Pha != 57);
		Until(() => Pha == 13 && Line0 != "");
	}

	// walks to and fro in the world's encounter area (x 20..25, y 16..19) until a group meets the party
	protected void Encounter()
	{
		for (int i = 0; i < 80 && Pha == 13; i++) {
			TapTile(21 + i % 2 * 3, 17);
			for (int j = 0; j < 90 && Pha == 13; j++) Host.Frame();
		}
		Assert.True(Command());
	}
	// until the party's command input (true) or the battle is over
	protected bool Command()
	{
		Until(() => (Pha == 34 && BtlPha == 2 && A("command_ini_wait_time") == 0) || Pha == 37 || Pha == 39 || Pha == 13, 3000);
		return Pha == 34;
	}
	// the other commands (850,270), then guard (764,270)
	protected void Guard() { Tap(850, 270); Frames(3); Tap(764, 270); }

	// ... and its two pages closed: the party stands at the world's start (15,15)
	protected void NewGame(int level = 0)
	{
		Opening(level);
		Page();
		Page();
		Until(() => H[0] == 0 && F[36] == 0 && A("scr_msg_idx") == -1);
		Frames(30);		// the field's key wait after a message
	}
}
