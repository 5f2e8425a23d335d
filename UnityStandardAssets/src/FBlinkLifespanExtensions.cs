/*
 * Attaches a blink component and sets its fields in one call. Unity runs the component's Start
 * later, not inside AddComponent, so every field assigned here is in place before the coroutine
 * reads it.
 */
using UnityEngine;

public static class FBlinkLifespanExtensions
{
    /// <summary>
    /// The blinkTime default here is 0.25, while the component's own field default is 0.5. Callers
    /// of this helper therefore get the shorter blink unless they pass one.
    /// </summary>
    public static void BlinkLifespan(this GameObject obj,
                                  float blinkDelay = 2f,
                                  float blinkTime = 0.25f,
                                  float linger = 0f,
                                  float blinkInterval = 0.05f,
                                  bool scaleOut = true,
                                  System.Action preblinkAction = null,
                                  System.Action<GameObject> completionAction = null)
    {
        FBlinkLifespan bl = obj.AddComponent<FBlinkLifespan>();
        bl.BlinkDelay = blinkDelay;
        bl.BlinkTime = blinkTime;
        bl.Linger = linger;
        bl.BlinkInterval = blinkInterval;
        bl.ScaleOut = scaleOut;
        bl.PreblinkAction = preblinkAction;
        bl.CompletionAction = completionAction;
    }

    public static void BlinkPowerup(this GameObject obj,
                                  float blinkDelay = 2f,
                                  float blinkTime = 0.25f,
                                  float blinkInterval = 0.05f,
                                  float fadeOutTime = 0.5f)
    {
        // Sets only the four timing fields shown; this component is separate from FBlinkLifespan.
        FBlinkPowerup bl = obj.AddComponent<FBlinkPowerup>();
        bl.BlinkDelay = blinkDelay;
        bl.BlinkTime = blinkTime;
        bl.BlinkInterval = blinkInterval;
        bl.FadeOutTime = fadeOutTime;
    }
}
