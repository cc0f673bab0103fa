using System;
using UnityEngine;

// Field names that the field code uses: the map, mini-map and character name
// tables, the message colour and random-order tables, the escape-warp extras, the damage-floor
// ranges, the field's own work variables, and the thin entry points onto the gctrl_ scroll code.
// The texts are short neutral ones of this port; the tables are sized to what the code indexes.
public partial class gameSystem
{
	//-------------------------------------------------
	//	地名 (scr_hensu[260] / セーブ見出し / 階層表示)
	//-------------------------------------------------
	// Index 0 is the world map, 1-2 the two maps, KEY_DIR_10 (22) the name written by clear_save
	// and KEY_DIR_26 (38) the name of an empty save slot (gameSystem.status_equip_list.cs:406).
	public static string[] map_str = {
		"ワールド", "町", "洞窟", "エリア3", "エリア4", "エリア5", "エリア6", "エリア7",
		"エリア8", "エリア9", "エリア10", "エリア11", "エリア12", "エリア13", "エリア14", "エリア15",
		"エリア16", "エリア17", "エリア18", "エリア19", "エリア20", "エリア21", "クリア後", "エリア23",
		"エリア24", "エリア25", "エリア26", "エリア27", "エリア28", "エリア29", "エリア30", "エリア31",
		"エリア32", "エリア33", "エリア34", "エリア35", "エリア36", "エリア37", "－－－－",
	};
	public static string[] e_map_str = {
		"World", "Town", "Cave", "Area 3", "Area 4", "Area 5", "Area 6", "Area 7",
		"Area 8", "Area 9", "Area 10", "Area 11", "Area 12", "Area 13", "Area 14", "Area 15",
		"Area 16", "Area 17", "Area 18", "Area 19", "Area 20", "Area 21", "After the end", "Area 23",
		"Area 24", "Area 25", "Area 26", "Area 27", "Area 28", "Area 29", "Area 30", "Area 31",
		"Area 32", "Area 33", "Area 34", "Area 35", "Area 36", "Area 37", "----",
	};

	// ワールドマップの地点名 (world_point_tbl の行ごと)
	public static string[] mini_map_str = { "町" };
	public static string[] e_mini_map_str = { "Town" };

	//-------------------------------------------------
	//	キャラ名 (0-5 パーティ、6以降 会話の名前窓)
	//-------------------------------------------------
	public static string[] chr_name_tbl = {
		"アレン", "ブリア", "コル", "デナ", "エヴォ", "フェイ", "長老", "商人",
	};
	public static string[] e_chr_name_tbl = {
		"Aren", "Bria", "Coll", "Dena", "Evo", "Fay", "Elder", "Merchant",
	};

	// 上部メッセージの色 (スクリプトの T(...) 4番目の値) 0xRRGGBB
	int[] top_msg_col_tbl = { 0xffffff, 0xffff00, 0xff8080, 0x80c0ff };

	// 選択肢の並べ替え: 行 0,1 は 2択用、0-7 は 3,4択用 (4番目はそのまま)
	short[][] rnd_sel_tbl = {
		new short[] { 0, 1, 2, 3 },
		new short[] { 1, 0, 2, 3 },
		new short[] { 0, 2, 1, 3 },
		new short[] { 2, 0, 1, 3 },
		new short[] { 1, 2, 0, 3 },
		new short[] { 2, 1, 0, 3 },
		new short[] { 1, 0, 2, 3 },
		new short[] { 2, 1, 0, 3 },
	};

	//-------------------------------------------------
	//	脱出ワープの追加先 (map_escape_tbl が 9999 の地域)
	//-------------------------------------------------
	// {map, x tile, y tile, place name (-1 keeps scr_hensu[260])}; the index table holds the
	// scr_hensu[268] value - 1 that selects each row.
	short[][] map_escape_ex_tbl = {
		new short[] { 0, 18, 13, 0 },		// the world, below the town's entrance
	};
	short[] map_escape_ex_idx_tbl = { 0 };

	// ダメージ床のパターン範囲 {min, max} (map_png_name_tbl の組ごと); -1 = その絵のマップにダメージ床なし
	short[,] map_dmg_ptn_tbl = {
		{ -1, -1 },
	};

	//-------------------------------------------------
	//	フィールドのワーク
	//-------------------------------------------------
	short cobweb_ctrl_cnt;				// 蜘蛛の巣の制御数
	gameSystem.COBWEB_TCB cobweb_mag_lock;	// キャラが乗っている巣 (魔法で壊さない)
	int cock_draw_alpha = 100;			// コクピットの表示位置 (階層名の帯の y = この値 - 100)
	public static int code_analytics_value;	// スクリプト 2998 で預かる送信値
	int code_trophy_num;				// スクリプト 2996 で預かるトロフィー番号
	sbyte[] file_cash_buff;				// file_cash_set の読み込み先 (any_buff)
	long game_q_save_flg;				// クイックセーブ待ち (止まってからのフレーム)
	long game_q_save_wait;				// クイックセーブまでの待ち
	long game_synch_timer;				// フレーム数
	long game_synch_timer_old;			// 入力を処理した時の game_synch_timer
	int kumo_stop;						// 雲の停止
	int mag_trg_cnt;					// 決定キーを離した回数 (2 で止まる)
	int mag_trg_flg;					// 決定キーが押された
	int map_name_pos_y;					// 階層名の帯の下端
	int mini_map_posi = -1;				// ミニマップの現在地 (-1 = なし)
	int mini_map_posi_w = -1;
	int mini_map_wait;					// ミニマップの表示待ち
	int move_time_cnter;				// 移動の時間カウンタ
	int move_time_cnter_w;
	int old_select_out_flg;				// 決定キーで選択から抜けたフレーム
	int pinch_flg;						// ピンチ操作中 (1 = 拡大縮小と判定)
	int player_move_flg;				// このフレームにプレイヤーが動いた
	int player_old_mov;					// 前回の移動 (2 = 移動した)
	int spc_key_ed;						// 特殊キー入力の終わり
	int spc_key_st;						// 特殊キー入力の始め
	int trppy_data_ana_ach_fidx;		// 解析中の実績: フラグ番号
	int trppy_data_ana_ach_fmem = -1;	//				 前回のレベル
	int trppy_data_ana_ach_hidx = -1;	//				 実績の番号
	int warp_chk_flg;					// ワープ判定中
	int zoom_normal_flg;				// 拡大したまま通常表示
	int zoom_tx = -1;					// 拡大中にタッチした移動先 (-1 = なし)
	int zoom_ty = -1;

	//-------------------------------------------------
	//	スクロール
	//-------------------------------------------------
	// スクロールストップ値設定 (x,y を含む停止矩形をスクロール範囲にする)
	void map_stop_set(GameLib app, int x, int y)
	{
		gctrl_map_stop_set(app, (short)x, (short)y);
	}

	// 移動に連続してスクロールする場合の座標取得
	void scroll_base_pos_get(GameLib app, int x, int y)
	{
		gctrl_scroll_base_pos_get(app, x, y);
	}

	// スクロール基準座標 (siz の物を画面中央に置く左上、範囲内に収める)
	int scroll_base_x_get(GameLib app, int xpos, int siz)
	{
		return gctrl_scroll_base_x_get(app, xpos, siz);
	}

	int scroll_base_y_get(GameLib app, int ypos, int siz)
	{
		return gctrl_scroll_base_y_get(app, ypos, siz);
	}

	//-------------------------------------------------
	//	振動 (vib_ctrl が毎フレーム 1回ずつ鳴らす)
	//-------------------------------------------------
	void vib_set()
	{
		gameLibWork.vib_cnt = 1;
	}
}
