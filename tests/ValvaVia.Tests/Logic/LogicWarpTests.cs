using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicWarpTests
{
	// Only a character that can warp gets through. Hopper at the warp (FUnitAIWarp +
	// FLogicChunkWarp) is told he cannot fit and stays. At a vent the Interact key hands control to
	// Joyce, who can, and her Crawl spell (FEffectWarp -> FUnitActionWarp) takes her out beside the
	// other vent (facing Right: the tile east of it). Joyce then uses the warp: the camera pans and
	// she ends up in front of its destination (facing DownRight: the tile east of it).
	[Fact]
	public void OnlyAWarpingCharacterGoesThroughVentsAndWarps()
	{
		LogicTestHelpers.LoadWorld("LogicLab");
		try
		{
			FUnit hopper = WorldTestHelpers.PlayerUnit();
			Assert.Equal("Hopper", hopper.ProtoUnitName);
			LogicTestHelpers.StandOn(3, 3);
			LogicTestHelpers.Interact();
			Assert.Contains("I can't fit in there.", LogicTestHelpers.Bubbles(hopper));
			Assert.Equal(new FPoint2(3, 3), hopper.TilePosition);

			LogicTestHelpers.StandOn(2, 2);
			LogicTestHelpers.Interact(5);
			FUnit joyce = WorldTestHelpers.PlayerUnit();
			Assert.Equal("Joyce", joyce.ProtoUnitName);
			Assert.True(EngineLoop.RunUntil(() => joyce.GetWarpAction() == null, 600), "the crawl did not end");
			Assert.Equal(new FPoint2(8, 1), joyce.TilePosition);
			Assert.True(joyce.GO.FindFirstChild("Vis").activeSelf, "Joyce stayed hidden after the crawl");

			LogicTestHelpers.StandOn(3, 3);
			LogicTestHelpers.Interact();
			// The warp moves her when the camera pan starts and shows her again when it ends.
			Vector3 landing = FWorld.TileCenterToSim(13, 5);
			Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(joyce.SimPosition, landing) < 0.01f, 600), "the warp did not take Joyce over: " + joyce.SimPosition);
			Assert.True(EngineLoop.RunUntil(() => joyce.GO.FindFirstChild("Vis").activeSelf, 600), "Joyce stayed hidden after the warp");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A crawl saved and loaded while the exit vent opens goes on from where it was: the loaded
	// action still knows both vents, and Joyce comes out beside the other one and is shown.
	[Fact]
	public void ACrawlSavedAndLoadedMidwayStillEndsAtTheOtherVent()
	{
		LogicTestHelpers.LoadWorld("LogicLab");
		try
		{
			LogicTestHelpers.StandOn(2, 2);
			LogicTestHelpers.Interact(5);
			FUnit joyce = WorldTestHelpers.PlayerUnit();
			Assert.True(EngineLoop.RunUntil(() => joyce.GetWarpAction() != null, 300), "no crawl began");
			FUnitActionWarp warp = joyce.GetWarpAction();
			Assert.True(EngineLoop.RunUntil(() => warp.State == FUnitActionWarp.States.OpenExit, 300), "the exit vent was not opened");

			// The rest of the world (its units and their logic chunks) is saved along with the action.
			List<object> world = new List<object>();
			foreach (FUnit unit in FApp.World.Units.Values)
			{
				world.Add(unit);
				if (unit.AI != null)
				{
					world.AddRange(unit.AI.LogicChunks);
				}
			}
			FUnitActionWarp loaded = WorldTestHelpers.SaveAndLoad(warp, world.Distinct().ToArray());
			Assert.Equal(warp.State, loaded.State);
			List<FUnitAction> actions = WorldTestHelpers.Field<List<FUnitAction>>(joyce, "mActionList");
			actions[actions.IndexOf(warp)] = loaded;

			Assert.True(EngineLoop.RunUntil(() => joyce.GetWarpAction() == null, 600), "the loaded crawl did not end");
			Assert.True(loaded.IsSuccess, "the loaded crawl failed");
			Assert.Equal(new FPoint2(8, 1), joyce.TilePosition);
			Assert.True(joyce.GO.FindFirstChild("Vis").activeSelf, "Joyce stayed hidden after the loaded crawl");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
