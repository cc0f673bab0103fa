/*
 * Battle helpers for the partial gameSystem class. Every method reads and writes per-character
 * arrays on the GameLib passed in: indices below btl_ply_max are allies, and indices from
 * btl_ply_max up to btl_chr_max are enemies. skl_target_set chooses indices by range code and
 * sends each one through btl_target_set into btl_tag_set_tbl. btl_target_set only fills slots
 * holding -1, so btl_target_reset has to clear the table before a new action. For damage numbers,
 * damage_counter_stop clamps the value, damage_bunkai_set splits it into btl_dam_moji digits, and
 * btl_kazu_ani_draw animates those digits frame by frame.
 */
using UnityEngine;

using SPECIAL_SKILL_EFFECT = fld_efect_list.SPECIAL_SKILL_EFFECT;

using killer_wait_type = qte_data.killer_wait_type;
using QTE_DATA = qte_data.QTE_DATA;

public partial class gameSystem {
	/// <summary>
	/// Vertical offsets indexed by a digit's animation step (btl_dam_moji[..][1], which
	/// btl_kazu_ani_draw advances up to 14) and subtracted from the digit's Y.
	/// </summary>
	private sbyte[] dam_move2;
	/// <summary>
	/// First pattern number for each colour; the digit value 0-9 is added to it to pick the glyph.
	/// </summary>
	private int[] ptn_top_tbl2;
	/// <summary>
	/// Per number image: [n,0] is the drawn glyph size and [n,1] is the horizontal step between
	/// digits.
	/// </summary>
	private int[,] num_size_tbl2;

        //--------------------- 戦闘時のカウンター、追撃判定 -------------------
	void btl_tuigeki_chk(GameLib app, int idx) {
		int i = 0;
		int n = 0;

		if(app.btl_chr_hp[idx] > 0 && (app.other_flg & KEY_DIR_4) == 0) {
			//武器の仕様上カウンターが出来る場合
			if((app.btl_chr_flg[idx] & (0x10 << 23) + (0x10 << 7)) != 0 ||	//ブラッククロスボウ
				(app.btl_chr_stat[idx] & (1 << 14)) != 0 ||		//アンチエネミーの盾
				 chr_soubi_chk(app, idx, 248) != 0)		//必殺の指輪装備
			{

				if((app.btl_chr_flg[idx] & (0x10 << 16)) == 0 && (app.other_flg & (1 << 3)) == 0 &&
					app.btl_chr_vector[idx] == 0 && (app.btl_chr_stat[idx] & (1 << 8) + (1 << 10) + (1 << 11)) == 0)
				{

					//攻撃範囲が変化する装備の場合のみ追撃で処理する
					//リフレクト、アンチエネミーの盾などで弾き返した場合は何事もなかったように
					//通常攻撃
					app.skl_combo_draw_num_sub = app.skl_combo_draw_num = 0;
					app.skl_combo_num = 0;
					app.btl_pha = 4;
					app.other_flg |= (1 << 3);
					app.keep_Target = app.Attack_Target;
					app.btl_act_chr_idx = app.Attack_Target;
					app.btl_com_dat = 1;
					app.moji_time = 6;
					// Each range branch first clears nor_atk_hit_flg for an enemy slot and then
					// refills it from attack_hit_flg, which atk_hit_chk leaves behind. Columns are
					// compared by (area-4)%3, so areas 4 and 7 both give 0 and count as one
					// column.
					if(atk_hani_chg_soubi_chk(app, idx, 0) != 0)	//縦2単体攻撃
					{
						for(i = app.btl_ply_max; i < app.btl_chr_max; i++)
						{
							app.nor_atk_hit_flg[i] = false;
							if((app.btl_chr_area[app.btl_act_que_tbl[0]] - 4) % 3 == (app.btl_chr_area[i] - 4) % 3 &&
								zen_tag_chk(app, i) != 0)
							{
								atk_hit_chk(app, idx, i, 1);
								app.nor_atk_hit_flg[i] = app.attack_hit_flg;
							}
						}
					}
					else if(atk_hani_chg_soubi_chk(app, idx, 1) != 0)	//敵全体攻撃
					{
						for(i = app.btl_ply_max; i < app.btl_chr_max; i++)
						{
							app.nor_atk_hit_flg[i] = false;

							if(zen_tag_chk(app, i) != 0)
							{
								atk_hit_chk(app, idx, i, 1);
								app.nor_atk_hit_flg[i] = app.attack_hit_flg;
							}
						}
					}
					else if(atk_hani_chg_soubi_chk(app, idx, 2) != 0)	//同列伸縮攻撃
					{
						for(i = app.btl_ply_max; i < app.btl_chr_max; i++)
						{
							app.nor_atk_hit_flg[i] = false;

							// The row branch matches on btl_chr_pos instead of area.
							if(app.btl_chr_pos[i] == app.btl_chr_pos[app.btl_act_que_tbl[0]] &&
								zen_tag_chk(app, i) != 0)
							{
								atk_hit_chk(app, idx, i, 1);
								app.nor_atk_hit_flg[i] = app.attack_hit_flg;
							}
						}
					}else{
						// With no range-changing equipment, only the acting character
						// btl_act_que_tbl[0] is hit-checked.
						atk_hit_chk(app, idx, app.btl_act_que_tbl[0], 1);
						app.nor_atk_hit_flg[app.btl_act_que_tbl[0]] = app.attack_hit_flg;
					}
					// Auto battle shortens the animation times and removes the wait between combo
					// hits.
					app.btlaniTime = app.startbtlaniTime = 8;
					app.atk_btl_wait = 10;		//攻撃combo間wait
					//デバッグ措置
					if(app.btl_auto_flg) {
						app.startbtlaniTime = 8;
						app.btlaniTime = 4;
						app.atk_btl_wait = 0;
					}
					if(idx < app.btl_ply_max) {
						//味方
						app.btl_chr_flg[idx] |= (1 << 1);
						app.btl_effect = KEY_DIR_1;
						if (app.attack_hit_flg && !app.btl_auto_flg && !app.btl_auto_flg_chg_chk_flg)
						{
							// Hit effects are created only when sys_save[22] is 1. For the special
							// range there is one effect per enemy hit, and battle_efe_idx keeps
							// the last index returned; the target is passed as index + 1.
							if(app.sys_save[22] == 1)
							{
								if(atk_hani_chg_soubi_chk(app, idx, -1) != 0)	//特殊攻撃
								{
									for(i = app.btl_ply_max; i < app.btl_chr_max; i++)
									{
										if(app.nor_atk_hit_flg[i]) {
											app.battle_efe_idx = (short)btl_nor_atk_efe_set(app, idx, i + 1);
										}
									}
								} else {
									app.battle_efe_idx = (short)btl_nor_atk_efe_set(app, idx, app.btl_act_que_tbl[0] + 1);
								}
							}
						}
					
						// Ally names come from scr_hensu[269 + idx]; the same offset is used for
						// ally names elsewhere in this file.
						app.btl_keep_sp = app.btl_chr_sp_write[idx];
						string msg;
						if (japan) {
							msg = string.Format("{0}の", get_chr_name(app, app.scr_hensu[269 + idx]));
							btl_msg_log_set(app, msg, "カウンター！", KEY_DIR_8);
						} else {
							msg = string.Format("{0} ", get_chr_name(app, app.scr_hensu[269 + idx]));
							btl_msg_log_set(app, msg, "countered!", KEY_DIR_8);
						}
						app.act_chr_idx = (short)idx;
						app.non_pos_reset_flg = false;
					}else{
						app.btl_effect = KEY_DIR_8;
						// An enemy counter clears bit 1 on the acting character. The ally branch
						// sets bit 1 on the counter-attacker instead.
						app.btl_chr_flg[app.btl_act_que_tbl[0]] &= ~(1 << 1);
						app.btlemyTime = 4;
						if(app.btl_auto_flg)		//デバッグ
							app.btlemyTime = 2;
						if(app.attack_hit_flg && !app.btl_auto_flg && !app.btl_auto_flg_chg_chk_flg) {
							app.battle_efe_idx = (short)btl_nor_atk_efe_set(app, idx, app.btl_act_que_tbl[0] + 1);
						}
					
						string msg;
						if (japan) {
							msg = string.Format("{0}の", emy_name_get(app, idx));
							btl_msg_log_set(app, msg, "カウンター！", KEY_DIR_8);
						} else {
							msg = string.Format("{0} ", emy_name_get(app, idx));
							btl_msg_log_set(app, msg, "countered!", KEY_DIR_8);
						}
						app.act_chr_idx = (short)idx;
					}
					nor_atk_act_set(app, idx, 0);
					app.btl_counter_use_idx = (short)idx;
					return;
				}
			}
		}

		// Follow-up check: it runs when idx is down or has flag (0x10 << 13) set, and other_flg
		// lacks KEY_DIR_SHARP.
		if(app.btl_chr_hp[idx] <= 0 || (app.btl_chr_flg[idx] & (0x10 << 13)) != 0) {
			// srnd % 100 gives 0-99, so datk_rand_get acts as a percentage; a value of 30 passes
			// on 30 of the 100 outcomes.
			if((app.other_flg & KEY_DIR_SHARP) == 0 && srnd(app) % 100 < datk_rand_get(app, app.btl_act_que_tbl[0])) {
				// living_chr_get mode 1 counts living enemies. An opened box is taken off the
				// count, and zero means there is no one left to attack.
				i = living_chr_get(app, 1);
				if(app.kibako_open_flg)
					i--;
				if(i != 0) {
					// Per-character damage tallies and the flg2 bit are cleared before the new
					// attack is set up.
					for(n = 0; n < app.btl_chr_max; n++)
					{
						app.dam_keep_tbl[n] = 0;
						app.over_kill_num[n] = 0;
						app.renkei_atk_chr_idx[n] = 0;
						app.btl_chr_flg2[n] &= ~(0x10 << 15);
					}
					btl_attack_dat_set(app);
					app.other_flg |= KEY_DIR_20;
					app.other_flg &= ~(1 << 3);
					app.atk_tuigeki_flg = false;
					if(app.keep_Target != -1)
						idx = app.keep_Target;
					app.atk_btl_wait = 0;
					app.damage_wait = 0;

					app.keep_Target = -1;
					// If that character is also down, fast_tag_set picks a new one on its side (0
					// for allies, 1 for enemies). Attack_Target is built from selUse, with
					// btl_ply_max added for an enemy.
					if(app.btl_chr_hp[idx] <= 0 || (app.btl_chr_flg[idx] & (0x10 << 13)) != 0)
					{
						//カウンターする人いないかも～
						if(idx < app.btl_ply_max)
						{
							fast_tag_set(app, 0);
							app.Attack_Target = (short)app.selUse;
						}else{
							fast_tag_set(app, 1);
							app.Attack_Target = (short)(app.selUse + app.btl_ply_max);
						}
					}

					//通常攻撃開始
					app.btl_chr_flg[app.btl_act_que_tbl[0]] |= (1 << 1);
					app.Attack_Target = (short)nor_atk_tag_set(app, app.btl_act_que_tbl[0], app.Attack_Target);
					nor_atk_act_set(app, app.btl_act_que_tbl[0], 0);
				}
			}
		}
	}
//----------------------------------------------- 攻撃指定
	short btl_target_set(GameLib app, int idx) {
		bool tag_use = false;
		// emy_attack_flg marks that an enemy was targeted while an ally is acting.
		if(idx >= app.btl_ply_max) {
			if(app.btl_act_que_tbl[0] < app.btl_ply_max){
				app.emy_attack_flg = true;
			}
		}
		for(int i = 0; i < 20 * 9; i++)
			if(app.btl_tag_set_tbl[i] == -1)		//未使用タグ
			{
				// Outside phases 7, 6 and KEY_DIR_10, a target other than the actor that passes
				// reflect_chk is swapped for the actor. The reflected character gets a reflect
				// draw time of 3, and reflect_cnt grows by 5.
				if(app.btl_pha != 7 && app.btl_pha != 6 && app.btl_pha != KEY_DIR_10)
				{
					//リフレクトに攻撃している場合に他の味方に受けさせる
					if(idx != app.btl_act_que_tbl[0])
					{
						if(reflect_chk(app, idx) != 0)
						{
							app.btl_ref_draw_time[idx] = 3;
							idx = app.btl_act_que_tbl[0];
							app.reflect_cnt += 5;
							tag_use = true;
						}
					}
				}
				app.btl_tag_set_tbl[i] = (short)idx;
				// tag_set_idx_max stays one past the highest slot used, so readers can stop there.
				if(app.tag_set_idx_max < i + 1)
					app.tag_set_idx_max = (short)(i + 1);
				// top_tag_idx keeps the target with the smallest (area-4)%3. Between areas 5
				// (giving 1) and 7 (giving 0), area 7 wins; on a tie the earlier entry stays
				// because the test is strict.
				if(app.top_tag_idx == -1 || ((app.btl_chr_area[idx] - 4) % 3 < (app.btl_chr_area[app.top_tag_idx] - 4) % 3)) {
					app.top_tag_idx = (sbyte)idx;
				}
				break;
			}
		return (short)idx;
	}

	void btl_target_reset(GameLib app) {
		app.reflect_cnt = app.reflect_cnt_keep = 0;
		// Phase 5 is the interrupt phase set by btl_chr_flg_set, so the enemy-attack mark survives
		// a counter interrupt.
		if(app.btl_pha != 5)	//カウンター割込み時はリセットしない
			app.emy_attack_flg = false;

		for(int i = 0; i < 20 * 9; i++)
			app.btl_tag_set_tbl[i] = -1;
		app.tag_set_idx_max = 0;
		app.top_tag_idx = -1;
		return;
	}
	//
	void skl_target_set(GameLib app, int idx, int tag) {
		int i, m;
		int max = 0;
		int min = 0;
		int k = app.btl_ply_max;
		if(idx >= app.btl_ply_max)
		{
			min = app.btl_ply_max;
			k = app.btl_chr_max;
		}
		//通常攻撃の場合、誘導だったら装備で判断
		if(app.btl_com_dat == 1 && app.btl_act_que_tbl[0] < app.btl_ply_max)
		{
			tag = 0;				//単体
			if(atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 0) != 0)
				tag = 7;		//縦単体
			else if(atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 1) != 0)
				tag = 12;		//全体
			else if(atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 2) != 0)
				tag = 10;		//列単体
		}

		if(tag == 0 || tag == 2 || tag == 5 || tag == 1) {		//単体
			btl_target_set(app, idx);
		}else if(tag == 14 || tag == 15) { //味方全体を敵味方全体に
			for(i = 0; i < app.btl_chr_max; i++) {
				if(zen_tag_chk(app, i) != 0) {	//全体の場合は、全体かどうか
					btl_target_set(app, i);		//味方
				}
			}
		}else if(tag >= 12) {		//全体(12 or 13)
			//マインドスパイクとか敵味方全体の場合
			if(skill_data_tbl[app.skillIdxSta][2] >= 9)	//14 or 15
			{
				if(idx < app.btl_ply_max){
					min = 0;
					k = app.btl_ply_max;
				}else{
					min = app.btl_ply_max;
					k = app.btl_chr_max;
				}
			}
			for(i = min; i < k; i++) {
				if(zen_tag_chk(app, i) != 0) {	//全体の場合は、全体かどうか
					btl_target_set(app, i);		//味方
				}
			}
		}else if(tag == 10 || tag == 11) {		//列単体
			// Row: characters with the same btl_chr_pos, plus sizes 4 and 2 wherever they stand. A
			// character must also be alive, have both flag bits clear and not be the opened box.
			for(i = min; i < k; i++) {
				////同列のキャラを探す
				if(app.btl_chr_pos[idx] == app.btl_chr_pos[i] || app.btl_chr_size[i] == 4 || app.btl_chr_size[i] == 2) {
					//生存キャラで
					if(app.btl_chr_hp[i] > 0 &&
							(app.btl_chr_flg[i] & (0x10<<20) + (0x10<<15)) == 0)
					{
						//空箱は対象外
						if(!app.kibako_open_flg ||	app.kibako_idx != i)
						{
							btl_target_set(app, i);		//味方
						}
					}
				}
			}
		}else if(tag == 7 || tag == 8) {
			// Column with an ally idx targets only idx. For an enemy idx, column m = (area-4)%3
			// matches, and so does a size-3 character in column m-1. For example, idx in area 8
			// gives m = 1, which takes in a size-3 character in area 4.
			if(idx < app.btl_ply_max)
				btl_target_set(app, idx);
			else if(tag == 7|| tag == 8){	//縦
				for(i = min; i < k; i++) {
					////同列のキャラを探す
					m = (app.btl_chr_area[idx] - 4) % 3;
					if(m == (app.btl_chr_area[i] - 4) % 3 ||
						m != 0 && (m - 1) == (app.btl_chr_area[i] - 4) % 3 && app.btl_chr_size[i] == 3)
					{
						//生存キャラで
						if(app.btl_chr_hp[i] > 0 &&
								(app.btl_chr_flg[i] & (0x10<<20) + (0x10<<15)) == 0)
						{
							//空箱は対象外
							if(!app.kibako_open_flg ||	app.kibako_idx != i)
							{
								btl_target_set(app, i);		//味方
							}
						}
					}
				}
			}
		}else if(tag == 4 || tag == 6) {	//前衛
			// Front: btl_chr_pos 0, or sizes 4, 6 or 2, with the same alive, flag and box tests as
			// the row case.
			for(i = min; i < k; i++) {
				////同列のキャラを探す
				if(app.btl_chr_pos[i] == 0 || app.btl_chr_size[i] == 4 ||
					app.btl_chr_size[i] == 6 || app.btl_chr_size[i] == 2)
				{
					//生存キャラで
					if(app.btl_chr_hp[i] > 0 &&
							(app.btl_chr_flg[i] & (0x10<<20) + (0x10<<15)) == 0)
					{
						//空箱は対象外
						if(!app.kibako_open_flg ||	app.kibako_idx != i)
						{
							btl_target_set(app, i);		//味方
						}
					}
				}
			}
		}

	}

	/// <summary>
	/// Mode 0 sets the status bits and anything else clears them. Setting a status on an enemy also
	/// restarts its icon timer at slot idx - btl_ply_max.
	/// </summary>
	void btl_stat_flg_set(GameLib app, int idx, int flg, int mode) {
		if(mode == 0) {
			app.btl_chr_stat[idx] |= flg;
			if(idx >= app.btl_ply_max)
				app.stat_icon_draw_time[idx - app.btl_ply_max] = KEY_DIR_28;
		}else{
			app.btl_chr_stat[idx] &= ~flg;
		}
	}

	/// <summary>
	/// Counts skill entries before the first 0, up to 30, so a full list returns 30.
	/// </summary>
	int now_get_skill_max(GameLib app, int idx) {
		int i;
		for(i = 0; i < 30; i++)
			if(app.btl_get_skill[idx][i] == 0)
				break;
		return i;
	}

	/// <summary>
	/// Mode 1 counts living enemies and any other mode counts living allies. Mode 2 also skips
	/// allies with status bits 10, 11 or 18.
	/// </summary>
	int   living_chr_get(GameLib app, int mode) {
		int card = 0;
		int i = 0;
		int max = app.btl_ply_max;

		if(mode == 1){
			i = app.btl_ply_max;
			max = app.btl_chr_max;
		}

		for(; i < max; i++)
			if(app.btl_chr_hp[i] > 0) {
				if(mode != 2 || (app.btl_chr_stat[i] & (1 << 10) + (1 << 11) + (1 << 18)) == 0)
					 card++;
			}
		return card;
	}

	/// <summary>
	/// Marks a hit. When req_dam_tbl[0][0] is -1, it zeroes the animation time and jumps to phase 5
	/// to interrupt the attack. The two functions below do the same on flg2 and flg3.
	/// </summary>
	void btl_chr_flg_set(GameLib app, int idx, int flg) {
		app.btl_chr_flg[idx] |= flg;
		app.attack_hit_flg = true;
		if(app.req_dam_tbl[0][0] == -1) {
			//全体攻撃対策
			app.btlaniTime = 0;
			app.btl_pha = 5;		//攻撃中に割り込む
		}

	}

	void btl_chr_flg_set2(GameLib app, int idx, int flg) {
		app.btl_chr_flg2[idx] |= flg;
		app.attack_hit_flg = true;
		if(app.req_dam_tbl[0][0] == -1) {
			//全体攻撃対策
			app.btlaniTime = 0;
			app.btl_pha = 5;		//攻撃中に割り込む
		}

	}

	void btl_chr_flg_set3(GameLib app, int idx, int flg) {
		app.btl_chr_flg3[idx] |= flg;
		app.attack_hit_flg = true;
		if(app.req_dam_tbl[0][0] == -1) {
			//全体攻撃対策
			app.btlaniTime = 0;
			app.btl_pha = 5;		//攻撃中に割り込む
		}

	}

	/// <summary>
	/// Acts once per request: it runs only with back_cnt set and forward_cnt zero, and at the end
	/// moves back_cnt into forward_cnt. Each enemy is removed from its area, moved three areas and
	/// registered again.
	/// </summary>
	void btl_emy_pos_chg_chk(GameLib app) {
		int i;

		if(app.back_cnt != 0 && app.forward_cnt == 0) {
			for(i = app.btl_ply_max;i < app.btl_chr_max;i++) {
				area_data_del(app, i);
				float pbY = 0;
				// On the forward move, down enemies are placed 7 units lower.
				if(app.btl_chr_hp[i] <= 0)
					pbY = -7;
				if(app.btl_chr_area[i] >= 7)
				{
					app.btl_chr_pos[i] = 0;
					app.btl_chr_area[i] -= 3;
					btl_chr_trans_req_set(app, i, new Vector3(
						emy_pos_get(app, i, app.btl_chr_area[i] - 4, 0),
						emy_pos_get(app, i, app.btl_chr_area[i] - 4, 1) + pbY,
						emy_pos_get(app, i, app.btl_chr_area[i] - 4, 2) + app.btl_chr_pos_ofsz[i]),
						field_of_view, 8, 0);

					// For monsters with bit 8 in data entry 7, a number of 130 or more and
					// takara_op_end not set, the object at btl_ply_max + 5 is moved along with
					// them.
					if((app.monster_dat_tbl[i - app.btl_ply_max][7] & (1 << 8)) != 0 && app.btl_emy_no[(i - app.btl_ply_max)] >= 130 && !app.takara_op_end)
					{
						btl_chr_trans_req_set(app, app.btl_ply_max + 5, new Vector3(
							emy_pos_get(app, i, app.btl_chr_area[i] - 4, 0),
							emy_pos_get(app, i, app.btl_chr_area[i] - 4, 1) + pbY,
							emy_pos_get(app, i, app.btl_chr_area[i] - 4, 2) + app.btl_chr_pos_ofsz[i]),
							field_of_view, 8, 0);
					}
				}else{
					app.btl_chr_pos[i] = 1;
					app.btl_chr_area[i] += 3;
					btl_chr_trans_req_set(app, i, new Vector3(
						emy_pos_get(app, i, app.btl_chr_area[i] - 4, 0),
						emy_pos_get(app, i, app.btl_chr_area[i] - 4, 1) - 7,
						emy_pos_get(app, i, app.btl_chr_area[i] - 4, 2) + app.btl_chr_pos_ofsz[i]),
						field_of_view, 8, 0);

					if((app.monster_dat_tbl[i - app.btl_ply_max][7] & (1 << 8)) != 0 && app.btl_emy_no[(i - app.btl_ply_max)] >= 130 && !app.takara_op_end)
					{
						g3d_col_set_chr_sub(app, (app.btl_ply_max + 5), app.btl_chr_col[i, 0], app.btl_chr_col[i, 0], app.btl_chr_col[i, 0], 0f, 0, i);
					}
					//敵キャラ
					g3d_col_set_chr(app, i, app.btl_chr_col[i, 0], app.btl_chr_col[i, 0], app.btl_chr_col[i, 0], 0f, 0);
				}
				area_emy_idx_set(app, app.btl_chr_area[i], i, app.btl_chr_size[i]);
			}
			app.forward_cnt = app.back_cnt;
			app.back_cnt = 0;
		}
	}

	/// <summary>
	/// Returns the index the cursor lands on, starting from area_check - 1 when nothing is found.
	/// Modes 0 and 1 search living enemies and give an area-based value. Modes 2 and other search
	/// living allies by btl_chr_pos and give an ally index.
	/// </summary>
	int emy_pos_sel_get(GameLib app, int mode, int add) {
		int i = 0, j;
		int m;
		int idx = app.area_check - 1;
		if(mode == 0) {		//横1行
			if(add != 1)	//アップキーだったら
			{
				i = 1;
				if(app.area_check % 3 == 0)
					i = 2;
				else if(app.area_check % 3 == 1)
					i = 0;
			}else{
				if(app.area_check % 3 == 0)
					i = 1;
				else if(app.area_check % 3 == 1)
					i = 2;
			}
			// Up to three columns are tried, cycling 0→2→1 when add is not 1 and 0→1→2 when it is.
			// For example, add 1 with area_check 3 starts at column 1; a living enemy in area 5
			// then gives 5 - 4 + 1 = 2.
			for(j = 0; j < 3; j++)
			{
				for(m = app.btl_ply_max; m < app.btl_chr_max; m++)
				{
					if((app.btl_chr_area[m] - 4) % 3 == i && app.btl_chr_hp[m] > 0)
					{
						idx = app.btl_chr_area[m] - 4 + add;
						break;
					}
				}
				if(m != app.btl_chr_max)  break;

				if(add != 1)
				{
					if(i % 3 == 0)			i = 2;
					else if(i % 3 == 1)		i = 0;
					else					i = 1;
				}else{
					if(i % 3 == 0)			i = 1;
					else if(i % 3 == 1)		i = 2;
					else					i = 0;
				}
			}
		}else if(mode == 1) {	//縦1行
			i = 0;

			if(app.area_check / 3 == 0)
				i = 1;
			// Rows are (area-4)/3. Both rows are tried, starting at 1 when area_check/3 is 0, and
			// the result is area - 5.
			for(j = 0; j < 2; j++)
			{

				for(m = app.btl_ply_max; m < app.btl_chr_max; m++)
				{
					if((app.btl_chr_area[m] - 4) / 3 == i && app.btl_chr_hp[m] > 0)
					{
						idx = app.btl_chr_area[m] - 4 - 1;
						break;
					}
				}
				if(m != app.btl_chr_max) 	break;

				if(i == 0)	i = 1;
				else if(i == 1)	i = 0;
			}
		}else if(mode == 2) {		//横1行
			if(add != 1)	//アップキーだったら
			{
				i = 1;
				if(app.btl_chr_pos[app.selUse] == 0)
					i = 2;
				else if(app.btl_chr_pos[app.selUse] == 4)
					i = 0;
			}else{
				i = 0;
				if(app.btl_chr_pos[app.selUse] == 0)
					i = 1;
				else if(app.btl_chr_pos[app.selUse] == 4)
					i = 2;
			}
			//同列生きているやつを探す
			for(j = 0; j < 3; j++)
			{
				for(m = 0; m < app.btl_ply_max; m++)
				{
					if(app.btl_chr_pos[m] % 3  == i && app.btl_chr_hp[m] > 0)
					{
						idx = m;
						break;
					}
				}
				if(m != app.btl_ply_max)  break;

				if(add != 1)
				{
					if(i % 3 == 0)			i = 2;
					else if(i % 3 == 1)		i = 0;
					else					i = 1;
				}else{
					if(i % 3 == 0)			i = 1;
					else if(i % 3 == 1)		i = 2;
					else					i = 0;
				}
			}
		}else {		//バグなどで見つからなかった場合
			//最寄りの列
			if(add != 1)	//アップキーだったら
			{
				i = 1;
				if(app.btl_chr_pos[app.selUse] == 0)
					i = 2;
				else if(app.btl_chr_pos[app.selUse] == 4)
					i = 0;
			}else{
				i = 0;
				if(app.btl_chr_pos[app.selUse] == 0)
					i = 1;
				else if(app.btl_chr_pos[app.selUse] == 4)
					i = 2;
			}
			//同列生きているやつを探す
			for(j = 0; j < 3; j++)
			{
				for(m = 0; m < app.btl_ply_max; m++)
				{
					if(app.btl_chr_pos[m] % 3  == i && app.btl_chr_hp[m] > 0)
					{
						idx = m;
						break;
					}
				}
				if(m != app.btl_ply_max)  break;

				if(add != 1)
				{
					if(i % 3 == 0)			i = 2;
					else if(i % 3 == 1)		i = 0;
					else					i = 1;
				}else{
					if(i % 3 == 0)			i = 1;
					else if(i % 3 == 1)		i = 2;
					else					i = 0;
				}
			}
		}
		return idx;
	}

	/// <summary>
	/// Queues one sound in req_sound: [0] holds the number, [1] the wait. Auto battle divides the
	/// wait by 4 with integer division, so 10 becomes 2.
	/// </summary>
	void snd_req_set(GameLib app, int no, int wait) {
		//デバッグ088のボタン押したときの草原の歩行音が鳴らないので、その対策とする
		if(app.btl_auto_flg) {
			wait /= 4;
		}
		app.req_sound[0] = (sbyte)no;
		app.req_sound[1] = (sbyte)wait;		//wait
	}

	//座席表でDEF単体防御、DSP全体防御を行った場合に効果音が鳴ってしまうバグ対策により、
	//btl_patern内に移動。
	void snd_req_chk(GameLib app) {

		//フィールドは別ルーチンにしてある（req_sound_chk）
		if(app.req_sound[0] != -1) {
			// Each call lowers the wait by one. At 0 the sound plays and [0] returns to -1, which
			// marks the queue empty.
			if(app.req_sound[1] <= 0) {
				app.req_sound[1] = 0;
				snd_req_sub(app, app.req_sound[0], 1);
				app.req_sound[0] = -1;
			}else {
				app.req_sound[1]--;
			}
		}
		// A delayed BGM counts down the same way and is requested when keep_bgm_wait reaches 0.
		if(app.keep_bgm_wait != 0) {
			app.keep_bgm_wait--;
			if(app.keep_bgm_wait == 0) {
				bgm_req(app,  app.keep_bgm_no);
			}
		}
	}

	void btl_chr_ptn_chg_chk(GameLib app) {
		for(int i = 0; i < app.btl_ply_max; i++)
		{
			// Allies with flag (0x10 << 27) keep requesting pattern change 5 until btl_chr_ptn_chg
			// is ptn + 4 or ptn + 6. Then the change state and the flag are cleared, and other_flg
			// bit 9 is set.
			if((app.btl_chr_flg[i] & (0x10 << 27)) != 0)
			{
				int no = app.btl_chr_ptn[i];
				int wep_type = get_wep_type(app, app.scr_hensu[269 + i], 0);
				if(app.btl_chr_ptn_chg[i] != no + 4 &&
					app.btl_chr_ptn_chg[i] != no + 6)
				{
					app.btl_chr_ptn_chg_req[i] = 5;
				}else{
					app.btl_chr_ptn_chg[i] = (sbyte)-1;
					app.btl_chr_ptn_chg_req[i] = -1;
					app.btl_chr_flg[i] &= ~(0x10 << 27);
					app.other_flg |= (1<<9);
				}
			}
		}
	}


	 int damage_counter_stop(GameLib app, int damage, int mode) {
		// Clamped to 999999 so the value fits six digits. Outside mode 1 the minimum is 1: 0
		// becomes 1, while -50 with mode 1 stays -50.
		if(damage > 999999) damage = 999999;		//9999999だと6桁におさまらないと宣告される対策
		if(mode != 1 && damage <= 0) damage = 1;	//ドレインの場合0になってもよい。
		return damage;
	}

	 void skill_target_name_draw(GameLib app, int target) {
		int psX = -screen_ofx + (480 + disp_size_ofs);
		int psY = -screen_ofy + 2;
		int fon = 2;
		string msg;
		string tag = string.Empty;	//Buttonを取り除いた理由は、字幕のように文字が小さ過ぎ＋見づらいから
		int pal = 1;

		//BG
		UnityEngine.Color temp = this.req_col2;
		setColor(0);
		fillRect_half(280, -screen_ofy, 400, 38, 70);
		fillRectGradationRGB(140, -screen_ofy, 140, 38, 0, 0, 0, 70, 1);
		fillRectGradationRGB(680, -screen_ofy, 140, 38, 0, 0, 70, 0, 1);
		this.req_col2 = temp;
		psY += fon;

		__setColor(app, 0xffffff);
		// msg starts as the side prefix, "Enemy" in phase 7. The single and both-sides cases
		// replace it; the other cases append to it.
		if(japan)
			msg = "味方";
		else
			msg = "Ally ";
		if(app.btl_pha == 7)		//防御
		{
			if(japan)
				msg = "敵";
			else
				msg = "Enemy ";
		}
		if(app.btl_com_dat == 1 && app.btl_act_que_tbl[0] < app.btl_ply_max)		//誘導
		{
			target = 0;						//単体
			if(atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 0) != 0)
				target = 7;					//縦単体
			else if(atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 1) != 0)
				target = 12;					//全体
			else if(atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 2) != 0)
				target = 10;					//列単体
		}
		if(target == 0 || target == 5 || target == 1) {	//単体／単体不特定
			if(app.btl_pha == 6){
				msg = string.Format("{0}{1}", tag, get_chr_name(app, app.scr_hensu[269 + app.selUse]));
				drawString_sub(app, msg, psX, psY, pal);
			}else {		//モンスター名主すため
				msg = tag;
				msg += emy_name_get(app, app.selUse + app.btl_ply_max);
				drawString_sub(app, msg, psX, psY, pal);
			}
		}else if(target == 12 || target == 13) {	////全体 or 敵味方全体
			if(japan)
				msg += "全体";
			else
				msg += "All";
			drawString_sub(app, msg, psX, psY, pal);
		}else if(target == 14 || target == 15) {	//味方全体を敵味方全体に
			if(japan)
				msg = string.Format("{0}敵味方全体", tag);
			else
				msg = string.Format("{0} All Allies/All Enemies", tag);
			drawString_sub(app, msg, psX, psY, pal);
		}else if(target == 4 || target == 6) {		//前衛
			if(japan)
				msg += "前列";
			else
				msg += "Vanguard";
			drawString_sub(app, msg, psX, psY, pal);
		}else if(target == 10 || target == 11) {	//横列
			if(japan)
				msg += "横列";
			else
				msg += "Line";
			drawString_sub(app, msg, psX, psY, pal);
		}else if(target == 7 || target == 8) {		//縦列
			if(japan)
				msg += "縦列";
			else
				msg += "Column";
			drawString_sub(app, msg, psX, psY, pal);
		}
	}

	/// <summary>
	/// Splits |dam| into digits, lowest first: [0] is the digit, [1] the animation step, [2] the
	/// delay. For 305, digit 5 gets step 1 and delay 0, digit 0 gets step 0 and delay 0, and digit
	/// 3 gets step 0 and delay 1; the function returns 3. A dam of 0 writes nothing and returns 0.
	/// </summary>
	int damage_bunkai_set(GameLib app, int idx, int dam) {
		int i;
		int j = 0;
		if(dam < 0) dam *= -1;
		while(dam != 0) {
			i = dam % 10;
			dam /= 10;
			app.btl_dam_moji[idx][j][0] = (sbyte)i;
			app.btl_dam_moji[idx][j][1] = 0;
			app.btl_dam_moji[idx][j][2] = (sbyte)(j - 1);
			if(j == 0) {
				app.btl_dam_moji[idx][j][1] = 1;
				app.btl_dam_moji[idx][j][2] = 0;
			}
			j++;
		}
		return j;
	}

	void draw_btl_kazu_img(GameLib app, int data, int zketa, int psX, int psY, int col, int img_no, int ofs_size) {
		int i;
		// Moves psX to the rightmost digit so the number is centred on the given X; ofs_size
		// widens both the glyphs and the spacing. The do-while draws at least one digit, so 0
		// shows as "0", and zketa pads with leading zeros up to that many digits.
		psX += (num_size_tbl2[img_no,1] * (kazu_keta_get(app, data) - 1) >> 1) - (num_size_tbl2[img_no, 1] >> 1);
		psX -= ofs_size * num_size_tbl2[img_no, 1]/2;		//全体的に中央に合わせる処理
		psX += ofs_size * num_size_tbl2[img_no, 1]/2 * (kazu_keta_get(app, data) - 1);

		do {
			i = data % 10;
			data /= 10;
			draw_ptn_sub(app, ptn_top_tbl2[col] + i, psX, psY, num_size_tbl2[img_no, 0] + ofs_size, num_size_tbl2[img_no, 0] + ofs_size, 0);

			psX -= num_size_tbl2[img_no, 1] + (ofs_size * num_size_tbl2[img_no, 1]);
			if(zketa != 0) 	--zketa;
		} while(data != 0 || zketa != 0);
	}

	/// <summary>
	/// Number of decimal digits of |num|; 0 gives 0.
	/// </summary>
	int kazu_keta_get(GameLib app, int num) {
		int keta = 0;
		if(num < 0)
			num *= -1;
		while(num != 0) {
			num /= 10;
			keta++;
		}
		return keta;
	}

	/// <summary>
	/// Draws digits right to left, 32 px apart, at most 6 of them.
	/// </summary>
	void btl_kazu_ani_draw(GameLib app, int idx, int psX, int psY, int keta, int col, int img_no) {
		int i = 0;
		int j = 0;
		int k = 1;
		psX += (32 * (keta - 1)) >> 1;
		do {
				// Digits still at step 0 get an extra drop j that grows 0, 1, 3, 7 across such
				// digits. A digit's step then rises by one per call up to 14 once its delay has
				// run out, and step -1 never moves.
				if(app.btl_dam_moji[idx][i][1] == 0) {
					//ジャンプ効かせる
					draw_ptn(app, ptn_top_tbl2[col] + app.btl_dam_moji[idx][i][0], psX - 16,
						psY - dam_move2[app.btl_dam_moji[idx][i][1]] + j);
					j += k;
					k += k;
				} else {
					draw_ptn(app, ptn_top_tbl2[col] + app.btl_dam_moji[idx][i][0], psX - 16,
						psY - dam_move2[app.btl_dam_moji[idx][i][1]]);
				}
				if(app.btl_dam_moji[idx][i][1] < 14 && app.btl_dam_moji[idx][i][1] != -1 &&
					app.btl_dam_moji[idx][i][2] <= 0)
					app.btl_dam_moji[idx][i][1]++;
				if(app.btl_dam_moji[idx][i][2] > 0)
					app.btl_dam_moji[idx][i][2]--;
				psX -= 32;
				if(keta != 0) keta--;
				if(++i == 6) 	break;
		}while(keta != 0);
	}

		/// <summary>
		/// Copies the 20 entries of a monster row, taken from row tag in mode 0 and from
		/// monster_dat_tbl_uni otherwise.
		/// </summary>
		void monster_data_copy(GameLib app, int idx, int tag, int mode) {
		int i;
		if(mode == 0) {
			for(i = 0; i < 20; i++)
				app.monster_dat_tbl[idx][i] = app.monster_dat_tbl[tag][i];
		}else{
			for(i = 0; i < 20; i++)
				app.monster_dat_tbl[idx][i] = app.monster_dat_tbl_uni[i];
		}
	}

	/// <summary>
	/// Areas 4-9 map through area_emy_idx_tbl, and areas below both 4 and btl_ply_max map to
	/// themselves. Anything else gives btl_ply_max: area 10, for example.
	/// </summary>
	int area_emy_idx_get(GameLib app, int area) {
		if(area >= 4 && area < 10) {
			return app.area_emy_idx_tbl[area - 4];
		} else if(area < 4){
			if(area < app.btl_ply_max)
				return area;
		}
		return app.btl_ply_max;
	}

	/// <summary>
	/// Enemy areas (4 and up) report 1 only when the table holds an index rather than -1. Areas
	/// below 4 always report 1, and mode is not read.
	/// </summary>
	int area_chr_chk(GameLib app, int area, int mode) {
		int dat = 0;
		//先頭から順に入っていなければならない。つまり最前列にキャラが居なければ居ないという扱いになる
		if(area >= 4) {
			if(app.area_emy_idx_tbl[area - 4] != -1) {
				dat = 1;
			}
			return dat;
		}else{
			return 1;
		}
	}
}
