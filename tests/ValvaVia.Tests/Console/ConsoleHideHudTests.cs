using UnityEngine;
using Xunit;

[Collection("Game")]
public class ConsoleHideHudTests
{
	// The U key (FLowPriorityDebugInputHandler) hides the world's HUD and shows it again. The world
	// is started and left through the world tests' own helpers (Reset and Play, Pause → Main Menu).
	[Fact]
	public void UKeyHidesAndShowsTheWorldHud()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		FPageWorld page = FApp.PageWorld;
		try
		{
			Assert.False(page.HideUI);

			Input.SimulateKeyPress(KeyCode.U);
			EngineLoop.Step(3);
			Assert.True(page.HideUI, "U did not hide the HUD");
			Assert.False(page.Visible);

			Input.SimulateKeyPress(KeyCode.U);
			EngineLoop.Step(3);
			Assert.False(page.HideUI, "U did not show the HUD again");
			Assert.True(page.Visible);
		}
		finally
		{
			if (page.HideUI)
			{
				page.TurnOn();
			}
			WorldTestHelpers.QuitToMainMenu();
		}
	}
}
