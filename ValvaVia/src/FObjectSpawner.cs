/*
 * DoSpawn rolls a count between the min and max, then places that many objects one at a time. Each
 * spawn uses a random spawn location, or 0.1 units out along the given normal when none are set,
 * and plays the optional impact effect there. It takes a random named object from the prefab pool,
 * gives it a random rotation and parents it to the world. It can push the object's rigidbodies
 * along the normal, then registers it with the debris tracker.
 */
using System;
using UnityEngine;


/// <summary>
/// Helper for levels, creates a number of user-specified objects when something interacts with an object that has one of these on it.
/// </summary>
public class FObjectSpawner : MonoBehaviour
{
	public GameObject[] SpawnLocations;
	public string[] ObjectsToSpawn;
	public float ForceAlongNormal = 0;
	public bool SpawnOnTouch = true;
	public string ImpactEffectName = String.Empty;
	public int MinObjectsToSpawn = 1;
	public int MaxObjectsToSpawn = 2;

	private void Start()
	{
		return;
	}

	private Vector3 RandomDirectionVector3()
	{
		float theta = FRandom.Generic.RangeFloat( 0, 2 * ( float ) Math.PI );
		float n = FRandom.Generic.RangeFloat( -1, 1 );
		// n is the z of a point on the unit sphere and u is the radius of the circle at that
		// height, so the result always has length 1.
		float u = ( float ) Math.Sqrt( 1 - ( n * n ) );

		return new Vector3( u * ( float ) Math.Cos( theta ), u * ( float ) Math.Sin( theta ), n );
	}

	public void DoSpawn( Vector3 position, Vector3 normal )
	{
		if ( ObjectsToSpawn == null ||
		     ObjectsToSpawn.Length == 0 ||
		     MinObjectsToSpawn > MaxObjectsToSpawn )
		{
			return;
		}

		int spawns = FRandom.Generic.RangeInt( MinObjectsToSpawn, MaxObjectsToSpawn );
		for ( int i = 0; i < spawns; i++ )
		{
			Vector3 spawnPosition;

			if ( SpawnLocations == null ||
			     SpawnLocations.Length == 0 )
			{
				spawnPosition = position + ( normal * 0.1f );
			}
			else
			{
				int randomSpawnPointIndex = FRandom.Generic.RangeIntExclusive( 0, SpawnLocations.Length );
				if ( SpawnLocations[randomSpawnPointIndex] == null )
				{
					// A null spawn location skips this spawn, so fewer objects than the rolled
					// count can appear.
					continue;
				}

				spawnPosition = SpawnLocations[randomSpawnPointIndex].transform.position;
			}

			if ( FCoreUtil.Valid( ImpactEffectName ) )
			{
				FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect( ImpactEffectName );
				if ( impactEffect != null )
				{
					impactEffect.SpawnAtPosition( spawnPosition );
				}
			}

			int randomObjectIndex = FRandom.Generic.RangeIntExclusive( 0, ObjectsToSpawn.Length );
			GameObject spawnedPrefab = FApp.PrefabPool.GetObject( ObjectsToSpawn[randomObjectIndex] );
			if ( spawnedPrefab != null )
			{
				spawnedPrefab.transform.position = spawnPosition;
				Vector3 euler = RandomDirectionVector3();
				// Scales each unit-vector component to an angle between -360 and 360 degrees.
				float factor = 360;
				spawnedPrefab.transform.eulerAngles = new Vector3( euler.x * factor, euler.y * factor, euler.z * factor );
				spawnedPrefab.transform.parent = FApp.World.gameObject.transform;

				// The same impulse goes to every rigidbody in the object's hierarchy.
				if ( ForceAlongNormal > 0.0f )
				{
					Rigidbody[] rigidbodies = spawnedPrefab.GetComponentsInChildren<Rigidbody>();
					if ( rigidbodies != null )
					{
						for ( int rigidbodyIndex = 0; rigidbodyIndex < rigidbodies.Length; rigidbodyIndex++ )
						{
							rigidbodies[rigidbodyIndex].AddForce( ForceAlongNormal * normal, ForceMode.Impulse );
						}
					}
				}

				FDebrisTracker.AddItem( spawnedPrefab );
			}
		}
	}

	private void Update()
	{
		return;
	}
}
