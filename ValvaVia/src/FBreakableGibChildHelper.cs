/*
 * Forwards a child part's collisions to its FBreakableGib, so a hit on any part can break the
 * whole object.
 */
using UnityEngine;

public class FBreakableGibChildHelper : MonoBehaviour
{
    public void SetParent(FBreakableGib parent)
    {
        mParent = parent;
    }

    public void OnCollisionEnter(Collision collision)
    {
        mParent.OnCollisionEnter(collision);
    }

    protected FBreakableGib mParent;
}
