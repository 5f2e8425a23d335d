/*
 * Spawns physics debris from prefabs under a shared per-frame budget. Each static spawn method
 * clones the prefab, places, scales and tints it, pushes it with a rigidbody force, registers it
 * with FDebrisTracker and counts it in SpawnsThisFrame. An explosion spawn that is over the budget
 * is queued in SpawnList, while a simple-force spawn that is over the budget is dropped. Init
 * creates one persistent manager object. Its Update spawns queued entries, resets the counter and
 * discards entries that have waited too long. Without Init in play mode, nothing drains the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FGibManager : MonoBehaviour
{

    #region static
    
    /// <summary>
    /// Queued explosion spawns in first-in, first-out order. Entries are only appended, so the
    /// front is always the oldest, which the age purge in Update relies on.
    /// </summary>
    protected static LinkedList<FGibSpawnEntry> SpawnList = new LinkedList<FGibSpawnEntry>();
    /// <summary>
    /// Guards Init so a second manager object is never created.
    /// </summary>
    protected static bool mInitialized = false;
    
    /// <summary>
    /// The default is so large that the budget never limits spawning unless it is lowered.
    /// </summary>
    public static int MaxSpawnsPerFrame = 99999999;
    /// <summary>
    /// Counts spawns made directly by the static methods. Update sets it back to zero each frame.
    /// </summary>
    protected static int SpawnsThisFrame = 0;
    
    /// <summary>
    /// Seconds of real time a queued entry may wait before Update discards it unspawned.
    /// </summary>
    const float LagTimeTilNuked = .25f;

    /// <summary>
    /// Does nothing outside play mode or after the first successful call.
    /// </summary>
    public static void Init()
    {
        // Persist only if in play mode
        if ( Application.isPlaying == false )
        {
            return;
        }
        
        if ( mInitialized == true )
        {
            return;
        }

        // Create singleton gameobject.

        GameObject singleton = new GameObject("zzzzzzGibManager");
        singleton.AddComponent<FGibManager>();

        // Keeps the manager alive across scene loads so the queue is still drained after a scene
        // change.
        GameObject.DontDestroyOnLoad(singleton);
        
        mInitialized = true;
    }


    public static void SpawnExplosionForce(  GameObject source, GameObject prefab, Vector3 position, Quaternion rotation, float scale, 
                                                Vector3 explosionCenter, float explosionForce, float explosionRadius, float forceUpwardsOffset, 
                                                Vector3 torque, Color? xform1 = null, Color? xform2 = null)
    {
        // Queued entries use up the budget. For example, with a budget of 10, 3 spawns this frame
        // and 7 entries queued, 3 < 10 - 7 is false, so the request is queued instead of spawned.
        if ( SpawnsThisFrame < MaxSpawnsPerFrame - SpawnList.Count )
        {
            GameObject gib = prefab.Clone();
            
            // A null clone ends the call without counting a spawn or queuing anything.
            if ( gib == null )
            {
                return;
            }

            gib.transform.position = position;
            gib.transform.rotation = rotation;
            // Multiplies the prefab's own scale, so a scale of 2 on a (1,1,1) prefab gives
            // (2,2,2).
            gib.transform.localScale *= scale;

            // Colours are set only when supplied. Null leaves the clone's materials as they were
            // cloned.
            if ( xform1 != null )
            {
                gib.SetMaterialColorRecursive( "_Xform1", xform1.Value );
            }

            if ( xform2 != null )
            {
                gib.SetMaterialColorRecursive( "_Xform2", xform2.Value );
            }

            // Called after positioning because AddExplosionForce works from the body's current
            // position relative to explosionCenter.
            ApplyExplosionForce( gib, source, explosionCenter, explosionForce, explosionRadius, forceUpwardsOffset, torque );

            FDebrisTracker.AddItem( gib );
            SpawnsThisFrame++;
        }
        else
        {
            // The entry keeps the prefab, position, explosion values, colours and a timestamp. The
            // timestamp uses the same clock as the age check in Update.
            SpawnList.AddLast( new FGibSpawnEntry( prefab, position, explosionCenter, explosionForce, explosionRadius, forceUpwardsOffset, Time.realtimeSinceStartup, xform1, xform2 ) );
        }
    }

    public static void ApplyExplosionForce(  GameObject gib, GameObject source, 
                                                Vector3 explosionCenter, float explosionForce, float explosionRadius, float forceUpwardsOffset, 
                                                Vector3 torque )
    {
        Rigidbody rigidBody = gib.GetComponent<Rigidbody>();
        if ( rigidBody != null )
        {
            // A kinematic body ignores forces, so the clone must be made dynamic first.
            rigidBody.isKinematic = false;
            rigidBody.AddExplosionForce( explosionForce, explosionCenter, explosionRadius, forceUpwardsOffset );
            // Caps spin at 25 radians per second before the torque is added.
            rigidBody.maxAngularVelocity = 25;
            rigidBody.AddRelativeTorque( torque, ForceMode.Force );
        }

        // With no source, collisions between the source and the gib are left unchanged.
        if ( source != null )
        {
            source.IgnoreCollisionRecursive( gib, true );
        }
    }


    public static void SpawnSimpleForce(GameObject source, GameObject prefab, Vector3 position, Quaternion rotation, float scale, 
                                        Vector3 force, float centerOfMassOffsetRadius, Vector3 torque, Color? xform1 = null, Color? xform2 = null )
    {
        // This method has no else branch, so a request over the budget is lost rather than queued.
        if ( SpawnsThisFrame < MaxSpawnsPerFrame - SpawnList.Count )
        {
            GameObject gib = prefab.Clone();

            if (gib == null)
            {
                return;
            }

            gib.transform.position = position;
            gib.transform.rotation = rotation;
            gib.transform.localScale *= scale;

            if ( xform1 != null )
            {
                gib.SetMaterialColorRecursive( "_Xform1", xform1.Value );
            }

            if ( xform2 != null )
            {
                gib.SetMaterialColorRecursive( "_Xform2", xform2.Value );
            }

            ApplySimpleForce( gib, source, force, centerOfMassOffsetRadius, torque );

            FDebrisTracker.AddItem( gib );
            SpawnsThisFrame++;
        }
    }

    public static void ApplySimpleForce( GameObject gib, GameObject source, 
                                            Vector3 force, float centerOfMassOffsetRadius, 
                                            Vector3 torque )
    {
        Rigidbody rigidBody = gib.GetComponent<Rigidbody>();
        if (rigidBody != null)
        {
            rigidBody.isKinematic = false;

            Vector3 centerOfMass = rigidBody.worldCenterOfMass;
            // Each axis is shifted by FRandom.Generic.RangeFloat between -r and r. An off-centre
            // hit adds spin. A radius of 0 pushes exactly through the centre of mass.
            centerOfMass += new Vector3( FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius), FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius), FRandom.Generic.RangeFloat(-centerOfMassOffsetRadius, centerOfMassOffsetRadius) );
            // An impulse changes velocity at once, scaled by the body's mass.
            rigidBody.AddForceAtPosition(force, centerOfMass, ForceMode.Impulse);

            rigidBody.maxAngularVelocity = 25;
            rigidBody.AddRelativeTorque(torque, ForceMode.Force);
        }

        if ( source != null )
        {
            source.IgnoreCollisionRecursive(gib, true);
        }
    }

    #endregion

    public void Update()
    {
        // Spawn what gibs we can for this frame and remove them from the list.

        int numGibsToSpawn = Mathf.Min( SpawnList.Count, MaxSpawnsPerFrame - SpawnsThisFrame );
        // The count is fixed before the loop, so removals during the loop cannot change how many
        // entries are spawned.
        for( int i=0; i < numGibsToSpawn; i++ )
        {
            // Always takes the front entry, so spawns happen in the order they were queued.
            SpawnList.First.Value.Spawn();
            SpawnList.RemoveFirst();
        }

        // Reset Spawn count for next frame
        SpawnsThisFrame = 0;

        // If the system is lagging TOO far behind, clear the frames out of the list!

        float time = Time.realtimeSinceStartup;
        // Purges stale entries only after this frame's spawns, so an entry that could be spawned
        // now is spawned rather than discarded.
        LinkedListNode<FGibSpawnEntry> node = SpawnList.First;

        // Stops at the first entry that is young enough, since every later entry is newer. For
        // example, an entry added at 10.0 is removed at time 10.3 because 0.3 > 0.25.
        while ( node != null && time - node.Value.AddTime > LagTimeTilNuked )
        {
            SpawnList.RemoveFirst();
            node = SpawnList.First;
        }
    }
}
