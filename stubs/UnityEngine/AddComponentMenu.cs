// Stand-in for the Unity engine: AddComponentMenu (an editor hint; no effect).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { componentMenu = menuName; }
		public AddComponentMenu(string menuName, int order) { componentMenu = menuName; componentOrder = order; }

		public string componentMenu { get; private set; }
		public int componentOrder { get; private set; }
	}
}
