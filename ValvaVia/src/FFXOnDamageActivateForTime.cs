/*
 * Plays the object's particle systems and trails when a damage event passes the base filters, then
 * stops them after a randomly chosen number of seconds. A hit that lands while the effect is
 * playing draws a new duration without restarting playback.
 */
using UnityEngine;

public class FFXOnDamageActivateForTime : FFXOnDamage
{
    public float MinSecondsActive = 1.0f;
    public float MaxSecondsActive = 2.0f;

    protected float mTimeLeft;
    protected bool mIsActive;

    public override void Start()
    {
        base.Start();
        // Forces the effects off at startup, so nothing shows until the first qualifying hit.
        Deactivate();
    }

    public override void DoDamageEffect()
    {
        Activate();
    }

    public void Update()
    {
        if (!mIsActive)
        {
            return;
        }

        mTimeLeft -= Time.deltaTime;
        if (mTimeLeft <= 0)
        {
            Deactivate();
        }
    }

    public void Deactivate()
    {
        gameObject.StopParticleSystemsAndTrailsRecursive();
        mIsActive = false;
    }

    public void Activate()
    {
        // Playback is started only on the change from inactive to active, so repeated hits do not
        // restart running particles.
        if (!mIsActive)
        {
            gameObject.PlayParticleSystemsAndTrailsRecursive();
        }

        mIsActive = true;
        mTimeLeft = FRandom.Generic.RangeFloat(MinSecondsActive, MaxSecondsActive);
    }
}
