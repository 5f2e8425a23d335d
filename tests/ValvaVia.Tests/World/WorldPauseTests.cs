using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldPauseTests
{
	// The menu key (Rewired OptionsMenu) pauses the world under the pause page; Resume goes
	// on; Escape toggles the page too.
	[Fact]
	public void MenuKeyPausesAndResumeGoesOn()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			FUnit unit = WorldTestHelpers.PlayerUnit();
			Input.SimulateKeyPress(KeyCode.P);
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.PagePause.OnStage, 60), "the menu key did not open the pause page");
			Assert.True(FApp.World.Paused);

			// Paused: walking does nothing.
			Vector3 before = unit.SimPosition;
			WorldTestHelpers.HoldKey(KeyCode.D, 20);
			Assert.Equal(before, unit.SimPosition);

			EngineLoop.Step(30);
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(FApp.HUD.PagePause, "mResumeButton"));
			Assert.True(EngineLoop.RunUntil(() => !FApp.HUD.PagePause.OnStage, 120), "Resume did not close the pause page");
			Assert.False(FApp.World.Paused);
			WorldTestHelpers.HoldKey(KeyCode.D, 20);
			Assert.NotEqual(before, unit.SimPosition);

			// Escape opens the page and, on the page, closes it again.
			Input.SimulateKeyPress(KeyCode.Escape);
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.PagePause.OnStage, 60), "Escape did not open the pause page");
			EngineLoop.Step(30);
			Input.SimulateKeyPress(KeyCode.Escape);
			Assert.True(EngineLoop.RunUntil(() => !FApp.HUD.PagePause.OnStage && !FApp.World.Paused, 120), "Escape did not resume");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
