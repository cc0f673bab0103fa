/*
 * Manages the game's saved state and related screen and input helpers, all working on the shared
 * GameLib fields. game_data_init seeds scr_flg and scr_hensu for a new game, load_set snapshots
 * both arrays into mem_flg and mem_hensu, and clear_save_make later copies that snapshot back.
 * save_item_make must fill sav_tmp_dat before save_item_draw reads it to draw the save slots.
 * key_proc turns raw key state into joyCnt presses with auto-repeat, and sel_ctrl reads joyCnt to
 * move a cursor that sel_ctrl_sub_init set up. The other methods draw dialogs and gauges, dispatch
 * scene changes requested through scr_hensu[6], and compute angles and distances.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Resets per-session runtime state once game data is in scr_flg and scr_hensu, and snapshots
    /// both arrays. gamPha 11 is the same phase game_end_chk picks when a map must be reloaded.
    /// When qflg is false, menu_sel is stored in sys_save[4] and sys_save is written through
    /// data_idx_save to record 0.
    /// </summary>
    private void load_set(GameLib app, bool qflg)
    {
		app.fldNum = -1;
		app.plaNum = -1;
		app.continue_flg = 1;
		app.gamPha = 11;
		app.mini_map_pos = 255;
		app.mini_map_wait = 0;
		// The counts 2000 and 3000 match the flag and variable ranges that game_data_init clears
		// and clear_save_make restores.
		for (int i = 0; i < 2000; i++)
		{
			app.mem_flg[i] = app.scr_flg[i];
		}
		for (int i = 0; i < 3000; i++)
		{
			app.mem_hensu[i] = app.scr_hensu[i];
		}
		app.sftKeyChg = 0;
		app.btl_jump = app.title_jump = 0;
		// Variable 269 is the first party slot, which game_data_init sets to character 0.
		app.image_ptn[1] = get_ply_ptn(app, app.scr_hensu[269]);
		app.startGameTime = currentTimeMillis();
		app.suspendTime = 0L;
		app.map_name_idx = -1;
		app.map_name_cancel = 0;
		app.battle_flg = false;
		if (!qflg)
		{
			app.sys_save[4] = (sbyte)app.menu_sel;
			data_idx_save(app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
			if (app.bk_gamPha == KEY_DIR_22)
			{
				app.bk_gamPha = KEY_DIR_9;
			}
		}
		// Mirrors flag 140 into sys_save the same way game_data_init does, so the system record
		// matches the loaded game.
		app.sys_save[KEY_DIR_13] = app.scr_flg[140];
		app.keep_data_chk_start = 1;
		app.debComIdx = 0;
		msg_rireki_init(app);
	}

	/// <summary>
	/// Returns 1 only when both soft-key slots have a pending change, meaning the change value is
	/// not -1 and differs from the current number. For example, sftKeyChg 3 with sftKeyNum 3 does
	/// not count, so one real change alone still returns 0.
	/// </summary>
	private int soft_all_chg_chk(GameLib app)
	{
		int cnt = 0;
		if (app.sftKeyChg != -1 && app.sftKeyNum != app.sftKeyChg)
		{
			cnt++;
		}
		if (app.sftKeyChg2 != -1 && app.sftKeyNum2 != app.sftKeyChg2)
		{
			cnt++;
		}
		if (cnt > 1)
		{
			return 1;
		}
		return 0;
	}
	
	/// <summary>
	/// Works in two calls. Any string other than "rewrite" is only stored in diaStr with a joy_wait
	/// of 5, and the method returns without drawing. A later "rewrite" call draws the stored text.
	/// The first call, made while dialogFlg is 0, sets dialogFlg to 1 and raises now_not_flip_flg.
	/// </summary>
	private void dialog(GameLib app, string bstr)
	{
		string str = string.Empty;
		int last = 0;
		// All three entries are 260 and are indexed by dialogFlg - 1, so dialogFlg must be 1 to 3
		// when drawing.
		int[] y_pos = new int[]
		{
			260,
			260,
			260
		};
		int adj = 0;
		int dialog_col = 16777215;
		if (app.dialogFlg == 0)
		{
			app.now_not_flip_flg = true;
			app.dialogFlg = 1;
		}
		_setSoftLabel(app, 1, string.Empty);
		_setSoftLabel(app, 0, string.Empty);
		if (bstr == "rewrite")
		{
			str = app.diaStr;
			app.dialog_disp_flg = 1;
		}
		else
		{
			app.diaStr = bstr;
			app.joy_wait = 5L;
			return;
		}
		// i4 records whether diaSubStr has text, and the check below draws the second line only
		// when i4 was raised. adj moves the block up 16 pixels for one extra line, or 32 when
		// dia_sub_str[0] also has text.
		int i4 = KEY_DIR_4;
		if (app.diaSubStr.Length > 0)
		{
			i4 += KEY_DIR_4;
			adj = -16;
			if (app.dia_sub_str[0].Length > 0)
			{
				adj = -32;
			}
		}
		int x;
		// Phase 0 clears the whole 960x640 screen, optionally redraws the gauge, and centers on
		// the wider of the main and sub strings. For example, a width of 400 gives x = 280.
		if (app.gamPha == 0)
		{
			__setColor(app, 0);
			_fillRect(0, 0, 960, 640);
			if (app.draw_gage_flg != 0)
			{
				draw_gage(app, app.draw_gage_len);
			}
			int str_w = get_str_width(str);
			if (i4 != KEY_DIR_12)
			{
				int sub_w = get_str_width(app.diaSubStr);
				if (str_w < sub_w)
				{
					str_w = sub_w;
				}
			}
			x = (960 - str_w) / 2;
			__setColor(app, 16777215);
		}
		else
		{
			// Text is measured at the dialog font size before the previous size is restored. The
			// window is 800 wide unless the text is wider; then it is text + 60, capped at 960.
			// For example, txt_w 820 gives win_w 880 and win_x 40.
			int fontSize = getFontSize();
			setFont(0, KEY_DIR_24);
			int txt_w = get_str_width(str);
			int height = 240;
			int y = 160;
			int win_w = 800;
			if (win_w < txt_w)
			{
				win_w = txt_w + 60;
				if (win_w > 960)
				{
					win_w = 960;
				}
			}
			int win_x = (960 - win_w) / 2;
			setFont(0, fontSize);
			if (app.gamPha == KEY_DIR_1)
			{
				gctrl_v2_ctrl_draw(app);
			}
			// Redraws the underlying scene (menu parts, an open shop, cock_disp) and flushes it
			// before the window is drawn over it.
			if (app.mnuFlg != 0)
			{
				app.cptDrw |= app.mnuFlg;
			}
			if (app.scr_hensu[301] != 0)
			{
				select_shop_item(app, app.scr_hensu[301]);
			}
			cock_disp(app);
			str_canvas_flush();
			// All three branches draw the same window and icon. The icon's y offset steps through
			// 0..4, changing every 4 diaTim ticks. Flag 2 also switches the text color and sets
			// dia_sub_str_col_num to -1. Every value other than 1 registers a full-screen touch
			// key through sys_key_req.
			if (app.dialogFlg == 1)
			{
				window_draw3(app, win_x, y, win_w, height, 8);
				draw_ptn(app, 279, win_x + win_w - 90, y + height - 72 + app.diaTim / 4 % 5);
				x = 480;
				last = 1;
			}
			else if (app.dialogFlg == 2)
			{
				window_draw3(app, win_x, y, win_w, height, 8);
				draw_ptn(app, 279, win_x + win_w - 90, y + height - 72 + app.diaTim / 4 % 5);
				x = 480;
				last = 1;
				dialog_col = 16711680;
				app.dia_sub_str_col_num = -1;
				sys_key_req(KEY_DIR_1, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2);
			}
			else
			{
				window_draw3(app, win_x, y, win_w, height, 8);
				draw_ptn(app, 279, win_x + win_w - 90, y + height - 72 + app.diaTim / 4 % 5);
				x = 480;
				last = 1;
				sys_key_req(KEY_DIR_1, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2);
			}
			app.diaTim++;
		}
		setFont(0, KEY_DIR_24);
		__setColor(app, dialog_col);
		drawString_sub(app, str, x, y_pos[app.dialogFlg - 1] + adj, last);
		if (i4 != KEY_DIR_4)
		{
			drawString_sub(app, app.diaSubStr, x, y_pos[app.dialogFlg - 1] + KEY_DIR_24 + adj, last);
		}
		// Value 0 and other non-negative values each select a color for the extra lines. A value
		// of -1 keeps dialog_col, which flag 2 relies on.
		if (app.dia_sub_str_col_num == 0)
		{
			__setColor(app, 16766498);
		}
		else if (app.dia_sub_str_col_num != -1)
		{
			__setColor(app, 16777215);
		}
		// Up to two extra lines are placed 2 and 3 line heights below the main text, and empty
		// entries are skipped.
		for (int i = 0; i < 2; i++)
		{
			if (app.dia_sub_str[i].Length > 0)
			{
				drawString_sub(app, app.dia_sub_str[i], x, y_pos[app.dialogFlg - 1] + (i + 2) * KEY_DIR_24 + adj, last);
			}
		}
		// Leaves the font at KEY_DIR_14, the size the other drawing code in this class also
		// restores before returning.
		setFont(0, KEY_DIR_14);
	}
	/// <summary>
	/// Sets up a new game by zeroing every flag and variable, then seeding eight character records
	/// from ini_ply_data and ini_zoku_data. It also resets the party, the map, and system state,
	/// and writes sys_save at once.
	/// </summary>
	private void game_data_init(GameLib app)
    {
		// Holds base offsets for per-character attribute blocks. Only the first two are used,
		// because the attribute loop below stops at k < 2.
		int[] work = new int[]
		{
			896,
			904,
			912
		};
		app.plyIdx = 0;
		for (int i = 0; i < 2000; i++)
		{
			app.scr_flg[i] = 0;
		}
		for (int i = 0; i < 3000; i++)
		{
			app.scr_hensu[i] = 0;
		}
		sint_set(app, app.scr_hensu, 308, 300);
		wep_work_init(app);
		int j = 0;
		// Most per-character data lives in blocks of 8 consecutive variables indexed by j. The
		// exception is 872 + j*3, which holds three values per character.
		while (j < 8)
		{
			app.scr_hensu[738 + j] = (short)ini_ply_data[j][0];
			app.scr_hensu[514 + j] = -1;
			app.scr_hensu[522 + j] = -1;
			app.scr_hensu[530 + j] = -1;
			app.scr_hensu[466 + j] = -1;
			app.scr_hensu[872 + j * 3] = (short)ini_ply_data[j][1];
			app.scr_hensu[873 + j * 3] = (short)ini_ply_data[j][2];
			app.scr_hensu[874 + j * 3] = (short)ini_ply_data[j][3];
			app.scr_hensu[538 + j] = 0;
			app.scr_hensu[800 + j] = KEY_DIR_13;
			app.scr_hensu[984 + j] = 0;
			app.scr_hensu[992 + j] = 0;
			lvup_dat_set(app, j, 2);
			// Negative values in columns 4 to 6 mean the character starts with nothing in
			// equipment slots 0 to 2.
			if ((int)ini_ply_data[j][4] >= 0)
			{
				item_soubi(app, 0, -1, j, (int)ini_ply_data[j][4], 0);
			}
			if ((int)ini_ply_data[j][5] >= 0)
			{
				item_soubi(app, 1, -1, j, (int)ini_ply_data[j][5], 0);
			}
			if ((int)ini_ply_data[j][6] >= 0)
			{
				item_soubi(app, 2, -1, j, (int)ini_ply_data[j][6], 0);
			}
			int k = 7;
			// Columns 7 through KEY_DIR_1 each set one bit, at index value + 1, in a per-character
			// bit field starting at 602 + j*KEY_DIR_3. Entries of -1 are skipped.
			while (k <= KEY_DIR_1)
			{
				if ((int)ini_ply_data[j][k] >= 0)
				{
					sint_bit_set(app, app.scr_hensu, 602 + j * KEY_DIR_3, KEY_DIR_3, (int)(ini_ply_data[j][k] + 1), 1);
				}
				k++;
			}
			// The value is split across the pair 394+j and 1115+j through sint_set2.
			// save_item_make reads the same pair back with sint_get2.
			sint_set2(app, app.scr_hensu, 394 + j, 1115 + j, (int)chr_para_get(app, j, 8));
			// Stores the sum of the 418, 554 and 730 blocks, the same sum save_item_make
			// recomputes for the save slot display.
			app.scr_hensu[410 + j] = (short)(app.scr_hensu[418 + j] + app.scr_hensu[554 + j] + app.scr_hensu[730 + j]);
			for (k = 0; k < 2; k++)
			{
				app.scr_hensu[work[k] + j] = (short)ini_zoku_data[j][k];
				app.scr_hensu[426 + j + k * 8] = 0;
			}
			app.scr_hensu[1013 + j] = 2;
			j++;
		}
		app.scr_hensu[275] = 9999;
		app.scr_hensu[293] = 9999;
		app.scr_hensu[299] = 0;
		app.scr_flg[140] = 0;
		app.sys_save[KEY_DIR_13] = app.scr_flg[140];
		data_idx_save(app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
		app.scr_hensu[260] = 0;
		app.scr_hensu[1114] = app.scr_hensu[260];
		sint_bit_set(app, app.scr_hensu, 312, 3, 1, 1);
		// Party slots 269 to 274 are set empty (-1), then slot 0 gets character 0. save_item_make
		// reads these slots as character numbers.
		for (int i = 0; i < 6; i++)
		{
			app.scr_hensu[269 + i] = -1;
		}
		app.scr_hensu[269] = 0;
		app.encounter_init_flg = 1;
		app.scr_hensu[88] = 99;
		app.scr_hensu[258] = -1;
		app.scr_hensu[98] = -1;
		app.scr_hensu[393] = 0;
		app.scr_hensu[762] = 101;
		app.scr_hensu[1000] = 0;
		have_item_list_init(app);
		effect_work_init();
		app.scr_flg[60] = 1;
		app.scr_flg[101] = 0;
		app.keep_data_chk_start = 1;
		app.ship_chk_cancel = 0;
		app.gchr_talk_id = -1;
		get_kakin_event_flg(app);
		// Flag 185 becomes 2 when shared_data.crack_flg is set, otherwise 1 when
		// sys_save[KEY_DIR_20] is nonzero, otherwise 0.
		if (shared_data.crack_flg == 0)
		{
			app.scr_flg[KEY_DIR_17] = 0;
		}
		else
		{
			app.scr_flg[KEY_DIR_17] = 1;
		}
		app.scr_hensu[59] = 0;
		app.scr_flg[185] = 0;
		if (shared_data.crack_flg != 0)
		{
			app.scr_flg[185] = 2;
		}
		else if (app.sys_save[KEY_DIR_20] != 0)
		{
			app.scr_flg[185] = 1;
		}
	}

	/// <summary>
	/// Builds a summary of each of the three save slots in sav_tmp_dat for save_item_draw. Slot i
	/// is loaded from record 2 + i, up to 8000 bytes. The first 2000 bytes are flags, and the
	/// variables are decoded as shorts from byte 2000 on. An empty slot gets entry 0 = 0, map index
	/// KEY_DIR_26 and mode 1.
	/// </summary>
	private void save_item_make(GameLib app)
    {
		sbyte[] any_sel_save = new sbyte[5];
		sbyte[] any_buff_sel = new sbyte[2000];
		short[] any_data = new short[3000];
		for (int i = 0; i < 3; i++)
		{
			if (japan)
			{
				app.menu_one_page_data[i] = string.Format("DATA.{0}", i + 1);
			}
			else
			{
				app.menu_one_page_data[i] = string.Format("Data {0}", i + 1);
			}
			if (data_idx_load(app, app.any_buff, 2 + i, 8000) > 0)
			{
				data_move_byte2byte(any_buff_sel, app.any_buff, 0, 0, 2000);
				data_move_byte2short(any_data, app.any_buff, 0, 2000, 3000);
				// Entry 0 is 1 to mark the slot as used, plus bits 1 and 2 taken from variable 90.
				// For example, variable 90 = 3 gives (6 & 6) | 1 = 7. save_item_draw shows a
				// marker when (entry & 6) is nonzero.
				app.sav_tmp_dat[i][0] = (short)(1 | (int)(any_data[90] << 1) & 6);
				app.sav_tmp_dat[i][1] = (sbyte)any_data[260];
				app.sav_tmp_dat[i][2] = any_data[284];
				// Variable 285 is split by 60 into quotient and remainder. For example, 125 gives
				// 2 and 5.
				app.sav_tmp_dat[i][3] = (short)(any_data[285] / 60);
				app.sav_tmp_dat[i][4] = (short)(any_data[285] % 60);
				app.sav_tmp_dat[i][5] = 0;
				app.sav_tmp_dat[i][6] = any_data[308];
				app.sav_tmp_dat[i][7] = any_data[309];
				app.sav_tmp_dat[i][USER_KEY_BUTTON_MAX] = any_buff_sel[140];
				// Entries 8 to 13 get the six party slots. Stats are copied only when the
				// character number is between 0 and 5, so an empty slot (-1) adds nothing.
				for (int j = 0; j < 6; j++)
				{
					int chr_no = app.sav_tmp_dat[i][8 + j] = any_data[269 + j];
					if (chr_no >= 0 && chr_no < 6)
					{
						app.sav_tmp_dat[i][KEY_DIR_4 + j] = any_data[738 + chr_no];
						sint_set2(app, app.sav_tmp_dat[i], KEY_DIR_12 + j, 89 + j, sint_get2(app, any_data, 394 + chr_no, 1115 + chr_no));
						app.sav_tmp_dat[i][KEY_DIR_20 + j] = any_data[410 + chr_no];
						app.sav_tmp_dat[i][KEY_DIR_28 + j] = any_data[864 + chr_no];
						// Sums three split-pair values for the character into one split pair in
						// the summary.
						sint_set2(app, app.sav_tmp_dat[i], KEY_DIR_SHARP + j, 97 + j, sint_get2(app, any_data, 402 + chr_no, 1123 + chr_no) + sint_get2(app, any_data, 546 + chr_no, 1131 + chr_no) + sint_get2(app, any_data, 722 + chr_no, 1139 + chr_no));
						app.sav_tmp_dat[i][KEY_DIR_MAX + j] = (short)(any_data[418 + chr_no] + any_data[554 + chr_no] + any_data[730 + chr_no]);
					}
				}
			}
			else
			{
				app.sav_tmp_dat[i][0] = 0;
				app.sav_tmp_dat[i][1] = KEY_DIR_26;
				app.sav_tmp_dat[i][USER_KEY_BUTTON_MAX] = 1;
			}
		}
	}

	/// <summary>
	/// Draws one save slot box at (x, y), using the screen_ofy offset when kakin_jump_flg or
	/// review_flg is set. The selected slot is highlighted while selection is active. It uses
	/// another color, and gets touch area KEY_DIR_4 + idx, when the phase pair is in the save or
	/// load menu and genCnt is 0; otherwise the touch id is 0.
	/// </summary>
	private void save_item_draw(GameLib app, int idx, int x, int y, int sel)
    {
		int ofy = 0;
		if (app.kakin_jump_flg != 0 || app.review_flg != 0)
		{
			ofy = screen_ofy;
		}
		int col = KEY_DIR_20;
		if (idx == sel && (app.selGrp != 0 || app.title_jump != 0) && (((app.gamPha == KEY_DIR_9 || app.gamPha == KEY_DIR_1 || app.gamPha == KEY_DIR_22) && app.sys_menu_pha == KEY_DIR_9) || ((app.gamPha == KEY_DIR_13 || app.gamPha == KEY_DIR_1) && app.sys_menu_pha == KEY_DIR_13 || app.gamPha == KEY_DIR_4)) && app.genCnt == 0)
		{
			col = 16448;
		}
		else if (idx == sel && (app.selGrp != 0 || app.title_jump != 0))
		{
			col = USER_KEY_BUTTON_MAX;
		}
		if (((app.gamPha == KEY_DIR_9 || app.gamPha == KEY_DIR_1 || app.gamPha == KEY_DIR_22) && app.sys_menu_pha == KEY_DIR_9) || ((app.gamPha == KEY_DIR_13 || app.gamPha == KEY_DIR_1) && app.sys_menu_pha == KEY_DIR_13 || app.gamPha == KEY_DIR_4))
		{
			if (app.genCnt == 0)
			{
				draw_win_cur_area(app, x, y, 880, 100, col, KEY_DIR_4 + idx);
			}
			else
			{
				draw_win_cur_area(app, x, y, 880, 100, col, 0L);
			}
		}
		else
		{
			draw_win_cur_area(app, x, y, 880, 100, col, 0L);
		}
		__setColor(app, 16777215);
		int str_type = 0;
		// Only the selected slot draws the four portrait panels along the bottom, at x = 7, 244,
		// 481 and 718. Only the first four party entries are shown.
		if (idx == sel)
		{
			if (app.sav_tmp_dat[sel][0] != 0)
            {
				for (int i = 0; i < 4; i++)
				{
					int i2 = 7 + i * 237;
					int i3 = 513 + ofy;
					int chr_no = app.sav_tmp_dat[idx][8 + i];
					if (chr_no >= 0)
					{
						draw_ptn_sub2f(app, 65, i2, i3, 236f / get_ptn_width(app, 65), 127f / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
						// save_item_chr_idx is set to the panel index before that panel's stats
						// are drawn.
						app.save_item_chr_idx = (short)i;
						ply_stat_one_draw(app, i2, i3, chr_no, 10, 0);
					}
					else
					{
						draw_ptn_sub2f(app, 65, i2, i3, 236f / get_ptn_width(app, 65), 127f / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
					}
					window_draw3(app, i2, i3, 236, 127, SYS_KEY_BUTTON_MOVE_END);
				}
			}
			else
			{
				for (int i = 0; i < 4; i++)
				{
					int i2 = 7 + i * 237;
					int i3 = 513 + ofy;
					draw_ptn_sub2f(app, 65, i2, i3, 236f / get_ptn_width(app, 65), 127f / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
					window_draw3(app, i2, i3, 236, 127, SYS_KEY_BUTTON_MOVE_END);
				}
			}
			if (app.selGrp != 0 || app.title_jump != 0)
			{
				__setColor(app, 16776960);
				setHutiColor(app, 0);
				str_type = 4;
			}
			else
			{
				__setColor(app, 16777215);
			}
		}
		drawString_sub(app, app.menu_one_page_data[idx], x + 14, y + 9, str_type);
		setFont(0, KEY_DIR_24);
		// A used slot shows the map name at x + 128, the marker from entry 0, and a mode label
		// that ends at x + 780 followed by " MODE". An empty slot shows its name string at x +
		// 440, with bit 1 added to the draw type.
		if (app.sav_tmp_dat[idx][0] != 0)
		{
			if (japan)
			{
				drawString_sub(app, map_str[(int)app.sav_tmp_dat[idx][1]], x + 128, y + KEY_DIR_20, str_type);
			}
			else
			{
				drawString_sub(app, e_map_str[(int)app.sav_tmp_dat[idx][1]], x + 128, y + KEY_DIR_20, str_type);
			}
			if ((app.sav_tmp_dat[idx][0] & 6) != 0)
			{
				drawString_sub(app, "◆", x + 128 - KEY_DIR_24, y + KEY_DIR_20, str_type);
			}
			int opt_idx = opt_dat_idx[14];
			setFont(0, KEY_DIR_14);
			if (japan)
			{
				drawString_sub(app, opt_dat_str[opt_idx][(int)app.sav_tmp_dat[idx][USER_KEY_BUTTON_MAX]], x + 780 - get_str_width(opt_dat_str[opt_idx][(int)app.sav_tmp_dat[idx][USER_KEY_BUTTON_MAX]]), y + 66, str_type);
			}
			else
			{
				drawString_sub(app, e_opt_dat_str[opt_idx][(int)app.sav_tmp_dat[idx][USER_KEY_BUTTON_MAX]], x + 780 - get_str_width(e_opt_dat_str[opt_idx][(int)app.sav_tmp_dat[idx][USER_KEY_BUTTON_MAX]]), y + 66, str_type);
			}
			drawString_sub(app, " MODE", x + 780, y + 66, str_type);
		}
		else
		{
			if (japan)
			{
				drawString_sub(app, map_str[(int)app.sav_tmp_dat[idx][1]], x + 440, y + KEY_DIR_20, str_type | 1);
			}
			else
			{
				drawString_sub(app, e_map_str[(int)app.sav_tmp_dat[idx][1]], x + 440, y + KEY_DIR_20, str_type | 1);
			}
		}
		setFont(0, KEY_DIR_14);
	}
	/// <summary>
	/// Restores the snapshot that load_set took, then overrides a fixed set of variables and flag
	/// 60. It relies on load_set having filled mem_flg and mem_hensu first.
	/// </summary>
	private void clear_save_make(GameLib app)
    {
		for (int i = 0; i < 2000; i++)
		{
			app.scr_flg[i] = app.mem_flg[i];
		}
		for (int i = 0; i < 3000; i++)
		{
			app.scr_hensu[i] = app.mem_hensu[i];
		}
		app.scr_flg[60] = 1;
		app.scr_hensu[88] = 99;
		app.scr_hensu[294] = 9420;
		app.scr_hensu[295] = 9540;
		app.scr_hensu[1110] = 1;
		app.scr_hensu[299] = KEY_DIR_10;
		app.scr_hensu[260] = KEY_DIR_10;
		app.scr_hensu[300] = 0;
		app.scr_hensu[90] = 1;
	}

	/// <summary>
	/// Acts on the request code in scr_hensu[6]. Nothing happens while efe_wait_pha is 1 or the
	/// code is 0. Code 8 is turned into 3 and handled on the next call. Otherwise soft keys are
	/// cleared, the screen is cleared, images are freed, and gamPha is chosen by the code. Unlisted
	/// codes only reset not_flip_cnt, and the code itself is not cleared here.
	/// </summary>
	private void game_end_chk(GameLib app)
    {
		if (app.efe_wait_pha == 1)
		{
			return;
		}
		if (app.scr_hensu[6] == 8)
		{
			app.scr_hensu[6] = 3;
			return;
		}
		if (app.scr_hensu[6] == 0)
		{
			return;
		}
		_setSoftLabel(app, 1, string.Empty);
		app.sftKeyChg2 = -1;
		app.sftKeyNum2 = 0;
		_setSoftLabel(app, 0, string.Empty);
		app.sftKeyChg = -1;
		app.sftKeyNum = 0;
		// Sound keeps playing only for code 6, or for code 10 in phase KEY_DIR_1; every other code
		// stops it.
		if (app.gamPha != KEY_DIR_1 || (app.scr_hensu[6] != 10 && app.scr_hensu[6] != 6))
		{
			if (app.scr_hensu[6] != 6)
			{
				snd_stop(app, 0);
			}
		}
		if (app.scr_flg[101] == 2)
		{
			__setColor(app, 16777215);
		}
		else
		{
			__setColor(app, 0);
		}
		_fillRect(0, 0, 960, 640);
		ctl_img_free(app);
		if (app.gamPha == KEY_DIR_1 && app.scr_hensu[6] != 6)
		{
			app.fldNum = -1;
			app.plaNum = -1;
			app.scr_flg[KEY_DIR_3] = 0;
		}
		if (app.scr_hensu[6] == 7)
		{
			if (app.scr_hensu[90] == 0)
			{
				app.gamPha = KEY_DIR_SC_UP;
				app.sftKeyChg = KEY_DIR_6;
				app.sftKeyChg2 = 0;
				shared_data.sys_window_flg |= KEY_DIR_20;
				return;
			}
			app.gamPha = 5;
			return;
		}
		else
		{
			if (app.scr_hensu[6] == 10)
			{
				app.gamPha = KEY_DIR_31;
				app.proPha = 0;
				app.scr_hensu[299] = KEY_DIR_10;
				app.scr_hensu[300] = 0;
				shared_data.key_spr_not_draw = 1;
				image_ptn_set_name_png(app, "set1", 1, null, -1, KEY_DIR_15, KEY_ALL_WORK_IDX);
				return;
			}
			if (app.scr_hensu[6] == 1)
			{
				app.gamPha = 5;
				return;
			}
			if (app.scr_hensu[6] == 2)
			{
				GSYS.route_ctrl_init(1);
				zoom_tx = zoom_ty = -1;
				app.worpWalk = 4;
				app.gamPha = 11;
				return;
			}
			if (app.scr_hensu[6] == 6)
			{
				// worpMap packs the place number in its low 2 bits and the map number in the next
				// 6 bits. For example, 29 gives place 1 and map 7.
				short pla_no = (short)(app.worpMap & 3);
				short map_no = (short)(app.worpMap >> 2 & 63);
				worp_char_make_set(app);
				GSYS.route_ctrl_init(1);
				zoom_tx = zoom_ty = -1;
				// When the target is the current map and place and no reload is flagged, the map
				// is not reloaded; the game enters phase KEY_DIR_0 with niku_reset_cancel_flg set.
				if (app.scr_hensu[299] == (int)map_no && app.scr_hensu[300] == (int)pla_no && app.map_reload_flg == 0)
				{
					app.gamPha = KEY_DIR_0;
					app.niku_reset_cancel_flg = 1;
					coroutine_make_flg = 2;
				}
				else
				{
					app.scr_flg[KEY_DIR_3] = 0;
					app.scr_hensu[299] = (short)map_no;
					app.scr_hensu[300] = (short)pla_no;
					app.gamPha = 11;
					app.map_reload_flg = 0;
					// Restores the name index that was saved before the warp. It is copied into
					// variable 1114 only when it is between 1 and 10.
					if (app.worp_name_bk != -1)
					{
						app.scr_hensu[260] = app.worp_name_bk;
						if (app.scr_hensu[260] <= 10 && app.scr_hensu[260] != 0)
						{
							app.scr_hensu[1114] = app.scr_hensu[260];
						}
					}
					if (app.worp_bit_bk > 0)
					{
						app.scr_hensu[268] = app.worp_bit_bk;
						if (sint_bit_get(app, app.scr_hensu, 312, 3, app.worp_bit_bk) == 0)
						{
							sint_bit_set(app, app.scr_hensu, 312, 3, app.worp_bit_bk, 1);
						}
					}
				}
				// Both warp backups are reset to -1 on either branch, so a later warp cannot reuse
				// them.
				app.worp_name_bk = -1;
				app.worp_bit_bk = -1;
				app.scr_flg[59] = 0;
				app.scr_flg[KEY_DIR_MAX] = 0;
				app.worpWalk = 4;
				return;
			}
			app.not_flip_cnt = 0;
			return;
		}
    }
    
    /// <summary>
    /// Runs a two-stage message event kept in variable 276, with the event type in variable 277.
    /// Stage 2 does one-time setup for the type, sets 276 to 3, and falls through into stage 3,
    /// which runs every frame. The return value is 0 only for type 7; every other case returns 1.
    /// </summary>
    private int msg_game_ctrl(GameLib app)
	{
		int ret = 1;
		switch (app.scr_hensu[276])
		{
		case 2:
			switch (app.scr_hensu[277])
			{
			case 0:
			case 2:
				app.map_rewrite_flg = 1;
				efe_set(app, KEY_DIR_10, KEY_DIR_0, 0, 0, 0);
				// Clearing with -9 removes bit value 8 from cptDrw and keeps all other draw flags.
				app.cptDrw &= -9;
				snd_req_sub(app, KEY_DIR_4, 1);
				app.bk_HenMsgGamNum = app.scr_hensu[277];
				break;
			case 7:
				app.map_rewrite_flg = 1;
				app.cptDrw &= -9;
				// Type 7 restores the type saved earlier in bk_HenMsgGamNum, so the fall-through
				// runs that type's per-frame stage in this same call.
				app.scr_hensu[277] = app.bk_HenMsgGamNum;
				ret = 0;
				break;
			case 1:
				shop_menu_make(app, app.scr_hensu[317], 0);
				break;
			case 8:
				app.selGrp = 0;
				app.selSys = 0;
				app.itemIdx = 0;
				app.itemIdxSta = 0;
				app.sftKeyChg = 4;
				app.sftKeyChg2 = 0;
				app.player_max = (sbyte)player_num_get(app);
				kakin_sel_ctrl_init(app, 0);
				break;
			case 9:
				analytics_send_idx(app, KEY_DIR_ANA_ALL, 1L);
				break;
			}
			app.scr_hensu[276] = 3;
			/* FALLTHRU */
			goto case 3;
		case 3:
			switch (app.scr_hensu[277])
			{
			case 0:
			case 2:
				disp_efe_ctrl(app);
				// Bit 128 of efe_draw_flg moves play to phase KEY_DIR_20 and clears both soft-key
				// changes.
				if ((app.efe_draw_flg & 128) != 0)
				{
					app.gamPha = KEY_DIR_20;
					app.sftKeyChg = 0;
					app.sftKeyChg2 = 0;
				}
				app.cptDrw &= -9;
				break;
			case 1:
				app.sftKeyChg = 3;
				select_shop_item(app, app.scr_hensu[301]);
				break;
			case 8:
				kakin_chk_ctrl(app);
				break;
			case 9:
				review_jump_set(app);
				break;
			}
			break;
		}
		return ret;
	}
    
    /// <summary>
    /// Reads input through key_make while key_stat is 1. joyCnt starts as the keys pressed this
    /// frame, and auto-repeat is added while the same nonzero key state is held. Ordinary keys
    /// repeat first at frame 8 and then every 4 frames, because the counter falls back to 4. States
    /// that include _KEY_DIR_SELECT use KEY_DIR_21 and KEY_DIR_18 instead.
    /// </summary>
    private void key_proc(GameLib app)
	{
		app.key_stat = 1;
		key_make(app);
		app.key_stat = 0;
		app.joyCnt = app.joyNowTrg;
		if (app.joy != 0L && app.joy == app.joy_mem)
		{
			app.joyCnt_cnt++;
			if ((app.joy & _KEY_DIR_SELECT) != 0L)
			{
				if (app.joyCnt_cnt >= KEY_DIR_21)
				{
					app.joyCnt_cnt = KEY_DIR_18;
					app.joyCnt = app.joy;
				}
			}
			else if (app.joyCnt_cnt >= 8)
			{
				app.joyCnt_cnt = 4;
				app.joyCnt = app.joy;
			}
		}
		else if (app.not_flip_cnt == 0 && app.joy_wait == 0L)
		{
			app.joy_mem = app.joy;
			app.joyCnt_cnt = 0;
		}
	}
	
	/// <summary>
	/// Draws a loading bar whose fill is capped at 360 pixels inside a 366x14 frame. With no dialog
	/// open, it first clears the screen and shows a wait message.
	/// </summary>
	private void draw_gage(GameLib app, int len)
    {
		int bar_y = 280;
		if (app.dialogFlg == 0)
		{
			__setColor(app, 0);
			_fillRect(0, 0, 960, 640);
			__setColor(app, 16777215);
			drawStringCenter("Please wait...", 480, 320);
		}
		__setColor(app, 16777215);
		_fillRect(296, bar_y, 366, 14);
		__setColor(app, 0);
		_fillRect(298, bar_y + 2, 362, 10);
		__setColor(app, 255);
		if (len > 360)
		{
			len = 360;
		}
		_fillRect(300, bar_y + 4, len, 8);
	}
	/// <summary>
	/// Both inputs are multiplied by 8 before multiplying. The whole-part quotient of a2 by
	/// SYS_KEY_BUTTON_ON is multiplied by a1, and a term from the low 8 bits of a2 is added. The
	/// result is divided by 8 and truncated to a short.
	/// </summary>
	private int mulFX(GameLib app, int a1w, int a2w)
    {
		int a1 = a1w * 8;
		int a2 = a2w * 8;
		int res = a1 * (a2 / SYS_KEY_BUTTON_ON);
		// A negative a2 whose quotient is 0 yields -a1 as the starting product instead of 0.
		if (res == 0 && a2 < 0)
		{
			res = a1 * -1;
		}
		res += a1 / KEY_DIR_4 * (a2 & 255) / KEY_DIR_4;
		return (int)((short)(res / 8));
	}
	/// <summary>
	/// Returns the angle from point 1 to point 2 in degrees, from 0 to 359, and 0 when the points
	/// coincide. The sine, scaled to 65535, is matched against sin90_tbl, which must have at least
	/// 91 entries. The quadrant then comes from comparing the coordinates.
	/// </summary>
	private short sub_deg_get(GameLib app, int x1, int y1, int x2, int y2)
    {
		long dis = ((long)x1 - (long)x2) * ((long)x1 - (long)x2);
		dis += ((long)y1 - (long)y2) * ((long)y1 - (long)y2);
		if (dis == 0L)
		{
			return 0;
		}
		dis = get_sqrt(app, dis);
		int sin_val = (int)(((long)y2 - (long)y1) * 65535L / dis);
		int sin_abs = Mathf.Abs(sin_val);
		int deg;
		for (deg = 0; deg < 90; deg++)
		{
			if (sin_abs >= sin90_tbl[deg] && sin_abs <= sin90_tbl[deg + 1])
			{
				if (sin_abs - sin90_tbl[deg] > sin90_tbl[deg] - sin_abs)
				{
					deg++;
					break;
				}
				break;
			}
		}
		int ret_deg;
		// Example: (0,10) to (10,10) gives sine 0, so deg is 0. That falls to the last branch: 90
		// - 0 + 270 = 360, wrapped to 0.
		if (y1 > y2)
		{
			if (x1 < x2)
			{
				ret_deg = deg;
			}
			else
			{
				ret_deg = 90 - deg + 90;
			}
		}
		else if (x1 > x2)
		{
			ret_deg = deg + 180;
		}
		else
		{
			ret_deg = 90 - deg + 270;
		}
		if (ret_deg >= 360)
		{
			ret_deg -= 360;
		}
		return (short)ret_deg;
	}
	/// <summary>
	/// Returns the floor of the Euclidean distance using integer Newton iteration, starting from
	/// the squared distance. For example, (0,0) to (3,4) gives 25, and the iterates are 12, 7, 5,
	/// 4, then 5. The loop stops when an iterate grows, returning 5.
	/// </summary>
	private int sub_dis_get(GameLib app, int x1, int y1, int x2, int y2)
    {
		long dis = ((long)x1 - (long)x2) * ((long)x1 - (long)x2);
		dis += ((long)y1 - (long)y2) * ((long)y1 - (long)y2);
		if (dis == 0L)
		{
			return 0;
		}
		long num2 = dis - 1L;
		if (num2 > 0L)
		{
			long next_dis;
			long prev_dis;
			do
			{
				prev_dis = dis;
				next_dis = (num2 / dis + dis) / 2L;
				dis = next_dis;
			}
			while (prev_dis > next_dis);
		}
		return (int)dis;
	}
	/// <summary>
	/// A cheap estimate equal to half the Manhattan distance. For example, (0,0) to (3,4) gives 3.
	/// </summary>
	private int sub_dis_get_light(GameLib app, int x1, int y1, int x2, int y2)
    {
		int dx = x2 - x1;
		if (dx < 0)
		{
			dx *= -1;
		}
		int dy = y2 - y1;
		if (dy < 0)
		{
			dy *= -1;
		}
		return (dx + dy) / 2;
	}
	private void sel_ctrl_init(GameLib app, int vec, int sel, int max)
    {
		sel_ctrl_sub_init(app, vec, sel, max, 1, 0);
	}
	/// <summary>
	/// A start index at or above max is reset to 0. loop_mode picks between list wrap and row wrap
	/// for grid menus in sel_ctrl.
	/// </summary>
	private void sel_ctrl_sub_init(GameLib app, int vec, int sel, int max, int x_len, int loop_mode)
    {
		if (sel >= max)
		{
			sel = 0;
		}
		app.selVec = vec;
		app.selNum = sel;
		app.selMax = max;
		app.selXlen = x_len;
		app.selLoopMode = loop_mode;
	}
	/// <summary>
	/// Moves app.selNum according to joyCnt and returns it. It plays a sound when the index
	/// changes, and does nothing when selMax is 0. selVec 0 uses bits 1 and 8; other single-axis
	/// values use 128 and 64. Grid mode needs a nonzero selXlen.
	/// </summary>
	private int sel_ctrl(GameLib app)
    {
		int selNum = app.selNum;
		if (app.selMax != 0)
		{
			if (app.selVec == 2)
			{
				if (app.selLoopMode == 0)
				{
					if ((app.joyCnt & 128L) != 0L)
					{
						if ((app.selNum -= 1) < 0)
						{
							app.selNum = app.selMax - 1;
						}
					}
					else if ((app.joyCnt & 64L) != 0L)
					{
						if ((app.selNum += 1) >= app.selMax)
						{
							app.selNum = 0;
						}
					}
					else if ((app.joyCnt & 8L) != 0L)
					{
						app.selNum += app.selXlen;
						if (app.selNum >= app.selMax)
						{
							app.selNum = 0;
						}
					}
					else if ((app.joyCnt & 1L) != 0L)
					{
						app.selNum -= app.selXlen;
						if (app.selNum < 0)
						{
							app.selNum = app.selMax - 1;
						}
					}
				}
				else
				{
					// Row wrap example with selMax 7 and selXlen 3, so grid_max is 9. Bit 64 moves
					// 5 to 3 and 6 to 6. Bit 8 moves 5 to 2. Bit 1 moves 1 to 7 and then back to
					// 4.
					int grid_max = (app.selMax + (app.selXlen - 1)) / app.selXlen * app.selXlen;
					if ((app.joyCnt & 128L) != 0L)
					{
						int cur_row = app.selNum / app.selXlen;
						app.selNum--;
						if (app.selNum < 0 || app.selNum / app.selXlen != cur_row)
						{
							app.selNum += app.selXlen;
							while (app.selNum >= app.selMax)
							{
								app.selNum--;
							}
						}
					}
					else if ((app.joyCnt & 64L) != 0L)
					{
						int cur_row = app.selNum / app.selXlen;
						app.selNum++;
						if (app.selNum / app.selXlen != cur_row)
						{
							app.selNum -= app.selXlen;
						}
						else if (app.selNum >= app.selMax)
						{
							app.selNum = cur_row * app.selXlen;
						}
					}
					else if ((app.joyCnt & 8L) != 0L)
					{
						app.selNum += app.selXlen;
						if (app.selNum >= app.selMax)
						{
							app.selNum %= app.selXlen;
						}
					}
					else if ((app.joyCnt & 1L) != 0L)
					{
						app.selNum -= app.selXlen;
						if (app.selNum < 0)
						{
							app.selNum += grid_max;
							if (app.selNum >= app.selMax)
							{
								app.selNum -= app.selXlen;
							}
						}
					}
				}
			}
			else if (app.selVec == 3)
			{
				// Mask 65 (bits 1 and 64) steps back and mask 136 (bits 8 and 128) steps forward,
				// both wrapping.
				if ((app.joyCnt & 65L) != 0L)
				{
					if ((app.selNum -= 1) < 0)
					{
						app.selNum = app.selMax - 1;
					}
				}
				else if ((app.joyCnt & 136L) != 0L)
				{
					if ((app.selNum += 1) >= app.selMax)
					{
						app.selNum = 0;
					}
				}
			}
			else if ((app.joyCnt & ((app.selVec == 0) ? 1L : 128L)) != 0L)
			{
				if ((app.selNum -= 1) < 0)
				{
					app.selNum = app.selMax - 1;
				}
			}
			else if ((app.joyCnt & ((app.selVec == 0) ? 8L : 64L)) != 0L)
			{
				if ((app.selNum += 1) >= app.selMax)
				{
					app.selNum = 0;
				}
			}
			if (selNum != app.selNum)
			{
				snd_req_sub(app, KEY_DIR_1, 1);
			}
		}
		return app.selNum;
	}
	private void snd_on_off_chk(GameLib app)
    {
    }
    /// <summary>
    /// Returns 1 when record 0 loads more than zero bytes into any_buff, reading up to the size of
    /// sys_save, and 0 otherwise.
    /// </summary>
    private int initRecordStore(GameLib app) {
        int ret = 0;
        if (data_idx_load(app, app.any_buff, 0, app.sys_save.Length) > 0)
		{
			ret = 1;
		}
		return ret;
    }
}
