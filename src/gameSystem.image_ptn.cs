/*
 * Draws one or two scrolling map views with their characters, loads and frees images in shared
 * slots, draws patterns and numbers, and packs counters and bit flags into short and byte arrays.
 * v2_scr_push copies a view's saved scroll state into the app's active scr_* fields and v2_scr_pop
 * writes them back. v2_ctrl_draw brackets each view's drawing with gctrl_v2_scr_push and
 * gctrl_v2_scr_pop. A pattern number indexes app.all_ptn, which holds four entries per pattern,
 * and app.all_idx, which gives its image slot. img_type_tbl then picks a sprite draw (1), a
 * drawTex3D_img draw (2) or, for 0 after deletion, nothing in most drawers. Game time is kept as
 * four 16-bit words in app.scr_hensu and extended by wall-clock milliseconds.
 */
using System;

public partial class gameSystem
{
	/// <summary>
	/// Indexed by col, the pattern index of the digit 0 glyph; the number drawers add the digit
	/// value to it and use offset 11 for the minus sign, so digit glyphs must be consecutive
	/// patterns.
	/// </summary>
	private int[] ptn_top_tbl;
	/// <summary>
	/// Per img_no, column 0 is the scale given to each glyph and column 1 is how far psX moves left
	/// after each digit when no explicit width is given.
	/// </summary>
	private int[,] num_size_tbl;

	private void v2_ctrl_draw( GameLib app ) {
		int i;

		// Views are drawn from the highest index down to 0; scr_hensu[290] holds the highest view
		// index (0 for one view, 1 for two) and scr_hensu[291+i] the character index for view i,
		// whose position gctrl_scroll_map is given.
		for( i=app.scr_hensu[290] ; i>=0 ; i-- ) {
			app.v2_scr_idx = i;
			app.v2_scr_chr = app.scr_hensu[291+i];
			gctrl_v2_scr_push( app, i );

			//スクロール

			int sav_size;

			{
				// When a narrow-map stop is active, the horizontal put sizes are shrunk to
				// map_stop_err_sizex for this view and restored from sav_size at the end of the
				// loop body; without the restore the smaller width would carry into the next view
				// and frame.
				sav_size = app.map_put_size_x;
				if( app.map_stop_err_flg != 0 ) {
					app.map_put_size_x = app.map_stop_err_sizex;
					app.scr_put_size_x = app.map_stop_err_sizex;
					app.scr_put_dot_size_x = app.map_stop_err_sizex * app.map_cel_size;
				}
			}

			int ox, oy;

			ox = app.scr_x;

			// Only when a map rewrite is pending: with scr_tobi_flg 0 the map is scrolled toward
			// the followed character, and with 2 the flag is just cleared so a later rewrite
			// scrolls again.
			if( app.map_rewrite_flg != 0 ) {
				if( app.scr_tobi_flg == 0 ) {
					gctrl_scroll_map( app, app.gchr_x[app.v2_scr_chr], app.gchr_y[app.v2_scr_chr], 0, 0, screen_width, screen_height, 0 );
				}
				else if( app.scr_tobi_flg == 2 ) {
					app.scr_tobi_flg = 0;
				}
			}

			// The map is written in two passes, last argument 0 and then 1, with char_disp between
			// them, so whatever the second pass draws lands over the characters and
			// fukidasi_draw's output over both.
			gctrl_scr_map_write( app, app.v2_scr_ofs_x[i], app.v2_scr_ofs_y[i], 0 );

			char_disp( app );

			gctrl_scr_map_write( app, app.v2_scr_ofs_x[i], app.v2_scr_ofs_y[i], 1 );

			fukidasi_draw( app );

			// 表示停止処理

			if( app.scr_hensu[299] > 0 && app.scr_stop_cnt > 0 ) {
				__setColor( app, 0 );
				int sh_x, sh_y;
				if( app.scr_x + app.scr_put_dot_size_x >= app.scr_max_x ) {
					// Both edges start from the view origin minus the sub-cell scroll remainder
					// plus the write and centring offsets; e.g. scr_x 100 with 48-pixel cells
					// leaves a remainder of 4, moving the edge 4 pixels left.
					sh_x = app.scr_ofs_x - app.scr_x % app.map_cel_size + app.map_write_ofx + app.map_stop_err_ofx + app.scr_put_dot_size_x;
					sh_y = app.scr_ofs_y - app.scr_y % app.map_cel_size + app.map_write_ofy;
					_fillRect( sh_x, sh_y, 960 - sh_x, 640 );
				}
				if( app.scr_x <= app.scr_min_x ) {
					sh_x = app.scr_ofs_x - app.scr_x % app.map_cel_size + app.map_write_ofx + app.map_stop_err_ofx;
					sh_y = app.scr_ofs_y - app.scr_y % app.map_cel_size + app.map_write_ofy;
					if( sh_x > 0 ) {
						_fillRect( 0, sh_y, sh_x, 240 );
					}
				}
			}

			if( app.map_stop_err_flg == 1 ) {
				__setColor( app, 0 );
			}
			else if( app.map_stop_err_flg == 2 ) {
				__setColor( app, 0 );
			}

			if( app.map_stop_err_flg != 0 ) {
				app.map_put_size_x = (short)sav_size;
				app.scr_put_size_x = sav_size;
				app.scr_put_dot_size_x = sav_size * app.map_cel_size;
			}

			gctrl_v2_scr_pop( app, i );
		}

		// センターライン描画
		if( app.scr_hensu[290] != 0 ) {
			// With two views, a 2-pixel white bar is drawn centred on the left edge of view 1 and
			// as tall as view 1.
			__setColor( app, 0xffffff );
			_fillRect( app.v2_scr_ofs_x[1] - 1, app.v2_scr_ofs_y[1], 2, app.v2_scr_put_dot_size_y[1] );
		}
	}

	//-----------------------------------------------
	// 二画面用表示カウンタセット
	//-----------------------------------------------
	private void v2_scr_cnt_set( GameLib app, int cnt )
	{
		// Only the lowest bit of cnt is kept, so the stored highest view index is 0 or 1; e.g. cnt
		// 1 gives two views, while cnt 2 gives 0 and therefore one view.
		app.scr_hensu[290] = (short)( cnt & 1 );
	}
	//-----------------------------------------------
	// スクロールタイプ毎のステータス後入
	//-----------------------------------------------
	private void v2_scr_push( GameLib app, int idx )
	{
		// Loads view idx's saved position, limits, put sizes, offsets and mini-map state into the
		// active scr_* and mini_scr_* fields; v2_scr_pop copies the same fields back.
		app.scr_x = app.v2_scr_x[idx];
		app.scr_y = app.v2_scr_y[idx];
		app.scr_min_x = app.v2_scr_min_x[idx];
		app.scr_min_y = app.v2_scr_min_y[idx];
		app.scr_max_x = app.v2_scr_max_x[idx];
		app.scr_max_y = app.v2_scr_max_y[idx];
		app.scr_put_size_x = app.v2_scr_put_size_x[idx];
		app.scr_put_size_y = app.v2_scr_put_size_y[idx];
		app.scr_put_dot_size_x = app.v2_scr_put_dot_size_x[idx];
		app.scr_put_dot_size_y = app.v2_scr_put_dot_size_y[idx];
		app.scr_ofs_x = app.v2_scr_ofs_x[idx];
		app.scr_ofs_y = app.v2_scr_ofs_y[idx];
		app.mini_scr_x = app.v2_mini_scr_x[idx];
		app.mini_scr_y = app.v2_mini_scr_y[idx];
		app.mini_scr_put_size_x = app.v2_mini_scr_put_size_x[idx];
		app.mini_scr_put_size_y = app.v2_mini_scr_put_size_y[idx];
		app.mini_scr_put_dot_size_x = app.v2_mini_scr_put_dot_size_x[idx];
		app.mini_scr_put_dot_size_y = app.v2_mini_scr_put_dot_size_y[idx];
	}

	//-----------------------------------------------
	// スクロールタイプ毎のステータス後出
	//-----------------------------------------------
	private void v2_scr_pop( GameLib app, int idx )
	{
		// Saves the active state into slot idx so scrolling done while the view was active
		// persists to the next frame; it must pair with a push of the same idx, or another view's
		// slot is overwritten.
		app.v2_scr_x[idx] = app.scr_x;
		app.v2_scr_y[idx] = app.scr_y;
		app.v2_scr_min_x[idx] = app.scr_min_x;
		app.v2_scr_min_y[idx] = app.scr_min_y;
		app.v2_scr_max_x[idx] = app.scr_max_x;
		app.v2_scr_max_y[idx] = app.scr_max_y;
		app.v2_scr_put_size_x[idx] = app.scr_put_size_x;
		app.v2_scr_put_size_y[idx] = app.scr_put_size_y;
		app.v2_scr_put_dot_size_x[idx] = app.scr_put_dot_size_x;
		app.v2_scr_put_dot_size_y[idx] = app.scr_put_dot_size_y;
		app.v2_scr_ofs_x[idx] = app.scr_ofs_x;
		app.v2_scr_ofs_y[idx] = app.scr_ofs_y;
		app.v2_mini_scr_x[idx] = app.mini_scr_x;
		app.v2_mini_scr_y[idx] = app.mini_scr_y;
		app.v2_mini_scr_put_size_x[idx] = app.mini_scr_put_size_x;
		app.v2_mini_scr_put_size_y[idx] = app.mini_scr_put_size_y;
		app.v2_mini_scr_put_dot_size_x[idx] = app.mini_scr_put_dot_size_x;
		app.v2_mini_scr_put_dot_size_y[idx] = app.mini_scr_put_dot_size_y;
	}
	//-----------------------------------------------
	// スクロールタイプ毎の停止位置の設定
	//-----------------------------------------------
	private void v2_scr_stop_set( GameLib app, int idx, int min_x, int min_y, int max_x, int max_y )
	{
		// The stop flag and centring offset are reset on each call, so only the latest call's
		// bounds decide narrow-map handling; all four bounds 0 means no limits and leaves the flag
		// at 0.
		app.map_stop_err_flg = 0;
		app.map_stop_err_ofx = 0;

		if( min_x != 0 || max_x != 0 || min_y != 0 || max_y != 0 ) {
			// When the allowed width is narrower than the visible map width, the map is centred:
			// 10 cells of 48 pixels show 480, so a range 0..300 gives an offset of (480-300)/2 =
			// 90. The reduced width is screen_width/60 rounded up, e.g. 961 gives 17. Flag 1
			// replaces 2 when min_x is not 0.
			if( max_x - min_x < app.map_put_size_x * app.map_cel_size ) {
				app.map_stop_err_flg = 2;	//左右固定
				app.map_stop_err_sizex = (short)( ( screen_width + 59 ) / 60 );
				app.map_stop_err_ofx = (short)( ( app.map_put_size_x * app.map_cel_size - ( max_x - min_x ) ) / 2 );
				if( min_x != 0 ) {
					app.map_stop_err_flg = 1;	//左右固定(右側用)
				}
			}

		}
		app.v2_scr_min_x[idx] = min_x;
		app.v2_scr_min_y[idx] = min_y;
		app.v2_scr_max_x[idx] = max_x;
		app.v2_scr_max_y[idx] = max_y;
	}
	//-----------------------------------------------
	// スクロールタイプ毎のデータ設定
	//-----------------------------------------------
	private void v2_scr_data_set( GameLib app, int idx, int chr,
			int ofs_x, int ofs_y,
			int put_x, int put_y )
	{
		// Assigns character chr to view idx and starts the view at its position; dot sizes are
		// cell counts times map_cel_size, e.g. 10 cells of 48 give 480. The mini-map starts at the
		// same position with the app-wide mini-map size.
		app.scr_hensu[291 + idx] = (short)chr;
		app.v2_scr_x[idx] = app.gchr_x[chr];
		app.v2_scr_y[idx] = app.gchr_y[chr];
		app.v2_scr_put_size_x[idx] = put_x;
		app.v2_scr_put_size_y[idx] = put_y;
		app.v2_scr_put_dot_size_x[idx] = put_x * app.map_cel_size;
		app.v2_scr_put_dot_size_y[idx] = put_y * app.map_cel_size;
		app.v2_scr_ofs_x[idx] = ofs_x;
		app.v2_scr_ofs_y[idx] = ofs_y;

		app.v2_mini_scr_x[idx] = app.v2_scr_x[idx];
		app.v2_mini_scr_y[idx] = app.v2_scr_y[idx];
		app.v2_mini_scr_put_size_x[idx] = app.mini_map_put_size_x;
		app.v2_mini_scr_put_size_y[idx] = app.mini_map_put_size_y;
		app.v2_mini_scr_put_dot_size_x[idx] = app.mini_map_put_size_x * app.map_cel_size;
		app.v2_mini_scr_put_dot_size_y[idx] = app.mini_map_put_size_y * app.map_cel_size;
	}

	//-----------------------------------------------
	// スクロールタイプ毎の表示判定
	//-----------------------------------------------
	private int v2_chr_view_idx_area_get( GameLib app, int chr )
	{
		int i;
		int ox, oy;
		int wx, wy;
		int sx, sy;

		// Returns the first view whose rectangle, widened by one cell on the left and top,
		// overlaps the character's box, else -1; if both views overlap, 0 wins. E.g. a view at x
		// 200 with 48-pixel cells accepts a character whose right edge is past 152.
		ox = app.gchr_x[chr];
		oy = app.gchr_y[chr];
		sx = app.gchr_atr_size_x[chr];
		sy = app.gchr_atr_size_y[chr];

		for( i=0 ; i <= app.scr_hensu[290] ; i++ ) {
			wx = app.v2_scr_x[i];
			wy = app.v2_scr_y[i];
			if(	ox + sx > wx - app.map_cel_size &&
					ox < wx + app.v2_scr_put_dot_size_x[i] &&
					oy + sy > wy - app.map_cel_size &&
					oy < wy + app.v2_scr_put_dot_size_y[i] ) {
				return i;
			}
		}
		return -1;
	}

	//-----------------------------------------------
	// キャラ表示をスクロ−ルデータのＮｏ位置に変更
	//-----------------------------------------------
	private void char_view_change( GameLib app, int num )
	{
		gctrl_char_view_change( app, num );
	}

	//-----------------------------------------------
	// 指定したキャラが見えているかのチェック
	//-----------------------------------------------
	private int v2_chr_view_chk( GameLib app, int chr )
	{
		// Answers by followed character, not position: 0 if view 0 follows chr, 1 if view 1 does
		// while two views are active, else -1.
		if( app.scr_hensu[291] == chr ) {
			return 0;
		}
		if( app.scr_hensu[290] == 1 ) {
			if( app.scr_hensu[292] == chr ) {
				return 1;
			}
		}
		return -1;
	}

	//-----------------------------------------------
	// 指定ファイル名の共有部画像から画像を連続で登録
	//-----------------------------------------------
	private void image_ptn_set(GameLib app, int name, int imgIdx, short[] ptnTbl, int ptnIdx, int num, int pal ) {
		// Forwards with fixed trailing arguments -1 and 0; unlike the name-based loaders it does
		// not set img_type_tbl.
		java_image_ptn_set_sub(app, name, imgIdx, ptnTbl, ptnIdx, num, pal, -1, 0);
	}

	private void image_ptn_set_name(GameLib app, string name, int imgIdx, short[] ptnTbl, int ptnIdx, int num, int pal ) {
		// The file name is name plus num padded to three digits, e.g. "bg" and 7 give "bg_007";
		// cut_cen_data_flg chooses 1 or 0 as the loader's last argument, and the slot is marked
		// type 1 unconditionally.
		String fn = string.Format("{0}_{1:D3}", name, num);

		if(app.cut_cen_data_flg) {
			java_image_ptn_set_file( app, fn, imgIdx, ptnTbl, ptnIdx, pal, 1);
		}else {
			java_image_ptn_set_file( app, fn, imgIdx, ptnTbl, ptnIdx, pal, 0);
		}

		app.img_type_tbl[imgIdx] = 1 ;
	}

	private void image_ptn_set_name_pngE(GameLib app, string name, int imgIdx, short[] ptnTbl, int ptnIdx, int num, int pal ) {
		string fn;

		// When japan is false the base name gets an "e" prefix before the usual naming, e.g.
		// "title" with num 3 becomes "etitle_003".
		if(japan) {
			fn=name;
		}else
		{
			fn = "e"+name;
		}

		image_ptn_set_name_png(app,fn,imgIdx,ptnTbl,ptnIdx,num,pal);
	}

	private void image_ptn_set_name_png(GameLib app, string name, int imgIdx, short[] ptnTbl, int ptnIdx, int num, int pal ) {
		// Same naming and type marking as image_ptn_set_name, through the PNG loader.
		String fn = String.Format("{0}_{1:D3}", name, num);

		if(app.cut_cen_data_flg) {
			java_image_ptn_set_file_png( app, fn, imgIdx, ptnTbl, ptnIdx, pal, 1);
		}else {
			java_image_ptn_set_file_png( app, fn, imgIdx, ptnTbl, ptnIdx, pal, 0);
		}

		app.img_type_tbl[imgIdx] = 1 ;
	}

	private int image_set(GameLib app, sbyte[] buf, int imgIdx, int size ) {
		int ret;
		// A result of -1 leaves the slot's type untouched; any other result marks it type 1, and
		// the raw result is returned either way.
		ret = (int)java_image_set( buf, imgIdx, size );
		if(ret != -1) {
			app.img_type_tbl[imgIdx] = 1 ;
		}
		return ret;
	}
	private int image_set_png(GameLib app, String name, int imgIdx ) {
		// Loads name as given with no pattern table; success is read back from
		// shared_data.all_img, where -1 means an empty slot, and that handle or -1 is returned.
		java_image_ptn_set_file_png( app, name, imgIdx, null, 0, 0, 1 );
		if(shared_data.all_img[imgIdx] != -1) {
			app.img_type_tbl[imgIdx] = 1 ;
		}
		return shared_data.all_img[imgIdx];
	}

	private void image_delete(GameLib app, int imgIdx ) {
		// Type 0 makes draw_ptn_sub, draw_ptn_img and draw_ptn_img_scale draw nothing from this
		// slot until it is loaded again.
		Iimage_free( imgIdx );
		app.img_type_tbl[imgIdx] = 0;
	}
	private int get_image_size(GameLib app, int imgIdx , int get_size_flg)
	{
		int ret=0;
		// get_size_flg 0 asks for the width; any other value asks for the height.
		if(get_size_flg == 0) {
			 ret = Iget_image_width( shared_data.all_img[imgIdx] );
		}else {
			 ret = Iget_image_height( shared_data.all_img[imgIdx] );
		}
		return ret;
	}

	private int chk_use_image(GameLib app, int imgIdx )
	{
		int ret = 0;
		// 1 when the slot holds a handle, 0 when it is -1.
		if(shared_data.all_img[imgIdx] != -1) {
			ret = 1;
		}
		return ret;
	}



	private int tex_image_set(GameLib app, sbyte[] buff, int texIdx, int size ) {
		return 0;
	}

	private void draw_ptn_sub_old(GameLib app, int ptn, int x, int y, int img, int zoom ) {
		if ( shared_data.all_img[img] != -1) {
			// all_ptn holds source x, source y, width and height per pattern, so pattern 3 starts
			// at index 12; the same zoom is used on both axes.
			int idx = ptn * 4;

			int sx, sy, sw, sh;
			sx = app.all_ptn[idx + 0];
			sy = app.all_ptn[idx + 1];
			sw = app.all_ptn[idx + 2];
			sh = app.all_ptn[idx + 3];

			SprReq( shared_data.all_img[img],   x,  y, sx, sy, sw, sh,0,0,zoom, zoom, 0 ,-1, 0x00 );
		}
	}

	private void draw_ptn(GameLib app, int ptn, int x, int y ) {
		draw_ptn_sub(app, ptn, x ,y, 100, 100, 0);
	}

	private void draw_ptn_sub(GameLib app, int ptn, int x, int y, int scalex, int scaley, int alpha_flg) {
		// The slot comes from all_idx[ptn]; type 1 goes through SprReqSub, type 2 through
		// drawTex3D_img, and other types draw nothing.
		if( app.img_type_tbl[app.all_idx[ptn]] == 1) {
			int idx = ptn * 4;

			int sw=0;

			int A_flg=0;
			int A_rgb=100;

			// trans_mode 1 to 3 rotate by 90, 180 and 270, 4 only flips, 5 to 7 set the flip and
			// fall through to the 90, 180 and 270 cases, and any other mode draws unrotated.
			switch( app.trans_mode ) {
			default:
			case 0: sw = 0x00; break;
			case 5: shared_data.sprite_hanten_flg =1 ; goto case 1;
	        		case 1:             sw = 90;     break;
	        case 6: shared_data.sprite_hanten_flg =1 ; goto case 2;
	        		case 2:            sw = 180;    break;
	        case 7: shared_data.sprite_hanten_flg =1 ; goto case 3;
	        		case 3:            sw = 270;    break;
	        case 4: shared_data.sprite_hanten_flg =1 ; break;
			}

			// alpha_flg 2 and 4 select additive and subtractive blending, 1 uses the
			// KEY_DIR_ANA_ALL alpha, 5 uses app.draw_req_alpha, and any other value draws at 100
			// with no blend flag.
			if( alpha_flg == 2 ) {
				A_flg = 0x1000;		// 加算
			} else if( alpha_flg == 1 ) {
				A_rgb = KEY_DIR_ANA_ALL;		// 半透明
			} else if( alpha_flg == 4 ) {
				A_flg = 0x2000;		// 減算
			} else if( alpha_flg == 5 ) {
				A_rgb = app.draw_req_alpha;		// 任意
			}

			SprReqSub(shared_data.all_img[app.all_idx[ptn]],x,y,app.all_ptn[idx+0],app.all_ptn[idx+1],app.all_ptn[idx+2],app.all_ptn[idx+3],0,0,scalex,scaley,sw,-1,A_flg,A_rgb,100);

			// The flip flag lives in shared_data and is cleared after each request, so a flip set
			// for this pattern is not left on for later draws.
			shared_data.sprite_hanten_flg = 0;

		}else if( app.img_type_tbl[app.all_idx[ptn]] == 2) {
			drawTex3D_img( app,  app.all_idx[ptn],ptn,x,y,0,alpha_flg,100);
		}

	}

	private void draw_ptn_clip(GameLib app, int ptn, int x, int y, int cx, int cy, int cwh, int cht ) {
		int idx = ptn * 4;

		// Clips the requested rectangle to the pattern drawn at x,y, using only the low 16 bits of
		// stored width and height. E.g. x 100, width 50, cx 80, cwh 100: the left step gives cx
		// 100, cwh 80, then the right step trims 30 to leave cwh 50.
		if( cx < x ) {
			cwh -= ( x - cx ) ;
			cx   = x ;
		}
		if( cy < y ) {
			cht -= ( y - cy ) ;
			cy = y ;
		}
		if( cx + cwh > x + ( app.all_ptn[idx+2] & 0xffff ) ) {
			cwh -= ( cx + cwh ) - ( x + ( app.all_ptn[idx+2] & 0xffff ) ) ;
		}
		if( cy + cht > y + ( app.all_ptn[idx+3] & 0xffff ) ) {
			cht -= ( cy + cht ) - ( y + ( app.all_ptn[idx+3] & 0xffff ) ) ;
		}

		if( app.img_type_tbl[app.all_idx[ptn]] == 2) {
			drawTex3D_img_sub(app, app.all_idx[ptn], ptn,x,y,0,0,100,
					cx,cy,cwh,cht);
		}else {
			IdrawImageNumCut( app.all_idx[ptn], cx, cy,
					app.all_ptn[idx+0],app.all_ptn[idx+1],cwh, cht);
		}
	}

	private void draw_ptn_center(GameLib app, int ptn, int x, int y, int scalex, int scaley, int alpha, int rgb_alpha ) {
		int idx = ptn * 4;

		// Moves x left by half the scaled width to centre horizontally; y is unchanged. E.g. width
		// 64 at scale 150 is 96, so x moves 48 left.
		x -= ( ( app.all_ptn[idx+2] & 0xffff ) * scalex / 100 ) / 2;

		draw_ptn_sub2(app,ptn,x,y,scalex,scaley,0,alpha,rgb_alpha,0,0,0,0,0,0);
	}


	private void draw_ptn_trans(GameLib app, int ptn, int x, int y, int flg, int alpha ) {
		if( app.img_type_tbl[app.all_idx[ptn]] == 1 ) {
			int idx = ptn * 4;
			IdrawImageNumCut(app.all_idx[ptn], x, y,app.all_ptn[idx+0],app.all_ptn[idx+1],app.all_ptn[idx+2],app.all_ptn[idx+3]);

		}else if( app.img_type_tbl[app.all_idx[ptn]] == 2 ) {
			// For type 2 images each single-bit flg maps to a trans_mode, 1 to 1 up to 64 to 7,
			// and any other value to 0; trans_mode is reset to 0 after the draw so it does not
			// carry into other calls.
			switch( flg ) {
				case 1 :
					app.trans_mode =  1 ;
					break ;
				case 2 :
					app.trans_mode =  2 ;
					break ;
				case 4 :
					app.trans_mode =  3 ;
					break ;
				case 8 :
					app.trans_mode =  4 ;
					break ;
				case 16:
					app.trans_mode =  5 ;
					break ;
				case 32:
					app.trans_mode =  6 ;
					break ;
				case 64:
					app.trans_mode =  7 ;
					break ;
				default :
					app.trans_mode =  0 ;
					break ;
			}
			drawTex3D_img(app,app.all_idx[ptn],ptn,x,y,0,alpha,100);
			app.trans_mode =  0 ;
		}

	}

	private void draw_ptn_img(GameLib app, int ptn, int x, int y, int img ) {
		// Uses the slot img passed in rather than all_idx[ptn], with pattern ptn's rectangle.
		if( app.img_type_tbl[img] == 1 ) {
			int idx = ptn * 4;

			IdrawImageNumCut( img, x, y, app.all_ptn[idx+0], app.all_ptn[idx+1],app.all_ptn[idx+2],
					app.all_ptn[idx+3]);

		}else if( app.img_type_tbl[img] == 2 ) {
			drawTex3D_img(app,img,ptn,x,y,0,0,100);
		}
	}

	private void draw_ptn_img_scale(GameLib app, int ptn, int x, int y, int img , int scale, int flg) {
		// Like draw_ptn_sub with the slot passed in and one scale on both axes; flg 2 adds, 4
		// subtracts, opacity stays 100, and trans_mode is handled the same way.
		if( app.img_type_tbl[img] == 1 ) {
			int sw;
			int A_flg=0;
			int idx = ptn * 4;

			sw = 0x00;

			switch( app.trans_mode ) {
			default:
			case 0: sw = 0x00; break;
			case 5: shared_data.sprite_hanten_flg =1 ; goto case 1;
	        		case 1:             sw = 90;     break;
	        case 6: shared_data.sprite_hanten_flg =1 ; goto case 2;
	        		case 2:            sw = 180;    break;
	        case 7: shared_data.sprite_hanten_flg =1 ; goto case 3;
	        		case 3:            sw = 270;    break;
	        case 4: shared_data.sprite_hanten_flg =1 ; break;
			}

			if( flg == 2 ) {
				A_flg = 0x1000;		// 加算
			} else if( flg == 4 ) {
				A_flg = 0x2000;		// 減算
			}

			SprReqSub(shared_data.all_img[img], x, y, app.all_ptn[idx+0],app.all_ptn[idx+1],app.all_ptn[idx+2],app.all_ptn[idx+3],0,0,scale,scale,sw,-1,A_flg,100,100);

			shared_data.sprite_hanten_flg = 0;

		} else if( app.img_type_tbl[img] == 2 )
		{
			drawTex3D_img(app,img,ptn,x,y,0,flg,scale);
		}
	}



	private void draw_kazu(GameLib app, long data, int zketa, int psX, int psY ) {
		draw_kazu_img( app,   data,  zketa,  psX, psY,  0,  0);
	}


	private void draw_kazu_img_sub(GameLib app , long data, int zketa, int psX, int psY, int scalex,int scaley, int col, int img_no , int w_size ) {
		int dig;
		int minus_alpha=0;;
		int MINUS_ALPHA_VALUE = KEY_DIR_ANA_ALL4 ;

		int disMinus = 0;
		// The minus glyph is pattern 11 after the digit 0 for col.
		int minusPtn = 11 + ptn_top_tbl[col];

		// マイナスアルファ値
		if( app.draw_req_alpha != 100 ) {
			// When app.draw_req_alpha is not 100, glyphs use alpha mode 5 so draw_ptn_sub applies
			// that alpha.
			minus_alpha = 5 ;
		}

		// マイナス表示
		if( data < 0 ) {
			// The sign is removed first and drawn last, left of the digits.
			disMinus = 1;
			data *= -1;
		}
	    // Digits go from the lowest, right to left from psX. zketa is a minimum digit count padded
	    // with zeros: 42 with zketa 5 draws 2,4,0,0,0, showing 00042, and 0 with zketa 0 still
	    // draws one 0; longer numbers are not cut.
	    do {
			dig = (int)(data % 10);
			data = ( data / 10 );
			// With w_size 0, scale and step come from num_size_tbl; otherwise the given scales and
			// w_size are used and glyphs draw with alpha mode 0.
			if(w_size == 0) {
			    	draw_ptn_sub(app, ptn_top_tbl[col] + dig,
			    		psX, psY,num_size_tbl[img_no,0],num_size_tbl[img_no,0],minus_alpha);
			    psX -= num_size_tbl[img_no,1];
			} else {
		    	draw_ptn_sub(app, ptn_top_tbl[col] + dig,psX, psY,scalex,scaley,0);
		    psX -= w_size;
		}

			if (zketa != 0) {
				zketa--;
			}
		} while (data != 0 || zketa != 0);

		// マイナスの表示する
		if( disMinus != 0 && minusPtn >= 0 ) {
			// Drawn at the next free position left of the highest digit, with the table scale even
			// when w_size was given.
			draw_ptn_sub(app, minusPtn,psX, psY ,
					num_size_tbl[img_no,0],num_size_tbl[img_no,0],minus_alpha);
		}
	}

	private void draw_kazu_img(GameLib app , long data, int zketa, int psX, int psY, int col, int img_no) {
		// Scale 100 is passed, but with w_size 0 the scale and step still come from num_size_tbl
		// for img_no.
		draw_kazu_img_sub(app  ,     data,  zketa,   psX,  psY,  100, 100, col ,img_no , 0 );
	}

	private void draw_kazu_str(GameLib app, int data, int zketa, int psX, int psY ) {
		char [] str = new char[1] ;
		char [] dig_data = new char[1] ;
		int dig;

		int minus_flg=0;

		// マイナス表示
		if( data < 0 ) {
			minus_flg = 1;
			data *= -1;
		}

		// Each digit is drawn as a one-character string, and each step left is the rendered width
		// of "1", measured once before the loop.
		int wide = get_str_width( "1" ) ;
	    do {
			dig = data % 10;
			data = ( data / 10 );

			dig_data[0] = (char)('0' + dig) ;
			_drawString(new string(dig_data),psX, psY);

			psX -= wide ;

			if (zketa != 0) {
				zketa--;
			}
		} while (data != 0 || zketa != 0);

		if( minus_flg != 0 ) {
			_drawString("-",psX, psY);
		}
	}

	private void draw_kazu_str_sub(GameLib app, int data, int zketa, int psX, int psY,int type ) {
		char [] str=new char[1];

		int dig;

		int minus_flg=0;

		// マイナス表示
		if( data < 0 ) {
			minus_flg = 1;
			data *= -1;
		}
	    // Same loop as draw_kazu_str, drawn through drawString_sub with type and a fixed step of
	    // KEY_DIR_1.
	    do {
			dig = data % 10;
			data = ( data / 10 );

			str[0] = (char)('0' + dig);
			drawString_sub(app,new string(str),psX, psY,type);

			psX -= KEY_DIR_1;

			if (zketa != 0) {
				zketa--;
			}
		} while (data != 0 || zketa != 0);

		if( minus_flg != 0 ) {
			drawString_sub(app,"-",psX, psY , type);
		}
	}

	//--------------------------------------
	// ゲーム時間での経過時間を求める
	//--------------------------------------
	private long get_game_time(GameLib app)
	{
		int i;
		short [] times=new short[4];

		// scr_hensu[280] to [283] are the time's 16-bit words from least to most significant;
		// masking with 0xffff keeps a negative short from sign-extending into higher words. E.g.
		// words 0xE8, 3, 0, 0 give 3 * 65536 + 232 = 196840.
		for( i=0 ; i < 4 ; i++ ) {
			times[i] = app.scr_hensu[280+i];
		}

		long ret , l;

		l = (long)( times[0] & 0xffff );
		l &= 0xffff ;
		ret = l;
		l = (long)times[1];
		ret |= ( ( l & 0xffff ) << 16 );
		l = (long)times[2] ;
		ret |= ( ( l & 0xffff ) << 32 );
		l = (long)times[3] ;
		ret |= ( ( l & 0xffff ) << 48 );

		return ret;
	}

	//--------------------------------------
	// 現在のゲーム時間を求める
	//--------------------------------------
	private long now_get_game_time(GameLib app)
	{
		long t1,t2,t3 ;

		// Adds the milliseconds since app.startGameTime to the stored time and caps the sum at
		// 3,599,999,000, which the 32-bit mask leaves unchanged since it is below 2^32.
		t1 = get_game_time( app );

		t2 = currentTimeMillis() ;
		t2 = t2 - app.startGameTime ;
		t1 = t1 + t2;

		t3 = 3599999L * 1000 ;
		t3 = t3 & 0xffffffffL;
		if( t1 >= t3 ) {
			t1 = t3;
		}

		return t1;
	}

	//-----------------------------------------------
	// spritInfo 配列から Ｎｏ の ビットの判断
	//-----------------------------------------------
	private void byte_bit_set(GameLib app, sbyte [] sdat, int idx , int len , int bit, int set ) {
		int i;
		int sh;

		// bit is zero-based: byte bit/8 and bit bit%8, so bit 11 is bit 3 of idx+1. len counts
		// bytes from idx; a bit past them is ignored.
		len -= 1;
		sh = bit / 8;
		bit %= 8;

		if( len < sh ) {
			return;
		}
		if( set == 0 ) {
			sdat[idx + sh] &= (sbyte) ~( 1 << bit ) ;
		} else {
			sdat[idx + sh] |= (sbyte)(1 << bit) ;
		}
	}
	private int byte_bit_get(GameLib app, sbyte [] sdat, int idx , int len , int bit) {
		int i;
		int sh;

		// Same addressing as byte_bit_set; a bit outside len bytes reads as 0.
		len -= 1;
		sh = bit / 8;
		bit %= 8;

		if( len < sh ) {
			return 0;
		}
		if( ( sdat[idx + sh] & ( 1 << bit ) ) != 0 ) {
			return (1);
		}
		return (0);
	}

	private void sint_bit_set(GameLib app, short [] sdat, int idx , int len , int bit, int set ) {
			int i;
			int sh;

			// Here bit is one-based, so bit 1 is the lowest bit of sdat[idx]; each element covers
			// KEY_DIR_4 bits for this division, and len counts elements from idx.
			bit -= 1;
			len -= 1;
			sh = bit / KEY_DIR_4;
			bit %= KEY_DIR_4;

			if( len < sh ) {
				return;
			}
			if( set == 0 ) {
				sdat[idx + sh] =  (short)( sdat[idx + sh] & ~( (short)( 1 << bit ) ) );
			} else {
				sdat[idx + sh] =  (short) ( sdat[idx + sh] | (short)( 1 << bit ) );
			}
		}
		private int sint_bit_get(GameLib app, short [] sdat, int idx , int len , int bit) {
			int i;
			int sh;

			bit -= 1;
			len -= 1;
			sh = bit / KEY_DIR_4;
			bit %= KEY_DIR_4;

			if( len < sh ) {
				return 0;
			}
			if( ( sdat[idx + sh] & ( 1 << bit ) ) != 0 ) {
				return (1);
			}
			return (0);

		}

		//-----------------------------------------------
		// spritInfo 配列から int 値を取得
		//-----------------------------------------------
		private int sint_get(GameLib app, short [] sdat, int idx ) {
			int ret;

			// Two consecutive shorts form one int, low word first; masking treats each word as
			// unsigned before combining.
			ret = ( ( sdat[idx+0] & 0xffff ) + ( sdat[idx+1] & 0xffff ) * 65536 );

			return ret;
		}

		//-----------------------------------------------
		// spritInfo 配列に int 値を入れる
		//-----------------------------------------------
		private void sint_set(GameLib app, short [] sdat, int idx, int dat ) {
			// Splits dat into the low word at idx and the high word at idx+1, the order sint_get
			// reads.
			sdat[idx+0] = (short)( dat & 0xffff ) ;
			sdat[idx+1] = (short)( (dat >> KEY_DIR_4) &0xffff ) ;
		}

		//-----------------------------------------------
		// spritInfo 配列の値を足す
		//-----------------------------------------------
		private void sint_add(GameLib app, short [] sdat, int idx , int add) {
			int ret;

			// Read, add and write back, so a carry out of the low word moves into the high one:
			// low 0xFFFF plus 1 becomes low 0 with high raised by 1.
			ret = ( ( sdat[idx+0] & 0xffff ) + ( sdat[idx+1] & 0xffff ) * 65536 );

			ret += add ;

			sdat[idx+0] = (short)( ret & 0xffff ) ;
			sdat[idx+1] = (short)( (ret >> KEY_DIR_4) &0xffff ) ;

		}

		//-----------------------------------------------
		// spritInfo 配列と値を比較
		//-----------------------------------------------
		private int sint_cmp(GameLib app, short [] sdat, int idx, int chk ) {
			int ret;

			// Returns stored value minus chk, negative, zero or positive as the stored value is
			// below, equal to or above chk.
			ret = ( ( sdat[idx+0] & 0xffff ) + ( sdat[idx+1] & 0xffff ) * 65536 );

			ret -= chk ;

			return ret;
		}

		//-----------------------------------------------
		// spritInfo 配列から long 値を取得
		//-----------------------------------------------
		private long sint_get2( GameLib app, short [] sdat, int idx, int idx2, int idx3, int idx4) {
			long	ret;

			// The words may sit at any indices, not only consecutive ones, and are combined least
			// significant first at shifts 0, KEY_DIR_4, KEY_DIR_20 and KEY_DIR_SHARP.
			ret = (long)( sdat[ idx + 0 ] & 0xffff );
			ret |= ( (long)( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 );
			ret |= ( (long)( sdat[ idx3 + 0 ] & 0xffff ) << KEY_DIR_20 );
			ret |= ( (long)( sdat[ idx4 + 0 ] & 0xffff ) << KEY_DIR_SHARP );

			return ret;
		}
		private long sint_get2( GameLib app, short [] sdat, int idx, int idx2, int idx3) {
			long ret;

			ret = (long)( sdat[ idx + 0 ] & 0xffff );
			ret |= ( (long)( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 );
			ret |= ( (long)( sdat[ idx3 + 0 ] & 0xffff ) << KEY_DIR_20 );

			return ret;
		}
		private int sint_get2( GameLib app, short [] sdat, int idx, int idx2) {
			int ret;

			ret = ( sdat[ idx + 0 ] & 0xffff );
			ret |= ( ( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 );

			return ret;
		}

		//-----------------------------------------------
		// spritInfo 配列に int 値を入れる
		//-----------------------------------------------
		private void sint_set2( GameLib app, short [] sdat, int idx, int idx2, int idx3, int idx4, long dat ) {
			// Writes with the same index order and shifts that sint_get2 reads, lowest word at
			// idx.
			sdat[ idx + 0] = (short)( dat & 0xffff );
			sdat[ idx2 + 0] = (short)( ( dat >> KEY_DIR_4 ) & 0xffff );
			sdat[ idx3 + 0] = (short)( ( dat >> KEY_DIR_20 ) & 0xffff );
			sdat[ idx4 + 0] = (short)( ( dat >> KEY_DIR_SHARP ) & 0xffff );
		}
		private void sint_set2( GameLib app, short [] sdat, int idx, int idx2, int idx3, long dat ) {
			sdat[ idx + 0] = (short)( dat & 0xffff );
			sdat[ idx2 + 0] = (short)( ( dat >> KEY_DIR_4 ) & 0xffff );
			sdat[ idx3 + 0] = (short)( ( dat >> KEY_DIR_20 ) & 0xffff );
		}
		private void sint_set2( GameLib app, short [] sdat, int idx, int idx2, int dat ) {
			sdat[ idx + 0] = (short)( dat & 0xffff );
			sdat[ idx2 + 0] = (short)( ( dat >> KEY_DIR_4 ) & 0xffff );
		}

		//-----------------------------------------------
		// spritInfo 配列の値を足す
		//-----------------------------------------------
		private void sint_add2( GameLib app, short [] sdat, int idx , int idx2 , int idx3 , int idx4 , int add) {
			long ret;

			// Same read, add and write-back as sint_add, over four scattered words so carries pass
			// between them.
			ret = (long)( sdat[ idx + 0 ] & 0xffff );
			ret |= ( (long)( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 ) ;

			ret |= ( (long)( sdat[ idx3 + 0 ] & 0xffff ) << KEY_DIR_20 ) ;
			ret |= ( (long)( sdat[ idx4 + 0 ] & 0xffff ) << KEY_DIR_SHARP ) ;

			ret += add ;

			sdat[ idx + 0] = (short)( ret & 0xffff ) ;
			sdat[ idx2 + 0] = (short)( ( ret >> KEY_DIR_4 ) & 0xffff ) ;
			sdat[ idx3 + 0] = (short)( ( ret >> KEY_DIR_20 ) & 0xffff ) ;
			sdat[ idx4 + 0] = (short)( ( ret >> KEY_DIR_SHARP ) & 0xffff ) ;
		}
		private void sint_add2( GameLib app, short [] sdat, int idx , int idx2 , int idx3 , int add) {
			long ret;

			ret = (long)( sdat[ idx + 0 ] & 0xffff );
			ret |= ( (long)( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 ) ;

			ret |= ( (long)( sdat[ idx3 + 0 ] & 0xffff ) << KEY_DIR_20 ) ;

			ret += add ;

			sdat[ idx + 0] = (short)( ret & 0xffff ) ;
			sdat[ idx2 + 0] = (short)( ( ret >> KEY_DIR_4 ) & 0xffff ) ;
			sdat[ idx3 + 0] = (short)( ( ret >> KEY_DIR_20 ) & 0xffff ) ;
		}
		private void sint_add2( GameLib app, short [] sdat, int idx , int idx2 , int add) {
			long ret;

			ret = (long)( sdat[ idx + 0 ] & 0xffff );
			ret |= ( ( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 ) ;

			ret += add ;

			sdat[ idx + 0] = (short)( ret & 0xffff ) ;
			sdat[ idx2 + 0] = (short)( ( ret >> KEY_DIR_4 ) & 0xffff ) ;
		}

		private long sint_cmp2( GameLib app, short [] sdat, int idx, int idx2 , int idx3,int idx4, long chk ) {
			long ret;
			// Like sint_cmp over four scattered words, returning a long difference.
			ret = ( sdat[ idx + 0 ] & 0xffff );
			ret |= ( (long)( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 ) ;
			ret |= ( (long)( sdat[ idx3 + 0 ] & 0xffff ) << KEY_DIR_20 ) ;
			ret |= ( (long)( sdat[ idx4 + 0 ] & 0xffff ) << KEY_DIR_SHARP ) ;

			ret -= chk ;

			return ret;
		}
		private long sint_cmp2( GameLib app, short [] sdat, int idx, int idx2 , int idx3, long chk ) {
			long ret;
			ret = ( sdat[ idx + 0 ] & 0xffff );
			ret |= ( (long)( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 ) ;
			ret |= ( (long)( sdat[ idx3 + 0 ] & 0xffff ) << KEY_DIR_20 ) ;

			ret -= chk ;

			return ret;
		}

		private int sint_cmp2( GameLib app, short [] sdat, int idx, int idx2 , int chk ) {
			int ret;
			ret = ( sdat[ idx + 0 ] & 0xffff );
			ret |= ( ( sdat[ idx2 + 0 ] & 0xffff ) << KEY_DIR_4 ) ;

			ret -= chk ;

			return ret;
		}

		// byte 配列から int 値を求める
		private int bdat_get(GameLib app, sbyte [] bdat, int idx , int siz) {
			int ret = 0;
			int yy;

			// Reads siz bytes little-endian with the byte at idx lowest: 0x34, 0x12 with siz 2
			// give 0x1234, and siz 0 gives 0.
			for( yy=siz-1 ; yy >= 0 ; yy-- ) {
				ret <<= 8;
				ret |=  ( bdat[ idx + yy ] & 0xff );
			}
			return ret;
		}

		// byte 配列に int 値を入れる
		private void bdat_set(GameLib app, sbyte [] bdat, int idx , int dat, int siz) {
			int i;

			// Writes the low siz bytes of dat, lowest first, mirroring bdat_get; higher bytes of
			// dat are dropped.
			for( i=0 ; i < siz ; i++ ) {
				bdat[idx] = (sbyte) (dat & 0xff);
				idx++;
				dat >>= 8;
			}
		}
		// byte 配列のビット値を立てる
		private void bflg_set(GameLib app, int idx, int num , int bit) {
			int sh;

			// Same zero-based bit addressing as byte_bit_set, always on app.scr_flg from idx and
			// with no length limit.
			sh = num / 8;
			num %= 8;

			if( bit != 0 ) {
				app.scr_flg[ idx + sh] |= (sbyte) (1 << num );
			}else {
				app.scr_flg[ idx + sh] &= (sbyte) ~( 1 << num );
			}
		}
		// byte 配列のビット値をチェック
		private int bflg_chk( GameLib app, int idx, int num ) {
			int sh;

			sh = num / 8;
			num %= 8;

			if( ( app.scr_flg[ idx + sh] & ( 1 << num ) ) != 0 ) {
				return 1;
			}
			return 0;
		}
		//-----------------------------------------------
		// spritInfo 配列から slong 値を取得
		//-----------------------------------------------
		private long slong_get(GameLib app, short [] sdat, int idx ) {
			long ret;
			long [] sdat2 = new long[3];

			// Three consecutive shorts form a long, low word first, each masked to 16 bits before
			// shifting.
			sdat2[0] = sdat[idx+0];
			sdat2[1] = sdat[idx+1];
			sdat2[2] = sdat[idx+2];

			ret = ( ( sdat2[0] & 0xffff ) + ( ( sdat2[1] & 0xffff ) << KEY_DIR_4 ) + ( ( sdat2[2] & 0xffff ) << KEY_DIR_20 ) );

			return ret;
		}

		//-----------------------------------------------
		// spritInfo 配列に slong 値を入れる
		//-----------------------------------------------
		private void slong_set(GameLib app, short [] sdat, int idx, long dat)
		{
			// Inverse of slong_get; bits above the third word are dropped.
			sdat[idx+0] = (short)( dat & 0xffff );
			sdat[idx+1] = (short)( ( dat >> KEY_DIR_4 ) &0xffff );
			sdat[idx+2] = (short)( ( dat >> KEY_DIR_20 ) &0xffff );
		}




}
