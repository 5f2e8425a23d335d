using UnityEngine;
using Xunit;

[Collection("Game")]
public class CombatAITests
{
	// The thug's mob AI leaves a player beyond its search distance (3) alone; once the
	// player comes within it, the thug walks up to him and cuts him.
	[Fact]
	public void ThugNoticesThePlayerWithinItsSearchDistanceAndAttacks()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit thug = CombatTestUtil.Unit("Thug1");
			Vector3 post = thug.SimPosition;
			Assert.True(CombatTestUtil.WalkTo(post, 4f), "could not walk towards the thug");
			CombatTestUtil.RunSeconds(2f);
			Assert.Equal(post, thug.SimPosition);
			Assert.Equal(100f, player.Hitpoints);

			Assert.True(CombatTestUtil.WalkTo(post, 2.6f), "could not walk near the thug");
			Vector3 stand = player.SimPosition;
			Assert.True(EngineLoop.RunUntil(() => player.Hitpoints < 100f, 300), "the thug did not attack");
			Assert.True(Vector3.Distance(thug.SimPosition, stand) < Vector3.Distance(post, stand) - 0.5f, "the thug did not come up to the player: " + thug.SimPosition);
			Assert.Same(player, thug.CurrentTargetUnit);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
