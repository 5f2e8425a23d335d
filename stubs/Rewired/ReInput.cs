// Stand-in for Rewired.ReInput, the input system's entry point: players, controllers, mapping
// and the controller events. The input data (actions, map categories, players) is read from the
// game's own generated constants (fields marked with Rewired.Dev.ActionIdFieldInfo and
// PlayerIdFieldInfo, and the Category class beside them); the default maps come from the
// stand-in's DefaultKeyboardMap. One keyboard and one mouse go to the first human player; no
// joystick ever connects, so the controller events never fire.
using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired.Dev;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public class PlayerHelper
		{
			/// <summary>Null when no player has this id.</summary>
			public Player GetPlayer(int playerId)
			{
				if (sSystemPlayer != null && sSystemPlayer.id == playerId)
					return sSystemPlayer;
				foreach (Player p in sPlayers)
				{
					if (p.id == playerId)
						return p;
				}
				return null;
			}
		}

		public class ControllerHelper
		{
			/// <summary>Gives each unassigned joystick to a player; the stand-in has none.</summary>
			public void AutoAssignJoysticks()
			{
				foreach (Joystick j in sJoysticks)
				{
					if (IsControllerAssigned(j))
						continue;
					foreach (Player p in sPlayers)
					{
						if (p.controllers.joystickCount == 0)
						{
							p.controllers.AddController(j, false);
							break;
						}
					}
				}
			}

			public bool IsJoystickAssignedToPlayer(int joystickId, int playerId)
			{
				Player p = players.GetPlayer(playerId);
				if (p == null)
					return false;
				foreach (Joystick j in p.controllers.Joysticks)
				{
					if (j.id == joystickId)
						return true;
				}
				return false;
			}

			public bool IsControllerAssigned(Controller controller)
			{
				foreach (Player p in sPlayers)
				{
					if (p.controllers.ContainsController(controller))
						return true;
				}
				return false;
			}

			/// <summary>The controller that was last used, or null before any input.</summary>
			public Controller GetLastActiveController()
			{
				Refresh();
				return sLastActiveController;
			}
		}

		public class MappingHelper
		{
			public IList<InputAction> Actions { get { return sActions.AsReadOnly(); } }

			public InputAction GetAction(int actionId)
			{
				foreach (InputAction a in sActions)
				{
					if (a.id == actionId)
						return a;
				}
				return null;
			}

			public InputAction GetAction(string actionName)
			{
				foreach (InputAction a in sActions)
				{
					if (a.name == actionName)
						return a;
				}
				return null;
			}

			/// <summary>-1 when no action has this name.</summary>
			public int GetActionId(string actionName)
			{
				InputAction a = GetAction(actionName);
				return a != null ? a.id : -1;
			}

			public InputMapCategory GetMapCategory(int categoryId)
			{
				foreach (InputMapCategory c in sCategories)
				{
					if (c.id == categoryId)
						return c;
				}
				return null;
			}

			public InputMapCategory GetMapCategory(string categoryName)
			{
				foreach (InputMapCategory c in sCategories)
				{
					if (c.name == categoryName)
						return c;
				}
				return null;
			}

			/// <summary>
			/// A new copy of the default map for this joystick type, category and layout. The
			/// stand-in's input data holds no joystick maps, so there is none to copy.
			/// </summary>
			public JoystickMap GetJoystickMapInstance(Guid joystickHardwareTypeGuid, int categoryId, int layoutId)
			{
				return null;
			}
		}

		static bool sInitialized;
		static readonly List<InputAction> sActions = new List<InputAction>();
		static readonly List<InputMapCategory> sCategories = new List<InputMapCategory>();
		static readonly List<Player> sPlayers = new List<Player>();
		static readonly List<Joystick> sJoysticks = new List<Joystick>();
		static Player sSystemPlayer;
		static Keyboard sKeyboard;
		static Mouse sMouse;
		static Controller sLastActiveController;
		static int sLastRefreshFrame = -1;

		static readonly PlayerHelper sPlayerHelper = new PlayerHelper();
		static readonly ControllerHelper sControllerHelper = new ControllerHelper();
		static readonly MappingHelper sMappingHelper = new MappingHelper();

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

		public static PlayerHelper players { get { Initialize(); return sPlayerHelper; } }
		public static ControllerHelper controllers { get { Initialize(); return sControllerHelper; } }
		public static MappingHelper mapping { get { Initialize(); return sMappingHelper; } }

		internal static Keyboard KeyboardController { get { Initialize(); return sKeyboard; } }
		internal static Mouse MouseController { get { Initialize(); return sMouse; } }

		/// <summary>
		/// Once a frame, notes which controller was used last: a controller counts as used while
		/// one of its buttons is held.
		/// </summary>
		internal static void Refresh()
		{
			Initialize();
			if (sLastRefreshFrame == Time.frameCount)
				return;
			sLastRefreshFrame = Time.frameCount;

			if (sKeyboard.AnyButtonHeld())
				sLastActiveController = sKeyboard;
			else if (sMouse.AnyButtonHeld())
				sLastActiveController = sMouse;
		}

		/// <summary>Removes the controller from every player but the one given.</summary>
		internal static void RemoveFromOtherPlayers(Controller controller, Player keeper)
		{
			foreach (Player p in sPlayers)
			{
				if (p != keeper)
					p.controllers.RemoveController(controller);
			}
		}

		internal static void Initialize()
		{
			if (sInitialized)
				return;
			sInitialized = true;

			sKeyboard = new Keyboard();
			sMouse = new Mouse();
			LoadInputData();

			// The first human player gets the keyboard and mouse, with their default maps.
			Player first = null;
			foreach (Player p in sPlayers)
			{
				if (first == null || p.id < first.id)
					first = p;
			}
			if (first != null)
			{
				first.controllers.AddController(sKeyboard, true);
				first.controllers.AddController(sMouse, true);
			}
		}

		/// <summary>
		/// Reads the actions, map categories and players from the constants that the game's own
		/// files declare with the Rewired.Dev attributes.
		/// </summary>
		static void LoadInputData()
		{
			string ownName = typeof(ReInput).Assembly.GetName().Name;
			List<Type> categoryTypes = new List<Type>();
			Dictionary<int, string> actionCategoryNames = new Dictionary<int, string>();

			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm == typeof(ReInput).Assembly || !References(asm, ownName))
					continue;

				foreach (Type type in GetTypes(asm))
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
					{
						if (!field.IsLiteral || field.FieldType != typeof(int))
							continue;

						ActionIdFieldInfoAttribute actionInfo = field.GetCustomAttribute<ActionIdFieldInfoAttribute>();
						if (actionInfo != null)
						{
							int id = (int)field.GetRawConstantValue();
							sActions.Add(new InputAction { id = id, name = field.Name, descriptiveName = actionInfo.friendlyName ?? field.Name, type = ActionTypeFor(field.Name) });
							actionCategoryNames[id] = actionInfo.categoryName;

							Type categoryType = asm.GetType(string.IsNullOrEmpty(type.Namespace) ? "Category" : type.Namespace + ".Category");
							if (categoryType != null && !categoryTypes.Contains(categoryType))
								categoryTypes.Add(categoryType);
						}

						PlayerIdFieldInfoAttribute playerInfo = field.GetCustomAttribute<PlayerIdFieldInfoAttribute>();
						if (playerInfo != null)
						{
							Player player = new Player((int)field.GetRawConstantValue(), field.Name, playerInfo.friendlyName ?? field.Name);
							if (field.Name == "System")
								sSystemPlayer = player;
							else
								sPlayers.Add(player);
						}
					}
				}
			}

			foreach (Type categoryType in categoryTypes)
			{
				foreach (FieldInfo field in categoryType.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					if (field.IsLiteral && field.FieldType == typeof(int))
						sCategories.Add(new InputMapCategory { id = (int)field.GetRawConstantValue(), name = field.Name, descriptiveName = field.Name });
				}
			}
			if (sCategories.Count == 0)
				sCategories.Add(new InputMapCategory { id = 0, name = "Default", descriptiveName = "Default" });

			foreach (InputAction action in sActions)
			{
				InputMapCategory category = sMappingHelper.GetMapCategory(actionCategoryNames[action.id] ?? "Default");
				action.categoryId = category != null ? category.id : 0;
			}

			sActions.Sort((a, b) => a.id.CompareTo(b.id));
			sPlayers.Sort((a, b) => a.id.CompareTo(b.id));
		}

		/// <summary>
		/// An action bound with a negative side in the default maps is an axis, and so is one
		/// whose name ends in Horiz, Vert or Axis; all others are buttons.
		/// </summary>
		static InputActionType ActionTypeFor(string actionName)
		{
			if (actionName.EndsWith("Horiz") || actionName.EndsWith("Vert") || actionName.EndsWith("Axis"))
				return InputActionType.Axis;
			foreach (string row in DefaultKeyboardMap.Rows)
			{
				string[] cols = row.Split('|');
				if (cols.Length > 3 && cols[1] == actionName)
					return InputActionType.Axis;
			}
			return InputActionType.Button;
		}

		static bool References(Assembly asm, string name)
		{
			foreach (AssemblyName refName in asm.GetReferencedAssemblies())
			{
				if (refName.Name == name)
					return true;
			}
			return false;
		}

		static IEnumerable<Type> GetTypes(Assembly asm)
		{
			try
			{
				return asm.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				List<Type> loaded = new List<Type>();
				foreach (Type t in e.Types)
				{
					if (t != null)
						loaded.Add(t);
				}
				return loaded;
			}
		}

		/// <summary>
		/// Builds the default maps of one controller from the stand-in's table: one map per
		/// category that binds at least one of that controller's elements, on layout 0. Maps of
		/// the Default category start enabled; the others start disabled.
		/// </summary>
		internal static List<ControllerMap> CreateDefaultMaps(Controller controller)
		{
			Initialize();
			Dictionary<int, ControllerMap> byCategory = new Dictionary<int, ControllerMap>();
			List<ControllerMap> maps = new List<ControllerMap>();

			foreach (string row in DefaultKeyboardMap.Rows)
			{
				string[] cols = row.Split('|');
				InputMapCategory category = sMappingHelper.GetMapCategory(cols[0]);
				InputAction action = sMappingHelper.GetAction(cols[1]);
				if (category == null || action == null)
					continue;

				for (int side = 2; side < cols.Length && side < 4; side++)
				{
					foreach (string keyName in cols[side].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), keyName);
						bool isMouse = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;
						if ((controller.type == ControllerType.Mouse) != isMouse || controller.type == ControllerType.Joystick || controller.type == ControllerType.Custom)
							continue;

						ControllerMap map;
						if (!byCategory.TryGetValue(category.id, out map))
						{
							map = controller.type == ControllerType.Mouse ? (ControllerMap)new MouseMap() : new KeyboardMap();
							map.categoryId = category.id;
							map.layoutId = 0;
							map.controller = controller;
							map.controllerId = controller.id;
							map.enabled = category.id == 0;
							byCategory[category.id] = map;
							maps.Add(map);
						}

						int elementId = isMouse ? key - KeyCode.Mouse0 : (int)key;
						map.Add(new ActionElementMap
						{
							actionId = action.id,
							elementIdentifierId = elementId,
							elementIdentifierName = isMouse ? "Mouse Button " + elementId : key.ToString(),
							elementType = ControllerElementType.Button,
							axisContribution = side == 3 ? Pole.Negative : Pole.Positive,
							keyCode = isMouse ? KeyCode.None : key,
						});
					}
				}
			}
			return maps;
		}
	}
}
