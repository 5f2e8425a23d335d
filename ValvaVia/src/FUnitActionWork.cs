/*
 * Runs one unit's work or attack against a single target unit as a state machine that advances
 * once per frame and on animation tags. The constructor takes range, rate of fire and animation
 * settings from the gear spell. OnUpdate then starts the action from None and moves between Move,
 * Work, WaitForROF, FinishAnim and FinishSlide until Fail or Success. While the unit approaches, a
 * child FUnitActionMove is driven by hand. Attack, loop, end, slide and beam tags from the
 * animator call the Handle methods, which do the actual work and push the state on. The target is
 * kept only as an ID and looked up again through the world on every use, and the unit is
 * registered on the target as a working unit until removal.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// All state changes go through SetState, whose entry logic may redirect to another state. When it
/// does, the redirected state is what ends up in mState.
/// </summary>
public class FUnitActionWork : FUnitAction
{
    /// <summary>
    /// Horizontal distance (y is zeroed) the target may drift from the position the current move
    /// was aimed at before Move is entered again to re-path. For example, a drift of 1.2 triggers a
    /// new path, while a drift of 0.8 keeps the current one.
    /// </summary>
    public static float cTargetMovementLimit = 1.0f;

    /// <summary>
    /// None holds only until the first OnUpdate calls Start. Fail and Success are terminal, and
    /// FinishSlide delays either of them until any slide distance left is used up.
    /// </summary>
    public enum States
    {
        None = 0,
        Move = 1,
        MoveForReposition = 2,
        Work = 3,
        WaitForROF = 4,
        FinishAnim = 5,
        FinishSlide = 6,
        Fail = 7,
        Success = 8,
    }

    public States State
    {
        get
        {
            return mState;
        }
    }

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

    /// <summary>
    /// Once this is true, OnUpdate returns before its state switch, so the action does nothing more
    /// on its own.
    /// </summary>
    public override bool IsComplete
    {
        get 
        {
            return IsFail || IsSuccess;
        }
    }

    public FUnit OriginalGear
    {
        get
        {
            return mOriginalGear;
        }
    }

    public FSpell OriginalSpell
    {
        get
        {
            return mOriginalSpell;
        }
    }

    public FUnit Gear
    {
        get
        {
            return mGear;
        }
    }

    public FSpell Spell
    {
        get
        {
            return mSpell;
        }
    }

    /// <summary>
    /// Goes up by one for each successful DoActualWork or DoImmediateWork, and Start resets it to
    /// zero.
    /// </summary>
    public int WorkDoneCount
    {
        get
        {
            return mWorkDoneCount;
        }
    }

    /// <summary>
    /// Returns null whenever no approach or reposition move is active, because every state entry
    /// that leaves moving clears mMoveAction.
    /// </summary>
    public override FUnitActionMove GetChildMoveAction()
    {
        return mMoveAction;
    }

    /// <summary>
    /// When set, QueueForRemoval clears it and releases the unit's attack reservation, but only if
    /// the target can still be resolved at that point.
    /// </summary>
    public bool MadeAttackReservation { get; set; }

    protected States mState;
    protected FUnit mOriginalGear;
    protected FSpell mOriginalSpell;
    protected FUnit mGear;
    protected FSpell mSpell;
    protected float mMaxRange;
    protected float mMinRange;
    protected float mROF;
    /// <summary>
    /// A negative value means there is no target, and GetTargetUnit then returns null without
    /// asking the world.
    /// </summary>
    protected int mTargetID = -1;
    protected FUnitActionMove mMoveAction;
    protected List<Vector3> mUserWaypoints = new List<Vector3>();
    /// <summary>
    /// Snapshot of the target position taken when Move is entered. The drift check compares against
    /// it, and MoveForReposition uses it as its destination.
    /// </summary>
    protected Vector3 mTargetPositionForMoveAction = Vector3.zero;
    /// <summary>
    /// Set when the spell has no animation name. In that case the Work state applies the spell from
    /// OnUpdate whenever the ROF timer has expired, instead of waiting for attack tags.
    /// </summary>
    protected bool mUsingWorkTimer;
    protected int mWorkDoneCount;
    /// <summary>
    /// Records whether Work actually started an animation. FinishAnim reads it to go straight to
    /// Success when there is no animation to wait for.
    /// </summary>
    protected bool mWorkAnimPlayed;
    protected FBeamHelper mBeamHelper;
    protected bool mForceOrthoLastMove;
    protected Vector3 mSlideDirection = Vector3.zero;
    /// <summary>
    /// Slide distance still to travel. UpdateSlide reduces it every frame, and while it is positive
    /// a requested Fail or Success is turned into FinishSlide.
    /// </summary>
    protected float mSlideDistance;
    protected float mSlideVelocity;
    protected States mFinishSlideNextState = States.Success;
    /// <summary>
    /// Set from animation tags. For units that are not buddies, GetIsInterruptible returns false
    /// while it is on.
    /// </summary>
    protected bool mInterruptOverride;
    /// <summary>
    /// Tile the target stood on at the last check. WaitForROF checks line of sight again only when
    /// this tile changes.
    /// </summary>
    protected FPoint2 mLastTargetTile;

    // Optimizations
    protected FPath mTempPath = new FPath();

    /// <summary>
    /// True only if the unit carried the control-unit tag and a tap was in progress when the action
    /// was built. It is passed into the move parameters and narrows the range used in OnUpdate.
    /// </summary>
    protected bool mWasFromTap;

    /// <summary>
    /// Constructor
    /// </summary>
    public FUnitActionWork()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public FUnitActionWork(FUnit unit, int commandID, int targetID, FUnit gearUnit, FSpell gearSpell, List<Vector3> userWaypoints)
        : base(unit, commandID)
    {
        // The ID has to be stored first, because GetTargetUnit resolves the target from it.
        mTargetID = targetID;
        FUnit targetUnit = GetTargetUnit();
        if (targetUnit != null)
        {
            targetUnit.AddWorkingUnit(this.Unit);
            mLastTargetTile = FWorld.SimToTile(targetUnit.SimPosition);
        }

        // The tap flag is read at construction time, so a tap that starts or ends later does not
        // change it.
        if (Unit != null && Unit.IsTag(FSimTagManager.ControlUnitTagID) && FApp.PageWorld != null)
        {
            if (FApp.PageWorld.TapInProgress)
            {
                mWasFromTap = true;
            }
        }

        // Gear and spell are adopted only as a pair. If either is null, mSpell stays null and both
        // ranges stay 0. DoActualWork then returns false, and the animation choice falls back to
        // "Attack".
        if (gearUnit != null && gearSpell != null)
        {
            mOriginalGear = gearUnit;
            mOriginalSpell = gearSpell;
            mGear = gearUnit;
            mSpell = gearSpell;
            mMinRange = gearSpell.MinimumRange;
            mMaxRange = gearSpell.MaximumRange;
            mROF = gearSpell.ROF;
            mForceOrthoLastMove = gearSpell.ForceOrthoLastMove;

            // With no animation there are no attack tags to drive the work, so it is paced by the
            // ROF timer instead.
            if (string.IsNullOrEmpty(gearSpell.Animation))
            {
                mUsingWorkTimer = true;
            }
        }

        // The waypoints are copied into this action's own list. Moving into Move clears this copy
        // after its first use, and the caller's list is left as it is.
        if (userWaypoints != null && userWaypoints.Count > 0)
        {
            for (int i = 0; i < userWaypoints.Count; i++)
            {
                mUserWaypoints.Add(userWaypoints[i]);
            }
        }

        // Remember the unit so that we can stop it in AI stop command
        // BUT don't add buddy here because buddy can be on automatic path to a bot when he is out of range, which causes bot to freeze, EVEN if the path is still a valid one
        if (unit?.IsAPlayerControlUnit() == true)
        {
            unit?.Player?.PlayerController?.StoreRecallCharacter(unit);
        }
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        // Writes one summary line and then, if there are any, the user waypoints one level deeper
        // in the indent.
        log(indention + "Work: ID=" + ID + ", State=" + mState + ", IO=" + mInterruptOverride + ", TargetID=" + mTargetID + ", Range=(" + mMinRange + ", " + mMaxRange + "), ForceOrtho=" + mForceOrthoLastMove + ", ROF=" + mROF + ", ROFTimer=" + Unit.ROFTimer.ToString("F3"));

        if (mUserWaypoints.Count > 0)
        {
            log(indention + indent + mUserWaypoints.Count + " User Waypoints:");
            for (int i = 0; i < mUserWaypoints.Count; i++)
            {
                log(indention + indent + mUserWaypoints[i]);
            }
        }
    }

    /// <summary>
    /// Units that are not buddies go through the override, first-frame, animator and commit-frame
    /// checks. Buddies skip straight to the Special spell check. A unit that is not a buddy and has
    /// no animators returns true before the Special check is reached.
    /// </summary>
    public override bool GetIsInterruptible()
    {
        if (FApp.World == null)
        {
            return false;
        }

        if (!Unit.IsBuddy())
        {
            // Work actions are only interruptible when buddy wants to issue move command
            if (mInterruptOverride)
            {
                return false;
            }

            // Work actions are NEVER interruptible on the first frame of action
            // because we can never be sure that the unit's animator has played
            // the first animation frame before going into action update loop
            if (IsFirstUpdate)
            {
                return false;
            }

            // Work actions are never interruptible until they hit their commit point
            if (Unit.AnimController.Animators == null || Unit.AnimController.Animators.Length == 0)
            {
                return true;
            }

            FAnim2DEntry animEntry = Unit.AnimController?.Animators[0]?.CurrentAnimation?.AnimEntry;
            if (animEntry != null)
            {
                // Example: with CommitUntilAnimFrame 5, frame 3 is not interruptible, while frame
                // 5 falls through to the checks below.
                if (Unit.GetCurrentAnimFrame() < animEntry.CommitUntilAnimFrame)
                {
                    return false;
                }
            }
        }

        // Special spells are never interruptible
        if (mSpell != null && mSpell.InputName == "Special")
        {
            return false;
        }

        // General case, always interruptible
        return true;
    }

    /// <summary>
    /// The target is looked up again on each call, so it becomes null as soon as the world no
    /// longer knows the ID.
    /// </summary>
    public override FUnit GetTargetUnit()
    {
        if (mTargetID < 0)
        {
            return null;
        }

        return Unit.World.GetUnit(mTargetID);
    }

    /// <summary>
    /// Removes this unit from the target's working units before dropping the ID, because once the
    /// ID is gone the target can no longer be resolved.
    /// </summary>
    public override void RemoveTargetUnit()
    {
        FUnit targetUnit = GetTargetUnit();
        if (targetUnit != null)
        {
            targetUnit.RemoveWorkingUnit(Unit);
        }
        mTargetID = -1;
    }

    /// <summary>
    /// Runs the entry logic for newState and returns false when entry fails. Several failing
    /// branches set Fail themselves before returning false, so callers that then set Fail find
    /// mState already Fail. Move with a null target returns false and leaves mState unchanged. Work
    /// can redirect to WaitForROF or FinishAnim, FinishAnim to Success, and Fail or Success to
    /// FinishSlide.
    /// </summary>
    protected bool SetState(States newState)
    {
        FUnit targetUnit = GetTargetUnit();
        switch (newState)
        {
            case States.Move:
                {
                    // A unit that cannot move, or a buddy while buddy mode is Stay, cannot
                    // approach, so the action fails at once.
                    if (!Unit.CanMove)
                    {
                        SetState(States.Fail);
                        return false;
                    }

                    if (Unit.IsBuddy() && Unit.World.BuddyMode == FWorld.BuddyModes.Stay)
                    {
                        SetState(States.Fail);
                        return false;
                    }

                    // The old child move is queued for removal, so at most one child move is ever
                    // driven.
                    if (mMoveAction != null)
                    {
                        mMoveAction.QueueForRemoval();
                        mMoveAction = null;
                    }

                    // unable to move with no target
                    if (targetUnit == null)
                    {
                        return false;
                    }

                    // Snapshotting here makes the drift check in OnUpdate measure movement since
                    // this path was made.
                    mTargetPositionForMoveAction = targetUnit.SimPosition;

                    // So that we can move no matter what when the attack requests
                    FMoveParameters moveParams = new FMoveParameters();
                    if (mSpell != null)
                    {
                        moveParams.CanRun = mSpell.CanRun;
                        moveParams.RunDistance = mSpell.RunDistance;
                        moveParams.ZeroOutMaxRangeIfNotInRangeAtStart = mWasFromTap;
                    }

                    // Set actual move
                    if (mUserWaypoints != null && mUserWaypoints.Count > 0)
                    {
                        // User waypoints are used for the first approach only. The list is cleared
                        // right after, so later re-entries into Move, after drift or a retry, path
                        // straight to the target using mMaxRange.
                        mMoveAction = new FUnitActionMove(Unit, CommandID, targetUnit.ID, mUserWaypoints, true, 1.0f, moveParams);
                        mUserWaypoints.Clear();
                    }
                    else
                    {
                        mMoveAction = new FUnitActionMove(Unit, CommandID, targetUnit.ID, mTargetPositionForMoveAction, mMaxRange, moveParams);
                    }

                    if (mMoveAction == null)
                    {
                        SetState(States.Fail);
                        return false;
                    }

                    // The child move takes on the spell's ForceOrthoLastMove setting.
                    mMoveAction.ForceOrthoLastMove = mForceOrthoLastMove;
                }
                break;
            case States.MoveForReposition:
                {
                    // Move to updated position
                    // We do reposition to adjust to target's new position.
                    // And we always want to reposition regardless of range
                    // requirement, so we use cDefaultMoveTolerance for the move.
                    if (mMoveAction != null)
                    {
                        mMoveAction.QueueForRemoval();
                        mMoveAction = null;
                    }
                    // So that we can move no matter what when the reposition is needed
                    FMoveParameters moveParams = new FMoveParameters();
                    if (mSpell != null)
                    {
                        moveParams.CanRun = mSpell.CanRun;
                        moveParams.RunDistance = mSpell.RunDistance;
                        moveParams.ZeroOutMaxRangeIfNotInRangeAtStart = mWasFromTap;
                    }
                    // No target ID is passed here, so the move heads for the stored snapshot
                    // position and not for the live target.
                    mMoveAction = new FUnitActionMove(Unit, CommandID, -1, mTargetPositionForMoveAction, FUnitAI.cDefaultMoveTolerance, moveParams);
                    if (mMoveAction == null)
                    {
                        SetState(States.Fail);
                        return false;
                    }
					
					mMoveAction.ForceOrthoLastMove = mForceOrthoLastMove;
                }
                break;
            case States.WaitForROF:
                {
                    // The Idle animation plays while waiting for the ROF timer, and if it cannot
                    // be played the action fails.
                    if (!Unit.PlayAnim("Idle", ID, true, null, true))
                    {
                        SetState(States.Fail);
                        return false;
                    }
                }
                break;
            case States.Work:
                {
                    // The cooldown is checked before anything else, so a spell that is still on
                    // cooldown fails the action instead of waiting.
                    if (Unit.IsOnCooldown(mGear, mSpell))
                    {
                        SetState(States.Fail);
                        return false;
                    }

                    if (mMoveAction != null)
                    {
                        mMoveAction.QueueForRemoval();
                        mMoveAction = null;
                    }
                    if (targetUnit == null)
                    {
                        return false;
                    }
                    // Cleared before any animation may start, so FinishAnim sees a correct value
                    // even when Work redirects.
                    mWorkAnimPlayed = false;

                    // Face target
                    if (Unit.ProtoUnit.CanRotateDuringActions)
                    {
                        Unit.FaceUnit(targetUnit);
                    }

                    // Start ROF controlled work
                    if (Unit.ROFTimer > 0)
                    {
                        SetState(States.WaitForROF);
                        return true;
                    }

                    // Special work-immediate capability
                    if (mSpell != null && mSpell.WorkImmediate)
                    {
                        // The result of DoImmediateWork is not checked. FinishAnim finds
                        // mWorkAnimPlayed false and goes on to Success, or to FinishSlide while a
                        // slide is in progress, so immediate work ends the action after one
                        // attempt.
                        DoImmediateWork();
                        SetState(States.FinishAnim);
                        return true;
                    }

                    // Start work now
                    string animName = GetAnimationNameForAttack();
                    if (!string.IsNullOrEmpty(animName))
                    {
                        // The animation is played under this action's ID, which ties its tags to
                        // this action's handlers.
                        if (!Unit.PlayAnim(animName, ID, false, null, true))
                        {
                            SetState(States.Fail);
                            return false;
                        }
                        mWorkAnimPlayed = true;
                    }
                }
                break;
            case States.FinishAnim:
                {
                    // We may have no animation to play!
                    if (!mWorkAnimPlayed)
                    {
                        // Without a played animation no loop or end tag will arrive to finish the
                        // action, so success is set here.
                        SetState(States.Success);
                        return true;
                    }
                }
                break;
            case States.Fail:
                {
                    // Finish last slide motion if there is any
                    if (mSlideDistance > 0 && mState != States.FinishSlide)
                    {
                        mFinishSlideNextState = States.Fail;
                        SetState(States.FinishSlide);
                        return true;
                    }
                }
                break;
            case States.Success:
                {
                    // Finish last slide motion if there is any
                    if (mSlideDistance > 0 && mState != States.FinishSlide)
                    {
                        mFinishSlideNextState = States.Success;
                        SetState(States.FinishSlide);
                        return true;
                    }
                }
                break;
        }

        mState = newState;
        return true;
    }

    /// <summary>
    /// The order of steps matters. The stale-animation check comes first, then the range test, the
    /// completion early-out, the first-update flag and the equip check. Beam and slide are updated
    /// after that, and the state switch comes last, so FinishSlide sees the distance already
    /// updated this frame.
    /// </summary>
    public override void OnUpdate(float deltaTime)
    {
        // Special handling: FAnimator might get so behind that the work animation completed
        // while we are still in firstupdate. In this case the animation no longer exists
        // in FAnimator and no FAnimAction will call our HandleLoop or HandleEnd tags, so
        // we need to handle this case here.
        if (mState == States.Work)
        {
            if (string.IsNullOrEmpty(Unit.GetCurrentAnimName(false)))
            {
                Unit.PlayAnim("Idle", -1, true, null, true);
                SetState(States.Fail);
                return;
            }
        }

        float maxRange = mMaxRange;

        // For a tapped action with a max range of at most 0.42, whose move began out of range, the
        // in-range test uses 0. Example: with a max range of 0.3 and a move that started out of
        // range, inRange is tested against 0 instead of 0.3.
        if (mWasFromTap && mMaxRange <= 0.42f)
        {
            if (mMoveAction != null)
            {
                if (!mMoveAction.InRangeAtStart)
                {
                    maxRange = 0;
                }
            }
        }

        FUnit targetUnit = GetTargetUnit();
        // Computed once, before the switch, and shared by Move, WaitForROF and Work.
        bool inRange = FUnitAction.IsTargetInRange(Unit, targetUnit, maxRange, mMinRange);

        if (IsComplete || IsQueuedForRemoval)
        {
            return;
        }

        // Example: The unit is already in range of its existing work target, and the new
        // work action is this one, retargeting to the same target. In this case the state
        // machine below may set state to Success immediately without ever hitting its first
        // update, and that leaves the IsFirstUpdate in an invalid state.
        if (IsFirstUpdate && mState != States.Success)
        {
            IsFirstUpdate = false;
        }

        // It's possible that the unit has switched out its weapon before the action gets to update
        // and if that occurs then the unit cannot do anything
        if (!Unit.IsEquipped(mGear))
        {
            SetState(States.Fail);
            return;
        }

        // These run in every active state, so a slide started by a tag keeps going even after the
        // state has left Work.
        UpdateBeam(deltaTime);
        UpdateSlide(targetUnit, deltaTime);

        switch (mState)
        {
            case States.None:
                // Start validates the target, registers the unit and chooses Move or Work, and
                // returning false here means the target was unusable.
                if (!Start(targetUnit))
                {
                    SetState(States.Fail);
                    return;
                }
                break;
            case States.Move:
                // Update post-move range check
                if (inRange)
                {
                    // When the move is standing on a user waypoint, the action keeps following the
                    // path instead of starting work early.
                    bool isOnUserWaypoint = false;
                    if (mMoveAction != null)
                    {
                        isOnUserWaypoint = mMoveAction.OnUserWaypoint;
                    }

                    if (!isOnUserWaypoint)
                    {
                        // Switch to doing the work action
                        if (!SetState(States.Work))
                        {
                            SetState(States.Fail);
                        }
                        return;
                    }
                }

                // Update target movement
                if (targetUnit != null)
                {
                    // Example: a target recorded at (0,0,0) that is now at (1.5,2,0) has a
                    // horizontal drift of 1.5, above the limit of 1.0, so Move is entered again
                    // and a new path is made.
                    Vector3 deltaPosition = targetUnit.SimPosition - mTargetPositionForMoveAction;
                    deltaPosition.y = 0.0f;
                    if (deltaPosition.magnitude > cTargetMovementLimit)
                    {
                        if (!SetState(States.Move))
                        {
                            SetState(States.Fail);
                            return;
                        }
                    }
                }
                else
                {
                    // A target that disappears while the unit is approaching ends the action as a
                    // success, not a failure.
                    SetState(States.Success);
                    return;
                }
                // UpdateMove can change the state to Work, Fail or Move again, so nothing after it
                // relies on the state being Move.
                UpdateMove(deltaTime);
                break;
            case States.MoveForReposition:
                UpdateMove(deltaTime);
                break;
            case States.WaitForROF:
                {
                    // A dead or missing target, or one that has left range, ends through
                    // FinishAnim, which waits for the current animation instead of stopping it.
                    if (targetUnit == null || !targetUnit.IsAliveAndWell)
                    {
                        SetState(States.FinishAnim);
                        return;
                    }

                    if (!inRange)
                    {
                        SetState(States.FinishAnim);
                        return;
                    }

                    // Update facing
                    if (Unit.ProtoUnit.CanRotateDuringActions)
                    {
                        Unit.FaceUnit(targetUnit);
                    }

                    if (Unit.ROFTimer <= 0.0f)
                    {
                        // Moved and can still see the target
                        FPoint2 currentTargetTile = FWorld.SimToTile(targetUnit.SimPosition);
                        if (currentTargetTile != mLastTargetTile)
                        {
                            mLastTargetTile = currentTargetTile;
                            if (Unit.AI != null && !Unit.AI.CanSeeTarget(targetUnit))
                            {
                                SetState(States.FinishAnim);
                                return;
                            }
                        }
                        
                        // Start actual work as continue
                        SetState(States.Work);
                        return;
                    }
                }
                break;
            case States.Work:
                {
                    if (targetUnit == null || !targetUnit.IsAliveAndWell)
                    {
                        SetState(States.FinishAnim);
                        return;
                    }

                    if (!inRange)
                    {
                        SetState(States.FinishAnim);
                        return;
                    }

                    // Update facing
                    if (Unit.ProtoUnit.CanRotateDuringActions)
                    {
                        Unit.FaceUnit(targetUnit);
                    }

                    // Do timer based work
                    if (mUsingWorkTimer)
                    {
                        if (Unit.ROFTimer <= 0.0f)
                        {
                            if (!DoActualWork(null))
                            {
                                SetState(States.Fail);
                            }
                            if (Unit.IsOnCooldown(mGear, mSpell))
                            {
                                SetState(States.Success);
                                return;
                            }
                        }
                    }
                }
                break;
            case States.FinishAnim:
                {
                    // In FinishAnim the action waits for a loop or end tag to set Success. If the
                    // unit has no current animation, no such tag will arrive, so it fails.
                    if (string.IsNullOrEmpty(Unit.GetCurrentAnimName(false)))
                    {
                        SetState(States.Fail);
                    }
                }
                break;
            case States.FinishSlide:
                {
                    // FinishSlide holds until UpdateSlide has used up the slide distance, then
                    // moves to the Fail or Success that was deferred.
                    if (mSlideDistance < FUtil.Epsilon)
                    {
                        SetState(mFinishSlideNextState);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Drives the child move by hand, because the move is not scheduled on the unit by itself.
    /// </summary>
    protected void UpdateMove(float deltaTime)
    {
        if (mMoveAction == null)
        {
            return;
        }

        mMoveAction.Update(deltaTime);

        // Null check needed because the move action, if it fails, deletes our move action
        if (mMoveAction == null)
        {
            return;
        }

        if (mMoveAction.IsComplete)
        {
            // A move that finished while having started in range goes straight to Work. Otherwise
            // a failed move fails the action, and a successful move that still did not reach range
            // enters Move again to re-path.
            if (mMoveAction.InRangeAtStart)
            {
                // Switch to doing the work action
                if (!SetState(States.Work))
                {
                    SetState(States.Fail);
                }
                return;
            }

            if (mMoveAction.IsFail)
            {
                SetState(States.Fail);
                return;
            }

            // Retry
            if (!SetState(States.Move))
            {
                SetState(States.Fail);
                return;
            }
        }
    }

    /// <summary>
    /// Checks that the target exists, is alive and has a prototype. Then it registers this unit on
    /// the target, stores the ID, resets the per-run counters and picks Move or Work.
    /// </summary>
    public bool Start(FUnit targetUnit)
    {
        // Set target
        if (targetUnit == null || !targetUnit.IsAliveAndWell || targetUnit.ProtoUnit == null)
        {
            return false;
        }

        // World control units add a target that does not keep being targeted after work to their
        // controller's ignore list.
        if (Unit.IsAWorldControlUnit() && Unit.Player.PlayerController != null && !targetUnit.ProtoUnit.MaintainTargetAfterWork)
        {
            // Failure is totally OK here. It means the Work action came from a skill.
            Unit.Player.PlayerController.AddIgnoreTarget(targetUnit);
        }

        targetUnit.AddWorkingUnit(Unit);
        mTargetID = targetUnit.ID;
        mWorkDoneCount = 0;
        mWorkAnimPlayed = false;

        return DoMoveOrWork();
    }

    /// <summary>
    /// Uses the full mMaxRange, not the tap-narrowed range from OnUpdate, to decide between working
    /// now and approaching first.
    /// </summary>
    protected bool DoMoveOrWork()
    {
        FUnit targetUnit = GetTargetUnit();
        if (FUnitAction.IsTargetInRange(Unit, targetUnit, mMaxRange, mMinRange))
        {
            return SetState(States.Work);
        }
        else
        {
            return SetState(States.Move);
        }
    }

    /// <summary>
    /// Prefers the spell's animation if the unit has it. Against an attack dummy it also prefers
    /// that name with "NoTarget" appended, when such an animation exists. Example: "Slash" becomes
    /// "SlashNoTarget" for a dummy. The fallback is the unit's "Attack" animation, and null when
    /// neither exists.
    /// </summary>
    protected string GetAnimationNameForAttack()
    {
        // First use spell animation name
        if (mSpell != null && !string.IsNullOrEmpty(mSpell.Animation) && Unit.HasAnimation(mSpell.Animation))
        {
            string animName = mSpell.Animation;
            string noTargetAnimName = animName + "NoTarget";
            FUnit targetUnit = GetTargetUnit();
            if (targetUnit != null && targetUnit.IsTag(FSimTagManager.AttackDummyTagID))
            {
                if (Unit.HasAnimation(noTargetAnimName))
                {
                    return noTargetAnimName;
                }
            }
            return animName;
        }

        // Otherwise use unit animation of name "Attack"
        if (Unit.HasAnimation("Attack"))
        {
            return "Attack";
        }

        return null;
    }

    /// <summary>
    /// Returns false without any effect when the target, the spell or the tag is missing. It also
    /// returns false when a distance check is asked for and fails.
    /// </summary>
    public override bool HandleImpactEffectTag(FAnimTagImpactEffect tag)
    {
        FUnit targetUnit = GetTargetUnit();
        if (targetUnit == null)
        {
            return false;
        }

        if (mSpell == null)
        {
            return false;
        }

        if (tag == null)
        {
            return false;
        }

        // This check APPEARS to be needed to prevent attacks from going through walls but it's actually
        // not an issue because the path will always be made around a wall... BUT with houserules it
        // it is an issue, because bots can path to the target but then a houserule ruins their targeting
        if (tag.DoTargetDistanceCheck && !Unit.IsAWorldControlUnit())
        {
            // This check compares against the plain spell maximum range, while DoActualWork also
            // adds BonusRangeAtAttackTag. World control units skip the check.
            float dist = Unit.GetDistanceToUnit(targetUnit, false);

            if (dist > mSpell.MaximumRange)
            {
                return false;
            }
        }

        FVisObject visObject = Unit.ProcessImpactEffectTag(tag, Unit, targetUnit);

        if (visObject != null)
        {
            // See if we need to track it
            if (tag.Track)
            {
                // Tracking hands the created visual object to the unit as its TrackedEffect.
                Unit.TrackedEffect = visObject;
            }
        }

        return true;
    }

    public override bool HandleInterruptOverrideTag(FAnimTagInterruptOverride tag)
    {
        // Store internally
        mInterruptOverride = tag.On;
        return true;
    }

    /// <summary>
    /// Attack tags count only in Work or FinishAnim, so a stray tag during Move or WaitForROF is
    /// rejected. Failed work, a dead target or a spell now on cooldown all move the action to
    /// FinishAnim, which then waits for the animation's end tag.
    /// </summary>
    public override bool HandleAttackTag(FAnimTagAttack tag)
    {
        if (mState != States.Work && mState != States.FinishAnim)
        {
            return false;
        }

        if (!DoActualWork(tag))
        {
            SetState(States.FinishAnim);
            return false;
        }

        FUnit targetUnit = GetTargetUnit();
        if (targetUnit == null || !targetUnit.IsAliveAndWell)
        {
            if (mState != States.FinishAnim)
            {
                SetState(States.FinishAnim);
                return true;
            }
        }
        if (Unit.IsOnCooldown(mGear, mSpell))
        {
            SetState(States.FinishAnim);
            return true;
        }

        return true;
    }

    /// <summary>
    /// Applies the spell once, either by spawning its projectile prototype or by applying it
    /// directly to the target. It then starts the ROF timer and, if there is one, the cooldown, and
    /// counts the work. It returns false if the target or spell is missing, out of range, or the
    /// projectile or apply step fails.
    /// </summary>
    protected bool DoActualWork(FAnimTagAttack attackTag)
    {
        FUnit targetUnit = GetTargetUnit();
        if (targetUnit == null)
        {
            return false;
        }

        if (mSpell == null)
        {
            return false;
        }

        // If we are too far away from the target, something's wrong
        float maximumRange = mSpell.MaximumRange + Unit.ProtoUnit.BonusRangeAtAttackTag;
        if (!Unit.IsAWorldControlUnit() && Unit.GetDistanceToUnit(targetUnit, false) > maximumRange)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(mSpell.ProjectileProtoUnit))
        {
            FProtoUnit proto = FProtoUnitManager.GetProtoUnit(mSpell.ProjectileProtoUnit);
            if (proto != null)
            {
                // Create the projectile
                FAttackInfo attackInfo = attackTag == null ? null : attackTag.AttackInfo;
                if (FApp.World.CreateProjectile(Unit.Player.Name, proto, mSpell, Unit, targetUnit, attackInfo, true) == null)
                {
                    return false;
                }
            }
        }
        else
        {
            FSpellTargetData targetData = new FSpellTargetData();
            targetData.SourceID = Unit.SimID;
            targetData.AddTarget(targetUnit.SimID, Unit.World);
            targetData.CameraID = Unit.PlayerID;
            if (attackTag != null)
                targetData.AttackInfo = attackTag.AttackInfo;
            else
                targetData.AttackInfo = null;

            if (!mSpell.Apply(Unit.World, targetData, false))
            {
                return false;
            }

            // Attack dummies do not get the extra time on the impact frame.
            if (!targetUnit.IsTag(FSimTagManager.AttackDummyTagID))
            {
                if (Unit.AnimController != null)
                {
                    Unit.AnimController.ExtendTimeToNextFrameForImpact();
                }
            }
        }

        // Start cooldown
        if (mROF > 0)
        {
            Unit.SetROFTimer(mROF);
        }
        if (mSpell.Cooldown > 0.0f)
        {
            Unit.StartCooldown(mGear, mSpell);
        }

        mWorkDoneCount++;

        // Moving player control units to FinishAnim after each application makes the next loop or
        // end tag finish with Success, instead of HandleAnimationEnd starting another Work round.
        if (Unit.IsAPlayerControlUnit())
        {
            // This is important, otherwise 2 frames are played
            SetState(States.FinishAnim);
        }

        return true;
    }

    /// <summary>
    /// Checks the spell with CanApply and then applies it, with no range check and no projectile.
    /// Unlike DoActualWork it starts only the ROF timer and not the spell cooldown. mSpell is not
    /// null-checked here, because the only caller in SetState reaches it only when mSpell is not
    /// null.
    /// </summary>
    protected bool DoImmediateWork()
    {
        if (FApp.World == null || FApp.PageWorld == null)
        {
            return false;
        }

        FUnit targetUnit = GetTargetUnit();
        if (targetUnit == null)
        {
            return false;
        }

        FSpellTargetData targetData = new FSpellTargetData();
        targetData.SourceID = Unit.SimID;
        targetData.AddTarget(targetUnit.SimID, Unit.World);
        targetData.AttackInfo = null;
        targetData.CameraID = Unit.PlayerID;
        if (mSpell.CanApply(Unit.World, FRandom.Generic, targetData, -1) != FSpell.CanApplyStatus.Success)
        {
            return false;
        }

        if (!mSpell.Apply(Unit.World, targetData, false))
        {
            return false;
        }

        // Start cooldown
        if (mROF > 0)
        {
            Unit.SetROFTimer(mROF);
        }

        mWorkDoneCount++;

        return true;
    }

    /// <summary>
    /// The slide heads horizontally toward a live target, or along the unit's forward direction
    /// otherwise. The distance and velocity from the tag replace any slide still in progress.
    /// </summary>
    public override bool HandleStartSlideTag(FAnimTagStartSlide tag)
    {
        mSlideDirection = Unit.Forward;
        FUnit targetUnit = GetTargetUnit();
        if (targetUnit != null && targetUnit.IsAliveAndWell)
        {
            mSlideDirection = targetUnit.SimPosition - Unit.SimPosition;
            mSlideDirection.y = 0.0f;
            mSlideDirection.Normalize();
        }
        mSlideDistance = tag.Distance;
        mSlideVelocity = tag.Velocity;
        return true;
    }

    /// <summary>
    /// A negative Multiply or Set means that field is unused, and Multiply wins when both are set.
    /// Example: a resistance of 0.5 with Multiply 2 becomes 1.0. An unknown damage type is ignored,
    /// and the tag always counts as handled.
    /// </summary>
    public override bool HandleModifyDamageResistanceTag(FAnimTagModifyDamageResistance tag)
    {
        // Find damage type
        FDamageType dt = FDamageTypeManager.GetDamageTypeByName(tag.DamageType);
        if (dt != null)
        {
            if (tag.Multiply >= 0.0f)
            {
                float dr = Unit.GetDamageResistance(dt.ID);
                Unit.SetDamageResistance(dt.ID, dr * tag.Multiply);
            }
            else if (tag.Set >= 0.0f)
            {
                Unit.SetDamageResistance(dt.ID, tag.Set);
            }
        }
        return true;
    }

    /// <summary>
    /// Moves the unit along the slide direction by velocity times the frame time, capped at the
    /// distance left. Any remainder below epsilon, a unit that cannot move, or a target whose AI is
    /// a goo pile cancels the slide.
    /// </summary>
    protected void UpdateSlide(FUnit targetUnit, float deltaTime)
    {
        if (mSlideDistance < FUtil.Epsilon)
        {
            mSlideDistance = 0.0f;
            return;
        }

        if (!Unit.CanMove)
        {
            mSlideDistance = 0.0f;
            return;
        }

        // Critter interrupt
        if (targetUnit != null && targetUnit.AI != null)
        {
            if (targetUnit.AI is FUnitAIGooPile)
            {
                mSlideDistance = 0.0f;
                return;
            }
        }

        // Calculate how far we are sliding
        float d = deltaTime * mSlideVelocity;
        if (d > mSlideDistance)
        {
            d = mSlideDistance;
            mSlideDistance = 0.0f;
        }
        else
        {
            mSlideDistance -= d;
        }

        Vector3 newPosition = mSlideDirection * d;
        newPosition += Unit.SimPosition;

        // Do collision check
        List<FUnit> collisions = new List<FUnit>();
        FWorld.UnitCollisionResult result = Unit.World.ProjectForCollisions(this, Unit, Unit.SimPosition, newPosition, 0.1f, true, collisions, null, false);
        if (result == FWorld.UnitCollisionResult.CollisionTerrain)
        {
            // Terrain collisions always stop the slide
            mSlideDistance = 0.0f;
            return;
        }

        if (result == FWorld.UnitCollisionResult.CollisionUnit)
        {
            // Go through mobs
            bool didCollideWithNonMob = false;
            for (int i = 0; i < collisions.Count; i++)
            {
                // Mobs are passed through, except the target itself. Any other unit, or the
                // target, blocks the slide and cancels what is left of it.
                if (!(collisions[i].IsTag(FSimTagManager.MobTagID)) || (collisions[i] == targetUnit))
                {
                    didCollideWithNonMob = true;
                }
            }
            if (didCollideWithNonMob)
            {
                // Non-mob collisions also stop the slide
                mSlideDistance = 0.0f;
                return;
            }
        }

        // Move 'if no obstruction'
        Unit.SetSimPosition(newPosition, true, false);
    }

    /// <summary>
    /// Loop and end tags share the same handling, so a looping animation repeats the work at each
    /// loop point.
    /// </summary>
    public override bool HandleLoopTag()
    {
        return HandleAnimationEnd();
    }

    public override bool HandleEndTag()
    {
        return HandleAnimationEnd();
    }

    /// <summary>
    /// In FinishAnim, or with no live target, the action ends as a success. A target out of full
    /// range, while not already moving, sends the unit back to Move, or fails the action if the
    /// unit cannot move. In Work, the state is entered again, which either plays the next attack or
    /// waits for ROF.
    /// </summary>
    protected bool HandleAnimationEnd()
    {
        FUnit targetUnit = GetTargetUnit();
        if (mState == States.FinishAnim || targetUnit == null || !targetUnit.IsAliveAndWell)
        {
            SetState(States.Success);
            return true;
        }

        if (!FUnitAction.IsTargetInRange(Unit, targetUnit, mMaxRange, mMinRange) && mState != States.Move)
        {
            if (Unit.CanMove)
            {
                if (!SetState(States.Move))
                {
                    SetState(States.Fail);
                }
            }
            else
            {
                SetState(States.Fail);
            }
            return true;
        }

        // Do another iteration
        if (mState == States.Work)
        {
            if (!SetState(States.Work))
            {
                SetState(States.Fail);
            }
        }

        return true;
    }

    /// <summary>
    /// Removes the child move, releases any attack reservation and the working-unit registration on
    /// a target that can still be resolved, and then removes the beam.
    /// </summary>
    public override void QueueForRemoval()
    {
        // Base
        base.QueueForRemoval();

        if (mMoveAction != null)
        {
            mMoveAction.QueueForRemoval();
            mMoveAction = null;
        }

        // Free targets
        FUnit targetUnit = GetTargetUnit();
        if (targetUnit != null)
        {
            if (MadeAttackReservation)
            {
                MadeAttackReservation = false;
                Unit.RemoveAttackReservation();
            }
            targetUnit.RemoveWorkingUnit(Unit);
        }

        ClearBeam();
    }

    /// <summary>
    /// Any existing beam is removed before a new one is made. Calling UpdateBeam with zero time
    /// places the new beam before the next frame's update.
    /// </summary>
    public override bool HandlePowerStartEffectTag(FAnimTagPowerStartEffect tag)
    {
        if (mSpell == null)
        {
            return true;
        }
        if (string.IsNullOrEmpty(mSpell.BeamPrefab))
        {
            return true;
        }

        ClearBeam();
        mBeamHelper = new FBeamHelper(Unit, new List<FUnit>() { GetTargetUnit() }, mSpell.BeamPrefab, tag.LaunchBone);
        UpdateBeam(0.0f);

        return true;
    }

    public override bool HandlePowerEndEffectTag(FAnimTagPowerEndEffect tag)
    {
        ClearBeam();
        return true;
    }

    protected void ClearBeam()
    {
        if (mBeamHelper == null)
        {
            return;
        }

        // The beams are removed under the unit's ID, and dropping the helper makes UpdateBeam do
        // nothing afterwards.
        mBeamHelper.RemoveBeams(Unit.ID, true);
        mBeamHelper = null;
    }

    protected void UpdateBeam(float deltaTime)
    {
        if (mBeamHelper == null)
        {
            return;
        }

        mBeamHelper.OnUpdate(deltaTime);
    }

    /// <summary>
    /// Returns false for the same target or a null one. Otherwise only the stored ID changes, and
    /// the next GetTargetUnit call resolves the new unit.
    /// </summary>
    public override bool Retarget(FUnit newTarget)
    {
        FUnit prevTarget = GetTargetUnit();

        // Nothing to do if the new target is exactly the same as the previous target
        if (newTarget == prevTarget)
        {
            return false;
        }

        if (newTarget == null)
        {
            return false;
        }

        // Set new target
        mTargetID = newTarget.ID;

        return true;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        // Nothing here
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        // Nothing here
        base.LoadInternal(reader);
    }
}
