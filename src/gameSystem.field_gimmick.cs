public partial class gameSystem {
	gameSystem.GCHR_PTN_CTRL[] gchr_ptn_ctrl_work;
	/// <summary>
	/// Queue of special key entries, used as a ring of 8 by spc_key_st (head) and spc_key_ed
	/// (tail). Each entry holds: [0] key, [1] frames left, [2] repeat count of changes to the same
	/// key, [3] last key seen, [4] and [5] accumulated per-axis movement.
	/// </summary>
	long[][] spc_key_buff;
	/// <summary>
	/// Web regions; only the first cobweb_ctrl_cnt entries are searched or drawn.
	/// </summary>
	gameSystem.COBWEB_CTRL[] cobweb_ctrl_work;
	/// <summary>
	/// Per-direction speeds indexed by the 0–7 code from key_vect_get, with one value per axis.
	/// </summary>
	int[][] vect_spd_tbl;
	/// <summary>
	/// Two sideways shake offsets, picked by frame parity in cobweb_draw.
	/// </summary>
	short[] cobweb_yure_tbl;
	short[] mini_map_png_size_tbl;
	/// <summary>
	/// Rows of {map number, size index, x, y}; a row whose first value is -1 ends the table.
	/// </summary>
	short[][] mini_map_png_data_tbl;
	/// <summary>
	/// Uses the first of the 8 display slots whose counter is 0 and returns 1, or returns 0 if
	/// every slot is busy. The index is stored as 16384 + item, and both base and current position
	/// are set to the scaled x and y.
	/// </summary>
	int bos_war_item_parts_make(gameSystem.GameLib app, int x, int y, int item) {
		int ret_code = 0;
		int i = 0;
		for (; i < 8; i++) {
			if (app.itemDspCnt[i] == 0) {
				break;
			}
		}
		if (i < 8) {
			app.itemDspIdx[i] = (short)(16384 + item);
			app.itemDspCnt[i] = 127;
			app.itemDspEfe[i] = bos_war_item_stat_tbl[item][11];
			app.itemDspPosX[i] = app.itemDspBseX[i] = x * gameSystem.KEY_DIR_4;
			app.itemDspPosY[i] = app.itemDspBseY[i] = y * gameSystem.KEY_DIR_4;
			ret_code = 1;
		}
		return ret_code;
	}
	/// <summary>
	/// Returns -1 when there are no entries, 0 when a check fails partway, 2 when the loop finishes
	/// but a character maps to a spot with a different image or a spot already taken, and 1
	/// otherwise. chk_work has 9 slots, so hako_nose_cnt must not exceed 9.
	/// </summary>
	short hako_nose_chk(gameSystem.GameLib app) {
		int i, j, k;
		int yet_cnt;
		int dup_cnt;
		int[] chk_work = new int[9];
		short result;
		if (app.hako_nose_cnt > 0) {
			for (k = 0; k < 9; k++) {
				chk_work[k] = 0;
			}
			result = 0;
			dup_cnt = 0;
			for (i = 0; i < app.hako_nose_cnt; i++) {
				// Only the low 8 bits of the second row name the character.
				yet_cnt = (int)(app.hako_nose_chr[1][i] & 255);
				k = -1;
				if ((app.gchr_flg[yet_cnt] & 1) != 0 && app.ply_act_num != yet_cnt) {
					// A character only gets a spot when bit 0 of its flags is set and it is not
					// the acting player; otherwise k stays -1 and the loop stops.
					k = talk_chk(app, yet_cnt, app.gchr_x[yet_cnt], app.gchr_y[yet_cnt], app.gchr_move_muki[yet_cnt], 0);
				}
				if (k < 0) {
					break;
				}
				// Finds the entry whose own spot (row 0) equals the spot this character faces; if
				// none matches, the loop also stops early and the result stays 0.
				for (j = 0; j < app.hako_nose_cnt; j++) {
					if (app.hako_nose_chr[0][j] == (sbyte)k) {
						break;
					}
				}
				if (j >= app.hako_nose_cnt) {
					break;
				}
				// A mismatch in image number marks the result as 2 but does not stop the scan.
				if (app.gchr_image_num[(int)app.hako_nose_chr[1][j]] != app.gchr_image_num[(int)app.hako_nose_chr[1][i]]) {
					dup_cnt = 1;
				} else {
					chk_work[i] = k;
					// Two characters reaching the same spot also give result 2.
					for (j = 0; j < i; j++) {
						if (chk_work[j] == k) {
							dup_cnt = 1;
							break;
						}
					}
				}
			}
			// i only equals hako_nose_cnt when no break happened, so any early stop leaves result
			// 0.
			if (i == app.hako_nose_cnt) {
				if (dup_cnt != 0) {
					result = 2;
				} else {
					result = 1;
				}
			}
		} else {
			result = -1;
		}
		return result;
	}
	/// <summary>
	/// Both fields set to -1 mean that no pull request is pending.
	/// </summary>
	void scr_eve_move_suikomi_init(gameSystem.GameLib app) {
		app.scr_eve_move_suikomi_eve = -1;
		app.scr_eve_move_suikomi_chr = -1;
	}
	void scr_eve_move_suikomi_req(gameSystem.GameLib app, int eve, int idx) {
		app.scr_eve_move_suikomi_eve = (short)eve;
		app.scr_eve_move_suikomi_chr = (short)idx;
	}
	/// <summary>
	/// The request is cleared only when it is pending and belongs to character idx.
	/// </summary>
	void scr_eve_move_suikomi_clr(gameSystem.GameLib app, int idx) {
		if (app.scr_eve_move_suikomi_eve != -1 && app.scr_eve_move_suikomi_chr != -1 && app.scr_eve_move_suikomi_chr == idx) {
			scr_eve_move_suikomi_init(app);
		}
	}
	/// <summary>
	/// When a request is pending for idx, this snaps the pending move target to the event's x or y
	/// on each axis where the event's size is 60. It clears the request as soon as either axis is
	/// snapped.
	/// </summary>
	int scr_eve_move_suikomi_chk(gameSystem.GameLib app, int idx, int pcnt, int vec) {
		int ret_code = 0;
		int eve;
		if (app.scr_eve_move_suikomi_eve != -1 && app.scr_eve_move_suikomi_chr != -1 && app.scr_eve_move_suikomi_chr == idx) {
			eve = app.scr_eve_move_suikomi_eve;
			if (app.gchr_atr_size_x[eve] == 60 && app.wk_move_pos_x[pcnt] != app.gchr_x[eve]) {
				app.wk_move_pos_x[pcnt] = app.gchr_x[eve];
				scr_eve_move_suikomi_init(app);
			}
			if (app.gchr_atr_size_y[eve] == 60 && app.wk_move_pos_y[pcnt] != app.gchr_y[eve]) {
				app.wk_move_pos_y[pcnt] = app.gchr_y[eve];
				scr_eve_move_suikomi_init(app);
			}
		}
		return ret_code;
	}
	short monster_status_get(gameSystem.GameLib app, int statIdx, int typ) {
		short status = 0;
		return status;
	}
	/// <summary>
	/// Scans the 10 lift slots, sets the script flag of the first slot holding num, and does
	/// nothing when none matches.
	/// </summary>
	void lift_chr_flg_set(gameSystem.GameLib app, int num) {
		int i;
		for (i = 0; i < 10; i++) {
			if (app.lift_chr_num[i] == num) {
				app.scr_flg[app.lift_chr_flg[i]] = 1;
				return;
			}
		}
	}
	int soubi_status_chk(gameSystem.GameLib app, int pidx, int status) {
		int ret_code = 0;
		return ret_code;
	}
	/// <summary>
	/// Gives the remaining count for the player's attribute slot, or 0 when the player's type is
	/// not 0 or 1 or the count is not positive. The slots are laid out two per attribute, one per
	/// player. For example, pidx 1 with zokusei 3 reads index 1654 + 1 + 6 = 1661.
	/// </summary>
	int chk_ply_spc(gameSystem.GameLib app, int pidx, int zokusei) {
		int idx;
		int typ = app.scr_hensu[269 + pidx];
		if (typ >= 0 && typ < 2) {
			idx = 1654 + (pidx + zokusei * 2);
			if (app.scr_hensu[idx] > 0) {
				return app.scr_hensu[idx];
			}
		}
		return 0;
	}
	void chk_ply_spc_ctrl(gameSystem.GameLib app) {
		int last;
		int idx;
		int pcnt;
		int typ = app.scr_hensu[269 + app.plyIdx];
		int typ2;
		// Work here runs only on every 10th frame, with no key of mask 1225 held, no movKey and no
		// warp walk.
		if (app.sysTim % 10 == 0 && (app.joy & 1225L) == 0L && app.movKey == 0 && app.worpWalk == 0) {
			int r_cnt = soubi_status_chk(app, app.plyIdx, 32768);
			if (r_cnt > 0) {
				int max = app.scr_hensu[1454 + typ];
				// Percentage of max, rounded up. For example, max 250 at r_cnt 3 gives (750 + 99)
				// / 100 = 8.
				int heal_cnt = (max * r_cnt + 99) / 100;
				app.gchr_hp[app.plyIdx] += (short)heal_cnt;
				if (app.gchr_hp[app.plyIdx] > max) {
					app.gchr_hp[app.plyIdx] = (short)max;
				}
				// The scr_hensu slot at 1452 + typ mirrors the player's current HP, which the
				// countdown loop below reads.
				app.scr_hensu[1452 + typ] = app.gchr_hp[app.plyIdx];
			}
			r_cnt = soubi_status_chk(app, app.plyIdx, 40960);
			if (r_cnt > 0) {
				int max = app.scr_hensu[1458 + typ];
				int heal_cnt = (max * r_cnt + 99) / 100;
				app.scr_hensu[1456 + typ] += (short)heal_cnt;
				if (app.scr_hensu[1456 + typ] > max) {
					app.scr_hensu[1456 + typ] = (short)max;
				}
			}
		}
		// Each frame, counts down all 9 attribute slots for both players by one. A player whose
		// mirrored HP is 0 or less has their slots cleared, and a player whose type is negative is
		// left untouched.
		for (pcnt = 0; pcnt < 9; pcnt++) {
			idx = 1654 + pcnt * 2;
			for (last = 0; last < 2; last++) {
				typ2 = app.scr_hensu[269 + last];
				if (typ2 < 0) {
					continue;
				}
				if (app.scr_hensu[1452 + typ2] > 0) {
					if (app.scr_hensu[idx + last] > 0) {
						app.scr_hensu[idx + last]--;
					}
				} else {
					app.scr_hensu[idx + last] = 0;
				}
			}
		}
	}
	/// <summary>
	/// Empties the queue and clears the speed override, pattern lock and sliding key for both
	/// characters; the entry contents in spc_key_buff stay as they were.
	/// </summary>
	void spc_key_init(gameSystem.GameLib app) {
		spc_key_st = spc_key_ed = 0;
		app.ply_spd_chg[0] = app.ply_spd_chg[1] = (short)0;
		app.chr_ptn_lock[0] = app.chr_ptn_lock[1] = 0L;
		app.suberi_key[0] = app.suberi_key[1] = 0L;
	}
	/// <summary>
	/// Returns -1 when the queue is empty or the head has no frames left, and otherwise the head
	/// key while spending one frame. When the head runs out and the queue becomes empty, it returns
	/// -2 instead, so a caller can tell that the last frame was used.
	/// </summary>
	long spc_key_chk(gameSystem.GameLib app) {
		int st;
		int ed;
		long key = -1L;
		st = spc_key_st;
		ed = spc_key_ed;
		if (st != ed && spc_key_buff[st][1] > 0L) {
			key = spc_key_buff[st][0];
			spc_key_buff[st][1]--;
			if (spc_key_buff[st][1] <= 0L) {
				spc_key_buff[st][1] = 0L;
				st++;
				if (st >= 8) {
					st = 0;
				}
				if (st == ed) {
					key = -2L;
				}
			}
		}
		spc_key_st = st;
		return key;
	}
	/// <summary>
	/// Returns 1 while the head entry still has frames to run, else 0.
	/// </summary>
	int spc_key_info(gameSystem.GameLib app) {
		int st;
		int ed;
		long key = -1L;
		st = spc_key_st;
		ed = spc_key_ed;
		if (st != ed && spc_key_buff[st][1] > 0L) {
			return 1;
		}
		return 0;
	}
	/// <summary>
	/// Mode 2, or the player being moved by a character move, cancels everything. Mode 4 does
	/// nothing on an empty queue. Mode 0 or an empty queue starts a new entry. Any other case
	/// adjusts the running head entry and may restart it.
	/// </summary>
	void spc_key_set(gameSystem.GameLib app, long key, int cnt, int mode) {
		int last;
		int st;
		int ed;
		int req;
		int lspd;
		long bak;
		long[] vect;
		req = 0;
		st = spc_key_st;
		ed = spc_key_ed;
		if (mode == 2 || app.chr_mov_flg != 0 && app.chr_mov_num == app.plyIdx) {
			app.chr_ptn_lock[0] = app.chr_ptn_lock[1] = 0L;
			app.ply_spd_chg[0] = app.ply_spd_chg[1] = (short)0;
			app.suberi_key[0] = app.suberi_key[1] = 0L;
			spc_key_st = spc_key_ed = 0;
			return;
		}
		if (mode == 4 && st == ed) {
			return;
		}
		if (mode == 0) {
			req = 1;
		} else if (st == ed) {
			req = 1;
		} else {
			if (mode == 4) {
				// Mode 4 cuts the head down to at most 1 remaining frame, but never to 0.
				if (spc_key_buff[st][1] > 2L) {
					spc_key_buff[st][1] = 2L;
				}
				spc_key_buff[st][1]--;
				if (spc_key_buff[st][1] <= 0L) {
					spc_key_buff[st][1] = 1L;
				}
			}
			// The speed is doubled while scr_hensu[1651] is positive and halved while the head has
			// fewer than KEY_LADDER frames left; the sub character copies it only when bits 2 and
			// 128 of scr_hensu[1434] are both set.
			lspd = gameSystem.KEY_DIR_3;
			if (app.scr_hensu[1651] > 0) {
				lspd *= 2;
			}
			if (spc_key_buff[st][1] < gameSystem.KEY_LADDER) {
				lspd /= 2;
			}
			app.ply_spd_chg[app.plyIdx] = (short)lspd;
			if ((app.scr_hensu[1434] & 2) != 0 && (app.scr_hensu[1434] & 128) != 0) {
				app.ply_spd_chg[app.ply_sub_num] = (short)lspd;
			}
			if ((key & gameSystem.DEF_KEY_MOVE) != 0L) {
				bak = spc_key_buff[st][0] & gameSystem.DEF_KEY_MOVE;
				key &= gameSystem.DEF_KEY_MOVE;
				// A new direction locks the pattern at speed 7. When the partner follows, it costs
				// 2 frames, again floored at 1.
				if (key != bak) {
					app.chr_ptn_lock_wait[0] = app.chr_ptn_lock_wait[1] = (short)-1;
					app.ply_spd_chg[app.plyIdx] = 7;
					app.chr_ptn_lock[app.plyIdx] = key;
					if ((app.scr_hensu[1434] & 4) != 0) {
						app.suberi_key[app.ply_sub_num] = key;
					}
					if ((app.scr_hensu[1434] & 2) != 0 && (app.scr_hensu[1434] & 128) != 0) {
						app.ply_spd_chg[app.ply_sub_num] = 7;
						app.gchr_spd[app.ply_sub_num] = 7;
						app.chr_ptn_lock[0] = key;
						app.chr_ptn_lock[1] = key;
						spc_key_buff[st][1] -= 2L;
						if (spc_key_buff[st][1] <= 0L) {
							spc_key_buff[st][1] = 1L;
						}
					}
					if (key == spc_key_buff[st][3]) {
						spc_key_buff[st][2]++;
					} else {
						spc_key_buff[st][2] = 0L;
						spc_key_buff[st][3] = key;
					}
					// More than 9 changes in a row to the same key (the 10th onward) restart the
					// entry with half the requested frame count.
					if (spc_key_buff[st][2] > 9L) {
						req = 1;
						cnt /= 2;
					}
				} else {
					app.chr_ptn_lock[0] = app.chr_ptn_lock[1] = 0L;
					// Holding the same direction adds 4 frames, capped at KEY_PAUSE. Sound 14
					// plays on reaching the cap only while first_suberi_flg is 0, and the flag is
					// then set to 4.
					spc_key_buff[st][1] += 4L;
					if (spc_key_buff[st][1] > gameSystem.KEY_PAUSE) {
						if (app.first_suberi_flg == 0) {
							snd_req_sub(app, 14, 1);
						}
						app.first_suberi_flg = 4;
						spc_key_buff[st][1] = gameSystem.KEY_PAUSE;
					}
					spc_key_buff[st][2] = 0L;
					spc_key_buff[st][3] = key;
					app.suberi_key[app.plyIdx] = key;
					if ((app.scr_hensu[1434] & 2) == 0) {
						app.suberi_key[app.ply_sub_num] = key;
					}
				}
				if (spc_key_buff[st][1] <= 0L) {
					req = 1;
				}
			}
		}
		// A restart always rebuilds entry 0 and sets the tail to 1, so only a single entry is live
		// afterwards.
		if (req != 0) {
			app.chr_ptn_lock_wait[0] = app.chr_ptn_lock_wait[1] = (short)-1;
			app.ply_spd_chg[0] = app.ply_spd_chg[1] = (short)0;
			spc_key_st = spc_key_ed = 0;
			last = 0;
			spc_key_buff[last][3] = spc_key_buff[last][0] = key;
			spc_key_buff[last][1] = (long)cnt;
			spc_key_buff[last][2] = 0L;
			vect = new long[2];
			// The movement totals are read back from entry 0 before cnt × speed is added, so they
			// keep adding up across restarts.
			vect[0] = spc_key_buff[last][4];
			vect[1] = spc_key_buff[last][5];
			spc_key_vect_get(app, key, cnt, vect);
			spc_key_buff[last][4] = vect[0];
			spc_key_buff[last][5] = vect[1];
			last++;
			if (last >= 8) {
				last = 0;
			}
			spc_key_ed = last;
		}
	}
	/// <summary>
	/// Pairs of bits are tested before single bits, so a combined key gets its own code. For
	/// example, key 129 (128|1) gives 5, not 2. With no match, the code falls back to jidou_muki
	/// unless that is -1.
	/// </summary>
	int key_vect_get(long key) {
		int vect = -1;
		if ((key & 128L) != 0L && (key & 1L) != 0L) {
			vect = 5;
		} else if ((key & 128L) != 0L && (key & 8L) != 0L) {
			vect = 6;
		} else if ((key & 64L) != 0L && (key & 1L) != 0L) {
			vect = 4;
		} else if ((key & 64L) != 0L && (key & 8L) != 0L) {
			vect = 7;
		} else if ((key & 128L) != 0L) {
			vect = 2;
		} else if ((key & 64L) != 0L) {
			vect = 0;
		} else if ((key & 1L) != 0L) {
			vect = 1;
		} else if ((key & 8L) != 0L) {
			vect = 3;
		}
		if (vect == -1 && gameLibWork.jidou_muki != -1) {
			vect = gameLibWork.jidou_muki;
		}
		return vect;
	}
	/// <summary>
	/// Adds cnt × the direction's speed to each axis of _p_vect in place. For example, cnt 3 with
	/// speed 4 adds 12. Nothing changes when no direction is found.
	/// </summary>
	void spc_key_vect_get(gameSystem.GameLib app, long key, int cnt, long[] _p_vect) {
		int i;
		int vect = key_vect_get(key);
		if (vect != -1) {
			for (i = 0; i < 2; i++) {
				long calc;
				calc = cnt;
				calc *= vect_spd_tbl[vect][i];
				calc += _p_vect[i];
				_p_vect[i] = calc;
			}
		}
	}
	/// <summary>
	/// Returns the first web region whose half-open rectangle [pos, pos+siz) holds the point, or
	/// null.
	/// </summary>
	gameSystem.COBWEB_CTRL pos_cobweb_ctrl_get(gameSystem.GameLib app, int x, int y) {
		int i;
		gameSystem.COBWEB_CTRL[] wCtrl;
		if (cobweb_ctrl_cnt > 0) {
			wCtrl = cobweb_ctrl_work;
			for (i = 0; i < (int)cobweb_ctrl_cnt; i++) {
				if (x >= wCtrl[i].posX && x < wCtrl[i].posX + wCtrl[i].sizX && y >= wCtrl[i].posY && y < wCtrl[i].posY + wCtrl[i].sizY) {
					return wCtrl[i];
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Tiles are 60 units square. The first region holding the point gives the tile at (x/60,
	/// y/60), which can still be null if that region has no tile array.
	/// </summary>
	gameSystem.COBWEB_TCB pos_cobweb_tcb_get(gameSystem.GameLib app, int x, int y) {
		int i;
		gameSystem.COBWEB_CTRL[] wCtrl;
		gameSystem.COBWEB_TCB wTcb = null;
		if (cobweb_ctrl_cnt > 0) {
			wCtrl = cobweb_ctrl_work;
			for (i = 0; i < (int)cobweb_ctrl_cnt; i++) {
				if (x >= wCtrl[i].posX && x < wCtrl[i].posX + wCtrl[i].sizX && y >= wCtrl[i].posY && y < wCtrl[i].posY + wCtrl[i].sizY) {
					short mx = (short)(x / 60);
					short my = (short)(y / 60);
					wTcb = cobweb_tcb_get(app, wCtrl[i], mx, my);
					break;
				}
			}
		}
		return wTcb;
	}
	gameSystem.COBWEB_TCB chr_cobweb_tcb_get(gameSystem.GameLib app, int x, int y) {
		// Each character-based check here moves the character origin by KEY_DIR_18 across and 59
		// down before probing.
		x += gameSystem.KEY_DIR_18;
		y += 59;
		gameSystem.COBWEB_TCB tcb;
		tcb = pos_cobweb_tcb_get(app, x, y);
		return tcb;
	}
	/// <summary>
	/// Returns 0 when the probed tile is active (act 1) and still visible, else -1.
	/// </summary>
	int cobweb_pos_chk(gameSystem.GameLib app, int x, int y) {
		int pass_chk = -1;
		gameSystem.COBWEB_TCB tcb;
		x += gameSystem.KEY_DIR_18;
		y += 59;
		tcb = pos_cobweb_tcb_get(app, x, y);
		if (tcb != null && tcb.act == 1 && tcb.ptn != -1) {
			pass_chk = 0;
		}
		return pass_chk;
	}
	int cobweb_chr_chk(gameSystem.GameLib app, int x, int y) {
		int pass_chk = -1;
		gameSystem.COBWEB_TCB tcb;
		x += gameSystem.KEY_DIR_18;
		y += 59;
		// The lock is cleared first so it only names the tile found by this call; cobweb_mag_chk
		// spares the locked tile.
		cobweb_mag_lock = null;
		tcb = pos_cobweb_tcb_get(app, x, y);
		if (tcb != null && tcb.act == 1 && tcb.ptn != -1) {
			cobweb_mag_lock = tcb;
			pass_chk = 0;
		}
		return pass_chk;
	}
	/// <summary>
	/// Like cobweb_chr_chk, but only regions with ptntyp 1 count.
	/// </summary>
	int cobweb_speed_down_chk(gameSystem.GameLib app, int x, int y) {
		int pass_chk = -1;
		gameSystem.COBWEB_CTRL ctrl;
		gameSystem.COBWEB_TCB tcb;
		x += gameSystem.KEY_DIR_18;
		y += 59;
		cobweb_mag_lock = null;
		ctrl = pos_cobweb_ctrl_get(app, x, y);
		if (ctrl != null && ctrl.ptntyp == 1) {
			tcb = pos_cobweb_tcb_get(app, x, y);
			if (tcb != null && tcb.act == 1 && tcb.ptn != -1) {
				cobweb_mag_lock = tcb;
				pass_chk = 0;
			}
		}
		return pass_chk;
	}
	/// <summary>
	/// Uses the raw point with no character offset. Any visible tile outside a type 2 region is
	/// hidden by setting ptn to -1, except the locked tile, which is kept. It returns 0 in both
	/// cases.
	/// </summary>
	int cobweb_mag_chk(gameSystem.GameLib app, int x, int y) {
		int pass_chk = -1;
		gameSystem.COBWEB_CTRL ctrl;
		gameSystem.COBWEB_TCB tcb;
		ctrl = pos_cobweb_ctrl_get(app, x, y);
		if (ctrl != null && ctrl.typ != 2) {
			tcb = pos_cobweb_tcb_get(app, x, y);
			if (tcb != null && tcb.ptn != -1) {
				if (cobweb_mag_lock == null || cobweb_mag_lock != tcb) {
					tcb.ptn = -1;
				}
				pass_chk = 0;
			}
		}
		return pass_chk;
	}
	/// <summary>
	/// In type 2 regions, a visible tile gets timer 1 instead of being hidden.
	/// </summary>
	int cobweb_timer_chk(gameSystem.GameLib app, int x, int y) {
		int pass_chk = -1;
		gameSystem.COBWEB_CTRL ctrl;
		gameSystem.COBWEB_TCB tcb;
		ctrl = pos_cobweb_ctrl_get(app, x, y);
		if (ctrl != null && ctrl.typ == 2) {
			tcb = pos_cobweb_tcb_get(app, x, y);
			if (tcb != null && tcb.ptn != -1) {
				tcb.timer = 1;
				pass_chk = 0;
			}
		}
		return pass_chk;
	}
	void cobweb_draw(gameSystem.GameLib app) {
		int c_cnt;
		gameSystem.COBWEB_CTRL[] wCtrl;
		gameSystem.COBWEB_TCB tcb;
		short ex;
		short ey;
		short sxx;
		short syy;
		short ww;
		short hh;
		short wdsx;
		short pri;
		short fx;
		short cx;
		short fy;
		short cy;
		if (cobweb_ctrl_cnt > 0) {
			wCtrl = cobweb_ctrl_work;
			for (c_cnt = 0; c_cnt < cobweb_ctrl_cnt; c_cnt++) {
				ex = (short)(wCtrl[c_cnt].posX + wCtrl[c_cnt].sizX);
				ey = (short)(wCtrl[c_cnt].posY + wCtrl[c_cnt].sizY);
				// Regions entirely outside the scroll window are skipped, and rows or columns that
				// fall fully off the 960×640 screen are skipped with a 60-unit margin.
				if (wCtrl[c_cnt].posX >= app.scr_max_x || app.scr_min_x >= ex || wCtrl[c_cnt].posY >= app.scr_max_y || app.scr_min_y >= ey) {
					continue;
				}
				sxx = (short)(wCtrl[c_cnt].posX - app.scr_x);
				syy = (short)(wCtrl[c_cnt].posY - app.scr_y);
				ww = hh = 60;
				// Every tile of a region shares the priority taken from its top row.
				pri = (short)(syy / 60);
				for (cy = 0, fy = wCtrl[c_cnt].mapY; cy < wCtrl[c_cnt].cntY; cy++, syy += 60, fy++) {
					if (syy <= -60 || syy >= 640) {
						continue;
					}
					for (cx = 0, wdsx = sxx, fx = wCtrl[c_cnt].mapX; cx < wCtrl[c_cnt].cntX; cx++, wdsx += 60, fx++) {
						if (wdsx <= -60 || wdsx >= 960) {
							continue;
						}
						tcb = cobweb_tcb_get(app, wCtrl[c_cnt], fx, fy);
						if (tcb == null || tcb.ptn == -1) {
							continue;
						}
						short yure_cnt = 0;
						short dusum = 0;
						short alp = (short)100;
						// A fading tile (act 2) uses par as alpha and sinks as it fades. For
						// example, par 40 drops 60 × 60 / 100 = 36 and shifts 18 sideways.
						if (tcb.act == 2) {
							alp = tcb.par;
							yure_cnt = (short)(60 * (100 - alp) / 100);
							dusum = (short)(yure_cnt / 2);
						} else if (tcb.timer >= 4) {
							dusum = cobweb_yure_tbl[app.sysTim & 1];
						}
						short cut_px;
						if (wCtrl[c_cnt].ptntyp == 0) {
							// The sheet has 3 cells of 60 per row, and patterns 3–11 map to cells
							// 0–8. For example, ptn 7 gives cell 4, which is at (60, 60).
							cut_px = (short)(tcb.ptn - 3);
							int spx = cut_px % 3 * 60;
							int spy = cut_px / 3 * 60;
							SprReq(shared_data.all_img[gameSystem.KEY_DIR_20], wdsx + dusum, syy + yure_cnt, spx, spy, ww, hh, 0, 0, alp, alp, 0, pri, 0);
						} else if (wCtrl[c_cnt].ptntyp == 1) {
							yure_cnt = (short)0;
							dusum = (short)0;
							// This type draws one fixed character pattern without shake or sink.
							draw_chr_sub(app, 7, wdsx + dusum, syy + yure_cnt, 433, pri, 100, alp);
						} else {
							int ptnt = (int)wCtrl[c_cnt].ptntyp;
							cut_px = (short)(app.image_ptn[ptnt] & 32767);
							int y1 = chr_ptn_idx_tbl[ptnt][1];
							// Other types take the pattern from image_ptn (low 15 bits) and apply
							// half the shake and sink.
							draw_chr_sub(app, y1, wdsx + dusum / 2, syy + yure_cnt / 2, cut_px, pri, 100, alp);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns the shape code for map tile (mx, my), or -1 outside the region or for a tile that
	/// carries no web. Web tiles start as 7. Tiles in [atrWlk[8], atrWlk[9]) become 10 only when
	/// the my-1 neighbour is set.
	/// </summary>
	short cobweb_ptn_make(gameSystem.GameLib app, gameSystem.COBWEB_CTRL _p_wctrl, short mx, short my, int step) {
		short ctrl = -1;
		gameSystem.COBWEB_TCB tw;
		gameSystem.COBWEB_TCB te;
		gameSystem.COBWEB_TCB ts;
		gameSystem.COBWEB_TCB tn;
		short wmx = (short)(mx - _p_wctrl.mapX);
		short wmy = (short)(my - _p_wctrl.mapY);
		if (wmx >= 0 && wmx < _p_wctrl.cntX && wmy >= 0 && wmy < _p_wctrl.cntY) {
			short d_tile;
			if (_p_wctrl.typ == 0) {
				d_tile = (short)(app.map_data[(int)mx][(int)my] & 4095);
				short h = (short)(app.map_dat_height[(int)mx][(int)my] & gameSystem.KEY_DIR_3);
				if (d_tile < app.atrWlk[1] && h == 1) {
					ctrl = 7;
					// With step nonzero, shapes come from the four neighbours' ptn_mem, so those
					// must already be filled. A neighbour outside the region counts as missing. A
					// missing mx-1 neighbour gives 6, or 3 when my-1 is also missing; a missing
					// mx+1 neighbour gives 8 or 5; a missing my-1 gives 4. Codes 9, 10 and 11 are
					// given only when d_tile equals KEY_DIR_30.
					if (step != 0) {
						tw = cobweb_tcb_get(app, _p_wctrl, (short)(mx - 1), my);
						te = cobweb_tcb_get(app, _p_wctrl, (short)(mx + 1), my);
						ts = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my - 1));
						tn = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my + 1));
						if (tw == null || tw.ptn_mem == -1) {
							ctrl = 6;
							if (ts == null || ts.ptn_mem == -1) {
								ctrl = 3;
							} else if (tn == null || tn.ptn_mem == -1) {
								if (d_tile == gameSystem.KEY_DIR_30) {
									ctrl = 9;
								}
							}
						} else if (te == null || te.ptn_mem == -1) {
							ctrl = 8;
							if (ts == null || ts.ptn_mem == -1) {
								ctrl = 5;
							} else if (tn == null || tn.ptn_mem == -1) {
								if (d_tile == gameSystem.KEY_DIR_30) {
									ctrl = 11;
								}
							}
						} else if (ts == null || ts.ptn_mem == -1) {
							ctrl = 4;
						} else if (tn == null || tn.ptn_mem == -1) {
							if (d_tile == gameSystem.KEY_DIR_30) {
								ctrl = 10;
							}
						}
						// Corner and edge codes 3–5 turn into 0–2 for tiles in [KEY_DIR_31,
						// KEY_DIR_SC_DN].
						if (ctrl >= 3 && ctrl <= 5 && d_tile >= gameSystem.KEY_DIR_31 && d_tile <= gameSystem.KEY_DIR_SC_DN) {
							ctrl = (short)(0 + (ctrl - 3));
						}
					}
				} else if (d_tile >= app.atrWlk[8] && d_tile < app.atrWlk[9]) {
					ts = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my - 1));
					if (ts != null && ts.ptn_mem != -1) {
						ctrl = 10;
					}
				} else {
					ctrl = -1;
				}
			} else if (_p_wctrl.typ == 1 || _p_wctrl.typ == 2) {
				d_tile = (short)(app.map_data[(int)mx][(int)my] & 4095);
				// Types 1 and 2 use the inclusive range atrWlk[KEY_DIR_9]..atrWlk[3] and skip the
				// height check.
				if (d_tile >= app.atrWlk[gameSystem.KEY_DIR_9] && d_tile <= app.atrWlk[3]) {
					ctrl = 7;
					if (step != 0) {
						tw = cobweb_tcb_get(app, _p_wctrl, (short)(mx - 1), my);
						te = cobweb_tcb_get(app, _p_wctrl, (short)(mx + 1), my);
						ts = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my - 1));
						tn = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my + 1));
						if (tw == null || tw.ptn_mem == -1) {
							ctrl = 6;
							if (ts == null || ts.ptn_mem == -1) {
								ctrl = 3;
							} else if (tn == null || tn.ptn_mem == -1) {
								if (d_tile == gameSystem.KEY_DIR_30) {
									ctrl = 9;
								}
							}
						} else if (te == null || te.ptn_mem == -1) {
							ctrl = 8;
							if (ts == null || ts.ptn_mem == -1) {
								ctrl = 5;
							} else if (tn == null || tn.ptn_mem == -1) {
								if (d_tile == gameSystem.KEY_DIR_30) {
									ctrl = 11;
								}
							}
						} else if (ts == null || ts.ptn_mem == -1) {
							ctrl = 4;
						} else if (tn == null || tn.ptn_mem == -1) {
							if (d_tile == gameSystem.KEY_DIR_30) {
								ctrl = 10;
							}
						}
						if (ctrl >= 3 && ctrl <= 5 && d_tile >= gameSystem.KEY_DIR_31 && d_tile <= gameSystem.KEY_DIR_SC_DN) {
							ctrl = (short)(0 + (ctrl - 3));
						}
					}
				} else if (d_tile >= app.atrWlk[8] && d_tile < app.atrWlk[9]) {
					ts = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my - 1));
					if (ts != null && ts.ptn_mem != -1) {
						ctrl = 10;
					}
				} else {
					ctrl = -1;
				}
			}
		}
		return ctrl;
	}
	/// <summary>
	/// Tiles are stored row-major per region. For example, with mapX 10, mapY 5 and cntX 4, tile
	/// (12, 7) is index 2 × 4 + 2 = 10. The result is null outside the region or when no array
	/// exists.
	/// </summary>
	gameSystem.COBWEB_TCB cobweb_tcb_get(gameSystem.GameLib app, gameSystem.COBWEB_CTRL _p_wctrl, short mx, short my) {
		gameSystem.COBWEB_TCB tcb = null;
		if (_p_wctrl.tcb != null) {
			short wmx = (short)(mx - _p_wctrl.mapX);
			short wmy = (short)(my - _p_wctrl.mapY);
			if (wmx >= 0 && wmx < _p_wctrl.cntX && wmy >= 0 && wmy < _p_wctrl.cntY) {
				tcb = _p_wctrl.tcb[wmy * _p_wctrl.cntX + wmx];
			}
		}
		return tcb;
	}
	int gchr_ptn_ctrl_idx_get(gameSystem.GameLib app, int num) {
		int i;
		int idx;
		gameSystem.GCHR_PTN_CTRL[] gptn;
		int gptn_sidx = 0;
		idx = -1;
		// Only entry 0 is checked, so the result is 0 on a match and -1 otherwise.
		for (i = 0, gptn = gchr_ptn_ctrl_work; i < 1; i++, gptn_sidx++) {
			if (gptn[gptn_sidx].num == num) {
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// A table row with a negative cnt ends the animation: num becomes -1 and -1 is returned.
	/// Otherwise the row becomes current with its frame count.
	/// </summary>
	int gchr_ptn_ctrl_tbl_set(gameSystem.GameLib app, int idx, int ptn_idx) {
		gameSystem.GCHR_PTN_CTRL gptn = gchr_ptn_ctrl_work[idx];
		gameSystem.PTN_DRAW ptn_draw = gptn.tbl[ptn_idx];
		int ret_code;
		if (ptn_draw.cnt >= 0) {
			gptn.ptn_idx = (short)ptn_idx;
			gptn.ptn_cnt = ptn_draw.cnt;
			ret_code = 0;
		} else {
			gptn.num = -1;
			ret_code = -1;
		}
		return ret_code;
	}
	void gchr_ptn_draw(gameSystem.GameLib app, int img, short[] _p_cut, int ptn, int x, int y, int pri, int alpha, int zoom) {
		short[] wk_cut = new short[6];
		// Each pattern owns 6 consecutive values in the cut table.
		wk_cut[0] = _p_cut[ptn * 6 + 0];
		wk_cut[1] = _p_cut[ptn * 6 + 1];
		wk_cut[2] = _p_cut[ptn * 6 + 2];
		wk_cut[3] = _p_cut[ptn * 6 + 3];
		wk_cut[4] = _p_cut[ptn * 6 + 4];
		wk_cut[5] = _p_cut[ptn * 6 + 5];
		draw_chr_cut(app, img, x, y, wk_cut[0], wk_cut[1], wk_cut[2], wk_cut[3], wk_cut[4], wk_cut[5], pri, alpha, zoom);
	}
	void gchr_ptn_ctrl_draw(gameSystem.GameLib app, int idx, int x, int y, int pri, int alpha, int zoom) {
		gameSystem.GCHR_PTN_CTRL gptn = gchr_ptn_ctrl_work[idx];
		gameSystem.PTN_DRAW ptn_draw = gptn.tbl[gptn.ptn_idx];
		int i;
		int ptn;
		// Each table row has up to two layers, and -1 skips a layer.
		for (i = 0; i < 2; i++) {
			ptn = ptn_draw.ptn[i];
			if (ptn != -1) {
				gchr_ptn_draw(app, gptn.img, gptn.cut, ptn, x, y, pri, alpha, zoom);
			}
		}
		// When the row's frames run out, the next row is loaded, which may be the terminator.
		gptn.ptn_cnt--;
		if (gptn.ptn_cnt <= 0) {
			gchr_ptn_ctrl_tbl_set(app, idx, gptn.ptn_idx + 1);
		}
	}
	void mini_map_png_set(gameSystem.GameLib app, int mapNum) {
		int i, j;
		app.mini_map_png_act = 0;
		// A map image is used only while this script flag is set and the map has a row in the
		// table; otherwise mini_map_png_act stays 0.
		if (app.scr_flg[gameSystem.KEY_DIR_25] != 0) {
			for (i = 0; mini_map_png_data_tbl[i][0] != -1; i++) {
				if (mini_map_png_data_tbl[i][0] == mapNum) {
					j = mini_map_png_data_tbl[i][1];
					app.mini_map_png_px = mini_map_png_data_tbl[i][2];
					app.mini_map_png_py = mini_map_png_data_tbl[i][3];
					// The size comes from the loaded image in slot 1, so that image must be loaded
					// before this runs.
					app.mini_map_png_w = (short)(Iget_image_width(shared_data.all_img[1]) * 1);
					app.mini_map_png_h = (short)(Iget_image_height(shared_data.all_img[1]) * 1);
					app.mini_map_png_siz = mini_map_png_size_tbl[j];
					app.mini_map_png_act = 1;
					break;
				}
			}
		}
	}
	void mini_map_png_clr(gameSystem.GameLib app) {
		app.mini_map_png_act = 0;
		Iimage_free(1);
	}
	void mini_map_png_draw(gameSystem.GameLib app) {
		// Centres the image on screen and draws the position marks and frame at the same origin.
		int x = (screen_width - (int)app.mini_map_png_w) / 2;
		int y = (screen_height - (int)app.mini_map_png_h) / 2;
		SprReq(shared_data.all_img[1], x, y, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0);
		mini_map_pos_draw(app, x, y);
		mini_map_waku_draw(app, x, y, (int)app.mini_map_png_w, (int)app.mini_map_png_h);
	}
	void game_map_show_init(gameSystem.GameLib app) {
		mini_map_png_set(app, (int)app.mapNum);
		mini_map_obj_pos_set(app, (int)app.scr_hensu[1442], (int)app.scr_hensu[1443], (int)app.scr_hensu[1444]);
		if (app.mini_map_png_act != 0) {
			return;
		}
		// The view size in 60-unit tiles picks the scale: zoom 3 showing KEY_DIR_8 tiles, or zoom
		// 6 showing twice as many tiles when either side is larger.
		int vx = (int)(app.scr_max_x - app.scr_min_x) / 60;
		int vy = (int)(app.scr_max_y - app.scr_min_y) / 60;
		int zoom = 3;
		int disp = gameSystem.KEY_DIR_8;
		if (vx > disp || vy > disp) {
			zoom *= 2;
			disp *= 2;
		}
		app.mini_map_zoom = (short)zoom;
		app.mini_map_put_w = app.mini_map_put_h = (short)disp;
	}
	void game_map_show(gameSystem.GameLib app) {
		int x;
		int y;
		int vw;
		int vh;
		int w2;
		int h2;
		shared_data.sys_2d_ofs_x = 0;
		shared_data.sys_2d_ofs_y = 0;
		if (app.mini_map_png_act != 0) {
			mini_map_png_draw(app);
		} else {
			x = app.mini_map_put_w;
			y = app.mini_map_put_h;
			// Shown tiles are scaled to 60/zoom units and centred in 960×640. For example, 16
			// tiles at zoom 6 are 160 wide, so the left edge is at (960 - 160) / 2 = 400.
			w2 = x * 60 / app.mini_map_zoom;
			h2 = y * 60 / app.mini_map_zoom;
			vw = (960 - w2) / 2;
			vh = (640 - h2) / 2;
			mini_map_write(app, vw, vh, x, y);
			mini_map_waku_draw(app, vw, vh, w2, h2);
		}
	}
}
