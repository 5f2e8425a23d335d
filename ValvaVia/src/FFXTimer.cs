/*
 * Switches the object's particle systems and trails between playing and stopped for as long as the
 * component runs. Each phase lasts a random time taken from its own min/max range. Start picks the
 * first phase from StartState. Update counts mTimeLeft down and flips the phase once the count
 * reaches zero or below. Activate and Deactivate each set the length of the phase they begin, so a
 * flip always starts with a fresh duration.
 */
using UnityEngine;

public class FFXTimer : MonoBehaviour
{
    public enum StartStates
    {
        Active,
        Inactive,
        Random
    }

    public StartStates StartState;
    public float MinSecondsBetweenActivations = 1.0f;
    public float MaxSecondsBetweenActivations = 2.0f;
    public float MinSecondsActive = 1.0f;
    public float MaxSecondsActive = 2.0f;

    protected bool mIsActive;
    protected float mTimeLeft;

    private void Start()
    {
        bool startActive = false;
        switch (StartState)
        {
            case StartStates.Active:
                startActive = true;
                break;
            case StartStates.Inactive:
                startActive = false;
                break;
            case StartStates.Random:
                startActive = FRandom.Generic.RandBool();
                break;
        }

        if (!startActive)
        {
            Deactivate();
        }
        else
        {
            Activate();
        }
    }

    private void Update()
    {
        // One long frame can push mTimeLeft below zero. That overshoot is thrown away because the
        // next phase assigns mTimeLeft outright.
        mTimeLeft -= Time.deltaTime;
        if (mTimeLeft > 0.0f)
        {
            return;
        }

        if (mIsActive)
        {
            Deactivate();
        }
        else
        {
            Activate();
        }
    }

    public void Deactivate()
    {
        gameObject.StopParticleSystemsAndTrailsRecursive();
        mIsActive = false;
        // The stopped phase uses the between-activation range; with 1 and 2, the effect stays off
        // for between one and two seconds.
        mTimeLeft = FRandom.Generic.RangeFloat(MinSecondsBetweenActivations, MaxSecondsBetweenActivations);
    }

    public void Activate()
    {
        gameObject.PlayParticleSystemsAndTrailsRecursive();
        mIsActive = true;
        mTimeLeft = FRandom.Generic.RangeFloat(MinSecondsActive, MaxSecondsActive);
    }
}
