/*
 * Destroys every material registered through AddMaterial when its GameObject is destroyed; the set
 * keeps each material once.
 */
using UnityEngine;
using System.Collections.Generic;

public class FMaterialCleanup : MonoBehaviour
{
	protected HashSet<Material> mMaterials = new HashSet<Material>();

	public void AddMaterial(Material mat)
	{
		mMaterials.Add(mat);
	}

	public void OnDestroy()
	{
		foreach (var m in mMaterials)
		{
			Destroy(m);
		}
	}
}
