using UnityEngine;

// Input work of gameSystem that the input files (gameSystem.draw_3d_touch.cs, gameSystem.btl_result_pad.cs to gameSystem.icade_key.cs) use but never declare,
// the key tables, and key_make. Fields that gameSystem.touch_drag.cs reaches as gameSystem.X are static.
public partial class gameSystem
{
	//-------------------------------------------------
	// タッチ (onTouchEvent / onTouchEventSub, gameSystem.draw_3d_touch.cs)
	//-------------------------------------------------
	int[] key_newidx = new int[3];		// pointer slot of each touch (3 touches at most, gameSystem.draw_3d_touch.cs:288)
	int[] key_newx = new int[3];
	int[] key_newy = new int[3];
	int[] key_flgp = new int[3];
	int sys_key_old_cnt;				// slots held down; -1 until the first press
	int sys_key_old_cnt_w;
	int not_render_flg;
	static long old_ev_time;
	int last_mv_x, last_mv_y;
	int last_mv_timer;

	// タッチイベントの ring, double buffered by sys_touch_swap: {code 0 down/1 move/2 up, x, y}
	static int[,,] sys_touch_on_buff = new int[2, SYS_TOUCH_MAX, 3];
	static int[] sys_touch_on_cnt = new int[2];
	static int[] sys_touch_off_cnt = new int[2];
	static int sys_touch_swap;
	static int sys_touch_now_idx;

	// canvas mapping of onTouchEventSub: no rotation, scale 1, no offset
	float canvas_rotate = 0f;
	float canvas_scale = 1f;
	float touch_offwidth = 0f;
	float touch_offheight = 0f;
	float touch_screen_width = 960f;
	float touch_screen_height = 640f;
	float sys_width = 960f;
	float sys_height = 640f;
	float calac_key_x = -9999f;			// -9999 = not computed yet (gameSystem.draw_3d_touch.cs:668)
	float calac_key_y = -9999f;

	float pinch_dist;
	float pinch_old_dist = 9999.0f;		// 9999 = no previous distance (gameSystem.draw_3d_touch.cs:469)

	int flick_end_flg;
	int[] flick_start_x = new int[4];	// one per pad KEY_DIR_ANA_ALL..ANA_ALL4 (gameSystem.drag_button.cs:480)
	int[] flick_start_y = new int[4];
	int[] flick_time = new int[4];

	float[] double_touch_chk_time = new float[3];
	int[] double_touch_stat = new int[3];

	int touch_time;
	int[,] touch_posi_work = new int[TOUCH_CTRL_MAX, 5];

	// バック・メニューキー (onKeyEventBack / onKeyEventMenu / _key_make, gameSystem.touch_drag.cs)
	static long backKeyTrg;
	static long backKeyChk;
	static int backKeyPadFlg;
	static long menuKeyTrg;

	//-------------------------------------------------
	// sys_key_req のボタン (gameSystem.btl_result_pad.cs, gameSystem.sys_key_tilt.cs)
	//-------------------------------------------------
	// columns: 0..3 hit rect, 4..7 rect as requested, 8..9 clipped part, 11 key id,
	// 12 (KEY_DIR_0) num, 13 (KEY_DIR_1) tag, 14 life (gameSystem.sys_key_tilt.cs:131-149)
	static long[,] sys_button_key = new long[KEY_ALL_WORK_IDX, 15];
	static int[,,] sys_button_set_move = new int[KEY_ALL_WORK_IDX, 3, 2];	// {press, release, now} x/y
	int[] sys_button_set_idx = new int[KEY_ALL_WORK_IDX];	// -1 or SYS_KEY_BUTTON_ON/MOVE
	int[,] sys_key_ana = new int[KEY_ALL_WORK_IDX, 2];
	int[] sys_key_proc = new int[KEY_ALL_WORK_IDX];
	int[] sys_key_draw_proc = new int[KEY_ALL_WORK_IDX];
	int[] sys_req_release_req = new int[KEY_DIR_MAX];		// -2/-3 walk 0..KEY_DIR_MAX-1 (gameSystem.sys_key_tilt.cs:26)
	int sys_key_req_num;
	int sys_key_req_tag;

	// key id -> joy bit: bit id for the 64 ids a long holds, no bit above
	static readonly long[] key_idx_flg_tbl = key_idx_flg_tbl_make();
	static long[] key_idx_flg_tbl_make()
	{
		long[] tbl = new long[KEY_ALL_WORK_IDX];
		for (int i = 0; i < KEY_ALL_WORK_IDX && i < 64; i++) {
			tbl[i] = 1L << i;
		}
		return tbl;
	}

	// on/off buffers, two banks switched by sys_key_buff_idx (gameSystem.btl_result_pad.cs:529)
	static long[] sys_on_key_buff = new long[2];
	long[] sys_off_key_buff = new long[2];
	long sys_key_buff_idx;
	long[] last_sys_key_buff = new long[TOUCH_CTRL_MAX];	// per finger: the key it turned on
	long[] up_sys_key_buff = new long[TOUCH_CTRL_MAX];		// lifted over the key
	long end_off_key;
	int[,] sys_buton_old_posi = new int[TOUCH_CTRL_MAX, 3];
	static long in_key_work;
	static long out_key_work;
	static int key_reset_buff_idx;
	static int key_up_down_flg;
	int key_ctrl_move_flg;
	int sys_key_spd_x, sys_key_spd_y;
	int SysScreenSizeX, SysScreenSizeY;
	int sys_key_clr_time;

	// アナログキー
	static long old_key;
	static GameWork gameWork = new GameWork();

	// 傾きセンサー
	KATAMUKI _sys_katamuki = new KATAMUKI();
	KATAMUKI _sys_now_katamuki = new KATAMUKI();
	KATAMUKI_KEY _katamuki_key_work = new KATAMUKI_KEY();
	int sensor_data_in;

	// 外部パッド名 (GetPlatformPrefix)
	string ama_key_str;
	string ama_key_str_back;

	//-------------------------------------------------
	// ダイアモンドキー・iCade (gameSystem.drag_button.cs, gameSystem.sys_key_icade.cs, gameSystem.icade_key.cs)
	//-------------------------------------------------
	int check_key_dim_sx, check_key_dim_sy;
	int check_key_dim_min_x, check_key_dim_min_y;
	int check_key_dim_min_idx;
	int check_key_dim_x, check_key_dim_y;
	int check_key_dim_x_max, check_key_dim_y_max;
	int check_dim_key_csr_x, check_dim_key_csr_y;
	int check_dim_key_csr_num;
	int check_dim_key_csr_num_chg_wait;
	int dim_key_flg;
	int tag_typ_flg;
	int sys_key_flg;
	int sys_key_wait;
	int sys_menu_csr_add_x, sys_menu_csr_add_y;
	int sys_menu_csr_add_x_old, sys_menu_csr_add_y_old;
	int sys_menu_csr_select;
	int sys_menu_csr_select_idx;
	int sys_move_key_timer;
	bool code_escape_on;
	bool code_menu_on;
	bool l_code_escape_on;

	int icade_btn_num;
	int icade_btn_num_trg;
	int icade_btn_on_cnt;
	short icade_button_type_now;
	int icade_cur_loop_typ;
	int icade_cur_snd_ok;
	long icade_joy_mem;
	int icade_not_flip_flg;
	int icade_opt_chg_btn;
	int icade_opt_chg_num;
	int icade_page_over;
	int icade_page_over_x, icade_page_over_y;

	long global_joy, global_trg;
	long real_ana_key, real_ana_key_old;
	long new_gpad_key, old_gpad_key, reset_gpad_key;
	long trb_button_ret, map_trb_button_ret;
	long zoom_up_flg, zoom_down_flg, zoom_up_down_flg_old;
	long st_select_key;
	long battle_auto_wait, battle_auto_trg, battle_semi_auto_trg, battle_waza_trg;

	// キーコード表: {key code, 0 press/1 release, button (0x1000|n = sys_save[n]), 0 key down/1 key up, key type}
	// codes are those of key_code_event_*_chk. Buttons 0..3 are up/right/down/left (icade_setState),
	// 4..11 the eight iCade buttons whose letters press on codes 4..11 and release on codes 16..23.
	// A button's joy bit is icade_joy_tbl[button][0] (gameSystem.sys_key_icade.cs): 0x01 up, 0x40 right, 0x08 down, 0x80 left.
	// Types: 0 iCade letters, 1 keys, 2 pad. Ends with -1.
	int[][] icade_key_code_tbl = new int[][] {
		new int[] { 4, 0, 4, 0, 0 },	new int[] { 16, 1, 4, 0, 0 },	// Y / T
		new int[] { 5, 0, 5, 0, 0 },	new int[] { 17, 1, 5, 0, 0 },	// H / R
		new int[] { 6, 0, 6, 0, 0 },	new int[] { 18, 1, 6, 0, 0 },	// U / F
		new int[] { 7, 0, 7, 0, 0 },	new int[] { 19, 1, 7, 0, 0 },	// J / N
		new int[] { 8, 0, 8, 0, 0 },	new int[] { 20, 1, 8, 0, 0 },	// I / M
		new int[] { 9, 0, 9, 0, 0 },	new int[] { 21, 1, 9, 0, 0 },	// K / P
		new int[] { 10, 0, 10, 0, 0 },	new int[] { 22, 1, 10, 0, 0 },	// O / G
		new int[] { 11, 0, 11, 0, 0 },	new int[] { 23, 1, 11, 0, 0 },	// L / V
		new int[] { 24, 0, 0, 0, 1 },	new int[] { 24, 1, 0, 1, 1 },	// 上
		new int[] { 25, 0, 1, 0, 1 },	new int[] { 25, 1, 1, 1, 1 },	// 右
		new int[] { 26, 0, 2, 0, 1 },	new int[] { 26, 1, 2, 1, 1 },	// 下
		new int[] { 27, 0, 3, 0, 1 },	new int[] { 27, 1, 3, 1, 1 },	// 左
		// Return is OK: slot 104 is the button of row 6 = _KEY_DIR_SELECT (icade_joy_data_work_set).
		// Slot 102 is the cursor select of button grids (icade_setState), which outside a grid
		// gives row 4 = _KEY_DIR_SOFT1, the back key; the keyboard has it on right Shift.
		new int[] { 34, 0, 0x1000 | 104, 0, 1 },	new int[] { 34, 1, 0x1000 | 104, 1, 1 },	// Return = OK (sys_save[104])
		new int[] { 33, 0, 0x1000 | 102, 0, 1 },	new int[] { 33, 1, 0x1000 | 102, 1, 1 },	// right Shift = grid select (sys_save[102])
		new int[] { 28, 0, 0x1000 | 102, 0, 2 },	new int[] { 28, 1, 0x1000 | 102, 1, 2 },	// pad 0
		new int[] { 31, 0, 0x1000 | 103, 0, 2 },	new int[] { 31, 1, 0x1000 | 103, 1, 2 },	// pad 1
		new int[] { 29, 0, 0x1000 | 104, 0, 2 },	new int[] { 29, 1, 0x1000 | 104, 1, 2 },	// pad 2 (xplay_btn_act_req 29)
		new int[] { 30, 0, 0x1000 | 105, 0, 2 },	new int[] { 30, 1, 0x1000 | 105, 1, 2 },	// pad 3
		new int[] { -1, 0, 0, 0, 0 },
	};

	//-------------------------------------------------
	// その他 game_exec まわり (gameSystem.draw_3d_touch.cs)
	//-------------------------------------------------
	string model_name = "";
	int xplay_flg;
	int xplay_chk_cnt;
	int kakin_ans_flg;
	int kakin_cancel_flg;
	public int req_efe_idx;		// live battle effects (efe_req counts them, the particle component ends them)
	bool cam_shake_flg;
	int cam_shake_time;
	int cam_shake_set_id;
	bool[] cam_flush_flg = new bool[3];
	// 3D object animation (M_animate2); object ids run past 44 (shadows, gameSystem.btl_model.cs:507)
	int[] cobj_ani_st = new int[64];
	int[] cobj_ani_ed = new int[64];
	int[] cobj_ani_tim = new int[64];
	int[] cobj_ani_stop = new int[64];
	bool[] cobj_ani_loop_flg = new bool[64];

	//-------------------------------------------------
	// キー作成 (key_proc, 毎フレーム paint_sub の頭)
	// The frame's keys are made before paint: key_ctrl turns the touch buttons (sys_key_ctrl)
	// and the analog pad into joy / joyTrg (released over a key, back, menu) / joyNowTrg
	// (pressed) with _key_set/_key_make, then icade_key_ctrl ORs in the keyboard and pad.
	// Those come after _key_make's key wait, so the same wait is put on the whole here;
	// key_proc then makes joyCnt from joyNowTrg.
	//-------------------------------------------------
	void key_make(GameLib app)
	{
		if (app.not_flip_cnt != 0 || app.not_flip_cnt_w != 0 || app.joy_wait > 0) {
			app.joy = app.joyTrg = app.joyNowTrg = 0;
			app.joyAdd = app.joyAddTrg = 0;
		}
	}
}
