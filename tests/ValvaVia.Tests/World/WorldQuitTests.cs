using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldQuitTests
{
	// Pause → Main Menu asks first; No keeps the game (the closing dialog resumes it), Yes
	// ends the world and shows the main menu.
	[Fact]
	public void MainMenuFromPauseAsksThenLeavesTheWorld()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			FWorld world = FApp.World;
			GameObject unitGO = WorldTestHelpers.PlayerUnit().GO;

			WorldTestHelpers.OpenPause();
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(FApp.HUD.PagePause, "mMainMenuButton"));
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 120));
			WorldTestHelpers.AnswerTopDialog(false);
			EngineLoop.Step(30);
			Assert.Same(world, FApp.World);
			Assert.True(FApp.PageWorld.OnStage);
			Assert.False(FApp.HUD.PageMainMenu.OnStage);

			WorldTestHelpers.QuitToMainMenu();
			Assert.True(world == null, "the world's object was not destroyed");
			Assert.True(unitGO == null, "the player's unit was not destroyed");
			Assert.False(FApp.HUD.PagePause.OnStage);
			Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
