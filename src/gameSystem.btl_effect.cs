/*
 * Resolves battle effects frame by frame for one character slot: btl_efe_draw applies the effect
 * of the item in use when app.btl_effect is 14, and resolves a normal attack or counterattack when
 * it is 13 or 20. It turns results into damage and heal popups, status changes, sounds and visual
 * effects through helper calls. All shared state lives in the GameLib passed as app:
 * btl_damage_point and all_damage_point carry the current hit, dam_keep_tbl and over_kill_num
 * accumulate damage per slot, dam_draw_position picks the popup slot, and setting btl_pha to 32
 * moves the battle to its next phase. Slots below btl_ply_max are party members, the rest are
 * enemies, and btl_act_que_tbl[0] is the character whose action is being resolved. jyogai_set
 * takes a character out of the fight and btl_skl_act_cha_get reads that acting slot.
 */
using UnityEngine;

public partial class gameSystem
{





    /// <summary>
    /// Called with idx as the slot the effect lands on. Any btl_effect value other than 13, 14 or
    /// 20 falls through the switch and does nothing, and several paths return or break early
    /// without touching btl_pha, so a caller that waits for phase 32 keeps calling until a branch
    /// sets it.
    /// </summary>
    private void btl_efe_draw(gameSystem.GameLib app, int idx)
    {
        int attacker = 0;
        int target = 0;
        // Base frame delay for popups in the attack path. It grows as the hits are drawn (+8 for
        // the critical draw type, +5 after each plain hit, +14 before a drain, +45 for skill 8's
        // added damage), so later popups appear after earlier ones.
        int drawDelay = app.keep_atk_wait;
        // Skips the whole effect only when all six conditions hold together: enemy timer running,
        // an enemy at the front of the queue, idx an enemy slot with HP at or below zero, auto
        // battle off, and sys_save[22] nonzero.
        if (app.btlemyTime != 0 && app.btl_act_que_tbl[0] >= app.btl_ply_max && app.btl_chr_hp[idx] <= 0 && idx >= app.btl_ply_max && !app.btl_auto_flg && app.sys_save[22] != 0)
        {
            return;
        }

        // effectParam and effectTime receive columns [3] and [5] of the used item's effect row in
        // the item branches. They are not used by the attack cases.
        int effectParam = 0;
        int effectTime = 0;
        switch (app.btl_effect)
        {
        // Item use. Nothing happens while btlaniTime is nonzero, so the item result is applied
        // only on the frame the animation counter has reached zero.
        case 14:
            {
                if (app.btlaniTime != 0)
                {
                    return;
                }
                // Proceeds only when there is no effect buffer entry (index -1) or its effect
                // number is -1. Otherwise this call returns with no change and the item is
                // resolved on a later call.
                if (app.battle_efe_idx == -1 || this.shared_data.efe_buff_data_efe_no[(int)app.battle_efe_idx] == -1)
                {
                    app.attack_hit_flg = true;
                    // A target whose btl_chr_def is -1 takes no effect: a zero popup is drawn
                    // unless skill column [2] of skillIdxSta is 1, and the phase advances either
                    // way.
                    if (app.btl_chr_def[idx] == -1)
                    {
                        if (this.skill_data_tbl[app.skillIdxSta][2] != 1)
                        {
                            this.dam_draw_req(app, idx, 0, 0, 10, 0);
                        }
                        app.btl_pha = 32;
                    }
                    else if (app.btl_chr_hp[idx] <= 0)
                    {
                        // For a target already at zero HP, only an item with effect bit 512
                        // revives, and only if bit 65536 of the target's btl_chr_flg3 is clear.
                        // Column [3] is the revive amount. Any other item, or a blocked revive,
                        // just draws a zero popup.
                        if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 512) != 0 && (app.btl_chr_flg3[idx] & 65536) == 0)
                        {
                            this.revival_set(app, idx, this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3]);
                            app.btl_pha = 32;
                            this.btl_msg_log_clear(app);
                            // Adding -268435457 clears only bit 28 (268435456) in the acting
                            // character's flags. The same clear is done for every non-damage item
                            // below.
                            app.btl_chr_flg[(int)app.btl_act_que_tbl[0]] &= -268435457;
                        }
                        else
                        {
                            this.dam_draw_req(app, idx, 0, 0, 10, 0);
                            app.btl_pha = 32;
                        }
                    }
                    else
                    {
                        // Popups for a living target start from position 0.
                        app.dam_draw_position = 0;
                        // Non-damage items: btl_damage_point is -1 and neither bit 1073741824 nor
                        // bit 4194304 is set in column [2]. The bits are tested in a fixed order
                        // and the first match wins, so an item carrying both 4096 and 8192 only
                        // runs the 4096 branch. An item with bit 512 (revive) used on a living
                        // target runs none of them.
                        if (app.btl_damage_point == -1 && (this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 1077936128) == 0)
                        {
                            app.btl_pha = 32;
                            if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 512) == 0)
                            {
                                if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 536870912) != 0)
                                {
                                    // The gauge of the slot stored in scr_hensu[269 + idx] drops
                                    // by 25, but only once scr_hensu[20] is at least 95. Below
                                    // that the item has no effect here.
                                    if (app.scr_hensu[20] >= 95)
                                    {
                                        this.chr_trans_gauge_add(app, app.scr_hensu[269 + idx], -25);
                                    }
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 4096) != 0)
                                {
                                    effectParam = this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3];
                                    // The four single-stat raises differ only in the fifth and
                                    // eighth arguments, (1,12), (2,13), (0,11) and (3,14), each
                                    // with column [3] as the amount, a rate of 50 and no delay.
                                    this.para_chg_dat_set(app, idx, effectParam, 0, 1, 5, 8, 12, 50, 1);
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 8192) != 0)
                                {
                                    effectParam = this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3];
                                    this.para_chg_dat_set(app, idx, effectParam, 0, 2, 5, 8, 13, 50, 1);
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 16384) != 0)
                                {
                                    effectParam = this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3];
                                    this.para_chg_dat_set(app, idx, effectParam, 0, 0, 5, 8, 11, 50, 1);
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 32768) != 0)
                                {
                                    effectParam = this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3];
                                    this.para_chg_dat_set(app, idx, effectParam, 0, 3, 5, 8, 14, 50, 1);
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 8388608) != 0)
                                {
                                    effectParam = this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3];
                                    this.para_all_up_set(app, idx, effectParam, 0);
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 524288) != 0)
                                {
                                    // Sets bit 131072 in btl_chr_flg2 through btl_chr_flg_set2 and
                                    // starts stat counter 26, and advances the phase immediately.
                                    this.btl_chr_flg_set2(app, idx, 131072);
                                    this.stat_counter_set(app, idx, 26, 3, 5);
                                    app.btl_pha = 32;
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 65536) != 0)
                                {
                                    // Each use adds 25 and the total is capped: starting from 90,
                                    // 90 + 25 = 115 is clamped to 100.
                                    app.rare_percentage_up += 25;
                                    if (app.rare_percentage_up > 100)
                                    {
                                        app.rare_percentage_up = 100;
                                    }
                                    this.btl_target_reset(app);
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 128) != 0)
                                {
                                    // Bits 128 and 256 apply common status 14 or 8 with column [3]
                                    // as the fifth argument and no delay.
                                    this.kyoutuu_stat_set(app, idx, 14, 0, this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3], 0, 1);
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 256) != 0)
                                {
                                    this.kyoutuu_stat_set(app, idx, 8, 0, this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3], 0, 1);
                                }
                                else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 2048) != 0)
                                {
                                    // Column [3] picks the bonus flag: 0 sets btl_sp_up_flg, 1
                                    // sets btl_gold_up_flg, and any other value, negative
                                    // included, sets btl_exp_up_flg.
                                    if (this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3] == 0)
                                    {
                                        app.btl_sp_up_flg = true;
                                    }
                                    else if (this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3] == 1)
                                    {
                                        app.btl_gold_up_flg = true;
                                    }
                                    else
                                    {
                                        app.btl_exp_up_flg = true;
                                    }
                                    this.btl_target_reset(app);
                                }
                                else
                                {
                                    // Fallback when no tested bit matches: column [3] is passed to
                                    // btl_statu_reset as the status mask to clear.
                                    this.btl_statu_reset(app, idx, this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3]);
                                }
                            }
                            app.btl_chr_flg[(int)app.btl_act_que_tbl[0]] &= -268435457;
                        }
                        else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 2) != 0)
                        {
                            if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 1) != 0)
                            {
                                this.dam_draw_req(app, idx, (int)this.item_heal_hmp_add_tbl[0][this.item_dat_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] - 14], 0, 10, 0);
                                app.dam_draw_position = 0;
                                this.dam_draw_req(app, idx, (int)app.btl_damage_point, 1, 20, 4);
                            }
                            else
                            {
                                this.dam_draw_req(app, idx, (int)app.btl_damage_point, 1, 20, 0);
                            }
                        }
                        else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 1073741824) != 0)
                        {
                            // Bit 1073741824 clears status mask 7680 on the target. If bit
                            // 33554432 of btl_chr_flg2 is set, it is cleared and the size returns
                            // to the stored scale times 100: a kept scale of 1.2 is requested as
                            // 120.
                            this.btl_statu_reset(app, idx, 7680);
                            if ((app.btl_chr_flg2[idx] & 33554432) != 0)
                            {
                                app.btl_chr_flg2[idx] &= -33554433;
                                this.btl_chr_scale_req_set(app, idx, (int)(app.btl_chr_scale_kp[idx, 0] * 100f), 30, 10);
                            }
                        }
                        else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 1024) != 0)
                        {
                            if (this.skill_data_tbl[app.skillIdxSta][2] != 1)
                            {
                                app.attack_hit_flg = false;
                                app.attack_hit_flg = true;
                                // Column [2] equal to 3 uses damage type 0 scaled by column [7] as
                                // a percent, multiplying before dividing: 200 damage with column
                                // [7] at 150 gives 200 * 150 / 100 = 300. Any other value uses
                                // damage type 1 unscaled.
                                if (this.skill_data_tbl[app.skillIdxSta][2] == 3)
                                {
                                    app.btl_damage_point = this.btl_damage_get(app, (int)app.btl_act_que_tbl[0], idx, 0);
                                    app.btl_damage_point = app.btl_damage_point * (int)this.skill_data_tbl[app.skillIdxSta][7] / 100;
                                }
                                else
                                {
                                    app.btl_damage_point = this.btl_damage_get(app, (int)app.btl_act_que_tbl[0], idx, 1);
                                }
                                // The damage is passed negated and the value dam_draw_req returns
                                // replaces btl_damage_point. It is negated again when added to
                                // dam_keep_tbl below.
                                app.btl_damage_point = this.dam_draw_req(app, idx, app.btl_damage_point * -1, 20, 14, 0);
                                // Damage is accumulated only when non_death_chk returns 0.
                                // over_kill_num grows on each hit that leaves the running total at
                                // or above HP: HP 100 with 80 kept and 30 more gives 110, so the
                                // counter goes up.
                                if (this.non_death_chk(app, idx) == 0)
                                {
                                    app.dam_keep_tbl[idx] += app.btl_damage_point * -1;
                                    if ((int)app.btl_chr_hp[idx] <= (int)app.dam_keep_tbl[idx])
                                    {
                                        app.over_kill_num[idx]++;
                                    }
                                }
                                if (app.btl_damage_point != 0)
                                {
                                    this.skl_combo_num_add(app, app.btl_act_que_tbl[0]);
                                }
                                // dam_ani_time 4 is set whether or not any damage was dealt.
                                app.dam_ani_time = 4;
                                if (app.btl_chr_def[idx] != -1)
                                {
                                    // statDelay staggers the follow-up statuses by 7 frames each.
                                    // A skill with column [8] at 9 and column [9] at 6 gets delays
                                    // 7 and 14.
                                    int statDelay = 7;
                                    // Column [8] values 9 and 13 land only while btl_esc_flg is
                                    // set or on a party member. Values 5 and 7 land on anyone with
                                    // column [11] negated as the amount. Column [9] value 6 uses
                                    // column [12] negated.
                                    if (app.btl_esc_flg || idx < app.btl_ply_max)
                                    {
                                        if (this.skill_data_tbl[app.skillIdxSta][8] == 9)
                                        {
                                            this.kyoutuu_stat_set(app, idx, 9, 0, this.skill_data_tbl[app.skillIdxSta][11], statDelay, 0);
                                            statDelay += 7;
                                        }
                                        else if (this.skill_data_tbl[app.skillIdxSta][8] == 13)
                                        {
                                            this.kyoutuu_stat_set(app, idx, 13, 0, this.skill_data_tbl[app.skillIdxSta][11], statDelay, 0);
                                            statDelay += 7;
                                        }
                                    }
                                    if (this.skill_data_tbl[app.skillIdxSta][8] == 5)
                                    {
                                        this.kyoutuu_stat_set(app, idx, 5, this.skill_data_tbl[app.skillIdxSta][11] * -1, 0, statDelay, 0);
                                        statDelay += 7;
                                    }
                                    else if (this.skill_data_tbl[app.skillIdxSta][8] == 7)
                                    {
                                        this.kyoutuu_stat_set(app, idx, 7, this.skill_data_tbl[app.skillIdxSta][11] * -1, 0, statDelay, 0);
                                        statDelay += 7;
                                    }
                                    if (this.skill_data_tbl[app.skillIdxSta][9] == 6)
                                    {
                                        this.kyoutuu_stat_set(app, idx, 6, this.skill_data_tbl[app.skillIdxSta][12] * -1, 0, statDelay, 0);
                                    }
                                }
                                // attack_hit_flg was set true above, so this miss popup appears
                                // only if one of the calls in between has cleared it.
                                if (!app.attack_hit_flg)
                                {
                                    this.dam_draw_req(app, idx, 0, 0, 10, 10);
                                }
                            }
                        }
                        else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 268435456) != 0)
                        {
                            // Bit 268435456 lowers all parameters by column [3] at rate 100.
                            this.para_all_down_set(app, idx, this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3], 100, 0, 0);
                        }
                        else if ((this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][2] & 4194304) != 0)
                        {
                            // attack_hit_flg is cleared first, so afterwards it is true only if
                            // btl_status_set set it. The status is attempted only on a target
                            // whose def is not -1, and only while escaping, on a party member, or
                            // when the status number is 9.
                            app.attack_hit_flg = false;
                            effectParam = this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][3];
                            effectTime = this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][5];
                            if (app.btl_chr_def[idx] != -1 && (app.btl_esc_flg || idx < app.btl_ply_max || effectParam == 9))
                            {
                                this.btl_status_set(app, idx, effectParam, effectTime);
                            }
                            if (app.attack_hit_flg)
                            {
                                // Each landed status starts a matching counter: 11 uses 4, 10 uses
                                // 2, 9 uses 1 and 13 uses 5. Any other status starts none.
                                if (effectParam == 11)
                                {
                                    this.stat_counter_set(app, idx, 4, 3, 5);
                                }
                                else if (effectParam == 10)
                                {
                                    this.stat_counter_set(app, idx, 2, 3, 5);
                                }
                                else if (effectParam == 9)
                                {
                                    this.stat_counter_set(app, idx, 1, 3, 5);
                                }
                                else if (effectParam == 13)
                                {
                                    this.stat_counter_set(app, idx, 5, 3, 5);
                                }
                            }
                            else
                            {
                                this.dam_draw_req(app, idx, 0, 0, 10, 0);
                                app.btl_pha = 32;
                            }
                        }
                        else
                        {
                            // Any other item draws btl_damage_point as a plain popup.
                            this.dam_draw_req(app, idx, (int)app.btl_damage_point, 0, 20, 0);
                        }
                        // Every living-target item path ends here at phase 32, including those
                        // that already set it.
                        app.btl_pha = 32;
                    }
                }
                break;
            }
        // Normal attack (13) and its variant (20). By default the acting character hits idx. With
        // other_flg bit 8 set the roles swap: Attack_Target strikes the acting character, and the
        // case does nothing unless that striker is btl_counter_use_idx.
        case 13:
        case 20:
            {
                attacker = (int)app.btl_act_que_tbl[0];
                target = idx;
                if ((app.other_flg & 8) != 0)
                {
                    attacker = (int)app.Attack_Target;
                    target = (int)app.btl_act_que_tbl[0];
                    if (attacker != (int)app.btl_counter_use_idx)
                    {
                        break;
                    }
                }
                // Bit 512 of other_flg is cleared on every call and set again only when a
                // critical-style hit is drawn this frame, which also starts a 3-frame vibration.
                app.other_flg &= -513;
                if (app.atk_hit_draw_flg || app.atk_hit_draw_flg2 || (attacker >= app.btl_ply_max && app.btlaniTime == 6))
                {
                    if ((app.other_flg & 256) != 0 || app.nor_atk_cri_flg[target])
                    {
                        app.other_flg |= 512;
                        this.vib_time_set(app, 3);
                        // A party attacker's atk_critical_flg is consumed by the first critical
                        // draw.
                        if (attacker < app.btl_ply_max && app.atk_critical_flg)
                        {
                            app.atk_critical_flg = false;
                        }
                    }
                }
                bool anyHit = false;
                // Damage is worked out once btlaniTime reaches 0, or earlier when
                // atk_hit_draw_flg2 is set.
                if (app.btlaniTime == 0 || app.atk_hit_draw_flg2)
                {
                    // Hit count defaults to 1. Bit 16384 of flg3 uses btl_chr_nor_atk_plus. A
                    // party member whose scr_hensu[269 + slot] is 1 hits twice. Equipment 128
                    // takes half the tens digit of btl_chr_hp_write: 357 gives 57 / 10 = 5, then 5
                    // / 2 = 2 hits, while 305 gives 0 hits and the loop body never runs.
                    int hitCount = 1;
                    int weaponParam = 0;
                    // deathRate is a percent for equipment 124 and is shared across hits. After
                    // any kill it is set to 0, so later 124 rolls cannot succeed, and 268's
                    // threshold deathRate / 2 - 1 falls from 15 to -1.
                    int deathRate = 33;
                    int drainPoint;
                    if ((app.btl_chr_flg3[attacker] & 16384) != 0)
                    {
                        hitCount = (int)app.btl_chr_nor_atk_plus[attacker];
                    }
                    else if (attacker < app.btl_ply_max && app.scr_hensu[269 + attacker] == 1)
                    {
                        hitCount = 2;
                    }
                    else if (this.chr_soubi_chk(app, attacker, 128) != 0)
                    {
                        hitCount = (int)(app.btl_chr_hp_write[attacker] % 100 / 10 / 2);
                    }
                    for (int hit = 0; hit < hitCount; hit++)
                    {
                        // Each hit recomputes type-0 damage for the current attacker and target.
                        app.btl_damage_point = this.btl_damage_get(app, attacker, target, 0);
                        app.atk_dam_late = 1;
                        // Damage is forced to 0 when the target wears equipment 80 while flg3 bit
                        // 65536 is set (with a message), or when the hit missed or the target
                        // carries any bit of 17301504. Otherwise the hit counts as landed and
                        // damage is at least 1.
                        if (this.chr_soubi_chk(app, target, 80) != 0 && (app.btl_chr_flg3[target] & 65536) != 0)
                        {
                            app.btl_damage_point = 0;
                            this.item_kouka_msg_set(app, 80, 1);
                        }
                        else if (!app.nor_atk_hit_flg[target] || (app.btl_chr_flg[target] & 17301504) != 0)
                        {
                            app.btl_damage_point = 0;
                        }
                        else
                        {
                            anyHit = true;
                            if (app.btl_damage_point <= 0)
                            {
                                app.btl_damage_point = 1;
                            }
                        }
                        // Only damage above 1 goes through nor_atk_dam_chk_chk, so the floor value
                        // 1 is passed on unchanged.
                        if (app.btl_damage_point > 1)
                        {
                            app.btl_damage_point = this.nor_atk_dam_chk_chk(app, attacker, target, app.btl_damage_point);
                            if (!app.nor_atk_hit_flg[target] || (app.btl_chr_flg[target] & 17301504) != 0)
                            {
                                app.btl_damage_point = this.damage_counter_stop(app, app.btl_damage_point, 0);
                            }
                        }
                        // Critical-style hits (other_flg bit 256, a link attack flag or a critical
                        // flag on the target) use draw type 6 and push later popups back by 8
                        // frames. Others use type 2.
                        int drawType = 2;
                        if ((app.other_flg & 256) != 0 || app.renkei_atk_clr_flg[attacker] || app.nor_atk_cri_flg[target])
                        {
                            drawType = 6;
                            drawDelay += 8;
                        }
                        // On the first hit of a party attacker, weapon column 12 is a steal chance
                        // in percent: 30 succeeds when srnd % 100 is 0–29. The weapon id comes
                        // from scr_hensu[1694 + the attacker's scr_hensu[269 + slot]].
                        if (attacker < app.btl_ply_max && hit == 0)
                        {
                            weaponParam = this.get_wep_param_chk(app, (int)app.scr_hensu[1694 + app.scr_hensu[269 + attacker]], 12);
                            if (this.srnd(app) % 100 < weaponParam)
                            {
                                // skillIdxSta is set to 0 before the steal call and stays 0
                                // afterwards.
                                app.skillIdxSta = 0;
                                this.skill_steal_set(app, target);
                                if (gameSystem.japan)
                                {
                                    this.btl_msg_log_set2(app, "武器の盗む効果が発動した！", 28);
                                }
                                else
                                {
                                    this.btl_msg_log_set2(app, "Weapon's stealing effects triggered!", 28);
                                }
                            }
                            // weaponParam now holds weapon column 11, used as the instant-death
                            // chance at the later check. For enemy attackers it stays 0, so that
                            // check never passes.
                            weaponParam = this.get_wep_param_chk(app, (int)app.scr_hensu[1694 + app.scr_hensu[269 + attacker]], 11);
                        }
                        bool killed = false;
                        // The && order decides which random numbers are drawn: srnd is called only
                        // when equipment 124 is worn. Equipment 127 kills without a roll, only
                        // against enemies whose btl_mst_zoku has bit 2. Either way the death lands
                        // only while escaping or on a party target, and never on a def -1 target.
                        if ((this.chr_soubi_chk(app, attacker, 124) != 0 && this.srnd(app) % 100 < deathRate) || (this.chr_soubi_chk(app, attacker, 127) != 0 && target >= app.btl_ply_max && (app.btl_mst_zoku[target - app.btl_ply_max] & 2) != 0))
                        {
                            if ((app.btl_esc_flg || target < app.btl_ply_max) && app.btl_chr_def[target] != -1)
                            {
                                this.btl_death_set(app, target, 0);
                                if (this.chr_soubi_chk(app, attacker, 124) != 0)
                                {
                                    this.item_kouka_msg_set(app, 124, 0);
                                }
                                else if (this.chr_soubi_chk(app, attacker, 127) != 0)
                                {
                                    this.item_kouka_msg_set(app, 127, 0);
                                }
                                deathRate = 0;
                                killed = true;
                            }
                        }
                        // Equipment 268 rolls with deathRate / 2 - 1, which is 15% while deathRate
                        // is 33. The random number is drawn before the hit == 0 test, so later
                        // hits still consume one.
                        if (!killed && this.chr_soubi_chk(app, attacker, 268) != 0 && this.srnd(app) % 100 < deathRate / 2 - 1 && hit == 0)
                        {
                            if ((app.btl_esc_flg || target < app.btl_ply_max) && app.btl_chr_def[target] != -1)
                            {
                                this.btl_death_set(app, target, 0);
                                this.item_kouka_msg_set(app, 268, 0);
                                deathRate = 0;
                                killed = true;
                            }
                        }
                        // This weapon death roll is also drawn before hit == 0 is tested. Only the
                        // first hit can actually trigger it.
                        if (!killed && this.srnd(app) % 100 < weaponParam && hit == 0)
                        {
                            if ((app.btl_esc_flg || target < app.btl_ply_max) && app.btl_chr_def[target] != -1)
                            {
                                this.btl_death_set(app, target, 0);
                                if (gameSystem.japan)
                                {
                                    this.btl_msg_log_set(app, "武器の即死効果が発動した！", string.Empty, 28);
                                }
                                else
                                {
                                    this.btl_msg_log_set(app, "Swoon!", string.Empty, 28);
                                }
                                deathRate = 0;
                                killed = true;
                            }
                        }
                        // Damage is drawn only if no kill happened on this hit.
                        if (!killed)
                        {
                            // Equipment 106 and 126 route the hit through plu_hit_dam_set with 10
                            // and 4 respectively, after zeroing damage at or below 9 or 4. These
                            // paths do not update all_damage_point, dam_keep_tbl or the combo
                            // count here.
                            if (this.chr_soubi_chk(app, attacker, 106) != 0)
                            {
                                if (app.btl_damage_point > 9)
                                {
                                    this.plu_hit_dam_set(app, target, (int)app.btl_damage_point, drawDelay, 10, 1, attacker, drawType);
                                }
                                else
                                {
                                    app.btl_damage_point = 0;
                                    this.plu_hit_dam_set(app, target, (int)app.btl_damage_point, drawDelay, 10, 1, attacker, drawType);
                                }
                            }
                            else if (this.chr_soubi_chk(app, attacker, 126) != 0)
                            {
                                if (app.btl_damage_point > 4)
                                {
                                    this.plu_hit_dam_set(app, target, (int)app.btl_damage_point, drawDelay, 4, 1, attacker, drawType);
                                }
                                else
                                {
                                    app.btl_damage_point = 0;
                                    this.plu_hit_dam_set(app, target, (int)app.btl_damage_point, drawDelay, 4, 1, attacker, drawType);
                                }
                            }
                            else
                            {
                                // Plain path: the value dam_draw_req_sub returns is negated and
                                // becomes both btl_damage_point and all_damage_point. A nonzero
                                // result is accumulated for over-kill counting and adds to the
                                // attacker's combo.
                                app.btl_damage_point = this.dam_draw_req_sub(app, target, app.btl_damage_point, drawDelay, drawType);
                                drawDelay += 5;
                                app.btl_damage_point *= -1;
                                app.all_damage_point = app.btl_damage_point;
                                if (app.btl_damage_point != 0)
                                {
                                    app.dam_keep_tbl[target] += app.btl_damage_point;
                                    if ((int)app.btl_chr_hp[target] <= (int)app.dam_keep_tbl[target])
                                    {
                                        app.over_kill_num[target] += 1;
                                    }
                                    this.skl_combo_num_add(app, attacker);
                                }
                            }
                            // keepDamage saves the main hit so the added damage below cannot
                            // replace it. It is restored after that block.
                            int keepDamage = (int)app.btl_damage_point;
                            // fa_tuika_dam_flg is consumed even when the main hit did 0. The added
                            // type-1 damage is drawn only after a nonzero main hit, and first
                            // clears the critical markers, so later hits of this attack use draw
                            // type 2 unless the target's critical flag is set.
                            if (app.fa_tuika_dam_flg)
                            {
                                app.fa_tuika_dam_flg = false;
                                if (app.btl_damage_point != 0)
                                {
                                    app.other_flg &= -257;
                                    app.renkei_atk_clr_flg[attacker] = false;
                                    app.btl_damage_point = this.btl_damage_get(app, attacker, target, 1);
                                    app.dam_draw_position++;
                                    // The popup position cycles through 0–6: from 6 it goes to 7
                                    // and wraps back to 0.
                                    if (app.dam_draw_position >= 7)
                                    {
                                        app.dam_draw_position = 0;
                                    }
                                    if (app.skillIdxSta == 8)
                                    {
                                        drawDelay += 45;
                                    }
                                    this.dam_draw_req_sub(app, target, (int)app.btl_damage_point, drawDelay, 0);
                                    if (app.btl_damage_point != 0)
                                    {
                                        app.dam_keep_tbl[target] += app.btl_damage_point;
                                        if ((int)app.btl_chr_hp[target] <= (int)app.dam_keep_tbl[target])
                                        {
                                            app.over_kill_num[target] += 1;
                                        }
                                        // A skill with column [8] at 23 heals the attacker half of
                                        // the added damage, at least 1: 45 damage heals 22.
                                        if (this.skill_data_tbl[app.skillIdxSta][8] == 23)
                                        {
                                            drainPoint = (int)(app.btl_damage_point / 2);
                                            if (drainPoint <= 0)
                                            {
                                                drainPoint = 1;
                                            }
                                            if (app.btlaniTime == 0)
                                            {
                                                drawDelay += 14;
                                            }
                                            this.dam_draw_req(app, attacker, drainPoint, 0, 14, drawDelay + 1);
                                        }
                                        this.skl_combo_num_add(app, attacker);
                                    }
                                    app.attack_hit_flg = true;
                                }
                            }
                            app.btl_damage_point = keepDamage;
                            // Each hit moves the popup position one slot, wrapping the same way,
                            // so consecutive hits do not overlap.
                            app.dam_draw_position++;
                            if (app.dam_draw_position >= 7)
                            {
                                app.dam_draw_position = 0;
                            }
                        }
                        // Follow-up effects need btl_com_dat 1 and a nonzero all_damage_point.
                        // all_damage_point may be left over from an earlier hit if this hit took
                        // the 106/126 path or ended in a kill.
                        if (app.btl_com_dat == 1 && app.all_damage_point != 0)
                        {
                            if (app.btl_chr_def[target] != -1)
                            {
                                // Parameter-down rate is -50, or -25 against an enemy while not
                                // escaping. Equipment 88 lowers three stats at delays +1, +7 and
                                // +13 and then adds 20 frames. Equipment 108 lowers one.
                                int paraRate = -50;
                                if (!app.btl_esc_flg && target >= app.btl_ply_max)
                                {
                                    paraRate = -25;
                                }
                                if (this.chr_soubi_chk(app, attacker, 88) != 0)
                                {
                                    this.para_chg_dat_set(app, target, -25, drawDelay + 1, 4, 5, 8, 15, paraRate, 1);
                                    this.para_chg_dat_set(app, target, -25, drawDelay + 7, 6, 5, 8, 17, paraRate, 1);
                                    this.para_chg_dat_set(app, target, -25, drawDelay + 13, 7, 5, 8, 18, paraRate, 1);
                                    drawDelay += 20;
                                }
                                else if (this.chr_soubi_chk(app, attacker, 108) != 0)
                                {
                                    this.para_chg_dat_set(app, target, -25, drawDelay + 1, 5, 5, 8, 16, paraRate, 1);
                                }
                                // Party weapons carry status chances in columns 5–10. A value of
                                // -1 means none, and any other value is passed as value + 1. The
                                // visual effect is requested only when attack_hit_flg is true at
                                // that moment.
                                if (attacker < app.btl_ply_max)
                                {
                                    bool extraEffectSet = false;
                                    this.efe_pos_set(app, target, 0);
                                    weaponParam = this.get_wep_param_chk(app, (int)app.scr_hensu[1694 + app.scr_hensu[269 + attacker]], 5);
                                    if (weaponParam != -1)
                                    {
                                        this.kyoutuu_stat_set(app, target, 9, 0, weaponParam + 1, 0, 0);
                                        if (app.attack_hit_flg)
                                        {
                                            this.effect_request(209, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], target + 1, 0, this.btl_efe_size_get(app, target), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                                        }
                                    }
                                    weaponParam = this.get_wep_param_chk(app, (int)app.scr_hensu[1694 + app.scr_hensu[269 + attacker]], 6);
                                    if (weaponParam != -1)
                                    {
                                        this.kyoutuu_stat_set(app, target, 10, 0, weaponParam + 1, 0, 0);
                                        if (app.attack_hit_flg)
                                        {
                                            this.effect_request(210, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], target + 1, 0, this.btl_efe_size_get(app, target), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                                        }
                                    }
                                    weaponParam = this.get_wep_param_chk(app, (int)app.scr_hensu[1694 + app.scr_hensu[269 + attacker]], 7);
                                    if (weaponParam != -1)
                                    {
                                        this.kyoutuu_stat_set(app, target, 11, 0, weaponParam + 1, 0, 0);
                                        if (app.attack_hit_flg)
                                        {
                                            this.effect_request(211, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], target + 1, 0, this.btl_efe_size_get(app, target), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                                        }
                                    }
                                    weaponParam = this.get_wep_param_chk(app, (int)app.scr_hensu[1694 + app.scr_hensu[269 + attacker]], 8);
                                    if (weaponParam != -1)
                                    {
                                        this.kyoutuu_stat_set(app, target, 12, 0, weaponParam + 1, 0, 0);
                                        if (app.attack_hit_flg)
                                        {
                                            this.effect_request(212, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], target + 1, 0, this.btl_efe_size_get(app, target), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                                        }
                                    }
                                    weaponParam = this.get_wep_param_chk(app, (int)app.scr_hensu[1694 + app.scr_hensu[269 + attacker]], 9);
                                    if (weaponParam != -1)
                                    {
                                        this.kyoutuu_stat_set(app, target, 14, 0, weaponParam + 1, 0, 0);
                                        if (app.attack_hit_flg)
                                        {
                                            this.effect_request(225, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], target + 1, 0, this.btl_efe_size_get(app, target), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                                            extraEffectSet = true;
                                        }
                                    }
                                    weaponParam = this.get_wep_param_chk(app, (int)app.scr_hensu[1694 + app.scr_hensu[269 + attacker]], 10);
                                    // The column 10 status is attempted only if column 9 showed no
                                    // effect, or else on a 50% roll. extraEffectSet becomes true
                                    // only when column 9's effect was actually drawn.
                                    if (weaponParam != -1 && (!extraEffectSet || this.srnd(app) % 100 < 50))
                                    {
                                        this.kyoutuu_stat_set(app, target, 8, 0, weaponParam + 1, 0, 0);
                                        if (app.attack_hit_flg)
                                        {
                                            this.effect_request(213, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], target + 1, 0, this.btl_efe_size_get(app, target), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                                        }
                                    }
                                }
                            }
                            // The equipment effects below are exclusive; the first one worn wins.
                            // 98 heals the attacker 1/20 of all_damage_point with popup type 1
                            // (157 gives 7), and 79 heals half with type 0 (157 gives 78). Each is
                            // at least 1.
                            if (this.chr_soubi_chk(app, attacker, 98) != 0)
                            {
                                drainPoint = (int)(app.all_damage_point / 20);
                                if (drainPoint <= 0)
                                {
                                    drainPoint = 1;
                                }
                                if (app.btlaniTime == 0)
                                {
                                    drawDelay += 14;
                                }
                                this.dam_draw_req(app, attacker, drainPoint, 1, 14, drawDelay + 1);
                            }
                            else if (this.chr_soubi_chk(app, attacker, 79) != 0)
                            {
                                drainPoint = (int)(app.all_damage_point / 2);
                                if (drainPoint <= 0)
                                {
                                    drainPoint = 1;
                                }
                                if (app.btlaniTime == 0)
                                {
                                    drawDelay += 14;
                                }
                                this.dam_draw_req(app, attacker, drainPoint, 0, 14, drawDelay + 1);
                            }
                            else if (this.chr_soubi_chk(app, attacker, 148) != 0)
                            {
                                // Redraws until it picks a party slot with btl_chr_hp_write above
                                // 0, so at least one such slot must exist. The chosen member gets
                                // a +25 change with arguments 2 and 13.
                                int randomIdx;
                                do
                                {
                                    randomIdx = this.srnd(app) % (int)app.btl_ply_max;
                                }
                                while (app.btl_chr_hp_write[randomIdx] <= 0);
                                this.para_chg_dat_set(app, randomIdx, 25, drawDelay + 1, 2, 5, 8, 13, 50, 1);
                            }
                            else if (this.chr_soubi_chk(app, attacker, 139) != 0 && app.all_damage_point > 0)
                            {
                                // Equipment 139 splits positive damage by living_chr_get(app, 0)
                                // and heals each party slot with btl_chr_hp_write above 0,
                                // staggered one frame per slot. 90 damage and a result of 3 gives
                                // 30 each, with a minimum of 1.
                                drainPoint = (int)(app.all_damage_point / (int)this.living_chr_get(app, 0));
                                if (drainPoint <= 0)
                                {
                                    drainPoint = 1;
                                }
                                if (app.btlaniTime == 0)
                                {
                                    drawDelay += 14;
                                }
                                for (int j = 0; j < (int)app.btl_ply_max; j++)
                                {
                                    if (app.btl_chr_hp_write[j] > 0)
                                    {
                                        this.dam_draw_req(app, j, drainPoint, 0, 14, drawDelay + j + 1);
                                    }
                                }
                            }
                            else if (this.chr_soubi_chk(app, attacker, 147) != 0)
                            {
                                // Equipment 147 adds the tens digit plus the ones digit of the
                                // damage to both combo counters: 358 gives 5 + 8 = 13. Both
                                // counters are capped at 999.
                                int addHits = (int)app.all_damage_point % 100 / 10 + (int)app.all_damage_point % 10;
                                app.skl_combo_draw_num_sub += (short)addHits;
                                app.skl_combo_num += (short)addHits;
                                if (app.skl_combo_num > 999)
                                {
                                    app.skl_combo_num = 999;
                                }
                                if (app.skl_combo_draw_num_sub > 999)
                                {
                                    app.skl_combo_draw_num_sub = 999;
                                }
                                string message;
                                if (gameSystem.japan)
                                {
                                    message = string.Format("ネクロナイフで{0}回ＨＩＴ数が増加！", addHits);
                                }
                                else
                                {
                                    message = string.Format("Necro Knife's effects increased the hit-count by {0}!", addHits);
                                }
                                this.btl_msg_log_set2(app, message, 30);
                                app.skl_combo_num_flg = true;
                            }
                        }
                        // Between hits the hit check is rerun and stored in nor_atk_hit_flg, so
                        // each following hit can miss on its own. Nothing is rerun after the last
                        // hit.
                        if (hit + 1 < hitCount)
                        {
                            this.atk_hit_chk(app, attacker, target, 1);
                            app.nor_atk_hit_flg[target] = app.attack_hit_flg;
                        }
                    }
                    // If the target survived and at least one hit landed on a target whose def is
                    // not -1, attacker flg2 bit 134217728 inflicts a random ailment. Otherwise a
                    // party attacker's attack_hit_flg is cleared.
                    if (app.btl_chr_hp[target] > 0)
                    {
                        if (anyHit && app.btl_chr_def[target] != -1)
                        {
                            if ((app.btl_chr_flg2[attacker] & 134217728) != 0)
                            {
                                this.rand_ijyou_set(app, target);
                            }
                            else if (attacker < app.btl_ply_max)
                            {
                                app.attack_hit_flg = false;
                            }
                        }
                        app.dam_draw_position = 0;
                    }
                    // When resolving mid-animation, the next popup starts at position 1 and a
                    // fresh hit check is stored for the coming frames.
                    if (app.btlaniTime != 0)
                    {
                        app.dam_draw_position = 1;
                        this.atk_hit_chk(app, attacker, target, 1);
                        app.nor_atk_hit_flg[target] = app.attack_hit_flg;
                    }
                    // The target is recorded. An enemy target also sets selUse to its enemy index:
                    // with btl_ply_max 4, slot 6 gives 2.
                    app.Attack_Target = (short)target;
                    if (target >= app.btl_ply_max)
                    {
                        app.selUse = target - app.btl_ply_max;
                    }
                }
                if (app.btl_effect == 13)
                {
                    if (anyHit && (app.atk_hit_draw_flg || app.atk_hit_draw_flg2 || app.btlaniTime == 0) && (app.btl_chr_flg3[attacker] & 16384) == 0)
                    {
                        this.snd_req_sub(app, 18, 1);
                    }
                }
                else if (!app.nor_atk_hit_flg[target])
                {
                    app.btl_chr_flg[target] |= 536870912;
                }
                // Only the frame with btlaniTime 0 finishes the attack. Effect 20 plays 17 on a
                // hit (with a 4-frame damage animation) or 21 on a miss, then moves to phase 32.
                if (app.btlaniTime == 0)
                {
                    app.btl_chr_flg[target] &= -536870913;
                    if (app.btl_effect != 13)
                    {
                        if (app.nor_atk_hit_flg[target])
                        {
                            this.snd_req_sub(app, 17, 1);
                            app.dam_ani_time = 4;
                        }
                        else
                        {
                            this.snd_req_sub(app, 21, 1);
                        }
                    }
                    app.btl_pha = 32;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Removes idx from the fight: HP becomes 0 and it leaves the action queue. Death counters
    /// rise, and for an enemy btl_mst_max drops along with the forward or back count chosen by
    /// whether its position is 0.
    /// </summary>
    private void jyogai_set(gameSystem.GameLib app, int idx)
    {
        app.btl_chr_hp[idx] = 0;
        this.btl_que_chr_del(app, idx);
        app.btl_chr_death++;
        if (idx < app.btl_ply_max)
        {
            app.btl_ply_death += 1;
        }
        else
        {
            app.btl_mst_max -= 1;
            if (app.btl_chr_pos[idx] == 0)
            {
                app.forward_cnt -= 1;
            }
            else
            {
                app.back_cnt -= 1;
            }
        }
        // The masks run in order: the first keeps only the bits present in 129658880, and the next
        // two clear more bits in btl_chr_flg and btl_chr_flg2. Then bit 524288 is set, which is
        // part of the 17301504 mask that forces normal-attack damage to 0.
        app.btl_chr_flg[idx] &= 129658880;
        app.btl_chr_flg[idx] &= -1111515137;
        app.btl_chr_flg2[idx] &= -1067265;
        app.btl_chr_flg[idx] |= 524288;
        app.bcombo_ply_flg = false;
        // The message depends on who is acting: a party actor at the front of the queue gets the
        // active form, an enemy actor the passive one. The English text is the same for both.
        if ((int)app.btl_act_que_tbl[0] < (int)app.btl_ply_max)
        {
            if (gameSystem.japan)
            {
                this.btl_msg_log_set2(app, "弾き飛ばした！", 30);
            }
            else
            {
                this.btl_msg_log_set2(app, "Deflected!", 30);
            }
        }
        else if (gameSystem.japan)
        {
            this.btl_msg_log_set2(app, "弾き飛ばされた！", 30);
        }
        else
        {
            this.btl_msg_log_set2(app, "Deflected!", 30);
        }
    }

    /// <summary>
    /// Returns the slot at the front of the action queue as an int, without checking its range.
    /// </summary>
    private int btl_skl_act_cha_get(gameSystem.GameLib app)
    {
        int actor = (int)app.btl_act_que_tbl[0];
        return actor;
    }
}
