// Glb: the game's globals. Wk holds the objects every part reaches (the game component, the main
// camera, the touch particle, the movie flags); Def holds the shared constants.
using UnityEngine;

public static class Glb
{
	//-------------------------------------------------
	//	ワーク
	//-------------------------------------------------
	public static class Wk
	{
		public static gameSystem game_system;			// ゲーム本体 (Startで設定)
		public static Camera main_camear;				// メインカメラ (Startで設定)
		public static ParticleScript2 touch_particle;	// タッチ時のパーティクル
		public static int mv_req_flg;					// 1:動画再生要求中
		public static int mv_nexus_flg;					// 1:動画を画面いっぱいに引き伸ばす端末
	}

	//-------------------------------------------------
	//	定義
	//-------------------------------------------------
	public static class Def
	{
		// 描画の合成 (shared_data.alpha_mode と同じ値)
		public const int SPR_BLEND_NORMAL = 0;
		public const int SPR_BLEND_ADD = 1;

		// map_img_set の段階 (map_img_set_cnt)
		public const int IMG_MAP_SET_FONT = 0;		// フォント
		public const int IMG_MAP_SET_JYOU = 1;		// 常駐画像
		public const int IMG_MAP_SET_HIJYOU = 2;	// 非常駐画像 (マップ)
	}
}
