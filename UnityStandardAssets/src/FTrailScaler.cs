/*
 * Keeps a trail's start and end widths proportional to the object's world x scale. It remembers
 * the widths found at Awake and rescales them whenever that scale changes. The helper adds one
 * scaler to each object it visits that has a TrailRenderer and lacks one.
 */
using UnityEngine;

public class FTrailScaler : MonoBehaviour {
    protected float mInitialStartWidth;
    protected float mInitialEndWidth;

    protected float mLastScale = 1f;

    public void Awake() {
        TrailRenderer trail = GetComponent<TrailRenderer>();
        if (trail == null) {
            // Without a trail the component removes itself, since UpdateForScale reads the trail
            // without a null check.
            GameObject.Destroy(this);
            return;
        }

        mInitialStartWidth = trail.startWidth;
        mInitialEndWidth = trail.endWidth;

        UpdateForScale(transform.lossyScale.x);
    }

    public void LateUpdate() {
        float scale = transform.lossyScale.x;
        // Only x of lossyScale is tracked: a start width of 0.5 at scale 2 becomes 1.0.
        if(scale != mLastScale) {
            UpdateForScale(scale);   
        }
    }

    protected void UpdateForScale(float scale) {
        TrailRenderer trail = GetComponent<TrailRenderer>();
        trail.startWidth = mInitialStartWidth * scale;
        trail.endWidth = mInitialEndWidth * scale;
        mLastScale = scale;
    }
}

public static class FTrailScalerHelper {
    public static void AddTrailScalerRecursive(this GameObject obj) {
        obj.ApplyFunctionRecursive((GameObject gameObj) => {
            if (gameObj.GetComponent<TrailRenderer>() == null) {
                return;
            }
            
            if (gameObj.GetComponent<FTrailScaler>() != null) {
                return;
            }

            gameObj.AddComponent<FTrailScaler>();
        });
    }
}
