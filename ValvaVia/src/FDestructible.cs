/*
 * Breaks a scene object apart. When it takes damage it releases attached physics parts, may swap
 * itself for a replacement prefab, throws gibs and raises OnDestruct. Destruct acts once per
 * instance, and a spawned replacement is marked destructed through Replace, so it only releases
 * its PartsOnReplace. Explosions (unless told to skip), trigger hits and hard ragdoll collisions
 * go through Destruct. Explosions also break off breakable parts that lie on the side facing the
 * blast. Parts stay kinematic from Awake until they are released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FDestructible : MonoBehaviour {

    [Tooltip("ReplacementPrefab is swapped in for this prefab on taking any damage")]
    public GameObject ReplacementPrefab; // swapped in for this object on destruction
    
    [Tooltip("Parts that are immmediately released when taking any damage")]
    public List<GameObject> PartsOnDestruct = new List<GameObject>(); // released immediately
    [Tooltip("Parts that will be released when this object is swapped in as a ReplacementPrefab for something else.")]
    public List<GameObject> PartsOnReplace = new List<GameObject>(); // released when used as a replacement
    [Tooltip("Parts that can be broken off gradually on damage.")]
    public List<GameObject> BreakableParts = new List<GameObject>(); // can be broken off individually over time

    /// <summary>
    /// A set for quick lookups against overlap results; it is filled in Awake and shrinks as parts
    /// break off.
    /// </summary>
    protected HashSet<GameObject> mBreakableParts = new HashSet<GameObject>();

    [Tooltip("Gibs thrown on first taking damage.")]
    public FGibInfo GibInfoDestruct; // gibs that throw when the object destructs
    [Tooltip("Gibs thrown when taking additional hits, optionally only when no parts can be broken off.")]
    public FGibInfo GibInfoHit; // gibs that throw when the object only hits

    [Tooltip("Determines whether GibInfoHit gibs are always used or only if there are no parts to break off.")]
    public bool HitGibsOnlyWhenNoBreakables = true;

    /// <summary>
    /// Set by Destruct or Replace. Once it is true, Destruct returns null at once and ragdoll
    /// collisions are ignored.
    /// </summary>
    protected bool mDestructed;

    public event Action<GameObject> OnDestruct;

    /// <summary>
    /// Kinematic parts stay fixed with their parent until released. BreakableParts is nulled after
    /// the copy, so later code has to use mBreakableParts.
    /// </summary>
    public void Awake() {
        SetPartsKinematic(PartsOnDestruct, true);
        SetPartsKinematic(PartsOnReplace, true);
        SetPartsKinematic(BreakableParts, true);

        for (int i = 0; i < BreakableParts.Count; ++i) {
            mBreakableParts.Add(BreakableParts[i]);
        }

        BreakableParts = null;
    }

    protected void SetPartsKinematic(List<GameObject> parts, bool kinematic) {
        for (int i = 0; i < parts.Count; ++i) {
            SetPartKinematic(parts[i], kinematic);
        }
    }

    /// <summary>
    /// Sets the flag on each object the recursive helper visits, skipping objects without a
    /// Rigidbody.
    /// </summary>
    protected void SetPartKinematic(GameObject go, bool kinematic) {
        go.ApplyFunctionRecursive((obj) => {
            if (obj == null) return;
            Rigidbody body = obj.GetComponent<Rigidbody>();
            if (body == null) return;
            body.isKinematic = kinematic;
        });
    }

    protected void ReleaseParts(List<GameObject> parts) {
        for (int i = 0; i < parts.Count; ++i) {
            ReleasePart(parts[i]);
        }
    }

    /// <summary>
    /// Calls Thrown on a part's FGibFXWhenThrown when it has one. A part marked PartStaysInPlace is
    /// left attached and kinematic.
    /// </summary>
    protected void ReleasePart(GameObject go) {
        if (go == null) return;

        FGibFXWhenThrown gibFx = go.GetComponent<FGibFXWhenThrown>();
        bool releasePart = true;

        if (gibFx != null) {
            gibFx.Thrown();
            if (gibFx.PartStaysInPlace) {
                releasePart = false;
            }
        }

        if (releasePart) {
            SetPartKinematic(go, false);
            // Unparenting lets the part move freely instead of following this transform.
            go.transform.parent = null;

            FBreakableGib gib = go.GetComponent<FBreakableGib>();
            if (gib != null) gib.SetSource(this.gameObject);

            // A fade is added only when the part lacks one, so a fade already configured on the
            // part is kept.
            if (go.GetComponent<FFadeLifespanGame>() == null) {
                FFadeLifespanGame fade = go.AddComponent<FFadeLifespanGame>();
                fade.FadeDelay = 6f;
                fade.FadeTime = 0.5f;
                fade.Linger = 2f;
                fade.ScaleOut = true;
            }
        }
    }

    /// <summary>
    /// Called on a freshly cloned replacement. Setting mDestructed stops it from running Destruct
    /// again.
    /// </summary>
    public void Replace() {
        ReleaseParts(PartsOnReplace);

        mDestructed = true;
    }

    public void NearbyExplosion(Vector3 explosionCenter, float radius, float force, bool skipDestruct = false) {
        if (!skipDestruct) {
            FDestructible newobj = Destruct();
            if (newobj != null) {
                // The replacement is already marked destructed, so with skip set only its
                // breakable parts and hit gibs are handled.
                newobj.NearbyExplosion(explosionCenter, radius, force, true);
            }
        }

        int numBrokenParts = 0;

        if (mBreakableParts.Count > 0) {
            Collider[] overlaps = Physics.OverlapSphere(explosionCenter, radius);
            foreach (Collider col in overlaps) {
                GameObject obj = col.gameObject;
                if (mBreakableParts.Contains(obj)) {
                    Vector3 partCenter;

                    Rigidbody body = obj.GetComponent<Rigidbody>();
                    if (body != null) {
                        partCenter = body.worldCenterOfMass;
                    } else {
                        partCenter = obj.transform.position;
                    }

                    // The plane passes through this object with its normal pointing at the blast.
                    // For an object at the origin and a blast at (5,0,0), a part centred at
                    // (1,0,0) breaks off and one at (-1,0,0) stays.
                    Vector3 normal = explosionCenter - this.transform.position;
                    normal.Normalize();

                    Plane plane = new Plane(normal, this.transform.position);
                    if (plane.SameSide(partCenter, explosionCenter)) {
                        mBreakableParts.Remove(obj);
                        ReleasePart(obj);

                        ++numBrokenParts;
                    }
                }
            }
        }

        // With the flag set, hit gibs spawn only when this blast broke no parts.
        if (!HitGibsOnlyWhenNoBreakables || numBrokenParts <= 0) {
            this.GibInfoHit.SpawnGibs(gameObject);
        }
    }

    /// <summary>
    /// Returns the replacement's FDestructible, or null when already destructed, when no
    /// replacement is set, or when the replacement has no such component.
    /// </summary>
    public FDestructible Destruct(List<Rigidbody> rigidbodyResults = null) {
        if (mDestructed) return null;

        mDestructed = true;

        ReleaseParts(PartsOnDestruct);

        FDestructible destructible = null;
        if (ReplacementPrefab != null) {
            // The replacement takes this object's position, rotation and local scale.
            GameObject obj = ReplacementPrefab.Clone(this.transform.position);
            obj.transform.rotation = this.transform.rotation;
            obj.transform.localScale = this.transform.localScale;

            destructible = obj.GetComponent<FDestructible>();
            if (destructible != null) {
                destructible.Replace();
            }

            if (rigidbodyResults != null) {
                // Fills the caller's list with the replacement's rigidbodies so it can push them,
                // as OnCollisionEnter does.
                obj.GetComponentsInChildren<Rigidbody>(rigidbodyResults);
            }

            // Unity defers Destroy until the end of the frame, so the gib spawning and event below
            // can still use this gameObject.
            Destroy(this.gameObject);
        }

        GibInfoDestruct.SpawnGibs(gameObject);

        if (OnDestruct != null) {
            OnDestruct(this.gameObject);
        }

        return destructible;
    }

    void OnDrawGizmos() {
        if (GibInfoDestruct != null && GibInfoDestruct.HasGibs) {
            GibInfoDestruct.DrawSpawnGizmo(this.gameObject);
        }
    }

    /// <summary>
    /// After destructing, pushes every non-kinematic rigidbody within 2.5 units of go, which
    /// includes parts that were just released.
    /// </summary>
    public void TriggerEntered(GameObject go, Vector3 velocity) {
        Destruct();

        Collider[] overlaps = Physics.OverlapSphere(go.transform.position, 2.5f);
        for (int i = 0; i < overlaps.Length; ++i) {
            Collider col = overlaps[i];
            Rigidbody body = col.gameObject.GetComponent<Rigidbody>();
            if (body != null && !body.isKinematic) {
                body.AddExplosionForce(1000f, go.transform.position, 5f, 0.5f);
            }
        }
    }

    public void OnCollisionEnter(Collision collision) {
        if (mDestructed) return;

        // test whether the collision is with a ragdoll
        if (collision.collider.gameObject.GetComponentInParents<FRagdollHelper>() == null) return;

        // make sure that the things hit have rigidbodies
        if (collision.collider.gameObject.GetComponentInParents<Rigidbody>() == null) return;

        float mag = collision.impulse.magnitude;
        // Impacts under 15 are ignored.
        if (mag < 15f) return;

        // Negates the impulse and caps its size at 20. A magnitude of 40 scales by 0.5 to 20,
        // while 16 is kept at 16.
        Vector3 impulse = -(Mathf.Min(20f, mag) / mag) * collision.impulse;

        List<Rigidbody> rigidbodyResults = new List<Rigidbody>();
        Destruct(rigidbodyResults);

        foreach (Rigidbody body in rigidbodyResults) {
            if (body != null) {
                // The list stays empty when there is no replacement prefab, so in that case no
                // force is applied.
                body.AddForceAtPosition(impulse, collision.transform.position, ForceMode.Impulse);
            }

        }
    }

}
