using System;
using System.IO;

//*******************************************************************************
//* ファイル読込
//*   ゲームが名前で読むデータ (sjis、スクリプト、マップ、画像など) を
//*   Resources フォルダ (UnityEngine.Resources.root) から読む
//*******************************************************************************
public class sysFile
{
	// name のファイルを丸ごと読む。size に長さ、無ければ size 0 で null
	// 名前は拡張子なし (Resources と同じ)。同じ名前のファイルがそのままあればそれを読む
	public static byte[] fread_buff(string name, out int size)
	{
		byte[] buff = null;
		string path = fread_path(name);

		size = 0;
		if (path != null) {
			try {
				buff = File.ReadAllBytes(path);
				size = buff.Length;
			} catch (Exception e) {
				buff = null;
				size = 0;
			}
		}
		return buff;
	}

	private static string fread_path(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;

		string path = Path.Combine(UnityEngine.Resources.root, name);
		if (File.Exists(path)) return path;

		string dir = Path.GetDirectoryName(path);
		string file = Path.GetFileName(path);
		if (!Directory.Exists(dir)) return null;

		string[] list = Directory.GetFiles(dir, file + ".*");
		Array.Sort(list, StringComparer.Ordinal);
		foreach (string p in list) {
			if (Path.GetFileNameWithoutExtension(p) == file) return p;
		}
		return null;
	}
}
