/*
 * Runs one frame of a scripted character move picked by app.ply_act_flg, and moves the player
 * pair, partner, enemies and lifted objects through the shared GameLib arrays. ply_act_go steps
 * the character toward ply_act_mov_pos, or pins it there on arrival or timeout, and then calls
 * ply_act_end to clear the move state. A result of 99 inside it marks an arrival, which runs the
 * event, talk and lift checks before the value is returned. ply_main_chg swaps which of characters
 * 0 and 1 is the controlled player and saves each one's map, position and hp into scr_hensu slots.
 * The remaining helpers test the NPC follower state, bounds, distances and box overlaps.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public partial class gameSystem
{
	

	/// <summary>
	/// Per-frame vertical steps for the arc in action 7, with the row chosen from ply_act_ach_max
	/// (4 steps row 0, 5 row 1, 6 and 7 row 2).
	/// Each frame adds the entry at ply_act_ach_cnt, and the arc reads entries 0..ply_act_ach_max,
	/// so a row must hold at least ply_act_ach_max+1 entries. Row 0 sums to -5, but the end
	/// position is snapped to the target anyway.
	/// </summary>
	private int[][] ply_act_ach_tbl = new int[][] {
		new int[] { -9, 3, 8, 6, -4, -7, -2 },
		new int[] { -9, 1, 3, 4, 5, 9, 12, 20, 23, 30, 29, 26, 20, 17, 11, -13, -22 },
		new int[] { -11, -9, -7, -7, -9, -5, -2, -1, 1, 3, 3, 4, 4, 4, 4, 3, 3, 2, 1, 0, -2, -3, -6, -8, -8, -8, -7, -8, -10, -12, -13, -25 }
	};

	/// <summary>
	/// Returns 1 when the character is skipped this frame. Otherwise it returns 0, 1 or 2 after an
	/// arrival, where 2 means an event was started, and 99 when an arrival swapped players.
	/// </summary>
	private int ply_act_go( GameLib app, int num )
	{
		int i;
		int p;
		int r;
		int a, b, c, d, e, f, g, h, w;
		int n;
		int bs_in;
		int bs_at;
		int bs_fg;

		r = 0;

		if( num < 2 ){
			// n is the index of this character's x,y pair in ply_act_mov_pos: num 0 uses 2 and 3,
			// num 1 uses 4 and 5, and every other character shares 0 and 1.
			n = ( num + 1 ) << 1;
			if( num == app.plyIdx && app.gchr_hp[ num ] == 0 ){
				return( 1 );
			}
		} else {
			n = 0;
		}

		p = 0;

		// Counts frames across calls. Every mode treats a value above KEY_DIR_28 as a forced
		// finish and resets it to 0.
		app.ply_act_time_out++;
		if( num > 2){
			if( (app.scr_hensu[1434] & KEY_DIR_4) != 0 ) {
				return( 1 );
			}
		}
		if( (app.scr_hensu[1434] & 1<<12) != 0 ) {
			if( num != (int)app.plyIdx ) {
				return( 1 );
			}
		}

		// Mode 4 drops the character 10 pixels a frame until it reaches the target y. It then
		// switches to mode 2 (num 1) or mode 3 and reinitialises the move.
		if( app.ply_act_flg == 4 ){
			if( app.gchr_y[ num ] >= app.ply_act_mov_pos[ n + 1 ] ){
				if( num == 1 ){
					app.ply_act_flg = 2;
				} else {
					app.ply_act_flg = 3;
				}
				ply_act_init( app, num, app.ply_act_flg );
			} else {
				d = 10;
				app.gchr_y[ num ] = ( app.gchr_object_y[ num ] += (short)d );
			}
		} else if( app.ply_act_flg == 2 || app.ply_act_flg == 3 ){
			// b,c is the bottom-centre foot point. The move finishes once it is within 8 pixels of
			// the target on both axes.
			b = app.gchr_x[ num ] + ( app.gchr_atr_size_x[ num ] / 2 );
			c = app.gchr_y[ num ] + ( app.gchr_atr_size_y[ num ] - 1 );
			if( 	b >= app.ply_act_mov_pos[ n ] - 1 * 8
				&&	b <= app.ply_act_mov_pos[ n ] + 1 * 8
				&&	c >= app.ply_act_mov_pos[ n + 1 ] - 1 * 8
				&&	c <= app.ply_act_mov_pos[ n + 1 ] + 1 * 8 ){
				// Pins the foot point to the target exactly. For example, width 16 and target x
				// 100 give x = 92.
				app.gchr_x[ num ] = ( app.gchr_object_x[ num ] =
						(short)( app.ply_act_mov_pos[ n ]
								- ( app.gchr_atr_size_x[ num ] / 2 ) ) );
				app.gchr_y[ num ] = ( app.gchr_object_y[ num ] =
						(short)( app.ply_act_mov_pos[ n + 1 ]
								- ( app.gchr_atr_size_y[ num ] - 1 ) ) );
				if( num < 2 ){
					// ply_fmov_x/y hold a 16.16 fixed-point copy of the position for characters 0
					// and 1. Every direct write to their position here updates it to match.
					app.ply_fmov_x[ num ] = app.gchr_x[ num ] * 65536;
					app.ply_fmov_y[ num ] = app.gchr_y[ num ] * 65536;
				}
				app.gchr_spd_x[ num ] = app.gchr_spd_y[ num ] = 0;
				// Setting -1 ends the mode without calling ply_act_end.
				app.ply_act_flg = -1;
			} else{
				if( 	b < app.ply_act_mov_pos[ n ] - 1 * 8
					||	b > app.ply_act_mov_pos[ n ] + 1 * 8 ){
					// Speed is stored scaled by KEY_DIR_20, and each axis moves only while it is
					// outside the window. A quotient of 0 jumps that axis straight to the target,
					// so slow speeds cannot stall the move.
					app.gchr_x[ num ] = ( app.gchr_object_x[ num ] += (short)(app.gchr_spd_x[ num ]/KEY_DIR_20) );
					if(app.gchr_spd_x[num]/KEY_DIR_20 == 0)
						app.gchr_x[ num ] = (short)(app.ply_act_mov_pos[ n ] - ( app.gchr_atr_size_x[num] / 2 ));
					if( num < 2 ){
						app.ply_fmov_x[ num ] = app.gchr_x[ num ] * 65536;
					}
				}
				if( 	c < app.ply_act_mov_pos[ n + 1 ] - 1 * 8
					||	c > app.ply_act_mov_pos[ n + 1 ] + 1 * 8 ){
					app.gchr_y[ num ] = ( app.gchr_object_y[ num ] += (short)(app.gchr_spd_y[ num ]/KEY_DIR_20) );
					if(app.gchr_spd_y[num]/KEY_DIR_20 == 0)
						app.gchr_y[ num ] = (short)(app.ply_act_mov_pos[ n+1 ] - ( app.gchr_atr_size_y[num] - 1 ));
					if( num < 2 ){
						app.ply_fmov_y[ num ] = app.gchr_y[ num ] * 65536;
					}
				}
			}
		} else if( app.ply_act_flg == 6 ){
			if( num == (int)app.ply_sub_num){
				if( ( app.scr_hensu[1434] & 0x4 ) != 0 ) {
					return( 1 );
				}
			}

			// Takes the size of this frame's y speed away from throw_ofs, whichever its sign, and
			// floors the result at 0.
			if( app.throw_ofs > 0 ) {
				if( app.gchr_spd_y[ num ] > 0 ) {
					app.throw_ofs -= app.gchr_spd_y[num];
				} else {
					app.throw_ofs += app.gchr_spd_y[num];
				}
			}
			if( app.throw_ofs < 0 ) {
				app.throw_ofs = 0;
			}

			app.gchr_y[ num ] = ( app.gchr_object_y[ num ] += (short)app.gchr_spd_y[ num ] );
			// A nonzero ply_act_mov_sub y means the rise to a peak y is still under way. Once it
			// is zero, the character descends to the target instead.
			if( app.ply_act_mov_sub[ n+1 ] != 0 ) {
				// x closes on the target x by at most KEY_DIR_4 per frame.
				a = app.ply_act_mov_pos[ n ] - app.gchr_x[ num ];
				if( a < 0 ) {
					a *= -1;
					if( a > KEY_DIR_4 ) {
						a = KEY_DIR_4;
					}
					app.gchr_x[num] -= (short)a;
					app.gchr_object_x[num] = app.gchr_x[num];
					if(num < 2){
						app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
					}
				} else if(a > 0) {
					if( a > KEY_DIR_4 ) {
						a = KEY_DIR_4;
					}
					app.gchr_x[num] += (short)a;
					app.gchr_object_x[num] = app.gchr_x[num];
					if(num < 2){
						app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
					}		
				}

				// At the peak (or on timeout) y is pinned there and the peak is cleared, so the
				// next frame takes the descent branch. The y speed is then reversed and either
				// halved or doubled by the current player's facing: -6 becomes 3 or 12.
				if( app.ply_act_time_out > KEY_DIR_28 || app.gchr_y[ num ] <= app.ply_act_mov_sub[ n+1 ] ){
					app.ply_act_time_out = 0;
					app.gchr_y[ num ] = ( app.gchr_object_y[ num ] = app.ply_act_mov_sub[ n+1 ] );
					app.ply_act_mov_sub[ n+1 ] = 0;
					if(app.gchr_muki[app.plyIdx] == 1)
						app.gchr_spd_y[num] = (short)((float)app.gchr_spd_y[num] * -1 / 2);
					else
						app.gchr_spd_y[num] = (short)((float)app.gchr_spd_y[num] * -1 * 2);
				}
			} else {
				a = app.ply_act_mov_pos[ n ] - app.gchr_x[ num ];
				if( a < 0 ) {
					a *= -1;
					if( a > KEY_DIR_4 ) {
						a = KEY_DIR_4;
					}
					app.gchr_x[num] -= (short)a;
					app.gchr_object_x[num] = app.gchr_x[num];
					if(num < 2){
						app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
					}
				} else if(a > 0) {
					if( a > KEY_DIR_4 ) {
						a = KEY_DIR_4;
					}
					app.gchr_x[num] += (short)a;
					app.gchr_object_x[num] = app.gchr_x[num];
					if(num < 2){
						app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
					}		
				}

				if( 	app.ply_act_time_out > KEY_DIR_28
					||	app.gchr_y[ num ] >= app.ply_act_mov_pos[ n+1 ] ){
					app.ply_act_time_out = 0;
					// Takes scr_hensu[1434] before ply_act_end runs, because ply_act_end clears
					// bits of it.
					i = (int)app.scr_hensu[1434];
					app.gchr_x[ num ] = ( app.gchr_object_x[ num ] = app.ply_act_mov_pos[ n ] );
					app.gchr_y[ num ] = ( app.gchr_object_y[ num ] = app.ply_act_mov_pos[ n+1 ] );
					if( num < 2 ){
						app.ply_fmov_x[ num ] = app.gchr_x[ num ] * 65536;
						app.ply_fmov_y[ num ] = app.gchr_y[ num ] * 65536;
					}
					r = 99;
					ply_act_end( app, num );
					// For a player character: if the KEY_DIR_4 bit was clear, bit 1 is set and
					// players are swapped while r stays 99. Otherwise three buffer updates run and
					// r becomes 0, or 1 if bit 1 was set.
					if( app.gchr_char_type[ num ] == 0 ){
						if( ( i & KEY_DIR_4 ) == 0 ){
							app.scr_hensu[ 1434 ] |= (byte)2;
							ply_main_chg( app );
						} else {
							ply_buf_update( app );
							ply_buf_update( app );
							ply_buf_update( app );
							ply_trace( app );
							
							r = 0;
							if( ( i & 2 ) != 0 ) {
								r = 1;
							}
						}
					} else if( 	app.gchr_char_type[num] == 1
								&& app.gchr_dmg[num] == -1 ){
					//これがないと，ダメージを受けた座標から攻撃が始まる
						app.gchr_dmg[num] = 0;
					}
				}
			}
		} else if( app.ply_act_flg == 7 ){
			if( num == (int)app.ply_sub_num){
				if( ( app.scr_hensu[1434] & 0x4 ) != 0 ) {
					return( 1 );
				}
			}

			if( app.throw_ofs > 0 ) {
				if( app.gchr_spd_y[ num ] > 0 ) {
					app.throw_ofs -= app.gchr_spd_y[num];
				} else {
					app.throw_ofs += app.gchr_spd_y[num];
				}
			}
			if( app.throw_ofs < 0 ) {
				app.throw_ofs = 0;
			}
			// Selects the ply_act_ach_tbl row, and any max other than 5, 6 or 7 uses row 0. Unlike
			// modes 2 and 3, x moves by the raw, unscaled spd_x.
			f = 0;
			switch( app.ply_act_ach_max ) {
			case 5:
				f = 1;
				break;
			case 6:
				f = 2;
				break;
			case 7:
				f = 2;
				break;
			}
			app.gchr_x[num] = (app.gchr_object_x[num] += (short)app.gchr_spd_x[num]);
			app.gchr_y[num] = (app.gchr_object_y[num] += (short)ply_act_ach_tbl[f][app.ply_act_ach_cnt]);
			if(num < 2){
				app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
				app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
			}
			app.ply_act_ach_cnt++;

			
			// Finishes after ach_max+1 frames. With max 5, entries 0..5 are applied and ach_cnt
			// reaches 6.
			if(app.ply_act_time_out > KEY_DIR_28 || app.ply_act_ach_cnt > app.ply_act_ach_max){
				app.ply_act_time_out = 0;
				bs_in = (int)app.scr_hensu[1434];
				app.gchr_x[num] = (app.gchr_object_x[num] = app.ply_act_mov_pos[n]);
				app.gchr_y[num] = (app.gchr_object_y[num] = app.ply_act_mov_pos[n+1]);
				if(num < 2){
					app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
					app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
				}
				r = 99;
				ply_act_end(app, num);
				if(app.gchr_char_type[num] == 0){					/*	プレイヤーの場合	*/
					if((bs_in & KEY_DIR_4) == 0){					/*	通常移動の場合		*/
						app.scr_hensu[1434] |= (1<<1);
						ply_main_chg(app);
					} else {										/*	倍速移動の場合		*/
						r = 0;
						if((bs_in & (1<<1)) != 0){
							r = 1;
						}
					}
				} else if(app.gchr_char_type[num] == 1){			/*	ザコキャラの場合	*/
					if(app.gchr_dmg[num] == -1){
						app.gchr_dmg[num] = 0;
					}
				}
			}
		} else if( app.ply_act_flg == 9 ){
			// Mode 9 descends by gchr_spd, or by 5 when that is 0, until it reaches the current
			// player's y.
			bs_at = app.gchr_spd[num];
			if(bs_at == 0) bs_at = 5;
			app.gchr_y[ num ] = ( app.gchr_object_y[ num ] += (short)bs_at );
			if( app.ply_act_time_out > KEY_DIR_28 || app.gchr_y[ num ] >= app.gchr_object_y[ app.plyIdx ] ){
				app.ply_act_time_out = 0;
				app.gchr_y[ num ] = ( app.gchr_object_y[ num ] = app.gchr_object_y[ app.plyIdx ] );
				r = 99;
				// p = 9 stops the later chr_lift_save(...,1) from running for this mode.
				p = 9;
				
				// r drops to 0 for player, type 1 and KEY_DIR_6 characters, so only the others
				// keep 99, get chr_lift_save(...,0) when bit 3 is set, and run the arrival checks.
				if(app.gchr_char_type[num] == 0){
					r = 0;
				} else if(app.gchr_char_type[num] == 1){
					if(app.gchr_dmg[num] == -1){
						app.gchr_dmg[ num ] = 0;
					}
					r = 0;
				} else if(app.gchr_move_type[num] == KEY_DIR_6){
					bomb_mag_reset(app, num);
					r = 0;
				}
				
				if( r != 0 && (app.scr_hensu[1434] & 1<<3) != 0 ) {
					chr_lift_save(app, app.scr_hensu[299], app.scr_hensu[300], num, 0 );
				}
				ply_act_end( app, num );
			}
		} else if(app.ply_act_flg >= 11 && app.ply_act_flg <= KEY_DIR_1 ){
			// e is this frame's distance to the target and inhala_dis holds last frame's (stored
			// at the end), so e >= inhala_dis means the distance stopped shrinking.
			e = sub_dis_get(app, app.gchr_x[num], app.gchr_y[num], app.ply_act_mov_pos[n], app.ply_act_mov_pos[n+1] );
			if(num < 2){
				app.draw_fall_line = app.draw_fall_line_fall[num];
			}
			
			if( app.ply_act_time_out > KEY_DIR_28
				|| e <= KEY_DIR_4 || e >= app.inhala_dis
				|| app.draw_fall_line != 0 ){
				// Finishing is applied only to the acting character, or to a player while bit 12
				// is set.
				if( app.ply_act_num == num || num < 2 && (app.scr_hensu[1434] & 1<<12) != 0 ) {
					g = -1;
					if(num == 0){
						// g is a character carried along with player 0: old_ply_act_num if set,
						// else character 1. A type 1 character has its -1 damage cleared and is
						// dropped instead.
						if( (app.scr_hensu[1434] & 1<<2) != 0 || (app.scr_hensu[1434] & 1<<3) != 0 && app.old_ply_act_num != -1 ) {
							if( app.old_ply_act_num != -1 ) {
								g = app.old_ply_act_num;
								if( app.gchr_char_type[ g ] == 1 ) {
									if( app.gchr_dmg[ g ] == -1 ) {
										app.gchr_dmg[ g ] = 0;
									}
									g = app.old_ply_act_num = -1;
								}
							} else {
								g = 1;
							}
							if( g != -1 ) {
								// g moves to the target x and keeps its vertical offset from num.
								// If g was 16 pixels above num, it ends 16 pixels above the
								// target.
								a = app.ply_act_mov_pos[ n ];
								b = app.gchr_y[ g ] - app.gchr_y[ num ];
								b += app.ply_act_mov_pos[ n+1 ];
								app.gchr_x[ g ] = ( app.gchr_object_x[ g ] = (short)a );
								app.gchr_y[ g ] = ( app.gchr_object_y[ g ] = (short)b );
							}
						}
					}
					app.ply_act_time_out = 0;
					app.gchr_x[ num ] = ( app.gchr_object_x[ num ] = app.ply_act_mov_pos[ n ] );
					app.gchr_y[ num ] = ( app.gchr_object_y[ num ] = app.ply_act_mov_pos[ n+1 ] );
					if( num < 2 ){
						app.ply_fmov_x[ num ] = app.gchr_x[ num ] * 65536;
						app.ply_fmov_y[ num ] = app.gchr_y[ num ] * 65536;
					}
					// Except in mode KEY_DIR_1, each finishing frame puts draw_fall_line just
					// below the feet and grows chr_eve_fal_siz. num, and g if any, are then pushed
					// down by the growing amount: 1, then 2, then 3 more.
					if( app.ply_act_flg != KEY_DIR_1 ){
						app.chr_eve_num = (short)num;
						app.draw_fall_line = app.gchr_y[ num ] + app.gchr_atr_size_y[ num ] + 2;
						app.chr_eve_fal_siz++;
						app.gchr_y[ num ] = ( app.gchr_object_y[ num ] += app.chr_eve_fal_siz );
						if( g != -1 ) {
							app.chr_eve_num_sub = (short)g;
							app.gchr_y[ g ] = ( app.gchr_object_y[ g ] += app.chr_eve_fal_siz );
						}
						if( num < 2){
							app.draw_fall_line_fall[num] = app.draw_fall_line;
						}
					}
					// The move ends when no fall line is set or chr_eve_fal_siz reaches 10. A
					// KEY_DIR_6 carried character is reset and dropped first.
					if( app.draw_fall_line == 0 || app.chr_eve_fal_siz >= 10 ) {
						if( g != -1 && app.gchr_move_type[ g ] == KEY_DIR_6 ) {
							bomb_mag_reset( app, g );
							g = app.old_ply_act_num = -1;
						}
						ply_act_end( app, num );
						if( num == (int)app.plyIdx){
							app.separate_flg = 1;
						}
						// With bits 1 and 7 both set, both players' start positions are reloaded
						// from the 1466/1468 slots and a warp to the current player's stored map
						// is queued. Otherwise only num's warp position is set.
						if( num < 2 && (app.scr_hensu[1434] & 1<<1) != 0 && (app.scr_hensu[1434] & 1<<7) != 0 ) {
							app.worpPosX = app.scr_hensu[1466 + app.plyIdx];
							app.worpPosY = app.scr_hensu[1468 + app.plyIdx];

							app.scr_hensu[1448 + app.plyIdx] = (app.gchr_make_x[app.plyIdx] = (short)app.worpPosX);
							app.scr_hensu[1450 + app.plyIdx] = (app.gchr_make_y[app.plyIdx] = (short)app.worpPosY);

							app.scr_hensu[1448 + app.ply_sub_num] = (app.gchr_make_x[app.ply_sub_num] = app.scr_hensu[1466 + app.ply_sub_num]);
							app.scr_hensu[1450 + app.ply_sub_num] = (app.gchr_make_y[app.ply_sub_num] = app.scr_hensu[1468 + app.ply_sub_num]);
							worp_pos_para_set(app, app.plyIdx );
							app.worpPosX = app.scr_hensu[1466 + app.plyIdx];
							app.worpPosY = app.scr_hensu[1468 + app.plyIdx];
							app.worpMuki = app.gchr_muki[app.plyIdx];
							app.worpMap	= app.scr_hensu[1464 + app.plyIdx];
							app.scr_hensu[6] = 6;
							app.local_map_jmp = -1;
						} else {
							if(num == (int)app.plyIdx){
								app.mapEV_clr_cansel = 2;
							}
							worp_pos_para_set(app, num );
						}
					}
				}
			} else {
				// Not finished: move by the speed scaled down by KEY_DIR_20.
				app.gchr_x[num] = ( app.gchr_object_x[num] += (short)( app.gchr_spd_x[num]/KEY_DIR_20 ) );
				app.gchr_y[num] = ( app.gchr_object_y[num] += (short)( app.gchr_spd_y[num]/KEY_DIR_20 ) );
				if( num < 2 ){
					app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
					app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
				}
			}
			app.inhala_dis = e;
		}

		
		//モンスターも押されないといけないね。
		if( num != (int)app.ply_act_num ) {
			// While bit 2 or 3 is set, the acting character rides on top of num at the same x,
			// with y = num.y - height + 8. For example, y 100 and height 24 give 84.
			if( (app.scr_hensu[1434] & ( 1<<2 | 1<<3 )) != 0 ) {
				app.gchr_x[ app.ply_act_num ] = ( app.gchr_object_x[ app.ply_act_num ] = app.gchr_x[ num ] );
				app.gchr_y[ app.ply_act_num ] = ( app.gchr_object_y[ app.ply_act_num ] = (short)( app.gchr_y[ num ] - app.gchr_atr_size_y[ num ] + 8 ) );
				if( (int)( app.ply_act_num ) < 2){
					app.ply_fmov_x[ app.ply_act_num ] = app.gchr_x[ app.ply_act_num ] * 65536;
					app.ply_fmov_y[ app.ply_act_num ] = app.gchr_y[ app.ply_act_num ] * 65536;
				}
			}
		}

		// Arrival checks: find what num overlaps, ignoring the warp character, both players (and
		// -1) and move type 5.
		if( r == 99 ) {
			r = h = 0;
			g = squ_hit_chk( app, (int)num,
						(int)app.gchr_object_x[ num ], (int)app.gchr_object_y[ num ], 2 );
			if( g == (int)app.worp_chr_idx ) {
				g = -1;
			}
			if( g < 2 || ( g != -1 && app.gchr_move_type[g] == 5) ) {
				g = -1;
			}
			
			bs_fg = 0;
			if( g != -1 ) {
				// A hit that counts, on a floor map_floor_chk accepts, offers the event to
				// Scr_event_go_chk with num in scr_hensu[11]. That slot is cleared again if the
				// event is refused.
				if( app.squ_hit_cnt > 1 || app.gchr_muki[ g ] != 127
					|| chr_succes_chk( app, (int)num, (int)g, 0 ) != 0 ) {
					if( map_floor_chk( app, (int)num, (int)app.gchr_object_x[ num ], 
							(int)app.gchr_object_y[ num ], app.gchr_muki[ num ], 2 ) != 0 ) {
						g = -1;
					} else {
						if( app.gchr_char_type[ num ] == 1 ) {
							app.scr_hensu[ 1 + 12 ] = 4;
						}
						app.scr_hensu[ 11 ] = (short)num;
						if( Scr_event_go_chk( app, (short)g ) ) {
							r = 2; //イベント処理
						} else {
							app.scr_hensu[ 11 ] = 0;
						}
					}
					bs_fg = 1;
				}
			}
			// With no hit counted, talk_chk probes in the facing of the partner (when g <= 1) or
			// the player. lif_thw_flg is set only around that call.
			if( bs_fg == 0 ) {
				if( g <= 1 ) {
					n = app.ply_sub_num;
				} else {
					n = app.plyIdx;
				}
				app.gchr_move_muki[ num ] = app.gchr_muki[ n ];
				app.lif_thw_flg = 1;
				w = talk_chk( app, (int)num, app.gchr_x[num], app.gchr_y[num], app.gchr_muki[ n ], 3 );
				app.lif_thw_flg = 0;
				// A result from 0 to atrWlk[3] restarts a character that is neither type 1 nor
				// KEY_DIR_6 in mode 11, and h records that restart.
				if( w >= 0 && w <= app.atrWlk[3] && app.gchr_char_type[num] != 1 && app.gchr_move_type[num] != KEY_DIR_6){
					ply_act_init( app, (int)num, 11 );
					if( num == 1 ){
						ply_efe_draw_clr( app );
						app.map_name_pha = 0;
					}
					h = 1;
				}
			}

			// Non-players save their lift position unless they came from mode 9 or were restarted
			// just above.
			if( p != 9 && app.gchr_char_type[ num ] != 0 && h == 0 ) {
				chr_lift_save( app, app.scr_hensu[ 299 ], app.scr_hensu[ 300 ], num, 1 );
			}
		}

		return( r );
	}

	/// <summary>
	/// Clears a finished move. For the current player, bit 4 being set gives joy_wait 3, then bits
	/// 4 and 5 are cleared. Any other character clears bits 2, 3 and 10 (and 5 when num &gt; 2) and
	/// ply_act_num. Both paths zero the speed, reset the height, clear flag 0x40 and set
	/// ply_act_flg to -1.
	/// </summary>
	private void ply_act_end( GameLib app, int num )
	{
		shared_data.syswindow_key_on_wait += 2;
		
		if( num == (int)app.plyIdx ){
			if( ( app.scr_hensu[1434] & 1<<4 ) != 0 ) {
				app.joy_wait = 3;
			}
			app.scr_hensu[1434] &= (short)~( ( 1<<4 ) | ( 1<<5 ) );
		} else {
			app.scr_hensu[1434] &= (short)~( ( 1<<2 ) | ( 1<<3 ) | ( 1<<10 ) );
			if(num == 1){
				// Character 1 rebuilds the follow buffer from the current player's position.
				ply_buf_chg(app, app.gchr_object_x[app.plyIdx], app.gchr_object_y[app.plyIdx], 0);
			}

			if( num > 2 ) {
				app.scr_hensu[1434] &= (short)~( ( 1<<5 ) );
			}
			app.ply_act_num = -1;
		}
		app.gchr_spd_x[ num ] = app.gchr_spd_y[ num ] = 0;
		chr_height_set( app, num );
		
		app.gchr_flg[ num ] &= (short)(~0x0040);
		app.ply_act_flg = -1;
		app.worpWalkOld = app.worpWalk = 0;
	}

	/// <summary>
	/// Does nothing unless scr_hensu[305] is 0. If continue_flg is 0 and the two stored maps
	/// differ, it only sets gamPha and continue_flg and returns before swapping.
	/// </summary>
	private void ply_main_chg( GameLib app )
	{
		int a, b, c, d;

		int e = app.scr_hensu[ 269 + app.plyIdx ];
		
		if(app.scr_hensu[305] == 0){
			if(app.continue_flg == 0 && app.scr_hensu[1464] != app.scr_hensu[1465]){
				app.gamPha = KEY_DIR_0;
				app.continue_flg = 2;
				return;
			}
			// Packs the map as (scr_hensu[299] & 63) << 2 | scr_hensu[300]. For example, 5 and 2
			// give 22.
			app.scr_hensu[1464 + app.plyIdx] = (short)(((app.scr_hensu[299] & 63) << 2) | app.scr_hensu[300]);
			// e is the player's slot, and hp is saved only for slots 0 and 1.
			if(e >= 0 && e < 2){
				app.scr_hensu[1452 + e] = app.gchr_hp[(int)app.plyIdx];
			}
			app.scr_hensu[1448 + app.plyIdx] = app.gchr_object_x[(int)app.plyIdx];
			app.scr_hensu[1450 + app.plyIdx] = app.gchr_object_y[(int)app.plyIdx];
			
			// If the saved maps differ, a warp to the partner's map is queued.
			if(app.scr_hensu[1464] != app.scr_hensu[1465]){
				app.scr_hensu[6] = 6;
				app.worpMap = app.scr_hensu[	1464 + app.ply_sub_num];
				app.continue_flg = 2;
				app.ply_chg_flg = 1;
				app.ply_sub_mov_flg = 0;
			}
			
			// With bit 1 clear, characters 0 and 1 swap current and old positions, and the two
			// players swap facings. Otherwise the player is set to face 3.
			if((app.scr_hensu[1434] & 1<<1) == 0){
				b = app.gchr_object_x[0];
				c = app.gchr_object_y[0];
				app.gchr_x[0] = (app.gchr_object_x[0] =
				app.gchr_old_x[0] = app.gchr_object_x[1]);
				app.gchr_y[0] = (app.gchr_object_y[0] =
				app.gchr_old_y[0] = app.gchr_object_y[1]);
				app.gchr_x[1] = (app.gchr_object_x[1] =
				app.gchr_old_x[1] = (short)b);
				app.gchr_y[1] = (app.gchr_object_y[1] =
				app.gchr_old_y[1] = (short)c);

				d = app.gchr_muki[app.plyIdx];
				app.gchr_muki[app.plyIdx] = (app.gchr_move_muki[app.plyIdx] =
				app.gchr_muki[app.ply_sub_num]);
				app.gchr_muki[app.ply_sub_num] = (app.gchr_move_muki[app.ply_sub_num] =
				(sbyte)d);
				chr_height_set(app, app.ply_sub_num );

				app.ply_fmov_x[0] = app.gchr_x[0] * 65536;
				app.ply_fmov_y[0] = app.gchr_y[0] * 65536;
				app.ply_fmov_muki[0] = app.gchr_muki[0];
			} else {
				app.gchr_muki[app.plyIdx] = 3;
			}
			app.gchr_spd[app.ply_sub_num] = KEY_DIR_3;

			// ply_sub_num takes the old scr_hensu[1435], which then toggles 0↔1 and becomes
			// plyIdx, so the two roles trade.
			app.ply_sub_num = (sbyte)app.scr_hensu[1435];
			app.scr_hensu[1435] = (short)((app.scr_hensu[1435] + 1) & 1);

			// Slots 291-292: when scr_hensu[290] is 0, slot 291 is simply set. Otherwise, if the
			// new player is in neither slot, it replaces the old player's slot, or slot 291 when
			// neither matches.
			if(app.scr_hensu[290] == 0){
				app.scr_hensu[291] = app.scr_hensu[1435];
			} else {
				int x = -1;
				for(a = 0; a < 2; a++){
					if(app.scr_hensu[291 + a] == app.ply_sub_num){
						x = a;
					} else if(app.scr_hensu[291 + a] == app.scr_hensu[1435]){
						break;
					}
				}
				if(a == 2){
					if(x == -1){
						x = 0;
					}
					app.scr_hensu[291 + x] = app.scr_hensu[1435];
				}
			}
			gctrl_char_view_change(app, app.scr_hensu[1435]);

			app.cptDrw |= (1<<1);
			app.plyIdx = (sbyte)app.scr_hensu[1435];
			app.mag_atk_cnt = 0;
			app.not_mag_cnt = 0;
			app.ply_hit_mst = 0;
			app.ply_jmp_cnt = 0;

			// If either saved position lies outside the scroll bounds, the scroll is reinitialised
			// with next_sroll_init = 3.
			if( scroll_area_chk(app, app.scr_hensu[1448], app.scr_hensu[1450] ) == 0 ||
				scroll_area_chk(app, app.scr_hensu[1449], app.scr_hensu[1451] ) == 0 ) {
				app.next_sroll_init = 3;
			}			
		}
	}

	/// <summary>
	/// Returns 1 when x,y is inside the half-open scroll rectangle, where the max edges are
	/// excluded.
	/// </summary>
	private int scroll_area_chk(GameLib app, int x, int y )
	{
		if( x >= app.scr_min_x && x < app.scr_max_x && y >= app.scr_min_y && y < app.scr_max_y ) {
			return( 1 );
		}
		return( 0 );
	}

	private void ply_trace( GameLib app )
	{
	}

	private void ply_npc_init( GameLib app )
	{
		app.ply_npc_num = 0;
		app.ply_npc_img = 0;
		app.ply_npc_muki = 3;
	}

	/// <summary>
	/// Returns ply_npc_num only when it is positive, scr_hensu[1439] is positive and equal to
	/// ply_npc_img, and returns 0 otherwise. ply_npc_chk applies the same test as a 0/1 flag.
	/// </summary>
	private int ply_npc_get( GameLib app )
	{
		int num;

		num = 0;
		if( app.scr_hensu[1439] > 0 && app.ply_npc_num > 0 &&
			app.scr_hensu[1439] == app.ply_npc_img ) {
			num = app.ply_npc_num;
		}
		return( num );
	}

	private int ply_npc_chk( GameLib app )
	{
		int flg;

		flg = 0;
		if( app.scr_hensu[1439] > 0 && app.ply_npc_num > 0 &&
			app.scr_hensu[1439] == app.ply_npc_img ) {
			flg = 1;
		}
		return( flg );
	}

	/// <summary>
	/// Also requires bit 1 of scr_hensu[1434] clear, or plyIdx 0.
	/// </summary>
	private int ply_npc_act_chk( GameLib app )
	{
		int flg;
		int num;

		flg = 0;
		num = ply_npc_get( app );
		if( num > 0 ) {
			if(( app.scr_hensu[1434] & 0x2 ) == 0 || app.plyIdx == 0 ) {
				flg = 1;
			}
		}
		return( flg );
	}

	/// <summary>
	/// Measures centre to centre. mod 0 uses sub_dis_get, and any other value uses
	/// sub_dis_get_light.
	/// </summary>
	private int chr_dis_get(GameLib app, int num1, int  num2, int  mod )
	{
		int	 a, dis;
		int	x1, x2, y1, y2;

		x1 = app.gchr_object_x[num1] + (app.gchr_atr_size_x[num1]/2);
		y1 = app.gchr_object_y[num1] + (app.gchr_atr_size_y[num1]/2);

		if( mod == 0 ) {
			x2 = app.gchr_object_x[num2] + (app.gchr_atr_size_x[num2]/2);
			y2 = app.gchr_object_y[num2] + (app.gchr_atr_size_y[num2]/2);
			a = sub_dis_get(app, x1,	y1, x2, y2 );
		} else {
			x2 = app.gchr_object_x[num2] + (app.gchr_atr_size_x[num2]/2);
			y2 = app.gchr_object_y[num2] + (app.gchr_atr_size_y[num2]/2);
			a = sub_dis_get_light(app, x1, y1, x2, y2 );
		}

		dis = a;
		return( dis );
	}

	/// <summary>
	/// Widens num's box by siz toward vec: 0 max x, 1 min y, 2 min x, 3 max y, 4-7 the corner
	/// pairs, and any other value every side. It returns 1 on strict overlap with trg, so boxes
	/// that only touch do not count. For example, width 16 at x 0 with vec 0 and siz 8 reaches x
	/// 23, which misses a target at x 23.
	/// </summary>
	private int chr_wid_range_chk( GameLib app, int num, int trg, int vec, int siz )
	{
		int sx1, sy1, dx1, dy1;
		int sx2, sy2, dx2, dy2;
		
		sx1 = app.gchr_x[ num ];
		sy1 = app.gchr_y[ num ];
		sx2 = app.gchr_x[ num ] + ( app.gchr_atr_size_x[ num ] - 1 );
		sy2 = app.gchr_y[ num ] + ( app.gchr_atr_size_y[ num ] - 1 );
		
		if( vec == 0 ) {
			sx2 += siz;
		} else if( vec == 1 ) {
			sy1 -= siz;
		} else if( vec == 2 ) {
			sx1 -= siz;
		} else if( vec == 3 ) {
			sy2 += siz;
		} else if( vec == 4 ) {
			sx2 += siz;
			sy1 -= siz;
		} else if( vec == 5 ) {
			sx1 -= siz;
			sy1 -= siz;
		} else if( vec == 6 ) {
			sx1 -= siz;
			sy2 += siz;
		} else if( vec == 7 ) {
			sx2 += siz;
			sy2 += siz;
		} else {
			sx1 -= siz;
			sy1 -= siz;
			sx2 += siz;
			sy2 += siz;
		}
		
		dx1 = app.gchr_x[ trg ];
		dy1 = app.gchr_y[ trg ];
		dx2 = app.gchr_x[ trg ] + ( app.gchr_atr_size_x[ trg ] - 1 );
		dy2 = app.gchr_y[ trg ] + ( app.gchr_atr_size_y[ trg ] - 1 );
		
		if( sx1 < dx2 && sx2 > dx1 && sy1 < dy2 && sy2 > dy1 ) {
			return( 1 );
		}
		return( 0 );
	}

}
