/*
 * Maps touch points onto registered rectangular virtual buttons and turns device tilt readings
 * into direction key bits. sys_key_req_sub registers or clears button rectangles in
 * sys_button_key. The sys_key_button_on, sys_key_button_move and sys_key_button_off handlers
 * hit-test a touch against those rectangles, track which button each touch slot holds, set bits in
 * the on/off key buffers and forward ON, MOVE or OFF events to a per-button handler chosen by
 * sys_key_proc. The tilt half first calibrates a base orientation over several calls, then
 * compares each new reading with that base to set the up, down, left and right bits in
 * _katamuki_key_work.
 */
using System.Runtime;
using UnityEngine;
using System.Security.Cryptography;

public partial class gameSystem
{
		
		/// <summary>
		/// Registers a button rectangle for one key, or applies a bulk action when key_dir is
		/// negative; passing -1 for x, y, szx and szy marks a key as unset and forces its key bits
		/// off.
		/// </summary>
		public void sys_key_req_sub( int key_dir , int x, int y, int szx, int szy ,int ana_x, int ana_y, int draw_prog,int proc_prog )
		{
			int i, k, l;
			// Original arguments are kept because clipping below changes x, y, szx and szy, and
			// each loop pass must start again from the caller's values.
			int	xx = x;
			int	yy = y;
			int	sszx = szx;
			int	sszy = szy;
			int	aana_x = ana_x;
			int	aana_y = ana_y;

			// Negative key_dir walks every key from 0 up to KEY_DIR_MAX; -2 and -3 return early
			// without registering anything.
			if( key_dir < 0 )
			{		/* 全ボタン */
				i = 0;
				l = KEY_DIR_MAX;

				switch( key_dir )
				{
				// -5 and -1 leave the switch and fall through to the loop, as does any other
				// negative value not listed, so the same rectangle is applied to every key.
				case -5:				/* コンティニュー用追加 */
				case -1:				/* スローモーション LLと同じ処理 */break;
				// Only marks each key for release; nothing is cleared until a later call with -3.
				case -2:				/* 全ボタンRELEASEの予約 */
					for( ; i < l ; i++ )
					{
						sys_req_release_req[i] = 1;
					}
					return;
				// Unsets only the keys marked by -2, then clears their marks.
				case -3:				/* 予約のRELEASEの実行 */
					for( ; i < l ; i++ )
					{
						if( sys_req_release_req[i] != 0 )
						{
							sys_key_req( i, -1, -1, -1, -1, 0, 0 );	/* 未設定にする */
							sys_req_release_req[i] = 0;
						}
					}
					return;
				}
			}
			else
			{						/* 特定ボタン */
				// A single key has the drawing offset added; the bulk path uses the coordinates as
				// given.
				x = x + (int)draw_ofx;
				y = y + (int)draw_ofy;
				xx = x;
				yy = y;
				i = key_dir;
				l = key_dir+1;
			}
			for( ; i < l ; i++ )
			{
				int	rx=0,ry=0;

				x =xx;
				y =yy;
				szx = sszx;
				szy = sszy;
				ana_x = aana_x;
				ana_y = aana_y;
				// Registering a key cancels any release still pending for it from -2.
				sys_req_release_req[i] = 0;
				k=0;

				// A key whose slot 0 is -1 is not in use, so its press state is reset further
				// down.
				if( sys_button_key[i, 0] == -1 ) k=1;			/* 新規ならk=1 予約チェックを行わない */

				// A rectangle that starts left of or above the visible edge is clipped. With
				// screen_ofx 10 and x -30, szx shrinks by 20, x becomes -10 and slot 8 stores 20.
				if( x!=-1 || y!=-1 || szx!=-1 || szy!=-1 )
				{
					if(x < -screen_ofx )
					{
						szx += (x -( -screen_ofx ));
						rx	= x -( -screen_ofx );
						x = -screen_ofx;
					}

					if(( y) < -screen_ofy )
					{
						szy += y -( -screen_ofy );
						ry	= (y)-( -screen_ofy );
						y = -screen_ofy;
					}
				}
				else
				{
					// Unsetting an analog key zeroes its gauge and clears its last touch point.
					if( i>=KEY_DIR_ANA_ALL && i<=KEY_DIR_ANA_ALL4 )
					{
						int w = i - KEY_DIR_ANA_ALL;

						gameWork.analog_gage_x = 0;
						shared_data.analog_gage_y = 0;
						shared_data.analog_gage_x_w[w] = 0;
						shared_data.analog_gage_y_w[w] = 0;
						sys_button_set_move[i,  2, 0] = -1;
						sys_button_set_move[i,  2, 1] = -1;
					}
					else
					if( i==KEY_DIR_MOVE )
					{
						shared_data.analog_key_dir_flg = 0;
						shared_data.analog_key_dir_flg_old = 0;
						shared_data.analog_key_dir_idx_old = 0;
					}
					// With -5 the key bits are left alone; every other unset forces the key off in
					// both buffers and clears its on bit.
					if( key_dir != -5 )
					{
						sys_off_key_buff[0] |= key_idx_flg_tbl[i];			/* キーオフ */
						sys_off_key_buff[1] |= key_idx_flg_tbl[i];			/* キーオフ */
						sys_on_key_buff[0] &= ~key_idx_flg_tbl[i];			/* キーONクリア */
						sys_on_key_buff[1] &= ~key_idx_flg_tbl[i];			/* キーONクリア */
					}
				}
				// Slots 4 to 7 and 0 to 3 get the same clipped rectangle. Hit tests read slots 0
				// to 3, and sys_key_release sets slots 0 to 7 to -1.
				sys_button_key[i, 4] = x;
				sys_button_key[i, 5] = y;
				sys_button_key[i, 6] = szx;
				sys_button_key[i, 7] = szy;
				sys_button_key[i, 8] = -rx;
				sys_button_key[i, 9] = -ry;
				sys_button_key[i, 0] = x;
				sys_button_key[i, 1] = y;
				sys_key_ana[i, 0] = ana_x;
				sys_key_ana[i, 1] = ana_y;
				sys_button_key[i, 2] = szx;
				sys_button_key[i, 3] = szy;
				// Press state is reset only for a key that was not in use, so re-registering a
				// held button keeps it held.
				if( k != 0 ) sys_button_set_idx[i] = -1;
				sys_key_proc[i]=proc_prog;
				sys_key_draw_proc[i]=draw_prog;
				sys_button_key[i, 11] = key_dir;
				sys_button_key[i, KEY_DIR_0] = sys_key_req_num;
				sys_button_key[i, KEY_DIR_1] = sys_key_req_tag;
				sys_button_key[i, 14] = 2;
			}
			sys_key_req_num_tag(-1,0);
		}

		/// <summary>
		/// Sends OFF to every registered button's handler, then clears all key buffers.
		/// </summary>
		public void sys_key_req_init()
		{
			touch_ctrl_init();

			for( int a = 0 ; a < KEY_ALL_WORK_IDX ; a++ )
			{
				if( sys_button_key[ a , 0 ] != -1 )
				{
					switch( sys_key_proc[ a ] )
					{
					case 0:	break;
					case 1:	key_on_proc_menu( a ,SYS_KEY_BUTTON_OFF );break;
					case 2:	key_on_proc     ( a ,SYS_KEY_BUTTON_OFF );break;
					case 3:	key_on_proc_ana ( a ,SYS_KEY_BUTTON_OFF );break;
					}
				}
			}

			// Setting the off buffers to -1 sets every bit, so every key reads as released.
			sys_on_key_buff[0] = 0;
			sys_off_key_buff[0] = -1;
			sys_on_key_buff[1] = 0;
			sys_off_key_buff[1] = -1;
			last_sys_key_buff[0] = 0;
			last_sys_key_buff[1] = 0;
			up_sys_key_buff[0] = 0;
			up_sys_key_buff[1] = 0;

			shared_data.sys_key_req_wait = 0;
		}
		/// <summary>
		/// Unsets one key by writing -1 to its rectangle slots and touch points and detaching its
		/// handler; indexes outside 0 to KEY_ALL_WORK_IDX are ignored.
		/// </summary>
		public void sys_key_release( int key_dir )
		{
			int	a = key_dir;

			if(a>=0 && a<KEY_ALL_WORK_IDX)
			{
				int b;
				for(b=0;b<8;b++)
				{
					sys_button_key[a, b] = -1;
				}
				for(b=0;b<3;b++)
				{
					for(int c=0;c<2;c++)
					{
						sys_button_set_move[a, b, c] = -1;
					}
				}
				sys_key_proc[ a ] = 0;
			}
		}

		/***********************
        touch用登録・クリア関数
        
        数字として登録するのでタッチのタグ付け処理を毎回やることになる
        登録を簡略化したいなら別途関数を作る必要あり。
        ***********************/
        public void sys_key_button_on( int x, int y, int mode )
        {
			// Handles a touch press at (x, y). With a nonzero mode the first registered button
			// that contains the point is pressed. With mode 0 the bit of every button under the
			// point is ORed into in_key_work.
			int		i;
			int		b,c;

			// A touch slot index of -1 ends handling. The same slot index is used in the move and
			// off handlers to remember which button a touch holds.
			int d = touch_posi_idx_chk( x, y,mode );

			if( d == -1 ) return;

			// Touches are ignored while sys_key_req_wait is nonzero.
			if( shared_data.sys_key_req_wait != 0 ) return;

			b = x;
			c =y;
			if( d  != -1 )
			{	/* ポジションバッファに登録されたか */
				// Records where this touch slot is and that it holds no button yet.
				if(mode!=0)
				{
					sys_buton_old_posi[d, 0] = b;
					sys_buton_old_posi[d, 1] = c;
					sys_buton_old_posi[d, 2] = -1;
					if( icade_btn_on_cnt > 2) icade_btn_on_cnt = 2;
				}
				for( i=0;i<KEY_ALL_WORK_IDX;i++)
				{
					if(sys_button_key[i, 0] != -1 )
					{
						// Bounds are inclusive on both edges. A button at x 100 with width 50
						// accepts x from 100 to 150.
						if( sys_button_key[i, 0] <= b && b <= (sys_button_key[i, 0]+sys_button_key[i, 2]) )
						{
							if( sys_button_key[i, 1] <= c && c <= (sys_button_key[i, 1]+sys_button_key[i, 3]) )
							{
								if(mode!=0)
								{
									sys_buton_old_posi[d, 2] = i;
									sys_button_set_move[i, 0, 0] = x;
									sys_button_set_move[i, 0, 1] = y;
									sys_button_set_move[i, 1, 0] = -1;
									sys_button_set_move[i, 1, 1] = -1;
									// The drag origin in set_move row 2 is set only when the key
									// was not already pressed.
									if(sys_button_set_idx[i] == -1)
									{
										sys_button_set_move[i, 2, 0] = x;
										sys_button_set_move[i, 2, 1] = y;
									}
									switch( sys_key_proc[ i ] )
									{
									case 0:	break;
									case 1:	key_on_proc_menu( i ,SYS_KEY_BUTTON_ON );break;
									case 2:	key_on_proc     ( i ,SYS_KEY_BUTTON_ON );break;
									case 3:	key_on_proc_ana ( i ,SYS_KEY_BUTTON_ON );break;
									}
									// Clears the off bit in both buffers but sets the on bit only
									// in the current one. last_sys_key_buff remembers the bit so a
									// later release can clear it.
									sys_off_key_buff[sys_key_buff_idx] &= ~key_idx_flg_tbl[i];		/* キーOFFクリア */
									sys_off_key_buff[(sys_key_buff_idx+1)&1] &= ~key_idx_flg_tbl[i];		/* キーOFFクリア */
									sys_on_key_buff[sys_key_buff_idx] |= key_idx_flg_tbl[i];		/* キーON */
									last_sys_key_buff[d] = key_idx_flg_tbl[i];						/* キーON */
									sys_button_set_idx[i] = SYS_KEY_BUTTON_ON;
									return;
								}
								else
								{
									// Mode 0 does not return, so overlapping buttons all add their
									// bits.
									in_key_work |= key_idx_flg_tbl[i] ;
								}
							}
						}
					}
				}
			}
        }
        /// <summary>
        /// Handles a drag: releases a button the touch has left, releases nearby buttons when the
        /// touch is over none, and presses or updates a movable button under the touch.
        /// </summary>
        public void sys_key_button_move( int x, int y ,int mode)
        {
			int		a,b,c;
			int		d;
			int		e = -1;
			int		f;

			int g = touch_posi_idx_chk( x , y ,mode);

			if( g == -1 ) return;

			if( shared_data.sys_key_req_wait != 0 ) return;

			b = x;
			c =y;
			f = 0;

			a = 0;
			d = -1;

			// The loop stops at the first hit, so a lower index wins where rectangles overlap.
			for( ; a < KEY_ALL_WORK_IDX && d == -1 ; a++)
			{
				if(sys_button_key[a, 0] != -1 )
				{
					if(sys_button_key[a, 0] <= b && b <= (sys_button_key[a, 0]+sys_button_key[a, 2]) )
					{
						if(sys_button_key[a, 1] <= c && c <= (sys_button_key[a, 1]+sys_button_key[a, 3]) )
						{
							d = a;
						}
					}
				}
			}

			e = -1;
			// e becomes the button to release. When the touch is over a button, e is the button
			// recorded for this touch slot only if that is a different button.
			if( d != -1 )
			{
				if( touch_posi_work[ g , 4 ] == d )
				{
					
				}
				else
				{
					/* 移動先ボタンがある */
					e = (int)touch_posi_work[ g , 4 ];
				}
			}
			else
			{
				/* ボタンになかった */
				e = (int)touch_posi_work[ g , 4 ];

				// With no button recorded for the slot, any button less than 320 on both axes from
				// the point gets an OFF; an axis where the point is inside the button counts as 0.
				// A point at x 400 is 250 from a button spanning 100 to 150.
				if( e != KEY_DIR_MOVE && e == -1 )
				{
					for( a = 0 ; a < KEY_ALL_WORK_IDX ; a++ )
					{
						if(sys_button_key[a, 0] != -1 )
						{
							int x1=0;
							int x2=0;

							if(b < sys_button_key[a, 0] )
							{
								x1 = (int)sys_button_key[a, 0]-b;
							}
							else
							{
								if( b > (sys_button_key[a, 0]+sys_button_key[a, 2]) )
								{
									x1 = (int)(b-(sys_button_key[a, 0]+sys_button_key[a, 2]));
								}
							}
							if(c < sys_button_key[a, 1] )
							{
								x2 = (int)sys_button_key[a, 1]-c;
							}
							else
							{
								if( c > (sys_button_key[a, 1]+sys_button_key[a, 3]) )
								{
									x2 = (int)(c-(sys_button_key[a, 1]+sys_button_key[a, 3]));
								}
							}
							if(	x1 < 320 && x2 < 320)
							{
								sys_button_set_move[a, 1, 0] = x;
								sys_button_set_move[a, 1, 1] = y;
								sys_button_set_move[a, 2, 0] = x;
								sys_button_set_move[a, 2, 1] = y;
								switch( sys_key_proc[ a ] )
								{
								case 0:	break;
								case 1:	key_on_proc_menu( a ,SYS_KEY_BUTTON_OFF );break;
								case 2:	key_on_proc     ( a ,SYS_KEY_BUTTON_OFF );break;
								case 3:	key_on_proc_ana ( a ,SYS_KEY_BUTTON_OFF );break;
								}
								sys_off_key_buff[sys_key_buff_idx] |= key_idx_flg_tbl[a]|last_sys_key_buff[g];		/* キーOFF */
								last_sys_key_buff[g] = 0;
								sys_button_set_idx[a] = -1;
								sys_buton_old_posi[g, 2]=-1;
							}
						}
					}
				}
			}

			// A touch held by KEY_DIR_MOVE keeps that key as its target even when it drifts
			// outside its rectangle.
			if( e == KEY_DIR_MOVE )
			{
				e = -1;
				d = KEY_DIR_MOVE;
			}

			sys_buton_old_posi[g, 0] = b;
			sys_buton_old_posi[g, 1] = c;
			sys_buton_old_posi[g, 2] = -1;

			/* オフのボタンに対応 */
			if( e != -1 && mode != 0)
			{
				// Releases the button the touch slid off, together with the bit the slot last
				// pressed.
				a = e;
				sys_button_set_move[a, 1, 0] = x;
				sys_button_set_move[a, 1, 1] = y;
				sys_button_set_move[a, 2, 0] = x;
				sys_button_set_move[a, 2, 1] = y;
				switch( sys_key_proc[ a ] )
				{
				case 0:	break;
				case 1:	key_on_proc_menu( a ,SYS_KEY_BUTTON_OFF );break;
				case 2:	key_on_proc     ( a ,SYS_KEY_BUTTON_OFF );break;
				case 3:	key_on_proc_ana ( a ,SYS_KEY_BUTTON_OFF );break;
				}
				sys_off_key_buff[sys_key_buff_idx] |= key_idx_flg_tbl[a]|last_sys_key_buff[g];		/* キーOFF */
				last_sys_key_buff[g] = 0;
				sys_button_set_idx[a] = -1;
				sys_buton_old_posi[g, 2]=-1;
			}



			if( d != -1 )
			{	/* ポジションバッファに登録されたか */
				a = d;
				// The bounds are checked again because d may be KEY_DIR_MOVE from above. If x is
				// outside, it falls to the end; if only y is outside, it returns.
				if( sys_button_key[a, 0] <= b && b <= (sys_button_key[a, 0]+sys_button_key[a, 2]) )
				{
					if( sys_button_key[a, 1] <= c && c <= (sys_button_key[a, 1]+sys_button_key[a, 3]) )
					{
						if(mode!=0)
						{
							// A movable key not yet in move state is pressed through
							// sys_key_button_on. One already in move state has its on bit, point
							// and MOVE event refreshed, and the slot records it.
							if( (key_idx_flg_tbl[a] & _KEY_DIR_MOVE ) != 0 && ( sys_button_set_idx[a] == -1 || ( (sys_button_set_idx[a] & SYS_KEY_BUTTON_MOVE) == 0) ) )
							{
								sys_key_button_on( b, c ,mode);
							}
							else
							if( (key_idx_flg_tbl[a] & _KEY_DIR_MOVE ) != 0 || sys_button_set_idx[a] != -1 && ( (sys_button_set_idx[a] & SYS_KEY_BUTTON_MOVE) != 0) )
							{
								sys_on_key_buff[sys_key_buff_idx] |= key_idx_flg_tbl[a];		/* キーON */
								last_sys_key_buff[g] = key_idx_flg_tbl[a];						/* キーON */
								sys_button_set_idx[a] = SYS_KEY_BUTTON_MOVE;
								sys_button_set_move[a, 2, 0] = x;
								sys_button_set_move[a, 2, 1] = y;
								switch( sys_key_proc[ a ] )
								{
								case 0:	break;
								case 1:	key_on_proc_menu( a ,SYS_KEY_BUTTON_MOVE );break;
								case 2:	key_on_proc     ( a ,SYS_KEY_BUTTON_MOVE );break;
								case 3:	key_on_proc_ana ( a ,SYS_KEY_BUTTON_MOVE );break;
								}
								sys_buton_old_posi[g, 2]=a;
							}
							return;
						}
						else
						{
							// Mode 0 only reports the bit through in_key_work.
							in_key_work |= key_idx_flg_tbl[a] ;
						}
						return;
					}
					else
					{
						return;
					}
				}
			}
			// Reached when nothing was pressed; keeps the slot's position current.
			if( mode != 0)
			{
				sys_buton_old_posi[g, 0] = b;
				sys_buton_old_posi[g, 1] = c;
				sys_buton_old_posi[g, 2] = -1;
			}
        }
        /// <summary>
        /// Handles a touch lift. It releases the button under the point, or else the button the
        /// slot last held, or else sweeps nearby buttons.
        /// </summary>
        public void sys_key_button_off( int x, int y,int mode)
        {
			int		a,b,c;
			int		d;
			int		e;

			int g = touch_posi_idx_chk( x, y,mode );

			if( g == -1 ) return;

			if( shared_data.sys_key_req_wait != 0 ) return;

			b = x;
			c =y;

			if(mode!=0)
			{
				sys_buton_old_posi[g, 0] = b;
				sys_buton_old_posi[g, 1] = c;
			}

			a = 0;
			d = -1;
			e = -1;

			// e stays -1 unless the lift happens inside a button. Only then is the up bit set
			// below.
			for( ; a < KEY_ALL_WORK_IDX && d == -1 ; a++)
			{
				if( sys_button_key[a, 0] != -1 )
				{
					if( sys_button_key[a, 0] <= b && b <= (sys_button_key[a, 0]+sys_button_key[a, 2]) )
					{
						if( sys_button_key[a, 1] <= c && c <= (sys_button_key[a, 1]+sys_button_key[a, 3]) )
						{
							d = a;
							e = a;
						}
					}
				}
			}

			// Falls back to the button this touch slot last held, so a finger that slid off its
			// button still releases it.
			if( d == -1 )
			{
				d = sys_buton_old_posi[g, 2];
			}

			// With no button found, each button whose computed horizontal and vertical gaps are
			// both under 160 gets an OFF.
			if( d == -1 )
		  	{
				for( a = 0 ; a < KEY_ALL_WORK_IDX ; a++ )
				{
					if( sys_button_key[a, 0] != -1 )
					{
						int x1 = 9999;
						int x2 = 9999;

						if(b < sys_button_key[a, 0] )
						{
							x1 = (int)sys_button_key[a, 0]-b;
						}
						else
						{
							if( b > (sys_button_key[a, 0]+sys_button_key[a, 2]) )
							{
								x1 = (int)(b-(sys_button_key[a, 0]+sys_button_key[a, 2]));
							}
						}
						if(c < sys_button_key[a, 1] )
						{
							x2 = (int)sys_button_key[a, 1]-c;
						}
						else
						{
							if( c > (sys_button_key[a, 1]+sys_button_key[a, 3]) )
							{
								x2 = (int)(c-(sys_button_key[a, 1]+sys_button_key[a, 3]));
							}
						}
						if(	x1 < 160 && x2 < 160)
						{
							sys_button_set_move[a, 1, 0] = x;
							sys_button_set_move[a, 1, 1] = y;
							sys_button_set_move[a, 2, 0] = x;
							sys_button_set_move[a, 2, 1] = y;
							switch( sys_key_proc[ a ] )
							{
							case 0:	break;
							case 1:	key_on_proc_menu( a ,SYS_KEY_BUTTON_OFF );break;
							case 2:	key_on_proc     ( a ,SYS_KEY_BUTTON_OFF );break;
							case 3:	key_on_proc_ana ( a ,SYS_KEY_BUTTON_OFF );break;
							}
							sys_off_key_buff[sys_key_buff_idx] |= key_idx_flg_tbl[a]|last_sys_key_buff[g];		/* キーOFF */
							last_sys_key_buff[g] = 0;
							sys_button_set_idx[a] = -1;
							sys_buton_old_posi[g, 2]=-1;
						}
					}
				}
			}
			else
			{
				if( d != -1 )
				{	/* ポジションバッファに登録されたか */
					a = d;

					if( g != -1 )
					{
						// The touch slot is freed before the OFF, whatever the mode.
						touch_posi_idx_free(g);
					}
					
					if(mode!=0)
					{
						sys_button_set_move[a, 1, 0] = x;
						sys_button_set_move[a, 1, 1] = y;
						sys_button_set_move[a, 2, 0] = x;
						sys_button_set_move[a, 2, 1] = y;
						switch( sys_key_proc[ a ] )
						{
						case 0:	break;
						case 1:	key_on_proc_menu( a ,SYS_KEY_BUTTON_OFF );break;
						case 2:	key_on_proc     ( a ,SYS_KEY_BUTTON_OFF );break;
						case 3:	key_on_proc_ana ( a ,SYS_KEY_BUTTON_OFF );break;
						}
						sys_off_key_buff[sys_key_buff_idx] |= key_idx_flg_tbl[a]|last_sys_key_buff[g];		/* キーOFF */
						last_sys_key_buff[g] = 0;
						sys_button_set_idx[a] = -1;
						sys_buton_old_posi[g, 2]=-1;
						// up_sys_key_buff marks a release that ended over the button itself, not
						// over a remembered button.
						if( e >= 0)
						{	/* 通常のボタンオフ */
							up_sys_key_buff[g]	|= key_idx_flg_tbl[a];
						}
						return;
					}
					else
					{
						// Mode 0 reports the release through out_key_work.
						out_key_work |= key_idx_flg_tbl[d] ;	/*	出力OFF 		*/
					}
				}
			}
        }

		/// <summary>
		/// Resets the tilt state and stores the dead zones: asobix for left and right, asobiy for
		/// up and down.
		/// </summary>
		public void sys_katamuki_init( int asobix, int asobiy )
		{
			int i = 0;

			_sys_katamuki.x = 9999;
			_sys_katamuki.init_wait = 10;
			// The loop body is empty; it only counts while x holds the 9999 sentinel, at most 5000
			// passes.
			for( ; ( _sys_katamuki.x == 9999 && i < 5000 ); i++ )
			{
			}
			_katamuki_key_work.now_degx  =  _katamuki_key_work.now_degy = _katamuki_key_work.now_degz = (short)0;
			_katamuki_key_work.base_degx = _katamuki_key_work.base_degy = _katamuki_key_work.base_degz = (short)0;
			_katamuki_key_work.mv_degx = _katamuki_key_work.mv_degy = _katamuki_key_work.mv_degz = (short)0;
			_katamuki_key_work._katamuki_key = 0;
			_katamuki_key_work._key_asobix = asobix;
			_katamuki_key_work._key_asobiy = asobiy;
			// 9999 marks a position with no reading yet.
			_katamuki_key_work._katamuki_key_pos.x = _katamuki_key_work._katamuki_key_pos.y = _katamuki_key_work._katamuki_key_pos.z = 9999;
			_katamuki_key_work._katamuki_key_pos_old.x = _katamuki_key_work._katamuki_key_pos_old.y = _katamuki_key_work._katamuki_key_pos_old.z = 9999;
			_katamuki_key_work._katamuki_key_move_spd.x = _katamuki_key_work._katamuki_key_move_spd.y = _katamuki_key_work._katamuki_key_move_spd.z = 0;
			_katamuki_key_work._katamuki_power_right_left = _katamuki_key_work._katamuki_power_up_down = (short)(0);
			// Clears the tilt key bits; the call returns at once when sensor_data_in is 0.
			sys_katamui_sensor_ctrl();
		}
		

		/// <summary>
		/// Atan2 is given dx first, so the angle is measured from the +y axis toward +x. (0,0) to
		/// (1,0) gives pi/2 and (0,0) to (0,1) gives 0.
		/// </summary>
		public float line_rad_get( int sx, int sy, int ex, int ey )
		{
			sx	= ex - sx;
			sy	= ey - sy;
			return Mathf.Atan2( sx, sy );
		}
		/*	姿勢情報を３次元ベクトルに変換する */
		public void sys_katamuki_deg_calc( KATAMUKI katamuki, short[] degxyz )
		{
			// Turns a tilt vector into three 0 to 359 degree angles. Components are scaled by 1000
			// to integers before the angles are taken.
			int     ax, ay, az;
			int     kx, ky, kz;

			ax = (int)(katamuki.x * 1000);
			ay = (int)(katamuki.y * 1000);
			az = (int)(katamuki.z * 1000);
			
			if( ax < 0 ) kx = -1; else kx = 1;
			if( ay < 0 ) ky = -1; else ky = 1;
			if( az < 0 ) kz = -1; else kz = 1;

			// The first angle compares x against the horizontal length of (x, z), signed by the
			// sign of y.
			degxyz[0] = (short)(line_rad_get( (0),(0), ax,(int)( ky * Mathf.Sqrt( ax * ax + az * az ) ) ) * 180 / PI );
			// Atan2 gives -180 to 180 degrees, so adding 180 moves it to 0 to 360 and %360 folds
			// 360 to 0. For x 0 and z -1000 the second angle is 180+180, which becomes 0.
			degxyz[0] += (short)(180);
			while( degxyz[0] < 0 ) degxyz[0] += 360;
			degxyz[0] %= (short)(360);

			degxyz[1] = (short)(line_rad_get( (0),(0), ax, az ) * 180 / PI );
			degxyz[1] += (short)(180);
			while( degxyz[1] < 0 ) degxyz[1] += 360;
			degxyz[1] %= (short)(360);

			degxyz[2] = (short)(line_rad_get( (0),(0), az, ay ) * 180 / PI );
			degxyz[2] += (short)(180);
			while( degxyz[2] < 0 ) degxyz[2] += 360;
			degxyz[2] %= (short)(360);
		}
		/// <summary>
		/// Same as sys_katamuki_deg_calc except the first angle uses x against y directly;
		/// sys_katamui_sensor_ctrl stores these as the nor_deg values.
		/// </summary>
		public void sys_katamuki_deg_calc2( KATAMUKI katamuki, short[] degxyz)
		{
			int     ax, ay, az;
			int     kx, ky, kz;

			ax = (int)(katamuki.x * 1000);
			ay = (int)(katamuki.y * 1000);
			az = (int)(katamuki.z * 1000);
			
			if( ax < 0 ) kx = -1; else kx = 1;
			if( ay < 0 ) ky = -1; else ky = 1;
			if( az < 0 ) kz = -1; else kz = 1;

			degxyz[0] = (short)(line_rad_get( (0),(0), ax, ay ) * 180 / PI );
			degxyz[0] +=  (180);
			while( degxyz[0] < 0 ) degxyz[0] += 360;
			degxyz[0] %= (360);
			
			degxyz[1] = (short)(line_rad_get( (0),(0), ax, az ) * 180 / PI );
			degxyz[1] += (180);
			while( degxyz[1] < 0 ) degxyz[1] = 360;
			degxyz[1] %= (360);

			degxyz[2] = (short)(line_rad_get( (0),(0), az, ay ) * 180 / PI );
			degxyz[2] += (180);
			while( degxyz[2] < 0 ) degxyz[2] += 360;
			degxyz[2] %= (360);
		}
		/// <summary>
		/// Gives the same three angles as sys_katamuki_deg_calc2.
		/// </summary>
		public void sys_katamuki_nor_deg_calc( KATAMUKI katamuki, short[] degxyz )
		{
			int     ax, ay, az;
			int     kx, ky, kz;

			ax = (int)(katamuki.x * 1000);
			ay = (int)(katamuki.y * 1000);
			az = (int)(katamuki.z * 1000);
			
			if( ax < 0 ) kx = -1; else kx = 1;
			if( ay < 0 ) ky = -1; else ky = 1;
			if( az < 0 ) kz = -1; else kz = 1;

			degxyz[0] = (short)(line_rad_get( (0),(0), ax,ay ) * 180 / PI );
			degxyz[0] += (short)(180);
			while( degxyz[0] < 0 ) degxyz[0] += 360;
			degxyz[0] %= (short)(360);

			degxyz[1] = (short)(line_rad_get( (0),(0), ax, az ) * 180 / PI );
			degxyz[1] += (short)(180);
			while( degxyz[1] < 0 ) degxyz[1] += 360;
			degxyz[1] %= (short)(360);

			degxyz[2] = (short)(line_rad_get( (0),(0), az, ay ) * 180 / PI );
			degxyz[2] += (short)(180);
			while( degxyz[2] < 0 ) degxyz[2] += 360;
			degxyz[2] %= (short)(360);
		}

		/* 引数１の角度に対して	+180までが正の角度、-180までが負の角度で返してくる */
		public int deg_ofs_calc( int sdeg, int ddeg )
		{
			// Signed shortest turn between two 0 to 359 angles, positive when ddeg is ahead of
			// sdeg. (10, 350) gives -20, (350, 10) gives 20 and (0, 180) gives 180.
			int	r1,r2;
			if( sdeg > ddeg )
			{
				r1 = sdeg - ddeg;
				r2 = (360) - (sdeg) + (ddeg);
				if(r1 < r2) return	-(r1);
				return			(r2);
			}
			else
			{
				r1 = (sdeg) + ((360) - (ddeg));
				r2 = ddeg - sdeg;
				if(r1 < r2) return	-(r1);
				return			(r2);
			}
		}
		/* 引数１の角度に対して	通過角度を返す	( abs_deg_ofs_calc*2 <= 360 ) */
		public int abs_deg_ofs_calc( int sdeg, int ddeg )
		{
			// Size of the shortest turn between two angles, so (10, 350) gives 20.
			int	r1,r2;
			if( sdeg > ddeg )
			{
				r1 = sdeg - ddeg;
				r2 = (360) - (sdeg) + (ddeg);
				if(r1 < r2) return	((r1 < 0) ? -(r1):(r1));
				return			((r2 < 0) ? -(r2):(r2));
			}
			else
			{
				r1 = (sdeg) + ((360) - (ddeg));
				r2 = ddeg - sdeg;
				if(r1 < r2) return	((r1 < 0) ? -(r1):(r1));
				return			((r2 < 0) ? -(r2):(r2));
			}
		}

		/// <summary>
		/// Forces recalibration. The sentinel and the 10-call wait make sensor_ctrl take a new
		/// base, and no tilt is handled until fresh sensor data sets sensor_data_in.
		/// </summary>
		public void sys_katamuki_deg_init()
		{
			sensor_data_in=0;
			_sys_katamuki.x = 9999;
			_sys_katamuki.init_wait = 10;
		}
		/// <summary>
		/// Returns 1 while calibration calls remain, otherwise 0.
		/// </summary>
		public int sys_katamui_sensor_init_chk()
		{
			if( _sys_katamuki.init_wait > 0 ) return 1;
			return	0;
		}

		/// <summary>
		/// Returns 1 only when all three angles fall in the fixed ranges; KEY_DIR_SC_DN and
		/// KEY_DIR_18 serve as angle bounds here.
		/// </summary>
		public int chk_sensor_deg( int degx, int degy, int degz )
		{
			if( ( degx <= 90 || degx >= 270 ) && ( degy <= ( KEY_DIR_SC_DN ) || degy >= ( 295 ) ) && 	( degz >= ( KEY_DIR_18 ) && degz <= ( 70 ) )	)
			{
				return	1;
			}
			return	0;
		}

		/// <summary>
		/// Call once per update. The tilt key bits are cleared first, so they hold only this call's
		/// result.
		/// </summary>
		public void sys_katamui_sensor_ctrl()
		{
			int a;
			short[] katamuki_deg = new short[3];
 
			_katamuki_key_work._katamuki_key = 0;

			// Without sensor data no tilt is handled and no key is reported.
			if (sensor_data_in == 0) return;

			if (true)
			{
				// While the sentinel is set or the calibration wait remains, each reading becomes
				// the new base. The base therefore ends as the reading taken on the last
				// calibration call.
				if (_sys_katamuki.x == 9999 || _sys_katamuki.init_wait > 0)
				{
					_sys_katamuki = _sys_now_katamuki;/*	データのチェック */

					sys_katamuki_deg_calc(_sys_katamuki, katamuki_deg);

					_katamuki_key_work.base_degx = katamuki_deg[0];
					_katamuki_key_work.base_degy = katamuki_deg[1];
					_katamuki_key_work.base_degz = katamuki_deg[2];

					sys_katamuki_deg_calc(_sys_now_katamuki, katamuki_deg);
					_katamuki_key_work.now_degx = katamuki_deg[0];
					_katamuki_key_work.now_degy = katamuki_deg[1];
					_katamuki_key_work.now_degz = katamuki_deg[2];

					_katamuki_key_work.mv_degx = _katamuki_key_work.now_degx;
					_katamuki_key_work.mv_degy = _katamuki_key_work.now_degy;
					_katamuki_key_work.mv_degz = _katamuki_key_work.now_degz;

					sys_katamuki_deg_calc2(_sys_now_katamuki, katamuki_deg);
					_katamuki_key_work.nor_degx = katamuki_deg[0];
					_katamuki_key_work.nor_degy = katamuki_deg[1];
					_katamuki_key_work.nor_degz = katamuki_deg[2];
					chk_sensor_deg(_katamuki_key_work.nor_degx,
								   _katamuki_key_work.nor_degy,
								   _katamuki_key_work.nor_degz);
				}

				// Key detection starts only on the first call after the wait reaches 0.
				if (_sys_katamuki.init_wait > 0)
				{
					_sys_katamuki.init_wait--;
				}else
				if (_sys_katamuki.x != 9999)
				{
					sys_katamuki_deg_calc(_sys_now_katamuki, katamuki_deg);
					_katamuki_key_work.now_degx = katamuki_deg[0];
					_katamuki_key_work.now_degy = katamuki_deg[1];
					_katamuki_key_work.now_degz = katamuki_deg[2];

					int up, uv, uaa;
					int up_pow, uv_pow, uaa_pow;

					// Offsets are taken from the current angle toward the base; the _pow copies
					// hold their sizes.
					up_pow = up = (deg_ofs_calc(_katamuki_key_work.now_degx, _katamuki_key_work.base_degx));
					uv_pow = uv = (deg_ofs_calc(_katamuki_key_work.now_degy, _katamuki_key_work.base_degy));
					uaa_pow = uaa = (deg_ofs_calc(_katamuki_key_work.now_degz, _katamuki_key_work.base_degz));

					if (up_pow < 0) up_pow *= -1;
					if (uv_pow < 0) uv_pow *= -1;
					if (uaa_pow < 0) uaa_pow *= -1;

					_katamuki_key_work._katamuki_key = 0;

					// A z tilt at least asobiy away from the base sets bit 0 when the offset is
					// negative, otherwise bit 3. The power value is kept from earlier calls when
					// below the threshold.
					if (uaa_pow >= (_katamuki_key_work._key_asobiy)) {
						if (uaa < 0)
							_katamuki_key_work._katamuki_key |= (1);	/* 上	*/
						else
							_katamuki_key_work._katamuki_key |= (1 << 3);	/* 下	*/
						if (uaa < 0)
							_katamuki_key_work._katamuki_key |= (1);	/* 上	*/
						else
							_katamuki_key_work._katamuki_key |= (1 << 3);	/* 下	*/
						/* 斜め或いは奥か手前（キーはなし） */
						_katamuki_key_work._katamuki_power_up_down = (short)uaa_pow;
					}

					// Mask 9 is bits 0 and 3. When either is set, the left/right dead zone grows
					// by 20%, so an asobix of 10 becomes 12.
					a = _katamuki_key_work._key_asobix;
					if ((_katamuki_key_work._katamuki_key & (9)) != 0)
					{		/* 手前奥の時は傾きのパワーをおさえる */
						a = (a * 120) / 100;
					}
					// Bit 7 is set for a negative x offset and bit 6 otherwise; power_right_left
					// changes only when this threshold is reached.
					if (up_pow >= a)
					{
						if (up < 0)
							_katamuki_key_work._katamuki_key |= (1 << 7);	/* 右	*/
						else
							_katamuki_key_work._katamuki_key |= (1 << 6);	/* 左	*/
						_katamuki_key_work._katamuki_power_right_left = (short)up_pow;
					}


				}
				else
				{
					_katamuki_key_work._katamuki_key = 0;
				}
			}
			return;
		}

		/// <summary>
		/// Handler for sys_key_proc type 2. It clears gameWork.msg and, on ON or MOVE of an analog
		/// key, copies that key's latest touch point into its gauge slot.
		/// </summary>
		public void key_on_proc( int key_idx ,int key_mode)
		{
			int		i;
			int		analog = 0;
			gameWork.msg = string.Empty;

			i = 0;
			switch( key_mode )
			{
			case SYS_KEY_BUTTON_ON:
				if( key_idx >= KEY_DIR_ANA_ALL && key_idx <= KEY_DIR_ANA_ALL4 )
				{
					analog = 1;
					i = key_idx-KEY_DIR_ANA_ALL;
				}
			break;
			case SYS_KEY_BUTTON_OFF:break;
			case SYS_KEY_BUTTON_MOVE:
				if( key_idx >= KEY_DIR_ANA_ALL && key_idx <= KEY_DIR_ANA_ALL4 )
				{
					analog = 1;
					i = key_idx-KEY_DIR_ANA_ALL;
				}
			break;
			}
			// The slot is the key's index counted from KEY_DIR_ANA_ALL. OFF leaves the gauge as it
			// is, and sys_key_req_sub zeroes it when the key is unset.
			if( analog != 0 )
			{
				shared_data.analog_gage_x_w[i] = sys_button_set_move[ key_idx ,2 ,0 ];
				shared_data.analog_gage_y_w[i] = sys_button_set_move[ key_idx ,2 ,1 ];
			}
		}

		/// <summary>
		/// Handler for sys_key_proc type 1; its body is empty, so calls to it change nothing.
		/// </summary>
		public void key_on_proc_menu( int key_idx , int key_mode)
		{
		}
}
