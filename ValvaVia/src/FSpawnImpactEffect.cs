/*
 * Counts Delay seconds of frame time, then spawns the named impact effect at this transform's
 * position and rotation.
 */
using UnityEngine;

public class FSpawnImpactEffect : MonoBehaviour
{
    public float Delay = 0;
    public string ImpactEffect;

    protected float mElapsed = 0;

	public void Update ()
    {
        mElapsed += Time.deltaTime;
        if (mElapsed < Delay)
            return;

		FImpactEffectManager.GetImpactEffect(this.ImpactEffect).SpawnAtPosition(transform.position, transform.rotation);
        // Removes only this component, not the GameObject, so the effect spawns once.
        Destroy(this);
	}
}
