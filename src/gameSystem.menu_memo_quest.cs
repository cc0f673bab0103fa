/*
 * Draws and drives several in-game menu screens: the equipment screen, a two-icon chooser that
 * opens the story or quest log, that log itself, a record/trophy list, and the setup of a skill
 * list. Each screen is a ctrl/draw/ret triple registered with add_menu and closed with kill_menu,
 * and all of them share cursor and list state on the GameLib object (selSys, itemIdx, itemIdxSta,
 * genCnt, have_item_list, menu_title, sub_cock_draw_cancel_flg). On the equipment screen, bit
 * 524288 of mnuFlg marks an open confirm window, and show_equ_sel separates browsing slots from
 * picking a candidate. The stat preview passes the candidate to item_soubi_sub, re-reads the stat
 * sums, then calls item_soubi_sub again with the item that was in the slot.
 */
using UnityEngine;
using System;

public partial class gameSystem {
/// <summary>
/// Japanese quest titles indexed by the quest number stored in have_item_list; e_quest_name_tbl is
/// the English counterpart.
/// </summary>
private string[] quest_name_tbl;
/// <summary>
/// Per-quest description lines. The story log draws every line. The quest log reads [0] client, [1]
/// location, [2..4] body and [5] reward, so quest-mode entries need at least six lines.
/// </summary>
private string[][] quest_setumei_tbl;
/// <summary>
/// Rows of four values: quest number, scr_flg index that must be above 0, required kill count, and
/// scr_flg index holding kills so far.
/// </summary>
private short[,] sub_quest_mon_cnt;
/// <summary>
/// Labels for the record list; its length sets how many rows menu_rireki_draw walks, each paired
/// with a row of that method's para_idx_tbl.
/// </summary>
private string[] rireki_str_tbl;
private string[] e_quest_name_tbl;
private string[][] e_quest_setumei_tbl;
private string[] e_rireki_str_tbl;

private void menu_soubi_draw( GameLib app ) {
	int y;
	int i, j, k, n;
	int w1 = 0;
	// Each row lists three scr_hensu bases that are summed with req_chr added to give one status
	// value; row i pairs with label_ptn_idx_tbl[i]. The bases in row 1 are reused further down for
	// the armor defence total.
	int[][] para_idx_tbl = new int[][] {
		new int[] { 474, 562, 928 },
		new int[] { 490, 570, 936 },
		new int[] { 498, 586, 952 },
		new int[] { 506, 578, 944 }
	};
	int[] label_ptn_idx_tbl = new int[] { 194, 195, 196, 321 };
	int[] para_num_tbl = new int[6];
	string[] label_str_tbl = japan ? item_nam_tbl : e_item_nam_tbl;

	// The weapon slot fills its candidate list from menu_one_page_data instead of the item name
	// tables.
	if ( app.selEqu == 0 ) label_str_tbl = app.menu_one_page_data;

	// Character id of the shown party slot; it is added to every per-character scr_hensu base
	// below.
	int req_chr = app.scr_hensu[ 269 + app.show_chr ];

	window_draw3( app, 0, 116, 960, 72, 8 );

	menu_bup_draw_sub( app, 454, 115, req_chr, 1, 0, 0, 0 );

	// Character-switch arrows appear only with more than one party member and only while no
	// candidate is being picked; the touch areas use 75% of the pattern size to match the 75%
	// drawing scale.
	if ( app.player_max > 1 && app.show_equ_sel == 0 ) {
		draw_ptn_sub( app, 281, 346, 10, 75, 75, 0 );
		sys_key_req( KEY_DIR_SC_UP, 346, 10, ( get_ptn_width( app, 281 ) * 75 ) / 100, ( get_ptn_height( app, 281 ) * 75 ) / 100, 1, 2 );

		draw_ptn_sub( app, 282, 682, 10, 75, 75, 0 );
		sys_key_req( KEY_DIR_SC_DN, 682, 10, ( get_ptn_width( app, 282 ) * 75 ) / 100, ( get_ptn_height( app, 282 ) * 75 ) / 100, 1, 2 );
	}

	draw_ptn_sub2f( app, 434, 477, 188, 1.0f, 452f / get_ptn_height( app, 434 ), 0, 100, 100, 0, 0, 0, 0, 0, 0 );

	int ofset_x = 84, ofset_y = 192;

	// Four equipment slots: the first two boxes are 71 px high and placed 74 px apart, the last
	// two are 57 px high and placed 60 px apart.
	for ( i = 0; i < 4; i++ ) {
		j = 8;
		k = 0;
		__setColor( app, 0xffffff );

		// j holds the box style; the selected slot uses a different value while a candidate is
		// being picked, and falls back to the plain style while the confirm window is open.
		if ( i == app.selEqu ) {
			j = 16392;
			if ( app.show_equ_sel != 0 ) {
				j = 81928;
			} else if ( ( app.mnuFlg & 524288 ) != 0 ) {
				j = 8;
			}
			__setColor( app, 0xffff00 );
			setHutiColor( app, 0 );
			k |= 0x4;
		}

		if ( i < 2 ) {
			// While the confirm window is open, key id 0 is passed instead of KEY_DIR_0 + i, so
			// the slots do not answer touches.
			draw_win_cur_area( app, ofset_x, ofset_y, 376, 71, j, ( app.mnuFlg & 524288 ) == 0 ? ( KEY_DIR_0 + i ) : 0 );
		} else {
			draw_win_cur_area( app, ofset_x, ofset_y, 376, 57, j, ( app.mnuFlg & 524288 ) == 0 ? ( KEY_DIR_0 + i ) : 0 );
		}

		// Item number held in slot i; values under 70 are drawn as empty.
		n = app.scr_hensu[ soubi_idx_tbl[i] + req_chr ];

		// Item numbers from 70 up to 149 take the weapon branch, and 150 to 201 take the armor
		// branch, which reads amr_def_tbl at n - 150 (item 152 reads entry 2).
		if ( n >= 70 ) {
			//アイコン
			draw_ptn_sub2( app, get_item_icon( n ), ofset_x + 16, ofset_y + 11 - 3, 100, 100, 0,
				100, 100, 0, 0, 0, 0, 0, 0 );

			//装備品の名前
			if ( i == 0 ) {
				// The weapon name comes from wep_name_draw keyed by 100 + req_chr, not from the
				// item name table.
				wep_name_draw( app, 100 + req_chr, ofset_x + 58, ofset_y + 14 - 7, 0, k & 0x4 );
			} else if ( japan ) {
				drawString_sub( app, item_nam_tbl[n], ofset_x + 58, ofset_y + 14 - 7, k );
			} else {
				drawString_sub( app, e_item_nam_tbl[n], ofset_x + 58, ofset_y + 14 - 7, k );
			}

			//武器なら
			if ( n < 150 ) {
				wep_option_draw( app, ofset_x + 16, ofset_y + 50 - 8, app.scr_hensu[ 1694 + req_chr ], 3 );
				draw_ptn_sub( app, 197, ofset_x + 170 + 5, ofset_y + 50 - 8, 84, 84, 0 );
				// The two attack figures from get_equ_wep_atk modes 1 and 2 are drawn with pattern
				// 151 between them.
				draw_kazu_img( app, get_equ_wep_atk( app, req_chr, 1 ), 1, ofset_x + 345 - 70, ofset_y + 50 - 7, 0, 0 );
				draw_ptn_sub( app, 151, ofset_x + 345 - 56, ofset_y + 50 - 7, 46, 46, 0 );
				draw_kazu_img( app, get_equ_wep_atk( app, req_chr, 2 ), 1, ofset_x + 345, ofset_y + 50 - 7, 0, 0 );
			} else if ( n < 202 ) {
				//防具
				draw_ptn_sub( app, 198, ofset_x + 247, ofset_y + 50 - 8, 84, 84, 0 );
				draw_kazu( app, amr_def_tbl[n - 150], 1, ofset_x + 345, ofset_y + 50 - 7 );
			}
		} else if ( japan ) {
			drawString_sub( app, "未装備", ofset_x + 58, ofset_y + 14 - 7, k );
		} else {
			drawString_sub( app, "Empty", ofset_x + 58, ofset_y + 14 - 7, k );
		}

		if ( i < 2 ) {
			ofset_y = ofset_y + 74;
		} else {
			ofset_y = ofset_y + 60;
		}
	}

	// The slot loop leaves i at 4, so the button drawn below is highlighted only when selEqu is 4;
	// n is the colour percentage passed to the draw.
	n = 100;
	if ( i == app.selEqu && app.sys_save[ KEY_DIR_19 ] != 0 ) n = icade_col_par_get();

	draw_ptn_sub2( app, 413, 10, 460, 100, 100, 0, 100, n, 0, 0, 0, 0, 0, 0 );

	if ( ( app.mnuFlg & 524288 ) == 0 ) {
		sys_key_req( KEY_DIR_4, 10, 460, get_ptn_width( app, 413 ), get_ptn_height( app, 413 ), 1, 2 );
	}

	if ( app.have_item_list_max > 0 ) {
		drag_area_set( 0, 498, 142, 376, 476, 0, KEY_DIR_ANA_ALL, 4, 1, 376, 88, 0, 94 );
	}
	int _selAsk = -1;

	if ( app.show_equ_sel == 0 || ( app.mnuFlg & 524288 ) != 0 ) {
		_selAsk = -2;
	}

	item_list_draw( app, 498, 192, 376, 88, 0, 94, app.have_item_list, label_str_tbl, ref app.itemIdxSta, 4, app.have_item_list_max, 1, app.itemIdx, _selAsk, 2, -1 );

	// Scroll range covers the rows after the first three at 94 px each (88 row + 6 gap). With 10
	// items the range is 7 * 94 = 658 and the position is itemIdxSta * 94.
	i = app.have_item_list_max - 3;
	if ( i < 0 ) i = 0;
	draw_item_bar_analog( app, 910, 194, 356, i * ( 88 + 6 ), ( 88 + 6 ), app.itemIdxSta * ( 88 + 6 ) );

	// The help text shows the slot's item while browsing, or the highlighted candidate while
	// picking; 9999 marks the unequip entry.
	if ( app.selEqu < 4 ) {
		if ( app.show_equ_sel == 0 ) {
			n = app.scr_hensu[ soubi_idx_tbl[app.selEqu] + req_chr ];
		} else {
			n = app.have_item_list[ app.itemIdx ];
			if ( app.selEqu == 0 && n != 9999 ) {
				//武器なら
				n = ( sbyte )( app.scr_hensu[ 1699 + app.have_item_list[ app.itemIdx ] ] & 255 ) + 70;
			}
		}

		__setColor( app, 0xffffff );
		if ( n == 9999 ) {
			if ( japan ) drawStringCenter( "装備を外します", 480, 123 );
			else drawStringCenter( "Unequip", 480, 123 );
		} else if ( n >= 70 ) {
			// Each item has two help lines at n*2 and n*2+1; items numbered 312 and above show no
			// text.
			if ( n < 312 ) {
				if ( japan ) {
					drawStringCenter( item_setumei_tbl[n * 2], 480, 123 );
					drawStringCenter( item_setumei_tbl[n * 2 + 1], 480, 153 );
				} else {
					drawStringCenter( e_item_setumei_tbl[n * 2], 480, 123 );
					drawStringCenter( e_item_setumei_tbl[n * 2 + 1], 480, 153 );
				}
			}
		} else if ( app.selEqu < 4 ) {
			if ( japan ) drawStringCenter( "何も装備されていません。", 480, 123 );
			else drawStringCenter( "Nothing equipped!", 480, 123 );
		}
	}

	//statusの項目
	for ( i = 0; i < 4; i++ ) {
		// Half of the 84%-scaled label width, so every label is centred on x = 170.
		j = get_ptn_width( app, label_ptn_idx_tbl[i] ) * 84 / 100 / 2;

		draw_ptn_sub( app, label_ptn_idx_tbl[i], 170 - j, 460 + ( i + 2 ) * 30, 84, 84, 0 );

		n =
			app.scr_hensu[ para_idx_tbl[i][0] + req_chr ] +
			app.scr_hensu[ para_idx_tbl[i][1] + req_chr ] +
			app.scr_hensu[ para_idx_tbl[i][2] + req_chr ];

		// Sums are capped at 9999, and para_num_tbl keeps them so the preview below can compare
		// against them.
		if ( n > 9999 ) n = 9999;

		para_num_tbl[i] = n;

		draw_kazu( app, n, 1, 264, 460 + ( i + 2 ) * 30 );
	}

	//武器
	j = get_ptn_width( app, 197 ) * 84 / 100 / 2;
	draw_ptn_sub( app, 197, 170 - j, 460, 84, 84, 0 );

	//武器攻撃力
	n = get_equ_wep_atk( app, req_chr, 0 );

	// para_num_tbl[4] holds weapon attack and para_num_tbl[5] holds armor defence, which completes
	// the six compared values.
	para_num_tbl[4] = n;

	draw_kazu( app, n, 1, 264, 460 );

	//防具
	j = get_ptn_width( app, 198 ) * 84 / 100 / 2;
	draw_ptn_sub( app, 198, 170 - j, 490, 84, 84, 0 );

	//防具防御力
	n = app.scr_hensu[ 490 + req_chr ] + app.scr_hensu[ 570 + req_chr ] + app.scr_hensu[ 936 + req_chr ];

	// Only an item numbered 150 or above in the armor slot adds its amr_def_tbl defence.
	if ( app.scr_hensu[ 522 + req_chr ] >= 150 ) {
		n = n + amr_def_tbl[app.scr_hensu[ 522 + req_chr ] - 150];
	}

	para_num_tbl[5] = n;

	draw_kazu( app, n, 1, 264, 490 );

	// The preview runs only while picking from a non-empty candidate list.
	if ( app.have_item_list_max > 0 && app.show_equ_sel != 0 ) {
		// n keeps the slot's current item so it can be put back after the preview.
		n = app.scr_hensu[ soubi_idx_tbl[app.selEqu] + req_chr ];//装備中

		j = app.have_item_list[ app.itemIdx ];

		if ( app.selEqu == 0 ) {
			// w1 keeps the current weapon option so the restore call can pack it back in.
			w1 = app.scr_hensu[ 1694 + req_chr ];//オプション
			if ( j != 9999 ) {
				//武器なら
				j = ( sbyte )( app.scr_hensu[ 1699 + app.have_item_list[ app.itemIdx ] ] & 255 );
				// Packs the candidate: the second byte of the weapon record goes to bits 16 and
				// up, and the item number goes to the low bits; a record of 0x0305 gives (3 << 16)
				// | 75.
				j = ( ( ( sbyte )( app.scr_hensu[ 1699 + app.have_item_list[ app.itemIdx ] ] >> 8 & 255 ) & 255 ) << 16 ) | ( ( j & 255 ) + 70 );
			}
		}

		// From here on, scr_hensu holds the values produced by this call, and they are compared
		// against para_num_tbl.
		item_soubi_sub( app, app.selEqu, j, app.scr_hensu[ 269 + app.show_chr ], -1, 1, 1 );

		for ( i = 0; i < 4; i++ ) {
			k =
				app.scr_hensu[ para_idx_tbl[i][0] + req_chr ] +
				app.scr_hensu[ para_idx_tbl[i][1] + req_chr ] +
				app.scr_hensu[ para_idx_tbl[i][2] + req_chr ];

			if ( k > 9999 ) k = 9999;

			// Pattern 116 is drawn for a rise and 117 for a drop; the arrow bobs 5 px, switching
			// every 4 ticks of sysTim.
			if ( k != para_num_tbl[i] ) {
				if ( k - para_num_tbl[i] > 0 )
					draw_ptn_sub( app, 116, 302, 462 + ( app.sysTim / 4 & 1 ) * 5 + ( i + 2 ) * 30, 30, 30, 0 );
				else
					draw_ptn_sub( app, 117, 302, 462 + ( app.sysTim / 4 & 1 ) * 5 + ( i + 2 ) * 30, 30, 30, 0 );
				para_num_draw( app, k, para_num_tbl[i], 385, 460 + ( i + 2 ) * 30, 0 );
			}
		}

		j = get_equ_wep_atk( app, req_chr, 0 );
		if ( j != para_num_tbl[4] ) {
			if ( j - para_num_tbl[4] > 0 )
				draw_ptn_sub( app, 116, 302, 462 + ( app.sysTim / 4 & 1 ) * 5, 30, 30, 0 );
			else
				draw_ptn_sub( app, 117, 302, 462 + ( app.sysTim / 4 & 1 ) * 5, 30, 30, 0 );
			para_num_draw( app, j, para_num_tbl[4], 385, 460, 0 );
		}

		j =
			app.scr_hensu[ 490 + req_chr ] +
			app.scr_hensu[ 570 + req_chr ] +
			app.scr_hensu[ 936 + req_chr ];

		if ( app.scr_hensu[ 522 + req_chr ] >= 150 ) {
			j = j + amr_def_tbl[app.scr_hensu[ 522 + req_chr ] - 150];
		}

		if ( j != para_num_tbl[5] ) {
			if ( j - para_num_tbl[5] > 0 )
				draw_ptn_sub( app, 116, 302, 462 + ( app.sysTim / 4 & 1 ) * 5 + 30, 30, 30, 0 );
			else
				draw_ptn_sub( app, 117, 302, 462 + ( app.sysTim / 4 & 1 ) * 5 + 30, 30, 30, 0 );
			para_num_draw( app, j, para_num_tbl[5], 385, 490, 0 );
		}

		// Restores the previous slot content; for the weapon, the saved option goes to bits 16–23
		// and the low 16 bits of n are kept, and a negative n is restored as 9999.
		if ( n >= 0 ) {
			if ( app.selEqu == 0 ) {
				n = ( ( w1 & 255 ) << 16 ) | ( n & 65535 );
			}
			item_soubi_sub( app, app.selEqu, n, app.scr_hensu[ 269 + app.show_chr ], -1, 1, 1 );
		} else {
			item_soubi_sub( app, app.selEqu, 9999, app.scr_hensu[ 269 + app.show_chr ], -1, 1, 1 );
		}
	}

	//確認ウィンドウ
	if ( ( app.mnuFlg & 524288 ) != 0 ) {
		window_draw3( app, 80, 160, 800, 320, 8 );

		__setColor( app, 0xffffff );

		if ( app.selAsk == 1 ) {
			if ( japan ) drawStringCenter( "誰の装備を最強にしますか?", 480, 180 );
			else drawStringCenter( "Equip strongest equipment to who?", 480, 180 );

			for ( i = 0; i < 2; i++ ) {
				y = 220 + i * 120;
				j = 32;
				__setColor( app, 0xffffff );
				k = 1;

				if ( i == app.selOdr && app.sys_save[ KEY_DIR_19 ] != 0 ) {
					j = 16448;
					__setColor( app, 0xffff00 );
					setHutiColor( app, 0 );
					k = k | 0x4;
				}

				draw_win_cur_area( app, 215, y, 530, 100, j, KEY_DIR_7 + i );

				if ( i == 0 ) {
					drawString_sub( app, get_chr_name( app, app.scr_hensu[ 269 + app.show_chr ] ), 480, y + 36, k );
				} else if ( japan ) {
					drawString_sub( app, "全\u3000員", 480, y + 36, k );
				} else {
					drawString_sub( app, "Party", 480, y + 36, k );
				}
			}
		} else if ( app.selAsk == 2 ) {
			if ( app.selOdr == 1 ) {
				if ( japan ) drawStringCenter( "全員の装備を最強にしました。", 480, 308 );
				else drawStringCenter( "The party's strongest equipment was equipped!", 480, 308 );

			} else {
				if ( japan ) drawStringCenter( "装備を最強にしました。", 480, 308 );
				else drawStringCenter( "Strongest equipment was equipped!", 480, 308 );
			}
			draw_ptn( app, 279, 790, 408 + app.sysTim / 4 % 5 );
			sys_key_req( KEY_DIR_9, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2 );
		}

		app.clrDrw |= 524288;
	}
}//新規

/// <summary>
/// Back steps unwind one level at a time: first the confirm window, then candidate picking (cursor
/// returns to the slot among 5 entries), and finally the whole screen, going back to character
/// selection.
/// </summary>
private void menu_soubi_ret( GameLib app ) {
	if ( ( app.mnuFlg & 524288 ) != 0 ) {
		app.mnuFlg &= ~524288;
	} else {
		if ( app.show_equ_sel != 0 ) {
			app.show_equ_sel = 0;
			sel_ctrl_init( app, 0, app.selEqu, 5 );
		} else {
			app.sftKeyChg2 = 0;
			app.show_chr_sel = 1;
			app.genCnt = 0;

			sel_ctrl_sub_init( app, 1, app.show_chr, app.player_max, 1, 1 );
			// Frees image slot 4 before the menu is removed.
			image_delete( app, 4 );

			app.sub_cock_draw_cancel_flg = 0;

			if ( japan ) app.menu_title = "MENU";
			else app.menu_title = "Menu";

			kill_menu();
		}
	}
}//新規

//────────────────────────────────────────

private void menu_memo_init( GameLib app ) {
	app.sftKeyChg = 3;
	app.selSys = 0;

	// Two entries, matching the two icons drawn by menu_memo_draw.
	sel_ctrl_init( app, 1, app.selSys, 2 );

	if ( japan ) app.menu_title = "QUEST";
	else app.menu_title = "Quest";

	add_menu( menu_memo_ctrl, menu_memo_draw, menu_memo_ret );
}//新規

private void menu_memo_ctrl( GameLib app ) {
	int f = 0;

	//ボタン判定
	if ( ( app.joyCnt & 1225L ) == 0 && ( ( app.joyTrg & 12288L ) != 0 ) ) {
		int ch = get_sc_key_idx( app.joyTrg & 12288L );

		if ( ch != app.selSys ) {
			app.selSys = ch;
			sel_ctrl_sub_init( app, 1, app.selSys, 2, 1, 1 );
			if ( touch_mode == 0 ) {
				snd_req_sub( app, 13, 1 );
			} else {
				f = 1;
			}
		} else {
			f = 1;
		}
	}

	//決定
	if ( ( app.joyTrg & _KEY_DIR_SELECT ) != 0 || f != 0 ) {
		snd_req_sub( app, 14, 1 );

		// Both entries open menu_quest_init, which reads selSys as show_quest: 0 gives the story
		// log and 1 the quest log.
		Delegate[] calls = new Delegate[] { menu_quest_init, menu_quest_init };

		app.sub_cock_draw_cancel_flg = 1;
		calls[app.selSys]( app );
	} else {
		app.selSys = sel_ctrl( app );
	}
}

private void menu_memo_draw( GameLib app ) {
	int i;
	int x, y, n;
	int[] pt_tbl = new int[] { 415, 416 };

	for ( i = 0; i < 2; i++ ) {
		x = 292 + i * 220;
		y = 206;
		n = 100;
		// Only the selected icon gets the colour from icade_col_par_get, and only when
		// sys_save[KEY_DIR_19] is nonzero.
		if ( i == app.selSys && app.sys_save[ KEY_DIR_19 ] != 0 ) n = icade_col_par_get();
		draw_menu_icon_button( app, pt_tbl[i], x, y, 100, KEY_DIR_0 + i, 100, n, 0, 0, 0, 0 );
	}
}

private void menu_memo_ret( GameLib app ) {
	// Puts the cursor back on the main menu's selMnu entry before this menu is removed.
	sel_ctrl_sub_init( app, 2, app.selMnu, 10, 5, 1 );

	if ( japan ) app.menu_title = "MENU";
	else app.menu_title = "Menu";

	kill_menu();
}

//────────────────────────────────────────

private void menu_quest_init( GameLib app ) {
	app.show_quest = ( sbyte )app.selSys;

	app.sftKeyChg = 3;
	app.sftKeyChg2 = 0;

	app.selCurPos = -1;

	// Fills have_item_list and have_item_list_max with the quest numbers for this mode.
	set_quest_list( app, app.selSys );

	app.itemIdxSta = 0;

	app.itemIdx = get_top_quest_no( app );

	// Ends with itemIdxSta equal to itemIdx whenever itemIdx is 1 or more, otherwise 0; a negative
	// start index becomes 0.
	if ( app.itemIdx < 0 ) { app.itemIdx = 0; } else if ( app.have_item_list_max > 1 && app.itemIdx >= app.have_item_list_max - 1 ) { app.itemIdxSta = app.have_item_list_max - 1; } else if ( app.itemIdx >= 1 ) { app.itemIdxSta = app.itemIdx; }

	app.genCnt = 0;

	if ( japan ) app.menu_title = "STORY";
	else app.menu_title = "Story";

	if ( app.show_quest == 1 ) {
		int i;
		// genCnt counts quests whose flag scr_flg[400 + quest] is 1; this count decides whether
		// the search button works.
		for ( i = 0; i < app.have_item_list_max; i++ ) {
			if ( app.scr_flg[400 + app.have_item_list[i]] == 1 ) app.genCnt++;
		}
		if ( japan ) app.menu_title = "QUEST";
		else app.menu_title = "Quest";
	}

	app.sub_cock_draw_cancel_flg = 1;

	add_menu( menu_quest_ctrl, menu_quest_draw, menu_quest_ret );
}//新規

private void menu_quest_ctrl( GameLib app ) {
	int i, k;

	int w = app.show_quest;

	i = 0;
	// A tap on KEY_DIR_0 (the search button) acts like select, and taps on the arrows are turned
	// into bits 128 and 64, which are handled as up and down below.
	if ( ( app.joyCnt & 1225L ) == 0 ) {
		if ( ( app.joyTrg & _KEY_DIR_0 ) != 0 ) {
			i = 1;
		} else if ( ( app.joyTrg & _KEY_DIR_SC_UP ) != 0 ) {
			app.joyTrg |= 128L;
		} else if ( ( app.joyTrg & _KEY_DIR_SC_DN ) != 0 ) {
			app.joyTrg |= 64L;
		}
	}

	if ( ( app.joyTrg & _KEY_DIR_SELECT ) != 0 || i != 0 ) {
		// Search is allowed in the story log unless the cursor is on the last entry, and in the
		// quest log when at least two flag-1 quests exist, or exactly one that is not the current
		// entry; these are the same conditions the draw uses for the button.
		if ( w == 0 && app.itemIdx != app.have_item_list_max - 1 || w == 1 && ( app.genCnt >= 2 || ( app.genCnt == 1 && app.scr_flg[400 + app.have_item_list[app.itemIdx]] != 1 ) ) ) {
			k = get_quest_no_end_num( app, 0, app.itemIdx, 1 );
			// A negative result means no target, and the cursor stays where it is.
			if ( k >= 0 ) {
				snd_req_sub( app, 14, 1 );
				app.itemIdx = k;

				if ( app.have_item_list_max > 1 ) {
					if ( app.itemIdx > app.itemIdxSta ) {
						app.itemIdxSta = app.itemIdx;
					} else if ( app.itemIdx < app.itemIdxSta ) {
						if ( app.itemIdx < 1 ) {
							app.itemIdxSta = 0;
						} else {
							app.itemIdxSta = app.itemIdx;
						}
					}
				}
			}
		}
	} else if ( app.have_item_list_max > 1 ) {
		if ( ( app.joyTrg & 128L ) != 0 ) {
			// Steps backwards with wrap-around, skipping entries whose flag is 0; with 4 entries,
			// moving up from 0 lands on 3 if that entry's flag is set.
			do {
				app.itemIdx--;
				if ( app.itemIdx < 0 ) app.itemIdx += app.have_item_list_max;
			} while ( app.scr_flg[400 + app.have_item_list[app.itemIdx]] == 0 );
			snd_req_sub( app, 13, 1 );
		} else if ( ( app.joyTrg & 64L ) != 0 ) {
			do {
				app.itemIdx++;
				if ( app.itemIdx >= app.have_item_list_max ) app.itemIdx = 0;
			} while ( app.scr_flg[400 + app.have_item_list[app.itemIdx]] == 0 );
			snd_req_sub( app, 13, 1 );
		}
	}
}

private void menu_quest_draw( GameLib app ) {
	int i, n;
	int w = app.show_quest;

	if ( japan ) window_draw3( app, 160, 130, 640, 400, 8 );
	else window_draw3( app, 140, 130, 680, 400, 8 );

	if ( app.have_item_list_max > 0 ) {
		//タイトル
		n = app.have_item_list[app.itemIdx];

		setFont( 0, 24 );
		__setColor( app, 0xffffff );
		setHutiColor( app, 0 );

		// Details are drawn only for quests whose flag is nonzero.
		if ( app.scr_flg[400 + n] != 0 ) {
			if ( japan ) {
				drawString_sub( app, get_pname_chg( app, quest_name_tbl[n] ), 480, 144, 0x5 );
			} else {
				drawString_sub( app, get_pname_chg( app, e_quest_name_tbl[n] ), 480, 144, 0x5 );
			}

			if ( w == 1 ) {
				// Flag 2 shows a red "resolved" label and flag 3 a blue "available again" label;
				// flag 1 shows no label.
				if ( app.scr_flg[400 + n] == 2 ) {
					__setColor( app, 0xff0000 );
					setHutiColor( app, 0xffffff );
					if ( japan ) drawString_sub( app, "解決済み", 480, 475, 0x5 );
					else drawString_sub( app, "Resolved", 480, 475, 0x5 );
					__setColor( app, 0xffffff );
				} else if ( app.scr_flg[400 + n] == 3 ) {
					__setColor( app, 0x0000ff );
					setHutiColor( app, 0xffffff );
					if ( japan ) drawString_sub( app, "再受付可能", 480, 475, 0x5 );
					else drawString_sub( app, "Available", 480, 475, 0x5 );
					__setColor( app, 0xffffff );
				}
			}

			setFont( 0, 14 );

			if ( w == 0 ) {
				int max;

				if ( japan ) max = quest_setumei_tbl[n].Length;
				else max = e_quest_setumei_tbl[n].Length;

				for ( i = 0; i < max; i++ ) {
					if ( japan ) {
						drawStringCenter( get_quest_setumei_chg( app, quest_setumei_tbl[n][i] ), 480, 232 + i * 32 );
					} else {
						drawStringCenter( get_quest_setumei_chg( app, e_quest_setumei_tbl[n][i] ), 480, 232 + i * 32 );
					}
				}
			} else {
				__setColor( app, 0x00ffff );

				if ( japan ) {
					_drawString( "■依頼主：" + quest_setumei_tbl[n][0], 190, 232 );
					_drawString( "■場所：" + quest_setumei_tbl[n][1], 480, 232 );
				} else {
					_drawString( "■Client：" + e_quest_setumei_tbl[n][0], 190, 232 );
					_drawString( "■Location：" + e_quest_setumei_tbl[n][1], 480, 232 );
				}

				__setColor( app, 0xffffff );

				for ( i = 0; i < 3; i++ ) {
					if ( japan ) {
						drawStringCenter( get_quest_setumei_chg( app, quest_setumei_tbl[n][i + 2] ), 480, 296 + i * 32 );
					} else {
						drawStringCenter( get_quest_setumei_chg( app, e_quest_setumei_tbl[n][i + 2] ), 480, 296 + i * 32 );
					}
				}

				__setColor( app, 0xffff00 );
				if ( japan ) {
					_drawString( "■報酬：" + get_quest_setumei_chg( app, quest_setumei_tbl[n][5] ), 264, 424 );
				} else {
					_drawString( "■Reward:" + get_quest_setumei_chg( app, e_quest_setumei_tbl[n][5] ), 264, 424 );
				}
			}

			__setColor( app, 0xffffff );

			// Uses the first row that matches the quest and has its enable flag above 0; the
			// remaining count (required minus killed) indexes num_str_large for its text.
			for ( i = 0; i < sub_quest_mon_cnt.GetLength( 0 ); i++ ) {
				if ( n == sub_quest_mon_cnt[i, 0] && app.scr_flg[sub_quest_mon_cnt[i, 1]] > 0 ) {

					int num_tough, num_hit;

					num_tough = sub_quest_mon_cnt[i, 2];
					num_hit = app.scr_flg[sub_quest_mon_cnt[i, 3]];

					if ( japan )
						drawStringCenter( "残り討伐数: " + num_str_large[num_tough - num_hit], 480, 360 );
					else
						drawStringCenter( "Left to kill: " + e_num_str_large[num_tough - num_hit], 480, 360 );
					break;
				}
			}
		}

		if ( app.have_item_list_max > 1 ) {
			//上下矢印
			int ptn_width = get_ptn_width( app, 281 );
			int ptn_height = get_ptn_height( app, 281 );

			// Arrows are pinned to the screen edges through screen_ofx rather than to the window.
			draw_ptn( app, 281, -screen_ofx, 278 );
			sys_key_req( KEY_DIR_SC_UP, -screen_ofx, 278, ptn_width, ptn_height, 1, 2 );

			draw_ptn( app, 282, 960 - ptn_width + screen_ofx, 278 );
			sys_key_req( KEY_DIR_SC_DN, 960 - ptn_width + screen_ofx, 278, ptn_width, ptn_height, 1, 2 );

			setFont( 0, 24 );
			__setColor( app, 0xffffff );
			setHutiColor( app, 0 );

			if ( w == 0 && app.itemIdx != app.have_item_list_max - 1 ) {
				window_draw3( app, 377, 540, 206, 70, 0x4040 );
				if ( japan ) drawString_sub( app, "進行中検索", 480, 560, 0x5 );
				else drawString_sub( app, "Current", 480, 560, 0x5 );
				sys_key_req( KEY_DIR_0, 377, 540, 206, 70, 1, 2 );
			} else if ( w == 1 ) {
				if ( app.genCnt >= 2 || ( app.genCnt == 1 && app.scr_flg[400 + n] != 1 ) ) {
					window_draw3( app, 377, 540, 206, 70, 0x4040 );
					if ( japan ) drawString_sub( app, "未解決検索", 480, 560, 0x5 );
					else drawString_sub( app, "Unresolved", 480, 560, 0x5 );
					sys_key_req( KEY_DIR_0, 377, 540, 206, 70, 1, 2 );
				}
			}

			setFont( 0, 14 );
		}
	} else {
		__setColor( app, 0xffffff );

		if ( japan ) {
			drawStringCenter( "受注しているクエストがありません。", 480, 326 );
		} else {
			drawStringCenter( "No subquests yet accepted!", 480, 326 );
		}
	}
}

private void menu_quest_ret( GameLib app ) {
	app.sftKeyChg = 3;
	app.sftKeyChg2 = 0;
	app.sub_cock_draw_cancel_flg = 0;

	if ( japan ) app.menu_title = "QUEST";
	else app.menu_title = "Quest";

	kill_menu();
}

//────────────────────────────────────────

private void menu_rireki_init( GameLib app ) {
	if ( japan ) app.menu_title = "TROPHY";
	else app.menu_title = "Trophy";

	app.sub_cock_draw_cancel_flg = 1;

	// genCnt becomes the total of all positive map_item_max_tbl entries and serves as the
	// denominator of the 1105 row.
	app.genCnt = 0;

	int i, j;
	for ( i = 0; i < map_item_max_tbl.Length; i++ ) {
		for ( j = 0; j < map_item_max_tbl[i].Length; j++ ) {
			if ( map_item_max_tbl[i][j] > 0 ) app.genCnt += map_item_max_tbl[i][j];
		}
	}

	add_menu( menu_rireki_ctrl, menu_rireki_draw, menu_rireki_ret );

	gpg_key_init( app );
}//新規

private void menu_rireki_ctrl( GameLib app ) {
	gpg_key_ctrl( app );
}

private void menu_rireki_draw( GameLib app ) {
	int i, j;
	int max;
	long all_num = 0;

	// Each row holds a scr_hensu index, a read mode (0 reads one value, 1 uses sint_get, 2 uses
	// sint_get2 over three consecutive indices) and a scr_flg index whose level, 0 to 3, sets the
	// medals shown.
	int[][] para_idx_tbl = new int[][] {
		new int[] { 1097, 1, 160 },
		new int[] { 1099, 1, 161 },
		new int[] { 1101, 1, 162 },
		new int[] { 1085, 1, 163 },
		new int[] { 1103, 1, 164 },
		new int[] { 1010, 1, 165 },
		new int[] { 1012, 0, 166 },
		new int[] { 1009, 0, 167 },
		new int[] { 1005, 1, 168 },
		new int[] { 1078, 0, 169 },
		new int[] { 1079, 2, 170 },
		new int[] { 1003, 1, 171 },
		new int[] { 1105, 0, 172 }
	};

	if ( japan ) max = rireki_str_tbl.Length;
	else max = e_rireki_str_tbl.Length;

	window_draw3( app, 60, 118, 840, 492, 512 );

	__setColor( app, 0xffffff );

	for ( i = 0; i < max; i++ ) {
		// Rows 10 and 11 show placeholder text until scr_flg 134 and 133, respectively, are set;
		// their numbers are hidden too.
		if ( i == 10 && app.scr_flg[134] == 0 || i == 11 && app.scr_flg[133] == 0 ) {
			if ( japan ) _drawString( "？？？？？？？？？？", 162, 146 + i * 34 );
			else _drawString( "???", 162, 146 + i * 34 );
		} else if ( japan ) {
			_drawString( rireki_str_tbl[i], 162, 146 + i * 34 );
		} else {
			_drawString( e_rireki_str_tbl[i], 162, 146 + i * 34 );
		}

		if ( para_idx_tbl[i][1] == 0 ) {
			all_num = app.scr_hensu[para_idx_tbl[i][0]];
		} else if ( para_idx_tbl[i][1] == 1 ) {
			all_num = sint_get( app, app.scr_hensu, para_idx_tbl[i][0] );
		} else {
			all_num = sint_get2( app, app.scr_hensu, para_idx_tbl[i][0], para_idx_tbl[i][0] + 1, para_idx_tbl[i][0] + 2 );
		}

		// This row is drawn as a count over genCnt, with pattern 153 between the two numbers.
		if ( para_idx_tbl[i][0] == 1105 ) {
			draw_kazu_img( app, all_num, 1, 698, 149 + i * 34, 0, 1 );
			draw_ptn_sub( app, 153, 710, 149 + i * 34, 42, 42, 0 );
			draw_kazu_img( app, app.genCnt, 1, 746, 149 + i * 34, 0, 1 );
		} else if ( ( i != 10 || app.scr_flg[134] != 0 ) && ( i != 11 || app.scr_flg[133] != 0 ) ) {
			draw_kazu_img( app, all_num, 1, 746, 149 + i * 34, 0, 1 );
		}

		// Draws patterns 170, 171 and 172 for each level the row's flag has reached.
		for ( j = 0; j < 3; j++ ) {
			if ( app.scr_flg[para_idx_tbl[i][2]] >= 1 + j ) {
				draw_ptn_sub( app, 170 + j, 774 + j * 32, 144 + i * 34, 100, 100, 0 );
			}
		}
	}

	gpg_key_draw( app );
}

private void menu_rireki_ret( GameLib app ) {
	app.sub_cock_draw_cancel_flg = 0;
	app.genCnt = 0;

	if ( japan ) app.menu_title = "SYSTEM";
	else app.menu_title = "System";

	kill_menu();
}

//────────────────────────────────────────

private void menu_senjyutu_init( GameLib app ) {
	app.selSys = app.selMnu;

	app.sftKeyChg2 = 0;

	app.itemIdx = 0;
	app.itemIdxSta = 0;

	app.sftKeyChg2 = 0;

	int i;

	// Picks the first party slot whose character id is 0 or 4; if none matches, show_chr keeps its
	// previous value.
	for ( i = 0; i < player_num_get( app ); i++ ) {
		if ( app.scr_hensu[269 + i] == 0 || app.scr_hensu[269 + i] == 4 ) {
			app.show_chr = ( sbyte )i;
			break;
		}
	}

	use_skill_list_set( app, 4, app.scr_hensu[269 + app.show_chr], 3 );
}//新規
}
