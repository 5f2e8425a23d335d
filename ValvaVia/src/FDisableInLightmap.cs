/*
 * Removes itself in play mode, so its hidden values are only available outside play.
 */
using UnityEngine;

public class FDisableInLightmap : MonoBehaviour {

    [HideInInspector]
    public float Intensity;

    [HideInInspector]
    public LightShadows Shadows;

    private void Awake() {
        if (Application.isPlaying) {
            Destroy(this);
        }
    }

}
