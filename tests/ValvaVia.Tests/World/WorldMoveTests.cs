using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldMoveTests
{
	// Job 30: the walk key (Rewired WalkHoriz, D) steers the player's unit: right on screen is +x +z
	// in the world.
	[Fact]
	public void WalkKeyMovesThePlayersUnit()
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
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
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
