using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Shared helpers of the party-area tests. The party world "Party" (Data/Worlds.xml, map
/// Data/Maps/Party.xml, triggers Data/Triggers/PartyTriggers.xml, units in the tests' Scenes/Default.scene) is
/// loaded through the debug console's Load command. Its start trigger unlocks a third player
/// character (Nancy) and gives the player $2.00, two bandages, a bat, a garden gnome, three scrap and a
/// lucky charm. The player starts on tile (4, 2); one diagonal step away stand the shopkeeper (D),
/// the fence crate (A), the bench (W) and the sign (S).
/// </summary>
public static class PartyTestUtil
{
	public static void LoadPartyWorld()
	{
		ScriptTestUtil.LoadMap("Party");
	}

	/// <summary>
	/// Presses a key for one frame and lets the frames after it run.
	/// </summary>
	public static void Press(KeyCode key, int frames = 5)
	{
		Input.SimulateKeyPress(key);
		EngineLoop.Step(frames);
	}

	/// <summary>
	/// Turns the player's unit toward a neighbour with a short press of a walk key, then presses
	/// Interact (E).
	/// </summary>
	public static void InteractToward(KeyCode walkKey)
	{
		Input.SimulateKeyDown(walkKey);
		EngineLoop.Step(4);
		Input.SimulateKeyUp(walkKey);
		EngineLoop.Step(5);
		Press(KeyCode.E, 10);
	}

	public static T PageWorldField<T>(string name)
	{
		return WorldTestHelpers.Field<T>(FApp.PageWorld, name);
	}

	public static FNodeInventory Inventory()
	{
		return PageWorldField<FNodeInventory>("mPlayerOneInventory");
	}

	/// <summary>
	/// The inventory panel's entry for the named item, or null.
	/// </summary>
	public static FNodeInventoryItem InventoryEntry(string itemName)
	{
		List<FNodeInventoryItem> entries = WorldTestHelpers.Field<List<FNodeInventoryItem>>(Inventory(), "mInventoryItems");
		return entries.Find(entry => entry.ProtoUnit != null && entry.ProtoUnit.Name == itemName);
	}

	/// <summary>
	/// Keys act as the Rewired "gamepad" and put the game in gamepad mode; the first click after
	/// them only switches back to mouse mode (the panels then rebuild), so it is repeated.
	/// </summary>
	public static void ClickInMouseMode(FNode node)
	{
		if (FInputManager.GamepadMode)
		{
			WorldTestHelpers.Click(node);
			EngineLoop.Step(3);
		}
		WorldTestHelpers.Click(node);
	}

	/// <summary>
	/// Clicks the named entry of the inventory panel, then the panel's interact button of that
	/// name (mConsumeItemNode, mEquipItemNode, mBuyItemNode, mSellItemNode).
	/// </summary>
	public static void ClickEntryThen(string itemName, string interactNode)
	{
		FNodeInventoryItem entry = InventoryEntry(itemName);
		Assert.NotNull(entry);
		ClickInMouseMode(entry);
		EngineLoop.Step(3);
		WorldTestHelpers.Click(WorldTestHelpers.Field<FNode>(Inventory(), interactNode));
		EngineLoop.Step(3);
	}

	/// <summary>
	/// For a finally block: closes the menu panels and pages a test may have left open, then
	/// quits to the main menu.
	/// </summary>
	public static void Cleanup()
	{
		if (FApp.PageWorld != null && FApp.World != null)
		{
			FApp.PageWorld.CloseCarousel();
			while (FApp.HUD.TopPage != FApp.PageWorld && FApp.HUD.TopPage != FApp.HUD.PageMainMenu && FApp.HUD.TopPage != null)
			{
				FApp.HUD.PopPage(FApp.HUD.TopPage);
				EngineLoop.Step(30);
			}
			EngineLoop.Step(5);
		}
		WorldTestHelpers.EnsureMainMenu();
	}
}
