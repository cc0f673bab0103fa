using UnityEngine;
using Xunit;

// The script files (src/Resources: emstr_000 common + emstr_001 world / emstr_002 town, text through
// the sjis table) as the field runs them from New Game: the dispatcher on scr_hensu[0], the opening
// message, a talk, the flag event and the chest. World map: the talker (13,12), the stone (14,17),
// the chest (15,18) below the start (15,15).
public class ScriptTests : Play
{
	// from the start to the tile below the talker, and a tap on him
	void TalkToTalker()
	{
		TapTile(13, 13);
		Until(() => Pos[0] == 13 * 60 && Pos[1] == 13 * 60);
		TapTile(13, 12);
		Until(() => Line0 != "");
	}

	// the talk opens quest 0 (scr_flg[400] 1) and frees the player at its end
	[Fact]
	public void Talk_shows_the_npc_pages_and_starts_the_journey()
	{
		NewGame();
		TalkToTalker();
		Assert.Equal(1, H[3]);
		Assert.Equal("Hello there!", Line0);
		Page();
		Assert.Equal("There is an old stone", Line0);
		Page();
		Until(() => H[3] == 0 && F[36] == 0);
		Assert.Contains("Hello there!/There is an old stone/south of here.", Log);
		Assert.Equal(1, F[400]);
	}

	// the stone hides once its flag is set; the talker's next talk ends quest 0 (scr_flg[400] 2)
	[Fact]
	public void Stepping_on_the_stone_sets_its_flag_and_the_talk_ends_the_journey()
	{
		NewGame();
		TapTile(14, 17);
		Until(() => Line0 != "");
		Assert.Equal(1, F[101]);
		Assert.StartsWith("The stone clicks.", Line0);
		Page();
		Until(() => F[36] == 0);
		Assert.Equal(0, ((int[])Priv.Get(App, "gchr_flg"))[2]);	// the stone's block needs flag 101 at 0
		Frames(30);
		TalkToTalker();
		Assert.Equal("So you found the stone.", Line0);
		Assert.Equal(2, F[400]);
	}

	// the chest (character 1, the touch code's box) opens when tapped: the Talisman (245) through
	// the give command, the open picture, and no second event
	[Fact]
	public void Chest_gives_its_item_once()
	{
		NewGame();
		TapTile(15, 18);
		Until(() => Line0 != "");
		Until(() => Text.Contains("You found Talisman!"));
		Assert.Equal(1, F[660 + 245]);
		Assert.Equal(55, ((sbyte[])Priv.Get(App, "gchr_image_num"))[1]);	// opened (tbx_open_set)
		Page();
		Until(() => H[3] == 0 && F[36] == 0);
		Frames(30);
		Key(KeyCode.Return);				// facing it again
		Frames(10);
		Assert.Equal(0, H[3]);
		Assert.Equal(1, F[660 + 245]);
	}
}
