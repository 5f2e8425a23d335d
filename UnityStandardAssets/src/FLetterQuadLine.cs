/*
 * Builds one line of text as a run of quad groups, taking a new pooled group whenever the atlas,
 * color or shader differs from the previous quad's. Callers add quads in order, may trim from the
 * end with RemoveLast, and place everything with CalculateVectors. Finally they hand the line, its
 * groups and its quads back to the shared pools through ReleaseData.
 */
using System.Collections.Generic;
using UnityEngine;

public class FLetterQuadLine
{
	public List<FLetterQuadGroup> LetterQuadGroups = new List<FLetterQuadGroup>();

	public Rect Bounds;

	public bool HasAnyCharacters
	{
		get
		{
			// Looks only at the first group, so a line whose first group is empty reports no
			// characters.
			if (LetterQuadGroups.Count > 0)
			{
				if (LetterQuadGroups[0].Quads.Count > 0)
				{
					return true;
				}
				return false;
			}
			return false;
		}
	}

	public int GetTotalQuadCount(bool includeRemovedWhitespace)
	{
		int num = 0;
		int count = LetterQuadGroups.Count;
		for (int i = 0; i < count; i++)
		{
			num += LetterQuadGroups[i].Quads.Count;
		}
		return num;
	}

	/// <summary>
	/// Compares only against the last group, with color matched channel by channel.
	/// </summary>
	public bool DoesMatchCurrent(FAtlas atlas, Color32 color, FShader shader)
	{
		int num = LetterQuadGroups.Count - 1;
		if (num < 0)
		{
			return false;
		}
		FLetterQuadGroup fLetterQuadGroup = LetterQuadGroups[num];
		if (fLetterQuadGroup.Atlas != atlas)
		{
			return false;
		}
		if (fLetterQuadGroup.Shader != shader)
		{
			return false;
		}
		Color32 color2 = fLetterQuadGroup.Color;
		if (color2.r != color.r || color2.g != color.g || color2.b != color.b || color2.a != color.a)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only consecutive quads are merged: red, blue, red yields three groups, not two.
	/// </summary>
	public FLetterQuadGroup GetOrCreateGroup(FAtlas atlas, Color32 color, FShader shader)
	{
		if (DoesMatchCurrent(atlas, color, shader))
		{
			return LetterQuadGroups[LetterQuadGroups.Count - 1];
		}
		FLetterQuadGroup fLetterQuadGroup = FTextBuilderPools.FLetterQuadGroupPool.Get();
		fLetterQuadGroup.Init(atlas, color, shader);
		LetterQuadGroups.Add(fLetterQuadGroup);
		return fLetterQuadGroup;
	}

	public void AddLetterQuad(FAtlas atlas, Color32 color, FShader shader, FLetterQuad quad)
	{
		if (quad != null)
		{
			FLetterQuadGroup orCreateGroup = GetOrCreateGroup(atlas, color, shader);
			orCreateGroup.Quads.Add(quad);
		}
	}

	/// <summary>
	/// Removes count quads from the end across groups, drops groups left empty, and returns xMax of
	/// the first removed quad in reading order. With groups of 3 and 2 quads and count 3, it takes
	/// both quads of the last group, then the third quad of the first group, and returns that
	/// quad's xMax. Returns 0 when nothing is removed.
	/// </summary>
	public float RemoveLast(int count)
	{
		if (count < 1 || LetterQuadGroups.Count <= 0)
		{
			return 0f;
		}
		float result = 0f;
		while (LetterQuadGroups.Count > 0 && count > 0)
		{
			FLetterQuadGroup fLetterQuadGroup = LetterQuadGroups[LetterQuadGroups.Count - 1];
			int num = count;
			if (num > fLetterQuadGroup.Quads.Count)
			{
				num = fLetterQuadGroup.Quads.Count;
			}
			result = fLetterQuadGroup.Quads[fLetterQuadGroup.Quads.Count - num].rect.xMax;
			fLetterQuadGroup.Quads.RemoveRange(fLetterQuadGroup.Quads.Count - num, num);
			count -= num;
			if (fLetterQuadGroup.Quads.Count <= 0)
			{
				LetterQuadGroups.RemoveAt(LetterQuadGroups.Count - 1);
			}
		}
		return result;
	}

	public void CalculateVectors(float offsetX, float offsetY, float textScale)
	{
		int count = LetterQuadGroups.Count;
		for (int i = 0; i < count; i++)
		{
			LetterQuadGroups[i].CalculateVectors(offsetX, offsetY, textScale);
		}
	}

	/// <summary>
	/// With pooling off, nothing is cleared or freed. Otherwise every quad is reset and freed, each
	/// group is freed and emptied, and the line itself goes back to its pool, so the caller must
	/// not use it afterwards.
	/// </summary>
	public void ReleaseData(bool isDynamic)
	{
		if (!FConfigCore.PoolFLetterQuad)
		{
			return;
		}
		// Non-dynamic lines also drop each quad's charInfo reference before the quad goes back to
		// the pool.
		if (!isDynamic)
		{
			int count = LetterQuadGroups.Count;
			for (int i = 0; i < count; i++)
			{
				FLetterQuadGroup fLetterQuadGroup = LetterQuadGroups[i];
				int count2 = fLetterQuadGroup.Quads.Count;
				for (int j = 0; j < count2; j++)
				{
					FLetterQuad fLetterQuad = fLetterQuadGroup.Quads[j];
					if (fLetterQuad != null)
					{
						fLetterQuad.charInfo = null;
					}
				}
			}
		}
		int count3 = LetterQuadGroups.Count;
		for (int k = 0; k < count3; k++)
		{
			FLetterQuadGroup fLetterQuadGroup2 = LetterQuadGroups[k];
			int count4 = fLetterQuadGroup2.Quads.Count;
			for (int l = 0; l < count4; l++)
			{
				FLetterQuad fLetterQuad2 = fLetterQuadGroup2.Quads[l];
				if (fLetterQuad2 != null)
				{
					fLetterQuad2.ResetDefaults();
					FTextBuilderPools.FLetterQuadPool.Free(fLetterQuad2);
				}
			}
			FTextBuilderPools.FLetterQuadGroupPool.Free(fLetterQuadGroup2);
			fLetterQuadGroup2.Quads.Clear();
		}
		LetterQuadGroups.Clear();
		FTextBuilderPools.FLetterQuadLinePool.Free(this);
	}
}
