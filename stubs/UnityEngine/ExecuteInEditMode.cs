// Stand-in for the Unity engine: ExecuteInEditMode (there is no edit mode here; no effect).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
