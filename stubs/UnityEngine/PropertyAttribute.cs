// Stand-in for the Unity engine: PropertyAttribute, the base of inspector field attributes (editor hints).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
	}
}
