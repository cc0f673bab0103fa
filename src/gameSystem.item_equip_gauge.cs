/*
 * Handles equipping and unequipping, cursor movement for item and option lists, quest list
 * ordering and counting, per-map item tallies and party damage, and draws several gauges and the
 * party status panels. Most methods read and write app.scr_hensu and app.scr_flg at fixed offsets
 * plus a character or item number. Equipping rewrites a slot, recomputes stats through
 * all_stat_add, then moves items between the held list and flag counters. The list controllers
 * copy a cursor and window start into a two-element array, let item_csr_move_sub adjust both, and
 * write them back. set_quest_list fills app.have_item_list, which get_quest_no_end_num then scans.
 */
using UnityEngine;

public partial class gameSystem {


	/// <summary>
	/// Quest order table: entries 0-75 form one group and the rest the other, and each value plus
	/// 400 indexes app.scr_flg. It has no initializer, so it must be assigned before set_quest_list
	/// or get_quest_num read its Length.
	/// </summary>
	private short[] quest_narabi_tbl;
	/// <summary>
	/// Base index in app.scr_hensu of each equip mode's per-character slot; item_soubi_sub adds the
	/// character number to it.
	/// </summary>
	private int[] soubi_idx_tbl = {514, 522, 530, 466};
	/// <summary>
	/// Maps equip modes 0-3 to indexes into item_type_tbl, so modes 0 to 3 yield 1, 2, 4 and 256.
	/// </summary>
	private int[] soubi_type_tbl = {0, 3, 7, 8};
	private int[] item_type_tbl = {1, 0, 0, 2, 3, 0, 0, 4, 256};

	/// <summary>
	/// Eleven rows (map 0-10) of ten counts (pla 0-9). get_map_item_cnt reads one cell and
	/// get_map_item_num sums the cells before a column.
	/// </summary>
	private sbyte[][]	map_item_max_tbl = new sbyte[][]{
			new sbyte[]{3, 0, 0, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{2, 1, 0, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{2, 0, 1, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{1, 1, 1, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{1, 0, 2, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{1, 2, 0, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{1, 0, 1, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{0, 1, 1, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{0, 0, 2, 0,  0, 0, 0, 0,  0, 0},

			new sbyte[]{1, 1, 1, 0,  0, 0, 0, 0,  0, 0},
			new sbyte[]{0, 0, 2, 0,  0, 0, 0, 0,  0, 0},
		};


	// 装備
	void item_soubi_sub(GameLib app, int mode, int item_no, int soubi_chr, int ini_soubi, int hp_mode, int list_mode) {
		int			i, up;
		int			type = item_type_tbl[soubi_type_tbl[mode]];
		int			idx, new_idx, num;
		int			work;
		short[][]	si_pow = new short[][] {
			new short[]{1, 2},
			new short[]{0, 2},
			new short[]{0, 1},
		};
		int si;


		// Picks the value to store. A negative ini_soubi equips item_no from inventory. A value
		// with any bit of 0xF000 set takes the held-weapon entry for its low 12 bits and removes
		// that entry. Any other value is stored as is.
		if(ini_soubi < 0) {
			work = item_no;
		} else if((ini_soubi & 0xF000) != 0) {
			// The index returned by add_have_wep_item with count 0 selects both the scr_hensu
			// entry read from 1699 and the held entry deleted below.
			i = add_have_wep_item(app, ini_soubi & 0x0FFF, 0, new short[0]);
			// Bits 8-15 of that entry move to bits 16-23 of work. In mode 0 they later become the
			// value stored at 1694 + soubi_chr.
			work = ((app.scr_hensu[1699 + i] & 0xFF00) << 8) | (ini_soubi & 0x0FFF);
			ini_soubi &= 0x0FFF;
			del_have_wep_item(app, i, 1);
		} else {
			work = ini_soubi;
		}

		// new_idx keeps the bits above 16 for that paired value, while work is cut to its low 16
		// bits for the slot itself.
		new_idx = work;
		work &= 0xFFFF;
		// The old slot value (si) and, for mode 0, its paired value (num) are read before the
		// overwrite, so the old item can be returned below.
		si = app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr];

		if(mode == 0) {
			num = app.scr_hensu[1694 + soubi_chr];
		} else {
			num = 0;
		}

		// 9999 means unequip: the slot becomes -1, and in mode 0 the paired value is cleared to 0.
		if(work == 9999) {
			app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr] = -1;
			if(mode == 0) {
				app.scr_hensu[1694 + soubi_chr] = 0;
			}
		} else {
			app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr] = (short)work;
			if(mode == 0) {
				app.scr_hensu[1694 + soubi_chr] = (short)((new_idx >> 16) & 0xFFFF);
			}
		}
		idx = app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr];

		// Stats are recomputed right after the slot changes, before any inventory bookkeeping.
		all_stat_add(app, soubi_chr, hp_mode);



		// A nonzero list_mode skips all inventory changes, so only the slot and stats are updated.
		if(list_mode == 0) {
			if(mode == 0) {
				// Removes one of the newly equipped weapon, looked up by ((new_idx >> 8) & 0xFF00)
				// | ((work - 70) & 0xFF). For example, work 75 with 2 in bits 16-23 of new_idx
				// gives 0x0205.
				if(ini_soubi < 0 && work != 9999) {
					del_have_wep_item(app, get_have_wep_list_idx(app, ((new_idx >> 8) & 0xFF00) | ((work - 70) & 0xFF)), 1);
				}

				// The old weapon goes back with its paired value in bits 16-23, but only when that
				// value is positive.
				if(si >= 0 && num > 0) {
					add_have_wep_item(app, ((num & 0xFF) << 16) | si, 1, new short[0]);
				}
			} else  {
				// Other modes count items in app.scr_flg from 660: the old item's count rises, and
				// the new one's falls when it came from inventory.
				if(si >= 0) {
					app.scr_flg[660 + si]++;
				}

				if(ini_soubi < 0 && work != 9999) {
					app.scr_flg[660 + work]--;
				}
			}
		}
	}


	/// <summary>
	/// Returns wep_str_tbl for items 70-149 and amr_def_tbl for 150-201, indexed from each range's
	/// start, so 152 reads amr_def_tbl[2]. Any other number gives 0.
	/// </summary>
	int get_soubi_dat(GameLib app, int item_no) {
		int			result = 0;


		if(item_no >= 70 && item_no < 150) {
			result = wep_str_tbl[item_no - 70];
		} else if(item_no >= 150 && item_no < 202) {
			result = amr_def_tbl[item_no - 150];
		}


		return result;
	}


	// アイテム・装備一覧操作
	// 縦用
	void opt_csr_ctrl(GameLib app, int dsp_max, int max) {
		// Passes the cursor as an offset from selOptSta, with window start 0, in mode 0, then adds
		// selOptSta back to both. A scroll therefore shifts selOptSta by however far csr[1] moved.
		int[] csr = new int[] {
			app.selOpt - app.selOptSta,
			app.selOptSta - app.selOptSta
		};
		app.item_csr_mode = 0;
		item_csr_move_sub(app, csr, dsp_max, max, 1);
		app.selOpt = csr[0] + app.selOptSta;
		app.selOptSta = csr[1] + app.selOptSta;
	}
	void item_csr_ctrl(GameLib app, int dsp_max, int max, int retu) {
		// retu is the column count: 1 uses mode 0, and more columns use mode 1, where left and
		// right wrap within a row.
		int[] csr = new int[] { app.itemIdx, app.itemIdxSta };
		if(retu == 1) {
			app.item_csr_mode = 0;
		} else {
			app.item_csr_mode = 1;
		}
		item_csr_move_sub(app, csr, dsp_max, max, retu);
		app.itemIdx = csr[0];
		app.itemIdxSta = csr[1];
	}


	// アイテム合成画面専用
	void item_csr_ctrl2(GameLib app, int dsp_max, int max, int retu) {
		// Same as item_csr_ctrl, except multi-column lists use mode 2, which blocks at window
		// edges and pages whole screens sideways.
		int[] csr = new int[] { app.itemIdx, app.itemIdxSta };
		if(retu == 1) {
			app.item_csr_mode = 0;
		} else {
			app.item_csr_mode = 2;
		}
		item_csr_move_sub(app, csr, dsp_max, max, retu);
		app.itemIdx = csr[0];
		app.itemIdxSta = csr[1];
	}
	/// <summary>
	/// csr[0] is the absolute cursor and csr[1] the first item of the visible window. dsp_max is
	/// the visible row count and retu the items per row, so one screen holds dsp_max * retu items.
	/// joyCnt bits 1 and 8 move a row up or down, and bits 0x80 and 0x40 of the trigger value move
	/// left or right, or page a single column.
	/// </summary>
	void item_csr_move_sub(GameLib app, int[] csr, int dsp_max, int max, int retu) {
		int			i;
		int			old_csr = csr[0];
		int			modoshi = max;
		int			joyTrg;

		// An empty list leaves both values untouched and plays no sound.
		if(max <= 0) {
			return;
		}

		// For grids, modoshi rounds max up to a full row, so max 10 with retu 4 gives 12. Single
		// columns page on fresh presses (joyTrg), while grids use held keys (joyCnt).
		if(retu == 1) {
			modoshi = max;
			joyTrg = (int)app.joyTrg;
		} else {
			modoshi = (max + (retu - 1)) / retu * retu;
			joyTrg = (int)app.joyCnt;
		}

		if((app.joyCnt & 1) != 0) {
			// Mode 2 undoes a move that would leave the window.
			if(app.item_csr_mode == 2) {
				csr[0] -= retu;
				if(csr[0] < csr[1]) {
					csr[0] -= -retu;
				}
			} else {
				csr[0] -= retu;
				// Otherwise the window scrolls up a row, and past the top it jumps to the last
				// page. For example, max 10, retu 4, dsp_max 2 gives start 12 - 8 = 4, and cursor
				// 1 becomes 1 - 4 + 12 = 9, the same column in the last row.
				if(csr[0] < csr[1]) {
					csr[1] -= retu;
					if(csr[1] < 0) {
						if(max <= dsp_max * retu) {
							csr[1] = 0;
						} else {
							csr[1] = modoshi - dsp_max * retu;
						}

						if(app.item_csr_mode == 0) {
							csr[0] = max - 1;
						} else {
							csr[0] += modoshi;
							if(csr[0] >= max) {
								csr[0] -= retu;
							}
						}
					}
				}
			}
		} else if((app.joyCnt & 8) != 0) {
			// If the move leaves the window, mode 2 undoes it. A list fitting one screen wraps to
			// the top: item 0 in mode 0, or the same column of row 0 for grids. A longer list
			// scrolls a row and resets both values once past the last row or past max.
			csr[0] += retu;
			if(csr[0] >= csr[1] + dsp_max * retu) {
				if(app.item_csr_mode == 2) {
					csr[0] -= retu;
				} else if(max <= dsp_max * retu) {
					if(csr[0] >= max) {
						if(app.item_csr_mode == 0) {
							csr[0] = 0;
						} else {
							csr[0] %= retu;
						}
					} else {
						csr[0] %= max;
					}
				} else {
					csr[1] += retu;
					if(csr[1] > modoshi - dsp_max * retu || csr[0] >= max) {
						csr[1] = 0;
						if(app.item_csr_mode == 0) {
							csr[0] = 0;
						} else {
							csr[0] %= retu;
						}
					}
				}
			} else {
				// Inside the window, stepping past max either undoes the move (mode 2) or wraps to
				// the top with the window reset.
				if(app.item_csr_mode == 2) {
					if(csr[0] >= max) {
						csr[0] -= retu;
					}
				} else {
					if(csr[0] >= max) {
						if(app.item_csr_mode == 0) {
							csr[0] = 0;
						} else {
							csr[0] %= retu;
						}
						csr[1] = 0;
					} else {
						csr[0] %= max;
					}
				}
			}
		} else if((joyTrg & 0x80) != 0) {
			// A single column pages up by dsp_max, clamped at 0. The cursor goes to the new start
			// only if the window moved, so start 3 with dsp_max 5 gives start 0 and cursor 0.
			if(retu == 1) {
				if(max > dsp_max) {
					i = csr[1];
					csr[1] -= dsp_max;
					if(csr[1] < 0) {
						csr[1] = 0;
					}
					if(i != csr[1]) {
						csr[0] = csr[1];
					}
				}
			} else if(app.item_csr_mode == 0) {
				// Mode 0 grids treat left as the previous item in reading order, scrolling up a
				// row or wrapping to the last item.
				csr[0]--;
				if(csr[0] < csr[1]) {
					csr[1] -= retu;
					if(csr[1] < 0) {
						if(modoshi <= dsp_max * retu) {
							csr[1] = 0;
						} else {
							csr[1] = modoshi - dsp_max * retu;
						}
						csr[0] = max - 1;
					}
				}
			} else if(app.item_csr_mode == 1) {
				// Mode 1 wraps left within the row and pulls back to the last existing item. With
				// retu 4 and max 10, cursor 8 goes to 11, then to 9.
				i = csr[0] / retu;
				csr[0]--;
				if(csr[0] < 0 || csr[0] / retu != i) {
					csr[0] += retu;
					while(csr[0] >= max) {
						csr[0]--;
					}
				}
			} else {
				// Mode 2, from the first column, goes to the last column of the previous screen,
				// or from the first screen to the last. For example, max 20, dsp_max 2, retu 4
				// moves the window to 16, and cursor 4 becomes 23, clamped to 19.
				i = csr[0] / retu;
				csr[0]--;
				if(csr[0] < 0 || csr[0] / retu != i) {
					csr[0]++;
					if(max <= dsp_max * retu) {
						csr[0] += retu - 1;
						if(csr[0] >= max) {
							csr[0] = max - 1;
						}
					} else if(csr[1] - dsp_max * retu < 0) {
						csr[1] = (max / (dsp_max * retu)) * (dsp_max * retu);
						if(csr[1] == max) {
							csr[1] = max - dsp_max * retu;
							csr[0] += ((max - dsp_max * retu) / (dsp_max * retu) * (dsp_max * retu));
						} else {
							csr[0] += ((max / (dsp_max * retu)) * (dsp_max * retu));
						}
						csr[0] += retu - 1;
						if(csr[0] >= max) {
							csr[0] = max - 1;
						}
					} else {
						csr[1] -= dsp_max * retu;
						csr[0] -= dsp_max * retu;
						csr[0] += retu - 1;
					}
				}
			}
		} else if((joyTrg & 0x40) != 0) {
			// Pages down by dsp_max, then pulls the window back so it ends at max. For example,
			// max 12, dsp_max 5 and start 5 give 10, then 7.
			if(retu == 1) {
				if(max > dsp_max) {
					i = csr[1];
					csr[1] += dsp_max;
					if(csr[1] + dsp_max > max) {
						csr[1] -= (csr[1] + dsp_max) - max;
					}
					if(i != csr[1]) {
						csr[0] = csr[1];
					}
				}
			} else if(app.item_csr_mode == 0) {
				// Mode 0 grids move to the next item. Leaving the window scrolls a row, wrapping
				// to the top past the last row, and reaching max resets both values to 0.
				csr[0]++;
				if(csr[0] >= csr[1] + dsp_max * retu) {
					if(max < dsp_max * retu) {
						csr[0] %= max;
					} else {
						csr[1] += retu;
						if(csr[1] > modoshi - dsp_max * retu) {
							csr[1] = 0;
							csr[0] = 0;
						}
					}
				} else if(csr[0] == max) {
					csr[0] = 0;
					csr[1] = 0;
				} else {
					csr[0] %= max;
				}
			} else if(app.item_csr_mode == 1) {
				// Mode 1 wraps right within the row: from the last column back to the first, and
				// past max to the row's first column.
				i = csr[0] / retu;
				csr[0]++;
				if(csr[0] / retu != i) {
					csr[0] -= retu;
				} else if(csr[0] >= max) {
					csr[0] = i * retu;
				}
			} else {
				// Mode 2, from the last column, goes to the first column of the next screen, or of
				// the first screen when the window already reaches max. A target past max becomes
				// the start of the last row.
				i = csr[0] / retu;
				csr[0]++;
				if(csr[0] / retu != i) {
					csr[0]--;
					if(max <= dsp_max * retu) {
						csr[0] -= retu - 1;
						if(csr[0] >= max) {
							csr[0] = max - 1;
						}
					} else if(csr[1] + dsp_max * retu >= max) {
						csr[1] = 0;
						csr[0] %= dsp_max * retu;
						csr[0] -= retu - 1;
					} else {
						csr[1] += dsp_max * retu;
						csr[0] += dsp_max * retu;
						csr[0] -= retu - 1;
						if(csr[0] >= max) {
							csr[0] = ((max - 1) / retu * retu);
						}
					}
				} else if(csr[0] >= max) {
					if(max <= dsp_max * retu) {
						csr[0] = i * retu;
					} else {
						csr[1] = 0;
						csr[0] = i * retu;
						csr[0] %= dsp_max * retu;
					}
				}
			}
		}

		// Sound 13 plays only when the cursor index changed, so blocked moves stay silent.
		if(old_csr != csr[0]) {
			snd_req_sub(app, 13, 1);
		}
	}

	// クエスト並び替え
	void set_quest_list(GameLib app, int mode) {
		int		i, up;
		int		max = 0;
		int		str;

		int num_a;
		int num_b;

		// mode 0 lists quests from table entries 0-75, and other modes from the rest. An entry is
		// shown when its scr_flg at 400 plus its number is nonzero.
		if(mode == 0) {
			num_a = 0;
			num_b = 76;
		} else {
			num_a = 76;
			num_b = quest_narabi_tbl.Length;
		}

		// The first pass finds the last shown entry so the fill stops there. If none is shown, the
		// list ends up empty.
		for(i = num_a; i < num_b; i++) {
			if(app.scr_flg[400 + quest_narabi_tbl[i]] != 0) {
				max = i;
			}
		}

		// have_item_list is reused to hold quest numbers in table order, with have_item_list_max
		// as their count.
		app.have_item_list_max = 0;
		for(i = num_a; i < max + 1; i++) {
			if(app.scr_flg[400 + quest_narabi_tbl[i]] != 0) {
				app.have_item_list[app.have_item_list_max++] =  quest_narabi_tbl[i];
			}
		}
	}

	// クエスト数取得
	short get_quest_num(GameLib app, int flg, int mode) {
		int			i;
		short		result = 0;
		int num_a;
		int num_b;

		// Uses the same group split as set_quest_list. flg 0 counts flags equal to 2, and any
		// other flg counts all nonzero flags.
		num_a = 0;
		num_b = 76;
		if(mode != 0) {
			num_a = 76;
			num_b = quest_narabi_tbl.Length;
		}

		for(i = num_a; i < num_b; i++) {
			if(flg == 0) {
				if(app.scr_flg[400 + quest_narabi_tbl[i]] == 2) {
					result++;
				}
			} else {
				if(app.scr_flg[400 + quest_narabi_tbl[i]] != 0) {
					result++;
				}
			}
		}


		return result;
	}


	// 未クリアのクエストを探す
	// vec 0:左 1:右
	short get_quest_no_end_num(GameLib app, int flg, int now_csr, int vec) {
		// Returns the list index of the nearest quest in have_item_list whose flag equals 1,
		// searching from beside now_csr in direction vec and wrapping around. Returns -1 if none
		// is found.
		short		modoshi = -1;
		int		i;

		if(vec == 0) {
			i = now_csr - 1;
			for(; i >= 0; i--) {
				if(app.scr_flg[400 + (int)app.have_item_list[i]] == 1) {
					modoshi = (short)i;
					break;
				}
			}

			// When nothing is found before now_csr, the scan restarts from the end, and can return
			// now_csr itself if it is the only match.
			if(i < 0) {
				i = (int)app.have_item_list_max - 1;
				for(; i >= 0; i--) {
					if(app.scr_flg[400 + (int)app.have_item_list[i]] == 1) {
						modoshi = (short)i;
						break;
					}
				}
			}
		} else {
			i = now_csr + 1;
			for(; i < app.have_item_list_max; i++) {
				if(app.scr_flg[400 + (int)app.have_item_list[i]] == 1) {
					modoshi = (short)i;
					break;
				}
			}

			// The rightward search wraps back to index 0 in the same way.
			if(i >= (int)app.have_item_list_max) {
				i = 0;
				for(; i < (int)app.have_item_list_max; i++) {
					if(app.scr_flg[400 + (int)app.have_item_list[i]] == 1) {
						modoshi = (short)i;
						break;
					}
				}
			}
		}


		return modoshi;
	}


	/// <summary>
	/// Sums columns 0 to pla - 1 of the map's row, for example map 3 with pla 2 gives 2. Together
	/// with get_map_item_cnt this gives a start and a count.
	/// </summary>
	int get_map_item_num(GameLib app, int map, int pla) {
		int			i;
		int			num = 0;

		for(i = 0; i < pla; i++) {
			num += (int)map_item_max_tbl[map][i];
		}

		return num;
	}

	int get_map_item_cnt(GameLib app, int map, int pla) {
		// Reads one cell, for example map 4 with pla 2 gives 2.
		int			num = map_item_max_tbl[map][pla];

		return num;
	}

	// idx eq -1 パーティ全員
	int party_dmg(GameLib app, int idx, int dmg) {
		int			i, up;
		int			cnt = 0;
		int			chr;
		int			hp;

		// Checks each of the six slots from scr_hensu 269, hitting every member when idx is
		// negative or only the one whose character equals idx. A member is skipped if bit 0x8000
		// is set at 864 + chr or if chr_soubi_chk with 265 is nonzero.
		for(i = 0; i < 6; i++) {
			chr = app.scr_hensu[269 + i];
			if(chr >= 0) {
				if(idx == chr || idx < 0) {
					if((app.scr_hensu[864 + chr] & 0x8000) == 0 && chr_soubi_chk(app, i, 265) == 0) {
						hp = chr_para_get(app, chr, 8);

						// Damage is dmg percent of the value from chr_para_get with 8, at least 1.
						// For example, 250 at 10 gives 25, and 5 at 10 gives 0, raised to 1.
						hp = hp * dmg / 100;
						if(hp == 0) {
							hp = 1;
						}

						// The value is kept in the scr_hensu pair 394 + chr and 1115 + chr through
						// the sint_*2 helpers. A result of 0 or below is set back to 1, so this
						// never brings a member to 0.
						sint_add2(app, app.scr_hensu, 394 + chr, 1115 + chr, hp * -1);
						if(sint_get2(app, app.scr_hensu, 394 + chr, 1115 + chr) <= 0) {
							sint_set2(app, app.scr_hensu, 394 + chr, 1115 + chr, 1);
						}
						cnt++;
					}
				}
			}
		}
		return cnt;
	}






	// チェンジ士
	void chr_trans_gauge_add(GameLib app, int chr, int num) {
		// Adds num to the gauge at scr_hensu 800 + chr and clamps it to 0-100, unless
		// chr_soubi_chk with 226 is nonzero for the character's battle order slot.
		if(chr_soubi_chk(app, btl_narabi_idx_get(app, chr), 226) == 0) {// ゲージとめ
			app.scr_hensu[800 + chr] += (short)num;
			if(app.scr_hensu[800 + chr] > 100) {
				app.scr_hensu[800 + chr] = 100;
			} else if(app.scr_hensu[800 + chr] < 0) {
				app.scr_hensu[800 + chr] = 0;
			}
		}
	}

	// ゲージ表示
	// 0　黄色　長さ100
	// 1　緑 長さ50
	void chr_trans_gauge_draw(GameLib app, int chr, int x, int y, int gauge_mode) {
		int			w, num, idx;
		int			kiwi_max = 100;
		int[]		kiwi = new int[]{207, 208, 212, 213};
		int[]		kiwi_wid = new int[]{129, 74};
		int[]		kiwi_hgt = new int[]{100, 50};
		int[]		num_ofs_y = new int[]{4, 3};
		int[]		coin_ofs = new int[]{46, 33};
		int[]		num_ofs_x = new int[]{0, 16, 3, 14};
		int			mode;

		// Bit 0 of gauge_mode picks the size set, and values of 2 or more hide the coin icon and
		// number.
		mode = gauge_mode & 1;
		num = app.scr_hensu[800 + chr];
		idx = 0;

		// The fill pattern follows the value: below 50, 50-74, 75-89 and 90-100 pick the four
		// patterns after the frame.
		if(num < 50) {
			idx = 0;
		} else if(num < 75) {
			idx = 1;
		} else if(num < 90) {
			idx = 2;
		} else if(num <= 100) {
			idx = 3;
		}


		// w is the fill on the mode's height scale, raised to 2 for tiny nonzero values and set to
		// full at 100. For example, mode 1 at 30 gives 15, drawn at horizontal scale 150.
		w = num * kiwi_hgt[mode] / kiwi_max;
		if(num > 0 && w <= 1) {
			w = 2;
		} else if(kiwi_max == num) {
			w = kiwi_hgt[mode];
		}

		draw_ptn_sub(app, kiwi[mode * 2], x, y, 100, 100, 0);
		draw_ptn_sub(app, kiwi[mode * 2 + 1] + idx, x + 2, y, w * 100 / 10, 100, 0);

		if(gauge_mode < 2) {
			draw_ptn_sub(app, 162, x + kiwi_wid[mode] + num_ofs_x[mode * 2 + 1] - 3, y - 4, coin_ofs[mode], coin_ofs[mode], 0);
			draw_kazu_img(app, num, 1, x + kiwi_wid[mode], y - num_ofs_y[mode], 0, num_ofs_x[mode * 2 + 0]);
		}
	}

	// ゲージ
	void stat_gage_draw2(GameLib app, int num, int num_max, int x, int y, int col) {
		int			w;
		int[]		col_ptn = new int[]{315, 316, 315};


		// The percent is at least 2 when num is positive and exactly 100 when full, for example 1
		// of 200 gives 2. num_max must be nonzero. The fill pattern is two after the frame pattern
		// chosen by col.
		w = num * 100 / num_max;
		if(num > 0 && w <= 1) {
			w = 2;
		} else if(num_max == num) {
			w = 100;
		}

		draw_ptn_sub(app, col_ptn[col], x, y, 100, 100, 0);
		draw_ptn_sub(app, col_ptn[col] + 2, x + 2, y, w, 100, 0);
	}

	// 0体力
	// 1精神力
	// 2体力一括
	// 3精神一括
	// 4ハートビート
	// 5バフ
	// 6ダブル
	// 7パッチパネル用
	void stat_gage_draw(GameLib app, int num, int num_max, int col, int x, int y, int wid, int hgt) {
		int			i, up, b, v;
		float		f;
		int			p;
		int[,]		gage_ptn = new int[,]{
			{203, 204},
			{205, 206},
			{203, 204},
			{205, 206},
			{205, 206},
			{205, 206},
			{205, 206}
		};

		// col must be 0-6 to index gage_ptn.
		draw_ptn(app, gage_ptn[col, 0], x, y);

		// 0.009 is added before truncating, so 1/3 gives 34. A num_max of 0 or less draws only the
		// frame, and 0 percent skips the fill.
		if(num_max > 0) {
			f = (float)num / num_max;
			p = (int)((f + 0.009) * 100);
			if(p > 0) {
				draw_ptn_sub(app, gage_ptn[col, 1], x + 2, y, p, 100, 0);
			}
		}
	}

	// ボリュームゲージ
	void vol_gage_draw(GameLib app, int num, int num_max, int x, int y, int wid) {
		int			i, w, up;
		int[]		pri_col = new int[]{0xFFFFB7, 0xFDC102, 0xFB6C02, 0x90000A};

		// Draws a white box with a black inner box 2 pixels in, then moves the origin 1 pixel in
		// and narrows the width by 2 for the bar.
		__setColor(app, 0xFFFFFF);
		_fillRect(x + 1, y + 1, wid, 42);
		__setColor(app, 0);
		_fillRect(x + 2 + 1, y + 2 + 1, wid - 4, 38);
		wid -= 2;
		x += 1;
		y += 1;

		if(num_max > 0) {
			// Scales through a 65536 fixed-point factor. For example, wid 200, max 10 and num 3
			// give 1310720 * 3 / 65536 = 60.
			w = (wid * 65536 / num_max) * num / 65536;
			if(num > 0 && w == 0) {
				w = 2;
			} else if(num_max == num) {
				w = wid;
			}

			// The bar sprite is drawn at width w, with its other parameters read from all_ptn
			// starting at 598 * 2. It is skipped when num is 0.
			if(num != 0) {
				int small = 598 * 2;
				SprReq(
					shared_data.all_img[app.all_idx[299]],
					x, y,
					app.all_ptn[small + 0], app.all_ptn[small + 1],
					w, app.all_ptn[small + 3],
					0, 0, 100, 100, 0, -1, 0);
			}


			// Pattern 414 marks the bar's end, 39 pixels left and 15 up, even when num is 0.
			draw_ptn(app, 414, x + w - 39, y - 15);
		}
	}


	// 戦闘武器ゲージ
	// mode 0: 戦闘経験ちの武器 1 キャラの弱点
	void wep_exp_gage_draw(GameLib app, int num, int num_max, int x, int y, int mode) {
		int			w;
		int[,]		wep_ptn = new int[,]{
			{421, 424, 100},
			{217, 218, 50}
		};


		// num_max 0 becomes 1 so the division below cannot fail. The third column gives full scale
		// (100 or 50), with the same minimum of 2 and full snap as the other gauges.
		if(num_max == 0) {
			num_max = 1;
		}

		w = num * wep_ptn[mode, 2] / num_max;
		if(num > 0 && w <= 1) {
			w = 2;
		} else if(num_max == num) {
			w = wep_ptn[mode, 2];
		}


		draw_ptn_sub(app, wep_ptn[mode, 0], x, y, 100, 100, 0);
		draw_ptn_sub(app, wep_ptn[mode, 1], x + 2, y, w, 100, 0);
	}



	// パーティステータス画面
	// mode 0 動き無し(主に装備画面で使う )
	// mode 1 動きあり
	void party_stat_draw(GameLib app, int cur, int _lock, int mode, int mnu_sel, int ofs_x) {
		int			xx, yy, i, col, p, up, mnu_num;
		int			ofsx = 0;


		// Nothing is drawn when no character selection is shown, bit 4, 13 or 19 of mnuFlg is set,
		// and selMnu is 5 or 6.
		if(app.show_chr_sel == 0 && (app.mnuFlg &
			((1 << 19)		|
			(1 << 13)		|
			(1 << 4)
			)) != 0) {

			if(app.selMnu == 6 || app.selMnu == 5) {
				return;
			}
		}


		// In battle with no menu open, the panels move down by screen_ofy.
		if(app.battle_flg && app.mnuFlg == 0) {
			ofsx = screen_ofy;
		}


		mnu_num = 4;

		// Draws four 236x127 panels 237 pixels apart. Slot i's character is at scr_hensu 269 + i,
		// and a negative value marks an empty slot.
		for(i = 0; i < mnu_num; i++) {
			p = app.scr_hensu[269 + i];
			xx = 7 + i * 237;
			yy = 110 + 403 + ofsx;
			if(mode == 0) {
				if(p >= 0) {
					col = 0;
					int u = 100;
					// Mode 0 highlights the locked slot, the cursor slot, or every slot when cur
					// is 99, passing icade_col_par_get() where 100 is passed otherwise.
					if(i == _lock) {
						col = 1;
						u = icade_col_par_get();
					} else if(cur >= 0) {
						if(i == cur || cur == 99) {
							col = 1;
							u = icade_col_par_get();
						}
					}
					if(col == 0) {
						draw_ptn_sub2f(app, 65, (float)xx, (float)yy, (float)236 / get_ptn_width(app, 65), (float)127 / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
					} else {
						draw_ptn_sub2f(app, 65, (float)xx, (float)yy, (float)236 / get_ptn_width(app, 65), (float)127 / get_ptn_height(app, 65), 0, 100, u, 0, 0, 0, 0, 0, 0);
					}

					ply_stat_one_draw(app, xx, yy, i, 5, col);
				} else {
					draw_ptn_sub2f(app, 65, (float)xx, (float)yy, (float)236 / get_ptn_width(app, 65), (float)127 / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
				}
				window_draw3(app, xx, yy, 236, 127, SYS_KEY_BUTTON_MOVE_END);
			} else if(mode == 1) {
				col = 0;

				if(p >= 0) {
					draw_ptn_sub2f(app, 65, (float)xx, (float)yy, (float)236 / get_ptn_width(app, 65), (float)127 / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
					ply_stat_one_draw(app, xx, yy, i, 5, col);
				} else {
					draw_ptn_sub2f(app, 65, (float)xx, (float)yy, (float)236 / get_ptn_width(app, 65), (float)127 / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
				}
				window_draw3(app, xx, yy, 236, 127, SYS_KEY_BUTTON_MOVE_END);
			} else {
				// Modes other than 0 and 1 draw status even for empty slots.
				col = 0;
				draw_ptn_sub2f(app, 65, (float)xx, (float)yy, (float)236 / get_ptn_width(app, 65), (float)127 / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
				ply_stat_one_draw(app, xx, yy, i, 5, col);
				window_draw3(app, xx, yy, 236, 127, SYS_KEY_BUTTON_MOVE_END);
			}
		}


		return;
	}


	void ply_stat_one_draw_sub(GameLib app, int xx, int yy, int mode) {
		int			i;
		int			x, y, col, work, target, uv, p, up;
		int			ofsx;
		int			num_max;
		int			si;
		int			length;

		// In battle (mode 1) the target is the head of btl_act_que_tbl. It is cleared while the
		// two screen offsets differ or when that entry is not a player. Other modes use selCurPos.
		if(mode == 1) {
			target = app.btl_act_que_tbl[0];
			if(shared_data.btl_scr_ofs_x != shared_data.btl_scr_ofs_x_sub || app.btl_act_que_tbl[0] >= app.btl_ply_max) { // 画面が回転中もしくはHPスタットのメニューとして開いた場合は無し
				target = -1;
			}
			length = 4;
		} else {
			target = app.selCurPos;
			length = 4;
		}

		// Mode 7 lays out a framed row 237 pixels apart, mode 2 draws all at 0,0, and other modes
		// stack 144 pixels apart with the target highlighted.
		if(mode != 1) {
			for(i = 0; i < length; i++) {
				work = 0;
				short pla = app.scr_hensu[269 + i];
				si = pla;
				int p2 = pla;
				if(mode == 7) {
					x = xx + i * 237;
					y = yy;
					draw_ptn_sub2f(app, 65, (float)x, (float)y, (float)236 / get_ptn_width(app, 65), (float)127 / get_ptn_height(app, 65), 0, 100, 100, 0, 0, 0, 0, 0, 0);
				} else if(mode == 2) {
					x = y = 0;
				} else {
					x = xx;
					y = yy + i * 144;
					if(si >= 0) {
						if(i == target && mode != 7 && mode != 8) {
							work = 1;
						}
					}
				}

				if(si >= 0) {
					ply_stat_one_draw(app, x, y, i, mode, work);
				}
				if(mode == 7) {
					window_draw3(app, x, y, 237, 127, SYS_KEY_BUTTON_MOVE_END);
				}
			}
		} else if(mode == 1) {
			int			dsp_cnt;
			// Panels widen by a quarter of screen_ofx, so 40 gives panels 120 wide spaced 121
			// apart.
			int			ofsy = screen_ofx / 4;
			// 枠
			dsp_cnt = 4;
			{
				int		step = 111 + ofsy;
				int		xsa, ysa, wid = 110 + ofsy, hgt = 142;
				bool		cur_flg;

				// Four passes draw the frames and touch keys, the portraits, the status frames,
				// then the status and arrow, so later layers cover earlier ones. Each pass repeats
				// the highlight test, which in phase 6 uses target_set_chk.
				for(i = 0; i < dsp_cnt; i++) {
					cur_flg = false;
					if(app.btl_pha == 6) {
						if(target_set_chk(app, i) != 0) {
							cur_flg = true;
						}
					} else {
						if(i == target && i < app.btl_ply_max && app.act_chr_flg) {
							cur_flg = true;
						}
					}

					x = xx + i * step;
					xsa = x;
					y = yy;
					ysa = yy;

					if(cur_flg) {
						window_draw3(app, xsa, ysa, wid, hgt, 0x5000);
					} else {
						window_draw3(app, xsa, ysa, wid, hgt, 0x1000);
					}

					// アイコンタッチ
					if(app.scr_hensu[269 + i] >= 0) {
						// Touch areas KEY_DIR_4 + i are registered only for filled slots during
						// phase 6.
						if(app.btl_pha == 6) {
							sys_key_req(KEY_DIR_4 + i, xsa, ysa, wid, hgt, 1, 2);
						}
					}
				}


				// 表示 死亡画像
				for(i = 0; i < dsp_cnt; i++) {
					short pla = app.scr_hensu[269 + i];
					si = pla;
					int p2 = pla;

					x = xx + i * step;
					xsa = x;
					y = yy;
					ysa = yy;

					if(si >= 0) {
						// The portrait style is tested in order: HP at or below 0, acting member
						// or status bit 0x4000, battle ended, HP below a fifth of max or any
						// status bit in 0x1F00, and otherwise normal.
						if(app.btl_chr_hp[i] <= 0) {
							menu_bup_draw_sub(app, xsa + 7, ysa + 7, p2, 3, 3, 1, ofsy);
						} else if((app.btl_pha == 4
								|| app.btl_pha == 32
								|| app.btl_pha == 23 // 待機とアクション
								|| app.bcombo_ply_flg) && (app.btl_act_que_tbl[0] == i && app.act_chr_flg)
								|| (app.btl_chr_stat[i] & 0x4000) != 0) {

							// 手番
							menu_bup_draw_sub(app, xsa + 7, ysa + 7, p2, 3, 2, 0, ofsy);
						} else if(app.btl_end_flg) {
							menu_bup_draw_sub(app, xsa + 7, ysa + 7, p2, 3, 1, 0, ofsy);
						} else if(app.btl_chr_hp_max[i] / 5 > app.btl_chr_hp[i] || (app.btl_chr_stat[i] & 0x1F00) != 0) {
							// 体力低下
							menu_bup_draw_sub(app, xsa + 7, ysa + 7, p2, 3, 3, 0, ofsy);
						} else {
							menu_bup_draw_sub(app, xsa + 7, ysa + 7, p2, 3, 0, 0, ofsy);
						}
					}
				}

				// ステータス枠
				for(i = 0; i < dsp_cnt; i++) {
					col = 0;
					x = xx + i * step;
					xsa = x;
					y = yy;
					ysa = yy;
					cur_flg = false;
					if(app.btl_pha == 6) {
						if(target_set_chk(app, i) != 0) {
							cur_flg = true;
						}
					} else {
						if(i == target && i < app.btl_ply_max && app.act_chr_flg) {
							cur_flg = true;
						}
					}
					if(cur_flg) {
						col = 1;
						window_draw3(app, xsa, ysa, wid, hgt, 0x4800);
					} else {
						window_draw3(app, xsa, ysa, wid, hgt, 0x800);
					}


					if(app.scr_hensu[269 + i] >= 0) {
						ply_stat_one_draw(app, x + ofsy / 2, yy, i, 1, col);
					}

					// 死敵
					if(app.btl_chr_hp[i] <= 0 && (app.btl_chr_flg3[i] & 0x10000) != 0) {
						draw_ptn_sub(app, 159, xsa + 33 - 6, ysa + 10, 80, 80, 0);
					}
				}



				// 表示
				for(i = 0; i < dsp_cnt; i++) {
					col = 0;
					x = xx + i * step;
					xsa = x;
					y = yy;
					ysa = yy;

					if(app.scr_hensu[269 + i] >= 0) {
						cur_flg = false;
						if(app.btl_pha == 6) {
							if(target_set_chk(app, i) != 0) {
								cur_flg = true;
							}
						} else {
							if(i == target && i < app.btl_ply_max && app.act_chr_flg) {
								cur_flg = true;
							}
						}
						if(cur_flg) {
							col = 1;
						}

						ply_stat_one_draw(app, xsa + ofsy / 2, ysa, i, 12, col);
						// 手番矢印
						if(cur_flg) {
							// The arrow bobs by 2 pixels as bit 2 of sysTim toggles.
							if((app.btl_pha == 2
									&& (app.btl_chr_flg[(int)app.btl_act_que_tbl[0]] & 4) == 0)
									|| app.btl_pha == 6) {
								draw_ptn_sub(app, 117, xsa + wid / 2 - 17, ysa - 5 + ((app.sysTim & 4) >> 1), 60, 60, 0);
							}
						}
					}
				}
			}
		}


		// ply_stat_draw_flg counts down once per call, only while not_flip_cnt is 0.
		if(app.ply_stat_draw_flg > 0) {
			if(app.not_flip_cnt == 0) {
				app.ply_stat_draw_flg--;
			}
		}

		return;
	}

}
