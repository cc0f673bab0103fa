using UnityEngine;

public partial class gameSystem {

    /// <summary>
    /// Draws the battle result screen and also advances its animations, so each call changes state
    /// in app as well as drawing. The steps are: a header with experience, gold and combo, then one
    /// panel per party slot with a level-up step, then a sliding skill banner while result_phase
    /// bit 2 is set, then an item list that opens while bit 1 is set.
    /// </summary>
    void btl_draw_result( GameLib app )
    {
	int a, b, c, d, e, f;
	string g;
	int h, i;
	int p, r, u;
	p = 0;
	r = 0;
	u = 0;
	if( app.gamPha != KEY_DIR_ASTER ){
	    shared_data.sys_window_flg |= KEY_DIR_20;
	} else {
	    shared_data.sys_window_flg &= ~32;
	}
	// Registers a key area the size of the screen. The negative screen offsets put its corner at
	// the top-left of the visible area. It goes through sys_key_req, so the widening described
	// there also applies here.
	sys_key_req( KEY_DIR_0, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2 );
	window_draw3( app, 0,  -screen_ofy, 960,  72, 8  );
	// Each party slot gets a 138 px tall band starting at y 82, so slot 2 starts at 82 + 2 * 138 =
	// 358. The per-slot drawing below uses the same formula for i.
	for( d = 0 ; d < app.btl_ply_max ; d++ ) {
	    window_draw3( app, 10,  82 + d * 138,  940,  134, 8  );
	} 

	set_font_type2( KEY_DIR_24 );
	__setColor( app, 0xffffff );
	setHutiColor( app, 0 );
	drawString_sub( app,  "Result", KEY_DIR_24, -screen_ofy + 4, 4 );
	draw_ptn( app,  68,  198,  -screen_ofy + 6  );
	draw_kazu_img_sub( app,  app.btl_get_exp,  1,  369,  -screen_ofy + 8,  60,  60,  0,  1,  KEY_DIR_4  );
	draw_kazu_img_sub( app,  app.btl_get_exp_bonus,  1,  369,  -screen_ofy + KEY_DIR_28 - 2,  60,  60,  3,  1,  KEY_DIR_4  );
	draw_ptn_sub( app,  10,  241,  -screen_ofy + KEY_DIR_28,  60,  60,  0  );
	draw_ptn( app,  78,  562,  -screen_ofy + 6  );
	draw_kazu_img_sub( app,  app.btl_get_gold,  1,  761,  -screen_ofy + 8,  60,  60,  0,  1,  KEY_DIR_4  );
	draw_kazu_img_sub( app,  app.btl_get_gold_bonus,  1,  761,  -screen_ofy + KEY_DIR_28 - 2,  60,  60,  3,  1,  KEY_DIR_4  );
	draw_ptn_sub( app,  10,  633,  -screen_ofy + KEY_DIR_28,  60,  60,  0  );
	draw_ptn( app,  79,  805,  -screen_ofy + 6  );
	draw_ptn( app,  81,  874,  -screen_ofy + KEY_DIR_26  );
	draw_kazu_img_sub( app,  app.skl_combo_draw_num_max,  1,  842,  -screen_ofy + KEY_DIR_26,  60,  60,  0,  1,  KEY_DIR_4  );
	bool v = false;
	int w, x, y;
	string z;
	for( d = 0 ; d < app.btl_ply_max ; d++ ) {
	    // Slots with flag bit 0x080000 set are skipped entirely: nothing is drawn and no level-up
	    // animation advances for them.
	    if( ( app.btl_chr_flg[ d ] & 0x080000 ) != 0 ) {
		continue;
	    }
	    // The character number for this slot comes from scr_hensu[269 + d]. It indexes the
	    // per-character entries, such as the stored level at 738 + a, which is displayed as value
	    // + 1, and the two-slot values at 746 + a * 2 and 808 + a * 2, which are read through
	    // sint_get.
	    short by = app.scr_hensu[ 269 + d ];
	    a = by;
	    c = by;
	    h = 10;
	    i = 82 + d * 138;
	    // Picks the portrait variant. HP of 0 or less gets one variant. HP below a fifth of max,
	    // or status bits 0x600, gets a second. Anything else is drawn normally. With max 250 the
	    // limit is 250 / 5 = 50, so HP 49 uses the second variant and HP 50 does not.
	    if( app.btl_chr_hp[ d ] <= 0 ) {
		menu_bup_draw_sub( app,  h + 4,  i + 5, c,  2,  3, 1, 0  );
	    } else if( app.btl_chr_hp_max[ d ] / 5 > app.btl_chr_hp[ d ] || ( app.btl_chr_stat[ d ] & 0x000600 ) != 0 ) {
		menu_bup_draw_sub( app,  h + 4,  i + 5, c,  2,  3, 0, 0  );
	    } else {
		menu_bup_draw_sub( app,  h + 4,  i + 5, c,  2,  1, 0, 0  );
	    }
	    draw_ptn( app,  270,  h,  i + 134 - KEY_DIR_9  );
	    set_font_type2( KEY_DIR_14 );
	    __setColor( app, 0xffffff );
	    setHutiColor( app, 0 );
	    drawString_sub( app,  get_chr_name( app, a ),  h + 276,  i + KEY_DIR_0, 5  );
	    draw_ptn( app,  189,  h + 360,  i + KEY_DIR_0  );
	    draw_kazu_img_sub( app,  app.scr_hensu[ 738 + a ] + 1,  1,  h + 438,  i + KEY_DIR_3, KEY_DIR_ANA_ALL2, KEY_DIR_ANA_ALL2, 0,  1,  KEY_DIR_4  );

	    // The gauge from chr_trans_gauge_draw appears only once scr_hensu[KEY_DIR_8] reaches 95.
	    if( app.scr_hensu[ KEY_DIR_8 ] >= 95 ) {
		chr_trans_gauge_draw( app, a, h + 576, i + 100,  0 );
	    }
	    stat_gage_draw( app,  app.btl_chr_hp[ d ],  app.btl_chr_hp_max[ d ],  0,  h + 320, i + 68, 158, 10  );
	    stat_gage_draw( app,  app.btl_chr_sp[ d ],  app.btl_chr_sp_max[ d ],  1,  h + 320, i + 68 + KEY_DIR_SC_UP, 158, 10  );
	    draw_ptn( app,  190,  h + 250,  i + KEY_DIR_ANA_ALL  );
	    draw_ptn( app,  191,  h + 250,  i + KEY_DIR_ANA_ALL + KEY_DIR_SC_UP  );
	    // b is the number colour and also the index into num_col_slash_tbl. It is 4 when the
	    // character is down, 1 when HP is below a fifth of max, and 0 otherwise. The values are
	    // drawn as current, slash and max, with the slash 80 px and the current value 96 px left
	    // of the max.
	    b = 0;
	    if( app.btl_chr_hp[ d ] <= 0 ) {
		b = 4;
	    } else if( app.btl_chr_hp_max[ d ] / 5 > app.btl_chr_hp[ d ] ) {
		b = 1;
	    }
	    draw_kazu_img( app,  app.btl_chr_hp_max[ d ],  1,  h + 460,  i + KEY_DIR_SHARP,  b,  2  );
	    draw_ptn_sub( app,  num_col_slash_tbl[ b ],  h + 460 - 80,  i + KEY_DIR_SHARP,  KEY_DIR_ANA_ALL2,  KEY_DIR_ANA_ALL2,  0  );
	    draw_kazu_img( app,  app.btl_chr_hp[ d ],  1,  h + 460 - 96,  i + KEY_DIR_SHARP,  b,  2  );
	    // The SP row and the later values use colour 2 unless the character is down, so the low-HP
	    // colour is limited to the HP row.
	    if( b != 4 ) {
		b = 2;
	    }
	    draw_kazu_img( app,  app.btl_chr_sp_max[ d ],  1,  h + 460,  i + KEY_DIR_SHARP + KEY_DIR_SC_UP,  b,  2  );
	    draw_ptn_sub( app,  num_col_slash_tbl[ b ],  h + 460 - 80,  i + KEY_DIR_SHARP + KEY_DIR_SC_UP,  KEY_DIR_ANA_ALL2,  KEY_DIR_ANA_ALL2,  0  );
	    draw_kazu_img( app,  app.btl_chr_sp[ d ],  1,  h + 460 - 96,  i + KEY_DIR_SHARP + KEY_DIR_SC_UP,  b,  2  );
	    draw_ptn_center2( app,  193,  h + 588,  i + KEY_DIR_0  );
	    draw_ptn_center2( app,  192,  h + 588,  i + KEY_DIR_ANA_ALL  );
	    e = sint_get( app,  app.scr_hensu, 808 + a * 2  );
	    // Values above 999999999 are clamped, so at most nine digits are drawn.
	    if( e > 999999999 ) {
		e = 999999999;
	    }
	    draw_kazu_img_sub( app, e,  1,  h + 760,  i + 14,  KEY_DIR_ANA_ALL2,  KEY_DIR_ANA_ALL2,  b,  1,  KEY_DIR_4  );
	    // When the stored level is 998 or more, minus_draw_sub is drawn in place of the second
	    // value.
	    if( app.scr_hensu[ 738 + a ] < 998 ) {
		draw_kazu_img_sub( app,  sint_get( app,  app.scr_hensu, 746 + a * 2 ),  1,  h + 760,  i + KEY_DIR_ANA_ALL3,  KEY_DIR_ANA_ALL2,  KEY_DIR_ANA_ALL2,  b,  1,  KEY_DIR_4  );
	    } else {
		minus_draw_sub( app,  h + 760,  i + KEY_DIR_ANA_ALL3,  8,  0,  1, KEY_DIR_28, KEY_DIR_3  );
	    }
	    // p counts how many of the two status bits are set. The icon is shifted by KEY_DIR_7 only
	    // when exactly one is set: a count of 0 or 2 gives p & 1 == 0.
	    p = 0;
	    if( ( app.scr_hensu[ 864 + a ] & SYS_KEY_BUTTON_MOVE_END ) != 0 ) {
		p++;
	    }
	    if( ( app.scr_hensu[ 864 + a ] & SYS_KEY_BUTTON_OFF ) != 0 ) {
		p++;
	    }
	    sys_stat_ico_draw_sub( app,  h + 816 + ( p & 1 ) * KEY_DIR_7,  i + KEY_DIR_ANA_ALL,  app.scr_hensu[ 864 + a ], 1, 100  );
	    set_font_type2( KEY_DIR_12 );
	    // MOVE_END is set by the skill slide further down once it finishes. From then on a fixed
	    // banner is drawn here. btl_get_skill entries are one-based, so 1 is subtracted to index
	    // the name tables. If lvup_ani[0] is 8 or more, the entry at the current index is shown.
	    // Otherwise the previous entry is shown, and only when the index is not 0.
	    if( ( app.btl_chr_flg[ d ] & SYS_KEY_BUTTON_MOVE_END ) != 0 ) {
		g = string.Empty;
		if( app.lvup_ani[ 0 ][ d ] >= 8 ) {
		    if( japan ) {
			g = string.Format("{0}を習得！", skill_name_tbl[app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d]] - 1]);
		    } else {
			g = string.Format("{0} learned!", e_skill_name_tbl[app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d]] - 1]);
		    }
		    window_draw3( app, h + 420, i + 85, 518, KEY_DIR_ANA_ALL, 8  );
		    if( app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d]] - 1 < 0 ) {
			__setColor( app, 0xffff00 );
		    } else {
			__setColor( app, 0xffff00 );
		    }
		    drawString_sub( app, g,  h + 420 + 259,  i + 85 + KEY_DIR_1,  1 );
		} else {
		    if( app.get_skill_tbl_idx[ d ] - 1 != -1 ) {
			if( japan ) {
			    g = string.Format("{0}を習得！", skill_name_tbl[app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d] - 1] - 1]);
			} else {
			    g = string.Format("{0} learned!", e_skill_name_tbl[app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d] - 1] - 1]);
			}
			window_draw3( app, h + 420, i + 85, 518, KEY_DIR_ANA_ALL, 8  );
			if( app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d] - 1] - 1 < 0 ) {
			    __setColor( app, 0xffff00 );
			} else {
			    __setColor( app, 0xffff00 );
			}
			drawString_sub( app, g,  h + 420 + 259,  i + 85 + KEY_DIR_1,  1 );
		    }
		}
	    }
	    // The level-up step runs only while result_phase bit 0 is clear. lvup_ani[0] rises by one
	    // per call, and pattern 181 moves up 4 px per step. On the ninth call, when the counter
	    // goes past 8, one pending level is used up. For example, lvup_cnt of 2 takes 18 calls.
	    if( ( app.result_phase & 0x01 ) == 0 ) {
		if( app.lvup_cnt[ 0 ][ d ] > 0 ) {
		    app.lvup_ani[ 0 ][ d ]++;
		    if( app.lvup_ani[ 0 ][ d ] > 8 ) {
			app.lvup_cnt[ 0 ][ d ]--;
			app.lvup_ani[ 0 ][ d ] = 0;
			app.btl_chr_flg[ d ] |= USER_KEY_BUTTON_MAX;
			// The level goes up before the skill check and lvup_dat_set, so both see the new
			// level. lvup_dat_set must run before the next two lines, which read the refreshed
			// maxima.
			app.scr_hensu[ 738 + a ]++;
			bskill_master_chk( app, d, 0 );
			lvup_dat_set( app, a, 1 );
			// The current, max and write copies of HP and SP are all set to the new maximum, so
			// each level gained refills both.
			app.btl_chr_hp[ d ] = app.btl_chr_hp_max[ d ] = app.btl_chr_hp_write[ d ] = sint_get2( app,  app.scr_hensu,  394 + a,  1115 + a  );
			app.btl_chr_sp[ d ] = app.btl_chr_sp_max[ d ] = app.btl_chr_sp_write[ d ] = app.scr_hensu[ 410 + a ];
		    } else {
			draw_ptn_sub( app,  181,  h + 360,  i + KEY_DIR_5 - app.lvup_ani[ 0 ][ d ] * 4,  100,  100,  0  );
		    }
		    v = true;
		}
	    }
	} 
	str_canvas_flush( );
	// Skill slide: for each living slot that still has skills to show, lvup_ani[0] is advanced and
	// the banner moves 6 px down per call from KEY_DIR_SHARP above its rest position. MOVE_END and
	// lvup_ani[1] = 0 are set only on the call where the counter first equals 8. After that it is
	// held at 8, so the check never matches again. An entry of -1 draws no banner but still
	// advances the counter.
	if( ( app.result_phase & 0x04 ) != 0 ) {
	    set_font_type2( KEY_DIR_12 );
	    for( d = 0 ; d < app.btl_ply_max ; d++ ) {
		if( app.btl_chr_hp[ d ] > 0 && ( app.get_skill_tbl_idx[ d ] ) < now_get_skill_max( app, d ) ) {
		    a = app.scr_hensu[ 269 + d ];
		    h = 10;
		    i = 82 + d * 138;
		    // The clip limits the sliding banner to the slot's panel. Each push here is matched by
		    // the pop at the end of this block.
		    setClipPush(  );
		    setClip( h, i, 940, 134 );
		    if( app.btl_get_skill[ d ][ ( int )( app.get_skill_tbl_idx[ d ] ) ] != -1 && app.lvup_ani[ 0 ][ d ] < 8 ) {
			if( japan ) {
			    g = string.Format("{0}を習得！", skill_name_tbl[app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d]] - 1]);
			} else {
			    g = string.Format("{0} learned!", e_skill_name_tbl[app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d]] - 1]);
			}
			window_draw3( app, h + 420, i + 85 - KEY_DIR_SHARP + app.lvup_ani[ 0 ][ d ] * 6, 518, KEY_DIR_ANA_ALL, 8  );
			if( app.btl_get_skill[d][(int)app.get_skill_tbl_idx[d]] - 1 < 0 ) {
			    __setColor( app, 0xffff00 );
			} else {
			    __setColor( app, 0xffff00 );
			}
			drawString_sub( app , g,  h + 420 + 259,  i + 85 + KEY_DIR_1 - KEY_DIR_SHARP + app.lvup_ani[ 0 ][ d ] * 6,  1 );
		    }
		    app.lvup_ani[ 0 ][ d ]++;
		    if( app.lvup_ani[ 0 ][ d ] >= 8 ) {
			if( app.lvup_ani[ 0 ][ d ] == 8 ) {
			    app.lvup_ani[ 1 ][ d ] = 0;
			    app.btl_chr_flg[ d ] |= SYS_KEY_BUTTON_MOVE_END;
			}
			app.lvup_ani[ 0 ][ d ] = 8;
		    }
		    setClipPop(  );
		}
	    } 
	}
	// The item list is drawn only when no battle effect is active, meaning the index is -1 or its
	// slot holds -1. Long lists start higher: more than 7 items move it by -120, 6 or 7 by -40,
	// and fewer use KEY_DIR_28.
	if( ( app.result_phase & 0x02 ) != 0 && app.get_item_cnt > 0 ) {
	    w = 0;
	    x = KEY_DIR_28;
	    if( app.battle_efe_idx == -1 || shared_data.efe_buff_data_efe_no[ ( int )( app.battle_efe_idx ) ] == -1 ) {
		if( app.get_item_cnt > 7 ) {
			x = -120;
		} else if( app.get_item_cnt > 5 ) {
			x = -40;
		}
		// btlaniTime opens the window in quarters. The height is full - d * (4 - t) with d = full
		// / 4. With a full height of 200, d is 50, so t = 1 gives 50 and t = 4 gives 200. On a
		// call where t is 0 nothing is drawn and t only advances. Names appear only when t is 4.
		if( app.btlaniTime != 0 ) {
		    w = get_item_draw_height( app ) - 1;
		    d = ( KEY_DIR_ANA_ALL + w * KEY_DIR_24 ) / 4;
		    window_draw3( app,  80,  236 + x,  800,  KEY_DIR_ANA_ALL + w * KEY_DIR_24 - d * ( 4 - app.btlaniTime ),  8  );
		    set_font_type2( KEY_DIR_24 );
		    __setColor( app, 0xffff00 );
		    if( japan ) {
			drawStringCenter( "獲得アイテム", 480, 240 + x  );
		    } else {
			drawStringCenter( "Items:", 480, 240 + x  );
		    }
		}
		if( app.btlaniTime == 4 ) {
		    y = 0;
		    z = string.Empty;
		    set_font_type2( KEY_DIR_12 );
		    __setColor( app, 0xffffff );
		    for( d = 0 ; d < app.get_item_cnt ; d++ ) {
			f = 1;
			// Item numbers below 70 or from 150 up are looked up directly in the name tables.
			// Numbers from 70 to 149 use the weapon path: a set index of 0 or more gives a coded
			// name drawn with _code_drawString2, and a negative index gives the item name plus a
			// could-not-carry message. Rows are 32 px apart, from y << 5.
			if( app.getItem[ d ] < 70 || app.getItem[ d ] >= 150 ) {
			    if( japan ) {
				z = item_nam_tbl[ ( int )app.getItem[ d ] ];
			    } else {
				z = e_item_nam_tbl[ ( int )app.getItem[ d ] ];
			    }
			} else {
			    if( app.getWepSetIdx[ d ] >= 0 ) {
				z = get_have_wep_name_code( app, app.getWepSetIdx[ d ], 0 );
			    } else {
				if( japan ) {
				    string ah = " は持ちきれない";
				    z = item_nam_tbl[ ( int )app.getItem[ d ] ] + ah;
				} else {
				    string ah = " is too many to carry!";
				    z = e_item_nam_tbl[ ( int )app.getItem[ d ] ] + ah;
				}
			    }
			}
			if( app.getItem[ d ] < 70 || app.getItem[ d ] >= 150 ) {
			    drawStringCenter( z, 480, 290 + ( y << 5 ) + x  );
			} else {
			    _code_drawString2( app, z, 480, 290 + ( y << 5 ) + x, 0, 1, 0  );
			}
			y++;
		    } 
		}
		app.btlaniTime++;
		if( app.btlaniTime > 4 ) {
		    app.btlaniTime = 4;
		}
	    }
	}
	shared_data.draw_counter = 0;
    }
    

    /*
	====================
	iphone_game_controller_ctrl
	====================
    */

    int iphone_game_controller_ctrl()
    {
	// Returns -1 on every call.
	int axidx = -1;
	return axidx;
    }

    string GetPlatformPrefix()
    {
	// Returns "Android" on Android and null on every other platform. The Input_ methods treat null
	// as keyboard mode and use a non-null result as the prefix of the D-pad axis names. Platforms
	// that are not listed also store their platform name once in ama_key_str_back.
	switch(Application.platform)
        {
        case RuntimePlatform.Android:
            return "Android";
        case RuntimePlatform.OSXEditor:
        case RuntimePlatform.WindowsPlayer:
        case RuntimePlatform.WindowsWebPlayer:
        case RuntimePlatform.WindowsEditor:
            return null;
        default:
            if(ama_key_str_back == null) ama_key_str_back = "" + Application.platform;
            return null;
        }
    }
    
    bool Input_GetButton(int no)
    {
	// A null result leaves ama_key_str null, so the platform lookup repeats on each call in
	// keyboard mode.
	if(ama_key_str == null) ama_key_str = GetPlatformPrefix();
	if(ama_key_str == null) {
	    // Keyboard mode: 0 to 3 are the up, down, right and left arrows, and 4 to 12 are single
	    // letter keys. Any other number returns false.
	    switch(no) {
	    case 0: if(Input.GetKey(KeyCode.UpArrow)) return true; return false;
	    case 1: if(Input.GetKey(KeyCode.DownArrow)) return true; return false;
	    case 2: if(Input.GetKey(KeyCode.RightArrow)) return true; return false;
	    case 3: if(Input.GetKey(KeyCode.LeftArrow)) return true; return false;
	    case 4: if(Input.GetKey(KeyCode.A)) return true; return false;
	    case 5: if(Input.GetKey(KeyCode.B)) return true; return false;
	    case 6: if(Input.GetKey(KeyCode.C)) return true; return false;
	    case 7: if(Input.GetKey(KeyCode.Y)) return true; return false;
	    case 8: if(Input.GetKey(KeyCode.R)) return true; return false;
	    case 9: if(Input.GetKey(KeyCode.L)) return true; return false;
	    case 10: if(Input.GetKey(KeyCode.P)) return true; return false;
	    case 11: if(Input.GetKey(KeyCode.M)) return true; return false;
	    case 12: if(Input.GetKey(KeyCode.H)) return true; return false;
	    }
	    return false;
	}
	// Controller mode: while sys_key_clr_time is above 0 every button reads as not held. Numbers 4
	// to 7 map to joystick buttons 0 to 3. Every other number returns false here.
	if(sys_key_clr_time>0) return false;
	if(no>=4) {
	    switch(no){
	    case 4: if(Input.GetKey(KeyCode.JoystickButton0)) return true; return false;
	    case 5: if(Input.GetKey(KeyCode.JoystickButton1)) return true; return false;
	    case 6: if(Input.GetKey(KeyCode.JoystickButton2)) return true; return false;
	    case 7: if(Input.GetKey(KeyCode.JoystickButton3)) return true; return false;
	    }
	    return false;
	}
	return false;
    }
    
    /// <summary>
    /// Same mapping as Input_GetButton, but reports the frame a key goes down.
    /// </summary>
    bool Input_GetButtonDown(int no)
    {
	if(ama_key_str == null) ama_key_str = GetPlatformPrefix();
	if(ama_key_str == null) {
	    switch(no) {
	    case 0: if(Input.GetKeyDown(KeyCode.UpArrow)) return true; return false;
	    case 1: if(Input.GetKeyDown(KeyCode.DownArrow)) return true; return false;
	    case 2: if(Input.GetKeyDown(KeyCode.RightArrow)) return true; return false;
	    case 3: if(Input.GetKeyDown(KeyCode.LeftArrow)) return true; return false;
	    case 4: if(Input.GetKeyDown(KeyCode.A)) return true; return false;
	    case 5: if(Input.GetKeyDown(KeyCode.B)) return true; return false;
	    case 6: if(Input.GetKeyDown(KeyCode.C)) return true; return false;
	    case 7: if(Input.GetKeyDown(KeyCode.Y)) return true; return false;
	    case 8: if(Input.GetKeyDown(KeyCode.R)) return true; return false;
	    case 9: if(Input.GetKeyDown(KeyCode.L)) return true; return false;
	    case 10: if(Input.GetKeyDown(KeyCode.P)) return true; return false;
	    case 11: if(Input.GetKeyDown(KeyCode.M)) return true; return false;
	    case 12: if(Input.GetKeyDown(KeyCode.H)) return true; return false;
	    }
	    return false;
	}
	if(sys_key_clr_time>0) return false;
	if(no>=4) {
	    switch(no){
	    case 4: if(Input.GetKeyDown(KeyCode.JoystickButton0)) return true; return false;
	    case 5: if(Input.GetKeyDown(KeyCode.JoystickButton1)) return true; return false;
	    case 6: if(Input.GetKeyDown(KeyCode.JoystickButton2)) return true; return false;
	    case 7: if(Input.GetKeyDown(KeyCode.JoystickButton3)) return true; return false;
	    }
	    return false;
	}
	return false;
    }

    /// <summary>
    /// Same mapping again, for the frame a key is released. In controller mode every number returns
    /// true while sys_key_clr_time is above 0. Numbers 0 to 3 read the prefixed DpadX and DpadY
    /// axes and report whether the axis currently points that way: up means Y &gt; 0 and right
    /// means X &gt; 0.
    /// </summary>
    bool Input_GetButtonUp(int no)
    {
	if(ama_key_str == null) ama_key_str = GetPlatformPrefix();
	if(ama_key_str == null) {
	    switch(no) {
	    case 0: if(Input.GetKeyUp(KeyCode.UpArrow)) return true; return false;
	    case 1: if(Input.GetKeyUp(KeyCode.DownArrow)) return true; return false;
	    case 2: if(Input.GetKeyUp(KeyCode.RightArrow)) return true; return false;
	    case 3: if(Input.GetKeyUp(KeyCode.LeftArrow)) return true; return false;
	    case 4: if(Input.GetKeyUp(KeyCode.A)) return true; return false;
	    case 5: if(Input.GetKeyUp(KeyCode.B)) return true; return false;
	    case 6: if(Input.GetKeyUp(KeyCode.C)) return true; return false;
	    case 7: if(Input.GetKeyUp(KeyCode.Y)) return true; return false;
	    case 8: if(Input.GetKeyUp(KeyCode.R)) return true; return false;
	    case 9: if(Input.GetKeyUp(KeyCode.L)) return true; return false;
	    case 10: if(Input.GetKeyUp(KeyCode.P)) return true; return false;
	    case 11: if(Input.GetKeyUp(KeyCode.M)) return true; return false;
	    case 12: if(Input.GetKeyUp(KeyCode.H)) return true; return false;
	    }
	    return false;
	}
	if(sys_key_clr_time>0) return true;
	if(no>=4) {
	    switch(no){
	    case 4: if(Input.GetKeyUp(KeyCode.JoystickButton0)) return true; return false;
	    case 5: if(Input.GetKeyUp(KeyCode.JoystickButton1)) return true; return false;
	    case 6: if(Input.GetKeyUp(KeyCode.JoystickButton2)) return true; return false;
	    case 7: if(Input.GetKeyUp(KeyCode.JoystickButton3)) return true; return false;
	    }
	    return false;
	}
	float ax = Input.GetAxisRaw(ama_key_str+"DpadX");
	float ay = Input.GetAxisRaw(ama_key_str+"DpadY");
	switch(no) {
	case 0: if(ay>0) return true; return false;
	case 1: if(ay<0) return true; return false;
	case 2: if(ax>0) return true; return false;
	case 3: if(ax<0) return true; return false;
	}
	return false;
    }

    /// <summary>
    /// Initialises the platform prefix, then returns 0 in every case. get_ana_key_y below does the
    /// same.
    /// </summary>
    float get_ana_key_x()
    {
	if(ama_key_str == null) ama_key_str = GetPlatformPrefix();
	if(ama_key_str == null) return 0;
	return 0;
    }

    float get_ana_key_y()
    {
	if(ama_key_str == null) ama_key_str = GetPlatformPrefix();
	if(ama_key_str == null) return 0;
	return 0;
    }

    /*
	====================
	touch_ctrl_init
	====================
    */
    public void touch_ctrl_init()
    {
	int i;
	// A touch slot counts as free when column 0 holds -1. The four flick records reset to -1
	// positions and a zero time.
	for( i = 0 ; i < TOUCH_CTRL_MAX ; i++ ) 
	    touch_posi_work[ i, 0 ] = -1;
	touch_time = 0;
	end_off_key = 0;
	gameLibWork.next_key_trg = 0;
	for( i = 0 ; i < 4 ; i++ ) {
	    flick_start_x[i] = -1;
	    flick_start_y[i] = -1;
	    flick_time[i] = 0;
	}
	double_touch_init( false );
    }

    /// <summary>
    /// Each row of sys_button_key holds x, y, width and height in columns 0 to 3, and -1 in column
    /// 0 marks an unused row. Edges are inclusive, so x 100 with width 50 matches 100 through 150.
    /// The first matching row is returned, so lower indices win where areas overlap. If nothing
    /// matches, -1 is returned.
    /// </summary>
    public int touch_posi_key_chk( int xw,  int yw )
    {
	int i;
	for( i = 0 ; i < KEY_ALL_WORK_IDX ; i++ ) {
	    if( sys_button_key[ i, 0 ] != -1 && sys_button_key[ i, 0 ] <= xw && xw <= sys_button_key[ i, 0 ] + sys_button_key[ i, 2 ] && sys_button_key[ i, 1 ] <= yw && yw <= sys_button_key[ i, 1 ] + sys_button_key[ i, 3 ] ) {
		return i;
	    }
	} 
	return -1;
    }

    /// <summary>
    /// Returns 0 only when the point falls in the KEY_DIR_MOVE area. A miss or any other area gives
    /// 1.
    /// </summary>
    public int touch_posi_idx_chk( int x, int y , int mode)
    {
	int j2 = touch_posi_key_chk( x, y );
	if( j2 == KEY_DIR_MOVE ) {
	    return 0;
	}
	return 1;
    }

    public void touch_posi_idx_free( int idx )
    {
	touch_posi_work[ idx,  0 ] = -1;
	touch_posi_work[ idx,  1 ] = -1;
	touch_posi_work[ idx,  2 ] = -1;
	touch_posi_work[ idx,  3 ] = -1;
	touch_posi_work[ idx,  4 ] = -1;
    }

    public int touch_posi_ctrl( )
    {
	// Returns 0 only when the key count was zero both on this call and the last one. The
	// comparison comes before the copy, so a drop to zero still reports 1 once. For counts 3, 0, 0
	// the results are 1, 1, 0.
	int i = 1;
	if( sys_key_old_cnt_w == 0 && sys_key_old_cnt == 0 ) {
	    i = 0;
	}
	sys_key_old_cnt_w = sys_key_old_cnt;
	touch_time++;

	return i;
    }


    public int sys_key_buff_idx_chg( )
    {
	int i = ( int )sys_key_buff_idx;
	// Returns the current buffer index and switches between 0 and 1.
	sys_key_buff_idx = ( sys_key_buff_idx + 1 ) & 1;
	return i;
    }


    public int chk_key_req_ana( )
    {
	if( sys_button_key[ KEY_DIR_MOVE, 0 ] != -1 ) {
	    return 1;
	}
	return 0;
    }

    /// <summary>
    /// Merges the two on, off and up buffers. Bits that are both on and off in one frame go into
    /// end_off_key. They are still reported this call and are removed by sys_key_ctrl_end. For
    /// example, on 011, off 110 and up 001 give end_off 010, a return of 011 and up_key 001, and
    /// bit 100 is dropped from the on buffers.
    /// </summary>
    public long sys_key_ctrl( int idx,  out long up_key )
    {
	int i;
	if( touch_posi_ctrl( ) == 0 ) {
	    // With no touch activity on this call or the last, the analog direction state and both on
	    // buffers are cleared before merging.
	    shared_data.analog_key_dir_flg = 0;
	    shared_data.analog_key_dir_flg_old = 0;
	    shared_data.analog_key_dir_idx_old = 0;
	    for( i = 0 ; i < 2 ; i++ ) {
		sys_on_key_buff[ i ] = 0;
	    }
	}
	long o = 0;
	long o1 = 0;
	long o2 = 0;
	for( i = 0 ; i < 2 ; i++ ) {
	    o |= sys_on_key_buff[ i ];
	    o1 |= sys_off_key_buff[ i ];
	    o2 |= up_sys_key_buff[ i ];
	}
	end_off_key = o & o1;
	o1 &= ~end_off_key;
	o &= ~o1;
	up_key = o & o2;
	for( i = 0 ; i < 2 ; i++ ) {
	    sys_on_key_buff[ i ] &= ~o1;
	    sys_off_key_buff[ i ] = 0;
	    up_sys_key_buff[ i ] = 0;
	}
	// While sys_key_req_wait counts down the result is -1, but up_key and the buffer changes above
	// have already taken effect.
	if( shared_data.sys_key_req_wait > 0 ) {
            shared_data.sys_key_req_wait--;
	    return( -1 );
	}
	return( o );
    }

    /// <summary>
    /// Call this after sys_key_ctrl in the same frame. Bits that were pressed and released together
    /// are then reported once and dropped.
    /// </summary>
    public void sys_key_ctrl_end() {
        int idx;
        for( idx = 0 ; idx < 2 ; idx++ ) {
            sys_on_key_buff[ idx ] &= ~end_off_key;
        }
    }

    public void sys_key_work_init()
    {
	int idx;
	int hh;
	int ii;
	touch_ctrl_init();
	sys_on_key_buff[ 0 ] = 0;
	// Setting the off buffers to -1 marks every bit as off, so the first sys_key_ctrl after this
	// reports no keys.
	sys_off_key_buff[ 0 ] = -1;
	sys_on_key_buff[ 1 ] = 0;
	sys_off_key_buff[ 1 ] = -1;
	last_sys_key_buff[ 0 ] = 0;
	last_sys_key_buff[ 1 ] = 0;
	up_sys_key_buff[ 0 ] = 0;
	up_sys_key_buff[ 1 ] = 0;
	sys_key_buff_idx = 0;
	// Every key area is unregistered, with -1 in all 8 columns, and its movement data, procedures
	// and set index are reset.
	for( idx = 0 ; idx < KEY_ALL_WORK_IDX ; idx++ ) {        

	    for( hh = 0 ; hh < 8 ; hh++ ) {
		sys_button_key[ idx, hh ] = -1;
	    }
	    sys_key_ana[ idx, 0 ] = sys_key_ana[ idx, 1 ] = 0;
	    for( hh = 0 ; hh < 3 ; hh++ ) {
		for( ii = 0 ; ii < 2 ; ii++ ) {
		    sys_button_set_move[ idx, hh, ii ] = -1;
		}
	    }
	    sys_key_proc[ idx ] = 0;
	    sys_key_draw_proc[ idx ] = 0;
	    sys_button_set_idx[ idx ] = -1;
	    sys_button_key[ idx,  KEY_DIR_0 ] = -1;
	}
	sys_key_req_num_tag( -1, 0);
	check_dim_key_init();
	check_dim_key_csr_init();
    }

    public void sys_key_init(int sx,   int sy)
    {
	// Stores the screen size before sys_key_work_init rebuilds the key areas. It then resets drag
	// areas, key speed and tilt.
	dim_key_work_init();
	icade_init();
	touch_ctrl_init();
	SysScreenSizeX = sx;
	SysScreenSizeY = sy;
	sys_key_work_init();
	drag_area_init();
	sys_key_spd_x = sys_key_spd_y = 0;
	sys_katamuki_init( 11, 9 );
    }

    public void sys_key_all_draw_proc()
    {
	int idx;
	for( idx = 0 ; idx < KEY_ALL_WORK_IDX; idx++ ) {
	    // Every case only breaks, so the loop changes no state.
	    switch( sys_key_draw_proc[idx] ) {
	      case 0:
		break;
	      case 1:
		break;
	      case 2:
		break;
	    }
	}
    }

    public void sys_key_req( int key_dir, 
				  int x, int y, int szx, int szy,
				  int draw_prog, int proc_prog ) {
	// When the correction flag is set, a positive width or height smaller than USER_KEY_BUTTON_MAX
	// is widened to that size around the same centre. If that value were 60, x 100 with width 40
	// would become x 90 with width 60. Zero or negative sizes are left as they are.
	if( gameLibWork.sys_key_req_hosei_flg != 0 ) {
	    int W0 = USER_KEY_BUTTON_MAX;
	    if( szx > 0 && szx < W0 ) {
		x -=  ( W0 - szx ) / 2;
		szx = W0;
	    }
	    if( szy > 0 && szy < W0 ) {
		y -=  ( W0 - szy ) / 2;
		szy = W0;
	    }
	}
	sys_key_req_sub( key_dir, x, y, szx, szy, 0, 0, draw_prog, proc_prog );
    }
    
    public void sys_key_reqS( int key_dir, 
				  int x, int y, int szx, int szy,
				  int draw_prog, int proc_prog ) {
	// Doubles the position and size first, so any widening in sys_key_req applies to the doubled
	// size.
	sys_key_req( key_dir, x * 2, y * 2, szx * 2, szy * 2, draw_prog, proc_prog );
    }

    public void sys_key_req_ana( int key_dir, 
					  int x, int y, int szx, int szy,
					  int ana_x, int ana_y,
					  int draw_prog, int proc_prog ) {
	// Passes the analog offsets straight through, with no widening.
	sys_key_req_sub( key_dir, x, y, szx, szy, ana_x, ana_y, draw_prog, proc_prog );
    }

}
