/*
 * Draws the battle screen's command buttons, its enemy target picker and a timed battle message
 * line, and queues 2D effects so they spawn later. draw_2d_req writes a request into the first
 * free slot of app.draw_2d_req_efe_tbl, and draw_2d_req_draw later sends each occupied slot to
 * efe_particle_set, so a queued effect appears only once that flush runs. btl_cock_draw uses
 * app.btl_pha to choose between the command row and the target panels. It draws sprites with
 * SprReqSub and usually registers a sys_key_req touch area beside each one. btl_moji_disp draws
 * the message log and counts down app.moji_time, and clears app.btl_moji_flg when the count runs
 * out.
 */
using UnityEngine;

public partial class gameSystem {


	/// <summary>
	/// Key ids for the command buttons, indexed first by app.btl_com_pha and then by button
	/// position; each is the id given to sys_key_req for that button's touch area.
	/// </summary>
	private int[][] b_key_tbl;

	/// <summary>
	/// Area ids for the four target slots, turned into a battler index by area_emy_idx_get;
	/// b_chk_area2 is used instead when app.scr_hensu[317] is 87 or 94.
	/// </summary>
	private int[] b_chk_area;

	private int[] b_chk_area2;


	/// <summary>
	/// Stores the effect number and (x, y) in the first of the ten slots whose first cell is -1,
	/// then stops; if all ten are taken the request is dropped. Nothing is drawn here, and the slot
	/// waits for draw_2d_req_draw.
	/// </summary>
	void draw_2d_req (GameLib app, int efe_no, int x, int y) {
		for (int i = 0; i < 10; i++) {
			if (app.draw_2d_req_efe_tbl [i] [0] == -1) {
					app.draw_2d_req_efe_tbl[i][0] = efe_no;
					app.draw_2d_req_efe_tbl[i][1] = x;
					app.draw_2d_req_efe_tbl[i][2] = y;
					break;
			}
		}
	}

	/// <summary>
	/// Spawns each queued effect through efe_particle_set with its stored number and position and
	/// fixed values for every other argument. It then sets the slot back to -1, so each request
	/// fires once and the slot can be reused.
	/// </summary>
	void draw_2d_req_draw (GameLib app) {

		for(int i=0;i<10;i++) {
			if(app.draw_2d_req_efe_tbl[i][0] != -1) {
				efe_particle_set(
						app.draw_2d_req_efe_tbl[i][0],
						app.draw_2d_req_efe_tbl[i][1],
						app.draw_2d_req_efe_tbl[i][2]
						,0,0,1,1,0,new Vector3(0,0,0),new Vector3(0,0,0),""
				);
				app.draw_2d_req_efe_tbl[i][0] = -1;
			}
		}
	}
	
	/// <summary>
	/// Draws either the command row or the enemy target panels, chosen by app.btl_pha, and then the
	/// auto-battle button over both. A touch area is registered next to a drawn button unless the
	/// button is greyed out or a transition is running.
	/// </summary>
	void btl_cock_draw (GameLib app) {
		int i, j, k, l, up, uv, uaa;
		int n10;
		
		// Button layout for each command phase, stored as triples of sprite index, x and y. Row 0
		// holds five buttons (352, 404, 346, 355, 350) and row 1 holds four (347, 348, 351, 349).
		// The loop reads entry i at i*3, i*3+1 and i*3+2, so each row's length must match n10.
		int[][] kyara_9slice = new int [][] {
				new int []{352,828+screen_ofx,378+screen_ofy,404,-screen_ofx+KEY_DIR_8,445+screen_ofy,346,828+screen_ofx,250+screen_ofy,355,-screen_ofx+KEY_DIR_8,350+screen_ofy,350,828+screen_ofx,0-screen_ofy},
				new int []{347,828+screen_ofx,378+screen_ofy,348,828+screen_ofx-128,378+screen_ofy,351,828+screen_ofx,250+screen_ofy,349,828+screen_ofx-128,250+screen_ofy}
		};
		

		// When bit 2048 of app.cptDrw is set, nothing in this method is drawn, the auto button
		// included.
		if((app.cptDrw & 2048) != 0) { return; }

		// The command row shows in phase 2 when neither a combo replay nor the opening movement is
		// running. It also shows in phase 23 while the acting battler (the head of
		// app.btl_act_que_tbl) has bit 65536 of btl_chr_flg3 clear.
		if((app.btl_pha == 2 && !app.bcombo_ply_flg && !app.btl_start_mov)
				|| (app.btl_pha == 23 && (app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) == 0)) {
			// Buttons appear only for a player-side actor (index below btl_ply_max) whose
			// btl_chr_flg bit 4 is clear, and only outside auto battle.
			if(app.btl_act_que_tbl[0] < app.btl_ply_max && (app.btl_chr_flg[app.btl_act_que_tbl[0]] & 4) == 0 && !app.btl_auto_flg) {
				// Phase 0 has five buttons and any other phase has four, matching the row lengths
				// in kyara_9slice.
				n10=5;

				if(app.btl_com_pha != 0) {
					n10=4;
				}

				for(i=0; i<n10; i++) {
					// j starts at sprite 345, the plate drawn under most buttons. k is the colour
					// value passed to SprReqSub and stays 100 unless a case below dims it.
					j=345;
					k=100;
					// Button 347 uses KEY_DIR_ANA_ALL instead of 100 when bit 33554432 of the
					// actor's btl_chr_flg2 is set.
					if(kyara_9slice[app.btl_com_pha][i*3] == 347 && (app.btl_chr_flg2[app.btl_act_que_tbl[0]] & 33554432) != 0) {
						k=KEY_DIR_ANA_ALL;
					}
					
					l=0;
					// When app.scr_hensu[KEY_DIR_8] is below 95, or while trans_chg_flg is set,
					// button 351 is left out and button 349 moves 64 pixels right.
					if(app.scr_hensu[KEY_DIR_8] < 95 || app.trans_chg_flg) {
						if(kyara_9slice[app.btl_com_pha][i*3] == 351) { continue; }
						if(kyara_9slice[app.btl_com_pha][i*3] == 349) { l=64; }
					}
					
					// While trans_action_time is non-zero, every button takes KEY_DIR_ANA_ALL and
					// no touch areas are registered. Otherwise the fifth phase-0 button (sprite
					// 350) is hidden unless btl_esc_flg is set.
					if (app.trans_action_time != 0) {
						k = KEY_DIR_ANA_ALL;
					} else if(i == 4 && !app.btl_esc_flg && app.btl_com_pha == 0) {
						continue;
					}

					// The selected button (app.selBtlBk) is drawn with icade_col_par_get() when
					// sys_save[KEY_DIR_19] is set, and with 100 otherwise. A dimmed k takes
					// priority over this selected look.
					if(app.selBtlBk == i && k == 100) {
						// Sprites 404 and 355 are drawn without the 345 plate underneath.
						if(kyara_9slice[app.btl_com_pha][i*3] != 404 && kyara_9slice[app.btl_com_pha][i*3] != 355) {
							SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
									kyara_9slice[app.btl_com_pha][i*3+1]+l,kyara_9slice[app.btl_com_pha][i*3+2],
									app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
									0,0,100,100,0,-1,0,100,app.sys_save[KEY_DIR_19] != 0 ? icade_col_par_get() : 100);
						}
	
						j=kyara_9slice[app.btl_com_pha][i*3];
						// If bit 65536 of the actor's btl_chr_flg3 is set, sprite 351 is replaced
						// by 184, and that replacement j also sets the size of the touch area
						// below.
						if(j == 351 && (app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) != 0) { j=184; }
	
						SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
								kyara_9slice[app.btl_com_pha][i*3+1]+l,kyara_9slice[app.btl_com_pha][i*3+2],
								app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
								0,0,100,100,0,-1,0,100,app.sys_save[KEY_DIR_19] != 0 ? icade_col_par_get() : 100);
					}
					else {
	
						if(kyara_9slice[app.btl_com_pha][i*3] != 404 && kyara_9slice[app.btl_com_pha][i*3] != 355) {
							SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
									kyara_9slice[app.btl_com_pha][i*3+1]+l,kyara_9slice[app.btl_com_pha][i*3+2],
									app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
									0,0,100,100,0,-1,0,100,k);
						}
	
						j=kyara_9slice[app.btl_com_pha][i*3];
						if(j == 351 && (app.btl_chr_flg3[app.btl_act_que_tbl[0]] & 65536) != 0) { j=184; }
	
						SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
								kyara_9slice[app.btl_com_pha][i*3+1]+l,kyara_9slice[app.btl_com_pha][i*3+2],
								app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
								0,0,100,100,0,-1,0,100,k);
					}
					if(app.trans_action_time == 0) {
						// The first phase-0 button (352) gets a wider area anchored at x 514:
						// width 440+screen_ofx and height 150 plus the sprite height, so it is 440
						// wide when screen_ofx is 0. Every other button's area is exactly its
						// sprite's box, shifted by l.
						if(app.btl_com_pha == 0 && kyara_9slice[app.btl_com_pha][i*3] == 352) {
							sys_key_req(b_key_tbl[app.btl_com_pha][i],514,kyara_9slice[app.btl_com_pha][i*3+2],440+screen_ofx,150+get_ptn_height(app,j),1,2);
						}
						else {
							sys_key_req(b_key_tbl[app.btl_com_pha][i],kyara_9slice[app.btl_com_pha][i*3+1]+l,kyara_9slice[app.btl_com_pha][i*3+2],get_ptn_width(app,j),get_ptn_height(app,j),1,2);
						}
					}
				}
			}
		}
		else if(app.btl_pha == 7) {
			// Phase 7 is target selection: up to four enemy slots in a 2x2 grid, or three panels
			// side by side when scr_hensu[317] is 87 or 94.
			bool[] t_flg = new bool[4];
			
			int n8,n9,n11;
			
			string n12 = string.Empty;
			
			// n8 is half the panel area's width and n9 half its height, so the area runs from 514
			// to 514+2*n8 across and rises 2*n9 above n11+screen_ofy. At screen_ofx 0, n8 is 222
			// and each grid cell is 222 by 102.
			n8=(int)(444+screen_ofx)/2;
			n9=102;
			n11=540;
			
			// If bit 67108864 of btl_chr_flg2 is set on the first enemy index (btl_ply_max), the
			// slots are replaced by one full-width panel for that enemy, keyed as KEY_DIR_0. Its
			// styles 20480 and 18432 equal 0x1000|0x4000 and 0x800|0x4000, the same styles a
			// targeted slot gets below.
			if((app.btl_chr_flg2[app.btl_ply_max] & 67108864) != 0) {
				window_draw3(app,514,n11+screen_ofy-n9,n8*2,n9*2,20480);
				window_draw3(app,514,n11+screen_ofy-n9,n8*2,n9*2,18432);
				sys_key_req(KEY_DIR_0,514,n11+screen_ofy-n9,n8*2,n9*2,1,2);
				
				set_font_type2(KEY_DIR_12);
				__setColor(app,0xFFFFFF);
				setHutiColor(app,0);
				drawString_sub(app,emy_name_get(app,app.btl_ply_max),n8+517,n11+screen_ofy-n9+(n9-KEY_DIR_0),5);

				j=370;
				SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
						n8+514-KEY_DIR_6,n11+screen_ofy-6-n9,app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
						0,0,75,75,0,-1,0,100,icade_col_par_get());
			}
			else {
				// First pass: each slot gets a framed panel, a name and a touch area. Empty or
				// defeated slots get a grey dash and no touch area.
				for(i=0; i < 4; i++) {
					
					t_flg[i]=false;
					if(app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94) {
						j=area_emy_idx_get(app,b_chk_area2[i]);
					}
					else {
						j=area_emy_idx_get(app,b_chk_area[i]);
					}
	
					// A slot counts as filled only if area_emy_idx_get returned a battler (not -1)
					// whose HP is above zero.
					if(j != -1 && app.btl_chr_hp[j] > 0) {
						
						if(app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94) {
	
							// When target_set_chk is non-zero, 0x4000 is ORed into both window
							// styles of the slot.
							k=0;
							if(target_set_chk(app,j) != 0) {
								k=0x4000;
								t_flg[i]=true;
							}
	
							// In the three-panel layout, slot 1 is the centre panel, n8 wide; the
							// others are n8/2 wide at x 514+1.5*n8-(i/2)*1.5*n8. With n8 at 222,
							// slot 0 sits at 847, slot 1 at 625, and slots 2 and 3 both at 514,
							// which fills 514 to 958.
							if(i==1) {
								window_draw3(app,514+n8-n8/2,n11+screen_ofy-n9,n8,n9*2,0x1000 | k);
								window_draw3(app,514+n8-n8/2,n11+screen_ofy-n9,n8,n9*2,0x800 | k);
							}
							else {
								window_draw3(app,514+(n8+n8/2)-i/2*n8-i/2*(n8/2),n11+screen_ofy-n9,n8/2,n9*2,0x1000 | k);
								window_draw3(app,514+(n8+n8/2)-i/2*n8-i/2*(n8/2),n11+screen_ofy-n9,n8/2,n9*2,0x800 | k);
							}
							
							set_font_type2(KEY_DIR_7);
							__setColor(app,0xFFFFFF);
							setHutiColor(app,0);
							// The name is greyed and gets no touch area in two cases. One is the
							// attack command (btl_com_dat 1) when btl_atk_chk returns 0. The other
							// is any other command whose skill has 4 to 6 in column 3 of
							// skill_data_tbl, against an enemy at btl_chr_pos 1 that is not of
							// size 2, 4 or 6.
							if((app.btl_com_dat == 1 && btl_atk_chk(app, j)  == 0)
								|| (app.btl_com_dat != 1
										&& app.btl_chr_size[j] != 4 && app.btl_chr_size[j] != 6
										&& app.btl_chr_size[j] != 2
										&& skill_data_tbl[app.skillIdxSta][3] >= 4
										&& skill_data_tbl[app.skillIdxSta][3] <= 6
										&& app.btl_chr_pos[j] == 1)
							) {
								__setColor(app,0xB4B4B4);
								
								if(i==1) {
									drawString_sub(app,emy_name_get(app,j),
											n8+514,n11+screen_ofy+(n9/2-KEY_DIR_0)-n9/2,1);
								}
								else {
									drawString_sub(app,emy_name_get(app,j),
											n8+514+n8/2+n8/4-i/2*n8-i/2*(n8/2),
											n11+screen_ofy+(n9/2-KEY_DIR_0)-n9/2,1);
								}
							}
							else {
								
								if(i==1) {
									drawString_sub(app,emy_name_get(app,j),
											n8+514,n11+screen_ofy+(n9/2-KEY_DIR_0)-n9/2,5);
									sys_key_req(KEY_DIR_0+i,514+n8-n8/2,n11+screen_ofy-i/2*n9-n9,n8,n9*2,1,2);
								}
								else {
									drawString_sub(app,emy_name_get(app,j),
											n8+514+n8/2+n8/4-i/2*n8-i/2*(n8/2),
											n11+screen_ofy+(n9/2-KEY_DIR_0)-n9/2,5);
									sys_key_req(KEY_DIR_0+i,514+(n8+n8/2)-i/2*n8-i/2*(n8/2),n11+screen_ofy-n9,n8/2,n9*2,1,2);
								}
							}
						}
						else {
							// In the grid, a size-4 enemy fills a full-height column, so it is
							// drawn only from slots 0 and 1. i%2 picks the right column (even i)
							// or the left (odd i), and i/2 picks the lower or upper row.
							if(app.btl_chr_size[j] != 4 || i < 2) {
								k=0;
								if(target_set_chk(app,j) != 0) {
									k=0x4000;
									t_flg[i]=true;
								}
	
								if(app.btl_chr_size[j] == 4) {
									window_draw3(app,514+n8-i%2*n8,n11+screen_ofy-n9,n8,n9*2,0x1000 | k);
									window_draw3(app,514+n8-i%2*n8,n11+screen_ofy-n9,n8,n9*2,0x800 | k);
								}
								else {
									window_draw3(app,514+n8-i%2*n8,n11+screen_ofy-i/2*n9,n8,n9,0x1000 | k);
									window_draw3(app,514+n8-i%2*n8,n11+screen_ofy-i/2*n9,n8,n9,0x800 | k);
								}
								
								set_font_type2(KEY_DIR_7);
								__setColor(app,0xFFFFFF);
								setHutiColor(app,0);
								if((app.btl_com_dat == 1 && btl_atk_chk(app, j)  == 0)
									|| (app.btl_com_dat != 1
											&& app.btl_chr_size[j] != 4 && app.btl_chr_size[j] != 6
											&& app.btl_chr_size[j] != 2
											&& skill_data_tbl[app.skillIdxSta][3] >= 4
											&& skill_data_tbl[app.skillIdxSta][3] <= 6
											&& app.btl_chr_pos[j] == 1)
								) {
									__setColor(app,0xB4B4B4);
									// When scr_hensu[317] is 97 to 100, an enemy whose btl_emy_no
									// (counted from btl_ply_max) is outside 162 to 165 gets a
									// two-line label. The lines are the emy_name_get_sub name and
									// "Lv" with btl_toppa_klv+1, in full-width characters when
									// japan is set, and continue then skips the plain name.
									if(app.scr_hensu[317] == 97
											|| app.scr_hensu[317] == 98
											|| app.scr_hensu[317] == 99
											|| app.scr_hensu[317] == 100
									) {
										if(app.btl_emy_no[j-app.btl_ply_max] != 162
												&& app.btl_emy_no[j-app.btl_ply_max] != 163
												&& app.btl_emy_no[j-app.btl_ply_max] != 164
												&& app.btl_emy_no[j-app.btl_ply_max] != 165) {
											if(japan) { n12 = "Ｌｖ" + get_str_large_num(app,app.btl_toppa_klv+1); }
											else { n12 = "Lv" + get_str_large_num(app,app.btl_toppa_klv+1); }
											if(app.btl_chr_size[j] == 4) {
												drawString_sub(app,emy_name_get_sub(app,j,0),
														n8+514+n8/2-i%2*n8,
														n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9-n9/2-10,1);
												drawString_sub(app,n12,
														n8+514+n8/2-i%2*n8,
														n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9-n9/2+20,1);
											}
											else {
												drawString_sub(app,emy_name_get_sub(app,j,0),
														n8+514+n8/2-i%2*n8,
														n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9-10,1);
												drawString_sub(app,n12,
														n8+514+n8/2-i%2*n8,
														n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9+20,1);
											}
											continue;
										}
									}
									if(app.btl_chr_size[j] == 4) {
										drawString_sub(app,emy_name_get(app,j),
												n8+514+n8/2-i%2*n8,
												n11+screen_ofy+(n9/2)-i/2*n9-KEY_DIR_0-n9/2,1);
									}
									else {
										drawString_sub(app,emy_name_get(app,j),
												n8+514+n8/2-i%2*n8,
												n11+screen_ofy+(n9/2)-i/2*n9-KEY_DIR_0,1);
									}
								}
								else {
									// Same label rule as the greyed branch above, but each label
									// also gets a touch area matching its panel.
									if(app.scr_hensu[317] == 97
											|| app.scr_hensu[317] == 98
											|| app.scr_hensu[317] == 99
											|| app.scr_hensu[317] == 100
									) {
										if(app.btl_emy_no[j-app.btl_ply_max] != 162
												&& app.btl_emy_no[j-app.btl_ply_max] != 163
												&& app.btl_emy_no[j-app.btl_ply_max] != 164
												&& app.btl_emy_no[j-app.btl_ply_max] != 165) {
											if(japan) { n12 = "Ｌｖ" + get_str_large_num(app,app.btl_toppa_klv+1); }
											else { n12 = "Lv" + get_str_large_num(app,app.btl_toppa_klv+1); }
											if(app.btl_chr_size[j] == 4) {
												drawString_sub(app,emy_name_get_sub(app,j,0),
														n8+514+n8/2-i%2*n8,
														n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9-n9/2-10,5);
												drawString_sub(app,n12,
														n8+514+n8/2-i%2*n8,
														n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9-n9/2+20,5);
												sys_key_req(KEY_DIR_0+i,514+n8-i%2*n8,n11+screen_ofy-i/2*n9-n9,n8,n9*2,1,2);
											}
											else {
												drawString_sub(app,emy_name_get_sub(app,j,0),
														n8+514+n8/2-i%2*n8,
														n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9-10,5);
												drawString_sub(app,n12,
														n8+514+n8/2-i%2*n8,
														n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9+20
												 ,5);
												sys_key_req(KEY_DIR_0+i,514+n8-i%2*n8,n11+screen_ofy-i/2*n9,n8,n9,1,2);
											}
											continue;
										}
									}
									if(app.btl_chr_size[j] == 4) {
										drawString_sub(app,emy_name_get(app,j),
												n8+514+n8/2-i%2*n8,
												n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9-n9/2,5);
										sys_key_req(KEY_DIR_0+i,514+n8-i%2*n8,n11+screen_ofy-i/2*n9-n9,n8,n9*2,1,2);
									}
									else {
										drawString_sub(app,emy_name_get(app,j),
												n8+514+n8/2-i%2*n8,
												n11+screen_ofy+(n9/2-KEY_DIR_0)-i/2*n9,5);
										sys_key_req(KEY_DIR_0+i,514+n8-i%2*n8,n11+screen_ofy-i/2*n9,n8,n9,1,2);
									}
								}
							}
						}
					}
					else if(app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94) {
						
						// The three-panel layout has no fourth slot; empty slots among the other
						// three get a grey dash.
						if(i != 3) {
							if(i==1) {
								window_draw3(app,514+n8-n8/2,n11+screen_ofy-n9,n8,n9*2,0x1000);
								window_draw3(app,514+n8-n8/2,n11+screen_ofy-n9,n8,n9*2,0x800);
								set_font_type2(KEY_DIR_7);
								__setColor(app,0xB4B4B4);
								drawString_sub(app,"－",514+n8,
										n11+screen_ofy-i/2*n9+(n9/2-KEY_DIR_1)-n9/2,1);	
							}
							else {
								window_draw3(app,514+(n8+n8/2)-i/2*n8-i/2*(n8/2),n11+screen_ofy-n9,n8/2,n9*2,0x1000);
								window_draw3(app,514+(n8+n8/2)-i/2*n8-i/2*(n8/2),n11+screen_ofy-n9,n8/2,n9*2,0x800);
	
								set_font_type2(KEY_DIR_7);
								__setColor(app,0xB4B4B4);
								drawString_sub(app,"－",514+n8+n8/2+n8/4-i/2*n8-i/2*(n8/2),
										n11+screen_ofy-i/2*n9+(n9/2-KEY_DIR_1)-n9/2,1);	
							}
						}
					}
					else {
						// An empty grid cell gets a frame with no target style and a grey dash.
						window_draw3(app,514+n8-i%2*n8,n11+screen_ofy-i/2*n9,n8,n9,0x1000);
						window_draw3(app,514+n8-i%2*n8,n11+screen_ofy-i/2*n9,n8,n9,0x800);

						set_font_type2(KEY_DIR_7);
						__setColor(app,0xB4B4B4);
						drawString_sub(app,"－",514+n8+n8/2-i%2*n8,n11+screen_ofy+(n9/2-KEY_DIR_1)-i/2*n9,1);
					}
				}

				// Second pass: draws slot icons, sprites 370 to 373, at 75% scale, placed
				// KEY_DIR_6 left of the centre of each slot's panel.
				for(i=0; i < 4; i++) {
					j=370+i;

					t_flg[i]=false;
					if(app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94) {
						k=area_emy_idx_get(app,b_chk_area2[i]);
					}
					else {
						k=area_emy_idx_get(app,b_chk_area[i]);
					}
	
					if(app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94) {
						if(i != 3) {
							if(i==1) {
								SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
										n8+514-KEY_DIR_6,n11+screen_ofy-6-n9,app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
										0,0,75,75,0,-1,0,100,t_flg[i] ? icade_col_par_get() : 100);
							}
							else {
								SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
										514+n8+n8/2+n8/4-i/2*n8-i/2*(n8/2)-KEY_DIR_6,n11+screen_ofy-6-n9,app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
										0,0,75,75,0,-1,0,100,t_flg[i] ? icade_col_par_get() : 100);
							}
						}
					}
					else {
						
						// A live size-4 enemy spans both rows, so only slots 0 and 1 get an icon,
						// and it is placed at the top edge of the full-height column.
						if(k != -1 && app.btl_chr_hp[k] > 0 && app.btl_chr_size[k] == 4) {
							if (i < 2) {
								SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
										514+n8+n8/2-i%2*n8-KEY_DIR_6,n11+screen_ofy-6-n9,app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
										0,0,75,75,0,-1,0,100,t_flg[i] ? icade_col_par_get() : 100);
							}
						}
						else {
							SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
									514+n8+n8/2-i%2*n8-KEY_DIR_6,n11+screen_ofy-i/2*n9-6,app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
									0,0,75,75,0,-1,0,100,t_flg[i] ? icade_col_par_get() : 100);
						}
					}
				}
			}
		}

		// The auto-battle button sits at the position of row 0's fourth entry (the 355 button) and
		// shows sprite 356 while btl_auto_flg_keep is set. Its touch area uses b_key_tbl[0][3] and
		// the size of sprite 345. The command row is skipped in auto battle, so this button takes
		// that entry's place.
		if(app.btl_auto_flg) {
			if(app.btl_auto_flg_keep) j=356; else j=355;
			SprReqSub(shared_data.all_img[(int)app.all_idx[j]],
					kyara_9slice[0][10],kyara_9slice[0][11],app.all_ptn[j*4],app.all_ptn[j*4+1],app.all_ptn[j*4+2],app.all_ptn[j*4+3],
					0,0,100,100,0,-1,0,100,100);
			sys_key_req(b_key_tbl[0][3],kyara_9slice[0][10],kyara_9slice[0][11],get_ptn_width(app,345),get_ptn_height(app,345),1,2);
		}
	}

	/// <summary>
	/// Draws the battle message log and, while app.moji_time is non-zero, the current action's
	/// target name. Once result_start_flg is set, nothing is drawn.
	/// </summary>
	void btl_moji_disp (GameLib app) {

		int up, uv, uaa;
		int rp = 0;
		int kLN = 0;
		

		if(!app.result_start_flg) {
			set_font_type2(KEY_DIR_12);

			btl_msg_log_draw(app);

			btl_msg_log_ctrl(app);
			
			if(app.moji_time != 0) {
				setFont(0,KEY_DIR_14);

				// If SYS_KEY_BUTTON_OFF is set in btl_moji_flg, the target name comes from the
				// item's effect entry for the item command (btl_com_dat 3), and from column 3 of
				// the selected skill otherwise.
				if((app.btl_moji_flg & SYS_KEY_BUTTON_OFF) != 0) {
					if(app.btl_com_dat ==  3) {
						skill_target_name_draw(app,item_effect_no_tbl[app.have_item_list[app.itemIdx]][1]);
					}
					else {
						skill_target_name_draw(app,skill_data_tbl[app.skillIdxSta][3]);
					}
				}
				
					// moji_time drops by one on each call, and reaching zero also clears
					// btl_moji_flg.
					app.moji_time--;
					if(app.moji_time <= 0) {
						app.moji_time=0;
						app.btl_moji_flg=0;
					}
					// In auto battle, outside conversation and unless auto_moji_non_kasoku_flg is
					// set, the remaining time is capped at 4. Starting from 30, it becomes 29 and
					// is capped to 4, then goes 3, 2, 1, 0, so the text clears on the fifth call.
					if(app.btl_auto_flg && !app.kaiwa_flg && !app.auto_moji_non_kasoku_flg && app.moji_time > 4) {
						app.moji_time=4;
					}
			}
		}
	}
}
