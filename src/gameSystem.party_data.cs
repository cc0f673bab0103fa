using System;
using UnityEngine;

// Party data: the level curve (stat_tbl and the rank percentages), the characters' growth ranks
// and offsets, the equipment percentage bonuses and the experience needed for each level.
public partial class gameSystem
{
	// Fills the party tables declared in the other files (called from Start).
	void party_data_init()
	{
		int lv, i, j;

		// 基本ステータス [Lv-1][HP, MP, 2-5]: 直線で、Lv99 からの伸び (HP 50, MP 7, 他 2) と同じ傾き
		stat_tbl = new short[99][];
		for (lv = 0; lv < 99; lv++) {
			stat_tbl[lv] = new short[] {
				(short)(30 + lv * KEY_DIR_ANA_ALL), (short)(10 + lv * 7),
				(short)(10 + lv * 2), (short)(10 + lv * 2), (short)(10 + lv * 2), (short)(10 + lv * 2),
			};
		}

		// 成長ランクの率 (%)
		lvup_par_tbl = new int[] { 90, 100, 110 };

		// キャラごとの成長ランク [chr][stat] (lvup_par_tbl の添字) と補正値
		chr_up_rank = new int[][] {
			new int[] { 2, 1, 2, 2, 1, 1 },
			new int[] { 1, 2, 1, 1, 2, 2 },
			new int[] { 1, 1, 2, 1, 1, 2 },
			new int[] { 0, 2, 0, 1, 2, 1 },
			new int[] { 1, 1, 1, 1, 1, 1 },
			new int[] { 1, 1, 1, 1, 1, 1 },
			new int[] { 1, 1, 1, 1, 1, 1 },
			new int[] { 1, 1, 1, 1, 1, 1 },
		};
		chr_stat_hosei = new int[8][];
		for (i = 0; i < 8; i++) {
			chr_stat_hosei[i] = new int[6];
		}

		// 装備の割合アップ [item-70][8] (アイテム 70-271): 全装備 0%
		equ_up_stat_tbl = new short[272 - 70][];
		for (i = 0; i < equ_up_stat_tbl.Length; i++) {
			equ_up_stat_tbl[i] = new short[8];
		}

		// 次のレベルまでの経験値 (Lv 1-98) と Lv99 からの 100 レベルごと
		ply_next_lv = new int[98];
		for (lv = 0; lv < 98; lv++) {
			ply_next_lv[lv] = 10 * (lv + 1) * (lv + 1);
		}
		ply_next_lv2 = new int[9];
		for (j = 0; j < 9; j++) {
			ply_next_lv2[j] = 100000 + j * 50000;
		}
	}
}
