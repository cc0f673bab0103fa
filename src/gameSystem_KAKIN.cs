/*
 * Draws the paid-points menu and carries out the shared steps for leaving it, and it also holds
 * the map overlay-object ("top object") helpers. kakin_menu_draw reads the selection state
 * (selSys, selGrp, selItm, selAsk) and kakin_shop_flg to choose a screen, and it shows the point
 * total read from kakin_hensu. kakin_menu_save_init stores that selection in
 * selEqu/selUse/selSubMnu before it switches to the save menu, and review_jump_set opens the store
 * page and writes save data. kakin_point_set and kakin_point_add change the stored total.
 * map_top_obj_init clears the 400 overlay slots that map_top_obj_make fills, and map_top_obj_chk
 * uses map_stop_area_chk and top_obj_make_area_tbl to decide whether overlay objects are on for
 * the player's current area.
 */
using System;
using UnityEngine;

public partial class gameSystem
{
	/* ====================================================================
	 * method:	kakin_menu_draw
	 * function:課金メニュー描画
	 * args:	(app,flg)
	 *	flg		0x1000:表示無し
	 * return:	なし
	 * ==================================================================== */
	void kakin_menu_draw(GameLib app,int flg)
	{
		int n,y,ofs,idx,fill;
		string msg;

		string[] kakin_msg = {
			"アイテムを購入する",
			"ポイントを購入する",
			"ポイント情報の更新",
			"特定商取引法に基づく表記",
			"レビューを投稿する"
		};

		// Help text takes three lines per menu entry, so entry n uses indices n*3 to n*3+2. For
		// example, entry 4 uses indices 12 to 14. The array must keep five groups of three to
		// match kakin_msg.
		string[] kakin_help_msg = {
			"ＲＳＰ（レヴナントサーガポイント）を",		// ポイントを使ってアイテムを購入する
			"使用してアイテムを購入します。",
			"セーブすると情報が保存されます。",	// ポイントを購入する
			"データ保存後、購入画面へ移行します。",
			"ポイントの購入は有料コンテンツです。",
			"",
			"データ保存後､情報取得の通信を実行します。",	// ポイント情報の更新
			"未反映分のポイントをアプリへ反映させます。",
			"",
			"追加課金をご利用の前に、 ",	//	特定商取引法に基づく表記
			"必ず特定商取引法に基づく表記をご確認下さい。",
			"",
			"Google Playにアクセスします。",	// Google Playへ移行
			"",
			""
		};

		string[] kakin_msg_e = {
			"Buy item",
			"Buy points",
			"Update point data",
			"Notation based on the Specified Commercial Transaction Act",
			"Submit review"
		};

		// English help text. It must keep the same three-lines-per-entry layout as kakin_help_msg,
		// because both are indexed with the same n*3 offsets.
		string[] kakin_help_msg_e = {
			"Use RSP (Revenant Saga Points) to purchase an item.",		// ポイントを使ってアイテムを購入する
			"Saving now will save the current game data. Once",
			"finished, you will be sent to the purchase screen.",	// ポイントを購入する
			"Point purchases are paid download content.",
			"",
			"",
			"An information acquisition will occur once saved.",	// ポイント情報の更新
			"RSP purchased on the site will be listed here.",
			"",
			"Before attempting any in-game transactions, please read the",	//	特定商取引法に基づく表記
			"Notation based on the Specified Commercial Transaction Act.",
			"",
			"Accesses Google Play.",	// Google Playへ移行
			"",
			""
		};

		// Button labels used only by the selGrp 4 confirmation screen. Other yes/no screens use
		// the ask_str/e_ask_str arrays instead.
		string[] ask_msg = {
			"レビューを書く",
			"戻る"
		};

		string[] ask_msg_e = {
			"Write a review",
			"Return"
		};

		// When the 0x1000 bit is set the method draws nothing at all, not even the background.
		if( (flg&0x1000)!=0 ) return;

		fillRectGradationRGB( -screen_ofx, -screen_ofy, screen_width, screen_height, 0x36007f, 0, 80, 80, 0);

		draw_ptn( app, 418, 0, KEY_DIR_SHARP  ); // WINDOW SET
		draw_ptn( app, 419, 0, 340  );

		// title_jump of 0 means the menu was opened in game rather than from the title. Only that
		// path draws the point counter and can return early for the shop states.
		if( app.title_jump == 0 )
		{
			// The bottom help window is drawn only after the first-time notice has been accepted
			// (sys_save[47] non-zero), and only while no submenu is open or the shop state is 1.
			if( app.selSys == 0 && app.sys_save[47] != 0 )
			{
				if( (app.kakin_shop_flg==0 && app.mnuFlg==0) || app.kakin_shop_flg == 1 )
				{
					window_draw3( app, 0, 256+200, 960, 184, 8 );
				}
			}

			// The counter is hidden while scr_hensu[277] is 9. review_jump_set clears that value,
			// which brings the counter back.
			if( app.scr_hensu[277] != 9 )  // ポイント☆移行
			{
				if( app.kakin_shop_flg == 1 || (app.kakin_shop_flg==0 && app.mnuFlg==0) )
				{
					draw_ptn( app, 430, 769, 0-screen_ofy  ); // ポイント☆
					draw_kazu( app, sint_get( app, app.kakin_hensu, 0 ), 1, 876, 0-screen_ofy+12 );
					draw_ptn_sub( app, 183, 892, 0-screen_ofy+12-1, 80, 80, 0  );
				}
			}

			// Kakin_shop_flg 2 or 3, or an open submenu while the flag is 0, means another screen
			// owns the display, so only the background and counter drawn above remain.
			if( app.kakin_shop_flg == 0 && app.mnuFlg != 0 ) return;
			// 購入画面の時は下の表示を全てスルー
			else if( app.kakin_shop_flg == 2 || app.kakin_shop_flg == 3 ) return;

		}
		else
		{
			menu_line_draw(app,80,100);
		}

		if( app.selSys == 0 )
		{
			// 特商法、portの判別
			if( app.sys_save[47] == 0 ) // 確認ダイアログ
			{
				// This branch is the one-time notice shown while sys_save[47] is 0. It offers a
				// single OK button instead of the menu list.
				__setColor(app,0x000000);
				if(japan)
				{
					_drawStringCenter(  "ここでは、ゲームをより楽しんでいただくためのアイテムを入手できます。", 480, 106 );
					msg = String.Format( "アイテム入手には「{0}」を消費します。", "RSP" );
					_drawStringCenter( msg, 480, 132 );
					msg = String.Format( "「{0}」はゲーム内で入手されるほか、追加でご購入いただくこともできます。", "RSP" );
					_drawStringCenter( msg, 480, 158 );

					__setColor(app,0xff0000);
					_drawStringCenter( "【ご注意】", 480, 210 );
					__setColor(app,0x000000);
					msg = String.Format("{0}ご購入時には通信が発生しますが、通信トラブルなどの原因により、","RSP");
					_drawStringCenter( msg, 480, 262 );
					msg = String.Format("まれに{0}の購入が失敗することがあります。","RSP");
					_drawStringCenter( msg, 480, 288 );
					_drawStringCenter( "この場合はお手数ですが、タイトル画面の「お問い合わせ」などから", 480, 314 );
					_drawStringCenter( "KEMCOユーザサポートにご連絡下さい。トラブル解決のご案内を致します。", 480, 340 );
				}
				else
				{
					_drawStringCenter( "Items may be acquired here for further enjoyment of", 480, 106 );
					msg = String.Format("the game. Each cost a certain number of {0}.","RSP");
					_drawStringCenter( msg, 480, 132 );
					msg = String.Format("{0} may be obtained in-game or through transactions.","RSP");
					_drawStringCenter( msg, 480, 158 );

					__setColor(app,0xff0000);
					_drawStringCenter( "【Caution:】", 480, 210 );
					__setColor(app,0x000000);
					msg = String.Format("When purchasing {0}, a transmission will occur. In the","RSP");
					_drawStringCenter( msg, 480, 262 );
					msg = String.Format("event of poor reception, this process may fail.","RSP");
					_drawStringCenter( msg, 480, 288 );
					_drawStringCenter( "If this occurs, please contact PRIRITEC's support team using", 480, 314 );
					_drawStringCenter( "the ”Contact” button on the title screen to resolve the issue.", 480, 340 );
				}

				draw_win_cur_area( app, 138, 420, 684, 80, 0x4040, 12 );
				__setColor(app,0xffff00);
				setHutiColor(app,0x000000);
				drawString_sub( app, "OK", 480, 448, 5  );
			}
			else
			{
				// With four entries the button pitch shrinks from 120 to 90 pixels. For example,
				// j=3 gives y = 80+3*90 = 350. With five entries the last button, j=4, sits at
				// 80+4*120 = 560.
				if( app.selMax == 4 )
				{
					ofs = 30;
				}
				else
				{
					ofs = 0;
				}
				for( int j=0; j<app.selMax; j++ )
				{
					y = 80 + j*(120-ofs);
					fill = 32;
					idx = 1;
					__setColor(app,0xffffff);
					// The cursor row gets a different fill, yellow text, a black outline colour
					// and bit 4 added to idx. Every selectable list in this method uses this same
					// highlight pattern.
					if( j == app.selGrp )
					{
						fill = 0x4040;
						__setColor(app,0xffff00);
						setHutiColor(app,0x000000);
						idx |= 4;
					}
					draw_win_cur_area( app, 138, y, 684, 80, fill, 12+j );
					// The point-purchase entry is greyed out once the held total reaches 11400.
					// The check runs after the highlight colour is set, so grey wins even on the
					// cursor row.
					if( j == 1 && sint_get( app, app.kakin_hensu, 0 ) >= 11400 )
					{
						__setColor( app, 0x949494 );
					}
					if(japan)
					{
						drawString_sub( app, kakin_msg[j], 480, y+28, idx  );
					}
					else
					{
						drawString_sub( app, kakin_msg_e[j], 480, y+28, idx  );
					}
				}

				// The help text is drawn at font size 24, and the size is set back to 26 at the
				// end of this branch for later drawing.
				setFont( 0, 24 );
				__setColor(app,0xffffff);
				n = app.selGrp;

				// At or above 11400 points, a holding-limit message replaces the normal help text
				// for the point-purchase entry.
				if( n == 1 && sint_get( app, app.kakin_hensu, 0 ) >= 11400 )
				{
					if(japan == true)
					{
						_drawString( "ＲＳＰ（レヴナントサーガポイント）の所持制限を", 28, 456+20 );
						_drawString( "超えています。ポイントを消費した後、", 28, 456+20+48 );
						_drawString( "新たにポイントをご購入ください。", 28, 456+20+96 );
					}
					else
					{
						_drawString( "You have too many RSP (Revenant Saga Points)!", 28, 456+20 );
						_drawString( "Please use some before trying to purchase more.", 28, 456+20+48 );
						_drawString( "", 28, 456+20+96 );
					}
				}
				else
				{
					if(japan == true)
					{
						// The first help line stays white. The next two lines switch to red with
						// an outline for every entry except entry 0.
						drawString_sub( app, kakin_help_msg[n*3+0], 28, 456+20, 0  );
					}
					else
					{
						drawString_sub( app, kakin_help_msg_e[n*3+0], 28, 456+20, 0  );
					}

					idx = 0;
					if( app.selGrp != 0 )
					{
						__setColor(app,0xff0000);
						setHutiColor(app,0x000000);
						idx = 4;
					}
					if(japan == true)
					{
						drawString_sub( app, kakin_help_msg[n*3+1], 28, 456+20+48, idx  );
						drawString_sub( app, kakin_help_msg[n*3+2], 28, 456+20+96, idx  );
					}
					else
					{
						drawString_sub( app, kakin_help_msg_e[n*3+1], 28, 456+20+48, idx  );
						drawString_sub( app, kakin_help_msg_e[n*3+2], 28, 456+20+96, idx  );
					}
				}
				setFont( 0, 26 );
			}
		}
		else if( app.selSys == 1 )
		{
			// With selSys 1, selGrp picks which confirmation screen is shown. Within item buying,
			// selItm steps through intro (0), buy/quit (1), no drawing here (2 to 4), the save
			// prompt (5) and the cancelled notice (6).
			if( app.selGrp == 0 )	// RSPでアイテムを買う
			{
				if( app.selItm == 0 )
				{
					__setColor(app,0x000000);
					if(japan == true)
					{
						drawStringCenter(  "ポイントでの買い物終了後", 480, 256-56);
						drawStringCenter(  "データのセーブが必要となります｡", 480, 256-32);

					}
					else
					{
						drawStringCenter(  "Point purchases will be confirmed once saved.", 480, 256-56);
						drawStringCenter(  "", 480, 256-32);
					}

					fill = 0x4040;
					draw_win_cur_area( app, 138, 256+64, 684, 80, fill, 12 );
					__setColor(app,0xffff00);
					setHutiColor(app,0x000000);
					if(japan == true)
					{
						drawString_sub( app, "買い物画面へ進む", 480, 256+28+64, 5  );
					}
					else
					{
						drawString_sub( app, "Proceed to purchase screen", 480, 256+28+64, 5  );
					}
				}
				else if( app.selItm == 1 )
				{
					// The buy/quit buttons sit 90 pixels apart starting at y 270. The text
					// baseline is 28 pixels below each button top.
					string[] shop_msg = {
						"アイテム購入",
						"買い物終了"
					};
					string[] shop_msg_e = {
						"Buy an item",
						"Quit shopping"
					};
					for( int j=0; j<2; j++ )
					{
						idx = 1;
						fill = 32;
						__setColor(app,0xffffff);
						if( app.selAsk == j )
						{
							__setColor(app,0xffff00);
							setHutiColor(app,0x000000);
							fill = 0x4040;
							idx |= 4;
						}
						draw_win_cur_area( app, 138, 256+j*90+14, 684, 80, fill, 12+j );
						if(japan == true)
						{
							drawString_sub( app, shop_msg[j], 480, 256+28+j*90+14, idx  );
						}
						else
						{
							drawString_sub( app, shop_msg_e[j], 480, 256+28+j*90+14, idx  );
						}
					}
				}
				else if( app.selItm == 2 || app.selItm == 3 || app.selItm == 4 ) {}
				else if( app.selItm == 5 )
				{
					__setColor(app,0x000000);
					if(japan == true)
					{
						drawStringCenter(  "現在のデータをセーブします｡", 480, 256-106);
						drawStringCenter(  "｢いいえ｣を選ぶと購入結果は", 480, 256+24);
						drawStringCenter(  "全てキャンセルされます。　", 480, 256+48);
					}
					else
					{
						drawStringCenter(  "Save the current game data?", 480, 256-106);
						drawStringCenter(  "Selecting ”No” will cancel the current purchase.", 480, 256+24);
						drawStringCenter(  "", 480, 256+48);
					}
					for( int j=0; j<2; j++ )
					{
						idx = 1;
						fill = 32;
						__setColor(app,0xffffff);
						if( app.selAsk == j )
						{
							__setColor(app,0xffff00);
							setHutiColor(app,0x000000);
							fill = 0x4040;
							idx |= 4;
						}
						draw_win_cur_area( app, 138, 256+j*90+114, 684, 80, fill, 12+j );
						if(japan == true)
						{
							// This save prompt takes its yes/no labels from the shared
							// ask_str/e_ask_str arrays, not from ask_msg.
							drawString_sub( app, ask_str[j], 480, 256+28+j*90+114, idx  );
						}
						else
						{
							drawString_sub( app, e_ask_str[j], 480, 256+28+j*90+114, idx  );
						}
					}
				}
				else if( app.selItm == 6 )
				{
					__setColor(app,0x000000);
					if(japan == true)
					{
						drawStringCenter(  "データのセーブを", 480, 256-106);
						drawStringCenter(  "キャンセルしました｡", 480, 256-82);
					}
					else
					{
						drawStringCenter(  "Data save canceled.", 480, 256-106);
						drawStringCenter(  "", 480, 256-82);
					}
					__setColor(app,0xffff00);
					setHutiColor(app,0x000000);
					idx = 5;
					if(japan == true)
					{
						drawString_sub( app, "アイテムの購入は", 480, 256-6, idx  );
						drawString_sub( app, "キャンセルされました｡", 480, 256+18, idx  );
					}
					else
					{
						// The English cancelled message is drawn in black with idx 1, while the
						// Japanese one stays yellow with idx 5.
						__setColor(app,0x000000);
						idx = 1;
						drawString_sub( app, "Item purchase canceled.", 480, 256-6, idx  );
						drawString_sub( app, "", 480, 256+18, idx  );
					}
					draw_win_cur_area( app, 138, 256+64+100, 684, 80, 0x4040, 12 );
					__setColor(app,0xffff00);
					setHutiColor(app,0x000000);
					if(japan == true)
					{
						drawString_sub( app, "購入選択画面に戻る", 480, 256+192, 5  );
					}
					else
					{
						drawString_sub( app, "Return to selection screen", 480, 256+192, 5  );
					}
				}
			}
			else if( app.selGrp == 1 )	// ポイントを購入する
			{

				if(japan == true)
				{
					__setColor(app,0x000000);
					drawStringCenter(  "ポイントを購入するには､通信を行い", 480, 256-148);
					drawStringCenter(  "購入画面で手続きを行う必要があります。", 480, 256-124);
					drawStringCenter(  "｢は　い｣を選択すると､セーブ画面に", 480, 256-100);
					drawStringCenter(  "移行し､セーブ完了後に通信を行います。", 480, 256-76);
					drawStringCenter(  "ポイント購入後に、ポイントの確認の為､", 480, 256-36);
					drawStringCenter(  "再度通信を行います。", 480, 256-12);
					drawStringCenter(  "通信後ポイントが確認できない場合", 480, 256+12);
					drawStringCenter(  "は｢ポイント情報の更新｣を選択し､", 480, 256+36);
					drawStringCenter(  "手動で行って下さい｡", 480, 256+60);
				}
				else
				{
					__setColor(app,0x000000);
					drawStringCenter(  "In order to purchase RSP, a transmission will be", 480, 256-148);
					drawStringCenter(  "required to access the main transaction site.", 480, 256-124);
					drawStringCenter(  "Selecting ”Yes” will open the save menu and after", 480, 256-100);
					drawStringCenter(  "the data has been saved the site will be accessed.", 480, 256-76);
					drawStringCenter(  "Once points have been purchased, another", 480, 256-36);
					drawStringCenter(  "transmission will occur to validate the transaction.", 480, 256-12);
					drawStringCenter(  "If the points cannot be validated after the", 480, 256+12);
					drawStringCenter(  "transmission, select ”Update point information”", 480, 256+36);
					drawStringCenter(  "to complete the process manually.", 480, 256+60);
				}

				// The yes/no buttons are placed below the nine text lines, at y 420 and 510.
				for( int j=0; j<2; j++ )
				{
					__setColor(app,0xffffff);
					fill = 32;
					idx = 1;
					if( app.selAsk == j )
					{
						__setColor(app,0xffff00);
						setHutiColor(app,0x000000);
						fill = 0x4040;
						idx |= 4;
					}
					draw_win_cur_area( app, 138, 256+164+j*90, 684, 80, fill, 12+j );
					if(japan == true)
					{
						drawString_sub( app, ask_str[j], 480, 256+192+j*90, idx  );
					}
					else
					{
						drawString_sub( app, e_ask_str[j], 480, 256+192+j*90, idx  );
					}
				}
			}
			else if( app.selGrp == 2 )	// ポイント情報の更新
			{
				__setColor(app,0x000000);
				if(japan == true)
				{
					drawStringCenter(  "ポイント情報の確認をするには", 480, 256-148);
					drawStringCenter(  "通信を行う必要があります｡", 480, 256-124);
					drawStringCenter(  "｢は　い｣を選択すると､セーブ画面に", 480, 256-76);
					drawStringCenter(  "移行し､セーブ完了後に通信を行います。", 480, 256-52);
				}
				else
				{
					drawStringCenter(  "In order to confirm the current point information,", 480, 256-148);
					drawStringCenter(  "a transmission will be required.", 480, 256-124);
					drawStringCenter(  "Selecting ”Yes” will open the save menu and after", 480, 256-76);
					drawStringCenter(  "the data has been saved, the server will be accessed.", 480, 256-52);
				}

				for( int j=0; j<2; j++ )
				{
					__setColor(app,0xffffff);
					fill = 32;
					idx = 1;
					if( app.selAsk == j )
					{
						__setColor(app,0xffff00);
						setHutiColor(app,0x000000);
						fill = 0x4040;
						idx |= 4;
					}
					draw_win_cur_area( app, 138, 256+64+j*90, 684, 80, fill, 12+j );
					if(japan == true)
					{
						drawString_sub( app, ask_str[j], 480, 256+92+j*90, idx  );
					}
					else
					{
						drawString_sub( app, e_ask_str[j], 480, 256+92+j*90, idx  );
					}
				}
			}
			else if( app.selGrp == 3 )	// 特定商取引法に基づく表記
			{
				// The legal-notice entry draws no text of its own here. web_view_ctrl_draw
				// supplies that screen.
				web_view_ctrl_draw( app );
			}
			else if( app.selGrp == 4 )	// レビューを投稿する
			{
				__setColor(app,0x000000);
				if(japan == true)
				{
					drawStringCenter(  "このアプリのレビューをGoogle Playに書いてみませんか？", 480, 256-118);
					drawStringCenter(  "あなたのご意見・ご感想はゲームの発展に役立てられます！", 480, 256-94);
				}
				else
				{
					drawStringCenter(  "Come write a review on Google Play!", 480, 256-118);
					drawStringCenter(  "Your ideas will help make our games even better!", 480, 256-94);
				}


				// The note about going through the save screen appears only in game. From the
				// title (title_jump non-zero) only the invitation text and buttons are shown.
				if( app.title_jump == 0 )
				{
					if(japan == true)
					{
						drawStringCenter(  "｢レビューを書く｣を選択すると､セーブ画面に", 480, 256-22);
						drawStringCenter(  "移行し､セーブ完了後に通信を行います。", 480, 256+2);
					}
					else
					{
						drawStringCenter(  "Selecting ”Write a review” will take you to the save", 480, 256-22);
						drawStringCenter(  "screen and after saving a transmission will occur.", 480, 256+2);
					}
				}

				for( int j=0; j<2; j++ )
				{
					__setColor(app,0xffffff);
					fill = 32;
					idx = 1;
					if( app.selAsk == j )
					{
						__setColor(app,0xffff00);
						setHutiColor(app,0x000000);
						fill = 0x4040;
						idx |= 4;
					}
					draw_win_cur_area( app, 138, 256+64+j*90, 684, 80, fill, 12+j );
					if(japan == true)
					{
						drawString_sub( app, ask_msg[j], 480, 256+92+j*90, idx  );
					}
					else
					{
						drawString_sub( app, ask_msg_e[j], 480, 256+92+j*90, idx  );
					}
				}
			}
		}
	}


	/* ====================================================================
	 * method:	review_jump_set
	 * function:レビューページへ移行時の共通処理
	 * args:	(app)
	 * return:	なし
	 * ==================================================================== */
	void review_jump_set(GameLib app)
	{
		// Both language branches open the same store URL.
		if (japan) {
			Application.OpenURL("market://details?id=APP_PACKAGE_ID");
		} else {
			Application.OpenURL("market://details?id=APP_PACKAGE_ID");
		}
		// Clearing review_flg stops the store jump from being triggered again.
		// kakin_menu_save_init sets this flag when its mode is 0.
		app.review_flg = 0;

		back_draw_cnt = 3;
		if( app.title_jump == 0 ) app.scr_flg[185] = 1;

		// sys_save[32] is set before sys_save is written, so the saved copy already contains it.
		app.sys_save[32] = 1;
		// Writes (1<<8) = 256 entries of sys_save, then the whole kakin_hensu array, so the point
		// data is written together with the system data.
		data_idx_save( app, app.sys_save, 0, 0, (1<<8) );
		data_idx_save_short( app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length );
		if( app.title_jump == 0 )
		{
			// If the point counter was hidden (scr_hensu[277] == 9), this sets 276 to 1 and 277 to
			// 0, which lets kakin_menu_draw show the counter again.
			if( app.scr_hensu[277] == 9 )
			{
				app.scr_hensu[276] = 1; app.scr_hensu[277] = 0;
			}
			app.cptDrw &= ~0x4000000;
		}
		// Sends analytics index 49 when coming from the title and 51 when coming from the game, so
		// the two entry paths are counted separately.
		if( app.title_jump != 0 )
			analytics_send_idx( app, 49, 1 );
		else
			analytics_send_idx( app, 51, 1 );
	}

	/* ====================================================================
	 * method:	kakin_menu_save_init
	 * function:課金移行時のデータ保存初期化
	 * args:	(app,mode)
	 *	mode:0：レビュー 1以上：課金移行先
	 * return:	なし
	 * ==================================================================== */
	void kakin_menu_save_init(GameLib app,short mode)
	{
		// Copies the current selection into spare fields before selGrp and selSys are overwritten
		// below, so the menu position can be restored after saving.
		app.selEqu = app.selSys; app.selUse = app.selGrp;
		app.selSubMnu = app.selAsk;
		// Mode 0 marks the store-page jump, and any other mode is stored as the purchase
		// destination in kakin_jump_flg.
		if( mode == 0 ) app.review_flg = 1;
		else			app.kakin_jump_flg = mode;

		// With kakin_shop_flg 0 the in-game menu is switched to the save menu (selMnu 8, mnuFlg
		// 48). The player's position and facing go into scr_hensu 294, 295 and 1110, and scr_hensu
		// 276, 277 and 7 go into keep_msg_game before the save.
		if( app.kakin_shop_flg == 0 )
		{
			app.selMnu = 8; app.selSys = 0;
			app.not_flip_cnt = 2;
			app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
			app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];
			app.scr_hensu[1110] = app.gchr_muki[app.plyIdx];
			app.keep_msg_game[0] = app.scr_hensu[276]; app.keep_msg_game[1] = app.scr_hensu[277];
			app.keep_msg_game[2] = app.scr_hensu[7];
			app.mnuFlg = 48;

			// These cursor and item-use resets must come before menu_save_init. menu_save_init is
			// the shared initialisation and does not cover them.
			app.player_max = (sbyte)player_num_get( app );
			app.map_name_pha = 0; app.itemIdxSta = 0; app.itemIdx = 0;
			app.show_stat_sel = 0; app.show_chr = 0;
		// 課金画面移行時にメニュー画面に戻した際のメニュー分岐条件
			app.selGrp = 0; app.selCurPos = -1; app.selCurSubPos = -1;
			app.item_use_mode = 0; app.use_item_num = -1; app.use_item_chr = -1;
			app.sub_cock_draw_cancel_flg = 0;
		// ※上記設定初期化系は、menu_save_init()内では初期化値が一緒なため課金メニュー内で行うようにする

			menu_save_init( app );  // オプションの初期化は一緒

			app.sftKeyChg = 0;
		}
		else
		{
			// Outside state 0, only the shared save initialisation runs. The state then moves to
			// 2, which makes kakin_menu_draw stop after the background and counter.
			menu_save_init( app );  // オプションの初期化は一緒
			app.kakin_shop_flg = 2;
		}
	}

	/* ====================================================================
	 * method:	kakin_point_set
	 * function:所持ポイントの加算
	 * args:	(app,setPoint)
	 *	setPoint	追加ポイント
	 * return:	なし
	 * ==================================================================== */
	void kakin_point_set(GameLib app,int setPoint)
	{
		// Zero or negative amounts are ignored here. kakin_point_add itself has no such check, so
		// calling it directly with a negative value would lower the total.
		if( setPoint > 0 )
		{
			kakin_point_add( app, setPoint );
		}
	}

	/* ====================================================================
	 * method:	kakin_point_add
	 * function:所持ポイントの加算
	 * args:	(app,addPoint)
	 *	addPoint	追加ポイント
	 * return:	なし
	 * ==================================================================== */
	void kakin_point_add(GameLib app,int addPoint)
	{
		// The total is read from kakin_hensu starting at index 0 and clamped to 99999. For
		// example, 99000 + 2000 = 101000 is stored as 99999. There is no lower bound.
		int point = sint_get( app, app.kakin_hensu, 0 );
		point += addPoint;
		if( point > 99999 ) point = 99999;

		sint_set( app, app.kakin_hensu, 0, point );
		// Passes the updated array to data_idx_save_short right away, using a count of 20.
		data_idx_save_short( app , app.kakin_hensu , 6 , 0 , 20 );
	}

	/* ====================================================================
	 * method:	map_top_obj_wind_set
	 * function:木などの葉が風で揺れるモーションの設定
	 * args:	(app,vec)
	 *	vec	0:左 2:右
	 * return:	なし
	 * ==================================================================== */
	void map_top_obj_wind_set(GameLib app,int vec)
	{
		// Any vec other than 0 or 2 leaves the wind strength at 0.
		app.map_top_obj_wind = 0;
		// Strength is 4 or 8 (chosen by scr_flg[37]) when scr_hensu[299] is 0, and 5 otherwise.
		// vec 0 makes it negative. For example, scr_hensu[299] of 0 with scr_flg[37] set and vec 0
		// gives -8.
		if( vec == 0 || vec == 2 )
		{
			if( app.scr_hensu[299] == 0 )
			{
				if( app.scr_flg[37] == 0 )
					app.map_top_obj_wind = 4;
				else
					app.map_top_obj_wind = 8;
			}
			else
				app.map_top_obj_wind = 5;

			if( vec == 0 ) app.map_top_obj_wind *= -1;
		}
	}

	/// <summary>
	/// Row k is used when scr_hensu[299] is k+1. Element 0 is the object type and the rest are
	/// stop-area numbers where objects are made. An empty row, or a row with only a type, never
	/// matches, so objects stay off there.
	/// </summary>
	short[][] top_obj_make_area_tbl={
		new short[]{ KEY_DIR_MOVE,2 } ,
		new short[]{ KEY_DIR_MOVE,4 } ,
		new short[]{ 1,0,1 } ,
		new short[]{ 2,8 } ,
		new short[]{ 51,0,1 } ,
		new short[]{ 51,0 } ,
		new short[]{ 51,0 } ,
		new short[]{ 51,0 } ,
		new short[]{ KEY_DIR_ASTER,17 } ,
		new short[]{ 49,2 } ,
		new short[]{ 48,2 } ,
		new short[]{ KEY_DIR_ASTER,2 } ,
		new short[]{ 49,2 } ,
		new short[]{ KEY_DIR_ASTER,6 } ,
		new short[]{ KEY_DIR_ASTER,3 } ,
		new short[]{ KEY_DIR_ASTER,3 } ,
		new short[]{ KEY_DIR_ASTER,3 } ,
		new short[]{ KEY_DIR_ASTER,3 } ,
		new short[]{ KEY_DIR_ASTER,3 } ,
		new short[]{ KEY_DIR_ASTER,7 } ,
		new short[]{ KEY_DIR_ASTER,7 } ,
		new short[]{ KEY_DIR_ASTER,7 } ,
		new short[]{ KEY_DIR_ASTER,7 } ,
		new short[]{},
		new short[]{ KEY_DIR_ASTER,2 } ,
		new short[]{ KEY_DIR_ASTER,2 } ,
		new short[]{ KEY_DIR_ASTER,2 } ,
		new short[]{ KEY_DIR_ASTER,2 } ,
		new short[]{ KEY_DIR_ASTER,2 } ,
		new short[]{ KEY_DIR_ASTER,2 } ,
		new short[]{ KEY_DIR_ASTER,2 } ,
		new short[]{ KEY_DIR_ASTER,7 } ,
		new short[]{ 51,2 } ,
		new short[]{ 51,2 } ,
		new short[]{ 51,2 } ,
		new short[]{ 51,2 } ,
		new short[]{ 51,2 } ,
		new short[]{ KEY_DIR_ASTER,0 } ,
		new short[]{ KEY_DIR_ASTER,0,3,4,13,28 } ,
		new short[]{ KEY_DIR_ASTER,0,13,20},
		new short[]{ 51,0 } ,
		new short[]{ 51,4,9,17,18,24 } ,
		new short[]{ 49,0 } ,
		new short[]{ 49,0,1 } ,
		new short[]{ KEY_DIR_ASTER,0,1,2,4,5,6,7,8,9,10,12 } ,
		new short[]{ 49,4,10} ,
		new short[]{ KEY_DIR_ASTER,1,3,4,13,23,28},
		new short[]{ KEY_DIR_ASTER,9,13,17,17 },
		new short[]{ KEY_DIR_ASTER,9,10 } ,
		new short[]{ KEY_DIR_ASTER,0,4,5,6,8 } ,
		new short[]{ KEY_DIR_ASTER,6,6,7,10,10,17 } ,
		new short[]{ KEY_DIR_ASTER,1,11 } ,
		new short[]{ KEY_DIR_ASTER,6,11 } ,
		new short[]{},
		new short[]{},
		new short[]{},
		new short[]{},
		new short[]{ KEY_DIR_ASTER,0 } ,
		new short[]{ 3,7,11 } ,
		new short[]{ 49,0 } ,
		new short[]{ KEY_DIR_ASTER,0 } ,
		new short[]{ KEY_DIR_ASTER,6 } ,
		new short[]{ KEY_DIR_ASTER,0,6,10 } ,
		new short[]{ KEY_DIR_ASTER,8,15 } ,
		new short[]{ KEY_DIR_ASTER,9 } ,
		new short[]{ KEY_DIR_ASTER,0,11 } ,
		new short[]{ KEY_DIR_ASTER,9,17 } ,
		new short[]{ 51,1,9 } ,
		new short[]{ 51,1,9 } ,
		new short[]{ KEY_DIR_ASTER,9 } ,
		new short[]{ KEY_DIR_ASTER,7,14,23 } ,
		new short[]{ 3,2 } ,
		new short[]{ KEY_DIR_ASTER,9 } ,
		new short[]{ 3,5,9,18 } ,
		new short[]{ 3,4,17,28 } ,
		new short[]{ 3,2,10,19 } ,
	};

	/* ====================================================================
	 * method:	snow_area_chk
	 * function:指定座標が雪エリアならばtrue（トップオブジェクト：雪生成可能かのチェック）
	 * args:	(app,x,y)
	 *	x y		座標（サブマップ単位）
	 * return:
	 *	!0	true
	 *	 0	false
	 * ==================================================================== */
	short[,] world_snow_area_tbl = {
		{ 0, 7, 12, 22 },
		{ KEY_DIR_14, 3, 20, 22 },
		{ 21, 20, 23, 22 },
		{ 22, KEY_DIR_16, 23, 20 },
		{ 2, 0, 11, 2 },
		{ 1, 1, 13, 6 },
		{ KEY_DIR_18, 0, 20, 3 },
		{ KEY_DIR_20, 1, 22, 6 },
		{ 23, 2, 24, 6 },
		{ 22, 6, 23, KEY_DIR_14 },
		{ 23, 9, 24, 12 },
		{ 0, KEY_DIR_0, 24, KEY_DIR_14 },
		{ 0, KEY_DIR_14, 23, 15 },
	};

	/// <summary>
	/// Each table row is {x0, y0, x1, y1} and is matched half-open, x0 &lt;= x &lt; x1 and y0 &lt;=
	/// y &lt; y1. Returns 1 on the first row that contains the point, else 0. For example, (5,10)
	/// matches row 0 because 0&lt;=5&lt;12 and 7&lt;=10&lt;22.
	/// </summary>
	int snow_area_chk(GameLib app,int x,int y)
	{
		int i,iMax;
		int flg = 0;

		iMax = world_snow_area_tbl.GetLength(0);
		for (i=0; i<iMax; ++i) {
			if( x >= world_snow_area_tbl[i,0] && x < world_snow_area_tbl[i,2]
			 && y >= world_snow_area_tbl[i,1] && y < world_snow_area_tbl[i,3] )
			{
				flg = 1; break;
			}
		}

		return flg;
	}

	/* ====================================================================
	 * method:	map_stop_area_chk
	 * function:指定座標を含むスクロール停止エリアの番号を取得
	 * args:	(app,x,y)
	 *	x y		座標
	 * return:	エリア番号（該当なしは0）
	 * ==================================================================== */
	int map_stop_area_chk(GameLib app,int x,int y)
	{
		int i;
		int idx = 0;

		// Only the first scr_stop_cnt rectangles are searched, using the same half-open test as
		// snow_area_chk.
		for( i=0; i<app.scr_stop_cnt; i++ )
		{
			if( x >= app.scr_stop[i][0] && x < app.scr_stop[i][2]
			 && y >= app.scr_stop[i][1] && y < app.scr_stop[i][3] )
			{
				idx = i; break;
			}
		}
		// Returns the index of the first rectangle containing the point, or 0 when none does.
		return idx;
	}


	/* ====================================================================
	 * method:	map_top_obj_init
	 * function:トップオブジェクト用ワーク初期化
	 * args:	(app)
	 * return:	なし
	 * ==================================================================== */
	void map_top_obj_init(GameLib app)
	{
		// Resets the generation state and frees all 400 slots. use and ptn are set to -1, and -1
		// in use is the free marker that map_top_obj_make looks for.
		app.map_top_obj_on = 0;
		app.map_top_obj_make_time = 0; app.map_top_obj_make_time_max = 0;
		app.map_top_obj_type = 0;
		app.map_top_obj_mode = 0;
		app.map_top_obj_sub_time = 0;
		// Speed, time, alpha and work are not cleared here because map_top_obj_make sets them
		// whenever it fills a slot.
		for( int i=0; i<400; i++ )
		{
			app.map_top_obj_use[i] = -1;
			app.map_top_obj_x[i] = 0;
			app.map_top_obj_y[i] = 0;
			app.map_top_obj_ptn[i] = -1;
		}
		// After clearing, this runs the area check once so generation is switched on or off for
		// the current location.
		map_top_obj_chk( app );
	}


	/* ====================================================================
	 * method:	map_top_obj_make
	 * function:トップオブジェクトの生成
	 * args:	(app,type,x,y,ptn,spd)
	 *	type	生成タイプ
	 *	x,y		生成位置（マップ座標）
	 *	ptn		表示パターン
	 *	spdx,spdy	スピードXY
	 * return:	(object No,/-1:失敗)
	 * ==================================================================== */
	int map_top_obj_make(GameLib app,int type,int x,int y,int ptn,int spdx,int spdy)
	{
		int i;

		// Takes the first free slot in order. It returns -1 and changes nothing when all 400 are
		// in use.
		for( i=0; i<400; i++ )
		{
			if( app.map_top_obj_use[i] == -1 ) break;
		}

		if( i < 400 )
		{
			// type is stored as sbyte. It must not be -1, because that value marks a slot as free.
			app.map_top_obj_use[i] = (sbyte)type;
			app.map_top_obj_x[i] = x; app.map_top_obj_y[i] = y;
			app.map_top_obj_ptn[i] = ptn;
			app.map_top_obj_spdx[i] = spdx; app.map_top_obj_spdy[i] = spdy;
			app.map_top_obj_time[i] = 0;
			app.map_top_obj_alpha[i] = 100;
			app.map_top_obj_work[i] = 0;
			return i;
		}
		return -1;
	}


	/* ====================================================================
	 * method:	map_top_obj_chk
	 * function:トップオブジェクトのチェック
	 * args:	(app)
	 * return:	なし
	 * ==================================================================== */
	void map_top_obj_chk(GameLib app)
	{
		int index;
		sbyte idx = 0;

		// When scr_hensu[299] is 0, generation is always on with type 3, whatever the player's
		// position.
		if( app.scr_hensu[299] == 0 )	// 春
		{
			app.map_top_obj_on = 1; app.map_top_obj_type = 3;
		}
		else
		{
			// Otherwise it looks up the stop area containing the player and compares it with the
			// area numbers in the table row for scr_hensu[299].
			index = map_stop_area_chk( app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx] );
			for( int i=1; i<top_obj_make_area_tbl[app.scr_hensu[299]-1].Length; i++ )
			{
			// The first matching area number sets the type from element 0 of the row. If nothing
			// matches, map_top_obj_type keeps its previous value and only map_top_obj_on is
			// cleared.
			if( top_obj_make_area_tbl[app.scr_hensu[299]-1][i] == index ) { idx = 1; app.map_top_obj_type = top_obj_make_area_tbl[app.scr_hensu[299]-1][0]; break; }
			}
			app.map_top_obj_on = idx;
		}
	}
}
