using UnityEngine;
using Xunit;

// The field: a new game from the title loads the world map (field 0) and places the party; walking
// stops at a wall; a warp takes the party to the town (field 1) with its name banner and back.
// Map layout (src/Resources/map000_*, map001_*): the world's walkable square is x 10..25, y 10..19
// (60 px tiles), the start is (15,15), the town's entrance (18,12); the town's door is (9,14).
public class FieldTests
{
	readonly gameSystem g = Priv.Boot();

	object App { get { return Priv.Get(g, "gameLibWork"); } }
	int Pha { get { return (int)Priv.Get(App, "gamPha"); } }
	short[] Hensu { get { return (short[])Priv.Get(App, "scr_hensu"); } }
	int PlyX { get { return ((short[])Priv.Get(App, "gchr_x"))[(int)Priv.Get(App, "plyIdx")]; } }
	int PlyY { get { return ((short[])Priv.Get(App, "gchr_y"))[(int)Priv.Get(App, "plyIdx")]; } }
	int ScrX { get { return (int)Priv.Get(App, "scr_x"); } }
	int ScrY { get { return (int)Priv.Get(App, "scr_y"); } }

	static void Frames(int n) { for (int i = 0; i < n; i++) Host.Frame(); }
	static void Tap(int x, int y)
	{
		Input.host_touch(0, x, Screen.height - y, TouchPhase.Began); Host.Frame();
		Input.host_touch(0, x, Screen.height - y, TouchPhase.Ended); Host.Frame();
	}
	static void Press(KeyCode k) { Input.host_key(k, true); Host.Frame(); Input.host_key(k, false); Host.Frame(); }
	// taps the map tile (tx,ty) on the screen
	void TapTile(int tx, int ty) { Tap(tx * 60 + 30 - ScrX, ty * 60 + 30 - ScrY); }
	// until the map is loaded and its script has placed the party
	void WaitField()
	{
		for (int i = 0; i < 300 && (Pha != 13 || (int)Priv.Get(g, "coroutine_pha") != 0); i++) Host.Frame();
		Frames(5);
	}

	// Title -> New Game -> Normal -> loading (11, 12) -> field (13), then the opening pages closed.
	void NewGame()
	{
		Frames(120);
		Tap(480, 320);					// the first-run notice
		Frames(20);
		Press(KeyCode.UpArrow);			// the analytics question
		Press(KeyCode.Return);
		for (int i = 0; i < 600 && !Font.requested.ToString().Contains("New Game"); i++) Host.Frame();
		Tap(331, 434);					// New Game
		Frames(20);
		Assert.Equal(57, Pha);
		Tap(480, 434);					// Normal
		WaitField();
		Frames(60);						// the opening message types out
		for (int i = 0; i < 20 && (int)Priv.Get(App, "scr_msg_wait") != 0; i++) {
			Press(KeyCode.Return);
			Frames(60);
		}
	}

	[Fact]
	public void New_game_reaches_the_world_map()
	{
		NewGame();
		Assert.Equal(13, Pha);
		Assert.Equal(0, Hensu[299]);		// field 0, place 0
		Assert.Equal(36, (short)Priv.Get(App, "map_size_x"));
		Assert.Equal(30, (short)Priv.Get(App, "map_size_y"));
		Assert.Equal(new[] { 15 * 60, 15 * 60 }, new[] { PlyX, PlyY });
		Assert.Contains("mapchip_000", Texture.used);	// the map chips are drawn
		Assert.Equal(1, (int)Priv.Get(App, "map_emy_flg"));	// the world has an encounter layer
	}

	[Fact]
	public void Walking_up_stops_at_the_wall()
	{
		NewGame();
		// the chip above the top row is a wall, the one in it floor (hit < atrWlk[1] walks)
		short wall = ((short[])Priv.Get(App, "atrWlk"))[1];
		Assert.True((int)Priv.Call(g, "map_hit_get", App, 0, 15, 9) >= wall);
		Assert.True((int)Priv.Call(g, "map_hit_get", App, 0, 15, 10) < wall);
		Input.host_key(KeyCode.UpArrow, true);
		Frames(90);
		Input.host_key(KeyCode.UpArrow, false);
		Frames(5);
		Assert.Equal(new[] { 15 * 60, 10 * 60 }, new[] { PlyX, PlyY });
		Assert.Equal(13, Pha);
	}

	[Fact]
	public void Warp_goes_to_the_town_and_back()
	{
		NewGame();
		TapTile(18, 12);				// the town's entrance
		for (int i = 0; i < 200 && Hensu[299] != 1; i++) Host.Frame();
		WaitField();
		Assert.Equal(1, Hensu[299]);
		Assert.Equal(20, (short)Priv.Get(App, "map_size_x"));
		Assert.Equal(new[] { 9 * 60, 12 * 60 }, new[] { PlyX, PlyY });
		// the name banner of map name 1 ("Town", map_str) is showing (map_name_chk / map_name_ctrl)
		Assert.Equal(1, Hensu[260]);
		Assert.Equal(1, (int)Priv.Get(App, "map_name_idx"));
		Assert.NotEqual(0, (int)Priv.Get(App, "map_name_pha"));
		Frames(30);						// the arrival's key wait
		TapTile(9, 14);					// the door
		for (int i = 0; i < 200 && Hensu[299] != 0; i++) Host.Frame();
		WaitField();
		Assert.Equal(0, Hensu[299]);
		Assert.Equal(new[] { 18 * 60, 13 * 60 }, new[] { PlyX, PlyY });
	}

	// the tap-to-walk route (GSYS route search): round a character to the tile behind it; a wall
	// tile has no path, so the party goes only as near as it can, with no target mark
	[Fact]
	public void Tap_walks_round_a_character_and_not_into_a_wall()
	{
		NewGame();
		TapTile(13, 14);				// below the talker at (13,12)
		Frames(60);
		Assert.Equal(new[] { 13 * 60, 14 * 60 }, new[] { PlyX, PlyY });
		TapTile(13, 11);				// behind the talker
		bool round = false;
		for (int i = 0; i < 120 && (PlyX != 13 * 60 || PlyY != 11 * 60); i++) {
			Host.Frame();
			round |= PlyX != 13 * 60;
		}
		Assert.Equal(new[] { 13 * 60, 11 * 60 }, new[] { PlyX, PlyY });
		Assert.True(round);

		TapTile(13, 8);					// in the wall above the top row
		Frames(90);
		Assert.Equal(new[] { 13 * 60, 10 * 60 }, new[] { PlyX, PlyY });
		Assert.Equal(-1, (short)Priv.Get(App, "ply_next_pos_disp_x"));
	}
}
