/*
 * Drives the weapon customization sub-menu and opens the character status menu.
 * menu_custom_sub_draw draws the held weapon at app.itemIdx, one row per custom slot, the item
 * list or a notice, a description, and a dialog chosen by app.selOpt. menu_custom_sub_ret steps
 * back from a dialog, from the item list, or out of the sub-menu. custom_end writes the new level,
 * experience or effect through set_wep_param, passes the used item to item_chk, rebuilds
 * custom_idx_list and drops used-up items from shop_item_list. menu_stat_init and menu_stat_ctrl
 * pick a character and hand over to the status screen, all through fields shared on the GameLib
 * object.
 */
using System;


public partial class gameSystem
{
	/// <summary>
	/// Effect texts indexed by effect id minus one (see the slot description and the confirm
	/// dialog); the e_ arrays are the English versions chosen when japan is false.
	/// </summary>
	string[] add_para_str;
	string[] add_para_name;
	string[] e_add_para_str;
	string[] e_add_para_name;

	//----------------------------
	// カスタマイズ武器
	void menu_custom_sub_draw(GameLib app){
		int idx,i,j,w;
		int pow = 0;
		int ws;
		int x;
		int y;
		int p;
		// Weapon ids of 100 and up read pow and ws from two separate scr_hensu entries; lower ids
		// unpack one value, whose low byte as a signed byte plus 70 gives pow and whose high byte
		// gives ws. Example: 0x03FE gives pow -2 + 70 = 68 and ws 3.
		if(app.have_item_list[app.itemIdx] >= 100){
			pow = app.scr_hensu[514 + app.have_item_list[app.itemIdx] - 100];
			ws  = app.scr_hensu[1694 + app.have_item_list[app.itemIdx] - 100];
		}else{
			pow = (sbyte)(app.scr_hensu[1699 + app.have_item_list[app.itemIdx]] & 0xff) + 70;
			ws  = (sbyte)(app.scr_hensu[1699 + app.have_item_list[app.itemIdx]]>>8 & 0xff);
		}
		
		// A negative icon index means no icon is drawn.
		idx = get_item_icon(pow);
		if(idx >= 0){
			draw_ptn_sub2(app, idx, 354, -screen_ofy + 9, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
		}
		//--
		__setColor(app, 0x00ffffff);
		//--
		wep_name_draw(app,app.have_item_list[app.itemIdx],398,-screen_ofy + 13,0,0);
		
		//--
			draw_ptn_sub(app, 197, 688, (-screen_ofy + KEY_DIR_5) - 1, 84, 84,0);
			draw_kazu_img(app, get_have_wep_atk(app,(int)app.have_item_list[app.itemIdx],1),1,772,-screen_ofy + KEY_DIR_5,0,0);
			draw_ptn_sub(app, 151, 786, -screen_ofy + KEY_DIR_5, KEY_DIR_MENU, KEY_DIR_MENU, 0);
			draw_kazu_img(app, get_have_wep_atk(app,(int)app.have_item_list[app.itemIdx],2),1,842,-screen_ofy + KEY_DIR_5,0,0);
		window_draw3(app,0,88,960,72,8);
		draw_ptn_sub2f(app, 434, 476, 160, 1f, 480f / get_ptn_height(app, 434), 0, 0x64, 0x64, 0, 0, 0, 0, 0, 0);
		
		
		
		// Slot rows share x 84 and step down 88 pixels from 171, so slot 0 is at 171 and slot 1 at
		// 259.
		y = 0x54;
		for(i = 0;i < (int)app.custom_idx_max;i++){
			j = 171 + i * 88;
			
			// Frame flags: slot 0 and the other slots use different bases, the selected slot swaps
			// in 0x4200 or 0x4008, and bit 0x10000 is added while the item list has focus or
			// selOpt is 2, 4 or 6.
			if(i == 0){
				w = SYS_KEY_BUTTON_OFF;
			}else{
				w = 8;
			}
			
			p = 0;
			__setColor(app, 0x00ffffff);
			if(i == app.selEqu){
				if(i == 0){
					w = 0x4200;
				}else{
					w = 0x4008;
				}
				if(((int)app.show_equ_sel != 0) || (app.selOpt == 2) || (app.selOpt == 4) || (app.selOpt == 6))
				{
					w|= 0x10000;
				}
				__setColor(app, 0x00ffff00);
				setHutiColor(app,0);
				p |= 4;
			}
			// The row gets touch id 12 + i only while no dialog is open; otherwise 0 disables it.
			draw_win_cur_area(app, y, j, 0x178, 0x54, w, ((((int)app.selOpt == 0) && ((int)app.dialogFlg == 0))) ? 12 + i : 0);
			// The 9999 row shows weapon level (param 1) and an experience gauge (param 0) against
			// the next-level requirement; at level 999 and above the numbers become dashes and the
			// gauge is drawn as 0 of 1.
			if(app.custom_idx_list[i] == 9999){
				idx = get_item_icon(pow);
				if(idx >= 0){
					draw_ptn_sub2(app, (int)idx, y + 0x1b, j + 9, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
				}
				p = get_wep_param(app,ws,1);
				if(p > 0){
					draw_ptn_sub(app, 151, (y + 0x76) - 42, j + 0x11, 46, 46, 0);
					draw_kazu(app,p,1,y + 118,j + 0x11);
				}
				if(p < 0x3e7){
					p = get_wep_param(app,ws,0);
					wep_exp_gage_draw(app,p,get_have_wep_next_exp(app,(int)app.have_item_list[app.itemIdx]),(y + 150),j + 0x12,0);
					draw_kazu_img(app, p,1,(y + 340) - 56,j + 0x11,0,0);
					draw_ptn_sub(app, 153, (y + 340) - 42, j + 0x11, 46, 46, 0);
					draw_kazu_img(app, get_have_wep_next_exp(app,(int)app.have_item_list[app.itemIdx]),1,(y + 340),j + 0x11,0,0);
				}else{
					wep_exp_gage_draw(app, 0,1,(y + 150),j + 0x12,0);
					minus_draw(app,(y + 340) - 56,j + 0x11,3,0,0);
					draw_ptn_sub(app, 153, (y + 340) - 42, j + 0x11, 46, 46, 0);
					minus_draw(app,y + 340,j + 0x11,3,0,0);
				}
				__setColor(app, 0x00ffffff);
				setHutiColor(app,0);
				if(japan){
					drawString_sub(app,"攻撃力+" + get_have_wep_atk(app,(int)app.have_item_list[app.itemIdx],2),(y + 188), j + 46, 5);
				}else{
					drawString_sub(app,"Attack Power + " + get_have_wep_atk(app,(int)app.have_item_list[app.itemIdx],2),(y + 188), j + 46, 5);
				}
			}else if(app.custom_idx_list[i] == 0){
				__setColor(app, 0x00ffffff);
				setHutiColor(app,0);
				if(japan){
					drawString_sub(app,"空き",(y + 188),j + 30, 5);
				}else{
					drawString_sub(app,"Empty",(y + 188),j + 30, 5);
				}
			}else{
				// An effect slot reads its level from param 2 + (slot - 1), so slot 1 uses param
				// 2. The caption depends on the effect id: 11–14 show an occur rate, 5–10 a cause
				// rate, and other ids an increase rate.
				draw_ptn_sub(app, para_icon_tbl[(int)app.custom_idx_list[i] - 1], y + 34, (j + 9) + 0xd, 120, 120, 0);
				p = get_wep_param(app,ws,2 + (i - 1));
				draw_ptn_sub(app, 151, (y + 118) - 42, (j + 17) + 18, 46, 46,0);
				draw_kazu(app,(int)p,1,y + 118,(j + 17) + 18);
				__setColor(app, 0x00ffffff);
				setHutiColor(app,0);
				if((int)app.custom_idx_list[i] >= 11 && (int)app.custom_idx_list[i] <= 14){
					if(japan){
						drawString_sub(app,"発生確率 " + get_wep_param(app,ws,2 + (i - 1)) + "％",((y + 188) + 50), j + 46 - 15, 5);
					}else{
						drawString_sub(app,"Occur Rate " + get_wep_param(app,ws,2 + (i - 1)) + "％",((y + 188) + 66), j + 31, 5);
					}
				}else if(app.custom_idx_list[i] >= 5 && app.custom_idx_list[i] <= 10){
					if(japan){
						drawString_sub(app,"付与確率 " + get_wep_param(app,ws,2 + (i - 1)) + "％",((y + 188) + 50), j + 46 - 15, 5);
					}else{
						drawString_sub(app,"Cause Rate " + get_wep_param(app,ws,2 + (i - 1)) + "％",((y + 188) + 66), j + 31, 5);
					}
				}else{
					if(japan){
						drawString_sub(app,"増加率 " + get_wep_param(app,ws,2 + (i - 1)) + "％",((y + 188) + 50), j + 46 - 15, 5);
					}else{
						drawString_sub(app,"Increase Rate " + get_wep_param(app,ws,2 + (i - 1)) + "％",((y + 188) + 66), j + 31, 5);
					}
				}
			}
		}
		// Drag scrolling is registered only when the list has entries and no dialog is open.
		if(app.mnuMax > 0 && app.selOpt  == 0){
			drag_area_set(0, 498, 0x79, 376, 570, 0, 50, 5, 1, 376, 88,0, 94);
		}
		// j becomes the cursor mode for item_list_draw: -1 while the list has focus with no
		// dialog, otherwise -2.
		j = -1;
		if(((int)app.show_equ_sel == 0) || (app.selOpt !=0)){
			j = -2;
		}
		// Items can only be applied to slot 0 or the last slot. Example: with custom_idx_max 3
		// (level row, one effect, one empty), slots 0 and 2 show the list and slot 1 shows the
		// fixed-parameter notice.
		if(((int)app.selEqu == 0) || ((int)app.selEqu == (int)app.custom_idx_max - 1)){
			if(japan){
				item_list_draw(app, 498, 171, 376, 88, 0, 94, app.shop_item_list, item_nam_tbl, ref app.menu_idx_start, 5, app.mnuMax, 1, app.menu_csr, j, 6, -1);
			}else{
				item_list_draw(app, 498, 171, 376, 88, 0, 94, app.shop_item_list, e_item_nam_tbl, ref app.menu_idx_start, 5, app.mnuMax, 1, app.menu_csr, j, 6, -1);
			}
		}else{
			__setColor(app, 0x000000);
			if(japan){
				drawStringCenter("固定パラメータは加工できません。",704,400);
			}else{
				drawStringCenter("Fixed parameters cannot be upgraded.",704,400);
			}
		}
		
		// The scrollbar range is (mnuMax - 4) rows of 94 pixels, clamped at 0, and the thumb sits
		// at menu_idx_start * 94.
		j = app.mnuMax - 4;
		if(j < 0){
			j = 0;
		}
		draw_item_bar_analog(app, 910,216,364,j * 94,94,app.menu_idx_start * 94);
		
		__setColor(app, 0x00ffffff);
		// With slot focus the selected slot is described; otherwise the highlighted item is, using
		// lines idx*2 and idx*2+1 of the description table, only for item ids 0 to 69.
		if((int)app.show_equ_sel == 0){
			idx = app.custom_idx_list[app.selEqu];
			if(idx == 0){
				if(japan){
					drawStringCenter("任意の効果を付与できます。",480,95);
				}else{
					drawStringCenter("Can cause effect at random.",480,95);
				}
			}else if(idx == 9999){
				if(japan){
					drawStringCenter("攻撃力を成長させます。",480,95);
				}else{
					drawStringCenter("Increases attack power.",480,95);
				}
			}else{
				if(japan){
					drawStringCenter(add_para_str[(int)idx - 1],480,95);
				}else{
					drawStringCenter(e_add_para_str[(int)idx - 1],480,95);
				}
			}
		}else{
			idx = app.shop_item_list[app.menu_csr];
			if((int)idx >= 0 && (int)idx < 70){
				if(japan){
					drawStringCenter(item_setumei_tbl[(int)idx << 1],480,95);
					drawStringCenter(item_setumei_tbl[((int)idx << 1) + 1],480,125);
				}else{
					drawStringCenter(e_item_setumei_tbl[(int)idx << 1],480,95);
					drawStringCenter(e_item_setumei_tbl[((int)idx << 1) + 1],480,125);
				}
			}
		}
		// selOpt 3 and 5 are remove and add confirmations, 4 and 6 their results; 1 asks how many
		// to use and 2 reports the upgrade, and these two also draw the preview panel below.
		if((int)app.selOpt != 0){
			if((int)app.selOpt > 2){
				window_draw3(app, 80, 0xcb,0x320,0xea,8);
				__setColor(app, 0xffffff);
				if(((int)app.selOpt == 3) || ((int)app.selOpt == 5)){
					if((int)app.selOpt == 3){
						if(japan){
							drawStringCenter("付与している効果を削除しますか？",480,236);
						}else{
							drawStringCenter("Remove the current effect?",480,236);
						}
					}else if(japan){
						// The effect name comes from column 1 of the highlighted item's
						// item_dat_tbl row, minus one.
						drawStringCenter(String.Format("{0}の効果を付与しますか？",add_para_name[(int)item_dat_tbl[app.shop_item_list[app.menu_csr]][1] - 1]),480,236);
					}else{
						drawStringCenter(String.Format("Add {0} as the effect?",e_add_para_name[(int)item_dat_tbl[app.shop_item_list[app.menu_csr]][1] - 1]),480,236);
					}
					// Two yes/no buttons. The one matching selAsk takes its colour value from
					// icade_col_par_get when sys_save[31] is nonzero; otherwise both use 100.
					for(i = 0;i < 2;i++){
						p = 100;
						if(((int)i == app.selAsk) && (app.sys_save[31] != 0)){
							p = icade_col_par_get();
						}
						draw_menu_icon_button(app, 283 + i, 280 + (1 - i) * 300, 308, 100,12 + i,100,p,0,0,0,0);
					}
				}else if(((int)app.selOpt == 4) || ((int)app.selOpt == 6)){
					if((int)app.selOpt == 4){
						if(japan){
							drawStringCenter("削除しました。",480,307);
						}else{
							drawStringCenter("Removed.",480,307);
						}
					}else{
						// Levels below 10 print as one digit from num_str_large; larger ones split
						// into tens and units, for example 23 into entries 2 and 3.
						if((int)app.custom_add_lv < 10){
							if(japan){
								drawStringCenter(String.Format("{0}＋{1}が付与されました。",add_para_name[(int)item_dat_tbl[app.selItm][1] - 1],num_str_large[(int)app.custom_add_lv]),480,307);
							}else{
								drawStringCenter(String.Format("{0} + {1} added.",e_add_para_name[(int)item_dat_tbl[app.selItm][1] - 1],e_num_str_large[(int)app.custom_add_lv]),480,307);
							}
						}else if(japan){
							drawStringCenter(String.Format("{0}＋{1}{2}が付与されました。",add_para_name[(int)item_dat_tbl[app.selItm][1] - 1],num_str_large[app.custom_add_lv / 10],num_str_large[app.custom_add_lv % 10]),480,307);
						}else{
							drawStringCenter(String.Format("{0} + {1}{2} added.",e_add_para_name[(int)item_dat_tbl[app.selItm][1] - 1],e_num_str_large[app.custom_add_lv / 10],e_num_str_large[app.custom_add_lv % 10]),480,307);
						}
					}
					// The prompt frame cycles through 5 images, advancing every 4 ticks of sysTim.
					draw_ptn(app, 279, 790, 361 + app.sysTim / 4 % 5);
					// The whole screen is registered as the key area for dismissing the message.
					sys_key_req(0xc, -screen_ofx, -screen_ofy, screen_width, screen_height,1,2);
				}
			}else{
				window_draw3(app, 80, 140, 0x320, 284, 8);
				__setColor(app, 0x00ffffff);
				if((int)app.selOpt == 1){
					// shop_buy_num_list[0] is the count offered; up/down arrows and their touch
					// areas appear only when it exceeds 1.
					i = (int)app.shop_buy_num_list[0];
					if(i == 1){
						if(japan){
							drawStringCenter("１つ使用しますか?",480,156);
						}else{
							drawStringCenter("Use 1?",480,156);
						}
					}else if(japan){
						drawStringCenter("いくつ使用しますか?",480,156);
					}else{
						drawStringCenter("Use how many?",480,156);
					}
					if(japan){
						drawStringCenter("現在所持数：",462,378);
					}else{
						drawStringCenter("Stock: ",462,378);
					}
					draw_kazu_img(app, (int)i,1,555,382,0,2);
					draw_kazu_img(app, (int)app.shop_all_price,1,486,262,0,4);
					if((int)i > 1){
						draw_ptn(app, 276, 541, 220 - (app.sysTim / 4 & 1) * 5);
						draw_ptn(app, 277, 541, 298 + (app.sysTim / 4 & 1) * 5);
						sys_key_req(14, 491, 200, 120, 70,1,2);
						sys_key_req(KEY_DIR_3, 491, 298, 120, 70,1,2);
					}
					for(i = 0;i < 2;i++){
						p = 100;
						if(((int)i == app.selAsk) && (app.sys_save[31] != 0)){
							p = icade_col_par_get();
						}
						draw_menu_icon_button(app, 283 + i, 164 + (1 - i) * 538, 238, 100,12 + i,100,p,0,0,0,0);
					}
				}else{
					if(japan){
						drawStringCenter("強化しました。",480,262);
					}else{
						drawStringCenter("Upgraded!",480,262);
					}
					draw_ptn(app, 279,790,348 + app.sysTim / 4 % 5);
					sys_key_req(KEY_DIR_0, -screen_ofx, -screen_ofy, screen_width, screen_height,1,2);
				}
				// The preview panel is drawn only for the level row (0x270f is 9999).
				x = 292;
				y = 501;
				__setColor(app, 0x00ffffff);
				window_draw3(app, x, y, 0x178, 84, 0x2000);
				if((int)app.custom_idx_list[app.selEqu] == 0x270f){
					idx = (int)get_item_icon((int)pow);
					if((int)idx >= 0){
						draw_ptn_sub2(app, (int)idx, (x + 27), y + 9, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
					}
					// In the use dialog the panel previews custom_base_lv + custom_add_lv, and j =
					// custom_add_lv is passed to the next-exp and attack helpers; after the
					// upgrade it reads the stored params with j = 0.
					if((int)app.selOpt == 1){
						p = (int)app.custom_base_lv + (int)app.custom_add_lv;
						j = (int)app.custom_add_lv;
					}else{
						p = get_wep_param(app, (int)ws,1);
						j = 0;
					}
					if((int)p > 0){
						draw_ptn_sub(app,151, (x + 118) - 42, y + 17, 46,46,0);
						draw_kazu(app, (int)p, 1, x + 118, y + 17);
					}
					if((int)p < 999){
						if((int)app.selOpt == 1){
							// Previewed experience is base plus added minus subtracted, matching
							// what custom_end stores.
							p = (int)app.custom_base_exp + (int)app.custom_add_exp - (int)app.custom_sub_exp;
						}else{
							p = (int)get_wep_param(app, (int)ws,0);
						}
						wep_exp_gage_draw(app, (int)p,(int)get_have_wep_next_exp(app, (int)app.have_item_list[app.itemIdx],(int)j),(int)(x + 150),(int)(y + 18),0);
						draw_kazu_img(app, (int)p,1,((x + 340) - 56),y + 17,0,0);
						draw_ptn_sub(app, 153, (x + 340) - 42, y + 17, 46, 46,0);
						draw_kazu_img(app, (int)get_have_wep_next_exp(app, (int)app.have_item_list[app.itemIdx],(int)j),1,(x + 340),y + 17,0,0);
					}else{
						wep_exp_gage_draw(app, 0,1,(int)(x + 150),(int)(y + 18),0);
						minus_draw(app,(x + 340) - 56,y + 17,3,0,0);
						draw_ptn_sub(app, 153, (x + 340) - 42, y + 17, 46, 46,0);
						minus_draw(app,x + 340,y + 17,3,0,0);
					}
					__setColor(app, 0x00ffffff);
					setHutiColor(app,0);
					if(japan){
						drawString_sub(app,"攻撃力+" + get_have_wep_atk(app,(int)app.have_item_list[app.itemIdx],2,j),(x + 188), y + 46, 5);
					}else{
						drawString_sub(app,"Attack Power + " + get_have_wep_atk(app,(int)app.have_item_list[app.itemIdx],2,j),(x + 188), y + 46, 5);
					}
				}
			}
		}
	}
	/// <summary>
	/// Leaves a dialog (selOpt != 0), returns focus from the item list to the slots, or with slot
	/// focus closes the sub-menu and restores the weapon list.
	/// </summary>
	void menu_custom_sub_ret(GameLib app){
		int i;
		if((int)app.selOpt == 0){
			if((int)app.show_equ_sel != 0){
				app.show_equ_sel = 0;
				sel_ctrl_init(app, 0, (int)app.selEqu,(int)app.custom_idx_max);
			}else{
				sel_ctrl_init(app, 1, (int)app.selGrp, (int)app.player_max);
				wep_list_set(app, (int)app.scr_hensu[269 + app.selGrp]);
				// Puts the weapon cursor back on selUse while keeping it inside a 3-row window.
				// Example: 10 weapons, found at index 8 with window start 2: 2 + 3 <= 8 moves the
				// start to 8, then 8 + 3 >= 10 pulls it back to 7. If selUse is not found, itemIdx
				// stays as it is.
				if((int)app.selUse != (int)app.have_item_list[app.itemIdx])
				{
					for(i = 0;i < (int)app.have_item_list_max;i++){
						if((int)app.selUse == (int)app.have_item_list[i]){
							break;
						}
					}
					if(i < (int)app.have_item_list_max){
						app.itemIdx = i;
						if((int)app.itemIdx < (int)app.itemIdxSta){
							app.itemIdxSta = app.itemIdx;
						}else if(((int)app.itemIdxSta + 3) <= (int)app.itemIdx){ //3はitem_list_drawのdsp_max=3
							app.itemIdxSta = app.itemIdx;
							if(((int)app.itemIdxSta + 3) >= (int)app.have_item_list_max){
								app.itemIdxSta = (int)app.have_item_list_max - 3;
							}
						}
					}
				}
				// Clears the sub-menu selection state before kill_menu removes the sub-menu.
				app.selUse = 0;
				app.selEqu = 0;
				app.selAsk = 0;
				app.genCnt = 0;
				app.selOpt = 0;
				app.selItm = 0;
				app.sftKeyChg2 = 0;
				drag_button_init(0,1,656,104,(int)app.have_item_list_max,3,1,(int)app.itemIdxSta); //3はitem_list_draw(,,,,,,,, int dsp_max,,,,,) で指定したdsp_maxと同じ
				kill_menu();
			}
		}else{
			// Closing a dialog on slot 0 sets sftKeyChg2 to 12 or 13 depending on max_use_mode.
			app.selOpt = 0;
			if((int)app.selEqu == 0){
				if(app.max_use_mode == 0){
					app.sftKeyChg2 = 12;
				}else{
					app.sftKeyChg2 = 13;
				}
			}
		}
		
	}
	/// <summary>
	/// mode 0 applies the pending level and experience, mode 1 removes the effect in slot selEqu; k
	/// is the ws value, unpacked the same way as in the draw method.
	/// </summary>
	void custom_end(GameLib app,int mode){
		int i,j,k;
		if((int)app.have_item_list[app.itemIdx] >= 100){
			k = (int)app.scr_hensu[1694 + app.have_item_list[app.itemIdx] - 100];
		}else{
			k = (sbyte)(app.scr_hensu[1699 + app.have_item_list[app.itemIdx]]>>8 & 0xff);
		}
		if(mode == 0){ //習得
			if((int)app.custom_idx_list[app.selEqu] == 0x270f){
				// The level row caps at 999, where experience is cleared. Its level goes to param
				// 1 and experience to param 0, and scr_hensu[1078] keeps the highest level
				// reached, calling trophy_data_chk whenever it rises.
				if((int)app.custom_base_lv + (int)app.custom_add_lv >= 999){
					app.custom_base_exp = 0;
					app.custom_add_exp = 0;
					app.custom_sub_exp = 0;
				}
				set_wep_param(app, (int)k, 1,(int)app.custom_base_lv + (int)app.custom_add_lv);
				set_wep_param(app, (int)k, 0,(int)app.custom_base_exp + (int)app.custom_add_exp - (int)app.custom_sub_exp);
				if((int)app.scr_hensu[1078] < (int)app.custom_base_lv + (int)app.custom_add_lv){
					app.scr_hensu[1078] = (short)((int)app.custom_base_lv + (int)app.custom_add_lv);
					trophy_data_chk(app, 1078);
				}
			}else{
				// Effect slots clear experience at level 100. Their params lie at 2, 6 and 10 plus
				// (slot - 1) for level, experience and effect id, so slot 2 uses params 3, 7 and
				// 11.
				if((int)app.custom_base_lv + (int)app.custom_add_lv >= 100){
					app.custom_base_exp = 0;
					app.custom_add_exp = 0;
					app.custom_sub_exp = 0;
				}
				set_wep_param(app, (int)k, 2 + ((int)app.selEqu - 1),(int)app.custom_base_lv + (int)app.custom_add_lv);
				set_wep_param(app, (int)k, 6 + ((int)app.selEqu - 1),(int)app.custom_base_exp + (int)app.custom_add_exp - (int)app.custom_sub_exp);
				// Filling an empty slot stores the item's effect id. With fewer than 5 slots, the
				// next id param is set to KEY_DIR_5.
				if((int)app.custom_idx_list[app.selEqu] == 0){
					set_wep_param(app, (int)k,10 + ((int)app.selEqu - 1), item_dat_tbl[app.shop_item_list[app.menu_csr]][1]);
					if((int)app.custom_idx_max < 5){
						set_wep_param(app, (int)k,10 + (int)app.selEqu, KEY_DIR_5);
					}
				}
			}
		}else{					//解除
			// Removal zeroes the slot's id, level and experience, and with fewer than 5 slots also
			// the next slot's id.
			if((int)app.custom_idx_max < 5){
				set_wep_param(app, (int)k, 10 + (int)app.selEqu, 0);
			}
			set_wep_param(app, k, 10 + ((int)app.selEqu - 1), 0);
			set_wep_param(app, k, 2 + ((int)app.selEqu - 1), 0);
			set_wep_param(app, k, 6 + ((int)app.selEqu - 1), 0);
		}
		// The used item is recorded in selItm, which the result message reads, and passed to
		// item_chk with shop_all_price copied into item_chk_cnt.
		app.selItm = app.shop_item_list[app.menu_csr];
		app.item_chk_cnt = app.shop_all_price;
		item_chk(app, app.shop_item_list[app.menu_csr], 0);
		
		// Weapons with ids of 100 and up have their stats recomputed through all_stat_add.
		if((int)app.have_item_list[app.itemIdx] >= 100){
			all_stat_add(app, app.have_item_list[app.itemIdx] - 100, 0);
		}
		//パラメータ上書き
		app.custom_idx_max = 0;
		app.custom_idx_list[(int)app.custom_idx_max++] = 0x270f;
		for(i = 0;i < 4;i++){
			j = get_wep_param(app, (int)k,10 + i);
			if(((int)j > 0) && ((int)j != 17)){
				app.custom_idx_list[(int)app.custom_idx_max++] = (short)j;
			}else{
				if((int)j == 0){
					app.custom_idx_list[(int)app.custom_idx_max++] = 0;
				}
				break;
			}
		}
		// The slot cursor is reinitialised because the slot count may have changed.
		sel_ctrl_init(app, 0, app.selEqu, app.custom_idx_max);
		//所持数が"0"の場合リストから削除
		if(get_have_item_num(app, app.shop_item_list[app.menu_csr],0) <= 0){
			for(i = app.menu_csr;i < (int)app.mnuMax - 1;i++){
				app.shop_item_list[i] = app.shop_item_list[i + 1];
			}
			app.mnuMax--;
			if(app.mnuMax < 5){
				if((app.menu_csr > 0) && ((int)app.menu_csr == (int)app.mnuMax)){
					app.menu_csr--;
				}
			}else if((int)app.menu_idx_start + 5 >= (int)app.mnuMax){
				if((int)app.menu_idx_start + 5 != (int)app.mnuMax){
					app.menu_idx_start--;
					app.menu_csr--;
				}
				if((app.menu_csr > 0) && ((int)app.menu_csr >= (int)app.mnuMax))
				{
					app.menu_csr--;
				}
			}
		}
		//---

			if(((int)app.selEqu != 0) || (app.mnuMax == 0) || chk_wep_lv_max(app, (int)app.have_item_list[app.itemIdx],1)){
				app.show_equ_sel = 0;
			}

		drag_button_init(0,1,376,88,(int)app.mnuMax,5,1,(int)app.menu_idx_start); //5はitem_list_drawのdsp_maxと同じ
	}
	//----------------------------
	// ステータス
	void menu_stat_init(GameLib app){
		// The first call turns on character selection and clears bit 0x10 of mnuFlg. The next call
		// builds the status menu for that character's scr_hensu[269 + show_chr] entry and pushes
		// its handlers with add_menu.
		if(app.show_chr_sel == 0){
			app.sftKeyChg = 3;
			app.sftKeyChg2 = 0;
			app.show_chr_sel = 1;
			app.mnuFlg &= ~0x10;
			sel_ctrl_sub_init(app, 1,(int)app.show_chr,(int)app.player_max,1,1);
		}else{
			int o = app.scr_hensu[269 + app.show_chr];
			app.selGrp = 0;
			app.genCnt = 0;
			app.selSys = 0;
			app.sub_cock_draw_cancel_flg = 1;
			menu_stat_img_set(app, (int)o);
			if(japan){
				app.menu_title = "STATUS";}else{app.menu_title = "Status";
			}
			add_menu(new Delegate(menu_stat_ctrl), new Delegate(menu_stat_draw), new Delegate(menu_stat_ret));
		}
		
	}
	void menu_stat_ctrl(GameLib app){
		int i;
		int idx = 0;
		// No input is handled while scr_hensu[305] equals 1.
		if((int)app.scr_hensu[305] != 1){
			// Trigger keys are read only when no key in mask 1225 is held. Bits 12 and 13 pick
			// selSys; pressing the current one, or any one in touch mode, sets idx 1 to open
			// skills. Scroll up and down set idx 2 and 3.
			if((app.joyCnt & 1225) == 0){
				if((app.joyTrg & (0x0001<<12|0x0001<<13)) != 0){
					i = get_sc_key_idx(app.joyTrg & (0x0001<<12|0x0001<<13));
					if(i != (int)app.selSys){
						app.selSys = i;
						if(touch_mode == 0){
							snd_req_sub(app, KEY_DIR_1, 1);
						}else{
							idx = 1;
						}
					}else{
						idx = 1;
					}
				}
				else if((app.joyTrg & _KEY_DIR_SC_UP) != 0){
					idx = 2;
				}else if((app.joyTrg & _KEY_DIR_SC_DN) != 0){
					idx = 3;
				}
			}
			// Character cycling wraps around player_num_get. Example: 3 players, show_chr 0 going
			// back becomes -1, then 2. It returns at once, so skills cannot open in the same
			// frame.
			if((int)app.item_chg_flg == 0){
				if(((app.joyCnt & (0x0001 << 6 | 0x0001 << 7)) != 0) || (idx >= 2))
				{
					if(player_num_get(app) > 1){
						snd_req_sub(app, 13, 1);
						if(((app.joyCnt & (0x0001<<7)) != 0) || (idx == 2)){
							app.show_chr--;
							if((int)app.show_chr < 0){
								app.show_chr += (sbyte)player_num_get(app);
							}
						}else if(((app.joyCnt & (0x0001<<6)) != 0) || (idx == 3)){
							app.show_chr++;
							if((int)app.show_chr >= player_num_get(app)){
								app.show_chr -= (sbyte)player_num_get(app);
							}
						}
						menu_stat_img_set(app, (int)app.scr_hensu[269 + app.show_chr]);
						app.genCnt = 0;
					}
					return;
				}
			}
			// Trigger bit 0x0400 or idx 1 plays a sound and opens the skill screen through
			// menu_stat_skill_init.
			if(((app.joyTrg & 0x0400L) != 0) || (idx == 1)){
				snd_req_sub(app, 14, 1);
				menu_stat_skill_init(app);
			}
		}
		return;
	}
}
