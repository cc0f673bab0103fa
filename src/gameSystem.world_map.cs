public partial class gameSystem
{
    /// <summary>
    /// Per-map monster image table, read by map_chr_img_set2 as consecutive triples of image
    /// number, placement value and palette number. Each row ends at -1 or after six triples.
    /// </summary>
    private short[][] map_mon_png_tbl;
    /// <summary>
    /// Monster group table: each row lists candidate values, and encounter_chk picks one at random
    /// into scr_hensu[317] using the group index from the map cell or sea lookup.
    /// </summary>
    private short[][] map_monster_group_tbl;
    /// <summary>
    /// Per world point {x, y} offsets from the point's centre to its Japanese label, used when
    /// world_point_tbl[ii][3] is nonzero.
    /// </summary>
    private short[,] world_point_str_pos_tbl;
    /// <summary>
    /// Same label offsets as world_point_str_pos_tbl, used when the English strings are drawn.
    /// </summary>
    private short[,] e_world_point_str_pos_tbl;
    /// <summary>
    /// Maps a value from app.shop_item_list to a world point index; it links the warp menu entries
    /// to the points drawn on the map.
    /// </summary>
    private int[] mini_map_town_point;
    /// <summary>
    /// Warp positions indexed by warp number minus one, stored as {x, y} in units that set_map_pos
    /// multiplies by 60.
    /// </summary>
    private short[][] map_pos_tbl;
    /// <summary>
    /// Indexed by scr_hensu[299] when it is nonzero; column 0 is the base minimum step count and
    /// column 1 the base maximum, fed into encounter_init.
    /// </summary>
    private sbyte[][] encount_hosuu_tbl;
    /// <summary>
    /// Pattern number for each point type; world_point_tbl[ii][2] indexes it.
    /// </summary>
    private int[] point_col_tb;
    /// <summary>
    /// One row per world point: [0] map x, [1] map y (negative hides the point), [2] type index
    /// into point_col_tb, [3] nonzero to draw a name label.
    /// </summary>
    private int[][] world_point_tbl;

    private void world_map_show(GameLib app)
    {
        int pic_x, pic_y;
        // Origin of the map picture; every point and marker position below is this plus chr_ofx
        // and chr_ofy plus its map coordinate.
        int ofx = KEY_DIR_ANA_ALL3;
        int ofy = 59;
        int ofwy = 0;
        int chr_ofx = KEY_DIR_13;
        int chr_ofy = KEY_DIR_3;

        string[] point_name = new string[] {
            "現在地",
            "目的地",
            "街・拠点",
            "ダンジョン",
        };
        string[] point_name_e = new string[] {
            "Location",
            "Destination",
            "Settlement",
            "Dungeon",
        };

        int[] point_chr = new int[] {
            291,
            292,
            290,
            295,
        };
        int[,] point_draw = new int[,] {
            { 95, 596},
            {305, 600},
            {510, 603},
            {710, 603},
        };
        int[] point_name_str = new int[] {
            140,
            340,
            540,
            740
        };

        // bg_alpha is the map picture's alpha percentage; fill_alpha is the 0..255 alpha of the
        // dimming rectangle in the warp-selection mode.
        int bg_alpha;
        int fill_alpha;
        bg_alpha = 100;

        // Bit 0x100000 of mnuFlg selects the warp-selection overlay: dimmed backdrop, only
        // menu-listed points, tap targets and a confirm dialog. Otherwise the full map view is
        // drawn over a gradient.
        if((app.mnuFlg & 0x100000) != 0)
        {
            // Only genCnt 0..2 draw; from 3 on, the overlay returns before drawing anything.
            if(app.genCnt < 3)
            {
                // Fade ramp: genCnt 1 gives bg_alpha 60 and fill 255*60/100 = 153, and genCnt 2
                // gives 30 and 76. genCnt 0 is overridden just below to a fully opaque map over a
                // 178 fill.
                bg_alpha = (3 - app.genCnt) * 30;
                fill_alpha = 255 * bg_alpha / 100;
                if(app.genCnt == 0)
                {
                    fill_alpha = 178;
                    bg_alpha = 100;
                }
                // The alpha byte is shifted into the top 8 bits with black RGB, so this only
                // darkens what is behind the map.
                fillRectRGB(-screen_ofx, 0, screen_width, 640, (fill_alpha & 0xFF) << 24, 0, 1);
            }
            else
            {
                return;
            }
        }
        else
        {
            fillRectGradationRGB(-screen_ofx, -screen_ofy, screen_width, screen_height, 0x8DA3A7, 0x2D363C, 100, 100, 0);
            // In the full view the top and bottom bars, legend and title shift by screen_ofy; the
            // overlay keeps ofwy at 0.
            ofwy = screen_ofy;
        }

        SprReqSub(shared_data.all_img[1], ofx-1, ofy, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0, bg_alpha, 100);

        window_draw3(app, -screen_ofx, 0-ofwy, screen_width, KEY_DIR_SHARP, 8);
        window_draw3(app, -screen_ofx, 590+ofwy, screen_width, KEY_DIR_SHARP, 8);

        if(japan)
        {
            __setColor(app, 0xF1E1C7);
            setHutiColor(app, 0x771F04);
        }
        else
        {
            __setColor(app, 0xFFFFFF);
            setHutiColor(app, 0x1E1C18);
        }

        // j is the number of world points; it bounds both point loops and the scr_hensu[258]
        // destination index check.
        int j = world_point_tbl.Length;

        int ii;
        int col;
        int pos_x;
        int pos_y;
        if((app.mnuFlg & 0x100000) == 0)
        {
            ii = 0;
            for(; ii<j; ii++)
            {
                // Each point is shown only when its bit (ii+1) in the bit field read from
                // scr_hensu starting at 312 is set, so undiscovered points stay hidden.
                if(sint_bit_get(app, app.scr_hensu, 312, 3, ii+1) == 0) continue;
                if(world_point_tbl[ii][0] >= 0 && world_point_tbl[ii][1] >= 0)
                {
                    pic_x = (ofx + world_point_tbl[ii][0]) + chr_ofx;
                    pic_y = world_point_tbl[ii][1] + ofy + chr_ofy;
                    // The pattern is centred on the point by subtracting half its width and
                    // height.
                    draw_ptn(app, point_col_tb[world_point_tbl[ii][2]], pic_x- get_ptn_width(app, point_col_tb[world_point_tbl[ii][2]]) / 2, pic_y-get_ptn_height(app, point_col_tb[world_point_tbl[ii][2]]) / 2);
                    if(world_point_tbl[ii][3] != 0)
                    {
                        if(japan)
                        {
                            drawString_sub(app, mini_map_str[ii], pic_x + world_point_str_pos_tbl[ii, 0], pic_y + world_point_str_pos_tbl[ii, 1], 5);
                        }
                        else
                        {
                            drawString_sub(app, e_mini_map_str[ii], pic_x + e_world_point_str_pos_tbl[ii, 0], pic_y + e_world_point_str_pos_tbl[ii, 1], 5);
                        }
                    }
                }
            }
        }
        else
        {
            // sys_key_req_hosei_flg is cleared while tap rectangles are registered and set back to
            // 1 afterwards; the rectangles here are already in screen coordinates.
            app.sys_key_req_hosei_flg = 0;
            pos_y = 0;
            ii = 0;
            for(; ii<j; ii++)
            {
                if(sint_bit_get(app, app.scr_hensu, 312, 3, ii+1) == 0) continue;
                if(world_point_tbl[ii][0] >= 0 && world_point_tbl[ii][1] >= 0)
                {
                    // pos_y counts points matched so far and is also where the menu search
                    // resumes. A point is matched only if its menu entry appears at or after the
                    // previous match, so the menu list has to follow the order of world_point_tbl.
                    pos_x = pos_y;
                    while(pos_x < app.mnuMax)
                    {
                        if(ii == mini_map_town_point[(int) app.shop_item_list[pos_x]])
                        {
                            pic_x = (ofx + world_point_tbl[ii][0]) + chr_ofx;
                            pic_y = world_point_tbl[ii][1] + ofy + chr_ofy;
                            col = 100;
                            // The point whose menu entry is the current selOpt gets the colour
                            // from icade_col_par_get, but only when sys_save[KEY_DIR_19] is
                            // nonzero; otherwise col stays 100.
                            if(ii == mini_map_town_point[(int) app.shop_item_list[app.selOpt]] && app.sys_save[KEY_DIR_19] != 0)
                            {
                                col = icade_col_par_get();
                            }
                            draw_ptn_sub2(app, point_col_tb[world_point_tbl[ii][2]], pic_x - get_ptn_width(app, point_col_tb[world_point_tbl[ii][2]]) / 2, pic_y - get_ptn_height(app, point_col_tb[world_point_tbl[ii][2]]) / 2, 100, 100, 0, 100, col, 0, 0, 0, 0, 0, 0);
                            if(world_point_tbl[ii][3] != 0)
                            {
                                if(japan)
                                {
                                    drawString_sub(app, mini_map_str[ii], pic_x + world_point_str_pos_tbl[ii, 0], pic_y + world_point_str_pos_tbl[ii, 1], 5);
                                }
                                else
                                {
                                    drawString_sub(app, e_mini_map_str[ii], pic_x + e_world_point_str_pos_tbl[ii, 0], pic_y + e_world_point_str_pos_tbl[ii, 1], 5);
                                }
                            }
                            // Tap area ids run KEY_DIR_0, KEY_DIR_0+1, ... in match order. Each
                            // area is twice the pattern size and centred on the point, from
                            // pic_x-w to pic_x+w.
                            sys_key_req(KEY_DIR_0 + pos_y, pic_x - get_ptn_width(app, point_col_tb[world_point_tbl[ii][2]]), pic_y - get_ptn_height(app, point_col_tb[world_point_tbl[ii][2]]), get_ptn_width(app, point_col_tb[world_point_tbl[ii][2]]) * 2, get_ptn_height(app, point_col_tb[world_point_tbl[ii][2]]) * 2, 1, 2);
                            pos_y++;
                            break;
                        }
                        pos_x++;
                    }
                }
            }
            app.sys_key_req_hosei_flg = 1;
        }

        if(app.scr_flg[KEY_SENSOR_INIT] != 0 && app.scr_flg[KEY_DIR_25] != 1) 
        {
            // World coordinates are converted by subtracting 600 and scaling per axis. For
            // example, with map_scale_f 0.1 a world x of 1200 lands 60 pixels past ofx+chr_ofx;
            // the result is truncated to short.
            pic_x = (short)(0f + (app.scr_hensu[253] - 600) * app.map_scale_f + ofx + chr_ofx);
            pic_y = (short)(0f + (app.scr_hensu[254] - 600) * app.map_scale_f2 + ofy + chr_ofy);
            draw_ptn(app, 131, pic_x - get_ptn_width(app, 131) / 2, pic_y - get_ptn_height(app, 131) / 2);
        }

        if(app.scr_flg[58] != 0 && app.scr_flg[KEY_DIR_25] != 2 && app.scr_flg[KEY_DIR_25] != 3 && app.scr_flg[KEY_DIR_25] != 4)
        {
            pic_x = (short)(0f + (app.scr_hensu[93] - 600) * app.map_scale_f + ofx + chr_ofx);
            pic_y = (short)(0f + (app.scr_hensu[94] - 600) * app.map_scale_f2 + ofy + chr_ofy);
            draw_ptn(app, 132, pic_x - get_ptn_width(app, 132) / 2, pic_y - get_ptn_height(app, 132) / 2);
        }

        // -1 in either scr_hensu[251] or [252] disables this marker. set_map_pos fills both. It
        // uses pattern 291, the same icon as the first legend entry.
        if(app.scr_hensu[251] != -1 && app.scr_hensu[252] != -1)
        {
            pic_x = (short)(0f + (app.scr_hensu[251] - 600) * app.map_scale_f + ofx + chr_ofx);
            pic_y = (short)(0f + (app.scr_hensu[252] - 600) * app.map_scale_f2 + ofy + chr_ofy);
            draw_ptn(app, 291, pic_x - get_ptn_width(app, 291) / 2, pic_y - get_ptn_height(app, 291) / 2);
        }

        int ptn;
        // scr_hensu[258] is a world point index; values outside 0..j-1 draw no destination marker.
        if(app.scr_hensu[258] >= 0 && app.scr_hensu[258] < j)
        {
            pic_x = world_point_tbl[(short)app.scr_hensu[258]][0] + ofx + chr_ofx;
            pic_y = world_point_tbl[(short)app.scr_hensu[258]][1] +ofy + chr_ofy;
            // Animated pattern: sysTim/3 % 3 cycles 292, 293, 294, changing every 3 ticks.
            ptn = 292 + app.sysTim / 3 % 3;
            draw_ptn(app, ptn, 0+pic_x - get_ptn_width(app, ptn) / 2, 0+pic_y - get_ptn_height(app, ptn) / 2);
        }

        __setColor(app, 0xFFFFFF);
        ii = 0;
        // Legend row: four fixed icons at point_draw with labels at point_name_str x and y 601.
        // The 292 entry gets the same animation as the destination marker.
        for(; ii<4; ii++)
        {
            pic_x = point_chr[ii];
            if(pic_x == 292)
            {
                pic_x = 292 + app.sysTim / 3 % 3;
            }
            draw_ptn(app, pic_x, point_draw[ii, 0], point_draw[ii, 1] + ofwy);
            if(japan)
            {
                drawString_sub(app, point_name[ii], point_name_str[ii], 601 + ofwy, 4);
            }
            else
            {
                drawString_sub(app, point_name_e[ii], point_name_str[ii], 601 + ofwy, 4);
            }
        }

        __setColor(app, 0xFFFF00);
        setHutiColor(app, 0);

        if((app.mnuFlg & 0x100000) == 0)
        {
            if(japan)
            {
                drawString_sub(app, "ワールドマップ", 147, KEY_DIR_0 - screen_ofy, 4);
            }
            else
            {
                drawString_sub(app, "World Map", 147, KEY_DIR_0 - screen_ofy, 4);
            }
        }
        else
        {
            if(japan)
            {
                drawString_sub(app, "移動したい場所のマークをタッチしてください。", 147, KEY_DIR_0, 4);
            }
            else
            {
                drawString_sub(app, "Tap a place to warp to.", 147, KEY_DIR_0, 4);
            }

            // genFlg nonzero shows the confirm dialog for the entry at selOpt. The name comes
            // through mini_map_town_point like the map labels, with a localized suffix appended.
            if(app.genFlg != 0)
            {
                window_draw3(app, 80, 160, 800, 240, 8);
                __setColor(app, 0xFFFFFF);
                string kakunin;
                if(japan)
                {
                    kakunin = "へ移動しますか？";
                    drawStringCenter(mini_map_str[mini_map_town_point[(int) app.shop_item_list[app.selOpt]]] + kakunin, 480, 188);
                }
                else
                {
                    kakunin = " is the destination?";
                    drawStringCenter(e_mini_map_str[mini_map_town_point[(int) app.shop_item_list[app.selOpt]]] + kakunin, 480, 188);
                }
                ii = 0;
                for(; ii<2; ii++)
                {
                    col = 100;
                    if(ii == app.selAsk && app.sys_save[KEY_DIR_19] != 0)
                    {
                        col = icade_col_par_get();
                    }
                    // Button ii=0 (pattern 283, tap id KEY_DIR_0) sits at x 580 and ii=1 (pattern
                    // 284, id KEY_DIR_0+1) at x 280. selAsk highlights one of them under the same
                    // sys_save condition as the points.
                    draw_menu_icon_button(app, 283+ii, 280 + (1 - ii) * 300, 260, 100, KEY_DIR_0 + ii, 100, col, 0, 0, 0, 0);
                }
            }
        }
    }

    private void set_map_pos(GameLib app, int worp_num)
    {
        // Warp numbers are 1-based; 0 leaves scr_hensu[251]/[252] unchanged.
        if(worp_num == 0)
        {
            return;
        }
        // Example: if map_pos_tbl[2] is {10, 5}, warp 3 stores 600 and 300, which world_map_show
        // then turns into the 291 marker position.
        app.scr_hensu[251] = (short)(map_pos_tbl[worp_num-1][0] * 60);
        app.scr_hensu[252] = (short)(map_pos_tbl[worp_num-1][1] * 60);
    }

    private void encounter_init(GameLib app)
    {
        int val;
        int min;
        int max;
        int monster_lv_chk_val=0;
        
        // Re-rolls the two encounter step counters. scr_hensu[1092] becomes the length of the
        // current encounter window and scr_hensu[1106] the point within it where an encounter
        // fires; encounter_chk counts both down.
        app.encounter_init_flg = 0;
        
        // hosei stays 0, so the (x * hosei) / 100 terms add nothing to min and max.
        int hosei=0;
        if(app.enco_chk_flg == 1)
        {
            app.enco_chk_flg = 0;
        }

        if(app.scr_hensu[299] == 0)
        {
            // The KEY_DIR_25 == 1 case (also the sea test in encounter_chk) uses its own constants
            // and skips monster_lv_chk, so its ranges are never scaled.
            if(app.scr_flg[KEY_DIR_25] != 1)
            {
                min = KEY_DIR_13 + (int)(((KEY_DIR_13 * hosei)) / 100);
                max = KEY_DIR_7 + (int)((((KEY_DIR_7 * hosei)) / 100));
                val = KEY_DIR_3;
                // The check uses the enemy data of the map cell under the player, found by
                // dividing the pixel position by map_cel_size.
                if(monster_lv_chk(app, app.map_emy_data[app.gchr_x[app.plyIdx]/app.map_cel_size][app.gchr_y[app.plyIdx]/app.map_cel_size]) == 0)
                {
                    // monster_lv_chk_val is only ever 0 or -100 here. -100 goes to the negative
                    // branch and doubles min, max and val: for example, a min of 20 becomes
                    // 20*200/100 = 40.
                    monster_lv_chk_val = -100;
                }
                if(monster_lv_chk_val != 9999) /* Condition always true */
                {
                    if(monster_lv_chk_val > 0)
                    {
                        min = (int)((min * (100 - monster_lv_chk_val)) / 100);
                        max = (int)((max * (100-monster_lv_chk_val)) / 100);
                        val = (int)((val * (100-monster_lv_chk_val)) / 100);
                    }
                    else if(monster_lv_chk_val < 0)
                    {
                        monster_lv_chk_val *= -1;
                        min = (int)((min * (100+monster_lv_chk_val)) / 100);
                        max = (int)((max * (100+monster_lv_chk_val)) / 100);
                        val = (int)((val * (100+monster_lv_chk_val)) / 100);
                    }
                    // val is a modulus just below, so it is kept at least 1.
                    if(val == 0)
                    {
                        val = 1;
                    }
                }
                // Window length is min plus 0..val-1. The trigger point is then max plus a random
                // amount below (window - max).
                app.scr_hensu[1092] = (short)(min + (srnd(app) % val));
                val = srnd(app) % (app.scr_hensu[1092]-max) + max;
                // Both counters are multiplied by 4 here and again by 4 at the end, so they finish
                // at 16 times the rolled values. encounter_chk subtracts 4 per counted step, which
                // makes each rolled unit worth four steps.
                app.scr_hensu[1106] = (short)(val * 4);
                app.scr_hensu[1092] *= 4;
            }
            else
            {
                min = KEY_DIR_ANA_ALL + (int)(((KEY_DIR_ANA_ALL * hosei)) / 100);
                max = KEY_DIR_8 + (int)((((KEY_DIR_8 * hosei)) / 100));
                val = KEY_DIR_9;
                if(monster_lv_chk_val != 9999) /* Condition always true */
                {
                    if(monster_lv_chk_val > 0)
                    {
                        min = (int)((min * (100 - monster_lv_chk_val)) / 100);
                        max = (int)((max * (100 - monster_lv_chk_val)) / 100);
                        val = (int)((val * (100 - monster_lv_chk_val)) / 100);
                    }
                    else if(monster_lv_chk_val < 0)
                    {
                        monster_lv_chk_val *= -1;
                        min = (int)((min * (100+monster_lv_chk_val)) / 100);
                        max = (int)((max * (100+monster_lv_chk_val)) / 100);
                        val = (int)((val * (100+monster_lv_chk_val)) / 100);
                    }
                    if(val == 0)
                    {
                        val = 1;
                    }
                }
                
				app.scr_hensu[1092] = (short)(min + (srnd(app) % val));
                val = srnd(app) % (app.scr_hensu[1092]-max) + max;
                app.scr_hensu[1106] = (short)(val * 4);
                app.scr_hensu[1092] *= 4;
            }
        }
        else
        {
            // A nonzero scr_hensu[299] takes the base min and max from its row in
            // encount_hosuu_tbl instead of the constants.
            min = encount_hosuu_tbl[app.scr_hensu[299]][0] + (int)((encount_hosuu_tbl[app.scr_hensu[299]][0] * hosei)/100);
            max = encount_hosuu_tbl[app.scr_hensu[299]][1] + (int)((encount_hosuu_tbl[app.scr_hensu[299]][1] * hosei)/100);
            val = KEY_DIR_7;
            if(monster_lv_chk(app, app.map_emy_data[app.gchr_x[app.plyIdx]/app.map_cel_size][app.gchr_y[app.plyIdx]/app.map_cel_size]) == 0)
            {
                monster_lv_chk_val = -100;
            }
            if(monster_lv_chk_val != 9999) /* Condition always true */
            {
                if(monster_lv_chk_val > 0)
                {
                    min = (int)((min * (100 - monster_lv_chk_val)) / 100);
                    max = (int)((max * (100 - monster_lv_chk_val)) / 100);
                    val = (int)((val * (100 - monster_lv_chk_val)) / 100);
                }
                else if(monster_lv_chk_val < 0)
                {
                    monster_lv_chk_val *= -1;
                    min = (int)((min * (100+monster_lv_chk_val)) / 100);
                    max = (int)((max * (100+monster_lv_chk_val)) / 100);
                    val = (int)((val * (100+monster_lv_chk_val)) / 100);
                }
                if(val == 0)
                {
                    val = 1;
                }
            }
			app.scr_hensu[1092] = (short)(min + (srnd(app) % val));
			val = srnd(app) % (app.scr_hensu[1092]-max) + max;
			app.scr_hensu[1106] = (short)(val * 4);
			app.scr_hensu[1092] *= 4;
        }
        app.scr_hensu[1106] *= 4;
        app.scr_hensu[1092] *= 4;
        // scr_hensu[310] is the grace counter that encounter_chk decrements before the step
        // counters run; re-rolling clears it.
        app.scr_hensu[310] = 0;
    }

    private void encounter_chk(GameLib app)
    {
        int i;
        int keycode = 0;
        int monster_index = 0;
        int tenmetu_flg = 0;
        // sea_flg is used to skip the no-encounter cell case, because sea cells are grouped
        // through sea_monster_group_get rather than map_emy_data.
        int sea_flg = app.scr_flg[KEY_DIR_25] == 1 ? 1 : 0;
        int chkchk;
        int map_x;
        int map_y;
        int enco_chk_num = 0;
        int move_num = 1;
        int ply_move_val;
        int ply_move_val1;
        int ply_move_val2;
        int index;

        i = 0;
        if(app.scr_msg_wait == 0 && app.chr_mov_flg == 0)
        {
            // Counter 1097 is advanced once per call whenever no message is waiting and the
            // character is not moving.
            Update_Counter(app, 1097, 1);
        }
        // keycode is reused as a suppress flag: scr_flg[82], or the listed scr_hensu[299] and
        // progress conditions, turn off the whole encounter check for this call.
        if(app.scr_flg[82] != 0 || (app.scr_hensu[299] == 9 && app.scr_hensu[21] >= 195) || (app.scr_hensu[299] == 20 && app.scr_hensu[22] >= 30))
        {
            keycode = 1;
        }
        if(keycode == 0 && app.scr_msg_wait == 0 && app.chr_mov_flg == 0 && app.map_emy_flg != 0 && app.scr_flg[KEY_DIR_25] != 2 && enco_chk_num == 0)
        {
            // tenmetu_flg is set only when x and y both changed since the last position, which
            // means a diagonal move. Diagonal moves count as more steps below.
            if(app.ply_old_x != app.gchr_x[app.plyIdx] && app.ply_old_y != app.gchr_y[app.plyIdx])
            {
                tenmetu_flg = 1;
            }
            app.enco_chk_flg = 1;
            // A search hit near the player (mode 4) sets enco_chk_num to 1, and then no encounter
            // is counted this call.
            i = gctrl_chr_idx_search(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 4);
            if(i >= 0)
            {
                enco_chk_num = 1;
            }
            if(enco_chk_num == 0)
            {
                map_x = app.gchr_x[app.plyIdx] / app.map_cel_size;
                map_y = app.gchr_y[app.plyIdx] / app.map_cel_size;
                // Negative map_emy_data marks a land cell with no encounters. Steps there go into
                // scr_flg[KEY_DIR_16] instead of the encounter counters.
                if(app.map_emy_data[map_x][map_y] < 0 && sea_flg == 0)
                {
                    enco_chk_num = 2;
                    chkchk = 1;
					if(tenmetu_flg != 0)
					{
						// Steps for a diagonal move are |dx/KEY_DIR_3| + |dy/KEY_DIR_3|, with a
						// zero axis counted as 1. For example, dx of 2*KEY_DIR_3 and dy of
						// -KEY_DIR_3 give 2 + 1 = 3.
						ply_move_val = (app.gchr_x[app.plyIdx] - app.ply_old_x) / KEY_DIR_3;
						if(ply_move_val < 0)
						{
							ply_move_val *= -1;
						}
						else if(ply_move_val == 0)
						{
							ply_move_val = 1;
						}
						ply_move_val1 = (app.gchr_y[app.plyIdx] - app.ply_old_y) / KEY_DIR_3;
						if(ply_move_val1 < 0)
						{
							ply_move_val1 *= -1;
						}
						else if(ply_move_val1 == 0)
						{
							ply_move_val1 = 1;
						}
						chkchk = ply_move_val + ply_move_val1;
					}
	
					// Below KEY_DIR_4 the do-while adds chkchk steps (at least one) to
					// scr_flg[KEY_DIR_16]; move_num ends equal to chkchk either way.
					if(app.scr_flg[KEY_DIR_16] < KEY_DIR_4)
					{
						move_num = 0;
						ply_move_val=0;
						do
						{
							app.scr_flg[KEY_DIR_16]++;
							move_num++;
							ply_move_val++;
						}while(ply_move_val < chkchk);
					}
					else
					{
						move_num = chkchk;
					}
                }
                if(enco_chk_num == 0)
                {
                    // Leaving a no-encounter cell clears the step count kept in
                    // scr_flg[KEY_DIR_16].
                    app.scr_flg[KEY_DIR_16] = 0;
                    // When all_chr_soubi_chk finds item 215, the grace counter and both step
                    // counters are zeroed before the countdown.
                    if(all_chr_soubi_chk(app, 215, 0) != 0) 
                    {
                        app.scr_hensu[310] = 0;
                        app.scr_hensu[1092] = 0;
                        app.scr_hensu[1106] = 0;
                    }
                    // While the grace counter is positive it absorbs the step instead of the
                    // encounter counters, and a diagonal move uses two.
                    if(app.scr_hensu[310] > 0)
                    {
                        app.scr_hensu[310]--;
                        if(tenmetu_flg != 0 && app.scr_hensu[310] > 0)
                        {
                            app.scr_hensu[310]--;
                        }
                    }
                    else if(app.debBtlFlg == 0)
                    {
                        ply_move_val2 = 0;
                        ply_move_val = 0;
                        chkchk = 1;
                        if(tenmetu_flg != 0)
                        {
                            ply_move_val1 = (app.gchr_x[app.plyIdx] - app.ply_old_x) / KEY_DIR_3;
                            if(ply_move_val1 < 0)
                            {
                                ply_move_val1 *= -1;
                            }
                            else if(ply_move_val1 == 0)
                            {
                                ply_move_val1 = 1;
                            }
                            chkchk = (app.gchr_y[app.plyIdx] - app.ply_old_y) / KEY_DIR_3;
                            if(chkchk < 0)
                            {
                                chkchk *= -1;
                            }
                            else if(chkchk == 0)
                            {
                                chkchk = 1;
                            }
                            chkchk = ply_move_val1 + chkchk;
                        }
                        move_num = 0;
                        // One pass per counted step. When scr_hensu[1106] is found at 0 the
                        // encounter flag is set and 1106 goes to -1, so it fires once per window.
                        // A decrement that only reaches 0 fires on the next pass or call.
                        do
                        {
                            move_num++;
                            if(app.scr_hensu[1106] == 0)
                            {
                                ply_move_val2 = 1;
                            }
                            if(app.scr_hensu[1106] >= 0)
                            {
                                if(app.scr_hensu[1106] == 0)
                                {
                                    app.scr_hensu[1106] = -1;
                                }
                                else
                                {
                                    app.scr_hensu[1106] -= 4;
                                    if(app.scr_hensu[1106] < 0)
                                    {
                                        app.scr_hensu[1106] = 0;
                                    }
                                }
                            }
                            app.scr_hensu[1092] -= 4;
                            // When the window counter runs out, both counters are re-rolled and
                            // the remaining steps of this move are dropped.
                            if(app.scr_hensu[1092] <= 0)
                            {
                                encounter_init(app);
                                break;
                            }
                        }while(move_num < chkchk);
                        if(ply_move_val2 != 0)
                        {
                            map_x = app.gchr_x[app.plyIdx] / app.map_cel_size;
                            map_y = app.gchr_y[app.plyIdx] / app.map_cel_size;
                            // -1 means no encounter. A group is chosen from the sea lookup or from
                            // the non-negative cell value, and a random member of it is stored.
                            app.scr_hensu[317] = -1;
                            if(app.scr_flg[KEY_DIR_25] == 1)
                            {
                                app.scr_hensu[1107] = 0;
                                chkchk = sea_monster_group_get(app, map_x, map_y);
                                index = srnd(app) % map_monster_group_tbl[chkchk].Length;
                                app.scr_hensu[317] = map_monster_group_tbl[chkchk][index];
                            }
                            else if(app.map_emy_data[map_x][map_y] >= 0)
                            {
                                app.scr_hensu[1107] = 0;
                                chkchk = app.map_emy_data[map_x][map_y];
                                index = srnd(app) % map_monster_group_tbl[chkchk].Length;
                                app.scr_hensu[317] = map_monster_group_tbl[chkchk][index];
                            }
                            // A positive scr_hensu[1094] or item 216 cancels the encounter when
                            // monster_lv_chk returns 0 for this cell.
                            if((app.scr_hensu[1094] != 0 || all_chr_soubi_chk(app, 216, 0) != 0) && monster_lv_chk(app, app.map_emy_data[map_x][map_y]) == 0)
                            {
                                app.scr_hensu[317] = -1;
                            }
                            else if(app.scr_hensu[317] >= 0 && app.scr_hensu[KEY_DIR_8] <= KEY_DIR_ANA_ALL)
                            {
                                app.scr_hensu[317] = 0;
                            }
                            // Starting the encounter plays the effect and sound, sets
                            // map_effect_mode and calls ply_next_pos_init. monster_index records
                            // the start so scr_hensu[1094] is not charged below.
                            if(app.scr_hensu[317] >= 0)
                            {
                                efe_set(app, KEY_DIR_10, KEY_DIR_0, 0, 0, 0);
                                app.map_effect_mode = 1;
                                snd_req_sub(app, KEY_DIR_4, 1);
                                monster_index = 1;
                                ply_next_pos_init(app);
                            }
                        }
                    }
                }
            }
        }

        if(app.scr_msg_wait == 0 && app.chr_mov_flg == 0)
        {
            // scr_hensu[1094] counts down by this call's move_num when no encounter started. At 0
            // the encounter counters are re-rolled and set_eat_data runs.
            if(app.scr_hensu[1094] > 0 && monster_index == 0)
            {
                app.scr_hensu[1094] -= (short)move_num;
                if(app.scr_hensu[1094] <= 0)
                {
                    app.scr_hensu[1094] = 0;
                    encounter_init(app);
                    set_eat_data(app, 0, KEY_DIR_21);
                }
            }
            i = 0;
            // For each of the six party slots with an entry in scr_hensu[269+i] (non-negative) on
            // the plain world map, equipped items 0xdb and 0xda trigger per-step effects.
            for(; i<6; i++)
			{
				if((keycode = app.scr_hensu[269+i]) >= 0 && app.scr_hensu[299] == 0 && app.scr_flg[KEY_DIR_25] == 0)
				{
				    // The counter at (keycode<<1)+746 counts down once per step. Each step while
				    // it has not reached 0 adds 1 to a value stored across two adjacent slots plus
				    // 1147+keycode, capped at 999999999. When it drops to 0 or below it is held at
				    // 1.
				    if(chr_soubi_chk(app, i, 0xdb) != 0 && app.scr_hensu[keycode + 738] + 1 < 999)
				    {
				        sint_add(app, app.scr_hensu, (keycode << 1) + 746, -1);
				        if(sint_get(app, app.scr_hensu, (keycode << 1) + 746) <= 0)
				        {
				            sint_set(app, app.scr_hensu, (keycode << 1) + 746, 1);
				        }
				        else
				        {
				            sint_add2(app, app.scr_hensu, (keycode << 1) + 808, (keycode << 1) + 808 + 1, 1147 + keycode, 1);
				            if(sint_get2(app, app.scr_hensu, (keycode << 1) + 808, (keycode << 1) + 808 + 1, 1147 + keycode) > 999999999L)
				            {
				                sint_set2(app, app.scr_hensu, (keycode << 1) + 808, (keycode << 1) + 808 + 1, 1147 + keycode, 999999999L);
				            }
				        }
				    }
				    if(chr_soubi_chk(app, i, 0xda) != 0)
				    {
				        // Item 0xda calls hen_gold_add with 1 once per counted call.
				        hen_gold_add(app, 1);
				    }
				}
			}
        }
    }

    private void map_name_chk(GameLib app, int idx)
    {
        // A change of idx starts the banner unless map_name_cancel is set. Any other call,
        // including a repeat of the same idx, stops the banner and clears the cancel, so a cancel
        // suppresses exactly one change.
        if(app.map_name_idx != idx && app.map_name_cancel == 0)
        {
            app.map_name_idx = idx;
            // Positive idx starts phase 1 at zero width and alpha with the counter at
            // KEY_DIR_SHARP; idx 0 or below only stores the index.
            if(idx > 0)
            {
                app.map_name_pos_x = 480;
                app.map_name_pos_x2 = 0;
                app.map_disp_col = 0;
                app.map_disp_col_time = 0;
                app.map_name_x = 79;
                app.map_name_y = 226;
                app.map_name_pha = 1;
                app.map_name_cnt = KEY_DIR_SHARP;
                app.map_name_alpha = 0;
            }
            else
            {
                app.map_name_pha = 0;
            }
        }
        else
        {
            app.map_name_pha = 0;
            app.map_name_idx = idx;
            app.map_name_cancel = 0;
        }        
    }

    private void map_name_ctrl(GameLib app)
    {
        int tmp;
        // Runs once per frame. scr_flg[71] holds the animation back one frame per unit before any
        // phase logic runs.
        if(app.map_name_pha != 0 && app.eveChrCnt > 0)
        {
            if(app.scr_flg[71] > 0)
            {
                app.scr_flg[71]--;
                return;
            }

            int b;
            int g;
            int r;
            if(app.map_name_pha == 1)
            {
                // Phase 1 grows the line width by 30 per frame up to map_name_pos_x, brightens the
                // text and adds 10 alpha. It switches to phase 2 once the counter drops below
                // KEY_DIR_22, setting everything to full strength.
                if(app.map_name_cnt < KEY_DIR_22)
                {
                    app.map_name_x = app.map_name_pos_x;
                    app.map_name_pha = 2;
                    app.map_disp_col = 0xFFFFFF;
                    app.map_disp_col_time = 0xe;
                    app.map_name_alpha = 100;
                }
                else
                {
                    app.map_name_x += 30;
                    if(app.map_name_x > app.map_name_pos_x)
                    {
                        app.map_name_x = app.map_name_pos_x;
                    }
                    app.map_name_cnt --;
                    // Grey level is 18 per time unit on each channel: time 5 gives 90 per channel,
                    // 0x5A5A5A; time 14 (0xe) would be 252.
                    tmp = 18 * app.map_disp_col_time;
                    b = tmp;
                    g = tmp;
                    r = tmp;
                    app.map_disp_col = r<<8*2 | g<<8*1 | b;
                    app.map_disp_col_time ++;
                    app.map_name_alpha += 10;
                    if(app.map_name_alpha > 100)
                    {
                        app.map_name_alpha = 100;
                    }
                }
            }
            else if(app.map_name_pha == 2)
            {
                // Phase 2 holds the banner until the counter drops below 14.
                if(app.map_name_cnt < 14)
                {
                    app.map_name_pha = 3;
                }
                else
                {
                    app.map_name_cnt --;
                }
            }
            else if(app.map_name_pha == 3)
            {
                // Phase 3 shrinks the width by 30 and darkens the text each frame, and fades alpha
                // by 10 once the counter is under 10. The banner ends when the counter goes
                // negative.
                if(app.map_name_cnt < 0)
                {
                    app.map_name_pha = 0;
                    app.map_disp_col = 0;
                }
                else
                {
                    app.map_name_x -= 30;
                    app.map_name_cnt --;
                    tmp = 18 * app.map_disp_col_time;
                    b = tmp;
                    g = tmp;
                    r = tmp;
                    app.map_disp_col = r<<8*2 | g<<8*1 | b;
                    app.map_disp_col_time --;
                    if(app.map_name_cnt < 10)
                    {
                        app.map_name_alpha -= 10;
                        if(app.map_name_alpha < 0)
                        {
                            app.map_name_alpha = 0;
                        }
                    }
                }
            }
            if(app.map_name_pha != 0)
            {
                map_name_draw(app, app.map_name_idx, app.map_name_x, 0, app.map_name_y);
                // map_rewrite_flg is set on every frame the banner is drawn.
                app.map_rewrite_flg = 1;
            }
        }        
    }

    private void map_name_draw(GameLib app, int idx, int x, int x2, int y)
    {
        __setColor(app, 0xFFFFFF);

        // Width x is split as x>>1 to each side of centre 480, so the lines grow outward
        // symmetrically. Alpha goes into the top byte: alpha 50 gives 127, 0x7F.
        fillRectRGB(480-(x>>1), y,     x>>1,2, 0xFFFFFF | (255*app.map_name_alpha/100 & 0xFF) << 24, 0, 1);
        fillRectRGB(480,        y,     x>>1,2, 0xFFFFFF | (255*app.map_name_alpha/100 & 0xFF) << 24, 0, 1);

        fillRectRGB(480-(x>>1), y+KEY_DIR_20+4, x>>1,2, 0xFFFFFF | (255*app.map_name_alpha/100 & 0xFF) << 24, 0, 1);
        fillRectRGB(480,        y+KEY_DIR_20+4, x>>1,2, 0xFFFFFF | (255*app.map_name_alpha/100 & 0xFF) << 24, 0, 1);

        __setColor(app, 0);

        // A black 2-pixel line under each white line; the pairs sit at y and at y+KEY_DIR_20+4.
        fillRectRGB(480-(x>>1), y+2,          x>>1,2, (255*app.map_name_alpha/100 & 0xFF) << 24, 0, 1);
        fillRectRGB(480,        y+2,          x>>1,2, (255*app.map_name_alpha/100 & 0xFF) << 24, 0, 1);

        fillRectRGB(480-(x>>1), y+KEY_DIR_20+2+4, x>>1,2, (255*app.map_name_alpha/100 & 0xFF) << 24, 0, 1);
        fillRectRGB(480,        y+KEY_DIR_20+2+4, x>>1,2, (255*app.map_name_alpha/100 & 0xFF) << 24, 0, 1);

        if(app.map_name_cnt >= 1)
        {
            __setColor(app, app.map_disp_col);
            setHutiColor(app, 0);

            // Until the colour time reaches 14 the letters spread out from centre 480, and at 14
            // the whole string is drawn at once.
            if(app.map_disp_col_time < 0xe)
            {
                int ii;
                string buf;
                int add;
                int num;
                if(japan)
                {
                    add = KEY_DIR_12;
                    num = map_str[idx].Length;
                }
                else
                {
                    add = 0xe;
                    num = e_map_str[idx].Length;
                }
                ii = 0;
                // Characters are drawn in pairs from both ends. Character k sits at (k*add -
                // (num-1)*(add/2)) * time / 14. For example, English num 4 with add 14 puts k=0 at
                // -21 at full spread and at -10 at time 7, since integer division truncates.
                for(; ii<(num >> 1); ii++)
                {
                    if(japan)
                    {
                        buf = map_str[idx].Substring(ii, 1);
                    }
                    else
                    {
                        buf = e_map_str[idx].Substring(ii, 1);
                    }
                    drawString_sub(app, buf, 480+(ii*add-(num-1)*(add/2))*app.map_disp_col_time/0xe, 230, 5);
                    if(japan)
                    {
                        buf = map_str[idx].Substring(num-ii-1, 1);
                    }
                    else
                    {
                        buf = e_map_str[idx].Substring(num-ii-1, 1);
                    }
                    drawString_sub(app, buf, 480+((num-ii-1)*add-(num-1)*(add/2))*app.map_disp_col_time/0xe, 230, 5);
                }
                // For an odd length the middle character has offset 0, so it is always drawn at
                // 480.
                if((num & 1) != 0)
                {
                    if(japan)
                    {
                        buf = map_str[idx].Substring(num >> 1, 1);
                    }
                    else
                    {
                        buf = e_map_str[idx].Substring(num >> 1, 1);
                    }
                    drawString_sub(app, buf, 480, 230, 5);
                }
            }
            else
            {
                if(japan)
                {
                    drawString_sub(app, map_str[idx], 480, 230, 5);
                }
                else
                {
                    drawString_sub(app, e_map_str[idx], 480, 230, 5);
                }
            }
        }
    }

    private void map_chr_img_free(GameLib app)
    {
        // Releases the image slots used on the map; slot 14 is the first of the slots
        // map_chr_img_set2 loads monsters into.
        image_delete(app, 0);
        image_delete(app, KEY_DIR_0);
        image_delete(app, KEY_DIR_1);
        image_delete(app, 14);
        image_delete(app, KEY_DIR_3);
        image_delete(app, KEY_DIR_4);
    }

    private void map_chr_img_set2(GameLib app, int map_num)
    {
        int j;
        int img_no;
        int pal_num;
        int pal_idx;
        int ii;
        // 9999 is the empty marker for the six placement entries and the three loaded image slots.
        for(j=0; j<6; j++)
        {
            app.map_mon_put_dat[j][0] = 9999;
        }
        for(j=0; j<3; j++)
        {
            app.map_mon_use_img[j] = 9999;
        }
        j = 0;
        // Reads triples until a -1 image number or six triples. The loop stops early when all
        // three image slots hold other images.
        while(j/3 < 6 && map_mon_png_tbl[map_num][j]!=-1)
        {
            img_no = 9999 + map_mon_png_tbl[map_num][j];
            pal_num = map_mon_png_tbl[map_num][j+2];
            if(pal_num == KEY_ALL_WORK_IDX)
            {
                pal_idx = 0;
            }
            else
            {
                // pal_idx is 0 for the KEY_ALL_WORK_IDX palette and otherwise palette+1. It goes
                // into bits 8 and up of the slot key, so the same image with different palettes
                // needs separate slots.
                pal_idx = pal_num + 1;
            }
            // Picks the first empty slot or the slot already holding this image and palette; ii ==
            // 3 means none is left.
            for(ii=0; ii<3; ii++)
            {
                if(app.map_mon_use_img[ii] == 9999 || app.map_mon_use_img[ii] == (map_mon_png_tbl[map_num][j] | pal_idx<<8))
                {
                    break;
                }
            }
            if(ii<3)
            {
                if(pal_num != KEY_ALL_WORK_IDX)
                {
                    // Images below 21 get palette image + pal*16, so image 5 with palette 2 gives
                    // 37. Images 21..28 ask bos_pal_num_get, with -1 mapped to KEY_ALL_WORK_IDX.
                    // Higher images always use KEY_ALL_WORK_IDX.
                    if(map_mon_png_tbl[map_num][j] < 21)
                    {
                        pal_num = (img_no - 9999) + pal_num * 16;
                    }
                    else if(map_mon_png_tbl[map_num][j] < 29)
                    {
                        pal_num = bos_pal_num_get(app, map_mon_png_tbl[map_num][j]-21, pal_num);
                        if(pal_num == -1)
                        {
                            pal_num = KEY_ALL_WORK_IDX;
                        }
                    }
                    else
                    {
                        pal_num = KEY_ALL_WORK_IDX;
                    }
                }
                // An image is loaded into slot 14+ii only the first time; later triples with the
                // same key reuse that slot.
                if(app.map_mon_use_img[ii] == 9999) 
                {
                    image_ptn_set_name(app, "set", 14+ii, null, -1, img_no, pal_num);
                    app.map_mon_use_img[ii] = (short)map_mon_png_tbl[map_num][j];
                    app.map_mon_use_img[ii] |= (short)(pal_idx << 8);
                }
                // Each triple's placement entry records its image slot and the triple's second
                // value. The slot's pattern entry takes the width and height from
                // get_mon_image_size.
                app.map_mon_put_dat[j/3][0] = (short)(14+ii);
                app.map_mon_put_dat[j/3][1] = map_mon_png_tbl[map_num][j+1];
                app.map_mon_pat_tbl[ii][0] = 0;
                app.map_mon_pat_tbl[ii][1] = 0;
                app.map_mon_pat_tbl[ii][2] = (short)get_mon_image_size(img_no-9999, 0);
                app.map_mon_pat_tbl[ii][3] = (short)get_mon_image_size(img_no-9999, 1);
                app.map_mon_pat_tbl[ii][4] = 0;
                app.map_mon_pat_tbl[ii][5] = 0;
				j += 3;
			}
            else
            {
                break;
            }
		}
    }
}
