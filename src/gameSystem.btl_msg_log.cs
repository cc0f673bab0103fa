/*
 * Battle-side helpers that work on the shared GameLib state: stat modifier changes with their
 * popups, action-queue re-sorting, random ailments, a two-line message log, automatic target
 * picking, target highlighting and arrows, and enemy HP bars. The message log works in three
 * steps: the set calls load text and a timer, btl_msg_log_ctrl counts each timer down by one per
 * call and empties its line at zero, and btl_msg_log_draw shows any line whose timer is nonzero.
 * Targeting follows a set order: the previous highlights and targets are reset, skl_target_set or
 * btl_target_set fills btl_tag_set_tbl, and tag_area_draw_sub then draws an arrow and tint for
 * each filled entry. Most methods report back through app fields such as attack_hit_flg, selUse
 * and area_check rather than return values.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Lookup list searched by mon_zoku_idx_get; a value's position in it picks the icon pattern in
    /// stat_emy_hp_draw. It must be assigned before that lookup runs, because the search reads its
    /// Length.
    /// </summary>
    private int[] mon_zoku_list;

    /// <summary>
    /// Modes 0 to 3 raise the agl, str, def or mnd modifier of fighter idx, capped at max. Modes 4
    /// to 7 lower the same four, with max as the floor, and only when both chr_soubi_chk calls for
    /// 212 and 252 return 0. attack_hit_flg ends true only if a modifier changed. The final block
    /// then requests either a miss popup (when miss_flg is nonzero) or the d_flg popup.
    /// </summary>
    private void para_chg_dat_set(GameLib app, int idx, int chg_num, int wait, int mode, int s_tim, int e_tim, int d_flg, int max, int miss_flg)
    {
        int chg_chk = 1;

        // Cleared first so the result block at the end sees true only when one of the mode
        // branches actually changed a modifier.
        app.attack_hit_flg = false;
        // A fighter whose btl_chr_def entry is -1 takes no change at all; it only gets the miss
        // popup when miss_flg asks for one.
        if (app.btl_chr_def[idx] == -1)
        {
            if (miss_flg != 0)
            {
                dam_draw_req(app, idx, 0, 0, 10, wait);
            }
            return;
        }
        if (chg_chk == 0)
        {
            if (miss_flg != 0)
            {
                dam_draw_req(app, idx, 0, 0, 10, wait);
            }
            return;
        }
        switch (mode)
        {
        case 0:
            // Trims the raise so the sum lands exactly on max. Example: modifier 3, chg_num 4, max
            // 5 gives a sum of 7, so chg_num becomes 4 - 2 = 2 and the result is 5. If the
            // modifier already sits at 5, chg_num trims to 0, the branch breaks and nothing is
            // flagged.
            if (app.btl_chr_add_agl[idx] + chg_num > max)
            {
                chg_num -= (app.btl_chr_add_agl[idx] + chg_num) - max;
            }
            if (chg_num <= 0)
            {
                break;
            }
            app.btl_chr_add_agl[idx] += (short)chg_num;
            // A sum of exactly 8 is stored as 0, so it then takes the zero branch below and both
            // flag calls pass 1.
            if (app.btl_chr_add_agl[idx] == 8)
            {
                app.btl_chr_add_agl[idx] = 0;
            }
            app.attack_hit_flg = true;
            // The sign of the new modifier picks the flag pair. Positive: the low bit (1 here)
            // gets 0 and the high bit (0x10) gets 1. Negative: the reverse. Zero: both get 1. Str,
            // def and mnd repeat this with 2/0x20, 4/0x40 and 8/0x80.
            if (app.btl_chr_add_agl[idx] > 0)
            {
                btl_stat_flg_set(app, idx, 1, 0);
                btl_stat_flg_set(app, idx, 0x10, 1);
            }
            else if (app.btl_chr_add_agl[idx] < 0)
            {
                btl_stat_flg_set(app, idx, 1, 1);
                btl_stat_flg_set(app, idx, 0x10, 0);
            }
            else
            {
                btl_stat_flg_set(app, idx, 1, 1);
                btl_stat_flg_set(app, idx, 0x10, 1);
            }
            // Each stat uses its own counter slot: 10 for agl, 8 for str, 9 for def and 11 for
            // mnd. s_tim and e_tim are passed through unchanged.
            stat_counter_set(app, idx, 10, s_tim, e_tim);
            break;
        case 1:
            if (app.btl_chr_add_str[idx] + chg_num > max)
            {
                chg_num -= (app.btl_chr_add_str[idx] + chg_num) - max;
            }
            if (chg_num <= 0)
            {
                break;
            }
            app.btl_chr_add_str[idx] += (short)chg_num;
            if ((app.btl_chr_add_str[idx]) == 8)
            {
                app.btl_chr_add_str[idx] = 0;
            }
            app.attack_hit_flg = true;
            if (app.btl_chr_add_str[idx] > 0)
            {
                btl_stat_flg_set(app, idx, 2, 0);
                btl_stat_flg_set(app, idx, 0x20, 1);
            }
            else if (app.btl_chr_add_str[idx] < 0)
            {
                btl_stat_flg_set(app, idx, 2, 1);
                btl_stat_flg_set(app, idx, 0x20, 0);
            }
            else
            {
                btl_stat_flg_set(app, idx, 2, 1);
                btl_stat_flg_set(app, idx, 0x20, 1);
            }
            stat_counter_set(app, idx, 8, s_tim, e_tim);
            break;
        case 2:
            if (app.btl_chr_add_def[idx] + chg_num > max)
            {
                chg_num -= (app.btl_chr_add_def[idx] + chg_num) - max;
            }
            if (chg_num <= 0)
            {
                break;
            }
            app.btl_chr_add_def[idx] += (short)chg_num;
            if ((app.btl_chr_add_def[idx]) == 8)
            {
                app.btl_chr_add_def[idx] = 0;
            }
            app.attack_hit_flg = true;
            if (app.btl_chr_add_def[idx] > 0)
            {
                btl_stat_flg_set(app, idx, 4, 0);
                btl_stat_flg_set(app, idx, 0x40, 1);
            }
            else if (app.btl_chr_add_def[idx] < 0)
            {
                btl_stat_flg_set(app, idx, 4, 1);
                btl_stat_flg_set(app, idx, 0x40, 0);
            }
            else
            {
                btl_stat_flg_set(app, idx, 4, 1);
                btl_stat_flg_set(app, idx, 0x40, 1);
            }
            stat_counter_set(app, idx, 9, s_tim, e_tim);
            break;
        case 3:
            if (app.btl_chr_add_mnd[idx] + chg_num > max)
            {
                chg_num -= (app.btl_chr_add_mnd[idx] + chg_num) - max;
            }
            if (chg_num > 0)
            {
                app.btl_chr_add_mnd[idx] += (short)chg_num;
                if ((app.btl_chr_add_mnd[idx]) == 8)
                {
                    app.btl_chr_add_mnd[idx] = 0;
                }
                app.attack_hit_flg = true;
                if (app.btl_chr_add_mnd[idx] > 0)
                {
                    btl_stat_flg_set(app, idx, 8, 0);
                    btl_stat_flg_set(app, idx, 0x80, 1);
                }
                else if (app.btl_chr_add_mnd[idx] < 0)
                {
                    btl_stat_flg_set(app, idx, 8, 1);
                    btl_stat_flg_set(app, idx, 0x80, 0);
                }
                else
                {
                    btl_stat_flg_set(app, idx, 8, 1);
                    btl_stat_flg_set(app, idx, 0x80, 1);
                }
                stat_counter_set(app, idx, 11, s_tim, e_tim);
            }
            // Runs whether or not the raise happened, so after mode 3 the mdef modifier always
            // equals the mnd modifier.
            app.btl_chr_add_mdef[idx] = app.btl_chr_add_mnd[idx];
            break;
        case 4:
            // When either equipment check returns nonzero, the whole reduction is skipped,
            // attack_hit_flg stays false and the miss path runs.
            if ((chr_soubi_chk(app, idx, 212) == 0) && (chr_soubi_chk(app, idx, 252) == 0))
            {
                // Mirror of the raise clamp, with max as a floor. Example: modifier -3, chg_num
                // -2, max -4 gives a sum of -5, below -4, so chg_num becomes -2 - (-1) = -1 and
                // the result is -4. A clamp that leaves chg_num at zero or above means no lowering
                // happens.
                if (app.btl_chr_add_agl[idx] + chg_num < max)
                {
                    chg_num -= (app.btl_chr_add_agl[idx] + chg_num) - max;
                }
                if (chg_num >= 0)
                {
                    break;
                }
                app.btl_chr_add_agl[idx] += (short)chg_num;
                if ((app.btl_chr_add_agl[idx]) == 8)
                {
                    app.btl_chr_add_agl[idx] = 0;
                }
                app.attack_hit_flg = true;
                if (app.btl_chr_add_agl[idx] > 0)
                {
                    btl_stat_flg_set(app, idx, 1, 0);
                    btl_stat_flg_set(app, idx, 0x10, 1);
                }
                else if (app.btl_chr_add_agl[idx] < 0)
                {
                    btl_stat_flg_set(app, idx, 1, 1);
                    btl_stat_flg_set(app, idx, 0x10, 0);
                }
                else
                {
                    btl_stat_flg_set(app, idx, 1, 1);
                    btl_stat_flg_set(app, idx, 0x10, 1);
                }
                stat_counter_set(app, idx, 10, s_tim, e_tim);
            }
            break;
        case 5:
            if ((chr_soubi_chk(app, idx, 212) == 0) && (chr_soubi_chk(app, idx, 252) == 0))
            {
                if (app.btl_chr_add_str[idx] + chg_num < max)
                {
                    chg_num -= (app.btl_chr_add_str[idx] + chg_num) - max;
                }
                if (chg_num >= 0)
                {
                    break;
                }
                app.btl_chr_add_str[idx] += (short)chg_num;
                if ((app.btl_chr_add_str[idx]) == 8)
                {
                    app.btl_chr_add_str[idx] = 0;
                }
                app.attack_hit_flg = true;
                if (app.btl_chr_add_str[idx] > 0)
                {
                    btl_stat_flg_set(app, idx, 2, 0);
                    btl_stat_flg_set(app, idx, 0x20, 1);
                }
                else if (app.btl_chr_add_str[idx] < 0)
                {
                    btl_stat_flg_set(app, idx, 2, 1);
                    btl_stat_flg_set(app, idx, 0x20, 0);
                }
                else
                {
                    btl_stat_flg_set(app, idx, 2, 1);
                    btl_stat_flg_set(app, idx, 0x20, 1);
                }
                stat_counter_set(app, idx, 8, s_tim, e_tim);
            }
            break;
        case 6:
            if ((chr_soubi_chk(app, idx, 212) == 0) && (chr_soubi_chk(app, idx, 252) == 0))
            {
                if (app.btl_chr_add_def[idx] + chg_num < max)
                {
                    chg_num -= (app.btl_chr_add_def[idx] + chg_num) - max;
                }
                if (chg_num >= 0)
                {
                    break;
                }
                app.btl_chr_add_def[idx] += (short)chg_num;
                if ((app.btl_chr_add_def[idx]) == 8)
                {
                    app.btl_chr_add_def[idx] = 0;
                }
                app.attack_hit_flg = true;
                if (app.btl_chr_add_def[idx] > 0)
                {
                    btl_stat_flg_set(app, idx, 4, 0);
                    btl_stat_flg_set(app, idx, 0x40, 1);
                }
                else if (app.btl_chr_add_def[idx] < 0)
                {
                    btl_stat_flg_set(app, idx, 4, 1);
                    btl_stat_flg_set(app, idx, 0x40, 0);
                }
                else
                {
                    btl_stat_flg_set(app, idx, 4, 1);
                    btl_stat_flg_set(app, idx, 0x40, 1);
                }
                stat_counter_set(app, idx, 9, s_tim, e_tim);
            }
            break;
        case 7:
            if ((chr_soubi_chk(app, idx, 212) == 0) && (chr_soubi_chk(app, idx, 252) == 0))
            {
                if (app.btl_chr_add_mnd[idx] + chg_num < max)
                {
                    chg_num -= (app.btl_chr_add_mnd[idx] + chg_num) - max;
                }
                if (chg_num < 0)
                {
                    app.btl_chr_add_mnd[idx] += (short)chg_num;
                    if ((app.btl_chr_add_mnd[idx]) == 8)
                    {
                        app.btl_chr_add_mnd[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    if (app.btl_chr_add_mnd[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 8, 0);
                        btl_stat_flg_set(app, idx, 0x80, 1);
                    }
                    else if (app.btl_chr_add_mnd[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 8, 1);
                        btl_stat_flg_set(app, idx, 0x80, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 8, 1);
                        btl_stat_flg_set(app, idx, 0x80, 1);
                    }
                    stat_counter_set(app, idx, 11, s_tim, e_tim);
                }
                // Unlike mode 3, the mdef copy here happens only when the equipment checks pass.
                app.btl_chr_add_mdef[idx] = app.btl_chr_add_mnd[idx];
            }
            break;
        }
        // A failed change shows the miss popup only on request. A success always shows the d_flg
        // popup.
        if (!app.attack_hit_flg)
        {
            if (miss_flg != 0)
            {
                dam_draw_req(app, idx, 0, 0, 10, wait);
            }
        }
        else
        {
            dam_draw_req(app, idx, 0, d_flg, 10, wait);
            // Enemy slots follow the btl_ply_max player slots, so stat_icon_draw_time is indexed
            // from 0 at the first enemy.
            if (idx >= app.btl_ply_max)
            {
                app.stat_icon_draw_time[idx - app.btl_ply_max] = KEY_DIR_ANA_ALL;
            }
        }
    }


    /// <summary>
    /// Returns 1 when idx appears among the first tag_set_idx_max entries of btl_tag_set_tbl, and 0
    /// otherwise, including when the table is empty.
    /// </summary>
    private int target_set_chk(GameLib app, int idx)
    {
        int i;
        int ret = 0;
        for (i = 0; i < app.tag_set_idx_max; i++)
        {
            if (app.btl_tag_set_tbl[i] == idx)
            {
                ret = 1;
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns x unchanged and ignores idx. tag_area_draw routes the arrow position through it and
    /// pos_y_get.
    /// </summary>
    private int pos_x_get(GameLib app, int idx, int x)
    {
        return x;
    }

    private int pos_y_get(GameLib app, int idx, int y)
    {
        return y;
        
    }

    /// <summary>
    /// Takes fighter idx out of btl_act_que_tbl and reinserts it by its btl_act_que_time_cnt. A
    /// negative HP returns before the queue is touched, while an HP of exactly zero is still
    /// re-sorted.
    /// </summary>
    private void btl_que_chr_sort(GameLib app, int idx)
    {
        if (app.btl_chr_hp[idx] < 0)
        {
            return;
        }
        int que_pos;
        // Read before btl_que_chr_del so it records the slot the fighter held before removal.
        int old_pos = que_tbl_pos_get(app, idx);
        btl_que_chr_del(app, idx);
        // Starts at the last live slot. Example: 8 fighters with 2 dead start at slot 5. Slot 0 is
        // only ever read, as que_pos - 1.
        for (que_pos = app.btl_chr_max - app.btl_chr_death - 1; que_pos > 0; que_pos--)
        {
            // Scanning from the back, each entry whose count is lower than this fighter's shifts
            // one slot later. The fighter lands behind the first entry with an equal or higher
            // count, so the queue runs from highest count to lowest and ties leave the fighter
            // behind. Stopping at old_pos means a re-sort can only keep the fighter in its slot or
            // move it later, never ahead of where it stood.
            if ((app.btl_act_que_time_cnt[idx] <= app.btl_act_que_time_cnt[app.btl_act_que_tbl[que_pos - 1]]) || (que_pos == old_pos))
            {
                app.btl_act_que_tbl[que_pos] = (short)idx;
                break;
            }
            app.btl_act_que_tbl[que_pos] = app.btl_act_que_tbl[que_pos - 1];
        }
    }

    /// <summary>
    /// Gives random ailments to fighters with HP above zero. idx &gt;= 0 targets that one fighter,
    /// -2 targets the enemy slots btl_ply_max..btl_chr_max, and any other negative value targets
    /// the player slots.
    /// </summary>
    private void rand_ijyou_set(GameLib app, int idx)
    {
        int chr_idx;
        int ijyou_no;
        int free_idx;
        int chr_end;
        int ijyou_max;
        // One flag per ailment, shared by every fighter in the loop, so each ailment is handed out
        // once per call before any repeats. Example: six living fighters get four different
        // ailments in random order, and the fifth and sixth both get the first one, because ijyou_no
        // falls back to 0 once all flags are cleared.
        int[] numArray = new int[] { 1,1,1,1 };

        chr_idx = 0;
        chr_end = app.btl_ply_max;
        if (idx >= 0)
        {
            chr_idx = idx;
            chr_end = idx + 1;
        }
        else if (idx == -2)
        {
            chr_idx = app.btl_ply_max;
            chr_end = app.btl_chr_max;
        }
        ijyou_max = numArray.Length;
        // Fighters with HP at or below zero are skipped and use none of the four ailments.
        for (; chr_idx < chr_end; chr_idx++)
        {
            if (app.btl_chr_hp[chr_idx] <= 0)
            {
                continue;
            }
            free_idx = 0;
            // Looks for any ailment not yet handed out. If none is left, free_idx reaches
            // ijyou_max.
            while (free_idx < ijyou_max)
            {
                if (numArray[free_idx] != 0)
                {
                    break;
                }
                free_idx++;
            }

            if (free_idx == ijyou_max)
            {
                ijyou_no = 0;
            }
            else
            {
                // Redraws until it hits an unused ailment. This always ends, because the check
                // above proved at least one flag is still set.
                while(true)
                {
                    ijyou_no = srnd(app) % ijyou_max;
                    if (numArray[ijyou_no] != 0)
                    {
                        numArray[ijyou_no] = 0;
                        break;
                    }
                }
            }

            // Cleared for each fighter so the counter below starts only if btl_status_set set the
            // flag for this fighter.
            app.attack_hit_flg = false;
            // The ailment number picks a btl_status_set code (9, 10, 11 or 0xc, each at 100) and a
            // counter slot (1, 2, 4 or 6) with the same 3 and 5 timings. Ailment 2 also sets bit
            // 0x40000 in btl_chr_flg.
            if (ijyou_no == 0)
            {
                btl_status_set(app, chr_idx, 9, 100);
                if (app.attack_hit_flg)
                {
                    stat_counter_set(app, chr_idx, 1, 3, 5);
                }
            }
            else if (ijyou_no == 1)
            {
                btl_status_set(app, chr_idx, 10, 100);
                if (app.attack_hit_flg)
                {
                    stat_counter_set(app, chr_idx, 2, 3, 5);
                }
            }
            else if (ijyou_no == 2)
            {
                btl_status_set(app, chr_idx, 11, 100);
                if (app.attack_hit_flg)
                {
                    stat_counter_set(app, chr_idx, 4, 3, 5);
                    app.btl_chr_flg[chr_idx] |= 0x40000;
                }
            }
            else if (ijyou_no == 3)
            {
                btl_status_set(app, chr_idx, 0xc, 100);
                if (app.attack_hit_flg)
                {
                    stat_counter_set(app, chr_idx, 6, 3, 5);
                }
            }
        }
    }

    /// <summary>
    /// Loads the first log line as msg followed by msg2. Example: time 30 stores 35 in the log
    /// timer and 35 in moji_time. time 0 leaves the line hidden but still sets moji_time to 5.
    /// </summary>
    private void btl_msg_log_set(GameLib app, String msg, String msg2, int time)
    {
        app.btl_msg_log_tbl = String.Format("{0}{1}", msg, msg2);
        app.btl_msg_log_time = (short)time;

        // This simulates the minimum amount of time each message is displayed regardless of length.
        if (time > 0)
            app.btl_msg_log_time += 5;

        // Reset on every set. A caller wanting the yellow text that btl_msg_log_draw shows for
        // this flag must set it after this call.
        app.btl_skl_msg_flg = false;

        app.moji_time = time + 5;
    }

    /// <summary>
    /// Loads the second log line. During auto battle it instead clears both lines and places msg in
    /// the first line, so only one line shows.
    /// </summary>
    private void btl_msg_log_set2(GameLib app, String msg, int time)
    {
        if (app.btl_auto_flg)
        {
            btl_msg_log_clear(app);
            btl_msg_log_set(app, msg, String.Empty, time);
            return;
        }
        app.btl_msg_log_tbl2 = msg;
        app.btl_msg_log_time2 = (short)time;

        if (time > 0)
            app.btl_msg_log_time2 += 5;

        app.moji_time = time = time + 5;
    }

    /// <summary>
    /// Called repeatedly to age the log lines. Example: a line set with time 30 stays for 35 calls.
    /// On the call that reaches zero its text is emptied, and the first line also drops its yellow
    /// flag.
    /// </summary>
    private void btl_msg_log_ctrl(GameLib app)
    {
        if (app.btl_msg_log_time > 0)
        {
            app.btl_msg_log_time--;
            if (app.btl_msg_log_time == 0)
            {
                app.btl_msg_log_tbl = string.Empty;
                app.btl_skl_msg_flg = false;
            }
        }
        if (app.btl_msg_log_time2 > 0)
        {
            app.btl_msg_log_time2--;
            if (app.btl_msg_log_time2 == 0)
            {
                app.btl_msg_log_tbl2 = string.Empty;
            }
        }
    }

    /// <summary>
    /// Draws a dark band sized to the visible lines, 0x26 high for one line and 0x4c for two, then
    /// the text of each line whose timer is nonzero.
    /// </summary>
    private void btl_msg_log_draw(GameLib app)
    {
        int line_ofy;
        int bg_h = 0;
        if ((app.btl_msg_log_time != 0) || (app.btl_msg_log_time2 != 0))
        {
            if (app.btl_msg_log_time != 0)
            {
                bg_h += 0x26;
            }
            if (app.btl_msg_log_time2 != 0)
            {
                bg_h += 0x26;
            }

            // req_col2 is saved before the band calls and put back after them, so whatever they
            // leave in it does not carry into later drawing.
            Color old_col = req_col2;
            setColor(0);
            // The solid part spans x 0x118 to 0x2a8 (280 to 680). The two 0x8c-wide gradient
            // strips touch it on the left (140 to 280) and on the right (680 to 820).
            fillRect_half(0x118, 0 - screen_ofy, 400, bg_h, 0x46);
            fillRectGradationRGB(0x8c, 0 - screen_ofy, 0x8c, bg_h, 0, 0, 0, 70, 1);
            fillRectGradationRGB(0x2a8, 0 - screen_ofy, 0x8c, bg_h, 0, 0, 70, 0, 1);
            req_col2 = old_col;
        }
        if (app.btl_msg_log_time != 0)
        {
            __setColor(app, 0xffffff);
            // White by default. Yellow replaces it while btl_skl_msg_flg is set.
            if (app.btl_skl_msg_flg)
            {
                __setColor(app, 0xffff00);
            }
            line_ofy = 0;
            _code_drawString2(app, app.btl_msg_log_tbl, (-screen_ofx + 480) + disp_size_ofs, (0 - screen_ofy) + 2 + line_ofy, 0, 1, 0);
        }
        if (app.btl_msg_log_time2 != 0)
        {
            line_ofy = 0;
            // The second line sits under the first when both show, and moves to the top when only
            // it is active.
            if (app.btl_msg_log_time != 0)
            {
                line_ofy = 0x26;
            }
            __setColor(app, 0xffffff);
            _code_drawString2(app, app.btl_msg_log_tbl2, (-screen_ofx + 480) + disp_size_ofs, (0 - screen_ofy) + 2 + line_ofy, 0, 1, 0);
        }
    }

    /// <summary>
    /// Hides both lines at once and resets the message-related flags, including two that the set
    /// calls do not touch.
    /// </summary>
    private void btl_msg_log_clear(GameLib app)
    {
        app.btl_msg_log_tbl = string.Empty;
        app.btl_msg_log_time = 0;
        app.btl_msg_log_tbl2 = string.Empty;
        app.btl_msg_log_time2 = 0;
        app.btl_skl_msg_flg = false;
        app.btl_code_msg_draw_flg = false;
        app.auto_moji_non_kasoku_flg = false;
    }

    /// <summary>
    /// Picks a target automatically, using the current skill's column 3 as the target type.
    /// </summary>
    private void fast_tag_set(GameLib app, int mode)
    {
        fast_tag_set_sub(app, mode, 0, skill_data_tbl[app.skillIdxSta][3]);
    }
    /// <summary>
    /// mode 0 picks among player slots and any other mode among enemies. With sel_mode 0 a target
    /// is searched for. Otherwise the existing selUse is kept and only the targets and area_check
    /// are rebuilt from it.
    /// </summary>
    private void fast_tag_set_sub(GameLib app, int mode, int sel_mode, int target)
    {
        int tag_idx = 0;
        btl_target_reset(app);
        app.area_check = 0;

        if (mode == 0)
        {
            if (sel_mode == 0)
            {
                while (true)
                {
                    // Target type 2, or a skill whose column 11 is -2, goes straight to the
                    // fighter at the head of the action queue.
                    if ((target == 2) || (skill_data_tbl[app.skillIdxSta][11] == -2))
                    {
                        app.selUse = app.btl_act_que_tbl[0];
                        break;
                    }
                    if ((tag_idx >= 0) && ((app.btl_chr_flg[tag_idx] & 0x1080000) == 0))
                    {
                        // Items whose column 2 is 25 or 26, and skills whose column 8 is 20, look
                        // for a fighter with HP at or below zero. Every other command needs HP
                        // above zero, and target types 4, 5 and 6 also need btl_chr_pos 0.
                        if ((app.btl_com_dat == 3) && ((item_dat_tbl[app.have_item_list[app.itemIdx]][2] == 25) || (item_dat_tbl[app.have_item_list[app.itemIdx]][2] == 26)))
                        {
                            if (app.btl_chr_hp[tag_idx] <= 0)
                            {
                                app.selUse = tag_idx;
                                break;
                            }
                        }
                        else if ((app.btl_com_dat == 2) && (skill_data_tbl[app.skillIdxSta][8] == 20))
                        {
                            if (app.btl_chr_hp[tag_idx] <= 0)
                            {
                                app.selUse = tag_idx;
                                break;
                            }
                        }
                        else if (app.btl_chr_hp[tag_idx] > 0)
                        {
                            if ((target == 4) || (target == 6) || (target == 5))
                            {
                                if (app.btl_chr_pos[tag_idx] == 0)
                                {
                                    app.selUse = tag_idx;
                                    break;
                                }
                            }
                            else
                            {
                                app.selUse = tag_idx;
                                break;
                            }
                        }
                    }

                    tag_idx++;
                    // After a full pass with no match, the first living player without the
                    // 0x1080000 flags is taken. If there is none, selUse is left as it was.
                    if (tag_idx >= app.btl_ply_max)
                    {
                        tag_idx = 0;
                        for (tag_idx = 0; tag_idx < app.btl_ply_max; tag_idx++)
                        {
                            if ((app.btl_chr_hp[tag_idx] > 0) && ((app.btl_chr_flg[tag_idx] & 0x1080000) == 0))
                            {
                                app.selUse = tag_idx;
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            // The same item and skill cases as above get a single target through btl_target_set.
            // Every other case spreads by target type through skl_target_set.
            if ((app.btl_com_dat == 3) && ((item_dat_tbl[app.have_item_list[app.itemIdx]][2] == 25) || (item_dat_tbl[app.have_item_list[app.itemIdx]][2] == 26)))
            {
                btl_target_set(app, app.selUse);
            }
            else if ((app.btl_com_dat == 2) && (skill_data_tbl[app.skillIdxSta][8] == 20))
            {
                btl_target_set(app, app.selUse);
            }
            else
            {
                skl_target_set(app, app.selUse, target);
            }
            app.area_check = (sbyte)app.btl_chr_area[app.selUse];
        }
        else
        {
            if (sel_mode == 0)
            {
                int area_no = 4;
                int emy_idx = -1;
                // Tries areas from 4 upward until area_emy_idx_get returns something other than
                // -1. Once area_no passes 10, the search stops, area_no goes back to 4 and the
                // first enemy slot, btl_ply_max, is used.
                do 
                {
                    emy_idx = area_emy_idx_get(app, area_no);
                    area_no++;
                    if (area_no > 10)
                    {
                        area_no = 4;
                        emy_idx = app.btl_ply_max;
                        break;
                    }
                } while (emy_idx == -1);

                // The value from target_reset is made relative to the first enemy slot. From here
                // on selUse holds enemy-relative numbers.
                tag_idx = target_reset(app, emy_idx, 0) - app.btl_ply_max;

                while (true)
                {
                    // Once every area up to 10 has been tried, the loop ends and selUse keeps its
                    // previous value.
                    if (area_no > 10)
                    {
                        tag_idx = 0;
                        break;
                    }

                    if (tag_idx >= 0)
                    {
                        // Takes an enemy with HP above zero and without flag 0x20000. While
                        // kibako_open_flg is set, the enemy at kibako_idx is also passed over.
                        // Position 0 or size 2, 4 or 6 always qualifies, and position 1 qualifies
                        // only for target types other than 4, 5 and 6.
                        if ((app.btl_chr_hp[tag_idx + app.btl_ply_max] > 0) && ((app.btl_chr_flg[tag_idx + app.btl_ply_max] & 0x20000) == 0))
                        {
                            if (app.kibako_open_flg)
                            {
                                if (app.kibako_idx != (tag_idx + app.btl_ply_max))
                                {
                                    if ((app.btl_chr_pos[tag_idx + app.btl_ply_max] == 0) || (app.btl_chr_size[tag_idx + app.btl_ply_max] == 4) || (app.btl_chr_size[tag_idx + app.btl_ply_max] == 6) || (app.btl_chr_size[tag_idx + app.btl_ply_max] == 2))
                                    {
                                        app.selUse = (sbyte)tag_idx;
                                        break;
                                    }
                                    if ((target != 4) && (target != 6) && (target != 5))
                                    {
                                        if (app.btl_chr_pos[tag_idx + app.btl_ply_max] == 1)
                                        {
                                            app.selUse = (sbyte)tag_idx;
                                            break;
                                        }
                                    }
                                }
                            }
                            else if ((app.btl_chr_pos[tag_idx + app.btl_ply_max] == 0) || (app.btl_chr_size[tag_idx + app.btl_ply_max] == 4) || (app.btl_chr_size[tag_idx + app.btl_ply_max] == 6) || (app.btl_chr_size[tag_idx + app.btl_ply_max] == 2))
                            {
                                app.selUse = (sbyte)tag_idx;
                                break;
                            }
                            else if ((target != 4) && (target != 6) && (target != 5))
                            {
                                if (app.btl_chr_pos[tag_idx + app.btl_ply_max] == 1)
                                {
                                    app.selUse = (sbyte)tag_idx;
                                    break;
                                }
                            }
                        }
                    }

                    // Move to the next area's enemy; a negative tag_idx is skipped by the check above.
                    emy_idx = area_emy_idx_get(app, area_no);
                    tag_idx = emy_idx - app.btl_ply_max;
                    area_no = (int)(area_no + 1);
                }
            }

            // Adds btl_ply_max back to get the slot index. area_check is made zero-based for
            // enemies; for example, area 6 gives 2.
            skl_target_set(app, app.selUse + app.btl_ply_max, target);
            app.area_check = (sbyte)(app.btl_chr_area[app.selUse + app.btl_ply_max] - 4);
        }
    }

    /// <summary>
    /// Phase 6 rebuilds highlights for a player-side target and phase 7 for an enemy-side target,
    /// while phase 4 only redraws the existing targets. Items take their target type from
    /// item_effect_no_tbl column 1 and other commands from skill column 3. tag_set_flg is set on
    /// every call, whatever the phase.
    /// </summary>
    private void tag_sel_draw(GameLib app)
    {
        int emy_idx;
        switch (app.btl_pha)
        {
        case 6:
            btl_target_reset(app);
            btl_chr_icade_reset(app);
            if (app.btl_com_dat == 3)
            {
                skl_target_set(app, app.selUse, item_effect_no_tbl[app.have_item_list[app.itemIdx]][1]);
                tag_area_draw_sub(app);
                break;
            }
            skl_target_set(app, app.selUse, skill_data_tbl[app.skillIdxSta][3]);
            tag_area_draw_sub(app);
            break;
        case 7:
            btl_target_reset(app);
            btl_chr_icade_reset(app);
            if (app.btl_com_dat == 3)
            {
                emy_idx = app.btl_ply_max;
                for (; emy_idx < app.btl_chr_max; emy_idx++)
                {
                    // For items with target type 4 to 6, enemies at position 1 that are not size
                    // 2, 4 or 6 are dimmed to a fifth of their base color. These are the same
                    // enemies fast_tag_set_sub will not pick for those types.
                    if ((((app.btl_chr_size[emy_idx] != 4) && (app.btl_chr_size[emy_idx] != 6)) && (app.btl_chr_size[emy_idx] != 2)) && ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][1] >= 4) && (item_effect_no_tbl[app.have_item_list[app.itemIdx]][1] <= 6)) && (app.btl_chr_pos[emy_idx] == 1))
                    {
                        // Enemies with bit 0x100 in monster column 19 and btl_emy_no 130 or above,
                        // before takara_op_end, also get the same color through
                        // g3d_col_set_chr_sub on slot btl_ply_max + 5.
                        if (((app.monster_dat_tbl[emy_idx - app.btl_ply_max][19] & 0x100) != 0) && (app.btl_emy_no[emy_idx - app.btl_ply_max] >= 130) && !app.takara_op_end)
                        {
                            g3d_col_set_chr_sub(app, app.btl_ply_max + 5, app.btl_chr_col[emy_idx, 0] * 0.2f, app.btl_chr_col[emy_idx, 1] * 0.2f, app.btl_chr_col[emy_idx, 2] * 0.2f, app.btl_chr_alpha_now[emy_idx], 0, emy_idx);
                        }
                        g3d_col_set_chr(app, emy_idx, app.btl_chr_col[emy_idx, 0] * 0.2f, app.btl_chr_col[emy_idx, 1] * 0.2f, app.btl_chr_col[emy_idx, 2] * 0.2f, app.btl_chr_alpha_now[emy_idx], 0);
                    }
                }
                skl_target_set(app, app.selUse + app.btl_ply_max, item_effect_no_tbl[app.have_item_list[app.itemIdx]][1]);
            }
            else
            {
                emy_idx = app.btl_ply_max;
                for (; emy_idx < app.btl_chr_max; emy_idx++)
                {
                    // For btl_com_dat 1, enemies for which btl_atk_chk returns 0 are dimmed. For
                    // other commands the item rule above applies, using skill column 3.
                    if (  (app.btl_com_dat == 1 && btl_atk_chk(app, emy_idx) == 0)
                        || (app.btl_com_dat != 1
                            && app.btl_chr_size[emy_idx] != 4
                            && app.btl_chr_size[emy_idx] != 6
                            && app.btl_chr_size[emy_idx] != 2
                            && skill_data_tbl[app.skillIdxSta][3] >= 4
                            && skill_data_tbl[app.skillIdxSta][3] <= 6 
                            && app.btl_chr_pos[emy_idx] == 1) )
                    {
                        if (((app.monster_dat_tbl[emy_idx - app.btl_ply_max][19] & 0x100) != 0) && (app.btl_emy_no[emy_idx - app.btl_ply_max] >= 130) && !app.takara_op_end)
                        {
                            g3d_col_set_chr_sub(app, app.btl_ply_max + 5, app.btl_chr_col[emy_idx, 0] * 0.2f, app.btl_chr_col[emy_idx, 1] * 0.2f, app.btl_chr_col[emy_idx, 2] * 0.2f, app.btl_chr_alpha_now[emy_idx], 0, emy_idx);
                        }
                        g3d_col_set_chr(app, emy_idx, app.btl_chr_col[emy_idx, 0] * 0.2f, app.btl_chr_col[emy_idx, 1] * 0.2f, app.btl_chr_col[emy_idx, 2] * 0.2f, app.btl_chr_alpha_now[emy_idx], 0);
                    }
                }
                skl_target_set(app, app.selUse + app.btl_ply_max, skill_data_tbl[app.skillIdxSta][3]);
            }
            tag_area_draw_sub(app);
            break;
        case 4:
            tag_area_draw_sub(app);
            break;
        }

        app.tag_set_flg = true;
    }

    /// <summary>
    /// Draws the arrow and tint for every filled target slot. Entries of -1 are empty and are
    /// skipped.
    /// </summary>
    private void tag_area_draw_sub(GameLib app)
    {
        int i;
        for (i = 0; i < app.tag_set_idx_max; i++)
        {
            if (app.btl_tag_set_tbl[i] != -1)
            {
                tag_area_draw(app, app.btl_tag_set_tbl[i]);
            }
        }
    }

    /// <summary>
    /// Restores each fighter to its unscaled btl_chr_col, undoing the 0.2 dimming and the col_rate
    /// tint. Enemy slots are left alone once btl_short_cut_num reaches 16, while players are always
    /// restored.
    /// </summary>
    private void btl_chr_icade_reset(GameLib app)
    {
        int chr_idx;
        for (chr_idx = 0; chr_idx < app.btl_chr_max; chr_idx++)
        {
            if ((app.btl_short_cut_num < 16) || (chr_idx < app.btl_ply_max))
            {
                if ((chr_idx >= app.btl_ply_max) && ((app.monster_dat_tbl[chr_idx - app.btl_ply_max][19] & 0x100) != 0) && (app.btl_emy_no[chr_idx - app.btl_ply_max] >= 130) && !app.takara_op_end)
                {
                    g3d_col_set_chr_sub(app, app.btl_ply_max + 5, app.btl_chr_col[chr_idx, 0], app.btl_chr_col[chr_idx, 1], app.btl_chr_col[chr_idx, 2], app.btl_chr_alpha_now[chr_idx], 0, chr_idx);
                }
                g3d_col_set_chr(app, chr_idx, app.btl_chr_col[chr_idx, 0], app.btl_chr_col[chr_idx, 1], app.btl_chr_col[chr_idx, 2], app.btl_chr_alpha_now[chr_idx], 0);
            }
        }
    }

    /// <summary>
    /// Drawing is done with a zero draw offset, which is switched back to screen_ofx and screen_ofy
    /// at the end. Phase 7 always draws. Phase 6 draws unless skill column 11 is -2 or column 3 is
    /// 2, the queue-head cases. Phase 4 draws only with bit 0x800 in btl_moji_flg. Only phases 6
    /// and 7 draw the arrow.
    /// </summary>
    private void tag_area_draw(GameLib app, int idx)
    {
        set_draw_ofs(0.0f, 0.0f);
        if ((app.btl_pha == 7) || ((((app.btl_pha == 6) && (skill_data_tbl[app.skillIdxSta][11] != -2)) && (skill_data_tbl[app.skillIdxSta][3] != 2)) || ((app.btl_pha == 4) && ((app.btl_moji_flg & 0x800) != 0))))
        {
            int x = pos_x_get(app, idx, (int)app.btl_chr_down_x[idx]);
            int y = pos_y_get(app, idx, (int)app.btl_chr_down_y[idx]);
            app.Attack_Target = (sbyte)idx;
            if ((app.btl_pha == 7) || (app.btl_pha == 6))
            {
                // Runs only while bit 0x2000 of btl_moji_flg is clear.
                if ((app.btl_moji_flg & 0x2000) == 0)
                {
#region Instant display of message
                    app.btl_moji_flg |= 0x200;
                    app.moji_time = 1;
#endregion
                }

                if (idx < app.btl_ply_max)
                {
                    // A player's arrow sits 0x42 above the top of its height.
                    y = (y - app.btl_chr_height[idx]) - 0x42;
                }
                else
                {
#region Targeting arrow offset by figure size
                    // The enemy height is scaled as a percentage; for example, height 200 at a
                    // draw rate of 50 lifts the arrow by 100. The table's column 1 offset and 24
                    // are then added.
                    y = (app.btl_chr_down_y[idx] - (app.btl_chr_height[idx] * emy_draw_rate_get(app, idx)) / 100);
                    y += btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[idx]][1];
                    y += 24;
                   
                    if (app.btl_chr_scale[idx, 0] <= 1.0f)
                    {
                        y -= (int)(app.btl_chr_pos_ofsz[idx] * 90);

                        if ((app.btl_chr_flg2[idx] & 0x2000000) != 0)
                            y += 40;
                    }
                    else
                    {
                        int arrow_pos = (int)btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[idx]][3];
                        // A larger model lifts the arrow by half of (scale - 1) times (column 3
                        // plus height). Example: scale 1.5, column 3 value 40 and height 160 give
                        // (int)(0.5 * 200) / 2 = 50, plus the pos_ofsz lift.
                        y = y - (int)((app.btl_chr_scale[idx, 1] - 1) * (arrow_pos + app.btl_chr_height[idx])) / 2 - (int)(app.btl_chr_pos_ofsz[idx] * 90);

                        if ((app.btl_chr_flg2[idx] & 4194304) != 0)
                            y += (int)btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[idx]][4];

                        if (app.big_emy_flg && ((app.monster_dat_tbl[idx - app.btl_ply_max][19] & 4096) != 0))
                        {
                            y -= 80;
                        }

                    }
                    y -= 90;
#endregion
                }
                // Keeps the arrow at y 38 or lower on screen, whatever the offsets above produce.
                if (y < 38)
                {
                    y = 38;
                }
                draw_ptn_sub(app, 133, x - 41, y + app.curTim2, 80, 80, 0);
            }

            // With sys_save[31] nonzero, the target's tint is the base color times a percentage;
            // for example, 150 from icade_col_par_get gives 1.5 times the base.
            float col_rate = 1f;
            if (app.sys_save[31] != 0)
            {
                col_rate = icade_col_par_get() / 100f;
            }
            if ((idx >= app.btl_ply_max) && ((app.monster_dat_tbl[idx - app.btl_ply_max][19] & 0x100) != 0) && (app.btl_emy_no[idx - app.btl_ply_max] >= 130) && !app.takara_op_end)
            {
                g3d_col_set_chr_sub(app, app.btl_ply_max + 5, app.btl_chr_col[idx, 0] * col_rate, app.btl_chr_col[idx, 1] * col_rate, app.btl_chr_col[idx, 2] * col_rate, app.btl_chr_alpha_now[idx], 0, idx);
            }
            g3d_col_set_chr(app, idx, app.btl_chr_col[idx, 0] * col_rate, app.btl_chr_col[idx, 1] * col_rate, app.btl_chr_col[idx, 2] * col_rate, app.btl_chr_alpha_now[idx], 0);
        }
        set_draw_ofs(screen_ofx, screen_ofy);
    }

    /// <summary>
    /// Returns the first position of zoku in mon_zoku_list, or 0 when zoku is absent.
    /// </summary>
    private int mon_zoku_idx_get(int zoku)
    {
        int i;
        int list_len;
        int ret = 0;
        for (list_len = mon_zoku_list.Length, i = 0; i < list_len; i++)
        {
            if (zoku == mon_zoku_list[i])
            {
                ret = i;
                break;
            }
        }
        return ret;
    }

    private void stat_emy_hp_draw(GameLib app, int num, int num_max, int zoku, int x, int y, int idx)
    {
        int gage_ofx = 0x19;

        // A nonzero zoku draws its icon from pattern 0xea + position - 1, so list position 1 uses
        // 0xea, and the gauge starts 0x19 to the right. A zoku of 0 draws no icon and moves the
        // gauge in by only 12 (0x19 >> 1).
        if (zoku != 0)
        {
            int zoku_idx = mon_zoku_idx_get(zoku);
            draw_ptn_sub(app, 0xea + (zoku_idx - 1), x, y - 7, 0x4b, 0x4b, 0);
            stat_gage_draw2(app, num, num_max, x + gage_ofx, y, 0);
        }
        else
        {
            stat_gage_draw2(app, num, num_max, x + (gage_ofx >> 1), y, 0);
        }
    }

    /// <summary>
    /// idx must be an enemy slot, since btl_mst_zoku and monster_dat_tbl are read at idx -
    /// btl_ply_max. The vertical adjustments follow tag_area_draw's arrow, with an extra 10 for
    /// larger models, and x moves 0x37 left.
    /// </summary>
    private void emy_hp_bar_draw(GameLib app, int idx, int x, int y)
    {
        int up_ofs = 10;
        x -= 0x37;
        int h = (int)btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[idx]][3];
        if (app.btl_chr_scale[idx, 0] <= 1f)
        {
            y -= (int)(app.btl_chr_pos_ofsz[idx] * 90);
            if ((app.btl_chr_flg2[idx] & 0x2000000) != 0)
            {
                y += 40;
            }
        }
        else
        {
            y = y - (int)((app.btl_chr_scale[idx, 1] - 1f) * (app.btl_chr_height[idx] + h)) / 2 - (int)(app.btl_chr_pos_ofsz[idx] * 90) - up_ofs;
            if ((app.btl_chr_flg2[idx] & 0x400000) != 0)
            {
                y += btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[idx]][4];
            }
            if (app.big_emy_flg && ((app.monster_dat_tbl[idx - app.btl_ply_max][19] & 0x1000) != 0))
            {
                y -= 80;
            }
        }


        // Keeps the bar at y 0x75 (117) or lower on screen.
        if (y < 0x75)
        {
            y = 0x75;
        }
        // With flag2 bit 0x200000 or flag bit 0x20000 set, the gauge shows 0 against the maximum,
        // unless bcombo_ply_flg is set. Otherwise it shows the btl_chr_hp_write value.
        if ((((app.btl_chr_flg2[idx] & 0x200000) != 0) || ((app.btl_chr_flg[idx] & 0x20000) != 0)) && !app.bcombo_ply_flg)
        {
            stat_emy_hp_draw(app, 0, app.btl_chr_hp_max[idx], app.btl_mst_zoku[idx - app.btl_ply_max], x, y, idx);
        }
        else
        {
            stat_emy_hp_draw(app, app.btl_chr_hp_write[idx], app.btl_chr_hp_max[idx], app.btl_mst_zoku[idx - app.btl_ply_max], x, y, idx);
        }
        btl_stat_ptn_draw(app, 0);
    }

    /// <summary>
    /// Returns the command phase to 0 and the menu selection and its backup to 0. It then
    /// re-initialises the selection control, resets character alpha, restores the default camera,
    /// and sets not_flip_cnt to 1.
    /// </summary>
    private void btl_com_pha_reset(GameLib app)
    {
        app.sftKeyChg = 0;
        app.btl_com_pha = 0;

        app.selBtl = app.selBtlBk = 0;
        sel_ctrl_sub_init(app, 2, app.selBtl, 5, 2, 1);
        btl_cha_alpha_reset(app, 2);

        set_3d_camera(app, btl_default_cam_type_get(app, 1), 0, 0, 0);
        app.not_flip_cnt = 1;
    }
}
