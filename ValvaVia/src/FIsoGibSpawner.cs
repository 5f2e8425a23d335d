using System.Collections.Generic;
using UnityEngine;

//! Component that launches Gibs based on configured settings. Spawns up to X of Y gib types that do random bounces along the floor before they disappear.
public class FIsoGibSpawner : MonoBehaviour
{
	public List<GameObject> GibPrefabs = new List<GameObject>();

	public int MinSpawnCount = 5;
	public int MaxSpawnCount = 10;

	public float GibMinLifespan = 1.0f;
	public float GibMaxLifespan = 2.0f;
	public float GibFadeTime = 0.1f;
	public bool GibScaleOut = true;

	public float MinLaunchSpeed = 5.0f;
	public float MaxLaunchSpeed = 10.0f;

	/// Angle range for burst direction [0,90] where 0 is straight up, 90 is straight out.
	public float MinLaunchAngle = 10;
	public float MaxLaunchAngle = 30;

	public void Start()
	{
		Spawn();
	}

	public void Spawn()
	{
		if (GibPrefabs.Count <= 0)
		{
			return;
		}
		// Uses the range as given; whether MaxSpawnCount is included depends on RangeInt.
		int count = FRandom.Generic.RangeInt(MinSpawnCount, MaxSpawnCount);
		for(int spawnIndex = 0; spawnIndex < count; ++spawnIndex)
		{
			// The upper bound is Count - 1, which assumes RangeInt includes its maximum.
			int gibIndex = FRandom.Generic.RangeInt(0, GibPrefabs.Count - 1);
			GameObject gibObject = GibPrefabs[gibIndex].Clone(transform.position);
			float lifespan = FRandom.Generic.RangeFloat(GibMinLifespan, GibMaxLifespan);
			// Lifespan is set before the component check, so prefabs without FIsoGib still fade
			// out.
			gibObject.FadeLifespan(lifespan, GibFadeTime, 0, GibScaleOut);
			FIsoGib gib = gibObject.GetComponent<FIsoGib>();
			if(gib == null)
			{
				continue;
			}

			//Calculate a random direction
			float c = FRandom.Generic.RangeFloat(Mathf.Cos(MaxLaunchAngle * Mathf.Deg2Rad), Mathf.Cos(MinLaunchAngle * Mathf.Deg2Rad));
			float phi = FRandom.Generic.RangeFloat(0, 2 * Mathf.PI);
			float s = Mathf.Sqrt(1 - c * c);
			Vector3 direction = new Vector3(s * Mathf.Cos(phi), c, s * Mathf.Sin(phi));
			Vector3 velocity = FRandom.Generic.RangeFloat(MinLaunchSpeed, MaxLaunchSpeed) * direction;
			gib.SetVelocity(velocity);
		}
	}
}
