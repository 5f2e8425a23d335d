using UnityEngine;

// I don't know if we have on place to put these math helper functions
// but I'll throw them all here for now 

public static class FCircle
{
    /// <summary>
    /// Intersect a circle with a ray.
    /// </summary>
    /// <param name="center">The center of the circle.</param>
    /// <param name="radius">The circle's radius.</param>
    /// <param name="rayStart">Where the ray starts.</param>
    /// <param name="rayEnd">Where the ray ends.</param>
    /// <param name="intersects">(output) where the ray hits the circle.</param>
    /// <returns></returns>
    public static int RayIntersect(Vector2 center, float radius, Vector2 rayStart, Vector2 rayEnd, ref Vector2[] intersects)
    {
        Vector2 d = rayEnd - rayStart;
        Vector2 f = rayStart - center;

        // Solves a*t^2 + b*t + c = 0 for points rayStart + d*t lying on the circle.
        float a = Vector2.Dot(d, d);
        float b = 2 * Vector2.Dot(f, d);
        float c = Vector2.Dot(f, f) - radius * radius;

        float discriminant = b * b - 4 * a * c;
        // A zero-length ray makes a zero, and the division below then gives NaN instead of a hit.
        if (discriminant < 0)
        {
            return 0;
        }
        else
        {
            discriminant = Mathf.Sqrt(discriminant);
            float t1 = (-b - discriminant) / (2 * a);
            float t2 = (-b + discriminant) / (2 * a);

            if (t1 >= 0 && t2 >= 0)
            {
                // 2 intersections.
                intersects[0] = rayStart + d * t1;
                intersects[1] = rayStart + d * t2;
                return 2;
            }
            else if (t1 >= 0)
            {
                intersects[0] = rayStart + d * t1;
                return 1;
            }
            else if (t2 >= 0)
            {
                intersects[0] = rayStart + d * t2;
                return 1;
            }
            // Reached when both t are negative or NaN, so no point is written.
            return 0;
        }
    }

    public static bool IsInside(Vector2 center, float radius, Vector2 point)
    {
        // Strict comparison, so a point exactly on the circle counts as outside.
        return (point - center).sqrMagnitude < radius * radius;
    }
}
