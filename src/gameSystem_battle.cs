/*
 * Runs the per-action and end-of-battle logic of a battle, all on one shared GameLib state object.
 * btl_data_ini runs before the actor at the head of btl_act_que_tbl acts: it resets per-action
 * state, advances turn counters and may roll a berserker transform. Smaller helpers queue damage
 * popups, apply grouped status effects and stat changes, and track changes in the action queue.
 * q_select runs the three-row retry/revive/quit menu, and btl_retry restores the flag and variable
 * snapshot that btl_retry_data_init must have taken first. exp_dat_set and bskill_master_chk turn
 * gained experience into level-ups and newly learned skills.
 */
using System;
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Three labels per language, indexed by menu row 0..2 in q_select; the japan flag picks which
	/// array is drawn.
	/// </summary>
	string[] retry_str;
	string[] e_retry_str;

	/// <summary>
	/// Resets per-action state for the actor in btl_act_que_tbl[0]. When bcombo_ply_flg is true a
	/// combo is continuing, so turn counters are not advanced and the damage and over-kill tables
	/// are kept. An actor with bit 4 of btl_chr_flg set skips turn counting entirely.
	/// </summary>
	private void btl_data_ini(GameLib app){



		app.btl_auto_flg = app.btl_auto_flg_keep;
		app.trans_action_time		= 0;
		app.trans_chg_flg			= false;
		app.ret_btl_pha_idx			= 0;
		app.skillIdxSta				= 0;

		app.moji_time				= 0;
		app.btl_moji_flg			= 0;
		app.selBtl					= 0;
		app.selBtlBk				= 0;

		// Starts the menu cursor on the lowest set bit among bits 0..4 of btl_act_ring_ico; for a
		// mask of 0b01100 the cursor goes to 2. If no bit is set it stays at 0.
		for(int i=0; i<=4; i++){
			if(((1<<i) & app.btl_act_ring_ico) != 0){
				app.selBtlBk = app.selBtl = i;
				break;
			}
		}
		app.other_flg				= 0;
		app.btlemyTime				= 0;
		app.trans_berserker_mode	= false;

		if((app.btl_chr_flg[app.btl_act_que_tbl[0]] & 4) == 0){
			if(app.bcombo_ply_flg == false){
				app.btl_chr_turn[app.btl_act_que_tbl[0]]++;
				// Slots at btl_ply_max and above are enemies. Only on the turn of slot
				// btl_ply_max+1 does each dead enemy's death-turn counter advance, indexed
				// relative to the first enemy slot.
				if(app.btl_act_que_tbl[0] >= app.btl_ply_max){
					if(app.btl_act_que_tbl[0] == app.btl_ply_max+1){
						for(int i=app.btl_ply_max; i<app.btl_chr_max; i++){
							if(app.btl_chr_hp[i] <= 0)app.btl_chr_death_turn[i-app.btl_ply_max]++;
						}
					}
				}else{
					// A party member with flg3 bit 65536 gains 1 transform gauge, keyed by its
					// character id from scr_hensu[269+slot].
					if((app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) != 0){
						chr_trans_gauge_add(	app,
												app.scr_hensu[269 + app.btl_act_que_tbl[0]],
												1);
					}
				}

				if(app.btl_act_que_tbl[0] < app.btl_ply_max){
					// Berserker roll on scr_hensu[800+character id]. For 50–74 it is a 25% chance
					// and for 75–89 a 50% chance, both only with flg3 bit 65536. For 90–99 it is
					// 75% with the bit and 25% without. At 100 or more it is certain with the bit
					// and 50% without. Below 50 it never triggers.
					if(	(app.scr_hensu[800 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] >= 50) &&
						(app.scr_hensu[800 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] < 75)	){
						if(	((app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) != 0) &&
							(srnd(app)%100 < 25)										){
							app.trans_berserker_mode = true;
						}
					}else if(
						(app.scr_hensu[800 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] >= 75)	&&
						(app.scr_hensu[800 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] < 90)		){
						if(	((app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) != 0) &&
							(srnd(app)%100 < 50)										){
							app.trans_berserker_mode = true;
						}
					}else if(
						(app.scr_hensu[800 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] >= 90)	&&
						(app.scr_hensu[800 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] < 100)	){
						if(	((app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) != 0)	){
							if(srnd(app)%100 < 75)app.trans_berserker_mode = true;
						}else{
							if(srnd(app)%100 < 25)app.trans_berserker_mode = true;
						}
					}else if(app.scr_hensu[800 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] >= 100){
						if(	((app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) != 0)	){
							app.trans_berserker_mode = true;
						}else{
							if(srnd(app)%100 < 50)app.trans_berserker_mode = true;
						}
					}
				}
				// Counts every turn taken outside a combo, by any actor.
				app.btl_all_trun++;
			}
			
			// skl_combo_num_flg lets the combo count survive one action; the flag is cleared
			// further down, so the carry-over lasts one action only.
			if(app.skl_combo_num_flg == false){
				app.skl_combo_num = app.skl_combo_draw_num = app.skl_combo_draw_num_sub = 0;
			}
		}else{
			// For bit-4 actors the combo count resets only when the actor differs from the
			// previous one, so repeated actions by the same actor keep accumulating.
			if(	(app.keep_act_chr_idx != app.btl_act_que_tbl[0]) && (app.skl_combo_num_flg == false)	){
				app.skl_combo_num = app.skl_combo_draw_num = app.skl_combo_draw_num_sub = 0;
			}
		}

		if(app.btl_code_msg_draw_flg){
			btl_msg_log_clear(app);
		}
		// Recorded after the comparison above so that the next call compares against this actor.
		app.keep_act_chr_idx = (sbyte)app.btl_act_que_tbl[0];

		for(int i=0; i<4; i++){
			app.renkei_atk_clr_flg[i] = false;
			app.btl_chr_ptn_cancel_cnt[i] = 0;
		}

		for(int i=0; i<KEY_DIR_0; i++){
			app.btl_chr_drain_damage[i] = 0;
			app.btl_chr_stat_chg_flg[i] = 0;
			app.btl_req_wait_time[i] = 0;
		}

		// Damage and over-kill tallies persist across a combo and are cleared only when a fresh
		// action starts.
		if(app.bcombo_ply_flg == false){
			for(int i=0; i<KEY_DIR_0; i++){
				app.dam_keep_tbl[i] = 0;
				app.over_kill_num[i] = 0;
			}
			app.btl_auto_flg_chg_chk_flg = false;
			app.subsuteyu_flg = false;
			app.skill_act_flg = false;
			app.bcombo_num_idx = 0;
			app.stan_chk_dam_idx = -1;
		}else{
			// Inside a combo, both timers are preset so the next hit follows on without the usual
			// opening delay.
			app.moji_time = app.btlaniTime = KEY_DIR_18;
		}
		app.emy_attack_flg = false;
		app.btl_damage_point = 0;
		app.battle_efe_idx = -1;
		app.selUse = 0;
		app.itemIdx = 0;
		app.itemIdxSta = 0;

		app.damage_wait = 0;
		app.sub_win_idx = 0;
		shared_data.effect_data_num = 0;

		app.reflect_cnt = app.reflect_cnt_keep = 0;
		app.double_atk_death_time = -1;

		app.mov_chk_cnt = app.efe_chk_cnt = 0;
		app.dice_set_num = 0;
		app.btlaniTime2 = -1;

		app.btl_shouhi_ep = app.btl_shouhi_hp = 0;

		// Six steal slots; -1 means no item stolen.
		for(int i=0; i<6; i++){
			app.steal_item_no[i] = -1;
			app.steal_msg[i] = "";
		}

		app.kibako_idx					= 0;
		app.top_tag_idx					= -1;
		app.get_bskill_num				= -1;
		app.dam_req_num					= 0;
		app.dam_req_idx					= -1;

		app.sp_win_flg					= 0;
		app.rand_inori_no				= 0;
		app.livera_draw_idx				= 0;
		app.livera_chr_idx				= 0;
		app.steal_msg_draw_idx			= app.steal_msg_idx = 0;

		app.keep_use_item_no			= 0;
		app.keep_use_item_chr			= 0;

		app.tate_fast_tag				= 0;
		shared_data.wait_ofs			= 0;
		app.ref_dam_pt					= 0;
		app.btl_keep_sp					= 0;

		app.fa_tuika_dam_flg			= false;
		app.btl_menu_flg				= false;
		app.atk_auto_flg				= false;
		app.kaiwa_flg					= false;
		app.inferno_flg					= false;
		app.esc_win_flg					= false;
		app.death_set_flg				= false;
		app.non_act_flg					= false;
		app.mahi_sleep_flg				= false;
		app.rand_dam_req_flg			= false;
		app.dam_limit_flg				= false;
		app.dam_ref_flg					= false;
		app.non_pos_reset_flg			= false;
		app.ran_dam_flg					= false;
		app.tag_set_flg					= false;
		app.nakama_kougeki_flg			= false;
		app.steal_msg_flg				= false;
		app.semi_auto_flg				= false;
		app.trust_skill_flg				= false;
		app.she_hit_flg					= false;
		app.jyogai_flg					= false;
		app.atk_tuigeki_flg				= false;
		shared_data.efe_chr_draw_flg	= 0;
		app.now_turn_chr				= app.btl_act_que_tbl[0];
		app.item_show_mode				= 0;
		app.skl_combo_num_flg			= false;

		// Only party actors open a command menu. With flg2 bit 1073741824 clear, the sub-menu
		// reopens on the remembered cursor; with it set, a plain menu opens at 0 and the backup
		// cursor is reset.
		if(app.btl_act_que_tbl[0] < app.btl_ply_max){
			if((app.btl_chr_flg2[app.btl_act_que_tbl[0]] & 1073741824) == 0){
				sel_ctrl_sub_init(app, 2, app.selBtl, 5, 2, 1);
			}else{
				sel_ctrl_init(app, 2, 0, 1);
				app.selBtlBk = 0;
			}
		}
		if(app.btl_msg_log_time < 0 && app.bcombo_ply_flg == false){
			btl_msg_log_clear(app);
		}
		for(int i=0; i<10; i++){
			shared_data.one_draw_efe_idx[i] = -1;
		}
		app.ply_stat_draw_flg			= 1;

		app.dam_ref_cnt						= 0;
		app.skill_dam_up_flg				= false;
		app.atk_critical_flg				= false;
		app.hoshoku_flg						= false;
		app.half_dam_hit_flg				= false;

		app.ncall_idx						= 0;
		app.btl_counter_use_idx				= -1;
		app.btl_emy_sum_damage				= 0;
		app.btl_skill_idx_bak				= -1;
		app.btl_acm_mov_wait				= 0;
		app.atk_hit_draw_flg				= app.atk_hit_draw_flg2		 = false;
		app.atk_hit_draw_flg_chk			= app.atk_hit_draw_flg_chk2  = false;
		app.drain_cam_set_flg				= false;
		app.yell_tag_keep					= -1;
		app.dam_draw_num					= 0;
		app.btl_efe_cam_roll_flg			= false;
		app.tag_chg_flg						= false;
		app.atk_rot_req_flg					= false;
		app.tag_area_draw_wait				= 0;
		app.drop_item_msg_idx				= 0;
		app.keep_snd_wait					= app.keep_atk_wait = 0;
		app.btl_com_pha						= 0;
		app.drop_item_draw_flg				= false;

		// Drops the references to the previous actor and target objects so they do not carry over
		// into this action.
		now_act_ply_obj = now_tag_obj = null;
		del_motion_name = "";
		now_act_ply_pos = new Vector3(0, 0, 0);
		now_tag_pos = new Vector3(0, 0, 0);
		now_ply_motion_name = "";

		// A full collection, then a wait for finalizers, then a second collection, so objects
		// released by finalizers are reclaimed too. This cost is paid on every action.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		app.atk_spd_up_flg = false;
		app.efe_req_wait_chk = false;
	}

	/// <summary>
	/// Returns 0 if any living party slot holds character id chr, otherwise 1. A character not in
	/// the party also yields 1.
	/// </summary>
	private int chr_death_get(GameLib app, int chr){
		int ret = 1;
		int i;

		for(i=0; i<app.btl_ply_max; i++){
			if(app.btl_chr_hp[i] > 0 && app.scr_hensu[269 + i] == chr){
				ret = 0;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// Positive dam is passed to dam_draw_req negated. The popup type is KEY_DIR_8 unless dam_flg
	/// is non-zero, and on the normal path a negative dam forces type 0. The over-kill path applies
	/// to a positive hit on an enemy with a non-zero over-kill count, when scr_hensu[317] is not
	/// 101 and the enemy number is outside 162–165. It first queues a zero-value KEY_DIR_7 popup,
	/// then the damage 4 frames later. The return value is the value dam_draw_req returns for the
	/// damage popup.
	/// </summary>
	private int dam_draw_req_sub(	GameLib app,
									int idx,
									int dam,
									int wait,
									int dam_flg){
		int dam_flg2 = KEY_DIR_8;

		if(dam_flg != 0){
			dam_flg2 = dam_flg;
		}
		if(	app.over_kill_num[idx] != 0 && dam > 0 &&
			idx >= app.btl_ply_max &&
			app.scr_hensu[317] != 101 &&
			app.btl_emy_no[idx - app.btl_ply_max] != 162 &&
			app.btl_emy_no[idx - app.btl_ply_max] != 163 &&
			app.btl_emy_no[idx - app.btl_ply_max] != 164 &&
			app.btl_emy_no[idx - app.btl_ply_max] != 165	){
			dam_draw_req(app, idx, 0, KEY_DIR_7, 10, wait);
			dam = dam_draw_req(app, idx, dam*-1, dam_flg2, 14, wait+4);
		}else{
			if(dam < 0){
				dam_flg2 = 0;
			}
			dam = dam_draw_req(app, idx, dam*-1, dam_flg2, 14, wait);
		}
		return dam;
	}

	/// <summary>
	/// Status 10 is rolled at rnd. Only if that lands are statuses 9, KEY_DIR_0 and 8 applied at
	/// 200 with their counters set to 5/8, and btl_chr_stat bits 0x4000 and 0x100 cleared in
	/// between. When mode is not 1, status 11 is also rolled at rnd and flg bit 262144 is set.
	/// attack_hit_flg is restored to true at the end, so the result reflects the first roll even if
	/// the later calls change it.
	/// </summary>
	private void all_stat_set(GameLib app, int idx, int mode, int rnd){
		int keep_msg = 0;
		int para_time = 5;
		int para_cnt = 8;

		app.attack_hit_flg = false;
		btl_status_set(app, idx, 10, rnd);
		if(app.attack_hit_flg){
			keep_msg = 1;
			stat_counter_set(app, idx, 2, para_time, para_cnt);
			btl_status_set(app, idx, 9, 200);
			stat_counter_set(app, idx, 1, para_time, para_cnt);
			btl_status_set(app, idx, KEY_DIR_0, 200);
			stat_counter_set(app, idx, 6, para_time, para_cnt);
			app.btl_chr_stat[idx] &= ~(0x00004000|0x00000100);
			btl_status_set(app, idx, 8, 200);
			stat_counter_set(app, idx, 3, para_time, para_cnt);
			if(mode != 1){
				btl_status_set(app, idx, 11, rnd);
				stat_counter_set(app, idx, 4, para_time, para_cnt);
				app.btl_chr_flg[idx] |= 262144;
			}
		}
		if(keep_msg == 1){
			app.attack_hit_flg = true;
		}
	}

	/// <summary>
	/// Lowers stats 4..7 with probability rnd percent; with rnd 30, srnd%100 values 0..29 hit. dat
	/// is negated, and the four changes are staggered by wait, +6, +KEY_DIR_0 and +KEY_DIR_6.
	/// add_dat is -50, or -25 for an enemy target while btl_esc_flg is false.
	/// </summary>
	private void para_all_down_set(	GameLib app,
									int idx,
									int dat,
									int rnd,
									int wait,
									int mode){
		int add_dat;

		if(srnd(app)%100 < rnd){
			add_dat = -50;
			if(app.btl_esc_flg == false && idx >= app.btl_ply_max){
				add_dat = -25;
			}
			dat *= -1;
			para_chg_dat_set(app, idx, dat, wait, 4, 5, 8, KEY_DIR_3, add_dat, 1);
			para_chg_dat_set(app, idx, dat, wait+6, 5, 5, 8, KEY_DIR_4, add_dat, 1);
			para_chg_dat_set(app, idx, dat, wait+KEY_DIR_0, 6, 5, 8, KEY_DIR_5, add_dat, 1);
			para_chg_dat_set(app, idx, dat, wait+KEY_DIR_6, 7, 5, 8, KEY_DIR_6, add_dat, 1);
			app.attack_hit_flg = true;
		}
	}

	/// <summary>
	/// Mirrors para_all_down_set for stats 0..3, with positive dat and the same stagger, but with
	/// no roll and no change to attack_hit_flg.
	/// </summary>
	private void para_all_up_set(	GameLib app,
									int idx,
									int dat,
									int wait){
		para_chg_dat_set(app, idx, dat, wait, 0, 5, 8, 11, KEY_DIR_ANA_ALL, 1);
		para_chg_dat_set(app, idx, dat, wait+6, 1, 5, 8, KEY_DIR_0, KEY_DIR_ANA_ALL, 1);
		para_chg_dat_set(app, idx, dat, wait+KEY_DIR_0, 2, 5, 8, KEY_DIR_1, KEY_DIR_ANA_ALL, 1);
		para_chg_dat_set(app, idx, dat, wait+KEY_DIR_6, 3, 5, 8, 14, KEY_DIR_ANA_ALL, 1);
	}

	/// <summary>
	/// Returns 1 whatever idx is.
	/// </summary>
	private int fly_down_chk(	GameLib app,
								int idx){
		int ret = 1;
		return ret;
	}

	/// <summary>
	/// Returns 1 only when btl_com_dat is 2 and either one of three flag bits is set on the
	/// character or chr_soubi_chk reports item 230.
	/// </summary>
	private int ace_shade_chk(	GameLib app,
								int idx){
		int ret = 0;

		if(app.btl_com_dat == 2){
			if((app.btl_chr_flg[idx] & (0x00004000|0x00080000|0x01000000)) != 0 ||
				chr_soubi_chk(app, idx, 230) != 0							){
				ret = 1;
			}
		}
		return ret;
	}

	/// <summary>
	/// Clamps only negative stat modifiers to 0, so buffs survive, then calls btl_stat_flg_set with
	/// 1 for four status codes.
	/// </summary>
	private void bad_stat_del(	GameLib app,
								int idx){
		if(app.btl_chr_add_agl[idx] < 0)app.btl_chr_add_agl[idx] = 0;
		if(app.btl_chr_add_str[idx] < 0)app.btl_chr_add_str[idx] = 0;
		if(app.btl_chr_add_def[idx] < 0)app.btl_chr_add_def[idx] = 0;
		if(app.btl_chr_add_mnd[idx] < 0)app.btl_chr_add_mnd[idx] = 0;

		btl_stat_flg_set(app, idx, KEY_DIR_4, 1);
		btl_stat_flg_set(app, idx, KEY_DIR_20, 1);
		btl_stat_flg_set(app, idx, USER_KEY_BUTTON_MAX, 1);
		btl_stat_flg_set(app, idx, 128, 1);
	}

	/// <summary>
	/// Three-row menu. When efe_draw_flg is 0 it reads input; once effect bit 0x80 is set it acts
	/// on selAsk. Row 0 costs 100 of the currency in kakin_hensu slot 0, counted together with the
	/// pending btl_shouhi_agp_num. It is greyed out and cannot be confirmed while that total is
	/// below 100.
	/// </summary>
	private void q_select(	GameLib app){
		int i;
		int dat;
		int dat2;
		int dat3;
		int keep_flg = 0;

		if(app.efe_draw_flg == 0){
			// Shortcut keys work only while none of the masked held keys are down. Pressing the
			// key of the row already selected confirms it. Pressing another row's key only moves
			// the cursor in non-touch mode (keep_flg 2 blocks confirmation this frame), but
			// confirms at once in touch mode.
			if(	(app.joyCnt & 0x00000000000004C9L) == 0
				&& (app.joyTrg & 0x0000000000007000L) != 0		){
				dat3 = app.selAsk;
				app.selAsk = get_sc_key_idx(app.joyTrg & 0x0000000000007000L);
				if(dat3 == app.selAsk){
					keep_flg = 1;
				}else{
					if(touch_mode == 0){
						snd_req_sub(app, 13, 1);
						keep_flg = 2;
					}else{
						keep_flg = 1;
					}
				}
			}
			if(keep_flg != 2){
				if((app.joyTrg & _KEY_DIR_SELECT) != 0 || keep_flg != 0){
					// Rows 1 and 2 start closing effect 14. An affordable row 0 sets q_active2 and
					// clears the trigger bits so the same press is not handled again elsewhere.
					if(app.selAsk != 0 || sint_get(app, app.kakin_hensu, 0) + app.btl_shouhi_agp_num >= 100){
						snd_req_sub(app, 14, 1);
						if(app.selAsk != 0){
							efe_set(app, 14, 5, 0, 0, 0);
						}else{
							app.q_active2 = 1;
							app.joyTrg &= ~0x0000000000003400L;
						}
					}
				}else if((app.joyCnt & 0x0000000000000001L) != 0){
					snd_req_sub(app, 13, 1);
					app.selAsk--;
					// Up and down wrap the cursor within 0..2.
					if(app.selAsk < 0){
						app.selAsk = 2;
					}
				}else if((app.joyCnt & 0x0000000000000008L) != 0){
					snd_req_sub(app, 13, 1);
					app.selAsk++;
					if(app.selAsk > 2){
						app.selAsk = 0;
					}
				}
			}
		}else if((app.efe_draw_flg & 0x00000080) != 0){
			// Retry first commits any pending spend to the saved currency, then restores the
			// snapshot.
			if(app.selAsk == 1){
				btl_end_fbx_mov_reset(app);
				if(app.btl_shouhi_agp_num != 0){
					sint_add(app, app.kakin_hensu, 0, app.btl_shouhi_agp_num);
					data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
					app.btl_shouhi_agp_num = 0;
				}
				btl_retry(app);
			//----課金
			}else if(app.selAsk == 0){
				// Revive re-checks affordability, returns to the battle phase, sets flg3 bit 128
				// on every party slot, turns auto battle off, restarts the kept BGM and sends
				// analytics event 84.
				if(sint_get(app, app.kakin_hensu, 0) + app.btl_shouhi_agp_num >= 100){
					app.gamPha = KEY_DIR_22;
					app.btl_pha = 5;
					btl_end_fbx_mov_reset(app);
					for(i=0; i<app.btl_ply_max; i++){
						app.btl_chr_flg3[i] |= 128;
					}
					app.zenmetu_flg = false;
					app.battle_flg = true;
					app.battle_end_flg = false;
					app.scr_flg[KEY_DIR_26] = 0;
					if(japan == true){
						btl_msg_log_set(app, "全回復で復活！！", "",  KEY_DIR_18);
					}else{
						btl_msg_log_set(app, "Revived with full HP!", "",  KEY_DIR_18);
					}
					app.btl_auto_flg = app.btl_auto_flg_keep = false;
					// The cost is kept as pending spend, and it is written to kakin_hensu and
					// saved only when leaving through row 1 or 2.
					app.btl_shouhi_agp_num += -100;
					bgm_stop(app);
					bgm_req(app, app.keep_bgm_no);
					analytics_send_idx(app, 84, 1);
				}
			}else{
				// Quit moves to game phase 5 with a fade and, if map_op_del_flg is set, reloads
				// the map images first.
				app.gamPha = 5;
				app.fade_cnt = 5;
				if(app.map_op_del_flg){
					image_ptn_set_name_png(app, "set1", KEY_DIR_27, null, -1, KEY_DIR_13, KEY_ALL_WORK_IDX);
					image_ptn_set_name_png(app, "set", KEY_DIR_SHARP, sys03_ptn, 418, KEY_DIR_14, KEY_ALL_WORK_IDX);
					menu_bup_img_reset(app);
					app_image_load();
					app.map_op_del_flg = false;
				}
				if(app.btl_shouhi_agp_num != 0){
					sint_add(app, app.kakin_hensu, 0, app.btl_shouhi_agp_num);
					data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
					app.btl_shouhi_agp_num = 0;
				}
			}

			// Retry and quit discard the battle rewards and destroy the enemy effect objects,
			// requesting a resource unload.
			if(app.selAsk != 0){
				app.skl_combo_draw_num = app.skl_combo_draw_num_sub = app.skl_combo_num = 0;
				app.btl_get_exp = 0;
				app.btl_get_gold = 0;
				app.btl_get_exp_bonus = app.btl_get_gold_bonus = app.btl_get_skill_point_bonus = 0;
				app.get_item_cnt = 0;
				for(i = 0; i < app.btl_chr_max; i++){
	        		if(i >= app.btl_ply_max && app.btl_efe_obj_id_emy[i-app.btl_ply_max] != null){
	        			UnityEngine.Object.Destroy(app.btl_efe_obj_id_emy[i-app.btl_ply_max]);
	        			app.btl_efe_obj_id_emy[i-app.btl_ply_max] = null;
	        			GSYS.res_unload_req_flg = 1;
	        		}
	        	}
				efe_all_reset(0, 0);
			}
			// Returns the menu to its input phase.
			app.efe_draw_flg = 0;
		}
		
		// Drawn only until revive is confirmed. Rows sit 62 px apart from y 250. The selected row
		// is yellow with style bit 4, and an unaffordable row 0 is grey and loses that bit.
		if(app.q_active2 == 0){
			setFont(0, KEY_DIR_14);
			for(i=0; i<3; i++){
				dat = KEY_DIR_20;
				dat2 = 1;
				__setColor(app, 0xFFFFFF);
				if(i == app.selAsk){
					dat = 16384+64;
					__setColor(app, 0xFFFF00);
					setHutiColor(app, 0);
					dat2 |= 4;
				}
				if(i == 0&&sint_get(app, app.kakin_hensu, 0) + app.btl_shouhi_agp_num < 100){
					if(i == app.selAsk){
						dat2 &= ~4;
					}
					__setColor(app, 0x808080);
				}
				// The correction flag is cleared only while each row's window and touch key are
				// registered, then set back to 1.
				app.sys_key_req_hosei_flg = 0;
				window_draw3(app, 82, 250+i*62-7, 800, KEY_DIR_SC_DN, dat);
				sys_key_req(KEY_DIR_0+i, 80, 250+i*62-9, 800, KEY_DIR_MOVE, 1, 2);
				app.sys_key_req_hosei_flg = 1;
				if(japan == true){
					drawString_sub(app, retry_str[i], 480, 252+i*62, dat2);
				}else{
					drawString_sub(app, e_retry_str[i], 480, 252+i*62, dat2);
				}
			}
			setFont(0, KEY_DIR_14);
		}
	}

	/// <summary>
	/// Snapshots 2000 flags, 3000 variables and the field for btl_retry. The counts must match
	/// those in btl_retry.
	/// </summary>
	private void btl_retry_data_init(	GameLib app){
		int i;

		for(i=0; i<2000; i++){
			app.mem_flg_btl[i] = app.scr_flg[i];
		}
		for(i=0; i<3000; i++){
			app.mem_hensu_btl[i] = app.scr_hensu[i];
		}
		app.mem_scr_btl_field = app.scr_btl_field;
		app.btl_retry_flg = 0;
	}

	/// <summary>
	/// Restores the btl_retry_data_init snapshot and returns to the KEY_DIR_MOVE phase. The
	/// big-enemy state is kept only when the first enemy slot has flg2 bit 4194304.
	/// </summary>
	private void btl_retry(	GameLib app){
		int i;

		for(i=0; i<2000; i++){
			app.scr_flg[i] = app.mem_flg_btl[i];
		}
		for(i=0; i<3000; i++){
			app.scr_hensu[i] = app.mem_hensu_btl[i];
		}
		app.gamPha = KEY_DIR_MOVE;
		app.scr_btl_field = app.mem_scr_btl_field;
		bgm_stop(app);
        app.btl_retry_flg = 1;
        app.kp_big_emy_flg = app.big_emy_flg;
        if((app.btl_chr_flg2[app.btl_ply_max]&4194304) == 0){
        	app.kp_big_emy_flg = false;
        }
        // Frees six object records at 8+i and six textures at 108+i. The KEY_DIR_SC_UP records are
        // freed only when shadow_use_flg is off.
        for(i=0; i<6; i++){
        	deleteGameObjectRec(8+i);
        	if(!app.shadow_use_flg){
				deleteGameObjectRec(KEY_DIR_SC_UP+i);
			}
			deleteTexRec(108+i);
        }
        // Rebuilds each party member's transform object in its untransformed state.
        for(i=0; i<app.btl_ply_max; i++){
			cha_btl_trans_obj_reset(app, app.scr_hensu[269 + i]);
			cha_btl_trans_obj_set(app, app.scr_hensu[269 + i], 0);
		}
	}

	/// <summary>
	/// Linear scan over 180 entries; returns 1 as soon as tag is found, else 0.
	/// </summary>
	private int tag_sel_chk(	GameLib app,
								int tag){
		int ret = 0;
		int i;

		for(i=0; i<180; i++){
			if(app.btl_tag_set_tbl[i] == tag){
				ret = 1;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// With time -1, returns 1 if any party slot still has a non-zero animation or count in any of
	/// the three level-up tables. Otherwise it returns 1 when a slot's first-table animation equals
	/// time.
	/// </summary>
	private int party_lvup_ani_end_chk(GameLib app, int time){
		int i;
		int ret = 0;

		for(i=0; i<app.btl_ply_max; i++){
			if(time == -1){
				if(	app.lvup_ani[0][i] > 0 || app.lvup_cnt[0][i] > 0 ||
					app.lvup_ani[1][i] > 0 || app.lvup_cnt[1][i] > 0 ||
					app.lvup_ani[2][i] > 0 || app.lvup_cnt[2][i] > 0){
					ret = 1;
					break;
				}
			}else{
				if(app.lvup_ani[0][i] == time){
					ret = 1;
					break;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Mode 0 returns 1 if any party slot has skills pending. Other modes count the slots whose
	/// display index has reached their pending total.
	/// </summary>
	private int party_skill_get_chk(GameLib app, int mode){
		int ret = 0;
		int i;

		if(mode == 0){
			for(i=0; i<app.btl_ply_max; i++){
				if(now_get_skill_max(app, i) != 0){
					ret = 1;
					break;
				}
			}
		}else{
			for(i=0; i<app.btl_ply_max; i++){
				if(app.get_skill_tbl_idx[i] >= now_get_skill_max(app, i)){
					ret++;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Clears the move and rotate requests of KEY_DIR_18 slots: indices to -1, vectors to zero and
	/// rotations to identity.
	/// </summary>
	private void mov_rol_req_reset(GameLib app){
		int i;
		int j;

		for(i=0; i<KEY_DIR_18; i++){
			for(j=0; j<6; j++){
				app.btl_chr_trans_req[i,j] = -1;
			}
			for(j=0; j<2; j++){
				app.btl_chr_trans_reqf[i,j].x = 0.0f;
				app.btl_chr_trans_reqf[i,j].y = 0.0f;
				app.btl_chr_trans_reqf[i,j].z = 0.0f;
			}
		}
		for(i=0; i<KEY_DIR_18; i++){
			for(j=0; j<4; j++){
				app.btl_chr_rotate_req[i,j] = -1;
			}
			for(j=0; j<2; j++){
				app.btl_chr_rotate_reqf[i,j] = Quaternion.identity;
			}
		}
	}

	/// <summary>
	/// Saves the current queue order, with each entry's age counter set to 0.
	/// </summary>
	private void act_tbl_copy(GameLib app){
		for(int i=0; i<KEY_DIR_0; i++){
			app.keep_act_que_tbl[i, 0] = app.btl_act_que_tbl[i];
			app.keep_act_que_tbl[i, 1] = 0;
		}
	}

	/// <summary>
	/// In auto battle the saved copy is re-synced and 0 is returned. Otherwise it returns 1 if any
	/// slot differs. With mode 1, a differing slot is adopted once its counter reaches 6, so a
	/// change seen on six mode-1 calls syncs on the sixth.
	/// </summary>
	private int keep_act_tbl_chk(GameLib app, int mode){
		int i;
		int ret = 0;

		if(app.btl_auto_flg){
			act_tbl_copy(app);
			return 0;
		}
		for(i=0; i<KEY_DIR_0; i++){
			if(app.keep_act_que_tbl[i, 0] != app.btl_act_que_tbl[i]){
				ret = 1;
				if(mode == 1){
					app.keep_act_que_tbl[i, 1]++;
					if(app.keep_act_que_tbl[i, 1] >= 6){
						app.keep_act_que_tbl[i, 0] = app.btl_act_que_tbl[i];
						app.keep_act_que_tbl[i, 1] = 0;
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Returns the first saved slot holding dat, or KEY_DIR_0 if none does, so callers must
	/// range-check the result.
	/// </summary>
	private int keep_act_tbl_idx_get(GameLib app, int dat){
		int i = 0;
		for(i=0; i<KEY_DIR_0; i++){
			if(app.keep_act_que_tbl[i, 0] == dat){
				break;
			}
		}
		return i;
	}

	/// <summary>
	/// Mode 0 caps at 99. Other modes read the cap from scr_hensu[450+chr+(mode-1)*8]; mode 2 and
	/// chr 3 read index 461. Returns 1 once lv has reached the cap.
	/// </summary>
	private int lv_up_cap_chk(	GameLib app,
								int chr,
								int lv,
								int mode){
		int ret = 0;

		if(mode != 0){
			if(app.scr_hensu[450 + chr + ((mode - 1) * 8)] <= lv){
				ret = 1;
			}
		}else{
			if(lv >= 99){
				ret = 1;
			}
		}
		return ret;
	}

	/// <summary>
	/// In mode 2 idx is already a character id; otherwise it is a party slot. The weapon type
	/// selects a block of KEY_DIR_18 skill entries, with its end clamped to 120.
	/// </summary>
	private void bskill_master_chk(	GameLib app,
									int idx,
									int mode){
		int i;
		int j;
		int chr;
		int wtype;

		if(mode == 2){
			chr = idx;
		}else{
			chr = app.scr_hensu[269 + idx];
		}
		wtype = get_wep_type(app, chr, 0);
		j = 0 + ((wtype + 1) * KEY_DIR_18);
		if(j > 120){
			j = 120;
		}
		for(i=0 + (wtype * KEY_DIR_18); i<j; i++){
			// A skill unlocks once level+1 reaches column 6 of its entry and its bit (i+1) is
			// still clear. In mode 0 it is also appended to the slot's pending list while that
			// list is below KEY_DIR_18.
			if(	app.scr_hensu[738 + chr] + 1 >= skill_data_tbl[i][6] &&
				sint_bit_get(app, app.scr_hensu, 602 + (chr * KEY_DIR_3), KEY_DIR_3, (i + 1)) == 0){
				sint_bit_set(app, app.scr_hensu, 602 + (chr * KEY_DIR_3), KEY_DIR_3, (i + 1), 1);
				if(mode == 0){
					int k = now_get_skill_max(app, idx);
					if(k < KEY_DIR_18){
						app.btl_get_skill[idx][k] = (short)(i + 1);
					}				
				}
			}
		}
	}

	/// <summary>
	/// scr_hensu[746+chr*2] holds the experience still needed for the next level. For each level
	/// gained the next requirement is added back until the value is positive. At level 10 with 30
	/// remaining and num 100, the value becomes -70, one level is counted and ply_next_lv[11] is
	/// added. Returns the levels gained in this call, while lvup_cnt[0][i] keeps accumulating
	/// across calls.
	/// </summary>
	private int exp_dat_set(	GameLib app,
								int i,
								int num){
		int j;
		int lvup_cnt = 0;

		int chr;

		chr = app.scr_hensu[269 + i];
		if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) > 0 && (app.btl_chr_flg[i] & (0x00000001<<19)) == 0){
			sint_add(app, app.scr_hensu, 746 + (chr * 2), num * -1);
			while(sint_get(app, app.scr_hensu, 746 + (chr * 2)) <= 0){
				// At an effective level of 998 the remainder is zeroed and levelling stops.
				if(app.scr_hensu[738 + chr] + app.lvup_cnt[0][i] >= 998){
					sint_set(app, app.scr_hensu, 746 + (chr * 2), 0);
					break;
				}
				app.lvup_cnt[0][i]++;
				if(app.scr_hensu[738 + chr] + app.lvup_cnt[0][i] < 98){
					sint_add(app, app.scr_hensu, 746 + (chr * 2), ply_next_lv[app.scr_hensu[738 + chr] + app.lvup_cnt[0][i]]);
				}else{
					// Beyond the first table, requirements come in steps of 100 levels; effective
					// level 250 uses ply_next_lv2[(250-99)/100] = ply_next_lv2[1], and the index
					// is clamped to the table.
					j = ((app.scr_hensu[738 + chr] + app.lvup_cnt[0][i]) - 99) / 100;
					if(j < 0){
						j = 0;
					}else if(j >= ply_next_lv2.Length){
						j = ply_next_lv2.Length-1;
					}
					sint_add(app, app.scr_hensu, 746 + (chr * 2), ply_next_lv2[j]);
				}
				lvup_cnt++;
			}
			// The running experience total is capped at 999999999.
			sint_add(app, app.scr_hensu, 808 + (chr * 2), num);
			if(sint_get(app, app.scr_hensu, 808 + (chr * 2)) > 999999999){
				sint_set(app, app.scr_hensu, 808 + (chr * 2), 999999999);
			}
		}

		return lvup_cnt;
	}

	/// <summary>
	/// Clears the pending-skill lists and display indices of four fixed slots.
	/// </summary>
	private void get_skill_tbl_clear(GameLib app){
		int i;
		int j;
		for(i = 0;i < 4;i++){
			app.get_skill_tbl_idx[i] = 0;
			for(j = 0;j < KEY_DIR_18;j++){
				app.btl_get_skill[i][j] = 0;
			}
		}
	}
}
