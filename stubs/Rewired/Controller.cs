// Stand-in for Rewired.Controller and its kinds (Joystick, Keyboard, Mouse, CustomController).
// The keyboard and mouse read the engine stand-in's UnityEngine.Input; no joystick ever connects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class ControllerElementIdentifier
	{
		public int id { get; }
		public string name { get; }

		public ControllerElementIdentifier(int id, string name)
		{
			this.id = id;
			this.name = name;
		}
	}

	public abstract class Controller
	{
		public class Button
		{
			readonly Func<bool> mIsHeld;
			readonly Func<bool> mWasHeld;
			readonly ButtonState mState = new ButtonState();

			public int id { get { return elementIdentifier.id; } }
			public string name { get { return elementIdentifier.name; } }
			public ControllerElementIdentifier elementIdentifier { get; }
			public bool value { get { return mIsHeld(); } }
			public bool valuePrev { get { return mWasHeld(); } }
			public bool doublePressedAndHeld { get { Sample(); return mState.DoublePressedAndHeld; } }
			public float timePressed { get { Sample(); return mState.TimePressed; } }
			public float timeUnpressed { get { Sample(); return mState.TimeUnpressed; } }

			internal Button(ControllerElementIdentifier identifier, Func<bool> isHeld, Func<bool> wasHeld)
			{
				elementIdentifier = identifier;
				mIsHeld = isHeld;
				mWasHeld = wasHeld;
			}

			internal void Sample()
			{
				mState.Sample(value);
			}
		}

		protected readonly List<Button> mButtons = new List<Button>();

		public int id { get; internal set; }
		public string name { get; protected set; }
		public ControllerType type { get; protected set; }
		public bool isConnected { get; internal set; } = true;
		public string hardwareName { get; protected set; }
		public string hardwareIdentifier { get; protected set; }
		public Guid hardwareTypeGuid { get; protected set; } = Guid.Empty;
		public int buttonCount { get { return mButtons.Count; } }
		public IList<Button> Buttons { get { return mButtons.AsReadOnly(); } }

		/// <summary>True while any of this controller's buttons is held.</summary>
		internal bool AnyButtonHeld()
		{
			foreach (Button b in mButtons)
			{
				if (b.value)
					return true;
			}
			return false;
		}

		/// <summary>Whether the element with this id is held now (prev = in the frame before).</summary>
		internal abstract bool IsElementHeld(int elementIdentifierId, bool prev);
	}

	public class Joystick : Controller
	{
		public Guid deviceInstanceGuid { get; internal set; }
		public bool supportsVibration { get; internal set; }

		internal Joystick()
		{
			type = ControllerType.Joystick;
		}

		internal override bool IsElementHeld(int elementIdentifierId, bool prev)
		{
			return false;
		}
	}

	public class CustomController : Controller
	{
		internal CustomController()
		{
			type = ControllerType.Custom;
		}

		internal override bool IsElementHeld(int elementIdentifierId, bool prev)
		{
			return false;
		}
	}

	/// <summary>
	/// Every key the engine knows below the mouse buttons is one button; its element id is the
	/// KeyCode value.
	/// </summary>
	public class Keyboard : Controller
	{
		internal Keyboard()
		{
			type = ControllerType.Keyboard;
			name = "Keyboard";
			hardwareName = "Keyboard";
			hardwareIdentifier = "Keyboard";
			foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
			{
				if (key == KeyCode.None || key >= KeyCode.Mouse0)
					continue;
				KeyCode k = key;
				mButtons.Add(new Button(new ControllerElementIdentifier((int)k, k.ToString()), () => IsKeyHeld(k, false), () => IsKeyHeld(k, true)));
			}
		}

		/// <summary>
		/// The previous frame's state comes from the engine's edges: a key held now or released this
		/// frame was held before, unless it went down this frame (a press and release within one
		/// frame is not seen).
		/// </summary>
		internal static bool IsKeyHeld(KeyCode key, bool prev)
		{
			if (!prev)
				return Input.GetKey(key);
			return !Input.GetKeyDown(key) && (Input.GetKey(key) || Input.GetKeyUp(key));
		}

		internal override bool IsElementHeld(int elementIdentifierId, bool prev)
		{
			return IsKeyHeld((KeyCode)elementIdentifierId, prev);
		}
	}

	/// <summary>
	/// The mouse buttons; the element id of button n is n (0 left, 1 right, 2 middle, ...).
	/// </summary>
	public class Mouse : Controller
	{
		internal const int cButtonCount = 7;

		internal Mouse()
		{
			type = ControllerType.Mouse;
			name = "Mouse";
			hardwareName = "Mouse";
			hardwareIdentifier = "Mouse";
			for (int i = 0; i < cButtonCount; i++)
			{
				int b = i;
				mButtons.Add(new Button(new ControllerElementIdentifier(b, "Mouse Button " + b), () => IsMouseButtonHeld(b, false), () => IsMouseButtonHeld(b, true)));
			}
		}

		internal static bool IsMouseButtonHeld(int button, bool prev)
		{
			if (!prev)
				return Input.GetMouseButton(button);
			return !Input.GetMouseButtonDown(button) && (Input.GetMouseButton(button) || Input.GetMouseButtonUp(button));
		}

		internal override bool IsElementHeld(int elementIdentifierId, bool prev)
		{
			return IsMouseButtonHeld(elementIdentifierId, prev);
		}
	}
}
