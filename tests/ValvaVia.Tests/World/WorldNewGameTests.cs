using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldNewGameTests
{
	// Main menu → Reset and Play → Easy reaches a playable world with the new
	// game's two characters; the chosen difficulty is in the game state variables and picks the
	// Easy tuning of Data/GameVariables.
	[Fact]
	public void ResetAndPlayOnEasyReachesAPlayableWorld()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Easy);
		try
		{
			FWorld world = FApp.World;
			Assert.Equal("Start", world.ProtoWorld.Name);
			Assert.Equal("Hopper", world.SoloUnit.ProtoUnitName);
			Assert.Equal("Joyce", world.CoopUnit.ProtoUnitName);
			Assert.Equal(new FPoint2(3, 2), world.SoloUnit.TilePosition);
			Assert.NotEqual(world.SoloUnit.TilePosition, world.CoopUnit.TilePosition);
			Assert.False(FApp.HUD.PageMainMenu.OnStage);

			Assert.Equal(FWorld.GameDifficultyLevel.Easy, FApp.PlayerMeta.GetDifficultyLevel());
			Assert.Equal(75, FApp.PlayerMeta.GetVariable(FWorld.cDifficultyLevelHealthMultiplier).Value);
			Assert.Equal(75, FApp.PlayerMeta.GetVariable(FWorld.cDifficultyLevelDamageMultiplier).Value);
			Assert.Equal(5f, world.SoloUnit.Player.GetMedkitCooldown());
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
		// A new game is saved at once, so the menu now offers Continue.
		Assert.True(WorldTestHelpers.Field<FUIButton>(FApp.HUD.PageMainMenu, "mContinueButton").OnStage);
	}

	// With a saved game, Reset and Play asks first: No leaves the menu as it was; Yes opens the
	// difficulty chooser, and closing that (Escape) starts nothing.
	[Fact]
	public void ResetAndPlayOverASaveAsksFirst()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		WorldTestHelpers.QuitToMainMenu();
		FPageMainMenu menu = FApp.HUD.PageMainMenu;
		FUIButton resetAndPlay = WorldTestHelpers.Field<FUIButton>(menu, "mResetAndPlayButton");

		WorldTestHelpers.Click(resetAndPlay);
		Assert.True(FApp.HUD.TopPage is FPageOkDialog, "no confirmation over an existing save");
		WorldTestHelpers.AnswerTopDialog(false);
		EngineLoop.Step(30);
		Assert.False(FApp.HUD.PageGameModeChooser.OnStage);
		Assert.Same(menu, FApp.HUD.TopPage);
		Assert.True(FFateSaveGameManager.CurrentGameExists(false));

		WorldTestHelpers.Click(resetAndPlay);
		WorldTestHelpers.AnswerTopDialog(true);
		Assert.True(EngineLoop.RunUntil(() => FApp.HUD.PageGameModeChooser.OnStage, 120));
		EngineLoop.Step(30);
		Input.SimulateKeyPress(KeyCode.Escape);
		Assert.True(EngineLoop.RunUntil(() => !FApp.HUD.PageGameModeChooser.OnStage, 120), "Escape did not close the chooser");
		EngineLoop.Step(120);
		Assert.Null(FApp.World);
		Assert.Same(menu, FApp.HUD.TopPage);
	}
}
