using UnityEngine;
using Xunit;

[Collection("Game")]
public class CombatDamageTests
{
	// A cut of the thug's knife takes its damage at once and makes the player bleed: the
	// bleed damage (4) comes off again in four ticks of 1 over the next 2 seconds, also after the
	// thug has been knocked out, and then stops.
	[Fact]
	public void KnifeCutBleedsOnAfterTheThugIsOut()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit thug = CombatTestUtil.Unit("Thug1");
			Assert.True(CombatTestUtil.WalkTo(thug.SimPosition, 2.6f), "could not walk near the thug");
			Assert.True(EngineLoop.RunUntil(() => player.Hitpoints < 100f, 300), "the thug did not cut");
			float afterCut = player.Hitpoints;

			CombatTestUtil.Press(KeyCode.E, 1);
			Assert.True(EngineLoop.RunUntil(() => thug.Hitpoints < 20f, 30), "the first punch missed");
			CombatTestUtil.RunSeconds(0.5f);
			CombatTestUtil.Press(KeyCode.E, 1);
			Assert.True(EngineLoop.RunUntil(() => !thug.IsAliveAndWell, 30), "the thug was not knocked out");
			float whenOut = player.Hitpoints;

			CombatTestUtil.RunSeconds(3f);
			Assert.True(player.Hitpoints < whenOut, "no bleeding after the thug was out");
			Assert.True(afterCut - 4f == player.Hitpoints, "cut to " + afterCut + ", out at " + whenOut + ", then " + player.Hitpoints);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The low-health overlay starts hidden at full health and stays hidden on its first frames.
	[Fact]
	public void LowHealthOverlayStaysHiddenAtFullHealth()
	{
		FNodeLowHealthOverlay overlay = new FNodeLowHealthOverlay("LowHealth", new Vector2(100f, 100f));
		overlay.Update(0.1f);
		Assert.Equal(0f, overlay.Alpha);
	}
}
