/*
 * Runs a coroutine from Start that waits FadeDelay in game time and calls PrefadeAction. It then
 * fades alpha, lights and optionally scale over FadeTime, scaled by game speed, and waits Linger.
 * Finally it hands the object to CompletionAction or destroys it.
 */
using UnityEngine;
using System;
using System.Collections;

public class FFadeLifespanGame : MonoBehaviour
{
    public enum FadeState
    {
        Delay,
        Fade,
        Done
    }

    public float FadeDelay = 2f;
    public float FadeTime = 0.5f;
    public float Linger = 0f;
    public bool ScaleOut = false;
    public string Name;

    public Action PrefadeAction { get; set; }
    public Action<GameObject> CompletionAction { get; set; }

    private void Start()
    {
        StartCoroutine(Process());
    }

    protected IEnumerator Process()
    {
        FInstantFadeHelpers.HandleInstantFades(gameObject);

        yield return new FGameUtil.WaitForSecondsGame(FadeDelay);

        if (PrefadeAction != null) {
            PrefadeAction();
        }

        gameObject.SetAlphaShaderRecursive();

        gameObject.StopParticleSystemsAndTrailsRecursive(FadeTime + Linger);
        gameObject.StopLightAnimationsRecursive();

        float timeLeft = FadeTime;

        while (timeLeft > FMath.Epsilon) {
            // With no world the coroutine just ends, and neither completion path runs.
            if (FApp.World == null) {
                yield break;
            }
            if (FApp.World.Paused) {
                yield return null;
            }

            float oldTimeLeft = timeLeft;
            timeLeft -= Time.deltaTime * FApp.World.GameSpeed;
            if (timeLeft < 0f) {
                timeLeft = 0f;
            }

            // For example, FadeTime 0.5 and timeLeft 0.25 give alpha 0.5.
            float alpha = timeLeft / FadeTime;

            gameObject.SetAlphaRecursive(alpha, false, true);
            // Lights and scale are multiplied each frame by the step ratio, so the product tracks
            // timeLeft / FadeTime. For example, 0.5→0.4→0.2 gives 0.8 × 0.5 = 0.4.
            gameObject.FadeLightRecursive(timeLeft / oldTimeLeft);
            if (ScaleOut) {
                gameObject.transform.localScale *= (timeLeft / oldTimeLeft);
                // The epsilon keeps the scale from reaching exactly zero.
                gameObject.transform.localScale += FUtil.Vec3Epsilon;
            }

            yield return null;
        }

        gameObject.SetAlphaRecursive(0f, false, false);
        if (ScaleOut) {
            gameObject.transform.localScale = FUtil.Vec3Epsilon;
        }
        gameObject.FadeLightRecursive(0f);
        yield return new FGameUtil.WaitForSecondsGame(Linger);

        // A callback receives the GameObject and only this component is removed. Otherwise the
        // whole GameObject is destroyed.
        if (CompletionAction != null) {
            CompletionAction(gameObject);
            Destroy(this);
        }
        else {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

}
