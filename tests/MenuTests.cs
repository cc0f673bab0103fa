using System;
using System.IO;
using UnityEngine;
using Xunit;

// The main menu (SOFT1 on the field, menu_ctrl 16.cs) and the shop keeper's shop (select_shop_item
// 31.cs) on the shipped data (gameSystem.menu_data.cs): items 0 Herb (HP 50), 2 Antidote (80 G),
// 4 Exit Charm (warp), 44 Whetstone, 70 Short Sword (attack 10); 300 G at the start.
public class MenuTests
{
	readonly gameSystem g = Priv.Boot();

	object App { get { return Priv.Get(g, "gameLibWork"); } }
	int A(string n) { return Convert.ToInt32(Priv.Get(App, n)); }
	int G(string n) { return Convert.ToInt32(Priv.Get(g, n)); }
	int Pha { get { return A("gamPha"); } }
	short[] H { get { return (short[])Priv.Get(App, "scr_hensu"); } }
	sbyte[] F { get { return (sbyte[])Priv.Get(App, "scr_flg"); } }
	int Mnu { get { return A("mnuFlg"); } }
	int Depth { get { return G("delegate_idx"); } }
	int Gold { get { return (int)Priv.Call(g, "sint_get", App, H, 308); } }
	int Hp { get { return (int)Priv.Call(g, "sint_get2", App, H, 394, 1115); } }
	int Atk { get { return (int)Priv.Call(g, "chr_para_get", App, 0, 0); } }
	string Line0 { get { return ((string[])Priv.Get(App, "scr_msg"))[0]; } }

	void Until(Func<bool> c) { for (int i = 0; i < 2000 && !c(); i++) Host.Frame(); Assert.True(c(), "pha " + Pha); }
	void Key(KeyCode k) { Input.host_key(k, true); Host.Frame(); Input.host_key(k, false); Host.Frame(); }
	// a key until c holds (a press may fall in the frames a new screen ignores keys)
	void Press(KeyCode k, Func<bool> c) { for (int i = 0; i < 20 && !c(); i++) { Key(k); Host.Frame(); } Assert.True(c()); }
	void Ok(Func<bool> c) { Press(KeyCode.Return, c); }
	bool Has(int key) { return ((long[,])Priv.Get(g, "sys_button_key"))[key, 0] != -1; }
	void TapKey(int key)
	{
		long[,] k = (long[,])Priv.Get(g, "sys_button_key");
		float x = k[key, 0] + k[key, 2] / 2, y = Screen.height - (k[key, 1] + k[key, 3] / 2);
		Input.host_touch(0, x, y, TouchPhase.Began); Host.Frame();
		Input.host_touch(0, x, y, TouchPhase.Ended); Host.Frame();
	}
	void Give(int item, int n) { Priv.Set(App, "item_chk_cnt", n); Priv.Call(g, "item_chk", App, item, 1); }

	// first run: the notice, the analytics question, New Game, Easy, then the opening pages
	void NewGame()
	{
		Until(() => Pha == 79 && Has(12));
		Ok(() => Pha != 79);
		Until(() => Pha == 111 && Has(12));
		for (int i = 0; i < 9 && Pha == 111; i++) TapKey(12);
		Until(() => Pha == 7 && Has(12));
		TapKey(12);
		Until(() => Pha == 57 && Has(12));
		for (int i = 0; i < 9 && Pha == 57; i++) TapKey(12);
		Until(() => Pha == 13 && Line0 != "");
		for (int i = 0; i < 2; i++) { string l = Line0; Ok(() => Line0 != l); }
		Until(() => H[0] == 0 && F[36] == 0 && A("scr_msg_idx") == -1);
	}

	// SOFT1 (right Shift) opens the menu; entry n is tapped twice (the first tap moves the cursor)
	void Entry(int n)
	{
		Press(KeyCode.RightShift, () => Mnu == 0x20 && Has(12 + n));
		Until(() => A("menu_act_time") == 0);
		for (int i = 0; i < 4 && Depth == 0 && A("show_chr_sel") == 0; i++) TapKey(12 + n);
	}

	// back out of every screen until the field takes over again
	void Close() { Press(KeyCode.RightShift, () => Mnu == 0); }

	[Fact]
	public void Shop_keeper_sells_and_refuses_past_the_money()
	{
		NewGame();
		Priv.Call(g, "chara_worp", App, (short)(18 * 60), (short)(13 * 60), (sbyte)1);
		Input.host_key(KeyCode.UpArrow, true);
		Until(() => Pha == 13 && H[299] == 1 && A("eveChrCnt") == 3);
		Input.host_key(KeyCode.UpArrow, false);
		Priv.Call(g, "chara_worp", App, (short)(12 * 60), (short)(11 * 60), (sbyte)1);
		Ok(() => Line0 == "Welcome to my shop!");
		Ok(() => H[301] == 1);
		Assert.Equal(new short[] { 0, 1, 2, 44 }, ((short[])Priv.Get(App, "shop_item_list"))[..4]);

		Priv.Set(App, "menu_csr", 2);		// the Antidote, 80 G
		Ok(() => A("shop_sel_flg") == 1);
		for (int i = 0; i < 3; i++) Key(KeyCode.UpArrow);		// one more each; a fourth is past 300 G
		Assert.Equal(240, A("shop_all_price"));
		Ok(() => A("shop_sel_flg") == 11);
		Assert.Equal(60, Gold);
		Assert.Equal(3, F[660 + 2]);

		Ok(() => A("shop_sel_flg") == 0);
		Key(KeyCode.Return); Key(KeyCode.Return);		// 80 G with 60: no purchase prompt
		Assert.Equal(0, A("shop_sel_flg"));
		Assert.Equal(60, Gold);
	}

	[Fact]
	public void Selling_items_adds_half_the_price()
	{
		NewGame();
		Give(2, 3);
		H[287] = 2;									// the item shop (1 sells weapons)
		Priv.Call(g, "shop_menu_make", App, 2, 0);		// the sell list (scr_hensu[301] = 2)
		Assert.Equal(40, ((int[])Priv.Get(App, "shop_price_list"))[0]);
		Ok(() => A("shop_sel_flg") == 2);			// the Antidote, one to sell
		Key(KeyCode.UpArrow);
		Ok(() => A("shop_sel_flg") != 2);
		Assert.Equal(380, Gold);
		Assert.Equal(1, F[660 + 2]);
	}

	[Fact]
	public void A_herb_heals_a_member_from_the_item_screen()
	{
		NewGame();
		Give(0, 2);
		Priv.Call(g, "sint_set2", App, H, 394, 1115, 5);
		Entry(0);
		Ok(() => A("item_use_mode") == 1);		// the tab, the Herb, "use on who?"
		Ok(() => Hp > 5);
		Assert.Equal(33, Hp);		// 5 + 50, capped at the maximum
		Assert.Equal(1, F[660]);
		Close();
	}

	[Fact]
	public void Heal_skill_from_the_skill_screen_costs_sp()
	{
		NewGame();
		Priv.Call(g, "sint_set2", App, H, 394, 1115, 5);
		int sp = H[410];
		Entry(1);
		Ok(() => Depth == 1);						// member chosen: the field skills (Heal)
		Assert.Equal(1, A("have_item_list_max"));
		Ok(() => (Mnu & 0x2000) != 0);				// Heal, "use on who?"
		Ok(() => Hp > 5);
		Assert.True(H[410] < sp);
		Close();
	}

	[Fact]
	public void Exit_charm_opens_the_warp_picker_and_warps()
	{
		NewGame();
		Give(4, 1);
		Entry(0);
		Ok(() => (Mnu & 0x100000) != 0);		// the world map picker with the town
		Assert.Equal(1, A("mnuMax"));
		Ok(() => A("efe_draw_flg") != 0);		// the town, "warp?", yes: the warp effect
		Until(() => Pha == 11 || Pha == 12);		// the map loads
		Assert.Equal(0, F[660 + 4]);
		Until(() => Pha == 13 && A("worpFlg") == 0);		// the party is placed
		Assert.Equal(new[] { 18 * 60, 13 * 60 }, new int[] { ((short[])Priv.Get(App, "gchr_x"))[0], ((short[])Priv.Get(App, "gchr_y"))[0] });
	}

	[Fact]
	public void Equipping_a_sword_raises_attack_and_taking_it_off_lowers_it()
	{
		NewGame();
		Give(70, 1);
		int atk = Atk;
		Entry(5);
		Ok(() => Depth == 1);						// member chosen: the equipment screen
		Ok(() => H[514] == 70);						// the weapon slot, the sword
		Assert.Equal(atk + 10, Atk);
		Ok(() => H[514] == -1);						// the list now starts with "unequip"
		Assert.Equal(atk, Atk);
		Assert.Equal(1, (int)Priv.Call(g, "get_have_wep_num", App));	// back in the bag
		Close();
	}

	[Fact]
	public void Whetstone_grows_a_weapon_in_the_custom_screen()
	{
		NewGame();
		Give(70, 1);
		Give(44, 1);
		Entry(2);
		Ok(() => Depth == 2);						// the sword's custom screen
		Ok(() => A("selOpt") == 1);	// Whetstone: 60 growth
		Ok(() => A("selOpt") == 2);
		Assert.Equal(8, (int)Priv.Call(g, "get_have_wep_atk", App, 0, 2));	// level 8
		Assert.Equal(0, F[660 + 44]);
	}

	[Fact]
	public void Save_from_the_menu_loads_back_and_continue_reads_the_quick_save()
	{
		NewGame();
		Give(0, 5);
		Entry(8);
		Ok(() => Depth == 2);						// system -> save: the slot list
		Ok(() => A("sys_menu_pha") == 26);	// slot 1, "save?" (KEY_DIR_14)
		Ok(() => A("sys_menu_pha") == 27);	// saved (KEY_DIR_15)
		string dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
		Assert.True(File.Exists(Path.Combine(dir, "savedata2")));
		Assert.True(File.Exists(Path.Combine(dir, "savedata5")));	// and the quick save

		Give(0, 10);
		Press(KeyCode.RightShift, () => Depth == 1);
		TapKey(13); TapKey(13);						// load
		Ok(() => A("sys_menu_pha") == 22);	// slot 1, "load?" (KEY_DIR_10)
		Ok(() => Pha == 11 || Pha == 12);
		Until(() => Pha == 13 && G("coroutine_pha") == 0);
		Assert.Equal(5, F[660]);

		Give(0, 10);
		Entry(8);
		TapKey(16); TapKey(16);						// back to title
		Ok(() => A("efe_draw_flg") != 0);			// "return to title?" yes
		Until(() => Pha == 7 && Has(24));
		TapKey(24);									// Continue: the quick save
		Until(() => Pha == 13 && G("coroutine_pha") == 0);
		Assert.Equal(5, F[660]);
	}

	[Fact]
	public void Paid_entry_stays_shut_while_the_build_is_not_genuine()
	{
		NewGame();
		Assert.NotEqual(0, Convert.ToInt32(Priv.Get(Priv.Get(g, "shared_data"), "crack_flg")));
		Entry(9);
		Host.Frame();
		Assert.Equal(0, Depth);
		Assert.Equal(0, A("kakin_shop_flg"));
	}
}
