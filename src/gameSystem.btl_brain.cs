/*
 * Chooses the action for an auto-controlled party member in battle and provides the helpers it
 * relies on. auto_brain_set loops until an action code sticks: 0 attack, 6 guard, 2 a skill from
 * types 9 to 10, 1 and 3 attack-type skills, 5 an item. Each choice comes from the job's brain
 * table, either as a forced pick or as a weighted draw; a branch that finds nothing usable resets
 * the code to -1, and the loop then falls back to attack or guard. The helpers build candidate
 * lists in app.have_item_list and app.bh_item_list, find hurt or ailing allies, and pick heal
 * items and skills. They pass results through shared fields on app (Attack_Target, itemIdx,
 * skillIdxSta, k_skl_idx, selUse), so the order of calls decides which values survive.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// ゲームシステムクラス
/// </summary>
public partial class gameSystem {


	//ダメージ段階テーブル
	private int[] dam_dankai_tbl;

	/// <summary>
	/// ijyou_tbl, heel_item_tbl and heel_skill_tbl are read with the same index j in
	/// stat_abnormal_chr_get. The loop is bounded by ijyou_tbl.Length, so the other two tables must
	/// be at least that long.
	/// </summary>
	private int[] ijyou_tbl;
	private int[] heel_item_tbl;
	private int[] heel_skill_tbl;
	/// <summary>
	/// best_heel_item_get scans this table in order and takes the first owned entry that covers the
	/// HP deficit. Entries of 10 or more are only accepted when the target's SP is also at or below
	/// half.
	/// </summary>
	private int[] hp_heel_item_tbl;
	/// <summary>
	/// Entries below 10 take their heal value from item_effect_no_tbl; larger entries take it from
	/// item_heal_hmp_add_tbl[1][entry-10].
	/// </summary>
	private int[] sp_heel_item_tbl;
	/// <summary>
	/// best_heel_skill_get scans this table for single-target heals and zen_hp_heel_item_tbl when
	/// its mode is 1.
	/// </summary>
	private int[] hp_heel_item_tbl_num;
	private int[] zen_hp_heel_item_tbl;

	/// <summary>
	/// sup_skill_tbl, sup_chk_para_tbl, sort_mode_tbl and chk_flg_tbl are parallel by index.
	/// chk_flg_tbl picks the flag word to test: 0 btl_chr_flg, 1 btl_chr_flg2, 2 btl_chr_stat,
	/// anything else btl_chr_flg3.
	/// </summary>
	private int[] sup_skill_tbl;
	private int[] sup_chk_para_tbl;
	private int[] sort_mode_tbl;
	private int[] chk_flg_tbl;
	private short[][] item_heal_hmp_add_tbl;

	// 防御 (job = scr_hensu[269+chr_idx]): 構えのモーション、ゲージ、装備 239 の能力アップ
	private void btl_guard_act_set( GameLib app, int chr_idx, int job )
	{
		app.btl_chr_flg[chr_idx] |= 1;
		btl_animation_req(job , 5, 0.05f, 1);
		btl_animation_req(job , 6, 0.0f, 2);
		// Mask 7936 covers bits 8 to 12 of the status word. If any of them is set, or HP is under
		// a fifth of max (e.g. max 500 means under 100), the fixed motion 15 is used instead of
		// motion_chg_chk's choice.
		if((app.btl_chr_stat[chr_idx] & 7936) != 0 ||
			app.btl_chr_hp[chr_idx] < (app.btl_chr_hp_max[chr_idx] / 5)){
			obj_ani_end_set(app , 15 , job, 5);
		}else{
			obj_ani_end_set(app , motion_chg_chk(app,chr_idx , 1)  , job, 5);
		}

		// The gauge drops by 8 only when scr_hensu[20] is at least 95 and the character lacks
		// flag3 bit 65536.
		if(app.scr_hensu[20] >= 95){
			if((app.btl_chr_flg3[chr_idx]&65536)==0){
				chr_trans_gauge_add(app,job , -8 );
			}
		}
		if(chr_soubi_chk(app,chr_idx , 239) != 0){
			para_all_up_set(app,chr_idx,25,0);
			item_kouka_msg_set(app,239,1);
		}

		// The battle phase is set last, after motions, gauge and equipment bonuses are in place.
		app.btl_pha = 5;
	}

	/// <summary>
	/// Works out the action for chr_idx and leaves it in app: the target in Attack_Target and
	/// selUse, plus skill or item data through the *_use_dat_set calls. The outer loop is left only
	/// through the break after a branch keeps koudou other than -1.
	/// </summary>
	private void auto_brain_set( GameLib app, int chr_idx )
	{	//戦闘オートの判断
		int koudou = -1;
		int mp_hyouka = 4;
		int abl_chr_no;
		int job;
		int i, j,k1,k2;
		int att;
		short tag;
		bool focus_chg;
		bool nor_atk_flg;

		// The per-job value scr_hensu[1013+job] is tested throughout against 0, 3, 4, 10 and 99 to
		// change how choices are made.
		job = app.scr_hensu[269+chr_idx];

		app.skillIdxSta=0;
		app.k_skl_idx=0;
		koudou=-1;
		btl_target_reset(app);
		
		// Tries area indices from 4 upward until area_emy_idx_get gives something other than -1.
		// Once j passes 10 the search stops and btl_ply_max is used as the target.
		j=4;
		tag=-1;
		do{
			tag=(short)area_emy_idx_get(app,j);
			j++;
			if(j>10){
				j=4;
				tag = app.btl_ply_max;
				break;
			}
		}while( tag == -1 );
		app.Attack_Target=(short)target_reset(app,tag,0);

		// tag holds this default target so a failed branch can restore Attack_Target before the
		// fallback, since helpers such as stat_abnormal_chr_get overwrite it.
		tag = app.Attack_Target;

		// The skill-list filter value is 6, or stays 4 when the character has flag3 bit 65536.
		if((app.btl_chr_flg3[chr_idx]&65536)==0){
			mp_hyouka=6;
		}

		while( true ){

			// Forced pick: outside combo, with per-job value 0 or 99 and a positive
			// auto_brain_hosei_chk count, the action in column 1 is used and the count is cleared.
			// The count grows at the end of this method whenever the action chosen differs from
			// that column.
			if(!app.bcombo_ply_flg && (app.scr_hensu[1013+job] == 0 || app.scr_hensu[1013+job]==99)  && app.auto_brain_hosei_chk[chr_idx]>0){
				koudou = app.job_brain_tbl[job,1];
				app.auto_brain_hosei_chk[chr_idx] = 0;
				if(!app.bcombo_ply_flg){
					if(koudou==3 && (app.btl_chr_flg2[chr_idx]&33554432)!=0){
						koudou=0;
					}
				}
			}else{
				// Weighted draw over 7 pairs of (chance, action) in columns 2i and 2i+1. The
				// chance is multiplied by 1 or 2 from sakusen_num_chg_get mode 4, and the first
				// pair whose roll srnd%100+1 falls below it wins. For example, chance 30 doubled
				// to 60 accepts rolls of 1 to 59. If no pair wins, the draw repeats.
				while( koudou == -1 ){
					for(i=0;i<7;i++){
						abl_chr_no = app.job_brain_tbl[job,i*2];
						k2 = app.job_brain_tbl[job,i*2+1];

						abl_chr_no *= sakusen_num_chg_get(app,k2,4,chr_idx);
						
						if(srnd(app)%100+1 < abl_chr_no){
							koudou=k2;
							if(!app.bcombo_ply_flg){
								if(koudou==3 && (app.btl_chr_flg2[chr_idx]&33554432)!=0){
									koudou=-1;
								}
							}
							//コンボのときはスキルと組み打ちのみ
							if(!app.bcombo_ply_flg || koudou==3 || koudou==1 || koudou==2){
								break;
							}
							koudou=-1;
						}
					}
				}
			}

			// Per-job values 10 and 4 turn a plain attack into a guard.
			if(app.scr_hensu[1013+job] == 10 ||  app.scr_hensu[1013+job] == 4){
				if(koudou == 0){
					koudou = 6;
				}
			}

			if(koudou != -1){

				app.have_item_list_max=0;
				app.itemIdxSta=(short)(app.itemIdx=0);
				nor_atk_flg = false;
				switch(koudou){
				// Enemy targets are addressed as btl_ply_max plus selUse. nor_atk_tag_set can then
				// adjust the target for the actor at the head of btl_act_que_tbl.
				case 0:
					btl_attack_dat_set(app);
					btl_target_reset(app);
					fast_tag_set(app, 1);
					app.Attack_Target=(short)target_reset(app,app.selUse + app.btl_ply_max,0);
					app.Attack_Target=(short)nor_atk_tag_set(app,app.btl_act_que_tbl[0],app.Attack_Target);
					break;
				case 6:
					btl_guard_act_set(app, chr_idx, job);
					break;

				// Healing priority runs inside a do-while that is only left by break. First, an
				// ally at 30% HP or less: use a whole-party heal if at least two allies are under
				// the mode-3 threshold (40 or 60%). Next, a revive skill (55) when more than one
				// ally is at 0 HP. Then a status cure, then a single heal under the mode-1
				// threshold, and finally a support skill.
				case 2:
					app.have_item_list_max=0;
					use_skill_list_set(app,7,job,mp_hyouka);
					if(app.have_item_list_max!=0){
						have_skill_list_data_get(app,9,10);
						if(app.bh_item_list_max!=0){
							app.skillIdxSta=(app.k_skl_idx=-1);
							k1=-1;
							do{
								i=hp_down_chr_get(app,30,-1);
								if(i!=-1){
									k2 = sakusen_num_chg_get(app,0,3,chr_idx);
									if( hp_down_chr_get(app,k2,0) >= 2){
										k1=best_heel_skill_get(app,i,1,chr_idx);
									}

									if(k1==-1){
										// Counts allies in the same btl_chr_pos as ally i who are
										// at or below 50% HP. Two or more selects mode 2 of
										// best_heel_skill_get; otherwise mode 0, a single-target
										// heal, is used.
										k1=hp_down_chr_tate_get(app,50,i);
										if(k1 > 1 ){
											k1=best_heel_skill_get(app,i,2,chr_idx);
										}else{
											k1=-1;
											k1=best_heel_skill_get(app,i,0,chr_idx);
										}
									}
									if(k1!=-1){
										app.Attack_Target=(short)i;
										tag=app.Attack_Target;
										break;
									}
								}
								i=hp_down_chr_get(app,0,-1);
								if(i!=-1 && hp_down_chr_get(app,0,0) > 1){
									k1=have_item_list_idx_get(app,55,0);
									if(k1!=-1){
										app.Attack_Target=(short)i;
										tag=app.Attack_Target;
										break;
									}
								}
								// stat_abnormal_chr_get sets Attack_Target and itemIdx itself, so
								// k1 is copied from itemIdx here.
								if(stat_abnormal_chr_get(app,1) != -1){
									k1=app.itemIdx;
									break;
								}
								i=hp_down_chr_get(app,sakusen_num_chg_get(app,0,1,chr_idx),-1);
								if(i!=-1){
									k1=best_heel_skill_get(app,i,0,chr_idx);
									if(k1!=-1){
										app.Attack_Target=(short)i;
										tag=app.Attack_Target;
										break;
									}
								}
								i=skill_all_up_kouka_tag_chk( app, 0 );
								if( i!=-1 ){
									app.Attack_Target=(short)i;
									tag=app.Attack_Target;
									k1=app.itemIdx;
									break;
								}
								break;
							}while(true);
							// k1 indexes have_item_list. In combo only the skill indices are kept
							// and no use data is written.
							if(k1!=-1){
								app.k_skl_idx=app.have_item_list[k1];
								app.skillIdxSta=app.have_item_list[k1];
								if(koudou_ply_chk(app,koudou,app.Attack_Target,chr_idx)!=0){
									if(!app.bcombo_ply_flg){
										app.selUse=app.Attack_Target;
										btl_target_set(app,app.Attack_Target);
										btl_skill_use_dat_set(app,k1,app.Attack_Target);
									}
									break;
								}
							}
						}
					}
					app.k_skl_idx=0;
					app.skillIdxSta=0;
					koudou=-1;
					break;
				case 1:
				case 3:
					if(koudou==1){
						att=7;
						app.have_item_list_max=0;
						use_skill_list_set(app,att,job,mp_hyouka);
					}else{
						app.have_item_list_max=0;
						use_skill_list_set(app, -1 , job,mp_hyouka);
					}
					if(app.have_item_list_max!=0){
						j=6;
						focus_chg = false;
						if(!app.bcombo_ply_flg){
							// When at least 6 non-attack, non-guard decisions have passed (or it
							// is turn 1) and the escape flag is off, there is a 60% chance of a
							// focus pick. That pick uses only type-10 skills, resets the counter,
							// and later aims at the actor itself.
							if(app.brain_action_time[chr_idx]>=j || app.btl_chr_turn[chr_idx]==1){
								if(!app.btl_esc_flg && srnd(app)%100< 60 ){
									//脳波集中
									have_skill_list_data_get_sub(app,koudou,0,chr_idx);
									app.brain_action_time[chr_idx]=0;
									focus_chg=true;
								}else{
									have_skill_list_data_get_sub(app,koudou,1,chr_idx);
								}
							}else{
								have_skill_list_data_get_sub(app,koudou,1,chr_idx);
							}
						}else{
							have_skill_list_data_get_sub(app,koudou,1,chr_idx);
						}

						if(app.bh_item_list_max!=0){
							app.k_skl_idx=app.skillIdxSta=-1;
							// Tries up to 4 candidates, or all of them when the per-job value is 0
							// or 99, capped at the list size. Each is taken with the mode-0
							// chance, and the entry at the end of the list is taken regardless of
							// the roll when the loop reaches it. Effect codes 20 and 92 are
							// rejected here.
							k1=sakusen_num_chg_get(app,0,2,chr_idx);
							for(j=0;j<k1;j++){
								k2 = sakusen_num_chg_get( app, j , 0 , chr_idx );
								if( srnd(app)%100<k2 || j==app.bh_item_list_max-1){
									app.k_skl_idx=app.have_item_list[app.bh_item_list[j]];
									app.skillIdxSta=app.have_item_list[app.bh_item_list[j]];
									if(app.Attack_Target!=-1 && koudou_ply_chk(app,koudou,app.Attack_Target,chr_idx)!=0 && skill_data_tbl[(int)app.skillIdxSta][8] != 20 && skill_data_tbl[(int)app.skillIdxSta][8] != 92){
										if(!app.bcombo_ply_flg){
											if(!focus_chg){
												// selUse stores the enemy target relative to
												// btl_ply_max.
												app.selUse=(app.Attack_Target-app.btl_ply_max);
											}else{
												app.selUse=(app.Attack_Target=(short)chr_idx);
											}
											btl_skill_use_dat_set(app,app.bh_item_list[j],app.Attack_Target);
										}
										break;
									}
									app.k_skl_idx=app.skillIdxSta=-1;
								}
							}
							// skillIdxSta is reset to -1 after every rejected candidate, so a
							// value other than -1 here means a skill was accepted.
							if(app.skillIdxSta!=-1){
								break;
							}
						}else if( app.scr_hensu[1013+job] != 99 &&  app.scr_hensu[1013+job] != 3 ){
							nor_atk_flg = true;
						}
					}else if(app.scr_hensu[1013+job] != 99 &&  app.scr_hensu[1013+job] != 3 ){
						nor_atk_flg = true;
					}
					app.k_skl_idx=app.skillIdxSta=0;
					koudou=-1;
					break;
				case 5:
					app.have_item_list_max=0;
					// Item priority: a heal for an ally at 30% HP or less, then a status cure,
					// then SP for an ally at 50% SP or less. After that comes a heal under the
					// mode-1 HP threshold, then item 18 or 19 for an ally at 0 HP. Last is a
					// support item, tried only once brain_action_time reaches 2, or 4 while the
					// escape flag is set.
					btl_item_list_set(app,70,1,25);
					app.itemIdx=-1;
					if(app.have_item_list_max!=0){
						do{
							i=hp_down_chr_get(app,30,-1);
							if(i!=-1){
								app.itemIdx=best_heel_item_get(app,i,0);
								if(app.itemIdx!=-1){
									app.Attack_Target=(short)i;
									tag=app.Attack_Target;
									break;
								}
							}

							// A successful stat_abnormal_chr_get has already set both
							// Attack_Target and itemIdx.
							if(stat_abnormal_chr_get( app, 0 )!=-1){
								break;
							}
							i=sp_down_chr_get(app,50,-1);
							if(i!=-1){
								app.itemIdx=best_heel_item_get(app,i,1);
								if(app.itemIdx!=-1){
									app.Attack_Target=(short)i;
									tag=app.Attack_Target;
									break;
								}
							}
							i=hp_down_chr_get(app,sakusen_num_chg_get(app,0,1,chr_idx),-1);
							if(i!=-1){
								app.itemIdx=best_heel_item_get(app,i,0);
								if(app.itemIdx!=-1){
									app.Attack_Target=(short)i;
									tag=app.Attack_Target;
									break;
								}
							}
							i=hp_down_chr_get(app,0,-1);
							if(i!=-1){
								app.itemIdx=have_item_list_idx_get(app,18,1);
								if(app.itemIdx==-1){
									app.itemIdx=have_item_list_idx_get(app,19,1);
								}
								if(app.itemIdx!=-1){
									app.Attack_Target=(short)i;
									tag=app.Attack_Target;
									break;
								}
							}
							j=4;
							if(!app.btl_esc_flg){
								j=2;
							}
							if(app.brain_action_time[chr_idx]>=j){
								app.itemIdx=support_item_tag_set( app );
								if(app.itemIdx!=-1){
									tag=app.Attack_Target;
									break;
								}
							}

							if(app.itemIdx==-1){
								break;
							}
						}while(true);
						if(app.itemIdx!=-1){
							app.selUse=(app.Attack_Target);
							btl_target_set(app,app.Attack_Target);
							btl_item_use_dat_set(app,app.itemIdx,1,app.Attack_Target);
							break;
						}
					}
					koudou=-1;
					break;
				}
				if( koudou != -1 ){
					tag=app.Attack_Target;
					break;
				}
				// Restores the default target that the failed branch may have overwritten.
				app.Attack_Target=tag;
				if(!app.bcombo_ply_flg){
					// Fallback outside combo: attack on a 90% roll or when nor_atk_flg is set.
					// Otherwise guard on a 5% roll and then a 50% roll. If neither hits, koudou
					// stays -1 and the loop draws again.
					if(srnd(app)%100<90 || nor_atk_flg){
						koudou = 0;
					}else if(srnd(app)%100<5 && srnd(app)%100<50){
						koudou = 6;
					}

					// Mode 4 with 6 returns 2 when the per-job value is not 0 or 99 and the queued
					// actor is at 20% HP or less. Guard then overrides with a 20% chance, or 40%
					// when the per-job value is 99.
					if(sakusen_num_chg_get(app,6,4,chr_idx)==2){
						k1 = sakusen_num_chg_get(app,0,5,chr_idx);
						if( srnd(app)%100 < k1 ){
							koudou = 6;
						}
					}
				}
			}
		}

		// Counts turns whose action was neither attack nor guard; a focus pick in the skill branch
		// resets it.
		if(!app.bcombo_ply_flg && koudou != 0 && koudou != 6){
			app.brain_action_time[chr_idx]++;
		}

		if (!app.bcombo_ply_flg && (app.scr_hensu[1013+job] == 0 ||  app.scr_hensu[1013+job] == 99)){
			if (koudou != app.job_brain_tbl[job,1]){
				app.auto_brain_hosei_chk[chr_idx]++;
			}
		}
	}
	/* 【 変数値取得処理(小計算式) 】 */
	private int skl_pw_data_get( GameLib app , int skl_no ,int chr_idx, int mode)
	{
        int kan_no;
        int value=1;
		// The multiplier comes from skl_atk_num_get only for type 1 or column-3 values 13, 11, 8
		// and 6. Otherwise the base power in column 7 is used as is.
		if(skill_data_tbl[skl_no][ 2 ] ==1 || skill_data_tbl[skl_no][ 3 ] == 13 || skill_data_tbl[skl_no][ 3 ] == 11 || 
			skill_data_tbl[skl_no][ 3 ] == 8 || skill_data_tbl[skl_no][ 3 ] == 6 ){
			value = skl_atk_num_get( app,skl_no ,app.btl_chr_hp_write[chr_idx], app.btl_chr_sp_write[chr_idx], mode);
		}
		// Effect 114 ignores column 7 and sums dam_dankai_tbl instead.
		if(skill_data_tbl[skl_no][ 8 ] == 114){
			kan_no=0;
			for(int i=0;i<dam_dankai_tbl.Length;i++){
				kan_no+=dam_dankai_tbl[i];
			}
		}else{
			kan_no = skill_data_tbl[ skl_no ][ 7 ]*value;
			if(skill_data_tbl[ skl_no ][ 8 ]==112){
				if(mode==2){
					kan_no += skill_data_tbl[ skl_no ][ 13 ];
				}
			}else if(skill_data_tbl[ skl_no ][ 8 ]==143){
				if(mode==2){
					kan_no = skill_data_tbl[ skl_no ][ 11 ];
				}
			}else if(skill_data_tbl[ skl_no ][ 8 ]==40){
				// Scales power by current over max HP in a long, so the product cannot overflow
				// int. For example, power 200 at 300 of 600 HP gives 100.
				long l_work;
				l_work=kan_no;
				l_work=(l_work*app.btl_chr_hp_write[chr_idx]/app.btl_chr_hp_max[chr_idx]);
				kan_no=(int)l_work;
			}

		}

		return( kan_no );
	}
	/// <summary>
	/// Sorts bh_item_list in descending power order with an exchange sort, so entry 0 is the
	/// strongest skill. sa takes the larger value after each swap. Power is recomputed for every
	/// comparison.
	/// </summary>
	private void bh_item_list_sort( GameLib app ,int chr_idx)
	{
		int i,j,work;
		int sa,sb;
		for(i=0;i<app.bh_item_list_max-1;i++){
			sa=skl_pw_data_get(app,app.have_item_list[app.bh_item_list[i]] ,chr_idx,0);
			for(j=i+1;j<app.bh_item_list_max;j++){
				sb=skl_pw_data_get(app,app.have_item_list[app.bh_item_list[j]],chr_idx,0);
				if(sa<sb){
					work=app.bh_item_list[i];
					app.bh_item_list[i]=app.bh_item_list[j];
					app.bh_item_list[j]=(short)work;
					sa=sb;
				}
			}
		}
	}
	private void have_skill_list_data_get_sub( GameLib app,int koudou,int mode ,int chr_idx)
	{
		// Mode 0 keeps only type-10 skills in list order; mode 1 keeps types 0 to 7 sorted by
		// power. Any other mode leaves bh_item_list as it was.
		if(mode==0){
			have_skill_list_data_get(app,10,10);
		}else if(mode==1){
			have_skill_list_data_get(app,0,7);
			bh_item_list_sort(app,chr_idx);
		}
	}
	private void have_skill_list_data_get( GameLib app,int type_min , int type_max )
	{
		int i,j;

		// bh_item_list holds positions in have_item_list, not skill numbers. Because they are
		// collected from the end, they come out in reverse list order. The range is inclusive at
		// both ends.
		j=app.have_item_list_max;
		app.bh_item_list_max=0;
		for(i=j-1;i>=0;i--){
			if(skill_data_tbl[app.have_item_list[i]][2]>=type_min){
				if(skill_data_tbl[app.have_item_list[i]][2]<=type_max){
				app.bh_item_list[app.bh_item_list_max++]=(short)i;
				}
			}
		}
	}

	private int btl_skl_sp_get( GameLib app, int skl_no )
	{
		return( skill_data_tbl[ skl_no ][ 0 ] );
	}
	/// <summary>
	/// Returns 1 when the chosen skill may be used on tag, otherwise 0. It returns 0 for -1, and 1
	/// for any action other than 1, 2 or 3. The SP cost is read via k_skl_idx but the other checks
	/// use skillIdxSta, so callers set both to the same skill first.
	/// </summary>
	private int koudou_ply_chk( GameLib app , int koudou , int tag ,int chr_idx)
	{
		int i,j=1;

		if(koudou==-1){
			return(0);
		}
		if(koudou==1 || koudou==2 || koudou==3){
			i = btl_skl_sp_get(app,app.k_skl_idx);
			// The SP check uses the actor at the head of btl_act_que_tbl and is skipped during
			// combo.
			if(app.btl_chr_sp_write[app.btl_act_que_tbl[0]] < i && !app.bcombo_ply_flg){
				j=0;
			}
			if(skill_kouka_tag_chk(app,app.skillIdxSta,tag,chr_idx) != 0){
				j=0;
			}
			if(skill_data_tbl[app.skillIdxSta][8] == 224 || skill_data_tbl[app.skillIdxSta][8] == 166 
				|| skill_data_tbl[app.skillIdxSta][8] == 33 || skill_data_tbl[app.skillIdxSta][8] == 94
				|| skill_data_tbl[app.skillIdxSta][8] == 177 || skill_data_tbl[app.skillIdxSta][8] == 202
				|| skill_data_tbl[app.skillIdxSta][8] == 83 || skill_data_tbl[app.skillIdxSta][8] == 99
				|| skill_data_tbl[app.skillIdxSta][8] == 117 || skill_data_tbl[app.skillIdxSta][8] == 159
				|| skill_data_tbl[app.skillIdxSta][8] == 38 || skill_data_tbl[app.skillIdxSta][8] == 84
				|| skill_data_tbl[app.skillIdxSta][8] == 37 || skill_data_tbl[app.skillIdxSta][8] == 149
				|| skill_data_tbl[app.skillIdxSta][8] == 79 || skill_data_tbl[app.skillIdxSta][3] == 14
				|| skill_data_tbl[app.skillIdxSta][3] == 15 || skill_data_tbl[app.skillIdxSta][3] == 146
				){
				j=0;
			}
		}
		return( j );
	}
	/// <summary>
	/// Counts allies in the same btl_chr_pos as idx, idx included, whose HP is at or below percent
	/// of max. Allies at 0 HP are excluded unless percent is 0. For example, max 400 with percent
	/// 50 gives a threshold of 200.
	/// </summary>
	private int hp_down_chr_tate_get(GameLib app , int percent , int idx )
	{
		int		i,j,c;

		c=0;
		for(i=0;i<app.btl_ply_max;i++){
			if(app.btl_chr_pos[idx]==app.btl_chr_pos[i]){
				j=(app.btl_chr_hp_max[i]*percent)/100;
				if(j >= app.btl_chr_hp_write[i])
				{
					if ((app.btl_chr_hp_write[i] != 0 || percent == 0)){
						c++;
					}
				}
			}
		}
		return(c);
	}
	/// <summary>
	/// dat 0 counts matching allies. dat -1 returns the matching ally with the lowest HP
	/// percentage, the earlier one on ties, or -1 if none. Any other dat checks only ally dat-1.
	/// Allies with flag3 bit 65536 never match, and 0 HP matches only when percent is 0, which is
	/// how callers find downed allies.
	/// </summary>
	private int hp_down_chr_get(GameLib app , int percent , int dat )
	{
		int		i,j,work;
		int		per,n_per;

		per=100;
		n_per=0;
		work=-1;
		if(dat==0){
			work=0;
			for(i=0;i<app.btl_ply_max;i++){
				
				j = (app.btl_chr_hp_max[i]*percent)/100;

				if(j>=app.btl_chr_hp_write[i]){
					if((app.btl_chr_hp_write[i]!=0 || percent==0)){
						if((app.btl_chr_flg3[i]&65536)==0){
							work++;
						}
					}
				}
			}
		}else if(dat==-1){
			for(i=0;i<app.btl_ply_max;i++){
				
				j = (app.btl_chr_hp_max[i]*percent)/100;
				n_per=(app.btl_chr_hp_write[i]*100)/app.btl_chr_hp_max[i];

				if(j>=app.btl_chr_hp_write[i] && n_per <per){
					if((app.btl_chr_hp_write[i]!=0 || percent==0)){
						if((app.btl_chr_flg3[i]&65536)==0){
							work=i;
							per=n_per;
						}
					}
				}
			}

		}else{
			
			j = (app.btl_chr_hp_max[dat - 1] * percent) / 100;

			if(j >= app.btl_chr_hp_write[dat - 1]) {
				if(app.btl_chr_hp_write[ dat - 1 ] != 0 || percent == 0) {
					if((app.btl_chr_flg3[dat-1]&65536)==0){
						work=dat-1;
					}
				}
			}
		}
		return(work);
	}

	/// <summary>
	/// Same three modes as hp_down_chr_get but for SP. Here allies at 0 SP or with flag3 bit 65536
	/// are not skipped.
	/// </summary>
	private int sp_down_chr_get(GameLib app , int percent , int dat )
	{
		int		i,j,work;
		int		per,n_per;

		per=100;
		n_per=0;
		work=-1;
		if(dat==0){
			work=0;
			for(i=0;i<app.btl_ply_max;i++){
				
				j = (app.btl_chr_sp_max[i]*percent)/100;

				if(j>=app.btl_chr_sp_write[i]){
					work++;
				}
			}
		}else if(dat==-1){
			for(i=0;i<app.btl_ply_max;i++){
				
				j = (app.btl_chr_sp_max[i]*percent)/100;
				n_per=(app.btl_chr_sp_write[i]*100)/app.btl_chr_sp_max[i];

				if(j>=app.btl_chr_sp_write[i] && n_per <per){
					work=i;
					per=n_per;
				}
			}

		}else{
			
			j = (app.btl_chr_sp_max[dat - 1] * percent) / 100;

			if(j >= app.btl_chr_sp_write[dat - 1]) {
					work=dat-1;
			}
		}
		return(work);
	}

	/// <summary>
	/// Returns 1 and sets Attack_Target and itemIdx when a curable ally is found, otherwise -1.
	/// Attack_Target is cleared to -1 first even when nothing is found. Mode 0 looks at items (20
	/// and heel_item_tbl), any other mode at skills (35 and heel_skill_tbl).
	/// </summary>
	private int stat_abnormal_chr_get( GameLib app , int mode  )
	{
		int		i,j,k;
		int		work=-1;	//見つけた時1
		int		idx_work=-1;
		int		idx_max=ijyou_tbl.Length;
		
		app.Attack_Target=-1;
		if(mode==0){
			idx_work=have_item_list_idx_get(app,20,1);
		}else{
			idx_work=have_item_list_idx_get(app,35,0);
		}
		if(idx_work!=-1){
			for(i=0;i<app.btl_ply_max;i++){
				if((app.btl_chr_flg2[i]&33554432)!=0){
					app.Attack_Target=(short)i;
					work=1;
					app.itemIdx=idx_work;
					break;
				}
			}
		}

		if(app.Attack_Target==-1){
			// Ailments are checked in ijyou_tbl order. The first one with an owned cure and an
			// afflicted ally decides the target, checked from index 0.
			for(j=0;j<idx_max;j++){
				if(mode==0){
					idx_work=have_item_list_idx_get(app,heel_item_tbl[j],1);
					if(idx_work != -1){
						for(i=0;i<app.btl_ply_max;i++){
							if((app.btl_chr_stat[i] & ijyou_tbl[j]) != 0){
								app.Attack_Target=(short)i;
								break;
							}
						}
					}
				}else{
					idx_work=have_item_list_idx_get(app,heel_skill_tbl[j],0);
					if(idx_work != -1){
						for(i=0;i<app.btl_ply_max;i++){
							if((app.btl_chr_stat[i] & ijyou_tbl[j]) != 0){
								app.Attack_Target=(short)i;
								break;
							}
						}
					}
				}
				if(app.Attack_Target!=-1){
					work=1;
					app.itemIdx=idx_work;
					if(mode==0){
						idx_work=have_item_list_idx_get(app,20,1);
					}else{
						idx_work=have_item_list_idx_get(app,35,0);
					}
					
					// If the same ally also has a later-listed ailment and entry 20 (or 35) is
					// owned, that entry replaces the specific cure.
					if(idx_work != -1){
						for(k=j+1;k<idx_max;k++){
							if((app.btl_chr_stat[(int)app.Attack_Target] & ijyou_tbl[k])!=0){
								app.itemIdx=(idx_work);
								break;
							}
						}
					}
					break;
				}
			}
		}
		return(work);
	}
	/// <summary>
	/// Mode 0 gives the chance to accept bh_item_list[dat]. Modes 1 and 3 give an HP threshold
	/// percent, mode 2 the number of candidates to try, mode 4 a multiplier of 1 or 2, and mode 5 a
	/// guard chance. Other modes give 0.
	/// </summary>
	private int sakusen_num_chg_get( GameLib app , int dat , int mode ,int chr_idx)
	{
		int work=0;
		if(mode==0){
			work=100;
			if(skill_data_tbl[app.have_item_list[app.bh_item_list[dat]]][4]!=10){		
				if(!app.bcombo_ply_flg && app.btl_chr_turn[chr_idx]==1){
					work=0;
				}else if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]!=0 && app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]!=99){
					work=50;
				}
			}
		}else if(mode==1){
			work=40;
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]==99 || app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]==99){
				work=60;
			}
		}else if(mode==2){
			work=4;
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]==0 || app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]==99 ){
				work=app.bh_item_list_max;
			}
			if(work>app.bh_item_list_max){
				work=app.bh_item_list_max;
			}
		}else if(mode==3){
			work=40;
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]==99 || app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]==99){
				work=60;
			}
		}else if(mode==4){
			work=1;
			if(dat==2 || dat==5 || dat==6){
				if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]!=0 && app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]!=99){
					if(dat==6){
						if(hp_down_chr_get(app,20,app.btl_act_que_tbl[0]+1)!=-1){
							work=2;
						}
					}else{
						if(hp_down_chr_get(app,20,0)>0){
							work=2;
						}
					}
				}
			}
		}else if(mode==5){
			work=20;
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]==99 || app.scr_hensu[1013+app.scr_hensu[269+chr_idx]]==99){
				work=40;
			}
		}					  
	   return(work);
	}
	//*********************************************************************
	private int best_heel_item_get( GameLib app , int chr_idx , int mode )
	{	//targetのhpまたはspを回復させるのにベストなアイテムを探す
		int		i,j,work,work2;
		int		kaifuku;
		int		idx_max;
		
		// Returns a have_item_list index, or -1. It takes the first owned item in table order
		// whose heal value covers the deficit. Otherwise it takes the last owned item seen; for
		// example, a deficit of 120 with owned heals of 100 then 200 picks the second.
		work=-1;
		work2=-1;

		if(mode==0){
			idx_max = hp_heel_item_tbl.Length ;
            kaifuku = app.btl_chr_hp_max[chr_idx] - app.btl_chr_hp[chr_idx];	//足りないＨＰ 
			
			for(i=0;i<idx_max;i++){
				work=have_item_list_idx_get(app,hp_heel_item_tbl[i],1);
				if(work!=-1){
					work2=work;
					if(kaifuku<=item_effect_no_tbl[hp_heel_item_tbl[i]][3]){	//不足値　回復値
						if((hp_heel_item_tbl[i]<10 || sp_down_chr_get(app,50,chr_idx+1)!=-1)){
							break;
						}
					}
				}
			}
		}else{
			idx_max = sp_heel_item_tbl.Length ;
			kaifuku = app.btl_chr_sp_max[chr_idx] - app.btl_chr_sp_write[chr_idx];	//足りないＳＰ 

			for(i=0;i<idx_max;i++){
				work=have_item_list_idx_get(app,sp_heel_item_tbl[i],1);
				if(work!=-1){
					work2=work;
					if(sp_heel_item_tbl[i]<10){
						 if(kaifuku<=item_effect_no_tbl[sp_heel_item_tbl[i]][3]){	//使いたい
							break;
						}
					}else{
						if(kaifuku<=item_heal_hmp_add_tbl[1][sp_heel_item_tbl[i]-10] && hp_down_chr_get(app,50,chr_idx+1)!=-1){	//使いたい
							break;
						}
					}
				}
			}
		}
		// When the loop runs to the end, work holds the last lookup, which may be -1. work2 then
		// supplies the last owned item instead.
		if(work==-1 && work2!=-1){
			work=work2;
		}

		return( work );
	}
	private int best_heel_skill_get( GameLib app , int chr_idx , int mode, int chr_idx2 )
	{	//mode=1:全体skill それ以外:単独skill
		int		i,j,work,work2,idx_max;
		int		kaifuku,enemy_no=0;
		
		// chr_idx is the ally to heal and chr_idx2 the caster. The heal amount comes from the
		// caster's mnd plus mnd2, and outside combo skills the caster lacks SP for are skipped.
		// Like the item version, it falls back to the last usable skill.
		work=-1;
		work2=-1;
		
        idx_max = hp_heel_item_tbl_num.Length ;
        if( mode == 1 ){
            idx_max = zen_hp_heel_item_tbl.Length ;
        }
		kaifuku=app.btl_chr_hp_max[chr_idx]-app.btl_chr_hp[chr_idx];	//足りないＨＰ
		
		for(i=0;i<idx_max;i++){

			if(mode == 1){
                work = have_item_list_idx_get(app,zen_hp_heel_item_tbl[i],1);
                enemy_no = zen_hp_heel_item_tbl[i] ;                    
            }else{
                work=have_item_list_idx_get(app,hp_heel_item_tbl_num[i],1);
                enemy_no = hp_heel_item_tbl_num[i] ;        
            }

			if(work != -1 && app.btl_chr_sp_write[chr_idx2] < btl_skl_sp_get(app,app.have_item_list[work]) && !app.bcombo_ply_flg ){
				work=-1;
			}


			if(work!=-1){
				work2=work;
				j = heel_hp_damage_get(app,app.btl_chr_mnd[chr_idx2]+app.btl_chr_mnd2[chr_idx2], enemy_no ,chr_idx2);
				if(kaifuku<=j){	//不足値　回復値
					break;
				}
			}
		}
		if(work==-1 && work2!=-1){
			work=work2;
		}
		return( work );
	}
	private int skill_all_up_kouka_tag_chk( GameLib app, int mode )
	{
		int		i,j,k;
		int		chr_tag=-1;
		int		skill_max;

		// Tries support skills in table order. For each owned one, the party is sorted by
		// sort_mode_tbl[k] and the first living ally in that order lacking the bit is chosen.
		// itemIdx is set to the skill's list position, which the heal branch reads back as k1.
		skill_max = sup_skill_tbl.Length;
		for(k=0;k<skill_max;k++){
			i = have_item_list_idx_get( app,sup_skill_tbl[k] , 0 );
			if(i!=-1){
				param_chr_sort_set(app,sort_mode_tbl[k]);
				for(j=0;j<app.btl_ply_max;j++){
					if(app.btl_chr_hp[app.sort_chr_tbl[j]]>0){
						if(chk_flg_tbl[k]==0){
							if((app.btl_chr_flg[app.sort_chr_tbl[j]]&sup_chk_para_tbl[k])==0){
								chr_tag=app.sort_chr_tbl[j];
								break;
							}
						}else if(chk_flg_tbl[k]==1){
							if((app.btl_chr_flg2[app.sort_chr_tbl[j]]&sup_chk_para_tbl[k])==0){
								chr_tag=app.sort_chr_tbl[j];
								break;
							}
						}else if(chk_flg_tbl[k]==2){
							if((app.btl_chr_stat[app.sort_chr_tbl[j]]&sup_chk_para_tbl[k])==0){
								chr_tag=app.sort_chr_tbl[j];
								break;
							}
						}else{
							if((app.btl_chr_flg3[app.sort_chr_tbl[j]]&sup_chk_para_tbl[k])==0){
								chr_tag=app.sort_chr_tbl[j];
								break;
							}
						}
					}
				}
				if(chr_tag!=-1){
					app.itemIdx=i;
					break;
				}
			}
		}
		return( chr_tag );
	}
}
