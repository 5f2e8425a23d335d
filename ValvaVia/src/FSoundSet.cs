/*
 * Describes a named group of sounds loaded from XML and plays one of them on request. FSoundSet
 * reads its settings and its Sound and Intensity children, each an FSoundSetEntry. On each play it
 * picks an entry by weighted random, cycle or shuffled cycle, and the entry hands its clip to
 * FApp.SoundManager. Volume and pitch are randomized twice, first by the set's FSoundPlaybackInfo
 * and then by the entry's. An entry holds either a clip fetched at load time or just an asset
 * name, and in the second case the clip is fetched the first time Clip is read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FSoundSetEntry
{
    /// <summary>
    /// Reading Clip can fetch the clip or reload its audio data; mClip gives the raw value without
    /// loading.
    /// </summary>
    public AudioClip Clip
    {
        get
        {
            LoadIfNeeded();

            return mClip;
        }
        protected set
        {
            mClip = value;
        }
    }

    public AudioClip mClip;

    public string AssetName
    {
        get
        {
            return mAssetName;
        }
    }
    private string mAssetName;
    private bool mError;

    /// <summary>
    /// Returns at once when on-demand loading is off globally and this entry has no deferred name.
    /// A failed fetch sets mError, after which every call returns at once, so the bundle is asked
    /// only once.
    /// </summary>
    private void LoadIfNeeded()
    {
        if (!FConfigCore.LoadOnDemandSound && mLoadOnDemand == "") return;

        if (mError) return;

        if (mClip == null && mLoadOnDemand != "")
        {
            mClip = FAssetBundleManager.Get<AudioClip>("Sounds/" + mLoadOnDemand);

            if (mClip == null)
            {
                mError = true;
                return;
            }

            // Music, UI and streaming clips are marked not unloadable, so Unload leaves their
            // audio data in memory.
            if (mLoadOnDemand.Contains("Music") || mLoadOnDemand.Contains("UI") || mClip.loadType == AudioClipLoadType.Streaming)
            {
                mUnloadable = false;
            }
        }
        // Reloads audio data that Unload released, so an unloaded clip can play again.
        if (mClip.loadState == AudioDataLoadState.Unloaded)
        {
            mClip.LoadAudioData();
        }
    }

    /// <summary>
    /// A fetched clip counts as downloaded; otherwise the bundle manager is asked about the
    /// deferred asset name.
    /// </summary>
    public bool IsDownloaded()
    {
        if (this.mClip != null)
            return true;

        return FAssetBundleManager.IsAssetDownloaded("Sounds/" + mLoadOnDemand);
    }

    /// <summary>
    /// With LoadOnDemandSound only the name is stored. Otherwise the clip is fetched now, and if it
    /// is missing the entry either defers loading under LoadIfAvailable or returns false, so the
    /// set skips it.
    /// </summary>
    public bool LoadXml(XmlElement xmlRoot)
    {
        string soundAssetName = xmlRoot.GetAttribute("Name");
        if (soundAssetName == null)
            return false;
        mAssetName = soundAssetName;

        if (FConfigCore.LoadOnDemandSound)
        {
            mLoadOnDemand = soundAssetName;
            mClip = null;
        }
        else
        {
            mClip = FAssetBundleManager.Get<AudioClip>("Sounds/" + soundAssetName);

            if (mClip == null)
            {
                if (FConfigCore.LoadIfAvailable)
                {
                    mLoadOnDemand = soundAssetName;
                    mClip = null;
                }
                else
                {
                    return false;
                }
            }
        }
        if (soundAssetName.Contains("Music") || soundAssetName.Contains("UI") || (mClip != null &&mClip.loadType == AudioClipLoadType.Streaming))
        {
            mUnloadable = false;
        }

        PlaybackInfo.LoadXml(xmlRoot);

        Weight = xmlRoot.GetAttrib("Weight", Weight);

        return true;
    }

    public FSoundPlaybackInfo PlaybackInfo = new FSoundPlaybackInfo();

    public int Weight = 1;

    /// <summary>
    /// Only this entry's volume and pitch ranges are applied here; placement and attenuation come
    /// from the set's values passed in.
    /// </summary>
    public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume, float parentPitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance, bool alwaysPlay = false)
    {
        return FApp.SoundManager.PlayClipAtPoint(Clip, position, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance, alwaysPlay);
    }

    public FAudioHelper PlayAtGameObject(GameObject parentGO, float parentVolume, float parentPitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
    {
        return FApp.SoundManager.PlayClipAtGameObject(Clip, parentGO, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);
    }

    private bool mUnloadable = true;

    public void Unload()
    {
        if ((mClip != null) && mUnloadable)
        {
            mClip.UnloadAudioData();
        }
    }

    private string mLoadOnDemand = "";
}

public class FSoundSet
{
    public string Name;
    public List<FSoundSetEntry> Entries = new List<FSoundSetEntry>();
    /// <summary>
    /// Keyed by level; only levels above 0 are kept, and the first entry for a level wins.
    /// </summary>
    public Dictionary<int, FSoundSetEntry> Intensities = new Dictionary<int, FSoundSetEntry>();
    public enum SelectType
    {
        Random,
        Cycle,
        ShuffledCycle,
    }
    protected SelectType mSelectType;
    protected int mCurrentIndex;
    protected int mTotalWeight;

    public FSoundPlaybackInfo PlaybackInfo = new FSoundPlaybackInfo();
    public float MinTimeBetweenPlays = .01f;
    /// <summary>
    /// Negative infinity lets the first play pass the MinTimeBetweenPlays check.
    /// </summary>
    protected float mLastTimePlayed = float.NegativeInfinity;

    public bool LoadXml(XmlElement xmlRoot)
    {
        Name = xmlRoot.GetAttribute("Name");

        FEnum.TryParse(xmlRoot.GetAttribute("SelectType"), ref mSelectType);
        MinTimeBetweenPlays = xmlRoot.GetAttrib("MinTimeBetweenPlays", MinTimeBetweenPlays);

        PlaybackInfo.LoadXml(xmlRoot);

        foreach (XmlNode node in xmlRoot.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                if (node.Name == "Sound")
                {
                    FSoundSetEntry zEntry = new FSoundSetEntry();
                    if (zEntry.LoadXml(node as XmlElement))
                    {
                        Entries.Add(zEntry);
                        // SelectRandom draws against this sum; rejected entries add nothing.
                        mTotalWeight += zEntry.Weight;
                    }
                }
                else if (node.Name == "Intensity")
                {
                    var zIntensityElement = node as XmlElement;
                    int intensityLevel = zIntensityElement.GetAttrib("Level", -1);
                    if(intensityLevel > 0 && !Intensities.ContainsKey(intensityLevel))
                    {
                        FSoundSetEntry zEntry = new FSoundSetEntry();
                        if (zEntry.LoadXml(zIntensityElement))
                        {
                            Intensities.Add(intensityLevel, zEntry);
                        }
                    }
                }
            }
        }

        // Setting the index to Count makes the first SelectCycle call roll over to 0, and for
        // ShuffledCycle shuffle before the first pick.
        mCurrentIndex = Entries.Count;

        return true;
    }

    protected FSoundSetEntry SelectRandom()
    {
        // Walks the cumulative weights: with weights 1 and 3 the total is 4, a draw of 0 picks the
        // first entry and 1 to 3 the second. If no running total exceeds the draw, as when all
        // weights are 0, null is returned and nothing plays.
        int zRandVal = FRandom.Generic.RangeInt(0, mTotalWeight - 1);
        int zTotal = 0;
        foreach (FSoundSetEntry zCurEntry in Entries)
        {
            zTotal += zCurEntry.Weight;
            if (zRandVal < zTotal) return zCurEntry;
        }
        return null;
    }

    protected FSoundSetEntry SelectCycle(bool shuffleOnRollover)
    {
        ++mCurrentIndex;
        if (mCurrentIndex >= Entries.Count)
        {
            // With two or fewer entries the order stays fixed. The swap takes an index from 0 to
            // Count-2, so this step never brings the last entry, the one just played, to the front
            // before Shuffle(1) runs.
            if (shuffleOnRollover && Entries.Count > 2)
            {
                int zLowerBound = (int)FRandom.Generic.RangeUInt(0, (uint)(Entries.Count - 2));
                FSoundSetEntry zTemp = Entries[zLowerBound];
                Entries[zLowerBound] = Entries[0];
                Entries[0] = zTemp;
                Entries.Shuffle(1);
            }

            mCurrentIndex = 0;
        }
        return Entries[mCurrentIndex];
    }

    protected FSoundSetEntry Select()
    {
        switch (mSelectType)
        {
            case SelectType.Random:
                return SelectRandom();
            case SelectType.Cycle:
                return SelectCycle(false);
            case SelectType.ShuffledCycle:
                return SelectCycle(true);
            default:
                return null;
        }
    }

    /// <summary>
    /// True only when every entry and every intensity entry reports its clip available; an empty
    /// set counts as downloaded.
    /// </summary>
    public bool IsDownloaded()
    {
        for (int i = 0; i < Entries.Count; i++)
        {
            if (!Entries[i].IsDownloaded()) return false;
        }

        foreach (var pair in Intensities)
        {
            if (!pair.Value.IsDownloaded()) return false;
        }

         return true;
    }

    public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume = 1, float parentPitch = 1, bool looping = false, bool selfDestruct = true)
    {
        if (Entries.Count <= 0) return null;

        // A second request within MinTimeBetweenPlays seconds returns null; with the default 0.01,
        // two plays in the same frame give one sound.
        if (Time.time - mLastTimePlayed < MinTimeBetweenPlays)
            return null;

        FSoundSetEntry zEntry = Select();

        if (zEntry == null)
            return null;

        FAudioHelper zHelper = zEntry.PlayAtPoint(position, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);

        if (zHelper == null)
            return null;

        // Only a successful play starts the throttle window, so a play lost to an empty helper
        // pool does not block the next one, though the selection has still advanced.
        mLastTimePlayed = Time.time;

        return zHelper;
    }

    /// <summary>
    /// Plays the entry for a level directly, with no selection or throttle and with alwaysPlay set;
    /// mLastTimePlayed is not updated.
    /// </summary>
    public FAudioHelper PlayIntensity(int level, float parentVolume = 1, float parentPitch = 1, bool looping = false, bool selfDestruct = true)
    {
        if(Intensities == null) return null;

        if(!Intensities.ContainsKey(level)) return null;

        FSoundSetEntry zEntry = Intensities[level];

        if (zEntry == null)
            return null;

        FAudioHelper zHelper = zEntry.PlayAtPoint(Vector3.zero, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance, true);

        if (zHelper == null)
            return null;

        return zHelper;
    }

    public FAudioHelper PlayAtGameObject(GameObject parentGO, float parentVolume = 1, float parentPitch = 1, bool looping = false, bool selfDestruct = true)
    {
        if (Entries.Count <= 0) return null;

        if (Time.time - mLastTimePlayed < MinTimeBetweenPlays)
            return null;

        FSoundSetEntry zEntry = Select();

        if (zEntry == null)
            return null;

        FAudioHelper zHelper = zEntry.PlayAtGameObject(parentGO, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);

        if (zHelper == null)
            return null;

        mLastTimePlayed = Time.time;

        return zHelper;
    }

    /// <summary>
    /// Only Entries are visited; intensity entries keep their audio data.
    /// </summary>
    public void Unload()
    {
        foreach (var zEntry in Entries)
        {
            if(FConfigCore.SoundFix && zEntry == null) continue;

            zEntry.Unload();
        }
    }
}
