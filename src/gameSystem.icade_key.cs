/*
 * Reads Unity key and button state, matches it against the rows of icade_key_code_tbl, and turns a
 * match into icade_buttonDown or icade_buttonUp with a one-bit mask for the button index.
 * icade_key_event_chk is the entry point. It finds the first matching row via icade_key_idx_get
 * and resolves its button index via icade_key_code_idx_get. When no row matches, it runs
 * icade_key_err_release_chk, which releases selected buttons whose keys are no longer held. Every
 * table scan relies on a closing row whose first column is -1. The nested classes hold shared game
 * state, key layout data, font draw requests, tilt values, per-game input work and object
 * animation requests.
 */
using UnityEngine;

public partial class gameSystem {

    /// <summary>
    /// A plain bag of shared fields with no behaviour; the array fields are allocated at
    /// construction with fixed lengths, so indexes must stay below those sizes.
    /// </summary>
    private class SHARED_DATA {
        public long menuKeyChk;
        public long analog_key_dir_flg;
        public long analog_key_dir_flg_old;

        public int[] all_img = new int[256];
        public int analog_gage_y;
        public int analog_key_dir_idx_old;

        public int[] analog_gage_x_w = new int[4];
        public int[] analog_gage_y_w = new int[4];

        public int spr_req_cnt;
        public int frate_high;
        public float sound_main_vol;
        public int sound_init_flg;
        public int se_not_req;
        public int sound_all_stop_flg;
        public int _soundFlg;
        public int bgm_no;
        public int bgm_wait;
        public int offwidth;
        public int offheight;
        public int err_code;
        public int enable_vol;
        public int system_nor_font;
        public int system_small_font;
        public int system_font;
        public int[] sys_tex_font = new int[15];

        public int sys_window_flg;
        public int syswindow_key_on_wait;
        public int dialog_put_flg;
        public int crack_flg;
        public int spc_record_flg;
        public int chr_key_icon_flg;
        public int key_spr_not_draw;
        public int not_chg_bgm;
        public int menu_select_flg;
        public int StringEdgeFlg;
        public int texture_spr_zoom;

        public int main_menu_flg;
        public int menu_str_num;
        public int menu_spr_start_no;

        public short[,] menu_spr_ptn = new short[4, 4];
        public int sys_spc_col_flg;

        public int touch_sensor_flg;
        public int sys_2d_ofs_x;
        public int sys_2d_ofs_y;
        public int sys_key_req_wait;
        public int fill_tex_no;
        public int map_write_texture;
        public int old_color_r;
        public int old_color_g;
        public int old_color_b;
        public int old_color_a;
        public int now_col;
        public int draw_string_add_x;
        public int code_string_add_x_w;
        public int sys_flag_3gs;
        public int dl_file_per;
        public int dl_file_mode;
        public int chg_bgm;
        public int scr_bgm_stop;

        public short[] efe_tex_center = new short[436];
        public int menu_one_select;
        public int _cur_sel_wait;
        public int _selNum;

        public int _cur_next;
        public int _cur;
        public int not_sel_cnt;
        public int key_off_stop_cnt;
        public int menu_timer;
        public int key_deg;

        public sbyte alpha_mode;
        public int efe_pri;
        public int eve_skip_adr;
        public int kyu_timer;
        public sbyte back_shake;
        public int btl_scr_ofs_x;
        public int btl_scr_ofs_x_sub;
        public int btl_scr_ofs_spd;
        public sbyte precious_menu_flg;
        public sbyte result_menu_flg;
        public sbyte pause_flg;
        public sbyte scr_bgm_set_flg;
        public sbyte system_key_wait;
        public short menu_ply_idx;
        public bool gamIniFlg;
        public short cut_cen_idx;
        public short draw_counter;

        public short efe_req_idx_start;
        public sbyte sprite_hanten_flg;
        public short effect_data_num;
        public sbyte now_effect_draw_flg;
        public sbyte efe_chr_draw_flg;
        public sbyte wait_ofs;

        // エフェクト一度に表示する最大数
        public short[] one_draw_efe_idx = new short[10];
        public sbyte draw_3d_flg;
        public sbyte effect_req_cnt;
        public short[] efe_buff_data_x = new short[100];
        public short[] efe_buff_data_y = new short[100];
        public short[] efe_buff_data_z = new short[100];
        public short[] efe_buff_data_flg = new short[100];
        public short[] efe_buff_data_efe_no = new short[100];
        /// <summary>
        /// The 11 slots hold references to KeyOfs, and each slot is null until it is assigned, so
        /// entries must be created before their ofsX or ofsY is read.
        /// </summary>
        public KeyOfs[] key_disp_ofs = new KeyOfs[11];
    }

    private class KeyOfs {
        public short ofsX;
        public short ofsY;
    }

    private class KeyPos {
        public short posX, posY, sizX, sizY, ofsX, ofsY, hitX, hitY, minX, minY, maxX, maxY;
        public short areaL, areaR, areaU, areaD;
        public short[] rendou;

        /// <summary>
        /// Every int argument is narrowed to short with an unchecked cast, so a value outside
        /// -32768..32767 wraps; for example, 40000 is stored as -25536.
        /// </summary>
        public KeyPos(int posX, int posY, int sizX, int sizY, int ofsX, int ofsY, int hitX, int hitY, int minX, int minY, int maxX, int maxY, int areaL, int areaR, int areaU, int areaD, short[] rendou) {
            this.posX = (short)posX;
            this.posY = (short)posY;
            this.sizX = (short)sizX;
            this.sizY = (short)sizY;

            this.ofsX = (short)ofsX;
            this.ofsY = (short)ofsY;
            this.hitX = (short)hitX;
            this.hitY = (short)hitY;

            this.minX = (short)minX;
            this.minY = (short)minY;
            this.maxX = (short)maxX;
            this.maxY = (short)maxY;
            this.areaL = (short)areaL;
            this.areaR = (short)areaR;
            this.areaU = (short)areaU;
            this.areaD = (short)areaD;

            // Only the reference is stored, so the KeyPos shares the caller's array, and later
            // changes to that array show through rendou.
            this.rendou = rendou;
        }
    }

    private class FontStrReqPos {
        public float x, y, r, b;
        public Color col;
        public int flg;
        public string str;
        public int cx, cy, cw, ch;
        public int font_idx;

    }

    /// <summary>
    /// The constructor sets x, y, z and init_wait to zero, which are also their default values.
    /// </summary>
    public class KATAMUKI {
        public float x, y, z;
        public int init_wait;

        public KATAMUKI() {
            this.x = 0;
            this.y = 0;
            this.z = 0;
            this.init_wait = 0;
        }
    }

    public class GameWork {
        public long analog_key_dir_flg;
        public long analog_key_dir_flg_old;
        public int analog_key_dir_idx;
        public int analog_key_dir_idx_old;
        public int key_deg;
        public int key_dis;
        public int analog_gage_x;
        public int analog_gage_y;
        public int analog_gage_x_w;
        public int analog_gage_y_w;
        public string msg;
        public long key_buff;
        public long key;
        public long key_trg;
        public long key_cnter;
        public long key_cnt;
        public int gameMode;
        public long up_key;

        /// <summary>
        /// Only the analog direction and gauge fields are set here, all to zero; the key, counter
        /// and mode fields keep their default zero, and msg stays null.
        /// </summary>
        public GameWork() {
            this.analog_key_dir_flg = 0;
            this.analog_key_dir_flg_old = 0;
            this.analog_key_dir_idx = 0;
            this.analog_key_dir_idx_old = 0;
            this.analog_gage_x = this.analog_gage_y = this.analog_gage_x_w = this.analog_gage_y_w = 0;
        }
    }

    // エフェクト以外のオブジェクトアニメーションのリクエスト
    public class ObjAniReq {
        public int obj_idx;
        public int mode; // 0=リピート, 1 thru/ 2=リバース(once), 3=once
        public int wait;
        public float fade_time;
        public string ani_name;
    }



    /// <summary>
    /// Returns true only when the key or button mapped to code was released during the current
    /// frame. Codes 0-3, 12-15, anything above 40 and negative codes fall through the switch and
    /// return false. The mapping matches key_code_event_now_chk case for case, so a code checked
    /// for release here is the same input that the held check reads.
    /// </summary>
    bool key_code_event_up_chk(int code) {
        bool ret = false;

        switch (code) {
        case 4:	// button 4
            ret = Input.GetKeyUp(KeyCode.Y);
            break;
        case 5:	// button 5
            ret = Input.GetKeyUp(KeyCode.H);
            break;
        case 6:	// button 6
            ret = Input.GetKeyUp(KeyCode.U);
            break;
        case 7:	// button 7
            ret = Input.GetKeyUp(KeyCode.J);
            break;

        case 8:	// button 8
            ret = Input.GetKeyUp(KeyCode.I);
            break;
        case 9:	// button 9
            ret = Input.GetKeyUp(KeyCode.K);
            break;
        case 10:	// button 10
            ret = Input.GetKeyUp(KeyCode.O);
            break;
        case 11:	// button 11
            ret = Input.GetKeyUp(KeyCode.L);
            break;
        case 16:	// button 16
            ret = Input.GetKeyUp(KeyCode.T);
            break;
        case 17:	// button 17
            ret = Input.GetKeyUp(KeyCode.R);
            break;
        case 18:	// button 18
            ret = Input.GetKeyUp(KeyCode.F);
            break;
        case 19:	// button 19
            ret = Input.GetKeyUp(KeyCode.N);
            break;
        case 20:	// button 20
            ret = Input.GetKeyUp(KeyCode.M);
            break;
        case 21:	// button 21
            ret = Input.GetKeyUp(KeyCode.P);
            break;
        case 22:	// button 22
            ret = Input.GetKeyUp(KeyCode.G);
            break;
        case 23:	// button 23
            ret = Input.GetKeyUp(KeyCode.V);
            break;
        case 24:	// 上
            ret = Input.GetKeyUp(KeyCode.UpArrow);
            break;
        case 25:	// 右
            ret = Input.GetKeyUp(KeyCode.RightArrow);
            break;
        case 26:	// 下
            ret = Input.GetKeyUp(KeyCode.DownArrow);
            break;
        case 27:	// 左
            ret = Input.GetKeyUp(KeyCode.LeftArrow);
            break;
        // Codes 28 to 31 go to Input_GetButtonUp rather than a keyboard key, and their order is
        // not sequential: 28 maps to 4, 31 to 5, 29 to 6 and 30 to 7.
        case 28:	// button 28
            ret = Input_GetButtonUp(4);
            break;
        case 31:	// button 31
            ret = Input_GetButtonUp(5);
            break;
        case 29:	// button 29
            ret = Input_GetButtonUp(6);
            break;
        case 30:	// button 30
            ret = Input_GetButtonUp(7);
            break;

        case 32:	// button 32
            ret = Input.GetKeyUp(KeyCode.LeftShift);
            break;
        case 33:	// button 33
            ret = Input.GetKeyUp(KeyCode.RightShift);
            break;
        case 34:	// button 34
            ret = Input.GetKeyUp(KeyCode.Return);
            break;
        case 35:	// button 35
            ret = Input.GetKeyUp(KeyCode.F1);
            break;
        case 36:	// button 36
            ret = Input.GetKeyUp(KeyCode.F2);
            break;
        case 37:	// button 37
            ret = Input.GetKeyUp(KeyCode.F3);
            break;
        case 38:	// button 38
            ret = Input.GetKeyUp(KeyCode.F4);
            break;
        case 39:	// button 39
            ret = Input.GetKeyUp(KeyCode.F5);
            break;
        case 40:	// button 40
            ret = Input.GetKeyUp(KeyCode.F6);
            break;
        }
        return ret;
    }

    /// <summary>
    /// Returns true while the mapped key or button is held down. It uses the same code-to-input
    /// table as key_code_event_up_chk, and unlisted codes return false. icade_key_err_release_chk
    /// uses it to decide whether a button's key is still pressed.
    /// </summary>
    bool key_code_event_now_chk(int code) {
        bool ret = false;
        switch (code) {
        case 4:	// button 4
            ret = Input.GetKey(KeyCode.Y);
            break;
        case 5:	// button 5
            ret = Input.GetKey(KeyCode.H);
            break;
        case 6:	// button 6
            ret = Input.GetKey(KeyCode.U);
            break;
        case 7:	// button 7
            ret = Input.GetKey(KeyCode.J);
            break;

        case 8:	// button 8
            ret = Input.GetKey(KeyCode.I);
            break;
        case 9:	// button 9
            ret = Input.GetKey(KeyCode.K);
            break;
        case 10:	// button 10
            ret = Input.GetKey(KeyCode.O);
            break;
        case 11:	// button 11
            ret = Input.GetKey(KeyCode.L);
            break;
        case 16:	// button 16
            ret = Input.GetKey(KeyCode.T);
            break;
        case 17:	// button 17
            ret = Input.GetKey(KeyCode.R);
            break;
        case 18:	// button 18
            ret = Input.GetKey(KeyCode.F);
            break;
        case 19:	// button 19
            ret = Input.GetKey(KeyCode.N);
            break;
        case 20:	// button 20
            ret = Input.GetKey(KeyCode.M);
            break;
        case 21:	// button 21
            ret = Input.GetKey(KeyCode.P);
            break;
        case 22:	// button 22
            ret = Input.GetKey(KeyCode.G);
            break;
        case 23:	// button 23
            ret = Input.GetKey(KeyCode.V);
            break;
        case 24:	// 上
            ret = Input.GetKey(KeyCode.UpArrow);
            break;
        case 25:	// 右
            ret = Input.GetKey(KeyCode.RightArrow);
            break;
        case 26:	// 下
            ret = Input.GetKey(KeyCode.DownArrow);
            break;
        case 27:	// 左
            ret = Input.GetKey(KeyCode.LeftArrow);
            break;
        // The same non-sequential mapping as the release check applies here: 28 maps to 4, 31 to
        // 5, 29 to 6 and 30 to 7.
        case 28:	// button 28
            ret = Input_GetButton(4);
            break;
        case 31:	// button 31
            ret = Input_GetButton(5);
            break;
        case 29:	// button 29
            ret = Input_GetButton(6);
            break;
        case 30:	// button 30
            ret = Input_GetButton(7);
            break;

        case 32:	// button 32
            ret = Input.GetKey(KeyCode.LeftShift);
            break;
        case 33:	// button 33
            ret = Input.GetKey(KeyCode.RightShift);
            break;
        case 34:	// button 34
            ret = Input.GetKey(KeyCode.Return);
            break;
        case 35:	// button 35
            ret = Input.GetKey(KeyCode.F1);
            break;
        case 36:	// button 36
            ret = Input.GetKey(KeyCode.F2);
            break;
        case 37:	// button 37
            ret = Input.GetKey(KeyCode.F3);
            break;
        case 38:	// button 38
            ret = Input.GetKey(KeyCode.F4);
            break;
        case 39:	// button 39
            ret = Input.GetKey(KeyCode.F5);
            break;
        case 40:	// button 40
            ret = Input.GetKey(KeyCode.F6);
            break;
        }
        return ret;
    }


    /// <summary>
    /// The row's column 3 chooses the test. A 0 uses key_code_event_down_chk and any other value
    /// uses key_code_event_up_chk, with column 0 as the key code. The scan stops at the first
    /// matching row, so when several rows fire in the same call, only the earliest one in table
    /// order is reported.
    /// </summary>
    int icade_key_idx_get() {		// キーコード(シリアルコード)を総当たりから該当の場所の番号を返す
        int i;
        int key_idx = -1;                 // 該当なしは -1

        // キーコード(シリアルコード)テーブルの全サーチ
        for (i = 0; icade_key_code_tbl[i][0] != -1; i++) {
            // The column 3 value also acts as a filter elsewhere: icade_key_err_release_chk only
            // looks at rows where it is exactly 1.
            if (icade_key_code_tbl[i][3] == 0) {
                if (key_code_event_down_chk(icade_key_code_tbl[i][0])) {
                    key_idx = i;	// 該当のＩＤ
                    break;
                }
            } else if (key_code_event_up_chk(icade_key_code_tbl[i][0])) {
                key_idx = i;		// 該当のＩＤ
                break;
            }
        }
        return (key_idx);			// 該当テーブルＩＤ（該当ＩＤ無しは -1)
    }


    /// <summary>
    /// Column 2 of the row is normally the button index itself. When bit 0x1000 is set, the low 12
    /// bits instead index gameLibWork.sys_save, and the value stored there becomes the button
    /// index. For example, 0x1003 returns sys_save[3]. The callers shift 1 by the result, so it
    /// must be a small non-negative number.
    /// </summary>
    int icade_key_code_idx_get(int id) {
        int code = (int)icade_key_code_tbl[id][2];
        if ((code & 0x1000) != 0) {			// システムボタン
            code &= 0x0fff;
            code = gameLibWork.sys_save[code];
        }
        return code;
    }


    /// <summary>
    /// Handles calls where no table row fired. It looks only at release rows (column 1 is 1) that
    /// use up-event checks (column 3 is 1), and only for buttons that are currently selected and
    /// whose type mask contains the row's column 4 bit. save_flg marks buttons that have at least
    /// one such row with its key still held. save_flg2 marks buttons that are candidates for
    /// release.
    /// </summary>
    void icade_key_err_release_chk() {

        int i;
        int idx, key;
        int save_flg = 0;
        int save_flg2 = 0;
        save_flg = 0;
        save_flg2 = 0;
        i = 0;

        for (; icade_key_code_tbl[i][0] != -1; i++) {
            if ((icade_key_code_tbl[i][1] == 1) && (icade_key_code_tbl[i][3] == 1)) {
                idx = icade_key_code_idx_get(i);
                key = icade_key_code_tbl[i][4];
                if (icade_button_selected[idx] && ((icade_button_type[idx] & (1 << key)) != 0)) {
                    int flg = (1 << idx);
                    // A button stays a release candidate only while none of its qualifying rows
                    // has reported a held key. Once one row sees the key held, save_flg keeps that
                    // button's bit set, so later rows for the same button take the else branch and
                    // it is not released. icade_button_type_now is still updated from any unheld
                    // row that is checked before that point.
                    if (((save_flg & flg) == 0) && !key_code_event_now_chk(icade_key_code_tbl[i][0])) {
                        icade_button_type_now = (short)key;
                        save_flg2 |= flg;
                    } else {
                        save_flg |= flg;
                        save_flg2 &= ~flg;
                    }
                }
            }
        }
        // Only bits 0 up to KEY_DIR_0 - 1 are released, one icade_buttonUp call per set bit, so
        // candidates at or above KEY_DIR_0 are ignored here.
        if (save_flg2 != 0) {
            i = 0;
            for (; i < KEY_DIR_0; i++) {
                if ((save_flg2 & (1 << i)) != 0) {
                    icade_buttonUp(1 << i);
                }
            }
        }
    }


    /// <summary>
    /// A matched row's column 4 becomes icade_button_type_now before the down or up call. Column 1
    /// equal to 0 means press, and any other value means release. The button index is passed as a
    /// single-bit mask; for example, index 5 gives 0x20. Without a match, the release sweep runs
    /// instead, so at most one of these paths happens per call.
    /// </summary>
    public void icade_key_event_chk() {		// ボタンのチェック
        int id = icade_key_idx_get();
        if (id >= 0) {
            int idx = icade_key_code_idx_get(id);
            icade_button_type_now = (short)icade_key_code_tbl[id][4];
            if (icade_key_code_tbl[id][1] == 0) {		// 押し
                icade_buttonDown(1 << idx);
            } else {					// 離し
                icade_buttonUp(1 << idx);
            }
        } else {						// キーチェック
            icade_key_err_release_chk();
        }
        // Set on every call, whether a key matched or not, so the first call to this method marks
        // the input as active.
        if (!icade_active) {
            icade_active = true;
        }
    }


}
