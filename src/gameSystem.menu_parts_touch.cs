/*
 * Provides menu and touch helpers for the game system. Menu items, buttons, status icons and
 * scroll bars are drawn, and each registers its tap rectangle through sys_key_req. The bar helpers
 * map an analog touch coordinate onto a list's first visible index. Images are loaded or deleted
 * for party slots kept in scr_hensu from 269. For movement, touch_pos_chg_key turns a touch into a
 * 60-pixel grid cell, asks GSYS for a route point and stores it with ply_next_pos_set.
 * ply_next_pos_key_get then turns the stored app.ply_next_* state into a direction key bitmask
 * each frame, and ply_next_pos_init resets that state.
 */
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Draws one battle menu item chosen by menu_item and registers its tap rectangle when key_req
	/// is nonzero. Items 0, 1, 2, 3, 8, 9 and 23 have their own branches. Every other item goes
	/// through the minfo table. menu_item must be 0..35 because minfo has 36 rows.
	/// </summary>
	void menu_ckpt_item_draw( GameLib app, int menu_item,
    int x, int y, int menu_item_type,
    int menu_item_sel, int key_req )
   {
        int up;
        // tinfo is indexed by menu_item_type, so that value must be 0..5, and -1 means no
        // background pattern. Each minfo row holds the pattern for selection bit 0 clear, the
        // pattern for bit 0 set, and an index into the soft key label tables, with -1 meaning
        // none.
        int[] tinfo = { -1, -1, -1, -1, -1, -1 };
        /* バトル */
        int[][] minfo = new[] {
        /* ITEM_TYPE0,     ITEM_TYPE1,            key            */
           new int[]{406,    (406),              (-1)},    /*0*/
           new int[]{-1,     (-1),               (-1)},
           new int[]{339+36, (339+36),           (-1)},
           new int[]{406,    (406),              (-1)},

           new int[]{320+36, (320+36),           (-1)},
           new int[]{353+36, (353+36),           (-1)},
           new int[]{300,    (300),              (-1)},
         
           new int[]{-1,     (-1),               (-1)},
           new int[]{414,    (414),              KEY_DIR_0},
           new int[]{414,    (414),              KEY_DIR_1},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},
           new int[]{-1,     (-1),               (-1)},    /*35: right soft key 5 (cock_waku_draw)*/
      };
    /* 0:戦闘開始 1:アイテム枠 */
      
    int e = 100;
    // e is the alpha percent given to the faded items (1, 2 and 23). It comes from the cockpit
    // draw alpha.
    if ( app.cock_half_wait < KEY_DIR_28 ) 
    {
      e = app.cock_draw_alpha;
    }
    else
    {
      if ( app.cock_draw_alpha != 100 ) 
      e = app.cock_draw_alpha;
    }
    // Scales the alpha by a saved percentage setting; for example alpha 80 with a setting of 50
    // gives 80*50/100 = 40.
    e = e * app.sys_save[KEY_DIR_SC_UP] / 100;
    // Items 0 and 3 are drawn fully opaque whatever e is, and their tap area is the unscaled
    // pattern size.
    if      ( menu_item == 0 || menu_item == 3 ) /* 戦闘開始/脱出*/
    {
        draw_ptn_sub2( app, minfo[menu_item][0], x, y, 100, 100, 0, 100, 100, 0,0,0,0,0,0);
        __setColor( app, 0xFFFFFF );
        setHutiColor( app, 0 );
        int width = get_ptn_width(app, minfo[menu_item][0]);
        int height = get_ptn_height(app, minfo[menu_item][0]);;
        if( key_req != 0 )
        {
            // The rectangle x, y, width, height is registered for key_req. Every call in this
            // method passes the trailing 1, 2.
            sys_key_req( key_req, x, y, width, height, 1,2); 
        }
    }
    else if ( menu_item == 23 ) /* はんげき */
    {
        int dAlpha = e;
        // Draws pattern 124 at 70% scale, shifted 8 pixels left plus disp_size_ofs. The tap
        // rectangle is scaled the same way, so a 100-pixel-wide pattern yields a 70-pixel-wide
        // area.
        draw_ptn_sub2( app, 124, x-8+disp_size_ofs, y, 70, 70 , 0, dAlpha, 100, 0,0,0,0,0,0);
        if( key_req != 0 )
        {
            sys_key_req( key_req, x-8+disp_size_ofs, y, get_ptn_width(app, 124)*70/100, get_ptn_height(app, 124)*70 /100, 1,2); 
        }
    }
    else if ( menu_item == 2 ) /* にげる */
    {
        // Scales the pattern by KEY_DIR_ANA_ALL percent and offsets it by -8 on both axes. The tap
        // rectangle uses the same scale and offset so it matches what is shown.
        draw_ptn_sub2( app, minfo[menu_item][0], x-8+disp_size_ofs, y-8, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL , 0, e, 100, 0,0,0,0,0,0);
        if( key_req != 0 ) 
        {
            sys_key_req( key_req, x-8+disp_size_ofs, y-8, get_ptn_width(app, minfo[menu_item][0])*KEY_DIR_ANA_ALL/100, get_ptn_height(app, minfo[menu_item][0])*KEY_DIR_ANA_ALL/100, 1,2); 
        }
    }
    else if ( menu_item == 9 || menu_item == 8) /* BP入れ替え */
    {
        // Items 8 and 9 draw pattern 414 with the soft key label from minfo column 2. The japan
        // flag picks drawString_sub with sftKeyTbl or drawString_bunkatu with e_sftKeyTbl.
        draw_ptn_sub2( app, 414, x+KEY_DIR_0, y, 100, 100, 0 ,100, 100, 0,0,0,0,0,0);
        __setColor( app, 0xFFFFFF );
        setHutiColor( app, 0 );
        if( japan )
          drawString_sub( app, sftKeyTbl[minfo[menu_item][2]], x+KEY_DIR_ANA_ALL , y+KEY_DIR_16, 5 );
        else
          drawString_bunkatu( app, e_sftKeyTbl[minfo[menu_item][2]], x+KEY_DIR_ANA_ALL , y+KEY_DIR_16, 5 );
 
        if( key_req != 0 ) 
        {
            // The tap width is 130% of the pattern width, so the area reaches past the pattern to
            // cover the label.
            sys_key_req( key_req, x, y,get_ptn_width(app, 414)*130/100, get_ptn_height(app, 414) , 1,2); 
        }
    }
    else if ( menu_item == 1) /* アイテム入れ替え */
    {
        // Item 1 registers key 8 whatever key_req is. The rectangle starts 10 pixels left and 4 up
        // and is 8 pixels larger than the 70% pattern size.
        draw_ptn_sub2( app, 125, x, y, 70, 70 , 0, e, 100, 0,0,0,0,0,0);
        sys_key_req( 8, x-10,y-4,
              get_ptn_width(app, 125)*70/100+8, get_ptn_height(app, 125)*70/100+8 , 1,2); 
    }
    else
    {
        // If neither a tinfo nor a minfo pattern exists, width and height stay 0, and a nonzero
        // key_req still registers a zero-size rectangle.
        int width =0, height =0;
        if( tinfo[menu_item_type]  >= 0 )
        {
            draw_ptn( app, tinfo[menu_item_type], x, y  );
            width  = get_ptn_width(app, tinfo[menu_item_type]);
            height = get_ptn_height(app, tinfo[menu_item_type]);
        }
        // The lowest bit of menu_item_sel picks column 0 or column 1 of the row.
        if( minfo[menu_item][menu_item_sel&1]  >= 0 )
        {
            draw_ptn( app, minfo[menu_item][menu_item_sel&1], x, y  );
            if( minfo[menu_item][2] >= 0 )
            {
                __setColor( app, 0xFFFFFF );
                setHutiColor( app, 0 );
                if( japan ) drawString_sub( app, sftKeyTbl[minfo[menu_item][2]] , x+KEY_DIR_ANA_ALL , y+KEY_DIR_16, 5 );
                else        drawString_bunkatu( app, e_sftKeyTbl[minfo[menu_item][2]] , x+KEY_DIR_ANA_ALL , y+KEY_DIR_16, 5 );
            }
        
            // The registered size comes from the minfo pattern when one is drawn; otherwise it
            // comes from the tinfo pattern.
            width  = get_ptn_width(app, minfo[menu_item][menu_item_sel&1]);
            height = get_ptn_height(app, minfo[menu_item][menu_item_sel&1]);        
        }
        
        if( key_req != 0 ) 
        {
               sys_key_req( key_req, x, y,
              width, height, 1,2); 
        }
    }
    }
	/// <summary>
	/// all_ptn holds four ints per pattern, with the width at offset 2, so pattern 10 reads
	/// all_ptn[42]. all_idx maps the pattern to its image slot, and the result is 0 when that slot
	/// in shared_data.all_img is -1.
	/// </summary>
	int get_ptn_width(GameLib app, int ptn)
	{
	    int p;
	    int idx;
	    int ret = 0;
	    
	    p   = ptn * 4;
	    idx = app.all_idx[ptn];

        // ptn番号に対応するイメージが無いなら
        if(shared_data.all_img[idx] == -1)
        {
             return ret;
        }
        return app.all_ptn[p+2];
    }

    /// <summary>
    /// Reads the same four-int record as get_ptn_width, but the height is at offset 3. It also
    /// returns 0 when the pattern's image slot is -1.
    /// </summary>
    int get_ptn_height(GameLib app, int ptn)
    {
	    int p;
	    int idx;
	    int ret = 0;
	    
	    p   = ptn * 4;
	    idx = app.all_idx[ptn];
	    
        // ptn番号に対応するイメージが無いなら
        if(shared_data.all_img[idx] == -1)
        {
             return ret;
        }
        return app.all_ptn[p+3];
    }

    /// <summary>
    /// Draws a window and, if key_req is nonzero, registers the same rectangle as a tap area.
    /// sys_key_req_hosei_flg is 0 during that call and is left at 1 afterwards, whatever it was
    /// before.
    /// </summary>
    void draw_win_cur_area( GameLib app,
    		int x, int y, int wh, int ht,
    		int mode, long key_req )
    {
        window_draw3( app, x, y, wh, ht, mode );
        if( key_req != 0)
        {
            app.sys_key_req_hosei_flg=0;

            sys_key_req( (int)key_req, x, y, wh, ht, 1, 2 );

            app.sys_key_req_hosei_flg=1;
        }
    }
    /// <summary>
    /// Draws up to two status icons in a row and returns how many were drawn (0, 1 or 2). scale is
    /// a percent applied to both axes.
    /// </summary>
    int sys_stat_ico_draw_sub( GameLib app, int x, int y,
                               int stat, int mode, int scale )
    {
      int idx=0;
      
      if( (stat & SYS_KEY_BUTTON_OFF) != 0 ) idx++;
      if( (stat & SYS_KEY_BUTTON_MOVE_END) != 0 ) idx++;
      
      int x1 = x;
      int y1 = y;
      // The second icon moves right by 14 pixels in mode 0 and by 28 otherwise. It moves only when
      // the first icon was drawn; otherwise it takes the first icon's place.
      if( (stat & SYS_KEY_BUTTON_OFF) != 0 )
      {
         draw_ptn_sub( app, 219, x1, y1, scale, scale ,0);
         if ( mode==0 )
             x1 += 14;
         else
             x1 += 28;
             
      }
      if( (stat & SYS_KEY_BUTTON_MOVE_END) != 0 )
      {
         draw_ptn_sub( app, 220, x1, y1, scale, scale , 0);
      }
      
      return idx;
    }

    /// <summary>
    /// Returns the index of the first sc_key_tbl entry sharing any bit with key, or -1 when none
    /// does, which includes key 0.
    /// </summary>
    int get_sc_key_idx( long key )
    {
        int i;
        int idx = -1;

        for( i=0; i<sc_key_tbl.Length; i++ )
        {
            if( (key & sc_key_tbl[i]) != 0 )
            {
                idx = i;
                break;
            }
        }

        return idx;
    }

    /// <summary>
    /// ORs keyCnt consecutive sc_key_tbl masks, starting at keySta - KEY_DIR_0. keySta must be at
    /// least KEY_DIR_0 and the range must fit in the table. A keyCnt of 0 or less gives 0.
    /// </summary>
    long tap_key_get( int keySta, int keyCnt )
    {
        long key = 0;

        keySta -= KEY_DIR_0;

        for( int i=keySta; i<keySta+keyCnt; i++ )
        {
            key |= sc_key_tbl[i];
        }

        return key;
    }

    /// <summary>
    /// Masks trg to the range's keys and converts the first hit into an offset inside the range,
    /// from 0 to keyCnt-1. With no hit, the -1 from get_sc_key_idx becomes -1-(keySta-KEY_DIR_0).
    /// So any negative result means no key in the range was pressed.
    /// </summary>
    int get_tap_key_idx( long trg, int keySta, int keyCnt )
    {
        int idx = get_sc_key_idx(trg & tap_key_get(keySta, keyCnt)) - (keySta - KEY_DIR_0);

        return idx;
    }

    /// <summary>
    /// monster_image_size stores two values per entry. size_flg 1 selects the second value and any
    /// other flag the first, so idx 3 with flag 1 reads index 7.
    /// </summary>
    int get_mon_image_size( int idx, int size_flg )
    {
        int num = 0;

        if( size_flg == 1 )
        {
            num = 1;
        }
 
        return monster_image_size[idx*2+num];
    }

    /// <summary>
    /// Uses the same two-per-entry layout as get_mon_image_size, but reads image_file_size.
    /// </summary>
    int get_sys_image_size( int idx, int size_flg )
    {
        int num = 0;

        if( size_flg == 1 )
        {
            num = 1;
        }

        return image_file_size[idx*2+num];
    }

    /// <summary>
    /// Loads four images from "set1" into slots 23, 24, KEY_DIR_MENU and KEY_DIR_ASTER, each with
    /// its own pattern table and arguments. menu_bup_img_reset repeats these exact calls per slot.
    /// </summary>
    void menu_bup_img_set( GameLib app )
    {
        image_ptn_set_name_png( app, "set1", 23, st_bup00_ptn, 440, 0,  KEY_ALL_WORK_IDX );
        image_ptn_set_name_png( app, "set1", 24, st_bup01_ptn, 451, 1,  KEY_ALL_WORK_IDX );
        image_ptn_set_name_png( app, "set1", KEY_DIR_MENU, st_bup02_ptn, 462, 14, KEY_ALL_WORK_IDX );
        image_ptn_set_name_png( app, "set1", KEY_DIR_ASTER, st_bup03_ptn, 473, 3,  KEY_ALL_WORK_IDX );
    }

    /// <summary>
    /// Party slots 4 and 5 (scr_hensu[273] and [274]) each name an image by index into img_id, and
    /// that image is deleted. A negative value skips the slot. Any value found must be below 7, the
    /// length of img_id.
    /// </summary>
    void menu_bup_sub_img_del( GameLib app )
    {
        int[] img_id = { 23,24,KEY_DIR_MENU,KEY_DIR_ASTER,KEY_SENSOR_INIT,KEY_DIR_ALL,KEY_DIR_MAX };

        int start_idx = 4;
        int end_idx = start_idx + 2;

        for( int i=start_idx; i<end_idx; i++ )
        {
            int num = app.scr_hensu[269+i];

            if( num >= 0 )
            {
                image_delete( app, img_id[num] );
            }
        }
    }

    /// <summary>
    /// Reloads the images of party slots 4 and 5 with the same arguments as menu_bup_img_set, so it
    /// pairs with menu_bup_sub_img_del. Values outside 0..3 load nothing.
    /// </summary>
    void menu_bup_img_reset( GameLib app )
    {
        int start_idx = 4;
        int end_idx = start_idx + 2;

        for( int i=start_idx; i<end_idx; i++ )
        {
            int num = app.scr_hensu[269+i];

            switch( num )
            {
            case 0:
                image_ptn_set_name_png( app, "set1", 23, st_bup00_ptn, 440, 0, KEY_ALL_WORK_IDX );
                break;
            case 1:
                image_ptn_set_name_png( app, "set1", 24, st_bup01_ptn, 451, 1, KEY_ALL_WORK_IDX );
                break;
            case 2:
                image_ptn_set_name_png( app, "set1", KEY_DIR_MENU, st_bup02_ptn, 462, 14, KEY_ALL_WORK_IDX );
                break;
            case 3:
                image_ptn_set_name_png( app, "set1", KEY_DIR_ASTER, st_bup03_ptn, 473, 3, KEY_ALL_WORK_IDX );
                break;
            default:
                break;
            }
        }
    }
     void menu_bup_img_delete( GameLib app )
    {
    }

    /// <summary>
    /// Draws a pattern at scale percent on both axes and optionally registers a tap area. rgb_alpha
    /// above 100 is faked by drawing the pattern twice, as the existing comments describe.
    /// </summary>
    void draw_menu_icon_button( GameLib app, int ptn, int x, int y,
                           int scale, int key_req,
                           int alpha, int rgb_alpha, 
                           int ofx, int ofy, int ofw, int ofh )
    {
        if( rgb_alpha <= 100 )
        {
            // rgb_alpha 100以下ならそのまま透過
            draw_ptn_sub2( app, ptn, x, y,
                       scale, scale, 0, alpha, rgb_alpha, 0,
                       0,0,0,0,0 );
        }
        else
        {
            // rgb_alpha 100以上の場合は、
            // 100%と、100%以下の透明なものを重ねる方法で擬似的に加算的にする
            draw_ptn_sub2( app, ptn, x, y,
                       scale, scale, 0, alpha, 100, 0,
                       0,0,0,0,0 );
            // The overlay pass uses flag 4096 with 70 for both alpha values, on top of the opaque
            // first pass.
            draw_ptn_sub2( app, ptn, x, y,
                       scale, scale, 4096, 70, 70, 0,
                       0,0,0,0,0 );
        }

        if( key_req != 0 )
        {
            int up;
            // The tap rectangle is the scaled pattern size plus the offsets. For example, a width
            // of 40 at scale 150 with ofw 4 gives 64.
            int width = get_ptn_width(app, ptn) * scale / 100;
            int height = get_ptn_height(app, ptn) * scale / 100;
            sys_key_req( key_req, x+ofx, y+ofy,
                       width+ofw, height+ofh, 1, 2 ); 
        }
    }

    /// <summary>
    /// Reads the analog gauge touch coordinate for ana_key_idx: y in mode 0, x otherwise. It
    /// subtracts the bar start and screen offset and clamps the result to 0..dist. For example,
    /// touch 250, start 100 and dist 120 give 150, clamped to 120.
    /// </summary>
    int get_analog_item_bar_cur_pos( GameLib app,
                                     int start, int dist, int mode,
                                     int ana_key_idx )
    {
        int pos;

        if( mode == 0 )
        {
            pos = shared_data.analog_gage_y_w[ana_key_idx] - start - screen_ofy;
        }
        else
        {
            pos = shared_data.analog_gage_x_w[ana_key_idx] - start - screen_ofx;
        }

        if( pos < 0 )
        {
            pos = 0;
        }
        else if( pos > dist )
        {
            pos = dist;
        }

        return pos;
    }

    /// <summary>
    /// Draws a vertical scroll bar 14 pixels wide with a 2-pixel frame. s1 = all_ht - 63 is the
    /// knob's travel, so all_ht must exceed 63 for a positive range.
    /// </summary>
    void draw_item_bar_analog( GameLib app, int x, int y,
                               int all_ht, int base_ht, int disp_ht, int now_pos )
    {
        int s1;
        s1 = all_ht - 63;
 
        __setColor( app, 0xE8DAAB );
        _fillRect(       x,      y, 14, all_ht );
        __setColor( app, 0x000000 );
        _fillRect(    x+2,   y+2, 10, all_ht-4 );

        if( base_ht > disp_ht )
        {
            // Maps now_pos over the scrollable range through 16-bit fixed point. With all_ht 263
            // (s1 200), now_pos 50 and base_ht - disp_ht 100: 50*65535/100 = 32767, then
            // 32767*200/65535 = 99.
            int p1 = now_pos * 65535 / (base_ht - disp_ht);

            p1 *= s1;
            p1 /= 65535;
 
            __setColor( app, 0xFF0000 );
            // The height expression reduces to p1 + 14, so the red fill grows down toward the
            // knob.
            _fillRect( x+4,y+4,6,y + p1 - (y+4) + 24-6 );
             
            draw_ptn_sub( app, 414, x-12, y+p1, 80, 80, 0 );
            
            // The tap area is registered only while the list is scrollable. It is 63 pixels wide,
            // starts KEY_DIR_SC_DN above the bar and is 90 pixels taller than it.
            sys_key_req( KEY_DIR_ANA_ALL3, x-5, y-KEY_DIR_SC_DN,
                               63, all_ht+90, 1, 2 ); 
        }
        else
        {
            // When everything fits, the whole inner bar is red and no tap area is registered.
            __setColor( app, 0xFF0000 );
            _fillRect( x+4,y+4,6,all_ht-8 );
        }
    }
    /// <summary>
    /// Converts the analog touch position into idx_start, the first visible item, snapped to whole
    /// rows of retu items. dist, retu and next_dist must be nonzero.
    /// </summary>
    void analog_item_start_idx_move( GameLib app,
                                     int ana_key_idx,
                                     int start, int dist, int next_dist, 
                                     int mode,
                                     int list_max, int disp_max, int retu,
	         	                     ref int idx_start )
    {
        int pos;
        int list_dmy;

        pos = get_analog_item_bar_cur_pos( app, start, dist,mode, ana_key_idx );

        // Normalizes the clamped position to 0..65535 before scaling it to the list.
        pos = pos * 65535 / dist;

        // list_dmy counts items left over when disp_max minus one row is shown, and is floored at
        // 0.
        list_dmy = list_max - (disp_max-retu);
        if( list_dmy < 0 ) 
        {
            list_dmy = 0;
        }
        // Operators run left to right: rows, then pixels, then the fraction. Example: list_max 20,
        // disp_max 8, retu 2, next_dist 30 and pos 65535 give list_dmy 14, then 7*30*65535/65535 =
        // 210, then idx_start = 210/30*2 = 14.
        pos = list_dmy / retu * next_dist * pos / 65535;

        idx_start = pos / next_dist * retu;

        if( (idx_start+disp_max) > list_max )
        {
            // Past the end, list_max is rounded up to whole rows before disp_max is subtracted. In
            // the example, 14+8 > 20, so idx_start becomes (21/2)*2 - 8 = 12; list_max 21 would
            // give 22 - 8 = 14.
            idx_start = (((list_max+(retu-1))/retu)*retu) - disp_max;

            if( idx_start < 0 ) 
            {
                idx_start = 0;
            }
        }
    }

    /// <summary>
    /// Only the first two entries of stt1 and lv1 are tested. zoku keeps 2 unless a test sets it to
    /// that entry's index.
    /// </summary>
    int skill_zoku_get( int skill_no )
    {
        int i;
        int zoku = 2;

        int[] stt1 = new int[4];
        int[] lv1 = {7,7,0,5};

        for( i=0; i<2; i++ )
        {
            if( stt1[i] >= skill_no ) {
                if( (stt1[i]+lv1[i]) < skill_no ) {
                    zoku = i;
                }
            }
        }
  
        return zoku;
    }

    /// <summary>
    /// 9999 means leave that axis unchanged. Other values are stored as short in the first key
    /// display offset.
    /// </summary>
    void key_pos_chg( int ofx, int ofy )
    {
        if( ofx != 9999 )
        {
            shared_data.key_disp_ofs[0].ofsX = (short)ofx;
        }
        if( ofy != 9999 )
        {
            shared_data.key_disp_ofs[0].ofsY = (short)ofy;
        }
    }
    /// <summary>
    /// Stores x and y as low and high bytes in sys_save[200..203] and then writes sys_save through
    /// data_idx_save. For example, x 300 is stored as 44 and 1, and bits above 16 are lost.
    /// </summary>
    void key_pos_save( GameLib app, int x, int y )
    {
        app.sys_save[200] = (sbyte)(x);
        app.sys_save[201] = (sbyte)(x>>8);
        app.sys_save[202] = (sbyte)(y);
        app.sys_save[203] = (sbyte)(y>>8);
        data_idx_save( app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON );
    }
    
    /// <summary>
    /// Returns half of the view size minus 240 when pos is past the matching edge, and 0 otherwise.
    /// Directions 0 and 3 test pos &lt;= scroll - 60 on x and y. Directions 2 and 1 test pos &gt;=
    /// scroll + view size. For example, a view size of 480 gives 120.
    /// </summary>
    short view_in_hosei_get( GameLib app, short pos, sbyte muki )
    {
        short hosei;
        short limit;

        hosei = 0;

        switch( muki )
        {
		case 0:
            limit = (short)(app.scr_x - 60);
            if( pos <= limit )
            {
                hosei = (short)((app.scr_put_dot_size_x-240) / 2);
            }
            break;
        case 2:
            limit = (short)(app.scr_x + app.scr_put_dot_size_x);
            if( pos >= limit )
            {
                hosei = (short)((app.scr_put_dot_size_x-240) / 2);
            }
            break;

        case 3:
            limit = (short)(app.scr_y - 60);
            if( pos <= limit )
            {
                hosei = (short)((app.scr_put_dot_size_y-240) / 2);
            }
            break;
        case 1:
            limit = (short)(app.scr_y + app.scr_put_dot_size_y);
            if( pos >= limit )
            {
                hosei = (short)((app.scr_put_dot_size_y-240) / 2);
            }
            break;
        default:
            break;
        }

        return hosei;
    }

    void menu_stat_img_set( GameLib app, int chr )
    {
        // The existing comment notes slot 4 is the fourth of seven.
        image_delete( app, 4 ); // 最後に開いてたとこ(7つあるうちの4つ目)
        // Sets the 0xA0 bits over chr, so chr must fit in the low bits; chr 2 is stored as 0xA2.
        menu_stat_img_set_flg = (sbyte)( chr | 0xA0 );
    }

    /// <summary>
    /// Adds per-category bonuses from a character's active skills into base_per, which must hold at
    /// least 8 entries. Only the highest column-7 value per category counts, not the sum. tbl5
    /// entries 6 and 7 are never raised, so they add 0.
    /// </summary>
    void get_skill_per_up( GameLib app, int chr, int[] base_per )
    {
        int i;
        int j;
        int k;
        int up;

        int[] tbl1 = new int[4];
        int[] tbl2 = {0,1,14,3,4,5};
        int[] tbl3 = {0x380,0x388,0x390};
        int[] tbl4 = new int[3];
        int[] tbl5 = new int[8];

        int idx = 0;

        for( j=0; j<8; j++ )
        {
            tbl5[j] = 0;
        }

        for( i=0; i<KEY_ALL_WORK_IDX; i++ )
        {
            // Tests flag i+1 across the three scr_hensu entries starting at 602+chr*3. It also
            // requires skill category (column 2) to be in 0..5.
            if(       sint_bit_get( app, app.scr_hensu,
				          602+chr*3, 3, (i+1) )
	  	        != 0
	  	      && skill_data_tbl[i][2] >= 0
		      && skill_data_tbl[i][2] <= 5 )
            {
                // Finds the tbl2 slot whose value equals the category and raises tbl5 there to the
                // skill's column-7 value if that is larger.
                for( k=0; k<6; k++ )
                {
                    if( tbl2[k] ==  skill_data_tbl[i][2] )
                    {
                        if( tbl5[k] < skill_data_tbl[i][7] )
                        {
                            tbl5[k] = skill_data_tbl[i][7];
                            break;
                        }
                    }
                }
            }
        }

        for( j=0; j<8; j++ )
        {
           base_per[j] += tbl5[j];
        }
    }

    /// <summary>
    /// Searches the six party slots scr_hensu[269..274] and returns the first slot holding chr, or
    /// -1.
    /// </summary>
    int get_party_idx( GameLib app, int chr )
    {
        int i;
        int idx = -1;

        for( i=0; i<6; i++ )
        {
            if( app.scr_hensu[269+i] == chr )
            {
                idx = i;
                break;
            }
        }

        return idx;
    }

    /// <summary>
    /// Records a touch movement target. talk_id -3 clears all target fields, the saved touch and
    /// the route. -2 moves the target without changing the displayed marker or talk id. Other
    /// values also set the marker and talk id.
    /// </summary>
    void ply_next_pos_set( GameLib app, int x, int y, int talk_id )
    {
        if( talk_id == -3 )
        {
            app.ply_next_pos_x = -1;
            app.ply_next_pos_y = -1;
            app.ply_next_pos_start_x = -1;
            app.ply_next_pos_start_y = -1;
            app.ply_next_pos_old_x = -1;
            app.ply_next_pos_old_y = -1;
            app.ply_next_key_dir = -1;
            app.ply_next_pos_disp_x = -1;
            app.ply_next_pos_disp_y = -1;
            app.ply_next_hosei_x = -1;
            app.ply_next_hosei_y = -1;

            //座標保存初期化
            last_touch_pos_x[0] = last_touch_pos_y[0] = -1;

            GSYS.route_ctrl_init( 0 );
            return;
        }

        // Per-target setup runs only when no target exists yet.
        if( app.ply_next_pos_x == -1 )
        {
            // Positions are snapped to the 15-pixel step grid with a +3 bias. Example: x 33 gives
            // 36/15*15 = 30, and x 27 gives 30/15*15 = 30.
            app.ply_next_hosei_x = (short)(((app.gchr_x[app.plyIdx]+3)/15) * 15 );
            app.ply_next_hosei_y = (short)(((app.gchr_y[app.plyIdx]+3)/15) * 15 );
            // The start offset is measured from the player's position snapped to the 18-pixel tile
            // grid with a +3 bias. For example, player x 38 gives (41/18)*18 = 36, so a target of
            // 120 gives 84.
            app.ply_next_pos_start_x = (short)(x - ((app.gchr_x[app.plyIdx]+3)/18) * 18);
            app.ply_next_pos_start_y = (short)(y - ((app.gchr_y[app.plyIdx]+3)/18) * 18);

            int x1 = app.ply_next_pos_start_x;
            int y1 = app.ply_next_pos_start_y;

            if( x1 < 0 ) {
                x1 *= -1;
            }

            if( y1 < 0 ) {
                y1 *= -1;
            }

            // The larger offset picks the preferred axis: 0 means x first, 1 means y first, and
            // ties go to y.
            if( x1 > y1 ) {
                app.ply_next_key_dir = 0;
            }
            else {
                app.ply_next_key_dir = 1;
            }
            app.ply_next_key_dir_cnt = 0;
        }

        // Setting the same target again advances it to the next route point from
        // next_map_posi_ctrl, but only if a marker is displayed. It is then treated as -2 so the
        // marker and talk id stay.
        if( app.ply_next_pos_x == x && app.ply_next_pos_y == y )
        {
            if( app.ply_next_pos_disp_x != -1 )
            {
                Pnt.Point2D pos = new Pnt.Point2D(0, 0);

                pos = GSYS.next_map_posi_ctrl( app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx] );

                if( pos.x != -1 )
                {
                    x = pos.x;
                    y = pos.y;
                }
            }

            talk_id = -2;
        }
      
    
        app.ply_next_pos_x = (short)x;
        app.ply_next_pos_y = (short)y;

        if( talk_id != -2 )
        {
            app.ply_next_pos_disp_x = (short)x;
            app.ply_next_pos_disp_y = (short)y;
            app.ply_next_talk_id    = (short)talk_id;
        }
      }

    /// <summary>
    /// Resets every target field to -1 and ply_next_pos_key to 0, then resets the route with mode
    /// 0. Unlike the -3 path of ply_next_pos_set, it also clears talk_id but leaves last_touch_pos
    /// alone.
    /// </summary>
    void ply_next_pos_init( GameLib app )
    {
        app.ply_next_pos_x = -1;
        app.ply_next_pos_y = -1;
        app.ply_next_pos_start_x = -1;
        app.ply_next_pos_start_y = -1;
        app.ply_next_key_dir = -1;
        app.ply_next_pos_old_x = -1;
        app.ply_next_pos_old_y = -1;
        app.ply_next_pos_disp_x = -1;
        app.ply_next_pos_disp_y = -1;
        app.ply_next_talk_id    = -1;
        app.ply_next_pos_key    = 0;
        app.ply_next_hosei_x = -1;
        app.ply_next_hosei_y = -1;

        GSYS.route_ctrl_init( 0 );
    }

    /// <summary>
    /// Returns this frame's direction bitmask: 128 for -x, USER_KEY_BUTTON_MAX for +x, 1 for -y and
    /// 8 for +y. It first aligns the player to the 15-pixel correction point, then heads for the
    /// target. It returns 0 when there is nothing to do.
    /// </summary>
    int ply_next_pos_key_get( GameLib app )
    {
        Pnt.Point2D dpoint = new Pnt.Point2D(0, 0);

        int key;
        int spd;
        int work;
        int work2;
        int subx;
        int suby;

        int z_x = 0;//このままbugに見えるけどこれで良いらしい・・・
        int z_y = 0;

        subx = suby = 0;

        key = 0;
        spd = app.gchr_spd[app.plyIdx];

        //障害物で引っかかっている時
        if( app.ply_next_hosei_x != -1 && app.ply_next_hosei_y != -1 )
        {
            work  = app.ply_next_hosei_x - app.gchr_x[app.plyIdx];
            work2 = app.ply_next_hosei_y - app.gchr_y[app.plyIdx];

            subx = work;
            if( subx < 0 ) {
                subx *= -1;
            }

            suby = work2;
            if( suby < 0 ) {
                suby *= -1;
            }

            // During alignment, x is resolved before y and one axis moves at a time. A remaining
            // distance smaller than spd sets no bit; for example, spd 6 and work 4 give no key.
            // Only exact alignment clears the correction point.
            if( subx != 0 ) {
                if( work <= (-1) * spd ) {
                    z_x = -1;
                    key |= 128;
                }
                else if( work >= spd ) {
                    z_x = 1;
                    key |= USER_KEY_BUTTON_MAX;
                }
            }
            else if( suby != 0 ) {
                if( work2 <= (-1) * spd ) {
                    z_y = -1;
                    key |= 1;
                }
                else if( work2 >= spd ) {
                    z_y = 1;
                    key |= 8;
                }
            }
            else {
                app.ply_next_hosei_x = -1;
                app.ply_next_hosei_y = -1;
            }
        }
       
	    if( key != 0 ) return key;

        //最終座標ここから
		z_x = z_y = 0;
		
        // Movement toward the target starts only when no alignment key was produced.
        if( app.ply_next_pos_x != -1 && app.ply_next_pos_y != -1 )
        {
		    spd = app.gchr_spd[app.plyIdx];

            //開始地点落差
		    int sx = app.ply_next_pos_start_x;
		    int sy = app.ply_next_pos_start_y;

            //目標地点落差
		    int dx = app.ply_next_pos_x - app.gchr_x[app.plyIdx];
		    int dy = app.ply_next_pos_y - app.gchr_y[app.plyIdx];
		
		    if( sx < 0 ) {
		    	sx *= -1;
		    }
            if( sy < 0 ) {
		    	sy *= -1;
		    }

            //5回、位置が変わらなかったらとりあえず終了
		    if( (dx != 0 || dy != 0)
             && ( app.ply_next_pos_old_x == app.gchr_x[app.plyIdx])
             && ( app.ply_next_pos_old_y == app.gchr_y[app.plyIdx])
            ) {
                app.ply_next_key_dir = (short)(( app.ply_next_key_dir + 1 ) & 0x01);
                app.ply_next_key_dir_cnt ++;
                if( app.ply_next_key_dir_cnt >= 5 ) {
                    key = 0;
                    ply_next_pos_init( app );
                    return key;
                }
		    }
            else {
                app.ply_next_key_dir_cnt = 0;
            }

		    // Saves the current position for the next frame's stuck test.
		    app.ply_next_pos_old_x = app.gchr_x[app.plyIdx];
		    app.ply_next_pos_old_y = app.gchr_y[app.plyIdx];
		
		    subx = dx;
		    if(subx < 0) {
                subx *= -1;
            }

            suby = dy;
            if(suby < 0) {
                suby *= -1;
            }

            int sub_x = 0;
            int sub_y = 0;
		    //x方向に移動すべき場合
            if( (subx != 0) && (app.ply_next_pos_x >= 0) ) {
			    if(dx <= (-1) * spd) {
				    sub_x |= 128;
				    z_x = -1;
			    }
			    else if(dx >= spd){
			        z_x = 1;
				    sub_x |= USER_KEY_BUTTON_MAX;
			    }
		    }

            //y方向に移動べき場合
            if( (suby != 0) && (app.ply_next_pos_y >= 0) ) {
			    if( dy <= (-1)*spd ) {
                    z_y = -1;
				    sub_y |= 1;
			    }
                else if( dy >= spd ) {
				    z_y = 1;
				    sub_y |= 8;
			    }
		    }

    		//該当の方向への移動がすでに出来ない時
            if( sub_x != 0 && app.gchr_x[app.plyIdx]%18 == 0 && app.gchr_y[app.plyIdx]%18 == 0 ) {
                if( GSYS.easy_map_chk( app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx],
                                       z_x,
                                       0 ) == 0 ) {
                    sub_x = 0;
                }
            }

            //該当の方向への移動がすでに出来ない時
            if( sub_y != 0 && app.gchr_x[app.plyIdx]%18 == 0 && app.gchr_y[app.plyIdx]%18 == 0 ) {
                if( GSYS.easy_map_chk( app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx],
                                       0,
                                       z_y ) == 0 ) {
                    sub_y = 0;
                }
            }

		    // With no usable axis, the target is cleared and the final return gives 0.
		    if( sub_x == 0 && sub_y == 0 ) {
			    ply_next_pos_init( app );
		    }

            // The preferred axis is used first, and the other axis only as a fallback.
            if( app.ply_next_key_dir == 0 && sub_x != 0 ) {
                return sub_x;
            }

            if( app.ply_next_key_dir == 1 && sub_y != 0 ) {
                return sub_y;
            }

		    if( sub_x != 0 ) {
			    return sub_x;
		    }

            if( sub_y != 0 ) {
                return sub_y;
            }
		}

	    return key;
    }

    /// <summary>
    /// Runs each frame to turn touch input into movement. mjoy is the pad bitmask, passed by ref.
    /// It stays as given when it is nonzero, and when zero it is replaced by ply_next_pos_key_get's
    /// result.
    /// </summary>
    void touch_pos_chg_key( GameLib app, ref int mjoy, int spd )
    {
        int chr_idx;
        int x = -1, y = -1;
        int tx, ty;
        Pnt.Point2D dpoint = new Pnt.Point2D(0, 0);
        int idx = -1;

        int map_atr;

        chr_idx = app.plyIdx;

        // On tile-aligned positions, the current tile is recorded as the previous route tile.
        if( (app.gchr_x[app.plyIdx]%18 == 0) && (app.gchr_y[app.plyIdx]%18 == 0) )
        {
            GSYS.next_map_posi_set_old( app.gchr_x[app.plyIdx]/18, app.gchr_y[app.plyIdx]/18 );
        }

        app.ply_next_pos_key = 0;

        //座標取得
        if( flick_end_flg != 0 && touch_pos_x[0] == -1 )
        {
        	if( last_touch_pos_x[0] != -1 )
        	{
        		touch_pos_x[0] = last_touch_pos_x[0];
        		touch_pos_y[0] = last_touch_pos_y[0];
        	}
        }

        // && binds tighter than ||. The block runs when a stored zoom tap is pending at zoom 1, or
        // when a touch is active and no flick has started.
        if( layer_zoom[1] == 1 && zoom_tx != -1 || touch_pos_x[0] != -1 && flick_start_x [0] ==-1)
        {
            if( touch_pos_x [0] != -1 && flick_start_x [0] ==-1)
            {
                zoom_tx = zoom_ty = -1;
            }

         //Zoomした場合の移動補正
            if( zoom_tx != -1 && zoom_tx != 0 )
            {
                if( layer_zoom[1] == 1 )
                {
                    x = zoom_tx;
                    y = zoom_ty;
                    zoom_tx = -1;
                    zoom_ty = -1;

                    //wait初期化
                    app.ply_next_pos_set_wait = 0;
                    GSYS.route_key_wait = 0;
                }
            }
            else
            {
                // Undoes zoom around the screen center (480, 320), adds the scroll and snaps to
                // 60-pixel cells. For example, touch x 600 at zoom 2 with scr_x 0 gives 120/2+480
                // = 540, which snaps to 540.
                tx = touch_pos_x[0]-480;
                ty = touch_pos_y[0]-320;

                tx = (int)((float)tx / layer_zoom[1] + 480.0f);
                ty = (int)((float)ty / layer_zoom[1] + 320.0f);

                tx = tx + app.scr_x;
                ty = ty + app.scr_y;

                x = (tx/60) * 60;
                y = (ty/60) * 60;

                // While zoomed, the snapped cell is kept so it can be applied after zoom returns.
                if (layer_zoom[1] != 1f)
                {
                    zoom_tx = x;
                    zoom_ty = y;
                }
            }

            
            
            
            // idx classifies the tapped cell. It is a character index from the box or character
            // checks, 1000 plus a warp index, 9999 for a blocked cell while scr_flg[25] is set, or
            // -1 for none.
            map_atr=map_hit_get( app, chr_idx, x/60, y/60 );
            if( app.scr_flg[25] == 0 )
            {
                idx = chr_box_hit_chk( app, chr_idx, (short)(x/60*60), (short)(y/60*60) );
                if( idx == (-1) )
                {
                    idx = chr_hit_chk( app, chr_idx, (short)(x/60*60), (short)(y/60*60), 0 );//モンスター検索
                    if( idx < 0 )
                    {
                        if( idx < 0 )
                        {
                            // A cell whose attribute reaches atrWlk[1] gives no target index.
                            // Otherwise a warp found there is encoded as 1000 + its index.
                            if(map_atr >= app.atrWlk[1])
                            {
                                idx = (-1);
                            }
                            else
                            {
                                int ret = gctrl_worp_idx_search(app, chr_idx, (short)(x/60*60), (short)(y/60*60));
                                if( ret >= 0 )
                                {
                                    idx = 1000 + ret;
                                }
                            }
                        }
                    }
                    else
                    {
                        if( app.scr_hensu[299] == 0 )
                        {
                            if( idx == 1 )//宝箱
                            {
                                if( map_atr >= app.atrWlk[1] )
                                {
                                    idx = (-1);
                                }
                                else
                                {
                                    idx = (-1);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // While scr_flg[25] is set, character checks are skipped.
                if(map_atr >= app.atrWlk[1])
                {
                    idx = 9999;
                }
            }
            GSYS.next_map_old_set( app.gchr_x[app.plyIdx],app.gchr_y[app.plyIdx] );

            //ボタン抑制回数を満たしていない時
            if( app.ply_next_pos_set_wait <= 0 )
            {
                // Asks the route system for the next point toward the cell. The point is accepted
                // only when both coordinates are valid and no ply_next_pos_wait is pending.
                dpoint = GSYS.next_map_posi_get( app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], x, y, idx );

                if( dpoint.x != -1 && dpoint.y != -1 && app.ply_next_pos_wait == 0 )
                {
                    // A negative x marks a point that is used without a marker. Both coordinates
                    // are negated back, the target is set and the marker is cleared.
                    if( dpoint.x < 0 )
                    {
                        dpoint.x *= -1;
                        dpoint.y *= -1;

                        ply_next_pos_set( app, dpoint.x, dpoint.y, idx );

                        app.ply_next_pos_disp_x = -1;
                        app.ply_next_pos_disp_y = -1;
                    }
                    else
                    {
                        ply_next_pos_set( app, dpoint.x, dpoint.y, idx );
                    }

                    x = dpoint.x;
                    y = dpoint.y;

                    // Advances immediately to the following route step, if there is one, keeping
                    // the marker (-2).
                    dpoint = GSYS.next_map_posi_ctrl( app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx] );
                    if( dpoint.x != -1 )
                    {
                        ply_next_pos_set( app, dpoint.x, dpoint.y, -2 );
                    }

                    app.ply_next_pos_wait = 0;

                    //ボタン抑制回数セット
                    app.ply_next_pos_set_wait = 8;
                }
                else
                {
                    //保管している位置をｎｕｌｌにしているので、壊す時は余程補間位置など、理解してない限りムリ

                    touch_pos_x[0] = touch_pos_y[0]=
                    last_touch_pos_x[0] = last_touch_pos_y[0] = -1;
                }

            }
            // A pending ply_next_pos_wait resets the route and drops the current touch.
            if( app.ply_next_pos_wait != 0 )
            {
                GSYS.route_ctrl_init( 0 );
                touch_pos_x[0] = -1;
                touch_pos_y[0] = -1;
            }
        }
        
        // Runs when there is no target and the player is tile-aligned, or when the player stands
        // on the target.
        if( (app.ply_next_pos_x == -1 || app.ply_next_pos_y == -1) && 
            (app.gchr_x[app.plyIdx]%18 == 0 && app.gchr_y[app.plyIdx]%18 == 0) || 
             app.ply_next_pos_x == app.gchr_x[app.plyIdx] && app.ply_next_pos_y == app.gchr_y[app.plyIdx]
        )
        {
            dpoint = GSYS.next_map_posi_ctrl( app.gchr_x[app.plyIdx] , app.gchr_y[app.plyIdx] );
            
            if( dpoint.x != -1 )
            {
                // The route point is taken only if it differs from the tile the player occupies.
                if( dpoint.x != (app.gchr_x[app.plyIdx]/18*18) ||
                    dpoint.y != (app.gchr_y[app.plyIdx]/18*18)
                )
                {//本当に一つ前のマスの座標か調べる為
                    ply_next_pos_set( app, dpoint.x, dpoint.y, -2 );
                }
            }
            else
            {
                // With no further route point, -3 clears all movement state, including the saved
                // touch.
                ply_next_pos_set( app , dpoint.x , dpoint.y , -3);
            }
        }

        // Nonzero pad input, or a pending wait, cancels touch movement and resets the route with
        // mode 1.
        if( mjoy == 0 && app.ply_next_pos_wait == 0 )
        {
            mjoy = ply_next_pos_key_get( app );
        }
        else
        {
            if( app.ply_next_pos_x != -1 || app.ply_next_pos_y != -1 )
            {
                ply_next_pos_init( app );

                GSYS.route_ctrl_init( 1 );
            }
        }

        // With no target, the marker and talk id are cleared. Otherwise the key in use is kept in
        // ply_next_pos_key.
        if( app.ply_next_pos_x == -1 && app.ply_next_pos_y == -1 )
        {
            app.ply_next_pos_disp_x = -1;
            app.ply_next_pos_disp_y = -1;
            app.ply_next_talk_id    = -1;
        }
        else
        {
            app.ply_next_pos_key = mjoy;
        }
    }

    /// <summary>
    /// Clears the first KEY_DIR_ANA_ALL message history entries to "" with name index -1, and
    /// resets the write index to 0. Both arrays must hold at least that many entries.
    /// </summary>
    void msg_rireki_init( GameLib app )
    {
        for( int i=0; i<KEY_DIR_ANA_ALL; i++ )
        {
            app.scr_keep_msg[i] = "";
            app.scr_keep_name_idx[i] = -1;
        }
        app.scr_keep_msg_idx = 0;
    }


}
