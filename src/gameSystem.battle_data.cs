using System;
using UnityEngine;

public partial class gameSystem
{
	// Fills the tables that the first commit declares and never fills (called from Start).
	void battle_data_init()
	{
		int i;

		cobj_ani_type = new byte[GSYS.COBJ_MAX];		// モデルごとの今の待機モーション

		/* スキル: 武器の種類ごとに 30 (KEY_DIR_18) 個、4種類で 120。120 は敵の技 */
		// {SP, -, 種類, 範囲, 溜め(10=なし), -, 覚えるLv, 威力%, 効果, 効果2, -, 回数/値, 値2, 最低/追加}
		// 種類: 2 魔法攻撃, 3 物理攻撃 (力 x 威力%), 6 攻撃 (心), 9 回復, 10 補助
		// 範囲: 0 単体, 1 味方単体, 12 全体
		skill_data_tbl = new short[121][];
		for (i = 0; i < skill_data_tbl.Length; i++) {
			skill_data_tbl[i] = new short[] { 0, 0, 0, 0, 10, 0, 9999, 0, 0, 0, 0, 1, 0, 0 };
		}
		skill_data_tbl[0] = new short[] { 4, 0, 2, 0, 10, 0, 1, 150, 0, 0, 0, 1, 0, 0 };		// Fire
		skill_data_tbl[1] = new short[] { 3, 0, 9, 1, 10, 0, 1, 200, 0, 0, 0, -1, 0, 10 };	// Heal
		skill_data_tbl[2] = new short[] { 5, 0, 6, 0, 10, 0, 3, 200, 0, 0, 0, 1, 0, 0 };		// Power Strike
		skill_data_tbl[3] = new short[] { 2, 0, 10, 2, 10, 0, 5, 0, 0, 0, 0, 20, 0, 0 };		// Guard (自分の能力を上げる)
		skill_data_tbl[120] = new short[] { 0, 0, 2, 0, 10, 0, 9999, 120, 0, 0, 0, 1, 0, 0 };	// Strike (敵)
	}
}
