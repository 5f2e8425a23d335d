// Stand-in for the Unity engine: Input, keyboard, mouse and touches of a desktop without devices.
// Input is given from outside through these stand-in hooks; each takes effect at the next frame
// (EngineLoop.Step), in the order given, and GetKeyDown/GetKeyUp are true for exactly that frame:
//   Input.SimulateKeyDown(KeyCode) / SimulateKeyUp(KeyCode)
//   Input.SimulateKeyPress(KeyCode)       down at the next frame, up at the one after
//   Input.SimulateString(string)          per character: key down + up with that character
//   Input.SimulateMouseButtonDown(int) / SimulateMouseButtonUp(int) / SimulateClick(int)
//   Input.SimulateMousePosition(Vector3)  pixels, origin bottom-left
// Keys, buttons and moves also become GUI Events (Event.current) sent with OnGUI in that frame.
// A key pressed while Control or Command is held types no character (a shortcut such as Ctrl+A), and
// Backspace's GUI event carries no '\b' character (the engine strips it).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Input
	{
		enum Kind { KeyDown, KeyUp, MouseMove }

		sealed class Pending
		{
			public Kind kind;
			public KeyCode key;
			public char character;
			public Vector3 position;
			public int delay;
		}

		static readonly List<Pending> sPending = new List<Pending>();
		static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sUp = new HashSet<KeyCode>();
		static Vector3 sMousePosition;
		static Touch[] sTouches = new Touch[0];
		internal static readonly List<Event> sFrameEvents = new List<Event>();

		public static bool multiTouchEnabled { get; set; } = true;
		public static bool mousePresent { get { return true; } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }

		public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return sUp.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return sMousePosition; } }
		public static int touchCount { get { return sTouches.Length; } }
		public static Touch GetTouch(int index) { return sTouches[index]; }

		// Stand-in hooks

		public static void SimulateKeyDown(KeyCode key) { Add(new Pending { kind = Kind.KeyDown, key = key, character = CharOf(key) }); }
		public static void SimulateKeyUp(KeyCode key) { Add(new Pending { kind = Kind.KeyUp, key = key }); }

		public static void SimulateKeyPress(KeyCode key)
		{
			SimulateKeyDown(key);
			Add(new Pending { kind = Kind.KeyUp, key = key, delay = 1 });
		}

		public static void SimulateString(string text)
		{
			foreach (char c in text)
			{
				KeyCode key = KeyOf(c);
				Add(new Pending { kind = Kind.KeyDown, key = key, character = c });
				Add(new Pending { kind = Kind.KeyUp, key = key });
			}
		}

		public static void SimulateMouseButtonDown(int button) { Add(new Pending { kind = Kind.KeyDown, key = KeyCode.Mouse0 + button }); }
		public static void SimulateMouseButtonUp(int button) { Add(new Pending { kind = Kind.KeyUp, key = KeyCode.Mouse0 + button }); }

		public static void SimulateClick(int button)
		{
			SimulateMouseButtonDown(button);
			Add(new Pending { kind = Kind.KeyUp, key = KeyCode.Mouse0 + button, delay = 1 });
		}

		public static void SimulateMousePosition(Vector3 position) { Add(new Pending { kind = Kind.MouseMove, position = position }); }

		static void Add(Pending p) { lock (sPending) sPending.Add(p); }

		// Called by EngineLoop at the start of each frame.
		internal static void BeginFrame()
		{
			sDown.Clear();
			sUp.Clear();
			sTouches = new Touch[0];
			sFrameEvents.Clear();
			List<Pending> now = new List<Pending>();
			lock (sPending)
			{
				foreach (Pending p in sPending)
				{
					if (p.delay == 0) now.Add(p);
					else p.delay--;
				}
				sPending.RemoveAll(p => now.Contains(p));
			}
			foreach (Pending p in now) Apply(p);
		}

		static void Apply(Pending p)
		{
			switch (p.kind)
			{
				case Kind.KeyDown:
				{
					sHeld.Add(p.key);
					sDown.Add(p.key);
					int button = p.key - KeyCode.Mouse0;
					if (button >= 0 && button <= 6) AddMouseEvent(EventType.MouseDown, button);
					else
					{
						// A key pressed with Control or Command held is a shortcut and types nothing; as in
						// the engine, Backspace's GUI event is the key alone.
						char character = (Modifiers(p.key) & (EventModifiers.Control | EventModifiers.Command)) != 0 ? '\0' : p.character;
						AddEvent(new Event { type = EventType.KeyDown, keyCode = p.key, character = character == '\b' ? '\0' : character, modifiers = Modifiers(p.key) });
					}
					break;
				}
				case Kind.KeyUp:
				{
					sHeld.Remove(p.key);
					sUp.Add(p.key);
					int button = p.key - KeyCode.Mouse0;
					if (button >= 0 && button <= 6) AddMouseEvent(EventType.MouseUp, button);
					else AddEvent(new Event { type = EventType.KeyUp, keyCode = p.key, modifiers = Modifiers(p.key) });
					break;
				}
				case Kind.MouseMove:
				{
					sMousePosition = p.position;
					for (int b = 0; b <= 6; b++)
					{
						if (sHeld.Contains(KeyCode.Mouse0 + b)) { AddMouseEvent(EventType.MouseDrag, b); break; }
					}
					break;
				}
			}
		}

		static void AddMouseEvent(EventType type, int button)
		{
			AddEvent(new Event { type = type, button = button, mousePosition = GuiMousePosition(), modifiers = Modifiers(KeyCode.None) });
		}

		static void AddEvent(Event e) { sFrameEvents.Add(e); }

		static Vector2 GuiMousePosition() { return new Vector2(sMousePosition.x, Screen.height - sMousePosition.y); }

		static EventModifiers Modifiers(KeyCode key)
		{
			EventModifiers m = EventModifiers.None;
			if (sHeld.Contains(KeyCode.LeftShift) || sHeld.Contains(KeyCode.RightShift)) m |= EventModifiers.Shift;
			if (sHeld.Contains(KeyCode.LeftControl) || sHeld.Contains(KeyCode.RightControl)) m |= EventModifiers.Control;
			if (sHeld.Contains(KeyCode.LeftAlt) || sHeld.Contains(KeyCode.RightAlt)) m |= EventModifiers.Alt;
			if (sHeld.Contains(KeyCode.LeftCommand) || sHeld.Contains(KeyCode.RightCommand)) m |= EventModifiers.Command;
			if (key >= KeyCode.Keypad0 && key <= KeyCode.KeypadEquals) m |= EventModifiers.Numeric;
			if ((key >= KeyCode.UpArrow && key <= KeyCode.F15) || key == KeyCode.Delete) m |= EventModifiers.FunctionKey;
			return m;
		}

		// The character a key types (unshifted), '\0' for keys that type none.
		static char CharOf(KeyCode key)
		{
			if (key >= KeyCode.A && key <= KeyCode.Z) return (char)('a' + (key - KeyCode.A));
			if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (char)('0' + (key - KeyCode.Alpha0));
			if (key >= KeyCode.Space && key <= KeyCode.BackQuote && key != KeyCode.Space) return (char)(int)key;
			switch (key)
			{
				case KeyCode.Space: return ' ';
				case KeyCode.Return: return '\n';
				case KeyCode.KeypadEnter: return '\n';
				case KeyCode.Tab: return '\t';
				case KeyCode.Backspace: return '\b';
				default: return '\0';
			}
		}

		static KeyCode KeyOf(char c)
		{
			if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
			if (c >= 'A' && c <= 'Z') return KeyCode.A + (c - 'A');
			if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
			switch (c)
			{
				case ' ': return KeyCode.Space;
				case '\n': case '\r': return KeyCode.Return;
				case '\t': return KeyCode.Tab;
				case '\b': return KeyCode.Backspace;
			}
			if (c > ' ' && c <= '~' && System.Enum.IsDefined(typeof(KeyCode), (int)c)) return (KeyCode)c;
			return KeyCode.None;
		}

		internal static void Reset()
		{
			lock (sPending) sPending.Clear();
			sHeld.Clear();
			sDown.Clear();
			sUp.Clear();
			sMousePosition = Vector3.zero;
			sTouches = new Touch[0];
			sFrameEvents.Clear();
			multiTouchEnabled = true;
		}
	}
}
