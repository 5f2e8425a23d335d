/*
 * Builds a flat mesh in the XZ plane covering the part of a Width by Height rectangle swept
 * between two angles from its centre: a pie slice clipped to the rectangle. Angles run from +Z
 * toward +X. The mesh is rebuilt on Awake and every Update, also in the editor. UpdateMesh gets
 * the edge points for both angles from CalcPointForAngle, adds the rectangle corners lying between
 * them, and fans triangles from the centre.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class FCircularCutout : MonoBehaviour
{
    public float Width = 1f;
    public float Height = 1f;
    public float StartAngleDegrees = 0f;
    public float EndAngleDegrees = 360f;

	/// <summary>
	/// Created once and reused; each rebuild clears and refills it.
	/// </summary>
	protected Mesh mMesh;
    protected MeshFilter mMeshFilter;
    protected MeshRenderer mMeshRenderer;
	
	/// <summary>
	/// Angle from +Z to the corner (+Width/2, +Height/2), which separates top-edge hits from
	/// side-edge hits.
	/// </summary>
	protected float mCutoffAngle;
	protected float mStartAngleRadians;
	protected float mEndAngleRadians;

	public void Awake ()
    {
        UpdateMesh ();
	}
	
	public void Update()
    {
        UpdateMesh();
	}

    /// <summary>
    /// Intersects the ray at this angle with the rectangle border, and reports which corner comes
    /// next as the angle grows. Corners are 0 (+x,+z), 1 (+x,-z), 2 (-x,-z) and 3 (-x,+z). The
    /// branches cover 0 to 2π. For a 2 by 2 square the cutoff is π/4, and π/2 gives dir (1,0), hits
    /// the right edge at (1,0,0) and returns corner 1.
    /// </summary>
    protected Vector3 CalcPointForAngle (float angleRadians, out int nextCornerIndex)
    {
        Vector2 dir = new Vector2 (Mathf.Sin (angleRadians), Mathf.Cos (angleRadians));

        Vector2 p;
        if (angleRadians < mCutoffAngle || angleRadians > 2f * Mathf.PI - mCutoffAngle)
        {
            p = 0.5f * Height / dir.y * dir;
            nextCornerIndex = 0;
        }
        else if (angleRadians < Mathf.PI - mCutoffAngle)
        {
            p = 0.5f * Width / dir.x * dir;
            nextCornerIndex = 1;
        }
        else if (angleRadians < Mathf.PI + mCutoffAngle)
        {
            p = -0.5f * Height / dir.y * dir;
            nextCornerIndex = 2;
        }
        else
        {
            p = -0.5f * Width / dir.x * dir;
            nextCornerIndex = 3;
        }

        return new Vector3 (p.x, 0f, p.y);
    }
	
	public void UpdateMesh()
    {
		mMeshFilter = gameObject.GetOrCreateComponent<MeshFilter>();
        mMeshRenderer = gameObject.GetOrCreateComponent<MeshRenderer>();

        if (mMesh == null)
        {
            mMesh = new Mesh ();
            mMesh.MarkDynamic ();
        }
        mMeshFilter.sharedMesh = mMesh;

	    mCutoffAngle = Mathf.Atan2 (Width, Height);
        mStartAngleRadians = FMath.NormalizedDegreesToRadians (StartAngleDegrees);
        mEndAngleRadians = FMath.NormalizedDegreesToRadians (EndAngleDegrees);
	    mMesh.Clear ();
        
        List<Vector3> verts = new List<Vector3>();
        verts.Add(Vector3.zero);
	    int endCorner;
	    Vector3 endPoint = CalcPointForAngle (mEndAngleRadians, out endCorner);
		bool wrapEnd = false;
        // The slice wraps when it runs past angle 0, or when start and end both lie on the top
        // edge with end past start. In that second case both report corner 0, and without wrapping
        // no corners would be added. Start 10° and end 350° on a square must include all four
        // corners.
        if (mEndAngleRadians < mStartAngleRadians ||
            (mEndAngleRadians > 2f* Mathf.PI - mCutoffAngle && mStartAngleRadians < mCutoffAngle))
		{
			wrapEnd = true;
		}
	    int startCorner;
        verts.Add(CalcPointForAngle (mStartAngleRadians, out startCorner));

	    // The increment clause only clears wrapEnd, so a wrap forces one pass through endCorner's
	    // value. After that the loop stops on reaching endCorner, with the corner index wrapping
	    // from 3 to 0.
	    for (int currentCorner = startCorner; wrapEnd || (currentCorner != endCorner); wrapEnd = false)
	    {
	        switch (currentCorner)
	        {
	            case 0:
	                verts.Add (new Vector3 (0.5f * Width, 0f, 0.5f * Height));
	                break;
	            case 1:
	                verts.Add (new Vector3 (0.5f * Width, 0f, -0.5f * Height));
	                break;
	            case 2:
	                verts.Add (new Vector3 (-0.5f * Width, 0f, -0.5f * Height));
	                break;
	            case 3:
	                verts.Add (new Vector3 (-0.5f * Width, 0f, 0.5f * Height));
	                break;
	        }
	        ++currentCorner;
	        if (currentCorner > 3)
	        {
	            currentCorner = 0;
	        }
	    }
	    verts.Add (endPoint);

	    Vector3[] normals = new Vector3[verts.Count];
	    Vector2[] uvs = new Vector2[verts.Count];
	    Vector4[] tangents = new Vector4[verts.Count];

	    // All normals point up, so one constant tangent serves every vertex.
	    Vector4 tangent = new Vector4 (-1f, 0f, 0f, -1f);
	    for (int i = 0; i < verts.Count; ++i)
	    {
	        normals[i] = Vector3.up;
	        tangents[i] = tangent;
	        // Maps the rectangle onto 0 to 1: x = -Width/2 gives u 0 and x = +Width/2 gives u 1.
	        uvs[i] = new Vector2 (verts[i].x / Width + 0.5f, verts[i].z / Height + 0.5f);
	    }

	    List<int> tris = new List<int>();
	    // Fan from the centre vertex: n vertices give n - 2 triangles, so centre, start, one
	    // corner and end give (0,1,2) and (0,2,3).
	    for (int i = 2; i < verts.Count; ++i)
	    {
	        tris.Add (0);
	        tris.Add (i - 1);
	        tris.Add (i);
	    }

	    mMesh.vertices = verts.ToArray();
	    mMesh.normals = normals;
	    mMesh.tangents = tangents;
	    mMesh.uv = uvs;
	    mMesh.SetTriangles (tris.ToArray(), 0);
	}
}
