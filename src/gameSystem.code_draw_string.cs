/*
 * Runs or draws one scripted message string. Plain characters collect in a pending buffer `bg`,
 * and code_string_draw draws each run. A '%' starts a one-letter control code, followed by
 * fixed-width digits or a parenthesized list that str_num_get or msg_cmd_get read while advancing
 * the shared app.str_num_idx. put_cnt selects the pass: 0xFFFE runs side effects without drawing,
 * 0xFFFF runs them and draws everything, and a smaller value draws only that many plain
 * characters. Most side effects are guarded by per-message flags or bit masks on app, so a code
 * already applied can be skipped when the same message is processed again.
 */
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Scans menustr from index start for at most len loop steps, drawing at x,y. put_flg is
	/// packed: the low byte is the centring switch, bits 0x0F00 are the font type, bits 0x7000
	/// shifted by KEY_DIR_0 are the draw attribute, and bit 0x8000 is kept as the flag that flushes
	/// text after each character. Returns 1 if an 'E', 'e' or 'T' code was met during the scan.
	/// Otherwise it returns -1 when the scan reached the end of the string, and 0 when it stopped
	/// early, for example on the typewriter limit or the len cap.
	/// </summary>
	private int _code_drawString( gameSystem.GameLib app, string menustr, int start, int len, int x, int y, int put_flg, int put_cnt )
	{
		// The one-letter locals are scratch values reused by different control codes; `a` is the
		// scan index, which codes move forward to skip over their own arguments.
		int a, work, cnt, keta;
		char chr, sub;
		int baseX, n, m, k, l, q, w, z, nlen, type, ret;
		string bg, kbg;
		int center, attr;
		char cw;
		int j, sel, nx, ny, dir, tmp, ofx, ofy;
		// Counts plain characters appended to the buffer so far in this call, and is compared with
		// put_cnt to stop the typewriter effect.
		int lv = 0;
		// Vertical offset added to y when drawing; the shown code only ever sets it to 0.
		int mh = 0;
		string ms;

		// A zero length is replaced by SYS_KEY_BUTTON_OFF, which then acts as the cap on loop
		// steps.
		if ( len == 0 )
		{
			len = SYS_KEY_BUTTON_OFF;
		}

		ret = 0;
		// baseX keeps the caller's x before any centring shift, so a newline returns to the
		// unshifted position.
		baseX = x;
		attr = ( put_flg & 0x7000 ) >> KEY_DIR_0;
		center = put_flg & 0xff;					//	中心寄せ
		type = ( put_flg & 0xF00 ) >> 8;		//	フォント種類
		// From here put_flg holds only bit 0x8000; the 'C', 'B' and 'G' codes later set it to
		// 0x8000 or 0 to switch per-character flushing on or off.
		put_flg &= 0x8000;
		bg = string.Empty;
		kbg = string.Empty;
		keta = 0;
		// 右寄せもしくは中心寄せ
		if ( put_flg > 0 && center != 0 )
		{
			// Shifts x left by half the pixel width of the whole string, so a 200-pixel line drawn
			// at x moves 100 pixels left and is centred on x.
			x -= get_str_width( menustr ) >> 1;
		}

		nlen = menustr.Length;
		ms = menustr;
		a = start;

		// cnt rises once per loop step, and a whole control code with its arguments takes a single
		// step, so len limits steps rather than characters.
		for ( cnt = 0; a < nlen && cnt < len; a++, cnt++ )
		{
			chr = ms[a];
			switch ( chr )
			{
			// A newline flushes the pending run at the current x, moves down one font height and
			// restarts at baseX; nothing is drawn on the 0xFFFE pass.
			case '\n':
				if ( put_cnt != 0xFFFE && bg.Length > 0 )
				{
					code_string_draw( app, bg, x, y, type, center, attr );
				}
				y += app.fontHeight;
				x = baseX;
				bg = string.Empty;
				break;
			case '%':
				//	制御コードが見つかったら
				//	(文字 + 数値)型の制御コードか、それ以外かを判別する
				a++;
				// chr now holds the code letter.
				chr = ms[a];
				// n is preset to the value of the character after the letter when that character
				// is a digit, offset by KEY_DIR_SHARP; otherwise it is 0.
				if ( ms.Length > a + 1 && ms[a + 1] >= '0' && ms[a + 1] <= '9' )
				{
					n = ms[a + 1] - KEY_DIR_SHARP;
				}
				else
				{
					n = 0;
				}
				// a now points at the first character after the letter, and the loop's own a++
				// later steps past it, so an argument-less code still consumes one following
				// character, as in "%G0".
				a++;
				switch ( chr )
				{
				// Name-input field: stores the screen position of the field as an (x, y) pair in
				// uin_posi. Row uin_cnt/2 and column (uin_cnt&1)*2 are used, so uin_cnt 3 writes
				// row 1, entries 2 and 3.
				case '@':
					//	名前入力
					if ( put_cnt != 0xFFFE )
					{
						mh = 0;
						work = ( app.uin_cnt & 1 ) * 2;
						app.uin_posi[app.uin_cnt / 2][work] = (short)( get_str_width( bg ) + x );
						app.uin_posi[app.uin_cnt / 2][work + 1] = (short)y;
						// The even-numbered field of the currently selected row is drawn with
						// attribute 2.
						if ( app.uin_cnt % 2 == 0 && app.sel_idx == app.uin_cnt / 2 )
						{
							attr = 2;
						}
						app.uin_cnt++;
						// On a typewriter pass, reaching the input field forces the whole message
						// to be shown and raises put_cnt for the rest of this call.
						if ( put_cnt < 0xFFFF )
						{
							app.scr_msg_put_cnt = app.scr_msg_cnt_max;
							put_cnt = 1980;
						}
					}
					// Steps back so the character after '@' is not swallowed; this code takes no
					// digit.
					a--;
					break;
				case '~':
					// '~' skips the two characters after the letter: this extra step plus the
					// loop's increment.
					a++;
					break;
				case 'D':
				case 'F':
				case 'U':
				case 'f':
					// Flag codes read "(n)" or "(n,m)". D sets flag n to 0, U sets it to 1, F sets
					// it to m and f adds m to its current value; for example "%f(5,3)" raises flag
					// 5 by 3.
					app.str_num_idx = a + 1;
					m = 0;
					if ( chr != 'F' && chr != 'f' )
					{
						n = str_num_get( app, menustr, app.str_num_idx, ")" );
					}
					else
					{
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						m = str_num_get( app, menustr, app.str_num_idx, ",)" );
					}
					// Places a one before str_num_idx so the loop's increment lands on the first
					// character after the argument list; every parenthesized code below repeats
					// this.
					a = app.str_num_idx - 1;
					// Runs only on a side-effect pass, and only when the bit for this occurrence
					// is clear. The n-th flag code in the message tests bit n of mes_flg_bit
					// through the running mes_flg_cnt, so an already-applied code is skipped while
					// the mask is kept.
					if ( put_cnt >= 0xFFFE && ( app.mes_flg_bit & 1 << app.mes_flg_cnt ) == 0 )
					{
						if ( chr == 'U' )
						{
							m = 1;
						}
						else if ( chr == 'f' )			//	fは加算する
						{
							m += app.scr_flg[n];
						}
						scr_flg_set( app, n, m );
						app.chrMakChk = true;
						//	メッセージフラグ設定済みのビットを立てる
						app.mes_flg_bit |= 1 << ( app.mes_flg_cnt & KEY_DIR_19 );
						app.mes_flg_cnt++;
					}
					break;
				// Variable codes read "(n,m)": H sets script variable n to m, A adds m to it; both
				// use their own bit mask and counter, mes_hen_bit and mes_hen_cnt.
				case 'A':
				case 'H':
					app.str_num_idx = a + 1;
					n = str_num_get( app, menustr, app.str_num_idx, ",)" );
					m = str_num_get( app, menustr, app.str_num_idx, ",)" );
					a = app.str_num_idx - 1;
					if ( put_cnt >= 0xFFFE && ( app.mes_hen_bit & 1 << app.mes_hen_cnt ) == 0 )
					{
						if ( chr == 'A' )
						{
							m += app.scr_hensu[n];
						}
						scr_hensu_set( app, n, m );
						app.chrMakChk = true;
						//	メッセージ変数フラグ設定済みのビットを立てる
						app.mes_hen_bit |= 1 << ( app.mes_hen_cnt & KEY_DIR_19 );
						app.mes_hen_cnt++;
					}
					break;
				case 'W':
					// Appends the number stored in code_put_work[n]; keta is 0 throughout this
					// method.
					bg += NumKeta( app, app.code_put_work[n], keta );
					break;
				case 'w':
					// Inserts the string code_put_work_str[n]. Indexes 2 and up select n-2 and
					// leave x alone, so 3 inserts entry 1 unshifted. Smaller indexes shift x left
					// by half the width of the whole pending buffer.
					work = 0;
					if ( n >= 2 )
					{
						n -= 2;
						work = 1;
					}
					bg += StrKeta( app, app.code_put_work_str[n], keta );
					if ( work == 0 )
					{
						x -= get_str_width( bg ) >> 1;
					}
					// When scr_hensu[318] is set, the item icon is drawn just before the inserted
					// string, and later text uses the item colour type; the horizontal offset and
					// advance differ when japan is set.
					if ( app.scr_hensu[318] != 0 && put_cnt != 0xFFFE )
					{
						if ( japan )
						{
							draw_ptn( app, app.item_col_idx2, x - KEY_DIR_SC_DN, y + mh - 6 );
						}
						else
						{
							draw_ptn( app, app.item_col_idx2, x - 10, y + mh - 6 );
							x += get_ptn_width( app, app.item_col_idx2 ) - 6;
						}
						type = app.item_col_idx;
					}
					break;
				case 'C':
					// Colour code: any pending text is first drawn in the old type, so only text
					// after the code changes colour.
					if ( put_cnt != 0xFFFE && put_flg == 0 && bg.Length > 0 )
					{
						// A pending centre request is resolved here by placing x at 480 minus half
						// of cur_msg_len, then clearing both.
						if ( center != 0 )
						{
							x = 480 - app.cur_msg_len / 2;
							if ( app.scr_msg_disp_up_flg == 0 && app.scr_msg_wait == 2 )
							{
								x = 480 - app.cur_msg_len / 2;
							}
							app.cur_msg_len = 0;
							center = 0;
						}
						code_string_draw( app, bg, x, y + mh, type, center, attr );
						x += get_str_width( bg );
						bg = string.Empty;
					}
					else if ( center != 0 )
					{
						center = 0;
						x = 480 - app.cur_msg_len / 2;
						if ( app.scr_msg_disp_up_flg == 0 && app.scr_msg_wait == 2 )
						{
							x = 480 - app.cur_msg_len / 2;
						}
						app.cur_msg_len = 0;
					}
					// Digit 7 selects the colour of the last obtained item, app.item_col_idx, and
					// draws its icon here when scr_hensu[318] is 0. This is the counterpart of the
					// 'w' path, which draws the icon when that entry is nonzero.
					if ( n == 7 )
					{
						if ( app.scr_hensu[318] == 0 && put_cnt != 0xFFFE && app.item_col_idx2 != -1 )
						{
							if ( japan )
							{
								draw_ptn( app, app.item_col_idx2, x - KEY_DIR_SC_DN, y + mh );
							}
							else
							{
								draw_ptn( app, app.item_col_idx2, x - 10, y + mh );
								x += get_ptn_width( app, app.item_col_idx2 ) - 6;
							}
						}
						type = app.item_col_idx;
					}
					else
					{
						type = n;	//	(文字 + 数値)型で決められたコードを格納
					}
					// Turns on per-character flushing so text after the colour change is drawn
					// piece by piece with the new type.
					put_flg = 0x8000;
					break;
				case 'G':
					// Centring code: moves x to 480, clears put_flg so text is held until a later
					// flush, and marks centring both locally and in app.cur_center_flg.
					x = 480;
					if ( app.scr_msg_disp_up_flg == 0 && app.scr_msg_wait == 2 )
					{
						x = 480;
					}
					put_flg = 0;
					center = 1;
					app.cur_center_flg = 1;			//	中心合わせ
					// "%G0" on a typewriter pass shows the whole message at once by setting the
					// displayed count to its maximum.
					if ( put_cnt < 0xFFFE && n == 0 )		//	「すべて表示」
					{
						app.scr_msg_put_cnt = app.scr_msg_cnt_max;
					}
					break;
				case 'B':
					// Attribute code: flushes pending text with the old attribute before switching
					// attr to the digit.
					if ( put_cnt != 0xFFFE && put_flg == 0 && bg.Length > 0 )
					{
						code_string_draw( app, bg, x, y + mh, type, center, attr );
						x += get_str_width( bg );
						bg = string.Empty;
					}
					attr = n;
					put_flg = 0x8000;
					break;
				case 'K':
					// 所持金制御コード
					cw = ms[a];
					if ( cw == '(' )
					{
						app.str_num_idx = a + 1;
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						a = app.str_num_idx - 1;
						if ( put_cnt >= 0xFFFE && app.mes_medal_flg == 0 )
						{
							app.scr_hensu[255] += (short)n;		//	所持金
							if ( app.scr_hensu[255] >= 9999 )
							{
								app.scr_hensu[255] = 9999;
							}
							else if ( app.scr_hensu[255] < 0 )
							{
								app.scr_hensu[255] = 0;
							}
							// A negative amount adds its absolute value to the running total at
							// 1007, capped at 99999999; "%K(-50)" adds 50 there.
							if ( n < 0 )
							{
								sint_add( app, app.scr_hensu, 1007, n * -1 );
								if ( sint_get( app, app.scr_hensu, 1007 ) > 99999999 )
								{
									sint_set( app, app.scr_hensu, 1007, 99999999 );
								}
							}
							app.mes_medal_flg = 1;
						}
					}
					break;
				case 'h':
					// 人物表示コード
					if ( put_cnt >= 0xFFFE )
					{
						app.face_type = 0;
						app.mouth_type = 0;
						app.tere_type = 0;
						// Portrait code with fixed digits "%hNMM". The first digit selects the
						// slot and the next two the picture. A slot digit above 3 turns on
						// tere_type 1 and is reduced by 4, so "%h512" gives slot 1, picture 12.
						n = int.Parse( menustr.Substring( a, 1 ) );
						m = int.Parse( menustr.Substring( a + 1, 2 ) );
						if ( n > 3 )
						{		//	照れ
							app.tere_type = 1;
							n -= 4;
						}
						// Slot 3 always reloads. Other slots reload only when the picture differs
						// from bupOldNum for that slot; otherwise only the cptDrw bits 0x0201 are
						// set.
						if ( n == 3 || app.bupOldNum[n] != m )				//	違う立ち絵
						{
							bup_set( app, m, n );
						}
						else
						{
							app.cptDrw |= 0x0201;
						}
					}
					// Skips the remaining two digits; the loop's increment passes the third.
					a += 2;
					break;
				case 'l':
					// 人物表示コード(立ち絵の表情込み)
					if ( put_cnt >= 0xFFFE )
					{
						app.face_type = 0;
						app.mouth_type = 0;
						app.tere_type = 0;
						app.face_sub_type = 0;
						app.mouth_sub_type = 0;
						// Extended portrait code "%lNMMEEMM": slot digit, two-digit picture,
						// two-digit eyes and two-digit mouth.
						n = int.Parse( menustr.Substring( a, 1 ) );							//	立ち絵
						m = int.Parse( menustr.Substring( a + 1, 2 ) );						//	表情
						app.face_type = (sbyte)( int.Parse( menustr.Substring( a + 3, 2 ) ) );	//	目
						app.mouth_type = (sbyte)( int.Parse( menustr.Substring( a + 5, 2 ) ) );	//	口
						if ( n > 3 )
						{
							// Slot digits 7 and up select tere_type 2 and split eyes and mouth
							// into tens (sub type) and units, so an eye value of 23 gives sub type
							// 2 and type 3.
							if ( n >= 7 )
							{
								app.tere_type = 2;
								n -= 7;
								app.face_sub_type = (sbyte)( app.face_type / 10 );
								app.mouth_sub_type = (sbyte)( app.mouth_type / 10 );
								app.face_type %= 10;
								app.mouth_type %= 10;
							}
							else
							{		//	照れ
								app.tere_type = 1;
								n -= 4;
							}
						}
						if ( n == 3 || app.bupOldNum[n] != m )		//	違う立ち絵
						{
							bup_set( app, m, n );
						}
						else
						{
							app.cptDrw |= 0x0201;
						}
					}
					// Seven digits follow the letter; this plus the loop increment moves past all
					// of them.
					a += 6;
					break;
				case 'E':		//	エフェクト表示コード
					// Any 'E' code makes the method return 1.
					ret = 1;
					cw = ms[a];
					// When no effect is running, five arguments are read, either as "(m,n,k,l,q)"
					// or as fixed digits 1+2+2+2+2, and passed to efe_set on a side-effect pass.
					if ( app.efe_draw_flg == 0 )
					{
						if ( cw == '(' )
						{
							app.str_num_idx = a + 1;
							m = str_num_get( app, menustr, app.str_num_idx, ",)" );
							n = str_num_get( app, menustr, app.str_num_idx, ",)" );
							k = str_num_get( app, menustr, app.str_num_idx, ",)" );
							l = str_num_get( app, menustr, app.str_num_idx, ",)" );
							q = str_num_get( app, menustr, app.str_num_idx, ",)" );
							a = app.str_num_idx - 1;
							if ( put_cnt >= 0xFFFE )
							{
								efe_set( app, m, n, k, l, q );
							}
						}
						else
						{
							if ( put_cnt >= 0xFFFE )
							{
								n = int.Parse( menustr.Substring( a, 1 ) );
								efe_set( app, n, int.Parse( menustr.Substring( a + 1, 2 ) ), int.Parse( menustr.Substring( a + 3, 2 ) ), int.Parse( menustr.Substring( a + 5, 2 ) ), int.Parse( menustr.Substring( a + 7, 2 ) ) );
							}
							// Nine fixed digits: this skip plus the loop step passes all of them.
							a += 8;
						}
						if ( put_cnt >= 0xFFFE )
						{
							// A next-background value of 99 is reset to 0, and 9 is replaced by
							// the value held in scr_hensu[1090].
							if ( app.efe_draw_next_bg == 99 )
							{
								app.efe_draw_next_bg = 0;
							}
							else if ( app.efe_draw_next_bg == 9 )
							{	//	背景保存を変数で変更
								app.efe_draw_next_bg = app.scr_hensu[1090];
							}
						}
					}
					else
					{
						// While an effect is running, each side-effect pass advances it through
						// disp_efe_ctrl until bit 0x80 of efe_draw_flg is set. If the bit becomes
						// set and a key wait is pending, efe_draw_key_wait becomes 2. The
						// arguments are then skipped without use.
						if ( put_cnt >= 0xFFFE && ( app.efe_draw_flg & 0x80 ) == 0 )
						{
							disp_efe_ctrl( app );
							if ( ( app.efe_draw_flg & 0x80 ) != 0 && app.efe_draw_key_wait != 0 )
							{
								app.efe_draw_key_wait = 2;
							}
						}
						if ( cw == '(' )
						{
							app.str_num_idx = a + 1;
							str_num_get( app, menustr, app.str_num_idx, ")" );
							a = app.str_num_idx - 1;
						}
						else
						{
							a += 8;
						}
					}
					break;
				case 'M':
					//	音楽
					//	左から1文字分の数値は、0ならBGM、それ以外はSE
					if ( put_cnt >= 0xFFFE )
					{
						// Sound code "%MNMM": kind 0 is music and is requested once per message
						// via scr_bgm_req_flg; any other kind is a sound effect with its own
						// once-flag.
						n = int.Parse( menustr.Substring( a, 1 ) );
						m = int.Parse( menustr.Substring( a + 1, 2 ) );
						if ( n == 0 )
						{
							if ( app.scr_bgm_req_flg == 0 )
							{
								scr_snd_req( app, n, m );
								app.scr_bgm_req_flg = 1;
							}
						}
						else if ( app.scr_snd_req_flg == 0 )
						{
							scr_snd_req( app, n, m );
							app.scr_snd_req_flg = 1;
						}
					}
					a += 2;
					break;
				case 'N':
					//	名前ウィンドウ
					if ( put_cnt >= 0xFFFE )
					{
						// Name window code takes two digits. A change stores it as name_win_cod.
						// 99 clears the active portrait to -1, values below 10 also become the
						// active portrait number, and larger values use KEY_DIR_1.
						n = int.Parse( menustr.Substring( a, 2 ) );
						if ( app.name_win_cod != n )
						{
							app.name_win_cod = (sbyte)n;
							if ( app.name_win_cod != 99 )
							{
								app.name_win_idx = app.name_win_cod;
								if ( app.name_win_cod < 10 )
								{
									app.bup_active_num = app.name_win_cod;
								}
								else
								{
									app.bup_active_num = KEY_DIR_1;
								}
							}
							else
							{
								app.bup_active_num = -1;
							}
						}
					}
					a++;
					break;
				case 'i':
					//	アイテム入手
					cw = ms[a];
					if ( cw == '(' )
					{
						app.str_num_idx = a + 1;
						k = str_num_get( app, menustr, app.str_num_idx, ",)" );
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						m = 1;
						if ( app.str_end_cod != ')' )
						{
							m = str_num_get( app, menustr, app.str_num_idx, ",)" );
						}
						a = app.str_num_idx - 1;
						if ( put_cnt >= 0xFFFE && ( app.item_set_flg & 1 << app.item_set_cnt ) == 0 )
						{
							// Records the item's icon, a colour type of 10 + k for later 'C7' or
							// 'w' codes and the count, then stores item_chk's result in
							// scr_flg[1].
							app.item_col_idx2 = item_icon_ptn_get( app, item_base_tbl[k] + n );
							app.item_col_idx = 10 + k;
							app.item_chk_cnt = m;
							app.scr_flg[1] = (sbyte)item_chk( app, item_base_tbl[k] + n, 1 );
							app.item_set_flg |= 1 << ( app.item_set_cnt & KEY_DIR_19 );
							app.item_set_cnt++;
						}
					}
					else
					{
						if ( put_cnt >= 0xFFFE && ( app.item_set_flg & 1 << app.item_set_cnt ) == 0 )
						{
							// The short form takes a two-digit item number without base table or
							// count, guarded by the same item_set_flg bit mask.
							n = int.Parse( menustr.Substring( a, 2 ) );
							app.scr_flg[1] = (sbyte)item_chk( app, n, 1 );
							app.item_set_flg |= 1 << ( app.item_set_cnt & KEY_DIR_19 );
							app.item_set_cnt++;
						}
						a++;
					}
					break;
				case 'I':
					//	アイテム削除
					cw = ms[a];
					// Item removal mirrors item gain, calling item_chk with 0 instead of 1 and
					// using item_clr_flg and item_clr_cnt as its guard.
					if ( cw == '(' )
					{
						app.str_num_idx = a + 1;
						k = str_num_get( app, menustr, app.str_num_idx, ",)" );
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						m = 1;
						if ( app.str_end_cod != ')' )
						{
							m = str_num_get( app, menustr, app.str_num_idx, ",)" );
						}
						a = app.str_num_idx - 1;
						if ( put_cnt >= 0xFFFE && ( app.item_clr_flg & 1 << app.item_clr_cnt ) == 0 )
						{
							app.item_col_idx2 = item_icon_ptn_get( app, item_base_tbl[k] + n );
							app.item_col_idx = 10 + k;
							app.item_chk_cnt = m;
							app.scr_flg[1] = (sbyte)item_chk( app, item_base_tbl[k] + n, 0 );
							app.item_clr_flg |= 1 << ( app.item_clr_cnt & KEY_DIR_19 );
							app.item_clr_cnt++;
						}
					}
					else
					{
						if ( put_cnt >= 0xFFFE )
						{
							n = int.Parse( menustr.Substring( a, 2 ) );
							if ( ( app.item_clr_flg & 1 << app.item_clr_cnt ) == 0 )
							{
								app.scr_flg[1] = (sbyte)item_chk( app, n, 0 );
								app.item_clr_flg |= 1 << ( app.item_clr_cnt & KEY_DIR_19 );
								app.item_clr_cnt++;
							}
						}
						a++;
					}
					break;
				case 'j':		//	@if コード
					// Conditional jump "%j(...)". Conditions are separated by '&', and any failing
					// one sets n to 1. ':' switches to jump targets, and '#' closes one condition
					// group so another can follow.
					app.str_num_idx = a + 1;
					app.str_end_cod = '\0';
					z = w = n = m = 0;
					// Evaluated only on a side-effect pass while no branch has been chosen
					// (msg_if_jyoken is -1); otherwise the list is skipped.
					if ( put_cnt >= 0xFFFE && app.msg_if_jyoken == -1 )
					{
						app.msg_if_jmp_cnt = 0;
						while ( app.str_end_cod != ')' )
						{
							if ( m == 0 )
							{
								//	条件部
								msg_cmd_get( app, menustr, app.str_num_idx, "&:,)" );
								if ( app.msg_num_cnt > 0 )
								{
									if ( app.msg_cmd_str == "FON" )
									{
										if ( ( app.scr_flg[app.msg_num[0]] & 0x01 ) == 0 )
											n = 1;
									}
									else if ( app.msg_cmd_str == "FOF" )
									{
										if ( ( app.scr_flg[app.msg_num[0]] & 0x01 ) != 0 )
											n = 1;
									}
									else if ( app.msg_cmd_str == "FEQ" )		//	FLAG ==
									{
										if ( app.scr_flg[app.msg_num[0]] != app.msg_num[1] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "FDE" )		//	FLAG >=
									{
										if ( app.scr_flg[app.msg_num[0]] < app.msg_num[1] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "FSE" )		//	FLAG <=
									{
										if ( app.scr_flg[app.msg_num[0]] > app.msg_num[1] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "HEQ" )		//	HENSU ==
									{
										// hen_calc_chk is called on the variable before each H
										// comparison.
										hen_calc_chk( app, app.msg_num[0] );
										if ( hensu_chk_data_get( app, app.msg_num[0], app.msg_num[1] ) != app.msg_num[1] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "HNE" )		//	HENSU !=
									{
										hen_calc_chk( app, app.msg_num[0] );
										if ( hensu_chk_data_get( app, app.msg_num[0], app.msg_num[1] ) == app.msg_num[1] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "HDE" )		//	HENSU >=
									{
										hen_calc_chk( app, app.msg_num[0] );
										if ( app.scr_hensu[app.msg_num[0]] < app.msg_num[1] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "HSE" )		//	HENSU <=
									{
										hen_calc_chk( app, app.msg_num[0] );
										if ( app.scr_hensu[app.msg_num[0]] > app.msg_num[1] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "HBIT" )
									{
										hen_calc_chk( app, app.msg_num[0] );
										if ( sint_bit_get( app, app.scr_hensu, app.msg_num[0], app.msg_num[1], app.msg_num[2] + 1 ) == 0 )
											n = 1;
									}
									else if ( app.msg_cmd_str == "IEQ2" )
									{
										// a is borrowed as scratch here and restored from
										// str_num_idx after the list is parsed.
										a = app.msg_num[0];
										w = item_base_tbl[a] + app.msg_num[1];
										if ( get_have_item_num( app, (short)w, 0 ) != app.msg_num[2] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "IDE2" )
									{
										a = app.msg_num[0];
										w = item_base_tbl[a] + app.msg_num[1];
										if ( get_have_item_num( app, (short)w, 0 ) < app.msg_num[2] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "ISE2" )
									{
										a = app.msg_num[0];
										w = item_base_tbl[a] + app.msg_num[1];
										if ( get_have_item_num( app, (short)w, 0 ) > app.msg_num[2] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "IEQ" )
									{
										a = app.msg_num[0];
										// Item indexes below 272 map to flag 660 + index, others
										// to 600 + index - 272, so index 5 reads scr_flg[665] and
										// 280 reads scr_flg[608]; the low 8 bits are the count.
										if ( item_base_tbl[a] + app.msg_num[1] < 272 )
											w = 660 + item_base_tbl[a] + app.msg_num[1];
										else
											w = 600 + item_base_tbl[a] + app.msg_num[1] - 272;
										if ( ( app.scr_flg[w] & 0xFF ) != app.msg_num[2] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "IDE" )
									{
										a = app.msg_num[0];
										if ( item_base_tbl[a] + app.msg_num[1] < 272 )
											w = 660 + item_base_tbl[a] + app.msg_num[1];
										else
											w = 600 + item_base_tbl[a] + app.msg_num[1] - 272;
										if ( ( app.scr_flg[w] & 0xFF ) < app.msg_num[2] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "ISE" )
									{
										a = app.msg_num[0];
										if ( item_base_tbl[a] + app.msg_num[1] < 272 )
											w = 660 + item_base_tbl[a] + app.msg_num[1];
										else
											w = 600 + item_base_tbl[a] + app.msg_num[1] - 272;
										if ( ( app.scr_flg[w] & 0xFF ) > app.msg_num[2] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "GEQ" )
									{
										if ( sint_get( app, app.scr_hensu, 308 ) != app.msg_num[0] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "GDE" )
									{
										if ( sint_get( app, app.scr_hensu, 308 ) < app.msg_num[0] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "GSE" )
									{
										if ( sint_get( app, app.scr_hensu, 308 ) > app.msg_num[0] )
											n = 1;
									}
									else if ( app.msg_cmd_str == "SKLCHK" && sint_bit_get( app, app.scr_hensu, 602 + app.msg_num[0] * KEY_DIR_3, KEY_DIR_3, app.msg_num[1] + 1 ) == 0 )
									{
										// SKLCHK fails when bit msg_num[1]+1 of character
										// msg_num[0]'s block at 602 is clear.
										n = 1;
									}
									// A ':' after a condition ends the condition part, and the
									// next pieces are read as jump targets.
									if ( app.str_end_cod == ':' )
									{
										m = 1;
									}
								}
							}
							else
							{
								//	ジャンプ先部
								app.msg_if_jmp_lavel_adr[app.msg_if_jmp_cnt] = 0;
								// Each target records whether it starts with a quote character in
								// msg_if_jmp_lavel_adr.
								if ( menustr[app.str_num_idx] == '\'' )
								{
									app.msg_if_jmp_lavel_adr[app.msg_if_jmp_cnt] = 1;
								}
								// A target is either a bare label using the current map,
								// scr_hensu[299], or "map,x,y,dir,label" when a comma follows the
								// first number; x, y and dir default to -1.
								w = app.scr_hensu[299];
								z = str_num_get( app, menustr, app.str_num_idx, "#:,)" );
								q = l = k = -1;
								if ( app.str_end_cod == ',' )
								{
									w = z;
									q = str_num_get( app, menustr, app.str_num_idx, ",)" );
									l = str_num_get( app, menustr, app.str_num_idx, ",)" );
									k = str_num_get( app, menustr, app.str_num_idx, ",)" );
									z = str_num_get( app, menustr, app.str_num_idx, "#:,)" );
								}
								// Targets are stored in order, so with "cond:L1:L2" a passing
								// condition (n 0) picks the first target and a failing one (n 1)
								// picks the second.
								app.msg_if_jmp_map[app.msg_if_jmp_cnt] = w;		//	ジャンプ先マップ
								app.msg_if_jmp_lavel[app.msg_if_jmp_cnt] = z;	//	ジャンプ先ラベル
								app.msg_if_jmp_x[app.msg_if_jmp_cnt] = q;
								app.msg_if_jmp_y[app.msg_if_jmp_cnt] = l;
								app.msg_if_jmp_muki[app.msg_if_jmp_cnt] = k;
								app.msg_if_jmp_cnt++;
								if ( app.str_end_cod == '#' )
								{
									// At '#', a passing group with a nonzero first label stops
									// scanning and keeps one target. Otherwise everything is reset
									// and the next group is tried.
									if ( n == 0 )
									{
										if ( app.msg_if_jmp_lavel[n] != 0 )
										{
											str_num_get( app, menustr, app.str_num_idx, ")" );
											app.msg_if_jmp_cnt = 1;
										}
										else
										{
											z = w = n = m = 0;
											app.msg_if_jmp_cnt = 0;
										}
									}
									else
									{
										z = w = n = m = 0;
										app.msg_if_jmp_cnt = 0;
									}
								}
							}
						}
						// A target is chosen only if one exists at index n and its label is
						// nonzero; a zero label discards the targets.
						if ( n < app.msg_if_jmp_cnt )
						{
							if ( app.msg_if_jmp_lavel[n] != 0 )
							{
								app.msg_if_jyoken = n;
							}
							else
							{
								app.msg_if_jmp_cnt = 0;
							}
						}
					}
					else
					{
						str_num_get( app, menustr, app.str_num_idx, ")" );
					}
					// Also resets a, which the I-condition branches used as scratch.
					a = app.str_num_idx - 1;
					break;
				case 'J':
				case 'R':
					// "%J(label)" or "%R(label)" and the long form "(map,x,y,dir,label)" set a
					// pending jump once. msg_jmp_flg is 3 for a quoted target, 2 for R and 1 for
					// J.
					cw = ms[a];
					if ( cw == '(' )
					{
						int mapGo = 0;
						app.str_num_idx = a + 1;
						m = app.scr_hensu[299];
						if ( menustr[app.str_num_idx] == '\'' )
						{
							mapGo = 1;
						}
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						q = l = k = -1;
						if ( app.str_end_cod == ',' )
						{
							m = n;
							q = str_num_get( app, menustr, app.str_num_idx, ",)" );
							l = str_num_get( app, menustr, app.str_num_idx, ",)" );
							k = str_num_get( app, menustr, app.str_num_idx, ",)" );
							n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						}
						a = app.str_num_idx - 1;

						if ( put_cnt >= 0xFFFE && app.msg_jmp_flg == 0 )
						{
							if ( mapGo != 0 )
								app.msg_jmp_flg = 3;
							else if ( chr == 'R' )
								app.msg_jmp_flg = 2;
							else
								app.msg_jmp_flg = 1;

							app.msg_jmp_lavel = n;		//	ジャンプ先ラベル
							app.msg_jmp_map = m;		//	ジャンプ先マップ
							app.msg_jmp_x = q;
							app.msg_jmp_y = l;
							app.msg_jmp_muki = k;
						}
					}
					break;
				case 'c':
					// Command list "%c(NAME nums,...)": msg_cmd_get reads each command until ')'
					// and each one runs only on a side-effect pass.
					app.str_num_idx = a + 1;
					app.str_end_cod = '\0';
					while ( app.str_end_cod != ')' )
					{
						msg_cmd_get( app, menustr, app.str_num_idx, ",)" );

						if ( put_cnt >= 0xFFFE && app.msg_num_cnt > 0 )
						{
							if ( app.msg_cmd_str == "YAD" )
							{		//	宿に泊まる
								// Inn: restores party members once per message. Party slots are
								// scr_hensu[269..274], with negative values meaning empty.
								if ( app.scr_yad_flg == 0 )
								{
									// With only one number every member is restored; with more,
									// only the characters listed from msg_num[1] onward.
									if ( app.msg_num_cnt == 1 )
									{
										for ( a = 0; a < 6; a++ )
										{
											work = app.scr_hensu[269 + a];
											if ( work >= 0 )
											{
												// Restoring sets a member's paired value at 394/1115
												// from chr_para_get(member, 8). It also sets entry
												// 410 to the sum of entries 418, 554 and 730, and
												// keeps only bit 0x8000 of entry 864.
												sint_set2( app, app.scr_hensu, 394 + work, 1115 + work, chr_para_get( app, work, 8 ) );
												app.scr_hensu[410 + work] = (short)( app.scr_hensu[418 + work] + app.scr_hensu[554 + work] + app.scr_hensu[730 + work] );
												app.scr_hensu[864 + work] &= unchecked((short)0x8000);
											}
										}
									}
									else
									{
										for ( j = 1; j < app.msg_num_cnt; j++ )
										{
											for ( a = 0; a < 6; a++ )
											{
												work = app.scr_hensu[269 + a];
												if ( work >= 0 && work == app.msg_num[j] )
												{
													sint_set2( app, app.scr_hensu, 394 + work, 1115 + work, chr_para_get( app, work, 8 ) );
													app.scr_hensu[410 + work] = (short)( app.scr_hensu[418 + work] + app.scr_hensu[554 + work] + app.scr_hensu[730 + work] );
													app.scr_hensu[864 + work] &= unchecked((short)0x8000);
												}
											}
										}
									}
									app.scr_yad_flg = 1;
								}
							}
							else if ( app.msg_cmd_str == "COF" )
							{		//	パーティからキャラ抜け、欠番を前につめる
								// Party removal: finds the character, shifts later slots forward
								// and marks the last slot -1, so removing slot 1 of A,B,C leaves
								// A,C,-1.
								for ( a = 0; a < 6; a++ )
								{
									if ( app.scr_hensu[269 + a] == app.msg_num[0] )
										break;
								}
								if ( a < 6 )
								{
									for ( work = a; work < 5; work++ )
									{
										app.scr_hensu[269 + work] = app.scr_hensu[269 + work + 1];
									}
									app.scr_hensu[269 + work] = -1;
									work = 0;
									// Counts, among the first four filled slots, members whose
									// paired value at 394/1115 is zero or less. If that covers
									// every scanned member, the first member's value is set to 1.
									for ( a = 0; a < 4; a++ )
									{
										if ( app.scr_hensu[269 + a] < 0 )
											break;
										if ( sint_get2( app, app.scr_hensu, 394 + app.scr_hensu[269 + a], 1115 + app.scr_hensu[269 + a] ) <= 0 )
										{
											work++;
										}
									}
									if ( a == work )
									{
										sint_set2( app, app.scr_hensu, 394 + app.scr_hensu[269], 1115 + app.scr_hensu[269], 1 );
									}
								}
							}
							else if ( app.msg_cmd_str == "CON" )
							{		//	キャラをパーティに入れる、装備の戻し
								// Party join: a character already present sets a to 6 to skip the
								// add; otherwise a stops at the first empty slot.
								for ( a = 0; a < 6; a++ )
								{
									if ( app.scr_hensu[269 + a] == app.msg_num[0] )
									{
										a = 6;
										break;
									}
									if ( app.scr_hensu[269 + a] < 0 )
									{
										break;
									}
								}
								if ( a < 6 )
								{
									// After joining, each of the three equipment entries at 514,
									// 522 and 530 is checked. When the item's held count is over
									// 99, item_chk is called with 0.
									int[] no = new int[]{ 514, 522, 530 };
									app.scr_hensu[269 + a] = (short)app.msg_num[0];
									for ( a = 0; a < 3; a++ )
									{
										if ( app.scr_hensu[no[a] + app.msg_num[0]] >= 0 && get_have_item_num( app, app.scr_hensu[no[a] + app.msg_num[0]], 0 ) > 99 )
										{
											item_chk( app, app.scr_hensu[no[a] + app.msg_num[0]], 0 );
										}
									}
								}
							}
							else if ( app.msg_cmd_str == "PSAV" )
							{		//	パーティ状態一時退避
								// Argument 0 saves the party list and each member's entry 538 into
								// flags at KEY_DIR_29 and KEY_DIR_ASTER, plus entry 1000 into
								// 1073; argument 1 restores them.
								if ( app.msg_num[0] == 0 )
								{
									for ( a = 0; a < 6; a++ )
									{
										app.scr_flg[KEY_DIR_29 + a] = (sbyte)app.scr_hensu[269 + a];
										if ( app.scr_hensu[269 + a] >= 0 )
										{
											app.scr_flg[KEY_DIR_ASTER + a] = (sbyte)app.scr_hensu[538 + app.scr_hensu[269 + a]];
										}
									}
									app.scr_hensu[1073] = app.scr_hensu[1000];
								}
								else if ( app.msg_num[0] == 1 )
								{
									for ( a = 0; a < 6; a++ )
									{
										app.scr_hensu[269 + a] = app.scr_flg[KEY_DIR_29 + a];
										if ( app.scr_hensu[269 + a] >= 0 )
										{
											app.scr_hensu[538 + app.scr_hensu[269 + a]] = app.scr_flg[KEY_DIR_ASTER + a];
										}
									}
									app.scr_hensu[1000] = app.scr_hensu[1073];
								}
							}
							else if ( app.msg_cmd_str == "CSET" )
							{		//	フィールド下部キャラチップ変更
								// Sets the lower field character graphic: numbers below 8 pick
								// that character and others pick the party leader.
								if ( app.msg_num[0] < 8 )
								{
									app.image_ptn[1] = get_ply_ptn( app, app.msg_num[0] );
								}
								else
								{
									app.image_ptn[1] = get_ply_ptn( app, app.scr_hensu[269] );
								}
							}
							else if ( app.msg_cmd_str == "VLOCK" )
							{
								// Toggles the view lock flag only when it differs from the
								// argument; locking copies the current scroll position into the
								// view and view target.
								if ( app.scr_flg[KEY_DIR_1] != (sbyte)app.msg_num[0] )
								{
									if ( app.scr_flg[KEY_DIR_1] == 0 )
									{
										app.scr_flg[KEY_DIR_1] = 1;
										app.view_x = app.view_object_x = app.scr_x;
										app.view_y = app.view_object_y = app.scr_y;
									}
									else
									{
										app.scr_flg[KEY_DIR_1] = 0;
									}
								}
							}
							else if ( app.msg_cmd_str == "VCHAR" )
							{		//	指定キャラ視点固定
								// Fixes view slot sel (default 0) on character msg_num[0]. The
								// slot's scroll and mini-scroll values are recomputed from that
								// character's position and the scroll stop limits are reapplied.
								sel = 0;
								if ( app.msg_num_cnt >= 2 )
								{
									sel = app.msg_num[1];
								}
								if ( app.scr_hensu[291 + sel] != (short)app.msg_num[0] )
								{
									w = app.msg_num[0];
									map_stop_set( app, app.gchr_x[w], app.gchr_y[w] );
									scroll_base_pos_get( app, app.gchr_x[w], app.gchr_y[w] );
									app.v2_scr_x[sel] = app.scr_x;
									app.v2_scr_y[sel] = app.scr_y;
									app.v2_mini_scr_x[sel] = app.mini_scr_x;
									app.v2_mini_scr_y[sel] = app.mini_scr_y;
									app.scr_hensu[291 + sel] = (short)w;
									v2_scr_stop_set( app, 0, app.scr_min_x, app.scr_min_y, app.scr_max_x, app.scr_max_y );
								}
							}
							else if ( app.msg_cmd_str == "LSET" )
							{		//	LEVEL変化
								// Level change for character msg_num[0] with mode msg_num[1] and
								// value msg_num[2]; -1 means no change.
								if ( app.msg_num[0] < 8 )
								{
									a = app.msg_num[2];
									if ( app.msg_num[1] == 0 )
									{
										// Mode 0 raises the character above the highest party
										// level by the value, capped at 998. A level 10 character
										// in a party topping at 15 with value 2 becomes 17; if the
										// character is already highest, nothing changes.
										j = app.scr_hensu[738 + app.msg_num[0]];		//	レベル
										for ( work = 0; work < 6; work++ )
										{
											if ( app.scr_hensu[269 + work] >= 0 && j < app.scr_hensu[738 + app.scr_hensu[269 + work]] )
											{
												j = app.scr_hensu[738 + app.scr_hensu[269 + work]];
											}
										}
										if ( j > app.scr_hensu[738 + app.msg_num[0]] )
										{
											j += a;
											if ( j <= app.scr_hensu[738 + app.msg_num[0]] )
											{
												j = -1;
											}
											else if ( j >= 998 )
											{
												j = 998;
											}
											a = j;
										}
										else
										{
											a = -1;
										}
									}
									else if ( app.msg_num[1] == 1 )
									{
										// Mode 1 copies the level of the character whose index is
										// given as the value, but never lowers the current level.
										a = app.scr_hensu[738 + a];
										if ( a < app.scr_hensu[738 + app.msg_num[0]] )
										{
											a = -1;
										}
									}
									else
									{
										// Other modes set the level to the value minus 1, again
										// only if that is not lower than the current level.
										a--;
										if ( a < app.scr_hensu[738 + app.msg_num[0]] )
										{
											a = -1;
										}
									}
									// A new level is stored and lvup_dat_set is called with 2 to
									// update the character's data.
									if ( a >= 0 )
									{
										app.scr_hensu[738 + app.msg_num[0]] = (short)a;
										lvup_dat_set( app, app.msg_num[0], 2 );
									}
								}
							}
							else if ( app.msg_cmd_str == "YDPLT" )
							{		//	宿名板
								app.yad_plate_flg = (sbyte)app.msg_num[0];
							}
							else if ( app.msg_cmd_str == "MWIN" )
							{		//	ウィンドウ上下
								if ( app.scr_msg_disp_up_flg != app.msg_num[0] )
								{
									app.scr_msg_disp_up_flg = (sbyte)app.msg_num[0];
								}
							}
							else if ( app.msg_cmd_str == "MBIT" )
							{
								// Sets bit msg_num[0] of the 3-wide field at 312; MBITCLR below
								// clears the same bit.
								sint_bit_set( app, app.scr_hensu, 312, 3, 0 + app.msg_num[0], 1 );
							}
							else if ( app.msg_cmd_str == "CLRSAV" )
							{		//	クリアセーブ
								if ( app.mes_clear_save_flg == 0 )
								{
									// Clear save: copies 2000 flags and 3000 variables into the
									// mem_ arrays once per message, then edits the copy. The live
									// script state is not changed.
									for ( a = 0; a < 2000; a++ )
									{
										app.mem_flg[a] = app.scr_flg[a];
									}
									for ( a = 0; a < 3000; a++ )
									{
										app.mem_hensu[a] = app.scr_hensu[a];
									}
									for ( a = 0; a < 4; a++ )
									{
										// For the first four characters, the paired value at
										// 394/1115 is rebuilt as the sum of pairs 402/1123,
										// 546/1131 and 722/1139; entry 410 and entry 864 are
										// recomputed the same way as at the inn.
										sint_set2( app, app.mem_hensu, 394 + a, 1115 + a, sint_get2( app, app.mem_hensu, 402 + a, 1123 + a ) + sint_get2( app, app.mem_hensu, 546 + a, 1131 + a ) + sint_get2( app, app.mem_hensu, 722 + a, 1139 + a ) );
										app.mem_hensu[410 + a] = (short)( app.mem_hensu[418 + a] + app.mem_hensu[554 + a] + app.mem_hensu[730 + a] );
										app.mem_hensu[864 + a] &= unchecked((short)0x8000);
									}
									app.mem_hensu[3] = 0;
									app.mem_hensu[0] = 0;
									app.mem_hensu[2] = 0;
									app.mem_flg[KEY_DIR_24] = 0;
									app.mem_hensu[10] = 200;
									app.mem_hensu[11] = 200;
									app.mem_hensu[7] = 1;
									app.mem_hensu[294] = 6000;
									app.mem_hensu[295] = 3780;
									app.mem_hensu[1110] = 1;
									app.mem_hensu[90] = 1;
									app.mes_clear_save_flg = 1;
								}
							}
							else if ( app.msg_cmd_str == "TKSAV" )
							{
								// Same copy as the clear save without the per-character rebuild,
								// with different start values; it shares the mes_clear_save_flg
								// guard.
								if ( app.mes_clear_save_flg == 0 )
								{
									for ( a = 0; a < 2000; a++ )
									{
										app.mem_flg[a] = app.scr_flg[a];
									}
									for ( a = 0; a < 3000; a++ )
									{
										app.mem_hensu[a] = app.scr_hensu[a];
									}
									app.mem_hensu[3] = 0;
									app.mem_hensu[0] = 0;
									app.mem_hensu[2] = 0;
									app.mem_flg[KEY_DIR_24] = 0;
									app.mem_hensu[10] = 200;
									app.mem_hensu[11] = 200;
									app.mem_hensu[7] = 1;
									app.mem_hensu[294] = 1620;
									app.mem_hensu[295] = 1380;
									app.mem_hensu[1110] = 0;
									app.mes_clear_save_flg = 1;
								}
							}
							else if ( app.msg_cmd_str == "SKLSET" )
							{
								// Sets a skill bit for character msg_num[0] only if it is not
								// already set.
								if ( sint_bit_get( app, app.scr_hensu, 602 + app.msg_num[0] * KEY_DIR_3, KEY_DIR_3, app.msg_num[1] + 1 ) == 0 )
								{
									sint_bit_set( app, app.scr_hensu, 602 + app.msg_num[0] * KEY_DIR_3, KEY_DIR_3, app.msg_num[1] + 1, 1 );
								}
							}
							else if ( app.msg_cmd_str == "EQU_SET" )
							{
								// Equipment: kinds 1, 2 and 3 use slots 0 to 2, and kind 8 uses
								// slot 3 with base table 3. Item 9999 passes 9999 as the second
								// argument and -1 as the fourth, the reverse of a normal item.
								sel = app.msg_num[0];
								if ( sel < 8 )
								{
									int itemNo = app.msg_num[2];
									int kind = app.msg_num[1];
									int slot = -1;
									if ( kind == 1 )
									{
										slot = 0;
									}
									else if ( kind == 2 )
									{
										slot = 1;
									}
									else if ( kind == 3 )
									{
										slot = 2;
									}
									else if ( kind == 8 )
									{
										slot = 3;
										kind = 3;
									}
									if ( slot != -1 )
									{
										if ( itemNo != 9999 )
										{
											itemNo = item_base_tbl[kind] + app.msg_num[2];
											item_soubi( app, slot, -1, sel, itemNo, 0 );
										}
										else
										{
											item_soubi( app, slot, itemNo, sel, -1, 0 );
										}
									}
								}
							}
							else if ( app.msg_cmd_str == "MSG_UP" )		//	メッセージウィンドウ移動
							{
								// Only raises scr_msg_up_flg; nothing here clears it.
								app.scr_msg_up_flg = 1;
							}
							else if ( app.msg_cmd_str == "HALF" )
							{
								// Runs when the requested mode differs from the stored one. It
								// also runs when a mode of 1 or more is requested and the value at
								// 262 differs, or when at least two numbers are given and the
								// stored alpha differs from msg_num[2].
								if ( app.scr_flg[KEY_DIR_MAX] != app.msg_num[0] ||
									( app.msg_num_cnt >= 2 && app.msg_num[0] >= 1
									  && ( sint_cmp( app, app.scr_hensu, 262, app.msg_num[1] ) != 0
										   || app.scr_flg[USER_KEY_BUTTON_MAX] != app.msg_num[2] )
									  || app.msg_num[0] >= 1 && sint_cmp( app, app.scr_hensu, 262, app.msg_num[1] ) != 0 ) )
								{
									// A fresh request cancels any fade in progress.
									app.data_FlgHalfDrawAlphaWait = 0;
									app.scr_flg[KEY_DIR_MAX] = (sbyte)app.msg_num[0];
									if ( app.scr_flg[KEY_DIR_MAX] != 0 )
									{
										sint_set( app, app.scr_hensu, 262, app.msg_num[1] );
										if ( app.msg_num_cnt > 2 )
										{
											// The alpha in scr_flg[USER_KEY_BUTTON_MAX] is clamped
											// to 0..100 and becomes the fade target.
											app.scr_flg[USER_KEY_BUTTON_MAX] = (sbyte)app.msg_num[2];
											if ( app.scr_flg[USER_KEY_BUTTON_MAX] < 0 )
												app.scr_flg[USER_KEY_BUTTON_MAX] = 0;
											else if ( app.scr_flg[USER_KEY_BUTTON_MAX] > 100 )
												app.scr_flg[USER_KEY_BUTTON_MAX] = 100;
											app.data_FlgHalfDrawAlphaObj = app.scr_flg[USER_KEY_BUTTON_MAX];
											if ( app.msg_num_cnt > 4 )
											{
												// With five numbers a fade runs from msg_num[2] to
												// msg_num[3] over msg_num[4] steps in fixed point
												// shifted by KEY_DIR_0. From 20 to 80 over 30 steps,
												// the step size is (60 shifted) / 30, i.e. 2
												// shifted.
												app.data_FlgHalfDrawAlphaWork = app.data_FlgHalfDrawAlphaObj << KEY_DIR_0;
												app.data_FlgHalfDrawAlphaObj = app.msg_num[3];
												if ( app.data_FlgHalfDrawAlphaObj < 0 )
													app.data_FlgHalfDrawAlphaObj = 0;
												else if ( app.data_FlgHalfDrawAlphaObj > 100 )
													app.data_FlgHalfDrawAlphaObj = 100;
												app.data_FlgHalfDrawAlphaAdd = ( app.data_FlgHalfDrawAlphaObj << KEY_DIR_0 ) - app.data_FlgHalfDrawAlphaWork;
												app.data_FlgHalfDrawAlphaWait = app.msg_num[4];
												if ( app.data_FlgHalfDrawAlphaWait > 0 )
												{
													app.data_FlgHalfDrawAlphaAdd /= app.data_FlgHalfDrawAlphaWait;
												}
												else
												{
													app.data_FlgHalfDrawAlphaWait = 0;
												}
											}
										}
										else if ( app.scr_flg[KEY_DIR_MAX] == 1 )
										{
											// Without an explicit alpha, mode 1 uses
											// KEY_DIR_ANA_ALL and other modes use 100.
											app.scr_flg[USER_KEY_BUTTON_MAX] = KEY_DIR_ANA_ALL;
										}
										else
										{
											app.scr_flg[USER_KEY_BUTTON_MAX] = 100;
										}
									}
									else if ( app.msg_num_cnt > 1 )
									{
										// Turning the mode off with a wait fades the current alpha
										// to 0. The mode stays at 1 until the fade ends; a wait of
										// 0 or less turns it off at once.
										app.data_FlgHalfDrawAlphaWait = app.msg_num[1];
										if ( app.data_FlgHalfDrawAlphaWait > 0 )
										{
											app.data_FlgHalfDrawAlphaWork = ( app.scr_flg[USER_KEY_BUTTON_MAX] & 0xFF ) << KEY_DIR_0;
											app.data_FlgHalfDrawAlphaObj = 0;
											app.data_FlgHalfDrawAlphaAdd = ( 0 - app.data_FlgHalfDrawAlphaWork ) /
																		   app.data_FlgHalfDrawAlphaWait;
											app.scr_flg[KEY_DIR_MAX] = 1;
										}
										else
										{
											app.data_FlgHalfDrawAlphaWait = 0;
										}
									}
								}
							}
							else if ( app.msg_cmd_str == "WIN_PUT" )
							{
								if ( app.scr_msg_win_put_flg != app.msg_num[0] )
								{
									app.scr_msg_win_put_flg = (sbyte)app.msg_num[0];
								}
							}
							else if ( app.msg_cmd_str == "SH_MSG" )
							{		//	ショップ用メッセージ
								// Turning the shop message flag on sets not_flip_cnt to 2. While
								// the flag is on, every call forces the whole message to show.
								if ( app.scr_msg_shop_msg_flg != (sbyte)app.msg_num[0] )
								{
									app.scr_msg_shop_msg_flg = (sbyte)app.msg_num[0];
									if ( app.scr_msg_shop_msg_flg != 0 )
									{
										app.not_flip_cnt = 2;
									}
								}
								if ( app.scr_msg_shop_msg_flg != 0 )
								{
									app.scr_msg_put_cnt = app.scr_msg_cnt_max;
								}
							}
							else if ( app.msg_cmd_str == "ENC_LOK" )
							{		//	エンカウントフラグ
								if ( app.scr_hensu[1088] != app.msg_num[0] )
								{
									app.scr_hensu[1088] = (short)app.msg_num[0];
								}
							}
							else if ( app.msg_cmd_str == "TRE_LOK" )
							{		//	宝箱
								if ( app.scr_hensu[1089] != app.msg_num[0] )
								{
									app.scr_hensu[1089] = (short)app.msg_num[0];
								}
							}
							else if ( app.msg_cmd_str == "ESCNUM" )
							{
								if ( app.scr_hensu[268] != app.msg_num[0] )
								{
									app.scr_hensu[268] = (short)app.msg_num[0];
								}
							}
							else if ( app.msg_cmd_str == "B_OFF" )
							{
								// Battle off: clears the flag at KEY_DIR_25, stores the player
								// position in entries 95 and 96, sets flags 65 and KEY_DIR_19, and
								// restores the leader's field graphic.
								if ( app.scr_flg[KEY_DIR_25] != 0 )
								{
									app.scr_flg[KEY_DIR_25] = 0;
									app.scr_flg[65] = 1;
									app.scr_hensu[95] = app.gchr_x[app.plyIdx];
									app.scr_hensu[96] = app.gchr_y[app.plyIdx];
									app.scr_flg[KEY_DIR_19] = 2;
									app.image_ptn[1] = get_ply_ptn( app, app.scr_hensu[269] );
									app.chrMakChk = true;
								}
							}
							else if ( app.msg_cmd_str == "FUKI" )
							{
								// Speech bubble "FUKI chr,type,mode" for characters below 150,
								// once per occurrence via mes_fuki_bit.
								if ( ( app.mes_fuki_bit & 1 << app.mes_fuki_cnt ) == 0 )
								{
									w = app.msg_num[0];
									if ( w < 150 )
									{
										app.gchr_fuk[w] = (sbyte)app.msg_num[1];
										app.gchr_fuk_mode[w] = (sbyte)app.msg_num[2];
										app.gchr_fuk_move_cnt[w] = KEY_DIR_0;
									}
									app.mes_fuki_bit |= 1 << ( app.mes_fuki_cnt & KEY_DIR_19 );
									app.mes_fuki_cnt++;
								}
							}
							else if ( app.msg_cmd_str == "MCKL" )
							{
								// Stops a running move for the character and snaps its logical
								// coordinates to its current ones. A nonzero old z resets z to its
								// initial value.
								if ( app.move_chr_cnt > 0 && move_chr_chk( app, app.msg_num[0] ) != -1 )
								{
									if ( app.move_aft_eve == app.msg_num[0] )
									{
										app.move_aft_eve = -1;
									}
									move_chr_kill( app, app.msg_num[0] );
									if ( app.gchr_object_x[app.msg_num[0]] != app.gchr_x[app.msg_num[0]] )
									{	//	論理座標の補正
										app.gchr_object_x[app.msg_num[0]] = app.gchr_x[app.msg_num[0]];
									}
									if ( app.gchr_object_y[app.msg_num[0]] != app.gchr_y[app.msg_num[0]] )
									{
										app.gchr_object_y[app.msg_num[0]] = app.gchr_y[app.msg_num[0]];
									}
									if ( app.gchr_old_z[app.msg_num[0]] != 0 )
									{
										app.gchr_old_z[app.msg_num[0]] = 0;
										app.gchr_z[app.msg_num[0]] = 0;
										app.gchr_object_z[app.msg_num[0]] = app.gchr_make_z[app.msg_num[0]];
									}
								}
							}
							else if ( app.msg_cmd_str == "MYCS" )
							{		//	移動床キャラクター登録
								// Registers or releases a character on moving floor control, only
								// when it is not yet or is already registered.
								if ( mov_yuka_ctrl_idx_get( app, app.msg_num[0] ) == -1 )
								{
									mov_yuka_ctrl_chr_set( app, app.msg_num[0] );
								}
							}
							else if ( app.msg_cmd_str == "MYCC" )
							{		//	移動床キャラクター解除
								if ( mov_yuka_ctrl_idx_get( app, app.msg_num[0] ) != -1 )
								{
									mov_yuka_ctrl_chr_clr( app, app.msg_num[0] );
								}
							}
							else if ( app.msg_cmd_str == "MSG_F_POS" )
							{
								// Values above 240 cancel the bubble position; others store it as
								// the x position.
								if ( app.msg_num[0] > 240 )
								{
									app.scr_msg_fuki_cancel_flg = 1;
								}
								else
								{
									app.scr_msg_fuki_cancel_flg = 0;
									app.scr_msg_fuki_pos_x = (short)app.msg_num[0];
								}
							}
							else if ( app.msg_cmd_str == "PTRST" )
							{
								app.gchr_ptn_cnt[app.msg_num[0]] = app.gchr_ptn_cnt[app.msg_num[1]];
							}
							else if ( app.msg_cmd_str == "ICH" )
							{		//	指定キャラの画像番号差し替え
								j = app.msg_num[0];
								k = app.msg_num[1];
								if ( app.gchr_image_num[j] != k )
								{
									app.gchr_image_num[j] = (sbyte)k;
								}
							}
							else if ( app.msg_cmd_str == "KP_ADD" )
							{		//	会員ポイント
								// Member points: adds msg_num[0] once per message, caps at 99999
								// and saves the whole kakin_hensu array at once.
								if ( app.mes_kakin_point_flg == 0 )
								{
									sint_add( app, app.kakin_hensu, 0, app.msg_num[0] );
									if ( sint_get( app, app.kakin_hensu, 0 ) >= 99999 )
									{
										sint_set( app, app.kakin_hensu, 0, 99999 );
									}
									data_idx_save_short( app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length );
									app.mes_kakin_point_flg = 1;
								}
							}
							else if ( app.msg_cmd_str == "FRND" || app.msg_cmd_str == "HRND" )
							{		//	ランダム代入
								if ( ( app.mes_flg_hen_rnd_bit & 1 << app.mes_flg_hen_rnd_cnt ) == 0 )
								{
									// Random assignment to a flag (FRND, 0) or variable (HRND, -1)
									// with three numbers; a nonzero fourth number sets chrMakChk.
									flg_hen_rnd_set( app, ( app.msg_cmd_str == "FRND" ? 0 : -1 ), app.msg_num[0], app.msg_num[1], app.msg_num[2] );
									if ( app.msg_num[3] != 0 )
									{
										app.chrMakChk = true;
									}
									app.mes_flg_hen_rnd_bit |= 1 << ( app.mes_flg_hen_rnd_cnt & KEY_DIR_19 );
									app.mes_flg_hen_rnd_cnt++;
								}
							}
							else if ( app.msg_cmd_str == "ENC_RESET" )
							{	//	エンカウントリセット
								if ( app.encounter_init_flg == 0 )
								{
									app.encounter_init_flg = 1;
								}
							}
							else if ( app.msg_cmd_str == "MBITCLR" )
							{
								sint_bit_set( app, app.scr_hensu, 312, 3, 0 + app.msg_num[0], 0 );
							}
						}
					}
					// Moves a past the command list, whether or not any command ran.
					a = app.str_num_idx - 1;
					break;
				case 'V':
					//	振動
					if ( put_cnt >= 0xFFFE )
					{
						// Vibration "%VNN" for NN time units, once per message.
						n = int.Parse( menustr.Substring( a, 2 ) );
						if ( app.mes_vib_flg == 0 )
						{
							vib_time_set( app, n );
							app.mes_vib_flg = 1;
						}
					}
					a++;
					break;
				case 'X':
					//	視点固定
					n = int.Parse( menustr.Substring( a, 1 ) );
					cw = ms[a + 1];
					if ( n == 0 )
					{
						j = 0;
						k = 1;
						if ( cw == '(' )
						{
							app.str_num_idx = a + 2;
							j = str_num_get( app, menustr, app.str_num_idx, ",)" );
							k = str_num_get( app, menustr, app.str_num_idx, ",)" );
							a = app.str_num_idx - 1;
						}
						if ( app.scr_hensu[290] == 0 || app.scr_hensu[291] != j || app.scr_hensu[292] != k )	//	視点固定値が条件と違ったら
						{
							v2_scr_cnt_set( app, 1 );
							// View sizes are in 60-pixel tiles rounded up; for a 960 by 540 screen
							// that is 16 by 9, and each half of a split view is (16+1)/2 = 8 wide,
							// the second starting at 140.
							v2_scr_data_set( app, 0, j, 0, 0, ( (short)( ( screen_width + 59 ) / 60 ) + 1 ) / 2, (short)( ( screen_height + 59 ) / 60 ) );
							v2_scr_data_set( app, 1, k, 140, 0, ( (short)( ( screen_width + 59 ) / 60 ) + 1 ) / 2, (short)( ( screen_height + 59 ) / 60 ) );
							char_view_change( app, j );
							char_view_change( app, k );
							app.scr_flg[KEY_DIR_1] = 0;
							app.map_rewrite_flg = 1;
						}
					}
					else
					{
						n = 0;
						if ( cw == '(' )
						{
							app.str_num_idx = a + 2;
							n = str_num_get( app, menustr, app.str_num_idx, ",)" );
							a = app.str_num_idx - 1;
						}
						if ( app.scr_hensu[290] != 0 || app.scr_hensu[291] != n )	//	視点固定値が条件と違ったら
						{
							v2_scr_cnt_set( app, 0 );
							v2_scr_data_set( app, 0, n, 0, 0, (short)( ( screen_width + 59 ) / 60 ), (short)( ( screen_height + 59 ) / 60 ) );
							char_view_change( app, n );
							app.map_rewrite_flg = 1;
						}
					}
					break;
				case 'e':
					// Any 'e' code makes the method return 1.
					ret = 1;
					cw = ms[a];
					if ( cw == '(' )
					{
						app.str_num_idx = a + 1;
						m = str_num_get( app, menustr, app.str_num_idx, ",)" );
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						k = str_num_get( app, menustr, app.str_num_idx, ",)" );
						l = str_num_get( app, menustr, app.str_num_idx, ",)" );
						q = str_num_get( app, menustr, app.str_num_idx, ",)" );
						a = app.str_num_idx - 1;
						if ( n == -1 )
						{
							n = app.scr_hensu[265];
						}
						if ( k == -1 )
						{
							k = app.scr_hensu[266];
						}
						// Effect lock: m of 9999 releases lock slot q (1-based), killing its
						// effect and stopping the background shake; otherwise a positive q stores
						// the current battle effect in slot q-1.
						if ( put_cnt >= 0xFFFE && ( app.tefe_set_flg & 1 << app.tefe_set_cnt ) == 0 )
						{
							if ( m == 9999 )
							{
								if ( app.tefe_lock_tbl[q - 1] >= 0 )
								{
									efe_kill( app.tefe_lock_tbl[q - 1] );
									shared_data.back_shake = 0;					//	背景震え
									app.tefe_lock_tbl[q - 1] = -1;
									app.tefe_lock_cnt--;
								}
							}
							else if ( q > 0 )
							{
								app.tefe_lock_tbl[q - 1] = app.battle_efe_idx;		//	現在のエフェクト番号を記録
								app.tefe_lock_cnt++;
							}
							app.tefe_set_flg |= 1 << ( app.tefe_set_cnt & KEY_DIR_19 );
							app.tefe_set_cnt++;
						}
					}
					break;
				case 't':
					//	ワープ
					app.str_num_idx = a + 1;
					// Warp "%t(...)". The defaults are map 207, the player's current tile and
					// facing.
					sel = 207;
					nx = app.gchr_x[app.plyIdx] / 60;
					ny = app.gchr_y[app.plyIdx] / 60;
					ofx = ofy = 0;
					dir = app.gchr_muki[app.plyIdx];
					app.str_end_cod = '\0';
					while ( app.str_end_cod != ')' )
					{
						// Each token is read one character at a time until ')'. R, U, L and D set
						// facing 0 to 3 and consume the following separator.
						app.str_end_cod = ms[app.str_num_idx];
						app.str_num_idx++;
						switch ( app.str_end_cod )
						{
						case '0':
							cw = ms[app.str_num_idx];
							// A token starting with '0' is read as a number from that '0', and it
							// is taken as the map only when the next character is 'x'.
							tmp = str_num_get( app, menustr, app.str_num_idx - 1, ",)" );
							if ( cw == 'x' )		//	マップ指定
							{
								sel = tmp;
							}
							break;
						case 'X':
							nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
							// Fractions are scaled to a 60-pixel tile; if str_num_dec is 5 and
							// str_num_car is 10, "X3.5" gives 3*60+30 = 210.
							ofx = app.str_num_dec * 60 / app.str_num_car;
							break;
						case 'Y':
							ny = str_num_get( app, menustr, app.str_num_idx, ",)" );
							ofy = app.str_num_dec * 60 / app.str_num_car;
							break;
						case 'R':
							dir = 0;
							app.str_end_cod = ms[app.str_num_idx];
							app.str_num_idx++;
							break;
						case 'U':
							dir = 1;
							app.str_end_cod = ms[app.str_num_idx];
							app.str_num_idx++;
							break;
						case 'L':
							dir = 2;
							app.str_end_cod = ms[app.str_num_idx];
							app.str_num_idx++;
							break;
						case 'D':
							dir = 3;
							app.str_end_cod = ms[app.str_num_idx];
							app.str_num_idx++;
							break;
						}
					}
					a = app.str_num_idx - 1;
					if ( put_cnt >= 0xFFFE && app.mes_worp_flg == 0 )
					{
						app.worpPosX = nx * 60 + ofx;
						app.worpPosY = ny * 60 + ofy;
						app.worpMuki = (sbyte)dir;
						app.worpMap = sel;
						app.worpFlg = 2;
						app.mes_worp_flg = 1;

						// While the escape flag is 1, the destination comes from map_escape_tbl
						// for the area in scr_hensu[260], and the flag then becomes 2.
						if ( app.scr_flg[KEY_DIR_ANA_ALL4] == 1 )
						{
							// A first entry of 9999 points to a range in map_escape_ex_tbl,
							// starting at column 1 with the length in column 2. The chosen entry
							// is the one whose index plus 1 equals scr_hensu[268]; with no match
							// the player stays in place.
							if ( map_escape_tbl[app.scr_hensu[260]][0] == 9999 )
							{
								work = map_escape_tbl[app.scr_hensu[260]][1];
								for ( j = 0; j < map_escape_tbl[app.scr_hensu[260]][2]; j++ )
								{
									if ( map_escape_ex_idx_tbl[work + j] + 1 == app.scr_hensu[268] )
										break;
								}
								if ( j < map_escape_tbl[app.scr_hensu[260]][2] )
								{
									// Map numbers are stored shifted left by 2 in worpMap, so map
									// 7 becomes 28.
									app.worpMap = map_escape_ex_tbl[work + j][0] << 2;
									app.worpPosX = map_escape_ex_tbl[work + j][1] * 60;
									app.worpPosY = map_escape_ex_tbl[work + j][2] * 60;
									if ( map_escape_ex_tbl[work + j][3] >= 0 )
									{
										// A nonnegative fourth column changes the current area,
										// and areas 1 to 10 are also copied to scr_hensu[1114].
										app.scr_hensu[260] = map_escape_ex_tbl[work + j][3];
										if ( app.scr_hensu[260] <= 10 && app.scr_hensu[260] != 0 )
										{
											app.scr_hensu[1114] = app.scr_hensu[260];
										}
									}
								}
								else
								{
									app.worpPosX = app.gchr_x[app.plyIdx];
									app.worpPosY = app.gchr_y[app.plyIdx];
									app.worpMuki = app.gchr_muki[app.plyIdx];
									app.worpMap = app.scr_hensu[299] << 2;
								}
							}
							else
							{
								app.worpMap = map_escape_tbl[app.scr_hensu[260]][0] << 2;
								app.worpPosX = map_escape_tbl[app.scr_hensu[260]][1] * 60;
								app.worpPosY = map_escape_tbl[app.scr_hensu[260]][2] * 60;
								if ( map_escape_tbl[app.scr_hensu[260]][3] >= 0 )
								{
									app.scr_hensu[260] = map_escape_tbl[app.scr_hensu[260]][3];
									if ( app.scr_hensu[260] <= 10 && app.scr_hensu[260] != 0 )
									{
										app.scr_hensu[1114] = app.scr_hensu[260];
									}
								}
							}
							app.scr_flg[KEY_DIR_ANA_ALL4] = 2;
						}
						else if ( app.scr_flg[62] != 0 )
						{
							// Otherwise, when flag 62 is set, the position and facing come from
							// entries 265 to 267 and the escape flag becomes 3.
							app.worpPosX = app.scr_hensu[265];
							app.worpPosY = app.scr_hensu[266];
							app.worpMuki = (sbyte)app.scr_hensu[267];
							app.scr_flg[KEY_DIR_ANA_ALL4] = 3;
						}

						// Any value other than 9999 in entry 275 also triggers that event.
						if ( app.scr_hensu[275] != 9999 )
						{
							flg_eve_sys_set( app, app.scr_hensu[275] );	//	指定イベントに跳ぶ
						}
					}
					break;
				case 'm':
				{
					// 移動命令	"%m(-1,0)+(G1,1)+(G2,1)"
					int btlIdx = 0;
					int[] w2 = new int[2];
					int aftEve = 0;
					int pcFlg = 0;
					int cmdCnt = 0;
					int lopFlg, actFlg, pos, r1, s1, s2;
					bool lop, roop;
					app.str_num_idx = a;
					lopFlg = actFlg = pos = 0;
					// Move command: the number before the first '(' selects the mover. Below 150
					// it is a field character, 200/201 is the view, 210 to 219 are battle order
					// slots and 220 to 223 are battle characters by index.
					sel = str_num_get( app, menustr, app.str_num_idx, "(" );
					lop = true;
					while ( lop )
					{
						// The first step starts from the mover's current position and speed; each
						// later step inherits the previous step's position and speed.
						if ( pos == 0 )
						{
							if ( sel >= 210 && sel <= 223 )
							{
								if ( sel < 220 )
								{
									btlIdx = btl_narabi_idx_get( app, sel - 210 );
								}
								else
								{
									btlIdx = sel - 220;
								}
								app.wk_move_pos_x[pos] = app.btl_chr_cen_x[btlIdx];
								app.wk_move_pos_y[pos] = app.btl_chr_cen_y[btlIdx];
								app.wk_move_spd[pos] = 8;
							}
							else if ( sel == 200 || sel == 201 )
							{	//	視点の位置指定
								// The view also jumps to the first split-view scroll position
								// before moving.
								app.view_x = app.view_object_x = app.wk_move_pos_x[pos] = (short)app.v2_scr_x[0];
								app.view_y = app.view_object_y = app.wk_move_pos_y[pos] = (short)app.v2_scr_y[0];
								app.wk_move_spd[pos] = KEY_DIR_3;
							}
							else
							{	//	キャラ位置から
								app.wk_move_pos_x[pos] = app.gchr_x[sel];
								app.wk_move_pos_y[pos] = app.gchr_y[sel];
								app.wk_move_spd[pos] = app.gchr_bas_spd[sel];
							}
						}
						else
						{
							app.wk_move_pos_x[pos] = app.wk_move_pos_x[pos - 1];
							app.wk_move_pos_y[pos] = app.wk_move_pos_y[pos - 1];
							app.wk_move_spd[pos] = app.wk_move_spd[pos - 1];
						}
						// Resets every per-step field. Facing 127 and alpha and blend values of -1
						// appear to leave those unchanged; sound parameter 99 is the value a '*M'
						// token would replace.
						app.wk_move_muki[pos] = 127;
						app.wk_move_ang[pos] = 0;
						app.wk_move_wait[pos] = 0;
						app.wk_move_jmp[pos] = 0;
						app.wk_move_flg_set[pos] = app.wk_move_flg_clr[pos] = 0;
						app.wk_move_pyon_cnt[pos] = 0;
						app.wk_move_pyon_rot[pos] = 0;
						app.wk_move_pyon_rot_frame[pos] = 0;
						app.wk_move_draw_ofx[pos] = 0;
						app.wk_move_draw_ofy[pos] = 0;
						app.wk_move_ang_cnt[pos] = 0;
						app.wk_move_pru_cnt[pos] = 0;
						app.wk_move_efe_para[pos][0] = 0;
						app.wk_move_snd_para[pos][0] = 99;
						app.wk_move_alpha[pos] = -1;
						app.wk_move_alpha_time[pos] = 0;
						app.wk_move_blend_add[pos] = -1;
						app.wk_move_blend_add_cnt[pos] = 0;
						app.wk_move_blend_add_time[pos] = 0;
						app.wk_move_pos_z[pos] = 0;
						app.wk_move_zspd[pos] = 1;
						for ( r1 = 0; r1 < 1; r1++ )
						{
							app.wk_move_fset_para[pos][r1][0] = -1;
							app.wk_move_hset_para[pos][r1][0] = -1;
						}
						for ( r1 = 0; r1 < 2; r1++ )
							w2[r1] = 0;
						for ( r1 = 0; r1 < 1; r1++ )
							app.wk_move_cmd_para[pos][r1][0] = 0;
						cmdCnt = 0;
						app.wk_move_ptn_num[pos] = -1;
						// After a PC token the next step starts at 0,0 with the jump flag. That
						// step's tokens are read only if the character after PC was not ')'.
						if ( pcFlg != 0 )
						{
							pcFlg = 0;
							app.wk_move_pos_x[pos] = 0;
							app.wk_move_pos_y[pos] = 0;
							app.wk_move_jmp[pos] = 1;
						}
						else
						{
							app.str_end_cod = '\0';
						}
						while ( app.str_end_cod != ')' )
						{
							cw = ms[app.str_num_idx];
							app.str_num_idx++;
							switch ( cw )
							{
							// "VR", "VU", "VL" and "VD" place the step just outside the visible
							// screen on that side, plus a tile count and a fraction.
							case 'V':
								cw = ms[app.str_num_idx];
								app.str_num_idx++;
								m = str_num_get( app, menustr, app.str_num_idx, ",)" );
								switch ( cw )
								{	//	画面外
								case 'R':
									app.wk_move_pos_x[pos] = (short)( app.scr_x + app.scr_put_dot_size_x );
									app.wk_move_pos_x[pos] += (short)( m * 60 );
									app.wk_move_pos_x[pos] += (short)( app.str_num_dec * 60 / app.str_num_car );
									break;
								case 'U':
									app.wk_move_pos_y[pos] = (short)( app.scr_y - 60 );
									app.wk_move_pos_y[pos] -= (short)( m * 60 );
									app.wk_move_pos_y[pos] -= (short)( app.str_num_dec * 60 / app.str_num_car );
									break;
								case 'L':
									app.wk_move_pos_x[pos] = (short)( app.scr_x - 60 );
									app.wk_move_pos_x[pos] -= (short)( m * 60 );
									app.wk_move_pos_x[pos] -= (short)( app.str_num_dec * 60 / app.str_num_car );
									break;
								case 'D':
									app.wk_move_pos_y[pos] = (short)( app.scr_y + app.scr_put_dot_size_y );
									app.wk_move_pos_y[pos] += (short)( m * 60 );
									app.wk_move_pos_y[pos] += (short)( app.str_num_dec * 60 / app.str_num_car );
									break;
								}
								break;
							// G sets an angle code 0 to 3 (U, R, D, L) or 4 to 7 with GM; an
							// optional count follows, otherwise the separator is consumed.
							case 'G':
								cw = ms[app.str_num_idx];
								app.str_num_idx++;
								switch ( cw )
								{
								case 'R':
									app.wk_move_ang[pos] = 1;
									break;
								case 'U':
									app.wk_move_ang[pos] = 0;
									break;
								case 'L':
									app.wk_move_ang[pos] = 3;
									break;
								case 'D':
									app.wk_move_ang[pos] = 2;
									break;
								case 'M':
									cw = ms[app.str_num_idx];
									app.str_num_idx++;
									switch ( cw )
									{
									case 'R':
										app.wk_move_ang[pos] = 5;
										break;
									case 'U':
										app.wk_move_ang[pos] = 4;
										break;
									case 'L':
										app.wk_move_ang[pos] = 7;
										break;
									case 'D':
										app.wk_move_ang[pos] = 6;
										break;
									}
									break;
								}
								if ( ms[app.str_num_idx] != ',' && ms[app.str_num_idx] != ')' )
								{
									app.wk_move_ang_cnt[pos] = (sbyte)str_num_get( app, menustr, app.str_num_idx, ",)" );
								}
								else
								{
									app.str_end_cod = ms[app.str_num_idx];
									app.str_num_idx++;
								}
								break;
							case 'X':
								nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
								// For battle movers X and Y are raw pixel values; otherwise they
								// are tile numbers times 60 plus a fraction. 255 means the
								// player's position, or the battle character's centre.
								if ( sel >= 210 && sel <= 223 )
								{
									if ( nx != 255 )
										app.wk_move_pos_x[pos] = (short)nx;
									else
										app.wk_move_pos_x[pos] = app.btl_chr_cen_x[btlIdx];
								}
								else if ( nx != 255 )
								{
									app.wk_move_pos_x[pos] = (short)( nx * 60 );
									app.wk_move_pos_x[pos] += (short)( app.str_num_dec * 60 / app.str_num_car );
								}
								else
								{
									app.wk_move_pos_x[pos] = app.gchr_x[app.plyIdx];
								}
								break;
							case 'Y':
								ny = str_num_get( app, menustr, app.str_num_idx, ",)" );
								if ( sel >= 210 && sel <= 223 )
								{
									if ( ny != 255 )
										app.wk_move_pos_y[pos] = (short)ny;
									else
										app.wk_move_pos_y[pos] = app.btl_chr_cen_y[btlIdx];
								}
								else if ( ny != 255 )
								{
									app.wk_move_pos_y[pos] = (short)( ny * 60 );
									app.wk_move_pos_y[pos] += (short)( app.str_num_dec * 60 / app.str_num_car );
								}
								else
								{
									app.wk_move_pos_y[pos] = app.gchr_y[app.plyIdx];
								}
								break;
							// Sets this step's speed.
							case 'S':
								app.wk_move_spd[pos] = (short)str_num_get( app, menustr, app.str_num_idx, ",)" );
								break;
							// Sets this step's wait time.
							case 'W':
								app.wk_move_wait[pos] = (short)str_num_get( app, menustr, app.str_num_idx, ",)" );
								break;
							case 'R':
								if ( ms[app.str_num_idx] != ',' && ms[app.str_num_idx] != ')' )
								{
									// With a number, R, U, L and D move relatively by tiles after
									// applying view_in_hosei_get. Without one they only set facing
									// 0 to 3 and consume the separator.
									app.wk_move_pos_x[pos] += view_in_hosei_get( app, app.wk_move_pos_x[pos], 0 );
									nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
									app.wk_move_pos_x[pos] += (short)( nx * 60 );
									app.wk_move_pos_x[pos] += (short)( app.str_num_dec * 60 / app.str_num_car );
								}
								else
								{
									app.wk_move_muki[pos] = 0;
									app.str_end_cod = ms[app.str_num_idx];
									app.str_num_idx++;
								}
								break;
							case 'U':
								if ( ms[app.str_num_idx] != ',' && ms[app.str_num_idx] != ')' )
								{
									app.wk_move_pos_y[pos] -= view_in_hosei_get( app, app.wk_move_pos_y[pos], 1 );
									ny = str_num_get( app, menustr, app.str_num_idx, ",)" );
									app.wk_move_pos_y[pos] -= (short)( ny * 60 );
									app.wk_move_pos_y[pos] -= (short)( app.str_num_dec * 60 / app.str_num_car );
								}
								else
								{
									app.wk_move_muki[pos] = 1;
									app.str_end_cod = ms[app.str_num_idx];
									app.str_num_idx++;
								}
								break;
							case 'L':
								if ( ms[app.str_num_idx] != ',' && ms[app.str_num_idx] != ')' )
								{
									app.wk_move_pos_x[pos] -= view_in_hosei_get( app, app.wk_move_pos_x[pos], 2 );
									nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
									app.wk_move_pos_x[pos] -= (short)( nx * 60 );
									app.wk_move_pos_x[pos] -= (short)( app.str_num_dec * 60 / app.str_num_car );
								}
								else
								{
									app.wk_move_muki[pos] = 2;
									app.str_end_cod = ms[app.str_num_idx];
									app.str_num_idx++;
								}
								break;
							case 'D':
								if ( ms[app.str_num_idx] != ',' && ms[app.str_num_idx] != ')' )
								{
									app.wk_move_pos_y[pos] += view_in_hosei_get( app, app.wk_move_pos_y[pos], 3 );
									ny = str_num_get( app, menustr, app.str_num_idx, ",)" );
									app.wk_move_pos_y[pos] += (short)( ny * 60 );
									app.wk_move_pos_y[pos] += (short)( app.str_num_dec * 60 / app.str_num_car );
								}
								else
								{
									app.wk_move_muki[pos] = 3;
									app.str_end_cod = ms[app.str_num_idx];
									app.str_num_idx++;
								}
								break;
							// Places the step at the coordinates and facing stored in entries
							// 1111, 1112 and 316 with the jump flag, and sets quick_save_flg to 2.
							case 'F':
								app.wk_move_pos_x[pos] = app.scr_hensu[1111];
								app.wk_move_pos_y[pos] = app.scr_hensu[1112];
								app.wk_move_muki[pos] = (sbyte)app.scr_hensu[316];
								app.wk_move_jmp[pos] = 1;
								app.str_end_cod = ms[app.str_num_idx];
								app.str_num_idx++;
								app.quick_save_flg = 2;
								break;
							// Jump flag without a new position; it also sets quick_save_flg to 2.
							case 'J':
								app.wk_move_jmp[pos] = 1;
								app.str_end_cod = ms[app.str_num_idx];
								app.str_num_idx++;
								app.quick_save_flg = 2;
								break;
							// T, Q, C and H take 1 to set or any other number to clear the bits
							// SYS_KEY_BUTTON_ON, USER_KEY_BUTTON_MAX, KEY_DIR_20 and 0x40000000 in
							// the set and clear masks.
							case 'T':
								nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
								if ( nx == 1 )
								{
									app.wk_move_flg_set[pos] |= SYS_KEY_BUTTON_ON;
								}
								else
								{
									app.wk_move_flg_clr[pos] |= SYS_KEY_BUTTON_ON;
								}
								break;
							case 'P':
								sub = ms[app.str_num_idx];
								// PT sets a pattern number, PR a count stored in pru_cnt, and a
								// bare P a count stored in pyon_cnt.
								if ( sub == 'T' )
								{
									app.str_num_idx++;
									app.wk_move_ptn_num[pos] = (short)str_num_get( app, menustr, app.str_num_idx, ",)" );
								}
								else if ( sub == 'C' )
								{
									pcFlg = 1;
									// PCN keeps the current position; PC without N moves the step
									// to the player. PO jumps straight to the player and ends the
									// step's token list.
									if ( ms[app.str_num_idx + 1] == 'N' )
									{
										app.str_num_idx++;
									}
									else
									{
										app.wk_move_pos_x[pos] = app.gchr_x[app.plyIdx];
										app.wk_move_pos_y[pos] = app.gchr_y[app.plyIdx];
									}
									app.str_num_idx++;
									app.str_end_cod = ms[app.str_num_idx];
									app.str_num_idx++;
								}
								else if ( sub == 'O' )
								{
									app.wk_move_pos_x[pos] = app.gchr_x[app.plyIdx];
									app.wk_move_pos_y[pos] = app.gchr_y[app.plyIdx];
									app.wk_move_jmp[pos] = 1;
									app.str_num_idx++;
									app.str_end_cod = ms[app.str_num_idx];
									app.str_num_idx++;
								}
								else if ( sub == 'R' )
								{
									app.str_num_idx++;
									app.wk_move_pru_cnt[pos] = (sbyte)str_num_get( app, menustr, app.str_num_idx, ",)" );
								}
								else
								{
									app.wk_move_pyon_cnt[pos] = (sbyte)str_num_get( app, menustr, app.str_num_idx, ",)" );
								}
								break;
							case 'K':
								app.wk_move_pyon_rot[pos] = (sbyte)str_num_get( app, menustr, app.str_num_idx, ",)" );
								break;
							case 'k':
								app.wk_move_pyon_rot_frame[pos] = (sbyte)str_num_get( app, menustr, app.str_num_idx, ",)" );
								break;
							case 'Q':
								nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
								if ( nx == 1 )
								{
									app.wk_move_flg_set[pos] |= USER_KEY_BUTTON_MAX;
								}
								else
								{
									app.wk_move_flg_clr[pos] |= USER_KEY_BUTTON_MAX;
								}
								break;
							case 'C':
								nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
								if ( nx == 1 )
								{
									app.wk_move_flg_set[pos] |= KEY_DIR_20;
								}
								else
								{
									app.wk_move_flg_clr[pos] |= KEY_DIR_20;
								}
								break;
							// AL sets alpha (0..100) and AS its time. AAN, AAC and AAS set the
							// additive blend amount (0..100), count and time; negatives become 0.
							case 'A':
								sub = ms[app.str_num_idx];
								if ( sub == 'L' )
								{
									app.str_num_idx++;
									nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
									if ( nx > 100 )
									{
										nx = 100;
									}
									else if ( nx < 0 )
									{
										nx = 0;
									}
									app.wk_move_alpha[pos] = (sbyte)nx;
								}
								else if ( sub == 'S' )
								{
									app.str_num_idx++;
									nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
									if ( nx < 0 )
									{
										nx = 0;
									}
									app.wk_move_alpha_time[pos] = (sbyte)nx;
								}
								else if ( sub == 'A' )
								{
									app.str_num_idx++;
									sub = ms[app.str_num_idx];
									if ( sub == 'N' )
									{
										app.str_num_idx++;
										nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
										if ( nx > 100 )
										{
											nx = 100;
										}
										else if ( nx < 0 )
										{
											nx = 0;
										}
										app.wk_move_blend_add[pos] = (sbyte)nx;
									}
									else if ( sub == 'C' )
									{
										app.str_num_idx++;
										nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
										if ( nx < 0 )
										{
											nx = 0;
										}
										app.wk_move_blend_add_cnt[pos] = (sbyte)nx;
									}
									else if ( sub == 'S' )
									{
										app.str_num_idx++;
										nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
										if ( nx < 0 )
										{
											nx = 0;
										}
										app.wk_move_blend_add_time[pos] = (sbyte)nx;
									}
								}
								break;
							case 'H':
								nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
								if ( nx == 1 )
								{
									app.wk_move_flg_set[pos] |= 0x40000000;
								}
								else
								{
									app.wk_move_flg_clr[pos] |= 0x40000000;
								}
								break;
							// Sub-parameters: '*E' fills effect data, '*D'/'*U'/'*F' and '*H' fill
							// numbered slots counted in w2, and '*V' stores a command with its
							// value.
							case '*':
								cw = ms[app.str_num_idx];
								app.str_num_idx++;
								switch ( cw )
								{
								case 'E':
									scr_eve_move_para_set( app, menustr, ms, cw, pos, 0, 5 );
									break;
								case 'M':
									nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
									// A sound value splits into hundreds and remainder, so 312
									// gives 3 and 12.
									app.wk_move_snd_para[pos][0] = (sbyte)( nx / 100 & 255 );
									app.wk_move_snd_para[pos][1] = (sbyte)( nx % 100 & 255 );
									break;
								case 'D':
								case 'U':
									scr_eve_move_para_set( app, menustr, ms, cw, pos, w2[0], 1 );
									w2[0]++;
									break;
								case 'F':
									scr_eve_move_para_set( app, menustr, ms, cw, pos, w2[0], 2 );
									w2[0]++;
									break;
								case 'H':
									scr_eve_move_para_set( app, menustr, ms, cw, pos, w2[1], 2 );
									w2[1]++;
									break;
								case 'V':
									nx = str_num_get( app, menustr, app.str_num_idx, ",)" );
									app.wk_move_cmd_para[pos][cmdCnt][0] = (short)cw;
									app.wk_move_cmd_para[pos][cmdCnt][1] = (short)nx;
									cmdCnt++;
									break;
								}
								break;
							case 'O':
								app.wk_move_draw_ofx[pos] = (sbyte)str_num_get( app, menustr, app.str_num_idx, ",)" );
								break;
							case 'o':
								app.wk_move_draw_ofy[pos] = (sbyte)str_num_get( app, menustr, app.str_num_idx, ",)" );
								break;
							case 'z':
								sub = ms[app.str_num_idx];
								app.str_num_idx++;
								if ( sub == 'a' )
								{
									// z position and z speed are fixed point shifted by KEY_DIR_0,
									// with the fraction scaled the same way.
									app.wk_move_pos_z[pos] = str_num_get( app, menustr, app.str_num_idx, ",)" ) << KEY_DIR_0;
									app.wk_move_pos_z[pos] += ( app.str_num_dec << KEY_DIR_0 ) / app.str_num_car;
								}
								else if ( sub == 's' )
								{
									app.wk_move_zspd[pos] = str_num_get( app, menustr, app.str_num_idx, ",)" ) << KEY_DIR_0;
									app.wk_move_zspd[pos] += ( app.str_num_dec << KEY_DIR_0 ) / app.str_num_car;
								}
								break;
							}
						}
						// A field character that must move but has speed 0 gets speed KEY_DIR_0.
						if ( sel < 150 )
						{
							if ( app.wk_move_pos_x[pos] != app.gchr_x[sel] || app.wk_move_pos_y[pos] != app.gchr_y[sel] )
							{
								if ( app.wk_move_spd[pos] == 0 )
								{
									app.wk_move_spd[pos] = KEY_DIR_0;
								}
							}
						}
						pos++;
						roop = true;
						// After each step, "+(" starts another step. "+E", "+A" and "+L" skip four
						// characters and set the after-event, action or loop flags. Anything else,
						// or the end of the string, ends the command.
						while ( roop )
						{
							if ( pcFlg != 0 )
							{
								roop = false;
							}
							else if ( app.str_num_idx >= nlen )
							{
								lop = roop = false;
							}
							else
							{
								cw = ms[app.str_num_idx];
								if ( cw == '+' )
								{
									cw = ms[app.str_num_idx + 1];
									switch ( cw )
									{
									case '(':
										app.str_num_idx += 2;
										roop = false;
										break;
									case 'E':
										aftEve = 1;
										app.str_num_idx += 4;
										actFlg = 1;
										break;
									case 'A':
										app.str_num_idx += 4;
										actFlg = 1;
										break;
									case 'L':
										app.str_num_idx += 4;
										lopFlg = 1;
										break;
									}
								}
								else
								{
									lop = roop = false;
								}
							}
						}
					}
					a = app.str_num_idx - 1;
					if ( put_cnt >= 0xFFFE )
					{
						// On a side-effect pass the steps are copied from the wk_move_ work arrays
						// into the mover's slot from move_chr_make_idx_get; a negative slot drops
						// the command.
						tmp = move_chr_make_idx_get( app, sel );
						if ( tmp >= 0 )
						{
							if ( aftEve != 0 )
							{
								app.move_aft_eve = sel;
							}
							app.move_act_flg |= actFlg;
							app.move_lop_flg[tmp] = lopFlg;
							if ( lopFlg != 0 )
							{
								app.move_lop_chr = sel;
							}
							app.move_wait_time[tmp] = 0;
							app.move_pos_idx[tmp] = 0;
							app.move_pos_cnt[tmp] = pos;
							// Field characters keep their current speed for later; a view mover
							// sets the view lock flag that VLOCK toggles.
							if ( sel < 150 )
							{
								app.move_chr_spd_mem[tmp] = app.gchr_spd[sel];
							}
							else if ( sel == 200 || sel == 201 )
							{
								app.scr_flg[KEY_DIR_1] = 1;
							}
							// Copies every step's fields, including the fixed-size effect, sound,
							// flag, variable and command parameter blocks.
							for ( j = 0; j < pos; j++ )
							{	//	移動命令登録
								app.move_pos_x[tmp][j] = app.wk_move_pos_x[j];
								app.move_pos_y[tmp][j] = app.wk_move_pos_y[j];
								app.move_spd[tmp][j] = app.wk_move_spd[j];
								app.move_ang[tmp][j] = app.wk_move_ang[j];
								app.move_ang_cnt[tmp][j] = app.wk_move_ang_cnt[j];
								app.move_muki[tmp][j] = app.wk_move_muki[j];
								app.move_wait[tmp][j] = app.wk_move_wait[j];
								app.move_jmp[tmp][j] = app.wk_move_jmp[j];
								app.move_flg_set[tmp][j] = app.wk_move_flg_set[j];
								app.move_flg_clr[tmp][j] = app.wk_move_flg_clr[j];
								app.move_pyon_cnt[tmp][j] = app.wk_move_pyon_cnt[j];
								app.move_pyon_rot[tmp][j] = app.wk_move_pyon_rot[j];
								app.move_pyon_rot_frame[tmp][j] = app.wk_move_pyon_rot_frame[j];
								app.move_draw_ofx[tmp][j] = app.wk_move_draw_ofx[j];
								app.move_draw_ofy[tmp][j] = app.wk_move_draw_ofy[j];
								app.move_pru_cnt[tmp][j] = app.wk_move_pru_cnt[j];
								app.move_ptn_num[tmp][j] = app.wk_move_ptn_num[j];
								app.move_alpha[tmp][j] = app.wk_move_alpha[j];
								app.move_alpha_time[tmp][j] = app.wk_move_alpha_time[j];
								app.move_blend_add[tmp][j] = app.wk_move_blend_add[j];
								app.move_blend_add_cnt[tmp][j] = app.wk_move_blend_add_cnt[j];
								app.move_blend_add_time[tmp][j] = app.wk_move_blend_add_time[j];
								app.move_pos_z[tmp][j] = app.wk_move_pos_z[j];
								app.move_zspd[tmp][j] = app.wk_move_zspd[j];
								for ( s1 = 0; s1 < 7; s1++ )
									app.move_efe_para[tmp][j][s1] = app.wk_move_efe_para[j][s1];
								for ( s1 = 0; s1 < 2; s1++ )
									app.move_snd_para[tmp][j][s1] = app.wk_move_snd_para[j][s1];
								for ( s2 = 0; s2 < 1; s2++ )
								{
									for ( s1 = 0; s1 < 2; s1++ )
										app.move_fset_para[tmp][j][s2][s1] = app.wk_move_fset_para[j][s2][s1];
									for ( s1 = 0; s1 < 2; s1++ )
										app.move_hset_para[tmp][j][s2][s1] = app.wk_move_hset_para[j][s2][s1];
								}
								for ( s2 = 0; s2 < 1; s2++ )
								{
									for ( s1 = 0; s1 < 2; s1++ )
										app.move_cmd_para[tmp][j][s2][s1] = app.wk_move_cmd_para[j][s2][s1];
								}
							}
						}
					}
					break;
				}
				case 'y':
					cw = ms[a];
					if ( cw == '(' )
					{
						// Money via hen_gold_add, applied once per message.
						app.str_num_idx = a + 1;
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						a = app.str_num_idx - 1;
						if ( put_cnt >= 0xFFFE && app.mes_gold_flg == 0 )
						{
							hen_gold_add( app, n );
							app.mes_gold_flg = 1;
						}
					}
					break;
				case 'T':
					//	上部メッセージ登録
					ret = 1;
					cw = ms[a];
					if ( cw == '(' )
					{
						app.str_num_idx = a + 1;
						m = str_num_get( app, menustr, app.str_num_idx, ",)" );
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						k = str_num_get( app, menustr, app.str_num_idx, ",)" );
						l = str_num_get( app, menustr, app.str_num_idx, ",)" );
						q = str_num_get( app, menustr, app.str_num_idx, ",)" );
						w = str_num_get( app, menustr, app.str_num_idx, ",)" );
						z = str_num_get( app, menustr, app.str_num_idx, ",)" );
						a = app.str_num_idx - 1;
						// Registers a top message in a free slot from get_top_msg_idx. Field 2
						// stores the slot's own index and fields 6 and 7 both get the last number;
						// the key idle timers are reset.
						if ( put_cnt >= 0xFFFE && ( app.top_msg_set_flg & 1 << app.top_msg_set_cnt ) == 0 )
						{
							tmp = get_top_msg_idx( app );
							if ( tmp >= 0 )
							{
								app.top_msg_tbl[tmp][0] = (short)m;
								app.top_msg_tbl[tmp][1] = (short)n;
								app.top_msg_tbl[tmp][2] = (short)tmp;
								app.top_msg_tbl[tmp][3] = (short)l;
								app.top_msg_tbl[tmp][4] = (short)q;
								app.top_msg_tbl[tmp][5] = (short)w;
								app.top_msg_tbl[tmp][6] = app.top_msg_tbl[tmp][7] = (short)z;
								app.top_msg_tbl_cnt++;
								app.top_msg_set_flg |= 1 << ( app.top_msg_set_cnt & KEY_DIR_19 );
								app.top_msg_set_cnt++;
								app.key_zero_cnt_time = 0;
								app.not_key_zero_cnt_time = 200;
							}
						}
					}
					break;
				case 'd':
					// Sets gamPha to 5 on every pass that reaches this code, drawing or not.
					app.gamPha = 5;
					break;
				case 'O':
					cw = ms[a];
					if ( cw == '(' )
					{
						app.str_num_idx = a + 1;
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						// Font changes are applied only on drawing passes.
						if ( put_cnt != 0xFFFE )
						{
							setFont( 0, n );
						}
						a = app.str_num_idx - 1;
					}
					break;
				case 'p':
					//	表示位置指定
					cw = ms[a];
					if ( cw == '(' )
					{
						app.str_num_idx = a + 1;
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						m = str_num_get( app, menustr, app.str_num_idx, ",)" );
						if ( put_cnt >= 0xFFFE )
						{
							// Sets the message position: x becomes n and y becomes 456 plus
							// screen_ofy plus m, only on side-effect passes.
							app.scr_msg_user_x = n;
							app.scr_msg_user_y = m;
							x = 0 + n;
							y = 456 + screen_ofy + m;
						}
						a = app.str_num_idx - 1;
					}
					break;
				case 'o':
					cw = ms[a];
					if ( cw == '(' )
					{	//	ボイス
						app.str_num_idx = a + 1;
						n = str_num_get( app, menustr, app.str_num_idx, ",)" );
						// Requests voice n from the "evoi" set once per message.
						if ( put_cnt >= 0xFFFE && app.scr_voice_req_flg == 0 )
						{
							voice_req_trans( "evoi", n );
							app.scr_voice_req_flg = 1;
						}
						a = app.str_num_idx - 1;
					}
					break;
				}
				break;
			default:
				// Plain characters are only buffered here and drawn by the flush below or at the
				// end.
				bg += chr;
				lv++;
				break;
			}
			// Flushes after each character when per-character mode is on, or during a typewriter
			// pass, but never while a centred line is pending.
			if ( ( put_flg > 0 && center == 0 ) || ( put_cnt < 0xFFFE && center == 0 ) )
			{
				if ( put_cnt != 0xFFFE && bg.Length > 0 )
				{
					// Typewriter limit: with put_cnt 3 and "ABCD", A, B and C are drawn and the
					// loop stops right after C. A character beyond the limit is dropped and the
					// loop stops.
					if ( put_cnt == 0xFFFF || lv <= put_cnt )
					{
						kbg += bg;
						code_string_draw( app, bg, x, y + mh, type, center, attr );
						x += get_str_width( bg );
						bg = string.Empty;
						if ( put_cnt != 0xFFFF && lv == put_cnt )
						{
							break;
						}
					}
					else if ( lv > put_cnt )
					{
						bg = string.Empty;
						break;
					}
				}
			}
		}

		// Draws any text still pending, such as a centred line or text after the last code.
		if ( put_cnt != 0xFFFE && bg.Length > 0 )
		{
			code_string_draw( app, bg, x, y + mh, type, center, attr );
		}
		// An 'E', 'e' or 'T' code takes priority over the end-of-string result.
		if ( ret != 0 )
		{
			return ret;
		}
		if ( a >= nlen )
		{	//	文字列の終わりまで処理した
			return -1;
		}
		return 0;
	}
}
