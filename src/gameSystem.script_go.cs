public partial class gameSystem {
	/// <summary>
	/// Runs the scene's text step via scr_go_sub, with joyTrg and joyCnt zeroed while any
	/// suppression counter is active, then restores them so only scr_go_sub sees the blanked input.
	/// </summary>
	private int scr_go( GameLib app, int mode ) {
		// A rising edge from zero to nonzero in the per-frame draw count blocks input for the next
		// three calls.
		if ( app.scr_msg_draw_cnt_old==0 && app.scr_msg_draw_cnt!=0 ) {
			app.spc_key_zero_cnt_time = 3;
		}

		int i2Cut_MesCnt, i;
		long tmp_joyTrg;
		long tmp_joyCnt;
		// The real input is saved here and written back after scr_go_sub.
		tmp_joyTrg = app.joyTrg;
		tmp_joyCnt = app.joyCnt;

		if( app.not_key_zero_cnt_time>0 ){
			app.not_key_zero_cnt_time--;

			// Caps the remaining time at 10 calls when the previous call drew nothing.
			if( app.scr_msg_draw_cnt_old==0 && app.not_key_zero_cnt_time>10 ){	// はみ出す恐れのあるシーン
				app.not_key_zero_cnt_time = 10;
			}
		}

		/** 新ルーチン **/
		if( app.scr_msg_draw_cnt_old == 0 ){	// はみ出す恐れのあるシーン
			// 入る恐れのあるシーンである場合 - 0:false 1:true
			if( app.not_scr_msg_draw_cnt < 2 ){ app.not_scr_msg_draw_cnt++; }	// カウンタ累加  0->1->2
		}
		else{
			// はみでないシーンである場合
			app.not_scr_msg_draw_cnt = 0;	// カウンタ初期化 =0
		}

		// 文章サイクル不定時の時間処理
		i2Cut_MesCnt = app.scr_msg_put_cnt;
		// Re-arms the block each call while nothing is put, the timer has run out and fewer than
		// two no-draw calls have passed in a row.
		if( app.scr_msg_put_cnt<=0 && app.not_key_zero_cnt_time==0 && app.not_scr_msg_draw_cnt<2 ){
			app.key_zero_cnt_time = 2;	// キー受付不可状態にする / この数値が1以上である場合
		}
		
		// 押したままにしているボタンが新たに押されたと誤認しないための時間短縮処理
		if( app.key_zero_cnt_time>0 || ( app.scr_msg_draw_flg_cnt!=0 && app.scr_msg_draw_flg_cnt_max>0 ) ){
			if( app.scr_msg_draw_flg_cnt_max>0 ){ app.scr_msg_draw_flg_cnt_max--; }
			app.key_zero_cnt_time--;

			app.joyTrg = 0 ;
			app.joyCnt = 0 ;
		}
		
		// 強制的に押したままにしているボタンが新たに押されたと誤認しないための時間短縮処理
		if( app.spc_key_zero_cnt_time>0 ){
			app.spc_key_zero_cnt_time--;

			app.joyTrg = 0 ;
			app.joyCnt = 0 ;
		}
		
		i = scr_go_sub(app, mode);	// シーンごとの文章進行処理

		// 本文が最後まで進み切った次のシーンである場合のみ  => 押下や持続を有効にする
		if( app.scr_msg_record==0 || i2Cut_MesCnt != app.scr_msg_cnt_max ){ 
			// Requiring scr_msg_draw_chk to be 0, then setting it to 999, keeps this from firing
			// again while it stays 999.
			if( app.scr_msg_put_cnt!=0 && app.scr_msg_put_cnt == app.scr_msg_cnt_max && app.scr_msg_draw_chk==0 ){
				app.scr_msg_record = 1;
				app.scr_msg_draw_chk = 999;
			}
		}

		// 時間処理をした後にボタン情報を元通りに
		app.joyTrg = tmp_joyTrg ;
		app.joyCnt = tmp_joyCnt ;

		// シーンの判定後
		app.scr_msg_draw_cnt_old = app.scr_msg_draw_cnt;

		// 最後に初期化
		app.scr_msg_draw_cnt = 0;

		return(i);
	}
};
