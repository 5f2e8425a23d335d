using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicYardTests
{
	// Each press of the Interact key turns the statue (FUnitAITurnable + FLogicChunkFacing,
	// starting North from its params) a quarter clockwise and turns the unit with it; facing South
	// its signal opens the door, and facing West the next one closes it.
	[Fact]
	public void TurningTheStatueSouthOpensItsDoor()
	{
		LogicTestHelpers.LoadWorld("LogicYard");
		try
		{
			FUnit statue = LogicTestHelpers.Device("Statue");
			FLogicChunkFacing facing = LogicTestHelpers.Chunk<FLogicChunkFacing>("Statue");
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("StatueDoor");
			Assert.Equal(FLogicChunkFacing.eFacing.North, facing.Facing);
			LogicTestHelpers.StandOn(2, 2);

			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkFacing.eFacing.East, facing.Facing);
			Assert.Equal(FAnim2DEntry.AnimFacing.DownRight, statue.Facing);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkFacing.eFacing.South, facing.Facing);
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkFacing.eFacing.West, facing.Facing);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The hands' Push spell (FEffectPush -> FUnitActionPush) slides a pushable crate one
	// tile straight away from the player.
	[Fact]
	public void PushingTheCrateSlidesItOneTile()
	{
		LogicTestHelpers.LoadWorld("LogicYard");
		try
		{
			FUnit crate = LogicTestHelpers.Device("Crate");
			Assert.Equal(new FPoint2(10, 4), crate.TilePosition);
			LogicTestHelpers.StandOn(10, 3);
			LogicTestHelpers.Interact(120);
			Assert.Equal(new FPoint2(10, 5), crate.TilePosition);
			Assert.True(Vector3.Distance(FWorld.TileCenterToSim(10, 5), crate.SimPosition) < 0.01f, "the crate is off the tile centre: " + crate.SimPosition);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A goo pile (FUnitAIGooPile) roots a player character who walks onto it, bursts three
	// seconds later and lets go. A bomb (FUnitAIPlaceableBomb with FLogicChunkSelfDestruct, 3 s
	// countdown) removes itself when its countdown runs out.
	[Fact]
	public void GooPileRootsThePlayerAndTheBombGoesOff()
	{
		LogicTestHelpers.LoadWorld("LogicYard");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit bomb = LogicTestHelpers.Device("Bomb");
			Assert.True(bomb.IsAliveAndWell);

			LogicTestHelpers.StandOn(12, 1);
			Assert.True(LogicTestHelpers.WalkUntil(() => player.TilePosition == new FPoint2(13, 1), 60, KeyCode.S, KeyCode.D), "did not reach the goo: " + player.TilePosition);
			EngineLoop.Step(5);
			Assert.True(player.IsRooted);
			Assert.False(LogicTestHelpers.WalkUntil(() => player.TilePosition != new FPoint2(13, 1), 30, KeyCode.W, KeyCode.A), "walked out of the goo");

			Assert.True(EngineLoop.RunUntil(() => !player.IsRooted, 400), "the goo did not let go");
			Assert.Null(FApp.World.GetUnitByUniqueName("Goo"));
			Assert.True(EngineLoop.RunUntil(() => FApp.World.GetUnitByUniqueName("Bomb") == null, 400), "the bomb did not go off");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A goo pile saved and loaded while it roots the player still bursts on time and lets go.
	[Fact]
	public void GooPileSavedAndLoadedWhileRootingStillBursts()
	{
		LogicTestHelpers.LoadWorld("LogicYard");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit goo = LogicTestHelpers.Device("Goo");
			LogicTestHelpers.StandOn(12, 1);
			Assert.True(LogicTestHelpers.WalkUntil(() => player.TilePosition == new FPoint2(13, 1), 60, KeyCode.S, KeyCode.D), "did not reach the goo: " + player.TilePosition);
			EngineLoop.Step(5);
			Assert.True(player.IsRooted);

			FUnitAI loaded = WorldTestHelpers.SaveAndLoad(goo.AI, goo);
			typeof(FUnit).GetField("mAI", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(goo, loaded);
			Assert.True(EngineLoop.RunUntil(() => !player.IsRooted, 400), "the loaded goo did not let go");
			Assert.Null(FApp.World.GetUnitByUniqueName("Goo"));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
