// Stand-in for the Slb sound driver (SndDrv). It plays nothing: it keeps what plays on which
// channel at which volume. Channel AudioTable.CH_BGM (0) loops the music; the others play a sound
// once for its length in frames (len_tbl, default SE_LEN). A jingle (a number in jingle_tbl) holds
// the music while it plays; jingle_play_chk ends it after its length and lets the music go on.
// The game calls snd_drv_ctrl once a frame.
using System.Collections.Generic;

namespace Slb
{
	public static class SndDrv
	{
		public const int CH_MAX = 4;
		public const int SE_LEN = 30;		// frames a sound lasts when len_tbl has no length for it

		public static int[] ch_no = new int[] { -1, -1, -1, -1 };	// sound number per channel, -1 silent
		public static int[] ch_frm = new int[CH_MAX];				// frames left (one-shot sounds)
		public static bool[] ch_jingle = new bool[CH_MAX];			// the channel plays a jingle
		public static float vol_bgm = 1f, vol_se = 1f, vol_voice = 1f;
		public static bool bgm_hold;								// the music waits for a jingle

		// sound number -> length in frames; jingle numbers -> length in frames (a setting)
		public static Dictionary<int, int> len_tbl = new Dictionary<int, int>();
		public static Dictionary<int, int> jingle_tbl = new Dictionary<int, int>();

		// music: loops on the BGM channel; the same number already playing goes on
		public static void bgm_req(int no)
		{
			int ch = AudioTable.CH_BGM;
			if (ch_no[ch] == no) {
				return;
			}
			ch_no[ch] = no;
			ch_frm[ch] = 0;
			ch_jingle[ch] = false;
		}

		// a sound once on channel ch
		public static void se_req(int no, int ch)
		{
			int len;
			if (jingle_tbl.TryGetValue(no, out len)) {
				ch_jingle[ch] = true;
				bgm_hold = true;
			} else {
				if (!len_tbl.TryGetValue(no, out len)) {
					len = SE_LEN;
				}
				ch_jingle[ch] = false;
			}
			ch_no[ch] = no;
			ch_frm[ch] = len;
		}

		public static void se_stop(int ch)
		{
			if (ch_jingle[ch]) {
				bgm_hold = false;
			}
			ch_no[ch] = -1;
			ch_frm[ch] = 0;
			ch_jingle[ch] = false;
		}

		// volumes 0..1 of music, effects and voice; -1 leaves one as it is
		public static void vol_set(float bgm, float se, float voice)
		{
			if (bgm >= 0) vol_bgm = bgm;
			if (se >= 0) vol_se = se;
			if (voice >= 0) vol_voice = voice;
		}

		// one frame: one-shot sounds run down; a finished sound goes silent (a jingle waits for
		// jingle_play_chk)
		public static void snd_drv_ctrl()
		{
			for (int ch = 0; ch < CH_MAX; ch++) {
				if (ch == AudioTable.CH_BGM || ch_no[ch] == -1) {
					continue;
				}
				if (ch_frm[ch] > 0) {
					ch_frm[ch]--;
				}
				if (ch_frm[ch] == 0 && !ch_jingle[ch]) {
					ch_no[ch] = -1;
				}
			}
		}

		// ends a jingle that has played its length, and the music goes on
		public static void jingle_play_chk()
		{
			for (int ch = 0; ch < CH_MAX; ch++) {
				if (ch_jingle[ch] && ch_frm[ch] == 0) {
					se_stop(ch);
				}
			}
		}
	}
}
