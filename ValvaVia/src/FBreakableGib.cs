/*
 * Breakable object whose child parts are held to its rigidbody by FixedJoints until a hard enough
 * collision breaks it. Awake ensures the rigidbody exists, joins each child to it and gives each
 * child a helper that forwards the child's collisions here. Break destroys the joints so the
 * children move on their own, then spawns gibs and an impact effect, and can also destroy this
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

public class FBreakableGib : MonoBehaviour 
{
    public float SpeedThreshold = 2.0f;

    public List<GameObject> ChildParts = new List<GameObject>();

    public FGibInfo GibInfo;

    public bool DisappearOnHit;

    public string ImpactEffectOnBreak;

    protected GameObject mSource = null;
    protected bool mBroken = false;

    public void Awake()
    {
        // The joints below need a body to connect to, so one is created if absent.
        Rigidbody parentRB = FUtil.GetOrCreateComponent<Rigidbody>(gameObject);
        for(int Child = 0; Child < ChildParts.Count; ++Child)
        {
            GameObject childGO = ChildParts[Child];
            if(childGO == null)
            {
                continue;
            }

            FixedJoint childJoint = FUtil.GetOrCreateComponent<FixedJoint>(childGO);
            childJoint.connectedBody = parentRB;

            FBreakableGibChildHelper childHelper = FUtil.GetOrCreateComponent<FBreakableGibChildHelper>(childGO);
            childHelper.SetParent(this);
        }
    }

    public void SetSource(GameObject source)
    {
        mSource = source;
    }

    public void Break()
    {
        // Setting mBroken stops later collisions from breaking the object again. Break itself does
        // not check the flag.
        mBroken = true;

        for(int Child = 0; Child < ChildParts.Count; ++Child)
        {
            GameObject childGO = ChildParts[Child];
            if(childGO == null)
            {
                continue;
            }

            Destroy(FUtil.GetOrCreateComponent<FixedJoint>(childGO));
        }
        
        // GibInfo is used without a null check, so it must be assigned.
        GibInfo.SpawnGibs(gameObject);

        FImpactEffect breakEffect = FImpactEffectManager.GetImpactEffect(ImpactEffectOnBreak);
        if(breakEffect != null)
        {
            breakEffect.SpawnAtPosition(transform.position, transform.rotation);
        }

        if(DisappearOnHit)
        {
            Destroy(gameObject);
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        if(mBroken)
        {
            return;
        }

        // Hits slower than SpeedThreshold are ignored. With the default of 2, a relative speed of
        // 1.5 does nothing and 2.0 breaks the object.
        if(collision.relativeVelocity.magnitude < SpeedThreshold)
        {
            return;
        }

        // Skips collisions with objects that HasAncestor reports as under mSource, which SetSource
        // assigns.
        if(collision.gameObject.HasAncestor(mSource))
        {
            return;
        }

        Break();
    }

    private void OnDrawGizmosSelected()
    {
        if(GibInfo != null && GibInfo.HasGibs)
        {
            GibInfo.DrawSpawnGizmo(gameObject);
        }
    }
}
