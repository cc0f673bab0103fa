/*
 * Groups the game system's platform and service helpers. It builds a Shift-JIS to UTF-16 lookup
 * from a hex pair file and runs the quit or return-to-title dialog. It also handles screen capture
 * and camera retargeting, the web view and news window through Binding and GSYS, and batched
 * analytics. Achievements are bits in game_center_save: trophy_set_sub sets a bit, saves and
 * queues a message in a ten-slot notify ring, and game_center_ctrl walks indices 0 to 47 to report
 * each set bit. Progress between per-frame calls lives in shared phase fields such as
 * game_center_access, web_view_ctrl_pha and game_end_flg.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;

public partial class gameSystem
{
	/// <summary>
	/// Achievement bits, one per trophy number below 48, read and written through bit_data_get and
	/// bit_data_set and persisted by game_center_data_save.
	/// </summary>
	private sbyte[] game_center_save;
	/// <summary>
	/// Gets bit num set by trophy_id_chk_trans whenever a table row matches and this array is
	/// passed in.
	/// </summary>
	private sbyte[] game_center_save_trans;
	/// <summary>
	/// Working copies for the walk in game_center_ctrl; they are copied back into the live arrays
	/// only after index 47 has been processed.
	/// </summary>
	private sbyte[] game_center_save_back;
	private sbyte[] game_center_save_back_trans;
	/// <summary>
	/// Title and message returned by notify_achievement_msg_get when no trophy row matches.
	/// </summary>
	private string ns_msg_null;
	/// <summary>
	/// Ring of ten pending notification titles written at notify_req_idx; notify_mes holds the
	/// matching message in the same slot.
	/// </summary>
	private string[] notify_tit;
	private string[] notify_mes;
	/// <summary>
	/// Rows start with {id, num}; every scan stops at the first row whose first entry is -1, so
	/// that sentinel row must exist. A row index also selects achievement_id_tbl and both notify
	/// achievement tables.
	/// </summary>
	private int[][] trophy_tbl;
	private string[][] notify_achievement_tbl;
	private string[][] e_notify_achievement_tbl;
	private string[] achievement_id_tbl;
	public Texture2D[] tex_tbl;
	public gameSystem.GameLib gameLibWork;
	/// <summary>
	/// Maps a Shift-JIS code (one byte, or lead byte shifted left 8 OR trail byte) to its char;
	/// filled by sjis_tbl_set and read by sjis_to_unicode.
	/// </summary>
	private Hashtable uni;


	/// <summary>
	/// Negates values below zero, so -5 gives 5, while zero and positive values pass through.
	/// </summary>
	private int j_abs(int num)
	{
		if (0 > num)
			num *= -1;
		return (num);
	}

	//****************************************
	//**  SJIS -> unicode 変換処理
	//****************************************
	public void sjis_tbl_set() {
		int i;
		int dat_num = 0;
		int all_len;
		
		// Reads the "sjis" file as hex tokens separated by tab, CR or LF; tokens alternate key
		// then value, so the pair 1234 and 5678 adds key 0x1234 mapping to char 0x5678.
		byte[] sjis_dat = sysFile.fread_buff("sjis", out all_len);
		StringBuilder chr = new StringBuilder();
		
		int org = 0;
		char unico = (char)0;
		
		for( i=0; i<all_len; i++ ) {
			// A separator ends a token only when one is pending, so runs of separators such as CR
			// LF do not create empty tokens.
			if((char)sjis_dat[i] != 9 && (char)sjis_dat[i] != 13 && (char)sjis_dat[i]!=10 ) {
				chr.Append( (char)sjis_dat[i] );
			} else if(chr.Length > 0) {
				if(dat_num==0) {
					org = Convert.ToInt32(chr.ToString(), 16);
					dat_num=1;
				} else {
					unico = (char)Convert.ToInt32(chr.ToString(), 16);
					// Hashtable.Add throws when a code appears twice in the file, and
					// Convert.ToInt32 throws on a non-hex token.
					uni.Add( org, unico );
					dat_num=0;
				}
				chr.Length = 0;
			}
		}
		
		// A final token with no trailing separator is stored as a value for the last key read,
		// whatever dat_num holds.
		if(chr.Length > 0) {
			unico = (char)Convert.ToInt32(chr.ToString(), 16);
			uni.Add( org, unico );
		}
	}

	/// <summary>
	/// Bytes 0x80-0x9F and 0xE0-0xFF are lead bytes taken together with the following byte, so lead
	/// 0x82 with trail 0xA0 looks up key 0x82A0; other bytes look up their own value. Codes absent
	/// from uni are dropped, not replaced.
	/// </summary>
	private String sjis_to_unicode(sbyte[] buff,int start, int length) {
		int i,key;
		byte chr,chr2;
		StringBuilder buf = new StringBuilder();
		
		// Stops after length bytes or at the end of buff; a two-byte character counts as two
		// toward length.
		for (i = 0; i < length && start + i < buff.Length; i++) {
            chr = (byte)buff[start+i];
            if((chr >= 0x80) && ((chr < 0xa0) || (chr >= 0xe0))) {
				chr2 = (byte)buff[start+i+1];
				i++;
				key = (chr << 8) | chr2;
				if( uni.ContainsKey(key)) {
					char unico = (char)uni[key];
					buf.Append( (char)unico );
				}
            }else{
				key = (chr);
				if( uni.ContainsKey(key)) {
					buf.Append( uni[key] );
				}
            }
		}
		return buf.ToString();
	}

 //****************************************
 //**  終了
 //****************************************
    private void draw_end_dialog(gameSystem.GameLib app) {
		// Per-frame driver keyed on game_end_flg. At 2 it closes the news window and puts the
		// cursor on button 1, then on that same frame only moves the flag to 3. From 3 on it draws
		// the dialog and reads input. It sets 4 on cancel and 5 while the closing effect runs.
		int j,opt;
		int touch;
		
		touch=0;
		if(gameLibWork.game_end_flg == 2) {
			news_window_release();
			
			gameLibWork.end_idx = 1;
			icade_key_csr_init();
		}
		if(gameLibWork.game_end_flg >= 2) {
			app.sysTim ++;
			app.curTim = app.sysTim%3;
			if(gameLibWork.game_end_flg > 2) {
				setFont(0,KEY_DIR_14);
				__setColor(app,0);
				_fillRect(0,0,960,640);
				
			    //ウインドウ
				window_draw3(app,80,160,800,240,SYS_KEY_BUTTON_OFF);

				app.end_idx = (byte)icade_key_csr_get( app.end_idx );
			
			    // メッセージ
			    __setColor(app,0xffffff);
				// Phases 5, 6 and 7 offer to quit the application; any other phase offers a return
				// to the title with a load-time notice in red.
				if(app.gamPha==7 || app.gamPha==5 || app.gamPha==6) {
				    if(japan) {
				    	drawStringCenter( "ゲームを終了しますか？",480,188 );
				    }else{
				    	drawStringCenter( "End game?",480,188 );
				    }
			    } else {
				    if(japan) {
				    	drawStringCenter( "タイトルに戻りますか？",480,188 );
				    }else{
				    	drawStringCenter( "Return to title?",480,188 );
				    }
				
				    __setColor(app,0xff0000);
				    if(japan) {
				    	drawStringCenter( "ご利用端末や端末内環境によって、アプリの起動や中断からのゲーム再開時、",480,450 );
				    	drawStringCenter( "データの読み込みに多少時間がかかる場合があります。",480,478 );
				    } else {
				    	drawStringCenter( "Depending on mobile device type and applications in use, varying load",480,450 );
				    	drawStringCenter( "times may be experienced when starting or resuming the game.",480,478 );
				    }
			    }
				
			    // はい／いいえ 
		        for(j=0;j<2;j++) {
		          // Button j 0 is drawn on the right at x 580 and j 1 on the left at x 280. Only
		          // the button under the cursor takes its opacity from icade_col_par_get, and only
		          // when sys_save[KEY_DIR_19] is nonzero.
		          opt=100;
		          if( j == app.end_idx && app.sys_save[KEY_DIR_19] != 0 ){
		            opt=icade_col_par_get();
		          }
		          sys_key_req_num_tag(j,1);
			      draw_menu_icon_button(app,283+j,280+(1-j)*300,260,100,KEY_DIR_0+j,100,opt,0,0,0,0);
			    }
				
		    	// With flag 5 the closing effect is running, so input is read only before it
		    	// starts.
		    	if(app.game_end_flg != 5) {
			      // A press on the button not under the cursor first moves the cursor. When
			      // touch_mode is 0 it also plays a sound and sets touch, so that press does not
			      // confirm. A press on the button already under the cursor confirms it, and in
			      // touch mode any press confirms at once.
			      if ( (app.joyTrg& 0x3000) != 0 ) {
			        j = get_sc_key_idx( app.joyTrg& 0x3000 );
			        if(app.end_idx != j ) {
			          app.end_idx =(byte)j;
			          icade_key_csr_set( app.end_idx );
			          if(touch_mode==0) {
				          snd_req_sub(app, KEY_DIR_1, 1);
				          touch=1;
				      }
				    }
			        if(app.end_idx == j && touch==0) {
			          snd_req_sub(app, 14,1);
			          if(j==0) {
						// 終了処理
						if(app.battle_flg) {
							// On leaving a battle, a nonzero btl_shouhi_agp_num is added into
							// kakin_hensu, that array is saved, and the count is cleared.
							if(app.btl_shouhi_agp_num != 0) {
								sint_add(app, app.kakin_hensu, 0,  app.btl_shouhi_agp_num);
								data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
								app.btl_shouhi_agp_num = 0;
							}
							// 自弾停止
							for( int i = 0; i < app.btl_ply_max; i++ ) {
								// Each player slot below sys_save[KEY_DIR_31] whose btl_chr_flg3
								// has bit 0x10000 gets its transfer object reset and set again;
								// slot i uses scr_hensu[269+i].
								if( i < app.sys_save[KEY_DIR_31] && ( app.btl_chr_flg3[i] & 0x10000 ) != 0 )
								{
									cha_btl_trans_obj_reset(app, app.scr_hensu[269+i]);
									cha_btl_trans_obj_set(app, app.scr_hensu[269+i], 0);
								}
							}
						}
						
						if(app.gamPha==7 || app.gamPha==5 || app.gamPha==6) {
						    //アプリケーションを終了する
							UnityEngine.Application.Quit();
						} else {
							// Returning to the title starts effect 14 and moves to flag 5; the
							// else branch below then runs the effect every frame until
							// efe_draw_flg gains bit 0x80.
							efe_set(app, 14, 5, 0, 0, 0);
							app.game_end_flg = 5;
						}
			          }else{
			            // Cancelling sets flag 4; in phase 7 the key work is also reset and the
			            // cursor returns to selNum.
			            app.game_end_flg = 4;
			            if(app.gamPha==7) {
			            	sys_key_work_init();
			            	check_dem_key_csr_pos_set(app.selNum, -1);
			            }
			          }
			        }
			      }
			      
			    }else{
			    	// 終了時演出
			    	disp_efe_ctrl(app);
			    	// Once the effect reports bit 0x80, the screen is blanked, any open menu is
			    	// reset, the game moves to phase 5 with flag 4, and the effect flags are
			    	// cleared.
			    	if((app.efe_draw_flg & 0x80) != 0) {
					    __setColor(app,0);
						_fillRect(0,0,960,640);

					    if(app.mnuFlg!=0) {
			        		menu_work_init();
			        	}
						app.gamPha=5;
						app.game_end_flg=4;
						app.efe_draw_flg = 0;
					} else {
						efe_draw(app);
					}
			    }
			}else{
			     gameLibWork.game_end_flg=3;
			}		
		}
	}
	//****************************************
	//** 開始時描画ループのセット
	//****************************************
	private void set_draw_pofs(float _pofs) {
		draw_pofs = _pofs;
	}
	
	//****************************************
	//** 開始時の黒描画
	//****************************************
	public void init_start_draw() {
		// Clears to black and draws sys_tex_font[14] scaled to 1136 by 768 at (-88, -64), centred
		// on the 960 by 640 area, with clipping disabled only around that draw so the image can
		// extend past the clip.
		__setColor( gameLibWork, 0);
		_fillRect(0, 0, 960, 640);
		clip_enable_flg = false;
		SprReqSubF(shared_data.sys_tex_font[14],-88,-768/12,-1,-1, -1,-1,0,0,1136f/Iget_image_width(shared_data.sys_tex_font[14]),768f/Iget_image_height(shared_data.sys_tex_font[14]),0,-1,0,100,100);
		clip_enable_flg = true;
	}
	
	//****************************************
	//** 開始時描画 黒画面終了
	//****************************************
	public void init_start_end() {
		// Frees the startup texture drawn by init_start_draw, marks slot 14 empty with -1 and
		// raises GSYS.res_unload_req_flg.
		deleteTexture2(shared_data.sys_tex_font[14]);
		shared_data.sys_tex_font[14] = -1;
		GSYS.res_unload_req_flg = 1;
	}
	
	//****************************************
	//** 動画再生
	//****************************************
	public void play_movie(string fname) {
		// 動画再生要求
		Glb.Wk.mv_req_flg = 1;
		
		// mv_nexus_flg 0 uses AspectFill, which keeps the aspect ratio and may crop; any other
		// value uses Fill, which stretches to the screen.
		if(Glb.Wk.mv_nexus_flg==0) {
			Handheld.PlayFullScreenMovie (fname, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
			Handheld.PlayFullScreenMovie (fname, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
		} else {
			Handheld.PlayFullScreenMovie (fname, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.Fill);
			Handheld.PlayFullScreenMovie (fname, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.Fill);
		}
	}
	
	//****************************************
	//** スクリーンショット
	//****************************************
	public void screen_capture() {
		// ReadPixels copies from the active render target, so the image depends on when in the
		// frame this runs; each call allocates a new texture and replaces the reference in
		// tex_tbl[197].
		Texture2D screen_capture = new Texture2D((int)camera.pixelWidth, (int)camera.pixelHeight, TextureFormat.ARGB32, false);
		
		screen_capture.ReadPixels(new Rect(0.0f, 0.0f, camera.pixelWidth, camera.pixelHeight), 0, 0);
		screen_capture.Apply();

		tex_tbl[197] = screen_capture;
	}
	
	//****************************************
	//** capture描画開始
	//****************************************
	public void capture_draw_start() {
		// Points gcam at the whole viewport with half-height pixelHeight/2 and centre at half the
		// device size, so one unit maps to one device pixel; capture_draw_end puts the scaled game
		// view back.
		gcam.camera.rect = new UnityEngine.Rect(0,0,1,1);
		gcam.camera.orthographicSize = camera.pixelHeight / 2;
		gcam.camera.transform.position = new Vector3(camera.pixelWidth/2, camera.pixelHeight/2, 2000);
		setClip2(0,0,(int)camera.pixelWidth,(int)camera.pixelHeight);
	}
	
	//****************************************
	//** capture描画終了
	//****************************************
	public void capture_draw_end() {
		float x,y,w,h;
		int l;
		
		l=0;
		req_flush(1);
		g2d_req_init( layer_zoom[ cam_layer ] );
		
		// The camera rect is the game area scaled by view_scale and centred: 960x640 at scale 1.5
		// on a 1600x960 device gives w 1440, h 960, x 80, y 0.
		w = screen_width*view_scale;
		h = screen_height*view_scale;
		x = (camera.pixelWidth - w) / 2;
		y = (camera.pixelHeight - h) / 2;
		
		gcam.camera.rect = new UnityEngine.Rect(x/camera.pixelWidth, y/camera.pixelHeight, w/camera.pixelWidth, h/camera.pixelHeight);
		gcam.camera.orthographicSize = screen_height / 2;
		gcam.camera.transform.position = new Vector3(screen_width/2, screen_height/2, 2000);
		setClip(l,0,screen_width,screen_height);
	}
	
	//****************************************
	//** screenCapture削除
	//****************************************
	public void screen_capture_delete() {
		tex_tbl[197] = null;
	}
	
	//****************************************
	//** Android crack チェック
	//****************************************
	private int crack_chk() {
		// Runs the check between the plugin reset and end calls and returns its integer result
		// unchanged.
		Binding.priritec_plugin_reset();
		int ret = Binding.crack_chk();
		Binding.priritec_plugin_end();
		
		return(ret);
	}

	//****************************************
	//** Android xplay チェック
	//****************************************
	private int xplay_chk() {
		// Returns the Binding result directly, without the reset and end calls that crack_chk
		// makes.
		int ret = Binding.xplay_chk();
		
		return(ret);
	}
	
	private int xplay_key_chk() {
		int ret = Binding.xplay_key_chk();
		
		return(ret);
	}
	
	//****************************************
	//** jump web page
	//****************************************
	private bool network_act_chk(int mode) {
		
		// Mode 0 queries Binding.netWorkCheck and caches the answer in network_act; any other mode
		// returns the cached value.
		if(mode == 0) {
			network_act = Binding.netWorkCheck();
		}
		return(network_act);
	}
	
	private int jump_web_page2(string url, string err_url) {
		// Wraps the page jump in the plugin reset and end calls and returns the Binding result
		// unchanged.
		Binding.priritec_plugin_reset();
		int ret = Binding.jump_web_page2(url, err_url);
		Binding.priritec_plugin_end();
		
		return(ret);
	}
	
	//****************************************
	//**  お問い合わせ
	//****************************************
	private void otoiawase_req() {
		Binding.priritec_plugin_reset();
		Binding.otoiawase_req("YOUR_APP_ID");
		Binding.priritec_plugin_end();
	}
	
	//****************************************
	//**  news
	//****************************************
	private void news_window_init() {
		news_flg = 0;
	}
	
	private void news_window_ctrl() {
		int x,y;

		// Opens the window only once, at view_x+4 and 100 pixels above the device bottom; news_flg
		// blocks repeat requests until news_window_release clears it. The plugin reset here pairs
		// with the plugin end in news_window_release.
		if(news_flg==0) {
			x = (int)(view_x+4);
			y = (int)(camera.pixelHeight-100);
			news_flg = 1;
			
			Binding.priritec_plugin_reset();
			Binding.news_req(x,y);
		}
	}
	
	private void news_window_release() {
		// Acts only while a window is open, so a second call does nothing.
		if(news_flg != 0) {
			Binding.news_release();
			Binding.priritec_plugin_end();
			news_flg = 0;
		}
	}
		
	//****************************************
	//**  WebView
	//****************************************
	private int web_view_ctrl(gameSystem.GameLib app) {
		// Phase 1 checks the network and moves to 2 with the view open, or to 3 for the error
		// panel. Phase 2 handles exit and paging keys, and phase 3 waits for exit. The method
		// returns 1 only on the frame the view closes; phase 0 then does nothing until
		// web_view_req sets phase 1.
		int ret = 0;
		
		switch(web_view_ctrl_pha) {
		case 1:
			if( network_act_chk(0) ) {
				GSYS.webViewReq(web_view_url,web_view_ml,web_view_mt,web_view_mr,web_view_md);
				web_view_ctrl_pha = 2;
			} else {
				web_view_ctrl_pha = 3;
			}
			break;
		case 2:
			if( (app.joyTrg & _KEY_DIR_SOFT1) != 0) {
				GSYS.webViewExit();
				ret = 1;
				web_view_ctrl_pha = 0;
			} else if( Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.UpArrow) ) {
				GSYS.webViewPageUp();
			} else if( Input.GetKeyDown(KeyCode.PageDown) || Input.GetKeyDown(KeyCode.DownArrow) ) {
				GSYS.webViewPageDown();
			}
			break;
		case 3:
			if( (app.joyTrg & _KEY_DIR_SOFT1) != 0) {
				GSYS.webViewExit();
				ret = 1;
				web_view_ctrl_pha = 0;
			}
			break;
		}
		return(ret);
	}
	
	private void web_view_ctrl_draw(gameSystem.GameLib app) {
		int x,y,w,h,p;
		
		// The backing box is padded by p = 10 on every side, so a 400x300 window at (100, 50) gets
		// a 420x320 box at (90, 40).
		p=10;
		w = web_view_window_w+p*2;
		h = web_view_window_h+p*2;
		x = web_view_window_x-p;
		y = web_view_window_y-p;
		
		fillRectRGB(x,y,w,h,unchecked((int)0x99000000),0,1);
		
		switch(web_view_ctrl_pha) {
		// In the error phase a white panel of exactly the window size holds the message, centred
		// vertically and raised by p = 12.
		case 3:
			p=12;
			w = web_view_window_w;
			h = web_view_window_h;
			x = web_view_window_x;
			y = web_view_window_y;
			
			__setColor(app,0xffffff);
			fillRect(x,y,w,h);

			__setColor(app,0);
		    if(japan) {
		    	drawStringCenter( "通信できませんでした。通信状況をご確認ください。",480,y+h/2-p );
		    } else {
		    	drawStringCenter( "Could not transmit. Please check reception.",480,y+h/2-p );
		    }
			break;
		}
	}
	
	private void web_view_req( String url,int mx,int my,int mw,int mh ) {
		// Turns a game-space rectangle into device-pixel margins for GSYS.webViewReq. plus_left
		// and plus_top are the offsets of the centred scaled game area. For a 1600x960 device, a
		// 960x640 screen and scale 1.5, plus_left is 80. A window at mx 100 with mw 400 then gives
		// ml = 150 + 80 = 230 and mr = 1600 - (750 + 80) = 770.
		int ml,mr,mt,md,w,h;
		float x,y;
		float scl=view_scale;
		
		float android_width = Glb.Wk.main_camear.pixelWidth; 
		float android_height = Glb.Wk.main_camear.pixelHeight; 
		w = screen_width;
		h = screen_height;
		
		x = (float)Math.Round(((int)w * scl));
		y = (float)Math.Round(((int)h * scl));
		
		float plus_left = (android_width - x)/2;
		// A game area larger than the device would give negative offsets, so they are clamped to
		// 0.
		if(plus_left < 0) { plus_left = 0; }
		float plus_top  = (android_height - y)/2;
		if(plus_top < 0) { plus_top = 0; }
		
		x = (float)Math.Round(mx * scl);
		y = (float)Math.Round(my * scl);
		ml = (int)(x + plus_left);
		mt = (int)(y + plus_top);
		
		x = (float)Math.Round((mx+mw) * scl);
		y = (float)Math.Round((my+mh) * scl);
		mr = (int)(android_width  - (x + plus_left));
		md = (int)(android_height - (y + plus_top));
		
		// The frame drawn by web_view_ctrl_draw uses game coordinates shifted by screen_ofx, while
		// the native margins above use the unshifted mx.
		web_view_window_x = mx - screen_ofx;
		web_view_window_y = my;
		web_view_window_w = mw;
		web_view_window_h = mh;
		
		web_view_url = url;
		web_view_ml = ml;
		web_view_mt = mt;
		web_view_mr = mr;
		web_view_md = md;
		
		// Phase 1 makes the next web_view_ctrl call check the network and open the view.
		web_view_ctrl_pha = 1;
	}
	
	private void web_view_exit() {
		GSYS.webViewExit();
	}
	
	private void web_view_pageUp() {
		GSYS.webViewPageUp();
	}
	
	private void web_view_pageDown() {
		GSYS.webViewPageDown();
	}
	
	//***********************
	//**  GoogleAnalytics
    //***********************
	private void analytics_item_init() {
		// アイテムの取得数を集計
		int i;
		
		// Empties the 100-slot batch of item totals; an unused slot has index -1.
		for(i=0; i<100; i++) {
			analytics_item_req_idx[i] = -1;
			analytics_item_req_val[i] = 0;
		}
		analytics_item_cnt = 0;
	}
	
	/// <summary>
	/// Returns the row whose first column equals num, scanning up to the -1 sentinel row, or -1
	/// when there is none.
	/// </summary>
	private int analytics_item_send_idx_tbl_idx_get(int num) {
		int i;
		int idx = -1;
		
		for(i=0; analytics_item_send_idx_tbl[i][0] != -1; i++) {
			if(analytics_item_send_idx_tbl[i][0] == num) {
				idx = i;
				break;
			}
		}
		return(idx);
	}

	/// <summary>
	/// Column 2 of the table row gives the send index and column 1 a divisor. Totals are grouped by
	/// send index, so item numbers sharing an index add into one slot. With divisor 10, cnt 25 adds
	/// 2 by integer division. Items with no row or send index -1 are ignored, and new indices are
	/// dropped once 100 are held.
	/// </summary>
	private void analytics_item_req(int num, int cnt) {
		// アイテムの取得数を集計
		int i,idx;
		int tbl_idx;
		
		tbl_idx = analytics_item_send_idx_tbl_idx_get( num );
		
		if(tbl_idx != -1) {
			int item_idx = analytics_item_send_idx_tbl[tbl_idx][2];
			int cal = analytics_item_send_idx_tbl[tbl_idx][1];
			
			if(item_idx != -1) {
				idx = -1;
				for(i=0; i<analytics_item_cnt; i++) {
					if(analytics_item_req_idx[i] ==  item_idx) {
						idx = i;
						break;
					}
				}
				if(idx == -1) {
					idx = analytics_item_cnt;
					if(idx < 100) {
						analytics_item_req_idx[idx] = item_idx;
						analytics_item_req_val[idx] = 0;
						analytics_item_cnt ++;
					}
				}
				if(idx < 100) {
					if(cal > 1) {
						cnt /= cal;
					}
					analytics_item_req_val[idx] += cnt;
				}
			}
		}
	}
	
	private void analytics_item_send(gameSystem.GameLib app) {
		// 集計したアイテム数を送信
		int i;
		int item_idx,value;
		
		// Sends one event per batched slot with its total, then clears the batch so each total
		// goes out once.
		for(i=0; i<analytics_item_cnt; i++) {
			item_idx = analytics_item_req_idx[i];
			value = analytics_item_req_val[i];
			analytics_send_idx( app, item_idx, value );
		}
		analytics_item_init();
	}
	
	private void analytics_check_point(gameSystem.GameLib app, int idx) {
		// Only idx 2 sends anything, and each of its four checks sends exactly one event with
		// value 1. For example, sys_save[3] of 0 sends 92 and any other value sends 93.
		switch(idx) {
		case 2: //クリア時
			// 行動選択の得点
			if(app.sys_save[KEY_DIR_16]==1) { 
				analytics_send_idx( app, 85, 1 );
			} else if(app.sys_save[KEY_DIR_16]==2) { 
				analytics_send_idx( app, 86, 1 );
			} else { 
				analytics_send_idx( app, 87, 1 );
			}
			
			// 反撃の得点
			if(app.sys_save[KEY_DIR_ANA_ALL2] != 0) {
				analytics_send_idx( app, 88, 1 );
			} else { 
				analytics_send_idx( app, 89, 1 );
			}

			// とどめ演出の得点
			if(app.sys_save[KEY_DIR_17] != 0) {
				analytics_send_idx( app, 90, 1 );
			} else { 
				analytics_send_idx( app, 91, 1 );
			}

			// コンティニュー回数
			if(app.sys_save[3]==0) {
				analytics_send_idx( app, 92, 1 );
			} else { 
				analytics_send_idx( app, 93, 1 );
			}
			break;
		}
	}
	
	private int get_story_quest_num(gameSystem.GameLib app) {
		int i;

		// Rebuilds the quest list, takes the item id at the top quest position and returns its
		// 1-based position in quest_narabi_tbl, or 0 when it is not listed.
		set_quest_list(app,0);
		int picup_num = get_top_quest_no(app);
		int picup_id = app.have_item_list[ picup_num ];

		int quest_num = 0;
		for( i=0; i<quest_narabi_tbl.Length; i++ ) {
			if(quest_narabi_tbl[i] == picup_id) {
				quest_num = i+1;
				break;
			}
		}
		return(quest_num);
	}
	
	private void analytics_gameLV_change(gameSystem.GameLib app,int lv,int num, int mode ) {
		// mode 0 = ゲーム開始時
		// mode 1 = GameLV変更時
		int idx;

		// Levels 0 to 2 map to events 94 to 96 for mode 0 and 97 to 99 for mode 1; other levels
		// send nothing. mode must be 0 or 1 because tbl[mode] is indexed before any check.
		int[][] tbl = new int[][]{ new int[]{94,95,96}, new int[]{97,98,99} };
		
		idx = -1;
		if(lv >= 0 && lv < tbl[mode].Length) {
			idx = tbl[mode][lv];
		}
		
		if( idx>=0 && idx<100 ) {
			analytics_send_idx( app, idx, 1 );
		}
	}

	private void analytics_on() {
		Binding.analytics_create();
	}
	
	private void analytics_off() {
		Binding.analytics_destroy();
	}
	
	private void analytics_setting(gameSystem.GameLib app) {
		// GoogleAnalytics通信の可否
		if(app.sys_save[KEY_DIR_SHARP]!=0) {
			analytics_on();
		} else {
			analytics_off();
		}
	}
	
	private void analytics_send_idx(gameSystem.GameLib app, int idx, long value) {
		// Indices 0 to 99 each select a category, action and label from analytics_send_str; others
		// are ignored.
		if( idx>=0 && idx<100 ) {
			analytics_send( app,
							analytics_send_str[idx][0],
							analytics_send_str[idx][1],
							analytics_send_str[idx][2],
							value );
		}
	}
	
	private void analytics_send(gameSystem.GameLib app, string category, string action, string label, long value) {
		if(app.sys_save[KEY_DIR_SHARP]!=0) {
			Binding.analytics_send(category,action,label,value);
		}
	}
	
	//***********************
	//**  GameCenter
    //***********************
	private void game_center_ctrl_init(gameSystem.GameLib app) {
		game_center_access = 0;
		game_center_chk_timer = 0;
		gc_authenticateLocalPlayer_result = 0;
		code_trophy_num = 0;
		
	    // A load result of 0 or less zeroes the first 8 bytes of both arrays; the back copies are
	    // then synced so the next walk starts from the live data.
	    if( game_center_data_load() <= 0 ){
		    for(int i=0; i<8; i++) {
		      game_center_save[i]=0;
		      game_center_save_trans[i]=0;
		    }
	    }
	    
	    System.Buffer.BlockCopy( game_center_save, 0, game_center_save_back,0,game_center_save.Length );
	    System.Buffer.BlockCopy( game_center_save_trans, 0, game_center_save_back_trans,0,game_center_save_trans.Length );
	    

	    gc_signin_chk_flg=0;
	}
	
	private int game_center_ctrl(gameSystem.GameLib app){
	    // Advances the access state machine each call; it returns 1 and sets not_flip_cnt to 2
	    // while active, and returns 0 when idle. The normal path is 1, 2 (availability check), 3,
	    // 4 (copy to back buffers), the 11/12 walk, 8, 10, then 9, which opens the board picked by
	    // game_center_access_mode, then 5 and 0. Failures go through 6, 7 and 5 back to 0.
	    int loop=1;
	    string ach_id_str;
	
	    // loop sends case 12 back to case 11 within the same call, so when every report succeeds
	    // all 48 indices are walked in one call.
	    while(loop==1) {
	    	loop=0;
		    if( game_center_access != 0 ){
		      app.not_flip_cnt = 2; 
		      switch(game_center_access){
		      case 1:
		          game_center_access = 2;
		          return(1);
		      case 2: 
		          game_center_chk_timer=0; 
		          game_center_access = 3;
		          bool avail = gc_isGameCenterAvailable();
		          if(!avail){
		            game_center_access = 6;
		          }else{
		            gc_authenticateLocalPlayer_result = 1;
		          }
		          return(1);
		      case 3:
			      // Waits for an authentication result of -1 only for one extra call; after that
			      // -1 counts as failure.
			      if(++game_center_chk_timer < 2 && gc_authenticateLocalPlayer_result==-1) {
			      	return(1);
			      }
			      if(gc_authenticateLocalPlayer_result !=-1 && gc_authenticateLocalPlayer_result != 0){
			        game_center_access = 4;
			      }else{
			        game_center_access = 6;
			      }
			      return(1);
			  case 4:
			      System.Buffer.BlockCopy( game_center_save, 0, game_center_save_back,0,game_center_save.Length );
			      System.Buffer.BlockCopy( game_center_save_trans, 0, game_center_save_back_trans,0,game_center_save_trans.Length );
			 
			      loop_trophy = 0;
			      idx_trophy = 0;
			      game_center_access = 11;
			      return(1);
			  case 11:
			      // Mode 2 returns an id only when bit idx_trophy is set in the back copy and a
			      // row matches loop_trophy and that index, and it marks the trans bit. A null id
			      // counts as success, so unset indices are skipped.
			      ach_id_str = trophy_id_chk_trans(game_center_save_back, game_center_save_back_trans, loop_trophy, idx_trophy, 2);
			      if(ach_id_str != null) {
		            string idT = ach_id_str;
		            if(idT != null){
		              gc_reportAchievement(100f,idT); 
		            }else{
		              game_center_access = 6;
		            }
		          }else{
			        gc_authenticateLocalPlayer_result = 1;
		          }
		          game_center_access=12;
		          goto case 12;
			  case 12:
		          if( gc_authenticateLocalPlayer_result == -1) return(1);
		          if( gc_authenticateLocalPlayer_result == 1 ){
		          	loop = 1;
		            game_center_access = 11;
		            // After index 47 the back buffers, with their trans bits now marked, are
		            // copied into the live arrays and saved.
		            if(++idx_trophy >= 48) {
		              System.Buffer.BlockCopy( game_center_save_back, 0, game_center_save,0,game_center_save.Length );
		              System.Buffer.BlockCopy( game_center_save_back_trans, 0, game_center_save_trans,0,game_center_save_trans.Length );
		              
		              game_center_data_save();
		          
		              game_center_access = 8;
		              gc_authenticateLocalPlayer_result = 1;
		            }
		          }else{
		            game_center_access = 6;
		          }
		          break;
			  case 8:
		          if( gc_authenticateLocalPlayer_result == -1) return(1);
		          game_center_access = 10;
		          return(1);
			  case 10:
		          game_center_access = 9;
		          goto case 9;
			  case 9:
		          if( gc_authenticateLocalPlayer_result == 1 ){
		              switch(game_center_access_mode){
		              case 1:
		                gc_showLeaderboard();
		                break;
		              case 2:
		                gc_showTrophyboard();
		                break;
		              }
		              game_center_access = 5;
		          }else{
		              game_center_access = 6;
		          }
		          return(1);
			  case 6:
		          game_center_access = 7;
		          return(1);
			  case 7:
		          game_center_access = 5;
		          return(1);
		      case 5:
		          game_center_access = 0;
		          return(1);
		      }
		      
		    }
	    }
	    return(0);
	}
	
	private bool gc_isGameCenterAvailable() {
		return(GSYS.gpg_stat_chk());
	}
	
	private void gc_resign_in_chk(gameSystem.GameLib app) {
		if(gc_signin_chk_flg==0) {
			gc_signin_chk_flg=1;
			if(!gc_isGameCenterAvailable()) {
				gc_SignIn();
			}
		}
	}
	
	private void gc_SignIn() {
		GSYS.gpg_sign_in();
	}
	
	private void gc_SignOut() {
		GSYS.gpg_sign_out();
	}

	private void gc_reportScore(long score, string category){
			 return;
	}

	private void gc_reportAchievement(float percent, string identifier){
		if(!gc_isGameCenterAvailable()) {
		    gc_authenticateLocalPlayer_result = 0;
			return;
		}
		GSYS.gpg_achievement_set( identifier, percent );
		gc_authenticateLocalPlayer_result=1;
	}

	private void gc_resetAchievement(){
			 return;
	}

	private void gc_notifyAchievement(string title, string message){
	    notify_req( title, message );
	}
	
	private void gc_showLeaderboard(){
	}
	
	private void gc_showTrophyboard(){
		GSYS.gpg_achievement_show();
	}
	
	private int bit_data_get(sbyte[] bdat, int num, int len) {
		int ret=0;
		if(num < len) {
			// Bit num sits in byte num/8 at position num%8, lowest bit first, so num 10 is bit 2
			// of byte 1; numbers at or above len read as 0.
			int by = (num / 8);
			int b2 = (1 << (num & 0x07));
			if ((bdat[by] & b2) != 0) {
				ret=1;
			}
		}
		return(ret);
	}
	
	private void bit_data_set(sbyte[] bdat, int num, int len, int setDat) {
		// A nonzero setDat sets the bit and zero clears it; num at or above len changes nothing.
		if(num < len) {
			int by = (num / 8);
			int b2 = (1 << (num & 0x07));
			if ( setDat!=0 ) {
				bdat[by] |=  (sbyte)((b2 & 0xff));
			}else{
				bdat[by] &= (sbyte)((~b2 & 0xff));
			}
		}
	}
	
	private int bit_data_cnt_get(sbyte[] bdat, int chk, int len) {
	    int i;
	    int cnt=0;
	
	    // Counts set bits when chk is nonzero and clear bits when chk is zero among the first len
	    // bits; byte 0x05 with len 8 gives 2 set and 6 clear.
	    for(i=0; i<len; i++) {
		    int by = (i / 8);
		    int b2 = (1 << (i & 0x07));
		    
		    if ( chk!=0 ) {
		      if ((bdat[by] & b2) != 0) {
		        cnt ++;
		      }
		    }else{
		      if ((bdat[by] & b2) == 0) {
		        cnt ++;
		      }
		    }
		}
		return(cnt);
	}

	private void scr_trophy_set(gameSystem.GameLib app, int mode, int num) {
		// trophy_flg is fixed at 1, so every call is forwarded to trophy_set.
		int trophy_flg = 1;

		if(trophy_flg != 0) {
			trophy_set(app, mode, num );
		}
	}
	
	private void trophy_set(gameSystem.GameLib app, int mode, int num) {
		if(trophy_set_sub(app, mode, num, 0) != 0) {
		}
	}
	
	private int trophy_set_sub(gameSystem.GameLib app, int mode, int num, int reset) {
		int ret,id,nm;
		
		// Only mode 0 is accepted, and nothing changes unless a trophy row matches (0, num). With
		// reset 0 it plays sound 14, queues the localized message, sets bit num, saves and returns
		// 1, even when the bit was already set. With a nonzero reset it clears a set bit, saves
		// and returns 1, or returns 0 if the bit was already clear.
		ret=0; id=nm=-1;
		if( mode>=0 && mode<1 ) {
			id=mode;
			nm=num;
		}
		if(id != -1) {
			if(trophy_id_chk_trans( game_center_save,null,mode,nm,3 ) == null) return(ret);
			int backup = bit_data_get(game_center_save,nm,48);
			if(reset != 0) {
				if(backup != 0) {
					ret=1; backup=0;
				}
			} else {
				ret=1;
				if( trophy_id_chk_trans(game_center_save, null, mode, nm, 0) != null ) {
			        snd_req_sub(app, 14, 1);
					string[] tit = new string[1];
					string[] mes = new string[1];
					notify_achievement_msg_get(mode,nm,tit,mes);
					gc_notifyAchievement(tit[0],mes[0]);
				}
				backup = 1;
			}
			bit_data_set(game_center_save,nm,48,backup);
			if(ret != 0) {
				game_center_data_save();
			}
		}
		return ret;
	}

	private int trophy_tbl_idx_get(int id, int num ) {
		// idとnumから、トロフィーテーブルのインデックスを得る
		int i,idx;
		
		// Scans to the -1 sentinel for the first row matching both id and num, returning -1 when
		// none does.
		idx=-1;
	    for(i=0; trophy_tbl[i][0] != -1; i++) { 
	      if(trophy_tbl[i][0] == id) {
	      	if(trophy_tbl[i][1] == num) {
	      		idx = i; break;
	      	}
	      }
	    }
	    return(idx);
	}
	
	private void notify_achievement_msg_get( int id, int num, string[] title, string[] message ) {
		// id,num > title,msgに適切なトロフィー言語データをコピーする
		
		int idx = trophy_tbl_idx_get( id, num );
		
		// Results go out through element 0 of the caller's one-element arrays; japan picks the
		// language table.
		if(idx < 0) {
			title[0]   = ns_msg_null;
			message[0] = ns_msg_null;
			return ;
		}
		
		if(japan) {
			title[0]   = notify_achievement_tbl[idx][0];
			message[0] = notify_achievement_tbl[idx][1];
		} else {
			title[0]   = e_notify_achievement_tbl[idx][0];
			message[0] = e_notify_achievement_tbl[idx][1];
		}
	}
	
	private string trophy_id_chk_trans(sbyte[] buff, sbyte[] buff_trans, int id, int num, int mode) {
		int i,by;
		
		// Returns the achievement id of row (id, num). Modes 0 and 3 accept any match, mode 2 also
		// needs bit num set in buff, and mode 1 never matches. all_trophy_cnt counts rows scanned
		// up to the return, so it holds the full row count only when nothing matched. On a match,
		// buff_trans, if given, gets bit num set.
		i=0; all_trophy_cnt=0;
		by = bit_data_get( buff,num,48);
		for(; trophy_tbl[i][0] != -1; i++) {
			all_trophy_cnt ++;
			if(mode != 1) {
				if(trophy_tbl[i][0] == id) {	// IDが一致したら
					if(trophy_tbl[i][1] == num) {	// iCCが一致したら
						if(mode == 3 || mode == 0 || by != 0) {
					        if(buff_trans != null) {
						        bit_data_set(buff_trans,num,48,1);
					        }
							return achievement_id_tbl[i];
						}
					}
				}
			}
		} 
		return(null);
	}
	
	//***********************
	//**  notify
    //***********************
	private void notify_ctrl_init() {
		int i;
		// Empties all ten slots and zeroes the draw index, write index, pending count and phase.
		for(i=0; i<10; i++) {
			notify_tit[i] = null;
			notify_mes[i] = null;
		}
		notify_draw_idx = notify_req_idx = notify_req_cnt = notify_pha = 0;
	}
	
	private void notify_req(string tit, string mes) {
		// Writes at notify_req_idx and wraps back to slot 0 after slot 9; the write index is not
		// compared with notify_draw_idx, so more than ten pending requests reuse slots while
		// notify_req_cnt keeps rising.
		notify_tit[notify_req_idx] = tit;
		notify_mes[notify_req_idx] = mes;
		notify_req_cnt ++;
		notify_req_idx ++;
		if(notify_req_idx >= 10) {
			notify_req_idx = 0;
		}
	}
}
