/*
 * Keeps each party member's stat values in app.scr_hensu consistent, and wraps input polling,
 * encounter lookups and 2D drawing helpers. Each of six stats is kept in three slots found through
 * parallel offset tables: a level base (add_tbl), a directly adjusted amount (stat_tbl) and an
 * equipment/skill percentage bonus (att_tbl). Stat 0 is split over two short slots through
 * sint_get2/sint_set2 and capped at 99999, while stats 1 to 5 live in one short and are capped at
 * 9999. lvup_dat_set fills the base slots from the level tables, stat_add_set changes the adjusted
 * slot and calls all_stat_add to recompute the bonus slots, and get_stat reads the totals back.
 * The drawing wrappers turn shared_data.alpha_mode into the blend flag 1, 2 or 3 that the poly
 * routines take.
 */
using UnityEngine;
using System;

public partial class gameSystem {
    /// <summary>
    /// Percentages indexed by a growth rank from chr_up_rank; lv_base_data_get scales a stat_tbl
    /// value by this before the per-character correction is added.
    /// </summary>
    private int[] lvup_par_tbl;
    /// <summary>
    /// Growth rank per character and stat, [idx][get_stat], used as the index into lvup_par_tbl.
    /// </summary>
    private int[][] chr_up_rank;
    /// <summary>
    /// Flat amount per character and stat, [idx][get_stat], added after the percentage scaling.
    /// </summary>
    private int[][] chr_stat_hosei;
    /// <summary>
    /// Base stat values per level row and stat column; rows are read up to index 98, and row 98 is
    /// reused for every level of 99 and above.
    /// </summary>
    private short[][] stat_tbl;
    /// <summary>
    /// Level threshold per monster area; monster_lv_chk compares the party's average against it.
    /// </summary>
    private sbyte[] map_monster_lv_tbl;
    /// <summary>
    /// Amount credited to the slot pair at 746 + idx * 2 for each level below 98, indexed by the
    /// level itself.
    /// </summary>
    private int[] ply_next_lv;
    /// <summary>
    /// Amount used for levels 98 to 997, one entry per 100 levels, counted from level 99 and
    /// clamped to the table's ends.
    /// </summary>
    private int[] ply_next_lv2;
    /// <summary>
    /// Eight percentage bonuses per equipped item, indexed by the item value minus 70.
    /// </summary>
    private short[][] equ_up_stat_tbl;

    /// <summary>
    /// The key check runs only when xplay_chk_cnt has counted down to 0, and the counter is then
    /// reloaded with KEY_DIR_18, so the poll happens once every KEY_DIR_18 + 1 calls. A hit sets
    /// sys_save[KEY_DIR_19] to 1 and icade_btn_on_cnt to 99999, and a miss sets both to 0. With
    /// xplay_flg off, the flag follows whether icade_btn_on_cnt is above 0. The flag is written
    /// only when its value changes.
    /// </summary>
    private void xplay_ctrl() {
        if (xplay_flg != 0) {
            if (xplay_chk_cnt == 0) {
                int xchk = xplay_key_chk();
                if (xchk != 0) {
                    if (gameLibWork.sys_save[KEY_DIR_19] == 0) {
                        gameLibWork.sys_save[KEY_DIR_19] = 1;
                    }
                    icade_btn_on_cnt = 99999;
                } else {
                    if (gameLibWork.sys_save[KEY_DIR_19] != 0) {
                        gameLibWork.sys_save[KEY_DIR_19] = 0;
                    }
                    icade_btn_on_cnt = 0;
                }
                xplay_chk_cnt = KEY_DIR_18;
            } else {
                xplay_chk_cnt--;
            }
        } else {
            if (icade_btn_on_cnt > 0) {
                if (gameLibWork.sys_save[KEY_DIR_19] == 0) {
                    gameLibWork.sys_save[KEY_DIR_19] = 1;
                }
            } else if (gameLibWork.sys_save[KEY_DIR_19] != 0) {
                gameLibWork.sys_save[KEY_DIR_19] = 0;
            }
        }
    }

    /// <summary>
    /// Reports a Unity key-down only while xplay_flg is set, and false otherwise.
    /// </summary>
    private bool xplay_key_down_chk(KeyCode keycode) {
        bool kd = false;
        if (xplay_flg != 0) {
            kd = Input.GetKeyDown(keycode);
        }
        return kd;
    }

    /// <summary>
    /// Turns a cell index into its source position in a sheet that is map_cel_line_x cells wide;
    /// for example, with 16 cells per row and a size of 32, idx 35 gives gx = 3 * 32 = 96 and gy =
    /// 2 * 32 = 64. Indices at or above SYS_KEY_BUTTON_ON are not drawn.
    /// </summary>
    private void id_drawImageNum(GameLib app, int idx, int x, int y) {
        if (idx >= SYS_KEY_BUTTON_ON) {
            return;
        }
        int gx = (idx % app.map_cel_line_x) * app.map_cel_size;
        int gy = (idx / app.map_cel_line_x) * app.map_cel_size;
        drawAtPointMapBuff_Write_id(shared_data.map_write_texture, x, y, gx, gy, app.map_cel_size, app.map_cel_size, 1);
    }

    /// <summary>
    /// Computes the level base of one stat: stat_tbl[lv][get_stat] times the rank percentage,
    /// divided by 100, plus the character's flat correction.
    /// </summary>
    private int lv_base_data_get(GameLib app, int get_stat, int idx, int lv) {
        int dat;
        if (lv < 99) {
            dat = (stat_tbl[lv][get_stat] * lvup_par_tbl[chr_up_rank[idx][get_stat]] / 100) + chr_stat_hosei[idx][get_stat];
        } else {
            dat = (stat_tbl[98][get_stat] * lvup_par_tbl[chr_up_rank[idx][get_stat]] / 100) + chr_stat_hosei[idx][get_stat];
            if (get_stat == 0) {
                dat += (lv + 1 - 99) * KEY_DIR_ANA_ALL;
            } else if (get_stat == 1) {
                dat += (lv + 1 - 99) * 7;
            } else {
                dat += (lv + 1 - 99) * 2;
            }
        }
        return dat;
    }

    /// <summary>
    /// Rebuilds all six level bases from the level in scr_hensu[738 + idx]. Each base is written
    /// before stat_add_set is called in its mode 1 with num 0. That call re-applies the caps to the
    /// base and runs all_stat_add, so the bonus slots follow the new base. exp_flg 0 adds the
    /// next-level amount to the pair at 746 + idx * 2, exp_flg 2 overwrites it, and any other value
    /// leaves it unchanged.
    /// </summary>
    private void lvup_dat_set(GameLib app, int idx, int exp_flg) {
        sint_set2(app, app.scr_hensu, 402 + idx, 1123 + idx, lv_base_data_get(app, 0, idx, (int)app.scr_hensu[738 + idx]));
        stat_add_set(app, idx, 0, 0, 1);

        app.scr_hensu[418 + idx] = (short)lv_base_data_get(app, 1, idx, (int)app.scr_hensu[738 + idx]);
        stat_add_set(app, idx, 1, 0, 1);

        app.scr_hensu[474 + idx] = (short)lv_base_data_get(app, 2, idx, (int)app.scr_hensu[738 + idx]);
        stat_add_set(app, idx, 2, 0, 1);

        app.scr_hensu[490 + idx] = (short)lv_base_data_get(app, 3, idx, (int)app.scr_hensu[738 + idx]);
        stat_add_set(app, idx, 3, 0, 1);

        app.scr_hensu[498 + idx] = (short)lv_base_data_get(app, 4, idx, (int)app.scr_hensu[738 + idx]);
        stat_add_set(app, idx, 4, 0, 1);

        app.scr_hensu[506 + idx] = (short)lv_base_data_get(app, 5, idx, (int)app.scr_hensu[738 + idx]);
        stat_add_set(app, idx, 5, 0, 1);

        // The slot pair at 394 and the short at 410 are filled only after every base has been
        // recomputed, so they start from the new totals; 410 is the add, stat and bonus slots of
        // stat 1 added together.
        sint_set2(app, app.scr_hensu, 394 + idx, 1115 + idx, chr_para_get(app, idx, 8));
        app.scr_hensu[410 + idx] = (short)(app.scr_hensu[418 + idx] + app.scr_hensu[554 + idx] + app.scr_hensu[730 + idx]);

        if (app.scr_hensu[738 + idx] < 98) {
            if (exp_flg == 0) {
                sint_add(app, app.scr_hensu, 746 + idx * 2, ply_next_lv[app.scr_hensu[738 + idx]]);
            } else if (exp_flg == 2) {
                sint_set(app, app.scr_hensu, 746 + idx * 2, ply_next_lv[app.scr_hensu[738 + idx]]);
            }
        } else if (app.scr_hensu[738 + idx] < 998) {
            int a = (app.scr_hensu[738 + idx] - 99) / 100;
            if (a < 0) {
                a = 0;
            } else if (a >= ply_next_lv2.Length) {
                a = ply_next_lv2.Length - 1;
            }
            if (exp_flg == 0) {
                sint_add(app, app.scr_hensu, 746 + idx * 2, ply_next_lv2[a]);
            } else if (exp_flg == 2) {
                sint_set(app, app.scr_hensu, 746 + idx * 2, ply_next_lv2[a]);
            }
        } else {
            sint_set(app, app.scr_hensu, 746 + idx * 2, 0);
        }
    }

    /// <summary>
    /// Recomputes all six bonus slots (att_tbl) for one character as a percentage of that stat's
    /// base plus adjusted value. It adds up the percentages from the four equipment slots, then
    /// passes them through get_skill_per_up, then applies them. hp_mode 0 also pulls the values at
    /// 394 and 410 down when they exceed their new limits.
    /// </summary>
    private void all_stat_add(GameLib app, int chr, int hp_mode) {
        int a, b, c, d, e;
        int[] stat_ct = new int[8];
        int[] att_tbl = { 722, 730, 928, 936, 952, 944 };
        // This local stat_tbl hides the field of the same name and holds slot offsets, not level
        // data. Entries 6 and 7 of stat_ct have no matching offset here, so they are only clamped
        // and never written.
        int[] stat_tbl = { 546, 554, 562, 570, 586, 578, 968, 976 };
        int[] add_tbl = { 402, 418, 474, 490, 498, 506 };

        d = 4;
        for (a = 0; a < 8; a++) {
            stat_ct[a] = 0;
        }
        for (a = 0; a < d; a++) {
            // Slot 0 accepts item values 70 to 149, while the other slots accept 70 to 271. A
            // value outside its range adds nothing.
            if (a == 0) {
                if (app.scr_hensu[soubi_idx_tbl[a] + chr] >= 70 && app.scr_hensu[soubi_idx_tbl[a] + chr] < 150) {
                    for (b = 0; b < 8; b++) {
                        stat_ct[b] += equ_up_stat_tbl[app.scr_hensu[soubi_idx_tbl[a] + chr] - 70][b];
                    }
                    // For slot 0, the value at 1694 + chr selects weapon parameters. Each of the
                    // four type codes (parameters 10 to 13) adds its amount (parameters 2 to 5) to
                    // one percentage: codes 1 to 4 go to stats 2 to 5, and codes 15 and 16 go to
                    // stats 0 and 1. Any other code adds nothing.
                    e = app.scr_hensu[1694 + chr];
                    for (b = 0; b < 4; b++) {
                        switch (get_wep_param(app, e, 10 + b)) {
                        case 1:
                            c = get_wep_param(app, e, 2 + b);
                            stat_ct[2] += c;
                            break;
                        case 2:
                            c = get_wep_param(app, e, 2 + b);
                            stat_ct[3] += c;
                            break;
                        case 3:
                            c = get_wep_param(app, e, 2 + b);
                            stat_ct[4] += c;
                            break;
                        case 4:
                            c = get_wep_param(app, e, 2 + b);
                            stat_ct[5] += c;
                            break;
                        case 15:
                            c = get_wep_param(app, e, 2 + b);
                            stat_ct[0] += c;
                            break;
                        case 16:
                            c = get_wep_param(app, e, 2 + b);
                            stat_ct[1] += c;
                            break;
                        }
                    }
                }
            } else if (app.scr_hensu[soubi_idx_tbl[a] + chr] >= 70 && app.scr_hensu[soubi_idx_tbl[a] + chr] < 272) {
                for (b = 0; b < 8; b++) {
                    stat_ct[b] += equ_up_stat_tbl[app.scr_hensu[soubi_idx_tbl[a] + chr] - 70][b];
                }
            }
        }

        get_skill_per_up(app, chr, stat_ct);
        for (a = 0; a < 8; a++) {
            // The floor of -100 keeps the bonus from going below minus the whole of base plus
            // adjusted, so a stat's total cannot drop under zero through this path.
            if (stat_ct[a] < -100) {
                stat_ct[a] = -100;
            }
            if (a < 6) {
                if (a == 0) {
                    // Bonus = (base + adjusted) * percent / 100, truncated toward zero. For
                    // example, 500 + 20 at 15 percent gives 520 * 15 / 100 = 78.
                    c = sint_get2(app, app.scr_hensu, add_tbl[a] + chr, 1123 + chr) + sint_get2(app, app.scr_hensu, stat_tbl[a] + chr, 1131 + chr);
                    sint_set2(app, app.scr_hensu, att_tbl[a] + chr, 1139 + chr, c * stat_ct[a] / 100);
                } else {
                    c = app.scr_hensu[add_tbl[a] + chr] + app.scr_hensu[stat_tbl[a] + chr];
                    app.scr_hensu[att_tbl[a] + chr] = (short)(c * stat_ct[a] / 100);
                }

                if (a == 0) {
                    c = chr_para_get(app, chr, 8);
                    // When chr_para_get(…, 8) reaches 99999, the stat-0 bonus is set so that base
                    // + adjusted + bonus comes to exactly 99999.
                    if (c >= 99999) {
                        sint_set2(app, app.scr_hensu, att_tbl[a] + chr, 1139 + chr, 99999 - 
                            (sint_get2(app, app.scr_hensu, add_tbl[a] + chr, 1123 + chr) + sint_get2(app, app.scr_hensu, stat_tbl[a] + chr, 1131 + chr)));
                    }
                    // With hp_mode 0, when parameter 8 has fallen below parameter 6, the pair at
                    // 394 is set to parameter 8.
                    if (hp_mode == 0 && chr_para_get(app, chr, 8) < chr_para_get(app, chr, 6)) {
                        sint_set2(app, app.scr_hensu, 394 + chr, 1115 + chr, chr_para_get(app, chr, 8));
                    }
                } else if (a == 1) {
                    // Stats 1 to 5 are capped at 9999 by shrinking the bonus slot, not the base.
                    // Stat 1 also pulls 410 down to its new total when hp_mode is 0.
                    c = app.scr_hensu[add_tbl[a] + chr] + app.scr_hensu[stat_tbl[a] + chr] + app.scr_hensu[att_tbl[a] + chr];
                    if (c > 9999) {
                        app.scr_hensu[att_tbl[a] + chr] = (short)(9999 - (app.scr_hensu[add_tbl[a] + chr] + app.scr_hensu[stat_tbl[a] + chr]));
                    }
                    if (hp_mode == 0 && app.scr_hensu[add_tbl[a] + chr] + app.scr_hensu[stat_tbl[a] + chr] + app.scr_hensu[att_tbl[a] + chr] < app.scr_hensu[410 + chr]) {
                        app.scr_hensu[410 + chr] = (short)(app.scr_hensu[add_tbl[a] + chr] + app.scr_hensu[stat_tbl[a] + chr] + app.scr_hensu[att_tbl[a] + chr]);
                    }
                } else {
                    c = app.scr_hensu[add_tbl[a] + chr] + app.scr_hensu[stat_tbl[a] + chr] + app.scr_hensu[att_tbl[a] + chr];
                    if (c > 9999) {
                        app.scr_hensu[att_tbl[a] + chr] = (short)(9999 - (app.scr_hensu[add_tbl[a] + chr] + app.scr_hensu[stat_tbl[a] + chr]));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Changes the adjusted slot of one stat and re-applies the caps. Mode 0 sets it to num and
    /// mode 1 adds num. Any other mode resets the level base of stats 2 to 5 from the current
    /// level. idx 6 or more does nothing.
    /// </summary>
    private void stat_add_set(GameLib app, int chr, int idx, int num, int mode) {
        int a;
        int[] att_tbl = { 722, 730, 928, 936, 952, 944 };
        int[] stat_tbl = { 546, 554, 562, 570, 586, 578 };
        int[] add_tbl = { 402, 418, 474, 490, 498, 506 };
        if (idx >= 6) {
            return;
        }

        if (mode == 0) {
            if (idx == 0) {
                sint_set2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr, num);
            } else {
                app.scr_hensu[stat_tbl[idx] + chr] = (short)num;
            }
        } else if (mode == 1) {
            if (idx == 0) {
                sint_add2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr, num);
                a = sint_get2(app, app.scr_hensu, add_tbl[idx] + chr, 1123 + chr) + sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr);
                if (a > 99999) {
                    sint_set2(app, app.scr_hensu, add_tbl[idx] + chr, 1123 + chr, 99999 - 
                        sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr));
                }
            } else {
                app.scr_hensu[stat_tbl[idx] + chr] += (short)num;
                a = app.scr_hensu[add_tbl[idx] + chr] + app.scr_hensu[stat_tbl[idx] + chr];
                if (a > 9999) {
                    app.scr_hensu[add_tbl[idx] + chr] = (short)(9999 - app.scr_hensu[stat_tbl[idx] + chr]);
                }
            }
            all_stat_add(app, chr, 0);
        } else {
            if (idx > 1) {
                app.scr_hensu[add_tbl[idx] + chr] = (short)lv_base_data_get(app, idx, chr, (int)app.scr_hensu[738 + chr]);
            }
        }

        // The final cap counts the bonus as well and again trims the base slot. For example, a
        // stat-1 total of 9000 + 800 + 400 = 10200 cuts the base to 9999 - 1200 = 8799.
        if (idx == 0) {
            a = sint_get2(app, app.scr_hensu, add_tbl[idx] + chr, 1123 + chr) + sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr)
                + sint_get2(app, app.scr_hensu, att_tbl[idx] + chr, 1139 + chr);
            if (a > 99999) {
                sint_set2(app, app.scr_hensu, add_tbl[idx] + chr, 1123 + chr, 99999 - 
                    (sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr) + sint_get2(app, app.scr_hensu, att_tbl[idx] + chr, 1139 + chr)));
            }
            // The value in the pair at 394 (for stat 0) or at 410 (for stat 1) is lowered to the
            // new total when it is higher; it is never raised here.
            if (sint_get2(app, app.scr_hensu, add_tbl[idx] + chr, 1123 + chr) + sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr) + 
                sint_get2(app, app.scr_hensu, att_tbl[idx] + chr, 1139 + chr) < sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr)) {
                sint_set2(app, app.scr_hensu, 394 + chr, 1115 + chr, sint_get2(app, app.scr_hensu, add_tbl[idx] + chr, 1123 + chr) + 
                    sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr) + sint_get2(app, app.scr_hensu, att_tbl[idx] + chr, 1139 + chr));
            }
        } else if (idx == 1) {
            a = app.scr_hensu[add_tbl[idx] + chr] + app.scr_hensu[stat_tbl[idx] + chr] + app.scr_hensu[att_tbl[idx] + chr];
            if (a > 9999) {
                app.scr_hensu[add_tbl[idx] + chr] = (short)(9999 - (app.scr_hensu[stat_tbl[idx] + chr] + app.scr_hensu[att_tbl[idx] + chr]));
            }
            if (app.scr_hensu[add_tbl[idx] + chr] + app.scr_hensu[stat_tbl[idx] + chr] + app.scr_hensu[att_tbl[idx] + chr] < app.scr_hensu[410 + chr]) {
                app.scr_hensu[410 + chr] = (short)(app.scr_hensu[add_tbl[idx] + chr] + app.scr_hensu[stat_tbl[idx] + chr] + app.scr_hensu[att_tbl[idx] + chr]);
            }
        } else {
            a = app.scr_hensu[add_tbl[idx] + chr] + app.scr_hensu[stat_tbl[idx] + chr] + app.scr_hensu[att_tbl[idx] + chr];
            if (a > 9999) {
                app.scr_hensu[add_tbl[idx] + chr] = (short)(9999 - (app.scr_hensu[stat_tbl[idx] + chr] + app.scr_hensu[att_tbl[idx] + chr]));
            }
        }
    }

    /// <summary>
    /// Mode 0 returns base + adjusted + bonus. Mode 2 returns the same total with all four
    /// equipment slots taken off. Any other mode returns the level base computed fresh plus the
    /// adjusted slot, with no bonus.
    /// </summary>
    private int get_stat(GameLib app, int chr, int idx, int mode) {
        int[] att_tbl = { 722, 730, 928, 936, 952, 944 };
        int[] stat_tbl = { 546, 554, 562, 570, 586, 578 };
        int[] add_tbl = { 402, 418, 474, 490, 498, 506 };
        
        if (mode == 0) {
            if (idx == 0) {
                return sint_get2(app, app.scr_hensu, add_tbl[idx] + chr, 1123 + chr) + sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr) + sint_get2(app, app.scr_hensu, att_tbl[idx] + chr, 1139 + chr);
            } else {
                return app.scr_hensu[add_tbl[idx] + chr] + app.scr_hensu[stat_tbl[idx] + chr] + app.scr_hensu[att_tbl[idx] + chr];
            }
        } else if (mode == 2) {
            // Mode 2 saves the four equipped values and the slot-0 extra value at 1694. It removes
            // each item through item_soubi_sub with 9999, which changes the character's slots
            // until they are put back below.
            int[] sb = new int[4];
            int a, b = 0;

            for (a = 0; a < 4; a++) {
                sb[a] = app.scr_hensu[soubi_idx_tbl[a] + chr];
                if (a == 0) {
                    b = app.scr_hensu[1694 + chr];
                }
                item_soubi_sub(app, a, 9999, chr, -1, 1, 1);
            }

            int c;
            if (idx == 0) {
                c = sint_get2(app, app.scr_hensu, add_tbl[idx] + chr, 1123 + chr) + sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr)
                    + sint_get2(app, app.scr_hensu, att_tbl[idx] + chr, 1139 + chr);
            } else {
                c = app.scr_hensu[add_tbl[idx] + chr] + app.scr_hensu[stat_tbl[idx] + chr] + app.scr_hensu[att_tbl[idx] + chr];
            }

            // Only slots that held a value of 0 or more are re-equipped. For slot 0, when the
            // extra value is above 0, its low byte is moved up by KEY_DIR_4 bits and merged with
            // the low 16 bits of the saved item before equipping.
            for (a = 0; a < 4; a++) {
                if (sb[a] >= 0) {
                    if (a == 0 && b > 0) {
                        sb[a] = ((b & 0xff) << KEY_DIR_4) | (sb[a] & 0xffff);
                    }
                    item_soubi_sub(app, a, sb[a], chr, -1, 1, 1);
                }
            }
            return c;
        } else {
            if (idx == 0) {
                return lv_base_data_get(app, idx, chr, (int)app.scr_hensu[738 + chr]) + sint_get2(app, app.scr_hensu, stat_tbl[idx] + chr, 1131 + chr);
            }
            return lv_base_data_get(app, idx, chr, (int)app.scr_hensu[738 + chr]) + app.scr_hensu[stat_tbl[idx] + chr];
        }
    }

    /// <summary>
    /// Picks an index for the player's current map cell from emy_ta, using the cell's enemy group
    /// or, when scr_flg[KEY_DIR_25] is 1, the group from sea_monster_group_get. It starts at the
    /// table value and makes up to that many draws. Each draw stops with a 75 percent chance, and
    /// otherwise steps the index down by one, never past 0. For example, a start of 2 stays 2 with
    /// a chance of 75 percent, ends at 1 with a chance of 25 * 75 / 100 percent, and ends at 0
    /// otherwise. It returns -1 when there is no group or the table entry is -1.
    /// </summary>
    private int haichi_kibako_idx(GameLib app) {
        int idx = -1;
        int cnt;
        int x, y, emy;
        sbyte[] emy_ta = { -1, -1, 0, 0, 0, 1, 1, 1, 2, 2,
                        4, 4, 4, 4, 4, 4, -1, -1, -1, 0,
                        0, 0, 0, 0, 1, 1, 1, 1, 1, 1,
                        2, 2, 2, 2, 2, 2, 2, 3, 3, 3,
                        4, 4, 4, -1, 0, 2 };
        x = app.gchr_x[app.plyIdx] / app.map_cel_size;
        y = app.gchr_y[app.plyIdx] / app.map_cel_size;
        emy = app.map_emy_data[x][y];
        if (emy >= 0 || app.scr_flg[KEY_DIR_25] == 1) {
            if (app.scr_flg[KEY_DIR_25] == 1) {
                emy = sea_monster_group_get(app, x, y);
            }
            sbyte t = emy_ta[emy];
            idx = t;
            int mi;
            for (mi = t, cnt = 0; cnt < mi; cnt++) {
                if (srnd(app) % 100 < 75 || idx == 0) {
                    break;
                }
                idx--;
            }
        }
        return idx;
    }

    /// <summary>
    /// Averages (level + 1) over the party slots at 269 to 274 that hold 0 or more. For example,
    /// levels 9 and 19 give (10 + 20) / 2 = 15. It returns 0 when that average reaches
    /// map_monster_lv_tbl[area], and 1 when it is below or when area is negative. The sea group
    /// replaces area when scr_flg[KEY_DIR_25] is 1.
    /// </summary>
    private int monster_lv_chk(GameLib app, int area) {
        int ans = 1;
        if (app.scr_flg[KEY_DIR_25] == 1) {
            area = sea_monster_group_get(app, app.gchr_x[app.plyIdx] / app.map_cel_size, app.gchr_y[app.plyIdx] / app.map_cel_size);
        }
        if (area >= 0) {
            int a, b = 0, c = 0;
            for (a = 0; a < 6; a++) {
                if (app.scr_hensu[269 + a] >= 0) {
                    b += app.scr_hensu[738 + app.scr_hensu[269 + a]] + 1;
                    c++;
                }
            }
            b /= c;
            if (b >= map_monster_lv_tbl[area]) {
                ans = 0;
            }
        }
        return ans;
    }

    /// <summary>
    /// Returns KEY_DIR_SC_UP for cell coordinates inside any of the four rectangles tested, and
    /// KEY_DIR_SC_DN for every other cell.
    /// </summary>
    private int sea_monster_group_get(GameLib app, int emx, int emy) {
        int emy2 = KEY_DIR_SC_DN;
        if (emx >= 92 && emx <= 118 && emy >= KEY_DIR_28 && emy <= KEY_DIR_ANA_ALL3 || 
            (emx >= 70 && emx <= 118 && emy >= KEY_DIR_ANA_ALL3 && emy <= 67 || 
            (emx >= 78 && emx <= 118 && emy >= 67 && emy <= 98 || emx >= 118 && emx <= 126 && emy >= KEY_DIR_31 && emy <= 70))) {
            emy2 = KEY_DIR_SC_UP;
        }
        return emy2;
    }

    private int abs(GameLib app, int num) {
        if (num < 0) {
            num *= -1;
        }
        return num;
    }

    /// <summary>
    /// Fixed-point product with KEY_DIR_4 fraction bits: the 64-bit product is shifted right and
    /// then narrowed to int.
    /// </summary>
    private int fixmul(GameLib app, long x, long y) {
        return (int)((x * y) >> KEY_DIR_4);
    }

    /// <summary>
    /// Fixed-point quotient with KEY_DIR_4 fraction bits: x is shifted left first so the fraction
    /// bits survive the integer division.
    /// </summary>
    private int fixdiv(GameLib app, long x, long y) {
        return (int)((x << KEY_DIR_4) / y);
    }

    /// <summary>
    /// Bit 1 of flg selects the centred variant; the other bits are ignored here.
    /// </summary>
    private void j_drawString(GameLib app, string str, int x, int y, int flg) {
        if ((flg & 1) != 0) {
            _drawStringWidthCenter(str, x, y);
        } else {
            _drawStringWidth(str, x, y);
        }
    }

    /// <summary>
    /// Splits the text at its first space and draws the two parts half a font_size above and below
    /// y, so the pair stays centred on y. Later spaces stay in the second line. Text with no space,
    /// or a space only at index 0, is drawn as one line.
    /// </summary>
    private void drawString_bunkatu(GameLib app, string str, int x, int y, int type) {
        int c;
        c = str.IndexOf(" ");
        if (c > 0) {
            string str2;
            int fSpace = 0;
            str2 = str.Substring(0, c);
            drawString_sub(app, str2, x, y - (font_size + fSpace) / 2, type);
            str2 = str.Substring(c + 1);
            drawString_sub(app, str2, x, y + (font_size + fSpace) / 2, type);
        } else {
            drawString_sub(app, str, x, y, type);
        }
    }

    /// <summary>
    /// Type bits are checked in order 2, 4, 8, and only the first one set is used. Bit 2 draws
    /// twice, one pixel apart. Bit 4 draws an outline in huti_col: four offsets when japan is set,
    /// and only the right and lower offsets otherwise. Bit 8 draws a huti-free shadow in shadow_col
    /// at +1,+1. Bit 1 centres in every case. Every variant adds app.fonty to y.
    /// </summary>
    private void drawString_sub(GameLib app, string str, int x, int y, int type) {
        int flg = 0;
        if ((type & 1) != 0) {
            flg |= 1;
        }
        if ((type & 2) != 0) {
            j_drawString(app, str, x, y + app.fonty, flg);
            j_drawString(app, str, x + 1, y + app.fonty, flg);
        } else if ((type & 4) != 0) {
            _setColor(app.huti_col);
            if (japan) {
                j_drawString(app, str, x - 2, y + app.fonty, flg);
                j_drawString(app, str, x, y + app.fonty - 2, flg);
                j_drawString(app, str, x + 2, y + app.fonty, flg);
                j_drawString(app, str, x, y + app.fonty + 2, flg);
            } else {
                j_drawString(app, str, x + 2, y + app.fonty, flg);
                j_drawString(app, str, x, y + app.fonty + 2, flg);
            }
            // Restores shared_data.now_col before the main pass, so the text itself is drawn in
            // the caller's colour and not the outline or shadow colour.
            __setColor(app, shared_data.now_col);
            j_drawString(app, str, x, y + app.fonty, flg);
        } else if ((type & 8) != 0) {
            _setColor(app.shadow_col);
            j_drawString(app, str, x + 1, y + 1 + app.fonty, flg);
            __setColor(app, shared_data.now_col);
            j_drawString(app, str, x, y + app.fonty, flg);
        } else {
            j_drawString(app, str, x, y + app.fonty, flg);
        }
    }

    /// <summary>
    /// Uses the same cell-to-sheet arithmetic as id_drawImageNum but writes through
    /// drawAtPointMapBuff_Write.
    /// </summary>
    private void drawImageNum(GameLib app, int idx, int x, int y) {
        if (idx >= SYS_KEY_BUTTON_ON) {
            return;
        }
        int gx = (idx % app.map_cel_line_x) * app.map_cel_size;
        int gy = (idx / app.map_cel_line_x) * app.map_cel_size;
        drawAtPointMapBuff_Write(shared_data.map_write_texture, x, y, gx, gy, app.map_cel_size, app.map_cel_size, 1);
    }

    private void _drawImageNum(GameLib app, int idx, int x, int y) {
        java__drawImageNum(idx, x, y);
    }

    /// <summary>
    /// Draws into the box of half-sizes rx and ry around x, y, with rounding as large as the box so
    /// the rounded corners meet in an ellipse.
    /// </summary>
    private void fillCircle(GameLib app, int x, int y, int rx, int ry) {
        fillRoundRect(x - rx, y - ry, rx * 2, ry * 2, rx * 2, ry * 2);
    }

    private void drawCircle(GameLib app, int x, int y, int rx, int ry) {
        drawRoundRect(x - rx, y - ry, rx * 2, ry * 2, rx * 2, ry * 2);
    }

    /// <summary>
    /// Fills sy rows in bands of sy / dankai rows, at least 1. Each band is coloured by
    /// interpolating each 8-bit channel at offset i / (sy - 1); red is read and written with the
    /// KEY_DIR_4 shift, green with 8 and blue with none. For example, sy 100 with dankai 10 gives
    /// ten 10-row bands, the last at 90 / 99 of the way to col2. Math.Min clips the last band to
    /// y2.
    /// </summary>
    private void fillRectGradationY(GameLib app, int x1, int y1, int sx, int sy, int col, int col2, int dankai) {
        int y2, d;
        int col_r = (col >> KEY_DIR_4) & 0xff, col_g = (col >> 8) & 0xff, col_b = col & 0xff;
        int col2_r = (col2 >> KEY_DIR_4) & 0xff, col2_g = (col2 >> 8) & 0xff, col2_b = col2 & 0xff;
        y2 = y1 + sy;
        d = sy / dankai;
        if (d < 1) {
            d = 1;
        }
        for(int i = 0; (y1 < y2); y1 += d, i += d){
            int col_r2 = col_r + (col2_r - col_r) * i / (sy - 1);
            int col_g2 = col_g + (col2_g - col_g) * i / (sy - 1);
            int col_b2 = col_b + (col2_b - col_b) * i / (sy - 1);
            __setColor(app, (col_r2 << KEY_DIR_4) + (col_g2 << 8) + col_b2);
            _fillRect(x1, y1, sx, Math.Min(d, y2 - y1));
        }
    }

    /// <summary>
    /// alpha_mode 0 maps to blend flag 1 and mode 1 to flag 2; every other mode uses flag 3. The
    /// rectangle, angled rectangle, triangle and textured wrappers below follow the same mapping.
    /// </summary>
    private void fillRectHalf(GameLib app, int x, int y, int z, int wh, int ht, int color) {
        if (shared_data.alpha_mode == 0) {
            fillRectPoly(x, y, z, wh, ht, color, 1);
        } else if (shared_data.alpha_mode == 1) {
            fillRectPoly(x, y, z, wh, ht, color, 2);
        } else {
            fillRectPoly(x, y, z, wh, ht, color, 3);
        }
    }

    private void fillRectHalfAng(GameLib app, int x, int y, int z, int wh, int ht, int color, int ang) {
        if (shared_data.alpha_mode == 0) {
            fillRectPolyAng(x, y, z, wh, ht, color, 1, ang);
        } else if (shared_data.alpha_mode == 1) {
            fillRectPolyAng(x, y, z, wh, ht, color, 2, ang);
        } else {
            fillRectPolyAng(x, y, z, wh, ht, color, 3, ang);
        }
    }

    /// <summary>
    /// Wraps the single colour in a one-entry array, because drawPoly_col takes a colour table and
    /// its length.
    /// </summary>
    private void fillRectPoly(int x, int y, int z, int wh, int ht, int color, int flg) {
        int[] col = { color };
        drawPoly_col(x, y, wh, ht, 0, col, col.Length, flg);
    }

    private void fillTriangleHalf(GameLib app, int x1, int y1, int x2, int y2, int x3, int y3, int z, int color) {
        if (shared_data.alpha_mode == 0) {
            fillTrianglePoly(x1, y1, x2, y2, x3, y3, z, color, 1);
        } else if (shared_data.alpha_mode == 1) {
            fillTrianglePoly(x1, y1, x2, y2, x3, y3, z, color, 2);
        } else {
            fillTrianglePoly(x1, y1, x2, y2, x3, y3, z, color, 3);
        }
    }

    private void fillTrianglePoly(int x1, int y1, int x2, int y2, int x3, int y3, int z, int color, int flg) {
        int[] col = { color };
        int[] p_tbl = { x1, y1, x2, y2, x3, y3 };
        drawTriangle_col(p_tbl, p_tbl.Length, 0, col, col.Length, flg);
    }

    /// <summary>
    /// Looks up the texture for an image through app.all_idx and draws the image at its stored
    /// pattern rectangle.
    /// </summary>
    private void drawTex3D(GameLib app, int img_idx, int x, int y, int z, int alpha_flg, int size) {
        drawTex3D_img(app, app.all_idx[img_idx], img_idx, x, y, z, alpha_flg, size);
    }

    private void drawTex3D_img(GameLib app, int tex_idx, int img_idx, int x, int y, int z, int alpha_flg, int size) {
        drawTex3D_img_sub(app, tex_idx, img_idx, x, y, z, alpha_flg, size, 0, 0, 0, 0);
    }

    private void drawTex3D_img_sub(GameLib app, int tex_idx, int img_idx, int x, int y, int z, int alpha_flg, int size, int cx, int cy, int cw, int ch) {
        // app.all_ptn holds four entries per image, read as x, y, width and height, each masked to
        // its low 16 bits. i3d_flush runs after each draw, and nothing is drawn when the texture
        // index is negative or not loaded.
        int i = img_idx * 4;

        if (tex_idx >= 0 && app.texture_load_flg[tex_idx]) {
            int tx = x;
            int ty = y;
            drawTex_base(app, tex_idx, tx, ty, z, alpha_flg, app.all_ptn[i] & 0xffff, app.all_ptn[i + 1] & 0xffff, app.all_ptn[i + 2] & 0xffff, app.all_ptn[i + 3] & 0xffff, size);
            i3d_flush(app);
        }
    }

    /// <summary>
    /// Uses the whole texture at app.draw_tex_scale. A nonzero center_flg moves x and y back by
    /// half the texture size. clip_flg 2 skips i3d_flush so the caller can flush later.
    /// </summary>
    private void drawTex(GameLib app, int tex_idx, int x, int y, int alpha_flg, int center_flg, int clip_flg) {
        if (tex_idx >= 0 && app.texture_load_flg[tex_idx]) {
            int wh = app._tex_size[tex_idx][0];
            int ht = app._tex_size[tex_idx][1];

            if (center_flg != 0) {
                x -= wh / 2;
                y -= ht / 2;
            }
            drawTex_base(app, tex_idx, x, y, 0, alpha_flg, 0, 0, wh, ht, app.draw_tex_scale);
            if (clip_flg != 2) {
                i3d_flush(app);
            }
        }
    }

    /// <summary>
    /// cut_tbl holds source x, y, width and height. Centring uses the cut size and not the texture
    /// size, and the scale is fixed at 100.
    /// </summary>
    private void drawTex_cut(GameLib app, int tex_idx, int x, int y, int alpha_flg, int center_flg, int clip_flg, int[] cut_tbl) {
        if (tex_idx >= 0 && app.texture_load_flg[tex_idx]) {
            if (center_flg != 0) {
                x -= cut_tbl[2] / 2;
                y -= cut_tbl[3] / 2;
            }
            drawTex_base(app, tex_idx, x, y, 0, alpha_flg, cut_tbl[0], cut_tbl[1], cut_tbl[2], cut_tbl[3], 100);
            i3d_flush(app);
        }
    }

    private void drawTex_base(GameLib app, int tex_idx, int x, int y, int z, int alpha_flg, int cut_x, int cut_y, int cut_wh, int cut_ht, int size) {
    }

    /// <summary>
    /// An angle or flip sends the draw to drawTexPolyAng; with neither it goes to drawTexPoly. In
    /// both cases the blend flag comes from alpha_mode.
    /// </summary>
    private void drawTexHalf(GameLib app, int tex, int x, int y, int z, int w, int h, int tx, int ty, int tw, int th, int ang, int hanten) {
        if (ang == 0 && hanten == 0) {
            if (shared_data.alpha_mode == 0) {
                drawTexPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 1);
            } else if (shared_data.alpha_mode == 1) {
                drawTexPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 2);
            } else {
                drawTexPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 3);
            }
        } else {
            if (shared_data.alpha_mode == 0) {
                drawTexPolyAng(app, tex, x, y, z, w, h, tx, ty, tw, th, 1, ang, hanten);
            } else if (shared_data.alpha_mode == 1) {
                drawTexPolyAng(app, tex, x, y, z, w, h, tx, ty, tw, th, 2, ang, hanten);
            } else {
                drawTexPolyAng(app, tex, x, y, z, w, h, tx, ty, tw, th, 3, ang, hanten);
            }
        }
    }

    private void drawTexNorHalf(GameLib app, int tex, int x, int y, int z, int w, int h, int tx, int ty, int tw, int th) {
        if (shared_data.alpha_mode == 0) {
            drawTexNorPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 1);
        } else if (shared_data.alpha_mode == 1) {
            drawTexNorPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 2);
        } else {
            drawTexNorPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 3);
        }
    }

    private void drawTexPoly(GameLib app, int tex, int x, int y, int z, int w, int h, int tx, int ty, int tw, int th, int flg) {
    }

    private void drawTexPolyAng(GameLib app, int tex, int x, int y, int z, int w, int h, int tx, int ty, int tw, int th, int flg, int ang, int hanten) {
    }

    private void drawTexNorPoly(GameLib app, int tex, int x, int y, int z, int w, int h, int tx, int ty, int tw, int th, int flg)
    {
    }
}
