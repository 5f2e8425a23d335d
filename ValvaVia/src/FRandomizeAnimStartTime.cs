/*
 * In Start, sets every enabled legacy Animation state, and the Animator's current layer-0 state,
 * to a random normalized time in 0..1.
 */
using UnityEngine;

public class FRandomizeAnimStartTime : MonoBehaviour
{
    public void Start()
    {
        Animation aAnim = GetComponent<Animation>();

        if (aAnim != null)
        {
            foreach (AnimationState aState in aAnim)
            {
                if (aState.enabled)
                {
                    aState.normalizedTime = FRandom.Generic.RangeFloat(0.0f, 1.0f);
                }
            }
        }

        Animator aAnimator = GetComponent<Animator>();

        if (aAnimator != null)
        {
            var aState = aAnimator.GetCurrentAnimatorStateInfo(0);

            // Replaying the same state hash with a new normalized time keeps the clip but shifts
            // its phase.
            aAnimator.Play(aState.fullPathHash, 0, FRandom.Generic.RangeFloat(0.0f, 1.0f));
        }
    }
}
