using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ScriptTalkTests
{
	static readonly List<string> sChoices = new List<string> { "Show me a film.", "Play some music.", "Look at you.", "Roll the scene." };

	// Interact (E) next to the Script world's talker (the hands' Talk spell, the unit's
	// Conversation) opens the conversation panel (Data/Conversations.xml, speaker from
	// ConversationSpeakers.xml) and pauses the world; Select (Space) goes on to the four answers; an
	// answer with End closes the panel and the world goes on. Talking again gives the line that
	// requires the greeting seen (HasSeenConversation), which leads back to the same answers.
	[Fact]
	public void TalkerConversationRunsWithSelectKey()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			ScriptTestUtil.WalkToTalker();
			FPanelConversation panel = ScriptTestUtil.ConversationPanel();

			ScriptTestUtil.Talk();
			Assert.True(FApp.World.Paused, "the conversation did not pause the world");
			Assert.Equal(FApp.World.GetUnitByUniqueName("Talker").ID, panel.TargetUnitID);
			Assert.Equal("Talker", WorldTestHelpers.Field<FLabel>(panel, "mSpeakerName").Text);
			Assert.Equal("Hello there. What will it be?", ScriptTestUtil.SingleLine());
			ScriptTestUtil.NextLine();
			Assert.Equal(sChoices, ScriptTestUtil.Choices());
			Assert.Equal(1, FApp.ConversationManager.GetLine("ScriptNPC", "Hello").ExecuteCount);

			ScriptTestUtil.Choose(1);
			Assert.True(EngineLoop.RunUntil(() => !panel.OnStage, 30), "the answer did not end the conversation");
			EngineLoop.Step(5);
			Assert.False(FApp.World.Paused);
			Assert.Equal(1, FApp.ConversationManager.GetLine("ScriptNPC", "Music").ExecuteCount);

			ScriptTestUtil.Talk();
			Assert.Equal("You again. What will it be?", ScriptTestUtil.SingleLine());
			ScriptTestUtil.NextLine();
			Assert.Equal(sChoices, ScriptTestUtil.Choices());
			ScriptTestUtil.Choose(1);
			Assert.True(EngineLoop.RunUntil(() => !panel.OnStage, 30));
			Assert.Equal(2, FApp.ConversationManager.GetLine("ScriptNPC", "Music").ExecuteCount);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// In the East room a trigger makes the talker quip (Quip), shows a subtitle for it
	// (ShowDialog, subtitle style) and opens an OK dialog (OpenOkDialog), answered with its button.
	// Stepping out into the south row fires a trigger whose Or (north or south row) loads its two
	// rooms once, and its CloseDialog closes the subtitle before the subtitle's own two seconds.
	[Fact]
	public void EastRoomQuipSubtitleAndDialog()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FUnit talker = FApp.World.GetUnitByUniqueName("Talker");
			ScriptTestUtil.WalkToTalker();
			WorldTestHelpers.HoldKey(KeyCode.D, 20);
			Assert.Equal("East", FApp.World.GetRoomForTile(WorldTestHelpers.PlayerUnit().TilePosition).Name);

			Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 60), "no dialog");
			Assert.Equal("East Room", WorldTestHelpers.Field<FLabel>(FApp.HUD.TopPage, "mTitleLabel").Text);
			FPanelInteractable quip = FApp.PageWorld.GetInteractablePanelForUnit(talker);
			Assert.NotNull(quip);
			Assert.True(quip.OnStage);
			Assert.Equal("Mind the step!", WorldTestHelpers.Field<FLabel>(quip, "mTextLabel").Text);
			FPanelSubtitle subtitle = FApp.PageWorld.SubtitlePanel;
			Assert.True(subtitle.OnStage);
			Assert.Equal("Somebody is talking over here.", WorldTestHelpers.Field<FLabel>(subtitle, "mTextLabel").Text);

			WorldTestHelpers.AnswerTopDialog(true);
			Assert.Same(FApp.PageWorld, FApp.HUD.TopPage);
			FTrigger left = FApp.World.Triggers.GetTrigger("ScriptEastLeft");
			Assert.Equal(2, WorldTestHelpers.Field<List<FRequirement<FContext>>>(Assert.Single(left.Requirements), "mRequirements").Count);
			// Shown for well under its two seconds, so only CloseDialog can close it during the step.
			Assert.True(subtitle.OnStage && WorldTestHelpers.Field<float>(subtitle, "mSecondsDisplayed") < 1.5f);
			WorldTestHelpers.HoldKey(KeyCode.A, 20);
			Assert.Equal("South", FApp.World.GetRoomForTile(WorldTestHelpers.PlayerUnit().TilePosition).Name);
			Assert.False(subtitle.OnStage, "CloseDialog did not close the subtitle");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
