/*
 * Describes one sprite in an atlas: its UV corners, its source rectangle inside the untrimmed
 * size, its slice borders and a use count. Calculate derives trim margins from SourceRect and
 * SourceSize. Clone copies the fields and recalculates them, leaving UseCount at zero. Changes to
 * the use count are passed on to the owning atlas.
 */
using UnityEngine;

public class FAtlasElement
{
	public string Name;

	public int IndexInAtlas;
	public int IndexInManager;

	public FAtlas Atlas;
	public int AtlasIndex;

	public Rect uvRect;
	public Vector2 uvTopLeft, uvTopRight, uvBottomRight, uvBottomLeft;

	public Rect SourceRect;
	public Vector2 SourceSize;

	public Vector4 BorderSize;
	public Vector4 BorderStretch;

	public bool ShowSlicedInterior = true;

	public bool IsTrimmed;
	public bool IsRotated;

	public object AtlasData;

	public int UseCount;

	public float mTrimLeft;
	public float mTrimRight;
	public float mTrimTop;
	public float mTrimBottom;
	public float mTrimLeftNormalized;
	public float mTrimBottomNormalized;
	public float mTrimWidthNormalized;
	public float mTrimHeightNormalized;

	public int Age;

	public FAtlasElement Clone()
	{
		FAtlasElement theClone = new FAtlasElement()
		{
			Name = Name,
			IndexInAtlas = IndexInAtlas,
			IndexInManager = IndexInManager,
			Atlas = Atlas,
			AtlasIndex = AtlasIndex,
			uvRect = uvRect,
			uvTopLeft = uvTopLeft,
			uvTopRight = uvTopRight,
			uvBottomRight = uvBottomRight,
			uvBottomLeft = uvBottomLeft,
			SourceRect = SourceRect,
			SourceSize = SourceSize,
			BorderSize = BorderSize,
			BorderStretch = BorderStretch,
			IsTrimmed = IsTrimmed,
			IsRotated = IsRotated,
			ShowSlicedInterior = ShowSlicedInterior,
			AtlasData = AtlasData,
			Age = Age

		};

		theClone.Calculate();

		return theClone;
	}

	public override string ToString()
	{
		// Atlas must be non-null here.
		return string.Format("{0} ({1} {2}x{3})", Name, Atlas.Name, SourceSize.x, SourceSize.y);
	}

	public bool Redraw()
	{
		return Atlas.Redraw(this);
	}

	/// <summary>
	/// Example: SourceSize 100x80 and SourceRect (10,5,70,60) give trims left 10, right 20, top 5,
	/// bottom 15, and normalized left 0.1, bottom 0.1875, width 0.7, height 0.75.
	/// </summary>
	public void Calculate()
	{
		mTrimLeft = SourceRect.x;
		mTrimRight = SourceSize.x - SourceRect.width - SourceRect.x;
		mTrimTop = SourceRect.y;
		mTrimBottom = SourceSize.y - SourceRect.y - SourceRect.height;

		mTrimLeftNormalized = mTrimLeft/SourceSize.x;
		mTrimBottomNormalized = mTrimBottom/SourceSize.y;
		mTrimWidthNormalized = SourceRect.width/SourceSize.x;
		mTrimHeightNormalized = SourceRect.height/SourceSize.y;
	}

	public bool IncrementUseCount(string nodeName)
	{
		UseCount++;

		return Atlas.IncrementUseCount(false);
	}
	public bool DecrementUseCount(string nodeName)
	{
		// Clamped at zero, yet the atlas count is still decremented.
		UseCount--;

		if(UseCount < 0) UseCount = 0;

		return Atlas.DecrementUseCount(false);
	}
}
