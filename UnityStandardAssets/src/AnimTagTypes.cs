/// <summary>
/// Lists the kinds of animation tag, each linked by an attribute to an FAnimTag class, plus an
/// Unknown member; a second enum lists animation types.
/// </summary>
public enum AnimTagTypes
{
    /// <summary>
    /// Every member except Unknown carries a CreatesAttribute that names its FAnimTag class; the
    /// members take implicit values from 0 (Work) to 31 (KnockAwayUnits).
    /// </summary>
    [CreatesAttribute(typeof(FAnimTagWork))]
    Work,
    [CreatesAttribute(typeof(FAnimTagAttack))]
    Attack,
    [CreatesAttribute(typeof(FAnimTagFakeAttack))]
    FakeAttack,
    [CreatesAttribute(typeof(FAnimTagHeal))]
    Heal,
    [CreatesAttribute(typeof(FAnimTagSound))]
    Sound,
    [CreatesAttribute(typeof(FAnimTagSpawn))]
    Spawn,
    [CreatesAttribute(typeof(FAnimTagData))]
    Data,
    [CreatesAttribute(typeof(FAnimTagCallMethod))]
    CallMethod,
    [CreatesAttribute(typeof(FAnimTagImpactEffect))]
    ImpactEffect,
    [CreatesAttribute(typeof(FAnimTagPowerChargeEffect))]
    PowerChargeEffect,
    [CreatesAttribute(typeof(FAnimTagPowerStartEffect))]
    PowerStartEffect,
    [CreatesAttribute(typeof(FAnimTagPowerEndEffect))]
    PowerEndEffect,
    [CreatesAttribute(typeof(FAnimTagReact))]
    React,
    [CreatesAttribute(typeof(FAnimTagFootstep))]
    Footstep,
    [CreatesAttribute(typeof(FAnimTagDetachSkinnedAttachment))]
    DetachSkinnedAttachment,
    [CreatesAttribute(typeof(FAnimTagDetachSkinnedAttachmentsByTag))]
    DetachSkinnedAttachmentsByTag,
    [CreatesAttribute(typeof(FAnimTagDetachSkinnedAttachments))]
    DetachSkinnedAttachments,
    [CreatesAttribute(typeof(FAnimTagTargetAnimation))]
    TargetAnimation,
    [CreatesAttribute(typeof(FAnimTagLaunchProjectile))]
    LaunchProjectile,
    [CreatesAttribute(typeof(FAnimTagSequence))]
    Sequence,
    [CreatesAttribute(typeof(FAnimTagBlock))]
    Block,
    [CreatesAttribute(typeof(FAnimTagEquip))]
    Equip,
    [CreatesAttribute(typeof(FAnimTagDropGear))]
    DropGear,
    [CreatesAttribute(typeof(FAnimTagEnableCollider))]
    EnableCollider,
    [CreatesAttribute(typeof(FAnimTagDisableCollider))]
    DisableCollider,
    [CreatesAttribute(typeof(FAnimTagEndAction))]
    EndAction,
    [CreatesAttribute(typeof(FAnimTagStartSlide))]
    StartSlide,
    [CreatesAttribute(typeof(FAnimTagModifyDamageResistance))]
    ModifyDamageResistance,
    [CreatesAttribute(typeof(FAnimTagSetBone))]
    SetBone,
    [CreatesAttribute(typeof(FAnimTagBreakBreakables))]
    BreakBreakables,
    [CreatesAttribute(typeof(FAnimTagInterruptOverride))]
    InterruptOverride,
    [CreatesAttribute(typeof(FAnimTagKnockAwayUnits))]
    KnockAwayUnits,

    /// <summary>
    /// Set explicitly to -1, so it lies outside the 0 to 31 range and shifts no other value.
    /// </summary>
    Unknown = -1,
}

/// <summary>
/// Separate from AnimTagTypes, with values 0 (Idle) to 9 (Open), so shared names differ in value:
/// Attack is 2 here but 1 in AnimTagTypes.
/// </summary>
public enum AnimTypes
{
    Idle,
    Walk,
    Attack,
    Hit,
    Death,
    Bored,
    Summon,
    IdleHurt,
    Equip,
    Open,
}
