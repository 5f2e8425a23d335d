/*
 * Startup settings for the engine: quad pool sizes, origin, frame rate, background color, allowed
 * orientations and resolution levels. AddResolutionLevel keeps the levels sorted by ascending
 * MaxLength, so GetResolutionLevel can return the first level whose MaxLength covers a given
 * length.
 */
using System.Collections.Generic;
using UnityEngine;

public class FutileParams
{
	public List<FResolutionLevel> ResLevels = new List<FResolutionLevel>();

	public int StartingQuadsPerLayer = 10;

	public int QuadsPerLayerExpansion = 10;

	public int MaxEmptyQuadsPerLayer = 60;

	public Vector2 Origin = new Vector2(0.5f, 0.5f);

	public int TargetFrameRate = 60;

	public Color BackgroundColor = Color.black;

	public bool ShouldLerpToNearestResolutionLevel = true;

	public bool SupportsLandscapeLeft;

	public bool SupportsLandscapeRight;

	public bool SupportsPortrait;

	public bool SupportsPortraitUpsideDown;

	/// <summary>
	/// Readonly, so it can be set only by its initializer or the constructor.
	/// </summary>
	public readonly ScreenOrientation DefaultSupportedOrientation = ScreenOrientation.LandscapeRight;

	public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown, ScreenOrientation defaultSupportedOrientation)
	{
		this.SupportsLandscapeLeft = supportsLandscapeLeft;
		this.SupportsLandscapeRight = supportsLandscapeRight;
		this.SupportsPortrait = supportsPortrait;
		this.SupportsPortraitUpsideDown = supportsPortraitUpsideDown;
		this.DefaultSupportedOrientation = defaultSupportedOrientation;
	}

	public FResolutionLevel AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		return this.AddResolutionLevel(this.ResLevels, maxLength, displayScale, resourceScale, resourceSuffix);
	}

	public FResolutionLevel AddResolutionLevel(List<FResolutionLevel> levels, float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		FResolutionLevel fResolutionLevel = new FResolutionLevel();
		fResolutionLevel.MaxLength = maxLength;
		fResolutionLevel.DisplayScale = displayScale;
		fResolutionLevel.ResourceScale = resourceScale;
		fResolutionLevel.ResourceSuffix = resourceSuffix;
		bool flag = false;
		for (int i = 0; i < levels.Count; i++)
		{
			// Uses strict less-than, so a level with an equal MaxLength goes after existing ones.
			// Example: adding 800 to [480, 1024] gives [480, 800, 1024].
			if (fResolutionLevel.MaxLength < levels[i].MaxLength)
			{
				levels.Insert(i, fResolutionLevel);
				flag = true;
				break;
			}
		}
		if (!flag)
		{
			levels.Add(fResolutionLevel);
		}
		return fResolutionLevel;
	}

	public FResolutionLevel GetResolutionLevel(float length)
	{
		return this.GetResolutionLevel(this.ResLevels, length);
	}

	public FResolutionLevel GetResolutionLevel(List<FResolutionLevel> levels, float length)
	{
		foreach (FResolutionLevel fResolutionLevel in levels)
		{
			// Example: with [480, 800, 1024], length 900 returns the 1024 level.
			if (length <= fResolutionLevel.MaxLength)
			{
				return fResolutionLevel;
			}
		}
		// A length beyond every MaxLength falls back to the last, largest level.
		return levels.GetLastObject<FResolutionLevel>();
	}
}
