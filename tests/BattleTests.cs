using System;
using UnityEngine;
using Xunit;

// Battles, from a new game: an encounter on the world map (walking in the encounter area x 20..25,
// y 16..19) or the script's event battle (talking to the monster at (21,12)); the commands (attack,
// skill, item, escape, auto, the back key), the result back on the field, game over with retry and
// title; and the damage and hit rules they rest on.
// Command buttons (btl_cock_draw): attack (700,420), other (850,270) -> skill (850,400),
// item (720,400), guard (764,270); auto (30,370); escape (850,20). OK (Return) picks the
// selected skill, item or target.
public class BattleTests : Play
{
	int[] Hp { get { return (int[])Priv.Get(App, "btl_chr_hp"); } }

	// talks to the world's monster: its script starts the event battle (\G, group 61, the Dragon)
	void EventBattle()
	{
		NewGame();
		TapTile(21, 12);
		Frames(120);
		Ok(() => Pha != 13);
		Assert.True(Command());
	}
	void Attack() { Tap(700, 420); Frames(3); Key(KeyCode.Return); }
	// guards until the Dragon has won: game over
	void Lose() { while (Command()) Guard(); Until(() => Pha == 39); Frames(30); }

	[Fact]
	public void Encounter_is_won_by_attacks_and_the_party_is_back_on_the_same_spot()
	{
		NewGame();
		Encounter();
		int gold = Gold;
		int[] pos = Pos;
		Assert.True(pos[0] >= 20 * 60 && pos[1] >= 16 * 60);
		while (Command()) Attack();
		Assert.Equal(37, Pha);							// the result
		Assert.True(A("btl_get_exp") > 0);
		Assert.True(Gold > gold);
		for (int i = 0; i < 10 && Pha == 37; i++) { Tap(480, 320); Frames(20); }
		Until(() => Pha == 13);
		Assert.Equal(pos, Pos);
	}

	[Fact]
	public void Event_battle_gives_a_level_up_and_a_drop_and_the_script_goes_on()
	{
		EventBattle();
		Assert.False((bool)Priv.Get(App, "btl_esc_flg"));	// an event battle: no escape
		short lv = H[738], seeds = F[660 + 3];
		while (Command()) Attack();
		Assert.Equal(37, Pha);
		Assert.Equal(3, ((short[])Priv.Get(App, "getItem"))[0]);	// the Dragon's certain drop: Revive Seed
		for (int i = 0; i < 10 && Pha == 37; i++) { Frames(40); Tap(480, 320); }
		Until(() => Pha == 13);
		Assert.True(H[738] > lv);						// levelled up
		Assert.Equal(seeds + 1, F[660 + 3]);
		Frames(60);
		Assert.Equal(0, H[276]);						// the script took the battle's end
	}

	[Fact]
	public void Lost_battle_reaches_game_over_retry_restarts_it_and_title_returns_to_the_title()
	{
		EventBattle();
		int[] first = (int[])Hp.Clone();
		Lose();
		Tap(480, 325); Frames(5); Tap(480, 325);		// Retry (select, confirm)
		Until(() => Pha == 49, 200);					// the retry start (pha_btl_retry_ini)
		Assert.True(Command());
		Assert.Equal(first, Hp);						// the same battle from its start
		Lose();
		Tap(480, 385); Frames(5); Tap(480, 385);		// Title
		Until(() => Pha == 7, 200);
	}

	[Fact]
	public void Escape_returns_to_the_field_without_a_result()
	{
		NewGame();
		Encounter();
		Tap(850, 20);
		Until(() => Pha == 13, 300);
		Assert.True((bool)Priv.Get(App, "btl_ranaway_flg"));
		Assert.Equal(0, A("btl_get_exp"));
	}

	[Fact]
	public void Item_bought_in_the_town_heals_in_battle_and_is_taken_from_the_stock()
	{
		NewGame();
		TapTile(18, 12);								// the town
		Until(() => H[299] == 1);
		WaitField();
		Frames(30);
		TapTile(12, 11);								// below the shop keeper
		Frames(90);
		Key(KeyCode.UpArrow);
		Ok(() => Line0 == "Welcome to my shop!");
		Ok(() => H[301] == 1);
		Ok(() => A("shop_sel_flg") == 1);				// a Herb
		Ok(() => A("shop_sel_flg") == 11);
		Ok(() => A("shop_sel_flg") == 0);
		Press(KeyCode.RightShift, () => H[301] == 0);
		Until(() => F[36] == 0 && A("scr_msg_idx") == -1);
		Assert.Equal(1, F[660 + 0]);
		Frames(30);
		TapTile(9, 14);									// the town's door
		Until(() => H[299] == 0);
		WaitField();
		Frames(30);
		Encounter();
		while (Hp[0] == ((int[])Priv.Get(App, "btl_chr_hp_max"))[0] && Command()) Guard();
		int hp = Hp[0];
		Assert.True(Command());
		Tap(850, 270); Frames(3); Tap(720, 400); Frames(3);
		Key(KeyCode.Return);							// Herb
		Key(KeyCode.Return);							// on the one who acts
		Until(() => BtlPha == 5 || Hp[0] > hp, 300);
		Assert.True(Hp[0] > hp);
		Assert.Equal(0, F[660 + 0]);
	}

	[Fact]
	public void Skill_costs_sp_and_hurts_then_auto_fights_on_alone()
	{
		NewGame();
		Encounter();
		int[] sp = (int[])Priv.Get(App, "btl_chr_sp");
		int sp0 = sp[0], hp1 = Hp[1];
		Tap(850, 270); Frames(3); Tap(850, 400); Frames(3);
		Key(KeyCode.Return);							// Fire
		Key(KeyCode.Return);							// on the first enemy
		Until(() => BtlPha == 32, 300);
		Assert.Equal("Fire", (string)Priv.Get(App, "btl_msg_log_tbl"));	// the message log
		Until(() => BtlPha == 1, 300);
		Assert.Equal(sp0 - 4, sp[0]);
		Assert.True(Hp[1] < hp1);
		if (Command()) Tap(30, 370);					// auto
		Until(() => Pha == 37, 2000);					// won without further input
	}

	// Escape steps back one level: target -> skill list -> the other commands -> the main commands
	[Fact]
	public void Back_key_leaves_the_target_choice_and_the_lists_one_level_at_a_time()
	{
		NewGame();
		Encounter();
		Tap(850, 270); Frames(3); Tap(850, 400); Frames(3);
		Key(KeyCode.Return);							// Fire: the enemy target
		Assert.Equal(7, BtlPha);
		Key(KeyCode.Escape); Frames(2);
		Assert.Equal(3, BtlPha);						// the skill list
		Key(KeyCode.Escape); Frames(2);
		Assert.Equal(new[] { 2, 1 }, new[] { BtlPha, A("btl_com_pha") });
		Tap(720, 400); Frames(3);						// the item list
		Assert.Equal(3, BtlPha);
		Key(KeyCode.Escape); Frames(2);
		Assert.Equal(new[] { 2, 1 }, new[] { BtlPha, A("btl_com_pha") });
		Key(KeyCode.Escape); Frames(2);
		Assert.Equal(new[] { 2, 0 }, new[] { BtlPha, A("btl_com_pha") });
		Tap(700, 420); Frames(3);						// attack: the enemy target
		Assert.Equal(7, BtlPha);
		Key(KeyCode.Escape); Frames(2);
		Assert.Equal(new[] { 2, 0 }, new[] { BtlPha, A("btl_com_pha") });
		Assert.Equal(0, A("game_end_flg"));			// no "Return to title?"
		Assert.Equal(34, Pha);
	}

	// ---- the rules the battle rests on (gameSystem.btl_damage.cs): the party (index 0) and the first enemy (1) ----

	void Fighters()
	{
		NewGame();
		Encounter();
		((short[])Priv.Get(App, "btl_chr_str"))[0] = 20;
		((short[])Priv.Get(App, "btl_chr_def"))[1] = 10;
		((short[])Priv.Get(App, "btl_chr_mnd"))[0] = 20;
		((short[])Priv.Get(App, "btl_chr_mdef"))[1] = 10;
		((int[])Priv.Get(App, "btl_chr_pos"))[0] = 0;
		((int[])Priv.Get(App, "btl_chr_pos"))[1] = 0;
	}

	// physical: str^2/def within ten percent, half again on a critical; magic: mind times power,
	// raised by the mind over mdef margin
	[Fact]
	public void Damage_is_physical_or_magic_within_ten_percent()
	{
		Fighters();
		Priv.Set(App, "skillIdxSta", 0);
		Priv.Set(App, "btl_com_dat", (sbyte)1);
		for (int i = 0; i < 50; i++) {
			Assert.InRange((int)Priv.Call(g, "btl_damage_get", App, 0, 1, 0), 36, 44);	// 20 * 20 / 10 = 40 +- 4
		}
		Priv.Set(App, "other_flg", A("other_flg") | gameSystem.SYS_KEY_BUTTON_ON);
		for (int i = 0; i < 50; i++) {
			Assert.InRange((int)Priv.Call(g, "btl_damage_get", App, 0, 1, 0), 54, 66);	// 60 +- 6
		}
		Priv.Set(App, "other_flg", 0);
		Priv.Set(App, "btl_com_dat", (sbyte)2);			// Fire, 150%
		for (int i = 0; i < 50; i++) {
			// 20 * 150 / 100 = 30, margin (20 - 10) * 100 / 20 = 50%: 45 +- 4
			Assert.InRange((int)Priv.Call(g, "btl_damage_get", App, 0, 1, 1), 41, 49);
		}
	}

	[Fact]
	public void Attacks_mostly_hit_always_hit_a_sleeping_target_and_sometimes_crit()
	{
		Fighters();
		int hits = 0, crits = 0;
		for (int i = 0; i < 1000; i++) {
			Priv.Call(g, "atk_hit_chk", App, 0, 1, 0);
			if ((bool)Priv.Get(App, "attack_hit_flg")) hits++;
			if ((A("other_flg") & gameSystem.SYS_KEY_BUTTON_ON) != 0) crits++;
		}
		Assert.InRange(hits, 950, 1000);				// 2% miss
		Assert.InRange(crits, 10, 60);					// 3% of the hits
		((int[])Priv.Get(App, "btl_chr_stat"))[1] |= 0x100;	// a status in mask 3328
		for (int i = 0; i < 200; i++) {
			Priv.Call(g, "atk_hit_chk", App, 0, 1, 0);
			Assert.True((bool)Priv.Get(App, "attack_hit_flg"));
		}
	}
}
