using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicChestTests
{
	// The Interact key opens the chest (FUnitAIChest2), which rolls its loot table once:
	// one coin lands beside it. The chest opens one way, so it cannot be worked again and no more
	// loot comes out.
	[Fact]
	public void ChestOpensOnceAndRollsItsLootOnce()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FLogicChunkOpenable lid = LogicTestHelpers.Chunk<FLogicChunkOpenable>("Chest");
			Assert.Equal(0, LogicTestHelpers.CountUnits("LogicCoin"));
			LogicTestHelpers.StandOn(2, 2);

			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkOpenable.eState.Open, lid.State);
			Assert.Equal(1, LogicTestHelpers.CountUnits("LogicCoin"));
			Assert.False(LogicTestHelpers.Chunk<FLogicChunkInteractable>("Chest").Enabled);

			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkOpenable.eState.Open, lid.State);
			Assert.Equal(1, LogicTestHelpers.CountUnits("LogicCoin"));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
