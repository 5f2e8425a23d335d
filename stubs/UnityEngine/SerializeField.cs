// Stand-in for the Unity engine: SerializeField, marks a non-public field as copied by Instantiate.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute
	{
	}
}
