// GSW, GScript, GData: the game's data numbers that gameSystem.btl_model.cs sizes and fills its battle
// tables with.

// GSW: script flags (scr_flg indices) of the event talks that open the battle chart pop-up
// (btl_chart_draw_chk). They sit in a range no other flag uses.
public static class GSW
{
	public const int GSW_EVE_TALK_MR = 1800;
	public const int GSW_EVE_TALK_BEEL = 1801;
	public const int GSW_EVE_TALK_JINOH = 1802;
	public const int GSW_EVE_TALK_PAPI = 1803;
	public const int GSW_EVE_TALK_DOBACHI = 1804;
	public const int GSW_EVE_TALK_YUUHI = 1805;
	public const int GSW_EVE_TALK_AYCUBE = 1806;
	public const int GSW_EVE_TALK_AIE = 1807;
	public const int GSW_EVE_TALK_MINI = 1808;
	public const int GSW_EVE_TALK_SHIYUMU = 1809;
	public const int GSW_EVE_TALK_BON = 1810;
	public const int GSW_EVE_TALK_ZAGU = 1811;
	public const int GSW_EVE_TALK_MIMI = 1812;
}

// GScript: script limits.
public static class GScript
{
	public const int CHK_CHART_MAX = 14;	// チャート煽りの数 (chart_chk_tbl の行数)
}

// GData: game data sizes.
public static class GData
{
	public const int CHR_NUM = 50;	// キャラ番号の数 (btl_atk_snd_req_tbl の行数)
}
