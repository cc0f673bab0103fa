public partial class gameSystem
{
    /// <summary>
    /// Table of bounce speeds, indexed by the bounce level (the tens digit of gchr_old_z). Column 0
    /// is the upward speed a bounce starts with, and column 1 is subtracted from that speed on each
    /// bounce step, so the character rises, slows and falls back to z 0.
    /// </summary>
    private int[][] pyon_spd_tbl;
    /// <summary>
    /// Runs one frame for character num. If any animation or movement is pending, it advances that
    /// and returns gchr_move_add's result (255 while moving, 2 on arrival). Otherwise it "thinks":
    /// it finishes a push, starts automatic moves, or reads the next point of the character's
    /// route. It returns 2 when a push starts a script event, and 0 when no movement step ran this
    /// frame.
    /// </summary>
    private int gchr_think(GameLib app, int num, int flg)
    {
        int delta;
        int temp;
        int viewIdx;
        int result;
        int moveMode;
        short deg;
        int dist;
        int moveIdx;
        // Cleared below whenever the character is busy, so the route and push handling in the
        // think block waits until the current animation is over.
        int canThink = 1;
        // Index of the route record that drives this character; -1 means no route, and every route
        // access below is guarded by that check.
        moveIdx = move_chr_chk(app, num);
        // Keeps the position from the start of the frame, before gchr_move_add changes it.
        app.gchr_bef_x[num] = app.gchr_x[num];
        app.gchr_bef_y[num] = app.gchr_y[num];
        result = 0;
        moveMode = 1;
        if (app.gchr_move_type[num] == 9)
            moveMode = 2;
        dist = sub_dis_get(
                app, 
                app.gchr_x[num], 
                app.gchr_y[num], 
                app.gchr_x[app.plyIdx], 
                app.gchr_y[app.plyIdx]);
        // The character is busy if any one of these holds: it has not reached its target, a
        // bounce, flash, turn, spin or z slide is running, or an alpha or blend fade from its
        // route is active.
        if (app.gchr_x[num] != app.gchr_object_x[num] || app.gchr_y[num] != app.gchr_object_y[num] || app.gchr_old_z[num] != 0 || app.gchr_add_pru_cnt[num] != 0 || app.gchr_rot_add[num] != 0 || app.gchr_ang_idx[num] != 0 || move_char_exec_chk(app, moveIdx, num) != 0 || app.gchr_add_z[num] != 0)
        {
            canThink = 0;
            // Steps the character toward gchr_object_x/y by at most gchr_spd per axis. For a
            // character being pushed, it first uses up its one-frame delay.
            result = gchr_move_add(app, num);
            app.gchr_stp_cnt[num] = 0;
            // For the player, when the walk step ran while no script lock or message wait is
            // active, both sys_save switches are set and input bit 1024 is held, jidou_muki is
            // reset to -1.
            if (num == app.plyIdx && result != 0 && !Scr_lock_chk(app) && app.scr_msg_wait == 0 && app.sys_save[51] != 0 && 
                app.sys_save[KEY_DIR_16] != 0 && (app.joyTrg & 1024L) != 0L)
                app.jidou_muki = -1;
            // A pushed character has arrived on its new tile. Thinking is re-enabled so the
            // push-finishing block below (event search, pshChr reset) runs in this same frame.
            if (app.pshChr == num && app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num])
            {
                if (app.gchr_spc[num] == 5 || app.gchr_spc[num] == 6)
                    sai_change_set(app, num);
                sp_chr_hensu_set(app, num);
                canThink = 1;
            }
            // Flash toggle: gchr_add_pru alternates between 3 and 0 each frame, and the counter
            // drops each time it leaves 0. Example with a count of 2 starting at 3: 0, 3 (count
            // 1), 0, 0 (count 0), giving two flashes.
            if (app.gchr_add_pru_cnt[num] != 0)
            {
                if ((int)app.gchr_add_pru[num] == 0)
                {
                    app.gchr_add_pru_cnt[num]--;
                    if (app.gchr_add_pru_cnt[num] == 0)
                        app.gchr_add_pru[num] = 0;
                    else
                        app.gchr_add_pru[num] = 3;
                }
                else
                    app.gchr_add_pru[num] = 0;
            }
            // Turning in place: rot_add 1 turns muki by -1, any other nonzero value by +1,
            // wrapping within 0-3. It stops once muki equals gchr_rot_muki.
            if (app.gchr_rot_add[num] != 0)
            {
                delta = 1;
                if (app.gchr_rot_add[num] == 1)
                    delta = -1;
                temp = 0;
                // With a frame divider, muki turns only when the counter reaches the divider.
                // Example with a divider of 3: the counter runs 1, 2, then 3 resets it to 0 and
                // turns, so there is one step every three frames.
                if (app.gchr_rot_add_frame[num] != 0)
                {
                    temp = 1;
                    app.gchr_rot_add_frame_add[num]++;
                    if (app.gchr_rot_add_frame_add[num] >= app.gchr_rot_add_frame[num])
                    {
                        temp = 0;
                        app.gchr_rot_add_frame_add[num] = 0;
                    }
                }
                if (temp == 0)
                    app.gchr_muki[num] += (sbyte)delta;
                app.gchr_muki[num] &= 3;
                // A talk_flg of -1 means it is not tracking the facing. Any other value is kept
                // equal to muki so the talk direction follows the turn.
                if ((int)app.gchr_talk_flg[num] != -1)
                    app.gchr_talk_flg[num] = app.gchr_muki[num];
                if ((int)app.gchr_muki[num] == (int)app.gchr_rot_muki[num])
                {
                    app.gchr_rot_add[num] = 0;
                    app.gchr_rot_add_frame[num] = 0;
                }
            }
            // Spin: ang_idx 1 counts gchr_ang up, and any other value counts it down, within 0-3.
            // Each time it wraps to 0, one turn comes off ang_cnt. Example with ang_cnt 2 and idx
            // 1: ang runs 1,2,3,0,1,2,3,0 and stops after 8 frames.
            if (app.gchr_ang_idx[num] != 0)
            {
                delta = 1;
                if ((int)app.gchr_ang_idx[num] != 1)
                    delta = -1;
                app.gchr_ang[num] += (sbyte)delta;
                app.gchr_ang[num] &= 3;
                if ((int)app.gchr_ang[num] == 0)
                {
                    app.gchr_ang_cnt[num]--;
                    if (app.gchr_ang_cnt[num] <= 0)
                        app.gchr_ang_idx[num] = 0;
                }
            }
            // Advances whichever route fade is running. Its result is checked again by
            // move_char_exec_chk in the idle branch below.
            move_char_exec(app, moveIdx, num);
            // gchr_old_z packs bounce level*10 + remaining bounces. Example: 23 is level 2 with 3
            // bounces. gchr_rot_add_frame_add is reused here as a frame divider, so the bounce
            // shares that counter with the turning code above.
            if (app.gchr_old_z[num] != 0)
            {
                int pyonLevel = app.gchr_old_z[num] / 10;
                int pyonCount = app.gchr_old_z[num] % 10;
                temp = 0;
                // A physics step happens only on frames where the divider counter was 0 before
                // this increment. With gchr_rot_add_frame 1, every frame steps.
                if (app.gchr_rot_add_frame_add[num] == 0)
                    temp = 1;
                app.gchr_rot_add_frame_add[num]++;
                if (app.gchr_rot_add_frame_add[num] >= app.gchr_rot_add_frame[num])
                    app.gchr_rot_add_frame_add[num] = 0;
                if (temp != 0)
                {
                    // gchr_bef_z holds the bounce spin direction: 1 turns by -1, other nonzero
                    // values by +1, and 0 means no spin.
                    if ((int)app.gchr_bef_z[num] != 0)
                    {
                        delta = 1;
                        if ((int)app.gchr_bef_z[num] == 1)
                            delta = -1;
                        app.gchr_muki[num] += (sbyte)delta;
                        app.gchr_muki[num] &= 3;
                    }
                    // Speed falls by the table's column 1 on each step, and the height changes by
                    // the current speed. Once the speed turns negative, z comes back down.
                    app.gchr_object_z[num] -= pyon_spd_tbl[pyonLevel][1];
                    app.gchr_z[num] += app.gchr_object_z[num];
                    // On landing, z is clamped to 0 and one bounce is used up. If bounces remain,
                    // the next one starts again with the initial speed stored in gchr_make_z.
                    if (app.gchr_z[num] <= 0)
                    {
                        app.gchr_z[num] = 0;
                        pyonCount--;
                        if (pyonCount > 0)
                            app.gchr_object_z[num] = app.gchr_make_z[num];
                        else
                        {
                            // When the last bounce is used up, old_z becomes 0, which ends the
                            // bounce and makes the character idle again.
                            pyonLevel = pyonCount = 0;
                            app.gchr_rot_add_frame_add[num] = 0;
                        }
                        // Repacks the state. Example: 23 landing once gives level 2 with 2 left,
                        // so 22.
                        app.gchr_old_z[num] = pyonLevel * 10 + pyonCount;
                    }
                }
            }
            else if (app.gchr_add_z[num] != 0)
            {
                // Vertical slide: add_z is the distance left and add_zspd the step per frame. If a
                // step would go past the end, the rest is taken instead. Example with add_z 10 and
                // step 4: +4 (6 left), +4 (2 left), then +2 and 0 left.
                delta = app.gchr_add_z[num] - app.gchr_add_zspd[num];
                temp = app.gchr_add_zspd[num];
                if (temp > 0 && delta < 0)
                {
                    temp = app.gchr_add_z[num];
                    delta = 0;
                }
                else if (temp < 0 && delta > 0)
                {
                    temp = app.gchr_add_z[num];
                    delta = 0;
                }
                app.gchr_z[num] += temp;
                app.gchr_add_z[num] = delta;
                // Characters using image 96 switch its pattern to KEY_DIR_16 while lifted and back
                // to KEY_DIR_17 once z returns to 0.
                if ((int)app.gchr_image_num[num] == 96)
                {
                    if (app.gchr_z[num] != 0 && app.image_ptn[96] != KEY_DIR_16)
                        app.image_ptn[(int)app.gchr_image_num[num]] = KEY_DIR_16;
                    else if (app.gchr_z[num] == 0)
                        app.image_ptn[(int)app.gchr_image_num[num]] 
                            = KEY_DIR_17;
                }
            }
            else if (moveIdx != -1 && app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num] && 
                     app.gchr_add_pru_cnt[num] == 0 && app.gchr_rot_add[num] == 0 && 
                     (int)app.gchr_ang_idx[num] == 0)
            {
                // Idle at the target with a route, so only a fade can be pending. If the character
                // stands on a moving floor that has moved, its current route point is overwritten
                // with its present target.
                int yukaIdx = mov_yuka_ctrl_idx_get(app, num);
                if (yukaIdx != -1)
                {
                    if (app.mov_yuka_x[yukaIdx] != 0 || app.mov_yuka_y[yukaIdx] != 0)
                    {
                        app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]] = app.gchr_object_x[num];
                        app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]] = app.gchr_object_y[num];
                    }
                }
                // Checked after move_char_exec, so a fade that finished this frame lets the
                // character think in the same frame.
                if (move_char_exec_chk(app, moveIdx, num) == 0)
                    canThink = 1;
            }
            // The player has arrived on a tile and is not riding a moving floor, so the encounter
            // check runs for that tile.
            if (num == app.plyIdx && app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num] && 
                mov_yuka_chk(app, app.plyIdx) == 0)
                encounter_chk(app);
        }
        // The think block runs only when nothing is pending and gchr_flg bit 2 is clear.
        if (canThink != 0 && 
            (int)(app.gchr_flg[num] & 2) == 0)
        {
            // Move types from 10 up to KEY_DIR_1 are driven by gctrl_gchr_move each think, using
            // their stored move direction and speed.
            if ((int)app.gchr_move_type[num] >= 10 && 
                (int)app.gchr_move_type[num] <= KEY_DIR_1)
                gctrl_gchr_move(
                    app, 
                    num, 
                    app.gchr_move_muki[num], 
                    60, 
                    1, 
                    app.gchr_spd[num], 
                    60);
            // Finishes a push whose character has arrived. pshChr is reset to -1 so no further
            // push state applies, and an event at the new tile is looked for.
            if (app.pshChr == num)
            {
                if ((int)app.gchr_muki[num] == 1)
                    app.gchr_muki[num] = 0;
                app.pshChr = -1;
                int eventIdx = chr_idx_search(app, num, app.gchr_object_x[num], app.gchr_object_y[num], 0);
                if (eventIdx != -1)
                {
                    app.scr_flg[10] = 2;
                    // The event variable tells the script which object was pushed. For special
                    // types 5 and 6 it is 5 plus the image offset from 86 (example: image 88 gives
                    // 7); otherwise it is 3. Slot 11 holds the character index.
                    if (app.gchr_spc[num] == 5 || app.gchr_spc[num] == 6)
                    {
                        int imgOfs = (int)app.gchr_image_num[num] - 86;
                        app.scr_hensu[KEY_DIR_1] = (short)(5 + imgOfs);
                    }
                    else
                        app.scr_hensu[KEY_DIR_1] = 3;
                    app.scr_hensu[11] = (short)num;
                    // If the event starts, the method returns at once and route processing is
                    // skipped for this frame.
                    if (Scr_event_go_chk(app, (short)eventIdx))
                        return 2;
                }
            }
            // -513 is every bit except 512, so this clears flag bit 512 on each think.
            app.gchr_flg[num] &= -513;
            // Routes are not advanced while the character rides a moving floor. A wait counts down
            // one per think before the next point is read. After the last point, a looping route
            // restarts at point 0 and any other route removes the character.
            if (moveIdx != -1 && mov_yuka_chk(app, num) == 0)
            {
                if (app.move_wait_time[moveIdx] > 0)
                    app.move_wait_time[moveIdx]--;
                else if (app.move_pos_idx[moveIdx] < app.move_pos_cnt[moveIdx])
                {
                    // Records whether this route point started anything (turn, fade, bounce,
                    // flags, offsets). The removal check at the end only removes the character
                    // when nothing did.
                    int changed = 0;
                    // Only the target is set here. The walk toward it is done by gchr_move_add on
                    // the following busy frames.
                    app.gchr_object_x[num] = app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]];
                    app.gchr_object_y[num] = app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]];
                    if (num == app.plyIdx)
                    {
                        app.ply_old_x = (int)app.gchr_object_x[num];
                        app.ply_old_y = (int)app.gchr_object_y[num];
                    }
                    // Jump points move the character straight to the point with no walk.
                    if (app.move_jmp[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_x[num] = app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]];
                        app.gchr_y[num] = app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]];
                        gctrl_play_pos_set(app, num);
                        // For the player, when scr_hensu[261] is 0, q_save_flg is set after the
                        // jump.
                        if (num == app.plyIdx && app.scr_hensu[261] == 0)
                            app.q_save_flg = true;
                        viewIdx = v2_chr_view_chk(app, num);
                        if (viewIdx != -1)
                        {
                            // If the new position falls outside the scroll limits of the view area
                            // that contains the character, scr_flg[KEY_DIR_1] is cleared before
                            // char_view_change runs.
                            if ((int)app.v2_scr_min_x[viewIdx] > (int)app.gchr_x[num] || (int)app.v2_scr_max_x[viewIdx] < (int)app.gchr_x[num] 
                                || (int)app.v2_scr_min_y[viewIdx] > (int)app.gchr_y[num] || (int)app.v2_scr_max_y[viewIdx] < (int)app.gchr_y[num])
                                app.scr_flg[KEY_DIR_1] = 0;
                            char_view_change(app, num);
                            changed = 1;
                        }
                    }
                    app.gchr_spd[num] = app.move_spd[moveIdx][app.move_pos_idx[moveIdx]];
                    app.gchr_ang[num] = app.move_ang[moveIdx][app.move_pos_idx[moveIdx]];
                    // The route sets the facing unless gchr_flg bit 128 is set; gchr_flg2 bit 8
                    // lets the route set it even then.
                    if ((int)(app.gchr_flg[num] & 128) == 0 || (int)(app.gchr_flg2[num] & 8) != 0)
                    {
                        // 127 means "face the target." This is only done when the character is not
                        // already on the point, so after a jump no turn happens.
                        if ((int)app.move_muki[moveIdx][app.move_pos_idx[moveIdx]] == 127)
                        {
                            if ((int)app.gchr_x[num] != (int)app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]] 
                                || (int)app.gchr_y[num] != (int)app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]])
                            {
                                deg = sub_deg_get(
                                        app, 
                                        app.gchr_x[num], 
                                        app.gchr_y[num], 
                                        app.gchr_object_x[num], 
                                        app.gchr_object_y[num]);
                                // Adding 45 and dividing by 90 rounds the angle to the nearest
                                // quarter. Example: 100 gives 145/90 = 1, and 350 gives 395/90 =
                                // 4, which &3 wraps to 0.
                                app.gchr_muki[num] = 
                                    (sbyte)((deg + 45) / 90 & 3);
                                if ((int)app.gchr_talk_flg[num] != -1)
                                    app.gchr_talk_flg[num] = 
                                        app.gchr_muki[num];
                                gctrl_play_muki_set(app, num);
                                changed = 1;
                            }
                        }
                        else
                        {
                            app.gchr_muki[num] = app.move_muki[moveIdx][app.move_pos_idx[moveIdx]];
                            if ((int)app.gchr_talk_flg[num] != -1)
                                app.gchr_talk_flg[num] = app.gchr_muki[num];
                            gctrl_play_muki_set(app, num);
                            changed = 1;
                        }
                    }
                    // Loads this point's wait, which must count down to 0 before the next point is
                    // read.
                    app.move_wait_time[moveIdx] = app.move_wait[moveIdx][app.move_pos_idx[moveIdx]];
                    if ((int)app.move_flg_set[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_flg[num] |= app.move_flg_set[moveIdx][app.move_pos_idx[moveIdx]];
                        // When the set flags include the KEY_DIR_20 bit, set_hit_atr is called
                        // with the old position and false.
                        if ((int)(app.move_flg_set[moveIdx][app.move_pos_idx[moveIdx]] & KEY_DIR_20) != 0)
                        {
                            set_hit_atr(
                                app, 
                                app.gchr_old_x[num], 
                                app.gchr_old_y[num], 
                                app.gchr_atr_size_x[num], 
                                app.gchr_atr_size_y[num], 
                                false);
                            changed = 1;
                        }
                    }
                    if (app.move_flg_clr[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_flg[num] &= 
                            ~app.move_flg_clr[moveIdx][app.move_pos_idx[moveIdx]];
                        changed = 1;
                    }
                    int work;
                    int pyonIdx;
                    sbyte alpha;
                    sbyte alphaTime;
                    // Starts a bounce: the level (tens digit) chooses the table row. Both the
                    // current speed and the relaunch speed get that row's start speed.
                    if (app.move_pyon_cnt[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_old_z[num] = 
                            (int)app.move_pyon_cnt[moveIdx][app.move_pos_idx[moveIdx]];
                        pyonIdx = app.gchr_old_z[num] / 10;
                        // objZ is the same array as gchr_object_z, so this sets gchr_object_z[num]
                        // to the start speed.
                        int[] objZ = app.gchr_object_z;
                        int objIdx;
                        int startZ;
                        app.gchr_make_z[num] = 
                            startZ = pyon_spd_tbl[pyonIdx][0];
                        objZ[objIdx = num] = startZ;
                        app.gchr_bef_z[num] = app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]];
                        // The divider defaults to 1, so the bounce steps every frame unless the
                        // point gives its own frame count. The counter is set to 0 so the first
                        // frame steps.
                        app.gchr_rot_add_frame[num] = 1;
                        app.gchr_rot_add_frame_add[num] = 0;
                        if ((int)app.move_pyon_rot_frame[moveIdx][app.move_pos_idx[moveIdx]] != 
                            0)
                            app.gchr_rot_add_frame[num] = app.move_pyon_rot_frame[moveIdx][app.move_pos_idx[moveIdx]];
                        changed = 1;
                    }
                    else if ((int)app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        // A turn without a bounce: the target facing is the current one (the talk
                        // facing if it is tracked). This makes the character spin a full circle
                        // back to where it started, four quarter turns.
                        app.gchr_rot_add[num] = app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]];
                        if ((int)app.gchr_talk_flg[num] != -1)
                        {
                            app.gchr_rot_muki[num] = app.gchr_talk_flg[num];
                            app.gchr_muki[num] = app.gchr_talk_flg[num];
                        }
                        else
                            app.gchr_rot_muki[num] = app.gchr_muki[num];
                        app.gchr_rot_add_frame[num] = 0;
                        if ((int)app.move_pyon_rot_frame[moveIdx][app.move_pos_idx[moveIdx]] != 
                            0)
                        {
                            app.gchr_rot_add_frame[num] = app.move_pyon_rot_frame[moveIdx][app.move_pos_idx[moveIdx]];
                            // The counter is preset to the divider, so the first frame of the turn
                            // steps at once.
                            app.gchr_rot_add_frame_add[num] = app.gchr_rot_add_frame[num];
                        }
                        changed = 1;
                    }
                    if ((int)app.move_draw_ofx[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        // Draw offsets add to the existing offset, so they build up over route
                        // points and are not reset.
                        app.gchr_ofs_x[num] += 
                            app.move_draw_ofx[moveIdx][app.move_pos_idx[moveIdx]];
                        changed = 1;
                    }
                    if ((int)app.move_draw_ofy[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_ofs_y[num] += 
                            app.move_draw_ofy[moveIdx][app.move_pos_idx[moveIdx]];
                        changed = 1;
                    }
                    // Starts a spin. It counts down when the point's angle is 3 and up otherwise,
                    // from 0, overwriting the angle set from the route just above.
                    if ((int)app.move_ang_cnt[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_ang_cnt[num] = app.move_ang_cnt[moveIdx][app.move_pos_idx[moveIdx]];
                        app.gchr_ang_idx[num] = 1;
                        if ((int)app.move_ang[moveIdx][app.move_pos_idx[moveIdx]] == 3)
                            app.gchr_ang_idx[num] = 2;
                        app.gchr_ang[num] = 0;
                        changed = 1;
                    }
                    if ((int)app.move_pru_cnt[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_add_pru_cnt[num] = 
                            app.move_pru_cnt[moveIdx][app.move_pos_idx[moveIdx]];
                        app.gchr_add_pru[num] = 3;
                        changed = 1;
                    }
                    // An alpha of -1 means no change. A time of 0 or less sets the alpha at once.
                    // Otherwise it fades in 12-bit fixed point. Example from 0 to 16 over 4
                    // frames: the step is (65536-0)/4 = 16384, so it moves 4 alpha per frame. An
                    // equal alpha leaves the speed at 0.
                    if ((int)app.move_alpha[moveIdx][app.move_pos_idx[moveIdx]] != -1)
                    {
                        alpha = app.move_alpha[moveIdx][app.move_pos_idx[moveIdx]];
                        alphaTime = app.move_alpha_time[moveIdx][app.move_pos_idx[moveIdx]];
                        app.move_alpha_spd[moveIdx] = 0;
                        if ((int)alphaTime <= 0)
                            app.gchr_alpha[num] = alpha;
                        else if ((int)app.gchr_alpha[num] != (int)alpha)
                        {
                            app.move_alpha_obj[moveIdx] = alpha << 12;
                            app.move_alpha_now[moveIdx] = app.gchr_alpha[num] << 12;
                            app.move_alpha_spd[moveIdx] = (app.move_alpha_obj[moveIdx] - app.move_alpha_now[moveIdx]) / (int)alphaTime;
                            changed = 1;
                        }
                    }
                    // A blend of -1 means no change. A time of 0 or less sets the count and blend
                    // number at once. Otherwise the count fades in 12-bit fixed point like alpha,
                    // and move_char_exec applies the base blend number each frame.
                    if ((int)app.move_blend_add[moveIdx][app.move_pos_idx[moveIdx]] != -1)
                    {
                        app.move_blend_add_base[moveIdx] = 
                            (int)app.move_blend_add[moveIdx][app.move_pos_idx[moveIdx]];
                        work = app.move_blend_add_time[moveIdx][app.move_pos_idx[moveIdx]];
                        app.move_blend_add_cnt_max[moveIdx] = app.move_blend_add_cnt[moveIdx][app.move_pos_idx[moveIdx]] << 12;
                        app.move_blend_add_cnt_now[moveIdx] = 0;
                        app.move_blend_add_spd[moveIdx] = 0;
                        if (work <= 0)
                        {
                            app.gchr_blend_add_cnt[num] = 
                                app.move_blend_add_cnt[moveIdx][app.move_pos_idx[moveIdx]];
                            app.gchr_blend_add_num[num] = 
                                app.move_blend_add[moveIdx][app.move_pos_idx[moveIdx]];
                        }
                        else
                        {
                            app.move_blend_add_cnt_now[moveIdx] = 
                                app.gchr_blend_add_cnt[num] << 12;
                            app.move_blend_add_spd[moveIdx] = (app.move_blend_add_cnt_max[moveIdx] - (app.gchr_blend_add_cnt[num] << 12)) / (int)work;
                            changed = 1;
                        }
                    }
                    if ((int)app.move_pos_z[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_add_z[num] = 
                            app.move_pos_z[moveIdx][app.move_pos_idx[moveIdx]];
                        app.gchr_add_zspd[num] = 
                            app.move_zspd[moveIdx][app.move_pos_idx[moveIdx]];
                        changed = 1;
                    }
                    // Effects are skipped while scr_flg[136] is 2. Effect type KEY_DIR_5 packs
                    // bytes 6, 5 and 3 into one 24-bit value. Example: 1, 2, 3 give 0x010203 =
                    // 66051. Other types pass byte 3 alone.
                    if ((int)app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][0] != 
                        0 && app.scr_flg[136] != 2)
                    {
                        if ((int)(app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][0] & 
                                          255) == KEY_DIR_5)
                            work = (app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][6] & 
                                                 255) << 
                                                 16 | (app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][5] & 255) << 8 | app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][3] & 
                                                 255;
                        else
                            work = app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][3] & 
                                                 255;
                        efe_set(
                            app, 
                            app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][0] & 255, 
                            app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][1] & 255, 
                            app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][2] & 255, 
                            work, 
                            app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][4] & 255);
                    }
                    // A sound code of 99 means no sound.
                    if ((int)app.move_snd_para[moveIdx][app.move_pos_idx[moveIdx]][0] != 
                        99)
                        scr_snd_req(
                            app, 
                            app.move_snd_para[moveIdx][app.move_pos_idx[moveIdx]][0] & 255, 
                            app.move_snd_para[moveIdx][app.move_pos_idx[moveIdx]][1] & 255);
                    // These loops run only for slot 0. A first value of -1 skips the flag or
                    // variable write.
                    work = 0;
                    for (; work < 1; work++)
                    {
                        if (app.move_fset_para[moveIdx][app.move_pos_idx[moveIdx]][work][0] != -1)
                            scr_flg_set(
                                app, 
                                app.move_fset_para[moveIdx][app.move_pos_idx[moveIdx]][work][0], 
                                app.move_fset_para[moveIdx][app.move_pos_idx[moveIdx]][work][1]);
                        if (app.move_hset_para[moveIdx][app.move_pos_idx[moveIdx]][work][0] != -1)
                            scr_hensu_set(
                                app, 
                                app.move_hset_para[moveIdx][app.move_pos_idx[moveIdx]][work][0], 
                                app.move_hset_para[moveIdx][app.move_pos_idx[moveIdx]][work][1]);
                    }
                    work = 0;
                    for (; work < 1; work++)
                    {
                        // Command 86 starts vibration with the given time.
                        if ((int)app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][work][0] == 
                            86)
                            vib_time_set(
                                app, app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][work][1]);
                    }
                    // Advanced after all fields of the point are read, since every read above uses
                    // the current index.
                    app.move_pos_idx[moveIdx]++;
                    // Removes the character at once only when the route does not loop and has
                    // ended, nothing was started, no wait is pending and it is already standing on
                    // its target. Otherwise removal or looping waits for a later think.
                    if (changed == 0 && (int)app.move_lop_flg[moveIdx] == 
                        0 && app.move_wait_time[moveIdx] == 0 && app.move_pos_idx[moveIdx] >= app.move_pos_cnt[moveIdx] && 
                        (int)app.gchr_object_x[num] == (int)app.gchr_x[num] && 
                        (int)app.gchr_object_y[num] == (int)app.gchr_y[num])
                        move_chr_kill(app, num);
                }
                else if ((int)app.move_lop_flg[moveIdx] != 0)
                    app.move_pos_idx[moveIdx] = 0;
                else
                    move_chr_kill(app, num);
            }
        }
        return result;
    }
    /// <summary>
    /// Returns 1 while the route record has an alpha or blend fade running, and 0 for no record
    /// (-1) or no fade. gchr_think uses this both to mark the character busy and to re-enable
    /// thinking.
    /// </summary>
    private int move_char_exec_chk(GameLib app, int moveChrIdx, int num)
    {
        int result = 0;
        if (moveChrIdx != -1)
        {
            if (app.move_alpha_spd[moveChrIdx] != 0)
                result = 1;
            else if (app.move_blend_add_spd[moveChrIdx] != 0)
                result = 1;
        }
        return result;
    }
    private void move_char_exec(GameLib app, int moveChrIdx, int num)
    {
        if (moveChrIdx != -1)
        {
            // Alpha takes priority: a blend fade does not advance until the alpha fade has
            // finished.
            if (app.move_alpha_spd[moveChrIdx] != 0)
            {
                app.move_alpha_now[moveChrIdx] += app.move_alpha_spd[moveChrIdx];
                // Clamps at the target whichever way the fade runs and stops it by zeroing the
                // speed, which also makes move_char_exec_chk return 0.
                if ((app.move_alpha_spd[moveChrIdx] < 0 && app.move_alpha_now[moveChrIdx] <= app.move_alpha_obj[moveChrIdx]) 
                || (app.move_alpha_spd[moveChrIdx] > 0 && app.move_alpha_now[moveChrIdx] >= app.move_alpha_obj[moveChrIdx]))
                {
                    app.move_alpha_now[moveChrIdx] = app.move_alpha_obj[moveChrIdx];
                    app.move_alpha_spd[moveChrIdx] = 0;
                }
                // Converts from 12-bit fixed point. Example: 49152 / 4096 = 12.
                app.gchr_alpha[num] = (sbyte)(app.move_alpha_now[moveChrIdx] / 4096f);
            }
            else if (app.move_blend_add_spd[moveChrIdx] != 0)
            {
                app.move_blend_add_cnt_now[moveChrIdx] += app.move_blend_add_spd[moveChrIdx];
                if ((app.move_blend_add_spd[moveChrIdx] < 0 
                     && app.move_blend_add_cnt_now[moveChrIdx] <= app.move_blend_add_cnt_max[moveChrIdx]) || 
                    (app.move_blend_add_spd[moveChrIdx] > 0 && app.move_blend_add_cnt_now[moveChrIdx] >= app.move_blend_add_cnt_max[moveChrIdx]))
                {
                    app.move_blend_add_cnt_now[moveChrIdx] = 
                            app.move_blend_add_cnt_max[moveChrIdx];
                    app.move_blend_add_spd[moveChrIdx] = 0;
                }
                app.gchr_blend_add_cnt[num] = 
                        (sbyte)(app.move_blend_add_cnt_now[moveChrIdx] / 4096f);
                app.gchr_blend_add_num[num] = app.move_blend_add_base[moveChrIdx];
            }
        }
    }
    /// <summary>
    /// Tries to start a one-step move of movesize in direction code. If the destination is
    /// passable, it sets the target and takes the first step through gchr_move_add. If blocked, it
    /// counts blocked attempts, and for the player it may start pushing the faced character.
    /// </summary>
    private void gchr_move(
        GameLib app, 
        int num, 
        sbyte code, 
        short movesize, 
        int flg, 
        int speed, 
        int chrSiz)
    {
        int hit = 0;
        int mukiHit = 0;
        int hit2;
        int chrIdx;
        short nx;
        short ny;
        short chkX;
        short chkY;
        short diag = 0;
        short distX;
        short distY;
        sbyte drawMuki;
        int dirCode = 0;
        int addX = 0;
        int addY = 0;
        // A negative code repeats gchr_old_move. -2 also zeroes the size and speed, so the
        // character only takes the stored direction and does not move.
        if (code < 0)
        {
            if ((int)code == -2)
            {
                movesize = 0;
                speed = 0;
            }
            code = app.gchr_old_move[num];
        }
        app.gchr_spd[num] = (short)speed;
        nx = app.gchr_x[num];
        ny = app.gchr_y[num];
        // Code bit 16 skips the position change here and also the whole move below, leaving only
        // the direction update.
        if ((code & 16) == 0)
        {
            dirCode = (int)(code & 15);
            // 0 is +x, 1 is -y, 2 is -x and 3 is +y. Cases 4-7 move on both axes, then fold the
            // code to 0 or 2, so facing and later checks use the horizontal direction.
            switch (code & 15)
            {
                case 0:
                    nx += movesize;
                    chkX = (short)(nx + movesize);
                    addX = movesize;
                    break;
                case 1:
                    ny -= movesize;
                    chkY = ny;
                    addY = -movesize;
                    break;
                case 2:
                    nx -= movesize;
                    chkX = nx;
                    addX = -movesize;
                    break;
                case 3:
                    ny += movesize;
                    chkY = (short)(ny + movesize);
                    addY = movesize;
                    break;
                case 4:
                    nx += movesize;
                    ny -= movesize;
                    code = 0;
                    diag = -1;
                    break;
                case 5:
                    nx -= movesize;
                    ny -= movesize;
                    code = 2;
                    diag = -1;
                    break;
                case 6:
                    nx -= movesize;
                    ny += movesize;
                    code = 2;
                    diag = 1;
                    break;
                case 7:
                    nx += movesize;
                    ny += movesize;
                    code = 0;
                    diag = 1;
                    break;
            }
        }
        app.gchr_move_muki[num] = (sbyte)(code & 15);
        // gchr_flg bit 128 keeps the facing fixed while the character moves.
        if ((app.gchr_flg[num] & 128) == 0)
            app.gchr_muki[num] = (sbyte)(code & 15);
        drawMuki = app.gchr_muki[num];
        if ((int)(app.gchr_flg[num] & 3072) != 0)
            drawMuki = app.gchr_move_muki[num];
        if ((code & 16) == 0 && speed != 0)
        {
            code &= 15;
            if ((int)chrSiz > 1)
            {
            }
            else
            {
                chkY = ny;
                chkX = nx;
                if ((int)app.gchr_move_muki[num] == 0)
                    chkX = (short)(nx + movesize);
                else if ((int)app.gchr_move_muki[num] == 3)
                    chkY = (short)(ny + movesize);
                // Collision checks run only when chrSiz is 1 or less; otherwise hit and mukiHit
                // stay 0. mukiHit keeps the destination attribute bits for the move direction.
                hit = hit_chk(app, nx, ny, 0, 0);
                mukiHit = get_muki_atr(app, hit, (int)app.gchr_move_muki[num]);
                // For the player, scr_flg[KEY_DIR_25] replaces normal collision. 85 is the
                // blocking value tested below, and 0 means passable.
                if (num == app.plyIdx && app.scr_flg[KEY_DIR_25] != 0)
                {
                    if (app.scr_flg[KEY_DIR_25] == 1)
                    {
                        int hitChr = chr_idx_search(app, app.plyIdx, nx, ny, 0);
                        // Mode 1: the tile is passable only when it is empty or holds a type 2, 11
                        // or KEY_DIR_0 character, and its hit_chk2 value lies between
                        // KEY_DIR_ASTER and KEY_DIR_ANA_ALL.
                        if (hitChr == -1 || app.gchr_char_type[hitChr] == 2 || app.gchr_char_type[hitChr] == 11 || app.gchr_char_type[hitChr] == KEY_DIR_0)
                        {
                            hit2 = hit_chk2(app, nx, ny, 0, 0);
                            if (hit2 >= KEY_DIR_ASTER && hit2 <= KEY_DIR_ANA_ALL)
                                hit = mukiHit = 0;
                            else
                                hit = 85;
                        }
                        else
                            hit = 85;
                    }
                    else
                    {
                        hit = hit_chk2(app, nx, ny, 0, 0);
                        // Any other mode blocks only where hit_chk2 returns 60.
                        if (hit >= 60 && hit <= 60)
                            hit = 85;
                        else
                            hit = mukiHit = 0;
                    }
                }
                // For type 1 characters, when no 170 bits are set yet, 170 is ORed into hit if the
                // destination search returns 256 or a type 2 or KEY_DIR_0 character.
                if ((int)app.gchr_char_type[num] == 1 && (hit & 170) == 0)
                {
                    chrIdx = chr_idx_search(app, num, nx, ny, 0);
                    if (chrIdx == 256 || chrIdx != -1 && (app.gchr_char_type[chrIdx] == 2 || app.gchr_char_type[chrIdx] == KEY_DIR_0))
                        hit |= 170;
                }
            }
            // Direction bits 2 and 8 of mukiHit block the move, except for flg 2 or character
            // types 2, 9, 10, 11 and KEY_DIR_0.
            if ((mukiHit & 10) == 0 || flg == 2 || (int)app.gchr_char_type[num] == 2 || 
                (int)app.gchr_char_type[num] == 9 || (int)app.gchr_char_type[num] == 10 || (int)app.gchr_char_type[num] == 11 || (int)app.gchr_char_type[num] == 
                KEY_DIR_0)
            {
                // Passable when none of the 85 bits are set, or when gchr_flg bit 262144 lets the
                // character ignore them. A hit of exactly 256 cancels the move with no change.
                if ((hit & 85) == 0 || (int)(app.gchr_flg[num] & 262144) != 
                    0)
                {
                    if (hit == 256)
                        return;
                    if (num == app.plyIdx)
                        app.player_walk_end_flg |= (byte)2;
                    // Commits the move: the direction is remembered for later negative codes, and
                    // the target is set.
                    app.gchr_old_move[num] = code;
                    app.gchr_object_x[num] = nx;
                    app.gchr_object_y[num] = ny;
                    if ((int)app.gchr_char_type[num] != 2 && (int)app.gchr_char_type[num] != 11 && 
                        (int)app.gchr_char_type[num] != KEY_DIR_0)
                        set_hit_atr(
                            app, 
                            app.gchr_object_x[num], 
                            app.gchr_object_y[num], 
                            app.gchr_atr_size_x[num], 
                            app.gchr_atr_size_y[num], 
                            true);
                    // Takes the first step now. If that already reaches the target, the player's
                    // encounter check runs here.
                    gchr_move_add(app, num);
                    if (num == app.plyIdx && app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num] && 
                        mov_yuka_chk(app, app.plyIdx) == 0)
                        encounter_chk(app);
                }
                else
                {
                    // Blocked attempts are counted, capped at 80. For the player, the held move
                    // key is cleared, and a nonzero worpWalk is set to 1 with walk-end bit 4.
                    if ((int)app.gchr_stp_cnt[num] < 80)
                        app.gchr_stp_cnt[num] += 1;
                    if (num == app.plyIdx)
                    {
                        app.movKey = 0;
                        if ((int)app.worpWalk != 0)
                        {
                            app.worpWalk = 1;
                            app.player_walk_end_flg |= (byte)4;
                        }
                    }
                }
            }
            else if ((int)app.gchr_hp[num] > 0)
            {
                // Blocked by a direction attribute: the character counts the attempt, and the
                // player tries to push the character they are facing.
                if ((int)app.gchr_stp_cnt[num] < 80)
                    app.gchr_stp_cnt[num] += 1;
                if (num == app.plyIdx)
                {
                    app.movKey = 0;
                    int talkIdx = talk_chk(
                                 app, 
                                 app.gchr_x[app.plyIdx], 
                                 app.gchr_y[app.plyIdx], 
                                 (sbyte)app.gchr_muki[app.plyIdx], 
                                 1);
                    if (talkIdx != -1 && (int)(app.gchr_flg[app.plyIdx] & 192) == 0)
                    {
                        // A living type 1 character cannot be pushed; the method returns with
                        // nothing else changed.
                        if ((int)app.gchr_char_type[talkIdx] == 1 && (int)app.gchr_hp[talkIdx] > 0)
                        {
                            return;
                        }
                        else if ((int)app.gchr_char_type[talkIdx] == 4 && (int)app.gchr_muki[talkIdx] != 0)
                        {
                            // Manhattan distance |dx| + |dy|. Example: one tile away on one axis
                            // gives 60, which allows the push.
                            distX = (short)((int)app.gchr_x[talkIdx] - (int)app.gchr_x[app.plyIdx]);
                            if ((int)distX < 0)
                                distX *= (short)-1;
                            distY = (short)((int)app.gchr_y[talkIdx] - (int)app.gchr_y[app.plyIdx]);
                            if ((int)distY < 0)
                                distY *= (short)-1;
                            distX += distY;
                            if ((int)distX <= 60)
                            {
                                // The player's target is one 60 step along code, and the pushed
                                // character's target is one 60 step beyond it. The push happens
                                // only when that far tile's hit_chk is exactly 0.
                                short pushX = muki_pos_get(app, 0, app.gchr_x[app.plyIdx], code, 60);
                                short pushY = muki_pos_get(app, 1, app.gchr_y[app.plyIdx], code, 60);
                                nx = muki_pos_get(app, 0, app.gchr_x[talkIdx], code, 60);
                                ny = muki_pos_get(app, 1, app.gchr_y[talkIdx], code, 60);
                                hit = hit_chk(app, nx, ny, 0, 0);
                                if (hit == 0)
                                {
                                    app.player_walk_end_flg |= (byte)2;
                                    app.gchr_old_move[num] = code;
                                    app.gchr_object_x[num] = pushX;
                                    app.gchr_object_y[num] = pushY;
                                    set_hit_atr(
                                        app, 
                                        app.gchr_object_x[num], 
                                        app.gchr_object_y[num], 
                                        app.gchr_atr_size_x[num], 
                                        app.gchr_atr_size_y[num], 
                                        true);
                                    app.gchr_think_cnt[num] = 1;
                                    // The pushed character becomes pshChr with speed 15, so a 60
                                    // step takes 4 frames after its one-frame delay in
                                    // gchr_move_add. gchr_think finishes the push when it arrives.
                                    app.pshChr = talkIdx;
                                    app.gchr_think_cnt[app.pshChr] = 1;
                                    app.gchr_spd[app.pshChr] = 15;
                                    app.gchr_ang[app.pshChr] = (sbyte)0;
                                    app.gchr_old_move[app.pshChr] = code;
                                    app.gchr_object_x[app.pshChr] = nx;
                                    app.gchr_object_y[app.pshChr] = ny;
                                    set_hit_atr(
                                        app, 
                                        app.gchr_object_x[app.pshChr], 
                                        app.gchr_object_y[app.pshChr], 
                                        app.gchr_atr_size_x[num], 
                                        app.gchr_atr_size_y[num], 
                                        true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Moves one frame toward the target. Each axis moves by the smaller of its remaining distance
    /// and gchr_spd, keeping its sign. Example: from 0 to 60 at speed 15 gives 15, 30, 45, 60. It
    /// returns 255 until both axes match and 2 on arrival.
    /// </summary>
    private int gchr_move_add(GameLib app, int num)
    {
        int result = 2;
        // A pushed character waits here while its think counter is nonzero, using up one frame per
        // call without moving.
        if (app.pshChr == num && (int)app.gchr_think_cnt[num] != 0)
        {
            app.gchr_think_cnt[num]--;
            return 255;
        }
        short diffX;
        short diffY;
        short stepX = diffX = 
                                    (short)((int)app.gchr_object_x[num] - (int)app.gchr_x[num]);
        short stepY = diffY = 
                                    (short)((int)app.gchr_object_y[num] - (int)app.gchr_y[num]);
        if ((int)stepX < 0)
            stepX *= (short)-1;
        if ((int)stepY < 0)
            stepY *= (short)-1;
        if ((int)stepX > (int)app.gchr_spd[num])
            stepX = app.gchr_spd[num];
        if ((int)stepY > (int)app.gchr_spd[num])
            stepY = app.gchr_spd[num];
        if ((int)diffX < 0)
            stepX *= (short)-1;
        if ((int)diffY < 0)
            stepY *= (short)-1;
        app.gchr_x[num] += stepX;
        app.gchr_y[num] += stepY;
        // Called after each step so the displayed position follows gchr_x/y.
        gctrl_play_pos_set(app, num);
        if ((int)app.gchr_x[num] != (int)app.gchr_object_x[num] || (int)app.gchr_y[num] != (int)app.gchr_object_y[num])
            result = 255;
        if (result == 2)
        {
            // On arrival the player's walk-end flag gets bit 4.
            if (num == app.plyIdx)
                app.player_walk_end_flg |= (byte)4;
        }
        return result;
    }
    /// <summary>
    /// Picks four direction bits from a hit attribute value: muki 0 takes bits 4-5 into 2-3 and
    /// bits 0-1, muki 1 takes bits 4-7, muki 2 takes bits 6-7 into 2-3 and bits 2-3 into 0-1, and
    /// muki 3 takes bits 0-3. Any other muki gives 0. Example: 240 gives 12 for muki 0 and 0 for
    /// muki 3.
    /// </summary>
    private int get_muki_atr(GameLib app, int hit, int muki)
    {
        int result = 0;
        switch (muki)
        {
            case 0:
                result = hit >> 2 & 12 | hit & 3;
                break;
            case 1:
                result = hit >> 4 & 15;
                break;
            case 2:
                result = hit >> 4 & 12 | hit >> 2 & 3;
                break;
            case 3:
                result = hit & 15;
                break;
        }
        return result;
    }
    /// <summary>
    /// Called with a character's new target and true when a move is committed, and with its old
    /// position and false when a route point sets the KEY_DIR_20 flag bit.
    /// </summary>
    private void set_hit_atr(
        GameLib app, 
        short x, 
        short y, 
        int sizX, 
        int sizY, 
        bool flg)
    {
    }
}
