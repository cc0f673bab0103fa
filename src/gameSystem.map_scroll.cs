/*
 * Loads per-map scroll limits, warp records, tile heights and tile patterns from map data blocks,
 * builds the walk-attribute remapping tables, and draws the visible map cells. The loaders share
 * app.any_buff as a scratch buffer, so each one parses its block right after reading it.
 * gctrl_map_png_set fills app.chgWlk, which gctrl_map_ptn_tbl_get then uses to translate every
 * cell, so it has to run first. The scroll limits that gctrl_map_stop_set derives clamp
 * gctrl_scroll_map. gctrl_scr_map_write eases app.scr_x/scr_y toward scr_now_x/scr_now_y and hands
 * them to gctrl_map_write, which walks the cells on screen.
 */
using UnityEngine;
using System;

public partial class gameSystem {

	// private変数----------------------------------------------------------------

	private Int16	[][][][] map_ani_ofs_tbl;
	/// <summary>
	/// Row t (0 to 5) holds the x and y shake offsets that gctrl_scr_map_write adds to the draw
	/// origin.
	/// </summary>
	private sbyte [][] shake_pos_tbl;
	/// <summary>
	/// One row per value of scr_hensu[299], read as (stop-area result, pattern) pairs; the pattern
	/// is drawn for cells outside the scroll bounds.
	/// </summary>
	private Int16 [][] map_over_ptn_tbl;
	/// <summary>
	/// Per file index: column 0 names the attribute file that gctrl_map_png_set caches, and columns
	/// 1 and 2 name the two images it loads.
	/// </summary>
	private String [][] map_atr_file_table;
	/// <summary>
	/// Maps each of the 11 bytes in a warp record to a field of app.map_worp; a negative entry
	/// drops that byte.
	/// </summary>
	private Int16 [] worp_data_get_tbl;
	/// <summary>
	/// Pairs of (map_no &lt;&lt; 2 | pla_no key, file index), ended by a row whose first value is
	/// -1.
	/// </summary>
	private Int16 [][] map_file_chg_tbl;
	/// <summary>
	/// Indexed by app.null_parts_map_num; only the low byte is used, as the substitute cell for
	/// 0xffff entries.
	/// </summary>
	private Int16 [] map_null_parts_idx_tbl;
	/// <summary>
	/// Per null_parts_map_num; the value times 17 splits overlay cells between put_mode 1 (at or
	/// above) and put_mode 2 (below).
	/// </summary>
	private sbyte [] map_kabuse_start_tbl;

	//----------------------------------------------------------------------
	// スクロールストップ値取得
	//----------------------------------------------------------------------
	void gctrl_map_stop_get(
		GameLib	app,
		int	map_no,
		int	pla_no
	)
	{
		int	i,j;
		int	siz;
		int	map_idx;

		// Block 2 holds a count byte, then four 2-byte values per stop area: min x, min y, max x,
		// max y.
		map_idx = gctrl_map_idx_get(app,map_no,pla_no);

		siz = map_data_read(app,2,map_idx,app.any_buff);
		// scr_stop_cnt is set from the count byte even when it is over 50, but rectangles are only
		// parsed for counts of 50 or fewer.
		app.map_stop_no = (sbyte)pla_no;
		app.scr_stop_cnt = 0;
		if( siz > 0 ) {
			app.scr_stop_cnt = app.any_buff[0];
			if( app.scr_stop_cnt <= 50 ) {
				int	offset;

				offset = 1;
				for( i = 0 ; i < app.scr_stop_cnt ; i++ ) {
					for( j = 0 ; j < 4 ; j ++ ) {
						app.scr_stop[i][j] = (Int16)bdat_get(app,app.any_buff,offset,2);
						// Converts cell units to the units of scr_now_x; the drawer divides by 60
						// to get cell indices again, so a stored 5 becomes 300.
						app.scr_stop[i][j] *= 60;
						offset += 2;
					}
				}
			}
		}
		// -1 marks that no area is selected yet; gctrl_map_stop_set and its _sub variant pick one
		// later.
		app.scr_stop_idx = -1;
	}
	//----------------------------------------------------------------------
	// スクロールストップ取得
	//----------------------------------------------------------------------
	void gctrl_map_stop_set_sub(
		GameLib	app,
		Int16	x,
		Int16	y
	)
	{
		int	i;

		// Tests like gctrl_map_stop_set but only records the index; when no rectangle holds (x,
		// y), the index stays 0 and the scroll bounds are not touched.
		app.scr_stop_idx = 0;
		for( i = 0 ; i < app.scr_stop_cnt ; i++ ) {
			// Min edges are inclusive and max edges exclusive, so a point on a shared border
			// belongs to the area whose min edge it touches.
			if( x >= app.scr_stop[i][0] &&
				x < app.scr_stop[i][2] &&
				y >= app.scr_stop[i][1] &&
				y < app.scr_stop[i][3] ) {
					app.scr_stop_idx = i;
					break;
			}
		}
	}

	//----------------------------------------------------------------------
	// スクロールストップ値設定
	//----------------------------------------------------------------------
	void gctrl_map_stop_set(
		GameLib	app,
		Int16	x,
		Int16	y
	)
	{
		int	i;

		// The first matching rectangle wins, so where areas overlap, table order decides.
		app.scr_stop_idx = 0;
		for( i = 0 ; i < app.scr_stop_cnt ; i++ ) {
			if( x >= app.scr_stop[i][0] &&
				x < app.scr_stop[i][2] &&
				y >= app.scr_stop[i][1] &&
				y < app.scr_stop[i][3] ) {
					app.scr_stop_idx = i;
					app.scr_min_x = app.scr_stop[i][0];
					app.scr_min_y = app.scr_stop[i][1];
					app.scr_max_x = app.scr_stop[i][2];
					app.scr_max_y = app.scr_stop[i][3];
					break;
			}
		}
		// The loop ran to the end without a break, so no area matched and the bounds cover the
		// whole map, map_size times 60 per axis.
		if( i >= app.scr_stop_cnt ) {
			app.scr_min_x = app.scr_min_y = 0;
			app.scr_max_x = app.map_size_x * 60;
			app.scr_max_y = app.map_size_y * 60;
		}
	}

	//----------------------------------------------------------------------
	// ワープ値読み込み
	//----------------------------------------------------------------------
	void gctrl_map_worp_get(
		GameLib	app,
		int	map_no,
		int	pla_no
	)
	{
		int	i,j;
		int	offset;
		int	siz;
		int	idx;
		int	map_idx;
		//----------------------
		map_idx = gctrl_map_idx_get(app,map_no,pla_no);

		// Block 3: a count byte, then 11 bytes per warp record, read in order; any_buff[0] is
		// taken as the count.
		siz = map_data_read(app,3,map_idx,app.any_buff);
		// Counts above 100 are kept in map_worp_cnt, but no records are parsed for them.
		app.map_worp_make_flg = 0;
		app.map_worp_cnt = 0;
		if( siz > 0 ) {
			app.map_worp_cnt = app.any_buff[0];
			if( app.map_worp_cnt <= 100 ) {
				offset = 1;
				for( i = 0 ; i < app.map_worp_cnt ; i++ ) {
					for( j = 0 ; j < 11 ; j++ ) {
						idx = worp_data_get_tbl[j];
						if( idx >= 0 ) {
							// The offset advances for skipped bytes too, so every record keeps its
							// 11-byte stride.
							app.map_worp[i][idx] = app.any_buff[offset];
						}
						offset ++;
					}
				}
			}
		}
	}

	//----------------------------------------------------------------------
	// マップ高さ値取得（４ビットで０～１４）
	//----------------------------------------------------------------------
	void gctrl_map_height_get(
		GameLib	app,
		int	map_no,
		int	pla_no
	)
	{
		int	x,y,siz,ret;
		Int16	sizx,sizy;
		int	map_idx;
		int	offset;
		int	workB;
		int	workB_flag;
		int	set_heignt;
		//------------------------
		map_idx = gctrl_map_idx_get(app,map_no,pla_no);

		siz = ret = 0;
		sizx = sizy = 0;
		// Retries the read of block 5 until it returns data or KEY_DIR_ANA_ALL attempts fail;
		// after all failures sizx and sizy stay 0 and no cells are written.
		while( siz == 0 && ret < KEY_DIR_ANA_ALL ) {
			siz = map_data_read(app,5,map_idx,app.any_buff);
			if( siz > 0 ) {
				sizx = (Int16)(app.any_buff[0] & 0xff);
				sizy = (Int16)(app.any_buff[1] & 0xff);
			}
			else {
				ret ++;
			}
		}
		workB  = 0;
		offset = 2;
		workB_flag = 0;
		for( y = 0 ; y < sizy ; y++ ) {
			for( x = 0 ; x < sizx ; x++ ) {
				// Two heights are packed per byte, high nibble first: byte 0x3A gives 3 for one
				// cell and 10 for the next. workB_flag is not reset per row, so an odd-width row
				// ends mid-byte and the next row starts on the low nibble.
				if( (workB_flag & 0x01) == 0 ) {
					workB = app.any_buff[offset++] & 0xff;
					set_heignt = (workB >> 4);
				}
				else {
					set_heignt = (workB & 0x0f);
				}
				workB_flag ++;
				// A stored 0 is read as height 14, so cells come out in the range 1 to 15.
				if( set_heignt == 0 ) {
					set_heignt = 14;
				}
				app.map_dat_height[x][y] = (sbyte)set_heignt;
			}
		}
	}
	
	//----------------------------------------------------------------------
	// マップパターンテーブル読み込み
	//----------------------------------------------------------------------
	void gctrl_map_ptn_tbl_get(
		GameLib	app,
		int	map_no,
		int	pla_no
	)
	{
		int	x,y,siz,ret;
		int	offset;
		int	map_idx;

		map_idx = gctrl_map_idx_get(app,map_no,pla_no);

		siz = ret = 0;
		// Retries block 0 like the height loader. The width comes from byte 0 and the height from
		// byte 2, and cell data starts at offset 4.
		while( siz == 0 && ret < KEY_DIR_ANA_ALL ) {
			siz = map_data_read(app,0,map_idx,app.any_buff);
			if( siz > 0 ) {
				app.map_size_x = (Int16)(app.any_buff[0] & 0xff);
				app.map_size_y = (Int16)(app.any_buff[2] & 0xff);
			}
			else {
				ret ++;
			}
		}

		// 0xFFFF挿入時は、0に戻らないので、そのままにする。
		offset = 4;
		for( y = 0 ; y < app.map_size_y ; y++ ) {
			for( x = 0 ; x < app.map_size_x ; x++ ) {
				// ２バイトデータ
				app.map_data_put[x][y]  = (app.any_buff[offset+1] & 0xff) << 8;
				app.map_data_put[x][y] |= app.any_buff[offset  ] & 0xff;
				// app.chgWlk must already be built by gctrl_map_png_set. An empty cell (0xffff) is
				// mapped through entry 599; any other raw value indexes chgWlk directly.
				if( app.map_data_put[x][y] == 0xffff ) {
					app.map_data[x][y] = app.chgWlk[599];
				}
				else {
					app.map_data[x][y] = app.chgWlk[app.map_data_put[x][y]];
				}
				offset += 2;
			}
		}
	}

	//----------------------------------------------------------------------
	// マップごとの歩行属性変化テーブルから対象を検索
	//----------------------------------------------------------------------
	private int map_file_tbl_idx_get(
			GameLib	app,
			int map_no,
			int pla_no
	)
	{
		int	i,ret;
		int	motomap;

		ret = map_no;
		// Example: map 3, pla 1 gives key 13. With no matching row, map_no itself is returned as
		// the file index.
		motomap = (map_no << 2) | pla_no;
		for( i = 0 ; map_file_chg_tbl[i][0] != -1 ; i ++ ) {
			if( motomap == map_file_chg_tbl[i][0] ) {
				ret = map_file_chg_tbl[i][1];
				break;
			}
		}
		return ret;
	}

	//----------------------------------------------------------------------
	// マップ画像とファイル設定
	//----------------------------------------------------------------------
	void gctrl_map_png_set(
		GameLib	app,
		int	map_no,
		int	pla_no
	)
	{
		int	i,j;
		Int16	k;
		Int16	l;
		Int16	m;
		int	f_size,f_no;
		Int16	wk;
		int	idx,type,file_idx;
		sbyte	[] fbuff;
		int	sys_flag_work;
		int	[] code_tbl = 
		{
			KEY_DIR_11,
				0,
				2,
				KEY_DIR_9,
				3,
				4,
				5,
				6,
				7,
				1,
				KEY_DIR_8,
				KEY_DIR_10,
				8,
				9,
				10,
				11,
				KEY_DIR_0,
				KEY_DIR_1,
				14,
				KEY_DIR_3,
				KEY_DIR_4,
				KEY_DIR_5,
				KEY_DIR_6,
				KEY_DIR_7,
				-1,
		};
		//------------------------
		GSYS.route_ctrl_init(1);
		// From here to the end, sys_flag_3gs is kept aside and zeroed, and sys_spc_col_flg is held
		// at 2; both are restored at the end of the method.
		game_q_save_wait = 3;
		app.scr_loop_flg = 0;
		if( map_no == 0 ) {
			app.scr_loop_flg = 1;	// ワールドは自動的にループ
		}

		sys_flag_work = shared_data.sys_flag_3gs;
		shared_data.sys_flag_3gs = 0;
		// (2007/02/27)ここは常に判定
		shared_data.sys_spc_col_flg = 2;

		kumo_stop = mini_map_wait = 0;

		// The remapped file index picks the row of map_atr_file_table and is also stored as
		// map_png_num.
		file_idx = map_file_tbl_idx_get(app,map_no,pla_no);

		type = 0;
		app.map_png_num = (sbyte)file_idx;
		Iimage_free(KEY_DIR_ANA_ALL);
		m = 0;

		f_no = file_cash_set(map_atr_file_table[file_idx][0]);
		fbuff = null;
		f_size = 0;
		if(f_no != -1) {
			f_size = file_cash_size_get(f_no);
			fbuff = file_cash_buff_get(f_no);
		}

		app.chgWlkCnt = 0;
		// Resets all 600 attribute slots. It also copies the cached file's bytes from offset 123
		// onward into chgWlk[0..], packed from the start; slots past the file's data stay -1.
		for( j = 0 ; j < 600 ; j++ ) {
			// ０で初期化
			app.atrWlk[j] = app.atrWlkCnt[j] = 0;
			app.chgWlk[j] = -1;
			if(f_no != -1 && j < (f_size-123)) {
				app.chgWlk[app.chgWlkCnt] = (short) (fbuff[j+123]&0xff);
				app.chgWlkCnt++;
			}
		}
		// idx is a running counter shared by all codes. In code_tbl order, each chgWlk entry equal
		// to code i or to i+KEY_DIR_22 gets the next idx, so entries with the same attribute end
		// up contiguous.
		idx = 0;
		for( j = 0 ; code_tbl[j] != -1 ; j++ ) {
			i = code_tbl[j];
			k = (short)(i+KEY_DIR_22);
			l = 0;
			m = -1;
			app.atrWlk[i] = app.atrWlkCnt[i] = 0;
			for( wk = 0 ; wk < 600 ; wk++ ) {
				if( app.chgWlk[wk] == i || app.chgWlk[wk] == k ) {
					if( i == KEY_DIR_8 ) {
						if( app.atrWlk[1] == 0 && idx > 0 ) {
							app.atrWlk[1] = (short)idx;
						}
					}
					if( m == -1 ) {
						// 最初見つけたのを検索
						m = (short)idx;
					}
					// Bit 0x8000 makes the entry negative as an Int16, so later codes cannot match
					// it again. Bit 0x4000 marks that it matched the KEY_DIR_22-shifted code and
					// stays after 0x8000 is cleared.
					if( app.chgWlk[wk] == k ) {
						app.chgWlk[wk] = (Int16)(idx | 0x8000 | 0x4000);
					}
					else {
						app.chgWlk[wk] = (Int16)(idx | 0x8000);
					}
					idx++;
					l++;
				}
			}
			// For a found code, atrWlk[i] holds the last index assigned to it (idx-1) and
			// atrWlkCnt[i] the count. KEY_DIR_11 instead stores its first index in atrWlkStiStart
			// and one past its last in atrWlk.
			if( l > 0 ) {
				switch( i ) {
				case KEY_DIR_11:
					app.atrWlkStiStart = (Int16)m;
					app.atrWlk[i] = (Int16)idx;
					break;
				case KEY_DIR_10:
					app.atrWlk[i] = (Int16)(idx-1);
					break;
				case KEY_DIR_8:
				case KEY_DIR_9:
				case 1:
					app.atrWlk[i] = (Int16)(idx-1);
					break;
				case 8:
				case 9:
				case 10:
				case 11:
					app.atrWlk[i] = (Int16)(idx-1);
					break;
				default:
					app.atrWlk[i] = (Int16)(idx-1);
					break;
				}
				app.atrWlkCnt[i] = (short)l;
			}
			else {
				// A KEY_DIR_10 that was not found still gets a value: the current idx, which is
				// where its range would have started.
				if( i == KEY_DIR_10 ) {
					// KEY_DIR_10は最初の検索個所で確定させる
					if( m != -1 ) {
						app.atrWlk[i] = (Int16)m;
					}
					else {
						// 見つけられない場合は現状の値をいれる
						app.atrWlk[i] = (Int16)idx;
					}
				}
			}
		}

		// KEY_DIR_9が無い場合は、３または７の値を入れる
		if( app.atrWlk[KEY_DIR_9] == 0 ) {
			app.atrWlk[KEY_DIR_9] = (Int16)(app.atrWlk[3]-1);
			if( app.atrWlk[KEY_DIR_9] <= 0 ) {
				app.atrWlk[KEY_DIR_9] = app.atrWlk[7];
				if( app.atrWlk[KEY_DIR_9] == 0 ) {
					app.atrWlk[KEY_DIR_9] = 599;
				}
			}
		}

		// KEY_DIR_8 が０だったら７の値を入れる。それも０だったら KEY_DIR_9を入れる
		if( app.atrWlk[KEY_DIR_8] == 0 ) {
			app.atrWlk[KEY_DIR_8] = (Int16)(app.atrWlk[7]);
			if( app.atrWlk[KEY_DIR_8] == 0 ) {
				app.atrWlk[KEY_DIR_8] = (Int16)(app.atrWlk[KEY_DIR_9]);
			}
		}

		// １が０ならKEY_DIR_8の値を入れる
		if( app.atrWlk[1] == 0 ) {
			app.atrWlk[1] = (Int16)(app.atrWlk[KEY_DIR_8]);
			if( app.atrWlk[1] == 599 ) {
				app.atrWlk[1] = (Int16)(app.atrWlk[0]);
			}
		}
		// ２が０なら１の値を入れる
		if( app.atrWlk[2] == 0 ) {
			app.atrWlk[2] = (Int16)(app.atrWlk[1]);
		}

		// Clears the 0x8000 marker on remapped entries, leaving idx plus any 0x4000 flag. Entries
		// that were never matched keep their raw code.
		for( j = 0 ; j < 600 ; j++ ) {
			if( app.chgWlk[j] != -1 && (app.chgWlk[j] & 0x8000) != 0 ) {
				app.chgWlk[j] &= 0x7fff;
			}
		}

		// KEY_DIR_0がKEY_DIR_3の値より大きい場合は、０の値を最大値にあわせておく
		if( app.atrWlk[KEY_DIR_0] > app.atrWlk[KEY_DIR_3] ) {
			wk = -1;
			for( k = KEY_DIR_0 ; k <= KEY_DIR_3 ; k++ ) {
				if( wk < app.atrWlk[(Int32)k] ) {
					 wk = app.atrWlk[(Int32)k];
				}
			}
			for( k = KEY_DIR_0 ; k <= KEY_DIR_3 ; k++ ) {
				if( app.atrWlk[(Int32)k] == 0 ) {
					 app.atrWlk[(Int32)k] = wk;
				}
			}
		}
		// ０の場合は、直前の値で埋める
		Int16 wk_ochi = (Int16)(app.atrWlk[KEY_DIR_10]+1);
		for( k = 8 ; k <= KEY_DIR_7 ; k++ ) {
			if( app.atrWlk[(Int32)k] == 0 ) {
				app.atrWlk[(Int32)k] = wk_ochi;
			}
			else {
				wk_ochi = app.atrWlk[(Int32)k];
			}
		}
		
		// Totals of the per-code counts for three groups of attribute codes, taken after the remap
		// so that they match the new indices.
		app.atrCnt_hedge_hit = (Int16)(app.atrWlkCnt[8] + app.atrWlkCnt[9] + 
									app.atrWlkCnt[10] + app.atrWlkCnt[11]);
		app.atrCnt_L_hit     = (Int16)(app.atrWlkCnt[KEY_DIR_0] + app.atrWlkCnt[KEY_DIR_1] + 
									app.atrWlkCnt[14] + app.atrWlkCnt[KEY_DIR_3]);
		app.atrCnt_blk_hit   = (Int16)(app.atrWlkCnt[KEY_DIR_4] + app.atrWlkCnt[KEY_DIR_5] + 
									app.atrWlkCnt[KEY_DIR_6] + app.atrWlkCnt[KEY_DIR_7]);
		// Loads the image from column 2 into the KEY_DIR_ANA_ALL2 slot and the image from column 1
		// into KEY_DIR_ANA_ALL. type is 0 here.
		Iimage_free(KEY_DIR_ANA_ALL2);
		image_set_png(app,map_atr_file_table[file_idx][2+type],KEY_DIR_ANA_ALL2);
		image_set_png(app,map_atr_file_table[file_idx][1+type],KEY_DIR_ANA_ALL);

		app.map_haba = 17;
		shared_data.sys_flag_3gs = sys_flag_work;
		shared_data.sys_spc_col_flg = 0;
	}

	//----------------------------------------------------------------------
	// スクロール指定に対するマップ展開
	//----------------------------------------------------------------------
	void gctrl_scroll_map(
		GameLib	app,
		int	xpos,
		int	ypos,
		int	sofsx,
		int	sofsy,
		int	ssizex,
		int	ssizey,
		int	mode
	)
	{
		int	i,j,k,l;
		int	chr_x,chr_y,mx,my;
		int	put_flag;
		int	w;
		int	work_scr;
		//------------------------
		// 2005/11/14 スクロールの値はレイヤー1の値を採用
		if( mode == 0 && app.scr_flg[KEY_DIR_1] != 0 ) {
			work_scr = app.scr_now_x;
			i = app.view_x - app.scr_now_x;
			if( i > 0 ) {
				app.scr_now_x = app.view_x;
				if( app.scr_flg[63] == 0 && app.scr_now_x > (app.scr_max_x - app.scr_put_dot_size_x) ) {
					app.scr_now_x = app.scr_max_x - app.scr_put_dot_size_x;
				}
			}
			else if( i < 0 ) {
				app.scr_now_x = app.view_x;
				if( app.scr_flg[63] == 0 && app.scr_now_x < app.scr_min_x ) {
					app.scr_now_x = app.scr_min_x;
				}
			}
	
			i = app.view_y - app.scr_now_y;
			if( i > 0 ) {
				app.scr_now_y = app.view_y;
				if( app.scr_flg[63] == 0 && app.scr_now_y > (app.scr_max_y - app.scr_put_dot_size_y) ) {
					app.scr_now_y = app.scr_max_y - app.scr_put_dot_size_y;
				}
			}
			else if( i < 0 ) {
				app.scr_now_y = app.view_y;
				if( app.scr_flg[63] == 0 && app.scr_now_y < app.scr_min_y ) {
					app.scr_now_y = app.scr_min_y;
				}
			}
		}
		else {
			work_scr = app.scr_now_x;
			l = app.scr_now_y;
			// Otherwise the position (xpos, ypos) is centered on screen, shifted by KEY_DIR_18 on
			// both axes.
			app.scr_now_x = xpos - app.scr_put_dot_size_x/2 + KEY_DIR_18;
			app.scr_now_y = ypos - app.scr_put_dot_size_y/2 + KEY_DIR_18 ;
	
			put_flag = 0;
			w = 600;
			chr_x = app.gchr_x[app.plyIdx];
			chr_y = app.gchr_y[app.plyIdx];
			// On a looping map (the world map, map 0), a player within w = 600 of an edge is moved
			// to the same offset past the opposite edge. Example: min 0, max 6000, chr_x 100 gives
			// mx 500 and a new chr_x of 4900.
			if( app.scr_loop_flg != 0 ) {
				// 真ん中でいい
				if( chr_x < (app.scr_min_x+w) ) {
					mx = (app.scr_min_x+w) - chr_x;
					chr_x = app.scr_max_x - w - mx;
					put_flag |= (1<<0);
				}
				else if( chr_x > (app.scr_max_x-w) ) {
					mx = chr_x - (app.scr_max_x-w);
					chr_x = app.scr_min_x + w + mx;
					put_flag |= (1<<2);
				}
			}
			else if( app.scr_flg[63] == 0 ) {
				if( app.scr_now_x < app.scr_min_x ) {
					app.scr_now_x = app.scr_min_x;
				}
				else if( (app.scr_now_x+app.scr_put_dot_size_x) >= app.scr_max_x ) {
					app.scr_now_x = app.scr_max_x - app.scr_put_dot_size_x;
				}
			}
			if( app.scr_loop_flg != 0 ) {
				// 真ん中でいい
				if( chr_y < (app.scr_min_y+w) ) {
					my = (app.scr_min_y+w) - chr_y;
					chr_y = app.scr_max_y - w - my;
					put_flag |= (1<<1);
				}
				else if( chr_y > (app.scr_max_y-w) ) {
					my = chr_y - (app.scr_max_y-w);
					chr_y = app.scr_min_y + w + my;
					put_flag |= (1<<3);
				}
			}
			else if( app.scr_flg[63] == 0 ) {
				if( app.scr_now_y < app.scr_min_y ) {
					app.scr_now_y = app.scr_min_y;
				}
				else if( (app.scr_now_y+app.scr_put_dot_size_y) >= app.scr_max_y ) {
					app.scr_now_y = app.scr_max_y - app.scr_put_dot_size_y;
				}
			}
			// After a wrap, map_top_obj_ofs_add gets the same delta as the player, so the top
			// objects are shifted by the jump; the player is then warped, and route_search_loop
			// receives which edges were crossed.
			if( put_flag != 0 ) {
				mx = my = 0;
				if( (put_flag & ((1<<0)|(1<<2))) != 0 ) {
					mx = chr_x - app.gchr_x[app.plyIdx];
				}
				if( (put_flag & ((1<<1)|(1<<3))) != 0 ) {
					my = chr_y - app.gchr_y[app.plyIdx];
				}
				map_top_obj_ofs_add(app,mx,my);
				gctrl_chara_worp(app,app.plyIdx,(short)chr_x,(short)chr_y,app.gchr_muki[app.plyIdx]);

				route_search_loop(app,put_flag,w);

			}
		}

		// If the scroll range is narrower than the screen, the view is centered. Example: range
		// 900, ssizex 1080 gives i = -180, halved to -90, so scr_now_x = scr_min_x - 90.
		i = app.scr_max_x - app.scr_min_x - ssizex;
		j = app.scr_max_y - app.scr_min_y - ssizey;

		// スクロールの幅がスクリーンサイズより小さい場合は位置調整
		if( i <= 0 ) {
			i /= 2;
			app.scr_now_x = app.scr_min_x + i;
		}
		if( j <= 0 ) {
			j /= 2;
			app.scr_now_y = app.scr_min_y + j;
		}

		// The wind effect for top objects is reset only when the horizontal scroll actually
		// changed.
		if( app.map_top_obj_wind_flg != 0 && work_scr != app.scr_now_x ) {
			map_top_obj_wind_set(app,app.map_top_obj_wind_flg-1);
		}

		k = l = 0;
	
		// 加算値クリヤ
		app.add_scr_x_work = app.add_scr_y_work = 0;
		// Per-frame offsets are always cleared; the running offsets are kept unless a scroll init
		// is pending or mode is nonzero.
		if( app.next_sroll_init > 0 ) {
			// 地図展開でのみクリヤ
			app.add_scr_x = app.add_scr_y = 0;
		}

		// ミニマップ移動位置
		mini_map_posi = -1;
		if( mode != 0 ) {
			// マップのみの時は強制的にクリヤ
			app.add_scr_x_work = 0;
			app.add_scr_y_work = 0;
			app.add_scr_x = 0;
			app.add_scr_y = 0;
		}
		// Forces the next gctrl_scr_map_write to redraw even without another trigger.
		app.map_rewrite_flg = 1;
	}

	//----------------------------------------------------------------------
	// 移動に連続してスクロールする場合の座標取得
	//----------------------------------------------------------------------
	void gctrl_scroll_base_pos_get(
		GameLib	app,
		int	xpos,
		int	ypos
	)
	{
		int		workwRi;
		//-----------
		workwRi = xpos - (app.scr_now_x + app.scr_put_dot_size_x/2);
		if( workwRi > app.map_cel_size/2 ) {
			app.scr_now_x += workwRi - app.map_cel_size/2;
			if( app.scr_now_x > app.scr_max_x - app.scr_put_dot_size_x ) {
				app.scr_now_x = app.scr_max_x - app.scr_put_dot_size_x;
			}
		}
		if( workwRi < -app.map_cel_size/2 ) {
			// Subtracting -cel/2 adds half a cell, so a negative offset also only moves scroll by
			// how far the target is past the dead zone.
			app.scr_now_x += workwRi - -app.map_cel_size/2;
			if( app.scr_now_x < app.scr_min_x ) {
				app.scr_now_x = app.scr_min_x;
			}
		}
		workwRi = ypos - (app.scr_now_y + app.scr_put_dot_size_y/2);
		if( workwRi > app.map_cel_size/2 ) {
			app.scr_now_y += workwRi - app.map_cel_size/2;
			if( app.scr_now_y > app.scr_max_y - app.scr_put_dot_size_y ) {
				app.scr_now_y = app.scr_max_y - app.scr_put_dot_size_y;
			}
		}
		if( workwRi < -app.map_cel_size/2 ) {
			app.scr_now_y += workwRi - -app.map_cel_size/2;
			if( app.scr_now_y < app.scr_min_y ) {
				app.scr_now_y = app.scr_min_y;
			}
		}
	}

	//----------------------------------------------------------------------
	// スクロールX軸基準座標取得
	//----------------------------------------------------------------------
	int gctrl_scroll_base_x_get(
		GameLib	app,
		int	xpos,
		int	siz
	)
	{
		int		workwRi;
		//-----------
		workwRi = xpos - (app.scr_put_dot_size_x - siz)/2;
		if( workwRi > (app.scr_max_x - app.scr_put_dot_size_x) ) {
			workwRi = app.scr_max_x - app.scr_put_dot_size_x;
		}
		else if( workwRi < (app.scr_min_x) ) {
			workwRi = app.scr_min_x;
		}
		return workwRi;
	}

	//----------------------------------------------------------------------
	// スクロールY軸基準座標取得
	//----------------------------------------------------------------------
	int gctrl_scroll_base_y_get(
		GameLib	app,
		int	ypos,
		int	siz
	)
	{
		int		workwRi;
		//-----------
		workwRi = ypos - (app.scr_put_dot_size_y - siz)/2;
		if( workwRi > (app.scr_max_y - app.scr_put_dot_size_y) ) {
			workwRi = app.scr_max_y - app.scr_put_dot_size_y;
		}
		else if( workwRi < (app.scr_min_y) ) {
			workwRi = app.scr_min_y;
		}
		return workwRi;
	}

	//----------------------------------------------------------------------
	// マップ展開管理
	//----------------------------------------------------------------------
	void gctrl_scr_map_write(
		GameLib	app,
		int	xpos,
		int	ypos,
		int put_mode
	)
	{
		int	k,l,t;
		//------------
		// ヌル状態なら何もしない
		if( app.map_size_x == 0 ) {
			return;
		}

		// Draws when called with put_mode 999, when a redraw was requested, or when bit 0 of
		// cptDrw is set; otherwise nothing is drawn this call.
		if( put_mode == 999 || app.map_rewrite_flg != 0 || (app.cptDrw & (1<<0)) != 0 ) {
			int	xwork,ywork;
			//-----------------
			// スクロール追従
			if( put_mode == 0 || put_mode == 999 ) {
				// k and l are the distance from the current draw origin to the target scroll
				// position plus the running offsets.
				k = xwork = app.scr_now_x + app.add_scr_x - app.scr_x;
				l = ywork = app.scr_now_y + app.add_scr_y - app.scr_y;
				if( k < 0 ) {
					k *= -1;
				}
				if( l < 0 ) {
					l *= -1;
				}
				// Snaps straight to the target when a scroll init is pending, when scr_x holds the
				// -9999 sentinel, or when the gap is over 300 on either axis, and uses up one
				// pending init.
				if( app.next_sroll_init != 0 || app.scr_x == -9999 || k > 300 || l > 300 ) {
					app.scr_x = app.scr_now_x + app.add_scr_x;
					app.scr_y = app.scr_now_y + app.add_scr_y;
					if( app.next_sroll_init > 0 ) {
						app.next_sroll_init --;
					}
				}
				else {
					int	span;

					// Step limit per call: 600 for camera scrolling in mode 0; otherwise 15, or 30
					// while the player moves freely and moves at top speed, or has KEY_DIR_25 set,
					// or has a finished button move.
					if( put_mode == 0 && app.scr_flg[KEY_DIR_1] != 0 ) {
						// スクロールフラグ指定（カメラワーク用の値)
						span = 600;		// 壊して、初回をずらしているので、大きな値を入れておく
					}
					else {
						span = 15;
						if( app.worpWalk == 0 && Scr_lock_chk(app) == false && app.pshChr == -1 ) {
							if( speed_max_chk(app) != 0 ||
								app.scr_flg[KEY_DIR_25] != 0 ||
								(app.gchr_flg[app.plyIdx] & SYS_KEY_BUTTON_MOVE_END) != 0 ) {
								span = 30;
							}
						}
					}
					// Gaps within the span snap to the target. Larger ones move by span minus the
					// work offset plus the work offset, so with span 15, work 0 and a gap of 100,
					// scr_x moves 15 toward the target.
					if( k + app.add_scr_x_work <= span ) {
						app.scr_x = app.scr_now_x + app.add_scr_x;
					}
					else {
						if( (k+app.add_scr_x_work) > span ) {
							k = span - app.add_scr_x_work;
						}
						if( xwork < 0 ) {
							k *= -1;
						}
						app.scr_x += k + app.add_scr_x_work;
					}
					if( l + app.add_scr_y_work <= span ) {
						app.scr_y = app.scr_now_y + app.add_scr_y;
					}
					else {
						if( (l+app.add_scr_y_work) > span ) {
							l = span - app.add_scr_y_work;
						}
						if( ywork < 0 ) {
							l *= -1;
						}
						app.scr_y += l + app.add_scr_y_work;
					}
				}
			}
			
			k = l = 0;

			// (26)描画の座標の描画位置をずらすのは拡大率に関係なくやって行かないといけないみたい
			if( put_mode == 0 || put_mode == 1 || put_mode == 2 ) {
				// During effect 7 the draw origin is offset by a six-step cycle of shake_pos_tbl,
				// and put_mode 0 first clears the whole screen to color 0.
				if( app.efe_draw_flg == 7 && app.efe_draw_time > 1 ) {
					t = ((app.efe_draw_st_time - app.efe_draw_time) % 6);
					k = shake_pos_tbl[t][0];
					l = shake_pos_tbl[t][1];
					if( put_mode == 0 ) {
						__setColor(app,0);
						shared_data.fill_tex_no = -1;
						_fillRect( -screen_ofx, -screen_ofy, screen_width, screen_height );
					}
				}
			}
			gctrl_map_write( app,app.map_rewrite_flg,xpos,ypos,app.scr_x + k,app.scr_y + l,app.scr_put_size_x,app.scr_put_size_y,put_mode);
		}
	}

	//----------------------------------------------------------------------
	// マップ展開処理
	//----------------------------------------------------------------------
	void gctrl_map_write(
		GameLib	app,
		int		mode,
		int		wx,
		int		wy,
		int		sx,
		int		sy,
		int		sizex,
		int		sizey,
		int		put_mode
	)
	{
		int		pngwork;
		int		xwork,ywork,xwork2;
		int		xsiz2,ysiz2;
		int		x,y,t,s;
		int		posix,posiy;
		int		posiy2;
		int		cutxpos,cutypos;
		int		cutx,cuty;
		int		cel;
		int		ani_sw_flag;
		int		top_mask_num = 9999;

		int		llsx = sizex;		// ロールオーバー対応(x座標)
		int		llsy = sizey;		// ロールオーバー対応(y座標)
		int		over_ptn = 0xffff;
		// マップが展開されていない場合は、何もしません
		if( app.map_size_x == 0 ) {
			return;
		}

		// Converts the screen origin to end coordinates: sizex/sizey become the right/bottom edges
		// of the area to draw.
		wx -= (int)screen_ofx;
		wy -= (int)screen_ofy;
		x = sizex = wx + 60*sizex;
		y = sizey = wy + 60*sizey;
		xwork = cutxpos = 60;
		// cutxpos is the offset inside the first cell column. Example: sx 130 gives cutxpos 10 and
		// a first column 50 wide. sx -25 gives cutxpos 35.
		if( sx < 0 ) {
			cutxpos = 60 - ((-sx) % 60);
			cutxpos %= 60;
		}
		else {
			cutxpos	= (int)sx % 60;
		}
		if( cutxpos != 0 ) {
			// 切り出し位置も壊さないように
			xwork = 60 - cutxpos;
		}

		ywork = cutypos = 60;
		if( sy < 0 ) {
			cutypos = 60 - ((-sy) % 60);
			cutypos %= 60;
		}
		else {
			cutypos	= (int)sy % 60;
		}
		if( cutypos != 0 ) {
			ywork = 60 - cutypos;
		}
		xwork2 = ywork;

		// 座標のズレなどで値がずれていたら直す
		if( sx < 0 ) {
			sx = ((int)sx-59)/60;
		}
		else {
			sx = (int)sx / 60;
		}
		if( sy < 0 ) {
			sy = ((int)sy-59)/60;
		}
		else {
			sy = (int)sy / 60;
		}

		pngwork = wy;
		posiy2 = cutypos;

		// Scroll bounds in cells; cells outside them are drawn as the over pattern or skipped.
		int minx = app.scr_min_x/60;
		int maxx = app.scr_max_x/60;
		int miny = app.scr_min_y/60;
		int maxy = app.scr_max_y/60;

		__setColor(app,0);
		if( put_mode == 999 ) {
			sizex /= app.mini_map_zoom;
			sizey /= app.mini_map_zoom;
		}

		// The 3G fast flag is saved here and put back at the end. The minimap keeps its setting;
		// normal drawing forces it off and picks the animation table for this map image.
		ani_sw_flag = shared_data.sys_flag_3gs;
		if( put_mode == 999 ) {
			// ミニマップ描画で３Ｇ早回しONの場合はマップのみ早回しでいい
			if( ani_sw_flag != 0 ) {
				shared_data.sys_flag_3gs = 1;
			}
			else {
				shared_data.sys_flag_3gs = 0;
			}
		}
		else {
			// ミニマップ描画じゃなければ３Ｇ早回しはしない
			shared_data.sys_flag_3gs = 0;
			t = gctrl_map_png_idx_get(app);
			if( t >= 0 && t < map_ani_ofs_tbl.Length && map_ani_ofs_tbl[t][put_mode][0][0] != -1 ) {
				// このマップが監視対象
				top_mask_num = t;
			}
		}
		// When zoom is active, the drawn area is widened by half the cell count on each side.
		// Example: 15 cells gives 8 extra columns left and right.
		if( layer_zoom[1] != 1.0f || zoom_normal_flg != 0 ) {
			// スクリーンなら拡大しててもOK
			// 指定横セルサイズ
			xsiz2 = (llsx+1)/2;
			// ユニット座標系には影響させない
			wx -= xsiz2 * 60;
			sx -= xsiz2;
			sizex += xsiz2*60;

			// 指定縦セルサイズ
			ysiz2 = (llsy+1)/2;
			// ユニット座標系には影響させない
			wy -= ysiz2 * 60;
			sy -= ysiz2;
			sizey += ysiz2*60;

			pngwork = (int)wy;
		}
		// Picks the pattern for out-of-bounds cells in mode 0 by looking up the player's stop-area
		// result in the pair row selected by scr_hensu[299]; with no match it stays 0xffff.
		if( put_mode == 0 ) {
			// 踏んだら消えるマップならば
			t = map_stop_area_chk(app,(int)app.gchr_x[app.plyIdx],(int)app.gchr_y[app.plyIdx]);
			s = 0;
			for( ; s < (int)map_over_ptn_tbl[(int)app.scr_hensu[299]].Length; s += 2 ) {
				if( map_over_ptn_tbl[(int)app.scr_hensu[299]][s] == t) {
					over_ptn = map_over_ptn_tbl[(int)app.scr_hensu[299]][s+1];
					break;
				}
			}
		}
		set_tex_pofs(0.5f);
		cutx = sx;
		// Walks column by column and, inside each, row by row. The first column and row are cut by
		// cutxpos/cutypos, the middle ones are 60 wide, and the last is clipped to the right or
		// bottom edge.
		for( posix = (int)wx ; posix < sizex ; )
		{
			// 一区画分
			cuty = sy;
			cutypos = posiy2;
			ywork = xwork2;
			for( posiy = (int)pngwork ; posiy < sizey ; )
			{
				if( cuty < miny || cuty >= maxy || cutx < minx || cutx >= maxx ) {
					if( put_mode == 1 || put_mode == 2 ) {
						cel = -1;
					}
					else {
						cel = over_ptn;
					}
				}
				else if( put_mode == 1 || put_mode == 2 ) {
					cel = app.map_ex_data[cutx][cuty];
					if( cel != -1 ) {
						cel &= 255;
					}
				}
				else {
					cel = app.map_data_put[cutx][cuty]&0xffff;
				}
				// 何も描画しない場合のパタン指定 (2007/05/16 種類によって表示しない画像を切り替える）
				if( cel == 0xffff ) {
					cel = map_null_parts_idx_tbl[app.null_parts_map_num] & 0xff;
				}
				if( cel == 0xffff ) {
					if( put_mode == 0 )	{
						drawImageMap(app,-1,posix,posiy,cutxpos,cutypos,xwork,ywork);
					}
					else if( put_mode == 999 )	{
						drawImageMapSml(app,-1,posix,posiy,cutxpos,cutypos,xwork,ywork);
					}
				}
				else {
					// アニメーション
					if( put_mode != 999 && top_mask_num != 9999 ) {
						// Each animation row is [pattern, speed, frames...]. Frame s = sysTim /
						// speed % (length-1); s 0 keeps the base cell. Example: row {5,4,7,8} at
						// sysTim 20 gives 5 % 3 = 2, so row[3] = 8 is drawn.
						for( t = 0 ; t < map_ani_ofs_tbl[top_mask_num][put_mode].Length ; t ++ ) {
							var cel_cnt = map_ani_ofs_tbl[top_mask_num][put_mode][t].Length-2+1;
							var ptn_no = map_ani_ofs_tbl[top_mask_num][put_mode][t][0];
							var cel_sp = map_ani_ofs_tbl[top_mask_num][put_mode][t][1];

							if( ptn_no == cel ) {
								s = (int)app.sysTim / cel_sp % cel_cnt;
								if( s != 0 ) {
									cel = map_ani_ofs_tbl[top_mask_num][put_mode][t][2+s-1];
									break;
								}
							}
						}
					}
					if( put_mode == 0 )	{
						drawImageMap(app,cel,posix,posiy,cutxpos,cutypos,xwork,ywork);
					}
					else if( put_mode == 999 )	{
						drawImageMapSml(app,cel,posix,posiy,cutxpos,cutypos,xwork,ywork);
					}
					else {
						// scr_min_x,scr_min_y,scr_max_x,scr_max_yで書いてた考え方でいくとこうかなと思う
						if( cutx >= 0 && cuty >= 0 && cel != -1 ) {
							if( put_mode == 1 ) {
								if( cel >= map_kabuse_start_tbl[app.null_parts_map_num] * 17 ) {
									// 塔の部分と下地が２転換になっているので、下地表示を２にして塔＋下地を描画
									drawImageMapUP(app,cel,posix,posiy,cutxpos,cutypos,xwork,ywork);
								}
							}
							else if( put_mode == 2 ) {
								if( cel < map_kabuse_start_tbl[app.null_parts_map_num] * 17 ) {
									drawImageMapUP(app,cel,posix,posiy,cutxpos,cutypos,xwork,ywork);
								}
							}
						}
					}
				}
				// The first row's cut offset applies only once. For the minimap, steps are divided
				// by mini_map_zoom, and overshoot is converted back to source units before it is
				// trimmed.
				cutypos = 0;
				if( put_mode == 999 ) {
					posiy += ywork / app.mini_map_zoom;
					ywork = 60;
					if( (posiy+60/app.mini_map_zoom) > sizey ) {
						t = (posiy+60/app.mini_map_zoom) - sizey;
						t *= app.mini_map_zoom;
						ywork -= t;
					}
				}
				else {
					posiy += ywork;
					ywork = 60;
					if( (posiy+60) > sizey ) {
						t = (posiy+60) - sizey;
						ywork -= t;
					}
				}
				cuty++;
			}

			// The next column starts uncut; the row cut offset and height are reset from
			// posiy2/xwork2 at the top of the loop.
			cutxpos = 0;
			if( put_mode == 999 ) {
				posix += xwork / app.mini_map_zoom;
				xwork = 60;
				if( (posix+60/app.mini_map_zoom) > sizex ) {
					t = (posix+60/app.mini_map_zoom) - sizex;
					t *= app.mini_map_zoom;
					xwork -= t;
				}
			}
			else {
				posix += xwork;
				xwork = 60;
				if( (posix+60) > sizex ) {
					t = (posix+60) - sizex;
					xwork -= t;
				}
			}
			cutx++;
		}

		set_tex_pofs(0f);

		// 指定座標は合成済み
		if( put_mode == 0 ) {
			SprReqSort(0,shared_data.spr_req_cnt);
			SprReqTrans(0,shared_data.spr_req_cnt,0);
		}

		shared_data.sys_flag_3gs = ani_sw_flag;
	}

}
