public partial class gameSystem
{
	/// <summary>
	/// Per-direction probe table indexed by the move code, with rows 0 to 10. gctrl_gchr_move reads
	/// only the first two values of the first entry of a row. It adds them as x and y offsets to
	/// the character's current position for a second hit probe on fast moves.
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
	/// Builds a target one step from character num in direction code and runs the collision checks.
	/// If the way is clear it stores the target in gchr_object_x/y and starts the step through
	/// gctrl_gchr_move_add. If blocked it reacts by move type (back off, reverse, vanish, push an
	/// object, bump an NPC, fire an event). ret is never changed, so every path returns 0.
	/// </summary>
	private int gctrl_gchr_move(gameSystem.GameLib app, int num, sbyte code, short movesize, int flg, int speed, int chrSiz)
	{
		int tgt_chr;
		int ret;
		int nuru_ret;
		int snap_flg;
		int on_grid;
		int hit;
		int talk_chr;
		short tgt_x;
		short tgt_y;
		short add_x;
		short add_y;
		sbyte move = code;
		int add_mode = 0;
		if (num == 0)
		{
			this.move_time_cnter_w = this.move_time_cnter;
		}
		snap_flg = 0;
		// Either bit of mask 1032 in gchr_flg makes every direction case below snap the target
		// onto the 15-pixel grid.
		if ((app.gchr_flg[num] & 1032) != 0)
		{
			snap_flg = 1;
		}
		if (num < 2)
		{
			this.player_move_flg = 1;
		}
		int boot_mode = 0; // ブーツモード
		// For the two player slots, a lock wait of -1 is turned into 6 on each move call.
		if (num < 2 && app.chr_ptn_lock_wait[num] == -1)
		{
			app.chr_ptn_lock_wait[num] = 6;
		}
		int trace_flg = 0;
		ret = 0;
		// A negative code repeats the last committed move from gchr_old_move. A code of -2 also
		// zeroes size and speed, so the direction is refreshed but nothing advances.
		if (code < 0)
		{
			if (code == -2)
			{
				movesize = 0;
				speed = 0;
			}
			code = app.gchr_old_move[num];
			move = code;
		}
		app.gchr_spd[num] = (short)speed;
		app.gchr_move_muki[num] = (sbyte)(code & 15);
		tgt_x = app.gchr_x[num];
		tgt_y = app.gchr_y[num];
		// In touch-cell movement the step is forced to 30 and the start is snapped down to the 30
		// grid, so x 47 becomes 30.
		if (this.touch_mov_cel_chk(app, num, 0) != 0)
		{
			movesize = 30;
			tgt_x = (short)(tgt_x / 30 * 30);
			tgt_y = (short)(tgt_y / 30 * 30);
		}
		// Map attribute of the 60-pixel cell around the start point; the +30 rounds to the nearest
		// cell, so x 95 gives (125)/60 = cell 2. It is used later for the fast-move probe and the
		// slide rules.
		int map_atr = this.map_hit_get(app, num, (int)((tgt_x + 30) / 60), (int)((tgt_y + 30) / 60));
		app.now_worp_hit = 0;
		if (num == app.plyIdx && this.gctrl_ex_worp_hit_chk(app, num, tgt_x, tgt_y) == 0)
		{
			app.now_worp_hit = 1;
		}
		int num19 = 0;
		add_x = (add_y = (short)num19);
		// nuru_xw/nuru_yw start at -1 and are only filled when chr_nuru_move_chk runs.
		app.nuru_yw = (app.nuru_xw = -1);
		nuru_ret = 0;
		if (speed == 0 || movesize == 0)
		{
			movesize = 0;
			speed = 0;
		}
		else if (boot_mode == 0 && flg != 4 && (int)movesize == speed)
		{
			// When size equals speed, both round up to a multiple of 15, so 20 becomes 30.
			speed = (movesize = (short)(((int)movesize + 15 - 1) / 15 * 15));
		}
		// Outside grid mode, a speed that is not a multiple of 15 is split into equal sub-steps.
		// With speed 20, movesize becomes 30, the step count (30+19)/20 is 2, and speed becomes
		// 30/2 = 15. With speed 7, movesize is 15, the count is 3 and speed is 5.
		if (app.move_masu_flg == 0 && flg != 4 && this.touch_mov_cel_chk(app, num, 0) == 0)
		{
			if ((int)speed % 15 != 0)
			{
				movesize = (short)(((int)speed + 15 - 1) / 15 * 15);
				speed = (short)(((int)movesize + (int)speed - 1) / (int)speed);
				speed = (short)((int)movesize / (int)speed);
			}
			else
			{
				movesize = (short)speed;
			}
		}
		// Bit 16 in code skips all position building; the collision block below is skipped for it
		// as well.
		if ((code & 16) == 0)
		{
			if (num < 2)
			{
				app.ply_fmov_muki[num] = code;
				// The player's speed override applies only to ply_sub_num and only when
				// scr_hensu[1434] has both bits 2 and 128.
				if (num == app.ply_sub_num && app.ply_spd_chg[num] != 0 && (app.scr_hensu[1434] & 2) != 0 && (app.scr_hensu[1434] & 128) != 0)
				{
					movesize = app.ply_spd_chg[num];
					speed = app.ply_spd_chg[num];
				}
			}
			// +x for 0, -y for 1, -x for 2, +y for 3, and 4 to 7 are diagonals. Diagonals rewrite
			// code to their x component (0 or 2), which later becomes the facing and
			// gchr_old_move. Snapping rounds up on axes moving positive and down on axes moving
			// negative, so x 37 moving +x snaps to 45.
			switch (code)
			{
			case 0:
				tgt_x = (short)((int)tgt_x + (int)movesize);
				add_x = (short)(add_x + (int)movesize);
				if (snap_flg != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					tgt_x = (short)(((int)tgt_x + 15 - 1) / 15 * 15);
					tgt_y = (short)(tgt_y / 15 * 15);
				}
				break;
			case 1:
				tgt_y = (short)((int)tgt_y - (int)movesize);
				add_y = (short)(add_y - (int)movesize);
				if (snap_flg != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					tgt_x = (short)(tgt_x / 15 * 15);
					tgt_y = (short)(tgt_y / 15 * 15);
				}
				break;
			case 2:
				tgt_x = (short)((int)tgt_x - (int)movesize);
				add_x = (short)(add_x - (int)movesize);
				if (snap_flg != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					tgt_x = (short)(tgt_x / 15 * 15);
					tgt_y = (short)(tgt_y / 15 * 15);
				}
				break;
			case 3:
				tgt_y = (short)((int)tgt_y + (int)movesize);
				add_y = (short)(add_y + (int)movesize);
				if (snap_flg != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					tgt_x = (short)(tgt_x / 15 * 15);
					tgt_y = (short)(((int)tgt_y + 15 - 1) / 15 * 15);
				}
				break;
			case 4:
				tgt_x = (short)((int)tgt_x + (int)movesize);
				tgt_y = (short)((int)tgt_y - (int)movesize);
				add_x = (short)(add_x + (int)movesize);
				add_y = (short)(add_y - (int)movesize);
				code = 0;
				if (snap_flg != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					tgt_x = (short)(((int)tgt_x + 15 - 1) / 15 * 15);
					tgt_y = (short)(tgt_y / 15 * 15);
				}
				break;
			case 5:
				tgt_x = (short)((int)tgt_x - (int)movesize);
				tgt_y = (short)((int)tgt_y - (int)movesize);
				add_x = (short)(add_x - (int)movesize);
				add_y = (short)(add_y - (int)movesize);
				code = 2;
				if (snap_flg != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					tgt_x = (short)(tgt_x / 15 * 15);
					tgt_y = (short)(tgt_y / 15 * 15);
				}
				break;
			case 6:
				tgt_x = (short)((int)tgt_x - (int)movesize);
				tgt_y = (short)((int)tgt_y + (int)movesize);
				add_x = (short)(add_x - (int)movesize);
				add_y = (short)(add_y + (int)movesize);
				code = 2;
				if (snap_flg != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					tgt_x = (short)(tgt_x / 15 * 15);
					tgt_y = (short)(((int)tgt_y + 15 - 1) / 15 * 15);
				}
				break;
			case 7:
				tgt_x = (short)((int)tgt_x + (int)movesize);
				tgt_y = (short)((int)tgt_y + (int)movesize);
				add_x = (short)(add_x + (int)movesize);
				add_y = (short)(add_y + (int)movesize);
				if (snap_flg != 0 || (app.move_masu_flg == 2 && num < 2) || (boot_mode != 0 && num == app.plyIdx))
				{
					tgt_x = (short)(((int)tgt_x + 15 - 1) / 15 * 15);
					tgt_y = (short)(((int)tgt_y + 15 - 1) / 15 * 15);
				}
				code = 0;
				break;
			}
		}
		// While a player speed override with a speed that is not a multiple of 15 is active, the
		// target is rounded up onto the grid on both axes.
		if (num < 2 && app.ply_spd_chg[num] != 0 && (int)speed % 15 != 0)
		{
			tgt_x = (short)(((int)tgt_x + 15 - 1) / 15 * 15);
			tgt_y = (short)(((int)tgt_y + 15 - 1) / 15 * 15);
		}
		if ((int)movesize != (int)speed && (int)movesize % 15 != 0)
		{
			movesize = (short)((int)movesize / 15 * 15);
		}
		on_grid = 1;
		// When the target is off the 15 grid, on_grid is 0 and no hit check is run (hit = 0).
		if ((int)tgt_x % 15 != 0 || (int)tgt_y % 15 != 0)
		{
			on_grid = 0;
		}
		// Facing follows the move unless flag bit 128 is set; for diagonals it takes the x
		// component chosen above.
		if ((app.gchr_flg[num] & 128) == 0)
		{
			app.gchr_muki[num] = (sbyte)(code & 15);
		}
		if ((code & 16) == 0 && speed != 0)
		{
			if (on_grid == 0)
			{
				hit = 0;
			}
			else
			{
				// Results at or above atrWlk[1] count as blocking, and results with bit 8192 set
				// count as a hard block everywhere below.
				hit = this.mov_hit_chk(app, num, tgt_x, tgt_y, move, 0);
				// A fast move (speed over 15) from a cell above atrWlk[22] gets a second probe at
				// the table offset, snapped down to the 15 grid. A block found there is turned
				// into 8192, so the move is refused outright rather than slid.
				if ((int)speed > 15 && map_atr > app.atrWlk[22] && hit < app.atrWlk[1])
				{
					int prb_x = (app.gchr_x[num] + nuru_chk_tbl[move][0][0]) / 15 * 15;
					int prb_y = (app.gchr_y[num] + nuru_chk_tbl[move][0][1]) / 15 * 15;
					hit = this.mov_hit_chk(app, num, (short)prb_x, (short)prb_y, move, 0);
					if (hit >= app.atrWlk[1])
					{
						hit = 8192;
					}
				}
			}
			if (hit >= app.atrWlk[1] || (hit & 8192) != 0)
			{
				// A pending ply_hit_mst on the player is used up by this one blocked move instead
				// of trying a slide.
				if (num == app.plyIdx && app.ply_hit_mst != 0)
				{
					app.ply_hit_mst = 0;
				}
				else if (boot_mode != 2 || num >= 2)
				{
					if (boot_mode == 0 || num != app.plyIdx)
					{
						// chr_nuru_move_chk proposes an alternate target in nuru_xw/nuru_yw with
						// direction nuru_vec. It is taken only when the start cell attribute is at
						// or below atrWlk[3] or above atrWlk[5]; otherwise the move becomes a hard
						// block.
						if ((nuru_ret = this.chr_nuru_move_chk(app, num, move, speed)) != 0)
						{
							if (map_atr <= app.atrWlk[3] || map_atr > app.atrWlk[5])
							{
								if ((app.scr_hensu[1434] & 12) != 0)
								{
									add_x = (short)this.ply_mov_add_get(app, (int)(app.nuru_xw - app.gchr_x[num]), speed);
									add_y = (short)this.ply_mov_add_get(app, (int)(app.nuru_yw - app.gchr_y[num]), speed);
								}
								tgt_x = app.nuru_xw;
								tgt_y = app.nuru_yw;
								// add_mode 2 makes gctrl_gchr_move_add resync the fixed-point
								// position to whole pixels when this step ends.
								if ((int)speed > 15 && num < 2 && hit >= app.atrWlk[1])
								{
									add_mode = 2;
								}
								app.move_add_muki = (sbyte)app.nuru_vec;
								if ((app.gchr_flg[num] & 1160) == 0)
								{
									app.gchr_muki[num] = (sbyte)(app.nuru_vec & 3);
								}
								// A taken slide is marked passable with 3, but a return of 2 keeps
								// it a hard block even though the target was replaced.
								hit = 3;
								if (nuru_ret == 2)
								{
									hit = 8192;
								}
							}
							else
							{
								hit = 8192;
							}
						}
					}
				}
			}
			// A type-1 mover (other than move type 14) is blocked by a cell that the search
			// reports as 256 or that holds a type 2 or 9 character.
			if (app.gchr_char_type[num] == 1 && app.gchr_move_type[num] != 14 && (hit & 8192) == 0)
			{
				tgt_chr = this.gctrl_chr_idx_search(app, num, tgt_x, tgt_y, 0);
				if (tgt_chr == 256 || (tgt_chr != -1 && (app.gchr_char_type[tgt_chr] == 2 || app.gchr_char_type[tgt_chr] == 9)))
				{
					hit = app.atrWlk[1];
				}
			}
			// Hard blocks still enter here when flg is 2 or the mover is type 2 or 9. Inside, a
			// passable hit, flag bit 262144 or flg 3 commits the move.
			if ((hit & 8192) == 0 || flg == 2 || app.gchr_char_type[num] == 2 || app.gchr_char_type[num] == 9)
			{
				if (hit < app.atrWlk[1] || (app.gchr_flg[num] & 262144) != 0 || flg == 3)
				{
					// The player's old and new positions are saved and ply_trace runs at the end
					// of the method, once the target is committed.
					if (app.gchr_move_type[num] == 0 && app.plyIdx == num)
					{
						app.ply_old_x = app.gchr_x[num];
						app.ply_old_y = app.gchr_y[num];
						app.ply_now_x = tgt_x;
						app.ply_now_y = tgt_y;
						trace_flg = 1;
					}
					if (app.gchr_move_type[num] == 5)
					{
						this.mov_flor_hit_chk(app, num, app.gchr_x[num], app.gchr_y[num], 0);
					}
					// Commit order matters: target, then height, then the first frame of motion
					// from gctrl_gchr_move_add with eve -1, which reads gchr_spd set above.
					app.gchr_old_move[num] = code;
					app.gchr_object_x[num] = tgt_x;
					app.gchr_object_y[num] = tgt_y;
					this.chr_height_set(app, num);
					this.gctrl_gchr_move_add(app, num, add_mode, -1);
					if (app.gchr_move_type[num] == 5)
					{
						this.mov_flor_think(app, num, tgt_x, tgt_y);
					}
				}
				else if (app.gchr_move_type[num] == 10)
				{
					// Move type 10 backs off in 60-pixel steps opposite to its move direction
					// ((muki+2)&3, so 1 becomes 3). It takes app.hitX/hitY as each next point
					// while hit_chk stays below atrWlk[2], then places both position and target
					// there.
					sbyte back_muki = (sbyte)((int)app.gchr_move_muki[num] + 2 & 3);
					short back_x = app.gchr_object_x[num];
					short back_y = app.gchr_object_y[num];
					while (this.hit_chk(app, back_x, back_y, back_muki, 60) < app.atrWlk[2])
					{
						back_x = app.hitX;
						back_y = app.hitY;
					}
					app.gchr_object_x[num] = (app.gchr_x[num] = back_x);
					app.gchr_object_y[num] = (app.gchr_y[num] = back_y);
					app.genCnt = this.gctrl_chr_idx_search(app, num, back_x, back_y, 1);
				}
				else if (app.gchr_move_type[num] == 11)
				{
					app.gchr_move_muki[num] = (sbyte)((int)app.gchr_move_muki[num] + 2 & 3);
				}
				else if (app.gchr_move_type[num] == 12)
				{
					// Move type 12 sets flag bit 16 and requests a map redraw.
					app.gchr_flg[num] |= 16;
					app.map_rewrite_flg = 1;
				}
				else if (app.gchr_move_type[num] == 13)
				{
					// Move type 13 ends with hp 0 and move type 1, and the mask clears its flag
					// bits.
					app.gchr_atr_type[num] = 2;
					app.gchr_move_type[num] = 1;
					app.gchr_hp[num] = 0;
					app.gchr_flg[num] &= -33554561;
				}
				else
				{
					// The blocked-step counter saturates at 80.
					if (app.gchr_stp_cnt[num] < 80)
					{
						app.gchr_stp_cnt[num] += 1;
					}
					if (num == app.plyIdx)
					{
						// A blocked player has movKey cleared. The jump branch counts consecutive
						// blocked calls: counts 0 and 1 just increment, and the third call tries
						// ply_jump_chk in the facing direction. The count is reset before the
						// attempt, whether or not the jump starts.
						app.movKey = 0;
						if (app.worpWalk != 0)
						{
							app.worpWalkOld = (app.worpWalk = 1);
							app.player_walk_end_flg |= 4;
						}
						else if ((app.scr_hensu[1434] & 16) == 0)
						{
							if (app.ply_jmp_cnt > 1)
							{
								int jmp_muki = (int)(app.gchr_muki[num] & 3);
								app.ply_jmp_cnt = 0;
								if (this.ply_jump_chk(app, tgt_x, tgt_y, (sbyte)jmp_muki) > 0)
								{
									app.gchr_muki[num] = (sbyte)jmp_muki;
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
						// The out counter is set to 16 unless move type is 9 or bit 67108864 is
						// set; the mask then clears several flag bits, including 16777216 itself.
						if (app.gchr_move_type[num] != 9 && (app.gchr_flg[num] & 67108864) == 0)
						{
							app.gchr_out_cnt[num] = 16;
						}
						app.gchr_flg[num] &= -84410433;
						app.gchr_dam_acm[num] = 0;
						app.mst_mov_typ[num] = 0;
					}
				}
			}
			else if (app.gchr_hp[num] > 0)
			{
				// Hard-blocked path for living characters; the dead skip it entirely.
				if (app.gchr_stp_cnt[num] < 80)
				{
					app.gchr_stp_cnt[num] += 1;
				}
				if (num == app.plyIdx)
				{
					app.movKey = 0;
					if ((hit & 8192) != 0 && app.worpWalk > 0)
					{
						app.worpWalkOld = (app.worpWalk = 0);
					}
					// When a slide was found but refused (nuru_ret 2), the talk check looks along
					// nuru_vec instead of the move direction.
					int chk_muki = (nuru_ret == 2) ? app.nuru_vec : ((int)app.gchr_move_muki[num]);
					talk_chr = this.talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], (sbyte)chk_muki, 1);
					if (talk_chr != -1 && (app.gchr_flg[app.plyIdx] & 192) == 0)
					{
						if (app.gchr_char_type[talk_chr] == 1 && app.gchr_hp[talk_chr] > 0)
						{
							if (num == 0)
							{
								if ((app.scr_hensu[1434] & 12) != 0 || !this.char_atr_chk(app, num, chk_muki, talk_chr))
								{
									if (app.gchr_stp_cnt[talk_chr] != 0 && app.gchr_out_cnt[talk_chr] == 0 && app.gchr_move_type[talk_chr] != 9)
									{
										// A bumped, idle NPC turns sideways to the player at
										// random: player facing 0 gives 1 or 3.
										app.gchr_muki[talk_chr] = (sbyte)((int)app.gchr_muki[app.plyIdx] + (((this.srnd(app) & 1) != 0) ? 1 : -1) & 3);
										app.gchr_flg[talk_chr] |= 1024;
										app.gchr_stp_cnt[talk_chr] = 0;
									}
								}
							}
						}
						else if (num == 0 && app.ply_efe_num < 0 && (app.scr_hensu[1434] & 12) == 0 && app.gchr_move_muki[num] < 4 && app.gchr_char_type[talk_chr] == 4 && app.gchr_muki[talk_chr] != 0)
						{
							// Only player 0, on a cardinal move, can push a type-4 object with
							// nonzero muki. pshChr tracks one pushed object at a time, so a
							// different object is ignored while one is held, and push speed is
							// capped at 15.
							if (app.pshChr == -1 || app.pshChr == talk_chr)
							{
								if ((int)speed > 15)
								{
									speed = 15;
								}
								tgt_x = (short)this.muki_pos_get(app, 0, app.gchr_x[talk_chr], code, speed);
								tgt_y = (short)this.muki_pos_get(app, 1, app.gchr_y[talk_chr], code, speed);
								hit = this.mov_hit_chk(app, talk_chr, tgt_x, tgt_y, code, 0);
								// A failed push drops any held object and its counter.
								if (hit >= app.atrWlk[1] || (hit & 8192) != 0 || !this.psh_chk(app, talk_chr))
								{
									if (app.pshChr >= 0)
									{
										app.pshChr = (app.pshCnt = -1);
									}
								}
								else
								{
									// Both the object's and the player's targets are set 60 pixels
									// ahead, while the player's current position advances by only
									// one speed step.
									short psh_obj_x = (short)this.muki_pos_get(app, 0, app.gchr_x[talk_chr], code, 60);
									short psh_obj_y = (short)this.muki_pos_get(app, 1, app.gchr_y[talk_chr], code, 60);
									short ply_obj_x = (short)this.muki_pos_get(app, 0, app.gchr_x[num], code, 60);
									short ply_obj_y = (short)this.muki_pos_get(app, 1, app.gchr_y[num], code, 60);
									short ply_pos_x = (short)this.muki_pos_get(app, 0, app.gchr_x[num], code, speed);
									short ply_pos_y = (short)this.muki_pos_get(app, 1, app.gchr_y[num], code, speed);
									// Even codes move along x, so the y coordinate of player and
									// object is pinned to the object's new y; odd codes pin x
									// instead, keeping both aligned on the push axis.
									if ((code & 1) == 0)
									{
										short pin_pos = tgt_y;
										ply_pos_y = pin_pos;
										psh_obj_y = pin_pos;
										ply_obj_y = pin_pos;
									}
									else
									{
										short pin_pos = tgt_x;
										ply_pos_x = pin_pos;
										psh_obj_x = pin_pos;
										ply_obj_x = pin_pos;
									}
									this.ply_trace(app);
									if (app.pshChr == -1)
									{
										// The push sound plays only when a push starts, not on
										// each continued frame.
										this.snd_req_sub(app, 30, 1);
									}
									app.player_walk_end_flg |= 2;
									app.gchr_old_move[num] = code;
									app.gchr_object_x[num] = ply_obj_x;
									app.gchr_object_y[num] = ply_obj_y;
									app.gchr_x[num] = ply_pos_x;
									app.gchr_y[num] = ply_pos_y;
									// Position is also stored in 16.16 fixed point so the player's
									// fixed-point stepping in gctrl_gchr_move_add starts from the
									// new pixel.
									app.ply_fmov_x[num] = ply_pos_x * 65536;
									app.ply_fmov_y[num] = ply_pos_y * 65536;
									// For the pushed object, gctrl_gchr_move_add uses up this
									// count by returning 255 once without moving it.
									app.gchr_think_cnt[num] = 1;
									app.gchr_spd[num] = (short)speed;
									app.pshChr = talk_chr;
									app.gchr_old_move[app.pshChr] = code;
									app.gchr_x[app.pshChr] = tgt_x;
									app.gchr_y[app.pshChr] = tgt_y;
									app.gchr_object_x[app.pshChr] = psh_obj_x;
									app.gchr_object_y[app.pshChr] = psh_obj_y;
									app.gchr_think_cnt[app.pshChr] = 1;
									app.gchr_spd[app.pshChr] = (short)speed;
									this.chr_height_set(app, num);
									this.chr_height_set(app, app.pshChr);
									// A new push sets pshCnt to 60/speed, clamped to at least 1:
									// speed 15 gives 4, and speed 0 leaves -1, which is then
									// clamped to 1.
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
					// Same flag handling as the passable branch, except gchr_dam_acm is left as
					// is.
					if (app.gchr_move_type[num] != 9 && (app.gchr_flg[num] & 67108864) == 0)
					{
						app.gchr_out_cnt[num] = 16;
					}
					app.gchr_flg[num] &= -84410433;
					app.mst_mov_typ[num] = 0;
				}
				else if (app.gchr_move_type[num] >= 10 && app.gchr_move_type[num] <= 13)
				{
					// Move types 10 to 13 that hit something look up the character at the target.
					// A type-4 one there kills the mover, and a living one is stored in
					// scr_hensu[11] before the event check runs.
					app.worp_on_flg = 1;
					app.genCnt = this.gctrl_chr_idx_search(app, num, tgt_x, tgt_y, 1);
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
		if (trace_flg != 0)
		{
			this.ply_trace(app);
		}
		return ret;
	}
	/// <summary>
	/// Advances character num one frame toward gchr_object_x/y. It returns 255 while still moving
	/// and 2 on arrival; on the player's arrival the step may be extended (255) or stopped with 0.
	/// eve -1 marks the normal walking call; any other value returns right after the position
	/// update.
	/// </summary>
	private int gctrl_gchr_move_add(gameSystem.GameLib app, int num, int mode, int eve)
	{
		int ret = 2;
		if (eve == -1 && num == app.plyIdx)
		{
			this.player_old_mov = 2;
		}
		int fadd_x = 0;
		int fadd_y = 0;
		int spd = (int)app.gchr_spd[num];
		if (eve == -1)
		{
			if (app.plyIdx == num)
			{
				app.old_speed = (short)spd;
			}
			// The sub-player's speed falls back to old_speed, or 7 when that is -1, but only with
			// no script lock, no moving characters and bits 1 and 2 of scr_hensu[1434] clear.
			// ply_spd_chg below still overrides it.
			if (app.ply_sub_num == num && !this.Scr_lock_chk(app) && app.move_chr_cnt == 0 && (app.scr_hensu[1434] & 3) == 0)
			{
				if (app.old_speed != -1)
				{
					spd = (int)app.old_speed;
				}
				else
				{
					spd = 7;
				}
			}
			if (num < 2 && app.ply_spd_chg[num] != 0)
			{
				spd = (int)app.ply_spd_chg[num];
			}
		}
		// The pushed object waits out its think count here instead of moving.
		if (app.pshChr == num && app.gchr_think_cnt[num] != 0)
		{
			app.gchr_think_cnt[num] -= 1;
			return 255;
		}
		short dx = (short)(app.gchr_object_x[num] - app.gchr_x[num]);
		short dy = (short)(app.gchr_object_y[num] - app.gchr_y[num]);
		short step_x = dx;
		short step_y = dy;
		if ((int)step_x < 0)
		{
			step_x *= -1;
		}
		if ((int)step_y < 0)
		{
			step_y *= -1;
		}
		int fdx = 0;
		int fdy = 0;
		int fpos_x = 0;
		int fpos_y = 0;
		// The player steps in 16.16 fixed point: a target pixel times 65536 is compared with
		// ply_fmov_x/y.
		if (num == app.plyIdx && eve == -1)
		{
			int fobj_x = (int)app.gchr_object_x[num] * 65536;
			int fobj_y = (int)app.gchr_object_y[num] * 65536;
			fpos_x = app.ply_fmov_x[num];
			fpos_y = app.ply_fmov_y[num];
			int fstep_x = fdx = fobj_x - app.ply_fmov_x[num];
			int fstep_y = fdy = fobj_y - app.ply_fmov_y[num];
			int fspd;
			if (app.ply_fmov_spd[num] != 0)
			{
				fspd = app.ply_fmov_spd[num];
			}
			else
			{
				fspd = spd << 16;
			}
			// When both axes still have distance and no key change or effect 3 to 5 is running,
			// speed is scaled by 49152/_KEY_DIR_4 with a floor of 49152, which is 0.75 pixel.
			if (app.chg_key_flg == 0L && ((app.ply_efe_num < 3 || app.ply_efe_num > 5) || app.ply_efe_cnt < 0) && (fdx != 0 && fdy != 0))
			{
				long lspd = (long)fspd;
				lspd *= 49152L;
				lspd /= gameSystem._KEY_DIR_4;
				fspd = (int)lspd;
				if (fspd < 49152)
				{
					fspd = 49152;
				}
				app.ply_buf_chk = 0;
			}
			// ply_fmov gets the full speed even past the target, while fpos moves by the clamped
			// step. With 10 pixels left at speed 15, ply_fmov overshoots by 5 and fpos lands on
			// the target; that difference drives the continuation check after arrival.
			if (fdx > 0)
			{
				fadd_x = fspd;
			}
			else if (fdx < 0)
			{
				fadd_x = fspd * -1;
			}
			if (fdy > 0)
			{
				fadd_y = fspd;
			}
			else if (fdy < 0)
			{
				fadd_y = fspd * -1;
			}
			app.ply_fmov_x[num] += fadd_x;
			app.ply_fmov_y[num] += fadd_y;
			if (fstep_x < 0)
			{
				fstep_x *= -1;
			}
			if (fstep_y < 0)
			{
				fstep_y *= -1;
			}
			if (fstep_x > fspd)
			{
				fstep_x = fspd;
			}
			if (fstep_y > fspd)
			{
				fstep_y = fspd;
			}
			if (fdx < 0)
			{
				fstep_x *= -1;
			}
			if (fdy < 0)
			{
				fstep_y *= -1;
			}
			fpos_x += fstep_x;
			fpos_y += fstep_y;
			app.gchr_x[num] = (short)(fpos_x / 65536);
			app.gchr_y[num] = (short)(fpos_y / 65536);
			// Still short of the target: 255 is returned, and srip_spc_key_set runs when the tile
			// attribute is above atrWlk[3], at most atrWlk[5] and spike_chk is false.
			if (fpos_x != fobj_x || fpos_y != fobj_y)
			{
				this.shared_data.sys_window_flg |= 16;
				ret = 255;
				if (app.atrWlk[5] > 0)
				{
					int atr = this.talk_chk(app, num, app.gchr_x[num], app.gchr_y[num], app.ply_fmov_muki[num], 3);
					if (atr > app.atrWlk[3] && atr <= app.atrWlk[5] && !this.spike_chk(app))
					{
						this.srip_spc_key_set(app);
					}
				}
			}
			else
			{
				// mode 2 from a taken slide snaps the fixed-point position back to the pixel
				// position on arrival.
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
			// Non-player path: each axis is clamped to spd on its own, so dx -40 at spd 15 moves
			// -15, and a short axis finishes before a long one.
			if ((int)step_x > spd)
			{
				step_x = (short)spd;
			}
			if ((int)step_y > spd)
			{
				step_y = (short)spd;
			}
			if ((int)dx < 0)
			{
				step_x *= -1;
			}
			if ((int)dy < 0)
			{
				step_y *= -1;
			}
			app.gchr_x[num] = (short)((int)app.gchr_x[num] + (int)step_x);
			app.gchr_y[num] = (short)((int)app.gchr_y[num] + (int)step_y);
			if ((int)app.gchr_x[num] != (int)app.gchr_object_x[num] || (int)app.gchr_y[num] != (int)app.gchr_object_y[num])
			{
				// A sub-player still under way clears old_speed, so the next normal call uses 7.
				if (num == app.ply_sub_num && eve == -1)
				{
					app.old_speed = -1;
				}
				ret = 255;
			}
			if (num < 2)
			{
				app.ply_fmov_x[num] = (int)app.gchr_x[num] * 65536;
				app.ply_fmov_y[num] = (int)app.gchr_y[num] * 65536;
			}
		}
		// Event-driven calls skip the arrival handling.
		if (eve != -1)
		{
			return ret;
		}
		if (ret == 2)
		{
			// In grid mode the sub-player runs player_main_sub on each arrival.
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
				// The player's step can continue only if ply_fmov overshot the target. The held
				// direction must match ply_fmov_muki; flag bit 1024 leaves key_move at -1. Input
				// comes from joy when sys_save[28] is set or joy has mask 201, which also clears
				// any queued next position.
				if (fpos_x != app.ply_fmov_x[num] || fpos_y != app.ply_fmov_y[num])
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
					int key_muki = key_move;
					if (key_muki == (int)app.ply_fmov_muki[num])
					{
						int nxt_x = app.ply_fmov_x[num];
						int chk_x = nxt_x;
						if (fadd_x != 0)
						{
							chk_x += fadd_x;
						}
						chk_x /= 65536;
						nxt_x /= 65536;
						if (fdx > 0)
						{
							// Rounds to the next 15 grid point ahead: moving right, 37 becomes 45;
							// moving left, 37 becomes 30. chk_x/chk_y look one extra step ahead
							// for the checks.
							chk_x = (chk_x + 14) / 15 * 15;
							nxt_x = (nxt_x + 14) / 15 * 15;
						}
						else if (fdx < 0)
						{
							chk_x = chk_x / 15 * 15;
							nxt_x = nxt_x / 15 * 15;
						}
						int nxt_y = app.ply_fmov_y[num];
						int chk_y = nxt_y;
						if (fadd_y != 0)
						{
							chk_y += fadd_y;
						}
						chk_y /= 65536;
						nxt_y /= 65536;
						if (fdy > 0)
						{
							chk_y = (chk_y + 14) / 15 * 15;
							nxt_y = (nxt_y + 14) / 15 * 15;
						}
						else if (fdy < 0)
						{
							chk_y = chk_y / 15 * 15;
							nxt_y = nxt_y / 15 * 15;
						}
						// The step is refused by a move-type-16 character ahead, by a true
						// Scr_event_go_chk_sub, by map_fal_chk, or by an attribute at or below a
						// positive atrWlk[3].
						bool stop_flg = false;
						int talk_ret = this.talk_chk(app, num, (short)chk_x, (short)chk_y, (sbyte)key_muki, 0);
						if (talk_ret != -1)
						{
							if (app.gchr_move_type[talk_ret] == 16)
							{
								stop_flg = true;
							}
							else
							{
								stop_flg = this.Scr_event_go_chk_sub(app, (short)talk_ret, 1);
							}
						}
						if (!stop_flg)
						{
							if (this.map_fal_chk(app, num) != 0)
							{
								stop_flg = true;
							}
							else
							{
								talk_ret = this.talk_chk(app, num, (short)chk_x, (short)chk_y, (sbyte)key_muki, 99);
								if (talk_ret >= 0 && app.atrWlk[3] > 0 && talk_ret <= app.atrWlk[3])
								{
									stop_flg = true;
								}
							}
						}
						if (!stop_flg)
						{
							// A passable cell continues the walk without stopping when the script
							// is locked or no skill or select input is pending. Position jumps to
							// the overshot ply_fmov, the target becomes the next grid point, and
							// bit 4 of player_walk_end_flg is cleared again.
							int hit = this.mov_hit_chk(app, num, (short)chk_x, (short)chk_y, app.ply_fmov_muki[num], 0);
							if (hit < app.atrWlk[1] && (hit & 8192) == 0 && (this.Scr_lock_chk(app) || (app.ply_nor_skill_button == 0 && this.old_select_out_flg == 0 && (app.plyIdx != 1 || (app.joyTrg & 50331648L) == 0L))))
							{
								app.gchr_x[num] = (short)(app.ply_fmov_x[num] / 65536);
								app.gchr_y[num] = (short)(app.ply_fmov_y[num] / 65536);
								app.gchr_object_x[num] = (short)nxt_x;
								app.gchr_object_y[num] = (short)nxt_y;
								app.player_walk_end_flg &= -5;
								this.shared_data.sys_window_flg |= 16;
								ret = 255;
								if (app.atrWlk[5] > 0)
								{
									hit = this.talk_chk(app, num, (short)chk_x, (short)chk_y, app.ply_fmov_muki[num], 3);
									if (hit > app.atrWlk[3] && hit <= app.atrWlk[5] && !this.spike_chk(app))
									{
										this.srip_spc_key_set(app);
									}
								}
								this.boots_ctrl(app);
							}
						}
						else
						{
							// A refused step returns 0, not 2.
							ret = 0;
						}
					}
				}
				// Without a continuation the fixed-point position is resynced to pixels; only mode
				// 1 then runs the tile check and boots_ctrl.
				if (ret != 255)
				{
					app.ply_fmov_x[num] = (int)app.gchr_x[num] * 65536;
					app.ply_fmov_y[num] = (int)app.gchr_y[num] * 65536;
					if (mode == 1)
					{
						if (app.atrWlk[5] > 0)
						{
							int end_atr = this.talk_chk(app, num, app.gchr_x[num], app.gchr_y[num], app.ply_fmov_muki[num], 3);
							if (end_atr > app.atrWlk[3] && end_atr <= app.atrWlk[5] && !this.spike_chk(app))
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
				// A type-4 character with flag bit 33554432 that arrives where hit_chk gives
				// atrWlk[5] or more is killed.
				int pos_hit = this.hit_chk(app, app.gchr_x[num], app.gchr_y[num], 0, 0);
				if (pos_hit >= app.atrWlk[5])
				{
					app.gchr_move_type[num] = 1;
					app.gchr_hp[num] = 0;
					app.gchr_flg[num] &= -33554561;
				}
			}
		}
		// When both bits 2 and 128 (mask 130) are set, the speed and direction of a moving player
		// are recorded.
		if (ret == 255 && num == app.plyIdx && (app.scr_hensu[1434] & 130) == 130)
		{
			app.chr_ind_spd = (short)spd;
			app.chr_ind_muki = app.ply_fmov_muki[num];
		}
		if (app.gchr_move_type[num] == 0 && num == app.plyIdx)
		{
			this.ply_buf_update(app);
			app.ply_buf_chk = 0;
		}
		return ret;
	}
}
