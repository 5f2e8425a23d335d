/*
 * Maps the names of input actions, action categories, controller layouts and players to the
 * integer ids used by the Rewired input library, so game code can pass a named constant instead of
 * a bare number. Each group sits in its own static class, and ids are unique only within a group:
 * 0 is Spell1, the Default category, every Default layout and HumanPlayerA. Every member is a
 * const, so its value is copied into each caller at compile time, and a changed id only takes
 * effect once the callers are rebuilt.
 */
namespace RewiredConsts
{
	/// <summary>
	/// Action ids, each tagged with a Rewired attribute whose friendlyName repeats the field name
	/// and whose categoryName is "Default" for every entry. The ids do not follow the names: Spell2
	/// is 7 while Spell3 is 1, so a spell number cannot be turned into an id by arithmetic.
	/// </summary>
	public static class Action
	{
[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell1")]
		public const int Spell1 = 0;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell3")]
		public const int Spell3 = 1;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "WalkHoriz")]
		public const int WalkHoriz = 2;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "WalkVert")]
		public const int WalkVert = 3;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "TabNext")]
		public const int TabNext = 4;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "TabPrev")]
		public const int TabPrev = 5;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Cancel")]
		public const int Cancel = 6;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell2")]
		public const int Spell2 = 7;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact")]
		public const int Interact = 8;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell4")]
		public const int Spell4 = 9;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "UIVert")]
		public const int UIVert = 10;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "UIHoriz")]
		public const int UIHoriz = 11;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Select")]
		public const int Select = 12;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "ScrollVert")]
		public const int ScrollVert = 13;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "ScrollHoriz")]
		public const int ScrollHoriz = 14;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "OptionsMenu")]
		public const int OptionsMenu = 15;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "DoNothingButton")]
		public const int DoNothingButton = 16;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "DoNothingAxis")]
		public const int DoNothingAxis = 17;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell5")]
		public const int Spell5 = 18;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell6")]
		public const int Spell6 = 19;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell7")]
		public const int Spell7 = 20;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell8")]
		public const int Spell8 = 21;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell9")]
		public const int Spell9 = 22;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Spell10")]
		public const int Spell10 = 23;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "CharacterSwitchNext")]
		public const int CharacterSwitchNext = 24;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "CharacterSwitchPrev")]
		public const int CharacterSwitchPrev = 25;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "ShowMap")]
		public const int ShowMap = 26;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "ShowInventory")]
		public const int ShowInventory = 27;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "FaceButtonTop")]
		public const int FaceButtonTop = 28;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Special")]
		public const int Special = 29;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "UseMedkit")]
		public const int UseMedkit = 30;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "BuddySwap")]
		public const int BuddySwap = 31;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "BuddySpecial")]
		public const int BuddySpecial = 32;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "BuddyStay")]
		public const int BuddyStay = 33;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "UseCoffee")]
		public const int UseCoffee = 34;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "BuddyFollow")]
		public const int BuddyFollow = 35;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "BuddyToggleFollow")]
		public const int BuddyToggleFollow = 36;
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "LastHero")]
		public const int LastHero = 37;
		/// <summary>
		/// Block is 39 and no field here holds 38, so the ids have a gap: there are 39 fields but
		/// the highest id is 39, so an array sized by the field count would be one slot too short
		/// to index by id.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Block")]
		public const int Block = 39;
	}

	/// <summary>
	/// Category ids. Default is the category that every action above names, but the attributes
	/// refer to it by the string "Default", not by this number.
	/// </summary>
	public static class Category
	{
		public const int Default = 0;
		public const int PageWorld = 1;
		public const int GenericUI = 2;
		public const int Conversation = 3;
		public const int DungeonMap = 4;
	}

	/// <summary>
	/// Layout ids are numbered separately for each controller type, so every type uses 0 for its
	/// Default layout, and a layout id only has meaning together with its controller type.
	/// </summary>
	public static class Layout
	{
		public static class CustomController
		{
			public const int Default = 0;
		}
		public static class Joystick
		{
			public const int Default = 0;
			/// <summary>
			/// Joystick is the only controller type here with a second layout, id 1.
			/// </summary>
			public const int PS4_O_Enter = 1;
		}
		public static class Keyboard
		{
			public const int Default = 0;
		}
		public static class Mouse
		{
			public const int Default = 0;
		}
	}

	/// <summary>
	/// Player ids, tagged with Rewired's player attribute; the human players count up from 0.
	/// </summary>
	public static class Player
	{
[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "System")]
		public const int System = 9999999;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "HumanPlayerA")]
		public const int HumanPlayerA = 0;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName = "HumanPlayerB")]
		public const int HumanPlayerB = 1;
	}
}
