/*
 * Runs the byte-coded event script and message stream held in the shared GameLib state.
 * scr_action_chk_sub walks condition/action blocks: it tests flags, variables, characters and
 * positions, and when a block still holds it writes flags, variables, items and character state,
 * or it records block indices for creation. chk_scr_dat and chk_scr_msg locate numbered message
 * labels, which msg_jmp_chk uses to carry out pending jumps inside the map or to request a warp to
 * another map. cmd_dat_get parses one NAME=value token at a time; msg_game_set loops over those
 * tokens to set up scene and battle fields. next_msg_set clears per-message state and calls
 * msg_jmp_chk. shop_menu_make fills the buy, sell and paid-shop lists.
 */
using System;
using System.Text;
using System.Globalization;
using UnityEngine;

public partial class gameSystem {

	
	//  テーブル参照
	private int[]	item_shop_tbl;		//  商店アイテムテーブルデータ

	/*==========================================*/
	//	アクションチェック
	/*==========================================*/
	int scr_action_chk_sub(GameLib app,int start_idx,int base_size,int makFlg,int chk_mode) 
	{
		// Scans blocks from start_idx, each a header of base_size bytes followed by commands,
		// until a byte 0xff, 0xfe or 0xe6 closes it. With makFlg 1 it records every block into the
		// make* index lists. Otherwise it returns the header index of the first block whose
		// conditions all held, or -1. chk_mode 0 lets the write commands take effect.
		int			boo_dt,cod,old_cod,befSize,wkInt,wkInt2;
		int			blk_cod,obj_kind,chk_val,chr_no,chr_slot,chr_mode,pos_x,pos_y;
		int			wk,up;
		bool		bChk,hit;
		int			return_val			= 0;
		int			branch				= 0;
		int			msk_cod				= 0;
		// Only the low 16 bits of the start index are kept, so callers can pass values carrying
		// upper bits.
		start_idx			&= 0xffff;
		// The counters are cleared on every call, so the lists built in makFlg 1 mode describe
		// only this scan.
		app.set_par_flg		= 0;
		app.makFlgCnt		= 0;
		app.makWorpCnt		= 0;
		app.makObjCnt		= app.makMstCnt		= 0;
		app.makMedalCnt		= 0;
		
		// チュートリアルイベント判定
		if(makFlg == 2){
			// Tutorial mode resumes from the position saved in scr_hensu[2] by an earlier call
			// (see the store near the end of the scan).
			start_idx = ((int)app.scr_hensu[2] & 0xffff);
			app.scr_hensu[3] = 0;
			// When scr_hensu[11] is neither the player index nor 200, return_val forces the first
			// block to fail, unless a 0xee or 0xe8 command in that block set branch.
			if ((app.scr_hensu[11] != app.plyIdx)
			 && (app.scr_hensu[11] != 200)) {
				return_val = 1;
			}
		}
		wkInt = start_idx;
		blk_cod = get_byte_code(app,start_idx);
		// Reaching a 0xfe header in tutorial mode ends the tutorial stream: the saved position is
		// cleared and -1 is returned.
		if ((makFlg == 2)&&(blk_cod == 0xfe)){
			app.scr_hensu[2] = 0;
			return(-1);
		}
		// boo_dt is the running result of the current block. It starts at 1 and any failed test
		// clears it. Commands later in the block check it as it stands at that point.
		boo_dt = 1;
		bool pass = false;
		// pass suppresses the write commands (0xeb, 0xea, 0xe9, 0xe8) of this block while the
		// condition commands are still evaluated.
		if (get_byte_code(app, start_idx + 1) == KEY_DIR_1 && app.scr_flg[2] != 0) {
			pass = true;
		}
		start_idx += base_size;
		while(true){
			cod		= get_byte_code(app,start_idx);
			// Each of these bytes closes the current block and also serves as the header byte of
			// the next one (blk_cod takes it below). 0xfe additionally ends the stream.
			if(cod == 0xff || cod == 0xfe || cod == 0xe6){
				if (boo_dt == 1 && return_val == 1 && branch == 0) {
					boo_dt = 0;
				}
				branch = 0;
				// In makFlg 1 every block is recorded and scanning continues. In other modes only
				// a failed block that is not followed by 0xfe moves on to the next block. A
				// passing block, or the end of the stream, exits through the else branch.
				if(makFlg == 1 || ((boo_dt == 0) && (cod != 0xfe))){
					if(makFlg == 1){		//	モンスター・オブジェクト作成
						// Blocks whose header is 0xe6 are objects; their kind is the high nibble
						// of the byte at header+3 and decides which list receives them.
						if(blk_cod == 0xe6){
							obj_kind   = get_byte_code(app,wkInt + 3)>>4;
							if ((msk_cod != 0)
							 || (obj_kind == KEY_DIR_1)
							 || (obj_kind == 0x0e)) {
								switch(obj_kind){
									case 0x0d:
										// Failed blocks are stored as 0 rather than skipped, so
										// list positions keep following the block order.
										app.makWorpIdx[app.makWorpCnt++]		= boo_dt == 1 ? wkInt : 0;
										break;
									case 0x01:
										app.makMstIdx[app.makMstCnt++]			= boo_dt == 1 ? wkInt : 0;
										break;
									case 0x0e:
										app.makMedalIdx[app.makMedalCnt++]		= boo_dt == 1 ? wkInt : 0;
										break;
									default:
										app.makObjIdx[app.makObjCnt++]			= boo_dt == 1 ? wkInt : 0;
										break;
								}
							}
						}else{
							// Non-object blocks go into makFlgIdx, which holds at most 150
							// entries; any further blocks are dropped.
							if(app.makFlgCnt < 150){
								app.makFlgIdx[app.makFlgCnt++]	= boo_dt == 1 ? wkInt : 0;
							}
						}
						//	適正作成終了
						if(cod == 0xfe){
							return(0);
						}
					}
				
					// The next block starts here. wkInt keeps its header position, which is what
					// gets returned or recorded.
					boo_dt      = 1;
					pass		= false;
					if (get_byte_code(app, start_idx + 1) == KEY_DIR_1 && app.scr_flg[2] != 0) {
						pass = true;
					}
					wkInt       = start_idx;
					start_idx  += base_size;
					blk_cod     = cod;
					msk_cod		= 0;
				}else {
					if(makFlg == 2){		//	チュートリアルイベント
						// The stop position is saved so the next tutorial call resumes there.
						app.scr_hensu[2] = (short) start_idx;
					}
					// For example, if the block at 100 fails and the block at 140 passes, 140 is
					// returned.
					if(boo_dt == 1){
						return(wkInt);
					}
					return(-1);
				}
			}else {
				// befSize is the byte length of the command just read and is added to start_idx
				// after the switch.
				chk_val = 0;
				befSize = 0;
                switch(cod)
                {
    				// 0xfd requires the listed flags to be set and 0xfc requires them to be zero.
    				// The operands that follow are flag numbers and end at the first byte of 0xe6
    				// or above.
    				case 0xfd:
    					chk_val = 1;
    					goto case 0xfc;
    				case 0xfc:
    					
    					if(cod == 0xfc){
    						chk_val = 0;
    					}
    					befSize = 1;
    					wkInt2  = 0xff;
    
    					// wkInt2 starts at 0xff, so the first pass only reads the first operand;
    					// each later pass tests the operand read before and then reads the next
    					// one.
    					do{
    						if(wkInt2 != 0xff){
    							if(chk_val != 0){
    								if(wkInt2 >= 6 && wkInt2 <= 9) {
    									// Flags 6 to 9 are bit sets indexed by scr_flg[10]. The
    									// test passes only if that bit is already set. For
    									// example, with scr_flg[10]=2 and scr_flg[7]=1 the
    									// expected value is 5, so the test fails. Every other flag
    									// must equal exactly 1.
    									chk_val = app.scr_flg[wkInt2] | (1 << app.scr_flg[10]);
    								}
    								else {
    									chk_val = 1;
    								}
    							}
    							if(app.scr_flg[wkInt2] != chk_val){
    								boo_dt = 0;
    							}
    						}
    						cod     = get_byte_code(app,start_idx + befSize);
    						
    						if(cod < 0xe6){
    							wkInt2      = get_byte_code(app,start_idx + befSize);
    						    befSize++;
    						}
    					}while(cod < 0xe6);
    					break;
    				case 0xf0:		//	フラグ
    				case 0xf1:
    				case 0xf2:
    				case 0xf3:
    				case 0xf4:
    				case 0xf5:
    					// Layout is opcode, flag number, value; the comparison kind is chosen by
    					// chk_flg from the opcode.
    					old_cod = cod;
    					cod		= get_byte_code(app,start_idx + 1);
    					wk		= get_byte_code(app,start_idx + 2);
    					if (chk_flg(app, cod, wk, old_cod) == 0) {
    						boo_dt	= 0;
    					}
    					befSize = 3;
    					break;
    				case 0xf6:		//	数値
    				case 0xf7:
    				case 0xf8:
    				case 0xf9:
    				case 0xfa:
    				case 0xfb:
					    bChk    = true;
    					old_cod = cod;
					    cod     = get_byte_code(app,start_idx + 1);
					    wk      = get_byte_code(app,start_idx + 2);
					    // Before comparing variable 307 with opcode 0xf7, its value is recomputed:
					    // it comes from chk_event when scr_flg[230+wk] is zero, otherwise it
					    // becomes 9999. The compared value wk doubles as that flag offset.
					    if ((cod == 307) && (old_cod == 0xf7)) {
						    if (app.scr_flg[230 + wk] == 0) {
							    app.scr_hensu[307] = chk_event(app, 4, app.scr_hensu[299]);
						    } else {
							    app.scr_hensu[307] = 9999;
						    }
					    }
					    if (bChk && (chk_hensu(app, cod, wk, old_cod) == 0)) {
						    boo_dt = 0;
					    }
					    befSize = 3;
					    break;
					// Layout: character number, offset, value, then an optional fourth operand
					// below 0xe6 that replaces the default mode 1. That makes the command 4 or 5
					// bytes long. The data checked sits at item_base_tbl[chr_no]+offset.
					case 0xef:	//  プレイヤーキャラデータ
						cod			= 1;
						chr_no		= get_byte_code(app,start_idx + 1);
						wk			= get_byte_code(app,start_idx + 2);
						wkInt2		= get_byte_code(app,start_idx + 3);
						befSize		= 4;
						old_cod		= get_byte_code(app,start_idx + 4);
						if(old_cod < 0xe6){
							cod		= old_cod;
							befSize++;
						}
						if (chk_data(app, item_base_tbl[chr_no] + wk, wkInt2, cod) == 0) {
							boo_dt = 0;
						}
						break;
					// 0xee marks a branch, which exempts the block from the forced failure, and
					// then shares the 0xed code.
					case 0xee:
						branch  = 1;
						goto case 0xed;
					case 0xed:
						// Slot 0 (0xed) tests scr_hensu[10] and slot 1 (0xee) tests scr_hensu[11]
						// against the listed IDs.
						chr_slot = cod - 0xed;
						
						befSize = 1;
						hit     = false;
						app.chkChrHit = -1;
						while(true){
							wkInt2      = get_byte_code(app,start_idx + befSize);
							if(wkInt2 >= 0xe6){
								if(boo_dt == 1){
									boo_dt  = hit ? 1 : 0;
								}
								break;
							}
							if(app.scr_hensu[10+chr_slot] == wkInt2){
								hit         = true;
								// chkChrHit ends up as the zero-based position of the last listed
								// ID that matched, or -1 if none did.
								app.chkChrHit    = befSize - 1;
							}
							
							befSize++;
						}
						break;
					case 0xe7:
						cod = wkInt2 = get_byte_code(app,start_idx + 1);
						bChk			= false;
						
						befSize			= 4;
						// Grid bytes are scaled by 60 and compared with the position in
						// scr_hensu[294] and [295].
						pos_x			= get_byte_code(app,start_idx + 2) * 60;
						pos_y			= get_byte_code(app,start_idx + 3) * 60;
						// In area mode two more bytes give width and height, and the bounds are
						// inclusive. For example, x byte 3 and width 2 accept positions 180
						// through 300. Otherwise the position must match exactly.
						if((wkInt2 & KEY_DIR_3) == 1){
							befSize		= 6;
							wk			= get_byte_code(app,start_idx + 4) * 60;
							up			= get_byte_code(app,start_idx + 5) * 60;
							if ((app.scr_hensu[294] >= pos_x) && (app.scr_hensu[294] <= (pos_x + wk))
							 && (app.scr_hensu[295] >= pos_y) && (app.scr_hensu[295] <= (pos_y + up))) {
								bChk	= true;
							}
						}else if((app.scr_hensu[294] == pos_x) && (app.scr_hensu[295] == pos_y))
							bChk	= true;
						if(bChk == false){
							boo_dt	= 0;
						}
						break;
					case 0xec:		//	プレイヤーリーダー
						// The party list is reset whenever the block still holds, but members are
						// appended only when chk_mode is 0.
						if(boo_dt == 1){
							app.makParCnt	= 0;
							app.set_par_flg = 1;
						}
						befSize    = 1;
						while(true){
							cod      = get_byte_code(app,start_idx + befSize);
							if(cod >=  0xe6){
								break;
							}else if (chk_mode == 0 && boo_dt == 1) {
								app.makParDat[app.makParCnt++] = (sbyte)cod;
							}
							befSize++;
						}
						break;
					case 0xeb:		//	フラグコントロール //
						// Writes happen in stream order. A write placed before a condition that
						// later fails in the same block has already taken effect.
						if (chk_mode == 0 && boo_dt == 1 && pass == false) {
							cod     = get_byte_code(app,start_idx + 1);	//	フラグ番号
							wkInt2  = get_byte_code(app,start_idx + 2);	//	値
							// For flags 6 to 9 a nonzero value sets bit scr_flg[10] and zero
							// clears it. For example, with scr_flg[10]=3, bit value 8 is ORed in
							// or masked out.
							if(cod >= 6 && cod <= 9){
								if(wkInt2 != 0){
									wkInt2  = app.scr_flg[cod] | (1 << app.scr_flg[10]);
								}else{
									wkInt2  = app.scr_flg[cod] & ~(1 << app.scr_flg[10]);
								}
							}
							app.scr_flg[cod]	= (sbyte)wkInt2;
							app.chrMakChk	= true;
						}
						befSize    = 3;
						break;
					case 0xea:		//	数値コントロール
						if (chk_mode == 0 && boo_dt == 1 && pass == false) {
							cod     = get_byte_code(app,start_idx + 1);	//	数値番号
							wkInt2  = get_byte_code(app,start_idx + 2);	//	値
							// The value is a single script byte, so the variable can only be set
							// to 0 through 255 here.
							app.scr_hensu[cod]	= (short)wkInt2;
							app.chrMakChk	= true;
						}
						befSize		= 3;
						break;
					case 0xe9:		//	アイテムコントロール
						if (chk_mode == 0 && boo_dt == 1 && pass == false) {
							cod     = get_byte_code(app,start_idx + 1);	//	カテゴリー
							wkInt2  = get_byte_code(app,start_idx + 2);	//	値
							item_chk(app,cod, wkInt2);
						}
						befSize  = 3;
						break;	
					case 0xe8:		//	キャラコントロール
						// The mode byte applies to every character number that follows. Mode 0
						// resets the character, marks the map for redraw and sets branch. Mode 1
						// sets bits 0x80, 0x40 and 0x02, and mode 2 clears them.
						chr_mode = get_byte_code(app,start_idx + 1);
						befSize    = 2;
						while(true){
							cod      = get_byte_code(app,start_idx + befSize);	//	キャラ番号
							if(cod >=  0xe6){
								break;
							}else if (chk_mode == 0 && boo_dt == 1 && pass == false) {
								if(chr_mode == 0){
									app.gchr_flg[cod] &= ~(1 << 4);
									gchr_Reset(app,cod);
									wkInt2    = chr_idx_search(app,cod, app.gchr_x[cod], app.gchr_y[cod], 1);
									app.map_rewrite_flg = 1;
									branch = 1;
								}else if(chr_mode == 1){
									app.gchr_flg[cod] |= 0x80 | 0x40 | 0x02;
								}else if (chr_mode == 2) {
									app.gchr_flg[cod]	&= ~(0x80 | 0x40 | 0x02);
								}
							}
							befSize++;
						}
						break;
					default:
						break;
                }
                start_idx += befSize;
			}
		}
	}

	/*==========================================*/
	//	指定コードの検索
	/*==========================================*/
	private int chk_scr_dat(GameLib app,int start_idx,int chk_dat)
	{
		int	   cod;
		// Scans forward one byte at a time for the low 8 bits of chk_dat. The end marker (0xff
		// followed by 0xfc) is tested before the match and makes the search return -1.
		int act_dat	= chk_dat & 0xff;
		while(true){
			if(((cod	= get_scr_code(app,start_idx,0)) == 0xff)
				&& ((app.scr_data[start_idx + 1] & 0xff) == 0xfc)) {
				return(-1);
			}
			if(cod == act_dat){
				return(start_idx);
			}
			start_idx++;
		}
	}

	/*==========================================*/
	//	指定番号のメッセージ検索
	/*==========================================*/
	//	引数：chknum	メッセージ番号
	//	返値：見つけたインデックス
	/*==========================================*/
	private int	chk_scr_msg(GameLib app,int start,int chknum)
	{
		// A label is byte 92, then digit bytes from KEY_DIR_SHARP up to '9', then a 0 byte. The
		// search returns the index just past that 0 for the first label whose number equals chknum
		// or is 9999, or -1 if there is none.
		int	new_idx=-1,bk_idx,ii,bReturn,num;
		int	cod;
		System.Text.StringBuilder num_str = new System.Text.StringBuilder(string.Empty);
		string mes_str				= string.Empty;		
		// scr_now_chk_msg records the matched label number, or stays -1 if nothing matched.
		app.scr_now_chk_msg	= -1;
		if(start < 0){
			start	&= 0xffff;
		}
		do{
			start     = chk_scr_dat(app,start,92);
			if(start >= 0){
				ii      = 1;
				bReturn = 0;
				num_str.Length = 0;
				
				do{
					cod          = get_scr_code(app,start + ii,0);
					if((cod >= KEY_DIR_SHARP) && (cod <= 57/*'9'*/)){
						num_str.Append((char)cod);
						ii++;
					}else
						bReturn  = 1;
				}while(bReturn == 0);
				// The number is accepted only when the digits are followed by a 0 byte; any other
				// byte makes the candidate be skipped.
				if(cod == 0){
					try {
						// NumberStyles.None allows digits only. An empty or overflowing digit
						// string throws and is read as 0.
						num = int.Parse((num_str).ToString(), System.Globalization.NumberStyles.None);
					}catch(System.Exception){
						num = 0;
					}
					num_str.Length = 0;
					if(num == chknum || num == 9999){						
						// For example, a label at s holding the digits 12 has its 0 byte at s+3,
						// so the text starts at s+4.
						new_idx = start + ii + 1;
						app.scr_now_chk_msg = num;
					}
				}
				// The next search starts one byte after this label so the same label is not found
				// again.
				start++;
			}
		}while((new_idx == -1) && (start >= 0));
		return(new_idx);
	}

	/*===========================================*/
	/*   スクリプトコマンドデータを取得する      */
	/*===========================================*/
	// 返値 0:継続 1:コマンド終了
	private int cmd_dat_get(GameLib app,sbyte[] str,int idx)
	{
		string	cmd = string.Empty;
		int cod,ii,idx2,ret;
		sbyte c;
		byte[]		num=new byte[30];
		
		// A state machine: state 0 skips to '(' or ',', state 1 collects the command name up to
		// '=', state 2 collects the value up to ',' or KEY_DIR_29, and state 3 looks for the end
		// marker.
		app.str_num_idx = idx2 = idx;
		app.str_end_cod = (char)0;
		
		cod = 0;
		ret = 1;
		while(cod < 4){
			c = str[idx];
			switch(cod){
				case 0:
					if(c == 0x28 || c == 0x2c) {
						// idx2 marks the delimiter and is then advanced by the idx2++ below, so
						// the name starts just after it.
						idx2 = idx;
						cod = 1;
					}
					idx2++;
					break;
				case 1:	//	コマンド入力
					if(c == '=') {
						app.get_cmd = sjis_to_unicode(str,idx2,idx - idx2);
						idx2 = idx + 1;
						cod = 2;
					}
					break;
				case 2:	//	数値入力
					if(c == 0x2c || c == KEY_DIR_29) {
						// The value text passed on includes its terminating character, which
						// str_num_get accepts as a separator.
						cmd  = sjis_to_unicode(str,idx2,idx - idx2 + 1);
						app.get_dat		= str_num_get(app,cmd,0,",)");
						if(c == 0x2c) {
							// str_num_idx is left on the comma itself so the next call, starting
							// there, finds it at once in state 0.
							app.str_num_idx = idx;
							ret = 0;
							cod = 4;
						}else
							cod = 3;
					}
					break;
				case 3:	//	終了チェック
					// 0x5c ends the whole command list (return 1). A new '(' means another group
					// follows (return 0).
					if(c == 0x5c){
						app.str_num_idx = idx;
						cod  = 4;
					}else if(c == 0x28) {
						app.str_num_idx = idx;
						cod  = 4;
						ret = 0;
					}
					break;
			}
			idx++;
		}
		return(ret);
	}



	//-------------------------------------------
	//	スクリプトコマンド処理
	//-------------------------------------------
	private void msg_game_set(GameLib app)
	{
		int cod;
		// Consumes the command tokens that follow the current message position, calling
		// cmd_dat_get until it reports the end, and stores each value according to the command
		// name.
		btl_wait_jyoken_reset(app);
		//---------- ゲームシーンへのインデックスを作成 ----------//
		app.scr_msg_idx++;
		app.scr_hensu[276]	= 2;		//	ボタン操作禁止
		
		int bRetun = 0;
		while(bRetun == 0) {
			bRetun	= cmd_dat_get(app, app.scr_data, app.scr_msg_idx);
			if(app.get_cmd == "G"){		//	背景グラ
				app.scr_hensu[277]	= (short)app.get_dat;
			}else if(app.get_cmd == "P"){	//	立ち絵
				app.scr_hensu[317]	= (short)app.get_dat;
			}else if(app.get_cmd == "F"){	//	戦闘背景
				app.scr_btl_field	= (short)app.get_dat;
			}else if(app.get_cmd == "W"){	//	出現する敵ＩＤ
				// W advances the wait-entry index first, so D, C and L commands that follow fill
				// in that same entry.
				app.scr_btl_wait_idx++;
				app.scr_btl_wait[(int)app.scr_btl_wait_idx]	= (short)app.get_dat;
			}else if(app.get_cmd == "D"){	//	ＤＢ生存ジャンプ
				app.scr_btl_wait_dat[(int)app.scr_btl_wait_idx]	= (int)app.get_dat;
			}else if(app.get_cmd == "C"){	//	出現位置
				app.scr_btl_wait_chr[(int)app.scr_btl_wait_idx]	= (short)btl_chr_idx_get(app, (int)app.get_dat);
			}else if(app.get_cmd == "L"){	//	条件ラベル
				app.scr_btl_wait_label[(int)app.scr_btl_wait_idx]	= app.get_dat;
			}else if(app.get_cmd == "I"){	//	リング
				// After adding the ring bit, the lowest set bit among 0 to 4 becomes the
				// selection. For example, a mask with bits 1 and 3 selects 1.
				app.btl_act_ring_ico	|= (short)(1 << (int)app.get_dat);
				for(int i=0; i <= 4; i++) {
					if(((1 << i) & (int)app.btl_act_ring_ico) != 0) {
						app.selBtl = app.selBtlBk = i;
						sel_ctrl_sub_init(app, 2, app.selBtl, 5, 2, 1);
						break;
					}
				}
			}else if(app.get_cmd == "K" || app.get_cmd == "TOP" || app.get_cmd == "NXT"){	//	確定アイコン出現
				// Only values from 210 to 0xdf are turned into characters. NXT uses queue slot 1
				// instead of 0, and battle phase 5 shifts either slot by one.
				if(app.get_dat >= 210 && app.get_dat <= 0xdf){
					cod	= btl_chr_idx_get(app, (int)app.get_dat);
					int chr_set = 0;
					if(app.get_cmd == "NXT"){
						chr_set = 1;
					}
					if(app.btl_pha == 5){
						chr_set++;
					}
					app.btl_que_chr_pos_ini[chr_set]	= cod;
					btl_que_chr_pos_set(app, cod, chr_set);
				}
			}else if(app.get_cmd == "KS"){	//	マップの確認キャラ
			}else if (app.get_cmd == "COM"){	//	命令コマンド
				switch (app.get_dat) {
					case 4:			//	バトル自動ボタン禁止＆黙示条件OＮ - 半自動
						app.btl_tut_flg				= 1;
						// Case 4 sets the tutorial flag and then applies the lock of case 2. Case
						// 9 clears the flag and then releases the lock as in case 3.
						goto case 2;
					case 2:			//	バトル自動ボタン禁止
						app.scr_btl_sakusen_lock	= 1;
						break;
					case 9:			//	バトル自動ボタン禁止＆黙示条件OＦＦ
						app.btl_tut_flg				= 0;
						goto case 3;	//	バトル自動ボタン禁止解除
					case 3:			
						app.scr_btl_sakusen_lock	= 0;
						break;
					case 5:			//	シナリオに戻らない
					case 6:			//	行き先を次の戦闘シーンに指定
						app.btl_last_flg			= (short)app.get_dat;
						break;
					case 7:			// キャラ入れ替えボタン禁止はこのコマンドでセット
						app.que_irekae_lock			= 1;
						break;
					default:
						break;
				}
			}else if (app.get_cmd == "US") {	// 使う位置でしない
				app.btl_skl_use_select		= (short)app.get_dat;
			}else if (app.get_cmd == "ND") {	// Dead 移行の宣言 ( Death Status )
				cod					= btl_chr_idx_get(app,(int)app.get_dat);
				// Character indices are masked with 31 so the shift stays within the 32-bit mask.
				app.btl_chr_no_death	|= (int)(1 << ((int)cod & 31));
			}else if (app.get_cmd == "OD") {	// 条件指定キャラだけ attack 可能に設定
				cod					= btl_chr_idx_get(app, (int)app.get_dat);
				app.btl_chr_one_death	|= (int)(1 << ((int)cod & 31));
			}else if (app.get_cmd == "EC") {	// 戦闘終了時、生存条件キャラ設定
				cod					= btl_chr_idx_get(app, (int)app.get_dat);
				app.btl_end_chr			= cod;
			}else if (app.get_cmd == "TGT") {	// 技対象
				cod					= btl_chr_idx_get(app, (int)app.get_dat);
				app.btl_eve_target		= (short)cod;
			}else if (app.get_cmd == "SC") {	// 命令選択必須化
				cod					= btl_chr_idx_get(app,(int)app.get_dat);
				app.btl_menu_sel_chr	|= (int)(1 << ((int)cod & 31));
			}else if (app.get_cmd == "EX") {	// 技実行動作設定 - 敵用
				app.btl_skl_exe_sel		|= (short)(1 << (short)app.get_dat);
			}else if (app.get_cmd == "TK0I") {	// 時のオケラアイコン
				app.toki_btl_act_ring_ico[0]	|= (short)((1 << (int)app.get_dat) | SYS_KEY_BUTTON_MOVE_END);
			}else if (app.get_cmd == "TK1I") {	// 時のオケラアイコン
				app.toki_btl_act_ring_ico[1]	|= (short)((1 << (int)app.get_dat) | SYS_KEY_BUTTON_MOVE_END);
			}else if (app.get_cmd == "TK0US") {	// 時の技
				app.toki_btl_skl_use_select[0]	= (short)(int)app.get_dat;
			}else if (app.get_cmd == "TK1US") {	// 時の技
				app.toki_btl_skl_use_select[1]	= (short)(int)app.get_dat;
			}

			// The next cmd_dat_get call starts at the delimiter where the previous one stopped.
			app.scr_msg_idx	= app.str_num_idx;
		}
		// The byte after the list decides what happens next. 0x4b steps past it, while 0x45 saves
		// the position and sets the index to -1, which next_msg_set treats as the end of the
		// message and msg_jmp_chk restores.
		cod	= app.scr_data[app.scr_msg_idx + 1] & 0xff;
		if (cod == 0x4b) {
			app.scr_msg_idx	+= 2;
		}else if (cod == 0x45) {
			app.scr_msg_idx_mem = app.scr_msg_idx;
			app.scr_msg_idx = -1;
		}

		if((int)app.scr_hensu[277] != 5){
			app.name_win_cod	= 99;
		}
		bup_set(app, 0, 3);

		app.sftKeyChg = 0;
		app.sftKeyChg2 = 0;
	}

	//-------------------------------------------
	//	条件ジャンプ判定
	//-------------------------------------------
	private void msg_jmp_chk(GameLib app)
	{
		int wkInt2;

		// A pending choice is taken only for indices 0 or 1 that lie within msg_if_jmp_cnt and
		// have a positive label. A nonzero label address selects mode 3 (label used as a direct
		// index) instead of mode 1 (label search). The choice and input counters are cleared
		// either way.
		if (app.msg_if_jyoken != -1) {
			if(app.msg_if_jyoken >= 0 && app.msg_if_jyoken <= 1 && app.msg_if_jyoken < app.msg_if_jmp_cnt && app.msg_if_jmp_lavel[app.msg_if_jyoken] > 0){
				if(app.msg_if_jmp_lavel_adr[app.msg_if_jyoken] != 0) {
					app.msg_jmp_flg = 3;
				}else {
					app.msg_jmp_flg = 1;
				}
				app.msg_jmp_lavel	= app.msg_if_jmp_lavel[app.msg_if_jyoken];
				app.msg_jmp_map	= app.msg_if_jmp_map[app.msg_if_jyoken];
				app.msg_jmp_x	= app.msg_if_jmp_x[app.msg_if_jyoken];
				app.msg_jmp_y	= app.msg_if_jmp_y[app.msg_if_jyoken];
				app.msg_jmp_muki	= app.msg_if_jmp_muki[app.msg_if_jyoken];
			}
			app.msg_if_jyoken	= -1;
			app.uin_sindo		= app.sel_idx = app.uin_cnt = app.uin_cnt_max = 0;
		}
		if (app.msg_jmp_flg != 0) {
			// Labels 10000 to 10169 also switch the map event. The old event is handed to
			// flg_eve_sys_set before it is replaced; for example, label 10005 makes event 5
			// current.
			wkInt2			= app.msg_jmp_lavel - 10000;
			if(wkInt2 >= 0 && wkInt2 < 170){
				flg_eve_sys_set(app, app.scr_hensu[275]);
				app.map_msg_eve		= app.scr_hensu[275]      = (short)wkInt2;
			}
			app.scr_hensu[293]       	= (short)app.msg_jmp_lavel;
			
			if (app.msg_jmp_map == app.scr_hensu[299]) {
				// If the message had ended, the index saved by msg_game_set is restored so a label
				// search starts from there.
				if(app.scr_msg_idx == -1){
					app.scr_msg_idx = app.scr_msg_idx_mem;
				}
				if(app.msg_jmp_flg == 3) {
					app.scr_msg_idx	= app.msg_jmp_lavel;
				}else if(app.msg_jmp_flg == 2) {
					// Mode 2 searches from the position in scr_hensu[306]; the default mode
					// searches forward from the current index. Either search can yield -1 when no
					// label matches.
					app.scr_msg_idx	= chk_scr_msg(app, app.scr_hensu[306], app.msg_jmp_lavel);
				}else {
					app.scr_msg_idx = chk_scr_msg(app,app.scr_msg_idx,app.msg_jmp_lavel);
				}
				if(app.msg_jmp_x >= 0) {
					chara_worp(app, (short)(app.msg_jmp_x * 60), (short)(app.msg_jmp_y * 60), (sbyte)app.msg_jmp_muki);
					// Clearing x stops the same warp from repeating on the next jump.
					app.msg_jmp_x		= -1;
				}
				app.scr_hensu[293]       	= 9999;
			}else {
				// A different map cannot be reached in place, so a map warp is requested instead,
				// and scr_hensu[293] keeps the label.
				app.scr_hensu[6]      	= 6;
				app.worpPosX		= (int)app.msg_jmp_x * 60;
				app.worpPosY		= (int)app.msg_jmp_y * 60;
				app.worpMuki		= (sbyte)app.msg_jmp_muki;
				app.worpMap			= app.msg_jmp_map;
				app.worpFlg			= 2;
				app.mes_worp_flg	= 1;
			}
			app.msg_jmp_flg 	= 0;
			app.uin_sindo		= app.sel_idx = app.uin_cnt = app.uin_cnt_max = 0;
		}
	}

	//-------------------------------------------
	//	ショップメニュー作成
	//-------------------------------------------
	// app->scr_hensu[303]    ;武器か道具か（武●０）
	private void shop_menu_make(GameLib app,int num,int shop_no)
	{
		int wkInt,wkInt2;
		// num 1 builds the buy list, num 2 the sell list and num 9 the paid shop. Any other num
		// leaves the list empty and only resets the cursor state below.
		app.mnuMax    = 0;
		app.scr_hensu[301]    = (short)num;
		if(num == 1){	//	購入画面
			for(wkInt=0; wkInt < 272; wkInt++) {
				// Bit shop_no of each item's shop table entry marks it as sold here.
				// scr_hensu[303] then keeps only items whose first data byte has a 0xb0 bit (value
				// 0) or a 0x07 bit (value 1).
				if((item_shop_tbl[wkInt] & (1 << (int)shop_no)) != 0){
					if((app.scr_hensu[303] == 0 && (item_dat_tbl[wkInt][0] & 0xb0) != 0) || 
					   (app.scr_hensu[303] == 1 && (item_dat_tbl[wkInt][0] & 0x07) != 0)){
						if(japan) {
							app.menu_one_page_data[(int)app.mnuMax]	= item_nam_tbl[wkInt];
						} else {
							app.menu_one_page_data[(int)app.mnuMax]	= e_item_nam_tbl[wkInt];
						}
						app.shop_item_list[(int)app.mnuMax]			= (short)wkInt;
						app.shop_price_list[(int)app.mnuMax]		= item_price_tbl[wkInt];
						app.shop_buy_num_list[(int)app.mnuMax]		= 0;
						app.mnuMax++;
					}
				}
			}
			app.shop_mode		= 0;	// 購入
			app.shop_all_price	= 0;	// 合計
			app.selSubMnu		= 0;	// 数量選択

		}else if(num == 2) {	//	売却画面
			// scr_hensu[287] is 1-based here, so sell type 0 corresponds to the value 1.
			app.shop_sell_type	= (sbyte)(app.scr_hensu[287] - 1);
			app.selGrp		= 0;
			app.selOdr		= 0;
			if(app.shop_sell_type == 0){
				for(wkInt=0; wkInt < 100; wkInt++){
					// Sell type 0 lists the 100 weapon slots in scr_hensu[1699..1798]; a negative
					// value marks an empty slot.
					if(app.scr_hensu[1699 + wkInt] >= 0){
						app.have_item_list[(int)app.mnuMax++]    = (short)wkInt;
					}
				}
				wep_sort_list(app,app.have_item_list ,0 ,app.mnuMax);
				for(wkInt=0; wkInt < (int)app.mnuMax; wkInt++) {
					// The low byte plus 70 gives the item index. The high byte is passed to
					// get_wep_slot_num.
					wkInt2								= (sbyte)(app.scr_hensu[1699 + (int)app.have_item_list[wkInt]] & 0xff) + 70;
					app.shop_item_list[wkInt]			= (short)wkInt2;
					if(item_price_tbl[wkInt2] >= 0){
						// The sell price is half the list price plus 5% per slot. For example, a
						// price of 1000 with 2 slots gives 500 + 50 = 550. A negative list price
						// is kept as -1.
						app.shop_price_list[wkInt]		= item_price_tbl[wkInt2] / 2;
						app.shop_price_list[wkInt]		+= (int)(app.shop_price_list[wkInt] 
													   * (get_wep_slot_num(app,(sbyte)((app.scr_hensu[1699 + (int)app.have_item_list[wkInt]] >> 8)& 0xff)) * 5) / 100);
					}else {
						app.shop_price_list[wkInt]		= -1;
					}
					app.shop_buy_num_list[wkInt]		= 0;
				}
			}else{
				for(wkInt=0; wkInt < 272; wkInt++) {
					// Items 0 to 271 count when their flag at 660+i is set and bit 0x01 of their
					// data is clear. A further 40 items, 272 to 311, are listed from the flags at
					// 600+i.
					if((app.scr_flg[660+wkInt] != 0) && (item_dat_tbl[wkInt][0] & 0x01) == 0) {
						if(japan) {
							app.menu_one_page_data[(int)app.mnuMax]			= item_nam_tbl[wkInt];
						} else {
							app.menu_one_page_data[(int)app.mnuMax]			= e_item_nam_tbl[wkInt];
						}
						app.shop_item_list[(int)app.mnuMax]				= (short)wkInt;
						if(item_price_tbl[wkInt] >= 0){
							app.shop_price_list[(int)app.mnuMax]			= item_price_tbl[wkInt] / 2;
						}else {
							app.shop_price_list[(int)app.mnuMax]			= -1;
						}
						app.shop_buy_num_list[(int)app.mnuMax]			= 0;
						app.mnuMax++;
					}
				}
				for(wkInt=0; wkInt < 40; wkInt++) {
					if(app.scr_flg[600+wkInt] != 0) {
						app.shop_item_list[(int)app.mnuMax]				= (short)(wkInt + 272);
						if(japan) {
							app.menu_one_page_data[(int)app.mnuMax]			= item_nam_tbl[(int)app.shop_item_list[(int)app.mnuMax]];
						} else {
							app.menu_one_page_data[(int)app.mnuMax]			= e_item_nam_tbl[(int)app.shop_item_list[(int)app.mnuMax]];
						}
						if(item_price_tbl[(int)app.shop_item_list[(int)app.mnuMax]] >= 0){
							app.shop_price_list[(int)app.mnuMax]			= item_price_tbl[(int)app.shop_item_list[(int)app.mnuMax]] / 2;
						}else {
							app.shop_price_list[(int)app.mnuMax]			= -1;
						}
						app.shop_buy_num_list[(int)app.mnuMax]			= 0;
						app.mnuMax++;
					}
				}
			}
			app.shop_mode		= 1;	// 売却
			app.shop_all_price	= 0;	// 合計
			app.sftKeyChg2	= KEY_DIR_18;								// キー入れ替え４ページ仕様
		}else if(num == 9) {		//	課金商店
			// Each row of kakin_item_para supplies the item index (column 2), price (column 0) and
			// a value from column 4 stored in have_item_list.
			for(wkInt=0; wkInt < kakin_item_para.GetLength(0); wkInt++) {
				if(japan) {
					app.menu_one_page_data[(int)app.mnuMax]			= item_nam_tbl[(int)kakin_item_para[wkInt, 2]];
				} else {
					app.menu_one_page_data[(int)app.mnuMax]			= e_item_nam_tbl[(int)kakin_item_para[wkInt, 2]];
				}
				app.shop_item_list[(int)app.mnuMax]				= kakin_item_para[wkInt, 2];
				app.shop_price_list[(int)app.mnuMax]				= kakin_item_para[wkInt, 0];
				app.shop_buy_num_list[(int)app.mnuMax]			= 0;
				app.have_item_list[(int)app.mnuMax]				= kakin_item_para[wkInt, 4];
				app.mnuMax++;
			}
			app.shop_mode		= 8;	// 課金
			app.shop_all_price	= 0;	// 合計
			app.selSubMnu		= 0;	// 数量選択
			app.scr_hensu[301]         	= 0;
			analytics_item_init();
		}
		// These resets run for every num so the list always opens at its first row, and
		// drag_button_init is sized to the final mnuMax.
		app.shop_sel_flg	= 0;
		app.shop_sel_wait	= 0;
		app.menu_csr		= 0;	//	フォーカス位置は最上段から
		app.menu_idx_start	= 0;	//	開始項目初期化
		app.player_max		= (sbyte)player_num_get(app);
		drag_button_init(0, 1, 376
						, 100, app.mnuMax, 3
						, 2, app.menu_idx_start);
		
	}
	//-------------------------------------------
	//	会話メッセージ初期設定
	//-------------------------------------------
	private void next_msg_set(GameLib app,int snd_flg)
	{
		// Clears the per-message request flags. When the message wait has ended, it tears the
		// message down and, if the script index is -1, restores the field state; it then applies
		// pending warps and jumps.
		app.scr_snd_req_flg	=  app.scr_bgm_req_flg
		= app.scr_voice_req_flg	= 0;
		// 連続で来た場合振動を打ち消す
		app.mes_vib_flg			= 0;
		app.mes_gold_flg		= 0;
		app.mes_medal_flg		= 0;
		app.mes_clear_save_flg	= 0;
		app.mes_kakin_point_flg	= 0;
		
		if(app.mov_next_flg == false){
			app.efe_draw_flg		= 0;
			app.efe_draw_key_wait	= 0;
		}
		
		app.msg_null_flg				= 1;

		if(app.scr_msg_wait != 0){
			// Phase 13 delays input through joy_wait; other phases delay screen flips.
			if(app.gamPha == 13){
				app.joy_wait			= 2L;
			}else{
				app.not_flip_cnt		= 2;
			}
			app.mes_fuki_bit		= 0;
			app.mes_flg_bit = app.mes_hen_bit = app.mes_befe_bit
									= app.item_set_flg = app.item_clr_flg = app.top_msg_set_flg = app.tefe_set_flg = 0;
			app.mes_flg_hen_rnd_bit	= app.mes_flg_hen_rnd_cnt = 0;
			app.old_scr_msg_wait	= 1;
			scr_msg_clr(app);
			// Index -1 means the conversation has ended, so windows, balloons and portraits are
			// cleared and field control is restored.
			if(app.scr_msg_idx == -1){
				app.cptDrw		&= ~0x08;
				if(app.scr_hensu[7]         == 0){
					app.map_rewrite_flg		= 1;
				}
				app.name_win_cod				= 99;
				bup_set(app,0,3);
				app.scr_hensu[286]			= 0;
				app.yad_plate_flg				= 0;
				app.scr_msg_disp_up_flg			= 0;
				app.scr_msg_win_put_flg			= 0;
				fukidasi_ctrl(app,0xfd);        // 吹き出し表示クリア 
				app.scr_hensu[84]				= -1;
				
				app.scr_msg_fuki_cancel_flg		= 0;
				app.scr_msg_fuki_pos_x			= 0;
				// A non-player talk partner with both 0xc0 flag bits clear and an image number
				// from 0 to 31 turns back to the direction it was created with.
				if(app.eve_chr_num != app.plyIdx && (app.gchr_flg[app.eve_chr_num] & 0xc0) == 0
				 && app.gchr_image_num[app.eve_chr_num] >= 0 && app.gchr_image_num[app.eve_chr_num] <= 31){
					app.gchr_muki[app.eve_chr_num]		= app.gchr_make_muki[app.eve_chr_num];
				}
				
				if(app.gamPha == 10){
					app.not_flip_cnt = 3;
               		image_delete(app, 4);
				}else if(app.gamPha == 13){
					ctl_img_free(app);
					if (shared_data.all_img[34] != -1) {
						image_delete(app, 34);
					}
					if (shared_data.all_img[8] != -1) {
						image_delete(app, 8);
					}
				}
				// While characters are still moving (more than one, or one with no follow-up
				// event), the wait becomes 3 so only drawing continues.
				if(app.move_chr_cnt > 0 && (app.move_aft_eve == -1 || app.move_chr_cnt > 1)){
					app.scr_msg_wait		= 3;	//	描画のみに入る為
				}else if(app.scr_flg[13] != 0){
					app.scr_flg[13]			= 0;
				}
				app.scr_unprotect_flg			= 0;
				shared_data.sys_window_flg		&= ~0x20;
				app.ply_next_pos_wait			= 5;
				app.scr_hensu[318]				= 0;
				// An automatic save runs when sp_chr_save_chk reports nonzero and scr_hensu[261]
				// is 0.
				if(sp_chr_save_chk(app) != 0 && app.scr_hensu[261] == 0){
					game_q_save_flg		= 0L;
					game_save(app, now_get_game_time(app), 3);
				}
				app.player_walk_end_flg_bk		= 0;
				app.player_walk_end_flg			= 0;
				// The talk target in front of the player is stored as it stands now, when the
				// conversation ends.
				app.bk_talk_id					= talk_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_move_muki[app.plyIdx], 0);
			}
			// Warps are checked before jumps. msg_jmp_chk then relies on the scr_msg_idx value
			// decided above.
			mes_worp_chk(app);
			msg_jmp_chk(app);

			// The label number found by chk_scr_msg during the jump is discarded once the jump has
			// been applied.
			app.scr_now_chk_msg				= -1;
			app.scr_tbox_msg_flg			= 0;
		}else if(app.scr_msg_spd > 0){
			app.scr_msg_spd	= 0;
		}
	}

}
