using UnityEngine;

/// <summary>
/// Layout settings of a text: point size, extra line height and kerning, clip area, wrapping and
/// an optional spline the letters follow. The scaled offsets are the set offsets at the current
/// resource scale.
/// </summary>
public class FTextParams
{
	public float PointSize;

	public float scaledLineHeightOffset;
	public float scaledKerningOffset;

	// 0 or less means no clipping in that direction.
	public float ClipWidth;
	public float ClipHeight;

	public bool Wrap;

	// Width in spaces of the gap left where a wrapped line breaks; 0 adds none.
	public int WrapAddSpaces;

	// Curve the letters are bent along, in label space; null for straight text.
	public FHermiteSpline<Vector2> Spline;

	protected float mLineHeightOffset;

	public float lineHeightOffset
	{
		get { return mLineHeightOffset; }
		set { mLineHeightOffset = value; scaledLineHeightOffset = value * Futile.ResourceScale; }
	}
}
