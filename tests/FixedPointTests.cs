using UnityEngine;
using Xunit;

// The fixed-point maths the field and battle code rest on (gameSystem.cs): one is 4096, pi is 12867.
public class FixedPointTests
{
	static readonly gameSystem g = new GameObject().AddComponent<gameSystem>();

	static int I(string name, params object[] a) { return (int)Priv.Call(g, name, a); }

	[Fact]
	public void Atan2_covers_axes_and_quadrants()
	{
		Assert.Equal(0, I("_atan2", 0, 0));
		Assert.Equal(12867 / 2, I("_atan2", 100, 0));
		Assert.Equal(-12867 / 2, I("_atan2", -100, 0));
		Assert.Equal(12867, I("_atan2", 0, -100));
		// 45 degrees in each quadrant is pi/4, 3pi/4, -3pi/4, -pi/4 (3217 at this scale), within the series' error
		Assert.InRange(I("_atan2", 100, 100), 3200, 3235);
		Assert.InRange(I("_atan2", 100, -100), 9630, 9670);
		Assert.InRange(I("_atan2", -100, -100), -9670, -9630);
		Assert.InRange(I("_atan2", -100, 100), -3235, -3200);
	}

	[Fact]
	public void Direction_and_distance()
	{
		// 0..4095 for a full turn: right is 0, down (y grows) a quarter, up three quarters
		Assert.Equal(0, I("search_deg4096", 0, 0, 10, 0));
		Assert.InRange(I("search_deg4096", 0, 0, 0, 10), 1020, 1028);
		Assert.InRange(I("search_deg4096", 0, 0, 0, -10), 3068, 3076);
		Assert.Equal(5, I("get_distance", 0, 0, 3, 4));
		Assert.Equal(3, I("get_sqrt", 10L));
		Assert.Equal(1, I("get_sqrt", 1L));
	}

	[Fact]
	public void Fix_mul_and_div_use_one_4096()
	{
		Assert.Equal(4096 * 3 / 2, I("fix_div", 3, 2));
		Assert.Equal(6, I("fix_mul", 3 * 4096, 2));
	}
}
