// Stand-in for the Rewired input data's default keyboard and mouse maps: the stand-in's own plain
// table. Each row: map category | action name | keys for the button or the positive side |
// keys for the negative side (axes only). Key names are UnityEngine.KeyCode names; Mouse0..Mouse6
// are mouse buttons. Escape is never bound: the game reads it itself as its back and pause key
// (binding it too would toggle the pause menu twice). Nor is Return in the world: the dialogs that
// Interact opens read it themselves as Yes, and would take the same key-down.
namespace Rewired
{
	internal static class DefaultKeyboardMap
	{
		internal static readonly string[] Rows =
		{
			// In the world: move, act, spells, menus.
			"PageWorld|WalkHoriz|D RightArrow|A LeftArrow",
			"PageWorld|WalkVert|W UpArrow|S DownArrow",
			"PageWorld|Interact|E",
			"PageWorld|Special|Q",
			"PageWorld|Block|Space",
			"PageWorld|Spell1|Alpha1",
			"PageWorld|Spell2|Alpha2",
			"PageWorld|Spell3|Alpha3",
			"PageWorld|Spell4|Alpha4",
			"PageWorld|Spell5|Alpha5",
			"PageWorld|Spell6|Alpha6",
			"PageWorld|Spell7|Alpha7",
			"PageWorld|Spell8|Alpha8",
			"PageWorld|Spell9|Alpha9",
			"PageWorld|Spell10|Alpha0",
			"PageWorld|UseMedkit|H",
			"PageWorld|UseCoffee|C",
			"PageWorld|ShowMap|M",
			"PageWorld|ShowInventory|I",
			"PageWorld|CharacterSwitchNext|Tab",
			"PageWorld|CharacterSwitchPrev|R",
			"PageWorld|LastHero|F",
			"PageWorld|BuddySwap|G",
			"PageWorld|BuddySpecial|V",
			"PageWorld|BuddyStay|B",
			"PageWorld|BuddyFollow|N",
			"PageWorld|BuddyToggleFollow|T",
			"PageWorld|FaceButtonTop|Y",
			"PageWorld|OptionsMenu|P",
			"PageWorld|Cancel|Backspace",
			"PageWorld|TabNext|PageDown",
			"PageWorld|TabPrev|PageUp",
			"PageWorld|ScrollHoriz|Keypad6|Keypad4",
			"PageWorld|ScrollVert|Keypad8|Keypad2",

			// Menus and panels. Escape (back), Return and the arrows are the game's own keys here,
			// and Backspace edits text, so Cancel is not bound in these maps.
			"GenericUI|UIHoriz|D|A",
			"GenericUI|UIVert|W|S",
			"GenericUI|Select|Space",
			"GenericUI|TabNext|E PageDown",
			"GenericUI|TabPrev|Q PageUp",
			"GenericUI|FaceButtonTop|Y",
			"GenericUI|ScrollHoriz|Keypad6|Keypad4",
			"GenericUI|ScrollVert|Keypad8|Keypad2",

			"Default|UIHoriz|D|A",
			"Default|UIVert|W|S",
			"Default|Select|Space",
			"Default|TabNext|E PageDown",
			"Default|TabPrev|Q PageUp",

			// Conversations: choose and go on.
			"Conversation|UIHoriz|D|A",
			"Conversation|UIVert|W|S",
			"Conversation|Select|Space",
			"Conversation|Interact|E",
			"Conversation|Cancel|Backspace",

			// The dungeon map: pan, pages, close.
			"DungeonMap|ScrollHoriz|D|A",
			"DungeonMap|ScrollVert|W|S",
			"DungeonMap|UIHoriz|D|A",
			"DungeonMap|UIVert|W|S",
			"DungeonMap|Select|Space",
			"DungeonMap|ShowMap|M",
			"DungeonMap|TabNext|E PageDown",
			"DungeonMap|TabPrev|Q PageUp",
		};
	}
}
