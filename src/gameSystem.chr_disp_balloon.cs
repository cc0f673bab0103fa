/*
 * Draws map characters and the speech balloons above them for one frame, and steps their animation
 * counters. gchr_disp turns a character's world position into screen coordinates from the scroll
 * offsets, its height in z (4096 units per pixel) and its own offsets. It then picks a path by
 * image number: tiled or special sensor-range images, monster placement entries, or ordinary
 * characters with shadows, facing-based draw modes and extra additive-blend passes. gchr_ptn_add
 * wraps each pattern counter and resets it where the pattern table holds -1. fukidasi_ctrl clears
 * or counts down balloon slots, and fukidasi_draw draws them, with check_up_ptn choosing the icon.
 * Draw modes are passed through app.trans_mode and shared_data.alpha_mode, which are set around
 * the draw calls and put back to 0 afterwards.
 */
using UnityEngine;

public partial class gameSystem {

	/// <summary>
	/// Indexed by image number; the code here reads only element [1], which is passed to the draw
	/// calls as the pattern index.
	/// </summary>
	short[][] chr_ptn_idx_tbl;

	/// <summary>
	/// Draws character num; nothing is drawn when flag bit KEY_DIR_20 is set or the image number is
	/// 0.
	/// </summary>
	void gchr_disp(GameLib app, int num){
		int i;
		int j;
		int mode;
		int alpha;
		int trans;
		int temp;
		int ptn_idx;
		int up;
		int temp4;
		int temp5;
		int temp6;
		int temp8;
		int temp9;
		int temp10;
		int temp11;
		int flg=0;
		int image_num;

		image_num=app.gchr_image_num[num];

		if( (app.gchr_flg[num]&KEY_DIR_20)==0 && image_num!=0 ){
			// A character at exactly (0,0) counts as not placed and is skipped.
			if( app.gchr_x[num]==0 && app.gchr_y[num]==0 ){
				return;
			}
			// With this flag the character returns on even sysTim frames, so it is drawn every
			// other frame and flickers.
			if( (app.gchr_flg[num]&SYS_KEY_BUTTON_ON)!=0 && (app.sysTim&1)==0 ){
				return;
			}

			alpha=(app.gchr_alpha[num]&0xff);
			trans=100;
			// z is fixed point with 4096 per pixel, so z=8192 lifts the sprite 2 pixels up the
			// screen.
			temp5=app.gchr_x[num]-app.scr_x+app.map_write_ofx+app.map_stop_err_ofx- screen_ofx;
			temp6=app.gchr_y[num]-app.scr_y+app.map_write_ofy- screen_ofy;
			temp6-=(int)(app.gchr_z[num]/4096.0f);
			temp5+=app.gchr_ofs_x[num];
			temp6+=app.gchr_ofs_y[num];
			// The same height is kept apart and passed later as the shadow offset, so shadows stay
			// on the ground.
			temp9=(int)(app.gchr_z[num]/4096.0f);
			if( app.gchr_add_pru_cnt[num]!=0 ){
				temp5+=app.gchr_add_pru[num];
			}

			// This flag replaces alpha with a zoom-dependent value: 10 below zoom 1.1, and at zoom
			// 1.5 it becomes 10+100=110, clamped to 100.
			if( (app.gchr_flg[num]& 0x400000)!=0 ){
				alpha=10;
				if( layer_zoom[1]>=1.1f ){
					alpha+=(int)((layer_zoom[1]-1.0f)*200);
					if( alpha>100 ){
						alpha=100;
					}
				}
			}

			if( image_num>=KEY_SENSOR_INIT ){
				ptn_idx=this.chr_ptn_idx_tbl[image_num][1];
				up=this.chr_pat_get( app , image_num , app.gchr_muki[num] , app.gchr_ptn_cnt[num] );	//キャラ画像番号取得

				// Images 79 to 84 are tiled in 60-pixel steps over the attribute size; a 120x60
				// size draws at x+0 and x+60, and a size of 0 draws nothing.
				if( image_num>=79 && image_num<=84 ){
					for( i=0 ; i<app.gchr_atr_size_x[num] ; i+=60 ){
						for( j=0 ; j<app.gchr_atr_size_y[num] ; j+=60 ){
							gchr_draw_chr( app , ptn_idx , temp5+i , temp6+j , (short)up , alpha , trans , 0 , 0 );
						}
					}
				}else{
					app.trans_mode=0;
					if( app.gchr_ang[num]!=0 ){
						app.trans_mode=app.gchr_ang[num];
					}
					// Patterns 263 and 264 only choose the transparency (70 or KEY_DIR_28); the
					// drawn pattern is then fixed at 201 or 200.
					if( image_num==61 || image_num==63 ){
						trans=100;
						if( up==263 ){
							trans=70;
						}else if( up==264 ){
							trans=KEY_DIR_28;
						}
						if( image_num==63 ){
							up=201;
						}else if( image_num==61 ){
							up=200;
						}
					}else if( image_num==96 ){
						// Shadow pattern 75, switched to 76 once the height passes 36 pixels.
						int ofx2=75;
						if( app.gchr_z[num]/4096.0f>36 ){
							ofx2=76;
						}
						if( app.gchr_muki[num]==0 ){
							if( image_num>=1 && image_num<=KEY_DIR_19 || image_num==96 ){
								app.trans_mode=4;
								if( app.gchr_ang[num]!=0 ){
									app.trans_mode=(short)(app.gchr_ang[num]+4);
								}
							}
						}
						// When airship_top_chk holds, shadow and body are queued through
						// top_draw_chr_req and flg=1 skips the normal draw below; otherwise only
						// the shadow is drawn here, at the ground position temp6+temp9.
						if( app.scr_hensu[299]==0 && this.airship_top_chk( app , num ) ){
							this.top_draw_chr_req( app , KEY_DIR_ANA_ALL4 , temp5+1 , temp6+temp9 , (short)ofx2 , 70 , 100 , 0 , 1 );	//影
							this.top_draw_chr_req( app , ptn_idx , temp5 , temp6 , (short)up , 100 , 100 , 0 , 0 );
							flg=1;
						}else{
							this.draw_ptn_sub2( app , ofx2 , temp5+1 , temp6+temp9 , 100 , 100 , 0 , 70 , 100 , 0 , 0 , 0 , 0 , 0 , 0 );	//影描画
						}
					}
					if(flg==0){
						gchr_draw_chr( app , ptn_idx , temp5 , temp6 , (short)up , alpha , trans , 0 , 0 );
					}
					app.trans_mode=0;
				}
				// Example: blend number 50 with alpha 80 gives 40 for each extra pass. alpha_mode
				// must return to 0 so later sprites draw normally.
				if( app.gchr_blend_add_cnt[num]!=0 ){	//ブレンド加算ループ回数指定があれば
					this.shared_data.alpha_mode=1;	//加算ブレンド開始
					app.trans_mode=0;
					if( app.gchr_ang[num]!=0 ){
						app.trans_mode=app.gchr_ang[num];
					}
					//　加算ブレンド回数回ループ
					for( i=0 ; i<app.gchr_blend_add_cnt[num] ; i++ ){
						//　加算濃度は、加算ブレンド濃度＊通常濃度÷１００で算出
						gchr_draw_chr( app , ptn_idx , temp5 , temp6 , (short)up , app.gchr_blend_add_num[num]*alpha/100 , trans , 0 , 0 );
					}
					app.trans_mode=0;
					this.shared_data.alpha_mode=0;	//加算ブレンド終わり
				}
			}else if( image_num>=KEY_DIR_ANA_ALL ){
				// The offset from KEY_DIR_ANA_ALL selects a row of map_mon_put_dat; 9999 in column
				// 0 marks an empty row. The low byte of column 1 selects transparent drawing, and
				// its high byte chooses the last argument, 0 or 1.
				temp=image_num-KEY_DIR_ANA_ALL;
				if( app.map_mon_put_dat[temp][0]!=9999 ){
					temp8=app.map_mon_put_dat[temp][0];
					temp10=0;
					temp11=0;
					temp10=app.map_mon_put_dat[temp][1]&0xff;
					temp11=app.map_mon_put_dat[temp][1]&0xff00;
					up=-1;

					if( up<0 ){	//ＣＧポインタが無い場合は
						short[] ptn = app.map_mon_pat_tbl[temp8-14];	//モンスターは、temp8は14〜22の
														//　決め打ち数字なので０〜８にするため１４を引いている。
														//　※ダミー番号ごとのパターン取得
						if( temp10==0 ){
							this.draw_chr_tbl( app , temp8 , temp5 , temp6 , ptn );	//モンスター画像を画面への出力
						}else{	//opaque_flgが設定されていれば
							if( temp11==0 ){
								this.draw_chr_trans( app , temp8 , temp5 , temp6 , ptn , 1<<3 , 0 );
							}else{
								this.draw_chr_trans( app , temp8 , temp5 , temp6 , ptn , 1<<3 , 1 );
							}
						}
					}else{
						up=chr_pat_get( app , app.image_ptn[KEY_DIR_ANA_ALL]+up , app.gchr_muki[num] , app.gchr_ptn_cnt[num] );	//キャラ画像番号取得
						gchr_draw_chr( app , temp8 , temp5 , temp6 , (short)up , alpha , trans , 0 , 0 );
					}
				}
			}else{	//上記以外は（通常は上記以外）
				ptn_idx=chr_ptn_idx_tbl[image_num][1];
				mode=app.gchr_muki[num];
				// During a conversation the talk facing is used instead of the normal one.
				if( app.gchr_talk_flg[num]!=-1 ){	//会話中なら
					mode=app.gchr_talk_flg[num];					//会話中向き番号を
				}
				up=chr_pat_get( app , image_num , mode , app.gchr_ptn_cnt[num] );	//キャラ画像番号取得

				// The player is drawn as a vehicle here: value 1 draws image 95 with index 11,
				// value 2 draws the airship image 96 raised by air_ship_ofy above a ground shadow.
				if( num==app.plyIdx && app.scr_flg[KEY_DIR_25]!=0 && app.scr_hensu[299]==0  ){
					app.trans_mode=0;
					// Mode 4 applies only when facing 0 and the vehicle value is not 1.
					if( mode==0 && app.scr_flg[KEY_DIR_25]!=1 ){
						app.trans_mode=4;
					}
					if( app.scr_flg[KEY_DIR_25]==1 ){		// タイム飛行艇高度
						int image_num2=95;
						ptn_idx=11;
						up=chr_pat_get( app , image_num2 , mode , app.gchr_ptn_cnt[num] );
						this.draw_chr( app , ptn_idx , temp5 , temp6 , (short)up , 0 , 0 );
					}else if( app.scr_flg[KEY_DIR_25]==2 ){	//飛空挺
						int image_num2;
						int ofx2=75;
						// Shadow pattern 76 once air_ship_ofy exceeds KEY_DIR_24.
						if( app.air_ship_ofy>KEY_DIR_24 ){
							ofx2=76;
						}
						image_num2=96;
						ptn_idx=KEY_DIR_0;
						up=chr_pat_get( app , image_num2 , mode , app.gchr_ptn_cnt[num] );
						if( this.airship_top_chk( app , num ) ){
							this.top_draw_chr_req( app , KEY_DIR_ANA_ALL4 , temp5+1 , temp6 , (short)ofx2 , 70 , 100 , 0 , 1 );	//影
							this.top_draw_chr_req( app , ptn_idx , temp5 , temp6-app.air_ship_ofy , (short)up , 100 , 100 , 0 , 0 );
						}else{
							this.draw_ptn_sub2( app , ofx2 , temp5+1 , temp6 , 100 , 100 , 0 , 70 , 100 , 0 , 0 , 0 , 0 , 0 , 0 );	//影描画
							this.draw_chr( app , ptn_idx , temp5 , temp6-app.air_ship_ofy , (short)up , 0 , 0 );
						}
					}
					app.trans_mode=0;
				}else{
					app.trans_mode=0;
					if( app.gchr_ang[num]!=0 ){
						app.trans_mode=app.gchr_ang[num];
					}
					// Facing 0 for these images uses mode 4 plus the angle, so angle 2 gives mode
					// 6.
					if( mode==0 ){
						if( image_num>=1 && image_num<=KEY_DIR_19 || image_num==96 ){
							app.trans_mode=4;
							if( app.gchr_ang[num]!=0 ){
								app.trans_mode=(short)(app.gchr_ang[num]+4);
							}
						}
					}
					// Images up to 10 standing on their target point use the pattern set 10 above
					// their own; image 1 does so only while mini_map_wait is 0 and flag bit 6 is
					// clear.
					if( image_num<=10 && app.gchr_x[num]==app.gchr_object_x[num] && app.gchr_y[num]==app.gchr_object_y[num] ){
						if( app.gchr_image_num[num]!=1 || app.mini_map_wait==0 && (app.gchr_flg[num]& (1<<6))==0 ){
							up=this.chr_pat_get_sub( app , app.image_ptn[image_num]+10 , mode , app.gchr_ptn_cnt[num] );
						}
					}

					//影を表示すべきキャラクタか否かフラグを初期化
					temp4=0;
					if( image_num>=1 && image_num<=KEY_DIR_19 && (app.gchr_flg[num]& 0x40000000) == 0 ){	//「影なし」フラグが立っていない主人公一行とＮＰＣだったら
						temp4=1;	//影を表示するべきキャラクタであるフラグを立てる
					}
					this.gchr_draw_chr( app , ptn_idx , temp5 , temp6 , (short)up , alpha , trans , temp4 , temp9 );			//影のためにフラグを渡す
					if( app.gchr_blend_add_cnt[num]!=0 ){	//ブレンド加算ループ回数指定があれば
						this.shared_data.alpha_mode=1;	//加算ブレンド開始
						//　加算ブレンド回数回ループ
						for( i=0 ; i<app.gchr_blend_add_cnt[num] ; i++ ){
							//　加算濃度は、加算ブレンド濃度＊通常濃度÷１００で算出
							gchr_draw_chr( app , ptn_idx , temp5 , temp6 , (short)up , app.gchr_blend_add_num[num]*alpha/100 , trans , 0 , 0 );
						}
						this.shared_data.alpha_mode=0;	//加算ブレンド終わり
					}
					app.trans_mode=0;

					//メモリーカードの名前入力のための座標を設定
					if( num==app.plyIdx ){
						// Example: the player at screen (100,200) facing 1 gives (130,170).
						app.scr_hensu[265]=(short)( temp5+30 );
						app.scr_hensu[266]=(short)( temp6+30 );
						if( app.gchr_muki[app.plyIdx]==3 ){		//主人公キャラが下方向を向いていたら
							app.scr_hensu[266]+=60;		// Ｙ座標＋６０
						}else if( app.gchr_muki[app.plyIdx]==1 ){	//主人公キャラが上方向を向いていたら
							app.scr_hensu[266]-=60;		// Ｙ座標−６０
						}else if( app.gchr_muki[app.plyIdx]==0 ){	//主人公キャラが右方向を向いていたら
							app.scr_hensu[265]+=60;		// Ｘ座標＋６０
						}else if( app.gchr_muki[app.plyIdx]==2 ){	//主人公キャラが左方向を向いていたら
							app.scr_hensu[265]-=60;		// Ｘ座標−６０
						}
					}
				}
			}
		}



	}

	/// <summary>
	/// Advances the pattern counter by one per call for characters without flag bit KEY_DIR_20.
	/// </summary>
	void gchr_cnt_ctrl( GameLib app , int num ){
		if( (app.gchr_flg[num]&KEY_DIR_20)==0 ){
			gchr_ptn_add( app , num , 1 );	//ワーク内のパターンカウンタを１足す
		}
	}

	void gchr_ptn_add( GameLib app , int num , int add ){
		int flag;

		flag=app.image_ptn[(int)app.gchr_image_num[num]];

		// Bit 0x8000 of the image's pattern set number, or USER_KEY_BUTTON_MAX in the character
		// flags, freezes the animation.
		if( (flag&0x8000)==0 && (app.gchr_flg[num]& USER_KEY_BUTTON_MAX) ==0 ){
			if( (app.gchr_flg[num]& 0x1000000)!=0 ){
				// Flag 0x1000000 doubles the step.
				add<<=1;
			}
			// These pattern sets use column muki*4+cnt/8, so a count of 9 reads column muki*4+1.
			// If that column holds -1, the count restarts at 0, which ends shorter animations
			// early.
			if( app.image_ptn[(int)app.gchr_image_num[num]]<=KEY_DIR_19 || app.image_ptn[(int)app.gchr_image_num[num]]>=45 && app.image_ptn[(int)app.gchr_image_num[num]]<=47 ){
				app.gchr_ptn_cnt[num]=(sbyte)( (app.gchr_ptn_cnt[num]+add)%KEY_DIR_20 );	//20	//ワーク内のパターンカウンタは20パターンアニメになっている
				if( chr_ptn_tbl[app.image_ptn[(int)app.gchr_image_num[num]]][app.gchr_muki[num]*4+app.gchr_ptn_cnt[num]/2/4]==-1 ){
					app.gchr_ptn_cnt[num]=0;
				}
			}else{
				// The other sets use cnt/6 for the column.
				app.gchr_ptn_cnt[num]=(sbyte)( (app.gchr_ptn_cnt[num]+add)%KEY_DIR_12 );	//12	//ワーク内のパターンカウンタは12パターンアニメになっている
				if( chr_ptn_tbl[app.image_ptn[(int)app.gchr_image_num[num]]][app.gchr_muki[num]*4+app.gchr_ptn_cnt[num]/2/3]==-1 ){
					app.gchr_ptn_cnt[num]=0;
				}
			}
		}
	}

	//吹き出し管理
	//吹き出し表示を消す mode = -1 指定なら全部
	//制御（透明度）と消去
	void fukidasi_ctrl( GameLib app , int mode ){
		int j;

		// Walks 150 slots. Mode -1 clears every balloon, and any other mode clears slots whose
		// mode matches, so mode 100 also clears slots set to 100. Mode 100 is also the per-frame
		// tick for the remaining active slots below 100.
		for( j=0 ; j<150 ; j++ ){
			if( app.gchr_fuk_mode[j]==(sbyte)mode || mode==-1 ){
				app.gchr_fuk[j]=-1;
				app.gchr_fuk_move_cnt[j]=0;
			}else if( mode==100 && app.gchr_fuk[j]!=-1 && app.gchr_fuk_mode[j]<100 ){
				 //－２、－３は高速化対応により１フレーム当たり２進むため、今回は進めないことで再現
				if( (app.gchr_fuk_mode[j]&0xff)!=254 && (app.gchr_fuk_mode[j]&0xff)!=253 ){
					// A slot that drops below 0 is cleared; a mode of -1 therefore clears on the
					// next tick.
					app.gchr_fuk_mode[j]--;
					if( app.gchr_fuk_mode[j]<0 ){
						app.gchr_fuk_mode[j]=-1;
						app.gchr_fuk[j]=-1;
					}
				}
				if( app.gchr_fuk_move_cnt[j]>0 ){
					app.gchr_fuk_move_cnt[j]--;
				}
			}
		}
	}

	//吹き出し表示
	void fukidasi_draw( GameLib app ){
		int i,j,k;
		int ptn;
		int ofs;
		int up;
		// tbl1 maps the opening step to a frame, tbl2 gives per-frame offsets (only frame 2 moves,
		// 4 pixels up), and idle balloons read only the first two anm_tbl entries, alternating
		// frames 3 and 4 every 4 ticks.
		int[] tbl1={0,1,2,3};
		int[][] tbl2={ new int[2], new int[2], new int[]{0,4}, new int[2], new int[2] };
		int[] anm_tbl={3,4,3,2,};

		// Walks characters from the last index down, only those alive, in the screen area and
		// without flag bit KEY_DIR_20.
		for( i=app.eveChrCnt-1 ; i>=0 ; i-- ){
			if( this.gchr_chk_life( app , i ) && this.chk_scr_area( app , i , app.gchr_x[i] , app.gchr_y[i] , 0 ) && (app.gchr_flg[i]& KEY_DIR_20)==0 ){
				if( app.gchr_image_num[i]!=0 ){
					up=this.check_up_ptn( app , i );
					if( up!=-1 ){
						j=app.gchr_x[i]-app.scr_x+app.map_write_ofx+app.map_stop_err_ofx- screen_ofx;
						k=app.gchr_y[i]-app.scr_y+app.map_write_ofy- screen_ofy;
						k-=(int)(app.gchr_z[i]/4096.0f);
						ofs=0;

						if( app.gchr_fuk_move_cnt[i]>0 ){
							 // Opening animation: a count of 12 gives frame 3-3=0, and a count of
							 // 4 gives frame 2.
							 ptn=tbl1[3-app.gchr_fuk_move_cnt[i]/4%4];
							 this.draw_ptn( app , 93+ptn , j -tbl2[ptn][0] , k-60-ofs -tbl2[ptn][1] );
						}else{
							ptn=anm_tbl[app.sysTim/4%2];
							this.draw_ptn( app , 93+ptn , j-tbl2[ptn][0] , k-60-ofs -tbl2[ptn][1] );
						}

						// The icon is drawn only once the balloon is open: pattern 82+up-1,
						// toggling 89/90 for up 8, and shifted by one from up 9, so up 9 gives 91.
						if( ptn>=3 || app.gchr_fuk_move_cnt[i]==0 ){
							ptn=82;
							ptn+=up-1;
							if( up==8 ){
								ptn+=app.sysTim/4%2;
							}else if( up>=9 ){
								ptn+=1;
							}
							this.draw_ptn( app , ptn ,j ,k-60-ofs );
						}
					}
				}

				// With flag 0x200000, a balloon opens while the player is within KEY_ALL_WORK_IDX.
				// The count starts at KEY_DIR_0, runs down and is parked at -1 so it does not
				// restart; leaving the range sets it to 0 so it reopens on the next approach.
				if( (app.gchr_flg[i]& 0x200000)!=0 ){
					if( this.get_distance( app.gchr_x[app.plyIdx] , app.gchr_y[app.plyIdx] , app.gchr_x[i] , app.gchr_y[i] ) <KEY_ALL_WORK_IDX ){
						if( app.gchr_fuk_move_cnt[i]==0 ){
							app.gchr_fuk_move_cnt[i]=KEY_DIR_0;
						}else if( app.gchr_fuk_move_cnt[i]>0 ){
							app.gchr_fuk_move_cnt[i]--;
							if( app.gchr_fuk_move_cnt[i]==0 ){
								app.gchr_fuk_move_cnt[i]=-1;
							}
						}
						j=app.gchr_x[i]-app.scr_x+app.map_write_ofx+app.map_stop_err_ofx- screen_ofx;
						k=app.gchr_y[i]-app.scr_y+app.map_write_ofy- screen_ofy;
						k-=(int)(app.gchr_z[i]/4096.0f);
						if( app.gchr_fuk_move_cnt[i]>0 ){
							ptn=tbl1[3-app.gchr_fuk_move_cnt[i]/4%4];
							this.draw_ptn( app , 93+ptn, j-tbl2[ptn][0] , k-60-tbl2[ptn][1] );
						}else{
							ptn=anm_tbl[app.sysTim/4%2];
							this.draw_ptn( app , 93+ptn, j-tbl2[ptn][0] , k-60-tbl2[ptn][1] );
						}
						if( ptn>=3 || app.gchr_fuk_move_cnt[i]<=0 ){
							this.draw_ptn( app , 91 ,j , k-60 );
						}
					}else{
						app.gchr_fuk_move_cnt[i]=0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the balloon icon, or -1 for none. An event number e reads scr_hensu[60+e], so e=1
	/// reads index 61, and a value of 0 there means no icon. An explicit gchr_fuk entry overrides
	/// it.
	/// </summary>
	int check_up_ptn( GameLib app , int chr_num ){
		int up;
		up=-1;
		if( chr_num>=0 ){
			if( app.gchr_eve[chr_num]!=0 ){
				up=app.scr_hensu[61+app.gchr_eve[chr_num]-1];
				if( up==0 ){
					up=-1;
				}
			}
			if( app.gchr_fuk[chr_num]!=-1 ){
				up=app.gchr_fuk[chr_num];
			}
		}
		return up;
	}
}
