public partial class gameSystem
{
	/// <summary>
	/// Two sets of six-column rows; only set 0 is read, by bomb_chr_think. In each row, columns 0
	/// and 1 are the x and y offset from the bomb's centre, column 2 is passed to time_tama_make,
	/// column 3 becomes tama_deg and column 4 is a speed factor. A row whose first value is -127
	/// ends the walk.
	/// </summary>
	short [][][] mag_bom_tbl =	{
		new short[][]{ // 磁気(丸)爆弾
			new short[]{0,-20,7,4,2,-1},
			new short[]{20,0,2,4,2,-1},
			new short[]{0,20,3,4,2,-1},
			new short[]{-20,0,4,4,2,-1},
			new short[]{0,26,5,4,8,-1},
			new short[]{26,0,1,4,8,-1},
			new short[]{0,-26,7,4,8,-1},
			new short[]{-26,0,3,4,8,-1},
			new short[]{32,48,1,2,8,-1},
			new short[]{48,32,1,2,8,-1},
			new short[]{-32,-48,3,2,8,-1},
			new short[]{-48,-32,3,2,8,-1},
			new short[]{48,-32,1,2,8,-1},
			new short[]{32,-48,7,2,8,-1},
			new short[]{-48,32,3,2,8,-1},
			new short[]{-32,48,5,2,8,-1},
			new short[]{0,56,3,2,8,-1},
			new short[]{56,0,1,2,8,-1},
			new short[]{0,-56,7,2,8,-1},
			new short[]{-56,0,5,2,8,-1},
			new short[]{32,64,1,2,16,-1},
			new short[]{64,32,1,2,16,-1},
			new short[]{32,-64,7,2,16,-1},
			new short[]{64,-32,1,2,16,-1},
			new short[]{-32,64,3,2,16,-1},
			new short[]{-64,32,3,2,16,-1},
			new short[]{-32,-64,5,2,16,-1},
			new short[]{-64,-32,5,2,16,-1},
			new short[]{0,76,3,2,24,0},
			new short[]{76,0,1,2,24,0},
			new short[]{0,-76,7,2,24,0},
			new short[]{-76,0,5,2,24,0},
			new short[]{44,88,1,2,32,0},
			new short[]{88,44,1,2,32,0},
			new short[]{-44,-88,3,2,32,0},
			new short[]{-88,-44,3,2,32,0},
			new short[]{88,-44,1,2,32,0},
			new short[]{44,-88,7,2,32,0},
			new short[]{-88,44,3,2,32,0},
			new short[]{-44,88,5,2,32,0},
			new short[]{-127,0,0,-1,32,-1}},
		new short[][]{ // 磁気時限爆弾
			new short[]{0,-20,7,4,2,-1},
			new short[]{20,0,2,4,2,-1},
			new short[]{0,20,3,4,2,-1},
			new short[]{-20,0,4,4,2,-1},
			new short[]{0,26,5,4,8,-1},
			new short[]{26,0,1,4,8,-1},
			new short[]{0,-26,7,4,8,-1},
			new short[]{-26,0,3,4,8,-1},
			new short[]{32,48,1,2,8,-1},
			new short[]{48,32,1,2,8,-1},
			new short[]{-32,-48,3,2,8,-1},
			new short[]{-48,-32,3,2,8,-1},
			new short[]{48,-32,1,2,8,-1},
			new short[]{32,-48,7,2,8,-1},
			new short[]{-48,32,3,2,8,-1},
			new short[]{-32,48,5,2,8,-1},
			new short[]{0,56,3,2,8,-1},
			new short[]{56,0,1,2,8,-1},
			new short[]{0,-56,7,2,8,-1},
			new short[]{-56,0,5,2,8,-1},
			new short[]{32,64,1,2,16,-1},
			new short[]{64,32,1,2,16,-1},
			new short[]{32,-64,7,2,16,-1},
			new short[]{64,-32,1,2,16,-1},
			new short[]{-32,64,3,2,16,-1},
			new short[]{-64,32,3,2,16,-1},
			new short[]{-32,-64,5,2,16,-1},
			new short[]{-64,-32,5,2,16,-1},
			new short[]{0,76,3,2,24,0},
			new short[]{76,0,1,2,24,0},
			new short[]{0,-76,7,2,24,0},
			new short[]{-76,0,5,2,24,0},
			new short[]{44,88,1,2,32,0},
			new short[]{88,44,1,2,32,0},
			new short[]{-44,-88,3,2,32,0},
			new short[]{-88,-44,3,2,32,0},
			new short[]{88,-44,1,2,32,0},
			new short[]{44,-88,7,2,32,0},
			new short[]{-88,44,3,2,32,0},
			new short[]{-44,88,5,2,32,0},
			new short[]{-127,0,0,-1,32,-1}}};

	/// <summary>
	/// Indexed [map][place]. get_map_item_num2 sums a row's entries, and sp_chr_save_chk reads one
	/// entry to decide whether any move-type-5 characters need checking.
	/// </summary>
	sbyte [][] map_flo_max_tbl;

	/// <summary>
	/// Indexed by a character's gchr_think_val. Column 1 is added to flo_start_idx to find that
	/// character's saved slot in scr_hensu.
	/// </summary>
	short [][] flo_thk_tbl;

	/// <summary>
	/// Walks num outward from thrower oya's snapped position along oya's facing. Each step is
	/// KEY_DIR_3 units, capped at masu*60. At every step it tests two leading corners against map
	/// bounds, blocking tiles, other characters and height steps. On success it writes the landing
	/// point to throw_chk_pos and returns 1; otherwise it returns -1, -4 or -5.
	/// </summary>
	int chr_throw_chk_sub( GameLib app, int num, int masu, int ofsy, int oya )
	{
		int i, j, l, m, n, u, v, x, y, muki, ban, home, flg, ret, ch, skip, end, hit;
		int b, c, d, e, f, g, h;
		int[] hei = new int[2];
		int[] hitcod = new int[2];
		int[] cyp = new int[2];
		int[] goflg = new int[2];
		f = g = 0;
		flg = ret = 0;
		ban = home = 0;
		skip = ch = 0;

		muki = app.gchr_muki[oya];
		// m and l are the offsets to num's far right and bottom pixel, so a corner lands inside
		// the box rather than on the next cell.
		m = app.gchr_atr_size_x[num]-1;
		l = app.gchr_atr_size_y[num]-1;
		//横位置判定
		int tx, ty;

		tx = app.gchr_object_x[oya];
		ty = app.gchr_object_y[oya];

		int ofs = KEY_DIR_18;
		if( num == app.ply_sub_num )
			ofs = KEY_DIR_18;
		int addx1, addx2;
		// addx1 is the distance down to the previous multiple of ofs and addx2 the distance up to
		// the next, so tx snaps to the nearer one. With an ofs of 20 and tx 47, addx1 is 7 and
		// addx2 is 13, so tx becomes 40.
		addx1 = tx - (tx/ofs)*ofs;
		if( addx1 < 0 ) addx1 *= -1;
		addx2 = ((tx/ofs)+1)*ofs-tx;
		if( addx2 < 0 ) addx2 *= -1;
		if( addx1 < addx2 ){
			if( addx1 < ofs ){
				tx = (tx/ofs)*ofs;
			}
		} else {
			if( addx2 < ofs ){
				tx = ((tx+ofs-1)/ofs)*ofs;
			}
		}
		x = tx;


		// ofsy is added before y is snapped, so the snap applies to the shifted row.
		ty += ofsy;
		//y位置判定
		int addy1, addy2;
		addy1 = ty - (ty/ofs)*ofs;
		if( addy1 < 0 ) addy1 *= -1;
		addy2 = ((ty/ofs)+1)*ofs-ty;
		if( addy2 < 0 ) addy2 *= -1;
		if( addy1 < addy2 ){
			if( addy1 < ofs ){
				ty = (ty/ofs)*ofs;
			}
		} else {
			if( addy2 < ofs ){
				ty = ((ty+ofs-1)/ofs)*ofs;
			}
		}
		y = ty;

		// With masu 0 there is no walk: characters 0 and 1, or the current bomb, land on the
		// thrower's own gchr position and succeed at once.
		if( masu == 0 ){
			if( num <= 1 || (app.bomb_chr_idx != -1 && num == app.bomb_chr_idx) ){
				//誰が投げてもいい物だけが
				//自分投げのは判定しない
				app.throw_chk_pos[0] = app.gchr_x[oya];
				app.throw_chk_pos[1] = app.gchr_y[oya];
				return 1;
			}
		}

		// end is the step budget. It can later shrink to the step where something blocked, or be
		// capped at 7 after a one-level rise.
		end = masu*6+2;
		for( j = 0; j < end; j++ ){
			// skip pushes the distance ahead of j, so a slope step advances the position without
			// reusing the same distance.
			n = (j+skip)*KEY_DIR_3;
			if( n >= masu*60 )
				n = masu*60;
			f = muki_pos_get( app, 0, (short)tx, (sbyte)muki, n );
			g = muki_pos_get( app, 1, (short)ty, (sbyte)muki, n );
			goflg[0] = goflg[1] = 0;
			ch = 0;
			// move_point_tbl[muki] picks the two corners that lead in this direction: 0 is
			// top-left, 1 adds m, 2 adds l and 3 adds both. b/c is the candidate corner and d/e
			// the same corner at the last accepted x/y.
			for( i = 0; i < 2; i++ ){
				b = f;
				c = g;
				d = x;
				e = y;
				switch( move_point_tbl[muki][i] ){
				case 1:
					b += m;
					d += m;
					break;
				case 2:
					c += l;
					e += l;
					break;
				case 3:
					b += m;
					c += l;
					d += m;
					e += l;
					break;
				}
				u = b/60;
				v = c/60;
				//取得したアドレスの場所がマップアドレス内か調べる
				if( b < 0 || c < 0 || map_over_chk( app, num, u, v ) ){
					if( skip == 0 ){
						goflg[i] = ret = -1;
						break;
					}
					end = j;
					ch = -1;
				} else {
					//マップ当たりを調べる
					cyp[i] = app.map_data[u][v] & 4095;
					// Tile codes above atrWlk[KEY_DIR_8] block. The ranges that follow go to
					// shape-specific hit checks in order, and a negative result from those checks
					// lets the corner through.
					if( cyp[i] > app.atrWlk[KEY_DIR_8] ){
						goflg[i] = -2;
						if( cyp[i] > app.atrWlk[KEY_DIR_10] ){
							if( cyp[i] <= app.atrWlk[11] ){
								if( hedge_hit_chk(app,cyp[i],move_point_tbl[muki][i],d,e,b,c,u,v) < 0 ){
									goflg[i] = 0;
								}
							}else if( cyp[i] <= app.atrWlk[KEY_DIR_3] ){
								if( L_hit_chk(app,cyp[i],move_point_tbl[muki][i],d,e,b,c,u,v) < 0 ){
									goflg[i] = 0;
								}
							}else if( cyp[i] <= app.atrWlk[KEY_DIR_7] ){
								if( blk_hit_chk(app,cyp[i],move_point_tbl[muki][i],f,g,m,l,u,v) < 0 )
									goflg[i] = 0;
							}
						}
						if( goflg[i] < 0 ){
							end = j;
							ch = -1;
						}
					}
					// Characters are only tested from step 1 on. A thrown object (num >= 2) is not
					// stopped by the thrower, the sub player or char_type 1. Characters 0 and 1
					// stop on any hit.
					if( num >= 2 ){
						if( j > 0 ){
							hit = chr_hit_chk_throw( app, num, (short)b, (short)c, 1 );
							if( hit >= 0 && hit != oya && hit != app.ply_sub_num &&
								app.gchr_char_type[hit] != 1 ){
								end = j;
								ch = -2;
							}
						}
					} else {
						if( j > 0 && chr_hit_chk_throw(app,num,(short)b,(short)c,1) != -1 ){
							//投げた人も護身などを使うと壊せるようにする
							end = j;
							ch = -2;
						}
					}
					//段差を調べる
					hei[i] = app.map_dat_height[u][v] & KEY_DIR_3;
					// home holds the height difference for this corner. Once it is 888, meaning a
					// one-level rise was met, later height checks are skipped.
					if( hei[i] != app.gchr_height[oya][move_point_tbl[muki][i]] && home != 888 &&
						goflg[i] >= 0 && ch >= 0 ){
						home = hei[i]-app.gchr_height[oya][move_point_tbl[muki][i]];
						// A rise on a tile in the atrWlk[1]..atrWlk[KEY_DIR_8] range counts as a
						// slope (99) only with odd muki and at least 6 steps left; otherwise it
						// stops here. Any other rise stops, except a rise of exactly 1 on steps 0
						// or 1.
						if( home > 0 ){
							if( cyp[i] >= app.atrWlk[1] && cyp[i] <= app.atrWlk[KEY_DIR_8] ){
								if( end-j >= 6 && (muki & 1) == 1 ){
									//上り坂
									goflg[i] = 99;
								} else {
									//格子
									end = j;
									ch = -3;
								}
							} else if( j > 1 || home != 1 ){
								//壁
								end = j;
								ch = -4;
							}
							if( home == 1 ){
								goflg[i] = 888;
							}
						} else {
							// A drop is judged once per entered cell per corner, using
							// oldMapX/oldMapY and hitcod. A height change within the last 6 steps
							// of the budget stops the walk. flg is reset so the landing point can
							// follow the drop.
							if( app.oldMapX[i] != u || app.oldMapY[i] != v ){
								if( hitcod[i] != hei[i] ){
									if( end-j < 6 ){
										//壁
										end = j;
										ch = -5;
									}
								}
								app.oldMapX[i] = u;
								app.oldMapY[i] = v;
								hitcod[i] = hei[i];
								flg = 0;
							}
							goflg[i] = 999;
						}
					}
				}
			}
			// i < 2 only happens through the off-map break above, so this returns -1.
			if( i < 2 ){
				return goflg[i];
			}
			// ban drops below atrWlk[KEY_DIR_11] when either corner is on a lower code. Unless
			// home is 888, this makes the mismatch test below fall through rather than stop.
			ban = app.atrWlk[KEY_DIR_11];
			//行けないままの所へは進めないように
			if( ch >= 0 ){
				if( cyp[0] < app.atrWlk[KEY_DIR_11] || cyp[1] < app.atrWlk[KEY_DIR_11] )
					ban = app.atrWlk[KEY_DIR_11]-1;
			}

			//高低差の判定を修正
			if( ch >= 0 ){
				if( goflg[0] == 888 || goflg[1] == 888 )
					home = 888;
			}
			if( goflg[0] == 999 || goflg[1] == 999 )
				flg++;
			// If the two corners sit at different heights near the end of the budget, or both are
			// on low codes, the landing point reverts to the last accepted x/y.
			if( hei[0] != hei[1] &&
				(end-j < 6 || (cyp[0] < app.atrWlk[KEY_DIR_11] && cyp[1] < app.atrWlk[KEY_DIR_11])) ){
				if( ban == app.atrWlk[KEY_DIR_11] || home == 888 ){
					f = x;
					g = y;
					if( home == 888 )
						ret = -4;
					break;
				}
			} else if( ch < 0 ){
				// A blocked step reverts to the last accepted spot. The walk then ends because end
				// was set to j, and it ends early with -4 when a one-level rise was recorded.
				f = x;
				g = y;
				if( home == 888 ){
					home = 0;
					ret = -4;
					break;
				}
			} else if( hei[0] == hei[1] && goflg[0] != 99 && goflg[1] != 99 ){
				// flg counts steps that met a drop. A level step is accepted only before any drop
				// or after six of them, so the landing point does not hang over an edge.
				if( flg == 0 || flg >= 6 ){
					x = f;
					y = g;
				}
			}
			if( goflg[0] == 99 || goflg[1] == 99 ){
				// On a slope in directions 1 or 3, j is held and skip grows, so the next pass uses
				// the next distance, while end shrinks by one to pay for the step.
				if( muki == 1 || muki == 3 ){
					skip++;
					end--;
					j--;
				}
			} else if( home == 888 ){
				end = 7;
			}
		}
		if( ret < 0 ) return ret;
		// A budget under one 60-unit cell, or a landing spot equal to the thrower's own object
		// position, counts as no room (-5).
		h = end * KEY_DIR_3;
		if( h < 60 ){
			ret = -5;
		} else {
			if( f == app.gchr_object_x[oya] && g == app.gchr_object_y[oya] ){
				ret = -5;
			} else {
				app.throw_chk_pos[0] = (short)f;
				app.throw_chk_pos[1] = (short)g;
				ret = 1;
			}
		}
		return ret;
	}

	/// <summary>
	/// Clears the per-corner cell memory that chr_throw_chk_sub uses to judge drops once per cell,
	/// plus six ply_act_mov_sub entries.
	/// </summary>
	void ply_status_init( GameLib app )
	{
		int i;

		for( i = 0; i < 2; i++ ){
			app.oldMapX[i] = app.oldMapY[i] = 0;
		}
		for( i = 0; i < 6; i++ )
			app.ply_act_mov_sub[i] = 0;
	}

	bool psh_chk( GameLib app, int num )
	{
		return true;
	}

	public int chr_hit_chk( GameLib app, int num, short x, short y, int mod )
	{
		// chk_mode 0 scans slots in ascending order and includes move type 9.
		return chr_hit_chk_sub( app, num, x, y, mod, 0, -1 );
	}

	int chr_hit_chk_throw( GameLib app, int num, short x, short y, int mod )
	{
		// chk_mode 1 scans slots in descending order and skips move-type-9 characters.
		return chr_hit_chk_sub( app, num, x, y, mod, 1, -1 );
	}

	/// <summary>
	/// Returns the index of the first character whose box holds point (x, y), or -1. not_chk names
	/// one slot to ignore.
	/// </summary>
	int chr_hit_chk_sub( GameLib app, int num, short x, short y, int mod, int chk_mode, int not_chk )
	{
		if( app.air_ship_ofy > 0 && num == app.plyIdx )
			return -1;
		int i, j, k, l, chk;
		int cod;

		chk = 1;//すべてを判定する
		if( chk_mode == 1 ) chk = 0;//後ろ向きの順はチェックしない

		// In both orders cod is eveChrCnt-1. The visibility filter below is skipped only when cod
		// is 1: when there are exactly two slots, or for move type 11.
		if( chk == 0 ){
			j = app.eveChrCnt-1;
			k = 0;
			l = -1;
			cod = j;
		} else {
			j = 0;
			k = app.eveChrCnt-1;
			l = 1;
			cod = k;
		}
		//エフェクト垂れ流し出没壁
		if( app.gchr_move_type[num] == 11 ){
			j = 1;
			k = 0;
			l = -1;
			cod = j;
		}

		// Descending, the loop runs out with i at -1. Ascending, it runs out with i at k+1, which
		// the check after the loop turns into -1.
		for( i = j; (l > 0 && i <= k)||(l < 0 && i >= k); i += l ){
			if( i == not_chk )continue;
			if( app.gchr_move_type[i] == 9 ){
				if( chk_mode != 0 )continue;
			}
			if( i == num ||
				i == app.ply_act_num ||
				(num == app.ply_sub_num && i == app.plyIdx) ||
				(ply_npc_chk(app) != 0 && ply_npc_get(app) == i && num == app.plyIdx) )continue;
			// The sub player is passed through unless num is move type 5 or char_type 4, or mod is
			// not 0 or 2 and bit 2 of scr_hensu[1434] is set.
			if( i == app.ply_sub_num  && app.gchr_move_type[num] != 5 &&
				app.gchr_char_type[num] != 4 &&
				(mod == 0 || mod == 2 || (app.scr_hensu[1434] & 2)==0 ) )continue;//モードを足して味方をすり抜けさせる
			// Skips the slot stored in gchr_bur_chr while num has flag bit 17. Flag2 bit 7 on num
			// skips every slot.
			if( (app.gchr_flg[num] & (1<<17))!=0 && app.gchr_bur_chr[num] == i )continue;//バーディング
			if( (app.gchr_flg2[num] & (int)(1<<7))!=0 )continue;
			if( cod != 1 ){
				if( chk_scr_area( app, i, (int)app.gchr_x[i], (int)app.gchr_y[i], KEY_ALL_WORK_IDX, 0 ) == false ||
					gchr_chk_life(app,i) == false ||
					(app.gchr_flg[i] & KEY_DIR_20) != 0 ||
					(app.gchr_flg2[i] & (int)(1<<7))!=0)continue;
			}
			int tw, th;
			tw = th = 0;

			// For move type 9, bos_correc_pos shifts the point 60 back along the moving axis. A
			// hit at the shifted point ends the search. For example, x = gchr_x[num]+70 while
			// moving on x is tested at gchr_x[num]+10.
			if( app.gchr_move_type[num] == 9 ){
				tw = bos_correc_pos(app,num,0,x);
				th = bos_correc_pos(app,num,1,y);
				if( tw != 0 ){
					if( tw >= app.gchr_x[i] && tw < app.gchr_x[i]+app.gchr_atr_size_x[i] &&
						y >= app.gchr_y[i] && y < app.gchr_y[i]+app.gchr_atr_size_y[i] ){
						//ボスは当たり判定を小さくする
						break;
					}
				} else {
					if( th != 0 ){
						if( x >= app.gchr_x[i] && x < app.gchr_x[i]+app.gchr_atr_size_x[i] &&
							th >= app.gchr_y[i] && th < app.gchr_y[i]+app.gchr_atr_size_y[i] ){
							//ボスは当たり判定を小さくする
							break;
						}
					}
				}
			}
			// Boxes are half-open: x must be at least gchr_x and less than gchr_x plus the width.
			if( app.gchr_char_type[i] != 2 /*"ゾーン"*/ &&
				app.gchr_char_type[i] != 9 /*"ゾーン"*/ && //壊れる柵に引っかからないように（ナメリ石の穴にイバラが引っかかる為）
				x >= app.gchr_x[i] && x < (int)app.gchr_x[i]+app.gchr_atr_size_x[i] &&
				y >= app.gchr_y[i] && y < (int)app.gchr_y[i]+app.gchr_atr_size_y[i] ){
				bool hit_flg = false;
				// When either character has SYS_KEY_BUTTON_OFF in flg2, they collide only if any
				// of num's four corner heights equals any of i's.
				if( (app.gchr_flg2[num] & SYS_KEY_BUTTON_OFF)!=0 ||
					(app.gchr_flg2[i] & SYS_KEY_BUTTON_OFF)!=0 ){
					for( int cnt1 = 0; cnt1 < 4; cnt1++ ){
						for( int cnt2 = 0; cnt2 < 4; cnt2++ ){
							if( app.gchr_height[num][cnt1] == app.gchr_height[i][cnt2] )
								hit_flg = true;
						}
					}
				} else {
					hit_flg = true;
				}
				// An overlap counts only if the target has an image, is char_type 3, or
				// nul_floor_chk returns true at its position.
				if( hit_flg &&
					(app.gchr_image_num[i] != 0 ||
					app.gchr_char_type[i] == 3 ||
					nul_floor_chk(app,app.gchr_x[i],app.gchr_y[i]) == true)){
					break;
				}
			} else if( app.gchr_char_type[num] == 1 &&
				mod == 2 && ( app.gchr_char_type[i] == 2 ||
							  app.gchr_char_type[i] == 9 ) &&
				x >= app.gchr_x[i] && x < (int)app.gchr_x[i]+app.gchr_atr_size_x[i] &&
				y >= app.gchr_y[i] && y < (int)app.gchr_y[i]+app.gchr_atr_size_y[i] ){
				//特定キャラクターと当たっているかどうかを完全チェック
				break;
			}
		}
		if( l > 0 && i > k ){
			i = -1;
		}
		return i;
	}

	/// <summary>
	/// Tests num's whole box at (x, y) against every other eligible character with strict
	/// inequalities, so boxes that only share an edge do not overlap. Returns the highest
	/// overlapping index, or -1 once the loop runs out.
	/// </summary>
	int chr_hit_chk2( GameLib app, int num, int x, int y )
	{
		int i;
		int wid, hei;

		wid = x + app.gchr_atr_size_x[num];
		hei = y + app.gchr_atr_size_y[num];

		for( i = app.eveChrCnt-1; i >= 0; i-- ){
			if( i == num ||
				i == app.ply_act_num ||
				i == app.ply_sub_num || 
				gchr_chk_life(app,i) == false ||
				(app.gchr_flg[i] & KEY_DIR_20) != 0 ||
				app.gchr_char_type[i] == 2 ||
				app.gchr_char_type[i] == 9 )continue;

			int goal = app.gchr_x[i] + app.gchr_atr_size_x[i];
			int halls = app.gchr_y[i] + app.gchr_atr_size_y[i];
			if( x < goal &&
				wid > app.gchr_x[i] &&
				y < halls &&
				hei > app.gchr_y[i] ){
				break;
			}
		}
		return i;
	}

	/// <summary>
	/// Only living characters with image numbers 54 to 59 count, and both boxes are taken as 60x60
	/// whatever their real sizes.
	/// </summary>
	public int chr_box_hit_chk( GameLib app, int num, int x, int y )
	{
		int i;
		int chk;
		int wid, hei;

		chk = 0;

		wid = x + 60;
		hei = y + 60;

		for( i = app.eveChrCnt-1; i >= 0; i-- ){
			if( i == num ||
				i == app.ply_act_num ||
				i == app.ply_sub_num )continue;
			chk = 0;

			if( gchr_chk_life(app,i) == true ){
				switch( app.gchr_image_num[i] ){
				case 54:
					chk = 1;
					break;
				case 55:
					chk = 1;
					break;
				case 56:
					chk = 1;
					break;
				case 57:
					chk = 1;
					break;
				case 58:
					chk = 1;
					break;
				case 59:
					chk = 1;
					break;
				}
				if( chk != 0 ){
					int nx = app.gchr_x[i] + 60;
					int ny = app.gchr_y[i] + 60;
					if( x < nx &&
						wid > app.gchr_x[i] &&
						y < ny &&
						hei > app.gchr_y[i] ){
						break;
					}
				}
			}
		}
		return i;
	}

	/// <summary>
	/// Uses the same fixed 60x60 boxes as chr_box_hit_chk, but accepts any living character that
	/// lacks the KEY_DIR_20 flag and is not a zone type.
	/// </summary>
	public int chr_hit_chk3( GameLib app, int num, int x, int y )
	{
		int i;
		int wid, hei;

		wid = x + 60;
		hei = y + 60;

		for( i = app.eveChrCnt-1; i >= 0; i-- ){
			if( i == num ||
				i == app.ply_act_num ||
				i == app.ply_sub_num )continue;
			if( gchr_chk_life(app,i) == true &&
				(app.gchr_flg[i] & KEY_DIR_20) == 0 && 
				app.gchr_char_type[i] != 2 &&
				app.gchr_char_type[i] != 9 ){//"ゾーン")
				int nx = app.gchr_x[i] + 60;
				int ny = app.gchr_y[i] + 60;
				if( x < nx &&
					wid > app.gchr_x[i] &&
					y < ny &&
					hei > app.gchr_y[i] ){
					break;
				}
			}
		}
		return i;
	}

	int chr_area_hit_chk( GameLib app, int num, int x, int y, int chk, int par )
	{
		int st;
		int ret = -1;

		if( gchr_chk_life(app,chk) == true &&
			(app.gchr_flg[chk] & KEY_DIR_20) == 0 &&
			app.gchr_char_type[chk] != 2 && app.gchr_char_type[chk] != 9 ){//"ゾーン" ){
				// The reach is the mean of the two widths, scaled by par percent. Widths 60 and 40
				// give 50, and par 80 gives 40, so the centres must be at most 40 apart by
				// sub_dis_get. Heights only place the centres.
				st = (app.gchr_atr_size_x[num]+app.gchr_atr_size_x[chk])/2;
				st = st * par/100;

				int x1, y1, x2, y2;
				x1 = x+app.gchr_atr_size_x[num]/2;
				y1 = y+app.gchr_atr_size_y[num]/2;
				x2 = app.gchr_x[chk]+app.gchr_atr_size_x[chk]/2;
				y2 = app.gchr_y[chk]+app.gchr_atr_size_y[chk]/2;

				int q = sub_dis_get( app, x1, y1, x2, y2);
				if( q <= st ){
					ret = chk;
				}
			}
		return ret;
	}

	void switch_on_chr_chk( GameLib app, int num )
	{
		int i, flg, key, dat, sub, sub_chr;

		flg = 0;
		dat = 0;
		sub = 6;
		sub_chr = app.scr_hensu[269+app.ply_sub_num];
		// Runs only while the player stands still: the gchr position times 65536 equals the
		// ply_fmov value.
		if( app.gchr_x[app.plyIdx] * 65536 ==app.ply_fmov_x[app.plyIdx] &&
			app.gchr_y[app.plyIdx] * 65536 ==app.ply_fmov_y[app.plyIdx] ){

			for( i = 0; i < 2; i++ ){
				// Checks the player slot, or both slots 0 and 1 when sub_chr is 0 or 1 and bit 2
				// of scr_hensu[1434] is set.
				if( i == app.plyIdx || ( sub_chr >= 0 &&
					sub_chr < 2 &&
					(app.scr_hensu[1434] & 2 ) != 0 ) ){
					key = KEY_DIR_ANA_ALL;
					// Once a slot's bit (1+i) is set in scr_flg[6], the reach drops to 80 percent,
					// so a character already inside must come closer to stay counted.
					if( (app.scr_flg[sub]&(int)(1<<1+i)) != 0 )key = 80;

					if( chr_area_hit_chk( app, num, (int)app.gchr_x[num], (int)app.gchr_y[num], i, key ) != -1 ){
						dat |= ( 1 << (1+i ) );
					}
					flg = 1;
				}
			}
		}

		if( flg != 0 ){
			int rr2 = -1;
			// The event fires only when the set of touching slots changes from empty to non-empty
			// or back. scr_flg[6] then stores the new bits for the next call.
			if( app.scr_flg[sub] == 0){
				if( dat != 0 ) rr2 = num;
			} else {
				if( dat == 0 ) rr2 = num;
			}
			app.scr_flg[sub] = (sbyte)dat;
			if( rr2 != -1 ){
				app.scr_hensu[KEY_DIR_1] = 1;
				Scr_event_go_chk(app,(short)num);
			}
		}
	}

	void bomb_mag_reset( GameLib app, int num )
	{
		// Clearing bit 16 and setting KEY_DIR_4 makes bomb_chr_think skip this bomb from then on.
		app.gchr_flg[num] &= ~(1 << 16);
		app.gchr_flg[num] |= KEY_DIR_4;
	}

	/// <summary>
	/// Fires only while KEY_DIR_4 and bit 16 are clear and nothing is being carried. It spawns one
	/// projectile per row of mag_bom_tbl[0], placed around the bomb's centre, then calls
	/// bomb_mag_reset whether or not any spawn succeeded.
	/// </summary>
	void bomb_chr_think( GameLib app, int num )
	{
		if( (app.gchr_flg[num] & KEY_DIR_4) == 0 ){
			int tgt;
			int key;

			tgt = -1;
			key = 0;

			if( (app.gchr_flg[num] & 65536) == 0 &&
				app.ply_act_num == -1 ){
				tgt = app.plyIdx;
				key = USER_KEY_BUTTON_MAX;
			}

			if( tgt != -1 ){
				int s, p, j, cnt, dx, dy;
				int sa = 0;
				for( p = 0, j = 0; mag_bom_tbl[p][j][0] != -127; j++ ){
					dx = app.gchr_x[num]+app.gchr_atr_size_x[num]/2+mag_bom_tbl[p][j][0];
					dy = app.gchr_y[num]+app.gchr_atr_size_y[num]/2+mag_bom_tbl[p][j][1];
					cnt = time_tama_make( app, (short)dx, (short)dy,
						KEY_ALL_WORK_IDX, KEY_ALL_WORK_IDX, app.gchr_str[num],
						mag_bom_tbl[p][j][2], key
						|(1<<18)
						|(1<<16)
						|(1<<3)
						|SYS_KEY_BUTTON_MOVE_END
						|SYS_KEY_BUTTON_OFF
						);
					if( cnt != -1 ){
						app.tama_efe[cnt] = 11;//磁気
						app.tama_img[cnt] = KEY_DIR_21;
						app.tama_img_pat[cnt] = 395;
						app.tama_ofs_chr[cnt] = -1;
						// Every projectile after row 0 waits 4.
						if( j!= 0 ) app.tama_wait[cnt] = 4;
						app.tama_deg[cnt] = mag_bom_tbl[p][j][3];
						// Column 4 times KEY_DIR_20 gives the speed; 0 becomes speed 1.
						s = mag_bom_tbl[p][j][4];
						if( s == 0 )s = 1;
						else s *= KEY_DIR_20;
						app.tama_spd[cnt] = s;
						tama_spd_set( app, cnt, app.tama_deg[cnt], app.tama_spd[cnt] );

						//sound
						if( sa == 0 ){
							snd_req_sub( app, KEY_DIR_15, 1 );
							efe_set( app,7,10, 0, 0, 0 );
							sa = 1;
						}
					}
				}

				bomb_mag_reset( app, num );
			}
		}
	}

	void tbox_tmp_think( GameLib app, int num )
	{
		// Counts gchr_think_cnt down each call. Below 6, even counts set KEY_DIR_20; for example,
		// going from 5 to 4 sets it. Reaching 0 sets KEY_DIR_4, which stops further calls from
		// doing anything.
		if( (app.gchr_flg[num] & KEY_DIR_4) == 0 && app.gchr_think_cnt[num] > 0 ){
			app.gchr_think_cnt[num]--;
			app.gchr_flg[num] &= ~(int)(1<<5);
			if( app.gchr_think_cnt[num] < 6 && (app.gchr_think_cnt[num]&1) == 0 )app.gchr_flg[num] |= KEY_DIR_20;
			if( app.gchr_think_cnt[num] == 0)
				app.gchr_flg[num] |= KEY_DIR_4;
		}
	}
	//床がないかどうか
	bool nul_floor_chk( GameLib app, int x, int y )
	{
		// Returns false when the tile code under (x, y) lies within atrWlk[KEY_DIR_9]..atrWlk[3],
		// and true otherwise.
		int r1;
		int x1,y1;

		x1 = x / 60;
		y1 = y / 60;

		r1 = app.map_data[x1][y1] & 4095;//キャラクターの位置を取る
		if( r1 >= app.atrWlk[KEY_DIR_9] &&
			r1 <= app.atrWlk[3] ){
			return false;
		}
		return true;
	}



	//方向によって床が有るかどうか調べる
	int mov_flo_dis_chk( GameLib app, int num, int ofsx, int ofsy )
	{
		// Looks for a live move-type-5 character under a probe point. The point is x at num's
		// centre plus ofsx, and y at the top plus ofsy, or near the bottom when ofsy is 0 or more.
		// Returns its index, or -1.
		int i;
		int x1,y1,x2,y2,ofs_y;
		x1 = app.gchr_x[num] + app.gchr_atr_size_x[num]/2+ofsx;
		if( ofsy < 0 ){
			y1 = app.gchr_y[num] + ofsy;
			ofs_y = -1;
		} else {
			y1 = app.gchr_y[num] + ( app.gchr_atr_size_y[num]-KEY_DIR_3)+ofsy;
			// With a negative ofsy, ofs_y is -1, so the bottom-edge tolerance tests in the player
			// branch always pass.
			ofs_y = app.gchr_y[num] + app.gchr_atr_size_y[num];
		}
		for( i = app.eveChrCnt-1; i >= 0; i-- ){
			if( app.gchr_move_type[i] == 5 &&
				gchr_chk_life(app,i) == true ){
				if( app.plyIdx == num ){
					x2 = app.gchr_atr_size_x[i];
					y2 = app.gchr_atr_size_y[i];
					if( x1 >= app.gchr_x[i] &&
						x1 <= app.gchr_x[i]+x2 &&
						y1 >= app.gchr_y[i] &&
						y1 <= app.gchr_y[i]+y2 ){
						// For the player, the box must contain the probe point and its bottom edge
						// must lie within a tolerance of the floor's bottom: KEY_DIR_SC_DN when
						// now_mov_flg is 0, else KEY_DIR_3.
						if( app.now_mov_flg == 0 ){
							if( ofs_y <= app.gchr_y[i] + y2+KEY_DIR_SC_DN )
								return i;
						} else {
							if( ofs_y <= app.gchr_y[i] + y2+KEY_DIR_3 ){
								return i;
							}
						}
					}
				} else if( app.lif_thw_flg == 0 ){
					x2 = app.gchr_atr_size_x[i];
					y2 = app.gchr_atr_size_y[i];
					if( x1 >= app.gchr_x[i] &&
						x1 <= app.gchr_x[i]+x2 ){
						if( num == app.plyIdx ||
							num == app.ply_sub_num ){
							if( ofsy == 0 && ofsx == 0 ) {
								// With no offset, a probe in the upper half looks KEY_DIR_3 lower,
								// and one in the lower half looks KEY_DIR_3 higher with the limit
								// stretched by KEY_DIR_18.
								if( y1 <= app.gchr_y[i] + y2 / 2 ){
									if( y1+KEY_DIR_3 >= app.gchr_y[i] &&
										y1+KEY_DIR_3 <= app.gchr_y[i]+y2 )
										return i;
								} else {
									if( y1-KEY_DIR_3 >= app.gchr_y[i] &&
										y1-KEY_DIR_3 <= app.gchr_y[i]+y2/2+KEY_DIR_18)
										return i;
								}
							} else {
								if( y1+KEY_DIR_3 >= app.gchr_y[i] &&
									y1+KEY_DIR_3 <= app.gchr_y[i]+y2 )
									return i;
							}
						} else {
							if( y1+KEY_DIR_3 >= app.gchr_y[i] &&
								y1+KEY_DIR_3 <= app.gchr_y[i]+y2 )
								return i;
						}
					}
				} else if( app.gchr_char_type[num] == 0 /*"プレーヤー"*/ ){
					//床からのはみ出し判定修正
					x2 = app.gchr_atr_size_x[i];
					y2 = app.gchr_atr_size_y[i];
					if( x1 > app.gchr_x[i] &&
						x1 < app.gchr_x[i]+x2 &&
						y1 > app.gchr_y[i] &&
						y1 < app.gchr_y[i]+y2){
						return i;
					}
				} else {
					// The first live floor met returns -1 for any other case.
					return -1;
				}
			}
		}
		return i;
	}

	int map_fal_chk( GameLib app, int num )
	{
		if( app.scr_hensu[3] == KEY_DIR_MENU )return 0;

		if( app.ply_ent_flg != 0 ) return 0;//落下ムービーで落ちなくする
		int atr;
		int x1, y1, y2;
		int i;

		// Cell of num's centre.
		x1 = (app.gchr_x[num] + app.gchr_atr_size_x[num] / 2) / 60;
		y1 = (app.gchr_y[num] + app.gchr_atr_size_y[num] / 2) / 60;

		i = map_hit_get( app, num, x1, y1 );//主人公の位置を取る
		// The centre cell is in the falling range. The cell three quarters of the way down the
		// body must be in that range too, and no cobweb may be at the centre cell; only then is 1
		// returned.
		if( i >= app.atrWlk[KEY_DIR_9] && i <= app.atrWlk[3] ){
			y2 = (app.gchr_y[num] + app.gchr_atr_size_y[num] * 3/4) / 60;
			atr = map_hit_get( app, num, x1, y2 );//主人公の位置を取る
			if( atr < app.atrWlk[KEY_DIR_9] || atr > app.atrWlk[3] ){
				return 0;
			}
			//蜘蛛の巣から落下しないように修正
			if( cobweb_pos_chk( app, x1 * 60, y1 * 60 ) != -1 ){
				return 0;
			}

			return 1;
		}
		return 0;
	}

	int mov_srp_chk( GameLib app, int num, int spd, int mod )
	{
		int atr;
		int wid, hei, mukiyoshi;

		// Mode 0 probes one step ahead along gchr_move_muki from num's centre, nudged by one unit
		// for some directions. Mode 1 probes along gchr_muki at the leading edge.
		if( mod == 0 ){
			mukiyoshi = app.gchr_move_muki[num];
			wid = muki_pos_get2( app, 0, app.gchr_x[num], (sbyte)mukiyoshi, spd );
			hei = muki_pos_get2( app, 1, app.gchr_y[num], (sbyte)mukiyoshi, spd );

			if( mukiyoshi == 1 || mukiyoshi == 5 || mukiyoshi == 4 ) hei--;
			if( mukiyoshi == 2 || mukiyoshi == 5 || mukiyoshi == 6 ) wid--;
			if( mukiyoshi == 4 ) wid++;

			wid += app.gchr_atr_size_x[num]/2;
			hei += app.gchr_atr_size_y[num]/2;
		} else {
			mukiyoshi = app.gchr_muki[num];
			wid = muki_pos_get2( app, 0, app.gchr_x[num], (sbyte)mukiyoshi, spd );
			hei = muki_pos_get2( app, 1, app.gchr_y[num], (sbyte)mukiyoshi, spd );
			if( (mukiyoshi & 1 ) == 0 )hei += app.gchr_atr_size_y[num]/2;
			else wid += app.gchr_atr_size_x[num]/2;
			if( mukiyoshi == 0 ) wid += app.gchr_atr_size_x[num]-1;
			if( mukiyoshi == 3 ) hei += app.gchr_atr_size_y[num]-1;
		}
		wid /= 60;
		hei /= 60;

		atr = app.map_data[wid][hei] & 8447;
		if( mod == 0 ){
			// In mode 0 a tile in atrWlk[3]..atrWlk[5] keeps the full speed; any other tile halves
			// it.
			if( atr > app.atrWlk[3] && atr <= app.atrWlk[5] ){//滑る速度は通常の半分
				return spd;
			}
		} else {
			if( atr > app.atrWlk[3] ){
				// In mode 1 on a high tile, the speed becomes the distance to the cell boundary:
				// forward for muki 0 and 3, back for others. x = 130 with muki 0 gives 10, turned
				// into 60-10 = 50, which lands on 180.
				if( (mukiyoshi & 1 ) == 0 )
					spd = app.gchr_x[num]/60*60-app.gchr_x[num];
				else spd = app.gchr_y[num]/60*60-app.gchr_y[num];
				if( spd < 0) spd *= -1;
				if( mukiyoshi== 0 || mukiyoshi == 3 ){
					if( spd > 0 ) spd = 60-spd;
				}
			}
			return spd;
		}
		return spd / 2;
	}

	/// <summary>
	/// Returns pos-60 when num moves along the axis cod selects and pos is past its left or top
	/// edge; otherwise 0, which callers read as no shift.
	/// </summary>
	int bos_correc_pos( GameLib app, int num, int cod, int pos )
	{
		int ret;
		ret = 0;
		if( cod == 0 ){
			if( (app.gchr_move_muki[num] & 1) == 1 ){
				if( pos - app.gchr_x[num] > 0 ){
					ret = pos-60;
				}
			}
		} else if( cod == 1 ){
			if( (app.gchr_move_muki[num] & 1) == 0 ){
				if( pos - app.gchr_y[num] > 0 ){
					ret = pos-60;
				}
			}
		}
		return ret;
	}

	//常に重なっている床の高低差を調べる
	void chr_height_set( GameLib app, int num )
	{
		int i, j, k;

		// Characters with SYS_KEY_BUTTON_MOVE_END keep their stored heights.
		if( (app.gchr_flg2[num] & SYS_KEY_BUTTON_MOVE_END ) != 0 )
			return;
		int mv_x, mv_y;
		int max_x, max_y;
		max_x = app.gchr_atr_size_x[num]-1;
		max_y = app.gchr_atr_size_y[num]-1;
		// Corner order is 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right, which matches
		// the codes chr_throw_chk_sub reads from move_point_tbl. A corner outside the map keeps
		// its previous value.
		for( i = 0; i < 4; i++ ){
			mv_x = app.gchr_object_x[num];
			mv_y = app.gchr_object_y[num];
			if( i == 1 ){mv_x += max_x;}
			if( i == 2 ){mv_y += max_y;}
			if( i == 3 ){mv_x += max_x;mv_y += max_y;}
			j = mv_x / 60;
			k = mv_y / 60;
			if( j >= 0 && j < app.map_size_x &&
				k >= 0 && k < app.map_size_y ){
				app.gchr_height[num][i] = (sbyte)(app.map_dat_height[j][k] & KEY_DIR_3);
			}
		}
	}

	/// <summary>
	/// With mod 0, sums map_flo_max_tbl[map][0..pla-1]; a row {2,3,1} with pla 2 gives 5. Any other
	/// mod gives 0.
	/// </summary>
	int get_map_item_num2( GameLib app, int map, int pla, int mod )
	{
		int i, ii;
		i = 0;
		for( ii = 0; ii < pla; ii++ ){
			if( mod == 0 ) i = i + map_flo_max_tbl[map][ii];
		}
		return i;
	}

	/// <summary>
	/// The block at KEY_DIR_20*45 holds a count at +30. Entry k stores x at +34, y at +54,
	/// character index at +74, image at +94 and direction at +114, for up to KEY_DIR_8 entries.
	/// </summary>
	void sp_chr_init( GameLib app )
	{
		int i;
		for( i = 0; i < KEY_DIR_8; i++ )
			app.scr_hensu[KEY_DIR_20*45+74+i] = 0;
		app.scr_hensu[KEY_DIR_20*45+30] = 0;
	}

	void sp_chr_req( GameLib app, int num )
	{
		int i, j;
		int k = 0;

		j = app.scr_hensu[KEY_DIR_20*45+30];
		// A registered character gets its saved position, image and facing restored.
		for( i = 0; i < j; i++ ){
			k = i;
			if( app.scr_hensu[KEY_DIR_20*45+74+k] == num ){
				app.gchr_x[num]= app.gchr_object_x[num] = app.scr_hensu[KEY_DIR_20*45+34+k];
				app.gchr_y[num]= app.gchr_object_y[num] = app.scr_hensu[KEY_DIR_20*45+54+k];
				app.gchr_image_num[num] = (sbyte)(app.scr_hensu[KEY_DIR_20*45+94+k] & 255);
				app.gchr_move_muki[num] = app.gchr_muki[num] = (sbyte)(app.scr_hensu[KEY_DIR_20*45+114+k]&255);
				break;
			}
		}
		// i equals the count only when the scan found nothing. A new entry is appended from the
		// current state while there is room.
		if( i == j && i < KEY_DIR_8 ){
			k = i;
			app.scr_hensu[KEY_DIR_20*45+74+k] = (short)num;
			app.scr_hensu[KEY_DIR_20*45+34+k] = app.gchr_object_x[num];
			app.scr_hensu[KEY_DIR_20*45+54+k] = app.gchr_object_y[num];
			app.scr_hensu[KEY_DIR_20*45+94+k] = (short)(app.gchr_image_num[num]&255);
			app.scr_hensu[KEY_DIR_20*45+114+k] = (short)(app.gchr_muki[num]&255);
			app.scr_hensu[KEY_DIR_20*45+30]++;
		}
	}

	int sp_chr_idx_get( GameLib app, int num )
	{
		int i, j;
		int ret = -1;

		j = app.scr_hensu[KEY_DIR_20*45+30];
		for( i = 0; i < j; i++ ){
			int k = app.scr_hensu[KEY_DIR_20*45+74+i];
			// Entries holding 0 are passed over, so character 0 is never found.
			if( k != 0 ){
				if( k == num ){
					ret = i;
					break;
				}
			}
		}
		return ret;
	}

	void sp_chr_hensu_set( GameLib app, int num )
	{
		// Refreshes the saved snapshot of a registered character; unregistered characters are left
		// alone.
		int k = sp_chr_idx_get( app, num );
		if( k >= 0 ){
			app.scr_hensu[KEY_DIR_20*45+34+k] = app.gchr_x[num];
			app.scr_hensu[KEY_DIR_20*45+54+k] = app.gchr_y[num];
			app.scr_hensu[KEY_DIR_20*45+94+k] = (short)(app.gchr_image_num[num]&255);
			app.scr_hensu[KEY_DIR_20*45+114+k] = (short)(app.gchr_muki[num]&255);
		}
	}

	/// <summary>
	/// Returns 1 as soon as any live move-type-5 character or any registered character differs from
	/// its saved values, and 0 otherwise. The map and place indices come from scr_hensu[299] and
	/// [300].
	/// </summary>
	int sp_chr_save_chk( GameLib app )
	{
		int i, j, k, j2, ky;
		int ret = 0;

		j = app.scr_hensu[299];
		ky = app.scr_hensu[300];
		
		j2 = map_flo_max_tbl[j][ky];
		if( j2 > 0 ){
			i = 2;
			for( ; i < app.eveChrCnt; i++ ){
				if( app.gchr_move_type[i] == 5 &&
					gchr_chk_life(app,i) == true ){
					// ret counts the floors already compared; once it reaches flo_idx_max, the
					// rest are skipped.
					if( ret == app.flo_idx_max )continue;
					int key = app.flo_start_idx + flo_thk_tbl[app.gchr_think_val[i]][1];
					if( app.scr_hensu[KEY_DIR_20*45+31+key]!=app.gchr_x[i]||
						app.scr_hensu[KEY_DIR_20*45+32+key]!=app.gchr_y[i]||
						app.scr_hensu[KEY_DIR_20*45+33+key]!=(short)(app.gchr_spd[i]<<8|app.gchr_move_muki[i]) ) return 1;
					ret++;
				}
			}
		}

		j = app.scr_hensu[KEY_DIR_20*45+30];
		for( i = 0; i < j; i++ ){
			k = i;
			j2 = app.scr_hensu[KEY_DIR_20*45+74+k];
			if( j2 > 0 ){
				if( app.scr_hensu[KEY_DIR_20*45+34+k]!=app.gchr_x[j2]||
					app.scr_hensu[KEY_DIR_20*45+54+k]!=app.gchr_y[j2]||
					app.scr_hensu[KEY_DIR_20*45+94+k]!=(app.gchr_image_num[j2]&255) ||
					app.scr_hensu[KEY_DIR_20*45+114+k]!=(app.gchr_muki[j2]&255) )
					return 1;
			}
		}
		return 0;
	}

}
