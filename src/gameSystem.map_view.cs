/*
 * Draws the map for one or two screens and a minimap, and sets up characters, the player and
 * projectiles. Each screen keeps its scroll values in the app.v2_* arrays, indexed by screen.
 * Drawing reads a single set of working app.scr_* fields. gctrl_v2_scr_push copies one screen's
 * values into those fields and gctrl_v2_scr_pop copies them back. mini_map_write works the same
 * way: it saves the working fields, rewrites them for a small view, draws, then restores them.
 */
using UnityEngine;

public partial class gameSystem{


/// <summary>
/// Indexed by (sysTim / 4) % 10 when the marker is drawn, so it needs at least 10 entries. Each
/// value is subtracted from 100 to give the marker's alpha.
/// </summary>
private int[] mark_alpha_tbl;


/// <summary>
/// Draws a minimap at screen position (x, y) covering szx by szy map cells. It is skipped in
/// split-screen mode (scr_hensu[290] != 0). Every scroll field it overwrites is saved into locals
/// first and written back at the end, so the main view's scrolling is unaffected.
/// </summary>
void mini_map_write(GameLib app,int x, int y, int szx, int szy ){
	int sx,sy,x1,y1,mx,my,mw,mh,min_x,min_y,max_x,max_y,adx,ady,adw,adh,gsx,gsy;
	int[] ofx = new int[2];
	int[] ofy = new int[2];
	int min_size_x;
	int min_size_y;
	int next_sroll_init_bak;

	//マップが描く状態でない場合は処理を行わない
	if( app.scr_hensu[290] != 0 ){
		return;
	}
	
	//ミニマップ描画で変更する情報を保存する
	//マップ描画に必要な情報を保存
	min_size_x = app.scr_put_size_x;
	min_size_y = app.scr_put_size_y;
	ofx[0] = app.v2_scr_ofs_x[0];
	ofy[0] = app.v2_scr_ofs_y[0];
	ofx[1] = app.v2_scr_ofs_x[1];
	ofy[1] = app.v2_scr_ofs_y[1];
	next_sroll_init_bak = app.next_sroll_init;
	sx = app.view_x;		//開始座標Ｘ（右上）
	sy = app.view_y;		//開始座標Y（右上）
	adx = app.scr_now_x;
	ady = app.scr_now_y;
	mw = app.scr_put_dot_size_x;
	mh = app.scr_put_dot_size_y;
	x1 = app.scr_max_x;
	y1 = app.scr_max_y;
	mx = app.scr_min_x;
	my = app.scr_min_y;
	adw = app.add_scr_x;
	adh = app.add_scr_y;
	gsx = app.add_scr_x_work;
	gsy = app.add_scr_y_work;
	min_x = app.scr_x;
	min_y = app.scr_y;
	
	//ミニマップ表示用にパラメータを設定し直す
	//パラメータ書き換え
	app.scr_put_size_x = szx;//マップ画面表示Ｘ数
	app.scr_put_size_y = szy;//マップ画面表示Ｙ数

	// Each map cell is 60 px, so szx = 5 gives a 300 px wide view.
	app.scr_put_dot_size_x = szx * 60;//マップ画面表示ドット数Ｘ
	app.scr_put_dot_size_y = szy * 60;//マップ画面表示ドット数Ｙ

	app.add_scr_x = app.add_scr_y = 0;
	app.add_scr_x_work = app.add_scr_y_work = 0;

	// Centres the view on the screen's character: a character at x = 1200 in a 300 px view gives
	// scr_now_x = 1050.
	app.scr_now_x = app.gchr_x[app.v2_scr_chr] - app.scr_put_dot_size_x / 2;
	app.scr_now_y = app.gchr_y[app.v2_scr_chr] - app.scr_put_dot_size_y / 2;

	app.scr_x = app.scr_now_x;//右端マップ番号Ｘ
	app.scr_y = app.scr_now_y;//右端マップ番号Ｙ

	gctrl_scroll_base_pos_get( app , app.gchr_x[app.v2_scr_chr] , app.gchr_y[app.v2_scr_chr] );

	// Set only for the scroll calculation below; the saved value is written back once drawing is
	// done.
	app.next_sroll_init = 1;

	//スクロール計算
	//表示領域内のマップパーツ設定
	gctrl_scroll_map( app ,  app.gchr_x[app.v2_scr_chr], app.gchr_y[app.v2_scr_chr] ,  0 , 0 , app.scr_put_size_x * 60 , app.scr_put_size_y * 60 , 1 );
	// Re-read after gctrl_scroll_map so that scr_x matches the scr_now_x it left behind.
	app.scr_x = app.scr_now_x;//右端マップ番号Ｘ
	app.scr_y = app.scr_now_y;//右端マップ番号Ｙ

	// The shared 2D offset moves the map parts into the minimap rectangle. It is cleared right
	// after gctrl_scr_map_write so that later drawing is not shifted.
	shared_data.sys_2d_ofs_x = x-1;
	shared_data.sys_2d_ofs_y = y-1;

	gctrl_scr_map_write( app, 0, 0 ,999 );//マップパーツ表示 レーダー上ではcod不要
	shared_data.sys_2d_ofs_x = 0;
	shared_data.sys_2d_ofs_y = 0;
	// The queued map-part requests are sorted and sent here, before the player square, so the
	// square is issued after them.
	SprReqSort(0,shared_data.spr_req_cnt);
	SprReqTrans(0,shared_data.spr_req_cnt,1);

	//主人公表示
	int fill_tex_no_work = shared_data.fill_tex_no;
	int cx1, cy1;
	// Bit 2 of sysTim toggles every 4 ticks, so the square blinks: ticks 0-3 are black and ticks
	// 4-7 are 0xFF19E7. fill_tex_no is forced to -1 for the fill and restored afterwards.
	if( ( ( app.sysTim >> 2) & 1) != 0 ){
        shared_data.fill_tex_no = -1;
	    __setColor(app,0xFF19E7);
	}
	else{
	    __setColor(app,0x000000);
        shared_data.fill_tex_no = -1;
	}
	// World offset from the view's left edge, divided by the zoom. With character x 1200, scr_x
	// 1050 and zoom 3, the square is drawn at x + 50 and is 60/3 = 20 px wide.
	cx1 = x + (app.gchr_x[app.v2_scr_chr] - app.scr_x) / app.mini_map_zoom;
	cy1 = y + (app.gchr_y[app.v2_scr_chr] - app.scr_y) / app.mini_map_zoom;
	_fillRect(cx1,cy1,60/app.mini_map_zoom,60/app.mini_map_zoom);//主人公

	__setColor(app,0x000000);
	shared_data.fill_tex_no = fill_tex_no_work;

    // The marker is drawn only on the map stored in scr_hensu[1442]; its cell position comes from
    // scr_hensu[1443] and [1444], times 60.
    if( app.mapNum == app.scr_hensu[1442] ){
        int adPosX = app.scr_hensu[1443] * 60;
        int adPosY =  app.scr_hensu[1444] * 60;
        int adPosWX = adPosX - app.scr_x;
        int adPosWY = adPosY - app.scr_y;
        // The marker is drawn only if its box overlaps the view.
        if( ( adPosWX + 60/app.mini_map_zoom ) > 0 && adPosWX < app.scr_put_dot_size_x &&
            ( adPosWY + 60/app.mini_map_zoom ) > 0 && adPosWY < app.scr_put_dot_size_y ){
            int drawPosX = x + adPosWX / app.mini_map_zoom;
            int drawPosY = y + adPosWY / app.mini_map_zoom;
            mini_map_obj_pos_draw( app , drawPosX, drawPosY,60/app.mini_map_zoom );
        }
    }
	
	//ミニマップ描画情報を元に戻す
	app.next_sroll_init = next_sroll_init_bak;
	
	//スクロール再計算向けに基準座標を復元
	app.view_x = sx;
	// Restores the scroll base position and working fields saved at the start.
	app.view_y = sy;
	app.scr_now_x = adx;
	app.scr_now_y = ady;
	
	app.scr_put_dot_size_x = mw;
	app.scr_put_dot_size_y = mh;
	app.scr_max_x = x1;
	app.scr_max_y = y1;
	app.scr_min_x = mx;
	app.scr_min_y = my;
	app.add_scr_x = adw;
	app.add_scr_y = adh;
	app.add_scr_x_work = gsx;
	app.add_scr_y_work = gsy;
	app.scr_x = min_x;
	app.scr_y = min_y;
	
	//マップ描画に必要な情報を復元
	app.v2_scr_ofs_x[0] = ofx[0];
	app.v2_scr_ofs_y[0] = ofy[0];
	app.v2_scr_ofs_x[1] = ofx[1];
	app.v2_scr_ofs_y[1] = ofy[1];
	app.scr_put_size_x = min_size_x;
	app.scr_put_size_y = min_size_y;
}

//------------------------------------------------
//	マルチメインスクリーン用　全体描画処理
//------------------------------------------------
void gctrl_v2_ctrl_draw( GameLib app  ){
	int idx;//マルチｽｸﾘｰﾝ 番号

	top_draw_chr_init( app );

	// scr_hensu[290] is 0 for one screen and 1 for two, so the loop runs one or two times.
	for( idx = 0; idx <= app.scr_hensu[290]; idx++ ){
		app.v2_scr_idx = idx;
		// The character followed by screen idx is stored at scr_hensu[291 + idx].
		app.v2_scr_chr = app.scr_hensu[(291) + idx];
		//スクロールデータ書き出し
		v2_scr_push( app , idx );

        //レイヤー別ズームが有効の場合か通常ズームが有効の場合はクリップしない
        if( layer_zoom[1] != 1.0f || zoom_normal_flg != 0 ){
            // Clipping is turned off under layer or normal zoom. It is turned back on under the
            // same test further down, so the zoom flags must not change in between.
            clip_enable_flg = false;
        }

		// A single screen scrolls over the full screen; in split mode each screen is given a
		// half-width area starting at screen_width / 2.
		if( app.scr_hensu[290] == 0 ){
			gctrl_scroll_map( app , app.gchr_x[app.v2_scr_chr] , app.gchr_y[app.v2_scr_chr]  , 0 , 0 , screen_width , screen_height , 0 );
		}
		else{
			gctrl_scroll_map( app , app.gchr_x[app.v2_scr_chr] , app.gchr_y[app.v2_scr_chr]  , screen_width/2 , 0 , screen_width/2 , screen_height , 0 );
		}

        mini_map_posi_w = mini_map_posi;
        // When scr_flg[59] is set, no map, characters or balloons are drawn; only a 1x1 black
        // rectangle is issued.
        if( app.scr_flg[59] == 0 ){
            //下層
            gctrl_scr_map_write( app , app.v2_scr_ofs_x[idx] , app.v2_scr_ofs_y[idx]  , 0 );//マップパーツ表示
    		gctrl_scr_map_write( app , app.v2_scr_ofs_x[idx] , app.v2_scr_ofs_y[idx]  , 2 );//マップパーツ表示
            // The lower layers are sorted and sent before cobweb_draw.
            SprReqSort(0,shared_data.spr_req_cnt);
		    SprReqTrans(0,shared_data.spr_req_cnt,1);
            cobweb_draw( app );

            //NPC表示
            char_disp( app );

            //上層
            gctrl_scr_map_write( app , app.v2_scr_ofs_x[idx] , app.v2_scr_ofs_y[idx]  , 1 );//マップパーツ表示

            //主人公表示
            char_disp_sub( app );

            //●表示
            if( app.ply_next_pos_disp_x >= 0 &&  app.ply_next_pos_disp_y >= 0 && 
                app.ply_next_talk_id != 9999 ){
                // Converts the marker's world position to screen space: subtract the scroll, then
                // add the write and stop offsets and remove the screen offsets. Alpha steps
                // through mark_alpha_tbl, advancing every 4 ticks, so one cycle lasts 40 ticks.
                int aDispPosX = app.ply_next_pos_disp_x - app.scr_x + app.map_write_ofx + app.map_stop_err_ofx - screen_ofx;
                int aDispPosY = app.ply_next_pos_disp_y - app.scr_y + app.map_write_ofy - screen_ofy;
                draw_ptn_sub2( app , 296 , aDispPosX , aDispPosY + KEY_DIR_20 , 100 , 100 , 0 , (100 - mark_alpha_tbl[( ( app.sysTim ) / 4 ) % 10] ) , 100 , 0 , 0 , 0 , 0 , 0 , 0 );
            }
        
            //----------------------------------------------
            //3GSへ吹き出し情報を送っている
            //ここで送信
            if( shared_data.sys_flag_3gs != 0 ){
                // sys_flag_3gs is held at 0 only for this sort and transfer, then restored, so
                // later calls still see it.
                int sys_flag_3gs_save = shared_data.sys_flag_3gs;
                shared_data.sys_flag_3gs = 0;
                SprReqSort(0,shared_data.spr_req_cnt);
                SprReqTrans(0,shared_data.spr_req_cnt,1);
                shared_data.sys_flag_3gs = sys_flag_3gs_save;
            }
            //----------------------------------------------

            fukidasi_draw( app );
    	    //ﾏｯﾌﾟ上のｵﾌﾞｼﾞｪｸﾄ ﾁｪｯｸ
		    map_top_obj_chk( app );
		    //ﾏｯﾌﾟ上のｵﾌﾞｼﾞｪｸﾄ
		    map_top_obj_draw( app );

            //吹き出しをトップ面に置いたものをアドオンとして作るため先に表示
		    top_draw_chr_disp( app );

		    // Sends everything queued for this screen. mini_map_posi is then set to -1, after its
		    // value was copied to mini_map_posi_w before drawing.
		    SprReqSort(0,shared_data.spr_req_cnt);
		    SprReqTrans(0,shared_data.spr_req_cnt,1);

            //minimapを有効にするため無効化しておく
            mini_map_posi = -1;
        }
        else{
            // Drawn in place of the whole map when scr_flg[59] is set.
            __setColor( app, 0x000000 );
            _fillRect( 0, 0, 1, 1 );
        }
        
        //レイヤー別ズームが有効の場合か通常ズームが有効の場合はクリップを戻す
        if( layer_zoom[1] != 1.0f || zoom_normal_flg != 0 ){
            clip_enable_flg = true;
        }
        
		//スクロールデータ復帰
		v2_scr_pop( app , idx );
	}

	// In split mode, draws a 2 px white divider at screen 1's left edge, as tall as screen 1.
	if( app.scr_hensu[290] != 0 ){
		__setColor( app, 0xFFFFFF );
		_fillRect( app.v2_scr_ofs_x[1] - 1 , app.v2_scr_ofs_y[1] , 2 , app.v2_scr_put_dot_size_y[1] );
	}

	map_floor_num_sp_get( app );
	if( app.map_floor_num_flo != 0 ){
		map_floor_num_draw( app );
	}

	// map_top_obj_draw2 and top_half_draw are issued after this flush and reinit, so they come
	// after the per-screen drawing.
	req_flush( 1 );
	g2d_req_init(layer_zoom[cam_layer]);

    //限界透過があるので主人公の前に設置
	map_top_obj_draw2( app );

    top_half_draw( app );

    return;
}


//------------------------------------------------
//マルチスクリーン
//指定スクリーンのスクロールデータ書き出し
//------------------------------------------------
void gctrl_v2_scr_push( GameLib app, int idx ){
	//座標数値保存
	app.add_scr_x = app.v2_add_scr_x[idx];
	app.add_scr_y = app.v2_add_scr_y[idx];
	app.scr_x = app.scr_y = -1;
	// Loads screen idx's stored scroll values into the working fields. gctrl_v2_scr_pop must be
	// called with the same idx after drawing so that changes are kept.
	app.scr_now_x = app.v2_scr_x[idx];
	app.scr_now_y = app.v2_scr_y[idx];
	//旧座標
	app.scr_x = app.v2_old_scr_x[idx];
	app.scr_y = app.v2_old_scr_y[idx];

	//画面表示最小座標
	app.scr_min_x = app.v2_scr_min_x[idx];
	app.scr_min_y = app.v2_scr_min_y[idx];
	//画面表示最大座標
	app.scr_max_x = app.v2_scr_max_x[idx];
	app.scr_max_y = app.v2_scr_max_y[idx];
	//画面表示マップ数
	app.scr_put_size_x = app.v2_scr_put_size_x[idx];
	app.scr_put_size_y = app.v2_scr_put_size_y[idx];
	//画面表示ドット数
	app.scr_put_dot_size_x = app.v2_scr_put_dot_size_x[idx];
	app.scr_put_dot_size_y = app.v2_scr_put_dot_size_y[idx];
	//表示オフセット
	app.scr_ofs_x = app.v2_scr_ofs_x[idx];
	app.scr_ofs_y = app.v2_scr_ofs_y[idx];

    return;
}

//------------------------------------------------
//マルチスクリーン
//スクロールデータ書き出し復帰
//------------------------------------------------
void gctrl_v2_scr_pop( GameLib app, int idx ){
	//座標数値保存
	app.v2_old_scr_x[idx] = app.scr_x;
	app.v2_old_scr_y[idx] = app.scr_y;
	
	// scr_now_x goes into both v2_scr_x and v2_scr_now_x; gctrl_v2_scr_push reads only v2_scr_x.
	app.v2_scr_x[idx] = app.scr_now_x;
	app.v2_scr_y[idx] = app.scr_now_y;
	app.v2_add_scr_x[idx] = app.add_scr_x;
	app.v2_add_scr_y[idx] = app.add_scr_y;
	app.v2_scr_now_x[idx] = app.scr_now_x;
	app.v2_scr_now_y[idx] = app.scr_now_y;

	//画面表示最小座標
	app.v2_scr_min_x[idx] = app.scr_min_x;
	app.v2_scr_min_y[idx] = app.scr_min_y;
	//画面表示最大座標
	app.v2_scr_max_x[idx] = app.scr_max_x;
	app.v2_scr_max_y[idx] = app.scr_max_y;
	
	//画面表示マップ数
	app.v2_scr_put_size_x[idx] = app.scr_put_size_x;
	app.v2_scr_put_size_y[idx] = app.scr_put_size_y;
	//画面表示ドット数
	app.v2_scr_put_dot_size_x[idx] = app.scr_put_dot_size_x;
	app.v2_scr_put_dot_size_y[idx] = app.scr_put_dot_size_y;
	
	//表示オフセット
	app.v2_scr_ofs_x[idx] = app.scr_ofs_x;
	app.v2_scr_ofs_y[idx] = app.scr_ofs_y;

    return;
}

//------------------------------------------------
//マルチスクリーン
//スクロールの止め座標を登録
//------------------------------------------------
void gctrl_v2_scr_stop_set( GameLib app, int idx, int min_x, int min_y, int max_x, int max_y ){
	//画面表示最小座標
	app.v2_scr_min_x[idx] = min_x;
	// Only the stored bounds change. The working scr_min/scr_max fields take them on the next
	// gctrl_v2_scr_push.
	app.v2_scr_min_y[idx] = min_y;
	//画面表示最大座標
	app.v2_scr_max_x[idx] = max_x;
	app.v2_scr_max_y[idx] = max_y;

    return;
}

//------------------------------------------------
//マルチスクリーン
//スクロールの設定データを登録
//------------------------------------------------
void gctrl_v2_scr_data_set( GameLib app, int idx, int chr, int ofs_x, int ofs_y, int put_x, int put_y, int put_dot_x, int put_dot_y ){
    //マルチ画面用のパターン登録
    //初回ロード終了シーンでは通過局所パターン登録によってまだデータがあることでここを通過する
    //その後は、バックアップデータが見つかる通過した局所パターンデータ(ここではマルチ画面パターンの取得)はOFFされているため通過しない
    if( app.map_continue_flg != 0 || ( app.scr_hensu[1434]  &  2048 ) == 0 ){
		// The screen's character, sizes and offsets are written only when map_continue_flg is set
		// or bit 2048 of scr_hensu[1434] is clear.
		app.scr_hensu[(291) + idx] = ( (short)chr );
		app.v2_scr_put_size_x[idx] = ( put_x );
		app.v2_scr_put_size_y[idx] = ( put_y );
		app.v2_scr_put_dot_size_x[idx] = ( put_dot_x );
		app.v2_scr_put_dot_size_y[idx] = ( put_dot_y );
		app.v2_scr_ofs_x[idx] = ( ofs_x );
		app.v2_scr_ofs_y[idx] = ( ofs_y );
    }
	
	// Always runs, so the screen starts on the character's current position even when the layout
	// was not rewritten.
	app.v2_scr_x[idx] = app.gchr_x[chr];
	app.v2_scr_y[idx] = app.gchr_y[chr];

    return;
}

//------------------------------------------------
//マルチスクリーン
//ｷｬﾗｸﾀｰのＩＤ番号からスクロールの番号を取得
//------------------------------------------------
int gctrl_v2_chr_view_idx_get( GameLib app, int chr ){
	// Returns 1 only when chr is screen 1's character and not screen 0's. Every other case returns
	// 0, including a character on neither screen. The split flag is not checked.
	if( app.scr_hensu[292] == chr && app.scr_hensu[291] != chr ){
		return 1;
	}
    return 0;
}

//------------------------------------------------
//マルチスクリーン
//指定ｷｬﾗｸﾀｰがどちらのスクリーンで表示されているか取得
//------------------------------------------------
int gctrl_v2_chr_view_idx_area_get( GameLib app, int chr ){
	int i;
	// Returns the first screen whose rectangle, widened by 60 px on the left and top, overlaps the
	// character's box, so screen 0 wins when both match; returns -1 when none do. Example: screen
	// x 600, character x 545, width 10 → 555 > 540, so it overlaps.
	int cx = app.gchr_x[chr];
	int cy = app.gchr_y[chr];
	int cw = app.gchr_atr_size_x[chr];
	int ch = app.gchr_atr_size_y[chr];
	for( i = 0; i <= app.scr_hensu[290]; i++ ){
		if( cx+cw > ( app.v2_scr_x[i] - 60 ) && 
            cx < (app.v2_scr_x[i] + app.v2_scr_put_dot_size_x[i]) && 
            cy+ch > ( app.v2_scr_y[i] - 60 ) && 
            cy < (app.v2_scr_y[i] + app.v2_scr_put_dot_size_y[i]) ){
            return i;
		}
	}
    return -1;
}

//HIT操作キャラ変更
void gctrl_char_view_change( GameLib app,int num){
	//マップをスキャンして移動制限範囲取得
	gctrl_map_stop_set( app , app.gchr_x[num] , app.gchr_y[num] );
	
	// With one screen, the scroll is recomputed for character num and screen 0 is assigned to it.
	// In split mode, only a screen already assigned to num is updated; if none is, no screen
	// changes.
	if( app.scr_hensu[290] == 0 ){
		//スクロールが通常なら画面新規
		gctrl_scroll_base_pos_get( app , app.gchr_x[num] , app.gchr_y[num] );

		//スクロール初期設定
		app.v2_scr_x[0] = app.scr_now_x;
		app.v2_scr_y[0] = app.scr_now_y;
		app.scr_hensu[(291) + 0] = ( (short)num );

		//画面表示最小座標
		//画面表示最大座標
		gctrl_v2_scr_stop_set( app, 0, app.scr_min_x, app.scr_min_y, app.scr_max_x, app.scr_max_y );
	}
	else{
		//スクロールが分割ならスクリーン番号検索
		int i;
		for( i = 0; i < 2; i++ ){
			if( app.scr_hensu[(291) + i] == num ){
				//スクロール初期設定
				gctrl_scroll_base_pos_get( app , app.gchr_x[num] , app.gchr_y[num] );
				app.v2_scr_x[i] = app.scr_now_x;
				app.v2_scr_y[i] = app.scr_now_y;
				//画面表示最小座標
				//画面表示最大座標
				gctrl_v2_scr_stop_set( app, i, app.scr_min_x, app.scr_min_y, app.scr_max_x, app.scr_max_y );
				break;
			}
		}
	}
	// Added in every case, including when no split screen matched.
	app.next_sroll_init += 5;

    return;
}

//操作キャラがどちらのスクリーンか取得
int gctrl_v2_chr_view_chk( GameLib app,int chr ){

	//操作キャラ番号
	if( app.scr_hensu[291] == chr ){
		// Screen 0 is checked first whatever the mode; screen 1 counts only when scr_hensu[290] is
		// 1. Returns -1 otherwise.
		return 0;
	}
	else if( app.scr_hensu[290] == 1 && 
			 app.scr_hensu[292] == chr ){
		return 1;
	}
	
	return -1;
}

//初期化 最初の１回のみ
void gctrl_gchr_init( GameLib app ){

	// Resets player, character, projectile and warp state at map start; only ply_efe_num 5
	// survives (see below).
	app.move_masu_flg = 0;

	app.chr_disp_off_x = app.chr_disp_off_y = 0;

	//骸骨ﾌﾗｸﾞ
	app.omori_wit_old = app.omori_wit = -1;	
	app.not_worp_dialog_flg = 0;

	for( int i = 0; i < 8; i++ ){
		app.itemDspCnt[i] = 0;
	}

	for( int i = 0; i < 1; i++ ){
		app.tama_flg[i] = 0;
	}

	ply_efe_draw_clr(app);

	app.movKey = app.magTrg = app.play_lock_cnt = app.lif_idx_max = app.sikake_idx_max = (sbyte)0;
	app.mst_idx_sta = 0;app.mst_idx_max = -1;app.brk_idx_sta = 0;app.brk_idx_max = -1;app.flo_idx_max = 0;
	app.flo_ply_sub_flg = 0;
	app.scr_flg[15] = 0;

	app.iniMesFlg = 0;

	//選択項目
	app.selSys = app.selMnu = app.selItm = app.selEqu = 0;
	app.mnuFlg = 0;
	app.plyDth = 0;
	app.magSelFlg = 0;
	app.squ_hit_cnt = 0;
	app.brkChrIdx = -1;
	//プレイヤーアクションのチェック回数
	app.item_chk_cnt = 1;

	for( int i = 0; i < 2; i++ ){
		app.ply_rep_pos_flg[i] = 0;
	}
	for( int i = 0; i < 150; i++ ){
		app.gchr_flg[i] = 0;
		app.gchr_flg2[i] = 0;
	}

	app.draw_chr_zoom = 100;
	// Screen height rounded up to a multiple of 60: 1000 gives 1020 and 1080 stays 1080.
	// draw_chr_sub_sub uses this as its bottom clip line.
	app.draw_chr_line = (short)( ( screen_height + 59 ) / 60 ) * 60;
	app.draw_fall_line = 0;
	app.draw_chr_line_fall[0] = app.draw_chr_line_fall[1] = (short)( ( screen_height + 59 ) / 60 ) * 60;
	app.draw_chr_zoom_fall[0] = app.draw_chr_zoom_fall[1] = 100;
	app.draw_chr_zoom_idx = app.draw_chr_zoom_idx_sub = -1;
	app.draw_fall_line_fall[0] = app.draw_fall_line_fall[1] = 0;

	//OBJ 画面停止をクリア
	app.pshChr = app.pshCnt = -1;
	//会話対象ｷｬﾗｸﾀｰの位置情報を初期化
	app.eveChrCnt = 0;
	
	//宝箱の開閉状態を初期化、ゲーム終了時に対応
    app.tboxIdx = -1;
	
	app.mov_vec = app.mov_joy_old = 0;
	
	move_chr_init( app );
	
    //前回復線していた場合は 「0」にされてしまうので、ここで復元（２つ前の通過したセーブポイントで制限されるものが渡される）
    app.player_walk_end_flg = app.player_walk_end_flg_bk;
	//ポイント復帰制限バックアップを抹消
    app.player_walk_end_flg_bk = 0;

	//オブジェ読込終了チェックビットを抹消

	for( int y = 0; y < app.map_size_y; y++ ){
		for( int x = 0; x < app.map_size_x; x++ ){
			// Clears bit 0x2000 in every map cell, leaving the other bits as they are.
			app.map_data[x][y] &= ~0x2000;
		}
	}
	
	app.next_sroll_init = 2;
	// -9999 and next_sroll_init = 2 are set together before the next scroll.
	app.scr_x = app.scr_y = -9999;
	app.add_scr_x = app.add_scr_y = 0;
	app.ply_sub_jmp_flg_wait = 0;
	
	app.ply_sub_num =  app.ply_sub_jmp_flg =  app.ply_sub_mov_flg =  app.ply_sub_jmp_vec =  app.ply_chg_flg =  app.ply_ent_flg =  app.ply_srp_flg =  app.ply_sub_srp_flg =  app.ply_buf_chk = (sbyte)0;
	
	app.ply_act_flg = app.ply_act_num = -1;
	app.old_ply_act_num = -1;

	//ﾌﾟﾚｲﾔｰｴﾌｪｸﾄﾃﾞｰﾀ
	app.ply_efe_dis = 0;

	app.chr_eve_num = app.chr_eve_num_sub = -1;
	app.ply_jmp_cnt = 0;
	app.ply_hit_mst = 0;
	app.ply_srp_cnt = app.ply_sub_srp_cnt = app.ply_wit_cnt = 0;
	app.chr_eve_fal_siz = 0;
	
	//魔法エフェクトがRUN中は引き継ぐ
	if( app.ply_efe_num != 5 ){
		app.ply_efe_num = app.ply_efe_cnt = -1;
		app.ply_efe_vec =  app.ply_efe_level = (sbyte)0;
	}
	app.mag_atk_cnt = 0;
	app.not_mag_cnt = 0;
	app.worp_chr_idx = -1;
    app.ship_chr_idx = -1;
    app.ship_ori_idx = -1;
    app.bomb_chr_idx = -1;
	app.bom_act_pha = 0;
	app.flo_start_idx = get_map_item_num2( app, app.scr_hensu[299], app.scr_hensu[300], 0 );
	//地震瓦礫設置ﾌﾗｸﾞ
	app.lif_thw_flg = 0;
    
	app.mst_eve_cnt =  app.mst_eve_suc = (sbyte)0;
	for( int i = 0; i < 20; i++ ){
		app.mst_eve_pat[i] = 0;
	}
	
	for( int i = 0; i < 10; i++ ){
		app.brk_hit_atr[i] = app.brk_hit_cnt[i] = (sbyte)0;
	}
	
	for( int i = 0; i < 100; i++ ){
		app.worp_flg[i] = 0;
	}
	
	app.scr_hensu[84] = -1;
	
	app.bk_talk_id = -1;
	app.now_hit_worp_idx = -1;
	app.now_hit_chr_num = -1;
	app.worpMukiSub = -1;
	app.worpPosXSub = app.worpPosYSub = -1;
	app.worpPosAddX = app.worpPosAddY = 0;

	ply_npc_init(app);

	app.worp_name_bk = -1;
	app.worp_bit_bk = -1;

	//ワープ時の予定座標
	ply_next_pos_init( app );

    //プレイヤー用ズレ判定の座標
    app.yuka_dam_posx = -1;
    app.yuka_dam_posy = -1;
    app.yuka_dam_ptn = -1;
    // A pending value in scr_hensu[1082..1084] is copied into the yuka_dam fields, and 1082 is
    // zeroed so it is taken only once.
    if( app.scr_hensu[1082] > 0 ){
        app.yuka_dam_posx = app.scr_hensu[1083];
        app.yuka_dam_posy = app.scr_hensu[1084];
        app.yuka_dam_ptn = app.scr_hensu[1082];
        app.scr_hensu[1082] = 0;
    }

    //マップイベント中で削除できなかった描画キャラクタがいないか確認
    if( app.gchr_talk_id != -1 ){
        app.gchr_talk_flg[app.gchr_talk_id] = -1;
        app.gchr_talk_id = -1;
    }

    return;
}
//initの一部(全適用)
void gctrl_game_init( GameLib app ){
	// Resets a few values used across the game; not called from gctrl_gchr_init.
	app.mst_lok_fall = 0;
	app.map_png_num = -1;

	//----------------------------------
	//ゲーム進行上足りないところを補うものを集めた
	//どこに配置しても影響がないところをピックアップ
	//----------------------------------
	app.worpMuki2 = 3;
	app.local_map_jmp = 0;
    app.chr_make_pos_typ = 0;
}

//ゲーム開始時のプレイヤー生成処理
void gctrl_play_make( GameLib app, int num ){
    int posx = app.gchr_x[num];
    int posy = app.gchr_y[num];
    // chr_make_pos_typ 1 is set by worp_char_make_set. The warp position is used once, because the
    // type is reset to 0 right after.
    if( app.chr_make_pos_typ == 1 ){
        posx = app.worpPosX;
        posy = app.worpPosY;
    }
    app.chr_make_pos_typ = 0;

	//-------------------------------------------------
	//設置位置はマス目調整する
	//-------------------------------------------------
	posx = ( posx / KEY_DIR_3 ) * KEY_DIR_3;
	// Integer division snaps the position down to a multiple of KEY_DIR_3 (toward zero for
	// negatives).
	posy = ( posy / KEY_DIR_3 ) * KEY_DIR_3;
	
	// The current, old, object and spawn positions all start at the same snapped point.
	app.gchr_old_x[num] = app.gchr_object_x[num] = app.gchr_x[num] = app.gchr_make_x[num] = (short)posx;
	app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = app.gchr_make_y[num] = (short)posy;
	
	//セーブの都合上ここで主人公はマップイベントを必ず設置
	if( num == app.plyIdx ){
        // For the player, ply_sub_num is set to 149 on every spawn.
        app.ply_sub_num = ( 149 );
    }

	//ワープ後の主人公入力座標をここで設置
	app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
	// Stored as 16.16 fixed point: x = 3 gives 196608.
	app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
	app.ply_fmov_muki[num] = app.gchr_muki[num];

	//-----------------------------------------------
	//送りキャラ 座標を共有ﾜｰｸに書き出し
	//-----------------------------------------------
	int flag = ( ( app.scr_hensu[ 299 ] ) & 63) << 2 | ( (app.scr_hensu[ 300 ] ) );
	// Packs map numbers as (scr_hensu[299] & 63) << 2 | scr_hensu[300]: 5 and 2 give 22. The three
	// arrays start 2 apart, so num 0 and 1 fit without overlap.
	app.scr_hensu[(1464)+num] = (short)flag;
	app.scr_hensu[(1466)+num] = app.gchr_x[num];
	app.scr_hensu[(1468)+num] = app.gchr_y[num];
    
    return;
}

//ワープ時のプレイヤー座標設置
void gctrl_play_pos_set( GameLib app, int num ){
    // Only characters 0 and 1 are handled; any other num does nothing. The same applies in
    // gctrl_play_muki_set.
    if( num < 2 ){
	    app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
	    app.ply_fmov_y[num] = app.gchr_y[num] * 65536;

        //移動予定PLY高さ取得はNPCの動く先になるため使えない
        gchr_hig_get( app, num, app.gchr_x[num], app.gchr_y[num] );
    }
    return;
}

//ワープ時のプレイヤーの向き設置
void gctrl_play_muki_set( GameLib app, int num ){
    if( num < 2 ){
	    app.ply_fmov_muki[num] = app.gchr_muki[num];
    }
    return;
}
///ワープ用キャラ制限用メッセージに関するデータ書込
void worp_char_make_set( GameLib app ){
	//プレイヤーを配置していないスキップ用配置処理を呼び出し出来るようにする
	//マップイベント２２種Ｎｏ６の登録が必要
    app.chr_make_pos_typ = 1;
	GSYS.route_ctrl_init( 1 );
    ply_next_pos_init( app );

    return;
}


//x/y/向きが同じもしくは逆か 向きで座標をずらす移動修正情報を取得
short muki_pos_get2( GameLib app, int cod, short pos, sbyte muki, int size ){
    // If muki's low bit equals cod, muki 0 and 3 add size and muki 1 and 2 subtract it. Otherwise
    // pos moves only when bit 4 is set: it subtracts if bit 2 is clear and adds if set. Example:
    // cod 0, muki 2 → subtract.
    if( ( muki & 0x1 ) == cod ){
        if( ( (muki+1) & 0x2 ) == 0 ){
            pos += (short)size;
        }
        else{
            pos -= (short)size;
        }
    }
    else{
        if( ( muki & 0x4 ) != 0 ){
            if( ( muki & 0x2 ) == 0 ){
                pos -= (short)size;
            }
            else{
                pos += (short)size;
            }
        }
    }
    return pos;
}

//絶対距離取得
//絶対距離で計算
int sub_dis_get2( GameLib app, int x1, int y1, int x2, int y2 ){
	// Manhattan distance; the order of each pair does not matter: (1,5) to (4,1) gives 3 + 4 = 7.
	int x = x1 - x2;
	if( x < 0 ){
		x *= -1;
	}
	int y = y2 - y1;
	if( y < 0 ){
		y *= -1;
	}
	return x + y;
}

//数値から向きを設定
void chr_spd_set( GameLib app, int num, short deg, int spd ){
	// Speed times cosine and sine of deg, combined through mulFX. The y part is negated and stored
	// as a short. tama_spd_set works the same way.
	app.gchr_spd_x[num] = ( mulFX( app, spd, cos_get( deg ) ) );
	app.gchr_spd_y[num] = (short)( mulFX( app, spd, sin_get( deg ) ) * -1 );
}
//数値から向きを設定
void tama_spd_set( GameLib app,int num,short deg,int sped ){
	app.tama_spd_x[num] = ( mulFX( app, sped, cos_get( deg ) ) );
	app.tama_spd_y[num] = (short)( mulFX( app, sped, sin_get( deg ) ) * -1 );
}

//TAMA作成の作業部

//タライ作成
int tama_make( GameLib app ){
	// Only slot 0 is searched, so there is at most one projectile. Returns -1 while it is in use.
	// Otherwise every field is reset, tama_flg is set to 1 and the slot number is returned.
	int i;
	int new_no = -1;
	//フラグが落ちているTAMAを探す。
	for( i = 0; i < 1; i++ ){
		if( app.tama_flg[i] == 0 ){
			new_no = i;
			break;
		}
	}
	if( new_no != -1 ){
		//時限爆弾データ設置
		app.tama_near_search_cnt[new_no] = 0;
		app.tama_near_search_deg[new_no] = -1;
		app.tama_lv[new_no] = 0;
		app.tama_flg[new_no] = 1;
		app.tama_next[new_no] = 0;
		app.tama_tim[new_no] = 0;
		app.tama_sch[new_no] = -1;
		app.tama_ofs_chr[new_no] = -1;
		app.tama_img[new_no] = 57;
		app.tama_zan_pat[new_no] = -1;
		app.tama_zan_pat2[new_no] = -1;
		app.tama_zof_x[new_no] = 0;
		app.tama_zof_y[new_no] = 0;
		app.tama_deg_add[new_no] = 0;
		app.tama_blink[new_no] = 0;
		app.tama_height[new_no] = 0;
		app.tama_map_not_hit_cnt[new_no] = 1;
		app.tama_efe[new_no] = 99;
		app.tama_img_pat_base[new_no] = 0;
		app.tama_wait[new_no] = 0;
		app.tama_life_cnt[new_no] = 0;
		app.tama_make_chr[new_no] = 0;//ファイヤーボール作成者
		app.tama_alpha[new_no] = 100;
		app.tama_zoom[new_no] = 100;
		app.tama_search_wait[new_no] = 0;
		app.tama_search_dis[new_no] = 0;
		app.tama_data[new_no] = 0;
	}
	return new_no;
}

//タライ作成
int time_tama_make( GameLib app, short posX, short posY, short sizX, short sizY, short str, short tim, int flg ){
	int no = tama_make( app );
	if( no != -1 ){
		// Positions are stored multiplied by KEY_DIR_20, while the height is looked up at cell
		// (posX / 60, posY / 60).
		app.tama_x[no] = posX * KEY_DIR_20;
		app.tama_y[no] = posY * KEY_DIR_20;
		app.tama_size_x[no] = sizX;
		app.tama_size_y[no] = sizY;
		app.tama_str[no] = str;
		app.tama_height[no] = (sbyte)( app.map_dat_height[posX/60][posY/60] & KEY_DIR_3 );
		app.tama_spd[no] = app.tama_spd_x[no] = app.tama_spd_y[no] = 0;
		app.tama_tim[no] = tim;
		// ORed onto the 1 that tama_make set, so that bit stays on.
		app.tama_flg[no] |=  (flg | KEY_DIR_4 | 2 | KEY_DIR_20);
		app.tama_near_search_cnt[no] = 1;
		app.tama_near_search_deg[no] = -1;
	}
	return no;
}


void draw_chr( GameLib app, int idx, int x, int y , int pat, int pri ){
    // Shortcut with alpha 100 and zoom 100.
    draw_chr_sub( app, idx, x, y, pat, pri, 100, 100 );
    return;
}
void draw_chr_center( GameLib app, int idx, int x, int y , int pat, int pri, int alpha, int zoom ){
    int sizeX, sizeY;
    // Each pattern has 4 entries in chr_ptn: source x and y, then half width and half height.
    int patCode = pat * 4;
    
	//グラフィック描画
	sizeX = ( chr_ptn[patCode+2] & 0xFF ) * 2;
	sizeY = ( chr_ptn[patCode+3] & 0xFF ) * 2;
    // Moves the top-left corner so (x, y) becomes the centre: a half width of 16 gives 32 px and x
    // -= 16.
    x -= ( sizeX / 2 );
    y -= ( sizeY / 2 );
    draw_chr_sub_sub( app , idx, x , y , pat , pri, alpha, zoom, zoom, 0 );
    return;
}
void draw_chr_sub( GameLib app, int idx, int x, int y , int pat, int pri, int alpha, int zoom ){
    draw_chr_sub_sub( app , idx, x , y , pat , pri, alpha, zoom, zoom, 0 );
    return;
}

//指定キャラクタ描画関数 内部処理 オフセット処理
void draw_chr_sub_sub( GameLib app, int idx, int x, int y , int pat, int pri, int alpha, int zoomX, int zoomY, int zoomFlg ){
	// Clips the pattern to the view, applies the screen offset, adjusts the position for zoom,
	// then queues one sprite. Nothing is queued for idx -1, a missing image or a visible part of 1
	// px or less.
	int szx,szy;
	//パターン情報から指定した座標にキャラクタを描画する
	//idx         : キャラクタを識別する番号
	//x           : キャラクタの描画するx座標
	//y           : キャラクタの描画するy座標
	//pat         : パターン番号
	//pri         : 描画優先度
	int disp_y;
	int step_x,step_y;
	int dofx= app.chr_disp_off_x;
	int dofy = app.chr_disp_off_y;
	int cxx,cxy;
	disp_y = app.draw_chr_line;
	
	// Priority below -10000 becomes -1. Priority 0 sorts by y; positive values get 0x2400 added.
	// Negatives from -10000 to -1 pass unchanged.
	if( pri < -10000 ){
		pri = -1;
	}
	else if( pri >= 0 ){
		if( pri == 0 ){
			pri = y;
		}
		else{
			pri += 0x2400;//9216;
		}
	}
	//パターン情報の位置
	pat *= 4;
	
	szx = chr_ptn[pat+2] * 2;
	step_x = 0;
	//カスタムズームがONＯＦＦ onでクリップしない
	//画面幅を超える場合右端で丸める
	if( zoomFlg == 0 ){
		// Right edge clipped to scr_put_dot_size_x. A left overhang is trimmed with step_x: x =
		// -10 and width 40 give step_x 10, x 0 and 30 px drawn.
		if( x + szx > app.scr_put_dot_size_x ){
			szx = app.scr_put_dot_size_x - x;
			if( szx <= 0 ){
				return;
			}
		}
		//画面左を超える場合左端で丸める
		else if( x + szx <= 0 ){
			return;
		}
		step_x = 0;
		if( x < 0 ){
			step_x = 0 - x;
			x = 0;
		}
	}
	
	szy = chr_ptn[pat+3] * 2;
	step_y = 0;
	//画面下を超える場合下端で丸める
	if( zoomFlg == 0 ){
		// The bottom is clipped at draw_chr_line, not at the screen height.
		if( y + szy > disp_y ){
			szy = disp_y - y;
			if( szy <= 0 ){
				return;
			}
		}
		//画面上を超える場合上端で丸める
		else if( y + szy <= 0 ){
			return;
		}
		
		step_y = 0;
		if( y < 0 ){
			step_y = 0 - y;
			y = 0;
		}
	}
	// The offset is added after clipping, so clipping works in view coordinates.
	x += app.scr_ofs_x;
	y += app.scr_ofs_y;

	//ズームが100以外なら座標をずらす
	if( zoomX < 100 || zoomY < 100 ){
		// A zoom below 1 draws nothing. Below 100, the clipped sprite keeps its horizontal centre
		// and bottom edge: width 40, step 0 and zoom 50 give x + 20 - 10 = x + 10.
		if( zoomX < 1 || zoomY < 1 ){
			return;
		}
		//クリップ時はステップずらしてはいけない
		if( zoomFlg == 0 ){
			x = x + szx/2 - ( szx/2 - step_x ) * zoomX/100;
			y = y + szy - ( szy - step_y ) * zoomY/100;
		}
	}
	if( step_x >= 0 && step_y >= 0 && (szy-step_y) > 1 && (szx-step_x) > 1 ){ 
		if( idx != -1 ){
			if( shared_data.all_img[idx] != -1 ){
				// Source coordinates and sizes are in half units, so doubled sizes and pixel steps
				// are halved here; zoom is passed doubled.
				cxx = (chr_ptn[pat] * 2 + step_x + dofx) / 2;
				cxy = (chr_ptn[pat+1] * 2 + step_y + dofy) / 2;
				SprReqSub( (shared_data.all_img[idx] ) , x , y , cxx , cxy , (szx-step_x)/2 , (szy-step_y)/2 , 0 , 0 , zoomX*2, zoomY*2, 0 ,  pri ,0,alpha,100);
			}
		}
	}
    return;
}
}
