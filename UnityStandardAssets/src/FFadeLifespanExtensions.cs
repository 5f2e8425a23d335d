/*
 * Adds and sets up the fade component in one call. Its Start runs later, so every setting is in
 * place before the delay begins.
 */
using UnityEngine;
using System;

public static class FFadeLifespanExtensions {
	public static void FadeLifespan(this GameObject obj, float fadeDelay = 2.0f, float fadeTime = 0.25f, float linger = 0.0f, bool scaleOut = true, Action prefadeAction = null, Action<GameObject> completionAction = null)
    {
        var fl = obj.AddComponent<FFadeLifespan>();
		fl.FadeDelay = fadeDelay;
		fl.FadeTime = fadeTime;
		fl.Linger = linger;
		fl.ScaleOut = scaleOut;
		fl.PrefadeAction = prefadeAction;
		fl.CompletionAction = completionAction;
	}
}
