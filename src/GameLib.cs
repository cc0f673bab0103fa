// The game's state object: every member that the code reads or writes through `app`.
using System;
using UnityEngine;
public partial class gameSystem {
	/// <summary>
	/// One GameLib object carries the whole mutable state, and GSYS reaches it as
	/// Glb.Wk.game_system.gameLibWork, so a write through any reference is seen by every other
	/// reader. All arrays are built by the field initializers when the object is constructed. A
	/// fresh object therefore has every row present, numbers at 0, bools false, lone string and
	/// object fields null, and the strs and sb arrays filled with "" or empty builders. The seven
	/// 254 x 200 map arrays alone take 711,200 bytes of elements.
	/// </summary>
	public class GameLib {
		// Sizes: btl_chr_*, btl_act_que_* and the other per-slot battle tables have 12 slots (party
		// 0..3 first, enemies from btl_ply_max; KEY_DIR_0 loops), btl_emy_*/btl_mst_* 6 enemies,
		// gchr_* 150 map characters (the makFlgCnt limit and the 150-loops that clear gchr_flg).
		public int _init_flg;
		public bool _intEve;
		/// <summary>
		/// _offheight and _offwidth are separate fields from offHeight and offWidth further down;
		/// the names differ only in underscore and case, and writing one leaves the other
		/// unchanged.
		/// </summary>
		public int _offheight;
		public int _offwidth;
		/// <summary>
		/// Each of the 300 rows has two shorts, so a size above 32767 does not fit. The texture
		/// number that picks the row must stay below 300, the same bound texture_load_flg has.
		/// </summary>
		public short[][] _tex_size = jag<short>(300, 2);	// 300 textures, {w,h}
		/// <summary>
		/// sb(3) gives each line its own StringBuilder, so Append and Clear can be called on
		/// a_msg[0..2] without a null check; bk_a_msg below holds the same three lines as plain
		/// strings.
		/// </summary>
		public System.Text.StringBuilder[] a_msg = sb(3);	// three message lines
		public bool act_chr_flg;
		public short act_chr_idx;
		public bool[] action_two_flg = new bool[12];
		public int add_scr_x;
		public int add_scr_x_work;
		public int add_scr_y;
		public int add_scr_y_work;
		public int air_ship_addy;
		public short air_ship_obj_x;
		public short air_ship_obj_y;
		public int air_ship_ofy;
		public int all_damage_point;
		/// <summary>
		/// Valid pattern numbers run 0..1023; all_ptn below keeps four ints for each of the same
		/// numbers.
		/// </summary>
		public short[] all_idx = new short[1024];	// image slot per pattern; the help picture is registered at 1010-1013
		/// <summary>
		/// 1024 * 4 = 4096 ints in one flat array, four values for each pattern number that all_idx
		/// covers.
		/// </summary>
		public int[] all_ptn = new int[1024 * 4];	// x,y,w,h per pattern
		public int ambient_light_chg_tim;
		/// <summary>
		/// 524288 = 512 * 1024 elements. An sbyte holds -128..127, so a file byte of 200 reads back
		/// as -56 and needs &amp; 0xFF to return to 200.
		/// </summary>
		public sbyte[] any_buff = new sbyte[524288];	// file/record buffer, 512 KiB (file_cash_set)
		/// <summary>
		/// strs(4) starts all four lines as "", so .Length and string comparison work before
		/// anything is written.
		/// </summary>
		public string[] any_str = strs(4);	// four text lines
		public sbyte area_check;
		public int[] area_emy_idx_tbl = new int[6];
		public bool atk_auto_flg;
		public int atk_btl_wait;
		public bool atk_critical_flg;
		public int atk_dam_late;
		public bool atk_hit_draw_flg;
		public bool atk_hit_draw_flg2;
		public bool atk_hit_draw_flg_chk;
		public bool atk_hit_draw_flg_chk2;
		public bool atk_rot_req_flg;
		public bool atk_spd_up_flg;
		public bool atk_tuigeki_flg;
		public short atrCnt_blk_hit;
		public short atrCnt_hedge_hit;
		public short atrCnt_L_hit;
		/// <summary>
		/// GSYS.step_ok compares the map_hit_get value of the target chip with atrWlk[1]: at or
		/// above it the chip blocks the player. For example, with atrWlk[1] = 5 a hit of 4 passes
		/// and a hit of 5 blocks. Raising or lowering that one entry widens or narrows where tap
		/// routes can go.
		/// </summary>
		public short[] atrWlk = new short[600];	// tile ids 0..599 of the attribute file
		/// <summary>
		/// Same 600-entry length as atrWlk and chgWlk, so one tile id indexes all three.
		/// </summary>
		public short[] atrWlkCnt = new short[600];
		public short atrWlkStiStart;
		public bool attack_hit_flg;
		public short Attack_Target;
		public int[] auto_brain_hosei_chk = new int[6];
		public bool auto_lock_flg;
		public bool auto_moji_non_kasoku_flg;
		public int b_menu_act_time;
		public int b_menu_act_time_now;
		public int back_cnt;
		public bool back_draw;
		public short battle_efe_idx;
		public bool battle_end_flg;
		public bool battle_flg;
		public int bcombo_num_idx;
		public sbyte bcombo_num_max;
		public bool bcombo_ply_flg;
		/// <summary>
		/// Entries are positions into have_item_list, not item numbers, so each stored value must
		/// stay below that array's 400 length to be used as an index.
		/// </summary>
		public short[] bh_item_list = new short[400];	// positions in have_item_list
		public int bh_item_list_max;
		public bool big_emy_flg;
		public bool big_emy_flg2;
		/// <summary>
		/// Three lines, like a_msg, but held as plain strings that start as "".
		/// </summary>
		public string[] bk_a_msg = strs(3);
		public int bk_bgm;
		public int bk_gamPha;
		public short bk_HenMsgGamNum;
		public float bk_layer_zoom;
		public string[] bk_scr_msg = strs(3);
		public sbyte bk_scr_msg_up_flg;
		public int bk_scr_msg_user_x;
		public int bk_scr_msg_user_y;
		public int bk_selLoopMode;
		public int bk_selMax;
		public int bk_selNum;
		public int bk_selVec;
		public int bk_selXlen;
		public int bk_sftKeyChg;
		public int bk_sftKeyChg2;
		public int bk_talk_id;
		public int bom_act_pha;
		public int bomb_chr_idx;
		public int boots_time;
		public bool boss_cam_flg;
		public float boss_ring_roll_num;
		public float boss_ring_roll_num2;
		public short bosWarItemGetNum;
		public int bosWarItemGetTim;
		public short bosWarItemGetTimMax;
		public int[] brain_action_time = new int[6];
		/// <summary>
		/// brk_chr_x, brk_chr_y, brk_hit_atr and brk_hit_cnt all have ten entries, so one slot
		/// number 0..9 fits every one of them.
		/// </summary>
		public int[] brk_chr_x = new int[10];	// ten hit-effect slots
		public int[] brk_chr_y = new int[10];
		public int[] brk_hit_atr = new int[10];
		public sbyte[] brk_hit_cnt = new sbyte[10];
		public int brk_idx_max;
		public int brk_idx_sta;
		public int brkChrIdx;
		public sbyte btl_acm_mov_wait;
		public int btl_act_chr_idx;
		/// <summary>
		/// btl_act_que_tbl and btl_act_que_tbl_back share the 12-entry length, so a whole-array
		/// copy between them fits.
		/// </summary>
		public short[] btl_act_que_tbl = new short[12];
		public short[] btl_act_que_tbl_back = new short[12];
		public int[] btl_act_que_time_cnt = new int[12];
		public int btl_act_ring_ico;
		public int btl_act_stn_time;
		public bool btl_all_esc_flg;
		public int btl_all_trun;
		public bool btl_auto_flg;
		public bool btl_auto_flg_chg_chk_flg;
		public bool btl_auto_flg_keep;
		public int btl_chart_draw_cnt;
		public int[] btl_chr_add_agl = new int[12];
		public int[] btl_chr_add_agl2 = new int[12];
		public int[] btl_chr_add_def = new int[12];
		public int[] btl_chr_add_def2 = new int[12];
		public int[] btl_chr_add_mdef = new int[12];
		public int[] btl_chr_add_mdef2 = new int[12];
		public int[] btl_chr_add_mnd = new int[12];
		public int[] btl_chr_add_mnd2 = new int[12];
		public int[] btl_chr_add_str = new int[12];
		public int[] btl_chr_add_str2 = new int[12];
		public short[] btl_chr_agl = new short[12];
		public int[] btl_chr_agl2 = new int[12];
		public short[] btl_chr_agl_keep = new short[12];
		public sbyte[] btl_chr_alpha = new sbyte[12];
		public float[] btl_chr_alpha_now = new float[12];
		/// <summary>
		/// A rectangular array of 30 rows by 5 ints, indexed [row, col], with GetLength(0) = 30.
		/// The other *_req tables (color 30x7, rotate 30x4, scale 30x6, trans 30x6) share the 30
		/// rows but differ in width.
		/// </summary>
		public int[,] btl_chr_alpha_req = new int[30, 5];
		public short[] btl_chr_area = new short[12];
		public int[] btl_chr_atk2 = new int[12];
		public short[] btl_chr_cen_x = new short[12];
		public short[] btl_chr_cen_y = new short[12];
		/// <summary>
		/// Rectangular 12 x 3 floats; every slot starts at 0 for all three components until
		/// written.
		/// </summary>
		public float[,] btl_chr_col = new float[12, 3];	// r,g,b
		public short[] btl_chr_col_no = new short[12];
		public int[,] btl_chr_color_req = new int[30, 7];
		public int btl_chr_death;
		public int[] btl_chr_death_turn = new int[12];
		public short[] btl_chr_def = new short[12];
		public int[] btl_chr_def2 = new int[12];
		public short[] btl_chr_def_keep = new short[12];
		public int[] btl_chr_down_x = new int[12];
		public short[] btl_chr_down_y = new short[12];
		public int[] btl_chr_drain_damage = new int[12];
		/// <summary>
		/// btl_chr_flg, btl_chr_flg2 and btl_chr_flg3 are separate 32-bit ints per slot, so a value
		/// kept in one is not seen in the others.
		/// </summary>
		public int[] btl_chr_flg = new int[12];
		public int[] btl_chr_flg2 = new int[12];
		public int[] btl_chr_flg3 = new int[12];
		public int[] btl_chr_height = new int[12];
		public int[] btl_chr_hp = new int[12];
		public int[] btl_chr_hp_max = new int[12];
		public int[] btl_chr_hp_write = new int[12];
		public short[] btl_chr_img_idx = new short[12];
		public short[] btl_chr_img_no = new short[12];
		public sbyte[] btl_chr_lv = new sbyte[12];
		public short btl_chr_max;
		public short[] btl_chr_mdef = new short[12];
		public int[] btl_chr_mdef2 = new int[12];
		public short[] btl_chr_mdef_keep = new short[12];
		public short[] btl_chr_mnd = new short[12];
		public int[] btl_chr_mnd2 = new int[12];
		public short[] btl_chr_mnd_keep = new short[12];
		public int[] btl_chr_mrijene_per = new int[12];
		public int btl_chr_no_death;
		public int[] btl_chr_nor_atk_plus = new int[12];
		/// <summary>
		/// Vector3 is a struct, so each of the 12 entries starts as (0, 0, 0) rather than null.
		/// </summary>
		public Vector3[] btl_chr_obj_size = new Vector3[12];
		public int[] btl_chr_ofs_x = new int[12];
		public int[] btl_chr_ofs_y = new int[12];
		public int btl_chr_one_death;
		public int[] btl_chr_pos = new int[12];
		public float[,] btl_chr_pos_dat = new float[4, 6];	// player_max rows of btl_chr_pos_dat_sub
		public int[] btl_chr_pos_ofsz = new int[12];
		public int[] btl_chr_ptn = new int[12];
		public int[] btl_chr_ptn_cancel_cnt = new int[12];
		public sbyte[] btl_chr_ptn_chg = new sbyte[12];
		public int[] btl_chr_ptn_chg_req = new int[12];
		public int[] btl_chr_rijene_per = new int[12];
		public int[,] btl_chr_rotate_req = new int[30, 4];
		/// <summary>
		/// Quaternion is a struct whose default is (0, 0, 0, 0), not Quaternion.identity (0, 0, 0,
		/// 1). An entry that has never been written is therefore not a unit rotation.
		/// </summary>
		public Quaternion[,] btl_chr_rotate_reqf = new Quaternion[30, 2];
		/// <summary>
		/// Every scale starts at 0 on all three axes; a zero scale applied to a Unity transform
		/// collapses the model until a real value is written.
		/// </summary>
		public float[,] btl_chr_scale = new float[12, 3];	// x,y,z
		public float[,] btl_chr_scale_kp = new float[12, 3];
		public int[,] btl_chr_scale_req = new int[30, 6];
		public short[] btl_chr_size = new short[12];
		public short[] btl_chr_skill = new short[12];
		public sbyte[] btl_chr_skill_tag = new sbyte[12];
		public int[] btl_chr_sp = new int[12];
		public int[] btl_chr_sp_max = new int[12];
		public int[] btl_chr_sp_write = new int[12];
		public int[] btl_chr_stat = new int[12];
		public int[] btl_chr_stat_chg_flg = new int[12];
		/// <summary>
		/// 12 rows of 29 sbyte counters, the same shape as btl_stat_chk_max_cnt and
		/// btl_stat_chk_start_cnt. C# arithmetic is unchecked by default, so 127 + 1 stored back
		/// into an sbyte becomes -128.
		/// </summary>
		public sbyte[][] btl_chr_stat_counter = jag<sbyte>(12, 29);
		public short[] btl_chr_str = new short[12];
		public short[] btl_chr_str2 = new short[12];
		public short[] btl_chr_str_keep = new short[12];
		public short[] btl_chr_top_y = new short[12];
		public int[,] btl_chr_trans_req = new int[30, 6];
		/// <summary>
		/// Thirty rows, like btl_chr_trans_req, with two Vector3 values per row that start at zero.
		/// </summary>
		public Vector3[,] btl_chr_trans_reqf = new Vector3[30, 2];
		public int[] btl_chr_turn = new int[12];
		public sbyte[] btl_chr_vector = new sbyte[12];
		public short[] btl_chr_vit = new short[12];
		public short[] btl_chr_width = new short[12];
		public bool btl_code_msg_draw_flg;
		public sbyte btl_com_dat;
		public int btl_com_pha;
		public short btl_counter_use_idx;
		/// <summary>
		/// jag3(180, 6, 3) builds 180 * 6 = 1080 leaf arrays of three sbytes. The outer 180 matches
		/// btl_tag_set_tbl, req_dam_tbl and req_dam_tbl_num.
		/// </summary>
		public sbyte[][][] btl_dam_moji = jag3<sbyte>(180, 6, 3);
		public int btl_damage_point;
		public short btl_dth_chr;
		public bool btl_efe_cam_roll_flg;
		/// <summary>
		/// GameObject references start null; btl_efe_obj_id and btl_efe_obj_id_ijou have 8 entries,
		/// btl_efe_obj_id_emy 6 and btl_efe_obj_id_tag 10.
		/// </summary>
		public GameObject[] btl_efe_obj_id = new GameObject[8];	// per character id
		public GameObject[] btl_efe_obj_id_emy = new GameObject[6];
		public GameObject[] btl_efe_obj_id_ijou = new GameObject[8];
		public GameObject[] btl_efe_obj_id_tag = new GameObject[10];
		public sbyte btl_effect;
		public int[] btl_emy_atk_tag = new int[6];
		public int btl_emy_efe_idx;
		public short[] btl_emy_lv = new short[6];
		public int btl_emy_max;
		public int[] btl_emy_no = new int[6];
		/// <summary>
		/// Six rows of five shorts, all present from construction, so btl_emy_skill[i][j] needs
		/// only 0 &lt;= i &lt; 6 and 0 &lt;= j &lt; 5.
		/// </summary>
		public short[][] btl_emy_skill = jag<short>(6, 5);
		public int btl_emy_sum_damage;
		public int btl_end_chr;
		public bool btl_end_flg;
		public bool btl_esc_flg;
		public int btl_eve_jmp_label;
		public short btl_eve_target;
		public bool btl_exp_up_flg;
		public int btl_get_exp;
		public int btl_get_exp_bonus;
		public int btl_get_gold;
		public int btl_get_gold_bonus;
		public int btl_get_kp;
		/// <summary>
		/// Four rows of 30 shorts, every row allocated by jag.
		/// </summary>
		public short[][] btl_get_skill = jag<short>(4, 30);
		public int btl_get_skill_point;
		public short btl_get_skill_point_bonus;
		public bool btl_gold_up_flg;
		public int btl_jump;
		public int btl_keep_sp;
		public short btl_last_flg;
		public bool btl_menu_flg;
		public int btl_menu_sel_chr;
		public int btl_moji_flg;
		/// <summary>
		/// btl_mon_ev_chk and btl_mon_ev_cnt are both 6 x 20, the same shape as monster_dat_tbl.
		/// </summary>
		public bool[][] btl_mon_ev_chk = jag<bool>(6, 20);
		public sbyte[][] btl_mon_ev_cnt = jag<sbyte>(6, 20);
		/// <summary>
		/// Six names starting as "".
		/// </summary>
		public string[] btl_mon_name = strs(6);
		/// <summary>
		/// btl_msg_log_tbl and btl_msg_log_tbl2 start null, unlike the strs arrays. Concatenation
		/// treats null as "", but reading .Length on an unset value throws NullReferenceException.
		/// </summary>
		public string btl_msg_log_tbl;
		public string btl_msg_log_tbl2;
		public short btl_msg_log_time;
		public short btl_msg_log_time2;
		public short btl_mst_max;
		public int[] btl_mst_skl_tbl_no = new int[6];
		public int[] btl_mst_tag_thk = new int[6];
		public short[] btl_mst_thk = new short[6];
		public sbyte[] btl_mst_zoku = new sbyte[6];
		/// <summary>
		/// Fifty entries, the same count as the rows of chr_ani_end_req and obj_ani_end_req_dat, as
		/// obj_ani_end_req_name, and as GSYS.COBJ_MAX.
		/// </summary>
		public ObjAniReq[] btl_obj_ani_req = new ObjAniReq[50];
		public int btl_pause_flg;
		public sbyte btl_pha;
		public int btl_ply_death;
		public short btl_ply_max;
		public int[] btl_que_chr_pos_ini = new int[12];
		public bool btl_ranaway_flg;
		public int[] btl_ref_draw_time = new int[12];
		public sbyte[] btl_req_wait_time = new sbyte[12];
		public bool[] btl_req_wait_time_chk = new bool[12];
		public bool btl_result_flg;
		public int btl_retry_flg;
		public int btl_scr_mode;
		public int btl_short_cut_num;
		public int btl_shouhi_agp_num;
		public int btl_shouhi_ep;
		public int btl_shouhi_hp;
		public int btl_skill_idx_bak;
		public int btl_skl_exe_sel;
		public bool btl_skl_msg_flg;
		public short btl_skl_use_select;
		public bool btl_sp_up_flg;
		public bool btl_start_mov;
		public int btl_start_mov_wait;
		/// <summary>
		/// btl_stat_chk_max_cnt and btl_stat_chk_start_cnt have the same 12 x 29 shape as
		/// btl_chr_stat_counter, so one [slot][k] pair indexes all three.
		/// </summary>
		public sbyte[][] btl_stat_chk_max_cnt = jag<sbyte>(12, 29);
		public sbyte[][] btl_stat_chk_start_cnt = jag<sbyte>(12, 29);
		/// <summary>
		/// 180 shorts, matching the outer length of btl_dam_moji and req_dam_tbl.
		/// </summary>
		public short[] btl_tag_set_tbl = new short[180];
		public int btl_toki_end_ok;
		public int btl_toppa_klv;
		/// <summary>
		/// A long total keeps counting past int.MaxValue (2,147,483,647), where the int fields
		/// btl_damage_point and all_damage_point would wrap to negative.
		/// </summary>
		public long btl_total_dam;
		public int btl_turn_cnt;
		public short btl_tut_flg;
		public int btl_voi_road_idx;
		public int btl_warp_flg;
		public sbyte btlaniTime;
		public int btlaniTime2;
		public int btldeathTime;
		public int btlemyTime;
		public bool[] buki_kouka_chk_flg = new bool[12];
		public int bup_active_num;
		public int[] bupChr = new int[3];	// three bust-up slots
		public int[] bupImg = new int[3];
		public int[] bupNum = new int[3];
		public int[] bupOldNum = new int[3];
		public int[] bupPosX = new int[3];
		public int[] bupPosY = new int[3];
		public sbyte[] c_menu_return = new sbyte[2];
		public int can_idx;
		/// <summary>
		/// chg_key_flg and chg_key_flgw are 64-bit longs; storing either into an int field drops
		/// the upper 32 bits.
		/// </summary>
		public long chg_key_flg;
		public long chg_key_flgw;
		public int chg_not_cnt;
		public short[] chgWlk = new short[600];
		public int chgWlkCnt;
		public int chkChrHit;
		/// <summary>
		/// Rectangular 50 x 3 ints, the same 50 rows as obj_ani_end_req_dat and btl_obj_ani_req.
		/// </summary>
		public int[,] chr_ani_end_req = new int[50, 3];
		public short chr_disp_off_x;
		public short chr_disp_off_y;
		public short chr_eve_fal_siz;
		public short chr_eve_num;
		public short chr_eve_num_sub;
		/// <summary>
		/// chr_eve_pos_fall_x and chr_eve_pos_fall_y have 150 shorts each, one per gchr_* slot.
		/// </summary>
		public short[] chr_eve_pos_fall_x = new short[150];
		public short[] chr_eve_pos_fall_y = new short[150];
		public short chr_eve_pos_x;
		public short chr_eve_pos_y;
		public bool chr_hanten_reset_flg;
		public sbyte chr_ind_muki;
		public short chr_ind_spd;
		public int chr_make_pos_typ;
		public int chr_mov_cod;
		public short chr_mov_dis;
		public int chr_mov_flg;
		public int chr_mov_idx;
		public sbyte chr_mov_num;
		public int chr_mov_ply;
		public int chr_mov_spd;
		public int chr_mov_x;
		public int chr_mov_y;
		public bool chr_move_flg;
		/// <summary>
		/// chr_ptn_lock and chr_ptn_lock_wait each have two entries, so only indices 0 and 1 are
		/// valid.
		/// </summary>
		public long[] chr_ptn_lock = new long[2];
		public short[] chr_ptn_lock_wait = new short[2];
		public bool chrMakChk;
		public int clr_save_flg;
		public int clrDrw;
		public int cock_draw_alpha;
		public int cock_half_wait;
		/// <summary>
		/// Ten ints, indices 0..9.
		/// </summary>
		public int[] code_put_work = new int[10];	// %W0..%W9
		public string[] code_put_work_str = strs(2);	// %w0/%w1
		public int color_kye_mode;
		public int command_ini_wait_time;
		public int con_mst_flg;
		public int continue_flg;
		public int cptDrw;
		public int credit_idx;
		public int credit_img_idx;
		public int credit_img_idx2;
		public int credit_timer;
		public int cur_center_flg;
		public int cur_col;
		public short cur_msg_len;
		public int curTim;
		public int curTim2;
		public int custom_add_exp;
		public short custom_add_lv;
		public int custom_base_exp;
		public short custom_base_lv;
		/// <summary>
		/// Five shorts, so the head entry plus four parameters fill it exactly.
		/// </summary>
		public short[] custom_idx_list = new short[5];	// 9999 + up to four params
		public sbyte custom_idx_max;
		public int custom_sub_exp;
		public int cut_cancel_flg;
		public bool cut_cen_data_flg;
		/// <summary>
		/// A Light reference that stays null until assigned.
		/// </summary>
		public Light d_light;
		public int dam_ani_time;
		public bool[] dam_bar_write_flg = new bool[6];
		public int dam_draw_num;
		public sbyte dam_draw_position;
		public int[] dam_keep_tbl = new int[12];
		public bool dam_limit_flg;
		public int dam_ref_cnt;
		public bool dam_ref_flg;
		public int dam_req_idx;
		public short dam_req_idx_max;
		public int dam_req_num;
		public int damage_wait;
		public int data_FlgHalfDrawAlphaAdd;
		public int data_FlgHalfDrawAlphaObj;
		public int data_FlgHalfDrawAlphaWait;
		public int data_FlgHalfDrawAlphaWork;
		public int datIni;
		public bool[] death_dam_req_flg = new bool[4];
		public bool death_set_flg;
		public int debBtlFlg;
		public int debComIdx;
		public int debExpFlg;
		public int debGldNum;
		public short def_chr_obj_num;
		public sbyte delFlg;
		public string[] dia_sub_str = strs(2);
		public int dia_sub_str_col_num;
		public int dialog_disp_flg;
		public int dialogFlg;
		public string diaStr;
		/// <summary>
		/// The only lone string field here with an initializer; diaStr and the other single strings
		/// start null, while diaSubStr starts as "".
		/// </summary>
		public string diaSubStr = "";
		public int diaTim;
		public int dice_set_num;
		public int dmg_yuka_chk;
		public int double_atk_death_time;
		public bool drain_cam_set_flg;
		/// <summary>
		/// Ten rows of three ints, every row allocated.
		/// </summary>
		public int[][] draw_2d_req_efe_tbl = jag<int>(10, 3);
		public int draw_chr_line;
		public int[] draw_chr_line_fall = new int[2];
		public int draw_chr_zoom;
		public int[] draw_chr_zoom_fall = new int[2];
		public int draw_chr_zoom_idx;
		public int draw_chr_zoom_idx_sub;
		public bool draw_dam_num_chk;
		public int draw_fall_line;
		public int[] draw_fall_line_fall = new int[2];
		public int draw_gage_flg;
		public int draw_gage_len;
		public bool draw_name_flg;
		public int draw_req_alpha;
		public int draw_tex_scale;
		public bool drop_item_draw_flg;
		public int drop_item_msg_idx;
		public int[] e_pos = new int[2];
		/// <summary>
		/// Rectangular 8 x 2: [k, 0] and [k, 1] for k in 0..7.
		/// </summary>
		public int[,] eat_keep_data = new int[8, 2];	// {mode, idx}; set_eat_data drops beyond 8
		public int eat_keep_max;
		public int efe_chk_cnt;
		public int efe_draw_flg;
		public int efe_draw_key_wait;
		public int efe_draw_next_bg;
		/// <summary>
		/// efe_draw_slide_spd and efe_draw_slide_x have 32 shorts each.
		/// </summary>
		public short[] efe_draw_slide_spd = new short[32];
		public short[] efe_draw_slide_x = new short[32];
		public int efe_draw_spd;
		public int efe_draw_st_time;
		public int efe_draw_time;
		public short efe_end_next_pha;
		public int[] efe_para_fix = new int[4];
		public int[] efe_pos = new int[3];	// x,y,z
		public bool efe_req_wait_chk;
		public int efe_tame_lock;
		public int efe_wait_pha;
		public sbyte efe_wait_worp_muki;
		public short efe_wait_worp_x;
		public short efe_wait_worp_y;
		public bool effect_set_flg;
		public bool emy_attack_flg;
		public int emy_draw_add_cnt;
		public bool emy_heni_flg;
		public bool emy_taru_iwa_flg;
		public int enco_chk_flg;
		public int encounter_init_flg;
		public byte end_idx;
		public int endFlg;
		public int errNum;
		public bool esc_win_flg;
		public bool ev_atk_flg;
		public int eve_chr_num;
		public int eveChrCnt;
		public bool fa_tuika_dam_flg;
		public sbyte face_sub_type;
		public sbyte face_type;
		public int fade_cnt;
		public int fast_emy_num;
		public int first_suberi_flg;
		public bool flash_req_flg;
		public sbyte fldNum;
		public int flo_idx_max;
		public int flo_ply_sub_flg;
		public int flo_start_idx;
		public int fontHeight;
		public int fonty;
		public int forward_cnt;
		public bool fuiuchi_flg;
		public int gage_disp_flg;
		public int game_end_flg;
		public int game_load_flg;
		public int game_think_cnt;
		public bool gamIniFlg;
		public bool gamIniFlg2;
		public int gamMod;
		public int gamPha;
		public int gamPhaMem;
		public float gcam_angle;
		public int[] gchr_act_cnt = new int[150];
		public int[] gchr_add_pru = new int[150];
		public int[] gchr_add_pru_cnt = new int[150];
		public int[] gchr_add_z = new int[150];
		public int[] gchr_add_zspd = new int[150];
		public sbyte[] gchr_alpha = new sbyte[150];
		public sbyte[] gchr_ang = new sbyte[150];
		public int[] gchr_ang_cnt = new int[150];
		public int[] gchr_ang_idx = new int[150];
		public int[] gchr_atr_size_x = new int[150];
		public int[] gchr_atr_size_y = new int[150];
		public int[] gchr_atr_type = new int[150];
		public short[] gchr_bas_spd = new short[150];
		public short[] gchr_bef_x = new short[150];
		public short[] gchr_bef_y = new short[150];
		public int[] gchr_bef_z = new int[150];
		public sbyte[] gchr_blend_add_cnt = new sbyte[150];
		public int[] gchr_blend_add_num = new int[150];
		public int[] gchr_bur_chr = new int[150];
		public int[] gchr_change = new int[150];
		public int[] gchr_char_type = new int[150];
		public int[] gchr_dam_acm = new int[150];
		public int[] gchr_dam_atb = new int[150];
		public int[] gchr_dam_cnt = new int[150];
		public int[] gchr_dmg = new int[150];
		public sbyte[] gchr_eve = new sbyte[150];
		public int[] gchr_flg = new int[150];
		public int[] gchr_flg2 = new int[150];
		public sbyte[] gchr_fuk = new sbyte[150];
		public sbyte[] gchr_fuk_mode = new sbyte[150];
		public int[] gchr_fuk_move_cnt = new int[150];
		/// <summary>
		/// 150 rows of four sbytes, one row for each gchr_* slot.
		/// </summary>
		public sbyte[][] gchr_height = jag<sbyte>(150, 4);	// 150 map characters
		public short[] gchr_hp = new short[150];
		public short[] gchr_hp_max = new short[150];
		public sbyte[] gchr_image_num = new sbyte[150];
		public int gchr_main_sub_flg;
		public sbyte[] gchr_make_ang = new sbyte[150];
		public sbyte[] gchr_make_muki = new sbyte[150];
		public short[] gchr_make_x = new short[150];
		public short[] gchr_make_y = new short[150];
		public int[] gchr_make_z = new int[150];
		public sbyte[] gchr_move_muki = new sbyte[150];
		public int[] gchr_move_type = new int[150];
		public sbyte[] gchr_mtk_cnt = new sbyte[150];
		public sbyte[] gchr_muki = new sbyte[150];
		public int[] gchr_muki_chg = new int[150];
		public short[] gchr_object_x = new short[150];
		public short[] gchr_object_y = new short[150];
		public int[] gchr_object_z = new int[150];
		public sbyte[] gchr_ofs_x = new sbyte[150];
		public sbyte[] gchr_ofs_y = new sbyte[150];
		public sbyte[] gchr_old_move = new sbyte[150];
		public short[] gchr_old_x = new short[150];
		public short[] gchr_old_y = new short[150];
		public int[] gchr_old_z = new int[150];
		public int[] gchr_out_cnt = new int[150];
		public sbyte[] gchr_ptn_cnt = new sbyte[150];
		public sbyte[] gchr_rot_add = new sbyte[150];
		public int[] gchr_rot_add_frame = new int[150];
		public int[] gchr_rot_add_frame_add = new int[150];
		public int[] gchr_rot_cnt = new int[150];
		public int[] gchr_rot_muki = new int[150];
		public int[] gchr_spc = new int[150];
		public short[] gchr_spd = new short[150];
		public int[] gchr_spd_x = new int[150];
		public short[] gchr_spd_y = new short[150];
		public int[] gchr_stat_idx = new int[150];
		public int[] gchr_stp_cnt = new int[150];
		public short[] gchr_str = new short[150];
		public sbyte[] gchr_talk_flg = new sbyte[150];
		public int gchr_talk_id;
		public sbyte[] gchr_think_cnt = new sbyte[150];
		public short[] gchr_think_val = new short[150];
		public short[] gchr_up_disp_alp = new short[150];
		public int gchr_up_disp_cnt;
		public short[] gchr_up_disp_img = new short[150];
		public short[] gchr_up_disp_pat = new short[150];
		public short[] gchr_up_disp_pri = new short[150];
		public short[] gchr_up_disp_x = new short[150];
		public short[] gchr_up_disp_y = new short[150];
		public short[] gchr_up_disp_zom = new short[150];
		public int[] gchr_weight = new int[150];
		/// <summary>
		/// GSYS.route_ctrl_exec reads gchr_x[plyIdx] and gchr_y[plyIdx] as the player's pixel
		/// position and divides by 60 to get the chip; for example x = 150 lies in chip 2. A short
		/// holds up to 32767, which covers 254 chips * 60 = 15240 pixels across the map arrays.
		/// </summary>
		public short[] gchr_x = new short[150];
		public short[] gchr_y = new short[150];
		public int[] gchr_z = new int[150];
		public int genCnt;
		public sbyte genFlg;
		public int get_bskill_num;
		public string get_cmd;
		public int get_dat;
		/// <summary>
		/// The four late fields start at 1, unlike the other int fields here, which start at 0.
		/// </summary>
		public int get_exp_late = 1;	// exp and gold rates: late + late2 - 1 times (1 and 1: as won)
		public int get_exp_late2 = 1;
		public int get_gold_late = 1;
		public int get_gold_late2 = 1;
		public sbyte get_item_cnt;
		public int get_item_wait;
		public int get_lidx;
		public int get_res_mode;
		public int get_res_mode_idx;
		public int[] get_skill_tbl_idx = new int[4];
		public int get_w;
		public int get_w2;
		/// <summary>
		/// Twelve shorts; getItemEmyLv and getWepSetIdx have the same twelve, so one count indexes
		/// all three.
		/// </summary>
		public short[] getItem = new short[12];	// get_item_cnt < 12
		public int[] getItemEmyLv = new int[12];
		public sbyte[] getWepSetIdx = new sbyte[12];
		public int gpst_disp_flg;
		/// <summary>
		/// Two rows of nine sbytes.
		/// </summary>
		public sbyte[][] hako_nose_chr = jag<sbyte>(2, 9);
		public int hako_nose_cnt;
		public bool half_dam_hit_flg;
		/// <summary>
		/// The largest content named comes to 1 + 100 + 272 = 373 entries, so at least 27 of the
		/// 400 stay unused.
		/// </summary>
		public short[] have_item_list = new short[400];	// 9999 head + 100 weapons + 272 items at most
		public short have_item_list_max;
		public int heal_auto_pha;
		public int height;
		public short help_idx;
		public int help_idx_ana_spd;
		public int help_idx_ana_y;
		public short help_idx_sta;
		public short help_idx_sta_bk;
		public short help_sub_idx;
		public short hitX;
		public short hitY;
		public bool hoshoku_flg;
		public int huti_col;
		/// <summary>
		/// 128 entries cover every sbyte value 0..127; a negative image number falls outside the
		/// array.
		/// </summary>
		public short[] image_ptn = new short[128];	// per image number (an sbyte)
		public int[] img_type_tbl = new int[57];
		public bool inferno_flg;
		public int inhala_dis;
		public int iniMesFlg;
		/// <summary>
		/// init_flg is a different field from _init_flg at the top of the class.
		/// </summary>
		public int init_flg;
		public bool intFlg;
		public int item_chg_flg;
		public int item_chk_cnt;
		public int item_clr_cnt;
		public int item_clr_flg;
		public int item_col_idx;
		public int item_col_idx2;
		public int item_csr_mode;
		public int item_set_cnt;
		public int item_set_flg;
		public int item_show_mode;
		public short item_use_mode;
		public int[] itemDspBseX = new int[8];
		public int[] itemDspBseY = new int[8];
		public int[] itemDspCnt = new int[8];
		public int[] itemDspEfe = new int[8];
		public short[] itemDspIdx = new short[8];
		public int[] itemDspPosX = new int[8];
		public int[] itemDspPosY = new int[8];
		public int itemIdx;
		public int itemIdxSta;
		public sbyte jidou_muki;
		/// <summary>
		/// Rectangular 8 x 14 sbytes; the eight rows match keep_ace_tbl, keep_amr_tbl, keep_wep_tbl
		/// and btl_efe_obj_id.
		/// </summary>
		public sbyte[,] job_brain_tbl = new sbyte[8, 14];	// rows per character id, copied from job_brain_tbl_sub
		/// <summary>
		/// joy and the joy* fields after it are longs, except joy_chk, joy_memo and joyCnt_cnt,
		/// which are ints; a value moved from a long into one of those ints keeps only its low 32
		/// bits.
		/// </summary>
		public long joy;
		public int joy_chk;
		public long joy_mem;
		public int joy_memo;
		public long joy_wait;
		public long joyAdd;
		public long joyAddOld;
		public long joyAddTrg;
		public long joyCnt;
		public int joyCnt_cnt;
		public long joyKeyOld;
		public long joyNowTrg;
		public long joyOffTrg;
		public long joyOld;
		public long joySripKey;
		public long joyTrg;
		public bool jskl_set_flg;
		public bool jyogai_flg;
		public int k_skl_idx;
		public bool kaiwa_flg;
		public int kaiwa_sel_flg;
		public int kaiwa_time;
		public sbyte kaiwa_time_add;
		/// <summary>
		/// Twenty shorts, 40 bytes, as one record.
		/// </summary>
		public short[] kakin_hensu = new short[20];	// record 6, 20 shorts (kakin_point_add)
		public short kakin_jump_flg;
		public short kakin_shop_flg;
		public int kakoi_cnt;
		/// <summary>
		/// kakoi_num and the kotei_flo_* arrays below all have 16 entries.
		/// </summary>
		public int[] kakoi_num = new int[16];
		public bool kakure_end_flg;
		public bool kakuri_chk_flg;
		public int kakuri_chr_idx;
		public short[] keep_ace_tbl = new short[8];	// per character id (scr_hensu 514/522/530 + chr)
		public sbyte keep_act_chr_idx;
		/// <summary>
		/// Rectangular 12 x 2 ints, one row per 12-slot entry.
		/// </summary>
		public int[,] keep_act_que_tbl = new int[12, 2];
		public short[] keep_amr_tbl = new short[8];
		public sbyte keep_atk_wait;
		public int keep_bgm_no;
		public int keep_bgm_wait;
		public short keep_btl_field;
		public sbyte[] keep_chr_narabi = new sbyte[4];
		public int keep_data_chk_start;
		public int keep_get_sp;
		public int keep_kakin_point;
		public int[] keep_msg_game = new int[3];
		public string keep_scr_name;
		public sbyte keep_snd_wait;
		public int keep_Target;
		public sbyte keep_tuigeki_idx;
		public int keep_use_item_chr;
		public int keep_use_item_no;
		public short[] keep_wep_tbl = new short[8];
		public sbyte kepp_btl_pha;
		public int key_pad_chg_draw;
		public int key_stat;
		public int key_zero_cnt_time;
		public sbyte kibako_idx;
		public bool kibako_open_flg;
		public bool kibako_set_flg;
		public int kotei_flo_cnt;
		public short[] kotei_flo_num = new short[16];
		public short[] kotei_flo_sx = new short[16];
		public short[] kotei_flo_sy = new short[16];
		public short[] kotei_flo_x = new short[16];
		public short[] kotei_flo_y = new short[16];
		public bool kp_big_emy_flg;
		public bool[] kp_small_emy_flg = new bool[6];
		public int last_cur_col;
		public int last_sepa_cnt;
		public GameObject lboss_gokou_id;
		public int lif_idx_max;
		public int lif_thw_flg;
		/// <summary>
		/// lift_chr_flg and lift_chr_num have ten entries each.
		/// </summary>
		public int[] lift_chr_flg = new int[10];
		public int[] lift_chr_num = new int[10];
		public GameObject light_obj;
		public int list_camera_cancel;
		public int livera_chr_idx;
		public int livera_draw_idx;
		public int local_map_jmp;
		public int logo_cnt;
		public int logo_idx;
		public short loop_exp_point;
		/// <summary>
		/// lvup_ani and lvup_cnt are both 4 x 4 sbytes with every row allocated.
		/// </summary>
		public sbyte[][] lvup_ani = jag<sbyte>(4, 4);
		public sbyte[][] lvup_cnt = jag<sbyte>(4, 4);

		public int mag_atk_cnt;
		public int magSelFlg;
		public int magTrg;
		public bool mahi_sleep_flg;
		/// <summary>
		/// makFlgIdx, makMedalIdx, makMstIdx and makObjIdx have 150 entries each, so an index of
		/// 150 or more throws IndexOutOfRangeException on any of them.
		/// </summary>
		public int makFlgCnt;
		public int[] makFlgIdx = new int[150];	// makFlgCnt < 150 (gameSystem.script_read.cs)
		public int makMedalCnt;
		public int[] makMedalIdx = new int[150];	// script-made characters go to gchr_* slots (150)
		public int makMstCnt;
		public int[] makMstIdx = new int[150];	// script-made characters go to gchr_* slots (150)
		public int makObjCnt;
		public int[] makObjIdx = new int[150];	// script-made characters go to gchr_* slots (150)
		public int makParCnt;
		/// <summary>
		/// For a read at chkChrHit*3 + 9 to fit in 32 entries, chkChrHit can be at most 7: 7*3 + 9
		/// = 30 fits, while 8 would reach 33.
		/// </summary>
		public int[] makParDat = new int[32];	// parameter bytes of a 0xec/0xe7 list; chest reads [chkChrHit*3 + 0..9]
		public int makWorpCnt;
		/// <summary>
		/// 100 entries, like the worp_* arrays and the rows of map_worp.
		/// </summary>
		public int[] makWorpIdx = new int[100];	// warp slots as worp_*
		/// <summary>
		/// The first index is x (254 rows) and the second is y (200 per row), so a cell is
		/// map_atr_cnt[x][y]; 254 * 200 = 50800 cells.
		/// </summary>
		public sbyte[][] map_atr_cnt = jag<sbyte>(254, 200);	// [x][y]; gctrl_mem_init/app_mem_init make 254 rows of 200
		public short map_cel_line_x;
		public int map_cel_size;
		public int map_continue_flg;
		/// <summary>
		/// GSYS.step_ok reads only the low four bits (&amp; 0x000F) as floor height 0..15, even
		/// from a negative sbyte: -15 is 0xF1 and gives 1. Two chips whose heights differ by 1 can
		/// be crossed only if either chip is a stair (toti_kaidan_chk); a difference of 2 or more
		/// blocks the step.
		/// </summary>
		public sbyte[][] map_dat_height = jag<sbyte>(254, 200);	// [x][y]; gctrl_mem_init/app_mem_init make 254 rows of 200
		/// <summary>
		/// 50800 ints, or 203,200 bytes, plus 254 row arrays; map_data_put has the same size.
		/// </summary>
		public int[][] map_data = jag<int>(254, 200);	// [x][y]; gctrl_mem_init/app_mem_init make 254 rows of 200
		public int[][] map_data_put = jag<int>(254, 200);	// [x][y]; gctrl_mem_init/app_mem_init make 254 rows of 200
		public int map_disp_col;
		public int map_disp_col_time;
		public int map_effect_mode;
		public sbyte[][] map_emy_data = jag<sbyte>(254, 200);	// [x][y]; gctrl_mem_init/app_mem_init make 254 rows of 200
		public int map_emy_flg;
		public sbyte[][] map_ex_data = jag<sbyte>(254, 200);	// [x][y]; gctrl_mem_init/app_mem_init make 254 rows of 200
		public short[][] map_ex_data_hit = jag<short>(254, 200);	// [x][y]; gctrl_mem_init/app_mem_init make 254 rows of 200
		public int map_floor_num_flo;
		public short map_floor_num_idx;
		public int map_floor_num_nam;
		public short map_floor_num_typ;
		public int map_haba;
		public int map_hit_base;
		public int map_hit_umi;
		public sbyte[][] map_item_max_keep_tbl = jag<sbyte>(4, 2);	// app_mem_init
		public short[][] map_mon_pat_tbl = jag<short>(3, 6);	// app_mem_init
		public short[][] map_mon_put_dat = jag<short>(6, 2);	// app_mem_init
		public short[] map_mon_use_img = new short[3];
		public short map_msg_eve;
		public int map_name_alpha;
		public int map_name_cancel;
		public int map_name_cnt;
		public int map_name_idx;
		public int map_name_pha;
		public int map_name_pos_x;
		public int map_name_pos_x2;
		public int map_name_x;
		public int map_name_y;
		public bool map_op_del_flg;
		public sbyte map_png_num;
		public short map_put_size_x;
		public short map_put_size_y;
		public int map_reload_flg;
		public byte map_rewrite_flg;
		public float map_scale_f;
		public float map_scale_f2;
		public int map_scroll_hosei_flg;
		/// <summary>
		/// GSYS.route_search casts map_size_x and map_size_y to int as the grid's width and height
		/// and allocates two int arrays of w * h, e.g. 40 x 30 gives 1200 cells each. step_ok
		/// checks chips only against these sizes before indexing map_dat_height[mx][my], so they
		/// must stay within the 254 rows and 200 columns.
		/// </summary>
		public short map_size_x;
		public short map_size_y;
		public int map_stop_err_flg;
		public int map_stop_err_ofx;
		public short map_stop_err_sizex;
		public sbyte map_stop_no;
		public int map_tbox_idx;
		/// <summary>
		/// All map_top_obj_* arrays have 400 entries, so one index 0..399 fits each of them.
		/// </summary>
		public int[] map_top_obj_alpha = new int[400];
		public int map_top_obj_make_time;
		public int map_top_obj_make_time_max;
		public int map_top_obj_mode;
		public sbyte map_top_obj_on;
		public int[] map_top_obj_ptn = new int[400];
		public int[] map_top_obj_spdx = new int[400];
		public int[] map_top_obj_spdy = new int[400];
		public int map_top_obj_sub_time;
		public int[] map_top_obj_time = new int[400];
		public int map_top_obj_type;
		public sbyte[] map_top_obj_use = new sbyte[400];
		public int map_top_obj_wind;
		public sbyte map_top_obj_wind_flg;
		public int[] map_top_obj_work = new int[400];
		public int[] map_top_obj_x = new int[400];
		public int[] map_top_obj_y = new int[400];
		/// <summary>
		/// 100 rows of 11 sbytes; map_worp_cnt counts rows, so it can reach 100 but no row 100
		/// exists.
		/// </summary>
		public sbyte[][] map_worp = jag<sbyte>(100, 11);	// map_worp_cnt <= 100; 11 bytes a warp
		public int map_worp_cnt;
		public int map_worp_make_flg;
		public int map_write_ofx;
		public int map_write_ofy;
		public int mapEV_clr_cansel;
		public int mapNum;
		public int max_use_mode;
		/// <summary>
		/// mem_flg, mem_flg_btl and mem_flg_q are sized like scr_flg (2000), so each can take all
		/// of scr_flg in one copy.
		/// </summary>
		public sbyte[] mem_flg = new sbyte[2000];	// copies of scr_flg
		public sbyte[] mem_flg_btl = new sbyte[2000];	// copies of scr_flg
		public sbyte[] mem_flg_q = new sbyte[2000];	// copies of scr_flg
		/// <summary>
		/// mem_hensu, mem_hensu_btl and mem_hensu_q are sized like scr_hensu (3000).
		/// </summary>
		public short[] mem_hensu = new short[3000];	// copies of scr_hensu
		public short[] mem_hensu_btl = new short[3000];	// copies of scr_hensu
		public short[] mem_hensu_q = new short[3000];	// copies of scr_hensu
		public short mem_scr_btl_field;
		public int menu_act_time;
		public int menu_csr;
		public int[] menu_end = new int[2];
		public int menu_idx_start;
		public int[] menu_move_time = new int[10];
		public string[] menu_one_page_data = strs(400);	// shop lists run parallel to have_item_list (400)
		public int[] menu_return = new int[2];
		public int menu_sel;
		public string menu_title;
		public int mes_befe_bit;
		public int mes_befe_cnt;
		public int mes_clear_save_flg;
		public int mes_flg_bit;
		public int mes_flg_cnt;
		public int mes_flg_hen_rnd_bit;
		public int mes_flg_hen_rnd_cnt;
		public int mes_fuki_bit;
		public int mes_fuki_cnt;
		public int mes_gold_flg;
		public int mes_hen_bit;
		public int mes_hen_cnt;
		public int mes_kakin_point_flg;
		public int mes_medal_flg;
		public int mes_vib_flg;
		public int mes_worp_flg;
		public bool middle_emy_flg;
		public int[] mimic_idx_tbl = new int[8];
		public int mini_map_obj_act;
		public short mini_map_obj_px;
		public short mini_map_obj_py;
		public int mini_map_png_act;
		public short mini_map_png_h;
		public short mini_map_png_px;
		public short mini_map_png_py;
		public short mini_map_png_siz;
		public short mini_map_png_w;
		public int mini_map_pos;
		public short mini_map_put_h;
		public int mini_map_put_size_x;
		public int mini_map_put_size_y;
		public short mini_map_put_w;
		public int mini_map_wait;
		public short mini_map_zoom;
		public int mini_scr_put_dot_size_x;
		public int mini_scr_put_dot_size_y;
		public int mini_scr_put_size_x;
		public int mini_scr_put_size_y;
		public int mini_scr_x;
		public int mini_scr_y;
		public int mnuFlg;
		public short mnuMax;
		public int moji_time;
		public short[] mon_set_area_tbl = new short[6];	// 6 enemies
		/// <summary>
		/// Six rows of 20 ints, every row allocated, with btl_mon_ev_chk and btl_mon_ev_cnt sharing
		/// the shape.
		/// </summary>
		public int[][] monster_dat_tbl = jag<int>(6, 20);	// app_mem_init: 6 enemies, KEY_DIR_8 words
		/// <summary>
		/// The header and data words come to 3 + 16 = 19 at most, so index 19 lies beyond them.
		/// </summary>
		public int[] monster_dat_tbl_uni = new int[20];	// 3 header words + up to 16 data words, copied into monster_dat_tbl[i][0..19]
		public int motion_chg_wait;
		public int mouth_sub_type;
		public sbyte mouth_type;
		public int mov_chk_cnt;
		public int mov_joy_old;
		public bool mov_next_chk;
		public bool mov_next_flg;
		public int mov_vec;
		public short[] mov_yuka_chk_chr = new short[2];
		public short[] mov_yuka_x = new short[2];
		public short[] mov_yuka_y = new short[2];
		public int move_act_flg;
		public int move_add_lock;
		public sbyte move_add_muki;
		public int move_aft_eve;
		/// <summary>
		/// Each move_* jagged table is 16 slots x 20 steps = 320 values, indexed [slot][step].
		/// </summary>
		public sbyte[][] move_alpha = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int[] move_alpha_now = new int[16];	// per move slot
		public int[] move_alpha_obj = new int[16];	// per move slot
		public int[] move_alpha_spd = new int[16];	// per move slot
		public sbyte[][] move_alpha_time = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][] move_ang = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][] move_ang_cnt = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][] move_blend_add = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int[] move_blend_add_base = new int[16];	// per move slot
		public sbyte[][] move_blend_add_cnt = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int[] move_blend_add_cnt_max = new int[16];	// per move slot
		public int[] move_blend_add_cnt_now = new int[16];	// per move slot
		public int[] move_blend_add_spd = new int[16];	// per move slot
		public sbyte[][] move_blend_add_time = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int move_chr_cnt;
		public short[] move_chr_spd_mem = new short[16];	// per move slot
		/// <summary>
		/// The third level has length 1, so only [slot][step][0][0] and [slot][step][0][1] exist;
		/// move_fset_para and move_hset_para have the same shape.
		/// </summary>
		public short[][][][] move_cmd_para = jag4<short>(16, 20, 1, 2);	// app_mem_init
		public sbyte[][] move_draw_ofx = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][] move_draw_ofy = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][][] move_efe_para = jag3<sbyte>(16, 20, 7);	// app_mem_init
		public int[][] move_flg_clr = jag<int>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int[][] move_flg_set = jag<int>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public short[][][][] move_fset_para = jag4<short>(16, 20, 1, 2);	// app_mem_init
		public short[][][][] move_hset_para = jag4<short>(16, 20, 1, 2);	// app_mem_init
		public sbyte[][] move_jmp = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int move_lop_chr;
		public int[] move_lop_flg = new int[16];	// per move slot
		public int move_masu_flg;
		public sbyte[][] move_muki = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int[] move_pos_cnt = new int[16];	// per move slot
		public int[] move_pos_idx = new int[16];	// per move slot
		public short[][] move_pos_x = jag<short>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public short[][] move_pos_y = jag<short>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int[][] move_pos_z = jag<int>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][] move_pru_cnt = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public short[][] move_ptn_num = jag<short>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][] move_pyon_cnt = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][] move_pyon_rot = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][] move_pyon_rot_frame = jag<sbyte>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public sbyte[][][] move_snd_para = jag3<sbyte>(16, 20, 2);	// app_mem_init
		public short[][] move_spd = jag<short>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public short[][] move_wait = jag<short>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		public int[] move_wait_time = new int[16];	// per move slot
		public int[][] move_zspd = jag<int>(16, 20);	// app_mem_init: KEY_DIR_4 slots of KEY_DIR_8 steps
		/// <summary>
		/// Sixteen entries, matching the 16 rows of the move_* tables and the per-slot move arrays.
		/// </summary>
		public int[] MoveChr = new int[16];	// move slots, move_chr_init loops 16
		public int movKey;
		public short ms_lock_cnt;
		public string msg_cmd_str;
		public int msg_if_jmp_cnt;
		/// <summary>
		/// Each msg_if_jmp_* array has two entries, indices 0 and 1.
		/// </summary>
		public int[] msg_if_jmp_lavel = new int[2];	// the then/else targets (msg_if_jyoken 0..1)
		public int[] msg_if_jmp_lavel_adr = new int[2];	// the then/else targets (msg_if_jyoken 0..1)
		public int[] msg_if_jmp_map = new int[2];	// the then/else targets (msg_if_jyoken 0..1)
		public int[] msg_if_jmp_muki = new int[2];	// the then/else targets (msg_if_jyoken 0..1)
		public int[] msg_if_jmp_x = new int[2];	// the then/else targets (msg_if_jyoken 0..1)
		public int[] msg_if_jmp_y = new int[2];	// the then/else targets (msg_if_jyoken 0..1)
		public int msg_if_jyoken;
		public int msg_jmp_flg;
		public int msg_jmp_lavel;
		public int msg_jmp_map;
		public int msg_jmp_muki;
		public int msg_jmp_x;
		public int msg_jmp_y;
		public int msg_next_lock;
		public int msg_null_flg;
		/// <summary>
		/// Seven ints: 1 + 6 = 7.
		/// </summary>
		public int[] msg_num = new int[7];	// command numbers: YAD takes 1 + the 6 party slots
		public int msg_num_cnt;
		public short msgFlg;
		public int mst_chr_cnt;
		public int mst_chr_idx;
		public sbyte mst_eve_cnt;
		/// <summary>
		/// mst_eve_num, mst_eve_pat and mst_eve_thk have 20 entries each.
		/// </summary>
		public int[] mst_eve_num = new int[20];	// mst_eve_pat cleared for 20
		public int[] mst_eve_pat = new int[20];	// mst_eve_pat cleared for 20
		public sbyte mst_eve_suc;
		public sbyte[] mst_eve_thk = new sbyte[20];	// mst_eve_pat cleared for 20
		public int mst_idx_max;
		public int mst_idx_sta;
		public short[] mst_img_tbl = new short[6];	// 6 enemies
		public int mst_lok_fall;
		/// <summary>
		/// 150 entries, one per gchr_* slot.
		/// </summary>
		public int[] mst_mov_typ = new int[150];	// per map character
		public int[] mst_no_keep_tbl = new int[6];	// 6 enemies
		public bool nakama_kougeki_flg;
		public sbyte name_win_cod;
		public int name_win_idx;
		public bool ncall_flg;
		public int ncall_idx;
		public int nearest_mode;
		public long next_key_trg;
		public int next_sroll_init;
		public int niku_reset_cancel_flg;
		public bool non_act_flg;
		public bool non_pos_reset_flg;
		public bool non_tex_load_flg;
		public bool[] nor_atk_cri_flg = new bool[12];	// 12 battle slots
		public bool[] nor_atk_hit_flg = new bool[12];	// 12 battle slots
		public int not_flip_cnt;
		public short not_flip_cnt_w;
		public int not_key_zero_cnt_time;
		public int not_mag_cnt;
		public int not_scr_msg_draw_cnt;
		public int not_srip_cnt;
		public int not_worp_dialog_flg;
		public int now_chr_worp_flg;
		public int now_def_cam_type;
		public short now_hit_chr_num;
		public int now_hit_worp_idx;
		public short[] now_monster_group_tbl = new short[6];	// 6 enemies
		public int now_mov_flg;
		public bool now_not_flip_flg;
		public string[] now_scr_msg = strs(4);
		public int now_turn_chr;
		public int now_worp_hit;
		public int npc_eve_req;
		public short null_parts_map_num;
		public short nuru_vec;
		public short nuru_xw;
		public short nuru_yw;
		/// <summary>
		/// obj_ani_end_req_dat and obj_ani_end_req_name both have 50 entries; the names start as
		/// "".
		/// </summary>
		public int[,] obj_ani_end_req_dat = new int[50, 2];
		public string[] obj_ani_end_req_name = strs(50);
		public int obj_chr_cnt;
		public int obj_chr_idx;
		/// <summary>
		/// offHeight and offWidth are different fields from _offheight and _offwidth at the top of
		/// the class.
		/// </summary>
		public int offHeight;
		public int offWidth;
		public int old_ply_act_num;
		public int old_scr_msg_wait;
		public short old_speed;
		public int OldmapNum;
		public int[] oldMapX = new int[2];
		public int[] oldMapY = new int[2];
		public int omori_wit;
		public int omori_wit_old;
		/// <summary>
		/// Three bytes holding 0..255 each, unlike the sbyte arrays elsewhere.
		/// </summary>
		public byte[] opt_sound_chg_flg = new byte[3];
		public int other_flg;
		public int[] over_kill_num = new int[12];	// 12 battle slots
		public int pad_chg_wait;
		public int paint_sub_flg;
		public int pause_bgm_flg;
		public int Pause_flg;
		public int plaNum;
		public int play_lock_cnt;
		public sbyte player_max;
		public int player_walk_end_flg;
		public int player_walk_end_flg_bk;
		public int ply_act_ach_cnt;
		public int ply_act_ach_max;
		public int ply_act_flg;
		/// <summary>
		/// ply_act_mov_pos and ply_act_mov_sub have six shorts each.
		/// </summary>
		public short[] ply_act_mov_pos = new short[6];	// slots 0-1 shared, 2-3 and 4-5 the two heroes
		public short[] ply_act_mov_sub = new short[6];	// slots 0-1 shared, 2-3 and 4-5 the two heroes
		public int ply_act_num;
		public int ply_act_time_out;
		public int ply_atr_now_eve;
		public bool ply_atr_now_eve_set_flg;
		public sbyte ply_buf_chk;
		public int ply_chg_flg;
		/// <summary>
		/// The two-entry ply_* and suberi_key arrays take only indices 0 and 1.
		/// </summary>
		public int[] ply_dam = new int[2];	// the two player characters (num < 2)
		public int ply_efe_cnt;
		public int ply_efe_dis;
		public sbyte ply_efe_level;
		public int ply_efe_num;
		public sbyte ply_efe_vec;
		public int ply_ent_flg;
		public int ply_fal_flg;
		public int ply_fbx_load_idx;
		public sbyte[] ply_fmov_muki = new sbyte[2];	// the two player characters (num < 2)
		public int[] ply_fmov_spd = new int[2];	// the two player characters (num < 2)
		public int[] ply_fmov_x = new int[2];	// the two player characters (num < 2)
		public int[] ply_fmov_y = new int[2];	// the two player characters (num < 2)
		public int ply_hit_mst;
		public int ply_hit_mv_cnt;
		public int ply_jmp_cnt;
		/// <summary>
		/// Seven names, all starting as "".
		/// </summary>
		public string[] ply_name_tbl = strs(7);	// filled for 7 names
		public int ply_next_hosei_x;
		public int ply_next_hosei_y;
		public int ply_next_key_dir;
		public int ply_next_key_dir_cnt;
		public short ply_next_pos_disp_x;
		public short ply_next_pos_disp_y;
		public long ply_next_pos_key;
		public int ply_next_pos_old_x;
		public int ply_next_pos_old_y;
		public int ply_next_pos_set_wait;
		public int ply_next_pos_start_x;
		public int ply_next_pos_start_y;
		public int ply_next_pos_wait;
		public short ply_next_pos_x;
		public short ply_next_pos_y;
		public short ply_next_talk_id;
		public int ply_nor_skill;
		public int ply_nor_skill_button;
		public short ply_now_x;
		public short ply_now_y;
		public int ply_npc_img;
		public int ply_npc_muki;
		public int ply_npc_num;
		public int ply_old_x;
		public int ply_old_y;
		public int ply_plt_cnt;
		/// <summary>
		/// Twelve rows of two shorts, every row allocated.
		/// </summary>
		public short[][] ply_pos_buf = jag<short>(12, 2);	// gctrl_mem_init
		public int[] ply_rep_pos_flg = new int[2];	// the two player characters (num < 2)
		public int[] ply_slw_cnt = new int[2];	// the two player characters (num < 2)
		public short[] ply_spd_chg = new short[2];	// the two player characters (num < 2)
		public int ply_srp_cnt;
		public int ply_srp_flg;
		public byte ply_stat_draw_flg;
		public int ply_sub_jmp_flg;
		public int ply_sub_jmp_flg_wait;
		public int ply_sub_jmp_vec;
		public int ply_sub_mov_flg;
		public int ply_sub_num;
		public int ply_sub_srp_cnt;
		public sbyte ply_sub_srp_flg;
		public int ply_up_cnt;
		public int ply_wit_cnt;
		public int plyDth;
		/// <summary>
		/// The player's gchr_* index: GSYS passes it to map_hit_get and chr_hit_chk and reads
		/// gchr_x and gchr_y at it, so it must stay below 150.
		/// </summary>
		public int plyIdx;
		public int pro_fill_ht;
		public int pro_str_idx;
		public int proPha;
		public int pshChr;
		public int pshCnt;
		public int q_active;
		public int q_active2;
		public bool q_save_flg;
		public int q_selAsk;
		public int que_irekae_lock;
		public int quick_save_cansel;
		public int quick_save_flg;
		public bool ran_dam_flg;
		public bool rand_dam_req_flg;
		public int rand_inori_no;
		public int rare_percentage_up;
		public int ref_dam_pt;
		public int reflect_cnt;
		public int reflect_cnt_keep;
		public int[] renkei_atk_chr_idx = new int[12];	// 12 battle slots
		public bool[] renkei_atk_clr_flg = new bool[12];	// 12 battle slots
		public bool[] renkei_atk_hit_flg = new bool[12];	// 12 battle slots
		public bool repeat_end_flg;
		public bool repeat_flg;
		/// <summary>
		/// 180 rows of nine shorts; req_dam_tbl_num has a count for each of the same 180 rows.
		/// </summary>
		public short[][] req_dam_tbl = jag<short>(180, 9);	// app_mem_init
		public int[] req_dam_tbl_num = new int[180];
		public sbyte[] req_sound = new sbyte[2];
		public bool res_bonus_end_flg;
		public int reset_cnt;
		public int result_phase;
		public int result_skill_get_time;
		public bool result_start_flg;
		public int result_wait;
		/// <summary>
		/// Only indices 0..255 exist, so ret_btl_pha_idx must stay in that range for a write to
		/// land.
		/// </summary>
		public int[] ret_btl_pha = new int[256];	// pushed per item used in battle, reset at battle start; nothing pops it
		public int ret_btl_pha_idx;
		public int ret_cnt;
		/// <summary>
		/// Seven return slots, indices 0..6.
		/// </summary>
		public int[] ret_idx = new int[7];	// calls nest at most 7 deep
		public int ret_sel_flg;
		public int ret_title;
		public sbyte review_flg;
		public int rireki_disp_flg;
		public int rnd_idx;
		public int rnd_line_end;
		public int rnd_line_sta;
		public string[] rnd_msg_tmp = strs(4);	// message lines 0..3 (scr_msg_line < 3, then ++)
		/// <summary>
		/// Three rows of 105 shorts.
		/// </summary>
		public short[][] sav_tmp_dat = jag<short>(3, 105);	// app_mem_init
		/// <summary>
		/// jag&lt;string&gt; leaves each of the 3 x 6 names null, not "", because only strs fills
		/// strings.
		/// </summary>
		public string[][] sav_tmp_dat_name = jag<string>(3, 6);	// app_mem_init
		public short save_item_chr_idx;
		public string[] save_now_scr_msg = strs(4);
		public int scr_bgm_req_flg;
		public short scr_btl_field;
		public int scr_btl_sakusen_lock;
		public int[] scr_btl_wait = new int[4];	// btl_wait_jyoken_reset
		public int[] scr_btl_wait_chr = new int[4];	// btl_wait_jyoken_reset
		public int[] scr_btl_wait_dat = new int[4];	// btl_wait_jyoken_reset
		public int scr_btl_wait_idx;
		public int[] scr_btl_wait_label = new int[4];	// btl_wait_jyoken_reset
		/// <summary>
		/// 65536 = 64 * 1024 sbytes; bytes above 127 read back negative.
		/// </summary>
		public sbyte[] scr_data = new sbyte[65536];	// the scripts, at most 64 KiB
		public short scr_eve_move_suikomi_chr;
		public short scr_eve_move_suikomi_eve;
		/// <summary>
		/// With 2000 entries this covers the GSW indices 1800..1812; GSW_EVE_TALK_MIMI = 1812 is
		/// below 2000.
		/// </summary>
		public sbyte[] scr_flg = new sbyte[2000];	// 2000 flag bytes of the 8000-byte save record
		public int scr_font_size;
		public int scr_go_pause_kill;
		public short scr_go_pause_mode;
		/// <summary>
		/// 3000 shorts take 6000 bytes, and with scr_flg's 2000 make the 8000 bytes: 2000 * 1 +
		/// 3000 * 2 = 8000.
		/// </summary>
		public short[] scr_hensu = new short[3000];	// 3000 shorts of the 8000-byte save record
		public int scr_idx;
		public int scr_idxw;
		/// <summary>
		/// scr_keep_msg and scr_keep_name_idx both have 50 entries, so one log index fits both.
		/// </summary>
		public string[] scr_keep_msg = strs(50);	// message log
		public int scr_keep_msg_idx;
		public int scr_keep_msg_idx2;
		public int[] scr_keep_msg_line = new int[4];
		public int[] scr_keep_name_idx = new int[50];	// message log
		/// <summary>
		/// Two hundred label entries, indices 0..199.
		/// </summary>
		public int[] scr_label = new int[200];
		public int scr_loop_flg;
		public int scr_max_x;
		public int scr_max_y;
		public int scr_min_x;
		public int scr_min_y;
		public int scr_move_flg;
		/// <summary>
		/// scr_msg, scr_msg_cnt, rnd_msg_tmp, save_now_scr_msg and now_scr_msg all have four lines.
		/// </summary>
		public string[] scr_msg = strs(4);	// message lines 0..3 (scr_msg_line < 3, then ++)
		public int[] scr_msg_cnt = new int[4];	// message lines 0..3 (scr_msg_line < 3, then ++)
		public int scr_msg_cnt_add;
		public int scr_msg_cnt_max;
		public int scr_msg_disp_up_flg;
		public int scr_msg_draw_chk;
		public int scr_msg_draw_cnt;
		public int scr_msg_draw_cnt_old;
		public int[] scr_msg_draw_flg = new int[4];
		public int scr_msg_draw_flg_cnt;
		public int scr_msg_draw_flg_cnt_max;
		public int scr_msg_fuki_cancel_flg;
		public int scr_msg_fuki_pos_x;
		public int scr_msg_idx;
		public int scr_msg_idx_mem;
		public int scr_msg_line;
		public int scr_msg_next_cnt;
		public int scr_msg_put_cnt;
		public int scr_msg_record;
		public int scr_msg_sel_wait;
		public sbyte scr_msg_shop_msg_flg;
		public int scr_msg_spd;
		public sbyte scr_msg_up_flg;
		public int scr_msg_user_x;
		public int scr_msg_user_y;
		public int scr_msg_wait;
		public int scr_msg_wait_cnt;
		public int scr_msg_win_put_flg;
		public int scr_msg_x;
		public int scr_msg_y;
		public int scr_now_chk_msg;
		public int scr_now_x;
		public int scr_now_y;
		public int scr_ofs_x;
		public int scr_ofs_y;
		public int scr_put_dot_size_x;
		public int scr_put_dot_size_y;
		public int scr_put_size_x;
		public int scr_put_size_y;
		public int scr_snd_req_flg;
		/// <summary>
		/// Fifty rows of four shorts; scr_stop_cnt can reach 50, but no row 50 exists.
		/// </summary>
		public short[][] scr_stop = jag<short>(50, 4);	// scr_stop_cnt <= 50
		public int scr_stop_cnt;
		public int scr_stop_idx;
		public int scr_tbox_msg_flg;
		public int scr_tobi_flg;
		public int scr_tp_add_flg;
		public sbyte scr_unprotect_flg;
		public int scr_voice_req_flg;
		public int scr_work32;
		public int scr_x;
		public int scr_y;
		public int scr_yad_flg;
		public int scrn_height;
		public int scrn_width;
		public int scut_save_flg;
		public int sel_cnt;
		public short sel_idx;
		public int selAsk;
		public int selBtl;
		public int selBtlBk;
		public short selCurPos;
		public int selCurSubPos;
		public int select_cnt;
		public int selEqu;
		public int selGrp;
		public int selItm;
		public int selLoopMode;
		public int selMax;
		public int selMnu;
		public int selNum;
		public sbyte selOdr;
		public int selOpt;
		public int selOptIdx;
		public int selOption;
		public int selOptNum;
		public int selOptSta;
		public short selPos;
		public int selSubMnu;
		public short selSubPos;
		public int selSys;
		public int selUse;
		public int selVec;
		public int selXlen;
		public bool semi_auto_flg;
		public bool sensei_flg;
		public int separate_flg;
		public int set_par_flg;
		public int sftKeyChg;
		public int sftKeyChg2;
		public int sftKeyNum;
		public int sftKeyNum2;
		public int shadow_col;
		public bool shadow_use_flg;
		public bool she_hit_flg;
		public int ship_btn_ctrl_typ;
		public int ship_chk_cancel;
		public int ship_chr_idx;
		public int ship_ori_idx;
		public int shop_all_price;
		/// <summary>
		/// shop_buy_num_list holds sbytes, so each count is limited to 127.
		/// </summary>
		public sbyte[] shop_buy_num_list = new sbyte[400];	// shop lists run parallel to have_item_list (400)
		public short[] shop_item_list = new short[400];	// shop lists run parallel to have_item_list (400)
		public int shop_mode;
		public int[] shop_price_list = new int[400];	// shop lists run parallel to have_item_list (400)
		public int shop_sel_flg;
		public int shop_sel_wait;
		public sbyte shop_sell_type;
		public sbyte show_chr;
		public byte show_chr_sel;
		public int show_equ_sel;
		public int show_item_sel;
		public sbyte show_quest;
		public int show_quest_sel;
		public int show_skill_flg;
		public int show_stat_sel;
		public sbyte shpFlg;
		public short[] sikake_chk_y = new short[2];	// the two plates
		public sbyte sikake_idx_max;
		public int[] sikake_num = new int[2];	// the two plates
		public bool skill_act_flg;
		public bool skill_dam_up_flg;
		public bool skill_eisyou_flg;
		public int[] skill_fore_use_flg = new int[6];	// 6 enemies
		public int skillIdxSta;
		public int skl_combo_draw_num;
		public int skl_combo_draw_num_max;
		public int skl_combo_draw_num_sub;
		public int skl_combo_num;
		public bool skl_combo_num_flg;
		public bool skl_effect_on;
		public short[] slot_param_lv = new short[4];
		public short[] slot_param_mode = new short[4];
		public short snd_set_idx_max;
		public bool snow_btl_map_flg;
		public string[] soft_label = strs(2);
		/// <summary>
		/// Four sbytes, indices 0..3.
		/// </summary>
		public sbyte[] sort_chr_tbl = new sbyte[4];	// party sorted over btl_ply_max
		public int sp_win_flg;
		public int spc_key_on;
		public int spc_key_zero_cnt_time;
		public int spCnt;
		public int spd_mul;
		public int spike_time;
		public int squ_hit_cnt;
		public long srnd_num;
		public long srnd_w;
		public long srnd_x;
		public long srnd_y;
		public long srnd_z;
		public int stan_button_ani_time;
		public bool stan_button_draw_flg;
		public int stan_button_draw_time;
		public short stan_chk_dam_idx;
		public int[] stan_chk_flg = new int[12];	// 12 battle slots
		public bool stan_moji_draw_flg;
		public sbyte startbtlaniTime;
		public long startGameTime;
		public int[] stat_icon_draw_time = new int[6];	// 6 enemies
		/// <summary>
		/// Six rows of three bools, every row allocated and false.
		/// </summary>
		public bool[][] steal_end_chk = jag<bool>(6, 3);	// app_mem_init
		public short[] steal_item_no = new short[6];	// steal_msg_idx is an enemy (6)
		public string[] steal_msg = strs(6);	// steal_msg_idx is an enemy (6)
		public int steal_msg_draw_idx;
		public bool steal_msg_flg;
		public int steal_msg_idx;
		public int[] steal_wep_set_idx = new int[6];	// steal_msg_idx is an enemy (6)
		/// <summary>
		/// A char field starts as '\0'.
		/// </summary>
		public char str_end_cod;
		public int str_num_car;
		public int str_num_dec;
		public int str_num_idx;
		public byte sub_cock_draw_cancel_flg;
		public int sub_menu_flg;
		public int sub_win_idx;
		public long[] suberi_key = new long[2];	// the two player characters (num < 2)
		public bool subsuteyu_flg;
		public long suspendTime;
		public short sync_time;
		public int sys_key_req_hosei_flg;
		public sbyte sys_menu_pha;
		/// <summary>
		/// 256 sbytes, indices 0..255.
		/// </summary>
		public sbyte[] sys_save = new sbyte[256];	// system save record (SYS_KEY_BUTTON_ON)
		public int sysTim;
		public int tag_area_draw_wait;
		public bool tag_chg_flg;
		public int tag_cur_pos_max;
		public bool tag_set_flg;
		public short tag_set_idx_max;
		public int taiken_save_flg;
		public short takara_item_idx;
		public short takara_item_idx_kp;
		public int takara_num;
		public int takara_op_ani_wait;
		public bool takara_op_end;
		public short takara_spd;
		/// <summary>
		/// Every tama_* array has length 1, so index 0 is the only valid one.
		/// </summary>
		public int[] tama_alpha = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_blink = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_data = new int[1];	// one shot (tama_make searches i < 1)
		public short[] tama_deg = new short[1];	// one shot (tama_make searches i < 1)
		public int[] tama_deg_add = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_efe = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_flg = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_height = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_img = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_img_pat = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_img_pat_base = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_life_cnt = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_lv = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_make_chr = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_map_not_hit_cnt = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_near_search_cnt = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_near_search_deg = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_next = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_ofs_chr = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_sch = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_search_dis = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_search_wait = new int[1];	// one shot (tama_make searches i < 1)
		public short[] tama_size_x = new short[1];	// one shot (tama_make searches i < 1)
		public short[] tama_size_y = new short[1];	// one shot (tama_make searches i < 1)
		public int[] tama_spd = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_spd_x = new int[1];	// one shot (tama_make searches i < 1)
		public short[] tama_spd_y = new short[1];	// one shot (tama_make searches i < 1)
		public short[] tama_str = new short[1];	// one shot (tama_make searches i < 1)
		public short[] tama_tim = new short[1];	// one shot (tama_make searches i < 1)
		public int[] tama_wait = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_x = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_y = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_zan_pat = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_zan_pat2 = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_zof_x = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_zof_y = new int[1];	// one shot (tama_make searches i < 1)
		public int[] tama_zoom = new int[1];	// one shot (tama_make searches i < 1)
		public int tate_fast_tag;
		/// <summary>
		/// Thirty-two sbytes.
		/// </summary>
		public sbyte[] tbox_map_idx_tbl = new sbyte[32];
		/// <summary>
		/// 1 + 7 = 8 entries.
		/// </summary>
		public short[] tbox_wep_param = new short[8];	// [0] flag + 7 weapon bytes
		public int tboxIdx;
		public int tefe_lock_cnt;
		/// <summary>
		/// One hundred ints.
		/// </summary>
		public int[] tefe_lock_tbl = new int[100];
		public int tefe_set_cnt;
		public int tefe_set_flg;
		public int tere_type;
		/// <summary>
		/// 300 flags, one per row of _tex_size.
		/// </summary>
		public bool[] texture_load_flg = new bool[300];	// per texture, as _tex_size
		public short[] throw_chk_pos = new short[2];
		public int throw_ofs;
		public float time_f;
		/// <summary>
		/// Eight rows of four shorts.
		/// </summary>
		public short[][] time_stop_data = jag<short>(8, 4);	// app_mem_init
		public int time_stop_flg;
		public int time_stop_idx_max;
		public int title_bg_add;
		public int title_bg_add_hugo;
		public int title_bg_cnt;
		public int title_jump;
		public byte title_menu_end_flg;
		/// <summary>
		/// 315 ints, the same number of values as sav_tmp_dat's three rows of 105.
		/// </summary>
		public int[] tmp_hensu = new int[315];	// 3 x 105
		public int[] toki_btl_act_ring_ico = new int[12];	// 12 battle slots
		public int[] toki_btl_skl_use_select = new int[12];	// 12 battle slots
		public int[] tokkou_exec_idx = new int[6];	// 6 enemies
		public int[] top_draw_alpha = new int[2];	// top_draw_cnt < 2
		public int top_draw_cnt;
		public int[] top_draw_idx = new int[2];	// top_draw_cnt < 2
		public short[] top_draw_img_mode = new short[2];	// top_draw_cnt < 2
		public int[] top_draw_kage = new int[2];	// top_draw_cnt < 2
		public int[] top_draw_mode = new int[2];	// top_draw_cnt < 2
		public short[] top_draw_pat = new short[2];	// top_draw_cnt < 2
		public int[] top_draw_rgb_alpha = new int[2];	// top_draw_cnt < 2
		public int[] top_draw_x = new int[2];	// top_draw_cnt < 2
		public int[] top_draw_y = new int[2];	// top_draw_cnt < 2
		/// <summary>
		/// Thirty strings starting as "", and top_msg_tbl below has 30 rows of eight shorts.
		/// </summary>
		public string[] top_msg = strs(30);
		public int top_msg_flg;
		public int top_msg_id;
		public int top_msg_set_cnt;
		public int top_msg_set_flg;
		public short[][] top_msg_tbl = jag<short>(30, 8);	// app_mem_init: KEY_DIR_18 rows
		public int top_msg_tbl_cnt;
		public sbyte top_tag_idx;
		public int town_in_flg;
		public int trans_action_time;
		public bool trans_berserker_mode;
		public bool trans_chg_flg;
		public int trans_mode;
		public bool trust_skill_flg;
		public int ttlDsp;
		public int turn_command_idx;
		public int turn_command_ret_flg;
		public int turn_end_flg;
		public int turn_stat_chk_cnt;
		public short uin_cnt;
		public int uin_cnt_copy;
		public short uin_cnt_max;
		/// <summary>
		/// Four rows of four shorts.
		/// </summary>
		public short[][] uin_posi = jag<short>(4, 4);	// app_mem_init
		public short uin_sindo;
		public int unipar_tenmetu_cnt;
		public int unipar_tenmetu_flg;
		public int use_item_chr;
		public short use_item_num;
		public int use_item_wait_cnt;
		public int use_zoku_max;
		/// <summary>
		/// Each v2_* array has two entries, so the view index is 0 or 1.
		/// </summary>
		public int[] v2_add_scr_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_add_scr_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_mini_scr_put_dot_size_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_mini_scr_put_dot_size_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_mini_scr_put_size_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_mini_scr_put_size_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_mini_scr_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_mini_scr_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_old_scr_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_old_scr_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public short v2_scr_chr;
		public int v2_scr_idx;
		public int[] v2_scr_max_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_max_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_min_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_min_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_now_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_now_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_ofs_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_ofs_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_put_dot_size_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_put_dot_size_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_put_size_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_put_size_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_x = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int[] v2_scr_y = new int[2];	// views 0..scr_hensu[290] (0 or 1)
		public int vib_cnt;
		public int vib_time_cnt;
		public int view_char;
		public int view_object_x;
		public int view_object_y;
		public short view_spd;
		public int view_x;
		public int view_y;
		public int width;
		/// <summary>
		/// Each wk_move_* array has the 20-step shape of one slot of the matching move_* table, so
		/// element k of wk_move_x corresponds to move_x[slot][k].
		/// </summary>
		public sbyte[] wk_move_alpha = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_alpha_time = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_ang = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_ang_cnt = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_blend_add = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_blend_add_cnt = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_blend_add_time = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		/// <summary>
		/// jag3(20, 1, 2) has the same shape as move_cmd_para[slot]; wk_move_fset_para and
		/// wk_move_hset_para match theirs the same way.
		/// </summary>
		public short[][][] wk_move_cmd_para = jag3<short>(20, 1, 2);	// app_mem_init
		public sbyte[] wk_move_draw_ofx = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_draw_ofy = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[][] wk_move_efe_para = jag<sbyte>(20, 7);	// app_mem_init
		public int[] wk_move_flg_clr = new int[20];	// one move being read, KEY_DIR_8 steps
		public int[] wk_move_flg_set = new int[20];	// one move being read, KEY_DIR_8 steps
		public short[][][] wk_move_fset_para = jag3<short>(20, 1, 2);	// app_mem_init
		public short[][][] wk_move_hset_para = jag3<short>(20, 1, 2);	// app_mem_init
		public sbyte[] wk_move_jmp = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_muki = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public short[] wk_move_pos_x = new short[20];	// one move being read, KEY_DIR_8 steps
		public short[] wk_move_pos_y = new short[20];	// one move being read, KEY_DIR_8 steps
		public int[] wk_move_pos_z = new int[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_pru_cnt = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public short[] wk_move_ptn_num = new short[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_pyon_cnt = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_pyon_rot = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[] wk_move_pyon_rot_frame = new sbyte[20];	// one move being read, KEY_DIR_8 steps
		public sbyte[][] wk_move_snd_para = jag<sbyte>(20, 2);	// app_mem_init
		public short[] wk_move_spd = new short[20];	// one move being read, KEY_DIR_8 steps
		public short[] wk_move_wait = new short[20];	// one move being read, KEY_DIR_8 steps
		public int[] wk_move_zspd = new int[20];	// one move being read, KEY_DIR_8 steps
		public int wlong_emy_num;
		/// <summary>
		/// All worp_* arrays have 100 entries, like makWorpIdx and the rows of map_worp.
		/// </summary>
		public short[] worp_atr_size_x = new short[100];	// script warps then map warps
		public short[] worp_atr_size_y = new short[100];	// script warps then map warps
		public short worp_bit_bk;
		public sbyte[] worp_bit_num = new sbyte[100];	// script warps then map warps
		public int worp_chr_cnt;
		public int worp_chr_idx;
		public int[] worp_flg = new int[100];	// script warps then map warps
		public sbyte[] worp_height = new sbyte[100];	// script warps then map warps
		public int worp_hit_idx;
		public sbyte[] worp_image_num = new sbyte[100];	// script warps then map warps
		public sbyte[] worp_map_name = new sbyte[100];	// script warps then map warps
		public sbyte[] worp_muki = new sbyte[100];	// script warps then map warps
		public short worp_name_bk;
		public int worp_on_flg;
		/// <summary>
		/// 100 rows of four ints, every row allocated.
		/// </summary>
		public int[][] worp_para = jag<int>(100, 4);	// app_mem_init
		public int[] worp_para_cnt = new int[100];	// script warps then map warps
		public int worp_ret;
		public int worp_snd_flg;
		public short[] worp_x = new short[100];	// script warps then map warps
		public int[] worp_x_ofs = new int[100];	// script warps then map warps
		public short[] worp_y = new short[100];	// script warps then map warps
		public int[] worp_y_ofs = new int[100];	// script warps then map warps
		public int worpFlg;
		public int worpMap;
		public sbyte worpMuki;
		public int worpMuki2;
		public int worpMukiSub;
		public int worpPosAddX;
		public int worpPosAddY;
		public int worpPosX;
		public int worpPosXSub;
		public int worpPosY;
		public int worpPosYSub;
		public int worpWalk;
		public int worpWalkOld;
		public int yad_plate_flg;
		public bool yell_chr_del_flg;
		public int yell_tag_keep;
		public short yuka_dam_posx;
		public short yuka_dam_posy;
		public short yuka_dam_ptn;
		public bool zenmetu_flg;

		/// <summary>
		/// Builds the outer array, then fills each entry with jag3(m, k, l), which fills its own
		/// entries with jag. Every level exists, so jag4&lt;short&gt;(16, 20, 1, 2) yields 16 * 20
		/// = 320 arrays of one row of two shorts, with no null link.
		/// </summary>
		static T[][][][] jag4<T>(int n, int m, int k, int l) {
			T[][][][] a = new T[n][][][];
			for (int i = 0; i < n; i++) a[i] = jag3<T>(m, k, l);
			return a;
		}

		// Jagged arrays are created whole, so app_mem_init/gctrl_mem_init find every row.
		static T[][] jag<T>(int n, int m) {
			// new T[n][] alone leaves every row null. The loop gives each row its own T[m], so
			// rows never share storage and writing a[0][0] leaves a[1][0] unchanged. With n = 0
			// the outer array is empty; with m = 0 the rows are empty.
			T[][] a = new T[n][];
			for (int i = 0; i < n; i++) a[i] = new T[m];
			return a;
		}
		/// <summary>
		/// Each of the n entries gets its own jag(m, k); jag3&lt;sbyte&gt;(180, 6, 3) makes 180 * 6
		/// = 1080 leaf arrays of three.
		/// </summary>
		static T[][][] jag3<T>(int n, int m, int k) {
			T[][][] a = new T[n][][];
			for (int i = 0; i < n; i++) a[i] = jag<T>(m, k);
			return a;
		}
		/// <summary>
		/// new string[n] holds nulls. The loop turns each into "", so .Length and comparisons work
		/// before first use.
		/// </summary>
		static string[] strs(int n) {
			string[] a = new string[n];
			for (int i = 0; i < n; i++) a[i] = "";
			return a;
		}
		/// <summary>
		/// Each entry gets its own builder. With one shared builder, an Append to a_msg[0] would
		/// also appear in a_msg[1].
		/// </summary>
		static System.Text.StringBuilder[] sb(int n) {
			System.Text.StringBuilder[] a = new System.Text.StringBuilder[n];
			for (int i = 0; i < n; i++) a[i] = new System.Text.StringBuilder();
			return a;
		}
	}
}
