// Stand-in for Rewired's controller maps: a map binds elements of one controller to actions, for
// one map category and layout, and can be enabled or disabled.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// ActionElementMap binds one action to one controller element and side; ControllerMap keeps
	/// these in insertion order, numbers each by its list position when added, and returns the
	/// first one matching an action.
	/// </summary>
	public class ActionElementMap
	{
		public int id { get; internal set; }
		public int actionId { get; internal set; }
		public int elementIdentifierId { get; internal set; }
		public string elementIdentifierName { get; internal set; }
		public ControllerElementType elementType { get; internal set; }
		public Pole axisContribution { get; internal set; }
		public KeyCode keyCode { get; internal set; }
		public bool enabled { get; set; } = true;
		public ControllerMap controllerMap { get; internal set; }
	}

	public class ControllerMap
	{
		static int sNextId;

		internal readonly List<ActionElementMap> mElementMaps = new List<ActionElementMap>();

		public int id { get; }
		public int categoryId { get; internal set; }
		public int layoutId { get; internal set; }
		public bool enabled { get; set; }
		public ControllerType controllerType { get; internal set; }
		public int controllerId { get; internal set; }
		public Controller controller { get; internal set; }

		internal ControllerMap()
		{
			id = sNextId++;
		}

		internal void Add(ActionElementMap map)
		{
			map.id = mElementMaps.Count;
			map.controllerMap = this;
			mElementMaps.Add(map);
		}

		public ActionElementMap GetFirstElementMapWithAction(int actionId)
		{
			return GetFirstElementMapWithAction(actionId, false);
		}

		/// <summary>skipDisabled leaves out element maps that are switched off.</summary>
		public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabled)
		{
			foreach (ActionElementMap aem in mElementMaps)
			{
				if (aem.actionId == actionId && (!skipDisabled || aem.enabled))
					return aem;
			}
			return null;
		}
	}

	public class JoystickMap : ControllerMap
	{
		internal JoystickMap()
		{
			controllerType = ControllerType.Joystick;
		}
	}

	public class KeyboardMap : ControllerMap
	{
		internal KeyboardMap()
		{
			controllerType = ControllerType.Keyboard;
		}
	}

	public class MouseMap : ControllerMap
	{
		internal MouseMap()
		{
			controllerType = ControllerType.Mouse;
		}
	}
}
