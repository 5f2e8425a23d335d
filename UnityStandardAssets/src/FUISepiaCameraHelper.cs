/*
 * Applies a sepia tint per camera. The base helper sets the global shader float _SEPIA_GLOBAL to
 * SepiaFactor before its camera renders and back to 0 afterward, so other cameras draw untinted,
 * and it fires ActionOnDestroy when destroyed. The world-camera variant registers with Futile on
 * Start and unregisters on destroy. Instead of the global float, it drives an FSepiaImageEffect on
 * the same object.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

public class FUISepiaCameraHelper : MonoBehaviour {
    [Range(0.0f, 1.0f)]
    public float SepiaFactor;

    public event Action ActionOnDestroy;

    // Delayed until after Awake, but before Update
    public virtual void Start() {
    }

    public virtual void OnPreRender() {
        Shader.SetGlobalFloat("_SEPIA_GLOBAL", SepiaFactor);
    }

    public virtual void OnPostRender() {
        Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
    }

    public virtual void OnDestroy() {
        if(ActionOnDestroy != null) {
            ActionOnDestroy();
        }
    }
}

[RequireComponent(typeof(FSepiaImageEffect))]
public class FUISepiaWorldCameraHelper : FUISepiaCameraHelper {
    public override void Start() {
        base.Start();

        Futile.AddSepiaCameraHelper(this);
    }
    
    public override void OnPreRender() {
        FSepiaImageEffect imageEffect = gameObject.GetComponent<FSepiaImageEffect>();
        if(imageEffect == null) {
            return;
        }

        // Factors below 0.01 count as off: the effect is disabled and its factor zeroed.
        if(SepiaFactor < 0.01f) {
            imageEffect.enabled = false;
            imageEffect.SepiaFactor = 0.0f;
            return;
        }

        // The enable happens in a coroutine at the end of the frame, while the factor below is set
        // at once.
        if(!imageEffect.enabled) {
          
            // add a Coroutine that enables the imageEffect at the end of the frame
            ExecuteAtEndOfFrame(delegate() {
                imageEffect.enabled = true;
            });
        }

        imageEffect.SepiaFactor = SepiaFactor;
    }

    // Do not need because of the OnPreRender() toggling
    public override void OnPostRender() {
        
    }

    public override void OnDestroy() {
        base.OnDestroy();
        
        Futile.RemoveSepiaCameraHelper(this);
    }

    public void ExecuteAtEndOfFrame(Action function) {
        StartCoroutine(DoExecuteAtEndOfFrame(function));
    }

    public IEnumerator DoExecuteAtEndOfFrame(Action function) {
        // The action runs only after this frame's WaitForEndOfFrame point is reached.
        yield return new WaitForEndOfFrame();

        function();
    }
}
