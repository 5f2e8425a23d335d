/*
 * Produces camera shake from a set of decaying noise entries. Update has each entry add its offset
 * to a fresh per-frame sum and drops entries that report they are done. OnPreCull then shifts the
 * camera by that sum, and a coroutine shifts it back at the end of the frame. StartShake scales a
 * new shake by how near its source is to the screen centre and ignores sources that fade to
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class FCameraShakeEntry
{
    // return true to still be active
    // return false to remove
    public abstract bool Update(Camera camera, float deltaTime, ref Vector3 position);
}

public class FCameraShakeEntryPerlin : FCameraShakeEntry
{
    protected float mDuration = 0.0f;
    protected float mMagnitude = 0.0f;
    protected float mElapsedTime = 0.0f;
    protected float mFrequency = 1.0f;

    /// <summary>
    /// Each entry gets its own random seed, so shakes started together do not move in step.
    /// </summary>
    protected float mSeed = FRandom.Generic.RangeFloat(0, 1);

    public FCameraShakeEntryPerlin(float duration, float frequency, float magnitude)
    {
        mDuration = duration;
        mFrequency = frequency;
        mMagnitude = magnitude;
    }

    public override bool Update(Camera camera, float deltaTime, ref Vector3 position)
    {
        mElapsedTime += deltaTime;
        if (mElapsedTime > mDuration)
        {
            return false;
        }

        // Strength falls linearly to zero: with a duration of 1 and 0.25 elapsed, magTime is 0.75.
        float magTime = Mathf.Clamp((mDuration - mElapsedTime) / mDuration, 0, 1);
        float mag = mMagnitude * magTime;

        // I don't think this implementation of perlin noise is actually between where I'd like.
        float x = ((Mathf.PerlinNoise(mElapsedTime * mFrequency, mSeed) * 2.0f) - 1.0f) * mag;
        // The x and y offsets sample the noise with swapped arguments, giving two different curves
        // from one seed; each is mapped from 0..1 to -1..1 and scaled.
        float y = ((Mathf.PerlinNoise(mSeed, mElapsedTime * mFrequency) * 2.0f) - 1.0f) * mag;

        position += camera.transform.right * x;
        position += camera.transform.up * y;

        return true;
    }
}

public class FCameraShake : MonoBehaviour
{
    protected Camera mCamera;

    protected Vector3 mOffset = Vector3.zero;

    protected HashSet<FCameraShakeEntry> mEntries = new HashSet<FCameraShakeEntry>();

    protected List<FCameraShakeEntry> mEntriesToRemove = new List<FCameraShakeEntry>();

    public void Start()
    {
        mCamera = this.GetComponent<Camera>();
    }

    public void Update()
    {
        // Reset every frame so offsets from earlier frames do not accumulate.
        mOffset = Vector3.zero;

        float dt = Time.deltaTime;
        foreach (FCameraShakeEntry entry in mEntries)
        {
            if (!entry.Update(mCamera, dt, ref mOffset))
            {
                // Removal is deferred because the set cannot be changed while it is being
                // enumerated.
                mEntriesToRemove.Add(entry);
            }
        }

        foreach (FCameraShakeEntry entry in mEntriesToRemove)
        {
            mEntries.Remove(entry);
        }
        mEntriesToRemove.Clear();
    }

    public void StartShake(Vector3 position, float duration, float frequency, float magnitude, bool useFade)
    {
        float fade;
        if(useFade)
        {
            float pan;
            ComputeScreenSpaceFadePan(position, out fade, out pan);
        }
        else
        {
            fade = 1.0f;
        }

        if (fade < FMath.Epsilon) // if not in view, don't care
        {
            return;
        }

        FCameraShakeEntry entry = new FCameraShakeEntryPerlin(duration, frequency, fade * magnitude);
        mEntries.Add(entry);
    }

    public void OnPreCull()
    {
        Camera daCam = this.GetComponent<Camera>();
        if (daCam == null)
        {
            return;
        }
        StartCoroutine(DoOffset(daCam));
    }

    public IEnumerator DoOffset(Camera camera)
    {
        // The offset applies only to this frame's rendering; after WaitForEndOfFrame it is
        // subtracted again.
        camera.transform.position += mOffset;
        yield return new WaitForEndOfFrame();
        camera.transform.position -= mOffset;
    }

    protected void ComputeScreenSpaceFadePan(Vector3 pos, out float fade, out float pan)
    {
        fade = 1.0f;
        pan = 0.0f;

        Vector3 vp = FUtil.WorldToCenteredViewportPoint(mCamera, pos);
        float x = vp.x;
        float y = vp.y;
        float maxMag = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
        float fadeStartRange = 1.25f;
        float fadeEndRange = 2f - fadeStartRange;

        // fadeEndRange is 0.75, so fade is 1 up to a larger-axis magnitude of 0.5, 0.5 at 0.875,
        // and 0 from 1.25 on.
        fade = Mathf.Clamp((1.25f - maxMag) / fadeEndRange, 0.0f, 1.0f);

        pan = x * 0.75f;
    }
}
