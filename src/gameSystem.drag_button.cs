/*
 * Scrolls touch-driven button lists with inertia and snap-back, detects flicks and double taps,
 * resets key buffers, and merges cursor-key, icade and pad input into gameLibWork once per frame.
 * Scroll state lives in arrays indexed by drag_id. drag_button_ctrl reads the raw gesture from
 * drag_ctrl, advances coasting and snapping, and publishes drag_btn_idx, drag_btn_add_idx and
 * drag_btn_add_posx/posy. drag_button_draw_ctrl then turns those into a draw offset and a first
 * visible item, so ctrl must run before draw in a frame. dim_key_move_ctrl clears its per-frame
 * flags at the end, so their producers must set them again every frame.
 */
using UnityEngine;

public partial class gameSystem {

  //==============================================================
	//■ドラッグコントロール(リストのスクロールコントロール)
	//==============================================================
	int drag_button_ctrl( int drag_id, ref int list_start, ref int list_idx, bool flick_on )
	  {
	    int xx, yy, tap;
	    int inertia = 0;
	    int type_x, add_x, add_y;
	    int flick_tap_num = (int)-1;
	    int toumen_x1;
	    int old_toumen_x1, old_toumen_y1;
	    int axx, ayy,ww,hh;
	    int sss, ggx, ggy;
	    int z1 = 0, z2 = 0, z3 = 0;

	    // Returns -1 for an unregistered id, for KEY_DIR_7 with no snap pending, and when the
	    // whole list fits in ggy*ggx cells. Otherwise it returns toumen_x1 only when the KEY_DIR_6
	    // branch below is reached, and -1 in every other case.
	    if( drag_set_flg[drag_id]==0 ) return( -1 );

	    // ww and hh are one cell's pixel size, sss the item count, ggx the cells per row and ggy
	    // the visible rows. Every index and remainder computation below uses these: mode 0 moves
	    // the index one cell per ww, other modes move it ggx cells per hh.
	    ww    = drag_btn_width[drag_id];
	    hh    = drag_btn_height[drag_id];
	    sss   = drag_btn_list_all_num[drag_id];
	    ggx   = drag_btn_retu[drag_id];
	    ggy   = drag_btn_gyo[drag_id];
 
	    // Stat is cleared first, so an early return leaves 0 for drag_button_draw_ctrl.
	    drag_btn_stat[drag_id] = 0;
	    type_x = drag_ctrl( drag_id, out xx, out yy, out toumen_x1, out old_toumen_x1, out old_toumen_y1, flick_on );
	    
	    if( type_x == KEY_DIR_7 && drag_btn_hoseix[drag_id]==0 && drag_btn_hoseiy[drag_id]==0 ){ return( -1 ); }  // 範囲外
	    // For KEY_DIR_6 the test is the current index plus toumen_x1 against the item count, so a
	    // bottom-row action on a slot past the end of the list is dropped.
	    if( (sss<=ggy*ggx && type_x!=KEY_DIR_6)||(type_x==KEY_DIR_6 && drag_btn_idx[drag_id]+toumen_x1>=sss) ) { return( -1 ); } // ボタンが少ない場合リストを操作しない。最下行動作時は現在有効なリスト数を参照
	    // A pending snap must keep animating even out of range, so KEY_DIR_7 is turned into "no
	    // gesture" here instead of returning.
	    if( type_x==KEY_DIR_7 ){ type_x = 0; }	// はみ出しを除外
	 
	    drag_btn_stat[drag_id] = type_x;

	    tap = 0;
	    // Coasting: speeds are fixed-point values scaled by 65535. Each frame the whole-pixel part
	    // is added to the offset and the speed decays to 85 percent. Example: a speed of 30*65535
	    // adds 30 pixels and becomes 1671142, which adds 25 the next frame.
	    if( (drag_btn_spdx[drag_id]!=0)||(drag_btn_spdy[drag_id]!=0) ){ 
	      // 慣性座標処理 ドラッグ中以外で動作
	      if( drag_start_x[drag_id]!=(int)-1 || drag_start_y[drag_id]!=(int)-1 ){   // ドラッグ開始時の操作は終了させる
		tap = 1;
		z1 = 1;
		z2 = drag_btn_addx[drag_id];	// タップ時の縦方向位置を保持
		z3 = drag_btn_addy[drag_id];
		drag_btn_spdx[drag_id]  = 0;	// 動作処理を終了
		drag_btn_spdy[drag_id]  = 0;
		drag_btn_addx[drag_id]=0;
		drag_btn_addy[drag_id]=0;
	      } else if( drag_btn_spdx[drag_id]!=0 ) {
		drag_btn_addx[drag_id] += ( drag_btn_spdx[drag_id]/65535 );
		drag_btn_spdx[drag_id]  = drag_btn_spdx[drag_id]*85/100;
		xx= drag_btn_addx[drag_id];
		// Below 5 pixels per frame the coast ends and the offset splits into whole cells plus a
		// remainder that snaps back. Example: ww=100, add_x=-270 gives index +2. The remainder 70
		// is over half a cell, so the index gets +1 more, add_x=100-70=30, and hoseix=30 with step
		// -10.
		if( drag_btn_spdx[drag_id]/65535<5 && drag_btn_spdx[drag_id]/65535>-5 )
		  {
		    drag_btn_addx[drag_id] = 0;
		    drag_btn_spdx[drag_id]  = 0;
		    add_x = xx;
		    xx = 0;
		    if( add_x<0 && drag_btn_idx[drag_id]<sss-ggy ) {
		      drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_x*(int)-1)/ww);
		      if( drag_btn_idx[drag_id]>sss-ggy ){ 
			drag_btn_idx[drag_id] = sss-ggy; 
		      } else {  // チェック処理 補正追加
			// The half-cell test picks the nearer cell. With add_x=-250 the remainder 50 is not
			// over 50, so the index stays at +2 and hoseix=-50 with step +10.
			if( (add_x*(int)-1)%ww>ww/2 ) {
			  drag_btn_idx[drag_id]++;
			  add_x = ww+add_x%ww;
			  drag_btn_hosei_addx[drag_id]=(int)-10;
			} else {
			  drag_btn_hosei_addx[drag_id]=10;
			}
			drag_btn_hoseix[drag_id] = add_x%ww;
			xx = drag_btn_hoseix[drag_id];
			tap = 1;}
		    } else if( add_x>0 && drag_btn_idx[drag_id]>0 ) {
		      // A positive offset moves the index back one extra cell and makes the offset a
		      // negative remainder. Example: ww=100, add_x=170 gives index -2 and
		      // add_x=70-100=-30. Since 30 is not over 50, hoseix=-30 with step +10.
		      drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_x*(int)-1)/ww)-1;
		      add_x = add_x%ww-ww;
		      if( drag_btn_idx[drag_id]<0 ){ 
			drag_btn_idx[drag_id] = 0; 
		      } else {  // チェック処理 補正追加
			if( (add_x*(int)-1)%ww>ww/2 ) {
			  drag_btn_idx[drag_id]++;
			  add_x = ww+add_x%ww;
			  drag_btn_hosei_addx[drag_id]=(int)-10;
			} else {
			  drag_btn_hosei_addx[drag_id]=10;
			}
			drag_btn_hoseix[drag_id] = add_x%ww;
			xx = drag_btn_hoseix[drag_id];
			tap = 1;}
		    }
		  }
		else
		  { tap = 1; }
	      } else {
		drag_btn_addy[drag_id] += ( drag_btn_spdy[drag_id]/65535 );
		drag_btn_spdy[drag_id]  = drag_btn_spdy[drag_id]*85/100;
		yy= drag_btn_addy[drag_id];
		if( drag_btn_spdy[drag_id]/65535<5 && drag_btn_spdy[drag_id]/65535>-5 ) {
		  // The last whole-pixel speed, made positive and at least 1, becomes the vertical snap
		  // step.
		  ayy = drag_btn_spdy[drag_id]/65535;
		  if( ayy<0 ) {
		    ayy*=(int)-1;
		  } else if( ayy==0 ) {
		    ayy = 1;
		  }
		  drag_btn_addy[drag_id] = 0;
		  drag_btn_spdy[drag_id]  = 0;
		  add_y = yy;
		  yy = 0;
		  if( add_y<0 && drag_btn_idx[drag_id]<sss-ggy*ggx ) {
		    drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_y*(int)-1)/hh)*ggx;
		    if( drag_btn_idx[drag_id]>sss-ggy*ggx ){ 
		      drag_btn_idx[drag_id] = sss-ggy*ggx; 
		    } else {  // チェック処理 補正追加
		      // A downward vertical snap always advances one extra row and slides back. Example:
		      // hh=50, ggx=3, add_y=-120 gives index +6, then +3, add_y=50-20=30, and hoseiy=30
		      // with step -ayy.
		      drag_btn_idx[drag_id]+=ggx;
		      add_y = hh+add_y%hh;
		      drag_btn_hosei_addy[drag_id]=(int)-ayy;
		      drag_btn_hoseiy[drag_id] = add_y%hh;
		      yy = drag_btn_hoseiy[drag_id];
		    }
		    tap = 1;
		  } else if( add_y>0 && drag_btn_idx[drag_id]>0 ) {
		    // Example: hh=50, ggx=3, add_y=70 gives index (-1)*3-3=-6, add_y=20-50=-30, and
		    // hoseiy=-30 with step +ayy.
		    drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_y*(int)-1)/hh)*ggx-ggx;
		    add_y = add_y%hh-hh;
		    if( drag_btn_idx[drag_id]<0 ){ 
		      drag_btn_idx[drag_id] = 0; 
		    } 
		    else {  // チェック処理
		      drag_btn_hosei_addy[drag_id]=ayy;
		      drag_btn_hoseiy[drag_id] = add_y%hh;
		      yy = drag_btn_hoseiy[drag_id];
		    }
		    tap = 1;
		  }
		} else {
		  tap = 1;
		}
	      }
	    } else if( drag_btn_hoseix[drag_id]!=0 || drag_btn_hoseiy[drag_id]!=0 ) {  // リスト座標調整判定
	      // A touch during a snap keeps the remainder: z1=2 folds it into the index below, as in
	      // the coast case.
	      if( drag_start_x[drag_id]!=(int)-1 || drag_start_y[drag_id]!=(int)-1 ){   // ドラッグ開始時の操作は終了させる
		tap = 1;
		z1 = 2;
		z2 = drag_btn_hoseix[drag_id];	// タップ時の縦方向位置を保持
		z3 = drag_btn_hoseiy[drag_id];
		drag_btn_hoseix[drag_id] = 0;
		drag_btn_hoseiy[drag_id] = 0;
		drag_btn_hosei_addx[drag_id]=0;
		drag_btn_hosei_addy[drag_id]=0;
	      } else {
		if( drag_btn_hoseix[drag_id]!=0 ) {
		  drag_btn_hoseix[drag_id] += drag_btn_hosei_addx[drag_id];
		  axx = drag_btn_hoseix[drag_id];
		  if( axx<0 ){ 
		    axx*=(int)-1;
		  } 
		  if( axx<10||axx>=ww ){
		    drag_btn_hoseix[drag_id] = 0;
		    drag_btn_hosei_addx[drag_id] = 0;
		  }
		  xx = drag_btn_hoseix[drag_id];
		  tap = 1;
		}
		if( drag_btn_hoseiy[drag_id]!=0 ) {
		  drag_btn_hoseiy[drag_id] += drag_btn_hosei_addy[drag_id];
		  axx = drag_btn_hoseiy[drag_id];
		  if( axx<0 ){ 
		    axx*=(int)-1;
		  } 
		  ayy = drag_btn_hosei_addy[drag_id];
		  if( ayy<0 ){ 
		    ayy*=(int)-1;
		  } 
		  if( axx<ayy||axx>=hh ){
		    drag_btn_hoseiy[drag_id] = 0;
		    drag_btn_hosei_addy[drag_id] = 0;
		  }
		  yy = drag_btn_hoseiy[drag_id];
		  tap = 1;
		}
	      }
	    } else if( type_x==0 ) {
	      // With no gesture but a leftover offset from drag_ctrl, the offset snaps the same way as
	      // an ended coast. The one difference is that the vertical step is a fixed 10 instead of
	      // the coast speed.
	      if( xx!=0||yy!=0 ) {
		add_x=xx;
		add_y=yy;
		xx=0;
		yy=0;	     
		if( drag_btn_mode[drag_id]==0 )
		  {   
		    if( add_x<0 && drag_btn_idx[drag_id]<sss-ggy ) {  // 先頭位置で移動しない
		      drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_x*(int)-1)/ww);
		      if( drag_btn_idx[drag_id]>sss-ggy ){ 
			drag_btn_idx[drag_id] = sss-ggy; 
		      } else {  // チェック処理 補正追加
			if( (add_x*(int)-1)%ww>ww/2 ) {
			  drag_btn_idx[drag_id]++;
			  add_x = ww+add_x%ww;
			  drag_btn_hosei_addx[drag_id]=(int)-10;
			} else {
			  drag_btn_hosei_addx[drag_id]=10;
			}
			drag_btn_hoseix[drag_id] = add_x%ww;
			xx = drag_btn_hoseix[drag_id];
			tap = 1;}
		    } else if( add_x>0 && drag_btn_idx[drag_id]>0 ) {
		      drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_x*(int)-1)/ww)-1;
		      add_x = add_x%ww-ww;
		      if( drag_btn_idx[drag_id]<0 ){ 
			drag_btn_idx[drag_id] = 0; 
		      } else {  // チェック処理 補正追加
			if( (add_x*(int)-1)%ww>ww/2 ) {
			  drag_btn_idx[drag_id]++;
			  add_x = ww+add_x%ww;
			  drag_btn_hosei_addx[drag_id]=(int)-10;
			} else {
			  drag_btn_hosei_addx[drag_id]=10;}
			drag_btn_hoseix[drag_id] = add_x%ww;
			xx = drag_btn_hoseix[drag_id];
			tap = 1;}
		    }
		  }
		else
		  {   
		    if( add_y<0 && drag_btn_idx[drag_id]<sss-ggy*ggx ) {
		      drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_y*(int)-1)/hh)*ggx;
		      if( drag_btn_idx[drag_id]>sss-ggy*ggx ){ 
			drag_btn_idx[drag_id] = sss-ggy*ggx; 
		      } else {  // チェック処理 補正追加
			drag_btn_idx[drag_id]+=ggx;
			add_y = hh+add_y%hh;
			drag_btn_hosei_addy[drag_id]=(int)-10;
			drag_btn_hoseiy[drag_id] = add_y%hh;
			yy = drag_btn_hoseiy[drag_id];
			tap = 1;}
		    } else if( add_y>0 && drag_btn_idx[drag_id]>0 ) {
		      drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_y*(int)-1)/hh)*ggx-ggx;
		      add_y = add_y%hh-hh;
		      if( drag_btn_idx[drag_id]<0 ){ 
			drag_btn_idx[drag_id] = 0; 
		      } else {  // チェック処理 補正追加
			drag_btn_hosei_addy[drag_id]=10;
			drag_btn_hoseiy[drag_id] = add_y%hh;
			yy = drag_btn_hoseiy[drag_id];
			tap = 1;
		      }
		    }
		  }
	      }
	    } else if( type_x>=2 && type_x<=(int)KEY_DIR_5 ) {
	      // Of the tap markers, only tap==2 is tested later, where it moves the drag start when
	      // the list hits an end.
	      tap = 3;
	    } else if( type_x==1) {
	      tap =2;
	    } else if( type_x==KEY_DIR_6) {  // 最下行操作
	      flick_tap_num = toumen_x1;
	    }

	    // Folds in the offset saved when a touch interrupted coasting or snapping. Whole cells go
	    // into the index, the negated remainder goes to drag_ctrl_start_pos_set, and stat takes
	    // drag_mode. Example: ww=100, z2=-130 gives index +1, remainder -30, and 30 passed on.
	    if( z1!=0 ) {
	      add_x=z2;
	      add_y=z3;
	      tap = 1;
	      if( drag_btn_mode[drag_id]==0 )
		{   
		  drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_x*(int)-1)/ww);
		  xx = add_x%ww;
		  drag_ctrl_start_pos_set(0,-xx,0);
		}
	      else
		{
		  drag_btn_idx[drag_id] = drag_btn_idx[drag_id]+((add_y*(int)-1)/hh)*ggx;
		  yy = add_y%hh;
		  drag_ctrl_start_pos_set(0,0,-yy);
		}

              drag_btn_stat[drag_id] = drag_mode[drag_id];
	    }
	    

	    // Publishes the offset shown this frame. If the offset would carry the index past either
	    // end, the index is clamped, offset and speed are zeroed, and for tap 2 the drag start is
	    // moved by the offset.
	    if( tap!=0 ) {
	      add_x=xx;
	      add_y=yy;

	      if( drag_btn_mode[drag_id]==0 )
		{   
		  if( xx<0 ) {
		    inertia = xx*(int)-1/ww;
		    // Keeps only the sub-cell part of a negative offset.
		    xx = xx%ww;
		    if( drag_btn_idx[drag_id]+inertia>=sss-ggy ){
		      xx = 0;
		      drag_btn_idx[drag_id] = sss-ggy;
		      inertia = 0;
		      drag_btn_addx[drag_id] = 0;
		      drag_btn_spdx[drag_id]  = 0;
		      if( tap==2 ) { drag_start_x[drag_id]=add_x+drag_start_x[drag_id]; drag_start_y[drag_id]=add_y+drag_start_y[drag_id]; }
		    }
		  } else if( xx>0 ) {
		    inertia = xx*(int)-1/ww-1;
		    // Turns a positive offset into a negative remainder one cell back. Example: ww=100,
		    // xx=30 gives -70.
		    xx = xx%ww-ww;
		    if( drag_btn_idx[drag_id]+inertia<0 ){
		      xx = 0;
		      drag_btn_idx[drag_id] = 0;
		      inertia = 0;
		      drag_btn_addx[drag_id] = 0;
		      drag_btn_spdx[drag_id]  = 0;
		      if( tap==2 ){ drag_start_x[drag_id]=add_x+drag_start_x[drag_id]; drag_start_y[drag_id]=add_y+drag_start_y[drag_id]; }
		    }
		  }
		  // A flick code in this range starts a new coast. The speed is KEY_DIR_8 plus 10 for each
		  // step of type_x above the range base, scaled by 65535 and negated for this direction.
		  // The current offset becomes the coast's starting offset. Example: type_x=12 gives
		  // (KEY_DIR_8+20)*-65535.
		  if( type_x>=10 && type_x<=(int)KEY_DIR_1 ) {
		    drag_btn_spdx[drag_id]  = (KEY_DIR_8+(type_x-10)*10)*(int)-65535;
		    drag_btn_addx[drag_id]= add_x;
		  } else if( type_x>=2 && type_x<=5 ) {
		    drag_btn_spdx[drag_id]  = (KEY_DIR_8+(type_x-2)*10)*65535;
		    drag_btn_addx[drag_id]= add_x;
		  }
		}
	      else
		{   
		  if( yy<0 ) {
		    inertia = yy*(int)-1/hh*ggx;
		    yy = yy%hh;
		    // Rounds the count up to whole rows. Example: sss=10, ggx=3 gives 12, so the last
		    // start index is 12-ggy*3.
		    axx = (sss+(ggx-1))/ggx*ggx;// ggxの整数倍にする
		    if( drag_btn_idx[drag_id]+inertia>=axx-ggy*ggx ){  // 最下行超えチェック
		      yy = 0;
		      drag_btn_idx[drag_id] = axx-ggy*ggx;
		      inertia = 0;
		      drag_btn_addy[drag_id] = 0;
		      drag_btn_spdy[drag_id]  = 0;
		      if( tap==2 ) { drag_start_x[drag_id]=add_x+drag_start_x[drag_id]; drag_start_y[drag_id]=add_y+drag_start_y[drag_id]; }
		    }
		  } else if( yy>0 ) {
		    inertia = yy*(int)-1/hh*ggx-ggx;
		    yy = yy%hh-hh;
		    if( drag_btn_idx[drag_id]+inertia<0 ){ 
		      yy = 0;
		      drag_btn_idx[drag_id] = 0;
		      inertia = 0;
		      drag_btn_addy[drag_id] = 0;
		      drag_btn_spdy[drag_id]  = 0;
		      if( tap==2 ) { drag_start_x[drag_id]=add_x+drag_start_x[drag_id]; drag_start_y[drag_id]=add_y+drag_start_y[drag_id]; }
		    }
		  }
		  if( type_x>=6 && type_x<=9  ) {
		    drag_btn_spdy[drag_id]  = (KEY_DIR_8+(type_x-6)*10)*(int)-65535;
		    drag_btn_addy[drag_id]= add_y;
		  } else if( type_x>=14 && type_x<=(int)KEY_DIR_5 ) {
		    drag_btn_spdy[drag_id]  = (KEY_DIR_8+(type_x-14)*10)*65535;
		    drag_btn_addy[drag_id]= add_y;
		  }
		}
	    }

	    list_start = drag_btn_idx[drag_id];
	    // At rest, the selection list_idx is pulled into the window of ggy*ggx items. Example:
	    // start 6, ggx=3, ggy=2, window 6..11. list_idx 14 becomes 14-((14-12)/3+1)*3=11, and
	    // list_idx 2 becomes 6+2%3=8.
	    if( xx==0 && yy==0 ){ 
	      if( list_idx<list_start+inertia ) {
		list_idx = list_start+inertia+list_idx%ggx;
	      } else if ( list_idx>=list_start+inertia+ggy*ggx ) {
		list_idx = list_idx-(((list_idx-(list_start+inertia+ggy*ggx))/ggx+1)*ggx);
	      }
	    }
	    // drag_button_draw_ctrl reads these three values next.
	    drag_btn_add_idx[drag_id]  = inertia;
	    drag_btn_add_posx[drag_id] = xx;
	    drag_btn_add_posy[drag_id] = yy;
	    return( flick_tap_num );
	  }

	//==============================================================
	// ドラッグコントロールのリスト表示制御
	//==============================================================
	int drag_button_draw_ctrl( int drag_id, ref int x, ref int y, ref int list_start )
	  {
	    int           up;
	    int           add_x, add_y;
	    int           ret=0;
	    int           list_num;
	    int           retu,gyo;
	    gameSystem.GameLib js = gameLibWork;

	    // Returns 1 and applies the offset when stat is 1 or the list is coasting or snapping. In
	    // that case x or y (only the scroll axis) gets drag_btn_add_posx/posy, and list_start
	    // becomes drag_btn_idx plus drag_btn_add_idx. Otherwise it returns 0 and leaves every ref
	    // value untouched.
	    if( drag_set_flg[drag_id]==0 ) return( 0 );
	    list_num = drag_btn_list_all_num[drag_id];
	    retu = drag_btn_retu[drag_id];
	    gyo = drag_btn_gyo[drag_id];

	    up=drag_btn_idx[drag_id];  // 0スタート
	    up+=drag_btn_add_idx[drag_id];

	    // 表示位置をリスト数変動時の表示整合性に合わせて再設定
	    if( drag_btn_mode[drag_id]==0 ) 
	      {
		add_x=gyo;
		if( drag_btn_add_posx[drag_id]!=0 || drag_btn_add_posy[drag_id]!=0 || drag_btn_hoseix[drag_id]!=0 || drag_btn_hoseiy[drag_id]!=0 || 
		    drag_btn_spdx[drag_id]!=0 || drag_btn_spdy[drag_id]!=0
		    ) // ドラッグ以外は調整
		  {
		    add_x++;
		  }
	      }
	    else
	      {
		add_y=gyo*retu;
		if( drag_btn_add_posx[drag_id]!=0 || drag_btn_add_posy[drag_id]!=0 || drag_btn_hoseix[drag_id]!=0 || drag_btn_hoseiy[drag_id]!=0 || 
		    drag_btn_spdx[drag_id]!=0 || drag_btn_spdy[drag_id]!=0
		    ) // ドラッグ以外は調整
		  {
		    add_y+=retu;
		  }
	      }

	    add_x=add_y=0;
	    if( drag_btn_stat[drag_id]==1 || drag_btn_spdx[drag_id]!=0 || drag_btn_spdy[drag_id]!=0 ||
		drag_btn_hoseix[drag_id] != 0 || drag_btn_hoseiy[drag_id] != 0  // 補正中
		)
	      {
		if( drag_btn_mode[drag_id]==0 )
		  {   // 相対移動量
		    add_x = drag_btn_add_posx[drag_id];
		  }
		else
		  {
		    add_y = drag_btn_add_posy[drag_id];
		  }
		ret=1;
	      }
	    if( ret!=0 || drag_btn_stat[drag_id]==1 )
	      {
		x =  x+add_x;
		y = y+add_y;
		list_start = drag_btn_idx[drag_id]+drag_btn_add_idx[drag_id];
		return( 1 );
	      }
	    return( 0 );
	  }
 
	//==============================================================
	//■フリック入力の判定
	//==============================================================
	public int flick_chk( int key_idx, int x, int y, int wh, int ht, int st_x, int st_y, int st_wh, int st_ht )
	  {
	    // paramA selects this key's slot in flick_start_x/y and flick_time, so key_idx must be at
	    // least KEY_DIR_ANA_ALL.
	    int paramA=key_idx-KEY_DIR_ANA_ALL;
	    int xx, yy, add_x, add_y;
	    int flick = (int)-1;

	    // flick_end_flg is a per-call result and is reset on entry.
	    flick_end_flg = 0;
	    // Any held DEF_KEY_MOVE bit cancels tracking and reports no flick.
	    if( (gameLibWork.joy & DEF_KEY_MOVE)!=0 ) 
	      {
		flick_start_x[paramA] = (int)-1;
		flick_start_y[paramA] = (int)-1;
		flick_time[paramA] = 0;
		return( -1 );
	      }

	    if( touch_pos_x[0]!=(int)-1 )
	      {
		xx = touch_pos_x[0];
		yy = touch_pos_y[0];
		// A touch inside the st rectangle (screen offset removed) records the raw start point once
		// and holds flick_time at 1. After the finger leaves the rectangle, flick_time counts
		// frames up to 10.
		if( xx-screen_ofx>st_x && xx-screen_ofx<st_x+st_wh && yy-screen_ofy>st_y && yy-screen_ofy<st_y+st_ht )
		  {
		    if( flick_time[paramA]==0 )
		      {
			flick_start_x[paramA] = xx;
			flick_start_y[paramA] = yy;
		      }
		    flick_time[paramA]=1;
		  }
		else if( flick_time[paramA]<10 )
		  {
		    flick_time[paramA]++;
		  }
	      }
	    else
	      {
		// On release a flick needs a recorded start, flick_time under 10 and a valid last
		// position. The dominant axis wins, with ties going to horizontal. The result is 2 if x
		// decreased, 0 if x increased, 1 if y decreased, and 3 if y increased. Example: start
		// (100,200), last (40,210) gives 2 if 60 exceeds KEY_DIR_8.
		if( flick_start_x[paramA]>=0 && flick_time[paramA]<10 && last_touch_pos_x[0]!=-1 )
		  {
		    // 計算処理、起動と終了座標が移動している場合
		    add_x=flick_start_x[paramA]-last_touch_pos_x[0];
		    if( add_x<0 ) { add_x*=(int)-1; }
		    add_y=flick_start_y[paramA]-last_touch_pos_y[0];
		    if( add_y<0 ) { add_y*=(int)-1; }
		    if( add_x>KEY_DIR_8 || add_y>KEY_DIR_8 )
		      {
			if( add_x>=add_y )
			  {
			    flick=2;
			    if( flick_start_x[paramA]-last_touch_pos_x[0]<0 ) flick=0;
			  }
			else
			  {
			    flick=1;
			    if( flick_start_y[paramA]-last_touch_pos_y[0]<0 ) flick=3;
			  }
		      }
		    // Set for any qualifying release, even when the movement stays under the threshold.
		    flick_end_flg = 1;
		  }

		// Release always clears the slot, so the next touch starts fresh.
		flick_start_x[paramA] = (int)-1;
		flick_start_y[paramA] = (int)-1;
		flick_time[paramA] = 0;
	      }
	    return( flick );
	  }

	//==============================================================
	//■キーバッファのクリア
	//==============================================================
	void key_buf_clear()
	  {
	    // Returns all key state to idle. On-buffers and history go to 0, off-buffers to -1, and
	    // touch state is reset through touch_ctrl_init.
	    shared_data.analog_key_dir_flg = 0;
	    shared_data.analog_key_dir_flg_old = 0;
	    shared_data.analog_key_dir_idx_old = 0;
	    sys_key_old_cnt = 0;
	    sys_key_old_cnt_w=0;
	    touch_ctrl_init();
	    sys_on_key_buff  [0] = (long)0;
	    sys_off_key_buff [0] = (long)-1;
	    sys_on_key_buff  [1] = (long)0;
	    sys_off_key_buff [1] = (long)-1;
	    last_sys_key_buff[0] = (long)0;
	    last_sys_key_buff[1] = (long)0;
	    up_sys_key_buff  [0] = (long)0;
	    up_sys_key_buff  [1] = (long)0;
	    sys_key_buff_idx  = (long)0;
	    // Each of the KEY_ALL_WORK_IDX slots has its 8 button codes, 3x2 move table and set index
	    // reset to -1, and its analog values and process states reset to 0.
	    for( int q=0;q<KEY_ALL_WORK_IDX;q++ )
	      {
		for( int q2=0;q2<8;q2++ )
		  {
		    sys_button_key[q,q2] = (long)-1;
		  }
		sys_key_ana[q,0] = 0;
		sys_key_ana[q,1] = 0;
		for( int q2=0;q2<3;q2++ )
		  {
		    for( int q3=0;q3<2;q3++ )
		      {
			sys_button_set_move[q,q2,q3] = (int)-1;
		      }
		  }
		sys_key_proc[q] = 0;
		sys_key_draw_proc[q] = 0;
		sys_button_set_idx[q] = (int)-1;
		sys_button_key[q,KEY_DIR_0] = (long)-1;
	      }
	    for( int q=0;q<3;q++ )
	      {
		old_mv_x[q]  = (int)-1;
		old_mv_y[q]  = (int)-1;
		old_mv_x2[q] = (int)-1;
		old_mv_y2[q] = (int)-1;
	      }

	    return;
	  }

	//==============================================================
	//■ダブルタッチ初期化
	//==============================================================
	void double_touch_init( bool mode )
	  {
	    // mode switches detection on or off, and all three finger slots are cleared either way.
	    double_touch_chk_flg = mode;
	    for( int w=0;w<3;w++ )
	      {
		double_touch_chk_time[w] = 0;
		double_touch_stat[w] = 0;
	      }
	    return;
	  }

	//==============================================================
	//■ダブルタッチチェック
	//==============================================================
	bool double_touch_chk( int tid )
	  {
	    bool ret=false;
	    // True only while a slot is in state 2. A tid outside 0..2 checks all slots. Because
	    // double_touch_ctrl clears state 2 at its start, the result holds for one frame after the
	    // second tap.
	    if( double_touch_chk_flg )
	      {
		if( tid>=0 && tid<3 )
		  {
		    if( double_touch_stat[tid] == 2)
		      {
			ret = true;
		      }
		  }
		else
		  {
		    for( int w=0;w<3;w++ )
		      {
			if( double_touch_stat[w] == 2)
			  {
			    ret = true;
			    break;
			  }
		      }
		  }
	      }
	    return( ret );
	  }
    
	//==============================================================
	//■ダブルタッチ制御
	//==============================================================
	void double_touch_ctrl()
	  {
	    if( double_touch_chk_flg )
	      {
		for( int w=0;w<3;w++ )
		  {
		    if( double_touch_stat[w] == 2 )
		      {
			double_touch_stat[w] = 0;
		      }
		  }
		int c,tochan;
		Touch t;
		// Per finger slot (fingerId below 3): a Began in state 0 stores the time and sets state 1.
		// A second Began within 0.3 s sets state 2. Once 0.3 s pass, the slot returns to 0.
		// Example: taps at 1.00 and 1.20 s give a double tap; a tap at 1.40 s only resets the
		// stale slot and does not start a new pair.
		c = Input.touchCount;
		for( int w=0;w<c;w++ )
		  {
		    t = Input.GetTouch(w);
		    tochan = t.fingerId;
		    if( tochan<3 )
		      {
			if( double_touch_stat[tochan] == 1 )
			  {
			    if( Time.realtimeSinceStartup-double_touch_chk_time[tochan] < 0.3f ) 
			      {
				if( t.phase == TouchPhase.Began)
				  {
				    double_touch_stat[tochan]=2;
				    double_touch_chk_time[tochan] = 0;
				  }
			      }
			    else
			      {
				double_touch_stat[tochan] = 0;		// 一定時間押してなしの場合解除
				double_touch_chk_time[tochan] = 0;
			      }
			  }
			else
			  {
			    if( t.phase == TouchPhase.Began) 
			      {
				double_touch_stat[tochan] = 1;	// 最初に開始した時の時間を保持
				double_touch_chk_time[tochan] = Time.realtimeSinceStartup;	// 最初に開始した時の時間を保持
			      }
			  }
		      }
		  }
	      }
	    return;
	  }


	//==============================================================
	// ダイアモンドキーのワーク作成
	//==============================================================
	void dim_key_work_init()
	  {
	    // Allocates the 10x10 cursor grid. Each cell holds a row of sys_button_key, or -1 for
	    // empty, as tested in dim_key_move_ctrl.
	    for( int q=0;q<10;q++ ) check_key_dim_tbl[q] = new int[10];
	    return;
	  }
  
	//==============================================================
	// ダイアモンドキーのワーク解放
	//==============================================================
	void dim_key_work_free()
	  {
	    // After this, check_dim_csr_idx and the grid lookups in dim_key_move_ctrl throw a null
	    // reference until dim_key_work_init runs again.
	    for( int q=0;q<10;q++ ) check_key_dim_tbl[q] = null;
	    return;
	  }
 
	//==============================================================
	// ダイアモンドキーのオートリセット
	//==============================================================
	void dim_key_reset()
	  {
	    // Clears the cursor key flag, its wait count and both the current and repeat copies of the
	    // pending move.
	    sys_key_flg = sys_key_wait = 0;
	    sys_menu_csr_add_x = sys_menu_csr_add_y = 0;
	    sys_menu_csr_add_x_old =  sys_menu_csr_add_y_old = 0;
	    return;
	  }
 
	//==============================================================
	// ダイアモンドキーの初期化
	//==============================================================
	void check_dim_key_init()
	  {
	    // Resets grid search values, selection state and icade button state; the cursor itself is
	    // reset through check_dim_key_csr_init.
	    check_key_dim_sx = check_key_dim_sy = 0;
	    check_key_dim_min_x = 9999; check_key_dim_min_y = 9999;
	    check_key_dim_min_idx = -1;
	    sys_menu_csr_select = 0;
	    sys_menu_csr_add_x = 0;
	    sys_menu_csr_add_y = 0;
	    sys_menu_csr_add_x_old = sys_menu_csr_add_y_old = 0;
	    check_dim_key_csr_init();
	    dim_key_flg = 0;
	    icade_btn_num = icade_btn_num_trg = -1;
	    icade_cur_snd_ok = 1;
	    icade_cur_loop_typ = 0;
	    return;
	  }

	//==============================================================
	// カーソルの初期化
	//==============================================================
	void check_dim_key_csr_init()
	  {
	    check_dim_key_csr_x=check_dim_key_csr_y=0;
	    // カーソルの見た目位置のリセット
	    check_dim_key_csr_num = (int)-1;
	    check_dim_key_csr_num_chg_wait = 0;
	    return;
	  }

	//==============================================================
	// カーソルの見た目位置のミス対策
	//==============================================================
	void check_dem_key_csr_pos_set( int num, int wait )
	  {
	    // Sets the same pair that check_dim_key_csr_init resets to -1 and 0.
	    check_dim_key_csr_num = num;
	    check_dim_key_csr_num_chg_wait = wait;
	    return;
	  }

	//==============================================================
	//■現在位置インデックス返す
	//==============================================================
	int check_dim_csr_idx   ()
	  {
	    // The cell value is used directly as a row of sys_button_key, so the cursor must be on a
	    // non-empty cell.
	    int intwk = check_key_dim_tbl[check_dim_key_csr_x][check_dim_key_csr_y];
	    intwk = (int)sys_button_key[intwk,KEY_DIR_0];
	    return( intwk );
	  }

	//==============================================================
	//■ダイアモンドキーの移動方向返す
	//==============================================================
	void dim_key_move_ctrl()
	  {
	    int intwk;
	    long joywk,joywkGlobal;
	    bool trg_ana_key_on = false;
	    long ad_joy=0;
	    int analogKey=0;
	    long real_ad_joy=0;
	    GameLib js = gameLibWork;

	    // Per frame this counts down timers, clears per-frame results, handles a confirmed or
	    // released selection, merges pad and icade bits, runs cursor auto-repeat, and finally
	    // clears the layout and tag flags.
	    if( sys_key_clr_time>0 ) sys_key_clr_time--;
	    l_code_escape_on = false;
	    code_escape_on = false;
	    code_menu_on = false;

	    real_ana_key_old=real_ana_key;
	    real_ana_key = (long)0;

	    // Nonzero when a cursor grid layout was flagged this frame; dim_key_flg is cleared at the
	    // end.
	    intwk = dim_key_flg;  // 配置が9配列なら9になる
	    trb_button_ret=(long)0;
	    map_trb_button_ret=(long)0;
	    icade_opt_chg_btn=-1;
	    icade_page_over=0;
	    icade_joy_mem=0;
	    if( battle_auto_wait>(long)0 ) battle_auto_wait--;
	    if( battle_auto_trg>(long)0 ) battle_auto_trg--;
	    if( battle_semi_auto_trg>(long)0 ) battle_semi_auto_trg--;
	    if( battle_waza_trg>(long)0 ) battle_waza_trg--;

	    // With tag bit 4096, an icade button of at least 4, and a cursor cell whose KEY_DIR_1
	    // entry equals KEY_DIR_0, the press is stored as an option change and the cursor key is
	    // cancelled.
	    if( (tag_typ_flg&4096) !=0 && sys_key_flg==1 && icade_btn_num>=4 )
	      {
		int zz,zz2;
		zz=check_key_dim_tbl[check_dim_key_csr_x][check_dim_key_csr_y];
		if( zz!=-1 )
		  {
		    zz2 = (int)sys_button_key[zz,KEY_DIR_1];
		    if( zz2==KEY_DIR_0 )
		      {
			zz2 = (int)sys_button_key[zz,KEY_DIR_0];
			icade_opt_chg_num = zz2;
			icade_opt_chg_btn = icade_btn_num;
			sys_key_flg = 0;
		      }
		  }
	      }

	    // Confirm state 1 is consumed and becomes 2. With a grid, the cell is saved in
	    // sys_menu_csr_select_idx and passed to sys_key_chk with mode 1. Without a grid, the icade
	    // button's bits become triggers only while icade_btn_on_cnt is positive.
	    if( sys_menu_csr_select==1 )
	      {
		sys_key_clr_time=2;
		sys_key_flg = 0;
		sys_menu_csr_select = 2;
		if( intwk!=0 )
		  {
		    sys_menu_csr_select_idx = intwk = check_key_dim_tbl[check_dim_key_csr_x][check_dim_key_csr_y];
		    sys_key_chk( (int)sys_button_key[intwk,0], (int)sys_button_key[intwk,1], 1 );
		  }
		else
		  {
		    joywk = icade_joy_data_get( icade_btn_num );
		    if( icade_btn_on_cnt>0 )
		      {
			gameLibWork.joyTrg|=joywk;
			gameLibWork.joyNowTrg|=joywk;
		      }
		    icade_joy_mem|=joywk;
		  }
		sys_menu_csr_add_x = sys_menu_csr_add_y = 0;
	      }
	    else if( sys_menu_csr_select<0 )
	      {
		sys_key_flg = 0;
		sys_menu_csr_select = 0;
		if( intwk!=0 )
		  {
		    // The release uses the cell saved at confirm time, even if the cursor has moved since.
		    sys_key_chk( (int)sys_button_key[sys_menu_csr_select_idx,0], (int)sys_button_key[sys_menu_csr_select_idx,1], 2 );
		  }
		sys_menu_csr_add_x = sys_menu_csr_add_y = 0;
	      }

	    // Edge detection: global_trg gets bits set now but not last frame. reset_gpad_key becomes
	    // a keep-mask with every bit set except those held before and not now. The -202 mask
	    // equals ~201 and clears bits 1, 8, 64 and 128, the same bits that -2, -9, -65 and -129
	    // clear one at a time.
	    reset_gpad_key = (long)0;
	    old_gpad_key = new_gpad_key;
	    global_joy = joywkGlobal = real_ad_joy;
	    joywkGlobal &= (long)-202;
	    global_trg = ad_joy = (old_gpad_key & real_ad_joy ^ (long)-1)&real_ad_joy;
	    reset_gpad_key = old_gpad_key&(joywkGlobal^(long)-1)^(long)-1;
	    new_gpad_key = joywkGlobal;

	    // Unless select is held, a trigger or a fresh cursor press restarts the repeat timer and
	    // moves sys_key_flg from 1 to 2, so it fires once per press. The icade and pad bits are
	    // then OR-ed into all trigger fields, minus any bit blocked by tag_typ_flg bits 8192 to
	    // 65536.
	    if( ( real_ad_joy & _KEY_DIR_SELECT )== (long)0 )   // ベース移動を除外
	      {
		if( trg_ana_key_on || l_code_escape_on  || ad_joy!=(long)0 || sys_key_flg==1 )
		  {
		    sys_move_key_timer=0;
		    if( sys_key_flg==1 )
		      {
			sys_key_flg=2;
		      }
		    joywk = icade_joy_data_get( icade_btn_num )|ad_joy;
		    if( (tag_typ_flg & 8192)!=0 ) joywk&=(long)-65;
		    if( (tag_typ_flg & 16384)!=0 ) joywk&=(long)-129;
		    if( (tag_typ_flg & 32768)!=0 ) joywk&=(long)-9;
		    if( (tag_typ_flg & 65536)!=0 ) joywk&=(long)-2;
		    gameLibWork.joyTrg |= joywk;
		    gameLibWork.joyAddTrg |= joywk;
		    gameLibWork.joyNowTrg |= joywk;
		    icade_joy_mem|=joywk;
		    btntrg_tag_typ_set();
		    if( l_code_escape_on || code_escape_on ) {
		      onKeyEventBack(1);
		    }
		    if( trg_ana_key_on || code_menu_on ) { onKeyEventMenu();}
		  }
	      }
	
	    // Builds the held state from icade bits, tagged direction buttons for mask 1920 and held
	    // pad bits, limited to the keep-mask.
	    joywk = icade_joy_data_get( KEY_DIR_0 )|dim_key_tag_dir_btn_get( 1920 );
	    joywk |= joywkGlobal;
	    joywk &= reset_gpad_key;

	    // While any of these is set, the four masked bits are dropped. DEF_KEY_MOVE is added to
	    // the keep-mask so the ANDs below keep those bits.
	    if( trb_button_ret!=(long)0||analogKey!=0
		|| zoom_up_down_flg_old!=(long)0 )
	      {
		joywk &= (long)-65;
		joywk &= (long)-129;
		joywk &= (long)-9;
		joywk &= (long)-2;
		reset_gpad_key |= DEF_KEY_MOVE;
	      }

	    // 連続押し対策
	    if( zoom_up_down_flg_old>(long)0 ){ zoom_up_down_flg_old-=(long)1; }
	    // Example: analogKey on frame N stores 2. Frames N+1 and N+2 still suppress, decrementing
	    // the latch to 1 and then 0, and frame N+3 is clear. A trb_button_ret latch of 1
	    // suppresses one extra frame.
	    if( analogKey!=0 ){ zoom_up_down_flg_old=(long)2; }
	    else if( trb_button_ret!=(long)0 && zoom_up_down_flg_old==(long)0 ) { zoom_up_down_flg_old=(long)1; }

	    if( (tag_typ_flg & 8192)!=0 ) joywk&=(long)-65;
	    if( (tag_typ_flg & 16384)!=0 ) joywk&=(long)-129;
	    if( (tag_typ_flg & 32768)!=0 ) joywk&=(long)-9;
	    if( (tag_typ_flg & 65536)!=0 ) joywk&=(long)-2;
	    // Released keys are removed before this frame's held bits are OR-ed in.
	    gameLibWork.joy&=reset_gpad_key;
	    gameLibWork.joyAdd&=reset_gpad_key;
		
	    gameLibWork.joy |= joywk;
	    gameLibWork.joyAdd |= joywk;
	    icade_joy_mem|=joywk;

	    if( sys_key_flg!=0 )		
	      {
		// Auto-repeat: a move runs on the first frame (timer 0) and again when the timer reaches
		// 8, after which it is set to 4. Repeats replay the stored move. Example: a press at frame
		// 0 moves at frames 0, 8, 12 and 16.
		if( sys_move_key_timer==0 || sys_move_key_timer>=8 )
		  {
		    if( sys_move_key_timer>=8 )
		      {
			sys_move_key_timer=4;
			sys_menu_csr_add_x = sys_menu_csr_add_x_old;
			sys_menu_csr_add_y = sys_menu_csr_add_y_old;
			btntrg_tag_typ_set();
		      }
		    else
		      {
			sys_menu_csr_add_x_old = sys_menu_csr_add_x;
			sys_menu_csr_add_y_old = sys_menu_csr_add_y;
		      }
		    dim_key_csr_move( sys_menu_csr_add_x, sys_menu_csr_add_y );
		    sys_menu_csr_add_x = sys_menu_csr_add_y = 0;
		  }   
	      }
	    // State 3 ends the cursor key, and sys_key_wait counts down only while idle.
	    if( sys_key_flg == 3 ) sys_key_flg = 0;
	    if( sys_key_flg == 0 && sys_key_wait > 0 ) sys_key_wait--;
	    sys_move_key_timer++;

	    dim_key_flg = 0;
	    tag_typ_flg = 0;
	    icade_cur_snd_ok = 1;
	    icade_cur_loop_typ = 0;

	    icase_joy_act_clr();

	    // icade_btn_on_cnt is set to 99999 when icade bits were produced this frame; below that
	    // value it counts down each frame.
	    if( icade_joy_mem!=(long)0 ) { 
	      icade_btn_on_cnt = 99999;
	    } else if( icade_btn_on_cnt>0 && icade_btn_on_cnt!=99999 ) { 
	      icade_btn_on_cnt--; 
	    }

	    // ====================================================
	    // 部分的な本体パッド操作を無効化する。本来は外部キー用だがしょうがない
	    // ====================================================
	    if( zoom_down_flg!=(long)0 || zoom_up_flg!=(long)0 )
	      {
		// During zoom, the four masked pad bits are removed from every output field.
		global_trg&=(long)-202;
		global_joy&=(long)-202;
		global_trg&=(long)-202;
		gameLibWork.joy&=(long)-202;
		gameLibWork.joyAdd&=(long)-202;
		gameLibWork.joyTrg&=(long)-202;
		gameLibWork.joyAddTrg&=(long)-202;
		icade_joy_mem&=(long)-202;
	      }

	    st_select_key = (long)0;
	    return;
	  }
}
