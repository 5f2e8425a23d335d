/*
 * Builds a camera-facing ribbon mesh along a polyline of FBeamPoint control points and, in play
 * mode, places start, end and evenly spaced middle effect objects along it. Changing points only
 * sets a dirty flag, and the next Update recomputes the total length and the effects in
 * OnPointsChanged. UpdateMesh rebuilds the mesh for a given camera and is called from Update,
 * OnWillRenderObject and the static BillboardInstances, which walks the enabled beams. Each pair
 * of neighbouring points becomes one AddSegment call that emits vertex pairs into static scratch
 * lists, and UpdateMesh turns these into the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class FBeamRenderer : MonoBehaviour
{
    /// <summary>
    /// Points are read as world positions when UseWorldSpace is true and as positions local to this
    /// transform otherwise. UpdateMesh draws nothing unless there are at least two points.
    /// </summary>
    protected List<FBeamPoint> mPoints = new List<FBeamPoint>();

    /// <summary>
    /// Set by SetPointPosition, SetPoints and OnEnable, and cleared by OnPointsChanged, which
    /// Update runs only while this flag is set.
    /// </summary>
    protected bool mPointsDirty = true;

    /// <summary>
    /// Distance between interpolated samples inside each segment; a value of zero or less emits
    /// only each segment's end samples.
    /// </summary>
    public float SegmentLength = 0.25f;
    public bool UseWorldSpace = true;
    public Material Material;
    public Color OverallColor = Color.white;
    public float Intensity = 1;
    public float WidthScale = 1;
    public bool FadeEndSegments = true;
    /// <summary>
    /// Width is modulated by a sine of distance along the beam. SinWidthPeriod is the distance
    /// covered by one full cycle, and the Min and Max scales are the range; with both at 1 the sine
    /// has no effect.
    /// </summary>
    public float SinWidthPeriod = 2;
    public float SinWidthOffsetRads;
    public float SinWidthMinScale = 1.0f;
    public float SinWidthMaxScale = 1.0f;
    public GameObject StartEffectPrefab;
    public GameObject EndEffectPrefab;
    public GameObject MiddleEffectPrefab;
    public float MiddleEffectStartMargin;
    public float MiddleEffectEndMargin;
    public float MiddleEffectSpacing = 0.5f;

    // Texture options
    public enum TextureModes
    {
        Tile,
        Stretch,
    }
    /// <summary>
    /// Tile advances U by distance times TextureUScale. Stretch maps the whole beam length across
    /// one column of the texture sheet.
    /// </summary>
    public TextureModes TextureMode;
    public float TextureUOffset;

    public float TextureUScale = 1.0f;
    /// <summary>
    /// The texture is treated as a grid of TilesU by TilesV frames, played column by column within
    /// each row over TextureSheetCycleTime.
    /// </summary>
    public int TextureSheetTilesU = 1;
    public int TextureSheetTilesV = 1;
    public float TextureSheetCycleTime = 3.0f; // time in seconds for one loop through entire sheet
    public float CurrentTime;

    protected Mesh mMesh;
    /// <summary>
    /// Per beam, so each beam's own OnPointsChanged sets the total length used for its Stretch UVs
    /// and middle effects.
    /// </summary>
    protected float mTotalLength;
    protected int mCurrentTextureSheetFrameU;
    protected int mCurrentTextureSheetFrameV;

    protected GameObject mStartEffect;
    protected GameObject mEndEffect;
    protected List<GameObject> mMiddleEffects;

    /// <summary>
    /// Scratch buffers shared by every beam. Each UpdateMesh call clears and refills them, so their
    /// contents hold only until the next UpdateMesh call from any beam.
    /// </summary>
    protected static List<Vector3> sTempVertices = new List<Vector3>();
    protected static List<Color> sTempColors = new List<Color>();
    protected static List<Vector2> sTempUVs = new List<Vector2>();
    protected static List<Vector2> sTempUV2s = new List<Vector2>();
    protected static List<int> sTempIndices = new List<int>();

    public static HashSet<FBeamRenderer> sBeamInstances = new HashSet<FBeamRenderer>();

    public void Awake()
    {
        Init();
    }

    /// <summary>
    /// Adds a MeshFilter and a MeshRenderer if they are missing and gives the filter a fresh
    /// dynamic mesh. When the list is empty it seeds two default points so that a new beam is
    /// visible. Material and shadow settings are applied only when the renderer is created here; an
    /// existing renderer keeps its own.
    /// </summary>
    public void Init()
    {
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf == null)
        {
            mf = gameObject.AddComponent<MeshFilter>();
            if (mf == null)
            {
                return;
            }
        }

        MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
        if (mr == null)
        {
            mr = gameObject.AddComponent<MeshRenderer>();
            if (mr == null)
            {
                return;
            }

            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            mr.material = Material;
        }

        mMesh = new Mesh();
        mf.sharedMesh = mMesh;
        mMesh.MarkDynamic();

        if (mPoints.Count == 0)
        {
            mPoints.Add(new FBeamPoint(Vector3.zero, Color.white, 1.0f));
            mPoints.Add(new FBeamPoint(new Vector3(10.0f, 10.0f, 10.0f), Color.white, 1.0f));
        }
    }

    public void Update()
    {
        if (mPointsDirty)
        {
            OnPointsChanged();
        }

        if (Camera.current != null)
        {
            UpdateMesh(Camera.current);
        }
    }
    
    public void OnValidate()
    {
    }

    public void OnWillRenderObject()
    {
        if (Camera.current != null)
        {
            UpdateMesh(Camera.current);
        }
    }

    public int PointCount
    {
        get
        {
            return mPoints.Count;
        }
    }

    /// <summary>
    /// Marks the beam dirty only when the position actually changes, so setting the same value
    /// every frame does not rerun OnPointsChanged.
    /// </summary>
    public void SetPointPosition(int index, Vector3 pos)
    {
        if (pos != mPoints[index].Position)
        {
            mPointsDirty = true;
        }
        mPoints[index].Position = pos;
    }
    
    /// <summary>
    /// Stores the caller's list itself. Later edits made through that list are not flagged dirty.
    /// </summary>
    public void SetPoints(List<FBeamPoint> points)
    {
        mPoints = points;
        mPointsDirty = true;
    }
        
    /// <summary>
    /// Tile example: offset 0, scale 0.5 and distance 3 give a U of 1.5. Stretch example with
    /// TilesU 4, frame U 1 and total length 10: du is 0.25, and distance 5 gives 0.25 + 0.5 * 0.25
    /// = 0.375, which keeps U inside the current frame's column.
    /// </summary>
    protected float GetUForDistance(float distance)
    {
        if (TextureMode == TextureModes.Tile)
        {
            return TextureUOffset + distance * TextureUScale;
        }
        else
        {
            float du = 1.0f / (float)TextureSheetTilesU;
            float duOffset = mCurrentTextureSheetFrameU * du;
            return TextureUOffset + duOffset + distance / mTotalLength * du;
        }
    }

    /// <summary>
    /// Example: with period 2, offset 0, min 0.5 and max 1.5, distance 0.5 gives sin(pi/2) = 1,
    /// which remaps to 1 and yields 1.5 times WidthScale. Distance 1.5 gives sin(1.5 pi) = -1,
    /// which remaps to 0 and yields 0.5 times WidthScale.
    /// </summary>
    protected float GetWidthScaleForDistance(float distance)
    {
        // Sin period in terms of distances; convert to angular rads
        float angularDistance = Mathf.Sin(2.0f * Mathf.PI / SinWidthPeriod * distance - SinWidthOffsetRads);
        // Sin true range from (-1, 1) to (0, 1)
        angularDistance = (angularDistance + 1.0f) * 0.5f;
        // Scale sin to min/max scale range
        float sinRange = SinWidthMinScale + (SinWidthMaxScale - SinWidthMinScale) * angularDistance;

        return WidthScale * sinRange;
    }

    /// <summary>
    /// Emits one cross-section of the ribbon as two vertices at pos plus and minus offset, so
    /// offset is half the visible width. Intensity scales only RGB, which leaves alpha free for end
    /// fading. V starts at the top of the current sheet row, and the second vertex sits one row
    /// lower. UV2 stores minus and plus half the offset length in x, and the offset length in y.
    /// </summary>
    protected void AddPointToMesh(Vector3 pos, Vector3 offset, Color color, float u)
    {
        float offsetf = offset.magnitude;

        color *= OverallColor;
        color.r *= Intensity;
        color.g *= Intensity;
        color.b *= Intensity;

        float du = 1.0f / (float)TextureSheetTilesV;
        float v = 1.0f - mCurrentTextureSheetFrameV * du;

        // First point
        sTempVertices.Add(pos + offset);
        sTempColors.Add(color);
        sTempUVs.Add(new Vector2(u, v));
        sTempUV2s.Add(new Vector2(-0.5f * offsetf, offsetf));

        // Second (other) point
        sTempVertices.Add(pos - offset);
        sTempColors.Add(color);
        sTempUVs.Add(new Vector2(u, v - du));
        sTempUV2s.Add(new Vector2(0.5f * offsetf, offsetf));
    }

    /// <summary>
    /// Adds the incoming and outgoing segment vectors, so interior points take an averaged
    /// direction and end points use their single segment. The result is returned in world space
    /// because AddSegment crosses it with world-space view vectors.
    /// </summary>
    protected Vector3 GetDirectionAtIndex(int index)
    {
        Vector3 dir = Vector3.zero;
        if (index > 0)
        {
            dir += mPoints[index].Position - mPoints[index - 1].Position;
        }
        if (index < mPoints.Count - 1)
        {
            dir += mPoints[index + 1].Position - mPoints[index].Position;
        }
        dir.Normalize();

        if (UseWorldSpace)
        {
            return dir;
        }
        else
        {
            return gameObject.transform.TransformDirection(dir);
        }
    }

    protected Vector3 GetWorldSpacePositionAtIndex(int index)
    {
        if (UseWorldSpace)
        {
            return mPoints[index].Position;
        }
        else
        {
            return gameObject.transform.TransformPoint(mPoints[index].Position);
        }
    }

    /// <summary>
    /// Appends the samples for one segment and returns its length, which UpdateMesh accumulates as
    /// distanceSoFar for U and width. Only the first segment emits its start sample; each later
    /// segment starts from the end sample emitted by the previous one, so the vertex pairs form one
    /// continuous strip. Example: a length of 1.1 with SegmentLength 0.25 gives middle samples at
    /// 0.25, 0.5, 0.75 and 1.0, followed by the end sample at 1.1.
    /// </summary>
    protected float AddSegment(int startIndex, int endIndex, Vector3 cameraPos, float distanceSoFar)
    {
        // Length of segment
        float th = Vector3.Distance(mPoints[endIndex].Position, mPoints[startIndex].Position);

        // Calculate number of segments
        int numSegs;
        if (SegmentLength > 0)
        {
            numSegs = (int)Mathf.Floor(th / SegmentLength);
        }
        else
        {
            numSegs = 0;
        }

        Vector3 tvecPos0 = GetWorldSpacePositionAtIndex(startIndex) - cameraPos;
        tvecPos0.Normalize();
        Vector3 tvecPos1 = GetWorldSpacePositionAtIndex(endIndex) - cameraPos;
        tvecPos1.Normalize();

        // Offset normals (from beam line to camera)
        Vector3 normal0 = Vector3.Cross(tvecPos0, GetDirectionAtIndex(startIndex)).normalized;
        // Crossing the camera-to-point vector with the beam direction gives a side vector
        // perpendicular to both, so the ribbon spreads across the view and faces the camera. For
        // local points it is converted back to local space below.
        Vector3 normal1 = Vector3.Cross(tvecPos1, GetDirectionAtIndex(endIndex)).normalized;

        if (!UseWorldSpace)
        {
            normal0 = gameObject.transform.InverseTransformDirection(normal0);
            normal1 = gameObject.transform.InverseTransformDirection(normal1);
        }

        // Add first point
        if (startIndex == 0)
        {
            // With FadeEndSegments the very first and very last vertex pairs get alpha 0, so the
            // beam fades out at both ends.
            Color color = mPoints[startIndex].Color;
            if (FadeEndSegments)
            {
                color.a = 0.0f;
            }

            Vector3 pos = mPoints[0].Position;
            AddPointToMesh(pos, normal0 * 0.5f * GetWidthScaleForDistance(0) * mPoints[0].Width, color, GetUForDistance(0));
        }

        // Middle points
        float segdist = SegmentLength;
        for (int i = 0; i < numSegs; i++)
        {
            float t = segdist / th;

            Vector3 pos = Vector3.Lerp(mPoints[startIndex].Position, mPoints[endIndex].Position, t);
            Color color = Color.Lerp(mPoints[startIndex].Color, mPoints[endIndex].Color, t);
            float distance = distanceSoFar + segdist;
            float u = GetUForDistance(distance);

            float width = Mathf.Lerp(mPoints[startIndex].Width, mPoints[endIndex].Width, t);
            Vector3 offset = Vector3.Slerp(normal0, normal1, t);

            AddPointToMesh(pos, offset * width * GetWidthScaleForDistance(distance) * 0.5f, color, u);

            segdist += SegmentLength;
        }

        // End point
        float endDistance = distanceSoFar + th;
        Color endColor = mPoints[endIndex].Color;
        if (FadeEndSegments && endIndex == mPoints.Count - 1)
        {
            endColor.a = 0.0f;
        }

        AddPointToMesh(mPoints[endIndex].Position, normal1 * 0.5f * GetWidthScaleForDistance(endDistance) * mPoints[endIndex].Width, endColor, GetUForDistance(endDistance));

        return th;
    }

    public void UpdateMesh(Camera camera)
    {
        // HACK: if the editor is recompiled, the beam renderer will keep its same state (e.g. points list),
        // but unity will remove the computed data (e.g. mesh), so we need to make sure we regenerate the 
        // mesh.
        if(gameObject.GetComponent<MeshRenderer>() == null)
        {
            Init();
        }

        if (mMesh == null)
        {
            return;
        }

        if (mPoints == null || mPoints.Count < 2)
        {
            mMesh.Clear();
            return;
        }

        CurrentTime += Time.deltaTime;

        // Example: 2 by 2 tiles over a 3 second cycle give 4 frames of 0.75 s each. At CurrentTime
        // 2.0 the frame is 2, which is U column 0 and V row 1. CurrentTime advances on every
        // UpdateMesh call.
        int totalFrames = TextureSheetTilesU * TextureSheetTilesV;
        float timePerFrame = TextureSheetCycleTime / totalFrames;
        int curFrame = (int)(CurrentTime / timePerFrame) % totalFrames;
        mCurrentTextureSheetFrameU = curFrame % TextureSheetTilesU;
        mCurrentTextureSheetFrameV = curFrame / TextureSheetTilesU;

        sTempVertices.Clear();
        sTempColors.Clear();
        sTempUVs.Clear();
        sTempUV2s.Clear();
        sTempIndices.Clear();

        float distance = 0.0f;
        for (int i = 0; i < mPoints.Count - 1; i++)
        {
            // Distance restarts at 0 on each rebuild and grows segment by segment, so U and the
            // sine width are measured from the first point.
            float segmentLength = AddSegment(i, i + 1, camera.transform.position, distance);
            distance += segmentLength;
        }

        // House-keeping: convert all our world-space points to local space for the mesh
        if (UseWorldSpace)
        {
            for (int i = 0; i < sTempVertices.Count; i++)
            {
                sTempVertices[i] = transform.InverseTransformPoint(sTempVertices[i]);
            }
        }

        // Build indices list
        int vertexCount = sTempVertices.Count / 2;
        // Vertices come in pairs, one pair per sample, and each pair together with the next forms
        // a quad split into triangles (0,2,3) and (0,3,1). Example: 3 samples give 6 vertices, 2
        // quads and 12 indices.
        for ( int i = 0; i < vertexCount - 1; i++ )
        {
            int index = i * 2;

            sTempIndices.Add( index + 0 );
            sTempIndices.Add( index + 2 );
            sTempIndices.Add( index + 3 );

            sTempIndices.Add( index + 0 );
            sTempIndices.Add( index + 3 );
            sTempIndices.Add( index + 1 );
        }

        // Clearing first means the old triangles cannot conflict with a vertex array of a
        // different length.
        mMesh.Clear();
        mMesh.vertices = sTempVertices.ToArray();
        mMesh.colors = sTempColors.ToArray();
        mMesh.uv = sTempUVs.ToArray();
        mMesh.uv2 = sTempUV2s.ToArray();
        mMesh.SetTriangles(sTempIndices.ToArray(), 0);
    }

    public void OnEnable()
    {
        sBeamInstances.Add(this);

        mPointsDirty = true;
    }

    public void OnDisable()
    {
        sBeamInstances.Remove(this);
    }
    
    /// <summary>
    /// Also unregisters on destroy; removing an absent entry from a HashSet does nothing.
    /// </summary>
    public void OnDestroy()
    {
        OnDisable();
    }

    /// <summary>
    /// Recomputes mTotalLength from the raw point positions. In play mode only, it creates the
    /// start and end effects once, parents them to this transform, and places and aims them on
    /// every call. The start effect looks toward the second point and the end effect toward the
    /// second-to-last. Middle effects are updated last because they depend on the new length.
    /// </summary>
    public void OnPointsChanged()
    {
        mPointsDirty = false;

        // Calculate total length
        mTotalLength = 0;

        if (mPoints.Count < 2)
        {
            return;
        }

        for (int i = 1; i < mPoints.Count; i++)
        {
            mTotalLength += Vector3.Distance(mPoints[i - 1].Position, mPoints[i].Position);
        }

        if (Application.isPlaying)
        {
            // Start effect and end effect
            if (StartEffectPrefab != null)
            {
                if (mStartEffect == null)
                {
                    mStartEffect = StartEffectPrefab.Clone(Vector3.zero);
                    mStartEffect.transform.parent = transform;
                }
                mStartEffect.transform.position = mPoints[0].Position;
                mStartEffect.transform.LookAt(mPoints[1].Position);
            }

            if (EndEffectPrefab != null)
            {
                if (mEndEffect == null)
                {
                    mEndEffect = EndEffectPrefab.Clone(Vector3.zero);
                    mEndEffect.transform.parent = transform;
                }
                mEndEffect.transform.position = mPoints[mPoints.Count - 1].Position;
                mEndEffect.transform.LookAt(mPoints[mPoints.Count- 2].Position);
            }
        }
        
        UpdateMiddleEffects();
    }
    
    protected void ClearMiddleEffects()
    {
        if (mMiddleEffects != null)
        {
            foreach (GameObject middleEffect in mMiddleEffects)
            {
                GameObject.Destroy(middleEffect);            
            }
            mMiddleEffects.Clear();
        }    
    }
    
    /// <summary>
    /// Reuses existing emitters in order, adds more as needed and destroys the surplus, placing one
    /// every MiddleEffectSpacing from the start margin up to the end margin. Example: length 5,
    /// margins of 1 and 1 and spacing 0.5 give emitters at 1, 1.5, 2, 2.5, 3 and 3.5. With no
    /// prefab, existing emitters are removed; in edit mode nothing else happens.
    /// </summary>
    public void UpdateMiddleEffects()
    {
        if (MiddleEffectPrefab == null)
        {
            ClearMiddleEffects();
            return;
        }

        if (!Application.isPlaying)
        {
            return;
        }

        if (mMiddleEffects == null)
        {
            mMiddleEffects = new List<GameObject>();
        }
                
        float realTotalLength = mTotalLength - MiddleEffectEndMargin;
        
        // Create across entire length
        int curEmitter = 0;

        for (float distance = MiddleEffectStartMargin; distance < realTotalLength; distance += MiddleEffectSpacing)
        {
            // Get emitter
            GameObject emitter;
            if (curEmitter < mMiddleEffects.Count)
            {
                emitter = mMiddleEffects[curEmitter];
            }
            else
            {
                emitter = MiddleEffectPrefab.Clone(Vector3.zero);
                emitter.transform.parent = transform;
                
                mMiddleEffects.Add(emitter);
            }
            curEmitter++;
            
            // Calculate position at specified distance and advance arrow
            emitter.transform.position = GetPositionForDistance(distance);
        }

        // Delete if extraneous
        if (curEmitter < mMiddleEffects.Count)
        {
            for (int i = curEmitter; i < mMiddleEffects.Count; i++)
            {
                GameObject.Destroy(mMiddleEffects[i]);
            }
            mMiddleEffects.RemoveRange(curEmitter, mMiddleEffects.Count - curEmitter);
        }
    }
    
    /// <summary>
    /// Walks the polyline by distance from the first point. A negative distance extrapolates
    /// backward along the first segment, and a distance past the end extrapolates along the last
    /// segment. Example: with points (0,0,0), (2,0,0), (2,3,0) and distance 3, the first segment is
    /// 2 long and leaves 1, which lands at (2,1,0) on the last segment. At least two points are
    /// required.
    /// </summary>
    public Vector3 GetPositionForDistance(float distance)
    {
        if (distance < 0)
        {
            // Project back on first segment
            Vector3 line = mPoints[1].Position - mPoints[0].Position;
            float th = line.magnitude;
            return mPoints[0].Position + (distance / th) * line;
        }
        
        // Go through segments
        for (int i = 0; i < mPoints.Count-2; i++)
        {
            Vector3 line = mPoints[i+1].Position - mPoints[i].Position;
            float th = line.magnitude;
            
            if (th > distance)
            {
                // Get position
                return mPoints[i].Position + (distance / th) * line;
            }
            
            distance -= th;
        }
        
        // Extrapolate from last segment
        {
            Vector3 line = mPoints[mPoints.Count-1].Position - mPoints[mPoints.Count-2].Position;
            float th = line.magnitude;

            return mPoints[mPoints.Count-2].Position + (distance / th) * line;
        }        
    }

    /// <summary>
    /// Rebuilds every enabled beam whose layer is visible to the camera; for example, a beam on
    /// layer 8 tests bit 256 of the culling mask.
    /// </summary>
    public static void BillboardInstances(Camera camera)
    {
        foreach (FBeamRenderer beamRenderer in sBeamInstances)
        {
            int layerMask = 1 << beamRenderer.gameObject.layer;
            if ((camera.cullingMask & layerMask) != 0)
            {
                beamRenderer.UpdateMesh(camera);
            }
        }
    }
}
