/*
 * Reads and edits weapon data kept in the shared short array app.scr_hensu. Each character has an
 * equipped weapon id (514+chr) and a 1-based parameter block number (1694+chr). Held weapons live
 * in a 100-word list at 1699, where -1 marks an empty entry and every other word packs the block
 * number in its high byte and the weapon id minus 70 in its low byte. Blocks are 8 words each,
 * starting at 1799. Counting and lookup stop at the first -1, so deletions pack the list back
 * together. The file also draws the title background and prepares the save menu.
 */
using UnityEngine;

public partial class gameSystem {

	#region Fields.
	/// <summary>
	/// Icon sprite numbers for option slots. wep_option_draw reads entry type-1, so slot types 1 to
	/// 40 map onto these 40 entries.
	/// </summary>
	private int[] para_icon_tbl = new int[] {
		35, 42, 47, 49, 50, 51, 52, 75, 77, 78,
		79, 89, 92, 95, 97, 105, 107, 109, 117, 118,
		119, 124, 128, 131, 132, 133, 143, 146, 149, 152,
		153, 154, 157, 159, 160, 161, 171, 174, 176, 185
	};
	#endregion


	private void set_wep_param(GameLib app, int param_idx, int mode, int value) {
		int seek;
		seek = param_idx - 1;
		if (seek >= 0) {
			// Block n starts at 1799 + (n-1)*8, directly after the list's last word at 1798.
			// param_idx 1 covers words 1799 to 1806, and param_idx 0 or below writes nothing.
			seek = 1799 + seek*8;
			switch (mode) {
			// 破壊耐久度設定 .
			case 0:
				app.scr_hensu[seek + 0] = (short)value;
				break;
			// 最大破壊耐久度設定 .
			case 1:
				app.scr_hensu[seek + 0 + 1] = (short)value;
				break;

			// ショット回数設定 .
			case 2: {
					// Modes 2 to 5 and the even slot modes replace only the high byte and keep the
					// low byte. Only the low 8 bits of value are used. Example: word 0x1234 with
					// value 5 becomes 0x0534.
					int work = (sbyte)(app.scr_hensu[seek + 2]&0xff);
					app.scr_hensu[seek + 2] = (short)((value&0xff)<<8|work&0xff);
				}
				break;
			// ショット回数設定下位 .
			case 6: {
					// The paired low-byte modes keep the high byte instead. Example: word 0x1234
					// with value 5 becomes 0x1205.
					int work = (sbyte)(app.scr_hensu[seek + 2]>>8&0xff);
					app.scr_hensu[seek + 2] = (short)((work&0xff)<<8|value&0xff);
				}
				break;
			// スロット設定 .
			case 3: {
					int work = (sbyte)(app.scr_hensu[seek + 3]&0xff);
					app.scr_hensu[seek + 3] = (short)((value&0xff)<<8|work&0xff);
				}
				break;
			// スロット設定下位 .
			case 7:
				{
					int work = (sbyte)(app.scr_hensu[seek + 3]>>8&0xff);
					app.scr_hensu[seek + 3] = (short)((work&0xff)<<8|value&0xff);
				}
				break;
			// ボーナス武器設定 .
			case 4: {
					int work = (sbyte)(app.scr_hensu[seek + 4]&0xff);
					app.scr_hensu[seek + 4] = (short)((value&0xff)<<8|work&0xff);
				}
				break;
			// ボーナス武器設定下位 .
			case 8: {
					int work = (sbyte)(app.scr_hensu[seek + 4]>>8&0xff);
					app.scr_hensu[seek + 4] = (short)((work&0xff)<<8|value&0xff);
				}
				break;
			// ボーナスパーツ設定 .
			case 5:
				{
					int work = (sbyte)(app.scr_hensu[seek + 5]&0xff);
					app.scr_hensu[seek + 5] = (short)((value&0xff)<<8|work&0xff);
				}
				break;
			// ボーナスパーツ設定下位 .
			case 9:
				{
					int work = (sbyte)(app.scr_hensu[seek + 5]>>8&0xff);
					app.scr_hensu[seek + 5] = (short)((work&0xff)<<8|value&0xff);
				}
				break;
			// スロット1 .
			case 10:
				{
					int work = (sbyte)(app.scr_hensu[seek + 6]&0xff);
					app.scr_hensu[seek + 6] = (short)((value&0xff)<<8|work&0xff);
				}
				break;
			// スロット1下位 .
			case 11:
				{
					int work = (sbyte)(app.scr_hensu[seek + 6]>>8&0xff);
					app.scr_hensu[seek + 6] = (short)((work&0xff)<<8|value&0xff);
				}
				break;
			// スロット2 .
			case 12:
				{
					int work = (sbyte)(app.scr_hensu[seek + 7]&0xff);
					app.scr_hensu[seek + 7] = (short)((value&0xff)<<8|work&0xff);
				}
				break;
			// スロット2下位 .
			case 13:
				{
					int work = (sbyte)(app.scr_hensu[seek + 7]>>8&0xff);
					app.scr_hensu[seek + 7] = (short)((work&0xff)<<8|value&0xff);
				}
				break;

			}
		}
	}

	// 装備中の武器の攻撃力を取得 .
	private int get_equ_wep_atk(GameLib app, int chr, int mode) {
		int work;
		int wep;
		int wep_param;
		work = 0;
		// Ids 70 to 149 are weapons. Mode 1 gives the base table value, mode 2 the block value
		// only, mode 3 both, and mode 0 both plus four per-character terms. Example: base 30 and
		// block 12 give 30, 12, 42, and 42 plus the terms.
		wep = app.scr_hensu[514 + chr];
		if (wep >= 70 && wep < (70 + 80)) {
			// 武器の基本攻撃力 .
			if (mode != 2) {
				work += wep_str_tbl[wep - 70];
			}
			// 武器パラメータの攻撃力 .
			if (app.scr_hensu[1694 + chr] > 0 && mode != 1) {
				wep_param = get_wep_param(app, app.scr_hensu[1694 + chr], 1);
				if (mode == 2) {
					work = wep_param;
				} else {
					work += wep_param;
				}
			}
		}
		if (mode == 0) {
			// These terms are added in mode 0 even when no valid weapon is equipped.
			work += app.scr_hensu[474 + chr] + app.scr_hensu[562 + chr] + app.scr_hensu[928 + chr] + app.scr_hensu[968 + chr];
		}
		return work;
	}


	// 武器の攻撃力を取得 .
	private int get_wep_atk(GameLib app, int wep, int param, int mode, int add_lv) {
		int work;
		int wep_param;
		work = 0;
		// Unlike get_equ_wep_atk, no mode adds the per-character terms.
		if (wep >= 70 && wep < (70 + 80)) {
			// 武器の基本攻撃力 .
			if (mode != 2) {
				work += wep_str_tbl[wep - 70];
			}
			// 武器パラメータの攻撃力 .
			if (param > 0 && mode != 1) {
				wep_param = get_wep_param(app, param, 1);
				// add_lv raises only the block part, so mode 1 ignores it. This lets a caller
				// preview the attack after add_lv more levels.
				wep_param += add_lv;
				if (mode == 2) {
					work = wep_param;
				} else {
					work += wep_param;
				}
			}
		}
		return work;
	}


	// 武器の攻撃力を取得 .
	private int get_have_wep_atk(GameLib app, int list_idx, int mode) {
		int wep;
		int wep_param;
		int work;
		work = 0;
		// An index of 100 or more means equipped slot list_idx-100, the same convention
		// wep_list_set uses. A lower index decodes a packed list word.
		if (list_idx >= 100) {
			wep = app.scr_hensu[514 + (list_idx - 100)];
			wep_param = app.scr_hensu[1694 + (list_idx - 100)];
		} else {
			// An empty word (-1) decodes to low byte -1, which gives id 69. That is outside 70 to
			// 149, so an empty entry yields attack 0.
			wep = (((sbyte)(app.scr_hensu[1699 + list_idx]&0xff)) + 70);
			wep_param = ((sbyte)(app.scr_hensu[1699 + list_idx] >> 8 & 0xff));
		}
		work = get_wep_atk(app, wep, wep_param, mode, 0);
		return work;
	}


	// 武器の攻撃力を取得 .
	private int get_have_wep_atk(GameLib app, int list_idx, int mode, int add_lv) {
		int wep;
		int wep_param;
		int work;
		work = 0;
		if (list_idx >= 100) {
			wep = app.scr_hensu[514 + (list_idx - 100)];
			wep_param = app.scr_hensu[1694 + (list_idx - 100)];
		} else {
			wep = (((sbyte)(app.scr_hensu[1699 + list_idx]&0xff)) + 70);
			wep_param = ((sbyte)(app.scr_hensu[1699 + list_idx] >> 8 & 0xff));
		}
		// Same decoding as the overload above, with add_lv passed through to get_wep_atk.
		work = get_wep_atk(app, wep, wep_param, mode, add_lv);
		return work;
	}


	// 保有武器数取得 .
	private int get_have_wep_num(GameLib app) {
		int loop_cnt;
		int work;
		work = 0;
		// An equipped slot counts only if it has a weapon and a block number above 0.
		for (loop_cnt = 0;loop_cnt < 4;loop_cnt++) {
			if (app.scr_hensu[514 + loop_cnt] != -1 && app.scr_hensu[1694 + loop_cnt] > 0) {
				work++;
			}
		}
		// This stops at the first -1, so the result is correct only while the list has no gaps.
		for (loop_cnt = 0;loop_cnt < 100;loop_cnt++) {
			if (app.scr_hensu[1699 + loop_cnt] == -1) {
				break;
			}
			work++;
		}
		return work;
	}


	// 保有武器数取得 .
	private int get_have_wep_num(GameLib app, int item_no, int mode) {
		int loop_cnt;
		int work;
		work = 0;
		// Only mode 0 also counts equipped matches. Other modes count list entries only.
		if (mode == 0) {
			for (loop_cnt = 0;loop_cnt < 4;loop_cnt++) {
				if (app.scr_hensu[514 + loop_cnt] == item_no && app.scr_hensu[1694 + loop_cnt] > 0) {
					work++;
				}
			}
		}
		for (loop_cnt = 0;loop_cnt < 100;loop_cnt++) {
			if (app.scr_hensu[1699 + loop_cnt] == -1) {
				break;
			}
			if ((((sbyte)(app.scr_hensu[1699 + loop_cnt]&0xff)) + 70) == item_no) {
				work++;
			}
		}
		return work;
	}


	// 保有武器リストの任意のスロットに装着スロットがあるか判定 .
	private bool chk_have_wep_slot(GameLib app, int idx, int slot_type) {
		int loop_cnt;
		int param;
		int wep;
		bool ret = false;

		// Accepts filled list positions below the first free entry, or equipped indexes (100 and
		// up). Anything else returns false.
		if (idx < get_have_wep_list_top(app) || idx >= 100) {
			if (idx >= 100) {
				wep = app.scr_hensu[1694 + (idx - 100)];
			} else {
				wep = ((sbyte)(app.scr_hensu[1699 + idx] >> 8 & 0xff));
			}
			for (loop_cnt = 0;loop_cnt < 4;loop_cnt++) {
				param = get_wep_param(app, wep, 10 + loop_cnt);
				// Slot types are read with get_wep_param modes 10 to 13. A match needs a type
				// above 0 and below KEY_DIR_5.
				if (param > 0 && param < KEY_DIR_5 && param == slot_type) {
					ret = true;
					break;
				}
			}
		}
		return ret;
	}


	// 保有武器リストの空き位置取得 .
	private int get_have_wep_list_top(GameLib app) {
		int loop_cnt;
		int work = -1;
		// Returns -1 when all 100 words are filled.
		for (loop_cnt = 0;loop_cnt < 100;loop_cnt++) {
			if (app.scr_hensu[1699 + loop_cnt] == -1) {
				work = loop_cnt;
				break;
			}
		}
		return work;
	}


	// 保有武器リストのインデックス取得 .
	private int get_have_wep_list_idx(GameLib app, int item) {
		int loop_cnt;
		int work = -1;
		for (loop_cnt = 0;loop_cnt < 100;loop_cnt++) {
			// Compares the whole packed word, so item must carry both the block number and the id
			// byte.
			if (app.scr_hensu[1699 + loop_cnt] == item) {
				work = loop_cnt;
				break;
			}
		}
		return work;
	}


	// 武器を保有武器リストに追加 .
	private int add_have_wep_item(GameLib app, int item, int mode, params short[] para) {
		int list_idx;
		int work2;
		int item_idx;
		int ret = -1;
		short[] tmp;
		tmp = new short[8];
		// The count includes equipped weapons, so the limit of 100 counts them as well as list
		// entries.
		if (get_have_wep_num(app) + 1 <= 100) {
			list_idx = get_have_wep_list_top(app);
			if (mode == 0) {
				work2 = item&0xffff;
				// get_empty_wep_work returns a 0-based block index. A negative result, or a full
				// list, leaves ret at -1 and writes nothing.
				item_idx = get_empty_wep_work(app);
				if (item_idx >= 0 && list_idx >= 0) {
					tmp[0] = 0;
					tmp[1] = 0;
					tmp[2] = 0;
					tmp[3] = 0;
					tmp[4] = 0;
					tmp[5] = 0;
					tmp[6] = 0;
					tmp[7] = 0;
					// para[0] goes to word 1. Each later pair supplies one value to the high byte
					// of words 2 to 5 and another to one byte of words 6 and 7. Word 0 stays 0.
					if (para.Length > 0) {
						tmp[1] = para[0];
						if (para.Length > 1) {
							tmp[2] = (short)((sbyte)(para[2])<<8);
							tmp[6] |= (short)((sbyte)(para[1])<<8);
						}
						if (para.Length > 3) {
							tmp[3] = (short)((sbyte)(para[4])<<8);
							tmp[6] |= (sbyte)(para[3]&0xff);
						}
						if (para.Length > 5) {
							tmp[4] = (short)((sbyte)(para[6])<<8);
							tmp[7] |= (short)((sbyte)(para[5])<<8);
						}
						if (para.Length > 7) {
							tmp[5] = (short)((sbyte)(para[8])<<8);
							tmp[7] |= (sbyte)(para[7]&0xff);
						}
					}
					System.Array.Copy(tmp, 0, app.scr_hensu, 1799 + item_idx*8, tmp.Length);
					// The stored block number is 1-based. Example: id 75 in block index 2 packs as
					// (3<<8)|5 = 0x0305.
					item_idx++;
					app.scr_hensu[1699 + list_idx] = (short)((item_idx&0xff)<<8|(work2-70)&0xff);
					ret = list_idx;
				}
			} else {
				work2 = item&0xffff;
				// This mode writes no block. item carries the 1-based block number in bits 16 to
				// 23 and the id in the low 16 bits, so (3<<16)|75 packs to 0x0305.
				item_idx = (item>>16)&0xffff;
				app.scr_hensu[1699 + list_idx] = (short)((item_idx&0xff)<<8|(work2-70)&0xff);
				ret = list_idx;
			}
		}
		return ret;
	}


	// 武器を保有武器リストから破棄 .
	// 0指定時はリストテーブルの位置を変えないで詰める .
	// 0以外指定時はリストテーブルもずらす .
	private void del_have_wep_item(GameLib app, int list_idx, int mode) {
		int work;
		int item_idx;
		int loop_cnt;
		if (app.scr_hensu[1699 + list_idx] != -1) {
			if (mode == 0) {
				// Converts the 1-based block number in the high byte to the word offset of that
				// block. An offset outside 0 to 799 leaves the block untouched.
				work = (((((sbyte)(app.scr_hensu[1699 + list_idx]>>8&0xff)) - 1)*8));
				if (work >= 0 && work < 800) {
					// Word 0 is set to -1 and words 1 to 7 to 0. A nonzero mode keeps the block
					// and removes only the list entry.
					app.scr_hensu[1799 + work] = -1;
					for (loop_cnt = 1;loop_cnt < 8;loop_cnt++) {
						app.scr_hensu[1799 + work + loop_cnt] = (short)0;
					}
				}
			} else {

			}
			app.scr_hensu[1699 + list_idx] = -1;
			// Each gap pulls in the next filled word further down the list. Example: A,-1,B,-1,C
			// becomes A,B,C,-1,-1, which keeps first-(-1) scans correct.
			for (loop_cnt = list_idx;loop_cnt < 100;loop_cnt++) {
				if (app.scr_hensu[1699 + loop_cnt] == -1) {
					for (item_idx = loop_cnt + 1;item_idx < 100;item_idx++) {
						if (app.scr_hensu[1699 + item_idx] != -1) {
							work = app.scr_hensu[1699 + loop_cnt];
							app.scr_hensu[1699 + loop_cnt] = app.scr_hensu[1699 + item_idx];
							app.scr_hensu[1699 + item_idx] = (short)work;
							break;
						}
					}
				}
			}
		}
	}
	

	// 武器を保有武器リストから破棄 .
	private void del_have_wep_item_list(GameLib app, int list_idx, int mode) {
		int work;
		int item_idx;
		int loop_cnt;
		// Mode 0 clears one entry and its block without closing the gap. Any other mode only packs
		// the whole list, so callers can delete several entries and then pack once.
		if (mode == 0) {
			if (app.scr_hensu[1699 + list_idx] != -1) {
				work = (((((sbyte)(app.scr_hensu[1699 + list_idx]>>8&0xff)) - 1)*8));
				if (work >= 0 && work < 800) {
					app.scr_hensu[1799 + work] = -1;
					for (loop_cnt = 1;loop_cnt < 8;loop_cnt++) {
						app.scr_hensu[1799 + work + loop_cnt] = (short)0;
					}
				}
				app.scr_hensu[1699 + list_idx] = -1;
			}
		} else {
			for (loop_cnt = 0;loop_cnt < 100;loop_cnt++) {
				if (app.scr_hensu[1699 + loop_cnt] == -1) {
					for (item_idx = loop_cnt + 1;item_idx < 100;item_idx++) {
						if (app.scr_hensu[1699 + item_idx] != -1) {
							work = app.scr_hensu[1699 + loop_cnt];
							app.scr_hensu[1699 + loop_cnt] = app.scr_hensu[1699 + item_idx];
							app.scr_hensu[1699 + item_idx] = (short)work;
							break;
						}
					}
				}
			}
		}
	}


	// 武器オプションパーツ描画 .
	// x, y = 描画X/Y座標 .
	// param_idx = 描画する武器パラメータインデックス .
	// mode = 描画モード 0:通常1:カスタムメニュー2:比較大1:3:2:情報/比較小 4:中3 .
	private void wep_option_draw(GameLib app, int x, int y, int param_idx, int mode) {
		int loop_cnt;
		int param;
		int work;
		int ofs = 0;
		// Horizontal step between the four slots, indexed by mode.
		int[] ofs_tbl = new int[]{106 ,90 ,KEY_DIR_28 ,KEY_DIR_28 ,80};
		if (mode == 1) {
			ofs = 5;
		}
		// Slot type comes from get_wep_param mode 10+i and its number from mode 2+i. Modes 2 and 3
		// draw icons without numbers.
		for (loop_cnt = 0;loop_cnt < 4;loop_cnt++) {
			param = get_wep_param(app, param_idx, 10 + loop_cnt);
			if (param > 0 && param != KEY_DIR_5) {
				if (mode == 4) {
					draw_ptn_sub(app, para_icon_tbl[param - 1], x + loop_cnt*ofs_tbl[mode], y, 74, 74, 0);
					draw_ptn_sub(app, 151, x + KEY_DIR_ANA_ALL4 - 5 - KEY_DIR_8 + loop_cnt*ofs_tbl[mode], y + 4, KEY_DIR_21, KEY_DIR_21, 0);
					draw_kazu_img(app, get_wep_param(app, param_idx, 2 + loop_cnt), 1, x + KEY_DIR_ANA_ALL4 + loop_cnt*ofs_tbl[mode], y + 4, 0, 3);
				} else if (mode == 3) {
					draw_ptn_sub(app, para_icon_tbl[param - 1], x + loop_cnt*ofs_tbl[mode], y, 75, 75, 0);
				} else if (mode == 2) {
					draw_ptn_sub(app, para_icon_tbl[param - 1], x + loop_cnt*ofs_tbl[mode], y, 85, 85, 0);
				} else if (mode == 1) {
					draw_ptn_sub(app, para_icon_tbl[param - 1], x + loop_cnt*ofs_tbl[mode] - 5, y - 5, KEY_ALL_WORK_IDX, KEY_ALL_WORK_IDX, 0);
					work = get_wep_param(app, param_idx, 2 + loop_cnt);
					// In mode 1 the number's x position moves 11 pixels right once the value
					// reaches 100 (60-ofs versus 71-ofs).
					if (work < 100) {
						draw_kazu_img(app, get_wep_param(app, param_idx, 2 + loop_cnt), 1, x + 70 - 10 - ofs + loop_cnt*ofs_tbl[mode], y + 7, 0, 0);
					} else {
						draw_kazu_img(app, get_wep_param(app, param_idx, 2 + loop_cnt), 1, x + 70 + 1 - ofs + loop_cnt*ofs_tbl[mode], y + 7, 0, 0);
					}
				} else {
					draw_ptn_sub(app, para_icon_tbl[param - 1], x + loop_cnt*ofs_tbl[mode] - 5, y - 5, KEY_ALL_WORK_IDX, KEY_ALL_WORK_IDX, 0);
					draw_ptn_sub(app, 151, x + 70 - ofs - KEY_DIR_16 + loop_cnt*ofs_tbl[mode], y + 7, KEY_DIR_MENU, KEY_DIR_MENU, 0);
					draw_kazu_img(app, get_wep_param(app, param_idx, 2 + loop_cnt), 1, x + 70 + KEY_DIR_1 - ofs + loop_cnt*ofs_tbl[mode], y + 7, 0, 0);
				}
			} else {
				if (param == 0) {
					__setColor(app, 0x00ffffff);
					if (mode < 2) {
						if (japan) {
							_drawString("無し", x + loop_cnt*ofs_tbl[mode], y + 2);
						} else {
							_drawString("None", x + loop_cnt*ofs_tbl[mode], y + 2);
						}
					} else if (mode == 2) {
						if (japan) {
							_drawString("無", x + loop_cnt*ofs_tbl[mode], y + 2);
						} else {
							work = getFontSize();
							// Saves the current size and restores it after the smaller English
							// text.
							setFont(0, work - 2);
							_drawString("None", x + loop_cnt*ofs_tbl[mode] - 4, y + 2);
							setFont(0, work);
						}
					} else if (mode == 3) {
						if (japan) {
							setFont(0, KEY_DIR_12);
							_drawString("無", x + loop_cnt*ofs_tbl[mode], y + 2);
						} else {
							setFont(0, KEY_DIR_10);
							_drawString("None", x + loop_cnt*ofs_tbl[mode] - 4, y + 2);
						}
						setFont(0, KEY_DIR_14);
					} else if (mode == 4) {
						setFont(0, KEY_DIR_6);
						if (japan) {
							_drawString("無し", x + loop_cnt*ofs_tbl[mode], y + 2);
						} else {
							_drawString("None", x + loop_cnt*ofs_tbl[mode], y + 2);
						}
						setFont(0, KEY_DIR_14);
					}
				}
				// Drawing stops at the first slot that is 0 or KEY_DIR_5, so later slots are never
				// drawn. Only a 0 slot draws the "None" text.
				break;
			}
		}
	}

	// 装備中武器リストを元に攻撃力が高い順に保有武器リスト作成 .
	// 起動時と屋敷画面入った時に使う .
	private void wep_list_set(GameLib app, int chr) {
		int loop_cnt;
		int work;
		int sort_start_idx = 0;

		// Rebuilds have_item_list from scratch for character chr.
		app.have_item_list_max = 0;

		// 装備中武器 .
		if (app.scr_hensu[514 + chr] >= 70 && app.scr_hensu[514 + chr] < (70 + 80)) {
			// A valid equipped weapon is stored as 100+chr at position 0, and the sort then starts
			// at 1 so it stays first.
			app.have_item_list[app.have_item_list_max++] = (short)(100 + chr);
			sort_start_idx = 1;
		}

		for (loop_cnt = 0;loop_cnt < 100;loop_cnt++) {
			if (app.scr_hensu[1699 + loop_cnt] >= 0) {
				work = (((sbyte)(app.scr_hensu[1699 + loop_cnt]&0xff)) + 70);
				// Bit chr of item_dat_tbl[id][3] decides whether this character can use the
				// weapon. Empty words (-1) are skipped by the >= 0 test.
				if ((item_dat_tbl[work][3] & 1 << chr) != 0) {
					app.have_item_list[app.have_item_list_max++] = (short)loop_cnt;
				}
			}
		}

		// The entries being sorted must be list positions below 100, because the sort indexes
		// 1699+entry. This is why the equipped entry is excluded.
		wep_sort_list(app, app.have_item_list, sort_start_idx, app.have_item_list_max);
	}


	// 指定リストソート (武器ソート) .
	// ・同じ武器が保有武器リストの序盤になるようにする .
	// ・リスト番号、武器攻撃力、装着が多い順(攻撃力同値時) .
	private void wep_sort_list(GameLib app, short[] list, int start_idx, int sort_max) {
		int item;
		int work1;
		int work2;
		int work3;
		int loop_cnt;
		int ll;
		int item_max = 0;
		int[] item_no_tbl = new int[100];
		System.Collections.Generic.List<short> work_list = new System.Collections.Generic.List<short>(100);

		// リストから使用してる武器を判別 .
		for (loop_cnt = start_idx;loop_cnt < sort_max;loop_cnt++) {
			for (ll = 0;ll < 100;ll++) {
				if (ll == item_max || item_no_tbl[ll] == (((sbyte)(app.scr_hensu[1699 + list[loop_cnt]]&0xff)))) {
					if (ll == item_max) {
						item_no_tbl[ll] = (((sbyte)(app.scr_hensu[1699 + list[loop_cnt]]&0xff)));
						item_max++;
					}
					break;
				}
			}
		}

		// 武器番号順に並び替え .
		for (loop_cnt = 0;loop_cnt < item_max;loop_cnt++) {
			for (ll = loop_cnt + 1;ll < item_max;ll++) {
				if (item_no_tbl[loop_cnt] > item_no_tbl[ll]) {
					work1 = item_no_tbl[loop_cnt];
					item_no_tbl[loop_cnt] = item_no_tbl[ll];
					item_no_tbl[ll] = work1;
				}
			}
		}

		// 順に格納 .
		for (loop_cnt = start_idx;loop_cnt < sort_max;loop_cnt++) {
			item = (((sbyte)(app.scr_hensu[1699 + list[loop_cnt]]&0xff)));
			// A new id is appended. A repeated id is inserted inside its existing run, so entries
			// with the same id stay together in work_list.
			work1 = work_list.FindLastIndex(delegate(short list_idx) {
				return (((sbyte)(app.scr_hensu[1699 + list_idx]&0xff))) == item;
			});
			if (work1 == -1) {
				work_list.Add((short)list[loop_cnt]);
			} else {
				work2 = get_wep_slot_num(app, ((sbyte)(app.scr_hensu[1699 + list[loop_cnt]] >> 8 & 0xff)));
				work3 = get_wep_param(app, ((sbyte)(app.scr_hensu[1699 + list[loop_cnt]] >> 8 & 0xff)), 1);
				int ncnt = work_list.FindIndex(delegate(short list_idx) {
					return (((sbyte)(app.scr_hensu[1699 + list_idx]&0xff))) == item;
				});
				ll = work1;
				// Walks back from the run's end and inserts after the first member the entry beats
				// (more slots, or equal slots and a higher mode 1 value). Example: a run 8,10
				// receives 9 between them, and 5 goes to the front.
				for (;ll >= ncnt;ll--) {
					if (work2 > get_wep_slot_num(app, ((sbyte)(app.scr_hensu[1699 + work_list[ll]] >> 8 & 0xff))) || (work2 == get_wep_slot_num(app, ((sbyte)(app.scr_hensu[1699 + work_list[ll]] >> 8 & 0xff))) && work3 > get_wep_param(app, ((sbyte)(app.scr_hensu[1699 + work_list[ll]] >> 8 & 0xff)), 1))) {
						work_list.Insert(ll + 1, (short)list[loop_cnt]);
						break;
					}
				}
				if (ll < ncnt) {
					work_list.Insert(ncnt, (short)list[loop_cnt]);
				}
			}
		}

		// ソートした武器テーブルを実際の保有リストに上書き .
		loop_cnt = 0;
		// Copies the runs back into list from start_idx, in ascending id order.
		for (ll = 0;ll < item_max;ll++) {
			work1 = work_list.FindIndex(delegate(short list_idx) {
				return (((sbyte)(app.scr_hensu[1699 + list_idx]&0xff))) == item_no_tbl[ll];
			});
			if (work1 >= 0) {
				while (work_list.Count > work1 && (((sbyte)(app.scr_hensu[1699 + work_list[work1]]&0xff))) == item_no_tbl[ll]) {
					list[start_idx + loop_cnt] = (short)work_list[work1];
					work1++;
					loop_cnt++;
				}
			}
		}
	}

	// 商人画面表示用のカスタムアイテムリスト .
	// mode=0:購入 .
	// mode=1:売却 .
	private void custom_item_list_set(GameLib app, int mode) {
		int loop_cnt;
		// mnuMax ends as the number of entries. A mode other than 0 or 1 leaves it at 0.
		app.mnuMax = 0;

		if (mode == 0) {
			// Buy mode lists item numbers below KEY_SENSOR_INIT, and sell mode lists
			// KEY_SENSOR_INIT to 69. An item is listed only when its scr_flg[660+n] counter is
			// above 0.
			for (loop_cnt = KEY_DIR_SC_UP;loop_cnt < KEY_SENSOR_INIT;loop_cnt++) {
				if (app.scr_flg[660 + loop_cnt] > 0) {
					app.shop_item_list[app.mnuMax++] = (short)loop_cnt;
				}
			}
		} else if (mode == 1) {
			for (loop_cnt = KEY_SENSOR_INIT;loop_cnt <= 69;loop_cnt++) {
				if (app.scr_flg[660 + loop_cnt] > 0) {
					app.shop_item_list[app.mnuMax++] = (short)loop_cnt;
				}
			}
		}
	}


	// 武器のレベルアップ必要値取得 .
	private int get_wep_next_exp(int atk) {
		// Computes atk*(0.5 + atk/200), truncated and capped at 999. Examples: 40 gives 28, 100
		// gives 100, and 400 gives 1000, which is capped to 999.
		float ofs = 0.5f + ((float)atk/100.0f)*0.5f;
		int work = (int)(atk*ofs);
		if (work > 999) {
			work = 999;
		}
		return work;
	}


	// 装備中の武器のレベルアップ必要値取得 .
	private int get_equ_wep_next_exp(GameLib app, int chr) {
		// Mode 3 uses weapon base plus block value, leaving out the per-character terms.
		int work = get_equ_wep_atk(app, chr, 3);
		return get_wep_next_exp(work);
	}


	// 保有武器リストの武器のレベルアップ必要値取得 .
	private int get_have_wep_next_exp(GameLib app, int list_idx) {
		int work = get_have_wep_atk(app, list_idx, 3);
		return get_wep_next_exp(work);
	}


	// 保有武器リストの武器のレベルアップ必要値取得 .
	private int get_have_wep_next_exp(GameLib app, int list_idx, int add_lv) {
		// add_lv previews the requirement after that many added levels on the block value.
		int work = get_have_wep_atk(app, list_idx, 3, add_lv);
		return get_wep_next_exp(work);
	}


	// 武器のレベルが最大か .
	private bool chk_wep_lv_max(GameLib app, int list_idx, int mode) {
		int wep;
		bool ret = false;
		if (list_idx >= 100) {
			wep = app.scr_hensu[1694 + (list_idx - 100)];
		} else {
			wep = ((sbyte)(app.scr_hensu[1699 + list_idx] >> 8 & 0xff));
		}
		// Only mode 1 tests anything, returning true once the block's mode 1 value reaches 999.
		// Every other mode returns false.
		if (mode == 1) {
			if (get_wep_param(app, wep, 1) >= 999) {
				ret = true;
			}
		} else if (mode >= 2 && mode <= 5) {

		}
		return ret;
	}


	// タイトル背景描画 .
	private void title_menu_back(GameLib app) {
		// Drawn while the menu is animating or before the title menu has ended. Subtracting
		// screen_ofx/screen_ofy anchors the fill at the screen's top-left corner.
		if (app.menu_act_time != 0 || app.title_menu_end_flg == 0) {
			fillRectGradationRGB(-screen_ofx, -screen_ofy, screen_width, screen_height, 0x0036007f, 0x00000000, 80, 80, 0);
			draw_ptn(app, 418, 0, KEY_DIR_SHARP);
			draw_ptn(app, 419, 0, 340);
			menu_line_draw(app, 80, 100);
		}
	}


	// タイトル背景(前面)描画 .
	private void title_menu_back_end(GameLib app) {
		// Colors are set even when nothing is drawn below.
		__setColor(app, 0x00ffffff);
		setHutiColor(app, 0x00000000);
		if (app.menu_act_time != 0 || app.title_menu_end_flg == 0) {
			draw_ptn(app, 323, -screen_ofx - 235, -screen_ofy);
			setFont(0, KEY_DIR_18);
			// Text is drawn at size KEY_DIR_18, then the size goes back to KEY_DIR_14.
			drawString_sub(app, app.menu_title, -screen_ofx + 174 -2, -screen_ofy + 9, 5);
			setFont(0, KEY_DIR_14);
		}
	}

	// 	システムメニュー < SAVE > START	 .
	// ---------------------------------------------------- .
	private void menu_save_init(GameLib app) {
		app.sftKeyChg = 3;
		// Keeps a copy of the current selection state in the bk_ fields before the save menu sets
		// its own.
		app.bk_selNum = app.selNum;
		app.bk_selVec = app.selVec;
		app.bk_selMax = app.selMax;
		app.bk_selXlen = app.selXlen;
		app.bk_selLoopMode = app.selLoopMode;
		app.menu_csr = app.sys_save[4];
		app.menu_idx_start = 0;
		save_item_make(app);
		// Outside the title, the save screen is pushed as a menu with control, draw and return
		// delegates. From the title it switches gamPha directly instead.
		if (app.title_jump == 0) {
			add_menu(new Delegate(menu_save_ctrl), new Delegate(menu_save_draw), new Delegate(menu_save_ret));
			app.sub_cock_draw_cancel_flg = 1;
		} else {
			app.sftKeyChg2 = 0;
			app.gamPha = KEY_DIR_13;
		}
		// Either flag replaces sftKeyChg 3 with 9 and clears sftKeyChg2.
		if (app.clr_save_flg != 0) {
			app.sftKeyChg = 9;
			app.sftKeyChg2 = 0;
		}
		if (app.taiken_save_flg != 0) {
			app.sftKeyChg = 9;
			app.sftKeyChg2 = 0;
		}
		app.genCnt = 0;
		app.genFlg = 0;
		app.selGrp = 1;
		if (japan) {
			app.menu_title = "SAVE";
		} else {
			app.menu_title = "Save";
		}
		app.sys_menu_pha = KEY_DIR_13;
	}
	// 	システムメニュー < SAVE > END	 .
	// ---------------------------------------------------- .
}
