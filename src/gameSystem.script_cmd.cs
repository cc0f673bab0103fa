/*
 * Runs the script commands that event text embeds, parses their numeric arguments, draws message
 * text with colour and outline styles, and builds or removes event characters and warp points from
 * script byte code. msg_cmd_get splits a command such as name=a,b; into app.msg_cmd_str and the
 * app.msg_num array. msg_cmd_str_chk then dispatches on that name and mostly reads and writes the
 * shared app.scr_flg and app.scr_hensu arrays, where scr_hensu[269..274] hold the six party slots
 * as character indices, negative when empty. char_make_ctrl compares each character slot with its
 * byte-code offset, then calls worp_make_ctrl and the sub-object builders in a fixed order.
 */
using UnityEngine;


public partial class gameSystem
{

    /// <summary>
    /// Colour table indexed by the col argument of code_string_draw and passed to __setColor, so a
    /// col value must stay within its fifteen entries.
    /// </summary>
    private int[] col_tbl =  {
								0xffffff,
								0x56a5d6,
								0xff8686,
								0xffe400,
								0xcbeeef,

								0xd6cf9c,
								0xbdb594,
								0xcecabd,

								0x9cbde6,
								0xa5b9ce,

								0xffde6b,
								0xcec684,

								0xffde6b,

								0xd6c78c,

								0x5a5252,
	};

    /// <summary>
    /// Sets a flag or variable to a random value below rmax that differs from rnot.
    /// </summary>
    /// <param name="typ">0 for a flag, otherwise a variable.</param>
    /// <param name="ridx">Index of the flag or variable.</param>
    /// <param name="rmax">Upper bound of the random value.</param>
    /// <param name="rnot">Value to avoid, -2 for the current value.</param>
    private void flg_hen_rnd_set(GameLib app, int typ, int ridx, int rmax, int rnot)
    {
        // Flags accept indices 0 to 1999 and variables 0 to 2999; anything outside those ranges
        // sets err_flg and leaves every value unchanged.
        int num;
        int err_flg = 0;

        if (0 == typ)
        {
            if (ridx < 0 || ridx >= 2000)
            {
                // 本物フラグ専用
                err_flg = 1;
            }
        }
        else
        {
            if (ridx < 0 || ridx >= 3000)
            {
                // 本物変数専用
                err_flg = 1;
            }
        }

        if (0 == err_flg)
        {
            // With rmax at zero or below, the modulo below would divide by zero or give negative
            // results, so it is raised to 1.
            if (rmax <= 0)
            {
                // 念のため範囲チェック
                rmax = 1;
            }
            // A rnot of -2 means avoid the current value: the low byte of a flag or the low 16
            // bits of a variable.
            if (-2 == rnot)
            {
                // 省略時は現在の値を避ける
                if (0 == typ)
                {
                    rnot = (int)(app.scr_flg[ridx] & 0xff);
                }
                else
                {
                    rnot = (int)(app.scr_hensu[ridx] & 0xffff);
                }
            }
            // With rmax 1 the only possible draw is 0, so a forbidden 0 would loop forever; -1 can
            // never be drawn and lifts the restriction.
            if (1 == rmax && 0 == rnot)
            {
                // 立たない問題を防止
                rnot = -1;
            }
            // Draws until the result differs from rnot; for example rmax 3 and rnot 1 can only end
            // with 0 or 2.
            do
            {
                num = srnd(app) % rmax;
            }
            while (rnot == num);

            if (0 == typ)
            {
                app.scr_flg[ridx] = (sbyte)num;
            }
            else
            {
                app.scr_hensu[ridx] = (short)num;
            }
        }
    }

    /// <summary>
    /// Looks up app.msg_cmd_str, set earlier by msg_cmd_get, against a fixed set of command names
    /// and applies its effect using app.msg_num and app.msg_num_cnt; unknown names do nothing.
    /// Several branches write only when the new value differs, so running the same text twice
    /// leaves state unchanged.
    /// </summary>
    private void msg_cmd_str_chk(GameLib app)
    {
        int i, j, k;
        int col, top;


        if (app.msg_cmd_str == "yad")
        {
            // scr_yad_flg lets the restore run only once until something outside this method
            // clears the flag.
            if (0 == app.scr_yad_flg)
            {
                // With a single argument every party member is restored; otherwise msg_num[1]
                // onward name the characters, and msg_num[0] is not used as a character.
                if (1 == app.msg_num_cnt)
                {
                    /* 無展開引数 全員回復 */
                    for (i = 0; i < 6; i++)
                    {
                        j = app.scr_hensu[269 + i];
                        if (j >= 0)
                        {
                            // The value is written through sint_set2 as a pair of variables (394 +
                            // index and 1115 + index) and set from chr_para_get with parameter 8.
                            sint_set2(app, app.scr_hensu, 394 + j, 1115 + j, chr_para_get(app, j, 8));
                            // Rebuilt as the sum of three per-character variables at offsets 418,
                            // 554 and 730.
                            app.scr_hensu[410 + j] = (short)(app.scr_hensu[418 + j] + app.scr_hensu[554 + j] + app.scr_hensu[730 + j]);
                            // The mask keeps only the top bit of the 16-bit value and clears all
                            // the others.
                            app.scr_hensu[864 + j] &= unchecked((short)0x8000);
                        }
                    }
                }
                else
                {
                    /* 指定キャラ回復 */
                    for (i = 1; i < app.msg_num_cnt; i++)
                    {
                        // Each named character is matched against the six party slots, so a
                        // character that is not in the party is skipped.
                        for (j = 0; j < 6; j++)
                        {
                            k = app.scr_hensu[269 + j];
                            if (k >= 0)
                            {
                                if (k == app.msg_num[i])
                                {
                                    sint_set2(app, app.scr_hensu, 394 + k, 1115 + k, chr_para_get(app, k, 8));
                                    app.scr_hensu[410 + k] = (short)(app.scr_hensu[418 + k] + app.scr_hensu[554 + k] + app.scr_hensu[730 + k]);
                                    app.scr_hensu[864 + k] &= unchecked((short)0x8000);
                                }
                            }
                        }
                    }
                }
                app.scr_yad_flg = 1;
            }
        }
        else if (app.msg_cmd_str == "cof")
        {
            // Finds the party slot holding the character in msg_num[0]; j reaches 6 when it is
            // absent and nothing changes.
            for (j = 0; j < 6; j++)
            {
                if (app.scr_hensu[269 + j] == app.msg_num[0])
                {
                    break;
                }
            }
            if (j < 6)
            {
                /* 存在した */
                for (i = j; i < 5; i++)
                {
                    // Shifts the later slots down one place to close the gap, and the last slot is
                    // then emptied with -1.
                    app.scr_hensu[269 + i] = app.scr_hensu[269 + i + 1];
                }
                app.scr_hensu[269 + i] = -1;
                /* 全員瀕死なら 先頭を復帰 */
                k = 0;
                // Counts how many of the first four members, stopping at an empty slot, have a
                // sint_get2 value of zero or less.
                for (i = 0; i < 4; i++)
                {
                    if (app.scr_hensu[269 + i] < 0)
                    {
                        break;
                    }
                    if (0 >= sint_get2(app, app.scr_hensu, 394 + app.scr_hensu[269 + i], 1115 + app.scr_hensu[269 + i]))
                    {
                        k++;
                    }
                }
                // When every checked member was counted, the leader's value is set to 1 so the
                // party never consists only of members at zero.
                if (i == k)
                {
                    sint_set2(app, app.scr_hensu, 394 + app.scr_hensu[269], 1115 + app.scr_hensu[269], 1);
                }
            }
        }
        else if (app.msg_cmd_str == "con")
        {
            // Setting j to 6 on a match makes the test below fail, so a character already in the
            // party is never added twice; otherwise j stops at the first empty slot.
            for (j = 0; j < 6; j++)
            {
                if (app.scr_hensu[269 + j] == app.msg_num[0])
                {
                    /* すでに存在 */
                    j = 6;
                    break;
                }
                if (app.scr_hensu[269 + j] < 0)
                {
                    break;
                }
            }
            if (j < 6)
            {
                // Three per-character variable blocks, each indexed by character number; a
                // non-negative entry is an item index.
                int[] item_conct_tbl = { 514, 522, 530 };
                /* 空スロット */
                app.scr_hensu[269 + j] = (short)app.msg_num[0];
                for (i = 0; i < 3; i++)
                {
                    // item_chk runs for an item in one of those entries only when
                    // get_have_item_num reports more than 99 of it.
                    if (app.scr_hensu[item_conct_tbl[i] + app.msg_num[0]] >= 0 && 99 < get_have_item_num(app, app.scr_hensu[item_conct_tbl[i] + app.msg_num[0]], 0))
                    {
                        item_chk(app, app.scr_hensu[item_conct_tbl[i] + app.msg_num[0]], 0);
                    }
                }
            }
        }
        else if (app.msg_cmd_str == "psav")
        {
            // psav=0 saves the party into flags 41 to 46 and each member's value from variable 538
            // + index into flags 47 to 52, which must fit in a signed byte; psav=1 restores both.
            if (0 == app.msg_num[0])
            {
                /* psav=0 */
                for (i = 0; i < 6; i++)
                {
                    app.scr_flg[41 + i] = (sbyte)app.scr_hensu[269 + i];
                    if (app.scr_hensu[269 + i] >= 0)
                    {
                        app.scr_flg[47 + i] = (sbyte)app.scr_hensu[538 + app.scr_hensu[269 + i]];
                    }
                }
                // Variable 1000 is saved into 1073 alongside the party and copied back by psav=1.
                app.scr_hensu[1073] = app.scr_hensu[1000];
            }
            else if (1 == app.msg_num[0])
            {
                /* psav=1 */
                for (i = 0; i < 6; i++)
                {
                    app.scr_hensu[269 + i] = app.scr_flg[41 + i];
                    if (app.scr_hensu[269 + i] >= 0)
                    {
                        app.scr_hensu[538 + app.scr_hensu[269 + i]] = app.scr_flg[47 + i];
                    }
                }
                app.scr_hensu[1000] = app.scr_hensu[1073];
            }
        }
        else if (app.msg_cmd_str == "cset")
        {
            // Indices 0 to 7 pick that character's pattern; any larger argument falls back to the
            // character in the first party slot.
            if (app.msg_num[0] < 8)
            {
                app.image_ptn[1] = get_ply_ptn(app, app.msg_num[0]);
            }
            else
            {
                app.image_ptn[1] = get_ply_ptn(app, app.scr_hensu[269]);
            }
        }
        else if (app.msg_cmd_str == "vlock")
        {
            // Only acts when flag 13 differs from the argument; locking pins both the view and its
            // target to the current scroll position.
            if (app.scr_flg[13] != (sbyte)app.msg_num[0])
            {
                if (0 == app.scr_flg[13])
                {
                    app.scr_flg[13] = 1;	/* 今の位置に確定 */
                    app.view_x = app.view_object_x = app.scr_x;
                    app.view_y = app.view_object_y = app.scr_y;
                }
                else
                {
                    app.scr_flg[13] = 0;	/* 直ちに通常の動き */
                }
            }
        }
        else if (app.msg_cmd_str == "vchar")
        {
            // The second argument picks which v2 view slot to use, defaulting to 0 when only one
            // argument is given.
            col = 0;
            if (app.msg_num_cnt >= 2)
            {
                col = app.msg_num[1];
            }
            // Variable 291 + col remembers the character already tracked, so repeating the same
            // request skips the scroll recalculation.
            if (app.scr_hensu[291 + col] != (short)app.msg_num[0])
            {
                int num;
                num = app.msg_num[0];
                // map_stop_set and scroll_base_pos_get must run first because the scroll values
                // copied next are the ones they produce.
                map_stop_set(app, app.gchr_x[num], app.gchr_y[num]);
                scroll_base_pos_get(app, app.gchr_x[num], app.gchr_y[num]);
                app.v2_scr_x[col] = app.scr_x;
                app.v2_scr_y[col] = app.scr_y;
                app.v2_mini_scr_x[col] = app.mini_scr_x;
                app.v2_mini_scr_y[col] = app.mini_scr_y;
                app.scr_hensu[291 + col] = (short)num;
                // Slot 0 is passed as a fixed argument regardless of col.
                v2_scr_stop_set(app, 0, app.scr_min_x, app.scr_min_y, app.scr_max_x, app.scr_max_y);
            }
        }
        else if (app.msg_cmd_str == "lset")
        {
            // msg_num[0] is the character, msg_num[1] the mode and msg_num[2] the amount; k ends
            // at -1 when nothing should change, so values at 738 + index only ever rise.
            if (app.msg_num[0] < 8)
            {
                k = app.msg_num[2];
                // Mode 0 starts from the highest value among the party members and the character
                // itself.
                if (0 == app.msg_num[1])
                {
                    /* 差分 */
                    /* パーティ内の最大値取得 */
                    top = app.scr_hensu[738 + app.msg_num[0]];
                    for (j = 0; j < 6; j++)
                    {
                        if (app.scr_hensu[269 + j] >= 0 && top < app.scr_hensu[738 + app.scr_hensu[269 + j]])
                        {
                            top = app.scr_hensu[738 + app.scr_hensu[269 + j]];
                        }
                    }
                    // Example: own value 10, party top 20, amount -3 gives 17, which is stored; a
                    // result not above 10 becomes -1 and the cap is 998.
                    if (top > app.scr_hensu[738 + app.msg_num[0]])
                    {
                        top += k;	/* 加算 */
                        if (top <= app.scr_hensu[738 + app.msg_num[0]])
                        {
                            top = -1;
                        }
                        else
                        {
                            if (top >= 998)
                            {
                                top = 998;
                            }
                        }
                        k = top;
                    }
                    else
                    {
                        // When the character already holds the party top, mode 0 changes nothing.
                        k = -1;
                    }
                }
                else if (1 == app.msg_num[1])
                {
                    /* 絶対 */
                    k = app.scr_hensu[738 + k];
                    // In mode 1, msg_num[2] names another character whose value is copied, and
                    // only when it is not lower than the current one.
                    if (k < app.scr_hensu[738 + app.msg_num[0]])
                    {
                        k = -1;
                    }
                }
                else
                {
                    /* レベル */
                    k--;
                    // In the last mode the argument is stored one lower, so an argument of 5
                    // stores 4, again only if not lower.
                    if (k < app.scr_hensu[738 + app.msg_num[0]])
                    {
                        k = -1;
                    }
                }
                if (k >= 0)
                {
                    // lvup_dat_set with 2 follows only when a new value was written.
                    app.scr_hensu[738 + app.msg_num[0]] = (short)k;
                    /* 最大HP再設定 */
                    lvup_dat_set(app, app.msg_num[0], 2);
                    for (j = 0; j < 6; j++)
                    {
                        if (app.scr_hensu[269 + j] == app.msg_num[0])
                        {
                            break;
                        }
                    }
                }
            }
        }
        else if (app.msg_cmd_str == "ydplt")
        {
            // Stored as a signed byte, so the argument is expected to fit in -128 to 127.
            app.yad_plate_flg = (sbyte)app.msg_num[0];
        }
        else if (app.msg_cmd_str == "mwin")
        {
            if (app.scr_msg_disp_up_flg != app.msg_num[0])
            {
                app.scr_msg_disp_up_flg = (sbyte)app.msg_num[0];
            }
        }
        else if (app.msg_cmd_str == "mbit")
        {
            // Sets bit msg_num[0] to 1 within the three-word bit area starting at variable 312.
            sint_bit_set(app, app.scr_hensu, 312, 3, 0 + app.msg_num[0], 1);
        }
        else if (app.msg_cmd_str == "clrsav")
        {
            /* Clear Save */
            if (app.mes_clear_save_flg == 0)
            {
                // Copies all 2000 flags and 3000 variables into the mem arrays; mes_clear_save_flg
                // makes this, and tksav below, happen at most once until it is cleared elsewhere.
                for (i = 0; i < 2000; i++)
                {
                    app.mem_flg[i] = app.scr_flg[i];
                }
                for (i = 0; i < 3000; i++)
                {
                    app.mem_hensu[i] = app.scr_hensu[i];
                }
                for (i = 0; i < 4; i++)
                {
                    // For the first four characters the copy is rebuilt from the sum of three
                    // variable pairs, in the same shape as the yad restore.
                    sint_set2(app, app.mem_hensu, 394 + i, 1115 + i, sint_get2(app, app.mem_hensu, 402 + i, 1123 + i) 
                                + sint_get2(app, app.mem_hensu, 546 + i, 1131 + i) + sint_get2(app, app.mem_hensu, 722 + i, 1139 + i));
                    app.mem_hensu[410 + i] = (short)(app.mem_hensu[418 + i] + app.mem_hensu[554 + i] + app.mem_hensu[730 + i]);
                    app.mem_hensu[864 + i] &= unchecked((short)0x8000);
                }
                // After the bulk copy, a fixed set of entries is overwritten with constants in the
                // saved copy only; the live scr arrays keep their values.
                app.mem_hensu[3] = 0;
                app.mem_hensu[0] = 0;
                app.mem_hensu[2] = 0;
                app.mem_flg[36] = 0;
                app.mem_hensu[10] = 200;
                app.mem_hensu[11] = 200;
                app.mem_hensu[7] = 1;
                // The products are kept as written; 157 * 60 is 9420 and 58 * 60 is 3480.
                app.mem_hensu[294] = 157 * 60;
                app.mem_hensu[295] = 58 * 60;
                app.mem_hensu[1110] = 1;
                app.mem_hensu[90] = 1;
                app.mes_clear_save_flg = 1;
            }
        }
        else if (app.msg_cmd_str == "tksav")
        {
            if (app.mes_clear_save_flg == 0)
            {
                for (i = 0; i < 2000; i++)
                {
                    app.mem_flg[i] = app.scr_flg[i];
                }
                for (i = 0; i < 3000; i++)
                {
                    app.mem_hensu[i] = app.scr_hensu[i];
                }
                // Same constants as clrsav except for variables 294 and 295, variable 1110 set to
                // 0, variable 90 left as copied, and no per-character rebuild.
                app.mem_hensu[3] = 0;
                app.mem_hensu[0] = 0;
                app.mem_hensu[2] = 0;
                app.mem_flg[36] = 0;
                app.mem_hensu[10] = 200;
                app.mem_hensu[11] = 200;
                app.mem_hensu[7] = 1;
                app.mem_hensu[294] = 27 * 60;
                app.mem_hensu[295] = 23 * 60;
                app.mem_hensu[1110] = 0;
                app.mes_clear_save_flg = 1;
            }
        }
        else if (app.msg_cmd_str == "sklset")
        {
            // Each character owns a 15-word bit area starting at 602 + index * 15; bit msg_num[1]
            // + 1 is set only when it is still clear.
            if (0 == sint_bit_get(app, app.scr_hensu, 602 + app.msg_num[0] * 15, 15, app.msg_num[1] + 1))
            {
                sint_bit_set(app, app.scr_hensu, 602 + app.msg_num[0] * 15, 15, app.msg_num[1] + 1, 1);
            }
        }
        else if (app.msg_cmd_str == "equ_set")
        {
            // Only character indices 0 to 7 are accepted.
            i = app.msg_num[0];
            if (i < 8)
            {
                k = app.msg_num[2];
                /* 装備枠を取得する */
                int item_msg_num;
                // msg_num[1] selects the equipment slot: 1 maps to 0, 2 maps to 1 and any other
                // value to 2.
                if (1 == app.msg_num[1])
                {
                    item_msg_num = 0;
                }
                else if (app.msg_num[1] == 2)
                {
                    item_msg_num = 1;
                }
                else
                {
                    item_msg_num = 2;
                }

                // An amount of 9999 is passed straight to item_soubi with -1 as the item;
                // otherwise the item index is item_base_tbl[msg_num[1]] plus msg_num[2].
                if (k != 9999)
                {
                    k = item_base_tbl[app.msg_num[1]] + app.msg_num[2];
                    item_soubi(app, item_msg_num, -1, i, k, 0);
                }
                else
                {
                    item_soubi(app, item_msg_num, k, i, -1, 0);
                }
            }
        }
        else if (app.msg_cmd_str == "msg_up")
        {
            app.scr_msg_up_flg = 1;
        }
        else if (app.msg_cmd_str == "half")
        {
            // Acts when flag 56 changes, or when it stays on but the value held at 262 differs
            // from msg_num[1]; turning it off leaves the stored value as it was.
            if (app.scr_flg[56] != app.msg_num[0] || (app.msg_num[0] >= 1 && 0 != sint_cmp(app, app.scr_hensu, 262, app.msg_num[1])))
            {
                app.scr_flg[56] = (sbyte)app.msg_num[0];
                if (0 != app.scr_flg[56])
                {
                    sint_set(app, app.scr_hensu, 262, app.msg_num[1]);
                }
            }
        }
        else if (app.msg_cmd_str == "win_put")
        {
            if (app.scr_msg_win_put_flg != app.msg_num[0])
            {
                app.scr_msg_win_put_flg = (sbyte)app.msg_num[0];
            }
        }
        else if (app.msg_cmd_str == "sh_msg")
        {
            // When shop text is switched on, not_flip_cnt is set to 2.
            if (app.scr_msg_shop_msg_flg != (sbyte)app.msg_num[0])
            {
                app.scr_msg_shop_msg_flg = (sbyte)app.msg_num[0];
                if (0 != app.scr_msg_shop_msg_flg)
                {
                    app.not_flip_cnt = 2;
                }
            }
            // While shop text is on, the put count is forced to its maximum, so each run of the
            // command brings the whole message up at once.
            if (0 != app.scr_msg_shop_msg_flg)
            {
                app.scr_msg_put_cnt = app.scr_msg_cnt_max;
            }
        }
        else if (app.msg_cmd_str == "enc_lok")
        {
            // Variables 1088, 1089 and 268 below take the argument directly, truncated to 16 bits.
            if (app.scr_hensu[1088] != app.msg_num[0])
            {
                app.scr_hensu[1088] = (short)app.msg_num[0];
            }
        }
        else if (app.msg_cmd_str == "tre_lok")
        {
            if (app.scr_hensu[1089] != app.msg_num[0])
            {
                app.scr_hensu[1089] = (short)app.msg_num[0];
            }
        }
        else if (app.msg_cmd_str == "escnum")
        {
            if (app.scr_hensu[268] != app.msg_num[0])
            {
                app.scr_hensu[268] = (short)app.msg_num[0];
            }
        }
        else if (app.msg_cmd_str == "b_off")
        {
            // Runs only while flag 37 is set: it clears it, raises flag 65 and flag 31 with 2,
            // stores the player position in variables 95 and 96, and sets chrMakChk.
            if (app.scr_flg[37] != 0)
            {
                app.scr_flg[37] = 0;
                app.scr_flg[65] = 1;
                app.scr_hensu[95] = app.gchr_x[app.plyIdx];
                app.scr_hensu[96] = app.gchr_y[app.plyIdx];
                app.scr_flg[31] = 2;
                app.image_ptn[1] = get_ply_ptn(app, app.scr_hensu[269]);
                app.chrMakChk = true;
            }
        }
        else if (app.msg_cmd_str == "fuki")
        {
            // Bit mes_fuki_cnt of mes_fuki_bit marks which fuki command within the text has
            // already run, so reprocessing the same text does not queue it again; C# masks an int
            // shift count to 5 bits, so the test and the &31 in the update pick the same bit.
            if ((app.mes_fuki_bit & (1 << app.mes_fuki_cnt)) == 0)
            {
                k = app.msg_num[0];
                // Character indices of 150 and above queue nothing but still consume a bit and
                // advance the counter.
                if (k < 150)
                {
                    /* 予約 */
                    app.gchr_fuk[k] = (sbyte)app.msg_num[1];
                    app.gchr_fuk_mode[k] = (sbyte)app.msg_num[2];
                    app.gchr_fuk_move_cnt[k] = 12;
                }
                app.mes_fuki_bit |= 1 << (app.mes_fuki_cnt & 31);
                app.mes_fuki_cnt++;
            }
        }
        else if (app.msg_cmd_str == "mckl")
        {
            // Acts only when movement is active and move_chr_chk finds the character.
            if (app.move_chr_cnt > 0 && move_chr_chk(app, app.msg_num[0]) != -1)
            {
                // A pending after-move event tied to this character is dropped before its movement
                // is killed.
                if (app.move_aft_eve == app.msg_num[0])
                {
                    app.move_aft_eve = -1;
                }
                move_chr_kill(app, app.msg_num[0]);
                // Target coordinates are snapped to the current position so the character does not
                // keep moving toward an old target.
                if (app.gchr_object_x[app.msg_num[0]] != app.gchr_x[app.msg_num[0]])
                {
                    app.gchr_object_x[app.msg_num[0]] = app.gchr_x[app.msg_num[0]];
                }
                if (app.gchr_object_y[app.msg_num[0]] != app.gchr_y[app.msg_num[0]])
                {
                    app.gchr_object_y[app.msg_num[0]] = app.gchr_y[app.msg_num[0]];
                }
                // A character left raised has its heights reset and its target height returned to
                // its make height.
                if (app.gchr_old_z[app.msg_num[0]] != 0)
                {
                    app.gchr_old_z[app.msg_num[0]] = 0;
                    app.gchr_z[app.msg_num[0]] = 0;
                    app.gchr_object_z[app.msg_num[0]] = app.gchr_make_z[app.msg_num[0]];
                }
            }
        }
        else if (app.msg_cmd_str == "mycs")
        {
            // Registration happens only when mov_yuka_ctrl_idx_get reports -1, so a character is
            // not added twice; mycc removes only a registered one.
            if (mov_yuka_ctrl_idx_get(app, app.msg_num[0]) == -1)
            {
                mov_yuka_ctrl_chr_set(app, app.msg_num[0]);
            }
        }
        else if (app.msg_cmd_str == "mycc")
        {
            if (mov_yuka_ctrl_idx_get(app, app.msg_num[0]) != -1)
            {
                mov_yuka_ctrl_chr_clr(app, app.msg_num[0]);
            }
        }
        else if (app.msg_cmd_str == "msg_f_pos")
        {
            /* msg_f_pos */
            if (app.msg_num[0] > 240)
            {
                // Any value above 240 cancels the position; values up to 240 are stored as the x
                // position.
                app.scr_msg_fuki_cancel_flg = 1;	/* キャンセル */
            }
            else
            {
                app.scr_msg_fuki_cancel_flg = 0;
                app.scr_msg_fuki_pos_x = (short)app.msg_num[0];
            }
        }
        else if (app.msg_cmd_str == "ptrst")
        {
            // Copies the pattern counter of character msg_num[1] onto character msg_num[0].
            app.gchr_ptn_cnt[app.msg_num[0]] = app.gchr_ptn_cnt[app.msg_num[1]];
        }

    }


    private void scr_snd_req(GameLib app, int track, int num)
    {
        // Track 0 is music, 1 goes to snd_req_sub with 1 and any other track with 3.
        if (0 == track)
        {
            /* 緊急停止 */
            if (99 == num)
            {
                // 99 stores shared_data.bgm_no in bk_bgm before stopping, and 98 asks for that
                // stored number again.
                app.bk_bgm = shared_data.bgm_no;
                bgm_stop(app);
            }
            /* 戻す */
            else if (98 == num)
            {
                bgm_req(app, app.bk_bgm);
            }
            else
            {
                bgm_req(app, num);
                // Any other number is a music request; in game phase 10 variable 259 is also set
                // to 99.
                if (10 == app.gamPha)
                {
                    app.scr_hensu[259] = 99;
                }
            }
        }
        else if (1 == track)
        {
            snd_req_sub(app, num, 1);/* BGS */
        }
        else
        {
            snd_req_sub(app, num, 3);/* SE */
        }
    }

    /// <summary>
    /// Post-calculation hook keyed by the index of the variable just changed; only 289 has a rule.
    /// </summary>
    private void hen_calc_chk(GameLib app, int idx)
    {
        switch (idx)
        {
            case 289:
                // When variable 257 is non-zero, 289 becomes srnd modulo that value and 257
                // returns to 0, so each limit is used for a single draw.
                if (0 != app.scr_hensu[257])
                {
                    app.scr_hensu[289] = (short)(srnd(app) % app.scr_hensu[257]);
                    app.scr_hensu[257] = 0;	/* 一度きり */
                }
                break;
        }
    }

    /// <summary>
    /// Parses text from idx of the form name=a,b,...; ending at any character in end. The name goes
    /// to msg_cmd_str and each number to msg_num, counted in msg_num_cnt. Example: "yad=3,5;" with
    /// end ",;" gives yad, {3, 5}, count 2, str_end_cod ';' and str_num_idx just past the ';'.
    /// </summary>
    private void msg_cmd_get(GameLib app, string str, int idx, string end)
    {
        string str_tmp;
        int i;
        int idx_keep;
        int num;
        int str_len, end_len;
        char tmp, tmp2;
        char data = '\0';

        // msg_num_cnt restarts at 0 and str_end_cod at '\0' on each call, so a caller can tell
        // that no terminator was met.
        idx_keep = idx;
        app.str_end_cod = '\0';
        app.msg_num_cnt = 0;

        int k, bit;

        end_len = end.Length; /* 終了行 */
        str_len = str.Length;
        string str2 = str;
        while (idx < str_len)
        {
            tmp = str2[idx];
            // data turns non-zero after the first '='; a second '=' ends parsing at once.
            if ('=' == tmp)
            {
                if (0 == data)
                {
                    app.msg_cmd_str = str.Substring(idx_keep, idx - idx_keep);
                    /* データの読み込みを開始する */
                    idx_keep = idx + 1;
                    data = '\u0001';
                }
                else
                {
                    return;
                }
            }

            // A comma must be among the end characters for more than one argument to be read; any
            // other terminator finishes the command.
            for (i = 0; i < end_len; i++)
            {
                if (tmp == end[i])
                {
                    /* 16進数 */
                    str_tmp = str.Substring(idx_keep, 2);
                    // Hex digits are summed from idx_keep itself, so the leading 0 and x each add
                    // a zero digit and leave the value intact: "0x1F" gives 31, and characters
                    // that are not hex digits also count as 0.
                    if (str_tmp == "0x")
                    {
                        num = 0;
                        for (k = idx_keep; k < idx; k++)
                        {
                            tmp2 = str2[k];
                            bit = 0;
                            if (tmp2 >= '0' && tmp2 <= '9')
                            {
                                bit = tmp2 - '0';
                            }
                            else if (tmp2 >= 'A' && tmp2 <= 'F')
                            {
                                bit = tmp2 - 'A' + 10;
                            }
                            else if (tmp2 >= 'a' && tmp2 <= 'f')
                            {
                                bit = tmp2 - 'a' + 10;
                            }
                            num *= 16;
                            num += bit;
                        }
                    }
                    else
                    {
                        // Decimal text goes through int.Parse, which accepts a leading minus; text
                        // it cannot parse becomes 0.
                        try
                        {
                            num = int.Parse(str.Substring(idx_keep, idx - idx_keep));
                        }
                        catch (System.Exception)
                        {
                            num = 0;
                        }
                    }
                    // str_num_idx and str_end_cod are updated after every number, so they describe
                    // the last terminator read.
                    app.str_num_idx = idx + 1;
                    app.str_end_cod = tmp;
                    app.msg_num[app.msg_num_cnt] = num;
                    app.msg_num_cnt++;
                    // After a comma the next number starts just past it; any other terminator ends
                    // the command.
                    if (',' == tmp)
                    {
                        idx_keep = idx + 1;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            idx++;
        }
    }

    /// <summary>
    /// Reads one number from idx up to a terminator in end and returns it; on return str_num_idx
    /// points past the terminator and str_end_cod holds it. str_num_car starts as the base, 10 or
    /// 16 after an apostrophe prefix. With a fraction, str_num_dec holds the fractional digits as
    /// an integer and str_num_car the base raised to their count, so "3.25;" returns 3 with dec 25
    /// and car 100.
    /// </summary>
    private int str_num_get(GameLib app, string str, int idx, string end)
    {
        string str_tmp;
        int i, num, idx_keep, k, str_len, end_len;
        int dec, bit;
        char tmp, c;

        // Only a plus sign is skipped here; a minus stays in the text for int.Parse.
        if (idx < str.Length && '+' == str[idx]) { idx++; }	/* 符号はプラスのみ */
        idx_keep = idx;
        app.str_end_cod = '\0';
        dec = 0;
        app.str_num_dec = 0;
        app.str_num_car = 10;
        // idx_keep was set before the apostrophe is skipped, so the apostrophe falls into the hex
        // digit sum as a zero digit and does not change the value.
        if (idx < str.Length && '\'' == str[idx])
        {
            app.str_num_car = 16;
            idx++;
        }
        end_len = end.Length; /* 終了行 */
        str_len = str.Length;
        string str2 = str;
        while (idx < str_len)
        {
            tmp = str2[idx];
            for (i = 0; i < end_len; i++)
            {
                // A '.' ends the integer part as well as any terminator does.
                if (tmp == end[i] || '.' == tmp)
                {
                    str_tmp = str.Substring(idx_keep, 2);
                    /* 16進数 */
                    if (str_tmp == "0x" || 0x10 == app.str_num_car)
                    {
                        // Once hex is chosen it stays in effect, so a fraction after a hex integer
                        // is also read as hex.
                        app.str_num_car = 0x10;
                        num = 0;
                        for (k = idx_keep; k < idx; k++)
                        {
                            c = str2[k];
                            bit = 0;
                            if (c >= '0' && c <= '9')
                            {
                                bit = c - '0';
                            }
                            else if (c >= 'A' && c <= 'F')
                            {
                                bit = c - 'A' + 10;
                            }
                            else if (c >= 'a' && c <= 'f')
                            {
                                bit = c - 'a' + 10;
                            }
                            num *= 16;
                            num += bit;
                        }
                    }
                    else
                    {
                        try
                        {
                            num = int.Parse(str.Substring(idx_keep, idx - idx_keep));
                        }
                        catch (System.Exception)
                        {
                            num = 0;
                        }
                    }
                    // At the point the integer part is kept in dec and the flag is set to 1; the
                    // inner loop breaks and scanning continues with the fraction digits.
                    if ('.' == tmp)
                    {
                        /* 小数 */
                        dec = num;
                        idx_keep = idx + 1;
                        app.str_num_dec = 1;
                        break;
                    }
                    else
                    {
                        if (1 == app.str_num_dec)
                        {
                            // The fraction's value replaces the flag, and num returns to the
                            // integer part saved earlier.
                            app.str_num_dec = num;
                            num = dec;
                            dec = app.str_num_car;
                            // Starts at the base and multiplies once for each further fraction
                            // digit: two digits in base 10 give 100.
                            for (k = idx_keep + 1; k < idx; k++)
                            {
                                dec *= app.str_num_car;
                            }
                            app.str_num_car = dec;
                        }
                    }
                    app.str_num_idx = idx + 1;
                    app.str_end_cod = tmp;
                    return num;
                }
            }
            idx++;
        }
        // Reaching the end of the text without a terminator returns 0 with str_end_cod still '\0'.
        return 0;
    }

    private void code_string_draw(GameLib app, string str, int x, int y, int col, int cen, int bold)
    {
        // A wait state of 4 suppresses both drawing and logging.
        if (4 == app.scr_msg_wait) { return; }
        // Logging is skipped for shop text, for wait state 2 and when the log line index is past
        // the end of now_scr_msg.
        if (0 == app.scr_msg_shop_msg_flg && 2 != app.scr_msg_wait && app.scr_keep_msg_idx2 < app.now_scr_msg.Length)
        {
            /* 台詞ログ作成 */
            if (app.scr_keep_msg_line[app.scr_keep_msg_idx2] >= app.now_scr_msg[app.scr_keep_msg_idx2].Length)
            {
                // Text is appended only when the running length for this line has reached the
                // logged length, so text already covered by the log is not added twice; the
                // counter advances on every call either way.
                app.now_scr_msg[app.scr_keep_msg_idx2] += str;
            }
            app.scr_keep_msg_line[app.scr_keep_msg_idx2] += str.Length;
        }
        // While a voice request is active, default colour 0 is drawn as colour 3.
        if (0 != app.scr_voice_req_flg && 0 == col)
        {
            col = 3;
        }
        __setColor(app, col_tbl[col]);

        // Unless style 5 or 6 is forced, colour 3 switches to style 3 and colour 2 to style 4,
        // overriding the bold argument.
        if (5 != bold && 6 != bold)
        {
            /* 強調取得 */
            if (3 == col)
            {
                bold = 3;
            }
            else if (2 == col)
            {
                bold = 4;
            }
        }
        // Style 0 draws plain text, centred when cen is non-zero.
        if (0 == bold)
        {
            /* デフォルトの文字描画 */
            if (0 != cen) { drawStringCenter(str, x, y); }
            else { _drawString(str, x, y); }
        }
        else if (2 == bold || 3 == bold || 4 == bold || 5 == bold || 6 == bold)
        {
            // Styles 2 and 5 replace the table colour with a fixed one; 3, 4 and 6 keep it.
            if (2 == bold)
            {
                __setColor(app, 0xFFF1A6);
            }
            else if (5 == bold)
            {
                __setColor(app, 0xFFFF00);
            }
            // Styles 3 to 6 take outline colour 0, and only style 2 takes its own fixed outline
            // colour.
            if (3 == bold)
            {
                setHutiColor(app, 0);	/* 標準ブラック */
            }
            else if (4 == bold || 5 == bold || 6 == bold)
            {
                setHutiColor(app, 0);
            }
            else
            {
                setHutiColor(app, 0xFF6704);
            }
            // Styles 2 to 6 draw through drawString_sub with mode 5 when centred and 4 otherwise.
            if (0 != cen)
            {
                drawString_sub(app, str, x, y, 5);
            }
            else
            {
                drawString_sub(app, str, x, y, 4);
            }
        }
        else
        {
            // Any other style, such as 1, uses modes 3 and 2 instead.
            if (0 != cen)
            {
                drawString_sub(app, str, x, y, 3);
            }
            else
            {
                drawString_sub(app, str, x, y, 2);
            }
        }
    }

    /// <summary>
    /// Syncs character slots with the byte-code offsets in makFlgIdx, where 0 means no character:
    /// an active slot whose offset is now 0 is removed and an inactive slot with an offset is
    /// created. Slots whose state already matches are left alone. After the loop con_mst_flg is
    /// cleared and, when any slots exist, warps and then the sub builders are refreshed.
    /// </summary>
    private void char_make_ctrl(GameLib app)
    {
        app.eveChrCnt = app.makFlgCnt;
        {
            int i;
            int j = 0;
            // j is both the position in makFlgIdx and the character number, so entry j always
            // controls character j.
            for (; j < app.eveChrCnt; j++)
            {
                i = app.makFlgIdx[j];
                short evNo = (short)j;
                // Bit 0 of gchr_flg marks a slot as active.
                if ((app.gchr_flg[evNo] & 1) != 0)
                {
                    if (i == 0)
                    {
                        app.gchr_flg[evNo] = 0;

                        /* アトリビュート情報をクリアする */
                        set_hit_atr(app, app.gchr_old_x[evNo], app.gchr_old_y[evNo], app.gchr_atr_size_x[evNo], app.gchr_atr_size_y[evNo], false);
                        // Before this line the hit attributes are cleared at the old position and
                        // size, so the removed character no longer blocks the map.
                        app.map_rewrite_flg = 1;
                        // Characters of type 12 have their mini-map point set with mode 1, and
                        // move type 5 releases its resources through kotei_flo_free.
                        if (app.gchr_char_type[evNo] == 12)
                        {
                            mini_map_point_set(app, app.gchr_x[evNo], app.gchr_y[evNo], app.gchr_atr_size_x[evNo], app.gchr_atr_size_y[evNo], 1);
                        }
                        if (5 == app.gchr_move_type[evNo])
                        {
                            kotei_flo_free(app, evNo);
                        }
                    }
                }
                else
                {
                    if (i != 0)
                    {
                        // Bytes i+1 to i+15 describe the character; byte i+3 packs two 4-bit
                        // values, high nibble first, and bytes i+14 and i+13 are passed in that
                        // order.
                        sbyte data = (sbyte)get_byte_code(app, i + 3);
                        /* キャラクターを新規生成する */
                        gchr_Chara(app, j, (short)get_byte_code(app, i + 4),  /* x ブロック */
                                 (short)get_byte_code(app, i + 5),  /* y ブロック */
                                 (sbyte)get_byte_code(app, i + 1),  /* image */
                                 (sbyte)get_byte_code(app, i + 2),  /* 向き */
                                 (sbyte)((data >> 4) & 0x0f),
                                 (sbyte)(data & 0x0f),
                                 (short)get_byte_code(app, i + 6),  /* atrX */
                                 (short)get_byte_code(app, i + 7),  /* atrY */
                                 (short)get_byte_code(app, i + 8),  /* 座標X */
                                 (short)get_byte_code(app, i + 9),  /* 座標Y */
                                 (short)get_byte_code(app, i + 10),  /* パラメータ */
                                 (sbyte)get_byte_code(app, i + 11),  /* フラグ番号 */
                                 (sbyte)get_byte_code(app, i + 12),
                                 (sbyte)get_byte_code(app, i + 14),
                                 (short)get_byte_code(app, i + 13),
                                 (sbyte)get_byte_code(app, i + 15)
                                 );
                    }
                }
            }
        }
        app.con_mst_flg = 0;
        // The warp and sub builders run only when at least one character slot exists.
        if (app.eveChrCnt > 0)
        {
            worp_make_ctrl(app);
            sub_mst_make_ctrl(app);
            sub_obj_make_ctrl(app);
        }
    }

    /// <summary>
    /// Builds warp entries in two parts: script warps whose byte-code offsets are in makWorpIdx,
    /// then the map's own warps placed right after them. Script warps are removed or created the
    /// same way as in char_make_ctrl. Map warps are written only while map_worp_make_flg is 0, yet
    /// the count always includes them.
    /// </summary>
    private void worp_make_ctrl(GameLib app)
    {
        // The count restarts at the script warp count on every call, so adding map_worp_cnt at the
        // end never builds up across calls.
        app.worp_chr_cnt = app.makWorpCnt;
        int i = 0;
        int k, l, hei, sub;
        for (; i < app.worp_chr_cnt; i++)
        {
            k = (int)app.makWorpIdx[i];
            // A set worp_flg with an offset of 0 means the warp was released: it is cleared, its
            // mini-map point set with mode 1, and a map redraw requested only when it had an
            // image.
            if (0 != app.worp_flg[i])
            {
                /* キャラクターが解放された？ */
                if (k == 0)
                {
                    app.worp_flg[i] = 0;
                    /* 点を操作する 非表示に */
                    mini_map_point_set(app, app.worp_x[i], app.worp_y[i], app.worp_atr_size_x[i], app.worp_atr_size_y[i], 1);

                    if (0 != app.worp_image_num[i])
                    {
                        app.map_rewrite_flg = 1;
                    }
                }
            }
            else
            {	/* キャラクター生成 */
                if (k != 0)
                {
                    int tx = get_byte_code(app, k + 4);
                    int ty = get_byte_code(app, k + 5);
                    app.worp_flg[i] = 1;
                    // Byte-code positions are in blocks of 60 units; for example block 3 becomes
                    // 180.
                    app.worp_x[i] = (short)(tx * 60);
                    app.worp_y[i] = (short)(ty * 60);
                    app.worp_image_num[i] = (sbyte)get_byte_code(app, k + 1);
                    app.worp_muki[i] = (sbyte)get_byte_code(app, k + 2);
                    // The height comes from the low 4 bits of the map height at the warp's block.
                    app.worp_height[i] = (sbyte)(app.map_dat_height[tx][ty] & 15);
                    app.worp_atr_size_x[i] = (short)(get_byte_code(app, k + 6) * 60);
                    app.worp_atr_size_y[i] = (short)(get_byte_code(app, k + 7) * 60);
                    /* 行き先はブロックの半分を余分に取る */
                    sub = (get_byte_code(app, k + 12) - 1) * 60 / 2;
                    hei = (get_byte_code(app, k + 13) - 1) * 60 / 2;
                    // The destination is moved by half of the extra size: a size of 3 gives (3 -
                    // 1) * 60 / 2 = 60, and sizes of 1 or less give no offset.
                    if (sub < 0) { sub = 0; } if (hei < 0) { hei = 0; }
                    app.worp_para[i][0] = get_byte_code(app, k + 8) * 60 + sub;    /* 目的地x */
                    app.worp_para[i][1] = get_byte_code(app, k + 9) * 60 + hei;    /* 目的地y */
                    app.worp_para[i][2] = (sbyte)get_byte_code(app, k + 10);		/* 移動方向 */
                    app.worp_para[i][3] = (sbyte)get_byte_code(app, k + 11);
                    // A byte of -49 marks a warp with three parameters; otherwise it has four and
                    // the fourth byte is the fourth parameter.
                    if (app.worp_para[i][3] == -49)
                    {
                        app.worp_para_cnt[i] = 3;
                    }
                    else
                    {
                        app.worp_para_cnt[i] = 4;
                    }
                    app.worp_map_name[i] = (sbyte)get_byte_code(app, k + 14);		/* 行き先名称 */
                    app.worp_bit_num[i] = (sbyte)get_byte_code(app, k + 15);		/* 有効ビット */

                    // Only warps with a non-zero valid bit get a mini-map point here.
                    if (0 != app.worp_bit_num[i])
                    {
                        mini_map_point_set(app, app.worp_x[i], app.worp_y[i], app.worp_atr_size_x[i], app.worp_atr_size_y[i], 2);
                    }
                }
            }
        }
        // Map warps are written once per map, starting at index worp_chr_cnt, and the flag
        // prevents rewriting them on later calls.
        if (0 == app.map_worp_make_flg)
        {
            l = app.worp_chr_cnt;
            for (i = 0; i < app.map_worp_cnt; i++)
            {
                app.worp_flg[l] = 8;											/* 特殊わーぷフラグ */
                // The & 255 reads each stored coordinate as an unsigned byte before scaling it by
                // map_cel_size.
                app.worp_x[l] = (short)((app.map_worp[i][0] & 255) * app.map_cel_size);		/* 対象位置x */
                app.worp_y[l] = (short)((app.map_worp[i][1] & 255) * app.map_cel_size);		/* 対象位置y */
                app.worp_image_num[l] = 0;										/* わーぷ画像未設定 */
                app.worp_muki[l] = app.map_worp[i][2];							/* わーぷ方向 */
                app.worp_height[l] = app.map_worp[i][5];
                app.worp_atr_size_x[l] = (short)(app.map_worp[i][3] * 60);	/* わーぷアトリビュートサイズ */
                app.worp_atr_size_y[l] = (short)(app.map_worp[i][4] * 60);

                /* 行き先はブロックの半分を余分に取る */
                sub = (app.map_worp[i][9] - 1) * 60 / 2;
                hei = (app.map_worp[i][10] - 1) * 60 / 2;
                if (sub < 0) { sub = 0; } if (hei < 0) { hei = 0; }
                // The destination uses map_cel_size plus the same half-size offset as script
                // warps, and the warp's own direction is reused as the arrival direction.
                app.worp_para[l][0] = (app.map_worp[i][6] & 255) * app.map_cel_size + sub;		/* 行き先x */
                app.worp_para[l][1] = (app.map_worp[i][7] & 255) * app.map_cel_size + hei;		/* 行き先y */
                app.worp_para[l][2] = app.map_worp[i][2];										/* 行き先方向 */
                app.worp_para_cnt[l] = 3;
                app.worp_map_name[l] = 0;
                app.worp_bit_num[l] = 0;													/* 有効ビット無し */

                mini_map_point_set(app, app.worp_x[l], app.worp_y[l], app.worp_atr_size_x[l], app.worp_atr_size_y[l], 2);
                l++;
            }
            app.map_worp_make_flg = 1;
        }
        // The total includes the map warps even on calls where they were not rewritten.
        app.worp_chr_cnt += app.map_worp_cnt;
    }
}
