public partial class gameSystem
{
    /// <summary>
    /// Draws one scrolling page of a list as a grid of framed cells, x_line cells per row, and
    /// chooses each cell's contents by draw_type. The types are 0 help, 1 and 8 skills, 2 equipment
    /// choice, 3 items, 4 shop weapons, 5 owned weapons, 6 items for a custom slot, and 7 shop
    /// rows. list holds an id for each entry, and list_max is how many entries are valid.
    /// draw_idx_sta is the first list index shown and is passed by ref. Cell spacing is xwh by wht
    /// and each frame is wh by ht.
    /// </summary>
    private void item_list_draw(gameSystem.GameLib app, int x, int y, int wh, int ht, int xwh, int wht, short[] list, string[] draw_str_tbl, ref int draw_idx_sta, int draw_dip_max, int list_max, int x_line, int now_sel, int stop_sel, int draw_type, int sys_key_st)
    {
        int k;
        int num;
        int ptn_no = 0;
        int draw_x;
        int draw_y;
        int item_no;
        int sel_flg = 1;
        int have_num = 0;
        int str_flg;
        int col = 0;
        int tmp_y;
        // Keeps the page size as it was passed in, because draw_dip_max may grow by one row below.
        // The clip height uses this copy, so the extra row is drawn outside the clip area.
        int draw_max = draw_dip_max;

        // Saves the list origin before drag_button_draw_ctrl, which gets x, y and draw_idx_sta by
        // ref and may change them. The clip rectangle is anchored at this saved origin.
        draw_x = x;
        draw_y = y;

        k = drag_button_draw_ctrl(0, ref x, ref y, ref draw_idx_sta);

        // A nonzero result means the drag control is active. If entries remain past the current
        // page (for example draw_idx_sta 3, list_max 10, draw_dip_max 6), one more row of x_line
        // cells is drawn. This lets a partly scrolled row show up. The selection highlight is also
        // turned off for this frame.
        if (k != 0)
        {
            if (draw_idx_sta < list_max - draw_dip_max)
            {
                draw_dip_max = draw_dip_max + x_line;
            }
            sel_flg = 0;
        }

        // Unless the list opts out with list_camera_cancel, drawing is routed through a clipped 2D
        // request on the camera layer, and req_flush(1) first flushes earlier requests. The
        // matching restore is at the end of the method, so both blocks must stay paired.
        if (app.list_camera_cancel == 0)
        {
            num = xwh;
            // A column spacing of 0 falls back to the frame width, so the clip width is still
            // nonzero.
            if (xwh == 0)
            {
                num = wh;
            }

            req_flush(1);

            // Clip height is rows times row pitch, less the gap after the last row. For example,
            // draw_max 6, x_line 2, wht 80 and ht 70 give 3 rows, so 240 - 10 = 230. The last two
            // arguments are half the width and height, which put the pivot at the centre.
            g2d_req_init(layer_zoom[cam_layer], (float)(draw_x + screen_ofx), (float)(draw_y - screen_ofy), (float)(num * x_line), (float)(wht * draw_max / x_line - (wht - ht)), (float)(num * x_line / 2), (float)((wht * draw_max / x_line - (wht - ht)) / 2));
            clip_enable_flg = false;
            // From here on, cell positions are relative to the clip origin and not to the screen.
            x = x - (draw_x + screen_ofx);
            y = y - (draw_y + screen_ofy);
        }

        // str_flg is the list index of the current cell, and num is the cell's position on the
        // page. Both go up together at the end of the loop, so str_flg stays equal to draw_idx_sta
        // + num. draw_idx_sta may already have been changed by the drag control at this point.
        str_flg = draw_idx_sta;
        num = 0;
        while (num < draw_dip_max)
        {
            // Cells fill left to right and then top to bottom. With x_line 2, xwh 400 and wht 80,
            // cell 3 lands in column 1, row 1, which is offset (400, 80).
            draw_x = x + num % x_line * xwh;
            draw_y = y + num / x_line * wht;

            //window ptn
            tmp_y = 100;
            // wind selects the frame pattern, with KEY_DIR_20 as the plain frame. tmp_y stays at
            // 100 for a normal entry and drops to KEY_DIR_ANA_ALL when a rule disables the entry.
            // It is passed to draw_ptn_sub2, and later branches test tmp_y == 100 to choose normal
            // or grey number and label drawing.
            int wind = KEY_DIR_20;
            int tmp_wind = 0;
            int tmp_img;

            // Bit 4 of col marks the highlighted entry and is passed on to the name drawers. The
            // default text colour is white.
            col = 0;

            __setColor(app, 0xffffff);

            // The highlight needs three things: this is the selected index, the drag control is
            // not active, and stop_sel is not -2. When all hold, the cell gets frame 16448 and
            // yellow text.
            if (str_flg == now_sel && sel_flg != 0 && stop_sel != -2)
            {
                wind = 16448;
                __setColor(app, 0xffff00);
                setHutiColor(app, 0);
                col |= 4;
            }

            if (draw_type == 0)
            {					//help
                // In help lists, the selected cell switches to frame USER_KEY_BUTTON_MAX only
                // while selGrp is 0. This check does not look at sel_flg.
                if (str_flg == now_sel && app.selGrp == 0)
                {
                    wind = USER_KEY_BUTTON_MAX;
                }
            }
            else if (draw_type == 1 || draw_type == 3 || draw_type == 4)
            {
                //skill
                tmp_wind = app.scr_hensu[269 + app.show_chr];
                wind = KEY_DIR_20;
                ptn_no = 0;
                tmp_y = 100;

                if (str_flg == now_sel)
                {
                    wind = 16448;
                }
            }
            else if (draw_type == 7)
            {
                tmp_y = 100;
                // A shop row is greyed out when any of these holds. The price is negative. In mode
                // 0, comparing slot 308 with the running total plus this price gives a negative
                // result. A non-weapon (bit 1 clear) would reach 99 held, counting pending
                // purchases. A weapon would bring the owned weapon count to 100. In mode 8, the
                // kakin balance minus the total goes negative, or the held count plus pending buys
                // reaches have_item_list[str_flg]. Greying sets the colour grey and lowers tmp_y.
                if (app.shop_price_list[str_flg] < 0
                    || (app.shop_mode == 0 && (sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[str_flg]) < 0
                        || ((item_dat_tbl[(list[str_flg])][0] & 1) == 0 && get_have_item_num(app, ((list[str_flg])), 0) + app.shop_buy_num_list[str_flg] >= 99)
                        || ((item_dat_tbl[(list[str_flg])][0] & 1) != 0 && get_have_wep_num(app) + app.shop_buy_num_list[str_flg] >= 100)))
                    || (app.shop_mode == 8 && (sint_get(app, app.kakin_hensu, 0) - (app.shop_all_price + app.shop_price_list[str_flg]) < 0
                        || get_have_item_num(app, ((list[str_flg])), 0) + app.shop_buy_num_list[str_flg] >= app.have_item_list[str_flg])))
                {
                    col = 0;
                    __setColor(app, 0xb4b4b4);
                    tmp_y = KEY_DIR_ANA_ALL;
                }

                // In sell mode 1 with sell type 0, selOdr set and the KEY_DIR_19 save flag on, the
                // highlight frame is dropped. The row content branch below also clears col under
                // the same condition.
                if (app.shop_mode == 1 && app.shop_sell_type == 0 && app.selOdr != 0 && app.sys_save[KEY_DIR_19] != 0)
                {
                    wind = KEY_DIR_20;
                }
            }

            // Cells past the end of the list still get an empty frame, so the last page keeps a
            // full grid. They get no input region and no content.
            if (str_flg >= list_max)
            {
                window_draw3(app, draw_x, draw_y, wh, ht, KEY_DIR_20);
            }
            else
            {
                window_draw3(app, draw_x, draw_y, wh, ht, wind);

                // Each visible cell is registered as an input region with id sys_key_st + num. The
                // id comes from the page position, not the list index, so cell ids stay the same
                // while scrolling. A negative sys_key_st skips registration.
                if (sys_key_st >= 0)
                {
                    sys_key_req(sys_key_st + num, draw_x, draw_y, wh, ht, 1, 2);
                }

                if (draw_type == 0)
                {
                    //help
                    __setColor(app, 0xffff00);
                    setHutiColor(app, 0);
                    // Help text uses three strings per entry, stored at list[str_flg] * 3: a
                    // yellow outlined title and then two white body lines. For example, id 4 reads
                    // entries 12, 13 and 14.
                    drawString_sub(app, draw_str_tbl[list[str_flg] * 3], draw_x + KEY_DIR_3, draw_y + 10, 4);
                    __setColor(app, 0xffffff);
                    _drawString(draw_str_tbl[list[str_flg] * 3 + 1], draw_x + KEY_DIR_3, draw_y + 10 + KEY_DIR_15);
                    _drawString(draw_str_tbl[list[str_flg] * 3 + 2], draw_x + KEY_DIR_3, draw_y + 10 + KEY_SENSOR_INIT);
                }
                else if (draw_type == 1 || draw_type == 3 || draw_type == 4 || draw_type == 8)
                {
                    //skill
                    ptn_no = 0;
                    tmp_y = 100;

                    if (draw_type == 1)
                    {
                        // In battle, skill_use_chk runs with mode 1, and two extra rules can
                        // disable a usable skill. One applies when field 8 equals KEY_DIR_8 and
                        // living_chr_get(app, 0) equals btl_ply_max. The other applies when field
                        // 8 is 117 and btl_esc_flg is false. Outside battle, mode 0 is used with
                        // no extra rules.
                        if (app.battle_flg)
                        {
                            ptn_no = skill_use_chk(app, tmp_wind, ((list[str_flg])), ((app.scr_hensu[410 + tmp_wind])), 1);
                            if (ptn_no == 0 && ((skill_data_tbl[(list[str_flg])][8] == KEY_DIR_8 && living_chr_get(app, 0) == app.btl_ply_max)))
                            {
                                ptn_no = 1;
                            }
                            else if (ptn_no == 0 && ((skill_data_tbl[(list[str_flg])][8] == 117 && !app.btl_esc_flg)))
                            {
                                ptn_no = 1;
                            }
                        }
                        else
                        {
                            ptn_no = skill_use_chk(app, tmp_wind, ((list[str_flg])), ((app.scr_hensu[410 + tmp_wind])), 0);
                        }
                        // Any nonzero check result greys the skill: the text turns grey and tmp_y
                        // drops, so the icon, stars and cost below are all drawn in the disabled
                        // style.
                        if (ptn_no != 0)
                        {
                            col = 0;
                            __setColor(app, 0xb4b4b4);
                            tmp_y = KEY_DIR_ANA_ALL;
                        }
                    }
                    else if (draw_type != 8)
                    {
                        if (app.battle_flg)
                        {
                            // Battle items are disabled if their type field 2 is KEY_DIR_13 or
                            // KEY_DIR_14 while living_chr_get(app, 0) equals btl_ply_max. They are
                            // also disabled if effect bit 2048 is set while slot 317 holds 87 or
                            // 93.
                            if ((((item_dat_tbl[(list[str_flg])][2] == KEY_DIR_13 || item_dat_tbl[(list[str_flg])][2] == KEY_DIR_14)) && living_chr_get(app, 0) == app.btl_ply_max) || ((item_effect_no_tbl[(list[str_flg])][2] & 2048) != 0 && ((app.scr_hensu[317] == 87 || app.scr_hensu[317] == 93 || app.scr_hensu[317] == 87))))
                            {
                                col = 0;
                                __setColor(app, 0xb4b4b4);
                                tmp_y = KEY_DIR_ANA_ALL;
                            }
                        }
                        else
                        {
                            // Outside battle, type 3 lists grey any item whose flag word lacks the
                            // KEY_DIR_4 bit, but only while selGrp is 0.
                            if (draw_type == 3 && (item_dat_tbl[(list[str_flg])][0] & KEY_DIR_4) == 0 && app.selGrp == 0)
                            {
                                col = 0;
                                __setColor(app, 0xb4b4b4);
                                tmp_y = KEY_DIR_ANA_ALL;
                            }
                        }
                    }
                    // 230 is the default icon. Items in battle keep it, because get_item_icon is
                    // called only outside battle. A negative icon number from either lookup skips
                    // the icon.
                    ptn_no = 230;
                    if (draw_type == 1 || draw_type == 8)
                    {
                        ptn_no = get_skill_icon((list[str_flg]));
                    }
                    else if (!app.battle_flg)
                    {
                        ptn_no = get_item_icon((list[str_flg]));
                    }
                    if (ptn_no >= 0)
                    {
                        draw_ptn_sub2(app, ptn_no, draw_x + KEY_DIR_4, draw_y + 11, 100, 100, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                    }

                    // Shop weapon rows (type 4) get their name from shop_item_list by position.
                    // All other types here look up draw_str_tbl by the entry's id.
                    if (draw_type == 4)
                    {
                        wep_name_draw(app, ((app.shop_item_list[str_flg])), draw_x + 58, draw_y + 14, 0, col & 4);
                    }
                    else
                    {
                        drawString_sub(app, draw_str_tbl[(list[str_flg])], draw_x + 58, draw_y + 14, col);
                    }

                    if (draw_type == 1 || draw_type == 8)
                    {
                        int ni;

                        int star_cnt = 0;
                        if (draw_type == 1 && app.battle_flg)
                        {
                            // Star ratings appear only for type 1 in battle, and only for skills
                            // whose field 2 is 0, 1 or 3. Pattern 185 is drawn first as the
                            // backdrop at 75% scale.
                            if (((skill_data_tbl[(list[str_flg])][2] == 3 || skill_data_tbl[(list[str_flg])][2] == 1 || skill_data_tbl[(list[str_flg])][2] == 0)))
                            {
                                draw_ptn_sub2(app, 185, draw_x + KEY_DIR_4, draw_y + KEY_DIR_MOVE + 3, 75, 75, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                // When field 8 or 9 equals KEY_ALL_WORK_IDX, or field 8 is 112 or
                                // 143, two smaller star rows are drawn from skl_star_num_get modes
                                // 1 and 2. Otherwise one larger row is drawn from mode 0.
                                if (((skill_data_tbl[(list[str_flg])][8] == KEY_ALL_WORK_IDX || skill_data_tbl[(list[str_flg])][9] == KEY_ALL_WORK_IDX || skill_data_tbl[(list[str_flg])][8] == 112 || skill_data_tbl[(list[str_flg])][8] == 143)))
                                {
                                    star_cnt = skl_star_num_get(app, ((list[str_flg])), 1);
                                    // star_cnt counts half stars: star_cnt/2 full stars are drawn, then
                                    // one half star when star_cnt is odd. The half star lands in the
                                    // slot after the last full star because ni ends at star_cnt/2. For
                                    // star_cnt 5, full stars go in slots 0 and 1 and the half star in
                                    // slot 2.
                                    for (ni = 0; ni < star_cnt / 2; ni++)
                                    {
                                        draw_ptn_sub2(app, 186, draw_x + KEY_DIR_6 + KEY_DIR_30 + ni * KEY_DIR_16, draw_y + KEY_DIR_MOVE + 5 - 11, 60, 60, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    }
                                    if ((star_cnt & 1) != 0)
                                    {
                                        draw_ptn_sub2(app, 187, draw_x + KEY_DIR_6 + KEY_DIR_30 + ni * KEY_DIR_16, draw_y + KEY_DIR_MOVE + 5 - 11, 60, 60, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    }
                                    // The end marker sits one slot past the first row.
                                    // (star_cnt-1)/2+1 gives slot 3 for star_cnt 5 and slot 1 for star_cnt 0,
                                    // since C# truncates -1/2 to 0.
                                    draw_ptn_sub2(app, 188, draw_x + KEY_DIR_6 + KEY_DIR_30 + ((star_cnt - 1) / 2 + 1) * KEY_DIR_16, draw_y + KEY_DIR_MOVE, 60, 60, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    // The second row uses the same half-star counting as the
                                    // first. It is shifted right by KEY_DIR_MAX and down by
                                    // KEY_DIR_8, and it has no end marker.
                                    star_cnt = skl_star_num_get(app, ((list[str_flg])), 2);
                                    for (ni = 0; ni < star_cnt / 2; ni++)
                                    {
                                        draw_ptn_sub2(app, 186, draw_x + KEY_DIR_6 + KEY_DIR_30 + ni * KEY_DIR_16 + KEY_DIR_MAX, draw_y + KEY_DIR_MOVE + 3 - 11 + KEY_DIR_8, 60, 60, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    }
                                    if ((star_cnt & 1) != 0)
                                    {
                                        draw_ptn_sub2(app, 187, draw_x + KEY_DIR_6 + KEY_DIR_30 + ni * KEY_DIR_16 + KEY_DIR_MAX, draw_y + KEY_DIR_MOVE + 3 - 11 + KEY_DIR_8, 60, 60, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    }
                                }
                                else
                                {
                                    // The single-row layout uses 75% scale and KEY_DIR_23 spacing,
                                    // compared with 60% and KEY_DIR_16 for the two-row layout.
                                    star_cnt = skl_star_num_get(app, ((list[str_flg])), 0);
                                    for (ni = 0; ni < star_cnt / 2; ni++)
                                    {
                                        draw_ptn_sub2(app, 186, draw_x + KEY_DIR_4 + KEY_DIR_30 + ni * KEY_DIR_23, draw_y + KEY_DIR_MOVE + 1, 75, 75, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    }
                                    if ((star_cnt & 1) != 0)
                                    {
                                        draw_ptn_sub2(app, 187, draw_x + KEY_DIR_4 + KEY_DIR_30 + ni * KEY_DIR_23, draw_y + KEY_DIR_MOVE + 1, 75, 75, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    }
                                }
                            }
                        }

                        // Pattern 77 is drawn at x + 254 for every skill row, whether the row is
                        // greyed or not.
                        draw_ptn_sub2(app, 77, draw_x + 254, draw_y + KEY_DIR_MOVE + 3, 75, 75, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);

                        // Skills of category KEY_DIR_0 to KEY_DIR_5, or category 11 with field 8
                        // or 9 equal to KEY_DIR_ANA_ALL3, show a dash instead of a cost. Any other
                        // skill shows the cost from ace_shouhi_sp_get for the shown character.
                        if (((skill_data_tbl[(list[str_flg])][2] >= KEY_DIR_0 && skill_data_tbl[(list[str_flg])][2] <= KEY_DIR_5) || ((skill_data_tbl[(list[str_flg])][2] == 11 && ((skill_data_tbl[(list[str_flg])][8] == KEY_DIR_ANA_ALL3 || skill_data_tbl[(list[str_flg])][9] == KEY_DIR_ANA_ALL3))))))
                        {
                            minus_draw(app, draw_x + 338, draw_y + KEY_DIR_ANA_ALL4, 3, 0, 0);
                        }
                        else
                        {
                            ptn_no = ace_shouhi_sp_get(app, app.show_chr, skill_data_tbl[(list[str_flg])][0], ((list[str_flg])));
                            // A normal entry draws its number with draw_kazu. A greyed one uses
                            // draw_kazu_img with style 4, the same switch used for stock counts
                            // below.
                            if (tmp_y == 100)
                            {
                                draw_kazu(app, ptn_no, 1, draw_x + 338, draw_y + KEY_DIR_ANA_ALL4);
                            }
                            else
                            {
                                draw_kazu_img(app, ptn_no, 1, draw_x + 338, draw_y + KEY_DIR_ANA_ALL4, 4, 0);
                            }
                        }
                    }
                    else if (draw_type == 4)
                    {
                        // The option value is bits 8 to 15 of the weapon's slot word at 1699 +
                        // index, read as a signed byte. For example, 0x0380 gives 3 and 0xFF00
                        // gives -1.
                        wep_option_draw(app, draw_x + KEY_DIR_3, draw_y + KEY_SENSOR_INIT, ((sbyte)((app.scr_hensu[1699 + ((app.shop_item_list[str_flg]))] >> 8) & 0xff)), 1);
                    }
                    else if (app.battle_flg || app.selGrp != 1)
                    {
                        //item
                        ptn_no = get_have_item_num(app, ((list[str_flg])), 0);
                        if (tmp_y == 100)
                        {
                            draw_kazu(app, ptn_no, 1, draw_x + 338, draw_y + KEY_DIR_ANA_ALL4 + 5);
                            if (!app.battle_flg)
                            {
                                // In menu groups 2 and 3, a second count from get_have_item_num
                                // mode 1 is drawn to the left of the held count, with pattern 153
                                // placed between them.
                                if (app.selGrp == 2 || app.selGrp == 3)
                                {
                                    draw_ptn_sub2(app, 153, draw_x + 338 - KEY_DIR_16, draw_y + KEY_DIR_ANA_ALL4 + 5, KEY_DIR_MENU, KEY_DIR_MENU, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                                    draw_kazu(app, get_have_item_num(app, ((list[str_flg])), 1), 1, draw_x + 338 - KEY_DIR_30, draw_y + KEY_DIR_ANA_ALL4 + 5);
                                }
                            }
                            __setColor(app, 0xffffff);
                            setHutiColor(app, 0);
                            // The stock label is outlined white for a usable entry, in either
                            // language.
                            if (japan)
                            {
                                drawString_sub(app, "所持数", draw_x + 124, draw_y + KEY_DIR_SHARP + 5, 4);
                            }
                            else
                            {
                                drawString_sub(app, "Stock: ", draw_x + 124, draw_y + KEY_DIR_SHARP + 5, 4);
                            }
                        }
                        else
                        {
                            // In the greyed version, the count uses draw_kazu_img with style 4 and
                            // the label is grey with no outline. Pattern USER_KEY_BUTTON_MAX
                            // replaces 153 as the separator, but the counts stay the same.
                            draw_kazu_img(app, ptn_no, 1, draw_x + 338, draw_y + KEY_DIR_ANA_ALL4 + 5, 4, 0);
                            if (!app.battle_flg)
                            {
                                if (app.selGrp == 2 || app.selGrp == 3)
                                {
                                    draw_ptn_sub2(app, USER_KEY_BUTTON_MAX, draw_x + 338 - KEY_DIR_16, draw_y + KEY_DIR_ANA_ALL4 + 5, KEY_DIR_MENU, KEY_DIR_MENU, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                                    draw_kazu(app, get_have_item_num(app, ((list[str_flg])), 1), 1, draw_x + 338 - KEY_DIR_30, draw_y + KEY_DIR_ANA_ALL4 + 5);
                                }
                            }
                            __setColor(app, 0xb4b4b4);

                            if (japan)
                            {
                                drawString_sub(app, "所持数", draw_x + 124, draw_y + KEY_DIR_SHARP + 5, 0);
                            }
                            else
                            {
                                drawString_sub(app, "Stock: ", draw_x + 124, draw_y + KEY_DIR_SHARP + 5, 0);
                            }
                        }
                    }
                }
                else if (draw_type == 2)
                {				//weapon select
                    // The list value 9999 marks the entry for removing the current equipment. It
                    // has no icon or stats, only the label drawn at the bottom of this branch.
                    if ((list[str_flg]) != 9999)
                    {
                        item_no = ((list[str_flg]));
                        // With selEqu 0, list holds weapon slot indexes, and the item number is
                        // the low byte of the slot word (signed) plus 70. For example, a low byte
                        // of 5 gives item 75.
                        if (app.selEqu == 0)
                        {
                            item_no = (sbyte)((app.scr_hensu[1699 + ((list[str_flg]))] & 0xff)) + 70;
                        }
                        // Only item numbers 70 to 311 get an icon, name and stats. Below 150 is
                        // treated as a weapon, 150 to 201 as armour, and 202 and up as stock
                        // items. A number outside the range leaves just the empty frame.
                        if (((70 <= item_no && item_no < 312)))
                        {
                            ptn_no = get_item_icon(item_no);
                            if (ptn_no >= 0)
                            {
                                draw_ptn_sub2(app, ptn_no, draw_x + KEY_DIR_4, draw_y + 11, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                            }

                            if (app.selEqu == 0)
                            {
                                wep_name_draw(app, ((list[str_flg])), draw_x + 58, draw_y + 14, 0, col & 4);
                            }
                            else
                            {
                                drawString_sub(app, draw_str_tbl[(list[str_flg])], draw_x + 58, draw_y + 14, col);
                            }

                            if (item_no < 150)
                            {
                                // Weapon rows show the option value, then pattern 197 with the
                                // base strength wep_str_tbl[item_no - 70], then pattern 151 with
                                // the owned weapon's extra attack from get_have_wep_atk mode 2.
                                wep_option_draw(app, draw_x + KEY_DIR_4, draw_y + KEY_DIR_ANA_ALL, ((sbyte)((app.scr_hensu[1699 + ((list[str_flg]))] >> 8) & 0xff)), 2);
                                draw_ptn_sub(app, 197, draw_x + 180, draw_y + KEY_DIR_ANA_ALL - 1, 84, 84, 0);
                                draw_kazu_img(app, wep_str_tbl[item_no - 70], 1, draw_x + 345 - 70, draw_y + KEY_DIR_ANA_ALL, 0, 0);
                                draw_ptn_sub(app, 151, draw_x + 345 - KEY_DIR_MAX, draw_y + KEY_DIR_ANA_ALL, KEY_DIR_MENU, KEY_DIR_MENU, 0);
                                draw_kazu_img(app, get_have_wep_atk(app, ((list[str_flg])), 2), 1, draw_x + 345, draw_y + KEY_DIR_ANA_ALL, 0, 0);
                            }
                            else if (item_no < 202)
                            {
                                draw_ptn_sub(app, 198, draw_x + 247, draw_y + KEY_DIR_ANA_ALL - 1, 84, 84, 0);
                                draw_kazu(app, amr_def_tbl[(list[str_flg]) - 150], 1, draw_x + 345, draw_y + KEY_DIR_ANA_ALL);
                            }

                            // Stock items show the held count on the right, then pattern 153, then
                            // a second count from mode 1. Armour shows the same counts further
                            // left at x + 188, because the defence value takes the right side.
                            if (item_no >= 202)
                            {
                                __setColor(app, 0xffffff);
                                setHutiColor(app, 0);
                                if (japan)
                                {
                                    drawString_sub(app, "所持数", draw_x + 124, draw_y + KEY_DIR_SHARP, 4);
                                }
                                else
                                {
                                    drawString_sub(app, "Stock: ", draw_x + 124, draw_y + KEY_DIR_SHARP, 4);
                                }
                                draw_kazu(app, get_have_item_num(app, ((list[str_flg])), 0), 1, draw_x + 338, draw_y + KEY_DIR_ANA_ALL4);
                                draw_ptn_sub2(app, 153, draw_x + 338 - KEY_DIR_16, draw_y + KEY_DIR_ANA_ALL4, KEY_DIR_MENU, KEY_DIR_MENU, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                                draw_kazu(app, get_have_item_num(app, ((list[str_flg])), 1), 1, draw_x + 338 - KEY_DIR_30, draw_y + KEY_DIR_ANA_ALL4);
                            }
                            else if (item_no >= 150)
                            {
                                __setColor(app, 0xffffff);
                                setHutiColor(app, 0);
                                if (japan)
                                {
                                    drawString_sub(app, "所持数", draw_x + KEY_DIR_SC_UP, draw_y + KEY_DIR_SHARP, 4);
                                }
                                else
                                {
                                    drawString_sub(app, "Stock: ", draw_x + KEY_DIR_SC_UP, draw_y + KEY_DIR_SHARP, 4);
                                }

                                draw_kazu(app, get_have_item_num(app, ((list[str_flg])), 0), 1, draw_x + 188, draw_y + KEY_DIR_ANA_ALL4);
                                draw_ptn_sub2(app, 153, draw_x + 188 - KEY_DIR_16, draw_y + KEY_DIR_ANA_ALL4, KEY_DIR_MENU, KEY_DIR_MENU, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                                draw_kazu(app, get_have_item_num(app, ((list[str_flg])), 1), 1, draw_x + 188 - KEY_DIR_30, draw_y + KEY_DIR_ANA_ALL4);
                            }
                        }
                    }
                    else if (japan)
                    {
                        drawString_sub(app, "装備をはずす", draw_x + 58, draw_y + 14, col);
                    }
                    else
                    {
                        drawString_sub(app, "Unequip", draw_x + 58, draw_y + 14, col);
                    }
                }
                else if (draw_type == 5)
                {
                    // Owned weapon list (type 5). With selSys 0, the highlight bit is cleared, so
                    // the name is drawn unhighlighted.
                    if (app.selSys == 0)
                    {
                        col = 0;
                    }

                    // Entries of 100 and above come from a second table. tmp_wind takes the item
                    // number from slot 514 + (id - 100), tmp_img takes the option word from 1694 +
                    // (id - 100), and marker pattern 182 is drawn. Lower ids unpack the item
                    // number and option byte from the slot word at 1699 + id.
                    if (((list[str_flg]) >= 100))
                    {
                        tmp_wind = app.scr_hensu[514 + ((list[str_flg]) - 100)];
                        tmp_img = app.scr_hensu[1694 + ((list[str_flg]) - 100)];
                        draw_ptn(app, 182, draw_x + KEY_DIR_4, draw_y + KEY_DIR_ALL);
                    }
                    else
                    {
                        tmp_wind = (sbyte)((app.scr_hensu[1699 + ((list[str_flg]))] & 0xff)) + 70;
                        tmp_img = (sbyte)((app.scr_hensu[1699 + ((list[str_flg]))] >> 8) & 0xff);
                    }

                    // From here on, tmp_wind is an item number and tmp_img an option value. The
                    // strength lookup wep_str_tbl[tmp_wind - 70] assumes the item number is at
                    // least 70.
                    ptn_no = get_item_icon(tmp_wind);
                    if (ptn_no >= 0)
                    {
                        draw_ptn_sub2(app, ptn_no, draw_x + KEY_DIR_4, draw_y + 11, 100, 100, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                    }
                    wep_name_draw(app, ((list[str_flg])), draw_x + 58, draw_y + 14, 0, col & 4);
                    // The experience gauge is fed the value from get_wep_param(tmp_img, 0) and the
                    // next-level amount for the owned weapon.
                    wep_exp_gage_draw(app, get_wep_param(app, tmp_img, 0), get_have_wep_next_exp(app, ((list[str_flg])), 0), draw_x + 292 + 60, draw_y + KEY_DIR_12, 0);

                    draw_ptn_sub(app, 197, draw_x + 631 - 165, draw_y + KEY_DIR_10 - 1, 84, 84, 0);
                    draw_kazu_img(app, wep_str_tbl[tmp_wind - 70], 1, draw_x + 626 - 70, draw_y + KEY_DIR_10, 0, 0);
                    draw_ptn_sub(app, 151, draw_x + 626 - KEY_DIR_MAX, draw_y + KEY_DIR_10, KEY_DIR_MENU, KEY_DIR_MENU, 0);
                    draw_kazu_img(app, get_have_wep_atk(app, ((list[str_flg])), 2), 1, draw_x + 626, draw_y + KEY_DIR_10, 0, 0);
                    __setColor(app, 0xffffff);
                    setHutiColor(app, 0);
                    if (japan)
                    {
                        drawString_sub(app, "OPTION:", draw_x + 68, draw_y + 60, 4);
                    }
                    else
                    {
                        drawString_sub(app, "Option: ", draw_x + 68, draw_y + 60, 4);
                    }

                    wep_option_draw(app, draw_x + 186, draw_y + 57, tmp_img, 0);
                }
                else if (draw_type == 6)
                {
                    //item
                    ptn_no = 0;
                    tmp_y = 100;

                    // Items for custom equipment (type 6) are greyed only while selEqu is nonzero.
                    // When custom_idx_list[selEqu] is 0, the entry is greyed if it is id 69 or if
                    // chk_have_wep_slot passes for the current weapon and the item's field 1. When
                    // custom_idx_list[selEqu] is not 0, every entry is greyed except id 69, and
                    // only when selEqu is the last custom index.
                    if (app.selEqu != 0)
                    {
                        if (((app.custom_idx_list[app.selEqu] == 0 && ((((list[str_flg]) == 69 || chk_have_wep_slot(app, app.have_item_list[app.itemIdx], item_dat_tbl[(list[str_flg])][1]))))) || ((app.custom_idx_list[app.selEqu] != 0 && ((app.selEqu != app.custom_idx_max - 1 || (list[str_flg]) != 69))))))
                        {
                            col = 0;
                            __setColor(app, 0xb4b4b4);
                            tmp_y = KEY_DIR_ANA_ALL;
                        }
                    }

                    ptn_no = get_item_icon((list[str_flg]));
                    if (ptn_no >= 0)
                    {
                        draw_ptn_sub2(app, ptn_no, draw_x + KEY_DIR_4, draw_y + 11, 100, 100, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                    }
                    drawString_sub(app, draw_str_tbl[(list[str_flg])], draw_x + 58, draw_y + 14, col);

                    ptn_no = get_have_item_num(app, ((list[str_flg])), 0);
                    // This uses the same normal or grey split as the item list: draw_kazu with a
                    // white outlined label, or draw_kazu_img style 4 with a plain grey label.
                    if (tmp_y == 100)
                    {
                        draw_kazu(app, ptn_no, 1, draw_x + 348, draw_y + KEY_DIR_ANA_ALL2);
                        __setColor(app, 0xffffff);
                        setHutiColor(app, 0);

                        if (japan)
                        {
                            drawString_sub(app, "所持数", draw_x + 228, draw_y + KEY_DIR_SHARP, 4);
                        }
                        else
                        {
                            drawString_sub(app, "Stock: ", draw_x + 228, draw_y + KEY_DIR_SHARP, 4);
                        }
                    }
                    else
                    {
                        draw_kazu_img(app, ptn_no, 1, draw_x + 348, draw_y + KEY_DIR_ANA_ALL2, 4, 0);
                        __setColor(app, 0xb4b4b4);
                        if (japan)
                        {
                            drawString_sub(app, "所持数", draw_x + 228, draw_y + KEY_DIR_SHARP, 0);
                        }
                        else
                        {
                            drawString_sub(app, "Stock: ", draw_x + 228, draw_y + KEY_DIR_SHARP, 0);
                        }
                    }
                }
                else if (draw_type == 7)
                {
                    // Shop rows (type 7). The highlight bit is cleared under the same sell-mode
                    // condition that removed the highlight frame earlier.
                    if (app.shop_mode == 1 && app.shop_sell_type == 0 && app.selOdr != 0 && app.sys_save[KEY_DIR_19] != 0)
                    {
                        col = 0;
                    }

                    ptn_no = get_item_icon((list[str_flg]));
                    if (ptn_no >= 0)
                    {
                        // In sell mode 1 with sell type 0, the icon sits one pixel further right
                        // than in the other shop layouts.
                        if (app.shop_mode == 1 && app.shop_sell_type == 0)
                        {
                            draw_ptn_sub2(app, ptn_no, draw_x + KEY_DIR_4 - 5, draw_y + 11, 100, 100, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                        }
                        else
                        {
                            draw_ptn_sub2(app, ptn_no, draw_x + KEY_DIR_4 - 6, draw_y + 11, 100, 100, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                        }
                    }

                    // Sell type 0 names owned weapons through have_item_list by position, passing
                    // 1 when the row is greyed. Other shop rows read draw_str_tbl by position, not
                    // by item id.
                    if (app.shop_mode == 1 && app.shop_sell_type == 0)
                    {
                        ptn_no = 0;
                        if (tmp_y != 100)
                        {
                            ptn_no = 1;
                        }
                        wep_name_draw(app, ((app.have_item_list[str_flg])), draw_x + 58 - 5, draw_y + 14, ptn_no, col & 4);
                    }
                    else
                    {
                        if (japan)
                        {
                            drawString_sub(app, draw_str_tbl[str_flg], draw_x + 58 - 10, draw_y + 14, col);
                        }
                        else
                        {
                            int font_size;
                            string buff;
                            int font_size2;
                            int width;
                            int zenkaku_kanji;
                            int tmp_size;
                            // Non-Japanese names are shrunk one font size at a time until their
                            // width is below 220. The text is then moved down by half the total
                            // shrink. For example, going from size 24 to 20 moves it down 2. The
                            // original font is restored afterwards.
                            buff = draw_str_tbl[str_flg];
                            font_size = getFontSize();
                            font_size2 = 0;
                            width = get_str_width(buff);
                            zenkaku_kanji = 220;
                            if (width >= zenkaku_kanji)
                            {
                                tmp_size = font_size;
                                while (width >= zenkaku_kanji)
                                {
                                    tmp_size--;
                                    setFont(0, tmp_size);
                                    width = get_str_width(buff);
                                }
                                font_size2 = (font_size - tmp_size) / 2;
                            }
                            drawString_sub(app, draw_str_tbl[str_flg], draw_x + 58 - 10, draw_y + 14 + font_size2, col);
                            setFont(0, font_size);
                        }
                    }


                    // This resets the style for the stats row. A normal row uses col 0, and ptn_no
                    // 4 gives an outlined white label. A greyed row sets col to 4, which makes
                    // draw_kazu_img draw numbers in grey, and uses ptn_no 0 with grey text.
                    col = 0;
                    ptn_no = 4;
                    __setColor(app, 0xffffff);
                    setHutiColor(app, 0);
                    if (tmp_y != 100)
                    {
                        col = 4;
                        ptn_no = 0;
                        __setColor(app, 0xb4b4b4);
                    }

                    // Bits 1 and 2 of the item flag word mark equipment. Bit 1 is a weapon, drawn
                    // with strength from wep_str_tbl. Otherwise it is armour, drawn with defence
                    // from amr_def_tbl[id - 150].
                    if (((item_dat_tbl[(list[str_flg])][0] & 3) != 0))
                    {

                        if (app.shop_mode == 1)
                        {
                            // Shop mode 1 with a nonzero sell type shows the stock first: the held
                            // count, then pattern 153 and the second count from mode 1.
                            if (app.shop_sell_type != 0)
                            {
                                //sell
                                if (japan)
                                {
                                    drawString_sub(app, "所持数", draw_x + KEY_DIR_28, draw_y + KEY_DIR_SHARP + 5, ptn_no);
                                }
                                else
                                {
                                    drawString_sub(app, "Stock: ", draw_x + KEY_DIR_28, draw_y + KEY_DIR_SHARP + 5, ptn_no);
                                }
                                have_num = get_have_item_num(app, ((list[str_flg])), 0);
                                ptn_no = get_have_item_num(app, ((list[str_flg])), 1);
                                draw_kazu_img(app, have_num, 1, draw_x + 178, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);
                                draw_ptn_sub2(app, 153, draw_x + 178 - KEY_DIR_16, draw_y + KEY_DIR_ANA_ALL2 + 5, KEY_DIR_MENU, KEY_DIR_MENU, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                draw_kazu_img(app, ptn_no, 1, draw_x + 178 - KEY_DIR_30, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);
                            }
                            if (((item_dat_tbl[(list[str_flg])][0] & 1) != 0))
                            {
                                // Sell type 0 shows base strength and the owned weapon's extra
                                // attack separately, moved up 11 pixels. Other sell types show
                                // their sum, using the weapon at menu_csr for the extra attack.
                                if (app.shop_sell_type == 0)
                                {
                                    draw_ptn_sub2(app, 197, draw_x + 60 - 6, draw_y + KEY_DIR_ANA_ALL2 + 5 - 1 - 11, 84, 84, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    draw_kazu_img(app, wep_str_tbl[(list[str_flg]) - 70], 1, draw_x + 164 + 70 - 6 - 70, draw_y + KEY_DIR_ANA_ALL2 + 5 - 11, col, 0);
                                    draw_ptn_sub2(app, 151, draw_x + 164 + 70 - 6 - KEY_DIR_MAX, draw_y + KEY_DIR_ANA_ALL2 + 5 - 11, KEY_DIR_MENU, KEY_DIR_MENU, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    draw_kazu_img(app, get_have_wep_atk(app, ((app.have_item_list[str_flg])), 2), 1, draw_x + 164 + 70 - 6, draw_y + KEY_DIR_ANA_ALL2 + 5 - 11, col, 0);
                                }
                                else
                                {
                                    draw_ptn_sub2(app, 197, draw_x + 220, draw_y + KEY_DIR_SHARP + 5, 84, 84, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                    draw_kazu_img(app, wep_str_tbl[(list[str_flg]) - 70] + get_have_wep_atk(app, app.menu_csr, 2), 1, draw_x + 348, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);
                                }
                            }
                            else
                            {
                                draw_ptn_sub2(app, 198, draw_x + 220, draw_y + KEY_DIR_ANA_ALL2 + 5 - 1, 84, 84, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                draw_kazu_img(app, amr_def_tbl[(list[str_flg]) - 150], 1, draw_x + 348, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);
                            }
                        }
                        else
                        {
                            // Outside mode 1, the held count comes from get_have_wep_num for
                            // weapons and from get_have_item_num for armour. It is drawn after the
                            // stat value.
                            if (((item_dat_tbl[(list[str_flg])][0] & 1) != 0))
                            {
                                draw_ptn_sub2(app, 197, draw_x + 220, draw_y + KEY_DIR_ANA_ALL2 + 5 - 1, 84, 84, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                draw_kazu_img(app, wep_str_tbl[(list[str_flg]) - 70], 1, draw_x + 348, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);
                                have_num = get_have_wep_num(app, ((list[str_flg])), 0);
                            }
                            else
                            {
                                draw_ptn_sub2(app, 198, draw_x + 220, draw_y + KEY_DIR_ANA_ALL2 + 5 - 1, 84, 84, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                draw_kazu_img(app, amr_def_tbl[(list[str_flg]) - 150], 1, draw_x + 348, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);
                                have_num = get_have_item_num(app, ((list[str_flg])), 0);
                            }
                            if (japan)
                            {
                                drawString_sub(app, "所持数", draw_x + KEY_DIR_28, draw_y + KEY_DIR_SHARP + 5, ptn_no);
                            }
                            else
                            {
                                drawString_sub(app, "Stock: ", draw_x + KEY_DIR_28, draw_y + KEY_DIR_SHARP + 5, ptn_no);
                            }

                            draw_kazu_img(app, have_num, 1, draw_x + 178, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);

                            // Bit 2 of the flag word adds the second count with its 153 separator.
                            // The weapon branch of the mode 1 sell block above has no such check.
                            if ((item_dat_tbl[(list[str_flg])][0] & 2) != 0)
                            {
                                draw_ptn_sub2(app, 153, draw_x + 178 - KEY_DIR_16, draw_y + KEY_DIR_ANA_ALL2 + 5, KEY_DIR_MENU, KEY_DIR_MENU, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                                draw_kazu_img(app, get_have_item_num(app, ((list[str_flg])), 1), 1, draw_x + 178 - KEY_DIR_30, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);
                            }
                        }
                    }
                    else
                    {
                        if (japan)
                        {
                            drawString_sub(app, "所持数", draw_x + 214 - 3, draw_y + KEY_DIR_SHARP + 5, ptn_no);
                        }
                        else
                        {
                            drawString_sub(app, "Stock: ", draw_x + 214 - 3, draw_y + KEY_DIR_SHARP + 5, ptn_no);
                        }
                        draw_kazu_img(app, get_have_item_num(app, ((list[str_flg])), 0), 1, draw_x + 348, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);

                        // For non-equipment, the mask 260 checks bits 4 and 256 of the flag word
                        // to decide whether the second count is shown.
                        if ((item_dat_tbl[(list[str_flg])][0] & 260) != 0)
                        {
                            draw_ptn_sub2(app, 153, draw_x + 348 - KEY_DIR_16, draw_y + KEY_DIR_ANA_ALL2 + 5, KEY_DIR_MENU, KEY_DIR_MENU, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                            draw_kazu_img(app, get_have_item_num(app, ((list[str_flg])), 1), 1, draw_x + 348 - KEY_DIR_30, draw_y + KEY_DIR_ANA_ALL2 + 5, col, 0);
                        }
                        else
                        {
                            // In shop mode 8, an entry whose kakin_item_para column 3 is above 1
                            // gets a bundle label with that count, for example "3-Item Set". The
                            // table is read by list position.
                            if (app.shop_mode == 8 && kakin_item_para[str_flg, 3] > 1)
                            {
                                if (japan)
                                {
                                    drawString_sub(app, kakin_item_para[str_flg, 3] + "個セット", draw_x + 58 - 10, draw_y + KEY_DIR_SHARP + 5, ptn_no);
                                }
                                else
                                {
                                    drawString_sub(app, kakin_item_para[str_flg, 3] + "-Item Set", draw_x + 58 - 10, draw_y + KEY_DIR_SHARP + 5, ptn_no);
                                }
                            }
                        }
                    }

                    // In sell type 0, the price is moved up 11 pixels. Pattern 167 or 168 is drawn
                    // depending on whether shop_buy_num_list has a count for this row, and the
                    // weapon's option byte comes from have_item_list.
                    if (app.shop_mode == 1 && app.shop_sell_type == 0)
                    {
                        // A negative price, which also greyed the row earlier, is drawn as a dash
                        // instead of a number.
                        if (app.shop_price_list[str_flg] >= 0)
                        {
                            draw_kazu_img(app, app.shop_price_list[str_flg], 1, draw_x + 264 + 70 - 1 - 6, draw_y + KEY_DIR_ANA_ALL2 + 5 - 11, col, 0);
                        }
                        else
                        {
                            minus_draw(app, draw_x + 264 + 70 - 1 - 6, draw_y + KEY_DIR_ANA_ALL2 + 5 - 1 - 11, 2, col, 0);
                        }

                        draw_ptn_sub2(app, 135, draw_x + 264 + 14 + 70 + 1 - 6, draw_y + KEY_DIR_ANA_ALL2 + 5 - 1 - 11, 80, 80, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                        ptn_no = 167;
                        if (app.shop_buy_num_list[str_flg] != 0)
                        {
                            ptn_no = 168;
                        }
                        draw_ptn(app, ptn_no, draw_x + 329 + KEY_DIR_1, draw_y);

                        wep_option_draw(app, draw_x + KEY_DIR_21, draw_y + 68, ((sbyte)((app.scr_hensu[1699 + ((app.have_item_list[str_flg]))] >> 8) & 0xff)), 4);
                    }
                    else
                    {
                        if (app.shop_price_list[str_flg] >= 0)
                        {
                            draw_kazu_img(app, app.shop_price_list[str_flg], 1, draw_x + 337 - 2, draw_y + KEY_DIR_7, col, 0);
                        }
                        else
                        {
                            minus_draw(app, draw_x + 337 - 2, draw_y + KEY_DIR_7 - 1, 4, col, 0);
                        }

                        // Mode 8 prices use pattern 183 next to the number. The other modes use
                        // pattern 135.
                        if (app.shop_mode == 8)
                        {
                            draw_ptn_sub2(app, 183, draw_x + 337 + 14, draw_y + KEY_DIR_7 - 1, 80, 80, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                        }
                        else
                        {
                            draw_ptn_sub2(app, 135, draw_x + 337 + 14, draw_y + KEY_DIR_7 - 1, 80, 80, 0, 100, tmp_y, 0, 0, 0, 0, 0, 0);
                        }
                    }
                }
            }

            ++num;
            ++str_flg;
        }

        // Restores the state changed before the loop: it flushes the clipped requests, resets the
        // layer request to its default area and turns clipping back on.
        if (app.list_camera_cancel == 0)
        {
            req_flush(1);

            g2d_req_init(layer_zoom[cam_layer]);
            clip_enable_flg = true;
        }
    }

}
