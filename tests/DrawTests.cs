using System.Collections;
using UnityEngine;
using Xunit;

// The drawing layer as a frame uses it: what a string and a pattern queue for req_flush.
public class DrawTests
{
	readonly gameSystem g = Priv.Boot();
	object App { get { return Priv.Get(g, "gameLibWork"); } }
	int ReqCnt { get { return (int)Priv.Get(g, "req_cnt"); } }

	// a frame's drawing starts as Update starts it
	void BeginFrame()
	{
		for (int i = 0; i < 30; i++) Host.Frame();	// the system images are loaded
		Priv.Call(g, "req_init");
		Priv.Call(g, "g2d_req_init", 1f);
	}

	[Fact]
	public void A_string_queues_one_glyph_each_left_to_right()
	{
		BeginFrame();
		Priv.Call(g, "drawString_sub", App, "Hi!", 100, 50, 0);
		IDictionary d = (IDictionary)Priv.Get(g, "font_str_req_dict");
		Assert.Equal(3, ReqCnt);
		Assert.Equal(3, d.Count);
		string s = "";
		float x = -1;
		foreach (object k in d.Keys) {
			s += (string)Priv.Get(d[k], "str");
			float gx = (float)Priv.Get(d[k], "x");
			Assert.True(gx > x);
			x = gx;
		}
		Assert.Equal("Hi!", s);
	}

	[Fact]
	public void A_pattern_queues_one_quad_of_its_image_at_its_size()
	{
		BeginFrame();
		int[] ptn = (int[])Priv.Get(App, "all_ptn");
		short[] idx = (short[])Priv.Get(App, "all_idx");
		int p = 279;		// the notice's mark (gameSystem.7.cs)
		Priv.Call(g, "draw_ptn", App, p, 870, 400);
		Assert.Equal(1, ReqCnt);
		Assert.Equal(4, ((int[])Priv.Get(g, "req_vcnt"))[0]);
		Vector3[] v = ((Vector3[][])Priv.Get(g, "req_vert"))[0];
		Assert.Equal(ptn[p * 4 + 2], v[1].x - v[0].x, 1);		// as wide as the pattern
		Assert.Equal(ptn[p * 4 + 3], System.Math.Abs(v[2].y - v[1].y), 1);
		int tno = ((int[])Priv.Get(g, "req_tno"))[0];
		Assert.NotNull(((Texture2D[])Priv.Get(g, "tex_tbl"))[tno]);
	}
}
