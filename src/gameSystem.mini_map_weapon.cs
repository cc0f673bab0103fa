public partial class gameSystem
{

    /// <summary>
    /// Byte counts of cached files, indexed by the cache index that file_cash_set returns; that
    /// method only ever writes slot 0.
    /// </summary>
    public int[] file_cash_buff_size;



    /// <summary>
    /// Stack of open menus: each row holds the control, draw and return delegates, in that order,
    /// and delegate_idx counts the occupied rows from the bottom, so row delegate_idx - 1 is the
    /// active menu.
    /// </summary>
    private gameSystem.Delegate[][] menu_func_tbl;



    /// <summary>
    /// Maps a weapon's filled-slot count (0 to 4, from get_wep_slot_num) to a colour index, used
    /// both inside name markup codes and as an index into col_tbl.
    /// </summary>
    private int[] col_idx_tbl;


    /// <summary>
    /// Groups of map image names; the group that contains the current map's attribute file name
    /// gives the row of map_ani_ofs_tbl used for tile animation.
    /// </summary>
    private string[][] map_png_name_tbl;

    /// <summary>
    /// Indexed by bits 2 to 7 of a map number for the row and by its low two bits for the column,
    /// giving the floor; column 9 of a row holds the map name index.
    /// </summary>
    private short[][] map_floor_num_tbl;

    /// <summary>
    /// Rows of {map number, special type, index into map_floor_num_sp_data}, ended by a row whose
    /// first value is -1.
    /// </summary>
    private short[][] map_floor_num_sp_tbl;

    /// <summary>
    /// Per special entry, a list of {floor, name index} pairs ended by a pair whose first value is
    /// 99.
    /// </summary>
    private short[][][] map_floor_num_sp_data;



    /// <summary>
    /// Rows that start with a map number counted as a home map, ended by a row whose first value is
    /// -1.
    /// </summary>
    private short[][] home_map_pos_tbl;

    /// <summary>
    /// Places the object marker on the mini-map for mapNum by scaling the cell position (mx, my) to
    /// the mini-map image. The factor 60 cancels out, so ofsX equals mx * pngSize / map_size_x;
    /// with map_size_x 20, pngSize 100 and mx 5 that gives 5 * 60 * 100 / 1200 = 25. The marker
    /// stays inactive when mx and my are both zero, when the ride flag is zero, or when no table
    /// row before the -1 terminator matches mapNum.
    /// </summary>
    private void mini_map_obj_pos_set(gameSystem.GameLib app, int mapNum, int mx, int my)
    {
        // Cleared first so that every early exit leaves the marker hidden.
        app.mini_map_obj_act = 0;
        if (mx != 0 || my != 0)
        {
            if (app.scr_flg[KEY_DIR_25] != 0)
            {
                for (int i = 0; this.mini_map_png_data_tbl[i][0] != -1; i++)
                {
                    if (this.mini_map_png_data_tbl[i][0] == mapNum)
                    {
                        int mapW;
                        int mapH;
                        int ofsX;
                        int ofsY;
                        int mObjPx;
                        int mObjPy;
                        int sizeIdx = this.mini_map_png_data_tbl[i][1];
                        int pngSize = (int)this.mini_map_png_size_tbl[sizeIdx];
                        mObjPx = (int)this.mini_map_png_data_tbl[i][2];
                        mObjPy = (int)this.mini_map_png_data_tbl[i][3];
                        mapW = app.map_size_x * 60;
                        mapH = app.map_size_y * 60;
                        ofsX = mx * 60 * pngSize / mapW;
                        ofsY = my * 60 * pngSize / mapH;
                        app.mini_map_obj_px = (short)(mObjPx + ofsX);
                        app.mini_map_obj_py = (short)(mObjPy + ofsY);
                        app.mini_map_obj_act = 1;
                        // Only the first matching row is used.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the blinking player square on the mini-map at (wx, wy), then the object marker at the
    /// same size if mini_map_obj_pos_set activated it.
    /// </summary>
    private void mini_map_pos_draw(gameSystem.GameLib app, int wx, int wy)
    {
        int size;
        int posX;
        int posY;
        int drawX;
        int drawY;
        int mapW;
        int mapH;
        int adjust;
        // The fill texture is switched off for the plain colour fills and restored after the
        // square is drawn.
        int oldTexNo = this.shared_data.fill_tex_no;
        mapW = app.map_size_x * 60;
        mapH = app.map_size_y * 60;
        // Pixel position scaled to image pixels: gchr_x 600, mini_map_png_siz 120 and map_size_x
        // 20 give 600 * 120 / 1200 = 60.
        posX = (int)(app.gchr_x[(int)app.v2_scr_chr] * (int)app.mini_map_png_siz / mapW);
        posY = (int)(app.gchr_y[(int)app.v2_scr_chr] * (int)app.mini_map_png_siz / mapH);
        drawX = wx + posX + (int)app.mini_map_png_px;
        drawY = wy + posY + (int)app.mini_map_png_py;
        // Bit 2 of sysTim flips every 4 ticks, so the square alternates between the two colours at
        // that rate.
        if ((app.sysTim >> 2 & 1) != 0)
        {
            this.shared_data.fill_tex_no = -1;
            this.__setColor(app, 16718311);
        }
        else
        {
            this.__setColor(app, 0);
            this.shared_data.fill_tex_no = -1;
        }
        // One map cell's width in image pixels. Below 8 it is widened to 8 and shifted up and left
        // by half the growth so it stays centred; size 3 gives adjust 2, so the square starts 2
        // pixels earlier and is 8 wide.
        size = 60 * (int)app.mini_map_png_siz / mapW;
        if (size < 8)
        {
            adjust = (8 - size) / 2;
            drawX -= adjust;
            drawY -= adjust;
            size = 8;
        }

        this._fillRect(drawX, drawY, size, size);
        this.__setColor(app, 0);
        this.shared_data.fill_tex_no = oldTexNo;
        if (app.mini_map_obj_act != 0)
        {
            drawX = wx + (int)app.mini_map_obj_px;
            drawY = wy + (int)app.mini_map_obj_py;
            this.mini_map_obj_pos_draw(app, drawX, drawY, size);
        }
    }

    /// <summary>
    /// Draws three nested squares that start at ww, each inset by step on every side, and whose
    /// colours rotate through four phases that change every 4 ticks. step is ww / 6 with a minimum
    /// of 1: ww 24 gives squares of 24, 16 and 8; ww 8 gives step 1 and squares of 8, 6 and 4.
    /// </summary>
    private void mini_map_obj_pos_draw(gameSystem.GameLib app, int wx, int wy, int ww)
    {
        int[][] colors = new int[][]
        {
            new int[] { 16711680, 16777215, 16744833 },
            new int[] { 16744833, 16744833, 16777215 },
            new int[] { 16777215, 16711680, 16744833 },
            new int[] { 16744833, 16744833, 16711680 }
        };
        int phase = (app.sysTim >> 2) % 4;
        int step = ww / 3 / 2;
        if (step <= 0)
        {
            step = 1;
        }
        this.__setColor(app, colors[phase][0]);
        this._fillRect(wx, wy, ww, ww);
        for (int i = 0; i < 2; i++)
        {
            wx += step;
            wy += step;
            // Clamped to 1 so a very small marker still draws a visible inner square.
            ww -= step * 2;
            if (ww <= 0)
            {
                ww = 1;
            }
            this.__setColor(app, colors[phase][i + 1]);
            this._fillRect(wx, wy, ww, ww);
        }
    }

    /// <summary>
    /// Draws a border outside the rectangle (x, y, w, h). Each {thickness, colour} row before the
    /// -1 terminator grows the rectangle by its thickness on every side and fills four strips along
    /// the new edge, so each later row lies outside the previous one; the two 2-pixel rows give a
    /// 4-pixel border in total.
    /// </summary>
    private void mini_map_waku_draw(gameSystem.GameLib app, int x, int y, int w, int h)
    {
        int[][] frames = new int[][]
        {
            new int[] { 2, 8421504 },
            new int[] { 2, 16777215 },
            new int[] { -1 }
        };
        for (int i = 0; frames[i][0] != -1; i++)
        {
            int width = frames[i][0];
            x -= width;
            y -= width;
            w += width * 2;
            h += width * 2;
            this.__setColor(app, frames[i][1]);
            this._fillRect(x, y, w, width);
            this._fillRect(x, y, width, h);
            this._fillRect(x, y + h - width, w, width);
            this._fillRect(x + w - width, y, width, h);
        }
    }

    /// <summary>
    /// Resets the pause state to mode 0 with the kill request cleared.
    /// </summary>
    private void scr_go_pause_init(gameSystem.GameLib app)
    {
        this.scr_go_pause_req(app, 0);
    }

    /// <summary>
    /// Mode 2 only raises the kill request and leaves the current mode as it is; any other mode
    /// becomes the current mode and clears a pending kill.
    /// </summary>
    private void scr_go_pause_req(gameSystem.GameLib app, int mode)
    {
        if (mode == 2)
        {
            app.scr_go_pause_kill = 1;
        }
        else
        {
            app.scr_go_pause_mode = (short)mode;
            app.scr_go_pause_kill = 0;
        }
    }

    /// <summary>
    /// Only mode 1 has a handler, the shop; every other mode does nothing per call.
    /// </summary>
    private void scr_go_pause_ctrl(gameSystem.GameLib app)
    {
        short scr_go_pause_mode = app.scr_go_pause_mode;
        if (scr_go_pause_mode == 1)
        {
            this.scr_go_pause_shop_exec(app);
        }
    }

    /// <summary>
    /// While a kill is pending, it clears the shop selector in scr_hensu[303], returns to mode 0
    /// and clears both key change flags. Otherwise it sets the soft-key layout to 3, runs the shop
    /// for the value in scr_hensu[303], and drops back to mode 0 once that value reads zero after
    /// the call.
    /// </summary>
    private void scr_go_pause_shop_exec(gameSystem.GameLib app)
    {
        if (app.scr_go_pause_kill != 0)
        {
            app.scr_hensu[303] = 0;
            this.scr_go_pause_init(app);
            app.chg_key_flg = (app.chg_key_flgw = 0L);
        }
        else
        {
            app.sftKeyChg = 3;
            this.select_shop_item(app, app.scr_hensu[303]);
            if (app.scr_hensu[303] == 0)
            {
                this.scr_go_pause_init(app);
            }
        }
    }

    /// <summary>
    /// Resolves the floor and name index for mapNum from map_floor_num_tbl. Map 13 (binary 1101)
    /// uses row 3 and column 1. It then resets the special type and index and copies them from the
    /// first exact match in map_floor_num_sp_tbl, if there is one. map_floor_num_sp_get can later
    /// override the result.
    /// </summary>
    private void map_floor_num_get(gameSystem.GameLib app, int mapNum)
    {
        int floorIdx = mapNum & 3;
        int tableIdx = mapNum >> 2 & 63;
        app.map_floor_num_flo = this.map_floor_num_tbl[tableIdx][floorIdx];
        app.map_floor_num_nam = this.map_floor_num_tbl[tableIdx][9];
        app.map_floor_num_typ = 0;
        app.map_floor_num_idx = 0;
        for (int i = 0; this.map_floor_num_sp_tbl[i][0] != -1; i++)
        {
            if (this.map_floor_num_sp_tbl[i][0] == mapNum)
            {
                app.map_floor_num_typ = this.map_floor_num_sp_tbl[i][1];
                app.map_floor_num_idx = this.map_floor_num_sp_tbl[i][2];
                break;
            }
        }
    }

    /// <summary>
    /// Overrides the floor and name set by map_floor_num_get when the map has a special type. Type
    /// 1 picks the pair by scr_stop_idx. Type 2 picks it by the player's height entry for the
    /// facing direction, using the low two bits of gchr_muki. The chosen index is used only if it
    /// lies inside the list, counted up to the 99 terminator. With type 0 or a negative data index
    /// the count stays 0, so nothing changes.
    /// </summary>
    private void map_floor_num_sp_get(gameSystem.GameLib app)
    {
        int map_floor_num_typ = app.map_floor_num_typ;
        int map_floor_num_idx = app.map_floor_num_idx;
        int spIdx = -1;
        int count = 0;
        if (map_floor_num_typ != 0 && map_floor_num_idx >= 0)
        {
            count = 0;
            while (this.map_floor_num_sp_data[map_floor_num_idx][count][0] != 99)
            {
                count++;
            }
        }
        switch (map_floor_num_typ)
        {
            case 1:
                spIdx = app.scr_stop_idx;
                break;
            case 2:
                spIdx = (int)app.gchr_height[(int)app.plyIdx][(int)(app.gchr_muki[(int)app.plyIdx] & 3)];
                break;
        }
        if (spIdx >= 0 && spIdx < count)
        {
            app.map_floor_num_flo = (int)this.map_floor_num_sp_data[map_floor_num_idx][spIdx][0];
            app.map_floor_num_nam = (int)this.map_floor_num_sp_data[map_floor_num_idx][spIdx][1];
        }
    }

    /// <summary>
    /// Draws the centred map name banner with the floor. It is hidden when the floor is 0, when
    /// scr_msg_wait is 3, when the script lock is on, or when the flag is set.
    /// </summary>
    private void map_floor_num_draw(gameSystem.GameLib app)
    {
        int drawFlg = 1;
        if (app.map_floor_num_flo == 0 || app.scr_msg_wait == 3 || this.Scr_lock_chk(app) || app.scr_flg[KEY_DIR_3] != 0)
        {
            drawFlg = 0;
        }
        if (drawFlg > 0)
        {
            string text;
            int map_floor_num_flo = app.map_floor_num_flo;
            int map_floor_num_nam = app.map_floor_num_nam;
            if (gameSystem.japan)
            {
                text = gameSystem.map_str[map_floor_num_nam];
            }
            else
            {
                text = gameSystem.e_map_str[map_floor_num_nam];
            }
            // A positive floor 3 shows as "name : 3F"; a negative floor -2 is negated and shows as
            // "name : B2F".
            if (map_floor_num_flo > 0)
            {
                string prefix = text;
                text = prefix + " : " + map_floor_num_flo + "F";
            }
            else
            {
                map_floor_num_flo *= -1;
                string prefix = text;
                text = prefix + " : B" + map_floor_num_flo + "F";
            }
            // Clears the shared 2D offsets before drawing the banner.
            this.shared_data.sys_2d_ofs_x = 0;
            this.shared_data.sys_2d_ofs_y = 0;
            // Text width plus KEY_DIR_20 of padding, centred on the screen. The vertical position
            // follows cock_draw_alpha, and map_name_pos_y records the banner's bottom edge.
            int strWidth = this.get_str_width(text) + KEY_DIR_20;
            int height = KEY_DIR_28;
            int px = (this.screen_width - strWidth) / 2;
            int py = this.cock_draw_alpha - 100;
            this.map_name_pos_y = py + height;
            this.fillRectRGB(px, py, strWidth, height, -2145378272, -1, 1);
            int srcX = 0;
            int srcY = 0;
            int srcW = 160;
            int srcH = KEY_DIR_ANA_ALL;
            // End caps come from font texture 2. The strip at source row 0 is centred on the left
            // edge, and the next strip down (srcY = srcH) is centred on the right edge.
            this.SprReqSub((int)this.shared_data.sys_tex_font[2], px - srcW / 2, py, srcX / 1, srcY / 1, srcW / 1, srcH / 1, 0, 0, 100, 100, 0, -1, 0, 100, 100);
            srcY = srcH;
            this.SprReqSub((int)this.shared_data.sys_tex_font[2], px + strWidth - srcW / 2, py, srcX / 1, srcY / 1, srcW / 1, srcH / 1, 0, 0, 100, 100, 0, -1, 0, 100, 100);
            this.__setColor(app, 16777215);
            // Text is drawn with mode 1 at the banner's horizontal centre, 4 pixels below its top.
            this.drawString_sub(app, text, px + strWidth / 2, py + 4, 1);
        }
    }

    /// <summary>
    /// Records mapNum as the home map in scr_hensu[1441], but only while scr_flg[1660] is zero and
    /// the map is listed in home_map_pos_tbl.
    /// </summary>
    private void home_map_set(gameSystem.GameLib app, int mapNum)
    {
        if (app.scr_flg[1660] == 0 && this.home_map_idx_get(app, mapNum) != -1)
        {
            app.scr_hensu[1441] = (short)mapNum;
        }
    }

    /// <summary>
    /// Linear search that returns the first row index whose map number equals mapNum, or -1 if the
    /// terminator is reached first.
    /// </summary>
    private int home_map_idx_get(gameSystem.GameLib app, int mapNum)
    {
        int result = -1;
        for (int i = 0; this.home_map_pos_tbl[i][0] != -1; i++)
        {
            int mapNo = (int)this.home_map_pos_tbl[i][0];
            if (mapNo == mapNum)
            {
                result = i;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Allocates the inner arrays of the per-character and per-map work tables. It must run before
    /// anything indexes them, such as map_ptn_no_get or the height lookup in map_floor_num_sp_get.
    /// Each character gets 4 height values, one for each direction index gchr_muki &amp; 3. The map
    /// grids are indexed [cellX][cellY], with 254 columns of 200 cells.
    /// </summary>
    private void gctrl_mem_init(gameSystem.GameLib app)
    {
        for (int i = 0; i < 150; i++)
        {
            app.gchr_height[i] = new sbyte[4];
        }
        for (int j = 0; j < KEY_DIR_0; j++)
        {
            app.ply_pos_buf[j] = new short[2];
        }
        for (int k = 0; k < 254; k++)
        {
            app.map_data[k] = new int[200];
            app.map_data_put[k] = new int[200];
            app.map_atr_cnt[k] = new sbyte[200];
            app.map_dat_height[k] = new sbyte[200];
        }
        for (int l = 0; l < 8; l++)
        {
            this.spc_key_buff[l] = new long[6];
        }
        for (int m = 0; m < 2; m++)
        {
            app.hako_nose_chr[m] = new sbyte[9];
        }
    }

    /// <summary>
    /// Reads up to 524288 bytes of fname into the shared any_buff. On a positive size it returns
    /// cache index 0 and records the size there; otherwise it returns -1 and leaves the earlier
    /// cache untouched.
    /// </summary>
    private int file_cash_set(string fname)
    {
        int size = this.file_read(fname, Glb.Wk.game_system.gameLibWork.any_buff, 0, 524288);
        int idx = -1;

        if (size > 0)
        {
            idx = 0;
            // This stores a reference to any_buff, not a copy, so later writes into any_buff show
            // through the cached data. Each successful call replaces the single slot.
            this.file_cash_buff = Glb.Wk.game_system.gameLibWork.any_buff;
            this.file_cash_buff_size[idx] = size;
        }
        return idx;
    }

    /// <summary>
    /// fidx is ignored; there is only one cached buffer.
    /// </summary>
    private sbyte[] file_cash_buff_get(int fidx)
    {
        return this.file_cash_buff;
    }

    private int file_cash_size_get(int fidx)
    {
        return this.file_cash_buff_size[fidx];
    }

    /// <summary>
    /// Returns the tile pattern at pixel (x, y) for a layer, with animation applied. Cells outside
    /// the scroll bounds give 0. Layer 0 takes the low 16 bits of map_data_put; other layers take
    /// the low 8 bits of map_ex_data, except that -1 is kept as -1.
    /// </summary>
    private int map_ptn_no_get(gameSystem.GameLib app, int x, int y, int layer)
    {
        int aniIdx = 9999;
        int minX = app.scr_min_x / 60;
        int maxX = app.scr_max_x / 60;
        int minY = app.scr_min_y / 60;
        int maxY = app.scr_max_y / 60;
        // The map's image group selects the animation table; 9999 marks that no table applies,
        // either because the group is out of range or because its first entry starts with -1.
        int idx = this.gctrl_map_png_idx_get(app);
        if (idx >= 0 && idx < this.map_ani_ofs_tbl.Length && this.map_ani_ofs_tbl[idx][layer][0][0] != -1)
        {
            aniIdx = idx;
        }
        int cellX = x / 60;
        int cellY = y / 60;
        int ptn;
        if (cellY < minY || cellY >= maxY || cellX < minX || cellX >= maxX)
        {
            ptn = 0;
        }
        else if (layer == 0)
        {
            ptn = (app.map_data_put[cellX][cellY] & 65535);
        }
        else
        {
            ptn = (int)app.map_ex_data[cellX][cellY];
            if (ptn != -1)
            {
                ptn &= 255;
            }
        }
        if (aniIdx != 9999)
        {
            for (int i = 0; i < this.map_ani_ofs_tbl[aniIdx][layer].Length; i++)
            {
                // Each animation entry is {pattern, wait, frame1, frame2, ...}, and frameNum
                // counts the base pattern plus its extra frames.
                int frameNum = this.map_ani_ofs_tbl[aniIdx][layer][i].Length - 2 + 1;
                int ptnNo = (int)this.map_ani_ofs_tbl[aniIdx][layer][i][0];
                int wait = (int)this.map_ani_ofs_tbl[aniIdx][layer][i][1];
                if (ptnNo == ptn)
                {
                    // Phase 0 keeps the base pattern and scanning continues; phase k uses element
                    // k + 1. For entry {5, 10, 6, 7}, frameNum is 3, and sysTim 25 gives 25 / 10 %
                    // 3 = 2, so the pattern becomes 7.
                    idx = app.sysTim / wait % frameNum;
                    if (idx != 0)
                    {
                        ptn = (int)this.map_ani_ofs_tbl[aniIdx][layer][i][2 + idx - 1];
                        break;
                    }
                }
            }
        }
        return ptn;
    }

    /// <summary>
    /// Finds the first name group that contains the current map's attribute file name, comparing
    /// strings by value, or returns -1. Setting i to the length after the inner break also ends the
    /// outer loop.
    /// </summary>
    private int gctrl_map_png_idx_get(gameSystem.GameLib app)
    {
        int result = -1;
        for (int i = 0; i < this.map_png_name_tbl.Length; i++)
        {
            for (int j = 0; j < this.map_png_name_tbl[i].Length; j++)
            {
                if (this.map_atr_file_table[(int)app.scr_hensu[299]][1] == this.map_png_name_tbl[i][j])
                {
                    result = i;
                    i = this.map_png_name_tbl.Length;
                    break;
                }
            }
        }
        return result;
    }

    private void ship_btn_ctrl_init(gameSystem.GameLib app)
    {
        app.ship_btn_ctrl_typ = 0;
    }

    /// <summary>
    /// Chooses the ship button state, but only on map 0. When not riding, tid 2 gives 2, tid 1
    /// gives 3, and any other tid gives 0. Ride type 1 gives 1 only when ship_oriru_chk is nonzero.
    /// Ride type 2 always gives 1. On any other map a nonzero state is reset to 0.
    /// </summary>
    private void ship_btn_ctrl(gameSystem.GameLib app, int tid)
    {
        if (app.scr_hensu[299] == 0)
        {
            int rideTyp = app.scr_flg[KEY_DIR_25] & 255;
            app.ship_btn_ctrl_typ = 0;
            if (rideTyp == 0)
            {
                if (tid == 2)
                {
                    app.ship_btn_ctrl_typ = 2;
                }
                else if (tid == 1)
                {
                    app.ship_btn_ctrl_typ = 3;
                }
            }
            else if (rideTyp == 1)
            {
                if (this.ship_oriru_chk(app) != 0)
                {
                    app.ship_btn_ctrl_typ = 1;
                }
            }
            else if (rideTyp == 2)
            {
                app.ship_btn_ctrl_typ = 1;
            }
        }
        else if (app.ship_btn_ctrl_typ != 0)
        {
            app.ship_btn_ctrl_typ = 0;
        }
    }

    /// <summary>
    /// Combines the save flags, the ride type and ship_btn_ctrl_typ into the button type that
    /// select_btn_draw expects. Ride type 2 always gives 5. Ride type 1 gives 7 only for state 1
    /// and otherwise keeps the save-based value of 0 or 1. Any other ride type maps state 2 to 2
    /// and state 3 to 6.
    /// </summary>
    private int select_btn_typ_get(gameSystem.GameLib app)
    {
        int result = 0;
        if (app.sys_save[KEY_DIR_16] != 0 && app.sys_save[KEY_DIR_19] == 0)
        {
            result = 1;
        }
        int rideTyp = app.scr_flg[KEY_DIR_25] & 255;
        if (rideTyp == 2)
        {
            result = 5;
        }
        else if (rideTyp == 1)
        {
            if (app.ship_btn_ctrl_typ == 1)
            {
                result = 7;
            }
        }
        else if (app.ship_btn_ctrl_typ == 2)
        {
            result = 2;
        }
        else if (app.ship_btn_ctrl_typ == 3)
        {
            result = 6;
        }
        return result;
    }

    /// <summary>
    /// Draws the select button for types 0 to 7. Type 1 uses font texture 0, or texture 1 while the
    /// select key is held and not_flip_cnt is 0. Types 6 and 7 draw patterns 123 and 122. Types 0,
    /// 2, 3, 4 and 5 draw nothing.
    /// </summary>
    private void select_btn_draw(gameSystem.GameLib app, int btnTyp, int wx, int wy, int alpha)
    {
        int pressed = 0;
        if (app.not_flip_cnt == 0 && (app.joy & _KEY_DIR_SELECT) != 0L)
        {
            pressed = 1;
        }
        if (btnTyp == 1)
        {
            int texNo;
            if (pressed != 0)
            {
                texNo = (int)this.shared_data.sys_tex_font[1];
            }
            else
            {
                texNo = (int)this.shared_data.sys_tex_font[0];
            }
            this.SprReqSub(texNo, wx, wy, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0, alpha, 100);
        }
        else if (btnTyp != 0)
        {
            int[] ptnTbl = new int[]
            {
                -1,
                -1,
                -1,
                -1,
                -1,
                -1,
                123,
                122
            };
            int texNo = ptnTbl[btnTyp];
            if (texNo != -1)
            {
                this.draw_ptn_sub2(app, texNo, wx, wy, 100, 100, 0, alpha, 100, 0, 0, 0, 0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Maps a hit value to a walk attribute group. Values at or below atrWlk[KEY_DIR_10] give -1.
    /// Otherwise the thresholds are tested in the order written, and the first one at or above hit
    /// whose count is positive decides the result. A group with a zero count is skipped, so the hit
    /// falls through to a later group. A value above every usable threshold gives -1.
    /// </summary>
    public int map_hit_grp_chk(gameSystem.GameLib app, int hit)
    {
        if (hit > (int)app.atrWlk[KEY_DIR_10])
        {
            if (hit <= (int)app.atrWlk[8] && app.atrWlkCnt[8] > 0)
            {
                return 0;
            }
            if (hit <= (int)app.atrWlk[9] && app.atrWlkCnt[9] > 0)
            {
                return 1;
            }
            if (hit <= (int)app.atrWlk[10] && app.atrWlkCnt[10] > 0)
            {
                return 2;
            }
            if (hit <= (int)app.atrWlk[11] && app.atrWlkCnt[11] > 0)
            {
                return 3;
            }
            if (hit <= (int)app.atrWlk[KEY_DIR_0] && app.atrWlkCnt[KEY_DIR_0] > 0)
            {
                return 4;
            }
            if (hit <= (int)app.atrWlk[KEY_DIR_1] && app.atrWlkCnt[KEY_DIR_1] > 0)
            {
                return 5;
            }
            if (hit <= (int)app.atrWlk[14] && app.atrWlkCnt[14] > 0)
            {
                return 6;
            }
            if (hit <= (int)app.atrWlk[KEY_DIR_3] && app.atrWlkCnt[KEY_DIR_3] > 0)
            {
                return 7;
            }
            if (hit <= (int)app.atrWlk[KEY_DIR_4] && app.atrWlkCnt[KEY_DIR_4] > 0)
            {
                return 8;
            }
            if (hit <= (int)app.atrWlk[KEY_DIR_5] && app.atrWlkCnt[KEY_DIR_5] > 0)
            {
                return 9;
            }
            if (hit <= (int)app.atrWlk[KEY_DIR_6] && app.atrWlkCnt[KEY_DIR_6] > 0)
            {
                return 10;
            }
            if (hit <= (int)app.atrWlk[KEY_DIR_7] && app.atrWlkCnt[KEY_DIR_7] > 0)
            {
                return 11;
            }
        }
        return -1;
    }

    public int map_num_get(gameSystem.GameLib app)
    {
        return (int)app.scr_hensu[299];
    }

    /// <summary>
    /// Returns the whole ride flag; other methods here mask it with 255 to get the ride type.
    /// </summary>
    public int get_ride_num(gameSystem.GameLib app)
    {
        return app.scr_flg[KEY_DIR_25];
    }

    /// <summary>
    /// Shifts the player's stored route targets after a map edge wrap, then recomputes the next
    /// target. Bit 1 takes precedence over bit 4 for x, and bit 2 over bit 8 for y. With flg 1,
    /// norisiro 3 and scr_max_x 1200, every stored x moves by -6 + 1200 = 1194.
    /// </summary>
    public void route_search_loop(gameSystem.GameLib app, int flg, int norisiro)
    {
        int scrollX = 0;
        int scrollY = scrollX;

        int moveX = 0;
        int moveY = moveX;

        norisiro *= 2;
        if ((flg & 1) != 0)
        {
            moveX = -norisiro;
            scrollX = app.scr_max_x;
        }
        else if ((flg & 4) != 0)
        {
            moveX = norisiro;
            scrollX = -app.scr_max_x;
        }
        if ((flg & 2) != 0)
        {
            moveY = -norisiro;
            scrollY = app.scr_max_y;
        }
        else if ((flg & 8) != 0)
        {
            moveY = norisiro;
            scrollY = -app.scr_max_y;
        }
        // -1 in ply_next_pos_x means no route, so nothing is shifted or recomputed. The display,
        // old and correction positions keep -1 as their own sentinel and are shifted only when
        // set.
        if ((int)app.ply_next_pos_x != -1)
        {
            app.ply_next_pos_x += (short)(moveX + scrollX);
            app.ply_next_pos_y += (short)(moveY + scrollY);
            app.ply_next_pos_start_x += (short)(moveX + scrollX);
            app.ply_next_pos_start_y += (short)(moveY + scrollY);
            if ((int)app.ply_next_pos_disp_x != -1)
            {
                app.ply_next_pos_disp_x += (short)(moveX + scrollX);
                app.ply_next_pos_disp_y += (short)(moveY + scrollY);
            }
            if ((int)app.ply_next_pos_old_x != -1)
            {
                app.ply_next_pos_old_x += (short)(moveX + scrollX);
                app.ply_next_pos_old_y += (short)(moveY + scrollY);
            }
            if ((int)app.ply_next_hosei_x != -1)
            {
                app.ply_next_hosei_x += (short)(moveX + scrollX);
                app.ply_next_hosei_y += (short)(moveY + scrollY);
            }
            int nextX;
            int nextY;
            Pnt.Point2D point2D = new Pnt.Point2D(0, 0);
            point2D = GSYS.next_map_posi_get((int)app.gchr_x[(int)app.plyIdx], (int)app.gchr_y[(int)app.plyIdx], (int)app.ply_next_pos_disp_x, (int)app.ply_next_pos_disp_y, (int)app.ply_next_talk_id);
            // A negative x from next_map_posi_get flags a new target. The point is negated back to
            // positive, handed to ply_next_pos_set with -2, and the display target is cleared.
            // Otherwise the next position comes from next_map_posi_ctrl.
            if (point2D.x < 0)
            {
                point2D.x *= -1;
                point2D.y *= -1;
                app.ply_next_pos_x = -1;
                app.ply_next_pos_y = -1;
                this.ply_next_pos_set(app, point2D.x, point2D.y, -2);
                app.ply_next_pos_disp_x = -1;
                app.ply_next_pos_disp_y = -1;
            }
            else
            {
                point2D = GSYS.next_map_posi_ctrl((int)app.gchr_x[(int)app.plyIdx], (int)app.gchr_y[(int)app.plyIdx]);
                nextX = point2D.x;
                nextY = point2D.y;
                app.ply_next_pos_x = (short)nextX;
                app.ply_next_pos_y = (short)nextY;
            }
        }
    }

    /// <summary>
    /// Allocates the three-delegate rows and empties the stack. It must run before add_menu or
    /// menu_work_init touch the rows.
    /// </summary>
    private void menu_init()
    {
        for (int i = 0; i < this.menu_func_tbl.Length; i++)
        {
            this.menu_func_tbl[i] = new gameSystem.Delegate[3];
        }
        this.delegate_idx = 0;
        this.menu_ret_snd_cancel_flg = 0;
        this.menu_ret_cancel_flg = 0;
    }

    /// <summary>
    /// Empties the stack by nulling every row, without allocating new rows.
    /// </summary>
    private void menu_work_init()
    {
        for (int i = 0; i < this.menu_func_tbl.Length; i++)
        {
            this.menu_func_tbl[i][0] = null;
            this.menu_func_tbl[i][1] = null;
            this.menu_func_tbl[i][2] = null;
        }
        this.delegate_idx = 0;
        this.menu_ret_snd_cancel_flg = 0;
        this.menu_ret_cancel_flg = 0;
    }

    /// <summary>
    /// Pushes a menu only while there is room and the top slot is empty; otherwise the call is
    /// silently ignored.
    /// </summary>
    private void add_menu(gameSystem.Delegate func_ctrl, gameSystem.Delegate func_draw, gameSystem.Delegate func_ret)
    {
        if (this.delegate_idx < this.menu_func_tbl.Length && this.menu_func_tbl[this.delegate_idx][0] == null)
        {
            this.menu_func_tbl[this.delegate_idx][0] = func_ctrl;
            this.menu_func_tbl[this.delegate_idx][1] = func_draw;
            this.menu_func_tbl[this.delegate_idx][2] = func_ret;
            this.delegate_idx++;
        }
    }

    /// <summary>
    /// Pops the active menu by nulling its row; an empty stack is left as it is.
    /// </summary>
    private void kill_menu()
    {
        if (this.delegate_idx > 0)
        {
            this.menu_func_tbl[this.delegate_idx - 1][0] = null;
            this.menu_func_tbl[this.delegate_idx - 1][1] = null;
            this.menu_func_tbl[this.delegate_idx - 1][2] = null;
            this.delegate_idx--;
        }
    }

    /// <summary>
    /// Calls one delegate of the active menu: 0 for control, 1 for draw, 2 for return. idx must be
    /// between 0 and 2.
    /// </summary>
    private void menu_exec(gameSystem.GameLib app, int idx)
    {
        if (this.delegate_idx > 0)
        {
            this.menu_func_tbl[this.delegate_idx - 1][idx](app);
        }
    }

    private void kill_menu_all()
    {
        while (this.delegate_idx > 0)
        {
            this.kill_menu();
        }
    }

    /// <summary>
    /// Runs the active menu's return delegate until the stack is empty. The loop ends only if each
    /// return handler lowers delegate_idx, for example through kill_menu. Afterwards it clears bit
    /// 16 of mnuFlg (-17 is ~16), requests a map redraw and resets both soft-key layouts.
    /// </summary>
    private void kill_menu_ret_all(gameSystem.GameLib app)
    {
        while (this.delegate_idx > 0)
        {
            this.menu_func_tbl[this.delegate_idx - 1][2](app);
        }
        app.mnuFlg &= -17;
        app.map_rewrite_flg = 1;
        app.sftKeyChg = 0;
        app.sftKeyChg2 = 0;
    }

    /// <summary>
    /// Draws how far value differs from baseValue. Below the base uses colour type 1 (value 12,
    /// base 15 draws 3), above uses type 3, and when the two are equal value itself is drawn with
    /// type 0.
    /// </summary>
    private void para_num_draw(gameSystem.GameLib app, int value, int baseValue, int x, int y, int size)
    {
        int colTyp = 0;
        if (value - baseValue < 0)
        {
            colTyp = 1;
            value = baseValue - value;
        }
        else
        {
            if (value - baseValue > 0)
            {
                colTyp = 3;
                value -= baseValue;
            }
        }
        this.draw_kazu_img(app, value, 1, x, y, colTyp, size);
    }

    /// <summary>
    /// Draws character chr (0 to 3) in pose mode and overlays the eye and mouth for expression
    /// hyoujyou. It returns early when the body image is not loaded, and gray_flg halves the
    /// brightness.
    /// </summary>
    private void menu_bup_draw_sub(gameSystem.GameLib app, int x, int y, int chr, int mode, int hyoujyou, int gray_flg, int ofs_w)
    {
        int[] bodyPtn = new int[]
        {
            440,
            451,
            462,
            473
        };
        int[] facePtn = new int[]
        {
            445,
            456,
            467,
            478
        };
        int[,] faceOfs = new int[,]
        {
            {
                85,
                96,
                104,
                130
            },
            {
                106,
                83,
                120,
                118
            },
            {
                80,
                96,
                106,
                132
            },
            {
                122,
                73,
                141,
                106
            }
        };
        int eyeIdx = -1;
        int mouthIdx = -1;
        int bright = 100;
        int imgIdx = (int)app.all_idx[bodyPtn[chr]];
        if ((int)this.shared_data.all_img[imgIdx] == -1)
        {
            return;
        }
        if (gray_flg != 0)
        {
            bright = 50;
        }
        int ptnOfs = (bodyPtn[chr] + mode) * 4;
        // Face anchors come from subtracting the pose's all_ptn entries (four values per pattern)
        // from the draw point, corrected by half of ofs_w. Mode 1 also raises y by the fourth
        // value.
        int baseX = x - ((int)app.all_ptn[ptnOfs] - ofs_w / 2);
        if (mode == 1)
        {
            y -= (int)app.all_ptn[ptnOfs + 3];
        }
        int baseY = y - (int)app.all_ptn[ptnOfs + 1];
        this.draw_ptn_sub2(app, bodyPtn[chr] + mode, x, y, 100, 100, 0, 100, bright, ofs_w / -2, 0, ofs_w, 0, 0, 0);
        // Expression n (1 or more) uses face pattern n - 1 for the eyes and n + 2 for the mouth.
        // For chr 0 and n 2 that is pattern 446 at baseX + 85, baseY + 96 and pattern 450 at baseX
        // + 104, baseY + 130.
        if (hyoujyou != 0)
        {
            eyeIdx = hyoujyou - 1;
            mouthIdx = 3 + (hyoujyou - 1);
        }
        if (eyeIdx >= 0)
        {
            this.draw_ptn_sub2(app, facePtn[chr] + eyeIdx, baseX + faceOfs[chr, 0], baseY + faceOfs[chr, 1], 100, 100, 0, 100, bright, 0, 0, 0, 0, 0, 0);
        }
        if (mouthIdx >= 0)
        {
            this.draw_ptn_sub2(app, facePtn[chr] + mouthIdx, baseX + faceOfs[chr, 2], baseY + faceOfs[chr, 3], 100, 100, 0, 100, bright, 0, 0, 0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Draws body pattern chr (0 to 4) with alpha, skipped when the image is not loaded.
    /// </summary>
    private void menu_bup_draw(gameSystem.GameLib app, int x, int y, int chr, int alpha)
    {
        int[] bodyPtn = new int[]
        {
            731,
            752,
            773,
            794,
            815
        };
        int imgIdx = (int)app.all_idx[bodyPtn[chr]];
        if ((int)this.shared_data.all_img[imgIdx] == -1)
        {
            return;
        }
        this.draw_ptn_sub2(app, bodyPtn[chr], x, y, 100, 100, 0, alpha, 100, 0, 0, 0, 0, 0, 0);
    }

    /// <summary>
    /// Clears the 100 weapon records, 8 words each starting at scr_hensu[1799], where -1 in the
    /// first word marks a free record. It also clears the 100 owned-list entries starting at
    /// scr_hensu[1699].
    /// </summary>
    private void wep_work_init(gameSystem.GameLib app)
    {
        for (int i = 0; i < 100; i++)
        {
            app.scr_hensu[1799 + 8 * i] = -1;
            for (int j = 1; j < 8; j++)
            {
                app.scr_hensu[1799 + 8 * i + j] = 0;
            }
        }
        for (int k = 0; k < 100; k++)
        {
            app.scr_hensu[1699 + k] = -1;
        }
    }

    /// <summary>
    /// Returns the 0-based index of the first free record, or -1 when all 100 are in use.
    /// </summary>
    private int get_empty_wep_work(gameSystem.GameLib app)
    {
        int result = -1;
        for (int i = 0; i < 100; i++)
        {
            if (app.scr_hensu[1799 + 8 * i] == -1)
            {
                result = i;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Counts slot fields 10 to 13 that are positive and not 17, giving a value from 0 to 4. An
    /// invalid record reads -1 in every field and counts 0.
    /// </summary>
    private int get_wep_slot_num(gameSystem.GameLib app, int param_idx)
    {
        int slot;
        int count = 0;
        for (int i = 0; i < 4; i++)
        {
            slot = this.get_wep_param(app, param_idx, 10 + i);
            if (slot > 0 && slot != 17)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Builds the coloured markup name: the colour comes from the slot count, and "+level" is added
    /// only for a nonzero atk_lv. Mode 0 places extra % marks around the text; with colour 2 and
    /// level 3, mode 1 gives "%C2" + name + "+3%C0".
    /// </summary>
    private string get_wep_name_code(gameSystem.GameLib app, int item_no, int atk_lv, int slot_num, int mode)
    {
        string result;
        string name;
        if (gameSystem.japan)
        {
            name = gameSystem.item_nam_tbl[item_no];
        }
        else
        {
            name = gameSystem.e_item_nam_tbl[item_no];
        }
        if (atk_lv == 0)
        {
            if (mode == 0)
            {
                result = string.Format("%C{0}%{1}%C0%", this.col_idx_tbl[slot_num], name);
            }
            else
            {
                result = string.Format("%C{0}{1}%C0", this.col_idx_tbl[slot_num], name);
            }
        }
        else
        {
            if (mode == 0)
            {
                result = string.Format("%C{0}%{1}+{2}%C0%", this.col_idx_tbl[slot_num], name, atk_lv);
            }
            else
            {
                result = string.Format("%C{0}{1}+{2}%C0", this.col_idx_tbl[slot_num], name, atk_lv);
            }
        }
        return result;
    }

    /// <summary>
    /// Decodes a list index into an item number and a record index, then builds the markup name.
    /// Indices of 100 or more read scr_hensu[514 + n], and only item numbers 70 to 149 take their
    /// record index from scr_hensu[1694 + n]; other values become item 0 with record -1. Lower
    /// indices unpack scr_hensu[1699 + n]: the signed low byte plus 70 is the item and the signed
    /// high byte is the record, so 0x0305 gives item 75 and record 3.
    /// </summary>
    private string get_have_wep_name_code(gameSystem.GameLib app, int list_idx, int mode)
    {
        int itemNo;
        int paramIdx;
        if (list_idx >= 100)
        {
            list_idx -= 100;
            itemNo = (int)app.scr_hensu[514 + list_idx];
            if (app.scr_hensu[514 + list_idx] >= 70 && app.scr_hensu[514 + list_idx] < 150)
            {
                paramIdx = (int)app.scr_hensu[1694 + list_idx];
            }
            else
            {
                itemNo = 0;
                paramIdx = -1;
            }
        }
        else
        {
            itemNo = (int)((sbyte)(app.scr_hensu[1699 + list_idx] & 255)) + 70;
            paramIdx = (int)((sbyte)(app.scr_hensu[1699 + list_idx] >> 8 & 255));
        }
        int wep_param = this.get_wep_param(app, paramIdx, 1);
        string result = this.get_wep_name_code(app, itemNo, wep_param, this.get_wep_slot_num(app, paramIdx), mode);
        return result;
    }

    private int get_have_wep_col_num(gameSystem.GameLib app, int param_idx)
    {
        return this.col_idx_tbl[this.get_wep_slot_num(app, param_idx)];
    }

    /// <summary>
    /// Decodes list_idx in the same way as get_have_wep_name_code, but draws plain text ("name" or
    /// "name+level") instead of markup. With col_mode 0 it sets the colour from the slot count and
    /// restores the previous text and outline colours afterwards; any other col_mode uses the
    /// current colour.
    /// </summary>
    private void wep_name_draw(gameSystem.GameLib app, int list_idx, int x, int y, int col_mode, int mode)
    {
        int itemNo;
        int paramIdx;
        int oldCol = this.shared_data.now_col;
        int oldHuti = (int)app.huti_col;
        if (list_idx >= 100)
        {
            list_idx -= 100;
            itemNo = (int)app.scr_hensu[514 + list_idx];
            if (app.scr_hensu[514 + list_idx] >= 70 && app.scr_hensu[514 + list_idx] < 150)
            {
                paramIdx = (int)app.scr_hensu[1694 + list_idx];
            }
            else
            {
                itemNo = 0;
                paramIdx = -1;
            }
        }
        else
        {
            itemNo = (int)((sbyte)(app.scr_hensu[1699 + list_idx] & 255)) + 70;
            paramIdx = (int)((sbyte)(app.scr_hensu[1699 + list_idx] >> 8 & 255));
        }
        if (col_mode == 0)
        {
            this.__setColor(app, (int)this.col_tbl[this.get_have_wep_col_num(app, paramIdx)]);
        }
        int wep_param = this.get_wep_param(app, paramIdx, 1);
        string text;
        if (gameSystem.japan)
        {
            text = gameSystem.item_nam_tbl[itemNo];
        }
        else
        {
            text = gameSystem.e_item_nam_tbl[itemNo];
        }
        string text2;
        if (wep_param == 0)
        {
            text2 = text;
        }
        else
        {
            text2 = string.Format("{0}+{1}", text, wep_param);
        }
        this.drawString_sub(app, text2, x, y, mode);
        if (col_mode == 0)
        {
            this.__setColor(app, oldCol);
            this.setHutiColor(app, oldHuti);
        }
    }

    /// <summary>
    /// Checks slot fields 10 to 13 in order and, for the first one equal to mode, returns the
    /// paired value from field 2 to 5. It returns -1 when no slot matches.
    /// </summary>
    private int get_wep_param_chk(gameSystem.GameLib app, int param_idx, int mode)
    {
        int result = -1;
        if (this.get_wep_param(app, param_idx, 10) == mode)
        {
            result = this.get_wep_param(app, param_idx, 2);
        }
        else
        {
            if (this.get_wep_param(app, param_idx, 11) == mode)
            {
                result = this.get_wep_param(app, param_idx, 3);
            }
            else
            {
                if (this.get_wep_param(app, param_idx, 12) == mode)
                {
                    result = this.get_wep_param(app, param_idx, 4);
                }
                else
                {
                    if (this.get_wep_param(app, param_idx, 13) == mode)
                    {
                        result = this.get_wep_param(app, param_idx, 5);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Reads field mode of the 1-based record param_idx; record 1 starts at scr_hensu[1799].
    /// Records outside 1 to 100, or modes outside 0 to 13, give -1. Fields 0 and 1 are whole words.
    /// Fields 2 to 5 are the high bytes of words 2 to 5, and fields 6 to 9 are their low bytes.
    /// Fields 10 to 13 are the high and low bytes of words 6 and 7. Every byte is sign-extended
    /// through sbyte, so 0xFF reads as -1.
    /// </summary>
    private int get_wep_param(gameSystem.GameLib app, int param_idx, int mode)
    {
        int ofs;
        int result = -1;
        ofs = param_idx - 1;
        if (ofs >= 0 && ofs < 100)
        {
            ofs = 1799 + ofs * 8;
            switch (mode)
            {
                case 0:
                    result = (int)app.scr_hensu[ofs];
                    break;
                case 1:
                    result = (int)app.scr_hensu[ofs + 1];
                    break;
                case 2:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 2] >> 8 & 255));
                    break;
                case 3:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 3] >> 8 & 255));
                    break;
                case 4:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 4] >> 8 & 255));
                    break;
                case 5:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 5] >> 8 & 255));
                    break;
                case 6:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 2] & 255));
                    break;
                case 7:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 3] & 255));
                    break;
                case 8:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 4] & 255));
                    break;
                case 9:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 5] & 255));
                    break;
                case 10:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 6] >> 8 & 255));
                    break;
                case 11:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 6] & 255));
                    break;
                case 12:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 7] >> 8 & 255));
                    break;
                case 13:
                    result = (int)((sbyte)(app.scr_hensu[ofs + 7] & 255));
                    break;
            }
        }
        return result;
    }
}
