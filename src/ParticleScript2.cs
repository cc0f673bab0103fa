// ParticleScript2: the particle component on the scene object "Particle2" (battle effects,
// gameSystem.efe_particle_set_sub; the game's Start also keeps it as Glb.Wk.touch_particle, the
// touch sparkle). A particle is an object loaded by name from Resources (an empty object when there is
// none) placed where asked. A named one stays until the game destroys it (it finds it again by
// name); an unnamed one goes when its time is up.
using System.Collections.Generic;
using UnityEngine;

public class ParticleScript2 : MonoBehaviour
{
	public const float PAR_LIFE = 1.0f;		// 名前の無いパーティクルの寿命 (秒)
	public const string TOUCH_PAR = "efe/touch";	// タッチのパーティクル

	// 出ているパーティクル
	public class par_wk
	{
		public GameObject obj;
		public float end_time;		// 消える時刻 (<0:ゲームが消す)
		public float z_vec;			// 奥行きの向き (味方側 1、敵側 -1)
		public Vector3 tag, tag2;	// 発動位置・目標位置
		public int mode;			// 対象キャラ (1～, 0:なし)
		public bool se_flg;			// 効果音を鳴らす
		public float se_vol;		// 効果音の音量 0～1
		public bool efe_flg;		// 戦闘エフェクト (終わるとゲームの req_efe_idx を減らす)
	}
	public List<par_wk> par_list = new List<par_wk>();

	// タッチした画面位置 (x,y) にパーティクル
	public void make_particle(float x, float y)
	{
		par_sweep();
		par_wk p = par_make(TOUCH_PAR, "");
		p.obj.transform.position = new Vector3(x, y, 0);
	}

	// エフェクト name を (x,y,z) に大きさ (sx,sy,sz)、向き rot_y で出す。
	// par_name があればその名前で残る。
	public void make_particle2(string name, float x, float y, float z, float sx, float sy, float sz, float rot_y, float z_vec,
	                           Vector3 tag, Vector3 tag2, float vol, string par_name, int mode, bool mo_flg)
	{
		par_sweep();
		par_wk p = par_make(name, par_name);
		p.obj.transform.position = new Vector3(x, y, z);
		p.obj.transform.localScale = new Vector3(sx, sy, sz);
		p.obj.transform.rotation = Quaternion.Euler(0, rot_y, 0);
		p.z_vec = z_vec;
		p.tag = tag;
		p.tag2 = tag2;
		p.mode = mode;
		p.se_flg = mo_flg;
		p.se_vol = vol;
		p.efe_flg = true;
	}

	// 毎フレーム: 終わったパーティクルを外す
	void Update()
	{
		par_sweep();
	}

	par_wk par_make(string name, string par_name)
	{
		par_wk p = new par_wk();
		GameObject res = Resources.Load(name) as GameObject;
		if (res != null) {
			p.obj = (GameObject)Object.Instantiate(res);
		} else {
			p.obj = new GameObject();
		}
		if (par_name != null && par_name.Length > 0) {
			p.obj.name = par_name;
			p.end_time = -1;
		} else {
			p.obj.name = name;
			p.end_time = Time.time + PAR_LIFE;
		}
		par_list.Add(p);
		return p;
	}

	// 寿命の来たもの・ゲームが消したものを外す
	void par_sweep()
	{
		for (int i = par_list.Count - 1; i >= 0; i--) {
			par_wk p = par_list[i];
			if (p.obj != null && p.end_time >= 0 && Time.time >= p.end_time) {
				Object.Destroy(p.obj);
			}
			if (p.obj == null) {
				// a battle effect that ends tells the game, whose effect slots wait for it
				if (p.efe_flg) {
					Glb.Wk.game_system.req_efe_idx--;
				}
				par_list.RemoveAt(i);
			}
		}
	}
}
