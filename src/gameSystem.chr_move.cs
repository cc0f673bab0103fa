public partial class gameSystem
{
	/// <summary>
	/// Probe offsets indexed by the raw move code; only [move][0][0] and [move][0][1] are read, as
	/// x and y offsets added to the current position before snapping to the 15 grid.
	/// </summary>
	private short[][][] nuru_chk_tbl = {
		new short[][] { new short[] { 0, -30, -30, -1}, new short[] { 0, 30, -30, -1}, },
		new short[][] { new short[] { 20, 15,  10,  1}, new short[] { 20, 15, -10,  1}, },
		new short[][] { new short[] { 20, 15,  10,  1}, new short[] { 20, 15, -10,  1}, },
		new short[][] { new short[] { 0,  30,  30,  1}, new short[] { 0,  30,  30,  1}, },
		new short[][] { new short[] { 20,-15,  10,  1}, new short[] { 20,-15, -10,  1}, },
		new short[][] { new short[] { 0,  30, -30, -1}, new short[] { 0, -30, -30, -1}, },
		new short[][] { new short[] { 0, -30,  30,  1}, new short[] { 0, -30, -30,  1}, },
		new short[][] { new short[] { 0, -30,  30,  1}, new short[] { 0, -30, -30,  1}, },
		new short[][] { new short[] { 20, 15,  10,  1}, new short[] { 20,-15,  10,  1}, },
		new short[][] { new short[] { 20,  0,  30,  1}, new short[] { 20,  0, -30,  1}, },
		new short[][] { new short[] { 0,   0,   0,  0}, new short[] { 0,   0,   0,  0}, },
	};
	/// <summary>
	/// Sets up one move for character num: picks the target, runs the collision, slide and push
	/// checks, then either starts the move or handles the blocked case. The return value is always
	/// 0.
	/// </summary>
	private int gctrl_gchr_move(gameSystem.GameLib app, int num, sbyte code, short movesize, int flg, int speed, int chrSiz)
	{
		int num2;
		int num3;
		int num4;
		int num5;
		int num6;
		int num8;
		int num9;
		short num10;
		short num11;
		short num14;
		short num15;
		sbyte move = code;
		int num16 = 0;
		if (num == 0)
		{
			this.move_time_cnter_w = this.move_time_cnter;
		}
		num5 = 0;
		if ((app.gchr_flg[num] & 1032) != 0)
		{
			num5 = 1;
		}
		if (num < 2)
		{
			this.player_move_flg = 1;
		}
		int boot_mode = 0; // ブーツモード
		if (num < 2 && app.chr_ptn_lock_wait[num] == -1)
		{
			app.chr_ptn_lock_wait[num] = 6;
		}
		int num17 = 0;
		num3 = 0;
		if (code < 0)
		{
			if (code == -2)
			{
				movesize = 0;
				speed = 0;
			}
			// A negative code repeats the last stored move. -2 also zeroes size and speed, so the
			// character turns but does not advance.
			code = app.gchr_old_move[num];
			move = code;
		}
		app.gchr_spd[num] = (short)speed;
		// Only the low 4 bits are the direction. With bit 16 set, the position switch and the
		// whole collision and move block below are skipped.
		app.gchr_move_muki[num] = (sbyte)(code & 15);
		num10 = app.gchr_x[num];
		num11 = app.gchr_y[num];
		if (this.touch_mov_cel_chk(app, num, 0) != 0)
		{
			movesize = 30;
			// A touch-move cell forces a 30-unit step from a position snapped down to the 30 grid,
			// e.g. 47 becomes 30.
			num10 = (short)(num10 / 30 * 30);
			num11 = (short)(num11 / 30 * 30);
		}
		// Map cell under the character at 60 units per cell, rounded to the nearest cell: x=89
		// gives 1, x=90 gives 2.
		int num18 = this.map_hit_get(app, num, (int)((num10 + 30) / 60), (int)((num11 + 30) / 60));
		app.now_worp_hit = 0;
		if (num == app.plyIdx && this.gctrl_ex_worp_hit_chk(app, num, num10, num11) == 0)
		{
			app.now_worp_hit = 1;
		}
		int num19 = 0;
		num14 = (num15 = (short)num19);
		// -1 means no slide target. chr_nuru_move_chk is read back through these, so they must be
		// cleared before each call.
		app.nuru_yw = (app.nuru_xw = -1);
		num4 = 0;
		if (speed == 0 || movesize == 0)
		{
			movesize = 0;
			speed = 0;
		}
		else if (boot_mode == 0 && flg != 4 && (int)movesize == speed)
		{
			// Rounds a whole-step move up to the 15 grid, e.g. 20 becomes 30.
			speed = (movesize = (short)(((int)movesize + 15 - 1) / 15 * 15));
		}
		if (app.move_masu_flg == 0 && flg != 4 && this.touch_mov_cel_chk(app, num, 0) == 0)
		{
			if ((int)speed % 15 != 0)
			{
				// Makes speed divide the step evenly. For speed 20: movesize 30, 2 frames,
				// per-frame speed 15. For speed 7: movesize 15, 3 frames, speed 5.
				movesize = (short)(((int)speed + 15 - 1) / 15 * 15);
				speed = (short)(((int)movesize + (int)speed - 1) / (int)speed);
				speed = (short)((int)movesize / (int)speed);
			}
			else
			{
				movesize = (short)speed;
			}
		}
		if ((code & 16) == 0)
		{
			if (num < 2)
			{
				app.ply_fmov_muki[num] = code;
				if (num == app.ply_sub_num && app.ply_spd_chg[num] != 0 && (app.scr_hensu[1434] & 2) != 0 && (app.scr_hensu[1434] & 128) != 0)
				{
					movesize = app.ply_spd_chg[num];
					speed = app.ply_spd_chg[num];
				}
			}
			switch (code)
			{
			case 0:
				num10 = (short)((int)num10 + (int)movesize);
				num14 = (short)(num14 + (int)movesize);
				if (num5 != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					// Snapping rounds up along a positive axis and down along a negative one, so
					// it never pulls the target back against the motion. Moving right to 52 snaps
					// to 60.
					num10 = (short)(((int)num10 + 15 - 1) / 15 * 15);
					num11 = (short)(num11 / 15 * 15);
				}
				break;
			case 1:
				num11 = (short)((int)num11 - (int)movesize);
				num15 = (short)(num15 - (int)movesize);
				if (num5 != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					num10 = (short)(num10 / 15 * 15);
					num11 = (short)(num11 / 15 * 15);
				}
				break;
			case 2:
				num10 = (short)((int)num10 - (int)movesize);
				num14 = (short)(num14 - (int)movesize);
				if (num5 != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					num10 = (short)(num10 / 15 * 15);
					num11 = (short)(num11 / 15 * 15);
				}
				break;
			case 3:
				num11 = (short)((int)num11 + (int)movesize);
				num15 = (short)(num15 + (int)movesize);
				if (num5 != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					num10 = (short)(num10 / 15 * 15);
					num11 = (short)(((int)num11 + 15 - 1) / 15 * 15);
				}
				break;
			case 4:
				num10 = (short)((int)num10 + (int)movesize);
				num11 = (short)((int)num11 - (int)movesize);
				num14 = (short)(num14 + (int)movesize);
				num15 = (short)(num15 - (int)movesize);
				// Diagonal codes leave code as 0 or 2 so the facing stays horizontal. move keeps
				// the original diagonal for the hit checks and the table lookup.
				code = 0;
				if (num5 != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					num10 = (short)(((int)num10 + 15 - 1) / 15 * 15);
					num11 = (short)(num11 / 15 * 15);
				}
				break;
			case 5:
				num10 = (short)((int)num10 - (int)movesize);
				num11 = (short)((int)num11 - (int)movesize);
				num14 = (short)(num14 - (int)movesize);
				num15 = (short)(num15 - (int)movesize);
				code = 2;
				if (num5 != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					num10 = (short)(num10 / 15 * 15);
					num11 = (short)(num11 / 15 * 15);
				}
				break;
			case 6:
				num10 = (short)((int)num10 - (int)movesize);
				num11 = (short)((int)num11 + (int)movesize);
				num14 = (short)(num14 - (int)movesize);
				num15 = (short)(num15 + (int)movesize);
				code = 2;
				if (num5 != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					num10 = (short)(num10 / 15 * 15);
					num11 = (short)(((int)num11 + 15 - 1) / 15 * 15);
				}
				break;
			case 7:
				num10 = (short)((int)num10 + (int)movesize);
				num11 = (short)((int)num11 + (int)movesize);
				num14 = (short)(num14 + (int)movesize);
				num15 = (short)(num15 + (int)movesize);
				if (num5 != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					num10 = (short)(((int)num10 + 15 - 1) / 15 * 15);
					num11 = (short)(((int)num11 + 15 - 1) / 15 * 15);
				}
				code = 0;
				break;
			}
		}
		if (num < 2 && app.ply_spd_chg[num] != 0 && (int)speed % 15 != 0)
		{
			num10 = (short)(((int)num10 + 15 - 1) / 15 * 15);
			num11 = (short)(((int)num11 + 15 - 1) / 15 * 15);
		}
		if ((int)movesize != (int)speed && (int)movesize % 15 != 0)
		{
			movesize = (short)((int)movesize / 15 * 15);
		}
		num6 = 1;
		// When the target is off the 15 grid, num6 is 0 and no hit check is run (num8 = 0).
		if ((int)num10 % 15 != 0 || (int)num11 % 15 != 0)
		{
			num6 = 0;
		}
		if ((app.gchr_flg[num] & 128) == 0)
		{
			app.gchr_muki[num] = (sbyte)(code & 15);
		}
		if ((code & 16) == 0 && speed != 0)
		{
			if (num6 == 0)
			{
				num8 = 0;
			}
			else
			{
				num8 = this.mov_hit_chk(app, num, num10, num11, move, 0);
				// Fast movers (speed above 15) on certain attributes also test the probe point
				// from nuru_chk_tbl. If that point is blocked, it becomes 8192, which stops the
				// plain move.
				if ((int)speed > 15 && num18 > app.atrWlk[22] && num8 < app.atrWlk[1])
				{
					int num22 = (app.gchr_x[num] + nuru_chk_tbl[move][0][0]) / 15 * 15;
					int _num22_y = (app.gchr_y[num] + nuru_chk_tbl[move][0][1]) / 15 * 15;
					num8 = this.mov_hit_chk(app, num, (short)num22, (short)_num22_y, move, 0);
					if (num8 >= app.atrWlk[1])
					{
						num8 = 8192;
					}
				}
			}
			if (num8 >= app.atrWlk[1] || (num8 & 8192) != 0)
			{
				// ply_hit_mst absorbs exactly one blocked hit and skips the slide attempt for it.
				if (num == app.plyIdx && app.ply_hit_mst != 0)
				{
					app.ply_hit_mst = 0;
				}
				else if (boot_mode != 2 || num >= 2)
				{
					if (boot_mode == 0 || num != app.plyIdx)
					{
						// A nonzero result replaces the target with nuru_xw/nuru_yw. A result of 2
						// still ends as 8192, so the slide sets facing but does not move on its
						// own.
						if ((num4 = this.chr_nuru_move_chk(app, num, move, speed)) != 0)
						{
							if (num18 <= app.atrWlk[3] || num18 > app.atrWlk[5])
							{
								if ((app.scr_hensu[1434] & 12) != 0)
								{
									num14 = (short)this.ply_mov_add_get(app, (int)(app.nuru_xw - app.gchr_x[num]), speed);
									num15 = (short)this.ply_mov_add_get(app, (int)(app.nuru_yw - app.gchr_y[num]), speed);
								}
								num10 = app.nuru_xw;
								num11 = app.nuru_yw;
								if ((int)speed > 15 && num < 2 && num8 >= app.atrWlk[1])
								{
									// mode 2 makes gctrl_gchr_move_add resync the fixed-point
									// position on arrival.
									num16 = 2;
								}
								app.move_add_muki = (sbyte)app.nuru_vec;
								if ((app.gchr_flg[num] & 1160) == 0)
								{
									app.gchr_muki[num] = (sbyte)(app.nuru_vec & 3);
								}
								num8 = 3;
								if (num4 == 2)
								{
									num8 = 8192;
								}
							}
							else
							{
								num8 = 8192;
							}
						}
					}
				}
			}
			// Type 1 characters treat a target occupied by the 256 result, or by a type 2 or 9
			// character, as a wall.
			if (app.gchr_char_type[num] == 1 && app.gchr_move_type[num] != 14 && (num8 & 8192) == 0)
			{
				num2 = this.gctrl_chr_idx_search(app, num, num10, num11, 0);
				if (num2 == 256 || (num2 != -1 && (app.gchr_char_type[num2] == 2 || app.gchr_char_type[num2] == 9)))
				{
					num8 = app.atrWlk[1];
				}
			}
			if ((num8 & 8192) == 0 || flg == 2 || app.gchr_char_type[num] == 2 || app.gchr_char_type[num] == 9)
			{
				// Flag 262144 or flg 3 moves through walls.
				if (num8 < app.atrWlk[1] || (app.gchr_flg[num] & 262144) != 0 || flg == 3)
				{
					if (app.gchr_move_type[num] == 0 && app.plyIdx == num)
					{
						// Old and new positions are kept for the ply_trace call at the end of this
						// method.
						app.ply_old_x = app.gchr_x[num];
						app.ply_old_y = app.gchr_y[num];
						app.ply_now_x = num10;
						app.ply_now_y = num11;
						num17 = 1;
					}
					if (app.gchr_move_type[num] == 5)
					{
						// Runs against the current position, before the target is overwritten;
						// mov_flor_think then runs with the new target.
						this.mov_flor_hit_chk(app, num, app.gchr_x[num], app.gchr_y[num], 0);
					}
					app.gchr_old_move[num] = code;
					app.gchr_object_x[num] = num10;
					app.gchr_object_y[num] = num11;
					this.chr_height_set(app, num);
					// The first step is taken in this same call.
					this.gctrl_gchr_move_add(app, num, num16, -1);
					if (app.gchr_move_type[num] == 5)
					{
						this.mov_flor_think(app, num, num10, num11);
					}
				}
				else if (app.gchr_move_type[num] == 10)
				{
					sbyte num23 = (sbyte)((int)app.gchr_move_muki[num] + 2 & 3);
					short num24 = app.gchr_object_x[num];
					short num25 = app.gchr_object_y[num];
					// Walks back in 60-unit steps opposite the move direction ((muki+2)&3, so 1
					// becomes 3) while hit_chk stays below atrWlk[2].
					while (this.hit_chk(app, num24, num25, num23, 60) < app.atrWlk[2])
					{
						num24 = app.hitX;
						num25 = app.hitY;
					}
					app.gchr_object_x[num] = (app.gchr_x[num] = num24);
					app.gchr_object_y[num] = (app.gchr_y[num] = num25);
					app.genCnt = this.gctrl_chr_idx_search(app, num, num24, num25, 1);
				}
				else if (app.gchr_move_type[num] == 11)
				{
					app.gchr_move_muki[num] = (sbyte)((int)app.gchr_move_muki[num] + 2 & 3);
				}
				else if (app.gchr_move_type[num] == 12)
				{
					app.gchr_flg[num] |= 16;
					app.map_rewrite_flg = 1;
				}
				else if (app.gchr_move_type[num] == 13)
				{
					app.gchr_atr_type[num] = 2;
					app.gchr_move_type[num] = 1;
					app.gchr_hp[num] = 0;
					// Clears bits 128 and 33554432.
					app.gchr_flg[num] &= -33554561;
				}
				else
				{
					// The step counter saturates at 80.
					if (app.gchr_stp_cnt[num] < 80)
					{
						app.gchr_stp_cnt[num] += 1;
					}
					if (num == app.plyIdx)
					{
						app.movKey = 0;
						if (app.worpWalk != 0)
						{
							app.worpWalkOld = (app.worpWalk = 1);
							app.player_walk_end_flg |= 4;
						}
						else if ((app.scr_hensu[1434] & 16) == 0)
						{
							// The counter only advances on blocked frames, so the third blocked
							// attempt runs the jump check and resets it.
							if (app.ply_jmp_cnt > 1)
							{
								int num26 = (int)(app.gchr_muki[num] & 3);
								app.ply_jmp_cnt = 0;
								if (this.ply_jump_chk(app, num10, num11, (sbyte)num26) > 0)
								{
									app.gchr_muki[num] = (sbyte)num26;
									// Bit 16 of scr_hensu[1434] marks the jump and keeps this
									// branch from firing again.
									app.scr_hensu[1434] |= 16;
									app.gchr_flg[num] |= 64;
									if ((app.scr_hensu[1434] & 4) != 0)
									{
										app.gchr_muki[app.ply_act_num] = (app.gchr_move_muki[app.ply_act_num] = app.gchr_muki[num]);
									}
									app.ply_sub_jmp_vec = app.gchr_muki[num];
									this.ply_status_init(app);
									this.ply_act_init(app, app.plyIdx, 10);
								}
							}
							else
							{
								app.ply_jmp_cnt++;
							}
						}
					}
					else if ((app.gchr_flg[num] & 16777216) != 0)
					{
						if (app.gchr_move_type[num] != 9 && (app.gchr_flg[num] & 67108864) == 0)
						{
							app.gchr_out_cnt[num] = 16;
						}
						// Clears bits 64, 524288, 16777216 and 67108864.
						app.gchr_flg[num] &= -84410433;
						app.gchr_dam_acm[num] = 0;
						app.mst_mov_typ[num] = 0;
					}
				}
			}
			else if (app.gchr_hp[num] > 0)
			{
				if (app.gchr_stp_cnt[num] < 80)
				{
					app.gchr_stp_cnt[num] += 1;
				}
				if (num == app.plyIdx)
				{
					app.movKey = 0;
					// A hard block (8192) cancels an active warp walk.
					if ((num8 & 8192) != 0 && app.worpWalk > 0)
					{
						app.worpWalkOld = (app.worpWalk = 0);
					}
					int num27 = (num4 == 2) ? app.nuru_vec : ((int)app.gchr_move_muki[num]);
					num9 = this.talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], (sbyte)num27, 1);
					if (num9 != -1 && (app.gchr_flg[app.plyIdx] & 192) == 0)
					{
						if (app.gchr_char_type[num9] == 1 && app.gchr_hp[num9] > 0)
						{
							if (num == 0)
							{
								if ((app.scr_hensu[1434] & 12) != 0 || !this.char_atr_chk(app, num, num27, num9))
								{
									if (app.gchr_stp_cnt[num9] != 0 && app.gchr_out_cnt[num9] == 0 && app.gchr_move_type[num9] != 9)
									{
										// The bumped character turns 90 degrees at random: facing
										// 0 becomes 1 or 3.
										app.gchr_muki[num9] = (sbyte)((int)app.gchr_muki[app.plyIdx] + (((this.srnd(app) & 1) != 0) ? 1 : -1) & 3);
										app.gchr_flg[num9] |= 1024;
										app.gchr_stp_cnt[num9] = 0;
									}
								}
							}
						}
						else if (num == 0 && app.ply_efe_num < 0 && (app.scr_hensu[1434] & 12) == 0 && app.gchr_move_muki[num] < 4 && app.gchr_char_type[num9] == 4 && app.gchr_muki[num9] != 0)
						{
							if (app.pshChr == -1 || app.pshChr == num9)
							{
								// Pushing never moves faster than 15 per frame.
								if ((int)speed > 15)
								{
									speed = 15;
								}
								num10 = (short)this.muki_pos_get(app, 0, app.gchr_x[num9], code, speed);
								num11 = (short)this.muki_pos_get(app, 1, app.gchr_y[num9], code, speed);
								num8 = this.mov_hit_chk(app, num9, num10, num11, code, 0);
								if (num8 >= app.atrWlk[1] || (num8 & 8192) != 0 || !this.psh_chk(app, num9))
								{
									if (app.pshChr >= 0)
									{
										app.pshChr = (app.pshCnt = -1);
									}
								}
								else
								{
									short num28 = (short)this.muki_pos_get(app, 0, app.gchr_x[num9], code, 60);
									short num29 = (short)this.muki_pos_get(app, 1, app.gchr_y[num9], code, 60);
									short num30 = (short)this.muki_pos_get(app, 0, app.gchr_x[num], code, 60);
									short num31 = (short)this.muki_pos_get(app, 1, app.gchr_y[num], code, 60);
									short num32 = (short)this.muki_pos_get(app, 0, app.gchr_x[num], code, speed);
									short num33 = (short)this.muki_pos_get(app, 1, app.gchr_y[num], code, speed);
									// Even codes are horizontal, so every target's y is pinned to
									// the block's new y. Odd codes pin x.
									if ((code & 1) == 0)
									{
										short _num32 = num11;
										num33 = _num32;
										num29 = _num32;
										num31 = _num32;
									}
									else
									{
										short _num32 = num10;
										num32 = _num32;
										num28 = _num32;
										num30 = _num32;
									}
									this.ply_trace(app);
									if (app.pshChr == -1)
									{
										this.snd_req_sub(app, 30, 1);
									}
									app.player_walk_end_flg |= 2;
									app.gchr_old_move[num] = code;
									app.gchr_object_x[num] = num30;
									app.gchr_object_y[num] = num31;
									app.gchr_x[num] = num32;
									app.gchr_y[num] = num33;
									// 16.16 fixed point: whole units times 65536.
									app.ply_fmov_x[num] = num32 * 65536;
									app.ply_fmov_y[num] = num33 * 65536;
									app.gchr_think_cnt[num] = 1;
									app.gchr_spd[num] = (short)speed;
									app.pshChr = num9;
									app.gchr_old_move[app.pshChr] = code;
									app.gchr_x[app.pshChr] = num10;
									app.gchr_y[app.pshChr] = num11;
									app.gchr_object_x[app.pshChr] = num28;
									app.gchr_object_y[app.pshChr] = num29;
									app.gchr_think_cnt[app.pshChr] = 1;
									app.gchr_spd[app.pshChr] = (short)speed;
									this.chr_height_set(app, num);
									this.chr_height_set(app, app.pshChr);
									// pshCnt is only seeded on the first push frame: 60/speed, at
									// least 1. Speed 15 gives 4.
									if (app.pshCnt < 0)
									{
										if ((int)speed > 0)
										{
											app.pshCnt = 60 / (int)speed;
										}
										if (app.pshCnt < 1)
										{
											app.pshCnt = 1;
										}
									}
								}
							}
							else if (app.pshChr >= 0)
							{
								app.pshChr = (app.pshCnt = -1);
							}
						}
					}
				}
				else if ((app.gchr_flg[num] & 16777216) != 0)
				{
					if (app.gchr_move_type[num] != 9 && (app.gchr_flg[num] & 67108864) == 0)
					{
						app.gchr_out_cnt[num] = 16;
					}
					app.gchr_flg[num] &= -84410433;
					app.mst_mov_typ[num] = 0;
				}
				else if (app.gchr_move_type[num] >= 10 && app.gchr_move_type[num] <= 13)
				{
					app.worp_on_flg = 1;
					app.genCnt = this.gctrl_chr_idx_search(app, num, num10, num11, 1);
					if (app.genCnt != -1)
					{
						if (app.gchr_char_type[app.genCnt] == 4)
						{
							app.gchr_move_type[num] = 1;
							app.gchr_hp[num] = 0;
							app.gchr_flg[num] &= -33554561;
						}
						if (app.gchr_hp[app.genCnt] > 0)
						{
							app.scr_hensu[11] = (short)app.genCnt;
							this.Scr_event_go_chk(app, (short)num);
						}
					}
					if (app.gchr_move_type[num] == 13)
					{
						app.gchr_move_type[num] = 1;
						app.gchr_hp[num] = 0;
						app.gchr_flg[num] &= -33554561;
					}
				}
			}
		}
		if (num17 != 0)
		{
			this.ply_trace(app);
		}
		return num3;
	}
	/// <summary>
	/// Advances character num one frame toward gchr_object. Returns 255 while still moving and 2 on
	/// arrival. For the player, it returns 0 when a held-key carry-over is stopped by an event, a
	/// fall or an attribute.
	/// </summary>
	private int gctrl_gchr_move_add(gameSystem.GameLib app, int num, int mode, int eve)
	{
		int num2 = 2;
		if (eve == -1 && num == app.plyIdx)
		{
			this.player_old_mov = 2;
		}
		int num4 = 0;
		int num5 = 0;
		int num6 = (int)app.gchr_spd[num];
		if (eve == -1)
		{
			if (app.plyIdx == num)
			{
				app.old_speed = (short)num6;
			}
			if (app.ply_sub_num == num && !this.Scr_lock_chk(app) && app.move_chr_cnt == 0 && (app.scr_hensu[1434] & 3) == 0)
			{
				// -1 marks old_speed as unset, and speed 7 is used instead.
				if (app.old_speed != -1)
				{
					num6 = (int)app.old_speed;
				}
				else
				{
					num6 = 7;
				}
			}
			if (num < 2 && app.ply_spd_chg[num] != 0)
			{
				num6 = (int)app.ply_spd_chg[num];
			}
		}
		if (app.pshChr == num && app.gchr_think_cnt[num] != 0)
		{
			app.gchr_think_cnt[num] -= 1;
			// The pushed character waits out think_cnt frames without moving and reports itself as
			// still moving.
			return 255;
		}
		short num7 = (short)(app.gchr_object_x[num] - app.gchr_x[num]);
		short num8 = (short)(app.gchr_object_y[num] - app.gchr_y[num]);
		short num9 = num7;
		short num10 = num8;
		if ((int)num9 < 0)
		{
			num9 *= -1;
		}
		if ((int)num10 < 0)
		{
			num10 *= -1;
		}
		int num11 = 0;
		int num12 = 0;
		int num17 = 0;
		int num18 = 0;
		if (num == app.plyIdx && eve == -1)
		{
			int num15 = (int)app.gchr_object_x[num] * 65536;
			int num16 = (int)app.gchr_object_y[num] * 65536;
			num17 = app.ply_fmov_x[num];
			num18 = app.ply_fmov_y[num];
			int num19 = num11 = num15 - app.ply_fmov_x[num];
			int num20 = num12 = num16 - app.ply_fmov_y[num];
			int num21;
			if (app.ply_fmov_spd[num] != 0)
			{
				num21 = app.ply_fmov_spd[num];
			}
			else
			{
				num21 = num6 << 16;
			}
			if (app.chg_key_flg == 0L && ((app.ply_efe_num < 3 || app.ply_efe_num > 5) || app.ply_efe_cnt < 0) && (num11 != 0 && num12 != 0))
			{
				// long arithmetic, because speeds in 16.16 times 49152 overflow int. The floor of
				// 49152 is 0.75 unit per frame.
				long num22 = (long)num21;
				num22 *= 49152L;
				num22 /= gameSystem._KEY_DIR_4;
				num21 = (int)num22;
				if (num21 < 49152)
				{
					num21 = 49152;
				}
				app.ply_buf_chk = 0;
			}
			if (num11 > 0)
			{
				num4 = num21;
			}
			else if (num11 < 0)
			{
				num4 = num21 * -1;
			}
			if (num12 > 0)
			{
				num5 = num21;
			}
			else if (num12 < 0)
			{
				num5 = num21 * -1;
			}
			// The fixed-point position gets the full step, while the integer position below is
			// clamped to the target. The overshoot left in ply_fmov is what carries over into the
			// next cell.
			app.ply_fmov_x[num] += num4;
			app.ply_fmov_y[num] += num5;
			if (num19 < 0)
			{
				num19 *= -1;
			}
			if (num20 < 0)
			{
				num20 *= -1;
			}
			if (num19 > num21)
			{
				num19 = num21;
			}
			if (num20 > num21)
			{
				num20 = num21;
			}
			if (num11 < 0)
			{
				num19 *= -1;
			}
			if (num12 < 0)
			{
				num20 *= -1;
			}
			num17 += num19;
			num18 += num20;
			app.gchr_x[num] = (short)(num17 / 65536);
			app.gchr_y[num] = (short)(num18 / 65536);
			if (num17 != num15 || num18 != num16)
			{
				this.shared_data.sys_window_flg |= 16;
				num2 = 255;
				if (app.atrWlk[5] > 0)
				{
					int num23 = this.talk_chk(app, num, app.gchr_x[num], app.gchr_y[num], app.ply_fmov_muki[num], 3);
					if (num23 > app.atrWlk[3] && num23 <= app.atrWlk[5] && !this.spike_chk(app))
					{
						this.srip_spc_key_set(app);
					}
				}
			}
			else
			{
				if (mode == 2)
				{
					app.ply_fmov_x[num] = (int)app.gchr_x[num] * 65536;
					app.ply_fmov_y[num] = (int)app.gchr_y[num] * 65536;
				}
				if (app.chg_key_flg != 0L)
				{
					app.chg_key_flgw = -1L;
				}
			}
		}
		else
		{
			if ((int)num9 > num6)
			{
				num9 = (short)num6;
			}
			if ((int)num10 > num6)
			{
				num10 = (short)num6;
			}
			if ((int)num7 < 0)
			{
				num9 *= -1;
			}
			if ((int)num8 < 0)
			{
				num10 *= -1;
			}
			app.gchr_x[num] = (short)((int)app.gchr_x[num] + (int)num9);
			app.gchr_y[num] = (short)((int)app.gchr_y[num] + (int)num10);
			if ((int)app.gchr_x[num] != (int)app.gchr_object_x[num] || (int)app.gchr_y[num] != (int)app.gchr_object_y[num])
			{
				if (num == app.ply_sub_num && eve == -1)
				{
					app.old_speed = -1;
				}
				num2 = 255;
			}
			if (num < 2)
			{
				app.ply_fmov_x[num] = (int)app.gchr_x[num] * 65536;
				app.ply_fmov_y[num] = (int)app.gchr_y[num] * 65536;
			}
		}
		if (eve != -1)
		{
			return num2;
		}
		if (num2 == 2)
		{
			if (num == app.ply_sub_num && app.move_masu_flg == 2)
			{
				this.player_main_sub(app, app.ply_sub_num);
			}
			if (num == app.plyIdx)
			{
				app.player_walk_end_flg |= 4;
				if (app.scr_hensu[304] == 0 && !this.Scr_lock_chk(app) && app.scr_msg_wait == 0)
				{
					app.dmg_yuka_chk = 1;
				}
				// A difference here means the last step overshot the target.
				if (num17 != app.ply_fmov_x[num] || num18 != app.ply_fmov_y[num])
				{
					int key_move = -1; // キー入力方向
					if ((app.gchr_flg[num] & 1024) == 0)
					{
						if (app.sys_save[28] != 0 || (app.joy & 201L) != 0L)
						{
							key_move = this.key_vect_get(app.joy);
							if (app.ply_next_pos_x != -1 || app.ply_next_pos_y != -1)
							{
								this.ply_next_pos_init(app);
							}
						}
						else
						{
							key_move = this.key_vect_get(this.ply_next_pos_key_get(app));
						}
					}
					int num19 = key_move;
					// Continues only while the held key matches the current fixed-point direction.
					if (num19 == (int)app.ply_fmov_muki[num])
					{
						int num21 = app.ply_fmov_x[num];
						int num20 = num21;
						if (num4 != 0)
						{
							num20 += num4;
						}
						num20 /= 65536;
						num21 /= 65536;
						if (num11 > 0)
						{
							// Rounds to the next 15 grid point ahead: moving right, 37 becomes 45;
							// moving left, 37 becomes 30. num20/num22 look one extra step ahead
							// for the checks.
							num20 = (num20 + 14) / 15 * 15;
							num21 = (num21 + 14) / 15 * 15;
						}
						else if (num11 < 0)
						{
							num20 = num20 / 15 * 15;
							num21 = num21 / 15 * 15;
						}
						int num23 = app.ply_fmov_y[num];
						int num22 = num23;
						if (num5 != 0)
						{
							num22 += num5;
						}
						num22 /= 65536;
						num23 /= 65536;
						if (num12 > 0)
						{
							num22 = (num22 + 14) / 15 * 15;
							num23 = (num23 + 14) / 15 * 15;
						}
						else if (num12 < 0)
						{
							num22 = num22 / 15 * 15;
							num23 = num23 / 15 * 15;
						}
						bool flag = false;
						int num25 = this.talk_chk(app, num, (short)num20, (short)num22, (sbyte)num19, 0);
						if (num25 != -1)
						{
							if (app.gchr_move_type[num25] == 16)
							{
								flag = true;
							}
							else
							{
								flag = this.Scr_event_go_chk_sub(app, (short)num25, 1);
							}
						}
						if (!flag)
						{
							if (this.map_fal_chk(app, num) != 0)
							{
								flag = true;
							}
							else
							{
								num25 = this.talk_chk(app, num, (short)num20, (short)num22, (sbyte)num19, 99);
								if (num25 >= 0 && app.atrWlk[3] > 0 && num25 <= app.atrWlk[3])
								{
									flag = true;
								}
							}
						}
						if (!flag)
						{
							int num24 = this.mov_hit_chk(app, num, (short)num20, (short)num22, app.ply_fmov_muki[num], 0);
							if (num24 < app.atrWlk[1] && (num24 & 8192) == 0 && (this.Scr_lock_chk(app) || (app.ply_nor_skill_button == 0 && this.old_select_out_flg == 0 && (app.plyIdx != 1 || (app.joyTrg & 50331648L) == 0L))))
							{
								// Keeps the overshoot position and retargets the next grid point,
								// so the move continues without a stop frame.
								app.gchr_x[num] = (short)(app.ply_fmov_x[num] / 65536);
								app.gchr_y[num] = (short)(app.ply_fmov_y[num] / 65536);
								app.gchr_object_x[num] = (short)num21;
								app.gchr_object_y[num] = (short)num23;
								// Clears bit 4 set above, since the walk goes on.
								app.player_walk_end_flg &= -5;
								this.shared_data.sys_window_flg |= 16;
								num2 = 255;
								if (app.atrWlk[5] > 0)
								{
									num24 = this.talk_chk(app, num, (short)num20, (short)num22, app.ply_fmov_muki[num], 3);
									if (num24 > app.atrWlk[3] && num24 <= app.atrWlk[5] && !this.spike_chk(app))
									{
										this.srip_spc_key_set(app);
									}
								}
								this.boots_ctrl(app);
							}
						}
						else
						{
							num2 = 0;
						}
					}
				}
				if (num2 != 255)
				{
					// With no carry-over, any fractional residue is dropped.
					app.ply_fmov_x[num] = (int)app.gchr_x[num] * 65536;
					app.ply_fmov_y[num] = (int)app.gchr_y[num] * 65536;
					if (mode == 1)
					{
						if (app.atrWlk[5] > 0)
						{
							int num26 = this.talk_chk(app, num, app.gchr_x[num], app.gchr_y[num], app.ply_fmov_muki[num], 3);
							if (num26 > app.atrWlk[3] && num26 <= app.atrWlk[5] && !this.spike_chk(app))
							{
								this.srip_spc_key_set(app);
							}
						}
						this.boots_ctrl(app);
					}
				}
			}
			else if (app.gchr_char_type[num] == 4 && (app.gchr_flg[num] & 33554432) != 0)
			{
				int num24 = this.hit_chk(app, app.gchr_x[num], app.gchr_y[num], 0, 0);
				if (num24 >= app.atrWlk[5])
				{
					app.gchr_move_type[num] = 1;
					app.gchr_hp[num] = 0;
					app.gchr_flg[num] &= -33554561;
				}
			}
		}
		// Both bits 2 and 128 must be set.
		if (num2 == 255 && num == app.plyIdx && (app.scr_hensu[1434] & 130) == 130)
		{
			app.chr_ind_spd = (short)num6;
			app.chr_ind_muki = app.ply_fmov_muki[num];
		}
		if (app.gchr_move_type[num] == 0 && num == app.plyIdx)
		{
			this.ply_buf_update(app);
			app.ply_buf_chk = 0;
		}
		return num2;
	}
}
