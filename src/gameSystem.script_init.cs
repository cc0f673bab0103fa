public partial class gameSystem
{
    /// <summary>
    /// Indexed by the map image index from gctrl_map_png_idx_get; an entry of -1 means the map has
    /// no sliding tile, otherwise it is the tile id compared with the low 16 bits of the map cell
    /// under the character.
    /// </summary>
    private sbyte[] KyukaTbl;
    /// <summary>
    /// One row per character; get_wep_type reads column 0 as the default type and
    /// get_wep_type_tbl_idx searches the first three columns.
    /// </summary>
    private sbyte[][] chr_soubi_wep_tbl;
    /// <summary>
    /// Indexed by equipped weapon id minus 70; chr_para_get adds the entry to the mode 0 value.
    /// </summary>
    private short[] wep_str_tbl;
    /// <summary>
    /// When character cidx stands on the map's sliding tile, works out a one-chip slide in its
    /// facing direction, shortens it when blocked, falls back to one axis for blocked diagonals,
    /// stores the offset in mov_yuka_x/y[midx] and applies it to the character's object position.
    /// Leaving the tile while flag 2048 is set stops the slide.
    /// </summary>
    private void ice_yuka_mov_chk_sub(gameSystem.GameLib app, int cidx, int midx)
    {
        // Nothing happens while mnuFlg has the KEY_DIR_20 bit set.
        if ((app.mnuFlg & KEY_DIR_20) == 0)
        {
            int tile;
            int dx;
            int dy;
            int hit;
            int step;
            int side_x;
            int side_y;
            int muki_v;
            int muki_h;
            // Tile size in pixels; adding chip / 2 before dividing rounds to the nearest cell, so
            // x = 89 gives cell 1 and x = 90 gives cell 2.
            int chip = 60;
            // A zero in scr_hensu[299] turns the whole slide check off.
            if (app.scr_hensu[299] == 0)
            {
                return;
            }
            int png_idx = gctrl_map_png_idx_get(app);
            // map_data_put is indexed by column first, then row, and only the low 16 bits hold the
            // tile id.
            tile = app.map_data_put[(app.gchr_x[cidx] + chip / 2) / chip][(app.gchr_y[cidx] + chip / 2) / chip] & 65535;
            // Runs when the map has a sliding tile, or when a slide offset is still stored from an
            // earlier call, so a slide already in progress can still be stopped.
            if (KyukaTbl[png_idx] != -1 || app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0)
            {
                if (tile == KyukaTbl[png_idx])
                {
                    dx = dy = 0;
                    GSYS.route_ctrl_init(1);
                    ply_next_pos_init(app);
                    // Direction codes: 0 is +x, 1 is -y, 2 is -x, 3 is +y, and 4 to 7 are the
                    // diagonals. Any other value leaves dx and dy at 0.
                    if (app.gchr_move_muki[cidx] == 0)
                    {
                        dx = 60;
                        dy = 0;
                    }
                    else if (app.gchr_move_muki[cidx] == 1)
                    {
                        dx = 0;
                        dy = -60;
                    }
                    else if (app.gchr_move_muki[cidx] == 2)
                    {
                        dx = -60;
                        dy = 0;
                    }
                    else if (app.gchr_move_muki[cidx] == 3)
                    {
                        dx = 0;
                        dy = 60;
                    }
                    else if (app.gchr_move_muki[cidx] == 4)
                    {
                        dx = 60;
                        dy = -60;
                    }
                    else if (app.gchr_move_muki[cidx] == 7)
                    {
                        dx = 60;
                        dy = 60;
                    }
                    else if (app.gchr_move_muki[cidx] == 5)
                    {
                        dx = -60;
                        dy = -60;
                    }
                    else if (app.gchr_move_muki[cidx] == 6)
                    {
                        dx = -60;
                        dy = 60;
                    }
                    // Up to four probes. A blocked probe moves each nonzero axis KEY_DIR_3 closer
                    // to zero and tries again. If all four are blocked, hit stays 1.
                    hit = 0;
                    step = 0;
                    for (; step < 4; step++)
                    {
                        hit = mov_hit_chk(app, cidx, (short)(app.gchr_x[cidx] + dx), (short)(app.gchr_y[cidx] + dy), app.gchr_move_muki[cidx], 0);
                        // A cell counts as blocked when the value from mov_hit_chk is at least
                        // atrWlk[1], or when bit 8192 is set.
                        if (hit >= app.atrWlk[1] || (hit & 8192) != 0)
                        {
                            hit = 1;
                        }
                        else
                        {
                            hit = 0;
                            break;
                        }
                        if (hit != 0)
                        {
                            if (dx != 0)
                            {
                                if (dx > 0)
                                {
                                    dx -= KEY_DIR_3;
                                }
                                else
                                {
                                    dx += KEY_DIR_3;
                                }
                            }
                            if (dy != 0)
                            {
                                if (dy > 0)
                                {
                                    dy -= KEY_DIR_3;
                                }
                                else
                                {
                                    dy += KEY_DIR_3;
                                }
                            }
                        }
                    }
                    // A diagonal that stays blocked is retried along a single axis. Each case sets
                    // the full diagonal offset, the small sidestep offsets used only for the
                    // single-axis probes, and the vertical (muki_v) and horizontal (muki_h)
                    // direction codes to switch to.
                    if (hit != 0 && app.gchr_move_muki[cidx] >= 4 && app.gchr_move_muki[cidx] <= 7)
                    {
                        hit = 0;
                        if (app.gchr_move_muki[cidx] == 4)
                        {
                            dx = 60;
                            dy = -60;
                            side_x = KEY_DIR_3;
                            side_y = -15;
                            muki_v = 1;
                            muki_h = 0;
                        }
                        else if (app.gchr_move_muki[cidx] == 7)
                        {
                            dx = 60;
                            dy = 60;
                            side_x = KEY_DIR_3;
                            side_y = KEY_DIR_3;
                            muki_v = 3;
                            muki_h = 0;
                        }
                        else if (app.gchr_move_muki[cidx] == 5)
                        {
                            dx = -60;
                            dy = -60;
                            side_x = -15;
                            side_y = -15;
                            muki_v = 1;
                            muki_h = 2;
                        }
                        else
                        {
                            dx = -60;
                            dy = 60;
                            side_x = -15;
                            side_y = KEY_DIR_3;
                            muki_v = 3;
                            muki_h = 2;
                        }
                        // The horizontal sidestep is probed first, so when both axes are free the
                        // slide turns horizontal.
                        hit = mov_hit_chk(app, cidx, (short)(app.gchr_x[cidx] + side_x), app.gchr_y[cidx], app.gchr_move_muki[cidx], 0);
                        if (hit >= app.atrWlk[1] || (hit & 8192) != 0)
                        {
                            hit = mov_hit_chk(app, cidx, app.gchr_x[cidx], (short)(app.gchr_y[cidx] + side_y), app.gchr_move_muki[cidx], 0);
                            if (hit >= app.atrWlk[1] || (hit & 8192) != 0)
                            {
                                hit = 1;
                            }
                            else
                            {
                                hit = 0;
                                // Only the vertical probe was free, so the character turns
                                // vertical and the x part of the slide is dropped.
                                app.gchr_move_muki[cidx] = (sbyte)muki_v;
                                dx = 0;
                            }
                        }
                        else
                        {
                            hit = 0;
                            // The horizontal probe was free, so the character turns horizontal and
                            // the y part of the slide is dropped.
                            app.gchr_move_muki[cidx] = (sbyte)muki_h;
                            dy = 0;
                        }
                        // The single-axis slide goes through the same four-step shortening as the
                        // first attempt, starting from the full 60-pixel offset.
                        if (hit == 0)
                        {
                            step = 0;
                            for (; step < 4; step++)
                            {
                                hit = mov_hit_chk(app, cidx, (short)(app.gchr_x[cidx] + dx), (short)(app.gchr_y[cidx] + dy), app.gchr_move_muki[cidx], 0);
                                if (hit >= app.atrWlk[1] || (hit & 8192) != 0)
                                {
                                    hit = 1;
                                }
                                else
                                {
                                    hit = 0;
                                    break;
                                }
                                if (hit != 0)
                                {
                                    if (dx != 0)
                                    {
                                        if (dx > 0)
                                        {
                                            dx -= KEY_DIR_3;
                                        }
                                        else
                                        {
                                            dx += KEY_DIR_3;
                                        }
                                    }
                                    if (dy != 0)
                                    {
                                        if (dy > 0)
                                        {
                                            dy -= KEY_DIR_3;
                                        }
                                        else
                                        {
                                            dy += KEY_DIR_3;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A free slide keeps its possibly shortened offset. A blocked one zeroes the
                    // offset and clears bits 64 and 2048, since -2113 is the complement of 2112.
                    if (hit == 0)
                    {
                        app.mov_yuka_x[midx] = (short)dx;
                        app.mov_yuka_y[midx] = (short)dy;
                    }
                    else
                    {
                        app.mov_yuka_x[midx] = 0;
                        app.mov_yuka_y[midx] = 0;
                        app.gchr_flg[cidx] &= -2113;
                    }
                }
                else if ((app.gchr_flg[cidx] & 2048) != 0)
                {
                    // The character has moved off the sliding tile while flag 2048 is still set,
                    // so the slide ends here and the current object position is recorded as the
                    // player's old position.
                    app.mov_yuka_x[midx] = 0;
                    app.mov_yuka_y[midx] = 0;
                    app.gchr_flg[cidx] &= -2113;
                    app.ply_old_x = app.gchr_object_x[cidx];
                    app.ply_old_y = app.gchr_object_y[cidx];
                }
            }
            // The stored offset is applied only while the SYS_KEY_BUTTON_MOVE_END bit is clear in
            // the character flags.
            if ((app.gchr_flg[cidx] & SYS_KEY_BUTTON_MOVE_END) == 0)
            {
                if (app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0)
                {
                    app.gchr_object_x[cidx] += app.mov_yuka_x[midx];
                    app.gchr_object_y[cidx] += app.mov_yuka_y[midx];
                    // After a straight move the moved axis snaps to the nearest chip multiple; for
                    // example x = 127 becomes (127 + 30) / 60 * 60 = 120. Diagonal moves are not
                    // snapped.
                    if (app.gchr_move_muki[cidx] == 0 || app.gchr_move_muki[cidx] == 2)
                    {
                        app.gchr_object_x[cidx] = (short)((app.gchr_object_x[cidx] + chip / 2) / chip * chip);
                    }
                    else if (app.gchr_move_muki[cidx] == 1 || app.gchr_move_muki[cidx] == 3)
                    {
                        app.gchr_object_y[cidx] = (short)((app.gchr_object_y[cidx] + chip / 2) / chip * chip);
                    }
                    // Sets bits 2048 and 64, which the branches above test and clear when the
                    // slide ends.
                    app.gchr_flg[cidx] |= 2112;
                    app.sftKeyChg = 0;
                    app.sftKeyChg2 = 0;
                }
            }
        }
    }

    /// <summary>
    /// Each of two conditions halves the cost: battle flag bit 268435456 on the character, and
    /// equipment 231 worn. After each halving the cost is raised back to at least 1, so 5 becomes 2
    /// and then 1, and 1 stays 1.
    /// </summary>
    private int ace_shouhi_sp_get(gameSystem.GameLib app, int idx, int sp, int skl_idx)
    {
        if (app.battle_flg && (app.btl_chr_flg2[idx] & 268435456) != 0)
        {
            sp >>= 1;
            if (sp <= 0)
            {
                sp = 1;
            }
        }
        if (chr_soubi_chk(app, idx, 231) > 0)
        {
            sp >>= 1;
            if (sp <= 0)
            {
                sp = 1;
            }
        }
        return sp;
    }

    /// <summary>
    /// Only chr selects the result; app and mode are ignored, and column 0 of the character's row
    /// is returned.
    /// </summary>
    private int get_wep_type(gameSystem.GameLib app, int chr, int mode)
    {
        return chr_soubi_wep_tbl[chr][0];
    }

    /// <summary>
    /// Returns the column (0 to 2) of the character's row that holds type. A type of -1 means the
    /// default type from get_wep_type. A type that is not found also returns 0.
    /// </summary>
    private int get_wep_type_tbl_idx(gameSystem.GameLib app, int chr, int type)
    {
        int idx = -1;
        if (type == -1)
        {
            type = get_wep_type(app, chr, 0);
        }
        idx = 0;
        for (; idx < 3; idx++)
        {
            if (chr_soubi_wep_tbl[chr][idx] == type)
            {
                break;
            }
        }
        if (idx == 3)
        {
            idx = 0;
        }
        return idx;
    }

    /// <summary>
    /// Every element is drawn at or to the left of x, so x marks where the seconds go. Hours are
    /// drawn with draw_kazu argument 1 and minutes and seconds with 2, and pattern 154 is drawn
    /// between the fields.
    /// </summary>
    private void time_draw(gameSystem.GameLib app, int x, int y, int hour, int minute, int second)
    {
        draw_ptn(app, 134, x - 114 - KEY_DIR_14, y - 10);
        draw_kazu(app, hour, 1, x - 84, y);
        draw_ptn_sub(app, 154, x - 70, y, KEY_DIR_MENU, KEY_DIR_MENU, 0);
        draw_kazu(app, minute, 2, x - KEY_DIR_30, y);
        draw_ptn_sub(app, 154, x - KEY_DIR_16, y, KEY_DIR_MENU, KEY_DIR_MENU, 0);
        draw_kazu(app, second, 2, x, y);
    }

    /// <summary>
    /// Draws two number panels next to x, y and then the play time at the fixed point 890, 478,
    /// whatever x and y are.
    /// </summary>
    private void time_gold_draw(gameSystem.GameLib app, int x, int y)
    {
        draw_ptn(app, 430, x, y);
        if (!app.battle_flg)
        {
            draw_kazu(app, sint_get(app, app.kakin_hensu, 0), 1, x + 141 - KEY_DIR_6 - KEY_DIR_4, y + KEY_DIR_0);
        }
        else
        {
            // During battle, btl_shouhi_agp_num is added to the displayed value.
            draw_kazu(app, sint_get(app, app.kakin_hensu, 0) + app.btl_shouhi_agp_num, 1, x + 141 - KEY_DIR_6 - KEY_DIR_4, y + KEY_DIR_0);
        }
        draw_ptn_sub(app, 183, x + 141 - KEY_DIR_6, y + KEY_DIR_0 - 1, 80, 80, 0);
        draw_ptn(app, 431, x + 167, y);
        // scr_hensu 308 is the gold total that hen_gold_add maintains.
        draw_kazu(app, sint_get(app, app.scr_hensu, 308), 1, x + 321 - KEY_DIR_4, y + KEY_DIR_0);
        draw_ptn_sub(app, 135, x + 321, y + KEY_DIR_0 - 1, 80, 80, 0);
        int hour;
        int minute;
        // Game time comes in milliseconds; 3,725,000 ms gives 3725 s, which is 1 hour, 2 minutes
        // and 5 seconds.
        long time = now_get_game_time(app);
        time /= 1000L;
        hour = (int)(time / 3600L);
        time %= 3600L;
        minute = (int)(time / 60L);
        time %= 60L;
        time_draw(app, 890, 478, hour, minute, (int)time);
    }

    /// <summary>
    /// For each of the six characters, checks the weapon (scr_hensu 514+), armor (522+) and
    /// accessory (530+) slots against their id ranges [70,150), [150,202) and [202,272). Negative
    /// slots count as empty and are skipped. An out-of-range id is replaced by the snapshot from
    /// chr_soubi_keep if that is in range, otherwise by -1.
    /// </summary>
    private void ijyou_soubi_chk(gameSystem.GameLib app)
    {
        for (int chr = 0; chr < 6; chr++)
        {
            if (app.scr_hensu[514 + chr] >= 0)
            {
                if (app.scr_hensu[514 + chr] < 70 || app.scr_hensu[514 + chr] >= 150)
                {
                    if (app.keep_wep_tbl[chr] < 70 || app.keep_wep_tbl[chr] >= 150)
                    {
                        app.scr_hensu[514 + chr] = -1;
                    }
                    else
                    {
                        app.scr_hensu[514 + chr] = app.keep_wep_tbl[chr];
                    }
                }
            }
            if (app.scr_hensu[522 + chr] >= 0)
            {
                if (app.scr_hensu[522 + chr] < 150 || app.scr_hensu[522 + chr] >= 202)
                {
                    if (app.keep_amr_tbl[chr] < 150 || app.keep_amr_tbl[chr] >= 202)
                    {
                        app.scr_hensu[522 + chr] = -1;
                    }
                    else
                    {
                        app.scr_hensu[522 + chr] = app.keep_amr_tbl[chr];
                    }
                }
            }
            if (app.scr_hensu[530 + chr] >= 0)
            {
                if (app.scr_hensu[530 + chr] < 202 || app.scr_hensu[530 + chr] >= 272)
                {
                    if (app.keep_ace_tbl[chr] < 202 || app.keep_ace_tbl[chr] >= 272)
                    {
                        app.scr_hensu[530 + chr] = -1;
                    }
                    else
                    {
                        app.scr_hensu[530 + chr] = app.keep_ace_tbl[chr];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the six characters' weapon, armor and accessory slots into the keep tables;
    /// ijyou_soubi_chk restores from this copy.
    /// </summary>
    private void chr_soubi_keep(gameSystem.GameLib app)
    {
        for (int chr = 0; chr < 6; chr++)
        {
            app.keep_wep_tbl[chr] = app.scr_hensu[514 + chr];
            app.keep_amr_tbl[chr] = app.scr_hensu[522 + chr];
            app.keep_ace_tbl[chr] = app.scr_hensu[530 + chr];
        }
    }

    /// <summary>
    /// Returns a character stat by mode. Most modes add a base, a second and a third scr_hensu
    /// entry, and modes 6 and 8 read their parts through sint_get2 with paired indices. Modes 0 and
    /// 1 also add the equipped weapon's strength or armor's defense, which modes 2 and 3 leave out.
    /// Modes 6 and 8 are capped at 99999 and every other mode at 9999. Unknown modes return 0.
    /// </summary>
    private int chr_para_get(gameSystem.GameLib app, int chr, int mode)
    {
        int value = 0;
        if (mode == 6)
        {
            value = sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr);
        }
        else if (mode == 8)
        {
            value = sint_get2(app, app.scr_hensu, 402 + chr, 1123 + chr) + sint_get2(app, app.scr_hensu, 546 + chr, 1131 + chr) + sint_get2(app, app.scr_hensu, 722 + chr, 1139 + chr);
        }
        else if (mode == 7)
        {
            value = app.scr_hensu[410 + chr];
        }
        else if (mode == 9)
        {
            value = app.scr_hensu[418 + chr] + app.scr_hensu[554 + chr] + app.scr_hensu[730 + chr];
        }
        else if (mode == 0 || mode == 2)
        {
            value = app.scr_hensu[474 + chr] + app.scr_hensu[562 + chr] + app.scr_hensu[928 + chr];
            if (mode == 0 && app.scr_hensu[514 + chr] >= 70)
            {
                // Only the lower bound is checked; the weapon id minus 70 indexes wep_str_tbl
                // directly.
                value += wep_str_tbl[app.scr_hensu[514 + chr] - 70];
            }
        }
        else if (mode == 1 || mode == 3)
        {
            value = app.scr_hensu[490 + chr] + app.scr_hensu[570 + chr] + app.scr_hensu[936 + chr];
            if (mode == 1 && app.scr_hensu[522 + chr] >= 150)
            {
                // The armor id minus 150 indexes amr_def_tbl.
                value += amr_def_tbl[app.scr_hensu[522 + chr] - 150];
            }
        }
        else if (mode == 4)
        {
            value = app.scr_hensu[498 + chr] + app.scr_hensu[586 + chr] + app.scr_hensu[952 + chr];
        }
        else if (mode == 5)
        {
            value = app.scr_hensu[506 + chr] + app.scr_hensu[578 + chr] + app.scr_hensu[944 + chr];
        }
        if (mode == 2 || mode == 3 || mode == 4 || mode == 5)
        {
            if (value > 9999)
            {
                value = 9999;
            }
        }
        else if (mode == 6 || mode == 8)
        {
            if (value > 99999)
            {
                value = 99999;
            }
        }
        else if (value > 9999)
        {
            value = 9999;
        }
        return value;
    }

    private int sys_stat_ico_draw(gameSystem.GameLib app, int x, int y, int stat)
    {
        // Passes fixed extra arguments 0 and 100.
        return sys_stat_ico_draw_sub(app, x, y, stat, 0, 100);
    }

    /// <summary>
    /// Counts a treasure box against a place in a table of four slots, where [0] is the place
    /// number (0 means free) and [1] is the count. The first slot that is free or already holds the
    /// place is used. The place is recorded for box tbox_idx and its count goes up by one. When all
    /// four slots hold other places, nothing is recorded.
    /// </summary>
    private void map_item_max_add(gameSystem.GameLib app, int tbox_pla_no, int tbox_idx)
    {
        if (tbox_pla_no == -1)
        {
            // -1 stands for the current place in scr_hensu[260].
            tbox_pla_no = app.scr_hensu[260];
        }
        for (int slot = 0; slot < 4; slot++)
        {
            if (app.map_item_max_keep_tbl[slot][0] == 0 || app.map_item_max_keep_tbl[slot][0] == tbox_pla_no || tbox_pla_no == -1)
            {
                if (tbox_pla_no == -1)
                {
                    tbox_pla_no = app.scr_hensu[260];
                }
                app.tbox_map_idx_tbl[tbox_idx] = (sbyte)tbox_pla_no;
                app.map_item_max_keep_tbl[slot][0] = (sbyte)tbox_pla_no;
                app.map_item_max_keep_tbl[slot][1]++;
                break;
            }
        }
    }

    /// <summary>
    /// Returns the box count stored for sav_pla_no, or 0 when no slot holds that place.
    /// </summary>
    private int map_item_max_get(gameSystem.GameLib app, int sav_pla_no)
    {
        int slot;
        int count = 0;
        for (slot = 0; slot < 4; slot++)
        {
            if (app.map_item_max_keep_tbl[slot][0] == sav_pla_no)
            {
                count = app.map_item_max_keep_tbl[slot][1];
                break;
            }
        }
        return count;
    }

    /// <summary>
    /// Adds gold to the total at scr_hensu 308, capped at 99,999,999. Only spending updates the
    /// counter at 1005 and runs the trophy check.
    /// </summary>
    private void hen_gold_add(gameSystem.GameLib app, int gold)
    {
        int total = sint_get(app, app.scr_hensu, 308);
        total += gold;
        if (total >= 99999999)
        {
            total = 99999999;
        }
        if (gold < 0)
        {
            // Spending more than is held empties the purse, and only the amount actually held
            // counts as spent: with 300 held and gold -500, the total becomes 0 and gold becomes
            // -300, so the counter grows by 300.
            if (total <= 0)
            {
                total = 0;
                gold = sint_get(app, app.scr_hensu, 308) * -1;
            }
            sint_add(app, app.scr_hensu, 1005, gold * -1);
            if (sint_get(app, app.scr_hensu, 1005) > 99999999)
            {
                sint_set(app, app.scr_hensu, 1005, 99999999);
            }
            trophy_data_chk(app, 1005);
        }
        sint_set(app, app.scr_hensu, 308, total);
    }

    /// <summary>
    /// Copies 2000 flags and 3000 variables into the quick-save buffers, then overwrites the x, y
    /// and facing entries in the copy only, so scr_hensu keeps its current values.
    /// </summary>
    private void q_save(gameSystem.GameLib app, int x, int y, int muki)
    {
        int idx = 0;
        idx = 0;
        for (; idx < 2000; idx++)
        {
            app.mem_flg_q[idx] = app.scr_flg[idx];
        }
        idx = 0;
        for (; idx < 3000; idx++)
        {
            app.mem_hensu_q[idx] = app.scr_hensu[idx];
        }
        app.mem_hensu_q[294] = (short)x;
        app.mem_hensu_q[295] = (short)y;
        app.mem_hensu_q[1110] = (short)muki;
    }
    /// <summary>
    /// Counts the party entries in scr_hensu[269..272] up to the first negative one. For each
    /// member id found, any value of 2 or more in scr_hensu[538 + id] is lowered to 1.
    /// </summary>
    private void narabi_chk(gameSystem.GameLib app)
    {
        int count = 0;
        for (; count < 4; count++)
        {
            if (app.scr_hensu[269 + count] < 0)
            {
                break;
            }
        }
        for (int idx = 0; idx < count; idx++)
        {
            if (app.scr_hensu[538 + app.scr_hensu[269 + idx]] >= 2)
            {
                app.scr_hensu[538 + app.scr_hensu[269 + idx]] = 1;
            }
        }
    }
    /// <summary>
    /// Resets message, selection and script state for a new script, then records every label
    /// position found in scr_data. scr_msg_clr runs first, so it places the message window by the
    /// old scr_hensu[7] before that value is set to 0 below.
    /// </summary>
    private void scr_init(gameSystem.GameLib app, int datIdx, int scr_size)
    {
        int idx;
        int label;
        int size = 0;
        scr_msg_clr(app);
        app.uin_cnt_copy = 0;
        app.uin_sindo = app.sel_idx = app.uin_cnt = app.uin_cnt_max = 0;
        app.scr_idx = -1;
        app.scr_msg_idx_mem = -1;
        app.scr_msg_idx = -1;
        app.scr_msg_wait_cnt = 0;
        app.scr_msg_wait = app.old_scr_msg_wait = 0;
        app.scr_msg_spd = 0;
        app.mes_fuki_bit = 0;
        app.mes_fuki_cnt = 0;
        app.mes_flg_bit = app.mes_hen_bit = app.mes_befe_cnt = app.item_set_cnt = app.item_clr_cnt = app.top_msg_set_cnt = app.tefe_set_cnt = 0;
        app.mes_flg_cnt = app.mes_hen_cnt = app.mes_befe_bit = app.item_set_flg = app.item_clr_flg = app.top_msg_set_flg = app.tefe_set_flg = 0;
        app.mes_flg_hen_rnd_bit = app.mes_flg_hen_rnd_cnt = 0;
        app.mes_medal_flg = 0;
        app.mes_vib_flg = app.mes_gold_flg = 0;
        app.scr_voice_req_flg = 0;
        app.scr_snd_req_flg = app.scr_bgm_req_flg = 0;
        app.mes_clear_save_flg = 0;
        app.mes_kakin_point_flg = 0;
        idx = 0;
        for (; idx < 100; idx++)
        {
            // -1 marks each of the 100 lock entries as unused.
            app.tefe_lock_tbl[idx] = -1;
        }
        app.tefe_lock_cnt = 0;
        idx = 0;
        for (; idx < KEY_DIR_18; idx++)
        {
            // Each top message entry gets 9999 in column 0 and empty text.
            app.top_msg_tbl[idx][0] = 9999;
            app.top_msg[idx] = string.Empty;
        }
        app.top_msg_tbl_cnt = 0;
        app.top_msg_flg = 0;
        app.top_msg_id = 0;
        app.mes_worp_flg = 0;
        app.msg_null_flg = 1;
        app.mini_map_wait = 0;
        txt_spd_chg(app);
        size = scr_size;
        idx = 0;
        for (; idx < 200; idx++)
        {
            app.scr_label[idx] = 0;
        }
        idx = 0;
        for (; idx < 4; idx++)
        {
            app.now_scr_msg[idx] = string.Empty;
            app.save_now_scr_msg[idx] = string.Empty;
            app.scr_keep_msg_line[idx] = 0;
        }
        app.scr_keep_msg_idx2 = 0;
        idx = 0;
        // A label marker is the byte pair 255, 252 followed by the label number. Since 252 & 3 is
        // 0, the number comes from the third byte alone. The label points just past the marker: a
        // marker at 10 with third byte 5 sets scr_label[5] = 13. The first label found also
        // becomes the starting script position. The idx += 2 together with the loop increment
        // skips the three marker bytes, and the bound size - 3 keeps idx + 2 inside the data.
        for (; idx < size - 3; idx++)
        {
            if ((app.scr_data[idx] & 255) == 255 && (app.scr_data[idx + 1] & 255) == 252)
            {
                label = (app.scr_data[idx + 1] & 3) * SYS_KEY_BUTTON_ON + (app.scr_data[idx + 2] & 255);
                app.scr_label[label] = idx + 3;
                if (app.scr_idx == -1)
                {
                    app.scr_idxw = app.scr_idx = idx + 3;
                }
                idx += 2;
            }
        }
        app.chrMakChk = false;
        app.mov_next_chk = false;
        app.mov_next_flg = false;
        app.ret_cnt = 0;
        app.scr_flg[KEY_DIR_5] = 0;
        app.scr_flg[KEY_DIR_24] = app.scr_flg[0] = app.scr_flg[KEY_DIR_1] = app.scr_flg[KEY_DIR_4] = 0;
        idx = 6;
        for (; idx <= 9; idx++)
        {
            app.scr_flg[idx] = 0;
        }
        app.scr_hensu[0] = 0;
        app.scr_hensu[6] = 0;
        app.scr_hensu[7] = 0;
        app.scr_hensu[278] = 9999;
        app.makParCnt = 0;
        app.set_par_flg = 0;
        app.name_win_cod = 99;
        app.yad_plate_flg = 0;
        app.scr_msg_disp_up_flg = 0;
        app.scr_msg_win_put_flg = 0;
        app.msg_jmp_flg = 0;
        app.msg_if_jyoken = -1;
        app.msg_jmp_x = app.msg_jmp_y = app.msg_jmp_muki = -1;
        app.ply_atr_now_eve_set_flg = true;
        app.scr_msg_fuki_cancel_flg = 0;
        app.scr_msg_fuki_pos_x = 0;
        app.scr_hensu[250] = 0;
        app.scr_unprotect_flg = 0;
        app.scr_work32 = 0;
        app.scr_hensu[318] = 0;
        app.data_FlgHalfDrawAlphaWait = 0;
        app.rireki_disp_flg = 0;
    }
    /// <summary>
    /// Stores num as a little-endian 16-bit value: 300 is written as 44 and then 1. Bytes above 127
    /// become negative sbytes, and readers undo that with &amp; 255.
    /// </summary>
    private void set_scr_work(gameSystem.GameLib app, int idx, int num)
    {
        app.scr_data[idx] = (sbyte)(num & 255);
        app.scr_data[idx + 1] = (sbyte)(num >> 8 & 255);
    }
    /// <summary>
    /// Reads two bytes at idx and also leaves them in get_w and get_w2. A first byte from 252 to
    /// 254 refers to a label, whose index is (first &amp; 3) &lt;&lt; 8 plus the second byte, so
    /// 252, 7 means label 7. In mode 0 the pair 255, 252 returns 255, a label reference returns the
    /// byte at the label target, and anything else returns the first byte. Mode 2 returns the label
    /// target offset, or -1 when the pair is not a reference. Other modes return the little-endian
    /// word at the label target or at idx, so 44, 1 gives 300.
    /// </summary>
    private int get_scr_code(gameSystem.GameLib app, int idx, int mode)
    {
        app.get_w = app.scr_data[idx] & 255;
        app.get_w2 = app.scr_data[idx + 1] & 255;
        if (mode == 0)
        {
            if (app.get_w == 255 && app.get_w2 == 252)
            {
                return 255;
            }
            if (app.get_w != 255 && app.get_w >= 252)
            {
                app.get_lidx = ((app.get_w & 3) << 8) + app.get_w2;
                app.get_w = app.scr_data[app.scr_label[app.get_lidx]] & 255;
            }
        }
        else if (app.get_w != 255 && app.get_w >= 252)
        {
            app.get_lidx = ((app.get_w & 3) << 8) + app.get_w2;
            if (mode == 2)
            {
                return app.scr_label[app.get_lidx];
            }
            app.get_w = app.scr_data[app.scr_label[app.get_lidx]] & 255;
            app.get_w += (app.scr_data[app.scr_label[app.get_lidx] + 1] & 255) << 8;
            app.get_w &= 65535;
        }
        else
        {
            if (mode == 2)
            {
                return -1;
            }
            app.get_w += app.get_w2 << 8;
            app.get_w &= 65535;
        }
        return app.get_w;
    }

    /// <summary>
    /// Returns the byte at idx as 0 to 255.
    /// </summary>
    private int get_byte_code(gameSystem.GameLib app, int idx)
    {
        int code = -1;
        code = app.scr_data[idx] & 255;
        return code;
    }

    /// <summary>
    /// Saves the three message lines (only those that are not null) and the message position into
    /// the bk_ fields, then clears message, selection and wait state. The window origin and msgFlg
    /// come from two-entry tables indexed by scr_hensu[7], so that value must be 0 or 1.
    /// </summary>
    private void scr_msg_clr(gameSystem.GameLib app)
    {
        int idx;
        int[] msg_x_tbl = new int[]{USER_KEY_BUTTON_MAX, 76};
        int[] msg_y_tbl = new int[]{186, 191};
        short[] msg_flg_tbl = new short[]{1544, 1072};
        app.bk_scr_msg_up_flg = 0;
        app.bk_scr_msg_user_x = -1;
        app.bk_scr_msg_user_y = -1;
        app.scr_msg_draw_cnt_old = 0;
        app.scr_msg_draw_cnt = 0;
        app.scr_msg_record = 0;
        app.scr_msg_draw_chk = 0;
        app.scr_msg_draw_flg_cnt = 0;
        app.scr_msg_draw_flg_cnt_max = 0;
        idx = 0;
        for (; idx < 4; idx++)
        {
            app.now_scr_msg[idx] = string.Empty;
            app.save_now_scr_msg[idx] = string.Empty;
            app.scr_keep_msg_line[idx] = 0;
            app.scr_msg_draw_flg[idx] = 0;
        }
        idx = 0;
        for (; idx < 3; idx++)
        {
            app.bk_scr_msg[idx] = string.Empty;
            app.bk_a_msg[idx] = string.Empty;
            if (app.scr_msg[idx] != null)
            {
                app.bk_scr_msg[idx] = app.scr_msg[idx];
                app.bk_a_msg[idx] = app.a_msg[idx].ToString();
                app.bk_scr_msg_up_flg = app.scr_msg_up_flg;
                app.bk_scr_msg_user_x = app.scr_msg_user_x;
                app.bk_scr_msg_user_y = app.scr_msg_user_y;
            }
            app.scr_msg[idx] = string.Empty;
            app.scr_msg_cnt[idx] = 0;
        }
        fukidasi_ctrl(app, 254);
        app.scr_msg_put_cnt = 0;
        app.scr_msg_cnt_max = 0;
        app.rnd_line_sta = 10;
        app.rnd_line_end = 0;
        app.rnd_idx = -1;
        app.can_idx = -1;
        app.kaiwa_sel_flg = 0;
        app.sel_cnt = 0;
        app.uin_cnt_max = 0;
        app.sel_idx = app.uin_cnt = 0;
        app.scr_msg_wait_cnt = 0;
        app.scr_msg_wait = 0;
        app.scr_msg_line = 0;
        app.scr_msg_x = msg_x_tbl[(int)app.scr_hensu[7]];
        app.scr_msg_y = msg_y_tbl[(int)app.scr_hensu[7]];
        app.uin_posi[0][2] = 0;
        app.msgFlg = msg_flg_tbl[(int)app.scr_hensu[7]];
        app.cur_center_flg = 0;
        app.cur_msg_len = 0;
        app.msg_null_flg = 1;
        app.scr_msg_up_flg = 0;
        // Setting Length to 0 empties each a_msg builder for reuse.
        app.a_msg[0].Length = 0;
        app.a_msg[1].Length = 0;
        app.a_msg[2].Length = 0;
        app.sync_time = 90;
        app.scr_yad_flg = 0;
        app.scr_tp_add_flg = 0;
        app.scr_font_size = -1;
        app.scr_msg_user_x = -1;
        app.scr_work32 = 0;
        app.scr_msg_sel_wait = 0;
        app.tbox_wep_param[0] = 0;
    }
    /// <summary>
    /// Returns variable hensu_no, except for variable 91, which tests party membership: it returns
    /// num when num appears in scr_hensu[269..274] and -1 otherwise, so comparing for equality with
    /// num tests whether that member is in the party.
    /// </summary>
    private int hensu_chk_data_get(gameSystem.GameLib app, int hensu_no, int num)
    {
        int value = app.scr_hensu[hensu_no];
        if (hensu_no == 91)
        {
            value = -1;
            for (int idx = 0; idx < 6; idx++)
            {
                if (app.scr_hensu[269 + idx] == num)
                {
                    value = num;
                    break;
                }
            }
        }
        return value;
    }
    /// <summary>
    /// Mode codes 251 to 246 select &gt;=, &lt;=, &gt;, &lt;, == and != between the variable and
    /// num. Returns 1 when the comparison holds, and 0 when it fails or the mode is unknown.
    /// </summary>
    private int chk_hensu(gameSystem.GameLib app, int hensu_no, int num, int mode)
    {
        int value = hensu_chk_data_get(app, hensu_no, num);
        switch (mode)
        {
            case 251:
                if (value >= num)
                {
                    return 1;
                }
                break;
            case 250:
                if (value <= num)
                {
                    return 1;
                }
                break;
            case 249:
                if (value > num)
                {
                    return 1;
                }
                break;
            case 248:
                if (value < num)
                {
                    return 1;
                }
                break;
            case 247:
                if (value == num)
                {
                    return 1;
                }
                break;
            case 246:
                if (value != num)
                {
                    return 1;
                }
                break;
        }
        return 0;
    }
    private int chk_data(gameSystem.GameLib app, int chk_code, int param, int cnt)
    {
        int result = 0;
        // item_chk gets its count through item_chk_cnt, so that field must be set before the call.
        app.item_chk_cnt = cnt;
        if (item_chk(app, chk_code, 2) == param)
        {
            result = 1;
        }
        return result;
    }
    /// <summary>
    /// The same comparisons as chk_hensu, applied to scr_flg[flg_no] with codes 245 to 240. Returns
    /// 0 for unknown modes.
    /// </summary>
    private int chk_flg(gameSystem.GameLib app, int flg_no, int num, int mode)
    {
        int value = app.scr_flg[flg_no];
        switch (mode)
        {
            case 245:
                if (value >= num)
                {
                    return 1;
                }
                break;
            case 244:
                if (value <= num)
                {
                    return 1;
                }
                break;
            case 243:
                if (value > num)
                {
                    return 1;
                }
                break;
            case 242:
                if (value < num)
                {
                    return 1;
                }
                break;
            case 241:
                if (value == num)
                {
                    return 1;
                }
                break;
            case 240:
                if (value != num)
                {
                    return 1;
                }
                break;
        }
        return 0;
    }
    private int scr_action_chk(gameSystem.GameLib app, int start_idx, int base_size, int makFlg)
    {
        // Calls scr_action_chk_sub with a trailing argument of 0.
        return scr_action_chk_sub(app, start_idx, base_size, makFlg, 0);
    }
}
