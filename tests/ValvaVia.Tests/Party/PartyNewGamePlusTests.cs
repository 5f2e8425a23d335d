using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyNewGamePlusTests
{
	static FUIButton MenuButton(string name)
	{
		return WorldTestHelpers.Field<FUIButton>(FApp.HUD.PageMainMenu, name);
	}

	// The New Game+ ("Eliminator") button is locked until the story's end (world PartyEnd,
	// FEffectUnlockNewGamePlus) unlocks it; an NG+ game starts with every character. When Hopper
	// dies there, the game-over page's Quit locks him for good (per-character permadeath) and
	// saves with the next character; Continue then offers the save slots (FPageSaveSlotChooser),
	// which Escape closes again, and the NG+ slot goes on without Hopper.
	[Fact]
	public void NewGamePlusUnlocksAndLocksDeadCharacters()
	{
		try
		{
			Assert.False(FApp.PlayerData.NewGamePlusAvailable);
			WorldTestHelpers.Click(MenuButton("mNewEliminatorGameButton"));
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 120), "no locked notice");
			WorldTestHelpers.AnswerTopDialog(true);
			Assert.Null(FApp.World);
			Assert.False(FApp.HUD.PageGameModeChooser.OnStage);

			ScriptTestUtil.LoadMap("PartyEnd");
			Assert.True(FApp.PlayerData.NewGamePlusAvailable, "the story's end did not unlock New Game+");
			WorldTestHelpers.QuitToMainMenu();

			WorldTestHelpers.Click(MenuButton("mNewEliminatorGameButton"));
			if (EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 30))
			{
				WorldTestHelpers.AnswerTopDialog(true);
			}
			FPageGameModeChooser chooser = FApp.HUD.PageGameModeChooser;
			Assert.True(EngineLoop.RunUntil(() => chooser.OnStage, 120), "the game mode chooser did not open");
			Assert.True(chooser.NewGamePlusMode);
			EngineLoop.Step(30);
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(chooser, "mDifficultyStandardButton"));
			WorldTestHelpers.WaitForWorld();
			Assert.True(FApp.PlayerMeta.IsNewGamePlus);
			Assert.Equal(new[] { "Hopper", "Joyce", "Nancy" }, FApp.PlayerMeta.UnlockedPlayerCharacters.ToArray());
			Assert.True(PartyTestUtil.PageWorldField<FNode>("mNGPlusTimerNode").OnStage, "no NG+ timer");

			FUnit hopper = WorldTestHelpers.PlayerUnit();
			Assert.Equal("Hopper", hopper.ProtoUnitName);
			hopper.TakeDamage(null, FDamageTypeManager.GetDamageTypeByName("Normal").ID, 1000f);
			FPageGameOver gameOver = FApp.HUD.PageGameOver;
			Assert.True(EngineLoop.RunUntil(() => gameOver.OnStage, 900), "no game-over page");
			EngineLoop.Step(200);
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(gameOver, "mQuitButton"));
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 120), "no quit question");
			EngineLoop.Step(30);
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(FApp.HUD.TopPage, "mButton0"));
			// Yes saves the NG+ game on its own thread, then quits. The game's frames take wall-clock
			// time, so the save is done before the quit's load screen ends; the stand-in's frames
			// take none, so no frame runs until the save threads are done.
			WorldTestHelpers.WaitForSaveThreads();
			Assert.True(EngineLoop.RunUntil(() => FApp.World == null && FApp.HUD.TopPage == FApp.HUD.PageMainMenu, 1200), "did not quit to the main menu");
			EngineLoop.Step(30);

			// An NG+ save exists: Continue asks which slot to play.
			Assert.True(FFateSaveGameManager.CurrentGameExists(true), "no NG+ save");
			FFateSaveGameManager.RefreshSaveDataState();
			WorldTestHelpers.Click(MenuButton("mContinueButton"));
			FPageSaveSlotChooser slots = FApp.HUD.PageSaveSlotChooser;
			Assert.True(EngineLoop.RunUntil(() => slots.OnStage, 120), "no save slot chooser");
			EngineLoop.Step(30);
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.True(EngineLoop.RunUntil(() => !slots.OnStage, 120), "Escape did not close the save slot chooser");
			Assert.Null(FApp.World);
			WorldTestHelpers.Click(MenuButton("mContinueButton"));
			Assert.True(EngineLoop.RunUntil(() => slots.OnStage, 120), "no save slot chooser");
			EngineLoop.Step(30);
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(slots, "mNewGamePlusButton"));
			WorldTestHelpers.WaitForWorld();
			Assert.True(FApp.PlayerMeta.IsNewGamePlus);
			Assert.DoesNotContain("Hopper", FApp.PlayerMeta.UnlockedPlayerCharacters);
			Assert.NotEqual("Hopper", WorldTestHelpers.PlayerUnit().ProtoUnitName);
		}
		finally
		{
			PartyTestUtil.Cleanup();
			FApp.PlayerData.ClearNewGamePlus();
			FApp.PlayerData.Save();
			FFateSaveGameManager.ResetGame(FFateSaveGameManager.DefaultFilename, true);
			FFateSaveGameManager.RefreshSaveDataState();
			FApp.HUD.PageMainMenu.CheckPlayButtonState();
			EngineLoop.Step(10);
		}
	}
}
