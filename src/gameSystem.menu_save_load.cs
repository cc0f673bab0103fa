/*
 * Runs the save and load slot screens and sets up the option screen, all as per-frame handlers
 * working on one shared GameLib state. Each screen has a ctrl method that reads input, a draw
 * method and a ret method that backs out, and the load and option init methods register these
 * three through add_menu unless title_jump is set, in which case they set gamPha instead. The ctrl
 * methods step sys_menu_pha from the slot list (KEY_DIR_13 for save, KEY_DIR_9 for load) to a
 * two-button confirm dialog (KEY_DIR_14, KEY_DIR_10). A save then goes on to a result message
 * (KEY_DIR_15 after success, KEY_DIR_16 after failure). The draw methods read the same phase to
 * choose which dialog to show. Selection fields copied into the bk_* fields are copied back when a
 * screen is left.
 */
using System;
using frame2d;
using UnityEngine;

public partial class gameSystem
{

    /// <summary>
    /// Handles one frame of save-screen input. It branches on sys_menu_pha, and genCnt adds a
    /// nested yes/no prompt on top of the list. After the branch, a tail handles the 256 bit
    /// pressed in the list while entered from the title: it either restores the backed-up state or
    /// opens that prompt.
    /// </summary>
    private void menu_save_ctrl(gameSystem.GameLib app)
    {
        // Set when a touch-key press is taken as a confirm. This happens in touch mode, or when
        // the touched button is already highlighted. Later checks treat it like the 1024 bit.
        int touchConfirm = 0;
        // Set whenever this frame changes phase, so the tail at the end does not act a second time
        // on the same 256 press that just closed a dialog.
        int phaseReset = 0;
        // For kakin_shop_flg 2 or 3, a cptDrw bit is set on every frame, as menu_save_ret also
        // does.
        if (app.kakin_shop_flg == 2 || app.kakin_shop_flg == 3)
            app.cptDrw |= 67108864;
        // Input is ignored entirely while menu_act_time is non-zero or title_menu_end_flg is set.
        if (app.menu_act_time == 0 && app.title_menu_end_flg == 0)
        {
            if (app.sys_menu_pha == gameSystem.KEY_DIR_13)
            {
                // menu_proc drives the slot list only when no genCnt prompt is open. Otherwise
                // menu_sel is forced to -1, which the checks below read as "no slot picked".
                if (app.genCnt == 0 && (app.selGrp != 0 || app.title_jump != 0))
                    app.menu_sel = this.menu_proc(app, app.menu_one_page_data, 3, 3, -1, -1, 95, 0, -1, app.cur_col, -1, gameSystem.USER_KEY_BUTTON_MAX, 3);
                else
                    app.menu_sel = -1;
                if (app.selGrp != 0 || app.title_jump != 0 || app.clr_save_flg != 0 || app.taiken_save_flg != 0 || app.genCnt != 0)
                {
                    // A picked slot opens the confirm dialog unless a 256 or 512 bit (mask 768) is
                    // in the same frame's triggers. selAsk 0 puts the highlight on the first
                    // button.
                    if (app.menu_sel != -1 && ((int)app.joyTrg & 768) == 0 && app.genCnt == 0)
                    {
                        app.selAsk = 0;
                        this.sel_ctrl_init(app, 1, app.selAsk, 2);
                        app.sys_menu_pha = gameSystem.KEY_DIR_14;
                        app.sftKeyChg = (sbyte)3;
                        app.sftKeyChg2 = (byte)0;
                        app.joy_wait = 3L;
                    }
                    else if (app.genCnt != 0)
                    {
                        // The two touch-key bits (65536 and 131072, mask 196608) count only while
                        // none of the 1225 bits are held. The key index less 4 is used as the
                        // button index.
                        if (((int)app.joyCnt & 1225) == 0 && ((int)app.joyTrg & 196608) != 0)
                        {
                            int keyIdx = get_sc_key_idx((long)((ulong)app.joyTrg & 196608UL)) - 4;
                            // Touching the other button moves the highlight, playing a sound
                            // outside touch mode and confirming at once in touch mode. Touching
                            // the highlighted button confirms.
                            if ((int)app.genFlg != keyIdx)
                            {
                                app.genFlg = (sbyte)keyIdx;
                                if (this.touch_mode == (byte)0)
                                    this.snd_req_sub(app, gameSystem.KEY_DIR_1, 1);
                                else
                                    touchConfirm = 1;
                            }
                            else
                                touchConfirm = 1;
                        }
                        // 1280 covers the 256 and 1024 bits that are split apart just below.
                        if (((int)app.joyTrg & 1280L) != 0L || touchConfirm != 0)
                        {
                            if (((int)app.joyTrg & 1024) != 0 || touchConfirm != 0)
                            {
                                this.snd_req_sub(app, 14, 1);
                                // Only button 0 chosen at prompt level 1 changes gamPha, to 5.
                                // Every other confirmed answer closes one prompt level instead.
                                if (app.genCnt == 1 && (int)app.genFlg == 0)
                                {
                                    app.gamPha = (sbyte)5;
                                }
                                else
                                {
                                    // sftKeyChg goes back to 3 normally, or to 9 when clr_save_flg
                                    // is set. The taiken_save_flg test comes second, so it forces
                                    // 9 either way.
                                    if (app.clr_save_flg == (byte)0)
                                    {
                                        app.sftKeyChg = (sbyte)3;
                                    }
                                    else
                                    {
                                        app.sftKeyChg = (sbyte)9;
                                        app.sftKeyChg2 = (byte)0;
                                    }
                                    if (app.taiken_save_flg != (byte)0)
                                    {
                                        app.sftKeyChg = (sbyte)9;
                                        app.sftKeyChg2 = (byte)0;
                                    }
                                    // Closing a level lowers genCnt, with a floor of zero.
                                    --app.genCnt;
                                    if (app.genCnt < 0)
                                        app.genCnt = 0;
                                }
                            }
                            else
                            {
                                // The 256 bit without 1024 backs out one level with the same
                                // key-state reset, but plays a different sound and never changes
                                // gamPha.
                                this.snd_req_sub(app, gameSystem.KEY_DIR_3, 1);
                                if (app.clr_save_flg == (byte)0)
                                {
                                    app.sftKeyChg = (sbyte)3;
                                }
                                else
                                {
                                    app.sftKeyChg = (sbyte)9;
                                    app.sftKeyChg2 = (byte)0;
                                }
                                if (app.taiken_save_flg != (byte)0)
                                {
                                    app.sftKeyChg = (sbyte)9;
                                    app.sftKeyChg2 = (byte)0;
                                }
                                --app.genCnt;
                                if (app.genCnt < 0)
                                    app.genCnt = 0;
                            }
                        }
                        else if (((int)app.joyCnt & 192) != 0 && app.genCnt <= 2)
                        {
                            app.genFlg = (sbyte)((int)app.genFlg + 1 & 1);
                            this.snd_req_sub(app, gameSystem.KEY_DIR_1, 1);
                        }
                        // The method leaves here unless the prompt is still at level 1, so the
                        // title tail is skipped after a level is closed.
                        if (app.genCnt != 1)
                            return;
                    }
                }
            }
            else if (app.sys_menu_pha == gameSystem.KEY_DIR_14)
            {
                // The game time is read once so that both game_save calls below store the same
                // value.
                long saveTime = this.now_get_game_time(app);
                // Touch keys set selAsk directly and re-run sel_ctrl_init so the cursor follows.
                // Otherwise sel_ctrl reads the cursor moved by keys.
                if (((int)app.joyTrg & 196608) != 0)
                {
                    int keyIdx = get_sc_key_idx((long)((ulong)app.joyTrg & 196608UL)) - 4;
                    if (app.selAsk != keyIdx)
                    {
                        app.selAsk = keyIdx;
                        this.sel_ctrl_init(app, 1, app.selAsk, 2);
                        if (this.touch_mode == (byte)0)
                            this.snd_req_sub(app, gameSystem.KEY_DIR_1, 1);
                        else
                            touchConfirm = 1;
                    }
                    else
                        touchConfirm = 1;
                }
                else
                    app.selAsk = this.sel_ctrl(app);
                // The 256 bit closes the dialog back to the list. sftKeyChg is changed only when
                // clr_save_flg is set.
                if (((int)app.joyTrg & 256) != 0)
                {
                    this.snd_req_sub(app, gameSystem.KEY_DIR_3, 1);
                    app.sys_menu_pha = gameSystem.KEY_DIR_13;
                    phaseReset = 1;
                    if (app.clr_save_flg != (byte)0)
                        app.sftKeyChg = (sbyte)9;
                    app.sftKeyChg2 = (byte)0;
                }
                else if (((int)app.joyTrg & 1024) != 0 || touchConfirm != 0)
                {
                    // The phase is first set back to the list, so choosing button 1 just closes
                    // the dialog. Choosing button 0 replaces the phase with a result phase below.
                    app.sys_menu_pha = gameSystem.KEY_DIR_13;
                    phaseReset = 1;
                    app.joy_wait = 3L;
                    this.snd_req_sub(app, 14, 1);
                    if (app.clr_save_flg != (byte)0 || app.taiken_save_flg != (byte)0)
                        app.sftKeyChg = (sbyte)9;
                    if (app.selAsk == 0)
                    {
                        // During a kakin_jump_flg or review_flg visit without the shop, scr_hensu
                        // 7, 276 and 277 are zeroed so the save stores zeros there. The saves must
                        // happen between this and the copy back from keep_msg_game.
                        if (app.kakin_jump_flg != 0 || app.review_flg != 0)
                        {
                            if (app.kakin_shop_flg == 0)
                            {
                                app.scr_hensu[7] = 1;
                                app.scr_hensu[276] = 0;
                                app.scr_hensu[277] = 0;
                            }
                        }
                        app.startGameTime = currentTimeMillis();
                        // The chosen slot is written, then slot 3 as well, and only the first
                        // result decides success. save_item_make then rebuilds the slot entries so
                        // the list shows the new data.
                        int saveResult = this.game_save(app, saveTime, app.menu_sel);
                        this.game_save(app, saveTime, 3);
                        this.save_item_make(app);
                        // A positive result leads to the success phase and an analytics send. Zero
                        // or negative leads to the failure message.
                        if (saveResult > 0)
                        {
                            app.sys_menu_pha = gameSystem.KEY_DIR_15;
                            this.analytics_item_send(app);
                        }
                        else
                            app.sys_menu_pha = gameSystem.KEY_DIR_16;
                        // menu_ret_cancel_flg stays 1 while the result is on screen. Both dismiss
                        // paths below set it back to 0.
                        this.menu_ret_cancel_flg = 1;
                        if (app.kakin_jump_flg != 0 || app.review_flg != 0)
                        {
                            if (app.kakin_shop_flg == 0)
                            {
                                app.scr_hensu[276] = (short)app.keep_msg_game[0];
                                app.scr_hensu[277] = (short)app.keep_msg_game[1];
                                app.scr_hensu[7] = (short)app.keep_msg_game[2];
                            }
                            else
                                app.kakin_shop_flg = 3;
                        }
                    }
                }
            }
            else if (app.sys_menu_pha == gameSystem.KEY_DIR_16)
            {
                // 5376 covers the 256, 1024 and 4096 bits. Any of them dismisses the failure
                // message, and the 256 bit gets the back-out sound.
                if (((int)app.joyTrg & 5376) != 0)
                {
                    if (((int)app.joyTrg & 256) != 0)
                        this.snd_req_sub(app, gameSystem.KEY_DIR_3, 1);
                    else
                        this.snd_req_sub(app, 14, 1);
                    if (app.clr_save_flg == (byte)0)
                        app.sftKeyChg = (sbyte)3;
                    else
                        app.sftKeyChg = (sbyte)9;
                    if (app.taiken_save_flg != (byte)0)
                        app.sftKeyChg = (sbyte)9;
                    app.genCnt = (byte)0;
                    app.sftKeyChg2 = (byte)0;
                    app.sys_menu_pha = gameSystem.KEY_DIR_13;
                    app.joy_wait = 3L;
                    this.menu_ret_cancel_flg = 0;
                    phaseReset = 1;
                    if (app.kakin_jump_flg != 0 || app.review_flg != 0)
                    {
                        // A shop visit is marked with kakin_shop_flg 2. menu_save_ret later turns
                        // that into 1 and restores the shop selections.
                        if (app.kakin_shop_flg != 0)
                            app.kakin_shop_flg = (sbyte)2;
                    }
                }
            }
            else if (((int)app.joyTrg & 5376) != 0)
            {
                if (((int)app.joyTrg & 256) != 0)
                    this.snd_req_sub(app, gameSystem.KEY_DIR_3, 1);
                else
                    this.snd_req_sub(app, 14, 1);
                if (app.clr_save_flg == (byte)0)
                    app.sftKeyChg = (sbyte)3;
                else
                    app.sftKeyChg = (sbyte)9;
                if (app.taiken_save_flg != (byte)0)
                    app.sftKeyChg = (sbyte)9;
                app.genCnt = (byte)0;
                app.sftKeyChg2 = (byte)0;
                app.sys_menu_pha = gameSystem.KEY_DIR_13;
                app.joy_wait = 3L;
                this.menu_ret_cancel_flg = 0;
                phaseReset = 1;
                if (app.kakin_jump_flg != 0 || app.review_flg != 0)
                {
                    // sys_menu_pha was just set to KEY_DIR_13, so menu_save_ret takes its
                    // list-exit path: it restores the selection state and calls kill_menu.
                    this.menu_save_ret(app);
                    // kakin_req_flg becomes kakin_jump_flg + 5, so a kakin_jump_flg of 1 gives 6.
                    // This is skipped for review visits and for kakin_jump_flg 3.
                    if (app.review_flg == 0 && app.kakin_jump_flg != 3)
                    {
                        this.kakin_req_flg = (int)app.kakin_jump_flg + 5;
                        this.back_draw_cnt = (byte)3;
                    }
                    // selSys, selGrp and kakin_jump_flg are cleared after their last use above, so
                    // kakin_sel_ctrl_init at the end always receives selGrp 0.
                    app.selSys = 0;
                    app.selGrp = 0;
                    app.kakin_jump_flg = (sbyte)0;
                    if (app.kakin_shop_flg == 0)
                    {
                        app.mnuFlg = (sbyte)0;
                        // -33 is the complement of 32, so only the 32 bit of cptDrw is cleared.
                        app.cptDrw &= -33;
                        app.scr_hensu[7] = 0;
                    }
                    else
                        app.kakin_shop_flg = (sbyte)1;
                    app.sftKeyChg = (sbyte)3;
                    app.sftKeyChg2 = (byte)0;
                    if (app.review_flg != 0)
                        this.review_jump_set(app);
                    this.kakin_sel_ctrl_init(app, app.selGrp);
                }
            }
        }
        // The tail acts only when entered from the title, with no menu timer running, no phase
        // change this frame, the list phase active, no prompt open and the 256 bit pressed.
        if (app.title_jump == 0 || app.menu_act_time != 0 || (phaseReset != 0 || app.sys_menu_pha != gameSystem.KEY_DIR_13) || (app.genCnt != 0 || ((int)app.joyTrg & 256) == 0))
            return;
        this.snd_req_sub(app, gameSystem.KEY_DIR_3, 1);
        // Without clr_save_flg or taiken_save_flg, the backed-up selection, gamPha and BGM are
        // restored and title_jump is cleared, leaving the save screen.
        if (app.clr_save_flg == (byte)0 && app.taiken_save_flg == (byte)0)
        {
            app.selNum = app.bk_selNum;
            app.selVec = app.bk_selVec;
            app.selMax = app.bk_selMax;
            app.selXlen = app.bk_selXlen;
            app.selLoopMode = app.bk_selLoopMode;
            app.gamPha = app.bk_gamPha;
            this.bgm_req(app, app.bk_bgm);
            app.sftKeyChg = (sbyte)3;
            app.sftKeyChg2 = (byte)0;
            if (app.title_jump != 0)
            {
                app.sftKeyChg2 = (byte)20;
                app.sync_time = (short)55;
                // -49 is the complement of 48, so this clears the 16 and 32 bits of mnuFlg.
                app.mnuFlg &= -49;
                app.map_rewrite_flg = (byte)1;
                app.scr_hensu[7] = 0;
            }
            this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
            app.title_jump = 0;
        }
        else
        {
            // With either flag set, the screen is not left. Instead the level-1 prompt opens with
            // button 1 highlighted.
            app.genCnt = (byte)1;
            app.genFlg = (sbyte)1;
            app.sftKeyChg = (sbyte)3;
            app.sftKeyChg2 = (byte)0;
        }
    }

    /// <summary>
    /// Draws the save screen each frame: the backdrop, details of the slot under menu_csr, the
    /// three slot entries, and then the dialog that matches sys_menu_pha.
    /// </summary>
    private void menu_save_draw(gameSystem.GameLib app)
    {
        this.snd_on_off_chk(app);
        // baseX moves with screen_ofx and baseY moves against screen_ofy, and the fixed offsets
        // below are relative to them.
        int baseX = 602 + this.screen_ofx;
        int baseY = -this.screen_ofy;
        __setColor(app, 16777215);
        this.setHutiColor(app, 0);
        if ((int)app.kakin_jump_flg != 0)
        {
            this.draw_ptn(app, 323, -this.screen_ofx - 235, -this.screen_ofy);
            this.setFont(0, gameSystem.KEY_DIR_18);
            this.drawString_sub(app, app.menu_title, -this.screen_ofx + 172, -this.screen_ofy + 9, 5);
            this.setFont(0, gameSystem.KEY_DIR_14);
        }
        this.draw_ptn(app, 431, baseX + 167, baseY);
        // A non-zero field 0 means the slot holds data, the same test menu_load_ctrl uses. The
        // number drawn joins field 7 shifted left by KEY_DIR_4 with field 6, each masked to 16
        // bits. Fields 2 to 4 go to time_draw.
        if ((int)app.sav_tmp_dat[(int)app.menu_csr][0] != 0)
        {
            __setColor(app, 16777215);
            this.draw_kazu(app, ((int)app.sav_tmp_dat[(int)app.menu_csr][7] & (int)ushort.MaxValue) << gameSystem.KEY_DIR_4 | (int)app.sav_tmp_dat[(int)app.menu_csr][6] & (int)ushort.MaxValue, 1, baseX + 321 - gameSystem.KEY_DIR_4, baseY + gameSystem.KEY_DIR_0);
            this.time_draw(app, 890, 478, (int)app.sav_tmp_dat[(int)app.menu_csr][2], (int)app.sav_tmp_dat[(int)app.menu_csr][3], (int)app.sav_tmp_dat[(int)app.menu_csr][4]);
            this.draw_ptn_sub(app, 135, baseX + 321, baseY + gameSystem.KEY_DIR_0 - 1, 80, 80, 0);
        }
        // Each of the three entries sits KEY_ALL_WORK_IDX lower than the one before, starting at y
        // 130. menu_csr marks the entry under the cursor.
        for (int address = 0; address < 3; ++address)
            this.save_item_draw(app, address, gameSystem.KEY_DIR_28, 130 + gameSystem.KEY_ALL_WORK_IDX * address, (int)app.menu_csr);
        if (app.sys_menu_pha == gameSystem.KEY_DIR_13)
        {
            // In the list phase, a dialog is drawn only when genCnt is exactly 1.
            if (app.genCnt == 0 || app.genCnt != 1)
                return;
            this.window_draw3(app, 80, 160, 800, 240, gameSystem.SYS_KEY_BUTTON_OFF);
            __setColor(app, 16777215);
            if (gameSystem.japan)
                this._drawStringWidthCenter("\u30BF\u30A4\u30C8\u30EB\u306B\u623B\u308A\u307E\u3059\u304B\uFF1F", 480, 188 + app.fonty);
            else
                this._drawStringWidthCenter("Return to title?", 480, 188 + app.fonty);
            // Buttons use images 283 and 284. The x value 280 + (1 - index) * 300 puts button 0 at
            // 580 and button 1 at 280. The selected button takes icade_col_par_get's colour only
            // while sys_save[KEY_DIR_19] is non-zero.
            for (int index = 0; index < 2; ++index)
            {
                int iconCol = 100;
                if (index == (int)app.genFlg && app.sys_save[gameSystem.KEY_DIR_19] != (byte)0)
                    iconCol = this.icade_col_par_get();
                this.draw_menu_icon_button(app, 283 + index, 280 + (1 - index) * 300, 260, 100, gameSystem.KEY_DIR_4 + index, 100, iconCol, 0, 0, 0, 0);
            }
        }
        else
        {
            if (app.sys_menu_pha == gameSystem.KEY_DIR_14)
            {
                this.window_draw3(app, 80, 160, 800, 240, gameSystem.SYS_KEY_BUTTON_OFF);
                __setColor(app, 16777215);
                string text;
                // An empty slot gets one question line. An occupied one gets a notice at y 188 and
                // an overwrite question at y 218. menu_sel + 1 shows the slot number counting from
                // one.
                if ((int)app.sav_tmp_dat[(int)app.menu_csr][0] == 0)
                {
                    text = gameSystem.japan ? "DATA." + (object)((int)app.menu_sel + 1) + "\u3078SAVE\u3057\u307E\u3059\u304B\uFF1F" : "Save to File " + (object)((int)app.menu_sel + 1) + "?";
                }
                else
                {
                    if (gameSystem.japan)
                    {
                        text = "DATA." + (object)((int)app.menu_sel + 1) + "\u306B\u306F\u30C7\u30FC\u30BF\u304C\u3042\u308A\u307E\u3059\u3002";
                        this._drawStringWidthCenter("\u4E0A\u66F8\u304DSAVE\u3057\u307E\u3059\u304B\uFF1F", 480, 218 + app.fonty);
                    }
                    else
                    {
                        text = "There is already data saved to File " + (object)((int)app.menu_sel + 1) + ".";
                        this._drawStringWidthCenter("Overwite?", 480, 218 + app.fonty);
                    }
                }
                this._drawStringWidthCenter(text, 480, 188 + app.fonty);
                for (int index = 0; index < 2; ++index)
                {
                    int iconCol = 100;
                    if (index == (int)app.selAsk && app.sys_save[gameSystem.KEY_DIR_19] != (byte)0)
                        iconCol = this.icade_col_par_get();
                    this.draw_menu_icon_button(app, 283 + index, 280 + (1 - index) * 300, 260, 100, gameSystem.KEY_DIR_4 + index, 100, iconCol, 0, 0, 0, 0);
                }
            }
            else if (app.sys_menu_pha == gameSystem.KEY_DIR_16)
            {
                this.window_draw3(app, 80, 160, 800, 240, gameSystem.SYS_KEY_BUTTON_OFF);
                __setColor(app, 16777215);
                if (gameSystem.japan)
                {
                    this._drawStringWidthCenter("Data." + (object)((int)app.menu_sel + 1) + "\u306BSAVE\u3067\u304D\u307E\u305B\u3093\u3067\u3057\u305F\uFF61", 480, 253 + app.fonty);
                    this._drawStringWidthCenter("\u7A7A\u304D\u5BB9\u91CF\u3084\u8A2D\u5B9A\u7B49\u3092\u3054\u78BA\u8A8D\u304F\u3060\u3055\u3044\u3002", 480, 283 + app.fonty);
                }
                else
                {
                    this._drawStringWidthCenter("Could not save to File " + (object)((int)app.menu_sel + 1) + ".", 480, 253 + app.fonty);
                    this._drawStringWidthCenter("Please check settings and available memory.", 480, 283 + app.fonty);
                }
                // The prompt image moves one pixel every 4 ticks and wraps after 5 steps. For
                // example, sysTim 13 gives 13 / 4 % 5 = 3, so y is 331.
                this.draw_ptn(app, 279, 790, 328 + app.sysTim / 4 % 5);
                this.sys_key_req(gameSystem.KEY_DIR_0, -this.screen_ofx, -this.screen_ofy, this.screen_width, this.screen_height, 1, 2);
            }
            else
            {
                // Any other phase, which includes the success phase, shows the saved message.
                this.window_draw3(app, 80, 160, 800, 240, gameSystem.SYS_KEY_BUTTON_OFF);
                __setColor(app, 16777215);
                string text = gameSystem.japan ? "Data." + (object)((int)app.menu_sel + 1) + "\u306BSAVE\u3057\u307E\u3057\u305F\uFF61" : "Saved to File " + (object)((int)app.menu_sel + 1) + ".";
                this._drawStringWidthCenter(text, 480, 268 + app.fonty);
                this.draw_ptn(app, 279, 790, 328 + app.sysTim / 4 % 5);
                this.sys_key_req(gameSystem.KEY_DIR_0, -this.screen_ofx, -this.screen_ofy, this.screen_width, this.screen_height, 1, 2);
            }
        }
    }

    /// <summary>
    /// Back-out handler for the save screen. From the list it restores the bk_* selection and
    /// closes the menu, and from the confirm dialog it returns to the list. In other phases it
    /// changes nothing except the cptDrw bit.
    /// </summary>
    private void menu_save_ret(gameSystem.GameLib app)
    {
        if (app.kakin_shop_flg == 2 || app.kakin_shop_flg == 3)
            app.cptDrw |= 67108864;
        if (app.sys_menu_pha == gameSystem.KEY_DIR_13)
        {
            app.selNum = app.bk_selNum;
            app.selVec = app.bk_selVec;
            app.selMax = app.bk_selMax;
            app.selXlen = app.bk_selXlen;
            app.selLoopMode = app.bk_selLoopMode;
            this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
            app.sub_cock_draw_cancel_flg = (byte)0;
            // The menu title is reset only when scut_save_flg is 0.
            if (app.scut_save_flg == (byte)0)
                app.menu_title = !gameSystem.japan ? "System" : "SYSTEM";
            // Shop state 2 becomes 1, and selSys, selGrp and selAsk are taken back from selEqu,
            // selUse and selSubMnu before kakin_sel_ctrl_init.
            if (app.kakin_shop_flg == 2)
            {
                app.kakin_shop_flg = (sbyte)1;
                app.sftKeyChg = (sbyte)3;
                app.sftKeyChg2 = (byte)0;
                app.review_flg = (sbyte)0;
                app.kakin_jump_flg = (sbyte)0;
                app.map_rewrite_flg = (byte)1;
                app.selSys = app.selEqu;
                app.selGrp = app.selUse;
                app.selAsk = app.selSubMnu;
                this.kakin_sel_ctrl_init(app, app.selGrp);
            }
            this.kill_menu();
        }
        else
        {
            if (app.sys_menu_pha != gameSystem.KEY_DIR_14)
                return;
            app.sys_menu_pha = gameSystem.KEY_DIR_13;
            if (app.clr_save_flg != (byte)0)
                app.sftKeyChg = (sbyte)9;
            app.sftKeyChg2 = (byte)0;
        }
    }

    /// <summary>
    /// Opens the load screen. The current selection fields are copied into bk_*, which the load ret
    /// and ctrl methods copy back on exit, so this copy must come first. The cursor starts on
    /// sys_save[4], and the slot entries are rebuilt.
    /// </summary>
    private void menu_load_init(gameSystem.GameLib app)
    {
        app.bk_selNum = app.selNum;
        app.bk_selVec = app.selVec;
        app.bk_selMax = app.selMax;
        app.bk_selXlen = app.selXlen;
        app.bk_selLoopMode = app.selLoopMode;
        app.menu_csr = app.sys_save[4];
        app.menu_idx_start = (byte)0;
        this.save_item_make(app);
        app.sftKeyChg = (sbyte)3;
        app.genFlg = (sbyte)0;
        app.selGrp = (byte)1;
        if (app.title_jump == 0)
        {
            // From inside the game the three load handlers are pushed as a menu. From the title,
            // gamPha 21 is set and menu_bup_img_set is called instead.
            this.add_menu(new gameSystem.Delegate(this.menu_load_ctrl), new gameSystem.Delegate(this.menu_load_draw), new gameSystem.Delegate(this.menu_load_ret));
            app.sub_cock_draw_cancel_flg = (byte)1;
        }
        else
        {
            app.sftKeyChg2 = (byte)0;
            app.gamPha = (sbyte)21;
            this.menu_bup_img_set(app);
        }
        app.menu_title = !gameSystem.japan ? "Load" : "LOAD";
        app.sys_menu_pha = gameSystem.KEY_DIR_9;
    }

    /// <summary>
    /// Handles one frame of load-screen input, with the same list and confirm phases and the same
    /// touch rules as menu_save_ctrl, but without a result phase.
    /// </summary>
    private void menu_load_ctrl(gameSystem.GameLib app)
    {
        int touchConfirm = 0;
        int phaseReset = 0;
        if (app.menu_act_time == 0 && app.title_menu_end_flg == 0)
        {
            if (app.sys_menu_pha == gameSystem.KEY_DIR_9)
            {
                if (app.genCnt == 0 && (app.selGrp != 0 || app.title_jump != 0))
                    app.menu_sel = this.menu_proc(app, app.menu_one_page_data, 3, 3, -1, -1, 95, 0, -1, app.cur_col, -1, gameSystem.USER_KEY_BUTTON_MAX, 3);
                else
                    app.menu_sel = -1;
                // Only a slot whose field 0 is non-zero opens the confirm dialog. Picking an empty
                // slot does nothing.
                if ((app.selGrp != 0 || app.title_jump != 0) && (app.menu_sel != -1 && ((int)app.joyTrg & 768) == 0) && app.sav_tmp_dat[(int)app.menu_sel][0] != (byte)0)
                {
                    app.selAsk = 0;
                    this.sel_ctrl_init(app, 1, app.selAsk, 2);
                    app.sys_menu_pha = gameSystem.KEY_DIR_10;
                    app.sftKeyChg2 = (byte)0;
                }
            }
            else if (app.sys_menu_pha == gameSystem.KEY_DIR_10)
            {
                if (((int)app.joyTrg & 196608) != 0)
                {
                    int keyIdx = get_sc_key_idx((long)((ulong)app.joyTrg & 196608UL)) - 4;
                    if (app.selAsk != keyIdx)
                    {
                        app.selAsk = keyIdx;
                        this.sel_ctrl_init(app, 1, app.selAsk, 2);
                        if (this.touch_mode == (byte)0)
                            this.snd_req_sub(app, gameSystem.KEY_DIR_1, 1);
                        else
                            touchConfirm = 1;
                    }
                    else
                        touchConfirm = 1;
                }
                else
                    app.selAsk = this.sel_ctrl(app);
                if (((int)app.joyTrg & 256) != 0)
                {
                    this.snd_req_sub(app, gameSystem.KEY_DIR_3, 1);
                    app.sys_menu_pha = gameSystem.KEY_DIR_9;
                    phaseReset = 1;
                    app.sftKeyChg2 = (byte)0;
                }
                else if (((int)app.joyTrg & 1024) != 0 || touchConfirm != 0)
                {
                    this.snd_req_sub(app, 14, 1);
                    phaseReset = 1;
                    // Button 1 returns to the list. Any other answer loads the slot.
                    if (app.selAsk == 1)
                    {
                        app.sys_menu_pha = gameSystem.KEY_DIR_9;
                        app.sftKeyChg2 = (byte)0;
                    }
                    else
                    {
                        // Sound is stopped and images 1 to 3 are deleted before game_load.
                        app.sync_time = (short)55;
                        snd_stop(app, 0);
                        image_delete(app, 1);
                        image_delete(app, 2);
                        image_delete(app, 3);
                        // During a btl_jump with a non-zero btl_shouhi_agp_num, that count goes
                        // through sint_add on kakin_hensu and the whole array is written with
                        // data_idx_save_short. The count is then cleared so it is not passed
                        // again.
                        if (app.btl_jump != (byte)0 && app.btl_shouhi_agp_num != (byte)0)
                        {
                            this.sint_add(app, app.kakin_hensu, 0, (int)app.btl_shouhi_agp_num);
                            this.data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
                            app.btl_shouhi_agp_num = (byte)0;
                        }
                        this.game_load(app, app.menu_sel);
                        app.not_flip_cnt = (byte)1;
                        // A load started inside the game closes every menu. A load started from
                        // the title leaves the menus open.
                        if (app.title_jump == 0)
                            this.kill_menu_all();
                    }
                }
            }
        }
        // Leaving to the title takes two frames. The 256 press sets title_menu_end_flg, which
        // blocks input at the top. The next frame then restores the backed-up state and clears
        // both flags.
        if (app.title_jump == 0 || app.menu_act_time != 0)
            return;
        if ((int)app.title_menu_end_flg != 0)
        {
            app.selNum = app.bk_selNum;
            app.selVec = app.bk_selVec;
            app.selMax = app.bk_selMax;
            app.selXlen = app.bk_selXlen;
            app.selLoopMode = app.bk_selLoopMode;
            app.gamPha = app.bk_gamPha;
            this.bgm_req(app, app.bk_bgm);
            app.sftKeyChg = (sbyte)3;
            app.sftKeyChg2 = (byte)0;
            if (app.title_jump != 0)
            {
                // title_jump is known to be non-zero here, so sftKeyChg2 always ends at 7.
                app.sftKeyChg2 = (byte)0;
                app.sftKeyChg2 = (byte)7;
            }
            this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
            app.map_rewrite_flg = (byte)1;
            app.title_jump = 0;
            app.title_menu_end_flg = (byte)0;
        }
        else
        {
            // The first step needs the list phase, no prompt, no phase change this frame and the
            // 256 bit pressed.
            if (phaseReset != 0 || app.sys_menu_pha != gameSystem.KEY_DIR_9 || (app.genCnt != 0 || ((int)app.joyTrg & 256) == 0))
                return;
            this.snd_req_sub(app, gameSystem.KEY_DIR_3, 1);
            app.title_menu_end_flg = (byte)1;
            // sftKeyChg is set to 0 for the frame between the two steps, and the restore step then
            // sets it back to 3.
            app.sftKeyChg = (sbyte)0;
        }
    }

    /// <summary>
    /// Draws the load screen with the same backdrop, slot details and slot entries as
    /// menu_save_draw. A dialog appears only in the confirm phase.
    /// </summary>
    private void menu_load_draw(gameSystem.GameLib app)
    {
        this.snd_on_off_chk(app);
        int baseX = 602 + this.screen_ofx;
        int baseY = -this.screen_ofy;
        this.draw_ptn(app, 431, baseX + 167, baseY);
        if ((int)app.sav_tmp_dat[(int)app.menu_csr][0] != 0)
        {
            __setColor(app, 16777215);
            this.draw_kazu(app, ((int)app.sav_tmp_dat[(int)app.menu_csr][7] & (int)ushort.MaxValue) << gameSystem.KEY_DIR_4 | (int)app.sav_tmp_dat[(int)app.menu_csr][6] & (int)ushort.MaxValue, 1, baseX + 321 - gameSystem.KEY_DIR_4, baseY + gameSystem.KEY_DIR_0);
            this.time_draw(app, 890, 478, (int)app.sav_tmp_dat[(int)app.menu_csr][2], (int)app.sav_tmp_dat[(int)app.menu_csr][3], (int)app.sav_tmp_dat[(int)app.menu_csr][4]);
            this.draw_ptn_sub(app, 135, baseX + 321, baseY + gameSystem.KEY_DIR_0 - 1, 80, 80, 0);
        }
        for (int address = 0; address < 3; ++address)
            this.save_item_draw(app, address, gameSystem.KEY_DIR_28, 130 + gameSystem.KEY_ALL_WORK_IDX * address, (int)app.menu_csr);
        if (app.sys_menu_pha != gameSystem.KEY_DIR_10)
            return;
        this.window_draw3(app, 80, 160, 800, 240, gameSystem.SYS_KEY_BUTTON_OFF);
        __setColor(app, 16777215);
        // menu_sel + 1 gives the slot number counting from one.
        string text = !gameSystem.japan ? "Load File " + (object)((int)app.menu_sel + 1) + "?" : "DATA." + (object)((int)app.menu_sel + 1) + "\u3092LOAD\u3057\u307E\u3059\u304B\uFF1F";
        this._drawStringWidthCenter(text, 480, 188 + app.fonty);
        for (int index = 0; index < 2; ++index)
        {
            int iconCol = 100;
            if (index == (int)app.selAsk && app.sys_save[gameSystem.KEY_DIR_19] != (byte)0)
                iconCol = this.icade_col_par_get();
            this.draw_menu_icon_button(app, 283 + index, 280 + (1 - index) * 300, 260, 100, gameSystem.KEY_DIR_4 + index, 100, iconCol, 0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Back-out handler for the load screen. From the list it restores the bk_* selection, clears
    /// title_jump and closes the menu. From the confirm dialog it returns to the list, and in other
    /// phases it does nothing.
    /// </summary>
    private void menu_load_ret(gameSystem.GameLib app)
    {
        if (app.sys_menu_pha == gameSystem.KEY_DIR_9)
        {
            app.selNum = app.bk_selNum;
            app.selVec = app.bk_selVec;
            app.selMax = app.bk_selMax;
            app.selXlen = app.bk_selXlen;
            app.selLoopMode = app.bk_selLoopMode;
            this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
            app.title_jump = 0;
            app.sub_cock_draw_cancel_flg = (byte)0;
            app.menu_title = !gameSystem.japan ? "System" : "SYSTEM";
            this.kill_menu();
        }
        else
        {
            if (app.sys_menu_pha != gameSystem.KEY_DIR_10)
                return;
            app.sys_menu_pha = gameSystem.KEY_DIR_9;
        }
    }

    /// <summary>
    /// Opens the option screen. It resets the option cursor and selection fields, clears the three
    /// opt_sound_chg_flg entries, and either pushes the option handlers or, from the title, sets
    /// gamPha 19.
    /// </summary>
    private void menu_option_init(gameSystem.GameLib app)
    {
        this.sel_ctrl_init(app, 0, 0, gameSystem.KEY_DIR_3);
        app.selOptSta = 0;
        app.selOpt = 0;
        app.sftKeyChg = (sbyte)3;
        app.sftKeyChg2 = (byte)0;
        app.selGrp = (byte)4;
        app.selSubMnu = 0;
        app.genCnt = 0;
        app.selEqu = 0;
        for (int index = 0; index < 3; ++index)
            app.opt_sound_chg_flg[index] = (byte)0;
        if (app.title_jump == 0)
        {
            this.add_menu(new gameSystem.Delegate(this.menu_option_ctrl), new gameSystem.Delegate(this.menu_option_draw), new gameSystem.Delegate(this.menu_option_ret));
            app.sub_cock_draw_cancel_flg = (byte)1;
        }
        else
        {
            app.sftKeyChg2 = (byte)0;
            app.gamPha = (sbyte)19;
        }
        app.menu_title = !gameSystem.japan ? "Option" : "OPTION";
    }
}
