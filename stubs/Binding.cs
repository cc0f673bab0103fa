// Stand-in for the Binding native plug-in bridge (the phone's Java/Objective-C side): paths and
// names, the licence check, the xplay game pad, the network check, the priritec purchase plug-in,
// analytics, news, the inquiry form and the web-page jump.
// Here: the paths come from a setting (GAME_SAVE_DIR, default a "save" folder beside the
// program, made on first use); the licence check always reports the build as NOT genuine;
// there is no xplay pad and no network; the purchase plug-in answers unpaid; analytics, news, the inquiry and the web-page jump are accepted and
// dropped (no URL is ever called).
using System;
using System.IO;

public static class Binding
{
	//-------------------------------------------------
	//	setting
	//-------------------------------------------------
	public const string SAVE_DIR_ENV = "GAME_SAVE_DIR";

	// the save folder, ending with a separator (the game appends file names to it)
	static string save_dir()
	{
		string dir = Environment.GetEnvironmentVariable(SAVE_DIR_ENV);
		if (string.IsNullOrEmpty(dir)) {
			dir = Path.Combine(AppContext.BaseDirectory, "save");
		}
		if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !dir.EndsWith("/")) {
			dir += Path.DirectorySeparatorChar;
		}
		// the phone's storage folder always exists; here it is made on first use
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string mem_path { get { return save_dir(); } }		// internal storage
	public static string sdcard_path { get { return save_dir(); } }	// external storage: the same folder
	public static string package_name { get { return "gameSystem"; } }

	public static void exe_plugin_init() { }
	public static void exe_plugin_end() { }

	public static string model_name_get() { return "stand-in"; }
	public static string ver_str_get() { return "1.0.0"; }

	// licence check: nonzero = not genuine (the purchase menu stays shut)
	public static int crack_chk() { return 1; }

	// xplay game pad: none
	public static int xplay_chk() { return 0; }
	public static int xplay_key_chk() { return 0; }

	public static bool netWorkCheck() { return false; }

	//-------------------------------------------------
	//	priritec purchase plug-in
	//-------------------------------------------------
	// There is no store: buy/chk open no dialog (priritec_point_dialog answers -1, closed) and
	// no points are added (user_priritec_point_add_get answers 0).
	public static void priritec_plugin_init() { }
	public static void priritec_plugin_reset() { }
	public static void priritec_plugin_end() { }

	public static void priritec_point_buy() { }
	public static void priritec_point_chk() { }

	public static int priritec_point_dialog() { return -1; }
	public static int user_priritec_point_add_get() { return 0; }

	//-------------------------------------------------
	//	accepted and dropped (what was asked is kept; nothing is called)
	//-------------------------------------------------
	public static bool news_open;		// the title's news banner is up
	public static int otoiawase_cnt;	// inquiry forms asked for
	public static string web_page;		// the last page asked of jump_web_page2

	public static void analytics_create() { }
	public static void analytics_destroy() { }
	public static void analytics_send(string category, string action, string label, long value) { }
	public static void news_req(int x, int y) { news_open = true; }
	public static void news_release() { news_open = false; }
	public static void otoiawase_req(string app_id) { otoiawase_cnt++; }
	public static int jump_web_page2(string url, string err_url) { web_page = url; return 0; }
}
