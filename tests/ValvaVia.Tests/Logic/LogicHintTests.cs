using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicHintTests
{
	// Walking up to the sign (placement Quip + QuipProximity 1.5) pops its quip bubble
	// (FWorld.UpdateQuips -> FPanelInteractable) once the player is in range, and the bubble closes
	// by itself. Next to the sign the Interact key casts the hands' Look spell (FEffectShowHint),
	// which shows the sign's hint in a bubble for the player.
	[Fact]
	public void SignBubblesWhenApproachedAndWhenLookedAt()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit sign = LogicTestHelpers.Device("Sign");
			LogicTestHelpers.StandOn(23, 5);
			EngineLoop.Step(10);
			Assert.Empty(LogicTestHelpers.Bubbles(sign));

			Assert.True(LogicTestHelpers.WalkUntil(() => LogicTestHelpers.Bubbles(sign).Count > 0, 120, KeyCode.S, KeyCode.A), "no bubble near the sign: " + player.TilePosition);
			Assert.True(player.GetDistanceToUnit(sign, false) <= 1.5f + 0.1f, "the bubble came too early: " + player.GetDistanceToUnit(sign, false));
			Assert.Contains("Authorised staff only.", LogicTestHelpers.Bubbles(sign));
			Assert.True(EngineLoop.RunUntil(() => LogicTestHelpers.Bubbles(sign).Count == 0, 400), "the bubble did not close");

			LogicTestHelpers.StandOn(23, 2);
			Assert.Empty(LogicTestHelpers.Bubbles(player));
			LogicTestHelpers.Interact(10);
			Assert.Contains("Authorised staff only.", LogicTestHelpers.Bubbles(player));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// An inventory interact node (FPanelInventoryInteractNode, here the inventory's filter)
	// shows the action's glyph and label in gamepad mode and a button once the mouse clicks;
	// clicking the button runs its action (the inventory switches to the gnomes view).
	[Fact]
	public void InventoryInteractNodeFollowsTheInputModeAndRunsItsAction()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			// The I key is a Rewired action, so the game is in gamepad mode when the inventory opens.
			Input.SimulateKeyPress(KeyCode.I);
			EngineLoop.Step(30);
			FNodeInventory inventory = WorldTestHelpers.Field<FNodeInventory>(FApp.PageWorld, "mPlayerOneInventory");
			Assert.True(inventory.OnStage, "the inventory did not open");
			FPanelInventoryInteractNode filter = WorldTestHelpers.Field<FPanelInventoryInteractNode>(inventory, "mFilterButton");
			FUIButton button = WorldTestHelpers.Field<FUIButton>(filter, "mButton");
			FNode controllerNode = WorldTestHelpers.Field<FNode>(filter, "mControllerNode");
			Assert.True(FInputManager.GamepadMode);
			Assert.True(controllerNode.OnStage);
			Assert.False(button.OnStage);

			// The first click leaves gamepad mode: the node swaps its glyph for the button.
			WorldTestHelpers.Click(button);
			Assert.False(FInputManager.GamepadMode);
			Assert.True(button.OnStage);
			Assert.False(controllerNode.OnStage);
			Assert.Equal("Items", WorldTestHelpers.Field<object>(inventory, "mInventoryMode").ToString());
			WorldTestHelpers.Click(button);
			Assert.Equal("Gnomes", WorldTestHelpers.Field<object>(inventory, "mInventoryMode").ToString());

			Input.SimulateKeyPress(KeyCode.Escape);
			Assert.True(EngineLoop.RunUntil(() => !inventory.OnStage, 120), "the inventory did not close");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
