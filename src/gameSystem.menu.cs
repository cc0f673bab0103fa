using System;

// Menus: the list widget the item, skill, custom, equip, tactics and shop screens share, the
// menu state flags, and the menu text tables (the English build reads the e_ tables).
public partial class gameSystem
{
	int delegate_idx;					// live entries of the menu stack (add_menu / kill_menu)
	int menu_ret_cancel_flg;			// 1: the menu ignores SOFT1 (a save is closing)
	int menu_ret_snd_cancel_flg;		// 1: the next menu return plays no cancel sound
	sbyte menu_stat_img_set_flg;		// status picture request: countdown << 4 | pattern
	byte back_draw_cnt;					// frames drawn black after a purchase request
	int kakin_req_flg;					// purchase plug-in request: 6 buy, 7 check, 8 running
	static int backKeyOnFlg;			// 1: this frame's cancel came from the back key

	//-------------------------------------------------
	//	list control (touch)
	//-------------------------------------------------
	// The keys are moved by item_csr_ctrl in the callers; this handles the touch panel. A drag
	// scrolls the list through drag area drag_id (app.itemIdxSta follows it and the cursor is
	// kept on the page). A tap on a cell of the page moves the cursor there (sound 13); a tap on
	// the cell under the cursor, or any tap when touch_mode is set, confirms it by raising the
	// select key in joyTrg, which the callers then read. dsp_max is the cells on a page; the last
	// argument is 0 in every caller. Returns the cursor.
	int item_list_ctrl(GameLib app, int idx, int sta, int drag_id, int dsp_max, int mode)
	{
		int tap;

		tap = drag_button_ctrl(drag_id, ref sta, ref idx, true);
		app.itemIdxSta = sta;
		if (tap >= 0 && tap < dsp_max) {
			tap += sta;
			if (tap != idx) {
				idx = tap;
				if (touch_mode == 0) {
					snd_req_sub(app, 13, 1);
					return idx;
				}
			}
			app.joyTrg |= _KEY_DIR_SELECT;
		}
		return idx;
	}

	// The battle's skill or item list (cock_wrt bit 4): the skills while the command is a skill
	// (btl_com_dat 2), else the items. chr_skill_draw mode 1 and menu_item_draw without its group
	// tabs are the battle forms of the two lists.
	void btl_skill_item_menu(GameLib app)
	{
		if (app.btl_com_dat == 2) {
			chr_skill_draw(app, 1);
		} else {
			menu_item_draw(app);
		}
	}

	//-------------------------------------------------
	//	escape (escape item, %J with the escape flag, map load)
	//-------------------------------------------------
	// A row per map-name id scr_hensu[260] (0 .. KEY_DIR_10): { field, x, y, new id (-1 keep) };
	// a negative field forbids escaping, 9999 sends the search to map_escape_ex_tbl
	// { 9999, first, count, - }. Here: none from the world map (0), elsewhere to tile (1,1)
	// of the world map.
	short[][] map_escape_tbl = new short[][] {
		new short[] { -1, 0, 0, -1 },
		new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },
		new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },
		new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },
		new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },
		new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },
		new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },
		new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },  new short[] { 0, 1, 1, 0 },
		new short[] { 0, 1, 1, 0 },
	};

	//-------------------------------------------------
	//	text tables
	//-------------------------------------------------
	// n texts: each group in grp is placed from its offset in ofs, the rest stay empty (ids
	// the data does not use).
	static string[] text_tbl(int n, int[] ofs, params string[][] grp)
	{
		string[] tbl = new string[n];
		int i, j;

		for (i = 0; i < n; i++) {
			tbl[i] = "";
		}
		for (i = 0; i < grp.Length; i++) {
			for (j = 0; j < grp[i].Length; j++) {
				tbl[ofs[i] + j] = grp[i][j];
			}
		}
		return tbl;
	}

	// items 0-311: 0 tools, 44 weapon growth and 54 weapon effect materials, 70 and 82 weapons,
	// 150 armour, 202 accessories, 245 gear of the fourth slot, 272 summons (SYOUKAN_MAX)
	static int[] item_txt_ofs = new int[] { 0, 44, 54, 70, 82, 150, 202, 245, 272 };
	static string[][] item_nam_txt = new string[][] {
		new string[] { "Herb", "Tonic", "Antidote", "Revive Seed", "Exit Charm" },
		new string[] { "Whetstone" },
		new string[] { "Power Gem" },
		new string[] { "Short Sword", "Long Sword", "Oak Staff", "Hand Axe" },
		new string[] { "Broad Sword" },
		new string[] { "Plain Clothes", "Travel Coat", "Leather Vest" },
		new string[] { "Copper Ring", "Amulet" },
		new string[] { "Talisman" },
		new string[] { "Fire Spirit", "Ice Spirit" },
	};
	// two lines per item: item*2, item*2+1
	static int[] item_setumei_ofs = new int[] { 0, 88, 108, 140, 164, 300, 404, 490, 544 };
	static string[][] item_setumei_txt = new string[][] {
		new string[] { "Restores some HP.", "", "Restores more HP.", "", "Cures an ailment.", "",
			"Revives a fallen ally in battle.", "", "Returns to a place you have been.", "" },
		new string[] { "Makes a weapon stronger.", "" },
		new string[] { "Gives a weapon the STR effect.", "" },
		new string[] { "A light blade.", "", "A sturdy blade.", "", "A staff for casters.", "",
			"A heavy axe.", "" },
		new string[] { "A wide blade.", "" },
		new string[] { "Everyday clothes.", "", "A thick coat.", "", "Light leather armour.", "" },
		new string[] { "Raises defence a little.", "", "Wards off status effects.", "" },
		new string[] { "Worn in the fourth slot.", "" },
		new string[] { "Calls a fire spirit.", "", "Calls an ice spirit.", "" },
	};
	public static string[] item_nam_tbl = text_tbl(312, item_txt_ofs, item_nam_txt);
	public static string[] e_item_nam_tbl = text_tbl(312, item_txt_ofs, item_nam_txt);
	string[] item_setumei_tbl = text_tbl(624, item_setumei_ofs, item_setumei_txt);
	string[] e_item_setumei_tbl = text_tbl(624, item_setumei_ofs, item_setumei_txt);

	// skills 0-239 (the 15 words of learned bits); 120 is the enemies' fallback skill
	static int[] skill_txt_ofs = new int[] { 0, 120 };
	static string[][] skill_name_txt = new string[][] {
		new string[] { "Fire", "Heal", "Power Strike", "Guard" },
		new string[] { "Strike" },
	};
	// two lines per skill: skill*2, skill*2+1
	static int[] skill_setumei_ofs = new int[] { 0, 240 };
	static string[][] skill_setumei_txt = new string[][] {
		new string[] { "Hits one enemy with fire.", "", "Restores one ally's HP.", "",
			"A strong blow to one enemy.", "", "Lowers damage taken this turn.", "" },
		new string[] { "A plain attack.", "" },
	};
	public static string[] skill_name_tbl = text_tbl(240, skill_txt_ofs, skill_name_txt);
	public static string[] e_skill_name_tbl = text_tbl(240, skill_txt_ofs, skill_name_txt);
	string[] skill_setumei_tbl = text_tbl(480, skill_setumei_ofs, skill_setumei_txt);
	string[] e_skill_setumei_tbl = text_tbl(480, skill_setumei_ofs, skill_setumei_txt);

	// yes / no (game over revive, purchase screens)
	string[] ask_str = new string[] { "Yes", "No" };
	string[] e_ask_str = new string[] { "Yes", "No" };

	//-------------------------------------------------
	//	option values: [option][stored value]
	//-------------------------------------------------
	// Rows by option id (opt_dat_idx): 0/1 BGM and SE volume (sliders, no text), 2 reset
	// volume, 3 text speed (sys_save[6]), 4 cursor highlight, 5 pad (off, on, large), 6 pad
	// placement, 7 vibration, 8-10 on/off settings, 11 reset all, 12/13 on/off settings,
	// 14 difficulty (scr_flg[140]).
	static string[][] e_opt_dat_str = new string[][] {
		new string[] { "" },
		new string[] { "" },
		new string[] { "Reset" },
		new string[] { "Slow", "Normal", "Instant" },
		new string[] { "Off", "On" },
		new string[] { "Off", "On", "Large" },
		new string[] { "Set" },
		new string[] { "Off", "On" },
		new string[] { "Off", "On" },
		new string[] { "Off", "On" },
		new string[] { "Off", "On" },
		new string[] { "Reset" },
		new string[] { "Off", "On" },
		new string[] { "Off", "On" },
		new string[] { "Easy", "Normal", "Hard" },
	};
	static string[][] opt_dat_str = e_opt_dat_str;

	//-------------------------------------------------
	//	help: 8 topics, a heading and more than 15 lines each (the page scrolls past 15)
	//-------------------------------------------------
	// line markup (menu_help_draw): #NNN picture, $n$ indent, @d colour, * centred
	string[] e_help_head = new string[] {
		"Moving", "Talking", "Menu", "Battle", "Items", "Skills", "Saving", "Options",
	};
	string[] help_head = new string[] {
		"Moving", "Talking", "Menu", "Battle", "Items", "Skills", "Saving", "Options",
	};
	string[][] e_help = help_tbl();
	string[][] help = help_tbl();

	static string[][] help_tbl()
	{
		// "#000 " draws the topic's picture (help_ptn_tbl 0, pattern 1010) from its line down; the
		// tag needs a character after it
		string[][] page = new string[][] {
			new string[] { "Tap a place to walk there,", "or use the pad or the arrow keys.", "", "#000 ",
				"The party walks round people", "and stops at walls.", "Step on a town's gate or a door",
				"to go in or out.", "Enemies may appear as you walk", "on the world map." },
			new string[] { "Face a person and tap them", "to talk.", "", "#000 ",
				"Tap or press OK to turn a page.", "When choices show, tap one", "or pick it and press OK.",
				"Face a chest and press OK", "to open it." },
			new string[] { "Open the menu with the menu button.", "Back closes it.", "", "#000 ",
				"Memo lists the story so far.", "Equip changes weapons, armour", "and accessories.",
				"Custom makes a weapon stronger", "with materials." },
			new string[] { "Pick a command for each ally.", "Defeat every enemy to win.", "", "#000 ",
				"Attack hits one enemy.", "Skills cost SP.", "Items can heal in battle.",
				"If the party falls, revive,", "retry or go back to the title." },
			new string[] { "Items heal and cure allies.", "Some can only be used in battle.", "", "#000 ",
				"Buy items at a shop and sell", "what you do not need.", "The Exit Charm takes you",
				"to a town you have been to." },
			new string[] { "Skills use SP.", "Allies learn new skills as they grow.", "", "#000 ",
				"Heal can be used on the field", "from the Skills menu.", "Pick who it is for", "and press OK." },
			new string[] { "Save from the system menu.", "The game also keeps a quick save.", "", "#000 ",
				"There are three save slots.", "Load picks the slot to play.", "Continue on the title",
				"starts from the quick save." },
			new string[] { "Change volume, text speed", "and the pad in the options.", "", "#000 ",
				"Options are kept when you", "leave the game.", "Reset puts a setting back",
				"as it was at first." },
		};
		string[][] tbl = new string[page.Length][];
		int i, j;

		for (i = 0; i < page.Length; i++) {
			System.Collections.Generic.List<string> l = new System.Collections.Generic.List<string>();
			foreach (string s in page[i]) {
				l.Add(s);
				// the 256-px picture covers the 8 lines below its own
				for (j = 0; j < 8 && s.StartsWith("#"); j++) {
					l.Add("");
				}
			}
			while (l.Count < 15) {
				l.Add("");
			}
			tbl[i] = l.ToArray();
		}
		return tbl;
	}
}
