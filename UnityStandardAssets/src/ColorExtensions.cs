/*
 * Color is a struct, so each helper returns a new color with r, g and b kept and only alpha
 * replaced or scaled.
 */
using UnityEngine;

/// <summary>
/// Helpers on Color.
/// </summary>
public static class ColorExtensions
{
	public static Color CloneWithMultipliedAlpha(this Color color, float alphaMultiplier)
	{
		return new Color(color.r, color.g, color.b, color.a * alphaMultiplier);
	}

	public static Color CloneWithNewAlpha(this Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}
}
