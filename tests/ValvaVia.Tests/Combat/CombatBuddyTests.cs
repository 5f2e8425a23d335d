using UnityEngine;
using Xunit;

[Collection("Game")]
public class CombatBuddyTests
{
	// The buddy (Joyce, FUnitAIBuddy) follows the player; after the BuddyStay key (B) she
	// stays where she is, after BuddyFollow (N) she catches up again. The BuddySpecial key (V)
	// sends her to land her haymaker on the nearest mob, for one of her energy, past the player
	// standing in her way on the row z = 2; BuddySwap (G) trades places with her.
	[Fact]
	public void BuddyFollowsStaysSwingsAndSwapsOnCommand()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit buddy = FApp.World.CoopUnit;
			Assert.IsType<FUnitAIBuddy>(buddy.AI);
			Assert.Equal(FWorld.BuddyModes.Follow, FApp.World.BuddyMode);

			CombatTestUtil.Press(KeyCode.B);
			Assert.Equal(FWorld.BuddyModes.Stay, FApp.World.BuddyMode);
			Vector3 stayed = buddy.SimPosition;
			Assert.True(CombatTestUtil.WalkTo(new Vector3(6.5f, 0f, 2.5f), 0.3f), "could not walk away");
			CombatTestUtil.RunSeconds(2f);
			Assert.True(Vector3.Distance(stayed, buddy.SimPosition) < 0.1f, "the buddy did not stay: " + buddy.SimPosition);

			CombatTestUtil.Press(KeyCode.N);
			Assert.Equal(FWorld.BuddyModes.Follow, FApp.World.BuddyMode);
			Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(player.SimPosition, buddy.SimPosition) < 2.1f, 600), "the buddy did not follow: " + buddy.SimPosition);

			FUnit thug = CombatTestUtil.Unit("Thug1");
			Assert.Equal(1, buddy.Energy);
			Assert.True(buddy.TilePosition.z == 2 && buddy.TilePosition.x < player.TilePosition.x, "the player is not in the buddy's way: " + buddy.TilePosition);
			CombatTestUtil.Press(KeyCode.V);
			Assert.True(EngineLoop.RunUntil(() => thug.Hitpoints < 20f, 600), "the buddy did not swing at the thug");
			Assert.Equal(0, buddy.Energy);

			// The BuddySwap key (G) swaps the player's unit and the buddy, and back.
			CombatTestUtil.Press(KeyCode.G);
			Assert.Same(buddy, WorldTestHelpers.PlayerUnit());
			Assert.Same(player, FApp.World.CoopUnit);
			Assert.IsType<FUnitAIBuddy>(player.AI);
			CombatTestUtil.Press(KeyCode.G);
			Assert.Same(player, WorldTestHelpers.PlayerUnit());
			Assert.Same(buddy, FApp.World.CoopUnit);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
