// ConstN: the screen constants. The game draws on a 960x640 screen; backgrounds are 1136x768,
// drawn from (-WX,-WY) so they overhang each side by the same amount.
public static class ConstN
{
	public const int SW = 960;				// 画面幅
	public const int SH = 640;				// 画面高さ
	public const int WX = (1136 - SW) / 2;	// 背景のはみ出し 88
	public const int WY = (768 - SH) / 2;	// 背景のはみ出し 64
}
