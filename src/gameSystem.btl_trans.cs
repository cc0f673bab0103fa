/*
 * Drives battle visuals for the party. It queues the acting member's attack motions, grafts a
 * separately loaded model onto a character's skeleton by matching bone names and later strips it,
 * grafts a three-part boss the same way, and counts members in the trance state. Grafted bones are
 * renamed so they can be found again: cha_btl_trans_obj_set tags them "_WW" so
 * cha_btl_trans_obj_reset can destroy them, while the boss parts get "_W0" and "_W2".
 */
using System;
using UnityEngine;

public partial class gameSystem
{


	/// <summary>
	/// Only the member at the head of the action queue is handled, and only when it is a player
	/// slot (index below btl_ply_max) and other_flg's KEY_DIR_4 bit is clear; otherwise nothing is
	/// queued.
	/// </summary>
	private void btl_skl_motion_reset (GameLib app)                               /* プレイヤーモーション */
        {
        if (app.btl_act_que_tbl [0] < app.btl_ply_max && (app.other_flg & KEY_DIR_4) == 0) {
		// A negative skillIdxSta means no skill; skill types 9 and 10 take the same path. If the
		// member's own KEY_DIR_4 flag is also clear, a short sequence is queued and the method
		// returns early, skipping the default sequence below.
		if (app.skillIdxSta < 0 || skill_data_tbl [app.skillIdxSta] [2] == 10 || skill_data_tbl [app.skillIdxSta] [2] == 9) {
			if ((app.btl_chr_flg2 [app.btl_act_que_tbl [0]] & KEY_DIR_4) == 0) {		/* 空中攻撃 */
				btl_animation_req
				(app.scr_hensu [269 + app.btl_act_que_tbl [0]], KEY_DIR_1, 0.05f, 1);		/* 置き換え */
				// Status bits 0x1F00, or HP under a fifth of max, pick KEY_DIR_3. For example, a
				// max of 1000 gives a threshold of 200, so 199 qualifies. Because of integer
				// division, a max below 5 gives a threshold of 0, so only status can trigger it.
				if ((app.btl_chr_stat [app.btl_act_que_tbl [0]] & 0x1F00) != 0 || app.btl_chr_hp_write [app.btl_act_que_tbl [0]] < app.btl_chr_hp_max [app.btl_act_que_tbl [0]] / 5) {	/* HPsosogu or ちょっと足す */
					btl_animation_req (app.scr_hensu [269 + app.btl_act_que_tbl [0]], KEY_DIR_3, 0.0f, 2);		/* 基本攻撃 */
				} else {
					btl_animation_req (app.scr_hensu [269 + app.btl_act_que_tbl [0]], motion_chg_chk (app, app.btl_act_que_tbl [0], 1), 0.0f, 2);		/* 基本攻撃 */
				}
				obj_ani_end_set (app, KEY_DIR_0, 0 + app.scr_hensu [269 + app.btl_act_que_tbl [0]], 3);	/* 基本動作に戻す */
				return;
			}
		}
		// On the default path, the fade time and the return frame both come from per-model tables
		// indexed by scr_hensu[269 + actor].
		btl_animation_req 
		(app.scr_hensu [269 + app.btl_act_que_tbl [0]], KEY_DIR_11, act_fade_time [app.scr_hensu [269 + app.btl_act_que_tbl [0]]], 1);	/* 基本攻撃 */
		if ((app.btl_chr_stat [app.btl_act_que_tbl [0]] & 0x1F00) != 0 || app.btl_chr_hp_write [app.btl_act_que_tbl [0]] < app.btl_chr_hp_max [app.btl_act_que_tbl [0]] / 5) {	/* HPsosogu or ちょっと足す */
			btl_animation_req (app.scr_hensu [269 + app.btl_act_que_tbl [0]], KEY_DIR_3, 0.0f, 2);		/* HP吸う */
		} else {
			btl_animation_req (app.scr_hensu [269 + app.btl_act_que_tbl [0]], motion_chg_chk (app, app.btl_act_que_tbl [0], 1), 0.0f, 2);		/* 基本攻撃 */
		}
		obj_ani_end_set (app, KEY_DIR_10, 0 + app.scr_hensu [269 + app.btl_act_que_tbl [0]], act_fade_frame [app.scr_hensu [269 + app.btl_act_que_tbl [0]]]);	/* 基本動作に戻す */
	}
        return;
	}
	

	private void cha_btl_trans_obj_reset (GameLib app, int chr)
	{
		Transform[] children;
		// Bones moved in by cha_btl_trans_obj_set now sit under the base model in slot 0+chr, so
		// destroying slot 14+chr alone would leave them behind; they are found by their "_WW" tag
		// and destroyed first.
		if (GSYS.cobj_data_obj [14 + chr] != null) {
			children = GSYS.cobj_data_obj [0 + chr].GetComponentsInChildren<Transform> ();
			foreach (Transform child in children) {
				if (child.gameObject.name.Contains ("_WW")) {
					UnityEngine.Object.Destroy (child.gameObject);
				}
			}
			UnityEngine.Object.Destroy (GSYS.cobj_data_obj [14 + chr]);
			// Clearing the slot makes a second reset call do nothing.
			GSYS.cobj_data_obj [14 + chr] = null;
		}
	}
	private void cha_btl_trans_obj_set (GameLib app, int cha, int mode)
	{
		Transform[] children;
		Transform[] chl;
		int i, j, m, n;
		int fl = 0;

		if (GSYS.cobj_data_obj [0 + cha] != null) {
			// Mode 0 loads the "_n" model, but not for characters 0 and 1. Any other mode loads
			// "_g" or "_g2", chosen by scr_flg[0x56]. Character 3 uses the "k_" file when
			// shadow_use_flg is off.
			if (mode == 0) {
				if (cha != 0 && cha != 1) {
					if (cha == 3 && !app.shadow_use_flg) {
						GSYS.fbx_data_read (14 + cha, "cha/k_cha0" + cha + "_n");
					} else {
						GSYS.fbx_data_read (14 + cha, "cha/cha0" + cha + "_n");
					}
					fl = 1;
				}
			} else {
				if (cha == 3 && !app.shadow_use_flg) {
					if (app.scr_flg [0x56] != 0) {
						GSYS.fbx_data_read (14 + cha, "cha/k_cha0" + cha + "_g");
					} else {
						GSYS.fbx_data_read (14 + cha, "cha/k_cha0" + cha + "_g2");
					}
				} else {
					if (app.scr_flg [0x56] != 0) {
						GSYS.fbx_data_read (14 + cha, "cha/cha0" + cha + "_g");
					} else {
						GSYS.fbx_data_read (14 + cha, "cha/cha0" + cha + "_g2");
					}
				}
				fl = 1;
			}
			if (fl != 0) {
				// The load may leave the slot null, in which case nothing is attached.
				if (GSYS.cobj_data_obj [14 + cha] != null) {
					children = GSYS.cobj_data_obj [0 + cha].GetComponentsInChildren<Transform> ();
					chl = GSYS.cobj_data_obj [14 + cha].GetComponentsInChildren<Transform> ();
					n = children.Length;
					m = chl.Length;
					// Each loaded transform, the root included, goes under the first base
					// transform with the same name, with local position and scale reset so it
					// follows that bone; transforms with no match stay where they are.
					for (i = 0; i < m; i++) {
						for (j = 0; j < n; j++) {
							if (String.Compare (chl [i].gameObject.name, children [j].gameObject.name) == 0) {
								chl [i].parent = children [j];
								chl [i].gameObject.name = chl [i].gameObject.name + "_WW";
								chl [i].rotation = new Quaternion (0f, 0f, 0f, 0f);
								chl [i].localPosition = new Vector3 (0f, 0f, 0f);
								chl [i].localScale = new Vector3 (1f, 1f, 1f);
								break;
							}
						}
					}
				}
			}
		}
	}
	private void lboss_btl_trans_obj_set (GameLib app)
	{
		Transform[] children;
		Transform[] chl;
		Transform[] chl2;
		int i, j, m, n;
		// All three parts must be loaded; part 9 is the skeleton that parts 8 and 10 attach to.
		if (GSYS.cobj_data_obj [8] != null && GSYS.cobj_data_obj [9] != null && GSYS.cobj_data_obj [10] != null) {    /* FbxObj */
            children = GSYS.cobj_data_obj [9].GetComponentsInChildren<Transform> ();
			chl = GSYS.cobj_data_obj [8].GetComponentsInChildren<Transform> ();
			chl2 = GSYS.cobj_data_obj [10].GetComponentsInChildren<Transform> ();
			n = children.Length;
			m = chl.Length;
			for (i = 0; i < m; i++) {
				for (j = 0; j < n; j++) {
					if (String.Compare (chl [i].gameObject.name, children [j].gameObject.name) == 0) {
						chl [i].parent = children [j];
						chl [i].gameObject.name = chl [i].gameObject.name + "_W0";
						chl [i].rotation = new Quaternion (0f, 0f, 0f, 0f);
						chl [i].localPosition = new Vector3 (0f, 0f, 0f);
						chl [i].localScale = new Vector3 (1f, 1f, 1f);
						break;
					}
				}
			}
			// n still holds part 9's count and is reused for the second pass.
			m = chl2.Length;
			for (i = 0; i < m; i++) {
				for (j = 0; j < n; j++) {
					if (String.Compare (chl2 [i].gameObject.name, children [j].gameObject.name) == 0) {
						chl2 [i].parent = children [j];
						chl2 [i].gameObject.name = chl2 [i].gameObject.name + "_W2";
						chl2 [i].rotation = new Quaternion (0f, 0f, 0f, 0f);
						chl2 [i].localPosition = new Vector3 (0f, 0f, 0f);
						chl2 [i].localScale = new Vector3 (1f, 1f, 1f);
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Counts party members with flg3 bit 0x10000 set. Mode 0 needs HP above 0, mode 1 excludes the
	/// current actor, and any other mode returns 0. For example, with members 0 and 2 in trance,
	/// member 2 at 0 HP and member 0 acting, both modes give 1.
	/// </summary>
	private int trance_chr_num_get (GameLib app, int mode)//( Mode : in=0, other=1 )
		{
			int j;
			int num = 0;
			for (j = 0; j < app.btl_ply_max; j++) {
				if ((app.btl_chr_flg3 [j] & 0x10000) != 0) {		/* trance */
					if (mode == 1 && app.btl_act_que_tbl [0] != j || mode == 0 && app.btl_chr_hp [j] > 0) {
						num++;
					}
				}
			}
			return num;
		
		}

    /// <summary>
    /// Indexed by the acting member's scr_hensu[269 + actor] value; supplies the default attack
    /// path's fade time, and act_fade_frame supplies its return frame.
    /// </summary>
    private float[] act_fade_time;
    private int[] act_fade_frame;
}
