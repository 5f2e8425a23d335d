/*
 * Blinks the object it is attached to, fades it out and then destroys it, all in one coroutine
 * started from Start. After a delay scaled by game speed, it switches the hierarchy to an alpha
 * shader and toggles alpha and lights between 0 and 1 every BlinkInterval for BlinkTime. It then
 * fades both down over FadeOutTime and destroys the object.
 */
using System.Collections;
using UnityEngine;

public class FBlinkPowerup : MonoBehaviour
{
    public float BlinkDelay = 2;
    public float BlinkTime = 0.5f;
    public float BlinkInterval = 0.05f;
    public float FadeOutTime = 0.5f;

    public enum BlinkState
    {
        Delay,
        Blink,
        Done,
    }

    protected bool mTurnOn;
    protected float mTimeSinceLastSwap;

    void Start()
    {
        StartCoroutine(Process());
    }

    protected IEnumerator Process()
    {
        // WaitForSeconds knows nothing of GameSpeed, so the delay is divided by it; a delay of 2
        // at speed 2 waits 1 second.
        yield return new WaitForSeconds(BlinkDelay / FGlobalsBackFromMainGameHack.GameSpeed);

        gameObject.SetAlphaShaderRecursive();

        float timeLeft = BlinkTime;
        while (timeLeft > FMath.Epsilon)
        {
            if (FGlobalsBackFromMainGameHack.Paused)
            {
                yield return null;
            }

            timeLeft -= Time.deltaTime * FGlobalsBackFromMainGameHack.GameSpeed;
            if (timeLeft < 0)
            {
                timeLeft = 0;
            }

            // mTimeSinceLastSwap starts at 0, so the first frame toggles at once and hides the
            // object, because mTurnOn starts false. BlinkTime 0.5 with interval 0.05 gives roughly
            // ten toggles.
            mTimeSinceLastSwap -= Time.deltaTime * FGlobalsBackFromMainGameHack.GameSpeed;
            if (mTimeSinceLastSwap < 0)
            {
                float alphaTest = mTurnOn ? 1.0f : 0.0f;

                mTurnOn = !mTurnOn;
                gameObject.SetAlphaRecursive(alphaTest, true, true);
                gameObject.FadeLightRecursive(alphaTest);

                mTimeSinceLastSwap = BlinkInterval;
            }

            if (timeLeft > FMath.Epsilon)
            {
                yield return null;
            }
        }

        if (FadeOutTime > FMath.Epsilon)
        {
            float fadeTimeLeft = FadeOutTime;
            while (fadeTimeLeft > FMath.Epsilon)
            {
                if (FGlobalsBackFromMainGameHack.Paused)
                {
                    yield return null;
                }

                fadeTimeLeft -= Time.deltaTime * FGlobalsBackFromMainGameHack.GameSpeed;

                // Alpha falls linearly; for example, 0.25 left of a 0.5 fade gives 0.5.
                float alpha = Mathf.Clamp01(fadeTimeLeft / FadeOutTime);
                gameObject.SetAlphaRecursive(alpha, false, false);
                gameObject.FadeLightRecursive(alpha);

                if (fadeTimeLeft > FMath.Epsilon)
                {
                    yield return null;
                }
            }
        }

        // Setting alpha to zero here also covers a FadeOutTime of zero, where the fade loop is
        // skipped.
        gameObject.SetAlphaRecursive(0.0f, false, false);
        gameObject.FadeLightRecursive(0.0f);
        GameObject.Destroy(gameObject);
    }
}
