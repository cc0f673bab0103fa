/*
 * Keeps item counts and drives full-screen transition effects. item_chk adds, removes or tests an
 * amount of one item number. Plain items are counted as bytes in scr_flg, and weapon items go
 * through the owned-weapon list; the item's name and a fill status are then published for scripts.
 * efe_set stores one effect's parameters in app fields, efe_draw paints that effect each frame
 * from the elapsed count efe_draw_st_time - efe_draw_time, and disp_efe_ctrl counts the timer down
 * and handles the end: it sets the 0x80 bit, runs a pending warp and changes phase. efe_wait_set
 * links a closing box, a warp and an opening box, and chk_event picks the first event whose
 * conditions pass.
 */
using UnityEngine;

/// <summary>
/// Game system
/// </summary>
public partial class gameSystem
{


    /// <summary>
    /// Holds alpha_mode, which efe_draw sets just before each fillRectRGB and puts back to 0 right
    /// after. It also holds all_img, the sprite source for effect 22.
    /// </summary>
    private gameSystem.SHARED_DATA shared_data = new gameSystem.SHARED_DATA();

    // colorTbl
    private int[] efe_col_tbl = new int[] {
		0x000000,	// 0 black
		0x00a050,	// 1 heal
		0xff0000,	// 2 red
		0x50ff50,
		0x161616,
		0xd8d8d8,
		0xf8f8f8,
		0xa89868,	// 7 brown
		0x606060,
		0xb98b07,
		0xbbbbbb,
		0xb5b576,
		0xffa61d,	// 12 orange
		0xfff000,	// 13 yellow
		0xfffab4,
		0x3c2814,
		0xe00000,
		0x00ffff,	// 17 cyan
		0xffffff,	// 18 white
		0x0000ff,	// 19 blue
		0x000000,
		0x000000,
		0x00ff00,
		0xff00ff,	// 23 magenta
		0x0000ff,
		0xebebeb,
		0xe1e8ed,
		0xffef9a,
		0xfff7d8, 
		0xfffafc,
		0x949eb1,
		0xe6d50c,
		0x2f4b7c,
		0xc0c0c0,
		0x00f0ff,	// 34 cyan
		0x000000,
		0x000000,
		0xc0c0c0,
		0xe8e8e8,
		0x989898,
		0xd0d0d0,
		0xe0e0e0,
		0xa0a0a0,
		0x808080,
		0x000000,
		0xff0080,	// 45 pink
		0x0094ff,
		0x0036ff,
		0x000000,
		0x000000,
		0x000000,
		0x000000,
		0x000000,
		0xd0d0d0,
		0x484848,
		0x686868,
		0x404040,
		0x00ffff,
		0x6aff42,
		0xff80ff,	// 59 magenta
		0xffffff,
		0x7f7f7f,
		0x606060,
		0x5d9c22,
		0x92bb35
	};

    // item pouce
    private short[] item_base_tbl = new short[] { 0, 70, 150, 202, 240, 272 };

    // event field
    private short[][][] eve_field_map_tbl;

    /// <summary>
    /// num is the item number. flg 1 adds item_chk_cnt of the item, flg 0 removes it, and any other
    /// value changes no count. Only flg 2 skips publishing the name and also fails when fewer than
    /// item_chk_cnt are held. Returns 1 if the check passes, else 0, and leaves a 0/1/2 fill status
    /// in scr_flg[2].
    /// </summary>
    private int item_chk(gameSystem.GameLib app, int num, int flg)
    {
        int a;
        // Stays -1 unless this call added a weapon. The name step only runs for a weapon when this
        // is 0 or more.
        int wep_no = -1;

        // d is the scr_flg base for counts: 660 for numbers below 272, and 600 once 272 is taken
        // off num. For example, item 275 is stored at scr_flg[603]. e keeps the full item number
        // for range checks and table lookups.
        int c, d = 660;
        int e = num;
        // g is the result, which starts as pass. h is the fill status, which starts as empty.
        int g = 1;
        int h = 0;

        // num 0 with flg 1 takes the item number from scr_hensu[302] and clears that slot so it is
        // consumed once.
        if (flg == 1 && num == 0)
        {
            num = app.scr_hensu[302];
            e = num;
            app.scr_hensu[302] = 0;
        }

        if (num >= 272)
        {
            d = 600;
            num -= 272;
        }

        if (flg == 1)
        {
            if (app.item_chk_cnt > 0)
            {
                // The item is put in the held-item list when its count is 0 or the list doesn't
                // have it. Numbers 70 to 271 are never listed here.
                if (app.scr_flg[d + num] == 0 ||
                    have_item_list_chk(app, e) == 0)
                {
                    if (e < 70 || e >= 272)
                        have_item_list_add(app, e);
                }

                if (e >= 70 && e < 150)
                {
                    // Caps the copies so total owned weapons never go over 100. For example, with
                    // 98 owned and item_chk_cnt 5, only 2 are added.
                    c = app.item_chk_cnt;
                    if (get_have_wep_num(app) + c > 100)
                        c = 100 - get_have_wep_num(app);

                    for (a = 0; a < c; a++)
                    {
                        // A nonzero tbox_wep_param[0] gives every added copy the stored parameters
                        // 1 to 7. Otherwise each copy gets an empty parameter array.
                        if (app.tbox_wep_param[0] != 0)
                            wep_no = add_have_wep_item(app, e, 0, new short[]{ app.tbox_wep_param[1], 
															app.tbox_wep_param[2],app.tbox_wep_param[3], app.tbox_wep_param[4],
															app.tbox_wep_param[5], app.tbox_wep_param[6],app.tbox_wep_param[7]});
                        else
                            wep_no = add_have_wep_item(app, e, 0, new short[0]);
                    }
                    // Cleared after the loop so the stored parameters apply to one grant only.
                    app.tbox_wep_param[0] = 0;
                }
                else
                {
                    // The & 0xff reads the stored sbyte as 0 to 255 before the amount is added.
                    // The sum is capped at 99, so it always fits back into the sbyte.
                    c = ((app.scr_flg[d + num] & 0xff) + app.item_chk_cnt);

                    if (c > 99)
                        c = 99;

                    app.scr_flg[d + num] = (sbyte)c;
                }
            }
        }
        else if (flg == 0)
        {
            if (app.item_chk_cnt > 0)
            {
                // Only non-weapon numbers are removed here. A weapon number with flg 0 changes no
                // count.
                if (e < 70 || e >= 150)
                {
                    c = ((app.scr_flg[d + num] & 0xff) - app.item_chk_cnt);

                    // Reaching zero or below stores 0. For numbers outside 70 to 271, the
                    // held-item list is also rebuilt through have_item_list_reset.
                    if (c <= 0)
                    {
                        app.scr_flg[d + num] = 0;
                        if (e < 70 || e >= 272)
                            have_item_list_reset(app);

                    }
                    else
                    {
                        // The & 0xff read can give up to 255 when the stored byte is negative, so
                        // the result is capped at 99 again before storing.
                        if (c > 99)
                        {
                            c = 99;
                        }
                        app.scr_flg[d + num] = (sbyte)c;
                    }
                }
            }
        }

        if (flg != 2)
        {
            // Set on any call except flg 2, alongside the name write below.
            app.chrMakChk = true;
            if (e >= 70 && e < 150)
            {
                // When no copy was added (flg 0, a cap of 0, or flg 3 and up),
                // code_put_work_str[0] keeps its old value for weapons.
                if (wep_no >= 0)
                {
                    app.code_put_work_str[0] = get_have_wep_name_code(app, wep_no, 1);
                }
            }
            else
            {
                // The japan flag picks between the two name tables, and e indexes either one
                // directly.
                app.code_put_work_str[0] = japan ? item_nam_tbl[e] : e_item_nam_tbl[e];
            }

            // a ends at the first band whose base is above e. scr_hensu[288] packs band-1 in the
            // high byte and the offset within that band in the low byte. For example, e=160 gives
            // a=3 and (2<<8)|10 = 0x20A.
            for (a = 0; a < item_base_tbl.Length; a++)
            {
                // If e is 272 or more, no entry breaks the loop, so a ends at 6 and band 5 (base
                // 272) is used. For example, e=275 gives (5<<8)|3 = 0x503.
                if (e < item_base_tbl[a])
                    break;
            }
            app.scr_hensu[288] = (short)(((a - 1) << 8) | (e - item_base_tbl[a - 1]));
        }

        // For weapon numbers the status uses the total count of owned weapons, not the copies of
        // e. 100 or more is full (2), 1 to 99 is some (1), and 0 fails.
        if (e >= 70 && e < 150)
        {
            a = get_have_wep_num(app);
            if (a >= 100)
            {
                h = 2;
            }
            else if (a > 0)
            {
                h = 1;
            }
            else
            {
                g = 0;
            }
            c = a;
            // With flg 2 the check also fails when fewer than item_chk_cnt are held. For example,
            // a check for 3 with 2 owned returns 0.
            if (flg == 2 && c < app.item_chk_cnt)
                g = 0;
        }
        else
        {
            // Other items are full at 99 or more, some at 1 to 98, and fail at 0. Here the stored
            // byte is compared as a signed sbyte.
            if (app.scr_flg[d + num] >= 99)
            {
                h = 2;
            }
            else if (app.scr_flg[d + num] > 0)
            {
                h = 1;
            }
            else
            {
                g = 0;
            }
            c = app.scr_flg[d + num];
            if (flg == 2 && c < app.item_chk_cnt)
                g = 0;
        }
        // Written for every flg, including 0 and 2, so scripts can read the status after any call.
        app.scr_flg[2] = (sbyte)h;

        // Resets the amount to 1 after each call. A caller that wants another amount must set
        // item_chk_cnt again before every call.
        app.item_chk_cnt = 1;
        return g;
    }

    // draw item_bar
    // 引数->x = x , y = y , idx = index ,all_ht = all_height
    // 実際はこの時点で[320:240]のスケールに変換されている
    private void draw_item_bar_sub(gameSystem.GameLib app, int x, int y, int idx, int dsp_max, int line_max, int retu, int all_ht)
    {

    }

    private void cur_disp(gameSystem.GameLib app, int x, int y, int wh, int ht, int mode)
    {
    }

    /// <summary>
    /// Returns 1 when member idx has item_no equipped, else 0. Numbers below 150 are checked as
    /// weapons, 150 to 201 as armor, and the rest through ace_soubi_chk.
    /// </summary>
    private int chr_soubi_chk(gameSystem.GameLib app, int idx, int item_no)
    {
        int r = 0;
        if (item_no < 150)
            r = chr_wep_chk(app, idx, item_no);
        else if (item_no < 202)
            r = chr_amr_chk(app, idx, item_no);
        else
            r = ace_soubi_chk(app, idx, item_no);

        return r;
    }

    private int chr_wep_chk(gameSystem.GameLib app, int idx, int wep_no)
    {
        int r = 0;
        if (idx < app.btl_ply_max)
        {
            // The value at scr_hensu[269 + idx] picks the slot read at 514 + that value, and it
            // must equal wep_no exactly. An idx at or past btl_ply_max skips the check and returns
            // 0.
            if (app.scr_hensu[514 + app.scr_hensu[269 + idx]] == wep_no)
                r++;
        }
        return r;
    }
    private int chr_amr_chk(gameSystem.GameLib app, int idx, int amr_no)
    {
        int r = 0;
        if (idx < app.btl_ply_max)
        {
            // Same lookup as chr_wep_chk, but with the slot block at 522 + the value at
            // scr_hensu[269 + idx].
            if (app.scr_hensu[522 + app.scr_hensu[269 + idx]] == amr_no)
                r++;
        }
        return r;
    }

    // 塗りつぶし処理
    private void efe_set(gameSystem.GameLib app, int flg, int time, int spd, int bg, int key_wait)
    {

        // The time given is doubled, so efe_draw_time and efe_draw_st_time count in half units of
        // the caller's time. For example, time 4 from efe_wait_set runs 8 ticks.
        time <<= 1;

        if (flg == 12 || flg == 11)
        {
            // 9999 means use the default for box effects: 480 and 320 are half of 960 and 640.
            // With the default screen, opposite edges then move in at equal rates.
            if (spd == 9999) spd = 480;
            if (bg == 9999) bg = 320;
        }

        app.efe_draw_flg = flg;
        app.efe_draw_st_time = app.efe_draw_time = time;
        app.efe_draw_spd = spd;
        app.efe_draw_next_bg = bg;

        // A bg of 9 means take the value from scr_hensu[1090] instead of the literal.
        if (bg == 9)
        {
            app.efe_draw_next_bg = app.scr_hensu[1090];
        }
        app.efe_draw_key_wait = key_wait;
        int e;
        if (flg == 5 || flg == 4)
        {
            for (e = 0; e < 32; e++)
            {
                // Each of the 32 rows starts at a random offset of -(40 + 5k) with k from 0 to 29,
                // so from -40 to -185. Its speed is set so that elapsed*speed/32 in efe_draw
                // covers (1048 - start) by the end. For example, start -40 with time 20 gives
                // 1088*32/20 = 1740, and after 20 ticks 20*1740/32 = 1087.
                app.efe_draw_slide_x[e] = (short)(-(40 + (srnd(app) % 30 * 5)));

                app.efe_draw_slide_spd[e] = (short)((1048 - app.efe_draw_slide_x[e]) * 32 / time);
            }
        }
        else if (flg == 20 || flg == 19)
        {
            for (e = 0; e < 16; e++)
            {
                // Rows 0 to 15 are staggered 0, -8, ... -120, and rows 16 to 31 go -128 ... -8.
                // Every row uses the same integer speed 1440/time, so time 20 gives 72 per tick.
                app.efe_draw_slide_x[e] = (short)(-8 * e);
                app.efe_draw_slide_spd[e] = (short)(1440 / time);
            }
            for (e = 16; e < 32; e++)
            {
                app.efe_draw_slide_x[e] = (short)(-128 + 8 * (e - 16));
                app.efe_draw_slide_spd[e] = (short)(1440 / time);
            }
        }
        else if (flg == 12 || flg == 11)
        {
            // spd and bg were copied into the app fields above, so they are zeroed here. Their
            // values now live only in efe_para_fix.
            app.efe_draw_spd = app.efe_draw_next_bg = 0;
            // time is forced to at least 1 before it is used as a divisor.
            if (time <= 0)
                time = 1;
            // Each entry is a 20.12 fixed-point per-tick rate for one box edge: 0 top, 1 bottom, 2
            // left, 3 right. Top and left move toward (spd, bg), and bottom and right move toward
            // the rest of the screen. For example, bg 320 with time 8 gives (320<<12)/8 = 163840,
            // and efe_draw gives 163840*8/4096 = 320 at b = 8.
            app.efe_para_fix[0] = (bg << 12) / time;
            // With a vertical screen offset, the bottom edge's distance is measured from the real
            // screen height, not from 640.
            if (screen_ofy != 0)
            {
                app.efe_para_fix[1] = ((screen_height - (bg + screen_ofy)) << 12) / time;
            }
            else
            {
                app.efe_para_fix[1] = ((640 - bg) << 12) / time;
            }
            app.efe_para_fix[2] = (spd << 12) / time;
            if (screen_ofx != 0)
            {
                app.efe_para_fix[3] = ((screen_width - (spd + screen_ofx)) << 12) / time;
            }
            else
            {
                app.efe_para_fix[3] = ((960 - spd) << 12) / time;
            }
        }
        else if (flg == 21)
        {
            // Stores the per-tick zoom change in 16.16 form, from the current layer_zoom[1] to
            // spd/100. efe_para_fix[0] keeps the starting zoom. For example, going from 1.0 to spd
            // 150 over 10 ticks gives 0.5*65536/10 = 3276 per tick.
            app.efe_draw_next_bg = (int)(((spd / 100f - layer_zoom[1]) * 65536f) / time);
            app.efe_para_fix[0] = (int)(layer_zoom[1] * 65536f);
        }
    }


    // draw effect//
    // arg from efe_draw_flg //
    private void efe_draw(gameSystem.GameLib app)
    {

        // By default the effect covers the 960x640 area from the origin. A nonzero screen offset
        // moves the origin to minus that offset and uses the full screen size, so fills also cover
        // the borders.
        int a, b, c, r, x = 0, y = 0, h = 640, w = 960;

        int i;
        if (screen_ofx != 0)
        {
            x = -screen_ofx;
            w = screen_width;
        }
        if (screen_ofy != 0)
        {
            y = -screen_ofy;
            h = screen_height;
        }

        if (app.gamPha == 34)
            str_canvas_flush();

        // An efe_draw_flg with the 0x80 bit set (set by disp_efe_ctrl at the end) is at least 128
        // and matches no case, so nothing is drawn.
        switch (app.efe_draw_flg)
        {
            case 10:
                h = screen_height;
                {
                    // Blinks the table color over the whole screen: it fills only when (time>>1) %
                    // (2*spd) is below 2. For example, with spd 3 it fills at times 0 to 3 and 12
                    // to 15, so 4 of every 12 ticks.
                    if (((app.efe_draw_time >> 1) % (app.efe_draw_spd << 1)) < 2)
                    {
                        // efe_draw_next_bg is an index into efe_col_tbl here, not a color.
                        __setColor(app, efe_col_tbl[app.efe_draw_next_bg]);
                        _fillRect(x, y, w, h);
                    }
                }
                app.map_rewrite_flg = 1;
                break;
            case 1://ALL COL
                {
                    h = screen_height;
                    if (((app.efe_draw_time >> 1) % (app.efe_draw_spd << 1)) < 2)
                    {
                        __setColor(app, efe_col_tbl[app.efe_draw_next_bg]);
                        _fillRect(x, y, w, h);
                    }
                }
                app.map_rewrite_flg = 1;
                break;
            case 2://OPEN
                {
                    __setColor(app, 0);

                    // Opening: each of the 12 black bars loses spd pixels of width per elapsed
                    // tick, starting from w/12 - 2 and stopping at 0. Each bar is drawn against
                    // the right end of its 20-pixel slot.
                    c = (w / 12) - ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_spd);
                    c -= 2;
                    if (c < 0) c = 0;
                    // A nonzero efe_draw_next_bg limits the bars to that height instead of the
                    // full area.
                    if (app.efe_draw_next_bg != 0)
                        h = app.efe_draw_next_bg;
                    for (i = 0; i < 12; i++)
                    {
                        _fillRect((x + (i * 20 + 20 - c)), y, c, h);
                    }
                }
                app.map_rewrite_flg = 1;
                break;
            case 3://CLOSE
                {
                    __setColor(app, 0);

                    // Closing: bars grow from 2 by spd per elapsed tick, capped at w/12, and are
                    // drawn from the left of each 20-pixel slot.
                    c = ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_spd);
                    c += 2;
                    if (c > w / 12) c = w / 12;
                    if (app.efe_draw_next_bg != 0)
                        h = app.efe_draw_next_bg;
                    for (i = 0; i < 12; i++)
                    {
                        _fillRect((x + i * 20), y, c, h);
                    }
                }
                app.map_rewrite_flg = 1;
                break;
            case 5://CROSS_SLIDE
                for (i = 0; i < 32; i++)
                {
                    __setColor(app, 0);
                    // Each of 32 rows, 20 pixels high, gets a stepped point 8 to 32 pixels wide
                    // that moves right. Its position comes from the row's start plus
                    // elapsed*speed/32, as set up in efe_set.
                    b = app.efe_draw_slide_x[i] + 8 + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) / 32;
                    _fillRect((x + b), i * 20, 8, 2);
                    _fillRect((x + b), i * 20 + 2, 16, 3);
                    _fillRect((x + b), i * 20 + 5, 24, 3);
                    _fillRect((x + b), i * 20 + 8, 32, 4);
                    _fillRect((x + b), i * 20 + 12, 24, 3);
                    _fillRect((x + b), i * 20 + 15, 16, 3);
                    _fillRect((x + b), i * 20 + 18, 8, 2);
                    _fillRect(app.efe_draw_slide_x[i], (x + i * 20), (8 + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) / 32), 20);
                }
                break;
            case 4://CROSS_HIDE
                for (i = 0; i < 32; i++)
                {
                    __setColor(app, 0);
                    // Here rows are 8 pixels high and the point trails left of b. The fill from b
                    // to the right edge clamps its width at 0 once b passes w.
                    b = app.efe_draw_slide_x[i] + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) / 32;
                    _fillRect((x + b - 8), i * 8, 8, 1);
                    _fillRect((x + b - 16), i * 8 + 1, 16, 1);
                    _fillRect((x + b - 24), i * 8 + 2, 24, 1);
                    _fillRect((x + b - 32), i * 8 + 3, 32, 1);
                    _fillRect((x + b - 24), i * 8 + 4, 24, 1);
                    _fillRect((x + b - 16), i * 8 + 5, 16, 1);
                    _fillRect((x + b - 8), i * 8 + 6, 8, 1);
                    _fillRect((x + b), i * 8, (w - b) >= 0 ? (w - b) : 0, 8);
                }
                break;
            case 6://BAR_SLIDE
                {
                    __setColor(app, 0);
                    // The bar count comes from screen_height and the KEY_DIR_27 and KEY_DIR_28
                    // constants. A new pair of bars starts each elapsed tick, up to that count.
                    b = ((screen_height + KEY_DIR_27) / KEY_DIR_28);
                    for (a = 0; a < b; a++)
                    {
                        if ((1 + app.efe_draw_st_time - app.efe_draw_time) <= a) break;
                        // Bar a is 1 + 2*(ticks since it started) high, capped at 20. Every bar
                        // shifts up by the elapsed count, capped at 14. Each bar is drawn once
                        // from the top and mirrored from the bottom.
                        c = 1 + ((1 + app.efe_draw_st_time - app.efe_draw_time) - a - 1) * 2;
                        if (c > 20) c = 20;
                        r = 1 + app.efe_draw_st_time - app.efe_draw_time - 1;
                        if (r > 14) r = 14;
                        _fillRect(x, -screen_ofy + 14 + (a * 20) - r, w, c);
                        _fillRect(x, 640 + screen_ofy - 6 - (a * 20) - r, w, c);
                    }
                }
                break;
            case 8://ZOOM_OUT
                __setColor(app, 0);
                // The border thickness goes from 120 down to 0 as time counts down, using a 16.16
                // ratio. For example, with st_time 20 and time 10, (120*65536)/20 = 393216, and
                // 10*393216/65536 = 60.
                c = ((app.efe_draw_time * ((120 * 65536) / app.efe_draw_st_time)) / 65536);
                for (a = 0; a < 2; a++)
                {
                    _fillRect(x, 0, w, c);
                    _fillRect(x, 640 - c, w, c);
                }
                for (a = 0; a < 2; a++)
                {
                    _fillRect(x, c, c, 640 - c * 2);
                    _fillRect(x + w - c, c, c, 640 - c * 2);
                }

                app.map_rewrite_flg = 1;
                break;
            case 9://ZOOM_IN
                __setColor(app, 0);
                // The reverse of case 8: thickness uses elapsed ticks, so the border grows from 0
                // to 120.
                c = (((app.efe_draw_st_time - app.efe_draw_time) * ((120 * 65536) / app.efe_draw_st_time)) / 65536);
                for (a = 0; a < 2; a++)
                {
                    _fillRect(x, 0, w, c);
                    _fillRect(x, 640 - c, w, c);
                }
                for (a = 0; a < 2; a++)
                {
                    _fillRect(x, c, c, 640 - c * 2);
                    _fillRect(x + w - c, c, c, 640 - c * 2);
                }

                app.map_rewrite_flg = 1;
                break;
            case 11://box
            case 12:
                __setColor(app, 0);
                // 12 closes the box, with b counting up from the start. 11 opens it, with b
                // counting down the remaining time. The b++ puts the count one tick ahead, so the
                // first frame of 12 already draws one step.
                b = (app.efe_draw_flg == 12) ? app.efe_draw_st_time - app.efe_draw_time : app.efe_draw_time;
                b++;
                // The 20.12 rates from efe_set are multiplied by b and divided by 4096 to get
                // pixel lengths for each of the four edges.
                a = (int)(app.efe_para_fix[1] * b / 4096f);
                c = (int)(app.efe_para_fix[3] * b / 4096f);
                _fillRect(x, y, w, (int)(app.efe_para_fix[0] * b / 4096f));
                _fillRect(x, h - a, w, a);
                _fillRect(x, y, (int)(app.efe_para_fix[2] * b / 4096f), h);
                _fillRect(x + (w - c), y, c, h);
                break;
            case 13://fade heal
            case 14:
                if (app.efe_draw_flg == 13)
                {
                    // 255/st_time is integer division, so the top alpha can be under 255. For
                    // example, st_time 10 gives steps of 25 and a maximum of 250. Case 13 fades
                    // black down with the remaining time, and case 14 builds it up with the
                    // elapsed time.
                    a = (255 / app.efe_draw_st_time) * app.efe_draw_time;
                }
                else
                {
                    b = app.efe_draw_st_time - app.efe_draw_time;
                    a = (255 / app.efe_draw_st_time) * (b);
                    if (a > 255)
                        a = 255;
                }
                // alpha_mode must be put back to 0 after the fill, because shared_data is shared
                // with other drawing.
                shared_data.alpha_mode = 2;
                if (app.efe_draw_next_bg != 0)
                    h = app.efe_draw_next_bg;
                // Black with the computed alpha in the top byte. A nonzero efe_draw_next_bg limits
                // the height, as in cases 2 and 3.
                fillRectRGB(x, y, w, h, 0x0 | ((a & 0xff) << 24), 0, 1);
                shared_data.alpha_mode = 0;
                i3d_flush(app);
                break;
            case 15://fade red
            case 16:
                if (app.efe_draw_flg == 15)
                {
                    a = (255 / app.efe_draw_st_time) * app.efe_draw_time;
                }
                else
                {
                    b = app.efe_draw_st_time - app.efe_draw_time;
                    a = (255 / app.efe_draw_st_time) * (b);
                    if (a > 255)
                        a = 255;
                }
                shared_data.alpha_mode = 1;
                if (app.efe_draw_next_bg != 0)
                    h = app.efe_draw_next_bg;
                // The same fade, but in white with alpha_mode 1. Case 15 falls with the remaining
                // time, and case 16 rises with the elapsed time.
                fillRectRGB(x, y, w, h, 0xffffff | ((a & 0xff) << 24), 0, 1);
                shared_data.alpha_mode = 0;
                i3d_flush(app);
                break;
            case 17://flash
            case 18:
                // The angle steps by 180/st_time (integer) per elapsed tick. The sin_get value is
                // scaled by spd and divided by 65536, so spd sets the alpha at the peak of the
                // flash.
                a = (int)((180 / app.efe_draw_st_time) * (app.efe_draw_st_time - app.efe_draw_time));
                a = (app.efe_draw_spd * sin_get(a)) / 65536;
                int up;
                if (app.efe_draw_flg == 17)
                {
                    shared_data.alpha_mode = 2;
                    // Keeps the low 24 bits of efe_draw_next_bg as the RGB color and puts the
                    // computed alpha in the top byte. Case 18 instead always flashes white.
                    up = ((app.efe_draw_next_bg & 0x000000ff) & 0xff) |
                        (((app.efe_draw_next_bg >> 8) & 0x000000ff) & 0xff) << 8 |
                        (((app.efe_draw_next_bg >> 16) & 0x000000ff) & 0xff) << 16 |
                        ((a & 0xff) << 24);
                }
                else
                {
                    shared_data.alpha_mode = 1;
                    up = 0xffffff | ((a & 0xff) << 24);
                }
                fillRectRGB(x, y, w, h, up, 0, 1);
                shared_data.alpha_mode = 0;
                i3d_flush(app);
                break;
            case 20://CLOSE_DOOR
                __setColor(app, 0);
                // Even rows come from the left and odd rows from the right. Each 20-pixel row is
                // split into strips of 7/7/6 pixels (6/7/7 for rows 16 and up), with lengths +8,
                // +4 and +0, which gives a stepped edge. Lengths grow by efe_draw_slide_spd[i] for
                // each elapsed tick plus one.
                for (i = 0; i < 32; i += 2)
                {
                    if (i < 16)
                    {
                        _fillRect(app.efe_draw_slide_x[i], (x + (i * 20)), ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) + 8, 7);
                        _fillRect(app.efe_draw_slide_x[i], (x + (i * 20) + 7), ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) + 4, 7);
                        _fillRect(app.efe_draw_slide_x[i], (x + (i * 20) + 14), (((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i])), 6);
                    }
                    else
                    {
                        _fillRect(app.efe_draw_slide_x[i], (x + (i * 20)), (((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i])), 6);
                        _fillRect(app.efe_draw_slide_x[i], (x + (i * 20) + 6), ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) + 4, 7);
                        _fillRect(app.efe_draw_slide_x[i], (x + (i * 20) + 13), ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) + 8, 7);
                    }
                }
                for (i = 1; i < 32; i += 2)
                {
                    if (i < 16)
                    {
                        _fillRect((x + w + (app.efe_draw_slide_x[i] * -1) - ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) - 8), i * 20, ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) + 8, 7);
                        _fillRect((x + w + (app.efe_draw_slide_x[i] * -1) - ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) - 4), (i * 20) + 7, ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) + 4, 7);
                        _fillRect((x + w + (app.efe_draw_slide_x[i] * -1) - ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i])), (i * 20) + 14, (((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i])), 6);
                    }
                    else
                    {
                        _fillRect((x + w + (app.efe_draw_slide_x[i] * -1) - ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i])), (i * 20), (((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i])), 6);
                        _fillRect((x + w + (app.efe_draw_slide_x[i] * -1) - ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) - 4), (i * 20) + 6, ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) + 4, 7);
                        _fillRect((x + w + (app.efe_draw_slide_x[i] * -1) - ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) - 8), (i * 20) + 13, ((app.efe_draw_st_time - app.efe_draw_time + 1) * app.efe_draw_slide_spd[i]) + 8, 7);
                    }
                }
                break;
            case 19://OPEN_DOOR
                __setColor(app, 0);
                // The reverse of case 20: strips start w+120 long and shrink by speed times
                // elapsed ticks. The odd rows' left edge moves right from x - 120, and 1080 is 960
                // + 120 for those rows.
                for (i = 0; i < 32; i += 2)
                {
                    if (i < 16)
                    {
                        _fillRect((x + app.efe_draw_slide_x[i]), (i * 20), (w + 120 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) + 8, 7);
                        _fillRect((x + app.efe_draw_slide_x[i]), ((i * 20) + 7), (w + 120 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) + 4, 7);
                        _fillRect((x + app.efe_draw_slide_x[i]), (i * 20) + 14, (w + 120 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]), 6);
                    }
                    else
                    {
                        _fillRect((x + app.efe_draw_slide_x[i]), (i * 20), (w + 120 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]), 6);
                        _fillRect((x + app.efe_draw_slide_x[i]), ((i * 20) + 6), (w + 120 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) + 4, 7);
                        _fillRect((x + app.efe_draw_slide_x[i]), (i * 20) + 13, (w + 120 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) + 8, 7);
                    }
                }
                for (i = 1; i < 32; i += 2)
                {
                    if (i < 16)
                    {
                        _fillRect((x - 120 + (app.efe_draw_slide_x[i] * -1) + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i])), (i * 20), (1080 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]), 7);
                        _fillRect((x - 120 + (app.efe_draw_slide_x[i] * -1) + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) + 4), (i * 20) + 7, (1080 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) - 4, 7);
                        _fillRect((x - 120 + (app.efe_draw_slide_x[i] * -1) + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) + 8), (i * 20) + 14, (1080 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) - 8, 6);
                    }
                    else
                    {
                        _fillRect((x - 120 + (app.efe_draw_slide_x[i] * -1) + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) + 8), (i * 20), (1080 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) - 8, 6);
                        _fillRect((x - 120 + (app.efe_draw_slide_x[i] * -1) + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) + 4), (i * 20) + 6, (1080 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]) - 4, 7);
                        _fillRect((x - 120 + (app.efe_draw_slide_x[i] * -1) + ((app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i])), (i * 20) + 13, (1080 - (app.efe_draw_st_time - app.efe_draw_time) * app.efe_draw_slide_spd[i]), 7);
                    }
                }
                break;
            case 21://move
                // Moves layer_zoom[1] step by step from the start stored in efe_para_fix[0] by the
                // per-tick delta. disp_efe_ctrl sets the exact target at the end.
                layer_zoom[1] = app.efe_para_fix[0] / 65536f + (app.efe_draw_next_bg / 65536f) * (app.efe_draw_st_time - app.efe_draw_time);

                break;
            case 22:
                // Counts in pairs of ticks. Steps 0 and 2 flash white, steps 3 to 10 show the
                // eight frames below, and later steps fill black.
                a = (app.efe_draw_st_time - app.efe_draw_time) / 2;
                if (a < 3)
                {
                    if (a % 2 == 0)
                    {
                        __setColor(app, 0x00ffffff);
                        _fillRect(0, 0, 960, 640);
                    }
                }
                else if (a < 11)
                {
                    a -= 3;
                    // Frames are 256x128 cells in two columns of all_img[39]: a%2 picks the column
                    // and a/2 the row. Each is stretched to (w+2) by (h+2) to cover the area.
                    SprReqSubF(shared_data.all_img[39], x, y, (a % 2) << 8, (a / 2) * 128, 256, 128, 0, 0, (w + 2) / 256f, (h + 2) / 128f, 0, -1, 0, 100, 100);
                }
                else
                {
                    __setColor(app, 0x00000000);
                    _fillRect(0, 0, 960, 640);
                }
                break;
        } // end switch
    }// END FUNC

    // disp effect //
    // app.efe_draw_flg control ! //
    private bool disp_efe_ctrl(gameSystem.GameLib app)
    {
        bool r = false;
        // On the first tick of an opening-style effect (2, 4, 8, 11, 13, 15, 19), scr_flg[59] is
        // cleared.
        if (app.efe_draw_time == app.efe_draw_st_time)
        {
            if (app.efe_draw_flg == 2 || app.efe_draw_flg == 4 || app.efe_draw_flg == 8 ||
                app.efe_draw_flg == 11 || app.efe_draw_flg == 13 || app.efe_draw_flg == 15 ||
                app.efe_draw_flg == 19)
            {
                app.scr_flg[59] = 0;
            }
        }

        // Called once per frame. When it returns true, the timer has just reached 0.
        app.efe_draw_time--;

        if (app.efe_draw_time == 0)
        {
            r = true;
            // These effects leave the screen covered at the end. They set not_flip_cnt to 1 and
            // mark scr_flg[59] as 1, or 3 for the white fade 16.
            if (app.efe_draw_flg == 3 ||
                 app.efe_draw_flg == 6 ||
                 app.efe_draw_flg == 5 ||
                 app.efe_draw_flg == 9 ||
                 app.efe_draw_flg == 12 ||
                 app.efe_draw_flg == 14 ||
                 app.efe_draw_flg == 16 ||
                 app.efe_draw_flg == 20 ||
                 app.efe_draw_flg == 22)	// 終了を維持するもの
            {
                app.not_flip_cnt = 1;
                if (app.efe_draw_flg != 16)
                    app.scr_flg[59] = 1;
                else
                    app.scr_flg[59] = 3;	// 黙って画面をエフェクトするが プッシュキー待ちが無いという特殊
            }
            else if (app.efe_draw_flg == 21)
            {
                // Sets the exact target zoom, so rounding in the per-tick steps of case 21 leaves
                // no gap. A target of 100 also sets zoom_normal_flg.
                layer_zoom[1] = app.efe_draw_spd / 100f;
                if (app.efe_draw_spd == 100)
                    zoom_normal_flg = 1;
            }

            app.efe_draw_flg |= 0x80;

            if (app.game_end_flg == 0)
            {
                //エフェクトによるワープ待ち
                if (app.efe_wait_pha == 1)
                {
                    // Phase 1 (box closed through efe_wait_set(1)) moves to 2. A stored warp
                    // target, where x is not -1, is applied once and then cleared. The opening box
                    // then starts only when scr_hensu[6] is 0.
                    app.efe_wait_pha = 2;
                    if (app.efe_wait_worp_x != -1)
                    {
                        chara_worp(app, app.efe_wait_worp_x,
                                app.efe_wait_worp_y, app.efe_wait_worp_muki);
                        app.efe_wait_worp_x = -1;
                    }
                    if (app.scr_hensu[6] == 0)
                        efe_wait_set(app, 3);
                }
                else if (app.efe_wait_pha == 3)
                {
                    // Phase 3 means the opening box has finished, so the warp chain ends and the
                    // effect number is cleared.
                    app.efe_wait_pha = 0;
                    app.efe_draw_flg = 0;
                }
                if (app.efe_end_next_pha != 0)
                {
                    app.gamPha = app.efe_end_next_pha;

                    app.efe_end_next_pha = -1;

                    // A finished fade-in (14) is followed at once by fade-out 13 over 5, which is
                    // 10 ticks after doubling.
                    if ((app.efe_draw_flg & (0xff ^ 0x80)) == 14)
                        efe_set(app, 13, 5, 0, 0, 0);
                }
            }
        }
        return r;
    }

    // effect wait setting
    // app.efe_wait_pha //
    // phase 1 ERASE ON , 3 : ERASE OFF // 
    private void efe_wait_set(gameSystem.GameLib app, int pha)
    {

        int x = 0, y = 0;

        if (app.scr_hensu[290] > 0)
        {

            int c;
            int p = app.plyIdx;

            // Searches from index scr_hensu[290] down to 0 for the entry that holds plyIdx, and
            // uses that entry's view scroll and offset.
            for (c = app.scr_hensu[290]; c >= 0; c--)
            {
                if (app.scr_hensu[291 + c] == p)
                    break;
            }

            // The player's position on screen, plus 30, is passed to efe_set as spd (x) and bg
            // (y). The box edges then close in on or open out from that point.
            x = app.gchr_x[p] - app.v2_scr_x[c] + 30 + app.v2_scr_ofs_x[c];
            y = app.gchr_y[p] - app.v2_scr_y[c] + 30 + app.v2_scr_ofs_y[c];
        }
        else
        {
            // With no entries in scr_hensu[290], the single view's scroll is used, centered on the
            // character v2_scr_chr.
            x = app.gchr_x[app.v2_scr_chr] - app.scr_now_x + 30;
            y = app.gchr_y[app.v2_scr_chr] - app.scr_now_y + 30;
        }

        switch (pha)
        {
            case 1:
                // Phase 1 closes the box (12) and phase 3 opens it (11), each over 4, which is 8
                // ticks after doubling. Any other phase value computes the point but starts
                // nothing.
                efe_set(app, 12, 4, x, y, 0);
                app.efe_wait_pha = 1;
                break;
            case 3:
                efe_set(app, 11, 4, x, y, 0);
                app.efe_wait_pha = 3;
                break;
        }
    }

    // check event //
    private short chk_event(gameSystem.GameLib app, int place, int chk_num)
    {
        int i, j;

        short[][][] te = eve_field_map_tbl;

        short b, up, k, o, st;

        short k_var;
        short n_var, ret = 0;
        short r;
        // n_var = default condition mark
        n_var = 0;
        // 9999 is returned when no event passes.
        ret = 9999;

        r = (short)eve_field_map_tbl[chk_num].Length;
        // event max per 1 matrix code

        // check matrix code
        for (b = 0; b < r; b++)
        {

            // Word 0 of each entry is the event number. A negative value ends the scan early.
            n_var = eve_field_map_tbl[chk_num][b][0];

            if (n_var < 0)
                break;

            // scr_flg == 1000/0000
            if (app.scr_flg[230 + n_var] == 0)
            {

                // j becomes 1 at the first failing condition. An entry with only word 0 has no
                // conditions and passes.
                j = 0;
                if ((int)eve_field_map_tbl[chk_num][b].Length > 1)
                {
                    for (k = 1, i = (int)eve_field_map_tbl[chk_num][b].Length; k < i; k++)
                    {
                        //上位5bitを9bitに
                        o = (short)(te[chk_num][(int)b][(int)k] & 0xfe00);
                        //下位の9bit部
                        k_var = (short)(te[chk_num][(int)b][(int)k] & 0x01ff);
                        up = 0;
                        // Opcodes with any bit of 0x4e00 read the next word as their operand, and
                        // k moves past it. For example, 0x0403 followed by 7 requires scr_hensu[3]
                        // == 7.
                        if ((o & 0x4e00) != 0)
                        {
                            k++;
                            up = te[chk_num][(int)b][(int)k];
                        }
                        // An opcode not listed here imposes no condition, so such a word passes.
                        switch (o)
                        {
                            case 0x2000:			// FLG==1
                                // For example, the word 0x2005 fails when scr_flg[5] is 0.
                                if (app.scr_flg[(int)k_var] == 0)
                                    j = 1;
                                break;
                            case 0x1000:			// FLG==0
                                if (app.scr_flg[(int)k_var] != 0)
                                    j = 1;
                                break;
                            case 0x0200:			// HENSU>=数値
                                if (app.scr_hensu[(int)k_var] < up)
                                    j = 1;
                                break;
                            case 0x0400:			// HENSU==数値
                                if (app.scr_hensu[(int)k_var] != up)
                                    j = 1;
                                break;
                            case 0x0800:			// HENSU<=数値
                                if (app.scr_hensu[(int)k_var] > up)
                                    j = 1;
                                break;
                            case 0x4000:			// アイテムが数値以上か
                                // Passes when get_have_item_num for item k_var is at least the
                                // operand.
                                st = (short)get_have_item_num(app, k_var, 0);
                                if (st < up)
                                    j = 1;
                                break;
                        }
                        if (j != 0)
                            break;
                    }
                }
                if (j == 0)
                {
                    // The first event, in table order, that passes all its conditions is returned.
                    ret = n_var;
                    break;
                }
            }
        }
        return ret;
    }

    // item soubi
    // arg from action_command_item
    private void item_soubi(gameSystem.GameLib app, int mode, int item_no,
                    int soubi_chr, int ini_soubi, int hp_mode)
    {
        // Passes all arguments to item_soubi_sub, with 0 for its last parameter.
        item_soubi_sub(app, mode, item_no, soubi_chr, ini_soubi, hp_mode, 0);
    }

}
