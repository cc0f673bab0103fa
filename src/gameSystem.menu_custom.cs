/*
 * Runs three menu screens: an item list with a description bar, group tabs and a discard prompt; a
 * town-warp picker that plays a transition effect and then moves the player and any ship or
 * airship; and a four-slot character list that opens a per-weapon customization sub menu. Each
 * screen is registered with add_menu as a ctrl, draw and ret delegate triple, and its ret handler
 * calls kill_menu to leave. The screens share state on GameLib: selection indices (selGrp, selSys,
 * selOpt, selAsk, itemIdx), the step flag genFlg, the delay counter genCnt and mnuFlg bits that
 * the ret handlers clear. selSys 0 puts focus on the tabs or panels, and 1 puts it on the item
 * list.
 */
using System;

public partial class gameSystem
{

    /// <summary>
    /// Warp destination per town index, with [0] as x and [1] as y; menu_item_warp_ctrl multiplies
    /// each value by 60 to get the warp position.
    /// </summary>
    private short[][] map_jump_pos_tbl;
    /// <summary>
    /// Ship placement per town index, used like map_jump_pos_tbl; entry 3 is used instead of the
    /// chosen town when scr_hensu[22] is at most 100.
    /// </summary>
    private short[][] ship_jump_pos_tbl;
    private short[][] air_ship_jump_pos_tbl;
    /// <summary>
    /// Two bit numbers per town. A negative entry is skipped, and the town joins the warp list when
    /// either bit is set.
    /// </summary>
    private short[][] map_bit_tbl;

    /// <summary>
    /// Draws the item screen: a description of the highlighted or used item, five group tabs
    /// outside battle, the item grid with its scroll bar, and then either the world map (mnuFlg
    /// 0x100000) or the discard dialog (mnuFlg 0x8000000). Nothing is drawn while mnuFlg bit 128 is
    /// set.
    /// </summary>
    private void menu_item_draw(GameLib app)
    {
        int num;
        int b;
        int[] tab_ptn = new int[] { 309, 311, 312, 313, 310 };
        int draw_type = 3;
        string[] str_tbl = japan ? item_nam_tbl : e_item_nam_tbl;
        if ((app.mnuFlg & 128) != 0)
        {
            return;
        }
        window_draw3(app, 0, 116, 960, 72, 8);
        // num picks the item whose two description lines are shown; it stays -1, so no description
        // is drawn, when no item qualifies.
        num = -1;
        if ((app.mnuFlg & 0x8000000) == 0)
        {
            if (app.have_item_list_max > 0)
            {
                // Outside tab 1, an item is described only if its flag is set: ids below 272 read
                // scr_flg[660 + id], and higher ids read scr_flg[600 + id - 272]. On tab 1, only
                // ids 70 through 149 are described.
                if ((app.selGrp != 1 && ((app.have_item_list[app.itemIdx] < 272 && app.scr_flg[660 + app.have_item_list[app.itemIdx]] != 0) || (app.have_item_list[app.itemIdx] >= 272 && (int)app.scr_flg[600 + app.have_item_list[app.itemIdx] - 272] != 0))) || (app.selGrp == 1 && app.have_item_list[app.itemIdx] >= 70 && app.have_item_list[app.itemIdx] < 150))
                {
                    if ((app.mnuFlg & 128) == 0)
                    {
                        num = app.have_item_list[app.itemIdx];
                    }
                    else
                    {
                        num = app.use_item_num;
                    }
                }
            }
            else if (app.use_item_num > 0)
            {
                num = app.use_item_num;
            }
        }
        else if (app.have_item_list_max > 0)
        {
            num = app.have_item_list[app.itemIdx];
        }
        // Each item owns two consecutive description lines at index id*2 and id*2+1. For example,
        // item 10 uses entries 20 and 21, drawn at y 123 and y 153.
        if (num >= 0 && num < 312)
        {
            __setColor(app, 16777215);
            for (b = 0; b < 2; b++)
            {
                if (japan)
                {
                    drawStringCenter(item_setumei_tbl[(num << 1) + b], 480, 123 + b * 30);
                }
                else
                {
                    drawStringCenter(e_item_setumei_tbl[(num << 1) + b], 480, 123 + b * 30);
                }
            }
        }
        if (!app.battle_flg)
        {
            // Five tabs spaced 95 apart starting at x 338. The selected tab gets the animated tint
            // from icade_col_par_get, and the others stay at 100.
            for (num = 0; num < 5; num++)
            {
                b = 100;
                if (num == app.selGrp)
                {
                    b = icade_col_par_get();
                }
                draw_ptn_sub2(app, 414, 338 + num * 95, -screen_ofy, 100, 100, 0, 100, b, 0, 0, 0, 0, 0, 0);
                draw_ptn_center(app, tab_ptn[num], 377 + num * 95, -screen_ofy + 26, 100, 100, 100, b);
                // Tab touch areas (key ids 12 to 16) are registered only while none of the mnuFlg
                // bits in this mask are set and no dialog is open, so an overlay blocks tab taps.
                if ((app.mnuFlg & 135274624) == 0 && app.dialogFlg == 0)
                {
                    sys_key_req(12 + num, 338 + num * 95, -screen_ofy, get_ptn_width(app, 414), get_ptn_height(app, 414), 1, 2);
                }
            }
            // Tab 1 switches the grid to draw type 4 with menu_one_page_data as its names. Above
            // the grid it draws the held weapon count, pattern 153 and the number 100.
            if (app.selGrp == 1)
            {
                draw_type = 4;
                str_tbl = app.menu_one_page_data;
                num = get_have_wep_num(app);
                // While scr_hensu[20] is below 85, the shown count is reduced by one and clamped
                // at 0, so a count of 0 still shows 0.
                if (app.scr_hensu[20] < 85)
                {
                    num--;
                    if (num < 0)
                    {
                        num = 0;
                    }
                }
                draw_kazu_img(app, num, 1, 124, 60, 0, 0);
                draw_ptn_sub(app, 153, 138, 60, 46, 46, 0);
                draw_kazu_img(app, 100L, 1, 180, 60, 0, 0);
            }
        }
        if (app.have_item_list_max > 0)
        {
            drag_area_set(0, 94, 142, 784, 418, 0, 50, 6, 2, 376, 100, 392, 106);
        }
        // Passing -2 instead of -1 to item_list_draw marks that focus is on the tabs (selSys 0)
        // rather than on the grid.
        num = -1;
        if (app.selSys == 0)
        {
            num = -2;
        }
        item_list_draw(app, 94, 192, 376, 100, 392, 106, app.have_item_list, str_tbl, ref app.itemIdxSta, 6, app.have_item_list_max, 2, app.itemIdx, num, draw_type, -1);
        // The grid has two columns of rows 106 high. The bar's content height is (max(0,
        // count-4)+1)/2 rows. For example, 11 items give 7, then 8/2 = 4 rows = 424, and
        // itemIdxSta 4 places the thumb at 2*106 = 212.
        num = app.have_item_list_max - 4;
        if (num < 0)
        {
            num = 0;
        }
        draw_item_bar_analog(app, 30, 206, 286, (num + 1) / 2 * 106, 106, app.itemIdxSta / 2 * 106);
        if ((app.mnuFlg & 0x100000) != 0)
        {
            world_map_show(app);
            if (app.efe_draw_flg != 0)
            {
                efe_draw(app);
            }
        }
        else if ((app.mnuFlg & 0x8000000) != 0)
        {
            window_draw3(app, 80, 160, 800, 240, 512);
            setFont(0, 26);
            __setColor(app, 16777215);
            // genCnt 0 is the question step. Otherwise the item is already discarded, and the
            // result text is shown with a full-screen tap area (key 12) to dismiss it.
            if (app.genCnt == 0)
            {
                if (japan)
                {
                    drawStringCenter(string.Format("{0}を捨てますか？", item_nam_tbl[app.use_item_num]), 480, 188);
                }
                else
                {
                    drawStringCenter(string.Format("Discard {0}?", e_item_nam_tbl[app.use_item_num]), 480, 188);
                }
                for (num = 0; num < 2; num++)
                {
                    b = 100;
                    if (num == app.selAsk && app.sys_save[31] != 0)
                    {
                        b = icade_col_par_get();
                    }
                    // Button num 0 sits at x 580 and button 1 at x 280, with key ids 12 and 13.
                    // The tint only follows selAsk when sys_save[31] is nonzero.
                    draw_menu_icon_button(app, 283 + num, 280 + (1 - num) * 300, 260, 100, 12 + num, 100, b, 0, 0, 0, 0);
                }
                return;
            }
            if (japan)
            {
                drawStringCenter(string.Format("{0}を捨てました。", item_nam_tbl[app.use_item_num]), 480, 188);
            }
            else
            {
                drawStringCenter(string.Format("Discarded {0}.", e_item_nam_tbl[app.use_item_num]), 480, 188);
            }
            // The pointer bobs through five y offsets from 328 to 332, advancing one step every 4
            // ticks of sysTim.
            draw_ptn(app, 279, 790, 328 + (app.sysTim / 4 % 5));
            sys_key_req(12, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2);
        }
    }

    /// <summary>
    /// Back handler for the item screen. In discard mode it only leaves the prompt; otherwise it
    /// moves focus from the grid back to the tabs, or closes the screen and restores the main menu.
    /// </summary>
    private void menu_item_ret(GameLib app)
    {
        if ((app.mnuFlg & 0x8000000) == 0)
        {
            // When backKeyOnFlg is 0, selSys is forced to 0, so this call closes the whole screen
            // even if the grid had focus.
            if (backKeyOnFlg == 0)
            {
                app.selSys = 0;
            }
            if (app.selSys == 0)
            {
                // Restores the main menu's selection control on selMnu and requests a resource
                // unload before kill_menu removes this screen.
                sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
                app.sftKeyChg2 = 0;
                if (japan)
                {
                    app.menu_title = "MENU";
                }
                else
                {
                    app.menu_title = "Menu";
                }
                GSYS.res_unload_req_flg = 1;
                kill_menu();
                return;
            }
            app.selSys = 0;
            sel_ctrl_init(app, 1, app.selGrp, 5);
            return;
        }
        // -134217729 is ~0x8000000, so only the discard-mode bit is cleared; use_item_num -1 marks
        // that no item is pending.
        app.mnuFlg &= -134217729;
        app.use_item_num = -1;
    }

    /// <summary>
    /// Builds the list of reachable towns into shop_item_list, with mnuMax as its count, and pushes
    /// the warp menu with the caller's draw delegate. genCnt 3 makes menu_item_warp_ctrl ignore
    /// input for three calls.
    /// </summary>
    private void menu_item_warp_init(GameLib app, Delegate func_draw)
    {
        world_map_show_init(app);
        app.genCnt = 3;
        app.genFlg = 0;
        app.selOpt = 0;
        app.mnuMax = 0;
        for (int i = 0; i < map_bit_tbl.Length; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                // A town index is added once even if both of its bits are set; the break stops the
                // inner loop after the first match. A bit number n is passed to sint_bit_get as
                // n+1.
                if (map_bit_tbl[i][j] >= 0 && sint_bit_get(app, app.scr_hensu, 312, 3, (int)(map_bit_tbl[i][j] + 1)) != 0)
                {
                    short[] town_list = app.shop_item_list;
                    short add_idx;
                    app.mnuMax = (short)((add_idx = app.mnuMax) + 1);
                    town_list[(int)add_idx] = (short)i;
                    break;
                }
            }
        }
        sel_ctrl_init(app, 1, (int)app.selOpt, (int)app.mnuMax);
        add_menu(new Delegate(menu_item_warp_ctrl), func_draw, new Delegate(menu_item_warp_ret));
    }

    /// <summary>
    /// Handles the warp menu in two steps kept in genFlg: 0 picks a town (selOpt) and 1 answers the
    /// yes/no prompt (selAsk). After a yes, it waits for effect 14 to finish before the warp is
    /// applied.
    /// </summary>
    private void menu_item_warp_ctrl(GameLib app)
    {
        int num;
        int ok_flg = 0;
        if (app.genCnt == 0)
        {
            if (app.efe_draw_flg == 0)
            {
                // Touch input is read only while none of the joyCnt bits in 1225 are held.
                if ((app.joyCnt & 1225L) == 0L)
                {
                    if (app.genFlg == 0)
                    {
                        // A tap on a town maps its key bit to a list index with get_sc_key_idx.
                        // The same handling is repeated for the two prompt buttons on key bits 12
                        // and 13.
                        if ((app.joyTrg & 1099511623680L) != 0L)
                        {
                            num = get_sc_key_idx(app.joyTrg & 1099511623680L);
                            if ((int)app.selOpt != num)
                            {
                                app.selOpt = (short)num;
                                sel_ctrl_init(app, 1, (int)app.selOpt, (int)app.mnuMax);
                                // With touch_mode 0, tapping a different town only moves the
                                // cursor and plays sound 13. In touch mode the same tap also
                                // confirms (ok_flg = 1). Tapping the town already selected always
                                // confirms.
                                if (touch_mode == 0)
                                {
                                    snd_req_sub(app, 13, 1);
                                }
                                else
                                {
                                    ok_flg = 1;
                                }
                            }
                            else
                            {
                                ok_flg = 1;
                            }
                        }
                    }
                    else if ((app.joyTrg & 12288L) != 0L)
                    {
                        num = get_sc_key_idx(app.joyTrg & 12288L);
                        if ((int)app.selAsk != num)
                        {
                            app.selAsk = (short)num;
                            sel_ctrl_init(app, 1, (int)app.selAsk, 2);
                            if (touch_mode == 0)
                            {
                                snd_req_sub(app, 13, 1);
                            }
                            else
                            {
                                ok_flg = 1;
                            }
                        }
                        else
                        {
                            ok_flg = 1;
                        }
                    }
                }
                // Confirm from the key (joyTrg 1024) or from a tap: on the town step it opens the
                // prompt with selAsk 0 preselected. On the prompt, choice 0 starts effect 14 and
                // choice 1 returns to the town list at the same selOpt.
                if ((app.joyTrg & 1024L) != 0L || ok_flg != 0)
                {
                    snd_req_sub(app, 14, 1);
                    if (app.genFlg == 0)
                    {
                        app.genFlg = 1;
                        app.selAsk = 0;
                        sel_ctrl_init(app, 1, (int)app.selAsk, 2);
                    }
                    else
                    {
                        app.genFlg = 0;
                        if (app.selAsk == 0)
                        {
                            efe_set(app, 14, 10, 0, 0, 0);
                            app.sftKeyChg = 0;
                        }
                        else
                        {
                            sel_ctrl_init(app, 1, (int)app.selOpt, (int)app.mnuMax);
                        }
                    }
                }
                else if (ok_flg == 0)
                {
                    // Without confirm, the regular cursor control moves whichever selection
                    // belongs to the current step.
                    if (app.genFlg == 0)
                    {
                        app.selOpt = (short)sel_ctrl(app);
                        return;
                    }
                    else
                    {
                        app.selAsk = (short)sel_ctrl(app);
                        return;
                    }
                }
            }
            else
            {
                disp_efe_ctrl(app);
                // Bit 128 of efe_draw_flg marks the effect as finished. The cost is then paid and
                // the warp is set up, once, because the flag is cleared first.
                if ((app.efe_draw_flg & 128) != 0)
                {
                    app.efe_draw_flg = 0;
                    // item_use_mode 1 consumes the item through item_chk. Any other mode treats
                    // use_item_num as a skill and subtracts its cost, computed by
                    // ace_shouhi_sp_get, from scr_hensu[410 + use_item_chr].
                    if (app.item_use_mode == 1)
                    {
                        item_chk(app, app.use_item_num, 0);
                    }
                    else
                    {
                        num = ace_shouhi_sp_get(app, btl_narabi_idx_get(app, app.use_item_chr), skill_data_tbl[app.use_item_num][0], (int)app.use_item_num);
                        Update_Counter(app, 1101, 1);
                        app.scr_hensu[410 + app.use_item_chr] -= (short)num;
                    }
                    kill_menu_ret_all(app);
                    app.gamPha = 11;
                    // The table value is scaled by 60. For example, a town entry (12, 7) gives
                    // worpPosX 720 and worpPosY 420.
                    app.worpPosX = (int)(map_jump_pos_tbl[app.shop_item_list[(int)app.selOpt]][0] * 60);
                    app.worpPosY = (int)(map_jump_pos_tbl[app.shop_item_list[(int)app.selOpt]][1] * 60);
                    app.worpMuki = 3;
                    app.scr_hensu[260] = 0;
                    app.worpMap = 0;
                    app.worpFlg = 2;
                    app.scr_hensu[6] = 6;
                    efe_set(app, 13, 10, 0, 0, 0);
                    app.map_effect_mode = 2;
                    // When the ship is in use (scr_flg[54] set, or scr_flg[37] is 1), the chained
                    // assignment writes one position to the player, to character slot 1 and to
                    // scr_hensu[253] and [254].
                    if (app.scr_flg[54] != 0 || app.scr_flg[37] == 1)
                    {
                        app.scr_flg[39] = 3;
                        app.scr_flg[54] = 1;
                        if (app.scr_hensu[22] <= 100)
                        {
                            app.scr_hensu[253] = (app.gchr_x[1] = (app.gchr_x[app.plyIdx] = (short)(ship_jump_pos_tbl[3][0] * 60)));
                            app.scr_hensu[254] = (app.gchr_y[1] = (app.gchr_y[app.plyIdx] = (short)(ship_jump_pos_tbl[3][1] * 60)));
                        }
                        else
                        {
                            app.scr_hensu[253] = (app.gchr_x[1] = (app.gchr_x[app.plyIdx] = (short)(ship_jump_pos_tbl[app.shop_item_list[(int)app.selOpt]][0] * 60)));
                            app.scr_hensu[254] = (app.gchr_y[1] = (app.gchr_y[app.plyIdx] = (short)(ship_jump_pos_tbl[app.shop_item_list[(int)app.selOpt]][1] * 60)));
                        }
                    }
                    // The airship moves with the player when scr_flg[58] is set or scr_flg[37] is
                    // 2 to 4. Because this runs after the ship block, the player ends at the
                    // airship position when both apply.
                    if (app.scr_flg[58] != 0 || app.scr_flg[37] == 2 || app.scr_flg[37] == 3 || app.scr_flg[37] == 4)
                    {
                        app.air_ship_addy = 0;
                        app.air_ship_ofy = 0;
                        app.scr_flg[40] = 3;
                        app.scr_flg[58] = 1;
                        app.scr_hensu[93] = (app.gchr_x[2] = (app.gchr_x[app.plyIdx] = (short)(air_ship_jump_pos_tbl[app.shop_item_list[(int)app.selOpt]][0] * 60)));
                        app.scr_hensu[94] = (app.gchr_y[2] = (app.gchr_y[app.plyIdx] = (short)(air_ship_jump_pos_tbl[app.shop_item_list[(int)app.selOpt]][1] * 60)));
                    }
                    // scr_flg[37] and scr_flg[65] are reset only after both vehicle checks have
                    // read scr_flg[37].
                    app.scr_flg[37] = 0;
                    app.scr_flg[65] = 0;
                    this.shared_data.key_spr_not_draw = 0;
                    return;
                }
            }
        }
        else
        {
            app.genCnt--;
        }
    }

    /// <summary>
    /// Back handler for the warp menu. While an effect is running, back is ignored apart from
    /// setting menu_ret_snd_cancel_flg, so the effect still completes.
    /// </summary>
    private void menu_item_warp_ret(GameLib app)
    {
        if (app.efe_draw_flg == 0)
        {
            if (app.genFlg == 0)
            {
                // Leaving from the town step: -1048577 is ~0x100000, which clears the bit that
                // makes menu_item_draw show the world map. The pending item, use mode and user are
                // also reset.
                image_delete(app, 1);
                app.mnuFlg &= -1048577;
                app.use_item_num = -1;
                app.item_use_mode = -1;
                app.use_item_chr = -1;
                kill_menu();
                return;
            }
            // Back from the prompt returns to the town list with the previous selOpt.
            app.genFlg = 0;
            sel_ctrl_init(app, 1, (int)app.selOpt, (int)app.mnuMax);
            return;
        }
        else
        {
            menu_ret_snd_cancel_flg = 1;
        }
    }

    /// <summary>
    /// Opens the custom screen on character slot 0 and loads that character's weapon list, taking
    /// the character number from scr_hensu[269 + slot].
    /// </summary>
    private void menu_custom_init(GameLib app)
    {
        app.selGrp = 0;
        app.selSys = 0;
        app.genCnt = 0;
        app.selOpt = 0;
        app.player_max = (sbyte)player_num_get(app);
        wep_list_set(app, app.scr_hensu[269 + (int)app.selGrp]);
        // Focus starts on the list only when it has entries and confirm was not pressed on the
        // opening frame.
        if ((app.joyTrg & 1024L) == 0L && app.have_item_list_max > 0)
        {
            app.selSys = 1;
        }
        sel_ctrl_init(app, 1, (int)app.selGrp, (int)app.player_max);
        app.sub_cock_draw_cancel_flg = 1;
        // Drag setup matches the list shown by menu_custom_draw: rows 656 by 104, three visible,
        // one column, starting at itemIdxSta.
        drag_button_init(0, 1, 656, 104, app.have_item_list_max, 3, 1, app.itemIdxSta);
        if (japan)
        {
            app.menu_title = "CUSTOM";
        }
        else
        {
            app.menu_title = "Custom";
        }
        add_menu(new Delegate(menu_custom_ctrl), new Delegate(menu_custom_draw), new Delegate(menu_custom_ret));
    }

    /// <summary>
    /// Per-frame input for the custom screen. It handles taps on the four character panels, analog
    /// scrolling, list movement, and focus changes between panels (selSys 0) and the list (selSys
    /// 1).
    /// </summary>
    private void menu_custom_ctrl(GameLib app)
    {
        int num;
        int i;
        int tap_flg = 0;
        // Mask 61440 covers key bits 12 to 15, which are the four panel touch areas registered by
        // menu_custom_draw.
        if ((app.joyCnt & 1225L) == 0L && (app.joyTrg & 61440L) != 0L)
        {
            num = get_sc_key_idx(app.joyTrg & 61440L);
            // Tapping another panel switches character, resets the list to its top and reloads it.
            // Tapping either panel puts focus on the list when it has entries, or on the panels
            // when it is empty.
            if ((int)app.selGrp != num)
            {
                snd_req_sub(app, 13, 1);
                app.selGrp = (short)num;
                app.itemIdx = 0;
                app.itemIdxSta = 0;
                wep_list_set(app, app.scr_hensu[269 + (int)app.selGrp]);
                drag_button_init(0, 1, 656, 104, app.have_item_list_max, 3, 1, app.itemIdxSta);
                sel_ctrl_init(app, 1, (int)app.selGrp, (int)app.player_max);
                app.selSys = 0;
                if (app.have_item_list_max > 0)
                {
                    app.selSys = 1;
                }
            }
            else
            {
                app.selSys = 0;
                if (app.have_item_list_max > 0)
                {
                    app.selSys = 1;
                }
            }
            tap_flg = 1;
        }
        if (tap_flg == 0)
        {
            // Analog scrolling keeps the cursor at the same offset inside the window, then clamps
            // it to the last entry. For example, itemIdx 5 with start 3 is offset 2; a new start
            // of 4 gives 6, which becomes 5 if there are 6 items.
            if ((app.joy & 4503599627370496L) != 0L && drag_button_stat_chk(0) == 0)
            {
                num = app.itemIdx - app.itemIdxSta;
                analog_item_start_idx_move(app, 2, 264, 304, 122, 0, app.have_item_list_max, 3, 1, ref app.itemIdxSta);
                app.itemIdx = app.itemIdxSta + num;
                if (app.itemIdx >= app.have_item_list_max)
                {
                    app.itemIdx = app.have_item_list_max - 1;
                }
                drag_button_idx_chk(0, app.itemIdxSta);
                return;
            }
            // i records whether confirm was set before item_list_ctrl ran. If the bit is set only
            // afterwards, the focus change plays sound 13 instead of 14.
            i = ((app.joyTrg & 1024L) != 0L) ? 1 : 0;
            num = app.itemIdx;
            app.itemIdx = item_list_ctrl(app, app.itemIdx, app.itemIdxSta, 0, 3, 0);
            if ((app.joyTrg & 1024L) != 0L)
            {
                if (app.have_item_list_max > 0)
                {
                    // The first confirm from the panels only moves focus to the list. A confirm
                    // while the list has focus plays sound 14 and opens the sub menu for the
                    // selected entry.
                    if (app.selSys == 0)
                    {
                        if (i == 0)
                        {
                            snd_req_sub(app, 13, 1);
                        }
                        else
                        {
                            snd_req_sub(app, 14, 1);
                        }
                        app.selSys = 1;
                        return;
                    }
                    snd_req_sub(app, 14, 1);
                    menu_custom_sub_init(app);
                    return;
                }
            }
            else if (app.selSys == 0 && num != app.itemIdx)
            {
                if (app.have_item_list_max > 0)
                {
                    app.selSys = 1;
                    return;
                }
            }
            else if (app.selSys == 0)
            {
                // Panel cursor movement switches character like a tap but leaves focus on the
                // panels and plays no sound here.
                num = sel_ctrl(app);
                if (num != (int)app.selGrp)
                {
                    app.selGrp = (short)num;
                    app.itemIdx = 0;
                    app.itemIdxSta = 0;
                    wep_list_set(app, app.scr_hensu[269 + (int)app.selGrp]);
                    drag_button_init(0, 1, 656, 104, app.have_item_list_max, 3, 1, app.itemIdxSta);
                    return;
                }
            }
            else
            {
                item_csr_ctrl(app, 3, app.have_item_list_max, 1);
                drag_button_idx_chk(0, app.itemIdxSta);
            }
        }
    }

    /// <summary>
    /// Draws four character panels and the weapon list for the selected character, along with its
    /// scroll bar.
    /// </summary>
    private void menu_custom_draw(GameLib app)
    {
        int num;
        int i;
        int a;
        int b;
        for (num = 0; num < 4; num++)
        {
            int chr_no = app.scr_hensu[269 + num];
            // Panels are 236 by 127 at y 90, with x at 6, 243, 480 and 717.
            b = 6 + num * 237;
            a = 90;
            // A negative character number marks an empty slot. It is drawn with pattern 65 at full
            // brightness and gets no touch area, so it cannot be tapped.
            if (chr_no >= 0)
            {
                i = 100;
                int sel_flg = 0;
                if (app.selGrp == num)
                {
                    i = icade_col_par_get();
                    sel_flg = 1;
                }
                if (sel_flg == 0)
                {
                    // Each pattern is scaled by 236 and 127 divided by its own size, so both
                    // patterns fill the same panel area. The selected slot uses pattern 256 with
                    // the animated tint.
                    draw_ptn_sub2f(app, 65, b, a, 236f / (float)get_ptn_width(app, 65), 127f / (float)get_ptn_height(app, 65), 0, 100, i, 0, 0, 0, 0, 0, 0);
                }
                else
                {
                    draw_ptn_sub2f(app, 256, b, a, 236f / (float)get_ptn_width(app, 256), 127f / (float)get_ptn_height(app, 256), 0, 100, i, 0, 0, 0, 0, 0, 0);
                }
                sys_key_req(12 + num, b, a, 236, 127, 1, 2);
                ply_stat_one_draw(app, b, a, num, 5, sel_flg);
            }
            else
            {
                draw_ptn_sub2f(app, 65, b, a, 236f / (float)get_ptn_width(app, 65), 127f / (float)get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
            }
            window_draw3(app, b, a, 236, 127, 1024);
        }
        if (app.have_item_list_max > 0)
        {
            drag_area_set(0, 152, 190, 656, 466, 0, 50, 3, 1, 656, 104, 0, 122);
        }
        num = -1;
        if (app.selSys == 0)
        {
            num = -2;
        }
        item_list_draw(app, 152, 240, 656, 104, 0, 122, app.have_item_list, null, ref app.itemIdxSta, 3, app.have_item_list_max, 1, app.itemIdx, num, 5, -1);
        // Rows step 122 apart. The bar's content height is max(0, count-2) rows, so 5 items give
        // 3*122 = 366, and itemIdxSta 2 puts the thumb at 244.
        num = app.have_item_list_max - 2;
        if (num < 0)
        {
            num = 0;
        }
        draw_item_bar_analog(app, 30, 234, 364, num * 122, 122, app.itemIdxSta * 122);
    }

    /// <summary>
    /// Back handler for the custom screen. It moves focus from the list to the panels, or closes
    /// the screen and restores the main menu selection.
    /// </summary>
    private void menu_custom_ret(GameLib app)
    {
        // When backKeyOnFlg is 0, the screen closes even if the list had focus.
        if (backKeyOnFlg == 0)
        {
            app.selSys = 0;
        }
        if (app.selSys == 0)
        {
            app.genCnt = 0;
            app.selGrp = 0;
            app.selSys = 0;
            sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
            // Clears the flag that menu_custom_init set, before the screen is removed.
            app.sub_cock_draw_cancel_flg = 0;
            if (japan)
            {
                app.menu_title = "MENU";
            }
            else
            {
                app.menu_title = "Menu";
            }
            kill_menu();
        }
        else
        {
            app.selSys = 0;
        }
    }

    /// <summary>
    /// Builds custom_idx_list for the selected weapon and pushes the sub menu. Entry 0 is always
    /// 9999, followed by up to four parameters read from get_wep_param with indices 10 to 13.
    /// </summary>
    private void menu_custom_sub_init(GameLib app)
    {
        app.show_equ_sel = 0;
        app.selEqu = 0;
        app.selAsk = 0;
        app.genCnt = 0;
        app.selOpt = 0;
        app.selItm = 0;
        app.selUse = app.have_item_list[app.itemIdx];
        app.custom_idx_max = 0;
        short[] idx_list = app.custom_idx_list;
        sbyte b;
        app.custom_idx_max = (sbyte)((b = app.custom_idx_max) + 1);
        idx_list[(int)b] = 9999;
        for (int i = 0; i < 4; i++)
        {
            int wep_prm;
            // Ids from 100 up read scr_hensu[1694 + id - 100]. Lower ids take bits 8 to 15 of
            // scr_hensu[1699 + id], cast to sbyte, so a byte of 131 becomes -125.
            if ((int)app.have_item_list[app.itemIdx] >= 100)
            {
                wep_prm = get_wep_param(app, app.scr_hensu[1694 + (app.have_item_list[app.itemIdx] - 100)], 10 + i);
            }
            else
            {
                wep_prm = get_wep_param(app, (sbyte)(app.scr_hensu[1699 + (int)app.have_item_list[app.itemIdx]] >> 8 & 255), 10 + i);
            }
            // A positive value other than 17 is appended. A 0 is appended and ends the scan, while
            // a negative value or 17 ends it without being appended. For example, values 3, 5, 0
            // give [9999, 3, 5, 0] with custom_idx_max 4.
            if (wep_prm > 0 && wep_prm != 17)
            {
                short[] prm_list = app.custom_idx_list;
                app.custom_idx_max = (sbyte)((b = app.custom_idx_max) + 1);
                prm_list[(int)b] = (short)wep_prm;
            }
            else
            {
                if (wep_prm == 0)
                {
                    short[] array3 = app.custom_idx_list;
                    app.custom_idx_max = (sbyte)((b = app.custom_idx_max) + 1);
                    array3[(int)b] = 0;
                    break;
                }
                break;
            }
        }
        sel_ctrl_init(app, 0, (int)app.selEqu, (int)app.custom_idx_max);
        app.menu_csr = 0;
        app.menu_idx_start = 0;
        custom_item_list_set(app, 0);
        // The drag control is sized from mnuMax as it stands after custom_item_list_set, with five
        // rows 376 by 88 in one column.
        drag_button_init(0, 1, 376, 88, (int)app.mnuMax, 5, 1, (int)app.menu_idx_start);
        app.sftKeyChg2 = 12;
        app.max_use_mode = 0;
        add_menu(new Delegate(menu_custom_sub_ctrl), new Delegate(menu_custom_sub_draw), new Delegate(menu_custom_sub_ret));
    }
}
