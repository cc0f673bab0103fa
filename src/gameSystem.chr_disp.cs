/*
 * Draws one frame's characters and overlays by queuing sprite requests and flushing them in
 * layered batches with SprReqSort and SprReqTrans. gctrl_char_disp with mode 0 walks the event
 * characters from the last index down and sends each visible one to gctrl_gchr_disp. That method
 * works out screen position, animation frame, zoom, alpha and the fall clip line, then draws
 * through draw_chr_sub or gchr_ptn_ctrl_draw. Mode 0 also clears the eight-slot deferred buffer
 * that gchr_up_disp fills, and a later call with a nonzero mode replays that buffer. Fall clipping
 * and zoom pass from one character to the next through shared app fields such as draw_chr_line and
 * draw_chr_zoom.
 */
using System;

public partial class gameSystem
{
    /// <summary>
    /// Base image number for each break-hit attribute, indexed by brk_hit_atr in gctrl_char_disp.
    /// </summary>
    Int16[] dam_ptn_tbl;
    /// <summary>
    /// Per-attribute centring offsets: element [k][0] is subtracted from x and [k][1] from y, and
    /// row 5 is used for image 396.
    /// </summary>
    Int16[][] dam_cen_tbl;

    /// <summary>
    /// Clips a sizX by sizY source rectangle to the visible area and queues one sprite request for
    /// it. Pixels cut from the left or top become dx and dy, which move the source origin instead
    /// of the destination.
    /// </summary>
    void draw_chr_cut(GameLib app, Int32 idx, Int32 x, Int32 y, Int32 sx, Int32 sy, Int32 sizX, Int32 sizY, Int32 ofsx, Int32 ofsy, Int32 pri, Int32 alpha, Int32 zoom)
    {
        // Position is shifted by the anchor offset first, so the clipping below works on the
        // top-left corner.
        x -= ofsx;
        y -= ofsy;

        Int32 dx,dy;
        // The bottom clip edge is draw_chr_line, the current fall line, not the full screen
        // height.
        Int32 dot_size_y = app.draw_chr_line;

        // Priority mapping: below -10000 becomes -1, -1 is kept, 0 becomes the anchored y (depth
        // sorting by height on screen), and any other value is raised by 9216.
        if (pri < -10000)
        {
            pri = -1;
        }
        else if (pri != -1)
        {
            // Here y still holds the anchored value, because the vertical clamp comes later.
            if (pri == 0)
            {
                pri = y;
            }
            else
            {
                pri += 9216;
            }
        }
        
        // A sprite past the right edge is narrowed, and one that ends at or left of 0 is dropped.
        // For example x = 300, sizX = 40 with a width of 320 gives sizX = 20.
        if (x + sizX > app.scr_put_dot_size_x)
        {
			sizX = app.scr_put_dot_size_x - x;
			if(sizX <= 0) return;
		}
        else if(x + sizX <= 0)
        {
			return;
		}
        
        dx = 0;
		// dx is the width cut off on the left. For example x = -10, sizX = 40 gives dx = 10, x = 0
		// and a drawn width of 30.
		if(x < 0)
        {
			dx = 0 - x;
			x = 0;
		}

        // The same clipping is applied vertically against the fall line instead of the screen
        // height.
        if (y + sizY > dot_size_y)
        {
			sizY = dot_size_y - y;
			if(sizY <= 0) return;
		}
        else if(y + sizY <= 0)
        {
			return;
		}
        
        dy = 0;
		if(y < 0)
        {
			dy = 0 - y;
			y = 0;
		}
        
		// The scroll offset is added only after clipping, so clipping works in viewport
		// coordinates.
		x += app.scr_ofs_x;
		y += app.scr_ofs_y;

        // A zoom below 1 draws nothing. A zoom under 100 moves the sprite so that its horizontal
        // centre and bottom edge stay fixed.
        if (zoom < 100)
        {
            if (zoom < 1)
            {
                return;
            }
            
            // For example sizX = 40, dx = 0 and zoom = 50 gives x += 20 - 10, which moves the
            // sprite 10 pixels right.
            x += sizX / 2 - (sizX / 2 - dx) * zoom / 100;
			// Bottom anchoring: sizY = 60, dy = 0, zoom = 50 gives y += 60 - 30 = 30.
			y += sizY- (sizY - dy) * zoom / 100;
        }
        
        // Slivers of one pixel or less are skipped. idx -1 or an all_img entry of -1 means there
        // is no image to draw.
        if (dx >= 0 && dy >= 0 && sizY - dy > 1 && sizX - dx > 1)
        {
            if (idx == -1)
                return;
            
            if (shared_data.all_img[idx] != -1)
            {
                // Source origin and size are halved and the zoom is doubled when they are passed
                // to SprReq.
                SprReq(shared_data.all_img[idx],
                        x, y,
                        (sx + dx) / 2, (sy + dy) / 2, (sizX - dx) / 2,
                        (sizY - dy) / 2, 0, 0, zoom * 2, zoom * 2,
                        0, pri, 0);	
            }
        }
    }

    /// <summary>
    /// Returns false for the action character unless ply_act_flg is 4 or 11. It also returns false
    /// for every index except 1 while player effect 3 or 4 is running (ply_efe_cnt &gt;= 0).
    /// </summary>
    Boolean obj_draw_chk(GameLib app, Int32 num)
    {
        // && binds tighter than ||, so the two hide conditions are tested independently.
        if (num == app.ply_act_num && app.ply_act_flg != 4 && app.ply_act_flg != 11 || app.ply_efe_cnt >= 0 && num != 1 && (app.ply_efe_num == 3 || app.ply_efe_num == 4))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns 1 only when bit 0 of gchr_flg is set and the character type is 1. Otherwise it
    /// returns -1.
    /// </summary>
    Int32 ply_disp_chk(GameLib app, Int32 num)
    {
        if ((app.gchr_flg[num] & 1) == 0 || app.gchr_char_type[num] != 1)
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Mode 0 draws the characters and the mode-0 overlays and rebuilds the deferred list. A
    /// nonzero mode replays that list and then calls bos_war_item_ckpt_draw. Both modes end with a
    /// sort-and-transfer flush.
    /// </summary>
    void gctrl_char_disp(GameLib app, Int32 mode)
    {
        Int32 i;
        
        Int32 x, y, img;
        
        Int32 dsp_ply;

        dsp_ply = 0;

        if (mode == 0)
        {
            // Clearing the deferred count here means a later nonzero-mode call replays only what
            // this pass queued.
            app.gchr_up_disp_cnt = 0;
            
            // Indices run from high to low, so requests are queued in reverse index order before
            // sorting.
            for (i = app.eveChrCnt - 1; i >= 0; i--)
            {
                Int32 tnd;
                
                tnd = 0;
                // The player index is skipped while player effect 3 or higher is active.
                if (i == app.plyIdx && app.ply_efe_num >= 3)
                {
                    tnd = 1;
                }

                // The sub character and an active NPC are skipped at their own index because the
                // player's turn below draws them.
                if (tnd == 0 && i != app.ply_sub_num)
                {
                    if (ply_npc_chk(app) == 0 || ply_npc_get(app) != i)
                    {
                        if (obj_draw_chk(app, i))
                        {
                            if (dsp_ply == 0 && ply_disp_chk(app, i) > 0)
                            {
                                dsp_ply = 1;
                            }

                            // At the player's turn, the active NPC and a living sub character are
                            // queued just before the player.
                            if (i == app.plyIdx && ply_npc_chk(app) != 0)
                            {
                                gctrl_gchr_disp(app, ply_npc_get(app));
                            }

							if (i == app.plyIdx && gchr_chk_life(app, app.ply_sub_num))
							{
								gctrl_gchr_disp(app, app.ply_sub_num);
							}

                            if (gchr_chk_life(app, i))
                            {
                                gctrl_gchr_disp(app, i);
                            }
                        }
                    }
                }
            }
            
            // This flush sorts and sends the character batch before any overlay is queued, so the
            // overlays go out in their own later batches.
            SprReqSort(0, shared_data.spr_req_cnt);
            SprReqTrans(0, shared_data.spr_req_cnt, 1);
            

            // While player effect 3 or 4 runs, everything after this point in mode 0 is skipped.
            // That includes the break-hit countdown, so those effects also stop counting down.
            if (app.ply_efe_cnt >= 0)
            {
                if (app.ply_efe_num == 3 || app.ply_efe_num == 4)
                {
                    return;
                }
            }
            

            // The action character is hidden in the loop by obj_draw_chk unless its flag is 4 or
            // 11. Here it is drawn in a separate batch when its flag is 6 or 7, or when bit
            // KEY_DIR_0 of scr_hensu[1434] is set.
            if (app.ply_act_num > 0)
            {
                if (app.ply_act_flg == 7 || app.ply_act_flg == 6 || (app.scr_hensu[1434] & KEY_DIR_0) != 0)
                {
                    gctrl_gchr_disp(app, app.ply_act_num);
                }
            }
            

            SprReqSort(0, shared_data.spr_req_cnt);
            SprReqTrans(0, shared_data.spr_req_cnt, 1);
            

            // There are ten break-hit effect slots, and each one is live while its counter is
            // positive.
            for (i = 0; i < 10; i++)
            {
                if (app.brk_hit_cnt[i] > 0)
                {
                    x = app.brk_chr_x[i];
                    y = app.brk_chr_y[i];
                    
                    // Attribute 1 alternates between two consecutive images on the counter's low
                    // bit.
                    img = dam_ptn_tbl[app.brk_hit_atr[i]];
                    
                    if (app.brk_hit_atr[i] == 1)
                    {
                        img += app.brk_hit_cnt[i] & 1;
                    }
                    
                    // World coordinates become screen coordinates by subtracting the scroll and
                    // adding KEY_DIR_18.
                    x += (KEY_DIR_18 - app.scr_x);
                    y += (KEY_DIR_18 - app.scr_y);
                    
                    // Image 396 always uses centring row 5. Other images use the row given by
                    // gchr_dam_atb for the same slot number.
                    if (img == 396)
                    {
                        x -= dam_cen_tbl[5][0];
                        y -= dam_cen_tbl[5][1];
                    }
                    else
                    {
                        x -= dam_cen_tbl[app.gchr_dam_atb[i]][0];
						y -= dam_cen_tbl[app.gchr_dam_atb[i]][1];
                    }
                    
                    draw_chr(app, KEY_DIR_21, x, y, img, y);
                    // The counter only decreases when scr_flg[KEY_DIR_24] is 0 or scr_flg[1653] is
                    // set, and no menu or magic selection is open. Otherwise the effect stays on
                    // screen.
                    if (app.scr_flg[KEY_DIR_24] == 0 || app.scr_flg[1653] != 0)
                    {
                        if (app.mnuFlg == 0 && app.magSelFlg == 0)
                        {
                            app.brk_hit_cnt[i]--;
                        }
                    }
                }
            }
            
            SprReqSort(0, shared_data.spr_req_cnt);
            SprReqTrans(0, shared_data.spr_req_cnt, 1);
            
            
            // There are eight item pop-up slots, and any nonzero counter shows its slot.
            for (i = 0; i < 8; i++)
            {
                if (app.itemDspCnt[i] != 0)
                {
                    // Above KEY_DIR_28 the item is drawn every frame. At or below it, only even
                    // counts draw, which makes the item blink. This loop never changes the
                    // counter.
                    if (app.itemDspCnt[i] > KEY_DIR_28 || (app.itemDspCnt[i] & 1) == 0)
                    {
                        img = app.itemDspEfe[i];
                        
                        // Item positions are divided by KEY_DIR_4 before the scroll is subtracted,
                        // and the on-screen y is also used as the priority.
                        draw_chr(app, KEY_DIR_21,
                                        app.itemDspPosX[i] / KEY_DIR_4 - app.scr_x,
                                        app.itemDspPosY[i] / KEY_DIR_4 - app.scr_y, img,
                                        app.itemDspPosY[i] / KEY_DIR_4 - app.scr_y);
                    }
                }
            }
        }
        
        // This flush runs in both modes, so the mode-0 overlays and the replay below are each
        // sent.
        SprReqSort(0, shared_data.spr_req_cnt);
        SprReqTrans(0, shared_data.spr_req_cnt, 1);
        
        if (mode != 0)
        {
            // Replays the entries that gchr_up_disp stored during the last mode-0 pass, in the
            // order they were added.
            for (i = 0; i < app.gchr_up_disp_cnt; i++)
            {
                draw_chr_sub(app,
                                app.gchr_up_disp_img[i],
                                app.gchr_up_disp_x[i],
                                app.gchr_up_disp_y[i],
                                app.gchr_up_disp_pat[i],
                                app.gchr_up_disp_pri[i],
                                app.gchr_up_disp_alp[i],
                                app.gchr_up_disp_zom[i]);
            }
            
            bos_war_item_ckpt_draw(app);
        }
    }

    /// <summary>
    /// Returns 0 when bit 1 of status KEY_DIR_1 is set for the character's status index, and 1
    /// otherwise.
    /// </summary>
    Int32 monster_shadow_disp_chk(GameLib app, Int32 num)
    {
        // Only the low 16 bits of gchr_stat_idx form the status index.
        Int32 chrIdx = app.gchr_stat_idx[num] & 0xffff;
        Int32 dsp_flg = 1;
        

        if ((monster_status_get(app, chrIdx, KEY_DIR_1) & 2) != 0)
        {
            dsp_flg = 0;
        }

        return dsp_flg;
    }

    /// <summary>
    /// Tests whether an object's box overlaps any active view, widened by ofs. mod 0 uses the
    /// character tables and any other value uses the tama tables.
    /// </summary>
    Boolean chk_scr_area(GameLib app, Int32 num, Int32 x, Int32 y, Int32 ofs, Int32 mod)
    {
        Int32 size_x, size_y;
        
        Int32 i;
        
        if (mod == 0)
        {
            // The first two slots pass without a test while scr_flg[KEY_DIR_3] is set, and so do
            // the action character and any character with flag bit 8192.
            if (num < 2 && app.scr_flg[KEY_DIR_3] != 0 || (app.ply_act_num == num || (app.gchr_flg[num] & 8192) != 0))
            {
                return true;
            }
            
            size_x = app.gchr_atr_size_x[num];
			size_y = app.gchr_atr_size_y[num];
			// A character with no collision width falls back to a 60 by 60 box.
			if(size_x <= 0) size_x = size_y = 60;
        }
        else
        {
			size_x = app.tama_size_x[num];
			size_y = app.tama_size_y[num];
		}

        // View indices run from 0 through scr_hensu[290] inclusive.
        for (i = 0; i <= app.scr_hensu[290]; i++)
        {		
			// Left and top get an extra 60 of margin. For example, a view at x 100, width 320, ofs
			// 60 and size_x 60 accepts x from -79 up to 479.
			if(   x + size_x > app.v2_scr_x[i] - ofs - 60 && x < app.v2_scr_x[i] + ofs + app.v2_scr_put_dot_size_x[i] && 
				  y + size_y > app.v2_scr_y[i] - ofs - 60 && y < app.v2_scr_y[i] + ofs + app.v2_scr_put_dot_size_y[i])
			{
				return true;
			}
		}
        return false;
    }

    /// <summary>
    /// Adds one draw to the deferred list that gctrl_char_disp replays in a nonzero mode. Values
    /// are cut to Int16, and once eight entries exist further requests are dropped without notice.
    /// </summary>
    void gchr_up_disp(GameLib app, Int32 img, Int32 x, Int32 y, Int32 pat, Int32 pri, Int32 alp, Int32 zom)
    {
        Int32 n = app.gchr_up_disp_cnt;
        
        if (n >= 0 && n < 8)
        {
            app.gchr_up_disp_img[n] = (Int16)img;
            app.gchr_up_disp_pat[n] = (Int16)pat;
            app.gchr_up_disp_x[n] = (Int16)x;
			app.gchr_up_disp_y[n] = (Int16)y;
			app.gchr_up_disp_pri[n] = (Int16)pri;
			app.gchr_up_disp_alp[n] = (Int16)alp;
			app.gchr_up_disp_zom[n] = (Int16)zom;
			app.gchr_up_disp_cnt++;
        }
    }

    /// <summary>
    /// Draws one character: it returns early for hidden cases, works out screen position, facing,
    /// zoom and the fall clip, then takes the enemy path or the player path. The draw offsets are
    /// cleared on entry and again on exit.
    /// </summary>
    void gctrl_gchr_disp(GameLib app, Int32 num)
    {
        Int32 alpha;
        
        Int32 has_unit = 2;
        Int32 disp_flg = 0;
        
        Int32 idx, wbdx;
        Int32 ply_dsp = 0;

        Int32 wdx, wdy, zoom, unit, dat, wbtl, tmp, tmp2;

        Int32 dam_img = app.gchr_image_num[num];

        Int32 img_pat = -1;

        // A position of exactly (0, 0) is treated as not placed and is never drawn.
        if (app.gchr_x[num] == 0 && app.gchr_y[num] == 0)
        {
            return;
        }
        
        // Slots 0 and 1 are hidden while their scr_hensu entry, starting at index 269, is
        // negative.
        if (num < 2 && app.scr_hensu[269 + num] < 0)
        {
			return;
		}
        
        // With flag SYS_KEY_BUTTON_ON the character is only drawn on even sysTim ticks, which
        // makes it flicker.
        if ((app.gchr_flg[num] & SYS_KEY_BUTTON_ON) != 0 && (app.sysTim & 1) == 0)
        {
			return;
		}

        app.chr_disp_off_x = (Int16)0;
        app.chr_disp_off_y = (Int16)0;

        Int32 img_mov = monster_shadow_disp_chk(app, num);

        Int32 inGameScreen = 0;
        Int32 ex = -1;

        Int32 along_ply = 0;

        wdx = wdy = 0;
        
        Int32 mov = app.gchr_muki[num];

        // Facing 127 is drawn as direction 3.
        if (mov == 127)
        {
            mov = 3;
        }
        
        zoom = 100;
        
        Int32 ofs = 0;
        Int32 fall_line;
        
        // Slots 0 and 1 have their own pattern-lock countdown and fall line. Every other character
        // shares draw_fall_line.
        if (num < 2)
        {
            if (app.chr_ptn_lock_wait[num] > 0)
            {
                app.chr_ptn_lock_wait[num]--;
            }
            
            fall_line = app.draw_fall_line_fall[num];
        }
        else
        {
            fall_line = app.draw_fall_line;
        }
        
        // The action character gets a 60-pixel margin in the on-screen test below.
        if (app.ply_act_num == num)
        {
            ofs = 60;
        }

        // Zoom applies only while a fall line is active and this character is a zoom target, or is
        // slot 0 or 1 with bit 4096 set. The value is read before this frame's fall update, so a
        // shrink set below is seen on the next call.
        if (app.draw_chr_line != 0)
        {
            if (app.draw_chr_zoom_idx == num || app.draw_chr_zoom_idx_sub == num || num < 2 && (app.scr_hensu[1434] & 4096) != 0)
            {
                if (num < 2)
                {
                    zoom = app.draw_chr_zoom_fall[num];
                }
                else
                {
                    zoom = app.draw_chr_zoom;
                }
            }
        }

        // A talk facing other than -1 overrides the stored facing.
        if (app.gchr_talk_flg[num] != -1)
        {
            mov = app.gchr_talk_flg[num];
        }
        
        // The bottom bound has no margin, unlike the other three edges.
        if (app.gchr_x[num] >= app.scr_min_x - ofs && app.gchr_x[num] < app.scr_max_x + ofs && app.gchr_y[num] >= app.scr_min_y - ofs && app.gchr_y[num] < app.scr_max_y)
        {
			inGameScreen = 1;
		}

        if (num < 2)
        {
            ex = num;
            
            if (chk_ply_spc(app, app.plyIdx, 0) != 0)
            {
                ply_dsp = 1;
            }
        }
        
        // The broad area test uses a margin of 60 and accepts any active view. The narrower
        // inGameScreen test decides whether the sprite itself is drawn.
        if ((app.gchr_flg[num] & KEY_DIR_20) == 0 && app.gchr_image_num[num] != 0 && chk_scr_area(app, num, app.gchr_x[num], app.gchr_y[num], 60, 0))
        {
            wdx = app.gchr_x[num] - app.scr_x;
            wdy = app.gchr_y[num] - app.scr_y;
            
            // Height raises the sprite on screen: gchr_z is scaled down by KEY_DIR_20 and
            // subtracted from y.
            wdy -= app.gchr_z[num] / KEY_DIR_20;

            // While gchr_add_pru_cnt is nonzero, gchr_add_pru shifts the sprite sideways.
            if (app.gchr_add_pru_cnt[num] != 0)
            {
                wdx += app.gchr_add_pru[num];
            }
            
            // When the shadow call returns a positive value, has_unit is set to 1.
            if (gchr_shadow_disp(app, num, app.gchr_x[num], app.gchr_y[num]) > 0)
            {
                has_unit = 1;
            }

            // Image numbers at or above KEY_SENSOR_INIT take the enemy path, and lower ones take
            // the player/NPC path.
            if (app.gchr_image_num[num] >= KEY_SENSOR_INIT)
            {
                //*** Enemy section ***
                
                img_pat = app.image_ptn[dam_img];
                
                // With bit 15 clear, the pattern is a row of chr_ptn_tbl with four frames per
                // direction, each frame held for six counts. For example, mov 2 and ptn_cnt 13
                // give column 8 + 2 = 10. With bit 15 set, the low 15 bits are a fixed pattern.
                if ((img_pat & 32768) == 0)
                {
                    img_pat = chr_ptn_tbl[img_pat & 32767][mov * 4 + app.gchr_ptn_cnt[num] / 2 / 3];
                }
                else
                {
                    img_pat &= 32767;
                }
                
                // For a falling event character: record it as the zoom target, move the clip line
                // to the fall line in screen space, clear its damage counter, and shrink the
                // shared zoom while it is above 10.
                if (num == app.chr_eve_num || num == app.chr_eve_num_sub)
                {
                    if (fall_line != 0)
                    {
                        idx = -1;

                        tmp = app.draw_chr_zoom;

                        // The sub event character shrinks by 7 per call, starting from slot 0's
                        // fall zoom, when the main event character is 0. Otherwise it shrinks by 3
                        // from the shared zoom.
                        if (num == app.chr_eve_num_sub)
                        {
                            if (app.chr_eve_num == 0)
                            {
                                idx = app.chr_eve_num;
                                tmp = app.draw_chr_zoom_fall[idx];
                            }

                            app.draw_chr_zoom_idx_sub = num;
                        }
                        else
                        {
                            app.draw_chr_zoom_idx = num;
                        }
                        
                        app.draw_chr_line = fall_line - (app.scr_y + app.chr_eve_fal_siz);
                        app.gchr_dam_cnt[num] = 0;

                        if (idx != -1)
                        {
                            app.draw_chr_line = fall_line - app.scr_y;

                            if (tmp > 10)
                            {
                                tmp -= 7;
                            }
                        }
                        else
                        {
                            app.draw_chr_line = fall_line - app.scr_y;

                            if (tmp > 10)
                            {
                                tmp -= 3;
                            }
                        }

                        app.draw_chr_zoom = tmp;
                        
                        has_unit = 1;
                    }
                }
                
                
                // Enemies are drawn with fixed priority -100 and full alpha.
                if (inGameScreen != 0)
                {
                    unit = app.gchr_image_num[num];
                    
                    wbtl = chr_ptn_idx_tbl[unit][1];

                    draw_chr_sub(app,
                            wbtl,
                            wdx,
                            wdy,
                            img_pat,
                            -100,
                            100,
                            zoom);
                }
                
                // Restores the clip line to full screen height so later characters are not cut at
                // this character's fall line.
                app.draw_chr_line = app.scr_put_dot_size_y;
            }
            else
            {
                // Player section
                
                Int32 bsi = ply_npc_get(app);
                // The sub character and an active NPC get a priority two below their y value.
                Int32 shd_pz = 0;

                if (num == app.ply_sub_num || bsi > 0 && bsi == num)
                {
					shd_pz = -2;
				}

                // Character types 1, 3 and 8 and move type 9 are always drawn. Other characters
                // skip odd damage counts, which makes them blink while hurt.
                if (app.gchr_char_type[num] == 1 || app.gchr_move_type[num] == 9 || app.gchr_char_type[num] == 3 || app.gchr_char_type[num] == 8 || (app.gchr_dam_cnt[num] & 1) == 0)
                {
                    // In the KEY_DIR_25 mode the player is drawn from pattern row KEY_DIR_23 with
                    // image row 95, shifted by -KEY_DIR_18. has_unit 0 then skips the normal draw
                    // for both slots.
                    if (num < 2 && app.scr_flg[KEY_DIR_25] != 0 && (num == app.plyIdx || (app.scr_hensu[1434] & 2) == 0))
                    {
                        if (num == app.plyIdx)
                        {
                            Int32 modY = 95;
                            img_pat = chr_ptn_tbl[KEY_DIR_23][mov * 4 + app.gchr_ptn_cnt[num] / 2 / 3];
                            Int32 sub_idx = chr_ptn_idx_tbl[modY][1];

                            draw_chr_sub(app, sub_idx, wdx - KEY_DIR_18, wdy - KEY_DIR_18, img_pat, wdy + shd_pz, 100, zoom);
                        }
                        
                        has_unit = 0;
                        if (app.gchr_dmg[num] >= 0 && app.scr_hensu[11] != num)
                        {
                            disp_flg |= 1;
                        }
                        if (app.gchr_change[num] >= 0)
                        {
                            disp_flg |= 2;
                        }
                        if (ex != -1)
                        {
                            disp_flg |= 4;
                        }
                        
                        along_ply = 1;
                    }
                    else if (app.scr_flg[KEY_DIR_25] != 0 && bsi > 0 && bsi == num && ply_npc_act_chk(app) != 0)
                    {
                        // An acting NPC is not drawn here while KEY_DIR_25 is set.
                        has_unit = 0;
                    }
                    else if (app.gchr_move_type[num] == 0)
                    {
                        // image_ptn[1] is a shared entry that is rewritten for each character
                        // before the pattern lookup.
                        app.image_ptn[1] = (Int16)(KEY_DIR_20 + num);
                        
                        Int32 wDat = KEY_DIR_0;
                        
                        // Slot 0 checks bit KEY_DIR_0 of scr_hensu[1434] and slot 1 checks bit 4.
                        if (num == 1)
						{
							wDat = 4;
						}

                        if ((app.scr_hensu[1434] & wDat) != 0)
                        {
							app.image_ptn[1] = (Int16)(num + KEY_DIR_22);
							
                            // The action character copies the player's animation counter so that
                            // both stay on the same frame.
                            if (num == app.ply_act_num)
                            {
								app.gchr_ptn_cnt[num] = app.gchr_ptn_cnt[app.plyIdx];
								has_unit = 1;
							}
						}
                        else if ((app.ply_fmov_muki[num] & 4) != 0)
						{
							// Bit 2 of ply_fmov_muki selects the alternate image set, and its low
							// two bits replace the facing.
							app.image_ptn[1] = (Int16)(num + KEY_DIR_24);
							mov = app.ply_fmov_muki[num] & 3;
						}
						
                        // This is the same fall handling as the enemy path, except that slots 0
                        // and 1 keep their own zoom in draw_chr_zoom_fall.
                        if (num == app.chr_eve_num || num == app.chr_eve_num_sub)
                        {
							if (fall_line != 0)
                            {
								tmp = app.draw_chr_zoom;
                                
                                if (num < 2)
								{
                                    tmp = app.draw_chr_zoom_fall[num];
                                }
								
                                if (num == app.chr_eve_num_sub)
								{
                                    app.draw_chr_zoom_idx_sub = num;

                                }
								else
                                {
                                    app.draw_chr_zoom_idx = num;

                                }
								app.gchr_dam_cnt[num] = 0;
                                
                                // Slots 0 and 1 shrink by 7 per call and the others by 3, stopping
                                // once the zoom reaches 10 or less.
                                if (num < 2)
								{
									app.draw_chr_line = fall_line - app.scr_y;
									if (tmp > 10)
                                    {
										tmp = tmp - 7;
									}
								}
								else
                                {
									app.draw_chr_line = fall_line - app.scr_y;
									if (tmp > 10)
									{
										tmp = tmp - 3;
									}
								}
                                
                                if (num < 2)
                                {
									app.draw_chr_zoom_fall[num] = tmp;
								}
                                else
                                {
									app.draw_chr_zoom = tmp;
								}
                                
                                has_unit = 1;
                            }           
                        }
                    }
                    
                    // has_unit starts at 2, so drawing happens unless a branch above cleared it to
                    // 0.
                    if (has_unit > 0)
                    {
                        dat = 0;
                        
                        if (inGameScreen != 0)
                        {
                            dam_img = app.gchr_image_num[num];

                            img_pat = app.image_ptn[dam_img];
                            
                            // An NPC whose gchr_spc is 9 switches to pattern 1 when the active NPC
                            // has bit 2 set in ply_npc_muki.
                            if (num >= 2 && dam_img < KEY_SENSOR_INIT && app.gchr_spc[num] == 9 && ply_npc_chk(app) != 0 && (app.ply_npc_muki & 4) != 0)
                            {
                                img_pat = 1;
                            }

                            if (dat != 0 && chk_ply_spc(app, app.plyIdx, 4) != 0)
                            {
                                app.gchr_ptn_cnt[num] = 0;
                                mov = 3;
                            }

                            // For slots 0 and 1, suberi_key takes precedence over chr_ptn_lock. A
                            // lock of -1 is ignored unless suberi_key is set.
                            if (num < 2)
                            {
                                if (app.chr_ptn_lock[num] != 0L || app.suberi_key[num] != 0L)
                                {
                                    if (app.chr_ptn_lock[num] != -1L || app.suberi_key[num] != 0L)
                                    {
                                        Int32 ptLock = 0;

                                        if (app.suberi_key[num] != 0L)
                                        {
                                            ptLock = (Int32)app.suberi_key[num];
                                        }
                                        else
                                        {
                                            ptLock = (Int32)app.chr_ptn_lock[num];
                                        }

                                        // key_vect_get returns -1 when there is no direction, and
                                        // then the stored facing and image are kept.
                                        tmp = key_vect_get(ptLock);

                                        if (tmp != -1)
                                        {
                                            // Bit 2 of the direction selects the alternate image
                                            // set unless bit KEY_DIR_0 of scr_hensu[1434] forces
                                            // the normal set.
                                            if ((app.scr_hensu[1434] & KEY_DIR_0) != 0)
                                            {
                                                tmp &= 3;
                                            }
                                            else if ((tmp & 4) != 0)
                                            {
                                                app.image_ptn[1] = (Int16)(num + KEY_DIR_24);
                                                tmp &= 3;
                                            }
                                            else
                                            {
                                                app.image_ptn[1] = (Int16)(KEY_DIR_20 + num);
                                            }

                                            img_pat = app.image_ptn[dam_img];
                                            mov = tmp & KEY_DIR_3;

                                            // The locked direction is written back to gchr_muki,
                                            // so it stays after this frame.
                                            app.gchr_muki[num] = (SByte)mov;
                                        }
                                    }
                                }
                            }

                            // The frame is resolved the same way as on the enemy path, using the
                            // facing that may have been overridden above.
                            if ((img_pat & 32768) == 0)
                            {
                                img_pat = chr_ptn_tbl[img_pat & 32767][mov * 4 + app.gchr_ptn_cnt[num] / 2 / 3];
                            }
                            else
                            {
                                img_pat &= 32767;
                            }

                            // Alpha starts at 100 and becomes KEY_DIR_ANA_ALL in the special
                            // player state.
                            alpha = 100;

							if (ply_dsp != 0)
							{
								alpha = KEY_DIR_ANA_ALL;
							}
                            
                            // While gchr_mtk_cnt is positive, alpha drops to 75 percent on
                            // alternate two-tick periods. For example, 100 becomes 75.
                            if (app.gchr_mtk_cnt[num] > 0 && (app.sysTim >> 1 & 1) != 0)
                            {
                                alpha = alpha * 75 / 100;
                            }

                            Int32 mtod = 1;
                            
                            if (dat != 0)
                            {
                                tmp = chk_ply_spc(app, app.plyIdx, 4);

                                if (tmp > 0 && tmp < 10)
                                {
                                    if ((app.sysTim >> 1 & 1) != 0)
                                    {
										wdy++;
                                    }
                                }
                            }
                            
                            if (mtod != 0)
                            {
                                if (mtod == 2)
                                {
                                    draw_chr_sub(app, -1, wdx, wdy, img_pat, wdy + shd_pz, 100, zoom);
                                }
                                else
                                {
                                    tmp2 = -1;
                                    
                                    // Only the player can have a pattern-control entry, and that
                                    // entry is drawn at an offset of KEY_DIR_18 across and 59
                                    // down.
                                    if (num == app.plyIdx)
                                    {
                                        tmp2 = gchr_ptn_ctrl_idx_get(app, num);
                                    }

                                    if (tmp2 != -1)
									{
											gchr_ptn_ctrl_draw(app, tmp2, wdx + KEY_DIR_18, wdy + 59, wdy + shd_pz, 100, zoom);									
									}
                                    else
                                    {
                                        wbdx = chr_ptn_idx_tbl[(int)app.gchr_image_num[num]][1];

                                        // Flag bit KEY_DIR_20 in gchr_flg2 uses the character's
                                        // own alpha instead of the value computed above.
                                        if ((app.gchr_flg2[num] & KEY_DIR_20) != 0)
                                        {
                                            draw_chr_sub(app, wbdx, wdx, wdy, img_pat, wdy + shd_pz, app.gchr_alpha[num], zoom);
                                        }
                                        else if (disp_flg != 0)
                                        {
                                            gchr_up_disp(app, wbdx, wdx, wdy, img_pat, wdy + shd_pz, alpha, zoom);
                                        }
                                        else
                                        {
                                            draw_chr_sub(app, wbdx, wdx, wdy, img_pat, wdy + shd_pz, alpha, zoom);
                                        }
                                    }
                                }
                            }

                            if (app.gchr_dmg[num] >= 0 && app.scr_hensu[11] != num)
                            {
                                disp_flg |= 1;
                            }
                            
                            if (app.gchr_change[num] >= 0)
                            {
                              disp_flg |= 2;
                            }
                            
                            if (ex != -1)
                            {
                                disp_flg |= 4;
                            }
                        }
                    }

                    // The clip line is reset to full screen height after every character on the
                    // player path, whether or not it was drawn.
                    app.draw_chr_line = app.scr_put_dot_size_y;
                }
            }
        }
        
        app.chr_disp_off_x = (Int16)0;
        app.chr_disp_off_y = (Int16)0;
    }

    /// <summary>
    /// Resets the palette counter ply_plt_cnt to zero.
    /// </summary>
    void ply_efe_draw_clr(GameLib app)
    {
        app.ply_plt_cnt = 0;
    }
}
