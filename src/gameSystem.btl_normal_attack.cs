/*
 * Handles battle normal attacks and steals: it builds enemy display names, tests whether a target
 * can be attacked, redirects targets under confusion, resolves steal attempts into messages, and
 * drives the attack animation, approach move and per-target effect waits. All shared state lives
 * on the GameLib instance. Indices below btl_ply_max are party members, and indices at or above it
 * are enemies, offset by btl_ply_max into the enemy tables. nor_atk_tag_set and tag_req_wait_set
 * write entries only for the characters currently targeted, so the other entries keep old values
 * unless nor_atk_flg_reset and tag_req_wait_reset run first.
 */
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Per-object return delay, indexed by the actor's object number from scr_hensu[269 + actor];
	/// nor_atk_tag_set uses it to time the walk back and the rotation restore.
	/// </summary>
	private int[] atk_ret_wait;
	/// <summary>
	/// Display names for enemy numbers 130..134 while takara_op_end is false, indexed by number
	/// minus 130, so each table needs at least five entries; e_hako_name_tbl is the non-Japanese
	/// counterpart.
	/// </summary>
	private string[] hako_name_tbl;
	private string[] e_hako_name_tbl;

	/**************************************/
	private string emy_name_get_sub(GameLib app, int idx, int mode)
	{
		// Party indices skip the whole block and get an empty string.
		string str = string.Empty;

		if (idx >= app.btl_ply_max) {
			// The size prefix is added only while btl_esc_flg is set; bit 22 is tested first, so a
			// character with both bits gets the Giant prefix.
			if (app.btl_esc_flg) {
				if ((app.btl_chr_flg2[idx] & (1 << 22)) != 0) {
					if (japan) {
						str = "デカ";
					} else {
						str = "Giant ";
					}
				}
				else if ((app.btl_chr_flg2[idx] & (1 << 24)) != 0) {
					if (japan) {
						str = "ミニ";
					} else {
						str = "Tiny ";
					}
				}
			}

			// Enemy numbers 130..134 use the hako tables until takara_op_end is set; for example,
			// number 132 reads entry 2. The name is appended, so any size prefix stays in front.
			if (app.btl_emy_no[idx - app.btl_ply_max] >= 130 && app.btl_emy_no[idx - app.btl_ply_max] < 135 && !app.takara_op_end) {
				if (japan) {
					str += hako_name_tbl[app.btl_emy_no[idx - app.btl_ply_max] - 130];
				} else {
					str += e_hako_name_tbl[app.btl_emy_no[idx - app.btl_ply_max] - 130];
				}
			} else {
				str += app.btl_mon_name[idx - app.btl_ply_max];
			}
			// A nonzero mode appends a level when scr_hensu[317] is 97..100 and the enemy number
			// is outside 162..165; the shown level is btl_toppa_klv + 1, so 0 displays as level 1.
			if (mode != 0) {
				if (app.scr_hensu[317] == 97 ||
					app.scr_hensu[317] == 98 ||
					app.scr_hensu[317] == 99 ||
					app.scr_hensu[317] == 100) {
					if (app.btl_emy_no[idx - app.btl_ply_max] != 162 &&
						app.btl_emy_no[idx - app.btl_ply_max] != 163 &&
						app.btl_emy_no[idx - app.btl_ply_max] != 164 &&
						app.btl_emy_no[idx - app.btl_ply_max] != 165) {
						if (japan) {
							str += "Ｌｖ" + get_str_large_num(app, app.btl_toppa_klv + 1);
						} else {
							str += " Lv " + get_str_large_num(app, app.btl_toppa_klv + 1);
						}
					}
				}
			}
		}

		return (str);
	}

	/**************************************/
	private int datk_rand_get(GameLib app, int idx)
	{
		int rnd = 0;

		// The result is 100 when chr_soubi_chk finds equipment 251 on idx, and 0 otherwise.
		if (chr_soubi_chk(app, idx, 251) != 0) {
			rnd = 100;
		}

		return (rnd);
	}

	/**************************************/
	private int btl_atk_chk(GameLib app, int tag)
	{
		int ret = 0;

		// Returns 1 on the first test that passes. A party target passes when none of the
		// btl_chr_flg bits 17, 19 or 24 is set.
		if (tag < app.btl_ply_max && ((app.btl_chr_flg[tag] & ((1 << 17) | (1 << 19) | (1 << 24))) == 0)) {
			ret = 1;
		} else if (app.btl_chr_pos[tag] == 0 || (app.scr_hensu[514 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]] >= 0 && (item_dat_tbl[app.scr_hensu[514 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]]][1] == 1 || item_dat_tbl[app.scr_hensu[514 + app.scr_hensu[269 + app.btl_act_que_tbl[0]]]][1] == 3) && (app.btl_chr_flg2[app.btl_act_que_tbl[0]] & (1 << 30)) == 0)) {
			ret = 1;
		} else if (app.btl_chr_area[tag] >= 7 && area_chr_chk(app, app.btl_chr_area[tag] - 3, 0) == 0) {
			ret = 1;
		}

		return (ret);
	}

	/**************************************/
	private int get_item_draw_height(GameLib app)
	{
		int i, j;
		int ret = 0;

		// The inner loop has no body, so j always ends at -1 and every item counts. The result is
		// get_item_cnt plus one whenever there are items: 3 items give 4, and none give 0.
		for (i = 0; i < app.get_item_cnt; i++) {
			for (j = i - 1; j >= 0; j--) {
			}
			if (j < 0) {
				ret++;
			}
		}
		if (app.get_item_cnt > 0) {
			ret++;
		}

		return (ret);
	}

	/**************************************/
	private int konran_skl_tag_chk(GameLib app, int idx, int tag, int skl_idx)
	{
		int rnd_tag;
		int rnd;

		// For command 2 or 9, a skill whose column 11 is -2 always falls back on the caster.
		if (app.btl_com_dat == 2 || app.btl_com_dat == 9) {
			if (skill_data_tbl[skl_idx][11] == -2) {
				return (idx);
			}
		}
		// The first roll keeps the chosen target when it is below KEY_DIR_8 out of 100. Otherwise
		// a second roll picks a side: below KEY_DIR_ANA_ALL means the enemy side.
		rnd = srnd(app) % 100;
		if (rnd < KEY_DIR_8) {
			return (tag);
		}
		rnd = srnd(app) % 100;
		if (rnd < KEY_DIR_ANA_ALL) {
			rnd_tag = 1;
		} else {
			rnd_tag = 0;
		}
		// When the current action may not be redirected, the target is kept even after both rolls.
		if (tag_emy_chr_chg_chk(app) == 0) {
			return (tag);
		}
		// The target moves only when it is on the other side from the one rolled. A random index
		// on the new side is passed through target_reset with mode 1, and a target already on the
		// rolled side is returned unchanged.
		if (rnd_tag == 0) {
			if (tag >= app.btl_ply_max) {
				rnd_tag = (srnd(app) % app.btl_ply_max);
				tag = target_reset(app, rnd_tag, 1);
			}
		} else {
			if (tag < app.btl_ply_max) {
				rnd_tag = (srnd(app) % app.btl_emy_max) + app.btl_ply_max;
				tag = target_reset(app, rnd_tag, 1);
			}
		}

		return (tag);
	}

	/*****************/
	/*   ぬすむ追加  */
	/*****************/
	private void skill_steal_set(GameLib app, int idx)
	{
		int i;
		int rand_val;
		// A skill whose column KEY_DIR_1 is 99 makes two passes; each pass fills one message slot.
		int steal_cnt = 1;
		int steal_ratio = 80;	/* 盗み成功確率 */

		if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99) {/* はやぬすみなら */
			steal_cnt = 2;
		}
		for (i = 0; i < steal_cnt; i++) {
			if (idx >= app.btl_ply_max) {								/* 敵なら */
				// steal_end_chk holds one taken flag per slot: slot 0 uses monster column 14, slot
				// 1 column KEY_DIR_3 and slot 2 column KEY_DIR_4. An empty third slot has its flag
				// cleared here, so such an enemy always takes the roll below.
				if (app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_4] == -1) {
					app.steal_end_chk[idx - app.btl_ply_max][2] = false;
				}
				if (app.steal_end_chk[idx - app.btl_ply_max][0] == false ||
					app.steal_end_chk[idx - app.btl_ply_max][1] == false ||
					app.steal_end_chk[idx - app.btl_ply_max][2] == false) {
					// The success roll passes when it is below steal_ratio, which gives 80
					// percent.
					if (srnd(app) % 100 < steal_ratio) {		/* 盗結果生成 */
						// rand_val picks the slot. A value below 80, or skill column KEY_DIR_0
						// equal to 0, picks the first slot, unless that column is 2, which falls
						// through to the second block. There 90 picks slot 1 and 97 picks slot 2.
						rand_val = srnd(app) % 100;
						// -1 means nothing was taken. It stays -1 when the chosen slot is already
						// taken or empty, which leads to the failure messages below.
						app.steal_item_no[app.steal_msg_idx] = -1;
						/* 盗成功時、スロットの中身選択 */
						if (rand_val < 80 || skill_data_tbl[app.skillIdxSta][KEY_DIR_0] == 0)/* 一枠目を盗む */
						{
							if (skill_data_tbl[app.skillIdxSta][KEY_DIR_0] != 2) {
								if (app.steal_end_chk[idx - app.btl_ply_max][0] == false && app.monster_dat_tbl[idx - app.btl_ply_max][14] != -1) {
									app.steal_item_no[app.steal_msg_idx] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][14];
									app.steal_end_chk[idx - app.btl_ply_max][0] = true;
								}
								// Jumping past the other-slot block means each pass tries only one
								// slot.
								goto SKIP_DAIJINA_NUSUMU_20040308;
							}
						}
						{
								if (rand_val < 95) {
									if (app.steal_end_chk[idx - app.btl_ply_max][1] == false && app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_3] != -1) {
										app.steal_item_no[app.steal_msg_idx] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_3];
										app.steal_end_chk[idx - app.btl_ply_max][1] = true;
									}
								} else {
									if (app.steal_end_chk[idx - app.btl_ply_max][2] == false && app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_4] != -1) {
										app.steal_item_no[app.steal_msg_idx] = (short)app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_4];
										app.steal_end_chk[idx - app.btl_ply_max][2] = true;
									}
								}
						}
SKIP_DAIJINA_NUSUMU_20040308:
							if (app.steal_item_no[app.steal_msg_idx] != -1) {	/* 盗むチャンスが残っていたら */
								// Item numbers 70..149 are handled as weapons and all others as
								// stackable items.
								if (app.steal_item_no[app.steal_msg_idx] >= 70 && app.steal_item_no[app.steal_msg_idx] < 150) { /* 武器なら */
									if (get_have_wep_num(app) < 100) {
										// The weapon is created at the enemy's level, and
										// btl_wep_get returns its index into the held-weapon list,
										// which is stored for the message and the slot check.
										app.steal_wep_set_idx[app.steal_msg_idx] = (sbyte)btl_wep_get(app, app.steal_item_no[app.steal_msg_idx], app.btl_emy_lv[idx - app.btl_ply_max]);
										if (japan) {
											app.steal_msg[app.steal_msg_idx] = string.Format("{0}を盗んだ"      , get_have_wep_name_code(app, app.steal_wep_set_idx[app.steal_msg_idx], 0));
										} else {
											app.steal_msg[app.steal_msg_idx] = string.Format("Stole {0}!"       , get_have_wep_name_code(app, app.steal_wep_set_idx[app.steal_msg_idx], 0));
										}
										// Bits 8..15 of the weapon's scr_hensu entry select its
										// slot count; a weapon with slots plays effect 236 on the
										// acting character.
										if (get_wep_slot_num(app, (sbyte)((app.scr_hensu[1699 + app.steal_wep_set_idx[app.steal_msg_idx]] >> 8) & 0xff)) > 0) {
											efe_pos_set(app, app.btl_act_que_tbl[0], 0);
											effect_request(236, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], app.btl_act_que_tbl[0] + 1/*tag*/, KEY_DIR_8, 1.0f/*size*/, tag_pos_vec_get(app, app.btl_act_que_tbl[0])/*mx*/, tag_pos_vec_get(app, app.btl_act_que_tbl[0])/*my*/);
										}
									} else {
										if (japan) {
											app.steal_msg[app.steal_msg_idx] = string.Format("{0}を盗んだが持ちきれない", item_nam_tbl[app.steal_item_no[app.steal_msg_idx]]);
										} else {
											app.steal_msg[app.steal_msg_idx] = string.Format("Stole {0}, but could not carry anymore!", e_item_nam_tbl[app.steal_item_no[app.steal_msg_idx]]);
										}
									}
								} else {																				/* 道具なら */
									// An item already at 99 is not added, but the message still
									// reports the theft.
									if (get_have_item_num(app, app.steal_item_no[app.steal_msg_idx], 0) < 99) {
										item_chk(app, app.steal_item_no[app.steal_msg_idx], 1);
										if (japan) {
											app.steal_msg[app.steal_msg_idx] = string.Format("{0}を盗んだ", item_nam_tbl[app.steal_item_no[app.steal_msg_idx]]);
										} else {
											app.steal_msg[app.steal_msg_idx] = string.Format(     "Stole {0}!", e_item_nam_tbl[app.steal_item_no[app.steal_msg_idx]]);
										}
									} else {
										if (japan) {
											app.steal_msg[app.steal_msg_idx] = string.Format("{0}を盗んだが持ちきれない", item_nam_tbl[app.steal_item_no[app.steal_msg_idx]]);
										} else {
											app.steal_msg[app.steal_msg_idx] = string.Format("Stole {0}, but could not carry anymore!", e_item_nam_tbl[app.steal_item_no[app.steal_msg_idx]]);
										}
									}
								}
							} else {			/* 盗むチャンスが無ければ(都合上メッセージはここで設定) */
								// With nothing taken, the message depends on whether the enemy has
								// any non-empty slot at all.
								if (app.monster_dat_tbl[idx - app.btl_ply_max][14] != -1 || app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_3] != -1 || app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_4] != -1) {
									if (japan) {
										app.steal_msg[app.steal_msg_idx] = string.Format("{0}から盗めなかった", emy_name_get(app, idx));
									} else {
										app.steal_msg[app.steal_msg_idx] = string.Format("{0} could not be stolen from!", emy_name_get(app, idx));
									}
								} else {
									if (japan) {
										app.steal_msg[app.steal_msg_idx] = string.Format("{0}は盗める物がない", emy_name_get(app, idx));
									} else {
										app.steal_msg[app.steal_msg_idx] = string.Format("{0} had nothing to steal!",emy_name_get(app, idx));
									}
								}
							}
					} else {							/* 盗み成功チェック失敗 */
						// A failed roll against an enemy with all three slots empty marks all
						// three flags taken.
						if (app.monster_dat_tbl[idx - app.btl_ply_max][14] == -1 && app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_3] == -1 && app.monster_dat_tbl[idx - app.btl_ply_max][KEY_DIR_4] == -1) {
							app.steal_end_chk[idx - app.btl_ply_max][0] = true;
							app.steal_end_chk[idx - app.btl_ply_max][1] = true;
							app.steal_end_chk[idx - app.btl_ply_max][2] = true;
							if (japan) {
								app.steal_msg[app.steal_msg_idx] = string.Format("{0}は盗める物がない", emy_name_get(app, idx));
							} else {
								app.steal_msg[app.steal_msg_idx] = string.Format("{0} had nothing to steal!", emy_name_get(app, idx));
							}
						} else {
							if (japan) {
								app.steal_msg[app.steal_msg_idx] = string.Format("{0}から盗めなかった", emy_name_get(app, idx));
							} else {
								app.steal_msg[app.steal_msg_idx] = string.Format("{0} could not be stolen from!", emy_name_get(app, idx));
							}
						}
					}
				} else {				/* 盗み成功チェック済み */
					// All three flags are already taken, so no roll is made.
					if (japan) {
						app.steal_msg[app.steal_msg_idx] = string.Format("{0}は盗める物がない", emy_name_get(app, idx));
					} else {
						app.steal_msg[app.steal_msg_idx] = string.Format("{0} had nothing to steal!", emy_name_get(app, idx));
					}
				}
			} else {					/* スキルが使用者に対してされた場合(混乱時の同士討ち等)(一応使用者により処理わけ) */
				// A party member as target, for example under confusion, always gets this fixed
				// line.
				if (japan) {
					app.steal_msg[app.steal_msg_idx] = string.Format("仲間から盗むなんてとんでもない！");
				} else {
					app.steal_msg[app.steal_msg_idx] = string.Format("What ne'er-do-well steals from a companion?!");
				}
			}
			// The index advances once per pass whatever the outcome, so every pass leaves exactly
			// one message.
			app.steal_msg_idx++;
		}
	}

	/**************/
	/* 攻撃初期化 */
	/**************/
	private void nor_atk_flg_reset(GameLib app)
	{
		int i;

		// Clears the hit and critical flags for the first KEY_DIR_0 character slots.
		for (i = 0; i < KEY_DIR_0 /* 12 */; i++) {
			app.nor_atk_hit_flg[i] = false;
			app.nor_atk_cri_flg[i] = false;
		}
	}

	/**************/
	/* 攻撃アクト */
	/**************/
	private void nor_atk_act_set(GameLib app, int idx, int wait)
	{
		AnimationState _as;
		// speed stays 2.0 only outside auto battle, and the branches below test it. Auto battle
		// doubles the clip speed and quarters wait with integer division, so 10 becomes 2.
		float speed = 2.0f;

		if (idx < app.btl_ply_max) {
			// The party model is cobj_data_obj[scr_hensu[269 + idx]]; without a model, auto battle
			// still quarters wait.
			if (GSYS.cobj_data_obj[0 + app.scr_hensu[269 + idx]] != null) {
				_as = GSYS.cobj_data_obj[0 + app.scr_hensu[269 + idx]].GetComponent<Animation>()[anime_name_tbl[3]];
				_as.speed = 2.0f;
				if (app.btl_auto_flg) {
					_as.speed *= 2.0f;
					speed *= 2.0f;
					wait /= 4;
				}
			} else if (app.btl_auto_flg) {
				speed *= 2.0f;
				wait /= 4;
			}

			// At normal speed and with no range-changing equipment, the clip is requested with a
			// 0.1 blend and flag 1; otherwise it uses 0.0 and 0. A wait of 0 requests at once, and
			// any other wait goes through the delayed request.
			if (speed == 2.0f && atk_hani_chg_soubi_chk(app, idx, -1) == 0) {
				if (wait == 0) {
					btl_animation_req(app.scr_hensu[269 + idx], 3, 0.1f, 1);
				} else {
					btl_animation_req2(app, app.scr_hensu[269 + idx], 3, 0.1f, 1, wait);
				}
			} else {
				if (wait == 0) {
					btl_animation_req(app.scr_hensu[269 + idx], 3, 0.0f, 0);
				} else {
					btl_animation_req2(app, app.scr_hensu[269 + idx], 3, 0.0f, 0, wait);
				}
			}
		} else {
			// Enemy models start at object 8. For scr_hensu[317] 87 or 94, every enemy except the
			// second one plays clip 11 minus its offset on object 9: offset 0 gives clip 11.
			if (GSYS.cobj_data_obj[8 + (idx - app.btl_ply_max)] != null) {
				if (app.scr_hensu[317] == 87 ||
					app.scr_hensu[317] == 94) {
					if (idx != app.btl_ply_max + 1) {
						_as = GSYS.cobj_data_obj[9].GetComponent<Animation>()[emy_anime_name_tbl[11 - (idx - app.btl_ply_max)]];
					} else {
						_as = GSYS.cobj_data_obj[8 + (idx - app.btl_ply_max)].GetComponent<Animation>()[emy_anime_name_tbl[3]];
					}
				} else {
					_as = GSYS.cobj_data_obj[8 + (idx - app.btl_ply_max)].GetComponent<Animation>()[emy_anime_name_tbl[3]];
				}
				_as.speed = 2.0f;
				// With a model, btlaniTime is 4 and atk_btl_wait is 5; auto battle turns these
				// into 2 and 0. Without a model, atk_btl_wait is changed only in auto battle.
				app.btlaniTime = 4;
				app.atk_btl_wait = 5;
				if (app.btl_auto_flg) {
					app.atk_btl_wait = 0;
					app.btlaniTime = 2;
					_as.speed *= 2.0f;
					speed *= 2.0f;
					wait /= 4;
				}
			} else {
				app.btlaniTime = 4;
				if (app.btl_auto_flg) {
					app.atk_btl_wait = 0;
					app.btlaniTime = 2;
					speed *= 2.0f;
					wait /= 4;
				}
			}

			if (speed == 2.0f) {
				if (app.scr_hensu[317] == 87 ||
					app.scr_hensu[317] == 94) {
					if (idx != app.btl_ply_max + 1) {
						btl_emy_animation_req(1, 11 - (idx - app.btl_ply_max), 0.1f, 1);
					} else {
						btl_emy_animation_req(idx - app.btl_ply_max, 3, 0.1f, 1);
						if (app.scr_hensu[317] == 87 ||
							app.scr_hensu[317] == 94) {
							// The second enemy also plays effect 237 at its own position while the
							// first enemy still has HP, and now_act_ply_obj is set to object 9.
							if (app.btl_chr_hp[app.btl_ply_max] > 0) {
								now_act_ply_obj = GSYS.cobj_data_obj[9];
								efe_pos_set(app, app.btl_ply_max + 1, 0);
								effect_request(237, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], app.btl_ply_max + 1 + 1, KEY_DIR_8, 1.0f, tag_pos_vec_get(app, app.btl_ply_max + 1), tag_pos_vec_get(app, app.btl_ply_max + 1));
							}
						}
					}
				} else {
					btl_emy_animation_req(idx - app.btl_ply_max, 3, 0.1f, 1);
				}
			} else {
				if (app.scr_hensu[317] == 87 ||
					app.scr_hensu[317] == 94) {
					if (idx != app.btl_ply_max + 1) {
						btl_emy_animation_req(1, 11 - (idx - app.btl_ply_max), 0.0f, 0);
					} else {
						btl_emy_animation_req(idx - app.btl_ply_max, 3, 0.0f, 0);
					}
				} else {
					btl_emy_animation_req(idx - app.btl_ply_max, 3, 0.0f, 0);
				}
			}
		}
	}

	/********************/
	/* 通常攻撃対象選出 */
	/********************/
	private int nor_atk_tag_set(GameLib app, int act_chr_idx, int tag_idx)
	{
		int i;
		// The returned index is always the tag_idx passed in; the targets chosen end up in
		// btl_tag_set_tbl.
		int new_tag_idx = tag_idx;
		btl_target_reset(app);

		int skl_rng_ptn = 0;
		// The range pattern comes from the actor's equipment, and the first match wins: ranged
		// gives 7, double attack gives KEY_DIR_0, all targets gives 10, and no match gives 0.
		if (atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 0) != 0)/* 遠隔武器 */
		{
			skl_rng_ptn = 7;
		} else if (atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 1) != 0)/* 2回攻撃 */
		{
			skl_rng_ptn = KEY_DIR_0;
		} else if (atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], 2) != 0)/* 全体攻撃 */
		{
			skl_rng_ptn = 10;
		}
		skl_target_set(app, tag_idx, skl_rng_ptn);
		for (i = 0; i < app.tag_set_idx_max; i++)
		{
			if (app.btl_tag_set_tbl[i] != -1)
			{
				// atk_hit_chk leaves its result in attack_hit_flg, which is copied per target into
				// nor_atk_hit_flg.
				atk_hit_chk(app, act_chr_idx, app.btl_tag_set_tbl[i], 0);
				app.nor_atk_hit_flg[app.btl_tag_set_tbl[i]] = app.attack_hit_flg;
				if (app.nor_atk_hit_flg[app.btl_tag_set_tbl[i]])
				{
					// Hit effects play only when sys_save[KEY_DIR_10] is 1 and auto battle is
					// neither on nor being switched.
					if (!app.btl_auto_flg_chg_chk_flg && app.sys_save[KEY_DIR_10] == 1 && !app.btl_auto_flg) {
						app.battle_efe_idx = (short)btl_nor_atk_efe_set(app, act_chr_idx, app.btl_tag_set_tbl[i] + 1);
					}
					// The roll is made before the equipment test, so a random value is used on
					// every hit. A success with equipment 86 sets fa_tuika_dam_flg, shows the item
					// message and sets skillIdxSta to 8.
					if (srnd(app) % 100 < KEY_DIR_21 && chr_soubi_chk(app, act_chr_idx, 86) != 0)
					{
						if (!app.btl_auto_flg_chg_chk_flg && app.sys_save[KEY_DIR_10] == 1 && !app.btl_auto_flg) {
							efe_pos_set(app, app.btl_tag_set_tbl[i], 0);
							app.battle_efe_idx = (short)effect_request(396, app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], app.btl_tag_set_tbl[i] + 1/*tag*/, KEY_DIR_8, btl_efe_size_get(app, app.btl_tag_set_tbl[i]), tag_pos_vec_get(app, app.btl_act_que_tbl[0])/*mx*/, tag_pos_vec_get(app, app.btl_tag_set_tbl[i])/*my*/);
						}
						app.fa_tuika_dam_flg = true;/* 会心追加ダメージ用パラメータ設定 */
						item_kouka_msg_set(app, 86, 1);
						app.skillIdxSta = 8;
					}
				}
			}
		}

		nor_atk_act_set(app, act_chr_idx, 0);
		// A party actor walks up only when the first target is an enemy, its object number is not
		// 1 or 3, flg3 bit 15 is clear, auto battle is off, and it has no range-changing
		// equipment.
		if (app.btl_tag_set_tbl[0] >= app.btl_ply_max && act_chr_idx < app.btl_ply_max && app.scr_hensu[269 + act_chr_idx] != 1 && app.scr_hensu[269 + act_chr_idx] != 3 && (app.btl_chr_flg3[app.btl_act_que_tbl[0]] & (1 << 15)) == 0 && !app.btl_auto_flg && atk_hani_chg_soubi_chk(app, app.btl_act_que_tbl[0], -1) == 0)

		{
			Vector3 pos;
			Vector3 pos1;
			Quaternion rot;
			int obj_idx = app.scr_hensu[269 + app.btl_act_que_tbl[0]];
			// The start rotation and position are saved for the return trip, and both y values are
			// set to 0 so the move stays on the ground.
			rot = GSYS.cobj_data_obj[0 + obj_idx].transform.rotation;
			pos   = GSYS.cobj_data_obj[8 + (app.btl_tag_set_tbl[0] - app.btl_ply_max)].transform.position;
			pos1  = GSYS.cobj_data_obj[0 + obj_idx].transform.position;
			pos.y = pos1.y = 0.0f;
			GSYS.cobj_data_obj[0 + obj_idx].transform.rotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
			// The stop point sits in front of the target by a third of both z sizes: sizes 1.5 and
			// 3.0 give 1.5.
			pos.z += (app.btl_chr_obj_size[app.btl_act_que_tbl[0]].z + app.btl_chr_obj_size[app.btl_tag_set_tbl[0]].z) / 3.0f;
			// The approach is queued with delay atk_btl_wait / 2 + 1, so 5 gives 3. The return and
			// the rotation restore use atk_ret_wait / 2 + 1 + 2, so 10 gives 8.
			btl_chr_trans_req_set(app, app.btl_act_que_tbl[0], pos, 20f, (app.atk_btl_wait / 2 + 1), 2);
			btl_chr_trans_req_set(app, app.btl_act_que_tbl[0], pos1, 20f, 6, (atk_ret_wait[obj_idx] / 2 + 1) + 2);
			btl_chr_rotate_req_set2(app, app.btl_act_que_tbl[0], rot, 6, (atk_ret_wait[obj_idx] / 2 + 1) + 2);
		}

		return (new_tag_idx);
	}

	/**************/
	/* 待機初期化 */
	/**************/
	private void tag_req_wait_reset(GameLib app)
	{
		int i;

		// Clears every per-character effect wait to 0 before tag_req_wait_set assigns new ones.
		for (i = 0; i < KEY_DIR_0 /* 12 */; i++) {
			app.btl_req_wait_time[i] = 0;
		}
	}

	/**********/
	/* 待機値 */
	/**********/
	private void tag_req_wait_set(GameLib app, int tag)
	{
		int i, j, idx;
		int wait_cnt = 0;
		int start, end;

		// Staggered waits are assigned only when sys_save[22] is 1 and auto battle is neither on
		// nor being switched; otherwise the previous waits stay.
		if (!app.btl_auto_flg_chg_chk_flg && app.sys_save[22] == 1 && !app.btl_auto_flg) {
			for (i = 0; i < 12; i++) {
				app.btl_req_wait_time_chk[i] = false;
			}

			// Party targets scan areas 0 to btl_ply_max - 1, and enemy targets scan areas 4..9, in
			// area order.
			start = 0;
			end = start + app.btl_ply_max;
			if (tag >= app.btl_ply_max)/* 敵味方切替 */
			{
				start = 4;
				end = 10;
			}

			for (i = start; i < end; i++) {
				idx = area_emy_idx_get(app, i);
				if (idx != -1) {
					for (j = 0; j < app.tag_set_idx_max; j++) {
						// Each targeted character gets the running count, which then grows by 6:
						// targets in areas 4, 6 and 7 get waits 0, 6 and 12. The check flags stop
						// a character listed twice from getting two waits.
						if (app.btl_tag_set_tbl[j] == idx && !app.btl_req_wait_time_chk[idx])
						{
							app.btl_req_wait_time[idx] = (sbyte)wait_cnt;
							app.btl_req_wait_time_chk[idx] = true;
							wait_cnt += 6;
							break;
						}
					}
				}
			}
		}
	}

	/**************************************/
	private int tag_emy_chr_chg_chk(GameLib app)
	{
		// Returns 1 when a confused action may be sent to the other side and 0 when it may not. A
		// selBtl other than 0 or 1 always returns 1.
		int anm_flg = 1;

		if (app.selBtl == 1)/* アイテム */
		{
			// Items with any of effect bits 30, 20, 17, 16 or 9 are never redirected.
			if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & ((1 << 30) | (1 << 20) | (1 << 17) | (1 << 16) | (1 << 9))) != 0)
			{
				anm_flg = 0;
			}
		} else if (app.selBtl == 0)/* スキル */
		{
			if (skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_1 || skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_3 ||
				skill_data_tbl[app.skillIdxSta][3] == 11 || skill_data_tbl[app.skillIdxSta][3] == 8 || skill_data_tbl[app.skillIdxSta][3] == 6 || (skill_data_tbl[app.skillIdxSta][2] == 1 && skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_0)) {
				// These skill types are not redirected when living_chr_get reports at most one,
				// provided the skill index is below KEY_ALL_WORK_IDX.
				if (living_chr_get(app, 0) <= 1 && app.skillIdxSta >= 0 && app.skillIdxSta < KEY_ALL_WORK_IDX)
				{
					anm_flg = 0;
					goto UPPER_SKIP_1;
				}
			}
			// Skills whose column 8 is in this list, or whose column 3 is 2, are never redirected.
			if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_8 || skill_data_tbl[app.skillIdxSta][8] == 60 || skill_data_tbl[app.skillIdxSta][8] == 147 || skill_data_tbl[app.skillIdxSta][8] == 85 || skill_data_tbl[app.skillIdxSta][8] == 176 || skill_data_tbl[app.skillIdxSta][8] == 92 || skill_data_tbl[app.skillIdxSta][8] == 67
				 || skill_data_tbl[app.skillIdxSta][3] == 2 || skill_data_tbl[app.skillIdxSta][8] == 224 || skill_data_tbl[app.skillIdxSta][8] == 166 || skill_data_tbl[app.skillIdxSta][8] == 94 || skill_data_tbl[app.skillIdxSta][8] == 92 || skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_25)
			{
				anm_flg = 0;
			} else if (skill_data_tbl[app.skillIdxSta][3] == 4 || skill_data_tbl[app.skillIdxSta][3] == 6 || skill_data_tbl[app.skillIdxSta][3] == 5)
			{
				// Types 4, 5 and 6 are redirected only if some party member at position 0 still
				// has HP.
				anm_flg = 0;
				for (int i = 0; i < app.btl_ply_max; i++)
				{
					if (app.btl_chr_pos[i] == 0 && app.btl_chr_hp[i] > 0)
					{
						anm_flg = 1;
						break;
					}
				}
			}
		}
	UPPER_SKIP_1:

		return anm_flg;
	}
}
