using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyCraftingTests
{
	static int Shared(string item)
	{
		return FApp.PlayerMeta.SharedInventory.GetQuantity(item);
	}

	internal static void CraftFirstRecipe(FNodeCrafting crafting)
	{
		List<FNodeCraftingItemSmall> recipes = WorldTestHelpers.Field<List<FNodeCraftingItemSmall>>(crafting, "mCraftingItems");
		Assert.NotEmpty(recipes);
		PartyTestUtil.ClickInMouseMode(recipes[0]);
		EngineLoop.Step(3);
		WorldTestHelpers.Click(WorldTestHelpers.Field<FNode>(crafting, "mCraftItemNode"));
		EngineLoop.Step(3);
	}

	// At the bench (FEffectOpenCrafting at a crafting station) a lucky charm is crafted
	// from two of the party's three scrap (Crafting.xml); a second one lacks an ingredient and is
	// not made. Opened with the crafting tab key (K) away from a station, nothing is crafted.
	[Fact]
	public void BenchCraftsFromIngredientsOnly()
	{
		PartyTestUtil.LoadPartyWorld();
		try
		{
			FNodeCrafting crafting = PartyTestUtil.PageWorldField<FNodeCrafting>("mPlayerOneCrafting");
			Assert.Equal(3, Shared("Scrap"));
			Assert.Equal(1, Shared("LuckyCharm"));

			PartyTestUtil.Press(KeyCode.K, 10);
			Assert.True(crafting.OnStage, "K did not open the crafting panel");
			Assert.False(crafting.AllowCrafting);
			CraftFirstRecipe(crafting);
			Assert.Equal(3, Shared("Scrap"));
			Assert.Equal(1, Shared("LuckyCharm"));
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(crafting.OnStage);

			PartyTestUtil.InteractToward(KeyCode.W);
			Assert.True(crafting.OnStage, "the bench did not open the crafting panel");
			Assert.True(crafting.AllowCrafting);
			CraftFirstRecipe(crafting);
			Assert.Equal(1, Shared("Scrap"));
			Assert.Equal(2, Shared("LuckyCharm"));
			// The "crafted" notice.
			WorldTestHelpers.AnswerTopDialog(true);

			CraftFirstRecipe(crafting);
			Assert.Equal(1, Shared("Scrap"));
			Assert.Equal(2, Shared("LuckyCharm"));
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(crafting.OnStage);
		}
		finally
		{
			PartyTestUtil.Cleanup();
		}
	}
}
