/*
 * Keeps 2D draw requests, textures and pattern tables for the game's screens. Sprite calls go
 * through the SprReq wrappers, which turn percent or 0xRRGGBB values into a Color, into
 * spr_req_set. That step adds the doubling flags and the shared 2D offset, then either draws at
 * once through drawImage or queues the request in spr_req_buf until SprReqSort and SprReqTrans
 * flush it. Image loaders fill tex_tbl, shared_data.all_img, img_load_type and the app's
 * all_ptn/all_idx tables, which draw_ptn_sub2f later reads to resolve a pattern number into a
 * texture cut. The rest covers standing portraits, skill star counts and map side tables read into
 * app arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//*******************************************************************************
//* 描画・画像レイヤー
//*   スプライト要求 (SprReq*)、パターン描画 (draw_ptn_sub2*)、
//*   画像の読込と解放 (java_image_*, I*)、システム画像 (app_image_*)
//*******************************************************************************
public partial class gameSystem
{
	//---( 画面 )--------------------------------------------------------------------
	private int screen_width;		// 表示できる論理画面の幅 (set_screen_size)
	private int screen_height;
	/// <summary>
	/// Added to nothing in this file; menu_line_draw uses the negated screen_ofy so its line starts
	/// at the real top of the screen.
	/// </summary>
	private int screen_ofx;			// 960x640 を中央に置くためのずらし
	private int screen_ofy;
	private int disp_size_ofs;		// 横長画面で右寄せのキーをずらす量
	private int screen_rotate;
	private int disp_width;			// g2d_init の論理解像度
	private int disp_height;
	private float view_x;			// 論理画面が実画面に置かれる位置と倍率
	private float view_y;
	private float view_scale;
	private float draw_ofx;
	private float draw_ofy;
	private float pofs;				// テクスチャ切り出しの内側ずらし
	private float draw_pofs;
	private int draw_pos_bai_flg;	// 座標を２倍
	private int draw_cut_bai_flg;	// 切り出しを２倍

	//---( クリップ )----------------------------------------------------------------
	private int clip_x, clip_y, clip_w, clip_h;
	private bool clip_enable_flg;
	private int save_clip_idx;

	//---( 描画要求 )----------------------------------------------------------------
	private int req_cnt;
	private Color req_col2;
	/// <summary>
	/// Sized to match spr_req_buf and the per-submesh material arrays below, so one entry exists
	/// per possible request.
	/// </summary>
	private int[] req_mtl = new int[2000];		// 要求ごとのサブメッシュ番号
	private int g3d_req_cnt;
	private int cam_layer;
	private int end_cam_layer;
	private GameObject gcam;
	private GameObject gobj2d;

	//---( マテリアル )--------------------------------------------------------------
	private Dictionary<long, int> mtl_dict;
	private int mtl_idx;
	private Material[] mtl_tbl = new Material[1000];
	private int[] mtl_tcnt = new int[2000];		// サブメッシュごと (最大で要求数)
	private int[] mtl_flg = new int[2000];
	private int[] mtl_tno = new int[2000];
	private int[] mtl_s = new int[2000];

	//---( テクスチャ )--------------------------------------------------------------
	private string[] keep_read_tex_name = new string[200];
	private bool[] cobj_tex_del_flg = new bool[200];
	private bool[] cobj_data_del_flg = new bool[GSYS.COBJ_MAX];	// 配置したモデルごと

	//---( フォント )----------------------------------------------------------------
	private int font_size;
	private int font_render_flg;
	private Dictionary<int, FontStrReqPos> font_str_req_dict;
	private Dictionary<int, string> dynamic_font_tex_dict;
	private int tex_font_st;
	private int tex_font_ed;
	private bool bold_flg;
	private int bold_type;
	private int bold_col;

	//---( スプライト要求 )----------------------------------------------------------
	// 優先度つきの要求は SprReqSort / SprReqTrans まで溜めておく
	private class SPR_REQ {
		/// <summary>
		/// Index into tex_tbl; spr_req_draw skips the request if this is out of range or the slot
		/// is empty.
		/// </summary>
		public int tex;
		public float x, y;
		public int sx, sy, sw, sh;
		public int cx, cy;
		public float zx, zy;
		/// <summary>
		/// hanten is a snapshot of shared_data.sprite_hanten_flg taken when the request is made,
		/// because the shared flag is reset after each pattern draw.
		/// </summary>
		public int rot, pri, flg, hanten;
		public Color col;
	}
	/// <summary>
	/// Slots 0..1998 hold queued requests and slot 1999 is reused as scratch for every immediate
	/// (pri -1) request, so at most 1999 requests can be queued.
	/// </summary>
	private SPR_REQ[] spr_req_buf = new SPR_REQ[2000];

	/// <summary>
	/// System image idx n goes to texture number 80+n, so sys_02 lands in tex_tbl[82].
	/// </summary>
	private const int SYS_IMG_TEX_TOP = 80;		// システム画像のテクスチャ番号 80〜94
	private const int SYS_IMG_LOAD_MAX = 13;	// app_image_load で読む数 (13:通知 14:起動画面 は別)

	//===============================================================================
	// スプライト要求
	//   tex     : テクスチャ番号 (tex_tbl)
	//   sx〜sh  : 切り出し (sx が -1 なら全体)
	//   cx,cy   : 回転の中心 (切り出し内の座標)
	//   zx,zy   : 拡大率 (%)
	//   rot     : 回転角 (度)
	//   pri     : 描画優先度 (-1:すぐ描く それ以外:SprReqTrans まで溜める)
	//   flg     : 0x1000 加算 0x2000 減算
	//===============================================================================
	private void SprReq(int tex, int x, int y, int sx, int sy, int sw, int sh, int cx, int cy, int zx, int zy, int rot, int pri, int flg)
	{
		// Full size and full brightness: 100 percent scale, opacity and rgb.
		SprReqSub(tex, x, y, sx, sy, sw, sh, cx, cy, zx, zy, rot, pri, flg, 100, 100);
	}

	// alpha:不透明度(%) rgb:明るさ(%)
	private void SprReqSub(int tex, int x, int y, int sx, int sy, int sw, int sh, int cx, int cy, int zx, int zy, int rot, int pri, int flg, int alpha, int rgb)
	{
		// Percent is turned into a factor here, so zx 150 becomes 1.5.
		SprReqSubF(tex, x, y, sx, sy, sw, sh, cx, cy, zx / 100f, zy / 100f, rot, pri, flg, alpha, rgb);
	}

	// 拡大率を倍率 (1.0 = 等倍) で渡す版
	private void SprReqSubF(int tex, float x, float y, int sx, int sy, int sw, int sh, int cx, int cy, float zx, float zy, int rot, int pri, int flg, int alpha, int rgb)
	{
		// One brightness value is used for all three channels: rgb 50 and alpha 80 give Color(0.5,
		// 0.5, 0.5, 0.8).
		float c = rgb / 100f;
		spr_req_set(tex, x, y, sx, sy, sw, sh, cx, cy, zx, zy, rot, pri, flg, new Color(c, c, c, alpha / 100f));
	}

	// rgb に色 (0xRRGGBB) を渡す版
	private void SprReqSubRGB(int tex, int x, int y, int sx, int sy, int sw, int sh, int cx, int cy, float zx, float zy, int rot, int pri, int flg, int alpha, int rgb)
	{
		// Bytes are split out of 0xRRGGBB; 0x336699 gives r 0.2, g 0.4, b 0.6, and alpha stays a
		// percent, so 100 gives 1.0.
		Color col = new Color(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, alpha / 100f);
		spr_req_set(tex, x, y, sx, sy, sw, sh, cx, cy, zx, zy, rot, pri, flg, col);
	}

	private void spr_req_set(int tex, float x, float y, int sx, int sy, int sw, int sh, int cx, int cy, float zx, float zy, int rot, int pri, int flg, Color col)
	{
		// A negative texture number (for example an unloaded all_img entry of -1) is dropped
		// before any slot is used.
		if (tex < 0) return;

		// 座標は要求の時点で合成しておく
		if (draw_pos_bai_flg != 0) {
			// Example: x 10 with doubling on and sys_2d_ofs_x 5 is stored as 25, so the queued
			// value no longer depends on flags that change later.
			x *= 2;
			y *= 2;
		}
		// sx -1 marks "whole texture" and must stay -1, so the cut is doubled only for real cuts.
		if (sx != -1 && draw_cut_bai_flg != 0) {
			sx *= 2;
			sy *= 2;
			sw *= 2;
			sh *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;

		int n;
		if (pri == -1) {
			n = spr_req_buf.Length - 1;		// 最後の一枠は即描画の作業用
		} else {
			n = shared_data.spr_req_cnt;
			// A full queue drops the request silently; the check leaves the last slot free for
			// immediate draws.
			if (n >= spr_req_buf.Length - 1) return;
			shared_data.spr_req_cnt++;
		}
		// Slots are created on first use and then reused, so old field values are overwritten
		// rather than cleared.
		if (spr_req_buf[n] == null) spr_req_buf[n] = new SPR_REQ();
		SPR_REQ r = spr_req_buf[n];
		r.tex = tex;
		r.x = x;
		r.y = y;
		r.sx = sx;
		r.sy = sy;
		r.sw = sw;
		r.sh = sh;
		r.cx = cx;
		r.cy = cy;
		r.zx = zx;
		r.zy = zy;
		r.rot = rot;
		r.pri = pri;
		r.flg = flg;
		// 反転フラグは描画ごとに戻されるので、要求の時点の値を持っておく
		r.hanten = shared_data.sprite_hanten_flg;
		r.col = col;

		// Immediate requests draw straight from the scratch slot, so the next pri -1 request
		// overwrites it.
		if (pri == -1) spr_req_draw(r);
	}

	private void spr_req_draw(SPR_REQ r)
	{
		if (r.tex >= tex_tbl.Length || tex_tbl[r.tex] == null) return;
		Texture2D tex = tex_tbl[r.tex];

		int sx = r.sx, sy = r.sy, sw = r.sw, sh = r.sh;
		// The whole-texture marker is resolved against the texture's real size at draw time.
		if (sx == -1) {
			sx = 0;
			sy = 0;
			sw = tex.width;
			sh = tex.height;
		}
		int flg = 0;
		// Additive wins when both 0x1000 and 0x2000 are set, because it is tested first.
		if ((r.flg & 0x1000) != 0) {
			flg = 0x10;		// 加算 (blend_tbl[1])
		} else if ((r.flg & 0x2000) != 0) {
			flg = 0x20;		// 減算 (blend_tbl[2])
		}
		// The same color goes to all four corners, so sprites drawn here are never
		// gradient-shaded.
		drawImage(r.tex, r.x, r.y, sx, sy, sw, sh, r.zx, r.zy, r.rot, r.cx, r.cy, r.col, r.col, r.col, r.col, flg, r.hanten);
	}

	// 溜めたスプライトを優先度の小さい順に並べる (同じ優先度は要求順)
	private void SprReqSort(int st, int cnt)
	{
		int i, j;
		// Insertion sort over spr_req_buf[st..st+cnt). The strict > keeps equal priorities in
		// request order, so pri 3,1,3,0 becomes 0,1,3,3 with the two 3s unchanged in order.
		for (i = st + 1; i < st + cnt; i++) {
			SPR_REQ w = spr_req_buf[i];
			for (j = i - 1; j >= st && spr_req_buf[j].pri > w.pri; j--) {
				// Only references are moved, so the SPR_REQ objects change slots but are not
				// copied.
				spr_req_buf[j + 1] = spr_req_buf[j];
			}
			spr_req_buf[j + 1] = w;
		}
	}

	// 溜めたスプライトを描画に送り、溜めを st まで戻す
	// mode 0 : 座標は合成済み (マップの下層は呼び側で切り出し済みなのでクリップしない)
	private void SprReqTrans(int st, int cnt, int mode)
	{
		// Clipping is turned off only for the length of the flush and restored afterwards, so
		// caller state is kept.
		bool clip_save = clip_enable_flg;
		if (mode == 0) clip_enable_flg = false;
		for (int i = st; i < st + cnt; i++) {
			spr_req_draw(spr_req_buf[i]);
		}
		clip_enable_flg = clip_save;
		// Resetting the count to st lets a caller flush only the requests queued after st and keep
		// the ones below it.
		shared_data.spr_req_cnt = st;
	}

	// マップチップ書き込みに使う画像の指定 (bit15 はマップチップの印)
	private void spr_req_font_set(int no)
	{
		// drawAtPointMapBuff_Write_id sets bit 15 before calling here, so the stored value is
		// always the plain texture index.
		shared_data.map_write_texture = no & 0x7fff;
	}

	// テクスチャ切り出しの内側ずらし (マップチップの継ぎ目対策に 0.5)
	private void set_tex_pofs(float ofs)
	{
		// Only forwards to set_pofs; the value is the inward shift applied to texture cuts.
		set_pofs(ofs);
	}

	//===============================================================================
	// パターン描画
	//   scalex,scaley : 拡大率 (%)
	//   flg           : 0x1000 加算 0x2000 減算
	//   alpha         : 不透明度 (%)   rgb_alpha : 明るさ (%)
	//   cut_x〜cut_h  : 切り出しの補正 (パターンの x,y,w,h に足す)
	//   rot           : 回転角 (度, パターンの中心で回す)
	//   hanten        : 左右反転
	//===============================================================================
	private void draw_ptn_sub2(GameLib app, int ptn, int x, int y, int scalex, int scaley, int flg, int alpha, int rgb_alpha, int cut_x, int cut_y, int cut_w, int cut_h, int rot, int hanten)
	{
		// Percent scale becomes a factor here, so scalex 200 becomes 2.0.
		draw_ptn_sub2f(app, ptn, x, y, scalex / 100f, scaley / 100f, flg, alpha, rgb_alpha, cut_x, cut_y, cut_w, cut_h, rot, hanten);
	}

	// 座標と倍率 (1.0 = 等倍) を float で渡す版
	private void draw_ptn_sub2f(GameLib app, int ptn, float x, float y, float scalex, float scaley, int flg, int alpha, int rgb_alpha, int cut_x, int cut_y, int cut_w, int cut_h, int rot, int hanten)
	{
		// all_idx maps a pattern number to its image number, as filled in by ptn_tbl_set;
		// img_type_tbl then picks the 2D sprite path (1) or the 3D path (2).
		int img = app.all_idx[ptn];

		if (app.img_type_tbl[img] == 1) {
			// all_ptn holds four entries per pattern: x, y, w, h.
			int idx = ptn * 4;
			int sw = 0;
			int cx, cy, w, h;

			// trans_mode の回転と反転は draw_ptn_sub と同じ
			switch (app.trans_mode) {
			default:
			case 0: sw = 0; break;
			// Modes 4 to 7 set the flip flag and then take the angle of mode n-4, so mode 5 flips
			// and turns 90 degrees.
			case 5: shared_data.sprite_hanten_flg = 1; goto case 1;
			case 1: sw = 90; break;
			case 6: shared_data.sprite_hanten_flg = 1; goto case 2;
			case 2: sw = 180; break;
			case 7: shared_data.sprite_hanten_flg = 1; goto case 3;
			case 3: sw = 270; break;
			case 4: shared_data.sprite_hanten_flg = 1; break;
			}
			if (hanten != 0) {
				shared_data.sprite_hanten_flg = 1;
			}
			// The trans_mode angle and the caller's rot add up; trans_mode 3 with rot 90 gives
			// 360, which is still nonzero and so still rotates about the center.
			sw += rot;

			// Only the low 16 bits of width and height are used, then the caller's cut correction
			// is added.
			w = (app.all_ptn[idx + 2] & 0xffff) + cut_w;
			h = (app.all_ptn[idx + 3] & 0xffff) + cut_h;
			cx = cy = 0;
			// The center stays at 0,0 when there is no rotation; otherwise it is the middle of the
			// cut, so a 64x32 cut turns about 32,16.
			if (sw != 0) {
				cx = w / 2;
				cy = h / 2;
			}

			// pri -1 draws at once, so the flip flag is already copied into the request before the
			// reset below.
			SprReqSubF(shared_data.all_img[img], x, y, app.all_ptn[idx + 0] + cut_x, app.all_ptn[idx + 1] + cut_y, w, h, cx, cy, scalex, scaley, sw, -1, flg, alpha, rgb_alpha);

			// The flag is cleared so later draws are not mirrored by accident.
			shared_data.sprite_hanten_flg = 0;
		} else if (app.img_type_tbl[img] == 2) {
			// The 3D path takes integer coordinates and percent scale, so 1.5 is passed as 150 and
			// fractional positions are truncated.
			drawTex3D_img(app, img, ptn, (int)x, (int)y, 0, 0, (int)(scalex * 100));
		}
	}

	//===============================================================================
	// 画像番号 (all_img) で描く
	//===============================================================================
	private void IdrawImageNumCut(int idx, int x, int y, int sx, int sy, int sw, int sh)
	{
		int no = shared_data.all_img[idx];

		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		// Unlike spr_req_set, there is no -1 whole-texture check here; the cut is always doubled
		// when the flag is on.
		if (draw_cut_bai_flg != 0) {
			sx *= 2;
			sy *= 2;
			sw *= 2;
			sh *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		if (no != -1 && tex_tbl[no] != null) {
			Color dR = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			// Drawn unscaled, unrotated, opaque white, with no blend mode and the current shared
			// flip flag.
			drawImage(no, x, y, sx, sy, sw, sh, 1.0f, 1.0f, 0.0f, 0, 0, dR, dR, dR, dR, 0, shared_data.sprite_hanten_flg);
		}
	}

	private int Iget_image_width(int no)
	{
		return tex_getWidth(no);
	}

	private int Iget_image_height(int no)
	{
		return tex_getHeight(no);
	}

	// 画像番号の画像を捨てる (読み方で捨て方が違う)
	private void Iimage_free(int idx)
	{
		// all_img holds the texture number for each image slot, or -1 when nothing is loaded.
		int no = shared_data.all_img[idx];
		if (no != -1) {
			// img_load_type 2 is set by the PNG loader and 1 by the file and buffer loaders, so
			// each texture is freed the way it was made.
			if (img_load_type[idx] == 2) {
				deleteTexture2(no);		// Resources から読んだもの
			} else {
				deleteTexture(no);		// ファイルから作ったもの
			}
			shared_data.all_img[idx] = -1;
		}
		// The load type is cleared even when no image was present, so a stale type cannot be used
		// on the next load.
		img_load_type[idx] = 0;
	}

	//===============================================================================
	// 画像の読込
	//   画像番号 imgIdx の画像はテクスチャ番号 imgIdx に置く (all_img[imgIdx] = imgIdx)
	//   ptnTbl : パターン表 (x,y,w,h の並び)。all_ptn の ptnIdx 番から登録する
	//   pal    : パレット番号 (PNG では差し替えない)
	//   type   : テクスチャの種類 (0:点 それ以外:線形)
	//===============================================================================
	private void java_image_ptn_set_file_png(GameLib app, string name, int imgIdx, short[] ptnTbl, int ptnIdx, int pal, int type)
	{
		// Any old image in this slot is freed first, so a failed load leaves the slot empty with
		// all_img -1.
		Iimage_free(imgIdx);
		makeTexture_png(imgIdx, name, type);
		if (tex_tbl[imgIdx] != null) {
			shared_data.all_img[imgIdx] = imgIdx;
			img_load_type[imgIdx] = 2;
		}
		// The pattern table is registered even if the texture failed, so those patterns point to
		// an image slot that has no texture.
		ptn_tbl_set(app, imgIdx, ptnTbl, ptnIdx, 0, -1);
	}

	// ファイル (sysFile) から読む版
	private void java_image_ptn_set_file(GameLib app, string name, int imgIdx, short[] ptnTbl, int ptnIdx, int pal, int type)
	{
		int size;

		Iimage_free(imgIdx);
		byte[] buff = sysFile.fread_buff(name, out size);
		// A texture is recorded only if the file has bytes and makeTexture did not return -1.
		if (size > 0 && makeTexture(imgIdx, buff, type) != -1) {
			tex_tbl[imgIdx].name = name;
			shared_data.all_img[imgIdx] = imgIdx;
			img_load_type[imgIdx] = 1;
		}
		ptn_tbl_set(app, imgIdx, ptnTbl, ptnIdx, 0, -1);
	}

	// 共有部画像 set_<name> から、パターン表の st 番から num 個を登録 (st -1:先頭から num 0:全部)
	private void java_image_ptn_set_sub(GameLib app, int name, int imgIdx, short[] ptnTbl, int ptnIdx, int num, int pal, int st, int type)
	{
		// The image is loaded with no table (ptnIdx -1 makes ptn_tbl_set return at once); name 7
		// reads set_007.
		java_image_ptn_set_file(app, string.Format("set_{0:D3}", name), imgIdx, null, -1, pal, type);
		if (st < 0) st = 0;
		// num 0 or less becomes -1, which ptn_tbl_set treats as "every entry from st".
		if (num <= 0) num = -1;
		ptn_tbl_set(app, imgIdx, ptnTbl, ptnIdx, st, num);
	}

	private void ptn_tbl_set(GameLib app, int imgIdx, short[] ptnTbl, int ptnIdx, int st, int num)
	{
		int i, n;

		if (ptnTbl == null || ptnIdx < 0) return;
		// Entries available from st: a 40-short table holds 10 entries, so st 3 leaves 7, and num
		// 5 then caps it at 5.
		n = ptnTbl.Length / 4 - st;
		if (num >= 0 && num < n) n = num;
		for (i = 0; i < n; i++) {
			app.all_ptn[(ptnIdx + i) * 4 + 0] = ptnTbl[(st + i) * 4 + 0];
			app.all_ptn[(ptnIdx + i) * 4 + 1] = ptnTbl[(st + i) * 4 + 1];
			app.all_ptn[(ptnIdx + i) * 4 + 2] = ptnTbl[(st + i) * 4 + 2];
			app.all_ptn[(ptnIdx + i) * 4 + 3] = ptnTbl[(st + i) * 4 + 3];
			// Each pattern remembers its image number, which draw_ptn_sub2f reads back through
			// all_idx.
			app.all_idx[ptnIdx + i] = (short)imgIdx;
		}
	}

	// 読込済みのデータ (buf の size バイト) から画像を作る。画像番号を返す (失敗 -1)
	private int java_image_set(sbyte[] buf, int imgIdx, int size)
	{
		byte[] data = new byte[size];

		// BlockCopy copies the raw bits, so sbyte -1 becomes byte 255.
		Buffer.BlockCopy(buf, 0, data, 0, size);
		Iimage_free(imgIdx);
		// Texture type 1 is fixed here, so buffer images always use linear filtering.
		if (makeTexture(imgIdx, data, 1) == -1) {
			return -1;
		}
		shared_data.all_img[imgIdx] = imgIdx;
		img_load_type[imgIdx] = 1;
		return imgIdx;
	}

	//===============================================================================
	// システム画像 (sys_tex_font)
	//   0,1:メニューボタン 2:アナログキー台 3〜10:アナログキー方向 11:サインイン
	//   12:実績 13:通知アイコン 14:起動画面
	//===============================================================================
	private void image_set_tbl(int idx)
	{
		int no = SYS_IMG_TEX_TOP + idx;

		// idx 2 reads sys_02 into texture 82; a missing image is marked -1 so callers can test for
		// it.
		makeTexture_png(no, string.Format("sys_{0:D2}", idx), 1);
		if (tex_tbl[no] != null) {
			shared_data.sys_tex_font[idx] = no;
		} else {
			shared_data.sys_tex_font[idx] = -1;
		}
	}

	private void app_image_load()
	{
		// Only entries 0..12 are loaded here; 13 and 14 stay unset by this loop.
		for (int i = 0; i < SYS_IMG_LOAD_MAX; i++) {
			image_set_tbl(i);
		}
	}

	private void app_image_delate(GameLib app)
	{
		for (int i = 0; i < SYS_IMG_LOAD_MAX; i++) {
			if (shared_data.sys_tex_font[i] != -1) {
				// deleteTexture2 matches how makeTexture_png created these textures, the same
				// pairing Iimage_free uses for type 2.
				deleteTexture2(shared_data.sys_tex_font[i]);
				shared_data.sys_tex_font[i] = -1;
			}
		}
	}

	// ダウンロード済みのデータ (data%02d.<拡張子>, md5 一致) があればそのパス、無ければ null
	private string get_data_bundle_name(string name)
	{
		string path;
		// storage_mode 1 picks sdcard_path, any other value picks mem_path.
		if (storage_mode == 1) {
			path = sdcard_path;
		} else {
			path = mem_path;
		}
		for (int i = 0; i < data_download_max; i++) {
			int no = data_download_tbl[i];
			// For download number 3 this checks data03.<ext> against the hash in data03_hs.bin;
			// the first match in data_download_tbl order is returned.
			string fname = path + string.Format("data{0:D2}.{1}", no, download_file_ext_tbl[no]);
			string fname_hs = path + string.Format("data{0:D2}_hs.bin", no);
			if (chk_md5(fname, fname_hs)) {
				return fname;
			}
		}
		return null;
	}

	//===============================================================================
	// 図形
	//===============================================================================
	private void _drawRect(int x, int y, int w, int h)
	{
		// Unlike spr_req_set, the doubling flag here also doubles width and height.
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
			w *= 2;
			h *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		drawRect(x, y, w, h);
	}

	// 角丸の枠 (fillRoundRectPoly の線版)。rw,rh は角の大きさ
	private void drawRoundRectPoly(int w, int h, int rw, int rh, int x, int y, int z, int color, int flg)
	{
		// Corners are clamped to the box size. Example: w 100, h 40, rw rh 20 gives a 10-pixel
		// radius, so the top edge runs from x+10 to x+90.
		if (rw > w) rw = w;
		if (rh > h) rh = h;
		int ax = rw / 2;
		int ay = rh / 2;
		drawLinePoly(x + ax, y, x + w - ax, y, z, color, flg);
		drawLinePoly(x + ax, y + h - 1, x + w - ax, y + h - 1, z, color, flg);
		drawLinePoly(x, y + ay, x, y + h - ay, z, color, flg);
		drawLinePoly(x + w - 1, y + ay, x + w - 1, y + h - ay, z, color, flg);
		// The arcs cover 180-269 top-left, 270-359 top-right, 0-89 bottom-right and 90-179
		// bottom-left; the bottom and right use h-1 and w-1 to match the edge lines.
		drawCirclePoly(ax, ay, x + ax, y + ay, z, color, 180, 269, flg);
		drawCirclePoly(ax, ay, x + w - ax, y + ay, z, color, 270, 359, flg);
		drawCirclePoly(ax, ay, x + w - ax, y + h - ay - 1, z, color, 0, 89, flg);
		drawCirclePoly(ax, ay, x + ax, y + h - ay - 1, z, color, 90, 179, flg);
	}

	// マップチップ (id 指定) の書き込み
	private void drawAtPointMapBuff_Write_id(int tex_idx, int x, int y, int wx, int wy, int szx, int szy, int mode)
	{
		// Bit 15 is set here and masked off again in spr_req_font_set.
		spr_req_font_set(tex_idx | 0x8000);
		drawAtPointMapBuff_Write(tex_idx, x, y, wx, wy, szx, szy, mode);
	}

	private double toRadians(double angdeg)
	{
		// Degrees to radians: 90 gives pi/2.
		return angdeg / 180.0 * Math.PI;
	}

	// メニュー枠線 (左のメニュー列と右の画面の境の縦線)。alpha は %
	private void menu_line_draw(GameLib app, int x, int alpha)
	{
		// ARGB word: alpha 50 gives 127<<24 | 0xffffff; at 100 the top byte is 255, which makes
		// the int negative but keeps the bit pattern.
		int col = ((alpha * 255 / 100) << 24) | 0xffffff;
		// The line is 2 pixels wide, centered on x, and spans the full screen height from the top
		// of the real screen.
		fillRectRGB(x - 1, -screen_ofy, 2, screen_height, col, 0, 1);
	}

	//===============================================================================
	// 文字列の桁
	//===============================================================================
	// 数値を keta 桁 (右寄せ) の文字列に
	private string NumKeta(GameLib app, int num, int keta)
	{
		string str = num.ToString();
		// Pads on the left only and never cuts; 42 at width 5 gives three spaces then 42, and a
		// minus sign counts as one character.
		while (str.Length < keta) {
			str = " " + str;
		}
		return str;
	}

	// 文字列を keta 文字 (左寄せ) に
	private string StrKeta(GameLib app, string str, int keta)
	{
		// null becomes a string of keta spaces; longer strings are returned unchanged.
		if (str == null) str = string.Empty;
		while (str.Length < keta) {
			str = str + " ";
		}
		return str;
	}

	//===============================================================================
	// 立ち絵 (会話の人物表示)
	//   番号 num : 十の位がキャラ (st_bup の 0〜3)、0 で消す
	//   枠 slot  : 0〜2、3 は全部の枠を消してから中央に置く
	//===============================================================================
	private void bup_init(GameLib app)
	{
		for (int a = 0; a < 3; a++) {
			app.bupNum[a] = 0;
			// bupOldNum starts at -1, distinct from every num bup_set stores, including 0.
			app.bupOldNum[a] = -1;
			app.bupChr[a] = 0;
			app.bupImg[a] = 0;
			app.bupPosX[a] = 0;
			app.bupPosY[a] = 0;
		}
		app.face_type = 0;
		app.mouth_type = 0;
		app.bup_active_num = -1;
	}

	private void bup_set(GameLib app, int num, int slot)
	{
		int[] pos_x = { 200, 480, 760 };	// 枠の中心

		if (slot >= 3) {
			for (int a = 0; a < 3; a++) {
				app.bupNum[a] = 0;
				app.bupOldNum[a] = -1;
			}
			// Slot 3 or above clears every slot's number and then places the figure in the middle
			// slot (x 480).
			slot = 1;
		}
		app.bupOldNum[slot] = num;
		if (num == 0) {
			// Clearing only sets bupNum; the character, image and position of that slot are kept.
			app.bupNum[slot] = 0;
		} else {
			// num 23 gives chr 2 and pattern 440 + 22 = 462; the figure is centered on the slot's
			// x and its bottom edge sits at y 460.
			int chr = num / 10;
			int ptn = 440 + chr * 11;		// st_bup のからだ
			app.bupChr[slot] = chr;
			app.bupImg[slot] = chr;
			app.bupNum[slot] = ptn;
			app.bupPosX[slot] = pos_x[slot] - get_ptn_width(app, ptn) / 2;
			app.bupPosY[slot] = 460 - get_ptn_height(app, ptn);	// 足元をメッセージ窓の上に
		}
		app.cptDrw |= 0x0201;
	}

	//===============================================================================
	// スキルの星の数 (半星単位、最大 10)
	//   kind 0,1 : 威力 [7] (25% で半星ひとつ)   kind 2 : 付加効果の量 [11]
	//===============================================================================
	private int skl_star_num_get(GameLib app, int idx, int kind)
	{
		int n;
		if (kind == 2) {
			n = skill_data_tbl[idx][11];
		} else {
			// Rounds up in steps of 25: power 60 gives (60+24)/25 = 3 half stars, 0 gives 0, and
			// negative values truncate toward zero and are clamped to 0.
			n = (skill_data_tbl[idx][7] + 24) / 25;
		}
		if (n < 0) n = 0;
		// Both kinds are clamped to 0..10, so a raw kind 2 value of 15 shows as 10.
		if (n > 10) n = 10;
		return n;
	}

	//===============================================================================
	// マップの付加データ
	//   type 4 : 敵出現 (u8 w, u8 h, w*h の sbyte: -1 出現なし、他は出現グループ)
	//   type 1 : 上乗せチップ (u8 w, u8 h, w*h の sbyte: -1 なし、続いて w*h の u16 当たり)
	//===============================================================================
	private void map_emy_tbl_get(GameLib app, int map_no, int pla_no)
	{
		int x, y, w, h, siz;
		int map_idx = gctrl_map_idx_get(app, map_no, pla_no);

		// Every cell is reset to -1 and the flag to 0 before reading, so a map with no data leaves
		// no enemy groups from the previous map.
		for (x = 0; x < app.map_emy_data.Length; x++) {
			for (y = 0; y < app.map_emy_data[x].Length; y++) {
				app.map_emy_data[x][y] = -1;
			}
		}
		app.map_emy_flg = 0;

		siz = map_data_read(app, 4, map_idx, app.any_buff);
		// ファイルの無いマップは 1 が返る (出現なし)
		if (siz > 2) {
			// Width and height are unsigned bytes; cells are stored row by row in the file but
			// indexed [x][y] here.
			w = app.any_buff[0] & 0xff;
			h = app.any_buff[1] & 0xff;
			for (y = 0; y < h; y++) {
				for (x = 0; x < w; x++) {
					app.map_emy_data[x][y] = app.any_buff[2 + y * w + x];
				}
			}
			app.map_emy_flg = 1;
		}
	}

	private void map_ex_ptn_tbl_get(GameLib app, int map_no, int pla_no)
	{
		int x, y, w, h, siz, ofs;
		int map_idx = gctrl_map_idx_get(app, map_no, pla_no);

		// Chips and hit values are reset on every call, so a map without this data keeps none from
		// the previous map.
		for (x = 0; x < app.map_ex_data.Length; x++) {
			for (y = 0; y < app.map_ex_data[x].Length; y++) {
				app.map_ex_data[x][y] = -1;
				app.map_ex_data_hit[x][y] = 0;
			}
		}

		siz = map_data_read(app, 1, map_idx, app.any_buff);
		if (siz > 2) {
			w = app.any_buff[0] & 0xff;
			h = app.any_buff[1] & 0xff;
			ofs = 2;
			for (y = 0; y < h; y++) {
				for (x = 0; x < w; x++) {
					// First block: w*h signed chip numbers, row by row.
					app.map_ex_data[x][y] = app.any_buff[ofs];
					ofs++;
				}
			}
			for (y = 0; y < h; y++) {
				for (x = 0; x < w; x++) {
					// Second block: little-endian u16 per cell, so bytes 0x34 0x12 give 0x1234;
					// values above 0x7fff become negative shorts.
					app.map_ex_data_hit[x][y] = (short)((app.any_buff[ofs] & 0xff) | ((app.any_buff[ofs + 1] & 0xff) << 8));
					ofs += 2;
				}
			}
		}
	}

	//-------------------------------------------------
	// 色 (-1 なら今の色のまま) と寄せ (1:中央) を付けた文字描画 (iCade 設定画面)
	private void drawString(string str, int x, int y, int col, int flg)
	{
		if (col != -1) {
			// The color is changed only when one is given, so a -1 draw keeps whatever color an
			// earlier call set on gameLibWork.
			__setColor(gameLibWork, col);
		}
		j_drawString(gameLibWork, str, x, y, flg);
	}
}
