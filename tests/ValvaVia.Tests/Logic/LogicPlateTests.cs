/*
 * Checks that the pressure plate holds its door open only while the player stands on it: the
 * player is set beside the plate, walks onto it with the walk keys, and then walks off, with the
 * plate and door states checked after each walk.
 */
using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicPlateTests
{
	// Walking onto the pressure plate (FUnitAIPressurePlate2 + FLogicChunkPressurePlate)
	// presses it, and its Pressed signal opens the door; walking off releases it and the door
	// closes again.
	[Fact]
	public void StandingOnThePlateHoldsItsDoorOpen()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FLogicChunkPressurePlate plate = LogicTestHelpers.Chunk<FLogicChunkPressurePlate>("Plate");
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("PlateDoor");
			LogicTestHelpers.StandOn(17, 2);
			Assert.Equal(FLogicChunkPressurePlate.eState.Released, plate.State);

			// S + A walks along -z, so from (17, 2) the first tile reached is the plate at (17,
			// 1).
			Assert.True(LogicTestHelpers.WalkUntil(() => player.TilePosition == new FPoint2(17, 1), 120, KeyCode.S, KeyCode.A), "did not reach the plate: " + player.TilePosition);
			EngineLoop.Step(10);
			// Checked again after the settling frames, since the plate only stays pressed while
			// the player remains on this tile.
			Assert.Equal(new FPoint2(17, 1), player.TilePosition);
			Assert.Equal(FLogicChunkPressurePlate.eState.Pressed, plate.State);
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);

			// W + D walks along +z; z >= 3 is past the starting tile, so the player has surely
			// left the plate.
			Assert.True(LogicTestHelpers.WalkUntil(() => player.TilePosition.z >= 3, 120, KeyCode.W, KeyCode.D), "did not leave the plate: " + player.TilePosition);
			EngineLoop.Step(10);
			Assert.Equal(FLogicChunkPressurePlate.eState.Released, plate.State);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
