using System.Xml;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class CombatLootTests
{
	// The knocked-out thug drops its loot table (two medkits and a cup of coffee), which
	// goes into the inventory of the player who knocked it out.
	[Fact]
	public void KnockedOutThugsLootGoesIntoTheInventory()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit thug = CombatTestUtil.Unit("Thug1");
			Assert.Equal(0, player.Inventory.GetQuantity("Medkit"));
			Assert.True(CombatTestUtil.WalkTo(thug.SimPosition, 1.2f), "could not walk up to the thug");
			CombatTestUtil.Press(KeyCode.E, 30);
			CombatTestUtil.Press(KeyCode.E, 30);
			Assert.False(thug.IsAliveAndWell);

			Assert.True(EngineLoop.RunUntil(() => player.Inventory.GetQuantity("CupOfCoffee") == 1 && player.Inventory.GetQuantity("Medkit") == 2, 300), "the loot did not reach the inventory");
			CombatTestUtil.RunSeconds(1f);
			Assert.Equal(2, player.Inventory.GetQuantity("Medkit"));
			Assert.Equal(0, FApp.World.CoopUnit.Inventory.GetQuantity("Medkit"));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A second loot file adds its tables to those of the first.
	[Fact]
	public void ASecondLootFileKeepsTheTablesOfTheFirst()
	{
		FVisLootTableManager manager = new FVisLootTableManager();
		Assert.True(manager.AddLootTables("Data/Loot"));
		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<Loot><LootTable Name=\"Extra\"><Result Name=\"LogicCoin\"/></LootTable></Loot>");
		manager.LoadXml(doc.DocumentElement);
		Assert.NotNull(manager.GetLootTable("Extra"));
		Assert.NotNull(manager.GetLootTable("CombatThug"));

		FGibLootTableManager gibs = new FGibLootTableManager();
		doc.LoadXml("<GibLoot><LootTable Name=\"First\"/></GibLoot>");
		gibs.LoadXml(doc.DocumentElement);
		doc.LoadXml("<GibLoot><LootTable Name=\"Second\"/></GibLoot>");
		gibs.LoadXml(doc.DocumentElement);
		Assert.NotNull(gibs.GetLootTable("First"));
	}
}
