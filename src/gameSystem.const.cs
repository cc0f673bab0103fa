using UnityEngine;

// The constants that gameSystem's code uses.
// Values are read from their uses; each carries the use that fixes it.
public partial class gameSystem
{
	//-------------------------------------------------
	// キー番号 (sys_key_req の id、joy のビット番号、画面番号にも流用)
	// KEY_DIR_n = 12+n: KEY_DIR_0/1 = 12/13 (gameSystem.menu_custom_sub.cs), golemCanvas setFont(0,26) = paint_sub setFont(0,KEY_DIR_14)
	//-------------------------------------------------
	public const int KEY_DIR_3 = 15;		// sint_bit_get(...,602+chr*15,15,...) 15 words of skill bits (gameSystem.item_list_trophy.cs:728)
	public const int KEY_DIR_4 = 16;		// sav_tmp_dat[KEY_DIR_4+j] read back as [16+a] (gameSystem.status_equip_list.cs:32)
	public const int KEY_DIR_5 = 17;		// title Option -> gamPha 17, case 17 option (gameSystem.paint.cs:1124/1884)
	public const int KEY_DIR_6 = 18;		// sys_save[18] picks the pointer mode (gameSystem.draw_3d_touch.cs:317); %H allows vars 18..268 (gameSystem.script_msg_draw.cs:671)
	public const int KEY_DIR_7 = 19;		// option 17 -> 19 (gameSystem.paint.cs case 19), drag_ctrl 19 = cancelled by a direction
	public const int KEY_DIR_8 = 20;		// title Load -> gamPha 20, case 20 (gameSystem.paint.cs:1137/1434)
	public const int KEY_DIR_9 = 21;		// case 20 -> 21 (gameSystem.paint.cs:1437)
	public const int KEY_DIR_10 = 22;
	public const int KEY_DIR_11 = 23;
	public const int KEY_DIR_12 = 24;		// case 44 -> gamPha 24, case 24; sav_tmp_dat [24+a] (gameSystem.status_equip_list.cs:27)
	public const int KEY_DIR_13 = 25;		// case 24 -> 25 (gameSystem.paint.cs:1454)
	public const int KEY_DIR_14 = 26;		// setFont(0,26) in golemCanvas = setFont(0,KEY_DIR_14) in paint_sub
	public const int KEY_DIR_15 = 27;		// Input.GetKeyDown((KeyCode)KEY_DIR_15) = Escape 27, the back key (gameSystem.draw_3d_touch.cs:275)
	public const int KEY_DIR_16 = 28;
	public const int KEY_DIR_17 = 29;		// xplay_btn_act_req(29): key code 29 = Input_GetButtonDown(6) (gameSystem.sys_key_icade.cs:1323)
	public const int KEY_DIR_18 = 30;
	public const int KEY_DIR_19 = 31;		// tag_typ_flg |= 1 << (tag & 31) (gameSystem.sys_key_icade.cs:102)
	public const int KEY_DIR_20 = 32;		// battle start phase 32; sys_save[32] = sys_save[KEY_DIR_20]; sav_tmp_dat [32+a]
	public const int KEY_DIR_21 = 33;		// pha_btl_ini chain 49 -> 33 (case 33)
	public const int KEY_DIR_22 = 34;		// battle phase 34 (gameSystem.touch_drag.cs:534 tests gamPha == 34)
	public const int KEY_DIR_23 = 35;
	public const int KEY_DIR_24 = 36;
	public const int KEY_DIR_25 = 37;		// '%' in the script parser (gameSystem.script_go_sub.cs), pha_btl_end 37
	public const int KEY_DIR_26 = 38;
	public const int KEY_DIR_27 = 39;		// GameOver 38 -> 39 (gameSystem.paint.cs:1699)
	public const int KEY_DIR_28 = 40;		// world map 40; sav_tmp_dat [40+a] (gameSystem.status_equip_list.cs:31)
	public const int KEY_DIR_29 = 41;		// map 40 -> 41 (gameSystem.paint.cs:1814); ')' beside ',' in the script parser (gameSystem.script_read.cs:460)
	public const int KEY_DIR_30 = 42;
	public const int KEY_DIR_31 = 43;		// prologue 42 -> 43 (gameSystem.paint.cs:1301)
	public const int KEY_DIR_SC_UP = 44;	// credit 50 -> 44 clear-save case; shadow objects 44+i up to KEY_DIR_MOVE (gameSystem.btl_model.cs:397)
	public const int KEY_DIR_SC_DN = 45;	// loading spinner (sysTim%8)*45 = 0..315 deg (gameSystem.paint.cs:1537)
	public const int KEY_DIR_MENU = 46;		// sys_save[46] touch particles, an option the settings reset sets to 1 (gameSystem.menu_option.cs:425)
	public const int KEY_DIR_ASTER = 47;	// gamPha 47 pha_btl_end_ini (btl_draw_result, gameSystem.paint.cs:1651); sys_save[47] once-only flag, not reset (gameSystem.msg_history.cs:289)
	public const int KEY_DIR_SHARP = 48;	// '0' in the script parser: cod >= 48 && cod <= 57 '9' (gameSystem.script_read.cs:401); dat >> 48 (gameSystem.image_ptn.cs:919)
	public const int KEY_DIR_MOVE = 49;		// the move pad: sys_touch_ctrl tests sys_button_key[49,..] (gameSystem.touch_drag.cs:343); retry phase 49
	public const int KEY_DIR_ANA_ALL = 50;	// ANA_ALL..ANA_ALL4 = 4 pads (analog_gage_x_w[4]); credit case 50
	public const int KEY_DIR_ANA_ALL2 = 51;	// joy & (1L<<51) drags the pad (gameSystem.menu_option.cs:985); sys_key_req(51,..)
	public const int KEY_DIR_ANA_ALL3 = 52;	// _KEY_DIR_ANA_ALL3 = 1L<<52 (gameSystem.menu_custom_sub.cs); pha_btl_ini_map -> 52
	public const int KEY_DIR_ANA_ALL4 = 53;	// "Constant is 53" (gameSystem.script_msg_draw.cs:597)
	public const int KEY_SENSOR_INIT = 54;	// chest image pairs {54,55},{56,57} closed -> open (gameSystem.chr_init_draw.cs:495)
	public const int KEY_DIR_ALL = 55;		// open image of chest 54 (gameSystem.chr_init_draw.cs:495)
	public const int KEY_DIR_MAX = 56;		// sav_tmp_dat[KEY_DIR_MAX+j] read back as [56+a] (gameSystem.status_equip_list.cs:30); chest {56,57}
	public const int KEY_ALL_WORK_IDX = 120;	// sys_key_req slots; big OK key x*120/100 as the pad drawn at 120 (gameSystem.app_mem.cs:471, gameSystem.menu_option.cs:991)
	public const int USER_KEY_BUTTON_MAX = 64;	// sav_tmp_dat[64] after the 8-wide blocks 16..63; minimum key size 64 px

	// 画面上の特定キー
	public const int KEY_LADDER = 22;		// title Contact button -> joyTrg & (1<<22) -> 106 (gameSystem.paint.cs:1009/1154)
	public const int KEY_MANUVA = 23;		// title Facebook button -> joyTrg & (1<<23) -> 100 (gameSystem.paint.cs:1030/1157)
	public const int KEY_PAUSE = 24;		// inferred: key number after LADDER/MANUVA; slide frame cap (gameSystem.field_gimmick.cs:350) must pass KEY_LADDER

	// sys_key_req ボタンの状態 (key_on_proc_ana: 256/768 steer, 512/1024 drop, gameSystem.touch_drag.cs:108)
	public const int SYS_KEY_BUTTON_ON = 256;		// press; reads set_move[..,0]; also sys_save length (gameSystem.menu_option.cs:392)
	public const int SYS_KEY_BUTTON_OFF = 512;		// release
	public const int SYS_KEY_BUTTON_MOVE = 768;		// slide; reads set_move[..,2]
	public const int SYS_KEY_BUTTON_MOVE_END = 1024;	// single bit beside OFF in the status flags (gameSystem.menu_parts_touch.cs:211)

	// 方向キー: bit 0 上, 3 下, 6 右, 7 左 as the field and menus read them (gameSystem.player_main.cs:1346-1378, gameSystem.game_data.cs:971)
	public const long DEF_KEY_MOVE = 201;	// 128|64|8|1 (gameSystem.touch_drag.cs:441)

	// アナログキーの方向幅 (4096 = 1周, 4*4DIR + 4*8DIR = 4096: gameSystem.touch_drag.cs:166-209); inferred equal 45° sectors
	public const int E_DIR_4DIR = 512;
	public const int E_DIR_8DIR = 512;

	public const int PLY_NUM = 2;			// player objects with ply_fmov_*: num < 2 (gameSystem.player_action.cs:89)
	public const int BFIXED = 4096;			// fix_mul pairs fix_div (x*4096/y), one = 4096 (gameSystem.cs:40)
	public const float PI = 3.14159265f;	// rad -> deg in the tilt sensor (gameSystem.sys_key_tilt.cs:694)

	public const int TOUCH_CTRL_MAX = 2;	// touch_posi_idx_chk gives 0 (move pad) or 1; last_sys_key_buff[2]
	public const int SYS_TOUCH_MAX = 32;	// touch events kept per frame (gameSystem.draw_3d_touch.cs:690); inferred, 3 touches give at most ~15

	//-------------------------------------------------
	// joy ビット: _KEY_DIR_X = 1L << KEY_DIR_X (_KEY_DIR_SELECT, _KEY_DIR_ANA_ALL3 in gameSystem.menu_custom_sub.cs)
	//-------------------------------------------------
	public const long _KEY_DIR_SOFT1 = 0x100;		// left soft key: backKeyTrg |= 256 for its "戻る" (gameSystem.touch_drag.cs:522), Menu key
	public const long _KEY_DIR_0 = 1L << KEY_DIR_0;	// 4096 = fix_div one
	public const long _KEY_DIR_1 = 1L << KEY_DIR_1;
	public const long _KEY_DIR_2 = 1L << 14;		// KEY_DIR_2 = 14 (not used by itself)
	public const long _KEY_DIR_3 = 1L << KEY_DIR_3;
	public const long _KEY_DIR_4 = 1L << KEY_DIR_4;	// 65536, sin/cos scale (gameSystem.cs:363)
	public const long _KEY_DIR_5 = 1L << KEY_DIR_5;
	public const long _KEY_DIR_8 = 1L << KEY_DIR_8;	// 0x100000 of the 0x8700000 swap mask (gameSystem.player_main.cs:1067)
	public const long _KEY_DIR_9 = 1L << KEY_DIR_9;
	public const long _KEY_DIR_14 = 1L << KEY_DIR_14;
	public const long _KEY_DIR_15 = 1L << KEY_DIR_15;	// 0x8000000 of the same mask
	public const long _KEY_DIR_17 = 1L << KEY_DIR_17;
	public const long _KEY_DIR_21 = 1L << KEY_DIR_21;
	public const long _KEY_DIR_SC_UP = 1L << KEY_DIR_SC_UP;
	public const long _KEY_DIR_SC_DN = 1L << KEY_DIR_SC_DN;
	public const long _KEY_DIR_MENU = 1L << KEY_DIR_MENU;
	public const long _KEY_DIR_MOVE = 1L << KEY_DIR_MOVE;
}
