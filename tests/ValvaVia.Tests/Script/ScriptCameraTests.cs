using UnityEngine;
using Xunit;

[Collection("Game")]
public class ScriptCameraTests
{
	// The talker's conversation points the camera at the talker while it lasts
	// (SetCameraTarget in its Begin effects, cleared by the answer); the "look" answer pans the
	// camera to the talker (PanCameraToUnit) and back once the pan is over.
	[Fact]
	public void ConversationPointsAndPansCamera()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FCameraHelper camera = FApp.World.SoloCamera;
			FUnit talker = FApp.World.GetUnitByUniqueName("Talker");
			ScriptTestUtil.WalkToTalker();
			Assert.NotSame(talker, camera.FocusUnit);

			ScriptTestUtil.Talk();
			Assert.Same(talker, camera.FocusUnit);
			ScriptTestUtil.NextLine();
			ScriptTestUtil.Choose(2);
			Assert.True(EngineLoop.RunUntil(() => !ScriptTestUtil.ConversationPanel().OnStage, 30));
			Assert.Same(talker, camera.FocusUnit);
			// The pan holds the talker for its 0.5 s lerp, then gives the camera back.
			EngineLoop.Step(20);
			Assert.Same(talker, camera.FocusUnit);
			Assert.True(EngineLoop.RunUntil(() => camera.FocusUnit != talker, 60), "the pan did not end");
			Assert.Null(camera.FocusUnit);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
