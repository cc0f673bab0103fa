using UnityEngine;
using Xunit;

// The field: a new game from the title loads the world map (field 0) and places the party; walking
// stops at a wall; a warp takes the party to the town (field 1) with its name banner and back.
// Map layout (src/Resources/map000_*, map001_*): the world's walkable square is x 10..25, y 10..19
// (60 px tiles), the start is (15,15), the town's entrance (18,12); the town's door is (9,14).
public class FieldTests : Play
{
	int PlyX { get { return Pos[0]; } }
	int PlyY { get { return Pos[1]; } }
	short[] Hensu { get { return H; } }

	// ... and the opening message shows there, once, with the purse of a new game
	[Fact]
	public void New_game_reaches_the_world_map()
	{
		Opening(1);
		Assert.Equal("Welcome, traveler.", Line0);
		Page();
		Assert.Equal("The town lies north.", Line0);
		Page();
		Assert.Contains("talk to people with OK./The town lies north.", Log);
		Assert.Equal(1, F[100]);		// shown once: the map entry skips it from now on
		Assert.Equal(500, Gold);
		Assert.Equal(0, Hensu[299]);		// field 0, place 0
		Assert.Equal(36, (short)Priv.Get(App, "map_size_x"));
		Assert.Equal(30, (short)Priv.Get(App, "map_size_y"));
		Assert.Equal(new[] { 15 * 60, 15 * 60 }, new[] { PlyX, PlyY });
		Assert.Contains("mapchip_000", Texture.used);	// the map chips are drawn
		Assert.Equal(1, (int)Priv.Get(App, "map_emy_flg"));	// the world has an encounter layer
	}

	// a wall stops the party going up and going left (move_point_tbl's row for -x names the left
	// corners), and it walks on by key and by tap
	[Fact]
	public void Walls_stop_the_party_up_and_left_and_it_walks_on()
	{
		NewGame(1);
		// the chip above the top row is a wall, the one in it floor (hit < atrWlk[1] walks)
		short wall = ((short[])Priv.Get(App, "atrWlk"))[1];
		Assert.True((int)Priv.Call(g, "map_hit_get", App, 0, 15, 9) >= wall);
		Assert.True((int)Priv.Call(g, "map_hit_get", App, 0, 15, 10) < wall);
		Hold(KeyCode.UpArrow, 90);
		Frames(5);
		Assert.Equal(new[] { 15 * 60, 10 * 60 }, Pos);
		Hold(KeyCode.LeftArrow, 120);
		Frames(5);
		Assert.Equal(new[] { 10 * 60, 10 * 60 }, Pos);
		Assert.Equal(0, H[299]);
		Hold(KeyCode.RightArrow, 20);
		Assert.True(PlyX > 10 * 60);
		// a tap walks to a tile from off the 18-px grid (gameSystem.menu_parts_touch.cs snaps its point to the 15-px step)
		TapTile(12, 12);
		Frames(60);
		Assert.Equal(new[] { 12 * 60, 12 * 60 }, Pos);
		Assert.Equal(13, Pha);
	}

	[Fact]
	public void Warp_goes_to_the_town_and_back()
	{
		NewGame(1);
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
		Hold(KeyCode.LeftArrow, 120);
		Assert.Equal(new[] { 1 * 60, 12 * 60 }, Pos);	// the wall at x 0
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
		NewGame(1);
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

	// a sideways throw (facing 0 is the arc, action 7): a character 4 tiles (250 px) from the
	// target takes the longest arc, 7 steps, and lands on the target
	[Fact]
	public void A_character_thrown_four_tiles_lands_on_the_target()
	{
		NewGame(1);
		short[] x = (short[])Priv.Get(App, "gchr_x"), y = (short[])Priv.Get(App, "gchr_y");
		short[] target = (short[])Priv.Get(App, "ply_act_mov_pos");
		((sbyte[])Priv.Get(App, "gchr_muki"))[A("plyIdx")] = 0;
		target[0] = (short)(x[2] + 250);
		target[1] = y[2];
		Priv.Call(g, "ply_act_init", App, 2, 5);
		Assert.Equal(7, A("ply_act_flg"));
		Assert.Equal(7, A("ply_act_ach_max"));
		for (int i = 0; i < 9 && A("ply_act_flg") == 7; i++) Priv.Call(g, "ply_act_go", App, 2);
		Assert.Equal(-1, A("ply_act_flg"));
		Assert.Equal(new int[] { target[0], target[1] }, new int[] { x[2], y[2] });
	}
}
