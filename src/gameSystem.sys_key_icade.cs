/*
 * Turns pointer positions, buttons reported through icade_buttonDown/icade_buttonUp, and keyboard
 * keys into joystick bit flags on gameLibWork, and moves a selection cursor over registered
 * on-screen key regions. Each region is a row of sys_button_key: column KEY_DIR_0 holds its code,
 * or -1 for a free row; KEY_DIR_1 holds its tag; 0-3 hold the live rectangle and 4-7 a base copy
 * of it; 11 holds a joystick bit number; 12 holds a selection number; 14 holds a countdown.
 * check_dim_key_get sorts the regions into a grid of 10 columns, which dim_key_csr_move and
 * icade_opt_chk then walk. Every bit injected into the trigger fields is also ORed into
 * icade_joy_mem.
 */
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Held state of each button, indexed by the 0-11 number that icade_setState derives from the
    /// reported bit mask; 0-3 are the directions.
    /// </summary>
    bool[] icade_button_selected = new bool[KEY_DIR_0];
    /// <summary>
    /// Bitset per button of every icade_button_type_now value seen while that button was held; it
    /// is cleared whole when the button is released.
    /// </summary>
    short[] icade_button_type = new short[KEY_DIR_0];
    /// <summary>
    /// Grid of region row indices read as [column][row], 10 columns wide; -1 marks an empty cell.
    /// It is rebuilt by check_dim_key_get.
    /// </summary>
    int[][] check_key_dim_tbl;

    void btntrg_tag_typ_set()
    {
        long bit;
        int typ;

        GameLib work = gameLibWork;

        // typ stays -1 when both cursor deltas are zero. A horizontal delta takes priority over a
        // vertical one, so x<0 gives 3, x>0 gives 1, y<0 gives 0 and y>0 gives 2.
        typ = -1;
        if (sys_menu_csr_add_x < 0)
        {
            typ = 3;
        }
        else if (sys_menu_csr_add_x > 0)
        {
            typ = 1;
        }
        else if (sys_menu_csr_add_y < 0)
        {
            typ = 0;
        }
        else if (sys_menu_csr_add_y > 0)
        {
            typ = 2;
        }

        // The typ check drops the -1 case, so icade_btn_num_trg only ever receives a real
        // direction. icade_opt_chk later consumes it and resets it.
        if ((tag_typ_flg & ((1 << 11))) != 0)
        {
            if (typ == 3 || typ == 1 || typ == 0 || typ == 2)
            {
                icade_btn_num_trg = typ;
            }
        }

        // Flag bits 7-10 of tag_typ_flg are set by sys_key_req_num_tag for tags 7-10. Vertical
        // moves test tags 7 and 9, and horizontal moves test tags 10 and 8.
        // dim_key_tag_dir_btn_get only returns bits for directions whose button is currently held.
        if ((tag_typ_flg & ((1 << 7))) != 0 && typ == 0)
        {
            bit = dim_key_tag_dir_btn_get((1 << 7));
            work.joyTrg |= bit;
            work.joyAddTrg |= bit;
            work.joyNowTrg |= bit;
            icade_joy_mem |= bit;
        }
        else if ((tag_typ_flg & ((1 << 9))) != 0 && typ == 2)
        {
            bit = dim_key_tag_dir_btn_get((1 << 9));
            work.joyTrg |= bit;
            work.joyAddTrg |= bit;
            work.joyNowTrg |= bit;
            icade_joy_mem |= bit;
        }

        if ((tag_typ_flg & ((1 << 10))) != 0 && typ == 3)
        {
            bit = dim_key_tag_dir_btn_get((1 << 10));
            work.joyTrg |= bit;
            work.joyAddTrg |= bit;
            work.joyNowTrg |= bit;
            icade_joy_mem |= bit;
        }
        else if ((tag_typ_flg & ((1 << 8))) != 0 && typ == 1)
        {
            bit = dim_key_tag_dir_btn_get((1 << 8));
            work.joyTrg |= bit;
            work.joyAddTrg |= bit;
            work.joyNowTrg |= bit;
            icade_joy_mem |= bit;
        }
    }

    void sys_key_req_num_tag(int num, int tag)
    {
        // Tag 0 leaves dim_key_flg and tag_typ_flg untouched but still replaces the stored count
        // and tag below. tag_typ_flg accumulates: bits are only ever added here.
        if (tag != 0)
        {
            switch (tag)
            {
                case 1:	// xdim専用
                    dim_key_flg = 1;
                    break;
                default:
                    break;
            }

            // The flag bit position is the tag masked with KEY_DIR_19, so tag n sets bit n as long
            // as the mask keeps n.
            tag_typ_flg |= (1 << (tag & (KEY_DIR_19)));
        }

        sys_key_req_num = num;		// 登録キーコード数
        sys_key_req_tag = tag;		// 設定データ特殊タイプ
    }

    void sys_key_resize()
    {
        // Each call restores the live rectangle (columns 0-3) from the base copy (columns 4-7)
        // before growing it, so growth never builds up across calls.
        for (int item = 0; item < KEY_ALL_WORK_IDX; ++item)
        {
            if (sys_button_key[item, KEY_DIR_0] != -1)
            {
                sys_button_key[item, 0] = sys_button_key[item, 4];
                sys_button_key[item, 1] = sys_button_key[item, 5];
                sys_button_key[item, 2] = sys_button_key[item, 6];
                sys_button_key[item, 3] = sys_button_key[item, 7];
            }
        }


        // 1pixelの隙間を作る(同じタグは通常隣接して使うため)
        for (int ir = 0; ir < KEY_DIR_3; ++ir)
        {
            // Within a pass, rows are grown in index order, and each later row tests against
            // rectangles that earlier rows have already grown. The result therefore depends on row
            // order.
            for (int item = 0; item < KEY_ALL_WORK_IDX; ++item)
            {
                if (sys_button_key[item, KEY_DIR_0] != -1)
                {
                    // Each direction moves one edge outward by one pixel: 0 is left, 1 is top, 2
                    // is right, 3 is bottom. The edge is kept only if the grown rectangle overlaps
                    // no other active region.
                    for (int dir = 0; dir < 4; ++dir)// 上下左右各1ピクセルで重なるタグチェック
                    {
                        // The corners are re-read from the array for every direction, so growth
                        // accepted in an earlier direction carries into the later ones.
                        long xx0 = sys_button_key[item, 0];
                        long yy0 = sys_button_key[item, 1];
                        long xx1 = sys_button_key[item, 0] + sys_button_key[item, 2];
                        long yy1 = sys_button_key[item, 1] + sys_button_key[item, 3];

                        bool hitf = false;

                        switch (dir)
                        {
                            case 0: xx0--; break;
                            case 1: yy0--; break;
                            case 2: xx1++; break;
                            default: yy1++; break;
                        }


                        for (int con = 0; con < KEY_ALL_WORK_IDX; ++con)
                        {
                            if (sys_button_key[con, KEY_DIR_0] != -1 && item != con)
                            {
                                // Regions whose tag is 5 are skipped as obstacles, so rectangles
                                // may grow over them.
                                if (sys_button_key[con, KEY_DIR_1] != 5)//範囲チェック
                                {
                                    long xx0_con = sys_button_key[con, 0];
                                    long yy0_con = sys_button_key[con, 1];
                                    long xx1_con = sys_button_key[con, 0] + sys_button_key[con, 2];
                                    long yy1_con = sys_button_key[con, 1] + sys_button_key[con, 3];

                                    // The overlap test uses strict comparisons, so rectangles that
                                    // only share an edge do not count as a hit. Example: a region
                                    // spanning x 10..30 next to one starting at 31 may grow right
                                    // to 31 (31>31 is false), but a further step to 32 is
                                    // rejected.
                                    if (xx0 < xx1_con && xx1 > xx0_con && yy0 < yy1_con && yy1 > yy0_con)
                                    {
                                        hitf = true;
                                        break;
                                    }
                                }
                            }
                        }


                        if (hitf == false)
                        {
                            sys_button_key[item, 0] = xx0;
                            sys_button_key[item, 1] = yy0;
                            sys_button_key[item, 2] = xx1 - xx0;
                            sys_button_key[item, 3] = yy1 - yy0;
                        }
                    }
                }
            }
        }
    }

    void sys_key_chk(int x, int y, int action)
    {
        int cnt = 0;
        GameLib work = gameLibWork;

        // Only actions 1, 2 and 3 go on to the resize and hit test. Only actions 1 and 3 feed
        // input.
        if ((action == ((1))) || (action == ((3))) || (action == ((2))))
        {
        }
        else
        {
            return;
        }

        // Rectangles are regrown on every call before the hit test, so the test below uses the
        // grown bounds.
        sys_key_resize();

        for (int item = 0; item < KEY_ALL_WORK_IDX; ++item)
        {
            int code = (int)sys_button_key[item, KEY_DIR_0];
            // The hit test is half-open. A region at x=10 with width 20 accepts x from 10 through
            // 29 but not 30.
            if (code != -1
            && x >= (sys_button_key[item, 0]) && x < ((sys_button_key[item, 0]) + (sys_button_key[item, 2]))
            && y >= (sys_button_key[item, 1]) && y < ((sys_button_key[item, 1]) + (sys_button_key[item, 3])))
            {
                if ((action == ((1))) || (action == ((3))))
                {
                    bool keyNoSelFlg = false;


                    long joydat;

                    int parts = (int)sys_button_key[item, KEY_DIR_1];
                    switch (parts)
                    {
                        case 1:
                            // Tag 1 regions also publish their code as the current selection
                            // number on both gameLibWork and shared_data.
                            work.selNum = shared_data._selNum = code;
                            keyNoSelFlg = true;
                            break;
                        default:
                            keyNoSelFlg = true;
                            break;
                    }

                    // After one region has already fed input, a further hit on a tag 5 region ends
                    // the scan. cnt only rises while icade_btn_on_cnt is positive.
                    if (cnt > 0)
                    {
                        if ((sys_button_key[item, KEY_DIR_1] == 5))
                        {
                            break;
                        }
                    }

                    if (keyNoSelFlg)
                    {
                        if (icade_not_flip_flg == 0)
                        {
                            // The bit number comes from column 11. For example, 9 there gives
                            // 1L<<9 = 512.
                            joydat = (1L << (int)sys_button_key[item, 11]);
                            if (icade_btn_on_cnt > 0)
                            {
                                // Held bits go into joy/joyAdd on action 3 as well as action 1.
                                // Only action 1 also sets the trigger fields and menu_select_flg.
                                gameLibWork.joy |= joydat;
                                gameLibWork.joyAdd |= joydat;
                                if (action == 1)
                                {
                                    gameLibWork.joyTrg |= joydat;
                                    gameLibWork.joyAddTrg |= joydat;
                                    gameLibWork.joyNowTrg |= joydat;
                                    shared_data.menu_select_flg = 1;
                                }

                                ++cnt;
                            }
                            // icade_joy_mem receives the bit even when icade_btn_on_cnt is zero
                            // and nothing else is set.
                            icade_joy_mem |= joydat;
                        }
                    }
                }
            }
        }
    }

    void sys_key_time_chk()
    {
        for (int item = 0; item < KEY_ALL_WORK_IDX; ++item)
        {
            int code = (int)sys_button_key[item, KEY_DIR_0];
            if (code != -1)
            {
                // Column 14 counts down once per call, and the region is freed when it reaches
                // zero or less. A region registered with 3 is freed on the third call.
                --sys_button_key[item, 14];
                if ((sys_button_key[item, 14]) <= 0)
                {
                    sys_button_key[item, KEY_DIR_0] = -1;
                }
            }
        }
    }

    /// <summary>
    /// Linear search for the first active row whose column typ equals dat. Returns -1 when none
    /// matches.
    /// </summary>
    int sys_button_key_idx_get(int typ, int dat)
    {
        int no = -1;
        for (int i = 0; i < KEY_ALL_WORK_IDX; ++i)
        {
            if (sys_button_key[i, KEY_DIR_0] != -1 && sys_button_key[i, typ] == dat)
            {
                no = i;
                break;
            }
        }
        return no;
    }

    long dim_key_tag_joy_get(int tag)
    {
        long joyDat = 0;
        // Tag 0 never searches, and a found row with bit number 0 also yields 0. Because of this,
        // bit 0 can never be returned from here.
        if (tag != 0)
        {
            int no = sys_button_key_idx_get(KEY_DIR_1, tag);
            if (no != -1)
            {
                int joyTyp = (int)sys_button_key[no, 11];
                if (joyTyp != 0)
                {
                    joyDat = 1L << joyTyp;
                }
            }
        }
        return joyDat;
    }

    long dim_key_tag_dir_btn_get(int tagFlg)
    {
        long joyDat = 0;

        // Tags 7 and 9 are gated by buttons 0 and 2, and tags 10 and 8 by buttons 3 and 1. At most
        // one tag per pair is used, with 7 before 9 and 10 before 8. The result is the OR of up to
        // two bits.
        int tag = 0;
        if ((tagFlg & ((1 << 7))) != 0 && icade_button_selected[0])
        {
            tag = 7;
        }
        else if ((tagFlg & ((1 << 9))) != 0 && icade_button_selected[2])
        {
            tag = 9;
        }
        joyDat |= dim_key_tag_joy_get(tag);

        tag = 0;
        if ((tagFlg & ((1 << 10))) != 0 && icade_button_selected[3])
        {
            tag = 10;
        }
        else if ((tagFlg & ((1 << 8))) != 0 && icade_button_selected[1])
        {
            tag = 8;
        }
        joyDat |= dim_key_tag_joy_get(tag);

        return joyDat;
    }

    void dim_key_csr_move(int addx, int addy)
    {
        // Nothing happens until check_dim_key_get has built at least one grid row, or when both
        // deltas are zero.
        if (check_key_dim_y > 0)
        {
            if (addx != 0 || addy != 0)
            {
                int rptx, rpty;

                int oldx = check_dim_key_csr_x;
                int oldy = check_dim_key_csr_y;

                check_dim_key_csr_x += addx;
                check_dim_key_csr_y += addy;

                while (check_dim_key_csr_y < 0)
                {
                    check_dim_key_csr_y += check_key_dim_y;
                }
                // A row index past the end returns to row 0 directly. For example, with 3 rows, a
                // cursor on row 2 moving down lands on row 0.
                while (check_dim_key_csr_y >= check_key_dim_y)
                {
                    check_dim_key_csr_y = 0;
                }

                // Columns wrap modulo the fixed width of 10: from column 0, moving left gives 9.
                while (check_dim_key_csr_x < 0)
                {
                    check_dim_key_csr_x += 10;
                }
                while (check_dim_key_csr_x >= 10)
                {
                    check_dim_key_csr_x -= 10;
                }

                rptx = rpty = 0;

                // The cursor skips empty cells. Moving right past a row's last entry jumps to
                // column 0 and records rptx=1. Moving left steps back until a filled cell is found
                // and records rptx=-1. Example: a row filled in columns 0-3, cursor at 0, moving
                // left gives 9, then 8, 7 and so on down to 3.
                while (check_dim_key_csr_x >= 0 && check_dim_key_csr_y >= 0 && check_key_dim_tbl[check_dim_key_csr_x][check_dim_key_csr_y] == -1)
                {
                    if (addx > 0)
                    {
                        check_dim_key_csr_x = 0;
                        rptx = 1;
                    }
                    else if (addx < 0 || icade_cur_loop_typ == 0)
                    {
                        check_dim_key_csr_x--;
                        rptx = -1;
                    }

                    // Vertical skipping applies only when icade_cur_loop_typ is 1. Moving down
                    // jumps to row 0, and moving up steps back a row.
                    if (icade_cur_loop_typ == 1)
                    {
                        if (addy > 0)
                        {
                            check_dim_key_csr_y = 0;
                            rpty = 1;
                        }
                        else if (addy < 0)
                        {
                            check_dim_key_csr_y--;
                            rpty = -1;
                        }
                    }
                }

                // The skip loop stops once a coordinate goes negative, so an all-empty direction
                // ends clamped at 0.
                if (check_dim_key_csr_x < 0)
                {
                    check_dim_key_csr_x = 0;
                }
                if (check_dim_key_csr_y < 0)
                {
                    check_dim_key_csr_y = 0;
                }

                // A copy of the sound flag is taken so that a wrap that injects a bit can silence
                // the move sound without changing icade_cur_snd_ok.
                int cur_snd_ok = icade_cur_snd_ok;

                if (rptx != 0 || rpty != 0)
                {
                    GameLib work = gameLibWork;

                    long joydat = 0;
                    // A wrap becomes a joystick bit only if the matching flag bit 13-16 of
                    // tag_typ_flg is set. Right gives bit 6, left bit 7, down bit 3 and up bit 0.
                    if (rptx > 0)
                    {
                        if ((tag_typ_flg & ((1 << 13))) != 0)
                        {
                            joydat |= ((1 << 6));
                        }
                    }
                    else if (rptx < 0)
                    {
                        if ((tag_typ_flg & ((1 << 14))) != 0)
                        {
                            joydat |= ((1 << 7));
                        }
                    }
                    if (rpty > 0)
                    {
                        if ((tag_typ_flg & ((1 << 15))) != 0)
                        {
                            joydat |= ((1 << 3));
                        }
                    }
                    else if (rpty < 0)
                    {
                        if ((tag_typ_flg & ((1 << 16))) != 0)
                        {
                            joydat |= ((1 << 0));
                        }
                    }

                    if (joydat != 0)
                    {
                        gameLibWork.joyTrg |= joydat;
                        gameLibWork.joyAddTrg |= joydat;
                        gameLibWork.joyNowTrg |= joydat;
                        icade_joy_mem |= joydat;

                        // Records that a wrap injected input, together with the cursor cell where
                        // it happened.
                        icade_page_over = 1;
                        icade_page_over_x = check_dim_key_csr_x;
                        icade_page_over_y = check_dim_key_csr_y;

                        cur_snd_ok = 0;
                    }
                }

                // The selection number follows the cursor only when it actually moved and
                // dim_key_flg was set by a tag 1 request.
                if (oldx != check_dim_key_csr_x || oldy != check_dim_key_csr_y)
                {
                    if (dim_key_flg != 0)
                    {
                        icade_csr_move_num_set(check_dim_key_csr_x, check_dim_key_csr_y, cur_snd_ok);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rows 0-3 hold two alternative bits for the directions; the later rows hold one bit per
    /// button. Rows are picked through icade_joy_data_idx, and the column is the requested action
    /// type minus 1.
    /// </summary>
    long[][] icade_joy_tbl = new long[][]{
        new long[]{(1 << 0), (1 << 3)}, // UP
        new long[]{(1 << 6), (1 << 7)}, // RIGHT
        new long[]{(1 << 3), (1 << 2)}, // DOWN
        new long[]{(1 << 7), (1 << 5)}, // LEFT
        new long[]{(1 << 8)}, // Button 1
        new long[]{(1 << 9)}, // 2
        new long[]{(1 << 10)}, // 3
        new long[]{(1 << 12)}, // 4
        new long[]{(1 << 13)}, // 5
        new long[]{(1 << 14)}, // 6
        new long[]{(1 << 15)}  // 7
    };

    void check_dim_key_get()
    {
        int x, y, min_idx;
        int end;
        int near_idx;
        end = 0;
        // The grid is rebuilt from scratch on each call. check_key_dim_min_idx holds the row index
        // of the previously placed region.
        check_key_dim_min_idx = -1;
        check_key_dim_x = check_key_dim_y = 0;
        check_key_dim_x_max = check_key_dim_y_max = 0;

        while (end == 0)
        {
            // chk_dim_near_idx returns regions in ascending order of y*1024+x, using coordinates
            // divided by 4. The walk therefore goes row by row, and left to right within a row.
            near_idx = chk_dim_near_idx(check_key_dim_min_idx);
            if (check_key_dim_min_idx == -1 && near_idx != -1)
            {
                check_key_dim_sx = 0;
                check_key_dim_sy = 0;
                check_key_dim_min_idx = near_idx;
            }
            else if (near_idx != -1)
            {
                x = (int)sys_button_key[near_idx, 0] / 4;
                y = (int)sys_button_key[near_idx, 1] / 4;
                // A region lower than the previous one closes the current grid row. The row's
                // unused cells are set to -1, the row count and widest-row count are updated, and
                // placement restarts at column 0.
                if (y > check_key_dim_min_y)
                {
                    for (int i = check_key_dim_x; i < 10; i++)
                    {
                        check_key_dim_tbl[i][check_key_dim_y] = -1;
                    }
                    check_key_dim_y++;
                    check_key_dim_y_max = check_key_dim_y;
                    if (check_key_dim_x_max < check_key_dim_x)
                    {
                        check_key_dim_x_max = check_key_dim_x;
                    }
                    check_key_dim_x = 0;
                }
                check_key_dim_min_idx = near_idx;
            }
            else
            {
                end = 1;
            }

            if (end == 0 && check_key_dim_min_idx != -1)
            {
                // The region is placed at the current cell, and its divided coordinates become the
                // reference for the next row-break test.
                check_key_dim_tbl[check_key_dim_x][check_key_dim_y] = check_key_dim_min_idx;
                    check_key_dim_min_x = (int)sys_button_key[check_key_dim_min_idx, 0] / 4;
                check_key_dim_min_y = (int)sys_button_key[check_key_dim_min_idx, 1] / 4;
                check_key_dim_x++;
            }
        }
        // The last row is closed here because the loop ends without a row break.
        if (check_key_dim_x > 0)
        {
            for (int i = check_key_dim_x; i < 10; i++)
            {
                check_key_dim_tbl[i][check_key_dim_y] = -1;
            }
            check_key_dim_y++;
            check_key_dim_y_max = check_key_dim_y;
            if (check_key_dim_x_max < check_key_dim_x)
            {
                check_key_dim_x_max = check_key_dim_x;
            }
        }

        // A pending cursor target (check_dim_key_csr_num) is resolved against the new grid. A
        // negative wait becomes 0 once the grid is non-empty. A positive wait counts down once per
        // call. At 0 the grid is searched.
        if (check_dim_key_csr_num != -1)
        {
            if (check_dim_key_csr_num_chg_wait < 0)
            {
                if (check_key_dim_x_max > 0 && check_key_dim_y_max > 0)
                {
                    check_dim_key_csr_num_chg_wait = (0);
                }
            }
            if (check_dim_key_csr_num_chg_wait == 0)
            {
                if (check_key_dim_x_max > 0 && check_key_dim_y_max > 0)
                {
                    int found;
                    int tmpx, tmpy;
                    found = tmpx = tmpy = 0;
                    // Row-major search for the first cell whose region has selection number
                    // (column 12) equal to the target. If none matches, tmpx and tmpy stay 0, so
                    // the cursor goes to the top-left cell.
                    for (y = 0; y < check_key_dim_y_max; y++)
                    {
                        for (x = 0; x < check_key_dim_x_max; x++)
                        {
                            check_key_dim_min_idx = check_key_dim_tbl[x][y];
                            if (check_key_dim_min_idx != -1)
                            {
                                int num = (int)sys_button_key[check_key_dim_min_idx, 12];
                                if (num == check_dim_key_csr_num)
                                {
                                    tmpx = x;
                                    tmpy = y;
                                    found = 1;
                                    break;
                                }
                            }
                        }
                        if (found != 0)
                        {
                            break;
                        }
                    }

                    check_dim_key_csr_x = tmpx;
                    check_dim_key_csr_y = tmpy;
                }
                else
                {
                    check_dim_key_csr_x = check_dim_key_csr_y = 0;
                }
                // The target is consumed whether it was found or not.
                check_dim_key_csr_num = -1;
            }
            else if (check_dim_key_csr_num_chg_wait > 0)
            {
                check_dim_key_csr_num_chg_wait--;
            }
        }

        return;
    }

    int chk_dim_near_idx(int idx)
    {
        int i, near_idx;
        int x, y;
        int in_idx;
        int chk_near_idx;
        // The start value is larger than any key this code can form, so the first qualifying
        // region always wins. An idx of -1 leaves the threshold at -1, so the smallest key overall
        // is chosen.
        chk_near_idx = 9999999;
        x = y = 0;
        near_idx = -1;
        if (idx != -1)
        {
            x = (int)sys_button_key[idx, 0] / 4;
            y = (int)sys_button_key[idx, 1] / 4;
            // Example: a region at (40,80) becomes cell (10,20) with key 20*1024+10 = 20490. Keys
            // sort by row first only while x/4 stays below 1024.
            idx = y * 1024 + x;
        }
        for (i = 0; i < KEY_ALL_WORK_IDX; i++)
        {
            if (sys_button_key[i, KEY_DIR_0] != -1)
            {
                // Only regions whose column 11 holds 10 or a value from 12 through 42 take part in
                // the grid.
                switch ((int)sys_button_key[i, 11])
                {
                    case 10:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                    case 25:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                    case 30:
                    case 31:
                    case 32:
                    case 33:
                    case 34:
                    case 35:
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 40:
                    case 41:
                    case 42:
                        x = (int)sys_button_key[i, 0] / 4;
                        y = (int)sys_button_key[i, 1] / 4;
                        in_idx = y * 1024 + x;
                        // The comparison is strict, so among equal keys the lowest row index wins.
                        // A region whose key equals the previous one's is never returned after it.
                        if (in_idx < chk_near_idx && in_idx > idx)
                        {
                            chk_near_idx = in_idx;
                            near_idx = i;
                        }
                        break;
                }
            }
        }
        return near_idx;
    }

    void icade_btn_data_init() {
        GameLib work = gameLibWork;
        // Seven defaults are copied into save slots 102-108. The -1 sentinel stops the loop and is
        // not stored.
        short[] jdat = new short[]{9, 11, 4, 8, 10, 7, 5, -1};
        for (int i = 0; jdat[i] != -1; i++) {
            gameLibWork.sys_save[102 + i] = (sbyte)jdat[i];
        }
    }

    bool icade_btn_data_init_chk() {
        bool flg = false;
        // Reports that defaults are needed when slot 102, or any of slots 102-108, holds 0.
        if (gameLibWork.sys_save[102] == 0) {
            flg = true;
        } else {
            for (int i = 102; i <= 108; i++) {
                if (gameLibWork.sys_save[i] == 0) {
                    flg = true;
                    break;
                }
            }
        }
        return flg;
    }

    void icade_key_ctrl() {
        // The grid is rebuilt before dim_key_move_ctrl runs, so that it works on this call's grid.
        check_dim_key_get();
        dim_key_move_ctrl();
    }

    /// <summary>
    /// Table row used for each button, and per button both the pending action (0 means none,
    /// otherwise type+1) and whether the button uses the action column.
    /// </summary>
    sbyte[] icade_joy_data_idx = new sbyte[24];
    sbyte[] icade_joy_act = new sbyte[KEY_DIR_0];
    sbyte[] icade_joy_act_chk = new sbyte[KEY_DIR_0];

    void icase_joy_act_clr() {
        for (int i = 0; i < KEY_DIR_0; i++) {
            icade_joy_act[i] = 0;
        }
    }

    void xplay_btn_act_req(int keyCode, int type) {
        // Keyboard path: key code, then key table row, then button index, then action request.
        // Unknown key codes are ignored.
        int tbl_idx = icade_key_code_tbl_idx_get(keyCode);
        if (tbl_idx != -1) {
            int idx = icade_key_code_idx_get(tbl_idx);
            icase_joy_act_req_set(idx, type);
        }
    }

    void icase_joy_act_req(int idx, int type) {
        // Only save slots 102-108 are accepted. The slot holds the button number that receives the
        // request.
        if (idx >= 102 && idx <= 108) {
            int jdx = gameLibWork.sys_save[idx];
            icase_joy_act_req_set(jdx, type);
        }
    }

    void icase_joy_act_req_set(int idx, int type) {
        // Requests are stored only for non-direction buttons that icade_joy_data_work_set marked.
        // The +1 keeps 0 free to mean no request.
        if (idx >= 4 && idx < KEY_DIR_0 && icade_joy_act_chk[idx] != 0) {
            icade_joy_act[idx] = (sbyte)(type + 1);
        }
    }

    long icase_joy_act_chk(int idx) {
        int tbl_idx;
        long joyDat = 0;
        tbl_idx = icade_joy_data_idx[idx];
        // Marked buttons yield a bit only while an action request is pending, using column type-1.
        // Unmarked buttons always yield their row's first entry.
        if (icade_joy_act_chk[idx] != 0) {
            int type = icade_joy_act[idx];
            if (type > 0) {
                joyDat = icade_joy_tbl[tbl_idx][type - 1];
            }
        } else {
            joyDat = icade_joy_tbl[tbl_idx][0];
        }
        return joyDat;
    }

    void icade_joy_data_work_set() {
        GameLib work = gameLibWork;
        // One entry per save slot 102-108. Only buttons saved in the last four slots (105-108) are
        // marked for action requests.
        sbyte[] actChkTbl = new sbyte[]{0, 0, 0, 1, 1, 1, 1};

        icade_joy_data_idx[0] = 0;
        icade_joy_data_idx[1] = 1;
        icade_joy_data_idx[2] = 2;
        icade_joy_data_idx[3] = 3;
        icade_joy_act_chk[0] = 0;
        icade_joy_act_chk[1] = 0;
        icade_joy_act_chk[2] = 0;
        icade_joy_act_chk[3] = 0;

        int idx;
        // Each button from the top down to 4 takes its table row from the first save slot holding
        // its number. Example: button 9 saved in slot 104 gets row 4+2 = 6 and actChkTbl[2] = 0.
        // Buttons found in no slot keep their previous row and mark.
        for (idx = KEY_DIR_0 - 1; idx >= 4; idx--) {
            int tmpidx = -1;
            for (int i = 102; i <= 108; i++) {
                if (gameLibWork.sys_save[i] == idx) {
                    tmpidx = i;
                    break;
                }
            }

            if (tmpidx != -1) {
                int no = tmpidx - 102;
                icade_joy_data_idx[idx] = (sbyte)(4 + no);
                icade_joy_act_chk[idx] = actChkTbl[no];
            }
        }

        // Pending action requests are dropped whenever the mapping is rebuilt.
        icase_joy_act_clr();
    }

    long icade_joy_data_get(int btnNum) {
        long joyDat = 0;

        // Both flags are cleared on every call, including the early returns. They are set again
        // only by a held button that yields -2 or -3.
        code_escape_on = code_menu_on = false;

        if (btnNum < 0 || icade_not_flip_flg != 0) {
            return 0;
        }

        int btnFlg;
        if (btnNum >= KEY_DIR_0) {
            // A button number at or past KEY_DIR_0 selects all buttons: 4095 has bits 0-11 set.
            btnFlg = 4095;
        }
        else {
            btnFlg = 1 << btnNum;
        }

        for (int idx = 0; idx < KEY_DIR_0; idx++) {
            if ((btnFlg & (1 << idx)) != 0 && icade_button_selected[idx]) {
                long tmpDat = icase_joy_act_chk(idx);
                // -2 and -3 set the escape and menu flags instead of being ORed into the result.
                if (tmpDat == -2) {
                    code_escape_on = true;
                }
                else if (tmpDat == -3) {
                    code_menu_on = true;
                }
                else if (tmpDat != 0) {
                    joyDat |= tmpDat;
                }
            }
        }

        return joyDat;
    }

    void icade_csr_move_num_set(int x, int y, int snd) {
        GameLib work = gameLibWork;
        // Empty cells give -1 and leave the selection unchanged. Sound 13 plays only when snd is
        // nonzero.
        int num = icade_pos_num_get(x, y);
        if (num >= 0) {
            work.selNum = shared_data._selNum = num;
            if (snd != 0) {
                snd_req_sub(work, 13, 1);
            }
        }
    }

    int icade_pos_num_get(int x, int y) {
        GameLib work = gameLibWork;

        int dim_key_num;
        // Indexed [x][y] without range checks, so x and y must lie inside the built grid.
        dim_key_num = check_key_dim_tbl[x][y];

        int num = -1;
        if (dim_key_num != -1)
        {
            num = (int)sys_button_key[dim_key_num, 12];
        }

        return num;
    }

    /// <summary>
    /// idx_cnt_tbl holds the item count per row. syssave_idx_tbl holds the save slot per row, with
    /// 0 ending the list. typ_tbl holds the row type and may be null.
    /// </summary>
    void icade_opt_chk(sbyte[] idx_cnt_tbl, sbyte[] syssave_idx_tbl, sbyte[] typ_tbl) {
        int idx;
        int tmpx;
        GameLib work;
        if (icade_btn_num_trg != -1) {
            // Right trigger: a cursor at column 0 is moved to the row's last item (count-1).
            // Otherwise the selection follows the cursor silently. The left trigger below does the
            // reverse from the last item.
            if (icade_btn_num_trg == 1) {
                if (check_dim_key_csr_x == 0) {
                    check_dim_key_csr_x = idx_cnt_tbl[check_dim_key_csr_y] - 1;
                }
                else {
                    icade_csr_move_num_set(check_dim_key_csr_x, check_dim_key_csr_y, 0);
                }
            }
            else if (icade_btn_num_trg == 3) {
                if (check_dim_key_csr_x == idx_cnt_tbl[check_dim_key_csr_y] - 1) {
                    check_dim_key_csr_x = 0;
                }
                else {
                    icade_csr_move_num_set(check_dim_key_csr_x, check_dim_key_csr_y, 0);
                }
            }

            // Vertical trigger: the cursor column comes from the row's saved value, or column 0
            // for type 1 rows. Then the selection is updated without sound.
            if (icade_btn_num_trg == 0 || icade_btn_num_trg == 2) {
                work = gameLibWork;
                int tmptyp;
                tmptyp = 0;
                if (typ_tbl != null) {
                    tmptyp = typ_tbl[check_dim_key_csr_y];
                }
                idx = syssave_idx_tbl[check_dim_key_csr_y];
                switch (tmptyp) {
                    case 1:
                        check_dim_key_csr_x = 0;
                        break;
                    default:
                        check_dim_key_csr_x = gameLibWork.sys_save[idx];
                        break;
                }
                icade_csr_move_num_set(check_dim_key_csr_x, check_dim_key_csr_y, 0);
            }

            // The trigger is consumed once per call.
            icade_btn_num_trg = -1;
        }

        if (icade_opt_chg_btn != -1) {
            if (typ_tbl != null) {
                work = gameLibWork;
                int j;
                int no;
                int dat;
                int datt;
                int num;
                int y, next, cnt;
                y = next = cnt = 0;
                // Finds the row containing item icade_opt_chg_num from cumulative counts. Example:
                // counts {3,2,4} and item 4: 4<3 fails (next becomes 3), then 4<5 holds, so row 1.
                for (y = 0; ; y++) {
                    cnt = idx_cnt_tbl[y];
                    if (icade_opt_chg_num < next + cnt) {
                        break;
                    }
                    next += cnt;
                }
                num = y;
                idx = syssave_idx_tbl[num];
                dat = gameLibWork.sys_save[idx];
                // Choosing a button already held by another type 1 row swaps the two saved values.
                // This keeps each button on one such row. A swap plays sound 14, saves the save
                // array and rebuilds the button mapping.
                if (dat != icade_opt_chg_btn) {
                    for (j = 0; syssave_idx_tbl[j] != 0; j++) {
                        if (num != j) {
                            if (typ_tbl[j] == 1) {
                                no = syssave_idx_tbl[j];
                                datt = gameLibWork.sys_save[no];
                                if (datt == icade_opt_chg_btn) {
                                    gameLibWork.sys_save[no] = (sbyte)dat;
                                    gameLibWork.sys_save[idx] = (sbyte)icade_opt_chg_btn;
                                    snd_req_sub(work, 14, 1);
                                    data_idx_save(work, gameLibWork.sys_save, 0, 0, 256);
                                    icade_joy_data_work_set();
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    int icade_col_par_get() {
        return icade_col_par_get_sub(1, gameLibWork.sysTim);
    }

    int icade_col_par_get_sub(int wait, int time) {
        int ret;
        int[] zomTbl = new int[]{100, 87, 75, 62, 50, 50, 62, 75, 87, 100, -1};
        GameLib work = gameLibWork;
        ret = 0;
        for (; zomTbl[ret] != -1; ret++) {
        }
        // The length is counted up to the -1 sentinel (10 entries), so the result cycles 100 down
        // to 50 and back. Example: time 23, wait 1 gives index 3, which is 62.
        return zomTbl[(time / wait) % ret];
    }

    int icade_csr_zoom_get() {
        int ret;
        int[] zomTbl = new int[]{100, 101, 102, 103, 104, 105, 105, 104, 103, 102, 101, 100, -1};
        GameLib work = gameLibWork;
        ret = 0;
        for (; zomTbl[ret] != -1; ret++) {
        }
        // Twelve entries cycle 100 up to 105 and back, one step per sysTim. Example: sysTim 17
        // gives index 5, which is 105.
        return zomTbl[work.sysTim % ret];
    }

    int icade_fnt_col_get() {
        int ret;
        int[] fntTbl = new int[]{
            0xffffff,
            0xe0e0e0,
            0xc0c0c0,
            0xa0a0a0,
            0x808080,
            0x808080,
            0xa0a0a0,
            0xc0c0c0,
            0xe0e0e0,
            0xffffff,
            -1};
        GameLib work = gameLibWork;
        ret = 0;
        for (; fntTbl[ret] != -1; ret++) {
        }
        // Ten grey levels from white down to mid grey and back, one step per sysTim.
        return fntTbl[work.sysTim % ret];
    }

    bool icade_move_key_on() {
        bool flg = false;
        // True while any of direction buttons 0-3 is held.
        for (int i = 0; i <= 3; i++) {
            if (icade_button_selected[i]) {
                flg = true;
                break;
            }
        }
        return flg;
    }

    void icade_key_csr_init() {
        // -1 marks the cursor as unset, so the next icade_key_csr_get applies its default.
        shared_data._selNum = -1;
    }

    int icade_key_csr_get(int csr) {
        // The csr argument only takes effect when no selection is set. Otherwise the stored
        // selection is returned unchanged.
        if (shared_data._selNum == -1) {
            icade_key_csr_set(csr);
        }
        return shared_data._selNum;
    }

    void icade_key_csr_set(int csr) {
        shared_data._selNum = csr;
        // Sets the selection and also asks check_dem_key_csr_pos_set to place the grid cursor for
        // it.
        check_dem_key_csr_pos_set(csr, -1);
    }

    void icade_init() {
        // Clears held state and type bits for every button before the display reset and the
        // per-button counters.
        for (int i = 0; i < KEY_DIR_0; i++) {
            icade_button_selected[i] = false;
            icade_button_type[i] = 0;
        }
	
	/* ボタン表示初期化 */
        dim_key_reset();

        code_escape_on = code_menu_on = false;
        icade_button_type_now = -1;
        icade_btn_on_cnt = 0;
        icade_joy_mem = 0;
    }

    void icade_setState(bool state, int button) {
        int btnNum = -1;
        // Only single-bit masks 1 through 2048 map to button numbers 0-11. Any other value,
        // including combined bits, leaves btnNum at -1, so it is ignored.
        switch (button) {
            case 1:btnNum = 0;break;
            case 2:btnNum = 1;break;
            case 4:btnNum = 2;break;
            case 8:btnNum = 3;break;
            case 16:btnNum = 4;break;
            case 32:btnNum = 5;break;
            case 64:btnNum = 6;break;
            case 128:btnNum = 7;break;
            case 256:btnNum = 8;break;
            case 512:btnNum = 9;break;
            case 1024:btnNum = 10;break;
            case 2048:btnNum = 11;break;
        }

        if (btnNum >= 0 && icade_active) {
            // While a type is current, a press adds that type's bit to the button, and a release
            // clears all its bits.
            if (icade_button_type_now != -1) {
                if (state) {
                    icade_button_type[btnNum] |= (short)(1 << icade_button_type_now);
                }
                else {
                    icade_button_type[btnNum] = 0;
                }
            }

            // Reports that repeat the current state change nothing below.
            if (icade_button_selected[btnNum] != state) {
                icade_button_selected[btnNum] = state;
                // Only a press while sys_key_flg is 0 starts a key event with wait 8. A press
                // while another event is active falls into the release branch below.
                if (state && sys_key_flg == 0) {
                    sys_key_flg = 1;
                    sys_key_wait = 8;

                    icade_btn_num = btnNum;

                    if (btnNum >= 4) {
                        GameLib work = gameLibWork;
                        // A non-direction button counts as the select button when it matches the
                        // number stored in save slot 102.
                        if (btnNum == gameLibWork.sys_save[102]) {
                            sys_menu_csr_select = 1;
                        }
                    }
                    else {
                        switch (btnNum) {
                            // Direction presses replace both cursor deltas, so only the latest
                            // direction is kept.
                            case 0:       // UP
                                sys_menu_csr_add_x = 0;
                                sys_menu_csr_add_y = -1;
                                break;
                            case 2:       // DOWN
                                sys_menu_csr_add_x = 0;
                                sys_menu_csr_add_y = 1;
                                break;
                            case 3:       // LEFT
                                sys_menu_csr_add_x = -1;
                                sys_menu_csr_add_y = 0;
                                break;
                            case 1:       // RIGHT
                                sys_menu_csr_add_x = 1;
                                sys_menu_csr_add_y = 0;
                                break;
                        }
                    }
                }
                else {
                    // An active key event is moved to state 3. For buttons 4 and up, a select
                    // state of 2 becomes -1, and any other value becomes 0.
                    if (sys_key_flg != 0) {
                        sys_key_flg = 3;
                    }
                    if (btnNum >= 4) {
                        if (sys_menu_csr_select == 2) {
                            sys_menu_csr_select = -1;
                        }
                        else {
                            sys_menu_csr_select = 0;
                        }
                    }
                }
            }
        }
    }

    void icade_buttonDown(int button) {
        icade_setState(true, button);
    }

    void icade_buttonUp(int button) {
        icade_setState(false, button);
    }
    
	////////////////////////////
	// キーボード
	////////////////////////////
    int icade_key_code_tbl_idx_get(int keyCode) {
        int idx = -1;
        // Linear search of column 0 up to the -1 sentinel row. Returns -1 when the key code is
        // absent.
        for (int i = 0; icade_key_code_tbl[i][0] != -1; i++) {
            if (icade_key_code_tbl[i][0] == keyCode) {
                idx = i;
                break;
            }
        }
        return idx;
    }

    bool key_code_event_down_chk(int code) {
        bool flg = false;
        // Each code maps to one Unity key, which is true only on the frame the key went down.
        // Codes 28, 31, 29 and 30 map to Input_GetButtonDown 4, 5, 6 and 7, in that order.
        // Unlisted codes return false.
        switch (code) {
            case 4:       flg = Input.GetKeyDown(KeyCode.Y);   break;
            case 5:       flg = Input.GetKeyDown(KeyCode.H);   break;
            case 6:       flg = Input.GetKeyDown(KeyCode.U);   break;
            case 7:       flg = Input.GetKeyDown(KeyCode.J);   break;
            case 8:       flg = Input.GetKeyDown(KeyCode.I);   break;
            case 9:       flg = Input.GetKeyDown(KeyCode.K);   break;
            case 10:      flg = Input.GetKeyDown(KeyCode.O);   break;
            case 11:      flg = Input.GetKeyDown(KeyCode.L);   break;
            case 16:      flg = Input.GetKeyDown(KeyCode.T);   break;
            case 17:      flg = Input.GetKeyDown(KeyCode.R);   break;
            case 18:      flg = Input.GetKeyDown(KeyCode.F);   break;
            case 19:      flg = Input.GetKeyDown(KeyCode.N);   break;
            case 20:      flg = Input.GetKeyDown(KeyCode.M);   break;
            case 21:      flg = Input.GetKeyDown(KeyCode.P);   break;
            case 22:      flg = Input.GetKeyDown(KeyCode.G);   break;
            case 23:      flg = Input.GetKeyDown(KeyCode.V);   break;
            case 24:      flg = Input.GetKeyDown(KeyCode.UpArrow);    break;
            case 25:      flg = Input.GetKeyDown(KeyCode.RightArrow);   break;
            case 26:      flg = Input.GetKeyDown(KeyCode.DownArrow);    break;
            case 27:      flg = Input.GetKeyDown(KeyCode.LeftArrow);    break;
            case 28:      flg = Input_GetButtonDown(4);   break;
            case 31:      flg = Input_GetButtonDown(5);   break;
            case 29:      flg = Input_GetButtonDown(6);   break;
            case 30:      flg = Input_GetButtonDown(7);   break;
            case 32:      flg = Input.GetKeyDown(KeyCode.LeftShift);   break;
            case 33:      flg = Input.GetKeyDown(KeyCode.RightShift);  break;
            case 34:      flg = Input.GetKeyDown(KeyCode.Return);    break;
            case 35:      flg = Input.GetKeyDown(KeyCode.F1);   break;
            case 36:      flg = Input.GetKeyDown(KeyCode.F2);   break;
            case 37:      flg = Input.GetKeyDown(KeyCode.F3);   break;
            case 38:      flg = Input.GetKeyDown(KeyCode.F4);   break;
            case 39:      flg = Input.GetKeyDown(KeyCode.F5);   break;
            case 40:      flg = Input.GetKeyDown(KeyCode.F6);   break;
        }
        return flg;
    }
}
