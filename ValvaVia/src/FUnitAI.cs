/*
 * Runs a unit's base AI each frame and holds the logic chunks built from the unit's proto. Update
 * tracks idle and forced-think timers, then calls CheckActions (queued future actions,
 * auto-pickup, idle) and CheckLeash. It then either thinks or re-checks patrol once per tile, and
 * finally updates each logic chunk. Init must run before PostCreate, because Init creates the
 * chunks that PostCreate wires together with signals; GetInstance does both the creation and the
 * Init from a type name. The patrol, wander, run-away and target-selection helpers give move or
 * work orders to the unit, and most other virtual members are empty hooks here. SaveInternal and
 * LoadInternal share one field order, and version checks keep older streams readable.
 */
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine;

[SaveVersion(3)]
public class FUnitAI : IAnim2DTagResponder, ISaveRef, IFLogicChunkHost
{
    /// <summary>
    /// Unit this AI drives, set by Init or LoadInternal; most methods dereference it without a null
    /// check.
    /// </summary>
    protected FUnit mUnit;
    public FUnit Unit { get { return mUnit; } }
    /// <summary>
    /// Set by DoNeedThink or by derived AIs; Update then calls CheckThink, which clears it.
    /// </summary>
    protected bool mNeedThink;
    /// <summary>
    /// Seconds the unit has spent idle in a row, built up in Update and zeroed when it stops
    /// idling; DoWander compares it with mWanderTimeout.
    /// </summary>
    protected float mIdleTimer;
    protected float mWanderTimeout;
    /// <summary>
    /// Grows on every Update and returns to 0 after each think, whether the think was forced or
    /// requested.
    /// </summary>
    protected float mForcedThinkTimer;
    /// <summary>
    /// Tile where CheckThinkPatrol last ran; invalid while no patrol move is active, so the first
    /// tile of a new patrol always gets a check.
    /// </summary>
    protected FPoint2 mLastPatrolTile = FPoint2.invalid;
    /// <summary>
    /// Walking direction along a non-looping patrol path, flipped at either end by
    /// FindNextPatrolPointIndex.
    /// </summary>
    protected bool mReversePatrol;
    /// <summary>
    /// True only while ApplySavedState or PostApplySavedState is running.
    /// </summary>
    public bool LoadingInitialState { get; set; }
    public bool PausePatrol { get; set; }
    public FWorld World { get; protected set; }
    /// <summary>
    /// Lets CheckActions play the fallback "Idle" animation only on its first call; CheckActions
    /// clears it afterwards.
    /// </summary>
    public bool FirstCheckAction { get; set; } = true;

    /// <summary>
    /// Filled in proto order by InitLogicChunksAndSignalsFromProtos and replaced as a whole by
    /// LoadInternal.
    /// </summary>
    public List<FLogicChunk> LogicChunks { get; protected set; } = new List<FLogicChunk>();

    public static float cDefaultMoveTolerance = 0.1f;

    // string builder
    private static StringBuilder sStringBuilder = new StringBuilder();

    public FUnitAI()
    {
    }

    /// <summary>
    /// Builds a signal with no sender, addressed to the named chunk and pin on this unit, and hands
    /// it straight to that chunk's OnSignal. With no unit the address uses ID -1. If the address,
    /// the signal or the target chunk cannot be obtained, the method returns without doing
    /// anything.
    /// </summary>
    public void CreateAndSendInternalSignal(string chunkName, FPin pin)
    {
        int unitID = -1;
        if (Unit != null)
        {
            unitID = Unit.ID;
        }

        FSignalAddress toSignalAddress = FSignalAddress.Create(unitID, chunkName, pin);
        if (toSignalAddress == null)
        {
            return;
        }

        FSignal retSignal = FSignal.Create(null, toSignalAddress);
        if (retSignal == null)
        {
            return;
        }

        FLogicChunk toLogicChunk = toSignalAddress.GetLogicChunk();
        if (toLogicChunk == null)
        {
            return;
        }

        toLogicChunk.OnSignal(retSignal);
    }

    /// <summary>
    /// Hook with no behaviour in this class.
    /// </summary>
    public virtual void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad)
    {
        // do nothing, derived classes will implement
    }

    /// <summary>
    /// Linear search by exact name; with duplicate names the earliest chunk wins, and null comes
    /// back when nothing matches.
    /// </summary>
    public FLogicChunk GetLogicChunkByName(string name)
    {
        for (int i = 0; i < LogicChunks.Count; i++)
        {
            if (LogicChunks[i].Name == name)
            {
                return LogicChunks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first chunk, in list order, that is a T or derives from T, or null if there is
    /// none.
    /// </summary>
    public T GetOneLogicChunk<T>() 
        where T : FLogicChunk
    {
        for (int i = 0; i < LogicChunks.Count; i++)
        {
            T logicChunk = LogicChunks[i] as T;
            if (logicChunk != null)
            {
                return logicChunk;
            }
        }

        return null;
    }

    /// <summary>
    /// Writes one line holding the runtime AI type, the state, the timers (two decimals) and the
    /// last patrol tile, then lets each chunk append its own dump. The text is built in the shared
    /// static builder and copied out at the end.
    /// </summary>
    public string GetDumpString(string indention, string indent)
    {
        string aiType = base.GetType().ToString();
        string idleTimer = mIdleTimer.ToString("F2");
        string forcedThinkTimer = mForcedThinkTimer.ToString("F2");
        string wanderTimeout = mWanderTimeout.ToString("F2");

        sStringBuilder.Clear();
        string state = GetState();
        // GetState returns null in this base class, so the base dump shows "NA".
        if (string.IsNullOrEmpty(state))
        {
            state = "NA";
        }
        sStringBuilder.AppendFormat("{0}UnitAI: Type={1}, State={2}, Idle={3}, ForcedThink={4}, LastPatrolTile={5}, Wander={6}.", indention, aiType, state, idleTimer, forcedThinkTimer, mLastPatrolTile, wanderTimeout);

        for (int i = 0; i < LogicChunks.Count; ++i)
        {
            LogicChunks[i].AppendDumpString(sStringBuilder);
        }

        return sStringBuilder.ToString();
    }

    public void Dump(string indention, string indent, Action<string> log)
    {
        log(GetDumpString(indention, indent));
    }

    /// <summary>
    /// Binds the unit and the world, seeds the first wander delay, then creates the logic chunks.
    /// Example: with WanderTimeout 10, the first wander can happen after 1 second of idling.
    /// </summary>
    public virtual void Init(FUnit unit)
    {
        mUnit = unit;
        World = FApp.World;

        if (mUnit.ProtoUnit.Wanders)
        {
            //Randomize wander so not everything tries to do it at the same time
            mWanderTimeout = 0.1f * mUnit.ProtoUnit.WanderTimeout;
        }

        InitLogicChunksAndSignalsFromProtos();
    }

    /// <summary>
    /// Creates one chunk per non-null proto entry in proto order. Creation stops at the first chunk
    /// the factory returns null for or whose Init fails, so later protos get no chunk; the chunks
    /// created before it are kept.
    /// </summary>
    protected void InitLogicChunksAndSignalsFromProtos()
    {
        if (mUnit == null)
        {
            return;
        }

        FProtoUnit protoUnit = mUnit.ProtoUnit;
        if (protoUnit == null)
        {
            return;
        }

        for (int i = 0; i < protoUnit.ProtoLogicChunks.Count; i++)
        {
            FProtoLogicChunk protoLogicChunk = protoUnit.ProtoLogicChunks[i];

            if (protoLogicChunk != null)
            {
                // create and init the logicChunk
                FLogicChunk logicChunk = FDerivedTypeFactory<FLogicChunk>.Create(protoLogicChunk.Type);

                if (logicChunk == null)
                {
                    return;
                }

                if (!logicChunk.Init(protoLogicChunk, this))
                {
                    return;
                }

                LogicChunks.Add(logicChunk);
            }
        }
    }

    public virtual void Destroy()
    {
    }

    /// <summary>
    /// Plays at the GameObject's transform position when one exists, otherwise at the unit's
    /// VisPosition. Returns false when the name is not valid or there is no unit or sound manager,
    /// and true once playback has been requested.
    /// </summary>
    public bool PlaySoundSet(string soundSetName)
    {
        if ((FCoreUtil.Valid(soundSetName) == false) || (Unit == null) || (FApp.SoundManager == null))
        {
            return false;
        }

        if (Unit.GO != null)
        {
            FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, Unit.GO.transform.position, 1f, 1f, false, true);
        }
        else
        {
            FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, Unit.VisPosition, 1f, 1f, false, true);
        }

        return true;
    }

    /// <summary>
    /// For each proto signal, resolves the from and to address strings against this unit and
    /// registers the signal as outgoing on the source chunk, but only when IsValid holds. It then
    /// passes the unit's placement to the chunks. The chunks must already exist from Init.
    /// </summary>
    public virtual void PostCreate()
    {
        FProtoUnit protoUnit = mUnit.ProtoUnit;
        if (protoUnit != null)
        {
            List<FProtoSignalAddress> protoSignalAddresses = protoUnit.ProtoSignals;
            if (protoSignalAddresses != null)
            {
                int protoSignalCount = protoSignalAddresses.Count;
                for (int i = 0; i < protoSignalCount; i++)
                {
                    FProtoSignalAddress protoSignalAddress = protoSignalAddresses[i];
                    FSignalAddress fromSignalAddress = FSignalAddress.CreateFromString(protoSignalAddress.FromAddressString, mUnit, false);
                    FSignalAddress toSignalAddress = FSignalAddress.CreateFromString(protoSignalAddress.ToAddressString, mUnit);

                    FSignal signal = FSignal.Create(fromSignalAddress, toSignalAddress);
                    if (signal.IsValid())
                    {
                        fromSignalAddress.GetLogicChunk().AddOutgoingSignal(signal);
                    }
                }
            }
        }

        if (mUnit.Placement != null)
        {
            SetPlacement(mUnit.Placement);
        }
    }

    /// <summary>
    /// A null placement is ignored; otherwise every chunk receives the same placement.
    /// </summary>
    public virtual void SetPlacement(FUnitPlacement placement)
    {
        if (placement == null)
        {
            return;
        }

        foreach (FLogicChunk logicChunk in this.LogicChunks)
        {
            logicChunk.SetPlacement(placement);
        }
    }

    /// <summary>
    /// Returns null for an empty name, for "none" in any letter case, or when the factory cannot
    /// create the type. Otherwise it returns a new instance already bound to the unit through Init.
    /// </summary>
    public static FUnitAI GetInstance(string typeName, FUnit unit)
    {
        if (string.IsNullOrEmpty(typeName) || typeName.ToLowerInvariant() == "none")
        {
            return null;
        }
            
        FUnitAI retVal = FDerivedTypeFactory<FUnitAI>.Create(typeName);

        if (retVal == null)
        {
            return null;
        }

        retVal.Init(unit);
        return retVal;
    }

    /// <summary>
    /// Does nothing for a unit with no proto or one that is not alive and well. The order of steps
    /// is timers, then actions, then leash, then think or patrol, then chunks.
    /// </summary>
    public virtual void Update(float deltaTime)
    {
        if (mUnit.ProtoUnit == null)
        {
            return;
        }

        if (!mUnit.IsAliveAndWell)
        {
            return;
        }

        if (mUnit.GetIsIdle(false))
        {
            mIdleTimer += deltaTime;
        }
        else
        {
            mIdleTimer = 0.0f;
        }

        // Keeps counting even on frames when no think is due, so a forced think fires as soon as
        // the timeout is reached.
        mForcedThinkTimer += deltaTime;

        CheckActions(deltaTime);
        CheckLeash();
        bool needToCheckPatrol = false;

        FUnitActionMove moveAction = mUnit.GetMoveAction();
        // Patrol checks happen only while the current move is a patrol move; any other state
        // resets the last tile so the next patrol starts fresh.
        if (moveAction != null && moveAction.Parameters != null && moveAction.Parameters.Patrol)
        {
            needToCheckPatrol = true;
        }
        else
        {
            mLastPatrolTile = FPoint2.invalid;
        }

        // Example: with ForcedThinkTimeout 2, CheckThink runs at least every 2 seconds of updates;
        // a value of 0 or less turns forced thinks off. On frames without a think, patrol is
        // re-checked once each time the unit enters a new tile.
        if (mNeedThink || (mUnit.ProtoUnit.ForcedThinkTimeout > 0.0f && mForcedThinkTimer >= mUnit.ProtoUnit.ForcedThinkTimeout))
        {
            CheckThink();
            mForcedThinkTimer = 0.0f;
        }
        else
        {
            if (needToCheckPatrol && (mLastPatrolTile != mUnit.TilePosition))
            {
                CheckThinkPatrol();
                mLastPatrolTile = mUnit.TilePosition;
            }
        }

        // update the logicChunks
        int logicChunkCount = this.LogicChunks.Count;
        for (int i = 0; i < logicChunkCount; i++)
        {
            FLogicChunk logicChunk = this.LogicChunks[i];
            if (logicChunk != null)
            {
                logicChunk.Update(deltaTime);
            }
        }
    }

    public virtual void HandleSwitch()
    {
    }

    /// <summary>
    /// Skipped while the unit has control actions or sits in an inventory. Each call starts at most
    /// one of a queued future action or an auto-pickup; if neither starts, the unit falls back to
    /// its idle behaviour.
    /// </summary>
    protected virtual void CheckActions(float deltaTime)
    {
        if (mUnit.GetNumberControlActions() > 0)
        {
            return;
        }

        if (mUnit.IsInInventory)
        {
            return;
        }

        // Only do one action at a time
        bool needThinkCheck = false;

        if (mUnit.FutureActionList.Count > 0)
        {
            mUnit.DoFutureAction();
            needThinkCheck = true;
        }
        else if (mUnit.IsTag(FSimTagManager.AutoPickupTagID))
        {
            bool shouldDoAutoPickupAction = true;

            // Don't auto pickup if control units are already about to try to pickup this item
            for (int i = 0; i < mUnit.World.ControlUnits.Count; ++i)
            {
                FUnit controlUnit = mUnit.World.ControlUnits[i];
                if (controlUnit.PendingReceiveLoot.Contains(mUnit))
                {
                    shouldDoAutoPickupAction = false;
                    break;
                }
            }

            if (shouldDoAutoPickupAction == true)
            {
                // Counts as acting only when DoLootItem returns a non-null result.
                if (mUnit.DoLootItem(null, new Vector3(-1, -1, -1)) != null)
                {
                    needThinkCheck = true;
                }
            }
        }

        if (!needThinkCheck)
        {
            if (mUnit.ProtoUnit.HasIdleActions)
            {
                mUnit.DoIdle();
            }
            else
            {
                //Play idle animation if available
                if (FirstCheckAction && string.IsNullOrEmpty(mUnit.GetCurrentAnimName()))
                {
                    mUnit.PlayAnim("Idle");
                }
            }
        }

        FirstCheckAction = false;
    }

    /// <summary>
    /// Applies only to protos that leash, and not while a leash action is already first in line.
    /// Example: with LeashDistance 8, a unit 9 away from LeashPosition is stopped and sent back
    /// with tolerance 0.1.
    /// </summary>
    protected virtual void CheckLeash()
    {
        if (!mUnit.ProtoUnit.Leashes)
        {
            return;
        }

        FUnitAction unitAction = mUnit.GetFirstControlAction();
        if (unitAction != null && unitAction.IsLeash)
        {
            return;
        }

        if (mUnit.GetDistanceToPoint(mUnit.LeashPosition) <= mUnit.ProtoUnit.LeashDistance)
        {
            return;
        }

        mUnit.DoStop();
        FMoveParameters parameters = new FMoveParameters();
        parameters.Leash = true;
        mUnit.DoMove(-1, null, mUnit.LeashPosition, 0.1f, parameters);
    }

    /// <summary>
    /// The base version only clears the request; derived AIs override it to pick actions.
    /// </summary>
    protected virtual void CheckThink()
    {
        mNeedThink = false;
    }

    /// <summary>
    /// Legacy saves restore the AI by state name. Newer saves restore each saved chunk into the
    /// existing chunk of the same name, and saved chunks with no match are skipped.
    /// </summary>
    public virtual void ApplySavedState(FFateSaveGameWorldUnit worldUnit)
    {
        this.LoadingInitialState = true;
        if (worldUnit.IsLegacyAI)
        {
            SetState(worldUnit.LegacyAIState);
        }
        else
        {
            foreach (KeyValuePair<string, FLogicChunk> logicChunk in worldUnit.LogicChunks)
            {
                FLogicChunk existingLogicChunk = GetLogicChunkByName(logicChunk.Key);
                if (existingLogicChunk != null)
                {
                    existingLogicChunk.RestoreStateFromSave(logicChunk.Value);
                }
            }
        }

        this.LoadingInitialState = false;
    }

    /// <summary>
    /// Second restore pass over the same name matches; it applies only to non-legacy saves.
    /// </summary>
    public virtual void PostApplySavedState(FFateSaveGameWorldUnit worldUnit)
    {
        this.LoadingInitialState = true;

        // only post apply non-legacy save state, because ai relies on logic chunk state
        if (!worldUnit.IsLegacyAI)
        {
            foreach (KeyValuePair<string, FLogicChunk> logicChunk in worldUnit.LogicChunks)
            {
                FLogicChunk existingLogicChunk = GetLogicChunkByName(logicChunk.Key);
                if (existingLogicChunk != null)
                {
                    existingLogicChunk.PostRestoreStateFromSave(logicChunk.Value);
                }
            }
        }

        this.LoadingInitialState = false;
    }

    /// <summary>
    /// Base version accepts any state name and reports success.
    /// </summary>
    public virtual bool SetState(string stateName)
    {
        return true;
    }

    public virtual string GetState()
    {
        return null;
    }

    protected virtual void CheckThinkPatrol()
    {
    }

    public virtual void HandleQueueForRemoval()
    {
    }

    public virtual void HandleAttackWaveStart()
    {
    }

    public virtual bool HasSpecialContext()
    {
        return false;
    }

    public virtual bool HasSpecialContextAvailable()
    {
        return false;
    }

    public virtual void DoSpecialContextAction()
    {
    }

    public virtual void OnPowerChange(string sourceName, bool newState)
    {
    }

    public void DoNeedThink()
    {
        mNeedThink = true;
    }

    public virtual void DoTakeDamage(int attackerUnitID)
    {
    }

    /// <summary>
    /// Returns false when there is no patrol path or patrol is paused. An invalid current index
    /// falls back to 0. If the unit already stands on that point, it moves on to
    /// FindNextPatrolPointIndex; an unchanged index means there is nowhere new to go (a
    /// one-waypoint path, for example), and a result of -1 is stored and then fails validation.
    /// Otherwise the unit walks, without running, to the waypoint.
    /// </summary>
    public bool DoPatrol()
    {
        if (mUnit.PatrolPath == null || PausePatrol)
        {
            return false;
        }

        int patrolPointIndex = mUnit.CurrentPatrolPointIndex;
        if (!IsPatrolPointIndexValid(patrolPointIndex))
        {
            patrolPointIndex = 0;
        }

        bool needAnimIdle = IsAtPatrolPointIndex(patrolPointIndex);
        if (needAnimIdle)
        {
            int targetPatrolPointIndex = FindNextPatrolPointIndex();
            if (targetPatrolPointIndex == patrolPointIndex)
            {
                return false;
            }

            patrolPointIndex = targetPatrolPointIndex;
        }

        mUnit.CurrentPatrolPointIndex = patrolPointIndex;

        if (!IsPatrolPointIndexValid(patrolPointIndex))
        {
            return false;
        }

        Vector3 patrolPoint = mUnit.PatrolPath.GetSimSpaceWaypoint(patrolPointIndex);
        FMoveParameters parameters = new FMoveParameters();
        parameters.Patrol = true;
        parameters.CanRun = false;
        if (mUnit.DoMove(-1, null, patrolPoint, cDefaultMoveTolerance, parameters) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Valid means 0 &lt;= index &lt; WaypointCount of the unit's patrol path.
    /// </summary>
    public bool IsPatrolPointIndexValid(int index)
    {
        if (index < 0)
        {
            return false;
        }

        if (mUnit.PatrolPath == null || mUnit.PatrolPath.WaypointCount <= index)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The unit counts as at the point when it shares the waypoint's tile or is within
    /// cDefaultMoveTolerance of it in sim space.
    /// </summary>
    public bool IsAtPatrolPointIndex(int index)
    {
        FTriggerPath patrolPath = mUnit.PatrolPath;
        if (patrolPath == null)
        {
            return false;
        }

        Vector3 simSpaceWaypoint = patrolPath.GetSimSpaceWaypoint(index);
        FPoint2 tilePoint = FWorld.SimToTile(simSpaceWaypoint);
        if (Unit.TilePosition == tilePoint)
        {
            return true;
        }

        if ((simSpaceWaypoint - mUnit.SimPosition).magnitude < cDefaultMoveTolerance)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks whether a path to the waypoint exists with zero tolerance; the endpoint adjustment is
    /// discarded.
    /// </summary>
    public bool CanPathToPatrolPoint(int index)
    {
        FTriggerPath patrolPath = mUnit.PatrolPath;
        if (patrolPath == null)
        {
            return false;
        }

        Vector3 simSpaceWaypoint = patrolPath.GetSimSpaceWaypoint(index);
        float endPointBlockedAdjustment;
        return Unit.World.CanPathToPosition(mUnit, simSpaceWaypoint, 0.0f, out endPointBlockedAdjustment);
    }

    /// <summary>
    /// Returns -1 when the unit cannot move, has no path, or the path has no waypoints, and 0 when
    /// the path has one waypoint. Otherwise it steps from the current index in the patrol direction
    /// until it finds a point the unit is not on and can path to. Looping paths wrap to 0; other
    /// paths bounce. Example: count 4 walking forward from 3 gives 4, which flips to reverse at
    /// index 2. The method returns -1 if the step brings it back to the current index.
    /// </summary>
    public int FindNextPatrolPointIndex()
    {
        if (!mUnit.CanMove)
        {
            return -1;
        }

        FTriggerPath patrolPath = mUnit.PatrolPath;
        if (patrolPath == null)
        {
            return -1;
        }

        int count = patrolPath.WaypointCount;
        if (count == 0)
        {
            return -1;
        }
        else if (count == 1)
        {
            return 0;
        }

        bool canIncrement = true;
        if (mUnit.CurrentPatrolPointIndex < 0)
        {
            // Also writes 0 into the unit's current index; the first candidate tried is then index
            // 0 itself, with no step.
            mUnit.CurrentPatrolPointIndex = 0;
            canIncrement = false;
        }

        int originalPatrolPointIndex = mUnit.CurrentPatrolPointIndex;
        while (true)
        {
            if (canIncrement)
            {
                // increment index next patrol point
                if (mReversePatrol)
                {
                    originalPatrolPointIndex--;
                }
                else
                {
                    originalPatrolPointIndex++;
                }

                if (originalPatrolPointIndex >= count)
                {
                    if (patrolPath.Loop)
                    {
                        originalPatrolPointIndex = 0;
                    }
                    else
                    {
                        mReversePatrol = true;
                        originalPatrolPointIndex = count - 2;
                    }
                }
                else if (originalPatrolPointIndex < 0)
                {
                    // The continue goes back to the step, so reversing past 0 tries index 1 next.
                    mReversePatrol = false;
                    originalPatrolPointIndex = 0;
                    continue;
                }

                if (originalPatrolPointIndex == mUnit.CurrentPatrolPointIndex)
                {
                    // full circle around
                    return -1;
                }
            }
            else
            {
                canIncrement = true;
            }

            // try this patrol point
            bool isAtPatrolPoint = IsAtPatrolPointIndex(originalPatrolPointIndex);
            bool canPathToPatrolPoint = false;
            if (!isAtPatrolPoint)
            {
                canPathToPatrolPoint = CanPathToPatrolPoint(originalPatrolPointIndex);
            }

            if (!isAtPatrolPoint && canPathToPatrolPoint)
            {
                break;
            }
        }

        return originalPatrolPointIndex;
    }

    /// <summary>
    /// Hook: the base version returns the animation name unchanged.
    /// </summary>
    public virtual string GetAnimName(string animName)
    {
        return animName;
    }

    /// <summary>
    /// Flees from the first unit in AttackingUnitIDs. The destination is measured from
    /// LeashPosition, not from the unit's position: distance if it is positive, else LeashDistance
    /// - 1. Example: LeashDistance 6 with distance 0 gives a point 5 units from the leash point,
    /// away from the attacker. With setLeash the leash point moves to that destination.
    /// </summary>
    protected virtual void DoRunAwayFromAttacker(float distance, bool setLeash)
    {
        if (mUnit.AttackingUnitIDs.Count <= 0)
        {
            return;
        }

        FUnit attackerUnit = mUnit.World.GetUnit(mUnit.AttackingUnitIDs[0]);
        if (attackerUnit == null)
        {
            return;
        }

        Vector3 offset = mUnit.SimPosition - attackerUnit.SimPosition;
        // When the two units overlap in XZ there is no direction, so +X is used instead.
        if (FUtil.magnitudeXZ(offset) < FUtil.Epsilon)
        {
            offset = new Vector3(1.0f, 0.0f, 0.0f);
        }
        else
        {
            offset.Normalize();
        }

        if (distance > 0.0f)
        {
            offset *= distance;
        }
        else
        {
            offset *= (mUnit.ProtoUnit.LeashDistance - 1.0f);
        }

        Vector3 runAwayLocation = mUnit.LeashPosition + offset;

        if (setLeash)
        {
            mUnit.SetLeashPosition(runAwayLocation);
        }

        mUnit.DoStop();
        mUnit.DoMove(-1, null, runAwayLocation, 0.1f, new FMoveParameters());
    }

    /// <summary>
    /// Picks the nearest control unit among the control players, then moves to LeashDistance - 1
    /// from LeashPosition in the direction away from it, with walking turned off. Does nothing when
    /// no player has a control unit.
    /// </summary>
    public virtual void DoRunAwayFromClosestControlPlayer()
    {
        List<FUnit> controlUnits = new List<FUnit>();
        foreach (FPlayer player in mUnit.World.ControlPlayers)
        {
            if (player.ControlUnit != null)
            {
                controlUnits.Add(player.ControlUnit);
            }
        }
            
        if (controlUnits.Count == 0)
        {
            return;
        }

        FUnit targetControlUnit = controlUnits[0];
        float distanceToControlUnit = mUnit.GetDistanceToUnit(targetControlUnit);
        for (int i = 1; i < controlUnits.Count; ++i)
        {
            FUnit controlUnit = controlUnits[i];
            float distance = mUnit.GetDistanceToUnit(controlUnit);
            if (distance < distanceToControlUnit)
            {
                targetControlUnit = controlUnit;
                distanceToControlUnit = distance;
            }
        }

        if (targetControlUnit == null)
        {
            return;
        }

        Vector3 offset = mUnit.SimPosition - targetControlUnit.SimPosition;
        offset.Normalize();
        offset *= (mUnit.ProtoUnit.LeashDistance - 1.0f);

        Vector3 runAwayLocation = mUnit.LeashPosition + offset;

        mUnit.DoStop();
        FMoveParameters parameters = new FMoveParameters();
        parameters.CanWalk = false;
        mUnit.DoMove(-1, null, runAwayLocation, 0.1f, parameters);
    }

    /// <summary>
    /// Draws a random value in [0, WanderTimeoutVariance], then adds (WanderTimeout - variance)
    /// when the variance is smaller. Example: timeout 10 and variance 4 give 6 to 10 seconds; when
    /// the variance is at least the timeout, the range is 0 to the variance.
    /// </summary>
    protected void ResetWanderTimeout()
    {
        if (!mUnit.ProtoUnit.Wanders)
        {
            return;
        }

        mWanderTimeout = FRandom.Generic.RangeFloat(0.0f, mUnit.ProtoUnit.WanderTimeoutVariance);

        if (mUnit.ProtoUnit.WanderTimeoutVariance < mUnit.ProtoUnit.WanderTimeout)
        {
            mWanderTimeout += (mUnit.ProtoUnit.WanderTimeout - mUnit.ProtoUnit.WanderTimeoutVariance);
        }
    }

    /// <summary>
    /// A zero timeout lets the next DoWander proceed whatever the idle time.
    /// </summary>
    public void DoWanderSoon()
    {
        mWanderTimeout = 0.0f;
    }

    /// <summary>
    /// Wanders only after idling for at least mWanderTimeout. The timeout is reset before the move
    /// is ordered, so a failed move still waits a full new timeout. The destination is
    /// WanderDistance from LeashPosition along a random facing, reached by walking with tolerance
    /// 1.
    /// </summary>
    protected virtual bool DoWander()
    {
        if (!mUnit.ProtoUnit.Wanders)
        {
            return false;
        }

        if (mIdleTimer < mWanderTimeout)
        {
            return false;
        }

        ResetWanderTimeout();

        Vector3 offset = mUnit.GetFaceRandomDirection();
        offset.Normalize();
        offset *= mUnit.ProtoUnit.WanderDistance;

        Vector3 wanderLocation = mUnit.LeashPosition + offset;

        mUnit.DoStop();
        FMoveParameters parameters = new FMoveParameters();
        parameters.Wander = true;
        parameters.CanRun = false;
        if (mUnit.DoMove(-1, null, wanderLocation, 1.0f, parameters) == null)
        {
            return false;
        }

        return true;
    }

    public virtual void FireTag(FAnimation animation, FAnimTag tag, int actionID)
    {
    }

    public virtual void FireLoopTag(FAnimation animation, int actionID)
    {
    }

    public virtual void FireEndTag(FAnimation animation, int actionID)
    {
    }

    public virtual void OnBuddyModeChange(FWorld.BuddyModes newMode)
    {
    }

    /// <summary>
    /// Candidates are the forced unit alone if it passes validation, otherwise every unit within
    /// SearchDistance that passes ValidateAttackTargets. With an avoid unit, the closest candidate
    /// that the avoid unit is not already working on is preferred; otherwise the closest candidate
    /// of all. The closest attacker of this unit then wins if it lies within 1 unit of that
    /// distance. Example: target at 5 and attacker at 5.8 returns the attacker; an attacker at 6.5
    /// would lose.
    /// </summary>
    public virtual FUnit FindTargetToAttack(FUnit avoidUnitsTargetedOnUnit = null, FUnit forceConsiderUnit = null)
    {
        List<FUnit> potentialTargets = FListPool<FUnit>.Get();
        try
        {
            if (forceConsiderUnit != null)
            {
                if (ValidateAttackTargets(forceConsiderUnit))
                {
                    potentialTargets.Add(forceConsiderUnit);
                }
            }

            if (potentialTargets.Count <= 0)
            {
                mUnit.World.GetUnitsInArea(mUnit.SimPosition, mUnit.ProtoUnit.SearchDistance, potentialTargets, ValidateAttackTargets);
            }

            FUnit safePotentialTarget = null;
            float safePotentialTargetDistance = 0.0f;
            if (avoidUnitsTargetedOnUnit != null)
            {
                // first find a target that isn't being targeted by this unit
                for (int i = 0; i < potentialTargets.Count; ++i)
                {
                    FUnit potentialTarget = potentialTargets[i];
                    if (avoidUnitsTargetedOnUnit.WorkingUnitIDs.Contains(potentialTarget.ID))
                    {
                        // potentialTarget is already targeted, so avoid this target, unless we end up not finding any untargeted targets
                        continue;
                    }

                    float distance = mUnit.GetDistanceToUnit(potentialTarget);
                    if (safePotentialTarget == null || distance < safePotentialTargetDistance)
                    {
                        // potentialTarget is closer that the current potentialTarget
                        safePotentialTarget = potentialTarget;
                        safePotentialTargetDistance = distance;
                    }
                }
            }

            if (safePotentialTarget == null)
            {
                // choose the closest from the list, we have to attack someone
                for (int i = 0; i < potentialTargets.Count; ++i)
                {
                    FUnit potentialTarget = potentialTargets[i];
                    // safe position or not, we have to attack
                    float distance = mUnit.GetDistanceToUnit(potentialTarget);
                    if (safePotentialTarget == null || distance < safePotentialTargetDistance)
                    {
                        // potentialTarget is closer that the current potentialTarget
                        safePotentialTarget = potentialTarget;
                        safePotentialTargetDistance = distance;
                    }
                }
            }

            // make sure targeting self, stays targeted
            FUnit closestAttackerUnit = null;
            float closestAttackerDistance = 0.0f;
            for (int i = 0; i < mUnit.AttackingUnitIDs.Count; ++i)
            {
                FUnit attackingUnit = mUnit.World.GetUnit(mUnit.AttackingUnitIDs[i]);
                float distance = mUnit.GetDistanceToUnit(attackingUnit);
                // An attacker is considered only if it is closer than the best so far and is
                // either a candidate or passes validation itself.
                if (closestAttackerUnit == null || closestAttackerDistance > distance)
                {
                    if (potentialTargets.Contains(attackingUnit) || ValidateAttackTargets(attackingUnit))
                    {
                        closestAttackerUnit = attackingUnit;
                        closestAttackerDistance = distance;
                    }
                }
            }

            if (safePotentialTarget == closestAttackerUnit)
            {
                return safePotentialTarget;
            }
            else if (closestAttackerUnit == null)
            {
                return safePotentialTarget;
            }
            else if (safePotentialTarget == null)
            {
                return closestAttackerUnit;
            }
            else if (closestAttackerDistance <= (safePotentialTargetDistance + 1.0f))
            {
                return closestAttackerUnit;
            }

            return safePotentialTarget;
        }
        finally
        {
            // The pooled list goes back to the pool on every return path; only a unit from it
            // escapes.
            FListPool<FUnit>.Release(potentialTargets);
        }
    }

    /// <summary>
    /// Also passed as the area filter in FindTargetToAttack. A target is rejected at the first
    /// failing rule: inventory, tags, self, health, CanAttack, a recent revive, engagement limit,
    /// search arc, having no attack spell, leash reach, line of sight, buddy Stay mode, and finally
    /// pathing.
    /// </summary>
    protected virtual bool ValidateAttackTargets(FUnit potentialTarget)
    {
        if (potentialTarget == null)
        {
            // null needed to pass null as a filter
            return false;
        }

        if (potentialTarget.IsInInventory)
        {
            return false;
        }

        if (!potentialTarget.IsTag(FSimTagManager.SearchableTagID))
        {
            return false;
        }

        if (potentialTarget.IsTag(FSimTagManager.AttackDummyTagID))
        {
            return false;
        }

        if (!potentialTarget.IsTag(FSimTagManager.AttackableTagID))
        {
            return false;
        }

        if (Unit == potentialTarget)
        {
            return false;
        }

        if (!potentialTarget.IsAliveAndWell)
        {
            return false;
        }

        if (!Unit.CanAttack(potentialTarget))
        {
            return false;
        }

        // Units revived less than 1.5 GameTime ago are not targeted yet.
        if ((Unit.World.GameTime - potentialTarget.ReviveGameTime) < 1.5f)
        {
            // don't target them for a bit right after revive gametime
            return false;
        }

        // A negative limit turns this check off, and the unit's current target is exempt so it
        // keeps its own target. Buddies are capped at 1 attacker when the limit is above 1.
        // Example: with limit 3, a target already worked on by 3 units is rejected.
        if (Unit.ProtoUnit.TargetEngagementLimit >= 0 && ObeyTargetEngagementLimits(potentialTarget))
        {
            if (Unit.CurrentTargetUnit != potentialTarget)
            {
                int targetEngagementLimit = Unit.ProtoUnit.TargetEngagementLimit;
                if (potentialTarget.IsBuddy() && Unit.ProtoUnit.TargetEngagementLimit > 1)
                {
                    // don't allow more than one unit to attack the buddy
                    targetEngagementLimit = 1;
                }

                if (potentialTarget.WorkingUnitIDs.Count >= targetEngagementLimit)
                {
                    return false;
                }
            }
        }

        //Enforce search arc before entering combat
        if (!Unit.InCombat && Unit.ProtoUnit.SearchMinDot > -1.0f && !Unit.AttackingUnitIDs.Contains(potentialTarget.ID))
        {
            Vector2 unitDirFacing = mUnit.GetDirFromFacing();
            Vector3 targetDirVec = potentialTarget.SimPosition - Unit.SimPosition;
            targetDirVec.y = 0.0f;
            Vector2 targetDir = new Vector2(targetDirVec.x, targetDirVec.z);
            targetDir.Normalize();

            if (Vector2.Dot(unitDirFacing, targetDir) < Unit.ProtoUnit.SearchMinDot)
            {
                return false;
            }
        }

        //Find Best Attack Spell
        FUnit bestTargetingGear = null;
        FSpell bestAttackSpell = null;
        Unit.FindBestGearAndSpell("", potentialTarget, false, false, out bestTargetingGear, out bestAttackSpell);
        if (bestTargetingGear == null || bestAttackSpell == null)
        {
            return false;
        }

        float effectiveAttackRange = bestAttackSpell.MaximumRange;
        // The target's distance from the leash point, minus the obstruction radius and the spell
        // range, must not exceed LeashDistance. Example: leash 10, range 2 and radius 0.5 reject a
        // target 13 away, since 10.5 > 10.
        if (Unit.ProtoUnit.Leashes && (potentialTarget.GetDistanceToPoint(Unit.LeashPosition) - Unit.GetObstructionRadius() - effectiveAttackRange) > Unit.ProtoUnit.LeashDistance)
        {
            // attacking potentialTarget would take us over the leash distance
            return false;
        }

        if (!CanSeeTarget(potentialTarget))
        {
            return false;
        }

        // A buddy in Stay mode accepts only targets it can already reach with the spell.
        if (Unit.World.BuddyMode == FWorld.BuddyModes.Stay && Unit.IsBuddy() && Unit.GetDistanceToUnit(potentialTarget) > effectiveAttackRange)
        {
            // don't bother targeting something to run up and attack if the buddy is supposed to stand still
            return false;
        }

        // check the path to the potentialTarget
        float endpointBlockedAdjustment = 0.0f;
        // The path only needs to end within attack range of the target.
        if (!Unit.World.CanPathToUnit(Unit, potentialTarget, effectiveAttackRange, out endpointBlockedAdjustment))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Always true when the proto searches through walls; otherwise any collision between the two
    /// sim positions blocks sight.
    /// </summary>
    public bool CanSeeTarget(FUnit targetUnit)
    {
        if (Unit.ProtoUnit.SearchThroughWalls)
        {
            return true;
        }

        // check whether the respective units have line of sight (that is, no walls in between)
        FTile retFirstIntersectionTile = null;
        int retFirstIntersectedNeighborIndex = -1;
        if (Unit.World.CheckForCollision(Unit.SimPosition, targetUnit.SimPosition, 0.1f, 0.1f, false, true, null,
                out retFirstIntersectionTile, out retFirstIntersectedNeighborIndex))
        {
            // something blocks the line of sight
            return false;
        }

        return true;
    }

    public virtual void TauntedBy(FUnit unit)
    {
    }

    /// <summary>
    /// Hook that returns true, so the engagement limit applies by default.
    /// </summary>
    public virtual bool ObeyTargetEngagementLimits(FUnit unit)
    {
        return true;
    }

    /// <summary>
    /// The write order must match LoadInternal exactly. The last two fields are read only from
    /// stream versions 1 and 2 onward.
    /// </summary>
    public virtual void SaveInternal(FSavegameWriter writer)
    {
        FSaveRef.WriteRef(writer, mUnit);
        writer.Write(mNeedThink);
        writer.Write(mIdleTimer);
        writer.Write(mWanderTimeout);
        writer.Write(mForcedThinkTimer);
        writer.Write(mLastPatrolTile);
        writer.Write(mReversePatrol);
        FSaveRef.WriteRefList(writer, LogicChunks);
        writer.Write(PausePatrol);
        writer.Write(FirstCheckAction);
    }

    public virtual void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FUnitAI));
        mUnit = FSaveRef.ReadRef<FUnit>(reader);
        mNeedThink = reader.ReadBool();
        mIdleTimer = reader.ReadFloat();
        mWanderTimeout = reader.ReadFloat();
        mForcedThinkTimer = reader.ReadFloat();

        // Streams older than version 3 hold a float in this slot; it is read and dropped, and the
        // tile stays invalid.
        if (version < 3)
        {
            // throw away mLastPatrolTimeout
            reader.ReadFloat();
            mLastPatrolTile = FPoint2.invalid;
        }
        else
        {
            mLastPatrolTile = reader.ReadFPoint2();
        }

        mReversePatrol = reader.ReadBool();
        LogicChunks = FSaveRef.ReadRefList<FLogicChunk>(reader);

        // Older streams keep the defaults: PausePatrol false and FirstCheckAction true.
        if (version >= 1)
        {
            this.PausePatrol = reader.ReadBool();
        }
        if (version >= 2)
        {
            this.FirstCheckAction = reader.ReadBool();
        }
    }

    /// <summary>
    /// Hook that leaves the react animation unchanged.
    /// </summary>
    public virtual void OverrideReactAnim(FUnit attacker, ref string reactAnimation)
    {
    }
}
