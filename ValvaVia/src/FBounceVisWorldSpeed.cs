/*
 * Bobs this object's local Y along a looping height curve. The time advances at the world's game
 * speed and does not advance while the world is paused. Reset supplies a default 0→1→0 curve and
 * neutral scales. Start can pick a random phase so that several copies do not move in step.
 */
using UnityEngine;

public class FBounceVisWorldSpeed : MonoBehaviour
{
    public float TimeScale = 1f;

    public float HeightScale = 1f;

    public float HeightOffset;

    public AnimationCurve HeightAnimCurve;

    public bool RandomizeStartTime;

    protected float mCurrentTime;

    public void Reset()
    {
        HeightAnimCurve = new AnimationCurve(new Keyframe[]
        {
            new Keyframe(0f, 0f),
            new Keyframe(0.5f, 1f),
            new Keyframe(1f, 0f)
        });
        HeightAnimCurve.preWrapMode = WrapMode.Loop;
        HeightAnimCurve.postWrapMode = WrapMode.Loop;

        TimeScale = 1f;
        HeightScale = 1f;
        HeightOffset = 0f;

        RandomizeStartTime = false;
    }

    public void Start()
    {
        if(RandomizeStartTime && HeightAnimCurve != null && HeightAnimCurve.length > 0)
        {
            // The random phase lies between 0 and the last key's time.
            mCurrentTime = FRandom.Generic.RangeFloat(0f, HeightAnimCurve.keys[HeightAnimCurve.length - 1].time);
        }
    }

    public void Update()
    {
        if(HeightAnimCurve == null || HeightAnimCurve.length < 1)
        {
            return;
        }
        
        // TimeScale and GameSpeed multiply together. Without a world, only TimeScale applies.
        float deltaTime = Time.deltaTime * TimeScale;
        if(FApp.World != null)
        {
            if(FApp.World.Paused)
            {
                return;
            }

            deltaTime *= FApp.World.GameSpeed;
        }

        mCurrentTime += deltaTime;

        float maxKeyTime = HeightAnimCurve.keys[HeightAnimCurve.length - 1].time;
        // Wraps the time into the curve's length. With a last key at 1, a time of 1.3 becomes 0.3.
        mCurrentTime %= maxKeyTime;

        Vector3 lp = transform.localPosition;
        // Only Y is overwritten, and it is overwritten every frame. With scale 1, offset 0.5 and
        // curve value 1, y is 1.5.
        lp.y = (HeightScale * HeightAnimCurve.Evaluate(mCurrentTime)) + HeightOffset;
        transform.localPosition = lp;
    }
}
