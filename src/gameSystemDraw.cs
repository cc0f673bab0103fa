public partial class gameSystem
{
	public int[] e_pos;



	private sbyte[] img_load_type;

	/// <summary>
	/// Maps shared_data.alpha_mode to a draw flag (0 gives 1, 1 gives 2, any other value gives 3)
	/// and picks the plain or rotated outline. The two paths place the box differently: with ang 0
	/// it spans y to y+h, while drawRectPolyAng spans y down to y-h.
	/// </summary>
	private void drawRectHalf(gameSystem.GameLib app, int x, int y, int z, int w, int h, int color, int ang)
	{
		if (ang == 0)
		{
			if (this.shared_data.alpha_mode == 0)
			{
				this.drawRectPoly(app, x, y, z, w, h, color, 1);
			}
			else if (this.shared_data.alpha_mode == 1)
			{
				this.drawRectPoly(app, x, y, z, w, h, color, 2);
			}
			else
			{
				this.drawRectPoly(app, x, y, z, w, h, color, 3);
			}
		}
		else if (this.shared_data.alpha_mode == 0)
		{
			this.drawRectPolyAng(app, x, y, z, w, h, color, 1, ang);
		}
		else if (this.shared_data.alpha_mode == 1)
		{
			this.drawRectPolyAng(app, x, y, z, w, h, color, 2, ang);
		}
		else
		{
			this.drawRectPolyAng(app, x, y, z, w, h, color, 3, ang);
		}
	}

	/// <summary>
	/// Draws the four edges in order top, right, bottom, left, each ending where the next starts,
	/// so the outline closes at (x, y).
	/// </summary>
	private void drawRectPoly(gameSystem.GameLib app, int x, int y, int z, int w, int h, int color, int flg)
	{
		this.drawLinePoly(x, y, x + w, y, z, color, flg);
		this.drawLinePoly(x + w, y, x + w, y + h, z, color, flg);
		this.drawLinePoly(x + w, y + h, x, y + h, z, color, flg);
		this.drawLinePoly(x, y + h, x, y, z, color, flg);
	}

	private void drawRectPolyAng(gameSystem.GameLib app, int x, int y, int z, int w, int h, int color, int flg, int ang)
	{
		// Corners are stored as x,y pairs in order (x,y), (x+w,y), (x+w,y-h), (x,y-h); the edges
		// drawn at the end join them in that order and back to the first.
		int[] corner_pos = new int[]
		{
			x,
			y,
			x + w,
			y,
			x + w,
			y - h,
			x,
			y - h
		};
		if (ang != 0)
		{
			// The angle is negated and then wrapped into 0..359 before use, e.g. 30 becomes -30
			// and then 330, and -400 becomes 400 and then 40.
			ang *= -1;
			while (ang >= 360)
			{
				ang -= 360;
			}
			while (ang < 0)
			{
				ang += 360;
			}
			// Each corner goes in and out through app.e_pos[0..1], because spr_rotate2 takes its
			// point from that shared buffer and its result is read back from it. The pivot is the
			// box centre (x + w/2, y - h/2).
			app.e_pos[0] = corner_pos[0];
			app.e_pos[1] = corner_pos[1];
			gameSystem.spr_rotate2(ang, x + (w >> 1), y - (h >> 1), app.e_pos);
			corner_pos[0] = app.e_pos[0];
			corner_pos[1] = app.e_pos[1];
			app.e_pos[0] = corner_pos[2];
			app.e_pos[1] = corner_pos[3];
			gameSystem.spr_rotate2(ang, x + (w >> 1), y - (h >> 1), app.e_pos);
			corner_pos[2] = app.e_pos[0];
			corner_pos[3] = app.e_pos[1];
			app.e_pos[0] = corner_pos[4];
			app.e_pos[1] = corner_pos[5];
			gameSystem.spr_rotate2(ang, x + (w >> 1), y - (h >> 1), app.e_pos);
			corner_pos[4] = app.e_pos[0];
			corner_pos[5] = app.e_pos[1];
			app.e_pos[0] = corner_pos[6];
			app.e_pos[1] = corner_pos[7];
			gameSystem.spr_rotate2(ang, x + (w >> 1), y - (h >> 1), app.e_pos);
			corner_pos[6] = app.e_pos[0];
			corner_pos[7] = app.e_pos[1];
		}
		this.drawLinePoly(corner_pos[0], corner_pos[1], corner_pos[2], corner_pos[3], z, color, flg);
		this.drawLinePoly(corner_pos[2], corner_pos[3], corner_pos[4], corner_pos[5], z, color, flg);
		this.drawLinePoly(corner_pos[4], corner_pos[5], corner_pos[6], corner_pos[7], z, color, flg);
		this.drawLinePoly(corner_pos[6], corner_pos[7], corner_pos[0], corner_pos[1], z, color, flg);
	}

	private void drawLineHalf(gameSystem.GameLib app, int x, int y, int x2, int y2, int z, int color)
	{
		if (this.shared_data.alpha_mode == 0)
		{
			this.drawLinePoly(x, y, x2, y2, z, color, 1);
		}
		else if (this.shared_data.alpha_mode == 1)
		{
			this.drawLinePoly(x, y, x2, y2, z, color, 2);
		}
		else
		{
			this.drawLinePoly(x, y, x2, y2, z, color, 3);
		}
	}

	private void drawLinePoly(int x, int y, int x2, int y2, int z, int color, int flg)
	{
		// Splits a packed 0xRRGGBB value into its 8-bit red, green and blue channels before
		// setting the colour.
		this.setColor(color >> 16 & 255, color >> 8 & 255, color & 255, 0);
		this._drawLine(x, y, x2, y2);
	}

	/// <summary>
	/// Same alpha_mode to flag mapping as drawRectHalf, applied to an ellipse outline.
	/// </summary>
	private void drawCircleHalf(gameSystem.GameLib app, int rx, int ry, int cen_x, int cen_y, int z, int color, int fast_angle, int angle_max)
	{
		if (this.shared_data.alpha_mode == 0)
		{
			this.drawCirclePoly(rx, ry, cen_x, cen_y, z, color, fast_angle, angle_max, 1);
		}
		else if (this.shared_data.alpha_mode == 1)
		{
			this.drawCirclePoly(rx, ry, cen_x, cen_y, z, color, fast_angle, angle_max, 2);
		}
		else
		{
			this.drawCirclePoly(rx, ry, cen_x, cen_y, z, color, fast_angle, angle_max, 3);
		}
	}

	private void drawCirclePoly(int rx, int ry, int cen_x, int cen_y, int z, int color, int fast_angle, int angle_max, int flg)
	{
		// Walks the arc in fixed 18-degree chords. Because i may equal angle_max, the last chord
		// ends at angle_max+18 or just before it. For example 0..359 draws chords at 0, 18, …,
		// 342, which is 20 chords ending at 360.
		for (int i = fast_angle; i <= angle_max; i += 18)
		{
			int end_ang = i + 18;
			// cos_get and sin_get results are multiplied by the radius and divided by 65536, so
			// they act as 16.16 fixed-point values. The long cast keeps that product from
			// overflowing int.
			int sx = (int)(gameSystem.cos_get(i) * (long)rx / 65536L);
			int sy = (int)(gameSystem.sin_get(i) * (long)ry / 65536L);
			int ex = (int)(gameSystem.cos_get(end_ang) * (long)rx / 65536L);
			int ey = (int)(gameSystem.sin_get(end_ang) * (long)ry / 65536L);
			this.drawLinePoly(sx + cen_x, sy + cen_y, ex + cen_x, ey + cen_y, z, color, flg);
		}
	}

	private void fillCircleHalf(gameSystem.GameLib app, int rx, int ry, int cen_x, int cen_y, int z, int color, int fast_angle, int angle_max)
	{
		if (this.shared_data.alpha_mode == 0)
		{
			this.fillCirclePoly(rx, ry, cen_x, cen_y, z, color, fast_angle, angle_max, 1);
		}
		else if (this.shared_data.alpha_mode == 1)
		{
			this.fillCirclePoly(rx, ry, cen_x, cen_y, z, color, fast_angle, angle_max, 2);
		}
		else
		{
			this.fillCirclePoly(rx, ry, cen_x, cen_y, z, color, fast_angle, angle_max, 3);
		}
	}

	/// <summary>
	/// Fills the same 18-degree slices as drawCirclePoly, but as triangles fanned from the centre
	/// point (cen_x, cen_y).
	/// </summary>
	private void fillCirclePoly(int rx, int ry, int cen_x, int cen_y, int z, int color, int fast_angle, int angle_max, int flg)
	{
		for (int i = fast_angle; i <= angle_max; i += 18)
		{
			int end_ang = i + 18;
			int sx = (int)(gameSystem.cos_get(i) * (long)rx / 65536L);
			int sy = (int)(gameSystem.sin_get(i) * (long)ry / 65536L);
			int ex = (int)(gameSystem.cos_get(end_ang) * (long)rx / 65536L);
			int ey = (int)(gameSystem.sin_get(end_ang) * (long)ry / 65536L);
			this.fillTrianglePoly(sx + cen_x, sy + cen_y, ex + cen_x, ey + cen_y, cen_x, cen_y, z, color, flg);
		}
	}

	private void fillCirclePoly2(int rx, int ry, int cen_x, int cen_y, int z, int col, int col2, float fast_angle, float angle_max, int flg)
	{
		int r1 = col >> 16 & 255;
		int g1 = col >> 8 & 255;
		int b1 = col & 255;
		int r2 = col2 >> 16 & 255;
		int g2 = col2 >> 8 & 255;
		int b2 = col2 & 255;
		// Both angles are shifted back by 90 degrees, and the span is cut into 20 equal float
		// steps. Each slice is coloured by linear interpolation at slice/20 between col and col2,
		// so slice 0 uses col exactly.
		fast_angle -= 90f;
		angle_max -= 90f;
		float ang_step = (angle_max - fast_angle) / 20f;
		float ang = fast_angle;
		int slice = 0;
		while (ang <= angle_max)
		{
			float end_ang = ang + ang_step;
			// The end angle is clamped to angle_max so the last slice stops there even when
			// accumulated float steps overshoot.
			if (end_ang > angle_max)
			{
				end_ang = angle_max;
			}
			int r = r1 + (r2 - r1) * slice / 20;
			int g = g1 + (g2 - g1) * slice / 20;
			int b = b1 + (b2 - b1) * slice / 20;
			// Float angles are truncated to int before the table lookups, so slice edges land on
			// whole degrees.
			int sx = (int)(gameSystem.cos_get((int)ang) * (long)rx / 65536L);
			int sy = (int)(gameSystem.sin_get((int)ang) * (long)ry / 65536L);
			int ex = (int)(gameSystem.cos_get((int)end_ang) * (long)rx / 65536L);
			int ey = (int)(gameSystem.sin_get((int)end_ang) * (long)ry / 65536L);
			this.fillTrianglePoly(sx + cen_x, sy + cen_y, ex + cen_x, ey + cen_y, cen_x, cen_y, z, (r << 16) + (g << 8) + b, flg);
			ang += ang_step;
			slice++;
		}
	}

	private void fillRoundRectPoly(gameSystem.GameLib app, int w, int h, int rw, int rh, int x, int y, int z, int color, int flg)
	{
		// Corner sizes larger than the rectangle are clamped to it. rw and rh are corner
		// diameters, and their halves rx and ry are the ellipse radii.
		if (rw > w)
		{
			rw = w;
		}
		if (rh > h)
		{
			rh = h;
		}
		int rx = rw / 2;
		int ry = rh / 2;
		// Covers the rectangle with a top strip between the corners, a full-width middle band and
		// a bottom strip. For example, w=100, h=60 and rw=rh=20 give a top strip of 80x10 at x+10,
		// a middle band of 100x40 at y+10 and a bottom strip of 80x10 at y+50.
		this.fillRectPoly(x + rx, y, z, w - rw, ry, color, flg);
		this.fillRectPoly(x, y + ry, z, w, h - rh, color, flg);
		this.fillRectPoly(x + rx, y + h - ry, z, w - rw, ry, color, flg);
		// Quarter ellipses fill the corners. With the 18-degree step, 180..269 draws chords ending
		// exactly at 270, and likewise for the other quarters. The bottom centres sit one pixel
		// higher (y+h-ry-1).
		this.fillCirclePoly(rx, ry, x + rx, y + ry, z, color, 180, 269, flg);
		this.fillCirclePoly(rx, ry, x + w - rx, y + ry, z, color, 270, 359, flg);
		this.fillCirclePoly(rx, ry, x + w - rx, y + h - ry - 1, z, color, 0, 89, flg);
		this.fillCirclePoly(rx, ry, x + rx, y + h - ry - 1, z, color, 90, 179, flg);
	}

	private void i3d_flush(gameSystem.GameLib app)
	{
	}

	/// <summary>
	/// Records the colour in shared_data.now_col as well as setting it.
	/// </summary>
	private void __setColor(gameSystem.GameLib app, int col)
	{
		this._setColor(col);
		this.shared_data.now_col = col;
	}

	/// <summary>
	/// Only stores the colour on app; nothing in this method draws with it.
	/// </summary>
	private void setHutiColor(gameSystem.GameLib app, int col)
	{
		app.huti_col = col;
	}

	private void setShadowColor(gameSystem.GameLib app, int col)
	{
		app.shadow_col = col;
	}

	/// <summary>
	/// Fills a top-to-bottom gradient as horizontal bands rather than one line per row. The colour
	/// for row i is interpolated as i/(h-1), so h must be at least 2 or the division is by zero. An
	/// h of 0 or less draws nothing.
	/// </summary>
	private void gradation(gameSystem.GameLib app, int x, int y, int w, int h, int col, int col2)
	{
		int r1 = col >> 16 & 255;
		int g1 = col >> 8 & 255;
		int b1 = col & 255;
		int r2 = col2 >> 16 & 255;
		int g2 = col2 >> 8 & 255;
		int b2 = col2 & 255;
		int last_col = -1;
		int band_st = 0;
		int band_len = 0;
		int chg_cnt = 0;
		int num11 = 0;
		int end_b;
		int b = end_b = num11;
		int g = num11;
		int r = num11;
		for (int i = 0; i < h; i++)
		{
			r = r1 + (r2 - r1) * i / (h - 1);
			g = g1 + (g2 - g1) * i / (h - 1);
			end_b = (b = b1 + (b2 - b1) * i / (h - 1));
			band_len++;
			// A band is flushed only on every second colour change, and it is painted in the
			// colour held before that change, including the current row. For rows with colours A,
			// B and C: row 0 only counts the change, row 1 fills rows 0–1 in A, and row 2 counts
			// again.
			if (last_col != (r << 16) + (g << 8) + b)
			{
				if (chg_cnt >= 1)
				{
					if (last_col != -1)
					{
						this.__setColor(app, last_col);
						this._fillRect(x, y + band_st, w, band_len);
					}
					else
					{
						this.__setColor(app, (r << 16) + (g << 8) + b);
						this._drawLine(x, y, x + w - 1, y);
					}
					band_st = i + 1;
					band_len = 0;
					chg_cnt = 0;
				}
				else
				{
					chg_cnt++;
				}
				last_col = (r << 16) + (g << 8) + b;
			}
		}
		// Any rows left after the loop are filled in the colour of the final row.
		if (band_len != 0)
		{
			this.__setColor(app, (r << 16) + (g << 8) + end_b);
			this._fillRect(x, y + band_st, w, band_len);
		}
	}

	/// <summary>
	/// Same banding as gradation, but across columns from left to right. w must be at least 2 for
	/// the same division reason.
	/// </summary>
	private void gradationV(gameSystem.GameLib app, int x, int y, int w, int h, int col, int col2)
	{
		int r1 = col >> 16 & 255;
		int g1 = col >> 8 & 255;
		int b1 = col & 255;
		int r2 = col2 >> 16 & 255;
		int g2 = col2 >> 8 & 255;
		int b2 = col2 & 255;
		int last_col = -1;
		int band_st = 0;
		int band_len = 0;
		int chg_cnt = 0;
		int num11 = 0;
		int end_b;
		int b = end_b = num11;
		int g = num11;
		int r = num11;
		for (int i = 0; i < w; i++)
		{
			r = r1 + (r2 - r1) * i / (w - 1);
			g = g1 + (g2 - g1) * i / (w - 1);
			end_b = (b = b1 + (b2 - b1) * i / (w - 1));
			band_len++;
			if (last_col != (r << 16) + (g << 8) + b)
			{
				if (chg_cnt >= 1)
				{
					if (last_col != -1)
					{
						this.__setColor(app, last_col);
						this._fillRect(x + band_st, y, band_len, h);
					}
					else
					{
						this.__setColor(app, (r << 16) + (g << 8) + b);
						this._drawLine(x, y, x, y + h - 1);
					}
					band_st = i + 1;
					band_len = 0;
					chg_cnt = 0;
				}
				else
				{
					chg_cnt++;
				}
				last_col = (r << 16) + (g << 8) + b;
			}
		}
		if (band_len != 0)
		{
			this.__setColor(app, (r << 16) + (g << 8) + end_b);
			this._fillRect(x + band_st, y, band_len, h);
		}
	}

	private void draw_ptn_key2(gameSystem.GameLib app, string str, int x, int y, int key, int idx, int csr, int sel)
	{
		this.draw_ptn_key_sub(app, str, x, y, 248, 78, key, idx, csr, sel);
	}

	private void draw_ptn_key(gameSystem.GameLib app, string str, int x, int y, int key, int idx, int csr)
	{
		this.draw_ptn_key_sub(app, str, x, y, 248, 78, key, idx, csr, 0);
	}

	private void draw_ptn_key_sub(gameSystem.GameLib app, string str, int x, int y, int w, int h, int key, int idx, int csr, int sel)
	{
		int col_par = 100;
		this.__setColor(app, 16777215);
		// The iCade tint value is taken only when this key is under the cursor and sys_save[31] is
		// nonzero.
		if (this.icade_active && csr == idx && app.sys_save[31] != 0)
		{
			col_par = this.icade_col_par_get();
		}
		int win_flg = 1;
		// Bit 16384 marks the window as the one under the cursor, and bit 32768 marks it as
		// selected. A selected window also sets a different colour before window_draw3.
		if (csr == idx && app.sys_save[31] != 0)
		{
			win_flg |= 16384;
		}
		if (sel != 0)
		{
			win_flg |= 32768;
			this.__setColor(app, 11842740);
		}
		this.window_draw3(app, x, y, w, h, win_flg);
		// The label is drawn at size 36, then the font returns to 26, the size golemCanvas sets by
		// default.
		this.setFont(0, 36);
		this.drawStringCenter(str, x + w / 2, y + 16 + 2);
		this.setFont(0, 26);
		// Registers the key area for the whole window box, tagged with idx, so input can be tested
		// against it.
		this.sys_key_req_num_tag(idx, 1);
		this.sys_key_req(key, x, y, w, h, 1, 2);
	}

	public void golemCanvas(gameSystem.GameLib app)
	{
		// Resets app state in one pass; paint draws nothing until _init_flg is set to 1 further
		// down. The four srnd values seed the random generator state.
		app.init_flg = 0;
		this.app_mem_init(app);
		this.gctrl_mem_init(app);
		app.offWidth = app._offwidth;
		app.offHeight = app._offheight;
		app.sftKeyChg = -1;
		app.sftKeyNum = 0;
		this._setSoftLabel(app, 0, string.Empty);
		app.sftKeyChg2 = -1;
		app.sftKeyNum2 = 0;
		this._setSoftLabel(app, 1, string.Empty);
		app.joy = (app.joyTrg = (app.joyOld = (app.joyCnt = (app.joy_wait = (app.joy_mem = 0L)))));
		app.key_stat = 0;
		app.srnd_num = 13L;
		app.srnd_x = 123456789L;
		app.srnd_y = 362436069L;
		app.srnd_z = 521288629L;
		app.srnd_w = 88675123L;
		app.sysTim = 0;
		app.gamPha = 0;
		app.gamMod = 0;
		app.errNum = 0;
		app.datIni = 0;
		app.fonty = 0;
		app.fontHeight = 15;
		app.get_res_mode = 0;
		app.get_res_mode_idx = 0;
		this.setHutiColor(app, 0);
		this.setFont(0, 26);
		app.scrn_width = app.width;
		app.scrn_height = app.height;
		app.trans_mode = 0;
		app.nearest_mode = 0;
		app.color_kye_mode = 1;
		app.sync_time = 90;
		app.cut_cancel_flg = 0;
		for (int i = 0; i < 57; i++)
		{
			app.img_type_tbl[i] = 0;
		}
		app.intFlg = (app._intEve = false);
		// All 256 save slots are zeroed first, so only the slots assigned below start with a
		// nonzero default.
		for (int i = 0; i < 256; i++)
		{
			app.sys_save[i] = 0;
		}
		app.sys_save[2] = 50;
		app.sys_save[26] = 50;
		app.sys_save[27] = 75;
		app.sys_save[4] = 0;
		app.sys_save[3] = 1;
		app.sys_save[6] = 1;
		app.sys_save[19] = 0;
		app.sys_save[20] = 0;
		app.sys_save[21] = 1;
		app.sys_save[22] = 1;
		app.sys_save[23] = 0;
		app.sys_save[24] = 0;
		app.sys_save[25] = 1;
		app.sys_save[29] = 1;
		app.sys_save[44] = 100;
		app.sys_save[46] = 1;
		app.sys_save[37] = 1;
		this.icade_btn_data_init();
		app._init_flg = 1;
		app.item_chk_cnt = 1;
		app.map_reload_flg = 0;
		app.draw_tex_scale = 100;
		app.enco_chk_flg = 0;
		app.keep_data_chk_start = 0;
		app.gage_disp_flg = 0;
		app.map_op_del_flg = false;
		app.gamPhaMem = 0;
		app.btl_voi_road_idx = 0;
		app.draw_req_alpha = 100;
		// Indexes 0..255, so both all_img and img_load_type must hold at least 256 entries. A
		// value of -1 in all_img marks a slot with no image.
		for (int i = 0; i < 256; i++)
		{
			this.shared_data.all_img[i] = -1;
			this.img_load_type[i] = 0;
		}
		this.font_init();
		app.shadow_use_flg = true;
		// The light is looked up by its scene object name. If no such object exists, Find returns
		// null and the GetComponent call throws.
		app.light_obj = UnityEngine.GameObject.Find("Directional light");
		app.d_light = app.light_obj.GetComponent<UnityEngine.Light>();
		this.model_name = Binding.model_name_get();
		// When hard_shadow_chk reports 0, shadows are turned off both on the light and in
		// app.shadow_use_flg.
		if (this.hard_shadow_chk() == 0)
		{
			app.d_light.shadows = UnityEngine.LightShadows.None;
			app.shadow_use_flg = false;
		}
		app.efe_end_next_pha = 0;
		for (int i = 0; i < 7; i++)
		{
			if (gameSystem.japan)
			{
				app.ply_name_tbl[i] = gameSystem.chr_name_tbl[i];
			}
			else
			{
				app.ply_name_tbl[i] = gameSystem.e_chr_name_tbl[i];
			}
		}
		this.movie_loop_cnt = 0f;
		this.back_draw_cnt = 0;
		this.menu_stat_img_set_flg = 0;
		// Plugin values (storage paths and package name) are read between exe_plugin_init and
		// exe_plugin_end.
		Binding.exe_plugin_init();
		this.sdcard_path = Binding.sdcard_path;
		this.mem_path = Binding.mem_path;
		this.pack_name = Binding.package_name;
		Binding.exe_plugin_end();
		this.g2d_init(this.screen_width, this.screen_height);
		this.ios_flg = 0;
		this.otoiawase_wait = 0;
		this.news_window_init();
		this.game_center_ctrl_init(app);
	}

	public void paint(gameSystem.GameLib app)
	{
		// After a resume, startGameTime is pushed forward by the time spent suspended. For
		// example, start 1000, suspended at 5000 and now 8000 gives a new start of 4000. A
		// negative gap is clamped to 0, and if the sum goes negative the old start or the current
		// time is used instead.
		if (app.startGameTime != 0L && app.suspendTime != 0L)
		{
			long start_tim = currentTimeMillis();
			start_tim -= app.suspendTime;
			if (start_tim < 0L)
			{
				start_tim = 0L;
			}
			start_tim += app.startGameTime;
			if (start_tim < 0L)
			{
				start_tim = app.startGameTime;
				if (start_tim < 0L)
				{
					start_tim = currentTimeMillis();
				}
			}
			app.startGameTime = start_tim;
			app.suspendTime = 0L;
			// Input is cleared so keys held across the suspend do not register as presses.
			this.key_buf_clear();
			app.joy = (app.joyTrg = (app.joyOld = (app.joyCnt = (app.joy_wait = (app.joy_mem = 0L)))));
		}
		// Once the end state passes 1, each frame only clears the 960x640 screen and draws the end
		// dialog.
		if (app.game_end_flg > 1)
		{
			this.__setColor(app, 0);
			this._fillRect(0, 0, 960, 640);
			this.req_flush(1);
			this.g2d_req_init(this.layer_zoom[this.cam_layer]);
			this.draw_end_dialog(app);
			return;
		}
		// Leaving pause forces a map redraw and adds a short input wait. The return-to-title state
		// is advanced to 2, and if no title, gauge or dialog is pending the frame is left black.
		if (this.shared_data.err_code == 0 && app.Pause_flg != 0)
		{
			app.map_rewrite_flg = 1;
			app.joy_wait = 5L;
			app.Pause_flg = 0;
			if (app.gamPha == 10)
			{
				app.pause_bgm_flg = 1;
			}
			this.vib_time_set(app, 99);
			if (app.ret_title != 0 || app.draw_gage_flg != 0 || app.dialogFlg != 0)
			{
				if (app.ret_title != 0)
				{
					app.ret_title = 2;
				}
				return;
			}
			this.__setColor(app, 0);
			this._fillRect(0, 0, 960, 640);
			return;
		}
		else
		{
			if (this.shared_data.err_code == 0 && app._init_flg == 0)
			{
				return;
			}
			if (this.shared_data.err_code == 0)
			{
				int dialogFlg = app.dialogFlg;
				if (app.dialogFlg == 0 && app.draw_gage_flg != 0)
				{
					this.draw_gage(app, app.draw_gage_len);
				}
				else if (app.paint_sub_flg == 0)
				{
					app.paint_sub_flg = 1;
					this.paint_sub(app);
					app.paint_sub_flg = 0;
				}
			}
			else
			{
				app.not_flip_cnt = 0;
				this._paint_err(app);
			}
			// End state 1 draws one overlay frame and then moves to 2, which routes later frames
			// to the end dialog branch above.
			if (app.game_end_flg == 1)
			{
				this.fillRectRGB(0, 0, 960, 640, -2147483648, 0, 1);
				app.game_end_flg = 2;
			}
			// With clipping off, four black bars 10 pixels thick are drawn just outside the
			// 960x640 area, shifted by screen_ofx and screen_ofy. The left bar is 11 wide, so it
			// overlaps the play area by one pixel.
			this.clip_enable_flg = false;
			this.__setColor(app, 0);
			this._fillRect(-this.screen_ofx - 10, -this.screen_ofy - 10, this.screen_width + 20, 10);
			this._fillRect(-this.screen_ofx - 10, 640 + this.screen_ofy, this.screen_width + 20, 10);
			this._fillRect(-this.screen_ofx - 10, -this.screen_ofy, 11, this.screen_height);
			this._fillRect(960 + this.screen_ofx, -this.screen_ofy, 10, this.screen_height);
			this.clip_enable_flg = true;
			return;
		}
	}
}
