/*
 * Keeps a bounded log of the script message lines that have been shown and presents it as a
 * scrollable history screen; it also runs a multi-step selection and confirmation menu.
 * msg_rireki_set moves pending lines into the scr_keep_msg log. rireki_init places the view at the
 * newest lines and starts a fade. rireki_draw is then called once per frame to fade in, draw the
 * visible rows and handle closing, dragging, flinging, the scroll bar and key stepping.
 * kakin_chk_ctrl is a per-frame state machine driven by selSys, selGrp, selItm and selAsk, and
 * kakin_sel_ctrl_init rebuilds its top-level list.
 */
using UnityEngine;

//=================================================
//	履歴・回想
//=================================================
public partial class gameSystem
{

	/*--------------------------------------*/
	//	履歴保存
	/*--------------------------------------*/
	void msg_rireki_set( GameLib app ) {

		// Only slots holding something other than an empty string or a single space are logged,
		// but every one of the four now_scr_msg slots is cleared either way.
		for( int i=0; i<4; i++ ) {
			if( app.save_now_scr_msg[i] != string.Empty && app.save_now_scr_msg[i] != " " ) {
				// When the log is full, every entry shifts down one place and the oldest is lost.
				// The index is then decremented so the new line lands in the last slot and the
				// index never passes KEY_DIR_ANA_ALL.
				if( app.scr_keep_msg_idx == KEY_DIR_ANA_ALL ) {
					for( int j=1; j<KEY_DIR_ANA_ALL; j++ ) {
						app.scr_keep_msg[j-1] = app.scr_keep_msg[j];
						app.scr_keep_name_idx[j-1] = app.scr_keep_name_idx[j];
					}
					app.scr_keep_msg_idx--;
				}
				app.scr_keep_msg[app.scr_keep_msg_idx] = app.save_now_scr_msg[i];
				// -1 marks a plain line. Slot 0 is marked 1 and its text is kept in keep_scr_name,
				// and rireki_draw draws any entry whose mark is not -1 in yellow.
				app.scr_keep_name_idx[app.scr_keep_msg_idx] = -1;
				if( i == 0 ) {
					app.scr_keep_name_idx[app.scr_keep_msg_idx] = 1;
					app.keep_scr_name = app.save_now_scr_msg[i];
				}
				// Clearing the pending slot keeps the same line from being logged twice on the
				// next call.
				app.save_now_scr_msg[i] = string.Empty;
				app.scr_keep_msg_idx++;
			}
			app.now_scr_msg[i] = string.Empty;
		}
		app.key_zero_cnt_time = 0;

	}



	/*--------------------------------------*/
	//	履歴初期化
	/*--------------------------------------*/
	void rireki_init( GameLib app ) {

		app.itemIdx = 0;
		// itemIdxSta is a pixel offset with KEY_DIR_20 pixels per row, so starting (count -
		// KEY_DIR_5) rows down shows the newest KEY_DIR_5 lines. With fewer lines than that the
		// result is negative and is clamped to 0.
		app.itemIdxSta = (app.scr_keep_msg_idx - KEY_DIR_5) * KEY_DIR_20;
		if( app.itemIdxSta < 0 ) {app.itemIdxSta=0;}
		app.sftKeyChg2 = 0;
		app.rireki_disp_flg = 1;

		app.genCnt = 0;
		// genFlg drives the 10-frame fade in rireki_draw, and genCnt is the fling velocity, where
		// 0 means no inertia.
		app.genFlg = 10;
	}



	/*--------------------------------------*/
	//	履歴描画
	/*--------------------------------------*/
	void rireki_draw( GameLib app ) {

		int i, yd, yd2, kk;
		int scr_msg_y;
		int ITEM_BAR_XPOS = KEY_ALL_WORK_IDX; 
		int ITEM_BAR_YPOS = 382; 
		int POS, PAS, CPOS, WID, time1;
		app.not_key_zero_cnt_time = 3;
		app.key_zero_cnt_time = 0;
		app.scr_msg_draw_cnt_old = app.scr_msg_draw_cnt = 0;
		shared_data.sys_window_flg &= ~1;
		shared_data.sys_window_flg |= 0x20;


		// The fill level (10-genFlg)*7 rises from 7 to 70, matching the static fill below. The
		// early return skips text and input until the fade ends.
		if( app.genFlg > 0 ) {
			app.genFlg--;
			fillRectGradationRGB( 0-screen_ofx, 0, screen_width, 640, 0, 0, (10-app.genFlg)*7, (10-app.genFlg)*7, 0 );
			cock_waku_draw( app, 0 );
			return;
		}
		fillRectGradationRGB( 0-screen_ofx, 0, screen_width, 640, 0, 0, 70, 70, 0 );


		draw_ptn( app, 323, 0-screen_ofx-195, 0-screen_ofy );
		__setColor( app, 0xffffff );
		setHutiColor( app, 0 );
		if( japan == true ) {
			drawString_sub( app, "履歴", 0-screen_ofx+182,0-screen_ofy+9, 5 );
		}else {
			drawString_sub( app, "Conversation History", 0-screen_ofx+182+12,0-screen_ofy+9, 5 );
		}

		// CPOS is split into the first visible row and the pixel remainder inside it. For example,
		// an offset of two whole rows plus 7 pixels gives scr_msg_y 2 and CPOS 7, which shifts
		// every row up 7 pixels.
		CPOS = app.itemIdxSta + app.itemIdx;
		scr_msg_y = CPOS / KEY_DIR_20;
		CPOS   %= KEY_DIR_20;
		kk = KEY_DIR_5;
		// A nonzero remainder leaves one extra row partly visible at the bottom, so it is drawn as
		// well.
		if( CPOS != 0 ) {kk++;}

		// The clip cuts the partly scrolled rows at the top and bottom of the list area, and the
		// pop restores the previous clip.
		setClipPush();
		setClip( 100, 88, 800, 552 );
		for( i=0;i<kk;i++) {
			if( i >= app.scr_keep_msg_idx ) {break;}
			__setColor( app, 0xffffff );
			if( app.scr_keep_name_idx[i+scr_msg_y] != -1 ) {
				__setColor( app, 0xffff00 );
			}
			_drawString( app.scr_keep_msg[i+scr_msg_y], 104, 88+i*KEY_DIR_20-CPOS );
		}
		setClipPop();

		// The bar is given the total content height (rows times KEY_DIR_20), the 544-pixel visible
		// height and the current offset.
		draw_item_bar_analog( app, KEY_DIR_18, ITEM_BAR_XPOS, ITEM_BAR_YPOS, app.scr_keep_msg_idx*KEY_DIR_20, 544,  app.itemIdxSta+app.itemIdx );

		// Dragging is only registered once the log has at least KEY_DIR_5 lines.
		if( app.scr_keep_msg_idx >= KEY_DIR_5 ) {
			drag_area_set(0, 100, 88, 860+screen_ofx, 552, 0,0,0, 0,0,0, 0,0);
		}


		app.sftKeyChg = 3;
		// The back key closes the history. When Scr_lock_chk holds, the soft keys are changed as
		// well.
		if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {
			snd_req_sub( app, 14, 1 );
			app.rireki_disp_flg = 0;
			if( Scr_lock_chk(app) == true ) {
				app.sftKeyChg = 0;
				app.sftKeyChg2 = KEY_DIR_29;
			}
		}else {
			// drag_ctrl reports a phase in yd and a displacement in yd2. A pending fling (genCnt)
			// is handled even with no new displacement.
			yd = drag_ctrl(0, out time1, out yd2, out POS, out PAS, out WID, true);
			if( yd2 != 0 || app.genCnt != 0 ) {
				// genCnt is fixed point scaled by 65535; each frame the offset moves by its whole
				// part with the sign reversed, then it decays to 85%. For example, 30 gives 25,
				// 21, 18, 15, 12, 10, 8, 7, 5, and it stops once the whole part is within ±5. A
				// new touch (drag_start_y[0] != -1) cancels it.
				if( app.genCnt != 0 ) {
					if( drag_start_y[0] != -1 ) {
						app.genCnt = 0;
					}else {
						app.itemIdxSta += app.genCnt*-1/65535;
						app.genCnt = app.genCnt*85/100;
						if( (app.genCnt/65535) <= 5 && (app.genCnt/65535) >= -5 ) {
							app.genCnt = 0;
						}
					}

					// Hitting either end stops the inertia and resets the drag start point, so
					// continued dragging starts again from the clamped position.
					if( (app.itemIdxSta+app.itemIdx) < 0 ) {
						app.itemIdxSta = 0;
						app.itemIdx = 0;
						app.genCnt = 0;
						drag_ctrl_start_pos_set(0,0,0);

					}else if( (app.itemIdxSta+app.itemIdx+544) > (app.scr_keep_msg_idx*KEY_DIR_20) ) {
						app.itemIdxSta = app.scr_keep_msg_idx*KEY_DIR_20-544;
						app.itemIdx = 0;
						app.genCnt = 0;
						drag_ctrl_start_pos_set(0,0,0);
					}
				}else {
					// The sign is inverted so the content follows the finger. The displacement is
					// held in itemIdx as a temporary offset until the drag ends.
					yd2 *= -1;
					app.itemIdx = (short)yd2;
					// Phase 0 folds the drag into itemIdxSta and clamps it, phase 1 clamps while
					// dragging, and the two ranges below start a fling.
					if( yd == 0 ) {

						app.itemIdxSta += app.itemIdx;
						app.itemIdx = 0;
						if( app.itemIdxSta < 0 ) {
							app.itemIdxSta = 0;
						}else if( (app.itemIdxSta+544) > (app.scr_keep_msg_idx*KEY_DIR_20) ) {
							app.itemIdxSta = app.scr_keep_msg_idx*KEY_DIR_20-544;
						}
					}else if( yd == 1 ) {
						if( (app.itemIdxSta+app.itemIdx) < 0 ) {
							app.itemIdxSta = 0;
							app.itemIdx = 0;
							drag_ctrl_start_pos_set(0,0,0);
						}else if( (app.itemIdxSta+app.itemIdx+544) > (app.scr_keep_msg_idx*KEY_DIR_20) ) {
							app.itemIdxSta = app.scr_keep_msg_idx*KEY_DIR_20-544;
							app.itemIdx = 0;
							drag_ctrl_start_pos_set(0,0,0);
						}
					}else if( yd >= 6 && yd <= 9 ) {
							// The speed grows by 10 per phase step above the first. A negative
							// genCnt increases the offset, so this range flings toward later lines
							// and the next one toward earlier lines.
							app.genCnt = -(KEY_DIR_8+(yd-6)*10)*65535;
							app.itemIdxSta += app.itemIdx;
							app.itemIdx = 0;

					}else if( yd >= 14 && yd <= KEY_DIR_5 ) {
							app.genCnt = (KEY_DIR_8+(yd-14)*10)*65535;
							app.itemIdxSta += app.itemIdx;
							app.itemIdx = 0;
					}
				}
			}else if( (app.joy & _KEY_DIR_ANA_ALL3) != 0 ) {
				// The cursor position is mapped to a 0..65535 fraction of the bar length
				// (ITEM_BAR_YPOS-65) and then scaled to the maximum offset. For example, a cursor
				// halfway down gives about half of (count-KEY_DIR_5)*KEY_DIR_20.
				i = get_analog_item_bar_cur_pos( app, ITEM_BAR_XPOS+KEY_DIR_20, ITEM_BAR_YPOS-65, 0, 2 );
				kk = i * 65535 / (ITEM_BAR_YPOS-65);
				app.itemIdxSta = (app.scr_keep_msg_idx-KEY_DIR_5) * KEY_DIR_20 * kk/65535;

				if( app.itemIdxSta < 0 ) {
					app.itemIdxSta = 0;
				}
			}else if( app.scr_keep_msg_idx > KEY_DIR_5 ) {
				// Bit 1 steps one row back and wraps to the bottom when already at the top. Bit 8
				// steps one row forward and wraps to the top when exactly at the bottom.
				if( (app.joyCnt & 1) != 0 ) {
					if( app.itemIdxSta > 0 ) {
						app.itemIdxSta -= KEY_DIR_20;
						if( app.itemIdxSta < 0 ) {app.itemIdxSta = 0;}
					}else {
						app.itemIdxSta = (app.scr_keep_msg_idx-KEY_DIR_5)*KEY_DIR_20;
						if( app.itemIdxSta < 0 ) {app.itemIdxSta = 0;}
					}
					app.itemIdx = 0;
				}else if( (app.joyCnt & 8) != 0 ) {
					if( app.itemIdxSta+544 == app.scr_keep_msg_idx*KEY_DIR_20 ) {
						app.itemIdxSta = 0;
					}else {
						app.itemIdxSta += KEY_DIR_20;
						if( (app.itemIdxSta+544) > (app.scr_keep_msg_idx*KEY_DIR_20) ) {
							app.itemIdxSta = app.scr_keep_msg_idx*KEY_DIR_20-544;
						}
					}
					app.itemIdx = 0;
				}
			}
		}

		cock_waku_draw( app, 0 );


	}


	/// <summary>
	/// With japan set the list gets one extra entry, and sel becomes the initial cursor.
	/// </summary>
	void kakin_sel_ctrl_init( GameLib app, int sel ) {
		if( japan == true ) {
			sel_ctrl_init( app, 0, sel, 3+1 );
		}else {
			sel_ctrl_init( app, 0, sel, 3 );
		}
	}



	/// <summary>
	/// selSys 0 is the top-level list and selSys 1 runs the screen chosen by selGrp.
	/// </summary>
	void kakin_chk_ctrl( GameLib app ) {
		int APP_sel; 
		int a;
		int room_size_x;
		int room_size_y;
	int tmp, web_y;
		int flag = 0;

		app.cptDrw |= ( 1 << 26 ); 

		// When opened outside the shop with a menu pending and no title jump, the frame belongs to
		// menu_ctrl instead.
		if( app.kakin_shop_flg == 0 && app.mnuFlg != 0 && app.title_jump == 0 ) {
			menu_ctrl( app );
			return;
		}

		if( app.selSys == 0 ) {
			// Back from outside the shop writes script variables 276 and 277; inside the shop it
			// sets kakin_shop_flg to 99.
			if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {
				snd_req_sub( app, KEY_DIR_3, 1 );

				// 課金所から
				if( app.kakin_shop_flg == 0 ) {
					app.scr_hensu[276] = 1;
					app.scr_hensu[277] = 0;
				}else {
					app.kakin_shop_flg = 99;
				}
				app.not_flip_cnt = 1;

			}else {
				// Until this sys_save entry is set, only the keys in mask 5120 are accepted; they
				// set it and save sys_save.
				if( app.sys_save[KEY_DIR_ASTER] == 0 ) {
					if( (app.joyTrg & 5120) != 0 ) {		// 初回のみリセットする（ユーザーサポート＆規約）
						snd_req_sub( app, 14, 1 );
						app.sys_save[KEY_DIR_ASTER] = 1;
						data_idx_save( app,app.sys_save, 0,0,256 );
					}
				}else {

					// A shortcut key jumps straight to a group, and pressing the shortcut of the
					// group already selected counts as confirming it. This only happens when none
					// of the keys in mask 1225 are held.
					if( (app.joyCnt & 1225) == 0 && (app.joyTrg & (4096*7+4096*8)) != 0 ) {
						APP_sel = get_sc_key_idx( app.joyTrg & (4096*7+4096*8) );
						if( app.selGrp != APP_sel ) {
							app.selGrp = APP_sel;
							kakin_sel_ctrl_init( app, app.selGrp );
							snd_req_sub( app, KEY_DIR_1, 1 );
						}else {
							flag = 1;
						}
					}

					if( (app.joyTrg & _KEY_DIR_SELECT) != 0 || flag != 0) {
						tmp = sint_get( app, app.kakin_hensu, 0 );
						// Group 1 only opens while the kakin_hensu value is below 11400. Every
						// opened screen starts with selAsk 1.
						if( app.selGrp != 1 || tmp < 11400 ) {
							snd_req_sub( app, 14, 1 );
							app.sftKeyChg = 3;
							app.selSys = 1;
							app.selItm = 0;	
							app.selAsk = 1;
							if( app.selGrp == 0 ) { // Pay ?
								shop_menu_make( app, 9, 0 );
							}else if( app.selGrp == 3 ) {
								room_size_x = 900;
								room_size_y = 500;
								// The 900x500 web view is centred horizontally and placed 100
								// pixels down.
								tmp = (screen_width - room_size_x)/2;
								web_y = 0+100;
								web_view_req("http://www.publisher.example/asct/asct.html",tmp,web_y,room_size_x,room_size_y);
							}
						}
					}else {
						app.selGrp = (sbyte)sel_ctrl( app );
					}
				}
			}
		}else if( app.selSys == 1 ) {
			if( app.selGrp == 0 ) {
				// selItm 0 is the first prompt, 1 and 5 are yes/no questions, 2 to 4 belong to
				// select_shop_item, and 6 waits for a key.
				if( app.selItm == 0 ) {
					if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {
						snd_req_sub( app, KEY_DIR_3, 1 );
						app.selSys = 0;
					}else if( (app.joyTrg & 5120) != 0 ) {
						snd_req_sub( app, 14, 1 );
						app.selItm = 1;
						app.selAsk = 0;
				// The value and the first 2000 scr_flg entries are snapshotted so that selItm 5
				// can restore them.
				app.keep_kakin_point = sint_get( app, app.kakin_hensu, 0 );
				for( a = 0; a < 2000; a++ ) {
					app.mem_flg_btl[a] = app.scr_flg[a];
				}
					}
				}else if( app.selItm == 1 ) {
					// flag 2 marks back, which forces the answer to 1.
					if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {	// B
						flag = 2;
					}
					if( (app.joyCnt & 1225) == 0 && flag == 0 && (app.joyTrg & (4096*3+4096*0)) != 0 ) {
						APP_sel = get_sc_key_idx( app.joyTrg & (4096*3+4096*0) );
						if( app.selAsk != APP_sel ) {
							app.selAsk = APP_sel;
							snd_req_sub( app, KEY_DIR_1, 1 );
						}else {
							flag = 1;
						}
					}
					if( (app.joyTrg & _KEY_DIR_SELECT) != 0 || flag != 0) {
						if( flag == 2 ) {
							app.selAsk = 1;
							snd_req_sub( app, KEY_DIR_3, 1 );
						}else {
							snd_req_sub( app, 14, 1 );
						}
						// Answer 0 goes on to item selection. Otherwise, if the value changed
						// since the snapshot, a second question follows; if not, the top list is
						// rebuilt.
						if( app.selAsk == 0 ) {
							app.selItm = 2;
							app.sftKeyChg = 3;
						}else if( app.keep_kakin_point != sint_get(app,app.kakin_hensu,0) ) {
							app.selItm = 5;
							app.selAsk = 1;
							app.sftKeyChg = 3;
						}else {
							app.sftKeyChg = 4;
							app.selSys = 0;
							kakin_sel_ctrl_init( app, app.selGrp );
						}
					}else if( (app.joyTrg & (1+8)) != 0 ) {
						snd_req_sub( app, KEY_DIR_1, 1 );
						// Keys 1 and 8 toggle the answer between 0 and 1.
						app.selAsk = (app.selAsk+1)&1;
					}
				}else if( app.selItm >= 2 && app.selItm <= 4 ) {
					select_shop_item(app,9);
				}else if( app.selItm == 5 ) {
					if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {// B
						flag = 2;
					}
					if( (app.joyCnt & 1225) == 0 && flag == 0 && (app.joyTrg & (4096*3+4096*0)) != 0 ) {
						APP_sel = get_sc_key_idx( app.joyTrg & (4096*3+4096*0) );
						if( app.selAsk != APP_sel ) {
							app.selAsk = APP_sel;
							snd_req_sub( app, KEY_DIR_1, 1 );
						}else {
							flag = 1;
						}
					}
					if( (app.joyTrg & _KEY_DIR_SELECT) != 0 || flag != 0) {
						if( flag == 2 ) {
							app.selAsk = 1;
							snd_req_sub( app, KEY_DIR_3, 1 );
						}else {
							snd_req_sub( app, 14, 1 );
						}
						// Answer 0 calls kakin_menu_save_init with 3. Any other answer restores
						// the snapshot, resets the held-item list and shows selItm 6.
						if( app.selAsk == 0 ) {
							kakin_menu_save_init( app, 3 );
						}else {
							app.selItm = 6;
					sint_set( app, app.kakin_hensu, 0, app.keep_kakin_point );
					for( a = 0; a < 2000; a++ ) {
						app.scr_flg[a] = app.mem_flg_btl[a];
					}
					have_item_list_reset(app);

				}
					}else if( (app.joyTrg & (1+8)) != 0 ) {
						snd_req_sub( app, KEY_DIR_1, 1 );
						app.selAsk = (app.selAsk+1)&1;
					}
				}else if( app.selItm == 6 && (app.joyTrg & 5376) != 0 ) {
					if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {
						snd_req_sub( app, KEY_DIR_3, 1 );
					}else {
						snd_req_sub( app, 14, 1 );
					}
					app.sftKeyChg = 4;
					app.selSys = 0;
					kakin_sel_ctrl_init( app, app.selGrp );
				}


			}else if( app.selGrp == 1 ) {
				// Groups 1 and 2 are yes/no screens, where yes calls kakin_menu_save_init with the
				// group number.
				if( (app.joyCnt & 1225) == 0 && (app.joyTrg & (4096*3+4096*0)) != 0 ) {
					APP_sel = get_sc_key_idx( app.joyTrg & (4096*3+4096*0) );
					if( app.selAsk != APP_sel ) {
						app.selAsk = APP_sel;
						snd_req_sub( app, KEY_DIR_1, 1 );
					}else {
						flag = 1;
					}
				}

				if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
					app.selSys = 0;
		      		app.sftKeyChg = 4;

				}else if( (app.joyTrg & _KEY_DIR_SELECT) != 0 || flag != 0 ) {
					snd_req_sub( app, 14, 1 );
					if( app.selAsk == 0 ) {
				kakin_menu_save_init(app,(short)app.selGrp);
					}else {
					app.selSys = 0;
		      		app.sftKeyChg = 4;

					}
				}else if( (app.joyTrg & (1+8)) != 0 ) {
					snd_req_sub( app, KEY_DIR_1, 1 );
					app.selAsk = (app.selAsk+1)&1;
				}
			}else if( app.selGrp == 2 ) {
				if( (app.joyCnt & 1225) == 0 && (app.joyTrg & (4096*3+4096*0)) != 0 ) {
					APP_sel = get_sc_key_idx( app.joyTrg & (4096*3+4096*0) );
					if( app.selAsk != APP_sel ) {
						app.selAsk = APP_sel;
						snd_req_sub( app, KEY_DIR_1, 1 );
					}else {
						flag = 1;
					}
				}

				if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
					app.selSys = 0;
		      		app.sftKeyChg = 4;

				}else if( (app.joyTrg & _KEY_DIR_SELECT) != 0 || flag != 0 ) {
					snd_req_sub( app, 14, 1 );
					if( app.selAsk == 0 ) {
						kakin_menu_save_init( app,2 );
					}else {
					app.selSys = 0;
		      		app.sftKeyChg = 4;

					}
				}else if( (app.joyTrg & (1+8)) != 0 ) {
					snd_req_sub( app, KEY_DIR_1, 1 );
					app.selAsk = (app.selAsk+1)&1;
				}
			}else if( app.selGrp == 3 ) {
				// The web view stays until web_view_ctrl returns nonzero.
				if( web_view_ctrl(app) != 0 ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
					app.selSys = 0;
		      		app.sftKeyChg = 4;
				}
			}else if( app.selGrp == 4 ) {
				if( (app.joyCnt & 1225) == 0 && (app.joyTrg & (4096*3+4096*0)) != 0 ) {
					APP_sel = get_sc_key_idx( app.joyTrg & (4096*3+4096*0) );
					if( app.selAsk != APP_sel ) {
						app.selAsk = APP_sel;
						snd_req_sub( app, KEY_DIR_1, 1 );
					}else {
						flag = 1;
					}
				}

				if( (app.joyTrg & _KEY_DIR_SOFT1) != 0 ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
					// With no title jump, a 9 in script variable 277 hands control back to the
					// script; otherwise the top list returns. After a title jump, the saved phase
					// and BGM are restored and the soft keys are cleared.
					if( app.title_jump == 0 ) {
						tmp = app.scr_hensu[277];
						if( tmp == 9 ) {
							app.scr_hensu[276] = 1;
							app.scr_hensu[277] = 0;
						}else {
							app.selSys = 0;
				      		app.sftKeyChg = 4;
				    	}
				  	}else {
				  		app.title_jump = 0;
				  		app.gamPha = app.bk_gamPha;
				  		bgm_req( app, app.bk_bgm );
						app.selSys = 0;
						app.sftKeyChg = 0;
						app.sftKeyChg2 = 0;
				  	}
				}else if( (app.joyTrg & _KEY_DIR_SELECT) != 0 || flag != 0) {
					snd_req_sub( app, 14, 1 );
					// Yes after a title jump calls review_jump_set before the same restore.
					if( app.selAsk == 0 ) {
						if( app.title_jump == 0 ) {
							kakin_menu_save_init( app,0);
						}else {
					  		review_jump_set(app);
							app.title_jump = 0;
							app.gamPha = app.bk_gamPha;
							bgm_req( app, app.bk_bgm );
							app.selSys = 0;
							app.sftKeyChg = 0;
							app.sftKeyChg2 = 0;
					  	}
					}else {
						if( app.title_jump == 0 ) {
							tmp = app.scr_hensu[277];
							if( tmp == 9 ) {
								app.scr_hensu[276] = 1;
								app.scr_hensu[277] = 0;
							}else {
								app.selSys = 0;
					      		app.sftKeyChg = 4;
					    	}
					  	}else {
					  		app.title_jump = 0;
					  		app.gamPha = app.bk_gamPha;
					  		bgm_req( app, app.bk_bgm );
							app.selSys = 0;
							app.sftKeyChg = 0;
							app.sftKeyChg2 = 0;
					  	}
					}
				}else if( (app.joyTrg & (1+8)) != 0 ) {
					snd_req_sub( app, KEY_DIR_1, 1 );
					app.selAsk = (app.selAsk+1)&1;
				}
			}
		}
	}
}
