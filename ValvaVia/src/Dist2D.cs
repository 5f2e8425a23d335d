/*
 * Measures distances on the ground plane between points, segments and axis-aligned rectangles,
 * using only world x and z and ignoring height; a Rect's x and y stand for world x and z. Each
 * overload that takes radii calls the plain version, subtracts the radii so the inputs act as
 * circles or capsules, and clamps negative results to zero. SegmentAABB is built from PointAABB
 * and SegmentSegment. Every result below Mathf.Epsilon comes back as exactly 0, so callers can
 * test for contact with == 0.
 */
using TorneVik;
using UnityEngine;

public static class Dist2D {

    public static float PointPoint(Vector3 p1, Vector3 p2) {
        float dx = p2.x - p1.x;
        float dz = p2.z - p1.z;
        float dist = Mathf.Sqrt(dx * dx + dz * dz);
        if (dist < Mathf.Epsilon) { dist = 0f; }
        return dist;
    }

    /// <summary>
    /// Distance between two circles' edges: centres 10 apart with r1 = 3 and r2 = 2 give 5, and
    /// overlapping circles give 0 rather than a negative value.
    /// </summary>
    public static float PointPoint(Vector3 p1, float r1, Vector3 p2, float r2) {
        float dist = PointPoint(p1, p2) - r1 - r2;
        if (dist < Mathf.Epsilon) { dist = 0f; }
        return dist;
    }

    /// <summary>
    /// The y components are zeroed because the copies are later compared with Vector3.Distance,
    /// which would otherwise count height.
    /// </summary>
    public static float PointSegment(Vector3 p1, Vector3 seg1, Vector3 seg2) {
        seg1.y = 0f;
        seg2.y = 0f;
        p1.y = 0f;
        Vector3 vClosest = seg1;

        float vx = seg2.x - seg1.x;
        float vz = seg2.z - seg1.z;

        // If both endpoints share x and z, the segment is a single point and vClosest stays at
        // seg1.
        if (vx != 0 || vz != 0) {
            // t is p1's projection onto the segment as a fraction of its length, clamped to the
            // endpoints. For seg (0,0)-(10,0) and p (5,4), t = 50 / 100 = 0.5, the closest point
            // is (5,0) and the distance is 4. For p (15,4), t = 1.5 snaps to seg2 and the distance
            // is about 6.4.
            float t = ((p1.x - seg1.x) * vx + (p1.z - seg1.z) * vz) / (vx * vx + vz * vz);
            if (t < 0) vClosest = seg1;
            else if (t > 1) vClosest = seg2;
            else vClosest.Set(seg1.x + t * vx, 0f, seg1.z + t * vz);
        }

        float dist = Vector3.Distance(vClosest, p1);
        if (dist < Mathf.Epsilon) { dist = 0f; }
        return dist;
    }

    public static float PointSegment(Vector3 p1, float r1, Vector3 seg1, Vector3 seg2, float rSeg) {
        float dist = PointSegment(p1, seg1, seg2) - r1 - rSeg;
        if (dist < Mathf.Epsilon) { dist = 0f; }
        return dist;
    }

    /// <summary>
    /// Each axis gap is zero while the point lies within that axis's span, so a point inside the
    /// rectangle gives 0. For a rect from (0,0) to (4,2) and p at x 7, z 6, the gaps are 3 and 4
    /// and the result is 5.
    /// </summary>
    public static float PointAABB(Vector3 p1, Rect aabb) {
        float left   = aabb.xMin;
        float bottom = aabb.yMin;
        float right  = aabb.xMax;
        float top    = aabb.yMax;
    
        float xDist = 0f;
        if (p1.x < left) {
            xDist = left - p1.x;
        } else if (p1.x > right) {
            xDist = p1.x - right;
        }
    
        float zDist = 0f;
        if (p1.z < bottom) {
            zDist = bottom - p1.z;
        } else if (p1.z > top) {
            zDist = p1.z - top;
        }

        float dist = Mathf.Sqrt(xDist * xDist + zDist * zDist);
        if (dist < Mathf.Epsilon) { dist = 0f; }
        return dist;
    }

    public static float PointAABB(Vector3 p1, float r1, Rect aabb) {
        float dist = PointAABB(p1, aabb) - r1;
        if (dist < Mathf.Epsilon) { dist = 0f; }
        return dist;
    }

    /// <summary>
    /// Finds the closest points P(sc) = aSeg1 + sc*u and Q(tc) = bSeg1 + tc*v with sc and tc held
    /// in [0,1], and returns the length of P - Q.
    /// </summary>
    public static float SegmentSegment(Vector3 aSeg1, Vector3 aSeg2, Vector3 bSeg1, Vector3 bSeg2) {
        aSeg1.y = 0f;
        aSeg2.y = 0f;
        bSeg1.y = 0f;
        bSeg2.y = 0f;
    
        Vector3 u = aSeg2 - aSeg1;
        Vector3 v = bSeg2 - bSeg1;
        Vector3 w = aSeg1 - bSeg1;

        float a = Vector3.Dot(u, u);
        float b = Vector3.Dot(u, v);
        float c = Vector3.Dot(v, v);
        float d = Vector3.Dot(u, w);
        float e = Vector3.Dot(v, w);

        // D is zero when the segments are parallel, since it equals |u|^2 |v|^2 minus (u·v)^2.
        float D = a * c - b * b;
        float sc, sN, sD = D;
        float tc, tN, tD = D;

        // In the parallel case no unique pair exists, so s is fixed at 0 (sN/sD = 0/1) and t
        // becomes e / c, the projection of aSeg1 onto b.
        if (D == 0f || Mathf.Approximately(D, 0f)) {
            sN = 0.0f;
            sD = 1.0f;
            tN = e;
            tD = c;
        } else {
            sN = (b*e - c*d);
            tN = (a*e - b*d);
            // The unclamped s is sN/sD. If it falls outside [0,1] it is pinned to the nearer end,
            // and t is recomputed for that end: e/c for s = 0 and (e + b)/c for s = 1.
            if (sN < 0.0) {
                sN = 0.0f;
                tN = e;
                tD = c;
            } else if (sN > sD) {
                sN = sD;
                tN = e + b;
                tD = c;
            }
        }

        // When t leaves [0,1] it is clamped, and s is solved again against the fixed endpoint of b
        // and clamped as well. That gives -d/a for t = 0 and (b - d)/a for t = 1.
        if (tN < 0.0) {
            tN = 0.0f;
            if (-d < 0.0) {
                sN = 0.0f;
            } else if (-d > a) {
                sN = sD;
            } else {
                sN = -d;
                sD = a;
            }
        } else if (tN > tD) {
            tN = tD;
            if ((-d + b) < 0.0) {
                sN = 0f;
            } else if ((-d + b) > a) {
                sN = sD;
            } else {
                sN = (-d + b);
                sD = a;
            }
        }

        // Numerators near zero give exactly 0, so no division takes place for them. Example: a
        // from (0,0) to (2,0) and b from (1,-1) to (1,1) give sN = tN = 8 over 16, so sc = tc =
        // 0.5 and dP is zero where they cross.
        sc = (sN == 0f || Mathf.Approximately(sN, 0f)) ? 0f : sN / sD;
        tc = (tN == 0f || Mathf.Approximately(tN, 0f)) ? 0f : tN / tD;

        // dP = P(sc) - Q(tc), because w = aSeg1 - bSeg1.
        Vector3 dP = w + (sc * u) - (tc * v);

        float retval = dP.magnitude;
        if (retval < Mathf.Epsilon) { retval = 0f; }
        return retval;
    }

    /// <summary>
    /// Returns 0 early if either endpoint lies in the rectangle, which covers a segment fully
    /// inside it, or if the segment touches any of the four edges.
    /// </summary>
    public static float SegmentAABB(Vector3 seg1, Vector3 seg2, Rect aabb) {
        float dist = PointAABB(seg1, aabb);
        if (dist == 0f) { return 0f; }
        float dist2 = PointAABB(seg2, aabb);
        if (dist2 == 0f) { return 0f; }
    
        float left   = aabb.xMin;
        float right  = aabb.xMax;
        float bottom = aabb.yMin;
        float top    = aabb.yMax;
        Vector3 bottomLeft  = new Vector3(left,  0f, bottom);
        Vector3 topLeft     = new Vector3(left,  0f, top);
        Vector3 bottomRight = new Vector3(right, 0f, bottom);
        Vector3 topRight    = new Vector3(right, 0f, top);
        
        float s1 = SegmentSegment(seg1, seg2, bottomLeft, topLeft);
        if (s1 == 0f) { return 0f; }
        float s2 = SegmentSegment(seg1, seg2, bottomRight, topRight);
        if (s2 == 0f) { return 0f; }
        float s3 = SegmentSegment(seg1, seg2, topLeft, topRight);
        if (s3 == 0f) { return 0f; }
        float s4 = SegmentSegment(seg1, seg2, bottomLeft, bottomRight);
        if (s4 == 0f) { return 0f; }
        
        // With no contact, the closest approach is the smallest of the endpoint-to-box distances
        // and the segment-to-edge distances.
        return Mathf.Min(new float[]{dist, dist2, s1, s2, s3, s4});
    }

    public static float SegmentAABB(Vector3 seg1, Vector3 seg2, float rSeg, Rect aabb) {
        float dist = SegmentAABB(seg1, seg2, aabb) - rSeg;
        if (dist < Mathf.Epsilon) { dist = 0f; }
        return dist;
    }
}
