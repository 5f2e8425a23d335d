/*
 * Animation tags that each read their settings from one XML element are defined here, one class
 * per tag type, each passing its AnimTagTypes value to the FAnimTag base constructor. Loading runs
 * through LoadXml: most overrides call base.LoadXml first and stop with false if it fails, then
 * copy attributes or child elements into protected fields that read-only getters expose. Returning
 * false rejects a tag whose required data is missing. FAnimTagSpawn can defer loading its prefab,
 * driven by FConfigCore flags, until the Prefab getter first runs. The three skinned-attachment
 * detach tags share FAnimTagDetachSkinnedAttachmentBase so that OnTarget is parsed in one place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

#region Spawn Tags

/// <summary>
/// Holds what a spawn needs: a source (prefab, GOTree or ProtoUnit name), lifespan timings,
/// placement offsets, orientation and billboard flags, a scale range, and attach and
/// color-transform modes. All of it is set once in LoadXml and read back through getters.
/// </summary>
public class FAnimTagSpawn : FAnimTag
{
    /// <summary>
    /// Reading this may load the prefab lazily through LoadIfNeeded, so the first access can cost a
    /// load. It can still return null if no prefab was named or the deferred load failed.
    /// </summary>
    public GameObject Prefab
    {
        get
        {
            LoadIfNeeded();
            return mPrefab;
        }
    }

    public string PrefabName
    {
        get { return mPrefabName; }
    }

    public string GOTree
    {
        get { return mGOTree; }
    }

    public float Lifespan
    {
        get { return mLifespan; }
    }

    public float LifespanFadeTime
    {
        get { return mLifespanFadeTime; }
    }

    public float LifespanLingerTime
    {
        get { return mLifespanLingerTime; }
    }

    public string SpawnAt
    {
        get { return mSpawnAt; }
    }

    public float UIZOffset
    {
        get { return mUIZOffset; }
    }


    public Vector3 Offset
    {
        get { return mOffset; }
    }

    public bool Unique
    {
        get { return mUnique; }
    }

    public bool OrientAroundY
    {
        get { return mOrientAroundY; }
    }

    public bool OrientFacing
    {
        get { return mOrientFacing; }
    }

    public bool IgnorePrefabRotation
    {
        get { return mIgnorePrefabRotation; }
    }

    public bool ParentRotation
    {
        get { return mParentRotation; }
    }

    public bool UnitRotation
    {
        get { return mUnitRotation; }
    }

    public bool BillboardTrackY
    {
        get { return mBillboardTrackY; }
    }

    public bool VirtualAttachmentAutoKill
    {
        get { return mVirtualAttachmentAutoKill; }
    }

    public bool RandomizeYRotation
    {
        get { return mRandomizeYRotation; }
    }

    public float MinScale
    {
        get { return mMinScale; }
    }

    public float MaxScale
    {
        get { return mMaxScale; }
    }

    public FAttachMode AttachMode
    {
        get { return mAttachMode; }
    }

    public float OffsetTowardCamera
    {
        get { return mOffsetTowardCamera; }
    }

    public FColorXformMode ColorXformMode
    {
        get { return mColorXformMode; }
    }

    public bool FlipX { get; protected set; }

    public string ProtoUnitName
    {
        get { return mProtoUnitName; }
    }

    protected GameObject mPrefab;
    protected string mPrefabName;
    protected string mGOTree;
    protected string mSpawnAt;
    /// <summary>
    /// Initial values such as 1 here are also the fallbacks, because LoadXml passes each field's
    /// current value as the default to GetAttrib.
    /// </summary>
    protected float mUIZOffset = 1f;
    protected Vector3 mOffset;

    protected bool mUnique;
    protected bool mOrientAroundY;
    protected bool mOrientFacing;
    protected bool mIgnorePrefabRotation;
    protected bool mParentRotation;
    protected bool mUnitRotation;
    protected bool mBillboardTrackY;
    protected bool mVirtualAttachmentAutoKill = true;
    protected bool mRandomizeYRotation;
    protected float mMinScale = 1f;
    protected float mMaxScale = 1f;
    protected FAttachMode mAttachMode;
    protected float mOffsetTowardCamera;
    protected FColorXformMode mColorXformMode;
    /// <summary>
    /// A negative lifespan survives only on Unique tags; LoadXml raises any non-positive lifespan
    /// to 10 for non-unique ones.
    /// </summary>
    protected float mLifespan = -1f;
    protected float mLifespanFadeTime = 0.25f;
    protected float mLifespanLingerTime = 1f;
    protected string mProtoUnitName;

    /// <summary>
    /// Empty means no deferred load is pending. Otherwise it holds the prefab name whose load was
    /// postponed, either by LoadOnDemandFX or by a failed load under LoadIfAvailable.
    /// </summary>
    private string mLoadOnDemand = "";

    public FAnimTagSpawn() : base(AnimTagTypes.Spawn)
    {
    }

    /// <summary>
    /// Null parts are skipped and each present part is joined with a space; a prefab "Dust" with
    /// GOTree "Fx/Root" and no ProtoUnit yields "SpawnTag: Dust Fx/Root".
    /// </summary>
    public override string ToString()
    {
        string s = "SpawnTag: ";
        if (mPrefabName != null)
        {
            s = s + mPrefabName + " ";
        }
        if (mProtoUnitName != null)
        {
            s = s + mProtoUnitName + " ";
        }
        if (mGOTree != null)
        {
            s += mGOTree;
        }
        return s;
    }

    /// <summary>
    /// Because the check is on mPrefab being null, a load that returns null is simply tried again
    /// on the next Prefab access, not remembered as failed.
    /// </summary>
    private void LoadIfNeeded()
    {
        if (mPrefab == null && mLoadOnDemand != "")
        {
            mPrefab = FUtil.LoadPrefab(mLoadOnDemand);
        }
    }

    /// <summary>
    /// Resolves the prefab first, then validates that some spawn source exists, then reads the
    /// optional settings. The base result is not checked here, unlike most other tags.
    /// </summary>
    public override bool LoadXml(XmlElement root)
    {
        base.LoadXml(root);

        bool loadOnDemand = FConfigCore.LoadOnDemandFX;
        string prefabName = root.GetAttrib("Prefab");
        if (prefabName != null)
        {


            // With LoadOnDemandFX set, only the name is stored and nothing is loaded now; the
            // Prefab getter loads it later.
            if (loadOnDemand)
            {
                mLoadOnDemand = prefabName;
                mPrefab = null;
            }
            else
            {
                mPrefab = FUtil.LoadPrefab(prefabName);
                // An immediate load that fails either falls back to deferred loading
                // (LoadIfAvailable) or rejects the whole tag at once.
                if (mPrefab == null)
                {
                    if (FConfigCore.LoadIfAvailable)
                    {
                        mLoadOnDemand = prefabName;
                        mPrefab = null;
                    }
                    else
                        return false;
                }
            }
            // The name is recorded whether the prefab loaded now or was deferred, so ToString and
            // PrefabName still report it.
            mPrefabName = prefabName;
        }
        mProtoUnitName = root.GetAttrib("ProtoUnit", mProtoUnitName);
        mGOTree = root.GetAttrib("GOTree");

        // This only reports an error; parsing continues, and the next check decides whether the
        // tag is rejected.
        if (string.IsNullOrEmpty(prefabName) && string.IsNullOrEmpty(mGOTree) && string.IsNullOrEmpty(mProtoUnitName))
        {
            root.Error("Spawn tag has neither a prefab or GOTree or ProtoUnit defined!");
        }
        
        // Rejects the tag when no prefab object exists, on-demand loading is off, and no GOTree
        // attribute was given. A prefab deferred only through LoadIfAvailable therefore still
        // needs a GOTree to pass here.
        if (mPrefab == null && !loadOnDemand && mGOTree == null)
            return false;

        mLifespan = root.GetAttrib("Lifespan", mLifespan);
        mLifespanFadeTime = root.GetAttrib("LifespanFadeTime", mLifespanFadeTime);
        mLifespanLingerTime = root.GetAttrib("LifespanLingerTime", mLifespanLingerTime);

        // SpawnAt is read with an explicit null default, so a second load does not keep a previous
        // value the way the other fields would.
        mSpawnAt = root.GetAttrib("SpawnAt", (string)null);

        mUIZOffset = root.GetAttrib("UIZOffset", mUIZOffset);

        mOffset = root.GetAttrib("Offset", mOffset);
        mUnique = root.GetAttrib("Unique", mUnique);
        mOrientAroundY = root.GetAttrib("OrientAroundY", mOrientAroundY);
        mOrientFacing = root.GetAttrib("OrientFacing", mOrientFacing);
        mIgnorePrefabRotation = root.GetAttrib("IgnorePrefabRotation", mIgnorePrefabRotation);
        mParentRotation = root.GetAttrib("ParentRotation", mParentRotation);
        mUnitRotation = root.GetAttrib("UnitRotation", mUnitRotation);
        mBillboardTrackY = root.GetAttrib("BillboardTrackY", mBillboardTrackY);
        mVirtualAttachmentAutoKill = root.GetAttrib("VirtualAttachmentAutoKill", mVirtualAttachmentAutoKill);
        mRandomizeYRotation = root.GetAttrib("RandomizeYRotation", mRandomizeYRotation);
        mMinScale = root.GetAttrib("MinScale", mMinScale);
        mMaxScale = root.GetAttrib("MaxScale", mMaxScale);
        FlipX = root.GetAttrib("FlipX", FlipX);

        // Resetting to None fixes the starting value handed by ref to TryParse; mColorXformMode is
        // passed without a reset and starts from its current value.
        mAttachMode = FAttachMode.None;
        FEnum.TryParse(root.GetAttrib("AttachMode"), ref mAttachMode);
        FEnum.TryParse(root.GetAttrib("ColorXformMode"), ref mColorXformMode);
        mOffsetTowardCamera = root.GetAttrib("OffsetTowardCamera", mOffsetTowardCamera);


        // Non-unique spawns always get a finite life. Omitting Lifespan leaves -1, and
        // Lifespan="0" is below Single.Epsilon, so both become 10; Lifespan="2.5" is kept. A
        // Unique tag keeps -1.
        if (!mUnique && mLifespan < Single.Epsilon)
        {
            mLifespan = 10;
        }

        return true;
    }
}

#endregion

#region Call Method Tags

/// <summary>
/// Names a method to invoke and an ordered list of boxed arguments built from the tag's XML.
/// </summary>
public class FAnimTagCallMethod : FAnimTag
{

    public string MethodName
    {
        get { return mMethodName; }
    }

    public object[] Params
    {
        get { return mParams; }
    }

    protected string mMethodName;
    protected object[] mParams;

    public FAnimTagCallMethod()
        : base(AnimTagTypes.CallMethod)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // A missing or empty Name rejects the tag before any parameters are read.
        mMethodName = root.GetAttrib("Name");
        if (string.IsNullOrEmpty(mMethodName))
        {
            return false;
        }
        var paramList = new List<object>();

        // The four single-attribute forms are appended in a fixed order (string, float, int,
        // bool), regardless of their order in the XML. The bool returned by the ref overload
        // decides whether each one is added.
        string stringParam = root.GetAttrib("StringParam");
        if (stringParam != null)
        {
            paramList.Add(stringParam);
        }

        float floatParam = 0f;
        if (root.GetAttrib("FloatParam", ref floatParam))
        {
            paramList.Add(floatParam);
        }

        int intParam = 0;
        if (root.GetAttrib("IntParam", ref intParam))
        {
            paramList.Add(intParam);
        }

        bool boolParam = false;
        if (root.GetAttrib("BoolParam", ref boolParam))
        {
            paramList.Add(boolParam);
        }

        // Child elements come after the attribute forms, in document order. StringParam="a" plus a
        // child IntParam with Value="3" yields ["a", 3]. Elements with other names and non-element
        // nodes are skipped.
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                // The NodeType check above guarantees this cast yields an element, not null.
                XmlElement el = node as XmlElement;
                if (el.Name == "StringParam")
                {
                    paramList.Add(el.GetAttrib("Value"));
                }
                else if (el.Name == "FloatParam")
                {
                    paramList.Add(el.GetAttrib("Value", 0f));
                }
                else if (el.Name == "IntParam")
                {
                    paramList.Add(el.GetAttrib("Value", 0));
                }
                else if (el.Name == "BoolParam")
                {
                    paramList.Add(el.GetAttrib("Value", false));
                }
            }
        }

        // An empty list becomes null rather than a zero-length array, so consumers must handle a
        // null Params.
        if (paramList.Count > 0)
        {
            mParams = paramList.ToArray();
        }
        else
        {
            mParams = null;
        }

        return true;
    }
}

#endregion

#region Impact Effect Tag

/// <summary>
/// Names an impact effect plus flags for where and how it is placed. The flags are public fields,
/// so they can also be changed after loading.
/// </summary>
public class FAnimTagImpactEffect : FAnimTag
{
    public string ImpactEffectName
    {
        get { return mImpactEffectName; }
    }

    /// <summary>
    /// Defaults to true, unlike the other flags, and LoadXml keeps true when the attribute is
    /// absent.
    /// </summary>
    public bool DoTargetDistanceCheck = true;

    public bool Attach;
    public bool OnTarget;
    public bool FirstTargetOnly;
    public Vector3 Offset;
    public bool Track;

    protected string mImpactEffectName;

    public FAnimTagImpactEffect() : base(AnimTagTypes.ImpactEffect)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // The effect name is the only required attribute; without it the tag is rejected and the
        // flags below are left unread.
        mImpactEffectName = root.GetAttrib("ImpactEffectName");
        if (string.IsNullOrEmpty(mImpactEffectName))
        {
            return false;
        }

        OnTarget = root.GetAttrib("OnTarget", OnTarget);
        FirstTargetOnly = root.GetAttrib("FirstTargetOnly", FirstTargetOnly);
        Attach = root.GetAttrib("Attach", Attach);
        Offset = root.GetAttrib("Offset", Offset);
        Track = root.GetAttrib("Track", Track);
        DoTargetDistanceCheck = root.GetAttrib("DoTargetDistanceCheck", DoTargetDistanceCheck);

        return true;
    }
}

#endregion

#region Power FX Tags

/// <summary>
/// Power charge tag: an optional bone name plus an override of the base Primary property, backed by
/// its own field.
/// </summary>
public class FAnimTagPowerChargeEffect : FAnimTag
{
    public string Bone
    {
        get { return mBone; }
    }

    public override bool Primary
    {
        get { return mPrimary; }
    }

    protected string mBone;
    protected bool mPrimary;

    public FAnimTagPowerChargeEffect()
        : base(AnimTagTypes.PowerChargeEffect)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mBone = root.GetAttrib("Bone");

        // The literal true default means Primary holds unless the XML explicitly says
        // Primary="false".
        mPrimary = root.GetAttrib("Primary", true);

        return true;
    }
}

/// <summary>
/// Same shape as the charge tag but with a launch bone; Primary also defaults to true.
/// </summary>
public class FAnimTagPowerStartEffect : FAnimTag
{
    public string LaunchBone
    {
        get { return mLaunchBone; }
    }

    public override bool Primary
    {
        get { return mPrimary; }
    }

    protected string mLaunchBone;
    protected bool mPrimary;

    public FAnimTagPowerStartEffect()
        : base(AnimTagTypes.PowerStartEffect)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mLaunchBone = root.GetAttrib("LaunchBone");

        mPrimary = root.GetAttrib("Primary", true);

        return true;
    }
}

/// <summary>
/// End-of-power tag. FinishTargetEffectsOnRemove, like Primary, is true unless the XML sets it
/// false.
/// </summary>
public class FAnimTagPowerEndEffect : FAnimTag
{
    public string Bone
    {
        get { return mBone; }
    }

    public override bool Primary
    {
        get { return mPrimary; }
    }

    public bool FinishTargetEffectsOnRemove
    {
        get { return mFinishTargetEffectsOnRemove; }
    }

    protected string mBone;
    protected bool mPrimary;
    protected bool mFinishTargetEffectsOnRemove;

    public FAnimTagPowerEndEffect()
        : base(AnimTagTypes.PowerEndEffect)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mBone = root.GetAttrib("Bone");
        mPrimary = root.GetAttrib("Primary", true);
        mFinishTargetEffectsOnRemove = root.GetAttrib("FinishTargetEffectsOnRemove", true);
        return true;
    }
}

#endregion

#region React Tags

/// <summary>
/// A named react marker. One flag encodes whether it is a start or an end.
/// </summary>
public class FAnimTagReact : FAnimTag
{
    public string Name
    {
        get { return mName; }
    }

    public bool Start
    {
        get { return mStart; }
    }

    /// <summary>
    /// Derived from mStart, so Start and End can never both be true or both be false.
    /// </summary>
    public bool End
    {
        get { return !mStart; }
    }

    protected string mName = "";
    protected bool mStart = true;

    public FAnimTagReact()
        : base(AnimTagTypes.React)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // An absent Name keeps the empty-string initializer rather than null.
        mName = root.GetAttrib("Name", mName);

        mStart = root.GetAttrib("Start", mStart);

        return true;
    }
}

#endregion

#region Work Tag

/// <summary>
/// Work tag: launch bone plus a Primary override that defaults to true.
/// </summary>
public class FAnimTagWork : FAnimTag
{
    public string LaunchBone
    {
        get { return mLaunchBone; }
    }

    public override bool Primary
    {
        get { return mPrimary; }
    }

    protected string mLaunchBone;
    protected bool mPrimary;

    public FAnimTagWork()
        : base(AnimTagTypes.Work)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mLaunchBone = root.GetAttrib("LaunchBone");

        mPrimary = root.GetAttrib("Primary", true);

        return true;
    }
}

#endregion

#region Attack Tags

/// <summary>
/// Attack tag whose payload is built from an optional AttackInfo child element.
/// </summary>
public class FAnimTagAttack : FAnimTag
{
    public FAttackInfo AttackInfo { get; protected set; }

    public FAnimTagAttack()
        : base(AnimTagTypes.Attack)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // Without an AttackInfo child the tag still loads, and AttackInfo stays null.
        XmlElement attackElem = root.GetChild("AttackInfo");
        if (attackElem != null)
        {
            AttackInfo = FAttackInfo.CreateFromXml(attackElem);
        }

        return true;
    }
}

/// <summary>
/// Carries only a launch bone; the current property value is passed as the fallback when the
/// attribute is absent.
/// </summary>
public class FAnimTagFakeAttack : FAnimTag
{
    public string LaunchBone { get; protected set; }

    public FAnimTagFakeAttack()
        : base(AnimTagTypes.FakeAttack)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        LaunchBone = root.GetAttrib("LaunchBone", LaunchBone);

        return true;
    }
}

/// <summary>
/// Heal tag with the same single launch-bone setting as the fake attack.
/// </summary>
public class FAnimTagHeal : FAnimTag
{
    public string LaunchBone { get; protected set; }

    public FAnimTagHeal()
        : base(AnimTagTypes.Heal)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        LaunchBone = root.GetAttrib("LaunchBone", LaunchBone);

        return true;
    }
}
#endregion

#region Footstep Tag

/// <summary>
/// Footstep tag: a bone plus two distances, read with fixed defaults rather than field
/// initializers.
/// </summary>
public class FAnimTagFootstep : FAnimTag
{
    public string Bone
    {
        get { return mBone; }
    }

    public float WarnDistance
    {
        get { return mWarnDistance; }
    }

    public float StompDistance
    {
        get { return mStompDistance; }
    }

    protected string mBone;
    protected float mWarnDistance;
    protected float mStompDistance;

    public FAnimTagFootstep()
        : base(AnimTagTypes.Footstep)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mBone = root.GetAttrib("Bone");
        // Absent attributes give a warn distance of 1 and a stomp distance of 0.5.
        mWarnDistance = root.GetAttrib("WarnDistance", 1f);
        mStompDistance = root.GetAttrib("StompDistance", 0.5f);

        return true;
    }
}

#endregion

#region Detach SkinnedAttachment

/// <summary>
/// Shared base for the detach tags. Each subclass passes its own tag type and calls this LoadXml
/// first, so OnTarget is read for all three.
/// </summary>
public class FAnimTagDetachSkinnedAttachmentBase : FAnimTag
{
    public bool OnTarget;

    public FAnimTagDetachSkinnedAttachmentBase(AnimTagTypes tagType)
        : base(tagType)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        OnTarget = root.GetAttrib("OnTarget", OnTarget);
        return true;
    }
}


/// <summary>
/// Detaches by a single name. The name is not required, so it may be null after loading.
/// </summary>
public class FAnimTagDetachSkinnedAttachment : FAnimTagDetachSkinnedAttachmentBase
{

    public string Name
    {
        get { return mName; }
    }

    protected string mName;

    public FAnimTagDetachSkinnedAttachment()
        : base(AnimTagTypes.DetachSkinnedAttachment)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mName = root.GetAttrib("Name");

        return true;
    }
}

/// <summary>
/// Gathers tag names from the element's own Name attribute and from nested Tag children.
/// </summary>
public class FAnimTagDetachSkinnedAttachmentsByTag : FAnimTagDetachSkinnedAttachmentBase
{
    public List<string> TagNames
    {
        get { return mTagNames; }
    }

    protected List<string> mTagNames = new List<string>();

    public FAnimTagDetachSkinnedAttachmentsByTag()
        : base(AnimTagTypes.DetachSkinnedAttachmentsByTag)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // Allow the XML format to be the short way:
        // <Tag Name = "Platform" />
        // ... OR:
        // <Tag>
        //      <Tag Name="Platform"/>
        // </Tag>

        string tagName = root.GetAttrib("Name");
        // Empty or missing names are skipped in both forms. Duplicates are not removed, and the
        // list is appended to rather than replaced.
        if (!string.IsNullOrEmpty(tagName))
        {
            mTagNames.Add(tagName);
        }

        // Child elements not named Tag are ignored, so only the nested Tag form adds names here.
        foreach (XmlElement tagElement in root.Elements())
        {
            if (tagElement.Name == "Tag")
            {
                tagName = tagElement.GetAttrib("Name");
                if (!string.IsNullOrEmpty(tagName))
                {
                    mTagNames.Add(tagName);
                }
            }
        }

        return true;
    }
}

/// <summary>
/// Count keeps -1 unless the XML gives one.
/// </summary>
public class FAnimTagDetachSkinnedAttachments : FAnimTagDetachSkinnedAttachmentBase
{
    public int Count = -1;

    public FAnimTagDetachSkinnedAttachments()
        : base(AnimTagTypes.DetachSkinnedAttachments)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Count = root.GetAttrib("Count", Count);

        return true;
    }
}

#endregion

#region Target Tags

/// <summary>
/// Names an animation; the name is not validated and may be null.
/// </summary>
public class FAnimTagTargetAnimation : FAnimTag
{
    public string Animation
    {
        get { return mAnimation; }
    }

    protected string mAnimation;

    public FAnimTagTargetAnimation()
        : base(AnimTagTypes.TargetAnimation)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mAnimation = root.GetAttrib("Animation");

        return true;
    }
}

#endregion

#region LaunchProjectile

/// <summary>
/// Launch bone and landing event name, both optional and null when absent.
/// </summary>
public class FAnimTagLaunchProjectile : FAnimTag
{
    public string LaunchBone { get; protected set; }
    public string OnLandedEvent { get; protected set; }

    public FAnimTagLaunchProjectile()
        : base(AnimTagTypes.LaunchProjectile)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        LaunchBone = root.GetAttrib("LaunchBone");
        OnLandedEvent = root.GetAttrib("OnLandedEvent");

        return true;
    }
}

#endregion

#region Sequence

/// <summary>
/// Carries only a sequence name, null when absent.
/// </summary>
public class FAnimTagSequence : FAnimTag
{
    public string Name { get; protected set; }

    public FAnimTagSequence()
        : base(AnimTagTypes.Sequence)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Name = root.GetAttrib("Name");

        return true;
    }
}

#endregion


#region Block


/// <summary>
/// Block tag flags and a fixed delay, all public fields that keep their type defaults (false, 0)
/// when absent.
/// </summary>
public class FAnimTagBlock : FAnimTag
{
    public bool Unblock;

    public bool DisableProjectileEarlyExit;

    public bool DisableAttackEarlyExit;

    public float FixedDelay;

    public FAnimTagBlock() : base(AnimTagTypes.Block)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Unblock = root.GetAttrib("Unblock", Unblock);
        FixedDelay = root.GetAttrib("FixedDelay", FixedDelay);
        DisableProjectileEarlyExit = root.GetAttrib("DisableProjectileEarlyExit", DisableProjectileEarlyExit);
        DisableAttackEarlyExit = root.GetAttrib("DisableAttackEarlyExit", DisableAttackEarlyExit);

        return true;
    }
}

#endregion

#region Equip

/// <summary>
/// This tag and the collider and end-action tags below read nothing beyond the base: the tag type
/// alone carries their meaning.
/// </summary>
public class FAnimTagEquip : FAnimTag
{
    public FAnimTagEquip() : base(AnimTagTypes.Equip)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }


        return true;
    }
}

#endregion

#region Enable Collider

public class FAnimTagEnableCollider : FAnimTag
{
    public FAnimTagEnableCollider()
        : base(AnimTagTypes.EnableCollider)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }


        return true;
    }
}

#endregion

#region Disable Collider

public class FAnimTagDisableCollider : FAnimTag
{
    public FAnimTagDisableCollider()
        : base(AnimTagTypes.DisableCollider)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }


        return true;
    }
}

#endregion


#region End Action

public class FAnimTagEndAction : FAnimTag
{
    public FAnimTagEndAction() : base(AnimTagTypes.EndAction)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        return true;
    }
}

#endregion

#region StartSlide
/// <summary>
/// Slide distance and velocity, each 0 unless the XML gives a value.
/// </summary>
public class FAnimTagStartSlide : FAnimTag
{
    public float Distance;
    public float Velocity;

    public FAnimTagStartSlide() : base(AnimTagTypes.StartSlide)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Distance = root.GetAttrib("Distance", Distance);
        Velocity = root.GetAttrib("Velocity", Velocity);

        return true;
    }
}
#endregion

#region ModifyDamageResistance

/// <summary>
/// Multiply and Set keep -1 when their attributes are absent, and DamageType stays null.
/// </summary>
public class FAnimTagModifyDamageResistance : FAnimTag
{
    public string DamageType;
    public float Multiply = -1;
    public float Set = -1;

    public FAnimTagModifyDamageResistance() : base(AnimTagTypes.ModifyDamageResistance)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Multiply = root.GetAttrib("Multiply", Multiply);
        DamageType = root.GetAttrib("DamageType", DamageType);
        Set = root.GetAttrib("Set", Set);

        return true;
    }
}
#endregion

#region Drop Gear

/// <summary>
/// Offset, force and angular velocity for dropped gear, each parsed from an "x,y,z" string.
/// </summary>
public class FAnimTagDropGear : FAnimTag
{
    public Vector3 DropOffset;
    public Vector3 DropForce;
    public Vector3 DropAngularVelocity;

    public FAnimTagDropGear() : base(AnimTagTypes.DropGear)
    {
        DropOffset = Vector3.zero;
        DropForce = Vector3.zero;
        DropAngularVelocity = Vector3.zero;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // XmlElement.GetAttribute returns an empty string, not null, for a missing attribute, so
        // the Split calls below cannot hit a null.
        var offsetNode = root.GetAttribute("DropOffset");
        var forceNode = root.GetAttribute("DropForce");
        var avNode = root.GetAttribute("DropAngularVelocity");

        // Splitting an empty string gives a single empty element, so an absent attribute fails the
        // length-3 checks and that vector stays zero.
        var offStrings = offsetNode.Split(',');
        var forceStrings = forceNode.Split(',');
        var avStrings = avNode.Split(',');

        // Only exactly three parts are parsed. "0,1.5,-2" becomes (0, 1.5, -2), while "1,2" is
        // ignored. A non-numeric part makes float.Parse throw, which leaves LoadXml by exception,
        // not by returning false.
        if (offStrings.Length == 3)
        {
            // The invariant culture makes "." the decimal separator on every system locale, which
            // the comma-separated format needs.
            float x = float.Parse(offStrings[0], CultureInfo.InvariantCulture);
            float y = float.Parse(offStrings[1], CultureInfo.InvariantCulture);
            float z = float.Parse(offStrings[2], CultureInfo.InvariantCulture);
            // Set mutates the struct in place; this works because DropOffset is a field, not a
            // property returning a copy.
            DropOffset.Set(x, y, z);
        }

        if (forceStrings.Length == 3)
        {
            float x = float.Parse(forceStrings[0], CultureInfo.InvariantCulture);
            float y = float.Parse(forceStrings[1], CultureInfo.InvariantCulture);
            float z = float.Parse(forceStrings[2], CultureInfo.InvariantCulture);
            DropForce.Set(x, y, z);
        }

        if (avStrings.Length == 3)
        {
            float x = float.Parse(avStrings[0], CultureInfo.InvariantCulture);
            float y = float.Parse(avStrings[1], CultureInfo.InvariantCulture);
            float z = float.Parse(avStrings[2], CultureInfo.InvariantCulture);
            DropAngularVelocity.Set(x, y, z);
        }
        return true;
    }
}

#endregion
