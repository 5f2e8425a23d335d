using System.IO;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ScriptChapterTests
{
	// In the ScriptChapter world (Data/Triggers/ScriptChapterTriggers.xml) the East room
	// moves the story on to chapter 2 (NextChapter) and shows its title (ShowChapterTitle): the
	// chapter save is written and the chapter recorded as started; the title camera shows the
	// chapter's title and subtitle for six seconds with the HUD, the world input and pausing off,
	// then the game comes back.
	[Fact]
	public void EastRoomStartsChapterTwo()
	{
		try
		{
			ScriptTestUtil.LoadMap("ScriptChapter");
			Assert.True(FApp.PlayerMeta.CurrentChapter < 2);
			ScriptTestUtil.WalkToTalker();
			WorldTestHelpers.HoldKey(KeyCode.D, 20);
			Assert.Equal("East", FApp.World.GetRoomForTile(WorldTestHelpers.PlayerUnit().TilePosition).Name);

			Assert.True(EngineLoop.RunUntil(() => FApp.PlayerData.LastChapterStarted == 2, 60), "the chapter trigger did not fire");
			Assert.Equal(2, FApp.PlayerMeta.CurrentChapter);
			Assert.True(FPageWorld.ChapterTitleCamera.activeSelf, "no chapter title");
			Assert.Equal("Chapter Two", FPageWorld.ChapterTitle.text);
			Assert.Equal("The East Room", FPageWorld.ChapterSubTitle.text);
			Assert.True(FApp.PlayerMeta.ChapterTitlePlayed);
			Assert.False(FApp.PageWorld.GetWorldInputEnabled());
			Assert.False(WorldTestHelpers.Field<bool>(FApp.PageWorld, "mAllowPausing"));
			// The chapter save is written on its own thread.
			string saves = Path.Combine(GameFixture.DataPath, "Savegames");
			Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(20); return Directory.Exists(saves) && Directory.GetFiles(saves, "Default.ch02.save*.bin").Length > 0; }, 200), "no chapter save");
			Assert.True(EngineLoop.RunUntil(() => !FPageWorld.ChapterTitleCamera.activeSelf, 400), "the chapter title did not end");
			Assert.True(FApp.PageWorld.GetWorldInputEnabled());
			Assert.True(WorldTestHelpers.Field<bool>(FApp.PageWorld, "mAllowPausing"));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
			FApp.PlayerData.LastChapterStarted = -1;
		}
	}
}
