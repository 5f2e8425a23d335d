using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyCharacterSwitchTests
{
	// The party world's trigger unlocks Nancy (FEffectUnlockPlayerCharacter); Tab
	// (CharacterSwitchNext) switches the player's unit to her, R (CharacterSwitchPrev) back, F
	// (LastHero) recalls the hero played before; clicking the buddy's portrait swaps the player
	// and the buddy.
	[Fact]
	public void SwitchKeysAndPortraitChangeTheControlledCharacter()
	{
		PartyTestUtil.LoadPartyWorld();
		try
		{
			Assert.Contains("Nancy", FApp.PlayerMeta.UnlockedPlayerCharacters);
			Assert.Equal("Hopper", WorldTestHelpers.PlayerUnit().ProtoUnitName);
			Assert.Equal("Joyce", FApp.World.CoopUnit.ProtoUnitName);

			// Hopper is stored as a hero to recall once controlled for 3 s.
			EngineLoop.Step(200);
			PartyTestUtil.Press(KeyCode.Tab);
			// Joyce is the buddy's, so the next character is Nancy.
			Assert.Equal("Nancy", WorldTestHelpers.PlayerUnit().ProtoUnitName);
			Assert.Equal("Joyce", FApp.World.CoopUnit.ProtoUnitName);

			PartyTestUtil.Press(KeyCode.R);
			Assert.Equal("Hopper", WorldTestHelpers.PlayerUnit().ProtoUnitName);

			PartyTestUtil.Press(KeyCode.Tab);
			Assert.Equal("Nancy", WorldTestHelpers.PlayerUnit().ProtoUnitName);
			PartyTestUtil.Press(KeyCode.F);
			Assert.Equal("Hopper", WorldTestHelpers.PlayerUnit().ProtoUnitName);

			// The buddy's portrait button swaps the two units between the players.
			FUnit hopper = WorldTestHelpers.PlayerUnit();
			FUnit joyce = FApp.World.CoopUnit;
			FPanelPlayer buddyPanel = WorldTestHelpers.Field<System.Collections.Generic.List<FPanelPlayer>>(FApp.PageWorld, "mPlayerPanels")[1];
			Assert.Equal(joyce.ID, buddyPanel.UnitID);
			WorldTestHelpers.Click(WorldTestHelpers.Field<FPanelPlayerPortraitButton>(buddyPanel, "mPortraitButton"));
			Assert.Same(joyce, WorldTestHelpers.PlayerUnit());
			Assert.Same(hopper, FApp.World.CoopUnit);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The switch keys change nothing while the CharacterSwitchingLocked game state variable is
	// set, nor in the start world, where the only other unlocked character is the buddy's.
	[Fact]
	public void SwitchKeysDoNothingWhenLockedOrNoFreeCharacter()
	{
		PartyTestUtil.LoadPartyWorld();
		try
		{
			FGameStateVariable locked = FApp.PlayerMeta.GetOrCreateVariable("CharacterSwitchingLocked");
			locked.SetValue(1);
			PartyTestUtil.Press(KeyCode.Tab);
			PartyTestUtil.Press(KeyCode.R);
			Assert.Equal("Hopper", WorldTestHelpers.PlayerUnit().ProtoUnitName);
			locked.SetValue(0);
			PartyTestUtil.Press(KeyCode.Tab);
			Assert.Equal("Nancy", WorldTestHelpers.PlayerUnit().ProtoUnitName);
			WorldTestHelpers.QuitToMainMenu();

			WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
			Assert.DoesNotContain("Nancy", FApp.PlayerMeta.UnlockedPlayerCharacters);
			PartyTestUtil.Press(KeyCode.Tab);
			Assert.Equal("Hopper", WorldTestHelpers.PlayerUnit().ProtoUnitName);
			Assert.Equal("Joyce", FApp.World.CoopUnit.ProtoUnitName);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
