using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldMoveTests
{
	// The walk key (Rewired WalkHoriz, D) steers the player's unit: right on screen is +x +z
	// in the world. A click on a tile walks the unit there, its tile and room following: into the
	// Chapter1 room on (4, 1), whose trigger starts chapter 1.
	[Fact]
	public void WalkKeyAndClickMoveThePlayersUnit()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			FUnit unit = WorldTestHelpers.PlayerUnit();
			Vector3 start = unit.SimPosition;
			WorldTestHelpers.HoldKey(KeyCode.D, 20);
			Vector3 moved = unit.SimPosition;
			Assert.True(moved.x > start.x + 0.1f && moved.z > start.z + 0.1f, "the unit did not move right (+x +z): " + start + " -> " + moved);

			// The opposite key walks back.
			WorldTestHelpers.HoldKey(KeyCode.A, 20);
			Assert.True(unit.SimPosition.x < moved.x - 0.1f && unit.SimPosition.z < moved.z - 0.1f, "the unit did not move left: " + moved + " -> " + unit.SimPosition);

			ClickTile(4, 1);
			Assert.True(EngineLoop.RunUntil(() => unit.TilePosition == new FPoint2(4, 1), 300), "the click did not walk the unit to (4, 1): " + unit.TilePosition);
			Assert.Equal("Chapter1", unit.Room.Name);
			Assert.True(EngineLoop.RunUntil(() => FApp.PlayerData.LastChapterStarted == 1, 120), "the room's trigger did not fire");
			Assert.True(EngineLoop.RunUntil(() => !FPageWorld.ChapterTitleCamera.activeSelf, 400), "the chapter title did not clear");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
			FApp.PlayerData.LastChapterStarted = -1;
		}
	}

	// The click's path leads round what stands in the way: in LogicYard the push crate on
	// (10, 4) blocks the row z = 4 between the player on (7, 4) and the clicked tile (12, 4).
	[Fact]
	public void ClickWalksThePlayersUnitRoundTheCrate()
	{
		LogicTestHelpers.LoadWorld("LogicYard");
		try
		{
			FUnit unit = WorldTestHelpers.PlayerUnit();
			FPoint2 crate = LogicTestHelpers.Device("Crate").TilePosition;
			Assert.Equal(new FPoint2(10, 4), crate);
			bool onCrate = false;
			ClickTile(12, 4);
			Assert.True(EngineLoop.RunUntil(() => (onCrate |= unit.TilePosition == crate) || unit.TilePosition == new FPoint2(12, 4), 400), "the click did not walk the unit to (12, 4): " + unit.TilePosition);
			Assert.False(onCrate, "the unit walked through the crate");
			Assert.Equal(new FPoint2(10, 4), LogicTestHelpers.Device("Crate").TilePosition);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	/// <summary>
	/// Moves the mouse over the centre of the tile as the world's camera shows it and clicks the
	/// left button there.
	/// </summary>
	static void ClickTile(int x, int z)
	{
		Vector3 screen = FApp.World.SoloCamera.Camera.WorldToScreenPoint(FWorld.TileCenterToVis(x, z));
		Input.SimulateMousePosition(new Vector3(screen.x, screen.y, 0f));
		EngineLoop.Step(2);
		Input.SimulateClick(0);
		EngineLoop.Step();
	}

	// The map's border row (z = 4) is an impassable tile: walking into it for a long time leaves the
	// unit on the floor in front of it.
	[Fact]
	public void WalkingStopsAtAnImpassableTile()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			FUnit unit = WorldTestHelpers.PlayerUnit();
			Assert.False(FApp.World.CheckTileTerrainPassability(new FPoint2(4, 4)));
			WorldTestHelpers.HoldKey(KeyCode.D, 300);
			Vector3 end = unit.SimPosition;
			Assert.True(end.z < 4f, "the unit walked into the impassable row: " + end);
			Assert.True(FApp.World.CheckTileTerrainPassability(unit.TilePosition), "the unit stands on " + unit.TilePosition);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
