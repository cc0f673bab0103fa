/*
 * Holds the fixed tables that the drawing and input code index by number, plus the work fields for
 * notifications, sign-in, analytics, downloads, WebView, iCade and effects, all in this part of
 * gameSystem. The static tables are filled when the type initialises, and the pattern tables among
 * them are built by ptn_grid, which lays out equal cells row by row. draw_mem_init then allocates
 * the per-instance draw buffers and lookup tables, builds more pattern grids and the map-character
 * frame tables, clears shared_data.sys_tex_font to -1, and only then calls image_set_tbl(14) and
 * app_image_load. Paired tables (the two soft key name lists, the two iCade text lists, the effect
 * buffers) must keep the same length and order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//*******************************************************************************
//* 描画・画像レイヤーの表と作業領域
//*   シェーダー表、パターン表、システム画像の大きさ、ソフトキー表示名、
//*   同じファイルで使う通知・GameCenter・解析・ダウンロード・iCade・エフェクトの作業領域
//*******************************************************************************
public partial class gameSystem
{
	//---( シェーダー (makeMaterial) )-----------------------------------------------
	private static string[] properties_tbl = { "" };
	/// <summary>
	/// Each *_tbl here holds ShaderLab text fragments chosen by index. In blend_tbl below, entry 0
	/// mixes as src·α + dst·(1 − α), entry 1 adds src·α to what is already drawn, and entry 2, with
	/// BlendOp RevSub, subtracts it, giving dst − src·α. zwrite entry 0 writes depth, while entry 1
	/// leaves the depth buffer untouched.
	/// </summary>
	private static string[] zwrite_tbl = { "ZWrite On", "ZWrite Off" };
	// 0:通常 1:加算 (req_flg 0x10) 2:減算 (req_flg 0x20)
	private static string[] blend_tbl = { "Blend SrcAlpha OneMinusSrcAlpha", "Blend SrcAlpha One", "BlendOp RevSub Blend SrcAlpha One" };
	/// <summary>
	/// Entry 0 skips triangles facing away from the camera. Entry 1 draws both sides, so triangle
	/// winding then does not matter.
	/// </summary>
	private static string[] cull_tbl = { "Cull Back", "Cull Off" };
	private static string[] lighting_tbl = { "Lighting Off" };
	/// <summary>
	/// Entry 1 adds a BindChannels line that feeds the mesh's texcoord into TexCoord, and entry 0
	/// adds nothing. In combine_tbl below, the text before the comma sets the colour and the text
	/// after it sets the alpha, so entry 1 takes its colour from the vertex and its alpha from
	/// texture alpha times vertex alpha.
	/// </summary>
	private static string[] bind_tbl = { "", "Bind \"TexCoord\", texcoord" };
	// 1:フォント (色は頂点、抜きはテクスチャ)
	private static string[] combine_tbl = { "Combine texture * primary", "Combine primary, texture * primary" };

	//---( 仮の絵のパターン表 )-----------------------------------------------------
	// num 個の w×h の升を cols 列に並べた x,y,w,h の並び
	private static short[] ptn_grid(int num, int w, int h, int cols)
	{
		// Each cell takes four shorts, so the result has num * 4 entries, and num = 0 gives an
		// empty array. Example: for ptn_grid(189, 64, 64, 16), cell 188 gets x = (188 % 16) * 64 =
		// 768 and y = (188 / 16) * 64 = 704.
		short[] tbl = new short[num * 4];
		for (int i = 0; i < num; i++) {
			// Coordinates are cast to short, so (cols - 1) * w and (rows - 1) * h must stay under
			// 32768. Every grid in this file stays far below that; the largest is 1280.
			tbl[i * 4 + 0] = (short)((i % cols) * w);
			tbl[i * 4 + 1] = (short)((i / cols) * h);
			tbl[i * 4 + 2] = (short)w;
			tbl[i * 4 + 3] = (short)h;
		}
		return tbl;
	}

	/// <summary>
	/// A single cell, so the table is { 0, 0, 600, 160 }.
	/// </summary>
	private static short[] title_new_ptn = ptn_grid(1, 600, 160, 1);		// set_000 → 435
	// 立ち絵 (メニュー用): 0〜4 からだ、5〜7 目、8〜10 口
	private static short[] st_bup00_ptn = ptn_grid(11, 128, 256, 16);		// set1_000 → 440
	/// <summary>
	/// Eleven cells with 16 columns fit in one row, so every cell has y = 0. Cell 8, the first
	/// mouth, sits at x = 8 * 128 = 1024.
	/// </summary>
	private static short[] st_bup01_ptn = ptn_grid(11, 128, 256, 16);		// set1_001 → 451
	private static short[] st_bup02_ptn = ptn_grid(11, 128, 256, 16);		// set1_014 → 462
	private static short[] st_bup03_ptn = ptn_grid(11, 128, 256, 16);		// set1_003 → 473
	// 立ち絵 (スキルセット用、画像 4)
	private static short[] bup00_ptn = ptn_grid(21, 128, 256, 16);		// set1_000 → 731
	/// <summary>
	/// Twenty-one cells wrap after 16: cells 0–15 form the first row and cells 16–20 the second.
	/// For example, cell 17 is at x = 128, y = 256.
	/// </summary>
	private static short[] bup01_ptn = ptn_grid(21, 128, 256, 16);		// set1_001 → 752
	private static short[] bup02_ptn = ptn_grid(21, 128, 256, 16);		// set1_002 → 773
	private static short[] bup03_ptn = ptn_grid(21, 128, 256, 16);		// set1_003 → 794

	// 数字の画像番号 (ptn_top_tbl の色ごとの数字は set_005 にある)
	private static int[] img_tbl = { KEY_DIR_ANA_ALL4, KEY_DIR_ANA_ALL4, KEY_DIR_ANA_ALL4 };

	// システム画像 (sys_NN) の大きさ w,h
	private static int[] image_file_size = {
		90, 90,		// 0 メニューボタン
		90, 90,		// 1
		160, 160,	// 2 アナログキー台
		160, 160, 160, 160, 160, 160, 160, 160, 160, 160, 160, 160, 160, 160, 160, 160,	// 3〜10 方向
		230, 64,	// 11 サインイン
		90, 64,		// 12 実績
		64, 64,		// 13 通知
		284, 192,	// 14 起動画面
	};

	// マップに出る敵の画像 (set_<9999+番号>) の大きさ w,h
	private static int[] monster_image_size = {
		120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120,
		120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120, 120,
	};

	// 会話の立ち絵: からだのパターンから目 (0〜9) と口 (10〜19) へのずらし
	private static int[] face_ptn_ofs_tbl = { 5, 6, 7, 5, 6, 7, 5, 6, 7, 5, 8, 9, 10, 8, 9, 10, 8, 9, 10, 8 };
	// キャラごとの目 x,y と口 x,y
	private static int[][] face_pos_tbl = {
		new int[]{ 85, 96, 104, 130 },
		new int[]{ 106, 83, 120, 118 },
		new int[]{ 80, 96, 106, 132 },
		new int[]{ 122, 73, 141, 106 },
	};

	//---( 正弦 0〜90 度、65536 倍 )------------------------------------------------
	private static int[] sin90_tbl = {
		0, 1144, 2287, 3430, 4572, 5712, 6850, 7987, 9121, 10252,
		11380, 12505, 13626, 14742, 15855, 16962, 18064, 19161, 20252, 21336,
		22415, 23486, 24550, 25607, 26656, 27697, 28729, 29753, 30767, 31772,
		32768, 33754, 34729, 35693, 36647, 37590, 38521, 39441, 40348, 41243,
		42126, 42995, 43852, 44695, 45525, 46341, 47143, 47930, 48703, 49461,
		50203, 50931, 51643, 52339, 53020, 53684, 54332, 54963, 55578, 56175,
		56756, 57319, 57865, 58393, 58903, 59396, 59870, 60326, 60764, 61183,
		61584, 61966, 62328, 62672, 62997, 63303, 63589, 63856, 64104, 64332,
		64540, 64729, 64898, 65048, 65177, 65287, 65376, 65446, 65496, 65526,
		65536,
	};
	/// <summary>
	/// Sits beside sin90_tbl, whose 91 entries are degrees 0–90 (entry 30 = 32768 = 0.5 × 65536).
	/// This constant is π × 4096 = 12867.96…, truncated to 12867, so it works on a 4096 scale, not
	/// the table's 65536.
	/// </summary>
	private const int search_fixpi = 12867;		// π (4096 倍、_atan2 と同じ)

	//---( ソフトキー表示名 (番号は sftKeyChg) )------------------------------------
	private static string[] sftKeyTbl = {
		"", "終了", "メニュー", "戻る", "やめる", "決定", "はい", "いいえ",
		"次へ", "スキップ", "閉じる", "切替", "使う", "装備", "買う", "売る",
		"選択", "早送り", "オート", "全体", "詳細", "並替", "全回復", "セーブ",
		"ロード", "設定", "ヘルプ", "ログ", "マップ", "交換", "外す", "解除",
		"確認", "作戦", "攻撃", "逃げる", "道具", "技", "前へ", "上へ",
		"下へ", "終わる",
	};
	/// <summary>
	/// Same length (42) and order as sftKeyTbl, so one index picks the same key in either language,
	/// and index 0 is an empty label in both. A new name must go at the same place in both lists.
	/// </summary>
	public static string[] e_sftKeyTbl = {
		"", "End", "Menu", "Back", "Cancel", "OK", "Yes", "No",
		"Next", "Skip", "Close", "Switch", "Use", "Equip", "Buy", "Sell",
		"Select", "Fast", "Auto", "All", "Detail", "Sort", "Heal", "Save",
		"Load", "Option", "Help", "Log", "Map", "Trade", "Remove", "Release",
		"Check", "Tactics", "Attack", "Escape", "Item", "Skill", "Prev", "Up",
		"Down", "Finish",
	};

	// 画面キー番号 KEY_DIR_0 から順のビット
	private static long[] sc_key_tbl = {
		1L << 12, 1L << 13, 1L << 14, 1L << 15, 1L << 16, 1L << 17, 1L << 18, 1L << 19,
		1L << 20, 1L << 21, 1L << 22, 1L << 23, 1L << 24, 1L << 25, 1L << 26, 1L << 27,
		1L << 28, 1L << 29, 1L << 30, 1L << 31, 1L << 32, 1L << 33, 1L << 34, 1L << 35,
		1L << 36, 1L << 37, 1L << 38, 1L << 39, 1L << 40, 1L << 41, 1L << 42, 1L << 43,
		1L << 44, 1L << 45, 1L << 46, 1L << 47, 1L << 48, 1L << 49, 1L << 50, 1L << 51,
		1L << 52, 1L << 53, 1L << 54, 1L << 55, 1L << 56, 1L << 57, 1L << 58, 1L << 59,
		1L << 60, 1L << 61, 1L << 62, 1L << 63,
	};

	// フィールドごとの場所の数 (マップ番号 = 前のフィールドの場所の数の和 + 場所)
	private static int[] map_pla_cnt_tbl = {
		1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
		1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
	};

	//---( 通知 (notify_ctrl) )-----------------------------------------------------
	private int notify_pha;
	private int notify_req_cnt;
	private int notify_req_idx;
	private int notify_draw_idx;
	private string notify_draw_tit;
	private string notify_draw_mes;
	private int notify_x, notify_y, notify_w, notify_h;
	private int notify_th, notify_mh;
	private int notify_dy, notify_spd, notify_wait;
	private int n_icon_x, n_icon_w;

	//---( GameCenter / サインイン )-------------------------------------------------
	private int game_center_access;
	private int game_center_access_mode;
	private int game_center_chk_timer;
	private int gc_authenticateLocalPlayer_result;
	private int gc_signin_chk_flg;
	private int loop_trophy;
	private int idx_trophy;
	private int all_trophy_cnt;
	private int gms_sign_in_btn_ctrl_wait;
	private int gms_sign_in_btn_ctrl_draw;
	private int gms_sign_in_btn_ctrl_mode;

	//---( 解析 )-------------------------------------------------------------------
	private int analytics_item_cnt;
	/// <summary>
	/// Both analytics arrays have 100 slots, so any index used on them must be 0–99; a larger one
	/// makes the array access throw IndexOutOfRangeException.
	/// </summary>
	private int[] analytics_item_req_idx = new int[100];
	private int[] analytics_item_req_val = new int[100];
	// { アイテム番号, 割る数, 送る番号 } 最後は -1
	private static int[][] analytics_item_send_idx_tbl = {
		new int[]{ -1, 0, -1 },
	};
	// 送る番号ごとの { 分類, 動作, 名前 }
	private static string[][] analytics_send_str = {
		new string[]{ "game", "event", "e00" }, new string[]{ "game", "event", "e01" }, new string[]{ "game", "event", "e02" }, new string[]{ "game", "event", "e03" }, new string[]{ "game", "event", "e04" },
		new string[]{ "game", "event", "e05" }, new string[]{ "game", "event", "e06" }, new string[]{ "game", "event", "e07" }, new string[]{ "game", "event", "e08" }, new string[]{ "game", "event", "e09" },
		new string[]{ "game", "event", "e10" }, new string[]{ "game", "event", "e11" }, new string[]{ "game", "event", "e12" }, new string[]{ "game", "event", "e13" }, new string[]{ "game", "event", "e14" },
		new string[]{ "game", "event", "e15" }, new string[]{ "game", "event", "e16" }, new string[]{ "game", "event", "e17" }, new string[]{ "game", "event", "e18" }, new string[]{ "game", "event", "e19" },
		new string[]{ "game", "event", "e20" }, new string[]{ "game", "event", "e21" }, new string[]{ "game", "event", "e22" }, new string[]{ "game", "event", "e23" }, new string[]{ "game", "event", "e24" },
		new string[]{ "game", "event", "e25" }, new string[]{ "game", "event", "e26" }, new string[]{ "game", "event", "e27" }, new string[]{ "game", "event", "e28" }, new string[]{ "game", "event", "e29" },
		new string[]{ "game", "event", "e30" }, new string[]{ "game", "event", "e31" }, new string[]{ "game", "event", "e32" }, new string[]{ "game", "event", "e33" }, new string[]{ "game", "event", "e34" },
		new string[]{ "game", "event", "e35" }, new string[]{ "game", "event", "e36" }, new string[]{ "game", "event", "e37" }, new string[]{ "game", "event", "e38" }, new string[]{ "game", "event", "e39" },
		new string[]{ "game", "event", "e40" }, new string[]{ "game", "event", "e41" }, new string[]{ "game", "event", "e42" }, new string[]{ "game", "event", "e43" }, new string[]{ "game", "event", "e44" },
		new string[]{ "game", "event", "e45" }, new string[]{ "game", "event", "e46" }, new string[]{ "game", "event", "e47" }, new string[]{ "game", "event", "e48" }, new string[]{ "game", "event", "e49" },
		new string[]{ "game", "event", "e50" }, new string[]{ "game", "event", "e51" }, new string[]{ "game", "event", "e52" }, new string[]{ "game", "event", "e53" }, new string[]{ "game", "event", "e54" },
		new string[]{ "game", "event", "e55" }, new string[]{ "game", "event", "e56" }, new string[]{ "game", "event", "e57" }, new string[]{ "game", "event", "e58" }, new string[]{ "game", "event", "e59" },
		new string[]{ "game", "event", "e60" }, new string[]{ "game", "event", "e61" }, new string[]{ "game", "event", "e62" }, new string[]{ "game", "event", "e63" }, new string[]{ "game", "event", "e64" },
		new string[]{ "game", "event", "e65" }, new string[]{ "game", "event", "e66" }, new string[]{ "game", "event", "e67" }, new string[]{ "game", "event", "e68" }, new string[]{ "game", "event", "e69" },
		new string[]{ "game", "event", "e70" }, new string[]{ "game", "event", "e71" }, new string[]{ "game", "event", "e72" }, new string[]{ "game", "event", "e73" }, new string[]{ "game", "event", "e74" },
		new string[]{ "game", "event", "e75" }, new string[]{ "game", "event", "e76" }, new string[]{ "game", "event", "e77" }, new string[]{ "game", "event", "e78" }, new string[]{ "game", "event", "e79" },
		new string[]{ "game", "event", "e80" }, new string[]{ "game", "event", "e81" }, new string[]{ "game", "event", "e82" }, new string[]{ "game", "event", "e83" }, new string[]{ "game", "event", "e84" },
		new string[]{ "game", "event", "e85" }, new string[]{ "game", "event", "e86" }, new string[]{ "game", "event", "e87" }, new string[]{ "game", "event", "e88" }, new string[]{ "game", "event", "e89" },
		new string[]{ "game", "event", "e90" }, new string[]{ "game", "event", "e91" }, new string[]{ "game", "event", "e92" }, new string[]{ "game", "event", "e93" }, new string[]{ "game", "event", "e94" },
		new string[]{ "game", "event", "e95" }, new string[]{ "game", "event", "e96" }, new string[]{ "game", "event", "e97" }, new string[]{ "game", "event", "e98" }, new string[]{ "game", "event", "e99" },
	};

	//---( 端末・ネット・WebView )--------------------------------------------------
	private string sdcard_path;
	private string mem_path;
	private string pack_name;
	private int ios_flg;
	private int storage_mode;		// 1:SD カード
	private bool network_act;
	private int news_flg;
	private int web_view_ctrl_pha;
	private string web_view_url;
	private int web_view_ml, web_view_mt, web_view_mr, web_view_md;
	private int web_view_window_x, web_view_window_y, web_view_window_w, web_view_window_h;

	//---( データのダウンロード )----------------------------------------------------
	private string dl_fname = "data";
	/// <summary>
	/// data_download_tbl and download_file_ext_tbl are read by the same position, so data number 0
	/// gets "unity3d". data_download_max below equals their length of 1.
	/// </summary>
	private static int[] data_download_tbl = { 0 };		// 取るデータの番号
	private static string[] download_file_ext_tbl = { "unity3d" };	// データ番号ごとの拡張子
	private int data_download_max = 1;
	private int data_download_idx;
	private int data_download_end_flg;
	private short data_download_progress_add;

	//---( 読込の段取り )-----------------------------------------------------------
	private int coroutine_pha;
	public int map_img_set_cnt;

	//---( 入力まわり )-------------------------------------------------------------
	private bool double_touch_chk_flg;
	private bool icade_active;
	// iCade 設定: 行ごとの選択肢の数、sys_save の番号 (0 で終わり)、種類 (0:ON/OFF 1:キー)
	private static sbyte[] icade_opt_idx_cnt = { 2, 1, 1 };
	/// <summary>
	/// One entry longer than the three rows; the closing 0 marks the end, so rows 0–2 map to
	/// sys_save slots 101, 102 and 103 in order.
	/// </summary>
	private static sbyte[] icade_opt_syssave_idx = { 101, 102, 103, 0 };
	private static sbyte[] icade_opt_typ_tbl = { 0, 1, 1 };
	/// <summary>
	/// One label per row, in the same order as the tables above. e_icade_opt_str is the English
	/// list and must have the same length.
	/// </summary>
	private static string[] icade_opt_str = { "iCade", "決定ボタン", "取消ボタン" };
	private static string[] e_icade_opt_str = { "iCade", "OK button", "Cancel button" };
	// キーの値 4〜11 の名前
	private static string[] icade_opt_btn_str = { "A", "B", "C", "D", "E", "F", "G", "H" };
	/// <summary>
	/// A key value v is shown as entry v - 4, so values 4–11 give A–H; for example, value 6 gives
	/// "C". Both lists hold the same letters.
	/// </summary>
	private static string[] e_icade_opt_btn_str = { "A", "B", "C", "D", "E", "F", "G", "H" };

	//---( エフェクト )-------------------------------------------------------------
	private sbyte[] efe_buff_data_mode = new sbyte[100];
	/// <summary>
	/// The efe_buff_* arrays and the two Vector3 arrays all have 100 slots and are read by the same
	/// buffer index.
	/// </summary>
	private short[] efe_buff_data_efe_file_no = new short[100];
	private short[] efe_buff_data_mk_wait = new short[100];
	private float[] efe_buff_data_size = new float[100];
	private Vector3[] efe_buff_hatudou_pos = new Vector3[100];
	private Vector3[] efe_buff_target_pos = new Vector3[100];
	private int efe_cam_idx;
	private int efe_cam_time;
	private bool efe_cam_idx_off_flg;
	// エフェクト番号 (0〜359) ごとの出る位置のずらし x,y,z
	private static float[,] pefe_dat_tbl = new float[360, 3];
	// 360 番からのつながりエフェクト: { エフェクト番号, 時間 } の並び、-1 で終わり
	private static int[][] anime_link_tbl = {
		new int[]{ -1, 0 }, new int[]{ -1, 0 }, new int[]{ -1, 0 }, new int[]{ -1, 0 },
		new int[]{ -1, 0 }, new int[]{ -1, 0 }, new int[]{ -1, 0 }, new int[]{ -1, 0 },
		new int[]{ -1, 0 }, new int[]{ -1, 0 }, new int[]{ -1, 0 }, new int[]{ -1, 0 },
		new int[]{ -1, 0 }, new int[]{ -1, 0 }, new int[]{ -1, 0 }, new int[]{ -1, 0 },
	};
	// 位置を動かすエフェクト { エフェクト番号, 種類 }
	private static int[][] mov_efe_tbl = new int[0][];

	//===============================================================================
	// 描画の作業領域と表 (Start で game_sys_init より前に呼ぶ)
	//   宣言だけあって作られていない描画バッファ・表を作り、システム画像を読む
	//===============================================================================
	public void draw_mem_init()
	{
		// Every call replaces the arrays below with newly allocated ones, so anything a previous
		// call or g2d_init put in them is dropped.
		int i, j;

		// Six slots so that layer numbers 1–5 index the array directly; slot 0 is left out of that
		// numbering.
		gcam_tbl = new GameObject[6];			// レイヤー 1〜5
		gobj2d_tbl = new GameObject[6];
		// Room for 2000 draw requests. req_vert, req_uv, req_col, req_tno, req_flg and req_vcnt
		// share the request number as index, and the jagged ones hold null rows until they are
		// filled.
		req_vert = new Vector3[2000][];			// 中身は g2d_init が作る
		req_uv = new Vector2[2000][];
		req_col = new Color[2000][];
		req_tno = new int[2000];
		req_flg = new int[2000];
		req_vcnt = new int[2000];
		save_clip = new int[10][];				// 中身は g2d_init が作る
		// Slots 0–196 stay free for all other textures.
		tex_tbl = new Texture2D[200];			// 197:画面写し 198,199:フォント
		tex_font_res = new Font[2];
		img_load_type = new sbyte[256];
		notify_tit = new string[10];
		notify_mes = new string[10];
		// Eight bytes give 64 bits, room for the 48 achievement bits with 16 to spare. The three
		// arrays below have the same size.
		game_center_save = new sbyte[8];		// 48 個の実績のビット
		game_center_save_trans = new sbyte[8];
		game_center_save_back = new sbyte[8];
		game_center_save_back_trans = new sbyte[8];

		// パターン表 (仮の絵の大きさに合わせた升目)
		sys01_ptn = ptn_grid(189, 64, 64, 16);	// set_005 → 0〜188 (0〜64 は数字)
		// sys01_ptn above covers patterns 0–188, and its digit cells 0–64 are five colours of 13
		// patterns each. That is why ptn_top_tbl below starts each colour at colour × 13 (0, 13,
		// 26, 39, 52). Each following table starts where the previous one ends: 189 + 134 = 323
		// starts sys02_ptn, and 323 + 95 = 418 starts sys03_ptn.
		sys00_ptn = ptn_grid(134, 64, 64, 16);	// set_006 → 189〜322
		sys02_ptn = ptn_grid(95, 64, 64, 16);		// set_007 → 323〜417
		sys03_ptn = ptn_grid(17, 64, 64, 16);		// set_026 → 418〜434
		// Three 256×128 cells in one row, at x = 0, 256 and 512.
		kumo00_ptn = ptn_grid(3, 256, 128, 3);	// set1_023 → 436〜438
		kumo01_ptn = ptn_grid(3, 256, 128, 3);	// set1_024 → 436〜438
		kumo02_ptn = ptn_grid(1, 256, 128, 1);	// set1_026 → 439
		// Four 256×256 cells side by side, at x = 0, 256, 512 and 768.
		help03_ptn = ptn_grid(4, 256, 256, 4);	// set_004 ほか → 1010〜1013

		// 数字: 色ごとに 0〜9、10 '+'、11 '-'、12 '/'
		ptn_top_tbl = new int[] { 0, 13, 26, 39, 52 };
		// 画像の種類ごとの { 拡大率%, 桁の幅 }
		num_size_tbl = new int[,] { { 100, 26 }, { 46, 12 }, { 70, 18 }, { 60, 16 }, { 80, 21 } };

		// マップキャラ: 4 向き × 4 コマ、{ x, y, w, h, 足元 x, 足元 y }
		// (4 つ組で読む描き方 (draw_chr_sub) は 433 番まで読むので、残りは 0 で 2000 まで取る)
		chr_ptn = new short[2000];
		// Only frames 0–15 are filled, six shorts each, which is chr_ptn[0..95]; the rest keeps
		// the default 0.
		for (i = 0; i < 16; i++) {
			// Frame i = direction × 4 + step. The step picks one of four 60-px columns and the
			// direction one of four 80-px rows, so frame 6 (direction 1, step 2) is at x = 120, y
			// = 80.
			chr_ptn[i * 6 + 0] = (short)((i % 4) * 60);
			chr_ptn[i * 6 + 1] = (short)((i / 4) * 80);
			chr_ptn[i * 6 + 2] = 60;
			chr_ptn[i * 6 + 3] = 80;
			chr_ptn[i * 6 + 4] = 0;
			chr_ptn[i * 6 + 5] = 20;
		}
		// 行 (image_ptn) ごとの 向き*4+コマ → chr_ptn の番号
		chr_ptn_tbl = new short[66][];		// 主人公 48+キャラ、止まっている時 +10 (get_ply_ptn, gameSystem.chr_disp_balloon.cs:219)
		// Every row maps j to j, so direction × 4 + step gives the chr_ptn frame of the same
		// number in all 66 rows. For example, direction 2, step 1 gives 9, which is read from
		// chr_ptn[54..59].
		for (i = 0; i < chr_ptn_tbl.Length; i++) {
			chr_ptn_tbl[i] = new short[16];
			for (j = 0; j < 16; j++) {
				chr_ptn_tbl[i][j] = (short)j;
			}
		}
		// キャラの画像番号ごとの { chr_ptn_tbl の行, 画像番号 (0:set_002) }
		chr_ptn_idx_tbl = new short[58][];		// 宝箱の画像 54〜57 まで
		// All 58 entries are { 0, 0 }, so every character image uses row 0 of chr_ptn_tbl and
		// image number 0.
		for (i = 0; i < chr_ptn_idx_tbl.Length; i++) {
			chr_ptn_idx_tbl[i] = new short[] { 0, 0 };
		}

		// システム画像: 起動画面と常駐のもの。通知アイコンは使う時に読む
		for (i = 0; i < shared_data.sys_tex_font.Length; i++) {
			// Every slot is set to -1 before image_set_tbl and app_image_load run, so those calls
			// do not see values left from an earlier run.
			shared_data.sys_tex_font[i] = -1;
		}
		image_set_tbl(14);
		app_image_load();
	}
}
