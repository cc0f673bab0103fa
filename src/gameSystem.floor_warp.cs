public partial class gameSystem {
	/// <summary>
	/// Indexed by gchr_weight%10 in eve_sikake_ctrl; each qualifying character adds its entry to
	/// the total weight that shifts the sikake targets.
	/// </summary>
	sbyte[]		sikake_wit;
	/// <summary>
	/// Rest y position of each sikake character; eve_sikake_ctrl offsets it by the total weight,
	/// with index 1 moving the opposite way.
	/// </summary>
	short[]		sikake_pos;
	/// <summary>
	/// Row chosen by a saved think value; column 0 is the move type restored by eve_sinkei_ctrl
	/// when a sequence fails.
	/// </summary>
	sbyte[][]	mst_think_tbl;

	/// <summary>
	/// Runs two passes over scr_hensu. First, when map_flo_max_tbl says the map has floors, each
	/// live move-type-5 character gets its position and packed speed/direction saved, up to
	/// flo_idx_max of them. Then the follower snapshot is refreshed exactly as chr_lift_save mode 0
	/// does.
	/// </summary>
	void sp_chr_save( GameLib app, int map, int pla ) {
		int i,n,tmp;
		int cnt;

		cnt = 0;

		n = map_flo_max_tbl[map][pla];
		if( n > 0 ) {
			for( i = PLY_NUM; i < app.eveChrCnt; i++ ) {
				if( app.gchr_move_type[i] == 5 ) {	/* CHRTBL_SP_MOV */
					if( gchr_chk_life(app,i) ) {
						// Once flo_idx_max floors are saved, later floors are passed over, so only
						// as many slots as mov_flor_init filled are written.
						if( cnt == app.flo_idx_max ) {
							continue;
						}
						// The slot comes from column 1 of the floor's think row, which
						// mov_flor_init matched against flo_idx_max, so save and restore meet at
						// flo_start_idx plus that value. Speed goes in the high byte and direction
						// in the low byte: speed 4, direction 2 gives 0x0402, which mov_flor_init
						// splits back with >>8 and &0xff.
						tmp = app.flo_start_idx + flo_thk_tbl[app.gchr_think_val[i]][1];
						//save x
						app.scr_hensu[1471 +tmp] = app.gchr_x[i];
						//save y
						app.scr_hensu[1472 +tmp] = app.gchr_y[i];
						//save speed and direction
						app.scr_hensu[1473 +tmp] = (short)( ( app.gchr_spd[i] << 8 ) | app.gchr_move_muki[i] );
						cnt++;
					}
				}
			}
		}

		// scr_hensu[1470] counts follower entries; their character indexes sit at 1514+d, and a 0
		// marks an empty entry. The snapshot blocks start 20 apart, so d must stay below 20 to
		// keep within its own block.
		n = app.scr_hensu[1470];
		for( i = 0; i < n; i++ ) {
			int d = i;
			tmp = app.scr_hensu[1514 +d];		/* SV_CHR_FOL_IDX */
			if( tmp > 0 ) {
				app.scr_hensu[1474 +d] = app.gchr_x[tmp];			//x save
				app.scr_hensu[1494 +d] = app.gchr_y[tmp];			//y save
				app.scr_hensu[1534 +d] = (short)(app.gchr_image_num[tmp]&0xff);	//img save
				app.scr_hensu[1554 +d] = (short)(app.gchr_muki[tmp]  &0xff);		//muki save
			}
		}
	}

	/// <summary>
	/// Copies live position, image and facing into the follower snapshot. Mode 0 refreshes every
	/// non-empty entry; any other mode refreshes only the entry holding num and stops at the first
	/// match. map and pla are not read.
	/// </summary>
	void chr_lift_save( GameLib app, int map, int pla, int num, int mode ) {
		int i,n,chr;

		n = app.scr_hensu[1470];					/* SV_CHR_FOL_CNT */
		for( i = 0; i < n; i++ ) {
			int d = i;
			chr = app.scr_hensu[1514 +d];			/* SV_CHR_FOL_IDX */
			if( mode == 0 ) {
				if( chr == 0 ) {
					continue;
				}
				//x save
				app.scr_hensu[1474 +d] = app.gchr_x[chr];
				//y save
				app.scr_hensu[1494 +d] = app.gchr_y[chr];
				//img save
				app.scr_hensu[1534 +d] = (short)(app.gchr_image_num[chr]&0xff);
				app.scr_hensu[1554 +d] = (short)(app.gchr_muki[chr]  &0xff);
			} else {
				// A num of 0 never matches, because empty entries are skipped first.
				if( chr == 0 || chr != num ) {
					continue;
				}
				//x save
				app.scr_hensu[1474 +d] = app.gchr_x[chr];
				//y save
				app.scr_hensu[1494 +d] = app.gchr_y[chr];
				//img save
				app.scr_hensu[1534 +d] = (short)(app.gchr_image_num[chr]&0xff);
				app.scr_hensu[1554 +d] = (short)(app.gchr_muki[chr]  &0xff);
				break;
			}
		}
	}

	/// <summary>
	/// Returns false when the box from (x,y) to (x+sizX, y+sizY) touches any saved follower
	/// snapshot other than num's, each snapshot taken as 60 wide (x to x+59). Otherwise, unless num
	/// is the player, it returns false when the box touches the player's current box. Edges are
	/// inclusive: x=0, sizX=60 gives o_x=60, which still touches a follower at t_x=60. The
	/// do/while(false) runs once.
	/// </summary>
	bool lift_suc_chk( GameLib app, int num, int x, int y, int sizX, int sizY ) {
		bool	dmy;
		int		i,n,chr;
		int n_x,n_y,o_x,o_y;

		do {
			dmy = false;

			n_x = x;
			n_y = y;

			o_x = x + sizX;
			o_y = y + sizY;

			n = app.scr_hensu[1470];	/* SV_CHR_FOL_CNT */
			for( i = 0; i < n; i++ ) {
				int j = i;
				chr = app.scr_hensu[1514 +j];	/* SV_CHR_FOL_IDX */
				if( chr == 0 || chr == num ) {
					continue;
				}

				int t_x = app.scr_hensu[1474 +j];	/* SV_CHR_X_L */
				int t_y = app.scr_hensu[1494 +j];	/* SV_CHR_Y_L */
				int t_o_x = t_x + 59;
				int t_o_y = t_y + 59;

				if( n_x > t_o_x || o_x < t_x ) {
					continue;
				}
				if( n_y > t_o_y || o_y < t_y ) {
					continue;
				}

				return false;
			}

			// dmy becomes true when the boxes are apart on either axis, so only overlap on both
			// axes rejects.
			if( num != app.plyIdx ) {
				int t_x = app.gchr_x[app.plyIdx];
				int t_y = app.gchr_y[app.plyIdx];
				int t_o_x = t_x + ( app.gchr_atr_size_x[app.plyIdx] - 1 );
				int t_o_y = t_y + ( app.gchr_atr_size_y[app.plyIdx] - 1 );

				if( n_x > t_o_x || o_x < t_x ) {
					dmy = true;
				}
				if( n_y > t_o_y || o_y < t_y ) {
					dmy = true;
				}

				if( !dmy ) {
					return false;
				}
			}

		} while(false);
		return true;
	}

	/// <summary>
	/// Sixteen fixed-floor slots, with -1 marking a free slot.
	/// </summary>
	void kotei_flo_init( GameLib app ) {
		app.kotei_flo_cnt = 0;
		for( int n = 0; n < 16; n++ ) {
			app.kotei_flo_num[n] = -1;
		}
	}

	/// <summary>
	/// The scan keeps the first free slot in a, but breaks early when num is already stored. i then
	/// stays below 16, so a duplicate request writes nothing. When every slot is taken, a stays -1
	/// and the request is dropped. Position and size are stored divided by 60 with truncation: x
	/// 150 becomes 2, and size 90 becomes 1.
	/// </summary>
	void kotei_flo_req( GameLib app, int num ) {
		int i;
		int a;

		a = -1;
		for( i = 0; i < 16; i++ ) {
			if( app.kotei_flo_num[i] == -1 ) {
				if( a == -1 ) {
					a = i;
				}
			} else if( app.kotei_flo_num[i] == num ) {
				a = i;
				break;
			}
		}

		if( i == 16 && a != -1 ) {
			app.kotei_flo_num[a] = (short)num;
			app.kotei_flo_x [a] = (short)(app.gchr_x[num] / 60);
			app.kotei_flo_y [a] = (short)(app.gchr_y[num] / 60);
			app.kotei_flo_sx[a] = (short)(app.gchr_atr_size_x[num] / 60);
			app.kotei_flo_sy[a] = (short)(app.gchr_atr_size_y[num] / 60);
			app.kotei_flo_cnt++;
		}
	}

	/// <summary>
	/// Clears the first slot holding num. If the count goes negative, the whole table is reset.
	/// </summary>
	void kotei_flo_free( GameLib app, int num ) {
		int i,n;

		n = -1;
		for( i = 0; i < 16; i++ ) {
			if( app.kotei_flo_num[i] == num ) {
				n = i;
				break;
			}
		}
		if( n != -1 ) {
			app.kotei_flo_num[n] = -1;
			app.kotei_flo_cnt--;
			if( app.kotei_flo_cnt < 0 ) {
				kotei_flo_init(app);
			}
		}
	}

	/// <summary>
	/// mx and my are in the same divided-by-60 units as the table. The range is half-open: x 2 with
	/// sx 1 matches only mx 2. n counts the occupied slots examined, so the loop ends once
	/// kotei_flo_cnt of them have been checked.
	/// </summary>
	int kotei_flo_chk( GameLib app, int mx, int my ) {
		int i,n,ret;

		ret = 0;

		n = 0;
		for( i = 0; i < 16 && n < app.kotei_flo_cnt; i++ ) {
			if( app.kotei_flo_num[i] == -1 ) {
				continue;
			}
			if( mx >= app.kotei_flo_x[i] && mx < app.kotei_flo_x[i] + app.kotei_flo_sx[i] &&
				my >= app.kotei_flo_y[i] && my < app.kotei_flo_y[i] + app.kotei_flo_sy[i]) {
				ret = 1;
				break;
			}
			n++;
		}
		return ret;
	}

	/// <summary>
	/// flo_pos is the low 6 bits of scr_hensu[299] shifted left 2, ORed with scr_hensu[300]; 5 and
	/// 1 give 21. The table row must match flo_pos in column 0 and the running flo_idx_max in
	/// column 1; a -1 in column 0 ends the table. Column 6 doubled is the speed. Column 7 is a
	/// scr_flg index, or 999 for none, and while that flag is zero the floor waits at speed 0.
	/// </summary>
	void mov_flor_init( GameLib app, int num ) {
		int i,n,x,muki,img,bef;
		int flo_pos;
		int suc_flg = 0;

		flo_pos = ( ( app.scr_hensu[299] & 0x3f ) << 2 ) | app.scr_hensu[300];
		for( i = 0; flo_thk_tbl[i][0] != (short)( -1 ); i++ ) {
			if( flo_thk_tbl[i][0] == flo_pos && flo_thk_tbl[i][1] == app.flo_idx_max ) {
				suc_flg = 1;
				app.gchr_think_val [num] = (short)i;						/* 基本思考 */
				app.gchr_think_cnt [num] = (sbyte)flo_thk_tbl[i][5];		/* 思考カウンタ */
				app.gchr_bas_spd   [num] = (short)(flo_thk_tbl[i][6] * 2);	/* 基本速度 */

				app.gchr_flg[num] |= 0x80;

				app.gchr_spd[num] = app.gchr_bas_spd[num];

				if( flo_thk_tbl[i][7] != 999 && app.scr_flg[flo_thk_tbl[i][7]] == 0 ) {
					app.gchr_spd[num] = 0;
				}

				//初期向き取得
				if( ( flo_thk_tbl[i][2] & 1 ) == 0 ) {
					//左右に動く
					x = flo_thk_tbl[i][3] > flo_thk_tbl[i][4] ? 2 : 0;
				} else {
					//上下に動く
					x = flo_thk_tbl[i][3] > flo_thk_tbl[i][4] ? 1 : 3;
				}
				// On the horizontal axis, column 3 greater than column 4 gives direction 2, which
				// mov_flor_think treats as decreasing x. The first target is column 4 times 60.
				app.gchr_move_muki[num] = (sbyte)x;
				bef = flo_thk_tbl[i][4]*60;

				// A saved x of -1 or a speed byte of 0 or less means nothing usable is saved, so
				// the current spot is recorded. Otherwise the saved position and direction are
				// restored. If the restored direction differs from the initial one, the floor is
				// heading back, so column 3 becomes the target.
				n = app.flo_start_idx + app.flo_idx_max;
				muki = ( app.scr_hensu[1473 + n] >> 8 ) & 0xff;
				if( app.scr_hensu[1471 +n] == -1 || muki <= 0 ) {
					//ずれた情報を初期化
					app.scr_hensu[1471 +n] = app.gchr_object_x[num];
					app.scr_hensu[1472 +n] = app.gchr_object_y[num];
				} else {
					//ずれたところに配置
					app.gchr_x[num] = app.gchr_object_x[num] = app.scr_hensu[1471 +n];
					app.gchr_y[num] = app.gchr_object_y[num] = app.scr_hensu[1472 +n];
					app.gchr_move_muki[num] = (sbyte)( app.scr_hensu[1473 + n] & 0xff );

					app.gchr_think_cnt[num] = 0;
					if( x != app.gchr_move_muki[num] ) {
						bef = flo_thk_tbl[i][3]*60;
					}
				}

				//移動時の決められたポイントが何ポイントか
				if( flo_thk_tbl[i][2] == 0 ) {
					// The axis is chosen by column 2 being exactly 0, the same test mov_flor_think
					// uses to read the target back.
					app.gchr_bef_x[num] = (short)bef;
				} else {
					app.gchr_bef_y[num] = (short)bef;
				}

				// Raising flo_idx_max makes the next floor on the map match the next column-1
				// value, and bounds how many floors sp_chr_save writes.
				app.flo_idx_max++;
				break;
			}
		}

		// A character with no matching row is registered as a fixed floor instead.
		if( suc_flg == 0 ) {	/* 固定化フロアか？ */
			kotei_flo_req(app, num);	/* 固定化リクエスト */
		}
	}

	/// <summary>
	/// Returns 1 only on the call where a stopped floor's start flag has become nonzero, restoring
	/// its base speed. Later calls return 0 because the speed is no longer 0.
	/// </summary>
	int mov_flor_flg_chk( GameLib app, int num ) {
		int i,ret;
		ret = 0;

		i = app.gchr_think_val[num];
		if( flo_thk_tbl[i][7] != 999 ) {
			if( app.gchr_spd[num] == 0 && app.scr_flg[flo_thk_tbl[i][7]] != 0 ) {
					app.gchr_spd[num] = app.gchr_bas_spd[num];
					ret = 1;
			}
		}

		return ret;
	}

	/// <summary>
	/// The floor box spans gchr_x to gchr_x+59 on each axis. Another character counts as riding
	/// when its point (x+30, y+45) lies inside that box. With mode nonzero, the first rider found
	/// returns 1 and nothing moves. With mode 0, every rider is pushed by the floor's speed and
	/// direction, and 0 is returned.
	/// </summary>
	int mov_flor_hit_chk( GameLib app, int num, int x, int y, int mode ) {
		int i,o_x,o_y,n_x,n_y,typ;
		sbyte muki;

		muki = app.gchr_move_muki[num];
		o_x = app.gchr_x[num] + 59;
		o_y = app.gchr_y[num] + 59;

		for( i = app.eveChrCnt-1; i >= 0; i-- ) {
			if( i == num || i == app.ply_act_num || app.gchr_move_type[i] == 5 ) {
				continue;
			}
			// The sub character is carried only while bit 0x2 of scr_hensu[0x59a] is set.
			if( i == app.ply_sub_num && ( app.scr_hensu[0x59a] & 0x2 ) == 0 ) {
				continue;
			}
			if( i == 0 && app.ply_efe_num == 1 && app.ply_efe_cnt > 0 ) {
				continue;
			}
			if( !gchr_chk_life(app,i) ) {
				continue;
			}
			if( ( app.gchr_flg[i] & 0x20 ) != 0 ) {
				continue;
			}

			n_x = app.gchr_x[i] + 30;	/* キャラのあたりサイズに合わせてここを修正 */
			n_y = app.gchr_y[i] + 45;

			if( n_x < app.gchr_x[num] || n_x > o_x || n_y < app.gchr_y[num] || n_y > o_y ) {
				continue;
			}
			if( mode != 0 ) {
				return 1;
			}

			app.now_mov_flg = 4;
			app.gchr_flg[i] |= 0x80;

			//もしプレイヤーなら
			if( app.plyIdx == i ) {
				app.flo_ply_sub_flg = 2;
			}

			// Flag 0x80 is set only for the duration of this move and cleared right after.
			gctrl_gchr_move(app, i, muki, app.gchr_spd[num], 4, app.gchr_spd[num], 1);
			app.gchr_flg[i] &= ~0x80;

			//プレイヤーなら
			if( i == 0 ) {
				// Places ply_act_num above character 0 with its bottom 8 pixels overlapping: with
				// y=300 and a height of 60, 300-59+8 gives 249. The 16.16 fixed-point copies are
				// updated too, so they match the new spot.
				if( ply_status_chk(app,0) ) {
					y = app.gchr_y[i] - ( app.gchr_atr_size_y[app.ply_act_num] - 1 ) + 8;
					app.gchr_x[app.ply_act_num] = app.gchr_object_x[app.ply_act_num] = app.gchr_x[i];
					app.gchr_y[app.ply_act_num] = app.gchr_object_y[app.ply_act_num] = (short)y;
					if( app.ply_act_num < PLY_NUM ) {
						app.ply_fmov_x[app.ply_act_num] = app.gchr_x[app.ply_act_num] << 16;
						app.ply_fmov_y[app.ply_act_num] = app.gchr_y[app.ply_act_num] << 16;
					}
				}
			}

			if( i == app.ply_sub_num ) {
				app.ply_sub_mov_flg = 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// When the floor reaches or passes its target on its axis, it is snapped onto the target. The
	/// target then swaps between columns 3 and 4, and the think counter reloads. (muki+2)&amp;3
	/// reverses direction, turning 0 into 2 and 1 into 3. Example: target 240 with column 3 at 4
	/// gives b=4, so the next target is column 4 times 60.
	/// </summary>
	void mov_flor_think( GameLib app, int num, int x, int y ) {
		int i,b,muki;

		muki = app.gchr_move_muki[num];
		i = app.gchr_think_val[num];
		if( flo_thk_tbl[i][2] == 0 ) {
			b = app.gchr_bef_x[num];
			if( ( muki == 2 && x <= b ) || ( muki == 0 && x >= b ) ) {
				app.gchr_x[num] = app.gchr_object_x[num] = (short)b;
				b /= 60;
				if( b == flo_thk_tbl[i][3] ) {
					b = flo_thk_tbl[i][4];
				} else {
					b = flo_thk_tbl[i][3];
				}
				app.gchr_think_cnt[num] = (sbyte)flo_thk_tbl[i][5];
				app.gchr_bef_x[num] = (short)( b * 60 );

				app.gchr_move_muki[num] = (sbyte)((app.gchr_move_muki[num]+2)&3);
			}
		} else {
			b = app.gchr_bef_y[num];
			if( ( muki == 1 && y <= b ) || ( muki == 3 && y >= b ) ) {
				app.gchr_y[num] = app.gchr_object_y[num] = (short)b;
				b /= 60;
				if( b == flo_thk_tbl[i][3] ) {
					b = flo_thk_tbl[i][4];
				} else {
					b = flo_thk_tbl[i][3];
				}
				app.gchr_think_cnt[num] = (sbyte)flo_thk_tbl[i][5];
				app.gchr_bef_y[num] = (short)( b * 60 ) ;

				app.gchr_move_muki[num] = (sbyte)(( app.gchr_move_muki[num]+2)&3);
			}
		}
	}

	/// <summary>
	/// Mod 0 compares centres: a size of 0 or less falls back to 60, and a size of 60 puts the
	/// centre at x+29. A sub_dis_get result of 16 or less counts as a hit. Any other mod uses an
	/// inclusive box overlap, and only against a live idx without flag 0x20.
	/// </summary>
	int chr_succes_chk( GameLib app, int num, int idx, int mod ) {
		int w,h,p,o_x,o_y,t_x,t_y,tx,ty;
		int ret;
		ret = 0;

		if( mod == 0 ) {		/* キャラのサイズのあたりをとる */
			w = app.gchr_atr_size_x[num] > 0 ? app.gchr_atr_size_x[num] - 1 : 60;
			h = app.gchr_atr_size_y[num] > 0 ? app.gchr_atr_size_y[num] - 1 : 60;
			o_x = app.gchr_x[num] + w/2;
			o_y = app.gchr_y[num] + h/2;

			w = app.gchr_atr_size_x[idx] > 0 ? app.gchr_atr_size_x[idx] - 1 : 60;
			h = app.gchr_atr_size_y[idx] > 0 ? app.gchr_atr_size_y[idx] - 1 : 60;
			t_x = app.gchr_x[idx] + w/2;
			t_y = app.gchr_y[idx] + h/2;

			p = sub_dis_get(app,o_x,o_y,t_x,t_y);
			if( p <= 16 ) {
				ret = 1;
			}
		} else {
			w = app.gchr_x[num] + ( app.gchr_atr_size_x[num] - 1 );
			h = app.gchr_y[num] + ( app.gchr_atr_size_y[num] - 1 );
	
			/* キャラが存在し、且つ通りぬけ非ヒット状態でない場合 */
			if( gchr_chk_life(app,idx) && ( app.gchr_flg[idx] & 0x20 ) == 0 ) {
					tx = app.gchr_x[idx] + ( app.gchr_atr_size_x[idx] - 1 );
					ty = app.gchr_y[idx] + ( app.gchr_atr_size_y[idx] - 1 );

					if( ( app.gchr_x[num] <= tx && w >= app.gchr_x[idx] ) &&
						( app.gchr_y[num] <= ty && h >= app.gchr_y[idx] ) )
					{
						ret = 1;
					}
			}
		}
		return ret;
	}

	/// <summary>
	/// Sums the weights of characters whose box covers at least 32 pixels on both axes of the
	/// region x 432–576, y 288–432. That total moves the sikake characters. Success is reported
	/// when the last one rests at the midpoint with a total of 18 on two calls in a row.
	/// </summary>
	void eve_sikake_ctrl( GameLib app ) {
		int i;
		int chk_wit;
		int n;
		int tmp;
		int sx,sy;

		chk_wit = 0;
		tmp = 0;

		//キャラ全部での重さを調べる
		for( i = app.eveChrCnt-1; i >= 0; i-- ) {
			if( app.gchr_char_type[i] == 0 ||		//PC タイプなら
				app.gchr_weight[i]%10 <= 0 ||		//重さのタイプが0か
				i == app.ply_act_num ) 	{			//透明キャラなら
				continue;
			}
	
			sx = sy = 0;									//調べる位置
			n = app.gchr_x[i] + ( app.gchr_atr_size_x[i] - 1 );
			tmp = app.gchr_y[i] + ( app.gchr_atr_size_y[i] - 1 );
			// Coverage is measured from whichever edge falls inside the region. Example: x=400,
			// width 60 gives a right edge of 459 and coverage 27, which is under 32 and so
			// ignored.
			if( n > 432 && n < 576 ) {
				sx = n - 432;
			}
			else if( 432 < app.gchr_x[i] && app.gchr_x[i] < 576 ) {
				sx = 576 - app.gchr_x[i];
			}
			if( tmp > 288 && tmp < 432 ) {
				sy = tmp - 288;
			} else if( 288 < app.gchr_y[i] && app.gchr_y[i] < 432 ) {
				sy = 432 - app.gchr_y[i];
			}

			if( sx >= 32 && sy >= 32 ) {
				chk_wit += sikake_wit[app.gchr_weight[i]%10];
			}
		}

		//位置調整
		for( i = 0; i < app.sikake_idx_max; i++ ) {
			tmp = app.sikake_num[i];
			if( chk_wit > 0 ) {
				sy = chk_wit;
				if( i == 1 ) {
					sy *= -1;
				}
				app.sikake_chk_y[i] = (short)( sikake_pos[i] + sy );
			} else {
				app.sikake_chk_y[i] = sikake_pos[i];
			}
			//描画位置用変数である座標を利用
			if( app.gchr_y[tmp] != app.sikake_chk_y[i] ) {
				if( app.gchr_y[tmp] < app.sikake_chk_y[i] ) {
					app.gchr_y[tmp] = app.gchr_object_y[tmp]++;
				} else {
					app.gchr_y[tmp] = app.gchr_object_y[tmp]--;
				}
			}
		}

		// After the loop, tmp holds the last sikake character, and that character's y is what the
		// midpoint test checks.
		if( app.scr_flg[0x679] != 0 ) {
			return;
		}
		if( app.sikake_idx_max == 0 ) {
			return;
		}
		if( app.scr_flg[0x672] == 0 ) {
			return;
		}

		app.omori_wit = chk_wit;
		if( app.scr_flg[0x679] == 0 && app.gchr_y[tmp] == ( sikake_pos[0] + sikake_pos[1] ) / 2 &&
			app.omori_wit_old == app.omori_wit && app.omori_wit == 18 )
		{
			if( ply_status_chk(app,2) ) {
				ply_act_end(app, app.ply_act_num);	/* プレイヤーの発光終わり */
			}
			app.scr_hensu[0] = 3;
			app.scr_flg[0x679] = 1;		/* 成功したのでこのフラグを成功させる */
			return;
		}
		// The old weight is stored only when the check fails, so two consecutive calls at 18 are
		// needed for success.
		app.omori_wit_old = app.omori_wit;
	}

	//フロア12関係
	void eve_sinkei_ctrl( GameLib app, int num, int img, sbyte thk ) {
		int i;

		if( app.mst_eve_cnt % 2 == 0 || img == app.mst_eve_pat[app.mst_eve_cnt-1] ) {
			app.mst_eve_num[app.mst_eve_cnt] = num;
			app.mst_eve_thk[app.mst_eve_cnt] = thk;
			app.mst_eve_pat[app.mst_eve_cnt] = img;

			app.gchr_move_type[num] = 1;//CHRTBL_EVE;
			app.gchr_think_val[num] = 0;

			if( app.mst_eve_cnt % 2 != 0 ) {		/* ２ボタン押すと成功 */
				snd_req_sub( app, 14, 1 );
				app.mst_eve_suc++;
				if( app.mst_eve_suc >= 4 ) {		/* ４つ成功 */
					app.scr_hensu[1436] = 4;
					app.scr_hensu[0] = 3;
				}
			}
			app.mst_eve_cnt++;

		} else {									/* 失敗したらやり直し */
			app.scr_hensu[1436] = 2;

			for( i = app.mst_eve_cnt-1; i >= 0; i-- ) {
				app.gchr_think_val[app.mst_eve_num[i]] = app.mst_eve_thk[i];
				app.gchr_move_type[app.mst_eve_num[i]] = mst_think_tbl[app.mst_eve_thk[i]][0];
				app.mst_mov_typ[app.mst_eve_num[i]] = 0;
			}
			app.mst_eve_suc = app.mst_eve_cnt = 0;

			for( i = 0; i < 20; i++ ) {
				app.mst_eve_pat[i] = 0;
			}
		}
	}

	/// <summary>
	/// Each flg tests bits of scr_hensu[1434]; flg 0 is true when either bit 0x4 or bit 0x8 is set.
	/// Any other flg value returns false.
	/// </summary>
	bool ply_status_chk( GameLib app, int flg ) {
		if(flg == 0) { //PLY_STF_HONPU
			if( ( app.scr_hensu[1434] & 0x000c ) != 0 ) {	/*	本ふるのフラグ読み込み	*/
				return true;
			}
		} else if(flg == 1) { //PLY_STF_BSURI
			if( ( app.scr_hensu[1434] & 0x0004 ) != 0 ) {	/*	バケモノすりは押しフラグ読み込み	*/
				return true;
			}
		} else if(flg == 2) { //PLY_STF_LSW
			if( ( app.scr_hensu[1434] & 0x0008 ) != 0 ) {	/*	ランタンスイッチ読み込み	*/
				return true;
			}
		}else if(flg == 3) { //PLY_STF_TALK
			if( ( app.scr_hensu[1434] & 0x0002 ) != 0 ) {	/*	会話フラグ読み込み	*/
				return true;
			}
		} else if(flg == 4) { //PLY_STF_DEMO
			if( ( app.scr_hensu[1434] & 0x0080 ) != 0 ) {	/*	デモ中フラグ読み込み	*/
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// x and y are in divided-by-60 units. With no view area (v2num below 0), the bounds are 0 up
	/// to map_size; the upper bound is exclusive. Returns true when outside.
	/// </summary>
	bool map_over_chk( GameLib app, int num, int x, int y ) {
		int v2chk_x,v2chk_y,v2chk_ex,v2chk_ey;

		v2chk_x = v2chk_y = 0;
		v2chk_ex = app.map_size_x;
		v2chk_ey = app.map_size_y;

		int v2num;
		v2num = gctrl_v2_chr_view_idx_area_get( app, num );
		if( v2num >= 0 ) {
			v2chk_x = app.v2_scr_min_x[v2num] / 60;
			v2chk_y = app.v2_scr_min_y[v2num] / 60;
			v2chk_ex = app.v2_scr_max_x[v2num] / 60;
			v2chk_ey = app.v2_scr_max_y[v2num] / 60;
		}

		if( x < v2chk_x || x >= v2chk_ex || y < v2chk_y || y >= v2chk_ey ) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Tests the character's last 60-pixel column and bottom row against the warp box. Example: x
	/// 120, width 120 gives n_x=180; a warp at x 180, width 60 fits, since 180&gt;=180 and
	/// 240&lt;=240. Failing vertically, it still passes when n_y is exactly 30 above the warp top
	/// and the tile under that point is in the atrWlk[9] range.
	/// </summary>
	bool worp_area_in_chk(GameLib app, int num, int i) {
		bool ret;
		int n_x,n_y,tmp_x,tmp_y;
		ret = false;

		tmp_x = tmp_y = 0;
		n_x = app.gchr_x[num] + app.gchr_atr_size_x[num] - 60;						/* 右側の点 */
		n_y = app.gchr_y[num] + app.gchr_atr_size_y[num] - 60;						/* 足元の点 */

		if( n_x >= app.worp_x[i] && ( n_x + 60 ) <= ( app.worp_x[i] + app.worp_atr_size_x[i] ) ) {	/* ワープポイントと重なる場所にいるか */
			tmp_x = 1;
		}
		if( n_y >= app.worp_y[i] && ( n_y + 60 ) <= ( app.worp_y[i] + app.worp_atr_size_y[i] ) ) {	/* ワープポイントと重なる場所にいるか */
			tmp_y = 1;
		}

		if( tmp_x == 1 && tmp_y == 1 ) {
			ret = true;
		} else if( tmp_x != 0 && n_y == ( app.worp_y[i] - 30 ) ) {	/* Y+30 の計算条件に合うのか調べておく */
			int x,y,typ;

			typ = app.atrWlk[9];
			int cnt = app.atrWlkCnt[9];

			if( cnt > 0 ) {
				x = n_x / 60;
				y = ( n_y + 59 ) / 60;

				typ = map_hit_get(app, num, x, y);
				if( typ >= app.atrWlk[9] && typ < app.atrWlk[9]+app.atrWlkCnt[9] ) {	// ズレ補正分下にもエリアがある
					ret = true;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Only the player or char type 1 may warp; others mark worp_chr_idx with 0x11 and get -1.
	/// Warps are scanned last to first. Type 1 gets the warp index; the player gets worp_chr_idx,
	/// or -1 when blocked.
	/// </summary>
	int gctrl_worp_hit_chk( GameLib app, int num, short x, short y, int mode ) {
		int i,ret,worp_chr;

		if( num != app.plyIdx && app.gchr_char_type[num] != 1 ) {
			app.gchr_flg[app.worp_chr_idx] = 0x11;
			return -1;
		}

		int flg=0;
		for( i = app.worp_chr_cnt-1; i >= 0; i-- ) {
			if( app.worp_flg[i] != 0 ) {
				flg = 1;
				if( ( x >= app.worp_x[i] && x < app.worp_x[i] + app.worp_atr_size_x[i] &&
					  y >= app.worp_y[i] && y < app.worp_y[i] + app.worp_atr_size_y[i] &&
					  ( app.worp_para_cnt[i] == 3 || ( app.scr_hensu[1434] & 8 ) == 0 || app.gchr_char_type[num] == 1 ) ) ||
					 ( mode == 1 && worp_hani_chk( app, x, y, i ) ) )
				{
					if( app.gchr_char_type[num] == 1 ) {
						return i;				//主人公以外が主人公にワープポイントを使うことはできない
					}
					if( !worp_area_in_chk(app, num, i) ) {
						return -1;
					}
					// Only the first live, solid spc-2 character under the point is checked; if
					// the player's move direction is one listed for its facing, the warp is
					// refused.
					if( num == app.plyIdx && 
					  	app.scr_flg[0x25] != 0 &&
						app.scr_hensu[1651] > 0 )
					{
						for( int j = app.eveChrCnt-1; j >= PLY_NUM; j-- ) {
							if( app.gchr_spc[j] == 2 && gchr_chk_life(app,j) &&
								( app.gchr_flg[j] & 0x20 ) == 0 &&		/* 通りぬけ非ヒット状態でない */
								x >= app.gchr_x[j] && x < app.gchr_x[j] + app.gchr_atr_size_x[j] &&
								y >= app.gchr_y[j] && y < app.gchr_y[j] + app.gchr_atr_size_y[j] )
							{
								int tmp = 0;
								switch( app.gchr_muki[j] & 3 ) {
									case 0:
										if( app.gchr_move_muki[num] == 2 || app.gchr_move_muki[num] == 5 || app.gchr_move_muki[num] == 6 ) {
											tmp = 1;
										}
										break;
									case 2:
										if( app.gchr_move_muki[num] == 0 || app.gchr_move_muki[num] == 4 || app.gchr_move_muki[num] == 7 ) {
											tmp = 1;
										}
										break;
									case 3:
										if( app.gchr_move_muki[num] == 1 || app.gchr_move_muki[num] == 5 || app.gchr_move_muki[num] == 4 ) {
											tmp = 1;
										}
										break;
									case 1:
										if( app.gchr_move_muki[num] == 3 || app.gchr_move_muki[num] == 6 || app.gchr_move_muki[num] == 7 ) {
											tmp = 1;
										}
										break;
								}
								if( tmp != 0 ) {
									return -1;
								}

								break;
							}
						}
					}

					// Mode 4 only marks the hit and returns. Other modes place the warp actor on
					// the warp box and copy its height, size, offsets and parameters. Flags 0x02,
					// 0x04 and 0x08 are tested in that order, so only the first one set overrides
					// the destination.
					int actIdx = app.worp_chr_idx;	/* wo_setworp */
					app.worp_on_flg = 1;
					app.worp_hit_idx = i;

					if( mode != 4 ) {
						app.gchr_flg[actIdx] = 1;
						app.gchr_make_x[actIdx] = app.gchr_old_x[actIdx] = app.gchr_object_x[actIdx] = app.gchr_x[actIdx] = app.worp_x[i];
						app.gchr_make_y[actIdx] = app.gchr_old_y[actIdx] = app.gchr_object_y[actIdx] = app.gchr_y[actIdx] = app.worp_y[i];
						app.gchr_muki[actIdx] = app.worp_muki[i];
						if( app.gchr_muki[actIdx] > 3 ) {
							app.gchr_muki[actIdx] -= 4;
						}
						if( actIdx < PLY_NUM ) {
							app.ply_fmov_x   [actIdx] = app.gchr_x[actIdx] <<16;
							app.ply_fmov_y   [actIdx] = app.gchr_y[actIdx] <<16;
							app.ply_fmov_muki[actIdx] = app.gchr_muki[actIdx];
						}

						for( int k = 0; k < 4; k++ ) {
							app.gchr_height[actIdx][k] = app.worp_height[i];
						}

						app.makParCnt = app.worp_para_cnt[i];
						for( int j = 0; j < app.makParCnt; j++ ) {
							app.makParDat[j] = app.worp_para[i][j];
						}

						if( app.worp_para[i][2] > 3 ) {
							app.makParDat[2] -= 4;
						}

						if( ( app.worp_flg[i] & 0x02 ) != 0 ) {
							app.makParDat[0] = app.gchr_object_x[num] / 60; /* プレイヤーからワープ先を取得する場合 */
						} else if( ( app.worp_flg[i] & 0x04 ) != 0 ) {
							app.makParDat[1] = app.gchr_object_y[num] / 60; /* プレイヤーからワープ先を取得する場合 */
						} else if( ( app.worp_flg[i] & 0x08 ) != 0 ) {
							app.makParDat[0] = muki_pos_get(app, 0, (short)app.makParDat[0], (sbyte)app.makParDat[2], 60 );	/* 向きの時の座標修正をする場合 */
							app.makParDat[1] = muki_pos_get(app, 1, (short)app.makParDat[1], (sbyte)app.makParDat[2], 60 );	/* 向きの時の座標修正をする場合 */
						}

						app.gchr_atr_size_x[actIdx] = app.worp_atr_size_x[i];
						app.gchr_atr_size_y[actIdx] = app.worp_atr_size_y[i];
						app.worpPosAddX = app.worp_x_ofs[i];
						app.worpPosAddY = app.worp_y_ofs[i];

						//マップ遷移の保存部分
						if( app.worp_map_name[i] > 0 ) {	
							// A stored name of 0 means none, which is why 1 is subtracted.
							app.worp_name_bk = (sbyte)(app.worp_map_name[i] - 1); /* -1 してMAP No とする */
						}
						if( app.worp_bit_num[i] > 0 ) {
							app.worp_bit_bk = app.worp_bit_num[i];
						}
					}
					return actIdx;
				} else if(app.not_worp_dialog_flg == 0){
					if( x >= app.worp_x[i] && x < app.worp_x[i] + app.worp_atr_size_x[i] && 
						y >= app.worp_y[i] && y < app.worp_y[i] + app.worp_atr_size_y[i] ) {
						if( app.worp_para_cnt[i] == 3 || ( app.scr_hensu[1434] & 8 ) != 0 ) {
							app.not_worp_dialog_flg = 1;
						}
					}
				}
			}
		}


		// flg is 0 only when no warp was enabled; a dialog flag that has reached 4 is then
		// cleared.
		if( flg == 0 && app.not_worp_dialog_flg >= 4 ) {
			app.not_worp_dialog_flg = 0;
		}

		return -1;
	}

	/// <summary>
	/// Returns -1 while now_worp_hit is nonzero. It returns 0 only when the character overlaps a
	/// warp whose muki is above 3, no move key is held, and ply_next_talk_id-1000 is not that
	/// warp's index.
	/// </summary>
	int gctrl_ex_worp_hit_chk( GameLib app, int num, short x, short y ) {
		int i,ret,idx;

		ret = -1;

		if( app.now_worp_hit != 0 ) {
			return ret;		//処理してる間は止める
		}

		idx = gctrl_worp_idx_search(app, num, x, y);
		i = idx;
		if( idx >= 0 ) {
			if( app.worp_muki[i] > 3 ) {
				if( ( app.joy & DEF_KEY_MOVE ) == 0 && app.ply_next_talk_id - 1000 != i ) {		/* 移動キー入力なし */
					ret = 0;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Includes the touching edge (x+size &gt;= warp x), so a character just left of or above a
	/// warp still finds it.
	/// </summary>
	int gctrl_worp_idx_search( GameLib app, int num, short x, short y ) {
		int i;
		for( i = app.worp_chr_cnt-1; i >= 0; i-- ) {
			if( app.worp_flg[i] != 0 ) {
				if( x+app.gchr_atr_size_x[num] >= app.worp_x[i] && x < app.worp_x[i] + app.worp_atr_size_x[i] &&
					y+app.gchr_atr_size_y[num] >= app.worp_y[i] && y < app.worp_y[i] + app.worp_atr_size_y[i] )
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Same as gctrl_worp_idx_search, but with a fixed 60-pixel size instead of a character's size.
	/// </summary>
	public int map_worp_chk( GameLib app, short x, short y ) {
		for( int i = app.worp_chr_cnt-1; i >= 0; i-- ) {
			if( app.worp_flg[i] != 0 ) {
				if( x+60 >= app.worp_x[i] && x < app.worp_x[i] + app.worp_atr_size_x[i] &&
					y+60 >= app.worp_y[i] && y < app.worp_y[i] + app.worp_atr_size_y[i] )
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Forwards with a final argument of 0.
	/// </summary>
	int gctrl_chr_idx_search( GameLib app, int num, short x, short y, int mode ) {
		return gctrl_chr_idx_search_sub( app, num, x, y, mode, 0 );
	}
}
