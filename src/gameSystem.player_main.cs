public partial class gameSystem
{
    /// <summary>
    /// Runs one call of player control. The result is 0, or 10 once the active character has been
    /// switched. Pending eat_keep messages are taken first, and this call does nothing else while
    /// any remain. The airship approach and some script states also end the call early. Otherwise,
    /// when the think step allows it, the method reads input, starts talks, events and menus, and
    /// moves the player (and a joined partner). Floor damage is checked at the end.
    /// </summary>
    private int gctrl_player_main(GameLib app)
    {
        int actNo = 0;
        int actTarget;
        // Entries are taken from the end of eat_keep_data, one per call, and the call returns at
        // once. For example, with eat_keep_max 2, row 1 is shown now and row 0 on the next call.
        // Column 1 holds a table index and column 0 picks the table: 0 means the item names,
        // anything else the skill names. Each table has a Japanese and an English version.
        if (app.eat_keep_max != 0)
        {
            app.scr_hensu[0x447] = 0;
            if (app.eat_keep_data[app.eat_keep_max - 1, 1] >= 0)
            {
                if (app.eat_keep_data[app.eat_keep_max - 1, 0] == 0)
                {
                    if (japan)
                    {
                        app.code_put_work_str[0] = item_nam_tbl[app.eat_keep_data[app.eat_keep_max - 1, 1]];
                    }
                    else
                    {
                        app.code_put_work_str[0] = e_item_nam_tbl[app.eat_keep_data[app.eat_keep_max - 1, 1]];
                    }
                }
                else if (japan)
                {
                    app.code_put_work_str[0] = skill_name_tbl[app.eat_keep_data[app.eat_keep_max - 1, 1]];
                }
                else
                {
                    app.code_put_work_str[0] = e_skill_name_tbl[app.eat_keep_data[app.eat_keep_max - 1, 1]];
                }
            }
            else
            {
                // A negative index in column 1 sends empty strings in both slots and sets
                // scr_hensu[0x447] to 1. A valid index leaves that value at 0.
                app.code_put_work_str[0] = string.Empty;
                app.code_put_work_str[1] = string.Empty;
                app.scr_hensu[0x447] = 1;
            }
            // Writing a code to scr_hensu[3] and then 1 to scr_hensu[0] is the same pair of writes
            // this method uses wherever it hands control to a numbered script step.
            app.eve_chr_num = 0;
            app.scr_hensu[3] = KEY_DIR_26;
            app.scr_hensu[0] = 1;
            app.eat_keep_max--;
            return 0;
        }
        // Keeps ply_next_pos_set_wait in 0..8 and counts it down by one. For example, 12 is first
        // cut to 8 and then becomes 7. A value of 1 becomes 0, and a negative value is reset to 0.
        if (app.ply_next_pos_set_wait > 8)
        {
            app.ply_next_pos_set_wait = 8;
        }
        if (app.ply_next_pos_set_wait > 0)
        {
            app.ply_next_pos_set_wait--;
        }
        if (app.ply_next_pos_set_wait < 0)
        {
            app.ply_next_pos_set_wait = 0;
        }
        bool eventStarted;
        int moveDir;
        int moveSpd;
        int prevAirShipOfy;
        int floorAtr;
        int result = 0;
        int slideMoved = 0;
        int talkIdx = -1;
        sbyte floorMoveFlg = 0;
        sbyte fallEventFlg = 0;
        sbyte pushMode = 0;
        sbyte slideMode = 0;
        actTarget = -1;
        // Counts every call that gets past the eat_keep queue. The input branch below compares it
        // with game_synch_timer_old.
        this.game_synch_timer++;
        app.map_top_obj_wind = 0;
        app.dmg_yuka_chk = 0;
        if (this.old_select_out_flg > 0)
        {
            this.old_select_out_flg = 0;
        }
        // Arms mag_trg_flg on the frame the select key is first pressed. On the first frame with
        // the key neither held nor triggered, it counts one completed press into mag_trg_cnt,
        // capped at 2. Two presses give 2, and a third still gives 2.
        if (((app.joyTrg | app.joy) & _KEY_DIR_SELECT) == 0L)
        {
            if (this.mag_trg_flg != 0)
            {
                this.mag_trg_flg = 0;
                this.mag_trg_cnt++;
                if (this.mag_trg_cnt > 1)
                {
                    this.mag_trg_cnt = 2;
                }
            }
        }
        else if ((app.joyTrg & _KEY_DIR_SELECT) != 0L)
        {
            this.mag_trg_flg = 1;
        }
        // chg_key_flgw acts as a countdown. chg_key_flg is cleared only when the countdown is 0
        // and neither chg_not_cnt nor last_sepa_cnt is pending. A negative countdown clears both
        // at once. The switch and split branches below reload it with 5 or 7.
        if (app.chg_key_flgw == 0L)
        {
            if ((app.chg_not_cnt == 0) && (app.last_sepa_cnt == 0))
            {
                app.chg_key_flg = 0L;
            }
        }
        else if (app.chg_key_flgw > 0L)
        {
            app.chg_key_flgw -= 1L;
        }
        else
        {
            app.chg_key_flgw = 0L;
            app.chg_key_flg = 0L;
        }
        // now_mov_flg counts down to 0, and negative values are reset to 0. While it is above 0,
        // the push check further down uses the shortest push limit.
        if (app.now_mov_flg > 0)
        {
            app.now_mov_flg--;
        }
        else
        {
            app.now_mov_flg = 0;
        }
        if (app.first_suberi_flg > 0)
        {
            app.first_suberi_flg -= 1;
        }
        // Both values are cleared on every call. move_masu_flg becomes 2 only when bits 2 and 0x80
        // of scr_hensu[0x59a] are both set. The same pair of bits later lets the partner walk
        // together with the player.
        app.chr_ind_spd = 0;
        app.move_masu_flg = 0;
        if (((app.scr_hensu[0x59a] & 2) != 0) && ((app.scr_hensu[0x59a] & 0x80) != 0))
        {
            app.move_masu_flg = 2;
        }
        if ((app.joy & _KEY_DIR_SELECT) == 0L)
        {
            app.select_cnt = 0;
        }
        // Runs a staged input lock. Stages 1 and 2 clear joy and joyTrg and move to the next
        // stage. Stage 3 clears them again and shows the carrying dialog once. Stage 4 or above
        // returns to 0 on the next call. A negative value counts up through the clearing path,
        // because it is also below 3.
        if (app.not_worp_dialog_flg != 0)
        {
            if (app.not_worp_dialog_flg < 4)
            {
                if (app.not_worp_dialog_flg < 3)
                {
                    app.joy = app.joyTrg = 0L;
                    app.not_worp_dialog_flg++;
                }
                else if (app.not_worp_dialog_flg == 3)
                {
                    app.joy = app.joyTrg = 0L;
                    app.not_worp_dialog_flg++;
                    if (japan)
                    {
                        dialog(app, "この先は、物を持ち上げている状態では進めません！");
                    }
                    else
                    {
                        dialog(app, "It is not possible to pass here\n when carrying something. ");
                    }
                }
            }
            else
            {
                app.not_worp_dialog_flg = 0;
            }
        }
        app.map_rewrite_flg = 1;
        if (app.last_sepa_cnt > 0)
        {
            app.last_sepa_cnt--;
        }
        if (app.ply_next_pos_wait > 0)
        {
            app.ply_next_pos_wait--;
        }
        // The active player's index comes from scr_hensu[0x59b] and is narrowed to sbyte. Every
        // per-character array below is indexed with plyIdx.
        app.plyIdx = (sbyte) app.scr_hensu[0x59b];
        // This is the default step length. Only the slide and push path below replaces it, with
        // the result of mov_srp_chk.
        int moveStep = KEY_DIR_3;
        // townFlg starts from town_in_flg and is forced to 1 when chk_ply_spc reports mode 0 or
        // mode 4. It is read only at the end of the method, where it stops magTrg from being set.
        int townFlg = app.town_in_flg;
        if ((chk_ply_spc(app, app.plyIdx, 0) != 0) || (chk_ply_spc(app, app.plyIdx, 4) != 0))
        {
            townFlg = 1;
        }
        // The method returns early while move_play_chk reports a scripted move. It also returns
        // early while a post-move event waits with one moving character and scr_msg_wait at 3.
        if (this.move_play_chk(app, app.plyIdx))
        {
            return result;
        }
        if (((app.move_aft_eve != -1) && (app.move_chr_cnt == 1)) && (app.scr_msg_wait == 3))
        {
            return result;
        }
        if (app.scr_flg[0x3b] != 0)
        {
            app.scr_flg[0x3b] = 0;
        }
        // A one-shot check, cleared at the end of this block. It finds the character under the
        // player. If that is the warp character, it records worp_hit_idx and searches again with
        // the extra flag to get the next character there. The result goes into now_hit_chr_num, so
        // the talk check below does not fire again for a character the player already stands on.
        if (app.ply_atr_now_eve_set_flg)
        {
            int hitChr = this.gctrl_chr_idx_search(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 4);
            if (hitChr == app.worp_chr_idx)
            {
                app.now_hit_worp_idx = (short) app.worp_hit_idx;
                hitChr = this.gctrl_chr_idx_search_sub(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 4, 1);
            }
            if (hitChr >= 0)
            {
                app.now_hit_chr_num = (short) hitChr;
                app.makParCnt = 0;
            }
            app.ply_atr_now_eve_set_flg = false;
        }
        // While the airship has a horizontal target or a vertical speed, this block owns the
        // player. Soft keys are cleared, the player is steered, and the method returns without
        // reading input.
        if (((app.air_ship_addy != 0) || (app.air_ship_obj_x != 0)) || (app.air_ship_obj_y != 0))
        {
            app.sftKeyChg = 0;
            app.sftKeyChg2 = 0;
            if (app.air_ship_obj_x != 0)
            {
                // The player moves at most KEY_DIR_3 per call toward air_ship_obj_x. Facing is set
                // to 2 when the target is at lower x and to 0 when it is at higher x. Once the gap
                // is no larger than one step, x snaps onto the target and the target is cleared.
                // For a gap of 2.5 steps, this takes three calls.
                int diffX = app.air_ship_obj_x - app.gchr_x[app.plyIdx];
                int distX = diffX;
                int newX;
                int stepX = KEY_DIR_3;
                if (distX < 0)
                {
                    distX *= -1;
                    stepX *= -1;
                    app.gchr_muki[app.plyIdx] = 2;
                }
                else if (distX > 0)
                {
                    app.gchr_muki[app.plyIdx] = 0;
                }
                if (distX <= KEY_DIR_3)
                {
                    newX = app.air_ship_obj_x;
                    app.air_ship_obj_x = 0;
                }
                else
                {
                    newX = app.gchr_x[app.plyIdx] + stepX;
                }
                // The position is written three ways at once: the drawn position, the object
                // position, and a 16.16 fixed-point copy shifted left by 16. This keeps fine
                // movement from drifting away from the grid position.
                app.gchr_x[app.plyIdx] = app.gchr_object_x[app.plyIdx] = (short) newX;
                app.ply_fmov_x[app.plyIdx] = newX << 0x10;
            }
            if (app.air_ship_obj_y != 0)
            {
                // This is the vertical version of the horizontal steering above. Facing 1 means
                // moving toward lower y and facing 3 toward higher y. The snap and clear rule is
                // the same.
                int diffY = app.air_ship_obj_y - app.gchr_y[app.plyIdx];
                int distY = diffY;
                int newY;
                int stepY = KEY_DIR_3;
                if (distY < 0)
                {
                    distY *= -1;
                    stepY *= -1;
                    app.gchr_muki[app.plyIdx] = 1;
                }
                else if (distY > 0)
                {
                    app.gchr_muki[app.plyIdx] = 3;
                }
                if (distY <= KEY_DIR_3)
                {
                    newY = app.air_ship_obj_y;
                    app.air_ship_obj_y = 0;
                }
                else
                {
                    newY = app.gchr_y[app.plyIdx] + stepY;
                }
                app.gchr_y[app.plyIdx] = app.gchr_object_y[app.plyIdx] = (short) newY;
                app.ply_fmov_y[app.plyIdx] = newY << 0x10;
            }
            // The height offset changes only after both targets are reached. At 0x60 it is clamped
            // and the vertical speed stops. A speed of -12, set by the landing key path below,
            // brings 0x60 (96) down to 0 in 8 calls.
            if ((app.air_ship_obj_x == 0) && (app.air_ship_obj_y == 0))
            {
                prevAirShipOfy = app.air_ship_ofy;
                app.air_ship_ofy += app.air_ship_addy;
                // On reaching 0, airship_oriru_chk decides the outcome. A zero result reloads the
                // speed with KEY_DIR_0. A nonzero result lands the airship: the speed stops, the
                // player faces 3, script code KEY_DIR_17 is requested, and the player's position
                // is copied to character 2 and to scr_hensu[0x5d]/[0x5e]. Then BGM, encounters and
                // image pattern 0x60 are reset.
                if (app.air_ship_ofy <= 0)
                {
                    app.air_ship_ofy = 0;
                    int landResult = this.airship_oriru_chk(app, 0);
                    if (landResult == 0)
                    {
                        app.air_ship_addy = KEY_DIR_0;
                    }
                    else
                    {
                        app.air_ship_addy = 0;
                        app.gchr_muki[app.plyIdx] = 3;
                        app.scr_hensu[3] = KEY_DIR_17;
                        app.scr_hensu[0] = 1;
                        app.scr_hensu[0x5d] = app.gchr_x[2] = app.gchr_x[app.plyIdx];
                        app.scr_hensu[0x5e] = app.gchr_y[2] = app.gchr_y[app.plyIdx];
                        this.map_bgm_req_set(app);
                        this.encounter_init(app);
                        app.image_ptn[0x60] = KEY_DIR_17;
                    }
                }
                else if (app.air_ship_ofy >= 0x60)
                {
                    app.air_ship_ofy = 0x60;
                    app.air_ship_addy = 0;
                }
                else if (prevAirShipOfy == 0)
                {
                    app.image_ptn[0x60] = KEY_DIR_16;
                }
            }
            return result;
        }
        // The default soft key layout is restored only when the player's 0xc00 flag bits are clear
        // and no auto-heal prompt is open.
        if (((app.gchr_flg[app.plyIdx] & 0xc00) == 0) && (app.heal_auto_pha == 0))
        {
            app.sftKeyChg = 2;
            app.sftKeyChg2 = 0;
            if (app.scr_flg[0x8a] != 0)
            {
                app.sftKeyChg2 = 5;
            }
        }
        // The mask -202 is ~0xC9. It ignores bits 0x01, 0x08, 0x40 and 0x80, the same bits the
        // movement reader treats as directions. Any other key, when route_ctrl_init(3) is nonzero,
        // stores joyTrg in next_key_trg and clears the tap-to-move target. The stored keys are fed
        // back into joy and joyTrg in the next block.
        if ((((app.joy | app.joyTrg) & -202L) != 0L) && (GSYS.route_ctrl_init(3) != 0))
        {
            app.next_key_trg = app.joyTrg;
            this.ply_next_pos_init(app);
        }
        // The rest of player control runs only when gctrl_gchr_think returns 0 and the player's HP
        // is above 0. Otherwise only the short branch at the end of the method runs.
        if ((this.gctrl_gchr_think(app, app.plyIdx, 1) == 0) && (app.gchr_hp[app.plyIdx] > 0))
        {
            if (app.next_key_trg != -1L)
            {
                app.joy = app.joyTrg = app.next_key_trg;
            }
            // next_key_trg is reset to -1 here whether or not it was replayed, so buffered keys
            // are used at most once.
            app.next_key_trg = -1L;
            if (app.scr_hensu[0x12b] == 0)
            {
                app.scr_hensu[0xfb] = app.gchr_x[app.plyIdx];
                app.scr_hensu[0xfc] = app.gchr_y[app.plyIdx];
            }
            // The mask -193 is ~0xC0. While ply_efe_cnt is negative, this clears the two walk bits
            // that the slide and partner code set with 192 (0xC0).
            if (app.ply_efe_cnt < 0)
            {
                app.gchr_flg[app.plyIdx] &= -193;
            }
            // Stores the player index plus one, so 0 can mean no player. Player 0 is stored as 1.
            app.scr_flg[10] = (sbyte) (1 + app.plyIdx);
            app.ply_fal_flg = 0;
            // A pending opening message ends this call. Value 1 requests script code 4. Any other
            // nonzero value requests code KEY_DIR_10 and runs eve_msg_go_chk first.
            if (app.iniMesFlg != 0)
            {
                if (app.iniMesFlg == 1)
                {
                    app.scr_hensu[3] = 4;
                }
                else
                {
                    app.scr_hensu[3] = KEY_DIR_10;
                    this.eve_msg_go_chk(app);
                }
                app.scr_hensu[0] = 1;
                app.iniMesFlg = 0;
                return result;
            }
            // floorMoveFlg records that a moving floor reports a positive distance for the player.
            // It later blocks the act-9 path in the switch-key branch and clears the second soft
            // key slot.
            if ((app.flo_idx_max > 0) && this.ply_status_chk(app, 2))
            {
                int floDis = this.mov_flo_dis_chk(app, app.plyIdx, 0, 0);
                if (floDis > 0)
                {
                    floorMoveFlg = 1;
                    app.sftKeyChg2 = 0;
                }
            }
            // ply_fal_flg was cleared at the start of this branch, so a nonzero value here was set
            // by one of the calls made since. In that case it is raised to 2, and the
            // SYS_KEY_BUTTON_ON bit is set unless bit 2 is already set. If not, a negative
            // moving-floor distance sets fallEventFlg, which starts act 11 further down.
            if (this.map_fal_chk(app, app.plyIdx) != 0)
            {
                if (app.ply_fal_flg != 0)
                {
                    app.ply_fal_flg = 2;
                    if ((app.scr_hensu[0x59a] & 2) == 0)
                    {
                        app.scr_hensu[0x59a] |= SYS_KEY_BUTTON_ON;
                    }
                }
                else if (this.mov_flo_dis_chk(app, app.plyIdx, 0, 0) < 0)
                {
                    fallEventFlg = 1;
                }
            }
            else if ((app.ply_fal_flg != 0) || ((app.ply_slw_cnt[app.plyIdx] <= 0) && (app.scr_flg[KEY_DIR_5] != 0)))
            {
                int offsetX = app.gchr_x[app.plyIdx] % KEY_DIR_3;
                int offsetY = app.gchr_y[app.plyIdx] % KEY_DIR_3;
                if (offsetX != 0)
                {
                    app.gchr_x[app.plyIdx] = app.gchr_object_x[app.plyIdx] -= (short) offsetX;
                }
                if (offsetY != 0)
                {
                    app.gchr_y[app.plyIdx] = app.gchr_object_y[app.plyIdx] -= (short) offsetY;
                }
            }
            if ((app.ply_slw_cnt[app.plyIdx] <= 0) && (app.scr_flg[KEY_DIR_5] != 0))
            {
                app.scr_flg[2] = 0;
            }
            // The previous worpWalk value is kept before this call may count it down.
            app.worpWalkOld = app.worpWalk;
            // Runs once per finished step, when bit 4 of player_walk_end_flg is set and no
            // character is being pushed. A forced walk counts down by one step. When
            // touch_mov_cel_chk hits, it is first cut to 2, so 5 becomes 1 at once.
            if ((app.pshChr == -1) && ((app.player_walk_end_flg & 4) != 0))
            {
                if (app.worpWalk != 0)
                {
                    if ((this.touch_mov_cel_chk(app, app.plyIdx, 0) != 0) && (app.worpWalk > 2))
                    {
                        app.worpWalk = 2;
                    }
                    app.worpWalk--;
                }
                app.player_walk_end_flg = 0;
                if (app.gchr_hp[app.plyIdx] <= 0)
                {
                    return result;
                }
                app.worp_on_flg = 0;
                // While ms_lock_cnt is positive, no touch contact is looked up. talk_chk mode 0
                // otherwise returns the character in the move direction.
                if (app.ms_lock_cnt > 0)
                {
                    talkIdx = -1;
                }
                else
                {
                    talkIdx = this.talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_move_muki[app.plyIdx], 0);
                    // Only indexes above 0 are filtered. Type 11 characters count only when
                    // scr_flg[KEY_DIR_25] is 2, and other types only when it is not 2. Characters
                    // with move type KEY_DIR_5 never count.
                    if (talkIdx > 0)
                    {
                        if ((app.scr_flg[KEY_DIR_25] != 2) && (app.gchr_char_type[talkIdx] == 11))
                        {
                            talkIdx = -1;
                        }
                        else if ((app.scr_flg[KEY_DIR_25] == 2) && (app.gchr_char_type[talkIdx] != 11))
                        {
                            talkIdx = -1;
                        }
                        else if (app.gchr_move_type[talkIdx] == KEY_DIR_5)
                        {
                            talkIdx = -1;
                        }
                    }
                }
                // Touch events fire once per contact. The warp character is dropped while
                // now_hit_worp_idx still equals worp_hit_idx, and now_hit_chr_num is dropped while
                // it is still the one touched. Each record is cleared once the current contact
                // stops matching it, so walking off and back on fires again.
                int hitIdx = talkIdx;
                if (talkIdx == app.worp_chr_idx)
                {
                    if (app.now_hit_worp_idx == app.worp_hit_idx)
                    {
                        talkIdx = -1;
                    }
                }
                else if ((hitIdx < 0) || (hitIdx != app.now_hit_chr_num))
                {
                    app.now_hit_worp_idx = -1;
                }
                if (talkIdx == app.now_hit_chr_num)
                {
                    talkIdx = -1;
                }
                else if (((hitIdx < 0) || (hitIdx != app.worp_chr_idx)) || (app.now_hit_worp_idx != app.worp_hit_idx))
                {
                    app.now_hit_chr_num = -1;
                }
                // bk_talk_id keeps the last character whose touch was handled. A repeat of the
                // same character, or a pair that swt_on_off_chr_chk reports, is suppressed. No
                // contact resets the record and makParCnt.
                if (talkIdx < 0)
                {
                    app.bk_talk_id = talkIdx;
                    app.makParCnt = 0;
                }
                else
                {
                    app.scr_move_flg = 4;
                    if ((talkIdx == app.bk_talk_id) || (this.swt_on_off_chr_chk(app, talkIdx, app.bk_talk_id) != 0))
                    {
                        talkIdx = -1;
                    }
                }
                if ((talkIdx != -1) && (talkIdx != app.bk_talk_id))
                {
                    app.bk_talk_id = talkIdx;
                    // A move-type-5 character whose image is not 8 starts no event; if its speed
                    // is positive, it sets flo_ply_sub_flg to 2 instead. A floor hit from
                    // map_floor_chk mode 2 also cancels the event. In both cases bk_talk_id is
                    // cleared so the same character can trigger again.
                    if ((app.gchr_move_type[talkIdx] == 5) && (app.gchr_image_num[talkIdx] != 8))
                    {
                        if (app.gchr_spd[talkIdx] > 0)
                        {
                            app.flo_ply_sub_flg = 2;
                        }
                        talkIdx = app.bk_talk_id = -1;
                    }
                    else if (this.map_floor_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 2) != 0)
                    {
                        talkIdx = app.bk_talk_id = -1;
                    }
                    else
                    {
                        app.scr_hensu[11] = (short) app.plyIdx;
                        // Move type KEY_DIR_4 goes straight to script code 0x3a with the character
                        // in scr_hensu[10]. Other types need Scr_event_go_chk to accept the event.
                        // If it does, message and map-name state is reset, and every character
                        // except the warp character is drawn toward the player by
                        // scr_eve_move_suikomi_req.
                        if (app.gchr_move_type[talkIdx] == KEY_DIR_4)
                        {
                            app.scr_hensu[10] = (short) talkIdx;
                            app.scr_hensu[3] = 0x3a;
                            app.scr_hensu[0] = 1;
                        }
                        else if (this.Scr_event_go_chk(app, (short) talkIdx))
                        {
                            app.msg_next_lock = 1;
                            app.ply_plt_cnt = 0;
                            app.map_name_pha = 0;
                            app.jidou_muki = -1;
                            if (talkIdx != app.worp_chr_idx)
                            {
                                this.scr_eve_move_suikomi_req(app, talkIdx, app.plyIdx);
                            }
                        }
                        else
                        {
                            talkIdx = app.bk_talk_id = -1;
                        }
                    }
                }
                else if (app.ply_fal_flg == 2)
                {
                    // The test (x & 5) == 4 means bit 4 is set and bit 1 is clear, or else bit 8
                    // is set. Act 9 then starts. talkIdx -2 keeps the talk and input block below
                    // from running, because that block requires exactly -1.
                    if (((app.scr_hensu[0x59a] & 5) == 4) || ((app.scr_hensu[0x59a] & 8) != 0))
                    {
                        ply_act_init(app, app.plyIdx, 9);
                        talkIdx = -2;
                    }
                }
                else
                {
                    // talk_chk mode 3 returns a floor attribute here, and the mask -32769
                    // (~0x8000) clears bit 0x8000 first. Values from 0 up to atrWlk[3] start act
                    // 11, or act 9 under the bit rule above when ply_fal_flg is 1. Values up to
                    // atrWlk[5] arm the slip keys unless spike_chk hits. An atrWlk entry of 0 or
                    // below disables its range.
                    floorAtr = this.talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 3);
                    app.gchr_flg[app.plyIdx] &= -32769;
                    if (floorAtr >= 0)
                    {
                        if ((app.atrWlk[3] > 0) && (floorAtr <= app.atrWlk[3]))
                        {
                            if (app.ply_fal_flg == 1)
                            {
                                if (((app.scr_hensu[0x59a] & 5) == 4) || ((app.scr_hensu[0x59a] & 8) != 0))
                                {
                                    ply_act_init(app, app.plyIdx, 9);
                                    talkIdx = -2;
                                }
                            }
                            else
                            {
                                ply_act_init(app, app.plyIdx, 11);
                                talkIdx = -2;
                            }
                        }
                        else if (((app.atrWlk[5] > 0) && (floorAtr <= app.atrWlk[5])) && !spike_chk(app))
                        {
                            srip_spc_key_set(app);
                        }
                    }
                    // Random encounters are checked only when no player act is running
                    // (ply_act_flg -1), and only on a finished step.
                    if (app.ply_act_flg == -1)
                    {
                        this.encounter_chk(app);
                    }
                }
                // Counts finished steps. On every fifth one the counter wraps to 0 and spc_key_set
                // runs with mode 2.
                app.not_srip_cnt++;
                if (app.not_srip_cnt > 4)
                {
                    app.not_srip_cnt = 0;
                    spc_key_set(app, 0L, 0, 2);
                }
                // Cobwebs are tested at the centre of the player's attribute box: the position
                // plus half its size on each axis.
                int bx = app.gchr_x[app.plyIdx] + (app.gchr_atr_size_x[app.plyIdx] / 2);
                int by = app.gchr_y[app.plyIdx] + (app.gchr_atr_size_y[app.plyIdx] / 2);
                this.cobweb_timer_chk(app, bx, by);
                this.boots_ctrl(app);
            }
            // A trace (KEY_DIR_SHARP bit) or a partner jump skips all input handling for this
            // call. ply_trace runs unless the KEY_DIR_20 bit is set. Next in line are a pending
            // fall event and then normal input, which needs talkIdx -1 and no map effect.
            if (((app.scr_hensu[0x59a] & KEY_DIR_SHARP) != 0) || (app.ply_sub_jmp_flg != 0))
            {
                if ((app.scr_hensu[0x59a] & KEY_DIR_20) == 0)
                {
                    this.ply_trace(app);
                    app.ply_buf_chk = 0;
                }
            }
            else if (fallEventFlg != 0)
            {
                app.chr_eve_pos_x = app.gchr_x[app.plyIdx];
                app.chr_eve_pos_y = app.gchr_y[app.plyIdx];
                this.ply_act_init(app, app.plyIdx, 11);
            }
            else if ((talkIdx == -1) && (app.map_effect_mode == 0))
            {
                // The facing lock left from the last talk is released before a new target is
                // looked up.
                if (app.gchr_talk_id != -1)
                {
                    app.gchr_talk_flg[app.gchr_talk_id] = -1;
                    app.gchr_talk_id = -1;
                }
                // The target is looked up first in the move direction. If nothing is found and the
                // player is not sliding, it is looked up again in the facing direction.
                // ship_btn_ctrl receives the target, or when there is none, the result of a mode
                // SYS_KEY_BUTTON_ON lookup.
                talkIdx = this.talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_move_muki[app.plyIdx], 1);
                if ((app.ply_srp_cnt == 0) && (talkIdx == -1))
                {
                    talkIdx = this.talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 1);
                }
                if (talkIdx == -1)
                {
                    this.ship_btn_ctrl(app, this.talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_move_muki[app.plyIdx], SYS_KEY_BUTTON_ON));
                }
                else
                {
                    this.ship_btn_ctrl(app, talkIdx);
                }
                if ((app.gchr_think_cnt[app.plyIdx] == 0) || (this.tnk_act_chk(app, app.plyIdx) && (app.pshChr == -1)))
                {
                    // While a looping move waits with scr_msg_wait 3, the select key only checks
                    // the touched character. If that is the looping character, its loop is ended.
                    if (((app.move_lop_chr >= 0) && (app.scr_msg_wait == 3)) && ((app.joyTrg & _KEY_DIR_SELECT) != 0L))
                    {
                        talkIdx = this.chr_touch_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]);
                        if (talkIdx == app.move_lop_chr)
                        {
                            this.move_lop_end_set(app, app.move_lop_chr);
                        }
                        app.genFlg = 0;
                    }
                    else if (((((app.scr_msg_wait == 0) && (app.play_lock_cnt == 0)) && (slideMode == 0)) && (app.ply_efe_cnt < 0)) && (pushMode == 0))
                    {
                        shared_data.sys_window_flg |= KEY_DIR_4;
                        // Catches up one extra tick when more than one tick passed since the last
                        // input frame. For example, old 10 and now 13 gives a gap of 3, so now
                        // becomes 14 and old is set to 14.
                        int synchDiff = (int) (this.game_synch_timer - this.game_synch_timer_old);
                        if (synchDiff > 1)
                        {
                            this.game_synch_timer++;
                        }
                        this.game_synch_timer_old = this.game_synch_timer;
                        app.genFlg = 0;
                        // For player 1, triggers in bits 0x3000000 also add _KEY_DIR_17 and reset
                        // ply_nor_skill_button, unless move_add_lock is set.
                        if (((app.plyIdx == 1) && ((app.joyTrg & 0x3000000L) != 0L)) && (app.move_add_lock == 0))
                        {
                            app.ply_nor_skill_button = 0;
                            app.joyTrg |= _KEY_DIR_17;
                        }
                        // With sys_save[KEY_DIR_1] at 0, bits 0x1000000 and 0x2000000 are removed
                        // from all four input words while 0x1000000 is held (the mask -50331649 is
                        // ~0x3000000). ply_up_cnt counts held frames. When it reaches KEY_DIR_8
                        // with scr_flg[KEY_DIR_25] at 0, bit 0x400000 is added once.
                        if (app.sys_save[KEY_DIR_1] == 0)
                        {
                            if ((((app.joy & 0x1000000L) != 0L) || ((app.joyTrg & 0x1000000L) != 0L)) || (((app.joyAddTrg & 0x1000000L) != 0L) || ((app.joyAdd & 0x1000000L) != 0L)))
                            {
                                app.joy &= -50331649L;
                                app.joyTrg &= -50331649L;
                                app.joyAddTrg &= -50331649L;
                                app.joyAdd &= -50331649L;
                                if (app.ply_up_cnt < KEY_DIR_8)
                                {
                                    app.ply_up_cnt++;
                                    if ((app.ply_up_cnt == KEY_DIR_8) && (app.scr_flg[KEY_DIR_25] == 0))
                                    {
                                        app.joy |= 0x400000L;
                                        app.joyTrg |= 0x400000L;
                                        app.joyAddTrg |= 0x400000L;
                                        app.joyAdd |= 0x400000L;
                                    }
                                }
                            }
                            else if (app.ply_up_cnt > 0)
                            {
                                app.ply_up_cnt = 0;
                                if (app.plyIdx == 0)
                                {
                                    app.joyTrg |= 0x1000000L;
                                    app.joy |= 0x1000000L;
                                }
                            }
                        }
                        else
                        {
                            // With sys_save[KEY_DIR_1] nonzero, there is no hold timing. 0x1000000
                            // is removed (mask ~0x1000000), then a 0x2000000 trigger is turned
                            // into 0x1000000, and otherwise a _KEY_DIR_14 trigger is turned into
                            // 0x400000.
                            app.joy &= -16777217L;
                            app.joyTrg &= -16777217L;
                            app.joyAddTrg &= -16777217L;
                            app.joyAdd &= -16777217L;
                            if ((app.joyTrg & 0x2000000L) != 0L)
                            {
                                app.joy |= 0x1000000L;
                                app.joyTrg |= 0x1000000L;
                                app.joyAddTrg |= 0x1000000L;
                                app.joyAdd |= 0x1000000L;
                            }
                            else if ((app.joyTrg & _KEY_DIR_14) != 0L)
                            {
                                app.joy |= 0x400000L;
                                app.joyTrg |= 0x400000L;
                                app.joyAddTrg |= 0x400000L;
                                app.joyAdd |= 0x400000L;
                            }
                        }
                        // For player 0, when scr_hensu[0x59a] has the KEY_DIR_0 bit, a select
                        // trigger loses bit 0x400 (mask ~0x400) and becomes a 0x1000000 trigger
                        // instead.
                        if (((app.plyIdx == 0) && ((app.joyTrg & _KEY_DIR_SELECT) != 0L)) && ((app.scr_hensu[0x59a] & KEY_DIR_0) != 0))
                        {
                            app.joyTrg &= -1025L;
                            app.joyTrg |= 0x1000000L;
                        }
                        // The mask -141557761 is ~0x8700000, the same bits the switch-key branch
                        // tests. When blocked, they are removed from the trigger and add words,
                        // but not from joy, and chg_not_cnt is set to 5. It is then decremented in
                        // the same call, so the bits are also removed for the next four calls
                        // before the count reaches 0.
                        if ((((app.scr_hensu[0x59a] & 0x4c) != 0) || (app.ply_act_flg == 3)) || ((app.ply_act_flg == 2) || (app.scr_flg[0x674] != 0)))
                        {
                            app.joyTrg &= -141557761L;
                            app.joyAddTrg &= -141557761L;
                            app.joyAdd &= -141557761L;
                            app.chg_not_cnt = 5;
                        }
                        if (app.chg_not_cnt > 0)
                        {
                            app.joyTrg &= -141557761L;
                            app.joyAddTrg &= -141557761L;
                            app.joyAdd &= -141557761L;
                        }
                        if (app.chg_not_cnt > 0)
                        {
                            app.chg_not_cnt--;
                        }
                        if (((app.movKey == 0) && (app.worpWalk == 0)) && ((app.joy & DEF_KEY_MOVE) == 0L))
                        {
                            shared_data.menuKeyChk = _KEY_DIR_SOFT1;
                        }
                        // While the map is zoomed (layer_zoom[1] not 1), a trigger in 0xc300 only
                        // resets the zoom to 100 and is removed (the mask -49921 is ~0xC300).
                        if ((this.layer_zoom[1] != 1f) && ((app.joyTrg & 0xc300L) != 0L))
                        {
                            this.efe_set(app, KEY_DIR_9, 3, 100, 0, 0);
                            this.pinch_flg = 0;
                            app.joyTrg &= -49921L;
                        }
                        // Handles the open auto-heal prompt. A joyCnt bit in 0xc0 toggles selAsk
                        // between 0 and 1. A trigger in 0x10500 confirms only in phase 1 without
                        // SOFT1. _KEY_DIR_4, or selAsk 0, heals: the phase becomes 3 for result 1,
                        // 4 for result 2, and 2 otherwise. The other choice, SOFT1, another phase,
                        // or _KEY_DIR_5 in phase 1, closes it with phase 0.
                        if (app.heal_auto_pha != 0)
                        {
                            if ((app.joyCnt & 0xc0L) != 0L)
                            {
                                this.snd_req_sub(app, KEY_DIR_1, 1);
                                app.selAsk = (app.selAsk + 1) & 1;
                            }
                            else if ((app.joyTrg & 0x10500L) != 0L)
                            {
                                if (((app.joyTrg & _KEY_DIR_SOFT1) == 0L) && (app.heal_auto_pha == 1))
                                {
                                    this.snd_req_sub(app, 14, 1);
                                    if (((app.joyTrg & _KEY_DIR_4) != 0L) || (app.selAsk == 0))
                                    {
                                        int healResult = this.hp_auto_heal(app);
                                        app.heal_auto_pha = 2;
                                        if (healResult == 1)
                                        {
                                            app.heal_auto_pha = 3;
                                        }
                                        else if (healResult == 2)
                                        {
                                            app.heal_auto_pha = 4;
                                        }
                                    }
                                    else
                                    {
                                        app.heal_auto_pha = 0;
                                    }
                                }
                                else
                                {
                                    this.snd_req_sub(app, KEY_DIR_3, 1);
                                    app.heal_auto_pha = 0;
                                }
                            }
                            else if ((app.heal_auto_pha == 1) && ((app.joyTrg & _KEY_DIR_5) != 0L))
                            {
                                this.snd_req_sub(app, 14, 1);
                                app.heal_auto_pha = 0;
                            }
                            // When the prompt closes, the default soft keys come back and
                            // ply_next_pos_wait is set to 5.
                            if (app.heal_auto_pha == 0)
                            {
                                app.sftKeyChg = 2;
                                if (app.scr_flg[0x8a] != 0)
                                {
                                    app.sftKeyChg2 = 5;
                                }
                                app.ply_next_pos_wait = 5;
                            }
                        }
                        else if ((((app.movKey == 0) && (app.ply_next_pos_x == -1)) && (app.ply_next_pos_y == -1)) && (((app.joy & _KEY_DIR_SOFT1) != 0L) || ((app.joyTrg & _KEY_DIR_SOFT1) != 0L)))
                        {
                            if ((app.joyTrg & _KEY_DIR_SOFT1) != 0L)
                            {
                                this.snd_req_sub(app, 14, 1);
                                app.mnuFlg = KEY_DIR_20;
                                app.sftKeyChg2 = 0;
                                app.sftKeyChg = 0;
                                app.scr_hensu[7] = 1;
                                app.selMnu = 0;
                                this.sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
                                app.scr_hensu[0x126] = app.gchr_object_x[app.plyIdx];
                                app.scr_hensu[0x127] = app.gchr_object_y[app.plyIdx];
                                app.scr_hensu[0x456] = app.gchr_muki[app.plyIdx];
                                app.cur_col = 0;
                                app.show_stat_sel = 0;
                                app.show_chr = 0;
                                app.show_skill_flg = 0;
                                app.show_chr_sel = 0;
                                app.sub_menu_flg = 0;
                                app.item_chg_flg = 0;
                                app.player_max = (sbyte) this.player_num_get(app);
                                app.map_name_pha = 0;
                                app.show_item_sel = 0;
                                app.show_quest_sel = 0;
                                app.jidou_muki = -1;
                                app.menu_act_time = -10;
                                // These four loops give menu_move_time[0..9] =
                                // 5,3,1,3,5,5,3,1,3,5. Each index's value is 5 minus twice its
                                // distance from the nearest end of its group.
                                for (int index = 0; index <= 2; index++)
                                {
                                    app.menu_move_time[index] = 5 - (index * 2);
                                }
                                for (int j = 4; j > 2; j--)
                                {
                                    app.menu_move_time[j] = 5 - ((4 - j) * 2);
                                }
                                for (int k = 5; k <= 7; k++)
                                {
                                    app.menu_move_time[k] = 5 - ((k - 5) * 2);
                                }
                                for (int m = 9; m > 7; m--)
                                {
                                    app.menu_move_time[m] = 5 - ((9 - m) * 2);
                                }
                                app.sub_cock_draw_cancel_flg = 0;
                                if (japan)
                                {
                                    app.menu_title = "MENU";
                                }
                                else
                                {
                                    app.menu_title = "Menu";
                                }
                                shared_data.key_spr_not_draw = 1;
                                this.cock_half_wait_init(app);
                                this.ply_next_pos_init(app);
                                this.sp_chr_save(app, app.scr_hensu[0x12b], app.scr_hensu[300]);
                            }
                        }
                        else if ((((app.movKey == 0) && (app.ply_next_pos_x == -1)) && (app.ply_next_pos_y == -1)) && ((app.joy & _KEY_DIR_2) != 0L))
                        {
                            // This second menu opens only on a trigger when scr_flg[KEY_DIR_3],
                            // scr_hensu[0x105] and btl_jump are all 0. It starts at selMnu 8 and
                            // resets every selection cursor before menu_save_init runs.
                            if (((((app.joyTrg & _KEY_DIR_2) != 0L) && (app.scr_flg[KEY_DIR_3] == 0)) && (app.scr_hensu[0x105] == 0)) && (app.btl_jump == 0))
                            {
                                this.snd_req_sub(app, 14, 1);
                                app.mnuFlg = KEY_DIR_SHARP;
                                app.sftKeyChg2 = 0;
                                app.scr_hensu[7] = 1;
                                app.scr_hensu[0x126] = app.gchr_object_x[app.plyIdx];
                                app.scr_hensu[0x127] = app.gchr_object_y[app.plyIdx];
                                app.scr_hensu[0x456] = app.gchr_muki[app.plyIdx];
                                app.selMnu = 8;
                                app.selSys = 0;
                                app.player_max = (sbyte) this.player_num_get(app);
                                app.map_name_pha = 0;
                                app.itemIdxSta = 0;
                                app.itemIdx = 0;
                                app.show_stat_sel = 0;
                                app.show_chr = 0;
                                app.selGrp = 0;
                                app.selCurPos = -1;
                                app.selCurSubPos = -1;
                                app.item_use_mode = 0;
                                app.use_item_num = -1;
                                app.use_item_chr = -1;
                                app.selEqu = 0;
                                app.selUse = 0;
                                app.selSubMnu = 0;
                                app.jidou_muki = -1;
                                app.menu_act_time = -1;
                                app.sub_cock_draw_cancel_flg = 0;
                                app.scut_save_flg = 1;
                                shared_data.key_spr_not_draw = 1;
                                this.cock_half_wait_init(app);
                                this.ply_next_pos_init(app);
                                this.menu_save_init(app);
                                app.sftKeyChg = 0;
                            }
                        }
                        else if (((((app.movKey == 0) && (app.ply_next_pos_x == -1)) && (app.ply_next_pos_y == -1)) && (app.sys_save[KEY_DIR_17] != 0)) && (((app.joy & _KEY_DIR_3) != 0L) || this.hp_history_btn_chk()))
                        {
                            if (((app.joyTrg & _KEY_DIR_3) != 0L) || this.hp_history_btn_chk())
                            {
                                if (app.heal_auto_pha == 0)
                                {
                                    this.snd_req_sub(app, 14, 1);
                                    app.heal_auto_pha = 1;
                                    app.selAsk = 0;
                                    this.ply_next_pos_init(app);
                                    app.sftKeyChg = 3;
                                    app.sftKeyChg2 = 0;
                                    app.map_name_pha = 0;
                                }
                            }
                        }
                        else if ((((app.movKey == 0) && (app.ply_next_pos_x == -1)) && (app.ply_next_pos_y == -1)) && ((app.joy & _KEY_DIR_21) != 0L))
                        {
                            if ((app.joyTrg & _KEY_DIR_21) != 0L)
                            {
                                this.ply_next_pos_init(app);
                            }
                        }
                        else if ((((app.movKey == 0) && ((app.scr_hensu[0x59a] & 1) == 0)) && ((app.scr_hensu[0x10d] >= 0) && (app.scr_hensu[0x10d] < 2))) && (((app.scr_hensu[270] >= 0) && (app.scr_hensu[270] < 2)) && ((app.ply_fal_flg != 2) && (app.last_sepa_cnt == 0))) && (((app.joyAddTrg | app.joyAdd) & 0x400000L) == 0x400000L))
                        {
                            if (((app.scr_hensu[0x59a] & 2) != 0) && (this.chr_dis_get(app, app.plyIdx, app.ply_sub_num, 0) < 60))
                            {
                                app.scr_hensu[0x59a] &= -3;
                                app.ply_sub_mov_flg = 0;
                                this.ply_buf_chg(app, app.gchr_object_x[app.plyIdx], app.gchr_object_y[app.plyIdx], 0);
                                app.last_sepa_cnt = 7;
                                this.snd_req_sub(app, 14, 1);
                            }
                            else if ((app.scr_hensu[0x59a] & 2) == 0)
                            {
                                this.ply_act_init(app, app.plyIdx, 8);
                                app.gchr_muki[app.ply_sub_num] = 3;
                                app.last_sepa_cnt = 7;
                                this.snd_req_sub(app, 14, 1);
                            }
                            app.chg_key_flg = 0L;
                            app.chg_key_flgw = 7L;
                        }
                        else if ((app.movKey == 0) && ((app.joyTrg & _KEY_DIR_MENU) != 0L))
                        {
                            this.snd_req_sub(app, KEY_DIR_1, 1);
                            app.magSelFlg = 1;
                            this.ply_efe_draw_clr(app);
                            app.map_name_pha = 0;
                            app.sftKeyChg = 3;
                            app.sftKeyChg2 = 0;
                            shared_data._selNum = -1;
                            shared_data.syswindow_key_on_wait = 1;
                            shared_data.sys_window_flg &= -17;
                        }
                        else if ((((app.movKey == 0) && (app.ply_next_pos_x == -1)) && (app.ply_next_pos_y == -1)) && ((app.joy & 0x200L) != 0L))
                        {
                            if ((app.joyTrg & 0x200L) != 0L)
                            {
                                // Bit 0x200 zooms when scr_hensu[0x12b] is nonzero. The rate is
                                // 0.5 for zoom limit 10, and otherwise 1 - 0.05 * limit: a limit
                                // of 4 gives 0.8, so 80 is passed to efe_set. Pressing again while
                                // zoomed goes back to 100. When scr_hensu[0x12b] is 0, the game
                                // phase is saved and effect 14 moves to phase KEY_DIR_28 when it
                                // ends.
                                if (app.scr_hensu[0x12b] != 0)
                                {
                                    int zoomLimit = this.map_zoom_limit_chk(app);
                                    float zoomRate = (zoomLimit != 10) ? (1f - (zoomLimit * 0.05f)) : 0.5f;
                                    this.pinch_flg = 0;
                                    if (this.layer_zoom[1] == 1f)
                                    {
                                        this.efe_set(app, KEY_DIR_9, 3, (int) (100f * zoomRate), 0, 0);
                                    }
                                    else
                                    {
                                        this.efe_set(app, KEY_DIR_9, 3, 100, 0, 0);
                                    }
                                    if ((app.ply_next_pos_x != -1) || (app.ply_next_pos_y != -1))
                                    {
                                        this.ply_next_pos_init(app);
                                    }
                                }
                                else
                                {
                                    this.snd_req_sub(app, 14, 1);
                                    this.efe_set(app, 14, 5, 0, 0, 0);
                                    app.efe_end_next_pha = KEY_DIR_28;
                                    app.bk_gamPha = app.gamPha;
                                    app.jidou_muki = -1;
                                }
                            }
                        }
                        else if (((app.movKey == 0) && (app.worpWalk == 0)) && ((app.last_sepa_cnt == 0) && (((app.joyAddTrg & 141557760L) == _KEY_DIR_8) || ((app.joyAddTrg & 141557760L) == _KEY_DIR_9) || ((app.joyAddTrg & 141557760L) == _KEY_DIR_15))))
                        {
                            app.chg_key_flg = 0L;
                            app.chg_key_flgw = 5L;
                            if ((((app.scr_hensu[0x59a] & USER_KEY_BUTTON_MAX) == 0) && ((app.scr_hensu[0x10d] >= 0) && (app.scr_hensu[0x10d] < 2))) && (((app.scr_hensu[270] >= 0) && (app.scr_hensu[270] < 2)) && (app.scr_flg[0x674] == 0)))
                            {
                                // A 0x400000 trigger under the bit-4/bit-8 rule starts act 9,
                                // unless a moving floor is under the player. Switching needs bit 1
                                // clear. Player 0 needs _KEY_DIR_9, player 1 needs _KEY_DIR_8, and
                                // _KEY_DIR_15 works for either. After ply_main_chg, sp_chr_save is
                                // skipped when continue_flg is 2, which gets a longer cooldown
                                // instead. All four input words are cleared, and the result is 10.
                                if (((app.joyTrg & 0x400000L) != 0L) && (((app.scr_hensu[0x59a] & 5) == 4) || ((app.scr_hensu[0x59a] & 8) != 0)))
                                {
                                    if (floorMoveFlg == 0)
                                    {
                                        app.last_sepa_cnt = 6;
                                        ply_act_init(app, app.plyIdx, 9);
                                        this.snd_req_sub(app, 14, 1);
                                        app.joyTrg = app.joy = app.joyAdd = app.joyAddTrg = 0L;
                                    }
                                }
                                else if ((app.scr_hensu[0x59a] & 1) == 0)
                                {
                                    if (((app.plyIdx == 0) && ((app.joyAddTrg & _KEY_DIR_9) != 0L)) || (((app.plyIdx == 1) && ((app.joyAddTrg & _KEY_DIR_8) != 0L)) || ((app.joyAddTrg & _KEY_DIR_15) != 0L)))
                                    {
                                        app.last_sepa_cnt = 6;
                                        this.ply_main_chg(app);
                                        if (app.continue_flg != 2)
                                        {
                                            this.sp_chr_save(app, app.scr_hensu[0x12b], app.scr_hensu[300]);
                                        }
                                        else
                                        {
                                            app.last_sepa_cnt = KEY_DIR_8;
                                        }
                                        app.joyTrg = app.joy = app.joyAdd = app.joyAddTrg = 0L;
                                        this.snd_req_sub(app, 14, 1);
                                        result = 10;
                                    }
                                }
                            }
                        }
                        else if ((app.movKey == 0) && (((app.joyTrg & 0x23000000L) != 0L) || (((app.joy & _KEY_DIR_SELECT) != 0L) || ((((app.ply_next_talk_id != -1) && (app.ply_next_talk_id == talkIdx)) && (((app.gchr_x[app.plyIdx] % 60) == 0) && ((app.gchr_y[app.plyIdx] % 60) == 0))) || ((app.magTrg != 0) || (app.mag_atk_cnt != 0))))))
                        {
                            if (this.layer_zoom[1] != 1f)
                            {
                                this.efe_set(app, KEY_DIR_9, 3, 100, 0, 0);
                                this.pinch_flg = 0;
                                if ((app.ply_next_pos_x != -1) || (app.ply_next_pos_y != -1))
                                {
                                    this.ply_next_pos_init(app);
                                }
                            }
                            else
                            {
                                eventStarted = false;
                                app.genFlg = 1;
                                app.chg_key_flg = 0L;
                                app.chg_key_flgw = 5L;
                                if ((app.joyTrg & 0x1000000L) != 0L)
                                {
                                    // Only player 0 can target a character with a 0x1000000
                                    // trigger. Types 3 and 8 qualify, and type 1 qualifies only
                                    // with flag bit 8 clear and gchr_dmg -1. The target is chosen
                                    // only when gchr_weight modulo 10 is positive.
                                    if (((talkIdx != -1) && (app.plyIdx == 0)) && ((app.gchr_char_type[talkIdx] == 3) || ((app.gchr_char_type[talkIdx] == 8) || (((app.gchr_char_type[talkIdx] == 1) && ((app.gchr_flg[talkIdx] & 8) == 0)) && (app.gchr_dmg[talkIdx] == -1)))))
                                    {
                                        if ((app.gchr_weight[talkIdx] % 10) > 0)
                                        {
                                            actTarget = talkIdx;
                                            eventStarted = false;
                                        }
                                    }
                                }
                                else if (((app.joyNowTrg & _KEY_DIR_SELECT) != 0L) || ((app.ply_next_talk_id != -1) && (app.ply_next_talk_id == talkIdx)))
                                {
                                    app.jidou_muki = -1;
                                    if ((talkIdx != -1) && (app.scr_flg[KEY_DIR_25] == 0))
                                    {
                                        app.scr_hensu[11] = (short) app.plyIdx;
                                        eventStarted = this.Scr_event_go_chk(app, (short) talkIdx);
                                        if (eventStarted)
                                        {
                                            app.genFlg = 0;
                                            app.gchr_talk_id = talkIdx;
                                            // talk_dir_chk gives the talker's direction, and the
                                            // player turns the opposite way: (d + 2) & 3, so 1
                                            // becomes 3. When it returns -1 and the player's move
                                            // direction differs from its facing, the facing is
                                            // computed from the two positions with move_muki_get.
                                            app.gchr_talk_flg[talkIdx] = (sbyte) this.talk_dir_chk(app, talkIdx, app.plyIdx);
                                            if (app.gchr_talk_flg[talkIdx] != -1)
                                            {
                                                app.gchr_muki[app.plyIdx] = (sbyte) ((app.gchr_talk_flg[talkIdx] + 2) & 3);
                                            }
                                            else if (app.gchr_move_muki[app.plyIdx] != app.gchr_muki[app.plyIdx])
                                            {
                                                sbyte talkMuki = this.move_muki_get(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_x[talkIdx], app.gchr_y[talkIdx]);
                                                app.gchr_move_muki[app.plyIdx] = app.gchr_muki[app.plyIdx] = talkMuki;
                                            }
                                            app.map_name_pha = 0;
                                        }
                                    }
                                    else if (app.scr_hensu[0x12b] == 0)
                                    {
                                        if (app.scr_flg[KEY_DIR_25] == 0)
                                        {
                                            talkIdx = this.talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_move_muki[app.plyIdx], SYS_KEY_BUTTON_ON);
                                            if ((talkIdx == 2) && (app.scr_flg[0x3a] != 0))
                                            {
                                                app.scr_hensu[3] = KEY_DIR_16;
                                                app.scr_hensu[0] = 1;
                                                app.air_ship_ofy = 0;
                                                app.air_ship_addy = KEY_DIR_0;
                                                app.jidou_muki = -1;
                                            }
                                        }
                                        else if (app.scr_flg[KEY_DIR_25] == 1)
                                        {
                                            if (this.ship_oriru_chk(app) != 0)
                                            {
                                                app.scr_hensu[3] = KEY_DIR_15;
                                                app.scr_hensu[0] = 1;
                                                app.scr_hensu[0xfd] = app.gchr_x[1] = app.gchr_x[app.plyIdx];
                                                app.scr_hensu[0xfe] = app.gchr_y[1] = app.gchr_y[app.plyIdx];
                                                app.jidou_muki = -1;
                                            }
                                        }
                                        else if (app.scr_flg[KEY_DIR_25] == 2)
                                        {
                                            this.airship_ori_pos_hosei(app);
                                            app.air_ship_addy = -12;
                                            app.jidou_muki = -1;
                                        }
                                    }
                                }
                                // When no event started and the player is not falling, the action
                                // target is ply_act_num if positive. Otherwise it is the character
                                // picked above, or else the partner. An act starts only on a
                                // 0x1000000 trigger for a player other than 1, with no magic
                                // attack running, and only when ply_act_chk returns a positive
                                // act.
                                if (!eventStarted && (app.ply_fal_flg != 2))
                                {
                                    if (app.ply_act_num > 0)
                                    {
                                        actTarget = app.ply_act_num;
                                    }
                                    else if (actTarget < 0)
                                    {
                                        actTarget = app.ply_sub_num;
                                    }
                                    if ((((app.joyTrg & 0x1000000L) != 0L) && (app.plyIdx != 1)) && (app.mag_atk_cnt == 0))
                                    {
                                        actNo = this.ply_act_chk(app, actTarget);
                                        if (actNo > 0)
                                        {
                                            this.ply_act_init(app, actTarget, actNo);
                                        }
                                    }
                                    app.spCnt = 0;
                                }
                            }
                        }
                        else if ((app.gchr_flg[app.plyIdx] & SYS_KEY_BUTTON_MOVE_END) == 0)
                        {
                            app.genFlg = 1;
                            if (app.q_save_flg)
                            {
                                this.q_save(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx]);
                                app.q_save_flg = false;
                            }
                        }
                    }
                    else
                    {
                        app.genFlg = 1;
                        if (((app.gchr_flg[app.plyIdx] & 0xc00) == 0) && (app.play_lock_cnt == 0))
                        {
                            if ((slideMode == 0) || (app.ply_srp_cnt == 0))
                            {
                                if (((pushMode == 0) && (app.movKey == 0)) && app.q_save_flg)
                                {
                                    this.q_save(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx]);
                                    app.q_save_flg = false;
                                }
                            }
                        }
                    }
                    // genFlg 1 means the player may move this call. The base speed KEY_DIR_3 is
                    // doubled by speed_max_chk, but not while joined with bit 0x80, in a forced
                    // walk, under a script lock, or while pushing. A vehicle state replaces the
                    // speed: KEY_DIR_18, or KEY_DIR_3 when its low byte is 1.
                    if (app.genFlg == 1)
                    {
                        app.gchr_think_cnt[app.plyIdx] = 0;
                        moveDir = -1;
                        moveSpd = KEY_DIR_3;
                        if (((app.scr_hensu[0x59a] & 2) == 0) || ((app.scr_hensu[0x59a] & 0x80) == 0))
                        {
                            if (((app.worpWalk == 0) && !this.Scr_lock_chk(app)) && ((app.pshChr == -1) && (this.speed_max_chk(app) != 0)))
                            {
                                moveSpd *= 2;
                            }
                        }
                        if (app.scr_flg[KEY_DIR_25] != 0)
                        {
                            moveSpd = KEY_DIR_18;
                            if ((app.sys_save[KEY_DIR_12] & KEY_DIR_3) != 0)
                            {
                                moveSpd = KEY_DIR_18;
                            }
                            if ((app.scr_flg[KEY_DIR_25] & 0xff) == 1)
                            {
                                moveSpd = KEY_DIR_3;
                            }
                        }
                        if (slideMode == 0)
                        {
                            app.ply_srp_cnt = 0;
                        }
                        // A forced walk keeps moving in the facing direction, and joy_wait is
                        // raised to at least 3.
                        if (app.worpWalk != 0)
                        {
                            moveDir = app.gchr_muki[app.plyIdx];
                            if (app.joy_wait < 3L)
                            {
                                app.joy_wait = 3L;
                            }
                        }
                        else if (app.play_lock_cnt == 0)
                        {
                            if ((slideMode == 0) || (app.ply_srp_cnt == 0))
                            {
                                if (((pushMode == 0) && (app.movKey == 0)) && ((this.pinch_flg == 0) && ((app.joy & 0x3400L) == 0L)))
                                {
                                    int newKeys;
                                    app.itemIdx = app.itemIdxSta = 0;
                                    app.player_walk_end_flg_bk = 0;
                                    this.chk_ply_spc_ctrl(app);
                                    shared_data.sys_window_flg |= KEY_DIR_4;
                                    if (app.sys_save[KEY_DIR_16] != 0)
                                    {
                                        // newKeys holds only the direction bits pressed since the
                                        // last read, that is, set in joy but not in mov_joy_old.
                                        // In the second branch, touch_pos_chg_key may then turn a
                                        // touch into key bits.
                                        newKeys = (int) ((app.joy ^ app.mov_joy_old) & app.joy & DEF_KEY_MOVE);
                                    }
                                    else
                                    {
                                        newKeys = (int) ((app.joy ^ app.mov_joy_old) & app.joy & DEF_KEY_MOVE);
                                        this.touch_pos_chg_key(app, ref newKeys, moveSpd);
                                        if ((app.ply_next_pos_x != -1) || (app.ply_next_pos_y != -1))
                                        {
                                            app.jidou_muki = -1;
                                        }
                                    }
                                    // A new direction or touch while zoomed is not used. Input is
                                    // cleared, the zoom resets to 100, and the tap target is
                                    // dropped.
                                    if (((newKeys != 0) || ((app.sys_save[KEY_DIR_16] == 0) && (this.touch_pos_x[0] != -1))) && (this.layer_zoom[1] != 1f))
                                    {
                                        newKeys = 0;
                                        app.joy = 0L;
                                        this.efe_set(app, KEY_DIR_9, 3, 100, 0, 0);
                                        this.pinch_flg = 0;
                                        if ((app.ply_next_pos_x != -1) || (app.ply_next_pos_y != -1))
                                        {
                                            this.ply_next_pos_init(app);
                                        }
                                    }
                                    else if ((((newKeys & DEF_KEY_MOVE) == 0L) && ((app.joy & DEF_KEY_MOVE) != 0L)) && ((app.mov_joy_old & DEF_KEY_MOVE) == (app.joy & DEF_KEY_MOVE)))
                                    {
                                        moveDir = app.mov_vec;
                                    }
                                    else
                                    {
                                        // Held pairs give diagonals: 0x40 with 0x01 is 4, 0x80
                                        // with 0x01 is 5, 0x80 with 0x08 is 6, and 0x40 with 0x08
                                        // is 7. Otherwise a newly pressed single key gives 0x40 as
                                        // 0, 0x01 as 1, 0x80 as 2 and 0x08 as 3. For example,
                                        // holding 0x40 and then pressing 0x01 gives 4.
                                        int heldKeys = (int) (((app.mov_joy_old & app.joy) | newKeys) & DEF_KEY_MOVE);
                                        if (((heldKeys & 0x80L) != 0L) && ((heldKeys & 1L) != 0L))
                                        {
                                            moveDir = 5;
                                        }
                                        else if (((heldKeys & 0x80L) != 0L) && ((heldKeys & 8L) != 0L))
                                        {
                                            moveDir = 6;
                                        }
                                        else if (((heldKeys & 0x40L) != 0L) && ((heldKeys & 1L) != 0L))
                                        {
                                            moveDir = 4;
                                        }
                                        else if (((heldKeys & 0x40L) != 0L) && ((heldKeys & 8L) != 0L))
                                        {
                                            moveDir = 7;
                                        }
                                        else if ((newKeys & 0x80L) != 0L)
                                        {
                                            moveDir = 2;
                                        }
                                        else if ((newKeys & 0x40L) != 0L)
                                        {
                                            moveDir = 0;
                                        }
                                        else if ((newKeys & 1L) != 0L)
                                        {
                                            moveDir = 1;
                                        }
                                        else if ((newKeys & 8L) != 0L)
                                        {
                                            moveDir = 3;
                                        }
                                        // Quick save runs after movement stops. A frame with a
                                        // direction sets the wait to 1. The first idle frame
                                        // brings it to 0, and the second saves with mode 3 if
                                        // scr_hensu[0x105] is 0.
                                        if (moveDir == -1)
                                        {
                                            if (this.game_q_save_wait > 0L)
                                            {
                                                this.game_q_save_wait--;
                                            }
                                            else if ((this.game_q_save_flg > 0L) && (app.scr_hensu[0x105] == 0))
                                            {
                                                this.game_q_save_flg = 0L;
                                                this.game_save(app, this.now_get_game_time(app), 3);
                                            }
                                        }
                                        else
                                        {
                                            this.game_q_save_flg++;
                                            this.game_q_save_wait = 1L;
                                        }
                                    }
                                    if (moveDir == -1)
                                    {
                                        // When the edge logic found no direction, key_vect_get
                                        // reads one from the whole joy word. The keys and
                                        // direction are kept for the next call's comparison.
                                        moveDir = this.key_vect_get(app.joy);
                                    }
                                    app.mov_joy_old = (int) app.joy;
                                    app.mov_vec = moveDir;
                                }
                            }
                        }
                        // With sys_save[KEY_DIR_ANA_ALL2] set, the last stored direction
                        // (jidou_muki) keeps the player moving when no key is read. The many
                        // branches that set it to -1 stop this.
                        if ((moveDir == -1) && (app.sys_save[KEY_DIR_ANA_ALL2] != 0))
                        {
                            moveDir = app.jidou_muki;
                        }
                        if (moveDir >= 0)
                        {
                            if (app.scr_flg[KEY_DIR_4] != 0)
                            {
                                app.movKey = 1;
                            }
                            app.ply_srp_flg = 0;
                            // While falling, a diagonal is cut to a straight direction by
                            // subtracting 4, so 6 becomes 2. Script code KEY_DIR_MENU or
                            // ply_ent_flg cancels the move in every case.
                            if (app.ply_fal_flg == 2)
                            {
                                if (moveDir > 3)
                                {
                                    moveDir -= 4;
                                }
                                if ((app.scr_hensu[3] == KEY_DIR_MENU) || (app.ply_ent_flg != 0))
                                {
                                    moveDir = -1;
                                }
                            }
                            else if ((app.scr_hensu[3] == KEY_DIR_MENU) || (app.ply_ent_flg != 0))
                            {
                                moveDir = -1;
                            }
                            else if (app.gchr_move_muki[app.plyIdx] != moveDir)
                            {
                                // A diagonal faces along its 0x40/0x80 part: 4 and 7 face 0, and 5
                                // and 6 face 2. When player_old_mov is 0, a change of direction
                                // only turns the player for this call, with no step.
                                int faceMuki = moveDir;
                                if (moveDir > 3)
                                {
                                    switch (moveDir)
                                    {
                                        case 4:
                                            faceMuki = 0;
                                            break;

                                        case 5:
                                            faceMuki = 2;
                                            break;

                                        case 6:
                                            faceMuki = 2;
                                            break;

                                        case 7:
                                            faceMuki = 0;
                                            break;
                                    }
                                }
                                app.ply_fmov_muki[app.plyIdx] = app.gchr_move_muki[app.plyIdx] = (sbyte) moveDir;
                                app.gchr_muki[app.plyIdx] = (sbyte) faceMuki;
                                if (this.player_old_mov == 0)
                                {
                                    moveDir = -1;
                                    app.movKey = 0;
                                }
                            }
                            if (((app.sys_save[KEY_DIR_ANA_ALL2] != 0) && (app.ply_next_pos_x == -1)) && (app.ply_next_pos_y == -1))
                            {
                                app.jidou_muki = (sbyte) moveDir;
                            }
                        }
                        else
                        {
                            if ((app.movKey == 1) || (((slideMode != 0) && (app.ply_srp_cnt > 0)) || (pushMode != 0)))
                            {
                                app.gchr_flg[app.plyIdx] |= 192;
                                slideMoved = 1;
                                if (slideMode != 0)
                                {
                                    moveSpd = KEY_DIR_3;
                                    moveDir = app.gchr_move_muki[app.plyIdx];
                                    moveSpd *= 2;
                                    if (app.gchr_move_muki[app.plyIdx] <= 3)
                                    {
                                        // While sliding straight, the facing follows the move
                                        // direction unless the player already faces forward or
                                        // straight back, which is (d + 2) & 3.
                                        int backMuki = (sbyte) ((app.gchr_move_muki[app.plyIdx] + 2) & 3);
                                        if ((app.gchr_muki[app.plyIdx] != app.gchr_move_muki[app.plyIdx]) && (app.gchr_muki[app.plyIdx] != backMuki))
                                        {
                                            app.gchr_muki[app.plyIdx] = app.gchr_move_muki[app.plyIdx];
                                        }
                                    }
                                }
                                else
                                {
                                    moveDir = app.gchr_muki[app.plyIdx];
                                    moveSpd = KEY_DIR_3;
                                }
                                moveStep = this.mov_srp_chk(app, app.plyIdx, moveSpd, (slideMode != 0) ? ((short) 0) : ((short) 1));
                                moveSpd = moveStep;
                            }
                            app.gchr_stp_cnt[app.plyIdx] = 0;
                            app.ply_jmp_cnt = 0;
                        }
                        app.scr_hensu[0x5c] = app.gchr_muki[app.plyIdx];
                        if (moveDir >= 0)
                        {
                            if ((this.cobweb_ctrl_cnt > 0) && (this.cobweb_speed_down_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]) != -1))
                            {
                                // Cobwebs slow the player: an even speed is halved, and an odd
                                // speed is divided by 3 with integer division. For example, 6
                                // becomes 3, 9 becomes 3, and 7 becomes 2.
                                if (((moveSpd / 2) * 2) == moveSpd)
                                {
                                    moveSpd /= 2;
                                }
                                else
                                {
                                    moveSpd /= 3;
                                }
                            }
                            app.player_walk_end_flg = 1;
                            if ((app.ply_fal_flg == 0) && (slideMode == 0))
                            {
                                this.ply_pos_correct(app, app.plyIdx, moveSpd);
                            }
                            int oldX = app.gchr_x[app.plyIdx];
                            int oldY = app.gchr_y[app.plyIdx];
                            app.move_add_muki = (sbyte) moveDir;
                            int moveResult = this.gctrl_gchr_move(app, app.plyIdx, (sbyte) moveDir, (short) moveStep, 0, moveSpd, 1);
                            // After a move with result 0, staying in place triggers slip-key mode
                            // 4, and a change in x records the direction plus one for the wind
                            // effect.
                            if (moveResult == 0)
                            {
                                if ((app.gchr_x[app.plyIdx] == oldX) && (app.gchr_y[app.plyIdx] == oldY))
                                {
                                    spc_key_set(app, 0L, 0, 4);
                                }
                                if (app.gchr_x[app.plyIdx] != oldX)
                                {
                                    app.map_top_obj_wind_flg = (sbyte) (moveDir + 1);
                                }
                                if (app.scr_move_flg == 0)
                                {
                                    // Probes the tile ahead. The drawn position is set to the
                                    // object position and gchr_spd to a probe speed (KEY_DIR_SC_DN
                                    // for directions 6 and 7, KEY_DIR_18 otherwise), and talk_chk
                                    // mode 99 reads the attribute. The speed is restored at once,
                                    // and each branch below puts x and y back, so the probe
                                    // position never persists.
                                    if ((app.ply_fal_flg != 2) || (app.ply_act_flg == 11))
                                    {
                                        int saveSpd = app.gchr_spd[app.plyIdx];
                                        int saveX = app.gchr_x[app.plyIdx];
                                        app.gchr_x[app.plyIdx] = app.gchr_object_x[app.plyIdx];
                                        int saveY = app.gchr_y[app.plyIdx];
                                        app.gchr_y[app.plyIdx] = app.gchr_object_y[app.plyIdx];
                                        int checkDir = moveDir;
                                        int checkSpd;
                                        switch (app.move_add_muki)
                                        {
                                            case 6:
                                            case 7:
                                                checkSpd = app.gchr_spd[app.plyIdx] = (short) KEY_DIR_SC_DN;
                                                break;

                                            default:
                                                checkSpd = app.gchr_spd[app.plyIdx] = (short) KEY_DIR_18;
                                                break;
                                        }
                                        int hitAtr = this.talk_chk(app, app.plyIdx, app.gchr_object_x[app.plyIdx], app.gchr_object_y[app.plyIdx], (sbyte) checkDir, 99);
                                        app.gchr_spd[app.plyIdx] = (short) saveSpd;
                                        if (hitAtr >= 0)
                                        {
                                            // Pushing into an atrWlk[3] tile holds the player at
                                            // the position before the move. The limit is 1 while
                                            // now_mov_flg is active, otherwise 6 or 7, plus 10
                                            // with active slip keys, then doubled: 12 or 14
                                            // normally, 32 or 34 with slip keys. Below the limit
                                            // only the counter grows.
                                            if ((app.atrWlk[3] > 0) && (hitAtr <= app.atrWlk[3]))
                                            {
                                                int pushLimit;
                                                if (app.now_mov_flg > 0)
                                                {
                                                    pushLimit = 1;
                                                }
                                                else if (japan)
                                                {
                                                    pushLimit = 6;
                                                }
                                                else
                                                {
                                                    pushLimit = 7;
                                                }
                                                if (spc_key_info(app) != 0)
                                                {
                                                    pushLimit += 10;
                                                }
                                                app.gchr_x[app.plyIdx] = (short) oldX;
                                                app.gchr_y[app.plyIdx] = (short) oldY;
                                                app.ply_fmov_x[app.plyIdx] = oldX << 0x10;
                                                app.ply_fmov_y[app.plyIdx] = oldY << 0x10;
                                                pushLimit *= 2;
                                                if (app.ply_hit_mv_cnt < pushLimit)
                                                {
                                                    app.ply_hit_mv_cnt++;
                                                    // With slip keys active, a random roll or a count
                                                    // above 6 runs one slip-key step. If the slip keys
                                                    // are used up by it, 10 is taken off the counter,
                                                    // with a floor of 0: 8 becomes 0.
                                                    if ((app.ply_hit_mv_cnt > KEY_DIR_0) && ((srnd(app) & KEY_DIR_3) == 0))
                                                    {
                                                        if (spc_key_info(app) != 0)
                                                        {
                                                            spc_key_set(app, 0L, 0, 4);
                                                            if (spc_key_info(app) == 0)
                                                            {
                                                                app.ply_hit_mv_cnt -= 10;
                                                            }
                                                            if (app.ply_hit_mv_cnt < 0)
                                                            {
                                                                app.ply_hit_mv_cnt = 0;
                                                            }
                                                        }
                                                    }
                                                    else if ((app.ply_hit_mv_cnt > 6) && (spc_key_info(app) != 0))
                                                    {
                                                        spc_key_chk(app);
                                                        if (spc_key_info(app) == 0)
                                                        {
                                                            app.ply_hit_mv_cnt -= 10;
                                                        }
                                                        if (app.ply_hit_mv_cnt < 0)
                                                        {
                                                            app.ply_hit_mv_cnt = 0;
                                                        }
                                                    }
                                                    app.gchr_object_x[app.plyIdx] = (short) oldX;
                                                    app.gchr_object_y[app.plyIdx] = (short) oldY;
                                                }
                                                else
                                                {
                                                    // At the limit, the player is forced one double
                                                    // probe step through the blocking tile, with
                                                    // move_masu_flg set to 1 for that call only. The
                                                    // counter then resets.
                                                    app.gchr_object_x[app.plyIdx] = (short) oldX;
                                                    app.gchr_object_y[app.plyIdx] = (short) oldY;
                                                    int saveMasuFlg = app.move_masu_flg;
                                                    app.move_masu_flg = 1;
                                                    this.gctrl_gchr_move(app, app.plyIdx, (sbyte) checkDir, (short) (checkSpd * 2), 0, KEY_DIR_3, 1);
                                                    app.move_masu_flg = saveMasuFlg;
                                                    app.ply_hit_mv_cnt = 0;
                                                }
                                            }
                                            else if ((app.atrWlk[5] > 0) && (hitAtr <= app.atrWlk[5]))
                                            {
                                                // An atrWlk[5] tile arms the slip keys with the held
                                                // direction bits, unless they are already on or
                                                // spike_chk hits.
                                                if ((app.spc_key_on == 0) && !spike_chk(app))
                                                {
                                                    spc_key_set(app, app.joy & DEF_KEY_MOVE, 8, 1);
                                                }
                                                app.ply_hit_mv_cnt = 0;
                                                app.gchr_x[app.plyIdx] = (short) saveX;
                                                app.gchr_y[app.plyIdx] = (short) saveY;
                                            }
                                            else
                                            {
                                                app.ply_hit_mv_cnt = 0;
                                                app.gchr_x[app.plyIdx] = (short) saveX;
                                                app.gchr_y[app.plyIdx] = (short) saveY;
                                            }
                                        }
                                        else
                                        {
                                            app.ply_hit_mv_cnt = 0;
                                            app.gchr_x[app.plyIdx] = (short) saveX;
                                            app.gchr_y[app.plyIdx] = (short) saveY;
                                            app.mini_map_wait = KEY_DIR_4;
                                        }
                                    }
                                    else
                                    {
                                        app.ply_hit_mv_cnt = 0;
                                    }
                                }
                                else
                                {
                                    app.ply_hit_mv_cnt = 0;
                                }
                            }
                            else
                            {
                                app.ply_hit_mv_cnt = 0;
                            }
                            // A joined partner with bit 0x80 takes the same step and speed in the
                            // same direction, then runs its own follow-up in player_main_sub. The
                            // SYS_KEY_BUTTON_ON bit makes ply_buf_chg record the player's object
                            // position.
                            if (((app.scr_hensu[0x59a] & 2) != 0) && ((app.scr_hensu[0x59a] & 0x80) != 0))
                            {
                                this.gctrl_gchr_move(app, app.ply_sub_num, (sbyte) moveDir, (short) moveStep, 0, moveSpd, 1);
                                this.player_main_sub(app, app.ply_sub_num);
                            }
                            if ((app.scr_hensu[0x59a] & SYS_KEY_BUTTON_ON) != 0)
                            {
                                this.ply_buf_chg(app, app.gchr_object_x[app.plyIdx], app.gchr_object_y[app.plyIdx], 0);
                            }
                        }
                        // ply_nor_skill_button counts down to 0. For player 0 it counts only while
                        // ply_nor_skill is 0; for other players it always counts.
                        if ((((app.ply_nor_skill == 0) && (app.ply_nor_skill_button != 0)) && (app.plyIdx == 0)) || ((app.ply_nor_skill_button != 0) && (app.plyIdx != 0)))
                        {
                            if (app.ply_nor_skill_button > 0)
                            {
                                app.ply_nor_skill_button--;
                            }
                        }
                    }
                }
            }
            app.magTrg = 0;
            // A floor damage check is requested only when the player is at rest: the drawn
            // position equals the object position, with no script lock, no message, and
            // scr_hensu[0x130] at 0.
            if ((((app.scr_hensu[0x130] == 0) && !this.Scr_lock_chk(app)) && ((app.scr_msg_wait == 0) && (app.gchr_x[app.plyIdx] == app.gchr_object_x[app.plyIdx]))) && (app.gchr_y[app.plyIdx] == app.gchr_object_y[app.plyIdx]))
            {
                app.dmg_yuka_chk = 2;
            }
            // With bits 2 and 4 of scr_hensu[0x59a] both clear, the partner's walk bits are
            // cleared. subIdx and otherIdx are 0 and 1 in some order: partner 1 gives other 0.
            // When the other has flag bit 8 set, the partner gets walk bits 0xC0 and copies its
            // facing.
            if ((app.scr_hensu[0x59a] & 6) == 0)
            {
                app.gchr_flg[app.ply_sub_num] &= -193;
                int subIdx = app.ply_sub_num & 1;
                int otherIdx = (subIdx + 1) & 1;
                if ((app.gchr_flg[otherIdx] & 8) != 0)
                {
                    app.gchr_flg[subIdx] |= 192;
                    app.gchr_muki[subIdx] = app.gchr_muki[otherIdx];
                }
                if ((app.ply_srp_cnt > 0) || (pushMode != 0))
                {
                    app.gchr_flg[app.ply_sub_num] |= 192;
                }
            }
        }
        else
        {
            // Runs when the think step is busy or HP is gone. A select trigger outside a town
            // after a finished step sets magTrg for the next call. chr_ind_spd was cleared at the
            // start of this call, so a nonzero value here was set by a call made since. It moves
            // the partner on its own.
            if (((townFlg == 0) && (app.player_walk_end_flg != 0)) && ((app.joyTrg & _KEY_DIR_SELECT) != 0L))
            {
                app.magTrg = 1;
            }
            if (app.chr_ind_spd != 0)
            {
                this.gctrl_gchr_move(app, app.ply_sub_num, app.chr_ind_muki, (short) app.chr_ind_spd, 0, app.chr_ind_spd, 1);
                this.player_main_sub(app, app.ply_sub_num);
            }
        }
        // The slide count drops only on calls where the continuing-slide path ran.
        if ((slideMoved != 0) && (app.ply_srp_cnt > 0))
        {
            app.ply_srp_cnt--;
        }
        // Four points around the player are sampled: corner % 2 adds KEY_DIR_17 on x, and corner /
        // 2 adds KEY_DIR_8 on y, so corner 3 is offset on both. A tile pattern within this map's
        // table range is a damage tile, and its cell is the point divided by 60. A table start of
        // -1 turns damage off for the map.
        if (app.dmg_yuka_chk != 0)
        {
            int dmgHit = 0;
            int dmgPosX = 0;
            int dmgPosY = 0;
            int pngIdx = gctrl_map_png_idx_get(app);
            int dmgPtn = -1;
            if (map_dmg_ptn_tbl[pngIdx, 0] != -1)
            {
                for (int corner = 0; corner < 4; corner++)
                {
                    dmgPtn = this.map_ptn_no_get(app, app.gchr_x[app.plyIdx] + KEY_DIR_18 - KEY_DIR_3 + ((corner % 2) * KEY_DIR_17), app.gchr_y[app.plyIdx] + KEY_DIR_ANA_ALL - KEY_DIR_3 + ((corner / 2) * KEY_DIR_8), 1);
                    if ((dmgPtn >= map_dmg_ptn_tbl[pngIdx, 0]) && (dmgPtn <= map_dmg_ptn_tbl[pngIdx, 1]))
                    {
                        dmgHit = 1;
                        dmgPosX = (app.gchr_x[app.plyIdx] + KEY_DIR_18 - KEY_DIR_3 + ((corner % 2) * KEY_DIR_17)) / 60;
                        dmgPosY = (app.gchr_y[app.plyIdx] + KEY_DIR_ANA_ALL - KEY_DIR_3 + ((corner / 2) * KEY_DIR_8)) / 60;
                        break;
                    }
                }
            }
            if (dmgHit != 0)
            {
                // Damage is dealt once per damage cell. A hit is remembered only when party_dmg
                // reports one, and nothing happens while any sample point stays on that cell.
                // Stepping off clears the record, so a later check can hurt again. Moving straight
                // onto another damage cell clears it first, so that cell hurts on the next check.
                if (app.yuka_dam_ptn == -1)
                {
                    if (party_dmg(app, -1, KEY_DIR_3) != 0)
                    {
                        this.snd_req_sub(app, KEY_DIR_11, 1);
                        this.efe_set(app, 1, 1, 1, 2, 0);
                        app.yuka_dam_ptn = (short) dmgPtn;
                        app.yuka_dam_posx = (short) dmgPosX;
                        app.yuka_dam_posy = (short) dmgPosY;
                    }
                }
                else
                {
                    dmgHit = 0;
                    for (int corner = 0; corner < 4; corner++)
                    {
                        if ((app.yuka_dam_posx == ((app.gchr_x[app.plyIdx] + KEY_DIR_18 - KEY_DIR_3 + ((corner % 2) * KEY_DIR_17)) / 60)) && (app.yuka_dam_posy == ((app.gchr_y[app.plyIdx] + KEY_DIR_ANA_ALL - KEY_DIR_3 + ((corner / 2) * KEY_DIR_8)) / 60)))
                        {
                            dmgHit = 1;
                            break;
                        }
                    }
                    if (dmgHit == 0)
                    {
                        app.yuka_dam_posx = -1;
                        app.yuka_dam_posy = -1;
                        app.yuka_dam_ptn = -1;
                    }
                }
            }
            else
            {
                // No damage tile under any sample point also clears the record.
                app.yuka_dam_ptn = -1;
                app.yuka_dam_posx = -1;
                app.yuka_dam_posy = -1;
            }
            // The request is cleared here, so a later call runs the damage check only when the
            // at-rest test sets it again.
            app.dmg_yuka_chk = 0;
        }
        return result;
    }
}
