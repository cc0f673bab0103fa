using System;
using UnityEngine;

// Field data: the two maps (field 0 place 0 the world, field 1 place 0 the town), their files
// in Resources (mapNNN_<type>, the attribute file and the chip atlases), and the per-field tables.
public partial class gameSystem
{
	// Fills the field tables declared in the other files (called from Start).
	void field_data_init()
	{
		// マップごとのファイル (種類 0 チップ, 1 上乗せ, 2 スクロール停止, 3 ワープ, 4 敵出現, 5 高さ; "" = なし)
		map_ptn_file_tbl = new string[][] {
			new string[] { "map000_0", "", "map000_2", "map000_3", "map000_4", "map000_5" },
			new string[] { "map001_0", "map001_1", "map001_2", "map001_3", "", "map001_5" },
		};
		// フィールドごとの { 歩行属性ファイル, チップ画像, 上乗せチップ画像 }
		map_atr_file_table = new string[][] {
			new string[] { "mapatr_000", "mapchip_000", "mapex_000" },
			new string[] { "mapatr_000", "mapchip_000", "mapex_000" },
		};
		// 場所ごとのファイル差し替えなし
		map_file_chg_tbl = new short[][] {
			new short[] { -1, 0 },
		};
		// スクリプトのアクション表 (行 0 キャラ作成, 1 イベント, 2 メッセージ): ブロックの頭の大きさと作成フラグ
		tbl_make_base = new int[] { 16, 2, 3 };
		tbl_make_makFlg = new int[] { 1, 0, 0 };

		// file_cash_set の読み込み (1 つだけ)
		file_cash_buff_size = new int[1];
		// ワープ 11 バイトはそのままの並び
		worp_data_get_tbl = new short[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		// チップ画像の組 (map_ani_ofs_tbl と map_dmg_ptn_tbl の行)
		map_png_name_tbl = new string[][] {
			new string[] { "mapchip_000" },
		};
		// 組ごと、層 (0 下地, 1 上乗せの上, 2 上乗せの下) ごとのアニメ { チップ, 待ち, コマ... }: なし
		map_ani_ofs_tbl = new short[][][][] {
			new short[][][] { new short[][] { new short[] { -1 } }, new short[][] { new short[] { -1 } }, new short[][] { new short[] { -1 } } },
		};
		// 組ごとの滑る床 {最初, 最後} のチップ (4 方向) と氷の床のチップ: なし
		MyukaTbl = new short[][] { new short[] { -1, -1 } };
		KyukaTbl = new sbyte[] { -1 };
		// フィールドごと: 停止範囲の外を埋めるチップ { 範囲, チップ }..., 空チップ (0xFFFF) の代わり,
		// 上乗せチップのうちキャラの上に出す段 (17 枚で 1 段)
		map_over_ptn_tbl = new short[][] { new short[0], new short[0] };
		map_null_parts_idx_tbl = new short[] { 1, 1 };
		map_kabuse_start_tbl = new sbyte[] { 1, 1 };
		// タップした行き先の印の薄さ (4 フレームごとに 10 段)
		mark_alpha_tbl = new int[] { 0, 10, 20, 30, 40, 50, 40, 30, 20, 10 };
		// 地震 (efe 7) の揺れ { x, y } 6 コマ
		shake_pos_tbl = new sbyte[][] {
			new sbyte[] { 0, -6 }, new sbyte[] { 6, 0 }, new sbyte[] { 0, 6 },
			new sbyte[] { -6, 0 }, new sbyte[] { 3, -3 }, new sbyte[] { -3, 3 },
		};

		// 壁に当たった時の回り込み (chr_nuru_move_chk, gameSystem.chr_move_hit.cs) は普通の速さ (15 以下) なら各向きの行 2 から
		// {x, y, 向き} を調べ、{-1, -1} で終わる。この表 (gameSystem.chr_move.cs) は行 0, 1 (速い時) しかないので、
		// 行 2 = その場から正面を 1 歩調べるだけ、行 3 = 終わり (回り込みなし) を足す
		for (int i = 0; i < nuru_chk_tbl.Length; i++) {
			nuru_chk_tbl[i] = new short[][] {
				nuru_chk_tbl[i][0], nuru_chk_tbl[i][1], new short[] { 0, 0, 0, 0 }, new short[] { -1, -1, 0, 0 },
			};
		}

		// フィールドの敵の絵 { 絵, 置き方, パレット } ... -1
		map_mon_png_tbl = new short[][] {
			new short[] { -1 },
			new short[] { -1 },
		};
		// フィールド 1 からの BGM
		map_bgm_tbl = new short[] { 1 };
		// フィールド 1 からの { 停止範囲, 拡大の限度 } の並び (無い範囲は 10)
		map_zoom_limit_tbl = new short[][] {
			new short[] { 0, 6 },
		};

		// 動く床: フィールド・場所ごとの数と思考表 {場所キー, 番号, ...} (-1 で終わり): なし
		map_flo_max_tbl = new sbyte[][] { new sbyte[] { 0 }, new sbyte[] { 0 } };
		flo_thk_tbl = new short[][] { new short[] { -1 } };

		// 落とし穴の範囲 {x1, y1, x2, y2, 場所キー, 条件} (-1 で終わり) と行き先 {数, x, y, 向き, マップ}:
		// なし (終わりの行 = 数 0: 入ってきた所へ戻す)
		fall_area_tbl = new int[][] { new int[] { -1, 0, 0, 0, 0, 0 } };
		fall_worp_tbl = new int[][] { new int[] { 0, 0, 0, 0, 0 } };

		// ワールドの雲 (map_top_obj_draw、600 フレームごとに 1 つ): {画面上の x, 絵 (436〜438 の最初), 速さ x, 速さ y}
		// (速さは 65535 で 1 ドット)。行 8〜15 は雲の種類 2 の地域用で、この 2 つのマップには無い
		top_obj_make_tbl = new int[,] {
			{ 0, 436, 16384, 32767 }, { 120, 436, 16384, 32767 }, { 240, 436, 16384, 49151 }, { 360, 436, 16384, 32767 },
			{ 480, 436, 16384, 49151 }, { 600, 436, 16384, 32767 }, { 720, 436, 16384, 49151 }, { 840, 436, 16384, 32767 },
		};

		// 画面を色で覆う範囲 { フラグ, マップ, 色, 濃さ, 合成, 範囲... }: なし
		top_half_area_tbl = new int[0][];

		// 戦闘中の強化アイテム 0-4 (列 2 速さ, 7/8 回復, 9 時間, 10 絵, 12 名前): 効果なし
		bos_war_item_stat_tbl = new short[5][];
		for (int i = 0; i < 5; i++) {
			bos_war_item_stat_tbl[i] = new short[13];
		}

		// ワールドマップ画面 (set_011 の上、ワールドの座標 - 600 を 0.0574 倍): 地点 {x, y, 種類, 名前を出す}
		// (地点 0 = 町、(18,12) のチップ)、種類 (0 現在地 1 目的地 2 街 3 ダンジョン) の絵、名前の位置
		world_point_tbl = new int[][] {
			new int[] { 28, 7, 2, 1 },
		};
		point_col_tb = new int[] { 291, 292, 290, 295 };
		world_point_str_pos_tbl = new short[,] { { 12, -10 } };
		e_world_point_str_pos_tbl = new short[,] { { 12, -10 } };
		// 地名 1.. のワールドでの位置 (スクリプトのワープで現在地の印にする)
		map_pos_tbl = new short[][] {
			new short[] { 18, 12 },
		};

		// 敵出現: 出現値ごとのグループ、レベル、フィールドごとの歩数 { 最小, 最大 } (a > b, 行 0 は使わない)
		map_monster_group_tbl = new short[][] {
			new short[] { 1 },
		};
		map_monster_lv_tbl = new sbyte[] { 5 };
		encount_hosuu_tbl = new sbyte[][] {
			new sbyte[] { 0, 0 },
			new sbyte[] { 40, 20 },
		};
	}
}
