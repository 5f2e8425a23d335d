using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ScriptQuestTests
{
	static List<string> QuestPanelTitles()
	{
		FPanelQuest panel = WorldTestHelpers.Field<FPanelQuest>(FApp.PageWorld, "mPlayerOneQuest");
		Input.SimulateKeyPress(KeyCode.L);
		EngineLoop.Step(20);
		Assert.True(panel.OnStage, "the quest key did not open the quest panel");
		List<string> titles = new List<string>();
		foreach (FUIScrollListItem item in WorldTestHelpers.Field<FPanelQuestSub>(panel, "mQuests").ScrollList.ListItems)
		{
			if (item is FPanelQuestItem quest)
			{
				titles.Add(WorldTestHelpers.Field<FLabel>(quest, "mTitle").Text + (quest.MakeActiveButton.Checked ? " *" : ""));
			}
		}
		Input.SimulateKeyPress(KeyCode.L);
		EngineLoop.Step(20);
		Assert.False(panel.OnStage, "the quest key did not close the quest panel");
		return titles;
	}

	// The Script world's North room unlocks and starts a story quest and an errand
	// (ProtoQuests.xml) and makes the errand the followed one; the HUD announces the new quest and
	// the quest panel (L) lists both. In the South room the story quest completes itself (its
	// Complete requirement), and a trigger requiring it completed abandons the errand.
	[Fact]
	public void QuestsStartInNorthAndCompleteInSouth()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FPlayerQuestManager quests = FApp.PlayerMeta.PlayerQuestManager;
			Assert.Empty(quests.CurrentQuests);
			Assert.Empty(QuestPanelTitles());

			WorldTestHelpers.HoldKey(KeyCode.W, 60);
			Assert.True(EngineLoop.RunUntil(() => quests.CurrentQuests.Count == 2, 60), "the quests did not start");
			Assert.Equal(new[] { 9001, 9002 }, quests.CurrentQuests);
			Assert.Equal(9002, quests.ActiveQuestDBID);
			Assert.Contains(9001, quests.UnlockedQuests);
			FQuestStatusNode status = WorldTestHelpers.Field<FQuestStatusNode>(FApp.PageWorld, "mSecondaryQuestStatusNode");
			Assert.True(EngineLoop.RunUntil(() => status.OnStage, 30), "no quest notice");
			Assert.Equal("New quest: Down South", WorldTestHelpers.Field<FLabel>(status, "mQuestName").Text);
			Assert.Equal(new List<string> { "Down South", "Odd Job *" }, QuestPanelTitles());
			// The followed errand's notice is pinned: it stays past the 4 s other notices show for.
			FQuestStatusNode pinned = WorldTestHelpers.Field<FQuestStatusNode>(FApp.PageWorld, "mActiveQuestStatusNode");
			Assert.True(EngineLoop.RunUntil(() => pinned.OnStage, 30), "no notice for the followed quest");
			EngineLoop.Step(360);
			Assert.True(pinned.OnStage, "the followed quest's notice faded");

			WorldTestHelpers.HoldKey(KeyCode.S, 90);
			Assert.True(EngineLoop.RunUntil(() => quests.CurrentQuests.Count == 0, 60), "the quests did not end");
			Assert.Equal(new[] { 9001 }, quests.CompletedQuests);
			Assert.Equal(-1, quests.ActiveQuestDBID);
			FQuestCompleteNode complete = WorldTestHelpers.Field<FQuestCompleteNode>(FApp.PageWorld, "mQuestCompleteNode");
			Assert.True(EngineLoop.RunUntil(() => complete.OnStage, 600), "no quest complete banner");
			Assert.Empty(QuestPanelTitles());
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The quest manager's rules: a locked quest does not start, a quest not held is neither
	// abandoned nor made the followed one, a quest completes only once its Complete requirement
	// holds, and a completed quest does not start again.
	[Fact]
	public void QuestManagerRules()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FPlayerQuestManager quests = FApp.PlayerMeta.PlayerQuestManager;
			FContext context = FApp.World.Triggers.Context;

			Assert.False(quests.MarkQuestStarted(context, 9001));
			Assert.False(quests.AbandonQuest(9001, false));
			quests.SetActiveQuestDBID(9001);
			Assert.Equal(-1, quests.ActiveQuestDBID);

			quests.UnlockManually(context, "ScriptQuest");
			Assert.True(quests.HasUnlockedQuest(9001));
			Assert.True(quests.StartManually(context, "ScriptQuest"));
			Assert.False(quests.StartManually(context, "ScriptQuest"));
			Assert.Equal(9001, quests.ActiveQuestDBID);
			// The player is not in the South room yet.
			Assert.False(quests.CompleteManually(context, "ScriptQuest", false));
			Assert.True(quests.HasQuest(9001));
			Assert.True(quests.CompleteManually(context, "ScriptQuest", true));
			Assert.True(quests.HasCompletedQuest(9001));
			Assert.False(quests.MarkQuestStarted(context, 9001));
			Assert.False(quests.HasQuest(9001));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A hidden requirement before the visible one in a quest's Complete trigger: the quest panel
	// still shows the visible requirement's line.
	[Fact]
	public void QuestPanelShowsVisibleRequirementAfterAHiddenOne()
	{
		FTrigger trigger = null;
		FRequirement<FContext> hidden = null;
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FPlayerQuestManager quests = FApp.PlayerMeta.PlayerQuestManager;
			FContext context = FApp.World.Triggers.Context;
			quests.UnlockManually(context, "ScriptQuest");
			Assert.True(quests.StartManually(context, "ScriptQuest"));
			Assert.True(FApp.World.Triggers.TryGetTrigger("ScriptQuest_CompleteTrigger", out trigger));
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Require Type=\"UnitInsideRoom\" Room=\"North\"><Unit Tags=\"Units.SoloUnit\"/></Require>");
			hidden = FRequirement<FContext>.CreateFromXml(doc.DocumentElement);
			Assert.True(hidden.LoadXml(doc.DocumentElement));
			trigger.Requirements.Insert(0, hidden);

			FPanelQuest panel = WorldTestHelpers.Field<FPanelQuest>(FApp.PageWorld, "mPlayerOneQuest");
			Input.SimulateKeyPress(KeyCode.L);
			EngineLoop.Step(20);
			Assert.True(panel.OnStage, "the quest key did not open the quest panel");
			List<string> lines = new List<string>();
			foreach (FUIScrollListItem item in WorldTestHelpers.Field<FPanelQuestSub>(panel, "mQuests").ScrollList.ListItems)
			{
				if (item is FPanelQuestItem quest)
				{
					foreach (FPanelQuestItemEntry entry in WorldTestHelpers.Field<List<FPanelQuestItemEntry>>(quest, "mEntries"))
					{
						lines.Add(WorldTestHelpers.Field<FLabel>(entry, "mText").Text);
					}
				}
			}
			Input.SimulateKeyPress(KeyCode.L);
			EngineLoop.Step(20);
			Assert.False(panel.OnStage, "the quest key did not close the quest panel");
			Assert.Equal(new List<string> { "Walk to the south row" }, lines);
		}
		finally
		{
			if (trigger != null) trigger.Requirements.Remove(hidden);
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
