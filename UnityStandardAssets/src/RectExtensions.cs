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

	/// <summary>
	/// A copy with position and size multiplied by scale.
	/// </summary>
	public static Rect CloneAndMultiply(this Rect rect, float scale)
	{
		return new Rect(rect.x * scale, rect.y * scale, rect.width * scale, rect.height * scale);
	}

	/// <summary>
	/// How far the point is from the rect; 0 for a point inside it or on its edge.
	/// </summary>
	public static float DistanceToPoint(this Rect rect, Vector2 point)
	{
		float dx = Mathf.Max(rect.xMin - point.x, 0f, point.x - rect.xMax);
		float dy = Mathf.Max(rect.yMin - point.y, 0f, point.y - rect.yMax);
		return Mathf.Sqrt(dx * dx + dy * dy);
	}
}
