/*
 * Checks that the info pages reached from the pregame options hub show their data: the controls
 * page lists the keyboard layout, and About and Credits list their text entries. Each test opens
 * its page through main menu, Options and a hub button with OpenFromHub, reads the page's private
 * fields through Field, and closes page and hub with CloseTwo. BackToMainMenu in each finally
 * block restores the main menu when an assertion fails part way.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static MenusTestUtil;

[Collection("Game")]
public class MenusInfoPagesTests
{
	/// <summary>
	/// Expects the main menu on top, since the hub is opened by clicking its Options button.
	/// </summary>
	static void OpenFromHub(string button, FUIPage page)
	{
		Click(Field<FUIButtonSelection>(FApp.HUD.PageMainMenu, "mOptionsButton"));
		Assert.True(WaitOnTop(FApp.HUD.PagePregameOptions));
		Click(Field<FUIButtonSelection>(FApp.HUD.PagePregameOptions, button));
		Assert.True(WaitOnTop(page));
	}

	/// <summary>
	/// Expects the page on top of the hub: the first Escape closes the page, the second the hub.
	/// </summary>
	static void CloseTwo(FUIPage page)
	{
		Press(KeyCode.Escape);
		Assert.True(WaitGone(page));
		Press(KeyCode.Escape);
		Assert.True(WaitGone(FApp.HUD.PagePregameOptions));
		AssertMainMenuOnTop();
	}

	// The controls page, in keyboard mode, lists the keyboard layout (action and key) from
	// Data/ControllerLayout.
	[Fact]
	public void ControllerLayoutPageListsTheKeyboardLayout()
	{
		FPageControllerLayout page = FApp.HUD.PageControllerLayout;
		try
		{
			OpenFromHub("mControllerLayoutButton", page);
			Assert.False(FInputManager.GamepadMode);
			// One item per keyboard element, so the count must match the layout manager's list.
			var items = Field<System.Collections.Generic.List<FNodeKeyboardItem>>(page, "mItems");
			Assert.Equal(ValvaVia.FMeta.ControllerLayoutManager.KeyboardElements.Count, items.Count);
			Assert.True(items.Count >= 8);
			Assert.Equal("Move", Field<FLabel>(items[0], "mLabel").Text);
			Assert.Equal("W A S D", Field<FLabel>(items[0], "mButton").Text);
			Assert.All(items, i => Assert.NotEqual("", Field<FLabel>(i, "mLabel").Text));
			Assert.All(items, i => Assert.True(i.OnStage));
			CloseTwo(page);
		}
		finally
		{
			BackToMainMenu();
		}
	}

	// About lists the About entries of Data/TextNuggets, one item per paragraph with the
	// title on the first; Credits lists the Credit entries and the logo.
	[Fact]
	public void AboutAndCreditsShowTheTextNuggets()
	{
		FPageAbout about = FApp.HUD.PageAbout;
		try
		{
			OpenFromHub("mAboutButton", about);
			FAboutListItem[] items = Field<FUIScrollListGrid>(about, "mScrollList").ListItems.Cast<FAboutListItem>().ToArray();
			// The ?? turns a null title into "", so the untitled second paragraph compares equal.
			Assert.Equal(new[] { "About this game", "" }, items.Select(i => Field<FLabel>(i, "mTitleLabel").Text ?? ""));
			Assert.Equal(new[] { "A game of dungeons and heroes.", "Made with the Unity engine." }, items.Select(i => Field<FLabel>(i, "mDescriptionLabel").Text));
			CloseTwo(about);

			FPageCredits credits = FApp.HUD.PageCredits;
			OpenFromHub("mCreditsButton", credits);
			FUIScrollListItem[] credited = Field<FUIScrollListGrid>(credits, "mScrollList").ListItems.ToArray();
			// OfType skips the logo item, which is checked on its own as the last item.
			Assert.Equal(new[] { "Design", "Programming" }, credited.OfType<FCreditsListItem>().Select(i => Field<FLabel>(i, "mTitleLabel").Text));
			Assert.Equal("The design team", Field<FLabel>(credited[0], "mDescriptionLabel").Text);
			Assert.IsType<FCreditsListImageItem>(credited.Last());
			CloseTwo(credits);
		}
		finally
		{
			BackToMainMenu();
		}
	}
}
