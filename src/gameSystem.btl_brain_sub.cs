/*
 * Battle-side helpers: copying 14-entry rows into app.job_brain_tbl, checking whether a skill's
 * status slots still have a target, choosing a party member for an item, sorting party slots by a
 * stat, scaling normal-attack damage by flags and equipment, and queuing split drain or heal
 * visuals. skill_kouka_tag_chk uses stat_ijyou_chr_num_chk, which scans the monster slots from
 * btl_ply_max up to btl_chr_max. item_kouka_chr_chk first fills app.sort_chr_tbl through
 * param_chr_sort_set and then reads it. Several decisions read app.scr_hensu at 269 + slot for a
 * character id and at 1013 + that id for a per-character value, where 0 or 99 turns on extra
 * behaviour.
 */
using UnityEngine;

public partial class gameSystem {

  /// <summary>
  /// Per-character offset added to three times a row selector to pick a row of job_brain_tbl_sub.
  /// </summary>
  int[] chr_brain_idx_tbl;
  sbyte[,] job_brain_tbl_sub;
  /// <summary>
  /// Indexed by a skill effect value minus 4, for values 4 to 7; the paired _tim_ table gives the
  /// counter column in btl_chr_stat_counter.
  /// </summary>
  int[] sta_dowm_flg_tbl;
  int[] sta_dowm_tim_flg_tbl;
  /// <summary>
  /// Indexed by a skill effect value minus 8; the paired _tim_ table gives the counter column.
  /// </summary>
  int[] sta_ijyou_flg_tbl;
  int[] sta_ijyou_tim_flg_tbl;

  /// <summary>
  /// Returns 1 when neither effect slot (skill columns 8 and 9) finds a character the effect can
  /// land on, else 0. A specific tag is checked alone; if it already has the status, the first
  /// fitting monster becomes app.Attack_Target and the result is 0. When skill column 3 is at least
  /// KEY_DIR_0, the check covers all monsters and no target is moved.
  /// </summary>
  int skill_kouka_tag_chk( GameLib app , int skl_idx , int tag , int chr_idx ){
    int a = 0;
    int b = tag;
    if (skill_data_tbl[skl_idx][3] >= KEY_DIR_0) {
      b = -1;
    }
    for (var i = 0; i < 2; i++) {
      var c = 8 + i;
      if (skill_data_tbl[skl_idx][c] >= 4 && skill_data_tbl[skl_idx][c] <= KEY_DIR_1) a = 0;
      if (skill_data_tbl[skl_idx][c] >= 4 && skill_data_tbl[skl_idx][c] <= 7) {
        if (stat_ijyou_chr_num_chk(app, sta_dowm_flg_tbl[skill_data_tbl[skl_idx][c] - 4], 0, sta_dowm_tim_flg_tbl[skill_data_tbl[skl_idx][c] - 4], b, chr_idx) == 0) {
          a = 1;
          if (b != -1) {
            int d = stat_ijyou_chr_num_chk(app, sta_dowm_flg_tbl[skill_data_tbl[skl_idx][c] - 4], 0, sta_dowm_tim_flg_tbl[skill_data_tbl[skl_idx][c] - 4], -2, chr_idx);
            if (d != -1) {
              app.Attack_Target = (short) d;

              a = 0;
            }
          }
        }
      } else if (skill_data_tbl[skl_idx][c] >= 8 && skill_data_tbl[skl_idx][c] <= KEY_DIR_1 && stat_ijyou_chr_num_chk(app, sta_ijyou_flg_tbl[skill_data_tbl[skl_idx][c] - 8], 0, sta_ijyou_tim_flg_tbl[skill_data_tbl[skl_idx][c] - 8], b, chr_idx) == 0) {
        a = 1;
        if (b != -1) {
          int d = stat_ijyou_chr_num_chk(app, sta_ijyou_flg_tbl[skill_data_tbl[skl_idx][c] - 8], 0, sta_ijyou_tim_flg_tbl[skill_data_tbl[skl_idx][c] - 8], -2, chr_idx);
          if (d != -1) {
            app.Attack_Target = (short) d;

            a = 0;
          }
        }
      }
      // A slot that succeeded, or a first slot with no status value, stops the loop, so the second
      // slot is only checked after the first one failed.
      if (a == 0) {
        break;
      }
    }
    return a;
  }

  /// <summary>
  /// Returns 1 if the status bits in stat can still land: checks tag alone when tag &gt;= 0,
  /// otherwise scans the living monsters. mode 0 tests btl_chr_stat and any other mode tests
  /// btl_chr_flg2. With tag -2 it returns the first matching monster index, or -1 if there is none.
  /// </summary>
  int stat_ijyou_chr_num_chk( GameLib app , int stat , int mode , int con_flg , int tag , int chr_idx ){
    if (tag <= -1) {
      var b = 0;
      for (var i = app.btl_ply_max; i < app.btl_chr_max; i++) {
        if (app.btl_chr_hp[i] > 0) {
          var c = app.btl_chr_flg2[i];
          if (mode == 0) {
            c = app.btl_chr_stat[i];
          }
          if ((c & stat) == 0) {
            if (tag == -2) {
              return i;
            }
            b++;
          } else if (con_flg != -1) {
            // A character that already has the status still counts while its con_flg counter is
            // above zero, but only when the caller's per-character value is 0 or 99.
            if (app.scr_hensu[1013 + app.scr_hensu[269 + chr_idx]] == 0 || app.scr_hensu[1013 + app.scr_hensu[269 + chr_idx]] == 99) {
              if (app.btl_chr_stat_counter[i][con_flg] > 0) {
                if (tag == -2) {
                  return i;
                }
                b++;
              }
            }
          }
        }
      }
      // With that value at 0 or 99, one matching monster is enough; otherwise every monster
      // (btl_mst_max of them) must match.
      if (app.scr_hensu[1013 + app.scr_hensu[269 + chr_idx]] == 0 || app.scr_hensu[1013 + app.scr_hensu[269 + chr_idx]] == 99) {
        if (b > 0) {
          return 1;
        }
      } else if (b == app.btl_mst_max) {
        return 1;
      }
    } else {
      var c = app.btl_chr_flg2[tag];
      if (mode == 0) {
        c = app.btl_chr_stat[tag];
      }
      if ((c & stat) == 0) {
        return 1;
      }
      if (con_flg != -1) {
        if (app.scr_hensu[1013 + app.scr_hensu[269 + chr_idx]] == 0 || app.scr_hensu[1013 + app.scr_hensu[269 + chr_idx]] == 99) {
          if (app.btl_chr_stat_counter[tag][con_flg] > 0) {
            return 1;
          }
        }
      }
    }
    if (tag == -2) {
      return -1;
    }
    return 0;
  }

  int support_item_tag_set( GameLib app ){
	  return -1;
  }

  /// <summary>
  /// Reads the flags in item_effect_no_tbl column 2. Bit 8192, 16384 or 32768 picks the sort mode
  /// (def, agl or mdef); otherwise it sorts by str. It returns the first living party member, in
  /// sorted order, that lacks the status bit paired with the item's flag (4096→2, 8192→4, 16384→1,
  /// 32768→8), or -1.
  /// </summary>
  int item_kouka_chr_chk( GameLib app , int i_idx ){
    var a = -1;
    var b = item_effect_no_tbl[i_idx][2];
    var c = 0;
    if ((b & 8192) != 0) {
      c = 1;
    } else if ((b & 16384) != 0) {
      c = 2;
    } else if ((b & 32768) != 0) {
      c = 3;
    }
    param_chr_sort_set(app, c);
    for (var d = 0; d < app.btl_ply_max; d++) {
      if (app.btl_chr_hp[app.sort_chr_tbl[d]] > 0) {
        if ((b & 4096) != 0 && (app.btl_chr_stat[app.sort_chr_tbl[d]] & 2) == 0) {
          a = app.sort_chr_tbl[d];
          break;
        }
        if ((b & 8192) != 0 && (app.btl_chr_stat[app.sort_chr_tbl[d]] & 4) == 0) {
          a = app.sort_chr_tbl[d];
          break;
        }
        if ((b & 16384) != 0 && (app.btl_chr_stat[app.sort_chr_tbl[d]] & 1) == 0) {
          a = app.sort_chr_tbl[d];
          break;
        }
        if ((b & 32768) != 0 && (app.btl_chr_stat[app.sort_chr_tbl[d]] & 8) == 0) {
          a = app.sort_chr_tbl[d];
          break;
        }
      }
    }
    return a;
  }

  /// <summary>
  /// Insertion sort of party slots 0 to btl_ply_max-1 into app.sort_chr_tbl, with ties kept in slot
  /// order. Mode 0 puts the highest str first, and modes 1-3 put the lowest stat first; for example
  /// def 30, 10, 20 gives 1, 2, 0. Any other mode writes only entry 0.
  /// </summary>
  void param_chr_sort_set( GameLib app , int mode ){
    app.sort_chr_tbl[0] = 0;
    if (mode == 0) {
      // str
      for (var a = 1; a < app.btl_ply_max; a++) {
        int b;
        for (b = a - 1; b >= 0; b--) {
          if (app.btl_chr_str[app.sort_chr_tbl[b]] < app.btl_chr_str[a]) {
            app.sort_chr_tbl[b + 1] = app.sort_chr_tbl[b];
          } else {
            break;
          }
        }
        app.sort_chr_tbl[b + 1] =  (sbyte) a;
      }
    } else if (mode == 1) {
      // def
      for (var a = 1; a < app.btl_ply_max; a++) {
        int b;
        for (b = a - 1; b >= 0; b--) {
          if (app.btl_chr_def[app.sort_chr_tbl[b]] > app.btl_chr_def[a]) {
            app.sort_chr_tbl[b + 1] = app.sort_chr_tbl[b];
          } else {
            break;
          }
        }
        app.sort_chr_tbl[b + 1] =  (sbyte) a;
      }
    } else if (mode == 2) {
      // agl
      for (var a = 1; a < app.btl_ply_max; a++) {
        int b;
        for (b = a - 1; b >= 0; b--) {
          if (app.btl_chr_agl[app.sort_chr_tbl[b]] > app.btl_chr_agl[a]) {
            app.sort_chr_tbl[b + 1] = app.sort_chr_tbl[b];
          } else {
            break;
          }
        }
        app.sort_chr_tbl[b + 1] =  (sbyte) a;
      }
    } else if (mode == 3) {
      // mdef
      for (var a = 1; a < app.btl_ply_max; a++) {
        int b;
        for (b = a - 1; b >= 0; b--) {
          if (app.btl_chr_mdef[app.sort_chr_tbl[b]] > app.btl_chr_mdef[a]) {
            app.sort_chr_tbl[b + 1] = app.sort_chr_tbl[b];
          } else {
            break;
          }
        }
        app.sort_chr_tbl[b + 1] = (sbyte) a;
      }
    }
  }

  /// <summary>
  /// For each of the six slots holding a character id, it copies the 14-entry row d*3 +
  /// chr_brain_idx_tbl[id] from job_brain_tbl_sub; for example d 5 and offset 2 give row 17.
  /// </summary>
  void btl_brain_set( GameLib app ){
    for (var a = 0; a < 6; a++) {
      int c;
      var b = app.scr_hensu[269 + a];
      if (b >= 0) {
        var d = app.scr_hensu[1013 + b];
        // Slots 4 and 5 map the values 2, 4, 10 and 99 to row group 99.
        if (a >= 4) {
          if (d == 2 || d == 10 || d == 99 || d == 4 || d == 99) {
            d = 99;
          }
        }
        var e = d * 3 + chr_brain_idx_tbl[b];
        for (c = 0; c < 14; c++) {
          app.job_brain_tbl[b , c] = job_brain_tbl_sub[e , c];
        }
      }
    }
  }

  /// <summary>
  /// Same row formula as btl_brain_set, but with the selector given directly as no.
  /// </summary>
  void btl_brain_chg( GameLib app , int chr , int no ){
    var a = no * 3 + chr_brain_idx_tbl[chr];
    for (var b = 0; b < 14; b++) {
      app.job_brain_tbl[chr, b] = job_brain_tbl_sub[a, b];
    }
  }

  int drain_heal_efe_get( int skl_idx ){
    return KEY_DIR_14;
  }
  /// <summary>
  /// Sets the battle phase and resets request waits. For a skill whose column 8 is KEY_DIR_11, it
  /// targets the first queued actor p. When column 11 is 4 or more, it spreads chp = -damage over
  /// the living characters on p's side, each getting chp / count with a minimum of 1. Column 11
  /// value 5 uses a tenth of that with draw type 1, and 6 adds a quarter share as type 1.
  /// </summary>
  void stat_chg_draw( GameLib app , int idx , int damage , int dm_wait ){
    var a = 0;
    var b = 0;
    var c = 0;
    var dm = dm_wait;
    var chp = damage * -1;
    var p = app.btl_act_que_tbl[0];
    app.btl_pha = KEY_DIR_20;
    tag_req_wait_reset(app);
    if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_11) {
      app.Attack_Target = (short)p;
      if (skill_data_tbl[app.skillIdxSta][11] >= 4) {
        var i = 0;
        var j = app.btl_ply_max;
        b = 0;
        c = living_chr_get(app, 0);
        if (p >= app.btl_ply_max) {
          i = app.btl_ply_max;
          j = app.btl_chr_max;
          c = living_chr_get(app, 1);
        }
        dm = dm_wait;
        for (; i < j; i++) {
          var k = i;
          // A reflected hit is redirected onto p, and each reflection adds 10 more to the growing
          // delay, so the waits rise by 10, 20, 30 and so on.
          if (reflect_chk(app, idx) != 0 && i != p && app.btl_com_dat == 2) {
            app.btl_ref_draw_time[k] = 6;
            k = p;
            b += 10;
            dm += b;
          }
          if (app.btl_chr_hp[k] > 0 && (app.btl_chr_flg[k] & 524288) == 0) {
            if (!app.btl_auto_flg && app.sys_save[KEY_DIR_10] == 1) {
              efe_pos_set(app, k, 0);
              app.btl_req_wait_time[k] = (sbyte)dm;
              app.battle_efe_idx = (short) effect_request(drain_heal_efe_get(app.skillIdxSta), app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], k + 1, KEY_DIR_11 + app.btl_req_wait_time[k], btl_efe_size_get(app, k), tag_pos_vec_get(app, app.btl_act_que_tbl[0]), tag_pos_vec_get(app, idx));
            }
            if (ace_shade_chk(app, k) == 0 && chp != 0 && (app.btl_chr_flg[k] & 16777216) == 0) {
              if (skill_data_tbl[app.skillIdxSta][11] == 5) {
                // For example, chp 300 over 3 living characters gives 10 here, or 100 in the
                // normal branch plus 25 for column 11 value 6.
                a = chp / 10 / c;
                if (a <= 0) {
                  a = 1;
                }
                dam_draw_req(app, k, a, 1, KEY_DIR_8, KEY_DIR_12 + dm);
              } else {
                a = chp / c;
                if (a <= 0) {
                  a = 1;
                }
                dam_draw_req(app, k, a, 0, KEY_DIR_8, KEY_DIR_12 + dm);
                if (skill_data_tbl[app.skillIdxSta][11] == 6) {
                  a = (chp / c) >> 2;
                  if (a <= 0) {
                    a = 1;
                  }
                  dam_draw_req(app, k, a, 1, KEY_DIR_8, KEY_DIR_22 + dm);
                }
              }
            } else {
              dam_draw_req(app, k, 0, 0, KEY_DIR_8, KEY_DIR_12 + dm);
            }
          }
          // Staggers each following character's popup by 5.
          dm += 5;
        }
      }
      if (skill_data_tbl[app.skillIdxSta][11] == 3) {
        if (!app.btl_auto_flg && app.sys_save[KEY_DIR_10] == 1) {
          efe_pos_set(app, p, 0);
          app.battle_efe_idx = (short) effect_request(drain_heal_efe_get(app.skillIdxSta), app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], p + 1, KEY_DIR_12, btl_efe_size_get(app, p), tag_pos_vec_get(app, app.btl_act_que_tbl[0]), tag_pos_vec_get(app, idx));
        }
        chp = 0;
      } else if (chp > 0 && c == 0 && !app.btl_auto_flg && app.sys_save[KEY_DIR_10] == 1) {
        efe_pos_set(app, p, 0);
        app.battle_efe_idx = (short) effect_request(drain_heal_efe_get(app.skillIdxSta), app.efe_pos[0], app.efe_pos[1], app.efe_pos[2], p + 1, KEY_DIR_12, btl_efe_size_get(app, p), tag_pos_vec_get(app, app.btl_act_que_tbl[0]), tag_pos_vec_get(app, idx));
      }
    }
    app.btlaniTime = 0;
    app.btl_damage_point = 0;
  }

  /// <summary>
  /// Adds 1 to the combo count, or 2 if equipment 99 is fitted, and caps the count at 999.
  /// </summary>
  void skl_combo_num_add( GameLib app , int idx ){
    app.skl_combo_num++;
    if (chr_soubi_chk(app, idx, 99) != 0) {
      app.skl_combo_num++;
    }
    if (app.skl_combo_num > 999) {
      app.skl_combo_num = 999;
    }
  }

  /// <summary>
  /// Appends a language-specific suffix to the item's name. A nonzero mode logs it with
  /// btl_msg_log_set2, and mode 0 logs it with btl_msg_log_set and an empty second string.
  /// </summary>
  void item_kouka_msg_set( GameLib app , int item_no , int mode ){
    string tmp, tmpm;
    if (japan) {
      tmpm = "の効果発動！";
      tmp = item_nam_tbl[item_no] + tmpm;
    } else {
      tmpm = "'s effects unleashed!";
      tmp = e_item_nam_tbl[item_no] + tmpm;
    }
    if (mode != 0) {
      btl_msg_log_set2( app , tmp , KEY_DIR_16 );
    } else {
      btl_msg_log_set( app, tmp , string.Empty , KEY_DIR_16 );
    }
  }

  /// <summary>
  /// Scales a normal attack's damage in a long, then passes it through damage_counter_stop. Only
  /// the first fitted item in the 107/119/140/137/146 chain is applied, so a failed roll on 140
  /// still blocks 137. For example, 100 with flg2 bit 8192 and item 119 becomes 1200.
  /// </summary>
  int nor_atk_dam_chk_chk( GameLib app , int idx , int tag , int damage ){
    int b;
    long c = b = damage;
    if ((app.btl_chr_flg2[idx] & 8192) != 0) {
      c *= 4L;
    } else if ((app.btl_chr_flg2[idx] & 536870912) != 0) {
      c *= 3L;
    }
    if (chr_soubi_chk(app, idx, 107) != 0) {
      // The roll is srnd(app) % 100 against KEY_DIR_ANA_ALL: below it multiplies by 5, otherwise
      // the damage is halved.
      if (srnd(app) % 100 < KEY_DIR_ANA_ALL) {
        c *= 5L;
      } else {
        c /= 2L;
      }
    } else if (chr_soubi_chk(app, idx, 119) != 0) {
      c *= 3L;
    } else if (chr_soubi_chk(app, idx, 140) != 0) {
      if (srnd(app) % 100 < KEY_DIR_8) {
        c *= 5L;
        item_kouka_msg_set(app, 140, 1);
      }
    } else if (chr_soubi_chk(app, idx, 137) != 0) {
      if (tag >= app.btl_ply_max && (app.btl_mst_zoku[tag - app.btl_ply_max] & KEY_DIR_4) != 0 && srnd(app) % 100 < KEY_DIR_8) {
        c *= 4L;
        item_kouka_msg_set(app, 137, 1);
      }
    } else if (chr_soubi_chk(app, idx, 146) != 0 && tag >= app.btl_ply_max && (app.btl_mst_zoku[tag - app.btl_ply_max] & 6) != 0) {
      c *= 2L;
    }
    if ((app.btl_chr_flg3[idx] & 65536) != 0) {
      if (chr_soubi_chk(app, idx, 78) != 0) {
        if (srnd(app) % 100 < KEY_DIR_13) {
          c += c / 2L;
          item_kouka_msg_set(app, 78, 1);
        }
      } else if (chr_soubi_chk(app, idx, 87) != 0) {
        // The multiplier is 2, 3 or 4 from srnd(app) % 3.
        c *= 2 + srnd(app) % 3;
      }
    }
    if ((app.other_flg & 8) != 0 && chr_soubi_chk(app, idx, 248) != 0) {
      c *= 4L;
    }
    if (chr_soubi_chk(app, idx, 263) != 0) {
      // Multiplies by the tens digit of btl_chr_hp_write; 1257 gives 5, and a zero result is
      // raised to 1.
      c *= app.btl_chr_hp_write[idx] % 100 / 10;
      if (c == 0L) {
        c = 1L;
      }
    }
    // A party member whose slot holds character id 1 deals half damage.
    if (c > 1L && idx < app.btl_ply_max && app.scr_hensu[269 + idx] == 1) {
      c /= 2L;
    }
    damage = (int) c;
    damage = damage_counter_stop(app, damage, 0);
    // Nonzero input damage never ends at 0 or below.
    if (b != 0 && damage <= 0) {
      damage = 1;
    }
    return damage;
  }
}
