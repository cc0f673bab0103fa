using System;
using System.IO;
using UnityEngine;
using Xunit;

// The town's shop keeper (the \G shop of emstr_002, select_shop_item gameSystem.shop_menu.cs) and the main menu
// (SOFT1 on the field, menu_ctrl gameSystem.menu_ctrl.cs) on the shipped data (gameSystem.menu_data.cs): tools 0 Herb
// (1 G, HP 50), 2 Antidote (80 G), 4 Exit Charm (1 G, warp), 44 Whetstone (1 G); equipment 82 Broad
// Sword (400 G, attack 10), 150 clothes, 202 ring; 500 G once the opening message has shown. The items are bought, or
// found in the world map's chest (245 Talisman); hit points are lost by guarding in an encounter.
public class MenuTests : Play
{
	int Mnu { get { return A("mnuFlg"); } }
	int Hp { get { return (int)Priv.Call(g, "sint_get2", App, H, 394, 1115); } }
	int MaxHp { get { return (int)Priv.Call(g, "chr_para_get", App, 0, 8); } }
	int Atk { get { return (int)Priv.Call(g, "chr_para_get", App, 0, 0); } }
	int Weps { get { return (int)Priv.Call(g, "get_have_wep_num", App); } }
	short[] List { get { return ((short[])Priv.Get(App, "shop_item_list"))[..A("mnuMax")]; } }

	// to the town (from the world map) and a tap on the shop keeper, who asks: 0 buy tools,
	// 1 buy equipment, 2 sell (then 0 weapons, 1 other items)
	void Keeper(params int[] choice)
	{
		if (H[299] == 0) {
			TapTile(18, 12);
			Until(() => H[299] == 1);
			WaitField();
			Frames(30);
		}
		TapTile(12, 10);
		Until(() => Line0 == "Welcome to my shop!");
		foreach (int n in choice) {
			Until(() => A("scr_msg_wait") == 1);
			Page();
			TapKey(12 + n, () => A("scr_msg_sel_wait") != 0);	// the chosen box blinks, then the choice
			Until(() => A("scr_msg_wait") != 2);
		}
		Until(() => H[301] != 0);
	}

	// the list is two columns: the cursor to entry i by the arrows
	void Cursor(int i)
	{
		while (A("menu_csr") + 2 <= i) { int c = A("menu_csr"); Press(KeyCode.DownArrow, () => A("menu_csr") == c + 2); }
		if (A("menu_csr") < i) Press(KeyCode.RightArrow, () => A("menu_csr") == i);
	}

	// buys n of entry i of the list, and the shop is left
	void Buy(int i, int n)
	{
		Cursor(i);
		Ok(() => A("shop_sel_flg") == 1);
		for (int k = 1; k < n; k++) Key(KeyCode.UpArrow);
		Ok(() => A("shop_sel_flg") == 11);
		Ok(() => A("shop_sel_flg") == 0);
		Leave();
	}

	void Leave()
	{
		Press(KeyCode.RightShift, () => H[301] == 0);
		Until(() => H[3] == 0 && F[36] == 0);
		Frames(30);
	}

	// SOFT1 (right Shift) opens the menu; entry n is tapped twice (the first tap moves the cursor)
	void Entry(int n)
	{
		Press(KeyCode.RightShift, () => Mnu == 0x20 && Has(12 + n));
		Until(() => A("menu_act_time") == 0);
		for (int i = 0; i < 4 && Depth == 0 && A("show_chr_sel") == 0; i++) TapKey(12 + n);
	}

	// back out of every screen until the field takes over again (and its key wait)
	void Close() { Press(KeyCode.RightShift, () => Mnu == 0); Frames(30); }

	// guards in an encounter until hurt, then escapes: the field's hit points are below the maximum
	void Hurt()
	{
		Encounter();
		int[] hp = (int[])Priv.Get(App, "btl_chr_hp"), max = (int[])Priv.Get(App, "btl_chr_hp_max");
		while (hp[0] == max[0] && Command()) Guard();
		Assert.True(Command());
		Tap(850, 20);
		WaitField();
		Frames(30);
	}

	[Fact]
	public void Keeper_sells_tools_up_to_the_money_and_buys_them_back_at_half()
	{
		NewGame();
		Keeper(0);
		Assert.Equal(new short[] { 0, 1, 2, 4, 44 }, List);
		Cursor(2);									// the Antidote, 80 G
		Ok(() => A("shop_sel_flg") == 1);
		for (int i = 0; i < 6; i++) Key(KeyCode.UpArrow);		// one more each; a seventh is past 500 G
		Assert.Equal(480, A("shop_all_price"));
		Ok(() => A("shop_sel_flg") == 11);
		Assert.Equal(20, Gold);
		Assert.Equal(6, F[660 + 2]);
		Ok(() => A("shop_sel_flg") == 0);
		Key(KeyCode.Return); Key(KeyCode.Return);		// 80 G with 20: no purchase prompt
		Assert.Equal(0, A("shop_sel_flg"));
		Leave();

		Keeper(2, 1);								// sell, other items
		Assert.Equal(2, H[301]);
		Assert.Equal(40, ((int[])Priv.Get(App, "shop_price_list"))[0]);
		Ok(() => A("shop_sel_flg") == 2);			// the Antidote, one to sell
		Key(KeyCode.UpArrow);
		Ok(() => A("shop_sel_flg") != 2);
		Assert.Equal(100, Gold);
		Assert.Equal(4, F[660 + 2]);
	}

	[Fact]
	public void Keeper_sells_the_sword_from_the_equipment_list_and_buys_it_back()
	{
		NewGame();
		Keeper(1);
		Assert.Equal(new short[] { 82, 150, 202 }, List);
		Buy(0, 1);
		Assert.Equal(100, Gold);
		Assert.Equal(1, Weps);

		Keeper(2, 0);								// sell, weapons: a mark, then Sell (key 23)
		Assert.Equal(new short[] { 82 }, List);
		Ok(() => ((sbyte[])Priv.Get(App, "shop_buy_num_list"))[0] == 1);
		TapKey(23, () => A("shop_sel_flg") == 2);
		Ok(() => A("shop_sel_flg") == 0);
		Assert.Equal(300, Gold);
		Assert.Equal(0, Weps);
	}

	// the Herb heals up to the maximum; at full HP it is refused in a dialog that OK closes, and
	// nothing is spent
	[Fact]
	public void A_herb_heals_a_member_from_the_item_screen()
	{
		NewGame();
		Hurt();
		int hp = Hp;
		Keeper(0);
		Buy(0, 2);
		Entry(0);
		Ok(() => A("item_use_mode") == 1);		// the tab, the Herb, "use on who?"
		Ok(() => Hp > hp);
		Assert.Equal(Math.Min(hp + 50, MaxHp), Hp);	// 50, capped at the maximum
		Assert.Equal(1, F[660]);
		Ok(() => A("dialogFlg") != 0);
		Host.Frame();
		Assert.Contains("Already at max!", Text);
		Ok(() => A("dialogFlg") == 0);
		Assert.Equal(1, F[660]);
		Close();
	}

	[Fact]
	public void Heal_skill_from_the_skill_screen_costs_sp()
	{
		NewGame();
		Hurt();
		int hp = Hp, sp = H[410];
		Entry(1);
		Ok(() => Depth == 1);						// member chosen: the field skills (Heal)
		Assert.Equal(1, A("have_item_list_max"));
		Ok(() => (Mnu & 0x2000) != 0);				// Heal, "use on who?"
		Ok(() => Hp > hp);
		Assert.True(H[410] < sp);
		Close();
	}

	// the Exit Charm bought in the town, used on the world map (the only field it works on): the
	// picker with the town, the warp to the world map's tile below the town
	[Fact]
	public void Exit_charm_opens_the_warp_picker_and_warps()
	{
		NewGame();
		Keeper(0);
		Buy(3, 1);
		TapTile(9, 14);								// out of the town's door, then a few steps
		Until(() => H[299] == 0);
		WaitField();
		Frames(30);
		TapTile(15, 15);
		Until(() => Pos[0] == 15 * 60 && Pos[1] == 15 * 60);
		Entry(0);
		Ok(() => (Mnu & 0x100000) != 0);
		Assert.Equal(1, A("mnuMax"));
		Ok(() => A("efe_draw_flg") != 0);		// the town, "warp?", yes: the warp effect
		Until(() => Pha == 11 || Pha == 12);		// the map loads
		Assert.Equal(0, F[660 + 4]);
		WaitField();
		Assert.Equal(0, H[299]);
		Assert.Equal(new[] { 18 * 60, 13 * 60 }, Pos);
	}

	[Fact]
	public void Equipping_a_sword_raises_attack_and_taking_it_off_lowers_it()
	{
		NewGame();
		Keeper(1);
		Buy(0, 1);
		int atk = Atk;
		Entry(5);
		Ok(() => Depth == 1);						// member chosen: the equipment screen
		Ok(() => H[514] == 82);						// the weapon slot, the sword
		Assert.Equal(atk + 10, Atk);
		Ok(() => H[514] == -1);						// the list now starts with "unequip"
		Assert.Equal(atk, Atk);
		Assert.Equal(1, Weps);						// back in the bag
		Close();
	}

	// the fourth slot (soubi_idx_tbl[3], scr_hensu 466) takes gear of type 0x100: the Talisman
	// from the world map's chest
	[Fact]
	public void Fourth_slot_takes_the_talisman_from_the_chest()
	{
		NewGame();
		TapTile(15, 18);
		Until(() => Line0 != "");
		Page();
		Until(() => H[3] == 0 && F[36] == 0);
		Frames(30);
		Entry(5);
		Ok(() => Depth == 1);						// member chosen: the equipment screen
		Press(KeyCode.DownArrow, () => A("selEqu") == 3);
		Ok(() => H[466] == 245);
		Assert.Equal(0, F[660 + 245]);				// out of the bag
		Close();
	}

	[Fact]
	public void Whetstone_grows_a_weapon_in_the_custom_screen()
	{
		NewGame();
		Keeper(1);
		Buy(0, 1);
		Keeper(0);
		Buy(4, 1);
		Entry(2);
		Ok(() => Depth == 2);						// the sword's custom screen
		Ok(() => A("selOpt") == 1);	// Whetstone: 60 growth
		Ok(() => A("selOpt") == 2);
		Assert.Equal(8, (int)Priv.Call(g, "get_have_wep_atk", App, 0, 2));	// level 8
		Assert.Equal(0, F[660 + 44]);
	}

	// Memo's story tab lists quest 0 once the world map's talker has started it
	[Fact]
	public void Memo_lists_the_journey_the_talker_starts()
	{
		NewGame();
		Entry(3);
		TapKey(12, () => Depth == 2);				// the story tab: nothing yet
		Assert.Equal(0, A("have_item_list_max"));
		Close();

		TapTile(13, 13);
		Until(() => Pos[0] == 13 * 60 && Pos[1] == 13 * 60);
		TapTile(13, 12);
		Until(() => Line0 == "Hello there!");
		Page();
		Page();
		Until(() => H[3] == 0 && F[36] == 0);
		Frames(30);
		Entry(3);
		TapKey(12, () => Depth == 2);
		Assert.Equal(1, A("have_item_list_max"));
		Until(() => Text.Contains("The Journey"));
	}

	[Fact]
	public void Save_from_the_menu_loads_back_and_continue_reads_the_quick_save()
	{
		NewGame();
		Keeper(0);
		Buy(0, 5);
		Entry(8);
		Ok(() => Depth == 2);						// system -> save: the slot list
		Ok(() => A("sys_menu_pha") == 26);	// slot 1, "save?" (KEY_DIR_14)
		Ok(() => A("sys_menu_pha") == 27);	// saved (KEY_DIR_15)
		string dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
		Assert.True(File.Exists(Path.Combine(dir, "savedata2")));
		Assert.True(File.Exists(Path.Combine(dir, "savedata5")));	// and the quick save
		Close();

		Keeper(0);
		Buy(0, 1);
		Entry(8);
		TapKey(13); TapKey(13);						// load
		Ok(() => A("sys_menu_pha") == 22);	// slot 1, "load?" (KEY_DIR_10)
		Ok(() => Pha == 11 || Pha == 12);
		Until(() => Pha == 13 && G("coroutine_pha") == 0);
		Assert.Equal(5, F[660]);

		// the quick save is still the one the end of the last talk wrote (gameSystem.script_read.cs:903), with 6
		WaitField();
		Entry(8);
		TapKey(16); TapKey(16);						// back to title
		Ok(() => A("efe_draw_flg") != 0);			// "return to title?" yes
		Until(() => Pha == 7 && Has(24));
		TapKey(24);									// Continue: the quick save
		Until(() => Pha == 13 && G("coroutine_pha") == 0);
		Assert.Equal(6, F[660]);
	}

	[Fact]
	public void Paid_entry_stays_shut_while_the_build_is_not_genuine()
	{
		NewGame();
		Entry(9);
		Host.Frame();
		Assert.Equal(0, Depth);
		Assert.Equal(0, A("kakin_shop_flg"));
	}
}
