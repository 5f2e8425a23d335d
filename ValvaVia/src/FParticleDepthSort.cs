using UnityEngine;

/// <summary>
/// Sets particle sorting order from world position, shifted vertically by DepthSortYOffset, every
/// frame.
/// </summary>
public class FParticleDepthSort : MonoBehaviour
{
    public float DepthSortYOffset;
    protected ParticleSystemRenderer mRenderer;

    /// <summary>
    /// OnSpawn - called when this thing enters the game world
    /// </summary>
    public void Start()
    {
        mRenderer = GetComponent<ParticleSystemRenderer>();

        if (mRenderer == null)
        {
            // Sort still runs after this and performs the same null check and return.
            Destroy(this);
        }

        Sort();
    }

    /// <summary>
    /// Update each tick
    /// </summary>
    public void Update()
    {
        Sort();
    }

    protected void Sort()
    {
        if (mRenderer == null)
        {
            Destroy(this);
            return;
        }

        var pos = transform.position;

        // A positive offset sorts the particles as if they stood higher.
        pos.y += DepthSortYOffset;

        mRenderer.sortingOrder = FWorld.SortingOrderForPos(pos);
    }
}
