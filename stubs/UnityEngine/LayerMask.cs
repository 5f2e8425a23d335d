// Stand-in for the Unity engine: LayerMask, a bit per layer. The layers are the engine's built-in
// ones (Default 0, TransparentFX 1, Ignore Raycast 2, Water 4, UI 5); any other name asked for
// is given the next free user layer (8 to 31), as a project that defines it would. Names are
// compared without spaces ("IgnoreRaycast" is "Ignore Raycast").
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly string[] sNames = new string[32];

		static LayerMask()
		{
			sNames[0] = "Default";
			sNames[1] = "TransparentFX";
			sNames[2] = "Ignore Raycast";
			sNames[4] = "Water";
			sNames[5] = "UI";
		}

		int m_Mask;

		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			string key = layerName.Replace(" ", "");
			lock (sNames)
			{
				for (int i = 0; i < 32; i++)
					if (sNames[i] != null && sNames[i].Replace(" ", "") == key) return i;
				for (int i = 8; i < 32; i++)
				{
					if (sNames[i] != null) continue;
					sNames[i] = layerName;
					return i;
				}
			}
			return -1;
		}
	}
}
