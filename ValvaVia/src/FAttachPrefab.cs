using UnityEngine;

/// <summary>
/// So that we don't have to write game logic for every particle emitter
/// or decal - instead we can just adjust values in the inspector,
/// leveraging the GOM
/// </summary>
public class FAttachPrefab : MonoBehaviour
{
    public GameObject Prefab;

    // Use this for initialization
    public void Awake()
    {
        if (Prefab != null)
        {
            GameObject clone = Prefab.Clone(transform.position, transform.rotation);
            clone.transform.parent = gameObject.transform;
        }
    }
}
