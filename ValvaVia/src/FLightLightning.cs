/*
 * Simulates lightning with the Light on the same GameObject, alternating between a dark wait and a
 * strike. Awake and OnDisable call StopStrike, which switches the light off and schedules the next
 * strike a random wait ahead. When Update reaches mNextStateTransitionTime, it flips state.
 * BeginStrike aims the light randomly, builds an intensity curve of several flashes and sets the
 * strike's end time; while striking, Update samples that curve each frame.
 */
using System;
using UnityEngine;
using TorneVik;

public class FLightLightning : MonoBehaviour
{
    // Members
    protected Light mLightToControl;

    [Range(0, 20.0f)]
    public float MaxIntensity = 8.0f;
    public float MinTimeBetweenStrikes = 1.0f;
    public float MaxTimeBetweenStrikes = 3.0f;
    public float MinLightRotationX = 20.0f;
    public float MaxLightRotationX = 40.0f;
    public float MinLightRotationY = 0.0f;
    public float MaxLightRotationY = 360.0f;

    protected bool mIsStriking = false;
    protected float mNextStateTransitionTime = 0.0f;
    protected AnimationCurve mIntensityCurve = null;


    public void Awake()
    {
        mLightToControl = GetComponent<Light>();
        StopStrike();
    }


    public void Update()
    {
        if (mLightToControl == null) {
            return;
        }

        if (Time.time >= mNextStateTransitionTime)
        {
            if (mIsStriking)
            {
                StopStrike();
            }
            else
            {
                BeginStrike();
            }
        }
        
        if (mIsStriking)
        {
            // timeSinceStart is set up so that reaching mNextStateTransitionTime lines up with the
            // time of the curve's last key.
            float totalTime = mIntensityCurve.keys[mIntensityCurve.keys.Length - 1].time;
            float timeLeft = mNextStateTransitionTime - Time.time;
            float timeSinceStart = totalTime - timeLeft;
            mLightToControl.intensity = mIntensityCurve.Evaluate(timeSinceStart);            
        }
    }

    
    protected void StopStrike()
    {
        mIsStriking = false;
        mLightToControl.intensity = 0.0f;
        mLightToControl.enabled = false;
        GetNextStrikeTime();
    }


    protected void BeginStrike()
    {
        mIsStriking = true;
        mLightToControl.enabled = true;
        Vector3 newRotation = mLightToControl.transform.eulerAngles;
        newRotation.x = FRandom.Generic.RangeFloat(MinLightRotationX, MaxLightRotationX);
        newRotation.y = FRandom.Generic.RangeFloat(MinLightRotationY, MaxLightRotationY);
        mLightToControl.transform.eulerAngles = newRotation;

        // Each step writes three keys: one at the current level and one at MaxIntensity at the
        // same time, giving an instant jump, then a decay key later. Between steps the level holds
        // for up to 0.1 s. The last step decays to zero over 0.2 to 0.3 s; earlier steps decay to
        // a random level up to half MaxIntensity.
        int numSteps = FRandom.Generic.RangeInt(2, 4);
        // The loop never writes the first and last entries, so they keep default Keyframe values.
        Keyframe[] keyFrames = new Keyframe[2 + 3 * numSteps];
        float time = 0.1f;
        float intensity = 0.0f;
        for (int i = 0; i < numSteps; i++)
        {
            keyFrames[i*3+1] = new Keyframe(time, intensity);
            keyFrames[i*3+2] = new Keyframe(time, MaxIntensity);
            if (i == numSteps - 1)
            {
                time += FRandom.Generic.RangeFloat(0.2f, 0.3f);
            }
            else
            {
                time += FRandom.Generic.RangeFloat(0.05f, 0.15f);
            }
            if (i == numSteps-1)
            {
                intensity = 0.0f;
            }
            else
            {
                intensity = FRandom.Generic.RangeFloat(0, 0.5f * MaxIntensity);
            }
            keyFrames[i*3+3] = new Keyframe(time, intensity);
            time += FRandom.Generic.RangeFloat(0.0f, 0.1f);
        }
        if (FApp.SoundManager != null)
        {
            // Thunder plays on roughly one strike in ten, and only when a SoundManager exists.
            if (FRandom.Generic.RangeFloat(0f, 1f) < 0.1f) {
                FApp.SoundManager.PlaySoundSet("Thunderclap");
            }
        }
        mIntensityCurve = new AnimationCurve(keyFrames);
        // The strike lasts until the final decay key plus the trailing gap from the last loop
        // pass.
        mNextStateTransitionTime = Time.time + time;
    }


    protected void GetNextStrikeTime()
    {
        float waitingTime = FRandom.Generic.RangeFloat(MinTimeBetweenStrikes, MaxTimeBetweenStrikes);
        mNextStateTransitionTime = Time.time + waitingTime;
    }
    

    public void OnDisable()
    {
        StopStrike();
    }

}
