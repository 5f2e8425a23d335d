/*
 * Update counts Duration down and, while it is positive, hides the sprite for the first half of
 * every 0.4 s cycle. StartFlash restarts the cycle.
 */
using UnityEngine;

/**
 * Flashes the sprite renderer back and forth as fast as possible for the duration.
 */
public class FHitFlash : MonoBehaviour {

    public float Duration;

    protected float mInternalTimer = 0;


    protected void Update()
    {
        if(Duration > 0)
        {
            Duration -= Time.deltaTime;
            mInternalTimer += Time.deltaTime;
            // Example: at mInternalTimer 0.5, 0.5 % 0.4 = 0.1 < 0.2, so the sprite is hidden. At
            // 0.7 the result is 0.3, so it is shown.
            if(mInternalTimer % 0.4f < 0.2f)
            {
                GetComponent<SpriteRenderer>().enabled = false;
            }
            else
            {
                GetComponent<SpriteRenderer>().enabled = true;
            }
        }
        else
        {
            // Re-enabling the renderer every frame once Duration runs out means the sprite ends up
            // visible, whichever phase the cycle stopped in.
            GetComponent<SpriteRenderer>().enabled = true;
        }

    }



    public void StartFlash(float duration)
    {
        mInternalTimer = 0;
        Duration = duration;
    }


}
