// Stand-in for the Unity engine: DisallowMultipleComponent; AddComponent refuses a second one.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}
}
