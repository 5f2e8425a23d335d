/*
 * Fades the host object out once, then removes it. Start launches a coroutine that waits FadeDelay
 * and runs PrefadeAction. Each frame it then lowers timeLeft by game-scaled delta time and uses it
 * to set the alpha, the lights and, optionally, the scale. After a further Linger wait, it hands
 * the object to CompletionAction and destroys only this component. With no callback, it destroys
 * the whole object.
 */
using UnityEngine;
using System.Collections;
using System;

public class FFadeLifespan : MonoBehaviour {
	public float FadeDelay = 2;
	public float FadeTime = 0.5f;
	public float Linger = 0.0f;
	public bool ScaleOut;
	
	public Action PrefadeAction { get; set; }
	public Action<GameObject> CompletionAction { get; set; }
	
	public enum FadeState {
		Delay = 0,
		Fade = 1,
		Done = 2,
	}
	
	void Start() {
		StartCoroutine(Process());
	}
	
	protected IEnumerator Process() {
		FInstantFadeHelpers.HandleInstantFades(this.gameObject);
		// With GameSpeed 2, the default 2 s delay waits 1 real second.
		yield return new WaitForSeconds(FadeDelay / FGlobalsBackFromMainGameHack.GameSpeed);
		
		if(PrefadeAction != null) {
			PrefadeAction();
		}
		this.gameObject.SetAlphaShaderRecursive();
		gameObject.StopParticleSystemsAndTrailsRecursive(FadeTime + Linger);
		gameObject.StopLightAnimationsRecursive();
		
		var timeLeft = FadeTime;
		while(timeLeft > FMath.Epsilon) {
			if(FGlobalsBackFromMainGameHack.Paused) {
				yield return null;
			}
			
			var lastTimeLeft = timeLeft;
			timeLeft -= Time.deltaTime * FGlobalsBackFromMainGameHack.GameSpeed;
			if(timeLeft < 0) {
				timeLeft = 0;
			}
			
			var alpha = timeLeft / FadeTime;
			this.gameObject.SetAlphaRecursive(alpha, false, true);
			this.gameObject.FadeLightRecursive((float)timeLeft / lastTimeLeft);
			if(ScaleOut) {
				// The per-frame ratios compound, so the scale follows timeLeft/FadeTime. With
				// FadeTime 0.5, steps 0.5→0.4→0.3 multiply by 0.8 then 0.75, giving 0.6.
				var scale = this.gameObject.transform.localScale * timeLeft / lastTimeLeft;
				scale += FUtil.Vec3Epsilon;
				this.gameObject.transform.localScale = scale;
			}
			
			yield return null;
		}
		
		this.gameObject.SetAlphaRecursive(0, false, false);
		if(ScaleOut) {
			this.gameObject.transform.localScale = FUtil.Vec3Epsilon;
		}
		this.gameObject.FadeLightRecursive(0);
		
		yield return new WaitForSeconds(Linger / FGlobalsBackFromMainGameHack.GameSpeed);
		
		if(CompletionAction != null) {
			CompletionAction(this.gameObject);
			Destroy(this);	// must destroy or teleport breaks
		} else {
			Destroy(this.gameObject);
		}
	}
}
