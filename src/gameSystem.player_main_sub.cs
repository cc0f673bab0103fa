public partial class gameSystem
{
	int player_main_sub(GameLib app, int num)
	{
		int		ret = 0;
		return (ret);
	}

	/// <summary>
	/// Returns 1 when any of three sources applies: sys_save[9] is nonzero, boots_chk is true, or
	/// column 2 of the current bos war item's row is positive. The || short-circuits, so when
	/// sys_save[9] is set, boots_chk does not run and boots_time is not refreshed on that call.
	/// </summary>
	int speed_max_chk(GameLib app)
	{
		int		num = 0;
		if (app.sys_save[9] != 0 || boots_chk(app) || bos_war_item_spc_chk(app, 2) > 0) {
			num = 1;
		}
		return (num);
	}

	/// <summary>
	/// Counts boots_time down once per call while scr_hensu[1456+chr] is positive. Each time the
	/// timer runs out, one unit of that slot is spent and the timer reloads on the next call at six
	/// times the 61440 soubi status. Example: status 2 reloads 12; twelve calls later the slot
	/// drops by 1, and the call after that reloads 12, so one unit lasts 13 calls.
	/// </summary>
	void boots_ctrl(GameLib app)
	{
		int		num;
		int		chr = (int)app.scr_hensu[269 + app.plyIdx];
		if (app.scr_hensu[1456 + chr] > 0) {
			num = (int)app.boots_time;
			if (num > 0) {
				// If that status has gone to zero, the timer is cleared without charging the slot.
				if (soubi_status_chk(app, app.plyIdx, 61440) == 0) {
					num = 0;
				}
				else {
					num--;
					// While column 2 of the current bos war item is nonzero, the timer can reach 0
					// without costing a unit.
					if (num <= 0 && bos_war_item_spc_chk(app, 2) == 0) {
						app.scr_hensu[1456 + chr]--;
						if (app.scr_hensu[1456 + chr] < 0) {
							app.scr_hensu[1456 + chr] = 0;
						}
					}
				}
			}
			else {
				num = soubi_status_chk(app, app.plyIdx, 61440);
				num *= 6;
			}
			app.boots_time = num;
		}
	}

	/// <summary>
	/// Shares the reload rule of boots_ctrl but never decrements, so it primes boots_time for
	/// boots_ctrl. It returns false outright when scr_hensu[1456+chr] is not positive, even if
	/// chk_ply_spc reports 8.
	/// </summary>
	bool boots_chk(GameLib app)
	{
		bool bval = false;
		int num;
		int chr = (int)app.scr_hensu[269 + app.plyIdx];
		if (app.scr_hensu[1456 + chr] > 0) {
			num = (int)app.boots_time;
			if (num > 0) {
				if (soubi_status_chk(app, app.plyIdx, 61440) == 0) {
					num = 0;
				}
			}
			else {
				num = soubi_status_chk(app, app.plyIdx, 61440);
				num *= 6;
			}
			app.boots_time = num;
			if (num > 0 || chk_ply_spc(app, app.plyIdx, 8) != 0) {
				bval = true;
			}
		}
		// Message wait state 3 or a script lock suppresses the effect. bos_war_item_ctrl_now uses
		// the same pause test.
		if (bval && (app.scr_msg_wait == 3 || Scr_lock_chk(app))) {
			bval = false;
		}
		return (bval);
	}

	/// <summary>
	/// Starts a timed effect by paying status*5 from scr_hensu[1456+chr] when spike_time is 0, then
	/// ticks it down once per call. Example: status 3 with 40 stored costs 15, leaving 25;
	/// spike_time becomes 15 and is decremented to 14 on the same call. With only 10 stored,
	/// nothing is paid and spike_time stays 0.
	/// </summary>
	bool spike_chk(GameLib app)
	{
		bool bval = false;
		int num;
		int chr = (int)app.scr_hensu[269 + app.plyIdx];
		if (app.spike_time == 0) {
			num = soubi_status_chk(app, app.plyIdx, 53248);
			if (num > 0) {
				num *= 5;
				if ((int)app.scr_hensu[1456 + chr] < num) {
					num = 0;
				}
				app.scr_hensu[1456 + chr] -= (short)num;
				if (app.scr_hensu[1456 + chr] < 0) {
					app.scr_hensu[1456 + chr] = 0;
				}
			}
			app.spike_time = num;
		}
		else {
			// Because bval is set here from the nonzero start value, the call that counts
			// spike_time from 1 to 0 still returns true.
			bval = true;
		}
		num = (int)app.spike_time;
		if (num > 0) {
			// Removing the 53248 status mid-effect ends the timer at once and reports false,
			// unless chk_ply_spc reports 6.
			if (soubi_status_chk(app, app.plyIdx, 53248) == 0) {
				num = 0;
				app.spike_time = num;
				bval = false;
			}
			else {
				num--;
				app.spike_time = num;
			}
		}
		if (num > 0 || chk_ply_spc(app, app.plyIdx, 6) != 0) {
			bval = true;
		}
		return (bval);
	}

	/// <summary>
	/// Each case value is one of the bits 1, 8, 64, 128, or the sum of two of them, all inside mask
	/// 201. Facings 4 to 7 combine the bits of the two cardinal facings that move_muki_get2 merges
	/// for that diagonal: 4 is 0 with 1, 5 is 2 with 1, 6 is 2 with 3, and 7 is 0 with 3. Facings
	/// outside 0..7 leave num at 0.
	/// </summary>
	void srip_spc_key_set(GameLib app)
	{
		app.not_srip_cnt = 0;
		if (app.worpWalkOld > 0) {
			return;
		}
		long num = 0L;
		switch ((int)app.gchr_move_muki[app.plyIdx]) {
		case 0:
			num = 64L;
			break;
		case 1:
			num = 1L;
			break;
		case 2:
			num = 128L;
			break;
		case 3:
			num = 8L;
			break;
		case 4:
			num = 65L;
			break;
		case 5:
			num = 129L;
			break;
		case 6:
			num = 136L;
			break;
		case 7:
			num = 72L;
			break;
		}
		// Priority order is a held move key in joy_memo, then joy_chk, then the facing-derived
		// bits. The facing-derived bits are used only when joy_chk or joySripKey still carries a
		// move bit. Every path that sets keys also clears joySripKey.
		if (app.joy_memo != -1L) {
			if ((app.joy_memo & DEF_KEY_MOVE) != 0L) {
				spc_key_set(app, (app.joy_memo & 201L), 8, 1);
				app.joySripKey = 0L;
			}
			else if (num != 0L) {
				if ((app.joy_chk & DEF_KEY_MOVE) != 0L || (app.joySripKey & DEF_KEY_MOVE) != 0L) {
					if ((app.joy_chk & DEF_KEY_MOVE) != 0L) {
						spc_key_set(app, (app.joy_chk & 201L), 8, 1);
						app.joy = app.joy_chk;
						app.joySripKey = 0L;
					}
					else {
						spc_key_set(app, (num & 201L), 8, 1);
						app.joy = num;
						app.joySripKey = 0L;
					}
				}
			}
		}
	}

	/// <summary>
	/// Snaps the position down to a multiple of spd, capped at 15; spd must be positive. C#
	/// remainder keeps the sign, so negative coordinates move toward zero. Example: x=107, spd=10
	/// gives a remainder of 7, so x becomes 100.
	/// </summary>
	void ply_pos_correct(GameLib app, int num, int spd)
	{
		if (spd > 15) {
			spd = 15;
		}
		int rem_x = (int)app.gchr_x[num] % spd;
		int rem_y = (int)app.gchr_y[num] % spd;
		if (rem_x != 0) {
			// The remainder comes from gchr_x but is subtracted from gchr_object_x, and gchr_x
			// then takes that result. The fixed-point copy is rebuilt as 16.16.
			app.gchr_x[num] = app.gchr_object_x[num] -= (short)rem_x;
			app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
		}
		if (rem_y != 0) {
			app.gchr_y[num] = app.gchr_object_y[num] -= (short)rem_y;
			app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
		}
	}

	/// <summary>
	/// Reports which side of num the object chkNum lies on, using move_muki_get's codes: 0 larger
	/// x, 1 smaller y, 2 smaller x, 3 larger y. num is measured by gchr_x/y and chkNum by
	/// gchr_object_x/y.
	/// </summary>
	sbyte line_hit_chk(GameLib app, int num, int chkNum)
	{
		int edge_x = (int)app.gchr_atr_size_x[num] - 1;
		int edge_y = (int)app.gchr_atr_size_y[num] - 1;
		int chk_cx = (int)app.gchr_object_x[chkNum] + (int)app.gchr_atr_size_x[chkNum] / 2;
		int chk_cy = (int)app.gchr_object_y[chkNum] + (int)app.gchr_atr_size_y[chkNum] / 2;
		// When chkNum's center x falls inside num's span, only the vertical tests run. If those
		// fail because the boxes overlap, the result is -1 without trying the horizontal tests.
		if (app.gchr_x[num] <= chk_cx && (int)app.gchr_x[num] + edge_x >= chk_cx) {
			if ((int)app.gchr_y[num] >= (int)app.gchr_object_y[chkNum] + ((int)app.gchr_atr_size_y[chkNum] - 1)) {
				return (sbyte)(1);
			}
			if ((int)app.gchr_y[num] + edge_y <= (int)app.gchr_object_y[chkNum]) {
				return (sbyte)(3);
			}
		}
		else if (app.gchr_y[num] <= chk_cy && (int)app.gchr_y[num] + edge_y >= chk_cy) {
			if ((int)app.gchr_x[num] >= (int)app.gchr_object_x[chkNum] + ((int)app.gchr_atr_size_x[chkNum] - 1)) {
				return (sbyte)(2);
			}
			if ((int)app.gchr_x[num] + edge_x <= (int)app.gchr_object_x[chkNum]) {
				return (sbyte)(0);
			}
		}
		return (sbyte)(-1);
	}

	/// <summary>
	/// Picks the dominant axis. Ties, including identical points, go to the horizontal branch.
	/// Example: from (0,0) to (3,-5), |dx| 3 &lt; |dy| 5 and y decreases, so 1. To (5,5), it is a
	/// tie with x increasing, so 0.
	/// </summary>
	sbyte move_muki_get(GameLib app, short srcX, short srcY, short dstX, short dstY)
	{
		short num = (short)((int)dstX - srcX);
		short dis_y = (short)((int)dstY - srcY);
		if (num < 0) {
			num *= -1;
		}
		if (dis_y < 0) {
			dis_y *= -1;
		}
		sbyte result;
		if (num < dis_y) {
			if ((int)dstY > srcY) {
				result = (sbyte)(3);
			}
			else {
				result = (sbyte)(1);
			}
		}
		else if ((int)dstX < srcX) {
			result = (sbyte)(2);
		}
		else {
			result = (sbyte)(0);
		}
		return (result);
	}

	/// <summary>
	/// Same codes as move_muki_get, plus diagonals whenever both differences are nonzero. 4 is
	/// larger x with smaller y, 5 is smaller x and y, 6 is smaller x with larger y, and 7 is larger
	/// x and y.
	/// </summary>
	sbyte move_muki_get2(GameLib app, short srcX, short srcY, short dstX, short dstY)
	{
		short num = (short)((int)dstX - srcX);
		short dis_y = (short)((int)dstY - srcY);
		if (num < 0) {
			num *= -1;
		}
		if (dis_y < 0) {
			dis_y *= -1;
		}
		sbyte result;
		if (num != 0 && dis_y != 0) {
			if ((int)dstY > srcY) {
				if ((int)dstX < srcX) {
					result = (sbyte)(6);
				}
				else {
					result = (sbyte)(7);
				}
			}
			else if ((int)dstX < srcX) {
				result = (sbyte)(5);
			}
			else {
				result = (sbyte)(4);
			}
		}
		else if (num < dis_y) {
			if ((int)dstY > srcY) {
				result = (sbyte)(3);
			}
			else {
				result = (sbyte)(1);
			}
		}
		else if ((int)dstX < srcX) {
			result = (sbyte)(2);
		}
		else {
			result = (sbyte)(0);
		}
		return (result);
	}

	/// <summary>
	/// Handles a character leaving the walkable area. It looks up the character's 60-pixel tile in
	/// fall_area_tbl. A matching row with a positive count in fall_worp_tbl loads makParDat and
	/// queues script state. Otherwise the character is returned to a saved or spawn position; a
	/// player takes a 5% max-HP penalty on that path.
	/// </summary>
	void worp_pos_para_set(GameLib app, int num)
	{
		int i = 0;
		int lok_fall_flg = 0;
		int partner = 0;
		// Player slots 0 and 1 whose scr_hensu[269+num] is negative are skipped.
		if (num < 2 && app.scr_hensu[269 + num] < 0) {
			return;
		}
		if ((int)app.old_ply_act_num == num) {
			app.old_ply_act_num = -1;
		}
		int pos_x = (int)app.gchr_x[num] / 60;
		int pos_y = (int)app.gchr_y[num] / 60;
		// Packs the map id as six bits above two. Example: scr_hensu[299]=5 and scr_hensu[300]=2
		// give 22.
		int map_key = ((int)app.scr_hensu[299] & 63) << 2 | (int)app.scr_hensu[300];
		while (fall_area_tbl[i][0] != -1) {
			i++;
		}
		// If no row matches, area_idx ends at the -1 sentinel row, so fall_worp_tbl needs a row at
		// that index too.
		int area_idx = 0;
		// A row matches on the map key, an inclusive tile rectangle in columns 0 to 3, and column
		// 5 being zero; the first match wins.
		while (area_idx < i && (map_key != fall_area_tbl[area_idx][4] || pos_x < fall_area_tbl[area_idx][0] || pos_y < fall_area_tbl[area_idx][1] || pos_x > fall_area_tbl[area_idx][2] || pos_y > fall_area_tbl[area_idx][3] || fall_area_tbl[area_idx][5] != 0)) {
			area_idx++;
		}
		app.makParCnt = fall_worp_tbl[area_idx][0];
		if ((int)app.scr_hensu[1437] != 0) {
			app.scr_hensu[1437] = 0;
			if (((int)app.scr_hensu[1434] & 64) == 0) {
				// -3 clears bit 2 of scr_hensu[1434], unless bit 64 is set.
				app.scr_hensu[1434] &= -3;
			}
			lok_fall_flg = 1;
		}
		if (app.makParCnt > 0) {
			int i2;
			for (i2 = 0; i2 < 3; i2++) {
				app.makParDat[i2] = fall_worp_tbl[area_idx][i2 + 1];
			}
			// Column 4 is unpacked the same way map_key is built: low two bits and the next six.
			// Example: 22 gives makParDat[3]=5, makParDat[4]=2, with the count forced to 5.
			if (app.makParCnt > 3) {
				int pack = fall_worp_tbl[area_idx][i2 + 1];
				int pack_lo = pack & 3;
				pack >>= 2;
				int pack_hi = pack & 63;
				app.makParDat[i2] = pack_hi;
				app.makParDat[i2 + 1] = pack_lo;
				app.makParCnt = 5;
			}
			if (app.gchr_char_type[num] == 0) {
				if (((int)app.scr_hensu[1434] & 8) != 0) {
					app.gchr_flg[app.ply_act_num] |= 16;
					lift_chr_flg_set(app, (int)app.old_ply_act_num);
					app.old_ply_act_num = -1;
				}
				// gctrl_Scr_event_go_chk_sub only proceeds while scr_hensu[3] is 0, so writing 46
				// here blocks other events from starting until the slot is cleared.
				app.scr_hensu[11] = (short)num;
				app.scr_hensu[3] = 46;
				app.scr_hensu[0] = 1;
				if (lok_fall_flg != 0) {
					app.mst_lok_fall = 1;
				}
			}
			else {
				app.gchr_flg[num] |= 16;
				lift_chr_flg_set(app, num);
			}
		}
		else {
			app.ply_ent_flg = 0;
			pos_x = (int)app.gchr_make_x[num];
			pos_y = (int)app.gchr_make_y[num];
			if (app.gchr_char_type[num] == 0) {
				// ply_ent_flg 3 makes gctrl_chara_worp record the landing spot. It also skips the
				// entry walk, which needs a value of at most 2, and skips ply_buf_chg, which needs
				// a value below 2.
				app.ply_ent_flg = 3;
				pos_x = (int)app.scr_hensu[1466 + num];
				pos_y = (int)app.scr_hensu[1468 + num];
				int dmg = 0;
				int chr = (int)app.scr_hensu[269 + num];
				if (chr >= 0 && chr < 2) {
					// The penalty is 5% of scr_hensu[1454+chr], truncated, and HP never drops
					// below 1. Example: 250 gives 12.
					dmg = (int)(app.scr_hensu[1454 + chr] * 5 / 100);
				}
				app.gchr_hp[num] -= (short)dmg;
				if ((int)app.gchr_hp[num] <= 0) {
					app.gchr_hp[num] = 1;
				}
				if (((int)app.scr_hensu[1434] & 128) != 0) {
					// With bit 128 set, the partner slot ((num+1)&1) pays the same percentage of
					// its own maximum.
					partner = (num + 1 & 1);
					chr = (int)app.scr_hensu[269 + partner];
					if (chr >= 0 && chr < 2) {
						dmg = (int)(app.scr_hensu[1454 + chr] * 5 / 100);
						app.gchr_hp[partner] -= (short)dmg;
						if ((int)app.gchr_hp[partner] <= 0) {
							app.gchr_hp[partner] = 1;
						}
					}
				}
				app.cptDrw |= 2;
				// For the controlled player, the move is deferred through worpPos* and
				// scr_hensu[6]; other characters are moved immediately.
				if (num == app.plyIdx) {
					app.worpPosX = pos_x;
					app.worpPosY = pos_y;
					app.worpMuki = (sbyte)app.gchr_muki[num];
					app.worpMap = (int)app.scr_hensu[1464 + app.plyIdx];
					app.scr_hensu[6] = 6;
					app.local_map_jmp = -1;
				}
				else {
					gctrl_chara_worp(app, num, (short)pos_x, (short)pos_y, (short)app.gchr_muki[num]);
				}
			}
			else {
				gctrl_chara_worp(app, num, (short)pos_x, (short)pos_y, (short)app.gchr_muki[num]);
			}
			sp_chr_hensu_set(app, num);
		}
	}

	/// <summary>
	/// Places character num at (chipx, chipy) facing muki. It resets scrolling and per-player
	/// state, and keeps the per-player saved positions in scr_hensu[1466+n] and scr_hensu[1468+n],
	/// with facings in the two bytes of scr_hensu[1653]. The player on screen ends with the view
	/// re-centred. ply_ent_flg is consumed here.
	/// </summary>
	void gctrl_chara_worp(GameLib app, int num, short chipx, short chipy, short muki)
	{
		if (num == app.plyIdx) {
			app.ms_lock_cnt = (short)0;
			fukidasi_ctrl(app, -1);
		}
		if (num < 2) {
			app.ply_dam[num] = 0;
			app.old_speed = -1;
			if (num == app.plyIdx) {
				app.first_suberi_flg = 0;
			}
			app.chr_ptn_lock_wait[num] = 0;
		}
		// -33 clears bit 32 of scr_hensu[1434]. scr_x/y set to -9999, with next_sroll_init, forces
		// the scroll to restart.
		app.scr_hensu[1434] &= -33;
		app.next_sroll_init = 2;
		app.scr_x = app.scr_y = -9999;
		app.add_scr_x = app.add_scr_y = 0;
		muki &= 255;
		if (num == app.plyIdx) {
			spc_key_init(app);
		}
		app.gchr_x[num] = app.gchr_object_x[num] = chipx;
		app.gchr_y[num] = app.gchr_object_y[num] = chipy;
		if (num < 2) {
			app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
			app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
			// With bit 2048 clear, the new spot is saved. With it set, the saved spot overrides
			// chipx, chipy and muki, and those override values are also used by the
			// carried-character step further down.
			if (((int)app.scr_hensu[1434] & 2048) == 0) {
				if (app.ply_ent_flg >= 2) {
					app.scr_hensu[1466 + num] = chipx;
					app.scr_hensu[1468 + num] = chipy;
					if (num == 0) {
						// Slot 0 keeps its facing in the low byte and slot 1 in the high byte.
						// Example: 1653=515 (low 3, high 2) with num 1 and muki 1 gives 3|256=259.
						app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 65280 | muki & 255);
					}
					else {
						app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 255 | (muki & 255) << 8);
					}
					// The partner slot is written too, taking worpPosXSub/YSub and worpMukiSub
					// when set; these are reset to -1 after use. num is flipped to the partner and
					// back so later code still works on the original character.
					if (app.plyIdx == num && ((int)app.scr_hensu[1434] & 2) == 0) {
						int pair_muki = muki;
						short pair_x = chipx;
						short pair_y = chipy;
						if (app.worpMukiSub != -1) {
							pair_muki = (int)app.worpMukiSub;
							app.worpMukiSub = -1;
						}
						if (app.worpPosXSub != -1) {
							pair_x = (short)app.worpPosXSub;
							pair_y = (short)app.worpPosYSub;
							app.worpPosXSub = app.worpPosYSub = -1;
						}
						num = (num + 1 & 1);
						app.scr_hensu[1466 + num] = pair_x;
						app.scr_hensu[1468 + num] = pair_y;
						if (num == 0) {
							app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 65280 | pair_muki & 255);
						}
						else {
							app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 255 | (pair_muki & 255) << 8);
						}
						app.gchr_muki[num] = (app.gchr_move_muki[num] = (sbyte)pair_muki);
						num = (num + 1 & 1);
					}
				}
			}
			else if (num != (int)app.ply_sub_num || ((int)app.scr_hensu[1434] & 2) == 0) {
				app.gchr_x[num] = (app.gchr_object_x[num] = (chipx = app.scr_hensu[1466 + num]));
				app.gchr_y[num] = (app.gchr_object_y[num] = (chipy = app.scr_hensu[1468 + num]));
				if (num == 0) {
					muki = (short)(app.scr_hensu[1653] & 255);
				}
				else {
					muki = (short)(app.scr_hensu[1653] >> 8 & 255);
				}
			}
		}
		if (app.ply_ent_flg > 0) {
			// 2176 is bits 128 and 2048. The entry walk of 4 starts only when both are clear.
			if (num == app.plyIdx && app.ply_ent_flg <= 2 && ((int)app.scr_hensu[1434] & 2176) == 0) {
				app.worpWalkOld = (app.worpWalk = 4);
			}
			if (app.ply_ent_flg < 2 && num == app.plyIdx) {
				if (((int)app.scr_hensu[1434] & 2048) == 0) {
					app.scr_hensu[1466 + num] = chipx;
					app.scr_hensu[1468 + num] = chipy;
					if (num == 0) {
						app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 65280 | muki & 255);
					}
					else {
						app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 255 | (muki & 255) << 8);
					}
					if (((int)app.scr_hensu[1434] & 2) == 0) {
						int sub_muki = muki;
						short sub_x = chipx;
						short sub_y = chipy;
						if (app.worpMukiSub != -1) {
							sub_muki = (int)app.worpMukiSub;
							app.worpMukiSub = -1;
						}
						if (app.worpPosXSub != -1) {
							sub_x = (short)app.worpPosXSub;
							sub_y = (short)app.worpPosYSub;
							app.worpPosXSub = app.worpPosYSub = -1;
						}
						num = (num + 1 & 1);
						app.scr_hensu[1466 + num] = sub_x;
						app.scr_hensu[1468 + num] = sub_y;
						if (num == 0) {
							app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 65280 | sub_muki & 255);
						}
						else {
							app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 255 | (sub_muki & 255) << 8);
						}
						app.gchr_muki[num] = (app.gchr_move_muki[num] = (sbyte)sub_muki);
						num = (num + 1 & 1);
					}
				}
				ply_buf_chg(app, (int)chipx, (int)chipy, 0);
			}
			// ply_ent_flg applies to one warp only.
			app.ply_ent_flg = 0;
		}
		app.gchr_muki[num] = (app.gchr_move_muki[num] = (sbyte)muki);
		chr_height_set(app, num);
		// When num is the character named in scr_hensu[1435], the view changes to the partner
		// first if scr_hensu[290] is set, then to num, so num ends as the viewed character.
		if (num == (int)app.scr_hensu[1435]) {
			if ((int)app.scr_hensu[290] != 0) {
				app.scr_now_x = app.gchr_x[num + 1 & 1];
				app.scr_now_y = app.gchr_y[num + 1 & 1];
				gctrl_char_view_change(app, num + 1 & 1);
			}
			app.scr_now_x = app.gchr_x[num];
			app.scr_now_y = app.gchr_y[num];
			gctrl_char_view_change(app, num);
			app.player_walk_end_flg = app.player_walk_end_flg_bk;
			app.player_walk_end_flg_bk = 0;
			app.map_rewrite_flg = 1;
			app.view_char = -1;
			app.scr_flg[13] = 0;
			app.flo_ply_sub_flg = 0;
			app.ply_slw_cnt[0] = (app.ply_slw_cnt[1] = 0);
			if (app.mag_atk_cnt > 0) {
				app.mag_atk_cnt = 0;
			}
			app.cptDrw |= 2;
			if (app.ply_efe_num == 5) {
				app.worpWalkOld = (app.worpWalk = 0);
			}
			if (app.scr_flg[17] != 0) {
				app.scr_flg[17] = 0;
			}
			// Characters of type 1 with flag bit 1 return to their make positions, unless
			// scr_flg[15] is set.
			for (int i = app.eveChrCnt - 1; i >= 0; i--) {
				if ((int)app.gchr_char_type[i] == 1 && (int)app.scr_flg[15] == 0 && ((int)app.gchr_flg[i] & 1) != 0) {
					app.gchr_x[i] = (app.gchr_object_x[i] = app.gchr_make_x[i]);
					app.gchr_y[i] = (app.gchr_object_y[i] = app.gchr_make_y[i]);
					chr_height_set(app, i);
				}
			}
			for (int i = 0; i < 1; i++) {
				app.tama_flg[i] = 0;
			}
		}
		if (num == 0) {
			if ((int)app.scr_hensu[1435] == 0) {
				app.ply_efe_num = (app.ply_efe_cnt = -1);
				// -524289 clears bit 524288 of the flags.
				app.gchr_flg[num] &= -524289;
			}
			if ((int)app.old_ply_act_num != -1) {
				app.scr_hensu[1434] |= 8;
				app.ply_act_num = app.old_ply_act_num;
				app.old_ply_act_num = -1;
			}
			// The carried character ply_act_num is placed with its bottom row 8 pixels below num's
			// top. Example: y=300 and height 40 give 300+8-39=269. It faces 3 unless it is
			// character 1.
			if (((int)app.scr_hensu[1434] & 12) != 0) {
				if (app.ply_act_num > 0) {
					chipy = (short)((int)app.gchr_y[num] + 8 - ((int)app.gchr_atr_size_y[app.ply_act_num] - 1));
					app.gchr_x[app.ply_act_num] = (app.gchr_object_x[app.ply_act_num] = chipx);
					app.gchr_y[app.ply_act_num] = (app.gchr_object_y[app.ply_act_num] = chipy);
					if (app.ply_act_num != 1) {
						muki = 3;
					}
					app.gchr_muki[app.ply_act_num] = (app.gchr_move_muki[app.ply_act_num] = (sbyte)muki);
					if (app.ply_act_num < 2) {
						app.ply_fmov_x[app.ply_act_num] = (int)app.gchr_x[app.ply_act_num] << 16;
						app.ply_fmov_y[app.ply_act_num] = (int)app.gchr_y[app.ply_act_num] << 16;
						app.ply_fmov_muki[app.ply_act_num] = (sbyte)app.gchr_muki[app.ply_act_num];
					}
				}
				else if (app.old_ply_act_num == -1) {
					// -1037 clears bits 4, 8 and 1024 of scr_hensu[1434].
					app.scr_hensu[1434] &= -1037;
				}
				else {
					app.scr_hensu[1434] |= 8;
					app.ply_act_num = app.old_ply_act_num;
					app.old_ply_act_num = -1;
				}
			}
		}
		if (app.draw_fall_line != 0) {
			app.draw_fall_line = 0;
			app.draw_chr_zoom = 100;
			app.chr_eve_num = (app.chr_eve_num_sub = (app.chr_eve_fal_siz = -1));
			if (num < 2) {
				app.draw_fall_line_fall[num] = 0;
				app.draw_chr_zoom_fall[num] = 100;
			}
		}
		app.now_chr_worp_flg = 1;
		if (num == app.plyIdx) {
			map_top_obj_chk(app);
		}
	}

	/// <summary>
	/// Scans from the highest index down and returns the first other character that is on screen,
	/// alive and lacks flag 32, and lies closer to (x, y) than num's width minus 16; it returns -1
	/// when none does. Example: width 48 gives a threshold of 32.
	/// </summary>
	int chr_touch_chk(GameLib app, int num, short x, short y)
	{
		int i;
		for (i = app.eveChrCnt - 1; i >= 0; i--) {
			if (i != num) {
				if (chk_scr_area(app, i, (int)app.gchr_x[i], (int)app.gchr_y[i], 0, 0)) {
					if (gchr_chk_life(app, i)) {
						if (((int)app.gchr_flg[i] & 32) == 0) {
							int dis = sub_dis_get_light(app, x, y, (int)app.gchr_x[i], (int)app.gchr_y[i]);
							if (dis < (int)app.gchr_atr_size_x[num] - 16) {
								break;
							}
						}
					}
				}
			}
		}
		return (i);
	}

	void move_lop_end_set(GameLib app, int num)
	{
		int mov_idx = move_chr_chk(app, num);
		if (mov_idx >= 0) {
			// Jumping the path index to its count ends the move; the object and fixed-point
			// positions are synced to where the character stands.
			app.move_pos_idx[mov_idx] = app.move_pos_cnt[mov_idx];
			app.gchr_object_x[num] = app.gchr_x[num];
			app.gchr_object_y[num] = app.gchr_y[num];
			app.move_lop_flg[mov_idx] = 0;
			app.move_lop_chr = -1;
			if (num < 2) {
				app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
				app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
			}
		}
	}

	bool gctrl_Scr_event_go_chk(GameLib app, short ev_num)
	{
		return gctrl_Scr_event_go_chk_sub(app, ev_num, 0);
	}

	/// <summary>
	/// mode 0 starts the found event; any other mode only reports whether one would start. Either
	/// way scr_move_flg, scr_hensu[2], scr_hensu[10] and the player's position in slots 1448 and
	/// 1450 are written, and code 4 can clear makParCnt.
	/// </summary>
	bool gctrl_Scr_event_go_chk_sub(GameLib app, short ev_num, sbyte mode)
	{
		bool bval = false;
		app.scr_move_flg = 4;
		// scr_flg[36] is set when an event starts, which blocks re-entry until it is cleared.
		if (((int)app.gchr_flg[(int)ev_num] & 536870912) == 0 && (int)app.scr_flg[36] == 0 && (int)app.scr_hensu[3] == 0 && (int)app.gchr_char_type[(int)ev_num] != 1) {
			app.scr_hensu[2] = app.scr_hensu[15];
			app.scr_hensu[10] = ev_num;
			app.scr_hensu[1448 + app.plyIdx] = app.gchr_object_x[app.plyIdx];
			app.scr_hensu[1450 + app.plyIdx] = app.gchr_object_y[app.plyIdx];
			int num = scr_action_chk_sub(app, app.scr_label[(int)app.scr_hensu[15]], tbl_make_base[1], tbl_make_makFlg[1], mode);
			if (num >= 0) {
				int eve_code = get_byte_code(app, num + 1);
				// A byte code of 0 means no event. Code 22 also needs eve_msg_go_chk to pass.
				if (eve_code != 0) {
					sbyte b = 1;
					if (eve_code == 22 && !eve_msg_go_chk(app)) {
						b = 0;
					}
					if (b == 1) {
						if (eve_code == 4 && app.set_par_flg == 0) {
							app.makParCnt = 0;
						}
						if (mode == 0) {
							app.movKey = 0;
							app.eve_chr_num = ev_num;
							app.scr_hensu[3] = (short)eve_code;
							app.scr_hensu[0] = 2;
							app.scr_flg[36] = 1;
							app.scr_hensu[1438] = (short)app.plyIdx;
							scr_eve_move_suikomi_init(app);
							app.scr_msg_next_cnt = 0;
						}
						bval = true;
					}
				}
			}
		}
		return (bval);
	}

	void ply_getItem_chk(GameLib app, int num, int x, int y, int item)
	{
		// The item's point is offset by 12 on each axis and tested against the player's box,
		// including the far edges.
		x += 12;
		y += 12;
		if (x >= (int)app.gchr_x[app.plyIdx] && x <= (int)app.gchr_x[app.plyIdx] + (int)app.gchr_atr_size_x[app.plyIdx] && y >= (int)app.gchr_y[app.plyIdx] && y <= (int)app.gchr_y[app.plyIdx] + (int)app.gchr_atr_size_y[app.plyIdx]) {
			// Bit 16384 marks a bos war item whose index is the low 12 bits. Example: 16386 gives
			// item 2.
			if ((item & 16384) != 0) {
				item &= 4095;
				bos_war_item_get(app, item);
				snd_req_sub(app, 10, 1);
				app.itemDspCnt[num] = 0;
				return;
			}
			int item_flg = item_dat_tbl[item][0];
			if ((item_flg & 16) != 0) {
				int num3 = item_dat_tbl[item][2];
				app.selUse = 0;
			}
			else {
				item_chk(app, item, 1);
				app.scr_hensu[3] = 59;
				app.scr_hensu[0] = 1;
			}
			snd_req_sub(app, 10, 1);
			app.itemDspCnt[num] = 0;
		}
	}

	void bos_war_item_init(GameLib app)
	{
		// -1 means no item. bos_war_item_spc_chk returns 0 for any index outside 0 to 4.
		app.bosWarItemGetNum = -1;
		app.bosWarItemGetTim = 0;
		app.bosWarItemGetTimMax = 0;
	}

	/// <summary>
	/// Row columns used: 9 is the timer length, 7 the HP percent, and 8 the signed percent for slot
	/// 1456. A timer length of 0 or less clears the current item, so a one-shot item does not keep
	/// a previous item's effect.
	/// </summary>
	void bos_war_item_get(GameLib app, int item)
	{
		int num = (int)bos_war_item_stat_tbl[item][9];
		if (num > 0) {
			app.bosWarItemGetNum = (short)item;
			app.bosWarItemGetTim = (app.bosWarItemGetTimMax = (short)num);
		}
		else {
			bos_war_item_init(app);
		}
		num = (int)bos_war_item_stat_tbl[item][7];
		if (num > 0) {
			int hp_up_flg = 0;
			int hp_per = num;
			int plyIdx = app.plyIdx;
			int chr = (int)app.scr_hensu[269 + plyIdx];
			if (chr >= 0 && chr < 2) {
				short hp_max_s = app.scr_hensu[1454 + chr];
				int hp_max = (int)hp_max_s;
				num = (int)hp_max_s;
				if ((int)app.gchr_hp[plyIdx] < hp_max) {
					// Healing is a percent of scr_hensu[1454+chr] clamped at that maximum, then
					// mirrored to scr_hensu[1452+chr]. Example: max 200, hp 150 and 50% give +100,
					// clamped to +50.
					num = num * hp_per / 100;
					int hp = (int)app.gchr_hp[plyIdx];
					if (hp + num > hp_max) {
						num = hp_max - hp;
					}
					hp += num;
					app.gchr_hp[plyIdx] = (short)hp;
					app.scr_hensu[1452 + chr] = app.gchr_hp[plyIdx];
					hp_up_flg = 1;
				}
			}
			if (hp_up_flg != 0) {
				snd_req_sub(app, 14, 1);
			}
		}
		num = (int)bos_war_item_stat_tbl[item][8];
		if (num != 0) {
			if (num > 0) {
				int sta_up_flg = 0;
				int sta_per = num;
				int plyIdx2 = app.plyIdx;
				int chr2 = (int)app.scr_hensu[269 + plyIdx2];
				if (chr2 >= 0 && chr2 < 2) {
					short sta_max_s = app.scr_hensu[1458 + chr2];
					int sta_max = (int)sta_max_s;
					num = (int)sta_max_s;
					if ((int)app.scr_hensu[1456 + chr2] < sta_max) {
						num = num * sta_per / 100;
						int sta = (int)app.scr_hensu[1456 + chr2];
						if (sta + num > sta_max) {
							num = sta_max - sta;
						}
						sta += num;
						app.scr_hensu[1456 + chr2] = (short)sta;
						sta_up_flg = 1;
					}
				}
				if (sta_up_flg != 0) {
					snd_req_sub(app, 14, 1);
				}
			}
			else {
				int sta_down_flg = 0;
				// A negative column 8 cuts that percent of scr_hensu[1458+chr], floored at 0, but
				// only when the value is above 0. Example: max 80 and -25 cut 20, so 15 drops to
				// 0.
				int cut_per = num * -1;
				int plyIdx3 = app.plyIdx;
				int chr3 = (int)app.scr_hensu[269 + plyIdx3];
				if (chr3 >= 0 && chr3 < 2 && (int)app.scr_hensu[1456 + chr3] > 0) {
					num = (int)app.scr_hensu[1458 + chr3];
					num = num * cut_per / 100;
					int sta_rest = (int)app.scr_hensu[1456 + chr3];
					sta_rest -= num;
					if (sta_rest < 0) {
						sta_rest = 0;
					}
					app.scr_hensu[1456 + chr3] = (short)sta_rest;
					sta_down_flg = 1;
				}
				if (sta_down_flg != 0) {
					snd_req_sub(app, 14, 1);
				}
			}
		}
	}

	int bos_war_item_ctrl_now(GameLib app)
	{
		int num = 0;
		if ((int)app.bosWarItemGetTim > 0 && (int)app.scr_msg_wait != 3 && !Scr_lock_chk(app)) {
			num = 1;
		}
		return (num);
	}

	/// <summary>
	/// One tick per call; the timer freezes during the same pauses bos_war_item_ctrl_now tests.
	/// </summary>
	void bos_war_item_ctrl(GameLib app)
	{
		if (bos_war_item_ctrl_now(app) != 0) {
			app.bosWarItemGetTim -= 1;
			if ((int)app.bosWarItemGetTim <= 0) {
				bos_war_item_init(app);
			}
		}
	}

	void bos_war_item_ckpt_draw(GameLib app)
	{
		if (bos_war_item_ctrl_now(app) != 0) {
			// With num 75, the icon is drawn at 150 by 150 from a 36 by 36 source cell, offset 31
			// left and 19 up from the bar.
			int num = 75;
			int icon_w = 72 * num / 36 * 1;
			int icon_h = 72 * num / 36 * 1;
			int icon_ofs_x = 36 * num / 100 + 4;
			int icon_ofs_y = 36 * num / 100 - 8;
			int bar_w = USER_KEY_BUTTON_MAX;
			int bar_h = 4;
			int bar_x = (this.screen_width - bar_w + icon_ofs_x) / 2;
			int bar_y = this.screen_height - 24;
			// The bar width scales remaining time to bar_w pixels. It is kept at least 1 px while
			// any time is left.
			int fill_w = (int)app.bosWarItemGetTim * SYS_KEY_BUTTON_ON / ((int)app.bosWarItemGetTimMax * SYS_KEY_BUTTON_ON / bar_w);
			if ((int)app.bosWarItemGetTim > 0 && fill_w == 0) {
				fill_w = 1;
			}
			__setColor(app, 16777215);
			_fillRect(bar_x - 2, bar_y - 2, bar_w + 4, bar_h + 4);
			__setColor(app, 65535);
			_fillRect(bar_x, bar_y, fill_w, bar_h);
			__setColor(app, 0);
			_fillRect(bar_x + fill_w, bar_y, bar_w - fill_w, bar_h);
			int item = (int)app.bosWarItemGetNum;
			int tex_no = 2;
			int per_row = 7;
			// Column 10 indexes a grid 7 cells wide. Example: 9 gives source (72, 36).
			int num14 = (int)bos_war_item_stat_tbl[item][10];
			int src_x = num14 % per_row * 36 / 1;
			int src_y = num14 / per_row * 36 / 1;
			num14 = bar_x - icon_ofs_x;
			int draw_y = bar_y - icon_ofs_y + bar_h;
			SprReq(shared_data.sys_tex_font[tex_no], num14, draw_y, src_x, src_y, 36, 36, 0, 0, icon_w, icon_h, 0, -1, 0);
			__setColor(app, 16777215);
			// Column 12 indexes the name table; a negative value draws no name.
			num14 = (int)bos_war_item_stat_tbl[item][12];
			if (num14 >= 0) {
				num = bar_x;
				draw_y = bar_y - 32;
				_drawString(bos_war_item_name_tbl[num14], num, draw_y);
			}
		}
	}

	/// <summary>
	/// Returns column chk_item_work of the current item's row. Column 2 feeds speed_max_chk and the
	/// free countdown in boots_ctrl.
	/// </summary>
	int bos_war_item_spc_chk(GameLib app, int chk_item_work)
	{
		int num = 0;
		int item = (int)app.bosWarItemGetNum;
		if (item >= 0 && item < 5) {
			num = bos_war_item_stat_tbl[item][chk_item_work];
		}
		return (num);
	}

	/// <summary>
	/// Adds the column as a signed percent, truncated and floored at 0. Example: 40 with -25 gives
	/// 30; with -150 the result would be -20, so 0.
	/// </summary>
	int bos_war_item_spc_calc(GameLib app, int dmg, int chk_item_work)
	{
		int num = bos_war_item_spc_chk(app, chk_item_work);
		if (num != 0) {
			dmg += dmg * num / 100;
			if (dmg < 0) {
				dmg = 0;
			}
		}
		return (dmg);
	}

	/// <summary>
	/// One row per item, indexed by bosWarItemGetNum. Columns 2, 7, 8, 9, 10 and 12 are read here.
	/// </summary>
	private short[][] bos_war_item_stat_tbl;
	private string[] bos_war_item_name_tbl;
	/// <summary>
	/// Each row holds an inclusive tile rectangle in columns 0 to 3, the packed map key in column
	/// 4, and a column 5 that must be 0 to match. A -1 in column 0 ends the table.
	/// </summary>
	private int[][] fall_area_tbl;
	/// <summary>
	/// Row-aligned with fall_area_tbl. Column 0 is the count, columns 1 to 3 are copied as is, and
	/// column 4 is packed.
	/// </summary>
	private int[][] fall_worp_tbl;
}
