using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldChapterTests
{
	// Walking into the Chapter1 room fires the map's chapter trigger (a chapter save and
	// LastChapterStarted = 1); later, Options → Restart Chapter → Yes starts the game from that
	// chapter save.
	[Fact]
	public void RestartChapterStartsFromTheChapterSave()
	{
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			Assert.Equal(-1, FApp.PlayerData.LastChapterStarted);
			FUnit unit = WorldTestHelpers.PlayerUnit();
			WorldTestHelpers.HoldKey(KeyCode.S, 60);
			Assert.Equal(new FPoint2(4, 1), unit.TilePosition);
			Assert.True(EngineLoop.RunUntil(() => FApp.PlayerData.LastChapterStarted == 1, 120), "the chapter trigger did not fire");
			Assert.True(EngineLoop.RunUntil(() => !FPageWorld.ChapterTitleCamera.activeSelf, 400), "the chapter title did not clear");
			WorldTestHelpers.HoldKey(KeyCode.W, 60);
			Assert.NotEqual(new FPoint2(4, 1), unit.TilePosition);
			WorldTestHelpers.QuitToMainMenu();

			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(FApp.HUD.PageMainMenu, "mOptionsButton"));
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.PagePregameOptions.OnStage, 120));
			EngineLoop.Step(30);
			FUIButton restart = WorldTestHelpers.Field<FUIButton>(FApp.HUD.PagePregameOptions, "mRestartChapterButton");
			Assert.True(restart.OnStage, "no Restart Chapter button");
			WorldTestHelpers.Click(restart);
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 120));
			WorldTestHelpers.AnswerTopDialog(true);
			WorldTestHelpers.WaitForWorld();
			Assert.Equal(new FPoint2(4, 1), WorldTestHelpers.PlayerUnit().TilePosition);
			Assert.True(EngineLoop.RunUntil(() => !FPageWorld.ChapterTitleCamera.activeSelf, 400), "the chapter title did not clear");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
			// Leave no chapter behind for the options page of later tests (a new game clears it too).
			FApp.PlayerData.LastChapterStarted = -1;
		}
	}
}
