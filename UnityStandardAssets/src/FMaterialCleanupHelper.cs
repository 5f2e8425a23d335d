/*
 * Extension method that reuses or adds an FMaterialCleanup component on the object and registers
 * the material with it for destruction.
 */
using UnityEngine;

public static class FMaterialCleanupHelper
{
	public static void TrackMaterialForCleanup(this GameObject gameObj, Material mat)
	{
		var comp = gameObj.GetComponent<FMaterialCleanup>();
		if (comp == null)
		{
			comp = gameObj.AddComponent<FMaterialCleanup>();
		}
		comp.AddMaterial(mat);
	}
}
