/*
 * Movement collision and interaction checks for characters on a map of 60-unit cells. mov_hit_chk
 * tests a character's leading corners against map attributes, cell heights, special wall shapes
 * (hedge_hit_chk, L_hit_chk, blk_hit_chk), other characters and warp checks, and returns an
 * attribute code in which bit 13 marks a blocking hit. talk_chk and talk_chk_sub probe the same
 * corners to find the nearest map cell or character in front of a character, and may record event
 * positions on the shared app object. map_floor_chk classifies the cells under four corners,
 * ply_jump_chk_sub decides whether the player can jump and where to land, and chr_throw_chk copies
 * a throw target into ply_act_mov_pos. Every routine reads and writes state held on the GameLib
 * instance passed in, such as gchr_height and the atrWlk range bounds.
 */
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Indexed by direction vec 0–7; each entry is a corner code of the character's attribute box:
	/// 0 the origin, 1 offset by width-1 in x, 2 offset by height-1 in y, 3 offset in both. The
	/// code also indexes gchr_height[num], so each corner keeps its own height. Example: vec 0
	/// gives corners 3 and 2, the two corners offset in y.
	/// </summary>
	sbyte[][] move_point_tbl =
	{
	new sbyte[] {  3, 2, 0  },
	new sbyte[] {  1, 0, 0 },
	new sbyte[] {  0, 2, 0 },
	new sbyte[] {  1, 2, 3 },
	new sbyte[] {  2, 0, 0 },
	new sbyte[] {  1, 0, 0 },
	new sbyte[] {  1, 2, 0 },
	new sbyte[] {  1, 2, 3 }
	};

	/// <summary>
	/// Four corner codes per cardinal direction (vec &amp; 3), used when a full scan is wanted;
	/// some rows repeat a code, so the same point can be tested more than once.
	/// </summary>
	sbyte[][] move_point_tbl2 =
	{
	new sbyte[] {  3, 1, 2, 0 },
	new sbyte[] {  1, 0, 0, 0 },
	new sbyte[] {  1, 3, 0, 0 },
	new sbyte[] {  1, 2, 2, 3 }
	};

	/// <summary>
	/// Per-direction x,y offsets of one cell that ply_jump_chk_sub adds to the object position when
	/// scanning from the second corner; it has four rows, for vec 0–3.
	/// </summary>
	short[][] jmp_chk_hosei_tbl =
	{
	new short[] {  0, -60 },
	new short[] {  60, 0 },
	new short[] {  60, -60 },
	new short[] {  60, -60 }
	};

	/// <summary>
	/// Indexed by the corner codes of the first two warp hits in talk_chk_sub; the result 0–3 picks
	/// which axis of chr_eve_pos is snapped to a cell edge, and 4 matches no case, leaving the
	/// event position at the character's position.
	/// </summary>
	short[][] chr_ver_chk_tbl =
	{
    new short[] {  2, 0, 0, 1 },
	new short[] {  1, 2, 4, 0 },
	new short[] {  0, 3, 4, 0 },
	new short[] {  0, 1, 2, 3 }
	};

	/// <summary>
	/// Returns 0 for move type 5, 63 when the box straddles cells of different heights, otherwise
	/// the last attribute read with bit 14 cleared; values at or above atrWlk[1] or with bit 13 set
	/// mean blocked. With mod 0 a passing move also stores the new corner heights.
	/// </summary>
	int mov_hit_chk(GameLib app, int num, short x, short y, sbyte vec, int mod)
	{
		int
	    tbi,cpx_t2,cpy_t2,
		cpx_o,cpy_o,cx_sz,cy_sz,
		ct2_cnt,ct4_cnt,ct5_cnt,map_x,map_y;
		// Per-corner attribute and height; three slots cover the most corners tested (diagonal
		// moves).
		int[] cty = new int[3];
		int[] hei = new int[3];

		if (app.gchr_move_type[num] == 5)		/* ゲームオーバー時はチェックしない */
			return 0;

		// Two leading corners for straight moves, three for diagonals.
		ct4_cnt = 2;		/*  正面チェック数			*/
		if (vec >= 4)
			ct4_cnt = 3;	/*  斜め移動			*/

		// Width-1 keeps the offset on the last unit inside the box: a 60-wide box at x 0 reaches x
		// 59, still cell 0.
		cpx_o = app.gchr_atr_size_x[num]- 1;	/*	マップアトリビュート大きさ幅ー１	*/
		cpy_o = app.gchr_atr_size_y[num]- 1;	/*	マップアトリビュート大きさ高さー１	*/

		int fly_on = -1, h_hei = fly_on, toti_hit_flg = 0;

		ct5_cnt = 0;
		// Move type 11 skips the height comparison below, so such characters pass height steps.
		if (app.gchr_move_type[num] == 11)
			ct5_cnt = 1;

		/* 地形データチェック */
		for (ct2_cnt = 0; ct2_cnt < ct4_cnt; ct2_cnt++)
		{
			cpx_t2 = x;	/*	main_players.ply_x	*/
			cpy_t2 = y;	/*	main_players.ply_y	*/
			// Foot point from the object position, shifted by the same corner offset; re-read when
			// stepping up and passed to the wall-shape checks as the other end of the span.
			cx_sz = app.gchr_object_x[num];
			cy_sz = app.gchr_object_y[num];

			switch (move_point_tbl[vec][ct2_cnt])
			{
				case 1:
					cpx_t2+=cpx_o;
					cx_sz+=cpx_o;
					break;
				case 2:
					cpy_t2+=cpy_o;
					cy_sz+=cpy_o;
					break;
				case 3:
					cpx_t2+=cpx_o;
					cpy_t2+=cpy_o;
					cx_sz+=cpx_o;
					cy_sz+=cpy_o;
					break;
			}

			// Integer division gives the cell: 125 becomes cell 2. It truncates toward zero, so
			// -10 would give cell 0, which is why negative points are rejected next.
			map_x = cpx_t2 / 60;
			map_y = cpy_t2 / 60;

			// An off-map corner counts as the wall attribute atrWlk[1] and ends the scan.
			if (cpx_t2 < 0 || cpy_t2 < 0 || map_over_chk(app, num, map_x, map_y))
			{
				toti_hit_flg = app.atrWlk[1];
				break;
			}

			// tbi_all takes app.map_hit_base as it stands after this map_hit_get call; the Ashura
			// test below reads it.
			toti_hit_flg = cty[ct2_cnt] = map_hit_get(app, num, map_x, map_y);
			int tbi_all = app.map_hit_base;
			// The low 4 bits of map_dat_height are the cell height.
			fly_on = app.map_dat_height[map_x][map_y] & 0x000F;
			hei[ct2_cnt] = app.gchr_height[num][move_point_tbl[vec][ct2_cnt]];

			// fly_on becomes stored height minus cell height. A negative value means the cell is
			// higher; the attribute is re-read at the foot point and the difference made positive.
			// Only a one-step difference on a stair cell (toti_kaidan_chk) passes, and the corner
			// adopts the cell height; any other step blocks. Example: stored 2, cell 3 gives -1,
			// then 1, passing on stairs; stored 3, cell 1 gives 2 and blocks.
			if (hei[ct2_cnt] != fly_on && ct5_cnt == 0)
			{
				fly_on = hei[ct2_cnt] - fly_on;
				if (fly_on < 0)		/*	前と高さが違ってたら	*/
				{
					cty[ct2_cnt] = map_hit_get(app, num, cx_sz / 60, cy_sz / 60);
					tbi_all = app.map_hit_base;	/*	大きさ分の足元取得	*/
					fly_on *= -1;
				}

				if (fly_on != 1 || toti_kaidan_chk(app, cty[ct2_cnt]) == false)
				{
					toti_hit_flg = app.atrWlk[1];
					tbi_all = toti_hit_flg;
				}
				else
					hei[ct2_cnt] = (sbyte)(app.map_dat_height[map_x][map_y] & 0x000F);
			}	/*	toti_kaidan_chk : 階段判断	*/

			// Character type 4 is blocked by any attribute below atrWlk[23], read at the corner or
			// through map_hit_base.
			if (app.gchr_char_type[num] == 4 && (toti_hit_flg < app.atrWlk[23]  ||  tbi_all < app.atrWlk[23]))		/*	アシュラの場合		*/
			{
				toti_hit_flg |= 1 << 13;
				break;
			}

			// Only attributes above atrWlk[22] get wall-shape tests. The hedge range ends at
			// atrWlk[11], falling back to atrWlk[10] and then atrWlk[9] while those are zero.
			if (toti_hit_flg > app.atrWlk[22])		/*	atrWlk[22]以下はスルー	*/
			{
				tbi = app.atrWlk[11];
				if (tbi == 0)
				{
					for (int st = 10; tbi == 0 && st > 8; st--)
					{
						tbi = app.atrWlk[st];
					}
				}

				// Ranges are tried in order hedge, L-wall, breakable wall, each only when the map
				// has that kind (atrCnt_* above 0); a -1 from the check means the point misses the
				// solid part of the cell.
				if (toti_hit_flg <= tbi && app.atrCnt_hedge_hit > 0)			/*	ヘッジャー判定	*/
				{
					if (hedge_hit_chk(app, toti_hit_flg, move_point_tbl[vec][ct2_cnt], cx_sz, cy_sz, cpx_t2, cpy_t2, map_x, map_y) < 0)
						toti_hit_flg &= 1 << 13;
				}
				else if (toti_hit_flg <= app.atrWlk[15] && app.atrCnt_L_hit > 0)	/*	Lカベ判定	*/
				{
					if (L_hit_chk(app, toti_hit_flg, move_point_tbl[vec][ct2_cnt], cx_sz, cy_sz, cpx_t2, cpy_t2, map_x, map_y) < 0)
						toti_hit_flg &= 1 << 13;
				}
				else if (toti_hit_flg <= app.atrWlk[19] && app.atrCnt_blk_hit > 0)	/*	壁割り	*/
				{
					if (blk_hit_chk(app, toti_hit_flg, move_point_tbl[vec][ct2_cnt], x, y, cpx_o, cpy_o, map_x, map_y) < 0)
						toti_hit_flg &= 1 << 13;
				}
			}

			// For character type 0 on a straight move blocked at the first corner by the map, the
			// second corner is also tested: a character there sets ply_hit_mst and makes the
			// result exactly bit 13, and a warp check returning 0 adds bit 13. The scan ends
			// either way.
			if (toti_hit_flg >= app.atrWlk[1] || (toti_hit_flg & 1 << 13) != 0)
			{
				if (app.gchr_char_type[num] == 0 &&  (toti_hit_flg & 1 << 13) == 0 && ct2_cnt == 0 && vec <= 3)
				{
					cpx_t2 = x;
					cpy_t2 = y;
					switch (move_point_tbl[vec][1])
					{
						case 1:
							cpx_t2 += cpx_o;
							break;
						case 2:
							cpy_t2 += cpy_o;
							break;
						case 3:
							cpx_t2 += cpx_o;
							cpy_t2 += cpy_o;
							break;
					}

					if (chr_hit_chk(app, num, (short)cpx_t2, (short)cpy_t2, 0) > 0)
					{
						app.ply_hit_mst = 1;
						toti_hit_flg = 1 << 13;
					}
					else if (gctrl_ex_worp_hit_chk(app, num, (short)cpx_t2, (short)cpy_t2) == 0)
						toti_hit_flg |= 1 << 13;
				}	/* 味方キャラか？ */
				break;
			}

			// Character type 1 (not move type 9) is blocked by attributes from atrWlk[21] to
			// atrWlk[3]. A cobweb record at that cell with a visible pattern returns atrWlk[23] at
			// once, skipping the height commit; with a hidden pattern it is restored from ptn_mem
			// when gchr_spc is 0.
			if (app.gchr_char_type[num] == 1 && app.gchr_move_type[num] != 9)
			{
				if (app.atrWlk[21] <= toti_hit_flg && app.atrWlk[3] > 0 && toti_hit_flg <= app.atrWlk[3])
				{
					toti_hit_flg = app.atrWlk[1];
					COBWEB_TCB cb = pos_cobweb_tcb_get(app, map_x * 60, map_y * 60);
					if (cb != null && cb.ptn_mem != -1)
					{
						if (cb.ptn != -1)
						{
							toti_hit_flg = app.atrWlk[23];
							return toti_hit_flg;
						}
						if (app.gchr_spc[num] == 0)
							cb.ptn = cb.ptn_mem;
					}
					break;
				}
			}	/*	プレイヤーで蜘蛛を巻いていない	*/

			// Mode 2 returns the index of a character at the point, or a negative value; the
			// player touching a type 1 character also sets ply_hit_mst.
			if ((h_hei = chr_hit_chk(app, num, (short)cpx_t2, (short)cpy_t2, 2)) >= 0)
			{	/*ﾌﾟﾚｲﾔｰﾁｪｯｸ*/
				if (num == app.plyIdx && app.gchr_char_type[h_hei] == 1)
					app.ply_hit_mst = 1;
				toti_hit_flg |= 1 << 13;
				break;
			}

			if (gctrl_ex_worp_hit_chk(app, num, (short)cpx_t2, (short)cpy_t2) == 0)
			{
				toti_hit_flg |= 1 << 13;
				break;
			}
		}

		// A box resting on two cells at or above atrWlk[23] with different heights is refused with
		// 63 even though no corner blocked.
		if (toti_hit_flg < app.atrWlk[1] && (toti_hit_flg & 1 << 13) == 0)
		{
			/*	キャラの大きさ分に高さが違う場所があるのでＯＭＥ	*/
			for (ct2_cnt = 1; ct2_cnt < ct4_cnt; ct2_cnt++)
			{
				if (cty[0] >= app.atrWlk[23] && cty[ct2_cnt] >= app.atrWlk[23])
				{
					if (hei[0] != hei[ct2_cnt])
					{
						return 64 - 1;
					}
				}
			}

			// Only mod 0 commits the corner heights; other mods test without changing state.
			if (mod == 0)
			{
				for (ct2_cnt = 0; ct2_cnt < ct4_cnt; ct2_cnt++)
				{
					app.gchr_height[num][move_point_tbl[vec][ct2_cnt]] = (sbyte)hei[ct2_cnt];
				}
			}
		}
		return toti_hit_flg & ~(1 << 14);
	}

	/// <summary>
	/// Sets all four corner heights of the character to the height of the cell under x,y.
	/// </summary>
	void gchr_hig_get(GameLib app, int num, short x, short y)
	{
		int ct2_cnt;
		sbyte bb = (sbyte)(app.map_dat_height[x / 60][y / 60] & 0x000F);
		for (ct2_cnt = 0; ct2_cnt < 4; ct2_cnt++)
		{
			app.gchr_height[num][ct2_cnt] = bb;
		}
	}
	/// <summary>
	/// Calls talk_chk_sub with no excluded character and a size-based distance. On a hit outside
	/// mode 99, characters 0 and 1 keep a copy of chr_eve_pos, which talk_chk_sub writes only in
	/// mode 3.
	/// </summary>
	int talk_chk(GameLib app, int num, short x, short y, sbyte vec, int mode)
	{
		int chk_ret = talk_chk_sub(app, num, x, y, vec, mode, -1, -1);

		if(mode != 99 && chk_ret > 0)
		{
			if(num < 2)
			{
				app.chr_eve_pos_fall_x[num] = app.chr_eve_pos_x;
				app.chr_eve_pos_fall_y[num] = app.chr_eve_pos_y;
			}
		}
		return chk_ret;
	}
	/// <summary>
	/// SYS_KEY_BUTTON_ON is split off and passed to the character search. Modes 3 and 99 look for
	/// map attributes, other modes for characters; mode 1 probes one speed step ahead. Up to four
	/// candidates are collected in ans and the one whose center lies nearest the character's
	/// center, below dist, is returned as an attribute or character index, or -1.
	/// </summary>
	int talk_chk_sub(GameLib app, int num, short x, short y, sbyte vec, int mode, int not_chk, int dist)
	{
		int key_pusch = mode & SYS_KEY_BUTTON_ON;
		mode &= ~SYS_KEY_BUTTON_ON;
		int
		i,cpx_t2,cpy_t2,
		map_x,map_y,dat_mem,
		mon_x,mon_y,nx,ny,
		hit_cnt,pnt_cnt,cnt_save,wkc_save,wkh_save,flo_save,loop_cnt,weight,
		serche_idx,distance,
		hit_mem,cx_sz,cy_sz;

		// Per corner: [0] attribute or character index (-1 when empty), [1],[2] cell or point
		// coordinates, [3] kind: 0 map cell, 1 character, 2 character matching worp_chr_idx.
		int[][] ans = new int[4][];
		for (i = 0; i < 4; i++)
		{
			ans[i] = new int[4];
		}
		int plam_x = 0, plam_y = 0, now_mov = 0, efe_frm = 0;
		// Corner codes of warp hits in order; 4 marks an unused slot and keeps chr_ver_chk_tbl
		// from being indexed.
		sbyte[] save_pnt = new sbyte[4];

		hit_cnt = pnt_cnt = cnt_save = wkc_save = wkh_save = flo_save = 0;
		weight = 1;
		int atr_x, atr_y;
		atr_x = app.gchr_atr_size_x[num] - 1;
		atr_y = app.gchr_atr_size_y[num] - 1;

		if (mode == 1)
		{
			plam_x = x;
			plam_y = y;
			// plam_x/plam_y keep the original position; the probe uses the point one gchr_spd step
			// along vec.
			x = muki_pos_get2(app, 0, x, vec, app.gchr_spd[num]);
			y = muki_pos_get2(app, 1, y, vec, app.gchr_spd[num]);
		}

		if (num == 0 && app.ply_efe_num == 1 && app.ply_efe_cnt > 0)
		{
			efe_frm = 1;
		}

		// Mode 3 and above, gchr_flg bit 0x8000, or the player-0 effect force a four-corner scan
		// facing the cardinal part of gchr_muki; a positive now_mov later stops warp collection.
		if (mode >= 3 || (app.gchr_flg[num] & 0x8000) != 0 || efe_frm != 0)
		{
			loop_cnt = 4;
			vec = (sbyte)(app.gchr_muki[num] & 0x03);

			now_mov = mov_flo_dis_chk(app, num, 0, 0);
		}
		else
		{
			if (vec >= 4 && mode != 0)
				loop_cnt = 3;
			else
				loop_cnt = 2;
		}
		int jp;
		for (jp = 0; jp < loop_cnt; jp++)
		{
			cx_sz = atr_x;
			cy_sz = atr_y;
			cpx_t2 = x;
			cpy_t2 = y;
			ans[jp][0] = -1;
			save_pnt[jp] = 4;

			// Four-corner scans use move_point_tbl2; shorter scans use move_point_tbl.
			switch (loop_cnt < 4 ? move_point_tbl[vec][jp] : move_point_tbl2[vec & 0x03][jp])
			{
				case 1:
					cpx_t2 += cx_sz;
					break;
				case 2:
					cpy_t2 += cy_sz;
					break;
				case 3:
					cpx_t2 += cx_sz;
					cpy_t2 += cy_sz;
					break;
			}
			map_x = cpx_t2 / 60;
			map_y = cpy_t2 / 60;

			if (map_x < 0 || map_x >= app.map_size_x || map_y < 0 || map_y >= app.map_size_y)
			{
				flo_save = 1;
			}
			else if (mode == 3 || mode == 99)
			{
				dat_mem = map_hit_get(app, num, map_x, map_y);
				// Accepted: a positive attribute from atrWlk[21] to atrWlk[7], or, when atrWlk[7]
				// is 0, from atrWlk[21] up to atrWlk[3] or atrWlk[5].
				if (dat_mem > 0 && ((dat_mem >= app.atrWlk[21] && dat_mem <= app.atrWlk[7]) || 
					(app.atrWlk[7] == 0 && dat_mem >= app.atrWlk[21] &&
					(dat_mem <= app.atrWlk[3] || dat_mem <= app.atrWlk[5]))))
				{
					if (mode == 99)
					{
						// Distances are measured from the character's center lowered by a quarter
						// of its height, taken from the passed x,y in mode 99 and from the current
						// position in mode 3; wkr is the x distance and wkl the y distance to the
						// cell point offset by KEY_DIR_18.
						cpx_t2 = x + (cx_sz + 1) / 2;
						cpy_t2 = y + (cy_sz + 1) / 2;
					}
					else
					{
						cpx_t2 = app.gchr_x[num] + (cx_sz + 1) / 2;
						cpy_t2 = app.gchr_y[num] + (cy_sz + 1) / 2;
					}
					cpy_t2 += (cy_sz + 1) / 4;
					nx = map_x * 60 + KEY_DIR_18;
					ny = map_y * 60 + KEY_DIR_18;

					int wkr = sub_dis_get2(app, cpx_t2, 0, nx, 0);
					int wkl = sub_dis_get2(app, 0, cpy_t2, 0, ny);

					// Up to atrWlk[3]: sets worp_on_flg and records the corner when the center is
					// within tt/dd of the cell point, or once any earlier corner hit. A player hit
					// on a later corner counts twice, so one such hit reaches hit_cnt 2.
					if (dat_mem <= app.atrWlk[3])
					{
						app.worp_on_flg = 1;
						if (jp == 1 && wkc_save > 0)
						{
							ans[0][0] = -1;
						}
						// This break leaves the corner loop, not just the branch.
						if (now_mov > 0)
							break;

						int tt, dd;
						if (num < 2)
						{
							if (app.now_mov_flg > 0)
							{
								tt = KEY_DIR_3;
								dd = KEY_DIR_3;
							}
							else
							{
								tt = KEY_DIR_18;
								dd = KEY_DIR_18;
							}
						}
						else
						{
							tt = dd = KEY_DIR_18;
						}
						if ((wkr <= tt && wkl <= dd) || hit_cnt > 0)
						{
							save_pnt[pnt_cnt] = (sbyte)loop_cnt < 4 ? move_point_tbl[vec][jp] : move_point_tbl2[vec & 0x03][jp];
							pnt_cnt++;
							ans[jp][0] = dat_mem;
							ans[jp][1] = map_x;
							ans[jp][2] = map_y;
							ans[jp][3] = 0;
							cnt_save = 1;
							hit_cnt++;
							if (num == app.plyIdx && jp > 0 && hit_cnt < 2)
							{
								hit_cnt++;
							}
						}
					}
					else if (dat_mem <= app.atrWlk[5])
					{
						// Up to atrWlk[5]: a hit on the first corner of a two- or three-corner
						// scan restarts the loop with four corners (jp -1 steps to 0). Later,
						// wkc_save counts hits in an unbroken run from corner 0; a broken run
						// resets it and clears cnt_save unless a warp was found.
						if (jp == 0 && loop_cnt != 4)
						{
							if (vec >= 4)
							{
								vec = (sbyte)(app.gchr_muki[num] & 0x03);
							}
							loop_cnt = 4;
							jp = -1;
						}
						else if (jp == 0 || wkc_save > 0)
						{
							ans[jp][0] = dat_mem;
							ans[jp][1] = map_x;
							ans[jp][2] = map_y;
							ans[jp][3] = 0;
							cnt_save = 1;
							wkc_save++;
						}
						else
						{
							if (hit_cnt == 0)
								cnt_save = 0;
							wkc_save = 0;
						}

					}
					else if (dat_mem <= app.atrWlk[7])
					{
						// Up to atrWlk[7]: recorded only within a small window, wider in mode 3
						// with warp_chk_flg set, and a hit ends the scan.
						if (mode == 3 && warp_chk_flg != 0)
						{
							if (wkr <= KEY_DIR_12 && wkl <= KEY_DIR_28)
							{
								ans[jp][0] = dat_mem;
								ans[jp][1] = map_x;
								ans[jp][2] = map_y;
								ans[jp][3] = 0;
								cnt_save = 1;
								wkh_save = 1;
								break;
							}
						}
						else if (wkr <= KEY_DIR_4 && wkl <= KEY_DIR_4)
						{
							ans[jp][0] = dat_mem;
							ans[jp][1] = map_x;
							ans[jp][2] = map_y;
							ans[jp][3] = 0;
							cnt_save = 1;
							wkh_save = 1;
							break;
						}
					}
				}
			}
			else
			{
				// worp_ret is reset so a value other than -1 afterwards comes from this search.
				// Mode 0 accepts only character types 2 and 9, other modes exclude them, and the
				// target must pass chk_scr_area.
				app.worp_ret = -1;
				if (mode == 0 || (app.map_data[map_x][map_y] & 0x2000) != 0)
				{
					serche_idx = gctrl_chr_idx_search(app, num, (short)cpx_t2, (short)cpy_t2, 0x80 | key_pusch | mode);
					if (serche_idx != -1)
					{
						if ((mode != 0 && app.gchr_char_type[serche_idx] != 2 && app.gchr_char_type[serche_idx] != 9) ||
							(mode == 0 && (app.gchr_char_type[serche_idx] == 2 || app.gchr_char_type[serche_idx] == 9)))
						{
							if (chk_scr_area(app, serche_idx, app.gchr_x[serche_idx], app.gchr_y[serche_idx], 0, 0))
							{
								cnt_save = 1;
								ans[jp][3] = 1;
								if (app.worp_ret != -1 && app.worp_chr_idx == serche_idx)
								{
									ans[jp][3] = 2;
								}
								ans[jp][0] = serche_idx;
								ans[jp][1] = cpx_t2;
								ans[jp][2] = cpy_t2;
							}
						}
					}
				}
				else if ((serche_idx = chr_hit_chk_sub(app, num, (short)cpx_t2, (short)cpy_t2, 0, 0, not_chk)) > 0)
				{
					cnt_save = 1;
					ans[jp][3] = 1;
					if (app.worp_ret != -1 && app.worp_chr_idx == serche_idx)
					{
						ans[jp][3] = 2;
					}
					ans[jp][0] = serche_idx;
					ans[jp][1] = cpx_t2;
					ans[jp][2] = cpy_t2;
				}
			}
		}

		if (cnt_save <= 0)
			return -1;

		// dist -1 means the limit is derived below from the first candidate's size.
		distance = dist;
		serche_idx = -1;
		wkh_save = -1;

		mon_x = app.gchr_x[num] + app.gchr_atr_size_x[num] / 2;
		mon_y = app.gchr_y[num] + app.gchr_atr_size_y[num] / 2;

		int sz_x, sz_y, atr_x2, atr_y2;
		for (jp = 0; jp < loop_cnt; jp++)
		{
			if ((hit_mem = ans[jp][0]) == -1)
				continue;

			// Map candidates use the cell's corner and a 60 by 60 size; characters use their
			// object position and attribute size.
			if (mode == 99 || mode == 3 || ans[jp][3] == 0)
			{
				cpx_t2 = ans[jp][1] * 60;
				cpy_t2 = ans[jp][2] * 60;
				atr_x2 = 60;
				atr_y2 = 60;
			}
			else
			{
				cpx_t2 = app.gchr_object_x[hit_mem];

				cpy_t2 = app.gchr_object_y[hit_mem];
				atr_x2 = app.gchr_atr_size_x[hit_mem];
				atr_y2 = app.gchr_atr_size_y[hit_mem];
			}
			// Derived once: with both boxes 60 by 60, sz_x and sz_y are 60 each.
			if (distance == -1)
			{
				sz_x = app.gchr_atr_size_x[num] / 2 + atr_x2 / 2;
				sz_y = app.gchr_atr_size_y[num] / 2 + atr_y2 / 2;
				distance = sub_dis_get(app, 0, 0, sz_x, sz_y);
			}

			weight = sub_dis_get(app, mon_x, mon_y, cpx_t2 + atr_x2 / 2, cpy_t2 + atr_y2 / 2);
			// Strictly less, so on a tie the earlier corner wins.
			if (weight >= 0 && weight < distance)
			{
				distance = weight;
				serche_idx = hit_mem;
				wkh_save = ans[jp][3];

				if (mode == 3)
				{
					app.chr_eve_pos_x = (short)cpx_t2;
					app.chr_eve_pos_y = (short)cpy_t2;
				}
				plam_x = cpx_t2;
				plam_y = cpy_t2;
			}
		}

		// A cobweb at the chosen point cancels a warp-range result. In mode 3, four hits put the
		// event at the character; two saved corners snap one axis, e.g. corners 0 and 1 give case
		// 0, and gchr_x 100 with atr_x 59 gives 159/60*60 = 120.
		if (mode == 3 || mode == 99)
		{
			if (serche_idx <= app.atrWlk[3])
			{
				if (cobweb_pos_chk(app, plam_x, plam_y) != -1)
				{
					return -1;
				}
				if (mode == 3)
				{
					if (hit_cnt >= 4)
					{
						app.chr_eve_pos_x = app.gchr_x[num];
						app.chr_eve_pos_y = app.gchr_y[num];
					}
					else if (hit_cnt > 1 && save_pnt[0] < 4 && save_pnt[1] < 4)
					{
						app.chr_eve_pos_x = app.gchr_x[num];
						app.chr_eve_pos_y = app.gchr_y[num];
						loop_cnt = chr_ver_chk_tbl[save_pnt[0]] [save_pnt[1]];
						switch (loop_cnt)
						{
							case 0:
								app.chr_eve_pos_x = (short)((app.gchr_x[num] + atr_x) / 60 * 60);
								break;
							case 1:
								app.chr_eve_pos_y = (short)(app.gchr_y[num] / 60 * 60);
								break;
							case 2:
								app.chr_eve_pos_x = (short)(app.gchr_x[num] / 60 * 60);
								break;
							case 3:
								app.chr_eve_pos_y = (short)((app.gchr_y[num] + atr_y) / 60 * 60);
								break;
						}
					}
				}
			}
			else if (serche_idx <= app.atrWlk[5])
			{
				// A floor-range result needs an unbroken corner run: four for vec 0 or 2, two
				// otherwise.
				if (vec == 2 || vec == 0)
				{
					if (wkc_save < 4)
						serche_idx = -1;
				}
				else
				{
					if (wkc_save < 2)
						serche_idx = -1;
				}
			}
		}
		else if (serche_idx != -1 && wkh_save > 0)
		{
			// A type 2 or 9 target with move type 5 sets the player's 0x8000 flag, which forces
			// four-corner scans on later calls. For a warp character the searcher's center must
			// lie within its half-size box: target 60 by 60 at 100,100 has center 130,130, and a
			// center at 170,130 is 40 away, over 30, so dropped.
			if (app.gchr_char_type[serche_idx] == 2 || app.gchr_char_type[serche_idx] == 9)
			{
				if (app.gchr_move_type[serche_idx] == 5)
				{
					if (num == app.plyIdx)
						app.gchr_flg[num] |= 0x8000;
				}
				else if (wkh_save == 2)
				{
					int o_x, y_x, o_y, y_y;
					o_x = app.gchr_atr_size_x[serche_idx] / 2;
					o_y = app.gchr_atr_size_y[serche_idx] / 2;
					plam_x = app.gchr_x[serche_idx] + o_x;
					plam_y = app.gchr_y[serche_idx] + o_y;
					y_x = mon_x - plam_x;
					if (y_x < 0) y_x *= -1;
					y_y = mon_y - plam_y;
					if (y_y < 0) y_y *= -1;
					if (y_x > o_x || y_y > o_y)
					{
						serche_idx = -1;
					}
				}
			}
			else if (app.gchr_char_type[serche_idx] != 1)
			{
				// Other non-type-1 targets whose weight is a multiple of 10 are dropped when
				// farther than size+7 on both axes; size 40 gives 47.
				if (distance > app.gchr_atr_size_x[serche_idx] + 7 &&
					distance > app.gchr_atr_size_y[serche_idx] + 7 && app.gchr_weight[serche_idx] % 10 == 0)
				{
					serche_idx = -1;
				}
			}
		}
		return serche_idx;
	}
	/// <summary>
	/// Checks four corners of the box facing vec &amp; 3. Warp-range corners are skipped; flg 1
	/// returns 1 once four corners are in the floor range above atrWlk[3] up to atrWlk[5]; flg 2
	/// returns 1 on a corner above atrWlk[5] up to atrWlk[7] unless atrWlk[7]'s low byte is -1.
	/// Otherwise 0; when atrWlk[7] is 0 only warp-range corners pass the first test.
	/// </summary>
	int map_floor_chk(GameLib app, int num, int x, int y, int vec, int flg)
	{
		int ct_cnt,cpx_t2,cpy_t2,i;
		int cnt_flo = 0;

		int atr_x, atr_y;
		atr_x = app.gchr_atr_size_x[num] - 1;
		atr_y = app.gchr_atr_size_y[num] - 1;
		for (ct_cnt = 0; ct_cnt < 4; ct_cnt++)
		{
			cpx_t2 = x;
			cpy_t2 = y;
			switch (move_point_tbl2[vec & 0x03][ct_cnt])
			{
				case 1:
					cpx_t2 += atr_x;
					break;
				case 2:
					cpy_t2 += atr_y;
					break;
				case 3:
					cpx_t2 += atr_x;
					cpy_t2 += atr_y;
					break;
			}
			// The low 12 bits are the attribute; bit 0x2000 is tested separately in talk_chk_sub.
			i = app.map_data[cpx_t2 / 60][cpy_t2 / 60] & 0xFFF;
			if ((i >= app.atrWlk[21] && i <= app.atrWlk[7]) || 
				(app.atrWlk[7] == 0 && i >= app.atrWlk[21] &&
				i <= app.atrWlk[3]))
			{
				if (i <= app.atrWlk[3])
				{
					continue;
				}
				else if (i <= app.atrWlk[5])
				{
					cnt_flo++;
					if (flg == 1 && cnt_flo >= 4)
					{
						return 1;
					}
				}
				else if ((sbyte)app.atrWlk[7] != -1 && i <= app.atrWlk[7])
				{
					if (flg == 2)
					{
						return 1;
					}
				}
			}
		}
		return 0;
	}
	/// <summary>
	/// Orders the two points into a span on each axis. By sub-range (atrWlk[8] to [11], each only
	/// with a nonzero atrWlkCnt) the solid part is a strip of the cell: low y, high y from
	/// KEY_DIR_18, low x, high x. Returns -1 when the span misses the strip and the corner code's x
	/// or y bit or a gap over 60 excuses it; otherwise returns toti.
	/// </summary>
	int hedge_hit_chk(GameLib app, int toti, int point, int souX, int souY, int disX, int disY, int mapX, int mapY)
	{
		int out_x;
		if (souX > disX)
		{
			out_x = disX;
			disX = souX;
			souX = out_x;
		}
		if (souY > disY)
		{
			out_x = disY;
			disY = souY;
			souY = out_x;
		}

		mapX = mapX * 60;
		mapY = mapY * 60;
		if (toti <= app.atrWlk[8] && app.atrWlkCnt[8] > 0)
		{
			if (souY > mapY + KEY_DIR_3 || disY < mapY)
			{
				if ((point & 2) == 0 || souY - (mapY + KEY_DIR_3) > 60)
					return -1;
			}
		}
		else if (toti <= app.atrWlk[9] && app.atrWlkCnt[9] > 0)
		{
			if (souY > mapY + 60 || disY < mapY + KEY_DIR_18)
			{
				if ((point & 2) == 2 || mapY + KEY_DIR_18 - souY > 60)
					return -1;
			}
		}
		else if (toti <= app.atrWlk[10] && app.atrWlkCnt[10] > 0)
		{
			if (souX > mapX + KEY_DIR_3 || disX < mapX)
			{
				if ((point & 1) == 0 || souX - (mapX + KEY_DIR_3) > 60)
					return -1;
			}
		}
		else if (toti <= app.atrWlk[11] && app.atrWlkCnt[11] > 0)
		{
			if (souX > mapX + 60 || disX < mapX + KEY_DIR_18)
			{
				if ((point & 1) == 1 || mapX + KEY_DIR_18 - souX > 60)
					return -1;
			}
		}
		return toti;
	}
	/// <summary>
	/// Each L shape pairs one y strip (low for atrWlk[13], high for [15]) with one x strip (low up
	/// to [12] or [14], high otherwise); -1 only when both strip tests miss.
	/// </summary>
	int L_hit_chk(GameLib app, int toti, int point, int souX, int souY, int disX, int disY, int mapX, int mapY)
	{
		int out_x;

		if (souX > disX)
		{
			out_x = disX;
			disX = souX;
			souX = out_x;
		}
		if (souY > disY)
		{
			out_x = disY;
			disY = souY;
			souY = out_x;
		}

		mapX = mapX * 60;
		mapY = mapY * 60;
		if (toti <= app.atrWlk[13] && app.atrWlkCnt[13] > 0)
		{
			if (souY > mapY + KEY_DIR_3 || disY < mapY)
			{
				if ((point & 2) == 0 || souY - (mapY + KEY_DIR_3) > 60)
				{
					if (toti <= app.atrWlk[12])
					{
						if (souX > mapX + KEY_DIR_3 || disX < mapX)
						{
							if ((point & 1) == 0 || souX - (mapX + KEY_DIR_3) > 60)
								return -1;
						}
					}
					else if (souX > mapX + 60 || disX < mapX + KEY_DIR_18)
					{
						if ((point & 1) == 1 || mapX + KEY_DIR_18 - souX > 60)
							return -1;
					}
				}
			}
		}
		else if (toti <= app.atrWlk[15] && app.atrWlkCnt[15] > 0)
		{
			if (souY > mapY + 60 || disY < mapY + KEY_DIR_18)
			{
				if ((point & 2) == 2 || mapY + KEY_DIR_18 - souY > 60)
				{
					if (toti <= app.atrWlk[14])
					{
						if (souX > mapX + KEY_DIR_3 || disX < mapX)
						{
							if ((point & 1) == 0 || souX - (mapX + KEY_DIR_3) > 60)
								return -1;
						}
					}
					else if (souX > mapX + 60 || disX < mapX + KEY_DIR_18)
					{
						if ((point & 1) == 1 || mapX + KEY_DIR_18 - souX > 60)
							return -1;
					}
				}
			}
		}
		return toti;
	}
	/// <summary>
	/// Tests the box from x,y of size sizX,sizY against one corner square of the cell: atrWlk[16]
	/// low x and y, [17] high x, [18] high y, [19] both high. Returns -1 when they do not overlap,
	/// otherwise toti.
	/// </summary>
	int blk_hit_chk(GameLib app, int toti, int point, int x, int y, int sizX, int sizY, int mapX, int mapY)
	{
		mapX = mapX * 60;
		mapY = mapY * 60;
		if (toti <= app.atrWlk[16] && app.atrWlkCnt[16] > 0)
		{
			if (x > mapX + KEY_DIR_3 || x + sizX < mapX || y > mapY + KEY_DIR_3 || y + sizY < mapY)
				return -1;
		}
		else if (toti <= app.atrWlk[17] && app.atrWlkCnt[17] > 0)
		{
			if (x > mapX + 60 || x + sizX < mapX + KEY_DIR_18 || y > mapY + KEY_DIR_3 || y + sizY < mapY)
				return -1;
		}
		else if (toti <= app.atrWlk[18] && app.atrWlkCnt[18] > 0)
		{
			if (x > mapX + KEY_DIR_3 || x + sizX < mapX || y > mapY + 60 || y + sizY < mapY + KEY_DIR_18)
				return -1;
		}
		else if (toti <= app.atrWlk[19] && app.atrWlkCnt[19] > 0)
		{
			if (x > mapX + 60 || x + sizX < mapX + KEY_DIR_18 || y > mapY + 60 || y + sizY < mapY + KEY_DIR_18)
				return -1;
		}
		return toti;
	}
	/// <summary>
	/// Mode 0 also stores the landing position when a jump is allowed.
	/// </summary>
	int ply_jump_chk(GameLib app, int x, int y, sbyte vec)	/* プレイヤージャンプ可能判定チェック */
	{
		return ply_jump_chk_sub(app, x, y, vec, 0);
	}
	/// <summary>
	/// Returns -1 during the player-0 effect or when no drop is found, -2 for a wall or edge, -3
	/// when a character is in the path, 1 for a jump over a raised wall cell onto lower ground, 2
	/// when both front corners face a lower cell at equal stored heights.
	/// </summary>
	public int ply_jump_chk_sub(GameLib app, int x, int y, sbyte vec, int mode)
	{
		int cpx_t2,cpy_t2,i,fly_on,dat_mem,map_x,map_y,cnt_now,chk_x,chk_y;
		int[] ofy = new int[2];
		int
		wkc_cnt,wkc_uwa,atrX,atrY;

		long hit_ret = -1;

		if (app.plyIdx == 0 && app.ply_efe_num >= 0)
		{
			return -1;
		}

		atrX = app.gchr_atr_size_x[app.plyIdx] - 1;/*	マップアトリビュート大きさ幅 − 1	*/
		atrY = app.gchr_atr_size_y[app.plyIdx] - 1;/*	マップアトリビュート大きさ高さ − 1	*/

		wkc_uwa = wkc_cnt = chk_x = chk_y = map_x = map_y = 0;
		for (i = 0; i < 2; i++)
		{
			cpx_t2 = x;
			cpy_t2 = y;
			cnt_now = wkc_cnt = 1;
			switch (move_point_tbl[vec][i])
			{
				case 1:
					cpx_t2 += atrX;
					break;
				case 2:
					cpy_t2 += atrY;
					break;
				case 3:
					cpx_t2 += atrX;
					cpy_t2 += atrY;
					break;
			}

			map_x = cpx_t2 / 60;
			map_y = cpy_t2 / 60;
			chk_x = cpx_t2;
			chk_y = cpy_t2;
			if (cpx_t2 < 0 || cpy_t2 < 0 || map_over_chk(app, app.plyIdx, map_x, map_y))
				break;
			dat_mem = app.map_data[map_x][map_y] & 0xFFF;
			// Blocks when atrWlk[20] holds the literal 599, the attribute is above atrWlk[20], or
			// an even vec meets a wall attribute.
			if (app.atrWlk[20] == 599 || dat_mem > app.atrWlk[20] || ((vec & 1) == 0 && dat_mem >= app.atrWlk[1]))
			{
				hit_ret = -2;
				break;
			}

			fly_on = app.map_dat_height[map_x][map_y] & 0x000F;

			ofy[i] = app.gchr_height[app.plyIdx][move_point_tbl[vec][i]];

			if (ofy[i] != fly_on)
			{
				fly_on = ofy[i] - fly_on;

				if (fly_on < 0)		/*	前と高さが違ってたら	*/
				{
					if ((vec & 1) != 1 || dat_mem < app.atrWlk[1] || dat_mem > app.atrWlk[20])
					{
						hit_ret = -1;
						break;
					}

					// Scans one, then two cells ahead of the object position: wall cells up to
					// atrWlk[20] extend the scan, a cell lower than the corner height counts in
					// wkc_uwa, anything else fails.
					while (true)
					{
						hit_ret = 0;
						int hosei_x = app.gchr_object_x[app.plyIdx];
						int hosei_y = app.gchr_object_y[app.plyIdx];
						if (i > 0)
						{
							hosei_x += jmp_chk_hosei_tbl[vec][0];
							hosei_y += jmp_chk_hosei_tbl[vec][1];
						}
						chk_x = muki_pos_get(app, 0, (short)hosei_x, vec, 60 * cnt_now);
						chk_y = muki_pos_get(app, 1, (short)hosei_y, vec, 60 * cnt_now);
						map_x = chk_x / 60;
						map_y = chk_y / 60;
						if (chk_x < 0 || chk_y < 0 || map_over_chk(app, app.plyIdx, map_x, map_y))
						{
							hit_ret = -2;
							break;
						}
						dat_mem = app.map_data[map_x][map_y] & 0xFFF;
						if (dat_mem >= app.atrWlk[1])
						{
							if (dat_mem <= app.atrWlk[20])
							{
								cnt_now++;
								if (cnt_now <= 2)
									continue;
							}
							hit_ret = -2;
							break;
						}
						if (ofy[i] - (app.map_dat_height[map_x][map_y] & 0x000F) > 0)
						{
							wkc_uwa++;
							break;
						}
						hit_ret = -1;
						break;
					}
					if (hit_ret < 0)
						break;

					chk_x = muki_pos_get(app, 0, (short)cpx_t2, vec, 60 * (cnt_now - 1));
					chk_y = muki_pos_get(app, 1, (short)cpy_t2, vec, 60 * (cnt_now - 1));
					// wkc_uwa % 10 reaches 2 only after both corners found the lower cell beyond;
					// wkc_cnt then holds the landing distance in cells.
					if (wkc_uwa % 10 == 2)
					{
						wkc_cnt = cnt_now;
						hit_ret = 1;
					}
				}
				else
				{
					// Tens of wkc_uwa count corners facing a lower cell; the second sets result 2.
					if (wkc_uwa / 10 == 1)
					{
						hit_ret = 2;
					}
					wkc_uwa += 10;
				}
			}

			// Probes four points KEY_DIR_3 apart from the checked position for characters.
			for (cnt_now = 0; cnt_now < 4; cnt_now++)
			{
				cpx_t2 = muki_pos_get(app, 0, (short)chk_x, vec, KEY_DIR_3 * cnt_now);
				cpy_t2 = muki_pos_get(app, 1, (short)chk_y, vec, KEY_DIR_3 * cnt_now);
				if (chr_hit_chk(app, app.plyIdx, (short)cpx_t2, (short)cpy_t2, 0) >= 0)
				{
					hit_ret = -3;
					break;
				}
			}
			if (hit_ret == -3)
				break;
		}

		if (hit_ret == 2 && ofy[0] != ofy[1])
		{
			hit_ret = -1;
		}

		if (hit_ret > 0 && mode == 0)
		{
			// The player's landing pair sits at (plyIdx+1)*2, e.g. slots 2 and 3 for index 0;
			// slots 0 and 1 go to other characters in chr_throw_chk.
			app.ply_act_mov_pos[(app.plyIdx + 1) * 2] = muki_pos_get(app, 0, app.gchr_object_x[app.plyIdx], vec, 60 * wkc_cnt);
			app.ply_act_mov_pos[(app.plyIdx + 1) * 2 + 1] = muki_pos_get(app, 1, app.gchr_object_y[app.plyIdx], vec, 60 * wkc_cnt);
		}
		return (int)hit_ret;
	}
	/// <summary>
	/// On result 1 copies throw_chk_pos into ply_act_mov_pos: characters 0 and 1 into their own
	/// pair at (num+1)*2, others into shared slots 0 and 1.
	/// </summary>
	int chr_throw_chk(GameLib app, int num, int masu, int ofsy)
	{
		int ans = chr_throw_chk_sub(app, num, masu, ofsy, app.plyIdx);
		if (ans == 1)
		{
			if (num < 2)
			{
				app.ply_act_mov_pos[(num + 1) * 2] = app.throw_chk_pos[0];
				app.ply_act_mov_pos[(num + 1) * 2 + 1] = app.throw_chk_pos[1];
			}
			else
			{
				app.ply_act_mov_pos[0] = app.throw_chk_pos[0];
				app.ply_act_mov_pos[1] = app.throw_chk_pos[1];
			}
		}
		return ans;
	}
}
