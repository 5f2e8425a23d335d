// Stand-in for Rewired.Player: one player's controllers, maps and action values. An action's
// value comes from the enabled maps of the player's controllers: +1 for each held element bound to
// its positive side, -1 for the negative side, clamped to -1..1. A button is pressed while its
// value is not 0; the previous frame's values come from the engine's key edges.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		public class ControllerHelper
		{
			public class MapHelper
			{
				readonly ControllerHelper mOwner;
				internal readonly List<ControllerMap> mMaps = new List<ControllerMap>();

				internal MapHelper(ControllerHelper owner)
				{
					mOwner = owner;
				}

				public IEnumerable<ControllerMap> GetAllMaps()
				{
					return mMaps.ToArray();
				}

				/// <summary>Removes the maps of this controller type (userAssignableOnly: only those in user-assignable categories).</summary>
				public void ClearMaps(ControllerType controllerType, bool userAssignableOnly)
				{
					mMaps.RemoveAll(m => m.controllerType == controllerType && (!userAssignableOnly || IsUserAssignable(m.categoryId)));
				}

				/// <summary>Replaces the maps of every assigned controller of this type with its default maps.</summary>
				public void LoadDefaultMaps(ControllerType controllerType)
				{
					mMaps.RemoveAll(m => m.controllerType == controllerType);
					foreach (Controller c in mOwner.AllControllers())
					{
						if (c.type == controllerType)
							mMaps.AddRange(ReInput.CreateDefaultMaps(c));
					}
				}

				public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
				{
					foreach (ControllerMap map in mMaps)
					{
						if (map.controller != controller || (skipDisabledMaps && !map.enabled))
							continue;
						ActionElementMap aem = map.GetFirstElementMapWithAction(actionId, false);
						if (aem != null)
							return aem;
					}
					return null;
				}

				static bool IsUserAssignable(int categoryId)
				{
					InputMapCategory category = ReInput.mapping.GetMapCategory(categoryId);
					return category == null || category.userAssignable;
				}
			}

			readonly Player mPlayer;
			readonly List<Joystick> mJoysticks = new List<Joystick>();
			readonly List<CustomController> mCustomControllers = new List<CustomController>();
			bool mHasKeyboard;
			bool mHasMouse;

			public MapHelper maps { get; }
			public int joystickCount { get { return mJoysticks.Count; } }
			public IList<Joystick> Joysticks { get { return mJoysticks.AsReadOnly(); } }
			public int customControllerCount { get { return mCustomControllers.Count; } }
			public bool hasKeyboard { get { return mHasKeyboard; } }
			public bool hasMouse { get { return mHasMouse; } }
			public Keyboard Keyboard { get { return mHasKeyboard ? ReInput.KeyboardController : null; } }

			internal ControllerHelper(Player player)
			{
				mPlayer = player;
				maps = new MapHelper(this);
			}

			internal IEnumerable<Controller> AllControllers()
			{
				if (mHasKeyboard)
					yield return ReInput.KeyboardController;
				if (mHasMouse)
					yield return ReInput.MouseController;
				foreach (Joystick j in mJoysticks)
					yield return j;
				foreach (CustomController c in mCustomControllers)
					yield return c;
			}

			internal bool ContainsController(Controller controller)
			{
				foreach (Controller c in AllControllers())
				{
					if (c == controller)
						return true;
				}
				return false;
			}

			/// <summary>Assigns the controller and loads its default maps.</summary>
			public void AddController(Controller controller, bool removeFromOtherPlayers)
			{
				if (controller == null || ContainsController(controller))
					return;
				if (removeFromOtherPlayers)
					ReInput.RemoveFromOtherPlayers(controller, mPlayer);

				if (controller is Keyboard)
					mHasKeyboard = true;
				else if (controller is Mouse)
					mHasMouse = true;
				else if (controller is Joystick)
					mJoysticks.Add((Joystick)controller);
				else if (controller is CustomController)
					mCustomControllers.Add((CustomController)controller);

				maps.mMaps.AddRange(ReInput.CreateDefaultMaps(controller));
			}

			/// <summary>Unassigns the controller and drops its maps.</summary>
			public bool RemoveController(Controller controller)
			{
				if (controller == null || !ContainsController(controller))
					return false;

				if (controller is Keyboard)
					mHasKeyboard = false;
				else if (controller is Mouse)
					mHasMouse = false;
				else if (controller is Joystick)
					mJoysticks.Remove((Joystick)controller);
				else if (controller is CustomController)
					mCustomControllers.Remove((CustomController)controller);

				maps.mMaps.RemoveAll(m => m.controller == controller);
				return true;
			}

			public void ClearControllersOfType<T>() where T : Controller
			{
				foreach (Controller c in new List<Controller>(AllControllers()))
				{
					if (c is T)
						RemoveController(c);
				}
			}

			/// <summary>The last used of this player's controllers, or null.</summary>
			public Controller GetLastActiveController()
			{
				Controller last = ReInput.controllers.GetLastActiveController();
				return last != null && ContainsController(last) ? last : null;
			}
		}

		readonly Dictionary<int, ButtonState> mButtonStates = new Dictionary<int, ButtonState>();
		int mLastSampleFrame = -1;

		public int id { get; }
		public string name { get; }
		public string descriptiveName { get; }
		public bool isPlaying { get; set; } = true;
		public ControllerHelper controllers { get; }

		internal Player(int id, string name, string descriptiveName)
		{
			this.id = id;
			this.name = name;
			this.descriptiveName = descriptiveName;
			controllers = new ControllerHelper(this);
		}

		float ActionValue(int actionId, bool prev)
		{
			float value = 0f;
			foreach (ControllerMap map in controllers.maps.mMaps)
			{
				if (!map.enabled)
					continue;
				foreach (ActionElementMap aem in map.mElementMaps)
				{
					if (aem.actionId == actionId && aem.enabled && map.controller.IsElementHeld(aem.elementIdentifierId, prev))
						value += aem.axisContribution == Pole.Negative ? -1f : 1f;
				}
			}
			return Mathf.Clamp(value, -1f, 1f);
		}

		/// <summary>
		/// On the first query of a frame, notes every action's state so press and release times
		/// are kept (the game queries every action each frame).
		/// </summary>
		void SampleAll()
		{
			if (mLastSampleFrame == Time.frameCount)
				return;
			mLastSampleFrame = Time.frameCount;
			ReInput.Refresh();
			foreach (InputAction action in ReInput.mapping.Actions)
				StateOf(action.id).Sample(ActionValue(action.id, false) != 0f);
		}

		ButtonState StateOf(int actionId)
		{
			ButtonState state;
			if (!mButtonStates.TryGetValue(actionId, out state))
			{
				state = new ButtonState();
				mButtonStates[actionId] = state;
			}
			return state;
		}

		public float GetAxis(int actionId) { SampleAll(); return ActionValue(actionId, false); }
		public float GetAxisPrev(int actionId) { SampleAll(); return ActionValue(actionId, true); }

		public bool GetButton(int actionId) { SampleAll(); return ActionValue(actionId, false) != 0f; }
		public bool GetButtonPrev(int actionId) { SampleAll(); return ActionValue(actionId, true) != 0f; }
		public bool GetButtonDown(int actionId) { return GetButton(actionId) && !GetButtonPrev(actionId); }
		public bool GetButtonUp(int actionId) { return !GetButton(actionId) && GetButtonPrev(actionId); }

		/// <summary>Seconds the action has been held, 0 while it is up.</summary>
		public float GetButtonTimePressed(int actionId) { SampleAll(); return StateOf(actionId).TimePressed; }
		/// <summary>Seconds since the action was released, 0 while it is held.</summary>
		public float GetButtonTimeUnpressed(int actionId) { SampleAll(); return StateOf(actionId).TimeUnpressed; }

		/// <summary>Vibration goes to the player's joysticks; with none assigned nothing shakes.</summary>
		public void SetVibration(int motorIndex, float motorLevel, float duration, bool stopOtherMotors)
		{
		}

		public void StopVibration()
		{
		}
	}
}
