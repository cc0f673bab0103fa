/*
 * Runs the battle side of gameSystem. It picks and queues attack effects, revives fallen
 * characters, decides whether a skill may be used, and pushes a damage value through a long chain
 * of buff, equipment, attribute and flag modifiers. It also draws status icons over monsters and
 * drives per-status counters that decide when a status wears off. Every method works on the
 * GameLib passed in: indices below app.btl_ply_max are party members, the rest are monsters, and
 * monster tables are indexed by idx minus btl_ply_max. stat_counter_set arms a counter that
 * stat_counter_reset later advances and rolls against. The damage and target checks read the
 * current skill through app.skillIdxSta.
 */
using UnityEngine;
using System;

public partial class gameSystem{
    /// <summary>
    /// Indexed by monster image number; btl_stat_ptn_draw reads entries [1], [3] and [4] to shift
    /// the icon anchor vertically.
    /// </summary>
    short[][] btl_mon_tap_aera_ofs_tbl;
    /// <summary>
    /// Two values per monster image number: [img*2] is the effect number and [img*2+1] is added to
    /// the base wait passed to effect_request.
    /// </summary>
    short[] btl_mon_atk_efe_dat;


    /// <summary>
    /// Indexed by the status icon count minus one (clamped to 1..6), giving how far left the status
    /// icon row starts.
    /// </summary>
    sbyte[] pos_back_tbl;
    /// <summary>
    /// Indexed by num-1, where num comes from st_icon_draw_num_get mode 0, giving the left shift of
    /// the buff icon group.
    /// </summary>
    short[] pos_back_tbl2;


    /// <summary>
    /// Effect number per weapon type; only types 0..3 that fall inside the table are looked up.
    /// </summary>
    short[] buki_effect_no_tbl;

	/// <summary>
	/// Places the effect at the target and requests the normal-attack effect, returning the index
	/// effect_request gives back. tag_idx is one-based: the target character is tag_idx-1, while
	/// tag_idx itself goes to effect_request.
	/// </summary>
	int btl_nor_atk_efe_set( GameLib app, int use_idx, int tag_idx ){
		int		efe_idx	= -1;
		int		jp, wep, def;
		int		spd		= 0;
		int		kodou	= 5;

		efe_pos_set( app, tag_idx-1, 0 );

		if( use_idx < app.btl_ply_max ){
			wep	= get_wep_type( app, app.scr_hensu[269+use_idx], 0 );
			// A party member whose scr_hensu[269+use_idx] value is 2 gets a wait of 0, so its
			// effect starts at once; others wait app.atk_btl_wait (spd stays 0).
			if( app.scr_hensu[269+use_idx] == 2 ){
				efe_idx	= effect_request( get_btl_atk_efe_no( app, wep ), app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], tag_idx, 0, 1, tag_pos_vec_get( app, use_idx ), tag_pos_vec_get( app, tag_idx-1 ) );	// ロリータはすぐ効果を出す
			}else{
				efe_idx	= effect_request( get_btl_atk_efe_no( app, wep ), app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], tag_idx, app.atk_btl_wait+spd, 1, tag_pos_vec_get( app, use_idx ), tag_pos_vec_get( app, tag_idx-1 ) );
			}
		}else{
			// When scr_hensu[317] is 87 or 94, every attacking monster except index btl_ply_max+1
			// uses KEY_DIR_8 as its base wait instead of 5.
			if( app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94 ){	// 戦車やバハとの対戦は別の挙動あり
				if( use_idx != app.btl_ply_max+1 ){
					kodou	= KEY_DIR_8;
				}
			}
			// Monster object slots start at 8, so the first monster (use_idx == btl_ply_max) maps
			// to cobj_data_obj[8].
			now_act_ply_obj		= GSYS.cobj_data_obj[8+use_idx-app.btl_ply_max];
			efe_idx	= effect_request( btl_mon_atk_efe_dat[app.btl_chr_img_no[use_idx]*2], app.efe_pos[0], app.efe_pos[1], app.efe_pos[2],
									  tag_idx,  kodou+btl_mon_atk_efe_dat[app.btl_chr_img_no[use_idx]*2+1],  btl_efe_size_get( app, tag_idx-1 ),  tag_pos_vec_get( app, use_idx ),  tag_pos_vec_get( app, tag_idx-1 ) );	// 動き反映あり.吹き飛ばし可能あり.
		}
		return	efe_idx;
	}

	/// <summary>
	/// Falls back to effect 130 for weapon type 4 and above or a type past the table end; e.g. ply
	/// 5 gives 130.
	/// </summary>
	int get_btl_atk_efe_no( GameLib app, int ply ){
		int		efe_no	= 130;
		if( ply < 4 ){
			if( ply >= buki_effect_no_tbl.Length ){
				efe_no	= 130;
			}else{
				efe_no	= buki_effect_no_tbl[ply];
			}
		}
		return	efe_no;
	}

	/// <summary>
	/// Restores HP to dat percent of max, or for dat of 0 or less to 12000 capped at max. It then
	/// clears most flags and statuses, puts the character back in the action queues, and updates
	/// side-specific counters and models. Example: max 3000 with dat 50 gives 1500; max 9000 with
	/// dat 0 gives 9000.
	/// </summary>
	void revival_set( GameLib app, int idx, int dat ){
		int		mst, cnt = 0;

		if( dat > 0 ){
			// The Int32 cast and multiply-before-divide keep the percentage exact to the integer,
			// e.g. 8000*25/100 = 2000.
			app.btl_chr_hp[idx]	= ( Int32 )app.btl_chr_hp_max[idx] * dat / 100;
		}else{
			app.btl_chr_hp[idx]	= 12000;		// さっとめも蘇生時は最大１２０００
			if( app.btl_chr_hp[idx] > app.btl_chr_hp_max[idx] ){
				app.btl_chr_hp[idx]	= app.btl_chr_hp_max[idx];
			}
		}
		// add_para_hosei_dam_get tests the parity of btl_chr_hp_write, so it must match the new
		// HP.
		app.btl_chr_hp_write[idx]	= app.btl_chr_hp[idx];

		// Each AND keeps only the masked bits, so every other flag and status bit is cleared by
		// revival.
		app.btl_chr_flg[idx]	&= 0x2000000;
		app.btl_chr_flg2[idx]	&= 0x05400400;
		app.btl_chr_flg3[idx]	&= 0x00010094;

		app.btl_chr_stat[idx]	= 0;

		app.btl_act_que_time_cnt[idx]	= app.btl_act_stn_time*KEY_DIR_8;

		// btl_chr_death is lowered first so the slot index counts the revived character; e.g. 8
		// characters with 3 dead become 2 dead and idx lands in slot 5.
		app.btl_chr_death--;
		app.btl_act_que_tbl[app.btl_chr_max-app.btl_chr_death-1]	= ( short )idx;

		if( idx < app.btl_ply_max ){
			// A nonzero btl_chr_vector is reset to 0 and the model is rotated 180 degrees around
			// Y; party objects are addressed by their scr_hensu slot number.
			if( app.btl_chr_vector[idx] != 0 ){
				app.btl_chr_vector[idx]	= 0;

				M_postRotate2( 0+app.scr_hensu[269+idx], 0, 180, 0 );
			}
			mst	= app.scr_hensu[269+idx];
			// The new HP is also stored into scr_hensu through sint_set2, using slots 394+mst and
			// 1115+mst.
			sint_set2( app, app.scr_hensu, 394+mst, 1115+mst, app.btl_chr_hp[idx] );		// 現在ＨＰ

			btl_animation_req( mst, KEY_DIR_4, 0.05f, 1 );
			btl_animation_req( mst, motion_chg_chk( app, idx, 1 ), 0, 2 );
			obj_ani_end_set( app, KEY_DIR_5, 0+mst, 5 );
			app.btl_ply_death--;
		}else{
			if( app.btl_chr_vector[idx] != 0 ){
				app.btl_chr_vector[idx]	= 0;

				M_postRotate2( 8+idx-app.btl_ply_max, 0, 180, 0 );
			}

			// Monster side: restores the btl_mst_max count, the death turn and the attribute byte
			// from monster_dat_tbl column 11. It then raises forward_cnt for row 0 or back_cnt
			// otherwise.
			app.btl_mst_max++;
			app.btl_chr_death_turn[idx-app.btl_ply_max]	= 0;
			app.btl_mst_zoku[idx-app.btl_ply_max]		= ( sbyte )app.monster_dat_tbl[idx-app.btl_ply_max][11];
			if( app.btl_chr_pos[idx] == 0 ){
				app.forward_cnt++;
			}else{
				app.back_cnt++;
			}
		}
		app.btl_act_que_tbl_back[app.btl_chr_max-app.btl_chr_death-1]	= ( short )idx;

		// Runs last, after the character is fully counted as alive again.
		jskill_chk( app, idx );
	}

	/// <summary>
	/// Returns 0 when the skill may be used and 1 otherwise. Each later check only runs while NGflg
	/// is still 0, so the count never passes 1.
	/// </summary>
	int skill_use_chk( GameLib app, int chr, int skill_no, int sp, int mode ){
		int		sp_val;
		int		NGflg	= 0;
		int		up, uv, yuv;
		int		loopPtn = 1;

		// While a selection is pinned (not -1), any other skill number returns 1 at once.
		if( app.btl_skl_use_select != -1	&&
			app.btl_skl_use_select != ( short )skill_no )
		{
			return loopPtn;
		}

		if( NGflg == 0 ){
			if( mode == 1 ){
				int  nc	= btl_narabi_idx_get( app, chr );

				if( skill_no < KEY_ALL_WORK_IDX ){
					// Skills whose number mod KEY_DIR_18 is in [KEY_DIR_6, KEY_DIR_14) or equals
					// KEY_DIR_17 need flg3 bit 0x00010000 on the character's narabi index.
					if( (( skill_no%KEY_DIR_18 >= KEY_DIR_6 )			&&
						 ( skill_no%KEY_DIR_18 < KEY_DIR_14 ))				||
						( skill_no%KEY_DIR_18 == KEY_DIR_17 ))			// 「グレイヴ」４「フォトン」３「パニッシュ」２「ラ・グレイヴ」２
					{
						if( ( app.btl_chr_flg3[nc] & 0x00010000 ) == 0 ){		// ハイテンション状態ではない
							++NGflg;
						}
					}
					if( NGflg == 0 ){
						// Numbers mod KEY_DIR_18 of KEY_DIR_14 or more need bcombo_ply_flg; any
						// other skill is then checked only against the SP cost from
						// ace_shouhi_sp_get.
						if( ( skill_no%KEY_DIR_18 >= KEY_DIR_14 )	&&
							!app.bcombo_ply_flg	)
						{
							++NGflg;
						}else{
							sp_val	= ace_shouhi_sp_get( app, nc, skill_data_tbl[skill_no][0], skill_no );
							if( sp < sp_val ){
								++NGflg;
							}
						}
					}
				}else{
					sp_val	= ace_shouhi_sp_get( app, nc, skill_data_tbl[skill_no][0], skill_no );
					if( sp < sp_val ){
						++NGflg;
					}
				}
			}else{
				int  nc	= btl_narabi_idx_get( app, chr );

				if( sp < ace_shouhi_sp_get(app,nc,skill_data_tbl[skill_no][0], skill_no) ){
					++NGflg;
				}
			}
			if( NGflg == 0 )
			{
				// In mode 0 a skill that passed the SP check still fails unless column 2 is 9 or
				// 11, or column 8 or 9 is 79.
				if( mode == 0 && skill_data_tbl[skill_no][2] != 9 && skill_data_tbl[skill_no][2] != 11
				&& skill_data_tbl[skill_no][8] != 79 && skill_data_tbl[skill_no][9] != 79	)		// 挑発　とか大技以外はダメ
				{
					++NGflg;
				}
			}
		}

		return	NGflg;
	}

	/// <summary>
	/// Mode 0 applies str/def buffs and mode 1 applies mnd/mdef buffs; then a fixed sequence of
	/// multipliers follows. Every step uses integer math rounding toward zero, so reordering steps
	/// changes results.
	/// </summary>
	int add_para_hosei_dam_get( GameLib app, int use_idx, int target_idx, int dam, int mode ){
		
		if( mode == 0 ){
			if( ( app.btl_chr_add_str[use_idx]+app.btl_chr_add_str2[use_idx] ) != 0 ){
				// Positive totals count the first buff twice: dam 1000, add_str 10, add_str2 5
				// gives 1000+1000*25/100 = 1250. Negative totals use the plain sum.
				if( (app.btl_chr_add_str[use_idx]+app.btl_chr_add_str2[use_idx]) > 0 ){
					dam +=	dam*(( app.btl_chr_add_str[use_idx]<<1 )+app.btl_chr_add_str2[use_idx])/100;
				}else{
					dam +=	dam*( app.btl_chr_add_str[use_idx]+app.btl_chr_add_str2[use_idx])/100;
				}
			}
			// Effect 174 ignores positive defense buffs but still applies negative ones; def -20
			// turns 1000 into 1000-1000*(-20)/100 = 1200.
			if( skill_data_tbl[app.skillIdxSta][8] != 174 || (app.btl_chr_add_def[target_idx]+app.btl_chr_add_def2[target_idx]) < 0 ){
				if( (app.btl_chr_add_def[target_idx]+app.btl_chr_add_def2[target_idx]) != 0 ){
					dam -=	dam*( app.btl_chr_add_def[target_idx]+app.btl_chr_add_def2[target_idx] )/100;
				}
			}
			// Effects 233 and 234 add half depending on the parity of the attacker's hp_write;
			// e.g. hp_write 500 with 233 gives 1.5 times.
			if( skill_data_tbl[app.skillIdxSta][8] == 233 ){	// 攻撃力の高低差（陽
				if( app.btl_chr_hp_write[use_idx]%2 == 0 ){
					dam	+= dam/2;
				}
			}else if( skill_data_tbl[app.skillIdxSta][8] == 234 ){	// 攻撃力の高低差（月
				if( app.btl_chr_hp_write[use_idx]%2 != 0 ){
					dam	+= dam/2;
				}
			}
		}else if( mode == 1 ){
			if( (app.btl_chr_add_mnd[use_idx]+app.btl_chr_add_mnd2[use_idx]) != 0 ){
				if( (app.btl_chr_add_mnd[use_idx]+app.btl_chr_add_mnd2[use_idx]) > 0 ){
					dam +=	dam*(( app.btl_chr_add_mnd[use_idx]<<1 )+app.btl_chr_add_mnd2[use_idx] )/100;
				}else{
					dam +=	dam*( app.btl_chr_add_mnd[use_idx]+app.btl_chr_add_mnd2[use_idx])/100;
				}
			}
			if( (app.btl_chr_add_mdef[target_idx]+app.btl_chr_add_mdef2[target_idx]) != 0 ){
				// Effect 220 skips positive mdef. Here a negative total doubles the first term,
				// the reverse of the buff weighting above.
				if( skill_data_tbl[app.skillIdxSta][8] != 220 || (app.btl_chr_add_mdef[target_idx]+app.btl_chr_add_mdef2[target_idx]) < 0 )
				{
					if( (app.btl_chr_add_mdef[target_idx]+app.btl_chr_add_mdef2[target_idx]) < 0 ){
						dam -=	dam*(( app.btl_chr_add_mdef[target_idx]<<1 )+app.btl_chr_add_mdef2[target_idx] )/100;
					}else{
						dam -=	dam*( app.btl_chr_add_mdef[target_idx]+app.btl_chr_add_mdef2[target_idx] )/100;
					}
				}
			}
		}

		if( target_idx >= app.btl_ply_max ){									// vs モンスター……属性判定
			// Subtracting dam>>1 keeps the larger half: 7 becomes 4.
			if( mode == 0 && ( app.btl_chr_flg2[target_idx] & SYS_KEY_BUTTON_MOVE_END ) != 0 && ( app.btl_chr_flg2[target_idx] & 0x80000000 ) == 0 )	// ダメージ１／２
			{
				dam	-= dam >> 1;
			}
			
			if( ( app.monster_dat_tbl[target_idx-app.btl_ply_max][KEY_DIR_7]&0x00004000 ) != 0 && skill_data_tbl[app.skillIdxSta][8] == 229 ){	// 闇属性に光属性
				dam	=	dam*150/100;
			}

			// On an attribute match with column 11, the bonus is column KEY_DIR_0 percent, or
			// KEY_DIR_ANA_ALL percent when column KEY_DIR_1 is 98.
			if( skill_data_tbl[app.skillIdxSta][8] == 109 || skill_data_tbl[app.skillIdxSta][9] == 109 ){			// 敵属性ダメ＋「ああ」●％
				if( ( app.btl_mst_zoku[target_idx-app.btl_ply_max]&skill_data_tbl[app.skillIdxSta][11] ) != 0 ){
					if( skill_data_tbl[app.skillIdxSta][KEY_DIR_1] != 98 ){
						dam += dam * skill_data_tbl[app.skillIdxSta][KEY_DIR_0] / 100;
					}else{// 光属性に闇属性
						dam += dam * KEY_DIR_ANA_ALL / 100;
					}
				}
			}
			if( ( chr_soubi_chk( app, use_idx, 0x0000004d ) != 0 ||					// 獣の剣……獣
				  chr_soubi_chk( app, use_idx, 0x00000075 ) != 0 ||					// 冥王の剣……獣
			      chr_soubi_chk( app, use_idx, 0x00000061 ) != 0 ) && 				// 雷鳴の剣……獣
			      ( app.btl_mst_zoku[target_idx-app.btl_ply_max]&0x10 ) != 0  )	// エイム属性
			{
				dam	+= dam/2;
			}
			// Only one of these applies: equipment 0x78 gives +60% against attribute bit 0x10,
			// otherwise 0x7d gives +50% against bit 0x8.
			if( chr_soubi_chk( app, use_idx, 0x00000078 ) != 0 ){				// 冥王の刃……獣
				if( ( app.btl_mst_zoku[target_idx-app.btl_ply_max]&0x10 ) != 0  ) dam	+= dam*6/10;
			}else if( chr_soubi_chk( app, use_idx, 0x0000007d ) != 0 ){
				if( ( app.btl_mst_zoku[target_idx-app.btl_ply_max]&0x8 ) == 0x8  ){
					dam	+= dam/2;
				}
			}
		}
		
		// Only the first matching attacker attribute in the order 0x10, 0x8, 0x2, 0x4, 0x1 is
		// checked. For 0x10 the -30% armor and the -50% item can both apply.
		if( use_idx >= app.btl_ply_max ){										// モンスターの攻撃
			if( ( app.btl_mst_zoku[use_idx-app.btl_ply_max]&0x10 ) != 0 ){//エイム属性
				if( chr_soubi_chk( app, target_idx, 0x000000b2 ) != 0 ||		//ヤシャの鎧……エイム半減
				    chr_soubi_chk( app, target_idx, 0x000000b3 ) != 0 ||		//ヤシャのサヤ……エイム半減
				    chr_soubi_chk( app, target_idx, 0x000000b4 ) != 0 )			//ヤシャの小手……エイム半減
				{
					dam	-= dam*3/10;
				}
				if( chr_soubi_chk( app, target_idx, 0x000000fd ) != 0 )	//滅びを迎えし薙刀……その３６「エイム半減」
				{
					dam	-= dam/2;
				}
			}else if( ( app.btl_mst_zoku[use_idx-app.btl_ply_max]&0x8 ) == 0x8 ){//クローン属性
				if(  chr_soubi_chk( app, target_idx, 0x000000fe ) != 0 ){		//永久を迎えし薙刀……その３９「クローン半減」
					dam	-= dam/2;
				}
			}else if( ( app.btl_mst_zoku[use_idx-app.btl_ply_max]&0x2 ) == 0x2 ){//メタル属性
				if( chr_soubi_chk( app, target_idx, 0x000000ff ) != 0 ){		//破壊を迎えし薙刀……その４２「メタル半減」
					dam	-= dam/2;
				}
			}else if( ( app.btl_mst_zoku[use_idx-app.btl_ply_max]&0x4 ) == 0x4	 ){//キラー属性
				if( chr_soubi_chk( app, target_idx, 0x00000100 ) != 0 ){		//狩りを迎えし薙刀……キラー半減
					dam	-= dam/2;
				}
			}else if( ( app.btl_mst_zoku[use_idx-app.btl_ply_max]&0x1 ) == 0x1	 ){//火属性
				if( chr_soubi_chk( app, target_idx, 0x00000101 ) != 0 ){		//浄化を迎えし薙刀……火半減
					dam	-= dam/2;
				}
			}
		}
		
		//　静謐の海（１０８）相手がキラーならダメージ増加
		if( target_idx >= app.btl_ply_max && (app.monster_dat_tbl[target_idx-app.btl_ply_max][KEY_DIR_7]&0x00001000) != 0 ){
			if((skill_data_tbl[app.skillIdxSta][8] == 124 || skill_data_tbl[app.skillIdxSta][9] == 124)){
				dam	+= dam/2;
			}
		}else if( skill_data_tbl[app.skillIdxSta][9] == 179 ){	//　未来の世界（１７９）
			dam = dam*skill_data_tbl[app.skillIdxSta][KEY_DIR_0]/100;
		}
		
		if( ( app.btl_chr_flg2[use_idx]&0x00000800 ) != 0 ){
			dam	+= dam*KEY_DIR_18/100;
		}
		if( ( app.btl_chr_flg2[use_idx]&0x00000100 ) != 0 ){
			// dam+dam*4 makes five times; with the next flag also set the result is fifteen times.
			dam	+= dam*4;
		}
		if( ( app.btl_chr_flg2[use_idx]&0x00100000 ) != 0 ){
			dam	+= dam*2;
		}
		
		if( ( app.btl_chr_stat[use_idx] & 0x00004000 ) != 0 ){	// 攻撃上げ
			dam	+=	dam*KEY_DIR_18/100;
		}else if( ( app.btl_chr_stat[use_idx] & 0x00000100 ) != 0 ){	// ちから（王笏「コロナ」に魔笛「トロメア」
			dam	-= dam>>2;
		}
		
		if( ( app.btl_chr_flg3[use_idx] & 0x00010000 ) != 0 && chr_soubi_chk( app, use_idx, 0x000000f9 ) != 0 ){	//その２３「てんしょん」
			dam += dam / 5;
		}
		if( ( app.btl_chr_flg3[target_idx] & 0x00010000 ) != 0 && chr_soubi_chk( app, target_idx, 0x00000103 ) != 0 ){//その３３「てんしょん」
			dam /= 2;
		}
		
		if( ( app.btl_chr_flg2[target_idx] & 0x00020000 ) != 0 ){	// 成長中　アレの半分相当
			dam	>>= 1;
		}
		
		if( ( app.btl_chr_stat[target_idx] & 0x00004000 ) != 0 ){				// 攻撃上げ
			dam	+= dam*KEY_DIR_18/100;
		}
		
		// Only hits across sides double when the target's btl_chr_vector is nonzero.
		if( ( target_idx < app.btl_ply_max && use_idx >= app.btl_ply_max )	||
			( target_idx >= app.btl_ply_max && use_idx < app.btl_ply_max ) )
		{
			if( app.btl_chr_vector[target_idx] != 0 ){
				dam	<<= 1;
			}
		}
		
		if( app.nakama_kougeki_flg == true ) dam >>= 1; //  仲間同士ならダメージ半分

		if( app.skl_combo_num > 0 ){	//	連打ボーナス
			// Adds 10% per five combo hits: 12 hits give 12/5 = 2, so +20%.
			dam += dam*(app.skl_combo_num / 5 )/10;
		}
		// From scr_hensu[20] 0x5f on, a party attacker adds half of its scr_hensu[800+slot]
		// percent; a party target with value 40 takes 1000-300 = 700.
		if( app.scr_hensu[20] >= 0x5f ){		// 適性検査
			if( use_idx < app.btl_ply_max ){
				dam +=	dam*app.scr_hensu[800+app.scr_hensu[269+use_idx]]/100/2;
			}
			if( target_idx < app.btl_ply_max ){
				dam -=	dam*app.scr_hensu[800+app.scr_hensu[269+target_idx]]/100*75/100;
			}
		}
		if( app.btl_com_dat == 9 || app.btl_com_dat == 2 ){
			if( skill_data_tbl[app.skillIdxSta][9]==160 && !app.btl_esc_flg ){	//リオダカ
				dam	>>= 1;
			}
			if( ( app.btl_chr_flg3[use_idx]&0x00010000 ) != 0 && chr_soubi_chk( app, use_idx, 0x0000008a ) != 0 ){	//その２３「てんしょん」
				dam += dam/2;
			}
		}
		if( skill_data_tbl[app.skillIdxSta][8] == 189 || skill_data_tbl[app.skillIdxSta][9] == 189 ){
			if( app.btl_chr_pos[target_idx] != 0 ) dam	>>= 1;			// ２列目以降にはダメージ半分
		}
		
		if( ( app.btl_chr_flg[use_idx] & 0x00800000 ) != 0 ){	// ダメージ２倍（ユーデクス用
			dam	+= dam;
		}
		if( ( app.btl_chr_flg2[use_idx] & 0x02000000 ) != 0 ){	// 全与ダメージ１／２（バインド
			dam /= 2;
		}
		if( ( app.btl_chr_flg2[target_idx] & 0x02000000 ) != 0 ){
			dam	*= 2;
		}
		if( chr_soubi_chk( app, use_idx, 0x000000a5 ) != 0 ){	// 常時攻撃力＋３割
			dam	+= dam*3/10;
		}
		if( chr_soubi_chk( app, target_idx, 0x000000a1 ) != 0 ){	// 常時被ダメージ−
			dam	-= dam/4;
		}
				
		// For effect 187 with these area types, dam_req_num counts the hits already dealt. Skill
		// 192 divides by hits so far plus one (full, half, third). Other cases lose 5% per earlier
		// hit, so the third hit loses 10%.
		if( skill_data_tbl[app.skillIdxSta][8] == 187 ){
			if( ( skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_1 )	||
				( skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_3 )	||
				( skill_data_tbl[app.skillIdxSta][3] == 0x0b )	||
				( skill_data_tbl[app.skillIdxSta][3] == 0x06 )	||
				( skill_data_tbl[app.skillIdxSta][3] == 0x08 )	||
				( skill_data_tbl[app.skillIdxSta][2] == 0x01 )	)
			{
				if( skill_data_tbl[app.skillIdxSta][9] == 192 ){				// 陰（コピー
					dam	/= app.dam_req_num+1;
					++app.dam_req_num;
				}else if( skill_data_tbl[app.skillIdxSta][9] == 226 ){			// 怪人二十面相
					dam	+= ( dam>>1 )*( app.dam_req_num-1 );
				}else{
					dam	-= dam*( app.dam_req_num*5 )/100;
					if( skill_data_tbl[app.skillIdxSta][9] == 197	||					// くろーん（全キャラに影響を与える
						(skill_data_tbl[app.skillIdxSta][2] == 0x01 && skill_data_tbl[app.skillIdxSta][3] == 0x07 )	)
					{
						// For these skills the counter advances only when the target equals
						// dam_req_idx.
						if( app.dam_req_idx == target_idx ){
							++app.dam_req_num;
						}
					}else{
						++app.dam_req_num;
					}
				}
			}
		}
		return	dam;
	}

	/// <summary>
	/// Draws status icons over each monster: living ones in mode 0, otherwise those whose
	/// stat_icon_draw_time is nonzero, which counts down once per call. Up to four buff icons (agl,
	/// str, def, mnd) form a two-column grid, then a row of status icons follows.
	/// </summary>
	void btl_stat_ptn_draw( GameLib app, int mode ){
		int		i, j, h, a, num;
		int		x, y;
		int		ofs		= 0;
		int		stAll	= 0;
		int		idxNum	= 0;
		int		upStt	= 0;
		
		for(h = app.btl_ply_max; h<app.btl_chr_max;h++){

			if(( mode == 0 && app.btl_chr_hp[h] > 0 )								||
				( mode != 0 && h >= app.btl_ply_max && app.stat_icon_draw_time[h-app.btl_ply_max] != 0 ) )
			{

				x = app.btl_chr_down_x[h];
				// The anchor is the foot y minus the scaled height, plus table entry [1], plus 24.
				y = app.btl_chr_down_y[h]
					- app.btl_chr_height[h] *emy_draw_rate_get( app, h ) / 100 + btl_mon_tap_aera_ofs_tbl[(int)app.btl_chr_img_no[h]][1]		// モンスターの判定エリアのＹ座標を補正する（排撃の判定の為。
					+ 24;
				ofs = 0;
				if( app.btl_chr_scale[h,0] <= 1 )
				{
					y =  y - ( int )( app.btl_chr_pos_ofsz[h] * 90 ) + KEY_DIR_20 - ofs;
					if( ( app.btl_chr_flg2[h] & 0x2000000 ) != 0 ) y += KEY_DIR_28;
				}else{
					// Scaled-up monsters are raised by half the extra height that
					// btl_chr_scale[h,1] adds.
					y =  y - ( int )( ( app.btl_chr_scale[h,1]-1 ) * ( app.btl_chr_height[(int)h]+btl_mon_tap_aera_ofs_tbl[(int)app.btl_chr_img_no[h]][3] ) )/2
						- ( int )( app.btl_chr_pos_ofsz[h] * 90 ) + KEY_DIR_20 - ofs;			// 位置補正
					if( ( app.btl_chr_flg2[h] & 0x400000 ) != 0 ) y += btl_mon_tap_aera_ofs_tbl[(int)app.btl_chr_img_no[h]][4];	// 排撃補正
					if( app.big_emy_flg && ( app.monster_dat_tbl[h-app.btl_ply_max][KEY_DIR_7]&0x1000 ) != 0 ) y -= 80;	// アイアンアーム
				}
				if( y < 50 ) y = 50;
				num	= 0;
				if( h >= app.btl_ply_max ){
					// num-1 indexes pos_back_tbl2 below, so those blocks rely on num being at
					// least 1 whenever one of their bits is set.
					num	= st_icon_draw_num_get( app, app.btl_chr_stat[h], 0 );			// 交換スキルをつかうと再び参照することになり、エラーが出る為、先に数値を取っておく。
					i	= st_icon_draw_num_get( app, app.btl_chr_stat[h], 1 );
					stAll = 0;
					if( i != 0		||
						( app.btl_chr_flg2[h]&0x00004400 ) != 0	||
						( app.btl_chr_flg[h]&0x40404000 ) != 0	||
						( app.btl_chr_flg2[h]&0x30000 ) != 0	)
					{
						// stAll moves the buff grid 30 pixels down, below the status icon row.
						stAll	= 30;	// 攻防用フラグが一つでも立っている
					}
					// In each bit pair the low bit draws pattern 117 with v -1. Otherwise 116 with
					// v 1 is drawn, and v flips the 0..6 pixel bob from sysTim&6. The magnitude
					// pattern is 141+|add/0x19|, so add_agl 50 gives 143.
					if( ( app.btl_chr_stat[h]&0x00000011 ) != 0 ){
						int	v	= 1;
						j=116;
						if( ( app.btl_chr_stat[h]&0x00000010 ) != 0 ){
							j=117;
							v	= -1;
						}
						draw_ptn_sub( app, 114, x-pos_back_tbl2[num-1],					y+stAll,			0x2a, 0x2a, 0 );
						draw_ptn_sub( app, 141+abs(app, app.btl_chr_add_agl[h]/0x19),		x-pos_back_tbl2[num-1]+0xf,	y+stAll-1,			0x28, 0x28, 0 );
						draw_ptn_sub( app, j, 						x-pos_back_tbl2[num-1]+0x1c,	y+stAll-3*v+(app.sysTim&6)*v,	0x20, 0x20, 0 );
						++ofs;
					}
					if( ( app.btl_chr_stat[h]&0x00000022 ) != 0 ){
						int	v	= 1;
						j=116;
						if( ( app.btl_chr_stat[h]&0x00000020 ) != 0 ){
							j=117;
							v	= -1;
						}
						draw_ptn_sub( app, 112, x-pos_back_tbl2[num-1]+(ofs*0x2b),	y+stAll,		0x2a, 0x2a, 0 );
						draw_ptn_sub( app, 141+abs(app, app.btl_chr_add_str[h]/0x19),x-pos_back_tbl2[num-1]+0xf+(ofs*0x2b),	y+stAll-1,		0x28, 0x28, 0 );
						draw_ptn_sub( app, j,		x-pos_back_tbl2[num-1]+(ofs*0x2b)+0x1c,	y+stAll-3*v+(app.sysTim&6)*v,	0x20, 0x20, 0 );
						++ofs;
					}
					if( ( app.btl_chr_stat[h]&0x00000044 ) != 0 ){
						int	v	= 1;
						
						j=116;
						if( ( app.btl_chr_stat[h]&0x00000040 ) != 0 ){
							j=117;
							v	= -1;
						}
						upStt	= 0;
						// The third and fourth icons wrap to a second row: ofs%2 picks the column
						// and upStt drops them 0x16 pixels.
						if( ofs >= 2 ) upStt = 0x16;
						draw_ptn_sub( app, 115, x-pos_back_tbl2[num-1]+(ofs%2)*0x2b,		y+stAll+upStt,			0x2a, 0x2a, 0 );
						draw_ptn_sub( app, 141+abs(app, app.btl_chr_add_def[h]/0x19),		x-pos_back_tbl2[num-1]+0xf+(ofs%2)*0x2b,	y+stAll+upStt-1,			0x28, 0x28, 0 );
						draw_ptn_sub( app, j,		x-pos_back_tbl2[num-1]+(ofs%2)*0x2b+0x1c,	y+stAll+upStt-3*v+(app.sysTim&6)*v,	0x20, 0x20, 0 );
						++ofs;
					}
					if( ( app.btl_chr_stat[h]&0x00000088 ) != 0 ){
						int	v	= 1;
						
						j=116;
						if( ( app.btl_chr_stat[h]&0x00000080 ) != 0 ){
							j=117;
							v	= -1;
						}
						upStt	= 0;
						if( ofs >= 2 ) upStt = 0x16;
						draw_ptn_sub( app, 113, x-pos_back_tbl2[num-1]+(ofs%2)*0x2b,		y+stAll+upStt,			0x2a, 0x2a, 0 );
						draw_ptn_sub( app, 141+abs(app, app.btl_chr_add_mnd[h]/0x19),		x-pos_back_tbl2[num-1]+0xf+(ofs%2)*0x2b,	y+stAll+upStt-1,			0x28, 0x28, 0 );
						draw_ptn_sub( app, j,		x-pos_back_tbl2[num-1]+(ofs%2)*0x2b+0x1c,	y+stAll+upStt-3*v+(app.sysTim&6)*v,	0x20, 0x20, 0 );
						++ofs;
					}

					if( ( app.btl_chr_flg[h]&0x40404000 ) != 0	||
						( app.btl_chr_flg2[h]&0x34400 ) != 0	)
					{
						// i counts status icons plus one for the weakness icon, then is clamped to
						// 1..6 to index pos_back_tbl.
						++i;
					}
					// ここ以降はidxNumを利用するようにする。
					j	= 0;
					idxNum = stat_darw_list.Length;
					int  draw_stat = 0;
					if( i == 0 ){
						i		= 1;
					}else if( i > 6 ){
						i		= 6;
					}
					for( a=0; a<idxNum; a++ ){
						if( ( app.btl_chr_stat[h] & stat_darw_list[a] ) != 0 && stat_darw_icon_tbl[a] != -1 ){
							draw_ptn_sub( app, ( int )stat_darw_icon_tbl[a], x-pos_back_tbl[i-1]+j*0x16, y,	0x32,0x32, 0 );
							draw_stat++;
							j++;
						}
					}
					if( ( app.btl_chr_flg[h] & 0x40404000 ) != 0		||			// 痛恨を含め、状態異常系の処理があったときだけ弱点アイコンを表示する
					   ( app.btl_chr_flg2[h] & 0x30000 ) != 0 ){
						draw_ptn_sub(app, 127, x-pos_back_tbl[i-1]+j*0x16, y,	0x32, 0x32, 0 );
						++j;
					}else if( (app.btl_chr_flg2[h] & 0x4000 ) != 0){
						draw_ptn_sub(app, 127, x-pos_back_tbl[i-1]+j*0x16, y,	0x32, 0x32, 0 );
						++j;
					}
					if( mode != 0 ){
						if( app.stat_icon_draw_time[h-app.btl_ply_max] != 0 ) app.stat_icon_draw_time[h-app.btl_ply_max]--;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns 1 when idx may be hit by the current skill. The target must be alive and not the
	/// opened box, unless effect 20 or 92 applies. The first queued character is excluded for
	/// column 11 of -6. Flag 0x1080000 blocks types 0x9/0xa and areas 0x0e/0x0f.
	/// </summary>
	int zen_tag_chk( GameLib app, int idx ){
		int		bRet	= 0;
		
		if( (app.btl_chr_hp[idx] > 0									&&	// ＨＰがない
			( !app.kibako_open_flg || app.kibako_idx != idx ) )					||		// 宝箱が開いた
			skill_data_tbl[app.skillIdxSta][8] == 20							||		// 拡散篠突く雨のノヴァ
			skill_data_tbl[app.skillIdxSta][8] == 92 )
		{
			if( skill_data_tbl[app.skillIdxSta][11] != -6 || idx != app.btl_act_que_tbl[0] )
			{	// 自分でメタモル発動禁止
				if( ( app.btl_chr_flg[idx] & 0x1080000 )  == 0					||		// 属性とか付いているキャラはダメ
					( skill_data_tbl[app.skillIdxSta][2] != 0xa					&&
					  skill_data_tbl[app.skillIdxSta][2] != 0x9					&&
					  skill_data_tbl[app.skillIdxSta][3] != 0x0e					&&
					  skill_data_tbl[app.skillIdxSta][3] != 0x0f )		)
				{
					if( app.skillIdxSta < KEY_ALL_WORK_IDX )
					{
						if( skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_1 ||
							skill_data_tbl[app.skillIdxSta][3] == 0x0b	||					// 列のまとめ＆全体だからパス
							skill_data_tbl[app.skillIdxSta][3] == 0x08	||	// 全体攻撃じゃないとまずい的
							skill_data_tbl[app.skillIdxSta][3] == 0x06	||	// 全体攻撃じゃないとまずい的
							(skill_data_tbl[app.skillIdxSta][2] == 0x01 && skill_data_tbl[app.skillIdxSta][3] == 0x0C) )	// 自分へを宿さないで全体チェック
						{
							// For these area skills the first queued character is skipped unless
							// the type is 0x0a.
							if( skill_data_tbl[app.skillIdxSta][2] == 0x0a || idx != app.btl_act_que_tbl[0] )
							{	// 効果がFFのときは列指定ならゲロ状態でもＯＫ
								bRet	= 1;
							}
						}else{
							bRet	= 1;
						}
					}else{
						bRet	= 1;
					}
				}
			}
		}
		return	bRet;
	}

	/// <summary>
	/// Raises the counter unless max is 99, then rolls a chance to clear the status. dev =
	/// 100/(max-start+1) and the keep chance is 100-(counter+1-start)*dev; 95 and above becomes
	/// 100. Example with start 2 and max 3: counter 2 keeps it 50%, counter 3 always clears.
	/// </summary>
	int stat_counter_reset( GameLib app, int idx, int cnt_flg, int stat_flg, int mode ){
		int		prob, dev;
		int		bRet	= 0;
		prob	= -1;
		
		if( app.btl_stat_chk_max_cnt[idx][cnt_flg] != 99 )
		{
			app.btl_chr_stat_counter[idx][cnt_flg]++;
		}
				
		if( app.btl_chr_stat_counter[idx][cnt_flg] >= app.btl_stat_chk_start_cnt[idx][cnt_flg] ){
			dev	= 100/(app.btl_stat_chk_max_cnt[idx][cnt_flg]-app.btl_stat_chk_start_cnt[idx][cnt_flg]+1);
			prob	= 100-(app.btl_chr_stat_counter[idx][cnt_flg]+1-app.btl_stat_chk_start_cnt[idx][cnt_flg])*dev;
			if( prob >= 95 ){
				prob	= 100;
			}
		}

		// A roll from 1 to 100 above prob clears the status; mode selects btl_statu_reset or one
		// of the three flag words.
		if( prob != -1 && ( Int32 )( srnd( app )%100+1 ) > prob ){
			if( mode == 0 ){
				btl_statu_reset( app, idx, stat_flg );
			}else if( mode == 1 ){
				app.btl_chr_flg[idx]	&= ~stat_flg;
			}else if( mode == 2 ){
				app.btl_chr_flg2[idx]	&= ~stat_flg;
			}else if( mode == 3 ){
				app.btl_chr_flg3[idx]	&= ~stat_flg;
			}
			stat_counter_set( app, idx, cnt_flg, 0, 0 );
			bRet	= 1;
		}
		return	bRet;
	}
	
	/// <summary>
	/// Returns 1 with flg3 bit 0x40. With only bit 0x20 it returns 1 75% of the time. Without
	/// either bit it returns 0.
	/// </summary>
	int fusegu_chk( GameLib app, int idx ){
		int		ret	= 1;
		// 盾有りか明鏡止水
		if( ( app.btl_chr_flg3[(int)idx]&0x40 ) == 0 ){
			if( ( app.btl_chr_flg3[(int)idx]&0x20 ) == 0 || srnd( app )%100 < 25 ){	// 魔防
				ret	= 0;
			}
		}
		return	ret;
	}

	/// <summary>
	/// Returns 1 while a pending req_dam_tbl entry targets idx with an effect id set, column 4 zero
	/// and a negative req_dam_tbl_num; dead characters return 0.
	/// </summary>
	int dam_draw_now_chk( GameLib app, int idx, int mode ){
		int		j, bRet	= 0;
		if( app.btl_chr_hp[idx] <= 0 ) return 0;							// ＨＰガゼロならダメージ表示より出血が優先になる処理
		for( j=0; j<app.dam_req_idx_max; j++ ){
			if( app.req_dam_tbl[j][0] == idx && app.req_dam_tbl[j][3] != -1	// 対象が自分でエフェクトIDが設定してある
			&& app.req_dam_tbl[j][4] == 0 && app.req_dam_tbl_num[j] < 0 ){	// 計算ヒットは双方向斬りなど。同キャラへのダメージでない事
				bRet	= 1;
				break;
			}
		}
		return	bRet;
	}
	
	/// <summary>
	/// Resets the counter and stores start and max. For monster counters other than 1 up to 6,
	/// nonzero times become 2, or 3 when escaping with flg2 0x00400000. Example: start 5 and max 8
	/// become 2 and 2, so stat_counter_reset clears on its second call.
	/// </summary>
	void stat_counter_set( GameLib app, int idx, int cnt_idx, int chk_start_time, int chk_end_time ){
		if( idx>=app.btl_ply_max && cnt_idx != 1 && cnt_idx <= 6 ){			// 混乱以外のカウンタで
			if(  !app.btl_esc_flg ){							// 逃走してない
				if( chk_start_time != 0 ) chk_start_time	= 2;
				if( chk_end_time   != 0 ) chk_end_time		= 2;
			}else if(( app.btl_chr_flg2[idx]&0x00400000	) != 0	)				// バトルエスケープ
			{
				if( chk_start_time != 0 ) chk_start_time	= 3;
				if( chk_end_time   != 0 ) chk_end_time		= 3;
			}
		}
		
		app.btl_chr_stat_counter[idx][cnt_idx]				= 0;
		app.btl_stat_chk_start_cnt[idx][cnt_idx]			= ( sbyte )chk_start_time;
		app.btl_stat_chk_max_cnt[idx][cnt_idx]				= ( sbyte )chk_end_time;
	}
}
