// Stand-in for the Unity engine: Event, a GUI event. Event.current is set while OnGUI is sent (see
// EngineLoop and Input: each simulated key, mouse button and drag gives one event); else null.
// mousePosition is in GUI coordinates (origin top-left, y down), as in the engine.
namespace UnityEngine
{
	public sealed class Event
	{
		public static Event current { get; internal set; }

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public EventModifiers modifiers { get; set; }
		public Vector2 mousePosition { get; set; }
		public Vector2 delta { get; set; }
		public int button { get; set; }

		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse
		{
			get
			{
				return type == EventType.MouseMove || type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag
					|| type == EventType.MouseEnterWindow || type == EventType.MouseLeaveWindow;
			}
		}
		public bool isScrollWheel { get { return type == EventType.ScrollWheel; } }
	}
}
