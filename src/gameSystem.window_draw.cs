/*
 * Covers player warps, screen-overlap tests, stat additions, flag-selected image and resource
 * loading, and per-frame overlay drawing for gameSystem. chara_worp either warps the player at
 * once or, while an effect wait phase is running, stores the target in app fields instead.
 * char_font_set handles its flag bits in a fixed order. cock_disp flushes pending draw bits,
 * applies optional black or white fills, then draws effects, frame, map name, top messages and
 * rireki in that order. Every method works through shared state on the GameLib instance it is
 * given.
 */
using UnityEngine;

#pragma warning disable 162,219,164

public partial class gameSystem {
  /// <summary>
  /// Pattern tables that char_font_set hands to the image loaders, each paired with a fixed pattern
  /// number such as 189, 418 or 436.
  /// </summary>
  short[] sys00_ptn;
  short[] sys01_ptn;
  short[] sys02_ptn;
  short[] sys03_ptn;
  short[] kumo00_ptn;
  short[] kumo01_ptn;
  short[] kumo02_ptn;
  
  void chara_worp(GameLib app , short chipx , short chipy , sbyte muki )
  {
    // q_save_flg is raised only while scr_hensu[261] is zero, and this happens even when the warp
    // itself is deferred below.
    if( app.scr_hensu[ 261] == 0 ) {
      app.q_save_flg = true;
    }
  // During effect wait phase 1 the target is only recorded and the method returns early, so the
  // player position, next-position state and scr_flg stay unchanged for now.
  if( app.efe_wait_pha == 1 ) {
    app.efe_wait_worp_x = chipx;
    app.efe_wait_worp_y = chipy;
    app.efe_wait_worp_muki = muki;
    return;
  }
  gctrl_chara_worp( app , app.plyIdx , chipx , chipy , muki );
  ply_next_pos_init( app );
  app.scr_flg[ KEY_DIR_16] = KEY_DIR_4;
  }
  
  void worp_pos_para_set( GameLib app )
  {
  // Packs the player's make position and facing into the three parameter slots, and sets the count
  // to match.
  app.makParCnt = 3;
  app.makParDat[ 0] = app.gchr_make_x[ app.plyIdx];
  app.makParDat[ 1] = app.gchr_make_y[ app.plyIdx];
  app.makParDat[ 2] = app.gchr_make_muki[ app.plyIdx];
  }
  
  
  bool chk_scr_area( GameLib app, int num , int x , int y , int ofs )
  {
  int
  w_x,w_y;
  
  w_x = app.gchr_atr_size_x[ num]; w_y = app.gchr_atr_size_y[ num];
  // A non-positive width falls back to a 60 by 60 box, whatever the stored height is.
  if( w_x <= 0 ) {
    w_x = w_y = 60;
  }
  
  // The bound is inclusive, so scr_hensu[290] holds the last viewport index and not a count.
  for( int i1 = 0; i1 <= app.scr_hensu[ 290]; i1++) {
    int s_x = app.v2_scr_x[ i1]; int s_y = app.v2_scr_y[ i1];
    int sdx = app.v2_scr_put_dot_size_x[ i1]; int sdy = app.v2_scr_put_dot_size_y[ i1];
    
    
    // When zoomed, the tested area widens by screen_width and by 640 and is shifted left by half
    // the width and up by 380. It is then clamped to the scroll limits.
    if( layer_zoom[1] != 1 || zoom_normal_flg != 0) {
      s_x = app.v2_scr_x[ i1] - screen_width / 2; s_y = app.v2_scr_y[ i1] - 380;
      sdx = app.v2_scr_put_dot_size_x[ i1] + screen_width; sdy = app.v2_scr_put_dot_size_y[ i1] + 640;
      if (s_x < app.scr_min_x) s_x = app.scr_min_x;
      if (s_y < app.scr_min_y) s_y = app.scr_min_y;
      if (s_x+sdx >app.scr_max_x) sdx = app.scr_max_x - s_x;
      if (s_y+sdy >app.scr_max_y) sdy = app.scr_max_y - s_y;
    }
    
    // There is a margin of ofs+60 on every side. For example, with s_x=0, sdx=960, w_x=60 and
    // ofs=0, any x with -120 < x < 1020 passes horizontally.
    if( x + w_x > ( s_x - ofs - 60) && x < ( s_x + ofs + sdx + 60)
      && y + w_y > ( s_y - ofs - 60) && y < ( s_y + ofs + sdy + 60)) {
      return true;
    }
  }
  if( app.scr_flg[ KEY_DIR_1] != 0) {
    if( x + w_x > ( app.scr_x - ofs - 60) && x < ( app.view_x + ofs + app.scr_put_dot_size_x + 60)
      && y + w_y > ( app.scr_y - ofs - 60) && y < ( app.scr_y + ofs + app.scr_put_dot_size_y + 60)) {
      return true;
    }
  }
  return false;
  }
  
  void bonus_status_up( GameLib app , int up_no , int idx )
  {
  // Cases 3 and 5 add 2 to stat indices 0 and 1; the other cases add 1. Any up_no outside 0 to 5
  // changes nothing.
  switch( up_no) {
  case 0:
    stat_add_set( app , idx , 2 , 1 , 1);
    break;
  case 1:
    stat_add_set( app , idx , 3 , 1 , 1);
    break;
  case 2:
    stat_add_set( app , idx , 5 , 1 , 1);
    break;
  case 3:
    stat_add_set( app , idx , 0 , 2 , 1);
    break;
  case 4:
    stat_add_set( app , idx , 4 , 1 , 1);
    break;
  case 5:
    stat_add_set( app , idx , 1 , 2 , 1);
    break;
  }
  }
  
  void char_font_set( GameLib app , int flg )
  {
  if( (flg & 1 ) != 0) {
    image_ptn_set_name_png( app , "set" , KEY_DIR_ANA_ALL3, sys00_ptn , 189 , 6 , KEY_ALL_WORK_IDX );
    image_ptn_set_name_pngE( app , "set" , KEY_DIR_ANA_ALL4, sys01_ptn , 0 , 5 , KEY_ALL_WORK_IDX );
    image_ptn_set_name_pngE( app , "set" , KEY_DIR_SC_DN, sys02_ptn , 323 , 7 , KEY_ALL_WORK_IDX );
    image_ptn_set_name_png( app , "set" , KEY_DIR_SHARP,sys03_ptn , 418 , KEY_DIR_14 , KEY_ALL_WORK_IDX );
    image_ptn_set_name_png( app , "set1" , KEY_DIR_27,null , -1 , KEY_DIR_13 , KEY_ALL_WORK_IDX );
  }
  if( (flg & 128 ) != 0) {
    // Ceiling division gives the tile count per row, so a width of 960 gives 16 and a width of
    // 1000 gives 17.
    app.map_put_size_x = (short)((screen_width + 59) / 60);
    app.map_put_size_y = (short)((screen_height + 59) / 60);
    app.map_cel_size = 60;
    app.map_cel_line_x = (short)((screen_width + 59) / 60);
    mov_yuka_chk_init( app );
    app_image_load();
    menu_bup_img_set( app );
  }
  if( (flg & KEY_DIR_4 ) != 0) {
    shared_data.cut_cen_idx = 0;
    app.cut_cen_data_flg = true;
    // Load mode 2 is chosen only when the slot value is set (not -1) and has reached
    // sys_save[KEY_DIR_31]. Otherwise mode 1 is used. cut_cen_data_flg stays true only for the
    // duration of this load.
    if( app.scr_hensu[ 269+ app.ply_fbx_load_idx] != -1 && app.scr_hensu[ 269+ app.ply_fbx_load_idx] >= app.sys_save[ KEY_DIR_31]) {
      btl_chr_fbx_road_idx( app , 0 , app.ply_fbx_load_idx , 2 );
    }
    else {
      btl_chr_fbx_road_idx( app , 0 , app.ply_fbx_load_idx , 1 );
    }
    app.cut_cen_data_flg = false;
  }
  if( (flg & 2 ) != 0) {
    // Copies the first column of each chr_ptn_idx_tbl row, starting at row 1, then overrides slot
    // 1.
    for( int i = 1 , j = chr_ptn_idx_tbl.Length; i < j; i++) {
      app.image_ptn[i] = chr_ptn_idx_tbl[ i][0];
    }
    app.image_ptn[ 1] = KEY_DIR_SHARP;
  }
  if( (flg & KEY_DIR_20 ) != 0) {
    image_ptn_set_name_png( app , "set1" , 11, null , -1 , KEY_DIR_9 , KEY_ALL_WORK_IDX );
    image_ptn_set_name_png( app , "set1" , KEY_DIR_MOVE, kumo01_ptn , 436 , KEY_DIR_12 , KEY_ALL_WORK_IDX );
    if( app.map_op_del_flg) {
      image_ptn_set_name_png( app , "set1" , KEY_DIR_27,null , -1 , KEY_DIR_13 , KEY_ALL_WORK_IDX );
      image_ptn_set_name_png( app , "set" , KEY_DIR_SHARP,sys03_ptn , 418 , KEY_DIR_14 , KEY_ALL_WORK_IDX );
      menu_bup_img_reset( app );
      app_image_load();
    }
  }
  if( (flg & USER_KEY_BUTTON_MAX ) != 0) {
    image_ptn_set_name_png( app , "set1" , 11, null , -1 , KEY_DIR_7 , KEY_ALL_WORK_IDX );
    // scr_hensu[299] is used 1-based here, so it must be at least 1 and within the table.
    if( top_obj_make_area_tbl[app.scr_hensu[299]-1][0] == 2) {
      image_ptn_set_name_png( app , "set1" , KEY_DIR_MOVE, kumo02_ptn , 439 , KEY_DIR_14 , KEY_ALL_WORK_IDX );
    }
    else {
      image_ptn_set_name_png( app , "set1" , KEY_DIR_MOVE, kumo00_ptn , 436 , KEY_DIR_11 , KEY_ALL_WORK_IDX );
    }
    if( app.map_op_del_flg) {
      image_ptn_set_name_png( app , "set1" , KEY_DIR_27,null , -1 , KEY_DIR_13 , KEY_ALL_WORK_IDX );
      image_ptn_set_name_png( app , "set" , KEY_DIR_SHARP,sys03_ptn , 418 , KEY_DIR_14 , KEY_ALL_WORK_IDX );
      menu_bup_img_reset( app );
      app_image_load();
    }
  }
  }
  
  void window_draw( GameLib app , int x , int y , int wh , int ht , int mode )
  {
  }
  
  void name_window_draw( GameLib app , int x , int y , int wh , int ht )
  {
  
  draw_ptn( app, 323 , x - 139 , y );
  
  }
  
  void msg_window_draw( GameLib app , int x , int y , int mode )
  {
  // Fixed-point scaling by 65535 gives roughly screen_width*100/7. For 960, w is 8987428 and tt is
  // 13714.
  int w = screen_width * 65535 / 7;
  int tt = (w * 100 + 58982) / 65535;
  draw_ptn_sub( app ,262 , x , y , tt , 100 , 0 );
  
  fillRectGradationRGB(x, y+3, screen_width, 184,5641270,263173, 70,70,0);
  }
  
  void cock_disp( GameLib app )
  {
  if( app.map_rewrite_flg != 0) {
    app.map_rewrite_flg = 0;
  }
  // Only the bits that cock_wrt reports as flushed are cleared. The rest are ORed back with any
  // bits set during the call: with cptDrw 1011 and flush 0011, bit 1000 remains.
  int cpt_tmp = app.cptDrw;
  app.cptDrw = 0;
  int cpt_flush = cock_wrt(app, cpt_tmp);
  app.cptDrw |= (cpt_tmp & ~cpt_flush);
  if( app.scr_flg[ 59] != 0)
    {
    __setColor( app , 0);
    // Value 1 fills the full 960 by 640 area in black, and 5 fills in black down to
    // 456+screen_ofy. Values 3 and 6 do the same in white. Any other nonzero value only sets the
    // colour.
    if( app.scr_flg[ 59] == 1 || app.scr_flg[ 59] == 5) {
      if( app.scr_flg[ 59] == 5) {
        _fillRect( 0 , 0 , 960 , 456 + screen_ofy);
      }
      else {
        _fillRect( 0 , 0 , 960 , 640);
      }
    }
    else {
      if( app.scr_flg[ 59] == 3 || app.scr_flg[ 59] == 6) {
        __setColor( app , 16777215);
        if( app.scr_flg[ 59] == 6) {
          _fillRect( 0 , 0 , 960 , 456 + screen_ofy);
        }
        else {
          _fillRect( 0 , 0 , 960 , 640);
        }
      }
    }
    }
  if( app.btl_pha == KEY_DIR_5) {
    str_canvas_flush();
  }
  // Effects are skipped when bit 128 of efe_draw_flg is set, even if other bits are set.
  if( app.efe_draw_flg != 0 && (app.efe_draw_flg & 128) == 0) {
    efe_draw( app );
  }
  if( app.gamPha != KEY_DIR_22 && app.rireki_disp_flg == 0) {
    cock_waku_draw( app , 0);
  }
  map_name_ctrl( app );
  if( app.top_msg_tbl_cnt > 0) {
    top_msg_draw(app);
  }
  if( app.rireki_disp_flg != 0) {
    rireki_draw(app);
  }
  }
}
