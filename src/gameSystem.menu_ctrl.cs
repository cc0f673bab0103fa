/*
 * Runs one frame of the in-game menu. It reads that frame's button and touch bits from app.joyTrg
 * and app.joyCnt, and it changes the shared GameLib state, mostly mnuFlg, the selection fields and
 * the scr_hensu script variables. Before the main dispatch it picks the soft-key layout and
 * handles a delayed bust-image load held in menu_stat_img_set_flg. The dispatch is one if/else
 * chain in priority order: a running open/close countdown, item targeting (mnuFlg 0x80), skill
 * targeting (0x2000), an open sub-menu (KEY_DIR_4), and finally input on the top menu list or the
 * character row. Sub-menus are opened through a delegate table indexed by selMnu and are then
 * driven by menu_exec, and each frame ends by OR-ing mnuFlg into cptDrw.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;

public partial class gameSystem {

	/// <summary>
	/// The locals i, j, n, idx and chr are reused for unrelated purposes in the different branches,
	/// so their values never carry from one branch to the next.
	/// </summary>
	private void menu_ctrl(GameLib app) {
		int i;
		int j;
		int n;
		int idx;
		int chr;
		int end;
		// decide is set when a touch on a character slot should act like an OK press, so the
		// confirm code runs without the OK button being pressed.
		int decide = 0;

		// Forces soft-key layout 3 unless the skill display or mnuFlg bit 0x100000 is active.
		// System menu entry 8, with sub-selection 4 or a nonzero option while an effect is drawn,
		// uses layout 0 instead. Later branches may still overwrite sftKeyChg in the same frame.
		if(app.show_skill_flg == 0 && (app.mnuFlg & 0x100000) == 0) {
			// 課金ショップ表示中
			if(app.kakin_shop_flg == 0 || app.kakin_shop_flg == 2) {
				app.sftKeyChg = 3;
				if(app.selMnu == 8 && (app.selSys == 4 || app.selOpt != 0) && app.efe_draw_flg != 0) app.sftKeyChg = 0;
			}
		}

		// スキルセットイメージ差し替え
		if(menu_stat_img_set_flg != 0) {
			// The flag packs a delay counter in its upper field and a pattern-set index in its
			// lower field, both masked by KEY_DIR_3. j is the counter minus one. When j is zero
			// the image loads now; otherwise the flag is written back with the lowered counter, so
			// a counter of 2 loads on the next frame.
			j = ((menu_stat_img_set_flg >> 4) & KEY_DIR_3) - 1;
			n = (menu_stat_img_set_flg & KEY_DIR_3);
			if(j == 0) {
				if(n == 0) {
					// Each of the four sets loads the "set1" sheet into its own pattern array,
					// with fixed numbers 21 apart and slots 0–3. An index outside 0–3 loads
					// nothing but still clears the flag below.
					image_ptn_set_name_png(app, "set1", 4, bup00_ptn, 731, 0, KEY_ALL_WORK_IDX);
				} else if(n == 1) {
					image_ptn_set_name_png(app, "set1", 4, bup01_ptn, 752, 1, KEY_ALL_WORK_IDX);
				} else if(n == 2) {
					image_ptn_set_name_png(app, "set1", 4, bup02_ptn, 773, 2, KEY_ALL_WORK_IDX);
				} else if(n == 3) {
					image_ptn_set_name_png(app, "set1", 4, bup03_ptn, 794, 3, KEY_ALL_WORK_IDX);
				}
				menu_stat_img_set_flg = 0;
			} else {
				// Stores the counter already reduced by one, with the set index unchanged, so this
				// block runs again next frame.
				menu_stat_img_set_flg = (sbyte)(((KEY_DIR_3 & j) << 4) | (KEY_DIR_3 & n));
			}
		}

		// メニューアクション中
		if(app.menu_act_time != 0) {
			app.sftKeyChg = 0;
			// Negative values count up to zero and do nothing else. Positive values count down,
			// and the frame they reach zero closes the menu. Soft keys are hidden while either
			// runs. For example, the cancel press on the top list sets 10, so the menu closes ten
			// frames later.
			if(app.menu_act_time < 0) {
				app.menu_act_time++;
			} else if(app.menu_act_time > 0) {
				app.menu_act_time--;
				if(app.menu_act_time == 0) {
					// Closing clears every mnuFlg bit, forces a map redraw, drops draw bit 0x20
					// and removes trigger bit 0x100 for the rest of this frame.
					app.map_rewrite_flg = 1;
					app.mnuFlg = 0;
					shared_data.key_spr_not_draw = 0;
					app.cptDrw &= ~0x20;
					app.scr_hensu[7] = 0;
					app.joyTrg &= ~0x100L;
					app.sftKeyChg = 2;
					// In phase KEY_DIR_1 all menu levels are returned and the next player move
					// waits 5. Soft-key set 5 is used when scr_flg[138] is set.
					if(app.gamPha == KEY_DIR_1) {
						kill_menu_ret_all(app);
						app.sftKeyChg2 = 0;
						if(app.scr_flg[138] != 0) app.sftKeyChg2 = 5;
						app.ply_next_pos_wait = 5;
					} else if(app.btl_jump != 0) {
						kill_menu_ret_all(app);
						app.btl_jump = 0;
						app.sftKeyChg = 0;
						app.sftKeyChg2 = 0;
						sel_ctrl_sub_init(app, 2, app.selBtlBk, 5, 2, 1);
						app.ply_stat_draw_flg = 1;
						app.sync_time = 80;
						app.ply_stat_draw_flg = 2;
						shared_data.key_spr_not_draw = 1;
						shared_data.sys_window_flg |= KEY_DIR_20;
						menu_bup_sub_img_del(app);
					}
				}
			}
		// アイテムを使う時
		} else if((app.mnuFlg & 0x80) != 0) {
			if(app.use_item_wait_cnt != 0) {
				// This wait state is entered when a party-use item runs out. The counter drops to
				// KEY_DIR_3 while input is ignored, then any trigger in mask 0x2500 leaves item
				// targeting. Cancel plays sound KEY_DIR_3; any other key plays sound 14.
				if(app.use_item_wait_cnt > KEY_DIR_3) {
					app.use_item_wait_cnt--;
				}
				if(app.use_item_wait_cnt <= KEY_DIR_3 && (app.joyTrg & 0x2500L) != 0) {
					if((app.joyTrg & _KEY_DIR_SOFT1) != 0) {
						snd_req_sub(app, KEY_DIR_3, 1);
					} else {
						snd_req_sub(app, 14, 1);
					}
					app.use_item_wait_cnt = 0;
					app.use_item_num = -1;
					app.use_item_chr = -1;
					app.item_use_mode = 0;
					app.mnuFlg &= ~0x80;
					efe_all_reset(0, 0);
					// 道具を全て捨てたら道具のサブメニューを抜ける
					if(app.have_item_list_max <= 0) {
						// Puts the cursor back on the group list at selGrp, with 5 as the count.
						app.selSys = 0;
						sel_ctrl_init(app, 1, app.selGrp, 5);
					}
					app.sub_cock_draw_cancel_flg = 0;
					app.sftKeyChg2 = 0;
				}
			} else {
				decide = 0;
				// 使うキャラクター決定
				if((app.joyTrg & 0x500L) == 0 && (app.joyTrg & 0x3F000L) != 0) {
					idx = get_sc_key_idx(app.joyTrg & 0x3F000L);
					if(app.selUse != idx) {
						app.selUse = idx;
						if(app.item_use_mode == 2) {
							decide = 1;
						} else {
							sel_ctrl_init(app, 1, app.selUse, app.player_max);
							if(touch_mode == 0) snd_req_sub(app, KEY_DIR_1, 1);
							else decide = 1;
						}
					} else decide = 1;
				}
				// OKボタンを押した時
				if((app.joyTrg & 0x700L) != 0 || decide != 0) {
					StringBuilder dia = new StringBuilder();
					// tryRecover is how many times the effect is applied. used makes the success
					// sound play only once, even when the effect repeats. dia collects the main
					// dialog line for growth items.
					int tryRecover = 1;
					int used = 0;

					if((app.joyTrg & _KEY_DIR_SELECT) != 0 || decide != 0) {
						if(app.max_use_mode != 0) {
							// In max-use mode, toggled by trigger 0x200 further down, the item is
							// applied up to scr_flg[660 + item id] times. Otherwise it is applied
							// once.
							tryRecover = app.scr_flg[660 + app.have_item_list[app.itemIdx]];
						}

						// isZero stays 1 unless a branch rejects the use. A nonzero isZero,
						// validCnt or targetCnt lets the item be consumed at the end. targetCnt
						// counts the passes that had an effect and becomes the number consumed.
						// isValidUse suppresses the failure sound, and isCommon chooses the
						// wait-state exit when the stack runs out.
						int isZero = 1;
						int validCnt = 0;
						int isCommon = 0;
						int isValidUse = 0;
						int targetCnt = 0;
						app.joy_wait = 3;

						// Column 0 of item_dat_tbl holds type bits, and items without bit
						// KEY_DIR_4 get "cannot use". Column 2 is the effect number that picks a
						// branch below. item_use_mode 4 skips every effect.
						sbyte useItemType = (sbyte)item_dat_tbl[app.have_item_list[app.itemIdx]][0];
						if(app.item_use_mode != 4) {
							if((useItemType & KEY_DIR_4) != 0) {
								int useItem = item_dat_tbl[app.have_item_list[app.itemIdx]][2];	// 効果
								int maxValue;
								short recoverValue;
								int allMaxStat;
								int nowStat;
								int maxStat;

								// chr is the character id stored for party slot selUse at
								// scr_hensu[269 + slot]. The HP loop treats a negative id as an
								// empty slot.
								chr = app.scr_hensu[269 + app.selUse];

								// 仲間のHPを回復する
								if(useItem <= 8) {
									// Effects 1–8 heal HP by item_heal_hp_add_tbl[useItem-1], and
									// effects 6 and above loop over every party slot. Only members
									// above 0 HP and below max HP (chr_para_get index 8) are
									// healed, and the result is clamped; for example, 90/100 plus
									// 30 gives 100. Full or downed members clear isZero, but one
									// healed member is enough to count the pass.
									short healCount = 1;
									isCommon = 1;
									// 全体に使用可能アイテムだったら
									if(useItem >= 6) healCount = app.player_max;
									for(i = 0; i < tryRecover; i++) {
										validCnt = 0;
										for(j = 0; j < healCount; j++) {
											if(healCount > 1) {
												n = j;
											} else {
												n = app.selUse;
											}
											chr = app.scr_hensu[269 + n];
											if(chr < 0) continue;
											maxValue = chr_para_get(app, chr, 8);
											if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) < maxValue) {
												if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) > 0) {
													recoverValue = item_heal_hp_add_tbl[useItem - 1];
													sint_add2(app, app.scr_hensu, 394 + chr, 1115 + chr, recoverValue);
													if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) > maxValue) {
														sint_set2(app, app.scr_hensu, 394 + chr, 1115 + chr, maxValue);
													}
													app.cptDrw |= 2;
													if(used == 0) {
														snd_req_sub(app, KEY_DIR_10, 1);
														used = 1;
													}
													isValidUse = 1;
													validCnt++;
												} else {
													isZero = 0;
												}
											} else {
												isZero = 0;
											}
										}
										// Each pass with any effect adds to targetCnt. In max-use
										// mode the first pass with no effect stops the loop, so
										// later repeats are not spent.
										if(validCnt != 0) {
											targetCnt++;
										} else if(tryRecover > 1) {
											break;
										}
									}
									if(targetCnt == 0) {
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "すでに最大値なので使用できません！");
										} else {
											dialog(app, "Already at max!");
										}
									}
								// 仲間のMPを回復する
								} else if(useItem <= KEY_DIR_1) {
									// MP items need the target above 0 HP. Max MP is the sum of
									// scr_hensu 418, 554 and 730 plus chr, current MP is at 410 +
									// chr, and the gain comes from
									// item_heal_mp_add_tbl[useItem-9].
									isCommon = 1;
									if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) > 0) {
										for(i = 0; i < tryRecover; i++) {
											validCnt = 0;
											maxValue = (short)(app.scr_hensu[418 + chr] + app.scr_hensu[554 + chr] + app.scr_hensu[730 + chr]);
											if(app.scr_hensu[410 + chr] < maxValue) {
												recoverValue = item_heal_mp_add_tbl[useItem - 9];
												app.scr_hensu[410 + chr] += recoverValue;
												if(app.scr_hensu[410 + chr] > maxValue) app.scr_hensu[410 + chr] = (short)maxValue;
												app.cptDrw |= 2;
												if(used == 0) {
													snd_req_sub(app, KEY_DIR_10, 1);
													used = 1;
												}
												isValidUse = 1;
												validCnt++;
											} else {
												isZero = 0;
											}
											if(validCnt != 0) {
												targetCnt++;
											} else if(tryRecover > 1) {
												break;
											}
										}
										if(targetCnt == 0) {
											app.dialogFlg = 2;
											if(japan != false) {
												dialog(app, "すでに最大値なので使用できません！");
											} else {
												dialog(app, "Already at max!");
											}
										}
									} else {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "使用できません！");
										} else {
											dialog(app, "Cannot use!");
										}
									}
								// 仲間の HP/MPを回復する
								} else if(useItem <= KEY_DIR_5) {
									isCommon = 1;
									if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) <= 0) {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "使用できません！");
										} else {
											dialog(app, "Cannot use!");
										}
									} else {
										// Each pass sets isZero to 2 and lowers it once for each
										// stat that is already full. Nonzero then means at least
										// one stat rose: for example, full HP with MP below max
										// leaves 1, which counts as success. Rows 0 and 1 of
										// item_heal_hmp_add_tbl give the HP and MP gains, indexed
										// by useItem-14.
										for(i = 0; i < tryRecover; i++) {
											validCnt = 0;
											isZero = 2;

											maxValue = chr_para_get(app, chr, 8);
											if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) < maxValue) {
												recoverValue = item_heal_hmp_add_tbl[0][useItem - 14];
												sint_add2(app, app.scr_hensu, 394 + chr, 1115 + chr, recoverValue);
												if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) > maxValue) {
													sint_set2(app, app.scr_hensu, 394 + chr, 1115 + chr, maxValue);
												}
											} else {
												isZero--;
											}

											maxValue = (short)(app.scr_hensu[418 + chr] + app.scr_hensu[554 + chr] + app.scr_hensu[730 + chr]);
											if(app.scr_hensu[410 + chr] < maxValue) {
												recoverValue = item_heal_hmp_add_tbl[1][useItem - 14];
												app.scr_hensu[410 + chr] += recoverValue;
												if(app.scr_hensu[410 + chr] > maxValue) app.scr_hensu[410 + chr] = (short)maxValue;
											} else {
												isZero--;
											}

											// アイテム使用成功
											if(isZero != 0) {
												isZero = 1;
												app.cptDrw |= 2;
												if(used == 0) {
													snd_req_sub(app, KEY_DIR_10, 1);
													used = 1;
												}
												isValidUse = 1;
												validCnt++;
											}
											if(validCnt != 0) {
												targetCnt++;
											} else if(tryRecover > 1) {
												break;
											}
										}
										if(targetCnt == 0) {
											app.dialogFlg = 2;
											if(japan != false) {
												dialog(app, "すでに最大値なので使用できません！");
											} else {
												dialog(app, "Already at max!");
											}
										}
									}
								} else if(useItem == KEY_DIR_7) {
									// Effects KEY_DIR_7 and KEY_DIR_8 each clear one bit (0x200 or
									// 0x400) of the status word at 864 + chr, and only when the
									// tested flag is set.
									isCommon = 1;
									if((app.scr_hensu[864 + chr] & SYS_KEY_BUTTON_OFF) != 0) {
										app.scr_hensu[864 + chr] &= ~0x200;
										app.cptDrw |= 2;
										snd_req_sub(app, KEY_DIR_13, 1);
										isValidUse = 1;
									} else {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "使用できません！");
										} else {
											dialog(app, "Cannot use!");
										}
									}
								} else if(useItem == KEY_DIR_8) {
									isCommon = 1;
									if((app.scr_hensu[864 + chr] & SYS_KEY_BUTTON_MOVE_END) != 0) {
										app.scr_hensu[864 + chr] &= ~0x400;
										app.cptDrw |= 2;
										snd_req_sub(app, KEY_DIR_13, 1);
										isValidUse = 1;
									} else {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "使用できません！");
										} else {
											dialog(app, "Cannot use!");
										}
									}
								} else if(useItem == KEY_DIR_6) {
									// Runs when any bit in 0x1E00 is set. The AND with 0x8000
									// clears every status bit except 0x8000, so the flying state
									// set by effect 61 survives. isCommon stays 0 here, so running
									// out of the item resets the soft keys instead of entering the
									// wait state.
									if((app.scr_hensu[864 + chr] & 0x1E00) != 0) {
										app.scr_hensu[864 + chr] &= unchecked((short)0x8000);
										app.cptDrw |= 2;
										snd_req_sub(app, KEY_DIR_13, 1);
										isValidUse = 1;
										app.dialogFlg = 2;
										if(get_have_item_num(app, app.use_item_num, 0) <= 1) {
											if(japan != false) {
												app.diaSubStr = string.Format("{0}を使い切りました｡", item_nam_tbl[app.use_item_num]);
											} else {
												app.diaSubStr = string.Format("{0} used up.", e_item_nam_tbl[app.use_item_num]);
											}
										}
										if(japan != false) {
											dialog(app, "状態異常が回復しました。");
										} else {
											dialog(app, "Abnormal status cured!");
										}
									} else {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "使用できません！");
										} else {
											dialog(app, "Cannot use!");
										}
									}
								// 飛行状態にする
								} else if(useItem == 61) {
									// If bit 0x8000 is clear, it is set and scr_hensu[824 + chr]
									// is reset. If the bit is already set, it is cleared only when
									// fly_down_chk reports nonzero for the character's
									// battle-order index.
									isCommon = 1;
									if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) > 0) {
										if((app.scr_hensu[864 + chr] & 0x8000) == 0) {
											app.scr_hensu[864 + chr] |= unchecked((short)0x8000);
											app.scr_hensu[824 + chr] = 0;
											app.cptDrw |= 2;
											snd_req_sub(app, KEY_DIR_13, 1);
										// 墜落からの解除
										} else if(fly_down_chk(app, btl_narabi_idx_get(app, chr)) != 0) {
											app.scr_hensu[864 + chr] &= 0x7FFF;
											app.scr_hensu[824 + chr] = 0;
											app.cptDrw |= 2;
											snd_req_sub(app, KEY_DIR_13, 1);
										} else {
											isZero = 0;
											app.dialogFlg = 2;
											if(japan != false) {
												dialog(app, "効果がありませんでした!");
											} else {
												dialog(app, "No effect!");
											}
										}
									} else {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "使用できません!");
										} else {
											dialog(app, "Cannot use!");
										}
									}
								} else if(useItem == KEY_DIR_24) {
									// Stores 0 in scr_hensu[1095] and 600 (150 × 4) in
									// scr_hensu[1094]. It then sets scr_hensu[3] to KEY_DIR_25 and
									// scr_hensu[0] to 1, and tears down the whole menu the way the
									// escape item does.
									app.scr_hensu[1095] = 0;
									app.scr_hensu[1094] = 150;
									app.scr_hensu[1094] *= 4;
									snd_req_sub(app, KEY_DIR_13, 1);
									isValidUse = 1;

									app.scr_hensu[3] = KEY_DIR_25;
									app.scr_hensu[0] = 1;
									app.map_rewrite_flg = 1;
									app.mnuFlg = 0;
									app.scr_hensu[7] = 0;
									app.sftKeyChg = 0;
									app.sftKeyChg2 = 0;
									app.not_flip_cnt = 2;
									kill_menu_ret_all(app);
									menu_bup_img_delete(app);
									shared_data.key_spr_not_draw = 0;
								// キャラクターを成長させる特殊アイテム
								} else if(useItem >= KEY_DIR_17 && useItem < KEY_DIR_24) {
									if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) > 0) {
										// The cap is 99999 for effect KEY_DIR_17 (stat index 0,
										// max HP) and 9999 for the others. get_stat mode 0 gives
										// the current value and mode 2 gives the value the dialogs
										// call the base value, and both must be under the cap.
										maxValue = 9999;
										if(useItem == KEY_DIR_17) {
											maxValue = 99999;
										} else if(useItem == KEY_DIR_18) {
											maxValue = 9999;
										}

										allMaxStat = 0;

										// Effect KEY_DIR_23 runs a single pass: +5 each to stat
										// indexes 2–5 and +10 to max HP and max SP, each only
										// while under its cap. allMaxStat counts the stats whose
										// base value reached the cap. Only when all six did (6)
										// does the base-at-max dialog appear; otherwise the player
										// sees "already at max".
										if(useItem == KEY_DIR_23) {
											recoverValue = 5;
											for(j = 0; j < 4; j++) {
												nowStat = get_stat(app, chr, 2 + j, 0);
												maxStat = get_stat(app, chr, 2 + j, 2);
												if(nowStat < maxValue && maxStat < maxValue) {
													stat_add_set(app, chr, 2 + j, recoverValue, 1);
													validCnt++;
												} else if(maxStat >= maxValue) {
													allMaxStat++;
												}
											}

											// 最大ＨＰ
											if(get_stat(app, chr, 0, 0) < 99999 && get_stat(app, chr, 0, 2) < 99999) {
												stat_add_set(app, chr, 0, 10, 1);
												validCnt++;
											} else if(get_stat(app, chr, 0, 2) >= 99999) {
												allMaxStat++;
											}

											// 最大ＳＰ
											if(get_stat(app, chr, 1, 0) < 9999 && get_stat(app, chr, 1, 2) < 9999) {
												stat_add_set(app, chr, 1, 10, 1);
												validCnt++;
											} else if(get_stat(app, chr, 1, 2) >= 9999) {
												allMaxStat++;
											}

											app.dialogFlg = 2;
											if(validCnt == 0) {
												isZero = 0;
												if(allMaxStat < 6) {
													if(japan) {
														dialog(app, "すでに最大値なので使用できません！");
													} else {
														dialog(app, "Already at max!");
													}
												} else if(japan) {
													app.diaSubStr = "使用できません！";
													dialog(app, "全ステータスの基本値が最大値なので");
												} else {
													app.diaSubStr = "Cannot use!";
													dialog(app, "All base parameters are at the maximum, so");
												}
											} else {
												snd_req_sub(app, KEY_DIR_13, 1);
												isValidUse = 1;
												app.cptDrw |= 2;
												if(japan) {
													dia.Append(string.Format("ＳＴＲ、ＶＩＴ、ＩＮＴ、ＳＰＤが{0}増加し、", get_str_large_num(app, recoverValue)));
													app.diaSubStr = "ＨＰ、ＳＰが１０増加しました。";
												} else {
													dia.Append(string.Format("STR, VIT, INT & SPD increased by {0} and", get_str_large_num(app, recoverValue)));
													app.diaSubStr = "HP & SP increased by 10!";
												}
												// The used-up note goes into dia_sub_str[0], because
												// diaSubStr already holds the HP/SP line.
												if(get_have_item_num(app, app.use_item_num, 0) <= 1) {
													if(japan) {
														app.dia_sub_str[0] = string.Format("{0}を使い切りました｡", item_nam_tbl[app.use_item_num]);
													} else {
														app.dia_sub_str[0] = string.Format("{0} used up.", e_item_nam_tbl[app.use_item_num]);
													}
												}
												dialog(app, dia.ToString());
											}
										} else {
											// The labels are indexed by useItem - KEY_DIR_17, in
											// get_stat order: 0 max HP, 1 max SP, 2–5 STR, VIT,
											// INT, SPD.
											string[] statJ = new string[]{"最大ＨＰ", "最大ＳＰ", "ＳＴＲ", "ＶＩＴ", "ＩＮＴ", "ＳＰＤ"};
											string[] statE = new string[]{"Max HP", "Max SP", "STR", "VIT", "INT", "SPD"};
											int addValue = 0;
											for(i = 0; i < tryRecover; i++) {
												validCnt = 0;
												nowStat = get_stat(app, chr, useItem - KEY_DIR_17, 0);
												maxStat = get_stat(app, chr, useItem - KEY_DIR_17, 2);
												if(nowStat < maxValue && maxStat < maxValue) {
													// The gain per pass is 10–13 for max HP, 5–8 for max
													// SP and 1–3 for the rest, drawn from srnd modulo.
													// addValue sums the repeats, so three passes rolling
													// 2, 1 and 3 report 6.
													recoverValue = (short)(srnd(app) % 3 + 1);
													if(useItem == KEY_DIR_17) {
														recoverValue = (short)(srnd(app) % 4 + 10);
													} else if(useItem == KEY_DIR_18) {
														recoverValue = (short)(srnd(app) % 4 + 5);
													}
													stat_add_set(app, chr, useItem - KEY_DIR_17, recoverValue, 1);
													app.cptDrw |= 2;
													if(used == 0) {
														snd_req_sub(app, KEY_DIR_13, 1);
														used = 1;
													}
													isValidUse = 1;
													validCnt++;
													addValue += recoverValue;
												} else {
													isZero = 0;
													// allMaxStat is set when the base value is capped
													// but the current value is not, which picks the
													// base-at-max wording below.
													if(nowStat < maxValue && maxStat >= maxValue) {
														allMaxStat = 1;
													}
												}
												if(validCnt != 0) {
													targetCnt++;
												} else if(tryRecover > 1) {
													break;
												}
											}
											app.dialogFlg = 2;
											if(targetCnt == 0) {
												if(allMaxStat == 0) {
													if(japan != false) {
														dialog(app, "すでに最大値なので使用できません！");
													} else {
														dialog(app, "Already at max!");
													}
												} else if(japan != false) {
													app.diaSubStr = "使用できません！";
													dialog(app, string.Format("{0}の基本値が最大値なので", statJ[useItem - KEY_DIR_17]));
												} else {
													app.diaSubStr = "Cannot use!";
													dialog(app, string.Format("The {0} base parameter is at the maximum,", statE[useItem - KEY_DIR_17]));
												}
											} else {
												if(japan != false) {
													dia.Append(string.Format("{0}が{1}増加しました。", statJ[useItem - KEY_DIR_17], get_str_large_num(app, addValue)));
												} else {
													dia.Append(string.Format("so {0} increased by {1}!", statE[useItem - KEY_DIR_17], get_str_large_num(app, addValue)));
												}
												// The item counts as used up when the owned count
												// minus the passes applied is 0 or less; for
												// example, owning 3 and applying 3.
												if(get_have_item_num(app, app.use_item_num, 0) - targetCnt <= 0) {
													if(japan != false) {
														app.diaSubStr = string.Format("{0}を使い切りました｡", item_nam_tbl[app.use_item_num]);
													} else {
														app.diaSubStr = string.Format("{0} used up.", e_item_nam_tbl[app.use_item_num]);
													}
												}
												dialog(app, dia.ToString());
											}
										}
									} else {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "使用できません！");
										} else {
											dialog(app, "Cannot use!");
										}
									}
								// 脱出アイテム
								} else if(useItem == KEY_DIR_26) {
									// Sets scr_hensu[3] to KEY_DIR_21 and closes the menu. A
									// negative first map_escape_tbl entry for the current map
									// (scr_hensu[260]) sets scr_hensu[264] to 2 if it was 0. Any
									// nonzero scr_hensu[264] keeps the item from being consumed;
									// otherwise the event and talk ids are reset.
									app.scr_hensu[3] = KEY_DIR_21;
									app.scr_hensu[0] = 1;
									app.map_rewrite_flg = 1;
									app.mnuFlg = 0;
									app.scr_hensu[7] = 0;
									app.sftKeyChg = 0;
									app.sftKeyChg2 = 0;
									app.not_flip_cnt = 2;
									if(map_escape_tbl[app.scr_hensu[260]][0] < 0) {
										if(app.scr_hensu[264] == 0) app.scr_hensu[264] = 2;
										isZero = 0;
									}
									app.item_use_mode = 0;
									if(app.scr_hensu[264] == 0) {
										app.ply_atr_now_eve = -1;
										app.bk_talk_id = -1;
									} else isZero = 0;

									kill_menu_ret_all(app);
									menu_bup_img_delete(app);
									shared_data.key_spr_not_draw = 0;
								} else if(useItem == 67) {
									// Refused when chr_soubi_chk with 226 passes for this
									// character, and also when scr_hensu[800 + chr] is not above
									// 0. The gauge drops by 25 only when scr_hensu[KEY_DIR_8] is
									// at least 95, but the sound and success flag apply either
									// way.
									isCommon = 1;
									if(chr_soubi_chk(app, btl_narabi_idx_get(app, chr), 226) != 0) {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "トラゲジリングを装備しています！");
										} else {
											dialog(app, "Synchro Ring is equipped!");
										}
									} else if(app.scr_hensu[800 + chr] > 0) {
										if(app.scr_hensu[KEY_DIR_8] >= 95) {
											chr_trans_gauge_add(app, chr, -25);
										}
										app.cptDrw |= 2;
										snd_req_sub(app, KEY_DIR_13, 1);
										isValidUse = 1;
									} else {
										isZero = 0;
										app.dialogFlg = 2;
										if(japan != false) {
											dialog(app, "これ以上下げられません！");
										} else {
											dialog(app, "Cannot be lowered any further!");
										}
									}
								}
							} else {
								isZero = 0;
								if(japan != false) {
									dialog(app, "使えません");
								} else {
									dialog(app, "Cannot use!");
								}
							}
						} else if(app.selUse != 0) {
							// In item_use_mode 4 no effect runs. Only slot 0 keeps isZero at 1,
							// which lets the item go on to the consume-or-discard check.
							isZero = 0;
						}

						// Plays the failure sound whenever no branch set isValidUse, including
						// mode 4.
						if(isValidUse == 0) snd_req_sub(app, 14, 1);

						if(isZero != 0 || validCnt > 0 || targetCnt > 0) {
							// Consumption needs the type to lack bit KEY_DIR_20 or to have bit
							// USER_KEY_BUTTON_MAX; otherwise "cannot discard" is shown.
							// item_chk_cnt is set only when at least one pass had an effect.
							// item_chk removes the item and item_reset rebuilds the list.
							if((useItemType & KEY_DIR_20) == 0 || (useItemType & USER_KEY_BUTTON_MAX) != 0) {
								if(targetCnt > 0) app.item_chk_cnt = targetCnt;

								item_chk(app, app.have_item_list[app.itemIdx], 0);
								item_reset(app, 3, 2, 0);
								// When none are left, party-use items enter the KEY_DIR_8 wait
								// state handled at the top of this branch, and other items reset
								// the soft keys. The drag list is then set up again for the
								// shorter have_item_list_max.
								if(get_have_item_num(app, app.use_item_num, 0) == 0) {
									if(isCommon != 0) {
										app.use_item_wait_cnt = KEY_DIR_8;
									} else {
										app.sftKeyChg2 = 0;
									}
									drag_button_init(0, 1, 377, 100, app.have_item_list_max, 3, 2, app.itemIdxSta);
								}
							} else if(japan != false) {
								dialog(app, "捨てられません");
							} else {
								dialog(app, "Cannot discard!");
							}
						}
					} else if((app.joyTrg & 0x200L) != 0) {
						snd_req_sub(app, 14, 1);
						// Trigger 0x200 toggles max_use_mode between 0 and 1 and switches the
						// soft-key label to match.
						app.max_use_mode = (sbyte)((app.max_use_mode + 1) & 1);
						if(app.max_use_mode == 0) {
							app.sftKeyChg2 = KEY_DIR_0;
						} else {
							app.sftKeyChg2 = KEY_DIR_1;
						}
					// キャンセルした時
					} else {
						snd_req_sub(app, KEY_DIR_3, 1);
						// Leaves item targeting without using the item. No wait state is involved
						// here.
						app.use_item_num = -1;
						app.use_item_chr = -1;
						app.item_use_mode = 0;
						app.mnuFlg &= ~0x80;
						app.sftKeyChg2 = 0;
						efe_all_reset(0, 0);
						app.sub_cock_draw_cancel_flg = 0;
					}
					app.cptDrw |= 2;
				// 使うキャラクターの決定をキー入力で
				} else {
					// With no confirm input, sel_ctrl moves the cursor and returns the newly
					// selected slot.
					app.selUse = sel_ctrl(app);
				}
			}
		// スキルを使う対象のメンバーを選ぶ時
		} else if((app.mnuFlg & 0x2000) != 0) {
			// Same wait state as the item branch, except that leaving it returns to character
			// selection (show_chr_sel = 1) rather than to the item list.
			if(app.use_item_wait_cnt != 0) {
				if(app.use_item_wait_cnt > KEY_DIR_3) {
					app.use_item_wait_cnt--;
				}
				if(app.use_item_wait_cnt <= KEY_DIR_3 && (app.joyTrg & 0x2500L) != 0) {
					if((app.joyTrg & _KEY_DIR_SOFT1) != 0) {
						snd_req_sub(app, KEY_DIR_3, 1);
					} else {
						snd_req_sub(app, 14, 1);
					}
					app.use_item_wait_cnt = 0;
					app.use_item_chr = -1;
					app.use_item_num = -1;
					app.item_use_mode = 0;
					app.mnuFlg &= ~0x2000;
					efe_all_reset(0, 0);
					app.show_chr_sel = 1;
					app.sub_cock_draw_cancel_flg = 0;
				}
			} else {
				decide = 0;

				if((app.joyTrg & 0x500L) == 0 && (app.joyTrg & 0x3F000L) != 0) {
					idx = get_sc_key_idx(app.joyTrg & 0x3F000L);
					// Unlike item targeting, touching a different slot confirms at once. The
					// exception is item_use_mode 5, where the cursor moves and touch_mode decides
					// whether it confirms.
					if(app.selUse != idx) {
						app.selUse = idx;
						if(app.item_use_mode == 5) {
							sel_ctrl_sub_init(app, 1, app.selUse, app.player_max, 1, 1);
							if(touch_mode == 0) snd_req_sub(app, KEY_DIR_1, 1);
							else decide = 1;
						} else decide = 1;
					} else decide = 1;
				}

				// OKボタンを押した時
				if((app.joyTrg & 0x500L) != 0 || decide != 0) {
					if((app.joyTrg & _KEY_DIR_SELECT) != 0 || decide != 0) {
						int i_decMp = 0;
						int i_itemID;
						int i_skilANo;
						int i_skilLv;
						int i_skilTarget;
						int i_spChgCnt;
						int member;
						int js;
						int heel;
						int mode = 1;
						app.joy_wait = 3;

						// In this mode have_item_list holds skill ids. Columns 2, 8 and 9 of
						// skill_data_tbl pick the effect, and column 3 picks single or all
						// targets. The SP cost comes from ace_shouhi_sp_get for the caster
						// use_item_chr, and heel from the sum of the caster's 498, 586 and 952
						// slots.
						i_itemID = app.have_item_list[app.itemIdx];
						i_skilANo = skill_data_tbl[i_itemID][2];
						i_skilLv = skill_data_tbl[i_itemID][8];
						i_skilTarget = skill_data_tbl[i_itemID][9];
						i_decMp = ace_shouhi_sp_get(app, btl_narabi_idx_get(app, app.use_item_chr), skill_data_tbl[i_itemID][0], i_itemID);
						heel = heel_hp_damage_get(app, app.scr_hensu[498 + app.use_item_chr] + app.scr_hensu[586 + app.use_item_chr] + app.scr_hensu[952 + app.use_item_chr], i_itemID, btl_narabi_idx_get(app, app.use_item_chr));

						// Healing skills (column 2 equal to 9) and KEY_DIR_6 skills hit the
						// selected slot, or every slot when column 3 is nonzero. Every other skill
						// runs once with i = 0, so member is party slot 0.
						if(i_skilANo == 9 || i_skilLv == KEY_DIR_6 || i_skilTarget == KEY_DIR_6) {
							if(skill_data_tbl[i_itemID][3] == 0) {
								n = app.selUse;
								end = n + 1;
							} else {
								n = 0;
								end = app.player_max;
							}
						} else {
							n = 0;
							end = 1;
						}

						i_spChgCnt = 0;
						i = n;
						for(; i < end; i++) {
							member = app.scr_hensu[269 + i];
							if(i_skilLv == KEY_DIR_6 || i_skilTarget == KEY_DIR_6) {
								// Clears at most one of the two flags per member, checking the
								// SYS_KEY_BUTTON_MOVE_END flag first.
								if((app.scr_hensu[864 + member] & SYS_KEY_BUTTON_MOVE_END) != 0) {
									app.scr_hensu[864 + member] &= ~0x400;
									i_spChgCnt++;
								} else if((app.scr_hensu[864 + member] & SYS_KEY_BUTTON_OFF) != 0) {
									app.scr_hensu[864 + member] &= ~0x200;
									i_spChgCnt++;
								}
							} else if(i_skilLv == KEY_DIR_5 || i_skilTarget == KEY_DIR_5) {
								// Same as the cure-all item: every status bit is cleared except
								// 0x8000.
								if((app.scr_hensu[864 + member] & 0x1E00) != 0) {
									app.scr_hensu[864 + member] &= unchecked((short)0x8000);
									i_spChgCnt++;
								}
							} else if(i_skilLv == 133) {
								// Same as the flying item, except that scr_hensu[824 + member] is
								// set to 150 instead of 0.
								if((app.scr_hensu[864 + member] & 0x8000) == 0) {
									app.scr_hensu[864 + member] |= unchecked((short)0x8000);
									app.scr_hensu[824 + member] = 150;
									i_spChgCnt++;
								// 墜落からの解除
								} else if(fly_down_chk(app, btl_narabi_idx_get(app, member)) != 0) {
									app.scr_hensu[864 + member] &= 0x7FFF;
									app.scr_hensu[824 + member] = 0;
									i_spChgCnt++;
								}
							} else if(i_skilLv == 79 || i_skilTarget == 79) {
								int i_idx;
								int found;
								int boxBits;
								// mode 0 keeps low SP from forcing the wait state after this
								// skill.
								mode = 0;
								found = 0;
								i_idx = map_item_max_get(app, app.scr_hensu[260]);

								// １つも配置されていないはずはないが、もう一度チェックしておく
								if(i_idx == 0) {
									app.scr_hensu[1093] = 10;
								} else {
									boxBits = tbx_bit_data_get(app, app.scr_hensu[299]);	// 宝箱関連
									// Bit j of boxBits marks chest j as opened, and only chests
									// whose tbox_map_idx_tbl entry matches the current map are
									// counted. For example, 5 placed and 3 opened gives
									// code_put_work[0] = 2 and the KEY_DIR_18 message.
									for(j = 0; j < KEY_DIR_20; j++) {
										if(app.tbox_map_idx_tbl[j] != app.scr_hensu[260]) continue;
										if((boxBits & (1 << j)) != 0) found++;
									}

									if(i_idx - found > 0) {
										app.code_put_work[0] = i_idx - found;
										app.scr_hensu[1093] = KEY_DIR_18;		// 宝箱でまだ見つかっていないヤツがある
									} else {
										app.scr_hensu[1093] = KEY_DIR_8;		// 宝箱でもう見つかっていない
									}
								}
								app.dialogFlg = 2;

								// The KEY_DIR_28 value refuses the skill. Every other result sets
								// i_spChgCnt to 1, so SP is spent even when no chest is left.
								if(app.scr_hensu[1093] == KEY_DIR_28) {
									if(japan != false) {
										dialog(app, "ここでは使えません！");
									} else {
										dialog(app, "Cannot use here!");
									}
								} else {
									i_spChgCnt = 1;
									if(app.scr_hensu[1093] == KEY_DIR_8) {
										if(japan != false) {
											dialog(app, "ここの宝箱は全て収集済みです！");
										} else {
											dialog(app, "All treasure chests in the area have been opened!");
										}
									} else if(app.scr_hensu[1093] == KEY_DIR_18) {
										app.dialogFlg = 3;
										if(japan != false) {
											dialog(app, string.Format("ここには､開けていない宝箱が{0}個あります！", get_str_large_num(app, app.code_put_work[0])));
										} else {
											dialog(app, string.Format("There are {0} unopened treasure chests in the area!", get_str_large_num(app, app.code_put_work[0])));
										}
									} else if(japan != false) {
										dialog(app, "ここには､宝箱はありません･･");
									} else {
										dialog(app, "There are no treasure chests in the area...");
									}
								}
							} else if(i_skilLv == 117 || i_skilTarget == 117) {
								// Works like the escape item. SP is deducted and counter 1101 is
								// bumped only when escape is allowed and scr_hensu[264] is 0. The
								// early return skips the heal code and the shared SP deduction
								// below.
								app.scr_hensu[3] = KEY_DIR_23;
								app.scr_hensu[0] = 1;
								app.map_rewrite_flg = 1;
								app.mnuFlg = 0;
								app.scr_hensu[7] = 0;
								app.sftKeyChg = 0;
								app.sftKeyChg2 = 0;
								app.not_flip_cnt = 2;
								app.item_use_mode = 0;
								if(map_escape_tbl[app.scr_hensu[260]][0] < 0) {
									if(app.scr_hensu[264] == 0) app.scr_hensu[264] = 2;
								} else if(app.scr_hensu[264] == 0) {
									app.scr_hensu[410 + app.scr_hensu[269 + app.show_chr]] -= (short)i_decMp;
									Update_Counter(app, 1101, 1);
									app.ply_atr_now_eve = -1;
									app.bk_talk_id = -1;
								}
								kill_menu_ret_all(app);
								menu_bup_img_delete(app);
								shared_data.key_spr_not_draw = 0;
								snd_req_sub(app, 14, 1);
								return;
							}

							// Heals only members above 0 HP, with max HP capped at 99999. Level 59
							// skills heal a percentage of max HP from column 7; for example, max
							// 2000 and 30 gives 600. The heal counts only when the member was
							// below max.
							if(i_skilANo == 9 && heel > 0 && sint_get2(app, app.scr_hensu, 394 + member, 1115 + member) > 0) {
								js = chr_para_get(app, member, 8);
								if(js > 99999) js = 99999;
								if(skill_data_tbl[i_itemID][8] == 59) {
									heel = js * skill_data_tbl[i_itemID][7] / 100;
								}
								if(sint_get2(app, app.scr_hensu, 394 + member, 1115 + member) < js) {
									sint_add2(app, app.scr_hensu, 394 + member, 1115 + member, heel);
									if(sint_get2(app, app.scr_hensu, 394 + member, 1115 + member) > js) {
										sint_set2(app, app.scr_hensu, 394 + member, 1115 + member, js);
									}

									i_spChgCnt++;
								}
							}
						}

						app.cptDrw |= 2;

						// どこにも対象となるものが無かった時
						if(i_spChgCnt == 0) {
							// Status and flying skills with no healing value say "cannot use", and
							// other skills say "already at max". The chest skill has already shown
							// its own dialog, so it shows neither.
							if((i_skilLv == 133 || i_skilLv == KEY_DIR_5 || i_skilLv == KEY_DIR_6) && heel == 0) {
								app.dialogFlg = 2;
								if(japan != false) {
									dialog(app, "使用できません！");
								} else {
									dialog(app, "Cannot use!");
								}
							} else if(i_skilLv != 79 && i_skilTarget != 79) {
								app.dialogFlg = 2;
								if(japan != false) {
									dialog(app, "すでに最大値なので使用できません！");
								} else {
									dialog(app, "Already at max!");
								}
							}
							snd_req_sub(app, 14, 1);
						} else {
							// SP is taken from the party member shown by show_chr. If the
							// remaining SP is below the cost and mode is nonzero, the wait state
							// starts; for example, cost 10 with 15 SP leaves 5, which triggers it.
							snd_req_sub(app, KEY_DIR_10, 1);
							Update_Counter(app, 1101, 1);
							app.use_item_wait_cnt = 0;
							app.scr_hensu[410 + app.scr_hensu[269 + app.show_chr]] -= (short)i_decMp;
							if(app.scr_hensu[410 + app.scr_hensu[269 + app.show_chr]] < i_decMp && mode != 0) {
								app.use_item_wait_cnt = KEY_DIR_8;
							}
						}
					}
					// キャンセルボタン
					if((app.joyTrg & _KEY_DIR_SOFT1) != 0) {
						snd_req_sub(app, KEY_DIR_3, 1);
						app.mnuFlg &= ~0x2000;
						app.show_chr_sel = 1;
						app.item_use_mode = 0;
						efe_all_reset(0, 0);
						app.sub_cock_draw_cancel_flg = 0;
					}
					app.cptDrw |= 2;
				// 使うキャラクターの決定をキー入力で
				} else {
					app.selUse = sel_ctrl(app);
				}
			}
		// メニューのオーダー
		} else if((app.mnuFlg & KEY_DIR_4) != 0) {
			// Sub-menu open: the sub-menu is redrawn every frame.
			app.cptDrw |= 2;
			// Xで解除する時
			if((app.joyTrg & _KEY_DIR_SOFT1) != 0 && menu_ret_cancel_flg == 0) {
				// 通常メニュー
				if((app.mnuFlg & USER_KEY_BUTTON_MAX) != 0) {
					// When mnuFlg has the USER_KEY_BUTTON_MAX bit, cancel only clears bit 0x40,
					// and in phase KEY_DIR_22 it also sets battle_flg.
					snd_req_sub(app, KEY_DIR_3, 1);
					app.mnuFlg &= ~0x40;
					if(app.gamPha == KEY_DIR_22) {
						app.battle_flg = true;
					}
				} else {
					if(app.gamPha == 10) {
						app.cptDrw |= 8;
					}
					// menu_exec mode 2 backs out one level. menu_ret_snd_cancel_flg suppresses the
					// cancel sound once and is then cleared. A delegate_idx of 0 afterwards means
					// the sub-menu has been fully left.
					menu_exec(app, 2);
					if(menu_ret_snd_cancel_flg == 0) {
						snd_req_sub(app, KEY_DIR_3, 1);
					} else menu_ret_snd_cancel_flg = 0;

					if(delegate_idx == 0) {
						if(app.gamPha == KEY_DIR_22) {
							// 戦闘前ダイアログ
							app.mnuFlg = 0;
							app.map_rewrite_flg = 1;
							app.scr_hensu[7] = 0;
							app.joyTrg &= ~0x100L;
							app.not_flip_cnt = 2;
							app.btl_jump = 0;
							app.sftKeyChg = 0;
							app.sftKeyChg2 = 0;
							sel_ctrl_sub_init(app, 2, app.selBtlBk, 5, 2, 1);
							app.ply_stat_draw_flg = 1;
							app.sync_time = 80;
							app.ply_stat_draw_flg = 2;
							menu_bup_sub_img_del(app);
						} else if(app.kakin_jump_flg != 0 || app.review_flg != 0) {
							// 課金ショップのレビュー書くのメニューから来た時
							app.sftKeyChg = 3;
							// Restores the shop selections saved in selEqu, selUse and selSubMnu,
							// and sets the shop cursor up again.
							app.sftKeyChg2 = 0;
							app.review_flg = 0;
							app.kakin_jump_flg = 0;
							app.map_rewrite_flg = 1;
							app.mnuFlg = 0;
							app.cptDrw &= ~0x20;
							app.scr_hensu[7] = 0;
							app.joyTrg &= ~0x100L;
							app.selSys = app.selEqu;
							app.selGrp = app.selUse;
							app.selAsk = app.selSubMnu;
							kakin_sel_ctrl_init(app, app.selGrp);
						} else if(app.scut_save_flg != 0) {
							// Setting menu_act_time to 1 closes the menu on the next frame through
							// the countdown at the top.
							app.scut_save_flg = 0;
							app.menu_act_time = 1;
							app.not_flip_cnt = 1;
						} else {
							// 通常メニュー
							app.mnuFlg &= ~0x10;
							// Only sub-menu bit 0x10 is cleared, so the top menu list stays open.
							app.map_rewrite_flg = 1;
							app.sftKeyChg2 = 0;
						}
					}
				}
			} else {
				// Passes the frame's input to the open sub-menu.
				menu_exec(app, 0);
			}
		// メニュー開始
		} else if((app.joyTrg & _KEY_DIR_SOFT1) != 0) {
			// Cancel on the top list: from the character row it goes back to the menu list;
			// otherwise it starts the 10-frame close.
			snd_req_sub(app, KEY_DIR_3, 1);
			if(app.show_chr_sel != 0) {
				app.show_chr_sel = 0;
				sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
				app.sftKeyChg2 = 0;
			} else {
				app.menu_act_time = 10;
			}
		// メニューオーダー変更
		} else if((app.joyTrg & _KEY_DIR_SELECT) != 0 || (app.joyTrg & 0xFFFF000L) != 0 && app.menu_act_time == 0) {
			bool isMenuChg = false;
			int isChecked = 0;

			// メニュー選択中にタッチした時
			if(app.show_chr_sel == 0 && (app.joyTrg & _KEY_DIR_SELECT) == 0) {
				// A touch on the menu list picks the entry index from bits 0x3FF000.
				idx = get_sc_key_idx(app.joyTrg & 0x3FF000L);
				// カーソル移動
				if(app.selMnu != idx) {
					app.selMnu = idx;
					sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
					if(touch_mode == 0) {
						isChecked = 1;
						snd_req_sub(app, KEY_DIR_1, 1);
					}
				}
			// キャラクター選択中にタッチした時
			} else if(app.show_chr_sel != 0 && (app.joyTrg & _KEY_DIR_SELECT) == 0) {
				// キャラクター変更
				if((app.joyTrg & 0x3F000L) != 0) {
					// A touch on the character row moves show_chr.
					idx = get_sc_key_idx(app.joyTrg & 0x3F000L);
					if(app.show_chr != idx) {
						app.show_chr = (sbyte)idx;
						if(touch_mode == 0) {
							snd_req_sub(app, KEY_DIR_1, 1);
							isChecked = 1;
						}
					}
				// メニューのオーダー変更
				} else if((app.joyTrg & 0xFFC0000L) != 0) {
					// These touch bits sit above the six character-slot bits of 0x3F000, and
					// subtracting 6 maps them to menu indexes. Touching the entry already selected
					// sets isChecked, so nothing opens.
					idx = get_sc_key_idx(app.joyTrg & 0xFFC0000L) - 6;
					if(app.selMnu != idx) {
						app.selMnu = idx;
						sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
						app.show_chr_sel = 0;
						if(touch_mode == 0) {
							isChecked = 1;
							snd_req_sub(app, KEY_DIR_1, 1);
						}
					} else {
						isChecked = 1;
					}
				}
			}

			// カーソル位置に変化がなかったらメニュー変更へ
			if(isChecked == 0) {
				// The order must match selMnu 0–9, because the entry is called by index; each init
				// opens its own sub-menu.
				Delegate[] delegates = new Delegate[]{
					new Delegate(menu_item_init),
					new Delegate(menu_skill_init),
					new Delegate(menu_custom_init),
					new Delegate(menu_memo_init),
					new Delegate(menu_help_init),
					new Delegate(menu_soubi_init),
					new Delegate(menu_stat_init),
					new Delegate(menu_strategy_init),
					new Delegate(menu_sys_init),
					new Delegate(menu_kakin_init),
				};
				if(app.show_chr_sel == 0 && app.menu_act_time == 0) {
					// メニューオーダー変更
					if(app.selMnu == 9 && shared_data.crack_flg != 0) {
						isMenuChg = true;
					}
					if(isMenuChg == false) {
						// Resets every cursor and target field before the init call, so each
						// sub-menu starts at its first entry.
						snd_req_sub(app, 14, 1);
						app.cptDrw &= ~0x08;
						app.mnuFlg |= KEY_DIR_4;
						app.itemIdxSta = 0;
						app.itemIdx = 0;
						app.show_stat_sel = 0;
						app.show_chr = 0;
						app.selGrp = 0;
						app.selSys = 0;
						app.selCurPos = -1;
						app.selCurSubPos = -1;
						app.item_use_mode = 0;
						app.use_item_num = -1;
						app.use_item_chr = -1;
						app.selEqu = 0;
						app.selUse = 0;
						app.selSubMnu = 0;
						app.sftKeyChg2 = 0;

						if(app.gamPha == 10) {
							app.cptDrw |= 2;
						}

						// メニュー切り替え
						if(app.selMnu >= 0 && app.selMnu < 10) {
							delegates[app.selMnu](app);
						// メニューを抜ける時
						} else if((app.joyTrg & _KEY_DIR_SELECT) != 0) {
							if(app.selAsk == 0) {
								app.scr_hensu[6] = 1;
							} else {
								snd_req_sub(app, 14, 1);
								app.mnuFlg &= ~0x40;
								if(app.gamPha == KEY_DIR_22) {
									app.battle_flg = true;
								}
							}
						} else if((app.joyCnt & 0x9L) != 0) {
							snd_req_sub(app, KEY_DIR_1, 1);
							app.selAsk = (app.selAsk + 1) & 1;
						}
					}
				} else if(app.show_chr_sel != 0) {
					// 通常メニューに戻る
					snd_req_sub(app, 14, 1);
					// Confirming on the character row opens the selected sub-menu directly.
					app.mnuFlg |= KEY_DIR_4;
					delegates[app.selMnu].Invoke(app);
				}
			}
		// 通常時メニューオーダー変更
		} else if(app.show_chr_sel == 0 && app.menu_act_time == 0) {
			// With no trigger, sel_ctrl moves the cursor on the menu list. On the character row
			// only joyCnt bits 0xC0 move show_chr.
			app.selMnu = sel_ctrl(app);
		// キャラ選択オーダー変更
		} else if(app.show_chr_sel != 0 && (app.joyCnt & 0xC0L) != 0) {
			app.show_chr = (sbyte)sel_ctrl(app);
		}

		// Phase 10 with mnuFlg exactly KEY_DIR_20 adds draw bit 1.
		if(app.gamPha == 10 && app.mnuFlg == KEY_DIR_20) {
			app.cptDrw |= 1;
		}

		// Merges this frame's mnuFlg bits into cptDrw on every path except the skill escape's
		// early return.
		app.cptDrw |= app.mnuFlg;

	}
}
