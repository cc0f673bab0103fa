public partial class gameSystem {
	
	
	/// <summary>
	/// Base values for scr_action_chk; entry 0 is used when making characters from messages, entry
	/// 1 when checking whether a touched character starts an event.
	/// </summary>
	private int[] tbl_make_base;
	
	/// <summary>
	/// Flag values that go with tbl_make_base, paired by the same index.
	/// </summary>
	private int[] tbl_make_makFlg;
	
	/// <summary>
	/// Event numbers listed here are refused by flg_eve_sys_set_chk, so they never set their
	/// scr_flg entry.
	/// </summary>
	private short[] flg_eve_sys_set_cancel_tbl;
	
	/// <summary>
	/// Walks makMstCnt slots starting at mst_chr_idx. An active slot (flg bit 1) that has no make
	/// number is parked: flg2 bit 2 is set and the map is redrawn. A parked slot that now has a
	/// make number is cleared and rebuilt by gchr_Chara from the bytes that follow that number.
	/// </summary>
	private void sub_mst_make_ctrl(gameSystem.GameLib app)
	{
		app.mst_chr_cnt = app.makMstCnt;
		for (int i = 0; i < app.mst_chr_cnt; i++) {
			int chr_make_no = app.makMstIdx[i];
			int chr_idx = i + app.mst_chr_idx;
			if ((app.gchr_flg[chr_idx] & 1) != 0 && (app.gchr_flg2[chr_idx] & 2) == 0) {
				if (chr_make_no == 0) {
					app.gchr_flg[chr_idx] = gameSystem.KEY_DIR_5;
					app.gchr_flg2[chr_idx] = 2;
					app.gchr_char_type[chr_idx] = 2;
					app.map_rewrite_flg = 1;
					// Skipping here means a slot parked in this pass is not rebuilt until a later
					// pass.
					continue;
				}
			}
			if (chr_make_no != 0 && (app.gchr_flg2[chr_idx] & 2) != 0) {
				app.gchr_flg[chr_idx] = 0;
				app.gchr_flg2[chr_idx] = 0;
				// This byte holds two fields. The high nibble and the low nibble are each masked
				// with KEY_DIR_3 and passed as separate arguments.
				sbyte chr_dir = (sbyte)this.get_byte_code(app, chr_make_no + 3);
				this.gchr_Chara(app, chr_idx, (short)this.get_byte_code(app, chr_make_no + 4), (short)this.get_byte_code(app, chr_make_no + 5), (sbyte)this.get_byte_code(app, chr_make_no + 1), (sbyte)this.get_byte_code(app, chr_make_no + 2), (sbyte)(chr_dir >> 4 & gameSystem.KEY_DIR_3), (sbyte)(chr_dir & gameSystem.KEY_DIR_3), (short)this.get_byte_code(app, chr_make_no + 6), (short)this.get_byte_code(app, chr_make_no + 7), (short)this.get_byte_code(app, chr_make_no + 8), (short)this.get_byte_code(app, chr_make_no + 9), (short)this.get_byte_code(app, chr_make_no + 10), (sbyte)this.get_byte_code(app, chr_make_no + 11), (sbyte)this.get_byte_code(app, chr_make_no + gameSystem.KEY_DIR_0), 0, -1, 0);
			}
		}
	}
	
	/// <summary>
	/// Does the same park-or-rebuild pass as sub_mst_make_ctrl, but over the object slots given by
	/// makObjCnt, makObjIdx and obj_chr_idx.
	/// </summary>
	private void sub_obj_make_ctrl(gameSystem.GameLib app)
	{
		app.obj_chr_cnt = app.makObjCnt;
		for (int i = 0; i < app.obj_chr_cnt; i++) {
			int chr_make_no = app.makObjIdx[i];
			int chr_idx = i + app.obj_chr_idx;
			if ((app.gchr_flg[chr_idx] & 1) != 0 && (app.gchr_flg2[chr_idx] & 2) == 0) {
				if (chr_make_no == 0) {
					app.gchr_flg[chr_idx] = gameSystem.KEY_DIR_5;
					app.gchr_flg2[chr_idx] = 2;
					app.gchr_char_type[chr_idx] = 2;
					app.map_rewrite_flg = 1;
					continue;
				}
			}
			if (chr_make_no != 0 && (app.gchr_flg2[chr_idx] & 2) != 0) {
				app.gchr_flg[chr_idx] = 0;
				app.gchr_flg2[chr_idx] = 0;
				sbyte chr_dir = (sbyte)this.get_byte_code(app, chr_make_no + 3);
				this.gchr_Chara(app, chr_idx, (short)this.get_byte_code(app, chr_make_no + 4), (short)this.get_byte_code(app, chr_make_no + 5), (sbyte)this.get_byte_code(app, chr_make_no + 1), (sbyte)this.get_byte_code(app, chr_make_no + 2), (sbyte)(chr_dir >> 4 & gameSystem.KEY_DIR_3), (sbyte)(chr_dir & gameSystem.KEY_DIR_3), (short)this.get_byte_code(app, chr_make_no + 6), (short)this.get_byte_code(app, chr_make_no + 7), (short)this.get_byte_code(app, chr_make_no + 8), (short)this.get_byte_code(app, chr_make_no + 9), (short)this.get_byte_code(app, chr_make_no + 10), (sbyte)this.get_byte_code(app, chr_make_no + 11), (sbyte)this.get_byte_code(app, chr_make_no + gameSystem.KEY_DIR_0), 0, -1, 0);
			}
		}
	}
	
	/// <summary>
	/// Mode 0 both tests the event and starts it when the test succeeds.
	/// </summary>
	private bool Scr_event_go_chk(gameSystem.GameLib app, short ev_num)
	{
		bool result = this.Scr_event_go_chk_sub(app, ev_num, 0);
		return result;
	}
	
	/// <summary>
	/// Returns true when character ev_num has an action with a nonzero byte after it. It only
	/// starts the event when mode is 0. With any other mode the message check (KEY_DIR_10) and the
	/// makParCnt reset (code 4) still run.
	/// </summary>
	private bool Scr_event_go_chk_sub(gameSystem.GameLib app, short ev_num, sbyte mode)
	{
		bool result = false;
		// Refused while flag bit 536870912 is set, while an event is running (scr_flg[KEY_DIR_24]
		// or scr_hensu[3]), or for character type 1.
		if ((app.gchr_flg[(int)ev_num] & 536870912) == 0 && app.scr_flg[gameSystem.KEY_DIR_24] == 0 && app.scr_hensu[3] == 0 && app.gchr_char_type[(int)ev_num] != 1) {
			app.scr_hensu[2] = app.scr_hensu[gameSystem.KEY_DIR_3];
			// Only the low 8 bits of ev_num are stored; for example, 300 becomes 44.
			app.scr_hensu[10] = (short)(ev_num & 255);
			app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
			app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];
			int action_idx = this.scr_action_chk_sub(app, app.scr_hensu[gameSystem.KEY_DIR_3], this.tbl_make_base[1], this.tbl_make_makFlg[1], mode);
			if (action_idx >= 0) {
				int chr_bg_idx = this.get_byte_code(app, action_idx + 1);
				if (chr_bg_idx != 0) {
					int go_flg = 1;
					// Code KEY_DIR_10 goes ahead only if a map message exists for the current map
					// event.
					if (chr_bg_idx == gameSystem.KEY_DIR_10) {
						bool toRet = this.eve_msg_go_chk(app);
						if (!toRet) {
							go_flg = 0;
						}
					}
					if (go_flg == 1) {
						if (chr_bg_idx == 4) {
							if (app.set_par_flg == 0) {
								app.makParCnt = 0;
							}
						}
						// Commits the event: input is cleared and the code is stored in
						// scr_hensu[3], which blocks further checks until that value is cleared.
						if (mode == 0) {
							app.movKey = 0;
							app.eve_chr_num = ev_num;
							app.scr_hensu[3] = (short)chr_bg_idx;
							app.scr_hensu[0] = 2;
							app.scr_flg[gameSystem.KEY_DIR_24] = 1;
						}
						result = true;
					}
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Returns true while a script holds the player's input, and sets the button flag in
	/// sys_window_flg to match.
	/// </summary>
	private bool Scr_lock_chk(gameSystem.GameLib app)
	{
		// A pending NPC event request locks input until player_walk_end_flg reaches 7, which
		// chr_mov_ctrl sets when a player move finishes.
		if (app.npc_eve_req != -1 && app.player_walk_end_flg != 7) {
			shared_data.sys_window_flg |= gameSystem.SYS_KEY_BUTTON_ON;
			return true;
		}
		if (app.scr_msg_wait == 3 && !app.mov_next_chk) {
			return false;
		}
		if (app.scr_flg[gameSystem.KEY_DIR_24] == 0 && app.scr_hensu[3] == 0 && app.chr_mov_flg == 0 && app.scr_msg_idx == -1 && app.scr_msg_wait == 0) {
			return false;
		}
		shared_data.sys_window_flg |= gameSystem.SYS_KEY_BUTTON_ON;
		// In message wait 2 input stays locked, but the button flag is taken back off.
		if (app.scr_msg_wait == 2) {
			shared_data.sys_window_flg &= ~gameSystem.SYS_KEY_BUTTON_ON;
		}
		return true;
	}
	
	/// <summary>
	/// Runs the byte-coded move script found at idx. chr_mov_flg is 0 when idle, 2 when the next
	/// code should be read, and 1 while a move is under way; chr_mov_code_get switches it from 1
	/// back to 2. Returns true only when the end code (-128) finds the mover at its destination.
	/// </summary>
	private bool chr_mov_ctrl(gameSystem.GameLib app, int idx)
	{
		bool result = false;
		// Defaults for a new script: the player moves at speed KEY_DIR_3 over 60 units, with no
		// target position (-1).
		if (app.chr_mov_flg == 0) {
			app.chr_mov_ply = 0;
			app.chr_mov_idx = 0;
			app.chr_mov_flg = 2;
			app.chr_mov_num = (sbyte)app.plyIdx;
			app.chr_mov_spd = gameSystem.KEY_DIR_3;
			app.chr_mov_dis = 60;
			app.gchr_flg[(int)app.chr_mov_num] |= 262144;
			app.chr_mov_y = -1;
			app.chr_mov_x = -1;
		}
		if (app.chr_mov_flg == 2) {
			bool loop_flg = true;
			// Codes that only change flags or the mover are handled in the same call; a code that
			// starts a move, or the end code, leaves the loop.
			do {
				sbyte mov_code = (sbyte)this.get_byte_code(app, idx + app.chr_mov_idx);
				switch (mov_code) {
					// End code. chr_mov_idx is not advanced, so the same code is read again on
					// each call until the mover's position matches its object position.
					case -128: {
						if (app.gchr_x[(int)app.chr_mov_num] == app.gchr_object_x[(int)app.chr_mov_num] && app.gchr_y[(int)app.chr_mov_num] == app.gchr_object_y[(int)app.chr_mov_num]) {
							if (app.chr_mov_ply != 0) {
								app.player_walk_end_flg = 7;
							}
							// -262337 is ~262336, so this clears bit 262144 together with bits 64
							// and 128 (192).
							app.gchr_flg[(int)app.chr_mov_num] &= -262337;
							app.chr_mov_flg = 0;
							result = true;
						} else {
							app.map_rewrite_flg = 1;
						}
						loop_flg = false;
						break;
					}
					// Switches the mover to the character whose index is the next byte, so this
					// code uses two bytes.
					case -127: {
						app.gchr_flg[(int)app.chr_mov_num] &= -262337;
						app.chr_mov_idx++;
						app.chr_mov_num = (sbyte)this.get_byte_code(app, idx + app.chr_mov_idx);
						app.gchr_flg[(int)app.chr_mov_num] |= 262144;
						app.chr_mov_idx++;
						break;
					}
					case -126: {
						app.gchr_flg[(int)app.chr_mov_num] |= 192;
						app.chr_mov_idx++;
						break;
					}
					case -125: {
						app.gchr_flg[(int)app.chr_mov_num] &= -193;
						app.chr_mov_idx++;
						break;
					}
					// Moves toward partner slot 1. The KEY_DIR_15 event only records the mover's
					// facing. The KEY_DIR_29 event faces direction 2 and saves the player's old
					// position. Any other event moves to the partner's object position.
					// chr_mov_ply is set whichever character is moving.
					case -123: {
						if (app.scr_hensu[3] == gameSystem.KEY_DIR_15) {
							app.scr_flg[gameSystem.KEY_DIR_27] = app.gchr_muki[(int)app.chr_mov_num];
							app.gchr_muki[1] = app.gchr_muki[(int)app.chr_mov_num];
						} else {
							if (app.scr_hensu[3] != gameSystem.KEY_DIR_29) {
								int partner_idx = 1;
								if (app.gchr_move_muki[(int)app.chr_mov_num] != app.gchr_muki[(int)app.chr_mov_num]) {
									app.gchr_muki[(int)app.chr_mov_num] = this.move_muki_get(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_x[partner_idx], app.gchr_y[partner_idx]);
								}
								app.chr_mov_x = app.gchr_object_x[partner_idx];
								app.chr_mov_y = app.gchr_object_y[partner_idx];
							} else {
								app.gchr_muki[(int)app.chr_mov_num] = 2;
								if ((app.sys_save[gameSystem.KEY_DIR_12] & gameSystem.KEY_DIR_3) != 0) {
									app.chr_mov_spd = gameSystem.KEY_DIR_18;
								}
								app.ply_old_x = app.gchr_x[app.plyIdx];
								app.ply_old_y = app.gchr_y[app.plyIdx];
							}
						}
						app.chr_mov_dis = 60;
						app.chr_mov_cod = app.gchr_muki[(int)app.chr_mov_num];
						app.map_rewrite_flg = 1;
						app.chr_mov_ply = 1;
						app.chr_mov_flg = 1;
						app.chr_mov_idx++;
						loop_flg = false;
						break;
					}
					// Does the same as -123 for partner slot 2, with KEY_DIR_17 and KEY_DIR_28 and
					// no special third case.
					case -122: {
						if (app.scr_hensu[3] == gameSystem.KEY_DIR_17) {
							app.scr_flg[gameSystem.KEY_DIR_28] = app.gchr_muki[(int)app.chr_mov_num];
							app.gchr_muki[2] = app.gchr_muki[(int)app.chr_mov_num];
						} else {
							int partner_idx = 2;
							if (app.gchr_move_muki[(int)app.chr_mov_num] != app.gchr_muki[(int)app.chr_mov_num]) {
								app.gchr_muki[(int)app.chr_mov_num] = this.move_muki_get(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_x[partner_idx], app.gchr_y[partner_idx]);
							}
							app.chr_mov_x = app.gchr_object_x[partner_idx];
							app.chr_mov_y = app.gchr_object_y[partner_idx];
						}
						app.chr_mov_dis = 60;
						app.chr_mov_cod = app.gchr_muki[(int)app.chr_mov_num];
						app.map_rewrite_flg = 1;
						app.chr_mov_ply = 1;
						app.chr_mov_flg = 1;
						app.chr_mov_idx++;
						loop_flg = false;
						break;
					}
					// Sends the mover past the screen edge in the direction of the last stored
					// chr_mov_cod. With code 0, scr_x 0, screen_width 480 and gchr_x 120, the
					// distance is 0 + 8*60 - 120 = 360. A code outside 0 to 3 keeps the old
					// distance.
					case -124: {
						app.scr_flg[gameSystem.KEY_DIR_1] = 1;
						app.view_x = app.view_object_x = app.scr_x;
						app.view_y = app.view_object_y = app.scr_y;
						app.chr_mov_spd = gameSystem.KEY_DIR_18;
						switch (app.chr_mov_cod) {
							case 0: {
								app.chr_mov_dis = (short)(app.scr_x + (short)((this.screen_width + 59) / 60) * 60 - app.gchr_x[(int)app.chr_mov_num]);
								break;
							}
							case 1: {
								app.chr_mov_dis = (short)(app.gchr_y[(int)app.chr_mov_num] - app.scr_y + 60);
								break;
							}
							case 2: {
								app.chr_mov_dis = (short)(app.gchr_x[(int)app.chr_mov_num] - app.scr_x + 60);
								break;
							}
							case 3: {
								app.chr_mov_dis = (short)(app.scr_y + (short)((this.screen_height + 59) / 60) * 60 - app.gchr_y[(int)app.chr_mov_num]);
								break;
							}
						}
						app.map_rewrite_flg = 1;
						if (app.chr_mov_num == app.plyIdx) {
							app.chr_mov_ply = 1;
						}
						app.chr_mov_flg = 1;
						app.chr_mov_idx++;
						loop_flg = false;
						break;
					}
					// Any other byte is taken as a move direction and starts a move of
					// chr_mov_dis.
					default: {
						app.map_rewrite_flg = 1;
						if (app.chr_mov_num == app.plyIdx) {
							app.chr_mov_ply = 1;
						}
						app.chr_mov_cod = mov_code;
						app.chr_mov_flg = 1;
						app.chr_mov_idx++;
						loop_flg = false;
						break;
					}
				}
			} while (loop_flg);
		}
		return result;
	}
	
	/// <summary>
	/// Returns true only for the character that chr_mov_ctrl is moving. Once it has no target (-1)
	/// or stands on it, the state goes back to 2 so the next code is read.
	/// </summary>
	private bool chr_mov_code_get(gameSystem.GameLib app, int num)
	{
		bool result = false;
		if (app.chr_mov_flg == 1 && app.chr_mov_num == num) {
			if (app.chr_mov_x == -1 || app.chr_mov_y == -1 || (app.chr_mov_x == app.gchr_x[num] && app.chr_mov_y == app.gchr_y[num])) {
				app.chr_mov_flg = 2;
			}
			result = true;
		}
		return result;
	}
	
	private bool eve_msg_go_chk(gameSystem.GameLib app)
	{
		// The event is stored in both map_msg_eve and scr_hensu[275] before it is tested.
		app.map_msg_eve = app.scr_hensu[275] = this.chk_event(app, 4, app.scr_hensu[299]);
		bool go_flg = this.eve_msg_go_chk_sub(app, app.scr_hensu[275]);
		if (go_flg) {
			return true;
		}
		return go_flg;
	}
	
	/// <summary>
	/// 9999 means no event. Otherwise the message key is 10000 plus the event number, so event 12
	/// gives 10012. A hit stores the key in scr_hensu[278] and clears the current message; a miss
	/// stores 9999.
	/// </summary>
	private bool eve_msg_go_chk_sub(gameSystem.GameLib app, short ev_num)
	{
		bool result = false;
		if (ev_num != 9999) {
			int msg_key = this.map_eve_msg_key_get(app, (int)ev_num);
			if (this.chk_scr_msg(app, app.scr_hensu[306], msg_key) != -1) {
				app.scr_hensu[278] = (short)msg_key;
				this.scr_msg_clr(app);
				return true;
			}
		}
		app.scr_hensu[278] = 9999;
		return result;
	}
	
	private int map_eve_msg_key_get(gameSystem.GameLib app, int ev_num)
	{
		int msg_key = 10000 + ev_num;
		return msg_key;
	}
	
	/// <summary>
	/// Runs at most once each time chrMakChk is set, but only clears the flag when scr_hensu[1] is
	/// nonzero, so a zero value leaves the check pending.
	/// </summary>
	private void mes_chr_make_chk(gameSystem.GameLib app)
	{
		if (app.chrMakChk && app.scr_hensu[1] != 0) {
			if (this.scr_action_chk(app, app.scr_hensu[1], this.tbl_make_base[0], this.tbl_make_makFlg[0]) >= 0) {
				this.char_make_ctrl(app);
			}
			app.chrMakChk = false;
		}
	}
	
	/// <summary>
	/// Handles a pending warp. When the target is map 207 or the current map, and scr_flg[1210] is
	/// 0, the character warps in place. Otherwise a map move to scr_hensu[260] is queued.
	/// mes_worp_flg is cleared on both paths.
	/// </summary>
	private void mes_worp_chk(gameSystem.GameLib app)
	{
		if (app.mes_worp_flg != 0) {
			if ((app.worpMap == 207 || app.worpMap == app.mapNum) && app.scr_flg[1210] == 0) {
				this.chara_worp(app, (short)app.worpPosX, (short)app.worpPosY, app.worpMuki);
				if (app.scr_flg[gameSystem.KEY_DIR_ANA_ALL4] == 2) {
					this.efe_set(app, 11, 4, 480, 320, 0);
					app.scr_flg[gameSystem.KEY_DIR_ANA_ALL4] = 0;
				}
			} else {
				this.set_map_pos(app, app.scr_hensu[260]);
				app.scr_hensu[6] = 6;
				if (app.scr_flg[71] == 0) {
					app.map_name_cancel = 1;
				}
				app.worp_name_bk = -1;
				app.worp_bit_bk = -1;
			}
			app.mes_worp_flg = 0;
		}
	}
	
	/// <summary>
	/// Accepts only event numbers from 0 to 169 that are not in the cancel table.
	/// </summary>
	private bool flg_eve_sys_set_chk(gameSystem.GameLib app, int eve)
	{
		bool result = true;
		if (eve >= 0 && eve < 170) {
			int tbl_cnt = flg_eve_sys_set_cancel_tbl.Length;
			for (int i = 0; i < tbl_cnt; i++) {
				if (eve == flg_eve_sys_set_cancel_tbl[i]) {
					result = false;
					break;
				}
			}
		} else {
			result = false;
		}
		return result;
	}
	
	private void flg_eve_sys_set(gameSystem.GameLib app, int eve)
	{
		bool set_ok = this.flg_eve_sys_set_chk(app, eve);
		if (set_ok == false) {
			return;
		}
		// For example, event 5 sets scr_flg[235].
		app.scr_flg[230 + eve] = 1;
	}
	
	/// <summary>
	/// sys_save[6] of 1 gives a message step of 10 and 0 gives 5; any other value leaves
	/// scr_msg_cnt_add unchanged.
	/// </summary>
	private void txt_spd_chg(gameSystem.GameLib app)
	{
		if (app.sys_save[6] == 1) {
			app.scr_msg_cnt_add = 10;
		} else {
			if (app.sys_save[6] != 0) {
				return;
			}
			app.scr_msg_cnt_add = 5;
		}
	}
	
	/// <summary>
	/// Finds the first of the KEY_DIR_18 top_msg_tbl rows whose first entry is 9999; returns -1
	/// when none is free.
	/// </summary>
	private int get_top_msg_idx(gameSystem.GameLib app)
	{
		int result = -1;
		for (int i = 0; i < gameSystem.KEY_DIR_18; i++) {
			if (app.top_msg_tbl[i][0] == 9999) {
				result = i;
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Finds the first empty string among the KEY_DIR_18 top_msg entries; returns -1 when none is
	/// empty.
	/// </summary>
	private int get_top_msg_idx2(gameSystem.GameLib app)
	{
		int result = -1;
		for (int i = 0; i < gameSystem.KEY_DIR_18; i++) {
			if (app.top_msg[i].Length <= 0) {
				result = i;
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Stores the text after the first ')' that follows "T(" in a free top_msg slot. "abT(3)Hello"
	/// gives "Hello". Without "T(" nothing is stored, and with no free slot the text is dropped.
	/// </summary>
	private void del_msg_com(gameSystem.GameLib app, string msg)
	{
		int len = msg.Length;
		int i = 0;
		for (; i < len; i++) {
			if (msg[i] == 'T' && i + 1 < len && msg[i + 1] == '(') {
				break;
			}
		}
		int done = 0;
		for (; i < len; i++) {
			if (done == 0 && msg[i] == ')') {
				int top_idx = this.get_top_msg_idx2(app);
				if (top_idx >= 0) {
					app.top_msg[top_idx] = msg.Substring(i + 1);
				}
				done = 1;
			}
		}
	}
	
	/// <summary>
	/// Copies only each part that starts at '%' and runs up to and including the next ')'.
	/// "a%b(1)c" gives "%b(1)"; an unclosed part copies to the end.
	/// </summary>
	private void del_msg_str(gameSystem.GameLib app, System.Text.StringBuilder ret_msg, string msg)
	{
		int len = msg.Length;
		for (int i = 0; i < len; i++) {
			if (msg[i] == '%') {
				for (; i < len; i++) {
					ret_msg.Append(msg.Substring(i, 1));
					if (msg[i] == ')') {
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// ret_msg gets the text with every %...% part removed. ret_msg2 keeps each part's opening '%'
	/// and its inner text but drops the closing '%'. "ab%x%c" gives "abc" and "ab%xc".
	/// </summary>
	private void del_com_str(gameSystem.GameLib app, System.Text.StringBuilder ret_msg, System.Text.StringBuilder ret_msg2, string msg)
	{
		int len = msg.Length;
		for (int i = 0; i < len; i++) {
			if (msg[i] == '%') {
				ret_msg2.Append(msg.Substring(i, 1));
				i++;
				for (; i < len; i++) {
					if (msg[i] == '%') {
						break;
					}
					ret_msg2.Append(msg.Substring(i, 1));
				}
			} else {
				ret_msg.Append(msg.Substring(i, 1));
				ret_msg2.Append(msg.Substring(i, 1));
			}
		}
	}

}
