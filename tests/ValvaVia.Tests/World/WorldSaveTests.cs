using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class WorldSaveTests
{
	// The autosave (its interval shortened through the config value) writes the
	// game; after quitting, the main menu's Continue loads the slot and puts the player's unit back
	// where it was saved. Twice over, each unit comes back once: the count of each proto, and of
	// those held in inventories (the characters' hands and fists), stays as it was.
	[Fact]
	public void AutosaveThenContinueRestoresThePlayersPosition()
	{
		float autoSaveTime = FConfig.AutoSaveGameMinTime;
		FConfig.AutoSaveGameMinTime = 2f;
		try
		{
			WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
			string units = UnitCounts();
			for (int i = 0; i < 2; i++)
			{
				FUnit unit = WorldTestHelpers.PlayerUnit();
				WorldTestHelpers.HoldKey(KeyCode.D, 15);
				Vector3 saved = unit.SimPosition;
				FNode autosave = WorldTestHelpers.Field<FNode>(FApp.PageWorld, "mAutosave");
				Assert.True(EngineLoop.RunUntil(() => autosave.OnStage, 300), "no autosave");
				WorldTestHelpers.QuitToMainMenu();

				FPageMainMenu menu = FApp.HUD.PageMainMenu;
				FUIButton continueButton = WorldTestHelpers.Field<FUIButton>(menu, "mContinueButton");
				Assert.True(continueButton.OnStage, "no Continue button after a save");
				WorldTestHelpers.Click(continueButton);
				WorldTestHelpers.WaitForWorld();
				Vector3 loaded = WorldTestHelpers.PlayerUnit().SimPosition;
				Assert.True(Vector3.Distance(saved, loaded) < 0.01f, "continued at " + loaded + ", saved at " + saved);
				Assert.Equal(units, UnitCounts());
			}
		}
		finally
		{
			FConfig.AutoSaveGameMinTime = autoSaveTime;
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The autosave clock stands still while the game is paused, so no autosave happens
	// under the pause page; after Resume it comes.
	[Fact]
	public void NoAutosaveWhilePaused()
	{
		float autoSaveTime = FConfig.AutoSaveGameMinTime;
		FConfig.AutoSaveGameMinTime = 3f;
		try
		{
			WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
			FNode autosave = WorldTestHelpers.Field<FNode>(FApp.PageWorld, "mAutosave");
			WorldTestHelpers.OpenPause();
			Assert.False(EngineLoop.RunUntil(() => autosave.OnStage, 400), "autosaved while paused");
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(FApp.HUD.PagePause, "mResumeButton"));
			Assert.True(EngineLoop.RunUntil(() => autosave.OnStage, 400), "no autosave after resuming");
		}
		finally
		{
			FConfig.AutoSaveGameMinTime = autoSaveTime;
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A copy of the campaign keeps the conversation lines and cinematic scenes it was taken with
	// while the original's sets are cleared and refilled, as collating a save does.
	[Fact]
	public void CampaignCopyKeepsItsConversationAndCinematicProgress()
	{
		FFateSaveGameCampaign campaign = new FFateSaveGameCampaign();
		campaign.ConversationLineExecutes.Add("Line");
		FFateSaveGameCampaign copy = campaign.DeepCopy();
		campaign.ConversationLineExecutes.Clear();
		campaign.CinematicScenesPlayed.Add("Scene");
		Assert.Contains("Line", copy.ConversationLineExecutes);
		Assert.False(copy.HasPlayedCinematicScene("Scene"));
	}

	// Per proto of the world's units: how many there are, and how many of them are held.
	static string UnitCounts()
	{
		return string.Join(" ", FApp.World.Units.Values.GroupBy(u => u.ProtoUnitName).OrderBy(g => g.Key)
			.Select(g => g.Key + "=" + g.Count() + "/" + g.Count(u => u.IsInInventory)));
	}
}
