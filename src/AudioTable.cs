// AudioTable: the sound channels the game asks the sound driver (Slb.SndDrv) for.
// Channel 0 is the music; the effects go to 1 (menu sounds, script BGS) and 3 (script SE).
public static class AudioTable
{
	public const int CH_BGM = 0;	// BGMのチャンネル
}
