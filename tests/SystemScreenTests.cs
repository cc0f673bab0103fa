using System;
using System.IO;
using UnityEngine;
using Xunit;

// The system screens from the program's start (gameSystem.sys_data.cs): the options and their
// save, the help pages, the purchase screens behind the licence check, the trophies, the title
// links and the back key's dialog on the field.
public class SystemScreenTests : Play
{
	sbyte[] Sys { get { return (sbyte[])Priv.Get(App, "sys_save"); } }

	[Fact]
	public void Option_change_is_saved_and_read_back_at_the_next_start()
	{
		ToTitle();
		TapKey(15, () => Pha == 19);					// Option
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

	// the title's Help: a topic's page draws its picture (the #000 line: set_004's first pattern)
	// and pages down past its first 15 lines
	[Fact]
	public void Help_topic_draws_its_picture_and_pages()
	{
		ToTitle();
		TapKey(13, () => Pha == 18);					// Help
		Until(() => A("menu_act_time") == 0);
		TapKey(12, () => A("sys_menu_pha") == 1);		// "Moving"
		Until(() => Text.Contains("Tap a place to walk there,") && Texture.used.Contains("eset_004"));
		Assert.Equal(0, A("help_idx_sta"));
		Press(KeyCode.RightArrow, () => A("help_idx_sta") > 0);	// a page down: to the last line
		Assert.Equal((18 - 15) * 30, A("help_idx_sta"));	// 18 lines
		Frames(2);
		Assert.Contains("on the world map.", Text);
	}

	[Fact]
	public void Title_links_reach_the_stand_ins_and_review_is_shut_by_the_check()
	{
		ToTitle();
		Assert.True(Binding.news_open);								// the news banner
		Assert.DoesNotContain("Review", Text);						// not genuine: no purchase screens
		Assert.False(Has(17));
		TapKey(gameSystem.KEY_LADDER, () => Binding.otoiawase_cnt > 0);	// Contact
		Until(() => Pha == 7 && A("fade_cnt") == 0);
		TapKey(gameSystem.KEY_MANUVA, () => Pha == 101);					// Facebook: the page or back
		TapKey(12, () => Binding.web_page != null);
		Assert.StartsWith("fb://", Binding.web_page);
		Until(() => Pha == 7);
		Assert.Null(Application.opened_url);
	}

	void Trophies()
	{
		Press(KeyCode.RightShift, () => A("mnuFlg") == 0x20 && Has(20));	// menu, system, trophies
		Until(() => A("menu_act_time") == 0);
		TapKey(20, () => Depth == 1);
		TapKey(15, () => Depth == 2);
	}

	// a restart on the same save folder: the new process starts signed out, with no report yet
	void Restart()
	{
		Services.Gpg.signed_in = false;
		Services.Gpg.achievement.Clear();
		g = Host.Boot();
		Until(() => Pha == 7 && A("fade_cnt") == 0 && Has(12));
	}

	// the stone's message sets trophy 0 through the script's trophy codes (2996/2997); the sign-in
	// is kept in the system save, so the next start signs in again by itself until a sign-out
	[Fact]
	public void The_stone_unlocks_a_trophy_and_signing_in_reports_it()
	{
		Services.Gpg.signed_in = false;
		Services.Gpg.achievement.Clear();
		NewGame();
		TapTile(14, 17);											// onto the stone
		Until(() => Text.Contains("A chapter of the story is done."));	// the banner
		Assert.Contains("Story 1", Text);
		Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("GAME_SAVE_DIR"), "gc_save")));
		Page();
		Until(() => F[36] == 0);
		Frames(30);

		Trophies();
		Assert.Contains("Steps walked", Text);						// the record list
		TapKey(gameSystem.KEY_DIR_30, () => Services.Gpg.signed_in);	// sign in
		TapKey(gameSystem.KEY_DIR_29, () => Services.Gpg.show_cnt > 0);	// the achievements
		Assert.Equal(100f, Services.Gpg.achievement["trophy_00"]);
		Assert.Single(Services.Gpg.achievement);

		Restart();
		Assert.True(Services.Gpg.signed_in);
		TapKey(24, () => Pha != 7);								// Continue
		WaitField();
		Trophies();
		TapKey(gameSystem.KEY_DIR_29, () => Services.Gpg.achievement.Count > 0);
		Assert.Equal(100f, Services.Gpg.achievement["trophy_00"]);
		TapKey(gameSystem.KEY_DIR_30, () => !Services.Gpg.signed_in);	// sign out

		Restart();
		Frames(30);
		Assert.False(Services.Gpg.signed_in);
	}

	[Fact]
	public void Back_key_on_the_field_asks_and_returns_to_the_title()
	{
		NewGame();
		Press(KeyCode.Escape, () => Text.Contains("Return to title?"));
		TapKey(12, () => A("game_end_flg") == 5);						// yes: the closing effect
		Until(() => Pha == 7);
	}
}
