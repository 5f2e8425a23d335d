using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;
using static PlatformTestUtil;

// Achievements.
[Collection("Game")]
public class PlatformAchievementTests
{
	/// <summary>Steam's achievement manager, with the ids it is asked to complete written down.</summary>
	class RecordingSteamAchievements : IPlatformAchievementManager
	{
		readonly FPlatformAchievementManagerSteam mSteam = new FPlatformAchievementManagerSteam();
		public readonly List<string> Completed = new List<string>();

		public FAchievementPlatformID CreateAchievementPlatformID(XmlElement root)
		{
			return mSteam.CreateAchievementPlatformID(root);
		}

		public void Complete(FAchievementPlatformID platformID)
		{
			Completed.Add(((FAchievementPlatformIDSteam)platformID).ID);
			mSteam.Complete(platformID);
		}
	}

	const string cCraftAchievement = "<Achievement Type='CraftItem' Name='PlatformTestCraft' SteamAchievementID='ACH_PLATFORM_TEST_CRAFT'/>";

	/// <summary>
	/// Without a platform no achievement loads and nothing is reported; with Steam's manager the
	/// crafting hook reports the achievement to Steam, which (not running) unlocks nothing.
	/// </summary>
	[Fact]
	public void CraftHookReportsAchievementOnlyToAPlatform()
	{
		IPlatformAchievementManager before = FAchievementManager.PlatformManager;
		RecordingSteamAchievements steam = new RecordingSteamAchievements();
		FAchievement craft = null;
		try
		{
			FAchievementManager.PlatformManager = null;
			Assert.False(FDerivedTypeFactory<FAchievement>.Create("CraftItem").LoadXml(Xml(cCraftAchievement)));

			FAchievementManager.PlatformManager = steam;
			craft = FDerivedTypeFactory<FAchievement>.Create("CraftItem");
			Assert.True(craft.LoadXml(Xml(cCraftAchievement)));
			FCraftingManager.HandleCrafted(new FProtoUnit());
			Assert.Equal(new[] { "ACH_PLATFORM_TEST_CRAFT" }, steam.Completed);

			FAchievementManager.PlatformManager = null;
			FCraftingManager.HandleCrafted(new FProtoUnit());
			Assert.Single(steam.Completed);
		}
		finally
		{
			FAchievementManager.PlatformManager = before;
			if (craft != null)
			{
				MethodInfo hook = craft.GetType().GetMethod("OnCraftedItem", BindingFlags.Instance | BindingFlags.NonPublic);
				FCraftingManager.OnCraftedAction -= (Action<FProtoUnit>)Delegate.CreateDelegate(typeof(Action<FProtoUnit>), craft, hook);
			}
		}
	}

	/// <summary>
	/// The shipped achievements (Data/Achievements.xml, loaded by FAchievementManager.Init behind the
	/// licence check) complete from the game's events: Nancy joins as the party world starts (with
	/// one lucky charm held), and crafting a second lucky charm at the bench completes the crafting
	/// and the two-trinkets achievements.
	/// </summary>
	[Fact]
	public void GameEventsCompleteShippedAchievements()
	{
		IPlatformAchievementManager before = FAchievementManager.PlatformManager;
		Assert.IsType<FPlatformAchievementManagerSteam>(before);
		RecordingSteamAchievements steam = new RecordingSteamAchievements();
		FAchievementManager.PlatformManager = steam;
		try
		{
			PartyTestUtil.LoadPartyWorld();
			Assert.Equal(new[] { "ACH_UNLOCK_NANCY" }, steam.Completed);

			PartyTestUtil.InteractToward(UnityEngine.KeyCode.W);
			PartyCraftingTests.CraftFirstRecipe(PartyTestUtil.PageWorldField<FNodeCrafting>("mPlayerOneCrafting"));
			Assert.Equal(2, FApp.PlayerMeta.SharedInventory.GetQuantity("LuckyCharm"));
			Assert.Equal(new[] { "ACH_CRAFT_TRINKET", "ACH_TWO_TRINKETS", "ACH_UNLOCK_NANCY" }, steam.Completed.OrderBy(id => id));
			WorldTestHelpers.AnswerTopDialog(true);
		}
		finally
		{
			FAchievementManager.PlatformManager = before;
			PartyTestUtil.Cleanup();
		}
	}
}
