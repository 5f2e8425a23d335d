using UnityEngine;

/// <summary>
/// Helpers on Rect.
/// </summary>
public static class RectExtensions
{
	/// <summary>
	/// The overlap of a and b. Rects that do not overlap give a zero-size rect at the edge where
	/// they would meet.
	/// </summary>
	public static Rect Intersect(this Rect a, Rect b)
	{
		float xMin = Mathf.Max(a.xMin, b.xMin);
		float yMin = Mathf.Max(a.yMin, b.yMin);
		float xMax = Mathf.Max(xMin, Mathf.Min(a.xMax, b.xMax));
		float yMax = Mathf.Max(yMin, Mathf.Min(a.yMax, b.yMax));
		return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
	}
}
