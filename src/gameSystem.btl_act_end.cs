/*
 * Applies the queued damage and recovery entries at the end of a battle action, then picks a
 * follow-up target and updates each living character's idle motion. It also clears per-action
 * flags, draws the timed burst button, rolls the chance of a 'stan' and the burst combo length,
 * picks and awards chest contents, and resets status counters. btl_act_end drains req_dam_tbl and
 * zeroes dam_req_idx_max and stan_chk_dam_idx. skl_stan_chk_sub reads that same queue
 * incrementally through stan_chk_dam_idx, and skl_stan_chk sets bcombo_num_max, which gates
 * whether btl_act_end applies the queue. get_kibako_item_set stores the chest result in
 * takara_item_idx, and get_takara_set reads it.
 */
using System;
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Chest loot rows, indexed by enemy number minus 125; each row is read as pairs of (item
    /// index, weight), and the weights are summed against a roll in 0..999.
    /// </summary>
    private Int16[][] takara_tbl;
    /// <summary>
    /// Percent chance, per chest row, that the chest holds anything at all.
    /// </summary>
    private Int16[] kara_percent;
    /// <summary>
    /// Maps the index drawn in get_kibako_item_set to an offset that is added to 70 to form a
    /// weapon item index.
    /// </summary>
    private int[] wep_atk_upper_idx;
    /// <summary>
    /// Exclusive upper bound, per chest row, for the weapon index drawn in get_kibako_item_set.
    /// </summary>
    private int[] wep_takara_max;
    /// <summary>
    /// In skl_stan_chk, the parameter named tag_idx hides this field.
    /// </summary>
    private int[] tag_idx;

    /// <summary>
    /// Sets btl_pha to 5, applies the queue unless a burst combo is still running, then, unless
    /// mode is 1, clears the actor's per-action flags; it always ends by raising ply_stat_draw_flg.
    /// </summary>
    private void btl_act_end(gameSystem.GameLib app, int mode)
    {
        int a;
        int b = -1;
        sbyte c = 0;
        app.btl_pha = 5;
        // The queue is applied only once the burst combo has used all its hits, or when no combo
        // player is active, so combo hits stay queued until the last one.
        if (app.bcombo_num_idx >= app.bcombo_num_max || !app.bcombo_ply_flg)
        {
            a = 0;
            // Scans all 180 slots. A slot is in use when column 0 (the target index) is not -1,
            // column 2 holds a kind code, and req_dam_tbl_num holds a signed amount that is added
            // to HP, so a negative amount is a loss.
            for (; a < 180; a++)
            {
                if (app.req_dam_tbl[a][0] != -1)
                {
                    // HP and SP kinds apply only to targets with HP above 0 and without flag bit
                    // 131072, which get_takara_set also sets. Kind KEY_DIR_6 goes to the else-if
                    // below and bypasses both tests.
                    if (app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] > 0 && (app.btl_chr_flg[(int)app.req_dam_tbl[a][0]] & 131072) == 0 && app.req_dam_tbl[a][2] != KEY_DIR_6)
                    {
                        // Kinds 1 and 10 change SP; every other kind changes HP.
                        if (app.req_dam_tbl[a][2] != 1 && app.req_dam_tbl[a][2] != 10)
                        {
                            // The sum is clamped to 0..max. For example, HP 50 with amount -70
                            // gives -20, which becomes 0 and reaches the death check below.
                            app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] += app.req_dam_tbl_num[a];
                            if (app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] > app.btl_chr_hp_max[(int)app.req_dam_tbl[a][0]])
                            {
                                app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] = app.btl_chr_hp_max[(int)app.req_dam_tbl[a][0]];
                            }
                            if (app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] < 0)
                            {
                                app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] = 0;
                            }
                            // Enemy slots start at btl_ply_max, so the target index minus
                            // btl_ply_max is the enemy slot. While scr_hensu[317] is 101, or for
                            // enemy numbers 162 to 165, HP is refilled to max after every entry.
                            if (app.req_dam_tbl[a][0] >= app.btl_ply_max)
                            {
                                if (app.scr_hensu[317] == 101 || app.btl_emy_no[app.req_dam_tbl[a][0] - app.btl_ply_max] == 162 || app.btl_emy_no[app.req_dam_tbl[a][0] - app.btl_ply_max] == 163 || app.btl_emy_no[app.req_dam_tbl[a][0] - app.btl_ply_max] == 164 || app.btl_emy_no[app.req_dam_tbl[a][0] - app.btl_ply_max] == 165)
                                {
                                    app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] = app.btl_chr_hp_max[(int)app.req_dam_tbl[a][0]];
                                }
                            }
                            // Only losses run the status resets, the facing reset and the chest
                            // check.
                            if (app.req_dam_tbl_num[a] < 0)
                            {
                                if ((app.other_flg & USER_KEY_BUTTON_MAX) == 0)
                                {
                                    if ((app.btl_chr_flg[(int)app.req_dam_tbl[a][0]] & 262144) == 0)
                                    {
                                        // With 2048, btl_statu_reset clears counter 4, and with
                                        // 8192 it clears counter 5. Each reset is skipped when the
                                        // target has flag bit 262144 or 65536 respectively.
                                        btl_statu_reset(app, app.req_dam_tbl[a][0], 2048);
                                    }
                                    if ((app.btl_chr_flg[(int)app.req_dam_tbl[a][0]] & 65536) == 0)
                                    {
                                        btl_statu_reset(app, app.req_dam_tbl[a][0], 8192);
                                    }
                                    // Turns a target back to vector 0 by rotating its model 180
                                    // degrees about Y. Party models are found through
                                    // scr_hensu[269 + index], and enemy models at 8 plus the enemy
                                    // slot; the motion loop below uses the same mapping.
                                    if ((app.btl_chr_flg[(int)app.req_dam_tbl[a][0]] & 32768) == 0 && app.btl_chr_hp_write[(int)app.req_dam_tbl[a][0]] > 0 && app.btl_chr_vector[(int)app.req_dam_tbl[a][0]] != 0)
                                    {
                                        app.btl_chr_vector[(int)app.req_dam_tbl[a][0]] = 0;
                                        if (app.req_dam_tbl[a][0] < app.btl_ply_max)
                                        {
                                            M_postRotate2(0 + app.scr_hensu[269 + app.req_dam_tbl[a][0]], 0f, 180f, 0f);
                                        }
                                        else
                                        {
                                            M_postRotate2(8 + app.req_dam_tbl[a][0] - app.btl_ply_max, 0f, 180f, 0f);
                                        }
                                    }
                                }
                                // Kind 8 skips this block, and further down it also leaves the
                                // target at 1 HP instead of dying.
                                if (app.req_dam_tbl[a][2] != 8)
                                {
                                    // -513 clears flag2 bit 512 and -5 clears flag bit 4. A party
                                    // member's effect object is destroyed, its slot is nulled so
                                    // it is not destroyed twice, and a resource unload is
                                    // requested.
                                    if ((app.btl_chr_flg2[(int)app.req_dam_tbl[a][0]] & SYS_KEY_BUTTON_OFF) != 0)
                                    {
                                        app.btl_chr_flg2[(int)app.req_dam_tbl[a][0]] &= -513;
                                        app.btl_chr_flg[(int)app.req_dam_tbl[a][0]] &= -5;
                                        if (app.req_dam_tbl[a][0] < app.btl_ply_max && app.btl_efe_obj_id[(int)app.scr_hensu[269 + app.req_dam_tbl[a][0]]] != null)
                                        {
                                            UnityEngine.Object.Destroy(app.btl_efe_obj_id[(int)app.scr_hensu[269 + app.req_dam_tbl[a][0]]]);
                                            app.btl_efe_obj_id[(int)app.scr_hensu[269 + app.req_dam_tbl[a][0]]] = null;
                                            GSYS.res_unload_req_flg = 1;
                                        }
                                    }
                                    // An enemy whose monster_dat_tbl column KEY_DIR_7 has the
                                    // SYS_KEY_BUTTON_ON bit is passed to hako_break_chk on a loss,
                                    // until takara_op_end is set.
                                    if (app.req_dam_tbl[a][0] >= app.btl_ply_max && (app.monster_dat_tbl[app.req_dam_tbl[a][0] - app.btl_ply_max][KEY_DIR_7] & SYS_KEY_BUTTON_ON) != 0 && !app.takara_op_end)
                                    {
                                        hako_break_chk(app, app.req_dam_tbl[a][0]);
                                    }
                                }
                            }
                            // hp_write mirrors the applied HP, and the motion loop below tests it.
                            app.btl_chr_hp_write[(int)app.req_dam_tbl[a][0]] = app.btl_chr_hp[(int)app.req_dam_tbl[a][0]];
                        }
                        else
                        {
                            // SP is clamped to 0..sp_max, and sp_write mirrors the result.
                            app.btl_chr_sp[(int)app.req_dam_tbl[a][0]] += app.req_dam_tbl_num[a];
                            if (app.btl_chr_sp[(int)app.req_dam_tbl[a][0]] > app.btl_chr_sp_max[(int)app.req_dam_tbl[a][0]])
                            {
                                app.btl_chr_sp[(int)app.req_dam_tbl[a][0]] = app.btl_chr_sp_max[(int)app.req_dam_tbl[a][0]];
                            }
                            if (app.btl_chr_sp[(int)app.req_dam_tbl[a][0]] < 0)
                            {
                                app.btl_chr_sp[(int)app.req_dam_tbl[a][0]] = 0;
                            }
                            app.btl_chr_sp_write[(int)app.req_dam_tbl[a][0]] = app.btl_chr_sp[(int)app.req_dam_tbl[a][0]];
                        }
                        // This runs after SP entries too, so a target already at 0 HP is handled
                        // here. A nonzero non_death_chk result leaves it at 1 HP; otherwise
                        // btl_death_set is called.
                        if (app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] <= 0)
                        {
                            if (app.req_dam_tbl[a][2] == 8)
                            {
                                app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] = 1;
                                app.btl_chr_hp_write[(int)app.req_dam_tbl[a][0]] = 1;
                            }
                            else if (non_death_chk(app, app.req_dam_tbl[a][0]) != 0)
                            {
                                app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] = 1;
                                app.btl_chr_hp_write[(int)app.req_dam_tbl[a][0]] = 1;
                            }
                            else
                            {
                                btl_death_set(app, app.req_dam_tbl[a][0], 0);
                            }
                        }
                        if (app.req_dam_tbl[a][0] < app.btl_ply_max)
                        {
                            // For party members, the HP goes to sint_set2 with scr_hensu offsets
                            // 394 and 1115 plus the member's slot, and the SP, cast to short, is
                            // stored at 410 plus the slot.
                            sint_set2(app, app.scr_hensu, 394 + app.scr_hensu[269 + app.req_dam_tbl[a][0]], 1115 + app.scr_hensu[269 + app.req_dam_tbl[a][0]], app.btl_chr_hp[(int)app.req_dam_tbl[a][0]]);
                            app.scr_hensu[410 + app.scr_hensu[269 + app.req_dam_tbl[a][0]]] = (short)app.btl_chr_sp[(int)app.req_dam_tbl[a][0]];
                        }
                    }
                    else if (app.req_dam_tbl[a][2] == KEY_DIR_6)
                    {
                        // Kind KEY_DIR_6 only adds SP with a floor of 0; there is no sp_max cap
                        // and no death check.
                        app.btl_chr_sp[(int)app.req_dam_tbl[a][0]] += app.req_dam_tbl_num[a];
                        if (app.btl_chr_sp[(int)app.req_dam_tbl[a][0]] < 0)
                        {
                            app.btl_chr_sp[(int)app.req_dam_tbl[a][0]] = 0;
                        }
                        if (app.req_dam_tbl[a][0] < app.btl_ply_max)
                        {
                            app.scr_hensu[410 + app.scr_hensu[269 + app.req_dam_tbl[a][0]]] = (short)app.btl_chr_sp[(int)app.req_dam_tbl[a][0]];
                        }
                    }
                    // Kinds 2 and 6 take part in choosing the follow-up target b, except when
                    // btl_com_dat is 9. c tracks the choice: 0 means none yet, 1 means chosen, and
                    // 2 means chosen by the stat and equipment test. A choice with c of 1 can
                    // still be replaced by that later test.
                    if (app.req_dam_tbl[a][2] == 2 || app.req_dam_tbl[a][2] == 6)
                    {
                        if (app.btl_com_dat != 9)
                        {
                            // The attacker (btl_act_que_tbl[0]) and the target must be on opposite
                            // sides, unless atk_tuigeki_flg is set.
                            if (app.btl_act_que_tbl[0] < app.btl_ply_max && app.req_dam_tbl[a][0] >= app.btl_ply_max || (app.btl_act_que_tbl[0] >= app.btl_ply_max && app.req_dam_tbl[a][0] < app.btl_ply_max || app.atk_tuigeki_flg))
                            {
                                if (atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], -1) != 0)
                                {
                                    // A follow-up carried over from an earlier call takes
                                    // priority: keep_tuigeki_idx is used once and the carry flag
                                    // is cleared.
                                    if (c == 0 && app.atk_tuigeki_flg)
                                    {
                                        b = (int)app.keep_tuigeki_idx;
                                        app.other_flg &= -33;
                                        c = 1;
                                        app.atk_tuigeki_flg = false;
                                    }
                                    else if (app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] <= 0 || (app.btl_chr_flg[(int)app.req_dam_tbl[a][0]] & 131072) != 0)
                                    {
                                        // The first defeated or flagged target becomes b. Every
                                        // such target overwrites keep_tuigeki_idx and sets
                                        // atk_tuigeki_flg, so the last one is carried to the next
                                        // call.
                                        if (c == 0)
                                        {
                                            b = (int)app.req_dam_tbl[a][0];
                                            app.other_flg &= -33;
                                            c = 1;
                                        }
                                        app.keep_tuigeki_idx = (sbyte)app.req_dam_tbl[a][0];
                                        app.atk_tuigeki_flg = true;
                                    }
                                    else if (c != 2 && (app.other_flg & 8) == 0 && (app.btl_chr_stat[(int)app.req_dam_tbl[a][0]] & 3328) == 0)
                                    {
                                        // A living target with stat bit 16384, or with equipment
                                        // 209 or 210, becomes b and Attack_Target, provided stat
                                        // bits 3328 and other_flg bit 8 are clear.
                                        if ((app.btl_chr_stat[(int)app.req_dam_tbl[a][0]] & 16384) != 0 || chr_soubi_chk(app, app.req_dam_tbl[a][0], 209) != 0 || chr_soubi_chk(app, app.req_dam_tbl[a][0], 210) != 0)
                                        {
                                            b = (int)app.req_dam_tbl[a][0];
                                            app.Attack_Target = (short)b;
                                            app.other_flg &= -33;
                                            c = 2;
                                        }
                                    }
                                }
                                else if (c == 0)
                                {
                                    // When atk_hani_chg_soubi_chk returns 0, the first qualifying
                                    // entry is simply taken.
                                    b = (int)app.req_dam_tbl[a][0];
                                    app.other_flg &= -33;
                                    c = 1;
                                }
                            }
                        }
                    }
                    // Every used slot is emptied after processing, whichever branch it took.
                    app.req_dam_tbl[a][0] = -1;
                    app.req_dam_tbl[a][1] = 0;
                    app.req_dam_tbl_num[a] = 0;
                    app.req_dam_tbl[a][2] = 0;
                }
            }
            app.dam_req_idx_max = 0;
            // Resetting to -1 makes the next skl_stan_chk_sub scan start again from slot 0.
            app.stan_chk_dam_idx = -1;
            if (b != -1)
            {
                // The follow-up check runs once, with the single target chosen above.
                btl_tuigeki_chk(app, b);
            }
            a = 0;
            // For each character whose displayed HP is above 0, switches between the normal and
            // weak idle motions. Weak means stat bits 7936 are set or HP is below max/5 using
            // integer division; for example, max 250 gives a threshold of 50, so HP 49 is weak.
            for (; a < app.btl_chr_max; a++)
            {
                if (app.btl_chr_hp_write[a] > 0)
                {
                    if (a < app.btl_ply_max)
                    {
                        if ((int)this.cobj_ani_type[0 + app.scr_hensu[269 + a]] == motion_chg_chk(app, a, 1))
                        {
                            if ((app.btl_chr_stat[a] & 7936) != 0 || app.btl_chr_hp[a] < app.btl_chr_hp_max[a] / 5)
                            {
                                btl_animation_req(app.scr_hensu[269 + a], 14, 0.05f, 1);
                                btl_animation_req(app.scr_hensu[269 + a], KEY_DIR_3, 0f, 2);
                                obj_ani_end_set(app, motion_chg_chk(app, a, 1), 0 + app.scr_hensu[269 + a], 0);
                            }
                        }
                        if ((int)this.cobj_ani_type[0 + app.scr_hensu[269 + a]] == KEY_DIR_3 && (app.btl_chr_stat[a] & 7936) == 0 && app.btl_chr_hp[a] >= app.btl_chr_hp_max[a] / 5)
                        {
                            btl_animation_req(app.scr_hensu[269 + a], KEY_DIR_4, 0f, 1);
                            btl_animation_req(app.scr_hensu[269 + a], motion_chg_chk(app, a, 1), 0f, 2);
                            obj_ani_end_set(app, KEY_DIR_3, 0 + app.scr_hensu[269 + a], 0);
                        }
                    }
                    else if ((int)this.cobj_ani_type[8 + (a - app.btl_ply_max)] == 1)
                    {
                        if ((app.btl_chr_stat[a] & 7936) != 0 || app.btl_chr_hp[a] < app.btl_chr_hp_max[a] / 5)
                        {
                            btl_emy_animation_req(a - app.btl_ply_max, 7, 0.05f, 1);
                            btl_emy_animation_req(a - app.btl_ply_max, 2, 0f, 2);
                            obj_ani_end_set(app, 1, 8 + (a - app.btl_ply_max), 0);
                        }
                    }
                    else if ((int)this.cobj_ani_type[8 + (a - app.btl_ply_max)] == 2 && (app.btl_chr_stat[a] & 7936) == 0 && app.btl_chr_hp[a] >= app.btl_chr_hp_max[a] / 5)
                    {
                        btl_emy_animation_req(a - app.btl_ply_max, 8, 0f, 1);
                        btl_emy_animation_req(a - app.btl_ply_max, 1, 0f, 2);
                        obj_ani_end_set(app, 2, 8 + (a - app.btl_ply_max), 0);
                    }
                }
            }
        }
        // Flag cleanup is skipped for mode 1, and it also needs btl_pha to still be the 5 set at
        // the top.
        if (mode != 1 && app.btl_pha == 5)
        {
            if ((app.other_flg & KEY_DIR_4) == 0)
            {
                app.btl_chr_flg[(int)app.btl_act_que_tbl[0]] &= -5;
                app.btl_chr_flg2[(int)app.btl_act_que_tbl[0]] &= -513;
            }
            a = 0;
            for (; a < app.btl_chr_max; a++)
            {
                // -268435459 clears flag bits 2 and 268435456, -524289 clears flag2 bit 524288,
                // and -257 clears other_flg bit 256. These bits are cleared on every character.
                app.btl_chr_flg[a] &= -268435459;
                app.btl_chr_flg2[a] &= -524289;
            }
            app.other_flg &= -257;
            nor_atk_flg_reset(app);
            // Same combo condition as the top; while a combo continues, the queue length is kept.
            if (app.bcombo_num_idx >= app.bcombo_num_max || !app.bcombo_ply_flg)
            {
                app.dam_req_idx_max = 0;
            }
            app.boss_ring_roll_num2 = 1f;
        }
        app.ply_stat_draw_flg = 1;
    }

    /// <summary>
    /// Draws nothing once stan_button_draw_time is 0. Each call first counts stan_button_ani_time
    /// down to 0, then counts stan_button_draw_time down.
    /// </summary>
    private void btl_burst_button_draw(gameSystem.GameLib app, int x, int y)
    {
        if (app.stan_button_draw_time != 0)
        {
            float a;
            int b = 16711680;
            int c = 16776960;
            int d;
            // b and c are split into three 8-bit components and rebuilt with the same shifts for
            // the two circle colours.
            int e = b >> KEY_DIR_4 & 255;
            int f;
            int g = b >> 8 & 255;
            int h;
            int i = b & 255;
            d = c >> KEY_DIR_4 & 255;
            f = c >> 8 & 255;
            h = c & 255;
            // The drawn arc runs from 360 - a to 360 with a = draw_time * 5. For example, a
            // draw_time of 72 gives a full circle, and the arc shrinks as the timer falls.
            a = (float)app.stan_button_draw_time * 5f;
            fillCirclePoly2(68 - app.stan_button_ani_time * KEY_DIR_8, 68 - app.stan_button_ani_time * KEY_DIR_8, x + 71, y + 71, 0, (d << KEY_DIR_4) + (f << 8) + h, (e << KEY_DIR_4) + (g << 8) + i, 360f - a, 360f, 0);
            int p = get_ptn_width(app, 160);
            int r = get_ptn_height(app, 160);
            // Pattern 160 or 161 alternates with sysTim bit 2. The scale is 100 - ani_time *
            // KEY_DIR_20 percent, and the offset centres the shrunken sprite; for example, width
            // 100 at 60 percent gives an offset of 20.
            draw_ptn_sub(app, 160 + ((app.sysTim & 4) >> 2), x + (p - p * (100 - app.stan_button_ani_time * KEY_DIR_20) / 100) / 2, y + (r - r * (100 - app.stan_button_ani_time * KEY_DIR_20) / 100) / 2, 100 - app.stan_button_ani_time * KEY_DIR_20, 100 - app.stan_button_ani_time * KEY_DIR_20, 0);
            // Registers a key area covering the whole screen.
            sys_key_req(KEY_DIR_1, -this.screen_ofx, -this.screen_ofy, this.screen_width, this.screen_height, 1, 2);
            if (app.stan_button_ani_time == 0)
            {
                app.stan_button_draw_time--;
            }
            else
            {
                app.stan_button_ani_time--;
            }
        }
    }

    /// <summary>
    /// Returns nonzero when a 'stan' triggers. With no combo player, the call scans only the queue
    /// entries added since the last scan. While a combo is running, it returns 1 until
    /// bcombo_num_idx reaches bcombo_num_max.
    /// </summary>
    private int skl_stan_chk_sub(gameSystem.GameLib app)
    {
        int a;
        int b = 0;
        if (!app.bcombo_ply_flg)
        {
            a = 0;
            for (; a < KEY_DIR_0; a++)
            {
                // stan_chk_flg is cleared on every call, but stan_chk_dam_idx is not, so a target
                // may be checked again in a later call.
                app.stan_chk_flg[a] = 0;
            }
            if (this.skill_data_tbl[app.skillIdxSta][8] != 70 && this.skill_data_tbl[app.skillIdxSta][8] != 167 && !app.ev_atk_flg && (app.btl_chr_stat[(int)app.btl_act_que_tbl[0]] & 3072) == 0 && (app.btl_chr_flg2[(int)app.btl_act_que_tbl[0]] & 1074792704) == 0)
            {
                // Only losses to living targets, excluding SP kinds 1 and 10, are tested. Once b
                // is nonzero no further entry is tested, but the index still advances to
                // dam_req_idx_max.
                a = app.stan_chk_dam_idx + 1;
                while (a < app.dam_req_idx_max)
                {
                    if (app.req_dam_tbl[a][0] != -1 && app.btl_chr_hp[(int)app.req_dam_tbl[a][0]] > 0 && app.req_dam_tbl[a][2] != 1 && app.req_dam_tbl[a][2] != 10 && app.req_dam_tbl_num[a] < 0 && b == 0 && app.stan_chk_flg[(int)app.req_dam_tbl[a][0]] == 0)
                    {
                        // The loss is passed as a positive amount.
                        b = this.skl_stan_chk(app, app.skillIdxSta, (int)app.req_dam_tbl[a][0], (int)app.req_dam_tbl_num[a] * -1);
                        if (b != 0)
                        {
                            efe_pos_set(app, (int)app.req_dam_tbl[a][0], 0);
                            app.battle_efe_idx = (short)effect_request(11, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], (int)app.req_dam_tbl[a][0] + 1, 0, btl_efe_size_get(app, (int)app.req_dam_tbl[a][0]), tag_pos_vec_get(app, (int)app.req_dam_tbl[a][0]), tag_pos_vec_get(app, (int)app.req_dam_tbl[a][0]));
                            // On success, effect 11 is played on the target, and the actor's skill
                            // target is set to it.
                            app.btl_chr_skill_tag[(int)app.btl_act_que_tbl[0]] = (sbyte)app.req_dam_tbl[a][0];
                        }
                        app.stan_chk_flg[(int)app.req_dam_tbl[a][0]] = 1;
                    }
                    app.stan_chk_dam_idx = (short)a;
                    a++;
                }
            }
        }
        else if (app.bcombo_num_idx != app.bcombo_num_max)
        {
            b = 1;
        }
        return b;
    }

    /// <summary>
    /// Rolls the chance of a 'stan' against tag_idx and sets the burst combo length. The skl
    /// parameter is not read; the skill row comes from app.skillIdxSta.
    /// </summary>
    private int skl_stan_chk(gameSystem.GameLib app, int skl, int tag_idx, int dam)
    {
        int a = 0;
        if (app.btl_com_dat == 9 || app.btl_com_dat == 2)
        {
            // Only for btl_com_dat 2 or 9, with the actor and target on opposite sides, and with
            // skill column 2 not 9 or 10.
            if (chr_grp_chk(app, (int)app.btl_act_que_tbl[0], tag_idx) == 0 && this.skill_data_tbl[app.skillIdxSta][2] != 10 && this.skill_data_tbl[app.skillIdxSta][2] != 9)
            {
                int b;
                int c;
                int[] d = new int[]
                {
                    KEY_DIR_18,
                    60,
                    100
                };
                int e;
                int f;
                if ((int)app.dam_draw_num <= 1)
                {
                    // The chance is based on the damage as a percentage of max HP, using integer
                    // division. For example, damage 500 against max 1000 gives 500/10*100/1000 =
                    // 5, which is then capped at KEY_DIR_8.
                    b = dam / 10 * 100 / (int)app.btl_chr_hp_max[tag_idx];
                    if (b > KEY_DIR_8)
                    {
                        b = KEY_DIR_8;
                    }
                }
                else
                {
                    b = dam / KEY_DIR_8 * 100 / (int)app.btl_chr_hp_max[tag_idx];
                    if (b > 10)
                    {
                        b = 10;
                    }
                }
                if (this.skill_data_tbl[app.skillIdxSta][9] == 211)
                {
                    b += (int)this.skill_data_tbl[app.skillIdxSta][11];
                }
                if ((app.btl_chr_flg3[(int)app.btl_act_que_tbl[0]] & 65536) != 0)
                {
                    b += 10;
                }
                // chr_soubi_chk results scale these two bonuses, for equipment 225 and 244.
                b += KEY_DIR_13 * chr_soubi_chk(app, (int)app.btl_act_que_tbl[0], 225);
                b += KEY_DIR_ANA_ALL * chr_soubi_chk(app, (int)app.btl_act_que_tbl[0], 244);
                // The chance is halved for party targets, and for enemy targets unless btl_esc_flg
                // is set. It is then raised to at least 1, but forced to 0 for party targets while
                // player_num_get is below 4.
                if (tag_idx < app.btl_ply_max)
                {
                    b >>= 1;
                }
                else if (!app.btl_esc_flg && tag_idx >= app.btl_ply_max)
                {
                    b >>= 1;
                }
                if (b == 0)
                {
                    b = 1;
                }
                if (tag_idx < app.btl_ply_max && player_num_get(app) < 4)
                {
                    b = 0;
                }
                if (srnd(app) % 100 < b)
                {
                    a = 1;
                }
                // f is compared against the thresholds in d. Below KEY_DIR_18 gives 1 combo hit,
                // below 60 gives 2, and otherwise 3; the combo length is set even when the roll
                // above fails.
                f = srnd(app) % 100;
                c = 0;
                for (; c < 3; c++)
                {
                    if (f < d[c])
                    {
                        break;
                    }
                }
                app.bcombo_num_max = (sbyte)(c + 1);
                if (tag_idx < app.btl_ply_max)
                {
                    app.bcombo_num_max = 1;
                }
                else
                {
                    // Against enemies, equipment 266 forces 3 hits, and the result is then capped
                    // by the count from burst_grp_get.
                    e = this.burst_grp_get(app, (int)app.btl_act_que_tbl[0]);
                    if (chr_soubi_chk(app, (int)app.btl_act_que_tbl[0], 266) != 0)
                    {
                        app.bcombo_num_max = 3;
                    }
                    if (e < app.bcombo_num_max)
                    {
                        app.bcombo_num_max = (sbyte)e;
                    }
                }
            }
        }
        return a;
    }

    /// <summary>
    /// Relies on use_skill_list_set, in mode 5 for the character's slot, leaving a count in
    /// have_item_list_max.
    /// </summary>
    private int burst_grp_get(gameSystem.GameLib app, int idx)
    {
        use_skill_list_set(app, -1, app.scr_hensu[269 + idx], 5);
        return (int)app.have_item_list_max;
    }

    /// <summary>
    /// Returns 1 when both indices are party slots or both are enemy slots.
    /// </summary>
    private int chr_grp_chk(gameSystem.GameLib app, int idx, int idx2)
    {
        int a = 0;
        if (idx < app.btl_ply_max && idx2 < app.btl_ply_max || idx >= app.btl_ply_max && idx2 >= app.btl_ply_max)
        {
            a = 1;
        }
        return a;
    }

    private void get_kibako_item_set(gameSystem.GameLib app, int idx)
    {
        int a;
        int b;
        int c;
        int d = 0;
        app.takara_item_idx = -1;
        // Only enemy numbers 125 to 129 have loot, using rows 0 to 4; any other enemy leaves
        // takara_item_idx at -1.
        if (app.btl_emy_no[idx] >= 125 && app.btl_emy_no[idx] < 130)
        {
            b = app.btl_emy_no[idx] - 125;
            // The 0..999 roll is drawn before the percent check, so it is drawn even when the
            // chest turns out empty.
            c = srnd(app) % 1000;
            if (srnd(app) % 100 < (int)this.kara_percent[b])
            {
                int e;
                if (srnd(app) % 100 < 10)
                {
                    int f;
                    while (true)
                    {
                        // f is redrawn until f is 0 or srnd % f is 0, which accepts f about one
                        // time in f. Low indices are therefore favoured; f = 4, for example,
                        // survives one draw in four.
                        f = srnd(app) % (int)this.wep_takara_max[b];
                        if (f == 0 || srnd(app) % f == 0)
                        {
                            break;
                        }
                    }
                    app.takara_item_idx = (short)(70 + this.wep_atk_upper_idx[f] + KEY_DIR_8 * (srnd(app) % 4));
                }
                else
                {
                    // Weighted pick: the weights are summed until they exceed c. For example,
                    // weights 600, 300, 100 with c = 750 pick the second item. If the weights
                    // never exceed c, the index stays -1.
                    for (e = this.takara_tbl[b].Length / 2, a = 0; a < e; a++)
                    {
                        d += (int)this.takara_tbl[b][a * 2 + 1];
                        if (c < d)
                        {
                            app.takara_item_idx = this.takara_tbl[b][a * 2];
                            break;
                        }
                    }
                }
            }
        }
        // On a retry the stored result is reused, so a retried battle yields the same chest
        // contents.
        if (app.btl_retry_flg == 0)
        {
            app.takara_item_idx_kp = app.takara_item_idx;
        }
        else
        {
            app.takara_item_idx = app.takara_item_idx_kp;
        }
    }

    /// <summary>
    /// With mode 0, only flag bit 131072 is set on the enemy. Any other mode awards takara_item_idx
    /// and logs a message, or reports an empty chest.
    /// </summary>
    private void get_takara_set(gameSystem.GameLib app, int idx, int mode)
    {
        if (app.takara_item_idx >= 0)
        {
            if (mode == 0)
            {
                app.btl_chr_flg[idx] |= 131072;
            }
            else
            {
                app.moji_time = KEY_DIR_8;
                if (app.btl_auto_flg)
                {
                    app.auto_moji_non_kasoku_flg = true;
                }
                // Indices 70 to 149 are treated as weapons. When 99 are already held, this branch
                // logs nothing at all.
                if (app.takara_item_idx >= 70 && app.takara_item_idx < 150)
                {
                    if (app.takara_item_idx != -1 && get_have_item_num(app, app.takara_item_idx, 0) < 99)
                    {
                        if (get_have_wep_num(app) < 100)
                        {
                            // Creates the weapon at the enemy's level. Bits 8 to 15 of
                            // scr_hensu[1699 + b] pick the slot type, and if it has slots, effect
                            // 236 plays on the actor.
                            int b = (sbyte)btl_wep_get(app, (int)app.takara_item_idx, (int)app.btl_emy_lv[idx - app.btl_ply_max]);
                            if (japan)
                            {
                                btl_msg_log_set(app, get_have_wep_name_code(app, b, 0), "を手に入れた！", KEY_DIR_28);
                            }
                            else
                            {
                                btl_msg_log_set(app, get_have_wep_name_code(app, b, 0), " found!", KEY_DIR_28);
                            }
                            if (get_wep_slot_num(app, (sbyte)(app.scr_hensu[1699 + b] >> 8 & 255)) > 0)
                            {
                                efe_pos_set(app, (int)app.btl_act_que_tbl[0], 0);
                                effect_request(236, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], (int)app.btl_act_que_tbl[0] + 1, 10, 1f, tag_pos_vec_get(app, (int)app.btl_act_que_tbl[0]), tag_pos_vec_get(app, (int)app.btl_act_que_tbl[0]));
                            }
                        }
                        else if (japan)
                        {
                            btl_msg_log_set(app, gameSystem.item_nam_tbl[(int)app.takara_item_idx], "を手に入れたが持ちきれない", KEY_DIR_28);
                        }
                        else
                        {
                            btl_msg_log_set(app, gameSystem.e_item_nam_tbl[(int)app.takara_item_idx], " found, but cannot carry anymore...", KEY_DIR_28);
                        }
                    }
                }
                else
                {
                    if (app.takara_item_idx != -1 && get_have_item_num(app, app.takara_item_idx, 0) < 99)
                    {
                        // Other items are added only below 99 held, but the found message is
                        // logged either way.
                        item_chk(app, app.takara_item_idx, 1);
                    }
                    if (japan)
                    {
                        btl_msg_log_set(app, gameSystem.item_nam_tbl[(int)app.takara_item_idx], "を手に入れた！", KEY_DIR_28);
                    }
                    else
                    {
                        btl_msg_log_set(app, gameSystem.e_item_nam_tbl[(int)app.takara_item_idx], " found!", KEY_DIR_28);
                    }
                }
            }
        }
        else if (mode == 0)
        {
            app.btl_chr_flg[idx] |= 131072;
        }
        else
        {
            if (japan)
            {
                btl_msg_log_set2(app, "からっぽだった‥", KEY_DIR_8);
            }
            else
            {
                btl_msg_log_set2(app, "Nothing inside...", KEY_DIR_8);
            }
            app.moji_time = 10;
            if (app.btl_auto_flg)
            {
                app.auto_moji_non_kasoku_flg = true;
            }
        }
    }

    /// <summary>
    /// Calls btl_stat_flg_set with mode 1, then clears the counter or stat bonus tied to each bit
    /// of flg; several bits may be combined.
    /// </summary>
    private void btl_statu_reset(gameSystem.GameLib app, int idx, int flg)
    {
        btl_stat_flg_set(app, idx, flg, 1);
        if ((flg & SYS_KEY_BUTTON_OFF) != 0)
        {
            stat_counter_set(app, idx, 1, 0, 0);
        }
        if ((flg & SYS_KEY_BUTTON_MOVE_END) != 0)
        {
            stat_counter_set(app, idx, 2, 0, 0);
        }
        if ((flg & 2048) != 0)
        {
            stat_counter_set(app, idx, 4, 0, 0);
        }
        if ((flg & 4096) != 0)
        {
            stat_counter_set(app, idx, 6, 0, 0);
        }
        if ((flg & 8192) != 0)
        {
            stat_counter_set(app, idx, 5, 0, 0);
        }
        if ((flg & KEY_DIR_5) != 0)
        {
            app.btl_chr_add_agl[idx] = 0;
        }
        if ((flg & KEY_DIR_22) != 0)
        {
            app.btl_chr_add_str[idx] = 0;
        }
        // Mask 68 covers bits 4 and 64 and clears the def bonus; mask 136 covers bits 8 and 128
        // and clears the mnd bonus.
        if ((flg & 68) != 0)
        {
            app.btl_chr_add_def[idx] = 0;
        }
        if ((flg & 136) != 0)
        {
            app.btl_chr_add_mnd[idx] = 0;
        }
    }
}
