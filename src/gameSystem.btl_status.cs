/*
 * Handles battle-side status work for the partial gameSystem class: it queues reflected or
 * self-inflicted damage displays, works out hit counts for skills whose count comes from HP or SP
 * digits or from living characters, and computes and rolls status-ailment chances. It also runs
 * the full death sequence for a character and keeps the action queue in order. Indices below
 * app.btl_ply_max are party members; indices at or above it are enemies, and subtracting
 * btl_ply_max gives their row in the enemy tables. Death removes the character from the queue
 * while btl_chr_death still holds the old count, so the live queue length is btl_chr_max -
 * btl_chr_death at that moment.
 */
using UnityEngine;
using System;

public partial class gameSystem
{



	// ReferenceDamage処理をしたか(STの演出をした人、選択した技ではないとき)
	private void ref_ere_del(GameLib app,int idx)
	{
		// Only these bits are cleared, two in the first flag word and one in the second; the AND
		// with the complement leaves every other bit of idx unchanged.
		app.btl_chr_flg [idx] &= ~0x00006000;
        app.btl_chr_flg2[idx] &= ~0x00004000;
	}

	// 吸収等を表示する場合、推移開始前に一緒にセットしておく
	private void ref_dam_set(GameLib app,int idx)
	{
		// Once dam_ref_flg is true, later calls do nothing, so each display below is queued at
		// most once while the flag stays set.
		if( !app.dam_ref_flg)
		{
            // For skills with one of these three condition codes in column 8, column 13 gives a
            // fixed amount of damage shown on the actor, btl_act_que_tbl[0]; the flag is set even
            // when column 13 is zero.
            if (skill_data_tbl[app.skillIdxSta][8] == 172 || skill_data_tbl[app.skillIdxSta][8] == 193 || skill_data_tbl[app.skillIdxSta][8] == 203)
			{
                if (skill_data_tbl[app.skillIdxSta][13] != 0)
				{
                    int RefDam = skill_data_tbl[app.skillIdxSta][13];

                    // 0以下にはならないように(前提 hpは回復しないものとする)
                    if ((app.btl_chr_hp_write[app.btl_act_que_tbl[0]] - 1) < RefDam)
                    {
                        // The actor is kept at 1 HP or more: with 10 HP written and a table value
                        // of 15, RefDam becomes 9.
                        RefDam = (int)app.btl_chr_hp_write[app.btl_act_que_tbl[0]] - 1;
                    }
					// The amount is passed negated, and the last argument uses bit 4 where the
					// ref_dam_pt request below uses bit 2.
					dam_draw_req(app,app.btl_act_que_tbl[0],RefDam * -1, 8, 14, (0x00000004 | 0x00000001)); // hp
				}
				app.dam_ref_flg = true;
			}
			if( app.ref_dam_pt != 0 )
			{
				{
					// The value is negated going into damage_counter_stop and negated again on
					// return, so it keeps its sign while the size comes from that call.
					app.ref_dam_pt = this.damage_counter_stop(app,app.ref_dam_pt * -1,0) *-1;
				}
				
				dam_draw_req(app,app.btl_act_que_tbl[0],app.ref_dam_pt, 8, 14, (0x00000002 | 0x00000001)); // hp
				app.dam_ref_flg = true;
				// The pending amount is consumed here, so it is shown once.
				app.ref_dam_pt = 0;
			}
		}
	}

	/// <summary>
	/// efe_pos_set fills the shared app.efe_pos for idx, so it must run before the read; each
	/// component is divided by 100, so 250 becomes 2.5f.
	/// </summary>
	private Vector3 tag_pos_vec_get(GameLib app,int idx)
	{
		this.efe_pos_set(app,idx,0);
		return(new Vector3((float)app.efe_pos[0] / 100,(float)app.efe_pos[1] / 100,(float)app.efe_pos[2] / 100));
	}
	
	// 技自体の属性による条件ヒット数
	//@param	int skl_no		技番号
	//@param	int hp			属性の条件がhpの時のhp
	//@param	int sp			属性の条件がspの時のsp
	//@param	int mode		モード 0:nomal	1:ice属性はキャラが巻き込まれる前なので倍数条件じゃなくて、基礎値をかえす
	private int skl_atk_num_get(GameLib app,int skl_no,int hp,int sp,int mode)
	{
		// Acts as the base count for the random-count branch and the final fallback. The HP and SP
		// branches use column 11 to choose a formula, not as a count.
		int skl_attack_num = skill_data_tbl[skl_no][11]; // 条件が-1、'に'、'1でも'、'2以上ならば'のとき使う。それ以外はここの値は使わず下で別に定義する。
		
		// ヒット数条件が-1か、攻撃回数アップ|攻撃回数減少
		if((KEY_ALL_WORK_IDX == skill_data_tbl[skl_no][8]) || (KEY_ALL_WORK_IDX == skill_data_tbl[skl_no][9]))
		{
			// Mode 0 rolls the count: a table value of 99 gives 3 to 5, and otherwise 0 to column
			// 13 is added, so a base of 2 with column 13 set to 2 gives 2 to 4.
			if( 0 == mode) // 最大で3つヒットさせる
			{
				if(99 == skill_data_tbl[skl_no][13])
				{
					skl_attack_num = 3 + (srnd(app) % 3);
				}
				else
				{
					skl_attack_num +=  (srnd(app) % (skill_data_tbl[skl_no][13] + 1));
				}
			}
            else if(1 == mode)
			{
				// Mode 1 returns the base: a fixed 3 for the 99 case, and column 11 unchanged
				// otherwise.
				if(99 == skill_data_tbl[skl_no][13])
				{
					skl_attack_num = 3;
				}
			}
			else if(99 == skill_data_tbl[skl_no][13]) // 最大で5つヒットさせる
			{
				// Other modes take the top of the mode 0 range: 5 for the 99 case, and otherwise
				// base plus column 13.
				skl_attack_num = 5;
			}
			else
			{
				skl_attack_num +=  skill_data_tbl[skl_no][13];
			}
			
		}
		else if(172 == skill_data_tbl[skl_no][8]) // 条件がHP
		{
			// Digit formulas on hp, traced for hp 347. Case 0 gives 7, case 1 gives 3+4=7, case 2
			// gives 4/2+2=4, and case 4 gives 3+4+7=14. Case 5 gives (4+7)/2=5, and the default
			// gives 4+7=11.
			if (0 == skill_data_tbl[skl_no][11]) // 一の位に応じたへんすう
			{
				skl_attack_num = hp % 10;
			}
			else if (1 == skill_data_tbl[skl_no][11]) // 十百の位に応じたへんすう
			{
				skl_attack_num = ((hp % 1000) / 100) + ((hp % 100) / 10);
			}
			else if (2 == skill_data_tbl[skl_no][11]) // 十の位に応じたへんすう
			{
				skl_attack_num = ((hp % 100) / 10 /2) + 2;
			}
			else if (4 == skill_data_tbl[skl_no][11]) // 三の位に応じたへんすう
			{
				skl_attack_num = ((hp % 1000) / 100) + ((hp % 100) / 10) + (hp % 10);
			}
			else if (5 == skill_data_tbl[skl_no][11])
			{
				skl_attack_num = ((hp % 100) / 10 + (hp % 10)) / 2;
			}
			else
			{
				skl_attack_num = (hp % 100) / 10 + (hp % 10); // 初期値 頭を足す
			}
			
			// 倍数条件時に一時的に0以下になっても表示などの処理に支障が出るため
			if(0 >= skl_attack_num)
			{
				// Any result of zero or less becomes 1; for example, case 0 with hp 340 gives 0.
				skl_attack_num = 1;
			}
		}
		else if(188 == skill_data_tbl[skl_no][8]) // sp
		{
			// The SP formulas start from the tens digit of sp.
			int wkSp = sp % 100 / 10; // 初期値 頭を足す
			
			if ((0 == skill_data_tbl[skl_no][11]) || (5 == skill_data_tbl[skl_no][11]))
			{
				// On the party side (the actor is a party member or bcombo_ply_flg is set), the
				// tens digits of SP of the other living party members are added. Otherwise those
				// of the other living enemies are added. Example: own SP 45 plus allies with 30
				// and 72 gives 4+3+7=14, which is halved to 7 in case 0.
				if (app.btl_act_que_tbl[0] < app.btl_ply_max || app.bcombo_ply_flg)
				{
					for (int i = 0; i < app.btl_ply_max; i++)
					{
						// 自分と0でないとき足す
						if ((i != app.btl_act_que_tbl[0]) && (0 < app.btl_chr_hp[i]))
						{
							wkSp += (app.btl_chr_sp[i] % 100 / 10);
						}
					}
				}
				else
				{
					for (int i = app.btl_ply_max; i < app.btl_chr_max; i++)
					{
						// 自分と0でないとき足す
						if ((i != app.btl_act_que_tbl[0]) && (0 < app.btl_chr_hp[i]))
						{
							wkSp += (app.btl_chr_sp[i] % 100 / 10);
						}
					}
				}
				
				if (0 == skill_data_tbl[skl_no][11])
				{
					skl_attack_num = wkSp / 2;
				}
				else
				{
					skl_attack_num = wkSp;
				}
			}
			else if (2 == skill_data_tbl[skl_no][11])  // バックアタック用
			{
				// With sp 123 the count is 2+1+3=6.
				skl_attack_num = wkSp + ((sp % 1000) / 100) + (sp % 10);
			}
			else if (3 == skill_data_tbl[skl_no][11])
			{
				// With sp 123 the count is (3+2)/2=2.
				skl_attack_num = ((sp % 10) + wkSp) / 2;
			}
			else if (4 == skill_data_tbl[skl_no][11])  // 使ってる
			{
				skl_attack_num = sp % 10;
			}
			else
			{
				skl_attack_num =  wkSp;
			}
		}
        else if(163 == skill_data_tbl[skl_no][8]) // 特別条件付き疾風の番人
		{
			// The count is fast_emy_num multiplied by the per-skill factor in column 11.
			skl_attack_num = app.fast_emy_num * skill_data_tbl[skl_no][11];
		}

		// This is a separate if, not part of the chain above, so it also overrides the
		// random-count result when column 9 matched KEY_ALL_WORK_IDX and column 8 is 164.
		if(164 == skill_data_tbl[skl_no][8]) // 特別条件付き反省の刃　ダメライの逆
		{
			// When the target is an enemy and no combo is active, the count comes from
			// living_chr_get with argument 1 and drops by one if the actor is also an enemy.
			// Otherwise argument 0 is used, and the count drops by one if the actor is a party
			// member.
			if((app.Attack_Target >= app.btl_ply_max) && (false == app.bcombo_ply_flg))
			{
				skl_attack_num = living_chr_get(app,1);
				
				if(app.btl_act_que_tbl[0] >= app.btl_ply_max)
				{
					skl_attack_num --;
				}
			}
			else
			{
				skl_attack_num = living_chr_get(app,0);
				
				if(app.btl_act_que_tbl[0] < app.btl_ply_max)
				{
					skl_attack_num --;
				}
			}
		}
		
		// 数えていって対象が0の場合表示するだけして終了するので
		if(0 == skl_attack_num)
		{
			// Only exactly zero is raised to 1 here; the HP branch has already clamped its
			// negative results.
			skl_attack_num = 1;
		}
		
		return skl_attack_num;
	}

	/// <summary>
	/// Returns the percent chance for status status_idx to land on idx, adjusted by equipment,
	/// skill mastery and enemy rules.
	/// </summary>
	private int btl_status_rnd_get(GameLib app,int idx,int status_idx,int rnd)
	{
		// A rnd of 200 skips all equipment and mastery adjustments and the enemy cap, but not the
		// enemy immunity below.
		if(200 != rnd) // En_Uraejイマジネーション用
		{
			// Wearing equipment 173 divides the chance by 3, so 50 becomes 16.
			if( 0 != chr_soubi_chk(app,idx,173))
			{
				rnd /= 3;
			}

			// スキルマスター補正(状態異常を防ぐスキルなので３つで×２)
			if(idx < app.btl_ply_max)
			{
				// For a party member, mastery matching the status index halves the chance; the
				// character id for slot idx is read from scr_hensu[269 + idx].
				if( ((10 == status_idx) && (0 != cha_skill_master_chk(app,app.scr_hensu[269 + idx],99)))
					|| ((9 == status_idx) && (0 != cha_skill_master_chk(app,app.scr_hensu[269 + idx],9)))
					|| ((KEY_DIR_0 == status_idx) && (0 != cha_skill_master_chk(app,app.scr_hensu[269 + idx],69)))
					|| ((11 == status_idx) && (0 != cha_skill_master_chk(app,app.scr_hensu[269 + idx],KEY_DIR_27))) )
				{
					rnd >>= 1;
				}
			}

			// 忍マスクの敵の補正
			if(0 != chr_soubi_chk(app,idx,210))
			{
				// Only one of these two applies. 210 removes 30%, so 50 becomes 35; 211 removes
				// 70%, so 50 becomes 15.
				rnd -= rnd * 3 / 10; // New_Ninjyutuアイテム用
			}
			// 力マスクの補正
			else if(0 != chr_soubi_chk(app,idx,211))
			{
				rnd -= rnd * 7 / 10; // New_Ninjyutuアイテム用
			}
			// 催眠術につける
			if((0 != chr_soubi_chk(app,app.btl_act_que_tbl[0],186)))
			{
                // If the actor wears 186, the chance is forced to 100, replacing every reduction
                // above it.
                rnd = 100; // New_Ninjyutuアイテム用
			}
			// 消化時間短縮効果付き、沈黙服
			if( (0 != fusegu_chk(app,idx)) || (0 != chr_soubi_chk(app,idx,199)) || (0 != chr_soubi_chk(app,idx,213)) || (0 != chr_soubi_chk(app,idx,252)))
			{
				// This runs after the 186 override, so any of these defences still forces the
				// chance to 0.
				rnd =0;
			}
		}
		
		// モンスターに援軍挟み
		if(idx >= app.btl_ply_max)
		{
			// 逃げられないとき援軍がいる場合確率下げる
			if((false == app.btl_esc_flg) && (200 != rnd))
			{
				// While btl_esc_flg is false, enemies are capped at 5, or at 10 when the actor
				// wears 186; chances of 5 or less pass unchanged.
				if(5 < rnd)
				{
					rnd = 5;
					
					if((0 != chr_soubi_chk(app,app.btl_act_que_tbl[0],186)))
					{
						rnd = 10;
					}
				}
			}
			
			// 宝箱君の場合状態異常にはならない
			if((SYS_KEY_BUTTON_ON == (app.monster_dat_tbl[idx - app.btl_ply_max][19] & SYS_KEY_BUTTON_ON)) && (130 > app.btl_emy_no[idx - app.btl_ply_max]))
			{
				// Chest-type enemies below number 130 and enemies 162 to 165 always get 0, even
				// with the 200 value.
				rnd = 0;
			}
			// ロボットの敵も。みがわりやられ台詞と同じ
			else if((app.btl_emy_no[idx - app.btl_ply_max] == 162) ||  (app.btl_emy_no[idx - app.btl_ply_max] == 163) ||  (app.btl_emy_no[idx - app.btl_ply_max] == 164) ||  (app.btl_emy_no[idx - app.btl_ply_max] == 165))
			{
				rnd = 0;
			}
		}

		return rnd;
	}
	
	// 状態異常確立    状態異常ビット　または 上位ビット  抵抗値(大きいほど効きやすい)
	void btl_status_set(GameLib app,int idx,int status_idx,int rnd)
	{
		rnd = btl_status_rnd_get(app,idx,status_idx,rnd);
		
		// The roll is compared against the adjusted chance: 0 never succeeds, and 35 succeeds when
		// the roll is 0 to 34.
		if( srnd(app) % 100 < rnd )
		{
			// The ailment bit is 1 << status_idx, and attack_hit_flg is only set when the roll
			// succeeds.
			btl_stat_flg_set(app,idx,(1 << status_idx),0);
			app.attack_hit_flg = true;
		}
	}

	/// <summary>
	/// Runs the whole death of character idx: saving flags, a possible early exit for chests,
	/// clearing and dequeuing, then party or enemy specific work. The enemy work covers effects,
	/// rewards, drops, chain kills and quest counts, and saved flags are restored at the end.
	/// </summary>
	void btl_death_set(GameLib app,int idx,int mode)
	{
		int fri_exp,rnd;
		int i; // ローカル
		int exp_kakeru = 1;
		int gold_kakeru = 1;
		bool sosei_flg = false;
		bool guard_flg = false;
		bool r_voice_flg = false;
		bool kjn_flg = false;
		bool et_flg = false;
		bool et_flg2 = false;
		bool et_flg3 = false; // セレクトチェンジア用
		
		// せいちょうボーナス援軍
		if((idx >= app.btl_ply_max) && (0 != (app.btl_chr_flg2[idx] & 4)))
		{
			// Several flag bits are copied into locals here because btl_chr_clear below wipes the
			// character's data; the copies are written back after it (894 onward).
			et_flg2 = true;
		}

		// せいちょうボーナス援軍かセレクトチェンジア用フラグ
		if(0 != (app.btl_chr_flg2[idx] & 0x02000000)) // Speed_konjyouA用
		{
			et_flg3 = true;
		}
		
		// 死んだ人が行動中だった
		if(idx == app.btl_act_que_tbl[0])
		{
			// The KEY_DIR_4 bit set here is read again at 414 to choose the party death animation.
			app.other_flg |= KEY_DIR_4;
            app.bcombo_ply_flg = false;
		}
		
		if(0 != (app.btl_chr_flg[idx] & 0x02000000)) // speed_up用
		{
			sosei_flg = true;
		}
		if(0 != (app.btl_chr_flg3[idx] & (1 << 7))) // 復活技とか用(ゲージ変動が０以外で０になると強)
		{
			kjn_flg = true;
		}
		if(0 != (app.btl_chr_flg3[idx] & KEY_DIR_4)) // 復活技とか用
		{
			r_voice_flg = true;
		}
		if(0 != (app.btl_chr_flg3[idx] & (1 << 2))) // 重力マスク用
		{
			guard_flg = true;
		}

		// モンスターで行動順だけじゃなくすべてで宝箱を開けたことにする(終了時に死亡演出入る)
		if((0 == mode) && (idx >= app.btl_ply_max) && (SYS_KEY_BUTTON_ON == (app.monster_dat_tbl[idx - app.btl_ply_max][19] & SYS_KEY_BUTTON_ON)))
		{
			// 箱チェック
			if(130 > app.btl_emy_no[idx - app.btl_ply_max])
			{
				// ちゃんと最後に倒したタイミングで開く
				if(false == app.kibako_open_flg) //開いた後ほかで誰か死んだ場合用(３PやNの宝箱とか)
				{
					// With mode 0, the first chest below number 130 to be defeated opens instead
					// of dying. It is kept at 1 HP and the function returns before any death
					// bookkeeping, and kibako_open_flg stops later chests from opening.
					get_takara_set(app,idx,0);
					app.btl_chr_hp[idx] = (short)1;
					app.kibako_open_flg = true;
					app.kibako_set_flg = false;
					app.kibako_idx = (sbyte)idx;
					return;
				}
			}
			else // 箱がやられたときの処理
			{
				hako_break_chk(app,idx);
			}
		}

		// 白く光るのを消す
		if((0 != (app.btl_chr_flg2[idx] & 0x00100100)) || (0 != (app.btl_chr_flg[idx] & 0x00800000))) // 復活等された場合白く光る(speed_up用)
		{
			// The flash colour is reset over 30 frames: a blue tint when bit 0x01000000 is set,
			// white otherwise.
			if(0 != (app.btl_chr_flg2[idx] & 0x01000000))
			{
				btl_chr_color_req_set(app,idx,102, 102, 255,30,0);
			}
			else
			{
				btl_chr_color_req_set(app,idx,255, 255, 255,30,0);
			}
		}

		app.btl_chr_hp[idx] = (short)0;
        app.btl_chr_hp_write[idx] = 0;

		// Order matters here: btl_que_chr_del uses btl_chr_death as the current live queue length,
		// so it must run before the increment that follows.
		btl_chr_clear(app,idx); // 情報削除

		btl_que_chr_del(app,idx); // 行動順から削除

		app.btl_chr_death++; //一人死んだ

		// 最強のフラグ戻し(スレイヤー)
		if(idx < app.btl_ply_max)
		{
			app.btl_ply_death++;

			// scr_hensu[269 + idx] is used as the character id offset into the per-character
			// scr_hensu tables.
			if( (0 == chr_soubi_chk(app,idx,226)) && (app.scr_hensu[20] >= 95) && (0 != (app.btl_chr_flg3[idx] & (1 << 16))) )
			{
				app.scr_hensu[800 + app.scr_hensu[269 + idx]] = 0;
			}
			
			app.scr_hensu[824 + app.scr_hensu[269 + idx]] = 0;
			
            // The KEY_DIR_10 animation is used when the actor died during its own action with a
            // skill whose column 2 is neither 9 nor 10, or when the actor has flg2 bit 0x10.
            // Otherwise the character's own animation type is used.
            if (((0 != (app.other_flg & KEY_DIR_4)) && (0 <= app.skillIdxSta) && (10 != skill_data_tbl[app.skillIdxSta][2]) && (9 != skill_data_tbl[app.skillIdxSta][2]))  // 自然治癒ではなく
				|| (0 != (app.btl_chr_flg2[(int)app.btl_act_que_tbl[0]] & 0x00000010))) // ドクロ専用フラグのとき
			{
				obj_ani_end_set(app, KEY_DIR_10, 0 + app.scr_hensu[269 + idx], 5);
			}
			else
			{
				obj_ani_end_set(app, cobj_ani_type[0 + app.scr_hensu[269 + idx]], 0 + app.scr_hensu[269 + idx], 5);
			}
			btl_animation_req(app.scr_hensu[269 + idx],KEY_DIR_5,(float)0.05, 1);
			// Each destroyed effect has its reference cleared and res_unload_req_flg raised so the
			// freed resources get unloaded.
			if(null != app.btl_efe_obj_id[app.scr_hensu[269 + idx]])
			{
				UnityEngine.Object.Destroy(app.btl_efe_obj_id[app.scr_hensu[269 + idx]]);

                app.btl_efe_obj_id[app.scr_hensu[269 + idx]] = null;

				GSYS.res_unload_req_flg = 1; // エフェクトを解放
			}
			
			// 三人戦用分身消す
			if(null != app.btl_efe_obj_id_ijou[idx])
			{
				UnityEngine.Object.Destroy(app.btl_efe_obj_id_ijou[idx]);

                app.btl_efe_obj_id_ijou[idx] = null;

				GSYS.res_unload_req_flg = 1; // エフェクトを解放
			}

            // 倒れた時はＹを一律で変更する
            if (et_flg3)
            {
                // The scale request uses the kept scale times 100 (for example, 1.2 gives 120).
                btl_chr_scale_req_set(app,idx, (int)(app.btl_chr_scale_kp[idx, 0] * 100), KEY_DIR_18,10); // 調整の１０は減らしてってるときくるくるしてほしくないから
            }
		}
		else
		{
			// 宝箱君の場合はなし
			if(0 == non_jaaku_mon_chk(app,idx))
			{
				// Enemies flagged by non_jaaku_mon_chk and numbers 125 to 129 get no death effect.
				if((125 > app.btl_emy_no[idx - app.btl_ply_max]) || (130 <= app.btl_emy_no[idx - app.btl_ply_max])) // 箱君用
				{
                    efe_pos_set(app,idx,0); // 倒れるエフェクトをつけるY軸調整用
					
					// こんぷれっくす用
					if((KEY_DIR_9== app.btl_chr_img_no[idx]) || (KEY_DIR_17 == app.btl_chr_img_no[idx])) // Mk_Kanra用
					{
						// アニメが終了するまでの時間すぎるため
						if(null != GSYS.cobj_data_obj[8])
						{
							AnimationState anim = GSYS.cobj_data_obj[8].animation[emy_anime_name_tbl[5]] as AnimationState;

							anim.speed = 0.5f;
						}
						// For these two image numbers, six effects are stacked with small position
						// offsets and delays of 0, 10, 20 and KEY_DIR_18, and the enemy death
						// animation is slowed to half speed.
						this.effect_request(2,app.efe_pos[0],app.efe_pos[1],app.efe_pos[2], idx + 1, 0,btl_efe_size_get(app,idx),new Vector3(0,0,0),new Vector3(0,0,0));
						this.effect_request(2,app.efe_pos[0],app.efe_pos[1],app.efe_pos[2], idx + 1, 10,btl_efe_size_get(app,idx),new Vector3(0,0,0),new Vector3(0,0,0));
						this.effect_request(2,app.efe_pos[0] + 20,app.efe_pos[1],app.efe_pos[2], idx + 1, 10,btl_efe_size_get(app,idx),new Vector3(0,0,0),new Vector3(0,0,0));
						this.effect_request(2,app.efe_pos[0] + 10,app.efe_pos[1] -20,app.efe_pos[2], idx + 1, 20,btl_efe_size_get(app,idx),new Vector3(0,0,0),new Vector3(0,0,0));
						this.effect_request(2,app.efe_pos[0],app.efe_pos[1],app.efe_pos[2], idx + 1, 20,btl_efe_size_get(app,idx),new Vector3(0,0,0),new Vector3(0,0,0));
						app.battle_efe_idx = (short)this.effect_request(2,(app.efe_pos[0] - 10),app.efe_pos[1] + 20,app.efe_pos[2], idx + 1, KEY_DIR_18,btl_efe_size_get(app,idx),new Vector3(0,0,0),new Vector3(0,0,0));
						}
					else if(false == app.btl_auto_flg)
					{
						app.battle_efe_idx = (short)this.effect_request(2,app.efe_pos[0],app.efe_pos[1],app.efe_pos[2], idx + 1, 0,btl_efe_size_get(app,idx),new Vector3(0,0,0),new Vector3(0,0,0));
					}
					else
					{
						// Auto battle uses effect 235 instead of 2; only the last effect index is
						// kept in battle_efe_idx.
						app.battle_efe_idx = (short)this.effect_request(235,app.efe_pos[0],app.efe_pos[1],app.efe_pos[2], idx + 1, 0,btl_efe_size_get(app,idx),new Vector3(0,0,0),new Vector3(0,0,0));// 倒れる汁を火の玉にしたやつ
					}
				}
			}

			// btl_chr_pos of 0 counts the enemy in the front row; any other value counts it in the
			// back row.
			app.btl_mst_max--; //一人死んだ
			
			if(app.btl_chr_pos[idx] == 0)
			{
				app.forward_cnt--;
			}
			else
			{
				app.back_cnt--;
			}

			area_data_del(app,idx); // 配置情報から削除
			
			// 穂積回数計算用
			if(false == app.hoshoku_flg)
			{
				int getbuff,getgbuff=0;
				int bonus;
				
				//当人経験値(反省気分)
				if(0 != (app.monster_dat_tbl[idx - app.btl_ply_max][19] & (0x00000800)))
				{
					// Base rewards: exp from column 12 and gold from column 13 times 1.2. With
					// flag 0x800 both are multiplied by 10, so 50 and 20 give 500 and 240 instead
					// of 50 and 24.
					getbuff = app.monster_dat_tbl[idx - app.btl_ply_max][12] *100 / 100 *10;
					getgbuff = (getgbuff + ((app.monster_dat_tbl[idx - app.btl_ply_max][13] *120) / 100)) *10;
				}
				else
				{
					getbuff = (app.monster_dat_tbl[idx - app.btl_ply_max][12] *100 / 100);
					getgbuff = (getgbuff + ((app.monster_dat_tbl[idx - app.btl_ply_max][13] *120) / 100));
				}
				//逃げたさの数字補正
				if((true == app.btl_esc_flg)&&(0 != (app.btl_chr_flg2[idx] & 0x00400000)))
				{
					// Both rewards are multiplied by 5.5 with integer truncation, so 50 becomes
					// 275.
					getbuff = getbuff *550 / 100;
					getgbuff = getgbuff *550 / 100;
				}
				
				// 波地回数によるボーナス
				if(1 < app.over_kill_num[idx])
				{
					// Each overkill beyond the first adds 5%, with a minimum of 1. Exp 200 with
					// overkill 3 gives 20; exp 10 with overkill 2 gives 0, which is raised to 1.
					bonus = (getbuff * (5 * (app.over_kill_num[idx] - 1)) / 100);

					if(bonus <= 0)
					{
						bonus = 1;
					}
					app.btl_get_exp_bonus += bonus;
					
					bonus = (getgbuff * (5 * (app.over_kill_num[idx] - 1)) / 100);

					if(bonus <= 0)
					{
						bonus = 1;
					}
					app.btl_get_gold_bonus += bonus;

				}
				
				// もぐらボーナスゴールドアップ
				if(app.scr_flg [140] == 2)
				{
					// The 1.5 multiplier is applied after the overkill bonus, so the bonus uses
					// the values before this step.
					getbuff = getbuff * 150/100;//intゆえ四捨五入
					getgbuff = getgbuff * 150/100;//intゆえ四捨五入
				}
                app.btl_get_exp += getbuff;
                app.btl_get_gold += getgbuff;
                app.btl_get_exp_bonus += (getbuff * (exp_kakeru - 1));
                app.btl_get_gold_bonus += (getgbuff * (gold_kakeru - 1));

				// 逃げやすさ
				if(0 != (app.monster_dat_tbl[idx - app.btl_ply_max][19] & (0x00000002)))
				{
					// Base values come from monster flags and enemy number, and agility at 70,
					// 130, 190 and 250 adds 10 per step.
					fri_exp = 10;
					//逃げたさの数字補正
					
					if(app.btl_chr_agl[idx] >= 250)
					{
						fri_exp = fri_exp + 40;
					}
					else if(app.btl_chr_agl[idx] >= 190)
					{
						fri_exp = fri_exp + 30;
					}
					else if(app.btl_chr_agl[idx] >= 130)
					{
						fri_exp = fri_exp + 20;
					}
					else if(app.btl_chr_agl[idx] >= 70)
					{
						fri_exp = fri_exp + 10;
					}
				}
				else if(0 != (app.monster_dat_tbl[idx - app.btl_ply_max][19] & (0x00000004)) || ( app.btl_emy_no[idx - app.btl_ply_max] < 30 )) // 逃げやすくない(大福追加条件)
				{
					fri_exp = 30;
					//逃げたさの数字補正
					if(app.btl_chr_agl[idx] >= 250)
					{
						fri_exp = fri_exp + 40;
					}
					else if(app.btl_chr_agl[idx] >= 190)
					{
						fri_exp = fri_exp + 30;
					}
					else if(app.btl_chr_agl[idx] >= 130)
					{
						fri_exp = fri_exp + 20;
					}
					else if(app.btl_chr_agl[idx] >= 70)
					{
						fri_exp = fri_exp + 10;
					}
				}
				// ボス
				else if(false == app.btl_esc_flg)
				{
					fri_exp = 15;
				}
				// 最後に残ったメタル
				else
				{
					// In this branch the base is 1 to 5 by agility, then tripled for size 4 or 6
					// or multiplied by 5 for size 2.
					fri_exp = 1;
					//逃げたさの数字補正
					if(app.btl_chr_agl[idx] >= 250)
					{
						fri_exp = 5;
					}
					else if(app.btl_chr_agl[idx] >= 190)
					{
						fri_exp = 4;
					}
					else if(app.btl_chr_agl[idx] >= 130)
					{
						fri_exp = 3;
					}
					else if(app.btl_chr_agl[idx] >= 70)
					{
						fri_exp = 2;
					}
					//非ボスクエの補正
					if((4 == app.btl_chr_size[idx]) || (6 == app.btl_chr_size[idx]))
					{
						fri_exp = fri_exp * 3;
					}
					else if(2 == app.btl_chr_size[idx])
					{
						fri_exp = fri_exp * 5;
					}
				}
				
				// メタルボーナス
				if(true == app.btl_esc_flg)
				{
					if(0 != (app.btl_chr_flg2[idx] & 0x00400000))
					{
						fri_exp = fri_exp * 4 *2;
					}
				}
				
				// 超特別ボーナス(敵の属性による)
				if(0 != (app.btl_chr_flg2[idx] & SYS_KEY_BUTTON_MOVE_END))
				{
					fri_exp ++;
				}
				
				// アイテムドロップOK
				if( app.get_item_cnt < 12 )
				{
					// さいごの一人
					if ( !app.btl_esc_flg )
					{
						// Drops are only tried while fewer than 12 items are collected. Here
						// column 15 is granted if present, else column 14; -1 in a column means no
						// item.
						if(app.monster_dat_tbl[idx - app.btl_ply_max][ 15 ] != -1)
						{
							app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
							app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 15 ];
							et_flg = true;
						}
						else if(app.monster_dat_tbl[idx - app.btl_ply_max][ 14 ] != -1)
						{
							app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
							app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 14 ];
							et_flg = true;
						}
					}
					// 最後の一人以外
					else
					{
						// Each srnd call is a fresh roll. Column 15 comes with 20% × 50% × 10% =
						// 1% (plus overkill), and column 16 with the 5% roll in the other half;
						// column 14 takes the rest of that half.
						fri_exp = 20;
						if( app.over_kill_num[idx] > 1)
						{
							fri_exp = fri_exp + (app.over_kill_num[idx] - 1);
						}
						if( (srnd(app) % 100) < fri_exp)
						{
							
							if( (srnd(app) % 100) < 50)
							{
								//ノーマルドロップ率
								if( (srnd(app) % 100) < 10)
								{
									if(app.monster_dat_tbl[idx - app.btl_ply_max][ 15 ] != -1)
									{
										app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
										app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 15 ];
										et_flg = true;
									}
								}
							}
							// レアドロップ
							else if( (srnd(app) % 100) < 5)
							{
								if(app.monster_dat_tbl[idx - app.btl_ply_max][ 16 ] != -1)
								{
									app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
									app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 16 ];
									et_flg = true;
								}
							}
							// めったドロップ
							else if(app.monster_dat_tbl[idx - app.btl_ply_max][ 14 ] != -1)
							{
								app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
								app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 14 ];
								et_flg = true;
							}
						}
					}
					// A fallback roll when nothing has dropped yet: 10% per wearer of 240, split
					// 66/34 between columns 15 and 16.
					if((false == et_flg) && (app.get_item_cnt < 12))
					{
						rnd = all_chr_soubi_chk(app,240,1) * 10;
						
						if((srnd(app) % 100) < rnd)
						{
							if( (srnd(app) % 100) < 66)
							{
								//ノーマルドロップ率
								if(app.monster_dat_tbl[idx - app.btl_ply_max][ 15 ] != -1)
								{
									app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
									app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 15 ];
									et_flg = true;
								}
							}
							else
							{
								//レアドロップ
								if(app.monster_dat_tbl[idx - app.btl_ply_max][ 16 ] != -1)
								{
									app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
									app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 16 ];
									et_flg = true;
								}
							}
						}
					}
					// ここで運の良さ計算
					if((false == et_flg) && (app.get_item_cnt < 12))
					{
						// rare_percentage_up adds 15 per wearer of 217, 33 for 118 and
						// KEY_DIR_ANA_ALL if item 311 is held. A success rolls again: below 70
						// gives column 14, below 95 gives column 15, and a column of -1 falls
						// through to the next.
						app.rare_percentage_up += (short)(all_chr_soubi_chk(app,217,1) * 15);

						// きせかえアイテム用
						if(0 != all_chr_soubi_chk(app,118,1))
						{
							app.rare_percentage_up += 33;
						}

						// オソウメット系アイテム
						if(get_have_item_num(app,311,1) > 0)
						{
							app.rare_percentage_up += KEY_DIR_ANA_ALL;
						}

						if((srnd(app) % 100) < app.rare_percentage_up)
						{
							rnd = ((srnd(app) % 100));
							
							if((app.monster_dat_tbl[idx - app.btl_ply_max][ 14 ] != -1) && (rnd < 70))
							{
								app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
								app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 14 ];
								et_flg = true;
							}
							else if((app.monster_dat_tbl[idx - app.btl_ply_max][ 15 ] != -1) && (rnd < 95))
							{
								app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
								app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 15 ];
								et_flg = true;
							}
							else
							{
								if(app.monster_dat_tbl[idx - app.btl_ply_max][ 16 ] != -1)
								{
									app.getItemEmyLv[app.get_item_cnt] = app.btl_emy_lv[idx - app.btl_ply_max];
									app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][ 16 ];
									et_flg = true;
								}
							}
						}
					}


					this.Update_Counter(app,1099,1);

					// The luck bonus is reset for each enemy so it never carries over to the next
					// death.
					app.rare_percentage_up = 0; // 運の良さ初期化
				}
			}

			// This bit is set after btl_chr_clear, so it stays on the dead enemy.
			app.btl_chr_flg [idx] |= KEY_DIR_20;
			
			app.btldeathTime = KEY_DIR_9;

			// 後半用特別処理
			if((KEY_DIR_9 == app.btl_chr_img_no[idx]) || (KEY_DIR_17 == app.btl_chr_img_no[idx]) ) // Mk_Kanra用
			{
				app.btldeathTime = 90;
			}

			//行動順インデックスを始末しておく //死んでるやつと一緒の行動順入っちゃったときの対策
			for(i=0;i<6;i++)
			{
				// Only the first of the six entries pointing at idx is replaced with -1.
				if(app.tokkou_exec_idx[i] == idx)
				{
					app.tokkou_exec_idx[i] = -1;
					break;
				}
			}

			// Outside values 97 to 100 of scr_hensu[317], killing an enemy with these image
			// numbers kills every other living enemy. The recursion ends because each dead enemy
			// already has 0 HP and is skipped.
			if((app.scr_hensu[317] != 97) && (app.scr_hensu[317] != 98) && (app.scr_hensu[317] != 99) && (app.scr_hensu[317] != 100))
			{
				if((KEY_DIR_9== app.btl_chr_img_no[idx]) || (KEY_DIR_17 == app.btl_chr_img_no[idx]))
				{
					for(i=app.btl_ply_max;i<app.btl_chr_max;i++)
					{
						// 残っているやつも自動で倒す
						if(0 < app.btl_chr_hp[i])
						{
							btl_death_set(app,i,0);
						}
					}
				}
			}
			// Supra_Kouzanウルトラ山
			else
			{
				// For 97 to 99, once btl_toppa_klv + 1 reaches 20, any enemy death kills the rest.
				// Otherwise the time counter of queue slot btl_ply_max + 1 is zeroed.
				if(((app.scr_hensu[317] == 97) || (app.scr_hensu[317] == 98) || (app.scr_hensu[317] == 99)) && ((app.btl_toppa_klv +1) >= 20))
				{
					for(i=app.btl_ply_max;i<app.btl_chr_max;i++)
					{
						// 残っているやつも自動で倒す
						if(0 < app.btl_chr_hp[i])
						{
							btl_death_set(app,i,0);
						}
					}
				}
				else
				{
					app.btl_act_que_time_cnt[app.btl_ply_max + 1] = 0;
				}
			}

			// Row columns: 1 is the active-flag index, 4 the enemy number, 3 the counter flag and
			// 2 its cap. Only the first matching row counts, and it never goes past the cap.
			for(i=0;i<( sub_quest_mon_cnt.GetLength(0)); i++) // 一度きりのトピック型一度だけ数えるタイプ
			{
				if(1 == app.scr_flg [sub_quest_mon_cnt[i,1]])
				{
					if(app.btl_emy_no[idx - app.btl_ply_max] == (sub_quest_mon_cnt[i,4]))
					{
						//同じの倒していた場合飛ばしたくないとき
						if(app.scr_flg [sub_quest_mon_cnt[i,3]] < (sub_quest_mon_cnt[i,2]))
						{
							app.scr_flg [sub_quest_mon_cnt[i,3]]++;
						}
						break;
					}
				}
			}

			//＋アニメーション
			btl_emy_animation_req(idx - app.btl_ply_max,5,(float)0.05, 1);

			obj_ani_end_set(app,1,8 + (idx - app.btl_ply_max), 5);
			
			// 弱点用エフェクト消す
			if(null != app.btl_efe_obj_id_emy[idx - app.btl_ply_max])
			{
				UnityEngine.Object.Destroy(app.btl_efe_obj_id_emy[idx - app.btl_ply_max]);

				app.btl_efe_obj_id_emy[idx - app.btl_ply_max] = null;

				GSYS.res_unload_req_flg = 1; // エフェクトを解放
			}
			// ラストボス技変化用エフェクト消す
			if(null != app.lboss_gokou_id)
			{
				UnityEngine.Object.Destroy(app.lboss_gokou_id);

				app.lboss_gokou_id = null;

				GSYS.res_unload_req_flg = 1; // エフェクト解放
			}
		}
		
		//一応味方はスクリプト用に(この時点だとセーブデータが書き変わらないかも)
		if(idx < app.btl_ply_max)
		{
			// The party member's HP, now 0, is written to the script variables keyed by the
			// character id.
			sint_set2(app, app.scr_hensu, 394 + app.scr_hensu[269 + idx], 1115 + app.scr_hensu[269 + idx],  app.btl_chr_hp[idx]);
		}
		
		// These restore the bits saved before btl_chr_clear.
		if(sosei_flg)
		{
			app.btl_chr_flg [idx] |= 0x02000000;// 芙蓉も続けて死んだ場合フラグがおれてしまうので付とく
		}
		if(guard_flg)
		{
			app.btl_chr_flg3[idx] |= 1 << 2; // 重力マスクフラグ
		}
		if(kjn_flg)
		{
			app.btl_chr_flg3[idx] |= 1 << 7;
		}
		if(r_voice_flg)
		{
			app.btl_chr_flg3[idx] |= KEY_DIR_4;
		}
		if(et_flg2)
		{
			app.btl_chr_flg2[idx] |= 4; // セレクチェンジア用白死用(先で元も通しているから問題ない)
			app.btl_chr_stat [idx] |=   0x00008000;// 表情なし
		}

		// おおかみハートお調整用
		if((app.over_kill_num[idx] > 1) && (idx >= app.btl_ply_max))
		{
			// For enemies, counter 1009 grows by the extra overkills, and over_kill_num is then
			// reset for every death.
			Update_Counter(app,1009,(app.over_kill_num[idx] - 1));
		}
		app.over_kill_num[idx] = 0;
	}
	
	/// <summary>
	/// Shifts every entry after idx one slot left within the live length, in both the main queue
	/// and the backup. Example: [3,1,4,2] without 1 becomes [3,4,2,2], leaving the last slot
	/// duplicated.
	/// </summary>
	void btl_que_chr_del(GameLib app,int idx) // 行動順から削除
	{
		int qpos = que_tbl_pos_get(app,idx);

		for(qpos++ ; qpos < (app.btl_chr_max - app.btl_chr_death) ; qpos++)
		{
			app.btl_act_que_tbl [qpos - 1] = app.btl_act_que_tbl [qpos];
		}
		
		
		qpos = que_tbl_pos_get2(app,idx);

		for(qpos++ ; qpos < (app.btl_chr_max - app.btl_chr_death) ; qpos++)
		{
			app.btl_act_que_tbl_back [qpos - 1] = app.btl_act_que_tbl_back [qpos];
		}
	}
	

	/// <summary>
	/// Linear search over the first KEY_DIR_0 entries, returning KEY_DIR_0 when idx is absent;
	/// callers treat that as not queued.
	/// </summary>
	int que_tbl_pos_get(GameLib app,int idx)
	{
		int count;
		for(count = 0 ; count < KEY_DIR_0 ; count++)
		{
			if(app.btl_act_que_tbl[count] == idx)
			{
				break;
			}
		}
		return count;
	}

	int que_tbl_pos_get2(GameLib app,int idx)
	{
		int count;
		for(count = 0 ; count < KEY_DIR_0 ; count++)
		{
			if(app.btl_act_que_tbl_back[count] == idx)
			{
				break;
			}
		}
		return count;
	}
	
	void btl_que_chr_pos_set(GameLib app,int idx,int set_idx)
	{
		if(app.btl_chr_hp[idx] < 0)
		{
			return;
		}
		
		int qpos,i;
		
		qpos = que_tbl_pos_get(app,idx);
		// Negative HP or a character missing from the queue leaves the queue untouched.
		if( qpos >= KEY_DIR_0)
		{
			return;
		}
		
		btl_que_chr_del(app,idx);// 行動順から削除
		
		// 新位置に挿入
		for(i = app.btl_chr_max - app.btl_chr_death - 1; i >= 0 ; i--)
		{
			// The removal does not change btl_chr_death, so the shift from the end overwrites the
			// duplicated last slot. Example: moving 2 to slot 0 in [3,1,4,2] gives [3,1,4,4] after
			// removal, then [2,3,1,4]; a set_idx past the end places idx in the last live slot.
			if(i <= set_idx)
			{
				app.btl_act_que_tbl[i] = (short)idx;
				break;
			}
			if(i > 0)
			{
				app.btl_act_que_tbl[i] = app.btl_act_que_tbl[i - 1];
			}
		}
		
		// 選択画面に戻ってきた場合、行動順チェンジを待たされるので即時行動する
		if( 0 != app.btl_tut_flg)
		{
			// With btl_tut_flg set, every time counter is zeroed so queued characters act at once.
			for(i=0;i<KEY_DIR_0;i++)
			{
				app.btl_act_que_time_cnt[i] = 0;
			}
		}
	}
}
