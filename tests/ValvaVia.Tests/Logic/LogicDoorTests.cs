using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicDoorTests
{
	// A door with an item requirement (FLogicChunkItemRequirement, params on the placement:
	// ItemType LogicKey, ConsumeItems) stays shut and says what it needs while the player lacks the
	// key; with the key in the inventory the Interact key opens it and uses the key up. The door
	// opens one way only, so its interactable is disabled once it is open.
	[Fact]
	public void KeyDoorStaysShutWithoutTheKeyAndOpensWithIt()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("KeyDoor");
			LogicTestHelpers.StandOn(2, 6);

			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			Assert.Equal(FLogicChunkItemRequirement.eState.Incomplete, LogicTestHelpers.Chunk<FLogicChunkItemRequirement>("KeyDoor").State);
			Assert.Contains("It needs the Lab Key.", LogicTestHelpers.Bubbles(player));

			FProtoUnit key = FProtoUnitManager.GetProtoUnit("LogicKey");
			Assert.True(player.Inventory.AddAndCreateItem(key, 1, true));
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);
			Assert.Equal(0, player.Inventory.GetQuantity(key));
			Assert.False(LogicTestHelpers.Chunk<FLogicChunkInteractable>("KeyDoor").Enabled);
			Assert.False(LogicTestHelpers.Device("KeyDoor").Obstructs);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A door with a powerable chunk says it has no power and stays shut; the
	// switch across the room sends PowerOn through its signal (Activated -> PowerDoor.PowerOn), and
	// then the same key press opens the door, and the next one closes it again.
	[Fact]
	public void PowerDoorOpensOnlyOncePowered()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("PowerDoor");
			LogicTestHelpers.StandOn(8, 6);
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			Assert.Contains("It has no power.", LogicTestHelpers.Bubbles(player));

			LogicTestHelpers.StandOn(8, 2);
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkSwitch.eState.On, LogicTestHelpers.Chunk<FLogicChunkSwitch>("PowerSwitch").State);
			Assert.Equal(FLogicChunkPowerable.eState.PoweredOn, LogicTestHelpers.Chunk<FLogicChunkPowerable>("PowerDoor").State);

			LogicTestHelpers.StandOn(8, 6);
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			Assert.True(LogicTestHelpers.Device("PowerDoor").Obstructs);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
