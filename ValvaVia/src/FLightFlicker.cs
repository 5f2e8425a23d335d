/*
 * Makes a Light flicker by drifting its intensity and range toward random targets, each over a
 * random time. Update runs two independent countdowns. When one drops below zero, it picks a new
 * target and duration and turns them into a per-second rate. On later frames it adds rate times
 * deltaTime until that countdown runs out again. ExecuteInEditMode lets the flicker run in the
 * editor as well.
 */
using System;
using UnityEngine;
using TorneVik;

[ExecuteInEditMode]
public class FLightFlicker : MonoBehaviour {

    // Members
    public Light LightToControl;

    [Range(0, 20.0f)]
    public float MinIntensity = 0.0f;
    [Range(0, 20.0f)]
    public float MaxIntensity = 2.0f;
    [Range(0.01f, 1.0f)]
    public float MinIntensityTime = 0.05f;
    [Range(0.01f, 1.0f)]
    public float MaxIntensityTime = 0.3f;

    [Range(0, 50.0f)]
    public float MinRange = 0.0f;
    [Range(0, 50.0f)]
    public float MaxRange = 2.0f;
    [Range(0.01f, 1.0f)]
    public float MinRangeTime = 0.05f;
    [Range(0.01f, 1.0f)]
    public float MaxRangeTime = 0.3f;

    /// <summary>
    /// These start at zero, so the first Update with a positive deltaTime picks targets at once.
    /// </summary>
    protected float TimeTilIntensityChange = 0;
    protected float IntensityChangeRate = 0;
    protected float TimeTilRangeChange = 0;
    protected float RangeChangeRate = 0;


    public void Update()
    {
        if (LightToControl == null)
        {
            return;
        }

        TimeTilIntensityChange -= Time.deltaTime;
        if (TimeTilIntensityChange < 0)
        {
            float newIntensity = FRandom.Generic.RangeFloat(MinIntensity, MaxIntensity);
            TimeTilIntensityChange = FRandom.Generic.RangeFloat(MinIntensityTime, MaxIntensityTime);
            // Example: intensity 1, target 2 and duration 0.2 s give a rate of 5 per second. No
            // change is applied on the frame the target is chosen.
            IntensityChangeRate = (newIntensity - LightToControl.intensity) / TimeTilIntensityChange;
        }
        else
        {
            LightToControl.intensity += IntensityChangeRate * Time.deltaTime;
        }

        TimeTilRangeChange -= Time.deltaTime;
        if (TimeTilRangeChange < 0)
        {
            float newRange = FRandom.Generic.RangeFloat(MinRange, MaxRange);
            TimeTilRangeChange = FRandom.Generic.RangeFloat(MinRangeTime, MaxRangeTime);
            RangeChangeRate = (newRange - LightToControl.range) / TimeTilRangeChange;
        }
        else
        {
            LightToControl.range += RangeChangeRate * Time.deltaTime;
        }
    }
}
