/*
 * Holds the parameters for one gib spawn; Spawn turns them into a live object. It clones the
 * prefab at Position, applies any optional tint colors, launches the clone with an explosion force
 * if it has a Rigidbody, and registers it with FDebrisTracker.
 */
using UnityEngine;

public class FGibSpawnEntry
{
    public GameObject Prefab;
    public Vector3 Position;
    public Vector3 ExplosionCenter;
    public float ExplosionForce;
    public float ExplosionRadius;
    public float ForceUpwardsOffset;
    public float AddTime;
    public Color? XForm1;
    public Color? XForm2;

    public FGibSpawnEntry(GameObject prefab, Vector3 position, Vector3 explosionCenter, float explosionForce, float explosionRadius, float forceUpwardsOffset, float addTime, Color? xform1, Color? xform2)
    {
        Prefab = prefab;
        Position = position;
        ExplosionCenter = explosionCenter;
        ExplosionForce =  explosionForce;
        ExplosionRadius = explosionRadius;
        ForceUpwardsOffset = forceUpwardsOffset;
        AddTime = addTime;
        XForm1 = xform1;
        XForm2 = xform2;
    }

    public void Spawn()
    {
        GameObject go = Prefab.Clone();
        // If the clone fails, nothing is spawned or tracked.
        if (go == null)
        {
            return;
        }

        go.transform.position = Position;

        if (XForm1.HasValue)
        {
            go.SetMaterialColorRecursive("_Xform1", XForm1.Value);
        }

        if (XForm2.HasValue)
        {
            go.SetMaterialColorRecursive("_Xform2", XForm2.Value);
        }

        if (go.GetComponent<Rigidbody>() != null)
        {
            // Kinematic bodies ignore forces, so the flag must be cleared before the explosion
            // force is applied.
            go.GetComponent<Rigidbody>().isKinematic = false;
            go.GetComponent<Rigidbody>().AddExplosionForce(ExplosionForce, ExplosionCenter, ExplosionRadius, ForceUpwardsOffset);
        }

        // Every spawned gib is tracked as debris, with or without a Rigidbody.
        FDebrisTracker.AddItem(go);
    }
}
