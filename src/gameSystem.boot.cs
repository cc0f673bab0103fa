using System;

// Boot and title: the start notice, the analytics question, the logo, the loading steps,
// the prologue text and the new-game party data.
public partial class gameSystem
{
	string ver_str = "";				// "Ver:" + plug-in version, set at phase 2
	int back_enable_flg;				// 1: the back key may open the quit dialog (title init sets it)
	int otoiawase_wait;					// frames the contact button stays hidden after a contact request
	float movie_loop_cnt;				// title start time (realtimeSinceStartup)
	int coroutine_make_flg;				// 1: start coroutine_map_res_read, 2: the same without the graphics

	//-------------------------------------------------
	//	loading steps (paint_sub, get_res_mode 1 boot, 2 game start)
	//-------------------------------------------------
	// 1 start (gauge 0), 2/3/7/9 gauge 90/180/270/360 (3 also loads the system images and
	// fonts), 8 wait while the map coroutine is loading graphics, 4 end.
	int[][] get_res_mode_tbl = new int[][] {
		new int[] { 1, 2, 3, 7, 9, 4 },		// boot
		new int[] { 1, 8, 4 },				// game start (phase 11)
	};

	//-------------------------------------------------
	//	logo (phases 3/4): one logo, then the title (5)
	//-------------------------------------------------
	int[] logo_cnt_tim = new int[] { 60 };		// frames shown, with 5 of fade in and 5 of fade out
	int[] logo_pha_chg = new int[] { 5 };		// phase after each logo

	// Party model textures are kept in slots 100 + model and are never freed between battles
	// (monsters use 108 +). Called on every logo frame; each texture is read once.
	void btl_chr_material_load()
	{
		int i;
		string name;

		for (i = 0; i < gameLibWork.sys_save[KEY_DIR_31]; i++) {
			name = "cha/cha0" + i + "p";
			if (keep_read_tex_name[100 + i] != name) {
				makeTexture_png(100 + i, name, 1);
				keep_read_tex_name[100 + i] = name;
			}
		}
	}

	//-------------------------------------------------
	//	start notice (phase 79): [0] header, then the body; lines from 10 are red
	//-------------------------------------------------
	string[] shokai_msg_str = new string[] {
		"Welcome",
		"Thank you for playing.",
		"Your progress is saved on this device.",
		"Tap the screen to continue.",
	};
	string[] e_shokai_msg_str = new string[] {
		"Welcome",
		"Thank you for playing.",
		"Your progress is saved on this device.",
		"Tap the screen to continue.",
	};

	//-------------------------------------------------
	//	analytics question (phase 111): up to 5 lines, the link, two answers
	//-------------------------------------------------
	// answer 0 turns sending off (sys_save[KEY_DIR_SHARP] = 0), answer 1 on
	string[] analytics_qes_msg_str = new string[] {
		"May the game send anonymous usage data?",
		"You can change this later in the options.",
	};
	string[] e_analytics_qes_msg_str = new string[] {
		"May the game send anonymous usage data?",
		"You can change this later in the options.",
	};
	string[] analytics_qes_str = new string[] { "Do not send", "Send" };
	string[] e_analytics_qes_str = new string[] { "Do not send", "Send" };
	string analytics_privacy_url = "https://example.com/privacy";
	string e_analytics_privacy_url = "https://example.com/privacy";

	//-------------------------------------------------
	//	prologue (phase 43): { colour (col_tbl index), text }
	//-------------------------------------------------
	string[][] prologue2_str = new string[][] {
		new string[] { "0", "Long ago, the land was at peace." },
		new string[] { "0", "Then the monsters came." },
		new string[] { "3", "Now a new journey begins." },
	};
	string[][] e_prologue2_str = new string[][] {
		new string[] { "0", "Long ago, the land was at peace." },
		new string[] { "0", "Then the monsters came." },
		new string[] { "3", "Now a new journey begins." },
	};

	//-------------------------------------------------
	//	new game (game_data_init): the 8 characters
	//-------------------------------------------------
	// { level (0 = Lv 1), 3 values for 872 + chr*3, weapon, armour, accessory (-1 none),
	//   7 skills learned at the start (skill no., -1 none) }
	int[][] ini_ply_data = new int[][] {
		new int[] { 0, 0, 0, 0, -1, -1, -1, 0, 1, -1, -1, -1, -1, -1 },
		new int[] { 0, 0, 0, 0, -1, -1, -1, 1, -1, -1, -1, -1, -1, -1 },
		new int[] { 0, 0, 0, 0, -1, -1, -1, 2, -1, -1, -1, -1, -1, -1 },
		new int[] { 0, 0, 0, 0, -1, -1, -1, 3, -1, -1, -1, -1, -1, -1 },
		new int[] { 0, 0, 0, 0, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
		new int[] { 0, 0, 0, 0, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
		new int[] { 0, 0, 0, 0, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
		new int[] { 0, 0, 0, 0, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
	};
	// { 896 + chr, 904 + chr } attribute values
	int[][] ini_zoku_data = new int[][] {
		new int[] { 0, 0 },
		new int[] { 0, 0 },
		new int[] { 0, 0 },
		new int[] { 0, 0 },
		new int[] { 0, 0 },
		new int[] { 0, 0 },
		new int[] { 0, 0 },
		new int[] { 0, 0 },
	};
}
