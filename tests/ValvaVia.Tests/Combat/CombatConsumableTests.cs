using UnityEngine;
using Xunit;

[Collection("Game")]
public class CombatConsumableTests
{
	// With the thug's loot in the inventory and the player hurt, the UseMedkit key (H)
	// uses a medkit (heals 5) and the UseCoffee key (C) a cup of coffee (one energy). Another
	// medkit only works once the medkit cooldown of the game's difficulty (Data/GameVariables.xml)
	// has run out.
	[Fact]
	public void MedkitAndCoffeeKeysUseTheItemsWithACooldown()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit thug = CombatTestUtil.Unit("Thug1");
			Assert.True(CombatTestUtil.WalkTo(thug.SimPosition, 2.6f), "could not walk near the thug");
			Assert.True(EngineLoop.RunUntil(() => player.Hitpoints < 100f, 300), "the thug did not cut");
			CombatTestUtil.Press(KeyCode.E, 35);
			CombatTestUtil.Press(KeyCode.E, 35);
			Assert.True(EngineLoop.RunUntil(() => player.Inventory.GetQuantity("Medkit") == 2, 300), "no medkits from the thug");
			CombatTestUtil.RunSeconds(2.5f);
			float hurt = player.Hitpoints;
			Assert.True(hurt < 90f);

			CombatTestUtil.Press(KeyCode.H);
			Assert.Equal(hurt + 5f, player.Hitpoints);
			Assert.Equal(1, player.Inventory.GetQuantity("Medkit"));

			float cooldown = ValvaVia.FMeta.GameVariables.GetDifficultySpecifics(FApp.PlayerMeta.GetDifficultyLevel()).MedkitCooldown;
			Assert.True(cooldown > 1f);
			CombatTestUtil.RunSeconds(cooldown - 1f);
			CombatTestUtil.Press(KeyCode.H);
			Assert.Equal(hurt + 5f, player.Hitpoints);
			Assert.Equal(1, player.Inventory.GetQuantity("Medkit"));

			CombatTestUtil.RunSeconds(1.5f);
			CombatTestUtil.Press(KeyCode.H);
			Assert.Equal(hurt + 10f, player.Hitpoints);
			Assert.Equal(0, player.Inventory.GetQuantity("Medkit"));

			int energy = player.Energy;
			CombatTestUtil.Press(KeyCode.C);
			Assert.Equal(energy + 1, player.Energy);
			Assert.Equal(0, player.Inventory.GetQuantity("CupOfCoffee"));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
