/*
 * Registers map characters into GameLib's parallel per-character arrays, resets that state at
 * chapter start, picks the map music, and draws character patterns. gchr_init clears the arrays
 * and counters, then gchr_Chara is called once per placed character with an index below 150,
 * filling its gchr_* slots and handling the player, treasure boxes, walls and vehicles. For
 * drawing, chr_pat_get turns an image, direction and frame counter into a pattern index into
 * chr_ptn, and gchr_draw_chr sends it to the opaque or the alpha routine. top_draw_chr_req queues
 * up to two entries that top_draw_chr_disp draws later. app.trans_mode and
 * shared_data.sprite_hanten_flg are shared flip and rotate state that each draw sets and resets.
 */
using UnityEngine;

/*==============
 gameSystem
 共通処理用クラス
  ================*/

public partial class gameSystem{
	/*==============
	 変数
	  ================*/
	public float[] layer_zoom;					// ズームレイヤー表示


	/// <summary>
	/// Flat pattern table with six shorts per pattern: cut origin x and y, width, height (low
	/// byte), and an anchor x and y that is subtracted from the draw position.
	/// </summary>
	private short[] chr_ptn;					// キャラ用ポインタ
	/// <summary>
	/// Indexed by pattern number; each row holds pattern indices at column muki*4 + frame, as read
	/// by chr_pat_get_sub.
	/// </summary>
	private short[][] chr_ptn_tbl;				// ポインタのポインタ

	/* ☆戦闘：マップbgm */
	private short[] map_bgm_tbl;				// マップbgmテーブル

	/*==============================================================
	 slong_add()
	   共有データへのshort型2バイト単位の加算処理
       引数：GameLib,データ配列,アドレス(idx),加算数
	  ==============================================================*/
	private void slong_add(GameLib app, short[] sdat, int idx, int add){
      	// Treats three consecutive shorts as one 48-bit unsigned value, lowest word first, adds to
      	// it and writes the three words back, so a carry crosses words. Example: words 0xFFFF,0,0
      	// plus 1 gives 0x10000, stored as 0,1,0. Bits above 48 are dropped.
      	long dat ;
		long[] num = new long[3] ;
		
		num[0] = sdat[idx];
		num[1] = sdat[idx+1];
      	num[2] = sdat[idx+2];
		
		// The masks are needed because a short is sign-extended to long; without them a word of -1
		// would turn the whole sum negative.
		dat = (num[0] & 0x0000ffff) + ((num[1] & 0x0000ffff) << 16) + ((num[2] & 0x0000ffff) << 32);
		dat += add;
		
		// Writing back splits the sum into 16-bit pieces; a negative result wraps, e.g. 0 minus 1
		// stores 0xFFFF in all three words.
		sdat[idx]   = (short)((dat      ) & 0x0000ffff) ;
		sdat[idx+1] = (short)((dat >> 16) & 0x0000ffff) ;
		sdat[idx+2] = (short)((dat >> 32) & 0x0000ffff) ;
	}

	/*==============================================================
	 vib_time_set()
	   振動処理
       引数：GameLib, time
	  戻値：
	  ==============================================================*/
	private void vib_time_set(GameLib app, int time){	
		// Vibrates only when save setting 3 is non-zero and time is not 99.
		if(app.sys_save[3] != 0 && time != 99){	// バイブ設定
    		vib_set() ;
		}
	}

	/*==============================================================
	 warp_use_chk()
	   ワープ中に使える魔法かどうか
       引数：GameLib, 魔法外字
	  戻値：0=使用不可
	  ==============================================================*/
	private int warp_use_chk(GameLib app, int chr){
		int num = 0;

		return num;
	}

	/*==============================================================
	 all_warp_use_chk()
	   ワープ中に使える魔法があるか
       引数：GameLib
	  戻値：0=使用不可
	  ==============================================================*/
	private int all_warp_use_chk(GameLib app){
		int num = 0 ;
		return num;
	}

	/*==============================================================
	 map_bgm_req_set()
	   場所に応じてbgm再生
       引数：GameLib
	  戻値：
	  ==============================================================*/
	private void map_bgm_req_set(GameLib app){
		// scr_hensu[88] is a one-shot request: negative means none, so music follows the location
		// in scr_hensu[299]. Location 0 plays 0. Location 9 plays 4 once flag 453 is set. Any
		// other location plays map_bgm_tbl[location-1], e.g. 3 reads map_bgm_tbl[2], and 9 without
		// the flag reads entry 8.
		if(app.scr_hensu[88] < 0){
			if(app.scr_hensu[299] == 9 && app.scr_flg[453] >= 1){
				bgm_req(app,4);// 真夜中以外、カナン死亡でかなしみの谷
			}else if(app.scr_hensu[299] == 0){
				bgm_req(app,0);// 真夜中
			}else{
				bgm_req(app,map_bgm_tbl[app.scr_hensu[299]-1]);
			}
		}else{
			// 99 stops the music; any other non-negative value is played directly.
			if(app.scr_hensu[88] == 99){
				bgm_stop(app);
			}else{
				bgm_req(app,app.scr_hensu[88]);// mapscr.muで指定されたbgm
			}
			// Clearing to -1 consumes the request, so the next call goes back to the location
			// table.
			app.scr_hensu[88] = -1;
		}
	}

	/*==============================================================
	 gchr_init()
	   章開始時にキャラクターフラグを初期化する
       引数：GameLib
	  戻値：
	  ==============================================================*/
	private void gchr_init(GameLib app){
		/* ☆戦闘：アタリ登録弾 */
		app.mag_atk_cnt = 0;							/* 登録弾なし */

		/* ☆戦闘：状態攻撃キャラ */
		app.ply_atr_now_eve = -1;						/* 状態攻撃キャラ */

		/* ☆戦闘：クィックセーブ用フラグ */
		app.quick_save_flg = 0;							/* クィックセーブ */

		/* 各種フラグ初期化 */
		app.movKey = app.magTrg 						= 0;
		app.scr_flg[KEY_DIR_3] 		= 0;
		app.iniMesFlg 		= 0;
		app.selSys 						
		= app.selMnu 		= app.selItm 				  	= 0;
		app.cptDrw 			= 0;
		app.mnuFlg 			= 0;
		
		/* キャラクターフラグ初期化 */
		for(int up=0; up<150; up++){
			// Clears flags for all 150 slots, the same bound gchr_Chara enforces on its index.
			app.gchr_flg[up] = 0;
			app.gchr_flg2[up] = 0;
		}
		
		/* アイテム出現テーブルをクリア */
		for(int up=0; up<4; up++){
			// Resets the four item appearance entries that gchr_Chara's treasure box branch adds
			// to through map_item_max_add.
			app.map_item_max_keep_tbl[up][0] = 0;
			app.map_item_max_keep_tbl[up][1] = 0;
		}

		/* 宝箱テーブルをクリア */
		for(int up=0; up<32; up++){
			app.tbox_map_idx_tbl[up] = 0;
		}
		
		/* サーチ用の値 */
		app.pshChr = -1;
		app.player_walk_end_flg = 0;					/* プレイヤーが止まった */
		
		// tboxIdx -1 tells gchr_Chara that no box is registered yet, so the first box it sees
		// becomes the base for box numbering.
		app.eveChrCnt = 0;								/* リセット */
		app.tboxIdx = -1;
		app.map_tbox_idx = -1;							/* マップごとの宝箱index */
		// Clearing the last movement and joystick values stops the player from keeping momentum
		// from the previous map.
		app.mov_vec = app.mov_joy_old = 0;				/* 慣性を消す */
		
		/* 動き初期化 */
		move_chr_init(app);

		for(int up=0; up<100; up++){
    		// Clears all 100 warp flags.
    		app.worp_flg[up] = 0;
		}
		// -1 means no warp object; gchr_Chara sets it for a move_type 0 object. The mst/obj list
		// starts are reset to 150 just below, and gchr_Chara lowers them to the smallest matching
		// index.
		app.worp_chr_idx = -1;
		app.worp_snd_flg = 0;

		/* キャラリストを初期化 */
		app.mst_chr_idx = app.obj_chr_idx = 150;
		
		/* スキャンＮＯを初期化 */
		app.scr_hensu[84] = -1;
		
		/* 吹き出しを初期化 */
		fukidasi_ctrl(app, -1);

		/* 魔物情報初期化 */
		for(int up=0; up<8; up++){
    		// -1 marks each of the eight mimic slots as empty.
    		app.mimic_idx_tbl[up] = -1;
		}

    	// The sub-initialisers run after the flag arrays are cleared, so none of their state is
    	// wiped afterwards by this method.
    	kakoi_init(app);

    	/* 動くフロア初期化 */
    	kotei_flo_init(app);

		/* 船ボタン初期化 */
		ship_btn_ctrl_init(app);

		/* 地下移動中オートモード 2019.11.04 */
		app.jidou_muki = -1;

		/* HP回復魔法オートモード 2019.12.06 */
		app.heal_auto_pha = 0 ;

		/* 食事初期化 2019.12.15 */
		eat_data_init(app);

		/* ワルキューレ装備限定 2019.12.21 */
		app.tbox_wep_param[0] = 0 ; 

		/* ワープ処理抑制フラグ 2020.02.08 */
		app.efe_end_next_pha = 0;
	}

	/*==========================================================================
	 gchr_Chara()
	   マップに配置したキャラを登録する
       引数：GameLib,キャラ番号,X座標,Y座標,画像,向き,キャラタイプ,動きタイプ,HP,アタリサイズX,アタリサイズY,X座標補正,Y座標補正,AI,ダメージ,透過率,イベント,角度
      戻値：
	  ==========================================================================*/
	private void gchr_Chara(GameLib app, int num, short x, short y, sbyte image_num, sbyte muki, sbyte char_type, sbyte move_type, short char_hp, short char_str, short char_def1, short char_def2, short char_spd, sbyte char_think, sbyte char_dam, sbyte char_alp, short char_eve, sbyte char_ang){
		int up, a, b, c;
		short etx, ety;
		
		// Row char_think-1 is chosen for a non-zero char_think: column 0 is ORed into gchr_flg and
		// column 1 into gchr_flg2. E.g. char_think 4 adds 128 and 8.
		int[][] tblThink = new int[][]{			// AIのテーブル
			new int[]{64, 0},
			new int[]{256, 0},
			new int[]{128, 0},
			new int[]{128, 8},
			new int[]{192, 8},
			new int[]{2097152, 0},
			new int[]{4194304, 0},
		};
		
		// An index of 150 or more registers nothing.
		if(num >= 150)								// 異常値
			return;
		
		// Build units become pixels at 60 per unit; the product is stored back into a short, so
		// build coordinates must stay at or below 546.
		x *= 60;									// 座標は構築用のままだとやりにくいので６０倍する
		y *= 60;
		// On a warp, the placed position and direction are kept in scr_hensu[1111], [1112] and
		// [316], then replaced by the warp target when worpPosX is 0 or more. worpFlg 2 also
		// clears worpWalk and sets quick_save_flg to 2. worpFlg is cleared so this happens once.
		if(num == app.plyIdx && app.worpFlg != 0){
			app.scr_hensu[1111] = x;				// ワープする地点を一時登録
			app.scr_hensu[1112] = y;
			app.scr_hensu[316] = muki;
			if(app.worpPosX >= 0) {
				x = (short)app.worpPosX;
				y = (short)app.worpPosY;
				muki = app.worpMuki;
			}
			if(app.worpFlg == 2) {
				app.worpWalk = 0;
				app.quick_save_flg = 2;
			}
			app.worpFlg = 0;
		}
		
		// gchr_spc stays -1 except for vehicles (char_type 5), which keep their original move_type
		// there. Boats 5 and 6 become char_type 4 with move_type 1, so they reach the sp_chr_req
		// branch below.
		app.gchr_spc[num] = -1;
		if(char_type == 5){	/* のりもの */
			app.gchr_spc[num] = move_type;
			switch(move_type){
				case 5:	/* 小船 */
				case 6:/* 大船 */
					char_type = 4;
					move_type = 1;
					break;
			}
		}
		

		app.gchr_eve[num] = (sbyte)char_eve;

		// Bit 0x0001 marks the slot as present; gchr_chk_life also needs it.
		app.gchr_flg[num] |= 0x0001;				// 出現
		app.gchr_image_num[num] = image_num;		// 画像ポインタ
		app.gchr_ofs_x[num] = 0;
		app.gchr_ofs_y[num] = 0;
		// char_def2 and char_spd double as offsets: above 100 they are stored as a display offset
		// (value-100), otherwise they are added to the pixel position. E.g. 130 gives gchr_ofs_x
		// 30 with x unchanged, while 20 moves x by 20 pixels.
		if(char_def2 > 100){
			app.gchr_ofs_x[num] = (sbyte)(char_def2-100);
		}else{
			x += char_def2;			// Ｘ座標補正
		}
		if(char_spd > 100){
			app.gchr_ofs_y[num] = (sbyte)(char_spd-100);
		}else{
			y += char_spd;			// Ｙ座標補正
		}
		
		// The make_* values keep the spawn point that gchr_Reset returns to; etx/ety hold them so
		// the player branch can replace them.
		etx = app.gchr_make_x[num] = x;				// 初期化時ＸＹ座標
		ety = app.gchr_make_y[num] = y;
		app.gchr_make_muki[num] = app.gchr_muki[num] = app.gchr_move_muki[num] = muki;		// 方向
		app.gchr_make_ang[num] = app.gchr_ang[num] = char_ang;							// 角度
		app.gchr_move_type[num] = move_type;		// イベント時と通常表示の違い

		/* その他構築用フラグ初期化 */
		app.gchr_ptn_cnt[num] = 0;					// アニメーションパターンカウンタ
		app.gchr_think_cnt[num] = 0;					// AIのカウンタ
		app.gchr_muki_chg[num] = app.gchr_act_cnt[num] = app.gchr_stp_cnt[num] = 0;

		/* 現在の座標をセット */
		app.gchr_old_x[num] = app.gchr_object_x[num] = app.gchr_x[num] = x;
		app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = y;
		app.gchr_char_type[num] = char_type;			// キャラのタイプ
		app.gchr_atr_type[num] = 1;						// アタリ属性１＝アタリあり
		// char_str and char_def1 are reused as the hit size in build units, scaled by 60 like the
		// coordinates.
		app.gchr_atr_size_x[num] = char_str*60;		// アタリサイズ
		app.gchr_atr_size_y[num] = char_def1*60;		// アタリサイズ

		/* フラグ初期化 */
		if(char_think != 0){
			app.gchr_flg[num] |= tblThink[char_think-1][0];
			app.gchr_flg2[num] |= tblThink[char_think-1][1];
		}
		// char_alp is read as an unsigned byte: above 100 it sets bit 0x40000000 and subtracts
		// 100. E.g. -106 is byte 150, which gives alpha 50 with the flag.
		if(char_alp != 0){
			up = char_alp & 255;
			if(up > 100){
				char_alp = (sbyte)(up-100);
				app.gchr_flg[num] |= 0x40000000 ;
			}
		}
		
		// Zero, negative or over 100 means fully opaque (100), and exactly 1 means 0. So 101 ends
		// up as 0 with the flag set.
		if(char_alp <= 0 || char_alp > 100){
			char_alp = 100 ;
		}else if(char_alp == 1){
			char_alp = 0;
		}
		app.gchr_alpha[num] = char_alp;
		
		// Stored HP is ten times the given value.
		app.gchr_hp[num] = app.gchr_hp_max[num] = (short)(char_hp*10);		// ＨＰ
		
		// Speed is always 12 here because char_spd has already been used as the Y offset; walls
		// get 6 below.
		app.gchr_spd[num] = app.gchr_bas_spd[num] = (short)12;// スピード
		
		/* ☆戦闘：追加弾情報 */
		app.gchr_make_z[num] = app.gchr_old_z[num] = app.gchr_object_z[num] = app.gchr_z[num] = app.gchr_bef_z[num] = 0;
							/* Z座標 */
		app.gchr_add_pru[num] = 0;					/* 追加弾データ標準なし */
		app.gchr_add_pru_cnt[num] = 0;	/* カウント */
		app.gchr_rot_add[num] = 0;			/* 回転度数 */
		app.gchr_rot_add_frame[num] = 0;/* 回転間隔 */
		app.gchr_talk_flg[num] = -1;
		app.gchr_ang_idx[num] = 0;
		app.gchr_blend_add_cnt[num] = 0;
		
		// For the player, a continue restores the position, spawn and direction from
		// scr_hensu[294..297] and [1110]. Otherwise a non-zero worpWalk steps the player
		// worpWalk/4 tiles in direction muki: even muki moves x by (muki-1), odd muki moves y by
		// (2-muki). E.g. muki 2 with worpWalk 8 gives x+120.
		if(num == app.plyIdx){								// 主人公
			app.con_mst_flg = 0;				// コンテニューフラグを初期化
			
			if(app.continue_flg != 0){			// コンテニュー時のみ位置設定を上書き
				x =
				app.gchr_old_x[num] =
				app.gchr_object_x[num] =
				app.gchr_x[num]	 = app.scr_hensu[294];	// コンテニュー開始位置
				y = app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = app.scr_hensu[295] ;
				etx = app.scr_hensu[296];
				ety = app.scr_hensu[297];
				muki =
				app.gchr_make_muki[num] =
				app.gchr_muki[num] =
				app.gchr_move_muki[num]= (sbyte)app.scr_hensu[1110];
				char_ang =
				app.gchr_make_ang[num] =
				app.gchr_ang[num]= 0;
				app.con_mst_flg = 1;			// コンテニューフラグを登録
				app.continue_flg = 0;
				app.quick_save_cansel = 0;
				app.ply_old_x = x;
				app.ply_old_y = y;
			}else if(app.worpWalk != 0){
				if((muki & 1) == 0) {
					x += (short)((muki-1)*(app.worpWalk/4)*60);
					app.gchr_old_x[num] = app.gchr_object_x[num] = app.gchr_x[num] = x;
				}else{
					y += (short)((2-muki)*(app.worpWalk/4)*60);
					app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = y;
				}
			}
			// In location 0 the player's position is also copied to scr_hensu[251] and [252].
			if(app.scr_hensu[299] == 0) {
				app.scr_hensu[251] = app.gchr_x[app.plyIdx];
				app.scr_hensu[252] = app.gchr_y[app.plyIdx];
			}
			// The player's HP is forced to 1, overriding char_hp.
			app.gchr_hp[num] = 1 ;
			app.gchr_hp_max[num] = 1 ;

			// Writing position, spawn and direction back to the script variables means a later
			// continue restores exactly this placement.
			app.scr_hensu[294] = x ;				// 座標記録
			app.scr_hensu[295] = y ;
			app.scr_hensu[296] = app.gchr_make_x[app.plyIdx] = etx ;
			app.scr_hensu[297] = app.gchr_make_y[app.plyIdx] = ety ;
			app.scr_hensu[1110] = muki ;

			chara_worp(app, app.gchr_object_x[app.plyIdx],app.gchr_object_y[app.plyIdx],app.gchr_muki[app.plyIdx]);
			app.gchr_flg[num] |= 0x6000;
			app.gchr_atr_type[num] = 1;		// アタリ属性１＝アタリあり
			app.scr_hensu[92] = app.gchr_muki[app.plyIdx];	// 方角をスクリプト変数に登録
		
			gctrl_play_make(app, num) ;
		}else if(num == 1 && image_num == 95){// 城下町・城内：サレ
			x = app.gchr_make_x[num] = app.gchr_old_x[num] = app.gchr_object_x[num] = app.gchr_x[num] = app.scr_hensu[253];
			y = app.gchr_make_y[num] = app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = app.scr_hensu[254];
			muki = app.gchr_make_muki[num] = app.gchr_muki[num] = app.gchr_move_muki[num] = app.scr_flg[KEY_DIR_27] ;
			char_ang = app.gchr_make_ang[num] = app.gchr_ang[num] = 0;
			app.gchr_flg[num] |= 0x0040;	// 位置補正あり
		}else if(num == 2 && image_num == 96){// 城下町・城内：ヒロイン
			x = app.gchr_make_x[num] = app.gchr_old_x[num] = app.gchr_object_x[num] = app.gchr_x[num] = app.scr_hensu[93];
			y = app.gchr_make_y[num] = app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = app.scr_hensu[94];
			muki = app.gchr_make_muki[num] = app.gchr_muki[num] = app.gchr_move_muki[num] = app.scr_flg[KEY_DIR_28] ;
			char_ang = app.gchr_make_ang[num] = app.gchr_ang[num] = 0;
			app.gchr_flg[num] |= 0x0040;	// 位置補正あり
			app.image_ptn[app.gchr_image_num[num]] = KEY_DIR_17;
		}else if(image_num == 96){// 城下町・城内：ヒロイン
			if(app.scr_flg[KEY_DIR_25] != 2)	// 2=着飾ったとき
				app.image_ptn[app.gchr_image_num[num]] = KEY_DIR_17;
		}else if(image_num == KEY_SENSOR_INIT ||	// 通常の宝箱
				image_num == KEY_DIR_MAX){
			// Boxes are numbered from the first box index on this map plus the map's base from
			// get_map_item_num. E.g. tboxIdx 40, num 42 and base 5 give b 7, and bit 8 of the two
			// words at 319+map*2 marks the box as opened. b must be below 32 and the offset below
			// the map's box count.
			if(app.tboxIdx == -1) {
				app.tboxIdx = num;
			}
			a = get_map_item_num(app,app.scr_hensu[299], app.scr_hensu[300]);
			
			b = num - app.tboxIdx + a;
			c = get_map_item_cnt(app,app.scr_hensu[299], app.scr_hensu[300]);
			if(b < 32 && num - app.tboxIdx < c && sint_bit_get(app, app.scr_hensu, 319+app.scr_hensu[299]*2,2,b+1) != 0){
				// An opened box switches to its open image and gets minimap marker -1; a closed
				// one gets marker 3.
				tbx_open_set(app, num);
				mini_map_point_set(app, x,y,app.gchr_atr_size_x[num],app.gchr_atr_size_y[num],-1);
			}else{
				mini_map_point_set(app, x,y,app.gchr_atr_size_x[num],app.gchr_atr_size_y[num],3);
			}
			map_item_max_add(app, char_dam-1, b);
		}else if(char_type == KEY_DIR_0){// ミニマップに障害物を登録する
			// Obstacles are put on the minimap with marker 2.
			mini_map_point_set(app, app.gchr_x[num],app.gchr_y[num], app.gchr_atr_size_x[num],app.gchr_atr_size_y[num],2);
		}else if(char_type == KEY_DIR_1){
			// gchr_flg2 is overwritten with 2, replacing any bits from tblThink. Cases 0 to 2
			// become static type 2 objects with bit 16, and case 3 keeps its given values.
			app.gchr_flg2[num] = 2 ;
			switch(move_type){
				case 0:
					app.worp_chr_idx = num;
					app.gchr_flg[num] |= 16;		// 精密アタリ判定
					app.gchr_char_type[num] = 2;
					app.gchr_move_type[num] = 1;	// 静止
					break;
					
				case 1:
					if(app.mst_chr_idx > num) {
						app.mst_chr_idx = num;
					}
					app.gchr_flg[num] |= 16;		// 精密アタリ判定
					app.gchr_char_type[num] = 2;
					app.gchr_move_type[num] = 1;	// 静止
					break;
				case 2:
					if(app.obj_chr_idx > num){
						app.obj_chr_idx = num;
					}
					app.gchr_flg[num] |= 16;		// 精密アタリ判定
					app.gchr_char_type[num] = 2;
					app.gchr_move_type[num] = 1;	// 静止
					break;
				case 3:
					// ダメージ壁
					break;
			}
		}else if(char_type == 4){
			// Also reached by the boats converted from char_type 5 above.
			sp_chr_req(app, num);
		}else if(move_type == 5){	/* ☆戦闘：動く床初期化 */
			mov_flor_init(app, num);
		}else if(move_type >= 10 && move_type <= 13){
			// Move types 10 to 13 get 1 HP and speed 6.
			app.gchr_hp[num] = 1;
			app.gchr_spd[num] = app.gchr_bas_spd[num] = 6; // 壁スピード
		}
		// Runs last, on the final position after every branch may have moved it.
		gchr_hig_get(app, num, app.gchr_x[num], app.gchr_y[num]) ;
	}

	/*==============================================================
	 tbx_open_set()
	   宝箱鍵開け情報
       引数：GameLib,宝箱箇所
	  戻値：
	  ==============================================================*/
	private void tbx_open_set(GameLib app, int num){
		// Maps a closed box image to its open image; the -1 row ends the scan. An image with no
		// match becomes 0.
		sbyte[][] tblImg = new sbyte[][]{
			new sbyte[]{(sbyte)KEY_SENSOR_INIT, (sbyte)KEY_DIR_ALL},
			new sbyte[]{(sbyte)KEY_DIR_MAX, (sbyte)57},
			new sbyte[]{-1, 0},
		};
		int up=0 ;
		sbyte open_img=0;//画像の指し示す番号
		
		for(;tblImg[up][0] != -1;up++){
			if(app.gchr_image_num[num] == tblImg[up][0]){
				open_img = tblImg[up][1] ;
				break;
			}
		}
		app.gchr_image_num[num] = open_img ;	
		// Bit 0x20000000 marks the box as unlocked for the pattern handling.
		app.gchr_flg[num] |= 0x20000000;	// 鍵開けのpat処理用
	}

	/// <summary>
	/// Joins scr_hensu[319+map*2+1] as the high half and scr_hensu[319+map*2] as the low half, the
	/// same words gchr_Chara tests for opened boxes. E.g. 0x0001 and 0x8000 give 0x00018000.
	/// </summary>
	private int tbx_bit_data_get(GameLib app, int mapNum){
		int up;
		int num = 0;
		
		for(up=1; up>=0; up--){
			num <<= 16;
			num |= app.scr_hensu[319+up+mapNum*2]&0xffff;
		}
		return num;
	}
	
	/*==========================================================
	 gchr_chk_life()
	   キャラクターフラグが生きているかを調べる
       引数：GameLib,判定を行うキャラクター番号
	  戻値：
	  ==========================================================*/
	private bool gchr_chk_life(GameLib app, int num){
		// Alive means bit 0x0001 set and bit 0x0010 clear, so objects given bit 16 in gchr_Chara
		// do not count as alive while they carry it.
		if((app.gchr_flg[num] & 0x0011) == 1){		/* 生きているか */
			return true;
		}else{
			return false;
		}
	}
	
	/*==========================================================
	 gchr_Reset()
	   キャラクターリセット
       引数：GameLib,リセットを行うキャラクター番号
	  戻値：
	  ==========================================================*/
	private void gchr_Reset(GameLib app, int num){
		/* 現在位置のアタリ属性をクリア */
		set_hit_atr(app, app.gchr_object_x[num],app.gchr_object_y[num],app.gchr_atr_size_x[num],app.gchr_atr_size_y[num],false);
	
		// The hit attribute was cleared at the old position first because these lines overwrite
		// that position with the spawn point.
		app.gchr_old_x[num] = app.gchr_object_x[num] = app.gchr_x[num] = app.gchr_make_x[num];		/* 現在の座標をセット */
		app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = app.gchr_make_y[num];
		app.gchr_muki[num] = app.gchr_move_muki[num] = app.gchr_make_muki[num];	/* 方向 */
		app.gchr_ang[num] = app.gchr_make_ang[num];	// 角度まで追加
	}


	/*==============================================================
	 top_draw_chr_init()
	   最上位描画リストをリセットする
       引数：GameLib
	  戻値：
	  ==============================================================*/
	private void top_draw_chr_init(GameLib app){	
		// Called before a frame's requests, since requests only append up to the count.
		app.top_draw_cnt = 0 ;						/* キャラクタを0体クリア */
	}

	/*==============================================================
	 top_draw_chr_req()
	   最上位描画リストに登録する
       引数：GameLib, idx,x座標,y座標,キャラ番号,アルファ値,RGBアルファ値,影フラグ,画像モード
	  戻値：
	  ==============================================================*/
	private void top_draw_chr_req(GameLib app, int idx, int x, int y, short pat, int alpha, int rgb_alpha, int kage, int img_mode){
		int up_tb;

		// Only two entries fit, and further requests are dropped. The current trans_mode is
		// captured so the entry draws with the mode in effect at request time.
		if(app.top_draw_cnt < 2) {
			up_tb = app.top_draw_cnt;
			app.top_draw_idx[up_tb] = idx;			/* とりあえずキャラのIdx番号登録 */
			app.top_draw_x[up_tb] = x;				/* X座標 */
			app.top_draw_y[up_tb] = y;				/* Y座標 */
			app.top_draw_pat[up_tb] = pat;			/* 何番目のキャラパターンに登録するのか決める */
			app.top_draw_alpha[up_tb] = alpha;		/* アルファ */
			app.top_draw_rgb_alpha[up_tb] = rgb_alpha;		/* アルファ */
			app.top_draw_kage[up_tb] = kage;		/* 影表示フラグ */
			app.top_draw_mode[up_tb] = app.trans_mode;
			app.top_draw_img_mode[up_tb] = (short)img_mode;
			app.top_draw_cnt++;						/* 登録数を1体進める */
		}
	}

	/*==============================================================
	 top_draw_chr_disp()
	   最上位描画リストに登録された物を描画する
       引数：GameLib
	  戻値：
	  ==============================================================*/
	private void top_draw_chr_disp(GameLib app){
		// Each entry's trans_mode is restored before drawing and reset to 0 after the loop. Fully
		// opaque entries use draw_chr and others use draw_chr_alpha, with a shadow offset of 0. A
		// non-zero img_mode draws a raw pattern through draw_ptn_sub2 in both cases.
		for(int up=0 ; up<app.top_draw_cnt ; up++) {
			
			app.trans_mode = app.top_draw_mode[up];
			
			if(app.top_draw_alpha[up] == 100 && app.top_draw_rgb_alpha[up] == 100){
				if(app.top_draw_img_mode[up] == 0){
				/* キャラを描画する */
					draw_chr(app, app.top_draw_idx[up],app.top_draw_x[up],app.top_draw_y[up],app.top_draw_pat[up],app.top_draw_kage[up],0);	
				}else{

					draw_ptn_sub2(app, app.top_draw_pat[up],app.top_draw_x[up],app.top_draw_y[up],100,100,0,app.top_draw_alpha[up],app.top_draw_rgb_alpha[up],0,0,0,0,0,0);
				}
			}else{
				if(app.top_draw_img_mode[up] == 0){
				/* キャラを描画する */
					draw_chr_alpha(app, app.top_draw_idx[up],app.top_draw_x[up],app.top_draw_y[up],app.top_draw_pat[up],app.top_draw_alpha[up],app.top_draw_rgb_alpha[up],app.top_draw_kage[up],0);	
				}else{
				/* 図形を描画する */
					draw_ptn_sub2(app, app.top_draw_pat[up],app.top_draw_x[up],app.top_draw_y[up],100,100,0,app.top_draw_alpha[up],app.top_draw_rgb_alpha[up],0,0,0,0,0,0);
				}
			}
		}
		
		app.trans_mode = 0;
	}

	
	/*==============================================================
	 draw_chr_alpha()
	   透過付きキャラクタを描画する
       引数：GameLib,idx,x座標,y座標,キャラ番号,アルファ,RGBアルファ,影フラグ,影オフセット
	  戻値：
	  ==============================================================*/
	private void draw_chr_alpha(GameLib app, int idx, int x, int y, short pat, int alpha, int rgb_alpha, int kage, int kage_ofy){
		int dest_sw, ax, ay;
		int up, uaa, uab;
		pat *= 6;
		// Height, width and cut origin come from the pattern's six-short entry; ax/ay shift the
		// sprite so its anchor sits at x,y.
		dest_sw = chr_ptn[pat+3]&0xff;
		ax = chr_ptn[pat+4];
		ay = chr_ptn[pat+5];
		
		/* キャラ幅算出 */
		up = chr_ptn[pat+2]&0xff;						// 一時保存
		
		// Horizontal visibility window in map pixels, widened by half a screen on each side when
		// zoom is active. Vertical position is not checked.
		uaa = -screen_ofx;
		uab = app.scr_put_dot_size_x;
		
		if(layer_zoom[1] != 1.0f || zoom_normal_flg != 0){
			uaa -= screen_width/2;
			uab += screen_width/2;
		}
		
		// Returns when the sprite lies fully right of uab or ends at or left of uaa. E.g. uab 320,
		// left edge 330, width 20: up becomes -10 and nothing is drawn.
		if(x-ax+up > uab){							// 右側チェック
			up = uab-(x-ax);
			
			if(up <= 0)								// 画面外
				return;
		}else if(x-ax+up <= uaa)					// 左側チェック
			return;

		// The scroll offset is added only after culling, so culling works in unscrolled
		// coordinates.
		x += app.scr_ofs_x;							// スクロールオフセット加算
		y += app.scr_ofs_y;
		
		/* 影表示 */
		if(kage != 0){
			// Shadow pattern 75 is drawn at 70% of the sprite alpha, e.g. alpha 50 gives 35.
			int sd = (70*alpha)/100;
			draw_ptn_sub2(app, 75,x+1-ax,y+kage_ofy,100,100,0,sd,100,0,0,0,0,0,0);	// 影は可変にする
		}
		
		// sprite_hanten_flg is cleared at the end, so the flip applies only to this sprite.
		if(app.trans_mode == 4){// 画像の反転フラグ
			shared_data.sprite_hanten_flg = 1;
		}
		
		/* 回転・透過・鏡面 */
		int ox = 0;
		int oy = 0;
		int rgb_mode = 0;
		int rot = 0;
		
		// The low two bits of trans_mode pick a 0, 90, 180 or 270 degree turn about the sprite
		// centre. Mode 4 has low bits 0, so it flips without rotating, and mode 5 turns 90.
		int type = app.trans_mode & 3;
		if(type != 0) {// 回転
			up = chr_ptn[pat+2]&0xff;					// 絶対表示幅
			
			rot = type*90;
			ox = up/2;
			oy = dest_sw/2;
		}
		
		// alpha_mode 1 selects additive blending through flag 0x1000.
		if(shared_data.alpha_mode == 1){// 加算合成
			rgb_mode = 0x1000;
		}
		
		SprReqSub(shared_data.all_img[idx], x-ax, y-ay, chr_ptn[pat], chr_ptn[pat+1], chr_ptn[pat+2], dest_sw,
		 							 ox, oy, 100, 100, rot, -1, rgb_mode, alpha, rgb_alpha );
													
		shared_data.sprite_hanten_flg = 0;
	}

	/*==============================================================
	 draw_chr()
	   透過無しキャラクタを描画する
       引数：GameLib,idx,x座標,y座標,キャラパターン,影フラグ,影オフセット
	  戻値：
	  ==============================================================*/
	private void draw_chr(GameLib app, int idx, int x, int y, short pat, int kage , int kage_ofy){
		int dest_sw, ax, ay;
		int[] cutData = new int[4] ;
		int up;
		pat *= 6;
		dest_sw = chr_ptn[pat+3]&0xff;
		ax = chr_ptn[pat+4];
		ay = chr_ptn[pat+5];
		
		/* キャラ幅算出 */
		up = chr_ptn[pat+2]&0xff;						// 一時保存
		
		int uaa = -screen_ofx;
		int uab = app.scr_put_dot_size_x;
		
		if(layer_zoom[1] != 1.0f || zoom_normal_flg != 0){
			uaa = -screen_ofx-screen_width/2;
			uab = app.scr_put_dot_size_x+screen_width/2;
		}
		
		if(x-ax+up > uab){							// 右側チェック
			up = uab-(x-ax);
			
			if(up <= 0)								// 画面外
				return;
		}else if(x-ax+up <= uaa)					// 左側チェック
			return;

		x += app.scr_ofs_x;							// スクロールオフセット加算
		y += app.scr_ofs_y;
		
		/* 影表示 */
		if(kage != 0){
			draw_ptn_sub2(app, 75,x+1-ax,y+kage_ofy,100,100,0,70,100,0,0,0,0,0,0);
		}
		
		if(app.trans_mode == 4){// 画像の反転フラグ
			shared_data.sprite_hanten_flg = 1;
		}
	
		// Image type 1 draws through IdrawImageNumCut and type 2 through drawTex_cut; any other
		// type draws only the shadow.
		if(app.img_type_tbl[idx] == 1){
			IdrawImageNumCut(idx,x-ax,y-ay,chr_ptn[pat],chr_ptn[pat+1],chr_ptn[pat+2],dest_sw);
		}else if(app.img_type_tbl[idx] == 2){
			int up2 = x -ax;
			int uv2 = y -ay;
			
			cutData[0] = chr_ptn[pat]&0xff;
			cutData[1] = chr_ptn[pat+1]&0xff;
			int up3 = up;
			int uv3 = dest_sw;
			
			// Clipping at the left and top only decides whether anything is visible. drawTex_cut
			// still gets the unclipped position and full size. E.g. left edge -10 with width 8
			// leaves -2, so it is skipped.
			if(up2<0) {
				up3 += up2;
				up2=0;
			}
			if(uv2<0) {
				uv3 += uv2;
				uv2=0;
			}
			
			if(up3 >0 && uv3 >0) {
				cutData[2] = chr_ptn[pat+2]&0xff;
				cutData[3] = chr_ptn[pat+3]&0xff;
				drawTex_cut(app, idx, x-ax, y-ay, 0,0,1,cutData);
			}
		}

		
		shared_data.sprite_hanten_flg = 0;
	}
	
	/*==============================================================
	 draw_chr_trans()
	   反転・回転指定付きでキャラクタを描画する
       引数：GameLib,idx,x座標,y座標, キャラパターン,反転・回転フラグ, 透過率
	  戻値：
	  ==============================================================*/
	private void draw_chr_trans(GameLib app, int idx, int x, int y, short[] tbl, int flg, int alpha){
		int dest_sw, ax, ay;
		int[] cutData = new int[4] ;
		
		// Unlike draw_chr, the anchor here is read as an unsigned byte. Position is used as given,
		// with no culling or scroll offset.
		dest_sw = tbl[3]&0xff;
		ax = tbl[4]&0xff;
		ay = tbl[5]&0xff;
		
		if(flg == 8)
			shared_data.sprite_hanten_flg = 1;

		if(app.img_type_tbl[idx] == 1){
			IdrawImageNumCut(idx,x-ax,y-ay,tbl[0],tbl[1],tbl[2],dest_sw);
		}else if(app.img_type_tbl[idx] == 2){
			// Only these exact values map to a mode, so a combination such as 3 falls to normal
			// drawing.
			switch(flg){
				case 1:
					app.trans_mode = 1;
					break;
				case 4:
					app.trans_mode = 3;
					break;
				case 2:
					app.trans_mode = 2;
					break;
				case 8:
					app.trans_mode = 4;
					break;
				case 16:
					app.trans_mode = 5;
					break;
				case 32:
					app.trans_mode = 6;
					break;
				case 64:
					app.trans_mode = 7;
					break;
				default:				// 通常描画
					app.trans_mode = 0 ;
					break;
			}
				
			int up = x-ax;
			int uv = y-ay;
			cutData[0] = tbl[0]&0xff;
			cutData[1] = tbl[1]&0xff;
			int up2 = cutData[2] = tbl[2]&0xff;
			int uv2 = cutData[3] = tbl[3]&0xff;	

			if(up<0) {
				up2+=up;
				up=0;
			}
			if(uv<0) {
				uv2+=uv;
				uv=0;
			}

			// Odd modes rotate by 90 or 270 degrees (low bits 1 or 3), so the visible width and
			// height are swapped before the check.
			if(app.trans_mode == 1 || app.trans_mode == 3 || app.trans_mode == 5 || app.trans_mode == 7) {
	    		cutData[2] = up2;
	    		up2 = uv2;
	    		uv2 = cutData[2];
			}
			
			if(up2 >0 && uv2 >0) {
				drawTex_cut(app, idx, x-ax, y-ay, alpha, 0,1,cutData);	// Texを使用
			}
			// Reset so the mode does not carry into later draws that read trans_mode.
			app.trans_mode = 0;
		}

		shared_data.sprite_hanten_flg = 0;
	}

	/*==============================================================
	 draw_chr_tbl()
	   ポインタのポインタで透過無しキャラクタを描画する
       引数：GameLib,idx,x座標,y座標, キャラパターン
	  戻値：
	  ==============================================================*/
	private void draw_chr_tbl(GameLib app, int idx, int x, int y, short[] tbl){
		int dest_sw, ax, ay;
		int[] cutData = new int[4] ;
		
		dest_sw = tbl[3]&0xff;
		ax = tbl[4]&0xff;
		ay = tbl[5]&0xff;
		
		// Same steps as draw_chr_trans without flip or rotation, taking the six-value pattern
		// directly instead of an index into chr_ptn.
		if(app.img_type_tbl[idx] == 1){
			IdrawImageNumCut(idx,x-ax,y-ay,tbl[0],tbl[1],tbl[2],dest_sw);
		}else if(app.img_type_tbl[idx] == 2){
				
			int up = x-ax;
			int uv = y-ay;
			cutData[0] = tbl[0]&0xff;
			cutData[1] = tbl[1]&0xff;
			int up2 = cutData[2] = tbl[2]&0xff;
			int uv2 = cutData[3] = tbl[3]&0xff;	

			if(up<0) {
				up2+=up;
				up=0;
			}
			if(uv<0) {
				uv2+=uv;
				uv=0;
			}

			if(up2>0&&uv2>0) {
				drawTex_cut(app, idx, x-ax, y-ay, 0,0,1,cutData);		// Texを使用
			}
		}
	}

	/*==============================================================
	 chr_pat_get()
	   キャラクターのパターンを取得する
       引数：GameLib,キャラ番号,向き,表示パターンのコマ数
	  戻値：パターン番号アドレス
	  ==============================================================*/
	private int chr_pat_get(GameLib app, int chr, int muki, int cnt){
		int pat;

		// image_ptn gives the image's current pattern number, which the sub step turns into a
		// chr_ptn index.
		pat = app.image_ptn[chr];					// パターン番号
		pat = chr_pat_get_sub(app, pat, muki, cnt);
		return pat;
	}


	private int chr_pat_get_sub(GameLib app, int pat, int muki, int cnt){
		
		// With bit 0x8000 set, the low 15 bits are used directly as the pattern. Otherwise the
		// table is read at column muki*4 + frame, where frame is cnt/8 for four-frame patterns and
		// cnt/6 for others. E.g. muki 2, cnt 13 gives column 9 or 10. cnt from 32 (or 24) reaches
		// the next direction's columns.
		if((pat&0x8000) == 0){						// パターン番号取得
			
			if(pat <= KEY_DIR_19 || (pat >= KEY_DIR_SC_DN && pat <= KEY_DIR_ASTER)){			// 4コマアニメ
				pat = chr_ptn_tbl[pat][muki*4+cnt/2/4];
			}else{
				pat = chr_ptn_tbl[pat][muki*4+cnt/2/3];
			}
			
		}else{
			pat &= 0x7fff;
		}
		
		return pat;
	}

	/*==============================================================
	 gchr_draw_chr()
	   キャラクタを描画する
       引数：GameLib,idx,x座標,y座標,キャラ番号,アルファ,RGBアルファ,影フラグ,影オフセット
	  戻値：
	  ==============================================================*/
	private void gchr_draw_chr(GameLib app, int idx, int x, int y, short pat, int alpha, int rgb_alpha, int kage, int kage_ofy){
		/* 透過がなければ透過無しルーチンへ */
		 if(alpha == 100 && rgb_alpha == 100 && shared_data.alpha_mode!=1){
			// The opaque path is used only when both alphas are 100 and additive mode is off,
			// because draw_chr does not apply alpha_mode.
			draw_chr(app, idx,x,y,pat,kage,kage_ofy);
		}else{			
			draw_chr_alpha(app, idx,x,y,pat,alpha,rgb_alpha,kage,kage_ofy);
		}
	}
}
