using System;
using UnityEngine;
using Xunit;

// The script files (src/Resources: emstr_000 common + emstr_001 world / emstr_002 town, text through
// the sjis table) as the field runs them from New Game: the dispatcher on scr_hensu[0], the opening
// message, a talk, the flag event, the warp, the shop keeper and the event battle.
public class ScriptTests
{
	readonly gameSystem g = Priv.Boot();

	object App { get { return Priv.Get(g, "gameLibWork"); } }
	int Pha { get { return (int)Priv.Get(App, "gamPha"); } }
	short[] H { get { return (short[])Priv.Get(App, "scr_hensu"); } }
	sbyte[] F { get { return (sbyte[])Priv.Get(App, "scr_flg"); } }
	string Line0 { get { return ((string[])Priv.Get(App, "scr_msg"))[0]; } }
	string Log { get { return string.Join("/", (string[])Priv.Get(App, "scr_keep_msg")); } }

	void Until(Func<bool> c) { for (int i = 0; i < 2000 && !c(); i++) Host.Frame(); Assert.True(c(), "pha " + Pha); }
	void Key(KeyCode k, int frames) { Input.host_key(k, true); for (int i = 0; i < frames; i++) Host.Frame(); Input.host_key(k, false); Host.Frame(); }
	// OK until c holds (a press may fall in the frames a new window or a step ignores keys)
	void Ok(Func<bool> c) { for (int i = 0; i < 20 && !c(); i++) { Key(KeyCode.Return, 1); Host.Frame(); } Assert.True(c()); }
	// the first press shows the whole page, the next one turns it
	void Page() { string l = Line0; Ok(() => Line0 != l); }
	bool Has(int key) { return ((long[,])Priv.Get(g, "sys_button_key"))[key, 0] != -1; }
	void TapKey(int key)
	{
		long[,] k = (long[,])Priv.Get(g, "sys_button_key");
		float x = k[key, 0] + k[key, 2] / 2, y = Screen.height - (k[key, 1] + k[key, 3] / 2);
		Input.host_touch(0, x, y, TouchPhase.Began); Host.Frame();
		Input.host_touch(0, x, y, TouchPhase.Ended); Host.Frame();
	}
	void Put(int x, int y, int muki) { Priv.Call(g, "chara_worp", App, (short)(x * 60), (short)(y * 60), (sbyte)muki); Host.Frame(); }

	// first run: the notice, the analytics question, the title's New Game, Easy; the field starts
	// with the opening message
	void NewGame()
	{
		Until(() => Pha == 79 && Has(12));
		Ok(() => Pha != 79);
		Until(() => Pha == 111 && Has(12));
		for (int i = 0; i < 9 && Pha == 111; i++) TapKey(12);		// the first answer
		Until(() => Pha == 7 && Has(12));
		TapKey(12);		// New Game
		Until(() => Pha == 57 && Has(12));
		for (int i = 0; i < 9 && Pha == 57; i++) TapKey(12);		// Easy
		Until(() => Pha == 13 && Line0 != "");
	}

	void PastOpening() { NewGame(); Page(); Page(); Until(() => H[0] == 0 && F[36] == 0 && (int)Priv.Get(App, "scr_msg_idx") == -1); }

	[Fact]
	public void Opening_message_shows_on_the_first_map()
	{
		NewGame();
		Assert.Equal("Welcome, traveler.", Line0);
		Page();
		Assert.Equal("The town lies north.", Line0);
		Page();
		Assert.Contains("talk to people with OK./The town lies north.", Log);
		Assert.Equal(1, F[100]);		// shown once: the map entry skips it from now on
	}

	[Fact]
	public void Talk_shows_the_npc_pages_and_frees_the_player()
	{
		PastOpening();
		Put(13, 13, 1);		// below the talker, facing up
		Ok(() => Line0 != "");
		Assert.Equal(1, H[3]);
		Assert.Equal("Hello there!", Line0);
		Page();
		Assert.Equal("There is an old stone", Line0);
		Page();
		Until(() => H[3] == 0 && F[36] == 0);
		Assert.Contains("Hello there!/There is an old stone/south of here.", Log);
	}

	[Fact]
	public void Stepping_on_the_stone_sets_its_flag_and_changes_the_talk()
	{
		PastOpening();
		Assert.Equal(0, F[101]);
		Put(13, 17, 0);
		Input.host_key(KeyCode.RightArrow, true);
		Until(() => Line0 != "");
		Input.host_key(KeyCode.RightArrow, false);
		Assert.Equal(1, F[101]);
		Assert.Equal("The stone clicks.", Line0);
		Page();
		Until(() => F[36] == 0);
		Assert.Equal(0, ((int[])Priv.Get(App, "gchr_flg"))[2]);	// the stone's block needs flag 101 at 0
		Put(13, 13, 1);
		Ok(() => Line0 != "");
		Assert.Equal("So you found the stone.", Line0);
	}

	[Fact]
	public void Door_warps_to_the_town_where_the_shop_keeper_opens_the_shop()
	{
		PastOpening();
		Put(18, 13, 1);
		Key(KeyCode.UpArrow, 10);		// onto the town entrance (18,12)
		Until(() => Pha == 13 && H[299] == 1 && (int)Priv.Get(App, "eveChrCnt") == 3);
		Assert.Equal(9 * 60, ((short[])Priv.Get(App, "gchr_x"))[0]);
		Put(12, 11, 1);		// below the shop keeper
		Ok(() => Line0 != "");
		Assert.Equal("Welcome to my shop!", Line0);
		Page();
		Until(() => H[301] == 1);
		Assert.Equal(3, H[276]);
	}

	[Fact]
	public void Monster_talk_starts_the_event_battle()
	{
		PastOpening();
		Put(20, 12, 0);		// left of the monster
		Ok(() => Line0 != "");
		Assert.Equal("Grr! A monster attacks!", Line0);
		Page();
		Until(() => Pha == 32 || Pha == 49);
		Assert.Equal(61, H[317]);
	}

	[Fact]
	public void Engine_events_outside_the_scripts_kinds_just_end()
	{
		PastOpening();
		H[3] = 25; H[0] = 1; F[36] = 1;		// e.g. the shop's own requests (31.cs:368)
		Host.Frame();
		Assert.Equal(new[] { 0, 0, 0 }, new int[] { H[0], H[3], F[36] });
	}

	[Fact]
	public void Text_bytes_map_through_the_sjis_table_and_unlisted_codes_drop()
	{
		sbyte[] b = { (sbyte)'H', (sbyte)'i', (sbyte)'!', 0x7f, (sbyte)'Z' };
		Assert.Equal("Hi!", Priv.Call(g, "sjis_to_unicode", b, 0, b.Length));
	}
}
