/*
 * Hands ApplyFunctionRecursive a callback that runs HandleInstantFade on each visited object's
 * FInstantFade, skipping objects without one.
 */
using UnityEngine;

public static class FInstantFadeHelpers
{
	public static void HandleInstantFades(this GameObject obj)
	{
		obj.ApplyFunctionRecursive(delegate(GameObject go)
		{
			FInstantFade component = go.GetComponent<FInstantFade>();
			if (component == null)
			{
				return;
			}
			component.HandleInstantFade();
		});
	}
}
