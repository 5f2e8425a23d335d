using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyCoopTests
{
	static FRewiredPlayer Rewired(Rewired.Player player)
	{
		return FInputManager.GetFRewiredPlayerFromRewiredPlayer(player);
	}

	static FNode PauseButton(string name)
	{
		return WorldTestHelpers.Field<FNode>(FApp.HUD.PagePause, name);
	}

	static void ClosePause()
	{
		PartyTestUtil.Press(KeyCode.Escape, 30);
		Assert.True(EngineLoop.RunUntil(() => !FApp.HUD.PagePause.OnStage, 120), "the pause page did not close");
	}

	// The pause page offers player B's join button only to a second controller, and the
	// input stand-in has one keyboard and no joystick, so in keyboard play there is neither a join
	// nor a drop-out button. Once both players are joined (FRewiredPlayer.Join, what a second pad's
	// join does), the game is co-op (FApp.OnJoinStateChanged): player B controls the buddy and the
	// split cameras are on (FWorld.OnCoopChanged, ActivateCoopCameras); player B's drop-out button
	// on the pause page ends it again.
	[Fact]
	public void PauseJoinButtonsAndCoopSwitch()
	{
		FRewiredPlayer playerA = Rewired(FInputManager.RewiredPlayerForHumanPlayerA);
		FRewiredPlayer playerB = Rewired(FInputManager.RewiredPlayerForHumanPlayerB);
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			Assert.Equal(0, FInputManager.RewiredPlayerForHumanPlayerB.controllers.joystickCount);
			WorldTestHelpers.OpenPause();
			Assert.False(PauseButton("mPlayerAJoinUnjoinButton").OnStage);
			Assert.False(PauseButton("mPlayerBJoinUnjoinButton").OnStage, "a join button without a second controller");
			ClosePause();
			Assert.False(FApp.IsCoOp);

			FPlayer coopPlayer = FApp.World.GetPlayer(FApp.World.CoopPlayerID);
			// Keys, not the mouse, from here on (see below).
			PartyTestUtil.Press(KeyCode.P, 30);
			ClosePause();
			Assert.True(FInputManager.GamepadMode);
			playerA.Join();
			playerB.Join();
			EngineLoop.Step(5);
			Assert.True(FApp.IsCoOp);
			Assert.True(FApp.World.CoopCamerasActive, "no split cameras");
			Assert.Equal(FPlayer.Types.Human, coopPlayer.Type);
			Assert.IsType<FUnitAIControlUnit>(coopPlayer.ControlUnit.AI);

			// Mouse input drops player B (FPageWorld.SyncInputMode), so the pause page is worked
			// with the keys: P opens it, S moves down to player B's drop-out button, Space presses it.
			PartyTestUtil.Press(KeyCode.P, 30);
			Assert.True(FApp.HUD.PagePause.OnStage, "P did not open the pause page");
			Assert.True(PauseButton("mPlayerAJoinUnjoinButton").OnStage);
			FNode buttonB = PauseButton("mPlayerBJoinUnjoinButton");
			Assert.True(buttonB.OnStage);
			FUIButtonSelectionNode buttons = WorldTestHelpers.Field<FUIButtonSelectionNode>(FApp.HUD.PagePause, "mButtons");
			for (int i = 0; i < 10 && buttons.SelectedButton != buttonB; i++)
			{
				WorldTestHelpers.HoldKey(KeyCode.S, 2);
				EngineLoop.Step(20);
			}
			Assert.Same(buttonB, buttons.SelectedButton);
			PartyTestUtil.Press(KeyCode.Space, 10);
			Assert.False(playerB.IsJoined);
			Assert.False(FApp.IsCoOp);
			Assert.False(FApp.World.CoopCamerasActive);
			Assert.Equal(FPlayer.Types.Bot, coopPlayer.Type);
			Assert.IsType<FUnitAIBuddy>(coopPlayer.ControlUnit.AI);
			Assert.False(PauseButton("mPlayerBJoinUnjoinButton").OnStage);
			ClosePause();
		}
		finally
		{
			if (playerB.IsJoined) playerB.Unjoin();
			if (playerA.IsJoined) playerA.Unjoin();
			PartyTestUtil.Cleanup();
		}
	}
}
