// Stand-in for the Unity engine: HideFlags.
using System;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61
	}
}
