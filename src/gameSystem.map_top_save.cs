public partial class gameSystem
{


    /// <summary>
    /// Zoom limits per map, indexed by scr_hensu[299] - 1; each row is a flat list of (area, limit)
    /// pairs that map_zoom_limit_chk scans two entries at a time.
    /// </summary>
    short[][] map_zoom_limit_tbl;
    /// <summary>
    /// Screen tint rules for top_half_draw; each row holds a flag index (negative means no flag
    /// needed), a map value matched against scr_hensu[299], an RGB colour, an alpha percentage, an
    /// alpha_mode, and from index 5 on the area ids the row applies to.
    /// </summary>
    int[][] top_half_area_tbl;
    /// <summary>
    /// Spawn settings per spawn pattern, with rows 0..7 used for object types 0 and 3 and rows
    /// 8..15 for type 2: column 0 is an x offset, column 1 a base pattern number, and columns 2 and
    /// 3 are the two speed values passed to map_top_obj_make.
    /// </summary>
    int[,] top_obj_make_tbl;
    /// <summary>
    /// Tint colour for kind-2 objects, indexed by scr_hensu[299] - 1, so it is only read while that
    /// value is nonzero.
    /// </summary>
    int[] kumo2_col_tbl;
    /// <summary>
    /// Pulse settings for kind-2 objects: [variant, channel, k], where k = 0 is the rest value, k =
    /// 1 the peak value and k = 2 the period in frames; the variant comes from the top byte of the
    /// object's pattern word (0..7).
    /// </summary>
    int[,,] kumo2_ctrl_tbl;
    /// <summary>
    /// Map data file names indexed [idx][type]; an empty name means that entry has no file to read.
    /// </summary>
    string[][] map_ptn_file_tbl;

    /// <summary>
    /// Spawns and moves the overlay objects kept in app.map_top_obj_* and draws those that have a
    /// pattern. Positions are fixed point, scaled by 65535. Slot kind map_top_obj_use: -1 free, 0
    /// world-space drifting object, 1 screen-space falling object with wind, 2 world-space pulsing
    /// object, 3 screen-space object drawn later by map_top_obj_draw2.
    /// </summary>
    void map_top_obj_draw(gameSystem.GameLib app)
    {
        int i, j;
        int x = 0, y = 0, ptn_no = 0, map_tbl_idx = -1;
        // Horizontal jitter for kind-1 objects: about half a pixel left, none, or half a pixel
        // right, since 0x7fff is half of the 65535 scale.
        int[] w_tbl = new int[] { -0x7fff, 0, 0x7fff };
        int wind = 0;

        if (app.map_top_obj_on != 0) {
            if (app.rireki_disp_flg == 0) {
                // The frame counter only advances while rireki_disp_flg is clear, so spawning and
                // the mode timers pause together.
                app.map_top_obj_make_time++;
                if (app.map_top_obj_type == 0 || app.map_top_obj_type == 3) {
                    // Types 0 and 3 spawn one object every 600 frames; for type 3 the same tick
                    // can also start the darkened phase, with a 30% chance, when the screen is not
                    // locked and no message is waiting.
                    if (app.map_top_obj_make_time % 600 == 0) {
                        if (app.map_top_obj_type == 3 && app.map_top_obj_mode == 0) {
                            if (srnd(app) % 100 < 30 && !Scr_lock_chk(app) && app.scr_msg_wait == 0) {
                                app.map_top_obj_mode = 1;
                            }
                        }

                        // Type 3 stops spawning normal objects once its darkened phase has started
                        // (mode 1 or higher).
                        if (app.map_top_obj_type == 0 || app.map_top_obj_mode == 0) {
                            ptn_no = srnd(app) & 7;
                            // Picks one of three consecutive patterns that start at the row's base
                            // pattern.
                            map_tbl_idx = top_obj_make_tbl[ptn_no, 1] + srnd(app) % 3;
                            // When the layer is zoomed or zoom_normal_flg is set, the row's x
                            // offset and the pattern height are doubled, and the spawn point moves
                            // half a screen left and 320 pixels higher so the object still starts
                            // above the view.
                            if (layer_zoom[1] != 1.0f || zoom_normal_flg != 0) {
                                x = app.scr_x - screen_width / 2 + top_obj_make_tbl[ptn_no, 0] * 2 + srnd(app) % KEY_ALL_WORK_IDX - 60;
                                y = app.scr_y - 320 - get_ptn_height(app, map_tbl_idx) * 2;
                            }
                            else {
                                x = app.scr_x + top_obj_make_tbl[ptn_no, 0] + srnd(app) % KEY_ALL_WORK_IDX - 60;
                                y = app.scr_y - get_ptn_height(app, map_tbl_idx) * 2;
                            }

                            // Pixel positions become 65535-scaled fixed point before the slot is
                            // filled as kind 0.
                            map_top_obj_make(app, 0, x * 65535, y * 65535, map_tbl_idx, top_obj_make_tbl[ptn_no, 2], top_obj_make_tbl[ptn_no, 3]);
                        }
                    }

                    // Type 3 state machine: mode 1 runs a 10-frame fade-in, mode 2 is the active
                    // phase, and mode 3 counts up to KEY_DIR_8 frames before returning to mode 0.
                    // map_top_obj_draw2 reads the same mode and sub_time to shade the screen.
                    if (app.map_top_obj_type == 3 && app.map_top_obj_mode >= 1) {
                        if (app.map_top_obj_mode == 3) {
                            app.map_top_obj_sub_time++;
                            if (app.map_top_obj_sub_time >= KEY_DIR_8) {
                                app.map_top_obj_mode = 0;
                                app.map_top_obj_sub_time = 0;
                            }
                        }
                        else if (app.map_top_obj_mode == 1) {
                            app.map_top_obj_sub_time++;
                            if (app.map_top_obj_sub_time >= 10) {
                                app.map_top_obj_mode = 2;
                                app.map_top_obj_sub_time = 0;
                            }
                        }
                        else if (app.map_top_obj_mode == 2) {
                            // The active phase ends at once if the screen becomes locked or a
                            // message starts; otherwise it ends at random, checked every 300
                            // frames.
                            if (Scr_lock_chk(app) || app.scr_msg_wait != 0) {
                                app.map_top_obj_mode = 3;
                                app.map_top_obj_sub_time = 0;
                            }
                            else if (app.map_top_obj_make_time % 300 == 0 && srnd(app) % 100 < KEY_DIR_28) {
                                app.map_top_obj_mode = 3;
                                app.map_top_obj_sub_time = 0;
                            }

                            if (app.map_top_obj_make_time % 5 == 0) {
                                // Rows spawn only on frames divisible by 5, so this index is 0 or
                                // 5; index 5 shifts the whole row left by half a column spacing,
                                // so successive rows interleave.
                                map_tbl_idx = app.map_top_obj_make_time % 10;
                                j = KEY_DIR_12;
                                for (i = 0; i < j; i++) {
                                    // The 12-column row (j) spans one and a half screen widths,
                                    // starts half a screen left of the visible area, gets a small
                                    // random offset, and sits just above the top edge.
                                    x = -screen_ofx - screen_width / 2 + (screen_width + screen_width / 2) / j * i + srnd(app) % KEY_DIR_8 - 10 - (screen_width + screen_width / 2) / j / 10 * map_tbl_idx;
                                    y = -screen_ofy - KEY_DIR_ANA_ALL + srnd(app) % KEY_DIR_18;
                                    // Kind-3 objects are made with pattern -1, so this function
                                    // skips drawing them and map_top_obj_draw2 draws them instead;
                                    // the return value is the slot index, negative when nothing
                                    // was made.
                                    ptn_no = map_top_obj_make(app, 3, x * 65535, y * 65535, -1, (KEY_DIR_8 - (srnd(app) % KEY_DIR_8 - 10)) * 65535, (KEY_DIR_28 - (srnd(app) % KEY_DIR_8 - 10)) * 65535);
                                    if (ptn_no >= 0) {
                                        // map_top_obj_draw2 passes this work value on to
                                        // draw_ptn_sub2 for the slot.
                                        app.map_top_obj_work[ptn_no] = 330;
                                    }
                                }
                            }
                        }

                    }

                }
                else if (app.map_top_obj_type == 1) {

                }
                else if (app.map_top_obj_type == 2) {
                    if (app.map_top_obj_make_time % 600 == 0) {
                        ptn_no = (srnd(app) & 7) + 8;
                        // The variant (0..7) is packed into bits 24 and up, above the pattern
                        // number; the drawing code below splits them again, and the height lookup
                        // masks the variant off first.
                        map_tbl_idx = top_obj_make_tbl[ptn_no, 1] | (srnd(app) & 7) << 24;
                        if (layer_zoom[1] != 1.0f || zoom_normal_flg != 0) {
                            x = app.scr_x - screen_width / 2 + top_obj_make_tbl[ptn_no, 0] * 2 + srnd(app) % KEY_ALL_WORK_IDX - 60;
                            y = app.scr_y - 320 - get_ptn_height(app, map_tbl_idx & 0xffffff);
                        }
                        else {
                            x = app.scr_x + top_obj_make_tbl[ptn_no, 0] + srnd(app) % KEY_ALL_WORK_IDX - 60;
                            y = app.scr_y - get_ptn_height(app, map_tbl_idx & 0xffffff);
                        }

                        map_top_obj_make(app, 2, x * 65535, y * 65535, map_tbl_idx, top_obj_make_tbl[ptn_no, 2], top_obj_make_tbl[ptn_no, 3]);

                    }
                }
            }

            // Wind speed in fixed point per frame, added only to kind-1 objects.
            wind = app.map_top_obj_wind * 65535;

            // Clipping is off while the overlay is drawn and is turned back on after the loop.
            clip_enable_flg = false;
            for (i = 0; i < 400; i++) {
                if (app.map_top_obj_use[i] < 0) {
                    continue;
                }

                // Kind 0 keeps moving even while rireki_disp_flg is set. In modes 1 to 3 its alpha
                // drops by 10 each frame, and at 0 the removal test below frees the slot.
                if (app.map_top_obj_use[i] == 0) {
                    app.map_top_obj_x[i] += app.map_top_obj_spdx[i];
                    app.map_top_obj_y[i] += app.map_top_obj_spdy[i];
                    x = app.map_top_obj_x[i] / 65535 - app.scr_x;
                    y = app.map_top_obj_y[i] / 65535 - app.scr_y;

                    if (app.map_top_obj_mode >= 1) {
                        app.map_top_obj_alpha[i] -= 10;
                        if (app.map_top_obj_alpha[i] <= 0) {
                            app.map_top_obj_alpha[i] = 0;
                        }
                    }
                }
                else if (app.map_top_obj_use[i] == 1) {
                    if (app.rireki_disp_flg == 0) {
                        // Kind 1 works in screen pixels: each frame adds a random horizontal
                        // jitter, a random 0 to 2 pixel drop plus its own vertical speed, and wind
                        // only while the object is within the horizontal screen band.
                        app.map_top_obj_x[i] += w_tbl[srnd(app) % 3];
                        app.map_top_obj_y[i] += srnd(app) % 3 * 65535 + app.map_top_obj_spdy[i];
                        if (app.map_top_obj_x[i] / 65535 >= -screen_ofx && app.map_top_obj_x[i] / 65535 < 960 + screen_ofx) {
                            app.map_top_obj_x[i] += wind;
                        }
                    }                                     
                    x = app.map_top_obj_x[i] / 65535;
                    y = app.map_top_obj_y[i] / 65535;
                    // With wind blowing, an object that has just left one side (within 10 pixels)
                    // wraps to the opposite edge, so a steady stream keeps crossing the screen.
                    if (app.map_top_obj_wind != 0) {
                        if (app.map_top_obj_x[i] / 65535 >= 960 + screen_ofx && app.map_top_obj_x[i] / 65535 < 960 + screen_ofx + 10) {
                            app.map_top_obj_x[i] = -screen_ofx * 65535;
                        }
                        else if (app.map_top_obj_x[i] / 65535 < -screen_ofx && app.map_top_obj_x[i] / 65535 > -screen_ofx - 10) {
                            app.map_top_obj_x[i] = (960 + screen_ofx - 1) * 65535;
                        }
                    }

                }
                else if (app.map_top_obj_use[i] == 2) {
                    if (app.rireki_disp_flg == 0) {
                        app.map_top_obj_x[i] += app.map_top_obj_spdx[i];
                        app.map_top_obj_y[i] += app.map_top_obj_spdy[i];
                    }
                    x = app.map_top_obj_x[i] / 65535 - app.scr_x;
                    y = app.map_top_obj_y[i] / 65535 - app.scr_y;
                }
                else if (app.map_top_obj_use[i] == 3) {
                    app.map_top_obj_x[i] += app.map_top_obj_spdx[i];
                    app.map_top_obj_y[i] += app.map_top_obj_spdy[i];
                    x = app.map_top_obj_x[i] / 65535;
                    y = app.map_top_obj_y[i] / 65535;
                }
                if (app.rireki_disp_flg == 0) {
                    app.map_top_obj_time[i]++;
                }

                // A slot is freed when a kind-3 object passes the bottom or right edge, when any
                // object falls below one and a half screen heights, or when its alpha reaches 0.
                if ((app.map_top_obj_use[i] == 3 && (y >= 640 + screen_ofy || x >= 960 + screen_ofx))
                    || (y >= screen_height + screen_height / 2 || app.map_top_obj_alpha[i] == 0)) {
                    app.map_top_obj_use[i] = -1;
                    continue;
                }

                // Objects without a pattern stay alive and keep moving, but are not drawn here.
                if (app.map_top_obj_ptn[i] < 0) {
                    continue;
                }
                if (app.map_top_obj_use[i] == 2) {
                    map_tbl_idx = (app.map_top_obj_ptn[i] >> 24) & 0xff;
                    ptn_no = app.map_top_obj_ptn[i] & 0xffffff;

                    int c = 0, i1, w;
                    int[] w2 = new int[3];

                    for (c = 0; c < 3; c++) {
                        // Each channel follows a triangle wave. Over the first half of the period
                        // it moves linearly from the rest value to the peak, then it moves back.
                        // For example, with rest 80, peak 100 and period 40: t = 10 gives 80 + 20
                        // * 10 / 20 = 90, and t = 30 becomes 10 after subtracting 20, giving 100 -
                        // 20 * 10 / 20 = 90. Periods must be at least 2, since the code divides by
                        // w / 2.
                        int t = app.map_top_obj_time[i] % kumo2_ctrl_tbl[map_tbl_idx, c, 2];
                        w = kumo2_ctrl_tbl[map_tbl_idx, c, 2];
                        if (t < w / 2) {
                            w2[c] = kumo2_ctrl_tbl[map_tbl_idx, c, 0] + (kumo2_ctrl_tbl[map_tbl_idx, c, 1] - kumo2_ctrl_tbl[map_tbl_idx, c, 0]) * t / (w / 2);
                        }
                        else {
                            t -= w / 2;
                            w2[c] = kumo2_ctrl_tbl[map_tbl_idx, c, 1] + (kumo2_ctrl_tbl[map_tbl_idx, c, 0] - kumo2_ctrl_tbl[map_tbl_idx, c, 1]) * t / (w / 2);
                        }
                    }
                    // all_ptn holds four values per pattern; as used here, entries +2 and +3 are
                    // the width and height, and all_idx maps a pattern to its image.
                    i1 = app.all_idx[ptn_no];

                    map_tbl_idx = ptn_no * 4;

                    int col = kumo2_col_tbl[app.scr_hensu[299] - 1];
                    // Channels 2 and 1 are horizontal and vertical scale percentages; the draw
                    // position subtracts half of each scaled size so the object stays centred on
                    // (x, y) as it pulses, and channel 0 is passed just before the map colour.
                    SprReqSubRGB(shared_data.all_img[i1],
                         x - (app.all_ptn[map_tbl_idx + 2] * w2[2] / 100) / 2, y - (app.all_ptn[map_tbl_idx + 3] * w2[1] / 100) / 2, app.all_ptn[map_tbl_idx],
                         app.all_ptn[map_tbl_idx + 1], app.all_ptn[map_tbl_idx + 2], app.all_ptn[map_tbl_idx + 3], 0, 0, w2[2] / 100f, w2[1] / 100f, 0, 0, 0, w2[0], col);
                    
                }
                else if (app.map_top_obj_use[i] == 0) {
                    // Kind 0 is drawn with its fading alpha and the two 200 arguments; other kinds
                    // use the plain draw.
                    draw_ptn_sub2(app, app.map_top_obj_ptn[i], x, y, 200, 200, 0, app.map_top_obj_alpha[i], 100, 0, 0, 0, 0, 0, 0);
                }
                else {
                    draw_ptn(app, app.map_top_obj_ptn[i], x, y);
                }
            }
            clip_enable_flg = true;
        }
    }

    /// <summary>
    /// Draws the type-3 darkening overlay and the kind-3 objects on top of it, using the mode and
    /// sub_time that map_top_obj_draw advances. It is meant to follow that function in the frame.
    /// </summary>
    void map_top_obj_draw2(gameSystem.GameLib app)
    {
        int i;
        int x = 0, y = 0;

        if (app.map_top_obj_on != 0) {
            if (app.map_top_obj_mode == 1) {
                // Fade-in alpha is (sub_time / 2) * 10 percent of 255. For example, sub_time 8
                // gives i = 4, 40 * 255 / 100 = 102, so the colour is 0x66000000.
                i = app.map_top_obj_sub_time / 2;
                fillRectRGB(-screen_ofx, -screen_ofy, screen_width, screen_height, 0x00000000 | ((i * 10) * 255 / 100) << 24, 0, 1);
            }
            else if (app.map_top_obj_mode == 3) {
                i = 0;
                // The fade-out holds 50% for 10 frames, then drops 10 percentage points every 2
                // frames.
                if (app.map_top_obj_sub_time >= 10) {
                    i = (app.map_top_obj_sub_time - 10) / 2;
                }
                fillRectRGB(-screen_ofx, -screen_ofy, screen_width, screen_height, 0x00000000 | ((5 - i) * 10) * 255 / 100 << 24, 0, 1);
            }
            else if (app.map_top_obj_mode == 2) {
                // 0x7f is 50% of 255, which matches the 50% value the fade-in approaches and the
                // fade-out starts from.
                fillRectRGB(-screen_ofx, -screen_ofy, screen_width, screen_height, unchecked((int)0x7f000000), 0, 1);
            }


            clip_enable_flg = false;
            for (i = 0; i < 400; i++) {
                if (app.map_top_obj_use[i] < 0) {
                    continue;
                }
                if (app.map_top_obj_use[i] != 3) {
                    continue;
                }

                x = app.map_top_obj_x[i] / 65535;
                y = app.map_top_obj_y[i] / 65535;

                // Kind-3 positions are already screen pixels; pattern 322 is drawn with the slot's
                // work value in the second-last argument.
                draw_ptn_sub2(app, 322, x, y, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.map_top_obj_work[i], 0);
            }

            clip_enable_flg = true;
        }
    }

    /// <summary>
    /// Shifts kind-0 objects by a pixel offset so they stay in place in the world when the caller
    /// moves coordinates; it does nothing while scr_hensu[299] is nonzero, and other kinds are left
    /// untouched.
    /// </summary>
    void map_top_obj_ofs_add(gameSystem.GameLib app, int ofx, int ofy)
    {
        int i;

        if (app.scr_hensu[299] != 0) {
            return;
        }

        if (app.map_top_obj_on != 0) {
            for (i = 0; i < 400; i++) {
                if (app.map_top_obj_use[i] < 0) {
                    continue;
                }
                if (app.map_top_obj_use[i] != 0) {
                    continue;
                }
                // Offsets are pixels and are scaled to the 65535 fixed point used for positions.
                app.map_top_obj_x[i] += ofx * 65535;
                app.map_top_obj_y[i] += ofy * 65535;

            }

        }
    }

    /// <summary>
    /// Tints the whole screen for the player's current stop area, using the first top_half_area_tbl
    /// row that matches the current map, has its flag set (if it names one), and lists the area.
    /// </summary>
    void top_half_draw(gameSystem.GameLib app)
    {
        int i, j;

        int area = map_stop_area_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]);

        int k = top_half_area_tbl.Length;
        for (i = 0; i < k; i++) {
            if (top_half_area_tbl[i][1] == app.scr_hensu[299]) {
                if (top_half_area_tbl[i][0] >= 0 && app.scr_flg[top_half_area_tbl[i][0]] == 0) {
                    continue;
                }
                int l = top_half_area_tbl[i].Length;
                // Area ids start at index 5; j reaching l means the area is not listed in this
                // row.
                for (j = 5; j < l; j++) {
                    if (top_half_area_tbl[i][j] == area) {
                        break;
                    }
                }
                if (j < l) {
                    // alpha_mode is set only for this fill and then reset to 0, so later draws are
                    // not affected.
                    shared_data.alpha_mode = (sbyte)top_half_area_tbl[i][4];
                    // The alpha percentage is scaled to 0..255 and placed in the top byte; for
                    // example 50% gives 127, that is 0x7f000000 ORed with the colour.
                    fillRectRGB(-screen_ofx, -screen_ofy, screen_width, screen_height, top_half_area_tbl[i][2] | (top_half_area_tbl[i][3] * 255 / 100 << 24), 0x00000000, 1);
                    shared_data.alpha_mode = 0;
                    // Only the first matching row is drawn.
                    break;
                }
            }
        }

    }

    short get_ply_ptn(gameSystem.GameLib app, int chr)
    {
        short ptn;

        // Player pattern numbers run on from KEY_DIR_SHARP, one per character, and are narrowed to
        // short.
        ptn = (short)(KEY_DIR_SHARP + chr);

        return ptn;
    }

    int item_icon_ptn_get(gameSystem.GameLib app, int item_no)
    {
        int ptn_no;

        ptn_no = get_item_icon(item_no);

        return ptn_no;
    }
    /// <summary>
    /// Draws the title screen: a 2048-pixel-wide background that scrolls back and forth, a logo
    /// revealed strip by strip, and a centred image near the bottom.
    /// </summary>
    void draw_title(gameSystem.GameLib app)
    {
        int i, j, k, y, ptn, mx;
        const int TITLE_LOGO_WIDTH = 2048;
        y = 30;

        // title_bg_cnt is a 65535-scaled offset; title_bg_add is the speed and title_bg_add_hugo
        // the direction (+1 or -1).
        app.title_bg_cnt += app.title_bg_add * app.title_bg_add_hugo;
        mx = (480 - TITLE_LOGO_WIDTH / 2) + app.title_bg_cnt / 65535;
        // The speed steps down as either edge of the background nears the matching screen edge:
        // from 32767 (half a pixel per frame) away from the edges, to 13107, 6553, 4369, 3276 and
        // 1638 within 32, 16, 8, 4 and 1 pixels, so the scroll eases into each turn.
        if (mx > -screen_ofx - 1) {
            app.title_bg_add = 1 * 1638;
        }
        else if (mx > -screen_ofx - 4) {
            app.title_bg_add = 2 * 1638;
        }
        else if (mx > -screen_ofx - 8) {
            app.title_bg_add = 4369;
        }
        else if (mx > -screen_ofx - 16) {
            app.title_bg_add = 6553;
        }
        else if (mx > -screen_ofx - 32) {
            app.title_bg_add = 13107;
        }
        else if (mx < 960 + screen_ofx - TITLE_LOGO_WIDTH + 1) {
            app.title_bg_add = 1 * 1638;
        }
        else if (mx < 960 + screen_ofx - TITLE_LOGO_WIDTH + 4) {
            app.title_bg_add = 2 * 1638;
        }
        else if (mx < 960 + screen_ofx - TITLE_LOGO_WIDTH + 8) {
            app.title_bg_add = 4369;
        }
        else if (mx < 960 + screen_ofx - TITLE_LOGO_WIDTH + 16) {
            app.title_bg_add = 6553;
        }
        else if (mx < 960 + screen_ofx - TITLE_LOGO_WIDTH + 32) {
            app.title_bg_add = 13107;
        }
        else {
            app.title_bg_add = 32767;
        }
        // Past either limit the direction flips and the drawn position is clamped to that limit;
        // title_bg_cnt itself is not clamped, and the reversed motion brings it back.
        if (mx > -screen_ofx) {
            app.title_bg_add_hugo *= -1;
            mx = -screen_ofx;
        }
        else if (mx + TITLE_LOGO_WIDTH < 960 + screen_ofx) {
            app.title_bg_add_hugo *= -1;
            mx = 960 + screen_ofx - TITLE_LOGO_WIDTH;
        }

        clip_enable_flg = false;
        // Clipping is off so the oversized background can extend past the screen edges.
        SprReq(shared_data.all_img[2], mx, -192, -1, -1, -1, -1, 0, 0, 200, 200, 0, -1, 0);
        clip_enable_flg = true;

        if (app.logo_cnt != -1) {
            ptn = 1740;
            app.logo_cnt++;
            k = 0;
            // The logo (source rectangle of pattern 1740) is cut into 10-pixel columns. Column i
            // starts fading in on frame i, with value j = (logo_cnt - i) * 2. For example, a width
            // of 35 gives 4 columns, and the last one is 5 pixels wide.
            for (i = 0; i < (int)(app.all_ptn[ptn + 2] + 9) / 10; i++) {
                if (app.logo_cnt > i) {
                    j = (app.logo_cnt - i) * 2;
                    // Once a column passes 100 it counts as fully shown; k ends as the number of
                    // leading full columns, and when those cover the whole width logo_cnt becomes
                    // -1, which ends the animation.
                    if (j > 100) {
                        k = i + 1;
                        if (k * 10 >= app.all_ptn[ptn + 2]) {
                            app.logo_cnt = -1;
                        }
                    }
                    else {
                        int width = 10;
                        if (i * 10 + 10 > app.all_ptn[ptn + 2]) {
                            width = app.all_ptn[ptn + 2] - i * 10;
                        }
                        SprReqSub(shared_data.all_img[app.all_idx[435]],
                            480 - app.all_ptn[ptn + 2] / 2 + i * 10,
                            -screen_ofy + y,
                            app.all_ptn[ptn] + i * 10, app.all_ptn[ptn + 1],
                            width, app.all_ptn[ptn + 3],
                            0, 0, 100, 100, 0, -1, 0, j, 100);
                    }
                }
            }
            // All fully shown columns are drawn as one strip at value 100 instead of separately.
            if (k > 0) {
                SprReqSub(shared_data.all_img[app.all_idx[435]],
                    480 - app.all_ptn[ptn + 2] / 2,
                    -screen_ofy + y,
                    app.all_ptn[ptn],
                    app.all_ptn[ptn + 1],
                    k * 10,
                    app.all_ptn[ptn + 3],
                    0, 0, 100, 100, 0, -1, 0, 100, 100);
            }
        }
        else {
            // After the reveal, the finished logo is drawn as pattern 435, centred.
            draw_ptn(app, 435, 480 - get_ptn_width(app, 435) / 2, -screen_ofy + y);
        }

        _drawImageNum(app, 3, 480 - Iget_image_width(3) / 2, 604 + screen_ofy);
    }

    /// <summary>
    /// Writes a save slot: it records the play time, copies the working flags and variables into
    /// the mem_* arrays, packs them into an 8000-byte buffer and stores it under index 2 + save_no.
    /// It returns the stored size, or -1 when storing failed.
    /// </summary>
    int game_save(gameSystem.GameLib app, long timew, int save_no)
    {
        int sv_buff_size;
        int sf = 1;

        app.startGameTime = currentTimeMillis();

        // The raw 64-bit timew is split into four 16-bit parts, lowest first, in
        // scr_hensu[280..283].
        app.scr_hensu[280] = (short)((timew & 0xffff) >> 0);
        app.scr_hensu[281] = (short)((timew & 0xffff0000) >> 16);
        app.scr_hensu[282] = (short)((timew >> 32) & 0xffff);
        app.scr_hensu[283] = (short)((timew >> 48) & 0xffff);
        // timew is then read as milliseconds: 284 receives whole hours and 285 the seconds left
        // within the hour. For example, 7,384,000 ms is 7384 s, which gives 2 hours and 184
        // seconds.
        timew /= 1000;
        app.scr_hensu[284] = (short)(timew / 3600);
        timew %= 3600;
        app.scr_hensu[285] = (short)timew;

        sp_chr_save(app, app.scr_hensu[299], app.scr_hensu[300]);
        if (app.yuka_dam_ptn != -1) {
            app.scr_hensu[1083] = app.yuka_dam_posx;
            app.scr_hensu[1084] = app.yuka_dam_posy;
            app.scr_hensu[1082] = app.yuka_dam_ptn;
        }

        // The mem copies are taken before the position fields below are written; the save_no 3
        // branch therefore writes both arrays itself.
        for (int i = 0; i < 2000; i++) {
            app.mem_flg[i] = app.scr_flg[i];
        }
        for (int i = 0; i < 3000; i++) {
            app.mem_hensu[i] = app.scr_hensu[i];
        }
        // Slot 3 stores the player's current object position and facing unless clr_save_flg is
        // set; other slots pass the stored position to q_save instead.
        if (save_no == 3) {
            if (app.clr_save_flg == 0) {
                app.mem_hensu[294] = app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
                app.mem_hensu[295] = app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];
                app.mem_hensu[1110] = app.scr_hensu[1110] = app.gchr_muki[app.plyIdx];
            }
        }
        else {
            q_save(app, app.scr_hensu[294], app.scr_hensu[295], app.scr_hensu[1110]);
        }

        // Buffer layout: 2000 flag bytes at offset 0, then 3000 variables as bytes from offset
        // 2000, for 8000 bytes in all; game_load unpacks the same layout.
        data_move_byte2byte(app.any_buff, app.scr_flg, 0, 0, 2000);
        data_move_short2byte(app.any_buff, app.scr_hensu, 2000, 0, 3000);

        sv_buff_size = data_idx_save(app, app.any_buff, 2 + save_no, 0, 8000);

        // Manual slots 0 to 2 record the slot number in sys_save[4] and also rewrite the system
        // data (index 0) and kakin_hensu (index 6); slot 3 only marks sys_save[17] after a
        // successful write.
        if (save_no < 3) {
            app.sys_save[4] = (sbyte)save_no;
            data_idx_save(app, app.sys_save, 0, 0, 256);
            data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);

        }
        else if (sv_buff_size > 0) {
            app.sys_save[17] = 1;
            data_idx_save(app, app.sys_save, 0, 0, 256);
        }

        if (sv_buff_size < 0 || sf < 0) {
            sv_buff_size = -1;
        }

        return sv_buff_size;
    }

    /// <summary>
    /// Clears all flags and variables in both the working and mem copies, fills them from save
    /// index 2 + load_no using the same 8000-byte layout as game_save, then resets some session
    /// fields and calls load_set.
    /// </summary>
    void game_load(gameSystem.GameLib app, int load_no)
    {
        for (int i = 0; i < 2000; i++) {
            app.mem_flg[i] = app.scr_flg[i] = 0;
        }
        for (int i = 0; i < 3000; i++) {
            app.mem_hensu[i] = app.scr_hensu[i] = 0;
        }

        data_idx_load(app, app.any_buff, 2 + load_no, 8000);
        data_move_byte2byte(app.scr_flg, app.any_buff, 0, 0, 2000);
        data_move_byte2short(app.scr_hensu, app.any_buff, 0, 2000, 3000);

        get_kakin_event_flg(app);

        // Flag 29, flag 185 and variable 59 are set from the current shared_data and sys_save
        // state rather than from the save, so whatever the file held for them is replaced.
        if (shared_data.crack_flg == 0) {
            app.scr_flg[29] = 0;
        }
        else {
            app.scr_flg[29] = 1;
        }
        app.scr_hensu[59] = 0;
        app.scr_flg[185] = 0;
        if (shared_data.crack_flg != 0) {
            app.scr_flg[185] = 2;
        }
        else if (app.sys_save[32] != 0) {
            app.scr_flg[185] = 1;
        }

        // Slot 3 also copies the loaded data into the mem arrays before load_set(app, true); slots
        // 0 to 2 call load_set(app, false) without that copy.
        if (load_no < 3) {
            load_set(app, false);
        }
        else {
            for (int i = 0; i < 2000; i++) {
                app.mem_flg[i] = app.scr_flg[i];
            }
            for (int i = 0; i < 3000; i++) {
                app.mem_hensu[i] = app.scr_hensu[i];
            }

            load_set(app, true);
        }
        game_q_save_flg = 1;
        app.bk_layer_zoom = 0;
        app.game_load_flg = 1;

        trophy_data_chk(app, -1);
    }

    int quick_save_chk(gameSystem.GameLib app)
    {
        int ret = 0;
        const int SAVE_NO = 5;

        // SAVE_NO 5 equals the 2 + save_no index that game_save uses for save_no 3; the result is
        // 1 if the file exists and 0 otherwise.
        string path = mem_path + string.Format("savedata{0}", SAVE_NO);
        if (System.IO.File.Exists(path)) {
            ret = 1;
        }
        return ret;
    }

    void cock_half_wait_init(gameSystem.GameLib app)
    {
        // With a direction key or iCade movement active the wait is zero; otherwise the wait
        // starts at KEY_DIR_28 with full alpha.
        if (shared_data.key_deg != -1 || icade_move_key_on()) {
            app.cock_half_wait = 0;
        }
        else {
            app.cock_half_wait = KEY_DIR_28;
            app.cock_draw_alpha = 100;
        }
    }

    /// <summary>
    /// Reads map data file [idx][type] into data, up to 512 KiB, and returns file_read's result; an
    /// entry with an empty name is not read and returns 1.
    /// </summary>
    int map_data_read(gameSystem.GameLib app, int type, int idx, sbyte[] data)
    {
        int ok = -1;
        if (map_ptn_file_tbl[idx][type].Length > 0) {
            ok = file_read(map_ptn_file_tbl[idx][type], data, 0, 512 * 1024);
        }
        else {
            ok = 1;
        }
        return ok;
    }

    /// <summary>
    /// Returns the zoom limit for the player's current stop area: 10 unless the current map's table
    /// has a pair for that area, in which case the first matching pair's value is used. Map value 0
    /// always gives 10.
    /// </summary>
    int map_zoom_limit_chk(gameSystem.GameLib app)
    {
        int i, area;
        int limit = 10;

        if (app.scr_hensu[299] != 0) {
            area = map_stop_area_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]);
            for (i = 0; i < map_zoom_limit_tbl[app.scr_hensu[299] - 1].Length; i += 2) {
                if (map_zoom_limit_tbl[app.scr_hensu[299] - 1][i] == area) {
                    limit = map_zoom_limit_tbl[app.scr_hensu[299] - 1][i + 1];
                    break;
                }
            }
        }
        return limit;
    }

    /// <summary>
    /// Draws the pad-change button at the bottom-right corner: pattern 130 during the cooldown,
    /// otherwise pattern 129 plus a KEY_DIR_21 key area sized to half the pattern. The button can
    /// only be pressed while it is not cooling down.
    /// </summary>
    void pad_chg_draw(gameSystem.GameLib app, int alpha)
    {
        if (app.key_pad_chg_draw != 0) {
            if (app.pad_chg_wait > 0) {
                draw_ptn_sub2(app, 130, 910 + screen_ofx, 600 + screen_ofy, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, alpha, 100, 0, 0, 0, 0, 0, 0);
            }
            else {
                draw_ptn_sub2(app, 129, 910 + screen_ofx, 600 + screen_ofy, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, alpha, 100, 0, 0, 0, 0, 0, 0);
                sys_key_req(KEY_DIR_21, 910 + screen_ofx, 600 + screen_ofy, get_ptn_width(app, 129) / 2, get_ptn_height(app, 129) / 2, 1, (short)2);
            }
        }
    }

    void pad_chg_chk(gameSystem.GameLib app)
    {
        // The toggle needs the button trigger, no cooldown, and no pending player move target
        // (both ply_next_pos values -1).
        if (app.key_pad_chg_draw != 0 && (app.joyTrg & _KEY_DIR_21) != 0 && app.pad_chg_wait == 0 && app.ply_next_pos_x == -1 && app.ply_next_pos_y == -1) {
            snd_req_sub(app, 14, 1);
            ply_next_pos_init(app);
            GSYS.route_ctrl_init(1);
            zoom_tx = zoom_ty = -1;
            // sys_save[28] switches between 0 and sys_save[42] + 1, so the non-zero setting keeps
            // the mode stored in sys_save[42].
            if (app.sys_save[28] == 0) {
                app.sys_save[28] = (sbyte)(app.sys_save[42] + 1);
            }
            else {
                app.sys_save[28] = 0;
            }
            // pad_chg_wait set to 5 blocks another toggle and shows pattern 130 until it returns
            // to 0.
            app.pad_chg_wait = 5;
        }
    }


    /// <summary>
    /// Heals the party with two healing skills, spending the casters' points in scr_hensu[410 +
    /// no]. It returns 1 if nobody was missing HP, 2 if nobody could cast, 0 when all living
    /// members ended at full HP, and 3 when the casters ran out first. Character numbers in slots
    /// 269..274 must be 0..5 to index ace_sp.
    /// </summary>
    int hp_auto_heal(gameSystem.GameLib app)
    {
        int i, j, heal_no, heal_sp;
        int party_num_all = 3;
        // heal_point[0] is the single-target heal (hp_over list) and heal_point[1] the whole-party
        // heal (sp_over list); ace_sp[no, skill, 0] is the cost and ace_sp[no, skill, 1] the
        // amount healed, -1 when the member lacks the skill.
        int[] heal_point = new int[] { KEY_DIR_18, KEY_DIR_ANA_ALL };
        int[,,] ace_sp = new int[6, 2, 2];
        int hp_over_num = 0, sp_over_num = 0;
        int[] hp_over = new int[6], sp_over = new int[6];
        int w1, w2, ptr, no, area;
        int target_chr = -1;
        int hp_consume = 0, sp_consume = 0;
        int ally_all_num = 0, party_num = 0;

        // At most two passes; the loop stops after the first if nobody is missing HP or anyone can
        // cast.
        for (w1 = 0; w1 < 2; w1++) {
            ally_all_num = 0;
            hp_over_num = 0;
            sp_over_num = 0;

            for (ptr = 0; ptr < 6; ptr++) {
                no = app.scr_hensu[269 + ptr];
                if (no != -1) {
                    use_skill_list_set(app, 7, no, 0);
                    for (j = 0; j < heal_point.Length; j++) {
                        for (i = 0; i < app.have_item_list_max; i++) {
                            heal_sp = app.have_item_list[i];
                            if (heal_point[j] == heal_sp) {
                                ace_sp[no, j, 0] = ace_shouhi_sp_get(app, ptr, skill_data_tbl[heal_sp][0], heal_sp);
                                ace_sp[no, j, 1] = heel_hp_damage_get(app, app.scr_hensu[498 + no] + app.scr_hensu[586 + no] + app.scr_hensu[952 + no], heal_sp, btl_narabi_idx_get(app, no));
                                break;
                            }
                        }
                        if (i >= app.have_item_list_max) {
                            ace_sp[no, j, 0] = -1;
                            ace_sp[no, j, 1] = -1;
                        }
                    }
                    // Only a living member without the MOVE_END bit can cast; a member who can
                    // afford the single heal goes into hp_over, otherwise one who can afford the
                    // party heal goes into sp_over.
                    if (sint_get2(app, app.scr_hensu, (394 + no), (1115 + no)) > 0 && !((app.scr_hensu[864 + no] & gameSystem.SYS_KEY_BUTTON_MOVE_END) != 0)) {
                        if (ace_sp[no, 0, 0] >= 0 && app.scr_hensu[410 + no] >= ace_sp[no, 0, 0]) {
                            hp_over[hp_over_num++] = no;
                        }
                        else if (ace_sp[no, 1, 0] >= 0 && app.scr_hensu[410 + no] >= ace_sp[no, 1, 0]) {
                            sp_over[sp_over_num++] = no;
                        }
                    }
                    // Missing HP (param 8 minus current) is summed over all members, living or
                    // not, and only decides the early return 1.
                    ally_all_num += chr_para_get(app, no, 8) - sint_get2(app, app.scr_hensu, (394 + no), (1115 + no));
                }
            }

            if (ally_all_num == 0 || hp_over_num > 0 || sp_over_num > 0) {
                break;
            }
        }

        if (ally_all_num == 0) {
            return 1;
        }

        if (hp_over_num == 0 && sp_over_num == 0) {
            return 2;
        }

        float w3, w4;

        // Bubble sort of single-target casters by heal per point, highest first. For example, 200
        // for a cost of 5 (40) comes before 300 for a cost of 10 (30).
        for (i = 0; i < hp_over_num - 1; i++) {
            for (j = hp_over_num - 1; j > i; j--) {
                w3 = ((float)ace_sp[hp_over[j], 0, 1] / ace_sp[hp_over[j], 0, 0]);
                w4 = ((float)ace_sp[hp_over[j - 1], 0, 1] / ace_sp[hp_over[j - 1], 0, 0]);
                if (w4 < w3) {
                    w2 = hp_over[j];
                    hp_over[j] = hp_over[j - 1];
                    hp_over[j - 1] = w2;
                }
            }
        }
        // Party-heal casters are sorted the other way, lowest heal per point first.
        for (i = 0; i < sp_over_num - 1; i++) {
            for (j = sp_over_num - 1; j > i; j--) {
                w3 = ((float)ace_sp[sp_over[j], 1, 1] / ace_sp[sp_over[j], 1, 0]);
                w4 = ((float)ace_sp[sp_over[j - 1], 1, 1] / ace_sp[sp_over[j - 1], 1, 0]);
                if (w4 > w3) {
                    w2 = sp_over[j];
                    sp_over[j] = sp_over[j - 1];
                    sp_over[j - 1] = w2;
                }
            }
        }

        w1 = 0;

        // Each round picks the first living member still missing HP as the target. Dead members'
        // missing HP is not counted, so reaching 0 means every living member is full.
        do {
            w2 = 0;
            party_num = 0;
            target_chr = -1;

            for (ptr = 0; ptr < 6; ptr++) {
                no = app.scr_hensu[269 + ptr];
                if (no != -1) {
                    w2 = 0;
                    if (sint_get2(app, app.scr_hensu, (394 + no), (1115 + no)) > 0) {
                        w2 = chr_para_get(app, no, 8) - sint_get2(app, app.scr_hensu, (394 + no), (1115 + no));
                    }
                    party_num += w2;

                    if (w2 != 0) {
                        if (target_chr < 0) {
                            target_chr = no;
                        }
                    }
                }
            }

            if (party_num == 0) {
                party_num_all = 0;
                break;
            }

            heal_sp = hp_consume = sp_consume = 0;
            heal_no = -1;
            // Single-target casters are used while any remain; party-heal casters are used only
            // after that list is empty, with w1 taking them in turn.
            if (hp_over_num > 0) {
                heal_no = hp_over[w1];
                hp_consume = ace_sp[heal_no, 0, 0];
                heal_sp = ace_sp[heal_no, 0, 1];
            }
            else if (sp_over_num > 0) {
                heal_no = sp_over[w1];
                sp_consume = ace_sp[heal_no, 1, 0];
                heal_sp = ace_sp[heal_no, 1, 1];
            }
            if (heal_sp > 0) {
                area = 0;
                if (hp_over_num > 0) {
                    // A single heal covers just the target's party index; a party heal covers
                    // indices 0 to player_num_get - 1.
                    w2 = get_party_idx(app, target_chr);
                    area = w2 + 1;
                }
                else if (sp_over_num > 0) {
                    w2 = 0;
                    area = player_num_get(app);
                }
                for (ptr = w2; ptr < area; ptr++) {
                    no = app.scr_hensu[269 + ptr];
                    if (sint_get2(app, app.scr_hensu, (394 + no), (1115 + no)) > 0) {
                        // The maximum is capped at 99999 and the healed HP is clamped to it. For
                        // example, max 500, current 460 and a heal of 100 gives 560, which is set
                        // back to 500.
                        w3 = chr_para_get(app, no, 8);
                        if (w3 > 99999) {
                            w3 = 99999;
                        }
                        if (sint_get2(app, app.scr_hensu, (394 + no), (1115 + no)) < w3) {
                            sint_add2(app, app.scr_hensu, (394 + no), (1115 + no), heal_sp);
                            if (sint_get2(app, app.scr_hensu, (394 + no), (1115 + no)) > w3) {
                                sint_set2(app, app.scr_hensu, (394 + no), (1115 + no), (int)w3);
                            }
                        }
                    }
                }

                Update_Counter(app, 1101, 1);

                // After paying, a caster who can no longer afford another cast is removed from its
                // list; w1 is stepped back so the increment below lands on the next caster, or is
                // set to -1 when the single-target list empties so that the party list starts at
                // 0.
                app.scr_hensu[410 + heal_no] -= (short)(hp_consume + sp_consume);
                if (app.scr_hensu[410 + heal_no] < (hp_consume + sp_consume)) {
                    if (hp_over_num > 0) {
                        for (i = w1; i < hp_over_num - 1; i++) {
                            hp_over[i] = hp_over[i + 1];
                        }
                        hp_over_num--;
                        if (hp_over_num == 0) {
                            w1 = -1;
                        }
                    }
                    else if (sp_over_num > 0) {
                        for (i = w1; i < sp_over_num - 1; i++) {
                            sp_over[i] = sp_over[i + 1];
                        }
                        sp_over_num--;
                    }
                    if (w1 >= 0) {
                        w1--;
                    }
                }
            }

            // Rotates to the next caster, wrapping to the first, so the cost is spread across
            // casters.
            if (w1 >= 0) {
                w1++;
                if (hp_over_num > 0) {
                    if (w1 >= hp_over_num) {
                        w1 = 0;
                    }
                }
                else if (sp_over_num > 0) {
                    if (w1 >= sp_over_num) {
                        w1 = 0;
                    }
                }
            }
            else {
                w1 = 0;
            }


        }
        while (hp_over_num > 0 || sp_over_num > 0);

        return party_num_all;
    }

    void eat_data_init(gameSystem.GameLib app)
    {
        // Marks every entry empty with -1 and resets the count.
        for (int i = 0; i < app.eat_keep_data.GetLength(0); i++) {
            app.eat_keep_data[i, 0] = -1;
            app.eat_keep_data[i, 1] = -1;
        }
        app.eat_keep_max = 0;
    }
    void set_eat_data(gameSystem.GameLib app, int mode, int idx)
    {
        // Appends a (mode, idx) pair; a full list silently ignores the pair.
        if (app.eat_keep_max < app.eat_keep_data.GetLength(0)) {
            app.eat_keep_data[app.eat_keep_max, 0] = mode;
            app.eat_keep_data[app.eat_keep_max, 1] = idx;
            app.eat_keep_max++;
        }
    }

    int get_item_icon(int item_no)
    {
        int i;
        int ptn_no = -1;
        const int COMMON = 230, MOOD_IDX = 70, BUKI_TOP = 90, BOUGU_SIKKAKU = 110, BOUGU_RINGU = 130, BOUGU_AMIGARA = 150, BOUGU_YOROI = 202
            , BOUGU_KABUTO = 245, SYOUKAN_JYUMON_IDX = 272, SYOUKAN_MAX = 312;

        // Each row is {icon pattern, first item, end item}, covering a half-open range. For
        // example, item 95 falls in 90..109 and gets 227; items outside 0..311 get -1.
        int[,] item_tbl = new int[,] { { COMMON, 0, MOOD_IDX }, { 226, MOOD_IDX, BUKI_TOP }, { 227, BUKI_TOP, BOUGU_SIKKAKU }, { 228, BOUGU_SIKKAKU, BOUGU_RINGU },
            { 229, BOUGU_RINGU, BOUGU_AMIGARA }, { 231, BOUGU_AMIGARA, BOUGU_YOROI }, { 232, BOUGU_YOROI, BOUGU_KABUTO }, { 169, BOUGU_KABUTO, SYOUKAN_JYUMON_IDX }, { 233, SYOUKAN_JYUMON_IDX, SYOUKAN_MAX }
        };

        for (i = 0; i < item_tbl.GetLength(0); i++) {
            if (item_no >= item_tbl[i, 1] && item_no < item_tbl[i, 2]) {
                ptn_no = item_tbl[i, 0];
                break;
            }
        }

        return ptn_no;
    }
}
