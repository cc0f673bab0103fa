// Runs the game under the host (Host.cs) on a script of input:
//   wait N          run N frames
//   press KEY       hold KEY for one frame (KEY is a UnityEngine.KeyCode name: Return, Escape, UpArrow, ...)
//   hold KEY / release KEY
//   tap X Y         touch at game pixel (X, Y), origin top left, for one frame
//   show            print what the last frame drew: the text asked of the font and the textures used
//   pause / resume  the application goes to the background and back
using System;
using System.IO;
using UnityEngine;

static class Program
{
	static void Frame() { Host.Frame(); }

	static int Main(string[] args)
	{
		if (args.Length < 1) {
			Console.Error.WriteLine("usage: example <input script>");
			return 2;
		}
		Host.Boot();

		foreach (string raw in File.ReadAllLines(args[0])) {
			string[] w = raw.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			switch (w[0]) {
			case "wait":
				for (int i = int.Parse(w[1]); i > 0 && !Application.quit_req; i--) Frame();
				break;
			case "press":
				Input.host_key((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), true);
				Frame();
				Input.host_key((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), false);
				Frame();
				break;
			case "hold":
			case "release":
				Input.host_key((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), w[0] == "hold");
				break;
			case "tap":
				float x = float.Parse(w[1]), y = Screen.height - float.Parse(w[2]);
				Input.host_touch(0, x, y, TouchPhase.Began);
				Input.host_mouse(x, y, true);
				Frame();
				Input.host_touch(0, x, y, TouchPhase.Ended);
				Input.host_mouse(x, y, false);
				Frame();
				break;
			case "show":
				Console.WriteLine("frame " + Time.frameCount + ": text \"" + Font.requested + "\"");
				Console.WriteLine("frame " + Time.frameCount + ": textures " + string.Join(" ", Texture.used));
				break;
			case "pause":
			case "resume":
				Host.Call("OnApplicationPause", w[0] == "pause");
				break;
			}
			if (Application.quit_req) {
				Console.WriteLine("quit at frame " + Time.frameCount);
				break;
			}
		}
		return 0;
	}
}
