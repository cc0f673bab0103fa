/*
 * Turns queued touch events and an on-screen analog stick into key bit masks, and runs up to two
 * drag regions that report drags, taps on a key grid, and flicks. sys_touch_ctrl drains one half
 * of a double-buffered touch queue into the on, move and off handlers, then releases the stick
 * when no remembered pointer lies inside its area. key_ctrl merges the stick's direction bits with
 * the result of sys_key_ctrl and derives press edges by calling _key_set and then _key_make, which
 * also folds in the back and menu triggers latched by onKeyEventBack and onKeyEventMenu. Drag
 * regions are registered with drag_area_set, polled once per frame with drag_ctrl, which binds one
 * of three touch slots to a region, and dropped through drag_area_reset followed by drag_area_clr.
 */
using UnityEngine;

public partial class gameSystem
{

    /// <summary>
    /// Three pointer slots; a value of -1 in old_mv_x marks a free slot for getPointerId and
    /// last_move_chk.
    /// </summary>
    public volatile int[] old_mv_x = new int[3];

    public volatile int[] old_mv_y = new int[3];

    /// <summary>
    /// Second coordinate pair per pointer slot; last_move_chk tests this pair, not
    /// old_mv_x/old_mv_y, against a rectangle, while occupancy is still read from old_mv_x.
    /// </summary>
    public volatile int[] old_mv_x2 = new int[3];

    public volatile int[] old_mv_y2 = new int[3];

    /// <summary>
    /// Current position of each of the three touch slots, -1 when the slot has no touch; drag_ctrl
    /// only binds a slot whose touch_pos_x is set while its last_touch_pos_x is still -1.
    /// </summary>
    private int[] touch_pos_x = new int[3] {
        -1,
        -1,
        -1
    };
    private int[] touch_pos_y = new int[3] {
        -1,
        -1,
        -1
    };
    /// <summary>
    /// Read by the flick test in drag_ctrl: once a drag's touch is gone, the bound slot with a
    /// last_touch_pos_x other than -1 supplies the end point measured against drag_start.
    /// </summary>
    private int[] last_touch_pos_x = new int[3] {
        -1,
        -1,
        -1
    };
    private int[] last_touch_pos_y = new int[3] {
        -1,
        -1,
        -1
    };
    /// <summary>
    /// Where each touch began; the first drag area in drag_ctrl is tested against this point, so a
    /// touch counts only if it started inside that area.
    /// </summary>
    private int[] first_touch_pos_x = new int[3] {
        -1,
        -1,
        -1
    };
    private int[] first_touch_pos_y = new int[3] {
        -1,
        -1,
        -1
    };

    /// <summary>
    /// Per-region state, indexed by drag_id 0 or 1. drag_start_x and drag_idx use -1 for unset,
    /// drag_mode is 0 until the movement threshold is passed and 1 afterwards, and drag_wait counts
    /// polls to skip.
    /// </summary>
    private int[] drag_set_flg = new int[2];
    private int[] drag_area_x = new int[2];
    private int[] drag_area_y = new int[2];
    private int[] drag_area_wh = new int[2];
    private int[] drag_area_ht = new int[2];
    private int[] drag_area_x2 = new int[2];
    private int[] drag_area_y2 = new int[2];
    private int[] drag_area_wh2 = new int[2];
    private int[] drag_area_ht2 = new int[2];
    private int[] drag_start_x = new int[2];
    private int[] drag_start_y = new int[2];
    private int[] drag_idx = new int[2];
    private int[] drag_mode = new int[2];
    private int[] drag_time = new int[2];
    private int[] drag_key_area_max = new int[2];
    private int[] drag_key_area_xlen = new int[2];
    private int[] drag_key_area_addx = new int[2];
    private int[] drag_key_area_addy = new int[2];
    private int[] drag_key_area_width = new int[2];
    private int[] drag_key_area_height = new int[2];
    private int[] drag_key_area_ofx = new int[2];
    private int[] drag_key_area_ofy = new int[2];
    private int[] drag_reset_flg = new int[2];
    private int[] drag_end_x = new int[2];
    private int[] drag_end_y = new int[2];
    private int[] drag_wait = new int[2];
    private int[] drag_sub_dist_x = new int[2];
    private int[] drag_sub_dist_y = new int[2];
    private int[] drag_btn_mode = new int[2];
    private int[] drag_btn_stat = new int[2];
    private int[] drag_btn_width = new int[2];
    private int[] drag_btn_height = new int[2];
    private int[] drag_btn_list_all_num = new int[2];
    private int[] drag_btn_retu = new int[2];
    private int[] drag_btn_gyo = new int[2];
    private int[] drag_btn_idx = new int[2];
    private int[] drag_btn_add_idx = new int[2];
    private int[] drag_btn_spdx = new int[2];
    private int[] drag_btn_spdy = new int[2];
    private int[] drag_btn_addx = new int[2];
    private int[] drag_btn_addy = new int[2];
    private int[] drag_btn_hoseix = new int[2];
    private int[] drag_btn_hoseiy = new int[2];
    private int[] drag_btn_hosei_addx = new int[2];
    private int[] drag_btn_hosei_addy = new int[2];
    private int[] drag_btn_add_posx = new int[2];
    private int[] drag_btn_add_posy = new int[2];

    /// <summary>
    /// Converts the touch on analog key key_idx into 8-way direction bits in shared_data. Modes 512
    /// and 1024 clear the stick state; modes 256 and 768 read touch position 0 or 2 from
    /// sys_button_set_move; any other mode does nothing.
    /// </summary>
    public void key_on_proc_ana(int key_idx, int key_mode)
    {
        int ana_flg = 0;
        int pos_idx = 0;
        switch (key_mode)
        {
            case 256:
                ana_flg = 1;
                pos_idx = 0;
                break;
            case 512:
            case 1024:
                this.shared_data.analog_key_dir_flg = 0L;
                this.shared_data.analog_key_dir_flg_old = 0L;
                this.shared_data.analog_key_dir_idx_old = 0;
                break;
            case 768:
                ana_flg = 2;
                pos_idx = 2;
                break;
        }
        if (ana_flg != 0)
        {
            // The centre is derived from sys_button_key columns 4 to 9: column 4 minus column 8,
            // plus half of the sum of columns 6 and 8. Column 6 is also used below as the radius
            // limit.
            int center_x = (int)(gameSystem.sys_button_key[key_idx, 4] - gameSystem.sys_button_key[key_idx, 8] + (gameSystem.sys_button_key[key_idx, 6] + gameSystem.sys_button_key[key_idx, 8]) / 2L);
            int center_y = (int)(gameSystem.sys_button_key[key_idx, 5] - gameSystem.sys_button_key[key_idx, 9] + (gameSystem.sys_button_key[key_idx, 7] + gameSystem.sys_button_key[key_idx, 9]) / 2L);
            int touch_x = gameSystem.sys_button_set_move[key_idx, pos_idx, 0];
            int touch_y = gameSystem.sys_button_set_move[key_idx, pos_idx, 1];
            int dx = touch_x - center_x;
            if (dx < 0)
            {
                dx *= -1;
            }
            int dy = touch_y - center_y;
            if (dy < 0)
            {
                dy *= -1;
            }
            int len = (int)Mathf.Sqrt((float)(dx * dx + dy * dy));
            // Only touches within column 6 of the centre are mapped to a direction; anything
            // farther out releases the stick in the else branch.
            if (len >= 0 && len <= gameSystem.sys_button_key[key_idx, 6])
            {
                long dir_key = 0L;
                int dist = this.get_distance(center_x, center_y, touch_x, touch_y);
                // Dead zone near the centre, 20 when gameSystem.japan is set and 22 otherwise: the
                // last emitted key is written back as the current flag once and old_key is
                // cleared, so the stick stays neutral from then on.
                if ((gameSystem.japan && dist < 20) || (!gameSystem.japan && dist < 22))
                {
                    this.shared_data.analog_key_dir_flg = gameSystem.old_key;
                    this.shared_data.analog_key_dir_flg_old = gameSystem.old_key;
                    gameSystem.old_key = 0L;
                    return;
                }
                // The raw angle on a 4096-step circle goes to shared_data.key_deg; the shifted
                // copy below only picks the sector and is kept in analog_key_dir_idx_old.
                int deg = this.search_deg4096(center_x, center_y, touch_x, touch_y);
                this.shared_data.key_deg = deg;
                gameSystem.gameWork.key_dis = 1000;
                int dir8 = gameSystem.E_DIR_8DIR;
                int dir4 = gameSystem.E_DIR_4DIR;
                // Shifting by half a cardinal sector centres each cardinal sector on its angle.
                // For example, a raw angle of 0 becomes dir4/2, which is below dir4 and so gives
                // 64. The loops then wrap any value into 0 to 4095.
                deg += dir4 / 2;
                while (deg < 0)
                {
                    deg += 4096;
                }
                while (deg >= 4096)
                {
                    deg -= 4096;
                }
                // Eight sectors, cardinal ones dir4 wide and diagonal ones dir8 wide, are tested
                // in order against cumulative bounds. Each diagonal value is the OR of its two
                // neighbours, for example 72 = 64|8 and 129 = 128|1.
                if (deg < dir4)
                {
                    dir_key |= 64L;
                }
                else if (deg < dir4 + dir8)
                {
                    dir_key |= 72L;
                }
                else if (deg < dir4 * 2 + dir8)
                {
                    dir_key |= 8L;
                }
                else if (deg < dir4 * 2 + dir8 * 2)
                {
                    dir_key |= 136L;
                }
                else if (deg < dir4 * 3 + dir8 * 2)
                {
                    dir_key |= 128L;
                }
                else if (deg < dir4 * 3 + dir8 * 3)
                {
                    dir_key |= 129L;
                }
                else if (deg < dir4 * 4 + dir8 * 3)
                {
                    dir_key |= 1L;
                }
                else
                {
                    dir_key |= 65L;
                }
                gameSystem.old_key = dir_key;
                this.shared_data.analog_key_dir_flg = dir_key;
                this.shared_data.analog_key_dir_flg_old = dir_key;
                this.shared_data.analog_key_dir_idx_old = deg;
            }
            else
            {
                // Leaving the stick area ends up with old_key and both direction flags at 0 and
                // analog_key_dir_idx_old at -1.
                if (this.shared_data.analog_key_dir_idx_old != -1)
                {
                    this.shared_data.analog_key_dir_flg = this.shared_data.analog_key_dir_flg_old;
                }
                gameSystem.old_key = 0L;
                this.shared_data.analog_key_dir_idx_old = -1;
                this.shared_data.analog_key_dir_flg = 0L;
                this.shared_data.analog_key_dir_flg_old = 0L;
            }
        }
    }

    /// <summary>
    /// Returns 1 when an occupied pointer slot has its old_mv_x2/old_mv_y2 point inside the
    /// half-open rectangle from (sx,sy) up to (ex,ey), otherwise 0; slots are checked in index
    /// order.
    /// </summary>
    private int last_move_chk(int sx, int sy, int ex, int ey)
    {
        for (int i = 0; i < 3; i++)
        {
            if (this.old_mv_x[i] != -1 && sx <= this.old_mv_x2[i] && ex > this.old_mv_x2[i] && sy <= this.old_mv_y2[i] && ey > this.old_mv_y2[i])
            {
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Picks a pointer slot for point (x,y). (0,0) returns -1. An occupied slot within ofs+ofs_add
    /// on both axes is returned at once, the first such slot winning. Otherwise ofs 0 gives the
    /// nearest occupied slot by dx+dy, and any other ofs gives the first free slot, or the nearest
    /// slot when none is free.
    /// </summary>
    private int getPointerId(int x, int y, int ofs, int ofs_add)
    {
        if (x == 0 && y == 0)
        {
            return -1;
        }
        // Only distances below 9999 can be chosen as nearest, and a tie keeps the lower index
        // because the test is strict. Example: slot 0 at (100,100), slot 1 free, point (130,100),
        // ofs 10, ofs_add 5. The range is 15 and dx is 30, so slot 0 is only the nearest; ofs is
        // nonzero and slot 1 is free, so the result is 1. With ofs 0 it would be 0.
        int min_dist = 9999;
        int result = -1;
        int free_idx = -1;
        int range = ofs + ofs_add;
        for (int i = 0; i < 3; i++)
        {
            if (this.old_mv_x[i] == -1)
            {
                if (free_idx == -1)
                {
                    free_idx = i;
                }
            }
            else
            {
                int dx = this.old_mv_x[i] - x;
                if (dx < 0)
                {
                    dx *= -1;
                }
                int dy = this.old_mv_y[i] - y;
                if (dy < 0)
                {
                    dy *= -1;
                }
                if (dx <= range && dy <= range)
                {
                    return i;
                }
                int dist = dx + dy;
                if (min_dist > dist)
                {
                    result = i;
                    min_dist = dist;
                }
            }
        }
        if (ofs == 0)
        {
            return result;
        }
        if (free_idx == -1)
        {
            return result;
        }
        return free_idx;
    }

    /// <summary>
    /// Runs once per frame: processes the touch events queued since the previous call, then checks
    /// whether the analog stick still has a pointer in its area.
    /// </summary>
    private void sys_touch_ctrl()
    {
        gameSystem.old_ev_time += 1L;
        gameSystem.key_up_down_flg = 0;
        // Stays 1 only while the queued events are replayed, and is set back to 0 at the end.
        this.key_ctrl_move_flg = 1;
        // Swaps the double buffer. (swap + 1) & 1 toggles 0 and 1, so the buffer filled last frame
        // is read here while new events go to the other buffer, whose counts are reset.
        gameSystem.sys_touch_now_idx = gameSystem.sys_touch_swap;
        gameSystem.sys_touch_swap = (gameSystem.sys_touch_swap + 1 & 1);
        gameSystem.sys_touch_on_cnt[gameSystem.sys_touch_swap] = 0;
        gameSystem.sys_touch_off_cnt[gameSystem.sys_touch_swap] = 0;
        gameSystem.in_key_work = (gameSystem.out_key_work = 0L);
        gameSystem.key_reset_buff_idx = 0;
        // Entry field 0 selects the handler: 0 for on, 1 for move, 2 for off, with the coordinates
        // in fields 1 and 2. Any other value is skipped.
        for (int i = 0; i < gameSystem.sys_touch_on_cnt[gameSystem.sys_touch_now_idx]; i++)
        {
            if (gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 0] == 0)
            {
                this.sys_key_button_on(gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 1], gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 2], 1);
            }
            else if (gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 0] == 1)
            {
                this.sys_key_button_move(gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 1], gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 2], 1);
            }
            else if (gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 0] == 2)
            {
                this.sys_key_button_off(gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 1], gameSystem.sys_touch_on_buff[gameSystem.sys_touch_now_idx, i, 2], 1);
            }
        }
        // Row 49 of sys_button_key is used as the analog stick area (x, y, width, height in
        // columns 4 to 7), and -1 in column 4 means it is absent.
        if (gameSystem.sys_button_key[49, 4] != -1L)
        {
            int move_x = (int)gameSystem.sys_button_key[49, 4];
            int move_y = (int)gameSystem.sys_button_key[49, 5];
            int ex = move_x + (int)gameSystem.sys_button_key[49, 6];
            int ey = move_y + (int)gameSystem.sys_button_key[49, 7];
            int chk = this.last_move_chk(move_x, move_y, ex, ey);
            // With no remembered pointer inside the stick area and a direction still latched, the
            // stick state and both sys_on_key_buff entries are cleared so the direction does not
            // stick.
            if (chk == -1 || (chk == 0 && this.shared_data.analog_key_dir_flg != 0L))
            {
                this.shared_data.analog_key_dir_flg = 0L;
                this.shared_data.analog_key_dir_flg_old = 0L;
                this.shared_data.analog_key_dir_idx_old = 0;
                for (int j = 0; j < 2; j++)
                {
                    gameSystem.sys_on_key_buff[j] = 0L;
                }
            }
        }
        this.key_ctrl_move_flg = 0;
    }

    /// <summary>
    /// Per-frame key update. It sets the back and end menu flags from the soft key labels, builds
    /// gameWork.key from the analog flags plus sys_key_ctrl, and derives the trigger masks.
    /// </summary>
    private void key_ctrl()
    {
        this.shared_data.analog_gage_y = this.shared_data.analog_gage_y_w[0];
        this.gameLibWork.menu_return[0] = 0;
        this.gameLibWork.menu_return[1] = 0;
        this.gameLibWork.menu_end[0] = 0;
        this.gameLibWork.menu_end[1] = 0;
        // Slot 0 accepts more labels than slot 1: two literal labels and e_sftKeyTbl[3] or [4] for
        // return, against one literal and e_sftKeyTbl[3] for slot 1. onKeyEventBack tests these
        // flags first.
        if (this.gameLibWork.soft_label[0] != null)
        {
            if (this.gameLibWork.soft_label[0] == "戻る" || this.gameLibWork.soft_label[0] == "やめる")
            {
                this.gameLibWork.menu_return[0] = 1;
            }
            if (this.gameLibWork.soft_label[0] == "終了")
            {
                this.gameLibWork.menu_end[0] = 1;
            }
            if (this.gameLibWork.soft_label[0] == gameSystem.e_sftKeyTbl[3] || this.gameLibWork.soft_label[0] == gameSystem.e_sftKeyTbl[4])
            {
                this.gameLibWork.menu_return[0] = 1;
            }
            if (this.gameLibWork.soft_label[0] == gameSystem.e_sftKeyTbl[1])
            {
                this.gameLibWork.menu_end[0] = 1;
            }
        }
        if (this.gameLibWork.soft_label[1] != null)
        {
            if (this.gameLibWork.soft_label[1] == "戻る")
            {
                this.gameLibWork.menu_return[1] = 1;
            }
            if (this.gameLibWork.soft_label[1] == "終了")
            {
                this.gameLibWork.menu_end[1] = 1;
            }
            if (this.gameLibWork.soft_label[1] == gameSystem.e_sftKeyTbl[3])
            {
                this.gameLibWork.menu_return[1] = 1;
            }
            if (this.gameLibWork.soft_label[1] == gameSystem.e_sftKeyTbl[1])
            {
                this.gameLibWork.menu_end[1] = 1;
            }
        }
        int idx = this.sys_key_buff_idx_chg();
        // When chk_key_req_ana returns 0 the stick direction is dropped before it is copied into
        // gameWork.key, and sys_katamui_sensor_ctrl runs in between.
        if (this.chk_key_req_ana() == 0)
        {
            this.shared_data.analog_key_dir_flg = 0L;
        }
        this.sys_katamui_sensor_ctrl();
        gameSystem.gameWork.key = this.shared_data.analog_key_dir_flg;
        long now_key;
        long up_key;
        // A result of -1 from sys_key_ctrl clears the analog flag, all key and trigger masks for
        // this frame, and treats both now and up keys as 0.
        if ((now_key = this.sys_key_ctrl(idx, out up_key)) == -1L)
        {
            this.shared_data.analog_key_dir_flg = 0L;
            gameSystem.gameWork.key = 0L;
            gameSystem.gameWork.key_trg = 0L;
            this.gameLibWork.joyTrg = 0L;
            this.gameLibWork.joyNowTrg = 0L;
            now_key = 0L;
            up_key = 0L;
        }
        gameSystem.gameWork.key |= now_key;
        gameSystem.gameWork.up_key = up_key;
        // _key_set must run before _key_make, because _key_make reads the app.joy stored by
        // _key_set.
        this._key_set(this.gameLibWork, gameSystem.gameWork.key, gameSystem.gameWork.up_key);
        this._key_make(this.gameLibWork);
        gameSystem.gameWork.key_trg = this.gameLibWork.joyTrg;
        if (this.shared_data.not_sel_cnt > 0)
        {
            this.shared_data.not_sel_cnt--;
        }
        // 201 is 128|64|8|1, the four single direction bits used by key_on_proc_ana; any of them
        // held clears old_key.
        if ((this.gameLibWork.joy & 201L) != 0L)
        {
            gameSystem.old_key = 0L;
        }
    }

    /// <summary>
    /// Shifts joy into joyKeyOld and stores this frame's held keys and released keys.
    /// </summary>
    public void _key_set(gameSystem.GameLib app, long now_key, long up_key)
    {
        app.joyKeyOld = app.joy;
        app.joy = now_key;
        app.joyOffTrg = up_key;
    }

    /// <summary>
    /// Computes the edge masks from joy and the previous frame's joyOld. joyNowTrg holds the press
    /// edge, for example joyOld 0101 and joy 0110 give (0011 &amp; 0110) = 0010. joyTrg is then
    /// replaced by the released bits still present in joy, plus any pending back or menu trigger.
    /// </summary>
    public void _key_make(gameSystem.GameLib app)
    {
        long joy = app.joy;
        app.joyTrg = ((joy ^ app.joyOld) & joy);
        app.joyAdd = (joy | app.joyOld);
        app.joyAddTrg = ((app.joyAdd ^ app.joyAddOld) & app.joyAdd);
        // backKeyOnFlg is set only when a back trigger is pending and onKeyEventBack set
        // backKeyPadFlg since the last call; the pad flag is consumed here either way.
        gameSystem.backKeyOnFlg = 0;
        if (gameSystem.backKeyTrg != 0L && gameSystem.backKeyPadFlg != 0)
        {
            gameSystem.backKeyOnFlg = 1;
        }
        gameSystem.backKeyPadFlg = 0;
        app.joyNowTrg = app.joyTrg;
        app.joyTrg = (app.joyOffTrg & app.joy);
        // The back and menu triggers are added once and cleared, so each latched event reaches
        // joyTrg in a single frame.
        app.joyTrg |= gameSystem.backKeyTrg;
        gameSystem.backKeyTrg = 0L;
        app.joyTrg |= gameSystem.menuKeyTrg;
        gameSystem.menuKeyTrg = 0L;
        // While a flip lock count is nonzero all outputs are zeroed and joy_wait is reset to 2.
        // After that, each call decrements joy_wait and keeps zeroing until it reaches 0. For
        // example, joy_wait 3 set by onKeyEventBack suppresses two calls and lets the third pass.
        if (this.gameLibWork.not_flip_cnt != 0 || this.gameLibWork.not_flip_cnt_w != 0)
        {
            app.joyTrg = 0L;
            app.joy = 0L;
            app.joy_wait = 2L;
            app.joyAdd = 0L;
            app.joyAddTrg = 0L;
            app.joyNowTrg = 0L;
        }
        else if (app.joy_wait > 0L)
        {
            app.joy_wait -= 1L;
            if (app.joy_wait > 0L)
            {
                app.joyTrg = 0L;
                app.joy = 0L;
                app.joyAdd = 0L;
                app.joyAddTrg = 0L;
                app.joyNowTrg = 0L;
            }
        }
        // joyOld takes the local joy read before any zeroing, so press edges keep tracking real
        // input during suppression.
        app.joyAddOld = app.joyAdd;
        app.joyOld = joy;
    }

    /// <summary>
    /// Handles a back event by the first matching case in priority order: a soft key return flag,
    /// an open dialog, resetting the battle command phase, closing the button display, a pending
    /// backKeyChk, and finally game end handling when mode is 0.
    /// </summary>
    public void onKeyEventBack(int mode)
    {
        if (this.gameLibWork.menu_return[0] == 1)
        {
            gameSystem.backKeyTrg |= 256L;
        }
        else if (this.gameLibWork.menu_return[1] == 1)
        {
            gameSystem.backKeyTrg |= 512L;
        }
        else if (this.gameLibWork.dialogFlg != 0 || this.gameLibWork.ret_sel_flg != 0)
        {
            gameSystem.backKeyTrg |= 1024L;
        }
        else if (this.gameLibWork.btl_com_pha != 0 && this.gameLibWork.gamPha == 34)
        {
            // In phase 34 the command phase is reset only when trans_action_time is 0; otherwise
            // the event does nothing here.
            if (this.gameLibWork.trans_action_time == 0)
            {
                this.btl_com_pha_reset(this.gameLibWork);
            }
        }
        else if (this.gameLibWork.stan_button_draw_time != 0 && this.gameLibWork.gamPha == 34)
        {
            this.gameLibWork.stan_button_ani_time = 0;
            this.gameLibWork.stan_button_draw_time = 0;
        }
        else if (gameSystem.backKeyChk != 0L)
        {
            gameSystem.backKeyTrg |= gameSystem.backKeyChk;
            gameSystem.backKeyChk = 0L;
        }
        else if (mode == 0)
        {
            // From game_end_flg 0 with back enabled, moves to 1 and sets joy_wait 3 so the next
            // inputs are swallowed. Values above 2 other than 5 go to 4, and in phase 7 key work
            // and cursor position are also reset.
            if (this.gameLibWork.game_end_flg == 0 && this.back_enable_flg != 0)
            {
                this.gameLibWork.game_end_flg = 1;
                this.gameLibWork.joy_wait = 3L;
            }
            else if (this.gameLibWork.game_end_flg > 2 && this.gameLibWork.game_end_flg != 5)
            {
                this.gameLibWork.game_end_flg = 4;
                if (this.gameLibWork.gamPha == 7)
                {
                    this.sys_key_work_init();
                    this.check_dem_key_csr_pos_set(this.gameLibWork.selNum, -1);
                }
            }
        }
        // Set on every call, whichever case matched, so _key_make can confirm the next back
        // trigger.
        gameSystem.backKeyPadFlg = 1;
    }

    /// <summary>
    /// Moves a pending menu key mask into menuKeyTrg, where the next _key_make adds it to joyTrg
    /// and clears it.
    /// </summary>
    public void onKeyEventMenu()
    {
        if (this.shared_data.menuKeyChk != 0L)
        {
            gameSystem.menuKeyTrg |= this.shared_data.menuKeyChk;
            this.shared_data.menuKeyChk = 0L;
        }
    }

    /// <summary>
    /// Fully resets both regions, marking them unset with no drag in progress and a wait of 5 polls
    /// before drag_ctrl responds.
    /// </summary>
    public void drag_area_init()
    {
        for (int i = 0; i < 2; i++)
        {
            this.drag_set_flg[i] = 0;
            this.drag_reset_flg[i] = 0;
            this.drag_start_x[i] = -1;
            this.drag_start_y[i] = -1;
            this.drag_end_x[i] = -1;
            this.drag_end_y[i] = -1;
            this.drag_idx[i] = -1;
            this.drag_mode[i] = 0;
            this.drag_time[i] = 0;
            this.drag_key_area_max[i] = 0;
            this.drag_wait[i] = 5;
            this.drag_sub_dist_x[i] = 0;
            this.drag_sub_dist_y[i] = 0;
        }
    }

    /// <summary>
    /// Marks both regions for removal. drag_area_set_sub or a drag_ctrl poll past its wait clears
    /// the mark again, and drag_area_clr removes only the regions still marked.
    /// </summary>
    public void drag_area_reset()
    {
        for (int i = 0; i < 2; i++)
        {
            this.drag_reset_flg[i] = 1;
        }
    }

    public void drag_area_clr()
    {
        for (int i = 0; i < 2; i++)
        {
            if (this.drag_set_flg[i] == 1 && this.drag_reset_flg[i] == 1)
            {
                this.drag_set_flg[i] = 0;
                this.drag_start_x[i] = -1;
                this.drag_start_y[i] = -1;
                this.drag_end_x[i] = -1;
                this.drag_end_y[i] = -1;
                this.drag_idx[i] = -1;
                this.drag_mode[i] = 0;
                this.drag_time[i] = 0;
                this.drag_key_area_max[i] = 0;
                this.drag_wait[i] = 5;
                this.drag_sub_dist_x[i] = 0;
                this.drag_sub_dist_y[i] = 0;
            }
        }
    }

    /// <summary>
    /// Sets how many drag_ctrl polls are skipped; drag_id must be 0 or 1.
    /// </summary>
    public void drag_ctrl_wait_set(int drag_id, int wait)
    {
        this.drag_wait[drag_id] = wait;
    }

    /// <summary>
    /// Moves the start point of a drag in progress to the bound touch plus (ofx,ofy). Together the
    /// two slot clauses accept only the slot already bound to this drag, and only while it lies
    /// strictly inside the first area.
    /// </summary>
    public void drag_ctrl_start_pos_set(int drag_id, int ofx, int ofy)
    {
        if (this.drag_start_x[drag_id] != -1)
        {
            int drag_area_x = this.drag_area_x[drag_id];
            int drag_area_y = this.drag_area_y[drag_id];
            int drag_area_wh = this.drag_area_wh[drag_id];
            int drag_area_ht = this.drag_area_ht[drag_id];
            int drag_idx;
            for (drag_idx = 0; drag_idx < 3; drag_idx++)
            {
                if (this.touch_pos_x[drag_idx] != -1 && this.last_touch_pos_x[drag_idx] == -1 && (this.drag_idx[drag_id] == -1 || this.drag_idx[drag_id] == drag_idx) && (this.drag_idx[drag_id] != -1 && this.touch_pos_x[drag_idx] > drag_area_x && this.touch_pos_x[drag_idx] < drag_area_x + drag_area_wh && this.touch_pos_y[drag_idx] > drag_area_y && this.touch_pos_y[drag_idx] < drag_area_y + drag_area_ht))
                {
                    break;
                }
            }
            if (drag_idx < 3)
            {
                this.drag_start_x[drag_id] = this.touch_pos_x[drag_idx] + ofx;
                this.drag_start_y[drag_id] = this.touch_pos_y[drag_idx] + ofy;
                this.drag_sub_dist_x[drag_id] = 0;
                this.drag_sub_dist_y[drag_id] = 0;
                // An offset of 5 or more counts as movement at once. Its absolute values are kept
                // in drag_sub_dist so the flick test in drag_ctrl subtracts them. Example: ofx
                // -10, ofy 0 gives distance 10, mode 1, drag_sub_dist_x 10.
                if ((ofx != 0 || ofy != 0) && this.get_distance(this.drag_start_x[drag_id], this.drag_start_y[drag_id], this.touch_pos_x[drag_idx], this.touch_pos_y[drag_idx]) >= 5)
                {
                    this.drag_mode[drag_id] = 1;
                    this.drag_sub_dist_x[drag_id] = ofx;
                    if (this.drag_sub_dist_x[drag_id] < 0)
                    {
                        this.drag_sub_dist_x[drag_id] *= -1;
                    }
                    this.drag_sub_dist_y[drag_id] = ofy;
                    if (this.drag_sub_dist_y[drag_id] < 0)
                    {
                        this.drag_sub_dist_y[drag_id] *= -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Registers a region whose tracking area is the same rectangle as its start area.
    /// </summary>
    public void drag_area_set(int drag_id, int x, int y, int wh, int ht, int key_area_ofx, int key_area_ofy, int key_area_max, int key_area_xlen, int key_area_width, int key_area_height, int key_area_addx, int key_area_addy)
    {
        this.drag_area_set_sub(drag_id, x, y, wh, ht, x, y, wh, ht, key_area_ofx, key_area_ofy, key_area_max, key_area_xlen, key_area_width, key_area_height, key_area_addx, key_area_addy);
    }

    /// <summary>
    /// The first rectangle must contain where a touch began; the second keeps a bound touch alive
    /// as it moves. Only x and y get the screen offset, not the sizes. The key grid has
    /// key_area_max cells, key_area_xlen per row, so xlen must be nonzero whenever max is above 0.
    /// </summary>
    public void drag_area_set_sub(int drag_id, int x, int y, int wh, int ht, int x2, int y2, int wh2, int ht2, int key_area_ofx, int key_area_ofy, int key_area_max, int key_area_xlen, int key_area_width, int key_area_height, int key_area_addx, int key_area_addy)
    {
        this.drag_set_flg[drag_id] = 1;
        this.drag_reset_flg[drag_id] = 0;
        this.drag_area_x[drag_id] = x + this.screen_ofx;
        this.drag_area_y[drag_id] = y + this.screen_ofy;
        this.drag_area_wh[drag_id] = wh;
        this.drag_area_ht[drag_id] = ht;
        this.drag_area_x2[drag_id] = x2 + this.screen_ofx;
        this.drag_area_y2[drag_id] = y2 + this.screen_ofy;
        this.drag_area_wh2[drag_id] = wh2;
        this.drag_area_ht2[drag_id] = ht2;
        this.drag_key_area_max[drag_id] = key_area_max;
        this.drag_key_area_xlen[drag_id] = key_area_xlen;
        this.drag_key_area_addx[drag_id] = key_area_addx;
        this.drag_key_area_addy[drag_id] = key_area_addy;
        this.drag_key_area_width[drag_id] = key_area_width;
        this.drag_key_area_height[drag_id] = key_area_height;
        this.drag_key_area_ofx[drag_id] = key_area_ofx;
        this.drag_key_area_ofy[drag_id] = key_area_ofy;
    }

    /// <summary>
    /// Polls one region once per frame. Returns 0 when idle, waiting or after a plain release; 1
    /// while a drag is moving; 18 with key_on_area for a tap on a grid cell; 19 when a direction
    /// key cancels; 2 to 17 for a flick. Movement goes out through the out parameters.
    /// </summary>
    public int drag_ctrl(int drag_id, out int move_add_pos_x, out int move_add_pos_y, out int key_on_area, out int move_ofs_x, out int move_ofs_y, bool flick_on)
    {
        int result = 0;
        move_add_pos_x = 0;
        move_add_pos_y = 0;
        key_on_area = -1;
        move_ofs_x = -1;
        move_ofs_y = -1;
        if (this.drag_set_flg[drag_id] == 0)
        {
            return 0;
        }
        if (this.drag_wait[drag_id] > 0)
        {
            this.drag_wait[drag_id]--;
            return 0;
        }
        int area_x = this.drag_area_x[drag_id];
        int area_y = this.drag_area_y[drag_id];
        int area_wh = this.drag_area_wh[drag_id];
        int area_ht = this.drag_area_ht[drag_id];
        int area_x2 = this.drag_area_x2[drag_id];
        int area_y2 = this.drag_area_y2[drag_id];
        int area_wh2 = this.drag_area_wh2[drag_id];
        int area_ht2 = this.drag_area_ht2[drag_id];
        // Polling keeps the region alive against drag_area_reset.
        this.drag_reset_flg[drag_id] = 0;
        // Any held direction bit (201) cancels the drag and unbinds the slot, so the pad wins over
        // touch.
        if ((this.gameLibWork.joy & 201L) != 0L)
        {
            this.drag_start_x[drag_id] = -1;
            this.drag_start_y[drag_id] = -1;
            this.drag_idx[drag_id] = -1;
            this.drag_mode[drag_id] = 0;
            this.drag_time[drag_id] = 0;
            return 19;
        }
        int touch_idx;
        for (touch_idx = 0; touch_idx < 3; touch_idx++)
        {
            // Bounds are strict, so a touch exactly on an edge does not count. An unbound region
            // accepts a touch that began in the first area. A bound region also keeps its slot
            // while the current point is inside the second area.
            if (this.touch_pos_x[touch_idx] != -1 && this.last_touch_pos_x[touch_idx] == -1 && (this.drag_idx[drag_id] == -1 || this.drag_idx[drag_id] == touch_idx) && ((this.first_touch_pos_x[touch_idx] > area_x && this.first_touch_pos_x[touch_idx] < area_x + area_wh && this.first_touch_pos_y[touch_idx] > area_y && this.first_touch_pos_y[touch_idx] < area_y + area_ht) || (this.drag_idx[drag_id] != -1 && this.touch_pos_x[touch_idx] > area_x2 && this.touch_pos_x[touch_idx] < area_x2 + area_wh2 && this.touch_pos_y[touch_idx] > area_y2 && this.touch_pos_y[touch_idx] < area_y2 + area_ht2)))
            {
                break;
            }
        }
        if (touch_idx < 3)
        {
            this.drag_idx[drag_id] = touch_idx;
            // drag_time is capped at 10, which is still enough for the flick limit of 7 below.
            if (this.drag_time[drag_id] < 10)
            {
                this.drag_time[drag_id]++;
            }
            int pos_x = this.touch_pos_x[touch_idx];
            int pos_y = this.touch_pos_y[touch_idx];
            this.drag_end_x[drag_id] = pos_x;
            this.drag_end_y[drag_id] = pos_y;
            move_ofs_x = pos_x - area_x;
            move_ofs_y = pos_y - area_y;
            // The first frame only records the start, so movement is 0. Later frames report the
            // offset from the start but keep it 0 until the touch has moved 15 or more, after
            // which drag_mode stays 1.
            if (this.drag_start_x[drag_id] == -1)
            {
                this.drag_start_x[drag_id] = pos_x;
                this.drag_start_y[drag_id] = pos_y;
            }
            else
            {
                move_add_pos_x = pos_x - this.drag_start_x[drag_id];
                move_add_pos_y = pos_y - this.drag_start_y[drag_id];
                if (this.drag_mode[drag_id] == 0)
                {
                    if (this.get_distance(this.drag_start_x[drag_id], this.drag_start_y[drag_id], pos_x, pos_y) >= 15)
                    {
                        this.drag_mode[drag_id] = 1;
                    }
                    else
                    {
                        move_add_pos_x = 0;
                        move_add_pos_y = 0;
                    }
                }
            }
            result = this.drag_mode[drag_id];
        }
        else
        {
            // Touch released before moving: a tap. The last point is tested against the key grid.
            // Cell i sits at column i % xlen and row i / xlen, offset by the area origin plus
            // key_area_ofx/ofy. For example, with xlen 3, addx 40 and addy 30, cell 4 starts 40
            // right and 30 down.
            if (this.drag_mode[drag_id] == 0 && this.drag_start_x[drag_id] != -1)
            {
                move_ofs_x = this.drag_end_x[drag_id] - area_x;
                move_ofs_y = this.drag_end_y[drag_id] - area_y;
                if (this.drag_key_area_max[drag_id] > 0)
                {
                    area_x += this.drag_key_area_ofx[drag_id];
                    area_y += this.drag_key_area_ofy[drag_id];
                    int drag_key_area_max;
                    for (drag_key_area_max = this.drag_key_area_max[drag_id], touch_idx = 0; touch_idx < drag_key_area_max; touch_idx++)
                    {
                        if (this.drag_end_x[drag_id] > area_x + touch_idx % this.drag_key_area_xlen[drag_id] * this.drag_key_area_addx[drag_id] && this.drag_end_x[drag_id] < area_x + touch_idx % this.drag_key_area_xlen[drag_id] * this.drag_key_area_addx[drag_id] + this.drag_key_area_width[drag_id] && this.drag_end_y[drag_id] > area_y + touch_idx / this.drag_key_area_xlen[drag_id] * this.drag_key_area_addy[drag_id] && this.drag_end_y[drag_id] < area_y + touch_idx / this.drag_key_area_xlen[drag_id] * this.drag_key_area_addy[drag_id] + this.drag_key_area_height[drag_id])
                        {
                            key_on_area = touch_idx;
                            break;
                        }
                    }
                    if (key_on_area >= 0)
                    {
                        result = 18;
                    }
                }
            }
            else if (flick_on && this.drag_time[drag_id] < 7 && this.drag_mode[drag_id] == 1)
            {
                for (touch_idx = 0; touch_idx < 3; touch_idx++)
                {
                    if (this.last_touch_pos_x[touch_idx] != -1 && this.drag_idx[drag_id] == touch_idx)
                    {
                        break;
                    }
                }
                if (touch_idx < 3)
                {
                    int dist_x = this.drag_start_x[drag_id] - this.last_touch_pos_x[touch_idx];
                    if (dist_x < 0)
                    {
                        dist_x *= -1;
                    }
                    int dist_y = this.drag_start_y[drag_id] - this.last_touch_pos_y[touch_idx];
                    if (dist_y < 0)
                    {
                        dist_y *= -1;
                    }
                    if (this.drag_sub_dist_x[drag_id] != 0)
                    {
                        dist_x -= this.drag_sub_dist_x[drag_id];
                    }
                    if (this.drag_sub_dist_y[drag_id] != 0)
                    {
                        dist_y -= this.drag_sub_dist_y[drag_id];
                    }
                    if (dist_x > 20 || dist_y > 20)
                    {
                        // The larger axis wins, and ties go to x. The base is 10 on x, or 2 when x
                        // grew from the start; on y it is 6, or 14 when y grew. Then 1, 2 or 3 is
                        // added above 30, 70 or 100. Example: start x 200 and end x 120 give
                        // dist_x 80, base 10, result 12.
                        if (dist_x >= dist_y)
                        {
                            result = 10;
                            if (this.drag_start_x[drag_id] - this.last_touch_pos_x[touch_idx] < 0)
                            {
                                result = 2;
                            }
                            if (dist_x > 100)
                            {
                                result += 3;
                            }
                            else if (dist_x > 70)
                            {
                                result += 2;
                            }
                            else if (dist_x > 30)
                            {
                                result++;
                            }
                        }
                        else
                        {
                            result = 6;
                            if (this.drag_start_y[drag_id] - this.last_touch_pos_y[touch_idx] < 0)
                            {
                                result = 14;
                            }
                            if (dist_y > 100)
                            {
                                result += 3;
                            }
                            else if (dist_y > 70)
                            {
                                result += 2;
                            }
                            else if (dist_y > 30)
                            {
                                result++;
                            }
                        }
                    }
                }
                move_add_pos_x = this.drag_end_x[drag_id] - this.drag_start_x[drag_id];
                move_add_pos_y = this.drag_end_y[drag_id] - this.drag_start_y[drag_id];
            }
            else if (this.drag_mode[drag_id] == 1)
            {
                move_add_pos_x = this.drag_end_x[drag_id] - this.drag_start_x[drag_id];
                move_add_pos_y = this.drag_end_y[drag_id] - this.drag_start_y[drag_id];
                move_ofs_x = this.drag_end_x[drag_id] - area_x;
                move_ofs_y = this.drag_end_y[drag_id] - area_y;
            }
            // Every release path unbinds the slot and resets start and mode; drag_end is kept, so
            // the last point stays readable.
            this.drag_idx[drag_id] = -1;
            this.drag_time[drag_id] = 0;
            this.drag_start_x[drag_id] = -1;
            this.drag_start_y[drag_id] = -1;
            this.drag_sub_dist_x[drag_id] = 0;
            this.drag_sub_dist_y[drag_id] = 0;
            this.drag_mode[drag_id] = 0;
        }
        return result;
    }

    /// <summary>
    /// Stores list layout and resets the motion fields for one region. drag_btn_gyo takes dsp_max.
    /// </summary>
    private void drag_button_init(int drag_id, int mode, int width, int height, int list_all_num, int dsp_max, int retu, int idx)
    {
        this.drag_btn_mode[drag_id] = mode;
        this.drag_btn_width[drag_id] = width;
        this.drag_btn_height[drag_id] = height;
        this.drag_btn_list_all_num[drag_id] = list_all_num;
        this.drag_btn_retu[drag_id] = retu;
        this.drag_btn_gyo[drag_id] = dsp_max;
        this.drag_btn_stat[drag_id] = 0;
        this.drag_btn_idx[drag_id] = idx;
        this.drag_btn_add_idx[drag_id] = 0;
        this.drag_btn_spdx[drag_id] = 0;
        this.drag_btn_spdy[drag_id] = 0;
        this.drag_btn_addx[drag_id] = 0;
        this.drag_btn_addy[drag_id] = 0;
        this.drag_btn_hoseix[drag_id] = 0;
        this.drag_btn_hoseiy[drag_id] = 0;
        this.drag_btn_hosei_addx[drag_id] = 0;
        this.drag_btn_hosei_addy[drag_id] = 0;
        this.drag_btn_add_posx[drag_id] = 0;
        this.drag_btn_add_posy[drag_id] = 0;
    }

    /// <summary>
    /// Syncs drag_btn_idx to list_start only while the region is set and every status, speed and
    /// correction field is 0, so an index in motion is not overwritten.
    /// </summary>
    private void drag_button_idx_chk(int drag_id, int list_start)
    {
        if (this.drag_set_flg[drag_id] != 0)
        {
            if (this.drag_btn_stat[drag_id] == 0 && this.drag_btn_spdx[drag_id] == 0 && this.drag_btn_spdy[drag_id] == 0 && this.drag_btn_hoseix[drag_id] == 0 && this.drag_btn_hoseiy[drag_id] == 0 && list_start != this.drag_btn_idx[drag_id])
            {
                this.drag_btn_idx[drag_id] = list_start;
            }
        }
    }

    /// <summary>
    /// Returns 1 while the region is set and any status, speed or correction field is nonzero, and
    /// 0 otherwise, the same fields drag_button_idx_chk requires to be 0.
    /// </summary>
    private int drag_button_stat_chk(int drag_id)
    {
        int result = 0;
        if (this.drag_set_flg[drag_id] == 0)
        {
            return 0;
        }
        if (this.drag_btn_stat[drag_id] != 0 || this.drag_btn_spdx[drag_id] != 0 || this.drag_btn_spdy[drag_id] != 0 || this.drag_btn_hoseix[drag_id] != 0 || this.drag_btn_hoseiy[drag_id] != 0)
        {
            result = 1;
        }
        return result;
    }
}
