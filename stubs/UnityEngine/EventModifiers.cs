// Stand-in for the Unity engine: EventModifiers, the modifier keys held during a GUI Event.
using System;

namespace UnityEngine
{
	[Flags]
	public enum EventModifiers
	{
		None = 0,
		Shift = 1,
		Control = 2,
		Alt = 4,
		Command = 8,
		Numeric = 16,
		FunctionKey = 64
	}
}
