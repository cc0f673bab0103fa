public partial class gameSystem
{

	/// <summary>
	/// Jagged table of tile-code bounds. player_main reads the first entry of a row as an exclusive
	/// upper limit on the tile codes returned by hit_chk2 where landing or stepping off is allowed.
	/// </summary>
	private short[][] map_hit_tbl;

	/// <summary>
	/// player_main uses map_png_tbl[0][0] to pick which row of map_hit_tbl supplies the landing
	/// bound.
	/// </summary>
	private sbyte[][] map_png_tbl;

	/// <summary>
	/// Converts pixel coordinates to cell coordinates by dividing by map_cel_size, then steps
	/// chrDis/map_cel_size cells along muki. The pixel position of the resulting cell goes to
	/// app.hitX/hitY even when it lies off the map. Off-map cells return 255; otherwise the result
	/// is the low byte of the map_data cell. Example with map_cel_size 60, x=130, muki 0 and chrDis
	/// 60: cell 2 becomes 3, and hitX is 180.
	/// </summary>
	private int hit_chk2(gameSystem.GameLib app, short x, short y, sbyte muki, short chrDis)
	{
		x = muki_pos_get(app, 0, (short)(x / app.map_cel_size), muki, chrDis / app.map_cel_size);
		y = muki_pos_get(app, 1, (short)(y / app.map_cel_size), muki, chrDis / app.map_cel_size);
		app.hitX = (short)(x * app.map_cel_size);
		app.hitY = (short)(y * app.map_cel_size);
		if (x < 0 || x >= app.map_size_x || y < 0 || y >= app.map_size_y)
		{
			return 255;
		}
		return (int)(app.map_data[(int)(x)][(int)(y)] & 255);
	}

	/// <summary>
	/// Same stepping as hit_chk2, but with fixed 60-unit cells and a grid twice map_size_x by
	/// map_size_y. Off-grid cells return SYS_KEY_BUTTON_ON. In-grid cells return get_atr_data,
	/// which as shown always yields 0.
	/// </summary>
	private int hit_chk(gameSystem.GameLib app, short x, short y, sbyte muki, short chrDis)
	{
		x = muki_pos_get(app, 0, (short)(x / 60), muki, chrDis / 60);
		y = muki_pos_get(app, 1, (short)(y / 60), muki, chrDis / 60);
		app.hitX = (short)(x * 60);
		app.hitY = (short)(y * 60);
		if (x < 0 || x >= app.map_size_x * 2 || y < 0 || y >= app.map_size_y * 2)
		{
			return SYS_KEY_BUTTON_ON;
		}
		int a = (int)(get_atr_data(app, x * 60, y * 60));
		return a;
	}

	private short get_atr_data(gameSystem.GameLib app, int x, int y)
	{
		return 0;
	}

	/// <summary>
	/// Returns 1 as soon as any sampled cell's low byte equals ptn, else 0. Columns are sampled
	/// every second cell across size_x*2. Mode 0 samples every row across size_y*2, and other modes
	/// every second row. Example: size_x=2, size_y=1, mode 0 checks (x,y), (x,y+1), (x+2,y) and
	/// (x+2,y+1). There is no bounds check, so callers must keep the block inside map_data or the
	/// indexing throws.
	/// </summary>
	private int map_ptn_chk(gameSystem.GameLib app, int x, int y, int size_x, int size_y, int ptn, int mode)
	{
		x /= app.map_cel_size;
		y /= app.map_cel_size;
		if (mode == 0)
		{
			for (int i = 0; i < size_x * 2; i += 2)
			{
				for (int j = 0; j < size_y * 2; j++)
				{
					if ((app.map_data[x + i][y + j] & 255) == ptn)
					{
						return 1;
					}
				}
			}
		}
		else
		{
			for (int i = 0; i < size_x * 2; i += 2)
			{
				for (int j = 0; j < size_y * 2; j += 2)
				{
					if ((app.map_data[x + i][y + j] & 255) == ptn)
					{
						return 1;
					}
				}
			}
		}
		return 0;
	}

	private int talk_chk(gameSystem.GameLib app, short x, short y, sbyte muki, int mode)
	{
		// Modes 0 and 3 test the given spot itself. Other modes first move one 60-unit step in the
		// facing direction.
		if (mode != 0 && mode != 3)
		{
			x = muki_pos_get(app, 0, x, muki, 60);
			y = muki_pos_get(app, 1, y, muki, 60);
		}
		// muki 0 with distance 0 means no extra step: only the already chosen spot is tested.
		int a = hit_chk(app, x, y, 0, 0);
		if ((mode == 0 || mode == 3 || mode == 5) || (a & 170) != 0)
		{
			int b = chr_idx_search(app, app.plyIdx, x, y, mode);
			if (b != -1)
			{
				// Type filter. Modes 0 and 3 accept only types 2, 11, 9, 10 and KEY_DIR_0. Every
				// other mode accepts only types outside that set.
				if ((mode != 0 && mode != 3 && app.gchr_char_type[b] != 2 && app.gchr_char_type[b] != 11 && app.gchr_char_type[b] != 9 && app.gchr_char_type[b] != 10 && app.gchr_char_type[b] != KEY_DIR_0) || ((mode == 0 || mode == 3) && (app.gchr_char_type[b] == 2 || app.gchr_char_type[b] == 11 || app.gchr_char_type[b] == 9 || app.gchr_char_type[b] == 10 || app.gchr_char_type[b] == KEY_DIR_0)))
				{
					return b;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// True when warp i's origin lies, on both axes, more than 24 units before (x,y) and less than
	/// KEY_DIR_12 after it, both bounds exclusive.
	/// </summary>
	private bool worp_hani_chk(gameSystem.GameLib app, int x, int y, int i)
	{
		int a = app.worp_x[i] - x;
		int b = app.worp_y[i] - y;
		if (a > -24 && a < KEY_DIR_12 && b > -24 && b < KEY_DIR_12)
		{
			return true;
		}
		return false;
	}

	private int worp_hit_chk(gameSystem.GameLib app, int num, short x, short y, int mode)
	{
		// Rejects non-player characters whose type is not 1, and rejects the player while
		// scr_flg[KEY_DIR_25] is nonzero. In either case the warp character slot's flag is set to
		// KEY_DIR_5 before returning -1.
		if ((num != app.plyIdx && app.gchr_char_type[num] != 1) || (num == app.plyIdx && app.scr_flg[KEY_DIR_25] != 0))
		{
			app.gchr_flg[app.worp_chr_idx] = KEY_DIR_5;
			return -1;
		}
		for (int i = 0; i < app.worp_chr_cnt; i++)
		{
			if (app.worp_flg[i] != 0)
			{
				// Only active warps are tested, in index order, and the first match wins. A match
				// needs the character's box at (x,y) to lie fully inside the warp rectangle. In
				// mode 1, being near the warp origin per worp_hani_chk also counts.
				if ((x >= app.worp_x[i] && x + app.gchr_atr_size_x[num] <= app.worp_x[i] + app.worp_atr_size_x[i] && y >= app.worp_y[i] && y + app.gchr_atr_size_y[num] <= app.worp_y[i] + app.worp_atr_size_y[i]) || (mode == 1 && worp_hani_chk(app, (int)(x), (int)(y), i)))
				{
					// Type-1 characters get the warp index itself. Others get the shared warp
					// character slot, and the matched warp is remembered in worp_hit_idx for
					// worp_hit_para_set.
					if (app.gchr_char_type[num] == 1)
					{
						return i;
					}
					app.worp_hit_idx = i;
					return app.worp_chr_idx;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Copies the warp record chosen by the last worp_hit_chk (worp_hit_idx) onto the warp
	/// character slot. This covers all position fields, facing and box size, and the warp's
	/// parameter list goes into makParDat. It must run only after worp_hit_chk has set
	/// worp_hit_idx.
	/// </summary>
	private void worp_hit_para_set(gameSystem.GameLib app)
	{
		int a = app.worp_hit_idx;
		app.gchr_flg[app.worp_chr_idx] = 1;
		app.gchr_make_x[app.worp_chr_idx] = app.gchr_old_x[app.worp_chr_idx] = app.gchr_object_x[app.worp_chr_idx] = app.gchr_x[app.worp_chr_idx] = app.worp_x[a];
		app.gchr_make_y[app.worp_chr_idx] = app.gchr_old_y[app.worp_chr_idx] = app.gchr_object_y[app.worp_chr_idx] = app.gchr_y[app.worp_chr_idx] = app.worp_y[a];
		app.gchr_muki[app.worp_chr_idx] = (sbyte)(app.worp_muki[a]);
		app.gchr_atr_size_x[app.worp_chr_idx] = app.worp_atr_size_x[a];
		app.gchr_atr_size_y[app.worp_chr_idx] = app.worp_atr_size_y[a];
		app.worp_snd_flg = 1;
		app.makParCnt = (int)(app.worp_para_cnt[a]);
		// Copies worp_para_cnt entries, so makParDat must be at least that long.
		for (int i = 0; i < app.makParCnt; i++)
		{
			app.makParDat[i] = app.worp_para[a][i];
		}
		if (app.worp_map_name[a] > 0)
		{
			// Stored value is one less than the record's. Example: a map name of 5 stores 4 in
			// scr_hensu[260] and also in 1114. A name of 1 stores 0 and leaves 1114 untouched,
			// because 1114 is only written for 1 through 10.
			app.scr_hensu[260] = (short)(app.worp_map_name[a] - 1);
			if (app.scr_hensu[260] <= 10 && app.scr_hensu[260] != 0)
			{
				app.scr_hensu[1114] = app.scr_hensu[260];
			}
		}
		if (app.worp_bit_num[a] > 0)
		{
			app.scr_hensu[268] = (short)app.worp_bit_num[a];
			// Sets the flag addressed by this warp's bit number in the scr_hensu bit area at
			// offset 312, but only if it currently reads 0.
			if (sint_bit_get(app, app.scr_hensu, 312, 3, (int)(app.worp_bit_num[a])) == 0)
			{
				sint_bit_set(app, app.scr_hensu, 312, 3, (int)(app.worp_bit_num[a]), 1);
			}
		}
	}

	private void worp_chr_clr(gameSystem.GameLib app)
	{
		// Slot 0 and indices of 150 or more are left alone.
		if (app.worp_chr_idx > 0 && app.worp_chr_idx < 150)
		{
			app.gchr_flg[app.worp_chr_idx] |= KEY_DIR_4;
		}
	}

	private int chr_idx_search(gameSystem.GameLib app, int my, short x, short y, int mode)
	{
		int num;
		int step;
		int end_idx;
		int dis;
		int worp_idx = -1;
		// Modes 0 and 4 check warps first. In mode 0 a type-1 searcher that hits a warp gets
		// SYS_KEY_BUTTON_ON immediately.
		if (mode == 0 || mode == 4)
		{
			worp_idx = worp_hit_chk(app, my, x, y, 0);
			if (worp_idx >= 0 && app.gchr_char_type[my] == 1)
			{
				return SYS_KEY_BUTTON_ON;
			}
		}
		// Modes 0, 3 and 4 scan from the last character down to index 0. Other modes scan upward
		// from 0. The first qualifying character in scan order is returned.
		if (mode != 0 && mode != 3 && mode != 4)
		{
			num = 0;
			step = 1;
			end_idx = app.eveChrCnt;
		}
		else
		{
			num = app.eveChrCnt - 1;
			step = -1;
			end_idx = -1;
		}
		do
		{
			bool hit_flg = false;
			// Modes 2 and 5 or higher use proximity: the distance between the two positions, each
			// offset by KEY_DIR_18, must be under 60. Modes 0, 1, 3 and 4 require containment
			// instead.
			if (mode > 1 && mode != 3 && mode != 4)
			{
				dis = sub_dis_get(app, x + KEY_DIR_18, y + KEY_DIR_18, app.gchr_x[num] + KEY_DIR_18, app.gchr_y[num] + KEY_DIR_18);
				if (dis < 60)
				{
					hit_flg = true;
				}
			}
			else
			{
				// Reaching the warp slot returns it at once. Its warp data is applied only outside
				// mode 4, and only when it is not already the player's current event.
				if (worp_idx >= 0 && num == worp_idx)
				{
					if (mode != 4 && worp_idx != app.ply_atr_now_eve)
					{
						worp_hit_para_set(app);
					}
					return worp_idx;
				}
				// The searcher's box, using the my character's size at (x,y), must lie fully
				// inside character num's box at its object position.
				if (x >= app.gchr_object_x[num] && x + app.gchr_atr_size_x[my] <= app.gchr_object_x[num] + app.gchr_atr_size_x[num] && y >= app.gchr_object_y[num] && y + app.gchr_atr_size_y[my] <= app.gchr_object_y[num] + app.gchr_atr_size_y[num])
				{
					hit_flg = true;
				}
			}
			// The searcher itself, dead characters and characters with flag bit KEY_DIR_20 set are
			// never returned, even when the position test passes.
			if (num != my && gchr_chk_life(app, num) && (app.gchr_flg[num] & KEY_DIR_20) == 0 && hit_flg)
			{
				return num;
			}
			num += step;
		}
		while (num != end_idx);
		return -1;
	}

	/// <summary>
	/// Adds or subtracts size on one axis, chosen by cod (0 = x, 1 = y). muki 0 moves x forward and
	/// 2 moves x back. muki 3 moves y forward and 1 moves y back. A muki whose low bit differs from
	/// cod leaves pos unchanged. Example: muki 1, cod 1, pos 120, size 60 gives 60.
	/// </summary>
	private short muki_pos_get(gameSystem.GameLib app, int cod, short pos, sbyte muki, int size)
	{
		if ((muki & 1) == cod)
		{
			if ((((int)(muki) + 1) & 2) == 0)
			{
				pos += (short)(size);
			}
			else
			{
				pos -= (short)(size);
			}
		}
		return pos;
	}

	/// <summary>
	/// Runs one frame of map play. The script step comes first, then effect waits, floor movement
	/// and queued NPC events. Input, menus, effects, shops or player control follow, and finally
	/// every active character's thinking, scripted moves and hit footprints.
	/// </summary>
	private void run_scr(gameSystem.GameLib app)
	{
		run_scr_work_clr(app);
		scr_go(app, 0);
		if (app.eveChrCnt == 0)
		{
			return;
		}
		if (app.efe_wait_pha != 0)
		{
			if (app.efe_wait_pha == 2)
			{
				efe_wait_set(app, 3);
			}
			disp_efe_ctrl(app);
			app.map_rewrite_flg = 1;
			return;
		}
		// Automatic and ice floor movement runs only while no message is shown or awaited.
		if (app.scr_msg_idx == -1 && app.scr_msg_wait == 0)
		{
			jidou_yuka_mov_chk(app);
			ice_yuka_mov_chk(app);
		}
		// A queued NPC event starts only when the script is idle, player_walk_end_flg is not 7,
		// and the player stands exactly on its target position, i.e. between steps. The request is
		// then consumed.
		if (app.npc_eve_req != -1 && app.scr_hensu[0] == 0 && app.player_walk_end_flg != 7 && app.gchr_x[app.plyIdx] == app.gchr_object_x[app.plyIdx] && app.gchr_y[app.plyIdx] == app.gchr_object_y[app.plyIdx])
		{
			app.scr_hensu[3] = 0;
			app.scr_hensu[10] = 200;
			app.scr_hensu[11] = (short)app.npc_eve_req;
			app.scr_hensu[0] = 4;
			app.scr_flg[KEY_DIR_24] = 1;
			app.npc_eve_req = -1;
		}
		fukidasi_ctrl(app, 100);
		if (Scr_lock_chk(app) || app.mnuFlg != 0)
		{
			GSYS.route_ctrl_init(1);
			zoom_tx = zoom_ty = -1;
			ply_next_pos_init(app);
		}
		// Encounter setup runs once after encounter_init_flg is raised. Only the first of the
		// menu, effect or shop branches that applies runs, and each ends the frame before player
		// control.
		if (!Scr_lock_chk(app))
		{
			if (app.encounter_init_flg != 0)
			{
				if (app.map_emy_flg != 0)
				{
					encounter_init(app);
				}
				app.encounter_init_flg = 0;
			}
			if (app.mnuFlg != 0)
			{
				if (app.mnuFlg == KEY_DIR_20)
				{
					app.map_rewrite_flg = 1;
				}
				menu_ctrl(app);
				return;
			}
			if (app.scr_msg_wait == 0 && app.efe_draw_flg != 0 && (app.efe_draw_flg & 128) == 0)
			{
				disp_efe_ctrl(app);
				app.map_rewrite_flg = 1;
				app.cptDrw &= -9;
				// Bit 128 was clear on entering this branch, so this only fires after
				// disp_efe_ctrl sets it. Mode 1 then switches gamPha, and the mode and flag are
				// reset.
				if ((app.efe_draw_flg & 128) != 0)
				{
					switch (app.map_effect_mode)
					{
						case 1:
						{
							app.gamPha = KEY_DIR_20;
							break;
						}

						case 2:
						{
							break;
						}
					}
					app.map_effect_mode = 0;
					app.efe_draw_flg = 0;
				}
				return;
			}
			if (app.scr_hensu[301] != 0)
			{
				if (app.shop_sel_flg < 11)
				{
					app.sftKeyChg = 3;
				}
				select_shop_item(app, (int)(app.scr_hensu[301]));
				return;
			}
			gctrl_player_main(app);
			if (app.scr_msg_wait != 0)
			{
				ply_next_pos_init(app);
			}
		}
		else
		{
			ply_next_pos_init(app);
		}
		if (app.mnuFlg != 0)
		{
			return;
		}
		int num;
		int think_ret;
		int num3 = 0;
		app.map_rewrite_flg = 1;
		bool scr_lock = Scr_lock_chk(app);
		view_scrl_ctrl(app);
		for (num = 0; num < app.eveChrCnt; num++)
		{
			if (app.gchr_flg[num] != 0)
			{
				think_ret = 0;
				// The player is driven here only when scripts hold the screen or move_play_chk
				// says so. Otherwise player control above handles it.
				if (num != app.plyIdx || scr_lock || move_play_chk(app, num))
				{
					think_ret = 1;
					// Characters think while no message is pending, or always when move_char_chk
					// allows it.
					if (move_char_chk(app, num) || (app.scr_msg_idx == -1 && app.scr_msg_wait == 0))
					{
						think_ret = gchr_think(app, num, 0);
						if (num == app.plyIdx)
						{
							app.map_rewrite_flg = 1;
						}
					}
				}
				// A zero think result lets a scripted move apply. When both chr_mov_x and
				// chr_mov_y are set it is an absolute target with speed; otherwise it is a
				// direction and distance passed to gchr_move.
				if (think_ret == 0 && chr_mov_code_get(app, num))
				{
					if (app.chr_mov_x != -1 && app.chr_mov_y != -1)
					{
						app.gchr_object_x[num] = (short)(app.chr_mov_x);
						app.gchr_object_y[num] = (short)(app.chr_mov_y);
						app.gchr_spd[num] = (short)(app.chr_mov_spd);
					}
					else
					{
						gchr_move(app, num, (sbyte)(app.chr_mov_cod), (short)(app.chr_mov_dis), 2, (int)(app.chr_mov_spd), 1);
					}
				}
				// The old footprint is cleared before the new one is marked. Reversed, an overlap
				// between old and new positions would end up cleared. num3 stays 0 here, so
				// gchr_cnt_ctrl runs for every such character.
				if ((app.gchr_flg[num] & KEY_DIR_SHARP) == 0)
				{
					if (app.gchr_char_type[num] != 2 && app.gchr_char_type[num] != 11 && app.gchr_char_type[num] != KEY_DIR_0)
					{
						set_hit_atr(app, app.gchr_old_x[num], app.gchr_old_y[num], (int)(app.gchr_atr_size_x[num]), (int)(app.gchr_atr_size_y[num]), false);
					}
					if (num3 == 0)
					{
						gchr_cnt_ctrl(app, num);
					}
					// The new footprint is skipped when flag bit 8 is set with hp 0 or below,
					// unless scr_flg[KEY_DIR_3] is set.
					if (app.gchr_char_type[num] != 2 && app.gchr_char_type[num] != 11 && app.gchr_char_type[num] != KEY_DIR_0 && (app.gchr_flg[num] & KEY_DIR_SHARP) == 0 && (app.scr_flg[KEY_DIR_3] != 0 || (app.gchr_flg[num] & 8) == 0 || app.gchr_hp[num] > 0))
					{
						set_hit_atr(app, app.gchr_object_x[num], app.gchr_object_y[num], (int)(app.gchr_atr_size_x[num]), (int)(app.gchr_atr_size_y[num]), true);
					}
				}
				// Saving object as old gives next frame's clearing step the footprint marked this
				// frame.
				app.gchr_old_x[num] = app.gchr_object_x[num];
				app.gchr_old_y[num] = app.gchr_object_y[num];
			}
		}
	}

	private void player_main(gameSystem.GameLib app)
	{
		int num2;
		int new_key;
		int land_ok;
		int num5 = 0;
		int p = -1;
		int dir_key;
		int pos_x;
		int pos_y;
		app.map_rewrite_flg = 1;
		if (move_play_chk(app, app.plyIdx))
		{
			return;
		}
		if (app.move_aft_eve != -1 && app.move_chr_cnt == 1)
		{
			if (app.scr_msg_wait == 3 || app.mov_next_flg)
			{
				return;
			}
		}
		// One-shot refresh of the event under the player. Mode 4 finds it without applying warp
		// data.
		if (app.ply_atr_now_eve_set_flg)
		{
			app.ply_atr_now_eve = chr_idx_search(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 4);
			app.ply_atr_now_eve_set_flg = false;
		}
		// Airship altitude changes by air_ship_addy each frame, and control returns every frame
		// until it stops. Descending to 0 or below tests the spot. Landing needs no character
		// there, and a tile code from KEY_DIR_0 up to the bound but outside
		// KEY_DIR_25..KEY_DIR_26. Example: from 96 with -12 per frame, the test comes after 8
		// frames. Rising stops at 96.
		if (app.air_ship_addy != 0)
		{
			app.air_ship_ofy += app.air_ship_addy;
			app.sftKeyChg = 0;
			app.sftKeyChg2 = 0;
			if (app.air_ship_ofy <= 0)
			{
				p = chr_idx_search(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 0);
				land_ok = 0;
				if (p < 0)
				{
					int hit = hit_chk2(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 0, 0);
					if (hit < (int)(map_hit_tbl[(int)(map_png_tbl[0][0])][0]) && hit >= KEY_DIR_0)
					{
						if (hit < KEY_DIR_25 || hit > KEY_DIR_26)
						{
							land_ok = 1;
						}
					}
				}
				if (land_ok == 0)
				{
					app.air_ship_ofy = 0;
					app.air_ship_addy = KEY_DIR_0;
				}
				else
				{
					app.air_ship_addy = 0;
					app.air_ship_ofy = 0;
					app.scr_hensu[3] = KEY_DIR_17;
					app.scr_hensu[0] = 1;
					app.scr_hensu[93] = app.gchr_x[2] = app.gchr_x[app.plyIdx];
					app.scr_hensu[94] = app.gchr_y[2] = app.gchr_y[app.plyIdx];
					bgm_req(app, 0);
				}
			}
			else if (app.air_ship_ofy >= 96)
			{
				app.air_ship_ofy = 96;
				app.air_ship_addy = 0;
			}
			return;
		}
		// Soft-key state is set only when flag bits 1024 and 2048 are both clear.
		if ((app.gchr_flg[app.plyIdx] & 3072) == 0)
		{
			app.sftKeyChg = 2;
			app.sftKeyChg2 = 0;
			if (app.scr_flg[138] != 0)
			{
				app.sftKeyChg2 = 5;
			}
		}
		if (gchr_think(app, app.plyIdx, 1) == 0)
		{
			if (app.scr_hensu[299] == 0)
			{
				app.scr_hensu[251] = app.gchr_x[app.plyIdx];
				app.scr_hensu[252] = app.gchr_y[app.plyIdx];
			}
			// Clears flag bit 128 of the player.
			app.gchr_flg[app.plyIdx] &= -129;
			app.scr_flg[10] = 0;
			if (app.iniMesFlg != 0)
			{
				if (app.iniMesFlg == 1)
				{
					app.scr_hensu[3] = 4;
				}
				else
				{
					app.scr_hensu[3] = KEY_DIR_10;
					eve_msg_go_chk(app);
				}
				app.scr_hensu[0] = 1;
				app.iniMesFlg = 0;
				return;
			}
			if (app.quick_save_flg != 0)
			{
				app.quick_save_flg = 0;
				app.quick_save_cansel = 0;
			}
			// A step has just finished. A running warp-walk counter is decremented, and reaching 0
			// arms quick_save_flg.
			if (app.pshChr == -1 && (app.player_walk_end_flg & 4) != 0)
			{
				if (app.worpWalk != 0)
				{
					app.worpWalk--;
					if (app.worpWalk == 0)
					{
						app.quick_save_flg = 1;
					}
				}
				app.player_walk_end_flg = 0;
				if (app.gchr_hp[app.plyIdx] <= 0)
				{
					return;
				}
				if (app.worpWalk == 0)
				{
					// Mode 0 looks at the player's own spot. Type-11 events count only when
					// scr_flg[KEY_DIR_25] is 2, and when it is 2 only type-11 events count.
					p = talk_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 0);
					if (p != -1)
					{
						if (app.scr_flg[KEY_DIR_25] != 2 && app.gchr_char_type[p] == 11)
						{
							p = -1;
						}
						else if (app.scr_flg[KEY_DIR_25] == 2 && app.gchr_char_type[p] != 11)
						{
							p = -1;
						}
					}
				}
				if (p != -1)
				{
					app.scr_hensu[11] = (short)app.plyIdx;
					// Standing on the current event does not retrigger it. scr_flg[KEY_DIR_22]
					// records whether the player faces the same way as the event.
					if (app.ply_atr_now_eve != p && Scr_event_go_chk(app, (short)p))
					{
						app.scr_flg[KEY_DIR_22] = 0;
						if (app.gchr_muki[app.plyIdx] == app.gchr_muki[p])
						{
							app.scr_flg[KEY_DIR_22] = 1;
						}
						if (app.quick_save_flg != 0)
						{
							app.quick_save_flg = 2;
						}
						app.mini_map_wait = 0;
						app.ply_atr_now_eve = p;
						app.jidou_muki = -1;
					}
					else if (app.gchr_char_type[p] != 9)
					{
						if (app.ply_atr_now_eve != p)
						{
							app.ply_atr_now_eve = -1;
						}
						p = -1;
					}
					app.worp_snd_flg = 0;
				}
				else
				{
					app.ply_atr_now_eve = -1;
					land_ok = 0;
				}
			}
			if (p == -1)
			{
				if (app.efe_draw_flg == 0 || (app.efe_draw_flg & 128) != 0)
				{
					if (app.gchr_think_cnt[app.plyIdx] == 0 || (tnk_act_chk(app, app.plyIdx) && app.pshChr == -1))
					{
						app.genFlg = 1;
						if (0 == num5 && app.worpWalk == 0)
						{
							app.genFlg = app.delFlg = 0;
							// Menu open from rest, triggered by bit 256 of joyTrg. Position and
							// facing go into scr_hensu so they can be restored, and the menu's
							// selection state is reset.
							if (app.movKey == 0 && (app.joyTrg & (256L)) != 0L)
							{
								snd_req_sub(app, 14, 1);
								app.mnuFlg = KEY_DIR_20;
								app.sftKeyChg = 3;
								app.sftKeyChg2 = 0;
								app.scr_hensu[7] = 1;
								app.selMnu = 0;
								sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
								app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
								app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];
								app.scr_hensu[1110] = app.gchr_muki[app.plyIdx];
								app.cur_col = 0;
								app.show_stat_sel = 0;
								app.show_chr = 0;
								app.show_skill_flg = 0;
								app.show_chr_sel = 0;
								app.sub_menu_flg = 0;
								app.item_chg_flg = 0;
								app.player_max = (sbyte)player_num_get(app);
								app.map_name_pha = 0;
								app.show_item_sel = 0;
								app.show_quest_sel = 0;
								app.menu_act_time = -10;
							}
							else if (app.movKey == 0 && ((app.joyTrg & (1024L)) != 0L || app.magTrg != 0 || app.mag_atk_cnt != 0))
							{
								p = -1;
								if ((app.joyTrg & (1024L)) != 0L)
								{
									// Only the button trigger looks at the cell ahead; magic
									// triggers leave p at -1.
									p = talk_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 1);
								}
								app.mini_map_wait = 0;
								bool eve_go = false;
								if (app.scr_flg[KEY_DIR_25] == 0 && p != -1 && app.gchr_char_type[p] == 8)
								{
									eve_go = Scr_event_go_chk(app, (short)p);
									if (eve_go && (app.gchr_flg[p] & 192) == 0)
									{
										if (app.gchr_image_num[p] >= 0 && app.gchr_image_num[p] <= KEY_DIR_19)
										{
											// Turns the character to face the player: (muki + 2) &
											// 3 is the opposite direction, e.g. player 1 gives 3.
											app.gchr_muki[p] = (sbyte)(((int)(app.gchr_muki[app.plyIdx]) + 2) & 3);
										}
									}
									if ((app.gchr_flg[p] & 536870912) == 0)
									{
										snd_req_sub(app, 14, 1);
									}
								}
								else if (app.scr_hensu[299] == 0)
								{
									if (app.scr_flg[KEY_DIR_25] == 0)
									{
										num2 = 0;
										p = talk_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 3);
										// State 0 tries the player's spot and then the cell 60
										// units to the left. Finding character 2 while scr_flg[58]
										// is set starts a script and resets the airship.
										if (p < 0 && app.gchr_x[app.plyIdx] >= 60)
										{
											p = talk_chk(app, (short)(app.gchr_x[app.plyIdx] - 60), app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 3);
											num2 = 1;
										}
										if (p == 2 && app.scr_flg[58] != 0)
										{
											app.scr_hensu[3] = KEY_DIR_16;
											app.scr_hensu[0] = 1;
											app.air_ship_ofy = 0;
											app.air_ship_addy = KEY_DIR_0;
										}
									}
									else if (app.scr_flg[KEY_DIR_25] == 1)
									{
										// State 1 looks one cell ahead. A passable tile with no
										// character there, or only a type-11 or image-96 one,
										// starts a script and stores the player position in
										// character 1.
										pos_x = (int)(muki_pos_get(app, 0, app.gchr_x[app.plyIdx], app.gchr_muki[app.plyIdx], 60));
										pos_y = (int)(muki_pos_get(app, 1, app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 60));
										num2 = hit_chk2(app, (short)pos_x, (short)pos_y, 0, 0);
										if (num2 < (int)(map_hit_tbl[0][0]))
										{
											num2 = chr_idx_search(app, app.plyIdx, (short)pos_x, (short)pos_y, 1);
											if (num2 < 0 || app.gchr_char_type[num2] == 11 || app.gchr_image_num[num2] == 96)
											{
												app.scr_hensu[3] = KEY_DIR_15;
												app.scr_hensu[0] = 1;
												app.scr_hensu[253] = app.gchr_x[1] = app.gchr_x[app.plyIdx];
												app.scr_hensu[254] = app.gchr_y[1] = app.gchr_y[app.plyIdx];
											}
										}
									}
									else if (app.scr_flg[KEY_DIR_25] == 2)
									{
										// State 2 starts the descent, which the airship block
										// above resolves on later frames.
										app.air_ship_addy = -12;
									}
								}
							}
							else if ((app.gchr_flg[app.plyIdx] & 3072) == 0)
							{
								app.genFlg = 1;
								if (app.q_save_flg)
								{
									q_save(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx]);
									app.q_save_flg = false;
								}
							}
						}
						if (app.genFlg == 1)
						{
							app.gchr_think_cnt[app.plyIdx] = 0;
							int b2 = -1;
							int spd = KEY_DIR_3;
							if (app.scr_hensu[299] == 0)
							{
								spd = 6;
							}
							if (app.worpWalk != 0)
							{
								b2 = app.gchr_muki[app.plyIdx];
							}
							else if (num5 == 0 && app.movKey == 0)
							{
								// new_key holds only the direction bits newly pressed this frame. 201
								// is the union of the four direction bits 128, 64, 8 and 1.
								new_key = (int)((app.joy ^ app.mov_joy_old) & app.joy & (201L));
								// If the held direction keys are unchanged and none is new, the
								// previous direction is kept. This keeps holding two keys from
								// flipping between them.
								if ((new_key & (201L)) == 0L && (app.joy & (201L)) != 0L && (app.mov_joy_old & (201L)) == (app.joy & (201L)))
								{
									b2 = app.mov_vec;
								}
								else
								{
									dir_key = (int)((app.mov_joy_old & app.joy | new_key) & (201L));
									// Newly pressed keys win, in priority 128, 64, 1, 8, which
									// give directions 2, 0, 1, 3.
									if ((new_key & 128L) != 0L)
									{
										b2 = 2;
									}
									else if ((new_key & 64L) != 0L)
									{
										b2 = 0;
									}
									else if ((new_key & 1L) != 0L)
									{
										b2 = 1;
									}
									else if ((new_key & 8L) != 0L)
									{
										b2 = 3;
									}
									// Quick save timing. Each new press bumps game_q_save_flg and
									// sets a one-frame wait. While keys stay held unchanged this
									// branch is skipped. After release the wait counts down, then
									// one save of type 3 runs unless scr_hensu[261] is set.
									if (b2 == -1)
									{
										if (game_q_save_wait > 0L)
										{
											game_q_save_wait -= 1L;
										}
										else
										{
											if (game_q_save_flg > 0L && app.scr_hensu[261] == 0)
											{
												game_q_save_flg = 0L;
												game_save(app, now_get_game_time(app), 3);
											}
										}
									}
									else
									{
										game_q_save_flg += 1L;
										game_q_save_wait = 1L;
									}
								}
								// Without a new press, held keys give the direction with the same
								// priority.
								if (b2 == -1)
								{
									if ((app.joy & 128L) != 0L)
									{
										b2 = 2;
									}
									else if ((app.joy & 64L) != 0L)
									{
										b2 = 0;
									}
									else if ((app.joy & 1L) != 0L)
									{
										b2 = 1;
									}
									else if ((app.joy & 8L) != 0L)
									{
										b2 = 3;
									}
								}
								app.mov_joy_old = (int)(app.joy);
								app.mov_vec = b2;
							}
							// With scr_flg[KEY_DIR_4] set a direction latches movKey. Later frames
							// without input then keep walking in the facing direction at double
							// speed with flag bits 64 and 128 set.
							if (b2 >= 0)
							{
								if (app.scr_flg[KEY_DIR_4] != 0)
								{
									app.movKey = 1;
								}
							}
							else if (app.movKey == 1 || num5 != 0)
							{
								app.gchr_flg[app.plyIdx] |= 192;
								b2 = app.gchr_muki[app.plyIdx];
								spd *= 2;
							}
							if (b2 >= 0)
							{
								app.debComIdx = 0;
								int dis = 60;
								// This sys_save bit replaces any speed chosen above.
								if ((app.sys_save[KEY_DIR_12] & KEY_DIR_3) != 0)
								{
									spd = KEY_DIR_18;
								}
								app.mini_map_wait = 8;
								if (app.mag_atk_cnt == 0)
								{
									if (app.scr_flg[KEY_DIR_5] != 0)
									{
										spd /= 2;
									}
									app.player_walk_end_flg = 1;
									app.ply_old_x = app.gchr_x[app.plyIdx];
									app.ply_old_y = app.gchr_y[app.plyIdx];
									if (app.scr_flg[KEY_DIR_25] != 0)
									{
										spd = KEY_DIR_18;
										if ((app.sys_save[KEY_DIR_12] & KEY_DIR_3) != 0)
										{
											spd = KEY_DIR_18;
										}
										dis = 60;
									}
									pos_x = (int)(app.gchr_object_x[app.plyIdx]);
									pos_y = (int)(app.gchr_object_y[app.plyIdx]);
									sbyte v = app.gchr_muki[app.plyIdx];
									gchr_move(app, app.plyIdx, (sbyte)b2, (short)dis, 0, spd, 1);
									num2 = 0;
									if (num2 == 0)
									{
										app.scr_hensu[92] = app.gchr_muki[app.plyIdx];
									}
								}
								else
								{
									// During a magic attack, directions above 3 fold to 0 (for 4
									// or 7) or to 2. KEY_DIR_4 is ORed in to mark the attack move.
									if (b2 > 3)
									{
										if (b2 == 4 || b2 == 7)
										{
											b2 = 0;
										}
										else
										{
											b2 = 2;
										}
									}
									gchr_move(app, app.plyIdx, (sbyte)(b2 | KEY_DIR_4), (short)dis, 0, spd, 1);
								}
							}
						}
					}
				}
			}
			// The magic trigger lasts one frame once this point is reached.
			app.magTrg = 0;
		}
	}

	/// <summary>
	/// Counts the action timer down by one per call, even when the result is false. A dead
	/// character with flag bit 16384 never acts. Flag bit 8192 forces action; otherwise action
	/// waits for the timer to reach 0 while scripts do not hold the screen.
	/// </summary>
	private bool tnk_act_chk(gameSystem.GameLib app, int num)
	{
		bool result = false;
		if (app.gchr_act_cnt[num] != 0)
		{
			app.gchr_act_cnt[num]--;
		}
		if ((app.gchr_flg[num] & 16384) != 0 && app.gchr_hp[num] == 0)
		{
			return result;
		}
		if ((app.gchr_flg[num] & 8192) != 0 || (app.gchr_act_cnt[num] == 0 && !Scr_lock_chk(app)))
		{
			result = true;
		}
		return result;
	}

	private void paint_scr(gameSystem.GameLib app)
	{
		int num;
		int[] draw_ord = new int[]
		{
			1,
			0
		};
		// With no characters, the 960 by 640 area is filled white (16777215 is 0xFFFFFF) when
		// scr_flg[101] is 2, else black.
		if (app.eveChrCnt == 0)
		{
			if (app.scr_flg[101] == 2)
			{
				__setColor(app, 16777215);
			}
			else
			{
				__setColor(app, 0);
			}
			_fillRect(0, 0, 960, 640);
			return;
		}
		gctrl_v2_ctrl_draw(app);
		if (msg_game_ctrl(app) != 0)
		{
			if (app.mnuFlg != 0)
			{
				// Normally effects and the 3D flush draw first and cock_disp after. An open menu
				// reverses this so cock_disp is drawn first.
				draw_ord[0] = 0;
				draw_ord[1] = 1;
			}
			for (num = 0; num < 2; num++)
			{
				if (draw_ord[num] == 0)
				{
					cock_disp(app);
				}
				else
				{
					efe_control();
					shared_data.draw_3d_flg = 0;
					draw_req_effect(0, 500);
					draw_req_effect(3, 500);
					i3d_flush(app);
					shared_data.draw_counter = 0;
				}
			}
		}
		else
		{
			cock_disp(app);
		}
	}

	private void char_disp(gameSystem.GameLib app)
	{
		int num = 0;
		{
			// Holds at most 150 indices, so eveChrCnt must not exceed 150.
			short[] sort_tbl = new short[150];
			num = 0;
			for (int i = app.eveChrCnt - 1; i >= 0; i--)
			{
				// Image-85 characters, and the player while scr_flg[KEY_DIR_25] is 2, are skipped
				// here; char_disp_sub draws them.
				if (gchr_chk_life(app, i) && chk_scr_area(app, i, (int)(app.gchr_x[i]), (int)(app.gchr_y[i]), 0) && app.gchr_image_num[i] != 85)
				{
					if (i != app.plyIdx || app.scr_flg[KEY_DIR_25] != 2)
					{
						// Characters one cell wide (size 60 to 119) other than types 2 and
						// KEY_DIR_0 are depth-sorted. All others are drawn at once, so they sit
						// beneath the sorted ones.
						if (app.gchr_atr_size_x[i] / 60 == 1 && app.gchr_char_type[i] != 2 && app.gchr_char_type[i] != KEY_DIR_0)
						{
							sort_tbl[num++] = (short)i;
						}
						else
						{
							gchr_disp(app, i);
						}
					}
				}
			}
			// Bubble sort by ascending y, so characters lower on screen are drawn later and on
			// top. Example: ys 180, 60, 120 sort to 60, 120, 180. Ties keep scan order.
			for (int i = 0; i < num - 1; i++)
			{
				for (int j = num - 1; j > i; j--)
				{
					int cur_y = (int)(app.gchr_y[(int)(sort_tbl[j])]);
					int prv_y = (int)(app.gchr_y[(int)(sort_tbl[j - 1])]);
					if (cur_y < prv_y || app.gchr_image_num[(int)(sort_tbl[j - 1])] == 85)
					{
						int wk = (int)(sort_tbl[j]);
						sort_tbl[j] = sort_tbl[j - 1];
						sort_tbl[j - 1] = (short)wk;
					}
				}
			}
			for (int i = 0; i < num; i++)
			{
				gchr_disp(app, (int)(sort_tbl[i]));
			}
			return;
		}
	}

	/// <summary>
	/// Draws, from the highest index down, only the characters char_disp leaves out: image 85, and
	/// the player while scr_flg[KEY_DIR_25] is 2. Each must still be alive and inside the screen
	/// area.
	/// </summary>
	private void char_disp_sub(gameSystem.GameLib app)
	{
		for (int i = app.eveChrCnt - 1; i >= 0; i--)
		{
			if (app.gchr_image_num[i] == 85 || (i == app.plyIdx && app.scr_flg[KEY_DIR_25] == 2))
			{
				if (gchr_chk_life(app, i) && chk_scr_area(app, i, (int)(app.gchr_x[i]), (int)(app.gchr_y[i]), 0))
				{
					gchr_disp(app, i);
				}
			}
		}
	}
}
