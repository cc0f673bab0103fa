/*
 * Sets up and settles battles against monsters. Before a fight it rolls which monsters appear from
 * a group table, loads each one's stat record from a data file, and fills in their skills and
 * names. After a fight it computes capped experience and gold rewards, grants dropped items, and
 * rolls random bonus and slot parameters for dropped weapons. It also checks scripted battle wait
 * conditions and schedules per-hit damage numbers and skill effects. All state is shared through
 * fields on app and the class-level tables below. now_monster_set must fill now_monster_group_tbl
 * before monster_set or btl_mon_name_get read it.
 */
using System.Linq;
using System.Text;

public partial class gameSystem
	{

		/// <summary>
		/// Rows are indexed by a table index; monster_skill_tbl_set copies the first max entries of
		/// a row into an enemy's skill list.
		/// </summary>
		private short[][] monster_skill_tbl;

		/// <summary>
		/// For indices below 60, columns 0-3 are candidate monster numbers, 4 and 5 the minimum and
		/// maximum count, 6 a limited monster number and 7 its cap. Rows at 60 or above are copied
		/// verbatim as a fixed group.
		/// </summary>
		private short[][] monster_group_tbl;

		/// <summary>
		/// Indexed by monster number: columns 0-2 are copied into monster_dat_tbl and column 3
		/// becomes the enemy level.
		/// </summary>
		private short[][] monster_dat_tbl2;


		/// <summary>
		/// Column 0 is the skill index to match, 1 the effect id, 2 a wait offset subtracted from
		/// the hit wait, and 3 chooses whether the wait is passed as-is (1) or converted.
		/// </summary>
		private short[][] ran_efe_draw_tbl;

		/// <summary>
		/// Same layout as ran_efe_draw_tbl, but the offset is added and these rows are only used on
		/// the last hit.
		/// </summary>
		private short[][] ran_end_efe_draw_tbl;

		/// <summary>
		/// Column 0 is the skill index; column wait_idx+1 holds the draw wait for that hit.
		/// </summary>
		private short[][] ran_dam_draw_wait;

		/// <summary>
		/// Entry i is the percent chance, rolled in order, of stopping at i+1 slots.
		/// </summary>
		private int[] slot_rnd_tbl;

		/// <summary>
		/// Stored as pairs: even entries are roll thresholds for mode j+1, odd entries are
		/// used-flags that are cleared for each weapon.
		/// </summary>
		private int[] slot_param_mode_rnd_tbl;

		/// <summary>
		/// Enemy numbers that make non_jaaku_mon_chk return 1.
		/// </summary>
		private int[] non_jaaku_mon_tbl;

		/// <summary>
		/// 戦闘終了結果の初期計算をする
		/// </summary>
		private void btl_pha_result_ini_set(gameSystem.GameLib app)
		{
			int i;
			int scale;
			int chrNo;
			// Longs let the multipliers below exceed int range before the values are clamped to
			// 9999999.
			long exp = (long)app.btl_get_exp;
			long expBonus = (long)app.btl_get_exp_bonus;
			long gold = (long)app.btl_get_gold;
			long goldBonus = (long)app.btl_get_gold_bonus;
			app.sftKeyChg = 0;
			app.sftKeyChg2 = 0;
			app.btl_pha = 19;
			this.btl_eve_work_init(app);
			// The two rates add minus one, so both at 1 keep exp unchanged. With rates 2 and 2,
			// exp 1000 becomes 3000.
			exp *= (long)(app.get_exp_late + app.get_exp_late2 - 1);
			gold *= (long)(app.get_gold_late + app.get_gold_late2 - 1);
			// Zero leaves the value unchanged; n multiplies it by n+1.
			exp *= (long)(app.debExpFlg + 1);
			gold *= (long)(app.debGldNum + 1);
			if (exp > 9999999L)
			{
				exp = 9999999L;
			}
			if (gold > 9999999L)
			{
				gold = 9999999L;
			}
			if (app.btl_exp_up_flg)
			{
				// Half of the base value goes into the bonus; the base itself is not raised.
				expBonus += exp / 2L;
			}
			if (app.btl_gold_up_flg)
			{
				goldBonus += gold / 2L;
			}
			// Each stage is clamped again so the next stage starts from capped values.
			if (exp > 9999999L)
			{
				exp = 9999999L;
			}
			if (gold > 9999999L)
			{
				gold = 9999999L;
			}
			if (expBonus > 9999999L)
			{
				expBonus = 9999999L;
			}
			if (goldBonus > 9999999L)
			{
				goldBonus = 9999999L;
			}
			// The returned values act as multipliers: with exp 1000 and both checks returning 1,
			// the bonus rises by 500 + 1000.
			expBonus += exp / 2L * (long)this.all_chr_soubi_chk(app, 234, 1) + exp * (long)this.all_chr_soubi_chk(app, 235, 1);
			// Check 233 adds half of gold per unit returned, check 177 a tenth.
			goldBonus += gold / 2L * (long)this.all_chr_soubi_chk(app, 233, 1);
			goldBonus += gold / 10L * (long)this.all_chr_soubi_chk(app, 177, 1);
			if (exp > 9999999L)
			{
				exp = 9999999L;
			}
			if (gold > 9999999L)
			{
				gold = 9999999L;
			}
			if (expBonus > 9999999L)
			{
				expBonus = 9999999L;
			}
			if (goldBonus > 9999999L)
			{
				goldBonus = 9999999L;
			}
			if (this.get_have_item_num(app, 309, 1) > 0)
			{
				// Holding item 309 doubles the bonus, then adds base exp: bonus 500 and exp 1000
				// give 2000.
				expBonus += expBonus;
				expBonus += exp;
			}
			if (this.get_have_item_num(app, 310, 1) > 0)
			{
				goldBonus += goldBonus;
				goldBonus += gold;
			}
			if (exp > 9999999L)
			{
				exp = 9999999L;
			}
			if (gold > 9999999L)
			{
				gold = 9999999L;
			}
			if (expBonus > 9999999L)
			{
				expBonus = 9999999L;
			}
			if (goldBonus > 9999999L)
			{
				goldBonus = 9999999L;
			}
			// After the last clamp all four values fit in int range.
			app.btl_get_exp = (int)exp;
			app.btl_get_exp_bonus = (int)expBonus;
			app.btl_get_gold = (int)gold;
			app.btl_get_gold_bonus = (int)goldBonus;
			// Counts decades of exp, capped at 4. For exp 500: 500/20 gives i=1, 500/200 gives
			// i=2, 500/2000 stops, so loop_exp_point = 8*1*2+6 = 22. For exp 15, i=0 gives 6.
			i = 0;
			scale = 10;
			while (i < 4 && exp / (long)(scale * 2) != 0L)
			{
				i++;
				scale *= 10;
			}
			app.loop_exp_point = (short)(8 * (i - 1) * i + 6);
			i = 0;
			while (i < 6)
			{
				// A value of -1 marks an empty party slot.
				chrNo = (int)app.scr_hensu[269 + i];
				if (chrNo != -1)
				{
					// Battle state is written back only for slots that took part as players.
					if (i < (int)app.btl_ply_max)
					{
						app.btl_chr_flg2[i] &= 4;
						// Keeps only the status bits in 34304, which include the 512 and 1024 bits
						// whose counters are saved next.
						app.scr_hensu[864 + chrNo] = (short)((int)app.btl_chr_stat[i] & 34304);
						if ((app.btl_chr_stat[i] & 512) != 0)
						{
							app.scr_hensu[920 + chrNo] = app.btl_chr_stat_counter[i][1];
						}
						if ((app.btl_chr_stat[i] & 1024) != 0)
						{
							app.scr_hensu[960 + chrNo] = app.btl_chr_stat_counter[i][2];
						}
						// When check 258 is set, SP max is rebuilt from three stored parts and
						// current SP is lowered to it, both in battle and in scr_hensu.
						if (this.chr_soubi_chk(app, i, 258) != 0)
						{
							app.btl_chr_sp_max[i] = (int)app.scr_hensu[418 + chrNo] + (int)app.scr_hensu[554 + chrNo] + (int)app.scr_hensu[730 + chrNo];
							if (app.btl_chr_sp[i] > app.btl_chr_sp_max[i])
							{
								app.btl_chr_sp[i] = app.btl_chr_sp_write[i] = app.btl_chr_sp_max[i];
								app.scr_hensu[410 + chrNo] = (short)app.btl_chr_sp[i];
							}
						}
					}
					// When the paired value is positive, a negative value at 746+chrNo*2 is raised
					// to 0.
					if (this.sint_get2(app, app.scr_hensu, 394 + chrNo, 1115 + chrNo) > 0)
					{
						if (this.sint_get(app, app.scr_hensu, 746 + chrNo * 2) < 0)
						{
							this.sint_set(app, app.scr_hensu, 746 + chrNo * 2, 0);
						}
					}
				}
				i++;
			}
			i = 0;
			while ((int)i < (int)app.get_item_cnt)
			{
				if (app.getItem[(int)i] >= 0)
				{
					// Drops 70-149 are weapons. They get rolled parameters while fewer than 100
					// are held; otherwise the index is -1 and nothing is added.
					if (app.getItem[(int)i] >= 70 && app.getItem[(int)i] < 150)
					{
						if (this.get_have_wep_num(app) < 100)
						{
							app.getWepSetIdx[(int)i] = (sbyte)this.btl_wep_get(app, (int)app.getItem[(int)i], (int)app.getItemEmyLv[(int)i]);
						}
						else
						{
							app.getWepSetIdx[(int)i] = -1;
						}
					}
					else if (this.get_have_item_num(app, (short)app.getItem[(int)i], 0) < 99)
					{
						this.item_chk(app, (int)app.getItem[(int)i], 1);
					}
				}
				i += 1;
			}
			// Base gold and bonus gold are credited separately.
			this.hen_gold_add(app, (int)app.btl_get_gold);
			this.hen_gold_add(app, (int)app.btl_get_gold_bonus);
			app.genCnt = 0;
			app.result_phase = 0;
			app.btl_result_flg = true;
			app.btlaniTime2 = 0;
			app.result_skill_get_time = 0;
			// Every fifth result resets the counter, adds 1 to kakin_hensu[0], saves it, and
			// appends item 308 to the drop list. It is appended after the grant loop above has
			// already run.
			app.sys_save[52]+=1;
			if (app.sys_save[52] >= 5)
			{
				app.sys_save[52] = 0;
				this.sint_add(app, app.kakin_hensu, 0, 1);
				this.data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
				sbyte itemCnt = app.get_item_cnt;
				app.get_item_cnt = (sbyte)((int)itemCnt + 1);
				app.getItem[(int)itemCnt] = 308;
			}
		}

		/// <summary>
		/// 武器のランダム値を設定する
		/// </summary>
		private int btl_wep_get(gameSystem.GameLib app, int item_no, int emy_lv)
		{
			// Half the enemy level, clamped to 1..100, bounds each random level step.
			int lvRange = emy_lv / 2;
			int bonusLv = 0;
			int slotLv = 10;
			int slotCount = 0;
			int result = -1;
			for (int i = 0; i < 4; i++)
			{
				app.slot_param_mode[i] = 0;
				app.slot_param_lv[i] = 0;
			}
			if (lvRange > 100)
			{
				lvRange = 100;
			}
			else if (lvRange == 0)
			{
				lvRange = 1;
			}
			// A bonus is rolled 20% of the time, or always when check 271 is set. Each attempt
			// adds 1..lvRange and is accepted when srnd % bonusLv is at most twice check 241, so
			// larger totals are accepted less often. A rejected attempt starts over from 0.
			if (this.srnd(app) % 100 < 20 || this.all_chr_soubi_chk(app, 271, 1) != 0)
			{
				while (true)
				{
					bonusLv += this.srnd(app) % lvRange + 1;
					if (this.srnd(app) % bonusLv <= 0 + this.all_chr_soubi_chk(app, 241, 1) * 2)
					{
						break;
					}
					bonusLv = 0;
				}
			}
			// Check 271 gives 1-4 slots uniformly. Otherwise there is a 50% chance to walk
			// slot_rnd_tbl with a fresh roll per entry; if no entry succeeds, slotCount stays 0.
			if (this.all_chr_soubi_chk(app, 271, 1) != 0)
			{
				slotCount = this.srnd(app) % 4 + 1;
			}
			else if (this.srnd(app) % 100 < 50)
			{
				int slotTblLen = this.slot_rnd_tbl.Length;
				for (int i = 0; i < slotTblLen; i++)
				{
					if (this.srnd(app) % 100 < this.slot_rnd_tbl[i])
					{
						slotCount = i + 1;
						break;
					}
				}
			}
			int modeCount = this.slot_param_mode_rnd_tbl.Length / 2;
			for (int j = 0; j < modeCount; j++)
			{
				this.slot_param_mode_rnd_tbl[j * 2 + 1] = 0;
			}
			int tries = 0;
			for (int i = 0; i < slotCount; i++)
			{
				// The first threshold above the roll picks mode j+1. If that mode is already used,
				// i-- retries the same slot. If no threshold matches, the slot stays mode 0.
				int roll = this.srnd(app) % 100;
				for (int j = 0; j < modeCount; j++)
				{
					if (roll < (int)this.slot_param_mode_rnd_tbl[j * 2])
					{
						if (this.slot_param_mode_rnd_tbl[j * 2 + 1] == 0)
						{
							app.slot_param_mode[i] = (short)(1 + j);
							while (true)
							{
								// Level is 10 plus 1..lvRange, accepted when srnd % the added
								// amount is at most twice check 241. With no 241, an addition of 1
								// is always accepted.
								slotLv = 10;
								slotLv += this.srnd(app) % lvRange + 1;
								if (i == 11)
								{
									slotLv /= 4;
									if (this.srnd(app) % (slotLv - 1) <= 0 + this.all_chr_soubi_chk(app, 241, 1) * 2)
									{
										break;
									}
								}
								else if (this.srnd(app) % (slotLv - 10) <= 0 + this.all_chr_soubi_chk(app, 241, 1) * 2)
								{
									break;
								}
							}
							if (slotLv > 100)
							{
								slotLv = 100;
							}
							app.slot_param_lv[i] = (short)slotLv;
							this.slot_param_mode_rnd_tbl[j * 2 + 1] = 1;
						}
						else
						{
							i--;
						}
						break;
					}
				}
				tries++;
				// After 1000 passes the weapon is given no slots at all.
				if (tries >= 1000)
				{
					slotCount = 0;
					break;
				}
			}
			// The packed data is bonusLv followed by a mode/level pair for each of the first
			// slotCount slots.
			if (slotCount == 0)
			{
				result = this.add_have_wep_item(app, item_no, 0, new short[]
				{
					(short)bonusLv
				});
			}
			else if (slotCount == 1)
			{
				result = this.add_have_wep_item(app, item_no, 0, new short[]
				{
					(short)bonusLv,
					app.slot_param_mode[0],
					app.slot_param_lv[0]
				});
			}
			else if (slotCount == 2)
			{
				result = this.add_have_wep_item(app, item_no, 0, new short[]
				{
					(short)bonusLv,
					app.slot_param_mode[0],
					app.slot_param_lv[0],
					app.slot_param_mode[1],
					app.slot_param_lv[1]
				});
			}
			else if (slotCount == 3)
			{
				result = this.add_have_wep_item(app, item_no, 0, new short[]
				{
					(short)bonusLv,
					app.slot_param_mode[0],
					app.slot_param_lv[0],
					app.slot_param_mode[1],
					app.slot_param_lv[1],
					app.slot_param_mode[2],
					app.slot_param_lv[2]
				});
			}
			else if (slotCount == 4)
			{
				result = this.add_have_wep_item(app, item_no, 0, new short[]
				{
					(short)bonusLv,
					app.slot_param_mode[0],
					app.slot_param_lv[0],
					app.slot_param_mode[1],
					app.slot_param_lv[1],
					app.slot_param_mode[2],
					app.slot_param_lv[2],
					app.slot_param_mode[3],
					app.slot_param_lv[3]
				});
			}
			return result;
		}

		/// <summary>
		/// 戦闘イベントシステムワーク初期化
		/// </summary>
		private void btl_eve_work_init(gameSystem.GameLib app)
		{
			// Clears the event locks and flags and resets character queue positions.
			app.btl_last_flg = (app.btl_tut_flg = 0);
			app.scr_btl_sakusen_lock = 0;
			app.unipar_tenmetu_cnt = (app.unipar_tenmetu_flg = 0);
			app.gpst_disp_flg = 0;
			this.btl_que_chr_pos_ini_init(app);
			app.efe_tame_lock = (app.que_irekae_lock = 0);
		}

		/// <summary>
		/// btl条件キー初期化
		/// </summary>
		private void btl_wait_jyoken_reset(gameSystem.GameLib app)
		{
			// An index of -1 means no conditions are registered and btl_wait_jyoken_chk returns 0.
			app.scr_btl_wait_idx = -1;
			for (int i = 0; i < 4; i++)
			{
				app.scr_btl_wait[i] = 0;
				app.scr_btl_wait_chr[i] = 0;
				app.scr_btl_wait_dat[i] = 0;
				app.scr_btl_wait_label[i] = -1;
			}
			app.btl_act_ring_ico = 0;
			app.btl_skl_use_select = -1;
			app.btl_chr_no_death = 0;
			app.btl_chr_one_death = 0;
			app.btl_end_chr = -1;
			app.btl_eve_target = -1;
			app.btl_menu_sel_chr = 0;
			app.btl_toki_end_ok = 0;
			app.btl_skl_exe_sel = 0;
			// The twelve toki entries mirror the single act-ring and skill-select values above.
			for (int i = 0; i < 12; i++)
			{
				app.toki_btl_act_ring_ico[i] = 0;
				app.toki_btl_skl_use_select[i] = -1;
			}
		}

		/// <summary>
		/// 条件成立による数字の戻り値検査
		/// </summary>
		/// <param name="trg">条件検査する内容</param>
		/// <returns>条件成立した場合 1、条件不成立した場合 0が返る</returns>
		private int btl_wait_jyoken_chk(gameSystem.GameLib app, int trg)
		{
			int border = 0;
			int result = 0;
			// Entries 0..scr_btl_wait_idx are ANDed, with any failing entry clearing result. An
			// entry with a positive label closes a group: a passing group breaks out with that
			// label, and a failing one resets result to 1 if more entries follow. Groups are
			// therefore ORed.
			if (app.scr_btl_wait_idx >= 0)
			{
				result = 1;
				int deathChr = -1;
				int label = -1;
				for (int i = 0; i <= (int)app.scr_btl_wait_idx; i++)
				{
					int chr = (int)app.scr_btl_wait_chr[i];
					int dat = (int)app.scr_btl_wait_dat[i];
					label = (int)app.scr_btl_wait_label[i];
					// HP is read for every entry, so chr must be a valid battle index even for
					// types that ignore it.
					int hp = (int)app.btl_chr_hp[chr];
					int hpMax = (int)app.btl_chr_hp_max[chr];
					switch (app.scr_btl_wait[i])
					{
					case 1:
						if (trg != 0)
						{
							result = 0;
						}
						break;
					case 2:
						// Types 2 and 3 require trg 1 or 2, chr at the head of the action queue,
						// and its turn count equal to dat.
						if (trg != 1 || chr != (int)app.btl_act_que_tbl[0] || app.btl_chr_turn[chr] != dat)
						{
							result = 0;
						}
						break;
					case 3:
						if (trg != 2 || chr != (int)app.btl_act_que_tbl[0] || app.btl_chr_turn[chr] != dat)
						{
							result = 0;
						}
						break;
					case 4:
					case 5:
						// Type 4 uses dat as a fixed HP border, type 5 as a percentage: hpMax 200
						// with dat 25 gives 50.
						if (app.scr_btl_wait[i] == 4)
						{
							border = dat;
						}
						else if (app.scr_btl_wait[i] == 5)
						{
							border = hpMax * dat / 100;
						}
						if (hp <= border)
						{
							// At 0 HP the condition fails on trg 3. On trg 2, if chr is acting, it
							// is recorded so its HP can be held at 1.
							if (hp <= 0)
							{
								if (trg == 3)
								{
									result = 0;
								}
								else if (trg == 2 && chr == (int)app.btl_act_que_tbl[0])
								{
									deathChr = chr;
								}
							}
						}
						else
						{
							result = 0;
						}
						break;
					case 6:
						if (hp > 0 || trg != 3)
						{
							result = 0;
						}
						break;
					case 7:
						if (trg != 3)
						{
							// Indices btl_ply_max..btl_chr_max-1 are the enemies; any survivor
							// fails the condition.
							for (int j = (int)app.btl_ply_max; j < (int)app.btl_chr_max; j++)
							{
								if (app.btl_chr_hp[j] > 0)
								{
									result = 0;
									break;
								}
							}
							if (result != 0 && trg == 2 && chr == (int)app.btl_act_que_tbl[0])
							{
								deathChr = chr;
							}
						}
						else
						{
							result = 0;
						}
						break;
					case 8:
						if (trg == 3)
						{
							for (int j = (int)app.btl_ply_max; j < (int)app.btl_chr_max; j++)
							{
								if (app.btl_chr_hp[j] > 0)
								{
									result = 0;
									break;
								}
							}
						}
						else
						{
							result = 0;
						}
						break;
					case 9:
						if (trg == 3)
						{
							// Type 9 passes on trg 3 only when all players are at 0 HP.
							for (int j = 0; j < (int)app.btl_ply_max; j++)
							{
								if (app.btl_chr_hp[j] > 0)
								{
									result = 0;
									break;
								}
							}
						}
						else
						{
							result = 0;
						}
						break;
					case 12:
						if (trg != 6)
						{
							result = 0;
						}
						break;
					case 13:
						// Like type 3, but it also requires bit 4 of btl_chr_flg to be clear.
						if (trg != 2 || chr != (int)app.btl_act_que_tbl[0] || app.btl_chr_turn[chr] != dat || (app.btl_chr_flg[chr] & 4) != 0)
						{
							result = 0;
						}
						break;
					case 14:
						if (trg != 7)
						{
							result = 0;
						}
						break;
					case 15:
						if (trg == 8)
						{
							for (int j = 0; j < 12; j++)
							{
								if (app.toki_btl_act_ring_ico[j] != 0)
								{
									result = 0;
								}
							}
						}
						else
						{
							result = 0;
						}
						break;
					case 16:
						if (trg != 9)
						{
							result = 0;
						}
						break;
					}
					if (label > 0)
					{
						if (result != 0)
						{
							break;
						}
						if (i + 1 <= (int)app.scr_btl_wait_idx)
						{
							result = 1;
						}
					}
				}
				// The label comes from the last entry evaluated. The reset afterwards clears all
				// conditions, so a matched set fires once.
				if (result != 0)
				{
					app.btl_eve_jmp_label = label;
					app.btl_dth_chr = -1;
					if (deathChr != -1)
					{
						app.btl_dth_chr = (short)deathChr;
						// A character recorded as dying is left at 1 HP and noted in btl_dth_chr.
						app.btl_chr_hp[(int)app.btl_dth_chr] = 1;
					}
					this.btl_wait_jyoken_reset(app);
				}
			}
			return result;
		}

		/// <summary>
		/// バトルキャラIDX数値を取得
		/// </summary>
		private int btl_chr_idx_get(gameSystem.GameLib app, int num)
		{
			int result = 0;
			// From 220 up, the result counts the filled leading party slots among the first four
			// and adds num-220. With three filled slots and num 221, it returns 4.
			if (num >= 220)
			{
				int i;
				for (i = 0; i < 4; i++)
				{
					if (app.scr_hensu[269 + i] < 0)
					{
						break;
					}
				}
				result = i + (num - 220);
			}
			else if (num >= 210)
			{
				// From 210 up, it returns the party slot holding character num-210, or 0 if none
				// does; values below 210 also return 0.
				int chrNo = num - 210;
				for (int i = 0; i < 4; i++)
				{
					if ((int)app.scr_hensu[269 + i] == chrNo)
					{
						result = (short)i;
						break;
					}
				}
				if ((int)result >= 4)
				{
					result = 0;
				}
			}
			return (int)result;
		}

		/// <summary>
		/// 邪属性対象外のモンスターチェック
		/// </summary>
		private int non_jaaku_mon_chk(gameSystem.GameLib app, int idx)
		{
			int result = 0;
			// Player indices always give 0; enemy indices are mapped to their enemy number for the
			// lookup.
			if (idx >= (int)app.btl_ply_max)
			{
				int tblLen = this.non_jaaku_mon_tbl.Length;
				for (int i = 0; i < tblLen; i++)
				{
					if (this.non_jaaku_mon_tbl[i] == (int)app.btl_emy_no[idx - (int)app.btl_ply_max])
					{
						result = 1;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// スキルタグエフェクトをreqするようにする
		/// </summary>
		private void skl_ran_efe_req(gameSystem.GameLib app, int wait, int tag, int atk_num, int max_atk_num)
		{
			// Effects are requested only outside auto battle and only when sys_save[22] is 1.
			// effect_set_flg is raised around the requests.
			if (!app.btl_auto_flg)
			{
				if (app.sys_save[22] == 1)
				{
					float size = 1f;
					int idx_s = (int)app.btl_act_que_tbl[0];
					app.effect_set_flg = true;
					this.efe_pos_set(app, tag, 0);
					int tblLen = this.ran_efe_draw_tbl.Length;
					// Only the first row matching skillIdxSta is used.
					for (int i = 0; i < tblLen; i++)
					{
						if ((int)this.ran_efe_draw_tbl[i][0] == app.skillIdxSta)
						{
							// Skill indices 0-119 keep size 1; any others take the target's effect
							// size.
							if (app.skillIdxSta < 0 || app.skillIdxSta >= 120)
							{
								size = this.btl_efe_size_get(app, tag);
							}
							if ((int)this.ran_efe_draw_tbl[i][3] == 1)
							{
								app.battle_efe_idx = (short)this.effect_request((int)this.ran_efe_draw_tbl[i][1], (int)app.efe_pos[0], (int)app.efe_pos[1], (int)app.efe_pos[2], tag + 1, wait - (int)this.ran_efe_draw_tbl[i][2], size, this.tag_pos_vec_get(app, idx_s), this.tag_pos_vec_get(app, tag));
							}
							else
							{
								// Mode other than 1 converts the wait and negates it: wait 30 with
								// offset 0 gives 30*100/30*-1 = -100.
								app.battle_efe_idx = (short)this.effect_request((int)this.ran_efe_draw_tbl[i][1], (int)app.efe_pos[0], (int)app.efe_pos[1], (int)app.efe_pos[2], tag + 1, (wait - (int)this.ran_efe_draw_tbl[i][2]) * 100 / 30 * -1, size, this.tag_pos_vec_get(app, idx_s), this.tag_pos_vec_get(app, tag));
							}
							break;
						}
					}
					// The end effect is requested only on the last hit, when atk_num equals
					// max_atk_num-1.
					if (max_atk_num - 1 == atk_num)
					{
						tblLen = this.ran_end_efe_draw_tbl.Length;
						for (int i = 0; i < tblLen; i++)
						{
							if ((int)this.ran_end_efe_draw_tbl[i][0] == app.skillIdxSta)
							{
								if ((int)this.ran_end_efe_draw_tbl[i][3] == 1)
								{
									app.battle_efe_idx = (short)this.effect_request((int)this.ran_end_efe_draw_tbl[i][1], (int)app.efe_pos[0], (int)app.efe_pos[1], (int)app.efe_pos[2], tag + 1, wait + (int)this.ran_end_efe_draw_tbl[i][2], this.btl_efe_size_get(app, tag), this.tag_pos_vec_get(app, idx_s), this.tag_pos_vec_get(app, tag));
								}
								else
								{
									app.battle_efe_idx = (short)this.effect_request((int)this.ran_end_efe_draw_tbl[i][1], (int)app.efe_pos[0], (int)app.efe_pos[1], (int)app.efe_pos[2], tag + 1, (wait + (int)this.ran_end_efe_draw_tbl[i][2]) * 100 / 30 * -1, this.btl_efe_size_get(app, tag), this.tag_pos_vec_get(app, idx_s), this.tag_pos_vec_get(app, tag));
								}
								break;
							}
						}
					}
					app.effect_set_flg = false;
				}
			}
		}

		/// <summary>
		/// 1回の、描画待ちの数値を取得
		/// </summary>
		private int skill_draw_dam_wait_get(gameSystem.GameLib app, int skl_idx, int wait_idx, int max)
		{
			// Returns the first matching row's value for this hit plus wait_ofs, or 0 if no row
			// matches.
			int tblLen = this.ran_dam_draw_wait.Length;
			for (int i = 0; i < tblLen; i++)
			{
				if ((int)this.ran_dam_draw_wait[i][0] == skl_idx)
				{
					return (int)(this.ran_dam_draw_wait[i][wait_idx + 1] + this.shared_data.wait_ofs);
				}
			}
			return 0;
		}

		/// <summary>
		/// キャラクターが倒れないかのチェック
		/// </summary>
		private int non_death_chk(gameSystem.GameLib app, int idx)
		{
			// Returns 1 when check 262 is set or the enemy number is 6. Such a target's
			// dam_keep_tbl is never reduced by plu_hit_dam_set.
			int result = 0;
			if (this.chr_soubi_chk(app, idx, 262) != 0)
			{
				result = 1;
			}
			if (idx >= (int)app.btl_ply_max && (int)app.btl_emy_no[idx - (int)app.btl_ply_max] == 6)
			{
				result = 1;
			}
			return result;
		}

		/// <summary>
		/// ダメージ描画セット
		/// </summary>
		private void plu_hit_dam_set(gameSystem.GameLib app, int idx, int dam, int wait, int max, int mode, int use_idx, int flg)
		{
			int baseDam = dam;
			// With flg 99 no damage is drawn; only keep_snd_wait is set after the loop.
			if (flg != 99)
			{
				app.all_damage_point = 0;
			}
			int i;
			for (i = 0; i < max; i++)
			{
				if (flg != 99)
				{
					dam = baseDam;
					if (baseDam != 0)
					{
						// Mode 0 gives every hit half the base damage; other modes split it. Base
						// 100 over 4 hits gives 50 each or 25 each. A nonzero base never drops
						// below 1.
						if (mode == 0)
						{
							dam >>= 1;
						}
						else
						{
							dam /= max;
						}
						if (dam <= 0)
						{
							dam = 1;
						}
					}
					// When btl_chr_def is -1, each hit has a 50% chance to deal 0, except when flg
					// is 6.
					if ((int)app.btl_chr_def[idx] == -1 && flg != 6 && this.srnd(app) % 100 < 50)
					{
						dam = 0;
					}
					// The value returned by dam_draw_req_sub is the one counted. all_damage_point
					// accumulates it as a negative total.
					dam = this.dam_draw_req_sub(app, idx, dam, wait + i, flg);
					app.all_damage_point -= dam;
					if (this.non_death_chk(app, idx) == 0)
					{
						app.dam_keep_tbl[idx] -= dam;
						if (dam != 0)
						{
							// After subtracting, an HP at or below the kept value counts one more
							// overkill hit.
							if (app.btl_chr_hp[idx] <= app.dam_keep_tbl[idx])
							{
								app.over_kill_num[idx]++;
							}
							this.skl_combo_num_add(app, use_idx);
						}
					}
					app.dam_draw_position++;
					// Damage numbers cycle through draw positions 0-6.
					if (app.dam_draw_position >= 7)
					{
						app.dam_draw_position = 0;
					}
				}
			}
			if (flg != 99)
			{
				// The stored wait points at the last hit: wait 10 with 3 hits gives 10 + 4 = 14.
				app.keep_atk_wait = (sbyte)(wait + (i - 1 << 1));
			}
			else
			{
				app.keep_snd_wait = (sbyte)(wait + (i - 1 << 1));
			}
		}

		/// <summary>
		/// スキルのターゲットになったキャラを彩色しないように設定する
		/// </summary>
		private void chr_non_draw_req(gameSystem.GameLib app, int skl_no, int chr_no)
		{
		}

		/// <summary>
		/// ダメージ数値に合わせて音をRequestする
		/// </summary>
		private void dam_sound_req(gameSystem.GameLib app, int skl_idx, int num, int wait)
		{
		}

		/// <summary>
		/// モンスター名取得
		/// </summary>
		private void one_btl_mon_name_get(gameSystem.GameLib app, int tbl_idx, StringBuilder name)
		{
			// The japan flag picks which name table tbl_idx indexes.
			if (gameSystem.japan)
			{
				name.Append(gameSystem.monster_name_tbl[tbl_idx]);
			}
			else
			{
				name.Append(gameSystem.e_monster_name_tbl[tbl_idx]);
			}
		}

		/// <summary>
		/// モンスター情報名取得
		/// </summary>
		private void btl_mon_name_get(gameSystem.GameLib app, int tbl_idx)
		{
			StringBuilder stringBuilder = new StringBuilder();
			int count = 0;
			// Names of filled group slots are packed in order; btl_mon_name entries past count are
			// not cleared.
			for (int i = 0; i < 6; i++)
			{
				if (i < 6)
				{
					int monNo = (int)app.now_monster_group_tbl[i];
					if (monNo >= 0)
					{
						stringBuilder.Length = 0;
						this.one_btl_mon_name_get(app, monNo, stringBuilder);
						app.btl_mon_name[count] = stringBuilder.ToString();
						count++;
					}
				}
			}
		}

		/// <summary>
		/// モンスター出現技更新
		/// </summary>
		private void monster_skill_tbl_set(gameSystem.GameLib app, int chr_idx, int tbl_idx, int max)
		{
			// Any skill id at or beyond the active name table's length is replaced by 120.
			int skillMax = gameSystem.japan ? gameSystem.skill_name_tbl.Length : gameSystem.e_skill_name_tbl.Length;
			for (int i = 0; i < max; i++)
			{
				app.btl_emy_skill[chr_idx][i] = this.monster_skill_tbl[tbl_idx][i];
				if (app.btl_emy_skill[chr_idx][i] >= skillMax)
				{
					app.btl_emy_skill[chr_idx][i] = 120;
				}
			}
		}

		/// <summary>
		/// 戦闘時出現モンスター抽選
		/// </summary>
		private void now_monster_set(gameSystem.GameLib app, int tbl_idx)
		{
			int monCount;
			int k;
			int limitCount;
			int kibakoRate = 40;
			// The rate starts at 40 and gains 12 per unit of check 220. It is 0 when scr_hensu[20]
			// is below 90, and 100 when scr_hensu[317] is 41.
			kibakoRate += 12 * this.all_chr_soubi_chk(app, 220, 0);
			if (app.scr_hensu[20] < 90)
			{
				kibakoRate = 0;
			}
			else if (app.scr_hensu[317] == 41)
			{
				kibakoRate = 100;
			}
			for (int i = 0; i < 6; i++)
			{
				app.mst_no_keep_tbl[i] = 0;
			}
			for (int i = 0; i < 6; i++)
			{
				app.now_monster_group_tbl[i] = -1;
				app.mon_set_area_tbl[i] = -1;
			}
			int ofs = 0;
			if (tbl_idx < 60)
			{
				if ((int)this.monster_group_tbl[tbl_idx][5] == (int)this.monster_group_tbl[tbl_idx][4])
				{
					monCount = (int)this.monster_group_tbl[tbl_idx][5];
				}
				else
				{
					// Count is uniform between columns 4 and 5 inclusive: 2 and 4 give srnd % 3 +
					// 2.
					monCount = this.srnd(app) % ((int)this.monster_group_tbl[tbl_idx][5] - (int)this.monster_group_tbl[tbl_idx][4] + 1) + (int)this.monster_group_tbl[tbl_idx][4];
				}
				int limitMon = (int)this.monster_group_tbl[tbl_idx][6];
				int tries = 0;
				limitCount = 0;
				int keepCount = 0;
				int i = 0;
				while (i < monCount)
				{
					// Rolls pick column 0 at 40%, column 1 at 26%, column 2 at 24% and column 3 at
					// 10%. A -1 pick does not advance i, so the slot is rolled again.
					int roll = this.srnd(app) % 100;
					if (roll < 40)
					{
						app.now_monster_group_tbl[i + ofs] = this.monster_group_tbl[tbl_idx][0];
					}
					else if (roll < 66)
					{
						app.now_monster_group_tbl[i + ofs] = this.monster_group_tbl[tbl_idx][1];
					}
					else if (roll < 90)
					{
						app.now_monster_group_tbl[i + ofs] = this.monster_group_tbl[tbl_idx][2];
					}
					else
					{
						app.now_monster_group_tbl[i + ofs] = this.monster_group_tbl[tbl_idx][3];
					}
					if (app.now_monster_group_tbl[i + ofs] != -1)
					{
						// The limited monster is accepted only while below its cap; past the cap
						// the slot is rerolled.
						if (limitMon != -1 && (int)this.monster_group_tbl[tbl_idx][7] != -1 && limitMon == (int)app.now_monster_group_tbl[i + ofs])
						{
							if (limitCount < (int)this.monster_group_tbl[tbl_idx][7])
							{
								k = 0;
								// mst_no_keep_tbl collects each distinct monster number once, and
								// keepCount counts them.
								while (k < 6 && app.mst_no_keep_tbl[k] != app.now_monster_group_tbl[i + ofs])
								{
									k++;
								}
								if (k == 6)
								{
									app.mst_no_keep_tbl[keepCount] = app.now_monster_group_tbl[i + ofs];
									keepCount++;
								}
								limitCount += 1;
								i++;
							}
						}
						else
						{
							k = 0;
							while (k < 6 && app.mst_no_keep_tbl[k] != app.now_monster_group_tbl[i + ofs])
							{
								k++;
							}
							if (k == 6)
							{
								app.mst_no_keep_tbl[keepCount] = app.now_monster_group_tbl[i + ofs];
								keepCount++;
							}
							i++;
						}
					}
					tries++;
					// After 200 passes, monster number 30 is written into slot 0 and filling
					// stops.
					if (tries > 200)
					{
						app.now_monster_group_tbl[0 + ofs] = 30;
						i++;
						break;
					}
				}
				// An extra kibako entry is added only when 2 or 3 monsters were placed and fewer
				// than 4 are distinct. Its index is offset by 125, plus 5 a quarter of the time.
				if (i < 4 && keepCount < 4 && i > 1 && this.srnd(app) % 100 < kibakoRate)
				{
					int kibakoNo = this.haichi_kibako_idx(app);
					if (kibakoNo >= 0)
					{
						kibakoNo += 125;
						if (this.srnd(app) % 100 < 25)
						{
							kibakoNo += 5;
						}
						app.now_monster_group_tbl[i + ofs] = (short)kibakoNo;
						i++;
						keepCount += 1;
					}
				}
			}
			else
			{
				// Fixed groups copy the whole row, so a row must hold at most six entries.
				k = this.monster_group_tbl[tbl_idx].Length;
				for (int i = 0; i < k; i++)
				{
					app.now_monster_group_tbl[i + ofs] = this.monster_group_tbl[tbl_idx][i];
				}
			}
		}

		/// <summary>
		/// 召喚モンスターセット
		/// </summary>
		private void shoukan_mon_set(gameSystem.GameLib app, int mon_no)
		{
			string fileName = string.Format("set1_{0:D3}", 22);
			// The file starts with two little-endian 16-bit words; the second is the number of
			// 32-bit values per monster record.
			int pos = this.file_read(fileName, app.any_buff, 0, 524288);
			int header = ((int)app.any_buff[1] & 255) << 8 | ((int)app.any_buff[0] & 255);
			int dataCount = ((int)app.any_buff[3] & 255) << 8 | ((int)app.any_buff[2] & 255);
			int monNo = mon_no;
			for (int i = 0; i <= 2; i++)
			{
				app.monster_dat_tbl_uni[i] = (short)this.monster_dat_tbl2[monNo][i];
			}
			for (int i = 0; i < dataCount; i++)
			{
				// Records start at byte 4. With 20 values, monster 3 value 0 sits at 4 + 60*4 =
				// 244, read as little-endian.
				pos = 4 + (monNo * dataCount + i) * 4;
				app.monster_dat_tbl_uni[4 + i] = ((int)app.any_buff[pos + 3] & 255) << 24 | ((int)app.any_buff[pos + 2] & 255) << 16 | ((int)app.any_buff[pos + 1] & 255) << 8 | ((int)app.any_buff[pos] & 255);
			}
		}

		/// <summary>
		/// バトル開始時のモンスター情報をセット
		/// </summary>
		private void monster_set(gameSystem.GameLib app, int tbl_idx)
		{
			string fileName = string.Format("set1_{0:D3}", 22);
			int pos = this.file_read(fileName, app.any_buff, 0, 524288);
			int header = ((int)app.any_buff[1] & 255) << 8 | ((int)app.any_buff[0] & 255);
			int dataCount = ((int)app.any_buff[3] & 255) << 8 | ((int)app.any_buff[2] & 255);
			int setIdx = 0;
			// Filled group slots are packed into consecutive monster_dat_tbl rows. Column 3 is not
			// written; the level goes to btl_emy_lv instead.
			for (int i = 0; i < 6; i++)
			{
				int monNo = (int)app.now_monster_group_tbl[i];
				if (monNo >= 0)
				{
					for (int j = 0; j <= 2; j++)
					{
						app.monster_dat_tbl[setIdx][j] = (short)this.monster_dat_tbl2[monNo][j];
					}
					app.btl_emy_lv[setIdx] = (short)this.monster_dat_tbl2[monNo][3];
					for (int j = 0; j < dataCount; j++)
					{
						pos = 4 + (monNo * dataCount + j) * 4;
						app.monster_dat_tbl[setIdx][4 + j] = ((int)app.any_buff[pos + 3] & 255) << 24 | ((int)app.any_buff[pos + 2] & 255) << 16 | ((int)app.any_buff[pos + 1] & 255) << 8 | ((int)app.any_buff[pos] & 255);
					}
					setIdx++;
				}
			}
		}

		/// <summary>
		/// バトルメッセージセット
		/// </summary>
		/// <param name="sp_idx">対象名</param>
		/// <param name="time">表示時間</param>
		private void btl_msg_set(gameSystem.GameLib app, int sp_idx, int time)
		{
			// The table holds one entry, so only sp_idx 0 indexes it.
			string[] msgTbl = new string[]
			{
				string.Empty
			};
			this.btl_msg_log_set(app, string.Empty, msgTbl[sp_idx], time);
		}

		/// <summary>
		/// リファレクト可能かのチェック
		/// </summary>
		private int reflect_chk(gameSystem.GameLib app, int idx)
		{
			int result = 0;
			// For command 2, skills whose column 8 is 41 or 135 always return 0.
			if (app.btl_com_dat == 2)
			{
				if ((int)this.skill_data_tbl[app.skillIdxSta][8] == 41 || (int)this.skill_data_tbl[app.skillIdxSta][8] == 135)
				{
					return result;
				}
			}
			// Returns 1 only when flag bit 8192 is set and the command is 2.
			if ((app.btl_chr_flg[idx] & 8192) != 0)
			{
				result = 1;
				if (app.btl_com_dat != 2)
				{
					result = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// モンスター彩色の描画ptnと回転させるptn倍率を取得する
		/// </summary>
		private void emy_draw_ptn_sub(gameSystem.GameLib app, int idx, int ptn, int ptn2, int x, int y, int flg, int kage_flg)
		{
			// flg is adjusted from btl_chr_flg2 but restored before returning.
			int keepFlg = flg;
			if (flg == 0 && ((int)app.btl_chr_flg2[idx] & 1024) != 0)
			{
				flg = 1;
				if ((int)app.btl_emy_no[idx - (int)app.btl_ply_max] == 26)
				{
					flg = 3;
				}
			}
			// idx must be an enemy index; its object is cobj_data_obj[8 + enemy slot].
			this.g3d_req(gameSystem.GSYS.cobj_data_obj[8 + idx - (int)app.btl_ply_max]);
			// The two conditions are complements for enemies. With bit 256 of column 19 set, enemy
			// number 130 or more, and takara_op_end false, object 13 is drawn; otherwise the enemy
			// animation runs.
			if (idx >= (int)app.btl_ply_max && ((int)app.monster_dat_tbl[idx - (int)app.btl_ply_max][19] & 256) != 0 && (int)app.btl_emy_no[idx - (int)app.btl_ply_max] >= 130 && !app.takara_op_end)
			{
				this.g3d_req(gameSystem.GSYS.cobj_data_obj[13]);
			}
			if (((int)app.monster_dat_tbl[idx - (int)app.btl_ply_max][19] & 256) == 0 || (int)app.btl_emy_no[idx - (int)app.btl_ply_max] < 130 || app.takara_op_end)
			{
				this.btl_emy_ani_ctrl(app, idx - (int)app.btl_ply_max, -1);
			}
			flg = keepFlg;
			app.trans_mode = 0;
		}

		/// <summary>
		/// 透過計算
		/// </summary>
		/// <returns>100固定</returns>
		private int emy_draw_rate_get(gameSystem.GameLib app, int idx)
		{
			int result = 100;
			return result;
		}

		/// <summary>
		/// モンスター名のみ取得する
		/// </summary>
		private string emy_name_get(gameSystem.GameLib app, int idx)
		{
			// Passes mode 1 to emy_name_get_sub.
			return this.emy_name_get_sub(app, idx, 1);
		}
	}
