using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyWorldMapTests
{
	static FWorldMapItem Location(FPageWorldMap page, string name)
	{
		return page.GetMapItemByName(name);
	}

	// The party world's sign opens the world map (FEffectOpenWorldMap, WorldMap.xml) in
	// its selection state. Picking the world the party is in only closes the map; picking Start
	// travels there (Travel state, then StartLocalGame) and the start world loads.
	[Fact]
	public void WorldMapTravelsToAnotherWorld()
	{
		PartyTestUtil.LoadPartyWorld();
		try
		{
			FPageWorldMap page = FApp.HUD.PageWorldMap;
			PartyTestUtil.InteractToward(KeyCode.S);
			Assert.True(EngineLoop.RunUntil(() => page.OnStage, 60), "the sign did not open the world map");
			Assert.Equal(FPageWorldMap.eState.Selection, page.State);
			EngineLoop.Step(60);
			// The first visit explains the map.
			if (FApp.HUD.TopPage is FPageOkDialog)
			{
				WorldTestHelpers.AnswerTopDialog(true);
			}
			Assert.NotNull(Location(page, "Start"));
			Assert.True(Location(page, "Party").IsCurrentLocation);

			PartyTestUtil.ClickInMouseMode(Location(page, "Party"));
			Assert.True(EngineLoop.RunUntil(() => !page.OnStage, 120), "picking the current world did not close the map");
			Assert.Equal("Party", FApp.World.ProtoWorld.Name);

			PartyTestUtil.InteractToward(KeyCode.S);
			Assert.True(EngineLoop.RunUntil(() => page.OnStage, 60), "the sign did not open the world map again");
			EngineLoop.Step(60);
			PartyTestUtil.ClickInMouseMode(Location(page, "Start"));
			Assert.Equal(FPageWorldMap.eState.Travel, page.State);
			Assert.True(EngineLoop.RunUntil(() => FApp.World == null || FApp.World.ProtoWorld.Name == "Start", 900), "the travel did not start the start world");
			WorldTestHelpers.WaitForWorld();
			Assert.Equal("Start", FApp.World.ProtoWorld.Name);
			Assert.False(page.OnStage);
		}
		finally
		{
			PartyTestUtil.Cleanup();
		}
	}
}
