using System;
using UnityEngine;
using Xunit;

// Battles, from a new game: an encounter on the world map (walking in the encounter area x 20..25,
// y 16..19), the commands (attack, skill, item, escape, auto), the result back on the field, game
// over with retry and title, the script's event battle; and the damage and hit rules they rest on.
// Command buttons (btl_cock_draw): attack (700,420), other (850,270) -> skill (850,400),
// item (720,400), guard (764,270); auto (30,370); escape (850,20). OK (Return) picks the
// selected skill, item or target.
public class BattleTests
{
	readonly gameSystem g = Priv.Boot();

	object App { get { return Priv.Get(g, "gameLibWork"); } }
	int Pha { get { return (int)Priv.Get(App, "gamPha"); } }
	int BtlPha { get { return (sbyte)Priv.Get(App, "btl_pha"); } }
	int[] Hp { get { return (int[])Priv.Get(App, "btl_chr_hp"); } }
	short[] Hensu { get { return (short[])Priv.Get(App, "scr_hensu"); } }
	int PlyX { get { return ((short[])Priv.Get(App, "gchr_x"))[(int)Priv.Get(App, "plyIdx")]; } }
	int PlyY { get { return ((short[])Priv.Get(App, "gchr_y"))[(int)Priv.Get(App, "plyIdx")]; } }
	int Gold { get { return (int)Priv.Call(g, "sint_get", App, Hensu, 308); } }

	static void Frames(int n) { for (int i = 0; i < n; i++) Host.Frame(); }
	static void Tap(int x, int y)
	{
		Input.host_touch(0, x, Screen.height - y, TouchPhase.Began); Input.host_mouse(x, Screen.height - y, true); Host.Frame();
		Input.host_touch(0, x, Screen.height - y, TouchPhase.Ended); Input.host_mouse(x, Screen.height - y, false); Host.Frame();
	}
	static void Press(KeyCode k) { Input.host_key(k, true); Host.Frame(); Input.host_key(k, false); Host.Frame(); }
	static bool Until(Func<bool> c, int n) { for (int i = 0; i < n && !c(); i++) Host.Frame(); return c(); }
	void TapTile(int tx, int ty) { Tap(tx * 60 + 30 - (int)Priv.Get(App, "scr_x"), ty * 60 + 30 - (int)Priv.Get(App, "scr_y")); }

	// Title -> New Game -> Normal -> the world map, opening pages closed (as FieldTests)
	void NewGame()
	{
		Frames(120);
		Tap(480, 320);
		Frames(20);
		Press(KeyCode.UpArrow);
		Press(KeyCode.Return);
		Until(() => Font.requested.ToString().Contains("New Game"), 600);
		Tap(331, 434);
		Frames(20);
		Tap(480, 434);
		Until(() => Pha == 13 && (int)Priv.Get(g, "coroutine_pha") == 0, 300);
		Frames(65);
		for (int i = 0; i < 20 && (int)Priv.Get(App, "scr_msg_wait") != 0; i++) {
			Press(KeyCode.Return);
			Frames(60);
		}
	}

	// a battle with group grp where the party stands, as an encounter sets it up (20.cs:660, 13.cs:362)
	void Battle(int grp)
	{
		Hensu[317] = (short)grp;
		Priv.Set(App, "gamPha", 32);
		Command();
	}
	// until the party's command input (or the battle is over)
	bool Command()
	{
		return Until(() => (Pha == 34 && BtlPha == 2 && (int)Priv.Get(App, "command_ini_wait_time") == 0) || Pha == 37 || Pha == 39 || Pha == 13, 1500)
			&& Pha == 34;
	}
	void Attack() { Tap(700, 420); Frames(3); Press(KeyCode.Return); }
	void SetHp(int idx, int hp) { Hp[idx] = hp; ((int[])Priv.Get(App, "btl_chr_hp_write"))[idx] = hp; }

	[Fact]
	public void Walking_in_the_encounter_area_starts_a_battle_won_by_attacks_and_back_on_the_same_spot()
	{
		NewGame();
		int gold = Gold;
		for (int i = 0; i < 40 && Pha == 13; i++) {
			TapTile(21, 17);
			Until(() => Pha != 13, 90);
			if (Pha == 13) { TapTile(24, 17); Until(() => Pha != 13, 90); }
		}
		int x = PlyX, y = PlyY;
		Assert.True(x >= 20 * 60 && y >= 16 * 60);
		while (Command()) Attack();
		Assert.Equal(37, Pha);							// the result
		Assert.True((int)Priv.Get(App, "btl_get_exp") > 0);
		Assert.True(Gold > gold);
		for (int i = 0; i < 10 && Pha == 37; i++) { Tap(480, 320); Frames(20); }
		Until(() => Pha == 13, 60);
		Assert.Equal(new[] { x, y }, new[] { PlyX, PlyY });
	}

	[Fact]
	public void Event_battle_from_the_script_gives_a_level_up_and_a_drop_and_the_script_goes_on()
	{
		NewGame();
		TapTile(21, 12);								// the monster on the world map: talk -> \G(...)
		Frames(120);
		for (int i = 0; i < 5 && Pha == 13; i++) { Press(KeyCode.Return); Frames(60); }
		Assert.True(Command());
		Assert.False((bool)Priv.Get(App, "btl_esc_flg"));	// an event battle: no escape
		short lv = Hensu[738], seeds = ((sbyte[])Priv.Get(App, "scr_flg"))[660 + 3];
		while (Command()) Attack();
		Assert.Equal(37, Pha);
		Assert.Equal(3, ((short[])Priv.Get(App, "getItem"))[0]);	// the Dragon's certain drop: Revive Seed
		for (int i = 0; i < 10 && Pha == 37; i++) { Frames(40); Tap(480, 320); }
		Until(() => Pha == 13, 60);
		Assert.True(Hensu[738] > lv);					// levelled up
		Assert.Equal(seeds + 1, ((sbyte[])Priv.Get(App, "scr_flg"))[660 + 3]);
		Frames(60);
		Assert.Equal(0, Hensu[276]);					// the script took the battle's end
	}

	[Fact]
	public void Lost_battle_reaches_game_over_retry_restarts_it_and_title_returns_to_the_title()
	{
		NewGame();
		Battle(0);
		int[] first = (int[])Hp.Clone();
		SetHp(0, 1);
		Tap(850, 270); Frames(3); Tap(764, 270);		// guard
		Assert.True(Until(() => Pha == 39, 1500));		// game over
		Frames(30);
		Tap(480, 325); Frames(5); Tap(480, 325);		// Retry (select, confirm)
		Assert.True(Until(() => Pha == 49, 200));		// the retry start (pha_btl_retry_ini)
		Assert.True(Command());
		Assert.Equal(first, Hp);						// the same battle from its start
		SetHp(0, 1);
		Tap(850, 270); Frames(3); Tap(764, 270);
		Assert.True(Until(() => Pha == 39, 1500));
		Frames(30);
		Tap(480, 385); Frames(5); Tap(480, 385);		// Title
		Assert.True(Until(() => Pha == 7, 200));
	}

	[Fact]
	public void Escape_returns_to_the_field_without_a_result()
	{
		NewGame();
		Battle(0);
		Tap(850, 20);
		Assert.True(Until(() => Pha == 13, 300));
		Assert.True((bool)Priv.Get(App, "btl_ranaway_flg"));
		Assert.Equal(0, (int)Priv.Get(App, "btl_get_exp"));
	}

	[Fact]
	public void Item_use_heals_and_takes_one_from_the_stock()
	{
		NewGame();
		Priv.Call(g, "item_chk", App, 0, 1);			// a Herb
		Priv.Call(g, "item_chk", App, 0, 1);
		Battle(0);
		SetHp(0, 5);
		Tap(850, 270); Frames(3); Tap(720, 400); Frames(3);
		Press(KeyCode.Return);							// Herb
		Press(KeyCode.Return);							// on the one who acts
		Assert.True(Until(() => BtlPha == 5 || Hp[0] > 5, 300));
		Assert.True(Hp[0] > 5);
		Assert.Equal(1, ((sbyte[])Priv.Get(App, "scr_flg"))[660 + 0]);
	}

	[Fact]
	public void Skill_costs_sp_and_hurts_then_auto_fights_on_alone()
	{
		NewGame();
		Battle(0);
		int[] sp = (int[])Priv.Get(App, "btl_chr_sp");
		int sp0 = sp[0], hp1 = Hp[1];
		Tap(850, 270); Frames(3); Tap(850, 400); Frames(3);
		Press(KeyCode.Return);							// Fire
		Press(KeyCode.Return);							// on the first enemy
		Assert.True(Until(() => BtlPha == 32, 300));
		Assert.Equal("Fire", (string)Priv.Get(App, "btl_msg_log_tbl"));	// the message log
		Assert.True(Until(() => BtlPha == 1, 300));
		Assert.Equal(sp0 - 4, sp[0]);
		Assert.True(Hp[1] < hp1);
		if (Command()) Tap(30, 370);					// auto
		Assert.True(Until(() => Pha == 37, 2000));		// won without further input
	}

	// ---- the rules the battle rests on (66.cs) ----

	// a battle state with the party (index 0) and one slime (index 1)
	void Fighters()
	{
		NewGame();
		Battle(0);
		var app = App;
		((short[])Priv.Get(app, "btl_chr_str"))[0] = 20;
		((short[])Priv.Get(app, "btl_chr_def"))[1] = 10;
		((short[])Priv.Get(app, "btl_chr_mnd"))[0] = 20;
		((short[])Priv.Get(app, "btl_chr_mdef"))[1] = 10;
		((int[])Priv.Get(app, "btl_chr_pos"))[0] = 0;
		((int[])Priv.Get(app, "btl_chr_pos"))[1] = 0;
	}

	[Fact]
	public void Physical_damage_is_str_squared_over_def_within_ten_percent_and_half_again_on_a_critical()
	{
		Fighters();
		Priv.Set(App, "skillIdxSta", 0);
		Priv.Set(App, "btl_com_dat", (sbyte)1);
		for (int i = 0; i < 50; i++) {
			int d = (int)Priv.Call(g, "btl_damage_get", App, 0, 1, 0);
			Assert.InRange(d, 36, 44);					// 20 * 20 / 10 = 40 +- 4
		}
		Priv.Set(App, "other_flg", (int)Priv.Get(App, "other_flg") | gameSystem.SYS_KEY_BUTTON_ON);
		for (int i = 0; i < 50; i++) {
			Assert.InRange((int)Priv.Call(g, "btl_damage_get", App, 0, 1, 0), 54, 66);	// 60 +- 6
		}
	}

	[Fact]
	public void Magic_damage_is_mind_times_power_raised_by_the_mind_over_mdef_margin()
	{
		Fighters();
		Priv.Set(App, "skillIdxSta", 0);			// Fire, 150%
		Priv.Set(App, "btl_com_dat", (sbyte)2);
		for (int i = 0; i < 50; i++) {
			// 20 * 150 / 100 = 30, margin (20 - 10) * 100 / 20 = 50%: 45 +- 4
			Assert.InRange((int)Priv.Call(g, "btl_damage_get", App, 0, 1, 1), 41, 49);
		}
	}

	[Fact]
	public void Attacks_mostly_hit_always_hit_a_sleeping_target_and_sometimes_crit()
	{
		Fighters();
		var app = App;
		bool[] hit = (bool[])Priv.Get(app, "nor_atk_hit_flg");
		int hits = 0, crits = 0;
		for (int i = 0; i < 1000; i++) {
			Priv.Call(g, "atk_hit_chk", app, 0, 1, 0);
			if ((bool)Priv.Get(app, "attack_hit_flg")) hits++;
			if (((int)Priv.Get(app, "other_flg") & gameSystem.SYS_KEY_BUTTON_ON) != 0) crits++;
		}
		Assert.InRange(hits, 950, 1000);				// 2% miss
		Assert.InRange(crits, 10, 60);					// 3% of the hits
		((int[])Priv.Get(app, "btl_chr_stat"))[1] |= 0x100;	// a status in mask 3328
		for (int i = 0; i < 200; i++) {
			Priv.Call(g, "atk_hit_chk", app, 0, 1, 0);
			Assert.True((bool)Priv.Get(app, "attack_hit_flg"));
		}
	}
}
