/*
 * Groups letter quads that share one atlas, color and shader, and moves all of them by the same
 * offset.
 */
using System.Collections.Generic;
using UnityEngine;

public class FLetterQuadGroup
{
	public FAtlas Atlas;

	public FShader Shader;

	public List<FLetterQuad> Quads = new List<FLetterQuad>();

	public Color32 Color = UnityEngine.Color.white;

	/// <summary>
	/// Quads is not cleared here, so a reused group depends on having been emptied when it was
	/// released.
	/// </summary>
	public void Init(FAtlas atlas, Color32 color, FShader shader)
	{
		Atlas = atlas;
		Color = color;
		Shader = shader;
	}

	public void CalculateVectors(float offsetX, float offsetY, float textScale)
	{
		if (Quads == null)
		{
			return;
		}
		int count = Quads.Count;
		for (int i = 0; i < count; i++)
		{
			if (Quads[i] != null)
			{
				Quads[i].CalculateVectors(offsetX, offsetY, textScale);
			}
		}
	}
}
