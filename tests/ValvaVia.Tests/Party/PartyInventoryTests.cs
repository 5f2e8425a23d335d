using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyInventoryTests
{
	// I opens the inventory of the player's unit; a bandage is used (consumed) from it and
	// heals, the bat is equipped in the weapon slot, and the filter button switches to the gnomes
	// view and the filter key (Y, FaceButtonTop) back. A bandage cannot be used while the party is
	// at full health.
	[Fact]
	public void InventoryConsumesEquipsAndFilters()
	{
		PartyTestUtil.LoadPartyWorld();
		try
		{
			FUnit hopper = WorldTestHelpers.PlayerUnit();
			FNodeInventory inventory = PartyTestUtil.Inventory();
			PartyTestUtil.Press(KeyCode.I, 10);
			Assert.True(inventory.OnStage, "I did not open the inventory");
			Assert.NotNull(PartyTestUtil.InventoryEntry("Bat"));
			Assert.Null(PartyTestUtil.InventoryEntry("GardenGnome1"));
			Assert.Null(PartyTestUtil.InventoryEntry("Money"));

			// Full health: the use button does nothing.
			PartyTestUtil.ClickEntryThen("Bandage", "mConsumeItemNode");
			Assert.Equal(2, hopper.Inventory.GetQuantity("Bandage"));
			Assert.Equal(hopper.MaximumHitpoints.Value, hopper.Hitpoints);

			hopper.SetHitpoints(40);
			PartyTestUtil.ClickEntryThen("Bandage", "mConsumeItemNode");
			Assert.Equal(1, hopper.Inventory.GetQuantity("Bandage"));
			Assert.Equal(65, hopper.Hitpoints, 3);

			FUnit bat = hopper.Inventory.GetUnitsOfType("Bat")[0];
			Assert.False(hopper.IsEquipped(bat));
			PartyTestUtil.ClickEntryThen("Bat", "mEquipItemNode");
			Assert.True(hopper.IsEquipped(bat), "the bat was not equipped");

			// The filter shows the gnomes only, then the items again.
			WorldTestHelpers.Click(WorldTestHelpers.Field<FNode>(inventory, "mFilterButton"));
			EngineLoop.Step(3);
			Assert.NotNull(PartyTestUtil.InventoryEntry("GardenGnome1"));
			Assert.Null(PartyTestUtil.InventoryEntry("Bat"));
			PartyTestUtil.Press(KeyCode.Y);
			Assert.Null(PartyTestUtil.InventoryEntry("GardenGnome1"));
			Assert.NotNull(PartyTestUtil.InventoryEntry("Bat"));

			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(inventory.OnStage);
		}
		finally
		{
			PartyTestUtil.Cleanup();
		}
	}

	// A derived gear template overrides an animation state it copied from its parent.
	[Fact]
	public void DerivedGearOverridesItsParentsAnimation()
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<Gears><Gear Slot=\"Weapon\"><Animation State=\"Attack\" Name=\"Swing\"/></Gear><Gear><Animation State=\"Attack\" Name=\"Stab\"/></Gear></Gears>");
		FProtoUnitGear parent = new FProtoUnitGear();
		Assert.True(parent.LoadXML((XmlElement)doc.DocumentElement.ChildNodes[0], "Bat"));
		FProtoUnitGear derived = parent.DeepCopy("Knife");
		Assert.True(derived.LoadXML((XmlElement)doc.DocumentElement.ChildNodes[1], "Knife"));
		Assert.Equal("Stab", derived.GetAnimation("Attack"));
		Assert.Equal("Swing", parent.GetAnimation("Attack"));
	}
}
