public partial class gameSystem
{
	private sbyte[] ply_act_kyori_tbl;
	/// <summary>
	/// Returns 0, 1 or 2 for character num moving in direction vec. Any character whose type is not
	/// 0, or whose flag 1024 or 262144 is set, gets 0 straight away. Type 0 also gets 0 while
	/// ply_next_pos_x is set, worpWalkOld is positive, ply_fal_flg is 2 or more, or bit 128 of
	/// scr_hensu[1434] is set. Otherwise the method walks the rows of nuru_chk_tbl[vec], which are
	/// split into groups by marker rows whose first column is -1.
	/// </summary>
	private int chr_nuru_move_chk(gameSystem.GameLib app, int num, int vec, int speed)
	{
		if (app.ply_next_pos_x != -1 || app.gchr_char_type[num] != 0 || (app.gchr_flg[num] & 1024) != 0 || app.worpWalkOld > 0)
		{
			return 0;
		}
		// The gchr_char_type test always passes here, because the previous check already returned
		// for every other type.
		if (app.gchr_char_type[num] == 0 && (app.ply_fal_flg >= 2 || (app.scr_hensu[1434] & 128) != 0))
		{
			return 0;
		}
		if ((app.gchr_flg[num] & 262144) != 0)
		{
			return 0;
		}
		int ret = 0;
		app.nuru_vec = 0;
		int row;
		// A speed above 15 starts at row 0, but row 0 skips the checks guarded by row > 0. Its
		// only effect is to set nuru_xw, nuru_yw and nuru_vec, which a following -2 marker can
		// then use.
		if (speed > 15)
		{
			row = 0;
		}
		else
		{
			row = 2;
		}
		int chk_x;
		int chk_y;
		int hit = 0;
		while (true)
		{
			if (hit == 0)
			{
				short snap;
				// Offsets are snapped to the 15-pixel grid by integer division. For example, x 47
				// plus offset 10 gives 57 / 15 * 15 = 45. Negative sums round toward zero.
				app.nuru_xw = (snap = (short)((app.gchr_x[num] + (int)this.nuru_chk_tbl[vec][row][0]) / 15 * 15));
				chk_x = (int)snap;
				app.nuru_yw = (snap = (short)((app.gchr_y[num] + (int)this.nuru_chk_tbl[vec][row][1]) / 15 * 15));
				chk_y = (int)snap;
				app.nuru_vec = this.nuru_chk_tbl[vec][row][2];
				if (row > 0)
				{
					if (app.gchr_move_muki[num] <= 3)
					{
						chk_x = this.muki_pos_get(app, 0, (short)app.nuru_xw, (sbyte)app.gchr_move_muki[num], 15);
						chk_y = this.muki_pos_get(app, 1, (short)app.nuru_yw, (sbyte)app.gchr_move_muki[num], 15);
					}
					if (this.land_hit_chk(app, num, chk_x, chk_y) != 0)
					{
						hit = this.squ_hit_chk(app, num, chk_x, chk_y, 0);
						// An empty square ends the scan with ret still 0, unless
						// gctrl_ex_worp_hit_chk reports a hit. In that case hit stays -1, and the
						// next group marker returns 1.
						if (hit == -1 && this.gctrl_ex_worp_hit_chk(app, num, (short)chk_x, (short)chk_y) == 0)
						{
							break;
						}
						if (hit >= 0)
						{
							if (app.gchr_char_type[hit] == 4 || app.scr_flg[15] != 0)
							{
								break;
							}
							if (app.gchr_image_num[hit] == 1)
							{
								if (app.gchr_char_type[num] == 0 && app.gchr_char_type[hit] == 1 && this.char_atr_chk(app, app.plyIdx, app.nuru_vec, hit))
								{
									return 2;
								}
								return 0;
							}
							// An overlapping character with any other image number does not block;
							// hit is reset so the next row is checked.
							hit = 0;
						}
					}
				}
			}
			row++;
			// Marker rows: second column -1 ends the table, -2 means a mov_hit_chk test, and any
			// other value starts the next group. A pending -1 hit returns 1 at every marker except
			// -2.
			if (this.nuru_chk_tbl[vec][row][0] == -1)
			{
				if (this.nuru_chk_tbl[vec][row][1] != -2)
				{
					if (hit < 0)
					{
						return 1;
					}
					if (this.nuru_chk_tbl[vec][row][1] == -1)
					{
						break;
					}
					row++;
					hit = 0;
				}
				else
				{
					if (hit == 0)
					{
						// The test reuses nuru_xw and nuru_yw from the last row computed, and uses
						// vec & 3 as the direction.
						hit = this.mov_hit_chk(app, num, (short)app.nuru_xw, (short)app.nuru_yw, (sbyte)(vec & 3), 0);
					}
					// The only way to return 1 through ret: the attribute is at least 0, below
					// atrWlk[1], and bit 8192 is clear.
					if (hit >= 0 && hit < app.atrWlk[1] && (hit & 8192) == 0)
					{
						ret = 1;
						break;
					}
					row++;
					hit = 0;
				}
			}
		}
		return ret;
	}
	/// <summary>
	/// Finds characters overlapping a box of num's size placed at (x, y), shrunk by one pixel on
	/// every side. For example, with x 60 and size 60, the box spans 61..118, so a target starting
	/// at 118 overlaps and one starting at 119 does not. Indices are scanned from eveChrCnt - 1
	/// down to 0. num, ply_act_num, ply_sub_num, characters outside chk_scr_area, characters
	/// failing gchr_chk_life and characters with flag 32 are skipped.
	/// </summary>
	private int squ_hit_chk(gameSystem.GameLib app, int num, int x, int y, int mod)
	{
		int first_hit = -1;
		int my_x2 = x + ((int)app.gchr_atr_size_x[num] - 2);
		int my_y2 = y + ((int)app.gchr_atr_size_y[num] - 2);
		x++;
		y++;
		// Reset on every call, but only mode 2 counts into it.
		app.squ_hit_cnt = 0;
		int idx = app.eveChrCnt - 1;
		for (; idx >= 0; idx--)
		{
			if (idx == num || idx == app.ply_act_num || idx == app.ply_sub_num)
			{
				continue;
			}
			int wk_x2 = my_x2;
			int wk_y2 = my_y2;
			if (this.chk_scr_area(app, idx, (int)app.gchr_x[idx], (int)app.gchr_y[idx], 0, 0) && this.gchr_chk_life(app, idx) && (app.gchr_flg[idx] & 32) == 0)
			{
				// Types 2 and 9 are only tested when mod is nonzero, and they use a fixed 60x60
				// box instead of their attribute size.
				if (mod != 0 || (app.gchr_char_type[idx] != 2 && app.gchr_char_type[idx] != 9))
				{
					int tgt_x1 = (int)app.gchr_x[idx];
					int tgt_y1 = (int)app.gchr_y[idx];
					int tgt_x2;
					int tgt_y2;
					if (app.gchr_char_type[idx] != 2 && app.gchr_char_type[idx] != 9)
					{
						tgt_x2 = (int)app.gchr_x[idx] + ((int)app.gchr_atr_size_x[idx] - 1);
						tgt_y2 = (int)app.gchr_y[idx] + ((int)app.gchr_atr_size_y[idx] - 1);
					}
					else
					{
						tgt_x2 = (int)app.gchr_x[idx] + 59;
						tgt_y2 = (int)app.gchr_y[idx] + 59;
					}
					if (x <= tgt_x2 && wk_x2 >= tgt_x1 && y <= tgt_y2 && wk_y2 >= tgt_y1)
					{
						if (mod == 2)
						{
							if (app.squ_hit_cnt == 0)
							{
								first_hit = idx;
							}
							app.squ_hit_cnt++;
						}
						else
						{
							// Without mod 2 the index of the first overlapping character is
							// returned; a finished loop leaves idx at -1.
							break;
						}
					}
				}
			}
		}
		if (mod == 2)
		{
			// Mode 2 returns the first overlap found, which is the highest index, or -1 when
			// squ_hit_cnt stays 0.
			idx = first_hit;
		}
		return idx;
	}
	/// <summary>
	/// Returns 1 only when all four corners of num's box placed at (x, y) pass the map tests and no
	/// corner has flagged a staircase tile. Any break leaves corner below 4, which gives 0.
	/// </summary>
	private int land_hit_chk(gameSystem.GameLib app, int num, int x, int y)
	{
		int kaidan_flg = 0;
		int ofs_x = (int)(app.gchr_atr_size_x[num] - 1);
		int ofs_y = (int)(app.gchr_atr_size_y[num] - 1);
		int muki = (int)app.gchr_muki[num] & 3;
		int corner;
		int cur_y;
		for (corner = 0; corner < 4; corner++)
		{
			int i = x;
			int j = y;
			int cur_x = (int)app.gchr_x[num];
			cur_y = (int)app.gchr_y[num];
			// move_point_tbl2 picks which corner to test for each facing: 0 is top-left, 1 adds
			// width-1, 2 adds height-1, and 3 adds both. The same corner of the current position
			// is tested alongside it.
			switch (this.move_point_tbl2[muki][corner])
			{
			case 1:
				i = i + ofs_x;
				cur_x = cur_x + ofs_x;
				break;
			case 2:
				j = j + ofs_y;
				cur_y = cur_y + ofs_y;
				break;
			case 3:
				i = i + ofs_x;
				j = j + ofs_y;
				cur_x = cur_x + ofs_x;
				cur_y = cur_y + ofs_y;
				break;
			}
			// Map tiles are 60 pixels wide. For example, x 119 with ofs_x 59 tests tile 178 / 60 =
			// 2.
			int mx = i / 60;
			int my = j / 60;
			if (i < 0 || j < 0 || this.map_over_chk(app, num, mx, my))
			{
				break;
			}
			int hit = this.map_hit_get(app, num, mx, my);
			// Height is the low four bits of the tile, so 15 is its largest value.
			int hgt = (int)(app.map_dat_height[mx][my] & 15);
			int cur_hit = this.map_hit_get(app, num, cur_x / 60, cur_y / 60);
			// When both the current tile and the target tile are at or above atrWlk[23], a corner
			// is blocked whenever the target height differs from the character's stored height for
			// that corner.
			if (cur_hit >= app.atrWlk[23] && hit >= app.atrWlk[23] && hgt != (int)app.gchr_height[num][(int)this.move_point_tbl2[muki][corner]])
			{
				break;
			}
			// Attributes between atrWlk[22] and atrWlk[19] are partial tiles. A negative result
			// from the shape check clears the hit, so the corner passes. blk_hit_chk gets the box
			// origin and offsets, not the corner point.
			if (hit > app.atrWlk[22] && hgt < 15)
			{
				if (hit <= app.atrWlk[11])
				{
					if (this.hedge_hit_chk(app, hit, (int)this.move_point_tbl2[muki][corner], cur_x, cur_y, i, j, mx, my) < 0)
					{
						hit = 0;
					}
				}
				else if (hit <= app.atrWlk[15])
				{
					if (this.L_hit_chk(app, hit, (int)this.move_point_tbl2[muki][corner], cur_x, cur_y, i, j, mx, my) < 0)
					{
						hit = 0;
					}
				}
				else if (hit <= app.atrWlk[19] && this.blk_hit_chk(app, hit, (int)this.move_point_tbl2[muki][corner], x, y, ofs_x, ofs_y, mx, my) < 0)
				{
					hit = 0;
				}
			}
			else if (hgt >= 15 && this.toti_kaidan_chk(app, hit))
			{
				kaidan_flg = 1;
			}
			// Any remaining attribute at or above atrWlk[1] blocks the corner.
			if (hit >= app.atrWlk[1])
			{
				break;
			}
		}
		if (corner == 4)
		{
			if (kaidan_flg != 0)
			{
				return 0;
			}
			return 1;
		}
		return 0;
	}
	/// <summary>
	/// Tests one 60-pixel tile ahead in the facing direction. Returns 1 when the land is passable
	/// there and no character overlaps.
	/// </summary>
	private int presence_chk(gameSystem.GameLib app, int num)
	{
		int x = this.muki_pos_get(app, 0, app.gchr_x[num], app.gchr_muki[num], 60);
		int y = this.muki_pos_get(app, 1, app.gchr_y[num], app.gchr_muki[num], 60);
		if (this.land_hit_chk(app, num, x, y) != 0 && this.squ_hit_chk(app, num, x, y, 0) < 0)
		{
			return 1;
		}
		return 0;
	}
	/// <summary>
	/// Clamps the size of pos to spd and keeps its sign. For example, pos -25 with spd 10 gives
	/// -10, and pos 7 gives 7.
	/// </summary>
	private int ply_mov_add_get(gameSystem.GameLib app, int pos, int spd)
	{
		int num = pos;
		int pos_org = pos;
		if (num < 0)
		{
			num *= -1;
		}
		if (num > spd)
		{
			num = spd;
		}
		if (pos_org < 0)
		{
			num *= -1;
		}
		return num;
	}
	/// <summary>
	/// Acts only when flag bit 1 of the character is set. The HP is written only for a slot value
	/// of 0 or 1, read from scr_hensu[269 + pidx].
	/// </summary>
	private void ply_status_set(gameSystem.GameLib app, int pidx, int mode)
	{
		int num = (int)app.scr_hensu[269 + pidx];
		if ((app.gchr_flg[pidx] & 1) != 0)
		{
			if (num >= 0 && num < 2)
			{
				app.scr_hensu[1452 + num] = (short)app.gchr_hp[pidx];
			}
			// While bit 2 of scr_hensu[1434] is set, the sub character's position is stored and
			// ply_sub_mov_flg is cleared.
			if (pidx == app.ply_sub_num && (app.scr_hensu[1434] & 2) != 0)
			{
				app.scr_hensu[1448 + pidx] = (short)app.gchr_x[pidx];
				app.scr_hensu[1450 + pidx] = (short)app.gchr_y[pidx];
				app.ply_sub_mov_flg = 0;
			}
		}
	}
	private int gchr_shadow_disp(gameSystem.GameLib app, int num, int ChrX, int ChrY)
	{
		// Reports 1 for every character and position.
		return 1;
	}
	private void ply_buf_update(gameSystem.GameLib app)
	{
	}
	private void ply_buf_chg(gameSystem.GameLib app, int x, int y, int mod)
	{
	}
	/// <summary>
	/// Chooses the player's action toward num and returns -1 when none applies. When bits 4 and 8
	/// of scr_hensu[1434] are clear and ply_fal_flg is not 2, only plyIdx 0 can get an action. When
	/// either bit is set, the throw is checked instead, giving 5 on success or 100 on failure.
	/// </summary>
	private int ply_act_chk(gameSystem.GameLib app, int num)
	{
		int act = -1;
		if ((app.scr_hensu[1434] & 12) == 0 && app.ply_fal_flg != 2)
		{
			if (app.plyIdx == 0)
			{
				if (num == 1)
				{
					int deg = this.sub_deg_get(app, (int)app.gchr_x[app.plyIdx], (int)app.gchr_y[app.plyIdx], (int)app.gchr_x[num], (int)app.gchr_y[num]);
					// Addition binds tighter than &, so this computes (deg / 45 + 1) & 7. It turns
					// the angle into four facings of 90 degrees each. For example, deg 100 gives
					// 3, so muki 1; deg 350 gives 8 & 7 = 0, so muki 0.
					int sector = deg / 45 + 1 & 7;
					int muki = sector / 2;
					int dis = this.chr_dis_get(app, app.plyIdx, num, 1);
					if (dis <= 68)
					{
						// The two +30 terms cancel, so dx is the raw horizontal gap. Together with
						// the distance limit of 68, this chooses action 2. Clearing bit 2 (65533)
						// happens before the facing is set.
						int dx = (int)app.gchr_x[app.plyIdx] + 30 - ((int)app.gchr_x[num] + 30);
						if (dx < 0)
						{
							dx *= -1;
						}
						if (dx < 60)
						{
							app.scr_hensu[1434] = (short)((uint)app.scr_hensu[1434] & 65533u);
							act = 2;
							app.gchr_muki[app.plyIdx] = app.gchr_move_muki[app.plyIdx] = app.ply_fmov_muki[app.plyIdx] = (sbyte)muki;
						}
					}
				}
				else if (app.gchr_char_type[num] != 0)
				{
					act = 3;
				}
				// Facing 1 turns action 2 or 3 into action 4.
				if (app.gchr_muki[app.plyIdx] == 1 && (act == 2 || act == 3))
				{
					act = 4;
				}
			}
		}
		else if ((app.scr_hensu[1434] & 12) != 0)
		{
			this.ply_status_init(app);
			// The throw distance comes from the carried character's weight modulo 10. Characters
			// at index 2 or above retry with -15, and the sub or bomb character finally tries with
			// distance 0.
			act = this.chr_throw_chk(app, app.ply_act_num, (int)this.ply_act_kyori_tbl[app.gchr_weight[(int)app.ply_act_num] % 10], 0);
			if (act <= 0)
			{
				if (app.ply_act_num >= 2)
				{
					act = this.chr_throw_chk(app, app.ply_act_num, (int)this.ply_act_kyori_tbl[app.gchr_weight[(int)app.ply_act_num] % 10], -15);
				}
				if (act <= 0 && (app.ply_act_num == app.ply_sub_num || (app.bomb_chr_idx != -1 && app.ply_act_num == app.bomb_chr_idx)))
				{
					act = this.chr_throw_chk(app, app.ply_act_num, 0, 0);
				}
			}
			if (act > 0)
			{
				act = 5;
				// -1037 clears bits 4, 8 and 1024 together.
				app.scr_hensu[1434] &= -1037;
			}
			else
			{
				act = 100;
			}
		}
		return act;
	}
	/// <summary>
	/// Starts action act for character num. syswindow_key_on_wait grows by 4 even when the method
	/// returns early. ply_act_mov_pos and ply_act_mov_sub hold x,y pairs at slot and slot + 1: slot
	/// 2 for index 0, slot 4 for index 1, and slot 0 for every other index.
	/// </summary>
	private void ply_act_init(gameSystem.GameLib app, int num, int act)
	{
		this.shared_data.syswindow_key_on_wait += 4;
		int slot;
		if (num < 2)
		{
			if (act == 10 && num == app.ply_sub_num && (app.scr_hensu[1434] & 4) != 0)
			{
				return;
			}
			slot = (num + 1) * 2;
			if (num == app.plyIdx && app.gchr_hp[num] == 0)
			{
				return;
			}
		}
		else
		{
			slot = 0;
		}
		app.ply_act_time_out = 0;
		if (act == 4)
		{
			app.ply_act_flg = act;
			app.ply_act_num = num;
			app.gchr_flg[num] |= 64;
			// Action 4 sets only the y target: the player's top minus a quarter of num's height.
			app.ply_act_mov_pos[slot + 1] = (short)((int)app.gchr_object_y[app.plyIdx] - (int)app.gchr_atr_size_y[num] / 4);
		}
		else if (act == 2 || act == 3)
		{
			if ((app.scr_hensu[1434] & 12) == 0)
			{
				app.ply_act_flg = act;
				app.ply_act_num = num;
				if (act == 2)
				{
					app.scr_hensu[1434] |= 4;
				}
				else
				{
					app.scr_hensu[1434] |= 8;
				}
				// The lift starts from the bottom centre of num and aims at the player's
				// horizontal centre, 8 pixels below the player's top, at speed 10 * 32 = 320.
				int src_x = (int)app.gchr_object_x[num] + (int)app.gchr_atr_size_x[num] / 2;
				int src_y = (int)app.gchr_object_y[num] + ((int)app.gchr_atr_size_y[num] - 1);
				app.ply_act_mov_pos[slot] = (short)((int)app.gchr_object_x[app.plyIdx] + (int)app.gchr_atr_size_x[app.plyIdx] / 2);
				app.ply_act_mov_pos[slot + 1] = (short)((int)app.gchr_object_y[app.plyIdx] + 8);
				short lift_deg = this.sub_deg_get(app, src_x, src_y, (int)app.ply_act_mov_pos[slot], (int)app.ply_act_mov_pos[slot + 1]);
				int spd = 10;
				this.chr_spd_set(app, num, (short)lift_deg, spd * 32);
				app.ply_fmov_muki[app.plyIdx] = app.gchr_muki[app.plyIdx];
				app.ply_fmov_muki[app.ply_sub_num] = app.gchr_muki[app.ply_sub_num];
			}
		}
		else if (act == 5 || act == 10)
		{
			if (this.shared_data.syswindow_key_on_wait < 22)
			{
				this.shared_data.syswindow_key_on_wait = 22;
			}
			this.snd_req_sub(app, 32, 1);
			int muki = (int)app.gchr_muki[app.plyIdx];
			app.throw_ofs = 0;
			// Odd facings (1 and 3) give a vertical throw with flag 6; even facings give a
			// horizontal throw with flag 7.
			if ((muki & 1) == 1)
			{
				app.ply_act_flg = 6;
				if (muki == 1)
				{
					if (act == 10)
					{
						app.ply_act_mov_sub[slot + 1] = (short)((int)app.gchr_y[app.plyIdx] - 60 - 30);
						app.ply_act_mov_sub[slot] = app.gchr_x[app.plyIdx];
						app.gchr_spd_y[num] = -10;
					}
					else if (num == app.ply_sub_num)
					{
						int dx = (int)(app.ply_act_mov_pos[(num + 1) * 2] - app.gchr_x[app.plyIdx]);
						int dy = (int)(app.ply_act_mov_pos[(num + 1) * 2 + 1] - app.gchr_y[app.plyIdx]);
						if (dx < 0)
						{
							dx *= -1;
						}
						if (dy < 0)
						{
							dy *= -1;
						}
						// If the sub's stored target is within 8 pixels of the player on both
						// axes, it gets the short 15-pixel toss at speed -5. Otherwise it goes 135
						// above at speed -10.
						if (dx <= 8 && dy <= 8)
						{
							app.ply_act_mov_sub[slot] = app.gchr_x[app.plyIdx];
							app.ply_act_mov_sub[slot + 1] = (short)((int)app.gchr_y[app.plyIdx] - 15);
							app.gchr_spd_y[num] = -5;
						}
						else
						{
							app.ply_act_mov_sub[slot + 1] = (short)((int)app.gchr_y[app.plyIdx] - 120 - 15);
							app.ply_act_mov_sub[slot] = app.gchr_x[app.plyIdx];
							app.gchr_spd_y[num] = -10;
						}
					}
					else
					{
						app.ply_act_mov_sub[slot + 1] = (short)((int)app.gchr_y[app.plyIdx] - 120 - 15);
						app.ply_act_mov_sub[slot] = app.gchr_x[app.plyIdx];
						app.gchr_spd_y[num] = -10;
					}
				}
				else if (muki == 3)
				{
					app.ply_act_mov_sub[slot] = app.gchr_x[app.plyIdx];
					app.ply_act_mov_sub[slot + 1] = (short)((int)app.gchr_y[app.plyIdx] - 15);
					app.gchr_spd_y[num] = -5;
				}
			}
			else
			{
				app.throw_ofs = (int)(app.gchr_y[app.plyIdx] - app.gchr_y[num]);
				app.ply_act_flg = 7;
				app.ply_act_ach_cnt = 0;
				if (num == app.plyIdx)
				{
					app.ply_act_ach_max = 4;
				}
				else
				{
					int dis = (int)(app.gchr_x[num] - app.ply_act_mov_pos[slot]);
					if (dis < 0)
					{
						dis *= -1;
					}
					// Horizontal distance in tiles sets the step count. For example, a gap of 200
					// gives 3, so ply_act_ach_max is 6; 4 or more tiles gives 7.
					dis /= 60;
					app.ply_act_ach_max = 5;
					if (dis >= 4)
					{
						app.ply_act_ach_max = 7;
					}
					else if (dis >= 3)
					{
						app.ply_act_ach_max = 6;
					}
				}
				// The gap is divided by the step count and truncated toward zero. For example, 300
				// / 6 gives 50.
				app.gchr_spd_x[num] = (short)(((int)app.ply_act_mov_pos[slot] - (int)app.gchr_object_x[app.plyIdx]) / (int)app.ply_act_ach_max);
			}
		}
		else if (act == 9)
		{
			app.ply_act_flg = act;
		}
		else if (act == 8)
		{
			int sub_slot = (int)app.scr_hensu[269 + app.ply_sub_num];
			app.scr_hensu[1434] |= 2;
			// Both characters get (scr_hensu[299] & 63) shifted left by 2, ORed with
			// scr_hensu[300]. For example, 5 and 3 give 23.
			app.scr_hensu[1464 + app.plyIdx] = (short)((int)(app.scr_hensu[299] & 63) << 2 | (int)app.scr_hensu[300]);
			app.scr_hensu[1464 + app.ply_sub_num] = app.scr_hensu[1464 + app.plyIdx];
			if (sub_slot >= 0 && sub_slot < 2)
			{
				app.scr_hensu[1452 + sub_slot] = (short)app.gchr_hp[app.ply_sub_num];
			}
			app.scr_hensu[1448 + app.ply_sub_num] = app.gchr_object_x[app.ply_sub_num];
			app.scr_hensu[1450 + app.ply_sub_num] = app.gchr_object_y[app.ply_sub_num];
		}
		else if (act >= 11 && act <= 13 && (num != app.ply_act_num || app.ply_act_flg != act))
		{
			this.shared_data.sys_key_req_wait = 15;
			// ply_act_flg is read here and on the next check before it is replaced by act. A
			// different character joining an active action 11 sets bit 4096 with no sound. That
			// same bit then decides the ply_act_num branch below.
			if (num < 2 && app.ply_act_flg == 11)
			{
				if (num != app.ply_act_num)
				{
					app.scr_hensu[1434] |= 4096;
				}
			}
			else
			{
				this.snd_req_sub(app, 14, 1);
			}
			app.ply_act_mov_pos[slot] = app.chr_eve_pos_x;
			app.ply_act_mov_pos[slot + 1] = app.chr_eve_pos_y;
			if (num < 2 && app.ply_act_flg == 11 && num != app.ply_act_num)
			{
				// The joining character uses its own fall target, and chr_eve_pos is updated to
				// match it.
				app.chr_eve_pos_x = app.ply_act_mov_pos[slot] = app.chr_eve_pos_fall_x[num];
				app.chr_eve_pos_y = app.ply_act_mov_pos[slot + 1] = app.chr_eve_pos_fall_y[num];
			}
			app.ply_act_flg = act;
			short fall_deg = this.sub_deg_get(app, (int)app.gchr_x[num], (int)app.gchr_y[num], (int)app.chr_eve_pos_x, (int)app.chr_eve_pos_y);
			this.chr_spd_set(app, num, (short)fall_deg, 480);
			app.draw_chr_zoom = 100;
			app.draw_chr_zoom_fall[0] = 100;
			app.draw_chr_zoom_fall[1] = 100;
			app.draw_fall_line = 0;
			app.draw_fall_line_fall[0] = 0;
			app.draw_fall_line_fall[1] = 0;
			app.chr_eve_fal_siz = -1;
			app.inhala_dis = 100;
			// Without bit 4096, the previous ply_act_num is kept only while bit 8 is set, and bit
			// 32 is set.
			if ((app.scr_hensu[1434] & 4096) == 0)
			{
				if ((app.scr_hensu[1434] & 8) != 0)
				{
					app.old_ply_act_num = app.ply_act_num;
				}
				else
				{
					app.old_ply_act_num = -1;
				}
				app.ply_act_num = num;
				app.scr_hensu[1434] |= 32;
			}
			else if (num != app.plyIdx)
			{
				app.ply_act_num = num;
			}
			else
			{
				app.scr_hensu[1434] |= 32;
			}
		}
	}
}
