/*
 * Runs one frame of the game from the shared GameLib state. The first checks can take the whole
 * frame: the first call ever, pending black background frames, game_center_ctrl, an open dialog,
 * or a table-driven loading sequence. Otherwise the frame timers advance and the code switches on
 * app.gamPha. Most phases have an init case that sets fields, changes gamPha and jumps with goto
 * case into its per-frame case, so a screen is set up and drawn in the same frame. Phases move
 * only by writing gamPha, which the next call reads. Most paths end in default, which applies
 * soft-key label requests and per-frame checks.
 */
using UnityEngine;
using System;

public partial class gameSystem
{
	 /// <summary>
	 /// Called once per frame. The scratch locals below are reused with different meanings in
	 /// different phases (d0 is a y position in one case and a window style in another), so no
	 /// value carries from one case to another.
	 /// </summary>
	 void paint_sub( GameLib app)
	{
		int i, j;
		int buf;
		bool f;
		int d0, d1, n, n2;
		int x, y, w, h;
		int ret;
		long tag;
		int buf2;
		string str, str2;
	
		// The very first call only marks initialisation done and draws the start screen; normal
		// processing starts on the next call.
		if ( app.init_flg == 0 ) {
			app.init_flg = 1;
			init_start_draw();
			return;
		}

		// While back_draw_cnt is positive, each call only clears to black and counts down. For
		// example, a count of 3 gives three black frames before any other code runs.
		if ( back_draw_cnt > 0 ) {
			//背景色を描画する
			__setColor( app, 0x000000 );
			_fillRect( 0, 0, ConstN.SW,  ConstN.SH );
			back_draw_cnt--;
			return;
		}

		// A nonzero result from game_center_ctrl ends the frame before the font reset, key reading
		// and phase code.
		if ( game_center_ctrl( app ) != 0 ) return;

		//フォントは毎フレーム０がデフォルト
		setFont( 0, KEY_DIR_14 );

		// Input is read here, before the dialog and phase code, so every joyTrg and joyCnt test
		// below sees this frame's keys.
		key_proc( app );

		// chr_soubi_keep runs only while keep_data_chk_start is set; the default branch runs
		// ijyou_soubi_chk under the same flag at the end of the frame.
		if ( app.keep_data_chk_start != 0 ) chr_soubi_keep( app );

		zoom_normal_flg = 0;

		// An open dialog takes the frame: it is drawn, and a trigger in the 0x2400 bits closes it.
		// Either way the function returns here without running the phase switch.
		if ( app.dialogFlg != 0 ) {
			dialog( app, "rewrite" );
			if ( ( app.joyTrg & 0x2400 ) != 0 ) {
				// not_flip_cnt 2 is set only when the dialog closes over phase KEY_DIR_1 or phase
				// 10.
				if ( app.gamPha == KEY_DIR_1 || app.gamPha == 10 ) {
					app.not_flip_cnt = 2;
				}
				app.diaSubStr = "";
				for ( i = 0; i < 2; i++ ) {
					app.dia_sub_str[ i ] = "";
				}
				app.dia_sub_str_col_num = 0;
				// Closing clears the dialog's sub strings and colour count, asks for a map redraw
				// and sets joy_wait to 5 before the interrupted state is restored.
				app.map_rewrite_flg = 1;
				app.dialogFlg = 0;
				app.dialog_disp_flg = 0;
				app.joy_wait = 5;
				// Bit 19 of mnuFlg picks the restore path. Both paths copy sftKeyNum into
				// sftKeyChg and zero sftKeyNum, so the default branch sees them differ and sets
				// the label again (only a saved 0 gives no redraw). With the bit set, the second
				// label is forced to KEY_DIR_9 and a selection over player_max entries is rebuilt.
				if ( ( app.mnuFlg & ( 1 << 19 ) ) != 0 ) {
					app.sftKeyChg = app.sftKeyNum;
					app.sftKeyNum = 0;
					app.sftKeyChg2 = KEY_DIR_9;
					app.sftKeyNum2 = KEY_DIR_9;
					sel_ctrl_init( app, 2, app.selUse, app.player_max );
					drag_ctrl_wait_set( 0, 5 );
				} else {
					app.sftKeyChg = app.sftKeyNum;
					app.sftKeyNum = 0;
					app.sftKeyChg2 = app.sftKeyNum2;
					app.sftKeyNum2 = 0;
					drag_ctrl_wait_set( 0, 5 );
					// A pending item or skill use is checked again when the dialog closes. Modes
					// 1, 2 and 7 go on only while the item is still owned. Modes 5 and 6 go on
					// only while scr_hensu[410 + user] is at least the cost that ace_shouhi_sp_get
					// reports.
					if ( app.item_use_mode != 0 ) {
						snd_req_sub( app, 14, 1 );
						f = false;
						if ( app.item_use_mode == 1 || app.item_use_mode == 2 || app.item_use_mode == 7 ) {
							if ( get_have_item_num( app, app.use_item_num, 0 ) != 0 ) {
								f = true;
								// Modes 2 and 6 open a one-entry target selection; the other modes
								// that go on open one over player_max entries.
								if ( app.item_use_mode == 2 ) {
									sel_ctrl_init( app, 0, app.selUse, 1 );
								} else {
									sel_ctrl_init( app, 0, app.selUse, app.player_max );
								}
							}
						} else if ( app.item_use_mode == 5 || app.item_use_mode == 6 ) {
							if ( app.scr_hensu[410 + app.use_item_chr] >= ace_shouhi_sp_get( app, btl_narabi_idx_get( app, app.use_item_chr ), skill_data_tbl[app.use_item_num][0], app.use_item_num ) ) {
								f = true;
								if ( app.item_use_mode == 6 ) {
									sel_ctrl_init( app, 0, app.selUse, 1 );
								} else {
									sel_ctrl_init( app, 0, app.selUse, app.player_max );
								}
							}
						}
						// If the use cannot go on, mnuFlg bits 13 and 7 are cleared and the use
						// fields are reset to -1 and 0. selSys also goes back to 0 when
						// have_item_list_max shows no items left.
						if ( !f ) {
							app.mnuFlg &= ~( ( 1 << 13 )|( 1 << 7 ) );
							app.use_item_num = -1;
							app.use_item_chr = -1;
							app.item_use_mode = 0;
							if ( app.have_item_list_max <= 0 ) {
								app.selSys = 0;
							}
							app.sub_cock_draw_cancel_flg = 0;
						}
					}
				}
			}
			return;
		}
		else if ( app.get_res_mode != 0 ) {
			shared_data.sys_window_flg = KEY_DIR_20;
			// Codes 1, 2, 3, 7 and 9 set draw_gage_len to 0, 90, 180, 270 and 360. Code 1 also
			// copies sysTim into curTim. Code 3 needs check_free_size to accept 1024*400,
			// otherwise it stores err_code 2 and returns with the index unchanged. Codes 5, 6 and
			// 10 do nothing here.
			switch ( get_res_mode_tbl[app.get_res_mode-1][app.get_res_mode_idx] ) {
			case 5:
				break;
			case 6:
				break;
			case 1:
				app.curTim = app.sysTim;
				app.draw_gage_len = 0;
				break;
			case 2:
				app.draw_gage_len = (90*1);
				break;
			case 3:
				if ( check_free_size( app, 1024*400 ) == 0 ) {
					shared_data.err_code = 2;
					return;
				}
				char_font_set( app, 1 );
				char_font_set( app, 2 );
				app.datIni = 1;
				app.draw_gage_len = (90*2);
				break;
			case 7:
				app.draw_gage_len = (90*3);
				break;
			case 9:
				app.draw_gage_len = (90*4);
				break;
			case 8:
				// Code 8 waits on coroutine_pha: while it is 1, the index is stepped back so the
				// increment below leaves it on code 8 again.
				if ( coroutine_pha == 1 ) {
					app.get_res_mode_idx--;
				}
				break;
			case 10:
				break;
			}
			// Code 4 is the end marker, and the index stops advancing on it.
			if ( get_res_mode_tbl[app.get_res_mode-1][app.get_res_mode_idx] != 4 ) {
				app.get_res_mode_idx++;
			}
			// Mode 1 draws the start screen. Other modes fill white when scr_flg[101] is 2 and
			// black otherwise, then draw patterns 98 and 99, with curTim setting the second
			// pattern's frame offset.
			if ( app.get_res_mode == 1 ) {
				init_start_draw();
			} else {
				if ( app.scr_flg[101] == 2 ) {
					__setColor( app, 0xffffff );
				} else {
					__setColor( app, 0x000000 );
				}
				_fillRect( 0, 0, ConstN.SW, ConstN.SH );
				draw_ptn_sub2( app, 98, (622), (560) + screen_ofy, 100, 100, 0, icade_col_par_get_sub( 1, app.curTim ), 100, 0,0,0,0,0,0 );
				draw_ptn_sub2( app, 99, (564), (560) + screen_ofy, 100, 100, 0, 100, 100, 0,0,0,0,(app.curTim % 8)*KEY_DIR_SC_DN,0 );
			}	
			// The sequence ends on a frame where sysTim % 8 equals curTim % 8. sysTim does not
			// change in this branch while curTim grows by one each frame, so this takes at most
			// eight frames once code 4 is reached.
			if ( ( get_res_mode_tbl[app.get_res_mode-1][app.get_res_mode_idx] == 4 ) && ( ( app.sysTim % 8 ) == ( app.curTim % 8 ) ) ) {
				app.get_res_mode = 0;
				app.get_res_mode_idx = 0;
				shared_data.sys_window_flg &= ~( 1 << 5 );
			}
			app.curTim++;	
			return;
		}
		// Normal frame timers: sysTim counts frames, curTim cycles 0 to 2 every two frames and
		// curTim2 every four. For example, sysTim 7 gives curTim 0 (7/2 = 3, 3 % 3 = 0) and
		// curTim2 1.
		app.sysTim++;
		app.curTim = ( app.sysTim / 2 ) % 3;
		app.curTim2 = ( app.sysTim / 4 ) % 3;
		app.key_pad_chg_draw = 0;
		// While pad_chg_wait counts down, touch positions and the player's next move target are
		// cleared every frame.
		if ( app.pad_chg_wait != 0 ) {
			touch_pos_clr();
			ply_next_pos_init( app );
			app.pad_chg_wait--;
		}
		switch ( app.gamPha ) {
		// Phase 0 is the boot sequence, one gamMod step per frame: 0 checks file space, 20 opens
		// the record store, 3 loads or clears save data, 1 marks the system save as written, and 2
		// arms the load screen and picks the next phase.
		case 0:
			//JAVAはsoftキー表示を初期化する必要がある
			_setSoftLabel( app, 0, "" );
			app.sftKeyChg = -1;
			app.sftKeyNum = 0;
			_setSoftLabel( app, 1, "" );
			app.sftKeyChg2 = -1;
			app.sftKeyNum2 = 0;
			
			//背景色を描画する
			__setColor( app, 0x000000 );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			
			init_start_draw();
			
			__setColor( app, 0xffffff );
			
			switch ( app.gamMod ) {
			case 0:
				shared_data.sys_window_flg = 2;
				// err_code 1 is stored only when no earlier error is recorded and file_free_size
				// reports zero. The phase then returns and stays in mode 0.
				if ( (shared_data.err_code == 0) && ( file_free_size( app ) == 0 ) ) {
					shared_data.err_code = 1;
					return;
				}
				app.gamMod = KEY_DIR_8;
				break;
			case 20:
				_initRecordStore( app );
				if ( shared_data.err_code != 0 ) return;
				app.gamMod = 3;
				break;
			case 3:
				// any_buff is loaded from save index 0 only so its first byte can be tested. A
				// zero byte, or gamIniFlg, wipes scr_flg (2000 entries), scr_hensu (3000), the
				// three 105-entry blocks of tmp_hensu and kakin_hensu, then goes to mode 1.
				data_idx_load( app, app.any_buff, 0, app.sys_save.Length );
				if ( ( app.gamIniFlg == true ) || (app.any_buff[0] == 0) ) {
					app.gamIniFlg = false;
					for ( i = 0; i < 2000; i++ ) {
						app.scr_flg[i] = 0;
					}
					for ( i = 0; i < 3000; i++ ) {
						app.scr_hensu[i] = 0;
					}
					for ( i = 0; i < 3; i++ ) {
						for ( j = 0; j < 105; j++ ) {
							app.tmp_hensu[105*i+j] = 0;
						}
					}
					for ( i = 0; i < app.kakin_hensu.Length; i++ ) {
						app.kakin_hensu[i] = 0;
					}
					app.gamMod = 1;
					snd_vol_chg( app );
				}
				else {
					// Otherwise sys_save itself is loaded, and bytes 200 to 203 are joined low
					// byte first into two 16-bit values for key_pos_chg. For example, byte 200 =
					// 0x34 and byte 201 = 0x12 give 0x1234.
					data_idx_load( app, app.sys_save, 0, app.sys_save.Length );
					snd_vol_chg( app );
					key_pos_chg( (app.sys_save[201]&0xff) << 8 | (app.sys_save[200]&0xff), (app.sys_save[203]&0xff) << 8 | (app.sys_save[202]&0xff) );
					// sys_save[0] works as a written marker: zero sends boot to mode 1, which sets
					// it to 1 and saves it.
					if ( ( app.sys_save[0] == 0 ) ) {
						app.gamMod = 1;
					}
					else {
						app.gamMod = 2;
					}
				}
				app.gage_disp_flg = 1;
				break;
			case 1:
				if ( app.sys_save[0] != 1 ) {
					app.sys_save[0] = 1;
					data_idx_save( app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON );
				}
				app.gamMod = 2;
				break;
			case 2:
				//ロード画面を毎回描画するように要求する
				app.get_res_mode = 1;
				app.get_res_mode_idx = 0;
				app.draw_gage_len = 0;
				// Phase 111 sets sys_save[KEY_DIR_MOVE] to 1 once the question is answered, so
				// later boots skip phases 78 to 111 and go straight to the fade in phase 9.
				if ( app.sys_save[KEY_DIR_MOVE] == 0 ) {
					app.gamPha= 78;
				} else {
					app.gamPha = 9;
				}
				app.gage_disp_flg = 0;
				// fade_cnt -1 means phase 9 spends one frame raising it to 0 before any overlay is
				// drawn.
				app.fade_cnt =-1;
				shared_data.key_spr_not_draw = 1;
				
				analytics_setting( app );
				
				if ( icade_btn_data_init_chk() ) {
					icade_btn_data_init();
				}
				icade_joy_data_work_set();
				// Byte 101 of sys_save sets icade_active; phase 6 makes the same check again on
				// every title visit.
				if ( ( app.sys_save[101]&0xff ) != 0 ) {
					icade_active = true;
				} else {
					icade_active = false;
				}
				icade_key_csr_init();

				break;
			}
			goto default;
		// Phase 78 records Time.time and falls into 79. Phase 79 draws the start message and
		// accepts input only after 3 seconds.
		case 78:	//1.5.8 start message
			//JAVAはsoftキー表示を初期化する必要がある
			_setSoftLabel( app, 0, "" );
			app.sftKeyChg = -1;
			app.sftKeyNum = 0;
			app.time_f = Time.time;
			app.gamPha = 79;
			app.genCnt = 0;
			app.gamIniFlg2 = false;
			goto case 79;
		case 79:	//1.5.8 start message
			x = KEY_DIR_ANA_ALL;
			y = 160;
			fillRectGradationRGB( x, y, ( 860 ), ( 160 ), 0xff0000, 0, 100,100, 0 );
			fillRectGradationRGB( x, y + ( 160 ), ( 860 ), ( 160 ), 0, 0xff0000, 100,100, 0 );
			window_draw3( app, x, y, ( 860 ), ( 320 ), 8 );
			__setColor( app, 0xffff00 );
			setHutiColor( app, 0 );
			if ( japan ) {
				drawString_sub( app, shokai_msg_str[0], ConstN.SW/2, 186, 0x05 );
			} else {
				drawString_sub( app, e_shokai_msg_str[0], ConstN.SW/2, 186, 0x05 );
			}					
			// Index 0 is drawn as the yellow heading above. Lines from index 10 onward are red and
			// the rest white, each KEY_DIR_24 below the previous one from y 154.
			d0 = japan ? shokai_msg_str.Length : e_shokai_msg_str.Length;
			for ( i = 1; i < d0; i++ ) {
				__setColor(app, 0xffffff);
				if ( i >= 10 ) {
					__setColor(app, 0xff0000);
				}
				if ( japan ) {
					drawStringCenter( shokai_msg_str[i], ConstN.SW/2, 154+i*KEY_DIR_24 );
				} else {
					drawStringCenter( e_shokai_msg_str[i], ConstN.SW/2, 154+i*KEY_DIR_24 );
				}
			}
			// After 3 seconds, genCnt 0 waits for a trigger in 0x1400. Setting genCnt to 5 starts
			// a five-frame fade with alpha 255*(5-genCnt)/5, which gives 0, 51, 102, 153 and 204
			// for genCnt 5 down to 1. The frame that reaches 0 moves to phase 110.
			if ( Time.time - app.time_f >= 3.0f ) {
				if ( app.genCnt == 0 ) {
					sys_key_req( KEY_DIR_0, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2 );
					draw_ptn(app, 279, 870, 400+((app.sysTim/4)%5) );
					if ( ( app.joyTrg & 0x1400 ) != 0 ) {
						app.genCnt = 5;
					}
				} else {
					fillRectRGB( 0, 0, ConstN.SW, ConstN.SH, (  0 | ( ( 255*(5-app.genCnt)/5 )&0xff ) << KEY_DIR_12 ), 0, 1 );
					app.genCnt--;
					if ( app.genCnt == 0 ) {
						app.gamPha = 110;
					}
				}
			}
			goto default;
		// Phase 110 sets up the two-choice question with genFlg 1 and genCnt 5, so phase 111
		// starts with a five-frame fade-in.
		case 110:	//1.5.11 analytics confirm
			//JAVAはsoftキー表示を初期化する必要がある
			_setSoftLabel( app, 0, "" );
			app.sftKeyChg = -1;
			app.sftKeyNum = 0;
			app.gamPha = 111;
			app.genFlg = 1;
			app.genCnt = 5;
			app.selAsk = 0;
			sel_ctrl_init( app, 0, app.selAsk, 2 );
			goto case 111;
		// genFlg drives phase 111. Value 1 fades in, 2 waits for the first direction or touch, 0
		// is normal selection, and 3 and above flash the confirmed choice. After the flash, genFlg
		// returns to 0 while genCnt is still 5, and the final branch fades out into phase 9.
		case 111:	//1.5.11 analytics confirm
			ret = 0;
			tag = 0;
			x = -screen_ofx;
			y = 0;
			w = screen_width;
			h = ConstN.SH;
			fillRectGradationRGB( x, y, w, h/2, 0xff0000, 0, 100,100, 0 );
			fillRectGradationRGB( x, y + h/2, w, h/2, 0, 0xff0000, 100,100, 0 );
			window_draw3( app, x, y, w, h, 8 );
			d0 = KEY_DIR_ANA_ALL;
			d1 = KEY_DIR_24;
			__setColor( app, 0xffffff );
			n = japan ? analytics_qes_msg_str.Length : e_analytics_qes_msg_str.Length;
			for ( i = 0; i < n; i++ ) {
				if ( japan ) {
					drawStringCenter( analytics_qes_msg_str[i], ConstN.SW / 2, d0 + i*d1 );
				} else {
					drawStringCenter( e_analytics_qes_msg_str[i], ConstN.SW / 2, d0 + i*d1 );
				}
			}
			// The link line sits five text rows below the question. Its touch area is the text
			// width plus 10 on each side, raised by 4. An underline 2 pixels high is drawn 4 below
			// the text height.
			d0 += 5*d1;
			n = 4;
			if ( japan ) {
				n2 = get_str_width( analytics_privacy_url );
			} else {
				n2 = get_str_width( e_analytics_privacy_url );
			}
			w = n2 + 10*2;
			h = d1;
			x = ( ConstN.SW - w )/2;
			y = d0 - n;
			sys_key_req( KEY_DIR_10, x, y, w, h, 1, 2 );
			__setColor( app, 0x00ffff );
			if ( japan ) {
				drawStringCenter( analytics_privacy_url, ConstN.SW / 2, d0 );
			} else {
				drawStringCenter( e_analytics_privacy_url, ConstN.SW / 2, d0 );
			}
			w = n2;
			h = 2;
			n = 4;
			x = ( ConstN.SW - w )/2;
			y = d0 + str_getHeight() + n;
			_fillRect( x, y, w, h );
			// Each choice box is 684x60, centred, with boxes stacked h + KEY_DIR_8 apart from y
			// 460. The highlight style is used only in genFlg 0 or 3 and above; the extra 1 << 20
			// bit is added only while flashing.
			for ( i = 0; i < app.selMax; i++ ) {
				d0 = KEY_DIR_20;
				n = 1;
				__setColor( app, 0xffffff );
				if ( i == app.selAsk ) {
					if ( app.genFlg == 0 || app.genFlg >= 3 ) {
						d0 = 0x20 + ( 1 << 14 );
						if ( app.genFlg >= 3 ) d0 |= ( 1 << 20 );
						__setColor( app, 0xffff00 );
						setHutiColor( app, 0 );
						n |= 4;
					}
				}
				// tag stays 0 while genCnt is nonzero, so the boxes get their KEY_DIR_0 + i tags
				// only once the fade has finished.
				if ( app.genCnt == 0 ) {
					tag = KEY_DIR_0 + i;
				}
				w = 342*2;
				h = ( 30*2 );
				x = ( ConstN.SW - w )/2;
				y = (  230*2 ) + i*( h + KEY_DIR_8 );
				draw_win_cur_area( app, x, y, w, h, d0, tag );
				if ( japan ) {
					drawString_sub( app, analytics_qes_str[i], x + w / 2, y + h / 2 - 10, n );
				} else {
					drawString_sub( app, e_analytics_qes_str[i], x + w / 2, y + h / 2 - 10, n );
				}
			}
			if ( app.genCnt == 0 ) {
				// A touch in the 0x3000 bits, with none of the 0x4C9 bits held, picks a box
				// through get_sc_key_idx. Touching the box already selected confirms it. In genFlg
				// 2 the first touch on either box confirms at once.
				if ( ( app.joyCnt & 0x4C9 ) == 0 && ( app.joyTrg & 0x3000 ) != 0 ) {
					i = app.selAsk;
					app.selAsk = get_sc_key_idx( app.joyTrg & 0x3000 );
					if ( i == app.selAsk ) {
						ret = 1;
					} else {
						snd_req_sub( app, KEY_DIR_1, 1 );
						sel_ctrl_init( app, 0, app.selAsk, app.selMax );
						if ( app.genFlg == 2 ) {
							ret = 1;
						}
					}
				}
				// SELECT confirms only in genFlg 0, so it does nothing before a choice is
				// highlighted.
				if ( ( app.joyTrg & _KEY_DIR_SELECT ) != 0 && app.genFlg == 0 ) {
					ret = 1;
				}
				// Confirming stores 0 or 1 in sys_save[KEY_DIR_SHARP] from the chosen index, sets
				// the answered marker, saves and re-applies analytics_setting, then flashes with
				// genFlg 3 and genCnt 5.
				if ( ret != 0 ) {
					snd_req_sub( app, 14, 1 );
					if ( app.selAsk == 0 ) {
						app.sys_save[KEY_DIR_SHARP] = 0;
					} else {
						app.sys_save[KEY_DIR_SHARP] = 1;
					}
					app.sys_save[KEY_DIR_MOVE] = 1;
					data_idx_save( app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON );
					app.genCnt = 5;
					analytics_setting( app );
					app.genFlg = 3;
				} else if ( ( app.joyTrg & 0x400000 ) != 0 ) {
					if ( japan ) {
						Application.OpenURL( analytics_privacy_url );
					} else {
						Application.OpenURL( e_analytics_privacy_url );
					}
				} else if ( app.genFlg == 2 ) {
					if ( ( app.joyTrg & 1 ) != 0 ) {
						app.selAsk = 0;
						app.genFlg = 0;
					} else if ( ( app.joyTrg & 8 ) != 0 ) {
						app.selAsk = 1;
						app.genFlg = 0;
					}
					if ( app.genFlg == 0 ) {
						snd_req_sub( app, KEY_DIR_1, 1 );
						sel_ctrl_init( app, 0, app.selAsk, 2 );
					}
				} else if ( app.genFlg == 0 ) {
					app.selAsk = sel_ctrl( app );
				}
			} else if ( app.genFlg == 1 ) {
				fillRectRGB( 0, 0, ConstN.SW, ConstN.SH, (  0 | ( ( 255*(app.genCnt)/5 )&0xff ) << KEY_DIR_12 ), 0, 1 );
				app.genCnt--;
				if ( app.genCnt == 0 ) {
					app.genFlg = 2;
				}
			} else if ( app.genFlg >= 3 ) {
				app.genFlg++;
				if ( app.genFlg >= KEY_DIR_4 ) {
					app.genFlg = 0;
				}
			} else {
				fillRectRGB( 0, 0, ConstN.SW, ConstN.SH, (  0 | ( ( 255*(5-app.genCnt)/5 )&0xff ) << KEY_DIR_12 ), 0, 1 );
				app.genCnt--;
				if ( app.genCnt == 0 ) {
					app.gamPha = 9;
				}
			}
			goto default;
		// Phase 9 raises fade_cnt once per frame. It arrives at -1, so the first frame only
		// reaches 0, and the second loads font set 0x80 and draws overlay 51. Overlays of 102, 153
		// and 204 follow, and the frame that reaches 5 moves to phase 2 without drawing.
		case 9:
			f = true;
			if ( app.fade_cnt == 0 ) {
				char_font_set( app, 0x80 );
			}
			app.fade_cnt++;
			if ( ( app.fade_cnt ) >= 5 ) {
				app.gamPha = 2;
				f = false;
			}
			if ( f ) {
				init_start_draw();
				if ( ( app.fade_cnt ) > 0 ) {
					fillRectRGB( 0, 0, ConstN.SW, ConstN.SH, (  0 | ( ( 255*(app.fade_cnt)/5 )&0xff ) << KEY_DIR_12 ), 0, 1 );
				}
			}
			goto default;
		// Phase 2 resets the logo index and fade, builds ver_str from Binding.ver_str_get, and
		// falls into phase 3.
		case 2:	//game init
			game_q_save_data = -1;
			//JAVAはsoftキー表示を初期化する必要がある
			_setSoftLabel( app, 0, "" );
			app.sftKeyChg = -1;
			app.sftKeyNum = 0;
			app.logo_idx = 0;
			app.fade_cnt = 0;
			ver_str = "Ver:" + Binding.ver_str_get();
			init_start_end();
			goto case 3;
		case 3:	//logo
			{
				// pat holds one entry, so logo_idx must be 0 whenever phase 3 runs.
				int[] pat = new int[]{ 1 };
				image_ptn_set_name_png( app, "set", 1, null, -1, pat[app.logo_idx], KEY_ALL_WORK_IDX );
			}
			// logo_cnt comes from logo_cnt_tim. fade_cnt starts at 5, so phase 4 begins fully
			// covered and fades in.
			app.logo_cnt = logo_cnt_tim[app.logo_idx];
			app.fade_cnt = 5;
			app.gamPha++;
			goto default;
		// Phase 4 draws image 1 scaled to 1136x640 with clipping off, overlays alpha
		// 255*fade_cnt/5, and counts logo_cnt down.
		case 4:
			//背景色を描画する
			__setColor( app, 0xffffff );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			clip_enable_flg = false;
			SprReqSubF( shared_data.all_img[1],-ConstN.WX, 0, -1,-1,-1,-1, 0, 0,  ( (float)1136 )/Iget_image_width( 1 ), ( (float)  640 )/Iget_image_height( 1 ), 0, -1, 0, 100,100 );
			clip_enable_flg = true;
			fillRectRGB( 0, 0, ConstN.SW, ConstN.SH, ( ( 255*(app.fade_cnt)/5 )&0xff ) << KEY_DIR_12, 0, 1 );
			i3d_flush( app );
			// When logo_cnt reaches 0, logo_pha_chg gives the next phase. For phase 5, the screen
			// is cleared and ver_str is sent to analytics, with "a" appended when crack_flg is
			// nonzero.
			if ( app.logo_cnt == 0 ) {
				app.gamPha = logo_pha_chg[app.logo_idx];
				app.logo_idx++;
				if ( app.gamPha == 5 ) {
					__setColor( app, 0x000000 );
					_fillRect( 0, 0, ConstN.SW, ConstN.SH );
					app.gamPha = 5;
					app.genCnt = 0;
					str = "";
					if ( shared_data.crack_flg != 0 ) {
						str += "a";
					}
					analytics_send( app, "revenant_version", "send_versionName", ver_str + str, 1 );
				}
			} else {
				btl_chr_material_load();
				// On the first counting frame, while logo_cnt still equals its table value,
				// sys_save[KEY_DIR_31] battle models are loaded. Index 3 reads the k_cha0 file
				// when shadow_use_flg is off. With that flag off, each loaded model also gets an S
				// model at slot KEY_DIR_24 + i, parented under "shadow".
				if ( app.logo_cnt == logo_cnt_tim[app.logo_idx] ) {
					app.def_chr_obj_num = app.sys_save[KEY_DIR_31];
					for ( i = 0; i < app.sys_save[KEY_DIR_31]; i++ ) {
						if ( ( i == 3 ) && ( !app.shadow_use_flg ) ) GSYS.fbx_data_read( ( 0 + i ), "cha/k_cha0"+i );
						else GSYS.fbx_data_read( ( 0 + i ), "cha/cha0"+i );
						btl_chr_material_set( 0 + i );
						cha_btl_trans_obj_set( app, i, 0 );
						if ( ( !app.shadow_use_flg ) && ( GSYS.cobj_data_obj[0 + i] != null ) ) {
							GSYS.fbx_data_read( ( KEY_DIR_24 + i ), "cha/S" );
							GSYS.obj_parent_set( 0 + i, ( KEY_DIR_24 + i ), "shadow" );
						}
					}
				}
				sys_key_req( KEY_DIR_0, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2 );
				// A trigger in 0x1400 after the fade-in cuts logo_cnt to 5. From then on fade_cnt
				// rises each frame: logo_cnt 4 down to 0 gives fade 1 to 5, so the screen is
				// covered when the phase changes.
				if ( app.fade_cnt == 0 && ( app.joyTrg & 0x1400 ) != 0 ) {
					app.logo_cnt = 5;
				}
				app.logo_cnt--;
				if ( app.logo_cnt < 5 ) {
					app.fade_cnt++;
				}
				else if ( app.fade_cnt != 0 ) {
					app.fade_cnt--;
				}
			}
			goto default;
		// Phase 100 picks background 1 to 3 from sys_save[KEY_DIR_26] % 3 and stores the next
		// value, so each visit shows the next image. For example, a stored 2 loads image 3 and
		// saves 0.
		case 100:
			news_window_release();
			app.sftKeyChg = 3;
			app.sftKeyChg2 = 0;
			app.selNum = 0;
			sel_ctrl_init( app, 0, 0, 2 );
			d0 = 1 + ( app.sys_save[KEY_DIR_26] % 3 );
			image_ptn_set_name_png( app, "sinbg", 2, null, -1, d0, KEY_ALL_WORK_IDX );
			app.sys_save[KEY_DIR_26] = (sbyte)( ( app.sys_save[KEY_DIR_26] + 1 ) % 3 );
			data_idx_save( app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON );
			app.gamPha = 101;
			goto case 101;
		case 101:
			clip_enable_flg = false;
			SprReqSubF( shared_data.all_img[2],-ConstN.WX, -ConstN.WY, -1,-1,-1,-1, 0, 0,  ( (float)1136 )/Iget_image_width( 2 ), ( (float)  768 )/Iget_image_height( 2 ), 0, -1, 0, 100,100 );
			clip_enable_flg = true;
			w = ( 700 );
			h = ( 250 );
			// The panel is 700x250, centred in a 960 width, with its bottom KEY_DIR_4 above 640.
			x = ( 960 - w ) / 2;
			y = 640 - h - KEY_DIR_4;
			// The unchecked cast is needed because 0x80046FBC is above int.MaxValue. The three
			// rectangles after it give the panel nested outlines.
			fillRectRGB( x, y, w, h, unchecked( (int)0x80046FBC ), 0, 1 );
			__setColor( app, 2434341 );
			_drawRect( x, y, w, h );
			__setColor( app, 13618653 );
			_drawRect( x+1, y+1, w-2, h-2 );
			__setColor( app, 7828625 );
			_drawRect( x+2, y+2, w-4, h-4 );
			d0 = y + KEY_DIR_4;
			d1 = KEY_DIR_18;
			__setColor( app, 0xffffff );
			setHutiColor( app, 0 );
			if ( japan ) {
				drawString_sub( app, "KEMCOのFacebookページを「いいね！」して", ConstN.SW / 2, d0, 0x01 + 0x04 );
				drawString_sub( app, "最新情報やセール情報をゲット！", ConstN.SW / 2, d0 + d1, 0x01 + 0x04 );
			} else {
				drawString_sub( app, "Click ”Like” on PRIRITEC's Facebook page to receive", ConstN.SW / 2, d0, 0x01 + 0x04 );
				drawString_sub( app, "the latest updates and sales information!", ConstN.SW / 2, d0 + d1, 0x01 + 0x04 );
			}
			w = ( 330*2 );
			h = ( 40*2 );
			x = ( ConstN.SW - w ) / 2;
			y = y + 38*2;
			d1 = ( 45*2 );
			// Two 660x80 buttons sit 90 apart. Tags KEY_DIR_0 + i let get_tap_key_idx map a tap
			// back to i.
			for ( i = 0; i < 2; i++ ) {
				d0 = KEY_DIR_20;
				if ( app.selNum == i ) {
					d0 = ( 0x40 + ( 1 << 14 ) );
				}
				draw_win_cur_area( app, x, y + i*d1, w, h, d0, KEY_DIR_0+i );
				__setColor( app, 0xffffff );
				n = 0x01;
				if ( app.selNum == i ) {
					__setColor( app, 0xffff00 );
					setHutiColor( app, 0 );
					n |= 0x04;
				}
				if ( i == 0 ) {
					if ( japan ) {
						drawString_sub( app, "KEMCOのFacebookページへ", ConstN.SW / 2, y + i*d1 + ( h - KEY_DIR_14 ) / 2, n );
					} else {
						drawString_sub( app, "Go to PRIRITEC's Facebook page", ConstN.SW / 2, y + i*d1 + ( h - KEY_DIR_14 ) / 2, n );
					}
				} else {
					if ( japan ) {
						drawString_sub( app, "戻る", ConstN.SW / 2, y + i*d1 + ( h - KEY_DIR_14 ) / 2, n );
					} else {
						drawString_sub( app, "Return", ConstN.SW / 2, y + i*d1 + ( h - KEY_DIR_14 ) / 2, n );
					}
				}
			}
			shared_data.key_spr_not_draw = 1;
			cock_waku_draw( app, 0 );
			// Tapping the other button only moves the cursor with a sound. Tapping the selected
			// button, or pressing SELECT, confirms it: selNum 0 becomes 2 and 1 becomes 3. SOFT1
			// always sets 3.
			ret = 0;
			if ( ( app.joyTrg & tap_key_get( KEY_DIR_0, 2 ) ) != 0 ) {
				i = get_tap_key_idx( app.joyTrg, KEY_DIR_0, 2 );
				if ( i == app.selNum ) {
					ret = 1;
					if ( app.selNum == 0 ) {
						app.selNum = 2;
					} else {
						app.selNum = 3;
					}
				} else {
					app.selNum = i;
					snd_req_sub( app, KEY_DIR_1, 1 );
				}
			} else if ( ( app.joyTrg & _KEY_DIR_SOFT1 ) != 0 ) {
				ret = 1;
				app.selNum = 3;
			} else if ( ( app.joyTrg & _KEY_DIR_SELECT ) != 0 ) {
				ret = 1;
				if ( app.selNum == 0 ) {
					app.selNum = 2;
				} else {
					app.selNum = 3;
				}
			} else {
				sel_ctrl( app );
			}
			// selNum 2 goes to phase 102 and sends an analytics event. Every other confirm goes
			// straight back to title phase 5.
			if ( ret != 0 ) {
				snd_req_sub( app, 14, 1 );
				if ( app.selNum == 2 ) {
					app.gamPha = 102;
					analytics_send_idx( app, KEY_DIR_ANA_ALL4, 1 );
				} else {
					app.gamPha = 5;
				}
			}
			goto default;
		case 102:
			// gamPha is set to 5 before jump_web_page2, so the title is rebuilt on the next frame
			// whatever the jump does. Each language passes its own pair of addresses.
			app.gamPha = 5;
			__setColor( app, 0x000000 );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			if ( japan ) {
				str = "fb://profile/100000000000001";
				str2 = "http://www.facebook.com/priritec.japan";
				jump_web_page2( str, str2 );
			} else {
				str = "fb://profile/100000000000002";
				str2 = "http://www.facebook.com/priritec.global";
				jump_web_page2( str, str2 );
			}
			goto default;
		// Phases 106 and 107 close the news window, call otoiawase_req and return to title phase
		// 7. otoiawase_wait 8 hides the contact button and clears joyTrg for eight frames.
		case 106:
			news_window_release();
			app.gamPha = 107;
			goto case 107;
		case 107:
			app.gamPha = 7;
			otoiawase_wait = 8;
			otoiawase_req();
			goto case 7;
		// Phase 5 rebuilds the title. When map_op_del_flg is set, pending btl_shouhi_agp_num is
		// first added to kakin_hensu slot 0 and saved, and the title assets are swapped once.
		case 5:	//title init
			if ( app.map_op_del_flg ) {
				if ( app.btl_shouhi_agp_num != 0 ) {
					sint_add( app, app.kakin_hensu, 0, app.btl_shouhi_agp_num );
					data_idx_save_short( app, app.kakin_hensu, ( 3 )*2, 0, app.kakin_hensu.Length );
					app.btl_shouhi_agp_num = 0;
				}
				//選択画面素材削除（OPのみ）
				image_ptn_set_name_png( app, "set1", KEY_DIR_27, null, -1, KEY_DIR_13, KEY_ALL_WORK_IDX );

				//素材読み込み
				image_ptn_set_name_png( app, "set", KEY_DIR_SHARP, sys03_ptn, 418, KEY_DIR_14, KEY_ALL_WORK_IDX );

				//メニューバナー入れ替わり
				menu_bup_img_reset( app );

				//広告取得開始
				app_image_load();

				app.map_op_del_flg = false;
			}
			game_q_save_data = -1;

			data_idx_load_short( app, app.kakin_hensu, ( 3 )*2, app.kakin_hensu.Length*2 );

			shared_data.sys_window_flg = 4;
			app.joy_wait = 6;
			app.joyTrg = 0;
			app.selOpt = 0;
			app.selOptSta = 0;

			// Sound is stopped and game images are freed before the free-space check. If
			// check_free_size rejects 1024*300, err_code 2 is stored and the frame returns with
			// phase 5 still set.
			snd_stop( app, 0 );
			snd_stop( app, 1 );
			//ゲーム結果で読み込んだイメージなどの削除
			ctl_img_free( app );
			btl_chr_img_init( app );
			map_chr_img_free( app );
			GSYS.game_btl_flg = false;
			app.fldNum = -1;
			app.plaNum = -1;

			app.startGameTime = app.suspendTime = 0;

			app.cur_col = 0;
			app.clr_save_flg = 0;

			if ( icade_btn_data_init_chk() ) {
				icade_btn_data_init();
			}
			icade_joy_data_work_set();

			if ( check_free_size( app, 1024*300 ) == 0 ) {
				shared_data.err_code = 2;
				return;
			}

			app.keep_data_chk_start = 0;

			image_ptn_set_name_pngE( app, "set", 1, title_new_ptn, 435,( 0 ), KEY_ALL_WORK_IDX );
			image_ptn_set_name_png( app, "set", 2, null, -1, ( 3 ), KEY_ALL_WORK_IDX );
			image_ptn_set_name_png( app, "set", 3, null, -1, ( 10 ), KEY_ALL_WORK_IDX );

			// fade_cnt 5 makes phase 7 fade the title in, and logo_cnt 0 keeps its buttons hidden
			// until the first SELECT.
			app.title_bg_cnt = 0;
			app.title_bg_add = 32767;
			app.title_bg_add_hugo = 1;
			app.logo_cnt = 0;
			app.fade_cnt = 5;
			for ( i = 1; i < 6; i++ ) {
				layer_zoom[i] = 1.0f;
			}
			app.bk_layer_zoom = 0;
			app.game_load_flg = 0;
			app.kakin_shop_flg = 0;
			app.review_flg = 0;
			app.kakin_jump_flg = 0;
			menu_ret_cancel_flg = 0;
			back_enable_flg = 1;
			
			//未使用領域のメモリ解放
			System.GC.Collect();
	        // Waiting for finalizers after the collection lets objects freed by finalizers be
	        // released before the title images are used.
	        System.GC.WaitForPendingFinalizers();	
			
			goto case 6;
		// Phase 6 prepares the title menu. ttlDsp and the starting cursor become 1 when any of the
		// three save slots has a nonzero first byte, and a quick save moves the cursor to 6, the
		// Continue button.
		case 6:	//title
			game_q_save_flg = 1;
			game_q_save_data = -1;

			buf = 0;
			app.ttlDsp = 0;
			app.worpWalk = 0;
			app.mini_map_wait = 0;
			app.mini_map_pos = 255;

			ret = 0;
			save_item_make( app );
			for ( i = 0; i < 3; i++ ) {
				if ( app.sav_tmp_dat[i][0] != 0 ) {
					ret = 1;
					break;
				}
			}
			if ( ret != 0 ) {
				app.ttlDsp = 1;
				buf = 1;
			}
			sel_ctrl_init( app, 0, buf, 4 );
			if ( quick_save_chk( app ) != 0 ) {
				app.selNum = 6;
			}
			if ( ( app.sys_save[101]&0xff ) != 0 ) {
				icade_active = true;
			} else {
				icade_active = false;
			}
			icade_key_csr_init();
			
			app.endFlg = 0;
			app.genFlg = 0;
			app.genCnt = 0;
			app.sftKeyChg = 0;
			app.sftKeyChg2 = 0;
			app.taiken_save_flg = 0;
			app.efe_wait_pha = 0;
			app.efe_wait_worp_x = -1;
			app.debComIdx = 0;


			app.bk_bgm = 0;
			app.bk_gamPha = 6;
			// gamPha++ makes the next frame skip this setup and run phase 7 directly; bk_gamPha 6
			// records the title as the phase to return to.
			app.gamPha++;
			app.keep_data_chk_start = 0;

			shared_data.sys_window_flg = KEY_DIR_4;
			shared_data.key_spr_not_draw = 1;

			app.menu_act_time = 0;
			gctrl_game_init( app );
			app.review_flg = 0;

			movie_loop_cnt = Time.realtimeSinceStartup;

			app.mnuFlg = 0;
			app.efe_end_next_pha = 0;
			goto case 7;
		case 7:	//title
			// game_q_save_data -1 means not yet checked. Phases 2, 5 and 6 reset it, so
			// quick_save_chk runs once per title visit rather than every frame.
			if ( game_q_save_data == -1 ) {
				game_q_save_data = 0;
				if ( quick_save_chk( app ) != 0 ) {
					game_q_save_data = 1;
				}
			}
			shared_data.enable_vol = 1;
			app.title_jump = app.btl_jump = 0;
			app.kakin_jump_flg = 0;
			
			app.sync_time = 90;
			bgm_req( app, 0 );

			app.selNum = icade_key_csr_get( app.selNum );

			__setColor( app, 0x0c0037 );
			draw_title( app );

			i3d_flush( app );
			d0 = ( 4 );
			d1 = ( 137 );
			__setColor( app, 0xffff00 );
			setHutiColor( app, 0 );

			// logo_cnt -1 means the buttons are shown. Phase 5 leaves it at 0, so the title first
			// waits for a full-screen SELECT touch.
			if ( app.logo_cnt == -1 ) {
				// With crack_flg nonzero the Review button is left out and Help and Option move to
				// x 207 and 527.
				if ( shared_data.crack_flg == 0 ) {
					if ( japan ) {
						draw_ptn_key( app, "HELP", KEY_DIR_27, ( 514 ), KEY_DIR_1,( 3 ), app.selNum );
						draw_ptn_key( app, "OPTION", 359, ( 514 ), KEY_DIR_3,( 2 ), app.selNum );
						draw_ptn_key( app, "REVIEW", 679, ( 514 ), KEY_DIR_5,( 9 ), app.selNum );
					} else {
						draw_ptn_key( app, "Help", KEY_DIR_27, ( 514 ), KEY_DIR_1,( 3 ), app.selNum );
						draw_ptn_key( app, "Option", 359, ( 514 ), KEY_DIR_3,( 2 ), app.selNum );
						draw_ptn_key( app, "Review", 679, ( 514 ), KEY_DIR_5,( 9 ), app.selNum );
					}
				} else {
					if ( japan ) {
						draw_ptn_key( app, "HELP", 207, ( 515 ), KEY_DIR_1,( 3 ), app.selNum );
						draw_ptn_key( app, "OPTION", 527, ( 515 ), KEY_DIR_3,( 2 ), app.selNum );
					} else {
						draw_ptn_key( app, "Help", 207, ( 515 ), KEY_DIR_1,( 3 ), app.selNum );
						draw_ptn_key( app, "Option", 527, ( 515 ), KEY_DIR_3,( 2 ), app.selNum );
					}
				}
				// With a quick save the top row is Continue, New Game and Load Game. Without one,
				// only New Game and Load Game are drawn, moved inward. Load Game gets a last
				// argument of 1 when ttlDsp is 0.
				if ( game_q_save_data == 1 ) {
					if ( japan ) {
						draw_ptn_key( app, "CONTINUE", KEY_DIR_27, ( 395 ), KEY_DIR_12,( 6 ), app.selNum );
						draw_ptn_key( app, "NEW GAME", 359, ( 395 ), KEY_DIR_0,( 0 ), app.selNum );
						draw_ptn_key2( app, "LOAD GAME", 679, ( 395 ), 14,( 1 ), app.selNum, app.ttlDsp != 0 ? 0 : 1 );
					} else {
						draw_ptn_key( app, "Continue", KEY_DIR_27, ( 395 ), KEY_DIR_12,( 6 ), app.selNum );
						draw_ptn_key( app, "New Game", 359, ( 395 ), KEY_DIR_0,( 0 ), app.selNum );
						draw_ptn_key2( app, "Load Game", 679, ( 395 ), 14,( 1 ), app.selNum, app.ttlDsp != 0 ? 0 : 1 );
					}
				} else {
					if ( japan ) {
						draw_ptn_key( app, "NEW GAME", 207, ( 395 ), KEY_DIR_0,( 0 ), app.selNum );
						draw_ptn_key2( app, "LOAD GAME", 527, ( 395 ), 14,( 1 ), app.selNum, app.ttlDsp != 0 ? 0 : 1 );
					} else {
						draw_ptn_key( app, "New Game", 207, ( 395 ), KEY_DIR_0,( 0 ), app.selNum );
						draw_ptn_key2( app, "Load Game", 527, ( 395 ), 14,( 1 ), app.selNum, app.ttlDsp != 0 ? 0 : 1 );
					}
				}

				if ( app.fade_cnt == 0 ) {
					news_window_ctrl();
				}

				// Both corner buttons are 200 wide and offset by screen_ofx and screen_ofy to
				// reach the device edges. Their cursor style shows only when sys_save[KEY_DIR_19]
				// is nonzero.
				if ( otoiawase_wait == 0 ) {
					w = ( 200 );
					h = KEY_DIR_SC_UP;
					x = screen_ofx + ( ConstN.SW - ( w + 4 ) );
					y = 2   - screen_ofy;
					d0 = KEY_DIR_20;
					if ( app.selNum == 7 && app.sys_save[KEY_DIR_19] != 0) {
						d0 = 0x40+(1<<14);
					}
					sys_key_req_num_tag(   7,  1);
					draw_win_cur_area( app, x, y, w, h, d0, KEY_LADDER );
					__setColor( app, 0xffffff );
					setHutiColor( app, 0 );
					if ( japan ) {
						drawString_sub( app, "お問い合わせ", x+w/2, y+(h-font_size)/2, 0x05 );
					} else {
						drawString_sub( app, "Contact", x+w/2, y+(h-font_size)/2, 0x05 );
					}
				} else {
					otoiawase_wait--;
					app.joyTrg = 0;
				}
				w = ( 200 );
				h = KEY_DIR_SC_UP;
				x = ( 4 ) - screen_ofx;
				y = 2  - screen_ofy;
				d0 = KEY_DIR_20;
				if ( app.selNum == 8 && app.sys_save[KEY_DIR_19] != 0) {
					d0 = 0x40+(1<<14);
				}
				sys_key_req_num_tag(   8,  1);
				draw_win_cur_area( app, x, y, w, h, d0, KEY_MANUVA );
				__setColor( app, 0xffffff );
				setHutiColor( app, 0 );
				drawString_sub( app, "Facebook", x+w/2, y+(h-font_size)/2, 0x05 );
			} else {
				sys_key_req( 10, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2 );
				if ( ( app.joyTrg & _KEY_DIR_SELECT ) != 0 ) {
					app.logo_cnt = -1;
				}
			}

			// Menu input is taken only while menu_act_time is 0, and only when endFlg is set or a
			// trigger in 0x103F000 arrives after the fade-in has ended.
			if ( app.menu_act_time == 0 && ( app.endFlg != 0 || ( ( app.joyTrg & 0x103F000 ) != 0 && app.fade_cnt == 0 ) ) ) {
				// buf2 0 confirms, 1 only moves the cursor with a sound, and 2 ignores the press.
				// A key bit that names a new index gives 1; pressing the current one leaves 0.
				buf2 = 0;
				if ( ( app.joyTrg & _KEY_DIR_0 ) != 0 ) {
					if ( app.selNum != 0 ) {
						app.selNum = 0;
						shared_data._selNum = 0;
						buf2 = 1;
					}
				} else if ( ( app.joyTrg & _KEY_DIR_1 ) != 0 ) {
					if ( app.selNum != 3 ) {
						app.selNum = 3;
						shared_data._selNum = 3;
						buf2 = 1;
					}
				} else if ( ( app.joyTrg & _KEY_DIR_2 ) != 0 ) {
					if ( app.selNum != 1 ) {
						app.selNum = 1;
						shared_data._selNum = 1;
						buf2 = 1;
					}
					// Load Game with no saves (ttlDsp 0) always gives 2, so the press neither
					// moves nor confirms.
					if ( app.ttlDsp == 0 ) {
						buf2 = 2;
					}
				} else if ( ( app.joyTrg & _KEY_DIR_3 ) != 0 ) {
					if ( app.selNum != 2 ) {
						app.selNum = 2;
						shared_data._selNum = 2;
						buf2 = 1;
					}
				} else if ( ( app.joyTrg & _KEY_DIR_5 ) != 0 ) {
					if ( app.selNum != 9 ) {
						app.selNum = 9;
						shared_data._selNum = 9;
						buf2 = 1;
					}
				} else if ( ( app.joyTrg & 0x1000000 ) != 0 ) {
					if ( app.selNum != 6 ) {
						app.selNum = 6;
						shared_data._selNum = 6;
						buf2 = 1;
					}
				}
				
				// In touch mode a move becomes a confirm, so one tap on a button selects it
				// directly.
				if ( touch_mode != 0 && buf2 == 1 ) {
					buf2 = 0;
				}

				if ( buf2 == 0 ) {
					news_window_release();
					_setSoftLabel( app, 1, "" );
					app.sftKeyChg2 = -1;
					app.sftKeyNum2 = 0;
					_setSoftLabel( app, 0, "" );
					app.sftKeyChg = -1;
					app.sftKeyNum = 0;
					app.joy_wait = 2;
					snd_req_sub( app, 14, 1 );
					app.continue_flg = 0;
					app.con_mst_flg = 0;
					app.worpFlg = 0;
					app.efe_draw_flg = 0;
					// Continue (6) stops audio, deletes title images 1 to 3, calls game_load with
					// 3, and returns at once with not_flip_cnt 2. Option, Help and Load set
					// title_jump and selGrp/selSys before their phases. Review (9) goes to phase
					// 80. Any other index goes to difficulty phase 57.
					if ( app.selNum == 6 ) {
						bgm_stop( app );
						snd_stop( app, 0 );

						image_delete( app, 1 );
						image_delete( app, 2 );
						image_delete( app, 3 );
						game_load( app, 3 );
						app.not_flip_cnt = 2;
						return;
					} else if ( app.selNum == 2 ) {
						app.sftKeyChg = 0;
						app.selOpt = 0;
						app.selOptSta = 0;
						app.gamPha = KEY_DIR_5;
						app.selMnu = 8;
						app.title_jump = 1;
						app.selGrp = app.selSys = 4;
					} else if ( app.selNum == 3 ) {
						app.help_idx = app.help_idx_sta = 0;
						app.help_sub_idx = 0;
						app.sftKeyChg = 0;
						app.selMnu = 8;
						app.gamPha = 14;
						app.title_jump = 1;
						app.selGrp = app.selSys = 3;
					} else if ( app.selNum == 1 ) {
						app.gamPha = KEY_DIR_8;
						app.selMnu = 8;
						app.title_jump = 1;
						app.selGrp = app.selSys = 1;
					} else if ( app.selNum == 9 ) {
						app.gamPha = 80;
						app.title_jump = 1;
						analytics_send_idx( app, KEY_DIR_SHARP, 1 );
					} else {
						app.gamPha = 57;
						app.sftKeyChg = 3;
						icade_key_csr_init();
						sel_ctrl_init( app, 1, 1, 2 );
					}
				} else if ( buf2 == 1 ) {
					snd_req_sub( app, KEY_DIR_1, 1 );
				}
			} else {
				// The corner buttons are read only after the fade and only in phase 7: bit 22
				// opens the contact flow (phase 106) and bit 23 the page screen (phase 100).
				if ( app.fade_cnt == 0 ) {
					if ( app.gamPha == 7 ) {
						if ( ( app.joyTrg & ( 1 << 22 ) ) != 0 ) {
							snd_req_sub( app, 14, 1 );
							app.gamPha = 106;
						} else if ( ( app.joyTrg & ( 1 << 23 ) ) != 0 ) {
							snd_req_sub( app, 14, 1 );
							app.gamPha = 100;
							analytics_send_idx( app, KEY_DIR_ANA_ALL3, 1 );
						}
					}
					snd_on_off_chk( app );
				}
				// A positive fade_cnt fades in with alpha 255*fade_cnt/5, down to 0. A negative
				// count uses 255*(5+fade_cnt)/5, giving 0 to 204 for -5 to -1; on reaching 0 it is
				// replaced by 9999.
				if ( app.fade_cnt != 0 ) {
					if ( app.fade_cnt > 0 ) {
						str_canvas_flush();
						fillRectRGB( 0, 0, ConstN.SW, ConstN.SH, (  0 | ( ( 255*(app.fade_cnt)/5 )&0xff ) << KEY_DIR_12 ), 0, 1 );
						i3d_flush( app );
						app.fade_cnt--;
					} else {
						str_canvas_flush();
						fillRectRGB( 0, 0, ConstN.SW, ConstN.SH, (  0 | ( ( 255*(5+app.fade_cnt)/5 )&0xff ) << KEY_DIR_12 ), 0, 1 );
						i3d_flush( app );
						app.fade_cnt++;
						if ( app.fade_cnt == 0 ) {
							app.fade_cnt = 9999;
						}
					}
				}
			}
			if ( app.menu_act_time != 0 ) {
				title_menu_back( app );
				title_menu_back_end( app );
			}
			goto default;
		// Phase 57 is difficulty selection. Key bits map to Easy, Normal and Hard with the same
		// buf2 rules as the title menu, and SOFT1 returns to phase 6.
		case 57:	//難易度選択
			bgm_req( app, 0 );
			app.selNum = icade_key_csr_get( app.selNum );
			__setColor( app, 0x0c0037 );
			draw_title( app );
			if ( japan ) {
				draw_ptn_key( app, "EASY", KEY_DIR_ANA_ALL, ( 395 ), KEY_DIR_0,( 0 ), app.selNum );
				draw_ptn_key( app, "NORMAL", 356, ( 395 ), KEY_DIR_1,( 1 ), app.selNum );
				draw_ptn_key( app, "HARD", 662, ( 395 ), 14,( 2 ), app.selNum );
			} else {
				draw_ptn_key( app, "Easy", KEY_DIR_ANA_ALL, ( 395 ), KEY_DIR_0,( 0 ), app.selNum );
				draw_ptn_key( app, "Normal", 356, ( 395 ), KEY_DIR_1,( 1 ), app.selNum );
				draw_ptn_key( app, "Hard", 662, ( 395 ), 14,( 2 ), app.selNum );
			}
			// A band 150 high behind the descriptions, with 0xcc in the top byte of the colour for
			// partial transparency.
			fillRectRGB( 0-screen_ofx, 490+screen_ofy, screen_width, ( 190-40 ), (  0 | 0xcc << 24 ), -1, 1 );
			__setColor( app, 0xfff726 );
			d1 = 490+screen_ofy+(  20 )/2;
			
			if ( japan ) {
				drawStringCenter( "難易度を選択してください。", ConstN.SW / 2, d1);
				__setColor(app, 0xffffff);
				drawStringCenter("EASY: 初心者向けで、敵が弱めに設定されています。", ConstN.SW / 2, d1+KEY_DIR_22 );
				__setColor(app, 0xffaabb);
				drawStringCenter("NORMAL: 敵の強さがバランス良く設定されています。", ConstN.SW / 2, d1+68 );
				__setColor(app, 0xff8899);
				drawStringCenter("HARD: かなり敵が強く、獲得経験値なども少し高めに設定されています。", ConstN.SW / 2, d1+102 );
			} else {
				drawStringCenter( "Please select a difficulty.", ConstN.SW / 2, d1);
				__setColor(app, 0xffffff);
				drawStringCenter("Easy: This mode is for players new to the RPG genre.", ConstN.SW / 2, d1+KEY_DIR_22 );
				__setColor(app, 0xffaabb);
				drawStringCenter("Normal: This mode provides a good balance and challenge.", ConstN.SW / 2, d1+68 );
				__setColor(app, 0xff8899);
				drawStringCenter("Hard: This mode increases enemy strength, but also the rewards.", ConstN.SW / 2, d1+102 );
			}
			
			if ( ( app.joyTrg & 0x7000 ) != 0 ) {
				buf2 = 0;
				if ( ( app.joyTrg & _KEY_DIR_0 ) != 0 ) { //カーソルをEASY
					if ( app.selNum != 0 ) {
						app.selNum = 0;
						shared_data._selNum = 0;
						buf2 = 1;
					}
				} else if ( ( app.joyTrg & _KEY_DIR_1 ) != 0 ) {
					if ( app.selNum != 1 ) {
						app.selNum = 1;
						shared_data._selNum = 1;
						buf2 = 1;
					}
				} else if ( ( app.joyTrg & _KEY_DIR_2 ) != 0 ) { //カーソルをHARD
					if ( app.selNum != 2 ) {
						app.selNum = 2;
						shared_data._selNum = 2;
						buf2 = 1;
					}
				}
				if ( touch_mode != 0 && buf2 == 1 ) {
					buf2 = 0;
				}
				if ( buf2 == 0 ) {
					snd_req_sub( app, 14, 1 );
					snd_stop( app, 0 );
					image_delete( app, 1 );
					app.sync_time = KEY_DIR_ALL;
					image_delete( app, 2 );
					image_delete( app, 3 );
					__setColor( app, 0x000000 );
					_fillRect( 0, 0, ConstN.SW, ConstN.SH );
					
					// game_data_init runs before the choice is stored, so scr_flg[140] keeps the
					// chosen difficulty. The same value goes into sys_save[KEY_DIR_13] and is
					// saved before phase 11 starts the game.
					game_data_init( app );
					app.scr_flg[140] = (sbyte)(app.selNum);
					app.sys_save[KEY_DIR_13] = ((sbyte)(app.scr_flg[140]));
					data_idx_save( app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON );
					analytics_gameLV_change( app, app.selNum, 0, 0 );
					
					app.map_name_idx = app.scr_hensu[260];
					app.map_name_cancel = 0;

					app.battle_flg = false;	//フィールドバトルしかなかったので情報追加
					app.jskl_set_flg = false;
					app.sftKeyChg = 0;
					app.gamPha = 11;
					app.genCnt = app.genFlg = 0;
					// The player pattern comes from scr_hensu[269], read after game_data_init.
					app.image_ptn[1] = get_ply_ptn( app, app.scr_hensu[269] );
					
					//経過時間表示
					app.startGameTime = currentTimeMillis(); //ゲーム画面に入った時のシステム時間取得
					app.suspendTime = 0;
					
					//MSGログ
					msg_rireki_init( app );	//MessageHistoryRewinding
				} else if ( buf2 == 1 ) {
					snd_req_sub( app, KEY_DIR_1, 1 );
				}
			} else {
				if ( ( app.joyTrg & _KEY_DIR_SOFT1 ) != 0 ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
					app.gamPha= 6;
					app.sftKeyChg = 0;
				}
			}
			cock_waku_draw( app, 0 );
			goto default;
		case 42:
			app.gamPha= KEY_DIR_31;
			app.proPha = 1;	//プロローグ
			goto case 43;
		case 43:
			// draw_pos_bai_flg is saved in d0, zeroed while the prologue draws, and restored at
			// the end of the case; phase 59 uses the same pattern.
			d0 = draw_pos_bai_flg;
			draw_pos_bai_flg = 0;
			snd_on_off_chk( app );
			__setColor( app, 0x0c063a );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			sys_key_req( 10, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2 );
			// Holding SELECT adds 8 to genCnt instead of 1, so the text scrolls eight times
			// faster.
			if ( ( app.joy & _KEY_DIR_SELECT ) != 0 ) {
				app.genCnt += 8;
			} else {
				app.genCnt += 1;
			}
			// proPha 0 starts the music and an opening effect, and 5 waits for bit 128 of
			// efe_draw_flg (effect finished). Stage 6 scrolls the text, 7 runs the closing effect,
			// and 8 leaves at once for game start.
			switch ( app.proPha ) {
			case 0:
				bgm_req( app, 8 );
				app.proPha = 5;
				app.pro_fill_ht = KEY_DIR_28;
				efe_set( app, KEY_DIR_1, 10, 0, 0, 0 );
				goto case 5;
			case 5:
				SprReqSubF( shared_data.all_img[1],-ConstN.WX, -ConstN.WY, -1,-1,-1,-1, 0, 0,  ( (float)1136 )/Iget_image_width( 1 ), ( (float)  768 )/Iget_image_height( 1 ), 0, -1, 0, 100,100 );
				disp_efe_ctrl( app );
				if ( ( app.efe_draw_flg & 128 ) != 0 ) {
					app.genCnt = 0;
					app.pro_str_idx = -9;
					app.proPha = 6;
				} else {
					efe_draw( app );
				}
				break;
			case 6:
				SprReqSubF( shared_data.all_img[1],-ConstN.WX, -ConstN.WY, -1,-1,-1,-1, 0, 0,  ( (float)1136 )/Iget_image_width( 1 ), ( (float)  768 )/Iget_image_height( 1 ), 0, -1, 0, 100,100 );
				setClipPush();
				setClip( 0, 115, ConstN.SW, 429 );
				// pro_str_idx starts at -9, so the first lines enter from below. It advances one
				// line per KEY_DIR_14 of genCnt. Line i is drawn at (USER_KEY_BUTTON_MAX +
				// i*KEY_DIR_14 - genCnt % KEY_DIR_14)*2, which moves it up one pixel step per
				// count.
				if ( ( app.genCnt ) >= ( app.pro_str_idx + 10 )*KEY_DIR_14 ) {
					app.pro_str_idx++;
				}
				y = japan ? prologue2_str.Length : e_prologue2_str.Length;
				for ( i = 0; i < 9; i++ ) {
					if ( ( ( i + app.pro_str_idx ) < 0 ) || ( ( i + app.pro_str_idx ) >= y ) ) continue;
					if ( japan ) {
						// Column 0 of each prologue entry is parsed as an index into col_tbl for
						// that line's colour. Indices outside the list are skipped above.
						d1 = int.Parse( prologue2_str[i + app.pro_str_idx][0] );
					} else {
						d1 = int.Parse( e_prologue2_str[i + app.pro_str_idx][0] );
					}
					__setColor( app, col_tbl[d1] );
					if ( japan ) {
						drawString_sub( app, prologue2_str[i + app.pro_str_idx][1], ConstN.SW / 2, ( USER_KEY_BUTTON_MAX + i*KEY_DIR_14 - ( ( app.genCnt )%KEY_DIR_14 ) )*2, 0x01 );
					} else {
						drawString_sub( app, e_prologue2_str[i + app.pro_str_idx][1], ConstN.SW / 2, ( USER_KEY_BUTTON_MAX + i*KEY_DIR_14 - ( ( app.genCnt )%KEY_DIR_14 ) )*2, 0x01 );
					}
				}
				setClipPop();
				// The scroll ends once genCnt passes (lines + 8)*KEY_DIR_14 + KEY_DIR_18, which
				// leaves room for the last rows to scroll off.
				if ( (app.genCnt) > (y+8)*KEY_DIR_14+KEY_DIR_18 ) {
					app.proPha = 7;
					efe_set( app, 14, 10, 0, 0, 0 );
				}
				break;
			case 7:
				SprReqSubF( shared_data.all_img[1],-ConstN.WX, -ConstN.WY, -1,-1,-1,-1, 0, 0,  ( (float)1136 )/Iget_image_width( 1 ), ( (float)  768 )/Iget_image_height( 1 ), 0, -1, 0, 100,100 );
				disp_efe_ctrl( app );
				if ( ( app.efe_draw_flg & 128 ) != 0 ) {
					__setColor( app, 0x000000 );
					_fillRect( 0, 0, ConstN.SW, ConstN.SH );
					image_delete( app, 1 );
					// scr_hensu[90] zero sends the game to start phase 0xB with scr_flg[60] 1 and
					// scr_hensu[88] 99; otherwise it returns to title phase 5.
					if ( app.scr_hensu[90] == 0 ) {
						app.gamPha = 0xB;
						app.scr_flg[60] = 1;
						app.scr_hensu[88] = 99;
					} else {
						app.gamPha = 5;
					}
					app.efe_draw_flg = 0;
					snd_stop( app, 0 );
					app.sftKeyChg = 0;
				} else {
					efe_draw( app );
				}
				break;
			case 8:
				__setColor( app, 0x000000 );
				_fillRect( 0, 0, ConstN.SW, ConstN.SH );
				image_delete( app, 1 );
				app.gamPha = 0xB;
				app.efe_draw_flg = 0;
				snd_stop( app, 0 );
				app.sftKeyChg = 0;
				break;
			}
			draw_pos_bai_flg = d0;
			goto default;
		// Phase 44 explains clear data. SELECT builds it with clear_save_make, sets
		// sys_save[KEY_DIR_7] to 1, saves, and opens the save screen with clr_save_flg set.
		case 44:
			__setColor( app, 0x000000 );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			msg_window_draw( app, 0-screen_ofx, ( 456 ) + screen_ofy, 0 );
			setFont( 0, KEY_DIR_24 );
			__setColor( app, 0xffffff );
			if ( japan ) {
				drawStringCenter( "クリアデータをセーブすると「◆」マークがつきます。", ConstN.SW / 2, ( 456 ) + screen_ofy + KEY_DIR_26 );
				drawStringCenter( "このセーブデータをロードすると", ConstN.SW / 2, ( 456 ) + screen_ofy + KEY_DIR_26 + KEY_DIR_30 );
				drawStringCenter( "新たなお話の展開があるかもしれません。", ConstN.SW / 2, ( 456 ) + screen_ofy + KEY_DIR_26 + 84 );
			} else {
				setFont( 0, KEY_DIR_18 );
				drawStringCenter( "Saving the Clear Data will place a ”◆” next to the location", ConstN.SW / 2, ( 456 ) + screen_ofy + KEY_DIR_26 );
				drawStringCenter( "name. Loading this same data will open a new chapter in the", ConstN.SW / 2, ( 456 ) + screen_ofy + KEY_DIR_26 + KEY_DIR_30 );
				drawStringCenter( "party's adventure.", ConstN.SW / 2, ( 456 ) + screen_ofy + KEY_DIR_26 + 84 );
			}
			setFont( 0, KEY_DIR_14 );
			draw_ptn( app, 279, ( 930 ) + screen_ofx, ( 456 ) + screen_ofy + 125 - KEY_DIR_0 + ( ( ( app.sysTim / 4 ) % 5 ) ) );
			sys_key_req( 10, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2 );
			if ( ( app.joyTrg & _KEY_DIR_SELECT ) != 0 ) {
				snd_req_sub( app, 14, 1 );
				app.gamPha= KEY_DIR_12;
				app.clr_save_flg = 1;
				app.title_jump = 1;
				clear_save_make( app );
				app.sys_save[KEY_DIR_7] = 1;
				data_idx_save( app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON );
				app.sftKeyChg = 9;
			}
			goto default;
		case 20:
			// Phases 20/21, 24/25, 14/18 and 17/19 work the same way. Init, then a per-frame ctrl
			// that may change gamPha. Drawing runs only while gamPha still equals the code
			// compared here, and only during a menu animation or until title_menu_end_flg is set.
			menu_load_init( app );
			goto case 21;
		case 21:
			draw_title( app );
			menu_load_ctrl( app );
			if ( app.gamPha == KEY_DIR_9 ) {
				title_menu_back( app );
				if ( app.menu_act_time != 0 || app.title_menu_end_flg == 0 ) {
					menu_load_draw( app );
				}
				title_menu_back_end( app );
				if ( app.title_jump != 0 ) {
					cock_waku_draw( app, 0 );
				}
			}
			goto default;
		case 24:
			menu_save_init( app );
			goto case 25;
		case 25:
			__setColor( app, 0x000000 );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			menu_save_ctrl( app );
			if ( app.gamPha == KEY_DIR_13 ) {
				title_menu_back( app );
				if ( app.menu_act_time != 0 || app.title_menu_end_flg == 0 ) {
					menu_save_draw( app );
				}
				title_menu_back_end( app );
				// The frame border is also drawn when saving was reached through clear data or
				// taiken_save_flg, not only from the title.
				if ( app.title_jump != 0 || app.clr_save_flg != 0 || app.taiken_save_flg != 0 ) {
					cock_waku_draw( app, 0 );
				}
			}
			goto default;
		// Phase 11 frees game images and arms the loading sequence with get_res_mode 2 from step
		// 0. That sequence takes over the following frames before phase KEY_DIR_0 runs.
		case 11:	//gamestart init
			//ゲーム結果で読み込んだイメージなどの削除
			ctl_img_free( app );
			btl_chr_img_init( app );
			map_chr_img_free( app );

			image_delete( app, KEY_DIR_ANA_ALL );
			image_delete( app, KEY_DIR_ANA_ALL2 );
			image_delete( app, 11 );
			image_delete( app, KEY_DIR_MOVE );

			// When continuing with scr_flg[60] 0, worpWalk is cleared and efe_wait_pha is set to
			// 2.
			if ( app.continue_flg != 0 ) {
				if ( app.scr_flg[60] == 0 ) {
					app.worpWalk = 0;
					app.efe_wait_pha = 2;
				}
			}

			app.get_res_mode = 2;
			app.get_res_mode_idx = 0;
			app.draw_gage_len = 0;
			
			app.gamPha = KEY_DIR_0;
			app.sftKeyChg = 0;
			app.bk_sftKeyChg2 = app.bk_sftKeyChg = -1;
			app.niku_reset_cancel_flg = 0;
			shared_data.key_spr_not_draw = 0;
			app.sub_cock_draw_cancel_flg = 0;
			app.game_load_flg = 0;
			layer_zoom[1] = 1.0f;
			GSYS.res_unload_req_flg = 1;
			

			// Collecting, waiting for finalizers, then collecting again also reclaims objects
			// released by the finalizers.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();	
			System.GC.Collect();
						
			key_buf_clear();
			if ( app.scr_flg[101] == 2 ) {
				__setColor( app, 0xffffff );
			} else {
				__setColor( app, 0x000000 );
			}
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			coroutine_make_flg = 1;
			goto default;
		case 12:	//gamestart
			layer_zoom[1] = 1.0f;

			// Phase 12 draws the loading patterns until coroutine_pha is 0, then starts route
			// control with zoom targets -1 and moves to phase KEY_DIR_1.
			if ( coroutine_pha == 0 ) {
				GSYS.route_ctrl_init( 1 );
				zoom_tx = zoom_ty = -1;
				app.gamPha = KEY_DIR_1;
				app.scr_flg[KEY_DIR_16] = KEY_DIR_4;
			}
			if ( app.scr_flg[101] == 2 ) {
				__setColor( app, 0xffffff );
			} else {
				__setColor( app, 0x000000 );
			}
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			draw_ptn_sub2( app, 98, (622), (560) + screen_ofy, 100, 100, 0, icade_col_par_get(), 100, 0,	0,0,0,0,0 );
			draw_ptn_sub2( app, 99, (564), (560) + screen_ofy, 100, 100, 0, 100, 100, 0,0,0,0,(app.sysTim % 8)*KEY_DIR_SC_DN,0 );
			shared_data.sys_window_flg = KEY_DIR_4;
			goto default;
		case 32:	//通常フィールド
			pha_btl_ini( app );
			GSYS.route_ctrl_init( 1 );
			zoom_tx = zoom_ty = -1;
			ply_next_pos_init( app );
			goto default;
		case 49:	//挑戦失敗からのフィールド開始
			pha_btl_retry_ini( app );
			goto default;
		case 33:	
			pha_btl_ini_map( app );
			goto default;
		case 52:	//マップ別通常フィールド
			pha_btl_ini_map2( app );
			goto default;
		// Phase 75 advances ply_fbx_load_idx once per frame. Starting from 0, the frame that
		// reaches 6 resets it and moves to phase 76.
		case 75:	//キャラチェンジ
			char_font_set( app, KEY_DIR_4 );
			__setColor( app, 0x000000 );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			draw_ptn_sub2( app, 98, (622), (560) + screen_ofy, 100, 100, 0, icade_col_par_get(), 100, 0,	0,0,0,0,0 );
			draw_ptn_sub2( app, 99, (564), (560) + screen_ofy, 100, 100, 0, 100, 100, 0,0,0,0,(app.sysTim % 8)*KEY_DIR_SC_DN,0 );
			//app.ply_fbx_load_indexを１上げる
			app.ply_fbx_load_idx++;
			if ( app.ply_fbx_load_idx >= 6 ) {
				app.gamPha = 76;
				app.ply_fbx_load_idx = 0;
			}
			goto default;
		case 76:
			pha_btl_ini2( app );
			goto default;
		case 77:
			pha_btl_ini3( app );
			goto default;
		case 34:
			pha_btl( app );
			goto default;
		case 13:	//通常フィールド
			player_move_flg = 0;
			
			shared_data.sys_window_flg |= KEY_DIR_4;
			
			snd_on_off_chk( app );
			app.sync_time = KEY_DIR_ALL;
			// While message history is open, the script does not run. Only cptDrw bits are
			// adjusted: during attack effects, or while effect requests exceed tefe_lock_cnt, bits
			// 0x8 and 512 are cleared unless mov_next_flg is set.
			if ( app.rireki_disp_flg != 0 ) {	// / MessageHistoryRewinding中
				app.cptDrw |= app.msgFlg;
				if ( ( ( app.efe_draw_flg & 127 ) == 2 || ( app.efe_draw_flg & 127 ) == 3 || ( app.efe_draw_flg & 127) == 1 ) ||	//攻撃エフェクト中
					( shared_data.effect_req_cnt > app.tefe_lock_cnt && app.gamPha != KEY_DIR_MAX ) ) {
					if ( app.mov_next_flg == false ) {
						app.cptDrw &= ~( 0x8 + ( 512 ) );
					}
				}
				// scr_msg_wait 2 keeps the last nonzero uin_cnt in uin_cnt_copy before zeroing it.
				if ( ( app.scr_msg_wait ) == 2 ) {	//空ウィンドウ表示
					if ( ( app.uin_cnt ) > 0 ) {
						app.uin_cnt_copy = app.uin_cnt;
					}
					app.uin_cnt = 0;
				}
				if ( ( ( app.scr_msg_wait ) == 3 ) || ( ( app.scr_msg_wait ) == 4 ) ) {
					app.cptDrw &= ~app.msgFlg;
				}
			} else {
				// Route control advances only with no script lock, no waiting message, no effect
				// or a finished one, and no menu. In every other case the route and next position
				// are reset, so the player stops.
				if ( !Scr_lock_chk( app ) && ( app.scr_msg_wait ) == 0 ) {
					if ( ( ( app.efe_draw_flg == 0 ) || ( ( app.efe_draw_flg & 128 ) != 0 ) ) && app.mnuFlg == 0 ) {
						GSYS.route_ctrl_exec();
						if ( app.sys_save[KEY_DIR_19] == 0 ) {
							app.key_pad_chg_draw = 1;
						}
						if ( app.heal_auto_pha != 0 ) {
							GSYS.route_ctrl_init( 1 );
							ply_next_pos_init( app );
							zoom_tx = zoom_ty = -1;
						}
					} else {
						GSYS.route_ctrl_init( 1 );
						ply_next_pos_init( app );
					}
				} else {
					GSYS.route_ctrl_init( 1 );
					ply_next_pos_init( app );
				}
				run_scr( app );
				// If run_scr started a game load, the frame skips paint_scr and the idle timer and
				// goes to default.
				if ( app.game_load_flg != 0 ) {
					app.game_load_flg = 0;
					goto default;
				}
				// sync_time is 90 while a menu or any cptDrw bit in 0x1408 is active, 60 during
				// scripts or messages, and KEY_DIR_ALL otherwise.
				if ( app.mnuFlg != 0 || ( app.cptDrw & 0x1408 ) != 0 ) {	//メニュー画面描画処理中はリセット	//メッセージ表示中はリセット
					app.sync_time = 90;
				} else if ( Scr_lock_chk( app ) || app.scr_msg_wait != 0 ) {	//スクリプト中＆メッセージ出力
					app.sync_time = 60;
				}
			}
			paint_scr( app );
			game_end_chk( app );
			// cock_half_wait counts up to KEY_DIR_28 while there is no movement and no direction
			// input. Any direction, icade move key or pending target resets it to 0.
			if ( player_move_flg == 0 && shared_data.key_deg == -1 && icade_move_key_on() == false ) {
				if ( app.cock_half_wait < KEY_DIR_28 ) {	// / 半透明後
					app.cock_half_wait++;
				}
			} else if ( shared_data.key_deg != -1 || icade_move_key_on() || app.ply_next_pos_x >= 0 || app.ply_next_pos_y >= 0 ) {
				app.cock_half_wait = 0;
			}
			goto default;
		case 47:
			pha_btl_end_ini( app );
			goto default;
		case 37:
			pha_btl_end( app );
			goto default;
		case 71:	//Materialの再読み込み
			// Phase 71 waits genCnt frames. It then reloads map character material for
			// scr_hensu[299], restores field state, and returns to KEY_DIR_1 with the gamPha and
			// bk_gamPha pair set.
			if ( app.genCnt > 0 ) {
				app.genCnt--;
			} else {
				map_chr_img_set( app, app.scr_hensu[299] );
				if ( app.map_op_del_flg ) {
					if ( app.scr_hensu[299] == 0 ) {
						char_font_set( app, KEY_DIR_20 );
					} else {
						char_font_set( app, USER_KEY_BUTTON_MAX );
					}
					app.map_op_del_flg = false;
				}
				if ( app.scr_hensu[261] == 2 ) {
					app.scr_hensu[261] = 0;
					efe_set( app, KEY_DIR_1, 5, 0, 0, 0 );
				}
				app.mnuFlg = app.selMnu = 0;
				app.map_rewrite_flg = 1;
				app.gamPha = app.bk_gamPha = KEY_DIR_1;
				shared_data.sys_window_flg &= ~( 0x20 );
				shared_data.key_spr_not_draw = 0;
				__setColor( app, 0x000000 );
				_fillRect( 0, 0, ConstN.SW, ConstN.SH );
				// bk_layer_zoom 0 means no zoom was saved; a nonzero value is restored into layer
				// 1 and then cleared.
				if ( app.bk_layer_zoom != 0 ) {
					layer_zoom[1] = app.bk_layer_zoom;
					app.bk_layer_zoom = 0;
				}
				key_buf_clear();

				// RSP spent in battle is held in btl_shouhi_agp_num and committed here to
				// kakin_hensu slot 0, then saved.
				if ( app.btl_shouhi_agp_num != 0 ) {
					sint_add( app, app.kakin_hensu, 0, app.btl_shouhi_agp_num );
					data_idx_save_short( app, app.kakin_hensu, ( 3 )*2, 0, app.kakin_hensu.Length );
					app.btl_shouhi_agp_num = 0;
				}
			}
			goto default;
		// Phase 38 resets the question state and falls into 39. After five frames q_active turns
		// on the question with q_selAsk 1.
		case 38:	//GameOver
			app.gamPha = KEY_DIR_27;

			app.genCnt = 0;
			app.sftKeyChg = app.sftKeyChg2 = 0;
			app.q_active = app.q_active2 = 0;
			goto case 39;
		case 39:	//GameOver
			shared_data.sys_window_flg = KEY_DIR_4;
			snd_on_off_chk( app );
			app.genCnt++;
			if ( app.q_active == 0 && app.genCnt > 5 ) {
				app.q_active = 1;
				app.selAsk = 0;
				app.q_selAsk = 1;
			}
			__setColor( app, 0x000000 );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			window_draw3( app, 80, 160, 800, 320, 8 );
			__setColor( app, 0xffffff );
			setFont( 0, KEY_DIR_24 );
			if ( app.q_active2 == 0 ) {
				_drawStringWidthCenter( "Game Over", ConstN.SW / 2, ( 188 ) +app.fonty);
			}
			if ( japan ) {
				// The RSP shown adds btl_shouhi_agp_num to the stored amount, because battle
				// spending is not yet committed at this point.
				_drawStringWidthCenter( "現在の所持RSP：" + ( sint_get( app, app.kakin_hensu, 0 ) + app.btl_shouhi_agp_num ), ConstN.SW / 2, ( 428 ) +app.fonty);
			} else {
				_drawStringWidthCenter( "Current RSP: " + ( sint_get( app, app.kakin_hensu, 0 ) + app.btl_shouhi_agp_num ), ConstN.SW / 2, ( 428 ) +app.fonty);
			}
			setFont( 0, KEY_DIR_14 );
			if ( app.q_active == 1 ) {
				if ( app.q_active2 == 0 || app.efe_draw_flg != 0 ) {
					q_select( app );
				}
				if ( app.q_active2 != 0 ) {
					buf2 = 0;
					setFont( 0, KEY_DIR_18 );
					if ( japan ) {
						_drawStringWidthCenter( "100RSPを消費し、途中から戦闘を再開します。", ConstN.SW / 2, ( 188 ) +app.fonty );
						_drawStringWidthCenter( "よろしいですか？", ConstN.SW / 2, ( 250 ) +app.fonty );
					} else {
						_drawStringWidthCenter( "Using 100 RSP will resume the previous battle.", ConstN.SW / 2, ( 188 ) +app.fonty );
						_drawStringWidthCenter( "Is this okay?", ConstN.SW / 2, ( 250 ) +app.fonty );
					}
					for ( i = 0; i < 2; i++ ) {
						d0 = KEY_DIR_20;
						n = 0x01;
						__setColor( app, 0xffffff );
						if ( i == app.q_selAsk ) {
							d0 = 0x40+(1<<14);
							__setColor( app, 0xffff00 );
							setHutiColor( app, 0 );
							n |= 0x04;
						}
						// sys_key_req_hosei_flg is cleared only around each option's touch request
						// and set back to 1 straight after.
						app.sys_key_req_hosei_flg = 0;
						window_draw3( app, ( 82 ), 312+i*(  62 )-( 4 ), ( 800 ), KEY_DIR_30, d0 );
						sys_key_req( KEY_DIR_0+i, ( 80 ), 312+i*(  62 )-( 6 ), ( 800 ), KEY_DIR_MENU, 1, 2 );
						app.sys_key_req_hosei_flg = 1;
						if ( japan ) {
							drawString_sub( app, ask_str[i], ConstN.SW / 2, ( 314 ) +i*(  62 ), n );
						} else {
							drawString_sub( app, e_ask_str[i], ConstN.SW / 2, ( 314 ) +i*(  62 ), n );
						}
					}
					setFont( 0, KEY_DIR_14 );
					// buf2 1 means the selected option was touched again (confirm), and 2 means
					// the selection moved, which blocks SELECT for this frame. With neither,
					// joyCnt bits 9 toggle between the two options.
					if ( ( app.joyCnt & 0x4C9 ) == 0 && ( app.joyTrg & 0x3000 ) != 0 ) {
						i = app.q_selAsk;
						app.q_selAsk = (sbyte)get_sc_key_idx( app.joyTrg & 0x3000 );
						if ( i == app.q_selAsk ) {
							buf2 = 1;
						} else {
							snd_req_sub( app, KEY_DIR_1, 1 );
							buf2 = 2;
						}
					}
					if ( buf2 != 2 ) {
						if ( ( app.joyTrg & _KEY_DIR_SELECT ) != 0 || buf2 != 0 ) {
							snd_req_sub( app, 14, 1 );
							// Option 0 starts effect 14 to resume; option 1 clears q_active2 and
							// goes back to the first question.
							if ( app.q_selAsk == 0 ) {
								efe_set( app, 14, 5, 0,0,0 );
							} else {
								app.q_active2 = 0;
							}
						} else if ( ( app.joyCnt & 9 ) != 0 ) {
							snd_req_sub( app, KEY_DIR_1, 1 );
							app.q_selAsk = (sbyte)( ( app.q_selAsk + 1 ) & 1 );
						}
					}
				}
			}
			cock_waku_draw( app, 1 );
			// When the effect finishes, the screen is cleared. With no effect, if q_select has
			// moved gamPha away from KEY_DIR_27, the screen is cleared and scr_flg[59] reset.
			if ( app.efe_draw_flg != 0 ) {
				disp_efe_ctrl( app );
				if ( ( app.efe_draw_flg & 128 ) != 0 ) {
					__setColor( app, 0x000000 );
					_fillRect( 0, 0, ConstN.SW, ConstN.SH );
				} else {
					efe_draw( app );
				}
			} else {
				if ( app.gamPha != KEY_DIR_27 ) {
					__setColor( app, 0x000000 );
					_fillRect( 0, 0, ConstN.SW, ConstN.SH );
					app.scr_flg[59] = 0;
				}
			}
			goto default;
		// Phase 40 counts the party into player_max and starts the world map. Phase 41 shows it
		// until SOFT1.
		case 40:	//MAP
			app.gamPha= KEY_DIR_29;
			app.sftKeyChg2 = 0;
			app.sftKeyChg = 3;
			app.map_name_pha = 0;
			if ( all_warp_use_chk( app ) == 0 ) {
				app.sftKeyChg2 = 0;
			}
			app.player_max = ( sbyte )player_num_get( app );
			app.selCurPos = app.show_chr = 0;
			world_map_show_init( app );
			shared_data.key_spr_not_draw = 1;
			app.selEqu = app.genCnt = app.selOpt = app.selMnu = 0;
			goto default;
		case 41:	//MAP
			app.sync_time = 90;
			snd_on_off_chk( app );
			world_map_show( app );
			cock_waku_draw( app, 0 );
			if ( app.efe_draw_flg == 0 ) {
				if ( ( app.joyTrg & _KEY_DIR_SOFT1 ) != 0 ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
					// SOFT1 runs close effect 14 with efe_end_next_pha set to bk_gamPha. Once that
					// field is negative, the map image is freed and the soft keys reset; default
					// then turns -1 back into 0.
					efe_set( app, 14,  5, 0,0,0 );
					app.efe_end_next_pha = (short)(app.bk_gamPha);
					app.sync_time = KEY_DIR_ALL;
				}
			} else {
				disp_efe_ctrl( app );
				if ( app.efe_end_next_pha < 0 ) {
					image_delete( app, 1 );
					shared_data.key_spr_not_draw = 0;
					app.sftKeyChg = 2;
					app.sftKeyChg2 = 5;
					app.selEqu = app.genCnt = app.selOpt = app.selMnu = app.selSys = app.selGrp = 0;
				}
				if ( ( app.efe_draw_flg & 128 ) != 0 ) {
					if ( ( app.efe_draw_flg & 127) == KEY_DIR_1 ) {
						app.efe_draw_flg = 0;
					}
				} else {
					efe_draw( app );
				}
			}
			goto default;
		case 58:	// ハードウェアキーボード設定する
			icade_config_init( app );
			app.gamPha = 59;
			goto case 59;
		case 59:	// ハードウェアキーボード設定する
			d0 = draw_pos_bai_flg;
			draw_pos_bai_flg = 0;
			icade_config_ctrl( app );
			draw_pos_bai_flg = d0;
			goto default;
		case 14:	//help
			menu_help_init( app );
			goto case 18;
		case 18:	//help
			draw_title( app );
			menu_help_ctrl( app );
			if ( app.gamPha == KEY_DIR_6 ) {
				title_menu_back( app );
				if ( app.menu_act_time != 0 || app.title_menu_end_flg == 0 ) {
					menu_help_draw( app );
				}
				title_menu_back_end( app );
				if ( app.title_jump != 0 ) {
					cock_waku_draw( app, 0 );
				}
			}
			goto default;
		case 17:	//option
			menu_option_init( app );
			goto case 19;
		case 19:	//option
			draw_title( app );
			// sub_menu_flg chooses between the option screen and the settings screen for both
			// control and drawing.
			if ( app.sub_menu_flg == 0 ) {
				menu_option_ctrl( app );
			} else {
				menu_setting_ctrl( app );
			}
			if ( app.gamPha == KEY_DIR_7 ) {
				title_menu_back( app );
				if ( app.menu_act_time != 0 || app.title_menu_end_flg == 0 ) {
					if ( app.sub_menu_flg == 0 ) {
						menu_option_draw( app );
					} else {
						menu_setting_draw( app );
					}
				}
				title_menu_back_end( app );
				if ( app.title_jump != 0 ) {
					cock_waku_draw( app, 0 );
				}
			}
			goto default;
		case 80:
			app.selGrp = 4;
			app.selSys = 1;
			app.sftKeyChg = 4;
			app.sftKeyChg2 = 0;
			app.gamPha = 81;
			goto case 81;
		case 81:
			draw_title( app );
			kakin_chk_ctrl( app );
			if ( app.gamPha == 81 ) {
				kakin_menu_draw( app, 0 );
				cock_waku_draw( app, 0 );
			}
			goto default;
		case 50:	//credit
			app.gamPha= KEY_DIR_SC_UP;
			app.sftKeyChg = KEY_DIR_6;
			app.sftKeyChg2 = 0;
			// credit_timer starts at -6 and the screen is cleared and the music stopped before the
			// credits phase runs.
			app.credit_timer = -6;
			app.credit_img_idx = app.credit_img_idx2 = 0;
			app.credit_idx = 0;
			__setColor( app, 0x000000 );
			_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			bgm_stop( app );
			goto default;
		// Default runs after nearly every phase. It checks controller changes, fills black while
		// back_draw_cnt is positive, and applies soft-key requests.
		default:
			pad_chg_chk( app );	//コントローラ切り替え

			if ( back_draw_cnt > 0 ) {
				__setColor( app, 0x000000 );
				_fillRect( 0, 0, ConstN.SW, ConstN.SH );
			}
			if ( app.efe_end_next_pha == -1 ) {
				app.efe_end_next_pha = 0;
			}

			// When soft_all_chg_chk is nonzero, both labels are set to table entry 0 before the
			// separate requests below are applied.
			if ( soft_all_chg_chk( app ) != 0 ) {
				if ( japan ) {
					_setSoftLabel( app, 1, sftKeyTbl[0] );
					_setSoftLabel( app, 0, sftKeyTbl[0] );
				} else {
					_setSoftLabel( app, 1, e_sftKeyTbl[0] );
					_setSoftLabel( app, 0, e_sftKeyTbl[0] );
				}
			}
			// sftKeyChg -1 means no request. A label is set only when the request differs from
			// sftKeyNum; for example, request 3 with sftKeyNum 0 sets entry 3 and stores 3. The
			// request is cleared either way.
			if ( app.sftKeyChg != -1 ) {
				if ( app.sftKeyNum != app.sftKeyChg ) {
					if ( japan ) {
						_setSoftLabel( app, 0, sftKeyTbl[app.sftKeyChg] );
					} else {
						_setSoftLabel( app, 0, e_sftKeyTbl[app.sftKeyChg] );
					}
					app.sftKeyNum = app.sftKeyChg;
				}
				app.sftKeyChg = -1;
			}
			if ( app.sftKeyChg2 != -1 ) {
				// During btl_tut_flg a request for entry 6 on the second label becomes 0.
				if ( app.btl_tut_flg != 0 && app.sftKeyChg2 == 6 ) {
					app.sftKeyChg2 = 0;
				}
				if ( app.sftKeyNum2 != app.sftKeyChg2 ) {
					if ( japan ) {
						_setSoftLabel( app, 1, sftKeyTbl[app.sftKeyChg2] );
					} else {
						_setSoftLabel( app, 1, e_sftKeyTbl[app.sftKeyChg2] );
					}
					app.sftKeyNum2 = app.sftKeyChg2;
				}
				app.sftKeyChg2 = -1;
			}

			if ( app.keep_data_chk_start != 0 ) ijyou_soubi_chk( app );
			break;
		}
	}
}
