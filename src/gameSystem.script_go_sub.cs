/*
 * Advances the scenario script by one step. While a message is active or a wait is pending, it
 * reads message bytes from scr_data into at most three display lines (scr_msg for drawing, a_msg
 * for plain text). Along the way it acts on inline control sequences and embedded codes, then
 * handles the current wait state: choices, paging, effects, typing speed and key advance.
 * Otherwise it runs a bytecode interpreter over scr_data through get_scr_code, which sets flags
 * and variables, jumps, calls and returns through the ret_idx stack, and starts warps, effects and
 * sounds. The interpreter hands control to the message side by setting scr_msg_idx; the message
 * side hands it back by setting scr_msg_idx to -1 and saving its position in scr_msg_idx_mem.
 */
using UnityEngine;

public partial class gameSystem
{
  private int scr_go_sub(gameSystem.GameLib app, int mode)
  {
    var result = 0;
    var lineJoin = 0;
    if (app.scr_msg_idx != -1 || app.scr_msg_wait != 0)
    {
      // While map_name_pha is nonzero and scr_flg[71] is clear, message work is paused. Only a
      // running effect is advanced, and the method returns 1 without parsing.
      if (app.map_name_pha != 0 && app.scr_flg[71] == 0)
      {
        if (app.efe_draw_flg != 0)
        {
          // With bit 128 clear the effect is driven again; with it set the flag is cleared and the
          // effect is not driven.
          if ((app.efe_draw_flg & 128) == 0)
          {
            disp_efe_ctrl(app);
            return 1;
          }
          app.efe_draw_flg = 0;
        }
        return 1;
      }
      var numBp2 = 0;
      var isManPut = true;
      while (isManPut == true)
      {
        var chk = 1;
        var mf2 = 1;
        var numBps = 0;
        numBp2 = 0;
        var topMode = 0;
        while (true)
        {
          if (app.scr_msg_idx != -1)
          {
            // Masking with 255 reads each element as an unsigned byte value from 0 to 255.
            var code = app.scr_data[app.scr_msg_idx] & 255;
            // 255 followed by a byte of 252 or more ends the message block. The position is saved
            // in scr_msg_idx_mem, the index becomes -1, and the page waits (wait 1) unless
            // old_scr_msg_wait is set.
            if (code == 255 && (app.scr_data[app.scr_msg_idx + 1] & 255) >= 252)
            {
              if (app.old_scr_msg_wait == 0)
              {
                app.scr_msg_wait = 1;
              }
              app.scr_msg_idx_mem = app.scr_msg_idx;
              app.scr_msg_idx = -1;
            }
            if (app.scr_msg_idx != -1 && app.scr_msg_wait == 0)
            {
              numBp2 = 1;
              if (app.scr_msg_wait_cnt != 0)
              {
                app.scr_msg_wait_cnt--;
              }
              if (code == 0)
              {
                if (app.old_scr_msg_wait == 0)
                {
                  if (app.scr_msg_line < 3)
                  {
                    if (lineJoin == 0)
                    {
                      app.scr_msg_line++;
                    }
                    else
                    {
                      app.scr_msg[app.scr_msg_line] = string.Empty;
                      app.a_msg[app.scr_msg_line].Length = 0;
                      if (app.scr_msg_line == 0)
                      {
                        chk = 1;
                        numBps = 0;
                        numBp2 = 0;
                        mf2 = 1;
                      }
                    }
                  }
                  else
                  {
                    app.scr_msg_wait = 1;
                  }
                }
                app.scr_msg_idx++;
                lineJoin = 0;
              }
              else
              {
                var str = string.Empty;
                var addCnt = 0;
                var startIdx = app.scr_msg_idx;
                app.scr_msg_idx++;
                var nextCode = app.scr_data[app.scr_msg_idx] & 255;
                // Shift_JIS double-byte lead bytes (0x80–0x9F and 0xE0–0xFF). Both bytes become
                // one character, which counts as one unit of typing time and marks the page as
                // holding visible text.
                if (code >= 128 && (code < 160 || code >= 224))
                {
                  str = sjis_to_unicode(app.scr_data, app.scr_msg_idx - 1, 2);
                  app.scr_msg_idx++;
                  chk = 0;
                  app.msg_null_flg = 0;
                  addCnt = 1;
                  app.a_msg[app.scr_msg_line].Append(str);
                }
                else if (code == 92)
                {
                  if (nextCode == 71)
                  {
                    msg_game_set(app);
                    app.scr_msg_wait = 5;
                  }
                  else if (nextCode == 80)
                  {
                    str = "%@";
                    app.scr_msg_idx++;
                    app.sel_cnt++;
                    if (app.rnd_line_sta > app.scr_msg_line)
                    {
                      app.rnd_line_sta = app.scr_msg_line;
                    }
                    if (app.rnd_line_end < app.scr_msg_line)
                    {
                      app.rnd_line_end = app.scr_msg_line;
                    }
                  }
                  else if (nextCode == 85)
                  {
                    var depthCode = app.scr_data[app.scr_msg_idx + 1] & 255;
                    app.uin_sindo = 0;
                    if (depthCode >= KEY_DIR_SHARP && depthCode <= 57)
                    {
                      app.uin_sindo = (short)(depthCode - KEY_DIR_SHARP);
                      app.scr_msg_idx++;
                    }
                    app.uin_sindo++;
                    app.scr_msg_wait = 2;
                    app.scr_msg_idx++;
                    app.not_flip_cnt = 1;
                    if (app.shop_sel_wait != 0)
                    {
                      app.not_flip_cnt = app.shop_sel_wait;
                    }
                  }
                  else if (nextCode == 67)
                  {
                    app.can_idx = int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1));
                    app.scr_msg_idx += 2;
                  }
                  else if (nextCode == 82)
                  {
                    var lineCnt = app.rnd_line_end - app.rnd_line_sta + 1;
                    for (var i = 0; i < lineCnt; i++)
                    {
                      app.rnd_msg_tmp[i] = app.scr_msg[app.rnd_line_sta + i];
                    }
                    if (lineCnt == 2)
                    {
                      app.rnd_idx = srnd(app) & 1;
                    }
                    else
                    {
                      app.rnd_idx = srnd(app) & 7;
                    }
                    for (var i = 0; i < lineCnt; i++)
                    {
                      app.scr_msg[app.rnd_line_sta + i] = app.rnd_msg_tmp[rnd_sel_tbl[app.rnd_idx][i]];
                    }
                    app.scr_msg_idx++;
                  }
                  else if (nextCode == 84)
                  {
                    app.kaiwa_sel_flg = 1;
                    app.kaiwa_time = 0;
                    app.kaiwa_time_add = (sbyte)int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 3));
                    app.kaiwa_time_add = (sbyte)(app.kaiwa_time_add / 10);
                    if (app.kaiwa_time_add > KEY_DIR_18)
                    {
                      app.kaiwa_time_add = KEY_DIR_18;
                    }
                    app.scr_msg_idx += 4;
                  }
                  else if (nextCode == 83)
                  {
                    app.sel_idx = (sbyte)int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1));
                    app.scr_msg_idx += 2;
                    // Presets the cursor to a one-digit option and clears column 2 of that
                    // option's uin_posi entry.
                    app.uin_posi[(int)app.sel_idx][2] = 0;
                  }
                  else if (nextCode == 75 || nextCode == 78)
                  {
                    if (nextCode == 78)
                    {
                      app.mov_next_chk = true;
                    }
                    app.scr_msg_idx++;
                    if (app.top_msg_flg == 0)
                    {
                      app.scr_msg_wait = 1;
                      // A page that held only embedded codes skips the key wait. Wait 4 runs those
                      // codes at once, and when every code was kind 106 (mf2 still 1), wait 6 also
                      // starts the next message in this same call.
                      if (chk != 0 && numBps != 0)
                      {
                        app.scr_msg_wait = 4;
                        if (mf2 == 1)
                        {
                          app.scr_msg_wait = 6;
                        }
                      }
                    }
                    else
                    {
                      var stringBuilder = new System.Text.StringBuilder();
                      del_msg_com(app, app.scr_msg[app.scr_msg_line]);
                      del_msg_str(app, stringBuilder, app.scr_msg[app.scr_msg_line]);
                      app.scr_msg[app.scr_msg_line] = stringBuilder.ToString();
                      if (app.scr_msg_line > 0)
                      {
                        app.scr_msg[app.scr_msg_line - 1] += app.scr_msg[app.scr_msg_line];
                        app.scr_msg[app.scr_msg_line] = string.Empty;
                        app.scr_msg_line = 0;
                      }
                      app.top_msg_flg = 2;
                      topMode = 0;
                    }
                  }
                  else if (nextCode == 87)
                  {
                    // Pause: wait 1 holds the page, and scr_msg_wait_cnt limits parsing to one
                    // byte per call until it runs down.
                    app.scr_msg_wait_cnt = KEY_DIR_18;
                    app.scr_msg_wait = 1;
                    app.scr_msg_idx++;
                  }
                  else if (nextCode == 77)
                  {
                    app.uin_cnt_max = (sbyte)int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1));
                    app.scr_msg_idx += 2;
                  }
                  else if (nextCode == 69)
                  {
                    // Ends the message early in the same way as the end marker, but uses wait 4
                    // when the page held only embedded codes, so those codes run without a key
                    // press.
                    app.scr_msg_idx_mem = app.scr_msg_idx;
                    app.scr_msg_idx = -1;
                    if (app.old_scr_msg_wait == 0)
                    {
                      app.scr_msg_wait = 1;
                    }
                    if (chk != 0 && numBps != 0)
                    {
                      app.scr_msg_wait = 4;
                    }
                  }
                  else if (nextCode >= KEY_DIR_SHARP && nextCode <= 57)
                  {
                    // A digit in the depth range makes the next line terminator overwrite the
                    // current line.
                    lineJoin = 1;
                  }
                }
                else
                {
                  // Single-byte character. KEY_DIR_25 instead opens an embedded code: bytes are
                  // gathered into str, starting with the opener, until another KEY_DIR_25
                  // (consumed, not added), a 0 or a 255 (neither consumed). The first gathered
                  // byte is the code's kind.
                  str = sjis_to_unicode(app.scr_data, app.scr_msg_idx - 1, 1);
                  if (code == KEY_DIR_25)
                  {
                    var isEnd = 0;
                    var isCodeStr = 0;
                    var isNum = 0;
                    code = app.scr_data[app.scr_msg_idx] & 255;
                    // Any embedded code counts as code content. Kinds other than 110 and 98 add
                    // only markup to scr_msg, with addCnt 0 and nothing appended to a_msg.
                    numBps = 1;
                    if (code != 106)
                    {
                      mf2 = 0;
                    }
                    if (code == 110)
                    {
                      isNum = 1;
                    }
                    else if (code == 84)
                    {
                      app.top_msg_flg = 1;
                      topMode = 1;
                    }
                    else if (code == 98)
                    {
                      isCodeStr = 1;
                    }
                    do
                    {
                      code = app.scr_data[app.scr_msg_idx] & 255;
                      if (code != 0 && code != 255)
                      {
                        if (code != KEY_DIR_25)
                        {
                          var stringBuilder = new System.Text.StringBuilder();
                          stringBuilder.Append(str);
                          stringBuilder.Append(sjis_to_unicode(app.scr_data, app.scr_msg_idx, 1));
                          str = stringBuilder.ToString();
                        }
                        else
                        {
                          isEnd = 1;
                        }
                        app.scr_msg_idx++;
                      }
                      else
                      {
                        isEnd = 1;
                      }
                    } while (isEnd == 0);
                    if (isNum != 0)
                    {
                      // str[2] picks the source and str[3] the length. For example, source digit 3
                      // with length 5 gives the first 5 characters of ply_name_tbl[3], with the
                      // length cut to the name's length. Source 8 gives a 64-bit variable or
                      // btl_total_dam, depending on scr_flg[176]. Higher sources choose by
                      // scr_flg[175] between three numbers, and for any other value of
                      // scr_flg[175] the raw code text stays.
                      code = int.Parse(str.Substring(2, 1));
                      var len = int.Parse(str.Substring(3, 1));
                      if (code < 8)
                      {
                        if (len > app.ply_name_tbl[code].Length)
                        {
                          len = app.ply_name_tbl[code].Length;
                        }
                        str = app.ply_name_tbl[code].Substring(0, len);
                      }
                      else if (code == 8)
                      {
                        if (app.scr_flg[176] != 0)
                        {
                          str = string.Empty + slong_get(app, app.scr_hensu, 1079);
                        }
                        else
                        {
                          str = string.Empty + app.btl_total_dam;
                        }
                      }
                      else if (app.scr_flg[175] == 2)
                      {
                        str = get_str_large_num(app, app.btl_get_kp);
                      }
                      else if (app.scr_flg[175] == 1)
                      {
                        str = get_str_large_num(app, app.scr_hensu[764] + 1);
                      }
                      else if (app.scr_flg[175] == 0)
                      {
                        str = get_str_large_num(app, app.btl_toppa_klv + 1);
                      }
                      // The display width is the length of the inserted text, so typing time grows
                      // with it.
                      addCnt = str.Length;
                      app.a_msg[app.scr_msg_line].Append(str);
                    }
                    else if (isCodeStr != 0)
                    {
                      var workIdx = int.Parse(str.Substring(2, 1));
                      var workStr = str = app.code_put_work_str[workIdx];
                      addCnt = str.Length;
                      if (str.IndexOf("%C") >= 0)
                      {
                        var pos = str.IndexOf("%C", 3);
                        workStr = str.Substring(3, pos - 3);
                        addCnt = workStr.Length;
                        app.code_put_work_str[workIdx] = workStr;
                      }
                      str = "%w2";
                      app.a_msg[app.scr_msg_line].Append(workStr);
                    }
                  }
                  else
                  {
                    // A plain character counts as one unit and marks the page as holding visible
                    // text.
                    chk = 0;
                    app.msg_null_flg = 0;
                    addCnt = 1;
                    app.a_msg[app.scr_msg_line].Append(str);
                  }
                  // Once top-message mode is on and this pass did not switch it on, the mode ends
                  // here. The page goes to wait 4 so its codes run, and the index is rewound to
                  // startIdx so this byte is parsed again as the start of the next page.
                  if (app.top_msg_flg != 0 && topMode == 0)
                  {
                    app.top_msg_flg = 0;
                    app.scr_msg_wait = 4;
                    topMode = 2;
                    app.scr_msg_idx = startIdx;
                  }
                }
                // Cleared after any non-terminator byte, so the next zero byte advances the line
                // again.
                app.old_scr_msg_wait = 0;
                // Text is added only outside top-message mode and within the three lines. cnt_max
                // grows by KEY_DIR_8 per character, which sets how long typing takes.
                if (app.top_msg_flg != 2 && topMode != 2 && app.scr_msg_line < 3)
                {
                  var stringBuilder = new System.Text.StringBuilder();
                  stringBuilder.Append(app.scr_msg[app.scr_msg_line]);
                  stringBuilder.Append(str);
                  app.scr_msg[app.scr_msg_line] = stringBuilder.ToString();
                  app.scr_msg_cnt[app.scr_msg_line] += addCnt;
                  app.scr_msg_cnt_max += addCnt * KEY_DIR_8;
                }
              }
            }
          }
          // Leaves the parse loop when the message is done. Outside mode 1 it also leaves after a
          // single byte when typing speed, a wait or the wait counter is nonzero. With speed 0 and
          // no waits, a whole page is parsed in one call.
          if (app.scr_msg_idx == -1 || (mode != 1 && (app.scr_msg_spd != 0 || app.scr_msg_wait != 0 || app.scr_msg_wait_cnt != 0)))
          {
            break;
          }
        }
        var continueMsg = 0;
        // Wait 6 runs the page's codes with scr_msg_code_set, moves to the next message with
        // next_msg_set, and parses again in the same call.
        if (app.scr_msg_wait == 6)
        {
          scr_msg_code_set(app);
          next_msg_set(app, 0);
          continueMsg = 1;
        }
        if (continueMsg != 0)
        {
          continue;
        }
        isManPut = false;
      }
      // The soft key labels stay only in wait 5; every other state clears them, and the input
      // checks below set them again when they apply.
      if (app.scr_msg_wait != 5)
      {
        app.sftKeyChg = 0;
        app.sftKeyChg2 = 0;
      }
      app.cptDrw |= app.msgFlg;
      // While an effect with low bits 1 to 3 is drawing, or effect requests exceed tefe_lock_cnt
      // outside gamPha KEY_DIR_MAX, bits 8 and 3 of cptDrw are cleared (-521 is ~520), unless
      // mov_next_flg is set.
      if ((app.efe_draw_flg & 127) == 2 || (app.efe_draw_flg & 127) == 3 || (app.efe_draw_flg & 127) == 1 || shared_data.effect_req_cnt > app.tefe_lock_cnt && app.gamPha != KEY_DIR_MAX)
      {
        if (!app.mov_next_flg)
        {
          app.cptDrw &= -521;
        }
      }
      if (mode == 0)
      {
        app.map_rewrite_flg = 1;
        // Double-tap skip, only in scene types 4 and KEY_DIR_10 and only once (scr_flg[136]
        // becomes 2). It drops the current message, moves on with next_msg_set mode 1, caps column
        // 6 of each top_msg_tbl entry at 2, hides entries whose column 5 is positive by setting
        // column 0 to 9999 and clearing their text, and ends the frame.
        if (app.scr_flg[137] == 0 && (app.scr_hensu[3] == 4 || app.scr_hensu[3] == KEY_DIR_10) && app.mes_worp_flg == 0 && app.scr_hensu[276] == 0 && app.scr_flg[136] == 0)
        {
          app.sftKeyChg = KEY_DIR_5;
          if (double_touch_chk(-1))
          {
            snd_req_sub(app, 14, 1);
            app.scr_flg[136] = 2;
            app.old_scr_msg_wait = 0;
            app.scr_msg_wait = 1;
            app.scr_msg_idx = -1;
            app.move_chr_cnt = 0;
            app.move_act_flg = 0;
            next_msg_set(app, 1);
            for (var i = 0; i < KEY_DIR_18; i++)
            {
              if (app.top_msg_tbl[i][6] > 2)
              {
                app.top_msg_tbl[i][6] = 2;
              }
              if (app.top_msg_tbl[i][5] > 0)
              {
                app.top_msg_tbl[i][0] = 9999;
                app.top_msg[i] = string.Empty;
              }
            }
            double_touch_init(false);
            return 1;
          }
        }
        // The history button (joyTrg bit 512 or the touch check) works only when none of the
        // listed modes is active. It opens the history with rireki_init and returns 1. In a
        // choice, uin_cnt is saved to uin_cnt_copy and zeroed; in waits 3 and 4, the message draw
        // bits are removed.
        if (app.scr_flg[177] == 0 && app.scr_flg[136] != 2 && app.rireki_disp_flg == 0 && app.yad_plate_flg == 0 && app.scr_hensu[277] != 5 && app.scr_hensu[301] == 0 && app.scr_msg_shop_msg_flg == 0 && app.scr_hensu[277] != 8 && app.scr_hensu[277] != 9 && app.scr_hensu[277] != 4 && (app.scr_hensu[276] == 0 || app.scr_hensu[277] != 0 && app.scr_hensu[277] != 2))
        {
          app.sftKeyChg2 = KEY_DIR_29;
          if ((app.joyTrg & 512L) != 0L || hp_history_btn_chk() == true)
          {
            snd_req_sub(app, 14, 1);
            rireki_init(app);
            if (app.scr_msg_wait == 2)
            {
              if (app.uin_cnt > 0)
              {
                app.uin_cnt_copy = app.uin_cnt;
              }
              app.uin_cnt = 0;
            }
            else if (app.scr_msg_wait == 3 || app.scr_msg_wait == 4)
            {
              app.cptDrw &= ~app.msgFlg;
            }
            return 1;
          }
        }
        if (app.scr_msg_wait == 2)
        {
          if (app.uin_cnt > 0)
          {
            var isCancel = false;
            var selState = 0;
            if (app.scr_msg_sel_wait == 0)
            {
              if ((app.mnuFlg & KEY_DIR_4) != 0)
              {
                var keyMask = SYS_KEY_BUTTON_ON;
                app.sftKeyChg = 3;
                if ((app.joyTrg & keyMask) != 0L)
                {
                  // Cancel from a menu picks can_idx when the script gave one. Otherwise it picks
                  // sel_cnt / 2 - 1 when there are at least 4 markers, for example 6 markers give
                  // 2, and option 0 when there are fewer.
                  if (app.can_idx == -1)
                  {
                    if (app.sel_cnt >= 4)
                    {
                      app.sel_idx = (short)(app.sel_cnt / 2 - 1);
                    }
                    else
                    {
                      app.sel_idx = 0;
                    }
                  }
                  else
                  {
                    app.sel_idx = (short)app.can_idx;
                  }
                  isCancel = true;
                }
              }
              else if (app.scr_hensu[3] == KEY_DIR_11 || app.scr_hensu[3] == KEY_DIR_12 || app.scr_hensu[3] == KEY_DIR_13 || app.scr_hensu[3] == KEY_DIR_19 || app.scr_hensu[3] == KEY_DIR_20 || app.scr_hensu[3] == KEY_DIR_18 || app.scr_hensu[3] == KEY_DIR_24)
              {
                var keyMask = SYS_KEY_BUTTON_ON;
                app.sftKeyChg = 4;
                if ((app.joyTrg & keyMask) != 0L)
                {
                  // In the listed scene types, cancel picks option 9 for KEY_DIR_18 and option 2
                  // for the others.
                  if (app.scr_hensu[3] == KEY_DIR_18)
                  {
                    app.sel_idx = 9;
                  }
                  else
                  {
                    app.sel_idx = 2;
                  }
                  isCancel = true;
                }
              }
              else if (app.scr_hensu[3] == 4 && app.scr_flg[KEY_DIR_ALL] != 0)
              {
                app.sftKeyChg = 3;
                if ((app.joyTrg & _KEY_DIR_SOFT1) != 0L)
                {
                  app.sel_idx = 9;
                  isCancel = true;
                }
              }
              // Direct option keys (joyTrg bits 12–14, mask 28672) work only while none of the
              // joyCnt bits in 1225 are held and no cancel happened. Pressing the option already
              // selected confirms it. Otherwise, in the listed modes the key only moves the cursor
              // with a sound; in the rest it confirms at once.
              if ((app.joyCnt & 1225L) == 0L && !isCancel && (app.joyTrg & 28672L) != 0L)
              {
                var keyIdx = get_sc_key_idx(app.joyTrg & 28672L);
                if (app.sel_idx == keyIdx)
                {
                  selState = 1;
                }
                else if (touch_mode == 0 || app.scr_hensu[3] == 4 || app.scr_hensu[3] == KEY_DIR_10 || app.yad_plate_flg == 2)
                {
                  snd_req_sub(app, KEY_DIR_1, 1);
                }
                else
                {
                  selState = 1;
                }
                app.sel_idx = (short)keyIdx;
              }
            }
            else
            {
              app.scr_msg_sel_wait--;
              if (app.scr_msg_sel_wait == 0)
              {
                selState = 2;
              }
            }
            if (app.scr_msg_sel_wait == 0 && app.scr_msg_draw_chk == 0)
            {
              // A decision needs no running delay and scr_msg_draw_chk at 0. It fires on cancel, a
              // direct key result, the select key, or the timed choice reaching 270.
              if (isCancel || selState != 0 || (app.joyTrg & _KEY_DIR_SELECT) != 0L || (app.kaiwa_sel_flg != 0 && app.kaiwa_time >= 270))
              {
                // In ordinary menus a first confirmation only plays sound 14 and starts the delay;
                // the choice is applied when the delay ends (selState 2). Cancels, shop messages
                // and other yad_plate_flg values skip the delay and commit at once.
                if (selState != 2 && !isCancel && app.scr_msg_shop_msg_flg == 0 && (app.yad_plate_flg == 0 || app.yad_plate_flg == 1 || app.yad_plate_flg == 2))
                {
                  if (!isCancel)
                  {
                    snd_req_sub(app, 14, 1);
                  }
                  else
                  {
                    snd_req_sub(app, KEY_DIR_3, 1);
                  }
                  if (selState != 0 || (app.joyTrg & _KEY_DIR_SELECT) != 0L)
                  {
                    app.scr_msg_sel_wait = KEY_DIR_3;
                  }
                }
                else
                {
                  // The sound plays only for commits caused by input in this call; a commit at the
                  // end of the delay is silent because the sound already played.
                  if (isCancel || selState == 1 || (selState == 0 && (app.joyTrg & _KEY_DIR_SELECT) != 0L))
                  {
                    if (!isCancel)
                    {
                      snd_req_sub(app, 14, 1);
                    }
                    else
                    {
                      snd_req_sub(app, KEY_DIR_3, 1);
                    }
                  }
                  app.scr_msg_wait = 0;
                  if (!isCancel)
                  {
                    // Maps the screen position back to the script's option, through the shuffle
                    // row when lines were shuffled, or reversed for shop and plate lists, for
                    // example with 4 options position 0 becomes 3. Cancel choices are used as they
                    // are.
                    if (app.rnd_idx != -1)
                    {
                      app.sel_idx = (short)rnd_sel_tbl[app.rnd_idx][(int)app.sel_idx];
                    }
                    else if (app.scr_msg_shop_msg_flg != 0 || (app.yad_plate_flg != 0 && app.yad_plate_flg != 2))
                    {
                      app.sel_idx = (short)(app.uin_cnt_max - 1 - app.sel_idx);
                    }
                  }
                  app.scr_hensu[4] = app.sel_idx;
                  // Jumps to message block 4000 + option + (depth − 1) × 10, so option 1 at depth
                  // 3 looks up 4021. Every per-message flag is then cleared so the reply starts
                  // clean.
                  app.scr_msg_idx = chk_scr_msg(app, app.scr_msg_idx, 4000 + app.sel_idx + (app.uin_sindo - 1) * 10);
                  scr_msg_clr(app);
                  app.scr_bgm_req_flg = 0;
                  app.scr_snd_req_flg = 0;
                  app.mes_medal_flg = 0;
                  app.mes_gold_flg = 0;
                  app.mes_vib_flg = 0;
                  app.mes_fuki_bit = 0;
                  app.tefe_set_flg = 0;
                  app.top_msg_set_flg = 0;
                  app.item_clr_flg = 0;
                  app.item_set_flg = 0;
                  app.mes_befe_bit = 0;
                  app.mes_hen_bit = 0;
                  app.mes_flg_bit = 0;
                  app.mes_flg_hen_rnd_cnt = 0;
                  app.mes_flg_hen_rnd_bit = 0;
                  app.mes_kakin_point_flg = 0;
                  // Clears bit 3 (value 8) of cptDrw.
                  app.cptDrw &= -9;
                  if (app.scr_hensu[7] == 0)
                  {
                    app.map_rewrite_flg = 1;
                  }
                  bup_set(app, 0, 3);
                  // Typing is held for a moment after a choice: 3 by default, none in scene
                  // KEY_DIR_21, 4 in scenes KEY_DIR_11 and KEY_DIR_12.
                  app.not_flip_cnt = 3;
                  if (app.scr_hensu[3] == KEY_DIR_21)
                  {
                    app.not_flip_cnt = 0;
                  }
                  else if (app.scr_hensu[3] == KEY_DIR_11 || app.scr_hensu[3] == KEY_DIR_12)
                  {
                    app.not_flip_cnt = 4;
                  }
                  if ((app.mnuFlg & USER_KEY_BUTTON_MAX) != 0)
                  {
                    // When the menu bit is set, the bit of value 64 is cleared in both mnuFlg and
                    // cptDrw, cur_col is restored from last_cur_col, and the map is redrawn.
                    app.mnuFlg &= -65;
                    app.cptDrw &= -65;
                    app.cur_col = app.last_cur_col;
                    app.map_rewrite_flg = 1;
                  }
                }
              }
              else if (app.scr_msg_shop_msg_flg != 0 || app.yad_plate_flg == 1 || app.scr_hensu[277] == 5)
              {
                // Cursor movement wraps modulo uin_cnt / 2. With uin_cnt 8 there are 4 positions:
                // from 3 the next step goes to 0, and from 0 a step back goes to 3. Shop, plate
                // and scene-277 value 5 lists use joyCnt bits 64 and 128; the others use bits 8
                // and 1.
                if ((app.joyCnt & 64L) != 0L)
                {
                  app.sel_idx++;
                  app.sel_idx = (short)(app.sel_idx % (app.uin_cnt / 2));
                  snd_req_sub(app, KEY_DIR_1, 1);
                }
                else if ((app.joyCnt & 128L) != 0L)
                {
                  app.sel_idx--;
                  if (app.sel_idx < 0)
                  {
                    app.sel_idx += (short)(app.uin_cnt / 2);
                  }
                  snd_req_sub(app, KEY_DIR_1, 1);
                }
              }
              else if ((app.joyCnt & 8L) != 0L)
              {
                app.sel_idx++;
                app.sel_idx = (short)(app.sel_idx % (app.uin_cnt / 2));
                snd_req_sub(app, KEY_DIR_1, 1);
              }
              else if ((app.joyCnt & 1L) != 0L)
              {
                app.sel_idx--;
                if (app.sel_idx < 0)
                {
                  app.sel_idx += (short)(app.uin_cnt / 2);
                }
                snd_req_sub(app, KEY_DIR_1, 1);
              }
            }
            // uin_cnt_copy keeps the last count so it survives the reset that follows.
            app.uin_cnt_copy = app.uin_cnt;
          }
          app.uin_cnt = 0;
        }
        else if (app.scr_msg_wait == 5)
        {
          // Wait 5 ends only when scr_hensu[276] becomes 1. The flag is then cleared, the next
          // message is started, and all choice state is reset.
          if (app.scr_hensu[276] == 1)
          {
            app.scr_hensu[276] = 0;
            next_msg_set(app, 0);
            bup_init(app);
            app.uin_cnt_copy = 0;
            app.uin_cnt_max = 0;
            app.uin_cnt = 0;
            app.sel_idx = 0;
            app.uin_sindo = 0;
            app.map_rewrite_flg = 1;
            app.cptDrw &= -9;
          }
        }
        else if (app.scr_msg_wait == 3)
        {
          // Wait 3 follows a page of codes. It drives a running effect first, then, once effect
          // requests are done, waits for character movement to end (count 0, or 1 with a pending
          // after-event) or for an automatic advance, before starting the next message.
          if (app.efe_draw_flg != 0)
          {
            if ((app.efe_draw_flg & 128) == 0)
            {
              disp_efe_ctrl(app);
            }
            else
            {
              app.efe_draw_flg = 0;
            }
          }
          else if (shared_data.effect_req_cnt <= app.tefe_lock_cnt)
          {
            if (app.move_chr_cnt == 0 || (app.move_aft_eve != -1 && app.move_chr_cnt == 1) || app.mov_next_chk)
            {
              if (app.mov_next_chk)
              {
                app.mov_next_flg = true;
                app.mov_next_chk = false;
              }
              next_msg_set(app, 0);
            }
          }
          app.cptDrw &= ~app.msgFlg;
        }
        else if (app.scr_msg_wait == 4)
        {
          // Runs the page's embedded codes, clears the display, and sets old_scr_msg_wait so the
          // terminator right after is skipped. It then moves to wait 3 so the next call waits for
          // any effects and movement those codes started.
          scr_msg_code_set(app);
          app.cptDrw &= ~app.msgFlg;
          app.old_scr_msg_wait = 1;
          scr_msg_clr(app);
          app.scr_msg_wait = 3;
          mes_chr_make_chk(app);
        }
        else
        {
          // Waits 0 and 1. Key advance is allowed only when nothing was parsed this call, no
          // effect is drawing and effect requests are done (or gamPha is KEY_DIR_MAX).
          if (numBp2 == 0 && (app.efe_draw_flg == 0 || (app.efe_draw_flg & 128) != 0) && (shared_data.effect_req_cnt <= app.tefe_lock_cnt || app.gamPha == KEY_DIR_MAX))
          {
            // Advances on the select key for a non-empty page, on auto-advance once movement has
            // ended, or for an empty page whose effect has finished without a key wait.
            if ((app.msg_null_flg == 0 && !app.mov_next_flg && (app.joyCnt & _KEY_DIR_SELECT) != 0L) || (app.mov_next_flg && (app.move_chr_cnt == 0 || (app.move_aft_eve != -1 && app.move_chr_cnt == 1))) || (app.msg_null_flg == 1 && (app.efe_draw_flg & 128) != 0 && app.efe_draw_key_wait == 0))
            {
              if ((app.efe_draw_flg & 128) != 0 && app.efe_draw_key_wait == 0)
              {
                app.scr_msg_put_cnt = app.scr_msg_cnt_max;
              }
              app.mov_next_flg = false;
              // The first press completes the typing by jumping scr_msg_put_cnt to the maximum. A
              // press when typing is already complete stops sound channel 1 and moves to the next
              // message.
              if (app.scr_msg_draw_chk <= 0)
              {
                if (app.scr_msg_put_cnt < app.scr_msg_cnt_max)
                {
                  app.scr_msg_put_cnt = app.scr_msg_cnt_max;
                }
                else
                {
                  snd_stop(app, 1);
                  next_msg_set(app, 1);
                }
              }
            }
            else
            {
              // Typing adds scr_msg_cnt_add each call once not_flip_cnt is 0. Each character adds
              // KEY_DIR_8 to the maximum, so with scr_msg_cnt_add equal to KEY_DIR_8 one character
              // appears per call. sys_save[6] == 2 shows the whole text at once.
              if (app.not_flip_cnt == 0)
              {
                app.scr_msg_put_cnt += app.scr_msg_cnt_add;
              }
              if (app.scr_msg_put_cnt >= app.scr_msg_cnt_max || app.sys_save[6] == 2)
              {
                app.scr_msg_put_cnt = app.scr_msg_cnt_max;
              }
            }
          }
          else
          {
            if (app.not_flip_cnt == 0)
            {
              app.scr_msg_put_cnt += app.scr_msg_cnt_add;
            }
            if (app.scr_msg_put_cnt >= app.scr_msg_cnt_max || app.sys_save[6] == 2)
            {
              app.scr_msg_put_cnt = app.scr_msg_cnt_max;
            }
            // Typing still runs while advance is blocked, and an auto-advance message keeps its
            // effect moving.
            if (app.mov_next_flg && app.efe_draw_flg != 0)
            {
              if ((app.efe_draw_flg & 128) == 0)
              {
                disp_efe_ctrl(app);
              }
              else
              {
                app.efe_draw_flg = 0;
              }
            }
          }
        }
      }
      result = 1;
    }
    else
    {
      // Interpreter branch. It runs commands until one sets isStop or starts a message
      // (scr_msg_idx no longer -1).
      var isStop = 0;
      app.uin_sindo = 0;
      do
      {
        // The opcode is read at scr_idx, and scr_idx then points at the first operand. Operands
        // sit two positions apart (offsets +2, +4, …), and each case moves scr_idx past its own
        // operands or to a jump target.
        var scrIdx = app.scr_idx;
        app.scr_idx = scrIdx + 1;
        var command = get_scr_code(app, scrIdx, 0);
        switch (command)
        {
          case 23:
            {
              var target = get_scr_code(app, app.scr_idx, 1);
              var value = get_scr_code(app, app.scr_idx + 2, 1);
              // Sets a flag. Clearing is always allowed, but nonzero values for flags 230–399 need
              // flg_eve_sys_set_chk on the flag number minus 230.
              if (value == 0 || target < 230 || target >= 400 || flg_eve_sys_set_chk(app, target - 230))
              {
                app.scr_flg[target] = (sbyte)value;
              }
              if (target == 1)
              {
                // Flag 1 also turns the event character's facing back one step, wrapping from 0 to
                // 3.
                app.gchr_muki[app.eve_chr_num]--;
                if (app.gchr_muki[app.eve_chr_num] < 0)
                {
                  app.gchr_muki[app.eve_chr_num] = 3;
                }
              }
              else if (target == KEY_SENSOR_INIT && value == 1 && app.scr_flg[KEY_DIR_25] == 1)
              {
                app.scr_flg[KEY_DIR_27] = app.gchr_muki[app.plyIdx];
              }
              else if (target == 58 && value == 1 && app.scr_flg[KEY_DIR_25] == 2)
              {
                app.scr_flg[KEY_DIR_28] = app.gchr_muki[app.plyIdx];
              }
              else if (target == KEY_DIR_25 && value == 2 && kakoi_hit_chk(app, 2) > 0)
              {
                app.air_ship_ofy = 0;
                app.air_ship_addy = KEY_DIR_0;
              }
              app.scr_idx += 4;
              if (target != KEY_DIR_24)
              {
                app.chrMakChk = true;
              }
              break;
            }
          case 24:
            {
              var target = get_scr_code(app, app.scr_idx, 1);
              var value = get_scr_code(app, app.scr_idx + 2, 1);
              if (target == 2998)
              {
                code_analytics_value = value;
                target = -1;
              }
              else if (target == 2999)
              {
                if (code_analytics_value == 0)
                {
                  code_analytics_value = 1;
                }
                analytics_send_idx(app, value, code_analytics_value);
                code_analytics_value = 0;
                target = -1;
              }
              else if (target == 2996)
              {
                code_trophy_num = value;
                target = -1;
              }
              else if (target == 2997)
              {
                scr_trophy_set(app, code_trophy_num, value);
                target = -1;
              }
              else if (target == KEY_DIR_0)
              {
                // For KEY_DIR_0, value 3 becomes a random 0..scr_hensu[298] and 14 becomes 30000 +
                // makParDat[0]; 2 stays as it is and anything else becomes 0.
                if (value == 3)
                {
                  value = srnd(app) % (app.scr_hensu[298] + 1);
                }
                else if (value == 14)
                {
                  value = 30000 + app.makParDat[0];
                }
                else if (value != 2)
                {
                  value = 0;
                }
              }
              if (target >= 0)
              {
                app.scr_hensu[target] = (short)value;
              }
              if (target == 278)
              {
                // Writing 278 runs event checks. Value 0 stores 9999 in scr_hensu[275], runs the
                // check, and sets event flag 230 + map_msg_eve when it is below 2000 and allowed.
                // Value 1 runs the full check, and value 2 rechecks the stored event.
                if (value == 0)
                {
                  var eveNo = 9999;
                  app.scr_hensu[275] = (short)eveNo;
                  eve_msg_go_chk_sub(app, (short)eveNo);
                  if (eveNo == 9999)
                  {
                    var flgNo = 230 + app.map_msg_eve;
                    if (flgNo < 2000 && flg_eve_sys_set_chk(app, flgNo - 230))
                    {
                      app.scr_flg[flgNo] = 1;
                    }
                  }
                }
                else if (value == 1)
                {
                  eve_msg_go_chk(app);
                }
                else if (value == 2)
                {
                  eve_msg_go_chk_sub(app, app.scr_hensu[275]);
                }
              }
              else if (target == 275 && value == 9998)
              {
                app.scr_hensu[275] = chk_event(app, 0, app.scr_hensu[1090]);
              }
              else if (target == 301)
              {
                shop_menu_make(app, app.scr_hensu[301], app.makParDat[0]);
              }
              app.scr_idx += 4;
              app.chrMakChk = true;
              break;
            }
          case 25:
            {
              var target = get_scr_code(app, app.scr_idx, 1);
              var value = get_scr_code(app, app.scr_idx + 2, 1);
              var jumpIdx = get_scr_code(app, app.scr_idx + 4, 2);
              // Jumps to the absolute address in the third operand when the flag equals the value;
              // otherwise skips the three operands.
              if (app.scr_flg[target] == value)
              {
                app.scr_idx = jumpIdx;
              }
              else
              {
                app.scr_idx += 6;
              }
              break;
            }
          case 26:
            {
              var target = get_scr_code(app, app.scr_idx, 1);
              var value = get_scr_code(app, app.scr_idx + 2, 1);
              var value2 = get_scr_code(app, app.scr_idx + 4, 1);
              var jumpIdx = get_scr_code(app, app.scr_idx + 6, 2);
              // Same as 25, but the test is chk_hensu over a variable and two values, with four
              // operands.
              if (chk_hensu(app, value, value2, target) != 0)
              {
                app.scr_idx = jumpIdx;
              }
              else
              {
                app.scr_idx += 8;
              }
              break;
            }
          case 27:
          case 28:
            {
              var target = get_scr_code(app, app.scr_idx, 2);
              var value = get_scr_code(app, app.scr_idx + 2, 1);
              // Copies a flag (when command equals KEY_DIR_15) or a variable into the work slot
              // named by the first operand.
              value = ((command == KEY_DIR_15) ? app.scr_flg[value] : app.scr_hensu[value]);
              set_scr_work(app, target, value);
              app.scr_idx += 4;
              break;
            }
          case 22:
          case 37:
            {
              app.joy_wait = 3L;
              // Starts a message. A value over 65535 staged by command 38 in scr_work32 is used
              // once and then cleared; otherwise the second operand is used. A found message ends
              // the loop through the loop condition.
              var target = get_scr_code(app, app.scr_idx, (command == KEY_DIR_10) ? 2 : 1);
              int value;
              if (app.scr_work32 != 0)
              {
                value = app.scr_work32;
                app.scr_work32 = 0;
              }
              else
              {
                value = get_scr_code(app, app.scr_idx + 2, 1);
              }
              app.scr_msg_idx = chk_scr_msg(app, target, value);
              if (app.scr_msg_idx != -1)
              {
                scr_msg_clr(app);
              }
              app.scr_idx += 4;
              break;
            }
          case 21:
          case 32:
            {
              // Stores an immediate value in a work slot. The width of the value depends on
              // whether command is KEY_DIR_9.
              var value = get_scr_code(app, app.scr_idx + 2, (command == KEY_DIR_9) ? 1 : 2);
              var target = get_scr_code(app, app.scr_idx, 2);
              set_scr_work(app, target, value);
              app.scr_idx += 4;
              break;
            }
          case 9:
            {
              var left = get_scr_code(app, app.scr_idx, 1);
              var right = get_scr_code(app, app.scr_idx + 2, 1);
              // Commands 9–14 compare two operands (9 equal, 10 not equal, 11 less, 12 greater, 13
              // less or equal, 14 greater or equal) and jump to the address in the third operand,
              // or skip six positions.
              if (left == right)
              {
                app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
              }
              else
              {
                app.scr_idx += 6;
              }
              break;
            }
          case 10:
            {
              var left = get_scr_code(app, app.scr_idx, 1);
              var right = get_scr_code(app, app.scr_idx + 2, 1);
              if (left != right)
              {
                app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
              }
              else
              {
                app.scr_idx += 6;
              }
              break;
            }
          case 11:
            {
              var left = get_scr_code(app, app.scr_idx, 1);
              var right = get_scr_code(app, app.scr_idx + 2, 1);
              if (left < right)
              {
                app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
              }
              else
              {
                app.scr_idx += 6;
              }
              break;
            }
          case 12:
            {
              var left = get_scr_code(app, app.scr_idx, 1);
              var right = get_scr_code(app, app.scr_idx + 2, 1);
              if (left > right)
              {
                app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
              }
              else
              {
                app.scr_idx += 6;
              }
              break;
            }
          case 13:
            {
              var left = get_scr_code(app, app.scr_idx, 1);
              var right = get_scr_code(app, app.scr_idx + 2, 1);
              if (left <= right)
              {
                app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
              }
              else
              {
                app.scr_idx += 6;
              }
              break;
            }
          case 14:
            {
              var left = get_scr_code(app, app.scr_idx, 1);
              var right = get_scr_code(app, app.scr_idx + 2, 1);
              if (left >= right)
              {
                app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
              }
              else
              {
                app.scr_idx += 6;
              }
              break;
            }
          case 15:
          case 16:
          case 17:
          case 18:
          case 19:
            {
              // Arithmetic: the first operand is read as the current value (width 1) and as the
              // destination (width 2), and the result is written back there. Division or remainder
              // by 0 gives 0 instead of throwing.
              var value = get_scr_code(app, app.scr_idx, 1);
              var target = get_scr_code(app, app.scr_idx, 2);
              var operand = get_scr_code(app, app.scr_idx + 2, 1);
              switch (command)
              {
                case 15:
                  value += operand;
                  break;
                case 16:
                  value -= operand;
                  break;
                case 17:
                  value *= operand;
                  break;
                case 18:
                  if (operand == 0)
                  {
                    value = 0;
                  }
                  else
                  {
                    value /= operand;
                  }
                  break;
                case 19:
                  if (operand == 0)
                  {
                    value = 0;
                  }
                  else
                  {
                    value %= operand;
                  }
                  break;
              }
              set_scr_work(app, target, value);
              app.scr_idx += 4;
              break;
            }
          case 255:
            // A two-position no-op.
            app.scr_idx += 2;
            break;
          case 0:
            // Stop. If a flag or variable change is pending and scr_action_chk finds the
            // variable-1 action in table 0, characters are rebuilt first.
            if (app.chrMakChk && app.scr_hensu[1] != 0)
            {
              if (scr_action_chk(app, app.scr_hensu[1], tbl_make_base[0], tbl_make_makFlg[0]) >= 0)
              {
                char_make_ctrl(app);
              }
              app.chrMakChk = false;
            }
            isStop = 1;
            break;
          case 4:
            {
              // Jump table: the selector is read at the address in the second operand, and the
              // target is read from the table at base + 2 × selector. For example, base 100 with
              // selector 3 jumps to the address stored at 106.
              var tblIdx = get_scr_code(app, app.scr_idx, 2);
              var workIdx = get_scr_code(app, app.scr_idx + 2, 2);
              var sel = get_scr_code(app, workIdx, 1);
              tblIdx += sel * 2;
              app.scr_idx = get_scr_code(app, tblIdx, 2);
              break;
            }
          case 1:
            app.scr_idx = get_scr_code(app, app.scr_idx, 2);
            break;
          case 35:
            // Table call. It pushes the position after its two operands and jumps like command 4.
            // The return stack holds 7 entries, and when it is full this case does nothing.
            if (app.ret_cnt < 7)
            {
              var tblIdx = get_scr_code(app, app.scr_idx, 2);
              var workIdx = get_scr_code(app, app.scr_idx + 2, 2);
              var sel = get_scr_code(app, workIdx, 1);
              tblIdx += sel * 2;
              app.ret_idx[app.ret_cnt] = app.scr_idx + 4;
              app.ret_cnt++;
              app.scr_idx = get_scr_code(app, tblIdx, 2);
            }
            break;
          case 29:
          case 30:
            if (app.ret_cnt < 7)
            {
              // Call: pushes the position after the one operand and jumps. The width of the
              // address depends on whether command is KEY_DIR_17.
              app.ret_idx[app.ret_cnt] = app.scr_idx + 2;
              app.ret_cnt++;
              app.scr_idx = get_scr_code(app, app.scr_idx, (command == KEY_DIR_17) ? 2 : 1);
            }
            break;
          case 31:
            // Return pops the last pushed position; on an empty stack nothing happens.
            if (app.ret_cnt > 0)
            {
              app.ret_cnt--;
              app.scr_idx = app.ret_idx[app.ret_cnt];
            }
            break;
          case 2:
            app.joy_wait = 3L;
            // Starts the message at a direct address, so the loop ends after this command.
            app.scr_msg_idx = get_scr_code(app, app.scr_idx, 2);
            app.scr_idx += 2;
            scr_msg_clr(app);
            break;
          case 3:
            {
              // A value of 0 is stored as 1, and nothing is stored when the target is negative.
              var value = get_scr_code(app, app.scr_idx, 1);
              if (value == 0)
              {
                value = 1;
              }
              var target = get_scr_code(app, app.scr_idx + 2, 2);
              if (target >= 0)
              {
                set_scr_work(app, target, value);
              }
              app.scr_idx += 4;
              break;
            }
          case 6:
          case 7:
          case 8:
            {
              var actNo = get_scr_code(app, app.scr_idx, 2);
              app.scr_idx += 2;
              // Looks up an action in table command − 6. On a match, actIdx + 1 points at that
              // entry's data. Command 6 rebuilds characters; command 7 sets the scene type and
              // stops after a rebuild when the player character is absent in scenes 4 and
              // KEY_DIR_10; command 8 starts the message at the stored address.
              var makeBase = tbl_make_base[command - 6];
              var actIdx = scr_action_chk(app, actNo, makeBase, tbl_make_makFlg[command - 6]);
              if (actIdx >= 0)
              {
                actIdx++;
                switch (command)
                {
                  case 6:
                    char_make_ctrl(app);
                    break;
                  case 7:
                    app.scr_hensu[3] = (short)get_byte_code(app, actIdx);
                    if (app.gchr_flg[app.plyIdx] == 0 && (app.scr_hensu[3] == 4 || app.scr_hensu[3] == KEY_DIR_10))
                    {
                      char_make_ctrl(app);
                      isStop = 1;
                    }
                    break;
                  case 8:
                    app.scr_msg_idx = get_scr_code(app, actIdx, 2);
                    break;
                }
              }
              break;
            }
          case 33:
            {
              // Warp. It first clears warp characters, the route and the zoom target. A player
              // with 0 HP leaves the case at once.
              worp_chr_clr(app);
              GSYS.route_ctrl_init(1);
              zoom_ty = -1;
              zoom_tx = -1;
              if (app.gchr_hp[app.plyIdx] == 0)
              {
                break;
              }
              efe_wait_set(app, 1);
              var target = get_scr_code(app, app.scr_idx, 1);
              app.worpPosX = -1;
              if (target == 99)
              {
                app.worpFlg = 1;
              }
              else
              {
                app.worpFlg = 2;
              }
              // The makParDat count picks the form. 1 gives a map number, where 192–196 only set
              // scr_hensu[6] to 3. Four or more give position, facing and map. 3 give an in-map
              // jump. 0 gives a map from the current pair, for example 299 = 2 and 300 = 1 give 9.
              // With 2, only the warp flags are set.
              if (app.makParCnt == 1)
              {
                var mapNo = app.makParDat[0];
                if (mapNo >= 192 && mapNo <= 196)
                {
                  app.scr_hensu[6] = 3;
                }
                else
                {
                  app.worpMap = app.makParDat[0];
                  app.scr_hensu[6] = 6;
                }
              }
              else if (app.makParCnt > 3)
              {
                app.worpPosX = app.makParDat[0];
                app.worpPosY = app.makParDat[1];
                app.worpMuki = (sbyte)app.makParDat[2];
                app.worpMap = app.makParDat[3];
                app.scr_hensu[6] = 6;
              }
              else if (app.makParCnt == 3)
              {
                chara_worp(app, (short)app.makParDat[0], (short)app.makParDat[1], (sbyte)app.makParDat[2]);
                if (app.scr_tobi_flg != 0)
                {
                  app.scr_tobi_flg = 2;
                }
              }
              else if (app.makParCnt == 0)
              {
                app.worpMap = (app.scr_hensu[299] << 2) + app.scr_hensu[300];
                app.scr_hensu[6] = 6;
              }
              app.scr_idx += 2;
              break;
            }
          case 34:
            {
              var target = get_scr_code(app, app.scr_idx, 2);
              // When chr_mov_ctrl reports not done, scr_idx steps back to the opcode so the same
              // command runs again on the next call.
              if (chr_mov_ctrl(app, target))
              {
                app.scr_idx += 2;
              }
              else
              {
                app.scr_idx--;
                isStop = 1;
              }
              break;
            }
          case 36:
            {
              var target = get_scr_code(app, app.scr_idx, 1);
              var value = get_scr_code(app, app.scr_idx + 2, 1);
              app.item_chk_cnt = get_scr_code(app, app.scr_idx + 4, 1);
              if (target != 65535)
              {
                // The item check result goes into scr_flg[1]. Target 65535 skips the check but
                // still sets item_chk_cnt.
                app.scr_flg[1] = (sbyte)item_chk(app, target, value);
              }
              app.scr_idx += 6;
              break;
            }
          case 38:
            {
              var target = get_scr_code(app, app.scr_idx, 1);
              if (target == 6666)
              {
                target = get_scr_code(app, app.scr_idx, 2);
                // Packs both bytes of scr_hensu[288] as 20000 + high × 1000 + low, so 0x0305 gives
                // 23005.
                int value = 20000 + ((app.scr_hensu[288] >> 8) & 255) * 1000 + (app.scr_hensu[288] & 255);
                set_scr_work(app, target, value);
                app.scr_idx += 2;
              }
              else
              {
                target = get_scr_code(app, app.scr_idx, 2);
                int value = app.scr_hensu[10];
                if (value == 200)
                {
                  value = 0;
                }
                var isValid = 1;
                // With 4 or more parameters, flag makParDat[2] must be 0 when makParDat[3] is 0,
                // and otherwise 1, 2 or 4. Failing this gives 8888.
                if (app.makParCnt >= 4)
                {
                  if (app.makParDat[3] == 0)
                  {
                    if (app.scr_flg[app.makParDat[2]] != 0)
                    {
                      isValid = 0;
                    }
                  }
                  else if (app.scr_flg[app.makParDat[2]] != 1 && app.scr_flg[app.makParDat[2]] != 2 && app.scr_flg[app.makParDat[2]] != 4)
                  {
                    isValid = 0;
                  }
                }
                if (isValid != 0)
                {
                  if (app.makParCnt >= 3)
                  {
                    // With 3 parameters, 1, 2, 3 give 30000 + 10000 + 200 + 3 = 40203. With fewer,
                    // makParDat[1] (or scr_hensu[10], where 200 counts as 0) modulo 1000, plus
                    // makParDat[0] × 1000.
                    value = app.makParDat[2] % 100;
                    value += 30000 + app.makParDat[0] * 10000 + app.makParDat[1] * 100;
                  }
                  else
                  {
                    if (app.makParCnt >= 2)
                    {
                      value = app.makParDat[1];
                    }
                    value %= 1000;
                    if (app.makParCnt >= 1)
                    {
                      value += app.makParDat[0] * 1000;
                    }
                  }
                }
                else
                {
                  value = 8888;
                }
                app.scr_work32 = 0;
                if (value > 65535)
                {
                  app.scr_work32 = value;
                }
                else
                {
                  set_scr_work(app, target, value);
                }
                app.scr_idx += 2;
              }
              break;
            }
          case 39:
            {
              var target = get_scr_code(app, app.scr_idx, 2);
              if (app.chkChrHit >= 0)
              {
                int itemNo = -1;
                // chkChrHit selects a triple in makParDat: kind, index and count.
                var kind = app.makParDat[app.chkChrHit * 3] & 255;
                var itemIdx = app.makParDat[app.chkChrHit * 3 + 1] & 255;
                var count = app.makParDat[app.chkChrHit * 3 + 2] & 255;
                if (kind == 5)
                {
                  // Gold is count × index, for example 5 × 10 = 50, added to the 32-bit total at
                  // scr_hensu 308. Up to 99999999 it is stored with scr_flg[2] = 1; above that
                  // nothing is added and scr_flg[2] becomes 2.
                  count *= itemIdx;
                  var gold = sint_get(app, app.scr_hensu, 308);
                  gold += count;
                  if (gold <= 99999999)
                  {
                    sint_set(app, app.scr_hensu, 308, gold);
                    app.scr_flg[2] = 1;
                  }
                  else
                  {
                    app.scr_flg[2] = 2;
                  }
                  app.code_put_work_str[0] = string.Format("{0} GOLD", count);
                  app.code_put_work[0] = 1;
                }
                else if (kind == 1)
                {
                  // Weapon options from makParDat after the triple are copied into tbox_wep_param,
                  // with element 0 marking that options exist. The option count (makParCnt − 4) /
                  // 2 picks the colour and the name.
                  for (var i = 0; i < app.tbox_wep_param.Length; i++)
                  {
                    app.tbox_wep_param[i] = 0;
                  }
                  var paramCnt = 0;
                  if (app.makParCnt > 3)
                  {
                    for (var i = 3; i < app.makParCnt; i++)
                    {
                      app.tbox_wep_param[1 + (i - 3)] = (short)(app.makParDat[app.chkChrHit * 3 + i] & 255);
                    }
                    app.tbox_wep_param[0] = 1;
                    if (app.makParCnt > 4)
                    {
                      paramCnt = (app.makParCnt - 4) / 2;
                    }
                  }
                  itemNo = item_base_tbl[kind] + itemIdx;
                  app.item_col_idx2 = item_icon_ptn_get(app, itemNo);
                  app.item_col_idx = col_idx_tbl[paramCnt];
                  item_chk(app, itemNo, 2);
                  app.code_put_work_str[0] = get_wep_name_code(app, itemNo, app.tbox_wep_param[1], paramCnt, 1);
                  app.code_put_work[0] = count;
                }
                else
                {
                  itemNo = item_base_tbl[kind] + itemIdx;
                  app.item_col_idx2 = item_icon_ptn_get(app, itemNo);
                  app.item_col_idx = 10 + kind;
                  item_chk(app, itemNo, 2);
                  // Other kinds take the item name from the table that matches the japan setting,
                  // and the colour is 10 + kind.
                  if (japan)
                  {
                    app.code_put_work_str[0] = item_nam_tbl[itemNo];
                  }
                  else
                  {
                    app.code_put_work_str[0] = e_item_nam_tbl[itemNo];
                  }
                  app.code_put_work[0] = count;
                }
                app.scr_hensu[318] = (short)app.code_put_work[0];
                // Unless gold overflowed, the chest opening is recorded. A box within this map's
                // chest list gets its bit set, the counter updated, the chest opened and the mini
                // map marked.
                if (app.scr_flg[2] != 2)
                {
                  snd_req_sub(app, 10, 3);
                  var chrNo = app.eve_chr_num;
                  var itemBase = get_map_item_num(app, app.scr_hensu[299], app.scr_hensu[300]);
                  var boxNo = chrNo - app.tboxIdx + itemBase;
                  var boxCnt = get_map_item_cnt(app, app.scr_hensu[299], app.scr_hensu[300]);
                  if (boxNo < KEY_DIR_20 && boxCnt > 0 && chrNo - app.tboxIdx < boxCnt)
                  {
                    sint_bit_set(app, app.scr_hensu, 319 + app.scr_hensu[299] * 2, 2, boxNo + 1, 1);
                    Update_Counter(app, 1105, 1);
                    tbx_open_set(app, chrNo);
                    mini_map_point_set(app, app.gchr_x[chrNo], app.gchr_y[chrNo], app.gchr_atr_size_x[chrNo], app.gchr_atr_size_y[chrNo], -1);
                  }
                }
                app.scr_tbox_msg_flg = 1;
                set_scr_work(app, target, itemNo);
              }
              app.scr_idx += 2;
              break;
            }
          case 40:
            {
              var target = get_scr_code(app, app.scr_idx, 2);
              var tblIdx = get_scr_code(app, app.scr_idx + 2, 2);
              var workIdx = get_scr_code(app, app.scr_idx + 4, 2);
              // Looks up a two-position table entry like command 4, but stores the entry in a work
              // slot instead of jumping.
              var sel = get_scr_code(app, workIdx, 1);
              tblIdx += sel * 2;
              int value = get_scr_code(app, tblIdx, 2);
              set_scr_work(app, target, value);
              app.scr_idx += 6;
              break;
            }
          case 41:
            {
              var parIdx = get_scr_code(app, app.scr_idx, 1);
              // Copies parameter parIdx into a work slot only when that many parameters exist.
              if (app.makParCnt > parIdx)
              {
                var target = get_scr_code(app, app.scr_idx + 2, 2);
                set_scr_work(app, target, app.makParDat[parIdx]);
              }
              app.scr_idx += 4;
              break;
            }
          case 42:
            {
              var efeNo = get_scr_code(app, app.scr_idx, 1);
              // The first run starts the effect and steps back to the opcode so later calls return
              // here. Each later run polls disp_efe_ctrl, and completion skips the five operands
              // and clears the flag.
              if (app.efe_draw_flg == 0)
              {
                var param1 = get_scr_code(app, app.scr_idx + 2, 1);
                var param2 = get_scr_code(app, app.scr_idx + 4, 1);
                var param3 = get_scr_code(app, app.scr_idx + 6, 1);
                var param4 = get_scr_code(app, app.scr_idx + 8, 1);
                efe_set(app, efeNo, param1, param2, param3, param4);
                app.scr_idx--;
                isStop = 1;
              }
              else if (disp_efe_ctrl(app))
              {
                app.scr_idx += 10;
                app.efe_draw_flg = 0;
              }
              else
              {
                app.scr_idx--;
                isStop = 1;
              }
              break;
            }
          case 45:
            {
              var sndNo = get_scr_code(app, app.scr_idx, 1);
              // 5555 takes the sound number from makParDat[0]. Numbers of KEY_DIR_29 and above are
              // ignored.
              if (sndNo == 5555)
              {
                sndNo = (app.makParDat[0] & 255);
              }
              if (sndNo < KEY_DIR_29)
              {
                snd_req_sub(app, sndNo, 1);
              }
              app.scr_idx += 2;
              break;
            }
          case 43:
            {
              var bgmNo = get_scr_code(app, app.scr_idx, 1);
              // 9999 stops channel 0 instead of requesting music.
              if (bgmNo == 9999)
              {
                snd_stop(app, 0);
              }
              else
              {
                bgm_req(app, bgmNo);
              }
              app.scr_idx += 2;
              break;
            }
          case 44:
            app.scr_idx += 2;
            break;
          // Unknown opcodes consume only the opcode position.
          default:
            break;
        }
      } while (app.scr_msg_idx == -1 && isStop == 0);
      // Cleared after every interpreter run, whatever made it stop.
      app.scr_flg[KEY_DIR_23] = 0;
    }
    return result;
  }
}
