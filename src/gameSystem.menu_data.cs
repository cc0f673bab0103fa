using System;
using UnityEngine;

// Menu data: the item tables (kind, price, shop stock, heal amounts, battle effect), the
// equipment and custom tables, and the menu texts that the menu code reads.
// Items used by the data (names in gameSystem.menu.cs):
//   0 Herb, 1 Tonic, 2 Antidote, 3 Revive Seed, 4 Exit Charm (tools), 44 Whetstone (weapon
//   growth), 54 Power Gem (weapon effect), 70-73 and 82 weapons, 150-152 armour, 202-203 accessories,
//   245 Talisman (the fourth slot), 272-273 summons.
public partial class gameSystem
{
	// Fills the menu tables declared in the other files (called from Start).
	void menu_data_init()
	{
		int i;

		//-------------------------------------------------
		//	items
		//-------------------------------------------------
		// item_dat_tbl [item] { type, kind, effect, who may equip }: type bits 1 weapon, 2 armour,
		// 4 accessory, 0x100 gear of the fourth slot (items 245-271: item_type_tbl[8]), 0x10 usable
		// on the field, 0x20 battle use, 0x40 not discarded, 0x80 material; kind is the weapon class
		// or, for a material, the effect it adds (1-based); effect is the use (1-8 HP, 9-13 SP, 14-17
		// HP and SP, 19 cure, 25 revive, 41 warp) or a material's growth; the last is a bit per
		// character. The 106 rows of gameSystem.shop_menu.cs stay where the data defines no item; the table
		// runs to item 311 (SYOUKAN_MAX).
		item_dat_tbl = tbl_extend(item_dat_tbl, 312, 4);
		item_dat_set(0, 0x10, 0, 1, 0);		// Herb: HP 50
		item_dat_set(1, 0x10, 0, 2, 0);		// Tonic: HP 150
		item_dat_set(2, 0x10, 0, KEY_DIR_7, 0);	// Antidote: cures status 0x200
		item_dat_set(3, 0x20, 0, 25, 0);		// Revive Seed: battle only
		item_dat_set(4, 0x10, 0, 41, 0);		// Exit Charm: the warp picker
		item_dat_set(44, 0x80, 0, 60, 0);		// Whetstone: 60 growth
		item_dat_set(54, 0x80, 1, 0, 0);		// Power Gem: adds STR
		item_dat_set(70, 1, 0, 0, 0xff);		// Short Sword
		item_dat_set(71, 1, 0, 0, 0xff);		// Long Sword
		item_dat_set(72, 1, 0, 0, 0xff);		// Oak Staff
		item_dat_set(73, 1, 0, 0, 0xff);		// Hand Axe
		item_dat_set(82, 1, 0, 0, 0xff);		// Broad Sword
		item_dat_set(150, 2, 0, 0, 0xff);
		item_dat_set(151, 2, 0, 0, 0xff);
		item_dat_set(152, 2, 0, 0, 0xff);
		item_dat_set(202, 4, 0, 0, 0xff);
		item_dat_set(203, 4, 0, 0, 0xff);
		item_dat_set(245, 0x100, 0, 0, 0xff);	// Talisman: only from the world map's chest
		item_dat_set(272, 0x20, 0, 0, 0);
		item_dat_set(273, 0x20, 0, 0, 0);

		// Prices: the 97 of gameSystem.shop_menu.cs stay; the rest are -1 (no trade) but for the equipment.
		item_price_tbl = price_extend(item_price_tbl, 312);
		item_price_tbl[150] = 120;
		item_price_tbl[151] = 300;
		item_price_tbl[152] = 500;
		item_price_tbl[202] = 200;
		item_price_tbl[203] = 800;
		item_price_tbl[245] = 400;

		// Shop stock: bit n = sold by shop n (shop_menu_make's shop_no). Shop 0: the first tools,
		// the Exit Charm, the whetstone, a sword (400 G: the world map's opening sets a new game's
		// purse to 500 G) and the first armour and ring.
		item_shop_tbl = new int[272];
		item_shop_tbl[0] = 1;
		item_shop_tbl[1] = 1;
		item_shop_tbl[2] = 1;
		item_shop_tbl[4] = 1;
		item_shop_tbl[44] = 1;
		item_shop_tbl[82] = 1;
		item_shop_tbl[150] = 1;
		item_shop_tbl[202] = 1;

		// Heal amounts by effect: HP 1-8 (6-8 the whole party), SP 9-13, HP and SP 14-17.
		item_heal_hp_add_tbl = new short[] { 50, 150, 300, 600, 9999, 50, 150, 9999 };
		item_heal_mp_add_tbl = new short[] { 20, 50, 100, 200, 999 };
		item_heal_hmp_add_tbl = new short[][] {
			new short[] { 100, 300, 600, 9999 },
			new short[] { 20, 50, 100, 999 },
		};

		// Battle use [item] { effect picture, target, effect bits, value, area, turns }:
		// bit 1 heals HP, 2 SP (both: the HP and SP table), 512 revives with value % HP, 2048
		// cures the status of value.
		item_effect_no_tbl = new int[312][];
		for (i = 0; i < item_effect_no_tbl.Length; i++) {
			item_effect_no_tbl[i] = new int[6];
		}
		item_effect_no_tbl[0][2] = 1;
		item_effect_no_tbl[1][2] = 1;
		item_effect_no_tbl[2][2] = 2048;
		item_effect_no_tbl[3][2] = 512;
		item_effect_no_tbl[3][3] = 50;

		//-------------------------------------------------
		//	warp (Exit Charm, warp skills): the towns to pick
		//-------------------------------------------------
		// Town n is listed once one of its two visit bits (scr_hensu 312.., bit value + 1) is set;
		// -1 = no bit. Town 0 is the town of the world map (bit 1, set by game_data_init).
		map_bit_tbl = new short[][] {
			new short[] { 0, -1 },
		};
		// Its world_point_tbl point, and the world map tile (field 0) the warp lands on: the
		// tile below the town entrance (18,12).
		mini_map_town_point = new int[] { 0 };
		map_jump_pos_tbl = new short[][] {
			new short[] { 18, 13 },
		};
		// The ship's and airship's spot for each town (only with a ship or airship in use); the
		// ship takes row 3 while scr_hensu[22] <= 100.
		ship_jump_pos_tbl = new short[][] {
			new short[] { 18, 13 }, new short[] { 18, 13 }, new short[] { 18, 13 }, new short[] { 18, 13 },
		};
		air_ship_jump_pos_tbl = new short[][] {
			new short[] { 18, 13 },
		};

		//-------------------------------------------------
		//	equipment and custom
		//-------------------------------------------------
		// Attack of weapons 70-149.
		wep_str_tbl = new short[80];
		wep_str_tbl[0] = 10;
		wep_str_tbl[1] = 25;
		wep_str_tbl[2] = 8;
		wep_str_tbl[3] = 18;
		wep_str_tbl[12] = 10;

		// A weapon's name colour (col_tbl) by its number of effect slots 0-4.
		col_idx_tbl = new int[] { 0, 1, 4, 3, 2 };

		// Best gear: list mode i equips through item_soubi mode soubi_type_tbl2[i].
		soubi_type_tbl2 = new int[] { 0, 1, 2 };

		// Added effects (a material's kind - 1) { largest bonus, step }: a bonus is a whole
		// number of steps, up to largest / step of them (at least 2).
		wep_custom_per_tbl = new short[16, 2];
		for (i = 0; i < 16; i++) {
			wep_custom_per_tbl[i, 0] = 10;
			wep_custom_per_tbl[i, 1] = 1;
		}

		// The slash between a value and its maximum, per number colour (ptn_top_tbl): the
		// pattern after the ten digits of that colour.
		num_col_slash_tbl = new int[] { 10, 23, 36, 49, 62 };

		//-------------------------------------------------
		//	texts
		//-------------------------------------------------
		// Option id -> its row of opt_dat_str (gameSystem.menu.cs): the rows follow the option
		// ids, so row 14 is the difficulty the save slots show (save_item_draw).
		opt_dat_idx = new sbyte[15];
		for (i = 0; i < 15; i++) {
			opt_dat_idx[i] = (sbyte)i;
		}

		// Weapon effects 1-16 (the custom screen): the name, and the line shown for it.
		e_add_para_name = new string[] {
			"STR", "VIT", "INT", "SPD", "Effect 5", "Effect 6", "Effect 7", "Effect 8",
			"Effect 9", "Effect 10", "Effect 11", "Steal", "Effect 13", "Effect 14", "HP", "SP",
		};
		add_para_name = e_add_para_name;
		e_add_para_str = new string[16];
		for (i = 0; i < 16; i++) {
			e_add_para_str[i] = "Adds the " + e_add_para_name[i] + " effect.";
		}
		add_para_str = e_add_para_str;

		// Digits in the large font (get_str_large_num, kill counts, effect levels).
		e_num_str_large = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
		num_str_large = e_num_str_large;

		// Enemies 130-134: the chests until they show themselves.
		e_hako_name_tbl = new string[] { "Chest", "Chest", "Chest", "Chest", "Chest" };
		hako_name_tbl = e_hako_name_tbl;

		// Game over: revive (100 RSP), retry, title.
		e_retry_str = new string[] { "Revive (100 RSP)", "Retry", "Title" };
		retry_str = e_retry_str;

		// Quests: quest_narabi_tbl lists quest numbers in order, the first 76 the story
		// (set_quest_list), the rest the sub-quests; quest n is open while scr_flg[400 + n] != 0.
		quest_narabi_tbl = new short[78];
		for (i = 0; i < quest_narabi_tbl.Length; i++) {
			quest_narabi_tbl[i] = (short)i;
		}
		e_quest_name_tbl = new string[78];
		e_quest_setumei_tbl = new string[78][];
		for (i = 0; i < 78; i++) {
			e_quest_name_tbl[i] = "";
			// a story entry is any number of lines; a sub-quest has six: client, place, three
			// lines, reward
			e_quest_setumei_tbl[i] = i < 76 ? new string[] { "" } : new string[] { "", "", "", "", "", "" };
		}
		e_quest_name_tbl[0] = "The Journey";
		// opened by the world map's talker (flag 1), done when he hears of the stone (2)
		e_quest_setumei_tbl[0] = new string[] { "A man by the road spoke of an old stone.", "Find it south of where he stands." };
		quest_name_tbl = e_quest_name_tbl;
		quest_setumei_tbl = e_quest_setumei_tbl;
		// { quest, flag that starts the count, kills needed, flag that counts, enemy }: none
		sub_quest_mon_cnt = new short[0, 5];
	}

	// Sets one row of item_dat_tbl.
	void item_dat_set(int no, int type, int kind, int effect, int chr_bit)
	{
		item_dat_tbl[no] = new int[] { type, kind, effect, chr_bit };
	}

	// tbl lengthened to n rows; the new rows are w zeros.
	static int[][] tbl_extend(int[][] tbl, int n, int w)
	{
		int[][] ret = new int[n][];
		int i;

		for (i = 0; i < n; i++) {
			ret[i] = i < tbl.Length ? tbl[i] : new int[w];
		}
		return ret;
	}

	// tbl lengthened to n entries; the new ones are -1 (cannot be traded).
	static int[] price_extend(int[] tbl, int n)
	{
		int[] ret = new int[n];
		int i;

		for (i = 0; i < n; i++) {
			ret[i] = i < tbl.Length ? tbl[i] : -1;
		}
		return ret;
	}
}
