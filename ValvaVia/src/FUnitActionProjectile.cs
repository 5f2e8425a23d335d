/*
 * Runs a projectile unit from launch to impact as a small state machine. The constructor records
 * owner, target, spell and attack data, rolls a scatter offset and runs one tiny update. On the
 * first update Start places the projectile at the owner, may swap a dummy-tagged target for a
 * proxy, and sets up the arc. After that, each Move update tracks the target, tests impact radius,
 * range and tile or unit collisions, then steers and advances along a parabola. PreFinish becomes
 * Finish one update later, and Finish and Fail tear the projectile down. mTargetID and
 * mTargetIsProxy are read and rewritten by Start, CollideWithSomething, SetState and
 * DestroyProxyTarget alike.
 */
using System;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionProjectile : FUnitAction
{
    [SaveEnum]
    public enum States
    {
        None,
        Move,
        PreFinish,
        Finish,
        Fail
    };

    /// <summary>
    /// ID of the launching unit, or -1 when the constructor got no owner; Start gives up when this
    /// unit can't be found.
    /// </summary>
    public int OwnerUnitID { get { return mOwnerUnitID; } }
    public Vector3 Direction { get { return mDirection; } }
    public override bool IsSuccess
    {
        get
        {
            return mState == States.Finish;
        }
    }

    public override bool IsFail
    {
        get
        {
            return mState == States.Fail;
        }
    }

    /// <summary>
    /// -1 means no owner or no target; GetTargetUnit returns null for any negative target ID.
    /// </summary>
    protected int mOwnerUnitID = -1;
    protected int mTargetID = -1;
    /// <summary>
    /// True while mTargetID points at a dummy set up by SetupTargetProxy; DestroyProxyTarget
    /// removes that dummy only while this is set.
    /// </summary>
    protected bool mTargetIsProxy = false;
    /// <summary>
    /// Aim point, refreshed from a real target's impact position; if the target disappears, the
    /// projectile keeps flying to the last value.
    /// </summary>
    protected Vector3 mLastTargetPosition = Vector3.zero;
    /// <summary>
    /// Random XZ offset added to the aim point each Move update, so a scattered shot lands beside
    /// the target.
    /// </summary>
    protected Vector3 mScatterOffset = Vector3.zero;
    protected States mState = States.None;
    protected float mLastTargetDistance = float.MaxValue;
    protected Vector3 mDirection = Vector3.zero;
    protected float mSpeed = 0.0f;
    protected Vector3 mStartPosition = Vector3.zero;
    protected FSpell mSpell = null;
    protected FAttackInfo mAttackInfo = null;
    protected float mDistanceTraveled = 0;
    /// <summary>
    /// Horizontal distance measured once in Start; arc progress is mDistanceTraveled divided by
    /// this.
    /// </summary>
    protected float mEstimatedTotalDistance = 0;
    /// <summary>
    /// Arc peak above the straight start-to-target line; for example, 10 units with
    /// ProjectileHeightFactor 0.2 gives 2.
    /// </summary>
    protected float mMaxHeight = 0;
    //Pre-update time slice so arrow's visual direction is correct before the animation frame is rendered
    protected const float cProjectilePreUpdate = 0.001f;

    public FUnitActionProjectile()
    {
    }

    public FUnitActionProjectile(FUnit unit, FUnit ownerUnit, FUnit targetUnit, FSpell spell, FAttackInfo attackInfo) : base(unit, -1)
    {
        if (ownerUnit != null)
        {
            mOwnerUnitID = ownerUnit.ID;
        }
        mSpell = spell;
        mAttackInfo = attackInfo;
        // mAttackInfo must already be assigned here, or CalculateScatter returns zero.
        mScatterOffset = CalculateScatter();
        mSpeed = unit.ProtoUnit.ProjectileSpeed;
        if (targetUnit != null)
        {
            mTargetID = targetUnit.ID;
            mLastTargetPosition = targetUnit.GetAttackImpactPosition();
        }
        // Runs one update of cProjectilePreUpdate seconds immediately; if IsFirstUpdate is set
        // this also runs Start and a first tiny move.
        OnUpdate(cProjectilePreUpdate);
    }

    public override void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "Projectile: ID=" + ID + ", State=" + mState);
    }

    public override FUnit GetTargetUnit()
    {
        if (mTargetID < 0)
        {
            return null;
        }
        return Unit.World.GetUnit(mTargetID);
    }

    /// <summary>
    /// Runs the side effects of entering newState and only then stores it; Move, PreFinish and None
    /// only change mState.
    /// </summary>
    public void SetState(States newState)
    {
        FUnit targetUnit = Unit.World.GetUnit(mTargetID);
        switch (newState)
        {
            case States.Finish:
                {
                    bool spellApplySuccessful = false;
                    // Applies the spell to the live target if one exists; otherwise, if the spell
                    // asks for it, to a temporary dummy that is queued for removal after applying.
                    if (mSpell != null)
                    {
                        FUnit dummy = null;
                        FSpellTargetData spellTargetData = new FSpellTargetData();
                        if (targetUnit != null)
                        {
                            spellTargetData.AddTarget(targetUnit.SimID, Unit.World);
                        }
                        else if (mSpell.MakeFakeTargetIfNoTargetOnImpact)
                        {
                            FPlayer enemyPlayer = null;
                            // Uses the first player in the world's list that this projectile's
                            // player treats as an enemy; with none, the spell is checked with no
                            // targets.
                            for (int i = 0; i < Unit.World.NumberPlayers; i++)
                            {
                                if (Unit.Player.IsEnemy(Unit.World.Players[i]))
                                {
                                    enemyPlayer = Unit.World.Players[i];
                                    break;
                                }
                            }
                            if (enemyPlayer != null)
                            {
                                dummy = Unit.World.CreateUnit(FProtoUnitManager.GetProtoUnit("BaseAttackDummy"), enemyPlayer.Name, Unit.SimPosition, FAnim2DEntry.AnimFacing.Up, true, "");
                                if (dummy != null)
                                {
                                    spellTargetData.AddTarget(dummy.SimID, Unit.World);
                                }
                            }
                        }
                        spellTargetData.CameraID = Unit.PlayerID;
                        spellTargetData.SourceID = Unit.SimID;
                        if (mAttackInfo != null)
                        {
                            spellTargetData.AttackInfo = mAttackInfo;
                        }
                        // Apply runs only when CanApply returns Success; in every other case
                        // spellApplySuccessful stays false.
                        if (mSpell.CanApply(Unit.World, FRandom.Generic, spellTargetData) == FSpell.CanApplyStatus.Success)
                        {
                            spellApplySuccessful = mSpell.Apply(Unit.World, spellTargetData, false);
                        }
                        
                        if (dummy != null)
                        {
                            Unit.World.QueueUnitForRemoval(dummy);
                        }
                    }
                    // The attack's impact effect is the fallback, shown only when there was no
                    // spell or the spell did not apply.
                    if (!spellApplySuccessful && mAttackInfo != null)
                    {
                        Unit.SpawnImpactEffect(mAttackInfo.ImpactFX);
                    }
                    if (!string.IsNullOrEmpty(Unit.ProtoUnit.DeathFX))
                    {
                        //NOTE: unit might be dying because of being hit by a projectile
                        FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(Unit.ProtoUnit.DeathFX);
                        if (impactEffect != null)
                        {
                            //NOTE: impact is already on own unit, so don't spawn sound on target
                            impactEffect.SpawnOnTarget(null, Unit);
                        }
                    }
                    // The proxy dummy is removed before the projectile itself, because the
                    // projectile's removal is only queued.
                    DestroyProxyTarget();
                    DestroyProjectile();
                }
                break;
            case States.Fail:
                DestroyProxyTarget();
                DestroyProjectile();
                break;
        }
        mState = newState;
    }

    /// <summary>
    /// Pins the GameObject at the projectile's visual position and hides every renderer except
    /// trails and particle systems, so trails can finish. A smooth trail fades over its own
    /// lifetime, and the object lingers 5 seconds before removal. The object is then detached from
    /// the unit, and the unit is queued for removal.
    /// </summary>
    protected void DestroyProjectile()
    {
        GameObject go = Unit.GO;
        if (go != null)
        {
            go.transform.position = Unit.VisPosition;
            FFadeLifespanGame fadeLifespan = go.AddComponent<FFadeLifespanGame>();
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; ++i)
                {
                    Renderer renderer = renderers[i];
                    if (!(renderer is TrailRenderer) && !(renderer is ParticleSystemRenderer))
                    {
                        renderer.enabled = false;
                    }
                }
            }
            SmoothTrail smoothTrail = go.GetComponentInChildren<SmoothTrail>();
            if (smoothTrail != null)
            {
                float lifetime = smoothTrail.TrailData.Lifetime;
                smoothTrail.gameObject.FadeLifespan(0.0f, lifetime, 0.1f);
            }
            fadeLifespan.FadeDelay = 0;
            fadeLifespan.FadeTime = 0;
            fadeLifespan.Linger = 5.0f;
            Unit.GO = null;
        }
        FApp.World.QueueUnitForRemoval(Unit);
    }

    /// <summary>
    /// Removes the target only while it is a proxy that still carries the attack-dummy tag; an
    /// untagged unit just clears the flag and stays the target.
    /// </summary>
    protected void DestroyProxyTarget()
    {
        if (!mTargetIsProxy)
        {
            return;
        }
        FUnit unit = Unit.World.GetUnit(mTargetID);
        if (unit == null)
        {
            return;
        }
        //NOTE: hacky way to make sure we don't kill actual dummies
        if (!unit.IsTag(FSimTagManager.AttackDummyTagID))
        {
            mTargetIsProxy = false;
            return;
        }
        FApp.World.QueueUnitForRemoval(unit);
        mTargetID = -1;
        mTargetIsProxy = false;
    }

    /// <summary>
    /// Returns false when the owner or target is missing; mState then stays None, so later updates
    /// run no switch case.
    /// </summary>
    protected virtual bool Start()
    {
        FUnit ownerUnit = Unit.World.GetUnit(mOwnerUnitID);
        FUnit targetUnit = Unit.World.GetUnit(mTargetID);
        if (ownerUnit == null || targetUnit == null)
        {
            return false;
        }
        // A dummy-tagged target is replaced by a proxy; if proxy creation fails, the original
        // target is kept.
        bool isProxyTarget = targetUnit.IsTag(FSimTagManager.AttackDummyTagID);
        if (isProxyTarget)
        {
            FUnit newTargetUnit = SetupTargetProxy(targetUnit);
            if (newTargetUnit != null)
            {
                targetUnit = newTargetUnit;
            }
        }
        mStartPosition = ownerUnit.SimPosition;
        if (mSpell != null && !string.IsNullOrEmpty(mSpell.LaunchBone))
        {
            Transform tr = ownerUnit.FindBoneRecursive(mSpell.LaunchBone);
            if (tr != null)
            {
                // Adds the bone's local offset to the owner's sim position; the bone's world
                // position is not used.
                mStartPosition += tr.localPosition;
            }
        }
        Unit.SetSimPosition(mStartPosition, true);
        if (Unit.GO != null)
        {
            Unit.GO.ResetParticleSystemsAndTrailsRecursive();
        }
        if (Unit.HasAnimation("Idle"))
        {
            Unit.PlayAnim("Idle", ID, true);
        }
        mLastTargetPosition = targetUnit.GetAttackImpactPosition();
        mDirection = targetUnit.GetAttackImpactPosition() - Unit.SimPosition;
        // Distance is measured in XZ only, so height differences do not count toward impact or the
        // arc estimate.
        mLastTargetDistance = mDirection.magnitudeXZ();
        mEstimatedTotalDistance = mLastTargetDistance;
        if (mSpell != null)
        {
            mMaxHeight = mSpell.ProjectileHeightFactor * mEstimatedTotalDistance;
        }
        else
        {
            mMaxHeight = 0;
        }
        Unit.CopyDamageData(ownerUnit);
        // If launch already falls inside the target's impact radius, the projectile skips flight:
        // PreFinish now, Finish on the next update.
        if (mLastTargetDistance < targetUnit.ProtoUnit.ProjectileImpactRadius)
        {
            SetState(States.PreFinish);
        }
        else
        {
            SetState(States.Move);
        }
        return true;
    }

    /// <summary>
    /// Reuses a unit already flagged IsProxyTarget; otherwise it creates a BaseAttackDummy for the
    /// target's player at the target's position and facing. On success the dummy becomes the
    /// target, and the aim point is set to the original unit's sim position. Returns null only if
    /// creation fails, leaving the state untouched.
    /// </summary>
    protected FUnit SetupTargetProxy(FUnit targetUnit)
    {
        if (targetUnit == null)
        {
            return null;
        }
        FUnit newTargetUnit = targetUnit;
        if (!targetUnit.IsProxyTarget)
        {
            newTargetUnit = Unit.World.CreateUnit(FProtoUnitManager.GetProtoUnit("BaseAttackDummy"),
                targetUnit.Player.Name, targetUnit.SimPosition, targetUnit.Facing, true, "");
            if (newTargetUnit == null)
            {
                return null;
            }
        }
        newTargetUnit.IsProxyTarget = true;
        mTargetID = newTargetUnit.ID;
        mLastTargetPosition = targetUnit.SimPosition;
        mTargetIsProxy = true;
        return newTargetUnit;
    }

    public override void OnUpdate(float deltaTime)
    {
        if (IsFirstUpdate)
        {
            IsFirstUpdate = false;
            if (!Start())
            {
                return;
            }
        }
        FUnit targetUnit = Unit.World.GetUnit(mTargetID);
        switch (mState)
        {
            case States.Move:
                bool isProxyTarget = targetUnit != null && targetUnit.IsTag(FSimTagManager.AttackDummyTagID);
                // Follows a real target only when its impact point moved more than Epsilon in XZ;
                // dummy targets are never followed.
                if (targetUnit != null && !isProxyTarget && (targetUnit.GetAttackImpactPosition() - mLastTargetPosition).sqrMagnitudeXZ() > FUtil.Epsilon)
                {
                    mLastTargetPosition = targetUnit.GetAttackImpactPosition();
                }
                float distanceToImpact = Unit.GetDistanceToPoint(mLastTargetPosition + mScatterOffset);
                // With no target left, impact needs the projectile to come within Epsilon of the
                // aim point.
                float impactRadius = FUtil.Epsilon;
                if (targetUnit != null)
                {
                    impactRadius = targetUnit.ProtoUnit.ProjectileImpactRadius;
                }
                if (distanceToImpact <= impactRadius)
                {
                    SetState(States.PreFinish);
                    return;
                }
                if (mSpell != null)
                {
                    // Flight limit is the spell's maximum range plus its life-range addition. Past
                    // it, the projectile either finishes with no target, so SetState falls to the
                    // fake-target or impact-effect path, or it fails.
                    float range = mSpell.MaximumRange + mSpell.ProjectileLifeRangeAddition;
                    if (mDistanceTraveled > range)
                    {
                        if (mSpell.FinishProjectileWhenAtMaxDistance)
                        {
                            mTargetID = -1;
                            SetState(States.Finish);
                        }
                        else
                        {
                            SetState(States.Fail);
                        }
                        return;
                    }
                }
                if (CollideWithSomething())
                {
                    SetState(States.Finish);
                    return;
                }
                //NOTE: don't steer projectile if going towards proxy target, just make sure it's directly above
                if ((targetUnit == null || !targetUnit.IsTag(FSimTagManager.AttackDummyTagID)))
                {
                    mDirection = CalculateDirection(mDirection, mLastTargetPosition + mScatterOffset);
                }
                else
                {
                    // Points straight at the aim point, including height, but only when more than
                    // Epsilon away in XZ; otherwise the old direction is kept.
                    Vector3 proxyDirection = (mLastTargetPosition + mScatterOffset - Unit.SimPosition);
                    if (proxyDirection.sqrMagnitudeXZ() > FUtil.Epsilon)
                    {
                        proxyDirection.Normalize();
                        mDirection = proxyDirection;
                    }
                }
                float distanceToMove = 0;
                Vector3 newPosition = GetNewProjectilePosition(deltaTime, out distanceToMove);
                Unit.SetSimPosition(newPosition, true);
                // The travelled total is the straight step length and ignores the arc height.
                mDistanceTraveled += distanceToMove;
                break;
            // PreFinish costs one update before Finish runs.
            case States.PreFinish:
                {
                    SetState(States.Finish);
                    return;
                }
            case States.Finish:
                return;
        }
    }

    /// <summary>
    /// Moves mSpeed*deltaTime along mDirection in XZ, then replaces the height with a lerp from
    /// start to target height plus the parabola 4p(1-p) scaled by mMaxHeight. For example, p=0.5
    /// gives 1 (the full peak), p=0.25 gives 0.75, and p=0 or 1 gives 0.
    /// </summary>
    protected virtual Vector3 GetNewProjectilePosition(float deltaTime, out float distanceToMove)
    {
        distanceToMove = mSpeed * deltaTime;
        Vector3 position = mDirection * distanceToMove;
        position += Unit.SimPosition;
        float percentTraveled = Mathf.Clamp01(mDistanceTraveled / mEstimatedTotalDistance);
        float verticalOffset = -4.0f * percentTraveled * percentTraveled + 4.0f * percentTraveled;
        position.y = Mathf.Lerp(mStartPosition.y, mLastTargetPosition.y, percentTraveled) + (verticalOffset * mMaxHeight);
        return position;
    }

    protected bool CollideWithSomething()
    {
        // Only the tile under the projectile is checked, so units on neighbouring tiles are not
        // tested.
        FTile tile = Unit.World.GetTile(Unit.TilePosition);
        if (tile == null)
        {
            return false;
        }
        // A wall hit moves a proxy target to the impact point so Finish applies there; otherwise
        // the target is dropped so Finish hits nothing real.
        if (!tile.PassableToProjectiles)
        {
            FUnit targetUnit = Unit.World.GetUnit(mTargetID);
            if (mTargetIsProxy && targetUnit != null)
            {
                targetUnit.SetSimPosition(Unit.SimPosition, true);
            }
            else
            {
                mTargetID = -1;
            }
            return true;
        }
        foreach (FUnit unit in tile.Units)
        {
            if (!unit.IsAliveAndWell)
            {
                continue;
            }
            if (unit.ID == mOwnerUnitID || unit == Unit)
            {
                continue;
            }
            // Skips units allied with any of the world's control units, as well as the
            // projectile's own allies, owner, self, dead units and units that don't block
            // projectiles.
            bool isParentFaction = false;
            for(int i = 0; i < Unit.World.ControlUnits.Count; i++)
            {
                if(unit.IsAlly(Unit.World.ControlUnits[i]))
                {
                    isParentFaction = true;
                    break;
                }
            }
            if(isParentFaction)
            {
                continue;
            }
            if (Unit.IsAlly(unit))
            {
                continue;
            }
            if (!unit.BlocksProjectiles)
            {
                continue;
            }
            //NOTE: hardcoded tag for doors until we want door apply to work some other way
            bool targetWithinImpactRadius = unit.IsTag(FSimTagManager.DoorTagID);
            if (!targetWithinImpactRadius)
            {
                targetWithinImpactRadius = Unit.GetDistanceToUnit(unit) < unit.ProtoUnit.ProjectileImpactRadius;
            }
            if (targetWithinImpactRadius)
            {
                //NOTE: check spell target system to see if we can actually apply the spell to the unit we're currently colliding with
                FSpellTargetData spellTargetData = new FSpellTargetData();
                spellTargetData.AddTarget(unit.SimID, Unit.World);
                spellTargetData.CameraID = Unit.PlayerID;
                spellTargetData.SourceID = Unit.SimID;
                if (mAttackInfo != null)
                {
                    spellTargetData.AttackInfo = mAttackInfo;
                }
                // If the spell can hit this unit, or there is no spell, it becomes the real
                // target. Otherwise a proxy dummy for it is set up and moved to the projectile, so
                // Finish applies at the point of contact.
                if (mSpell == null || mSpell.CanApply(Unit.World, FRandom.Generic, spellTargetData) == FSpell.CanApplyStatus.Success)
                {
                    mTargetID = unit.ID;
                    mTargetIsProxy = false;
                }
                else
                {
                    if (!mTargetIsProxy)
                    {
                        SetupTargetProxy(unit);
                    }
                    Vector3 position = Unit.SimPosition;
                    FUnit targetUnit = GetTargetUnit();
                    if (targetUnit != null)
                    {
                        targetUnit.SetSimPosition(position, true);
                    }
                }
                // Stops at the first qualifying unit in tile.Units order.
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Both vectors are unit length, so RotateTowards turns by at most ProjectileTurnSpeed degrees
    /// per second times Unity's frame time, not the sim deltaTime. For example, 180 degrees per
    /// second at 0.033 s allows about 6 degrees per frame. A negative turn speed snaps straight to
    /// the new direction.
    /// </summary>
    protected Vector3 CalculateDirection(Vector3 oldDirection, Vector3 targetPosition)
    {
        //NOTE: normalize old direction vector so old direction percentage isn't just distance
        oldDirection.Normalize();
        Vector3 newDirection = (targetPosition - Unit.SimPosition);
        // At the aim point in XZ there is no usable direction, so the old one is kept.
        if (newDirection.sqrMagnitudeXZ() < FUtil.Epsilon)
        {
            return oldDirection; 
        }
        newDirection.Normalize();
        float turnSpeed = Unit.ProtoUnit.ProjectileTurnSpeed;
        if (turnSpeed < 0)
        {
            return newDirection;
        }
        //NOTE: modify turn with with deltaTime to give Unity breathing room to make framerates under 30 fps still somewhat playable
        float turnSpeedRadians = Mathf.Deg2Rad * (float)turnSpeed;
        return Vector3.RotateTowards(oldDirection, newDirection, turnSpeedRadians * Time.deltaTime, 1.0f);
    }

    public override void QueueForRemoval()
    {
        base.QueueForRemoval();
        // Ensures a proxy dummy doesn't outlive the projectile.
        DestroyProxyTarget();
    }

    /// <summary>
    /// Only the ID changes; the next Move update moves the aim point onto a non-dummy new target.
    /// </summary>
    public override bool Retarget(FUnit newTarget)
    {
        FUnit target = GetTargetUnit();
        if (target == newTarget || newTarget == null)
        {
            return false;
        }
        mTargetID = newTarget.ID;
        return true;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(mOwnerUnitID);
        writer.Write(mTargetID);
        writer.Write(mLastTargetPosition);
        writer.WriteEnum(mState);
        writer.Write(mDirection);
        writer.Write(mSpeed);
        writer.WriteRef(mSpell);
        writer.WriteRef(mAttackInfo);
        writer.Write(mEstimatedTotalDistance);
        writer.Write(mMaxHeight);
    }

    /// <summary>
    /// Reads must stay in exactly the order SaveInternal writes.
    /// </summary>
    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mOwnerUnitID = reader.ReadInt();
        mTargetID = reader.ReadInt();
        mLastTargetPosition = reader.ReadVector3();
        mState = reader.ReadEnum<States>();
        mDirection = reader.ReadVector3();
        mSpeed = reader.ReadFloat();
        mSpell = reader.ReadRef<FSpell>();
        mAttackInfo = reader.ReadRef<FAttackInfo>();
        mEstimatedTotalDistance = reader.ReadFloat();
        mMaxHeight = reader.ReadFloat();
    }

    /// <summary>
    /// Picks X and Z independently and uniformly in ±ProjectileScatter; for example, scatter 0.5
    /// can offset up to 0.5 per axis, or about 0.71 diagonally.
    /// </summary>
    protected Vector3 CalculateScatter()
    {
        if (mAttackInfo == null)
        {
            return Vector3.zero;
        }
        if (mAttackInfo.ProjectileScatter < FUtil.Epsilon)
        {
            return Vector3.zero;
        }
        float x = FRandom.Generic.RangeFloat(-mAttackInfo.ProjectileScatter, mAttackInfo.ProjectileScatter);
        float z = FRandom.Generic.RangeFloat(-mAttackInfo.ProjectileScatter, mAttackInfo.ProjectileScatter);
        return new Vector3(x, 0.0f, z);
    }
}
