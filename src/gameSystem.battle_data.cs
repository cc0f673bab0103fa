using System;
using UnityEngine;

// Battle data: skills, monsters and groups (the stats are in Resources/set1_022), the screen
// places of the fighters, the command keys, the auto-battle choices and the small draw tables.
public partial class gameSystem
{
	// モンスター名 (モンスター番号ごと)。30 未満は HP/SP が 100 倍になる特別な番号なので使わない
	public static string[] monster_name_tbl = {
		"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
		"スライム", "コウモリ", "オオカミ", "ゴーレム", "まじゅつし", "ドラゴン",
	};
	public static string[] e_monster_name_tbl = {
		"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
		"Slime", "Bat", "Wolf", "Golem", "Sorcerer", "Dragon",
	};

	// マップごとの戦闘背景番号 (scr_hensu[299]-1; ワールドマップは足元のマスで決める)
	short[] btl_map_num_tbl = { 5, 6 };

	// Fills the battle tables declared in the other files (called from Start).
	void battle_data_init()
	{
		int i;

		cobj_ani_type = new byte[GSYS.COBJ_MAX];		// モデルごとの今の待機モーション

		/* スキル: 武器の種類ごとに 30 (KEY_DIR_18) 個、4種類で 120。120 は敵の技 */
		// {SP, -, 種類, 範囲, 溜め(10=なし), -, 覚えるLv, 威力%, 効果, 効果2, -, 回数/値, 値2, 最低/追加}
		// 種類: 2 魔法攻撃 (心), 6 攻撃 (心), 9 回復, 10 補助。範囲: 0 敵単体, 1 味方単体, 2 自分
		// 効果 6 (補助): 守りを上げる
		skill_data_tbl = new short[121][];
		for (i = 0; i < skill_data_tbl.Length; i++) {
			skill_data_tbl[i] = new short[] { 0, 0, 0, 0, 10, 0, 9999, 0, 0, 0, 0, 1, 0, 0 };
		}
		skill_data_tbl[0] = new short[] { 4, 0, 2, 0, 10, 0, 1, 150, 0, 0, 0, 1, 0, 0 };		// Fire
		skill_data_tbl[1] = new short[] { 3, 0, 9, 1, 10, 0, 1, 200, 0, 0, 0, -1, 0, 10 };	// Heal
		skill_data_tbl[2] = new short[] { 5, 0, 6, 0, 10, 0, 3, 200, 0, 0, 0, 1, 0, 0 };		// Power Strike
		skill_data_tbl[3] = new short[] { 2, 0, 10, 2, 10, 0, 5, 0, 6, 0, 0, 25, 0, 0 };		// Guard
		skill_data_tbl[120] = new short[] { 0, 0, 2, 0, 10, 0, 9999, 120, 0, 0, 0, 1, 0, 0 };	// Strike (敵)

		/* スキルのエフェクト {スキル, エフェクト, 待ち, 1=そのまま}、数字の出る待ち {スキル, 1回目..} */
		ran_efe_draw_tbl = new short[][] {
			new short[] { 0, 235, 0, 1 },
			new short[] { 120, 130, 0, 1 },
		};
		ran_end_efe_draw_tbl = new short[0][];
		ran_dam_draw_wait = new short[][] {
			new short[] { 0, 10, 15, 20 },
			new short[] { 1, 10, 15, 20 },
			new short[] { 2, 10, 15, 20 },
			new short[] { 3, 10, 15, 20 },
			new short[] { 120, 10, 15, 20 },
		};

		/* モンスター (番号 30-35): {絵 | 色<<8, 種類 (0 普通), 大きさ%, Lv}。能力は set1_022 */
		monster_dat_tbl2 = new short[36][];
		for (i = 0; i < 30; i++) {
			monster_dat_tbl2[i] = new short[] { 0, 0, 100, 1 };
		}
		monster_dat_tbl2[30] = new short[] { 0, 0, 100, 1 };		// Slime
		monster_dat_tbl2[31] = new short[] { 1, 0, 100, 2 };		// Bat
		monster_dat_tbl2[32] = new short[] { 2, 0, 100, 3 };		// Wolf
		monster_dat_tbl2[33] = new short[] { 3, 0, 120, 6 };		// Golem
		monster_dat_tbl2[34] = new short[] { 4, 0, 100, 5 };		// Sorcerer
		monster_dat_tbl2[35] = new short[] { 5, 0, 150, 10 };		// Dragon

		/* グループ: 60 未満 {候補 0-3 (40/26/24/10%), 最少, 最多, 数を絞る敵, その上限}、60 以上はそのままの並び */
		monster_group_tbl = new short[62][];
		monster_group_tbl[0] = new short[] { 30, 31, 30, 32, 1, 2, -1, -1 };
		monster_group_tbl[1] = new short[] { 30, 32, 31, 34, 1, 3, 34, 1 };
		for (i = 2; i < 60; i++) {
			monster_group_tbl[i] = monster_group_tbl[0];
		}
		monster_group_tbl[60] = new short[] { 35 };					// ボス (60 は最後のボス戦の番号でもある)
		monster_group_tbl[61] = new short[] { 35 };					// イベント戦のボス

		/* 敵の技 (set1_022 の技番号 - 1 の行): 5 つ、-120 = なし */
		monster_skill_tbl = new short[][] {
			new short[] { 0, 120, -120, -120, -120 },		// Sorcerer: Fire, Strike
			new short[] { 0, 120, 120, -120, -120 },		// Dragon
		};
		non_jaaku_mon_tbl = new int[] { 125, 126, 127, 128, 129 };	// 宝箱

		/* キャラごとに使える武器の種類 3 つ (先頭が戦闘の技の組: 種類 x 30) */
		chr_soubi_wep_tbl = new sbyte[8][];
		for (i = 0; i < 8; i++) {
			chr_soubi_wep_tbl[i] = new sbyte[] { (sbyte)(i % 4), (sbyte)((i + 1) % 4), (sbyte)((i + 2) % 4) };
		}

		/* 宝箱 (番号 125-129, scr_hensu[20] >= 90 から) と落とした武器の空き枠 */
		kara_percent = new short[] { 60, 60, 60, 60, 60 };
		wep_takara_max = new int[] { 1, 1, 1, 1, 1 };
		wep_atk_upper_idx = new int[] { 0 };
		takara_tbl = new short[5][];
		for (i = 0; i < 5; i++) {
			takara_tbl[i] = new short[] { 0, 600, 1, 400 };
		}
		slot_rnd_tbl = new int[] { 10, 20, 30, 40 };
		slot_param_mode_rnd_tbl = new int[] { 50, 0, 100, 0 };

		/* 画面上の位置 {x, y}: 0-3 パーティ、4-9 敵のエリア (前 4-6・奥 7-9)、10 一体だけ、
		   大きさ 1 は +10、2/4/6 は +37、8 は +55 の行 */
		btl_chr_cen_pos_tbl = new short[80][];
		for (i = 0; i < 80; i++) {
			int a = i;
			if (a >= 59) { a -= 55; }
			else if (a >= 41) { a -= 37; }
			else if (a >= 14) { a -= 10; }
			if (a < 4) {
				btl_chr_cen_pos_tbl[i] = new short[] { (short)(570 + a * 111), 420 };
			} else if (a < 7) {
				btl_chr_cen_pos_tbl[i] = new short[] { (short)(640 - (a - 4) * 160), 330 };
			} else if (a < 10) {
				btl_chr_cen_pos_tbl[i] = new short[] { (short)(600 - (a - 7) * 120), 260 };
			} else {
				btl_chr_cen_pos_tbl[i] = new short[] { 480, 300 };
			}
		}
		// 絵ごとの {-, 矢印の y 補正, -, 大きい時の高さ, 巨大化の補正}
		btl_mon_tap_aera_ofs_tbl = new short[6][];
		for (i = 0; i < 6; i++) {
			btl_mon_tap_aera_ofs_tbl[i] = new short[] { 0, 0, 0, 0, 0 };
		}
		monster_b_box_size = new float[6 * 3];		// 0 = モデルで測る
		btl_mon_atk_efe_dat = new short[] { 130, 0, 130, 0, 130, 0, 130, 0, 130, 0, 130, 0 };
		buki_effect_no_tbl = new short[] { 130, 131, 132, 133 };

		/* 戦闘の結果の位置 {x, y, z, 向き x, y, z}: 行 0 は一人だけの時、行 1-5 は並び 0-4 */
		btl_result_pos_tbl = new float[,] {
			{ 0f, 0f, 0f, 0f, 180f, 0f },
			{ 0f, 0f, -0.4f, 0f, 180f, 0f }, { -0.8f, 0f, 0f, 0f, 170f, 0f }, { 0.8f, 0f, 0f, 0f, 190f, 0f },
			{ -1.4f, 0f, 0.5f, 0f, 165f, 0f }, { 1.4f, 0f, 0.5f, 0f, 195f, 0f },
		};

		/* コマンドのキー: 0 攻撃, 1 メニュー, 2 その他, 3 オート, 4 逃げる / 0 スキル, 1 アイテム, 2 チェンジ, 3 防御 */
		b_key_tbl = new int[][] {
			new int[] { 20, 21, 22, 23, 24 },
			new int[] { 25, 26, 27, 28 },
		};
		// 敵を選ぶ枠 (右下, 左下, 右上, 左上) のエリア
		b_chk_area = new int[] { 4, 6, 7, 9 };
		b_chk_area2 = new int[] { 6, 5, 4, 4 };
		emy_ico_ptn_tbl = new short[] { 370, 370, 371, 372, 372, 373 };
		emy_ico_ptn_tbl2 = new short[] { 372, 371, 370, 370, 370, 370 };

		/* モーション (キャラ 0-7): 戻る時のフェード秒・フレーム、攻撃から戻るまでの待ち */
		act_fade_time = new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f };
		act_fade_frame = new int[] { 10, 10, 10, 10, 10, 10, 10, 10 };
		atk_ret_wait = new int[] { 10, 10, 10, 10, 10, 10, 10, 10 };

		/* 数字と状態の表示 */
		dam_move = new sbyte[] { 0, 6, 11, 15, 18, 20, 21, 21, 20, 18, 15, 11, 6, 0, 0 };
		dam_move2 = new sbyte[] { 0, 6, 11, 15, 18, 20, 21, 21, 20, 18, 15, 11, 6, 0, 0 };
		up_move = new sbyte[] { 0, 3, 6, 9, 12, 14, 16, 18, 19, 20, 20 };
		multi_dam_pos = new sbyte[] { 0, 0, 24, -16, -24, 16, 16, 16, -16, -16, 32, 0, -32, 0 };
		ptn_top_tbl2 = new int[] { 0, 13, 26, 39 };
		num_size_tbl2 = new int[,] { { 100, 26 } };
		pos_back_tbl = new sbyte[] { 25, 36, 47, 58, 69, 80 };
		pos_back_tbl2 = new short[] { 21, 42, 63, 84 };
		stat_darw_list = new int[] { 0x100, 0x200, 0x400, 0x800, 0x1000, 0x2000, 0x4000 };
		stat_darw_icon_tbl = new short[] { 118, 119, 120, 121, 122, 123, 124 };
		mon_zoku_list = new int[] { 0, 1, 2, 4, 8, 16 };
		dam_dankai_tbl = new int[] { 100 };

		/* 状態: 効果 4-7 (力, 守り, 心, 速さ 下げ) と 8-13 (状態異常) のビットとカウンタ */
		sta_dowm_flg_tbl = new int[] { 0x20, 0x40, 0x80, 0x10 };
		sta_dowm_tim_flg_tbl = new int[] { -1, -1, -1, -1 };
		sta_ijyou_flg_tbl = new int[] { 0x100, 0x200, 0x400, 0x800, 0x1000, 0x2000 };
		sta_ijyou_tim_flg_tbl = new int[] { 3, 1, 2, 4, 6, 5 };

		/* オート: 作戦 (scr_hensu[1013+chr], 0-10, 99) ごとに 3 行、{重み, 行動} x 7
		   行動 0 攻撃, 1/3 スキル, 2 回復, 5 アイテム, 6 防御 */
		chr_brain_idx_tbl = new int[] { 0, 1, 2, 0, 1, 2, 0, 1 };
		job_brain_tbl_sub = new sbyte[100 * 3, 14];
		for (i = 0; i < 100 * 3; i++) {
			job_brain_tbl_sub[i, 0] = 70; job_brain_tbl_sub[i, 1] = 0;
			job_brain_tbl_sub[i, 2] = 30; job_brain_tbl_sub[i, 3] = 3;
			job_brain_tbl_sub[i, 4] = 20; job_brain_tbl_sub[i, 5] = 2;
			job_brain_tbl_sub[i, 6] = 10; job_brain_tbl_sub[i, 7] = 5;
			job_brain_tbl_sub[i, 8] = 5; job_brain_tbl_sub[i, 9] = 6;
		}
		hp_heel_item_tbl = new int[] { 0, 1 };			// Herb, Tonic
		sp_heel_item_tbl = new int[0];
		hp_heel_item_tbl_num = new int[] { 1 };			// Heal
		zen_hp_heel_item_tbl = new int[0];
		ijyou_tbl = new int[] { 0x200 };				// 毒
		heel_item_tbl = new int[] { 2 };				// Antidote
		heel_skill_tbl = new int[] { -1 };
		sup_skill_tbl = new int[] { 3 };				// Guard
		sort_mode_tbl = new int[] { 0 };
		chk_flg_tbl = new int[] { 2 };
		sup_chk_para_tbl = new int[] { 0x04 };
	}
}
