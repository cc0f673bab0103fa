/*
 * Sets up and draws parts of the game's shared state, with helpers that read their inputs from the
 * GameLib passed in and from the shared_data object. app_mem_init fills the inner arrays of the
 * jagged tables on GameLib and builds the KeyOfs entries, so it must run before any code indexes
 * those tables; cock_waku_draw later reads key_disp_ofs[0]. The two volume methods turn saved
 * percentages into 0–1 factors for Slb.SndDrv. The drawing methods stack: draw_ptn2 and
 * draw_ptn_center2 wrap draw_ptn, window_draw3 builds bordered panels from mode bits, and
 * cock_waku_draw uses window_draw3 for its heal prompt. The digit helpers split an integer into
 * decimal digits, lowest digit first.
 */
using System;

public partial class gameSystem {
    /// <summary>
    /// Per-digit string tables read by get_str_large_num, indexed by a digit 0–9, so each needs ten
    /// entries; japan picks this table, otherwise e_num_str_large is used.
    /// </summary>
    private string[] num_str_large;
    private string[] e_num_str_large;

    /// <summary>
    /// Fills each outer array with fresh inner arrays of fixed size; every outer array must already
    /// exist and be at least as long as its loop count, or the assignment throws
    /// IndexOutOfRangeException.
    /// </summary>
    private void app_mem_init (GameLib app)
    {
        int     ui;

        // Each of the 254 entries gets 200 slots in three parallel tables, so one index ui
        // addresses matching rows in map_emy_data, map_ex_data and map_ex_data_hit.
        for( ui = 0; ui < 254; ui++ ) {
            app.map_emy_data[ui] = new sbyte[200];
            app.map_ex_data[ui] = new sbyte[200];
            app.map_ex_data_hit[ui] = new short[200];
        }

        for( ui = 0; ui < KEY_DIR_ANA_ALL; ui++ ) {
            app.scr_stop[ui] = new short[4];
        }

        for( ui = 0; ui < 100; ui++ ) {
            app.map_worp[ui] = new sbyte[11];
        }

        // Three rows, each pairing 105 shorts with 6 strings; the string slots are left null until
        // set elsewhere.
        for( ui = 0; ui < 3; ui++ ) {
            app.sav_tmp_dat[ui] = new short[105];
            app.sav_tmp_dat_name[ui] = new string[6];
        }

        for( ui = 0; ui < 4; ui++ ) {
            app.map_item_max_keep_tbl[ui] = new sbyte[2];

            app.lvup_cnt[ui] = new sbyte[4];
            app.lvup_ani[ui] = new sbyte[4];
        }

        for( ui = 0; ui < 6; ui++ ) {
            app.map_mon_put_dat[ui] = new short[2];
        }

        for ( ui = 0; ui < 3; ui++ ) {
               app.map_mon_pat_tbl[ui] = new short[6];
		}

        for( ui = 0; ui < 6; ui++ ) {
            app.monster_dat_tbl[ui] = new Int32[KEY_DIR_8];

            app.btl_mon_ev_cnt[ui] = new sbyte[KEY_DIR_8];
            app.steal_end_chk[ui] = new bool[3];
            app.btl_mon_ev_chk[ui] = new bool[KEY_DIR_8];

            app.btl_emy_skill[ui] = new short[5];
        }

        for( ui = 0; ui < 300; ui++ ) {
            app._tex_size[ui] = new short[2];
        }


        for( ui = 0; ui < 4; ui++ ) {
            app.btl_get_skill[ui] = new short[KEY_DIR_18];
        }

        for( ui = 0; ui < 10; ui++ ) {
            app.draw_2d_req_efe_tbl[ui] = new Int32[3];
        }

        // 180 rows: req_dam_tbl gets 9 shorts per row, and btl_dam_moji gets a 6 by 3 grid of
        // sbytes, giving the shape [180][6][3].
        for( ui = 0; ui < 180; ui++ ) {
            app.req_dam_tbl[ui] = new short[9];

            app.btl_dam_moji[ui] = new sbyte[6][];
            for (int yi = 0; yi < 6; yi++) {
                app.btl_dam_moji[ui][yi] = new sbyte[3];
            }
        }


        for( ui = 0; ui < KEY_DIR_0; ui++ ) {
            app.btl_chr_stat_counter[ui] = new sbyte[KEY_DIR_17];
            app.btl_stat_chk_start_cnt[ui] = new sbyte[KEY_DIR_17];
            app.btl_stat_chk_max_cnt[ui] = new sbyte[KEY_DIR_17];
        }


        // The move_* tables share the shape [KEY_DIR_4][KEY_DIR_8], so a pair (ui, yi) indexes the
        // same slot in all of them; the parallel arrays have to stay equal in size for that to
        // hold.
        for( ui = 0; ui < KEY_DIR_4; ui++ ) {
            app.move_pos_x[ui] = new short[KEY_DIR_8];
            app.move_pos_y[ui] = new short[KEY_DIR_8];
            app.move_spd[ui] = new short[KEY_DIR_8];
            app.move_wait[ui] = new short[KEY_DIR_8];
            app.move_muki[ui] = new sbyte[KEY_DIR_8];
            app.move_jmp[ui] = new sbyte[KEY_DIR_8];
            app.move_pyon_cnt[ui] = new sbyte[KEY_DIR_8];
            app.move_flg_set[ui] = new Int32[KEY_DIR_8];
            app.move_flg_clr[ui] = new Int32[KEY_DIR_8];
            app.move_pyon_rot[ui] = new sbyte[KEY_DIR_8];
            app.move_pru_cnt[ui] = new sbyte[KEY_DIR_8];
            app.move_ptn_num[ui] = new short[KEY_DIR_8];
            app.move_ang[ui] = new sbyte[KEY_DIR_8];
            app.move_ang_cnt[ui] = new sbyte[KEY_DIR_8];

            app.move_alpha[ui] = new sbyte[KEY_DIR_8];
            app.move_alpha_time[ui] = new sbyte[KEY_DIR_8];

            app.move_efe_para[ui] = new sbyte[KEY_DIR_8][];
            app.move_snd_para[ui] = new sbyte[KEY_DIR_8][];
            for (int yi = 0; yi < KEY_DIR_8; yi++) {
                app.move_efe_para[ui][yi] = new sbyte[7];
                app.move_snd_para[ui][yi] = new sbyte[2];
            }
            // These three tables are one level deeper, [ui][yi][0][2]: each slot holds a
            // one-element array, and that element is a two-short array.
            app.move_fset_para[ui] = new short[KEY_DIR_8][][];
            app.move_hset_para[ui] = new short[KEY_DIR_8][][];
            app.move_cmd_para[ui] = new short[KEY_DIR_8][][];
            for (int yi = 0; yi < KEY_DIR_8; yi++) {
                app.move_fset_para[ui][yi] = new short[1][];
                app.move_hset_para[ui][yi] = new short[1][];
                app.move_cmd_para[ui][yi] = new short[1][];

                for (int yyi = 0; yyi < 1; yyi++) {
                    app.move_fset_para[ui][yi][yyi] = new short[2];
                    app.move_hset_para[ui][yi][yyi] = new short[2];
                    app.move_cmd_para[ui][yi][yyi] = new short[2];
                }
            }

            app.move_pyon_rot_frame[ui] = new sbyte[KEY_DIR_8];


            app.move_draw_ofx[ui] = new sbyte[KEY_DIR_8];
            app.move_draw_ofy[ui] = new sbyte[KEY_DIR_8];

            app.move_blend_add[ui] = new sbyte[KEY_DIR_8];
            app.move_blend_add_cnt[ui] = new sbyte[KEY_DIR_8];
            app.move_blend_add_time[ui] = new sbyte[KEY_DIR_8];

            app.move_pos_z[ui] = new Int32[KEY_DIR_8];
            app.move_zspd[ui] = new Int32[KEY_DIR_8];
        }

        for( ui = 0; ui < 8; ui++ ) {
            app.time_stop_data[ui] = new short[4];
        }

        // The wk_move_* arrays have the same per-slot shape as one row of the move_* tables (7 and
        // 2 sbytes, and [1][2] shorts), but they have no outer ui level.
        for( ui = 0; ui < KEY_DIR_8; ui++ ) {
            app.wk_move_efe_para[ui] = new sbyte[7];
            app.wk_move_snd_para[ui] = new sbyte[2];
            app.wk_move_fset_para[ui] = new short[1][];
            app.wk_move_hset_para[ui] = new short[1][];
            app.wk_move_cmd_para[ui] = new short[1][];
            for (int yi = 0; yi < 1; yi++) {
                app.wk_move_fset_para[ui][yi] = new short[2];
                app.wk_move_hset_para[ui][yi] = new short[2];
                app.wk_move_cmd_para[ui][yi] = new short[2];
            }
        }

        for( ui = 0; ui < 100; ui++ ) {
            app.worp_para[ui] = new Int32[4];
        }


        for( ui = 0; ui < 4; ui++ ) {
            app.uin_posi[ui] = new short[4];
        }


        for( ui = 0; ui < KEY_DIR_18; ui++ ) {
            app.top_msg_tbl[ui] = new short[8];
        }


        // Eleven KeyOfs objects are created on shared_data; cock_waku_draw reads ofsX and ofsY
        // from entry 0 to place the analog-key sprite.
        for( ui = 0; ui < 11; ui++ ) {
            shared_data.key_disp_ofs[ui] = new KeyOfs();
        }

        // Runs last, after every table above has been allocated.
        effect_work_init();
    }

    private void app_mem_free (GameLib app)
    {
    }

    private void snd_vol_chg (GameLib app)
    {
        // The cast to float comes before the division, so a saved 55 gives 0.55 and not integer 0;
        // sys_save[2] sets both sound_main_vol and the first vol_set argument.
        shared_data.sound_main_vol = (float)app.sys_save[2] / 100;
        // The three arguments come from sys_save[2], [KEY_DIR_14] and [KEY_DIR_15], each read as a
        // percent, so 80 is passed as 0.8.
        Slb.SndDrv.vol_set((float)app.sys_save[2] / 100, (float)app.sys_save[KEY_DIR_14] / 100, (float)app.sys_save[KEY_DIR_15] / 100);
    }

    /// <summary>
    /// Changes one channel: idx (0, 1 or 2, or the array index throws) gets vol/100, for example 40
    /// becomes 0.4, and the other two slots are passed as -1.0.
    /// </summary>
    private void snd_vol_chg_idx(int idx, float vol)
    {
        float[] _vol = new float[]{-1.0F, -1.0F, -1.0F};
        _vol[idx] = vol / 100;
        Slb.SndDrv.vol_set(_vol[0], _vol[1], _vol[2]);
        
        if (vol == 0 && idx == 0){// turns off sfx when SE is muted
            Slb.SndDrv.se_stop(0);
        }
    }

    /// <summary>
    /// Calls draw_ptn with draw_cut_bai_flg and draw_pos_bai_flg cleared, then puts both fields
    /// back, so this one draw ignores them and later draws still see the caller's values.
    /// </summary>
    private void draw_ptn2 (GameLib app, int ptn, int x, int y)
    {
        int cut_bai = draw_cut_bai_flg;
        int pos_bai = draw_pos_bai_flg;

        draw_cut_bai_flg = 0;
        draw_pos_bai_flg = 0;

        draw_ptn( app, ptn, x, y );

        draw_cut_bai_flg = cut_bai;
        draw_pos_bai_flg = pos_bai;
    }

    /// <summary>
    /// all_ptn holds four ints per pattern, so ptn*4 is the pattern's base index; the low 16 bits
    /// of entry +2 are halved and taken off x. For example, a value of 120 moves x from 400 to 340,
    /// and draw_ptn2 then draws from there.
    /// </summary>
    private void draw_ptn_center2 (GameLib app, int ptn, int x, int y)
    {
        int ptn_wk = ptn * 4;

        x -= (int)((app.all_ptn[ptn_wk + 2] & 0xFFFF) / 2);
        draw_ptn2( app, ptn, x, y );
    }

    /// <summary>
    /// Draws a panel at (x, y) sized wh by ht, chosen by the bits of mode. The first matching bit
    /// group wins, in this order: 0x1, 0x4, 0x2698, 0x1860, 0x100. Other bits only change the
    /// brightness value bai or the texture choice.
    /// </summary>
    private void window_draw3 (GameLib app, int x, int y, int wh, int ht, int mode)
    {
        int bai = 100;
        int co = 0x00000000;
        int add_no = 0;
        int rgbx = 257;

        // Bit 0x100000 switches bai between 50 and 100 every two sysTim ticks: ticks 0 and 1 give
        // 50, ticks 2 and 3 give 100.
        if ((mode & 0x00100000) != 0) {
            bai = 50 + (((app.sysTim / 2) & 1) * 50);
        }
        else if ((mode & 0x00004000) != 0) {
            bai = icade_col_par_get();
        }
        // Checked after the if/else chain above, so bit 0x8000 sets bai to 30 even when the blink
        // or the 0x4000 value was chosen.
        if ((mode & 0x00008000) != 0) {
            bai = 30;
        }

        if ((mode & 0x00000001) != 0) {
            if ((mode & 0x00004000) != 0)
                draw_ptn_sub2(app, 332, x, y, 100, 100, 0, 100, bai, 0, 0, 0, 0, 0, 0);
            else
                draw_ptn(app, 331, x, y);
        }
        else if ((mode & 0x00000004) != 0) {
            // Mask 0xC000 tests both 0x4000 and 0x8000, so either bit picks the sub-drawn pattern
            // with bai.
            if ((mode & 0x0000C000) != 0)
                draw_ptn_sub2(app, 330, x, y, 100, 100, 0, 100, bai, 0, 0, 0, 0, 0, 0);
            else
                draw_ptn(app, 329, x, y);
        }
        else if ((mode & 0x00002698) != 0) {
            // The colour word puts red in the low byte, green in bits 8–15 and blue in bits 16–23,
            // scaled by bai percent; OR with -1090519040 sets the top byte to 0xBF. For bit 0x10
            // at bai 50: 127, 72 and 0 give 0xBF00487F.
            if ((mode & 0x00000008) != 0)
                co = 0x00040405 | -1090519040;
            else if ((mode & 0x00000010) != 0)
                co = ((255*bai/100) & 0xFF) | (((144*bai/100) & 0xFF)<<8) | (((  0*bai/100) & 0xFF)<<16) | -1090519040;
            else if ((mode & 0x00000080) != 0)
                co = (((90*bai/100)) & 0xFF) | (((  0*bai/100) & 0xFF)<<8) | (((255*bai/100) & 0xFF)<<16) | -1090519040;
            else if ((mode & 0x00000200) != 0) {
                // Turns the size into a percent scale of wh/52 with a +0.009 nudge, so exact
                // multiples do not truncate one short. For example, wh 104 gives 2.0, then 200.9,
                // then 200.
                float wfl = (float)wh / 52f;
                float hfl = (float)ht / 52f;
                int wof = (int)((wfl + 0.009) * 100 );
                int hof = (int)((hfl + 0.009) * 100 );

                if ((mode & 0x00004000) != 0) {
                    rgbx = 256;
                }
                else
                    rgbx = 257;
                // Bit 0x10000 brings bai back to full 100 for this fill, undoing the blink, the
                // 0x4000 value and the 0x8000 value.
                if ((mode & 0x00010000) != 0) {
                    bai = 100;
                }

                draw_ptn_sub2(app, rgbx, x, y, wof, hof, 0, 100, bai, 0, 0, 0, 0, 0, 0);
            }
            else if ((mode & 0x00002000) != 0)
            {
                draw_ptn_sub2f(app, 65, x, y, (float)wh / get_ptn_width(app, 65), (float)ht / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
            }
            // The bits 0x8, 0x10 and 0x80 (without 0x200, 0x400 or 0x2000) reach this plain-frame
            // path; the other members of 0x2698 use the frame below with the side pieces.
            if ((mode & 0x00002600) == 0)
            {
                // With 0x4000 set and neither 0x10 nor 0x80, the interior is stretched pattern 256
                // rather than the flat colour in co; for bit 0x8, co is then not used.
                if ((mode & 0x00004000) != 0 && (mode & 0x00000090) == 0)
                {
                    float wfl = (float)wh / 52f;
                    float hfl = (float)ht / 52f;
                    int wof = (int)((wfl + 0.009) * 100);
                    int hof = (int)((hfl + 0.009) * 100);

                    if ((mode & 0x00010000) != 0) {
                        bai = 100;
                    }

                    draw_ptn_sub2(app, 256, x, y, wof, hof, 0, 100, bai, 0, 0, 0, 0, 0, 0);
                }
                else
                    fillRectRGB( x, y, wh, ht, co, 0, 1 );

                // The edge pieces are stretched to 100*wh/7 percent along their length, so wh 700
                // gives 10000 percent. The four corner pieces come after and sit 21 px inside the
                // far edges.
                draw_ptn_sub2(app, 272, x, y, 100 * wh / 7, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 274, x, y, 100, 100 * ht / 7, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 275, x + wh - 21, y, 100, 100 * ht / 7, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 273, x, y + ht - 21, 100 * wh / 7, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn(app, 268, x, y);
                draw_ptn(app, 269, x + wh - 21, y);
                draw_ptn(app, 271, x + wh - 21, y + ht - 21);
                draw_ptn(app, 270, x, y + ht - 21);
            }
            else
            {
                // The frame for bits 0x200, 0x400 and 0x2000 uses a 24 px corner inset. It adds
                // two pieces centred on the vertical middle (ht/2 - 22), with the right one 18 px
                // in from the right edge.
                draw_ptn_sub2(app, 262, x, y, 100 * wh / 7, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 264, x, y, 100, 100 * ht / 7, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 265, x + wh - 24, y, 100, 100 * ht / 7, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 263, x, y + ht - 24, 100 * wh / 7, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);

                draw_ptn(app, 258, x, y);
                draw_ptn(app, 259, x + wh - 24, y);
                draw_ptn(app, 261, x + wh - 24, y + ht - 24);
                draw_ptn(app, 260, x, y + ht - 24);

                draw_ptn(app, 267, x, y + ht / 2 - 22);
                draw_ptn(app, 266, x + wh - 18, y + ht / 2 - 22);
            }
        }
        else if( (mode & 0x00001860) != 0) {
            // The interior is inset 5 px on every side, so its scale comes from wh-10 and ht-10
            // divided by 52, using the same +0.009 rounding as above.
            float perW = (wh - 10) / 52f;
            float perH = (ht - 10) / 52f;
            int wof = (int)((perW + 0.009) * 100 );
            int hof = (int)((perH + 0.009) * 100 );

            // Bit 0x40 moves every border pattern eight ids lower (248–255 become 240–247) and
            // uses interior 256. Otherwise 256 is used only when 0x4000 and 0x1000 are both set.
            if ((mode & 0x00000040) != 0) {
                add_no = 8;
                rgbx = 256;
            }
            else if ((mode & 0x00005000) == 0x00005000) {
                rgbx = 256;
            }

            // Bit 0x800 leaves out the interior and bit 0x1000 leaves out the border, so the two
            // can be drawn on their own.
            if( (mode & 0x00000800) == 0) {
                draw_ptn_sub2(app, rgbx, x + 5, y + 5, wof, hof, 0, 100, bai, 0, 0, 0, 0, 0, 0);
            }
            
            if( (mode & 0x00001000) == 0) {
                // Edge pieces start 28 px in and are stretched by (size-56)/4 as a percent. For
                // example, wh 456 gives 400/4 = 100, then 10000 percent; the four unscaled corners
                // fill the 28 px ends.
                float wfl = (wh - 56) / 4f;
                float hfl = (ht - 56) / 4f;
                wof = (int)((wfl + 0.009) * 100 );
                hof = (int)((hfl + 0.009) * 100 );
                draw_ptn_sub2(app, 252 - add_no, x + 28, y, wof, 100, 0, 100, bai, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 253 - add_no, x + 28, y + ht - 28, wof, 100, 0, 100, bai, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 254 - add_no, x, y + 28, 100, hof, 0, 100, bai, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 255 - add_no, x + wh - 28, y + 28, 100, hof, 0, 100, bai, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 248 - add_no, x, y, 100, 100, 0, 100, bai, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 249 - add_no, x + wh - 28, y, 100, 100, 0, 100, bai, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 250 - add_no, x, y + ht - 28, 100, 100, 0, 100, bai, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 251 - add_no, x + wh - 28, y + ht - 28, 100, 100, 0, 100, bai, 0, 0, 0, 0, 0, 0);
            }
        }
        else if( (mode & 0x00000100) != 0) {
            // A filled rectangle with a 2 px outline in 0x00FFFFFF, drawn as four _fillRect strips
            // along the top, bottom, left and right edges.
            fillRectRGB( x, y, wh, ht, 0x7F003BA1, 0, 1);
            __setColor(app, 0x00FFFFFF);
            _fillRect(x, y, wh, 2);
            _fillRect(x, y + ht - 2, wh, 2);
            _fillRect(x, y, 2, ht);
            _fillRect(x + wh - 2, y, 2, ht);
        }
    }

    /// <summary>
    /// Draws the on-screen overlay: the analog-key sprite, the select and checkpoint buttons, the
    /// auto-heal dialog and the menu-return buttons. Alpha fades live in app.cock_draw_alpha across
    /// calls; mode 1 draws only a reduced button set.
    /// </summary>
    private void cock_waku_draw (GameLib app, int mode)
    {
        int up;
        int pts_x;
        int pts_y;
        int bai = 100;

        pts_x = 0;
        pts_y = 0;

        // && binds tighter than ||, so this passes when gamPha is not 13, or when there is no
        // script lock and no message wait, or when scr_hensu[3] is 14 or 15, or when an effect
        // wait is running.
        if (app.gamPha != 13 || !Scr_lock_chk(app) && app.scr_msg_wait == 0 ||
            app.scr_hensu[3] == 14 || app.scr_hensu[3] == 15 || app.efe_wait_pha != 0) {
            if (shared_data.key_spr_not_draw == 0) {
                if (app.heal_auto_pha == 0) {
                    // The HUD shows while syswindow_key_on_wait is positive, or when bits 0x101 of
                    // sys_window_flg are clear and either 0x10 is set with 0x20 clear or all of
                    // 0x2F are clear.
                    if (shared_data.syswindow_key_on_wait > 0
                        || ((shared_data.sys_window_flg & 0x101) == 0
                        && ((shared_data.sys_window_flg & 0x20) == 0
                        && (shared_data.sys_window_flg & 0x10) != 0
                        || (shared_data.sys_window_flg & 0x2F) == 0))) {
                        // Fades 10 per call: down to a floor of KEY_DIR_28 while cock_half_wait is
                        // below KEY_DIR_28, otherwise up to 100. When alpha is already 100, bai
                        // keeps its default 100.
                        if (app.cock_half_wait < KEY_DIR_28) {
                            if (app.cock_draw_alpha > KEY_DIR_28)
                                app.cock_draw_alpha -= 10;
                            else
                                app.cock_draw_alpha = KEY_DIR_28;

                            bai = app.cock_draw_alpha;
                        }
                        else {
                            if (app.cock_draw_alpha != 100) {
                                if (app.cock_draw_alpha < 100)
                                    app.cock_draw_alpha += 10;
                                else
                                    app.cock_draw_alpha = 100;

                                bai = app.cock_draw_alpha;
                            }
                        }

                        // The saved setting scales the fade as a percent: alpha 60 with a setting
                        // of 50 gives bai 30. Integer division truncates the result.
                        bai = bai * app.sys_save[KEY_DIR_SC_UP] / 100;

                        {
                            int sel_typ = select_btn_typ_get(app);
                            if (sel_typ != 0) {
                                // The button is placed from fixed coordinates shifted by
                                // disp_size_ofs and screen_ofy, so it follows the current screen
                                // offsets.
                                pts_x = 776 + disp_size_ofs;
                                pts_y = 468 + screen_ofy;
                                select_btn_draw(app, sel_typ, pts_x, pts_y, bai);
                            }
                        }

                        if ((app.sys_save[KEY_DIR_16] != 0) && (app.sys_save[KEY_DIR_19] == 0)) {
                            int analog_key_btn;
                            int osx, osy;
                            int sbh;
                            int btn_draw_pos;

                            analog_key_btn = 0;

                            osx = 14 + shared_data.key_disp_ofs[0].ofsX - disp_size_ofs;
                            osy = 370 + shared_data.key_disp_ofs[0].ofsY + screen_ofy;

                            sbh = 100;
                            // A setting value of 2 draws the analog-key sprite at 120 percent
                            // instead of 100.
                            if (app.sys_save[KEY_DIR_16] == 2) {
                                sbh = 120;
                            }
                            btn_draw_pos = 0;

                            if (shared_data.key_deg != -1) {
                                // The entries pair by position: a direction flag equal to
                                // anadir[up] draws sys_tex_font[resnum[up]]. The flags are single
                                // bits or pairs from 1, 8, 64 and 128, such as 65 = 64|1. The
                                // first match stops the loop.
                                long[] anadir = {64L, 65L, 1L, 129L, 128L, 136L, 8L, 72L};
                                int[] resnum = {3, 7, 4, 8, 5, 9, 6, 10};

                                for (up = 0; up < 8; up++) {
                                    if (shared_data.analog_key_dir_flg == anadir[up]) {
                                        analog_key_btn = resnum[up];

                                        SprReqSub( shared_data.sys_tex_font[analog_key_btn],
                                            osx, osy, -1, -1, -1, -1, 0, 0,
                                            sbh, sbh, 0, -1, 0, bai, 100 );
                                        btn_draw_pos = 1;
                                        break;
                                    }
                                }
                            }

                            // When there is no direction (key_deg -1) or no exact match, the
                            // neutral sprite at index 2 is drawn instead.
                            if (btn_draw_pos == 0) {
                                SprReqSub( shared_data.sys_tex_font[2],
                                    osx, osy, -1, -1, -1, -1, 0, 0,
                                    sbh, sbh, 0, -1, 0, bai, 100 );
                            }
                        }

                        // Shown only when scr_flg[KEY_DIR_3], scr_hensu[261] and btl_jump are all
                        // zero; it also requests joy action 106.
                        if (app.scr_flg[KEY_DIR_3] == 0
                        && app.scr_hensu[261] == 0
                        && app.btl_jump == 0) {
                            menu_ckpt_item_draw(app, 2, 885, KEY_DIR_6 - screen_ofy, 3, 0, 14);
                            icase_joy_act_req(106, 0);
                        }

                        if( app.sys_save[KEY_DIR_17] != 0 ) {
                            draw_ptn_sub2(app, 67, 0-screen_ofx, 0-screen_ofy, 68, 68, 0, bai, 100, 0, 0, 0, 0, 0, 0);
                            // The key area matches the pattern drawn at 68 percent, with its width
                            // widened by 30 px.
                            sys_key_req(15, 0-disp_size_ofs, 4-screen_ofy, get_ptn_width(app, 67)*68/100+30, get_ptn_height(app, 67)*68/100, 1, 2);
                        }
                        
                        pad_chg_draw(app, bai);
                    }
                }
                if(app.heal_auto_pha != 0) {
                    // Mode 8 takes the dark flat-colour branch of window_draw3 for an 800 by 240
                    // panel at (80, 160).
                    window_draw3( app, 80, 160, 800, 240, 8 );
                    __setColor(app, 0x00FFFFFF);

                    if (app.heal_auto_pha == 1) {
                        if (japan)
                        {
                            drawStringCenter("全員のHPを回復しますか？", 480, 188);
                        }
                            else
                        {
                            drawStringCenter("Restore the party's HP?", 480, 188);
                        }

                        // Two buttons: up 0 uses pattern 283 at x 580 and up 1 uses 284 at x 280.
                        // The one at index selAsk gets the icade brightness only when
                        // sys_save[KEY_DIR_19] is set.
                        for( up = 0; up < 2; up++ ) {
                            bai = 100;
                            if( up == app.selAsk && app.sys_save[KEY_DIR_19] != 0 ) {
                                bai = icade_col_par_get();
                            }
                            draw_menu_icon_button( app, 283 + up, 280 + (1 - up) * 300, 260, 100,
                                                   (KEY_DIR_4 + up), 100, bai, 0, 0, 0, 0 );
                        }
                    }
                    else {
                        if (app.heal_auto_pha == 2)
                        {
                            if (japan)
                            {
                                drawStringCenter("HPを回復しました。", 480, 268);
                                    }
                            else
                            {
                                drawStringCenter("HP restored!", 480, 268);
                            }
                        }
                        else if (app.heal_auto_pha == 3)
                        {
                            if (japan)
                            {
                                drawStringCenter("全員のHPはすでに最大値です！", 480, 268);
                            }
                            else
                            {
                                drawStringCenter("The party's HP is already full!", 480, 268);
                            }
                        }
                        else if (app.heal_auto_pha == 4) {
                            if (japan)
                            {
                                drawStringCenter("回復スキルを使用できるキャラクターがいません！", 480, 268);
                            }
                            else
                            {
                                drawStringCenter("Unable to use restorative skills!", 480, 268);
                            }
                        }

                        // (sysTim/4)%5 moves this pattern's y through 328–332, one step every four
                        // ticks.
                        draw_ptn( app, 279, 790, 328 + (app.sysTim / 4) % 5 );

                        // Registers key 16 over the whole screen, offset by screen_ofx and
                        // screen_ofy, for the result messages.
                        sys_key_req( 16, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2 );
                    }
                }
            }
        }

        if (mode != 1) {
            if (app.c_menu_return[0] != 0) {
                // Outside phase 34, or whenever mnuFlg is nonzero, c_menu_return[0] picks a layout
                // here; the else branch handles phase 34 with mnuFlg 0 at different positions.
                if( app.gamPha != 34 || app.mnuFlg != 0 ) {
                    if( app.c_menu_return[0] == 3 ) {
                        menu_ckpt_item_draw( app, 0, 0-screen_ofx, 0-screen_ofy, 2, 0, 8 );
                    }
                    else if( app.c_menu_return[0] == 2 ) {
                        menu_ckpt_item_draw( app, 1, 865 + disp_size_ofs, 250, 2, 0, 8 );
                    }
                    else if( app.c_menu_return[0] == 4 ) {
                        menu_ckpt_item_draw( app, 0, 0-screen_ofx, 0-screen_ofy, 0, 0, 8 );
                    }
                    else if( app.c_menu_return[0] == 9 ) {
                        menu_ckpt_item_draw( app, 3, 0-screen_ofx, 0-screen_ofy, 2, 0, 8 );
                    }
                    else if( app.c_menu_return[0] == KEY_DIR_5 ) {
                        // double_touch_init(true) runs only while double_touch_chk_flg is false,
                        // so it is not repeated on later frames.
                        if(double_touch_chk_flg == false) {
                            double_touch_init(true);
                        }
                        __setColor(app, 0x00CCCCCC);
                        _drawString(japan?"ダブルタップでスキップ":"Double tap to skip", 670, 6 );
                    }
                }
                else {
                    if (app.c_menu_return[0] == 3) {
                        menu_ckpt_item_draw(app, 0, 14 - disp_size_ofs, 6 - screen_ofy, 0, 0, 8);
                    }
                    else if (app.c_menu_return[0] == 2) {
                        menu_ckpt_item_draw(app, 1, 10 - screen_ofx, 4 - screen_ofy, 0, 0, 8);
                    }
                    else if (app.c_menu_return[0] == 4) {
                        menu_ckpt_item_draw(app, 0, 14 - disp_size_ofs, 6 - screen_ofy, 0, 0, 8);
                    }
                }
            }

            if( app.c_menu_return[1] != 0 ) {
                if( app.c_menu_return[1] == 5 ) {
                    menu_ckpt_item_draw( app, 35, 885, 118 - screen_ofy, 3, 0, 9 );
                    icase_joy_act_req( 105, 0 );
                }
                else if(app.c_menu_return[1] == KEY_DIR_29) {
                    menu_ckpt_item_draw(app, 5, 0 - screen_ofx, 0 - screen_ofy, 3, 0, 9);
                }
                else if(app.c_menu_return[1] == 22) {
                    // Case 22 passes 9 as the last argument, or 0 when mnuFlg bit 0x08000000 is
                    // set and genCnt is nonzero.
                    up = 9;
                    if((app.mnuFlg & 0x08000000) != 0 && app.genCnt != 0) {
                        up = 0;
                    }
                    menu_ckpt_item_draw(app, 6, 860, 3 - screen_ofy, 3, 0, up);
                    xplay_btn_act_req(KEY_DIR_17, 1);
                }
                else if(app.c_menu_return[1] == 12) {
                    menu_ckpt_item_draw(app, 8, 858 + screen_ofx, 0 - screen_ofy, 3, 0, 9);
                    xplay_btn_act_req(KEY_DIR_17, 1);
                }
                else if(app.c_menu_return[1] == 13) {
                    menu_ckpt_item_draw(app, 9, 858 + screen_ofx, 0 - screen_ofy, 3, 0, 9);
                    xplay_btn_act_req(KEY_DIR_17, 1);
                }
                else if(app.c_menu_return[1] == 6) {
                    menu_ckpt_item_draw(app, 7, 685, KEY_DIR_6, 3, 0, 9);
                }
                else if(app.c_menu_return[1] == 16) {
                    menu_ckpt_item_draw(app, 0, 685, KEY_DIR_6, 3, 0, 9);
                }
            }
        }
        else {
            // In mode 1 only the case where c_menu_return[0] is 3 is drawn, and only when
            // b_menu_act_time_now equals b_menu_act_time. It draws pattern 406 and registers a 78
            // by 78 key 8 area at y 412 + screen_ofy.
            if (app.c_menu_return[0] != 0 && app.c_menu_return[0] == 3
                && app.b_menu_act_time_now == app.b_menu_act_time) {
                draw_ptn(app, 406, -screen_ofx + 20, 498 + screen_ofy - 8 - 78);
                sys_key_req(8, -screen_ofx + 20, 498 + screen_ofy - 8 - 78, 78, 78, 1, 2);
            }

            // Any nonzero c_menu_return[1] only requests the button action here, with nothing
            // drawn.
            if (app.c_menu_return[1] != 0) {
                xplay_btn_act_req(KEY_DIR_17, 1);
            }
        }
    }

    /// <summary>
    /// Draws data right to left, with pattern id equal to the digit, stepping 14 px left each time;
    /// zketa is a minimum digit count that pads with zeros. data 7 with zketa 3 draws 7, 0, 0
    /// (reading "007"); data 0 with zketa 0 still draws one 0.
    /// </summary>
    private void draw_kazu_big (GameLib app, int data, int zketa, int psX, int psY)
    {
        do {
            int work = data % 10;
            data /= 10;

            draw_ptn( app, 0 + work, psX, psY);
            psX -= 14;
            if( zketa != 0) {
                zketa--;
            }
        } while( data != 0 || zketa != 0);
    }

    /// <summary>
    /// Builds the number as a string by peeling off the lowest digit and inserting its table string
    /// at the front. For example, 305 inserts the strings for 5, 0 and 3, giving the digits in
    /// reading order; data 0 yields the string for digit 0.
    /// </summary>
    private string get_str_large_num (GameLib app, int data)
    {
        int work;
        System.Text.StringBuilder workStr = new System.Text.StringBuilder();

        do {
            work = data % 10;
            data /= 10;
            if (japan) {
                workStr.Insert(0, num_str_large[work]);
            }
            else {
                workStr.Insert(0, e_num_str_large[work]);
            }

        } while( data != 0 );

        return workStr.ToString();
    }
}
