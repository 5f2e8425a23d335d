using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyStoreTests
{
	static int Money()
	{
		return FApp.PlayerMeta.SharedInventory.GetQuantity("Money");
	}

	// Interacting with the shopkeeper opens his store (FEffectOpenStore) without the menu
	// tabs; a bandage is bought for $1.50 from the party's $2.00; the bat ($5.00) cannot be bought,
	// neither by its disabled button nor by the confirm key. The fence crate (FEffectOpenFence) buys
	// a bandage back for $0.50. With $5.00 more the bat is bought: a new bat is made and held.
	[Fact]
	public void StoreSellsAndFenceBuysForMoney()
	{
		PartyTestUtil.LoadPartyWorld();
		try
		{
			FUnit hopper = WorldTestHelpers.PlayerUnit();
			FNodeInventory store = PartyTestUtil.Inventory();
			Assert.Equal(200, Money());

			PartyTestUtil.InteractToward(KeyCode.D);
			Assert.True(store.OnStage, "the store did not open");
			Assert.Equal(FNodeInventory.Mode.Store, WorldTestHelpers.Field<FNodeInventory.Mode>(store, "mMode"));
			FNode carousel = PartyTestUtil.PageWorldField<FNode>("mCarousel");
			Assert.True(carousel.OnStage);
			Assert.False(WorldTestHelpers.Field<FNode>(carousel, "mDialog").OnStage, "the store shows the menu tabs");

			// Too expensive: neither the button nor the confirm key (Space) buys the bat.
			PartyTestUtil.ClickEntryThen("Bat", "mBuyItemNode");
			PartyTestUtil.Press(KeyCode.Space);
			Assert.Equal(200, Money());
			Assert.Single(hopper.Inventory.GetUnitsOfType("Bat"));

			PartyTestUtil.ClickEntryThen("Bandage", "mBuyItemNode");
			Assert.Equal(50, Money());
			Assert.Equal(3, hopper.Inventory.GetQuantity("Bandage"));
			// The second one is too expensive now.
			PartyTestUtil.Press(KeyCode.Space);
			Assert.Equal(50, Money());
			Assert.Equal(3, hopper.Inventory.GetQuantity("Bandage"));

			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(store.OnStage);
			Assert.False(carousel.OnStage);

			PartyTestUtil.InteractToward(KeyCode.A);
			Assert.True(store.OnStage, "the fence did not open");
			Assert.Equal(FNodeInventory.Mode.Fence, WorldTestHelpers.Field<FNodeInventory.Mode>(store, "mMode"));
			// The fence lists what the player can sell: the bandages, not the bat.
			Assert.Null(PartyTestUtil.InventoryEntry("Bat"));
			PartyTestUtil.ClickEntryThen("Bandage", "mSellItemNode");
			Assert.Equal(100, Money());
			Assert.Equal(2, hopper.Inventory.GetQuantity("Bandage"));
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(store.OnStage);

			FApp.PlayerMeta.SharedInventory.AddItem(null, FProtoUnitManager.GetProtoUnit("Money"), 500);
			FUnit oldBat = hopper.Inventory.GetUnitsOfType("Bat")[0];
			PartyTestUtil.InteractToward(KeyCode.D);
			PartyTestUtil.ClickEntryThen("Bat", "mBuyItemNode");
			Assert.Equal(100, Money());
			FUnit newBat = Assert.Single(hopper.Inventory.GetUnitsOfType("Bat"), bat => bat != oldBat);
			Assert.Equal(hopper.ID, newBat.InInventoryOfUnitID);
			PartyTestUtil.Press(KeyCode.Escape);
		}
		finally
		{
			PartyTestUtil.Cleanup();
		}
	}
}
