/*
 * Makes a unit spin forward for up to two seconds, casting its spell on the units it sweeps into.
 * On the first update SetState picks a direction, either forced or toward an auto target, and
 * starts the Whirlwind animation. Each later update advances the spin timer, refreshes the
 * direction from player input or the auto target, projects the step for collisions and applies the
 * spell. A short-lived list of hit unit IDs keeps the same unit from being hit every frame, and
 * sounds started by the animation are recorded so they can be faded when the action ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

[SaveVersion(0)]
public class FUnitActionWhirlwind : FUnitAction
{
    [SaveEnum]
    public enum States
    {
        None,
        Spin,
        Success,
        Fail
    }

    public enum CollisionResult
    {
        None,
        CollisionTerrain,
        CollisionUnit
    }

    protected States mState;
    /// <summary>
    /// Spin speed in sim units per second, set on entering Spin.
    /// </summary>
    protected float mSpeed;
    protected Vector3 mDirection = Vector3.zero;
    protected float mTimeSpinning;
    /// <summary>
    /// Set by ForceDirection. It skips the auto-target aim in SetState and, for units not owned by
    /// a control player, in UpdateDirection too.
    /// </summary>
    protected bool mForcedDirection;
    /// <summary>
    /// ID of the unit last picked by FindAutoTarget, and -1 until one is found.
    /// </summary>
    protected int mLastAutoTargetID = -1;
    protected FSpell mSpell;
    /// <summary>
    /// IDs hit by the spell in the current window, cleared whenever mSpellClearTimer passes 2/7 of
    /// a second.
    /// </summary>
    protected List<int> mSpellUnitIDs = new List<int>();
    protected float mSpellClearTimer;

    /// <summary>
    /// Pairs a sound tag with the audio playing it, so StopSounds can fade it using the tag's
    /// AnimationFadeOut.
    /// </summary>
    protected struct AttachedSound
    {
        public FAnimTagSound Tag;
        public FAudioHelper Audio;

        public AttachedSound(FAnimTagSound soundTag, FAudioHelper audioHelper)
        {
            Tag = soundTag;
            Audio = audioHelper;
        }
    };
    protected List<AttachedSound> mAttachedSounds = new List<AttachedSound>();

    public override bool IsSuccess
    {
        get
        {
            return mState == States.Success;
        }
    }
    public override bool IsFail
    {
        get
        {
            return mState == States.Fail;
        }
    }
    public override bool IsComplete
    {
        get
        {
            return IsFail || IsSuccess;
        }
    }

    //--------------------------------------------------------------------------

    public FUnitActionWhirlwind() { }

    public FUnitActionWhirlwind(FUnit unit, int commandID, FSpell spell) :
        base(unit, commandID)
    {
        mSpell = spell;
    }

    public override void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "Whirlwind: " +
            "ID=" + ID +
            ", State=" + mState +
            ", TimeSpinning=" + mTimeSpinning);
    }

    public override bool GetRequiresUnitControl()
    {
        return true;
    }

    public override bool GetIsInterruptible()
    {
        return false;
    }

    /// <summary>
    /// Takes effect for the aim chosen when Spin begins only if called before the first update. The
    /// vector is stored as given, without normalizing.
    /// </summary>
    public void ForceDirection( Vector3 direction )
    {
        mDirection = direction;
        mForcedDirection = true;
    }

    protected void SetState(States newState)
    {
        switch (newState)
        {
            case States.Spin:
                {
                    // Spin runs at three quarters of walk speed; for example, a walk speed of 4
                    // gives 3 units per second.
                    mSpeed = Unit.GetWalkSpeed() * 0.75f;


                    // Resetting the hit window makes every unit hittable again at the start of a
                    // spin.
                    mSpellClearTimer = 0f;
                    mSpellUnitIDs.Clear();
                    if ( !mForcedDirection )
                    {
                        // The auto-target search looks 5 units around the unit and falls back to
                        // the player's input forward when nothing qualifies.
                        FUnit autoTargetUnit = FindAutoTarget( Unit.SimPosition, Unit.GetPlayerInputForward(), 5f, out mDirection );
                        if ( autoTargetUnit != null )
                            mLastAutoTargetID = autoTargetUnit.ID;
                    }
                    Unit.FaceDirectionNew( mDirection );

                    // A missing Whirlwind clip fails the action after facing is already set.
                    // Returning keeps the outer assignment from replacing Fail with Spin.
                    if (!Unit.HasAnimation("Whirlwind"))
                    {
                        SetState( States.Fail );
                        return;
                    }
                    else
                    {
                        Unit.PlayAnim("Whirlwind", ID, true );
                    }
                    break;
                }
            case States.Fail:
            // Both end states fade the attached sounds.
            case States.Success:
                {
                    StopSounds();
                    break;
                }
        }


        mState = newState;
    }

    public override void OnUpdate(float deltaTime)
    {
        // Completed actions do nothing further.
        if (IsComplete || IsQueuedForRemoval)
        {
            return;
        }
        if (IsFirstUpdate)
        {
            IsFirstUpdate = false;
            SetState(States.Spin);
        }

        // The time check runs before movement, so the update that pushes the total past 2 seconds
        // ends with Success and takes no step.
        mTimeSpinning += deltaTime;
        const float kMaxWhirlwindDuration = 2f;
        if (mTimeSpinning > kMaxWhirlwindDuration)
        {
            SetState(States.Success);
            return;
        }

        mSpellClearTimer += deltaTime;

        switch (mState)
        {
            case States.Spin:
                {
                    // With the 2 second limit the hit list is cleared about every 0.29 seconds, so
                    // a unit that stays in the path can be hit again in each window.
                    if ( mSpellClearTimer > kMaxWhirlwindDuration / 7f )
                    {
                        mSpellUnitIDs.Clear();
                        mSpellClearTimer = 0;
                    }

                    UpdateDirection();

                    // Step length is speed times frame time; for example, 3 units per second at
                    // 0.02 seconds moves 0.06 units along mDirection.
                    float dist = mSpeed * deltaTime;
                    Vector3 offset = mDirection * dist;
                    Vector3 newSimPos = Unit.SimPosition + offset;

                    List<FUnit> results = FListPool<FUnit>.Get();
                    
                    // Units along the segment from the current position to the proposed one, using
                    // a 0.1 radius, are collected into a pooled list that is released after use.
                    Unit.World.ProjectForCollisions( this, Unit, Unit.SimPosition, newSimPos, 0.1f, false, results);

                    for (int i = 0; i < results.Count; i++ ) 
                    {
                        FUnit unit = results[i];

                        // A unit joins the hit list only when DoSpellOn reports success, so a
                        // failed cast can be tried again next frame.
                        if (unit != null &&
                            unit.IsAliveAndWell && 
                            mSpellUnitIDs.Contains(unit.ID) == false &&
                            Unit.DoSpellOn( mSpell, unit ) == true)
                        {
                            mSpellUnitIDs.Add( unit.ID );
                        }
                    }
                    FListPool<FUnit>.Release( results );
                    

                    // Steering receives the step offset and a predicate that matches units already
                    // hit in this window.
                    UpdateSteeringMovement(offset, u => mSpellUnitIDs.Contains(u.ID));
                    break;
                }
            case States.Success:
            case States.Fail:
                {
                    break;
                }
        }
    }

    protected void UpdateDirection()
    {
        // Player-controlled units aim from live input, while other units keep their direction
        // unless their auto target is gone.
        if (Unit.IsOwnedByAControlPlayer())
        {
            // In gamepad mode the stick direction is written straight into mDirection, and without
            // a PlayerController the direction is left unchanged.
            if (FInputManager.GamepadMode)
            {
                if (Unit.Player.PlayerController == null)
                {
                    return;
                }
                Unit.Player.PlayerController.GetPlayerInputDirection(out mDirection);
            }
            else
            {
                // With the mouse, aim changes only while the right button is held. The cursor is
                // projected onto the terrain, snapped to that tile's center, and the unit heads
                // toward it.
                if (UnityEngine.Input.GetMouseButton(1))
                {
                    FTile tapTile;
                    if (!Unit.World.TestTerrainTap(Unit.World.SoloCamera.Camera, FUtil.mousePosition, out tapTile, out Vector3 terrainCollision))
                    {
                        return;
                    }
                    FPoint2 tileCoord = FWorld.VisToTile(terrainCollision);
                    Vector3 destinationSimPosition = FWorld.TileCenterToSim(tileCoord.x, tileCoord.z);
                    Vector3 simDelta = destinationSimPosition - Unit.SimPosition;
                    // A target tile under the unit gives a near-zero delta, which is ignored so
                    // the old direction is kept.
                    if (FUtil.sqrMagnitudeXZ(simDelta) < FUtil.Epsilon)
                    {
                        return;
                    }
                    mDirection = simDelta;
                    mDirection.Normalize();
                }
            }
        }
        else if (!mForcedDirection)
        {
            // A new auto target is searched for only when the last one is missing or not alive and
            // well. While it lives, the direction stays as it is.
            FUnit lastAutoTargetUnit = Unit.World.GetUnit(mLastAutoTargetID);
            if (lastAutoTargetUnit == null || !lastAutoTargetUnit.IsAliveAndWell)
            {
                FUnit autoTargetUnit = FindAutoTarget( Unit.SimPosition, Unit.GetPlayerInputForward(), 5f, out mDirection );
                if ( autoTargetUnit != null )
                    mLastAutoTargetID = autoTargetUnit.ID;
            }
        }
    }

    /// <summary>
    /// Uses the same checks as the taunt validation except the tile-block test; FindAutoTarget
    /// checks line of sight afterwards.
    /// </summary>
    public bool WhirlwindAttackableTargetValidation(FUnit unit)
    {
        if (unit == null || !unit.IsAliveAndWell)
        {
            return false;
        }
        if (!unit.Selectable)
        {
            return false;
        }
        if (!unit.IsTag(FSimTagManager.AttackableTagID))
        {
            return false;
        }
        if (unit.IsTag(FSimTagManager.AttackDummyTagID))
        {
            return false;
        }

        return true;
    }

    protected FUnit FindAutoTarget(Vector3 position, Vector3 direction, float radius, out Vector3 chargeDirection)
    {
        // If nothing qualifies, null is returned and the caller's direction is passed back
        // unchanged.
        chargeDirection = direction;
        List<FUnit> results = new List<FUnit>();
        Unit.World.GetUnitsByWorldPosition(false, Unit.Player, FPlayer.Alliances.NonAlly, position, radius, WhirlwindAttackableTargetValidation, null, results);

        Vector3 delta;
        FUnit bestTarget = null;
        float bestDistance = float.MaxValue;
        // The main units are excluded from the line-of-sight test. Each candidate is added only
        // for its own test, so it does not count as blocking itself.
        List<FUnit> exclusions = new List<FUnit>();
        for (int i = 0; i < Unit.World.MainUnits.Count; ++i)
        {
            exclusions.Add(Unit.World.MainUnits[i]);
        }

        for (int i = 0; i < results.Count; ++i)
        {
            FUnit unit = results[i];
            delta = unit.SimPosition - position;
            float magnitude = FUtil.magnitudeXZ(delta);
            delta.Normalize();

            // Off-screen units get a 100 penalty, so an on-screen unit at distance 3 beats an
            // off-screen one at distance 1, which scores 101.
            if (!Unit.World.IsUnitOnScreen(unit))
            {
                magnitude += 100f;
            }
            
            // A candidate farther than the current best is skipped unless the current best carries
            // the attack-dummy tag. The first candidate always gets through because bestDistance
            // starts at float.MaxValue.
            if (magnitude > bestDistance && bestTarget.IsTag(FSimTagManager.AttackDummyTagID) == false)
            {
                continue;
            }

            exclusions.Add(unit);
            FTile collidedTile;
            int collidedUnitID;
            bool isBlocked = Unit.World.CheckForCollision(Unit.SimPosition, unit.SimPosition, 0.1f, 0.1f, true, false, exclusions, out collidedTile, out collidedUnitID);
            exclusions.Remove(unit);
            // Only an unblocked path makes the candidate the new best and sets the charge
            // direction to the normalized delta.
            if ( isBlocked == false )
            {
                bestTarget = unit;
                bestDistance = magnitude;
                chargeDirection = delta;
            }
        }
        
        return bestTarget;
    }

    /// <summary>
    /// Null tags or audio are refused with false.
    /// </summary>
    public override bool HandleSoundTagPlayed(FAnimTagSound tag, FAudioHelper audio)
    {
        if (tag == null || audio == null)
        {
            return false;
        }
        mAttachedSounds.Add(new AttachedSound(tag, audio));
        return true;
    }

    protected void StopSounds()
    {
        foreach (var attachedSound in mAttachedSounds)
        {
            // Sounds with a negative AnimationFadeOut are left playing.
            if (attachedSound.Tag.AnimationFadeOut >= 0)
            {
                attachedSound.Audio.FadeOut(attachedSound.Tag.AnimationFadeOut, true, true);
            }
        }
    }

    /// <summary>
    /// Only the state, direction, speed and spin time are saved. After a load the hit list, clear
    /// timer, forced flag and auto-target ID start from their initial values.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteEnum(mState);
        writer.Write(mDirection);
        writer.Write(mSpeed);
        writer.Write(mTimeSpinning);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        mState = reader.ReadEnum(States.None);
        mDirection = reader.ReadVector3();
        mSpeed = reader.ReadFloat();
        mTimeSpinning = reader.ReadFloat();
    }
}
