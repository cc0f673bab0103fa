/*
 * Runs three menu screens: the pad transparency and position settings panel, the help viewer, and
 * the item list. Each screen shares its state through fields on the GameLib object it is passed.
 * Help uses sys_menu_pha to switch between an eight-topic grid (0) and a scrolling text page (1).
 * On the text page, help_idx_sta is a pixel offset with 30 pixels per line and 15 visible lines
 * (450 px). The item menu uses mnuFlg bit 27 for the discard confirmation and does no list
 * handling while bit 7 is set.
 */
using System;
using System.Runtime.CompilerServices;

using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public partial class gameSystem
{
	
	/// <summary>
	/// Pattern table passed to image_ptn_set_name_pngE when a help topic's picture is loaded into
	/// image slot KEY_DIR_28.
	/// </summary>
	private short[] help03_ptn;
	/// <summary>
	/// Indexed by the three-digit number after a '#' tag in a help line: [0] is the pattern
	/// (skipped when negative), [1] the x position and [2] the y offset added to that line's y.
	/// </summary>
	private int[][] help_ptn_tbl;
	/// <summary>
	/// Indexed by item id: [1] is passed to fast_tag_set_sub as the target setting, and [4] becomes
	/// skillIdxSta for type-27 battle items.
	/// </summary>
	private int[][] item_effect_no_tbl;
	
	/// <summary>
	/// Draws the pad settings panel, with a preview sprite of the pad, the transparency value from
	/// sys_save[44], and Confirm/Redo buttons; cursor highlights appear only while sys_save[31] is
	/// nonzero.
	/// </summary>
	private void menu_setting_draw(GameLib app)
	{
		
		fillRectRGB(0-disp_size_ofs, 128, 470, SYS_KEY_BUTTON_OFF, unchecked((int)0xCCFF22FF), 0, 1);
		
		// The preview sits at base 14,370 shifted by selEqu and genCnt, the same pair
		// menu_setting_ret commits as the new pad position.
		int x = 14 + app.selEqu - disp_size_ofs;
		int y = 370 + app.genCnt;
		int scale = 100;

		// In either of these modes the preview shrinks to KEY_ALL_WORK_IDX percent of full size.
		if((app.sys_save[28] == 2) || (app.sys_save[KEY_DIR_30] == 1))
		{
			scale = ((scale * KEY_ALL_WORK_IDX)/100);
		}

		// sys_save[44] goes in as the alpha percentage, so the preview shows the transparency
		// value printed beside it.
		SprReqSub(shared_data.sys_tex_font[2], x, y, -1, -1, -1, -1, 0, 0,
		          scale,scale,0, -1, 0, app.sys_save[44],100 );

		// Registers the touch region over exactly the rectangle filled above.
		sys_key_req(KEY_DIR_ANA_ALL2, 0-disp_size_ofs, 128, 470, SYS_KEY_BUTTON_OFF, 1, 2);
		
		__setColor(app,0xFFFFFF );
		
		setHutiColor(app,0);
		
		if(japan) {
			drawString_sub(app,"操作パッド、ボタンの透明度設定", 715, 154, 5);
		} else {
			drawString_sub(app,"D-Pad & Button Transparency Settings", 715, 154, 5);
		}
		
		__setColor(app,0xFFFFFF);
		
		int mode=8;
		int style=1;
		// selAsk 2 marks the percentage box as current; values 0 and 1 are the two buttons drawn
		// in the loop below.
		if(app.selAsk == 2 && app.sys_save[31] != 0) {
			mode = 16392;
			__setColor(app,0xFFFF00);
			
			setHutiColor(app,0);
			
			style |= 4;
		}
		
		draw_win_cur_area(
			app,
			638,
			194,
			156,
			KEY_DIR_ANA_ALL3,
			mode,
			14 );
		
		if(japan) {
			drawString_sub(app,"" + app.sys_save[44] +"%", 715, 207, style);

			drawString_sub(app,"画面左下の操作パッドを",714,284,5);
			drawString_sub(app,"お好みの位置へタップ、もしくは",714,314,5);
			drawString_sub(app,"ドラッグしてください。", 714, 344, 5);
			drawString_sub(app,"左の四角いエリア内であれば", 714, 374, 5);
			drawString_sub(app,"どこでも自由に配置できます。", 714, 404, 5);
		} else {
			drawString_sub(app,""+ app.sys_save[44] + "%", 715, 207, style);

			drawString_sub(app,"This can be adjusted as needed by simply",706,284,5);
			drawString_sub(app,"tapping or dragging anywhere in the",706,314,5);
			drawString_sub(app,"specified area on the left.", 706, 344, 5);
			drawString_sub(app,"", 706, 374, 5);
			drawString_sub(app,"", 706, 404, 5);
		}
		
		// Button 0 (Confirm) sits at y 438 and button 1 (Redo) at y 518, each with key id
		// KEY_DIR_0+i.
		for(int i=0; i<2; i++) {
			x = 570;
			y = 438 +(i*80);
			
			mode=8;
			style=1;
			__setColor(app,0xFFFFFF);
			if(i == app.selAsk && app.sys_save[31] != 0) {
				mode = 0x4008;
				__setColor(app,0xFFFF00);
				
				setHutiColor(app, 0);

				style |= 4;
			}
			
			draw_win_cur_area(
				app,
				x,
				y,
				294,
				KEY_DIR_ANA_ALL3,
				mode,
				KEY_DIR_0+i );
			
			if(japan) {
				drawString_sub(app, i == 0 ? "決\u3000定" : "やりなおし",x+145,y+KEY_DIR_1,style);
			} else {
				drawString_sub(app, i == 0 ? "Confirm" : "Redo",x+145,y+KEY_DIR_1,style);
			}
		}
	}
	
	/// <summary>
	/// Commits the dragged position only when genFlg is set, then clears genFlg, genCnt and selEqu
	/// so the next visit starts from a zero offset.
	/// </summary>
	private void menu_setting_ret(GameLib app)
	{
		if(app.genFlg != 0) {
			key_pos_chg(app.selEqu, app.genCnt);
			key_pos_save(app,app.selEqu,app.genCnt);
		}
		if(japan) {
			app.menu_title = "オプション";
		} else {
			app.menu_title = "Option";
		}
		
		app.genFlg = 0;
		app.genCnt = 0;
		app.selEqu = 0;
		kill_menu();
	}

	/// <summary>
	/// Resets the topic cursor and scroll. From the title screen (title_jump set), no menu is
	/// pushed; gamPha becomes 18 and menu_help_ctrl's title branch later handles the exit.
	/// </summary>
	private void menu_help_init(GameLib app)
	{
		app.sftKeyChg = 3;
		app.sftKeyChg2 = 0;
		
		app.help_sub_idx = app.help_idx = (sbyte)(app.help_idx_sta = 0);
		app.selGrp = 3;

		GSYS.res_unload_req_flg = 1;

		if(app.title_jump == 0)
		{
			add_menu(new Delegate(menu_help_ctrl), new Delegate(menu_help_draw), new Delegate(menu_help_ret));
			app.sub_cock_draw_cancel_flg = 1;
		}
		else
		{
			app.sftKeyChg2 = 31;
			app.gamPha = 18;
		}
		
		// Eight choices, matching the eight topic buttons menu_help_draw lays out in two columns.
		sel_ctrl_sub_init(app, 2, (int)app.help_sub_idx, 8, 2, 1);
		app.sys_menu_pha = (sbyte)0;
		// -1 means no drag is latched; menu_help_ctrl uses this to capture the scroll base on a
		// drag's first frame.
		app.help_idx_ana_y = -1;
		app.help_idx_ana_spd = 0;
		
		app.genCnt = 0;
		
		if(japan) {
			app.menu_title = "HELP";
		} else {
			app.menu_title = "Help";
		}
	}

	/// <summary>
	/// Does nothing while menu_act_time is nonzero or a title exit is pending. Phase 0 picks a
	/// topic, and phase 1 scrolls the text by drag, fling, scrollbar or keys.
	/// </summary>
	private void menu_help_ctrl(GameLib app)
	{
		int sel;
		
		int cnt = 0;
		int chg = 0;
		
		if(app.menu_act_time == 0 && app.title_menu_end_flg == 0)
		{
			if(app.selGrp != 0 || app.title_jump != 0)
			{
				if(app.sys_menu_pha == 0)
				{
					// Input is ignored while any key in mask 1225 is held. A tap on the current
					// topic opens it. A tap on another topic only moves the cursor with a sound
					// when touch_mode is 0, and opens it at once otherwise.
					if((app.joyCnt&1225) == 0 && ((app.joyTrg&0x3FF000) != 0))
					{
						sel = (int)get_sc_key_idx(app.joyTrg&0x3FF000);
						if(sel == app.help_sub_idx)
						{
							cnt = 1;
						}
						else
						{
							if(touch_mode == 0)
							{
								snd_req_sub(app,13, 1);
								chg = 1;
							}
							else
							{
								cnt = 1;
							}
							app.help_sub_idx = (sbyte)sel;
							sel_ctrl_sub_init(app, 2, app.help_sub_idx, 8, 2, 1);
						}
					}
					
					// chg keeps a cursor move and an open from happening in the same frame.
					if(chg == 0)
					{
						if((app.joyTrg&_KEY_DIR_SELECT) != 0 || cnt != 0)
						{
							snd_req_sub(app,14, 1);
							
							app.sys_menu_pha = (sbyte)1;
							app.help_idx = (sbyte)(app.help_idx_sta = 0);

							// help_img gives the image argument per topic 0..7; help_img2 is all
							// ones, so these eight topics load through the pngE variant.
							int[] help_img = new int[]{ 4,KEY_DIR_0,KEY_DIR_0,KEY_DIR_1,14,14,4,4};
							int[] help_img2 = new int[]{1,1,1,1,1,1,1,1};
							if(help_img2[app.help_sub_idx] != 0) {
								image_ptn_set_name_pngE(app,"set",(int)KEY_DIR_28,help03_ptn,1010, help_img[app.help_sub_idx], KEY_ALL_WORK_IDX );
							} else {
								image_ptn_set_name_png(app,"set",(int)KEY_DIR_28,help03_ptn,1010, help_img[app.help_sub_idx], KEY_ALL_WORK_IDX );
							}
						}
						else
						{
							app.help_sub_idx = (sbyte)sel_ctrl(app);
						}
					}
				}
				else
				{
					// Touch keys become scroll commands: cnt 1 pages up, 2 pages down, 3 scrolls
					// up with acceleration and 4 scrolls down with acceleration.
					if((app.joyCnt&1225) == 0)
					{
						if((app.joyTrg&_KEY_DIR_4) != 0)
						{
							cnt = 1;
						}
						else if((app.joyTrg&_KEY_DIR_5) != 0)
						{
							cnt = 2;
						}
						else if((app.joyCnt & _KEY_DIR_SC_UP) != 0)
						{
							cnt = 3;
						}
						else if((app.joyCnt & _KEY_DIR_SC_DN) != 0)
						{
							cnt = 4;
						}
					}
					
					string[] tbl2;

					if(japan) {
						tbl2 = help[(int)app.help_sub_idx];
					} else {
						tbl2 = e_help[(int)app.help_sub_idx];
					}

					int res;
					int buf_x;
					int buf_y;
					int buf_fx;
					int buf_fy;
					int idx;
					// buf_y is the drag's vertical delta; res values 6..9 and 14..17 start a fling
					// below.
					res = drag_ctrl(0, out buf_x,out buf_y,out buf_fx,out buf_fy,out idx, true);
					
					if(buf_y != 0 || app.help_idx_ana_spd != 0)
					{
						// A new touch (drag_start_y[0] != -1) cancels the fling and rebases.
						// Otherwise the offset moves by the speed divided by 65535 and the speed
						// decays to 85%. For example, res 7 gives -35*65535, so steps run 35, 29,
						// 25, 21 and so on, stopping once a step is within ±5.
						if(app.help_idx_ana_spd != 0) {
							if(drag_start_y[0] != -1) {
								app.help_idx_ana_y = 0;
								app.help_idx_sta_bk =  (short)(app.help_idx_sta);
								app.help_idx_ana_spd = 0;
							} else {
								app.help_idx_sta = (short)(app.help_idx_sta + (app.help_idx_ana_spd * -1/65535) );
								app.help_idx_ana_spd = (app.help_idx_ana_spd*85/100);
								if(app.help_idx_ana_spd/65535 <= 5 && app.help_idx_ana_spd/65535 >= -5) {
									app.help_idx_ana_spd = 0;
								}
							}
						} else {
							// The delta is negated, so dragging upward scrolls forward. The first
							// frame stores the base in help_idx_sta_bk, and later frames set base
							// plus delta.
							buf_y *= -1;
							if(app.help_idx_ana_y == -1) {
								app.help_idx_ana_y = 0;
								app.help_idx_sta_bk = (short)(app.help_idx_sta);
								app.help_idx_ana_spd = 0;
							} else {
								app.help_idx_sta = (short)(app.help_idx_sta_bk+ buf_y);
								if(res >= 6 && res <= 9) {
									app.help_idx_ana_spd = -1 * ((20 + ((res-6) * 15)) * 65535);
								} else if(res >= 14 && res <= 17) {
									app.help_idx_ana_spd = (20 + ((res-14) * 15)) * 65535;
								}
							}
						}
						
						// Clamps the offset to the range 0..(Length-15)*30, for example 0..150 for
						// a 20-line topic. Hitting either end kills the fling and resets the drag
						// origin.
						if(app.help_idx_sta < 0)
						{
							app.help_idx_sta = 0;
							app.help_idx_sta_bk = app.help_idx_sta;
							app.help_idx_ana_spd = 0;
							
							drag_ctrl_start_pos_set(0,0,0);
						}
						else if(app.help_idx_sta > ( tbl2.Length - 15 ) * 30 )
						{
							app.help_idx_sta = (short)( ( tbl2.Length - 15 ) * 30 );
							app.help_idx_sta_bk = app.help_idx_sta;
							app.help_idx_ana_spd = 0;
							
							drag_ctrl_start_pos_set(0,0,0);
						}
					}
					else
					{
						app.help_idx_ana_y = -1;
						
						// The scrollbar position 0..322 is scaled to 0..65535 and then onto the
						// scroll range. For a 20-line topic, position 161 gives 32767, and
						// 150*32767/65535 = 74.
						if((app.joy & _KEY_DIR_ANA_ALL3) != 0)
						{
							sel = get_analog_item_bar_cur_pos(app, 220, 322, 0, 2);
							res = sel*65535/322;
							
							app.help_idx_sta = (short)((( tbl2.Length-15)*30)*res/65535);
						}
						else if((app.joyCnt & 1) != 0 || cnt == 3)
						{
							app.genCnt += 2;
							if(app.genCnt > 28) {
								app.genCnt = 28;
							}
							if(app.help_idx_sta > 0) {
								app.help_idx_sta -= (short)(6*app.genCnt);
								if(app.help_idx_sta < 0) {
									app.help_idx_sta = 0;
								}
							} else {
								app.help_idx_sta = (short)((tbl2.Length - 15)*30);
								if(app.help_idx_sta < 0) {
									app.help_idx_sta = 0;
								}
							}
						}
						else if((app.joyCnt & 8) != 0 || cnt == 4)
						{
							app.genCnt += 2;
							if(app.genCnt > 28) {
								app.genCnt = 28;
							}
							if(app.help_idx_sta+450 == tbl2.Length*30) {
								app.help_idx_sta = 0;
							} else {
								app.help_idx_sta += (short)(6*app.genCnt);
								if(app.help_idx_sta+450 > tbl2.Length*30) {
									app.help_idx_sta = (short)(tbl2.Length*30 - 450);
								}
							}
						}
						else if((app.joyCnt & 128) != 0 || cnt == 1)
						{
							if(app.help_idx_sta > 0) {
								app.help_idx_sta -= 210;
								if(app.help_idx_sta < 0) {
									app.help_idx_sta = 0;
								}
							} else {
								app.help_idx_sta = (short)((tbl2.Length-15)*30);
								if(app.help_idx_sta < 0) {
									app.help_idx_sta = 0;
								}
							}
						}
						else if((app.joyCnt & 64) != 0 || cnt == 2)
						{
							if(app.help_idx_sta+450 == tbl2.Length*30) {
								app.help_idx_sta = 0;
							} else {
								app.help_idx_sta += 210;
								if(app.help_idx_sta+450 > tbl2.Length*30) {
									app.help_idx_sta = (short)(tbl2.Length*30 - 450);
								}
							}
						}
						
						// Releasing both bits 1 and 8 resets genCnt, so acceleration restarts from
						// the beginning.
						if((app.joy & 9) == 0) {
							app.genCnt = 0;
						}
					}
				}
			}
		}
		
		// Exit path used when help was opened from the title. A pending end flag restores the
		// saved phase, BGM and title cursor. SOFT1 on the grid sets that flag, while SOFT1 on a
		// text page unloads the picture and returns to the grid.
		if(app.title_jump != 0 && app.menu_act_time == 0)
		{
			if(app.title_menu_end_flg != 0)
			{
				app.gamPha = app.bk_gamPha;
				bgm_req(app,app.bk_bgm);
				app.sftKeyChg = 3;
				app.sftKeyChg2 = 0;
				app.not_flip_cnt = 1;
				if(app.title_jump != 0) {
					app.sftKeyChg2 = 0;
					app.sftKeyChg2 = 7;
				}
				sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
				app.title_jump = 0;
				app.sys_menu_pha = (sbyte)0;
				app.title_menu_end_flg = 0;
				GSYS.res_unload_req_flg = 1;
			}
			else if((app.joyTrg&_KEY_DIR_SOFT1) != 0)
			{
				snd_req_sub(app,15, 1);
				if(app.sys_menu_pha == 0 || (app.joyTrg&_KEY_DIR_SOFT1) == 0)
				{
					app.title_menu_end_flg = 1;
					app.sftKeyChg = 0;
				}
				else
				{
					image_delete(app,(int)KEY_DIR_28);
					app.sys_menu_pha = (sbyte)0;
				}
			}
		}
	}

	/// <summary>
	/// Phase 0 draws the eight topic buttons. Phase 1 draws the visible lines of the current topic
	/// with inline markup, plus a scrollbar and the topic heading.
	/// </summary>
	private void menu_help_draw(GameLib app)
	{
		int sx = 463;
		int y_ = 134;
		
		// Colour palette selected by the digit after an '@' tag; it has six entries.
		int[] cc_tbl = new int[] {0x6C00FF,0x815E2D,0x5E4BED,0x1EA2AE,0x4BECFF,0x4BECFF};
		
		snd_on_off_chk(app);
		
		if(app.sys_menu_pha == 0)
		{
			for(int i=0; i<8; i++)
			{
				// Two columns 496 px apart and rows 110 px apart; for example, i=5 lands at
				// 505,358.
				sx = 9+((i%2)*496);
				y_ = 138+(i/2)*110;
				
				int mode = 32;
				int style = 1;
				
				__setColor(app,0xFFFFFF);
				
				if(i == app.help_sub_idx && app.sys_save[31] != 0) {
					mode = 0x4040;
					__setColor(app,0xFFFF00);
					
					setHutiColor(app,0);
					
					style |= 4;
				}
				
				draw_win_cur_area(
					app,
					sx,
					y_,
					446,
					88,
					mode,
					KEY_DIR_0+i );
				
				if(japan) {
					drawString_sub(app, help_head[i],sx+223,y_+KEY_DIR_19,style);
				} else {
					drawString_sub(app, e_help_head[i],sx+223,y_+KEY_DIR_19,style);
				}
			}
		}
		else
		{
			int idx = (int)app.help_idx_sta/30;
			int bar = (int)app.help_idx_sta%30;
			
			drag_area_set(0,4,KEY_ALL_WORK_IDX,863,516,0,0,0,0,0,0,0,0);
			// Clips to the 450 px text window starting at y 134, which matches 15 rows of 30 px.
			setClipPush();
			setClip(0,134,960,450);
			
			int num = 15;
			
			if(bar != 0) ++num;
			
			string[] tbl2;
			
			if(japan) {
				setFont(0,26);
				tbl2 = help[(int)app.help_sub_idx];
			} else {
				setFont(0,22);
				tbl2 = e_help[(int)app.help_sub_idx];
			}
			
			// The left margin stays 463; each line restores it before applying its own '$' offset.
			int x = sx;
			
			for(int n=0; n<num; n++)
			{
				if(n >= tbl2.Length) {
					break;
				}
				
				int cp = 0;
				
				sx = x;
				
				// Markup order is any number of four-character '#NNN' picture tags, then an
				// optional '$N$' x offset, then an optional '@D' colour, then '*' for centred text
				// or plain text. Empty lines only advance y.
				if(tbl2[(n+0)+idx].Length > 0)
				{
					__setColor(app,0x000000);
					
					while(tbl2[(n+0)+idx][cp] == '#')
					{
						int grn_num;
						
						grn_num = int.Parse(tbl2[(n+0)+idx].Substring(cp+1,3));
						
						if(help_ptn_tbl[grn_num][0] >= 0)
						{
							draw_ptn(app,help_ptn_tbl[grn_num][0],help_ptn_tbl[grn_num][1],(y_+help_ptn_tbl[grn_num][2])-bar);
						}
						
						cp += 4;
					}
					
					if(tbl2[(n+0)+idx][cp] == '$')
					{
						int cc;
						int cnt = 1;
						
						// Scans for the closing '$'. For "$40$Text", cnt stops at 3, so the offset
						// is 40 and cp becomes 4.
						while(tbl2[(n+0)+idx][cp+cnt] != '$') {
							++cnt;
							if(cp + cnt >= tbl2[(n+0)+idx].Length) {
								break;
							}
						}
						
						cc = int.Parse(tbl2[(n+0)+idx].Substring(cp+1,cnt-1));
						
						sx += cc;
						cp += cnt+1;
					}
					
					if(tbl2[(n+0)+idx][cp] == '@')
					{
						int cc;
						
						// For example, "@3" selects 0x1EA2AE and skips two characters.
						cc = int.Parse(tbl2[(n+0)+idx].Substring(cp+1,1));
						__setColor(app,cc_tbl[cc]);
						cp += 2;
					}
					
					if(tbl2[(n+0)+idx][cp] == '*')
					{
						drawStringCenter(tbl2[(n+0)+idx].Substring(cp+1), 479, y_-bar);
					}
					else
					{
						_drawString(tbl2[(n+0)+idx].Substring(cp), sx, y_-bar);
					}
				}
				
				y_ += 30;
			}
			
			setClipPop();
			
			// The scrollbar is given total height Length*30, visible height 450 and the current
			// offset.
			draw_item_bar_analog(app,910,190,382,tbl2.Length*30,450,(int)app.help_idx_sta);
			
			__setColor(app,0xFFFFFF);
			
			setHutiColor(app,0);
			
			if(japan) {
				drawString_sub(app, help_head[(int)app.help_sub_idx], 480,10,5);
			} else {
				drawString_sub(app, e_help_head[(int)app.help_sub_idx], 480,10,5);
			}
		}
	}
	
	/// <summary>
	/// From the grid, this restores the main menu cursor and title and closes help. From a text
	/// page, it only drops the picture and goes back to the grid.
	/// </summary>
	private void menu_help_ret(GameLib app)
	{
		if(app.sys_menu_pha == 0)
		{
			sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
			app.sub_cock_draw_cancel_flg = 0;
			app.genCnt = 0;
			
			if(japan) {
				app.menu_title = "MENU";
			} else {
				app.menu_title = "Menu";
			}
			
			kill_menu();
		}
		else
		{
			image_delete(app,(int)KEY_DIR_28);
			app.sys_menu_pha = (sbyte)0;
		}
	}
	
	
	/// <summary>
	/// Builds the list for group 0. Focus starts on the list when it has items and select was not
	/// pressed this frame; otherwise it starts on the group tabs (selSys 0).
	/// </summary>
	private void menu_item_init(GameLib app)
	{
		app.sftKeyChg = 3;
		app.sftKeyChg2 = 0;
		
		app.have_item_list_max = 0;
		app.show_item_sel = 0;

		app.selGrp = 0;
		app.selSys = 0;
		app.itemIdx = (short)(app.itemIdxSta = 0);
		
		app.player_max = (sbyte)player_num_get(app);
		
		item_list_make(app,0);
		
		if((app.joyTrg&_KEY_DIR_SELECT) == 0 && app.have_item_list_max > 0) {
			app.selSys = 1;
		}
		
		sel_ctrl_init(app, 1, app.selGrp, 5);
		
		GSYS.res_unload_req_flg = 1;
		
		app.genCnt = 0;
		
		drag_button_init(0, 1, 376, 100, app.have_item_list_max, 3, 2, (int)app.itemIdxSta);
		
		if(japan) {
			app.menu_title = "ITEM";
		} else {
			app.menu_title = "Item";
		}
		
		add_menu(new Delegate(menu_item_ctrl), new Delegate(menu_item_draw), new Delegate(menu_item_ret));
	}
	
	private void menu_item_ctrl(GameLib app)
	{
		int sel = 0, bf;
		int buf = 0;
		// Maps each group tab 0..4 to the list kind passed to item_list_make; the mapping is
		// currently the identity.
		int[] grp_item_tbls = new int[]{0,1,2,3,4};

		if((app.mnuFlg&(1<<27)) != 0)
		{
			// genCnt 0 is the question step. Touch keys pick Yes/No in selAsk, and tapping the
			// current choice confirms. Yes deletes the item, resets the list and rebuilds the drag
			// buttons, and genCnt 1 then waits for a dismiss key.
			if(app.genCnt == 0)
			{
				if((app.joyCnt & 1225) == 0 && (app.joyTrg&0x3000) != 0)
				{
					sel = (int)get_sc_key_idx(app.joyTrg&0x3000);
					if(app.selAsk != sel) {
						app.selAsk = sel;
						
						if(touch_mode == 0) {
							snd_req_sub(app,13, 1);
						} else {
							buf = 1;
						}
					} else {
						buf = 1;
					}
				}
				
				if((app.joyTrg&_KEY_DIR_SELECT) != 0 || buf != 0)
				{
					snd_req_sub(app,14, 1);
					if(app.selAsk == 0)
					{
						app.genCnt = 1;
						del_have_wep_item(app,app.shop_item_list[app.itemIdx],0);
						item_reset(app,3,2,0);
						drag_button_init(0, 1, 377, 100, app.have_item_list_max, 3, 2, (int)app.itemIdxSta);
					}
					else
					{
						app.mnuFlg &= ~(1<<27);
						app.use_item_num = -1;
					}
				}
				else if((app.joyTrg&0xC0) != 0)
				{
					snd_req_sub(app,13, 1);
					// Adding 1 and masking with 1 toggles selAsk between 0 and 1.
					app.selAsk = ((app.selAsk+1) & 1);
				}
			}
			else if((app.joyTrg&0x1400) != 0)
			{
				snd_req_sub(app,14, 1);
				app.mnuFlg &= ~(1<<27);
				app.use_item_num = -1;
				app.genCnt = 0;
				// When the discard emptied the list, focus returns to the group tabs.
				if(app.have_item_list_max <= 0) {
					app.selSys = 0;
					sel_ctrl_init(app, 1, app.selGrp, 5);
				}
			}
		}
		else if((app.mnuFlg & (1<<7)) == 0 && app.item_chg_flg == 0)
		{
			// Touch keys in 0x1F000 select a group tab. Changing the group rebuilds the list and
			// resets the cursor, and bf skips all other list input this frame.
			if((app.joyCnt & 1225) == 0 && (app.joyTrg&0x1F000)!=0)
			{
				sel = (int)get_sc_key_idx(app.joyTrg&0x1F000);
				
				if(app.selGrp != sel) {
					snd_req_sub(app,13, 1);
					app.selGrp = sel;
					app.itemIdx = (short)(app.itemIdxSta = 0);
					item_list_make(app, grp_item_tbls[app.selGrp]);
					
					drag_button_init(0, 1, 376, 100, app.have_item_list_max, 3, 2, (int)app.itemIdxSta);
					sel_ctrl_init(app, 1, app.selGrp, 5);
					
					app.selSys = 0;
					if(app.have_item_list_max > 0) {
						app.selSys = 1;
					}
					
					app.sftKeyChg2 = 0;
					if(app.selGrp == 1) {
						app.sftKeyChg2 = 22;
					}
				}
				
				bf = 1;
			} else {
				bf = 0;
			}
			if(bf == 0)
			{
				if((app.joy&_KEY_DIR_ANA_ALL3) != 0 && drag_button_stat_chk(0) == 0)
				{
					// Keeps the cursor's offset inside the visible window while the scrollbar
					// moves the window start. For example, cursor 7 with start 4 has offset 3; a
					// new start of 10 gives 13, clamped to the last item.
					int idx_sta = (app.itemIdx - app.itemIdxSta);
					if(app.battle_flg) {
						analog_item_start_idx_move(app,2, 166, 332, 102, 0, (int)app.have_item_list_max, 5, 1, ref app.itemIdxSta);
					} else {
						analog_item_start_idx_move(app,2, 236, 226, 106, 0, (int)app.have_item_list_max, 6, 2, ref app.itemIdxSta);
					}
					
					app.itemIdx = (short)(app.itemIdxSta + idx_sta);
					if(app.itemIdx >= app.have_item_list_max) {
						app.itemIdx = (short)(app.have_item_list_max-1);
					}
					
					drag_button_idx_chk(0, (int)app.itemIdxSta);
				}
				else
				{
					// Remembers whether select was pressed, so moving focus from tabs to the list
					// plays sound 14 for select and 13 otherwise.
					int cnt = ((app.joyTrg&_KEY_DIR_SELECT) == 0 ? 0 : 1);
					int item_work = app.itemIdx;
					
					if(app.battle_flg) {
						app.itemIdx = (short)item_list_ctrl(app,app.itemIdx,(int)app.itemIdxSta,0,5,0);
					} else {
						app.itemIdx = (short)item_list_ctrl(app,app.itemIdx,(int)app.itemIdxSta,0,6,0);
					}

					if((app.joyTrg&_KEY_DIR_SELECT) != 0 || buf != 0)
					{
						if(app.have_item_list_max > 0)
						{
							// Select on the tabs only moves focus to the list; select on the list
							// uses the item, but only in group 0.
							if(app.selSys == 0)
							{
								if(cnt == 0) {
									snd_req_sub(app,13, 1);
								} else {
									snd_req_sub(app,14, 1);
								}
								app.selSys = 1;
							}
							else if(app.selGrp == 0)
							{
								app.joy_wait = 3;

								if(app.battle_flg)
								{
									// In battle, an item with type 25 is refused while every
									// battle member is living. Otherwise the battle enters target
									// phase 6, or phase 7 with a skill index for type 27, and the
									// previous phase is pushed on ret_btl_pha.
									if(item_dat_tbl[app.have_item_list[app.itemIdx]][2] != 25 || living_chr_get(app, 0) != app.btl_ply_max )
									{
										int pha_bk = app.btl_pha;
										app.btl_pha = 6;
										app.btl_com_dat = 3;
										app.tag_set_flg = false;
										app.not_flip_cnt = 1;
										
										if(item_dat_tbl[app.have_item_list[app.itemIdx]][2] == 27)
										{
											app.area_check = 0;
											app.btl_pha = 7;
											app.skillIdxSta = item_effect_no_tbl[app.have_item_list[app.itemIdx]][4];
											
											fast_tag_set_sub(app,1,0,item_effect_no_tbl[app.have_item_list[app.itemIdx]][1]);
										}
										else
										{
											fast_tag_set_sub(app,0,0,item_effect_no_tbl[app.have_item_list[app.itemIdx]][1]);
										}
										
										snd_req_sub(app,14, 1);
										
										app.ret_btl_pha[app.ret_btl_pha_idx++] = pha_bk;
									}
								}
								else
								{
									// The field-use flag lives at scr_flg[660+id], or at
									// scr_flg[600+id-272] for ids of 272 and above; for example,
									// id 275 checks scr_flg[603]. Use also needs bit 16 of the
									// item's first table entry.
									int ssd_on2_idx = 660;
									int item2 = app.have_item_list[app.itemIdx];
									if(app.have_item_list[app.itemIdx] >= 272) {
										ssd_on2_idx = 600;
										item2 = app.have_item_list[app.itemIdx]-272;
									}
									
									if(app.scr_flg[ssd_on2_idx+item2] != 0 && (item_dat_tbl[app.have_item_list[app.itemIdx]][0]&16) != 0)
									{
										snd_req_sub(app,14, 1);
										
										app.sftKeyChg2 = 0;
										// These types enter use mode 2 with a single-entry
										// selection. Type 41 warps only when scr_hensu[256] and
										// [299] are both zero. All other types choose among
										// player_max members.
										if(item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_24 || item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_26 || item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_27 || (item_dat_tbl[app.have_item_list[app.itemIdx]][2] >= 6 && item_dat_tbl[app.have_item_list[app.itemIdx]][2] <= 8))
										{
											app.item_use_mode = (sbyte)2;
											
											sel_ctrl_init(app, 0, app.selUse, 1);
											
											app.mnuFlg |= 128;
											
											app.sub_cock_draw_cancel_flg = 1;
										}
										else if(item_dat_tbl[app.have_item_list[app.itemIdx]][2] == 41)
										{
											if(app.scr_hensu[256] == 0 && app.scr_hensu[299] == 0)
											{
												app.mnuFlg |= (1<<20);
												
												menu_item_warp_init(app,new Delegate(menu_item_draw));
												
												app.item_use_mode = (sbyte)1;
											}
											else
											{
												app.sftKeyChg = 0;
												app.dialogFlg = 2;
												if(japan) {
													dialog(app,"使用出来ませんでした｡");
												} else {
													dialog(app,"Cannot use!");
												}
											}
										}
										else
										{
											app.item_use_mode = (sbyte)1;
											
											sel_ctrl_init(app, 0, app.selUse, app.player_max);
											
											app.mnuFlg |= 128;
											
											app.sub_cock_draw_cancel_flg = 1;
											
											if(item_dat_tbl[app.have_item_list[app.itemIdx]][2] <= KEY_DIR_5 || (item_dat_tbl[app.have_item_list[app.itemIdx]][2] >= KEY_DIR_17 && item_dat_tbl[app.have_item_list[app.itemIdx]][2] <= KEY_DIR_22))
											{
												app.sftKeyChg2 = 12;
											}
										}
										
										// Records the item being used so the use step can act on
										// it; for types 41 and 6..8-style entries this is set as
										// well.
										app.use_item_num = app.have_item_list[app.itemIdx];
										app.use_item_wait_cnt = 0;
										app.last_cur_col = app.cur_col;
										app.max_use_mode = 0;
									}
								}
								
							}
						}
					}
					else if(app.selGrp == 1 && app.selSys == 1 && app.have_item_list_max > 0 && (app.joyTrg&512) != 0)
					{
						snd_req_sub(app,14, 1);
						
						if((item_dat_tbl[app.have_item_list[app.itemIdx]][0]&USER_KEY_BUTTON_MAX) != 0)
						{
							app.sftKeyChg = 0;
							app.dialogFlg = 2;
							if(japan) {
								dialog(app,"このアイテムは捨てられません｡");
							} else {
								dialog(app,"Cannot discard!");
							}
						} else {
							app.mnuFlg |= (1<<27);
							app.use_item_num = app.have_item_list[app.itemIdx];
							app.selAsk = 0;
						} 
					}
					else if(app.selSys == 0 && item_work != app.itemIdx)
					{
						if(app.have_item_list_max > 0)
						{
							app.selSys = 1;
						}
					}
					else if(app.selSys == 0)
					{
						sel = sel_ctrl(app);
						if(sel != app.selGrp)
						{
							app.selGrp = sel;
							app.itemIdx = (short)(app.itemIdxSta = 0);
							item_list_make(app, grp_item_tbls[app.selGrp]);
							if(app.battle_flg) {
								drag_button_init(0, 1, 364, 102, (int)app.have_item_list_max, 5, 1, (int)app.itemIdxSta);
							} else {
								drag_button_init(0, 1, 376, 100, (int)app.have_item_list_max, 3, 2, (int)app.itemIdxSta);
							}
							app.sftKeyChg2 = 0;
							if(app.selGrp == 1) {
								app.sftKeyChg2 = 22;
							}
						}
					}
					else
					{
						// Focus on the list: moves the item cursor with the battle or field
						// layout, then syncs the drag buttons to the window start.
						if(app.battle_flg) {
							item_csr_ctrl(app,5, app.have_item_list_max, 1);
						} else {
							item_csr_ctrl(app,3, app.have_item_list_max, 2);
						}
						drag_button_idx_chk(0, (int)app.itemIdxSta);
					}
				}
			}
		}
	}
}
