using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicSwitchTests
{
	// The Interact key flips the switch (FUnitAISwitch2 + FLogicChunkSwitch); its
	// Activated and Deactivated pins reach the door across the room through signals
	// (FSignalPlacement -> FSignal), which opens and closes it.
	[Fact]
	public void SwitchOpensAndClosesADoorThroughASignal()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FLogicChunkSwitch lever = LogicTestHelpers.Chunk<FLogicChunkSwitch>("Switch");
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("SwitchDoor");
			Assert.Equal(2, lever.OutgoingSignals.Count);
			LogicTestHelpers.StandOn(11, 2);

			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkSwitch.eState.On, lever.State);
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);

			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkSwitch.eState.Off, lever.State);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A button (FUnitAIButton2 + FLogicChunkButton, AutoReset after 1 s from its placement
	// params) opens its door while pressed; it cannot be pressed again meanwhile, and when it
	// springs back the Released signal closes the door.
	[Fact]
	public void ButtonOpensItsDoorUntilItResetsItself()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FLogicChunkButton button = LogicTestHelpers.Chunk<FLogicChunkButton>("Button");
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("ButtonDoor");
			LogicTestHelpers.StandOn(14, 2);

			LogicTestHelpers.Interact(10);
			Assert.Equal(FLogicChunkButton.eState.Pressed, button.State);
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);
			Assert.False(LogicTestHelpers.Chunk<FLogicChunkInteractable>("Button").Enabled);

			Assert.True(EngineLoop.RunUntil(() => button.State == FLogicChunkButton.eState.Released, 120), "the button did not reset");
			EngineLoop.Step(5);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			Assert.True(LogicTestHelpers.Chunk<FLogicChunkInteractable>("Button").Enabled);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
