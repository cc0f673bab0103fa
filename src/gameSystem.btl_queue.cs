/*
 * Runs the battle turn queue and sets up skill, item and escape actions for the character at its
 * head. Each living battler has a countdown in btl_act_que_time_cnt. In mode 0, que_tbl_move_chk
 * lowers every countdown by that battler's effective agility, and act_que_time_cnt_zero_chk raises
 * act_chr_flg once a countdown reaches zero. que_tbl_reset then sorts the living battlers by
 * countdown into btl_act_que_tbl, so slot 0 is the next actor. The skill, item and escape setters
 * all act on that slot-0 battler and move btl_pha on, and result_chr_pos_set places the party for
 * the result screen.
 */
using UnityEngine;

public partial class gameSystem {
	/// <summary>
	/// One row per result pose: columns 0-2 are the translation and 3-5 the rotation.
	/// result_chr_pos_set uses row 0 for a one-member party and row slot+1 otherwise.
	/// </summary>
	private float[,] btl_result_pos_tbl;

	/// <summary>
	/// Enemy icon pattern numbers for the turn gauge, indexed by btl_chr_area minus 4.
	/// </summary>
	private short[] emy_ico_ptn_tbl;
	/// <summary>
	/// Used in place of emy_ico_ptn_tbl when scr_hensu[317] is 87 or 94.
	/// </summary>
	private short[] emy_ico_ptn_tbl2;

	/// <summary>
	/// HP heal amounts indexed by item_dat_tbl[item][2] - 1; a column value of 3, for example,
	/// reads entry 2.
	/// </summary>
	private short[] item_heal_hp_add_tbl;
	/// <summary>
	/// MP heal amounts indexed by item_dat_tbl[item][2] - 9.
	/// </summary>
	private short[] item_heal_mp_add_tbl;

	/// <summary>
	/// Sets up a skill for the battler at queue slot 0. The skill id comes from
	/// have_item_list[s_idx]. Bit 4 of btl_chr_flg marks the battler as holding a skill;
	/// que_tbl_move_chk draws its marker from that bit, and btl_escape_set clears it. The method
	/// ends in phase 4.
	/// </summary>
	private void btl_skill_use_dat_set(GameLib app, int s_idx, int tag)
	{
		  app.btl_com_dat = (sbyte) 2;
		  app.k_skl_idx = app.have_item_list[s_idx];
		  app.skillIdxSta = app.have_item_list[s_idx];
		  app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] |= 4;
		  app.btl_chr_skill[(int) app.btl_act_que_tbl[0]] = (short) app.k_skl_idx;
		  app.btl_moji_flg |= 2048;
		  app.btlaniTime = (sbyte) 12;
		  app.moji_time = (sbyte) 11;
		  app.btl_chr_skill_tag[(int) app.btl_act_que_tbl[0]] = (sbyte) tag;
		  app.btl_effect = (sbyte) 24;
		  app.btl_pha = (sbyte) 4;
		  // Maps the battle slot to its character number, which also indexes the 3D object and
		  // effect arrays.
		  int chrNo = app.scr_hensu[269 + app.btl_act_que_tbl[0]];
		  if (app.skillIdxSta < 0 || this.skill_data_tbl[app.skillIdxSta][2] == 10 || this.skill_data_tbl[app.skillIdxSta][2] == 9) {
		    this.btl_animation_req(chrNo, 9, 0.05f, 1);
		    this.btl_animation_req(chrNo, 10, 0.0f, 2);
		    // Mask 7936 tests status bits 8-12. HP below a fifth of max also picks end motion 15.
		    // For example, with a max of 500 the threshold is 100, so HP 99 uses motion 15.
		    if ((app.btl_chr_stat[(int) app.btl_act_que_tbl[0]] & 7936) != 0 || (int) app.btl_chr_hp[(int) app.btl_act_que_tbl[0]] < (int) app.btl_chr_hp_max[(int) app.btl_act_que_tbl[0]] / 5) {
		      this.obj_ani_end_set(app, 15, 0 + chrNo, 5);
		    } else {
		      this.obj_ani_end_set(app, this.motion_chg_chk(app, (int) app.btl_act_que_tbl[0], 1), 0 + chrNo, 5);
		    }
		  }
		  // Column 4 minus 10 is the skill's wait length, the same term que_tbl_move_chk scales
		  // when previewing the wait marker. A nonzero wait spawns a lingering particle at the
		  // caster.
		  if (this.skill_data_tbl[app.skillIdxSta][4] - 10 != 0) {
		    // The particle name carries chrNo so that GameObject.Find can pick this caster's
		    // effect out of several.
		    string str = string.Format("efe_wait{0}", (object) chrNo);
		    this.efe_pos_set(app, (int) app.btl_act_que_tbl[0], 1);
		    // efe_pos is kept in hundredths, so it is divided by 100 to get scene units.
		    this.efe_particle_set(0, (float) app.efe_pos[0] / 100f, 0.0f, (float) app.efe_pos[2] / 100f, 0.0f, 1f, 1f, 0.0f, new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f), str);
		    app.btl_efe_obj_id[chrNo] = GameObject.Find(str);
		  } else {
		    app.non_pos_reset_flg = true;
		  }
	}

	/// <summary>
	/// Appends to have_item_list every owned item whose id is below no_max and whose item_dat_tbl
	/// column 2 lies within efe_min..efe_max inclusive. Owned ids are read from scr_hensu[1158 +
	/// n], and scr_hensu[1157] is their count. The list is not cleared here, so callers reset
	/// have_item_list_max first.
	/// </summary>
	private void btl_item_list_set(GameLib app, int no_max, int efe_min, int efe_max)
	{
	  for (int index = 0; index < app.scr_hensu[1157]; ++index) {
	    if ((int) app.scr_hensu[1158 + index] < no_max && this.item_dat_tbl[(int) app.scr_hensu[1158 + index]][2] >= efe_min && (this.item_dat_tbl[(int) app.scr_hensu[1158 + index]][2] <= efe_max)) {
	        short[] itemList = app.have_item_list;
	        short slot;
	        // Post-increment through a temporary: the old max is the slot written and the max
	        // grows by one.
	        app.have_item_list_max = (short) ((int) (slot = app.have_item_list_max) + 1);
	        int listIdx = (int) slot;
	        int haveIdx = index;
	        itemList[listIdx] = (short) ((int) app.scr_hensu[1158 + haveIdx]);
	    }
	  }
	}

	/// <summary>
	/// Two jobs chosen by mode. Mode 0 advances the countdowns and re-sorts the queue, and draws
	/// nothing. Any other mode only draws the turn gauge, the battler icons, the target blinks, the
	/// skill-wait marker and the actor's name plate.
	/// </summary>
	private void que_tbl_move_chk(GameLib app, int mode)
	{
		  int loopCnt = 0;
		  int gaugeOfsX = 0;
		  // The gauge slides 7 pixels per tick of btl_start_mov_wait while the battle-start
		  // movement runs.
		  int movOfsY = (int) app.btl_start_mov_wait * 7;
		  bool flag = false;
		  if (mode != 0) {
		    int baseX = -this.screen_ofx;
		    int baseY = 548 + this.screen_ofy;
		    gaugeOfsX = this.screen_ofx;
		    // The bar background and three strips are 42 pixels apart, and their horizontal
		    // argument grows with screen_ofx. End caps 136 and 137 bracket the bar.
		    this.draw_ptn_sub(app, 139, baseX + 97, baseY + movOfsY, (417 + gaugeOfsX) * 100 / 20 - 1, 440, 0);
		    this.draw_ptn_sub(app, 138, baseX + 97, baseY + movOfsY, (417 + gaugeOfsX) * 100 / 20 - 2, 100, 0);
		    this.draw_ptn_sub(app, 138, baseX + 97, baseY + movOfsY + 42, (417 + gaugeOfsX) * 100 / 20 - 2, 100, 0);
		    this.draw_ptn_sub(app, 138, baseX + 97, baseY + movOfsY + 84, (417 + gaugeOfsX) * 100 / 20 - 2, 100, 0);
		    this.draw_ptn(app, 136, baseX, baseY + movOfsY);
		    this.draw_ptn(app, 137, baseX + 97 + (417 + gaugeOfsX) - 3, baseY + movOfsY);
		  }
		  // Time only moves while nobody is acting and kakure_end_flg is clear.
		  if (!app.act_chr_flg && !app.kakure_end_flg && mode == 0) {
		    do {
		      // This first check stops the countdowns from being lowered again when a battler is
		      // already at zero.
		      flag = this.act_que_time_cnt_zero_chk(app);
		      if (!flag) {
		        for (int index = 0; index < app.btl_chr_max; ++index) {
		          if ((int) app.btl_chr_hp[index] > 0) {
		            // Effective agility is base + agl2 + base * (add + add2) / 100. For example,
		            // 50 + 10 + 50 * 20 / 100 = 70.
		            int agl = (int) app.btl_chr_agl[index] + (int) app.btl_chr_agl2[index] + (int) app.btl_chr_agl[index] * ((int) app.btl_chr_add_agl[index] + (int) app.btl_chr_add_agl2[index]) / 100;
		            // Party members get an extra bonus when scr_hensu[20] is at least 95. With
		            // agility 70 and scr_hensu[800 + chrNo] of 50, the bonus is 70 * 50 / 100 / 5
		            // = 7, giving 77.
		            if (index < app.btl_ply_max && app.scr_hensu[20] >= 95)
		              agl += agl * (int) app.scr_hensu[800 + app.scr_hensu[269 + index]] / 100 / 5;
		            app.btl_act_que_time_cnt[index] -= (short) agl;
		            // Countdowns are clamped at zero, so a battler that overshoots ties at zero
		            // with others; ties are then settled by index order.
		            if ((int) app.btl_act_que_time_cnt[index] <= 0)
		              app.btl_act_que_time_cnt[index] = (short) 0;
		          }
		        }
		        // Its return value is unused. The call only raises act_chr_flg and re-sorts when a
		        // countdown has just reached zero.
		        this.act_que_time_cnt_zero_chk(app);
		      }
		      this.que_tbl_reset(app);
		      // Outside auto battle this loop runs once per call. In auto battle it keeps stepping
		      // until someone can act, and after 200 idle steps it forces act_chr_flg.
		      if (!app.act_chr_flg && !flag && app.btl_auto_flg) {
		        ++loopCnt;
		        if (loopCnt > 200)
		        {
		            app.act_chr_flg = true;
		            break;
		        }
		      }
		      else
		        break;
		    }
		    while (true);
		  }
		  if (mode != 0)
		  {
		    int baseY = 548 + this.screen_ofy;
		    // A full countdown is btl_act_stn_time * 20. Icon x is (367 + screen_ofx) * count /
		    // that value, capped at the gauge width. For example, with screen_ofx 0, count 200 and
		    // full 400, x is 183.
		    int timeMax = (int) app.btl_act_stn_time * 20;
		    // Drawn from the last queue slot to the first, so icons of battlers who act sooner are
		    // painted over later ones.
		    for (int index = (int) app.btl_chr_max - 1; index >= 0; --index)
		    {
		      if ((int) app.btl_chr_hp[(int) app.btl_act_que_tbl[index]] > 0)
		      {
		        int gaugeX;
		        if ((int) (gaugeX = (417 + this.screen_ofx - 50) * (int) app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] / timeMax) > 417 + this.screen_ofx - 50)
		          gaugeX = 417 + this.screen_ofx - 50;
		        if ((int) app.btl_act_que_tbl[index] < (int) app.btl_ply_max)
		        {
		          this.draw_ptn(app, 359 + (int) app.scr_hensu[269 + (int) app.btl_act_que_tbl[index]], -this.screen_ofx + gaugeX + 97, baseY + 5 + movOfsY);
		          // Marks battlers still holding a skill (bit 4), except the one now acting.
		          if (((int) app.btl_chr_flg[(int) app.btl_act_que_tbl[index]] & 4) != 0 && index != 0)
		            this.draw_ptn(app, 383, -this.screen_ofx + gaugeX + 97 - 1, baseY + 4 + movOfsY);
		        }
		        else
		        {
		          this.draw_ptn(app, 369, -this.screen_ofx + gaugeX + 97, baseY + 47 + movOfsY);
		          if ((int) app.scr_hensu[317] == 87 || (int) app.scr_hensu[317] == 94)
		            this.draw_ptn(app, (int) this.emy_ico_ptn_tbl2[(int) app.btl_chr_area[(int) app.btl_act_que_tbl[index]] - 4], -this.screen_ofx + gaugeX + 97, baseY + 47 + movOfsY);
		          else
		            this.draw_ptn(app, (int) this.emy_ico_ptn_tbl[(int) app.btl_chr_area[(int) app.btl_act_que_tbl[index]] - 4], -this.screen_ofx + gaugeX + 97, baseY + 47 + movOfsY);
		          if (((int) app.btl_chr_flg[(int) app.btl_act_que_tbl[index]] & 4) != 0 && index != 0)
		            this.draw_ptn(app, 383, -this.screen_ofx + gaugeX + 97 - 1, baseY + 46 + movOfsY);
		        }
		      }
		    }
		    // In phases 7, 6 and 4 the targeted battlers' icons blink, 6 frames on and 6 off.
		    if ((int) app.btl_pha == 7 || (int) app.btl_pha == 6 || (int) app.btl_pha == 4) {
		      if ((int) app.Attack_Target != -1) {
		        // The queue holds only living battlers at its front, so living count = btl_chr_max
		        // - btl_chr_death bounds the scan.
		        for (int queIdx = (int) app.btl_chr_max - (int) app.btl_chr_death - 1; queIdx >= 0; --queIdx) {
		          int tagIdx;
		          // Linear search of all 180 target-table entries for this battler.
		          for (tagIdx = 0; tagIdx < 180 && (int) app.btl_act_que_tbl[queIdx] != (int) app.btl_tag_set_tbl[tagIdx]; ++tagIdx) {}
		          if (tagIdx < 180) {
		            int gaugeX;
		            if ((int) (gaugeX = (417 + this.screen_ofx - 50) * (int) app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[queIdx]] / timeMax) > 417 + this.screen_ofx - 50)
		              gaugeX = 417 + this.screen_ofx - 50;
		            if ((int) app.btl_act_que_tbl[queIdx] < (int) app.btl_ply_max) {
		              this.draw_ptn(app, 359 + (int) app.scr_hensu[269 + (int) app.btl_act_que_tbl[queIdx]], -this.screen_ofx + gaugeX + 97, baseY + 5 + movOfsY);
		              if ((int) app.sysTim % 12 < 6)
		                this.draw_ptn(app, 382, -this.screen_ofx + gaugeX + 97 - 1, baseY + 4 + movOfsY);
		            }
		            else {
		              this.draw_ptn(app, 369, -this.screen_ofx + gaugeX + 97, baseY + 47 + movOfsY);
		              if ((int) app.scr_hensu[317] == 87 || (int) app.scr_hensu[317] == 94)
		                this.draw_ptn(app, (int) this.emy_ico_ptn_tbl2[(int) app.btl_chr_area[(int) app.btl_act_que_tbl[queIdx]] - 4], -this.screen_ofx + gaugeX + 97, baseY + 47 + movOfsY);
		              else
		                this.draw_ptn(app, (int) this.emy_ico_ptn_tbl[(int) app.btl_chr_area[(int) app.btl_act_que_tbl[queIdx]] - 4], -this.screen_ofx + gaugeX + 97, baseY + 47 + movOfsY);
		              if ((int) app.sysTim % 12 < 6)
		                this.draw_ptn(app, 382, -this.screen_ofx + gaugeX + 97 - 1, baseY + 46 + movOfsY);
		            }
		          }
		        }
		      }
		      // For a party actor with a skill set, outside phase 4, this previews where its wait
		      // will end on the gauge.
		      if ((int) app.btl_act_que_tbl[0] < (int) app.btl_ply_max && ((int) app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] & 4) != 0 && (int) app.btl_pha != 4) {
		        int agl = (int) app.btl_chr_agl[(int) app.btl_act_que_tbl[0]] + (int) app.btl_chr_agl2[(int) app.btl_act_que_tbl[0]] + (int) app.btl_chr_agl[(int) app.btl_act_que_tbl[0]] * ((int) app.btl_chr_add_agl[(int) app.btl_act_que_tbl[0]] + (int) app.btl_chr_add_agl2[(int) app.btl_act_que_tbl[0]]) / 100;
		        if (app.scr_hensu[20] >= 95)
		          agl += agl * (int) app.scr_hensu[800 + app.scr_hensu[269 + (int) app.btl_act_que_tbl[0]]] / 100 / 5;
		        int waitTime;
		        // Skill indices of 221 and above have no wait.
		        if ((int) app.skillIdxSta >= 221) {
		          waitTime = 0;
		        } else {
		          waitTime = (int) this.skill_data_tbl[(int) app.skillIdxSta][4] - 10;
		          // The wait is (column 4 - 10) tenths of a full gauge, less one agility step. For
		          // example, a column of 15 with full 400 gives 200; minus 70 agility leaves 130,
		          // which puts the mark at x = 367 * 130 / 400 = 119.
		          waitTime = waitTime * ((int) app.btl_act_stn_time * 20) / 10;
		        }
		        int restTime = waitTime - agl;
		        if (restTime < 0)
		          restTime = 0;
		        int markX;
		        // Capped 10 pixels short of the gauge end so that the mark stays inside the bar.
		        if ((int) (markX = (417 + this.screen_ofx - 50) * restTime / timeMax) > 417 + this.screen_ofx - 50 - 10)
		          markX = 417 + this.screen_ofx - 50 - 10;
		        if ((int) app.sysTim % 12 < 6)
		          this.draw_ptn(app, 384, -this.screen_ofx + 97 + 48 + markX, baseY - 1 + movOfsY);
		      }
		    }
		    // The name plate shows only for a party actor in phases 2, 7 or 6, and not during
		    // combo play or the battle-start movement.
		    if (app.act_chr_flg && (int) app.btl_act_que_tbl[0] < (int) app.btl_ply_max && ((int) app.btl_pha == 2 || (int) app.btl_pha == 7 || (int) app.btl_pha == 6) && !app.bcombo_ply_flg && !app.btl_start_mov)
		    {
		      int nameX = -this.screen_ofx;
		      int nameY = 548 + this.screen_ofy;
		      this.draw_ptn(app, 140, nameX + 97 + (417 + gaugeOfsX) - 225, nameY + movOfsY - 48);
		      this.set_font_type2(26);
		      this.__setColor(app, 16777215);
		      this.setHutiColor(app, 0);
		      this.drawString_sub(app, this.get_chr_name(app, (int) app.scr_hensu[269 + (int) app.btl_act_que_tbl[0]]), nameX + 97 + (417 + gaugeOfsX) - 225 + 150, nameY + movOfsY - 48 + 12, 5);
		    }
		  }
	}
	
	/// <summary>
	/// Finds the first living battler, in index order, whose countdown is at or below zero. It
	/// clamps that countdown to zero, re-sorts the queue and raises act_chr_flg. Only one battler
	/// is handled per call, and it returns whether one was found. Dead battlers are ignored.
	/// </summary>
	private bool act_que_time_cnt_zero_chk(GameLib app)
	{
	  bool flag = false;
	  for (int index = 0; index < (int) app.btl_chr_max; ++index)
	  {
	    if ((int) app.btl_chr_hp[index] > 0 && (int) app.btl_act_que_time_cnt[index] <= 0)
	    {
	      app.btl_act_que_time_cnt[index] = (short) 0;
	      this.que_tbl_reset(app);
	      app.act_chr_flg = true;
	      flag = true;
	      break;
	    }
	  }
	  return flag;
	}

	/// <summary>
	/// Insertion sort of the living battlers into btl_act_que_tbl by ascending countdown. Only the
	/// first (living count) slots are rewritten. With nobody alive, slot 0 stays -1.
	/// </summary>
	private void que_tbl_reset(GameLib app)
	{
		  // While a script wait and the tutorial flag are both active, the queue is left
		  // untouched.
		  if (app.scr_btl_wait_idx != -1 && (int) app.btl_tut_flg != 0)
		    return;
		  int queCnt = 1;
		  app.btl_act_que_tbl[0] = (short) -1;
		  for (int chrIdx = 0; chrIdx < (int) app.btl_chr_max; ++chrIdx)
		  {
		    if ((int) app.btl_chr_hp[chrIdx] > 0)
		    {
		      if ((int) app.btl_act_que_tbl[0] == -1)
		      {
		        app.btl_act_que_tbl[0] = (short) chrIdx;
		      }
		      else
		      {
		        int queIdx;
		        for (queIdx = queCnt - 1; queIdx >= 0; --queIdx) {
		          // On an equal countdown the scan stops, so the later index goes behind the
		          // earlier one. For example, counts 30, 10 and 30 for battlers 0, 1 and 2 sort to
		          // [1, 0, 2].
		          if ((int) app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[queIdx]] == (int) app.btl_act_que_time_cnt[chrIdx])
		            break;
		          if ((int) app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[queIdx]] > (int) app.btl_act_que_time_cnt[chrIdx])
		            app.btl_act_que_tbl[queIdx + 1] = app.btl_act_que_tbl[queIdx];
		          else
		            break;
		        }
		        app.btl_act_que_tbl[queIdx + 1] = (short) chrIdx;
		        ++queCnt;
		      }
		    }
		  }
	}

	/// <summary>
	/// Staggers countdowns at battle start along the queue order, with 13 gauge pixels per step.
	/// Modes 0 and 1 scale the party's or the enemies' countdowns. Mode 2 spreads the party from
	/// zero and scales the enemies, and mode 3 does the reverse.
	/// </summary>
	private void act_time_ini(GameLib app, int mode)
	{
	  int sideMax = (int) app.btl_ply_max;
	  if ((int) app.btl_ply_max < (int) app.btl_emy_max)
	    sideMax = (int) app.btl_emy_max;
	  // In modes 0 and 1 the step count starts from the larger side's size minus one.
	  int slot = sideMax - 1;
	  if (mode == 0) {
	    for (int index = 0; index < (int) app.btl_chr_max; ++index) {
	      if ((int) app.btl_act_que_tbl[index] < (int) app.btl_ply_max) {
	        // The countdown is scaled by (367 + ofx - 13 * slot) * 100 / (367 + ofx) percent. With
	        // ofx 0 and slot 2 that is 34100 / 367 = 92, so a count of 300 becomes 276. Earlier
	        // queue entries get the largest cut.
	        app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] = (short) ((int) app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] * ((417 + this.screen_ofx - 50 - 13 * slot) * 100 / (417 + this.screen_ofx - 50)) / 100);
	        --slot;
	      }
	    }
	  } else if (mode == 1) {
	    for (int index = 0; index < (int) app.btl_chr_max; ++index) {
	      if ((int) app.btl_act_que_tbl[index] >= (int) app.btl_ply_max) {
	        app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] = (short) ((int) app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] * ((417 + this.screen_ofx - 50 - 13 * slot) * 100 / (417 + this.screen_ofx - 50)) / 100);
	        --slot;
	      }
	    }
	  } else if (mode == 2) {
	    int order = 0;
	    for (int index = 0; index < (int) app.btl_chr_max; ++index) {
	      if ((int) app.btl_act_que_tbl[index] < (int) app.btl_ply_max) {
	        // The countdown is set to the time worth 13 * order gauge pixels. With full 400 and
	        // order 1, that is 400 * 13 / 367 = 14; order 0 acts at once.
	        app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] = (short) ((int) app.btl_act_stn_time * 20 * (13 * order) / (417 + this.screen_ofx - 50));
	        ++order;
	      }
	    }
	    int rest = (int) app.btl_emy_max - 1;
	    for (int index = 0; index < (int) app.btl_chr_max; ++index) {
	      if ((int) app.btl_act_que_tbl[index] >= (int) app.btl_ply_max) {
	        app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] = (short) ((int) app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] * ((417 + this.screen_ofx - 50 - 13 * rest) * 100 / (417 + this.screen_ofx - 50)) / 100);
	        --rest;
	      }
	    }
	  } else if (mode == 3) {
	    int order = 0;
	    for (int index = 0; index < (int) app.btl_chr_max; ++index) {
	      if ((int) app.btl_act_que_tbl[index] >= (int) app.btl_ply_max) {
	        app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] = (short) ((int) app.btl_act_stn_time * 20 * (13 * order) / (417 + this.screen_ofx - 50));
	        ++order;
	      }
	    }
	    int rest = (int) app.btl_ply_max - 1;
	    for (int index = 0; index < (int) app.btl_chr_max; ++index) {
	      if ((int) app.btl_act_que_tbl[index] < (int) app.btl_ply_max) {
	        app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] = (short) ((int) app.btl_act_que_time_cnt[(int) app.btl_act_que_tbl[index]] * ((417 + this.screen_ofx - 50 - 13 * rest) * 100 / (417 + this.screen_ofx - 50)) / 100);
	        --rest;
	      }
	    }
	  }
	}
	
	/// <summary>
	/// Counts living enemies (index of btl_ply_max or more) whose status has none of the mask bits.
	/// Mode nonzero adds bit 8192 to the mask. A negative chr_idx checks every battler; otherwise
	/// only that one is checked, giving 0 or 1. Party slots never count.
	/// </summary>
	private int now_action_chr_chk(GameLib app, int chr_idx, int mode)
	{
	  int statMask = 265216;
	  if (mode != 0)
	    statMask |= 8192;
	  int cnt = 0;
	  int startIdx;
	  int endIdx;
	  if (chr_idx < 0) {
	    startIdx = 0;
	    endIdx = (int) app.btl_chr_max;
	  } else {
	    startIdx = chr_idx;
	    endIdx = startIdx + 1;
	  }
	  for (int chrIdx = startIdx; chrIdx < endIdx; ++chrIdx) {
	    if ((int) app.btl_chr_hp[chrIdx] > 0 && ((int) app.btl_chr_stat[chrIdx] & statMask) == 0 && chrIdx >= (int) app.btl_ply_max)
	      ++cnt;
	  }
	  return cnt;
	}
	
	/// <summary>
	/// Returns -1 for enemies and 122 + character number for party members.
	/// </summary>
	private int get_eishou_efe(GameLib app, int chr_idx)
	{
	  int efeNo = -1;
	  if (chr_idx < (int) app.btl_ply_max)
	    efeNo = 122 + (int) app.scr_hensu[269 + chr_idx];
	  return efeNo;
	}

	/// <summary>
	/// Uses one of the item at have_item_list[i_idx] for the battler at queue slot 0. Mode 0 takes
	/// the item's skill from item_effect_no_tbl column 4. Any other mode puts a heal amount in
	/// btl_damage_point. Targets, effects and the log message are then set.
	/// </summary>
	private void btl_item_use_dat_set(GameLib app, int i_idx, int mode, int tag)
	{
		  app.btl_com_dat = (sbyte) 3;
		  app.btl_effect = (sbyte) 14;
		  app.btl_pha = (sbyte) 4;
		  // Lowers the owned count. For ids below 70, reaching zero rebuilds the usable list.
		  app.scr_flg[660 + (int) app.have_item_list[i_idx]]--;
		  if ((int) app.scr_flg[660 + (int) app.have_item_list[i_idx]] == 0 && (int) app.have_item_list[i_idx] < 70)
		    this.have_item_list_reset(app);
		  app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] |= 268435456;
		  app.moji_time = (sbyte) 20;
		  if (mode == 0)
		  {
		    app.btl_chr_alpha[(int) app.btl_act_que_tbl[0]] = (sbyte) 100;
		    this.g3d_col_set_chr(app, (int) app.btl_act_que_tbl[0], (int) app.btl_chr_col[(int) app.btl_act_que_tbl[0], 0], (int) app.btl_chr_col[(int) app.btl_act_que_tbl[0], 1], (int) app.btl_chr_col[(int) app.btl_act_que_tbl[0], 2], 1f, 0);
		    app.skillIdxSta = (short) this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][4];
		  }
		  else
		  {
		    app.btl_damage_point = (short) -1;
		    // Column 2 bit 1 means HP and bit 2 means MP; items with both read the combined table.
		    // With neither bit set, the amount stays -1.
		    if ((this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][2] & 1) != 0)
		    {
		      if ((this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][2] & 2) != 0)
		        app.btl_damage_point = (short) this.item_heal_hmp_add_tbl[1][this.item_dat_tbl[(int) app.have_item_list[i_idx]][2] - 14];
		      else
		        app.btl_damage_point = (short) this.item_heal_hp_add_tbl[this.item_dat_tbl[(int) app.have_item_list[i_idx]][2] - 1];
		    }
		    else if ((this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][2] & 2) != 0)
		      app.btl_damage_point = (short) this.item_heal_mp_add_tbl[this.item_dat_tbl[(int) app.have_item_list[i_idx]][2] - 9];
		  }
		  this.btl_target_reset(app);
		  // Target selection depends on btl_target_reset clearing the old targets first.
		  // tag_req_wait_set fills the per-target delays used below, and the first target becomes
		  // Attack_Target.
		  this.skl_target_set(app, tag, this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][1]);
		  this.tag_req_wait_set(app, tag);
		  app.Attack_Target = (sbyte) app.btl_tag_set_tbl[0];
		  // Effects and animations are only requested when not in auto battle and sys_save[22] is
		  // 1.
		  if (!app.btl_auto_flg && (int) app.sys_save[22] == 1)
		  {
		    app.btl_acm_mov_wait = (sbyte) 32;
		    byte actArg = (byte) 0;
		    this.skl_item_act_set(app, 0, actArg, this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][1], 0);
		    this.skl_item_act_set(app, 1, actArg, this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][1], 0);
		    this.skl_item_act_set(app, 2, actArg, this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][1], 32);
		  }
		  // A skill of type 1 hits Attack_Target atkNum times. Each hit's effect and damage number
		  // is delayed 5 more frames than the last: 34 and 35 for the first hit, then 39 and 40.
		  if (this.skill_data_tbl[(int) app.skillIdxSta][2] == (short) 1)
		  {
		    int atkNum = this.skl_atk_num_get(app, (int) app.skillIdxSta, app.btl_chr_hp_write[(int) app.btl_act_que_tbl[0]], app.btl_chr_sp_write[(int) app.btl_act_que_tbl[0]], 0);
		    this.efe_pos_set(app, (int) app.Attack_Target, 0);
		    for (int index = 0; index < atkNum; ++index)
		    {
		      if (!app.btl_auto_flg && (int) app.sys_save[22] == 1)
		        app.battle_efe_idx = (short) this.effect_request(this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][0], (int) app.efe_pos[0], (int) app.efe_pos[1], (int) app.efe_pos[2], (int) app.btl_tag_set_tbl[index] + 1, 34 + index * 5, this.btl_efe_size_get(app, (int) app.btl_tag_set_tbl[index]), this.tag_pos_vec_get(app, (int) app.btl_act_que_tbl[0]), this.tag_pos_vec_get(app, (int) app.Attack_Target));
		      app.btl_damage_point = (short) 1;
		      app.btl_damage_point = this.dam_draw_req_sub(app, (int) app.Attack_Target, (int) app.btl_damage_point, 35 + index * 5, 23);
		      // Damage to the target builds up in dam_keep_tbl, negated. Each hit that leaves the
		      // total at or above current HP counts as an overkill.
		      app.dam_keep_tbl[(int) app.Attack_Target] += (short) ((int) app.btl_damage_point * -1);
		      if ((int) app.btl_chr_hp[(int) app.Attack_Target] <= (int) app.dam_keep_tbl[(int) app.Attack_Target])
		        app.over_kill_num[(int) app.Attack_Target]++;
		      if (!app.btl_auto_flg && (int) app.sys_save[22] == 1)
		      {
		        app.skl_effect_on = true;
		        app.ambient_light_chg_tim = 10;
		      }
		      // Damage number positions cycle from 0 to 6.
		      app.dam_draw_position += (sbyte) 1;
		      if ((int) app.dam_draw_position >= 7)
		        app.dam_draw_position = (sbyte) 0;
		    }
		  }
		  else if ((int) app.sys_save[22] == 1 && !app.btl_auto_flg)
		  {
		    // Other skill types get one effect per valid target, delayed by 34 plus that target's
		    // request wait.
		    for (int index = 0; index < (int) app.tag_set_idx_max; ++index)
		    {
		      if (app.btl_tag_set_tbl[index] != (short) -1)
		      {
		        // efe_pos is zeroed before efe_pos_set so that no earlier target's position
		        // carries over.
		        app.efe_pos[0] = 0;
		        app.efe_pos[1] = 0;
		        app.efe_pos[2] = 0;
		        this.efe_pos_set(app, (int) app.btl_tag_set_tbl[index], 0);
		        int efeIdx = this.effect_request(this.item_effect_no_tbl[(int) app.have_item_list[i_idx]][0], (int) app.efe_pos[0], (int) app.efe_pos[1], (int) app.efe_pos[2], (int) app.btl_tag_set_tbl[index] + 1, 34 + (int) app.btl_req_wait_time[(int) app.btl_tag_set_tbl[index]], this.btl_efe_size_get(app, (int) app.btl_tag_set_tbl[index]), this.tag_pos_vec_get(app, (int) app.btl_act_que_tbl[0]), this.tag_pos_vec_get(app, (int) app.btl_tag_set_tbl[index]));
		        // battle_efe_idx keeps the last successful request, and -1 results are skipped.
		        if (efeIdx != -1)
		          app.battle_efe_idx = (short) efeIdx;
		        app.skl_effect_on = true;
		        app.ambient_light_chg_tim = 10;
		      }
		    }
		    app.not_flip_cnt = (sbyte) 3;
		  }
		  // The item name comes from the Japanese or English table, depending on the language
		  // flag.
		  if (gameSystem.japan)
		    this.btl_msg_log_set(app, gameSystem.item_nam_tbl[(int) app.have_item_list[i_idx]], string.Empty, -1);
		  else
		    this.btl_msg_log_set(app, gameSystem.e_item_nam_tbl[(int) app.have_item_list[i_idx]], string.Empty, -1);
	}
	
	/// <summary>
	/// Two-stage escape. The first call, with flag bits 8 and 16 both clear on the actor, decides
	/// the outcome and starts a timer. Later calls count the timer down and then move to phase 16
	/// after a flight, or phase 5 when blocked.
	/// </summary>
	private void btl_escape_set(GameLib app)
	{
	  if (((int) app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] & 24) == 0) {
	    if (app.btl_esc_flg) {
	      // A successful flight forfeits all experience, gold, items and bonuses.
	      app.btl_mst_max = (short) 0;
	      app.btl_get_exp = 0;
	      app.btl_get_gold = 0;
	      app.get_item_cnt = (sbyte) 0;
	      app.btl_get_skill_point_bonus = (short) 0;
	      app.btl_get_gold_bonus = (short) 0;
	      app.btl_get_exp_bonus = 0;
	      // Clears battle flags for all queued battlers. Party members, indexed by battle slot,
	      // have their status bits kept in scr_hensu[864 + chrNo].
	      for (int index = 0; index < (int) app.btl_chr_max; ++index) {
	        app.btl_chr_flg[(int) app.btl_act_que_tbl[index]] = 0;
	        app.btl_chr_flg2[(int) app.btl_act_que_tbl[index]] &= 88081412;
	        if (index < (int) app.btl_ply_max) {
	          int chrNo = app.scr_hensu[269 + index];
	          app.scr_hensu[864 + chrNo] = (short) ((int) app.btl_chr_stat[index] & 34304);
	          if ((int) app.btl_chr_hp[index] > 0) {
	            // Living party members are turned 180 degrees if needed and moved 15 units along
	            // z.
	            if ((int) app.btl_chr_vector[index] == 0) {
	              app.btl_chr_vector[index] = (sbyte) 1;
	              this.M_postRotate2(0 + app.scr_hensu[269 + index], 0.0f, 180f, 0.0f);
	            }
	            Vector3 position = GSYS.cobj_data_obj[0 + app.scr_hensu[269 + index]].transform.position;
	            position.z += 15f;
	            this.btl_chr_trans_req_set(app, index, position, 20f, 15, 0);
	          }
	        }
	      }
	      // Bit 8 marks a successful escape and bit 16 a blocked one; the second stage reads both.
	      app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] |= 8;
	      string who;
	      if ((int) app.btl_ply_max != 1) {
	        if (gameSystem.japan)
	          who = string.Format("{0}たちは", (object) this.get_chr_name(app, (int) app.scr_hensu[269 + (int) app.btl_act_que_tbl[0]]));
	        else
	          who = string.Format("{0} and party", (object) this.get_chr_name(app, (int) app.scr_hensu[269 + (int) app.btl_act_que_tbl[0]]));
	      } else if (gameSystem.japan)
	        who = string.Format("{0}は", (object) this.get_chr_name(app, (int) app.scr_hensu[269 + (int) app.btl_act_que_tbl[0]]));
	      else
	        who = string.Format("{0} ", (object) this.get_chr_name(app, (int) app.scr_hensu[269 + (int) app.btl_act_que_tbl[0]]));
	      if (gameSystem.japan)
	        this.btl_msg_log_set(app, who, "逃げ出した", 30);
	      else
	        this.btl_msg_log_set(app, who, " fled!", 30);
	      this.efe_all_reset(0, 0);
	      app.sftKeyChg = 0;
	      app.sftKeyChg2 = 0;
	      app.battle_flg = false;
	      // Unless the skill's column 8 is 117 or a party member has equipment 214, there is a 50%
	      // chance to drop 1-3% of the gold. For example, 1000 gold at 2% loses 20. Below 34 gold
	      // the loss rounds to zero, so nothing is logged.
	      if (this.skill_data_tbl[(int) app.skillIdxSta][8] != (short) 117 && this.all_chr_soubi_chk(app, 214, 1) == 0 && this.srnd(app) % 100 < 50) {
	        int rate = this.srnd(app) % 3 + 1;
	        int lostGold = this.sint_get(app, app.scr_hensu, 308) * rate / 100;
	        if (lostGold > 0) {
	          string str;
	          if (gameSystem.japan)
	            str = string.Format("{0}Gを落としてしまった･･･", (object) lostGold);
	          else
	            str = string.Format("Dropped {0} gold･･･", (object) lostGold);
	          this.btl_msg_log_set2(app, str, 30);
	          this.sint_add(app, app.scr_hensu, 308, lostGold * -1);
	        }
	      }
	    } else {
	      app.btlaniTime = (sbyte) 0;
	      app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] |= 16;
	      if (gameSystem.japan)
	        this.btl_msg_log_set(app, string.Empty, "まわりこまれた！", 30);
	      else
	        this.btl_msg_log_set(app, string.Empty, "Cut off in escape!", 30);
	    }
	    // The timer is 24 after a flight, otherwise one less than moji_time, and moji_time is then
	    // set to match.
	    if (((int) app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] & 8) != 0)
	      app.btlaniTime = (sbyte) 24;
	    else
	      app.btlaniTime = (sbyte) ((int) app.moji_time - 1);
	    app.moji_time = app.btlaniTime;
	  } else {
	    app.btlaniTime += (sbyte) -1;
	    if ((int) app.btlaniTime <= 0) {
	      app.btlaniTime = (sbyte) 0;
	      app.btl_pha = (sbyte) 16;
	      if (((int) app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] & 16) != 0)
	      {
	        // After a block the turn continues in phase 5, and escape bit 16 and skill bit 4 are
	        // cleared.
	        app.btl_pha = (sbyte) 5;
	        app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] &= -17;
	        app.btl_chr_flg[(int) app.btl_act_que_tbl[0]] &= -5;
	      }
	    }
	  }
	}

	/// <summary>
	/// Assigns party members to up to five pose slots. The party member at queue slot 0 gets slot
	/// 0, and the others get random slots from 1 to party size minus 1. Each pose row is then
	/// applied.
	/// </summary>
	private void result_chr_pos_set(GameLib app)
	{
		  int[] slotTbl = new int[5]{ -1, -1, -1, -1, -1 };
		  for (int plyIdx = 0; plyIdx < (int) app.btl_ply_max; ++plyIdx) {
		    int tryCnt = 0;
		    int slot;
		    do {
		      slot = plyIdx != (int) app.btl_act_que_tbl[0] ? this.srnd(app) % ((int) app.btl_ply_max - 1) + 1 : 0;
		      // A taken slot sets slot to -1 so the do-while retries.
		      if (slotTbl[slot] != -1) {
		        slot = -1;
		      } else {
		        slotTbl[slot] = plyIdx;
		      }
		      ++tryCnt;
		      // After 100 tries the member takes the first free slot.
		      if (tryCnt >= 100) {
		        for (int index = 0; index < slotTbl.Length; ++index) {
		          if (slotTbl[index] == -1) {
		            slotTbl[index] = plyIdx;
		            break;
		          }
		        }
		        break;
		      }
		    }
		    while (slot == -1);
		  }
		  for (int index = 0; index < slotTbl.Length; ++index) {
		    if (slotTbl[index] != -1) {
		      if ((int) app.btl_ply_max == 1) {
		        this.M_postTranslate2(0 + app.scr_hensu[269 + slotTbl[index]], this.btl_result_pos_tbl[0, 0], this.btl_result_pos_tbl[0, 1], this.btl_result_pos_tbl[0, 2]);
		        this.M_postRotate(0 + app.scr_hensu[269 + slotTbl[index]], this.btl_result_pos_tbl[0, 3], this.btl_result_pos_tbl[0, 4], this.btl_result_pos_tbl[0, 5]);
		      } else {
		        // Downed members in slots 2 and up are shifted 1.2 further along z.
		        if (index >= 2 && (int) app.btl_chr_hp[slotTbl[index]] == 0)
		          this.M_postTranslate2(0 + app.scr_hensu[269 + slotTbl[index]], this.btl_result_pos_tbl[index + 1, 0], this.btl_result_pos_tbl[index + 1, 1], this.btl_result_pos_tbl[index + 1, 2] + 1.2f);
		        else
		          this.M_postTranslate2(0 + app.scr_hensu[269 + slotTbl[index]], this.btl_result_pos_tbl[index + 1, 0], this.btl_result_pos_tbl[index + 1, 1], this.btl_result_pos_tbl[index + 1, 2]);
		        this.M_postRotate(0 + app.scr_hensu[269 + slotTbl[index]], this.btl_result_pos_tbl[index + 1, 3], this.btl_result_pos_tbl[index + 1, 4], this.btl_result_pos_tbl[index + 1, 5]);
		      }
		    }
		  }
		  app.gcam_angle = 0.0f;
	}
}
