// Stand-in for the Slb sound driver (SndDrv). It plays nothing: music, sounds and jingles are
// accepted and dropped; it keeps the volumes the game sets. The game calls snd_drv_ctrl once a frame.

namespace Slb
{
	public static class SndDrv
	{
		public static float vol_bgm = 1f, vol_se = 1f, vol_voice = 1f;

		public static void bgm_req(int no) { }
		public static void se_req(int no, int ch) { }
		public static void se_stop(int ch) { }
		public static void snd_drv_ctrl() { }
		public static void jingle_play_chk() { }

		// volumes 0..1 of music, effects and voice; -1 leaves one as it is
		public static void vol_set(float bgm, float se, float voice)
		{
			if (bgm >= 0) vol_bgm = bgm;
			if (se >= 0) vol_se = se;
			if (voice >= 0) vol_voice = voice;
		}
	}
}
