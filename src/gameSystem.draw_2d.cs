/*
 * Turns 2D and 3D draw calls into entries in parallel request arrays (texture, vertices, UVs,
 * colours, vertex count, flags), using slot req_cnt and then advancing it. Image and rectangle
 * calls clip against the current clip box, which can be saved and restored on a stack. Text glyphs
 * only reserve a slot and record their position in font_str_req_dict; dynamic_font_pos_recalc
 * fills those slots later from the font atlas. The g3d_ methods pick a per-layer camera, move
 * objects into that camera's layer and set their material colours and heights.
 */
using System;
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Camera and 2D objects indexed by cam_layer; g3d_req_init picks the pair for the current
	/// layer.
	/// </summary>
	private GameObject[] gcam_tbl;
	private GameObject[] gobj2d_tbl;
	/// <summary>
	/// Parallel per-request arrays: entry req_cnt of each describes one quad or triangle, and every
	/// draw call writes the same index into all of them.
	/// </summary>
	private int[] req_tno;
	private Vector3[][] req_vert;
	private Vector2[][] req_uv;
	private Color[][] req_col;
	private int[] req_vcnt;
	private int[] req_flg;
	private Font[] tex_font_res;
	/// <summary>
	/// Stack of saved clip boxes, four ints each (x, y, w, h), indexed by save_clip_idx.
	/// </summary>
	private int[][] save_clip;

	/// <summary>
	/// Rotates the first four vertices about (rcx + draw_ofx, rcy + draw_ofy) by roll degrees,
	/// converted with toRadians. Example: at roll 90, a corner one pixel right of the centre (b=1,
	/// c=0) moves to d = rcx, e = rcy - 1, one pixel above it on the y-down screen.
	/// </summary>
	private void roll_vert(Vector3[] vert, float roll, float rcx, float rcy)
	{
		rcx += draw_ofx;
		rcy += draw_ofy;
		int a;
		for (a = 0; a < 4; ++a) {
			float b = vert[a].x - rcx;
			float c = vert[a].y - rcy;
			float d = (float)(rcx + (b * Math.Cos(toRadians(roll)) + c * Math.Sin(toRadians(roll))));
			float e = (float)(rcy - (b * Math.Sin(toRadians(roll)) - c * Math.Cos(toRadians(roll))));
			vert[a] = new Vector3(d, e, vert[a].z);
		}
	}
	
	/// <summary>
	/// Converts a pixel rectangle in texture tno into UVs, shrunk by pofs on each side. V is
	/// flipped because texture y runs upward. Example: 256 pixels wide, x=0, w=64, pofs=0 gives
	/// u0=0, u1=0.25. A non-zero hanten swaps u0 and u1 to mirror the image horizontally.
	/// </summary>
	private void set_uv(Vector2[] uv, int tno, float x, float y, float w, float h, int hanten)
	{
		float u0 = (x + pofs) / tex_tbl[tno].width;
		float v0 = 1f - (y + pofs) / tex_tbl[tno].height;
		float u1 = (x + w - pofs) / tex_tbl[tno].width;
		float v1 = 1f - (y + h - pofs) / tex_tbl[tno].height;
		if (hanten == 0) {
			uv[0] = new Vector2(u0, v0);
			uv[1] = new Vector2(u1, v0);
			uv[2] = new Vector2(u1, v1);
			uv[3] = new Vector2(u0, v1);
		} else {
			uv[0] = new Vector2(u1, v0);
			uv[1] = new Vector2(u0, v0);
			uv[2] = new Vector2(u0, v1);
			uv[3] = new Vector2(u1, v1);
		}
	}
	
	/// <summary>
	/// Queues one textured quad. u, v, w and h are source pixels; sx and sy scale them onto the
	/// screen, so the drawn width is w*sx. Returns with nothing queued if the texture slot is empty
	/// or clipping leaves no area.
	/// </summary>
	private void drawImage(int tno, float x, float y, float u, float v, float w, float h, float sx, float sy, float roll, int rcx, int rcy, Color col0, Color col1, Color col2, Color col3, int flg, int hanten)
	{
		if (tex_tbl[tno] == null) return;
		
		x -= draw_pofs;
		y -= draw_pofs;
		w += draw_pofs;
		h += draw_pofs;
		
		// Clipping is skipped for rotated images, so those are queued unclipped.
		if (clip_enable_flg
			&& roll == 0f)
		{
			// On-screen overhang is divided by the scale to get source pixels. Example: x=10,
			// clip_x=20, sx=2 removes 5 source pixels from w and, when not mirrored, moves u
			// forward by 5. When mirrored, the left screen edge shows the right end of the source,
			// so u stays put.
			if (x < clip_x) {
				w -= (clip_x - x) / sx;
				if (hanten == 0) {
					u += (clip_x - x) / sx;
				}
				x = clip_x;
			}
			if (y < clip_y) {
				h -= (clip_y - y) / sy;
				v += (clip_y - y) / sy;
				y = clip_y;
			}
			// For a mirrored image the right screen edge shows the left end of the source, so the
			// cut source pixels are taken from the start of u instead.
			if (x + w * sx > clip_x + clip_w) {
				if (hanten != 0) {
					u += w - (clip_x + clip_w - x) / sx;
				}
				w = (clip_x + clip_w - x) / sx;
			}
			if (y + h * sy > clip_y + clip_h) {
				h = (clip_y + clip_h - y) / sy;
			}
			if (w <= 0 || h <= 0) {
				return;
			}
		}
		
		float r = x + w * sx;
		float b = y + h * sy;
		req_tno[req_cnt] = tno;
		set_vert(req_vert[req_cnt], x, y, r, y, r, b, x, b);
		// The angle is negated as 360 - roll before the rotation. The pivot (rcx, rcy) is given in
		// source pixels and is scaled like the image.
		if (roll != 0f) {
			roll = 360 - roll;
			roll_vert(req_vert[req_cnt], roll, x + rcx * sx, y + rcy * sy);
		}
		
		set_uv(req_uv[req_cnt], tno, u, v, w, h, hanten);
		
		req_col[req_cnt][0] = col0;
		req_col[req_cnt][1] = col1;
		req_col[req_cnt][2] = col2;
		req_col[req_cnt][3] = col3;
		req_vcnt[req_cnt] = 4;
		// Bit 1 is ORed in for every textured request; untextured calls below pass flg unchanged.
		req_flg[req_cnt] = (flg | 1);
		++req_cnt;
	}
	
	/// <summary>
	/// Queues an untextured quad with a colour per corner, clockwise from top-left. It uses the
	/// same clip rules as drawImage but with no scale, and returns with nothing queued when clipped
	/// to nothing.
	/// </summary>
	private void fillRect(float x, float y, float w, float h, int flg, Color col0, Color col1, Color col2, Color col3)
	{
		if (clip_enable_flg)
		{
			if (x < clip_x) {
				w -= clip_x - x;
				x = clip_x;
			}
			if (y < clip_y) {
				h -= clip_y - y;
				y = clip_y;
			}
			if (x + w > clip_x + clip_w) {
				w = clip_x + clip_w - x;
			}
			if (y + h > clip_y + clip_h) {
				h = clip_y + clip_h - y;
			}
			if (w <= 0 || h <= 0) {
				return;
			}
		}
		float r = x + w;
		float b = y + h;
		set_vert(req_vert[req_cnt], x, y, r, y, r, b, x, b);
		
		req_col[req_cnt][0] = col0;
		req_col[req_cnt][1] = col1;
		req_col[req_cnt][2] = col2;
		req_col[req_cnt][3] = col3;
		req_vcnt[req_cnt] = 4;
		req_flg[req_cnt] = (flg | 0);
		++req_cnt;
	}
	
	private void drawRect(float x, float y, float w, float h, Color col)
	{
		drawLine(x, y, x + w, y, col);
		drawLine(x, y + h, x + w, y + h, col);
		drawLine(x, y, x, y + h, col);
		drawLine(x + w, y, x + w, y + h, col);
	}
	
	/// <summary>
	/// Untextured triangles are not clipped. The fourth vertex is set to the origin while req_vcnt
	/// is 3. Passing SPR_BLEND_ADD is turned into the KEY_DIR_4 flag value.
	/// </summary>
	private void fillTriangle(float x0, float y0, float x1, float y1, float x2, float y2, int flg, Color col0, Color col1, Color col2)
	{
		if (flg == Glb.Def.SPR_BLEND_ADD) {
			flg = KEY_DIR_4;
		}
		
		set_vert(req_vert[req_cnt], x0, y0, x1, y1, x2, y2, 0, 0);
		
		req_col[req_cnt][0] = col0;
		req_col[req_cnt][1] = col1;
		req_col[req_cnt][2] = col2;
		req_vcnt[req_cnt] = 3;
		req_flg[req_cnt] = (flg | 0);
		++req_cnt;
	}
	
	private void drawTriangle(float x0, float y0, float x1, float y1, float x2, float y2, int flg, Color col)
	{
		if (flg == Glb.Def.SPR_BLEND_ADD) {
			flg = KEY_DIR_4;
		}
		
		drawLine(x0, y0, x1, y1, col, 1, flg);
		drawLine(x1, y1, x2, y2, col, 1, flg);
		drawLine(x0, y0, x2, y2, col, 1, flg);
	}
	
	/// <summary>
	/// Draws a line as a quad: a horizontal bar of length distance + 1.4 and height h starting at
	/// (x0, y0), rotated by the line's angle. The angle comes from Atan2 with y negated for the
	/// y-down screen, and the divisor turns radians into degrees. Example: (0,0) to (0,10) gives
	/// -90, which turns the bar to point down toward the end point.
	/// </summary>
	private void drawLine(float x0, float y0, float x1, float y1, Color col, float h, int flg)
	{
		x0 = x0;
		x1 = x1;
		// Shifts the bar up so its thickness is centred on the line; with h = 1 the shift is zero.
		y0 -= h / 2 - 0.5f;
		y1 -= h / 2 - 0.5f;
		
		int i;
		float w = (float)Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)) + 1.4f;
		float r = x0 + w;
		float b = y0 + h;
		float roll = (float)(Math.Atan2((y0 - y1), x1 - x0) / 0.017453292519943295); 
		set_vert(req_vert[req_cnt], x0, y0, r, y0, r, b, x0, b);
		if (roll != 0f) {
			roll_vert(req_vert[req_cnt], roll, x0 + 0.5f, y0 + h / 2f);
		}
		for (i = 0; i < 4; ++i) {
			req_col[req_cnt][i] = col;
		}
		req_vcnt[req_cnt] = 4;
		req_flg[req_cnt] = (flg | 0);
		++req_cnt;
	}
	
	private void drawLine(float x0, float y0, float x1, float y1, Color col)
	{
		drawLine(x0, y0, x1, y1, col, 1, 0);
	}
	
	/// <summary>
	/// Sets the clip box after clamping it to the screen. The left and top edges cannot go below
	/// -screen_ofx or -screen_ofy, and the right and bottom edges cannot pass screen_width or
	/// screen_height. Example: x=-10 with screen_ofx=0 gives x=0 and a width 10 smaller.
	/// </summary>
	private void setClip(int x, int y, int sx, int sy)
	{
		if (x < -screen_ofx) {
			sx += x - (-screen_ofx);
			x = -screen_ofx;
		}
		if (y < -screen_ofy) {
			sy += y - (-screen_ofy);
			y = -screen_ofy;
		}
		
		if (x + sx > screen_width) {
			sx = screen_width - x;
		}
		if (y + sy > screen_height) {
			sy = screen_height - y;
		}
		
		clip_x = x;
		clip_y = y;
		clip_w = sx;
		clip_h = sy;
	}
	
	/// <summary>
	/// Sets the clip box exactly as given, with no clamping to the screen.
	/// </summary>
	private void setClip2(int x, int y, int sx, int sy)
	{
		clip_x = x;
		clip_y = y;
		clip_w = sx;
		clip_h = sy;
	}
	
	private void setClipPush()
	{
		save_clip[save_clip_idx][0] = clip_x;
		save_clip[save_clip_idx][1] = clip_y;
		save_clip[save_clip_idx][2] = clip_w;
		save_clip[save_clip_idx][3] = clip_h;
		++save_clip_idx;
	}
	
	/// <summary>
	/// Each pop must match an earlier setClipPush. The restored box goes back through setClip, so
	/// it is clamped again.
	/// </summary>
	private void setClipPop()
	{
		--save_clip_idx;
		setClip(save_clip[save_clip_idx][0], save_clip[save_clip_idx][1], save_clip[save_clip_idx][2], save_clip[save_clip_idx][3]);
	}
	
	/// <summary>
	/// Records the layer the frame ends on: cam_layer, minus one when it is above 1.
	/// </summary>
	public void req_end()
	{
		int cam_idx = cam_layer;
		if (cam_idx > 1) {
			--cam_idx;
		}

		end_cam_layer = cam_idx;
	}
	
	private void setColor(int rgb)
	{
		// Packs 0xRRGGBB-style ints into req_col2: each channel is one byte scaled to 0..1, and
		// the red byte is taken with the KEY_DIR_4 shift. This overload is fully opaque.
		req_col2 = new Color(((rgb >> KEY_DIR_4) & 0xff) / 255.0f, ((rgb >> 8) & 0xff) / 255.0f, ((rgb >> 0) & 0xff) / 255.0f, 1);
	}
	
	private void setColor(int rgb, int a)
	{
		// Alpha is given as 0..255, so a=128 becomes about 0.502.
		req_col2 = new Color(((rgb >> KEY_DIR_4) & 0xff) / 255.0f, ((rgb >> 8) & 0xff) / 255.0f, ((rgb >> 0) & 0xff) / 255.0f, a / 255.0f);
	}
	
	/// <summary>
	/// Numbers of 200 or more select pattern num-200 in gameLibWork.all_ptn, which stores four
	/// values per pattern: u, v, width, height. Smaller numbers are whole textures.
	/// </summary>
	private int ptn_getWidth(int num)
	{
		if (num >= 200) {
			num -= 200;
			return gameLibWork.all_ptn[num * 4 + 2];
		}
		return tex_getWidth(num);
	}

	private int ptn_getHeight(int num)
	{
		if (num >= 200) {
			num -= 200;
			return gameLibWork.all_ptn[num * 4 + 3];
		}
		return tex_getHeight(num);
	}
	
	/// <summary>
	/// Resolves num to a texture and source rectangle in the same way as ptn_getWidth. Patterns
	/// find their texture through all_idx and then shared_data.all_img. It draws unrotated and
	/// unmirrored, with rgb_alpha as an equal grey tint on all three colour channels.
	/// </summary>
	private void _drawImage_f(int num, int x, int y, float perx, float pery, float alpha, float rgb_alpha)
	{
		int tno;
		float w;
		float h;
		float u;
		float v;
		if (num >= 200) {
			num -= 200;
			tno = shared_data.all_img[(int)gameLibWork.all_idx[num]];
			w = gameLibWork.all_ptn[num * 4 + 2];
			h = gameLibWork.all_ptn[num * 4 + 3];
			u = gameLibWork.all_ptn[num * 4 + 0];
			v = gameLibWork.all_ptn[num * 4 + 1];
		} else {
			tno = num;
			w = ptn_getWidth(num);
			h = ptn_getHeight(num);
			u = 0f;
			v = 0f;
		}
		
		Color col = new Color(rgb_alpha, rgb_alpha, rgb_alpha, alpha);
		drawImage(tno, x, y, u, v, w, h, perx, pery, 0, 0, 0, col, col, col, col, 0, 0);
	}
	
	/// <summary>
	/// Percent form: perx 150 means a scale of 1.5, and alpha or rgb_alpha of 100 means 1.0.
	/// </summary>
	private void _drawImage(int num, int x, int y, int perx, int pery, int alpha, int rgb_alpha)
	{
		_drawImage_f(num, x, y, perx / 100f, pery / 100f, alpha / 100f, rgb_alpha / 100f);
	}
	
	private void _drawImage(int num, int x, int y, int perx, int pery)
	{
		_drawImage(num, x, y, perx, pery, 100, 100);
	}
	
	private void _drawImage(int num, int x, int y)
	{
		_drawImage(num, x, y, 100, 100);
	}
	
	/// <summary>
	/// Centres horizontally only; y is still the top edge.
	/// </summary>
	private void _drawImageCenter(int num, int x, int y)
	{
		x -= ptn_getWidth(num) / 2;
		_drawImage(num, x, y);
	}
	
	private void fillRect(int x, int y, int w, int h, int flg)
	{
		fillRect(x, y, w, h, flg, req_col2, req_col2, req_col2, req_col2);
	}
	
	private void __fillRect(int x, int y, int w, int h)
	{
		fillRect(x, y, w, h, 0);
	}
	
	/// <summary>
	/// Alpha here is a percent of 0..100, unlike fillRect_halfRGB below, which takes 0..255.
	/// </summary>
	private void fillRect_half(int x, int y, int w, int h, int alpha)
	{
		Color col = new Color(req_col2.r, req_col2.g, req_col2.b, alpha / 100f);
		fillRect(x, y, w, h, 0, col, col, col, col);
	}
	
	private void fillRect_halfRGB(int x, int y, int w, int h, int rgb, int alpha, int blend)
	{
		float r = ((rgb >> KEY_DIR_4) & 0xff) / 255.0f;
		float g = ((rgb >> 8) & 0xff) / 255.0f;
		float b = ((rgb >> 0) & 0xff) / 255.0f;
		Color col = new Color(r, g, b, alpha / 255.0f);
		int flg = 0;
		if (blend == Glb.Def.SPR_BLEND_ADD) {
			flg = KEY_DIR_4;
		}
		fillRect(x, y, w, h, flg, col, col, col, col);
	}
	
	/// <summary>
	/// Alpha values are percents. With vec 0 the colour runs from rgb0 on the top edge to rgb1 on
	/// the bottom; otherwise it runs from rgb0 on the left to rgb1 on the right, following
	/// fillRect's clockwise corner order.
	/// </summary>
	private void fill_gradation(int x, int y, int w, int h, int rgb0, int rgb1, int alpha0, int alpha1, int blend, int vec)
	{
		Color col0 = new Color(((rgb0 >> KEY_DIR_4) & 0xff) / 255.0f, ((rgb0 >> 8) & 0xff) / 255.0f, ((rgb0 >> 0) & 0xff) / 255.0f, alpha0 / 100f);
		Color col1 = new Color(((rgb1 >> KEY_DIR_4) & 0xff) / 255.0f, ((rgb1 >> 8) & 0xff) / 255.0f, ((rgb1 >> 0) & 0xff) / 255.0f, alpha1 / 100f);
		int flg = 0;
		if (blend == Glb.Def.SPR_BLEND_ADD) {
			flg = KEY_DIR_4;
		}
		if (vec == 0) {
			fillRect(x, y, w, h, flg, col0, col0, col1, col1);
		} else {
			fillRect(x, y, w, h, flg, col0, col1, col1, col0);
		}
	}
	
	private void drawRect(int x, int y, int w, int h)
	{
		drawRect(x, y, w, h, req_col2);
	}
	
	private void drawLine(int x0, int y0, int x1, int y1)
	{
		drawLine(x0, y0, x1, y1, req_col2);
	}
	
	/// <summary>
	/// The end point is x + w - 1, so the line covers exactly w pixels, counted inclusively.
	/// </summary>
	private void drawLineWidth(int x, int y, int w)
	{
		drawLine(x, y, x + w - 1, y);
	}
	
	private void drawLineHeight(int x, int y, int h)
	{
		drawLine(x, y, x, y + h - 1);
	}
	
	private void font_init()
	{
		set_font_type(0);
	}
	
	/// <summary>
	/// Chooses font_size from the japan flag. Type 0 and type 1 use different constants; any other
	/// type leaves the size unchanged.
	/// </summary>
	private void set_font_type(int type)
	{
		switch (type)
		{
		case 0:
			if (japan) {
				font_size = KEY_DIR_8;
			} else {
				font_size = KEY_DIR_6;
			}
			break;
		case 1:
			if (japan) {
				font_size = 14;
			} else {
				font_size = KEY_DIR_1;
			}
			break;
		}
	}
	
	/// <summary>
	/// Changes the size only when japan is false.
	/// </summary>
	private void set_font_type_eng(int size)
	{
		if (!japan) {
			font_size = size;
		}
	}
	
	private void set_font_type2(int size)
	{
		font_size = size;
	}
	
	/// <summary>
	/// Takes at most moji_max characters of str, draws them if write_flg is set, and returns x
	/// moved right by their measured width. With write_flg false it only measures. It returns 0,
	/// not x, for a null string, and x unchanged for an empty one.
	/// </summary>
	private int drawString_sub(string str, int x, int y, bool write_flg, int moji_max)
	{
		string str0 = string.Empty;
		int moji_num = 0;
		int i;
		Color save_col = req_col2;
		char c;
		if (str == null) {
			return 0;
		}
		for (i = 0; i < str.Length; ++i) {
			c = str[i];
			if (moji_num < moji_max) {
				str0 += str[i];
				moji_num++;
				continue;
			}
			break;
		}
		if (str0 != string.Empty) {
			if (write_flg) {
				drawString_wt(str0, x, y);
			}
			x += str_getWidth(str0);
		}
		
		// Puts req_col2 back to its value on entry, so colour changes made while drawing do not
		// leak to later calls.
		req_col2 = save_col;
		return x;
	}
	
	private void drawString(string str, int x, int y)
	{
		drawString_sub(str, x, y, true, 255);
	}
	
	private void drawString_wt(string str, int x, int y)
	{
		// Bold type 1 draws four copies in bold_col, offset one pixel left, right, up and down,
		// before the main text, giving an outline.
		if (bold_flg
			&& bold_type == 1)
		{
			Color col = new Color(((bold_col >> KEY_DIR_4) & 0xff) / 255.0f, ((bold_col >> 8) & 0xff) / 255.0f, ((bold_col >> 0) & 0xff) / 255.0f, 1f);
			tex_font_req(str, x - 1, y, col);
			tex_font_req(str, x + 1, y, col);
			tex_font_req(str, x, y - 1, col);
			tex_font_req(str, x, y + 1, col);
		}
		tex_font_req(str, x, y, req_col2);
	}
	
	private void _drawStringCenter(string str, int x, int y)
	{
		x -= str_getWidth(str) / 2;
		drawString(str, x, y);
	}
	
	private void drawStringRight(string str, int x, int y)
	{
		x -= str_getWidth(str);
		drawString(str, x, y);
	}
	
	/// <summary>
	/// Reserves request slot req_cnt for one glyph but does not fill its arrays. It records the
	/// glyph's screen box (placed from cinfo.vert and scaled by sx and sy), colour, flag, font and
	/// the clip box current at this moment. dynamic_font_pos_recalc later fills the slot from this
	/// record.
	/// </summary>
	private void draw_dynamic_str_tex(int tno, float x, float y, float sx, float sy, Color col, int flg, CharacterInfo cinfo, int font_idx)
	{
		float u = 0.5f;
		float v;
		float w;
		float h;
		v = cinfo.vert.x;
		w = cinfo.vert.y;
		h = cinfo.width;
		float MB = 24f;
		x -= draw_pofs;
		y -= draw_pofs;
		h += draw_pofs;
		MB += draw_pofs;
		Rect rect = cinfo.uv;
		Rect rect2 = cinfo.vert;
		bool flipped = cinfo.flipped;
		x += rect2.x * sx;
		y -= rect2.y * sx;
		float r = x + rect2.width * sx;
		float b = y - rect2.height * sy;
		FontStrReqPos value = new FontStrReqPos();
		value.x = x;
		value.y = y;
		value.r = r;
		value.b = b;
		value.col = col;
		value.flg = flg;
		value.str = ((char)cinfo.index).ToString();
		value.cx = clip_x;
		value.cy = clip_y;
		value.cw = clip_w;
		value.ch = clip_h;
		value.font_idx = font_idx;
		font_str_req_dict.Add(req_cnt, value);
		++req_cnt;
	}
	
	/// <summary>
	/// Completes every reserved glyph slot and then empties the dictionary, so it must run after
	/// all text requests for the batch. When font_render_flg is 0, all glyphs are first requested
	/// into their font textures so that their atlas UVs are current. Glyphs the font cannot supply
	/// leave their slot unwritten.
	/// </summary>
	private void dynamic_font_pos_recalc()
	{
		int i;
		if (font_render_flg == 0) {
			foreach (FontStrReqPos fontRegPos in font_str_req_dict.Values) {
				tex_font_res[fontRegPos.font_idx].RequestCharactersInTexture(fontRegPos.str);
			}
		}
		
		foreach (int index in font_str_req_dict.Keys)
		{
			FontStrReqPos fontRegPos = font_str_req_dict[index];
			CharacterInfo characterInfo;
			if (tex_font_res[fontRegPos.font_idx].GetCharacterInfo(fontRegPos.str[0], out characterInfo))
			{
				Rect uv = characterInfo.uv;
				float NB = 0.5f;
				float x = 0;
				float y = 0;
				float r = 0;
				float b = 0;
				// Clips against the clip box saved at request time, keeping in x, y, r and b how
				// many pixels were cut from each side. Those amounts are then converted to UV
				// units to trim the glyph's atlas rectangle to match.
				if (fontRegPos.x < fontRegPos.cx) {
					x = fontRegPos.cx - fontRegPos.x;
					fontRegPos.x = fontRegPos.cx;
				}
				if (fontRegPos.y < fontRegPos.cy) {
					y = fontRegPos.cy - fontRegPos.y;
					fontRegPos.y = fontRegPos.cy;
				}
				if (fontRegPos.r > fontRegPos.cx + fontRegPos.cw) {
					r = fontRegPos.r - (fontRegPos.cx + fontRegPos.cw);
					fontRegPos.r = fontRegPos.cx + fontRegPos.cw;
				}
				if (fontRegPos.b > fontRegPos.cy + fontRegPos.ch) {
					b = fontRegPos.b - (fontRegPos.cy + fontRegPos.ch);
					fontRegPos.b = fontRegPos.cy + fontRegPos.ch;
				}
				// Font atlases sit in the texture table at index 198 plus the font index.
				int tno = 198 + fontRegPos.font_idx;
				req_tno[index] = tno;
				set_vert(req_vert[index], fontRegPos.x, fontRegPos.y, fontRegPos.r, fontRegPos.y, fontRegPos.r, fontRegPos.b + NB, fontRegPos.x, fontRegPos.b + NB);
				// For a glyph stored rotated in the atlas, u and v trade axes. Horizontal cuts are
				// divided by the texture height and vertical cuts by the width, and the corner UVs
				// are rotated to match.
				if (characterInfo.flipped)
				{
					NB /= tex_tbl[tno].width;
					if (x != 0) {
						x /= tex_tbl[tno].height;
					}
					if (y != 0) {
						y /= tex_tbl[tno].width;
					}
					if (r != 0) {
						r /= tex_tbl[tno].height;
					}
					if (b != 0) {
						b /= tex_tbl[tno].width;
					}
					req_uv[index][0] = new Vector2(uv.x + uv.width - y, uv.y - x);
					req_uv[index][1] = new Vector2(uv.x + uv.width - y, uv.y + uv.height + r);
					req_uv[index][2] = new Vector2(uv.x - NB + b, uv.y + uv.height + r);
					req_uv[index][3] = new Vector2(uv.x - NB + b, uv.y - x);
				}
				else
				{
					NB /= tex_tbl[tno].height;
					if (x != 0) {
						x /= tex_tbl[tno].width;
					}
					if (y != 0) {
						y /= tex_tbl[tno].height;
					}
					if (r != 0) {
						r /= tex_tbl[tno].width;
					}
					if (b != 0) {
						b /= tex_tbl[tno].height;
					}
					req_uv[index][0] = new Vector2(uv.x + x, uv.y + uv.height + y);
					req_uv[index][1] = new Vector2(uv.x + uv.width - r, uv.y + uv.height + y);
					req_uv[index][2] = new Vector2(uv.x + uv.width - r, uv.y + NB - b);
					req_uv[index][3] = new Vector2(uv.x + x, uv.y + NB - b);
				}
				for (i = 0; i < 4; ++i) {
					req_col[index][i] = fontRegPos.col;
				}
				req_vcnt[index] = 4;
				req_flg[index] = (fontRegPos.flg | 1);
			}
		}
		font_str_req_dict.Clear();
	}
	
	private void g3d_init()
	{
		return;
	}
   
	/// <summary>
	/// Sets up the layer's perspective camera. It draws at depth cam_layer and sees only objects on
	/// that layer. Its viewport rect is the pixel box divided by the main camera's pixel size,
	/// giving the 0..1 fractions Unity expects.
	/// </summary>
	private void g3d_camera_init(float x, float y, float w, float h, float near, float far)
	{
		gcam.camera.depth = cam_layer;
		gcam.camera.cullingMask = 1 << cam_layer;
		gcam.camera.rect = new Rect(x / camera.pixelWidth, y / camera.pixelHeight, w / camera.pixelWidth, h / camera.pixelHeight);
		gcam.camera.orthographic = false;
		gcam.camera.near = near;
		gcam.camera.far = far;
		gcam.camera.transform.position = new Vector3(0, 0, 0);
		gcam.camera.transform.rotation = new Quaternion(0, 0, 0, 0);
	}
	
	/// <summary>
	/// Must run before g3d_req and the 3D draw helpers, which rely on gcam. y is converted from a
	/// top-down box to Unity's bottom-up viewport: screen_height 480, y 0 and h 100 give 380. The
	/// box is then mapped through view_x, view_y and view_scale.
	/// </summary>
	private void g3d_req_init(float x, float y, float w, float h, float near, float far)
	{
		gcam = gcam_tbl[cam_layer];
		gobj2d = gobj2d_tbl[cam_layer];
		
		y = screen_height - (y + h);
		g3d_camera_init(view_x + x * view_scale, view_y + y * view_scale, w * view_scale, h * view_scale, near, far);
		gcam.SetActiveRecursively(true);
		gobj2d.SetActiveRecursively(true);
	}
	
	private void set_vert(Vector3[] vert, float x0, float y0, float z0, float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3)
	{
		vert[0] = new Vector3(x0, y0, z0);
		vert[1] = new Vector3(x1, y1, z1);
		vert[2] = new Vector3(x2, y2, z2);
		vert[3] = new Vector3(x3, y3, z3);
	}
	
	/// <summary>
	/// The 3D variants take world positions and do no clipping.
	/// </summary>
	private void fillRect(Vector3 ver0, Vector3 ver1, Vector3 ver2, Vector3 ver3, int flg, Color col0, Color col1, Color col2, Color col3)
	{
		set_vert(req_vert[req_cnt], ver0.x, ver0.y, ver0.z, ver1.x, ver1.y, ver1.z, ver2.x, ver2.y, ver2.z, ver3.x, ver3.y, ver3.z);

		req_col[req_cnt][0] = col0;
		req_col[req_cnt][1] = col1;
		req_col[req_cnt][2] = col2;
		req_col[req_cnt][3] = col3;
		req_vcnt[req_cnt] = 4;
		req_flg[req_cnt] = (flg | 0);
		++req_cnt;
	}
	
	private void fillTriangle(Vector3 ver0, Vector3 ver1, Vector3 ver2, int flg, Color col0, Color col1, Color col2)
	{
		set_vert(req_vert[req_cnt], ver0.x, ver0.y, ver0.z, ver1.x, ver1.y, ver1.z, ver2.x, ver2.y, ver2.z, 0, 0, 0);
		
		req_col[req_cnt][0] = col0;
		req_col[req_cnt][1] = col1;
		req_col[req_cnt][2] = col2;
		req_vcnt[req_cnt] = 3;
		req_flg[req_cnt] = (flg | 0);
		++req_cnt;
	}

	/// <summary>
	/// Draws a screen-constant-width line between two world points. Both ends are projected to
	/// screen pixels with y flipped, a rotated bar is built as in the 2D drawLine (length distance
	/// + 1), and each corner is projected back to world space. Corners 0 and 3 use the start
	/// point's depth and corners 1 and 2 the end point's. Colour blends from col0 at the start to
	/// col1 at the end.
	/// </summary>
	private void drawLine(Vector3 ver0, Vector3 ver1, Color col0, Color col1, float h)
	{
		ver0 = gcam.camera.WorldToViewportPoint(ver0);
		ver1 = gcam.camera.WorldToViewportPoint(ver1);
		float x0 = ver0.x * screen_width;
		float y0 = (1.0f - ver0.y) * screen_height;
		float x1 = ver1.x * screen_width;
		float y1 = (1.0f - ver1.y) * screen_height;

		x0 -= 0.5f;
		x1 -= 0.5f;
		y0 -= h / 2;
		y1 -= h / 2;
		
		float w = (float)Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)) + 1f;
		float r = x0 + w;
		float b = y0 + h;
		float roll = (float)(Math.Atan2((y0 - y1), x1 - x0) / 0.017453292519943295); 
		set_vert(req_vert[req_cnt], x0, y0, r, y0, r, b, x0, b);
		if (roll != 0) {
			roll_vert(req_vert[req_cnt], roll, x0 + 0.5f, y0 + h / 2f);
		}

		req_vert[req_cnt][0] = gcam.camera.ViewportToWorldPoint(new Vector3(req_vert[req_cnt][0].x / screen_width, 1.0f - req_vert[req_cnt][0].y / screen_height, ver0.z));
		req_vert[req_cnt][1] = gcam.camera.ViewportToWorldPoint(new Vector3(req_vert[req_cnt][1].x / screen_width, 1.0f - req_vert[req_cnt][1].y / screen_height, ver1.z));
		req_vert[req_cnt][2] = gcam.camera.ViewportToWorldPoint(new Vector3(req_vert[req_cnt][2].x / screen_width, 1.0f - req_vert[req_cnt][2].y / screen_height, ver1.z));
		req_vert[req_cnt][3] = gcam.camera.ViewportToWorldPoint(new Vector3(req_vert[req_cnt][3].x / screen_width, 1.0f - req_vert[req_cnt][3].y / screen_height, ver0.z));

		req_col[req_cnt][0] = req_col[req_cnt][3] = col0;
		req_col[req_cnt][1] = req_col[req_cnt][2] = col1;
		req_vcnt[req_cnt] = 4;
		req_flg[req_cnt] = 0;
		++req_cnt;
	}
	
	/// <summary>
	/// Moves the object and all its descendants onto cam_layer so that only that layer's camera
	/// renders them. It gives every material a render queue of g3d_req_cnt, which rises with each
	/// call, so later requests draw after earlier ones. Null objects are ignored and do not use up
	/// a queue number.
	/// </summary>
	private void g3d_req(GameObject gobj)
	{
		if (gobj != null) {
			int i;
			gobj.layer = cam_layer;
			Transform[] childs = gobj.GetComponentsInChildren<Transform>();
			for (i = 0; i < childs.Length; ++i) {
				childs[i].gameObject.layer = cam_layer;
			}
			Renderer[] renderers = gobj.GetComponentsInChildren<Renderer>();
			for (i = 0; i < renderers.Length; ++i) {
				for (int j = 0; j < renderers[i].materials.Length; ++j) {
					renderers[i].materials[j].renderQueue = g3d_req_cnt;
				}
			}
			++g3d_req_cnt;
		}
	}
	
	/// <summary>
	/// Moves the object tree to layer 20 and resets its materials to render queue 200, which takes
	/// it off every layer camera's culling mask.
	/// </summary>
	private void g3d_del_req(GameObject gobj)
	{
		if (gobj != null) {
			int i;
			gobj.layer = 20;
			Transform[] childs = gobj.GetComponentsInChildren<Transform>();
			for (i = 0; i < childs.Length; ++i) {
				childs[i].gameObject.layer = 20;
			}
			Renderer[] renderers = gobj.GetComponentsInChildren<Renderer>();
			for (i = 0; i < renderers.Length; ++i) {
				for (int j = 0; j < renderers[i].materials.Length; ++j) {
					renderers[i].materials[j].renderQueue = 200;
				}
			}
		}
	}
	
	private void g3d_col_set_chr(GameLib app, int chr_idx, float r, float g, float b, float a, int max_ofs)
	{
		g3d_col_set_chr_sub(app, chr_idx, r, g, b, a, max_ofs, -1);
	}
	
	/// <summary>
	/// Sets the colour of a battle character's model. Characters below btl_ply_max + max_ofs find
	/// their object index through scr_hensu[269 + chr_idx] and also colour the object 14 further on
	/// when it exists. Others use 8 + (chr_idx - btl_ply_max). An alpha of 0 moves the model down
	/// to y = -7. Going from stored alpha 0 back to a visible alpha puts it back on the ground, or
	/// at emy_pos_get for non-players.
	/// </summary>
	private void g3d_col_set_chr_sub(GameLib app, int chr_idx, float r, float g, float b, float a, int max_ofs, int hako_idx)
	{
		int cobj_idx;
		int cobj_idx2;
		float prev_alpha = a;
		
		if (chr_idx < app.btl_ply_max + max_ofs) {
			cobj_idx = app.scr_hensu[269 + chr_idx];
			g3d_col_set(cobj_idx, new Color(r, g, b, a));
			if (GSYS.cobj_data_obj[14 + app.scr_hensu[269 + chr_idx]] != null) {
				g3d_col_set(14 + app.scr_hensu[269 + chr_idx], new Color(r, g, b, a));
			}
		} else {
			cobj_idx = 8 + chr_idx - app.btl_ply_max;
			g3d_col_set(cobj_idx, new Color(r, g, b, a));
		}
		
		// The second object (36 or 44 onward) is only coloured when max_ofs is 0 and
		// shadow_use_flg is off. It is hidden when SYS_KEY_BUTTON_MOVE_END is set and the sign bit
		// is clear; otherwise it gets 70% of the alpha.
		if (max_ofs == 0
			&& app.shadow_use_flg == false)
		{
			if (chr_idx < app.btl_ply_max + max_ofs) {
				cobj_idx2 = 36 + app.scr_hensu[269 + chr_idx];
			} else {
				cobj_idx2 = 44 + chr_idx - app.btl_ply_max;
			}
			if ((app.btl_chr_flg2[chr_idx] & SYS_KEY_BUTTON_MOVE_END) != 0
				&& (app.btl_chr_flg2[chr_idx] & int.MinValue) == 0)
			{
				g3d_col_set(cobj_idx2, new Color(1f, 1f, 1f, 0));
			} else {
				g3d_col_set(cobj_idx2, new Color(1f, 1f, 1f, a * 0.7f));
			}
		}
		// The character five past the players takes its stored alpha and height from hako_idx
		// instead. It never updates btl_chr_alpha_now, and with hako_idx -1, as g3d_col_set_chr
		// passes, only its colour is changed.
		if (chr_idx - app.btl_ply_max != 5) {
			if (max_ofs == 0) {
				if (prev_alpha == 0f) {
					if (GSYS.cobj_data_obj[cobj_idx] != null) {
						Vector3 pos = GSYS.cobj_data_obj[cobj_idx].transform.position;
						pos.y = -7f;
						GSYS.cobj_data_obj[cobj_idx].transform.position = pos;
					}
				} else if (app.btl_chr_alpha_now[chr_idx] == 0f
						   && prev_alpha != 0f
						   && GSYS.cobj_data_obj[cobj_idx] != null)
				{
					Vector3 pos = GSYS.cobj_data_obj[cobj_idx].transform.position;
					if (chr_idx < app.btl_ply_max) {
						pos.y = 0;
					} else {
						pos.y = emy_pos_get(app, chr_idx, app.btl_chr_area[chr_idx] - 4, 1);
					}
					GSYS.cobj_data_obj[cobj_idx].transform.position = pos;
				}
				app.btl_chr_alpha_now[chr_idx] = prev_alpha;
			}
		} else if (hako_idx != -1 && max_ofs == 0) {
			if (prev_alpha == 0f) {
				if (GSYS.cobj_data_obj[cobj_idx] != null) {
					Vector3 pos = GSYS.cobj_data_obj[cobj_idx].transform.position;
					pos.y = -7f;
					GSYS.cobj_data_obj[cobj_idx].transform.position = pos;
				}
			} else if (app.btl_chr_alpha_now[hako_idx] == 0f
					   && prev_alpha != 0f
					   && GSYS.cobj_data_obj[cobj_idx] != null)
			{
				Vector3 pos = GSYS.cobj_data_obj[cobj_idx].transform.position;
				pos.y = emy_pos_get(app, hako_idx, app.btl_chr_area[hako_idx] - 4, 1);
				GSYS.cobj_data_obj[cobj_idx].transform.position = pos;
			}
		}
	}

	private void g3d_col_set(int gobj_idx, Color col)
	{
		g3d_col_set_sub(GSYS.cobj_data_obj[gobj_idx], col);
	}
}
