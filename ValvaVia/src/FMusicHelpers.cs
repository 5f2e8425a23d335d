/*
 * Keeps looping sounds running while anything needs them, and runs one switchable looping track
 * with optional layered intensity tracks. ExistSoundEntry counts references: the first AddRef
 * starts its sound set with a 0.25 s fade-in, and the release that brings the count to zero or
 * below fades the sound out and drops it. PositionalExistSoundEntry also records each position it
 * was given and starts the sound at the first of them. LoopingSoundCategory fades out the current
 * track before starting another, and keeps one IntensityLevel per intensity layer of the sound
 * set. SetIntensity later fades those layers in or out. Volumes are always multiplied by the sound
 * set's MaxVolume, and the ExistSoundEntry types also multiply by the manager's effect and master
 * volumes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExistSoundEntry
{
    /// <summary>
    /// Reads the sound set's MaxVolume once, here, and every later start or volume change for this
    /// entry reuses that cached value.
    /// </summary>
    public ExistSoundEntry(string soundSetName)
    {
        mSoundSetName = soundSetName;
        FSoundSet soundSet = FApp.SoundManager.GetSoundSet(mSoundSetName);
        mSoundSetVolume = soundSet.PlaybackInfo.MaxVolume;
    }

    public void AddRef()
    {
        // Only a null helper starts playback, so nested references share one sound. If
        // PlaySoundSet returns null, the count still goes up and the helper stays null, so the
        // next AddRef tries again. The fade target is the product of four volumes: with effect
        // 0.8, master 0.5, MaxVolume 1 and mVolume 1 it is 0.4, reached after 0.25 s.
        if(mCurrentAudioHelper == null)
        {
            // Only start audio if this is our first reference
            mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet(mSoundSetName, 0f, 1f, true, false);
            if(mCurrentAudioHelper != null)
            {
                mCurrentAudioHelper.FadeIn(0.25f, FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume * mSoundSetVolume * mVolume, 0f, true);
            }
        }

        mRefCount++;
    }

    /// <summary>
    /// Only the release that brings the count to zero or below stops the sound. It fades out over
    /// 0.25 s and the helper is cleared, so the next AddRef starts a fresh sound instead of reusing
    /// the fading one.
    /// </summary>
    public void ReleaseRef()
    {
        mRefCount--;

        if(mRefCount > 0)
        {
            return;
        }
        
        if (mRefCount <= 0)
        {
            // Stop if we are done
            if (mCurrentAudioHelper == null)
            {
                return;
            }
            
            mCurrentAudioHelper.FadeOut(0.25f, true, true);
            mCurrentAudioHelper = null;
        }
    }

    /// <summary>
    /// The stored volume is also used for the fade-in target the next time the sound starts, not
    /// only for the sound that is playing now.
    /// </summary>
    public void SetVolume(float volume)
    {
        mVolume = volume;
        VolumeChange();
    }

    /// <summary>
    /// Reapplies the full product of volumes without a fade. Calling it again after the manager's
    /// effect or master volume changes makes a running sound follow the new setting. It does
    /// nothing while no sound is playing.
    /// </summary>
    public void VolumeChange()
    {
        if (mCurrentAudioHelper != null)
        {
            mCurrentAudioHelper.SetVolume(mVolume * mSoundSetVolume * FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume);
        }
    }
    
    /// <summary>
    /// Number of AddRef calls minus ReleaseRef calls. The helper is non-null only while a started
    /// sound has not yet been released.
    /// </summary>
    protected int mRefCount = 0;
    protected string mSoundSetName;
    protected FAudioHelper mCurrentAudioHelper;
    protected float mSoundSetVolume = 1f;
    protected float mVolume = 1f;
}

public class PositionalExistSoundEntry : ExistSoundEntry
{
    /// <summary>
    /// One entry per AddRefAtPos call, in call order. Duplicates are kept, so two references at the
    /// same point need two releases.
    /// </summary>
    public List<Vector3> Positions = new List<Vector3>();

    public PositionalExistSoundEntry(string soundSetName) : base(soundSetName) { }
    /// <summary>
    /// The sound is placed only at the position passed when it starts. Later positions are recorded
    /// and counted but do not move it.
    /// </summary>
    public void AddRefAtPos(Vector3 pos)
    {
        if (mCurrentAudioHelper == null)
        {
            // Only start audio if this is our first reference
            mCurrentAudioHelper = FApp.SoundManager.PlaySoundSetAtPoint(mSoundSetName, pos, 0f, 1f, true, false);
            if (mCurrentAudioHelper != null)
            {
                // Gives the helper a link back to this entry before the fade-in starts.
                mCurrentAudioHelper.mPositionalExist = this;
                mCurrentAudioHelper.FadeIn(0.25f, FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume * mSoundSetVolume * mVolume, 0f, true);
            }
        }

        Positions.Add(pos);

        mRefCount++;
    }

    /// <summary>
    /// Removes only the first stored position that is epsilon-equal to pos, and releases one
    /// reference for it. If no position matches, neither the list nor the count changes.
    /// </summary>
    public void ReleaseRefAtPos(Vector3 pos)
    {
        for (int i = 0; i < Positions.Count; i++)
        {
            if (FUtil.EpsilonEqual(Positions[i], pos))
            {
                Positions.RemoveAt(i);
                ReleaseRef();
                break;
            }
        }
    }
}

public class LoopingSoundCategory
{
    /// <summary>
    /// Asking for the track that is already playing does nothing, even if the volume or fade
    /// settings differ. Otherwise the old track and its layers fade out first. If the new sound set
    /// is not found, the method returns with nothing playing.
    /// </summary>
    public void Play(string soundsetName, float volume, float fadeOutTime, float fadeInTime, bool fadeIfNotCrossFading, float fadeInStartDelay)
    {
        // Dont restart anything if we are already playing the track we want to play
        if (soundsetName == mCurrentSoundSetName)
        {
            return;
        }

        // If we are currently playing something, stop it
        // track if we need to fade in based on fadeouts
        bool hasFadedOut = FadeOut(fadeOutTime);

        FSoundSet soundset = FApp.SoundManager.GetSoundSet(soundsetName);
        if (soundset == null)
        {
            return;
        }
        // MaxVolume scales every volume this category sets until the next track starts.
        mSoundSetVolume = soundset.PlaybackInfo.MaxVolume;

        mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet(soundsetName, volume, 1f, true, false);

        if (mCurrentAudioHelper == null)
        {
            return;
        }

        bool fadingIn = false;

        // Play quietly, then fade in.  This is our preferred method and ensures that the looper is actually playing.
        if (hasFadedOut || fadeIfNotCrossFading)
        {
            fadingIn = true;
            mCurrentAudioHelper.FadeIn(fadeInTime, volume * mSoundSetVolume, fadeInStartDelay, true);
        }
        else
        {
            mCurrentAudioHelper.SetVolume(volume * mSoundSetVolume);
        }

        mCurrentSoundSetName = soundsetName;

        // Intensity goes back to 1 and the largest level key becomes the ceiling, never less than
        // 1. For keys 1, 2 and 4, mMaxIntensity ends at 4. The layers are started inactive, and
        // none of them, not even level 1, is faded in until SetIntensity or ChangeIntensity is
        // called.
        mCurrentIntensity = 1;
        mMaxIntensity = 1;
        mIntensityLevels.Clear();

        // For layered / dynamic music, check if we have any intensity levels
        if (!FConfig.DisableMusicIntensityLevels)
        {
            foreach (var kvp in soundset.Intensities)
            {
                IntensityLevel level = new IntensityLevel();
                level.Play(soundset, kvp.Key, volume * mSoundSetVolume, fadingIn ? fadeInStartDelay : 0f);
                mIntensityLevels.Add(level);
                if (kvp.Key > mMaxIntensity)
                {
                    mMaxIntensity = kvp.Key;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when a track was playing and has been faded out. Play uses that result to
    /// decide whether to fade the next track in. Layers are faded with release, so their helpers
    /// are dropped, and the intensity range goes back to 1..1.
    /// </summary>
    public bool FadeOut(float fadeOutTime)
    {
        if (mCurrentAudioHelper == null)
        {
            return false;
        }

        mCurrentAudioHelper.FadeOut(fadeOutTime, true, true);
        mCurrentAudioHelper = null;
        mCurrentSoundSetName = null;

        if (mIntensityLevels == null)
        {
            return false;
        }

        for (int i = 0; i < mIntensityLevels.Count; ++i)
        {
            if (mIntensityLevels[i] != null)
            {
                mIntensityLevels[i].FadeOut(fadeOutTime, true);
            }
        }

        mIntensityLevels.Clear();
        mCurrentIntensity = 1;
        mMaxIntensity = 1;

        return true;
    }

    public bool IsPlaying()
    {
        if (mCurrentAudioHelper == null)
        {
            return false;
        }

        // Reads the Unity AudioSource on the helper's GameObject, so a track that has stopped on
        // its own reports false even though the helper is still held.
        return mCurrentAudioHelper.GetComponent<AudioSource>().isPlaying;
    }

    /// <summary>
    /// The base track applies the new volume at once. Inactive layers only store it and use it on
    /// their next fade-in.
    /// </summary>
    public void SetVolume(float volume)
    {
        if (mCurrentAudioHelper != null)
        {
            mCurrentAudioHelper.SetVolume(mSoundSetVolume * volume);
        }

        for (int i = 0; i < mIntensityLevels.Count; ++i)
        {
            mIntensityLevels[i].SetVolume(mSoundSetVolume * volume);
        }
    }

    /// <summary>
    /// Clamps to the range 1..mMaxIntensity, so with a maximum of 3 a request of 5 becomes 3 and a
    /// request of 0 becomes 1. Every layer whose Level is between 1 and the intensity is turned on,
    /// and every other layer is turned off. With layers 1, 2 and 3 and intensity 2, layers 1 and 2
    /// fade in over 4 s and layer 3 fades out. Layers are not released when they fade out, so they
    /// can come back.
    /// </summary>
    public void SetIntensity(int intensity)
    {
        if (intensity < 1)
        {
            intensity = 1;
        }
      
        if (intensity > mMaxIntensity)
        {
            intensity = mMaxIntensity;
        }

        mCurrentIntensity = intensity;

        // Update each intensity level
        for (int i = 0; i < mIntensityLevels.Count; ++i)
        {
            IntensityLevel level = mIntensityLevels[i];

            // A layer whose Play failed keeps Level -1, so it always falls into the off branch.
            if (level.Level > 0 && level.Level <= intensity)
            {
                // If this intensity should be on and is not currently playing, turn it on
                if (!level.Active)
                {
                    level.FadeIn(4f);
                }
            }
            else
            {
                // Otherwise, if it should not be on and it is, turn it off!
                if (level.Active)
                {
                    level.FadeOut(4f, false);
                }
            }
        }

    }

    /// <summary>
    /// Moves the intensity relative to its current value. Clamping happens in SetIntensity, so
    /// repeated increases stop at the highest level.
    /// </summary>
    public void ChangeIntensity(int delta)
    {
        SetIntensity(mCurrentIntensity + delta);
    }

    /// <summary>
    /// Builds a multi-line report. indention is the starting prefix, and indent is added once for
    /// each level of nesting.
    /// </summary>
    public string GetDebugInfo(string indention, string indent)
    {
        if (!IsPlaying())
        {
            return indention + "Nothing Playing";
        }

        string outstr = indention + "Currently Playing " + mCurrentSoundSetName + "\n";
        outstr += indention + indent + "Base\n";
        outstr += indention + indent + indent + mCurrentAudioHelper.GetDebugInfo();

        if (mIntensityLevels.Count > 0)
        {
            outstr += ("\n" + indention + indent + "Intensity: " + mCurrentIntensity + "/" + mMaxIntensity);
            for (int i = 0; i < mIntensityLevels.Count; ++i)
            {
                outstr += ("\n" + mIntensityLevels[i].GetDebugInfo(indention + indent + indent, indent));
            }
        }

        return outstr;
    }

    public int CurrentIntensity { get { return mCurrentIntensity; } }

    protected float mSoundSetVolume = 1f;

    protected List<IntensityLevel> mIntensityLevels = new List<IntensityLevel>();
    protected int mCurrentIntensity = 1;
    protected int mMaxIntensity = 1;

    protected FAudioHelper mCurrentAudioHelper;
    protected string mCurrentSoundSetName;

    public class IntensityLevel
    {
        /// <summary>
        /// Fields are reset before the null check, so a failed call leaves the layer at Level -1,
        /// inactive, with no helper. A successful call starts the layer but leaves it inactive.
        /// With a positive offset, the helper gets a 0.01 s fade-in to volume 0, delayed by
        /// timeStartOffset, the same delay the base track's fade-in uses in Play.
        /// </summary>
        public void Play(FSoundSet soundSet, int lvl, float volumeScalar, float timeStartOffset)
        {
            mLevel = -1;
            mVolumeScalar = 0f;
            mActive = false;

            if (soundSet == null)
            {
                return;
            }

            mLevel = lvl;
            mVolumeScalar = volumeScalar;

            mCurrentAudioHelper = FApp.SoundManager.PlayIntensityLevel(soundSet, lvl, 0f, 1f, true, false);

            if (mCurrentAudioHelper == null)
            {
                return;
            }

            if (timeStartOffset > 0f)
            {
                mCurrentAudioHelper.FadeIn(0.01f, 0f, timeStartOffset, true);
            }
        }

        /// <summary>
        /// The fade target is the stored mVolumeScalar, so any volume set while the layer was
        /// inactive takes effect here.
        /// </summary>
        public void FadeIn(float time)
        {
            if (mCurrentAudioHelper == null)
            {
                return;
            }

            mCurrentAudioHelper.FadeIn(time, mVolumeScalar, 0f, false);
            mActive = true;
        }

        /// <summary>
        /// With releaseWhenDone false the helper is kept, and a later FadeIn can bring the same
        /// layer back. With true the reference is dropped, and FadeIn and SetVolume do nothing
        /// after that.
        /// </summary>
        public void FadeOut(float time, bool releaseWhenDone)
        {
            if (mCurrentAudioHelper == null)
            {
                return;
            }

            mCurrentAudioHelper.FadeOut(time, releaseWhenDone, false);
            mActive = false;
            if (releaseWhenDone)
            {
                mCurrentAudioHelper = null;
            }
        }

        public void SetVolume(float volume)
        {
            if (mCurrentAudioHelper == null)
            {
                return;
            }

            // The value is stored even when the layer is inactive, but it reaches the audio only
            // while the layer is active.
            mVolumeScalar = volume;

            if (mActive)
            {
                mCurrentAudioHelper.SetVolume(volume);
            }
        }

        public string GetDebugInfo(string indention, string indent)
        {
            string outstr = indention + string.Format("I{0}: {1} vol:{2}\n", Level, Active ? "Active" : "Inactive", mVolumeScalar);
            if (mCurrentAudioHelper == null)
            {
                outstr += (indention + indent);
                outstr += "null";
            }
            else
            {
                outstr += indention + indent + mCurrentAudioHelper.GetDebugInfo();
            }


            return outstr;
        }

        public int Level { get { return mLevel; } }
        public bool Active { get { return mActive; } }

        protected FAudioHelper mCurrentAudioHelper;
        /// <summary>
        /// -1 marks a layer that was never started or whose sound set was null.
        /// </summary>
        protected int mLevel = -1;
        protected float mVolumeScalar;
        protected bool mActive;
    };
}
