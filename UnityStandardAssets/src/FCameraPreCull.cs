using UnityEngine;


/// <summary>
/// Put on a camera so both offsets and beam billboards match that camera before culling.
/// </summary>
public class FCameraPreCull : MonoBehaviour
{
    public void OnPreCull()
    {
        // apply camera offset to world object
        FAttachPositionOnly.ApplyCameraOffsets(GetComponent<Camera>());
        FBeamRenderer.BillboardInstances(GetComponent<Camera>());
    }
}
