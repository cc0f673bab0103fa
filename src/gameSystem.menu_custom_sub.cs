/*
 * Handles one frame of input for the item customization screen, with app.selOpt acting as its
 * state. In state 0 the player browses panels and their material lists. In state 1 the player
 * chooses how many materials to spend while a level preview updates. States 3 and 5 ask a yes/no
 * question, and confirming moves to 2, 4 or 6 through custom_end. The preview keeps level and exp
 * in the custom_base/add/sub fields and turns exp into levels by repeatedly subtracting the next
 * requirement. The list helpers work on itemIdx/itemIdxSta, so the menu cursor is swapped into
 * those fields around each call and restored afterwards.
 */
using UnityEngine;

public partial class gameSystem {
	/// <summary>
	/// Used both as sftKeyChg2 values for the panel 0 soft key and as sound ids passed to
	/// snd_req_sub.
	/// </summary>
	public const int KEY_DIR_0 = 12;
	public const int KEY_DIR_1 = 13;
	public const long _KEY_DIR_SELECT = 0x400;
	public const long _KEY_DIR_ANA_ALL3 = 0x10000000000000L;
	
	/// <summary>
	/// Chooses which language the "cannot upgrade" dialog text is shown in.
	/// </summary>
	public static bool japan = false;
	
	/// <summary>
	/// Indexed by an item's item_dat_tbl[..][1] minus one. Column 1 is the step size for the random
	/// bonus level, and column 0 divided by column 1 gives the number of steps.
	/// </summary>
	private short[,] wep_custom_per_tbl;
	
	private void menu_custom_sub_ctrl(GameLib app)
	{
		int a, b, c, to, up;
		int use_equip_com = 0;				// デフォルトメニュー使用許可
		int key_def = 0;
		int ix, ix2;
		int gousei_error = 0;
		
		if (app.selOpt == 0)
		{
			if (app.dialogFlg == 0)
			{
				// メニューパネル選択
				if ((app.joyCnt & 1225L) == 0 && (app.joyTrg & 126976L) != 0)
				{
					// Turns the touched panel bits into a panel index. Touching the panel that is
					// already selected opens its list instead of switching panels.
					a = get_sc_key_idx(app.joyTrg & 126976L);
					
					// タッチ操作
					if (app.selEqu != a)
					{
						app.selEqu = a;
						sel_ctrl_init(app, 0, app.selEqu, app.custom_idx_max);
						snd_req_sub(app, KEY_DIR_1, 1);
						
						app.menu_csr = 0;
						app.menu_idx_start = 0;
						
						// Picks the list kind for custom_item_list_set: 0 for the first panel, 1
						// for the last, 2 otherwise. For example, with custom_idx_max 4, panels 1
						// and 2 give 2 and panel 3 gives 1.
						b = 2;
						if (app.selEqu == 0) b = 0;
						else if (app.selEqu == app.custom_idx_max - 1) b = 1;
						custom_item_list_set(app, b);
						
						// ﾄﾞﾗｯｸﾞ
						drag_button_init(0, 1, 376, 88, app.mnuMax, 5, 1, app.menu_idx_start);
						
						// システム
						if (app.selEqu == 0)
						{
							app.sftKeyChg2 = KEY_DIR_0;
							app.max_use_mode = 0;
						}
						else app.sftKeyChg2 = 0;
					}
					else if (app.show_equ_sel == 0 && app.mnuMax > 0)
					{
						snd_req_sub(app, 14, 1);
						app.show_equ_sel = 1;
					}
					
					if (app.show_equ_sel != 0)
					{
						if (chk_wep_lv_max(app, app.have_item_list[app.itemIdx], 1 + app.selEqu))
						{
							app.show_equ_sel = 0;
							gousei_error = 1;
						}
						else if (app.mnuMax <= 0) app.show_equ_sel = 0;
					}
					
					// Set after the touch is handled so that the drag, system and cursor handling
					// below is skipped for this frame.
					use_equip_com = 1;
				}
				
				if (use_equip_com == 0)
				{
					// ドラッグボタン
					if ((app.joy & _KEY_DIR_ANA_ALL3) != 0 && drag_button_stat_chk(0) == 0)
					{
						// itemIdx/itemIdxSta still hold the owned-item selection, which later code
						// reads through have_item_list[app.itemIdx]. They are saved here and
						// restored after the analog move.
						a = app.itemIdx;
						b = app.itemIdxSta;
						app.itemIdx = app.menu_csr;
						app.itemIdxSta = app.menu_idx_start;
						c = app.itemIdx - app.itemIdxSta;
						
						analog_item_start_idx_move(app, 2, 246, 304, 94, 0, app.mnuMax, 5, 1, ref app.itemIdxSta);
						
						// Keeps the cursor at the same offset within the page. For example, cursor
						// 7 with start 5 gives c=2, and if the start moves to 8 the cursor becomes
						// 10.
						app.itemIdx = app.itemIdxSta + (c);
						
						// 開始IdxをドラッグボタンOBJに設定
						drag_button_idx_chk(0, app.itemIdxSta);
						
						app.menu_csr = app.itemIdx;
						app.menu_idx_start = app.itemIdxSta;
						
						app.itemIdx = a;
						app.itemIdxSta = b;
					}
					// システムボタン
					else if (app.selEqu == 0 && (app.joyTrg & 512L) != 0)
					{
						snd_req_sub(app, 14, 1);
						// Toggles between 0 and 1, because + binds tighter than &. Mode 1 makes
						// confirming spend as many materials as the player owns (see below).
						app.max_use_mode = (sbyte)(app.max_use_mode + 1 & 1);
						
						if (app.max_use_mode == 0) app.sftKeyChg2 = KEY_DIR_0;
						else app.sftKeyChg2 = KEY_DIR_1;
					}
					// 選択メニュー
					else
					{
						// Records whether the select trigger was held, before item_list_ctrl runs,
						// so the open sound can depend on it.
						c = (app.joyTrg & _KEY_DIR_SELECT) != 0 ? 1 : 0;
						// Remembers the cursor so a cursor move made by item_list_ctrl can be told
						// apart from a panel change further down.
						to = app.menu_csr;
						
						a = app.itemIdx;
						b = app.itemIdxSta;
						app.itemIdx = app.menu_csr;
						app.itemIdxSta = app.menu_idx_start;
						
						app.itemIdx = item_list_ctrl(app, app.itemIdx, app.itemIdxSta, 0, 5, 0);
						
						app.menu_csr = app.itemIdx;
						app.menu_idx_start = app.itemIdxSta;
						
						app.itemIdx = a;
						app.itemIdxSta = b;
						
						// 決定
						if ((app.joyTrg & _KEY_DIR_SELECT) != 0)
						{
							// メニューオープン
							if (app.show_equ_sel == 0)
							{
								if (app.mnuMax > 0)
								{
									if (c == 0) snd_req_sub(app, KEY_DIR_1, 1);
									else snd_req_sub(app, 14, 1);
									app.show_equ_sel = 1;
									
									// ﾄﾞﾗｯｸﾞ
									drag_button_init(0, 1, 376, 88, app.mnuMax, 5, 1, app.menu_idx_start);
									
									// MAXチェック
									if (app.selEqu == 0 && chk_wep_lv_max(app, app.have_item_list[app.itemIdx], 1))
									{
										app.show_equ_sel = 0;
										gousei_error = 1;
									}
								}
							}
							// メニュ選択
							else
							{
								ix = 0;
								
								if (app.custom_idx_list[app.selEqu] != 9999)
								{
									// ix becomes 1 to block the choice, and entries equal to 9999
									// are never blocked. A nonzero entry is blocked unless this is
									// the last panel and item 69 is chosen. A zero entry is
									// blocked for item 69 or when chk_have_wep_slot returns true.
									if (app.custom_idx_list[app.selEqu] != 0 && (app.selEqu != app.custom_idx_max - 1 || app.shop_item_list[app.menu_csr] != 69)
										|| app.custom_idx_list[app.selEqu] == 0 && (app.shop_item_list[app.menu_csr] == 69 || chk_have_wep_slot(app, app.have_item_list[app.itemIdx], item_dat_tbl[app.shop_item_list[app.menu_csr]][1]))) ix = 1;
								}
								
								if (app.mnuMax > 0 && ix == 0)
								{
									snd_req_sub(app, 14, 1);
									
									// 文章/資料・付属品
									if (app.shop_item_list[app.menu_csr] == 69)
									{
										app.shop_all_price = 1;
										app.selOpt = 3;
										app.selAsk = 1;
									}
									// 武器・指輪・防具強化
									else
									{
										app.custom_add_exp = 0;
										app.custom_sub_exp = 0;
										app.shop_all_price = 1;
										app.selOpt = 1;
										app.selAsk = 0;
										app.sftKeyChg2 = 0;
										
										// Item ids of 100 and up read scr_hensu directly from an
										// offset of 1694. Lower ids take the high byte of the
										// entry at 1699+id as a signed byte.
										if (app.have_item_list[app.itemIdx] >= 100)
											ix2 = app.scr_hensu[1694 + (app.have_item_list[app.itemIdx] - 100)];
										else ix2 = (sbyte)(app.scr_hensu[1699 + app.have_item_list[app.itemIdx]] >> 8 & 255);
										
										// Lv0武器・防具
										if (app.custom_idx_list[app.selEqu] == 9999)
										{
											app.custom_base_lv = (short)get_wep_param(app, ix2, 1);
											app.custom_add_lv = 0;
											app.custom_base_exp = get_wep_param(app, ix2, 0);
											up = get_have_wep_next_exp(app, app.have_item_list[app.itemIdx]);
										}
										// 追加強化
										else
										{
											up = 100;
											app.custom_base_lv = 0;
											app.custom_base_exp = 0;
											
											to = item_dat_tbl[app.shop_item_list[app.menu_csr]][1] - 1;
											// Example: if a is 5 (odd), the 70% low roll gives
											// 1..3 steps and the high roll gives 4..5. If a is 4
											// (even), the low roll gives 1..2 and the high roll
											// gives 3..4. Each result is multiplied by the step
											// size.
											a = wep_custom_per_tbl[to, 0] / wep_custom_per_tbl[to, 1];
											
											// 低レベル
											if (srnd(app) % 100 < 70)
											{
												// 偶数
												if ((a & 1) == 0) app.custom_add_lv = (short)((srnd(app) % (a / 2) + 1) * wep_custom_per_tbl[to, 1]);
												// 奇数
												else app.custom_add_lv = (short)((srnd(app) % (a / 2 + 1) + 1) * wep_custom_per_tbl[to, 1]);
											}
											// 高レベル
											else
											{
												// 偶数
												if ((a & 1) == 0) app.custom_add_lv = (short)((srnd(app) % (a / 2) + 1 + a / 2) * wep_custom_per_tbl[to, 1]);
												// 奇数
												else app.custom_add_lv = (short)((srnd(app) % (a / 2) + 1 + (a / 2 + 1)) * wep_custom_per_tbl[to, 1]);
											}
											
											// The fixed up of 100 and the cap of 100 below apply
											// to this bonus path. The 9999 path instead looks up
											// each level's requirement and caps at 999.
											app.selOpt = 5;
										}
										
										app.custom_add_exp += item_dat_tbl[app.shop_item_list[app.menu_csr]][2];
										
										while (true)
										{
											// Spends exp one level at a time. For example, base 0,
											// add 250 and a fixed up of 100 give two levels,
											// sub_exp 200 and 50 left over. The 999 bound stops
											// the loop at the level cap.
											if (app.custom_base_exp + app.custom_add_exp - app.custom_sub_exp >= up && app.custom_base_lv + app.custom_add_lv < 999)
											{
												app.custom_sub_exp += up;
												app.custom_add_lv++;
												if (app.custom_idx_list[app.selEqu] == 9999) up = get_have_wep_next_exp(app, (app.have_item_list[app.itemIdx]), app.custom_add_lv);
											}
											else break;
										}
										
										// Holds the owned count of the chosen material and is
										// forced to 1 once the preview reaches its cap.
										app.shop_buy_num_list[0] = (sbyte)get_have_item_num(app, app.shop_item_list[app.menu_csr], 0);
										
										// Lv0武器・防具
										if (app.custom_idx_list[app.selEqu] == 9999)
										{
											if (app.custom_base_lv + app.custom_add_lv >= 999) app.shop_buy_num_list[0] = 1;
											// In max mode, one material at a time is added until
											// either the owned count or level 999 is reached, and
											// the exp is converted after each addition exactly as
											// in the + handling of state 1.
											if (app.max_use_mode != 0)
											{
												up = get_have_wep_next_exp(app, (app.have_item_list[app.itemIdx]), app.custom_add_lv);
												
												while (true)
												{
													if (get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) > app.shop_all_price && app.custom_base_lv + app.custom_add_lv < 999)
													{
														app.shop_all_price++;
														app.custom_add_exp += item_dat_tbl[app.shop_item_list[app.menu_csr]][2];
														
														while (true)
														{
															if (app.custom_base_exp + app.custom_add_exp - app.custom_sub_exp >= up && app.custom_base_lv + app.custom_add_lv < 999)
															{
																app.custom_sub_exp += up;
																app.custom_add_lv++;
																up = get_have_wep_next_exp(app, (app.have_item_list[app.itemIdx]), app.custom_add_lv);
															}
															else break;
														}
													}
													else break;
												}
											}
										}
										// 追加強化
										else if (app.custom_base_lv + app.custom_add_lv >= 100) app.shop_buy_num_list[0] = 1;
									}
								}
							}
						}
						// フォーカス変更
						else if (app.show_equ_sel == 0)
						{
							if (to != app.menu_csr)
							{
								// メニューオープン
								if (app.mnuMax > 0)
								{
									app.show_equ_sel = 1;
									
									// ﾄﾞﾗｯｸﾞ
									drag_button_init(0, 1, 376, 88, app.mnuMax, 5, 1, app.menu_idx_start);
									
									// MAXチェック
									if (app.selEqu == 0 && chk_wep_lv_max(app, app.have_item_list[app.itemIdx], 1))
									{
										app.show_equ_sel = 0;
										gousei_error = 1;
									}
								}
							}
							else
							{
								to = app.selEqu;
								app.selEqu = sel_ctrl(app);
								
								// パネルの変更がある場合
								if (to != app.selEqu)
								{
									app.menu_csr = 0;
									app.menu_idx_start = 0;
									
									b = 2;
									if (app.selEqu == 0) b = 0;
									else if (app.selEqu == app.custom_idx_max - 1) b = 1;
									custom_item_list_set(app, b);
									
									// ﾄﾞﾗｯｸﾞ
									drag_button_init(0, 1, 376, 88, app.mnuMax, 5, 1, app.menu_idx_start);
									
									// システム
									if (app.selEqu == 0)
									{
										app.sftKeyChg2 = KEY_DIR_0;
										app.max_use_mode = 0;
									}
									else app.sftKeyChg2 = 0;
								}
							}
						}
						// メニュー選択
						else
						{
							a = app.itemIdx;
							b = app.itemIdxSta;
							app.itemIdx = app.menu_csr;
							app.itemIdxSta = app.menu_idx_start;
							
							item_csr_ctrl(app, 5, app.mnuMax, 1);
							
							app.menu_csr = app.itemIdx;
							app.menu_idx_start = app.itemIdxSta;
							
							app.itemIdx = a;
							app.itemIdxSta = b;
							
							// ドラッグボタン
							drag_button_idx_chk(0, app.menu_idx_start);
						}
					}
				}
				
				// Lv上限武器・防具
				if (gousei_error != 0)
				{
					// A nonzero dialogFlg skips all of the panel input above until the dialog is
					// cleared.
					app.dialogFlg = 2;
					
					if (japan) dialog(app, "これ以上強化できません！");
					else dialog(app, "Cannot upgrade any further!");
				}
			}
		}
		else
		{
			// 武器・指輪・防具強化
			if (app.selOpt == 1)
			{
				// はい/いいえ
				if ((app.joyCnt & 1225L) == 0)
				{
					// A touch on the already chosen answer, or any touch while touch_mode is set,
					// counts as confirming through key_def 1.
					if ((app.joyTrg & 12288L) != 0)
					{
						a = get_sc_key_idx(app.joyTrg & 12288L);
						
						if (app.selAsk != a)
						{
							app.selAsk = a;
							
							if (touch_mode == 0) snd_req_sub(app, KEY_DIR_1, 1);
							else key_def = 1;
						}
						else key_def = 1;
					}
					else if ((app.joyCnt & 49152L) != 0)
					{
						// Held buttons give key_def 2 or 3 through get_sc_key_idx. These act as +
						// and - below.
						key_def = get_sc_key_idx(app.joyCnt & 49152L);
					}
				}
				
				// 決定
				if ((app.joyTrg & _KEY_DIR_SELECT) != 0 || key_def == 1)
				{
					snd_req_sub(app, 14, 1);
					
					// はい
					if (app.selAsk == 0)
					{
						app.selOpt = 2;
						// Only a yes answer reaches custom_end. A no answer returns to browsing
						// with the preview discarded.
						custom_end(app, 0);
					}
					// いいえ
					else app.selOpt = 0;
				}
				else if ((app.joyTrg & 192L) != 0)
				{
					snd_req_sub(app, KEY_DIR_1, 1);
					// Flips the answer between 0 and 1.
					app.selAsk = app.selAsk + 1 & 1;
				}
				else
				{
					ix = 100;
					up = 100;
					
					// Lv0武器・防具
					if (app.custom_idx_list[app.selEqu] == 9999)
					{
						ix = 999;
						up = get_have_wep_next_exp(app, (app.have_item_list[app.itemIdx]), app.custom_add_lv);
					}
					
					// +
					if (key_def == 2 || (app.joyCnt & 1L) != 0)
					{
						// Adds a material only while the player owns more than the current count
						// and the total level is below the cap in ix.
						if (get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) > app.shop_all_price && app.custom_base_lv + app.custom_add_lv < ix)
						{
							snd_req_sub(app, 14, 1);
							app.shop_all_price++;
							app.custom_add_exp += item_dat_tbl[app.shop_item_list[app.menu_csr]][2];
							
							while (true)
							{
								if (app.custom_base_exp + app.custom_add_exp - app.custom_sub_exp >= up && app.custom_base_lv + app.custom_add_lv < 999)
								{
									app.custom_sub_exp += up;
									app.custom_add_lv++;
									if (app.custom_idx_list[app.selEqu] == 9999) up = get_have_wep_next_exp(app, (app.have_item_list[app.itemIdx]), app.custom_add_lv);
								}
								else break;
							}
						}
					}
					// -
					else if (key_def == 3 || (app.joyCnt & 8L) != 0)
					{
						if (app.shop_all_price > 1)
						{
							snd_req_sub(app, 14, 1);
							app.shop_all_price--;
							app.custom_add_exp -= item_dat_tbl[app.shop_item_list[app.menu_csr]][2];
							
							while (true)
							{
								// Undoes level-ups while more exp has been spent than exists. For
								// 9999 entries, up is looked up for the level being returned to,
								// which matches the amount the + loop subtracted when it left that
								// level.
								if (app.custom_sub_exp > app.custom_base_exp + app.custom_add_exp)
								{
									app.custom_add_lv--;
									if (app.custom_idx_list[app.selEqu] == 9999) up = get_have_wep_next_exp(app, (app.have_item_list[app.itemIdx]), app.custom_add_lv);
									app.custom_sub_exp -= up;
								}
								else break;
							}
						}
					}
				}
			}
			// 文章/資料・付属品
			else if (app.selOpt == 3 || app.selOpt == 5)
			{
				// はい/いいえ
				if ((app.joyCnt & 1225L) == 0 && (app.joyTrg & 12288L) != 0)
				{
					a = get_sc_key_idx(app.joyTrg & 12288L);
					
					if (app.selAsk != a)
					{
						app.selAsk = a;
						
						if (touch_mode == 0) snd_req_sub(app, KEY_DIR_1, 1);
						else key_def = 1;
					}
					else key_def = 1;
				}
				
				// 決定
				if ((app.joyTrg & _KEY_DIR_SELECT) != 0 || key_def == 1)
				{
					snd_req_sub(app, 14, 1);
					
					// 文章/資料
					if (app.selOpt == 3)
					{
						// はい
						if (app.selAsk == 0)
						{
							app.selOpt = 4;
							custom_end(app, 1);
						}
						// いいえ
						else app.selOpt = 0;
					}
					// 付属品
					else
					{
						// はい
						if (app.selAsk == 0)
						{
							app.selOpt = 6;
							custom_end(app, 0);
						}
						// いいえ
						else app.selOpt = 0;
					}
				}
				else if ((app.joyTrg & 192L) != 0)
				{
					snd_req_sub(app, KEY_DIR_1, 1);
					app.selAsk = app.selAsk + 1 & 1;
				}
			}
			// メニュー
			else if ((app.joyTrg & 5120L) != 0)
			{
				// Reached only for states other than 1, 3 and 5, meaning after custom_end has set
				// 2, 4 or 6. The trigger returns to browsing.
				snd_req_sub(app, 14, 1);
				app.selOpt = 0;
				app.selItm = 0;
			}
			
			// システム
			if (app.selEqu == 0 && app.selOpt == 0)
			{
				// Restores the panel 0 soft key from max_use_mode, because it is cleared while
				// asking for a quantity.
				if (app.max_use_mode == 0) app.sftKeyChg2 = KEY_DIR_0;
				else app.sftKeyChg2 = KEY_DIR_1;
			}
		}
	}
}
