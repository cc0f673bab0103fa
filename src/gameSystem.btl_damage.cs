/*
 * Computes battle damage and hit results, builds the turn order and queues damage popups, all
 * through per-combatant arrays on the shared GameLib. Slots below btl_ply_max take the player
 * branches, and higher slots read monster_dat_tbl at idx - btl_ply_max. atk_hit_chk sets
 * attack_hit_flg and the SYS_KEY_BUTTON_ON critical bit in other_flg, and btl_damage_get then
 * reads them. dam_draw_req takes a signed value, adjusts it by equipment and flag bits, and stores
 * it in the first free req_dam_tbl row. que_tbl_fset sorts btl_act_que_tbl by agility for
 * btl_que_tbl_set, and target_reset finds a living replacement target.
 */
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Sets the first KEY_DIR_0 slots to -1, so btl_que_chr_pos_ini_chk skips them until a value is
	/// stored.
	/// </summary>
	void btl_que_chr_pos_ini_init (GameLib app)
	{
		int i = 0;
		for (i = 0; i < KEY_DIR_0; i++) {
			app.btl_que_chr_pos_ini [i] = -1;
		}
	}

	/// <summary>
	/// Passes each slot that is not -1 to btl_que_chr_pos_set as (stored value, slot index).
	/// </summary>
	void btl_que_chr_pos_ini_chk (GameLib app)
	{
		int i = 0;
		for (i = 0; i < KEY_DIR_0; i++) {
			if (app.btl_que_chr_pos_ini [i] != -1) {
				btl_que_chr_pos_set (app, app.btl_que_chr_pos_ini [i], i);
			}
		}
	}

	/// <summary>
	/// Resets one combatant: flags, status, buff modifiers and counters go to zero and alpha goes
	/// to fully visible. str, def, mnd, mdef and agl are restored from their _keep copies.
	/// </summary>
	void btl_chr_clear (GameLib app, int idx)
	{
		app.btl_chr_flg [idx] = 0;
		// Only the bits in each mask are kept; every other bit is cleared.
		app.btl_chr_flg2 [idx] &= 88081408;
		app.btl_chr_flg3 [idx] &= 65536;
		app.btl_chr_stat [idx] = 0;
		app.btl_chr_add_str [idx] = 0;
		app.btl_chr_add_def [idx] = 0;
		app.btl_chr_add_agl [idx] = 0;
		app.btl_chr_add_mnd [idx] = 0;
		app.btl_chr_add_mdef [idx] = 0;
		app.btl_chr_add_str2 [idx] = 0;
		app.btl_chr_add_def2 [idx] = 0;
		app.btl_chr_add_agl2 [idx] = 0;
		app.btl_chr_add_mnd2 [idx] = 0;
		app.btl_chr_add_mdef2 [idx] = 0;
		app.btl_chr_atk2 [idx] = 0;
		app.btl_chr_mnd2 [idx] = 0;
		app.btl_chr_mdef2 [idx] = 0;
		app.btl_chr_alpha [idx] = 100;
		app.btl_chr_alpha_now [idx] = 1f;
		app.btl_chr_str [idx] = app.btl_chr_str_keep [idx];
		app.btl_chr_def [idx] = app.btl_chr_def_keep [idx];
		app.btl_chr_mnd [idx] = app.btl_chr_mnd_keep [idx];
		app.btl_chr_mdef [idx] = app.btl_chr_mdef_keep [idx];
		app.btl_chr_agl [idx] = app.btl_chr_agl_keep [idx];
		int i = 0;
		for (i = 0; i < KEY_DIR_17; i++) {
			stat_counter_set (app, idx, i, 0, 0);
		}
	}

	/// <summary>
	/// Returns 1 when any of bits 1 to KEY_ALL_WORK_IDX is set in the KEY_DIR_3-wide field of
	/// scr_hensu that starts at 602 + cha * KEY_DIR_3, and 0 otherwise. skill_no is not read.
	/// </summary>
	int cha_skill_master_chk (GameLib app, int cha, int skill_no)
	{
		int i = 0;
		int iRet = 0;
		for (i = 0; i < KEY_ALL_WORK_IDX; i++) {
			if (sint_bit_get (app, app.scr_hensu, 602 + cha * KEY_DIR_3, KEY_DIR_3, i + 1) != 0) {
				iRet = 1;
				break;
			}
		}
		return iRet;
	}

	/// <summary>
	/// Sets battle-start flags. For a player slot, bits are set only when fly_down_chk returns 0.
	/// For a monster, each bit tested in column KEY_DIR_7 of its monster_dat_tbl row adds flags.
	/// jskl_set_flg stays true only while this call runs.
	/// </summary>
	void jskill_chk (GameLib app, int idx)
	{
		app.jskl_set_flg = true;
		int i = 0;
		if (idx < app.btl_ply_max) {
			i = app.scr_hensu [269 + idx];
			if (fly_down_chk (app, idx) == 0) {
				app.btl_chr_flg2 [idx] |= 4;
				app.btl_chr_stat [idx] |= 32768;
				// scr_hensu[269 + idx] turns a battle slot into an offset for the block that
				// starts at 824.
				app.scr_hensu [824 + app.scr_hensu [269 + idx]] = 150;
			}
		} else {
			if ((app.monster_dat_tbl [idx - app.btl_ply_max] [KEY_DIR_7] & KEY_DIR_4) != 0) {
				app.btl_chr_flg2 [idx] |= 262144;
			}
			if ((app.monster_dat_tbl [idx - app.btl_ply_max] [KEY_DIR_7] & KEY_DIR_20) != 0) {
				app.btl_chr_flg [idx] |= 8192;
				stat_counter_set (app, idx, 7, 4, 6);
			}
			if ((app.monster_dat_tbl [idx - app.btl_ply_max] [KEY_DIR_7] & 8) != 0) {
				app.btl_chr_flg2 [idx] |= 134217728;
			}
			if ((app.monster_dat_tbl [idx - app.btl_ply_max] [KEY_DIR_7] & 16384) != 0) {
				// Monster models start at cobj_data_obj index 8, so slot idx uses 8 + idx -
				// btl_ply_max.
				Renderer[] renderers = GSYS.cobj_data_obj [8 + idx - app.btl_ply_max].GetComponentsInChildren<Renderer> ();
				int renderer_num = renderers.Length;
				i = 0;
				while (true) {
					if (i >= renderer_num) {
						break;
					}
					renderers [i].castShadows = false;
					renderers [i].receiveShadows = false;
					i++;
				}
				app.btl_chr_flg2 [idx] |= SYS_KEY_BUTTON_MOVE_END;
			}
		}
		app.jskl_set_flg = false;
	}
	
	/// <summary>
	/// Returns the damage use_idx deals to target_idx. mode 0 takes the physical path and any other
	/// value the mnd/mdef path. When btl_com_dat is 9 or 2 and skillIdxSta is at least
	/// KEY_ALL_WORK_IDX, mode is chosen again from the skill row. Skill types 38, 186 and 70
	/// (column 8) can return early with a share of HP.
	/// </summary>
	int btl_damage_get (GameLib app, int use_idx, int target_idx, int mode)
	{
		int than_p = app.btl_chr_def [target_idx] + app.btl_chr_def2 [target_idx];
		int att_p = app.btl_chr_mnd [use_idx] + app.btl_chr_mnd2 [use_idx];
		int mdef_p = app.btl_chr_mdef [target_idx] + app.btl_chr_mdef2 [target_idx];
		int dam = 0;
		int tmpi = 0;
		int dam_rand = 0;
		// chr_lv starts as the target's vit. The mnd path replaces it with the total mdef, and it
		// is later subtracted (divided by 4 or 5) only when the target is a player.
		int chr_lv = app.btl_chr_vit [target_idx];
		
		tmpi = app.btl_chr_str [use_idx] + app.btl_chr_atk2 [use_idx];
		if ((app.btl_com_dat == 9 || app.btl_com_dat == 2) && app.skillIdxSta >= KEY_ALL_WORK_IDX) {
			mode = 0;
			if (skill_data_tbl [app.skillIdxSta] [8] == 118 || skill_data_tbl [app.skillIdxSta] [KEY_DIR_0] == -8 || app.btl_com_dat == 2) {
				mode = 1;
			}
		}
		
		if (mode == 0) {
			// If def is -1 or lower and no critical, renkei clear or equipment 100/228 on
			// btl_com_dat 1 applies, there is a 70% chance of 0 with attack_hit_flg cleared, and
			// otherwise the result is 1. If one of those exceptions applies, def counts as 100.
			if (app.btl_chr_def [target_idx] <= -1) {
				if ((app.other_flg & SYS_KEY_BUTTON_ON) == 0 && app.renkei_atk_clr_flg [use_idx] == false && app.nor_atk_cri_flg [target_idx] == false &&
						!((chr_soubi_chk (app, use_idx, 100) != 0 || chr_soubi_chk (app, use_idx, 228) != 0) && app.btl_com_dat == 1)) {
					if (srnd (app) % 100 < 70) {
						app.attack_hit_flg = false;
						return 0;
					}
					return 1;
				}
				than_p = 100;
			}
		} else {
			// On this path only a def of exactly -1 gives the 70% miss, or else 1.
			if (app.btl_chr_def [target_idx] == -1) {
				if (srnd (app) % 100 < 70) {
					app.attack_hit_flg = false;
					return 0;
				}
				return 1;
			}
		}
		
		if (skill_data_tbl [app.skillIdxSta] [8] == 38 || skill_data_tbl [app.skillIdxSta] [8] == 186) {
			int per_max = 0;
			
			per_max = skill_data_tbl [app.skillIdxSta] [7];
			// When column 11 is 2, the damage leaves the target at column KEY_DIR_0 percent of max
			// HP: max 400 at 25 keeps 100, so 300 current HP gives 200. In other cases column 7 is
			// a percent of current HP: 300 at 50 gives 150, which is then bounded by
			// damage_counter_stop.
			if (skill_data_tbl [app.skillIdxSta] [11] == 2) {
				per_max = app.btl_chr_hp_max [target_idx] * skill_data_tbl [app.skillIdxSta] [KEY_DIR_0] / 100;
				app.dam_limit_flg = true;
				per_max = app.btl_chr_hp_write [target_idx] - per_max;
			} else {
				per_max = app.btl_chr_hp_write [target_idx] * per_max / 100;
				per_max = damage_counter_stop (app, per_max, 0);
			}
			// Against monsters this share is 0 unless btl_esc_flg is set.
			if (app.btl_esc_flg == false && target_idx >= app.btl_ply_max) {
				per_max = 0;
			}
			if ((app.btl_chr_flg [target_idx] & 1) != 0 && target_idx < app.btl_ply_max) {
				per_max /= 2;
			}
			// Type 38 with column 11 equal to 0 returns even 0. Any other zero result falls
			// through to the normal formula.
			if (skill_data_tbl [app.skillIdxSta] [8] == 38 && skill_data_tbl [app.skillIdxSta] [11] == 0) {
				return per_max;
			}
			if (per_max != 0) {
				if (skill_data_tbl [app.skillIdxSta] [8] == 186) {
					app.half_dam_hit_flg = true;
				}
				return per_max;
			}
		} else if (skill_data_tbl [app.skillIdxSta] [8] == 70) {
			int per_max = 0;
			
			// Type 70 returns current HP - 1, leaving 1 HP. This applies to player targets, or to
			// any target when btl_esc_flg is set; otherwise it returns 0.
			app.dam_limit_flg = true;
			if (app.btl_esc_flg != false || target_idx < app.btl_ply_max) {
				per_max = app.btl_chr_hp_write [target_idx] - 1;
			}
			return per_max;
		}
		
		if (mode != 0) {
			int def_hosei;
			
			// Column 7 is a percent of mnd. When column 9 is 112, the percent is random in [column
			// 7, column KEY_DIR_1).
			def_hosei = skill_data_tbl [app.skillIdxSta] [7];
			if (skill_data_tbl [app.skillIdxSta] [9] == 112) {
				def_hosei = srnd (app) % (skill_data_tbl [app.skillIdxSta] [KEY_DIR_1] - skill_data_tbl [app.skillIdxSta] [7]) + skill_data_tbl [app.skillIdxSta] [7];
			}
			dam = att_p * def_hosei / 100;
			// Scales by (att - mdef) / att percent. att 200 and mdef 50 give 75, so dam grows by
			// 75%. For monster targets the cut is floored at -50%.
			def_hosei = (att_p - mdef_p) * 100 / att_p;
			if (def_hosei < -50 && target_idx >= app.btl_ply_max) {
				def_hosei = -50;
			}
			dam += dam * def_hosei / 100;
			app.dam_limit_flg = true;
			chr_lv = app.btl_chr_mdef [target_idx] + app.btl_chr_mdef2 [target_idx];
			dam = add_para_hosei_dam_get (app, use_idx, target_idx, dam, mode);
		} else {
			// Physical base is (str + atk2)^2 / def, so 60 and 40 give 90.
			dam = tmpi * tmpi / than_p;
			app.dam_limit_flg = true;
			dam = add_para_hosei_dam_get (app, use_idx, target_idx, dam, mode);
			if (use_idx < app.btl_ply_max) {
				tmpi = app.scr_hensu [269 + use_idx];
				// A back-row combatant (pos 1) on either side costs a quarter of the damage,
				// applied once per side. For a player attacker this applies only when slot 514 is
				// empty, or when bit 1073741824 is clear and the item's column 1 is neither 1 nor
				// 3. With both sides in the back row, 100 becomes 75 and then 57.
				if (app.scr_hensu [514 + tmpi] < 0 || ((app.btl_chr_flg2 [use_idx] & 1073741824) == 0 && item_dat_tbl [(int)app.scr_hensu [514 + tmpi]] [1] != 1 && item_dat_tbl [(int)app.scr_hensu [514 + tmpi]] [1] != 3)) {
					
					if (app.btl_chr_pos [use_idx] == 1) {
						dam -= dam / 4;
					}
					if (app.btl_chr_pos [target_idx] == 1) {
						dam -= dam / 4;
					}
				}
				// Damage from a player to another player is quartered.
				if (target_idx < app.btl_ply_max) {
					dam /= 4;
				}
			} else {
				if (app.btl_chr_pos [use_idx] == 1) {
					dam -= dam / 4;
				}
				if (app.btl_chr_pos [target_idx] == 1) {
					dam -= dam / 4;
				}
			}
		}
		
		// On a critical, damage is multiplied by 6 with equipment 193, 194 or 195, and by 1.5
		// otherwise. It then gets the random spread, loses chr_lv/4 against players, and a flag-3
		// popup with value 0 is queued for the target.
		if ((app.other_flg & SYS_KEY_BUTTON_ON) != 0 || app.renkei_atk_clr_flg [use_idx] != false || app.nor_atk_cri_flg [target_idx] != false) {
			if (chr_soubi_chk (app, use_idx, 193) != 0 || chr_soubi_chk (app, use_idx, 194) != 0 || chr_soubi_chk (app, use_idx, 195) != 0) {
				dam += dam * 5;
			} else {
				dam += dam / 2;
			}
			
			// The spread is uniform in [-dam/10, +dam/10]: dam 90 gives srnd % 19 - 9, so 81 to
			// 99. Below 10 there is no spread.
			dam_rand = srnd (app) % (dam / 10 * 2 + 1) - dam / 10;
			dam += dam_rand;
			if (target_idx < app.btl_ply_max) {
				dam -= chr_lv / 4;
			}
			dam_draw_req (app, target_idx, 0, 3, 4, 0);
		} else {
			dam_rand = srnd (app) % (dam / 10 * 2 + 1) - dam / 10;
			dam += dam_rand;
			if (target_idx < app.btl_ply_max) {
				dam -= chr_lv / 5;
			}
		}
		// Bit 1 of btl_chr_flg on a player target halves the result.
		if ((app.btl_chr_flg [target_idx] & 1) != 0 && target_idx < app.btl_ply_max) {
			dam >>= 1;
		}
		
		// Type KEY_DIR_11 does not use damage_counter_stop. When column 11 is 0 or 3 and up, the
		// damage is clamped to current HP and raised to 1 if not positive. When it is 1, the
		// damage is quartered and clamped the same way against current SP. When it is 2, the value
		// is not changed.
		if (skill_data_tbl [app.skillIdxSta] [8] == KEY_DIR_11) {
			if (skill_data_tbl [app.skillIdxSta] [11] == 0 || skill_data_tbl [app.skillIdxSta] [11] >= 3) {
				if (app.btl_chr_hp_write [target_idx] < dam) {
					dam = app.btl_chr_hp_write [target_idx];
				} else if (dam <= 0) {
					dam = 1;
				}
			} else {
				if (skill_data_tbl [app.skillIdxSta] [11] == 1) {
					dam /= 4;
					if (app.btl_chr_sp_write [target_idx] < dam) {
						dam = app.btl_chr_sp_write [target_idx];
					} else if (dam <= 0) {
						dam = 1;
					}
				}
			}
		} else {
			dam = damage_counter_stop (app, dam, 0);
		}
		return dam;
	}

	/// <summary>
	/// Rolls the miss first: 2% plus the target's weapon param 14, or 100% with equipment 196. The
	/// critical roll, 3% plus the attacker's weapon param KEY_DIR_1, happens only when the miss
	/// roll does not hit. A -1 from get_wep_param_chk adds nothing.
	/// </summary>
	void atk_hit_chk (GameLib app, int idx, int target, int mode)
	{
		int hit_per = 3;
		int miss_per = 2;
		int wep_idx;
		
		if (idx < app.btl_ply_max) {
			wep_idx = get_wep_param_chk (app, app.scr_hensu [1694 + app.scr_hensu [269 + idx]], KEY_DIR_1);
			if (wep_idx != -1) {
				hit_per += wep_idx;
			}
		}
		if (target < app.btl_ply_max) {
			wep_idx = get_wep_param_chk (app, app.scr_hensu [1694 + app.scr_hensu [269 + target]], 14);
			if (wep_idx != -1) {
				miss_per += wep_idx;
			}
		}
		if (chr_soubi_chk (app, target, 196) != 0) {
			miss_per = 100;
		}
		app.other_flg &= ~SYS_KEY_BUTTON_ON;
		app.nor_atk_hit_flg [target] = false;
		app.nor_atk_cri_flg [target] = false;
		app.attack_hit_flg = true;
		// The flags are already reset, so a tutorial battle always hits and never crits.
		if (app.btl_tut_flg != 0) {
			return;
		}
		if (srnd (app) % 100 < miss_per) {
			app.attack_hit_flg = false;
		} else if (srnd (app) % 100 < hit_per) {
			app.other_flg |= SYS_KEY_BUTTON_ON;
		}
		// Status bits 3328 on the target undo a miss.
		if ((app.btl_chr_stat [target] & 3328) != 0) {
			app.attack_hit_flg = true;
		}
	}

	/// <summary>
	/// A living idx is returned unchanged. Otherwise the search runs over idx's own side: players 0
	/// to btl_ply_max, monsters btl_ply_max to btl_chr_max. mode 3 first tries the first living
	/// slot that is not in the back row, then falls back to the mode's normal rule.
	/// </summary>
	short target_reset (GameLib app, int idx, int mode)
	{
		int i = 0;
		int min = 0;
		int max = 0;
		int area = 4;
		int area_loop_max = area + 6;
		int use_target = 0;
		
		if (app.btl_chr_hp [idx] <= 0) {
			i = app.btl_ply_max;
			max = app.btl_chr_max;
			if (idx < app.btl_ply_max) {
				i = 0;
				max = app.btl_ply_max;
			}
			min = i;
			if (mode == 3) {
				for (; i < max; i++) {
					if (app.btl_chr_hp [i] > 0 && app.btl_chr_pos [i] != 1) {
						break;
					}
				}
				if (i != max) {
					return (short)i;
				}
				i = min;
			}
			// Mode 0 returns the first living slot, or 0 if none is found. On the monster side it
			// looks through areas 4 to area_loop_max - 1 for the first living monster, and falls
			// back to min when none is found.
			if (mode == 0) {
				idx = 0;
				while (i < max) {
					use_target = i;
					if (min == app.btl_ply_max) {
						while (true) {
							use_target = min;
							for (; use_target < max; use_target++) {
								if (area == app.btl_chr_area [use_target] && app.btl_chr_hp [use_target] > 0) {
									break;
								}
							}
							if (use_target != max) {
								break;
							}
							area++;
							if (area >= area_loop_max) {
								if (min == app.btl_ply_max) {
									area = 4;
								} else {
									area = 0;
								}
								use_target = min;
								break;
							}
						}
					}
					if (app.btl_chr_hp [use_target] > 0) {
						idx = use_target;
						break;
					}
					i++;
				}
			} else {
				// Other modes take each living slot in order with a KEY_DIR_ANA_ALL percent
				// chance, rescanning until one is taken. With no living slot the result is min.
				while (true) {
					idx = -1;
					i = min;
					use_target = 0;
					for (; i < max; i++) {
						if (app.btl_chr_hp [i] > 0) {
							use_target++;
							if (srnd (app) % 100 < KEY_DIR_ANA_ALL) {
								idx = i;
								break;
							}
						}
					}
					if (idx != -1) {
						break;
					}
					if (use_target == 0) {
						idx = min;
						break;
					}
				}
			}
		}
		return (short)idx;
	}

	/// <summary>
	/// mode 1 orders players then monsters, and turns monsters 180 degrees unless scr_hensu[317] is
	/// 87 or 94. mode 2 orders monsters then players and swaps each player's row (0 and 1). Any
	/// other mode sorts everyone together, and the whole battle queue starts at btl_act_que_tbl[0].
	/// </summary>
	void btl_que_tbl_set (GameLib app, int mode)
	{
		int i = 0;
		
		app.moji_time = 6;
		if (mode == 1) {
			app.btl_moji_flg |= 0x04;
			app.btl_act_que_tbl [0] = 0;
			que_tbl_fset (app, 0, 0, app.btl_ply_max);
			app.btl_act_que_tbl [app.btl_ply_max] = app.btl_ply_max;
			que_tbl_fset (app, app.btl_ply_max, app.btl_ply_max, app.btl_emy_max);
			act_time_ini (app, 2);
			if (app.scr_hensu [317] != 87 && app.scr_hensu [317] != 94) {
				for (i = app.btl_ply_max; i < app.btl_chr_max; i++) {
					app.btl_chr_vector [i] = 1;
					M_postRotate2 (8 + i - app.btl_ply_max, 0f, 180f, 0f);
				}
			}
		} else if (mode == 2) {
			app.btl_moji_flg |= 0x08;
			app.btl_act_que_tbl [0] = app.btl_ply_max;
			que_tbl_fset (app, 0, app.btl_ply_max, app.btl_emy_max);
			app.btl_act_que_tbl [app.btl_emy_max] = 0;
			que_tbl_fset (app, app.btl_emy_max, 0, app.btl_ply_max);
			for (i = 0; i < app.btl_ply_max; i++) {
				app.btl_chr_vector [i] = 1;
				if (app.btl_chr_pos [i] == 0) {
					app.btl_chr_pos [i] = 1;
				} else {
					app.btl_chr_pos [i] = 0;
				}
				btl_chr_pos_reset (app, i, 0, app.btl_chr_pos [i] * 0.5f, 0.7f, 0.7f, 0.7f);
			}
			act_time_ini (app, 3);
		} else {
			app.btlaniTime = 0;
			app.moji_time = 0;
			app.btl_act_que_tbl [0] = 0;
			que_tbl_fset (app, 0, 0, app.btl_chr_max);
			act_time_ini (app, 0);
			act_time_ini (app, 1);
		}
	}

	/// <summary>
	/// Insertion sort from str_idx: inserts i + min_idx for i from 1 to max - 1, shifting slower
	/// entries right, so ties keep their earlier order. The caller must store min_idx at str_idx
	/// first. From scr_hensu[KEY_DIR_8] 95 up, player agility gains value/5 percent from the block
	/// at 800: 100 with 50 gives 110.
	/// </summary>
	void que_tbl_fset (GameLib app,int str_idx,int min_idx,int max)
	{
		int i = 0;
		int j = 0;
		int k = 0;
		
		for (i = 1; i < max; i++) {
			for (j = i - 1; j >= 0; j--) {
				k = app.btl_chr_agl [app.btl_act_que_tbl [j + str_idx]];
				if (app.btl_act_que_tbl [j + str_idx] < app.btl_ply_max && app.scr_hensu [KEY_DIR_8] >= 95) {
					k += k * app.scr_hensu [800 + app.scr_hensu [269 + app.btl_act_que_tbl [j + str_idx]]] / 100 / 5;
				}
				int agl = app.btl_chr_agl [i + min_idx];
				if (i + min_idx < app.btl_ply_max && app.scr_hensu [KEY_DIR_8] >= 95) {
					agl += agl * app.scr_hensu [800 + app.scr_hensu [269 + i + min_idx]] / 100 / 5;
				}
				if (k < agl) {
					// The index reduces to j + 1 + str_idx, a shift of one slot to the right.
					app.btl_act_que_tbl [i - (i - (j + 1)) + str_idx] = app.btl_act_que_tbl [j + str_idx];
				} else {
					break;
				}
			}
			app.btl_act_que_tbl [j + 1 + str_idx] = (short)(i + min_idx);
		}
	}

	/// <summary>
	/// Adjusts, queues and returns a damage value for idx. targ is the head of the action queue, or
	/// Attack_Target when bit 0x08 of other_flg is set. Negative values (except for flg KEY_DIR_11
	/// or 8) are bounded by magnitude, then may be sent to targ, forced to -1 or zeroed by flag
	/// bits. Positive values are doubled by equipment 246 or 247 and bounded with mode 1.
	/// </summary>
	int dam_draw_req (GameLib app, int idx, int damage, int flg, int time, int wait)
	{
		int i = 0;
		int div_num = 0;
		int targ = (int)app.btl_act_que_tbl [0];
		if ((app.other_flg & 0x08) != 0) {
			targ = app.Attack_Target;
		}
		if (damage < 0) {
			if (flg != KEY_DIR_11 && flg != 8) {
				damage = damage_counter_stop (app, damage * -1, 0) * -1;
				if (damage < 0) {
					if ((app.btl_chr_flg [idx] & 1) != 0 && idx >= app.btl_ply_max) {
						damage = -1;
					}
					if (app.btl_com_dat == 1 || app.btl_com_dat == 9) {
						if ((app.btl_chr_flg2 [idx] & 65536) != 0 && flg != KEY_DIR_9 && app.bcombo_ply_flg == false) {
							// Re-queues the same value on targ with flg KEY_DIR_9 and zeroes it
							// here. The KEY_DIR_9 check keeps it from bouncing twice.
							dam_draw_req (app, targ, damage, KEY_DIR_9, time, wait);
							damage = 0;
						} else if ((app.btl_chr_flg2 [idx] & 128) != 0) {
							damage = -1;
						} else if (app.btl_com_dat == 9) {
						} else if (app.btl_com_dat == 1 && chr_soubi_chk (app, idx, 184) != 0 && flg != KEY_DIR_9) {
							// Equipment 184 sends three times the value to targ, bounded, with
							// effect 226.
							int tm_dmz = damage * 3;
							tm_dmz = damage_counter_stop (app, tm_dmz * -1, 0) * -1;
							dam_draw_req (app, targ, tm_dmz, KEY_DIR_9, time, KEY_DIR_7 + wait);
							efe_pos_set (app, idx, 0);
							effect_request (226, app.efe_pos [0], app.efe_pos [1], app.efe_pos [2], idx + 1, wait, btl_efe_size_get (app, idx), new Vector3 (0f, 0f, 0f), new Vector3 (0f, 0f, 0f));
						}
					} else if (app.btl_com_dat == 2) {
						if ((app.btl_chr_flg2 [idx] & 32768) != 0) {
							damage = -1;
						} else if ((app.btl_chr_flg2 [idx] & 16384) != 0 && flg != KEY_DIR_9 && app.bcombo_ply_flg == false) {
							dam_draw_req (app, targ, damage, KEY_DIR_9, time, wait);
							damage = 0;
						}
					}
					if ((app.btl_chr_flg [idx] & 1077936128) != 0) {
						damage = 0;
					}
					if (damage < 0 && damage < 0 && app.btl_com_dat == 1 && chr_soubi_chk (app, targ, 250) != 0) {
						// With equipment 250 on targ, odd values change sign and even values are
						// quadrupled: -7 gives 7 and -8 gives -32.
						if (damage % 2 == -1) {
							damage *= -1;
						} else {
							damage *= 4;
						}
					}
				}
			}
		} else if (damage > 0) {
			if (chr_soubi_chk (app, idx, 246) != 0 && flg != 1) {
				damage += damage;
			}
			if (chr_soubi_chk (app, idx, 247) != 0 && flg == 1) {
				damage += damage;
			}
			damage = damage_counter_stop (app, damage, 1);
			if ((app.btl_chr_flg3 [idx] & 65536) != 0 && flg != 1) {
				damage = 0;
			}
		}
		// Uses the first of 180 rows whose column 0 is -1. If every row is taken, nothing is
		// queued, but the value is still returned.
		for (i = 0; i < 180; i++) {
			if (app.req_dam_tbl [i] [0] == -1) {
				app.req_dam_tbl [i] [0] = (short)idx;
				app.req_dam_tbl_num [i] = damage;
				app.req_dam_tbl [i] [2] = (short)flg;
				app.req_dam_tbl [i] [3] = (short)time;
				app.req_dam_tbl [i] [6] = app.req_dam_tbl [i] [3];
				app.req_dam_tbl [i] [4] = (short)(wait + app.btl_req_wait_time [idx]);
				app.req_dam_tbl [i] [5] = app.dam_draw_position;
				app.req_dam_tbl [i] [1] = (short)targ;
				app.req_dam_tbl [i] [7] = (short)div_num;
				// In auto battle, a non-negative wait becomes 0, a negative wait becomes half its
				// size, and time drops by 2. Otherwise wait is made positive, and 4 or more frames
				// from damage_bunkai_set add frames - 2 to time (6 frames add 4).
				if (app.btl_auto_flg == true) {
					if (app.req_dam_tbl [i] [4] >= 0) {
						app.req_dam_tbl [i] [4] = 0;
					} else {
						app.req_dam_tbl [i] [4] = (short)(app.req_dam_tbl [i] [4] * -1 / 2);
					}
					app.req_dam_tbl [i] [3] -= 2;
					app.req_dam_tbl [i] [6] = app.req_dam_tbl [i] [3];
				} else {
					if (app.req_dam_tbl [i] [4] < 0) {
						app.req_dam_tbl [i] [4] = (short)(app.req_dam_tbl [i] [4] * -1);
					}
					int use_frame = damage_bunkai_set (app, i, damage);
					if (use_frame >= 4) {
						app.req_dam_tbl [i] [3] += (short)(use_frame - 2);
						app.req_dam_tbl [i] [6] = app.req_dam_tbl [i] [3];
					}
				}
				// Keeps dam_req_idx_max one past the highest row used.
				if (app.dam_req_idx_max < i + 1) {
					app.dam_req_idx_max = (short)(i + 1);
				}
				break;
			}
		}
		return damage;
	}
}
