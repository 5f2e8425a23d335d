/*
 * Fires a timed burst of projectiles in a rotating fan around the unit, one per interval, until
 * the unit's AbilityProjectileCount is used up. SetState(Working) loads the count and derives the
 * interval from it. Each OnUpdate counts the interval down; when a shot is due, it picks the next
 * 45-degree wedge and fires at a random enemy inside it, or at the player's attack dummy placed in
 * that direction, then decrements the count. Reaching zero sets Success, and Fail is never set
 * here.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[SaveVersion(0)]
public class FUnitActionDeathBlossom : FUnitAction
{
    [SaveEnum]
    public enum States
    {
        None,
        Working,
        Success,
        Fail
    }

    public override bool IsSuccess
    {
        get { return mState == States.Success; }
    }

    public override bool IsFail
    {
        get { return mState == States.Fail; }
    }

    public override bool IsComplete
    {
        get { return IsFail || IsSuccess; }
    }

    /// <summary>
    /// Eight 45-degree wedges. The section index runs over 16 values so that a second pass can be
    /// offset by half a wedge.
    /// </summary>
    const int cNumSections = 8;
    const float cSectionRadians = Mathf.PI / 4;
    const float cHalfSectionRadians = cSectionRadians / 2;
    const float cBaseTimeBetweenProjectiles = 0.075f;
    const float cMinTimeBetweenProjectiles = 0.02f;
    const float cIntervalReductionFromTotalProjectileCount = 0.0015f;

    /// <summary>
    /// cos(22.5°) ≈ 0.924, so a unit passes only if its flat direction lies within 22.5 degrees of
    /// the wedge centre, which makes a 45-degree wedge.
    /// </summary>
    static readonly float cMinDot = Mathf.Cos(cHalfSectionRadians);

    protected States mState = States.None;
    protected int mProjectilesRemaining = 0;
    /// <summary>
    /// Holds -1 until the first shot picks a random start, and steps by one for each later shot.
    /// </summary>
    protected int mAbstractSectionIndex = -1;
    protected float mActualTimeBetweenProjectiles = 0;
    protected float mTimeUntilNextProjectile = 0;
    protected FSpell mSpell = null;

    public FUnitActionDeathBlossom() : base()
    {
    }

    public FUnitActionDeathBlossom(FUnit unit, int commandID, FSpell spell) : base(unit, commandID)
    {
        mSpell = spell;
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log.Invoke(string.Format("{0}DeathBlossom: ID={1}, State={2}", indention, ID, mState));
    }

    public override bool GetRequiresUnitControl()
    {
        return true;
    }

    public override bool GetIsInterruptible()
    {
        return false;
    }


    protected void SetState(States newState)
    {
        if (newState == States.Working)
        {
            if (mSpell != null && Unit.HasAnimation(mSpell.Animation))
            {
                Unit.PlayAnim(mSpell.Animation, ID, true);
            }

            mProjectilesRemaining = Unit.AbilityProjectileCount.Value;
            // More projectiles shorten the gap: with 20 projectiles it is 0.075 − 0.0015·20 =
            // 0.045 s, and from 37 on the result falls below 0.02 and is clamped to 0.02.
            mActualTimeBetweenProjectiles = Mathf.Max(cMinTimeBetweenProjectiles, cBaseTimeBetweenProjectiles - cIntervalReductionFromTotalProjectileCount * Unit.AbilityProjectileCount.Value);
            // The first shot waits one full interval after Working starts.
            mTimeUntilNextProjectile = mActualTimeBetweenProjectiles;
        }
        mState = newState;
    }


    public override void OnUpdate(float deltaTime)
    {
        if (IsQueuedForRemoval)
        {
            return;
        }
        if (IsFirstUpdate)
        {
            IsFirstUpdate = false;
            SetState(States.Working);
        }
        if (mState == States.Working)
        {
            mTimeUntilNextProjectile -= deltaTime;
            // When a shot is due, the timer resets to the full interval rather than carrying over
            // the excess, so at most one projectile fires per update even after a long frame.
            if (mTimeUntilNextProjectile <= 0)
            {
                mTimeUntilNextProjectile = mActualTimeBetweenProjectiles;

                List<FUnit> tempListOfUnits = FListPool<FUnit>.Get();
                try
                {
                    if (mAbstractSectionIndex < 0)
                    {
                        mAbstractSectionIndex = FRandom.Generic.RangeInt(0, (cNumSections * 2) - 1);
                    }
                    else
                    {
                        ++mAbstractSectionIndex;
                    }
                    // Taken before the modulo. Indices 0–7 use whole wedges and 8–15 use the same
                    // wedges turned by half a wedge; for example, index 10 gives 2·45° + 22.5° =
                    // 112.5°.
                    bool extraHalfSection = mAbstractSectionIndex >= cNumSections;
                    mAbstractSectionIndex %= cNumSections * 2;
                    float sectionRadians = (mAbstractSectionIndex % cNumSections) * cSectionRadians;
                    if (extraHalfSection)
                    {
                        sectionRadians += cHalfSectionRadians;
                    }
                    Vector2 sectionVector = FUtil.RotateRadians(Vector2.up, sectionRadians).normalized;
                    Func<FUnit, bool> sectionPredicate = delegate(FUnit u)
                    {
                        if (u == null || !u.IsAliveAndWell || !u.Selectable || !u.IsTag(FSimTagManager.AttackableTagID) || u.IsTag(FSimTagManager.AttackDummyTagID))
                        {
                            return false;
                        }
                        // Only x and z of the normalized 3D offset are used, so a height
                        // difference shortens the flat vector and lowers the dot. A unit exactly
                        // at the caster's position is rejected.
                        Vector3 different = u.SimPosition - Unit.SimPosition;
                        if (!FUtil.Approximately(different, Vector3.zero))
                        {
                            Vector3 normalizedDifferent = different.normalized;
                            Vector2 directionVector = new Vector2(normalizedDifferent.x, normalizedDifferent.z);
                            float dot = Vector2.Dot(sectionVector, directionVector);
                            if (dot >= cMinDot)
                            {
                                return true;
                            }
                        }
                        return false;
                    };
                    FUnit randomUnit = null;
                    // Candidates are enemies within 8 units that pass the wedge predicate, and one
                    // of them is picked at random.
                    Unit.World.GetUnitsByWorldPosition(false, Unit.Player, FPlayer.Alliances.Enemy, Unit.SimPosition, 8f, sectionPredicate, null, tempListOfUnits);
                    if (tempListOfUnits.Count > 0)
                    {
                        int randomIndex = FRandom.Generic.RangeInt(0, tempListOfUnits.Count - 1);
                        randomUnit = tempListOfUnits[randomIndex];
                    }
                    if (randomUnit == null)
                    {
                        // With no target in the wedge, the player's shared attack dummy is moved
                        // AirAttackProjectionDistance along the wedge direction so the shot still
                        // flies that way.
                        Unit.Player.AttackDummy.SetSimPosition(Unit.SimPosition + new Vector3(sectionVector.x, 0, sectionVector.y) * Unit.ProtoUnit.AirAttackProjectionDistance, true, false);
                        randomUnit = Unit.Player.AttackDummy;
                    }

                    FProtoUnit projectileProtoUnit = mSpell != null ? FProtoUnitManager.GetProtoUnit(mSpell.ProjectileProtoUnit) : null;
                    if (projectileProtoUnit != null)
                    {
                        Unit.World.CreateProjectile(Unit.Player.Name, projectileProtoUnit, mSpell, Unit, randomUnit, null);
                    }
                }
                finally
                {
                    FListPool<FUnit>.Release(tempListOfUnits);
                }

                // Counted even when no projectile prototype was found, so the action still ends
                // after the same number of intervals.
                mProjectilesRemaining--;
            }
            // Checked on every Working update, so a count of zero or less ends the action on its
            // first update.
            if (mProjectilesRemaining <= 0)
            {
                SetState(States.Success);
            }
        }
    }

    /// <summary>
    /// Only the state, the remaining count and the countdown are written, and LoadInternal reads
    /// them back in the same order.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteEnum(mState);
        writer.Write(mProjectilesRemaining);
        writer.Write(mTimeUntilNextProjectile);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        mState = reader.ReadEnum<States>(States.None);
        mProjectilesRemaining = reader.ReadInt();
        mTimeUntilNextProjectile = reader.ReadFloat();
    }
}
