// Stand-in for the outside services behind GSYS: the game-services sign-in and achievements
// (gpg_*) and the in-game web view (webView*). Signing in always succeeds on this machine and
// achievements are kept in a table, locally; the web view never calls the URL.
using System.Collections.Generic;

public static class Services
{
	public static class Gpg
	{
		public static bool signed_in;
		public static int show_cnt;		// times the achievement list was asked for
		// achievement id -> percent done (the highest reported)
		public static Dictionary<string, float> achievement = new Dictionary<string, float>();

		public static void sign_in() { signed_in = true; }
		public static void sign_out() { signed_in = false; }

		public static void achievement_set(string id, float percent)
		{
			float old;
			if (!signed_in) {
				return;
			}
			if (!achievement.TryGetValue(id, out old) || percent > old) {
				achievement[id] = percent;
			}
		}

		public static void achievement_show()
		{
			if (signed_in) {
				show_cnt++;
			}
		}
	}

	// the web view: asked for a page, it never loads it
	public static class WebView
	{
		public static void open(string u, int l, int t, int r, int d) { }
		public static void close() { }
		public static void page_up() { }
		public static void page_down() { }
	}
}
