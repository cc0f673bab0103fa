public partial class gameSystem
{
	int player_main_sub(GameLib app, int num)
	{
		int		num2 = 0;
		return (num2);
	}

	int speed_max_chk(GameLib app)
	{
		int		num = 0;
		// Top speed comes from the save flag, active boots, or power-up column 2.
		if (app.sys_save[9] != 0 || boots_chk(app) || bos_war_item_spc_chk(app, 2) > 0) {
			num = 1;
		}
		return (num);
	}

	void boots_ctrl(GameLib app)
	{
		int		num;
		int		num2 = (int)app.scr_hensu[269 + app.plyIdx];
		if (app.scr_hensu[1456 + num2] > 0) {
			num = (int)app.boots_time;
			if (num > 0) {
				if (soubi_status_chk(app, app.plyIdx, 61440) == 0) {
					num = 0;
				}
				else {
					num--;
					if (num <= 0 && bos_war_item_spc_chk(app, 2) == 0) {
						app.scr_hensu[1456 + num2]--;
						if (app.scr_hensu[1456 + num2] < 0) {
							app.scr_hensu[1456 + num2] = 0;
						}
					}
				}
			}
			else {
				// An empty timer reloads to gear level*6, so level 2 gives 12 ticks. One stamina
				// point is spent each time it runs out, but not while item column 2 is active.
				num = soubi_status_chk(app, app.plyIdx, 61440);
				num *= 6;
			}
			app.boots_time = num;
		}
	}

	/// <summary>
	/// Runs the same reload as boots_ctrl but never counts down or spends, so checking costs
	/// nothing.
	/// </summary>
	bool boots_chk(GameLib app)
	{
		bool bval = false;
		int num;
		int num2 = (int)app.scr_hensu[269 + app.plyIdx];
		if (app.scr_hensu[1456 + num2] > 0) {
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
		// The boots never count as active while a message waits in state 3 or the script is
		// locked.
		if (bval && (app.scr_msg_wait == 3 || Scr_lock_chk(app))) {
			bval = false;
		}
		return (bval);
	}

	bool spike_chk(GameLib app)
	{
		bool bval = false;
		int num;
		int num2 = (int)app.scr_hensu[269 + app.plyIdx];
		// A new spike run charges level*5 stamina up front. If stamina is short, nothing is
		// charged and the timer stays 0. Level 2 costs 10 points and gives 10 ticks, already
		// counting down to 9 in this call.
		if (app.spike_time == 0) {
			num = soubi_status_chk(app, app.plyIdx, 53248);
			if (num > 0) {
				num *= 5;
				if ((int)app.scr_hensu[1456 + num2] < num) {
					num = 0;
				}
				app.scr_hensu[1456 + num2] -= (short)num;
				if (app.scr_hensu[1456 + num2] < 0) {
					app.scr_hensu[1456 + num2] = 0;
				}
			}
			app.spike_time = num;
		}
		else {
			bval = true;
		}
		num = (int)app.spike_time;
		if (num > 0) {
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

	void srip_spc_key_set(GameLib app)
	{
		app.not_srip_cnt = 0;
		if (app.worpWalkOld > 0) {
			return;
		}
		long num = 0L;
		// Facings 4 to 7 are the OR of two single direction bits. For example, 65 is 64|1, which
		// is facings 0 and 1 together.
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
		if (app.joy_memo != -1L) {
			if ((app.joy_memo & DEF_KEY_MOVE) != 0L) {
				// 201 is 128|64|8|1, the four single direction bits. Movement remembered in
				// joy_memo wins over the live input, which wins over the facing.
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

	void ply_pos_correct(GameLib app, int num, int spd)
	{
		if (spd > 15) {
			spd = 15;
		}
		// Snaps the position down to a multiple of spd, capped at 15: x 37 with spd 10 becomes 30.
		// spd must be nonzero. A negative remainder moves the value toward zero.
		int num2 = (int)app.gchr_x[num] % spd;
		int num3 = (int)app.gchr_y[num] % spd;
		if (num2 != 0) {
			app.gchr_x[num] = app.gchr_object_x[num] -= (short)num2;
			// ply_fmov holds 16.16 fixed point and must be resynced whenever gchr_x or gchr_y is
			// set directly.
			app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
		}
		if (num3 != 0) {
			app.gchr_y[num] = app.gchr_object_y[num] -= (short)num3;
			app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
		}
	}

	/// <summary>
	/// Returns the side of chkNum that num lies past, using the same codes as move_muki_get (0 +x,
	/// 1 -y, 2 -x, 3 +y). Returns -1 when num overlaps neither centre line.
	/// </summary>
	sbyte line_hit_chk(GameLib app, int num, int chkNum)
	{
		int num2 = (int)app.gchr_atr_size_x[num] - 1;
		int num3 = (int)app.gchr_atr_size_y[num] - 1;
		int num4 = (int)app.gchr_object_x[chkNum] + (int)app.gchr_atr_size_x[chkNum] / 2;
		int num5 = (int)app.gchr_object_y[chkNum] + (int)app.gchr_atr_size_y[chkNum] / 2;
		if (app.gchr_x[num] <= num4 && (int)app.gchr_x[num] + num2 >= num4) {
			if ((int)app.gchr_y[num] >= (int)app.gchr_object_y[chkNum] + ((int)app.gchr_atr_size_y[chkNum] - 1)) {
				return (sbyte)(1);
			}
			if ((int)app.gchr_y[num] + num3 <= (int)app.gchr_object_y[chkNum]) {
				return (sbyte)(3);
			}
		}
		else if (app.gchr_y[num] <= num5 && (int)app.gchr_y[num] + num3 >= num5) {
			if ((int)app.gchr_x[num] >= (int)app.gchr_object_x[chkNum] + ((int)app.gchr_atr_size_x[chkNum] - 1)) {
				return (sbyte)(2);
			}
			if ((int)app.gchr_x[num] + num2 <= (int)app.gchr_object_x[chkNum]) {
				return (sbyte)(0);
			}
		}
		return (sbyte)(-1);
	}

	/// <summary>
	/// Four-way direction. A tie between |dx| and |dy| goes horizontal, and no distance gives 0.
	/// From (0,0) to (-5,5) gives 2.
	/// </summary>
	sbyte move_muki_get(GameLib app, short srcX, short srcY, short dstX, short dstY)
	{
		short num = (short)((int)dstX - srcX);
		short num2 = (short)((int)dstY - srcY);
		if (num < 0) {
			num *= -1;
		}
		if (num2 < 0) {
			num2 *= -1;
		}
		sbyte result;
		if (num < num2) {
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

	sbyte move_muki_get2(GameLib app, short srcX, short srcY, short dstX, short dstY)
	{
		short num = (short)((int)dstX - srcX);
		short num2 = (short)((int)dstY - srcY);
		if (num < 0) {
			num *= -1;
		}
		if (num2 < 0) {
			num2 *= -1;
		}
		sbyte result;
		// Any move on both axes is diagonal: 4 is +x-y, 5 is -x-y, 6 is -x+y, 7 is +x+y.
		if (num != 0 && num2 != 0) {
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
		else if (num < num2) {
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

	void worp_pos_para_set(GameLib app, int num)
	{
		int i = 0;
		int num2 = 0;
		int num3 = 0;
		if (num < 2 && app.scr_hensu[269 + num] < 0) {
			return;
		}
		if ((int)app.old_ply_act_num == num) {
			app.old_ply_act_num = -1;
		}
		int num4 = (int)app.gchr_x[num] / 60;
		int num5 = (int)app.gchr_y[num] / 60;
		// Map key for the fall-area lookup: the low 6 bits of scr_hensu[299] shifted left by 2, OR
		// scr_hensu[300]. For example, 5 and 2 give 22.
		int num6 = ((int)app.scr_hensu[299] & 63) << 2 | (int)app.scr_hensu[300];
		while (fall_area_tbl[i][0] != -1) {
			i++;
		}
		// If no row matches, num7 ends at the -1 sentinel row, so fall_worp_tbl needs a row at
		// that index too.
		int num7 = 0;
		while (num7 < i && (num6 != fall_area_tbl[num7][4] || num4 < fall_area_tbl[num7][0] || num5 < fall_area_tbl[num7][1] || num4 > fall_area_tbl[num7][2] || num5 > fall_area_tbl[num7][3] || fall_area_tbl[num7][5] != 0)) {
			num7++;
		}
		app.makParCnt = fall_worp_tbl[num7][0];
		if ((int)app.scr_hensu[1437] != 0) {
			app.scr_hensu[1437] = 0;
			if (((int)app.scr_hensu[1434] & 64) == 0) {
				app.scr_hensu[1434] &= -3;
			}
			num2 = 1;
		}
		if (app.makParCnt > 0) {
			int i2;
			for (i2 = 0; i2 < 3; i2++) {
				app.makParDat[i2] = fall_worp_tbl[num7][i2 + 1];
			}
			if (app.makParCnt > 3) {
				// A count above 3 means the fourth entry is packed: the low 2 bits go last and the
				// next 6 bits go before them. For example, 149 gives 37 and 1, and the count
				// becomes 5.
				int num8 = fall_worp_tbl[num7][i2 + 1];
				int num9 = num8 & 3;
				num8 >>= 2;
				int num10 = num8 & 63;
				app.makParDat[i2] = num10;
				app.makParDat[i2 + 1] = num9;
				app.makParCnt = 5;
			}
			if (app.gchr_char_type[num] == 0) {
				if (((int)app.scr_hensu[1434] & 8) != 0) {
					app.gchr_flg[app.ply_act_num] |= 16;
					lift_chr_flg_set(app, (int)app.old_ply_act_num);
					app.old_ply_act_num = -1;
				}
				app.scr_hensu[11] = (short)num;
				app.scr_hensu[3] = 46;
				app.scr_hensu[0] = 1;
				if (num2 != 0) {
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
			num4 = (int)app.gchr_make_x[num];
			num5 = (int)app.gchr_make_y[num];
			if (app.gchr_char_type[num] == 0) {
				app.ply_ent_flg = 3;
				num4 = (int)app.scr_hensu[1466 + num];
				num5 = (int)app.scr_hensu[1468 + num];
				int num11 = 0;
				int num12 = (int)app.scr_hensu[269 + num];
				if (num12 >= 0 && num12 < 2) {
					// The fall penalty is 5% of max HP with integer division, so a max of 250
					// costs 12. HP is then floored at 1, so a fall never kills.
					num11 = (int)(app.scr_hensu[1454 + num12] * 5 / 100);
				}
				app.gchr_hp[num] -= (short)num11;
				if ((int)app.gchr_hp[num] <= 0) {
					app.gchr_hp[num] = 1;
				}
				if (((int)app.scr_hensu[1434] & 128) != 0) {
					num3 = (num + 1 & 1);
					num12 = (int)app.scr_hensu[269 + num3];
					if (num12 >= 0 && num12 < 2) {
						num11 = (int)(app.scr_hensu[1454 + num12] * 5 / 100);
						app.gchr_hp[num3] -= (short)num11;
						if ((int)app.gchr_hp[num3] <= 0) {
							app.gchr_hp[num3] = 1;
						}
					}
				}
				app.cptDrw |= 2;
				if (num == app.plyIdx) {
					app.worpPosX = num4;
					app.worpPosY = num5;
					app.worpMuki = (sbyte)app.gchr_muki[num];
					app.worpMap = (int)app.scr_hensu[1464 + app.plyIdx];
					app.scr_hensu[6] = 6;
					app.local_map_jmp = -1;
				}
				else {
					gctrl_chara_worp(app, num, (short)num4, (short)num5, (short)app.gchr_muki[num]);
				}
			}
			else {
				gctrl_chara_worp(app, num, (short)num4, (short)num5, (short)app.gchr_muki[num]);
			}
			sp_chr_hensu_set(app, num);
		}
	}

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
			if (((int)app.scr_hensu[1434] & 2048) == 0) {
				if (app.ply_ent_flg >= 2) {
					app.scr_hensu[1466 + num] = chipx;
					app.scr_hensu[1468 + num] = chipy;
					if (num == 0) {
						// scr_hensu[1653] holds character 0's facing in the low byte and character
						// 1's in the high byte. For example, facings 2 and 3 are stored as 770.
						app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 65280 | muki & 255);
					}
					else {
						app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 255 | (muki & 255) << 8);
					}
					if (app.plyIdx == num && ((int)app.scr_hensu[1434] & 2) == 0) {
						int num2 = muki;
						short num3 = chipx;
						short num4 = chipy;
						// The Sub overrides replace the partner's facing and position once and are
						// then reset to -1.
						if (app.worpMukiSub != -1) {
							num2 = (int)app.worpMukiSub;
							app.worpMukiSub = -1;
						}
						if (app.worpPosXSub != -1) {
							num3 = (short)app.worpPosXSub;
							num4 = (short)app.worpPosYSub;
							app.worpPosXSub = app.worpPosYSub = -1;
						}
						// (num + 1 & 1) parses as ((num + 1) & 1) and swaps 0 and 1. It must be
						// swapped back below, because the rest of the method uses num.
						num = (num + 1 & 1);
						app.scr_hensu[1466 + num] = num3;
						app.scr_hensu[1468 + num] = num4;
						if (num == 0) {
							app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 65280 | num2 & 255);
						}
						else {
							app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 255 | (num2 & 255) << 8);
						}
						app.gchr_muki[num] = (app.gchr_move_muki[num] = (sbyte)num2);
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
						int num5 = muki;
						short num6 = chipx;
						short num7 = chipy;
						if (app.worpMukiSub != -1) {
							num5 = (int)app.worpMukiSub;
							app.worpMukiSub = -1;
						}
						if (app.worpPosXSub != -1) {
							num6 = (short)app.worpPosXSub;
							num7 = (short)app.worpPosYSub;
							app.worpPosXSub = app.worpPosYSub = -1;
						}
						num = (num + 1 & 1);
						app.scr_hensu[1466 + num] = num6;
						app.scr_hensu[1468 + num] = num7;
						if (num == 0) {
							app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 65280 | num5 & 255);
						}
						else {
							app.scr_hensu[1653] = (short)((int)app.scr_hensu[1653] & 255 | (num5 & 255) << 8);
						}
						app.gchr_muki[num] = (app.gchr_move_muki[num] = (sbyte)num5);
						num = (num + 1 & 1);
					}
				}
				ply_buf_chg(app, (int)chipx, (int)chipy, 0);
			}
			// Cleared here so the entry mode applies to this one warp only.
			app.ply_ent_flg = 0;
		}
		app.gchr_muki[num] = (app.gchr_move_muki[num] = (sbyte)muki);
		chr_height_set(app, num);
		if (num == (int)app.scr_hensu[1435]) {
			// The partner's view is set first so that this character's view, set next, is the one
			// that stays.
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
				app.gchr_flg[num] &= -524289;
			}
			if ((int)app.old_ply_act_num != -1) {
				app.scr_hensu[1434] |= 8;
				app.ply_act_num = app.old_ply_act_num;
				app.old_ply_act_num = -1;
			}
			if (((int)app.scr_hensu[1434] & 12) != 0) {
				if (app.ply_act_num > 0) {
					// Puts the carried character so its bottom row sits 8 px below this one's y.
					// With y 100 and height 32, it goes to 77.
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

	int chr_touch_chk(GameLib app, int num, short x, short y)
	{
		int i;
		// Scans from the highest index down and returns the first close enough. It returns -1 if
		// none is found.
		for (i = app.eveChrCnt - 1; i >= 0; i--) {
			if (i != num) {
				if (chk_scr_area(app, i, (int)app.gchr_x[i], (int)app.gchr_y[i], 0, 0)) {
					if (gchr_chk_life(app, i)) {
						if (((int)app.gchr_flg[i] & 32) == 0) {
							int num2 = sub_dis_get_light(app, x, y, (int)app.gchr_x[i], (int)app.gchr_y[i]);
							if (num2 < (int)app.gchr_atr_size_x[num] - 16) {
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
		int num2 = move_chr_chk(app, num);
		if (num2 >= 0) {
			// Setting the index to the count marks the route finished.
			app.move_pos_idx[num2] = app.move_pos_cnt[num2];
			app.gchr_object_x[num] = app.gchr_x[num];
			app.gchr_object_y[num] = app.gchr_y[num];
			app.move_lop_flg[num2] = 0;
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

	bool gctrl_Scr_event_go_chk_sub(GameLib app, short ev_num, sbyte mode)
	{
		bool bval = false;
		// In test mode, scr_move_flg and the event registers below are still written; only the
		// launch itself waits for mode 0.
		app.scr_move_flg = 4;
		if (((int)app.gchr_flg[(int)ev_num] & 536870912) == 0 && (int)app.scr_flg[36] == 0 && (int)app.scr_hensu[3] == 0 && (int)app.gchr_char_type[(int)ev_num] != 1) {
			app.scr_hensu[2] = app.scr_hensu[15];
			app.scr_hensu[10] = ev_num;
			app.scr_hensu[1448 + app.plyIdx] = app.gchr_object_x[app.plyIdx];
			app.scr_hensu[1450 + app.plyIdx] = app.gchr_object_y[app.plyIdx];
			int num = scr_action_chk_sub(app, app.scr_label[(int)app.scr_hensu[15]], tbl_make_base[1], tbl_make_makFlg[1], mode);
			if (num >= 0) {
				int num2 = get_byte_code(app, num + 1);
				if (num2 != 0) {
					sbyte b = 1;
					// Event code 22 starts only if a message can be shown now.
					if (num2 == 22 && !eve_msg_go_chk(app)) {
						b = 0;
					}
					if (b == 1) {
						if (num2 == 4 && app.set_par_flg == 0) {
							app.makParCnt = 0;
						}
						if (mode == 0) {
							app.movKey = 0;
							app.eve_chr_num = ev_num;
							app.scr_hensu[3] = (short)num2;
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
		// Tests a point 12 px in from the item's corner against the player's box, edges included.
		x += 12;
		y += 12;
		if (x >= (int)app.gchr_x[app.plyIdx] && x <= (int)app.gchr_x[app.plyIdx] + (int)app.gchr_atr_size_x[app.plyIdx] && y >= (int)app.gchr_y[app.plyIdx] && y <= (int)app.gchr_y[app.plyIdx] + (int)app.gchr_atr_size_y[app.plyIdx]) {
			// Bit 16384 marks a battle power-up, whose table index is the low 12 bits.
			if ((item & 16384) != 0) {
				item &= 4095;
				bos_war_item_get(app, item);
				snd_req_sub(app, 10, 1);
				app.itemDspCnt[num] = 0;
				return;
			}
			int num2 = item_dat_tbl[item][0];
			if ((num2 & 16) != 0) {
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
		app.bosWarItemGetNum = -1;
		app.bosWarItemGetTim = 0;
		app.bosWarItemGetTimMax = 0;
	}

	void bos_war_item_get(GameLib app, int item)
	{
		// Column 9 is the duration in ticks. A value of 0 or less clears any running power-up.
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
			int num2 = 0;
			int num3 = num;
			int plyIdx = app.plyIdx;
			int num4 = (int)app.scr_hensu[269 + plyIdx];
			if (num4 >= 0 && num4 < 2) {
				short num5 = app.scr_hensu[1454 + num4];
				int num6 = (int)num5;
				num = (int)num5;
				if ((int)app.gchr_hp[plyIdx] < num6) {
					// Heals column 7 percent of max HP, capped at max: max 200 at 30% heals 60. It
					// plays the sound only if HP rose.
					num = num * num3 / 100;
					int num7 = (int)app.gchr_hp[plyIdx];
					if (num7 + num > num6) {
						num = num6 - num7;
					}
					num7 += num;
					app.gchr_hp[plyIdx] = (short)num7;
					app.scr_hensu[1452 + num4] = app.gchr_hp[plyIdx];
					num2 = 1;
				}
			}
			if (num2 != 0) {
				snd_req_sub(app, 14, 1);
			}
		}
		num = (int)bos_war_item_stat_tbl[item][8];
		if (num != 0) {
			if (num > 0) {
				int num9 = 0;
				int num10 = num;
				int plyIdx2 = app.plyIdx;
				int num11 = (int)app.scr_hensu[269 + plyIdx2];
				if (num11 >= 0 && num11 < 2) {
					short num12 = app.scr_hensu[1458 + num11];
					int num13 = (int)num12;
					num = (int)num12;
					if ((int)app.scr_hensu[1456 + num11] < num13) {
						num = num * num10 / 100;
						int num14 = (int)app.scr_hensu[1456 + num11];
						if (num14 + num > num13) {
							num = num13 - num14;
						}
						num14 += num;
						app.scr_hensu[1456 + num11] = (short)num14;
						num9 = 1;
					}
				}
				if (num9 != 0) {
					snd_req_sub(app, 14, 1);
				}
			}
			else {
				int num15 = 0;
				int num16 = num * -1;
				int plyIdx3 = app.plyIdx;
				int num17 = (int)app.scr_hensu[269 + plyIdx3];
				if (num17 >= 0 && num17 < 2 && (int)app.scr_hensu[1456 + num17] > 0) {
					num = (int)app.scr_hensu[1458 + num17];
					num = num * num16 / 100;
					int num18 = (int)app.scr_hensu[1456 + num17];
					num18 -= num;
					if (num18 < 0) {
						num18 = 0;
					}
					app.scr_hensu[1456 + num17] = (short)num18;
					num15 = 1;
				}
				if (num15 != 0) {
					snd_req_sub(app, 14, 1);
				}
			}
		}
	}

	int bos_war_item_ctrl_now(GameLib app)
	{
		int num = 0;
		// Time runs down and the gauge shows only when no message is waiting in state 3 and the
		// script is not locked.
		if ((int)app.bosWarItemGetTim > 0 && (int)app.scr_msg_wait != 3 && !Scr_lock_chk(app)) {
			num = 1;
		}
		return (num);
	}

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
			int num = 75;
			int num2 = 72 * num / 36 * 1;
			int num3 = 72 * num / 36 * 1;
			int num4 = 36 * num / 100 + 4;
			int num5 = 36 * num / 100 - 8;
			int num6 = USER_KEY_BUTTON_MAX;
			int num7 = 4;
			int num8 = (this.screen_width - num6 + num4) / 2;
			int num9 = this.screen_height - 24;
			// The bar width scales remaining time to num6 pixels. It is kept at least 1 px while
			// any time is left.
			int num10 = (int)app.bosWarItemGetTim * SYS_KEY_BUTTON_ON / ((int)app.bosWarItemGetTimMax * SYS_KEY_BUTTON_ON / num6);
			if ((int)app.bosWarItemGetTim > 0 && num10 == 0) {
				num10 = 1;
			}
			__setColor(app, 16777215);
			_fillRect(num8 - 2, num9 - 2, num6 + 4, num7 + 4);
			__setColor(app, 65535);
			_fillRect(num8, num9, num10, num7);
			__setColor(app, 0);
			_fillRect(num8 + num10, num9, num6 - num10, num7);
			int num11 = (int)app.bosWarItemGetNum;
			int num12 = 2;
			int num13 = 7;
			int num14 = (int)bos_war_item_stat_tbl[num11][10];
			// Icons are 36 px cells, 7 per row: icon 9 is at (72,36). They are drawn at 72*75/36 =
			// 150 px.
			int num15 = num14 % num13 * 36 / 1;
			int num16 = num14 / num13 * 36 / 1;
			num14 = num8 - num4;
			int num17 = num9 - num5 + num7;
			SprReq(shared_data.sys_tex_font[num12], num14, num17, num15, num16, 36, 36, 0, 0, num2, num3, 0, -1, 0);
			__setColor(app, 16777215);
			num14 = (int)bos_war_item_stat_tbl[num11][12];
			if (num14 >= 0) {
				num = num8;
				num17 = num9 - 32;
				_drawString(bos_war_item_name_tbl[num14], num, num17);
			}
		}
	}

	int bos_war_item_spc_chk(GameLib app, int chk_item_work)
	{
		int num = 0;
		int num2 = (int)app.bosWarItemGetNum;
		// Only power-ups 0 to 4 have effects. With none held, every column reads 0.
		if (num2 >= 0 && num2 < 5) {
			num = bos_war_item_stat_tbl[num2][chk_item_work];
		}
		return (num);
	}

	int bos_war_item_spc_calc(GameLib app, int dmg, int chk_item_work)
	{
		int num = bos_war_item_spc_chk(app, chk_item_work);
		if (num != 0) {
			// Adds a percentage, clamped at 0: 80 with 25 gives 100, and 80 with -150 gives 0.
			dmg += dmg * num / 100;
			if (dmg < 0) {
				dmg = 0;
			}
		}
		return (dmg);
	}

	private short[][] bos_war_item_stat_tbl;
	private string[] bos_war_item_name_tbl;
	private int[][] fall_area_tbl;
	private int[][] fall_worp_tbl;
}
