using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;
using System.Linq;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// FTriggerPath is used to define a patrol path or invisible door for sim objects
/// </summary>
[ExecuteInEditMode]
public class FTriggerPath : MonoBehaviour
{
    public string Name;
    public bool Loop;

    [SerializeField]
    protected List<Vector3> mWaypoints = new List<Vector3>();

    protected List<float> mLengthAtWaypoint = new List<float>();

    public bool TieToGround;

    public void Awake()
    {
        WaypointsChanged();
    }

    public void Update()
    {
        if (transform.hasChanged)
        {
            WaypointsChanged();
        }
    }

    public Vector3 GetLocalSpaceWaypoint(int index)
    {
        if (index < 0 || index >= mWaypoints.Count)
        {
            return Vector3.zero;
        }

        return mWaypoints[index];
    }

    public Vector3 GetWorldSpaceWaypoint(int index)
    {
        Vector3 local = GetLocalSpaceWaypoint(index);
        Vector3 world = transform.TransformPoint(local);
        return world;
    }

    public Vector3 GetSimSpaceWaypoint(int index)
    {
        Vector3 world = GetWorldSpaceWaypoint(index);
        Vector3 sim = FWorld.VisToSim(world);
        return sim;
    }

    public void AddWorldWaypoint(Vector3 worldPos)
    {
        FPoint2 tilePos = FWorld.VisToTile(worldPos);
        worldPos = FWorld.TileCenterToVis(tilePos.x, tilePos.z);

        mWaypoints.Add(transform.InverseTransformPoint(worldPos));
        WaypointsChanged();
    }

    public int WaypointCount
    {
        get
        {
            return mWaypoints.Count;
        }
    }

    public void AddSimWaypoint(Vector3 simPt)
    {
        AddWorldWaypoint(FWorld.SimToVis(simPt));
    }

    public void SetLocalSpaceWaypoint(int index, Vector3 localPos)
    {
        if (index < 0 || index >= mWaypoints.Count)
        {
            return;
        }

        mWaypoints[index] = localPos;
        WaypointsChanged();
    }

    public void SetWorldSpaceWaypoint(int index, Vector3 worldPos)
    {
        FPoint2 tilePos = FWorld.VisToTile(worldPos);
        worldPos = FWorld.TileCenterToVis(tilePos.x, tilePos.z);

        Vector3 local = transform.InverseTransformPoint(worldPos);
        SetLocalSpaceWaypoint(index, local);
    }

    protected void WaypointsChanged()
    {
        if (TieToGround)
        {
            for (int i = 0; i < mWaypoints.Count; ++i)
            {
                Vector3 world = GetWorldSpaceWaypoint(i);
                world.y = GetGroundedHeight(world);
                mWaypoints[i] = transform.InverseTransformPoint(world);
            }
        }

        mLengthAtWaypoint.Clear();

        float currentLength = 0.0f;
        mLengthAtWaypoint.Add(currentLength);

        for (int i = 1; i < mWaypoints.Count; ++i)
        {
            float localDist = Vector3.Distance(mWaypoints[i], mWaypoints[i-1]);
            currentLength += localDist;

            mLengthAtWaypoint.Add(currentLength);
        }

        if (Loop && mWaypoints.Count > 1)
        {
            float lastDist = Vector3.Distance(mWaypoints[0], mWaypoints[mWaypoints.Count - 1]);
            currentLength += lastDist;

            mLengthAtWaypoint.Add(currentLength);
        }
    }

    protected float GetGroundedHeight(Vector3 pos)
    {
        var curMul = 0.1f;
        while (curMul <= 1000f)
        {
            RaycastHit aInfo;
            if (Physics.Raycast(pos + curMul * Vector3.up, Vector3.down, out aInfo, 10000.0f, FPhysicsLayers.GetLayerMask(Layers.Ground)))
            {
                return aInfo.point.y;
            }

            curMul *= 5.0f;
        }
        return pos.y;
         
    }

    public Vector3 GetRandomLocalPointAlong(FRandom random = null)
    {
        if (random == null)
        {
            random = FRandom.Generic;
        }

        float param = random.RangeFloat(0, TotalLocalLength);
        return GetLocalPointAlongByDistance(param);
    }

    public Vector3 GetRandomWorldPointAlong(FRandom random = null)
    {
        Vector3 localPoint = GetRandomLocalPointAlong(random);
        return transform.TransformPoint(localPoint);
    }

    public Vector3 GetLocalPointAlongByParam(float t)
    {
        return GetLocalPointAlongByDistance(t * TotalLocalLength);
    }

    public Vector3 GetWorldPointAlongByParam(float t)
    {
        Vector3 localPoint = GetLocalPointAlongByParam(t);
        return transform.TransformPoint(localPoint);
    }

    public Vector3 GetLocalPointAlongByDistance(float dist)
    {
        // Quick check
        if (dist <= 0.0f)
        {
            // Return the beginning
            return GetLocalSpaceWaypoint(0);
        }

        int index = mLengthAtWaypoint.BinarySearch(dist);

        if (index < 0)
        {
            index = ~index;
        }

        int enablingIndex;
        float currentDistEnabled, currentDistDisabled;

        // Verify and optionally loop
        if (index >= WaypointCount)
        {
            if ( Loop && index == mLengthAtWaypoint.Count - 1)
            {
                currentDistDisabled = mLengthAtWaypoint[index];
                currentDistEnabled = mLengthAtWaypoint[index - 1];

                index = 0;
                enablingIndex = WaypointCount - 1;
            }
            else
            {
                // Return the end, because we're beyond it
                return GetLocalSpaceWaypoint(WaypointCount - 1);
            }
        }
        else
        {
            enablingIndex = index - 1;
            currentDistDisabled = mLengthAtWaypoint[index];
            currentDistEnabled = mLengthAtWaypoint[enablingIndex];
        }

        float deltaDist = currentDistDisabled - currentDistEnabled;
        float subParam = (dist - currentDistEnabled) / deltaDist;

        return Vector3.Lerp(mWaypoints[enablingIndex], mWaypoints[index], subParam);
    }

    public float TotalLocalLength
    {
        get
        {
            if (mLengthAtWaypoint.Count <= 0)
            {
                return 0.0f;
            }

            return mLengthAtWaypoint[mLengthAtWaypoint.Count - 1];
        }
    }

    public void ClearWaypoints()
    {
        mWaypoints.Clear();
        WaypointsChanged();
    }

    public void RemoveWaypointIndex( int index )
    {
        if ( index < 0 || index >= mWaypoints.Count )
        {
            return;
        }

        mWaypoints.RemoveAt(index);
        WaypointsChanged();
    }

    protected void ModifyTransformRetainingWorldSpacePoints( Action modifyAction )
    {
        var oldMatrix = transform.localToWorldMatrix;

        modifyAction();

        var localConversionMatrix = transform.worldToLocalMatrix * oldMatrix;

        for (int i = 0; i < mWaypoints.Count; ++i )
        {
            mWaypoints[i] = localConversionMatrix.MultiplyPoint(mWaypoints[i]);
        }

        WaypointsChanged();
    }

    public void MoveObjectLocation(Vector3 newLocation)
    {
        ModifyTransformRetainingWorldSpacePoints( () =>
        {
#if UNITY_EDITOR
            Undo.RecordObject(transform, "Move Path Object");
#endif
            transform.position = newLocation;
        });
    }

    public void MoveObjectLocationToCentroid()
    {
        var centroid = GetPathCentroid();

        MoveObjectLocation( centroid );
    }

    public void MoveObjectLocationToWaypoint( int index )
    {
        MoveObjectLocation(GetWorldSpaceWaypoint(index));
    }

    public void RenormalizeScale()
    {
        ModifyTransformRetainingWorldSpacePoints(() =>
        {
#if UNITY_EDITOR
            Undo.RecordObject(transform, "Renormalize Scale on Path Object");
#endif
            transform.localScale = Vector3.one;
        });
    }

    public Vector3 GetPathCentroid()
    {
        if (mWaypoints.Count == 0)
        {
            return transform.position;
        }

        var centroid = Vector3.zero;
        var recip = 1.0f / mWaypoints.Count;

        for (int i=0; i< mWaypoints.Count; ++i)
        {
            centroid += recip*mWaypoints[i];
        }

        return transform.TransformPoint(centroid);
    }

    public List<Vector3> GetWorldWaypoints(int startingIndex)
    {
        List<Vector3> aPath = new List<Vector3>(); 

        for (int i = startingIndex; i < mWaypoints.Count; ++i)
        {
            var world = GetWorldSpaceWaypoint(i);

            aPath.Add(world);
        }

        return aPath;
    }
}
