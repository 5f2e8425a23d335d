using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class PartyDungeonMapTests
{
	static FSprite TreasureIcon(FPanelDungeonMap map)
	{
		foreach (KeyValuePair<FDungeonMapMarker, FSprite> entry in WorldTestHelpers.Field<Dictionary<FDungeonMapMarker, FSprite>>(map, "mMarkerIcons"))
		{
			if (entry.Key.Unit != null && entry.Key.Unit.UniqueName == "Treasure")
			{
				return entry.Value;
			}
		}
		return null;
	}

	// M shows the dungeon map. The treasure's marker is hidden as the world starts
	// (FEffectMapMarkerHide) and its vault room is unexplored; walking onto the lookout reveals
	// the vault (FEffectRevealRoom) and shows the marker (FEffectMapMarkerShow), and the map then
	// draws the treasure's icon. The map camera and the icon sit at finite places and move with
	// the arrow keys: the camera left and up, the icon right and down on the map.
	[Fact]
	public void MapShowsMarkersAndRoomsTheTriggersReveal()
	{
		PartyTestUtil.LoadPartyWorld();
		try
		{
			FPanelDungeonMap map = PartyTestUtil.PageWorldField<FPanelDungeonMap>("mPlayerOneDungeonMap");
			FRoom vault = FApp.World.GetRoomByName("Vault");
			Assert.Equal(FRoom.RoomStates.Hidden, vault.State);

			PartyTestUtil.Press(KeyCode.M, 10);
			Assert.True(map.OnStage, "M did not open the map");
			Assert.Null(TreasureIcon(map));
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(map.OnStage);

			// Right on screen and down on screen together walk +x, onto the lookout.
			Input.SimulateKeyDown(KeyCode.D);
			Input.SimulateKeyDown(KeyCode.S);
			bool revealed = EngineLoop.RunUntil(() => vault.State != FRoom.RoomStates.Hidden, 300);
			Input.SimulateKeyUp(KeyCode.D);
			Input.SimulateKeyUp(KeyCode.S);
			EngineLoop.Step(10);
			Assert.True(revealed, "the lookout did not reveal the vault: player on " + WorldTestHelpers.PlayerUnit().TilePosition);

			PartyTestUtil.Press(KeyCode.M, 10);
			Assert.True(map.OnStage);
			FSprite icon = TreasureIcon(map);
			Assert.NotNull(icon);
			Assert.True(icon.Visible, "the treasure's icon is hidden");
			Transform camera = WorldTestHelpers.Field<FNodeDungeonView>(map, "mMap").Camera.transform;
			Vector3 cameraAt = camera.position;
			Vector2 iconAt = icon.Position;
			Assert.True(float.IsFinite(cameraAt.x + cameraAt.y + iconAt.x + iconAt.y), "the map is at " + cameraAt + ", the icon at " + iconAt);
			WorldTestHelpers.HoldKey(KeyCode.LeftArrow, 30);
			WorldTestHelpers.HoldKey(KeyCode.UpArrow, 30);
			Assert.True(camera.position.x < cameraAt.x - 1f && camera.position.y > cameraAt.y + 1f, "the map camera is at " + camera.position);
			Assert.True(icon.x > iconAt.x + 10f && icon.y < iconAt.y - 10f, "the icon is at " + icon.Position);
			PartyTestUtil.Press(KeyCode.Escape);
			Assert.False(map.OnStage);
		}
		finally
		{
			PartyTestUtil.Cleanup();
		}
	}
}
