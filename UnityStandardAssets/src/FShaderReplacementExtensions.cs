using UnityEngine;

public static class FShaderReplacementExtensions
{
	// a recursive function to find all instances of this shader in in this GameObject and its chidlren.
	public static void SetAlphaShaderRecursive(this GameObject obj)
	{
		// recurse first
		for (int childIndex = 0; childIndex < obj.transform.childCount; ++childIndex)
			SetAlphaShaderRecursive(obj.transform.GetChild(childIndex).gameObject);
		
		// get any renderer
		Renderer r = (Renderer)obj.GetComponent<Renderer>();
		if (r == null)
			return;
		
		// Accessing materials makes per-renderer copies, so they are registered for cleanup before
		// being changed.
		foreach (Material m in r.materials)
		{
			// Default unnamed material cleanup.
			FMaterialCleanupHelper.TrackMaterialForCleanup(obj, m);
			
			// Shader replacement code.
			Shader oldShader = m.shader;
			if (oldShader != null)
			{
				Shader newShader = FShaderReplacementManager.FindAlphaReplacement(oldShader);
				if (newShader != null)
				{
					m.shader = newShader;
				}
				
				// This checks the old shader, because Standard maps to itself and only needs its
				// state changed.
				if (FShaderReplacementManager.NeedsStandardShaderFixup(oldShader))
				{
					// The blend values 5 and 10 are SrcAlpha and OneMinusSrcAlpha. ZWrite is
					// turned off, and the queue is set to 3000 (Transparent), so Standard renders
					// alpha blended.
					m.SetInt("_SrcBlend", 5);
					m.SetInt("_DstBlend", 10);
					m.SetInt("_ZWrite", 0);
					m.DisableKeyword("_ALPHATEST_ON");
					m.EnableKeyword("_ALPHABLEND_ON");
					m.renderQueue = 3000;
				}
			}
		}
	}
	
	// a function to create a new material with the alpha version of the given material with the same properties.
	public static Material CreateAlphaReplacement(this Material originalMat)
	{
		if (originalMat == null)
			return null;
		
		Shader oldShader = originalMat.shader;
		if (oldShader == null)
			return originalMat;
		
		Shader newShader = FShaderReplacementManager.FindAlphaReplacement(oldShader);
		// With no known replacement, the original material is returned rather than a copy, so
		// callers must not destroy it as if it were a copy.
		if (newShader == null)
			return originalMat;
		
		// Create a copy of the original
		Material newMat = new Material(originalMat);
		
		// Assign the new shader
		newMat.shader = newShader;
		
		// Additional fixups
		if (FShaderReplacementManager.NeedsStandardShaderFixup(oldShader))
		{
			newMat.SetInt("_SrcBlend", 5);
			newMat.SetInt("_DstBlend", 10);
			newMat.SetInt("_ZWrite", 0);
			newMat.DisableKeyword("_ALPHATEST_ON");
			newMat.EnableKeyword("_ALPHABLEND_ON");
			newMat.renderQueue = 3000;
		}
		
		// done
		return newMat;
	}
}
