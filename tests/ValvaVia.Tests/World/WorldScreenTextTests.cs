/*
 * Starts a Standard game and checks the pause page's texts by reading its private label and button
 * fields through reflection. It then resumes, presses M and checks the menu carousel's tab texts
 * in order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldScreenTextTests
{
	// The pause page's title, difficulty line and buttons and the in-game menu's tabs show their
	// text from the string table (Languages/en/StringTable.xml).
	[Fact]
	public void PausePageAndMenuTabsShowTheirStrings()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			WorldTestHelpers.OpenPause();
			FPagePause pause = FApp.HUD.PagePause;
			Assert.Equal("Paused", WorldTestHelpers.Field<FLabel>(pause, "mTitleText").Text);
			Assert.Equal("Normal : Standard", WorldTestHelpers.Field<FLabel>(pause, "mDifficultyText").Text);
			string[] buttons = { "mResumeButton", "mMainMenuButton", "mOptionsButton" };
			// Assert.Equal compares the two sequences item by item, so this array's order must
			// match the expected labels.
			Assert.Equal(new[] { "Resume", "Main Menu", "Options" }, buttons.Select(b => WorldTestHelpers.Field<FUIButton>(pause, b).Text));
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(pause, "mResumeButton"));
			Assert.True(EngineLoop.RunUntil(() => !pause.OnStage, 120), "Resume did not close the pause page");

			PartyTestUtil.Press(KeyCode.M);
			// The tab list is a private field of the carousel node, which is itself a field of the
			// world page; the assertion checks the list's order.
			List<FUIButton> tabs = WorldTestHelpers.Field<List<FUIButton>>(PartyTestUtil.PageWorldField<FNode>("mCarousel"), "mTabs");
			Assert.Equal(new[] { "Map", "Quests", "Party", "Inventory", "Crafting" }, tabs.Select(tab => tab.Text));
		}
		finally
		{
			PartyTestUtil.Cleanup();
		}
	}
}
