using UnityEngine;

//*******************************************************************************
//* ファイル読込
//*   ゲームが名前で読むデータ (sjis、スクリプト、マップ、画像など) を
//*   Resources から TextAsset として読む
//*******************************************************************************
public class sysFile
{
	// name のファイルを丸ごと読む。size に長さ、無ければ size 0 で null
	// 名前は拡張子なし (Resources と同じ)
	public static byte[] fread_buff(string name, out int size)
	{
		TextAsset a = string.IsNullOrEmpty(name) ? null : Resources.Load(name, typeof(TextAsset)) as TextAsset;

		size = a != null ? a.bytes.Length : 0;
		return a != null ? a.bytes : null;
	}
}
