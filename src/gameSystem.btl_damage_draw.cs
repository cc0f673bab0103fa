/*
 * Each frame, walks a table of pending requests and draws, above each target character, either a
 * number or a pair of patterns. On the first frame a request draws, it applies its signed amount
 * to the target's written HP or SP values, starts hit animations and updates counters. Each row of
 * req_dam_tbl holds a target index (0), a second index (1), a kind code (2), a countdown (3), a
 * start delay (4), an offset slot (5) and a frame count (7). dam_draw counts these down until the
 * row expires and is reset to -1 for reuse. hako_break_chk starts a fixed animation, alpha and
 * speed sequence for one qualifying enemy, and atk_hani_chg_soubi_chk tests a character against
 * groups of chr_soubi_chk IDs.
 */
using UnityEngine;
public partial class gameSystem
{
	/// <summary>
	/// Indexed by scr_hensu[269 + target] for players and by 8 plus the enemy offset for enemies. A
	/// player value of 6 selects animation 7 instead of 4, and an enemy value of 2 allows animation
	/// 6 when scr_hensu[317] is 87 or 94.
	/// </summary>
	public byte[] cobj_ani_type = null;


	/// <summary>
	/// Vertical offsets indexed by 14 minus the countdown, so entries 0 to 14 are read.
	/// </summary>
	private sbyte[] dam_move = null;

	/// <summary>
	/// Indexed by 10 minus the countdown for kinds 11 to 14, which needs a countdown between 0 and
	/// 10.
	/// </summary>
	private sbyte[] up_move = null;

	/// <summary>
	/// Pairs of x and y offsets, with the pair chosen by slot 5 times 2.
	/// </summary>
	private sbyte[] multi_dam_pos = null;

	private void dam_draw(GameLib app)
	{
		int dam_x = 0;
		int dam_y = 0;
		int keta = 0;
		int dam_val = 0;
		int multi_ofx = 0;
		// Becomes true if any row is active this frame; the cleanup loop at the end runs only
		// while it stays false.
		app.draw_dam_num_chk = false;
		for (int i = 0; i < app.dam_req_idx_max; i++)
		{
			if (app.req_dam_tbl[i][0] == -1 || app.req_dam_tbl[i][3] == -1)
			{
				continue;
			}
			app.draw_dam_num_chk = true;
			// A row whose target already has HP at or below zero is cancelled without drawing:
			// countdown and slot 6 become -1 and the delay becomes 0.
			if (app.btl_chr_hp[app.req_dam_tbl[i][0]] <= 0)
			{
				app.req_dam_tbl[i][3] = -1;
				app.req_dam_tbl[i][6] = -1;
				app.req_dam_tbl[i][4] = 0;
			}
			else if (app.req_dam_tbl[i][4] == 0)
			{
				// Kind 9 draws nothing. It sets bit 512 in other_flg and frees the row through its
				// target index, so the row is skipped from the next frame on.
				if (app.req_dam_tbl[i][2] == 9)
				{
					app.other_flg |= 512;
					app.req_dam_tbl[i][0] = -1;
					app.req_dam_tbl_num[i] = 0;
					app.req_dam_tbl[i][2] = 0;
				}
				else
				{
					// dam_y sits half the scaled height above the base y; for example, height 100
					// at scale 1.5 gives (int)150 >> 1 = 75.
					dam_x = pos_x_get(app, app.req_dam_tbl[i][0], app.btl_chr_cen_x[app.req_dam_tbl[i][0]]) + shared_data.btl_scr_ofs_x - screen_ofx;
					dam_y = pos_y_get(app, app.req_dam_tbl[i][0], app.btl_chr_down_y[app.req_dam_tbl[i][0]]) - ((int)((float)app.btl_chr_height[app.req_dam_tbl[i][0]] * app.btl_chr_scale[app.req_dam_tbl[i][0], 0]) >> 1);
					// With flag bit 0x2000000 set, the unscaled height is used instead.
					if ((app.btl_chr_flg2[app.req_dam_tbl[i][0]] & 0x2000000) != 0)
					{
						dam_y = pos_y_get(app, app.req_dam_tbl[i][0], app.btl_chr_down_y[app.req_dam_tbl[i][0]]) - (app.btl_chr_height[app.req_dam_tbl[i][0]] >> 1);
					}
					// Enemies whose monster_dat_tbl type is 4 or 6 and which carry flag 0x400000
					// have the position moved down by their full height.
					if (app.req_dam_tbl[i][0] >= app.btl_ply_max && (app.monster_dat_tbl[app.req_dam_tbl[i][0] - app.btl_ply_max][1] == 4 || app.monster_dat_tbl[app.req_dam_tbl[i][0] - app.btl_ply_max][1] == 6) && (app.btl_chr_flg2[app.req_dam_tbl[i][0]] & 0x400000) != 0)
					{
						dam_y += app.btl_chr_height[app.req_dam_tbl[i][0]];
					}
					// Only the magnitude is drawn. The sign picks the branch: negative lowers HP
					// or SP, positive raises it, and zero draws patterns chosen by kind.
					dam_val = app.req_dam_tbl_num[i];
					if (dam_val < 0)
					{
						dam_val *= -1;
					}
					if (app.req_dam_tbl_num[i] < 0)
					{
						if (app.req_dam_tbl[i][2] != 22 && app.req_dam_tbl[i][0] >= app.btl_ply_max)
						{
							app.dam_bar_write_flg[app.req_dam_tbl[i][0] - app.btl_ply_max] = true;
							// This sits outside the first-frame check, so it is called on every
							// frame the row draws.
							Update_Counter(app, 1103, dam_val);
						}
						keta = kazu_keta_get(app, dam_val);
						// Integer division truncates, so an x entry of 8 with 3 digits gives 8/4*3
						// = 6, while -6 gives -1*3 = -3.
						multi_ofx = multi_dam_pos[app.req_dam_tbl[i][5] * 2] / 4 * keta;
						int multi_ofy = multi_dam_pos[app.req_dam_tbl[i][5] * 2 + 1];
						int kazu_col = 0;
						if (app.req_dam_tbl[i][2] == 6)
						{
							kazu_col = 2;
						}
						if (app.req_dam_tbl[i][2] != 22)
						{
							// Fewer than 4 digits, or either auto flag, draws a static number
							// lifted by dam_move. Otherwise btl_kazu_ani_draw receives the row
							// index i.
							if (keta < 4 || app.btl_auto_flg || app.btl_auto_flg_chg_chk_flg)
							{
								// Clamping to 14 keeps 14 - countdown from going negative; a
								// countdown of 20 becomes 14 and reads dam_move[0].
								if ((int)app.req_dam_tbl[i][3] > 14)
								{
									app.req_dam_tbl[i][3] = 14;
									app.req_dam_tbl[i][6] = app.req_dam_tbl[i][3];
								}
								draw_btl_kazu_img(app, dam_val, 1, dam_x + multi_ofx, dam_y - 30 - (int)dam_move[14 - app.req_dam_tbl[i][3]] + multi_ofy, kazu_col, 0, 0);
							}
							else
							{
								btl_kazu_ani_draw(app, i, dam_x + multi_ofx, dam_y + 5 + multi_ofy, keta, kazu_col, 0);
							}
						}
						// In auto battle, a countdown of 2 drops to 0, so the decrement below
						// expires the row on this frame.
						if (app.btl_auto_flg && app.req_dam_tbl[i][3] == 2)
						{
							app.req_dam_tbl[i][3] = 0;
						}
						// Slot 7 is 0 only on the row's first drawn frame, so the effects below
						// happen once per request.
						if (app.req_dam_tbl[i][7] == 0)
						{
							if (app.req_dam_tbl[i][0] < app.btl_ply_max)
							{
								if (app.req_dam_tbl[i][2] != 22)
								{
									Update_Counter(app, 1010, dam_val);
								}
								if (app.req_dam_tbl[i][2] != 21)
								{
									if (cobj_ani_type[0 + app.scr_hensu[269 + app.req_dam_tbl[i][0]]] == 6)
									{
										btl_animation_req(app.scr_hensu[269 + app.req_dam_tbl[i][0]], 7, 0.05f, 1);
									}
									else
									{
										btl_animation_req(app.scr_hensu[269 + app.req_dam_tbl[i][0]], 4, 0.05f, 1);
									}
								}
							}
							else if (app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94)
							{
								if (cobj_ani_type[8 + (app.req_dam_tbl[i][0] - app.btl_ply_max)] == 2)
								{
									btl_emy_animation_req(app.req_dam_tbl[i][0] - app.btl_ply_max, 6, 0.05f, 1);
								}
							}
							else
							{
								btl_emy_animation_req(app.req_dam_tbl[i][0] - app.btl_ply_max, 6, 0.05f, 1);
							}
							// Kinds other than 21, 8 and 18 add one to the combo count, or two
							// when chr_soubi_chk on slot 1 with 99 is nonzero, capped at 999. The
							// maximum is recorded only while the head of btl_act_que_tbl is a
							// player.
							if (app.req_dam_tbl[i][2] != 21 && app.req_dam_tbl[i][2] != 8 && app.req_dam_tbl[i][2] != 18)
							{
								app.skl_combo_draw_num_sub++;
								if (chr_soubi_chk(app, app.req_dam_tbl[i][1], 99) != 0)
								{
									app.skl_combo_draw_num_sub++;
								}
								if (app.skl_combo_draw_num_sub > 999)
								{
									app.skl_combo_draw_num_sub = 999;
								}
								app.skl_combo_num_flg = true;
								app.dam_draw_num++;
								if (app.btl_act_que_tbl[0] < app.btl_ply_max && app.skl_combo_draw_num_max < app.skl_combo_draw_num_sub)
								{
									app.skl_combo_draw_num_max = app.skl_combo_draw_num_sub;
									Update_Counter(app, 1012, app.skl_combo_draw_num_max);
								}
							}
							// Kinds 1, 18 and 10 skip HP, and HP changes only while the written HP
							// is still positive.
							if (app.req_dam_tbl[i][2] != 1 && app.req_dam_tbl[i][2] != 18 && app.req_dam_tbl[i][2] != 10)
							{
								if (app.btl_chr_hp_write[app.req_dam_tbl[i][0]] > 0)
								{
									app.btl_chr_hp_write[app.req_dam_tbl[i][0]] += (int)app.req_dam_tbl_num[i];
									if (app.btl_chr_hp_write[app.req_dam_tbl[i][0]] <= 0)
									{
										// Reaching zero leaves 1 HP for kind 8 or when
										// non_death_chk is nonzero. Otherwise, if the target is
										// the actor at the queue head during bcombo_ply_flg, the
										// combo index jumps to its maximum.
										if (app.req_dam_tbl[i][2] == 8 || non_death_chk(app, app.req_dam_tbl[i][0]) != 0)
										{
											app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = 1;
										}
										else if (app.req_dam_tbl[i][0] == app.btl_act_que_tbl[0] && app.bcombo_ply_flg)
										{
											app.bcombo_num_idx = app.bcombo_num_max;
										}
									}
									// When scr_hensu[317] is 101, enemy damage adds up in
									// btl_total_dam. A new record is stored through slong_set at
									// 1079, and the enemy's HP is refilled to max, so it never
									// falls.
									if (app.req_dam_tbl[i][0] >= app.btl_ply_max && app.scr_hensu[317] == 101)
									{
										app.btl_total_dam += app.req_dam_tbl_num[i] * -1;
										if (slong_get(app, app.scr_hensu, 1079) < app.btl_total_dam)
										{
											slong_set(app, app.scr_hensu, 1079, app.btl_total_dam);
											if (app.btl_total_dam >= 100000000)
											{
												app.scr_flg[193] = 1;
											}
											app.scr_flg[194] = 1;
											trophy_data_chk(app, 1079);
										}
										app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = app.btl_chr_hp_max[app.req_dam_tbl[i][0]];
									}
								}
							}
							else if (app.req_dam_tbl[i][2] == 1 || app.req_dam_tbl[i][2] == 18)
							{
								// Kinds 1 and 18 lower written SP and floor it at 0; negative kind
								// 10 changes neither value.
								app.btl_chr_sp_write[app.req_dam_tbl[i][0]] += (int)app.req_dam_tbl_num[i];
								if (app.btl_chr_sp_write[app.req_dam_tbl[i][0]] < 0)
								{
									app.btl_chr_sp_write[app.req_dam_tbl[i][0]] = 0;
								}
							}
						}
					}
					else if (app.req_dam_tbl_num[i] > 0)
					{
						if (app.req_dam_tbl[i][2] == 1 || app.req_dam_tbl[i][2] == 10)
						{
							// Shift binds looser than subtraction, so this is (10 - countdown) *
							// 2; a countdown of 7 lifts the number 6 pixels.
							draw_btl_kazu_img(app, dam_val, 1, dam_x, dam_y - (10 - (int)app.req_dam_tbl[i][3] << 1), 3, 0, 0);
							if (app.req_dam_tbl[i][7] == 0)
							{
								// Raised SP is capped at the maximum.
								app.btl_chr_sp_write[app.req_dam_tbl[i][0]] += (int)app.req_dam_tbl_num[i];
								if (app.btl_chr_sp_write[app.req_dam_tbl[i][0]] > app.btl_chr_sp_max[app.req_dam_tbl[i][0]])
								{
									app.btl_chr_sp_write[app.req_dam_tbl[i][0]] = app.btl_chr_sp_max[app.req_dam_tbl[i][0]];
								}
							}
						}
						else
						{
							draw_btl_kazu_img(app, dam_val, 1, dam_x, dam_y - (10 - (int)app.req_dam_tbl[i][3] << 1), 1, 0, 0);
							// Written HP is raised only while positive, so a character at 0 stays
							// at 0; the cap at max comes after the branches.
							if (app.req_dam_tbl[i][0] >= app.btl_ply_max && app.btl_chr_hp_write[app.req_dam_tbl[i][0]] > 0)
							{
								app.dam_bar_write_flg[app.req_dam_tbl[i][0] - app.btl_ply_max] = true;
							}
							if (app.req_dam_tbl[i][7] == 0 && app.req_dam_tbl[i][2] != 1 && app.req_dam_tbl[i][2] != 10 && app.btl_chr_hp_write[app.req_dam_tbl[i][0]] > 0)
							{
								app.btl_chr_hp_write[app.req_dam_tbl[i][0]] += (int)app.req_dam_tbl_num[i];
							}
						}
					}
					else if (app.req_dam_tbl[i][2] == 3)
					{
						// The offset slot is added without scaling, and y changes by 4 per frame.
						draw_ptn_sub(app, 387, dam_x - 110 + (int)multi_dam_pos[app.req_dam_tbl[i][5] * 2], dam_y + 8 - (10 - (int)app.req_dam_tbl[i][3]) * 4 + (int)multi_dam_pos[app.req_dam_tbl[i][5] * 2 + 1], 65, 65, 0);
					}
					else if (app.req_dam_tbl[i][2] == 11)
					{
						// Kinds 11 to 14 pair pattern 116 with one of 112 to 115, lifted by
						// up_move.
						draw_ptn_sub(app, 116, dam_x, dam_y - (int)up_move[10 - app.req_dam_tbl[i][3]], 62, 62, 0);
						draw_ptn_sub(app, 114, dam_x - 28, dam_y - (int)up_move[10 - app.req_dam_tbl[i][3]], 72, 72, 0);
					}
					else if (app.req_dam_tbl[i][2] == 12)
					{
						draw_ptn_sub(app, 116, dam_x, dam_y - (int)up_move[10 - app.req_dam_tbl[i][3]], 62, 62, 0);
						draw_ptn_sub(app, 112, dam_x - 28, dam_y - (int)up_move[10 - app.req_dam_tbl[i][3]], 72, 72, 0);
					}
					else if (app.req_dam_tbl[i][2] == 13)
					{
						draw_ptn_sub(app, 116, dam_x, dam_y - (int)up_move[10 - app.req_dam_tbl[i][3]], 62, 62, 0);
						draw_ptn_sub(app, 115, dam_x - 28, dam_y - (int)up_move[10 - app.req_dam_tbl[i][3]], 72, 72, 0);
					}
					else if (app.req_dam_tbl[i][2] == 14)
					{
						draw_ptn_sub(app, 116, dam_x, dam_y - (int)up_move[10 - app.req_dam_tbl[i][3]], 62, 62, 0);
						draw_ptn_sub(app, 113, dam_x - 28, dam_y - (int)up_move[10 - app.req_dam_tbl[i][3]], 72, 72, 0);
					}
					else if (app.req_dam_tbl[i][2] == 15)
					{
						// Kinds 15 to 18 pair pattern 117 with one of 112 to 115, with y growing
						// by 3 each frame as the countdown falls.
						draw_ptn_sub(app, 117, dam_x, dam_y - 30 + (10 - (int)app.req_dam_tbl[i][3]) * 3, 62, 62, 0);
						draw_ptn_sub(app, 114, dam_x - 28, dam_y - 30 + (10 - (int)app.req_dam_tbl[i][3]) * 3, 72, 72, 0);
					}
					else if (app.req_dam_tbl[i][2] == 16)
					{
						draw_ptn_sub(app, 117, dam_x, dam_y - 30 + (10 - (int)app.req_dam_tbl[i][3]) * 3, 62, 62, 0);
						draw_ptn_sub(app, 112, dam_x - 28, dam_y - 30 + (10 - (int)app.req_dam_tbl[i][3]) * 3, 72, 72, 0);
					}
					else if (app.req_dam_tbl[i][2] == 17)
					{
						draw_ptn_sub(app, 117, dam_x, dam_y - 30 + (10 - (int)app.req_dam_tbl[i][3]) * 3, 62, 62, 0);
						draw_ptn_sub(app, 115, dam_x - 28, dam_y - 30 + (10 - (int)app.req_dam_tbl[i][3]) * 3, 72, 72, 0);
					}
					else if (app.req_dam_tbl[i][2] == 18)
					{
						draw_ptn_sub(app, 117, dam_x, dam_y - 30 + (10 - (int)app.req_dam_tbl[i][3]) * 3, 62, 62, 0);
						draw_ptn_sub(app, 113, dam_x - 28, dam_y - 30 + (10 - (int)app.req_dam_tbl[i][3]) * 3, 72, 72, 0);
					}
					else if (app.req_dam_tbl[i][2] == 19)
					{
						draw_ptn_sub(app, 110, dam_x - 85 + (int)multi_dam_pos[app.req_dam_tbl[i][5] * 2], dam_y + 8 - (10 - (int)app.req_dam_tbl[i][3]) * 3 + (int)multi_dam_pos[app.req_dam_tbl[i][5] * 2 + 1], 55, 55, 0);
						// On the final frame (countdown 0), a player at the queue head gains one
						// twentieth of max SP; max 200 gives 10. The capped value is copied to
						// btl_chr_sp and to scr_hensu[410 + slot].
						if (app.req_dam_tbl[i][3] == 0 && app.btl_act_que_tbl[0] < app.btl_ply_max)
						{
							app.btl_chr_sp_write[app.btl_act_que_tbl[0]] += app.btl_chr_sp_max[app.btl_act_que_tbl[0]] / 20;
							if (app.btl_chr_sp_write[app.btl_act_que_tbl[0]] > app.btl_chr_sp_max[app.btl_act_que_tbl[0]])
							{
								app.btl_chr_sp_write[app.btl_act_que_tbl[0]] = app.btl_chr_sp_max[app.btl_act_que_tbl[0]];
							}
							app.btl_chr_sp[app.btl_act_que_tbl[0]] = app.btl_chr_sp_write[app.btl_act_que_tbl[0]];
							app.scr_hensu[410 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] = (short)app.btl_chr_sp[app.btl_act_que_tbl[0]];
						}
					}
					else
					{
						draw_ptn_sub(app, 386, dam_x - 90 + (int)multi_dam_pos[app.req_dam_tbl[i][5] * 2], dam_y - (10 - (int)app.req_dam_tbl[i][3]) * 2 + (int)multi_dam_pos[app.req_dam_tbl[i][5] * 2 + 1], 60, 60, 0);
					}
					// Every branch ends by clamping written HP to 0 through max, with
					// non_death_chk turning 0 into 1.
					if (app.btl_chr_hp_write[app.req_dam_tbl[i][0]] <= 0)
					{
						app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = 0;
						if (non_death_chk(app, app.req_dam_tbl[i][0]) != 0)
						{
							app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = 1;
						}
					}
					if (app.btl_chr_hp_write[app.req_dam_tbl[i][0]] > app.btl_chr_hp_max[app.req_dam_tbl[i][0]])
					{
						app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = app.btl_chr_hp_max[app.req_dam_tbl[i][0]];
					}
				}
				// After the countdown passes zero, the row is reset and all six btl_dam_moji
				// entries for row i are cleared.
				app.req_dam_tbl[i][3]--;
				app.req_dam_tbl[i][7]++;
				if (app.req_dam_tbl[i][3] < 0)
				{
					app.req_dam_tbl[i][3] = -1;
					app.req_dam_tbl[i][7] = 0;
					app.req_dam_tbl[i][4] = 0;
					for (int j = 0; j < 6; j++)
					{
						app.btl_dam_moji[i][j][0] = -1;
						app.btl_dam_moji[i][j][1] = -1;
						app.btl_dam_moji[i][j][2] = 0;
					}
				}
			}
			else
			{
				// The delay counts down before a row draws; the countdown does not move during it.
				app.req_dam_tbl[i][4]--;
			}
		}
		if (app.draw_dam_num_chk)
		{
			return;
		}
		for (int k = 0; k < app.btl_chr_max; k++)
		{
			if (app.btl_chr_hp_write[k] > 0 && app.btl_chr_stat_chg_flg[k] != 0)
			{
				app.btl_chr_stat_chg_flg[k] = 0;
			}
		}
	}

	/// <summary>
	/// Acts only on an enemy index whose monster_dat_tbl[..][19] has bit 0x100, while takara_op_end
	/// is false and btl_emy_no is at least 130. It then sets enemy animations, plays "wait00" when
	/// the object exists, sets alpha, copies takara_spd into agility, clears takara_num and sets a
	/// 30-frame wait.
	/// </summary>
	private void hako_break_chk(GameLib app, int idx)
	{
		if (idx >= app.btl_ply_max && (app.monster_dat_tbl[idx - app.btl_ply_max][19] & 0x100) != 0 && !app.takara_op_end && app.btl_emy_no[idx - app.btl_ply_max] >= 130)
		{
			btl_emy_animation_req(5, 5, 0f, 0);
			if (GSYS.cobj_data_obj[8 + idx - app.btl_ply_max] != null)
			{
				GSYS.cobj_data_obj[8 + idx - app.btl_ply_max].animation.Play("wait00");
			}
			btl_emy_animation_req(idx - app.btl_ply_max, 3, 0f, 0);
			btl_chr_alpha_req_set(app, app.btl_ply_max + 5, 0, 5, 10);
			app.btl_chr_agl[idx] = app.takara_spd;
			app.takara_num = 0;
			app.takara_op_ani_wait = 30;
		}
	}

	/// <summary>
	/// Mode 0, 1 or 2 tests one group of IDs, and -1 tests all three. The result is 1 if any check
	/// is nonzero, and 0 otherwise or for any other mode.
	/// </summary>
	private int atk_hani_chg_soubi_chk(GameLib app, int idx, int mode)
	{
		int result = 0;
		if (mode == -1 || mode == 0)
		{
			if (chr_soubi_chk(app, idx, 81) != 0 || chr_soubi_chk(app, idx, 101) != 0 || chr_soubi_chk(app, idx, 121) != 0 || chr_soubi_chk(app, idx, 141) != 0)
			{
				result = 1;
			}
		}
		if (mode == -1 || mode == 1)
		{
			if (chr_soubi_chk(app, idx, 83) != 0 || chr_soubi_chk(app, idx, 103) != 0 || chr_soubi_chk(app, idx, 123) != 0 || chr_soubi_chk(app, idx, 143) != 0 || chr_soubi_chk(app, idx, 108) != 0)
			{
				result = 1;
			}
		}
		if (mode == -1 || mode == 2)
		{
			if (chr_soubi_chk(app, idx, 82) != 0 || chr_soubi_chk(app, idx, 102) != 0 || chr_soubi_chk(app, idx, 122) != 0 || chr_soubi_chk(app, idx, 142) != 0 || chr_soubi_chk(app, idx, 126) != 0)
			{
				result = 1;
			}
		}
		return result;
	}
}
