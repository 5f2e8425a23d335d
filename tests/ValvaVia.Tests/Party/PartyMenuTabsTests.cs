using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyMenuTabsTests
{
	static FNode Panel(string field)
	{
		return WorldTestHelpers.Field<FNode>(FApp.PageWorld, field);
	}

	static void AssertOpen(FPageWorld.PanelOrder panel, string field)
	{
		Assert.Equal(panel, FPageWorld.CurrentPanel);
		Assert.True(Panel(field).OnStage, field + " is not on stage");
		Assert.True(Panel("mCarousel").OnStage, "the carousel is not on stage");
		Assert.True(FApp.World.Paused, "the open menu does not pause the game");
	}

	// M (ShowMap) opens the dungeon map in the carousel; PageDown (TabNext) steps from
	// every panel to the next and round, PageUp (TabPrev) back; the keymapper's tab keys (L
	// quests, M map, I inventory, K crafting, J journal) and a click on a carousel tab switch
	// between the panels; J closes the carousel and opens it again on the last panel; O opens the
	// party panel and Escape closes it.
	[Fact]
	public void TabKeysAndTabButtonsSwitchTheMenuPanels()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			PartyTestUtil.Press(KeyCode.M);
			AssertOpen(FPageWorld.PanelOrder.DungeonMap, "mPlayerOneDungeonMap");

			for (int i = 1; i <= 5; i++)
			{
				PartyTestUtil.Press(KeyCode.PageDown);
				Assert.Equal((FPageWorld.PanelOrder)(i % 5 + 1), FPageWorld.CurrentPanel);
			}
			for (int i = 4; i >= 0; i--)
			{
				PartyTestUtil.Press(KeyCode.PageUp);
				Assert.Equal((FPageWorld.PanelOrder)(i + 1), FPageWorld.CurrentPanel);
			}

			PartyTestUtil.Press(KeyCode.L);
			AssertOpen(FPageWorld.PanelOrder.Quests, "mPlayerOneQuest");
			Assert.False(Panel("mPlayerOneDungeonMap").OnStage);

			List<FUIButton> tabs = WorldTestHelpers.Field<List<FUIButton>>(Panel("mCarousel"), "mTabs");
			WorldTestHelpers.Click(tabs.Find(tab => (FPageWorld.PanelOrder)tab.Data == FPageWorld.PanelOrder.Party));
			AssertOpen(FPageWorld.PanelOrder.Party, "mPlayerOneParty");
			Assert.False(Panel("mPlayerOneQuest").OnStage);

			PartyTestUtil.Press(KeyCode.PageDown);
			AssertOpen(FPageWorld.PanelOrder.Inventory, "mPlayerOneInventory");

			PartyTestUtil.Press(KeyCode.M);
			AssertOpen(FPageWorld.PanelOrder.DungeonMap, "mPlayerOneDungeonMap");
			PartyTestUtil.Press(KeyCode.I);
			AssertOpen(FPageWorld.PanelOrder.Inventory, "mPlayerOneInventory");
			PartyTestUtil.Press(KeyCode.K);
			AssertOpen(FPageWorld.PanelOrder.Crafting, "mPlayerOneCrafting");

			PartyTestUtil.Press(KeyCode.J);
			Assert.False(Panel("mCarousel").OnStage);
			Assert.False(Panel("mPlayerOneCrafting").OnStage);
			EngineLoop.Step(5);
			Assert.False(FApp.World.Paused);

			PartyTestUtil.Press(KeyCode.J);
			AssertOpen(FPageWorld.PanelOrder.Crafting, "mPlayerOneCrafting");
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(Panel("mCarousel").OnStage);

			PartyTestUtil.Press(KeyCode.O);
			AssertOpen(FPageWorld.PanelOrder.Party, "mPlayerOneParty");
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(Panel("mCarousel").OnStage);
			Assert.False(Panel("mPlayerOneParty").OnStage);
			Assert.False(FApp.HUD.PagePause.OnStage);
		}
		finally
		{
			PartyTestUtil.Cleanup();
		}
	}
}
