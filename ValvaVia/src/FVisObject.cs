/*
 * Wraps a Unity GameObject as a visual entity that the simulation positions, rotates, animates,
 * hides and saves. Most operations act on GO and quietly do nothing, or return a neutral value,
 * while it is null, so a visual object can exist before or after its GameObject. Assigning GO
 * attaches an FVisObjectRestoreState, which TurnOff and TurnOn use to hide and later re-show
 * renderers and particles. Play3DAnim drives an FAnim2DRunner and registers this object as its tag
 * responder, so that animation tags can come back through FireTag to the sound, impact, spawn and
 * bone handlers. SaveInternal and LoadInternal persist the state that is not held on the
 * GameObject, in a fixed order.
 */
using UnityEngine;

public class FVisObject : FGOTreeItemInterface, IDelayedDispose, IAnim2DTagResponder, ISaveRef {

    public FWorld World { get; protected set; }

    /// <summary>
    /// An arbitrary number used for loging
    /// </summary>
    public virtual int LogID { get { return -1; } }

    protected GameObject mGO;
    public GameObject GO {
        get {
            return mGO;
        }
        set {
            // Every non-null GameObject assigned through this setter gets an
            // FVisObjectRestoreState if it lacks one, so TurnOff and TurnOn can find it later;
            // assigning null attaches nothing.
            FVisObjectRestoreState visObjectRestoreState = value?.GetComponent<FVisObjectRestoreState>();
            if (value != null && visObjectRestoreState == null) {
                value.AddComponent<FVisObjectRestoreState>();
            }
            mGO = value;
        }
    }

    public float AnimSpeed { get; protected set; }
    public FAnim2DDef AnimDef { get; protected set; }
    public void OverrideAnimDef(FAnim2DDef animDef) {
        AnimDef = animDef;
    }

    /// <summary>
    /// Often times units have their centers at their feet rather than in the
    /// center of their body. This bothers the simulation level. So most of the
    /// time you should set the SimPosition.
    /// </summary>
    public Vector3 SimPosition {
        get {
            // Returns the last value SetSimPosition accepted, not the transform's position, which
            // holds the converted visual-space value.
            return mSimPosition;
        }
        set {
            SetSimPosition(value);
        }
    }
    public Vector3 VisPosition {
        get {
            if (GO != null) {
                return GO.transform.position;
            }
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Starts at negative infinity and stays there until SetSimPosition runs while GO is set; calls
    /// made with no GO are dropped, not stored.
    /// </summary>
    protected Vector3 mSimPosition = Vector3.negativeInfinity;
    virtual public void SetSimPosition(Vector3 position) {
        if(GO == null) {
            return;
        }

        mSimPosition = position;
        // The transform receives the visual-space position from FWorld.SimToVis, while
        // mSimPosition keeps the simulation-space value it was given.
        GO.transform.position = FWorld.SimToVis(position);
    }

    virtual public Vector3 Forward {
        get {
            if (GO == null) {
                // With no GO the getter returns FUtil.Vec3Min rather than a direction.
                return FUtil.Vec3Min;
            }
            return GO.transform.forward;
        }
        set {
            if (GO == null) {
                return;
            }

            GO.transform.forward = value;
            // After forward is set, the rotation is rebuilt from the resulting forward with
            // LookRotation, which uses world up.
            GO.transform.rotation = Quaternion.LookRotation(Forward);
        }
    }

    public Quaternion Rotation {
        get {
            return GetRotation();
        }
        set {
            if (GO == null) {
                return;
            }

            GO.transform.rotation = value;
        }
    }

    public Quaternion GetRotation(bool quiet = false) {
        if (GO == null) {
            return Quaternion.identity;
        }

        return GO.transform.rotation;
    }


    public FVisObject() {
    }
    public FVisObject(FWorld visWorld) {
        World = visWorld;
    }
    public FVisObject(FWorld visWorld, GameObject go) : this(visWorld) {
        GO = go;
    }

    /// <summary>
    /// Clears GO and resets AnimSpeed to 1, so calling it after the (world, go) constructor drops
    /// the reference to the GameObject; it does not destroy the GameObject.
    /// </summary>
    virtual public void Init() {
        GO = null;
        AnimSpeed = 1.0f;
    }



    virtual public Vector3 GetAttackImpactPosition() {
        return SimPosition;
    }

    /// <summary>
    /// Adds a new FFadeLifespanGame on every call, set up with the given delay, fade and linger
    /// seconds; returns null without a GO.
    /// </summary>
    public FFadeLifespanGame BeginFadeLifespan(float delaySeconds, float fadeSeconds, float lingerSeconds = 0.0f) {
        if (GO == null) {
            return null;
        }
        FFadeLifespanGame fadeLifespan = GO.AddComponent<FFadeLifespanGame>();

        fadeLifespan.FadeDelay = delaySeconds;
        fadeLifespan.FadeTime = fadeSeconds;
        fadeLifespan.Linger = lingerSeconds;
        return fadeLifespan;
    }
    virtual public void DelayedDispose() {
        if(GO == null) {
            return;
        }
        // Unparenting first removes the object from its parent's hierarchy at once, because
        // Unity's Destroy only takes effect at the end of the frame; clearing GO afterwards turns
        // repeat calls into no-ops.
        GO.transform.parent = null;
        GameObject.Destroy(GO);
        GO = null;
    }
    public void SetForward(Vector3 f) {
        // Vector3.Angle only gives 0 to 180 degrees, so the sign comes from the y of the cross
        // product: f = (1,0,0) gives a cross of (0,1,0) and +90, while f = (-1,0,0) gives (0,-1,0)
        // and -90. The result is a rotation about the up axis only.
        var rot = Vector3.Angle(Vector3.forward, f);
        var cross = Vector3.Cross(Vector3.forward, f);
        if (cross.y < 0) { rot = -rot; }

        SetRotation(Quaternion.AngleAxis(rot, Vector3.up));
    }
    public void SetRotation(Quaternion q) {
        if (GO == null) {
            return;
        }
        GO.transform.rotation = q;
    }

    virtual public void TurnOn() {
        if(GO != null) {
            // Brings back whatever the matching TurnOff recorded; nothing happens if the component
            // is absent.
            FVisObjectRestoreState visObjRestore = GO.GetComponent<FVisObjectRestoreState>();
            if (visObjRestore != null) {
                visObjRestore.RestoreState();
            }
        }

    }

    virtual public void TurnOff() {

        if (GO != null) {
            FVisObjectRestoreState visObjRestore = GO.GetComponent<FVisObjectRestoreState>();
            if (visObjRestore != null) {
                // Records and hides the renderers that are enabled and the particles that are
                // playing, so that TurnOn can re-show just those.
                visObjRestore.SaveState();
            }
        }
    }

    public void TurnOnVis() {
        if (GO == null) {
            return;
        }

        // Only the child found as "Vis" is toggled; the GO itself keeps its active state.
        GameObject visGO = GO.FindFirstChild("Vis");
        if (visGO != null) {
            visGO.SetActive(true);
        }
    }
    public void TurnOffVis() {
        if (GO == null) {
            return;
        }

        GameObject visGO = GO.FindFirstChild("Vis");
        if (visGO != null) {
            visGO.SetActive(false);
        }
    }

    virtual public void ProcessSpawnTag(FAnimTagSpawn spawnTag, FVisObject source, FVisObject target = null) {
        FImpactEffect.ProcessSpawnTagOnSource(spawnTag, source, target, Vector3.zero, Quaternion.identity);
    }

    public FVisObject ProcessImpactEffectTag(FAnimTagImpactEffect tag, FVisObject source, FVisObject target = null) {
        // When OnTarget is false the arguments go in swapped order, target first and source
        // second.
        if (tag.OnTarget == true) {
            return FImpactEffect.ProcessImpactEffectTag(tag, source, target);
        }

        return FImpactEffect.ProcessImpactEffectTag(tag, target, source);
    }

    public bool ProcessSetBoneTag(FAnimTagSetBone tag) {
        // Returns false for a null tag or a bone that cannot be found; Position and Active are
        // nullable, and each is applied only when the tag sets it.
        if (tag == null)
            return false;

        Transform bone = mGO.FindBoneRecursive(tag.BoneName);
        if (bone == null) {
            return false;
        }

        if (tag.Position != null) {
            bone.localPosition = (Vector3)tag.Position;
        }

        if (tag.Active != null) {
            bone.gameObject.SetActive((bool)tag.Active);
        }

        return true;
    }

    protected void SetAnimSpeed(float speed) {
        if (GO == null) {
            return;
        }

        AnimSpeed = speed;
        GO.SetAnimSpeed(speed);
    }

    /// <summary>
    /// Defaults are crossfade on, a start time of -1 and force off.
    /// </summary>
    public bool Play3DAnim(string animName, float animSpeed, int actionID) {
        return Play3DAnim(animName, animSpeed, actionID, true, -1, false);
    }
    public bool Play3DAnim(string animName, float animSpeed, int actionID, bool crossfade, float startAnimTimeNormalized, bool force) {
        // The name is mapped to a type ID through FAnimDefManager, and the int overload then does
        // the work.
        int animType = FAnimDefManager.GetAnimTypeID(animName);
        return Play3DAnim(animType, animSpeed, actionID, crossfade, startAnimTimeNormalized, force);
    }
    public bool Play3DAnim(int animType, float animSpeed, int actionID, bool crossfade, float startAnimTimeNormalized, bool force) {
        // Fails without a GO or an AnimDef, and also when AnimDef has no anim set for this type.
        if (GO == null || AnimDef == null) {
            return false;
        }

        // sanity check, do we have this animation?
        if (AnimDef.GetAnimSet(animType) == null) {
            return false;
        }

        // Speed is scaled by the world's game speed: 1.5 with a GameSpeed of 2 plays at 3.
        if (World != null) {
            animSpeed *= World.GameSpeed;
        }

        // The runner is added only when missing, and AnimDef is copied into it only when it is
        // created here.
        FAnim2DRunner animRunner = GO.GetComponent<FAnim2DRunner>();
        if (animRunner == null) {
            animRunner = GO.AddComponent<FAnim2DRunner>();
            animRunner.AnimDef = this.AnimDef;
        }

        // Unless force is set, asking for the animation that is already running and not yet
        // complete does not restart it; only its action ID and playback speed are updated.
        if ((force == false) && (animRunner.CurrentAnimTypeID == animType) && (animRunner.AnimComplete() == false)) {
            animRunner.SetCurrentAnimActionID(actionID);

            animRunner.gameObject.SetAnimSpeed(animSpeed);

            return true;
        }

        // This object is registered as the runner's tag responder before playing, so the runner
        // reports tags back to it.
        animRunner.TagResponder = this;

        FAnimState animEntry = animRunner.PlayAnim(animType, -1, animSpeed, actionID, crossFade: crossfade, startAnimTimeNormalized: startAnimTimeNormalized);

        // Both the returned state and the runner's AnimEntry must be non-null; AnimSpeed records
        // the scaled speed only when the call succeeds.
        if (animEntry == null || animRunner.AnimEntry == null) {
            return false;
        }
        AnimSpeed = animSpeed;

        return true;

    }
    public bool SetAnimTime(float time, float speed) {
        // Returns false when GO has no FAnimRunner component; otherwise time and speed are applied
        // to the GameObject together.
        FAnimRunner animRunner = GO.GetComponent<FAnimRunner>();
        if (animRunner == null) {
            return false;
        }
        animRunner.gameObject.SetAnimTimeAndSpeed(time, speed);
        return true;
    }
    public virtual void FireTag(FAnimation animation, FAnimTag tag, int actionID) {
        // Each case casts the tag to its concrete type and ignores a tag whose cast fails; SetBone
        // passes the cast result straight on, and ProcessSetBoneTag returns false for null.
        switch (tag.TagType) {
            case AnimTagTypes.Sound: {
                    FAnimTagSound soundTag = tag as FAnimTagSound;
                    if (soundTag == null) {
                        break;
                    }

                    string soundSetName = soundTag.SoundSetName;
                    // The VO sound set replaces the normal one only when voice-over is enabled in
                    // player data and the tag names one; an empty result plays nothing.
                    if (FApp.PlayerData.EnableVO && string.IsNullOrEmpty(soundTag.SoundSetNameVO) == false) {
                        soundSetName = soundTag.SoundSetNameVO;
                    }

                    if (string.IsNullOrEmpty(soundSetName)) {
                        break;
                    }
                    PlaySoundSet(soundSetName);
                }
                break;
            case AnimTagTypes.ImpactEffect: {
                    FAnimTagImpactEffect impactEffectSpawnTag = tag as FAnimTagImpactEffect;
                    if (impactEffectSpawnTag == null) {
                        break;
                    }
                    // This object is passed as the source, with no target.
                    ProcessImpactEffectTag(impactEffectSpawnTag, this, null);
                }
                break;
            case AnimTagTypes.Spawn: {
                    FAnimTagSpawn spawnTag = tag as FAnimTagSpawn;
                    if (spawnTag == null) {
                        break;
                    }
                    ProcessSpawnTag(spawnTag, this, null);
                }
                break;
            case AnimTagTypes.SetBone: {
                FAnimTagSetBone spawnTag = tag as FAnimTagSetBone;
                ProcessSetBoneTag( spawnTag);
            }
            break;
        }
    }

    public virtual void FireLoopTag(FAnimation animation, int actionID) {

    }

    public virtual void FireEndTag(FAnimation animation, int actionID) {

    }
    public bool PlaySoundSet(string soundSetName) {
        // Plays at GO's current world position; returns false when the name fails Valid().
        if (!soundSetName.Valid() || GO.transform == null)
            return false;

        FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, GO.transform.position);

        return true;
    }

    public virtual void RandomizerChanged() {

    }

    #region Save/Load

    /// <summary>
    /// Writes the world ref, AnimSpeed, mSimPosition and the AnimDef name (null when there is
    /// none); LoadInternal reads the same fields in the same order, so the two must change
    /// together. The GameObject itself is not saved.
    /// </summary>
    public virtual void SaveInternal(FSavegameWriter writer) {
        FSaveRef.WriteRef(writer, World);
        writer.Write(AnimSpeed);

        writer.Write(mSimPosition);
        if (AnimDef == null) {
            writer.WriteNullableString(null);
        } else {
            writer.WriteNullableString(AnimDef.Name);
        }
    }
    public virtual void LoadInternal(FSavegameReader reader) {
        World = FSaveRef.ReadRef(reader, FWorld.Allocate);
        AnimSpeed = reader.ReadFloat();
        mSimPosition = reader.ReadVector3();

        string animDefName = reader.ReadNullableString();
        // A null name leaves AnimDef as it was; otherwise the def is looked up by name in
        // FAnim2DDefManager.
        if (animDefName != null) {
            AnimDef = FAnim2DDefManager.GetAnimDef(animDefName);
        }
    }
    #endregion
}
