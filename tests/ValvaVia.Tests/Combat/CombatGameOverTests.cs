using UnityEngine;
using Xunit;

[Collection("Game")]
public class CombatGameOverTests
{
	// The brute in the pit knocks the player out; his death ends in the game over page.
	// Continue loads the current game (saved as the player entered the pit) and starts it again,
	// with the player back on his feet and the brute there once; after the next knock-out, Quit
	// (and Yes) goes to the main menu.
	[Fact]
	public void PlayersDeathShowsGameOverThenContinueOrQuit()
	{
		CombatTestUtil.LoadWorld("CombatPit");
		try
		{
			DieToTheBrute();
			FPageGameOver gameOver = FApp.HUD.PageGameOver;
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButtonSelection>(gameOver, "mContinueButton"));
			Assert.True(EngineLoop.RunUntil(() => !gameOver.OnStage, 120), "Continue did not close the game over page");
			WorldTestHelpers.WaitForWorld();
			Assert.Equal("CombatPit", FApp.World.WorldName);
			FUnit player = WorldTestHelpers.PlayerUnit();
			Assert.True(player.IsAliveAndWell);
			Assert.Equal(100f, player.Hitpoints);
			Assert.Equal(500f, CombatTestUtil.Unit("Brute1").Hitpoints);
			Assert.Single(FApp.World.Units.Values, u => u.ProtoUnitName == "CombatBrute");

			DieToTheBrute();
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButtonSelection>(gameOver, "mQuitButton"));
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 120), "Quit did not ask");
			WorldTestHelpers.AnswerTopDialog(true);
			Assert.True(EngineLoop.RunUntil(() => FApp.World == null && FApp.HUD.TopPage == FApp.HUD.PageMainMenu, 1200), "Quit did not return to the main menu");
			EngineLoop.Step(30);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A trigger makes Barb the player's escort (FEffectMakeEscort: buddy AI, the
	// player's escort unit); when the thug knocks her out, the game is over too, for the friend.
	[Fact]
	public void EscortsDeathShowsGameOverForTheFriend()
	{
		CombatTestUtil.LoadWorld("CombatEscort");
		try
		{
			FUnit barb = CombatTestUtil.Unit("Barb");
			Assert.IsType<FUnitAIBuddy>(barb.AI);
			Assert.Same(barb, WorldTestHelpers.PlayerUnit().Player.EscortUnit);

			Assert.True(EngineLoop.RunUntil(() => !barb.IsAliveAndWell, 900), "the thug did not knock Barb out");
			FPageGameOver gameOver = FApp.HUD.PageGameOver;
			Assert.True(EngineLoop.RunUntil(() => gameOver.OnStage, 900), "no game over page");
			Assert.Equal(FLoc.GetString("GameOver.BuddyDied"), WorldTestHelpers.Field<FLabel>(gameOver, "mTitleLabel").Text);
			Assert.True(EngineLoop.RunUntil(() => WorldTestHelpers.Field<bool>(gameOver, "mAllowButtonPress"), 600), "the game over buttons stayed locked");
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButtonSelection>(gameOver, "mQuitButton"));
			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 120), "Quit did not ask");
			WorldTestHelpers.AnswerTopDialog(true);
			Assert.True(EngineLoop.RunUntil(() => FApp.World == null && FApp.HUD.TopPage == FApp.HUD.PageMainMenu, 1200), "Quit did not return to the main menu");
			EngineLoop.Step(30);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// Walks up to the brute, which knocks the player out; waits for the game over page and for
	// its buttons to take input.
	static void DieToTheBrute()
	{
		FUnit player = WorldTestHelpers.PlayerUnit();
		FUnit brute = CombatTestUtil.Unit("Brute1");
		Assert.True(CombatTestUtil.WalkTo(brute.SimPosition, 1.8f), "could not walk up to the brute");
		Assert.True(EngineLoop.RunUntil(() => !player.IsAliveAndWell, 600), "the brute did not knock the player out");
		FPageGameOver gameOver = FApp.HUD.PageGameOver;
		Assert.True(EngineLoop.RunUntil(() => gameOver.OnStage, 900), "no game over page");
		Assert.True(EngineLoop.RunUntil(() => WorldTestHelpers.Field<bool>(gameOver, "mAllowButtonPress"), 600), "the game over buttons stayed locked");
		EngineLoop.Step(5);
	}
}
