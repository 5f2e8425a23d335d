using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyDemoTests
{
	// The demo build is the config value DemoName ("Set DemoName Demo001" in the debug
	// console). A new game then starts in the demo's world instead of the default one, with just
	// Hopper and Joyce unlocked, and chapter 0 counts as a valid chapter with the demo's own title.
	[Fact]
	public void DemoNameStartsTheDemoWorldWithItsTitle()
	{
		Assert.False(FApp.WorldManager.DefaultWorldName == "Demo001");
		try
		{
			ScriptTestUtil.TypeInConsole("Set DemoName Demo001");
			Assert.Equal("Demo001", FConfig.DemoName);

			WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
			Assert.Equal("Demo001", FApp.World.ProtoWorld.Name);
			Assert.Equal(new[] { "Hopper", "Joyce" }, FApp.PlayerMeta.UnlockedPlayerCharacters.ToArray());
			Assert.True(FApp.World.ChapterTitleValid(0));
			string title = FLoc.GetString("Demo001.Chapter.Title");
			Assert.True(EngineLoop.RunUntil(() => FPageWorld.ChapterTitle != null && FPageWorld.ChapterTitle.text == title, 120), "the demo's title was not shown");
			// The title takes the input away for a few seconds.
			Assert.True(EngineLoop.RunUntil(() => WorldTestHelpers.Field<bool>(FApp.PageWorld, "mAllowPausing"), 900));
			WorldTestHelpers.QuitToMainMenu();

			// Without a demo name the game starts in the default world and chapter 0 has no title.
			ScriptTestUtil.TypeInConsole("Set DemoName \"\"");
			Assert.True(string.IsNullOrEmpty(FConfig.DemoName));
			WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
			Assert.Equal(FApp.WorldManager.DefaultWorldName, FApp.World.ProtoWorld.Name);
			Assert.False(FApp.World.ChapterTitleValid(0));
		}
		finally
		{
			FConfig.DemoName = null;
			PartyTestUtil.Cleanup();
		}
	}
}
