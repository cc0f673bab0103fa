// GSYS: the game's system object beside gameSystem. It holds the battle models (loaded by name from
// Resources), the resource-release requests, the pause guard around the purchase dialog, the
// tap-to-walk route search of the field, and the calls into the sign-in/achievement and web-view
// services (stubs/Services.cs).
// There is one: gameSystem's static field GSYS (gameSystem.GSYS); GSYS reaches the game through
// Glb.Wk.game_system. gameSystem's Update and OnApplicationPause call its own.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class gameSystem
{
	// システムオブジェクト
	public static GSYS GSYS = new GSYS();
}

public class GSYS
{
	//-------------------------------------------------
	//	バトルモデル
	//-------------------------------------------------
	// Model slots: 0-5 party, 8-13 enemies, 14-19 party parts (_n/_g), 27 (KEY_DIR_15),
	// 36-41 party shadows (KEY_DIR_24+), 44-49 enemy shadows (KEY_DIR_SC_UP..KEY_DIR_MOVE).
	public const int COBJ_MAX = 50;

	public GameObject[] cobj_data_obj = new GameObject[COBJ_MAX];	// 配置したモデル
	public GameObject[] gobj3d_tbl = new GameObject[COBJ_MAX];		// 読んだモデル(元)
	public string[] keep_read_fbx_name = new string[COBJ_MAX];		// 読んだ名前 "\0"=なし
	public string[] cobj_ply_motion_name = new string[COBJ_MAX];	// 最後のモーション名

	public bool game_btl_flg;			// 戦闘中
	public bool btl_release_tex_flg;	// 戦闘テクスチャ解放済み(btl_fbx_tex_resetで読み直す)
	public bool btl_release_tex_flg2;	// 敵テクスチャのみ読み直す
	public bool emy_tex_png_flg;		// 敵テクスチャ読込済み

	public int res_unload_req_flg;		// 1:次のUpdateで未使用リソース解放

	//-------------------------------------------------
	//	ポーズ (課金ダイアログ復帰待ち)
	//-------------------------------------------------
	public const int NEXT_PAUSE_WAIT = 2;	// 復帰後に待つフレーム
	public int next_pause_on;		// 1:アプリ停止中
	public int next_pause_wait;		// 復帰後の残りフレーム

	//-------------------------------------------------
	//	タップ移動ルート
	//-------------------------------------------------
	public const int CHIP = 60;			// マップチップの大きさ
	public const int ROUTE_WAIT = 8;	// 同じ行き先を探し直さないフレーム数 (ply_next_pos_set_waitと同じ)

	public int route_key_wait;			// >0 の間、同じ行き先は前の結果を使う

	int[] route_x = new int[0];			// 経路 (マップ座標、チップの左上)
	int[] route_y = new int[0];
	int route_cnt;
	int route_gx = -1, route_gy = -1;	// 行き先チップ
	int route_idx = -1;					// 行き先のキャラ番号など(next_map_posi_getのidx)
	int route_ret_x = -1, route_ret_y = -1;	// next_map_posi_getの返した値
	int old_x = -1, old_y = -1;			// 最後に立っていたマス目の位置

	gameSystem gs { get { return Glb.Wk.game_system; } }
	gameSystem.GameLib app { get { return Glb.Wk.game_system.gameLibWork; } }

	//=================================================
	//	毎フレーム (エンジンのUpdateにあたる)
	//=================================================
	public void Update()
	{
		if (res_unload_req_flg != 0) {
			Resources.UnloadUnusedAssets();
			res_unload_req_flg = 0;
		}
		if (next_pause_on == 0 && next_pause_wait > 0) {
			next_pause_wait--;
		}
	}

	// アプリ停止/復帰: 復帰後 NEXT_PAUSE_WAIT フレームは game_exec が課金ダイアログに触らない
	public void OnApplicationPause(bool pause)
	{
		if (pause) {
			next_pause_on = 1;
		} else {
			next_pause_on = 0;
			next_pause_wait = NEXT_PAUSE_WAIT;
		}
	}

	//=================================================
	//	モデル
	//=================================================
	// Loads the model "name" from Resources into slot no and places a copy of it. The same name
	// already in the slot is kept. A name with no model leaves the slot empty (null).
	public GameObject fbx_data_read(int no, string name)
	{
		if (cobj_data_obj[no] != null && keep_read_fbx_name[no] == name) {
			return cobj_data_obj[no];
		}
		if (cobj_data_obj[no] != null) {
			Object.Destroy(cobj_data_obj[no]);
			cobj_data_obj[no] = null;
		}
		GameObject res = Resources.Load(name) as GameObject;
		gobj3d_tbl[no] = res;
		if (res != null) {
			cobj_data_obj[no] = (GameObject)Object.Instantiate(res);
			cobj_data_obj[no].name = name;
		}
		keep_read_fbx_name[no] = name;
		return cobj_data_obj[no];
	}

	// Hangs model child under model parent: under the parent's node called name when it has one,
	// otherwise under the parent itself, at the node's origin.
	public void obj_parent_set(int parent, int child, string name)
	{
		if (cobj_data_obj[parent] == null || cobj_data_obj[child] == null) {
			return;
		}
		Transform p = cobj_data_obj[parent].transform.Find(name);
		if (p == null) {
			p = cobj_data_obj[parent].transform;
		}
		cobj_data_obj[child].transform.parent = p;
		cobj_data_obj[child].transform.localPosition = Vector3.zero;
	}

	// Puts texture tex_tbl[t_idx] on the materials of model obj_idx. flg != 0 covers the model's
	// child renderers too, 0 only its own. dblend SPR_BLEND_ADD makes them additive. reset_mode
	// != 0 gives each renderer fresh material copies first.
	public void set_material(int obj_idx, int t_idx, int dblend, int flg, int reset_mode)
	{
		GameObject obj = cobj_data_obj[obj_idx];
		if (obj == null) {
			return;
		}
		Texture2D tex = gs.tex_tbl[t_idx];
		Renderer[] rndr;
		if (flg != 0) {
			rndr = obj.GetComponentsInChildren<Renderer>();
		} else {
			Renderer r = obj.GetComponent<Renderer>();
			rndr = (r != null) ? new Renderer[] { r } : new Renderer[0];
		}
		for (int i = 0; i < rndr.Length; i++) {
			Material[] mats = rndr[i].materials;
			for (int j = 0; j < mats.Length; j++) {
				if (mats[j] == null) {
					mats[j] = new Material("Diffuse");
				} else if (reset_mode != 0) {
					mats[j] = new Material(mats[j]);
				}
				if (dblend == Glb.Def.SPR_BLEND_ADD) {
					mats[j].shader = Shader.Find("Particles/Additive");
				}
				mats[j].mainTexture = tex;
			}
			rndr[i].materials = mats;
		}
	}

	//=================================================
	//	タップ移動ルート
	//=================================================
	// The field hands in map positions in pixels (chips of 60). The route is a list of chip
	// positions from the player's chip to the goal chip; the field walks it one point at a time:
	// next_map_posi_get sets the goal, next_map_posi_ctrl gives the point after the one the player
	// stands on.

	// mode 0: forget the route. mode 1: also the waits and the last standing point (map change,
	// script, menu). mode 3: only ask. Returns 1 when a route was being walked.
	public int route_ctrl_init(int mode)
	{
		int ret = (route_cnt > 0) ? 1 : 0;
		if (mode != 3) {
			route_cnt = 0;
			route_gx = route_gy = -1;
			route_idx = -1;
			route_ret_x = route_ret_y = -1;
			if (mode == 1) {
				route_key_wait = 0;
				old_x = old_y = -1;
			}
		}
		return ret;
	}

	// Each field frame: counts down the wait, and when the next point of the route has a character
	// on it (one that walked in), looks for a way round it from the point the player stands on.
	public void route_ctrl_exec()
	{
		if (route_key_wait > 0) {
			route_key_wait--;
		}
		if (route_cnt < 2 || route_key_wait > 0) {
			return;
		}
		int px = app.gchr_x[app.plyIdx];
		int py = app.gchr_y[app.plyIdx];
		int k = route_find(px, py);
		if (k < 0 || k + 1 >= route_cnt - 1) {
			return;		// 行き先の手前まで来ている
		}
		if (!chr_on(route_x[k + 1] / CHIP, route_y[k + 1] / CHIP)) {
			return;
		}
		route_key_wait = ROUTE_WAIT;
		int[] rx, ry;
		if (route_search(px / CHIP, py / CHIP, route_gx, route_gy, route_idx, out rx, out ry) == 1) {
			route_x = rx;
			route_y = ry;
			route_cnt = rx.Length;
		}
	}

	// A tap at (tx,ty) (idx: what was tapped, as touch_pos_chg_key finds it: a character or box
	// number, 1000+ a warp, 9999 land under a vehicle, -1 nothing). Searches the route from the
	// player at (px,py) and returns its goal. A character, box or land is walked up to and then
	// faced. A goal that can't be reached gives the reachable chip nearest to it, negated (walked
	// to without the target mark; a chip in the left column can't be negated and comes back
	// plain). (-1,-1): no way to go.
	public Pnt.Point2D next_map_posi_get(int px, int py, int tx, int ty, int idx)
	{
		if (tx < 0 || ty < 0) {
			// 目標が無い(表示しない行き先のまま座標がずれた): その場で止める
			route_ctrl_init(0);
			return new Pnt.Point2D(((px + CHIP / 2) / CHIP) * CHIP, ((py + CHIP / 2) / CHIP) * CHIP);
		}
		int gx = tx / CHIP;
		int gy = ty / CHIP;
		// 同じ行き先はしばらく探し直さない
		if (route_key_wait > 0 && route_cnt > 0 && gx == route_gx && gy == route_gy && idx == route_idx
		 && route_on(px, py)) {
			return new Pnt.Point2D(route_ret_x, route_ret_y);
		}
		int[] rx, ry;
		int ret = route_search((px + CHIP / 2) / CHIP, (py + CHIP / 2) / CHIP, gx, gy, idx, out rx, out ry);
		route_key_wait = ROUTE_WAIT;
		if (ret == 0) {
			route_ctrl_init(0);
			return new Pnt.Point2D(-1, -1);
		}
		route_x = rx;
		route_y = ry;
		route_cnt = rx.Length;
		route_gx = gx;
		route_gy = gy;
		route_idx = idx;
		route_ret_x = rx[route_cnt - 1];
		route_ret_y = ry[route_cnt - 1];
		if (ret == 2 && route_ret_x > 0) {
			route_ret_x = -route_ret_x;
			route_ret_y = -route_ret_y;
		}
		return new Pnt.Point2D(route_ret_x, route_ret_y);
	}

	// The point to walk to next from (px,py): the one after the route point the player stands on,
	// or the end of the stretch the player is on, or (off the route) the one after the last
	// standing point, else the nearest route point. (-1,-1) at the goal (the route ends) or with
	// no route.
	public Pnt.Point2D next_map_posi_ctrl(int px, int py)
	{
		if (route_cnt == 0) {
			return new Pnt.Point2D(-1, -1);
		}
		int k = route_find(px, py);
		if (k >= 0) {
			if (k == route_cnt - 1) {
				route_ctrl_init(0);
				return new Pnt.Point2D(-1, -1);
			}
			return new Pnt.Point2D(route_x[k + 1], route_y[k + 1]);
		}
		for (k = 0; k < route_cnt - 1; k++) {
			if (between(px, route_x[k], route_x[k + 1]) && between(py, route_y[k], route_y[k + 1])) {
				return new Pnt.Point2D(route_x[k + 1], route_y[k + 1]);
			}
		}
		k = route_find(old_x, old_y);
		if (k >= 0 && k < route_cnt - 1) {
			return new Pnt.Point2D(route_x[k + 1], route_y[k + 1]);
		}
		int near = 0, near_len = int.MaxValue;
		for (k = 0; k < route_cnt; k++) {
			int len = Math.Abs(route_x[k] - px) + Math.Abs(route_y[k] - py);
			if (len < near_len) {
				near_len = len;
				near = k;
			}
		}
		return new Pnt.Point2D(route_x[near], route_y[near]);
	}

	// The player stands on a grid point; the field gives it in cells of 18.
	public void next_map_posi_set_old(int cx, int cy)
	{
		old_x = cx * 18;
		old_y = cy * 18;
	}

	// The player's position when a tap is taken.
	public void next_map_old_set(int px, int py)
	{
		old_x = px;
		old_y = py;
	}

	// Can the player at (x,y) go one chip in (dx,dy)? Looks at the map only (characters are left to
	// the move itself): every chip under the player's 60x60 square after the step must be
	// walkable and within one step of height with a stair. 1 yes, 0 no.
	public int easy_map_chk(int x, int y, int dx, int dy)
	{
		int nx = x + dx * CHIP;
		int ny = y + dy * CHIP;
		if (nx < 0 || ny < 0) {
			return 0;
		}
		int fx = (x + CHIP / 2) / CHIP;
		int fy = (y + CHIP / 2) / CHIP;
		for (int mx = nx / CHIP; mx <= (nx + CHIP - 1) / CHIP; mx++) {
			for (int my = ny / CHIP; my <= (ny + CHIP - 1) / CHIP; my++) {
				if (!step_ok(fx, fy, mx, my)) {
					return 0;
				}
			}
		}
		return 1;
	}

	//-------------------------------------------------
	// 幅優先探索: (sx,sy) から (gx,gy) へ。チップ単位。
	// 1: 行き先まで (キャラ・箱・陸は隣まで来てから行き先を最後に足す)
	// 2: 行き先へ行けないので一番近いチップまで
	// 0: 動けない
	//-------------------------------------------------
	int route_search(int sx, int sy, int gx, int gy, int idx, out int[] rx, out int[] ry)
	{
		rx = ry = null;
		int w = (int)app.map_size_x;
		int h = (int)app.map_size_y;
		if (sx < 0 || sy < 0 || sx >= w || sy >= h) {
			return 0;
		}
		int[] from = new int[w * h];
		for (int i = 0; i < from.Length; i++) {
			from[i] = -2;
		}
		int[] que = new int[w * h];
		int qh = 0, qt = 0;
		from[sx + sy * w] = -1;
		que[qt++] = sx + sy * w;
		// 触ったものの所へは隣まで行って向く
		bool face = (idx >= 0 && idx < 1000) || idx == 9999;
		bool goal_in = gx >= 0 && gy >= 0 && gx < w && gy < h;
		int end = -1;
		while (qh < qt) {
			int c = que[qh++];
			int cx = c % w, cy = c / w;
			if (cx == gx && cy == gy) {
				end = c;
				break;
			}
			for (int d = 0; d < 4; d++) {
				int nx = cx + ((d == 0) ? 1 : (d == 2) ? -1 : 0);
				int ny = cy + ((d == 3) ? 1 : (d == 1) ? -1 : 0);
				if (nx < 0 || ny < 0 || nx >= w || ny >= h || from[nx + ny * w] != -2) {
					continue;
				}
				if (nx == gx && ny == gy && face) {
					// 行き先は隣からの最後の一歩 (キャラが居る/歩けなくてもよい)
					end = c;
					from[nx + ny * w] = c;
					qh = qt;
					break;
				}
				if (!step_ok(cx, cy, nx, ny) || chr_on(nx, ny)) {
					continue;
				}
				from[nx + ny * w] = c;
				que[qt++] = nx + ny * w;
			}
		}
		int ret = 1;
		if (end >= 0 && face && !(end % w == gx && end / w == gy)) {
			end = gx + gy * w;		// 最後の一歩を含める
		}
		if (end < 0) {
			if (!goal_in) {
				return 0;
			}
			// 一番近い (同じなら道の短い) 行けるチップ
			int best_len = Math.Abs(sx - gx) + Math.Abs(sy - gy);
			for (int i = 0; i < qt; i++) {
				int len = Math.Abs(que[i] % w - gx) + Math.Abs(que[i] / w - gy);
				if (len < best_len) {
					best_len = len;
					end = que[i];
				}
			}
			if (end < 0) {
				return 0;
			}
			ret = 2;
		}
		List<int> path = new List<int>();
		for (int c = end; c != -1; c = from[c]) {
			path.Add(c);
		}
		path.Reverse();
		rx = new int[path.Count];
		ry = new int[path.Count];
		for (int i = 0; i < path.Count; i++) {
			rx[i] = (path[i] % w) * CHIP;
			ry[i] = (path[i] / w) * CHIP;
		}
		return ret;
	}

	// Can the player step from chip (fx,fy) onto chip (mx,my): inside the map, walkable for the
	// player (map_hit_get below atrWlk[1]), and the floor height the same, or one step with a
	// stair on either chip.
	bool step_ok(int fx, int fy, int mx, int my)
	{
		gameSystem.GameLib a = app;
		if (mx < 0 || my < 0 || mx >= a.map_size_x || my >= a.map_size_y) {
			return false;
		}
		int hit = gs.map_hit_get(a, a.plyIdx, mx, my);
		if (hit >= a.atrWlk[1]) {
			return false;
		}
		if (fx < 0 || fy < 0 || fx >= a.map_size_x || fy >= a.map_size_y) {
			return true;
		}
		int dh = (a.map_dat_height[mx][my] & 0x000F) - (a.map_dat_height[fx][fy] & 0x000F);
		if (dh == 0) {
			return true;
		}
		if (dh != 1 && dh != -1) {
			return false;
		}
		return gs.toti_kaidan_chk(a, hit) || gs.toti_kaidan_chk(a, gs.map_hit_get(a, a.plyIdx, fx, fy));
	}

	// A character (one the player can't walk through) stands on chip (mx,my).
	bool chr_on(int mx, int my)
	{
		return gs.chr_hit_chk(app, app.plyIdx, (short)(mx * CHIP + CHIP / 2), (short)(my * CHIP + CHIP / 2), 0) >= 0;
	}

	// Index of route point (x,y), -1 if none.
	int route_find(int x, int y)
	{
		for (int k = 0; k < route_cnt; k++) {
			if (route_x[k] == x && route_y[k] == y) {
				return k;
			}
		}
		return -1;
	}

	// (x,y) is a route point or on a stretch between two.
	bool route_on(int x, int y)
	{
		if (route_find(x, y) >= 0) {
			return true;
		}
		for (int k = 0; k < route_cnt - 1; k++) {
			if (between(x, route_x[k], route_x[k + 1]) && between(y, route_y[k], route_y[k + 1])) {
				return true;
			}
		}
		return false;
	}

	static bool between(int v, int a, int b)
	{
		return (a <= b) ? (a <= v && v <= b) : (b <= v && v <= a);
	}

	//=================================================
	//	サインイン・実績 (stubs/Services.cs)
	//=================================================
	public bool gpg_stat_chk()
	{
		return Services.Gpg.signed_in;
	}

	public void gpg_sign_in()
	{
		Services.Gpg.sign_in();
	}

	public void gpg_sign_out()
	{
		Services.Gpg.sign_out();
	}

	public void gpg_achievement_set(string id, float percent)
	{
		Services.Gpg.achievement_set(id, percent);
	}

	public void gpg_achievement_show()
	{
		Services.Gpg.achievement_show();
	}

	//=================================================
	//	WebView (stubs/Services.cs)
	//=================================================
	// Margins ml,mt,mr,md are device pixels from the screen edges (web_view_req).
	public void webViewReq(string url, int ml, int mt, int mr, int md)
	{
		Services.WebView.open(url, ml, mt, mr, md);
	}

	public void webViewExit()
	{
		Services.WebView.close();
	}

	public void webViewPageUp()
	{
		Services.WebView.page_up();
	}

	public void webViewPageDown()
	{
		Services.WebView.page_down();
	}
}
