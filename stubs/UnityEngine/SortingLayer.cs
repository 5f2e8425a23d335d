// Stand-in for the Unity engine: SortingLayer. The project's layer list is not at hand, so every
// name met is a layer; "Default" is id 0 as in the engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct SortingLayer
	{
		static List<string> sNames = new List<string> { "Default" };

		public static int NameToID(string name)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			int id = sNames.IndexOf(name);
			if (id < 0)
			{
				id = sNames.Count;
				sNames.Add(name);
			}
			return id;
		}

		internal static string IDToName(int id)
		{
			return id >= 0 && id < sNames.Count ? sNames[id] : "Default";
		}
	}
}
