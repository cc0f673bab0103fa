public partial class gameSystem {

	/// <summary>
	/// Works in two passes. While show_chr_sel is 0 it only switches to picking a party member and
	/// returns, so a later call does the real setup. After that, the character index held at
	/// scr_hensu[269 + show_chr] must have parameter 6 above zero and no bit of 0x40400 set in its
	/// scr_hensu[864 + index] word. If so, the skill menu opens; if not, a dialog is shown instead.
	/// </summary>
	void menu_skill_init(GameLib app)
	{
		if (app.show_chr_sel == 0) {
			app.sftKeyChg = (byte)3;
			app.sftKeyChg2 = (byte)0;
			app.show_chr_sel = (byte)1;
			app.mnuFlg &= ~16;
			// Prepares the party-member cursor over player_max slots, starting on the current
			// show_chr.
			sel_ctrl_sub_init(app, 1, app.show_chr, (int)app.player_max, 1, 1);
		}
		else if (((chr_para_get(app, app.scr_hensu[269 + app.show_chr], 6) > 0) && ((app.scr_hensu[864 + app.scr_hensu[269 + app.show_chr]] & 0x40400) == 0))) {
			int idx;
			idx = app.scr_hensu[269 + app.show_chr];
			app.selPos = (short)0;
			app.selGrp = (short)0;
			app.selSys = (short)0;
			app.itemIdx = (short)0;
			app.itemIdxSta = (short)0;
			app.selSubMnu = (short)0;
			app.sftKeyChg2 = (byte)0;
			// Resetting the cursor fields first matters, because use_skill_list_set refills
			// have_item_list and have_item_list_max for this character, and the drag buttons below
			// are sized from that count.
			use_skill_list_set(app, 0, idx, 0);

			if (japan)
				app.menu_title = "SKILL";
			else
				app.menu_title = "Skill";
			sel_ctrl_init(app, 1, app.selGrp, app.use_zoku_max);
			drag_button_init(0, 1, 376, 88, app.have_item_list_max, 3, 2, app.itemIdxSta);
			// Pushes the control, draw and return handlers as one menu, so menu_skill_ret runs on
			// back and kill_menu there pops it.
			add_menu(new Delegate(menu_skill_ctrl), new Delegate(menu_skill_draw), new Delegate(menu_skill_ret));
		}
		else {
			// Clears bit 16 of mnuFlg, as the character-select branch above also does, before the
			// dialog is raised.
			app.mnuFlg &= ~16;
			app.dialogFlg = 2;
			if (japan)
				dialog(app, "使用できる状態ではありません！");
			else
				dialog(app, "Cannot use!");
		}
		return;
	}


	void menu_skill_ctrl(GameLib app)
	{
		int i, skill_pts, skill_use_zoku;
		int drag_flg = 0;
		int scr_move_flg = 0;
		int chr_idx;


		skill_pts = 0;
		chr_idx = app.scr_hensu[269 + app.show_chr];
		// Switching characters from inside the open skill menu reacts only when a key in mask
		// 61440 is triggered and no bit of 1225 is held.
		if ((app.joyCnt & 1225) == 0 && (app.joyTrg & 61440) != 0) {
			i = app.show_chr;
			app.show_chr = (sbyte)get_sc_key_idx(app.joyTrg & 61440);
			// get_sc_key_idx maps the pressed key to a slot. Work is done only when that slot
			// differs from the current one, and the eligibility test is the same as in
			// menu_skill_init.
			if (i != app.show_chr) {
				app.joy_wait = 2;
				if (chr_para_get(app, app.scr_hensu[269 + app.show_chr], 6) > 0 && ((app.scr_hensu[864 + app.scr_hensu[269 + app.show_chr]] & 0x40400) == 0)) {
					snd_req_sub(app, 13, 1);
					chr_idx = app.scr_hensu[269 + app.show_chr];
					app.selPos = (short)0;
					app.selGrp = (short)0;
					app.selSys = (short)0;
					app.itemIdx = (short)0;
					app.itemIdxSta = (short)0;
					app.selSubMnu = (short)0;
					app.sftKeyChg2 = (byte)0;
					use_skill_list_set(app, 0, chr_idx, 0);
					drag_button_init(0, 1, 376, 88, app.have_item_list_max, 3, 2, app.itemIdxSta);
				}
				else {
					// Restores the previous slot, so show_chr never rests on a character that
					// cannot use skills.
					app.show_chr = (sbyte)i;
					app.dialogFlg = 2;
					if (japan)
						dialog(app, "使用できる状態ではありません！");
					else
						dialog(app, "Cannot use!");
				}
			}
			// Set whether or not the switch succeeded, so no list input is handled in the same
			// frame as a character key.
			drag_flg = 1;
		}


		if ((app.dialogFlg == 0) && (drag_flg == 0)) {
			if (((app.joy & _KEY_DIR_ANA_ALL3) != 0) && (drag_button_stat_chk(0) == 0)) {
				// skill_pts is reused here to keep the cursor's offset inside the visible window
				// while the analog input scrolls the list. For example, with itemIdx 5 and
				// itemIdxSta 3 the offset is 2. If the start moves to 8, itemIdx becomes 10, and
				// it is clamped to have_item_list_max - 1 when it runs past the list.
				skill_pts = app.itemIdx - app.itemIdxSta;
				analog_item_start_idx_move(app, 2, 236, 226, 102, 0, app.have_item_list_max, 6, 2, ref app.itemIdxSta);
				app.itemIdx = (short)(app.itemIdxSta + skill_pts);
				if (app.itemIdx >= app.have_item_list_max)
					app.itemIdx = (short)(app.have_item_list_max - 1);
				drag_button_idx_chk(0, app.itemIdxSta);
			}
			else {
				skill_use_zoku = (((app.joyTrg & _KEY_DIR_SELECT) != 0)?1:0);

				skill_pts = app.itemIdx;
				app.itemIdx = item_list_ctrl(app, (int)app.itemIdx, app.itemIdxSta, 0, 6, 0);
				// Confirming requires a non-empty list, since have_item_list is indexed with
				// itemIdx. Outside battle, skill_use_chk must also return 0 before anything
				// happens.
				if ((((app.joyTrg & _KEY_DIR_SELECT) != 0) || (scr_move_flg != 0)) && (app.have_item_list_max > 0)) {
					if ((!app.battle_flg) && (skill_use_chk(app, app.scr_hensu[269 + app.show_chr], app.have_item_list[(int)app.itemIdx], app.scr_hensu[410 + app.scr_hensu[269 + app.show_chr]], 0) == 0)) {
						snd_req_sub(app, 14, 1);
						// Skills whose table entry has 117 in column 8 or 9 and 0 in column 7 take
						// the warp path through menu_item_warp_init. That path is only allowed
						// while scr_hensu[256] and scr_hensu[299] are both 0; otherwise a dialog
						// is shown.
						if (((skill_data_tbl[app.have_item_list[(int)app.itemIdx]][8] == 117) || (skill_data_tbl[app.have_item_list[(int)app.itemIdx]][9] == 117)) && (skill_data_tbl[app.have_item_list[(int)app.itemIdx]][7] == 0)) {
							if ((app.scr_hensu[256] == 0) && (app.scr_hensu[299] == 0)) {
								app.mnuFlg |= 1048576;
								menu_item_warp_init(app, new Delegate(menu_skill_draw));
								app.item_use_mode = (byte)5;
								app.use_item_num = (short)app.have_item_list[(int)app.itemIdx];
								app.use_item_chr = app.scr_hensu[269 + app.show_chr];
							}
							else {
								app.sftKeyChg = (byte)0;
								app.dialogFlg = 2;
								if (japan)
									dialog(app, "使用出来ませんでした｡");
								else
									dialog(app, "Cannot use!");
							}
						}
						else {
							app.joy_wait = 3;
							// Picks the target prompt. Column 2 equal to 9 with column 3 equal to
							// 0 gives mode 5 with a cursor over all player_max members. Every
							// other skill gets mode 6 with a single-entry selection.
							if (skill_data_tbl[app.have_item_list[(int)app.itemIdx]][2] == 9) {
								if (skill_data_tbl[app.have_item_list[(int)app.itemIdx]][3] == 0) {
									app.item_use_mode = (byte)5;
									sel_ctrl_sub_init(app, 0, app.selUse, (int)app.player_max, 1, 1);
								}
								else {
									app.item_use_mode = (byte)6;
									sel_ctrl_init(app, 0, app.selUse, 1);
								}
							}
							else {
								app.item_use_mode = (byte)6;
								sel_ctrl_init(app, 0, app.selUse, 1);
							}
							app.use_item_num = (short)app.have_item_list[(int)app.itemIdx];
							app.use_item_chr = app.scr_hensu[269 + app.show_chr];
							// Bit 8192 of mnuFlg makes menu_skill_draw stop drawing the skill list
							// while the target step is active.
							app.mnuFlg |= 8192;
							app.sftKeyChg2 = (byte)0;
							app.show_chr_sel = (byte)0;
							app.not_flip_cnt = (byte)1;
							app.sub_cock_draw_cancel_flg = (byte)1;
						}
					}
				}
				else {
					// With no confirm this frame, the cursor is moved through the list, and the
					// drag buttons are kept in step with itemIdxSta.
					item_csr_ctrl(app, 3, app.have_item_list_max, 2);
					drag_button_idx_chk(0, app.itemIdxSta);
				}
			}
		}


		return;
	}


	void menu_skill_draw(GameLib app)
	{
		if ((app.mnuFlg & 8192) == 0)
			chr_skill_draw(app, 0);

		return;
	}


	void menu_skill_ret(GameLib app)
	{
		// When backKeyOnFlg is 0, selSys is forced to 0, so the menu always closes instead of
		// stepping back one level.
		if (backKeyOnFlg == 0)
			app.selSys = (short)0;

		if (app.selSys == 0) {
			app.sftKeyChg2 = (byte)0;
			app.show_chr_sel = (byte)1;
			sel_ctrl_sub_init(app, 1, app.show_chr, (int)app.player_max, 1, 1);
			// Leaving restores character selection, frees image 34 and pops this menu. A nonzero
			// selSys only drops back to the group cursor.
			image_delete(app, 34);
			if (japan)
				app.menu_title = "MENU";
			else
				app.menu_title = "Menu";

			kill_menu();
		}
		else {
			app.selSys = (short)0;
			sel_ctrl_init(app, 1, app.selGrp, app.use_zoku_max);
		}

		return;
	}


	void menu_narabi_init(GameLib app)
	{
		app.sftKeyChg = (byte)3;
		// selCurPos -1 means no character has been picked yet. After a pick it holds the picked
		// slot until the swap or a cancel.
		app.selCurPos = (short)-1;
		app.selPos = (short)0;
		narabi_chk(app);
		sel_ctrl_sub_init(app, 2, 0, (int)app.player_max, 1, 0);
		// selSubPos starts on the row, 0 or 1, stored for the character in slot 0 at scr_hensu[538
		// + character].
		app.selSubPos = app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]];

		if (japan)
			app.menu_title = "FORMATION";
		else
			app.menu_title = "Formation";
		add_menu(new Delegate(menu_narabi_ctrl), new Delegate(menu_narabi_draw), new Delegate(menu_narabi_ret));

		return;
	}


	void menu_narabi_ctrl(GameLib app)
	{
		int i, ret;
		int tmp_key = 0;

		if (((app.joyCnt & 1225) == 0) && ((app.joyTrg & 0x3ff000) != 0)) {
			if (app.selCurPos < 0) {
				// Each slot owns two key indices, one per row, so halving the key index gives the
				// slot. Pressing the already selected slot counts as a confirm, and in touch mode
				// any new selection confirms at once.
				i = get_sc_key_idx(app.joyTrg & 0x3ff000) / 2;
				if (i == app.selPos)
					tmp_key = 1;
				else {
					app.selPos = (short)i;
					app.selSubPos = app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]];
					if (touch_mode == 0)
						snd_req_sub(app, 13, 1);
					else
						tmp_key = 1;
				}
			}
			else {
				ret = get_sc_key_idx(app.joyTrg & 0x3ff000);
				i = app.selPos * 2 + app.selSubPos;
				if (ret == i)
					tmp_key = 1;
				else {
					// Once a character is picked, the key index gives both slot and row. For
					// example, key index 5 gives selPos 2 and selSubPos 1.
					app.selPos = (short)(ret / 2);
					app.selSubPos = (short)(ret & 1);
					if (touch_mode == 0)
						snd_req_sub(app, 13, 1);
					else
						tmp_key = 1;
				}
			}
		}


		if ((((app.joyTrg & 1024) != 0) || (tmp_key != 0))) {
			snd_req_sub(app, 14, 1);
			if (app.selCurPos < 0) {
				app.selCurPos = app.selPos;
				app.selCurSubPos = app.scr_hensu[538 + app.scr_hensu[269 + app.selCurPos]];
			}
			else {
				// Completing a move works in two steps. If the target character already stands in
				// the chosen row, the two characters' rows are exchanged; otherwise only the moved
				// character takes the chosen row. The two slot entries at scr_hensu[269 + slot]
				// are then swapped, which does nothing when both slots are the same.
				if (app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]] == app.selSubPos) {
					ret = app.scr_hensu[538 + app.scr_hensu[269 + app.selCurPos]];
					app.scr_hensu[538 + app.scr_hensu[269 + app.selCurPos]] = app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]];
					app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]] = (short)ret;
				}
				else
					app.scr_hensu[538 + app.scr_hensu[269 + app.selCurPos]] = (short)app.selSubPos;

				ret = app.scr_hensu[269 + app.selCurPos];
				app.scr_hensu[269 + app.selCurPos] = app.scr_hensu[269 + app.selPos];
				app.scr_hensu[269 + app.selPos] = (short)ret;
				app.selCurPos = (short)-1;
			}
		}
		else {
			if ((app.joyCnt & 1) != 0) {
				app.selPos -= (short)1;
				// Moving up wraps around: with player_max 3, slot 0 becomes -1 and then 2.
				if (app.selPos < 0)
					app.selPos = (short)(app.selPos + app.player_max);

				// Before a pick, the row cursor follows each character's current row. After a pick
				// it stays where the player left it.
				if (app.selCurPos < 0)
					app.selSubPos = app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]];

				if (app.player_max > 1)
					snd_req_sub(app, 13, 1);
			}
			else {
				if ((app.joyCnt & 8) != 0) {
					app.selPos += (short)1;
					if (app.selPos >= app.player_max)
						app.selPos = (short)0;

					if (app.selCurPos < 0)
						app.selSubPos = app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]];

					if (app.player_max > 1)
						snd_req_sub(app, 13, 1);
				}
				else {
					// Horizontal input toggles between the two rows, but only while a character is
					// picked.
					if (((app.joyCnt & 192) != 0) && (app.selCurPos >= 0)) {
						if ((app.joyCnt & 64) != 0) {
							app.selSubPos += (short)1;
							if (app.selSubPos >= 2)
								app.selSubPos = (short)0;
						}
						else {
							if ((app.joyCnt & 128) != 0) {
								app.selSubPos -= (short)1;
								if (app.selSubPos < 0)
									app.selSubPos = (short)1;
							}
						}
						snd_req_sub(app, 13, 1);
					}
				}
			}
		}


		return;
	}


	void menu_narabi_draw(GameLib app)
	{
		int i, j, n, pos, tmp_img, y, chr_idx, num;

		string[] narabiStr = new string[] {"FRONT", "FRONTの説明", "BACK", "BACKの説明"};
		string[] narabiStr2 = new string[] {"与えるダメージが２５％アップします", "受けるダメージが２５％アップします", "与えるダメージが２５％ダウンします", "受けるダメージが２５％ダウンします"};
		string[] narabiStrE = new string[] {"Vanguard", "Vanguard Details", "Rearguard", "Rearguard Details"};
		string[] narabiStr2E = new string[] {"Damage dealt 25％ up", "Damage received 25％ up", "Damage dealt 25％ down", "Damage received 25％ down"};
		int[] narabiPtn = new int[] {427, 428};

		num = 2;
		__setColor(app, 16777215);

		for (i = 0; i < 2; i++) {
			draw_ptn(app, narabiPtn[i], 11 + i * 342, 294);
			if (japan)
				drawStringCenter(narabiStr[i * 2], 67 + i * 342, 303);
			else
				drawStringCenter(narabiStrE[i * 2], 67 + i * 342, 303);
		}

		for (i = 0; i < 2; i++) {
			window_draw3(app, 480, 145 + i * 170, 472, 35, 8);
			if (japan)
				drawStringCenter(narabiStr[i * 2 + 1], 716, 150 + i * 170);
			else
				drawStringCenter(narabiStrE[i * 2 + 1], 716, 150 + i * 170);
			window_draw3(app, 480, 185 + i * 170, 472, 128, 512);
			if (japan) {
				drawStringCenter(narabiStr2[i * 2], 716, 221 + i * 170);
				drawStringCenter(narabiStr2[i * 2 + 1], 716, 253 + i * 170);
			}
			else {
				drawStringCenter(narabiStr2E[i * 2], 716, 221 + i * 170);
				drawStringCenter(narabiStr2E[i * 2 + 1], 716, 253 + i * 170);
			}
		}


		setHutiColor(app, 0);
		__setColor(app, 16777215);
		if (app.selCurPos < 0) {
			if (japan)
				drawString_sub(app, "移動させたいキャラを選んでください", 632, 13, 5);
			else
				drawString_sub(app, "Select a character to move.", 632, 13, 5);
		}
		else {
			if (japan)
				drawString_sub(app, "移動させたい場所を選んでください", 632, 13, 5);
			else
				drawString_sub(app, "Select a space to move to.", 632, 13, 5);
		}


		num = app.player_max;
		for (j = 0; j < num; j++) {
			tmp_img = chr_idx = app.scr_hensu[269 + j];

			for (i = 0; i < 2; i++) {
				n = 8;
				y = 100;
				// Style 8 gets bit 16384 for the cursor cell, but only when sys_save[31] is
				// nonzero. The picked character's original cell gets 81920 instead.
				if ((j == app.selPos) && (i == app.selSubPos) && (app.sys_save[31] != 0))
					n |= 16384;
				else {
					if ((j == app.selCurPos) && (i == app.selCurSubPos))
						n |= 81920;
				}

				pos = 0;
				// Touch areas use id j * 2 + i + 12; for slot 1, row 0 that is 14. Before a pick,
				// only the cell the character stands in is registered; after a pick, both rows of
				// every slot are.
				if ((app.selCurPos < 0) && (app.scr_hensu[538 + tmp_img] == i))
					pos = 0 + j * 2 + i + 12;
				else {
					if (app.selCurPos >= 0)
						pos = 0 + j * 2 + i + 12;
				}
				window_draw3(app, 132 + i * 100, 154 + j * 95, 90, 68, n);
				if (pos != 0)
					sys_key_req(pos, 132 + i * 100, 154 + j * 95, 90, 68, 1, 2);
			}
			// The character sprite is placed by its stored row, 100 pixels to the right for row 1.
			draw_chr(app, 0, (147 + app.scr_hensu[538 + tmp_img] * 100), 154 + j * 95, (short)chr_ptn_tbl[app.image_ptn[2 + chr_idx]][12], 0, 0);
		}


		return;
	}


	void menu_narabi_ret(GameLib app)
	{
		// Back with a character picked cancels the pick and puts the cursor on that character's
		// own cell. Otherwise image_ptn[1] is refreshed from the character now in slot 0 before
		// the menu closes.
		if (app.selCurPos >= 0) {
			app.selPos = app.selCurPos;
			app.selSubPos = app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]];
			app.selCurPos = (short)-1;
		}
		else {
			app.image_ptn[1] = get_ply_ptn(app, app.scr_hensu[269]);

			if (japan)
				app.menu_title = "STRATEGY";
			else
				app.menu_title = "Strategy";

			kill_menu();
		}

		return;
	}


	void menu_sys_init(GameLib app)
	{
		app.sftKeyChg = (byte)3;
		app.selSys = (short)0;
		app.selGrp = (short)0;
		app.selOpt = (short)0;
		// Stores the game phase and BGM number in the bk_ fields before any submenu runs.
		app.bk_gamPha = (byte)app.gamPha;
		app.bk_bgm = (int)shared_data.bgm_no;
		app.genCnt = (short)0;

		// When scr_flg[15] or scr_hensu[261] is set, icon 0 is shown disabled, and the cursor
		// starts on icon 1. A btl_jump value of 1 also starts it on icon 1.
		if ((app.scr_flg[15] != 0) || (app.scr_hensu[261] != 0) || (app.btl_jump == 1))
			app.selSys = (short)1;
		sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);

		if (japan)
			app.menu_title = "SYSTEM";
		else
			app.menu_title = "System";
		add_menu(new Delegate(menu_sys_ctrl), new Delegate(menu_sys_draw), new Delegate(menu_sys_ret));

		return;
	}


	void menu_sys_ctrl(GameLib app)
	{
		int ret, old_selSys;
		int tmp_key = 0;

		if (app.efe_draw_flg == 0) {
			if ((app.joyCnt & 1225) == 0) {
				// A genCnt of 0 means the row of five icons is active. Any other value means the
				// return-to-title confirmation is open, and there only the two answer keys in mask
				// 0x3000 are read.
				if (app.genCnt == 0) {
					if ((app.joyTrg & 0x1f000) != 0) {
						ret = get_sc_key_idx(app.joyTrg & 0x1f000);
						if (app.selSys != ret) {
							app.selSys = (short)ret;
							sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
							if (touch_mode == 0)
								snd_req_sub(app, 13, 1);
							else
								tmp_key = 1;
						}
						else
							tmp_key = 1;
					}
					else {
						// This key only sets selOpt to 1, and only while shared_data.crack_flg is
						// 0.
						if ((shared_data.crack_flg == 0) && ((app.joyTrg & 0x20000) != 0)) {
							app.selOpt = (short)1;
							if (touch_mode == 0)
								snd_req_sub(app, 13, 1);
							else
								tmp_key = 1;
						}
					}
				}
				else {
					if ((app.joyTrg & 0x3000) != 0) {
						ret = get_sc_key_idx(app.joyTrg & 0x3000);
						if (app.selAsk != ret) {
							app.selAsk = (short)ret;
							if (touch_mode == 0)
								snd_req_sub(app, 13, 1);
							else
								tmp_key = 1;
						}
						else
							tmp_key = 1;
					}
				}
			}

			if ((((app.joyTrg & 1024) != 0) || (tmp_key != 0))) {
				snd_req_sub(app, 14, 1);
				if (app.genCnt == 0) {
					// Icons 0 to 3 call the matching init in the array order shown. Icon 4 opens
					// the confirmation with answer 0 preselected.
					if (app.selSys < 4) {
						app.not_flip_cnt = (byte)1;
						Delegate[] menu = new Delegate[] {new Delegate(menu_save_init), new Delegate(menu_load_init), new Delegate(menu_option_init), new Delegate(menu_rireki_init)};
						menu[app.selSys](app);
					}
					else {
						app.selAsk = (short)0;
						app.genCnt = (short)1;
					}
				}
				else {
					// Answer 0 starts effect 14. From then on efe_draw_flg is nonzero and the
					// completion branch below takes over.
					if (app.selAsk == 0)
						efe_set(app, 14, 10, 0, 0, 0);
					else
						app.genCnt = (short)0;
				}
			}
			else {
				if (app.genCnt == 0) {
					old_selSys = app.selSys;
					app.selSys = sel_ctrl(app);
					// When icon 0 is disabled, a cursor move that lands on it is redirected so it
					// skips over it. Leaving icon 1 jumps to 4, and leaving icon 4 jumps to 1.
					if (app.selSys == 0) {
						if ((app.scr_flg[15] != 0) || (app.scr_hensu[261] != 0)) {
							if (old_selSys == 1)
								app.selSys = (short)4;
							else {
								if (old_selSys == 4)
									app.selSys = (short)1;
							}
							sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
						}
					}
				}
				else {
					if ((app.joyCnt & 192) != 0) {
						// (selAsk + 1) & 1 flips between the two answers: 0 becomes 1 and 1
						// becomes 0.
						app.selAsk = (short)((app.selAsk + 1) & 1);
						snd_req_sub(app, 13, 1);
					}
				}
			}
		}
		else {
			disp_efe_ctrl(app);
			// Bit 128 in efe_draw_flg marks the effect as finished. If selEqu is 1, it is only
			// reset. Otherwise, when btl_jump is set, a nonzero btl_shouhi_agp_num is passed to
			// sint_add on kakin_hensu, saved, and zeroed, and then every menu is closed and gamPha
			// is set to 5.
			if ((app.efe_draw_flg & 128) != 0) {
				app.efe_draw_flg = (byte)0;
				if (app.selEqu == 1)
					app.selEqu = (short)0;
				else {
					if ((app.btl_jump != 0) && (app.btl_shouhi_agp_num != 0)) {
						sint_add(app, app.kakin_hensu, 0, app.btl_shouhi_agp_num);
						data_idx_save_short(app, app.kakin_hensu, 6, 0, (int)app.kakin_hensu.Length);
						app.btl_shouhi_agp_num = 0;
					}
					kill_menu_ret_all(app);
					app.gamPha = (byte)5;
				}
			}
		}

		return;
	}


	void menu_sys_draw(GameLib app)
	{
		int i, c, x, y, tmp;
		int[] strPtn = new int[] {375, 376, 377, 378, 379};

		for (i = 0; i < 5; i++) {
			x = 48 + i * 180;
			y = 240;
			c = 100;
			if (i == app.selSys) {
				if (app.genCnt == 0) {
					if ((app.sys_save[31] != 0) && (app.selOpt == 0))
						c = icade_col_par_get();
				}
				else
					c = 50;
			}

			// The icon argument is 12 + i. It is 0 for the disabled icon 0 and for every icon
			// while the dialog is open, and then icon 0 is also drawn at colour 50.
			if (((i == 0) && ((app.scr_flg[15] != 0) || (app.scr_hensu[261] != 0))) || (app.genCnt != 0)) {
				tmp = 0;
				if (i == 0) {
					if ((app.scr_flg[15] != 0) || (app.scr_hensu[261] != 0))
						c = 50;
				}
			}
			else
				tmp = 12 + i;

			draw_menu_icon_button(app, strPtn[i], x, y, 100, tmp, 100, c, 0, 0, 0, 0);
		}


		if (app.genCnt != 0) {
			window_draw3(app, 80, 160, 800, 240, 512);
			setFont(0, 26);
			__setColor(app, 16777215);
			if (japan)
				drawStringCenter("タイトルへ戻りますか？", 480, 188);
			else
				drawStringCenter("Return to title?", 480, 188);
			__setColor(app, 0xff0000);
			if (japan) {
				drawStringCenter("ご利用端末や端末内環境によって、アプリの起動や中断からのゲーム再開時、", 480, 410);
				drawStringCenter("データの読み込みに多少時間がかかる場合があります。", 480, 438);
			}
			else {
				drawStringCenter("Depending on mobile device type and applications in use, varying load", 480, 410);
				drawStringCenter("times may be experienced when starting or resuming the game.", 480, 438);
			}

			for (i = 0; i < 2; i++) {
				c = 100;
				if ((i == app.selAsk) && ((app.sys_save[31] != 0) && (app.efe_draw_flg == 0)))
					c = icade_col_par_get();

				// The answer buttons are drawn right to left: answer 0 at x 580 and answer 1 at x
				// 280.
				draw_menu_icon_button(app, 283 + i, 280 + (1 - i) * 300, 260, 100, 12 + i, 100, c, 0, 0, 0, 0);
			}
		}

		if (app.efe_draw_flg != 0)
			efe_draw(app);

		return;
	}


	void menu_sys_ret(GameLib app)
	{
		// While the effect runs, back does nothing except set menu_ret_snd_cancel_flg. With the
		// dialog open, back only closes it.
		if (app.efe_draw_flg == 0) {
			if (app.genCnt != 0)
				app.genCnt = (short)0;
			else {
				if (app.btl_jump == 0) {
					app.sftKeyChg2 = (byte)0;
					sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
					app.selSys = (short)0;
					app.selGrp = (short)0;
					app.selOpt = (short)0;
				}
				else {
					// Reached from battle: clears btl_jump and restores the battle menu cursor,
					// key mode and status drawing before the menu closes.
					app.btl_jump = (byte)0;
					app.sftKeyChg = (byte)0;
					app.sftKeyChg2 = (byte)6;
					sel_ctrl_sub_init(app, 2, app.selBtlBk, 5, 2, 1);
					app.ply_stat_draw_flg = (byte)1;
					app.sync_time = 80;
					app.ply_stat_draw_flg = (byte)2;
					shared_data.key_spr_not_draw = (byte)1;
					shared_data.sys_window_flg |= 32;
					menu_bup_sub_img_del(app);
				}

				if (japan)
					app.menu_title = "MENU";
				else
					app.menu_title = "Menu";

				kill_menu();
			}
		}
		else
			menu_ret_snd_cancel_flg = 1;

		return;
	}

	void menu_kakin_init(GameLib app)
	{
		app.selGrp = (short)0;
		app.selSys = (short)0;
		app.itemIdx = (short)0;
		app.itemIdxSta = (short)0;
		app.sftKeyChg = (byte)4;
		app.sftKeyChg2 = (byte)0;
		// Refreshes player_max from player_num_get before kakin_sel_ctrl_init runs.
		app.player_max = (sbyte)player_num_get(app);
		
		kakin_sel_ctrl_init(app, 0);
		
		app.kakin_shop_flg = (byte)1;
		app.cptDrw |= 0x4000000;
		add_menu(new Delegate(menu_kakin_ctrl), new Delegate(menu_kakin_draw), new Delegate(menu_kakin_ret));
		
		analytics_send_idx(app, 54, (long)1);
		app.selEqu = (short)0;
	}


	void menu_kakin_ctrl(GameLib app)
	{
		kakin_chk_ctrl(app);
	}


	void menu_kakin_draw(GameLib app)
	{
		// Sets bit 0x4000000 of cptDrw on every draw call, as the init does.
		app.cptDrw |= 0x4000000;
	}


	void menu_kakin_ret(GameLib app)
	{
		// Back also goes through kakin_chk_ctrl, and the menu closes only when that call has left
		// kakin_shop_flg at 99. The main menu cursor is then rebuilt, and selSys is taken from
		// selOptSta.
		kakin_chk_ctrl(app);
		if (app.kakin_shop_flg == 99) {
			app.selOpt = (short)1;
			app.kakin_shop_flg = (byte)0;
			app.selSys = app.selOptSta;
			sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
			kill_menu();
		}
	}
}
