using UnityEngine;
using Xunit;

[Collection("Game")]
public class CombatAttackTests
{
	// The Interact key (E) aims at the thug within reach and punches it for the player's
	// base damage; the second punch knocks it out (20 hitpoints) and it leaves the world.
	[Fact]
	public void InteractKeyPunchesTheThugOut()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit thug = CombatTestUtil.Unit("Thug1");
			Assert.True(CombatTestUtil.WalkTo(thug.SimPosition, 1.2f), "could not walk up to the thug");

			CombatTestUtil.Press(KeyCode.E, 30);
			Assert.Equal(10f, thug.Hitpoints);
			CombatTestUtil.Press(KeyCode.E, 30);
			Assert.Equal(0f, thug.Hitpoints);
			Assert.True(EngineLoop.RunUntil(() => FApp.World.GetUnit(thug.ID) == null, 600), "the knocked-out thug stayed in the world");
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// Holding the Block key (Space) while the thug closes in puts up a block: its cut does
	// no harm and is answered with a punch (the block spell); once the key is let go, a cut lands
	// its full damage again (5 and 4 of bleeding at once).
	[Fact]
	public void BlockKeyTurnsACutIntoACounterPunch()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit thug = CombatTestUtil.Unit("Thug1");
			Assert.True(CombatTestUtil.WalkTo(thug.SimPosition, 2.6f), "could not walk near the thug");

			Input.SimulateKeyDown(KeyCode.Space);
			EngineLoop.Step(3);
			Assert.IsType<FUnitActionBlock>(player.GetFirstControlAction());
			Assert.True(EngineLoop.RunUntil(() => thug.Hitpoints < 20f, 100), "no counter punch while blocking");
			Assert.Equal(10f, thug.Hitpoints);
			Assert.Equal(100f, player.Hitpoints);

			Input.SimulateKeyUp(KeyCode.Space);
			EngineLoop.Step(5);
			Assert.Null(player.GetFirstControlAction() as FUnitActionBlock);
			float before = player.Hitpoints;
			Assert.True(EngineLoop.RunUntil(() => { float cut = before - player.Hitpoints; before = player.Hitpoints; return cut >= 9f; }, 200), "no full cut after the block: " + player.Hitpoints);
		}
		finally
		{
			Input.SimulateKeyUp(KeyCode.Space);
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A block held past its duration (the unit's BlockDuration, 2 s) leaves the blocker stunned for
	// the proto's BlockFailStunDuration (3 s).
	[Fact]
	public void BlockHeldTooLongStunsTheBlocker()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			Input.SimulateKeyDown(KeyCode.Space);
			CombatTestUtil.RunSeconds(1.5f);
			Assert.False(player.IsStunned);
			CombatTestUtil.RunSeconds(1f);
			Assert.True(player.IsStunned, "not stunned after holding the block too long");
			Input.SimulateKeyUp(KeyCode.Space);
			Assert.True(EngineLoop.RunUntil(() => !player.IsStunned, 400), "the stun did not wear off");
			Vector3 start = player.SimPosition;
			WorldTestHelpers.HoldKey(KeyCode.D, 20);
			Assert.True(Vector3.Distance(start, player.SimPosition) > 0.1f, "cannot walk after the stun");
		}
		finally
		{
			Input.SimulateKeyUp(KeyCode.Space);
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The Special key (Q) lands a haymaker of one and a half punches on the thug for one
	// energy; with no energy left a second Q does nothing.
	[Fact]
	public void SpecialKeyLandsAHaymakerForOneEnergy()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FUnit thug = CombatTestUtil.Unit("Thug1");
			Assert.Equal(1, player.Energy);
			Assert.True(CombatTestUtil.WalkTo(thug.SimPosition, 1.2f), "could not walk up to the thug");

			CombatTestUtil.Press(KeyCode.Q, 30);
			Assert.Equal(5f, thug.Hitpoints);
			Assert.Equal(0, player.Energy);

			CombatTestUtil.Press(KeyCode.Q, 30);
			Assert.Equal(5f, thug.Hitpoints);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A charge or a beam saved and loaded while under way keeps its params, which the save writes
	// by reference.
	[Fact]
	public void ChargeAndBeamSavedAndLoadedKeepTheirParams()
	{
		FUnitActionCharge charge = new FUnitActionCharge();
		typeof(FUnitAction).GetProperty("ActionParams").SetValue(charge, CombatTestUtil.ActionParams<FUnitActionParamsCharge>("Charge"));
		Assert.Equal("TestCharge", WorldTestHelpers.SaveAndLoad(charge).ChargeParams.Name);

		FUnitActionBeam beam = new FUnitActionBeam();
		typeof(FUnitAction).GetProperty("ActionParams").SetValue(beam, CombatTestUtil.ActionParams<FUnitActionParamsBeam>("Beam"));
		Assert.Equal("TestBeam", WorldTestHelpers.SaveAndLoad(beam).BeamParams.Name);
	}

	// The damage a beam has taken (a float) comes back from a save as it was, so the loaded beam
	// breaks at its params' BreakDamage and not before.
	[Fact]
	public void BeamSavedAndLoadedKeepsTheDamageItTook()
	{
		FUnitActionBeam beam = new FUnitActionBeam();
		typeof(FUnitAction).GetProperty("ActionParams").SetValue(beam, CombatTestUtil.ActionParams<FUnitActionParamsBeam>("Beam"));
		typeof(FUnitActionBeam).GetField("mDamageTaken", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(beam, 2.5f);
		FUnitActionBeam loaded = WorldTestHelpers.SaveAndLoad(beam);
		Assert.Equal(2.5f, WorldTestHelpers.Field<float>(loaded, "mDamageTaken"));
	}

	// A charge saved and loaded while under way still has its spell (else its charge-up throws
	// and its hits do nothing), the charge-up time left, its locked aim and the units it has hit.
	[Fact]
	public void AChargeSavedAndLoadedKeepsItsSpellAndHits()
	{
		FUnitActionCharge charge = new FUnitActionCharge();
		typeof(FUnitAction).GetProperty("ActionParams").SetValue(charge, CombatTestUtil.ActionParams<FUnitActionParamsCharge>("Charge"));
		System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		typeof(FUnitActionCharge).GetField("mSpell", flags).SetValue(charge, FProtoUnitManager.GetProtoUnit("Fists").Gear.UseSpell.GetSpell("Punch"));
		typeof(FUnitActionCharge).GetField("mChargeUpRemaining", flags).SetValue(charge, 0.4f);
		charge.ForceDirection(Vector3.right);
		WorldTestHelpers.Field<System.Collections.Generic.List<int>>(charge, "mUnitsAffected").Add(7);

		FUnitActionCharge loaded = WorldTestHelpers.SaveAndLoad(charge);
		Assert.Equal("Punch", WorldTestHelpers.Field<FSpell>(loaded, "mSpell")?.Name);
		Assert.Equal(0.4f, WorldTestHelpers.Field<float>(loaded, "mChargeUpRemaining"));
		Assert.True(WorldTestHelpers.Field<bool>(loaded, "mForcedDirection"));
		Assert.Equal(new[] { 7 }, WorldTestHelpers.Field<System.Collections.Generic.List<int>>(loaded, "mUnitsAffected"));
	}

	// A beam saved and loaded while under way still has its spell, its target and its hits so
	// far; without them the loaded beam fails at once.
	[Fact]
	public void ABeamSavedAndLoadedKeepsItsSpellTargetAndHits()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit thug = CombatTestUtil.Unit("Thug1");
			FUnitActionBeam beam = new FUnitActionBeam();
			typeof(FUnitAction).GetProperty("ActionParams").SetValue(beam, CombatTestUtil.ActionParams<FUnitActionParamsBeam>("Beam"));
			System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
			typeof(FUnitActionBeam).GetField("mSpell", flags).SetValue(beam, FProtoUnitManager.GetProtoUnit("Fists").Gear.UseSpell.GetSpell("Punch"));
			typeof(FUnitActionBeam).GetField("mTarget", flags).SetValue(beam, thug);
			typeof(FUnitActionBeam).GetField("mSpellApplied", flags).SetValue(beam, 2);
			typeof(FUnitActionBeam).GetField("mBeamApplied", flags).SetValue(beam, true);

			FUnitActionBeam loaded = WorldTestHelpers.SaveAndLoad(beam, thug);
			Assert.Equal("Punch", WorldTestHelpers.Field<FSpell>(loaded, "mSpell")?.Name);
			Assert.Same(thug, WorldTestHelpers.Field<FUnit>(loaded, "mTarget"));
			Assert.Equal(2, WorldTestHelpers.Field<int>(loaded, "mSpellApplied"));
			Assert.True(WorldTestHelpers.Field<bool>(loaded, "mBeamApplied"));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A looping animation action written into a savegame and read back keeps looping: its loop tag
	// does not end it.
	[Fact]
	public void LoopingAnimationKeepsLoopingThroughASavegame()
	{
		CombatTestUtil.LoadWorld("Combat");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			Assert.True(player.DoPlayAnimation("Idle", true));
			EngineLoop.Step(2);
			FUnitActionPlayAnimation loaded = WorldTestHelpers.SaveAndLoad(player.GetPlayAnimationAction());
			loaded.HandleLoopTag();
			Assert.False(loaded.IsComplete);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
