/*
 * Finds the first MeshCollider in the object or its children on Awake. Every frame, it clears and
 * reassigns that collider's shared mesh, which makes Unity rebuild the collider from the mesh's
 * current data.
 */
using UnityEngine;

public class FSelectionHack : MonoBehaviour
{
    protected MeshCollider mMeshCollider;
    
    public void Awake()
    {
        if(gameObject.GetComponentsInChildren<MeshCollider>().Length >= 1)
            mMeshCollider = gameObject.GetComponentsInChildren<MeshCollider>()[0];
    }

    public void OnDrawGizmosSelected()
    {
    }

    public void Update()
    {
        if(mMeshCollider != null)
        {
            Mesh t = mMeshCollider.sharedMesh;
            mMeshCollider.sharedMesh = null;
            mMeshCollider.sharedMesh = t;
        }
    }
}
