using System;
using UnityEngine;

// System screens' data: the option list, the help pictures, the trophies (the achievement
// banner, the trophy ids) and the record list shown with the trophy buttons. The texts are
// short neutral ones of this port (the build reads the e_ tables).
public partial class gameSystem
{
	// Fills the system screens' tables declared in the other files (called from Start).
	void sys_data_init()
	{
		opt_data_init();
		help_data_init();
		trophy_data_init();
	}

	//-------------------------------------------------
	//	オプション
	//-------------------------------------------------
	// One entry per option id (opt_dat_idx, filled by menu_data_init as 0..14 = the row of
	// opt_dat_str). The list's own code fixes 0/1 the volume sliders (sys_save[2] BGM,
	// [KEY_DIR_14] SE, snd_vol_chg_idx 0/1), 2 and 11 the resets, 5 the pad (value 2 = large,
	// KEY_DIR_30), 6 the pad placement, 7 vibration (vib_time_set) and 14 the difficulty
	// (KEY_DIR_13 -> scr_flg[140], hidden from the title). The others are settings that the
	// code reads and that the reset of 11 puts back, with text speed (txt_spd_chg) and
	// analytics (analytics_setting), both applied when the list closes.
	static string[] opt_name_txt = {
		"BGM Volume", "SE Volume", "Default Volume", "Text Speed", "Battle Effects",
		"Move Pad", "Pad Placement", "Vibration", "Heal Button", "Touch Effect",
		"Auto Walk", "Default Settings", "Touch Tracking", "Analytics", "Difficulty",
	};
	// two lines per option: id*2, id*2+1
	static string[] opt_setumei_txt = {
		"Volume of the music.", "",
		"Volume of the sound effects.", "",
		"Sets both volumes back to 50.", "",
		"How fast messages appear.", "",
		"Shows attack and skill effects in battle.", "",
		"Shows the move pad on the field.", "Large shows it at 120%.",
		"Moves the pad and sets how clear it is.", "",
		"Vibrates on hits and events.", "",
		"Shows the heal button on the field.", "",
		"Shows a mark where the screen is touched.", "",
		"Keeps walking in the last direction.", "",
		"Sets every option back to its default.", "",
		"How touches are told apart.", "Try On if taps are missed.",
		"Sends anonymous usage data.", "",
		"How hard the battles are.", "",
	};

	void opt_data_init()
	{
		// sys_save slot of each option (-1: an action with no value)
		sys_sav_tbl = new short[] {
			2, KEY_DIR_14, -1, 6, KEY_DIR_10,
			KEY_DIR_16, -1, 3, KEY_DIR_17, KEY_DIR_MENU,
			KEY_DIR_ANA_ALL2, -1, KEY_DIR_6, KEY_DIR_SHARP, KEY_DIR_13,
		};
		// the values an option cycles through (the length of its opt_dat_str row)
		opt_idx_cnt = new sbyte[] { 0, 0, 0, 3, 2, 3, 0, 2, 2, 2, 2, 0, 2, 2, 3 };
		// the name's x; the value is centred 515 to its right, in the middle of the box at 413..847
		opt_pos_x = new short[opt_name_txt.Length];
		for (int i = 0; i < opt_pos_x.Length; i++) {
			opt_pos_x[i] = 115;
		}
		opt_idx_str = opt_name_txt;
		e_opt_idx_str = opt_name_txt;
		opt_setumei_tbl = opt_setumei_txt;
		e_opt_setumei_tbl = opt_setumei_txt;
	}

	//-------------------------------------------------
	//	ヘルプ
	//-------------------------------------------------
	// The pictures a help line calls with #NNN: { pattern, x, y from the line }. The page's
	// picture (set_004/012/013/014, loaded by menu_help_ctrl) is cut into four 256x256 patterns
	// 1010-1013 (help03_ptn); each is centred across the page.
	void help_data_init()
	{
		help_ptn_tbl = new int[][] {
			new int[] { 1010, 352, 0 },
			new int[] { 1011, 352, 0 },
			new int[] { 1012, 352, 0 },
			new int[] { 1013, 352, 0 },
		};
	}

	//-------------------------------------------------
	//	トロフィー
	//-------------------------------------------------
	// 48 trophies (the bits of game_center_save), all of id 0 (trophy_set mode 0):
	// 0-7 set by the scripts (codes 2996/2997), 8 when flags 510-529 are all 2, and from 9 three
	// ranks for each counter of the record list (tropy_data_achivement_exec: base 9 + 3 per
	// counter, in that list's order).
	const int TROPHY_MAX = 48;

	// the counters of the record list (menu_rireki_draw's para_idx_tbl, the same order as the
	// trophy ranks): 1097 steps (encounter_chk), 1099 enemies defeated, 1101 field skills used,
	// 1085 damage, 1103 best hit, 1010 most damage taken, 1012 best combo, 1009 overkills,
	// 1005 gold spent, 1078 best weapon level, 1079 (shown once flag 134 is set), 1003 (once
	// flag 133 is set), 1105 treasures found
	static string[] rireki_txt = {
		"Steps walked", "Enemies defeated", "Field skills used", "Damage dealt", "Best hit",
		"Most damage taken", "Best combo", "Most overkills", "Gold spent", "Best weapon level",
		"Hidden record", "Experience", "Treasures found",
	};

	void trophy_data_init()
	{
		int i;
		string[][] msg = new string[TROPHY_MAX][];

		trophy_tbl = new int[TROPHY_MAX + 1][];
		achievement_id_tbl = new string[TROPHY_MAX];
		for (i = 0; i < TROPHY_MAX; i++) {
			trophy_tbl[i] = new int[] { 0, i };
			achievement_id_tbl[i] = string.Format("trophy_{0:D2}", i);
			if (i < 8) {
				msg[i] = new string[] { "Story " + (i + 1), "A chapter of the story is done." };
			} else if (i == 8) {
				msg[i] = new string[] { "Completist", "Every side task is done." };
			} else {
				msg[i] = new string[] { rireki_txt[(i - 9) / 3], "Rank " + ((i - 9) % 3 + 1) + " reached." };
			}
		}
		trophy_tbl[TROPHY_MAX] = new int[] { -1, -1 };
		notify_achievement_tbl = msg;
		e_notify_achievement_tbl = msg;
		rireki_str_tbl = rireki_txt;
		e_rireki_str_tbl = rireki_txt;
	}
}
