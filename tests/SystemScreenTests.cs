using System;
using System.IO;
using UnityEngine;
using Xunit;

// The system screens from the program's start (gameSystem.sys_data.cs): the options and their
// save, the purchase screens behind the licence check, the trophies, the title links and the
// back key's dialog on the field.
public class SystemScreenTests
{
	gameSystem g = Priv.Boot();

	object App { get { return Priv.Get(g, "gameLibWork"); } }
	int A(string n) { return Convert.ToInt32(Priv.Get(App, n)); }
	int Pha { get { return A("gamPha"); } }
	sbyte[] Sys { get { return (sbyte[])Priv.Get(App, "sys_save"); } }
	int G(string n) { return Convert.ToInt32(Priv.Get(g, n)); }
	int Depth { get { return G("delegate_idx"); } }
	string Text { get { return Font.requested.ToString(); } }
	string Line0 { get { return ((string[])Priv.Get(App, "scr_msg"))[0]; } }

	void Until(Func<bool> c) { for (int i = 0; i < 2000 && !c(); i++) Host.Frame(); Assert.True(c(), "pha " + Pha); }
	void Key(KeyCode k) { Input.host_key(k, true); Host.Frame(); Input.host_key(k, false); Host.Frame(); }
	void Press(KeyCode k, Func<bool> c) { for (int i = 0; i < 20 && !c(); i++) { Key(k); Host.Frame(); } Assert.True(c(), k + " pha " + Pha); }
	bool Has(int key) { return ((long[,])Priv.Get(g, "sys_button_key"))[key, 0] != -1; }
	void Touch(float x, float y)
	{
		Input.host_touch(0, x, Screen.height - y, TouchPhase.Began); Host.Frame();
		Input.host_touch(0, x, Screen.height - y, TouchPhase.Ended); Host.Frame();
	}

	// taps sys key `key` until c holds (the first tap may only move the cursor)
	void Tap(int key, Func<bool> c)
	{
		for (int i = 0; i < 9 && !c(); i++) {
			Until(() => Has(key));
			long[,] k = (long[,])Priv.Get(g, "sys_button_key");
			Touch(k[key, 0] + k[key, 2] / 2, k[key, 1] + k[key, 3] / 2);
		}
		Assert.True(c(), "pha " + Pha);
	}

	// taps the game's point (x,y) until c holds
	void TapAt(int x, int y, Func<bool> c)
	{
		for (int i = 0; i < 9 && !c(); i++) Touch(x, y);
		Assert.True(c(), "pha " + Pha);
	}

	// the first run's notice and analytics question (answered "send"), then the title menu
	void ToTitle()
	{
		Until(() => Pha == 79 && Has(12));
		Press(KeyCode.Return, () => Pha != 79);
		Until(() => Pha == 111 && Has(13));
		Tap(13, () => Pha != 111);
		Until(() => Pha == 7 && A("fade_cnt") == 0 && Has(12));
	}

	// New Game, Easy, then the opening pages
	void NewGame()
	{
		Tap(12, () => Pha == 57);
		Tap(12, () => Pha != 57);
		Until(() => Pha == 13 && Line0 != "");
		for (int i = 0; i < 2; i++) { string l = Line0; Press(KeyCode.Return, () => Line0 != l); }
		Until(() => ((short[])Priv.Get(App, "scr_hensu"))[0] == 0 && A("scr_msg_idx") == -1);
	}

	[Fact]
	public void Option_change_is_saved_and_read_back_at_the_next_start()
	{
		ToTitle();
		Tap(15, () => Pha == 19);						// Option
		Until(() => A("menu_act_time") == 0);
		Key(KeyCode.RightArrow);						// BGM volume 50 -> 51
		Assert.Equal(51, Sys[2]);
		Assert.Equal(0.51f, Slb.SndDrv.vol_bgm, 3);
		Press(KeyCode.DownArrow, () => A("selOpt") == 2);
		Press(KeyCode.RightArrow, () => A("selOptSta") == 5);	// next page: rows 5-9
		Press(KeyCode.DownArrow, () => A("selOpt") == 7);		// vibration
		Press(KeyCode.Return, () => Sys[3] == 0);				// on -> off
		Press(KeyCode.Escape, () => Pha == 7);			// back to the title: saved

		Slb.SndDrv.vol_set(1, 1, 1);
		g = Host.Boot();								// a restart on the same save folder
		Until(() => Pha == 9 || Pha == 2);				// the notice is not asked again
		Assert.Equal(0, Sys[3]);
		Assert.Equal(51, Sys[2]);
		Assert.Equal(0.51f, Slb.SndDrv.vol_bgm, 3);
	}

	[Fact]
	public void Title_links_reach_the_stand_ins_and_review_is_shut_by_the_check()
	{
		ToTitle();
		Assert.True(Binding.news_open);								// the news banner
		Assert.DoesNotContain("Review", Text);						// not genuine: no purchase screens
		Assert.False(Has(17));
		Tap(gameSystem.KEY_LADDER, () => Binding.otoiawase_cnt > 0);	// Contact
		Until(() => Pha == 7 && A("fade_cnt") == 0);
		Tap(gameSystem.KEY_MANUVA, () => Pha == 101);					// Facebook: the page or back
		Tap(12, () => Binding.web_page != null);
		Assert.StartsWith("fb://", Binding.web_page);
		Until(() => Pha == 7);
		Assert.Null(Application.opened_url);
	}

	[Fact]
	public void A_step_past_the_counter_unlocks_a_trophy_and_signing_in_reports_it()
	{
		Services.Gpg.signed_in = false;
		Services.Gpg.achievement.Clear();
		ToTitle();
		NewGame();
		short[] h = (short[])Priv.Get(App, "scr_hensu");
		Priv.Call(g, "sint_set", App, h, 1097, 9999);				// one step short of rank 1
		Input.host_key(KeyCode.UpArrow, true);
		Until(() => Text.Contains("Rank 1 reached."));				// the banner
		Input.host_key(KeyCode.UpArrow, false);
		Assert.Contains("Steps walked", Text);
		Assert.Equal(1, ((sbyte[])Priv.Get(App, "scr_flg"))[160]);
		Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("GAME_SAVE_DIR"), "gc_save")));

		Press(KeyCode.RightShift, () => A("mnuFlg") == 0x20 && Has(20));	// menu, system, trophies
		Until(() => A("menu_act_time") == 0);
		Tap(20, () => Depth == 1);
		Tap(15, () => Depth == 2);
		Assert.Contains("Steps walked", Text);						// the record list
		Tap(gameSystem.KEY_DIR_30, () => Services.Gpg.signed_in);	// sign in
		Tap(gameSystem.KEY_DIR_29, () => Services.Gpg.show_cnt > 0);	// the achievements
		Assert.Equal(100f, Services.Gpg.achievement["trophy_09"]);
		Assert.Single(Services.Gpg.achievement);
	}

	[Fact]
	public void Back_key_on_the_field_asks_and_returns_to_the_title()
	{
		ToTitle();
		NewGame();
		Press(KeyCode.Escape, () => Text.Contains("Return to title?"));
		Tap(12, () => A("game_end_flg") == 5);						// yes: the closing effect
		Until(() => Pha == 7);
	}
}
