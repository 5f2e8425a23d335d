using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicBreakTests
{
	// A hit that would be lethal breaks a breakable (FUnitAIBreakable2 +
	// FLogicChunkBreakable) instead of killing it: it shows its Broken animation, drops its death
	// loot once (it is invulnerable, so it never dies) and is no longer attackable, so a second
	// swing finds nothing to hit.
	[Fact]
	public void PunchedBarrelBreaksAndDropsItsLootOnce()
	{
		LogicTestHelpers.LoadWorld("LogicYard");
		try
		{
			FUnit barrel = LogicTestHelpers.Device("Barrel");
			FLogicChunkBreakable breakable = LogicTestHelpers.Chunk<FLogicChunkBreakable>("Barrel");
			LogicTestHelpers.StandOn(2, 6);
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkBreakable.eState.Broken, breakable.State);
			Assert.True(barrel.IsAliveAndWell);
			Assert.False(barrel.IsTag(FSimTagManager.AttackableTagID));
			Assert.Equal(1, LogicTestHelpers.CountUnits("LogicCoin"));

			LogicTestHelpers.Interact();
			Assert.Equal(1, LogicTestHelpers.CountUnits("LogicCoin"));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The boardable window (FUnitAIBoardableWindow) asks for planks and takes the one the
	// player carries; boarded, it cannot be worked again. The broken fuse box (FUnitAIBroken) says
	// which part it needs; fixed with it, its ReqPassed signal opens the door it feeds.
	[Fact]
	public void WindowAndFuseBoxNeedTheirPartsToBeMended()
	{
		LogicTestHelpers.LoadWorld("LogicYard");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FProtoUnit plank = FProtoUnitManager.GetProtoUnit("LogicPlank");
			LogicTestHelpers.StandOn(5, 6);
			LogicTestHelpers.Interact();
			Assert.Contains("I need planks to board this up.", LogicTestHelpers.Bubbles(player));
			Assert.Equal(FLogicChunkItemRequirement.eState.Incomplete, LogicTestHelpers.Chunk<FLogicChunkItemRequirement>("Window").State);
			Assert.True(player.Inventory.AddAndCreateItem(plank, 1, true));
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkItemRequirement.eState.ReqPassed, LogicTestHelpers.Chunk<FLogicChunkItemRequirement>("Window").State);
			Assert.Equal(0, player.Inventory.GetQuantity(plank));
			Assert.False(LogicTestHelpers.Chunk<FLogicChunkInteractable>("Window").Enabled);

			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("FuseDoor");
			LogicTestHelpers.StandOn(8, 6);
			LogicTestHelpers.Interact();
			Assert.Contains("It needs the Fuse.", LogicTestHelpers.Bubbles(player));
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			Assert.True(player.Inventory.AddAndCreateItem(FProtoUnitManager.GetProtoUnit("LogicFuse"), 1, true));
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkItemRequirement.eState.ReqPassed, LogicTestHelpers.Chunk<FLogicChunkItemRequirement>("FuseBox").State);
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
