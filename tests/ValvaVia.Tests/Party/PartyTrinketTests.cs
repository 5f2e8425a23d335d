using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyTrinketTests
{
	// Socket 0 of the party panel → its trinket button → the picker's first trinket → the
	// picker's button.
	static void SocketFirstTrinket(FNode party, int socket)
	{
		List<FNodePartyCharacterItem> sockets = WorldTestHelpers.Field<List<FNodePartyCharacterItem>>(party, "mTrinketItems");
		Assert.True(sockets.Count > socket, "the party panel has " + sockets.Count + " trinket sockets");
		PartyTestUtil.ClickInMouseMode(sockets[socket]);
		EngineLoop.Step(3);
		WorldTestHelpers.Click(WorldTestHelpers.Field<FNode>(party, "mTrinketButton"));
		FPageTrinketPicker picker = FApp.HUD.PageTrinketPicker;
		Assert.True(EngineLoop.RunUntil(() => picker.OnStage, 60), "the trinket picker did not open");
		EngineLoop.Step(10);
		List<FNodePartyCharacterItem> trinkets = WorldTestHelpers.Field<List<FNodePartyCharacterItem>>(picker, "mTrinketItems");
		Assert.Single(trinkets);
		WorldTestHelpers.Click(trinkets[0]);
		EngineLoop.Step(3);
		WorldTestHelpers.Click(WorldTestHelpers.Field<FNode>(picker, "mTrinketButton"));
		EngineLoop.Step(10);
	}

	// O opens the party panel; a trinket socket's button opens the trinket picker, whose
	// button puts the party's lucky charm into the socket (FInventory.GetActiveTrinkets lists it).
	// The one charm cannot go into a second socket: the picker stays open and the socket empty.
	[Fact]
	public void TrinketPickerSocketsAnOwnedTrinketOnce()
	{
		PartyTestUtil.LoadPartyWorld();
		try
		{
			FNode party = PartyTestUtil.PageWorldField<FNode>("mPlayerOneParty");
			PartyTestUtil.Press(KeyCode.O, 10);
			Assert.True(party.OnStage, "O did not open the party panel");
			Assert.Empty(FApp.PlayerMeta.SharedInventory.GetActiveTrinkets());

			SocketFirstTrinket(party, 0);
			FPageTrinketPicker picker = FApp.HUD.PageTrinketPicker;
			Assert.True(EngineLoop.RunUntil(() => !picker.OnStage, 60), "the picker did not close");
			Assert.Equal("LuckyCharm", FApp.PlayerMeta.GetActiveTrinket(0));
			Assert.Equal(new List<string> { "LuckyCharm" }, FApp.PlayerMeta.SharedInventory.GetActiveTrinkets());

			EngineLoop.Step(5);
			SocketFirstTrinket(party, 1);
			Assert.True(picker.OnStage, "the picker took a trinket already in use");
			Assert.Equal("", FApp.PlayerMeta.GetActiveTrinket(1));
			Assert.Single(FApp.PlayerMeta.SharedInventory.GetActiveTrinkets());
			PartyTestUtil.Press(KeyCode.Escape, 20);
			Assert.False(picker.OnStage);
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(party.OnStage);
		}
		finally
		{
			PartyTestUtil.Cleanup();
		}
	}
}
