/*
 * Draws a flat ribbon mesh along a list of points rather than a camera-facing line. Each point
 * gets two vertices pushed sideways along the cross of its direction with UpVector. When
 * EmitDistance and Lifetime are at or below FMath.Epsilon, the points are set by hand through
 * SetSegmentCount, SetSegment or SetPath. With EmitDistance above that, Start seeds two points and
 * each Update drags the last point to the object, inserts points every EmitDistance and trims by
 * Lifetime and MaxLength. UpdateMesh rebuilds only when mMeshDirty is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TorneVik;



public class FLineRendererSegment
{
    // Properties
    public Vector3 Position = Vector3.zero;
    /// <summary>
    /// -1 marks a point with no timestamp, which UpdateMesh samples at curve time 0; the trail's
    /// moving end keeps this value.
    /// </summary>
    public float StartTime = -1.0f;
}


public class FLineRendererNoBillboard : MonoBehaviour {

    public enum SimulationSpaceTypes : int
    {
        World = 0,
        Local,
    }


    // Members
    public AnimationCurve WidthScaleOverTime = AnimationCurve.Linear(0, 1, 1, 1);
    public float Width = 1.0f;
    /// <summary>
    /// Lifetime, EmitDistance and MaxLength count as off while at or below FMath.Epsilon, as with
    /// the default -1.
    /// </summary>
    public float Lifetime = -1.0f;
    public float EmitDistance = -1.0f;
    public float MaxLength = -1.0f;
    public Material Material;
    public Gradient ColorOverTime;
    public Gradient ColorOverLength;
    public float TextureScale = 1.0f;
    public float TextureScrollSpeed = 0.0f;
    public bool TextureScrollReverse = false;
    public Vector3 UpVector = Vector3.up;
    /// <summary>
    /// In Local mode, points are localPosition values used as vertices unchanged. In World mode
    /// they are world positions converted through InverseTransformPoint on every rebuild, so a
    /// world trail stays in place while the object moves.
    /// </summary>
    public SimulationSpaceTypes SimulationSpace = SimulationSpaceTypes.World;
    protected List<FLineRendererSegment> mSegments;
    protected Mesh mMesh;
    protected float mStartTime = 0.0f;
    /// <summary>
    /// Counts the points removed from the front since the last reset. It shifts the first texture
    /// coordinate so the texture does not slide along the points that remain.
    /// </summary>
    protected int mOldestSegmentOffset = 0;
    protected bool mMeshDirty = false;


    /// <summary>
    /// SetSegmentCount
    /// </summary>
    public void SetSegmentCount(int count)
    {
        // Manual editing is refused in trail mode, where UpdateSegments owns the list.
        if ((EmitDistance > FMath.Epsilon) || (Lifetime > FMath.Epsilon))
        {
            return;
        }

        if ((mSegments != null) && (mSegments.Count == count))
        {
            return;
        }

        // Growing keeps existing points and appends new ones at the origin. Shrinking drops points
        // from the end, so going from 5 to 3 removes indices 3 and 4.
        if (mSegments == null)
        {
            mSegments = new List<FLineRendererSegment>(count);
            for (int i = 0; i < count; i++)
            {
                mSegments.Add(new FLineRendererSegment());
            }
        }
        else if (count > mSegments.Count)
        {
            int numSegmentsToAdd = count - mSegments.Count;
            for (int i = 0; i < numSegmentsToAdd; i++)
            {
                mSegments.Add(new FLineRendererSegment());
            }
        }
        else if (count < mSegments.Count)
        {
            int numSegmentsToRemove = mSegments.Count - count;
            mSegments.RemoveRange(count, numSegmentsToRemove);
        }

        mMeshDirty = true;
    }


    /// <summary>
    /// SetPath
    /// </summary>
    public void SetPath(Vector3 startPosition, Vector3 endPosition)
    {
        // Builds a fixed five-point arch. x and z are spaced evenly from start to end, while y is
        // set outright to 0.01, 0.3, 0.4, 0.3 and 0.01 whatever the endpoints' own heights.
        int numSegments = 5;
        SetSegmentCount(numSegments);

        float minY = 0.01f;

        Vector3 pos = startPosition;
        float apexHeight = 0.4f;
        Vector3 toEnd = endPosition - startPosition;
        for (int i = 0; i < numSegments; i++)
        {
            float amountDone = (float)i / (float)(numSegments - 1);

            pos = startPosition + toEnd * amountDone;
            if ((1 == i) || (3 == i))
            {
                pos.y = apexHeight * 0.75f;
            }
            else if (2 == i)
            {
                pos.y = apexHeight;
            }
            else
            {
                pos.y = minY;
            }
            SetSegment(i, pos);
        }

        // With four gaps, each gap gets a quarter of this distance in texture coordinate, so the
        // texture repeats once per unit of length and scrolls in reverse.
        TextureScale = toEnd.magnitude;
        TextureScrollSpeed = 1.0f;
        TextureScrollReverse = true;
    }


    /// <summary>
    /// SetSegment
    /// </summary>
    public void SetSegment(int index, Vector3 pos)
    {
        if ((EmitDistance > FMath.Epsilon) || (Lifetime > FMath.Epsilon))
        {
            return;
        }

        // Out-of-range indices are ignored; the list must already exist, which SetSegmentCount
        // ensures.
        if ((index < 0) || (index >= mSegments.Count))
        {
            return;
        }

        mSegments[index].Position = pos;
        mMeshDirty = true;
    }


    /// <summary>
    /// Start
    /// </summary>
    void Start ()
    {
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
            if (meshFilter == null)
            {
                return;
            }
        }

        MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
        if (renderer == null)
        {
            renderer = gameObject.AddComponent<MeshRenderer>();
            if (renderer == null)
            {
                return;
            }
        }

        renderer.sharedMaterial = Material;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;

        // This component creates and owns the mesh, and OnDestroy destroys it. Update and
        // UpdateMesh do nothing until it exists.
        mMesh = new Mesh();
        meshFilter.sharedMesh = mMesh;
        
        mStartTime = GetCurrentTime();

        // Add segments
        if (EmitDistance > FMath.Epsilon)
        {
            EmitInitialSegments();
        }
	}


    /// <summary>
    /// EmitInitialSegments
    /// </summary>
    protected void EmitInitialSegments()
    {
        // Trail mode starts with two points at the object's position. The first is timestamped and
        // becomes history; the second stays unstamped and is the end that UpdateSegments drags.
        // Because the two points coincide, the ribbon has zero width until the object moves.
        if (mSegments == null)
        {
            mSegments = new List<FLineRendererSegment>();
        }
        mSegments.Clear();

        // First segment
        FLineRendererSegment firstSegment = new FLineRendererSegment();
        if (SimulationSpace == SimulationSpaceTypes.Local)
        {
            firstSegment.Position = gameObject.transform.localPosition;
        }
        else
        {
            firstSegment.Position = gameObject.transform.position;
        }
        firstSegment.StartTime = GetCurrentTime();
        mSegments.Add(firstSegment);

        // Second segment
        FLineRendererSegment secondSegment = new FLineRendererSegment();
        if (SimulationSpace == SimulationSpaceTypes.Local)
        {
            secondSegment.Position = gameObject.transform.localPosition;
        }
        else
        {
            secondSegment.Position = gameObject.transform.position;
        }
        secondSegment.StartTime = -1.0f;
        mSegments.Add(secondSegment);

        // There's no oldest segment anymore
        mOldestSegmentOffset = 0;

        // Mark the mesh as dirty
        mMeshDirty = true;
    }


    /// <summary>
    /// Update
    /// </summary>
	void Update ()
    {
        if (mMesh == null)
        {
            return;
        }

        // update segments
        if (EmitDistance > FMath.Epsilon)
        {
            UpdateSegments();
            mMeshDirty = true;
        }

        // Age-based width and color and texture scrolling change with time alone, so they force a
        // rebuild every frame even when no point moved.
        if ((Lifetime > FMath.Epsilon) || (TextureScrollSpeed > FMath.Epsilon))
        {
            mMeshDirty = true;
        }

        // update mesh
        UpdateMesh();
    }


    /// <summary>
    /// UpdateMesh
    /// </summary>
    public void UpdateMesh()
    {
        if (mMesh == null)
        {
            return;
        }

        if (!mMeshDirty)
        {
            return;
        }

        // Not enough segments
        if ((mSegments == null) || (mSegments.Count < 2))
        {
            mMesh.Clear();
            mMeshDirty = false;
            return;
        }

        // Initialize our mesh arrays
        int numVertices = mSegments.Count * 2;
        int numTriangles = (mSegments.Count - 1) * 6;
        Vector3[] vertices = new Vector3[numVertices];
        Color[] colors = new Color[numVertices];
        Vector2[] uv = new Vector2[numVertices];
        Vector2[] uv2 = new Vector2[numVertices];
        int[] triangles = new int[numTriangles];

        // Get time since started (for texcoord scaling)
        float timeScale = GetCurrentTime() - mStartTime;

        // Get our texcoord scroll amount
        float uvScroll = TextureScrollSpeed * timeScale;
        if (TextureScrollReverse)
        {
            uvScroll *= -1;
        }

        // Find texcoord range for our current segments
        // Find the texture scale per segment
        float minCoord = 0;
        float texScalePerSegment = 0.0f;
        if (MaxLength > FMath.Epsilon)
        {
            // With MaxLength set, the texture is spread over the most points the trail can hold,
            // so its density stays fixed as the trail grows. For example, MaxLength 10,
            // EmitDistance 1 and TextureScale 1 give 12 points of 1/12 each. Without MaxLength,
            // TextureScale is stretched over the current gaps.
            int maxSegments = Mathf.CeilToInt(MaxLength / EmitDistance) + 2;
            texScalePerSegment = TextureScale / (float)maxSegments;
        }
        else
        {
            texScalePerSegment = TextureScale / ((float)mSegments.Count - 1);
        }
        // Adding the removed count keeps each point's coordinate fixed: after two front removals,
        // the new first point keeps the value it had at index 2.
        minCoord = uvScroll + ((float)mOldestSegmentOffset * texScalePerSegment);

        // Go through the segments
        int vertIndex = 0;
        for (int i = 0; i < mSegments.Count; i++)
        {            
            Vector3 forward = Vector3.zero;
            Vector3 outwardsNormal;
            if (i == 0)
            {
                // First segment
                forward = mSegments[i + 1].Position - mSegments[i].Position;
                forward.Normalize();
                // A zero-length gap, or a direction parallel to UpVector, gives a zero normal
                // here, so that point gets zero width.
                outwardsNormal = (Vector3.Cross(forward, UpVector)).normalized;
            }
            else if(i == (mSegments.Count - 1))
            {
                // Last segment
                forward = mSegments[i].Position - mSegments[i-1].Position;
                forward.Normalize();
                outwardsNormal = (Vector3.Cross(forward, UpVector)).normalized;
            }
            else
            {
                // Any other segment.

                // Find average of forward vector and backward vector
                Vector3 backward = mSegments[i + 1].Position - mSegments[i].Position;
                backward.Normalize();

                Vector3 forwards = mSegments[i].Position - mSegments[i - 1].Position;
                forwards.Normalize();

                forward = backward + forwards;
                forward.Normalize();

                // Get outwards normal
                outwardsNormal = (Vector3.Cross(forward, UpVector)).normalized;

                // Adjust for 90 degree corners
                float dot = Vector3.Dot(backward, forward);
                // This is a miter correction that pushes the edges out by 1/cos of the half-turn
                // so they meet at full width. A 90 degree turn gives a dot of about 0.707 and a
                // factor of about 1.41. The 0.1 floor caps the factor at 10 for near-reversals.
                if (dot < 0.1f)
                {
                    dot = 0.1f;
                }
                outwardsNormal *= (1.0f / dot);
            }

            // Find the amounts for this segment
            // Find the relative time 
            float time = 0.0f;
            // Age is a 0 to 1 fraction of Lifetime. Unstamped points, and the case with no
            // lifetime, use 0, the start of the curves.
            if ((Lifetime > FMath.Epsilon) && (mSegments[i].StartTime >= 0))
            {
                time = Mathf.Clamp((GetCurrentTime() - mSegments[i].StartTime) / Lifetime, 0, 1);
            }

            // Get related length of this segment
            float length = (float)i / ((float)mSegments.Count - 1);

            // Find texcoord
            float texCoord = minCoord + (i * texScalePerSegment);

            // Find the width
            float widthMultiplier = WidthScaleOverTime.Evaluate(time);
            float width = Width * widthMultiplier;
            
            // Find color          
            Color timeColor = Color.white;
            if (ColorOverTime != null)
            {
                timeColor = ColorOverTime.Evaluate(time);
            }

            Color lengthColor = Color.white;
            if (ColorOverLength != null)
            {
                lengthColor = ColorOverLength.Evaluate(length);
            }

            Color color = timeColor * lengthColor;

            // Find amount of difference needed for our vertex offsets  
            Vector3 normalPart = outwardsNormal * (width * 0.5f);

            // Set vertices, uv's, and colors
            if (SimulationSpace == SimulationSpaceTypes.Local)
            {
                vertices[vertIndex] = mSegments[i].Position + normalPart;
            }
            else
            {
                vertices[vertIndex] = gameObject.transform.InverseTransformPoint(mSegments[i].Position + normalPart);
            }
            colors[vertIndex] = color;
            uv[vertIndex].Set(0, texCoord);
            // uv.x is 0 on the +normal edge and 1 on the other edge. uv2 holds the signed half
            // width and the full width of each edge vertex.
            uv2[vertIndex].Set(-0.5f * width , width);
            vertIndex++;

            if (SimulationSpace == SimulationSpaceTypes.Local)
            {
                vertices[vertIndex] = mSegments[i].Position - normalPart;
            }
            else
            {
                vertices[vertIndex] = gameObject.transform.InverseTransformPoint(mSegments[i].Position - normalPart);
            }            
            colors[vertIndex] = color;
            uv[vertIndex].Set(1, texCoord);
            uv2[vertIndex].Set(0.5f * width , width);
            vertIndex++;
        }

        // Build triangles
        int triIndex = 0;
        for (int i = 0; i < (mSegments.Count - 1); i++)
        {
            int ii = i * 2;
            // The quad between points i and i+1 uses vertices ii and ii+1 from point i and ii+2
            // and ii+3 from point i+1. It is split along the ii to ii+3 diagonal, with both
            // triangles wound the same way.
            triangles[triIndex++] = ii;
            triangles[triIndex++] = ii + 2;
            triangles[triIndex++] = ii + 3;

            triangles[triIndex++] = ii;
            triangles[triIndex++] = ii + 3;
            triangles[triIndex++] = ii + 1;
        }


        // Update our mesh
        mMesh.Clear();
        // The Clear above comes first because Unity rejects a vertex array shorter than the
        // indices of the triangles still set.
        mMesh.vertices = vertices;
        mMesh.colors = colors;
        mMesh.uv = uv;
        mMesh.uv2 = uv2;
        mMesh.SetTriangles(triangles, 0);
        mMeshDirty = false;
    }


    /// <summary>
    /// UpdateSegments
    /// </summary>
    protected void UpdateSegments()
    {
        if (mSegments == null)
        {
            EmitInitialSegments();
            if (mSegments == null) {
                return;
            }
        }

        if (mSegments.Count < 2)
        {
            return;
        }
        
        // Remove old segments
		if (Lifetime > FMath.Epsilon)
		{
	        // The loop starts at Count-3 so the moving end and the point before it never age out.
	        // It walks backward so each RemoveAt leaves lower indices untouched.
	        for (int i = mSegments.Count - 3; i >= 0; i--)
	        {
	            if (GetCurrentTime() - mSegments[i].StartTime > Lifetime)
	            {
	                mSegments.RemoveAt(i);
	                mOldestSegmentOffset++;
	                mMeshDirty = true;
	            }
	        }
        }
        
        // Get current position
        Vector3 currentPosition = Vector3.zero;
        if (SimulationSpace == SimulationSpaceTypes.Local)
        {
            currentPosition = gameObject.transform.localPosition;
        }
        else
        {
            currentPosition = gameObject.transform.position;
        }

        // The last point always follows the object; new points are cut only once it is at least
        // EmitDistance from the point before it.
        mSegments[mSegments.Count - 1].Position = currentPosition;    

        Vector3 previousPosition = mSegments[mSegments.Count - 2].Position;
        Vector3 newSegmentVec = currentPosition - previousPosition;
        float newSegmentLength = newSegmentVec.magnitude;
        newSegmentVec.Normalize();
        // Example: previous point at 0, object at 2.5 and EmitDistance 1 insert points at 1 and 2
        // ahead of the end. The end stays at 2.5, carrying the 0.5 remainder into later frames.
        int numNewSegments = Mathf.FloorToInt(newSegmentLength / EmitDistance);
        if (numNewSegments <= 0)
        {
            return;
        }

        float firstSegmentStartTime = mSegments[mSegments.Count - 2].StartTime;
        float lastSegmentStartTime = GetCurrentTime();
        float segmentStartTimeLength = lastSegmentStartTime - firstSegmentStartTime;

        // Based on distance, need to add new segments
        for (int i = 1; i <= numNewSegments; i++)
        {
            // add a new segment
            FLineRendererSegment newSegment = new FLineRendererSegment();
            newSegment.Position = previousPosition + (newSegmentVec * (i * EmitDistance));
            // Stamps are spread evenly from the previous point's stamp to now, so point 1 of 2
            // gets the midpoint.
            newSegment.StartTime = firstSegmentStartTime + ((segmentStartTimeLength * i) / (float)numNewSegments);
            mSegments.Insert(mSegments.Count - 1, newSegment);
            mMeshDirty = true;
        }
        
        if (MaxLength > FMath.Epsilon)
		{
            int maxSegments = Mathf.CeilToInt(MaxLength / EmitDistance) + 2;

			// Only the newest maxSegments points are kept. With 15 points and 12 allowed, indices
			// 2, 1 and 0 are removed and the offset grows by 3.
			for (int i = mSegments.Count - maxSegments - 1; i >= 0; i--)
			{
				mSegments.RemoveAt(i);
				mOldestSegmentOffset++;
				mMeshDirty = true;
			}
		}
    }


    /// <summary>
    /// OnDestroy
    /// </summary>
    public void OnDestroy()
    {
        if (mMesh != null)
        {
            Destroy(mMesh);
            mMesh = null;
        }
    }


    /// <summary>
    /// IsDone
    /// </summary>
    public bool IsDone()
    {
        if (mSegments == null)
        {
            return true;
        }

        if (mSegments.Count < 2)
        {
            return true;
        }

        // The trail is finished once the newest stamped point, the one before the moving end, is
        // older than Lifetime. A missing or one-point list also counts as finished.
        if ((GetCurrentTime() - mSegments[mSegments.Count - 2].StartTime) > Lifetime)
        {
            return true;
        }

        return false;
    }
    

    /// <summary>
    /// GetCurrentTime
    /// </summary>
    protected float GetCurrentTime()
    {
        // This is the one clock for stamps, ages, mStartTime and scrolling; every time value in
        // this class is measured against it.
        return 0f;
    }


    /// <summary>
    /// SetSimpleColor
    /// </summary>
    public void SetSimpleColor(Color color)
    {
        // Set color
        GradientColorKey[] colorKeys = new GradientColorKey[2] {
            new GradientColorKey(color, 0f),
            new GradientColorKey(color, 1f)
        };

        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2] {
            new GradientAlphaKey(color.a, 0f),
            new GradientAlphaKey(color.a, 1f)
        };

        if (ColorOverTime == null)
        {
            ColorOverTime = new Gradient();
        }

        if (ColorOverLength == null)
        {
            ColorOverLength = new Gradient();
        }

        // Both gradients get the same flat color, and UpdateMesh multiplies them, so the vertex
        // color is the input squared: 0.5 red at alpha 0.8 comes out as 0.25 red at alpha 0.64.
        // This does not set mMeshDirty, so a static line shows the change only at its next
        // rebuild.
        ColorOverTime.SetKeys(colorKeys, alphaKeys);
        ColorOverLength.SetKeys(colorKeys, alphaKeys);
    }
}
