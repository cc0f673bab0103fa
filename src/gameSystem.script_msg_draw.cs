public partial class gameSystem
{

    /// <summary>
    /// Colour values for the speaker name, one for each name window index 0 to 9; the last entry
    /// (index 10) is shared by every index of 10 or more. scr_name_draw passes the chosen entry to
    /// __setColor.
    /// </summary>
    private int[] chr_name_col = new int[]
		{
			16776394,
			11529388,
			16761242,
			59194,
			77145,
			56540,
			16711923,
			7394303,
			16723441,
			14406202,
			16777215
		};

    /// <summary>
    /// Shop labels for Japanese builds. scr_msg_draw picks the row by scr_hensu[250] and the column
    /// by its i2 value. e_shop_sel_msg_tbl uses the same 5 by 4 layout, so both tables must change
    /// together.
    /// </summary>
    private string[,] shop_sel_msg_tbl = new string[,]
		{
			{ "そうび　やさん", "どうぐ　やさん", "じゅもん　やさん", "すいしょうだま" },
			{ "アイテム　やさん", "あくせ　やさん", "なし", "なし" },
			{ "アイテム　やさん", "なし", "なし", "なし" },
			{ "そうび　やさん", "あくせ　やさん", "アイテム　やさん", "なし" },
			{ "そうび　やさん", "あくせ　やさん", "どうぐ　やさん", "じゅもん　やさん" }
		};

    /// <summary>
    /// Counterpart of shop_sel_msg_tbl for non-Japanese builds, indexed the same way; its rows and
    /// columns must stay aligned with that table.
    /// </summary>
    private string[,] e_shop_sel_msg_tbl = new string[,]
		{
			{ "Equip Shop", "Items Shop", "Spells Shop", "Special" },
			{ "Items Shop", "Accesory Shop", "None", "None" },
			{ "Items Shop", "None", "None", "None" },
			{ "Equip Shop", "Accesory Shop", "Items Shop", "None" },
			{ "Equip Shop", "Accesory Shop", "Items Shop", "Spells Shop" }
		};

    /// <summary>
    /// Draws the speaker name plate above the message box and stores the name in now_scr_msg[0] for
    /// the history. It does nothing when name_win_cod is 99 or when the effect or lock checks below
    /// fail.
    /// </summary>
    private void scr_name_draw(gameSystem.GameLib app)
    {
        int text_y_pos;
        int cur_x = 0 - this.screen_ofx;
        // The y base is 456 plus the vertical screen offset, raised by KEY_DIR_8; the x base
        // cancels the horizontal offset.
        int cur_y = 456 + this.screen_ofy - KEY_DIR_8;
        if (app.name_win_cod != 99)
        {
            // Goes on when no effect is drawing, when mov_next_flg is set, or when the low 7 bits
            // of efe_draw_flg are not 1, 2 or 3. The & 127 mask keeps bit 128 out of this test.
            if (app.efe_draw_flg == 0 || app.mov_next_flg || (app.efe_draw_flg & 127) != 2 && (app.efe_draw_flg & 127) != 3 && (app.efe_draw_flg & 127) != 1)
            {
                // Also requires that effect_req_cnt has not passed tefe_lock_cnt, unless gamPha
                // equals KEY_DIR_MAX.
                if (this.shared_data.effect_req_cnt <= app.tefe_lock_cnt || app.gamPha == KEY_DIR_MAX)
                {
                    this.name_window_draw(app, cur_x, cur_y, 0, 0);
                    int font;
                    // Japanese uses the KEY_DIR_24 font with no extra offset. Other languages use
                    // KEY_DIR_20 and move the text down 4 pixels through font, so text_y_pos
                    // becomes cur_y + 10.
                    if (gameSystem.japan)
                    {
                        this.setFont(0, KEY_DIR_24);
                        font = 0;
                    }
                    else
                    {
                        this.setFont(0, KEY_DIR_20);
                        font = 4;
                    }
                    int text_x_pos = cur_x + KEY_DIR_25;
                    text_y_pos = cur_y + 6 + font;
                    // Indexes 0 to 9 use their own colour; any other value, for example 12, falls
                    // back to chr_name_col[10].
                    if ((int)app.name_win_idx < 10)
                    {
                        this.__setColor(app, this.chr_name_col[(int)app.name_win_idx]);
                    }
                    else
                    {
                        this.__setColor(app, this.chr_name_col[10]);
                    }
                    this.setHutiColor(app, 0);
                    this.drawString_sub(app, get_chr_name(app, app.name_win_idx), text_x_pos, text_y_pos, 0);
                    // The name is cleared again when it equals keep_scr_name, so only a name that
                    // differs from keep_scr_name is copied to save_now_scr_msg and passed to
                    // msg_rireki_set.
                    app.now_scr_msg[0] = get_chr_name(app, app.name_win_idx);
                    if (app.now_scr_msg[0] == app.keep_scr_name)
                    {
                        app.now_scr_msg[0] = string.Empty;
                    }
                    // The font goes back to KEY_DIR_14, the same font scr_msg_draw sets on exit.
                    this.setFont(0, KEY_DIR_14);
                }
            }
        }
    }

    /// <summary>
    /// Draws one frame of the message window in three stages. First come either the choice windows
    /// or buttons (scr_msg_wait 2), or the backed-up lines when the wait has just dropped from 1 to
    /// 0. Then up to three lines of text are typed out, followed by the wait arrow. Last is the
    /// countdown that moves the captured text into the history.
    /// </summary>
    private void scr_msg_draw(gameSystem.GameLib app)
    {
        int win_num, time, zure2;
        int xyo = 0;
        int arrow_ofy = 0;
        int msgx = KEY_DIR_18;
        int msgboxh = KEY_DIR_26;
        int yofs2 = 0;
        int fitchk;
        int i2;
        int k;
        app.scr_msg_draw_cnt++;
        // Every call resets the four line widths. A scr_msg_draw_chk of 100 or more also clears
        // the current and saved history slots.
        for (k = 0; k < 4; k++)
        {
            app.scr_keep_msg_line[k] = 0;
            if (app.scr_msg_draw_chk >= 100)
            {
                app.now_scr_msg[k] = string.Empty;
                app.save_now_scr_msg[k] = string.Empty;
            }
        }
        if (gameSystem.japan)
        {
            this.setFont(0, KEY_DIR_24);
        }
        else
        {
            this.setFont(0, KEY_DIR_18);
        }
        // scr_msg_up_flg and scr_msg_user_x are saved here because the branch below may replace
        // them with the bk_ copies for layout. Both are put back after cur_x and cur_y are chosen.
        sbyte zure1 = app.scr_msg_up_flg;
        int p_keep_msg_user_x = app.scr_msg_user_x;
        if (app.scr_msg_shop_msg_flg == 0)
        {
            if (app.yad_plate_flg == 0 || app.yad_plate_flg == 2)
            {
                // When scr_msg_wait has dropped from 1 to 0 and scr_msg_idx is valid, layout uses
                // the backed-up position, the same one where the bk_scr_msg lines are redrawn
                // further down.
                if (app.scr_msg_wait == 0 && app.old_scr_msg_wait == 1 && app.scr_msg_idx != -1)
                {
                    app.scr_msg_up_flg = app.bk_scr_msg_up_flg;
                    app.scr_msg_user_x = app.bk_scr_msg_user_x;
                    app.scr_msg_user_y = app.bk_scr_msg_user_y;
                }
            }
        }
        // A raised window is shortened by 10 pixels when uin_cnt_max is 2, and by KEY_DIR_8
        // otherwise.
        if (app.scr_msg_up_flg != 0)
        {
            if (app.uin_cnt_max == 2)
            {
                msgboxh -= 10;
            }
            else
            {
                msgboxh -= KEY_DIR_8;
            }
        }
        int cur_x = 0 + msgx;
        // base_y is the first text line inside the standard box. cur_y starts equal to it but the
        // branches below may move it, while base_y stays fixed for the shop label and the
        // choice-mode redraw of earlier lines.
        int base_y = 456 + this.screen_ofy + msgboxh + xyo;
        int cur_y = base_y;
        int base_line_h = KEY_DIR_30;
        int yofs3 = base_line_h;

        // With the KEY_DIR_18 font, yofs2 is half the difference from KEY_DIR_24 and is added to
        // each line step.
        if (this.getFontSize() == KEY_DIR_18)
        {
            yofs2 = (KEY_DIR_24 - this.font_size) / 2;
        }

        // Plain choice windows are placed at a fixed y: 149 when there are two options
        // (uin_cnt_copy / 2 == 2), 92 otherwise. Each option window sits 114 pixels below the one
        // before.
        if (app.scr_msg_wait == 2)
        {
            if (app.scr_msg_shop_msg_flg == 0)
            {
                if (app.yad_plate_flg == 0 || app.yad_plate_flg == 2)
                {
                    if (app.uin_cnt_copy / 2 == 2)
                    {
                        cur_y = 149;
                    }
                    else
                    {
                        cur_y = 92;
                    }
                    yofs3 = 114;
                }
            }
        }

        else if (app.scr_msg_user_x >= 0)
        {
            // A non-negative scr_msg_user_x places the text at a custom position, with y measured
            // from 456 plus the screen offset.
            cur_x = 0 + app.scr_msg_user_x;
            cur_y = 456 + this.screen_ofy + app.scr_msg_user_y;
        }
        else if (app.scr_tbox_msg_flg != 0)
        {
            // Text-box messages use a fixed y: 248 for one line, 226 for more, in the KEY_DIR_14
            // font.
            if (app.scr_msg_line == 1)
            {
                cur_y = 248;
            }
            else	// Two lines
            {
                cur_y = 226;
            }
            this.setFont(0, KEY_DIR_14);
        }
        // The saved values go back, so the bk_ override only affects this frame's cur_x and cur_y.
        app.scr_msg_up_flg = zure1;
        app.scr_msg_user_x = p_keep_msg_user_x;
        // Holds 9999 while the option windows and earlier lines are drawn. It is set to 1 before
        // the new text lines and increased after each one.
        app.scr_keep_msg_idx2 = 9999;

        // Choice mode draws text option windows for plain messages, or icon buttons for shops and
        // plates, and only when uin_posi[sel_idx][2] is non-zero.
        if (app.scr_msg_wait == 2 && app.uin_posi[(int)app.sel_idx][2] != 0)	// selecting something
        {
            // Icon ids for the buttons: the row is chosen as i2 below and the column is the option
            // index k. Rows 2 and 3 have only two entries, so k must stay below the chosen row's
            // length.
            int [][] iconlist = new int[][]{new int[]{USER_KEY_BUTTON_MAX+10, USER_KEY_BUTTON_MAX+8, USER_KEY_BUTTON_MAX + 7}
                                            ,new int[]{USER_KEY_BUTTON_MAX+10, -1, -1}
                                            ,new int[]{USER_KEY_BUTTON_MAX+10, USER_KEY_BUTTON_MAX+9}
                                            ,new int[]{USER_KEY_BUTTON_MAX+10, 126}
                                            ,new int[]{USER_KEY_BUTTON_MAX+10, 174, 173}};
            
            // Option windows are at least 388 wide. val1 = 572 + 388 = 960 is both the width cap
            // and the span they are centred in. y holds the left x: (960 - win_num) / 2, so a
            // width of 388 gives 286.
            win_num = 388;
            int cx = 572;
            int val1 = cx + win_num;
            int y;
            // In non-Japanese builds each option's measured width plus 20 can widen the window, up
            // to 960.
            if (!gameSystem.japan && app.scr_msg_shop_msg_flg == 0)
            {
                if (app.yad_plate_flg == 0 || app.yad_plate_flg == 2)
                {
                    for (k = 0; k < app.uin_cnt_copy / 2; k++)
                    {
                        if (app.a_msg[k].Length > 0)
                        {
                            int i5 = this.get_str_width(app.a_msg[k].ToString());
                            i5 += 20;
                            if (i5 > val1)
                            {
                                i5 = val1;
                            }
                            if (win_num < i5)
                            {
                                win_num = i5;
                            }
                        }
                    }
                }
            }
            y = (val1 - win_num) / 2;
            // Shop mode draws a full-screen gradient backdrop. Unless scr_hensu[303] is 2 it also
            // draws a money panel: the coin count from scr_hensu[255] when it is 3, otherwise gold
            // read by sint_get from slot 308.
            if (app.scr_msg_shop_msg_flg != 0)
            {
                this.fillRectGradationRGB(-this.screen_ofx, -this.screen_ofy, this.screen_width, 456 + this.screen_ofy + this.screen_ofy, 3539071, 0, 80, 80, 0);
                if (app.scr_hensu[303] != 2)
                {
                    this.setFont(0, KEY_DIR_14);
                    this.__setColor(app, 16777215);
                    if (app.scr_hensu[303] == 3)
                    {
                        this.draw_ptn(app, 431, 769, 0 - this.screen_ofy);
                        if (gameSystem.japan)
                        {
                            this._drawString("コイン所持数", 670 + this.screen_ofx, 10);
                        }
                        else
                        {
                            this._drawString("Coins: ", 670 + this.screen_ofx, 10);
                        }
                        this.draw_kazu_str(app, app.scr_hensu[255], 1, 940 + this.screen_ofx, 0 - this.screen_ofy + 10);
                    }
                    else
                    {
                        this.draw_ptn(app, 429, 688 + this.screen_ofx, 0 - this.screen_ofy);
                        if (gameSystem.japan)
                        {
                            this.drawString_sub(app, "所持金", 766 + this.screen_ofx, 11 - this.screen_ofy, 5);
                        }
                        else
                        {
                            this.drawString_sub(app, "Gold: ", 766 + this.screen_ofx, 11 - this.screen_ofy, 5);
                        }
                        this.draw_kazu(app, sint_get(app, app.scr_hensu, 308), 1, 907 + this.screen_ofx, 14 - this.screen_ofy);
                        this.draw_ptn_sub(app, 135, 923 + this.screen_ofx, KEY_DIR_1 - this.screen_ofy, 80, 80, 0);
                    }
                    // The message font comes back after the panel text drawn in KEY_DIR_14.
                    if (gameSystem.japan)
                    {
                        this.setFont(0, KEY_DIR_24);
                    }
                    else
                    {
                        this.setFont(0, KEY_DIR_18);
                    }
                }
            }
            for (k = 0; k < app.uin_cnt_copy / 2; k++)
            {
                if (app.scr_msg_shop_msg_flg == 0)
                {
                    if (app.yad_plate_flg == 0 || app.yad_plate_flg == 2)
                    {
                        // fitchk is the highlight argument for window_draw3. It is KEY_DIR_20
                        // normally and 16448 for the selected option. While scr_msg_sel_wait is
                        // positive, the selected option alternates between USER_KEY_BUTTON_MAX and
                        // KEY_DIR_20, switching with bit 1 of the wait, so every 2 counts.
                        fitchk = KEY_DIR_20;
                        if (app.scr_msg_sel_wait > 0)
                        {
                            if (k == (int)app.sel_idx)
                            {
                                fitchk = USER_KEY_BUTTON_MAX;
                                if ((app.scr_msg_sel_wait >> 1 & 1) != 0)
                                {
                                    fitchk = KEY_DIR_20;
                                }
                            }
                        }
                        else if (k == (int)app.sel_idx)
                        {
                            fitchk = 16448;
                        }
                        this.window_draw3(app, y, cur_y - KEY_DIR_8 + k * yofs3, win_num, 76, fitchk);
                        // Requests input area 12 + k around the window with a 4-pixel margin: x
                        // and y reduced by 4, width plus 8, height 84 against the drawn 76.
                        this.sys_key_req(12 + k, y - 4, cur_y - KEY_DIR_8 + k * yofs3 - 4, win_num + 8, 84, 1, 2);
                        continue;
                    }
                }
                // Icon buttons use fitchk 100. The selected button uses icade_col_par_get()
                // instead when sys_save[KEY_DIR_19] is set.
                fitchk = 100;
                if (k == (int)app.sel_idx && app.sys_save[KEY_DIR_19] != 0)
                {
                    fitchk = this.icade_col_par_get();
                }
                // Button row i2 is 1 when scr_hensu[303] is 2, 4 when it is 0 or 1 and
                // scr_hensu[287] is set, otherwise 0. These buttons start at x 225, 180 apart.
                // Values 3 and 4 use rows 3 and 2 starting at x 309.
                if (app.scr_hensu[303] != 4 && app.scr_hensu[303] != 3)
                {
                    i2 = 0;
                    if (app.scr_hensu[303] == 2)
                    {
                        i2 = 1;
                    }
                    else if (app.scr_hensu[303] == 0 || app.scr_hensu[303] == 1)
                    {
                        if (app.scr_hensu[287] != 0)
                        {
                            i2 = 4;
                        }
                    }
                    this.draw_menu_icon_button(app, iconlist[i2][k], 225 + k * 180, 175, 100, 12 + k, 100, fitchk, 0, 0, 0, 0);
                }
                else
                {
                    i2 = 2;
                    if (app.scr_hensu[303] == 3)
                    {
                        i2 = 3;
                    }
                    this.draw_menu_icon_button(app, iconlist[i2][k], 309 + k * 180, 175, 100, 12 + k, 100, fitchk, 0, 0, 0, 0);
                }
            }
            // For plain choices the backed-up lines are redrawn from base_y, each base_line_h +
            // yofs2 apart.
            if (app.scr_msg_shop_msg_flg == 0)
            {
                if (app.yad_plate_flg == 0 || app.yad_plate_flg == 2)
                {
                    for (k = 0; k < 3; k++)
                    {
                        if (app.bk_scr_msg[k] != null && app.bk_scr_msg[k].Length > 0)
                        {
                            this._code_drawString(app, app.bk_scr_msg[k], 0, 65535, cur_x, base_y + k * (base_line_h + yofs2), 0, 65533);
                        }
                    }
                }
            }
            // Sets the KEY_DIR_20 bit in the shared sys_window_flg.
            this.shared_data.sys_window_flg |= KEY_DIR_20;
        }
        else if (app.scr_msg_wait != 5)
        {
            // Set message window
            this.shared_data.sys_window_flg |= 1;
            // When the wait has just dropped from 1 to 0, the three backed-up lines are redrawn at
            // cur_y, using the bk_ position chosen above.
            if (app.scr_msg_shop_msg_flg == 0)
            {
                if (app.yad_plate_flg == 0 || app.yad_plate_flg == 2)
                {
                    if (app.scr_msg_wait == 0 && app.old_scr_msg_wait == 1 && app.scr_msg_idx != -1)
                    {
                        for (k = 0; k < 3; k++)
                        {
                            if (app.bk_scr_msg[k] != null && app.bk_scr_msg[k].Length > 0)
                            {
                                // cur_msg_len gets the width of the plain bk_a_msg line before the
                                // coded bk_scr_msg line is drawn. _code_drawString2 sets it the
                                // same way before it draws.
                                app.cur_msg_len = (short)this.get_str_width(app.bk_a_msg[k]);
                                if (this.getFontSize() == KEY_DIR_18)
                                {
                                    yofs2 = (KEY_DIR_24 - this.font_size) / 2;
                                }
                                else if (this.font_size != KEY_DIR_24)
                                {
                                    yofs2 = this.font_size - KEY_DIR_24;
                                }
                                this._code_drawString(app, app.bk_scr_msg[k], 0, 65535, cur_x, cur_y + k * (yofs3 + yofs2), 0, 65533);
                            }
                        }
                    }
                }
            }
        }
        time = app.scr_msg_put_cnt / KEY_DIR_8;
        zure2 = 0;
        app.scr_keep_msg_idx2 = 1;
        // dx counts lines fully shown and dy counts lines drawn; they are equal when every drawn
        // line is complete.
        int dx = 0;
        int dy = 0;
        // Write text
        for (k = 0; k < 3 && k <= app.scr_msg_line; k++)
        {
            if (k == 0 || time > zure2)
            {
                ++dy;
                int cur_line_scr_msg_cnt = time - zure2;
                if (cur_line_scr_msg_cnt >= app.scr_msg_cnt[k])
                {
                    cur_line_scr_msg_cnt = app.scr_msg_cnt[k];
                    ++dx;
                }
                if (k == 0)
                {
                    // On the first line of a shop message, a plate message (yad_plate_flg 1) or a
                    // message with scr_hensu[277] equal to 5, a shop label is drawn at base_y. Its
                    // column is 0 with a plate, otherwise 1, 2 or 3 for scr_hensu[303] of 0, 1 or
                    // anything else. Its row is scr_hensu[250], which must be 0 to 4.
                    if (app.scr_msg_shop_msg_flg != 0 || app.yad_plate_flg == 1 || app.scr_hensu[277] == 5)
                    {
                        if (app.yad_plate_flg != 0)
                        {
                            i2 = 0;
                        }
                        else if (app.scr_hensu[303] == 0)
                        {
                            i2 = 1;
                        }
                        else if (app.scr_hensu[303] == 1)
                        {
                            i2 = 2;
                        }
                        else
                        {
                            i2 = 3;
                        }
                        // Print text based on shop
                        if (gameSystem.japan)
                        {
                            this._code_drawString(app, this.shop_sel_msg_tbl[(int)app.scr_hensu[250], i2], 0, 65535, cur_x, base_y, 0, 65535);
                        }
                        else
                        {
                            this._code_drawString(app, this.e_shop_sel_msg_tbl[(int)app.scr_hensu[250], i2], 0, 65535, cur_x, base_y, 0, 65535);
                        }
                    }
                }
                app.cur_msg_len = (short)this.get_str_width(app.a_msg[k].ToString());
                if (this.getFontSize() == KEY_DIR_18)
                {
                    yofs2 = (KEY_DIR_24 - this.font_size) / 2;
                }
                else if (this.font_size != KEY_DIR_24)
                {
                    yofs2 = this.font_size - KEY_DIR_24;
                }
                // The last argument is the per-line character count from above, where the other
                // calls in this file pass 65533, 65534 or 65535.
                this._code_drawString(app, app.scr_msg[k], 0, 65535, cur_x, cur_y + k * (yofs3 + yofs2), 0, cur_line_scr_msg_cnt);
                zure2 += app.scr_msg_cnt[k];
                time = app.scr_msg_put_cnt / KEY_DIR_8;
                ++app.scr_keep_msg_idx2;
            }
            // Once typing is complete, a scr_msg_draw_chk above 4 drops to 4 when it is below 900
            // or when every drawn line is complete. The countdown further down then reaches 0
            // after four calls, this one included.
            if (app.scr_msg_put_cnt >= app.scr_msg_cnt_max)
            {
                if (app.scr_msg_draw_chk >= 0 && app.scr_msg_draw_chk < 900 || dx == dy)
                {
                    if (app.scr_msg_draw_chk != 0 && app.scr_msg_draw_chk > 4)
                    {
                        app.scr_msg_draw_chk = 4;
                    }
                }
            }
        }
        // Draw waiting arrow
        if (app.scr_msg_wait == 1 && app.scr_hensu[7] == 0)
        {
            // The effect state allows the arrow when efe_draw_flg is 0, or when bit 128 is set and
            // either msg_null_flg is 0 or efe_draw_key_wait is 2.
            if (app.efe_draw_flg == 0 || app.msg_null_flg == 0 && (app.efe_draw_flg & 128) != 0 || (app.efe_draw_flg & 128) != 0 && app.efe_draw_key_wait == 2)
            {
                if (!app.mov_next_flg && app.scr_msg_put_cnt == app.scr_msg_cnt_max)
                {
                    if (app.scr_tbox_msg_flg == 0)
                    {
                        this.draw_ptn(app, 279, 930 + this.screen_ofx, 456 + this.screen_ofy + 125 + arrow_ofy - KEY_DIR_0 + app.sysTim / 4 % 5);
                    }
                    else
                    {
                        this.draw_ptn(app, 279, 790, 328 + app.sysTim / 4 % 5);
                    }
                }
            }
        }
        this.mes_chr_make_chk(app);
        // A positive scr_msg_draw_chk goes down by one each call. At 0, now_scr_msg is copied to
        // save_now_scr_msg and passed to msg_rireki_set; then both are cleared and the draw flag
        // counters reset. A negative value is left unchanged.
        if (app.scr_msg_draw_chk != 0)
        {
            if (app.scr_msg_draw_chk > 0)
            {
                app.scr_msg_draw_chk--;
                if (app.scr_msg_draw_chk == 0)
                {
                    for (k = 0; k < 4; k++)
                    {
                        app.save_now_scr_msg[k] = app.now_scr_msg[k];
                    }
                    this.msg_rireki_set(app);
                    for (k = 0; k < 4; k++)
                    {
                        app.save_now_scr_msg[k] = (app.now_scr_msg[k] = string.Empty);
                    }
                    app.scr_msg_draw_flg_cnt = 0;
                    app.scr_msg_draw_flg_cnt_max = 0;
                }
            }
        }
        
        this.setFont(0, KEY_DIR_14);
    }

    /// <summary>
    /// Zeroes the per-message code counters, then passes each of up to three lines to
    /// _code_drawString. The lines start at scr_msg_x and scr_msg_y, each fontHeight below the
    /// last, with 65534 as the last argument.
    /// </summary>
    private void scr_msg_code_set(gameSystem.GameLib app)
    {
        app.mes_fuki_cnt = 0;
        app.mes_flg_cnt = app.mes_hen_cnt = app.mes_befe_cnt = app.item_set_cnt = app.item_clr_cnt = app.top_msg_set_cnt = app.tefe_set_cnt = 0;
        // Print up to 3 lines
        for (int k = 0; k < 3 && k <= app.scr_msg_line; k++)
        {
            app.cur_msg_len = (short)this.get_str_width(app.a_msg[k].ToString());
            // Parse string - add codes to buffer
            this._code_drawString(app, app.scr_msg[k], 0, 65535, app.scr_msg_x, app.scr_msg_y + k * app.fontHeight, 0, 65534);
        }
    }

    /// <summary>
    /// Acts only when a flag's low byte differs from its previous value fmem, so writing a value a
    /// flag already has does nothing. When a flag from 510 to 529 becomes 2 and all twenty flags in
    /// that range equal 2, it sends analytics index 8 with value 1 and sets trophy 8.
    /// </summary>
    private void scr_flg_set_analytics_achivement_chk(gameSystem.GameLib app, int idx, int fmem)
    {
        int j;
        int mask = app.scr_flg[idx] & 255;
        if (mask != fmem)
        {
            if (idx >= 510 && idx <= 529)
            {
                if (mask == 2)
                {
                    bool maybeCheck = true;
                    for (j = 510; j <= 529; j++)
                    {
                        if (app.scr_flg[j] != 2)
                        {
                            maybeCheck = false;
                            break;
                        }
                    }
                    if (maybeCheck == true)
                    {
                        this.analytics_send_idx(app, 8, 1L);
                        this.scr_trophy_set(app, 0, 8);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes only for idx from KEY_DIR_ANA_ALL4 to 599, or for any index while scr_unprotect_flg
    /// is 1, which scr_hensu_set sets through index 9999. Writes to any other index are dropped
    /// without effect.
    /// </summary>
    private void scr_flg_set(gameSystem.GameLib app, int idx, int data)
    {
        // Constant is 53
        if (idx >= KEY_DIR_ANA_ALL4 && idx <= 599 || app.scr_unprotect_flg == 1)
        {	
            // Gets value at index
            int a = app.scr_flg[idx] & 255;
            // Sets value
            app.scr_flg[idx] = (sbyte)data;
            // Side effects: setting flag 65 to 1 also sets flag KEY_DIR_19 to 2. Flag 62 set to 2
            // while scr_hensu[299] is 0 is cleared again; in that case flag 58 is cleared,
            // KEY_DIR_25 becomes 2 and air_ship_ofy becomes 96.
            switch (idx)
            {
                case 65:
                    if (data == 1)
                    {
                        app.scr_flg[KEY_DIR_19] = 2;
                    }
                    break;
                case 62:
                    if (app.scr_flg[62] == 2 && app.scr_hensu[299] == 0)
                    {
                        app.air_ship_ofy = 96;
                        app.scr_flg[62] = 0;
                        app.scr_flg[KEY_DIR_25] = 2;
                        app.scr_flg[58] = 0;
                    }
                    break;
            }
            this.scr_flg_set_analytics_achivement_chk(app, idx, a);
            // Writes to flags 201 to 216 also call set_kakin_event_flg after the achievement
            // check.
            if (idx >= 201 && idx <= 216)
            {
                this.set_kakin_event_flg(app);
            }
        }
        
    }

    /// <summary>
    /// Indexes 2996 to 2999 and 9999 act as commands instead of stores. 2998 stages a value; 2999
    /// sends it with analytics index data (a staged 0 is sent as 1), clears it and records a check
    /// point. 2996 stages a trophy number that 2997 then applies. So the staging index must be
    /// written first.
    /// </summary>
    private void scr_hensu_set(gameSystem.GameLib app, int idx, int data)
    {
        if (idx == 2998)
        {
            gameSystem.code_analytics_value = data;
        }
        else if (idx == 2999)
        {
            if (gameSystem.code_analytics_value == 0)
            {
                gameSystem.code_analytics_value = 1;
            }
            this.analytics_send_idx(app, data, (long)gameSystem.code_analytics_value);
            gameSystem.code_analytics_value = 0;
            this.analytics_check_point(app, data);
        }
        else if (idx == 2996)
        {
            this.code_trophy_num = data;
        }
        else if (idx == 2997)
        {
            this.scr_trophy_set(app, this.code_trophy_num, data);
        }
        else if (idx == 9999)
        {
            app.scr_unprotect_flg = (sbyte)data;
        }
        else if (idx >= KEY_DIR_6 && idx <= 268 || app.scr_unprotect_flg == 1)
        {
            // Other indexes are stored as short only from KEY_DIR_6 to 268, or at any index while
            // the unprotect switch is 1.
            app.scr_hensu[idx] = (short)data;
        }
    }

    /// <summary>
    /// Reads a comma-separated number list from menustr into the move-parameter array chosen by
    /// cod, at [pcnt][idxcnt]. Numbers past pmax are read but discarded. The loop ends only when
    /// str_end_cod becomes ')', which must come from str_num_get.
    /// </summary>
    private void scr_eve_move_para_set(gameSystem.GameLib app, string menustr, string cp_str, char cod, int pcnt, int idxcnt, int pmax)
    {
        int para_idx = 0;
        // For 'V' the letter itself takes slot 0 and pmax grows by one, so the numbers start at
        // slot 1.
        if (cod == 'V')
        {
            app.wk_move_cmd_para[pcnt][idxcnt][para_idx] = (short)((int)cod);
            para_idx++;
            pmax++;
        }
        app.str_num_idx++;
        app.str_end_cod = '\0';
        while (app.str_end_cod != ')')
        {
            int para_val = this.str_num_get(app, menustr, app.str_num_idx, ",)");
            if (para_idx < pmax)
            {
                switch (cod)
                {
                    case 'D':
                    case 'F':
                    case 'U':
                        app.wk_move_fset_para[pcnt][idxcnt][para_idx] = (short)para_val;
                        break;
                    case 'E':
                        // For an 'E' command whose slot 0 holds KEY_DIR_5, the value at index 3 is
                        // also split: bits 8 to 15 go to slot 5 and the bits from KEY_DIR_4 go to
                        // slot 6. Slot 3 keeps the low byte, so 0x1234 puts 0x12 in slot 5.
                        if (para_idx == 3 && (int)app.wk_move_efe_para[pcnt][0] == KEY_DIR_5)
                        {
                            app.wk_move_efe_para[pcnt][5] = (sbyte)(para_val >> 8 & 255);
                            app.wk_move_efe_para[pcnt][6] = (sbyte)(para_val >> KEY_DIR_4 & 255);
                        }
                        app.wk_move_efe_para[pcnt][para_idx] = (sbyte)para_val;
                        break;
                    case 'H':
                        app.wk_move_hset_para[pcnt][idxcnt][para_idx] = (short)para_val;
                        break;
                    case 'V':
                        // Only slot 1 passes this test after the letter in slot 0, so 'V' keeps
                        // just its first number.
                        if (para_idx < 2)
                        {
                            app.wk_move_cmd_para[pcnt][idxcnt][para_idx] = (short)para_val;
                        }
                        break;
                }
            }
            para_idx++;
        }
        // Stores the character at the current index in str_end_cod, then moves past it.
        app.str_end_cod = cp_str[app.str_num_idx];
        app.str_num_idx++;
        // 'D' and 'U' get 0 or 1 in the slot right after the last value read.
        switch (cod)
        {
            case 'D':
                app.wk_move_fset_para[pcnt][idxcnt][para_idx] = 0;
                break;
            case 'U':
                app.wk_move_fset_para[pcnt][idxcnt][para_idx] = 1;
                break;
        }
    }

    /// <summary>
    /// del_com_str fills two builders from base_str: the first is measured into cur_msg_len, the
    /// second is drawn. The flags are packed as bold_num &lt;&lt; KEY_DIR_0 | col_num &lt;&lt; 8 |
    /// the low bit of cen_flg. Afterwards the colour and outline colour in use before the call are
    /// restored, and _code_drawString's result is returned.
    /// </summary>
    private int _code_drawString2(
        gameSystem.GameLib app,
        string base_str,
        int x,
        int y,
        int col_num,
        int cen_flg,
        int bold_num)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        System.Text.StringBuilder stringBuilder2 = new System.Text.StringBuilder();
        int old_col = shared_data.now_col;
        int old_huti_col = app.huti_col;
        // col_num is capped at 9, so 12 becomes 9; smaller values pass through unchanged.
        if (col_num > 9)
        {
            col_num = 9;
        }
        this.del_com_str(app, stringBuilder, stringBuilder2, base_str);
        app.cur_msg_len = (short)this.get_str_width(stringBuilder.ToString());
        int result = this._code_drawString(app, stringBuilder2.ToString(), 0, 65535, x, y, bold_num << KEY_DIR_0 | col_num << 8 | (cen_flg & 1), 65535);
        this.__setColor(app, old_col);
        this.setHutiColor(app, old_huti_col);
        return result;
    }
}
