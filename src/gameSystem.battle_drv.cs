/*
 * Runs a turn-based battle as per-frame phase handlers that share all their state through the
 * GameLib object: pha_btl_ini3 prepares the scene and hands to 34, pha_btl draws and then steps
 * app.btl_pha through command input, target choice, the action, its display wait and the turn end,
 * and pha_btl_end_ini and pha_btl_end award and show results before btl_end_set returns to phase
 * 71. The acting character is always app.btl_act_que_tbl[0], and app.btl_com_dat (1 attack, 2
 * skill, 3 item, 4 escape, 9 burst) tells the later steps what it chose. Battle indices below
 * btl_ply_max are party members, whose model slot is the character number scr_hensu[269 + idx],
 * and the rest are enemies in model slots from 8. Animations and moves are never applied at once:
 * callers push rows into fixed request tables, and btl_obj_ani_ctrl and btl_chr_req_ctrl play them
 * out one frame at a time at the top of pha_btl and pha_btl_end.
 */
using System;
using UnityEngine;

// The battle driver: the phase methods 77 (pha_btl_ini3), 34 (pha_btl), 47 (pha_btl_end_ini) and
// 37 (pha_btl_end), and the helpers the battle code calls: the model
// animation and move requests, the enemy areas, the battle map and camera, and the skill and item
// list of the command menu.
//
// btl_pha inside phase 34:
//   0  start movement (the action gauge slides in)      1  wait for the next actor on the gauge
//   2  command input (btl_com_pha 0 main, 1 sub)       3  skill / item list
//   6  ally target   7  enemy target                    4  action running (btl_effect, btlaniTime)
//   32 action drawn: wait for the numbers, then btl_act_end   5  action ended: burst, turn end
//   8  a turn that cannot act (btlaniTime counts the message)   16 escaped
//   38 (KEY_DIR_26) tutorial chart (btl_chart_draw_chk saves and restores btl_pha)
public partial class gameSystem
{
	//-------------------------------------------------
	//	戦闘カメラ・表示
	//-------------------------------------------------
	Vector3 def_cam_pos = new Vector3(1.0f, 2.4f, 5f);		// 基本カメラ位置 (btl_cam_dat)
	/// <summary>
	/// set_3d_camera overwrites both def_cam_pos and def_cam_rot from btl_cam_dat, and btl_3d_draw
	/// reads them every frame, so these initial values only hold until the first camera set.
	/// </summary>
	Quaternion def_cam_rot = Quaternion.Euler(5, 180, 0);	// 基本カメラ角度
	float field_of_view = 20f;								// 戦闘カメラの画角

	// 戦闘のコードが書くだけの値: 行動中のキャラと対象のモデル・位置・モーション
	GameObject now_act_ply_obj, now_tag_obj;
	Vector3 now_act_ply_pos, now_tag_pos;
	string now_ply_motion_name, del_motion_name;

	float req_efe_speed, req_efe_delay, req_efe_size;	// 次に出すパーティクルの速さ・遅れ(秒)・大きさ


	// 状態異常とそのカウンタ番号 {カウンタ, btl_chr_stat のビット}
	int[,] btl_stat_cnt_tbl = {
		{ 3, 0x0100 }, { 1, 0x0200 }, { 2, 0x0400 }, { 4, 0x0800 },
		{ 6, 0x1000 }, { 5, 0x2000 }, { 0, 0x4000 },
	};

	// 能力上げの表示 (para_all_up_set の並び: 力, 守り, 心, 速さ)
	int[] btl_para_up_ico_tbl = { 11, KEY_DIR_0, KEY_DIR_1, 14 };

	/// <summary>
	/// These BGM numbers go to bgm_req: pha_btl_ini3 picks one of the first two and keeps it in
	/// keep_bgm_no, and pha_btl_end_ini plays the win track.
	/// </summary>
	const int BTL_BGM_NOR = 1;		// 通常戦闘
	const int BTL_BGM_BOSS = 2;		// ボス戦 (グループ 60 以上)
	const int BTL_BGM_WIN = 3;		// 勝利

	/// <summary>
	/// Any of these bits in btl_chr_stat makes btl_turn_start skip the actor's choice and send it
	/// to phase 8 with a "cannot move" message.
	/// </summary>
	const int BTL_STAT_NON_ACT = 0x40C00;	// 動けない状態 (now_action_chr_chk と同じ)
	/// <summary>
	/// Together with bit 4 of btl_chr_flg this marks a pending charged skill: btl_skl_charge_set
	/// sets both, btl_turn_start fires the stored skill when both are set, and btl_act_ctrl does
	/// not start a second charge while it is set.
	/// </summary>
	const int BTL_CHARGE_FLG2 = 0x200;		// 溜め中 (ダメージで解ける: btl_act_end)

	//=================================================
	//	77: 戦闘開始
	//=================================================
	void pha_btl_ini3(GameLib app)
	{
		// 戦闘の値は btl_init (52)、パーティの表示は btl_chr_fbx_road と pha_btl_ini2 が済ませている
		GSYS.game_btl_flg = true;
		// Cleared so that btl_end_set only jumps to a label when an event condition of this battle
		// has stored a positive one.
		app.btl_eve_jmp_label = -1;
		// The camera type for this battle comes from btl_default_cam_type_get and is applied with
		// no offset.
		set_3d_camera(app, btl_default_cam_type_get(app, 0), 0, 0, 0);

		/* 開始の演出 (行動ゲージが下から入る) */
		if (app.btl_pha == 0)
		{
			// Phase 0 of pha_btl counts btl_start_mov_wait down from 8 and then clears
			// btl_start_mov and moves to phase 1, so the intro lasts 8 frames plus one.
			app.btl_start_mov = true;
			app.btl_start_mov_wait = 8;
			// 先制・不意打ちのメッセージが無ければ出現メッセージ
			if (app.btl_msg_log_time == 0 && app.btl_mst_max > 0)
			{
				// Only the first monster's name is used, and only when no message is already
				// showing, so a first-strike or surprise message set earlier is not replaced.
				if (japan) { btl_msg_log_set(app, app.btl_mon_name[0], "が現れた！", KEY_DIR_18); }
				else { btl_msg_log_set(app, app.btl_mon_name[0], " appeared!", KEY_DIR_18); }
			}
		}

		/* BGM */
		if (app.scr_hensu[317] >= 60) { app.keep_bgm_no = BTL_BGM_BOSS; }
		else { app.keep_bgm_no = BTL_BGM_NOR; }
		bgm_req(app, app.keep_bgm_no);

		/* イベント戦: 台本が決めた行動順、開始時の条件 */
		btl_que_chr_pos_ini_chk(app);
		// Mode 0 is the start-of-battle check; its result is not used here, unlike modes 1 to 3,
		// which can end the battle.
		btl_wait_jyoken_chk(app, 0);

		// The draw flags and the window bit are set before the phase switch so the first frame of
		// phase 34 already draws the battle screen; pha_btl_end_ini clears the window bit again.
		app.cptDrw = 0;
		shared_data.sys_window_flg |= KEY_DIR_20;
		shared_data.key_spr_not_draw = 1;
		app.ply_stat_draw_flg = 2;
		app.not_flip_cnt = 1;
		app.gamPha = 34;
	}

	//=================================================
	//	34: 戦闘
	//=================================================
	void pha_btl(GameLib app)
	{
		int i;

		// Drawing, the animation and transform requests, sounds and 2D requests run every frame
		// before any input, so models keep moving while the system menu, the burst prompt or the
		// chart is up.
		btl_3d_draw(app);
		btl_obj_ani_ctrl(app);
		btl_chr_req_ctrl(app);
		snd_req_chk(app);
		draw_2d_req_draw(app);
		btl_chr_ptn_chg_chk(app);
		// While btldeathTime is positive, btl_3d_draw keeps drawing dead enemies and btl_end_chk
		// holds back the victory.
		if (app.btldeathTime > 0) { app.btldeathTime--; }

		// オート解除 (オートボタン: 今の行動の後で止まる)
		if (app.btl_auto_flg && (app.joyTrg & (1L << b_key_tbl[0][3])) != 0)
		{
			snd_req_sub(app, 14, 1);
			// Only btl_auto_flg_keep is toggled; btl_auto_flg stays as it is, so the action
			// already chosen under auto still runs.
			app.btl_auto_flg_keep = !app.btl_auto_flg_keep;
		}

		// Nothing is read from input here; the chart is drawn by btl_chart_draw at the end of this
		// method, which is also where it can change btl_pha back.
		if (app.btl_pha == KEY_DIR_26)
		{
			/* チャート (チュートリアル) */
		}
		else if (app.mnuFlg != 0)
		{
			/* 戦闘中のシステムメニュー (btl_jump) */
			menu_ctrl(app);
		}
		else if (app.stan_button_draw_time != 0)
		{
			/* バースト入力待ち */
			if ((app.joyTrg & _KEY_DIR_1) != 0)
			{
				snd_req_sub(app, 14, 1);
				// Clearing stan_button_draw_time leaves this branch from the next frame, and the
				// combo starts from the first burst skill with bcombo_num_idx 0.
				app.stan_button_draw_time = app.stan_button_ani_time = 0;
				app.bcombo_ply_flg = true;
				app.bcombo_num_idx = 0;
				btl_bcombo_set(app);
			}
		}
		else
		{
			switch (app.btl_pha)
			{
			case 0:		/* 開始 */
				if (app.btl_start_mov_wait > 0)
				{
					app.btl_start_mov_wait--;
				}
				else
				{
					app.btl_start_mov = false;
					app.btl_pha = 1;
				}
				break;
			case 1:		/* 行動順 */
				// The end check runs before the gauge moves, so a battle won or lost by the last
				// action never hands a turn to a new actor.
				if (btl_end_chk(app)) { break; }
				que_tbl_move_chk(app, 0);
				// act_chr_flg is what que_tbl_move_chk leaves set when someone is ready;
				// btl_turn_end clears it again after the action.
				if (app.act_chr_flg) { btl_turn_start(app); }
				break;
			case 2:		/* コマンド */
				btl_com_ctrl(app);
				break;
			case 3:		/* スキル・アイテム一覧 */
				btl_list_ctrl(app);
				break;
			case 6:		/* 味方選択 */
			case 7:		/* 敵選択 */
				btl_tag_ctrl(app);
				break;
			case 4:		/* 行動 */
				btl_act_ctrl(app);
				break;
			case 32:	/* 行動の表示待ち */
				btl_act_wait(app);
				break;
			case 5:		/* 行動終了 */
				btl_turn_end(app);
				break;
			case 16:	/* 逃走成功 */
				app.btl_ranaway_flg = true;
				app.btl_end_flg = true;
				app.gamPha = 47;
				break;
			default:
				// 行動を待っている時間 (動けない、など): btlaniTime を数えて終わる
				if (app.btlaniTime > 0) { app.btlaniTime--; }
				else { app.btl_pha = 5; }
				break;
			}
		}

		/* 2D */
		que_tbl_move_chk(app, 1);
		// Enemy HP bars: dam_bar_write_flg is indexed by enemy number (battle index minus
		// btl_ply_max), and while an enemy target is being chosen every living enemy shows its
		// bar.
		for (i = app.btl_ply_max; i < app.btl_chr_max; i++)
		{
			if (app.btl_chr_hp[i] > 0 && (app.dam_bar_write_flg[i - app.btl_ply_max] || app.btl_pha == 7))
			{
				emy_hp_bar_draw(app, i, app.btl_chr_down_x[i], btl_emy_top_y_get(app, i));
			}
		}
		// The target marker is drawn during the action and both target phases.
		if (app.btl_pha == 4 || app.btl_pha == 6 || app.btl_pha == 7)
		{
			tag_sel_draw(app);
		}
		dam_draw(app);
		btl_cock_draw(app);
		if (app.stan_button_draw_time != 0)
		{
			btl_burst_button_draw(app, 818 + screen_ofx, 200);
		}
		// Bit 2 of cptDrw is set on every battle frame; bit 4 is set only while the skill or item
		// list (phase 3) is open and cleared otherwise, so cock_disp sees the current list state.
		app.cptDrw |= 2;
		if (app.btl_pha == 3) { app.cptDrw |= 4; }
		else { app.cptDrw &= ~4; }
		cock_disp(app);
		btl_moji_disp(app);
		if (app.btl_pha == KEY_DIR_26)
		{
			btl_chart_draw(app);
		}
	}

	//-------------------------------------------------
	//	次の行動キャラの番 (btl_act_que_tbl[0])
	//-------------------------------------------------
	void btl_turn_start(GameLib app)
	{
		int idx = app.btl_act_que_tbl[0];
		int i;

		// btl_data_ini runs before anything else of the new turn, so it starts from cleared
		// per-action data.
		btl_data_ini(app);
		// btl_com_ctrl ignores input for these 3 frames, so a key still down from the last turn is
		// not taken as a command.
		app.command_ini_wait_time = 3;

		// イベント戦の条件 (番が来た)
		if (btl_wait_jyoken_chk(app, 1) != 0)
		{
			// Mode 1 is checked before any status ticks; a nonzero result ends the battle at once
			// through phase 47.
			app.btl_end_flg = true;
			app.gamPha = 47;
			return;
		}

		// 状態異常の経過
		for (i = 0; i < btl_stat_cnt_tbl.GetLength(0); i++)
		{
			// Each status bit set on the actor has its counter handled by stat_counter_reset, with
			// the counter number from the same table row; for example bit 0x0100 uses counter 3.
			if ((app.btl_chr_stat[idx] & btl_stat_cnt_tbl[i, 1]) != 0)
			{
				stat_counter_reset(app, idx, btl_stat_cnt_tbl[i, 0], btl_stat_cnt_tbl[i, 1], 0);
			}
		}
		// Bit 1 (guarding) is cleared only here, so a guard lasts until that character's own next
		// turn.
		app.btl_chr_flg[idx] &= ~1;		// 防御を解く

		// A finished charge comes first, ahead of the immobility check: the skill and target
		// stored by btl_skl_charge_set and btl_emy_brain_set are fired with a 12-frame wait.
		if ((app.btl_chr_flg[idx] & 4) != 0 && (app.btl_chr_flg2[idx] & BTL_CHARGE_FLG2) != 0)
		{
			/* 溜め終わり: 溜めた相手にスキルを出す */
			btl_skl_set(app, app.btl_chr_skill[idx], 2, app.btl_chr_skill_tag[idx], 12);
		}
		else if ((app.btl_chr_stat[idx] & BTL_STAT_NON_ACT) != 0)
		{
			/* 動けない */
			string name = (idx < app.btl_ply_max) ? get_chr_name(app, app.scr_hensu[269 + idx]) : emy_name_get(app, idx);
			// Party members are named through their character number; enemies through
			// emy_name_get.
			if (japan) { btl_msg_log_set(app, name, "は動けない", KEY_DIR_8); }
			else { btl_msg_log_set(app, name, " cannot move!", KEY_DIR_8); }
			// Phase 8 falls into the default case of pha_btl, which counts btlaniTime down and
			// then goes to phase 5, so the actor loses the turn after the message time.
			app.btlaniTime = KEY_DIR_8;
			app.btl_pha = 8;
		}
		else if (idx < app.btl_ply_max)
		{
			// A party member gets no command input under auto play, with status bit 0x2000 (the
			// bit btl_emy_brain_set treats as confusion) or in berserker mode; auto_brain_set
			// chooses instead.
			if (app.btl_auto_flg || (app.btl_chr_stat[idx] & 0x2000) != 0 || app.trans_berserker_mode)
			{
				/* オート・混乱・暴走 */
				auto_brain_set(app, idx);
				// auto_brain_set may already have started the action (4) or ended it (5); any
				// other phase it leaves is forced to 5 so the turn cannot stay in command input.
				if (app.btl_pha != 4 && app.btl_pha != 5) { app.btl_pha = 5; }
			}
			else
			{
				app.btl_pha = 2;
				app.not_flip_cnt = 1;
			}
		}
		else
		{
			// Enemy actors choose and start their action in btl_emy_brain_set.
			btl_emy_brain_set(app, idx);
		}
	}

	//-------------------------------------------------
	//	コマンド入力
	//-------------------------------------------------
	void btl_com_ctrl(GameLib app)
	{
		int i, n;
		int sel = -1;
		int idx = app.btl_act_que_tbl[0];

		if (app.command_ini_wait_time > 0)
		{
			// Counts down the 3 frames set in btl_turn_start.
			app.command_ini_wait_time--;
			return;
		}
		if (app.trans_action_time > 0)
		{
			// trans_action_time is set to 10 by btl_trans_chg, so input waits while the change
			// motion starts.
			app.trans_action_time--;
			return;
		}
		// 戻る (サブコマンドから)
		if ((app.joyTrg & _KEY_DIR_SOFT1) != 0 && app.btl_com_pha != 0)
		{
			// Back only works from the sub row; the main row has nothing to return to.
			snd_req_sub(app, KEY_DIR_3, 1);
			btl_com_pha_reset(app);
			return;
		}
		// The main row has 5 commands, the sub row 4; b_key_tbl[btl_com_pha][i] is the joyTrg bit
		// for command i, and the lowest pressed index wins.
		n = (app.btl_com_pha == 0) ? 5 : 4;
		for (i = 0; i < n; i++)
		{
			if ((app.joyTrg & (1L << b_key_tbl[app.btl_com_pha][i])) != 0)
			{
				sel = i;
				break;
			}
		}
		if (sel == -1)
		{
			// While any joyCnt bit in 0xC9 is held, sel_ctrl moves the cursor; the sound only
			// plays when the cursor really moved.
			if ((app.joyCnt & 0xC9) != 0)
			{
				i = app.selBtl;
				app.selBtl = app.selBtlBk = sel_ctrl(app);
				if (i != app.selBtl) { snd_req_sub(app, KEY_DIR_1, 1); }
			}
			else if ((app.joyTrg & _KEY_DIR_SELECT) != 0)
			{
				// The confirm key picks whatever the cursor is on.
				sel = app.selBtl;
			}
		}
		if (sel == -1) { return; }

		app.selBtl = app.selBtlBk = sel;
		if (app.btl_com_pha == 0)
		{
			switch (sel)
			{
			case 0:		/* 攻撃 */
				snd_req_sub(app, 14, 1);
				// btl_com_dat is what btl_tag_decide and btl_act_ctrl switch on later.
				app.btl_com_dat = 1;
				app.skillIdxSta = 0;
				// The first argument of fast_tag_set_sub picks the side (1 enemies, 0 allies),
				// matching phase 7 or 6 set next.
				fast_tag_set_sub(app, 1, 0, 0);
				app.btl_pha = 7;
				app.sftKeyChg = 3;		// 「戻る」: 戻るキーで一つ前へ
				break;
			case 1:		/* システムメニュー */
				snd_req_sub(app, 14, 1);
				app.btl_jump = 1;
				// A nonzero mnuFlg makes pha_btl call menu_ctrl instead of the battle phases until
				// the menu clears it.
				app.mnuFlg = KEY_DIR_20 | KEY_DIR_4;
				app.selMnu = 8;
				app.sftKeyChg2 = 0;
				app.player_max = (sbyte)player_num_get(app);
				menu_sys_init(app);
				break;
			case 2:		/* スキル・アイテム・チェンジ・防御 */
				snd_req_sub(app, 14, 1);
				app.btl_com_pha = 1;
				app.selBtl = app.selBtlBk = 0;
				sel_ctrl_sub_init(app, 2, 0, 4, 2, 1);
				app.not_flip_cnt = 1;
				break;
			case 3:		/* オート */
				// When the tactics lock is set the auto command does nothing and plays no sound.
				if (app.scr_btl_sakusen_lock == 0)
				{
					snd_req_sub(app, 14, 1);
					app.btl_auto_flg = app.btl_auto_flg_keep = true;
					auto_brain_set(app, idx);
					if (app.btl_pha != 4 && app.btl_pha != 5) { app.btl_pha = 5; }
				}
				break;
			case 4:		/* 逃げる */
				// Escape is only offered when btl_esc_flg is set; btl_escape_set is called now and
				// again every frame in phase 4 by btl_act_ctrl.
				if (app.btl_esc_flg)
				{
					snd_req_sub(app, 14, 1);
					app.btl_com_dat = 4;
					app.skillIdxSta = 0;
					app.btl_pha = 4;
					btl_escape_set(app);
				}
				break;
			}
		}
		else
		{
			switch (sel)
			{
			case 0:		/* スキル */
				// With bit 33554432 of btl_chr_flg2 set, the skill command is refused with the
				// error sound and the menu stays open.
				if ((app.btl_chr_flg2[idx] & 33554432) != 0)
				{
					snd_req_sub(app, KEY_DIR_1, 1);
					break;
				}
				snd_req_sub(app, 14, 1);
				app.btl_com_dat = 2;
				app.show_chr = (sbyte)idx;
				// The list kind is 4 while the character is changed (bit 65536, set by
				// btl_trans_chg) and 6 otherwise; btl_bcombo_set uses kind 5 for burst skills.
				use_skill_list_set(app, -1, app.scr_hensu[269 + idx], (app.btl_chr_flg3[idx] & 65536) != 0 ? 4 : 6);
				btl_list_open(app, 88);
				break;
			case 1:		/* アイテム */
				snd_req_sub(app, 14, 1);
				app.btl_com_dat = 3;
				// The count is cleared first because btl_item_list_set fills the list from there.
				app.have_item_list_max = 0;
				btl_item_list_set(app, 70, 1, 27);
				btl_list_open(app, 100);
				break;
			case 2:		/* チェンジ (トランス) */
				// Change needs scr_hensu[KEY_DIR_8] of at least 95 and can be done once per turn:
				// trans_chg_flg stays set until btl_turn_end.
				if (app.scr_hensu[KEY_DIR_8] >= 95 && !app.trans_chg_flg)
				{
					snd_req_sub(app, 14, 1);
					btl_trans_chg(app, idx);
				}
				break;
			case 3:		/* 防御 */
				snd_req_sub(app, 14, 1);
				// btl_pha is not changed here; what happens next is up to btl_guard_act_set and
				// the data stored by semi_auto_dat_set.
				btl_guard_set(app, idx);
				break;
			}
		}
	}

	// トランスの切り替え (モデルの部品を _g に替える / 戻す)。このターンはもう一度はできない
	void btl_trans_chg(GameLib app, int idx)
	{
		int chr = app.scr_hensu[269 + idx];

		// The old parts are always reset first, so either way of the toggle starts from a clean
		// model.
		cha_btl_trans_obj_reset(app, chr);
		// Bit 65536 of btl_chr_flg3 is the changed state; motion_chg_chk and the skill list read
		// the same bit.
		if ((app.btl_chr_flg3[idx] & 65536) == 0)
		{
			app.btl_chr_flg3[idx] |= 65536;
			cha_btl_trans_obj_set(app, chr, 1);
			if (japan) { btl_msg_log_set(app, get_chr_name(app, chr), "はチェンジした！", KEY_DIR_8); }
			else { btl_msg_log_set(app, get_chr_name(app, chr), " changed!", KEY_DIR_8); }
		}
		else
		{
			app.btl_chr_flg3[idx] &= ~65536;
			cha_btl_trans_obj_set(app, chr, 0);
			if (japan) { btl_msg_log_set(app, get_chr_name(app, chr), "は元に戻った", KEY_DIR_8); }
			else { btl_msg_log_set(app, get_chr_name(app, chr), " changed back.", KEY_DIR_8); }
		}
		// The new parts are given the character's current color and alpha, or they would show with
		// their own.
		g3d_col_set_chr(app, idx, app.btl_chr_col[idx, 0], app.btl_chr_col[idx, 1], app.btl_chr_col[idx, 2], app.btl_chr_alpha_now[idx], 0);
		// The idle is queued with mode 2, so it starts only after any one-shot motion on the model
		// has finished.
		btl_animation_req(chr, motion_chg_chk(app, idx, 1), 0.1f, 2);
		app.trans_chg_flg = true;
		app.trans_action_time = 10;
		// Returns the menu to the main row; the character's turn is not used up by the change.
		btl_com_pha_reset(app);
	}

	// 防御 (auto_brain_set の行動 6 と同じ)
	void btl_guard_set(GameLib app, int idx)
	{
		int chr = app.scr_hensu[269 + idx];

		btl_guard_act_set(app, idx, chr);
		if (japan) { btl_msg_log_set(app, get_chr_name(app, chr), "は身を守っている", KEY_DIR_8); }
		else { btl_msg_log_set(app, get_chr_name(app, chr), " is guarding.", KEY_DIR_8); }
		// Action 6 is recorded for semi-auto play, the same number auto_brain_set uses for
		// guarding.
		semi_auto_dat_set(app, idx, 6, 0);
	}

	// 一覧を開く: 2列 3行のドラッグ一覧 (描くのは btl_skill_item_menu)、カーソルは一覧の中
	void btl_list_open(GameLib app, int cell_ht)
	{
		// Index and scroll start both go back to the first cell; drag_button_init gets cell width
		// 376, the given cell height, the entry count and a 3-row by 2-column grid.
		app.itemIdx = app.itemIdxSta = 0;
		app.selSys = 1;
		app.selGrp = 0;
		drag_button_init(0, 1, 376, cell_ht, app.have_item_list_max, 3, 2, app.itemIdxSta);
		app.not_flip_cnt = 1;
		app.sftKeyChg = 3;
		// The list itself is drawn by btl_skill_item_menu while phase 3 lasts.
		app.btl_pha = 3;
	}

	//-------------------------------------------------
	//	スキル・アイテム一覧の入力 (btl_skill_item_menu が描く)
	//-------------------------------------------------
	void btl_list_ctrl(GameLib app)
	{
		int s, tag_type;
		int idx = app.btl_act_que_tbl[0];

		if ((app.joyTrg & _KEY_DIR_SOFT1) != 0)
		{
			snd_req_sub(app, KEY_DIR_3, 1);
			// Back returns to phase 2 without touching btl_com_pha, so the sub row is still shown.
			app.btl_pha = 2;
			return;
		}
		// With an empty list only back is handled.
		if (app.have_item_list_max <= 0) { return; }

		// タッチ (選択中のマスのタップで決定キー) とキー
		app.itemIdx = item_list_ctrl(app, app.itemIdx, app.itemIdxSta, 0, 6, 0);
		// Without the confirm key only the cursor and drag scroll are updated.
		if ((app.joyTrg & _KEY_DIR_SELECT) == 0)
		{
			item_csr_ctrl(app, 3, app.have_item_list_max, 2);
			drag_button_idx_chk(0, app.itemIdxSta);
			return;
		}

		app.area_check = 0;
		if (app.btl_com_dat == 2)
		{
			s = app.have_item_list[app.itemIdx];
			// A skill is refused when skill_use_chk reports it unusable at the current SP, or when
			// its effect column 8 is 117 in a battle that cannot be escaped.
			if (skill_use_chk(app, app.scr_hensu[269 + idx], s, app.btl_chr_sp_write[idx], 1) != 0 ||
				(skill_data_tbl[s][8] == 117 && !app.btl_esc_flg))
			{
				snd_req_sub(app, KEY_DIR_1, 1);
				return;
			}
			snd_req_sub(app, 14, 1);
			app.skillIdxSta = (short)s;
			app.k_skl_idx = s;
			tag_type = skill_data_tbl[s][3];
			// 回復・補助は味方から、攻撃は敵から選ぶ
			if (skill_data_tbl[s][2] == 9 || skill_data_tbl[s][2] == 10)
			{
				fast_tag_set_sub(app, 0, 0, tag_type);
				app.btl_pha = 6;
			}
			else
			{
				fast_tag_set_sub(app, 1, 0, tag_type);
				app.btl_pha = 7;
			}
		}
		else
		{
			s = app.have_item_list[app.itemIdx];
			// 全員元気なら蘇生薬 (種類 25) は使えない
			if (item_dat_tbl[s][2] == 25 && living_chr_get(app, 0) == app.btl_ply_max)
			{
				snd_req_sub(app, KEY_DIR_1, 1);
				return;
			}
			snd_req_sub(app, 14, 1);
			// For items skillIdxSta takes the effect number from column 4 of item_effect_no_tbl
			// and the target type from column 1; items of kind 27 target enemies, all others
			// allies.
			app.skillIdxSta = (short)item_effect_no_tbl[s][4];
			tag_type = item_effect_no_tbl[s][1];
			if (item_dat_tbl[s][2] == 27)
			{
				fast_tag_set_sub(app, 1, 0, tag_type);
				app.btl_pha = 7;
			}
			else
			{
				fast_tag_set_sub(app, 0, 0, tag_type);
				app.btl_pha = 6;
			}
		}
	}

	//-------------------------------------------------
	//	対象選択 (6: 味方 selUse=キャラ番号, 7: 敵 selUse=敵番号)
	//-------------------------------------------------
	void btl_tag_ctrl(GameLib app)
	{
		int i, j, n;
		int sel = -1;

		if ((app.joyTrg & _KEY_DIR_SOFT1) != 0)
		{
			snd_req_sub(app, KEY_DIR_3, 1);
			// Markers and the target table are cleared, so a later choice starts fresh.
			btl_chr_icade_reset(app);
			btl_target_reset(app);
			// Skills and items go back to the list (3), an attack goes back to the command row
			// (2); sftKeyChg is cleared only in the latter case.
			app.btl_pha = (sbyte)((app.btl_com_dat == 2 || app.btl_com_dat == 3) ? 3 : 2);
			if (app.btl_pha == 2) { app.sftKeyChg = 0; }
			return;
		}
		if (app.btl_pha == 7)
		{
			// 敵パネルのタッチ
			for (i = 0; i < 4; i++)
			{
				// The four enemy panels are touch keys KEY_DIR_0 to KEY_DIR_0 + 3; groups 87 and
				// 94 use the b_chk_area2 layout instead of b_chk_area.
				if ((app.joyTrg & (1L << (KEY_DIR_0 + i))) != 0)
				{
					if (app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94) { j = area_emy_idx_get(app, b_chk_area2[i]); }
					else { j = area_emy_idx_get(app, b_chk_area[i]); }
					// 一体だけの大きい敵は全面で1つのキー
					if ((app.btl_chr_flg2[app.btl_ply_max] & 67108864) != 0) { j = app.btl_ply_max; }
					// A touch counts only when it maps to a living enemy; sel holds the enemy
					// number, not the battle index, and only the first pressed panel is looked at.
					if (j >= app.btl_ply_max && j < app.btl_chr_max && app.btl_chr_hp[j] > 0) { sel = j - app.btl_ply_max; }
					break;
				}
			}
			n = app.btl_chr_max - app.btl_ply_max;
			if (sel == -1 && (app.joyCnt & 0xC9) != 0)
			{
				// 左右上下で生きている次の敵へ
				int add = ((app.joyCnt & 0x41) != 0) ? -1 : 1;
				j = app.selUse;
				for (i = 0; i < n; i++)
				{
					j = (j + add + n) % n;
					if (app.btl_chr_hp[j + app.btl_ply_max] > 0) { break; }
				}
				if (j != app.selUse)
				{
					snd_req_sub(app, KEY_DIR_1, 1);
					app.selUse = (short)j;
				}
			}
		}
		else
		{
			// 味方のステータス枠のタッチ
			for (i = 0; i < app.btl_ply_max; i++)
			{
				if ((app.joyTrg & (1L << (KEY_DIR_4 + i))) != 0)
				{
					sel = i;
					break;
				}
			}
			n = app.btl_ply_max;
			if (sel == -1 && (app.joyCnt & 0xC0) != 0)
			{
				// The ally cursor wraps through all party slots without looking at HP.
				int add = ((app.joyCnt & 0x40) != 0) ? -1 : 1;
				j = (app.selUse + add + n) % n;
				snd_req_sub(app, KEY_DIR_1, 1);
				app.selUse = (short)j;
			}
		}
		// Touching a target that is not selected only moves the cursor; touching the selected one
		// confirms it.
		if (sel != -1)
		{
			if (sel != app.selUse)
			{
				snd_req_sub(app, KEY_DIR_1, 1);
				app.selUse = (short)sel;
				return;
			}
			btl_tag_decide(app);
		}
		else if ((app.joyTrg & _KEY_DIR_SELECT) != 0)
		{
			btl_tag_decide(app);
		}
	}

	// 対象決定: 行動を組み立てて btl_pha 4 へ
	void btl_tag_decide(GameLib app)
	{
		int idx = app.btl_act_que_tbl[0];
		// For enemies the enemy number is turned back into a battle index by adding btl_ply_max.
		int tag = (app.btl_pha == 7) ? app.selUse + app.btl_ply_max : app.selUse;
		int i_idx = app.itemIdx;

		snd_req_sub(app, 14, 1);
		btl_chr_icade_reset(app);
		app.sftKeyChg = 0;
		switch (app.btl_com_dat)
		{
		case 1:		/* 攻撃 */
			btl_attack_dat_set(app);
			// nor_atk_tag_set returns the target actually attacked, which is kept in
			// Attack_Target.
			app.Attack_Target = (short)nor_atk_tag_set(app, idx, tag);
			semi_auto_dat_set(app, idx, 0, tag);
			break;
		case 2:		/* スキル */
			// Skills are set up from the list index and then moved to phase 4 by btl_skl_set with
			// a 12-frame wait.
			btl_skill_use_dat_set(app, i_idx, tag);
			btl_skl_set(app, app.skillIdxSta, 2, tag, 12);
			semi_auto_dat_set(app, idx, 1, app.skillIdxSta);
			break;
		case 3:		/* アイテム */
			// btlaniTime is set before btl_item_use_dat_set, which takes the list index and
			// target.
			app.btlaniTime = 10;
			btl_item_use_dat_set(app, i_idx, 1, tag);
			semi_auto_dat_set(app, idx, 5, app.have_item_list[i_idx]);
			break;
		}
		app.not_flip_cnt = 1;
	}

	//-------------------------------------------------
	//	敵の行動決め
	//-------------------------------------------------
	void btl_emy_brain_set(GameLib app, int idx)
	{
		// e is the enemy number used for the enemy-only tables.
		int e = idx - app.btl_ply_max;
		int i, j, k, s, cnt, tag;
		int[] skl = new int[5];

		// 狙うキャラ: btl_mst_tag_thk % で一番弱っている味方、それ以外は生きている誰か
		k = hp_down_chr_get(app, 100, -1);
		// hp_down_chr_get returns -1 or a party member; with chance btl_mst_tag_thk[e] in 100 that
		// member is the target, otherwise target_reset starts from a random party slot. For
		// example with 30, a roll of 0 to 29 picks the weakest.
		tag = (k != -1 && srnd(app) % 100 < app.btl_mst_tag_thk[e]) ? k : target_reset(app, srnd(app) % app.btl_ply_max, 1);

		// スキル: 最初の番は覚えている先頭の技、あとは 3回に1回
		cnt = 0;
		// Only skill numbers within skill_data_tbl are kept, in slot order, so skl[0] is the first
		// valid one.
		for (i = 0; i < 5; i++)
		{
			if (app.btl_emy_skill[e][i] >= 0 && app.btl_emy_skill[e][i] < skill_data_tbl.Length)
			{
				skl[cnt++] = app.btl_emy_skill[e][i];
			}
		}
		s = -1;
		// A confused enemy (0x2000) never uses a skill and does not use up its first-turn skill
		// either.
		if (cnt > 0 && (app.btl_chr_stat[idx] & 0x2000) == 0)
		{
			// The first turn with any skill uses skl[0]; later turns roll one in 3 for a random
			// skill. The flag is set even when the roll fails.
			if (app.skill_fore_use_flg[e] == 0) { s = skl[0]; }
			else if (srnd(app) % 3 == 0) { s = skl[srnd(app) % cnt]; }
			app.skill_fore_use_flg[e] = 1;
		}

		if (s >= 0)
		{
			app.btl_chr_skill[idx] = (short)s;
			// 回復・補助は自分の側へ
			if (skill_data_tbl[s][2] == 9 || skill_data_tbl[s][2] == 10)
			{
				j = idx;
				k = 0x7fffffff;
				for (i = app.btl_ply_max; i < app.btl_chr_max; i++)
				{
					if (app.btl_chr_hp[i] > 0 && app.btl_chr_hp[i] * 100 / app.btl_chr_hp_max[i] < k)
					{
						k = app.btl_chr_hp[i] * 100 / app.btl_chr_hp_max[i];
						j = i;
					}
				}
				tag = j;
			}
			app.btl_chr_skill_tag[idx] = (sbyte)tag;
			btl_skl_set(app, s, 2, tag, 12);
			app.btl_moji_flg |= 2048;
			btl_emy_animation_req(e, 4, 0.1f, 1);
			// The message is built from the enemy's name and the skill name of the current
			// language.
			btl_msg_log_set(app, emy_name_get(app, idx), japan ? "の" + skill_name_tbl[s] : ": " + e_skill_name_tbl[s], KEY_DIR_8);
			app.btl_skl_msg_flg = true;
		}
		else
		{
			/* 通常攻撃 */
			app.btl_com_dat = 1;
			// The normal attack sets its own data and enters phase 4 directly, with an 8-frame
			// btlaniTime.
			app.btl_effect = 20;
			app.skillIdxSta = 0;
			app.btlaniTime = 8;
			app.atk_btl_wait = 5;
			if ((app.btl_chr_stat[idx] & 0x2000) != 0) { tag = konran_skl_tag_chk(app, idx, tag, 0); }	// 混乱
			app.Attack_Target = (short)nor_atk_tag_set(app, idx, tag);
			app.btl_pha = 4;
		}
	}

	//-------------------------------------------------
	//	行動中 (btl_pha 4)
	//-------------------------------------------------
	void btl_act_ctrl(GameLib app)
	{
		int i, t;
		int idx = app.btl_act_que_tbl[0];

		switch (app.btl_com_dat)
		{
		case 1:		/* 攻撃 (反撃・追撃も) */
			// The attack sound flag is only set for party members.
			if (idx < app.btl_ply_max) { btl_atk_snd_flg_set(app, idx); }
			if ((app.other_flg & 8) != 0)
			{
				// 反撃: 打つのは Attack_Target、受けるのは行動中のキャラ (btl_efe_draw が入れ替える)
				btl_efe_draw(app, idx);
			}
			else
			{
				for (i = 0; i < app.tag_set_idx_max; i++)
				{
					t = app.btl_tag_set_tbl[i];
					if (t != -1) { btl_efe_draw(app, t); }
				}
				// With an empty target table nothing is drawn, so the action goes straight to
				// phase 32; otherwise it stays in phase 4 and calls btl_efe_draw for every target
				// each frame.
				if (app.tag_set_idx_max == 0) { app.btl_pha = 32; }
			}
			if (app.btlaniTime > 0) { app.btlaniTime--; }
			break;
		case 2:		/* スキル */
		case 9:		/* バースト */
			// Only a normal skill whose column 4 is not 10 needs a charge, and only if the actor
			// is not already charging; bursts (9) never charge.
			if (app.btl_com_dat == 2 && skill_data_tbl[app.skillIdxSta][4] - 10 != 0 &&
				(app.btl_chr_flg2[idx] & BTL_CHARGE_FLG2) == 0)
			{
				// btl_skl_charge_set ends the action, so the skill itself fires later from
				// btl_turn_start.
				btl_skl_charge_set(app);
				break;
			}
			// Counts down the wait given to btl_skl_set (12 or 6 frames), then runs the skill once
			// and waits for its numbers in phase 32.
			if (app.btlaniTime > 0)
			{
				app.btlaniTime--;
				break;
			}
			btl_skl_exe(app);
			app.btl_pha = 32;
			break;
		case 3:		/* アイテム */
			if (app.btlaniTime > 0) { app.btlaniTime--; }
			for (i = 0; i < app.tag_set_idx_max; i++)
			{
				t = app.btl_tag_set_tbl[i];
				if (t != -1) { btl_efe_draw(app, t); }
			}
			if (app.tag_set_idx_max == 0) { app.btl_pha = 32; }
			break;
		case 4:		/* 逃げる */
			// Escape is handled again every frame while in phase 4.
			btl_escape_set(app);
			break;
		default:
			app.btl_pha = 32;
			break;
		}
	}

	// 溜め始め: 次の番まで溜める (ゲージは技の溜め時間の位置から)
	void btl_skl_charge_set(GameLib app)
	{
		int idx = app.btl_act_que_tbl[0];
		int wait;
		string name;

		app.btl_chr_flg[idx] |= 4;
		app.btl_chr_flg2[idx] |= BTL_CHARGE_FLG2;
		app.btl_chr_skill[idx] = (short)app.skillIdxSta;
		// The gauge count is (column 4 - 10) tenths of the full value btl_act_stn_time * 20 that
		// btl_turn_end gives. With column 4 at 13 and btl_act_stn_time 5: 3 * 100 / 10 = 30,
		// against a full 100.
		wait = (skill_data_tbl[app.skillIdxSta][4] - 10) * (app.btl_act_stn_time * 20) / 10;
		// A column 4 below 10 would give a negative count, so it is held at 0.
		if (wait < 0) { wait = 0; }
		app.btl_act_que_time_cnt[idx] = wait;
		name = (idx < app.btl_ply_max) ? get_chr_name(app, app.scr_hensu[269 + idx]) : emy_name_get(app, idx);
		if (japan) { btl_msg_log_set(app, name, "は力を溜めている", KEY_DIR_8); }
		else { btl_msg_log_set(app, name, " is charging up.", KEY_DIR_8); }
		if (idx < app.btl_ply_max)
		{
			btl_animation_req(app.scr_hensu[269 + idx], KEY_DIR_0, 0.1f, 2);
		}
		// Mode 1 ends the action now; btl_turn_end then leaves the gauge count alone because bit 4
		// is set.
		btl_act_end(app, 1);
	}

	//-------------------------------------------------
	//	スキルの実行 (対象は btl_tag_set_tbl)
	//-------------------------------------------------
	void btl_skl_exe(GameLib app)
	{
		int idx = app.btl_act_que_tbl[0];
		int s = app.skillIdxSta;
		int kind = skill_data_tbl[s][2];
		int i, h, t, wait, dam, sp, hits, mnd, dly;
		int obj;

		app.btl_moji_flg |= 2048;
		// Sets the skill effect number here as well, since a charged skill reaches this point
		// without going through btl_skl_set again.
		app.btl_effect = 24;
		/* ＳＰ (バーストは使わない) */
		if (app.btl_com_dat == 2)
		{
			// Party members pay what ace_shouhi_sp_get returns, enemies the table cost; SP never
			// goes below 0.
			if (idx < app.btl_ply_max) { sp = ace_shouhi_sp_get(app, idx, skill_data_tbl[s][0], s); }
			else { sp = skill_data_tbl[s][0]; }
			app.btl_chr_sp[idx] -= sp;
			if (app.btl_chr_sp[idx] < 0) { app.btl_chr_sp[idx] = 0; }
			app.btl_chr_sp_write[idx] = app.btl_chr_sp[idx];
			if (idx < app.btl_ply_max)
			{
				// The party member's SP is also written to scr_hensu[410 + character number].
				app.scr_hensu[410 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_sp[idx];
			}
			if (idx < app.btl_ply_max)
			{
				if (japan) { btl_msg_log_set(app, skill_name_tbl[s], string.Empty, KEY_DIR_8); }
				else { btl_msg_log_set(app, e_skill_name_tbl[s], string.Empty, KEY_DIR_8); }
				app.btl_skl_msg_flg = true;
			}
		}
		/* 使うモーション (溜めの待ちパーティクルは消す) */
		if (idx < app.btl_ply_max)
		{
			obj = app.scr_hensu[269 + idx];
			// The particle object kept for the charging character is destroyed and the resource
			// unload flag is raised.
			if (app.btl_efe_obj_id[obj] != null)
			{
				UnityEngine.Object.Destroy(app.btl_efe_obj_id[obj]);
				app.btl_efe_obj_id[obj] = null;
				GSYS.res_unload_req_flg = 1;
			}
			// Party users play motion 8 for heal and support skills and 7 for the rest; enemies
			// play their motion 3.
			btl_animation_req(obj, (kind == 9 || kind == 10) ? 8 : 7, 0.05f, 1);
		}
		else
		{
			btl_emy_animation_req(idx - app.btl_ply_max, 3, 0.05f, 1);
		}
		// When the main target is already down it is replaced by another on the same side, except
		// for revive skills (effect 20) and heals (kind 9), which may aim at the fallen.
		if (app.btl_chr_hp[app.Attack_Target] <= 0 && skill_data_tbl[s][8] != 20 && kind != 9)
		{
			// 対象が倒れていたら同じ側の別の相手へ
			t = target_reset(app, app.Attack_Target, 0);
			btl_target_reset(app);
			skl_target_set(app, t, skill_data_tbl[s][3]);
			app.Attack_Target = (short)t;
		}

		// The hit count depends on the skill and the user's current HP and SP.
		hits = skl_atk_num_get(app, s, app.btl_chr_hp_write[idx], app.btl_chr_sp_write[idx], 0);
		// Heals are computed from both mind values added together.
		mnd = app.btl_chr_mnd[idx] + app.btl_chr_mnd2[idx];
		app.dam_draw_position = 0;
		// keep_atk_wait is the base delay added to every number and effect.
		dly = app.keep_atk_wait;
		for (i = 0; i < app.tag_set_idx_max; i++)
		{
			t = app.btl_tag_set_tbl[i];
			if (t == -1) { continue; }
			if (kind == 9)
			{
				/* 回復・蘇生 */
				wait = skill_draw_dam_wait_get(app, s, 0, 1) + dly;
				skl_ran_efe_req(app, wait, t, 0, 1);
				if (app.btl_chr_hp[t] <= 0)
				{
					// Only downed targets can be revived, only by effect 20, and not while bit
					// 65536 of their btl_chr_flg3 is set; living targets are healed unless the
					// skill is a revive.
					if (skill_data_tbl[s][8] == 20 && (app.btl_chr_flg3[t] & 65536) == 0)
					{
						revival_set(app, t, skill_data_tbl[s][7]);
					}
				}
				else if (skill_data_tbl[s][8] != 20)
				{
					dam = heel_hp_damage_get(app, mnd, s, t);
					dam_draw_req(app, t, dam, 0, 14, wait);
				}
			}
			else if (kind == 10)
			{
				/* 補助 (能力を上げる) */
				wait = skill_draw_dam_wait_get(app, s, 0, 1) + dly;
				skl_ran_efe_req(app, wait, t, 0, 1);
				if (app.btl_chr_hp[t] > 0)
				{
					// 効果 4-7 はその能力 (para_all_up_set と同じ並び)、それ以外は4つとも上げる
					if (skill_data_tbl[s][8] >= 4 && skill_data_tbl[s][8] <= 7)
					{
						h = skill_data_tbl[s][8] - 4;
						para_chg_dat_set(app, t, skill_data_tbl[s][11], wait, h, 5, 8, btl_para_up_ico_tbl[h], KEY_DIR_ANA_ALL, 1);
					}
					else
					{
						para_all_up_set(app, t, skill_data_tbl[s][11], wait);
					}
				}
			}
			else
			{
				/* 攻撃 */
				for (h = 0; h < hits; h++)
				{
					// The hit loop stops once the target's HP is no longer positive.
					if (app.btl_chr_hp[t] <= 0) { break; }
					// Each hit is 5 frames later than the one before; with 3 hits the waits get 0,
					// 5 and 10 added to the skill's own wait and the base delay.
					wait = skill_draw_dam_wait_get(app, s, h, hits) + dly + h * 5;
					skl_ran_efe_req(app, wait, t, h, hits);
					app.attack_hit_flg = true;
					if (kind == 3)
					{
						dam = btl_damage_get(app, idx, t, 0);
						// Kind 3 uses damage mode 0 scaled by column 7 as a percent: 200 at 150
						// gives 300.
						dam = dam * skill_data_tbl[s][7] / 100;
					}
					else
					{
						dam = btl_damage_get(app, idx, t, 1);
					}
					dam = dam_draw_req_sub(app, t, dam, wait, 20);
					dam_sound_req(app, s, h, wait);
					if (non_death_chk(app, t) == 0)
					{
						// dam_keep_tbl adds up the negated amounts returned by dam_draw_req_sub;
						// once that total reaches the target's HP, each hit also counts in
						// over_kill_num. Targets for which non_death_chk is nonzero are left out.
						app.dam_keep_tbl[t] += dam * -1;
						if (app.btl_chr_hp[t] <= app.dam_keep_tbl[t]) { app.over_kill_num[t]++; }
					}
					// Only hits with a nonzero amount add to the combo.
					if (dam != 0) { skl_combo_num_add(app, idx); }
					app.dam_draw_position++;
					// dam_draw_position cycles 0 to 6 so numbers of one action are spread over
					// seven places.
					if (app.dam_draw_position >= 7) { app.dam_draw_position = 0; }
				}
				/* 状態の効果 */
				if (app.btl_chr_def[t] != -1)
				{
					wait = 7 + dly;
					// 眠り・混乱は逃げられる戦闘か味方にだけ、能力下げはいつでも (アイテムの技と同じ)
					if (app.btl_esc_flg || t < app.btl_ply_max)
					{
						if (skill_data_tbl[s][8] == 9 || skill_data_tbl[s][8] == 13)
						{
							kyoutuu_stat_set(app, t, skill_data_tbl[s][8], 0, skill_data_tbl[s][11], wait, 0);
						}
					}
					if (skill_data_tbl[s][8] == 5 || skill_data_tbl[s][8] == 7)
					{
						// Effects 5 and 7 lower that stat by column 11 on any target.
						kyoutuu_stat_set(app, t, skill_data_tbl[s][8], skill_data_tbl[s][11] * -1, 0, wait, 0);
					}
					if (skill_data_tbl[s][9] == 6)
					{
						// A column 9 of 6 also lowers stat 6 by column 12, 7 frames after the
						// other effects.
						kyoutuu_stat_set(app, t, 6, skill_data_tbl[s][12] * -1, 0, wait + 7, 0);
					}
				}
				/* 吸収 */
				if (skill_data_tbl[s][8] == KEY_DIR_11)
				{
					// The absorbed total is shown negated, 10 frames after the base delay.
					stat_chg_draw(app, t, app.dam_keep_tbl[t] * -1, dly + 10);
				}
			}
			chr_non_draw_req(app, s, t);
		}
		// ref_dam_set is called once for the user after all targets.
		ref_dam_set(app, idx);
		// Cleared so phase 32 does not wait on the skill's start delay.
		app.btlaniTime = 0;
	}

	// バーストの1回分 (バースト技の一覧から順に、スキルを当てた相手へ)
	void btl_bcombo_set(GameLib app)
	{
		int idx = app.btl_act_que_tbl[0];
		int s, tag;

		// Kind 5 fills have_item_list with the user's burst skills.
		use_skill_list_set(app, -1, app.scr_hensu[269 + idx], 5);
		if (app.have_item_list_max == 0 || app.bcombo_num_max <= 0)
		{
			// バースト技が無い: 当てたスキルの結果をそのまま反映して終わる
			app.bcombo_ply_flg = false;
			// With no burst skills the action simply ends as if no burst had been chosen.
			btl_act_end(app, 0);
			return;
		}
		// The modulo repeats the list when more bursts are allowed than skills exist: with 2
		// skills, burst index 3 uses entry 1.
		s = app.have_item_list[app.bcombo_num_idx % app.have_item_list_max];
		tag = app.btl_chr_skill_tag[idx];
		// The stored skill target is used while it is a valid, living battle index; otherwise
		// target_reset starts from the first enemy index.
		if (tag < 0 || tag >= app.btl_chr_max || app.btl_chr_hp[tag] <= 0)
		{
			tag = target_reset(app, app.btl_ply_max, 0);
		}
		// Burst skills use command 9, so btl_skl_exe takes no SP, with a 6-frame wait.
		btl_skl_set(app, s, 9, tag, 6);
		if (japan) { btl_msg_log_set(app, "バースト！", skill_name_tbl[s], KEY_DIR_8); }
		else { btl_msg_log_set(app, "Burst! ", e_skill_name_tbl[s], KEY_DIR_8); }
		app.btl_skl_msg_flg = true;
	}

	// スキル s を com (2 スキル, 9 バースト) で tag へ: 対象の表と数字の待ちを決め、wait フレーム後に出す (btl_pha 4)
	void btl_skl_set(GameLib app, int s, int com, int tag, int wait)
	{
		app.skillIdxSta = s;
		app.k_skl_idx = s;
		app.btl_com_dat = (sbyte)com;
		app.btl_effect = 24;
		// The target table is cleared before skl_target_set fills it for this skill's target type.
		btl_target_reset(app);
		skl_target_set(app, tag, skill_data_tbl[s][3]);
		tag_req_wait_set(app, tag);
		app.Attack_Target = (short)tag;
		// The wait is stored in the sbyte btlaniTime; the values passed here are 6 and 12.
		app.btlaniTime = (sbyte)wait;
		app.btl_pha = 4;
	}

	//-------------------------------------------------
	//	行動の表示待ち (btl_pha 32)
	//-------------------------------------------------
	void btl_act_wait(GameLib app)
	{
		int i, idx = app.btl_act_que_tbl[0];

		// The action only ends when no numbers are being drawn, none are waiting to start, and the
		// actor has no move in progress.
		if (app.draw_dam_num_chk) { return; }
		for (i = 0; i < app.dam_req_idx_max; i++)
		{
			// まだ出番を待っている数字
			if (app.req_dam_tbl[i][0] != -1 && app.req_dam_tbl[i][3] != -1) { return; }
		}
		for (i = 0; i < KEY_DIR_18; i++)
		{
			// 攻撃の踏み込みと戻り
			if (app.btl_chr_trans_req[i, 0] == idx) { return; }
		}
		// バースト: 味方のスキルが当たった時 (オート以外)
		if (!app.bcombo_ply_flg && !app.btl_auto_flg && idx < app.btl_ply_max && app.btl_com_dat == 2 &&
			app.btl_chr_hp[idx] > 0 && skl_stan_chk_sub(app) != 0)
		{
			// The burst prompt is shown for 30 frames; while it is nonzero pha_btl only watches
			// for the burst key, and this phase waits.
			app.stan_button_draw_time = 30;
			app.stan_button_ani_time = 4;
			return;
		}
		// Living party members that used a skill or burst get their skill motion reset before the
		// action ends.
		if (idx < app.btl_ply_max && (app.btl_com_dat == 2 || app.btl_com_dat == 9) && app.btl_chr_hp[idx] > 0)
		{
			btl_skl_motion_reset(app);
		}
		btl_act_end(app, 0);
	}

	//-------------------------------------------------
	//	行動終了・ターン終了 (btl_pha 5)
	//-------------------------------------------------
	void btl_turn_end(GameLib app)
	{
		int i;
		int idx = app.btl_act_que_tbl[0];

		/* バースト中: 次の技へ、終わったらまとめて反映 */
		if (app.bcombo_ply_flg)
		{
			// After each burst hit the next one starts while more are allowed and the user is
			// alive.
			app.bcombo_num_idx++;
			if (app.bcombo_num_idx < app.bcombo_num_max && app.btl_chr_hp[idx] > 0)
			{
				btl_bcombo_set(app);
				return;
			}
			// When the combo ends the index is set to the maximum, the results are applied once,
			// and the normal turn end continues in the same frame.
			app.bcombo_num_idx = app.bcombo_num_max;
			btl_act_end(app, 0);
			app.bcombo_ply_flg = false;
		}

		/* 課金で復活 (q_select が btl_chr_flg3 に 128 を立てる) */
		for (i = 0; i < app.btl_ply_max; i++)
		{
			// Bit 128 of btl_chr_flg3 asks for a full restore: the fallen are revived, HP and SP
			// go to their maximum in both the live and display copies, and the values are written
			// back to the scenario variables.
			if ((app.btl_chr_flg3[i] & 128) != 0)
			{
				app.btl_chr_flg3[i] &= ~128;
				if (app.btl_chr_hp[i] <= 0) { revival_set(app, i, 100); }
				app.btl_chr_hp[i] = app.btl_chr_hp_write[i] = app.btl_chr_hp_max[i];
				app.btl_chr_sp[i] = app.btl_chr_sp_write[i] = app.btl_chr_sp_max[i];
				sint_set2(app, app.scr_hensu, 394 + app.scr_hensu[269 + i], 1115 + app.scr_hensu[269 + i], app.btl_chr_hp[i]);
				app.scr_hensu[410 + app.scr_hensu[269 + i]] = (short)app.btl_chr_sp[i];
			}
		}

		// イベント戦の条件 (行動した・倒れた)
		if (btl_wait_jyoken_chk(app, 2) != 0)
		{
			app.act_chr_flg = false;
			app.btl_end_flg = true;
			app.gamPha = 47;
			return;
		}
		// The gauge restarts at full (btl_act_stn_time * 20, so 100 for 5) only for a living actor
		// that is not charging; a charging actor keeps the count set by btl_skl_charge_set.
		if (idx >= 0 && idx < app.btl_chr_max && app.btl_chr_hp[idx] > 0 && (app.btl_chr_flg[idx] & 4) == 0)
		{
			// 行動した人はゲージの最初から
			app.btl_act_que_time_cnt[idx] = app.btl_act_stn_time * 20;
		}
		app.act_chr_flg = false;
		app.trans_chg_flg = false;
		app.trans_action_time = 0;
		// Markers, targets, enemy positions and the queue are reset for the next turn.
		btl_chr_icade_reset(app);
		btl_target_reset(app);
		btl_emy_pos_chg_chk(app);
		que_tbl_reset(app);
		app.btl_com_dat = 0;
		// If the battle is over, btl_end_chk has already changed gamPha, so the phase is not set
		// back to 1.
		if (btl_end_chk(app)) { return; }
		app.btl_pha = 1;
	}

	//-------------------------------------------------
	//	戦闘の終わり判定 (勝ち・全滅・イベントの条件)
	//-------------------------------------------------
	bool btl_end_chk(GameLib app)
	{
		// イベント戦の条件 (倒れた・勝った・負けた)
		if (btl_wait_jyoken_chk(app, 3) != 0)
		{
			app.btl_end_flg = true;
			app.gamPha = 47;
			return true;
		}
		// btl_ply_death counts fallen party members; when all have fallen the game goes to phase
		// 38 with auto play off, the log cleared and the BGM stopped.
		if (app.btl_ply_death >= app.btl_ply_max)
		{
			/* 全滅 */
			app.battle_flg = false;
			app.btl_auto_flg = app.btl_auto_flg_keep = false;
			btl_msg_log_clear(app);
			bgm_stop(app);
			app.gamPha = 38;
			return true;
		}
		// 開けた宝箱は HP 1 で残るので数えない
		if (app.btl_mst_max - (app.kibako_open_flg ? 1 : 0) <= 0)
		{
			/* 勝利 (倒れる演出を待つ) */
			if (app.btldeathTime > 0) { return true; }
			// battle_end_flg is set only for a real win, and pha_btl_end_ini gives rewards only
			// when it is set.
			app.btl_end_flg = true;
			app.battle_end_flg = true;
			app.gamPha = 47;
			return true;
		}
		return false;
	}

	//=================================================
	//	47: 戦闘終了の設定
	//=================================================
	void pha_btl_end_ini(GameLib app)
	{
		int i, chr, lv;

		// The burst, auto, menu and draw state is cleared first, so none of it leaks into the
		// result screen or the map.
		app.stan_button_draw_time = app.stan_button_ani_time = 0;
		app.bcombo_ply_flg = false;
		app.btl_auto_flg = app.btl_auto_flg_keep = false;
		app.mnuFlg = 0;
		app.cptDrw = 0;
		btl_msg_log_clear(app);
		efe_all_reset(0, 0);

		// 逃げた・イベントで終わった時は結果なし
		if (app.btl_ranaway_flg || !app.battle_end_flg)
		{
			btl_end_set(app);
			return;
		}

		/* 経験値・お金・アイテム */
		btl_pha_result_ini_set(app);
		for (i = 0; i < app.btl_ply_max; i++)
		{
			chr = app.scr_hensu[269 + i];
			lv = app.scr_hensu[738 + chr];
			// Only living members below the level cap get experience, including the bonus.
			if (app.btl_chr_hp[i] > 0 && lv_up_cap_chk(app, chr, lv, 0) == 0)
			{
				exp_dat_set(app, i, app.btl_get_exp + app.btl_get_exp_bonus);
				// 上限 (99) を越える分は上げない
				while (app.lvup_cnt[0][i] > 0 && lv_up_cap_chk(app, chr, lv + app.lvup_cnt[0][i] - 1, 0) != 0)
				{
					// Gained levels are dropped one at a time while lv_up_cap_chk reports the
					// level lv + lvup_cnt - 1 as capped; at level 97 with 4 gained it checks 100
					// first, then 99, and stops at the first level it accepts.
					app.lvup_cnt[0][i]--;
				}
			}
		}
		if (app.kibako_open_flg)
		{
			// An opened chest's contents are added to the rewards.
			get_takara_set(app, app.kibako_idx, 1);
		}

		/* 勝利のポーズ */
		result_chr_pos_set(app);
		for (i = 0; i < app.btl_ply_max; i++)
		{
			if (app.btl_chr_hp[i] > 0)
			{
				// The win motion 34 plays as a one-shot and the idle is queued with mode 2, so it
				// starts after the pose ends.
				btl_animation_req(app.scr_hensu[269 + i], 34, 0.1f, 1);
				btl_animation_req(app.scr_hensu[269 + i], motion_chg_chk(app, i, 1), 0.1f, 2);
			}
		}
		app.result_start_flg = true;
		bgm_req(app, BTL_BGM_WIN);
		shared_data.sys_window_flg &= ~KEY_DIR_20;
		app.not_flip_cnt = 1;
		app.gamPha = 37;
	}

	//=================================================
	//	37: 戦闘結果
	//=================================================
	void pha_btl_end(GameLib app)
	{
		int i;
		// A tap is any joyTrg bit in 5120.
		bool tap = (app.joyTrg & 5120L) != 0;

		btl_3d_draw(app);
		btl_obj_ani_ctrl(app);
		btl_chr_req_ctrl(app);
		snd_req_chk(app);
		// The result camera turns 0.5 degrees a frame, a full circle in 720 frames, and
		// btl_3d_draw uses the angle while btl_result_flg is set.
		app.gcam_angle += 0.5f;
		if (app.gcam_angle >= 360f) { app.gcam_angle -= 360f; }

		app.genCnt++;
		// result_phase bit 1 means level-ups are done, bit 4 that new skills are to be shown, bit
		// 2 that the item list was seen; the steps run in that order and the last tap ends the
		// battle.
		if ((app.result_phase & 0x01) == 0)
		{
			/* レベルアップ */
			if (app.genCnt > 10 && party_lvup_ani_end_chk(app, -1) == 0)
			{
				app.result_phase |= 0x01;
				if (party_skill_get_chk(app, 0) != 0) { app.result_phase |= 0x04; }
			}
		}
		else if ((app.result_phase & 0x04) != 0 && party_skill_get_chk(app, 1) < app.btl_ply_max)
		{
			/* 覚えた技 (タップで次の技) */
			if (tap)
			{
				for (i = 0; i < app.btl_ply_max; i++)
				{
					// A tap moves each member to its next learned skill, but only when more remain
					// and its level-up animation count has reached 8.
					if (app.get_skill_tbl_idx[i] < now_get_skill_max(app, i) && app.lvup_ani[0][i] >= 8)
					{
						app.get_skill_tbl_idx[i]++;
						app.lvup_ani[0][i] = 0;
					}
				}
			}
		}
		else if ((app.result_phase & 0x02) == 0 && app.get_item_cnt > 0)
		{
			/* 手に入れたアイテム */
			if (tap)
			{
				snd_req_sub(app, 14, 1);
				app.result_phase |= 0x02;
				// After the item list is seen the next tap goes to btl_end_set.
				app.btlaniTime = 1;
			}
		}
		else if (tap)
		{
			snd_req_sub(app, 14, 1);
			btl_end_set(app);
			return;
		}
		app.cptDrw |= 0x800;
		cock_disp(app);
	}

	// 戦闘の片付け: モデル・敵を消し、スクリプト戦なら続きへ、71 でマップに戻る
	void btl_end_set(GameLib app)
	{
		// Requests, layers, images and effects are cleared before the flags, and the resource
		// unload flag is raised.
		btl_end_fbx_mov_reset(app);
		btl_chr_obj_layer_reset();
		btl_chr_img_init(app);
		efe_all_reset(0, 0);
		GSYS.game_btl_flg = false;
		GSYS.res_unload_req_flg = 1;
		app.battle_flg = false;
		app.btl_result_flg = false;
		app.result_start_flg = false;
		app.btl_pha = 0;
		app.btl_jump = 0;
		app.cptDrw = 0;
		app.btl_retry_flg = 0;

		// スクリプト戦: 条件のラベルがあればそこへ、なければ続きから
		if (app.scr_hensu[276] != 0)
		{
			if (app.btl_eve_jmp_label > 0)
			{
				app.msg_jmp_flg = 1;
				app.msg_jmp_lavel = app.btl_eve_jmp_label;
				app.msg_jmp_map = app.scr_hensu[299];
			}
			app.scr_hensu[276] = 1;
		}
		btl_wait_jyoken_reset(app);
		map_bgm_req_set(app);
		// genCnt is set to 2 for phase 71.
		app.genCnt = 2;
		app.gamPha = 71;
	}

	//=================================================
	//	3D (カメラ・モデル・エフェクト)
	//=================================================
	void btl_3d_draw(GameLib app)
	{
		int i, obj;
		// A copy of the base camera, so the result orbit never changes def_cam_pos.
		Vector3 cam = def_cam_pos;

		draw3d_start(0, 0, screen_width, screen_height);
		if (app.btl_result_flg)
		{
			// 結果画面はパーティの周りを回る
			float r = app.gcam_angle * 3.14159265f / 180f;
			cam = new Vector3((float)Math.Sin(r) * 5f, def_cam_pos.y, (float)Math.Cos(r) * 5f);
			draw3d_camera2(cam, Quaternion.Euler(def_cam_rot.eulerAngles.x, 180f + app.gcam_angle, 0), new Vector3(0, 1, 0), field_of_view);
		}
		else
		{
			draw3d_camera2(cam, def_cam_rot, new Vector3(0, 1, 0), field_of_view);
		}
		// 影はモデルの子なので一緒に載る
		g3d_req(GSYS.cobj_data_obj[KEY_DIR_15]);
		for (i = 0; i < app.btl_ply_max; i++)
		{
			obj = app.scr_hensu[269 + i];
			// Party models are requested even when fallen; only living ones have their animation
			// advanced.
			g3d_req(GSYS.cobj_data_obj[0 + obj]);
			if (app.btl_chr_hp[i] > 0) { btl_chr_ani_ctrl(app, obj, 0); }
		}
		for (i = app.btl_ply_max; i < app.btl_chr_max; i++)
		{
			// 倒れた敵は倒れる演出 (btldeathTime) の間だけ
			if (app.btl_chr_hp[i] > 0 || app.btldeathTime > 0)
			{
				emy_draw_ptn_sub(app, i, 0, 0, 0, 0, 0, 0);
			}
			else
			{
				// A dead enemy's model (slot 8 + enemy number) is removed once btldeathTime has
				// run out.
				g3d_del_req(GSYS.cobj_data_obj[8 + i - app.btl_ply_max]);
			}
		}
		efe_control();
		draw_req_effect(0, 500);
		draw_req_effect(3, 500);
		i3d_flush(app);
		draw3d_end();
	}

	// 敵の頭の上 (矢印と同じ基準)
	int btl_emy_top_y_get(GameLib app, int idx)
	{
		// The screen y of an enemy's head: foot y minus its height scaled by the draw rate
		// percent, plus the image's tap offset and a fixed 24 - 90. Foot 400, height 200 at 50,
		// offset 10: 400 - 100 + 10 + 24 - 90 = 244.
		return app.btl_chr_down_y[idx] - app.btl_chr_height[idx] * emy_draw_rate_get(app, idx) / 100 + btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[idx]][1] + 24 - 90;
	}

	//=================================================
	//	モデルのアニメーション
	//=================================================
	// ObjAniReq.mode: 0 すぐ再生, 1 クロスフェード, 2 前の動きが終わってから (待機として残す), 3 待機として再生
	void btl_animation_req(int obj_idx, int ani_no, float fade_time, int mode)
	{
		// Party models use anime_name_tbl; ani_no is passed on so idle motions can be recorded.
		btl_obj_ani_req_set(obj_idx, anime_name_tbl[ani_no], ani_no, fade_time, mode, 0);
	}

	void btl_animation_req2(GameLib app, int obj_idx, int ani_no, float fade_time, int mode, int wait)
	{
		// Under auto play the start wait is a quarter: 20 frames become 5.
		if (app.btl_auto_flg) { wait /= 4; }
		btl_obj_ani_req_set(obj_idx, anime_name_tbl[ani_no], ani_no, fade_time, mode, wait);
	}

	void btl_emy_animation_req(int emy_idx, int ani_no, float fade_time, int mode)
	{
		// Enemy models start at slot 8 and use emy_anime_name_tbl.
		btl_obj_ani_req_set(8 + emy_idx, emy_anime_name_tbl[ani_no], ani_no, fade_time, mode, 0);
	}

	void btl_obj_ani_req_set(int obj_idx, string name, int ani_no, float fade_time, int mode, int wait)
	{
		// There is no app parameter, so gameLibWork is used.
		GameLib app = gameLibWork;
		int i;
		// The first free of 50 slots is used and empty ones are created on demand; if all 50 are
		// busy the request is dropped.
		for (i = 0; i < 50; i++)
		{
			if (app.btl_obj_ani_req[i] == null)
			{
				app.btl_obj_ani_req[i] = new ObjAniReq();
				app.btl_obj_ani_req[i].obj_idx = -1;
			}
			if (app.btl_obj_ani_req[i].obj_idx == -1)
			{
				app.btl_obj_ani_req[i].obj_idx = obj_idx;
				app.btl_obj_ani_req[i].mode = mode;
				app.btl_obj_ani_req[i].wait = wait;
				app.btl_obj_ani_req[i].fade_time = fade_time;
				app.btl_obj_ani_req[i].ani_name = name;
				// 待機になる動きは種類を覚えておく (cobj_ani_type)
				if (mode >= 2) { app.chr_ani_end_req[i, 0] = ani_no; }
				else { app.chr_ani_end_req[i, 0] = -1; }
				break;
			}
		}
	}

	// 動き ani_no が終わった後 wait フレームで止める (待機を替える時の前の待機)
	void obj_ani_end_set(GameLib app, int ani_no, int obj_idx, int wait)
	{
		// Takes the first free of 50 slots (column 0 at -1); model slots from 8 take the name from
		// the enemy table.
		int i;
		for (i = 0; i < 50; i++)
		{
			if (app.obj_ani_end_req_dat[i, 0] == -1)
			{
				app.obj_ani_end_req_dat[i, 0] = obj_idx;
				app.obj_ani_end_req_dat[i, 1] = wait;
				if (obj_idx >= 8) { app.obj_ani_end_req_name[i] = emy_anime_name_tbl[ani_no]; }
				else { app.obj_ani_end_req_name[i] = anime_name_tbl[ani_no]; }
				break;
			}
		}
	}

	// 毎フレーム: 要求を順に再生・停止する
	void btl_obj_ani_ctrl(GameLib app)
	{
		int i, j, obj;
		bool hold;
		GameObject gobj;
		ObjAniReq req;

		// Slots are handled in index order, so for one model an earlier slot always plays first.
		for (i = 0; i < 50; i++)
		{
			req = app.btl_obj_ani_req[i];
			if (req.obj_idx == -1) { continue; }
			obj = req.obj_idx;
			if (req.wait > 0)
			{
				req.wait--;
				continue;
			}
			gobj = GSYS.cobj_data_obj[obj];
			if (req.mode == 2 && gobj != null)
			{
				// 前の動き (同じモデルの先の要求、または再生中の一回きりの動き) を待つ
				hold = false;
				// A mode 2 request waits while a lower slot for the same model is still pending;
				// slots already played this frame are free by now.
				for (j = 0; j < i; j++)
				{
					if (app.btl_obj_ani_req[j].obj_idx == obj) { hold = true; break; }
				}
				if (!hold && GSYS.cobj_ply_motion_name[obj] != null && GSYS.cobj_ply_motion_name[obj].Length > 0 &&
					gobj.animation.IsPlaying(GSYS.cobj_ply_motion_name[obj]))
				{
					hold = true;
				}
				// 一回きりの動きが終わるまで (長くても 60 フレーム)
				if (hold && req.wait > -60)
				{
					req.wait--;
					continue;
				}
			}
			if (gobj != null)
			{
				// Modes 1 and 2 cross-fade over fade_time; 0 and 3 play at once.
				if (req.mode == 1 || req.mode == 2) { gobj.animation.CrossFade(req.ani_name, req.fade_time); }
				else { gobj.animation.Play(req.ani_name); }
				// 一回きりの動き (0, 1) は名前を覚えて、終わるまで次の待機を待たせる
				GSYS.cobj_ply_motion_name[obj] = (req.mode <= 1) ? req.ani_name : string.Empty;
			}
			if (app.chr_ani_end_req[i, 0] != -1)
			{
				cobj_ani_type[obj] = (byte)app.chr_ani_end_req[i, 0];
			}
			// Freeing the slot also clears its recorded motion type.
			req.obj_idx = -1;
			app.chr_ani_end_req[i, 0] = -1;
		}
		for (i = 0; i < 50; i++)
		{
			obj = app.obj_ani_end_req_dat[i, 0];
			if (obj == -1) { continue; }
			if (app.obj_ani_end_req_dat[i, 1] > 0)
			{
				app.obj_ani_end_req_dat[i, 1]--;
				continue;
			}
			gobj = GSYS.cobj_data_obj[obj];
			if (gobj != null)
			{
				// まだ一回きりの動きの途中なら待つ
				if (GSYS.cobj_ply_motion_name[obj] != null && GSYS.cobj_ply_motion_name[obj].Length > 0 &&
					gobj.animation.IsPlaying(GSYS.cobj_ply_motion_name[obj]) && app.obj_ani_end_req_dat[i, 1] > -60)
				{
					app.obj_ani_end_req_dat[i, 1]--;
					continue;
				}
				// Only the named motion is stopped; others on the model keep playing.
				gobj.animation.Stop(app.obj_ani_end_req_name[i]);
			}
			app.obj_ani_end_req_dat[i, 0] = -1;
			app.obj_ani_end_req_dat[i, 1] = 0;
			app.obj_ani_end_req_name[i] = "";
		}
	}

	// 待機の動き: mode 1 いつもの構え, 2 時々混ぜる別の構え (トランス中は戦う構え)
	int motion_chg_chk(GameLib app, int idx, int mode)
	{
		// Bit 0x10000 is the same changed bit btl_trans_chg toggles (65536); changed members
		// always idle with motion 6.
		if (idx < app.btl_ply_max && (app.btl_chr_flg3[idx] & 0x10000) != 0) { return 6; }
		// Mode 2 gives motion 1, every other mode motion 2.
		return (mode == 2) ? 1 : 2;
	}

	// パーティのモデルの動きを全部止める (mode -1) / mode の動きだけ止める
	void chr_btl_animation_all_stop(GameLib app, int obj_idx, int mode)
	{
		int i;
		GameObject gobj = GSYS.cobj_data_obj[obj_idx];

		// Pending play and stop requests for the model are dropped, so nothing queued starts again
		// after the stop.
		for (i = 0; i < 50; i++)
		{
			if (app.btl_obj_ani_req[i] != null && app.btl_obj_ani_req[i].obj_idx == obj_idx)
			{
				app.btl_obj_ani_req[i].obj_idx = -1;
			}
			if (app.obj_ani_end_req_dat[i, 0] == obj_idx)
			{
				app.obj_ani_end_req_dat[i, 0] = -1;
			}
		}
		GSYS.cobj_ply_motion_name[obj_idx] = string.Empty;
		if (gobj != null)
		{
			if (mode == -1) { gobj.animation.Stop(); }
			else { gobj.animation.Stop(anime_name_tbl[mode]); }
		}
	}

	//=================================================
	//	位置・回転・色・大きさ・透明度の要求 (毎フレーム進める)
	//=================================================
	int btl_chr_obj_idx_get(GameLib app, int idx)
	{
		// A party member's model slot is its character number; enemies use 8 plus the enemy
		// number.
		if (idx < app.btl_ply_max) { return 0 + app.scr_hensu[269 + idx]; }
		return 8 + idx - app.btl_ply_max;
	}

	// 要求の表 req の空きの行 (0 列が -1) に dat を入れ、その行を返す (空きが無ければ -1)
	int btl_req_add(int[,] req, params int[] dat)
	{
		// Columns past the length of dat keep whatever the row held before.
		int i, j;
		for (i = 0; i < req.GetLength(0); i++)
		{
			if (req[i, 0] != -1) { continue; }
			for (j = 0; j < dat.Length; j++) { req[i, j] = dat[j]; }
			return i;
		}
		return -1;
	}

	// 要求 i が空きか、待ち (列 w) を一つ減らしたなら true
	bool btl_req_wait(int[,] req, int i, int w)
	{
		// true means skip this row this frame (empty, or a wait frame used up); false means the
		// wait is done. With wait 2 the row is skipped twice and runs on the third frame.
		if (req[i, 0] == -1) { return true; }
		if (req[i, w] <= 0) { return false; }
		req[i, w]--;
		return true;
	}

	// 移動: wait フレーム待ってから、その時の位置から pos へ time フレームで
	void btl_chr_trans_req_set(GameLib app, int idx, Vector3 pos, float spd, int time, int wait)
	{
		// Row layout: battle index, frames (at least 1, since it divides the step), wait (a
		// quarter under auto play), step, 0, 0, speed as an int.
		int i = btl_req_add(app.btl_chr_trans_req, idx, Math.Max(time, 1), app.btl_auto_flg ? wait / 4 : wait, 0, 0, (int)spd);
		// Only the target goes in column 1; column 0 takes the start position when the first step
		// runs.
		if (i != -1) { app.btl_chr_trans_reqf[i, 1] = pos; }
	}

	// 回転: 同じく rot へ
	void btl_chr_rotate_req_set2(GameLib app, int idx, Quaternion rot, int time, int wait)
	{
		// Row layout: battle index, frames (at least 1), wait (a quarter under auto play), step.
		int i = btl_req_add(app.btl_chr_rotate_req, idx, Math.Max(time, 1), app.btl_auto_flg ? wait / 4 : wait, 0);
		if (i != -1) { app.btl_chr_rotate_reqf[i, 1] = rot; }
	}

	// 色 (0-255)、大きさ (%)、透明度 (0-100) へ time フレームで
	void btl_chr_color_req_set(GameLib app, int idx, int r, int g, int b, int time, int wait)
	{
		// Row layout: battle index, r, g, b, frames, wait, step; the wait is not shortened under
		// auto play.
		btl_req_add(app.btl_chr_color_req, idx, r, g, b, Math.Max(time, 1), wait, 0);
	}

	void btl_chr_scale_req_set(GameLib app, int idx, int scale, int time, int wait)
	{
		// Row layout: battle index, scale, frames, wait, step.
		btl_req_add(app.btl_chr_scale_req, idx, scale, Math.Max(time, 1), wait, 0);
	}

	void btl_chr_alpha_req_set(GameLib app, int idx, int alpha, int time, int wait)
	{
		btl_req_add(app.btl_chr_alpha_req, idx, alpha, Math.Max(time, 1), wait, 0);
	}

	void btl_chr_req_ctrl(GameLib app)
	{
		int i, idx, obj, rest;
		float t;
		GameObject gobj;
		Vector3 e0, e1;

		/* 移動 */
		for (i = 0; i < KEY_DIR_18; i++)
		{
			// KEY_DIR_18 move rows; column 2 is the wait.
			if (btl_req_wait(app.btl_chr_trans_req, i, 2)) { continue; }
			gobj = GSYS.cobj_data_obj[btl_chr_obj_idx_get(app, app.btl_chr_trans_req[i, 0])];
			if (gobj == null) { app.btl_chr_trans_req[i, 0] = -1; continue; }
			// The start position is read when the first step runs, after the wait, so it follows
			// any move finished in the meantime.
			if (app.btl_chr_trans_req[i, 3] == 0) { app.btl_chr_trans_reqf[i, 0] = gobj.transform.position; }
			// t = step / frames moves in a straight line; with 4 frames t is 0.25, 0.5, 0.75 and
			// 1, and the row frees itself at 1.
			t = (float)++app.btl_chr_trans_req[i, 3] / app.btl_chr_trans_req[i, 1];
			gobj.transform.position = app.btl_chr_trans_reqf[i, 0] + (app.btl_chr_trans_reqf[i, 1] - app.btl_chr_trans_reqf[i, 0]) * t;
			if (t >= 1) { app.btl_chr_trans_req[i, 0] = -1; }
		}
		/* 回転 */
		for (i = 0; i < KEY_DIR_18; i++)
		{
			if (btl_req_wait(app.btl_chr_rotate_req, i, 2)) { continue; }
			gobj = GSYS.cobj_data_obj[btl_chr_obj_idx_get(app, app.btl_chr_rotate_req[i, 0])];
			if (gobj == null) { app.btl_chr_rotate_req[i, 0] = -1; continue; }
			if (app.btl_chr_rotate_req[i, 3] == 0) { app.btl_chr_rotate_reqf[i, 0] = gobj.transform.rotation; }
			app.btl_chr_rotate_req[i, 3]++;
			t = (float)app.btl_chr_rotate_req[i, 3] / app.btl_chr_rotate_req[i, 1];
			e0 = app.btl_chr_rotate_reqf[i, 0].eulerAngles;
			e1 = app.btl_chr_rotate_reqf[i, 1].eulerAngles;
			// Each Euler axis is eased the short way, and on the last step the exact target
			// rotation is set.
			gobj.transform.rotation = Quaternion.Euler(btl_angle_lerp(e0.x, e1.x, t), btl_angle_lerp(e0.y, e1.y, t), btl_angle_lerp(e0.z, e1.z, t));
			if (app.btl_chr_rotate_req[i, 3] >= app.btl_chr_rotate_req[i, 1])
			{
				gobj.transform.rotation = app.btl_chr_rotate_reqf[i, 1];
				app.btl_chr_rotate_req[i, 0] = -1;
			}
		}
		/* 色 */
		for (i = 0; i < 30; i++)
		{
			if (btl_req_wait(app.btl_chr_color_req, i, 5)) { continue; }
			idx = app.btl_chr_color_req[i, 0];
			// rest is the frames left; each frame covers 1/rest of the remaining gap, so the value
			// lands on the target on the last frame. From 0 to 1 in 4 frames: 0.25, 0.5, 0.75, 1.
			rest = app.btl_chr_color_req[i, 4] - app.btl_chr_color_req[i, 6];
			// Colors are given as 0 to 255 and stored as 0 to 1.
			app.btl_chr_col[idx, 0] += (app.btl_chr_color_req[i, 1] / 255f - app.btl_chr_col[idx, 0]) / rest;
			app.btl_chr_col[idx, 1] += (app.btl_chr_color_req[i, 2] / 255f - app.btl_chr_col[idx, 1]) / rest;
			app.btl_chr_col[idx, 2] += (app.btl_chr_color_req[i, 3] / 255f - app.btl_chr_col[idx, 2]) / rest;
			g3d_col_set_chr(app, idx, app.btl_chr_col[idx, 0], app.btl_chr_col[idx, 1], app.btl_chr_col[idx, 2], app.btl_chr_alpha_now[idx], 0);
			if (++app.btl_chr_color_req[i, 6] >= app.btl_chr_color_req[i, 4]) { app.btl_chr_color_req[i, 0] = -1; }
		}
		/* 大きさ */
		for (i = 0; i < 30; i++)
		{
			if (btl_req_wait(app.btl_chr_scale_req, i, 3)) { continue; }
			idx = app.btl_chr_scale_req[i, 0];
			rest = app.btl_chr_scale_req[i, 2] - app.btl_chr_scale_req[i, 4];
			for (obj = 0; obj < 3; obj++)
			{
				// All three axes move toward the same percent, so the model scales evenly.
				app.btl_chr_scale[idx, obj] += (app.btl_chr_scale_req[i, 1] / 100f - app.btl_chr_scale[idx, obj]) / rest;
			}
			M_postScale(btl_chr_obj_idx_get(app, idx), app.btl_chr_scale[idx, 0], app.btl_chr_scale[idx, 1], app.btl_chr_scale[idx, 2]);
			if (++app.btl_chr_scale_req[i, 4] >= app.btl_chr_scale_req[i, 2]) { app.btl_chr_scale_req[i, 0] = -1; }
		}
		/* 透明度 */
		for (i = 0; i < 30; i++)
		{
			if (btl_req_wait(app.btl_chr_alpha_req, i, 3)) { continue; }
			idx = app.btl_chr_alpha_req[i, 0];
			rest = app.btl_chr_alpha_req[i, 2] - app.btl_chr_alpha_req[i, 4];
			// Alpha is given as 0 to 100 and stored as 0 to 1 in btl_chr_alpha_now.
			t = app.btl_chr_alpha_now[idx] + (app.btl_chr_alpha_req[i, 1] / 100f - app.btl_chr_alpha_now[idx]) / rest;
			g3d_col_set_chr(app, idx, app.btl_chr_col[idx, 0], app.btl_chr_col[idx, 1], app.btl_chr_col[idx, 2], t, 0);
			app.btl_chr_alpha_now[idx] = t;
			if (++app.btl_chr_alpha_req[i, 4] >= app.btl_chr_alpha_req[i, 2]) { app.btl_chr_alpha_req[i, 0] = -1; }
		}
	}

	// 角度の補間 (近い向きへ回る)
	float btl_angle_lerp(float a, float b, float t)
	{
		// The % operator keeps the sign of b - a, so d lies between -360 and 360, and the folds
		// bring it to -180 through 180. From 350 to 10: d is -340, becomes 20, and the turn goes
		// through 360.
		float d = (b - a) % 360f;
		if (d > 180f) { d -= 360f; }
		else if (d < -180f) { d += 360f; }
		return a + d * t;
	}

	//=================================================
	//	立ち位置
	//=================================================
	// パーティ cha 番目の位置: btl_chr_pos_dat {奥行, 横, 向き, ...} (1/100)、後列は ofs_z 下がる
	void btl_chr_pos_reset(GameLib app, int cha, float ofs_x, float ofs_z, float sx, float sy, float sz)
	{
		int chr = app.scr_hensu[269 + cha];
		float x = 0, z = 0, ry = 180f;

		// A negative character number means an empty party slot, which is left alone.
		if (chr < 0) { return; }
		// Slots 4 and up keep the origin and a 180 turn.
		if (cha < 4)
		{
			x = app.btl_chr_pos_dat[cha, 1] / 100f;
			z = app.btl_chr_pos_dat[cha, 0] / 100f;
			ry = app.btl_chr_pos_dat[cha, 2];
		}
		// A nonzero btl_chr_vector turns the member around by 180.
		if (app.btl_chr_vector[cha] != 0) { ry += 180f; }
		M_postTranslate2(0 + chr, x + ofs_x, 0, z + ofs_z);
		M_postRotate(0 + chr, 0, ry, 0);
		M_postScale(0 + chr, sx, sy, sz);
	}

	// 敵 idx のエリア pos (area - 4) の位置 k: 0-2 x,y,z  3-5 向き
	// 前列 4-6・後列 7-9 は 3列、大きい敵 (2,4,6) は2列の間、10 以上の単独配置は中央
	float emy_pos_get(GameLib app, int idx, int pos, int k)
	{
		float x, z;

		// Rows 3 to 5 are rotation, which is always 0.
		if (k >= 3) { return 0f; }
		// Positions outside 0 to 5 are the single central spot at z -5.5.
		if (pos < 0 || pos >= 6)
		{
			x = 0f;
			z = -5.5f;
		}
		else
		{
			// Columns sit at x -1.6, 0 and 1.6; the front row at z -4.5 and the back row at -7.0.
			// Sizes 2, 4 and 6 go back 1.25, between the rows. Position 4 is (0, 0, -7.0).
			x = (pos % 3 - 1) * 1.6f;
			z = -4.5f - (pos / 3) * 2.5f;
			if (app.btl_chr_size[idx] == 2 || app.btl_chr_size[idx] == 4 || app.btl_chr_size[idx] == 6)
			{
				z -= 1.25f;
			}
		}
		if (k == 0) { return x; }
		if (k == 1) { return 0f; }
		return z;
	}

	// エフェクトを出す位置 (efe_pos, 1/100): mode 0 体の中ほど、1 足元
	void efe_pos_set(GameLib app, int idx, int mode)
	{
		GameObject gobj = GSYS.cobj_data_obj[btl_chr_obj_idx_get(app, idx)];
		Vector3 pos;

		// The model position is used if there is one; otherwise the stored party spot (slots 4 and
		// up use slot 0) or the enemy's area spot.
		if (gobj != null)
		{
			pos = gobj.transform.position;
		}
		else if (idx < app.btl_ply_max)
		{
			pos = new Vector3(app.btl_chr_pos_dat[idx < 4 ? idx : 0, 1] / 100f, 0, app.btl_chr_pos_dat[idx < 4 ? idx : 0, 0] / 100f);
		}
		else
		{
			pos = new Vector3(emy_pos_get(app, idx, app.btl_chr_area[idx] - 4, 0), emy_pos_get(app, idx, app.btl_chr_area[idx] - 4, 1), emy_pos_get(app, idx, app.btl_chr_area[idx] - 4, 2));
		}
		if (mode == 0)
		{
			// Mode 0 lifts the point by half the stored model height.
			pos.y += app.btl_chr_obj_size[idx].y / 2;
		}
		// Truncated to hundredths: 1.237 becomes 123.
		app.efe_pos[0] = (int)(pos.x * 100);
		app.efe_pos[1] = (int)(pos.y * 100);
		app.efe_pos[2] = (int)(pos.z * 100);
	}

	//=================================================
	//	敵のエリア (area_emy_idx_tbl[area-4] = そこにいる戦闘キャラ)
	//=================================================
	// idx を外す (-1: 全部空ける)
	void area_data_del(GameLib app, int idx)
	{
		int i;
		// Six areas, 4 to 9, stored at area - 4.
		for (i = 0; i < 6; i++)
		{
			if (idx == -1 || app.area_emy_idx_tbl[i] == idx)
			{
				app.area_emy_idx_tbl[i] = -1;
			}
		}
	}

	// area に idx を置く。大きい敵 (2,4,6) は後ろのエリアも使う。10 以上の単独配置はエリア 4
	void area_emy_idx_set(GameLib app, int area, int idx, int size)
	{
		// Single placements (10 and up) go to area 4; areas below 4 are ignored.
		if (area >= 10) { area = 4; }
		if (area < 4) { return; }
		// The enemy is taken out of every area first, so it never stays in its old place.
		area_data_del(app, idx);
		app.area_emy_idx_tbl[area - 4] = idx;
		// A large enemy also takes the area behind it in the same column: area 5 fills slots 1 and
		// 4.
		if ((size == 2 || size == 4 || size == 6) && area + 3 < 10)
		{
			app.area_emy_idx_tbl[area + 3 - 4] = idx;
		}
	}

	// 種類 size の敵を置けるエリアがあるか (pha_btl_ini2 の配置と同じ決まり)。1体だけなら必ず置ける
	int area_free_chk(GameLib app, int size, int cnt)
	{
		int area;
		// With one enemy there is nothing to collide with.
		if (cnt <= 1) { return 1; }
		if (size == 2 || size == 4 || size == 6)
		{
			// Large enemies only use the outer columns, areas 4 and 6, and need both that front
			// area and the one behind it free.
			for (area = 4; area <= 6; area += 2)
			{
				if (area_chr_chk(app, area, 1) == 0 && area_chr_chk(app, area + 3, 1) == 0) { return 1; }
			}
		}
		else if (size == 1)
		{
			for (area = 4; area <= 6; area += 2)
			{
				if (area_chr_chk(app, area, 1) == 0) { return 1; }
			}
		}
		else
		{
			for (area = 4; area < 10; area++)
			{
				// Other sizes may use any area except the middle column, 5 and 8.
				if ((area - 4) % 3 != 1 && area_chr_chk(app, area, 1) == 0) { return 1; }
			}
		}
		return 0;
	}

	//=================================================
	//	戦闘背景・カメラ・キャラのテクスチャ
	//=================================================
	// 戦闘背景 no: モデルを KEY_DIR_15 に、テクスチャを 114 に
	void btl_map_png_set(GameLib app, int no)
	{
		// The number is padded to two digits: 3 gives the model "btl/btl03" and the texture
		// "btl/btl03p".
		string name = "btl/btl" + string.Format("{0:D2}", no);
		GSYS.fbx_data_read(KEY_DIR_15, name);
		makeTexture_png_sub(KEY_DIR_15, 114, name + "p", 0, 1, 0);
		M_postTranslate2(KEY_DIR_15, 0, 0, 0);
	}

	// マップ map_idx の戦闘背景番号
	int btl_map_num_set(GameLib app, int map_idx)
	{
		return btl_map_num_tbl[map_idx];
	}

	// カメラの置き場所: 種類の基本位置 (btl_cam_dat 0 通常, KEY_DIR_14 揺れ, KEY_DIR_15 前列だけ) に x,y,z (1/100) を足す
	void set_3d_camera(GameLib app, int cam_type, int x, int y, int z)
	{
		int row = 0;
		// Any other camera type uses row 0.
		if (cam_type == KEY_DIR_14) { row = 1; }
		else if (cam_type == KEY_DIR_15) { row = 2; }
		// Offsets are in hundredths: x 50 moves the camera 0.5 to the right of the base.
		def_cam_pos = new Vector3(btl_cam_dat[row, 0] + x / 100f, btl_cam_dat[row, 1] + y / 100f, btl_cam_dat[row, 2] + z / 100f);
		def_cam_rot = Quaternion.Euler(btl_cam_dat[row, 3], btl_cam_dat[row, 4], btl_cam_dat[row, 5]);
	}

	// 透明にしていたキャラを戻す (mode 0 全員)
	void btl_cam_alpha_tra_reset(GameLib app, int mode)
	{
		int i;
		for (i = 0; i < 30; i++)
		{
			// All pending fades are dropped first, so none can undo the reset on a later frame.
			app.btl_chr_alpha_req[i, 0] = -1;
		}
		btl_cha_alpha_reset(app, mode);
	}

	// キャラの透明度を戻す: mode 0 全員, 1 敵, 2 味方
	void btl_cha_alpha_reset(GameLib app, int mode)
	{
		int i, st = 0, ed = app.btl_chr_max;
		if (mode == 1) { st = app.btl_ply_max; }
		else if (mode == 2) { ed = app.btl_ply_max; }
		for (i = st; i < ed; i++)
		{
			// Only living characters are set back to full opacity, keeping their current color.
			if (app.btl_chr_hp[i] > 0) { g3d_col_set_chr(app, i, app.btl_chr_col[i, 0], app.btl_chr_col[i, 1], app.btl_chr_col[i, 2], 1f, 0); }
		}
	}

	// パーティのモデル obj_idx にテクスチャを貼る
	void btl_chr_material_set(int obj_idx)
	{
		// Texture slot 100 plus the model slot; model 2 loads "cha/cha02p".
		makeTexture_png_sub(obj_idx, 100 + obj_idx, "cha/cha0" + obj_idx + "p", 0, 1, 0);
	}

	// 戦闘の終わり: 動き・移動の要求を捨て、パーティを元の位置・向きに戻す
	void btl_end_fbx_mov_reset(GameLib app)
	{
		int i;

		// Move and rotate requests are reset, and alpha, color and scale rows are dropped.
		mov_rol_req_reset(app);
		for (i = 0; i < 30; i++)
		{
			app.btl_chr_alpha_req[i, 0] = -1;
			app.btl_chr_color_req[i, 0] = -1;
			app.btl_chr_scale_req[i, 0] = -1;
		}
		for (i = 0; i < app.btl_ply_max; i++)
		{
			chr_btl_animation_all_stop(app, app.scr_hensu[269 + i], -1);
			app.btl_chr_vector[i] = 0;
			// Each member faces forward again, set back by half its btl_chr_pos value, at scale
			// 0.7.
			btl_chr_pos_reset(app, i, 0, app.btl_chr_pos[i] * 0.5f, 0.7f, 0.7f, 0.7f);
			if (app.btl_chr_hp[i] > 0)
			{
				// Living members play their idle at once (mode 3, no fade).
				btl_animation_req(app.scr_hensu[269 + i], motion_chg_chk(app, i, 1), 0, 3);
			}
		}
	}

	//=================================================
	//	アイテムを使う動き
	//=================================================
	// mode 0 使う動き, 1 待機を後に置く, 2 wait 後に使う動きを止める。全体向け (12 以上) は大きい動き
	void skl_item_act_set(GameLib app, int mode, int act, int tag_type, int wait)
	{
		int idx = app.btl_act_que_tbl[0];
		// Target types of 12 and up use the large motion 7, others 8; act is added to that number.
		int ani = (tag_type >= 12) ? 7 : 8;
		int obj;

		if (idx >= app.btl_ply_max)
		{
			// Enemies only play their motion 4, and only for mode 0.
			if (mode == 0) { btl_emy_animation_req(idx - app.btl_ply_max, 4, 0.05f, 1); }
			return;
		}
		obj = app.scr_hensu[269 + idx];
		switch (mode)
		{
		case 0:
			btl_animation_req(obj, ani + act, 0.05f, 1);
			break;
		case 1:
			btl_animation_req(obj, motion_chg_chk(app, idx, 1), 0.0f, 2);
			break;
		case 2:
			// Mode 2 stops the same motion that mode 0 plays, wait frames after it ends.
			obj_ani_end_set(app, ani + act, obj, wait);
			break;
		}
	}
}
