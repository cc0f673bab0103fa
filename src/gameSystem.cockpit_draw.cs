/*
 * Draws one frame's overlay layers and reports which ones it drew. cock_wrt walks a fixed sequence
 * of layers, each gated by a bit of flg or by game state: battle status, full-screen tint and
 * fade, the paid menu, main menu, item/skill target picker, battle result, shop, bust-up
 * portraits, message window, script text and menu title. Later layers paint over earlier ones.
 * Some branches clear bits of the local flg so that later layers are skipped in the same pass.
 * Along the way it registers touch areas through sys_key_req, advances the tint fade counters in
 * scr_flg and ticks mini_map_wait. ctl_img_free resets the portraits and deletes the image numbers
 * the portrait layer can draw from.
 */
using UnityEngine;

public partial class gameSystem
{

    /// <summary>
    /// Returns a bit mask of the layers drawn in this pass, OR'd with whatever the draw calls left
    /// in app.clrDrw. The mask mostly uses the same bit values as flg. A bit can appear in the
    /// result without its layer being drawn; for example, the KEY_DIR_4 case reports 8 even though
    /// it suppresses the message window.
    /// </summary>
    private int cock_wrt(GameLib app, int flg)
    {
        // Collects one bit per handled layer. The collected bits are returned together with clrDrw
        // at the end.
        int wrtFlg = 0;
        // Cleared first so that any bits clrDrw holds when it is merged at the end were set by
        // calls made during this pass.
        app.clrDrw = 0;
        app.draw_name_flg = false;
        // Bit 1 draws nothing in this method; it is only echoed into the result.
        if ((flg & 1) != 0)
        {
            wrtFlg |= 1;
        }
        // Bit 2 is the battle status panel. It is drawn only in game phases KEY_DIR_22,
        // KEY_DIR_ALL and KEY_DIR_MAX, and only while no result screen, jump, battle end or battle
        // phase 7 is active.
        if ((flg & 2) != 0)
        {
            if (app.gamPha == KEY_DIR_22 || app.gamPha == KEY_DIR_ALL || app.gamPha == KEY_DIR_MAX)
            {
                if (!app.btl_result_flg && app.btl_jump != 1 && !app.btl_end_flg && app.btl_pha != 7)
                {
                    // In battle phase 6 the panel sits at its base position, y = 498 + screen_ofy.
                    if (app.btl_pha == 6)
                    {
                        ply_stat_one_draw_sub(app, 514, 498 + screen_ofy, 1);
                    }
                    else
                    {
                        // The panel also stays at its base position in two cases. The first is
                        // phase 2 with a command phase active. The second is phase KEY_DIR_11 when
                        // the first actor in btl_act_que_tbl lacks bit 65536 of btl_chr_flg3, or
                        // has equipment 194 or 195 according to chr_soubi_chk. In every other case
                        // it is lowered.
                        if ((app.btl_com_pha != 0 && app.btl_pha == 2) || (app.btl_pha == KEY_DIR_11 && ((app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) == 0 || chr_soubi_chk(app, app.btl_act_que_tbl[0], 194) != 0 || chr_soubi_chk(app, app.btl_act_que_tbl[0], 195) != 0)))
                        {
                            ply_stat_one_draw_sub(app, 514, 498 + screen_ofy, 1);
                        }
                        else
                        {
                            // The panel slides down 70 px per step of b_menu_act_time_now. For
                            // example, a value of 2 gives y = 498 + screen_ofy + 140.
                            ply_stat_one_draw_sub(app, 514, 498 + screen_ofy + app.b_menu_act_time_now * 70, 1);
                        }
                    }
                }
            }
            // Masking with -9 clears bit 8, so the message-window layer further down runs only if
            // scr_msg_win_put_flg forces it. Bit 8 is still reported as drawn.
            if ((flg & KEY_DIR_4) != 0)
            {
                flg &= -9;
                wrtFlg |= 8;
            }
            wrtFlg |= 2;
        }
        // This script-message bit first prepares the message code. While the effect mode is one of
        // the listed values and mov_next_flg is false, it suppresses the message window, the same
        // way the KEY_DIR_4 case does. The effect mode is the low 7 bits of efe_draw_flg.
        if ((flg & SYS_KEY_BUTTON_MOVE_END) != 0)
        {
            scr_msg_code_set(app);
            if ((app.efe_draw_flg & 127) == 2 || (app.efe_draw_flg & 127) == 3 || (app.efe_draw_flg & 127) == 1 || (app.efe_draw_flg & 127) == 14 || (app.efe_draw_flg & 127) == KEY_DIR_1 || (app.efe_draw_flg & 127) == KEY_DIR_4 || (app.efe_draw_flg & 127) == KEY_DIR_3)
            {
                if (!app.mov_next_flg)
                {
                    flg &= -9;
                }
            }
            wrtFlg |= SYS_KEY_BUTTON_MOVE_END;
        }
        // A nonzero scr_flg[KEY_DIR_MAX] turns on a full-screen tint, drawn only in game phases
        // KEY_DIR_1 and KEY_DIR_28. alpha_mode is set from the flag minus one for this fill only,
        // then reset to 0.
        if (app.scr_flg[KEY_DIR_MAX] != 0)
        {
            if (app.gamPha == KEY_DIR_1 || app.gamPha == KEY_DIR_28)
            {
                shared_data.alpha_mode = (sbyte)(0 + (app.scr_flg[KEY_DIR_MAX] - 1));
                // The tint color comes from script variable 262. Three of its byte fields are kept
                // in place and an alpha byte is added at shift KEY_DIR_12.
                int bcol = sint_get(app, app.scr_hensu, 262);
                // scr_flg[USER_KEY_BUTTON_MAX] is used as a percentage: 50 becomes 50 * 255 / 100
                // = 127 in the alpha byte, and 100 becomes 255.
                fillRectRGB(0, 0, 960, 640, (bcol >> 0 & 255) | ((bcol >> 8 & 255) << 8) | ((bcol >> KEY_DIR_4 & 255) << KEY_DIR_4) | ((app.scr_flg[USER_KEY_BUTTON_MAX] * 255 / 100 & 255) << KEY_DIR_12), 0, 1);
                // Fade step, one per call while data_FlgHalfDrawAlphaWait is positive.
                // data_FlgHalfDrawAlphaWork is fixed point with 4096 per percent point, and each
                // frame adds data_FlgHalfDrawAlphaAdd to it. On the last counted frame the
                // percentage snaps to data_FlgHalfDrawAlphaObj.
                if (app.data_FlgHalfDrawAlphaWait > 0)
                {
                    if (app.data_FlgHalfDrawAlphaWait == 1)
                    {
                        app.scr_flg[USER_KEY_BUTTON_MAX] = (sbyte)app.data_FlgHalfDrawAlphaObj;
                        // Fading to a target of 0 switches the tint off, so the tint block is
                        // skipped from the next pass on.
                        if (app.scr_flg[USER_KEY_BUTTON_MAX] == 0)
                        {
                            app.scr_flg[KEY_DIR_MAX] = 0;
                        }
                    }
                    else
                    {
                        app.data_FlgHalfDrawAlphaWork += app.data_FlgHalfDrawAlphaAdd;
                        // Truncates toward zero. For example, Work = 163840 gives 40 percent. An
                        // Add of 40960 moves the tint 10 points per frame.
                        app.scr_flg[USER_KEY_BUTTON_MAX] = (sbyte)(app.data_FlgHalfDrawAlphaWork / 4096.0f);
                    }
                    app.data_FlgHalfDrawAlphaWait--;
                }
                shared_data.alpha_mode = 0;
                i3d_flush(app);
            }
        }
        // scr_flg[59] requests a solid full-screen fill: 2 fills black and 4 fills white. The fill
        // happens only in phases KEY_DIR_1 or KEY_DIR_28, and only when mnuFlg is 0.
        if (app.scr_flg[59] == 2 || app.scr_flg[59] == 4)
        {
            if (app.gamPha == KEY_DIR_1 || app.gamPha == KEY_DIR_28)
            {
                if (app.mnuFlg == 0)
                {
                    if (app.scr_flg[59] == 2)
                    {
                        __setColor(app, 0x000000);
                    }
                    else
                    {
                        __setColor(app, 0xffffff);
                    }
                    _fillRect(0, 0, 960, 640);
                }
            }
        }
        // -1065 is the complement of 1064, that is 0x400, 0x20 and 8. Those bits are removed from
        // flg before it goes to kakin_menu_draw, and they stay removed for the rest of the pass.
        // This suppresses the KEY_DIR_20 menu only if KEY_DIR_20 is one of those bits, and the
        // message window unless scr_msg_win_put_flg forces it.
        if ((flg & 0x4000000) != 0)
        {
            flg &= -1065;
            kakin_menu_draw(app, flg);
            wrtFlg |= 0x4000000;
        }
        // Main menu, skipped while kakin_shop_flg is set. When KEY_DIR_4 is also set, the
        // KEY_DIR_20 bit is not reported here; the menu_exec block below reports KEY_DIR_4
        // instead.
        if ((flg & KEY_DIR_20) != 0 && app.kakin_shop_flg == 0)
        {
            menu_main_draw(app, 0, flg);
            if ((flg & KEY_DIR_4) == 0)
            {
                wrtFlg |= KEY_DIR_20;
            }
        }
        if ((flg & KEY_DIR_4) != 0)
        {
            menu_exec(app, 1);
            wrtFlg |= KEY_DIR_4;
        }
        // Target picker for using something on a party member. 0x2000 shows a skill and 0x80 shows
        // a specific item. Without 0x2000 the item comes from the cursor in have_item_list, unless
        // 0x80 selects use_item_num.
        if ((flg & 0x2080) != 0)
        {
            window_draw3(app, 0, 116, 960, 72, 8);
            // One row per party member, starting at y 198 with a 110 px pitch. For example, member
            // 2 is at y = 198 + 220 = 418.
            for (int pl = 0; pl < app.player_max; pl++)
            {
                int ptn = 0x1000;
                int grdFlg = 0;
                // A row is highlighted (pattern bit 0x4000 and grdFlg 1) when it is the selected
                // member, or when item_use_mode is 6 or 2, which target every row. This happens
                // only while sys_save[KEY_DIR_19] is set.
                if (app.selUse == pl || app.item_use_mode == 6 || app.item_use_mode == 2)
                {
                    if (app.sys_save[KEY_DIR_19] != 0)
                    {
                        grdFlg = 1;
                        ptn |= 0x4000;
                    }
                }
                // Any open dialog, or a pending use_item_wait_cnt notice, resets the row pattern
                // to the plain 0x1000 frame.
                if (app.dialogFlg == 0)
                {
                    if (app.use_item_wait_cnt != 0)
                    {
                        ptn = 0x1000;
                    }
                }
                else
                {
                    ptn = 0x1000;
                }
                window_draw3(app, 14, 198 + pl * 110, 923, 104, ptn);
                // Modes 6 and 2 pass 1 to ply_stat_one_draw whatever the sys_save setting is.
                // Other modes pass the computed grdFlg.
                if (app.item_use_mode == 6 || app.item_use_mode == 2)
                {
                    ply_stat_one_draw(app, 14, 198 + pl * 110, pl, 6, 1);
                }
                else
                {
                    ply_stat_one_draw(app, 14, 198 + pl * 110, pl, 6, grdFlg);
                }
                window_draw3(app, 14, 198 + pl * 110, 923, 104, SYS_KEY_BUTTON_MOVE_END);
                // Rows become tappable as keys KEY_DIR_0 + member index only when no dialog or use
                // notice is up.
                if (app.dialogFlg == 0 && app.use_item_wait_cnt == 0)
                {
                    sys_key_req(KEY_DIR_0 + pl, 14, 198 + pl * 110, 923, 104, 1, 2);
                }
            }
            __setColor(app, 0xffffff);
            string name;
            if ((flg & 0x2000) != 0)
            {
                int b;
                // Remembers the current font size. Both the English shrink loop and the skill
                // branch restore it after drawing.
                int i = getFontSize();
                int m = 0;
                int n = 0;
                if (japan)
                {
                    name = skill_name_tbl[app.have_item_list[app.itemIdx]];
                }
                else
                {
                    // Descriptions are stored as two lines per id, at index id * 2 + line. For
                    // example, id 5 uses entries 10 and 11. Only the second English line is
                    // measured.
                    string work = e_skill_setumei_tbl[(app.have_item_list[app.itemIdx] << 1) + 1];
                    int len2 = get_str_width(work);
                    // Once that line is 700 px or wider, it is left-aligned at x KEY_DIR_6 using
                    // font size m instead of being centered. The font shrinks one size at a time
                    // until the width drops below 812. n moves the line down by half the size
                    // reduction. For example, i = 20 shrunk to 17 gives n = 1. Between 700 and 811
                    // px no shrinking happens, m equals i, and n is 0.
                    if (len2 >= 700)
                    {
                        m = i;
                        while (len2 >= 812)
                        {
                            m--;
                            setFont(0, m);
                            len2 = get_str_width(work);
                        }
                        n = (i - m) / 2;
                        setFont(0, i);
                    }
                    name = e_skill_name_tbl[app.have_item_list[app.itemIdx]];
                }
                for (b = 0; b < 2; b++)
                {
                    if (japan)
                    {
                        drawStringCenter(skill_setumei_tbl[(app.have_item_list[app.itemIdx] << 1) + b], 480, 123 + b * KEY_DIR_18);
                    }
                    else
                    {
                        if (b == 1 && m > 0)
                        {
                            setFont(0, m);
                            _drawString(e_skill_setumei_tbl[(app.have_item_list[app.itemIdx] << 1) + b], KEY_DIR_6, 123 + b * KEY_DIR_18 + n);
                        }
                        else
                        {
                            drawStringCenter(e_skill_setumei_tbl[(app.have_item_list[app.itemIdx] << 1) + b], 480, 123 + b * KEY_DIR_18);
                        }
                    }
                }
                setFont(0, i);
                // Skills with a nonzero first skill_data_tbl field show a cost icon and the amount
                // computed by ace_shouhi_sp_get for app.show_chr.
                if (skill_data_tbl[app.have_item_list[app.itemIdx]][0] != 0)
                {
                    draw_ptn(app, 191, 830, 156);
                    int kosu = ace_shouhi_sp_get(app, app.show_chr, skill_data_tbl[app.have_item_list[app.itemIdx]][0], app.have_item_list[app.itemIdx]);
                    draw_kazu(app, kosu, 1, 922, 159);
                }
            }
            else
            {
                int c;
                if ((flg & 0x80) == 0)
                {
                    c = app.have_item_list[app.itemIdx];
                }
                else
                {
                    c = app.use_item_num;
                }
                name = japan ? item_nam_tbl[c] : e_item_nam_tbl[c];
                // Only ids below 312 show a held count. Ids below 272 read scr_flg[660 + id], and
                // ids 272 to 311 read scr_flg[600 + id - 272]. For example, id 280 reads
                // scr_flg[608].
                if (c < 312)
                {
                    if (c < 272)
                    {
                        draw_kazu(app, app.scr_flg[660 + c], 1, 826, KEY_DIR_9);
                    }
                    else
                    {
                        draw_kazu(app, app.scr_flg[600 + (c - 272)], 1, 826, KEY_DIR_9);
                    }
                }
                for (int b = 0; b < 2; b++)
                {
                    if (japan)
                    {
                        drawStringCenter(item_setumei_tbl[(c << 1) + b], 480, 123 + b * KEY_DIR_18);
                    }
                    else
                    {
                        drawStringCenter(e_item_setumei_tbl[(c << 1) + b], 480, 123 + b * KEY_DIR_18);
                    }
                }
            }
            // Both branches end with name set, so the item or skill name is drawn at x 580 beside
            // the prompt.
            _drawString(name, 580, KEY_DIR_6);
            if (japan)
            {
                _drawString("誰に使用しますか？", 332, KEY_DIR_6);
            }
            else
            {
                _drawString("Use on who?", 332, KEY_DIR_6);
            }
            // While use_item_wait_cnt is nonzero, a red notice box covers the picker.
            // item_use_mode 1 and 2 report that the item ran out, and every other mode reports too
            // little SP. A full-screen key KEY_DIR_1 is registered so that any tap can dismiss it.
            if (app.use_item_wait_cnt != 0)
            {
                window_draw3(app, 80, 160, 800, 240, 8);
                setFont(0, KEY_DIR_24);
                __setColor(app, 0xff0000);
                if (app.item_use_mode == 1 || app.item_use_mode == 2)
                {
                    if (japan)
                    {
                        name = string.Format("{0}を使い切りました｡", item_nam_tbl[app.use_item_num]);
                    }
                    else
                    {
                        name = string.Format("{0} used up.", e_item_nam_tbl[app.use_item_num]);
                    }
                    drawStringCenter(name, 480, 260);
                }
                else
                {
                    if (japan)
                    {
                        drawStringCenter("ＳＰが足りなくなりました｡", 480, 260);
                    }
                    else
                    {
                        drawStringCenter("SP insufficient.", 480, 260);
                    }
                }
                // The prompt arrow bobs by sysTim / 4 % 5 px, stepping every 4 frames through
                // offsets 0 to 4. For example, sysTim 13 gives 3.
                draw_ptn(app, 279, 790, 328 + app.sysTim / 4 % 5);
                sys_key_req(KEY_DIR_1, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2);
                setFont(0, KEY_DIR_14);
            }
            wrtFlg |= 0x2080;
        }
        // Battle result screen. Masking with -16385 clears bit 0x4000 of flg, so any later test of
        // that bit in this pass sees it off.
        if ((flg & 0x800) != 0)
        {
            btl_draw_result(app);
            flg &= -16385;
            wrtFlg |= 0x800;
        }
        if ((flg & 4) != 0)
        {
            btl_skill_item_menu(app);
            wrtFlg |= 4;
        }
        // Shop screen. shop_mode indexes the six labels: 0 buy, 1 sell, 2 upgrade, 3 create, 4
        // exchange, 5 blank. Mode 8 is the paid shop; its texts are written out separately because
        // it has no entry in these arrays.
        if ((flg & 0x1000) != 0)
        {
            string[] comName_jp =
            {
                "購入",
                "売却",
                "強化",
                "生成",
                "交換",
                ""
            };
            // In sell mode, shop_sell_type picks a prefix: 0 for weapons and 1 for held items. The
            // prefix is prepended to the "Sell" label in the title.
            string[][] comExe_jp =
            {
                new string[] {
                    "武器の",
                    "所持品の",
                }
            };
            string[] comExeAll_jp =
            {
                "全選択",
                "売却"
            };
            string[] comName_en =
            {
                "Buy",
                "Sell",
                "Upgrade",
                "Create",
                "Exchange",
                ""
            };
            string[][] comExe_en =
            {
                new string[] {
                    "Weapon: ",
                    "Item: ",
                }
            };
            string[] comExeAll_en =
            {
                "Select all",
                "Sell"
            };

            // Patterns for the two bulk-sell buttons, "Select all" and "Sell". Both buttons take
            // their width and height from pattern 414.
            int[] comPata =
            {
                414,
                417
            };
            // Six visible list cells, arranged as 3 rows by 2 columns. The drag area, list and
            // scroll bar all assume this count.
            int itemMx = 6;
            string str = "";
            // Becomes nonzero when the quantity can no longer be raised. It then holds the step
            // size and switches the popup to a single-step confirmation.
            int askFlg = 0;

            fillRectGradationRGB(-screen_ofx, -screen_ofy, screen_width, screen_height, 0x36007F, 0x000000, 80, 80, 0);
            draw_ptn(app, 323, -screen_ofx - 235, -screen_ofy);
            draw_ptn(app, 418, 0, KEY_DIR_SHARP);
            draw_ptn(app, 419, 0, 340);
            __setColor(app, 0xffffff);
            setHutiColor(app, 0);
            // Currency header. Buying, and selling held items, show gold. Weapon bulk sell also
            // shows the running total of the sale. Mode 8 shows the balance from kakin_hensu with
            // icon 183 instead of the gold icon 135.
            if (app.shop_mode == 0 || (app.shop_mode == 1 && app.shop_sell_type != 0))
            {
                draw_ptn(app, 429, 578 + 110 + screen_ofx, 0 - screen_ofy);
                if (japan)
                {
                    drawString_sub(app, "所持金", 766 + screen_ofx, 11 - screen_ofy, 5);
                }
                else
                {
                    drawString_sub(app, "Gold: ", 766 + screen_ofx, 11 - screen_ofy, 5);
                }
                // Gold is script variable 308. The quantity check below compares against the same
                // variable through sint_cmp.
                draw_kazu(app, sint_get(app, app.scr_hensu, 308), 1, 770 + 133 + 4 + screen_ofx, 14 - screen_ofy);

                draw_ptn_sub(app, 135, 843 + 80 + screen_ofx, KEY_DIR_1 - screen_ofy, 80, 80, 0);
            }
            else
            {
                if (app.shop_mode == 1 && app.shop_sell_type == 0)
                {
                    draw_ptn(app, 432, 656 + screen_ofx, 0 - screen_ofy);
                    if (japan)
                    {
                        drawString_sub(app, "所持金", 735 + screen_ofx, 9 - screen_ofy, 5);
                    }
                    else
                    {
                        drawString_sub(app, "Gold: ", 735 + screen_ofx, 9 - screen_ofy, 5);
                    }
                    __setColor(app, 0xffffff);
                    if (japan)
                    {
                        drawString_sub(app, "合計金額", 735 + screen_ofx, KEY_DIR_23 - screen_ofy, 5);
                    }
                    else
                    {
                        drawString_sub(app, "Total: ", 735 + screen_ofx, KEY_DIR_23 - screen_ofy, 5);
                    }
                    draw_kazu(app, sint_get(app, app.scr_hensu, 308), 1, 896 + screen_ofx, 0 + 14 - screen_ofy);
                    draw_kazu(app, app.shop_all_price, 1, 896 + screen_ofx, KEY_DIR_28 - screen_ofy);

                    draw_ptn_sub(app, 135, 912 + screen_ofx, KEY_DIR_1 - screen_ofy, 80, 80, 0);
                    draw_ptn_sub(app, 135, 912 + screen_ofx, KEY_DIR_27 - screen_ofy, 80, 80, 0);
                }
                else
                {
                    if (app.shop_mode == 8)
                    {
                        draw_ptn(app, 430, 769, 0 - screen_ofy);

                        draw_kazu(app, sint_get(app, app.kakin_hensu, 0), 1, 876, 0 - screen_ofy + KEY_DIR_0);

                        draw_ptn_sub(app, 183, 892, 0 - screen_ofy + KEY_DIR_0 - 1, 80, 80, 0);
                    }
                }
            }
            __setColor(app, 0xffffff);
            setHutiColor(app, 0);
            if (app.shop_mode == 8)
            {
                setFont(0, KEY_DIR_18);
                if (japan)
                {
                    drawString_sub(app, "購入", -screen_ofx + 172, 9 - screen_ofy, 5);
                }
                else
                {
                    drawString_sub(app, "Buy", -screen_ofx + 172, 9 - screen_ofy, 5);
                }
                setFont(0, KEY_DIR_14);
            }
            else
            {
                setFont(0, KEY_DIR_18);
                if (app.shop_mode == 1)
                {
                    if (japan)
                    {
                        drawString_sub(app, comExe_jp[0][app.shop_sell_type] + comName_jp[app.shop_mode], -screen_ofx + 172, 9 - screen_ofy, 5);
                    }
                    else
                    {
                        drawString_sub(app, comExe_en[0][app.shop_sell_type] + comName_en[app.shop_mode], -screen_ofx + 172, 9 - screen_ofy, 5);
                    }
                }
                else
                {
                    if (japan)
                    {
                        drawString_sub(app, comName_jp[app.shop_mode], -screen_ofx + 172, 9 - screen_ofy, 5);
                    }
                    else
                    {
                        drawString_sub(app, comName_en[app.shop_mode], -screen_ofx + 172, 9 - screen_ofy, 5);
                    }
                }
                setFont(0, KEY_DIR_14);
                // Weapon bulk sell adds two stacked buttons, KEY_ALL_WORK_IDX px apart. A button
                // is tinted with icade_col_par_get when selOdr is nonzero, c matches selGrp and
                // sys_save[KEY_DIR_19] is set. Their keys, KEY_DIR_10 + c, are live only when no
                // quantity popup or dialog is open.
                if (app.shop_mode == 1 && app.shop_sell_type == 0)
                {
                    for (int c = 0; c < 2; c++)
                    {
                        int ptn = 100;
                        if (c == 0)
                        {
                            __setColor(app, 0xffffff);
                        }
                        else
                        {
                            __setColor(app, 0xffffff);
                        }
                        setHutiColor(app, 0);
                        if (app.selOdr != 0 && c == app.selGrp && app.sys_save[KEY_DIR_19] != 0)
                        {
                            ptn = icade_col_par_get();
                        }
                        draw_ptn_sub2(app, comPata[c], 865, 251 + c * KEY_ALL_WORK_IDX, 100, 100, 0, 100, ptn, 0, 0, 0, 0, 0, 0);
                        if (japan)
                        {
                            drawString_sub(app, comExeAll_jp[c], 865 + get_ptn_width(app, 414) / 2, 277 + c * KEY_ALL_WORK_IDX, 5);
                        }
                        else
                        {
                            drawString_bunkatu(app, comExeAll_en[c], 865 + get_ptn_width(app, 414) / 2, 277 + c * KEY_ALL_WORK_IDX, 5);
                        }
                        if (app.shop_sel_flg == 0 && app.dialogFlg == 0)
                        {
                            sys_key_req(KEY_DIR_10 + c, 865, 251 + c * KEY_ALL_WORK_IDX, get_ptn_width(app, 414), get_ptn_height(app, 414), 1, 2);
                        }
                    }
                }
            }
            // The drag area is set up only for a non-empty list. Its height is 106 * 3 + 100 = 418
            // px for the three visible rows.
            if (app.mnuMax > 0)
            {
                drag_area_set(0, 94, 142, 784, 106 * (itemMx / 2) + 100, 0, KEY_DIR_ANA_ALL, itemMx, 2, 376, 100, 392, 106);
            }
            item_list_draw(app, 94, 192, 376, 100, 392, 106, app.shop_item_list, app.menu_one_page_data, ref app.menu_idx_start, itemMx, app.mnuMax, 2, app.menu_csr, -1, 7, -1);
            // Scroll bar range: content height is (mnuMax - 4, clamped at 0, plus 1) / 2 rows of
            // 106 px, and the position is menu_idx_start / 2 rows. For example, 11 entries give 7,
            // then 4 rows, so 424 px. With 4 or fewer entries the range is 0.
            int bar = app.mnuMax - (itemMx - 2);
            if (bar < 0)
            {
                bar = 0;
            }
            draw_item_bar_analog(app, KEY_DIR_18, 206, 286, (bar + 1) / 2 * 106, 106, app.menu_idx_start / 2 * 106);
            window_draw3(app, 0, 116, 960, 72, 8);
            if (app.mnuMax > 0)
            {
                // In the paid shop, the have_item_list entry at the cursor acts as the purchase
                // cap; the quantity check below also uses it. Holding at least that many shows a
                // red warning in place of the description.
                if (app.shop_mode == 8 && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) >= app.have_item_list[app.menu_csr])
                {
                    __setColor(app, 0xff0000);
                    // Ids 312 and above show neither the warning text nor a description.
                    if (app.shop_item_list[app.menu_csr] < 312)
                    {
                        if (japan)
                        {
                            drawStringCenter("所持限界数を超えるため購入する事が出来ません。", 480, 123);
                        }
                        else
                        {
                            drawStringCenter("Current inventory has exceeded limits for a transaction.", 480, 123);
                        }
                        // The hint about selling or using items first is shown only for ids whose
                        // item_price_tbl entry is not negative.
                        if (item_price_tbl[app.shop_item_list[app.menu_csr]] >= 0)
                        {
                            if (japan)
                            {
                                drawStringCenter("再度購入するには一定個数を売却または消費する必要があります。", 480, 123 + 30);
                            }
                            else
                            {
                                drawStringCenter("To make this purchase existing inventory must be sold or used.", 480, 123 + 30);
                            }
                        }
                    }
                }
                else
                {
                    __setColor(app, 0xffffff);
                    if (app.shop_item_list[app.menu_csr] < 312)
                    {
                        if (japan)
                        {
                            drawStringCenter(item_setumei_tbl[(app.shop_item_list[app.menu_csr] << 1) + 0], 480, 123 + 0 * KEY_DIR_18);
                            drawStringCenter(item_setumei_tbl[(app.shop_item_list[app.menu_csr] << 1) + 1], 480, 123 + 1 * KEY_DIR_18);
                        }
                        else
                        {
                            drawStringCenter(e_item_setumei_tbl[(app.shop_item_list[app.menu_csr] << 1) + 0], 480, 123 + 0 * KEY_DIR_18);
                            drawStringCenter(e_item_setumei_tbl[(app.shop_item_list[app.menu_csr] << 1) + 1], 480, 123 + 1 * KEY_DIR_18);
                        }
                    }
                }
            }
            // shop_sel_flg drives a popup. Values 1 to 10 show the quantity or confirm popup.
            // Values 11 and up show a finished message: 11 for a purchase, KEY_DIR_0 for a sale.
            if (app.shop_sel_flg != 0)
            {
                int cAdd;
                if (app.shop_sel_flg < 11)
                {
                    window_draw3(app, 80, 140, 800, 284, 8);
                    // Weapon bulk sell asks a yes/no question with two icon buttons, icons 284 and
                    // 283 at x 264 and 600. Their keys are KEY_DIR_0 + index, and selMnu picks
                    // which one is tinted.
                    if (app.shop_mode == 1 && app.shop_sell_type == 0)
                    {
                        __setColor(app, 0xffffff);
                        if (japan)
                        {
                            drawStringCenter("以上を売却しますか？", 480, 156);
                        }
                        else
                        {
                            drawStringCenter("Sell the above?", 480, 156);
                        }
                        int hspPtn;
                        for (int fStFlg = 0; fStFlg < 2; fStFlg++)
                        {
                            hspPtn = 100;
                            if (fStFlg == app.selMnu && app.sys_save[KEY_DIR_19] != 0)
                            {
                                hspPtn = icade_col_par_get();
                            }
                            draw_menu_icon_button(app, 284 - fStFlg, 264 + fStFlg * 336, 238, 100, KEY_DIR_0 + fStFlg, 100, hspPtn, 0, 0, 0, 0);
                        }
                    }
                    else
                    {
                        // Quantity popup: shows the running total with the shop's currency icon
                        // and the current holding. Items with bit 1 set in item_dat_tbl count
                        // every held weapon through get_have_wep_num rather than the one item id.
                        __setColor(app, 0xffffff);
                        setHutiColor(app, 0);
                        draw_ptn(app, 429, 344, 370);
                        if (japan)
                        {
                            drawString_sub(app, "合計", 385, 381, 4);
                        }
                        else
                        {
                            drawString_sub(app, "Total: ", 385, 381, 4);
                        }
                        if (app.shop_mode == 8)
                        {
                            draw_ptn_sub(app, 183, 580, 381, 80, 80, 0);
                        }
                        else
                        {
                            draw_ptn_sub(app, 135, 580, 381, 80, 80, 0);
                        }
                        draw_kazu(app, app.shop_all_price, 1, 564, 382);
                        if ((item_dat_tbl[app.shop_item_list[app.menu_csr]][0] & 1) != 0)
                        {
                            if (japan)
                            {
                                _drawString("武器所持数", 680, 158);
                            }
                            else
                            {
                                _drawString("Quantity: ", 680, 158);
                            }
                            draw_kazu(app, get_have_wep_num(app), 1, 835, 162);
                        }
                        else
                        {
                            if (japan)
                            {
                                _drawString("現在所持数", 680, 158);
                            }
                            else
                            {
                                _drawString("Quantity: ", 680, 158);
                            }
                            draw_kazu(app, get_have_item_num(app, app.shop_item_list[app.menu_csr], 1), 1, 835, 162);
                        }
                        __setColor(app, 0xffffff);
                        if (app.shop_sel_flg < 11)
                        {
                            // cAdd is how much one press of the up key adds: 1 normally, or the
                            // kakin_item_para[csr, 3] pack size in the paid shop. treaNum is the
                            // paid-shop cap, cAdd + have_item_list[csr] - 1. For example, a pack
                            // of 5 with a cap entry of 10 allows 14.
                            cAdd = 1;
                            int treaNum = 99;
                            if (app.shop_mode == 8)
                            {
                                cAdd = kakin_item_para[app.menu_csr, 3];
                                treaNum = cAdd + app.have_item_list[app.menu_csr] - 1;
                            }
                            int okFlg = 0;
                            // okFlg says whether one more step fits. In buy mode the funds must
                            // cover total + price * cAdd, and items must stay at or under 99
                            // (weapons at or under 100). For example, price 50 with a total of 200
                            // and 240 gold fails, since 250 > 240.
                            if (app.shop_mode == 0)
                            {
                                if ((sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[app.menu_csr] * cAdd) >= 0) && (((item_dat_tbl[app.shop_item_list[app.menu_csr]][0] & 1) == 0 && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) + (app.shop_buy_num_list[app.menu_csr] + cAdd) <= 99) || (((item_dat_tbl[app.shop_item_list[app.menu_csr]][0] & 1) != 0 && get_have_wep_num(app) + (app.shop_buy_num_list[app.menu_csr] + cAdd) <= 100))))
                                {
                                    okFlg = 1;
                                }
                            }
                            else
                            {
                                // Selling requires enough held copies to cover the chosen count
                                // plus one more step.
                                if (app.shop_mode == 1)
                                {
                                    if (get_have_item_num(app, app.shop_item_list[app.menu_csr], 1) - (app.shop_buy_num_list[app.menu_csr] + cAdd) >= 0)
                                    {
                                        okFlg = 1;
                                    }
                                }
                                else
                                {
                                    // Exchange mode pays from scr_hensu[255] and keeps the 99
                                    // holding limit.
                                    if (app.shop_mode == 4)
                                    {
                                        if ((app.scr_hensu[255] >= app.shop_all_price + app.shop_price_list[app.menu_csr] * cAdd) && (get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) + (app.shop_buy_num_list[app.menu_csr] + cAdd) <= 99))
                                        {
                                            okFlg = 1;
                                        }
                                    }
                                    else if (app.shop_mode == 8)
                                    {
                                        // The paid shop compares its balance with the total plus
                                        // one unit price, not multiplied by cAdd, and compares the
                                        // holding with treaNum.
                                        if ((sint_get(app, app.kakin_hensu, 0) >= app.shop_all_price + app.shop_price_list[app.menu_csr]) && (get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) + (app.shop_buy_num_list[app.menu_csr] + cAdd) <= treaNum))
                                        {
                                            okFlg = 1;
                                        }
                                    }
                                }
                            }
                            // Only when a step fits is the up key, 14, registered at (491, 200).
                            // Otherwise askFlg stores the step size.
                            if (okFlg != 0)
                            {
                                sys_key_req(14, 491, 200, KEY_ALL_WORK_IDX, 70, 1, 2);
                            }
                            else
                            {
                                askFlg = cAdd;
                            }
                            // Once the chosen count exceeds one step, the down key KEY_DIR_3
                            // becomes available and askFlg returns to 0. The single-step
                            // confirmation therefore appears only when the count can neither rise
                            // nor fall.
                            if (app.shop_buy_num_list[app.menu_csr] > cAdd)
                            {
                                sys_key_req(KEY_DIR_3, 491, 298, KEY_ALL_WORK_IDX, 70, 1, 2);
                                askFlg = 0;
                            }
                            if (askFlg == 0)
                            {
                                // The up and down arrows bob 5 px in opposite directions,
                                // switching every 4 frames as (sysTim / 4) & 1 flips.
                                draw_ptn(app, 276, 541, 200 + 20 - (((app.sysTim / 4) & 1) * 5));
                                draw_ptn(app, 277, 541, 298 + (((app.sysTim / 4) & 1) * 5));
                            }
                            __setColor(app, 0xffffff);
                            if (askFlg == 0)
                            {
                                if (app.shop_mode == 8)
                                {
                                    if (japan)
                                    {
                                        str = "いくつ購入しますか？";
                                    }
                                    else
                                    {
                                        str = "How many will you buy?";
                                    }
                                }
                                else
                                {
                                    if (japan)
                                    {
                                        str = string.Format("いくつ{0}しますか？", comName_jp[app.shop_mode]);
                                    }
                                    else
                                    {
                                        str = string.Format("How many will you {0}?", comName_en[app.shop_mode]);
                                    }
                                }
                            }
                            else
                            {
                                // Confirmation text: "1" when the step is 1. The paid shop states
                                // the pack size, formatted with get_str_large_num, when cAdd is
                                // greater than 1.
                                if (cAdd == 1)
                                {
                                    if (app.shop_mode == 8)
                                    {
                                        if (japan)
                                        {
                                            str = "１つ購入しますか？";
                                        }
                                        else
                                        {
                                            str = "Will you buy 1?";
                                        }
                                    }
                                    else
                                    {
                                        if (japan)
                                        {
                                            str = string.Format("１つ{0}しますか？", comName_jp[app.shop_mode]);
                                        }
                                        else
                                        {
                                            str = string.Format("Will you {0} 1?", comName_en[app.shop_mode]);
                                        }
                                    }
                                }
                                else
                                {
                                    if (app.shop_mode == 8)
                                    {
                                        if (japan)
                                        {
                                            str = string.Format("{0}個購入しますか？", get_str_large_num(app, cAdd));
                                        }
                                        else
                                        {
                                            str = string.Format("Will you buy {0}?", get_str_large_num(app, cAdd));
                                        }
                                    }
                                    else
                                    {
                                        if (japan)
                                        {
                                            str = string.Format("１つ{0}しますか？", comName_jp[app.shop_mode]);
                                        }
                                        else
                                        {
                                            str = string.Format("Will you {0} 1?", comName_en[app.shop_mode]);
                                        }
                                    }
                                }
                            }
                            drawStringCenter(str, 480, 156);
                            draw_kazu_img(app, app.shop_buy_num_list[app.menu_csr], 1, 486, 262, 0, 4);
                            setFont(0, KEY_DIR_24);
                            // Two buttons: cancel on the left at x 99, and the shop action on the
                            // right at x 619. Their keys are KEY_DIR_0 + c, and bit 0x4000
                            // highlights the one matching selMnu while sys_save[KEY_DIR_19] is
                            // set.
                            for (int c = 0; c < 2; c++)
                            {
                                int ptn = KEY_DIR_4;
                                if (c != 0)
                                {
                                    ptn = 0x80;
                                }
                                if (c == app.selMnu && app.sys_save[KEY_DIR_19] != 0)
                                {
                                    ptn |= 0x4000;
                                }
                                window_draw3(app, 99 + c * 520, 244, 242, 78, ptn);
                                sys_key_req(KEY_DIR_0 + c, 99 + c * 520, 244, 242, 78, 1, 2);
                                if (c == 0)
                                {
                                    if (japan)
                                    {
                                        str = "キャンセル";
                                    }
                                    else
                                    {
                                        str = "Cancel";
                                    }
                                }
                                else
                                {
                                    if (app.shop_mode == 8)
                                    {
                                        if (japan)
                                        {
                                            str = "購\u3000入";
                                        }
                                        else
                                        {
                                            str = "Buy";
                                        }
                                    }
                                    else
                                    {
                                        if (japan)
                                        {
                                            str = comName_jp[app.shop_mode];
                                        }
                                        else
                                        {
                                            str = comName_en[app.shop_mode];
                                        }
                                    }
                                }
                                drawStringCenter(str, 220 + c * 520, 266);
                            }
                            setFont(0, KEY_DIR_14);
                        }
                    }
                }
                else
                {
                    // The finished message is dismissed by a full-screen KEY_DIR_0 key. The arrow
                    // uses the same 0 to 4 px bob as elsewhere.
                    window_draw3(app, 80, 140, 800, 284, 8);
                    __setColor(app, 0xffffff);
                    if (app.shop_sel_flg == 11)
                    {
                        if (japan)
                        {
                            drawStringCenter("購入しました。", 480, 262);
                        }
                        else
                        {
                            drawStringCenter("Made the purchase!", 480, 262);
                        }
                    }
                    else
                    {
                        if (app.shop_sel_flg == KEY_DIR_0)
                        {
                            if (japan)
                            {
                                drawStringCenter("売却しました。", 480, 262);
                            }
                            else
                            {
                                drawStringCenter("Made the sale!", 480, 262);
                            }
                        }
                    }
                    draw_ptn(app, 279, 790, 348 + app.sysTim / 4 % 5);
                    sys_key_req(KEY_DIR_0, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2);
                }
            }
            ply_stat_one_draw_sub(app, 7, 513, 7);
            // For list entries below id 272 with any of bits 1, 2, 4 or 256 in item_dat_tbl, each
            // party member gets a comparison panel 237 px apart. The character id comes from
            // scr_hensu[269 + member].
            if (app.mnuMax > 0 && app.shop_item_list[app.menu_csr] < 272 && (item_dat_tbl[app.shop_item_list[app.menu_csr]][0] & (1 | 2 | 4 | 256)) != 0)
            {
                for (int pNum = 0; pNum < app.player_max; pNum++)
                {
                    int pCol = 0;
                    // pCol by id range: 245 and up gives 3, 202 to 244 gives 2, 150 to 201 gives
                    // 1, and below 150 gives 0. In weapon bulk sell, ids below 150 instead pass
                    // 100 plus the have_item_list entry at the cursor.
                    if (app.shop_item_list[app.menu_csr] >= 202)
                    {
                        pCol = 2;
                        if (app.shop_item_list[app.menu_csr] >= 245)
                        {
                            pCol = 3;
                        }
                    }
                    else
                    {
                        if (app.shop_item_list[app.menu_csr] >= 150)
                        {
                            pCol = 1;
                        }
                        else
                        {
                            if ((app.shop_mode == 1 && app.shop_sell_type == 0))
                            {
                                pCol = 100 + app.have_item_list[app.menu_csr];
                            }
                        }
                    }
                    soubi_para_draw(app, app.scr_hensu[269 + pNum], app.shop_item_list[app.menu_csr], 7 + pNum * 237, 513, pCol);
                }
            }
            wrtFlg |= 0x1000;
        }
        // Bust-up portraits are drawn in slot order 2, 1, 0, so slot 0 ends up on top. A bupNum of
        // 0 marks an empty slot.
        if ((flg & SYS_KEY_BUTTON_OFF) != 0)
        {
            for (int a = 2; a >= 0; a--)
            {
                if (app.bupNum[a] != 0)
                {
                    int px = app.bupPosX[a];
                    int py = app.bupPosY[a];
                    // A bupImg at or above KEY_DIR_1 draws loaded image number 4 at the stored
                    // position, without the screen_ofx shift that the pattern path adds.
                    if (app.bupImg[a] >= KEY_DIR_1)
                    {
                        _drawImageNum(app, 4, px, py);
                    }
                    else
                    {
                        px += screen_ofx;
                        draw_ptn(app, app.bupNum[a], px, py);
                        int face = -1;
                        int mouth = -1;
                        // Face and mouth overlays are offsets from the base pattern: entries
                        // face_type - 1 and 10 + mouth_type - 1 of face_ptn_ofs_tbl. A type of 0
                        // leaves the overlay at -1 and it is skipped. face_pos_tbl[bupChr] gives
                        // x, y for the face and then x, y for the mouth.
                        if (app.face_type > 0)
                        {
                            face = app.bupNum[a] + face_ptn_ofs_tbl[0 + (app.face_type - 1)];
                        }
                        if (face >= 0)
                        {
                            draw_ptn(app, face, px + face_pos_tbl[app.bupChr[a]][0], py + face_pos_tbl[app.bupChr[a]][1]);
                        }
                        if (app.mouth_type > 0)
                        {
                            mouth = app.bupNum[a] + face_ptn_ofs_tbl[10 + (app.mouth_type - 1)];
                        }
                        if (mouth >= 0)
                        {
                            draw_ptn(app, mouth, px + face_pos_tbl[app.bupChr[a]][2], py + face_pos_tbl[app.bupChr[a]][3]);
                        }
                    }
                }
            }
        }
        // scr_msg_win_put_flg forces the message window even when bit 8 was cleared above.
        // scr_tbox_msg_flg uses a centered box; otherwise the window goes at the bottom, at y 456
        // + screen_ofy.
        if ((flg & 8) != 0 || app.scr_msg_win_put_flg != 0)
        {
            if (app.scr_tbox_msg_flg != 0)
            {
                window_draw3(app, 80, 160, 800, 240, 8);
            }
            else
            {
                msg_window_draw(app, 0 - screen_ofx, 456 + screen_ofy, 0);
            }
            if (app.yad_plate_flg != 0)
            {
                if (app.yad_plate_flg == 1)
                {
                    // Plate mode 1 darkens everything above the message window. The gradient
                    // starts at y -screen_ofy and is 456 + 2 * screen_ofy tall, so it ends at y
                    // 456 + screen_ofy, exactly where the window begins. It is drawn after the
                    // box, so it does not cover the box.
                    fillRectGradationRGB(-screen_ofx, -screen_ofy, screen_width, 456 + screen_ofy + screen_ofy, 0x36007F, 0x000000, 80, 80, 0);
                }
                draw_ptn(app, 431, 578 + 191 + screen_ofx, 0 - screen_ofy);
                draw_kazu(app, sint_get(app, app.scr_hensu, 308), 1, 770 + 137 + screen_ofx, 0 - screen_ofy + KEY_DIR_0);
                draw_ptn_sub(app, 135, 843 + 80 + screen_ofx, 0 - screen_ofy + KEY_DIR_0 - 1, 80, 80, 0);
            }
            wrtFlg |= 8;
        }
        // After the message text is drawn, the bits in app.cptDrw are merged into flg, so layers
        // tested later in this pass can be switched on by them.
        if ((flg & SYS_KEY_BUTTON_MOVE_END) != 0)
        {
            scr_msg_draw(app);
            flg |= app.cptDrw;
            wrtFlg |= SYS_KEY_BUTTON_MOVE_END;
        }
        // Repeats the same bit test so that the speaker name is drawn after, and over, the message
        // text.
        if ((flg & SYS_KEY_BUTTON_MOVE_END) != 0)
        {
            scr_name_draw(app);
            wrtFlg |= SYS_KEY_BUTTON_MOVE_END;
        }
        // Four script strings are drawn at y 186 + i * fontHeight. The advance arrow shows when
        // efe_draw_flg is 0 or has bit 128 set.
        if ((flg & 0x8000) != 0)
        {
            for (int i = 0; i < 4; i++)
            {
                _code_drawString(app, app.any_str[i], 0, 65535, USER_KEY_BUTTON_MAX, 186 + i * app.fontHeight, 0, 65535);
            }
            if (app.efe_draw_flg == 0 || (app.efe_draw_flg & 128) != 0)
            {
                draw_ptn(app, 279, 930 + screen_ofx, 456 + screen_ofy + 125 + app.sysTim / 4 % 5);
            }
            wrtFlg |= 0x8000;
        }
        // The menu title is drawn near the end so that it sits above the shop and picker layers.
        // It is skipped when mnuFlg has bit 0x100000 set.
        if ((flg & KEY_DIR_20) != 0 && app.kakin_shop_flg == 0)
        {
            if ((app.mnuFlg & 0x100000) == 0)
            {
                setFont(0, KEY_DIR_18);
                __setColor(app, 0xffffff);
                setHutiColor(app, 0);
                drawString_sub(app, app.menu_title, -screen_ofx + 172, -screen_ofy + 9, 5);
                setFont(0, KEY_DIR_14);
            }
        }
        // Counts mini_map_wait down once per call and stops at 0.
        if (app.mini_map_wait > 0)
        {
            app.mini_map_wait--;
        }
        // Adds bits the draw calls left in clrDrw, then clears it so they are reported only once.
        wrtFlg |= app.clrDrw;
        app.clrDrw = 0;
        return wrtFlg;
    }

    /// <summary>
    /// Resets the bust-up state with bup_init, then deletes image numbers 4 and 3. Image 4 is the
    /// one the portrait layer draws directly. The loop runs once, for i = 0 only.
    /// </summary>
    private void ctl_img_free(GameLib app)
    {
        bup_init(app);
        for (int i = 0; i < 1; i++)
        {
            image_delete(app, 4 + i);
        }
        image_delete(app, 3);
    }
}
