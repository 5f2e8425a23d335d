/*
 * Loads named sound sets from XML and plays them through a fixed pool of reusable audio helper
 * objects. It adds music, an ambient bed and reference-counted "exist" sounds on top. A play call
 * resolves a set name through SoundSets, the set picks an entry, and the entry calls back into
 * PlayClipAtPoint or PlayClipAtGameObject. Those borrow a helper from mFreeHelpers and scale the
 * volume by EffectVolume and MasterVolume, and helpers return to the pool through ReleaseHelper.
 * The volume setters push the combined levels into the music and ambient categories and into every
 * exist entry, so sounds already running there follow the change.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FSoundManager
{
    /// <summary>
    /// Keyed by set name; when several XML sets share a name, the first one loaded is kept and
    /// later ones are dropped.
    /// </summary>
    public Dictionary<string, FSoundSet> SoundSets = new Dictionary<string, FSoundSet>();

    /// <summary>
    /// Starts at 0 until MasterVolume is assigned, so every volume multiplied by it is 0 before
    /// then.
    /// </summary>
    protected float mMasterVolume;
    protected float mMusicVolume = .5f;
    protected float mEffectVolume = 1;

    protected GameObject mAudioHelpersParent;
    /// <summary>
    /// Used as a stack: GetAudioHelper takes from the end and ReleaseHelper appends, so the most
    /// recently released helper is reused first.
    /// </summary>
    protected List<FAudioHelper> mFreeHelpers = new List<FAudioHelper>();

    /// <summary>
    /// Builds the pool only while the application is playing. If the "AudioHelper" prefab is
    /// missing, no pool is made and mAudioHelpersParent stays null. If an instance lacks
    /// FAudioHelper, the loop stops and only the helpers released so far stay in the pool.
    /// </summary>
    public FSoundManager()
    {
        if (Application.isPlaying)
        {
            GameObject zPrefab = FApp.PrefabPool.GetPrefab("AudioHelper");

            if (zPrefab == null)
                return;

            mAudioHelpersParent = new GameObject("zzzzzzAudioHelpers");
            // Keeps the pool's parent, and so every idle helper under it, alive across scene
            // loads.
            UnityEngine.Object.DontDestroyOnLoad(mAudioHelpersParent);
            for (int i = 0; i < 64; ++i)
            {
                GameObject zNewInstance = UnityEngine.Object.Instantiate(zPrefab);
                zNewInstance.transform.parent = mAudioHelpersParent.transform;

                FAudioHelper zNewHelper = zNewInstance.GetComponent<FAudioHelper>();

                if (zNewHelper == null)
                    return;

                // Sends each new helper through the same reparent, deactivate and add path used
                // when a sound is released.
                ReleaseHelper(zNewHelper);
            }
        }
    }

    /// <summary>
    /// Returns false only when the XML asset cannot be loaded; the result of LoadXml is not passed
    /// on.
    /// </summary>
    public bool AddSoundSets(string filename)
    {
        var xml = FUtil.LoadXmlAsset(filename);
        if (xml != null)
        {
            LoadXml(xml);
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Does nothing unless FConfigCore.SoundDataUnloading is set; with SoundFix also set, a null
    /// dictionary or a null set is skipped instead of dereferenced.
    /// </summary>
    public void UnloadSoundData()
    {
        if (!FConfigCore.SoundDataUnloading) return;

        if(FConfigCore.SoundFix && SoundSets == null) return;

        var zEnumerator = SoundSets.GetEnumerator();

        while (zEnumerator.MoveNext())
        {
            if(FConfigCore.SoundFix && zEnumerator.Current.Value == null) continue;

            zEnumerator.Current.Value.Unload();
        }
    }

    /// <summary>
    /// Outside play mode it returns true without reading the XML. Each element child becomes one
    /// FSoundSet. The result turns false if any set's LoadXml reports failure, while the other sets
    /// still load.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        if (!Application.isPlaying)
            return true;

        bool anyError = true;

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                FSoundSet zSoundSet = new FSoundSet();
                if (zSoundSet.LoadXml(node as XmlElement))
                {

                    if (!SoundSets.ContainsKey(zSoundSet.Name))
                        SoundSets.Add(zSoundSet.Name, zSoundSet);
                }
                else
                {
                    anyError = false;
                }
            }
        }

        return anyError;
    }

    public FSoundSet GetSoundSet(string name)
    {
        FSoundSet zSet = null;

        if (SoundSets.TryGetValue(name, out zSet))
            return zSet;

        return null;
    }

    public FAudioHelper PlaySoundSet(string soundSetName)
    {
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, 1, 1, false, true);
    }

    public FAudioHelper PlaySoundSet(string soundSetName, float volume, float pitch, bool looping = false, bool selfDestruct = true)
    {
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, volume, pitch, looping, selfDestruct);
    }

    /// <summary>
    /// A null or unknown set name returns null without playing anything.
    /// </summary>
    public FAudioHelper PlaySoundSetAtPoint(string soundSetName, Vector3 position, float volume = 1, float pitch = 1, bool looping = false, bool selfDestruct = true)
    {
        if (soundSetName == null) return null;

        FSoundSet zSet = GetSoundSet(soundSetName);
        if (zSet == null) return null;

        return zSet.PlayAtPoint(position, volume, pitch, looping, selfDestruct);
    }

    /// <summary>
    /// Unlike the other play methods, volume defaults to 0 and looping to true; the set plays the
    /// entry registered for the given intensity level.
    /// </summary>
    public FAudioHelper PlayIntensityLevel(FSoundSet soundSet, int level, float volume = 0f, float pitch = 1f, bool looping = true, bool selfDestruct = false)
    {
        if (soundSet == null) return null;

        return soundSet.PlayIntensity(level, volume, pitch, looping, selfDestruct);
    }

    public FAudioHelper PlaySoundSetAtGameObject(string soundSetName, GameObject parentGO, float volume = 1, float pitch = 1, bool looping = false, bool selfDestruct = true)
    {
        if (soundSetName == null) return null;

        FSoundSet zSet = GetSoundSet(soundSetName);
        if (zSet == null) return null;

        return zSet.PlayAtGameObject(parentGO, volume, pitch, looping, selfDestruct);
    }

    /// <summary>
    /// Returns null when every helper is in use, and then each play method returns null without
    /// playing.
    /// </summary>
    public FAudioHelper GetAudioHelper()
    {
        int zLen = mFreeHelpers.Count - 1;

        if (zLen < 0)
            return null;

        FAudioHelper zRet = mFreeHelpers[zLen];

        zRet.gameObject.SetActive(true);
        mFreeHelpers.RemoveAt(zLen);
        return zRet;
    }

    public FAudioHelper PlayClipAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance, bool alwaysPlay = false)
    {
        if (clip == null)
            return null;

        FAudioHelper zAudioHelper = GetAudioHelper();

        if (zAudioHelper == null)
            return null;

        // The volume reaching the helper is the set and entry volumes already multiplied together,
        // times EffectVolume and MasterVolume; for example 0.8 with EffectVolume 1 and
        // MasterVolume 0.5 gives 0.4.
        zAudioHelper.PlayAtPoint(clip, position, volume * EffectVolume * MasterVolume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance, alwaysPlay);

        return zAudioHelper;
    }

    public FAudioHelper PlayClipAtGameObject(AudioClip clip, GameObject parentGO, float volume, float pitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
    {
        if (clip == null)
            return null;

        FAudioHelper zAudioHelper = GetAudioHelper();

        if (zAudioHelper == null)
            return null;

        zAudioHelper.PlayAtGameObject(clip, parentGO, volume * EffectVolume * MasterVolume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);

        return zAudioHelper;
    }

    /// <summary>
    /// Moving the helper under the pool parent keeps it across scene loads with the other idle
    /// helpers; OnReleaseObject runs before the object is deactivated.
    /// </summary>
    public void ReleaseHelper(FAudioHelper helper)
    {
        helper.transform.parent = mAudioHelpersParent.transform;
        helper.OnReleaseObject();

        helper.gameObject.SetActive(false);
        mFreeHelpers.Add(helper);
    }

    // ** Music

    protected LoopingSoundCategory mMusic = new LoopingSoundCategory();
    public string CurrentMusic { get; protected set; } = "";

    /// <summary>
    /// Skipped when music is off in FConfig or the set is not fully downloaded. Asking for the
    /// track already in CurrentMusic does nothing, so repeated calls don't restart it. Music plays
    /// at MusicVolume × MasterVolume.
    /// </summary>
    public void PlayMusic(string soundsetName, float fadeOutTime = 1f, float fadeInTime = .25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 1)
    {
        if (!FConfig.Music) return;
        if (!IsSoundSetDownloaded(soundsetName)) return;

        if (CurrentMusic != soundsetName)
        {
            CurrentMusic = soundsetName;
            mMusic.Play(soundsetName, MusicVolume * MasterVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
        }
    }

    public void SetMusicIntensity(int level)
    {
        mMusic.SetIntensity(level);
    }

    public void ChangeMusicIntensity(int delta)
    {
        mMusic.ChangeIntensity(delta);
    }

    public float MasterVolume
    {
        get
        {
            return mMasterVolume;
        }
        set
        {
            mMasterVolume = value;
            // Music and the ambient bed both use MusicVolume × MasterVolume; exist entries
            // recompute their own volume through VolumeChange.
            mMusic.SetVolume(mMusicVolume * mMasterVolume);
            mAmbientBed.SetVolume(mMusicVolume * mMasterVolume);
            foreach (var zExistEntry in mExistSoundEntries)
                zExistEntry.Value.VolumeChange();

            foreach (var zPositionalExistEntry in mPositionalExistSoundEntries)
                zPositionalExistEntry.Value.VolumeChange();
        }
    }

    public float MusicVolume
    {
        get
        {
            return mMusicVolume;
        }
        set
        {
            // Only music and the ambient bed change; effects and exist sounds keep their levels.
            mMusicVolume = value;
            mMusic.SetVolume(mMusicVolume * mMasterVolume);
            mAmbientBed.SetVolume(mMusicVolume * mMasterVolume);
        }
    }

    public int MusicIntensity
    {
        get { return mMusic.CurrentIntensity; }
    }

    public float EffectVolume
    {
        get
        {
            return mEffectVolume;
        }
        set
        {
            // Updates exist sounds only. Music and the ambient bed keep their level, and clips
            // already started by PlayClipAtPoint are not touched here.
            mEffectVolume = value;
            foreach (var zExistEntry in mExistSoundEntries)
                zExistEntry.Value.VolumeChange();

            foreach (var zPositionalExistEntry in mPositionalExistSoundEntries)
                zPositionalExistEntry.Value.VolumeChange();
        }
    }

    public string GetMusicDebugInfo(string indention, string indent)
    {
        return mMusic.GetDebugInfo(indention, indent);
    }

    /// <summary>
    /// True only when the set is known and reports all its entries available; an unknown name gives
    /// false, which blocks PlayMusic and PlayAmbientBed.
    /// </summary>
    public bool IsSoundSetDownloaded(string soundsetName)
    {
        FSoundSet soundSet = FApp.SoundManager.GetSoundSet(soundsetName);

        if (soundSet == null) return false;

        return soundSet.IsDownloaded();
    }

    public bool FadeOutMusic(float fadeTime)
    {
        // Clearing CurrentMusic lets a later PlayMusic with the same name start it again.
        CurrentMusic = "";
        return mMusic.FadeOut(fadeTime);
    }

    public bool IsMusicPlaying()
    {
        return mMusic.IsPlaying();
    }

    // ** Ambient Bed
    public static float DefaultMasterVolume = 1;
    public static float DefaultMusicVolume = .5f;
    public static float DefaultEffectVolume = 1;
    protected LoopingSoundCategory mAmbientBed = new LoopingSoundCategory();
    public string CurrentAmbientBed { get; protected set; } = "";

    /// <summary>
    /// Follows the same rules as PlayMusic, with shorter default fades and no start delay; it is
    /// also gated by FConfig.Music and uses the music volume.
    /// </summary>
    public void PlayAmbientBed(string soundsetName, float fadeOutTime = .25f, float fadeInTime = .25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 0)
    {
        if (!FConfig.Music) return;
        if (!IsSoundSetDownloaded(soundsetName)) return;

        if (CurrentAmbientBed != soundsetName)
        {
            CurrentAmbientBed = soundsetName;
            mAmbientBed.Play(soundsetName, MusicVolume * MasterVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
        }
    }

    public bool FadeOutAmbientBed(float fadeTime)
    {
        CurrentAmbientBed = "";
        return mAmbientBed.FadeOut(fadeTime);
    }

    // ** Exist Sounds
    protected Dictionary<string, ExistSoundEntry> mExistSoundEntries = new Dictionary<string, ExistSoundEntry>();

    /// <summary>
    /// Reference-counted per set name: each call adds one reference to a shared entry, which is
    /// created on first use and stays in the dictionary afterwards. StopExistSound releases one
    /// reference.
    /// </summary>
    public void PlayExistSound(string soundSetName)
    {
        ExistSoundEntry zExistEntry;
        if (!mExistSoundEntries.TryGetValue(soundSetName, out zExistEntry))
        {
            zExistEntry = new ExistSoundEntry(soundSetName);
            mExistSoundEntries.Add(soundSetName, zExistEntry);
        }

        zExistEntry.AddRef();
    }

    public void StopExistSound(string soundSetName)
    {
        ExistSoundEntry zExistEntry;
        // An unknown name is ignored, so a stop without a matching play has no effect.
        mExistSoundEntries.TryGetValue(soundSetName, out zExistEntry);
        if (zExistEntry == null)
            return;

        zExistEntry.ReleaseRef();
    }

    protected Dictionary<string, PositionalExistSoundEntry> mPositionalExistSoundEntries = new Dictionary<string, PositionalExistSoundEntry>();

    /// <summary>
    /// Also keyed by set name. The position goes to AddRefAtPos, and StopExistSoundAtPoint passes
    /// it to ReleaseRefAtPos on the same entry.
    /// </summary>
    public void PlayExistSoundAtPoint(string soundSetName, Vector3 position)
    {
        PositionalExistSoundEntry zExistEntry;
        if (!mPositionalExistSoundEntries.TryGetValue(soundSetName, out zExistEntry))
        {
            zExistEntry = new PositionalExistSoundEntry(soundSetName);
            mPositionalExistSoundEntries.Add(soundSetName, zExistEntry);
        }

        zExistEntry.AddRefAtPos(position);
    }

    public void StopExistSoundAtPoint(string soundSetName, Vector3 position)
    {
        PositionalExistSoundEntry zExistEntry;
        mPositionalExistSoundEntries.TryGetValue(soundSetName, out zExistEntry);
        if (zExistEntry == null)
            return;

        zExistEntry.ReleaseRefAtPos(position);
    }
}
