/*
 * Makes the GameObject it is attached to vanish on a timer. A coroutine started from Start waits,
 * runs an optional pre-blink callback, then toggles alpha and light fade on and off while
 * optionally shrinking the object. At the end it either hands the object to a completion callback
 * and removes only this component, or destroys the whole object. All waits and countdowns are
 * scaled by the global game speed.
 */
using System;
using System.Collections;
using UnityEngine;


public class FBlinkLifespan : MonoBehaviour
{
    public float BlinkDelay = 2f;
    public float BlinkTime = 0.5f;
    public float Linger = 0f;
    public float BlinkInterval = 0.05f;
    public bool ScaleOut = true;

    public System.Action PreblinkAction { get; set; }
    public System.Action<GameObject> CompletionAction { get; set; }

    /// <summary>
    /// Next visibility for the blink toggle. It starts false, and mTimeSinceLastSwap starts at 0,
    /// so the first loop frame immediately sets alpha to 0.
    /// </summary>
    protected bool mTurnOn = false;
    protected float mTimeSinceLastSwap;

    public enum BlinkState
    {
        Delay,
        Blink,
        Done
    };

	// Use this for initialization
	void Start()
    {
        StartCoroutine(Process());
	}

    protected IEnumerator Process()
    {
        // Dividing by game speed shortens the wait when the game runs faster: BlinkDelay 2 at
        // speed 2 waits 1 second.
        yield return new WaitForSeconds (BlinkDelay / FGlobalsBackFromMainGameHack.GameSpeed);
        if (PreblinkAction != null)
        {
            PreblinkAction();
        }

        // I want to make sure everything fades correctly
        gameObject.SetAlphaShaderRecursive();
        // Emitters get the whole blink plus linger duration to wind down.
        gameObject.StopParticleSystemsAndTrailsRecursive(BlinkTime + Linger);
        gameObject.StopLightAnimationsRecursive();

        float timeLeft = BlinkTime;
        while (timeLeft > FMath.Epsilon)
        {
            if (FGlobalsBackFromMainGameHack.Paused)
            {
                yield return null;
            }

            float prevTimeLeft = timeLeft;
            timeLeft -= Time.deltaTime * FGlobalsBackFromMainGameHack.GameSpeed;
            if (timeLeft < 0f)
            {
                timeLeft = 0f;
            }

            mTimeSinceLastSwap -= Time.deltaTime * FGlobalsBackFromMainGameHack.GameSpeed;
            if (mTimeSinceLastSwap < 0f)
            {
                float nextVal = (mTurnOn) ? 1f : 0f;
                mTurnOn = !mTurnOn;
                gameObject.SetAlphaRecursive(nextVal);
                gameObject.FadeLightRecursive(nextVal);

                mTimeSinceLastSwap = BlinkInterval;
            }

            if (ScaleOut)
            {
                // Scaling by remaining over previous time gives a linear shrink: with BlinkTime
                // 0.5 and a frame consuming 0.1, scale is multiplied by 0.4/0.5 = 0.8.
                // prevTimeLeft always exceeds Epsilon here, so the division is safe. The added
                // epsilon keeps the scale from reaching exactly zero.
                Vector3 curScale = gameObject.transform.localScale * timeLeft / prevTimeLeft;
                curScale += FUtil.Vec3Epsilon;
                gameObject.transform.localScale = curScale;
            }

            // On the last step there is no extra frame, so the final hide happens in the same
            // frame.
            if (timeLeft > FMath.Epsilon)
            {
                yield return null;
            }
        }

        // Just set everything to fully alpha.
        gameObject.SetAlphaRecursive(0f, false, false);
        if (ScaleOut)
        {
            gameObject.transform.localScale = FUtil.Vec3Epsilon;
        }
        gameObject.FadeLightRecursive(0f);


        if (Linger > FMath.Epsilon)
        {
            yield return new WaitForSeconds(Linger / FGlobalsBackFromMainGameHack.GameSpeed);
        }


        // With a callback the object survives and only this component goes away; without one the
        // whole object is destroyed.
        if (CompletionAction != null)
        {
            CompletionAction (gameObject);
            Destroy (this);
        }
        else
        {
            Destroy (gameObject);
        }
    }
}
