// Stand-in for the outside services behind GSYS: the game-services sign-in and achievements
// (gpg_*) and the in-game web view (webView*). Both keep their state here, locally: signing in
// always succeeds on this machine, achievements are kept in a table, and the web view records
// the page it was asked for and its scrolling but never calls the URL.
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

	public static class WebView
	{
		public static bool is_open;
		public static string url;				// asked for, never fetched
		public static int ml, mt, mr, md;		// margins from the screen edges, device pixels
		public static int page;					// pages scrolled down from the top

		public static void open(string u, int l, int t, int r, int d)
		{
			is_open = true;
			url = u;
			ml = l; mt = t; mr = r; md = d;
			page = 0;
		}

		public static void close()
		{
			is_open = false;
		}

		public static void page_up()
		{
			if (is_open && page > 0) {
				page--;
			}
		}

		public static void page_down()
		{
			if (is_open) {
				page++;
			}
		}
	}
}
