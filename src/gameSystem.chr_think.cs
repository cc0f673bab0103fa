/*
 * Runs the per-tick thinking for game characters held in parallel arrays on GameLib, indexed by
 * character number. gctrl_gchr_think first decides whether a character is processed this tick. It
 * then advances any motion in progress (travel, bounce, rotation, the "pru" alternation), and once
 * the character is at rest, takes the next step of its move route. The other methods support this:
 * map_data_get reads the tile hit value, and map_hit_get adjusts it for the player. That
 * adjustment uses fixed floors, kakoi enclosures registered through kakoi_init/kakoi_req, and ship
 * or airship modes, while separate checks test where a vehicle may land.
 */
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Read by sai_change_set: the row is chosen by gchr_spc minus 5, the column by gchr_image_num
	/// minus 86.
	/// </summary>
	sbyte[][] saikoro_ptn_chg_tbl;

	/// <summary>
	/// Returns 1 whenever the character is skipped early. Otherwise it returns c, which is 0 unless
	/// set by ply_act_go, gctrl_gchr_move_add or the player step branch, and is zeroed again by
	/// key-change handling.
	/// </summary>
	int gctrl_gchr_think(GameLib app, int num, int flg)
	{
		sbyte	w_muki, move_muki = 0;
		int	h, r, c, w, h_level = 1;
		bool	f_muki_chg;

		r = 0;
		f_muki_chg = true;
		// r == 1 marks a skip; here for a type-1 NPC (index 2 or above) that is not the acting
		// character and for which scroll_area_chk returns 0.
		if(num >= 2 && app.gchr_move_type[num] != 9 && app.gchr_char_type[num] == 1 && app.ply_act_num != num && scroll_area_chk(app,app.gchr_x[num],app.gchr_y[num]) == 0)
			r = 1;
		// Off-screen characters without flag 0x10000 are thinned to every other tick, and this
		// overrides the test above. When the low bit of game_think_cnt equals num's low bit the
		// character is skipped; e.g. num 3 is skipped on odd counts and runs on even ones.
		if(app.gchr_move_type[num] != 9 && (app.gchr_flg[num] & 0x10000) == 0 && app.gchr_atr_type[num] != 1 && !chk_scr_area(app,num,app.gchr_x[num],app.gchr_y[num],KEY_ALL_WORK_IDX,0))
		{
			if(((int)((app.game_think_cnt & 0x1)) == (int)((num & 0x1))))
				r = 1;
			else
				r = -1;
		}

		// h is this character's move route index; -1 means no route, and every route access below
		// is guarded by h != -1.
		h = move_chr_chk(app,num);
		// Also skip a character whose life check fails, or one that is off screen with no route,
		// flag 0x2000 clear and move_type other than 5.
		if (r == 1 ||  !(gchr_chk_life(app, num)) ||
			(((app.gchr_flg[num] & 0x2000) == 0 && h == (-1)) && ((app.gchr_move_type[num] != 5) &&
															!(chk_scr_area(app, num, app.gchr_x[num], app.gchr_y[num], KEY_ALL_WORK_IDX, 0)))))
		{
			// A skip with a pending out count clears that count, sets KEY_DIR_4 in the flags and
			// loads the think count.
			if(0 < app.gchr_out_cnt[num])
			{
				app.gchr_flg[num] |= KEY_DIR_4;
				app.gchr_think_cnt[num] = KEY_ALL_WORK_IDX;
				app.gchr_out_cnt[num] = 0;
			}
			return(1);
		} else {
			// Keep the pre-move position for all but move_type 5 characters.
			if(app.gchr_move_type[num] != 5)
			{
				app.gchr_bef_x[num] = app.gchr_x[num];
				app.gchr_bef_y[num] = app.gchr_y[num];
			}
		}

		c = 0;

		h_level = 1;
		// Wide characters (collision width above one 60-pixel cell) with an image number below
		// KEY_SENSOR_INIT use level 2 in gctrl_gchr_move.
		if(app.gchr_image_num[num] < KEY_SENSOR_INIT && app.gchr_atr_size_x[num] > 60)
			h_level = 2;

		if(app.ply_act_flg > 0)
		{
			// During a player action only some characters run: flag 10 drops every NPC but the
			// acting one.
			if(app.ply_act_flg == 10 && num >= 2 && app.ply_act_num != num)
				return(1);
			// With bits 0x30 of scr_hensu[1434] set, both the acting character and the player run,
			// except when flag 11 applies to index 0 or 1.
			if((app.ply_act_flg != 11 || num >= 2) && (app.scr_hensu[1434]&0x30)!=0)
			{
				if(num != app.ply_act_num && num != app.plyIdx)
				return(1);
			}
			else
			{
				// Otherwise only the acting character runs, unless flag 11 is paired with
				// move_masu_flg 2. Flag 11 still drops indexes 2 and up.
				if( app.ply_act_flg != 11 || app.move_masu_flg != 2 )
				{
					if(num != app.ply_act_num)
						return(1);
				}
				if(app.ply_act_flg == 11 && num >= 2)
					return (1);
			}
			
			//車用処理
			c = ply_act_go(app,num);
		} else if((app.ply_efe_num >= 3 && app.ply_efe_num <= 5) && app.ply_efe_cnt >= 0) {
			// While player effect 3 to 5 is active, only the player thinks.
			if(num != app.plyIdx)
				return(1);
		} else {
			// move_type 5 acts only while plyDth is 0. With positive speed it moves in
			// gchr_move_muki once its think count reaches 0, otherwise counting down and clamped
			// at 0. A speed of 0 or less goes to mov_flor_flg_chk.
			if(app.gchr_move_type[num] == 5)
			{
				//主人公依存
				if(app.plyDth == 0)
				{
					w = app.gchr_spd[num];
					if(w > 0)
					{
						if(app.gchr_think_cnt[num] == 0)
						{
							gctrl_gchr_move(app,num,app.gchr_move_muki[num],(short)w,3,app.gchr_spd[num],h_level);
						} else {
							app.gchr_think_cnt[num]--;
							if(app.gchr_think_cnt[num] < 0)
								app.gchr_think_cnt[num] = 0;
						}
					} else {
						mov_flor_flg_chk(app,num);
					}
				}
			} else {
				//動作フラグチェック
				if(((num == app.plyIdx) && ((app.ply_fmov_x[num] != app.gchr_object_x[num] * 0x10000) ||
						(app.ply_fmov_y[num] != app.gchr_object_y[num] * 0x10000))) ||
					((num != app.plyIdx) && ((app.gchr_x[num] != app.gchr_object_x[num]) || (app.gchr_y[num] != app.gchr_object_y[num]))) ||
																		(app.gchr_old_z[num] != 0) ||
																		(app.gchr_add_pru_cnt[num] != 0) ||
																		(app.gchr_rot_add[num] != 0)
				)
				{
					// This branch is taken while the character is still in motion. For the player,
					// ply_fmov holds 16.16 fixed point, hence the target times 0x10000; other
					// characters compare whole pixels. An active bounce, pru or rotation also
					// counts as motion, and facing changes are held off until it ends.
					f_muki_chg = false;
					//移動関連
					if(num == app.plyIdx && app.sys_save[KEY_DIR_16] == 0 && (app.ply_next_pos_key != 0))
					{
						// Absolute distance to the queued next position per axis. Once an axis is
						// closer than one speed step, the key bits this code uses for that axis
						// are dropped: 0xC0 for x, 0x9 for y.
						if((app.ply_next_pos_x - app.gchr_x[num]) < 0)
							w = -(app.ply_next_pos_x - app.gchr_x[num]);
						else
							w = (app.ply_next_pos_x - app.gchr_x[num]);
						if((app.ply_next_pos_y - app.gchr_y[num]) < 0)
							r = -(app.ply_next_pos_y - app.gchr_y[num]);
						else
							r = (app.ply_next_pos_y - app.gchr_y[num]);

						if(w < app.gchr_spd[num])
							app.ply_next_pos_key &= ~0xC0L;

						if(r < app.gchr_spd[num])
							app.ply_next_pos_key &= ~0x9L;
					}
					
					c = gctrl_gchr_move_add(app,num,1,h);
					app.gchr_stp_cnt[num] = 0;
					if(num == app.plyIdx)
						{
						if(app.scr_msg_wait != 3) ply_trace(app);
						// A pending key change (-1) is resolved here. If chg_key_flg has any bit
						// of 0x8300000 and scr_hensu 269 and 270 are both 0 or 1, the main
						// character is swapped, unless scr_hensu[1434] bits 0x4C or scr_flg[1652]
						// block it. Either way the wait becomes 6 and input is cleared.
						if(app.chg_key_flgw == -1)
						{
							if( ((app.chg_key_flg & 0x8300000L) != 0) &&
								(app.scr_hensu[269] >= 0 && app.scr_hensu[269] < 2) &&
								(app.scr_hensu[270] >= 0 && app.scr_hensu[270] < 2) )
							{
								app.chg_key_flgw = 6;
								app.chg_key_flg = 0;
								app.last_sepa_cnt = 6;
								if( ((app.scr_hensu[1434] & 0x4C)==0) && (app.scr_flg[1652] == 0) )
								{
									ply_main_chg(app);
									if(app.continue_flg != 2)
										sp_chr_save(app,app.scr_hensu[299],app.scr_hensu[300]);
									else
										app.last_sepa_cnt = KEY_DIR_8;
									app.joyAddTrg = app.joyAdd = app.joy = app.joyTrg = 0L;
									snd_req_sub(app,14,1);
									c = 0;
								}
							}
							else
							{
								app.chg_key_flgw = 6;
								app.joyTrg = app.joy = 0L;
								c = 0;
							}
						}
						}
					app.gchr_stp_cnt[num] = 0;

					// The pru value alternates between 3 and 0 on successive ticks, using one
					// count per cycle. With count 2 and pru 3 it runs: pru 0; count 1, pru 3; pru
					// 0; count 0, pru 0.
					if(app.gchr_add_pru_cnt[num] != 0)
					{
						if(app.gchr_add_pru[num] == 0)
						{
							app.gchr_add_pru_cnt[num]--;
							if(app.gchr_add_pru_cnt[num] == 0)
								app.gchr_add_pru[num]=0;
							else
								app.gchr_add_pru[num]=3;
						} else {
							app.gchr_add_pru[num]=0;
						}
					}

					if(app.gchr_rot_add[num] != 0)
					{
						// The units digit of gchr_rot_add is the tick delay between quarter turns.
						// Values under KEY_DIR_8 turn backward: adding (w+4)&3 is +3, which is -1
						// modulo 4. Rotation stops on reaching gchr_rot_muki.
						r = app.gchr_rot_add[num]%10;
						w = 1;
						if(app.gchr_rot_add[num] < KEY_DIR_8) w = -1;
						if((app.gchr_rot_cnt[num]&0xff) >= r)
						{
							app.gchr_muki[num] += (sbyte)(((((int)(w))+4)&0x3));
							app.gchr_muki[num] = (sbyte)((((int)app.gchr_muki[num])&0x3));
							if(app.gchr_muki[num] == app.gchr_rot_muki[num])
								app.gchr_rot_add[num] = 0;
							app.gchr_rot_cnt[num] = 0;
						} else {
							app.gchr_rot_cnt[num]++;
						}
					}
					// A bounce adds a velocity to z that falls by 0x100 each tick, with nonzero
					// gchr_bef_z also turning a quarter per tick. From 576, z goes 320, 384, 192,
					// then below 0, clamps and uses up one bounce. The velocity reloads from
					// gchr_make_z while bounces remain.
					if(app.gchr_old_z[num] != 0)
					{
						if(app.gchr_bef_z[num] != 0)
						{
							w = 1;
							if(app.gchr_bef_z[num] == 1) w = -1;
							app.gchr_muki[num] += (sbyte)(((((int)(w))+4)&0x3));
							app.gchr_muki[num] = (sbyte)((((int)app.gchr_muki[num])&0x3));
						}

						app.gchr_object_z[num] -= 0x100;
						app.gchr_z[num] += app.gchr_object_z[num];
						if(app.gchr_z[num] <= 0)
						{
							app.gchr_z[num] = 0;
							app.gchr_old_z[num]--;
							if(app.gchr_old_z[num] > 0)
								app.gchr_object_z[num] = app.gchr_make_z[num];
						}
					} else {
						if(h != -1 && (app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num]
							&& app.gchr_old_z[num] != 0 && app.gchr_add_pru_cnt[num] == 0 && app.gchr_rot_add[num] == 0))
						{
							f_muki_chg = true;
						}
					}
				} else {			//移動終了
					 // At rest: if this is the acting character and ply_status_chk passes, it is
					 // snapped onto the player. Its y is set so its bottom edge lands 8 pixels
					 // below the player's y. Act index 1 also copies the player's facing.
					 if(app.ply_act_num == num && ply_status_chk(app,0) 
					 )
				    {
					    if(app.ply_act_num==1){
					        app.gchr_move_muki[num] = app.gchr_muki[num] = app.gchr_muki[app.plyIdx];
					    }
						w = app.gchr_y[app.plyIdx] - (app.gchr_atr_size_y[app.ply_act_num]-1) + 8;
	                    app.gchr_object_x[app.ply_act_num] = app.gchr_x[app.ply_act_num] = app.gchr_x[app.plyIdx];
	                    app.gchr_object_y[app.ply_act_num] = app.gchr_y[app.ply_act_num] = (short)w;
	                    if(app.ply_act_num < 2)
	                    {
	                    	app.ply_fmov_x[app.ply_act_num] = app.gchr_x[app.ply_act_num] * 0x10000;
							app.ply_fmov_y[app.ply_act_num] = app.gchr_y[app.ply_act_num] * 0x10000;
						}
				    }
				}
			}
		}

		//移動終了時の処理
		if(f_muki_chg && ((app.gchr_flg[num] & 0x0002) == 0))
		{
			// Arrival handling, skipped while flag 0x0002 is set.
			app.gchr_flg[num] &= ~0x0200;
			// Flag 0x0400 steps the character KEY_DIR_3 in the opposite direction, since +2 modulo
			// 4 reverses facing. For the player, the talk target ahead can start action 11 or slip
			// mode, depending on whether it falls within atrWlk[3] or atrWlk[5].
			if((app.gchr_flg[num] & 0x0400) != 0)
			{
				r = -1;
				app.gchr_flg[num] |= 0x00c0;
				move_muki = (sbyte)((((int)(app.gchr_muki[num]))+2)&0x3);
				w = KEY_DIR_3;
				gctrl_gchr_move(app,num,move_muki,(short)w,1,w,h_level);
				if(num == app.plyIdx)
				{
					r = (int)talk_chk(app,num,app.gchr_x[num],app.gchr_y[num],app.gchr_muki[num],3);
					//主人公が一歩あるくごとに目の前のみに反応する地形判定存在判定を追加
					//speedにより2歩前の判定もしてしまうため
					if( (app.atrWlk[3] > 0) && (r>=0) && (r <= app.atrWlk[3]))
					{
						ply_act_init(app,num,11);
						
					}	
					//主人公が一歩あるくごとに目の前のみに反応する地形判定存在判定を追加
					//speedにより2歩前の判定もしてしまうため
					else if( (app.atrWlk[5] > 0)
						&& (r>=0) && (r <= app.atrWlk[5])
						)
					{
						app.ply_srp_flg = 1;
						app.ply_srp_cnt = 8;
						
					}
					
					c = 1;
				}
				// With no talk target and flag 0x100000, the movement flags are kept until the
				// step count is positive. Otherwise they clear at once, move facing follows facing
				// unless slipping, and the damage count is capped at 6.
				if(r < 0 && (app.gchr_flg[num] & 0x100000) != 0)
				{
					if(app.gchr_stp_cnt[num] > 0)
						app.gchr_flg[num] &= ~0x1004C0;
				} else {
					app.gchr_flg[num] &= ~0x1004C0;
					if(app.ply_srp_flg == 0)
						app.gchr_move_muki[num] = app.gchr_muki[num];

					if(6 < app.gchr_dam_cnt[num])
						app.gchr_dam_cnt[num] = 6;

				}
			} else if(0 != app.gchr_out_cnt[num])
			{
				// While an out count runs, facing turns one quarter whenever its low two bits are
				// zero.
				if((app.gchr_out_cnt[num] & 0x3)==0)
				{
					app.gchr_move_muki[num] = app.gchr_muki[num] = (sbyte)((((int)(app.gchr_muki[num]))+1)&0x3);
				}
			}
		
			//移動再開動作チェック
			if(h != -1)
			{
				// Route steps wait out move_wait_time first. Meanwhile, index 0 holding select
				// with scr_flg[59] set raises shared_data.frate_high to 200.
				if(0 < app.move_wait_time[h])
				{
					app.move_wait_time[h] --;
					if(((app.joy & _KEY_DIR_SELECT) != 0) && app.scr_flg[59] != 0 && num == 0)
						shared_data.frate_high = 200;
				} else {
					// Load the next route step: target position, then jump mode, speed, facing,
					// wait, flags, bounce or rotation, pru and one command.
					if(app.move_pos_idx[h] < app.move_pos_cnt[h])
					{
						//移動処理
						f_muki_chg = false;
						w_muki = 0;
						app.gchr_object_x[num] = app.move_pos_x[h][app.move_pos_idx[h]];
						app.gchr_object_y[num] = app.move_pos_y[h][app.move_pos_idx[h]];
						// Jump mode 2 places the character on the target in place. Any other
						// nonzero mode warps: for the player it requests a local map jump, records
						// the warp position, facing and map, and may set the quick-save flag.
						// Other characters are teleported and their view rechecked.
						if(app.move_jmp[h][app.move_pos_idx[h]] == 2)
						{
							//位置補正
							app.gchr_x[num] = app.move_pos_x[h][app.move_pos_idx[h]];
							app.gchr_y[num] = app.move_pos_y[h][app.move_pos_idx[h]];
							if(num < 2)
							{
								app.ply_fmov_x[num] = app.gchr_x[num] * 0x10000;
								app.ply_fmov_y[num] = app.gchr_y[num] * 0x10000;
							}
							
						} else if(app.move_jmp[h][app.move_pos_idx[h]] != 0)
						{
							if(app.plyIdx == num)
							{
								app.player_walk_end_flg_bk = app.player_walk_end_flg;
								app.worpPosX = app.move_pos_x[h][app.move_pos_idx[h]];
								app.worpPosY = app.move_pos_y[h][app.move_pos_idx[h]];
								app.worpMuki = app.gchr_muki[num];
								app.worpMap = app.mapNum;
								app.local_map_jmp = 2;
								app.scr_hensu[6] = 6;
								if(app.scr_hensu[261] == 0) //マップワープでは非表示
									app.q_save_flg = true;
							} else {
								app.gchr_x[num] = app.move_pos_x[h][app.move_pos_idx[h]];
								app.gchr_y[num] = app.move_pos_y[h][app.move_pos_idx[h]];
								if(num < 2)
								{
									app.ply_fmov_x[num] = app.gchr_x[num] * 0x10000;
									app.ply_fmov_y[num] = app.gchr_y[num] * 0x10000;
								}
								r = v2_chr_view_chk(app,num);
								if(r != -1)
								{
									gctrl_char_view_change(app,num);
								}
							}
							
							if(num == app.plyIdx)
							{
								// Update the player position buffer only when the player is not
								// already at entry 11's position.
								if(app.gchr_x[app.plyIdx] != app.ply_pos_buf[11][0] || app.gchr_y[app.plyIdx] != app.ply_pos_buf[11][1])
									ply_buf_chg(app,app.gchr_x[app.plyIdx],app.gchr_y[app.plyIdx],0);
								
							}
							w_muki = 1;
						}
						app.gchr_spd[num] = app.move_spd[h][app.move_pos_idx[h]];
						
						// Facing is taken from the route unless flag 0x0080 is set without flg2
						// bit 0x8.
						if((app.gchr_flg[num] & 0x0080) == 0 || (app.gchr_flg2[num] & 0x8) != 0 )
						{
							// Facing code 127 means face the target. The angle from sub_deg_get,
							// offset by KEY_DIR_SC_DN, is divided by 90 and masked to a 0..3
							// facing, and only when not already on the target.
							if(app.move_muki[h][app.move_pos_idx[h]] == 127)
							{
								//iso異常処理で追加
								if((app.gchr_x[num] != app.move_pos_x[h][app.move_pos_idx[h]])||(app.gchr_y[num] != app.move_pos_y[h][app.move_pos_idx[h]]))
								{
									w = sub_deg_get(app,app.gchr_x[num],app.gchr_y[num],app.gchr_object_x[num],app.gchr_object_y[num]);
									app.gchr_muki[num] = app.gchr_move_muki[num] = (sbyte)((((int)(w + KEY_DIR_SC_DN))/90)&0x3);
									if(num == app.plyIdx)
										app.worpMuki = app.gchr_move_muki[num];
									app.gchr_talk_flg[num] = -1;
									if(num < 2)
									{
										app.ply_fmov_muki[num] = app.gchr_move_muki[num];
									}
									f_muki_chg = true;
								}
							} else {
								app.gchr_muki[num] = app.gchr_move_muki[num] = app.move_muki[h][app.move_pos_idx[h]];
								if(num == app.plyIdx)
								{
									app.worpMuki = app.gchr_move_muki[num];
									if(app.gchr_talk_id != -1)
									{
										app.gchr_talk_flg[app.gchr_talk_id] = -1;
										app.gchr_talk_id = -1;
									}

								}
								if(num < 2)
								{
									app.ply_fmov_muki[num] = app.gchr_move_muki[num];
								}
								f_muki_chg = true;
							}
						}

						//2nd座標をここで記録。2003.08.04
						if( (w_muki!=0)&&(num==app.ply_sub_num) ){

							// After a warp step of the sub character, its position and facing are
							// stored for the warp.
							app.worpMukiSub	= app.gchr_move_muki[num];
							app.worpPosXSub	= app.gchr_x[num];
							app.worpPosYSub	= app.gchr_y[num];
						}
					
						// ply_npc_get gives an index; when it is positive and equal to num, that
						// character's facing is kept.
						w = ply_npc_get(app);
						if(w > 0 && w == num)
							app.ply_npc_muki = app.gchr_muki[num];
						// The wait loaded here is counted down on later ticks before the next
						// step.
						app.move_wait_time[h] = app.move_wait[h][app.move_pos_idx[h]];
						
						//動作フラグセット
						if(app.move_flg_set[h][app.move_pos_idx[h]] != 0)
						{
							// Bit 0x0020 among the flags set also allows a facing update; clearing
							// any flags always does.
							app.gchr_flg[num] |= app.move_flg_set[h][app.move_pos_idx[h]];
							if((app.move_flg_set[h][app.move_pos_idx[h]]&0x0020) != 0)
							{
								f_muki_chg = true;
							}
						}
						
						//動作フラグクリア
						if(app.move_flg_clr[h][app.move_pos_idx[h]] != 0)
						{
							app.gchr_flg[num] &= (~app.move_flg_clr[h][app.move_pos_idx[h]]);
							
							f_muki_chg = true;
						}
						
						//跳ね動作
						if(app.move_pyon_cnt[h][app.move_pos_idx[h]] != 0)
						{
							// A bounce count starts a bounce at velocity 576, with the rotation
							// value as bounce turn. Otherwise a rotation value under 10 is scaled
							// by 10, so 3 becomes 30, whose units digit 0 turns every tick.
							app.gchr_old_z[num] = app.move_pyon_cnt[h][app.move_pos_idx[h]];
							app.gchr_object_z[num] = app.gchr_make_z[num] = 576;
							app.gchr_bef_z[num] = app.move_pyon_rot[h][app.move_pos_idx[h]];
							
							f_muki_chg = true;
						 }else if( app.move_pyon_rot[h][app.move_pos_idx[h]] != 0)
						{
						//回転
							w = app.move_pyon_rot[h][app.move_pos_idx[h]]&0xff;
							if(w < 10) w *= 10;
							app.gchr_rot_add[num] = (sbyte)w;
							app.gchr_rot_cnt[num] = 0;
							app.gchr_rot_muki[num] = app.gchr_muki[num];
							f_muki_chg = true;
						}

						//プリプリ
						if(app.move_pru_cnt[h][app.move_pos_idx[h]] != 0)
						{
							app.gchr_add_pru_cnt[num] = 
							app.move_pru_cnt[h][app.move_pos_idx[h]];
							app.gchr_add_pru[num] = 3;
							f_muki_chg = true;
						}
						// Only command slot 0 is read. Its first element selects the action and
						// the rest are arguments; unknown codes do nothing.
						for(w = 0 ; w < 1 ; w++ )
						{
							switch(app.move_cmd_para[h][app.move_pos_idx[h]][w][0])
							{
							case 69: //'E'
								efe_set(app,
									app.move_cmd_para[h][app.move_pos_idx[h]][w][1],
									app.move_cmd_para[h][app.move_pos_idx[h]][w][2],
									app.move_cmd_para[h][app.move_pos_idx[h]][w][3],
									app.move_cmd_para[h][app.move_pos_idx[h]][w][4],
									app.move_cmd_para[h][app.move_pos_idx[h]][w][5] );
								break;
							case 77: //'M'
								 scr_snd_req(app,
									 app.move_cmd_para[h][app.move_pos_idx[h]][w][1],
									 app.move_cmd_para[h][app.move_pos_idx[h]][w][2] );
								break;
							case 68: //'D'
							case 70: //'F'
							case 85: //'U'
								scr_flg_set(app,
									app.move_cmd_para[h][app.move_pos_idx[h]][w][1],
									app.move_cmd_para[h][app.move_pos_idx[h]][w][2] );
								break;
							case 72: //'H'
								scr_hensu_set(app,
									app.move_cmd_para[h][app.move_pos_idx[h]][w][1],
									app.move_cmd_para[h][app.move_pos_idx[h]][w][2] );
								break;
							case 86: //'V'
								vib_time_set(app,
									app.move_cmd_para[h][app.move_pos_idx[h]][w][1] );
								break;
							default:
								break;
							}
							
						}
						// After advancing, a non-looping route ends once no wait remains, all
						// steps are used and the character is at its target with no bounce, pru or
						// rotation left.
						app.move_pos_idx[h] ++;
						//終了チェック
						
						if(	(app.move_lop_flg[h] == 0) &&
							(app.move_wait_time[h] == 0) &&
							(app.move_pos_idx[h] >= app.move_pos_cnt[h]) &&
							(app.gchr_object_x[num] == app.gchr_x[num]) &&
							(app.gchr_object_y[num] == app.gchr_y[num]) &&
							(app.gchr_old_z[num] == 0) &&
							(app.gchr_add_pru_cnt[num] == 0) &&
							(app.gchr_rot_add[num] == 0))
						{
							move_chr_kill(app,num);
						}
					} else {
						// With all steps used, a looping route restarts at step 0; otherwise the
						// route is ended.
						if(app.move_lop_flg[h] != 0)
							app.move_pos_idx[h] = 0;
						else
							move_chr_kill(app,num);
					}
				}
			} else if(tnk_act_chk(app,num) && muki_chg_chk(app,num)) {
				//車用処理
				if(app.gchr_move_type[num] == 17)
					switch_on_chr_chk(app,num);
				else if(app.gchr_move_type[num] == 18)
					bomb_chr_think(app,num);
				else if(app.gchr_move_type[num] == 19)
					tbox_tmp_think(app,num);
			}
		}
		return(c);
	}
		
	//位置補正中とかでも移動しなくてfalse
	bool muki_chg_chk(GameLib app, int num)
	{
		// Consumes one tick of the facing-change delay, returning false until the delay reaches 0.
		if(app.gchr_muki_chg[num] != 0)
		{
			app.gchr_muki_chg[num]--;
			return(false);
		}
		return(true);
	}

	/// <summary>
	/// Returns one below atrWlk[1], the value map_data_get gives off the map. The result is clamped
	/// to 0 so it never goes negative.
	/// </summary>
	int move_ok_hit_get(GameLib app)
	{
		//ここでのhitは元データの1を参照しての移動可判定用
		int hit = app.atrWlk[1]-1;
		if (hit<0)
		{
			hit = 0;
		}
		return(hit);
	}

	/// <summary>
	/// True when hit lies in [atrWlkStiStart, atrWlk[23]). Otherwise the raw tile last stored in
	/// map_hit_base by map_data_get is tested, so this depends on a prior map_data_get call.
	/// </summary>
	public bool toti_kaidan_chk(GameLib app, int hit)
	{
		bool r = false;
		if(hit >= app.atrWlkStiStart && hit < app.atrWlk[23])
			r = true;
		else if(hit != app.map_hit_base)
		{
			hit = app.map_hit_base;
			if(hit >= app.atrWlkStiStart && hit < app.atrWlk[23])
				r =  true;
		}
		return(r);
	}

	// hit取得
	public int map_data_get(GameLib app, int mx, int my)
	{
		// Off-map cells return atrWlk[1] and leave map_hit_base and map_hit_umi unchanged. On-map
		// values use the low 12 bits.
		int hit;
		if(mx < 0 || my < 0 || mx >= app.map_size_x || my >= app.map_size_y)
		{
			hit = app.atrWlk[1];
		}else{
			hit = (app.map_data[mx][my] & 0x0FFF);
			app.map_hit_base = hit;
			app.map_hit_umi = 0;
			// map_hit_umi is 1 when hit lies above atrWlk[1] and at most atrWlk[3], and
			// atrWlkCnt[3] is positive.
			if(app.atrWlkCnt[3] > 0 && hit > app.atrWlk[1] && hit <= app.atrWlk[3])
			{
				app.map_hit_umi = 1;
			}
			if(hit < app.atrWlk[1] || app.map_hit_umi!=0) {
				// An extra-layer entry whose low byte is not 0xFF replaces low or umi hits with
				// its own 12-bit value.
				if( (app.map_ex_data[mx][my]&0x00FF) != 0xFF)
				{
					hit = (app.map_ex_data_hit[mx][my] & 0x0FFF);
				}
			}
		}
		return(hit);
	}

	//===================================================
	//	キャラ移動可能判定2005.07.27
	//===================================================
	public int map_hit_get(GameLib app, int num, int mx, int my)
	{
		// Only the player's hit is adjusted: fixed floors become walkable.
		int hit = map_data_get(app, mx, my);
		if(num == app.plyIdx)
		{
			if(kotei_flo_chk(app, mx, my) != 0)
				hit = move_ok_hit_get(app);

			// パーティ壁抜け禁止
			if(app.scr_flg[KEY_DIR_25] == 0)
			{
				int res;

				// カコイ判定(本人)
				if( (res=kakoi_wlk_chk(app, mx,my)) != -1 )
				{
					if( res != 0 ){
						hit = move_ok_hit_get(app);
					}else{
						hit = app.atrWlk[1];
					}
				}
			}else{
				// In vehicle mode, unless ship_chk_cancel is set: mode 2 makes every cell
				// walkable. Hits in [atrWlk[21], atrWlk[3]] become walkable, and low hits or high
				// non-umi hits are blocked.
				if(app.ship_chk_cancel==0)
				{
					// 飛行艇
					if( app.scr_flg[KEY_DIR_25] == 2 )
						hit = move_ok_hit_get(app);
					else if( hit>=app.atrWlk[21] && hit<=app.atrWlk[3] )
						hit = move_ok_hit_get(app);
					else if( hit < app.atrWlk[1] || (hit>app.atrWlk[1] && app.map_hit_umi==0) )
						hit = app.atrWlk[1];
				}
			}
		}
		return(hit);
	}
	//===================================================
	//	乗り物関係チェック用サブ関数
	//===================================================
	/**
	 * 主人公が移動したい座標に海があるか？
	 *
	 * @param app
	 * @return
	 */	
	int ship_oriru_chk(GameLib app)
	{
		// ship_chk_cancel stays raised only while this check runs, disabling map_hit_get's vehicle
		// rules. Returns 1 when the cell one 60-pixel step ahead is land and holds no character,
		// or only a type-11 one.
		app.ship_chk_cancel=1;
			int ship_orie_chk_flg=0;
			int num=app.plyIdx;
			int atrChkX = muki_pos_get(app,0,app.gchr_x[num],app.gchr_muki[num],60);
			int atrChkY = muki_pos_get(app,1,app.gchr_y[num],app.gchr_muki[num],60);	
			int	hit = land_hit_chk(app,num,atrChkX,atrChkY);
			int	idx;
			if( hit != 0 )
			{
				if( ((idx = chr_idx_search(app,num,(short)atrChkX,(short)atrChkY,1)) < 0) ||
					app.gchr_char_type[idx]==11  )//app.gchr_char_type[idx]==11イベントは除外しないと船にのれない
				{
					ship_orie_chk_flg=1;
				}
			}
		app.ship_chk_cancel=0;
		return(ship_orie_chk_flg);
	}
	
	/**
	 * 主人公が移動したい座標に空中戦艦を降ろせるか？
	 *
	 * @param app
	 * @return
	 */	
	int airship_oriru_chk(GameLib app, int mode)
	{
		int	oriru=0;

		// 着陸禁止
		// オブジェクト命令から移動禁止用
		short[,] airship_hitCheck = {
			{ 0,	gameSystem.KEY_DIR_9,				gameSystem.KEY_SENSOR_INIT  },
			{ 0,	gameSystem.KEY_DIR_MAX,			68 },
			{ 0,	gameSystem.KEY_DIR_SC_DN+32,	gameSystem.KEY_DIR_SC_DN+33 },
			{ 0,	gameSystem.KEY_DIR_SC_DN+35,	gameSystem.KEY_DIR_SC_DN+35 },
			{ 0,	gameSystem.KEY_DIR_SC_DN+38,	gameSystem.KEY_DIR_SC_DN+38 },
			{ 0,	gameSystem.KEY_DIR_SC_DN+61,	gameSystem.KEY_DIR_SC_DN+68 },
			{ 1,	19,							28 },
			{ 1,	59,							66 },
			{ 1,	66,							76 },
			  };
		short	chkX,chkY;
		int	res;
		sbyte save25 = app.scr_flg[KEY_DIR_25];

		// scr_flg[KEY_DIR_25] is cleared just for land_hit_chk, then restored. Mode 2 snaps the
		// player's centre to the 60 grid: x 100 with width 60 gives (100+30)/60*60 = 120.
		app.scr_flg[KEY_DIR_25]=0;
		chkX = app.gchr_x[app.plyIdx];chkY=app.gchr_y[app.plyIdx];
		if( mode==2 ){
			chkX = (short)((app.gchr_x[app.plyIdx]+(app.gchr_atr_size_x[app.plyIdx]/2))/60*60); // 転送陸対応
			chkY = (short)((app.gchr_y[app.plyIdx]+(app.gchr_atr_size_y[app.plyIdx]/2))/60*60);
		}
		
		res = land_hit_chk(app,app.plyIdx ,chkX,chkY);
		app.scr_flg[KEY_DIR_25]=save25;
		if( res !=0 ){//陸判定であり、かつイベントや話しかけ判定がぶつからないこと
			if( (chr_hit_chk2(app,app.plyIdx,chkX,chkY)==-1)&&//話しかけるための判定はすりぬける
				(talk_chk(app, app.plyIdx,chkX,chkY,app.gchr_move_muki[app.plyIdx],0)==-1))
			{
				int wx = chkX/60;
				int wy = chkY/60;
				// Returns 1 only when the tile's low 16 bits fall in a type-0 row of the table,
				// and the extra-layer value is -1 or falls in a type-1 row.
				res = (app.map_data_put[wx][wy]&65535);
				int cnt=0;
				while(cnt < airship_hitCheck.GetLength(0)){
					if( airship_hitCheck[cnt,0]==0 ){
						if( res >= airship_hitCheck[cnt,1]&&
							res <= airship_hitCheck[cnt,2]
						  )
						break;
					}
					cnt++;
				}
				if( cnt!=airship_hitCheck.GetLength(0)){
					res = app.map_ex_data[wx][wy];
					cnt=0;
					while(cnt < airship_hitCheck.GetLength(0)){
						if( airship_hitCheck[cnt,0]==1 ){
							if( res == -1||
								(res >= airship_hitCheck[cnt,1]&&
								 res <= airship_hitCheck[cnt,2]
								)
							  )
							break;
						}
						cnt++;
					}
					if( cnt != airship_hitCheck.GetLength(0))
						oriru=1;
				}
			}
		}
		return(oriru);
	}
	
	int airship_typ_get(GameLib app)
	{
		int	a = 2;
		return(a);
	}	

	void kakoi_init(GameLib app)
	{
		app.kakoi_cnt = 0;
	}

	void kakoi_req(GameLib app, int num)
	{
		// Appends to kakoi_num; kakoi_init must reset the count before a new set is registered.
		int work = app.kakoi_cnt;
		app.kakoi_num[work] = num;
		app.kakoi_cnt ++;
	}

	int kakoi_hit_chk(GameLib app, int num)
	{
		int hit=-1;
		int	i,x,y;
		x = app.gchr_x[num];
		y = app.gchr_y[num];
		// Pixel-rectangle test of num's position against each registered enclosure. num is reused
		// as the loop index, and the first match is returned, or -1.
		for(i = 0 ; i < app.kakoi_cnt ; i++)
		{
			num = app.kakoi_num[i];
			if(x >= app.gchr_x[num] && x < app.gchr_x[num]+app.gchr_atr_size_x[num] &&
				y >= app.gchr_y[num] && y < app.gchr_y[num]+app.gchr_atr_size_y[num])
			{
				hit = num;
				break;
			}
		}
		return(hit);
	}

	int kakoi_wlk_chk(GameLib app, int mx, int my)
	{
		int hit=-1;
		int	i,char_x,char_y,size_x,size_y,num;
		// Cell version used by map_hit_get: -1 outside every enclosure, 0 inside, 1 on the
		// entrance cell.
		for(i = 0 ; i < app.kakoi_cnt ; i++)
		{
			num = app.kakoi_num[i];
			char_x = app.gchr_x[num] / 60;
			char_y = app.gchr_y[num] / 60;
			size_x = app.gchr_atr_size_x[num] / 60;
			size_y = app.gchr_atr_size_y[num] / 60;
			if(mx >= char_x && mx < char_x + size_x && my >= char_y && my < char_y + size_y)
			{
				hit = 0;
				if(mx == char_x+1 && my == char_y+2)
				{
					hit = 1;
				}
				break;
			}
		}
		return(hit);
	}
	
	void airship_ori_pos_hosei(GameLib app)
	{
			// Same centre-to-grid snap as mode 2 of airship_oriru_chk.
			app.air_ship_obj_x = (short)((app.gchr_x[app.plyIdx]+(app.gchr_atr_size_x[app.plyIdx] / 2))/60*60);
			app.air_ship_obj_y = (short)((app.gchr_y[app.plyIdx]+(app.gchr_atr_size_y[app.plyIdx] / 2))/60*60);
	}
	/**
	 * 空中戦艦と視点対象物が隣接時に視点対象範囲からはみ出してる時に視点復旧特殊処理
	 * @param num
	 * @return
	 */	
	bool airship_top_chk(GameLib app,int num)
	{
		bool	f = false;
		// For the player this is true in airship mode 2 with air_ship_ofy at least 48. For image
		// 96 it is true when z, read as 4096 per unit, is at least 48, i.e. 196608.
		if( num == app.plyIdx ){
			if( (app.scr_flg[KEY_DIR_25] == 2)&&(app.air_ship_ofy >= 48)){
				f = true;
			}
		}else if( app.gchr_image_num[num]==96 && (app.gchr_z[num]/4096.0f) >= 48.0f){
			f = true;
		}
		return(f);
	}

	void sai_change_set(GameLib app, int num)
	{
		int		i = app.gchr_spc[num]-5,j = app.gchr_image_num[num]-86;
		// Image numbers outside the row fall back to column 0, so image 88 picks column 2 but 80
		// picks column 0.
		if(j < 0 || j >= saikoro_ptn_chg_tbl[i].Length)
			j = 0;
		app.gchr_image_num[num] = (saikoro_ptn_chg_tbl[i])[j];
	}

	//touch一歩先考慮モードOK判定
	int touch_mov_cel_chk(GameLib app, int num, int movflg)
	{
		int	r;
		r = 0;
		// 1 only for indexes 0 and 1, movflg not 4, no message wait, and a queued next position
		// whose coordinates are both not -1.
		if(	(num<2) && movflg!=4 && 
			app.scr_msg_wait==0 && app.ply_next_pos_x!=-1 && app.ply_next_pos_y!=-1)
		{
			r =1;
		}
		return r;
	}
}
