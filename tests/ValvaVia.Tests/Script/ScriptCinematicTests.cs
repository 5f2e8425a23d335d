using UnityEngine;
using UnityEngine.Playables;
using Xunit;

[Collection("Game")]
public class ScriptCinematicTests
{
	// The cinematic director (the boot scene's "TimelineManager" PlayableDirector) outlives
	// the world loads; the talker's "scene" answer starts a cinematic (StartCinematic,
	// Resources/Timelines/ScriptScene) once the conversation has closed. Its make-non-interactive
	// clip turns the world into cinematic mode (letterbox in, HUD out, no world input) and, when
	// the clip is over, back (letterbox out, HUD and input back), and the director stops.
	[Fact]
	public void SceneAnswerPlaysLetterboxedCinematic()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			PlayableDirector director = FApp.CinematicManager.TimelineDirector;
			Assert.True(director != null, "the cinematic director did not survive the world load");
			Assert.Same(director.gameObject, GameObject.Find("TimelineManager"));
			FPageWorld page = FApp.PageWorld;
			FNode letterBox = WorldTestHelpers.Field<FNode>(page, "mTopLetterBox");

			ScriptTestUtil.WalkToTalker();
			ScriptTestUtil.Talk();
			ScriptTestUtil.NextLine();
			ScriptTestUtil.Choose(3);
			Assert.True(EngineLoop.RunUntil(() => FApp.CinematicManager.InCinematicMode, 30), "no cinematic mode");
			Assert.Equal("ScriptScene", director.playableAsset.name);
			Assert.False(ScriptTestUtil.ConversationPanel().OnStage);
			Assert.True(EngineLoop.RunUntil(() => page.InLetterBoxMode, 30), "no letterbox");
			Assert.True(letterBox.OnStage);
			Assert.False(page.GetWorldInputEnabled());
			Assert.True(EngineLoop.RunUntil(() => !page.HUDContainer.OnStage, 30), "the HUD stayed");

			Assert.True(EngineLoop.RunUntil(() => !FApp.CinematicManager.InCinematicMode, 120), "the cinematic did not end");
			Assert.True(EngineLoop.RunUntil(() => !page.InLetterBoxMode && page.HUDContainer.OnStage && page.HUDContainer.Alpha >= 1f, 180), "the letterbox and HUD did not come back");
			Assert.False(letterBox.OnStage);
			Assert.True(page.GetWorldInputEnabled());
			Assert.Equal(0.0, director.time);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
