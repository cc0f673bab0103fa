/*
 * Draws one party member's status panel in several layouts chosen by a mode number, builds the
 * shared have_item_list for skill and equipment pickers, and handles scripted movement and camera
 * scrolling. ply_stat_one_draw reads HP, SP and status either from a save slot, from field
 * variables or from per-party battle arrays, then draws the layout for its mode.
 * all_skill_list_set, soubi_list_set and soubi_list_set_sub each reset have_item_list_max and
 * refill have_item_list, and item_reset rebuilds that list through item_list_make before clamping
 * the cursor into it. Scripted movers live in a 16-slot MoveChr table: move_chr_make_idx_get
 * claims a slot, move_chr_chk finds one, move_chr_kill frees one, and view_scrl_ctrl walks the
 * waypoints of the camera slot (200 or 201) once per call.
 */
using UnityEngine;

public partial class gameSystem {
  /// <summary>
  /// Slash patterns indexed by the number colour code h, which the drawing code sets to 0, 1, 2 or
  /// 4.
  /// </summary>
  int[] num_col_slash_tbl;

  /// <summary>
  /// Status bit masks tested against a character's status word; stat_darw_icon_tbl holds the icon
  /// pattern for each mask at the same index, so it must be at least as long as this list.
  /// </summary>
  int[] stat_darw_list;
  short[] stat_darw_icon_tbl;

  /// <summary>
  /// Draws nothing when the party slot maps to a negative character index. c/d are current and
  /// maximum HP, e/f current and maximum SP, v the status bits, and u a per-character value drawn
  /// one higher than stored.
  /// </summary>
  void ply_stat_one_draw(GameLib app, int x, int y, int party_idx, int mode, int act_flg)
  {
    int a, c, d, e, f, v, u, i;

    // Mode 10 treats party_idx as the character index itself; every other mode maps the party slot
    // through scr_hensu[269 + party_idx].
    if (mode == 10)
        i = party_idx;
    else
        i = app.scr_hensu[269 + party_idx];

    int w = i;


    if (i >= 0) {
      if (mode == 10) {
        a = app.save_item_chr_idx;
        // Mode 10 reads the save slot under menu_csr; c and d are combined from two offsets each
        // by sint_get2, all offsets shifted by save_item_chr_idx.
        c = sint_get2(app, app.sav_tmp_dat[app.menu_csr], 24 + a, 89 + a);
        e = app.sav_tmp_dat[app.menu_csr][32 + a];
        d = sint_get2(app, app.sav_tmp_dat[app.menu_csr], 48 + a, 97 + a);
        f = app.sav_tmp_dat[app.menu_csr][56 + a];
        v = app.sav_tmp_dat[app.menu_csr][40 + a];
        u = app.sav_tmp_dat[app.menu_csr][16 + a] + 1;
      } else if (mode != 1 && mode != 12 && mode != 11 && !app.battle_flg) {
        c = sint_get2(app, app.scr_hensu, 394 + i, 1115 + i);
        e = app.scr_hensu[410 + i];
        d = chr_para_get(app, i, 8);
        f = app.scr_hensu[418 + i]  + app.scr_hensu[554 + i] + app.scr_hensu[730 + i];
        v = app.scr_hensu[864 + i];
        u = app.scr_hensu[738 + i] + 1;


      } else {
        // Battle arrays are indexed by party slot rather than by character index, while u still
        // comes from the character's scr_hensu entry.
        c = app.btl_chr_hp_write[party_idx];
        e = app.btl_chr_sp_write[party_idx];
        d = app.btl_chr_hp_max[party_idx];
        f = app.btl_chr_sp_max[party_idx];
        v = app.btl_chr_stat[party_idx];
        u = app.scr_hensu[738 + i] + 1;


      }

      string z = get_chr_name(app, i);
      // Mode 6 is the wide panel with the portrait, both gauges, numbers, status icons and four
      // extra values.
      if (mode == 6) {
        menu_bup_draw_sub(app, x + 4, y + 4, w, 4, 0, 0, 0);

        if (act_flg == 0) {
          __setColor(app, 0xffffff);
          setHutiColor(app, 0);
        } else {
          __setColor(app, 0xffff00);
          setHutiColor(app, 0);
        }

        drawString_sub(app, z, x + 260, y + 18, 5);

        draw_ptn_sub(app, 189, x + 330, y + 18, 100, 100, 0);
        draw_kazu_img(app, u, 1, x + 407, y + 21, 0, 0);

        stat_gage_draw(app, c, d, 0, x + 253, y + 76, 162, 10);
        stat_gage_draw(app, e, f, 1, x + 474, y + 76, 136, 10);

        // h picks the number colour: 4 when HP is zero or less, 1 when HP is under a fifth of its
        // maximum (integer division), else 0. Example: max 123 gives 123/5 = 24, so HP 24 stays 0
        // and HP 23 gives 1.
        int h = 0;
        if (c <= 0) {
          h = 4;
        } else if (d / 5 > c) {
          h = 1;
        }

        draw_ptn_sub(app, 190, x + 202, y + 58, 100, 100, 0);
        draw_kazu_img(app, d, 1, x + 397, y + 57, 0 + h, 0);
        // Numbers are laid out right to left from x+397: maximum, then the slash 70 px left, then
        // the current value 84 px left.
        draw_ptn_sub(app, num_col_slash_tbl[h], x + 397 - 70, y + 57, 46, 46, 0);
        draw_kazu_img(app, c, 1, x + 397 - 84, y + 57, 0 + h, 0);
        // SP numbers keep code 4 for a character at zero HP, but the low-HP colour does not carry
        // over to them.
        if (h != 4) {
          h = 0;
        }

        draw_ptn_sub(app, 191, x + 202 + 228, y + 58, 100, 100, 0);
        draw_kazu_img(app, f, 1, x + 593, y + 57, 0 + h, 0);
        draw_ptn_sub(app, num_col_slash_tbl[h], x + 593 - 56, y + 57, 46, 46, 0);
        draw_kazu_img(app, e, 1, x + 593 - 70, y + 57, 0 + h, 0);

        sys_stat_ico_draw_sub(app, x + 440, y + 19, v, 0, 50 + 15);

        // The gauge is drawn only once scr_hensu[20] has reached 95.
        if (app.scr_hensu[20] >= 95) {
          chr_trans_gauge_draw(app, i, x + 506, y + 22, 2);

        }

        if (mode == 6) {
          // Each of the four values sums three scr_hensu entries for the character and is drawn in
          // a 2x2 grid, columns 142 px apart and rows 50 px apart.
          a = app.scr_hensu[474 + i] + app.scr_hensu[562 + i] + app.scr_hensu[928 + i];
          draw_ptn_center(app, 194, x + 668, y + 18, 100, 100, 100, 100);
          draw_kazu_img(app, a, 1, x + 668 + 80, y + 21, 0, 0);

          a = app.scr_hensu[490 + i] + app.scr_hensu[570 + i] + app.scr_hensu[936 + i];
          draw_ptn_center(app, 195, x + 668, y + 18 + 50, 100, 100, 100, 100);
          draw_kazu_img(app, a, 1, x + 668 + 80, y + 21 + 50, 0, 0);

          a = app.scr_hensu[498 + i] + app.scr_hensu[586 + i] + app.scr_hensu[952 + i];
          draw_ptn_center(app, 196, x + 668 + 142, y + 18, 100, 100, 100, 100);
          draw_kazu_img(app, a, 1, x + 668 + 80 + 142, y + 21, 0, 0);

          a = app.scr_hensu[506 + i] + app.scr_hensu[578 + i] + app.scr_hensu[944 + i];
          draw_ptn_center(app, 321, x + 668 + 142, y + 18 + 50, 100, 100, 100, 100);
          draw_kazu_img(app, a, 1, x + 668 + 80 + 142, y + 21 + 50, 0, 0);
        }

      } else if (mode == 2) {

      } else if (mode != 1 && mode != 12 && mode != 7 && mode != 8) {

        // Compact panel for the remaining field modes, including 10 and 11; the name colour pair
        // switches when act_flg is nonzero.
        menu_bup_draw_sub(app, x, y + 1, w, 0, 0, 0, 0);
        draw_ptn_sub(app, 189, x + 156 - 12, y + 32, 75, 75, 0);
        draw_kazu_img(app, u, 1, x + 210 - 5, y + 32, 0, 1);


        setFont(0, 26);
        if (act_flg == 0) {
          __setColor(app, 0xffffff);
          setHutiColor(app, 0);
        } else {
          __setColor(app, 0xfff1a6);
          setHutiColor(app, 0xff6704);
        }

        drawString_sub(app, z, x + 20, y + 8, 4);

        stat_gage_draw(app, c, d, 0, x + 100 - 5, y + 75, 128, 10);
        stat_gage_draw(app, e, f, 1, x + 100 - 5, y + 75 + 27, 128, 10);

        int h = 0;
        if (c <= 0) {
          h = 4;
        } else if (d / 5 > c) {
          h = 1;
        }

        draw_kazu_img(app, d, 1, x + 210 - 5, y + 32 + 27, 0 + h, 1);
        draw_ptn_sub(app, num_col_slash_tbl[h], x + 210 - 5 - 60, y + 32 + 27, 42, 42, 0);
        draw_kazu_img(app, c, 1, x + 210 - 5 - 72, y + 32 + 27, 0 + h, 1);
        // In this layout SP numbers use colour 2 unless HP is at zero.
        if (h != 4) {
          h = 2;
        }


        draw_kazu_img(app, f, 1, x + 210 - 5, y + 32 + 54, 0 + h, 1);
        draw_ptn_sub(app, num_col_slash_tbl[h], x + 210 - 5 - 60, y + 32 + 54, 42, 42, 0);
        draw_kazu_img(app, e, 1, x + 210 - 5 - 72, y + 32 + 54, 0 + h, 1);

        sys_stat_ico_draw_sub(app, x + 158, y + 10, v, 0, 50 + 15);
      } else if (mode != 7) {

        // Modes 1, 8 and 12 land here; the whole block is skipped while bit 524288 of btl_chr_flg
        // is set.
        if ((app.btl_chr_flg[party_idx] & 524288) == 0 || mode == 2) {
          // This flag makes HP display as zero, which also selects colour code 4 below.
          if ((app.btl_chr_flg2[party_idx] & 2097152) != 0 && mode != 2) {
            c = 0;
          }

          // Gauges and labels are drawn for modes 1 and 8; the numbers below only for modes 8 and
          // 12.
          if (mode != 12) {
            if (app.scr_hensu[20] >= 95) {
              chr_trans_gauge_draw(app, i, x + 7, y + 124, 1);
            }

            stat_gage_draw2(app, c, d, x + 7, y + 82, 0);
            stat_gage_draw2(app, e, f, x + 7, y + 109, 1);
            draw_ptn_sub(app, 190, x + 4, y + 66, 73, 73, 0);
            draw_ptn_sub(app, 191, x + 8, y + 93, 73, 73, 0);

          }



          if (mode != 1) {
            int h = 0;
            if (c <= 0) {
              h = 4;
            } else if (d / 5 > c) {
              h = 1;
            }
            draw_kazu_img_sub(app, c, 1, x + 87, y + 67, 46, 46, 0 + h, 1, 12);
            if (h != 4) {
              h = 0;
            }
            draw_kazu_img_sub(app, e, 1, x + 87, y + 67 + 27, 46, 46, 0 + h, 1, 12);
          }

          // Mode 8 draws up to two blinking icons for status bits 512 and 1024; bit 1 of sysTim
          // alternates patterns 0 and 1, and the second icon shifts 8 px right when the first is
          // shown.
          if (mode != 1 && mode != 12) {

            int q = 0;


            if ((v & 512) != 0) {
              draw_ptn(app, 0 + ((app.sysTim & (1 << 1)) >> 1), x + 0, y + 28);
              q++;
            }

            if ((v & 1024) != 0) {
              draw_ptn(app, 0 + ((app.sysTim & (1 << 1)) >> 1), x + (q * 8), y + 28);
              q++;
            }
          } else {
            // Modes 1 and 12 share a 60-tick cycle between status icons and stat arrows, unless
            // both groups are small enough (ch) to show together.
            bool ch = false;

            int ah, as1, aw, bg, by, cb, q;

            int bi= 0;
            by = st_icon_draw_num_get(app, v, 0);
            // cb gains one when any of the listed battle flags are set, matching the extra pattern
            // 127 icon drawn below.
            cb = st_icon_draw_num_get(app, v, 1);
            if ((app.btl_chr_flg[party_idx] & 0x40404000) != 0 || (app.btl_chr_flg2[party_idx] & 0x00030000) != 0) {
              cb++;
            } else if ((app.btl_chr_flg2[party_idx] & 0x00004000) != 0) {
              cb++;
            }
            if (by <= 2 && cb <= 3) {
              ch = true;
            }

            // Icons show in the first 30 ticks of each 60, always when ch holds, and always when
            // by is 0 but cb is not. Example: by 3, cb 1 gives ch false, so they blink.
            if (app.sysTim % 60 < 30 || ch || by == 0 && cb != 0) {
              bg = stat_darw_list.Length;
              for (q = 0; q < bg; q++)
              {
                if ((v & stat_darw_list[q]) != 0)
                {
                  if (mode == 1)
                  {
                    // Icons fill a 3-column grid of 28 px cells; bi still counts in mode 12, where
                    // they are not drawn, so the pattern 127 icon lands in the next cell.
                    draw_ptn_sub(app, stat_darw_icon_tbl[q], x + 9 + (bi % 3) * 28, y + 8 + (bi / 3) * 28, 75, 75, 0);
                  }
                  bi++;
                }
              }
            }

            if (mode == 12) {
              // Four stats: cw and cx give the two status bits tested per stat, and cy the stat's
              // label pattern.
              int[] cw = new int[] {1, 2, 4, 8};
              int[] cx = new int[] {16, 32, 64, 128};
              int[] cy = new int[] {114, 112, 115, 113};


              // Each buff amount is divided by 25 (truncating toward zero) and passed through abs
              // to pick number pattern 141 + n. Example: -60 / 25 = -2, giving pattern 143.
              int[] do1 = new int[] {
                abs(app, app.btl_chr_add_agl[party_idx] / 25),
                abs(app, app.btl_chr_add_str[party_idx] / 25),
                abs(app, app.btl_chr_add_def[party_idx] / 25),
                abs(app, app.btl_chr_add_mnd[party_idx] / 25),
              };



              as1 = 0;
              if (app.sysTim % 60 < 30 || ch || by == 0 && cb != 0) {
                if ((app.btl_chr_flg[party_idx] & 0x40404000) != 0 || (app.btl_chr_flg2[party_idx] & 0x00030000) != 0) {
                  draw_ptn_sub(app, 127, x + 9 + (bi % 3) * 28, y + 8 + (bi / 3) * 28, 75, 75, 0);
                } else if ((app.btl_chr_flg2[party_idx] & 0x00004000) != 0) {
                  draw_ptn_sub(app, 127, x + 9 + (bi % 3) * 28, y + 8 + (bi / 3) * 28, 75, 75, 0);
                }
              }

              // Arrows show in the other half of the cycle; when ch makes both groups visible they
              // are pushed 20 px down by aw.
              if (app.sysTim % 60 >= 30 || ch || by != 0 && cb == 0) {

                aw = 0;
                if (ch) {
                  aw = 20;
                }

                for (q = 0; q < 4; q++) {

                  if ((v & (cw[q] | cx[q])) != 0) {
                    ah = 1;
                    bi = 116;
                    // A cx bit selects pattern 117 with ah = -1 instead of 116 with ah = 1, so the
                    // arrow's bob runs the opposite way.
                    if ((v & cx[q]) != 0) {
                      bi = 117;
                      ah = -1;
                    }

                    draw_ptn_sub(app, cy[q], x + 7 + ((as1 % 2) * 50), y + 16 + (as1 / 2) * 20 + aw, 56, 56, 0);
                    draw_ptn_sub(app, 141 + do1[q], x + 40 + (as1 % 2) * 50, y + 16 + (as1 / 2) * 20 + aw, 46, 46, 0);
                    // sysTim & 6 steps through 0, 2, 4 and 6, moving the arrow up to 6 px in the
                    // direction of ah.
                    draw_ptn_sub(app, bi, x + 20 + (as1 % 2) * 50, y + 16 + (as1 / 2) * 20 + aw - 3 * ah + ((app.sysTim & 6) * ah), 40, 40, 0);
                    as1++;
                  }
                }
              }
            }
          }
        }

      } else {
        // Mode 7 draws only the name.
        __setColor(app, 0xffffff);
        setHutiColor(app, 0);
        drawString_sub(app, z, x + 8 + 82, y + 8, 5);
      }
    }
  }


  /// <summary>
  /// Mode 0 leaves the list empty. Otherwise each set bit a+1 (a from 0 to 89) in the character's
  /// 15-entry bit field at 602 + chr*15 adds a to the list.
  /// </summary>
  void all_skill_list_set(GameLib app, int chr, int mode)
  {
    app.have_item_list_max = 0;
    int a;

    if (mode != 0) {
      for (a = 0; a < 90; a++)
      {
        if (sint_bit_get(app, app.scr_hensu, 602 + chr * 15, 15, a + 1) != 0)
        {
          app.have_item_list[app.have_item_list_max] = (short)a;
          app.have_item_list_max++;
        }
      }
    }
    return;
  }

  /// <summary>
  /// Entry 9999 goes first when the character's slot for this mode is not -1, and flg tells
  /// wep_sort_list about it. Mode 0 stores inventory slot numbers from the 100 entries at
  /// scr_hensu[1699]; other modes store item numbers whose count in scr_flg[660 + a] is positive.
  /// </summary>
  void soubi_list_set(GameLib app, int soubi_chr, int mode)
  {
    int a, b, c;
    int flg = 0;


    b = item_type_tbl[soubi_type_tbl[mode]];
    app.have_item_list_max = 0;
    if (app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr] != -1) {
      app.have_item_list[app.have_item_list_max] = 9999;
      app.have_item_list_max++;
      flg = 1;
    }

    if (mode == 0) {
      for (a = 0; a < 100; a++) {
        if (app.scr_hensu[1699 + a] >= 0) {
          // The low byte is read as a signed byte and offset by 70 to get the item_dat_tbl row.
          // Example: 0x05 gives row 75, 0xFF gives row 69.
          c = (sbyte)(app.scr_hensu[1699 + a] & 255) + 70;

          if ((item_dat_tbl[c][0] & b) != 0) {

            // soubi_chr -1 skips the character check; otherwise bit soubi_chr of column 3 must be
            // set.
            if (soubi_chr == -1 || (item_dat_tbl[c][3] & (1 << soubi_chr)) != 0) {
              app.have_item_list[app.have_item_list_max] = (short)a;
              app.have_item_list_max++;
            }
          }
        }
      }

      wep_sort_list(app, app.have_item_list, flg, app.have_item_list_max);
    } else {
      for (a = 0; a < 272; a++) {
        if (app.scr_flg[660 + a] > 0 && (item_dat_tbl[a][0] & b) != 0) {
          if (soubi_chr == -1 || (item_dat_tbl[a][3] & (1 << soubi_chr)) != 0) {
            app.have_item_list[app.have_item_list_max] = (short)a;
            app.have_item_list_max++;
          }
        }
      }
    }

    return;
  }

  /// <summary>
  /// Always starts with 9999 and always requires the character's bit. When that character's slot is
  /// filled, the list keeps only items whose column 1 matches the equipped item, whose stored value
  /// is used directly as the item_dat_tbl index.
  /// </summary>
  void soubi_list_set_sub(GameLib app, int soubi_chr, int mode)
  {
    int a, c;
    int b = item_type_tbl[soubi_type_tbl[mode]];
    app.have_item_list_max = 0;

    app.have_item_list[app.have_item_list_max] = 9999;
    app.have_item_list_max++;

    if (mode == 0) {
      for (a = 0; a < 100; a++) {
        if (app.scr_hensu[1699 + a] >= 0) {
          c = (sbyte)(app.scr_hensu[1699 + a] & 255) + 70;

          if ((item_dat_tbl[c][0] & b) != 0 && (item_dat_tbl[c][3] & (1 << soubi_chr)) != 0) {
            if (mode > 1 || app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr] < 0 || item_dat_tbl[c][1] == item_dat_tbl[app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr]][1]) {
              app.have_item_list[app.have_item_list_max] = (short)a;
              app.have_item_list_max++;
            }
          }
        }
      }
    } else {
      for (a = 0; a < 272; a++) {
        if (app.scr_flg[660 + a] > 0 && (item_dat_tbl[a][0] & b) != 0 && (item_dat_tbl[a][3] & (1 << soubi_chr)) != 0) {
          if (mode > 1 || app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr] < 0 || item_dat_tbl[a][1] == item_dat_tbl[app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr]][1]) {
            app.have_item_list[app.have_item_list_max] = (short)a;
            app.have_item_list_max++;
          }
        }
      }
    }
  }

  int get_mag_zoku(GameLib app, int skl_no)
  {
    int a = -1;


    return a;
  }

  /// <summary>
  /// Rebuilds the list for selGrp, then keeps itemIdx (cursor) and itemIdxSta (first shown entry)
  /// inside it for a view of dsp rows by retu columns. Mode 0 scrolls by rows, other modes by whole
  /// pages.
  /// </summary>
  void item_reset(GameLib app, int dsp, int retu, int mode)
  {
    int a;

    int[] tmp_1 = new int[]{
      0, 1, 2, 3, 4,
    };
    app.have_item_list_max = 0;

    item_list_make(app, tmp_1[app.selGrp]);

    if (mode == 0) {
      if (retu == 1) {
        a = app.have_item_list_max;
      } else {
        // Item count rounded up to whole rows. Example: 7 items with retu 2 gives (7 + 1) / 2 * 2
        // = 8.
        a = (app.have_item_list_max + (retu - 1)) / retu * retu;
      }
      if (a < dsp * retu) {
        if (app.itemIdx > 0 && app.itemIdx == app.have_item_list_max) {
          app.itemIdx--;
        }
      } else if (app.itemIdxSta + dsp * retu >= a) {
        // Scrolls back one row only when the window is not flush with the end and the count is a
        // multiple of retu, meaning a whole row disappeared.
        if (app.itemIdxSta + dsp * retu != a && app.have_item_list_max % retu == 0) {
          app.itemIdxSta -= retu;
          app.itemIdx -= retu;
        }
        if (app.itemIdx > 0 && app.itemIdx >= app.have_item_list_max) {
          app.itemIdx--;
        }
      }
    } else {
      if (app.have_item_list_max <= dsp * retu) {
        app.itemIdxSta = 0;
      } else if (app.itemIdxSta + dsp * retu > app.have_item_list_max) {
        // Snaps the start to the page holding the last items. Example: page 8 with 16 items and
        // start 16 gives 16 / 8 * 8 = 16, equal to the count, so it drops to 8 and the cursor
        // steps back.
        app.itemIdxSta = app.have_item_list_max / (dsp * retu) * (dsp * retu);
        if (app.itemIdxSta == app.have_item_list_max) {
          app.itemIdxSta -= dsp * retu;
          app.itemIdx--;
        }
      }

      // Pulls the cursor below the count; an empty list leaves it untouched.
      while (app.have_item_list_max > 0 && app.itemIdx >= app.have_item_list_max) {
        app.itemIdx--;
      }
    }

    return;
  }

  /// <summary>
  /// Negative numbers count as 0. Numbers below 272 read scr_flg[660 + n], higher ones scr_flg[600
  /// + n - 272]. With flg 0 and type bit 0, 1, 2 or 8 set, each member in the first six party slots
  /// with it equipped adds one; the scan stops at the first empty slot.
  /// </summary>
  int get_have_item_num(GameLib app, short item_no, int flg)
  {
    if (item_no < 0) {
      return 0;
    }

    int a;
    if (item_no < 272) {
      a = app.scr_flg[660 + item_no];
    } else {
      a = app.scr_flg[600 + (item_no - 272)];
    }
    int b;

    if ((item_dat_tbl[item_no][0] & ((1 << 8) | (1 << 2) | (1 << 1) | 1)) != 0 && flg == 0) {
      int c;
      // Slot table base: 514 by default, 522 for bit 1, 530 for bit 2, 466 for bit 8; bit 1 is
      // checked first.
      c = 512 + (1 << 1);
      if ((item_dat_tbl[item_no][0] & (1 << 1)) != 0) {
        c = 522;
      } else if ((item_dat_tbl[item_no][0] & (1 << 2)) != 0) {
        c = 530;
      } else if ((item_dat_tbl[item_no][0] & (1 << 8)) != 0) {
        c = 512 - 46;
      }
      for (b = 0; b < 6; b++) {
        int d;
        d = app.scr_hensu[269 + b];
        if (d < 0) {
          break;
        }
        if (app.scr_hensu[c + d] == item_no) {
          a++;
        }
        // Items of base 530 also count in the 466 table, so one member can add two.
        if (c == 530 && app.scr_hensu[512 - 0 - 46 + d] == item_no) {
          a++;
        }
      }
    }

    return a;
  }

  /// <summary>
  /// Numbers below 21 use w3, which only covers 0 to 15; 21 and up are shifted into w1. Rows
  /// holding -1 and offsets past a row's length return -1. Example: img_no 22 gives w1[1], so
  /// offset 0 returns 65 and offset 1 returns -1.
  /// </summary>
  int bos_pal_num_get(GameLib app, int img_no, int pal_ofs)
  {
    /*boss用*/
    int[][] w1 = new int[][] {
      new int[]{64, 73},
      new int[]{65},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
    };
    //ノーマル用
    int[][] w3 = new int[][] {
      new int[]{48},
      new int[]{67, 72},
      new int[]{-1},
      new int[]{68},
      new int[]{-1},
      new int[]{-1},
      new int[]{69},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
      new int[]{-1},
      new int[]{70},
      new int[]{-1},
      new int[]{71},
      new int[]{-1}
    };

    if (img_no < 21) {
      if (img_no >= 16 || w3[img_no].Length <= pal_ofs) {
        return -1;
      }
      return w3[img_no][pal_ofs];
    }

    img_no -= 21;
    if (img_no >= 10 || w1[img_no].Length <= pal_ofs) {
      return -1;
    }
    return w1[img_no][pal_ofs];
  }

  /// <summary>
  /// True during scr_msg_wait 3 or mov_next_flg when no movement is active, or when num is the
  /// player index and the player holds a slot.
  /// </summary>
  bool move_play_chk(GameLib app, int num)
  {
    if (app.scr_msg_wait == 3 || app.mov_next_flg) {
      if (app.move_act_flg == 0 || (move_chr_chk(app, app.plyIdx) >= 0 && num == app.plyIdx)) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// True in the same states when any movement is active or num holds a slot.
  /// </summary>
  bool move_char_chk(GameLib app, int num)
  {
    if (app.scr_msg_wait == 3 || app.mov_next_flg) {
      if (app.move_act_flg != 0 || (move_chr_chk(app, num) >= 0)) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Must run before slots are claimed; it is the only place here that clears move_lop_flg and
  /// move_wait_time.
  /// </summary>
  void move_chr_init(GameLib app)
  {
    int a;

    for (a = 0; a < 16; a++) {
      app.MoveChr[a] = -1;
      app.move_pos_idx[a] = 0;
      app.move_pos_cnt[a] = 0;
      app.move_lop_flg[a] = 0;
      app.move_wait_time[a] = 0;
      app.move_alpha_spd[a] = 0;
    }
    app.move_act_flg = app.move_chr_cnt = 0;
    app.move_lop_chr = -1;
    app.move_aft_eve = -1;
    app.npc_eve_req = -1;
    return;
  }

  /// <summary>
  /// Returns the new slot, or -1 when num already holds one, the table is full, or a number below
  /// 150 lacks bit 0 of gchr_flg; 150 and above, such as 200 and 201, skip that check.
  /// </summary>
  int move_chr_make_idx_get(GameLib app, int num)
  {
    int a = move_chr_chk(app, num);

    if (a == -1) {
      if (num < 150 && (app.gchr_flg[num] & 1) == 0) {
        return -1;
      }
      for (a = 0; a < 16; a++) {
        if (app.MoveChr[a] == -1) {
          app.MoveChr[a] = num;
          app.move_chr_cnt++;
          return a;
        }
      }
    }
    return -1;
  }

  int move_chr_chk(GameLib app, int num)
  {
    int i;

    // First matching slot wins; -1 when none matches.
    for (i = 0; i < 16; i++)
      if (app.MoveChr[i] == num) break;
    if (i == 16)
      return (-1);
    return i;
  }

  /// <summary>
  /// Frees every slot holding num and recounts move_chr_cnt from the slots left. Below 150 it
  /// restores the saved speed, copies facing into the move direction, clears worpWalk for the
  /// player, and hands a pending move_aft_eve to npc_eve_req.
  /// </summary>
  void move_chr_kill(GameLib app, int num)
  {
    int a;
    app.move_chr_cnt = 0;
    for (a = 0; a < 16; a++) {
      if (app.MoveChr[a] == num) {
        if (num < 150) {
          if (num == app.plyIdx && app.worpWalk != 0) {
            app.worpWalk = 0;
          }
          if (app.move_aft_eve == num) {
            app.npc_eve_req = app.move_aft_eve;
            app.move_aft_eve = -1;
          }
          app.gchr_spd[num] = app.move_chr_spd_mem[a];
          app.gchr_move_muki[num] = app.gchr_muki[num];
        }
        app.MoveChr[a] = -1;
        app.move_pos_idx[a] = app.move_pos_cnt[a] = 0;
        app.move_alpha_spd[a] = 0;

      } else if (app.MoveChr[a] != -1) {
        app.move_chr_cnt++;
      }
    }

    if (app.move_chr_cnt == 0) {
      app.move_act_flg = 0;
      app.move_lop_chr = -1;
    }
    return;
  }

  /// <summary>
  /// Runs only during scr_msg_wait 3 or mov_next_flg and drives the camera slot, preferring 201
  /// over 200. Each call does one stage: step toward the target, wait, load the next waypoint,
  /// loop, or free the slot.
  /// </summary>
  void view_scrl_ctrl(GameLib app)
  {
    int a, b, c, d, e;

    if (app.scr_msg_wait != 3 && !app.mov_next_flg) {
      return;
    }
    int ptype = 201;
    a = move_chr_chk(app, ptype);
    if (a == -1) {
      ptype = 200;
      a = move_chr_chk(app, ptype);
    }

    if (a != -1) {
      if (app.view_x != app.view_object_x || app.view_y != app.view_object_y) {
        // Differences are truncated to 16 bits, then each axis moves at most view_spd toward the
        // target. Example: view_x 100, target 130, speed 8 gives 108.
        b = d = (short)(app.view_object_x - app.view_x);
        c = e = (short)(app.view_object_y - app.view_y);

        if (d < 0) {
          d *= -1;
        }
        if (e < 0) {
          e *= -1;
        }
        if (d > app.view_spd) {
          d = app.view_spd;
        }
        if (e > app.view_spd) {
          e = app.view_spd;
        }
        if (b < 0) {
          d *= -1;
        }
        if (c < 0) {
          e *= -1;
        }
        app.view_x += d;
        app.view_y += e;

      } else if (app.move_wait_time[a] > 0) {
        app.move_wait_time[a]--;
        // scr_flg[136] equal to 2 drops the remaining wait at once.
        if (app.scr_flg[136] == 2) {
          app.move_wait_time[a] = 0;
        }
      } else if (app.move_pos_idx[a] < app.move_pos_cnt[a]) {
        int g, h;
        g = app.move_pos_x[a][app.move_pos_idx[a]];
        h = app.move_pos_y[a][app.move_pos_idx[a]];
        if (ptype == 201) {
          // Waypoints of slot 201 are converted through scroll_base_x_get and scroll_base_y_get
          // with 60 before use as the target.
          g = scroll_base_x_get(app, g, 60);
          h = scroll_base_y_get(app, h, 60);
        }
        app.view_object_x = g;
        app.view_object_y = h;
        if (app.move_jmp[a][app.move_pos_idx[a]] != 0) {
          app.view_x = g;
          app.view_y = h;
        }
        app.view_spd = app.move_spd[a][app.move_pos_idx[a]];
        app.move_wait_time[a] = app.move_wait[a][app.move_pos_idx[a]];
        app.move_pos_idx[a]++;

        // Frees the slot in the same call when this was the last waypoint, there is no wait or
        // loop, and the camera already sits on the target.
        if (app.move_lop_flg[a] == 0 && app.move_wait_time[a] == 0 && app.move_pos_idx[a] >= app.move_pos_cnt[a] && app.view_x == app.view_object_x && app.view_y == app.view_object_y) {
          move_chr_kill(app, ptype);
        }
      } else if (app.move_lop_flg[a] != 0) {
        app.move_pos_idx[a] = 0;
      } else {
        move_chr_kill(app, ptype);
      }
    }
  }

  void world_map_show_init(GameLib app) {
    // Loads the image set before the scale factors used for the world map view are set.
    image_ptn_set_name_png(app,  "set", 1, null, -1, 11, KEY_ALL_WORK_IDX);
    app.map_scale_f = 0.05740741f;
    app.map_scale_f2 = 0.057380952f;
  }

}
