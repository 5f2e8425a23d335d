/*
 * Keeps the two latest object samples and their difference, to spot Unity objects created between
 * samples. CreateSample rotates the current sample into previous and refills the freed object.
 * DiffSamples compares the two, and UpdateAutoObjectDiff repeats both on an interval set in
 * configuration.
 */
using UnityEngine;

public class FUnityObjectTracker
{
    protected FUnityObjectSample mCurrentSample = new FUnityObjectSample();
    protected FUnityObjectSample mPreviousSample = new FUnityObjectSample();
    protected FUnityObjectSample mDiff = new FUnityObjectSample();
    protected float mTimeUntilNextAutoDiff = 0.0f;
    protected int mSampleCount = 0;

    public string CurrentSampleString
    {
        get { return mCurrentSample.ToString(); }
    }

    public string PreviouSampleString
    {
        get { return mPreviousSample.ToString(); }
    }

    public string DiffSampleString
    {
        get { return mDiff.ToString(); }
    }

    public void CreateSample(string comment = null, bool sampleAnimClip = true, bool sampleGameObject = true,
        bool sampleMaterial = true, bool sampleMesh = true,
        bool sampleParticleSystem = true,
        bool sampleShader = true, bool sampleTexture2D = true, bool sampleTransform = true)
    {
        // After the swap, the old previous object is reused as the new current. Sample replaces
        // all of its arrays, so nothing stale remains.
        FCoreUtil.Swap(ref mCurrentSample, ref mPreviousSample);

        mSampleCount++;
        FUnityObjectSample.StringBuilder.Length = 0;
        // Builds a description such as "Sample #3 - AutoSample". The count keeps running across
        // ClearSamples.
        FUnityObjectSample.StringBuilder.AppendFormat("Sample #{0}", mSampleCount);
        if (!string.IsNullOrEmpty(comment))
        {
            FUnityObjectSample.StringBuilder.AppendFormat(" - {0}", comment);
        }

        // ToString copies the text before Sample stores it, so later reuse of the shared builder
        // does not change the stored description.
        mCurrentSample.Sample(FUnityObjectSample.StringBuilder.ToString(), true, true, true, true, true, true, true, true);
    }

    public void DiffSamples()
    {
        mDiff = FUnityObjectSample.CreateDiff(mCurrentSample, mPreviousSample);
    }

    public void ClearSamples()
    {
        mCurrentSample = new FUnityObjectSample();
        mPreviousSample = new FUnityObjectSample();
        mDiff = new FUnityObjectSample();
    }

    /// <summary>
    /// An interval below 1 second disables this. The countdown starts at 0, so the first enabled
    /// call samples at once, and each sample resets it to the full interval, dropping any
    /// overshoot. It samples and diffs through the app-wide tracker, not necessarily this instance.
    /// </summary>
    public void UpdateAutoObjectDiff(float simDeltaTime)
    {
        if (FConfig.AutoObjectDiffInterval >= 1.0f)
        {
            mTimeUntilNextAutoDiff -= simDeltaTime;
            if (mTimeUntilNextAutoDiff <= 0.0f)
            {
                FApp.UnityObjectTracker.CreateSample("AutoSample", true, true, true, true, true, true, true, true);
                FApp.UnityObjectTracker.DiffSamples();
                mTimeUntilNextAutoDiff = FConfig.AutoObjectDiffInterval;
            }
        }
    }
}
