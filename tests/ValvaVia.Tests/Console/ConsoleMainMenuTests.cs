using UnityEngine;
using Xunit;

[Collection("Game")]
public class ConsoleMainMenuTests
{
	[Fact]
	public void MainMenuShowsButtonsAndOptionsOpensAndCloses()
	{
		FHUD hud = FApp.HUD;
		FPageMainMenu menu = hud.PageMainMenu;
		Assert.True(menu.OnStage);
		Assert.Same(menu, hud.TopPage);

		FUIButtonSelection options = WorldTestHelpers.Field<FUIButtonSelection>(menu, "mOptionsButton");
		Assert.Equal("Reset and Play", WorldTestHelpers.Field<FUIButtonSelection>(menu, "mResetAndPlayButton").Text);
		Assert.StartsWith("ELIMINATOR", WorldTestHelpers.Field<FUIButtonSelection>(menu, "mNewEliminatorGameButton").Text);
		Assert.Equal("Options", options.Text);
		Assert.Equal("Quit", WorldTestHelpers.Field<FUIButtonSelection>(menu, "mQuitButton").Text);
		Assert.True(options.OnStage);

		WorldTestHelpers.Click(options);
		Assert.True(EngineLoop.RunUntil(() => hud.PagePregameOptions.OnStage, 120), "Options did not open the pregame options page");
		Assert.Same(hud.PagePregameOptions, hud.TopPage);
		// The panel slides in for 0.2 s.
		EngineLoop.Step(30);

		FUIButton close = WorldTestHelpers.Field<FUIButton>(hud.PagePregameOptions, "mCloseButton");
		WorldTestHelpers.Click(close);
		Assert.True(EngineLoop.RunUntil(() => !hud.PagePregameOptions.OnStage, 120), "Back did not close the pregame options page");
		Assert.Same(menu, hud.TopPage);
		Assert.True(menu.OnStage);
	}
}
