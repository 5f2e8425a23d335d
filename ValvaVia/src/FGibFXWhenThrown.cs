/*
 * Keeps a list of effect objects switched off until Thrown is called. Thrown switches them on and
 * can spawn a clone of SpawnPrefab, parented under this object and placed at the renderer's bounds
 * center, or at the local origin when there is no Renderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class FGibFXWhenThrown : MonoBehaviour
{
    public List<GameObject> FXObjects;
    public GameObject SpawnPrefab;

    [Tooltip("Set this to prevent part from actually being thrown off, like for smoke fx on a building.")]
    public bool PartStaysInPlace;

    public void Awake()
    {
        // Hiding the effects in Awake keeps them from showing before the part is thrown.
        SetFXActive(false);
    }

    public void Thrown()
    {
        SetFXActive(true);
        
        if (SpawnPrefab != null)
        {
            var go = SpawnPrefab.Clone();
            go.transform.parent = transform;

            Renderer renderer = GetComponent<Renderer>();
            if (renderer != null)
            {
                // Set after parenting, this is a world position, the visual center of the mesh
                // rather than the pivot.
                go.transform.position = renderer.bounds.center;
            }
            else
            {
                go.transform.localPosition = Vector3.zero;
            }
        }
    }

    protected void SetFXActive(bool active)
    {
        if (FXObjects != null)
        {
            for (int i = 0; i < FXObjects.Count; ++i)
            {
                FXObjects[i].SetActive(active);
            }
        }
    }
}
