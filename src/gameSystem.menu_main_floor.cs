public partial class gameSystem {


	
	/// <summary>
	/// Indexed by the value from gctrl_map_png_idx_get. Column 0 is the first chip number of a run
	/// of sliding-floor chips and column 1 its upper bound. A -1 in column 0 turns chip matching
	/// off for that map. Chips at column 0 plus 0 to 3 push right, up, left and down in
	/// jidou_yuka_mov_chk_sub.
	/// </summary>
	private short[][] MyukaTbl;	//地形による滑り足場テーブル
	

	/// <summary>
	/// Indexed by the slot counter in saikyou_soubi_set and passed to item_soubi as the equipment
	/// type for that slot.
	/// </summary>
	private int[] soubi_type_tbl2;

	/// <summary>
	/// One row per skill number. heel_hp_damage_get reads column 7 as a percent multiplier, column
	/// 13 as the minimum and column 11 as the maximum, where -1 means no maximum.
	/// </summary>
	private short[][] skill_data_tbl;



	/*
	 *  セミ系関数
	 * 
	*/


	// モーション設定
	private void semi_auto_dat_set( GameLib app, int idx, int koudou, int dat ) {
		// While time_stop_flg is nonzero the call changes nothing.
		if( app.time_stop_flg == 0 ) {
			// scr_hensu[269 + idx] gives the slot for party position idx. The action goes to 984 +
			// slot and its data to 992 + slot.
			app.scr_hensu[ 984 + app.scr_hensu[ 269 + idx ] ] = (short)koudou;
			app.scr_hensu[ 992 + app.scr_hensu[ 269 + idx ] ] = (short)dat;
		}
	}

	// 所持アイテムの位置設定
	private void skl_pos_dat_set( GameLib app, int idx, int itemidx ) {
		// skl_pos_dat_get reads the same 768 + slot entry. It returns what was stored only while
		// scr_hensu[269 + idx] keeps the same slot.
		app.scr_hensu[ 768 + app.scr_hensu[ 269 + idx ] ] = (short)itemidx;
	}

	// 所持アイテムの位置取得
	private int skl_pos_dat_get( GameLib app, int idx ) {
		return app.scr_hensu[ 768 + app.scr_hensu[ 269 + idx ] ];
	}

	/// <summary>
	/// Start of a five-row scrolling window that keeps the cursor on the last visible row. For
	/// example, itemIdx 7 gives 7 - 5 + 1 = 3, so rows 3 to 7 show. Any itemIdx below 5 gives 0.
	/// </summary>
	private int bitem_idx_start_get( GameLib app, int mode ) {
		int idx = 0;
		int max = 5;

		if( app.itemIdx >= max ) {
			idx = app.itemIdx - max + 1;
		}
		return idx;
	}


	// 回復量計算
	private int heel_hp_damage_get( GameLib app, int use_chr_mnd, int skl_no, int idx ) {
		// Integer percent of use_chr_mnd, truncated. With column 7 at 120 and mnd 50: 6000 / 100 =
		// 60. A floor of 80 in column 13 then raises it to 80. The floor is applied before the
		// cap, so when the cap is lower than the floor, the cap wins.
		int damage = skill_data_tbl[skl_no][7] * use_chr_mnd / 100;

		// 回復量 調整
		if ( damage < skill_data_tbl[skl_no][13] ) {
			damage = skill_data_tbl[skl_no][13];
		}
		if( (skill_data_tbl[skl_no][11] != -1) && (damage > skill_data_tbl[skl_no][11]) ) {
			damage = skill_data_tbl[skl_no][11];
		}
		return damage;
	}



	/*
	 *  描画系関数
	 * 
	*/

	// スキル画面描画
	private void chr_skill_draw( GameLib app, int m_mode ) {
		int px, py, px1, py1;
		int i, j, j2, j3, k;
		int data_val = 0;
		int v_ofs;
		int row_num = 0;
		int row;
		int ysp = 0,xadd = 0;
		int yadd;
		int yofs = 0;

		int max_x;
		int kpr;
		int ofs = 0;
		string str;
		int[] a = new int[3];
		int a_idx = 0;
		int row_mode = 1;
		int row_max = 6;

		k = app.scr_hensu[269 + app.show_chr];
		j = app.show_chr;
		max_x = app.itemIdxSta;

		yadd = 102;

		// Modes 0 and 1 take the highlight state from selSys. Mode 4 switches to an eight-row
		// layout with a shifted scroll bar. Every other mode keeps six rows and a_idx 0.
		if ( m_mode == 0 || m_mode == 1 ) {
			a_idx = app.selSys;
		}
		else if( m_mode == 4 ) {
			data_val = 62;
			ysp = 143;
			xadd = 82;
			yadd = 103;
			row_max = 8;
			row_mode = 8;
			a_idx = 1;
		}

		window_draw3( app, 0, 116, 960, 72, 8 );
		// Each skill has two description lines, at skill * 2 and skill * 2 + 1. The japan flag
		// picks the Japanese or English table.
		if( app.have_item_list_max > 0 ) {
			__setColor( app, 0xffffff );
			for( j2 = 0; j2 < 2; j2++ ) {
				if (japan) {
					_drawStringCenter( skill_setumei_tbl[ app.have_item_list[app.itemIdx] * 2 + j2], 480, 123 + j2 * KEY_DIR_18 );
				} else {
					_drawStringCenter( e_skill_setumei_tbl[ app.have_item_list[app.itemIdx] * 2 + j2], 480, 123 + j2 * KEY_DIR_18 );
				}
			}
		}

		if( app.have_item_list_max > 0 ) {
			// Touch and drag handling is registered only when the list has entries.
			drag_area_set( 0, 94, 154, 784, (yadd) * (row_max/2)+100, 0, KEY_DIR_ANA_ALL, row_max, 2, 376, 88, 392, yadd);
		}

		// a_idx 0 passes -2 to item_list_draw, and any other value passes -1.
		j3 = -1;
		if( a_idx == 0 ) {
			j3 = -2;
		}
		if (japan) {
			// itemIdxSta goes by ref, so item_list_draw can move the scroll start before the
			// scroll bar below reads it.
			item_list_draw (app, 94, 204, 376, 88, 392, yadd, app.have_item_list, skill_name_tbl, ref app.itemIdxSta, row_max, app.have_item_list_max, 2 ,app.itemIdx, j3, row_mode, -1);
		} else {
			item_list_draw (app, 94, 204, 376, 88, 392, yadd, app.have_item_list, e_skill_name_tbl, ref app.itemIdxSta, row_max, app.have_item_list_max, 2 ,app.itemIdx, j3, row_mode, -1);
		}

		// Counts the items beyond the first row_max - 2. For example, 10 items with row_max 6
		// gives 6. The result is clamped to 0 for short lists.
		yofs = app.have_item_list_max - (row_max - 2);
		if( yofs < 0 ) {
			yofs = 0;
		}

		// Items are laid out two per row. The bar length is (yofs + 1) / 2 rows times yadd, so
		// yofs 6 gives 3 * 102 = 306. The thumb sits at itemIdxSta / 2 rows.
		draw_item_bar_analog( app, KEY_DIR_18, 206, 286 + xadd, (yofs+1)/2 * (yadd), yadd, app.itemIdxSta / 2 * (yadd));

		__setColor( app, 0xffffff );

		// マップ表示
		if( (app.mnuFlg & 0x00100000) != 0 ) {
			world_map_show( app );
			if( app.efe_draw_flg != 0 ) {
				efe_draw( app );
			}
		}
	}





	// アイテムのパラメータ確認アイコンの設定
	private int get_skill_icon( int skill_no ) {
		// Each range is half-open from start to end. The first matching row supplies the icon
		// pattern; for example, skill 70 falls in 60 to 90 and gives 228. Numbers outside every
		// range return -1.
		int i, icon = -1;

		int [,] tbl = new int[,] {
			// index	開始	終了	顔Ptn番号
			{ 226, 0,	KEY_DIR_18	},
			{ 227, KEY_DIR_18,	60	},
			{ 228, 60,	90	},
			{ 229, 90,	120	}
		};

		for( i = 0; i < tbl.GetLength( 0 ); i++ ) {
			if ( skill_no >= tbl[i, 1] && skill_no < tbl[i, 2] ) {
				icon = tbl[i, 0];
				break;
			}
		}
		return icon;
	}




	// パーティ人数取得
	private int player_num_get( GameLib app ) {
		// Counts the six slots scr_hensu[269..274] that hold a non-negative value. A negative
		// value marks an empty slot.
		int i;
		int ret = 0;
		for( i = 0; i < 6; i++ ) {
			if( app.scr_hensu[269 + i] >= 0 ) {
				ret++;
			}
		}
		return ret;
	}


	/// <summary>
	/// Previews the stat change from equipping i_idx on chr. It snapshots the stats, equips the
	/// item temporarily, draws a row for each differing stat, then puts the old equipment back.
	/// </summary>
	private void soubi_para_draw( GameLib app, int chr, int i_idx, int x, int y, int mode ) {
		int i,j,k,data_val,sw_px;
		int i_idx2 = 0;
		int mtx = -1;
		int t, a_val, r_val, s_val, atk_val;
		int [] cind = new int[]{2,3,4,5,6};
		int cc;

		int temp;
		int w1;
		int svpx;

		// chr must be 0 to 4; it maps to image slots 2 to 6.
		cc = cind[chr];

		// A mode of 100 or more means weapon mode 0, with mode - 100 kept as the scr_hensu[1699 +
		// mtx] entry used to rebuild the weapon index.
		if( mode >= 100 ) {
			mtx = mode - 100;
			mode = 0;
		}

		// The equipped marker is never shown in mode 0. Bit chr of item_dat_tbl[i_idx][3] must be
		// set for the character to equip the item.
		if( i_idx == app.scr_hensu[soubi_idx_tbl[mode] + chr] && mode != 0 ) {
			// 装備中
			draw_ptn( app, 158, x + KEY_DIR_20 - 6, y + 62 );
		} else if( (item_dat_tbl[i_idx][3] & (1 << chr  )) == 0 ) {
			// 装備できない
			draw_ptn( app, 159, x + 86, y + 32 + 5 );
		}
		else {

			// キャラの足をアイコン的な感じで表示

			temp = chr_ptn_idx_tbl[cc][1];
			// The pattern number is scaled by 6 because chr_ptn holds six values per frame. The
			// next four are passed to SprReqSub.
			data_val = chr_pat_get_sub( app, app.image_ptn[cc] + 10, 3, 0 );
			data_val = data_val * 6;

			SprReqSub( shared_data.all_img[ temp ],
				x + KEY_DIR_4,
				y + KEY_DIR_18 + 2,
				chr_ptn[data_val],
				chr_ptn[data_val + 1],
				chr_ptn[data_val + 2],
				chr_ptn[data_val + 3],
				0, 0, 100, 100, 0, -1, 0, 100, 100 );

			// Snapshot of attack, defence, evasion and hit taken before item_soubi_sub changes the
			// stats. Defence adds amr_def_tbl[value - 150] when the armour entry at 522 + chr is
			// 150 or more.
			r_val = 0;
			s_val = 0;
			a_val = 0;
			atk_val = 0;

			// 攻撃力
			atk_val = get_equ_wep_atk( app, chr, 0 );

			// 防力
			temp = app.scr_hensu[490 + chr] + app.scr_hensu[570 + chr] +	// defence
					app.scr_hensu[936 + chr] + app.scr_hensu[976 + chr];	// skillget、usedefence
			if( app.scr_hensu[522 + chr] >= 150 ){	// アーマークラス
				temp += amr_def_tbl[app.scr_hensu[522 + chr] - 150];		// アーマー補正
			}
			s_val = temp;

			// 回避
			temp = app.scr_hensu[506 + chr] + app.scr_hensu[578 + chr] +
					app.scr_hensu[944 + chr];
			r_val = temp;

			// 命中
			temp = app.scr_hensu[498 + chr] + app.scr_hensu[586 + chr] +
					app.scr_hensu[952 + chr];
			a_val = temp;

			// 現在の装備
			k = app.scr_hensu[soubi_idx_tbl[mode] + chr];

			if( mode == 0 ){
				// In mode 0, scr_hensu[1694 + chr] is also saved; it is packed back into k at the
				// restore step.
				data_val = app.scr_hensu[1694 + chr];
				if( i_idx != 9999 && mtx != -1 ){
					// Builds the weapon index from the mtx entry: its low byte plus 70, with its
					// second byte shifted left by KEY_DIR_4 above it. Entry 9999 is left as is.
					i_idx = (byte)( app.scr_hensu[ 1699 + mtx ] & 0xff );
					i_idx = ( (( app.scr_hensu[ 1699 + mtx ] >> 0x08 ) & 0xff ) << KEY_DIR_4 ) | ( (int)i_idx + 70 ) ;	// 10万超えてんだよなぁ
				}
			}

			// 一時的に装備した場合のステータス取得
			item_soubi_sub( app, mode, i_idx, chr, -1, 1, 1 );

			// 攻撃力
			svpx = 0;
			// temp holds the old attack and w1 the attack after the temporary equip. The row is
			// also drawn unchanged when the slot index is 514.
			temp = atk_val;
			
			if( temp != (w1 = get_equ_wep_atk( app, chr, 0 )) 
				|| soubi_idx_tbl[mode] == 514
			) {
				i = 3;
				// The sign icon moves one digit further left when the difference is 1000 or more.
				if( ((temp)-(w1))/1000 != 0 ) {
					i = 4;
				}
				// A decrease uses pattern KEY_DIR_25 with colour 1, and an increase uses pattern
				// 10 with colour 3. For example, attack 50 before and 62 after takes the increase
				// branch and draws 12.
				if( (w1) < temp ) {
					j = 1;
					draw_ptn_sub( app, KEY_DIR_25,  x + 192 - KEY_DIR_0 * i,  y + KEY_DIR_18 + 2, KEY_DIR_30, KEY_DIR_30, 0 );
					temp = temp - (w1);
				}
				else {
					j = 3;
					draw_ptn_sub( app, 10,  x + 192 - KEY_DIR_0 * i,  y + KEY_DIR_18 + 2, KEY_DIR_30, KEY_DIR_30, 0 );
					temp = (w1) - temp;
				}
				draw_kazu_img( app, temp, 1, x + 192, y + KEY_DIR_18 + 2, j, 1 );
				draw_ptn_center( app, 197,  x + 110,  y + KEY_DIR_20 + 2, 70, 70, 100, 100 );
				// svpx counts the rows drawn so far, and each later row drops by KEY_DIR_10.
				svpx+=1;
			}

			// 防力
			temp = app.scr_hensu[490 + chr] + app.scr_hensu[570 + chr] + app.scr_hensu[936 + chr] + app.scr_hensu[976 + chr];	// skillget、usedefence
			if( app.scr_hensu[522 + chr] >= 150 ){	// アーマークラス
				temp += amr_def_tbl[app.scr_hensu[522 + chr] - 150];		// アーマー補正
			}
			// The defence row is forced when the slot index is 522, just as the attack row is for
			// 514.
			if( temp != s_val 
				|| (soubi_idx_tbl[mode] == 522)
			) {
				i = 3;
				if( ((temp)-(s_val))/1000 != 0 ) {
					i = 4;
				}
				if( temp < (s_val) ) {
					j = 1;
					draw_ptn_sub( app, KEY_DIR_25,  x + 192 - KEY_DIR_0 * i,  y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, KEY_DIR_30, KEY_DIR_30, 0 );
					temp = (s_val) - temp;
				}
				else {
					j = 3;
					draw_ptn_sub( app, 10,  x + 192 - KEY_DIR_0 * i,  y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, KEY_DIR_30, KEY_DIR_30, 0 );
					temp = temp - (s_val);
				}
				draw_kazu_img( app, temp, 1, x + 192, y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, j, 1 );
				draw_ptn_center( app, 198,  x + 110,  y + KEY_DIR_20 + 2 + svpx * KEY_DIR_10, 70, 70, 100, 100 );
				svpx+=1;
			}

			// 回避
			temp = app.scr_hensu[506 + chr] + app.scr_hensu[578 + chr] +
					app.scr_hensu[944 + chr];
			// Evasion and hit are drawn only when they actually change.
			if( temp != r_val ) {
				i = 3;
				if( ((temp)-(r_val))/1000 != 0 ) {
					i = 4;
				}
				if( temp < (r_val) ) {
					j = 1;
					draw_ptn_sub( app, KEY_DIR_25,  x + 192 - KEY_DIR_0 * i,  y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, KEY_DIR_30, KEY_DIR_30, 0 );
					temp = (r_val) - temp;
				}
				else {
					j = 3;
					draw_ptn_sub( app, 10,  x + 192 - KEY_DIR_0 * i,  y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, KEY_DIR_30, KEY_DIR_30, 0 );
					temp = temp - (r_val);
				}
				draw_kazu_img( app, temp, 1, x + 192, y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, j, 1 );
				draw_ptn_center( app, 321,  x + 110,  y + KEY_DIR_20 + 2 + svpx * KEY_DIR_10, 70, 70, 100, 100 );
				svpx+=1;
			}

			// 命中
			temp = app.scr_hensu[498 + chr] + app.scr_hensu[586 + chr] +
					app.scr_hensu[952 + chr];
			// Hit is the last row, so svpx is not advanced after it.
			if( temp != a_val ) {
				i = 3;
				if( ((temp)-(a_val))/1000 != 0 ) {
					i = 4;
				}
				if( temp < (a_val) ) {
					j = 1;
					draw_ptn_sub( app, KEY_DIR_25,  x + 192 - KEY_DIR_0 * i,  y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, KEY_DIR_30, KEY_DIR_30, 0 );
					temp = (a_val) - temp;
				}
				else {
					j = 3;
					draw_ptn_sub( app, 10,  x + 192 - KEY_DIR_0 * i,  y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, KEY_DIR_30, KEY_DIR_30, 0 );
					temp = temp - (a_val);
				}
				draw_kazu_img( app, temp, 1, x + 192, y + KEY_DIR_18 + 2 + svpx * KEY_DIR_10, j, 1 );
				draw_ptn_center( app, 196,  x + 110,  y + KEY_DIR_20 + 2 + svpx * KEY_DIR_10, 70, 70, 100, 100 );
			}

			// 装備中の物を装備して解除
			if( k >= 0 ) {
				if( mode == 0 && data_val > 0 ) {
					k = ((data_val) & 0xff ) << KEY_DIR_4 | ( k & 0xffff );
				}
				item_soubi_sub( app, mode, k, chr, -1, 1, 1 );
			}
			else {
				item_soubi_sub( app, mode, 9999, chr, -1, 1, 1 );
			}
		}
	}



	// 最強装備フラグが立っているキャラを作る
	private void saikyou_soubi_set( GameLib app, int chr , int mode ) {
		// Covers slots 0 to 2, or only 0 to 1 when mode is nonzero. For each slot it rebuilds
		// have_item_list with soubi_list_set_sub, then equips the best candidate that beats what
		// is worn now.
		int i, j, max_idx;
		int max_val, temp_val;
		int f_idx;
		int next_max = 3;

		if( mode != 0 ) {
			next_max--;
		}

		for( i = 0; i < next_max; i++ ) {
			soubi_list_set_sub( app, chr, i );

			if( app.have_item_list_max > 0 ) {

				if( i == 0 ) {
					// Slot 0 compares weapon attack, and the other slots compare get_soubi_dat.
					// The current item's value is the baseline to beat.
					max_val = get_equ_wep_atk(app, chr, 3);	// 上位装備表示
				}
				else {
					max_val = get_soubi_dat( app, app.scr_hensu[soubi_idx_tbl[i] + chr] );
				}
				max_idx = -1;
				// 最有力候補を探す
				for( j = 0; j < app.have_item_list_max; j++ ) {

					// Entries of 9999 are never candidates.
					if( app.have_item_list[j] != 9999 ) {
						if( i == 0 ) {
							temp_val = get_have_wep_atk( app, app.have_item_list[j], 3);	// 上位装備表示
						}
						else {
							temp_val = get_soubi_dat( app, app.have_item_list[j] );
						}
						// The test is strictly greater, so ties keep the current item or the
						// earliest equal candidate.
						if( temp_val > max_val ) {
							max_idx = j;
							max_val = temp_val;
						}
					}
				}

				// If no candidate beats the baseline, nothing is equipped for that slot.
				if( max_idx >= 0 ) {

					j = app.have_item_list[max_idx];
					if( i == 0 && j != 9999 ) {
						// Packs the weapon index the same way as the soubi_para_draw preview: low
						// byte plus 70, with the second byte shifted by KEY_DIR_4.
						f_idx = (byte)( app.scr_hensu[ 1699 + app.have_item_list[max_idx] ] & 0xff );
						j = ( (( app.scr_hensu[ 1699 + app.have_item_list[max_idx] ] >> 0x08 ) & 0xff ) << KEY_DIR_4 ) | ( (int)f_idx + 70 ) ;	// 10万超えてんだよなぁ
					}
					// 装備
					item_soubi( app, soubi_type_tbl2[i], j, chr, -1, 0 );
				}
			}
		}
	}



	// メニュー画面描画
	private void menu_main_draw(GameLib app, int mode, int flg) {
		int i,k,temp,hoso_val;
		int px, py;
		int fx, msx, abc_val, t_sx;

		// メニューアイコンのパターン番号
		int[] ptn = new int[]{
			333, 334, 335, 336, 337, 338, 339, 340, 341, 342
		};

		//メニューカーソル動作を決める

		i = 80;
		// Background gradation strength is 80 at rest. A negative menu_act_time t gives (t + 10) *
		// 10, so -5 gives 50. A positive t gives t * 10, so 3 gives 30. Both are capped at 80.
		if( app.menu_act_time < 0 ) {
			i = ( app.menu_act_time + 10 ) * 10;
		}else {
			if( app.menu_act_time > 0 ) {
				i = ( app.menu_act_time ) * 10;
			}
		}

		if( i > 80 ) {
			i = 80;
		}
		fillRectGradationRGB( -screen_ofx, -screen_ofy, screen_width, screen_height , 0x36007F, 0, i, i, 0 );
		//フェイスアイコン表示箇所
		draw_ptn_sub2(app, 418,0,KEY_DIR_SHARP,100,100,0,100,100,0,0,0,0,0,0);
		//フェイスアイコン枠表示
		draw_ptn_sub2(app, 419,0,0+340,100,100,0,100,100,0,0,0,0,0,0);
		//分類わけ線表示
		draw_ptn( app, 323,  -screen_ofx -235,  -screen_ofy );
		//メニュー枠線表示
		if( (flg & KEY_DIR_4) == 0 || app.selMnu != 2 ) {
			menu_line_draw( app, 80, 100 );
		}


		k = 0;
		t_sx = 0;
		msx = 0;
		abc_val = 0;

		// The ten icons are skipped when any of the three flg bits is set.
		if( (flg & (0x00000010|   0x00002000|     0x00080000) ) == 0 ) {
			for( i = 0; i < 10; i++ ) {
				// Two rows of five icons, 180 px apart. For example, i = 7 gives KEY_DIR_SHARP +
				// 360 and y 306.
				px = KEY_DIR_SHARP + i % 5 * 180;
				py = 126;
				if( i >= 5 ) {
					py += 180;
				}

				hoso_val = py;

				fx = 100;

				// Each icon lags by menu_move_time[i]. When t is negative, k = t + lag, clamped to
				// at most 0. Otherwise k = 5 - (t - lag), clamped to at least 0. The offset k*k*4
				// is capped at 100, so k 3 gives 36 and k 5 gives 100. The top row moves down and
				// the bottom row moves up.
				if( app.menu_act_time != 0 ) {
					if( i < 5 ) {
						if( app.menu_act_time < 0 ) {
							k = app.menu_act_time + app.menu_move_time[i];
							if( k > 0 ) k = 0;
						}
						else {
							k = 5 - (app.menu_act_time - app.menu_move_time[i]);
							if( k < 0 ) k = 0;
						}

						abc_val = k * k * 4;
						if( abc_val > 100 ) {
							abc_val = 100;
						}

						py += abc_val;
					}
					else {
						if( app.menu_act_time < 0 ) {
							k = app.menu_act_time + app.menu_move_time[i];
							if( k > 0 ) k = 0;
						}
						else {
							k = 5 - (app.menu_act_time - app.menu_move_time[i]);
							if( k < 0 ) k = 0;
						}
						abc_val = k * k * 4;
						if( abc_val > 100 ) {
							abc_val = 100;
						}

						py -= abc_val;//ICON
					}


					// Only values below -1 are made positive, so -1 stays as it is.
					if( k < -1 ) {
						k *= -1;
					}

					// From k 3 up, fx drops by 100 - (5 - k) * KEY_DIR_18, clamped to 0.
					if( k >= 3 ) {
						fx -= 100 - (5 - k) * KEY_DIR_18;
						if( fx < 0 ) {
							fx = 0;
						}
					}

				}

				msx = 100;

				// Only the selected icon, and only at rest, gets a pulsing brightness when
				// sys_save[KEY_DIR_19] is set. show_chr_sel 1 overrides it with 150.
				if( i == app.selMnu && app.menu_act_time == 0 ) {

					if( app.sys_save[KEY_DIR_19] != 0 ) {
						msx = icade_col_par_get();
					}

					if( app.show_chr_sel == 1 ) {
						msx = 150;
					}
				}

				if( shared_data.crack_flg != 0 && i == 9) {
					msx = KEY_DIR_ANA_ALL;
					if( i == app.selMnu && app.sys_save[KEY_DIR_19] != 0 ) {
						msx = msx * icade_col_par_get() / 100;
					}
				}

				// Key ids follow KEY_DIR_0 + i, or KEY_DIR_6 + i while choosing a character. An
				// open dialog gives 0.
				k = (app.show_chr_sel == 0) ? KEY_DIR_0 + i : KEY_DIR_6 + i;
				if( app.dialogFlg != 0 ){
					k = 0;
				}

				draw_menu_icon_button( app, ptn[i],  px,  py , 100, k, fx, msx, 0, 0, 0, 0 );
			}
		}

		// Both values are reset to -1 and reused as the chosen character and the highlighted
		// character passed to party_stat_draw.
		msx=abc_val=-1;
		if( app.show_chr_sel != 0 ) {
			abc_val = app.show_chr;
			if( app.selMnu == 1 && (app.mnuFlg & KEY_DIR_4) != 0) {
            	msx = abc_val;
            }
		}

		if( mode == 0 && app.sub_cock_draw_cancel_flg == 0) {
			if( (flg & KEY_DIR_4) == 0 || app.selMnu == 8 ) {
        		time_gold_draw( app, 602 + screen_ofx, -screen_ofy);
			}

			if( (flg & KEY_DIR_4) == 0 ) {
				party_stat_draw( app, abc_val, msx, 0, app.selMnu, t_sx );

				// キャラウインドウのクリック判定
				if( app.menu_act_time == 0 && app.show_chr_sel != 0 && app.dialogFlg == 0) {
					// Each party window gets a touch area 236 by 127 at x = 7 + n * 237, y 513.
					for( msx = 0; msx < app.player_max; msx++ ) {
						px = 7 + msx * 237;
						py = 513;

						sys_key_req( KEY_DIR_0 + msx, px, py, 236, 127, 1, 2 );
					}
				}
			} else {
				// With any bit of mask 8320 set, item_use_mode 6 or 2 passes 99 as the selection
				// and other modes pass selUse.
				if( (app.mnuFlg & 8320) != 0 && app.dialogFlg == 0) {
					//キャラアイコン部分
					if( app.item_use_mode == 6 || app.item_use_mode == 2 ) {
						abc_val = 99;
					}else{
						abc_val = app.selUse;
					}

					for( msx = 0; msx < app.player_max; msx++ ) {
						px = 7 + msx * 237;
						py = 513;

						sys_key_req( KEY_DIR_0 + msx, px, py, 236, 127, 1, 2 );
					}
				} else if( app.selMnu == 1 && app.dialogFlg == 0) {
					for( msx = 0; msx < app.player_max; msx++ ) {
						px = 7 + msx * 237;
						py = 513;

						sys_key_req( KEY_DIR_0 + msx, px, py, 236, 127, 1, 2 );
					}
				}
				party_stat_draw( app, abc_val, msx, 0, app.selMnu, 0 );
			}
		}
	}



	// クエスト名順位取得
	private short get_top_quest_no( GameLib app ) {
		// Returns a position in have_item_list, not a quest number. It takes the first quest in
		// state 1, then state 3, then state 2, read from scr_flg[400 + quest]. It returns -1 when
		// none matches.
		int i;
		short quest_no = -1;

		//「受注中」から探す
		for( i = 0; i < app.have_item_list_max; i++ ) {
			if( app.scr_flg[ 400 + app.have_item_list[i] ] == 1 ) {
				quest_no = (short)i;
				break;
			}
		}

		//見つからなかったら「達成済み」を探す
		if( quest_no == -1 ) {
			for( i = 0; i < app.have_item_list_max; i++ ) {
				if( app.scr_flg[ 400 + app.have_item_list[i] ] == 3 ) {
					quest_no = (short)i;
					break;
				}
			}

			//それでも見つからなかったら「未受注」から探す
			if( quest_no == -1 ) {
				for( i = 0; i < app.have_item_list_max; i++ ) {
					if( app.scr_flg[ 400 + app.have_item_list[i] ] == 2 ) {
						quest_no = (short)i;
						break;
					}
				}
			}
		}

		return quest_no;
	}


	// クエスト配信
	private short get_now_quest( GameLib app, sbyte[] flg, int mode ) {
		// Mode 0 scans quest_narabi_tbl entries 0 to 75, and any other mode scans 76 to the end.
		// It returns the quest number of the first entry flagged 1 in flg, or -1.
		int i;
		int start = 0;
		int end = 76;
		short top = -1;

		if( mode != 0 ) {
			start = 76;
			end = quest_narabi_tbl.Length;
		}

		for( i = start; i < end; i++ ) {
			if( flg[ 400 + quest_narabi_tbl[ i ] ] == 1 ) {
				top = quest_narabi_tbl[ i ];
				break;
			}
		}

		return top;
	}





	// 滑り足場チェック系

	// 滑り足場チェック用構造体 初期化
	private void mov_yuka_chk_init( GameLib app ) {
		// Two slots, where 200 marks a free slot. Slot 0 always goes to the player, so the
		// mov_yuka_chk player path can use slot 0 without a lookup.
		int i;

		for( i = 0; i < 2; i++ ) {
			app.mov_yuka_x[i] = 0;
			app.mov_yuka_y[i] = 0;
			app.mov_yuka_chk_chr[i] = 200;
		}
		app.mov_yuka_chk_chr[0] = (short)app.plyIdx;	// 主人公
	}



	// キャラが乗っているか
	private int mov_yuka_ctrl_idx_get( GameLib app, int cidx ) {
		int i;

		for( i = 0; i < 2; i++ ) {
			if( app.mov_yuka_chk_chr[i] == cidx ) {
				return i;
			}
		}
		return -1;
	}


	// 構造体にキャラを登録する
	private int mov_yuka_ctrl_chr_set( GameLib app, int cidx ) {
		// Returns the slot already holding cidx, or else the first free slot, or -1 when both
		// slots hold other characters. With the slots {plyIdx, 200} and cidx 5, it returns 1.
		int i;
		int ret = -1;
		for( i = 0; i < 2; i++ ) {
			if( app.mov_yuka_chk_chr[i] == 200 ) {	// 空き
				if( ret == -1 ) {
					ret = i;
				}
				continue;
			}

			if( app.mov_yuka_chk_chr[i] == cidx ) {
				ret = i;
				break;
			}
		}
		if( ret != -1 ) {
			app.mov_yuka_chk_chr[ret] = (short)cidx;
		}
		return ret;
	}


	// 構造体からキャラを削除する
	private int mov_yuka_ctrl_chr_clr( GameLib app, int cidx ) {
		// Frees the slot and zeroes its push vector. It returns the freed slot, or -1.
		int i;
		for( i = 0; i < 2; i++ ) {
			if( app.mov_yuka_chk_chr[i] == cidx ) {
				app.mov_yuka_chk_chr[i] = 200;
				app.mov_yuka_x[i] = 0;
				app.mov_yuka_y[i] = 0;
				return i;
			}
		}
		return -1;
	}



	// 滑り床上を移動するかのチェック
	private int mov_yuka_chk( GameLib app, int cidx ) {
		int i;	//
		int j;	//
		int mx;
		int ret = 0;
		int temp;
		int add_idx = 0;

		// A character other than the player must already be registered, or the call returns 0. The
		// player keeps slot 0.
		if( cidx != app.plyIdx ) {
			add_idx = mov_yuka_ctrl_idx_get( app, cidx );
			if( add_idx == -1 ) {
				return 0;
			}
		}

		j = 0;

		// The player is also checked only while scr_hensu[304] and scr_hensu[1109] are both 0.
		if( app.scr_hensu[299] != 0 ) {	// 滑り足場有効
			if( cidx != app.plyIdx
				|| (app.scr_hensu[ 304 ] == 0 && app.scr_hensu[1109] == 0 ) ) {	// マップ移動していない
				i = gctrl_map_png_idx_get( app );

				// 足下のマップチップを取得する
				mx = app.map_data_put[app.gchr_x[cidx] / 60][app.gchr_y[cidx] / 60] & 65535;
				if( (MyukaTbl[i][0] != -1
						&& mx >= MyukaTbl[i][0] && mx <= MyukaTbl[i][1])
								 || 
					(app.mov_yuka_x[add_idx] != 0 || app.mov_yuka_y[add_idx] != 0)
				) {

					// When the character stands exactly on the grid, any of the four direction
					// chips returns 1 at once.
					if( app.gchr_x[cidx] %60 == 0 && app.gchr_y[cidx] %60 == 0 ) {	// ぴったりで止まってるとき
						// 滑り床
						for( j = 0; j < 4; j++ ) {
							if( mx == MyukaTbl[i][0] + j ) {
								ret = 1;
								break;
							}
						}

						if( ret != 0 ) {
							return ret;
						}
					}
				}


				// KyukaTbl gives one extra chip that counts only when the character is
				// grid-aligned on it.
				if( KyukaTbl[i] != -1 || app.mov_yuka_x[add_idx] != 0 || app.mov_yuka_y[add_idx] != 0 ) {
					if( app.gchr_x[cidx] %60 == 0 && app.gchr_y[cidx] %60 == 0
						&& mx  == KyukaTbl[i] ) {
						ret = 1;
					}
				}
				// Otherwise the character still counts as sliding while its push vector is nonzero
				// or it has not reached its target.
				if( ret == 0 ) {
					if( app.mov_yuka_x[add_idx] != 0 || app.mov_yuka_y[add_idx] != 0
						|| app.gchr_object_x[cidx] != app.gchr_x[cidx]
						|| app.gchr_object_y[cidx] != app.gchr_y[cidx] ) {
						ret = 1;
					}
				}
			}
		}

		return ret;
	}



	 // 滑り床がある状態で何かに止められたとき向こうの滑り床の上に乗ったものと判定させる
	private void jidou_yuka_mov_chk( GameLib app ) {
		int i;
		int j;
		int mx;
		int temp;
		int jidou_flg;

		// Characters still moving toward their target are skipped below. When the player has 238
		// per all_chr_soubi_chk, the player is skipped too.
		if( app.scr_hensu[299] == 0 ) {	// 滑り足場無効
			return;
		}

		for( i = 0; i < 2; i++ ) {
			temp = app.mov_yuka_chk_chr[i];
			if( temp == 200 ) {
				continue;
			}

			if( temp == app.plyIdx && all_chr_soubi_chk( app, 238, 0 ) != 0 )
				continue;	//氷の靴

			if( (app.gchr_object_x[temp] != app.gchr_x[temp])
				|| (app.gchr_object_y[temp] != app.gchr_y[temp]) ) {
				continue;
			}

			jidou_yuka_mov_chk_sub( app, temp, i );
		}
	}



	/// <summary>
	/// Forces the next step for a character that has stopped on a direction chip, or one that was
	/// already being pushed.
	/// </summary>
	private void jidou_yuka_mov_chk_sub( GameLib app, int cidx, int midx ) {
		int i, mx, j;
		int ret = 0;
		int mv_flg = 0;

		j = 60;
		i = gctrl_map_png_idx_get( app );

		// 足下のマップチップを取得する
		mx = app.map_data_put[(app.gchr_x[cidx]+j/2)/j][(app.gchr_y[cidx]+j/2)/j] & 65535;
		if( (MyukaTbl[i][0] != -1
				&& mx >= MyukaTbl[i][0] && mx <= MyukaTbl[i][1])
								||
			(app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0)
		) {

			// The route and next-position state are reset before the movement is overridden.
			GSYS.route_ctrl_init( 1 );
			ply_next_pos_init( app );

			ret = 0;
			// On the first push, the axis across the push is snapped to the grid: y for the right
			// and left chips, x for the up and down chips. The push starts only when that axis was
			// already aligned.
			if( app.mov_yuka_x[midx] == 0 && app.mov_yuka_y[midx] == 0 ) {
				// いったん今の座標を切りよく
				if( mx == MyukaTbl[i][0] || mx == MyukaTbl[i][0] + 2 ) {
					app.gchr_object_y[cidx] = (short)(((app.gchr_y[cidx]+j/2) / j) * j);
				}
				else if( mx == MyukaTbl[i][0] + 1 || mx == MyukaTbl[i][0] + 3 ) {
					app.gchr_object_x[cidx] = (short)(((app.gchr_x[cidx]+j/2) / j) * j);
				}

				if( ((mx == MyukaTbl[i][0] + 1 || mx == MyukaTbl[i][0] + 3) && app.gchr_x[cidx] % j == 0)
						|| ((mx == MyukaTbl[i][0] || mx == MyukaTbl[i][0] + 2) && app.gchr_y[cidx] % j == 0) ) {
					ret = 1;
				}
			}
			else {
				ret = 1;
			}




			if( ret != 0 ) {
				// Each chip sets a one-tile vector and a facing from 0 to 3. Flag 2048 sets mv_flg
				// so that the push still applies below.
				if( mx == MyukaTbl[i][0] ) {	// G_M_CHIP_YUKA_0
					app.mov_yuka_x[midx] = 60;
					app.mov_yuka_y[midx] = 0;
					app.gchr_move_muki[cidx] = 0;	// 右
					if( (app.gchr_flg[cidx] & 2048) != 0 ) {
						mv_flg = 1;
					}
				}
				else if( mx == MyukaTbl[i][0] + 1 ) {	// G_M_CHIP_YUKA_1
					app.mov_yuka_x[midx] = 0;
					app.mov_yuka_y[midx] = -60;
					app.gchr_move_muki[cidx] = 1;	// 上
					if( (app.gchr_flg[cidx] & 2048) != 0 ) {
						mv_flg = 1;
					}
				}
				else if( mx == MyukaTbl[i][0] + 2 ) {	// G_M_CHIP_YUKA_2
					app.mov_yuka_x[midx] = -60;
					app.mov_yuka_y[midx] = 0;
					app.gchr_move_muki[cidx] = 2;	// 左
					if( (app.gchr_flg[cidx] & 2048) != 0 ) {
						mv_flg = 1;
					}
				}
				else if( mx == MyukaTbl[i][0] + 3 ) {	// G_M_CHIP_YUKA_3
					app.mov_yuka_x[midx] = 0;
					app.mov_yuka_y[midx] = 60;
					app.gchr_move_muki[cidx] = 3;	// 下
					if( (app.gchr_flg[cidx] & 2048) != 0 ) {
						mv_flg = 1;
					}
				}
				else if( (app.gchr_flg[cidx] & SYS_KEY_BUTTON_MOVE_END) != 0 ){	// 滑り床以外に居て、通常方向移動
					// Leaving the chips with SYS_KEY_BUTTON_MOVE_END set stops the slide and
					// clears 0x400 | 0x40.
					app.mov_yuka_x[midx] = 0;
					app.mov_yuka_y[midx] = 0;
					app.gchr_flg[cidx] &= (int)( ~( 0x400 | 0x40 ) );
				}


			}
		}





		// The target is the object position plus the vector, rounded to the grid, so 120 + 60
		// gives 180. For the player, soft-key state and jidou_muki are also reset.
		if( (app.gchr_flg[cidx] & 2048) == 0 || mv_flg == 1) {
			if( app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0 ) {
				app.gchr_object_x[cidx] += (short)app.mov_yuka_x[midx];
				app.gchr_object_y[cidx] += (short)app.mov_yuka_y[midx];
				app.gchr_object_x[cidx] = (short)((app.gchr_object_x[cidx]+j/2) / j * j);
				app.gchr_object_y[cidx] = (short)((app.gchr_object_y[cidx]+j/2) / j * j);

				app.gchr_spd[cidx] = KEY_DIR_18;
				app.gchr_flg[cidx] |= ( 0x400 | 0x40 );

				if( cidx == app.plyIdx ) {
					app.sftKeyChg = 0;
					app.sftKeyChg2 = 0;
					app.jidou_muki = -1;
				}
			}
		}
	}



	// 氷床の移動チェック
	private void ice_yuka_mov_chk( GameLib app ) {
		int i;
		int j;
		int mx;
		int temp;
		int jidou_flg;

		if( app.scr_hensu[299] == 0 ) {	// 滑り足場無効
			return;
		}

		for( i = 0; i < 2; i++ ) {
			temp = app.mov_yuka_chk_chr[i];
			if( temp == 200 ) {
				continue;
			}

			// Filters like jidou_yuka_mov_chk, but it skips the player during map movement rather
			// than by equipment.
			if( temp == app.plyIdx && ( app.scr_hensu[ 304 ] != 0 || app.scr_hensu[ 1109 ] != 0 ) ){
				continue;
			}

			if( (app.gchr_object_x[temp] != app.gchr_x[temp])
				|| (app.gchr_object_y[temp] != app.gchr_y[temp]) ) {
				continue;
			}

			ice_yuka_mov_chk_sub( app, temp, i );
		}
	}
}
