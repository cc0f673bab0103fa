using UnityEngine;
using Xunit;

// The start: from the component's Start through the first-run notice, the analytics question and
// the logo to the title menu, and the back key's quit dialog there.
public class BootTests : Play
{
	[Fact]
	public void Boot_reaches_the_title_menu()
	{
		ToTitle();
		Until(() => Text.Contains("New Game"));
		Assert.Equal(7, Pha);
		Assert.DoesNotContain("Continue", Text);	// no quick save yet
	}

	[Fact]
	public void Back_key_on_the_title_asks_and_quits()
	{
		ToTitle();
		Application.quit_req = false;
		Press(KeyCode.Escape, () => Text.Contains("End game?"));
		Tap(620, 290);
		Tap(620, 290);
		Assert.True(Application.quit_req);
	}
}
