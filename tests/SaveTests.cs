using System.IO;
using Xunit;

// Saving and loading (gameSystem_6.cs game_save/game_load over the records of gameSystem.save.cs)
// into the folder that GAME_SAVE_DIR names.
public class SaveTests
{
	readonly gameSystem g = Priv.Boot();
	object App { get { return Priv.Get(g, "gameLibWork"); } }
	sbyte[] Flg { get { return (sbyte[])Priv.Get(App, "scr_flg"); } }
	short[] Hensu { get { return (short[])Priv.Get(App, "scr_hensu"); } }
	short[][] Summary { get { return (short[][])Priv.Get(App, "sav_tmp_dat"); } }

	[Fact]
	public void A_slot_round_trips_flags_variables_and_its_summary()
	{
		for (int i = 0; i < 5; i++) Host.Frame();
		Priv.Call(g, "game_data_init", App);
		Flg[150] = 1;
		Hensu[1000] = 1234;
		Hensu[285] = 0;
		Assert.Equal(8000, (int)Priv.Call(g, "game_save", App, 7384000L, 1));
		Assert.True(File.Exists(Path.Combine(System.Environment.GetEnvironmentVariable("GAME_SAVE_DIR"), "savedata3")));

		Flg[150] = 0;
		Hensu[1000] = 0;
		Priv.Call(g, "game_load", App, 1);
		Assert.Equal(1, Flg[150]);
		Assert.Equal(1234, Hensu[1000]);

		Priv.Call(g, "save_item_make", App);
		Assert.Equal(0, Summary[0][0]);		// slot 1 empty
		Assert.Equal(1, Summary[1][0] & 1);	// slot 2 used
		Assert.Equal(2, Summary[1][2]);		// 7384 s played: 2 hours ...
		Assert.Equal(3, Summary[1][3]);		// ... 184 s: 3 minutes
		Assert.Equal(4, Summary[1][4]);		// 4 seconds
	}

	[Fact]
	public void A_fresh_folder_boots_with_default_options()
	{
		// no options record yet: the first-run notice comes up, and no record is read
		Assert.Equal(-1, (int)Priv.Call(g, "data_idx_load", App, new sbyte[256], 0, 256));
		for (int i = 0; i < 30; i++) Host.Frame();
		Assert.Equal(79, (int)Priv.Get(App, "gamPha"));
	}
}
