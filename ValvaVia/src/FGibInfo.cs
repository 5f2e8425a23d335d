using System;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


// Gib Info class that stores information used to select what Gibs to generate when an object splits into many pieces - when destroyed or knocked apart

[Serializable]
public class FGibInfo
{
    // inner classes

    public enum Mode
    {
        Random,
        InOrder
    }
    public enum ForceModes
    {
        Explosion,
        Simple
    }

    // bools

    public bool HasGibs { get { return (LootTableName != null && LootTableName.Length > 0) || (GibPrefabs != null && GibPrefabs.Count > 0); } }

    public float GibScale = 1.0f;
    
    // Explosion, and Simple

    public List<GameObject> GibPrefabs;
    public string LootTableName;

    public int GibMinCount = 8;
    public int GibMaxCount = 12;

    public Vector3 GibStartRadius = new Vector3(1.0f, 1.0f, 1.0f);
    public float GibForceMin = 200.0f;
    public float GibForceMax = 400.0f;
    public float GibForceUpwardsOffset = 0.5f;
    public float GibExplosionRadius = 2.0f;

    public Vector3 GibTorqueMin = Vector3.zero;
    public Vector3 GibTorqueMax = Vector3.zero;

    public ForceModes ForceMode;

    // InPlaceGibs

    //set this to true if you don't want the non-rigidbody gibs to be launched from relative to attached rigidbody gibs
    public bool ForceNonRigidBodyToCenter = true; 
    public List<GameObject> InPlaceGibs;

    // Simple

    public float GibCenterOfMassOffsetRadius;

    public Vector3 GibCenterOffset = Vector3.zero;

    public Mode GibMode;

    [Tooltip("Use to override where gibs are launched from.  'None' emits from object this is attached to as normal.")]
    public Transform LaunchFrom;

    
    // methods

    public void SelectGibs(FPlayer player, List<GameObject> resultPrefabs)
    {
        if ( LootTableName != null && FApp.GibLootTableManager != null )
        {
            FGibLootTable lootTable = FApp.GibLootTableManager.GetLootTable(LootTableName);
            if ( lootTable != null )
            {
                // generate the gibs from the loot table
                lootTable.Evaluate(player, resultPrefabs, FRandom.Generic);
                return;
            }
        }


        // it's a legacy gib style using just a prefab list and random style selection

        if ( GibPrefabs == null || GibPrefabs.Count <= 0)
        {
            return;
        }

        int gibCount = FRandom.Generic.RangeInt(GibMinCount, GibMaxCount);
        for (int i = 0; i < gibCount; ++i)
        {
            GameObject prefab = null;

            switch (GibMode)
            {
                case Mode.Random:
                {
                    int index = FRandom.Generic.RangeInt(0, GibPrefabs.Count - 1);
                    prefab = GibPrefabs[index];
                }
                break;

                case Mode.InOrder:
                {
                    int index = i % GibPrefabs.Count;
                    prefab = GibPrefabs[index];
                }
                break;
            }
            
            if (prefab == null)
            {
                continue;
            }
        
            resultPrefabs.Add(prefab);
        }
    }

    public void SpawnGibs(GameObject source, FPlayer player = null, Vector3 simpleForceDirection = default(Vector3), Color? xform1 = null, Color? xform2 = null)
    {
        Transform launchFrom = LaunchFrom;
        if (launchFrom == null)
        {
            launchFrom = source.transform;
        }

        Vector3 position = launchFrom.position + GibCenterOffset;
        Quaternion rotation = launchFrom.rotation;

        if (InPlaceGibs != null)
        {
            for (int i = 0; i < InPlaceGibs.Count; ++i)
            {
                float force = GetForce();
                Vector3 torque = GetTorque();

                GameObject prefab = InPlaceGibs[i];

                switch (ForceMode)
                {
                    case ForceModes.Explosion:
                    {
                        FGibManager.ApplyExplosionForce(prefab, source, position, force, GibExplosionRadius, GibForceUpwardsOffset, torque);
                        break;
                    }

                    case ForceModes.Simple:
                    {
                        FGibManager.ApplySimpleForce(prefab, source, force * simpleForceDirection, GibCenterOfMassOffsetRadius, torque);
                        break;
                    }
                }

                FDebrisTracker.AddItem(prefab);
            }
        }

        if (FApp.PlayerData != null && !FApp.PlayerData.EnableGibs)
        {
            // not allowed
            return;
        }

        var gibPrefabs = new List<GameObject>();
        SelectGibs(player, gibPrefabs);

        foreach ( GameObject prefab in gibPrefabs )
        {
            Vector3 gibPositionOffset = position;
            if ( prefab.GetComponent<Rigidbody>() != null || !ForceNonRigidBodyToCenter)
            {
                gibPositionOffset += new Vector3(FRandom.Generic.RangeFloat(-GibStartRadius.x, GibStartRadius.x), FRandom.Generic.RangeFloat(-GibStartRadius.y, GibStartRadius.y), FRandom.Generic.RangeFloat(-GibStartRadius.z, GibStartRadius.z));
            }

            float force = GetForce();
            Vector3 torque = GetTorque();

            switch (ForceMode)
            {
                case ForceModes.Explosion:
                {
                    FGibManager.SpawnExplosionForce(source, prefab, gibPositionOffset, rotation, GibScale, position, force, GibExplosionRadius, GibForceUpwardsOffset, torque, xform1, xform2);
                    break;
                }

                case ForceModes.Simple:
                {
                    FGibManager.SpawnSimpleForce(source, prefab, gibPositionOffset, rotation, GibScale, force * simpleForceDirection, GibCenterOfMassOffsetRadius, torque, xform1, xform2);
                    break;
                }
            }
        }
    }

    protected float GetForce()
    {
        return FRandom.Generic.RangeFloat(GibForceMin, GibForceMax);
    }

    protected Vector3 GetTorque()
    {
        return new Vector3(FRandom.Generic.RangeFloat(GibTorqueMin.x, GibTorqueMax.x), FRandom.Generic.RangeFloat(GibTorqueMin.y, GibTorqueMax.y), FRandom.Generic.RangeFloat(GibTorqueMin.z, GibTorqueMax.z));
    }
    public void DrawSpawnGizmo(GameObject source)
    {
        if (!Application.isPlaying)
        {
            Transform launchFrom = LaunchFrom;
            if (launchFrom == null)
            {
                launchFrom = source.transform;
            }
            Gizmos.DrawWireCube(launchFrom.position + GibCenterOffset, GibStartRadius);        
        }
    }
}
