using UnityEngine;
using Xunit;

// The start: from the component's Start through the first-run notice, the analytics question and
// the logo to the title menu, and the back key's quit dialog there.
public class BootTests
{
	readonly gameSystem g = Priv.Boot();

	int Pha { get { return (int)Priv.Get(Priv.Get(g, "gameLibWork"), "gamPha"); } }
	static void Frames(int n) { for (int i = 0; i < n; i++) Host.Frame(); }
	static void Tap(int x, int y)
	{
		Input.host_touch(0, x, Screen.height - y, TouchPhase.Began); Host.Frame();
		Input.host_touch(0, x, Screen.height - y, TouchPhase.Ended); Host.Frame();
	}
	static void Press(KeyCode k) { Input.host_key(k, true); Host.Frame(); Input.host_key(k, false); Host.Frame(); }

	void ToTitle()
	{
		Frames(120);
		Assert.Equal(79, Pha);		// the notice
		Tap(480, 320);
		Frames(20);
		Assert.Equal(111, Pha);		// the analytics question
		Press(KeyCode.UpArrow);
		Press(KeyCode.Return);
		for (int i = 0; i < 300 && Pha != 7; i++) Host.Frame();
		// the title slides in before its menu is drawn
		for (int i = 0; i < 300 && !Font.requested.ToString().Contains("New Game"); i++) Host.Frame();
	}

	[Fact]
	public void Boot_reaches_the_title_menu()
	{
		ToTitle();
		Assert.Equal(7, Pha);
		Assert.Contains("New Game", Font.requested.ToString());
		Assert.DoesNotContain("Continue", Font.requested.ToString());	// no quick save yet
	}

	[Fact]
	public void Back_key_on_the_title_asks_and_quits()
	{
		ToTitle();
		Application.quit_req = false;
		Press(KeyCode.Escape);
		Frames(3);
		Assert.Contains("End game?", Font.requested.ToString());
		Tap(620, 290);
		Tap(620, 290);
		Assert.True(Application.quit_req);
	}
}
