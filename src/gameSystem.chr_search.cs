/*
 * Collision and proximity lookups over the per-character parallel arrays on GameLib, such as
 * position, box size, type, height, facing and flags. The main search returns the first character
 * whose box a probe point or rectangle touches, after an optional warp check. When the probe lands
 * exactly on the edge of a type 2 or 9 character, the search calls itself again with a one-pixel
 * nudge. Other helpers find the nearest live monster by Manhattan distance, find the highest-index
 * type 1 character within range, turn relative position into a talk direction, split a speed into
 * x and y parts by facing, reset per-frame map-cell marks, and test switch pairs and a key press.
 */
using UnityEngine;


public partial class gameSystem {

	/// <summary>
	/// Returns the index of a character that num would touch at (x, y), a warp result, or -1. Mode
	/// bit 128 shrinks the probe rectangle to the single point (x, y). The SYS_KEY_BUTTON_ON bit
	/// skips the warp check. The remaining mode value chooses the scan direction.
	/// </summary>
	int gctrl_chr_idx_search_sub( GameLib app, int num, short x, short y, int mode, int sub ) {

        int ii, idx_inc, idx_end;
        int ret;
        int floor_chk, obj_chk;
        int wx, wy;
        int hx, hy, ii_x, ii_y, br_x, br_y, hit_mx, hit_my;
        int br_r, mx, my, mode_bk, knba_chr_idx;
        int sub_bk;

        floor_chk = 0;
        ret = 0;
        obj_chk = 0;
        sub_bk = 0;
        wx = ( int )x;
        wy = ( int )y;
        mode_bk = mode;
        // The probe point hx, hy is num's position plus a fixed offset. The sub bits below then
        // move it by one pixel.
        hx = app.gchr_x[num] + KEY_DIR_18;
        hy = app.gchr_y[num] + KEY_DIR_18;

        if ( ( mode & 128 ) != 0 ) {
            mode &= ~( 128 );
            floor_chk = 1;
        }

        if ( ( mode & SYS_KEY_BUTTON_ON ) != 0 ) {
            mode &= ~( SYS_KEY_BUTTON_ON );
            obj_chk = 1;
        }

        // The warp check runs only on the top-level call. On a hit it sets worp_ret, and if num is
        // type 1 the return value becomes SYS_KEY_BUTTON_ON instead of the warp result.
        if ( sub == 0 && obj_chk == 0 ) {
            ret = gctrl_worp_hit_chk( app, num, x, y, 0 );
            if ( ret >= 0 ) {
                if ( app.gchr_char_type[num] == 1 ) ret = SYS_KEY_BUTTON_ON;

                app.worp_ret = 1;
                return ret;
            }
        }

        // Mode 1 scans upward from index 0. Any other mode scans downward from eveChrCnt - 1, so
        // on overlap the first match in that order wins.
        if ( mode == 1 ) {
            ii = 0;
            idx_inc = 1;
            idx_end = app.eveChrCnt;
        }
        else {
            ii = app.eveChrCnt - 1;
            idx_inc = -1;
            idx_end = -1;
        }

        // Without the floor flag, br_x and br_y are the far corner of num's box placed at (x, y).
        br_x = ( int )x;
        br_y = ( int )y;
        if ( floor_chk == 0 ) {
            br_x += app.gchr_atr_size_x[num] - 1;
            br_y += app.gchr_atr_size_y[num] - 1;
        }

        ii_x = app.gchr_x[num] + app.gchr_atr_size_x[num] / 2;
        ii_y = app.gchr_y[num] + app.gchr_atr_size_y[num] / 2;

        // Sub bit 1 or 2 moves the probe one pixel right or left, and bit 4 or 8 moves it down or
        // up. Bit 1 takes priority over bit 2, and bit 4 over bit 8.
        if ( ( sub & 1 ) != 0 ) hx++;
        else if ( ( sub & 2 ) != 0 ) hx--;

        if ( ( sub & 4 ) != 0 ) hy++;
        else if ( ( sub & 8 ) != 0 ) hy--;

        do {

            // Skips num itself, the acting player, the warp character, dead characters and any
            // character with the KEY_DIR_20 flag.
            if ( ii != num && ii != app.ply_act_num &&
                ii != app.worp_chr_idx && gchr_chk_life( app, ii ) &&
                ( app.gchr_flg[ii] & KEY_DIR_20 ) == 0 ) {

                // For move type 5, the hit test uses num's box centre, not the offset probe.
                if ( app.gchr_move_type[ii] == 5 ) { /* ｲﾍﾞﾝﾄ */
                    if ( sub == 0 &&
                        ii_x >= app.gchr_x[ii] &&
                        ii_x <= app.gchr_x[ii] + ( app.gchr_atr_size_x[ii] - 1 ) &&
                        ii_y >= app.gchr_y[ii] &&
                        ii_y <= app.gchr_y[ii] + ( app.gchr_atr_size_y[ii] - 1 ) ) {
                        return ii;
                    }
                }
                else if ( app.gchr_char_type[ii] == 2 || app.gchr_char_type[ii] == 9 ) {
                    // For num below 2, the probe is compared with the target's centre using
                    // half-widths. Being strictly inside on both axes is a hit.
                    if ( num < 2 ) {
                        int r, cx, cy;

                        r = app.gchr_atr_size_x[ii] / 2;
                        cx = app.gchr_x[ii] + r;
                        hit_mx = mx = hx - cx;

                        if ( mx < 0 ) mx *= -1;

                        br_r = app.gchr_atr_size_y[ii] / 2;
                        cy = app.gchr_y[ii] + br_r;
                        hit_my = my = hy - cy;

                        if ( my < 0 ) my *= -1;

                        if ( mx < r && my < br_r ) {
                            return ii;
                        }
                        // Being exactly on an edge records which side was touched. For example,
                        // with width 60 (r = 30), cx = 100 and hx = 70, hit_mx is -30 and mx
                        // equals r, so bit 2 is set and the retry probes at hx = 69, just outside
                        // this box.
                        if ( sub == 0 && mx <= r && my <= br_r ) {

                            // ヒット座標を探して近いほうを最終条件にする
                            if ( mx == r || my == br_r ) {
                                int ii_tmp = -1;

                                if ( mx == r && my == br_r ) {
                                    if ( hit_mx < 0 ) sub_bk |= 2;
                                    else sub_bk |= 1;

                                    if ( hit_my < 0 ) sub_bk |= 8;
                                    else sub_bk |= 4;
                                }
                                else if ( mx == r ) {
                                    if ( hit_mx < 0 ) sub_bk |= 2;
                                    else sub_bk |= 1;
                                }
                                else {
                                    if ( hit_my < 0 ) sub_bk |= 8;
                                    else sub_bk |= 4;
                                }
                            }

                            // The retry passes a nonzero sub, which skips the warp, type 5 and box
                            // tests. Only a strict-inside hit on another type 2 or 9 character can
                            // come back. A result equal to ii is ignored and the scan continues.
                            if ( sub_bk != 0 && sub == 0 ) {
                                knba_chr_idx = gctrl_chr_idx_search_sub( app, num, ( short )wx, ( short )wy, mode_bk, sub_bk );
                                if ( knba_chr_idx != -1 && knba_chr_idx != ii ) {
                                    return knba_chr_idx;
                                }
                                sub_bk = 0;
                            }
                            
                        }
                    }
                    else {
                        // Here the hit test is the probe point inside the target box, both ends
                        // inclusive.
                        if ( sub == 0 &&
                        hx >= app.gchr_x[ii] &&
                        hx <= app.gchr_x[ii] + ( app.gchr_atr_size_x[ii] - 1 ) &&
                        hy >= app.gchr_y[ii] &&
                        hy <= app.gchr_y[ii] + ( app.gchr_atr_size_y[ii] - 1 ) ) {
                            return ii;
                        }
                    }
                }
                else {
                    // Any other type uses rectangle overlap between [x, br_x] x [y, br_y] and the
                    // target box, edges inclusive.
                    if ( x <= app.gchr_x[ii] + ( app.gchr_atr_size_x[ii] - 1 ) &&
                        br_x >= app.gchr_x[ii] &&
                        y <= app.gchr_y[ii] + ( app.gchr_atr_size_y[ii] - 1 ) &&
                        br_y >= app.gchr_y[ii] &&
                        sub == 0 ) {
                        return ii;
                    }
                }
            }

            ii += idx_inc;
        } while (ii != idx_end);

        return -1;
    }

	int near_mst_get( GameLib app, short posX, short posY, int height, short disChk ) {
        int i, tarNum, nearDis, nowX, nowY;
        int f_height;   // ポーズ等の場合の障害物無視

        // The KEY_DIR_4 bits of height turn off the height match, and only the KEY_DIR_3 bits are
        // compared.
        f_height = height & KEY_DIR_4;
        height &= KEY_DIR_3;

        tarNum = -1;
        nearDis = int.MaxValue;
        // A positive disChk is an exclusive distance limit: only monsters strictly closer than it
        // can be chosen.
        if ( disChk > 0 ) {
            nearDis = disChk;
        }

        // Scans mst_idx_sta through mst_idx_max inclusive and keeps live, on-screen, type 1
        // monsters with hp above zero.
        for ( i = app.mst_idx_sta; i <= app.mst_idx_max; i++ ) {
            if (
                gchr_chk_life( app, i ) &&
                scroll_area_chk( app, app.gchr_x[i], app.gchr_y[i] ) != 0 &&
                chk_scr_area( app, i, app.gchr_x[i], app.gchr_y[i], 0, 0 ) &&
                app.gchr_hp[i] > 0 &&
                app.gchr_char_type[i] == 1
            ) {
                if ( f_height != 0 || app.gchr_height[i][app.gchr_muki[i] & 3] == height ) {
                    nowX = app.gchr_x[i] - posX;
                    nowY = app.gchr_y[i] - posY;

                    if ( nowX < 0 ) nowX *= -1;
                    if ( nowY < 0 ) nowY *= -1;

                    // Manhattan distance. For example, from (10, 10) to (13, 6) it is 3 + 4 = 7.
                    nowX += nowY;

                    // The strict comparison means that on a tie the lower index is kept.
                    if ( nearDis > nowX ) {
                        nearDis = nowX;
                        tarNum = i;
                    }
                }
            }
        }
        return tarNum;
    }



	bool char_atr_chk( GameLib app, int num, int muki, int chk ) {
        bool ret = false;
        // Reports a hit only when chk's mtk count and num's act count are both zero and both stand
        // at the same height for their current facing.
        sbyte mtk = app.gchr_mtk_cnt[chk];

        if ( mtk == 0 && app.gchr_act_cnt[num] == 0 ) {
            if ( app.gchr_height[num][app.gchr_muki[num] & 3]
                != app.gchr_height[chk][app.gchr_muki[chk] & 3] ) {
                return false;
            }

            // Facing 9999 skips the range check and accepts any same-height character.
            if ( muki == 9999 ) return ( true );
            if ( chr_wid_range_chk( app, num, chk, muki, 8 ) != 0 ) {
                return ( true );
            }
        }
        return ( ret );
    }

    /* 行動ｷｬﾗ検索_20100114 */
	int char_atr_chk2( GameLib app, int num, int tarDis ) {
        int i;
        // Scans from the highest index down and stops at the first type 1 character, other than
        // num and the two player indices, that is at the same height, on screen, alive, unflagged
        // and within tarDis. If none qualifies, the loop ends with i at -1, which is returned.
        for ( i = app.eveChrCnt - 1; i >= 0; i-- ) {
            if ( app.gchr_char_type[i] != 1 || i == num ||
                i == app.ply_act_num || i == app.ply_sub_num ) {
                continue;
            }

            if (
                app.gchr_height[i][app.gchr_muki[i] & 3]
                == app.gchr_height[num][app.gchr_muki[num] & 3] &&
                chk_scr_area( app, i, app.gchr_x[i], app.gchr_y[i], 0, 0 ) &&
                gchr_chk_life( app, i ) &&
                ( app.gchr_flg[i] & KEY_DIR_20 ) == 0 &&
                chr_wid_range_chk( app, num, i, 127, tarDis ) != 0
            )
                break;
        }
        return ( i );
    }

	void run_scr_work_clr( GameLib app ) {
        int ii, jj;
        app.spd_mul = 0;
        app.gchr_main_sub_flg = 0;
        // The scroll-move and move-lock counters count down toward zero, once per call.
        if ( app.scr_move_flg > 0 ) app.scr_move_flg--;

        if ( app.move_add_lock > 0 ) app.move_add_lock--;

        for ( ii = 0; ii < app.map_size_x; ii++ ) {
            for ( jj = 0; jj < app.map_size_y; jj++ ) {
                // A cell keeps bit 8192 for this pass only if its count is nonzero. Because the
                // count is then zeroed, the bit is cleared on the next call unless the count is
                // raised again before then.
                if ( ( app.map_data[ii][jj] & 8192 ) != 0 &&
                    app.map_atr_cnt[ii][jj] == 0 ) {
                    app.map_data[ii][jj] &= ~( 8192 );
                }
                app.map_atr_cnt[ii][jj] = 0;
            }
        }
        app.map_top_obj_wind_flg = 0;
        ship_btn_ctrl_init( app );
    }

	int talk_dir_chk( GameLib app, int chr_id, int ply_id ) {
        int ii, kk, ll, mm, ret;
        int map_btk = 0;

        ret = -1;
        // Returns -1 for characters with flag 128 set or with an image number outside 0 to
        // KEY_DIR_19.
        if ( ( app.gchr_flg[chr_id] &  128 ) == 0 &&
            app.gchr_image_num[chr_id] >= 0 && app.gchr_image_num[chr_id] <= KEY_DIR_19 ) {
            // A 60x60 character faces along the dominant axis of its offset from the player, and a
            // tie uses the y axis. For example, with the character at (100, 50) and the player at
            // (40, 60), dx = 60 and dy = -10, so the result is 2. At equal positions the result
            // stays -1.
            if ( app.gchr_atr_size_x[chr_id] == 60 && app.gchr_atr_size_y[chr_id] == 60 ) {
                ii = mm = app.gchr_x[chr_id] - app.gchr_x[ply_id];
                kk = ll = app.gchr_y[chr_id] - app.gchr_y[ply_id];
                if ( ii < 0 ) ii *= -1;
                if ( kk < 0 ) kk *= -1;
                if ( ii > kk ) {
                    ll = 0;
                }
                else {
                    mm = 0;
                }
                if ( mm > 0 ) ret = 2;
                else if ( mm < 0 ) ret = 0;
                if ( ll > 0 ) ret = 1;
                else if ( ll < 0 ) ret = 3;
            }
            else {
                // Any other size keeps its current facing.
                ret = app.gchr_muki[chr_id];
            }
        }
        return ( ret );
    }

    /* ｼｽﾃﾑ向き再使用      */
	int muki_spd_x_get( GameLib app, int muki, int spd ) {
        // Facings 0 and 2 give +spd and -spd, 4 and 7 give a positive three-quarter share, and 5
        // and 6 a negative one. Other facings give 0. For example, spd 10 gives 491520 / 65536 =
        // 7, because integer division truncates.
        int x = 0;
        switch ( muki ) {
            case 0: x = spd; break;
            case 2: x = 0 - spd; break;
            case 4:
            case 7:
                x = spd * 49152/65536 ;
                break;
            case 5:
            case 6:
                x = 0 - ( spd * 49152/65536 );
                break;
        }
        return x;
    }

    /* ｼｽﾃﾑ向き再使用      */
	int muki_spd_y_get( GameLib app, int muki, int spd ) {
        // This is the y counterpart: 3 and 1 give +spd and -spd, 6 and 7 a positive three-quarter
        // share, and 4 and 5 a negative one.
        int y = 0;
        switch ( muki ) {
            case 3: y = spd; break;
            case 1: y = 0 - spd; break;
            case 6:
            case 7:
                y = spd * 49152 / 65536 ;
                break;
            case 4:
            case 5:
                y = 0 - ( spd * 49152 /65536 );
                break;
        }
        return y;
    }

	int swt_on_off_chr_chk( GameLib app, int talk_id, int bk_talk_id ) {
        int ret = 0;

        //  ON/OFFスイッチ用の特殊処理だよ！
        if ( talk_id != -1 && bk_talk_id != -1 ) {
            if ( ( app.gchr_image_num[talk_id] == 58 && app.gchr_image_num[bk_talk_id] == 59 ) ||
                ( app.gchr_image_num[talk_id] == 59 && app.gchr_image_num[bk_talk_id] == 58 ) ) {
                if ( app.gchr_x[talk_id] == app.gchr_x[bk_talk_id] &&
                    app.gchr_y[talk_id] == app.gchr_y[bk_talk_id] ) {

                    ret = 1;
                }
            }
        }
        return ret;
    }

    /* ﾋｽﾄﾘｰ起動ｷｰ判定関数      */
	bool hp_history_btn_chk() {
        bool flg = false;

        // True only when the key given by KEY_DIR_1 was pressed, as reported by
        // xplay_key_down_chk.
        flg = xplay_key_down_chk( ( KeyCode )KEY_DIR_1 );

        return flg;
    }
}
