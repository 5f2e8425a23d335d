/*
 * Manages a unit's queue of actions and turns player or AI commands into those actions: moving,
 * working with gear spells, special abilities, blocking, knockback, pushes and projectile flight.
 * Active actions live in mActionList and queued ones in mFutureActionList; actions that need unit
 * control replace one another through AddAction and RemoveControlActions, while other actions run
 * alongside them. Most Do methods follow one pattern: check that the unit can act, check or force
 * interruptibility, build an action, then add it, returning null or false at the first failed
 * step. The file also picks command sounds, impact points for incoming projectiles, and the target
 * a unit is currently tracking.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity, ISimTagContainer, ISaveRef
{
    public void PlaySelectSound()
    {
        // No sound plays when the proto unit has no select sound set.
        if(!string.IsNullOrEmpty(ProtoUnit.SelectSound))
        {
            PlaySoundSet(ProtoUnit.SelectSound);
        }
    }

    public void PlayMoveCommandSound()
    {
        // Only units owned by a control player try a unit-specific voice line; every other case
        // falls through to the generic UI sound.
        if(IsOwnedByAControlPlayer())
        {
            // The VO name is the unit's sound set name plus a suffix, and it is used only if the
            // sound manager can resolve that set.
            string soundName = SoundSetProtoUnitName + ".MoveVO";
            if(FApp.SoundManager.GetSoundSet(soundName) != null)
            {
                PlaySoundSet(soundName);
                return;
            }
        }

        // If no unique VO, play the default.
        PlaySoundSet("UIMove");
    }

    public void PlaySpellCommandSound(FSpell spell)
    {
        // If theres a sound on the spell, play that.
        if(spell != null && !string.IsNullOrEmpty(spell.SpellInvokeSoundSet))
        {
            PlaySoundSet(spell.SpellInvokeSoundSet);
            return;
        }

        // Otherwise, if this unit is owned by a control player, try to play an attack vo.
        if(IsOwnedByAControlPlayer())
        {
            string soundName = SoundSetProtoUnitName + ".AttackVO";
            if(FApp.SoundManager.GetSoundSet(soundName) != null)
            {
                PlaySoundSet(soundName);
                return;
            }
        }

        // If no unique VO, play the default.
        PlaySoundSet("UIAttack");
    }


    // Try to find a good starting point for projectiles to come from that gived
    // the incoming direction of projectiles.
    public Transform GetImpactPointForSource(FUnit sourceVisUnit, bool defaultToPos)
    {
        // Returns null with no game object or no source, even when defaultToPos is set.
        if(GO == null || sourceVisUnit == null)
        {
            return null;
        }
        
        // Points are searched in child objects, so a unit with no impact point component can only
        // fall back to its own transform.
        FImpactPoints ip = GO.GetComponentInChildren<FImpactPoints>();
        if(ip == null)
        {
            return defaultToPos ? GO.transform : null;
        }

        // First choice is a point matching the side the source comes from; a random point of any
        // side is the second choice; the unit's own transform is the last, and only when
        // defaultToPos allows it.
        Cardinal dir = IncomingDirection2D(sourceVisUnit);
        FImpactPoint point = ip.GetPointForDirection(dir, FRandom.Generic);
        if(point != null)
        {
            return point.transform;
        }

        point = ip.GetRandomPoint(FRandom.Generic);

        if(point == null && defaultToPos)
        {
            return GO.transform;
        }

        return point != null ? point.transform : null;
    }

    public Cardinal IncomingDirection2D(FUnit sourceVisUnit)
    {
        return IncomingDirection2D(sourceVisUnit.SimPosition);
    }

    public Cardinal IncomingDirection2D(Vector3 sourcePos)
    {
        // The offset runs from the source to this unit and is judged against this unit's Forward,
        // so the result is relative to the way the unit faces.
        return FUtil.IncomingDirection2D(SimPosition - sourcePos, Forward);
    }

    public Vector3 GetTargetPointForSource(FUnit sourceVisUnit, out bool foundValidPoint)
    {
        // Passing false means a null here only happens when no impact point exists, and the caller
        // gets SimPosition with foundValidPoint false instead.
        Transform t = GetImpactPointForSource(sourceVisUnit, false);
        if(t == null)
        {
            foundValidPoint = false;
            return SimPosition;
        }

        foundValidPoint = true;
        return t.position;
    }

    public void SetRenderQueueDepth(int level)
    {
        FGameObjectExtensions.SetMaterialRenderQueueRecursive(GO, level, -1);
    }
    
    public bool Selectable
    {
        // A unit is selectable only if it has a proto unit that allows selection, is alive and not
        // dying, and is not held in an inventory.
        get
        {
            if(null == mProtoUnit)
            {
                return false;
            }

            if(!mProtoUnit.Selectable)
            {
                return false;
            }

            if(!IsAlive || IsDying)
            {
                return false;
            }

            if(IsInInventory)
            {
                return false;
            }

            return true;
        }
    }

    // Give our AI a chance to do any thinking that might be desired..
    public void DoThink()
    {
        if(mAI != null)
        {
            // Without an AI this does nothing.
            mAI.DoNeedThink();
        }
    }

    public bool SetAIState(string stateName)
    {
        // Returns false without an AI; otherwise the AI's own result for the named state.
        if(mAI == null)
        {
            return false;
        }

        return mAI.SetState(stateName);
    }

    public int GetNextActionID()
    {
        // Post-increment style: with mNextActionID at 0 this returns 0 and leaves the field at 1,
        // so IDs start from the field's starting value.
        mNextActionID++;
        return mNextActionID - 1;
    }

    public FUnitAction GetAction(int id)
    {
        // Linear search of active actions only; actions still in mFutureActionList are not found.
        for(int i = 0; i < mActionList.Count; ++i)
        {
            if(mActionList[i].ID == id)
            {
                return mActionList[i];
            }
        }

        return null;
    }

    public bool AddAction(FUnitAction a, bool force = false)
    {
        // A null action is rejected before any current action is touched.
        if(a == null)
        {
            return false;
        }


        // A control action first clears every existing control action; if that is refused because
        // an action cannot be interrupted and force is false, the new action is dropped and the
        // old ones stay.
        if(a.RequiresUnitControl)
        {
            if(!RemoveControlActions(force))
            {
                return false;
            }
        }

        // OnAddedToUnit runs after the action is in the list, so the action can already see itself
        // among the unit's actions.
        mActionList.Add(a);
        a.OnAddedToUnit(this);
        return true;
    }
    
    public int GetNumberControlActions()
    {
        int count = 0;
        for(int i = 0; i < mActionList.Count; ++i)
        {
            // Counts only actions that need unit control; passive or contextual actions are
            // ignored.
            if(mActionList[i].RequiresUnitControl)
            {
                count++;
            }
        }

        return count;
    }
    
    public FUnitAction GetFirstControlAction()
    {
        // List order decides the result, so with several control actions the earliest added one is
        // returned.
        for(int i = 0; i < mActionList.Count; ++i)
        {
            if(mActionList[i].RequiresUnitControl)
            {
                return mActionList[i];
            }
        }

        return null;
    }
    
    public bool CanInterruptActions()
    {
        // Every active action is checked, including ones that do not need unit control, so one
        // non-interruptible background action blocks all interruptions; an empty list returns
        // true.
        for(int i = 0; i < mActionList.Count; ++i)
        {
            if(!mActionList[i].IsInterruptible)
            {
                return false;
            }
        }

        return true;
    }
    
    public bool RemoveControlActions(bool forceRemove)
    {
        // Forcing skips the interruptibility check entirely.
        if(!forceRemove && !CanInterruptActions())
        {
            return false;
        }

        // Matches are gathered in the shared scratch list first because removing from mActionList
        // inside the indexed loop would skip elements.
        mActionsToRemove.Clear();
        for(int i = 0; i < mActionList.Count; ++i)
        {
            if(mActionList[i].RequiresUnitControl)
            {
                // Each removed action is told to queue its removal before it leaves the list.
                mActionList[i].QueueForRemoval();
                mActionsToRemove.Add(mActionList[i]);
            }
        }

        for(int i = 0; i < mActionsToRemove.Count; ++i)
        {
            mActionList.Remove(mActionsToRemove[i]);
        }
        // The scratch list is cleared between passes so the future-list pass does not try to
        // remove active actions again.
        mActionsToRemove.Clear();
        
        // Queued control actions are dropped too, so a stopped unit will not later pick up an old
        // command through DoFutureAction.
        for(int i = 0; i < mFutureActionList.Count; ++i)
        {
            if(mFutureActionList[i].RequiresUnitControl)
            {
                mFutureActionList[i].QueueForRemoval();
                mActionsToRemove.Add(mFutureActionList[i]);
            }
        }

        for(int i = 0; i < mActionsToRemove.Count; ++i)
        {
            mFutureActionList.Remove(mActionsToRemove[i]);
        }
        mActionsToRemove.Clear();
        return true;
    }

    public void RemoveActions()
    {
        // Unlike RemoveControlActions this ignores interruptibility and clears every active and
        // queued action.
        foreach(FUnitAction a in mActionList)
        {
            a.QueueForRemoval();
        }
        mActionList.Clear();

        foreach(FUnitAction a in mFutureActionList)
        {
            a.QueueForRemoval();
        }
        mFutureActionList.Clear();
    }
    
    public void FinishActions()
    {
        // Actions are only notified, not removed; ActionFinished must not add to or remove from
        // mActionList during this foreach, or the enumerator throws.
        foreach(FUnitAction a in mActionList)
        {
            a.ActionFinished();
        }
    }

    public FUnit GetCurrentTargetUnit()
    {
        for(int i = 0; i < mActionList.Count; ++i)
        {
            // The first control action that reports a target wins.
            if(mActionList[i].RequiresUnitControl)
            {
                FUnit targetUnit = mActionList[i].GetTargetUnit();
                if(targetUnit != null)
                {
                    return targetUnit;
                }
            }
        }

        // In general, all user controlled working units will be tracking the world target that was issued.
        // Really, these should always go along with units that require unit control target, but do both for now for reliability.
        if(IsAWorldControlUnit() && FApp.PageWorld != null)
        {
            // A negative ID from the page world means no target is recorded for this unit.
            int targetID = FApp.PageWorld.GetTargetIDForControlUnit(ID);
            if(targetID >= 0)
            {
                return World.GetUnit(targetID);
            }
        }

        return null;
    }

    public bool RemoveTargetUnit(FUnit unitToRemove)
    {
        bool foundIt = false;
        for(int i = 0; i < mActionList.Count; ++i)
        {
            // Every matching control action is cleared, not just the first; the return value tells
            // whether any matched.
            if(mActionList[i].RequiresUnitControl && mActionList[i].GetTargetUnit() == unitToRemove)
            {
                foundIt = true;
                mActionList[i].RemoveTargetUnit();
            }
        }
        return foundIt;
    }
    
    public FUnitActionIdle GetIdleAction()
    {
        for(int i = 0; i < mActionList.Count; ++i)
        {
            // Returns the first idle action in the list whether or not it needs unit control.
            FUnitActionIdle idleAction = mActionList[i] as FUnitActionIdle;
            if(idleAction != null)
            {
                return idleAction;
            }
        }
        return null;
    }

    public FUnitActionWarp GetWarpAction()
    {
        for(int i = 0; i < mActionList.Count; ++i)
        {
            FUnitActionWarp warpAction = mActionList[i] as FUnitActionWarp;
            if(warpAction != null)
            {
                return warpAction;
            }
        }
        return null;
    }
    
    public FUnitActionPlayAnimation GetPlayAnimationAction()
    {
        for(int i = 0; i < mActionList.Count; ++i)
        {
            FUnitActionPlayAnimation anim = mActionList[i] as FUnitActionPlayAnimation;
            if(anim != null)
            {
                return anim;
            }
        }
        return null;
    }

    /// <summary>
    /// With the flag false, an empty list or no control action counts as idle; with it true, no
    /// control action returns false, so only a real idle action as first control action counts.
    /// Either way an idle action as first control action returns true, and any other control action
    /// returns false.
    /// </summary>
    public bool GetIsIdle(bool onlyCountActualActions = false)
    {
        if(!onlyCountActualActions)
        {
            if(mActionList.Count == 0)
            {
                return true;
            }
        }

        FUnitAction a = GetFirstControlAction();
        if(a == null)
        {
            // if we don't want to count any "contextual" actions, then no control action means we're idle.
            if(onlyCountActualActions)
            {
                return false;
            }

            return true;
        }

        if(a as FUnitActionIdle != null)
        {
            return true;
        }
        
        return false;
    }

    public bool ConvertPlayer(FPlayer oldPlayer, FPlayer newPlayer, bool addToPlayerUnits = true)
    {
        // Converting to null or to the same player is refused.
        if(newPlayer == null || oldPlayer == newPlayer)
        {
            return false;
        }

        // With addToPlayerUnits false only mPlayer changes and neither player's unit list is
        // updated.
        if(addToPlayerUnits)
        {
            if(oldPlayer != null)
            {
                oldPlayer.RemoveUnit(this);
            }
            newPlayer.AddUnit(this);
        }
        mPlayer = newPlayer;

        return true;
    }

    public bool ConvertProtoUnit(string newProtoUnitName)
    {
        FProtoUnit newProtoUnit = FProtoUnitManager.GetProtoUnit(newProtoUnitName);
        // An unknown name or the current proto unit is refused before anything is released.
        if(newProtoUnit == null || newProtoUnit == mProtoUnit)
        {
            return false;
        }

        ReleaseStuff();
        
        // The position is captured before the proto unit and game object are rebuilt and reapplied
        // afterward so the unit keeps its place.
        Vector3 pos = SimPosition;

        SetProtoUnit(newProtoUnit, true);
        SyncGO();

        SetSimPosition(pos, false, true);
        // Facing is reset to the new proto unit's default.
        FaceDefaultDirection(SpawnRotationMode.DefaultFromProto);

        return true;
    }
    
    public void RefreshGO()
    {
        // Rebuilds the game object for the current proto unit, keeping the position, then
        // force-stops and idles the unit so no action keeps references to the old visuals.
        ReleaseStuff();
        
        Vector3 pos = SimPosition;
        
        SyncGO();
        
        SetSimPosition(pos, false, true);

        DoStop(true);
        DoIdle();
    }

    public bool GetIsWorking()
    {
        for(int i = 0; i < mActionList.Count; ++i)
        {
            FUnitActionWork workAction = mActionList[i] as FUnitActionWork;
            if(workAction != null)
            {
                // Only these work states count as working; any other state of a work action does
                // not.
                if(workAction.State == FUnitActionWork.States.FinishAnim ||
                   workAction.State == FUnitActionWork.States.Success ||
                   workAction.State == FUnitActionWork.States.WaitForROF ||
                   workAction.State == FUnitActionWork.States.Work ||
                   workAction.State == FUnitActionWork.States.MoveForReposition)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    public bool HasSpecialContext()
    {
        return AI != null && AI.HasSpecialContext();
    }
    
    public bool HasSpecialContextAvailable()
    {
        return AI != null && AI.HasSpecialContextAvailable();
    }
    
    public void DoSpecialContextAction()
    {
        if(AI != null)
        {
            AI.DoSpecialContextAction();
        }
    }
        
    public bool DoFutureAction()
    {
        // A queued action is promoted only when nothing is active, so queued actions run one at a
        // time in order.
        if(mFutureActionList.Count <= 0)
        {
            return false;
        }
    
        if(mActionList.Count > 0)
        {
            return false;
        }

        // The head of the queue is taken first, and it goes straight into the list without
        // AddAction, so no control actions are removed here.
        FUnitAction nextAction = mFutureActionList[0];
        mActionList.Add(nextAction);
        nextAction.OnAddedToUnit(this);
        mFutureActionList.Remove(nextAction);
        
        return true;
    }
    
    public bool AddFutureAction(FUnitAction a)
    {
        // Always succeeds; a null action is not filtered here.
        mFutureActionList.Add(a);
        return true;
    }
    
    public bool DoStop(bool force = false)
    {
        // Stopping removes control actions only; other actions keep running.
        return RemoveControlActions(force);
    }
    
    public void HandleAttackWaveStart()
    {
        if(mAI != null)
        {
            mAI.HandleAttackWaveStart();
        }
    }
    
    public bool DoIdle()
    {
        // GetIsIdle(true) is true only when an idle action is already the first control action, so
        // a second idle is not added.
        if(GetIsIdle(true))
        {
            return false;
        }

        if(!CanInterruptActions())
        {
            return false;
        }

        FUnitActionIdle a = new FUnitActionIdle(this, -1);
        bool success = AddAction(a, false);
        if(!success)
        {
            return false;
        }

        // Units that are not player-controlled tell their player they went idle, after the idle
        // action was accepted.
        if(!IsAPlayerControlUnit())
        {
            Player.UnitGoneIdle(this);
        }

        return success;
    }

    public bool GetDoWorkInfo(string inputName, FUnit targetUnit, bool allowGearSwap, bool randomize, FUnit specificEquippedItem, string specificSpellName, out FUnit gearToUse, out FSpell spellToUse)
    {
        // The outs are cleared up front so an early failure leaves null; later failures on
        // cooldown or equip keep the gear and spell found.
        gearToUse = null;
        spellToUse = null;

        if(targetUnit == null)
        {
            return false;
        }
        
        // If we're in the middle of a non-interruptible action, bail out.
        if(!CanInterruptActions())
        {
            return false;
        }

        // An explicit item and spell name take a validated path: the spell is checked against a
        // target description for this unit, its single target and camera, and must be a work
        // spell.
        if(specificEquippedItem != null && !string.IsNullOrEmpty(specificSpellName))
        {
            if(specificEquippedItem.ProtoUnit == null || specificEquippedItem.ProtoUnit.Gear == null)
            {
                return false;
            }
            gearToUse = specificEquippedItem;
            FSpellTargetData tdInfo = new FSpellTargetData();
            tdInfo.SourceID = SimID;
            tdInfo.AddTarget(targetUnit.SimID, World);
            tdInfo.CameraID = PlayerID;
            spellToUse = gearToUse.ProtoUnit.Gear.UseSpell.GetAndValidateSpell(World, tdInfo, specificSpellName);
            if(spellToUse == null || !spellToUse.IsWork)
            {
                return false;
            }
        }
        else
        {
            // Without a specific item, the best gear and spell are searched for by input name;
            // both must be found.
            FindBestGearAndSpell(inputName, targetUnit, allowGearSwap, randomize, out gearToUse, out spellToUse);
            if(gearToUse == null || spellToUse == null)
            {
                return false;
            }
        }

        if(IsOnCooldown(gearToUse, spellToUse))
        {
            return false;
        }

        // Without gear swapping the chosen gear must already be equipped.
        if(!allowGearSwap && !IsEquipped(gearToUse))
        {
            return false;
        }

        return true;
    }

    public bool DoBeam(int commandID, FUnit targetUnit, FSpell spell)
    {
        // An existing beam counts as success and no new beam action is added.
        if(IsDoingBeam)
        {
            return true;
        }

        FUnitActionBeam beam = new FUnitActionBeam(this, targetUnit, commandID, spell);

        if(!AddAction(beam, false))
        {
            return false;
        }

        return true;
    }

    public bool DoPickupCelebrate(FUnit pickedItem)
    {
        if(pickedItem == null)
        {
            return false;
        }

        // If we're in the middle of a non-interruptible action, bail out.
        if(!CanInterruptActions())
        {
            return false;
        }

        // The action ID is -1 and the picked item is passed by ID.
        FUnitActionPickupCelebration pickupAction = new FUnitActionPickupCelebration(-1, this, pickedItem.ID);
        if(!AddAction(pickupAction, false))
        {
            return false;
        }

        return true;
    }

    public bool CanDoWork(string inputName, FUnit targetUnit)
    {
        FSpell spellToUse = null;
        FUnit gearToUse = null;
        // A check only: no gear swap, randomized choice and no specific item or spell.
        if(!GetDoWorkInfo(inputName, targetUnit, false, true, null, "", out gearToUse, out spellToUse))
        {
            return false;
        }

        return true;
    }
    
    public FUnitActionWork DoWork(int commandID, FUnit targetUnit, List<Vector3> userWaypoints = null)
    {
        // Short form: no input name, gear swapping and randomizing allowed, no specific item or
        // spell.
        return DoWork(commandID, "", targetUnit, true, true, null, "", userWaypoints);
    }

    public FUnitActionWork DoWork(int commandID, string inputName, FUnit targetUnit, bool allowGearSwap, bool randomize, FUnit specificEquippedItem, string specificSpellName, List<Vector3> userWaypoints)
    {
        FSpell spellToUse = null;
        FUnit gearToUse = null;
        if(!GetDoWorkInfo(inputName, targetUnit, allowGearSwap, randomize, specificEquippedItem, specificSpellName, out gearToUse, out spellToUse))
        {
            return null;
        }

        // Reuse of an in-progress action is only tried without user waypoints; a waypoint command
        // always builds a new action.
        if(userWaypoints == null || userWaypoints.Count <= 0)
        {
            for(int i = 0; i < mActionList.Count; ++i)
            {
                FUnitActionWork ca = mActionList[i] as FUnitActionWork;
                // A match needs the same gear, spell and target.
                if(ca != null && ca.OriginalGear == gearToUse && ca.OriginalSpell == spellToUse && ca.GetTargetUnit() == targetUnit)
                {
                    // We found the same action loaded up, just keep going with that action unless we need to move for reposition.
                    if(IsEquipped(gearToUse) && mFutureActionList.Count <= 0 && ca.WorkDoneCount > 0)
                    {
                        // Clone the work action and put it in the next actions slot.
                        FUnitActionWork nextWork = new FUnitActionWork(this, commandID, targetUnit.ID, gearToUse, spellToUse, null);
                        AddFutureAction(nextWork);
                        // But also let the already in progress action finish.
                        return ca;
                    }
                
                    return ca;
                }
            }
        }
        
        // Gear is equipped only after the reuse check, and only when swapping is allowed and
        // equipping succeeds.
        if(!IsEquipped(gearToUse))
        {
            if(!allowGearSwap)
            {
                return null;
            }
            if(!EquipUnit(gearToUse, true))
            {
                return null;
            }
        }

        FUnitActionWork workAction = new FUnitActionWork(this, commandID, targetUnit.ID, gearToUse, spellToUse, userWaypoints);
        // AddAction replaces control actions, so a refused interruption returns null here.
        if(!AddAction(workAction, false))
        {
            return null;
        }

        return workAction;
    }

    public bool GetWorkSpellsAsStrings(FUnit targetUnit, List<string> workSpells)
    {
        if(targetUnit == null)
        {
            return false;
        }
        
        // If we're in the middle of a non-interruptible action, bail out.
        if(!CanInterruptActions())
        {
            return false;
        }
        
        List<string> allWorkSpells = new List<string>();
        // Walks each slot from Weapon through Common inclusive, following the enum's order.
        for(FGearSlot.Slots slot = FGearSlot.Slots.Weapon; slot <= FGearSlot.Slots.Common; ++slot)
        {
            if(mEquippedItems.ContainsKey(slot))
            {
                FUnit gearToUse = mEquippedItems[slot];
                if(gearToUse != null && gearToUse.ProtoUnit != null && gearToUse.ProtoUnit.Gear != null)
                {
                    FSpellTargetData tdInfo = new FSpellTargetData();
                    tdInfo.SourceID = SimID;
                    tdInfo.AddTarget(targetUnit.SimID, World);
                    tdInfo.AttackInfo = null;
                    tdInfo.CameraID = PlayerID;
                    // The scratch list is reused per slot and cleared before each gear's query.
                    allWorkSpells.Clear();
                    gearToUse.ProtoUnit.Gear.UseSpell.GetValidSpellNames(World, tdInfo, allWorkSpells);
                    for(int i = 0; i < allWorkSpells.Count; ++i)
                    {
                        // Entries are gear ID, a dot and spell name, so gear 42 with spell Chop
                        // gives "42.Chop"; results are appended to the caller's list, which is
                        // never cleared.
                        workSpells.Add(gearToUse.ID.ToString() + "." + allWorkSpells[i]);
                    }
                }
            }
        }

        return true;
    }

    public FSpell GetSpell(FUnit gearItem, string spellName)
    {
        if(gearItem == null || string.IsNullOrEmpty(spellName))
        {
            return null;
        }
        if(gearItem.ProtoUnit == null || gearItem.ProtoUnit.Gear == null)
        {
            return null;
        }

        // Looks up the spell by name without any target validation, unlike GetDoWorkInfo.
        return gearItem.ProtoUnit.Gear.UseSpell.GetSpell(spellName);
    }

    public FUnitActionMove DoSteeringMove(int commandID, Vector2 steeringDir, Vector3 steeringDirWorld, FMoveParameters parms)
    {
        // Only steering parameters are accepted here; point moves go through DoMove.
        if(!parms.Steering)
        {
            return null;
        }

        if(!CanMove)
        {
            return null;
        }
        
        // A compatible move already running just gets the new direction, and this update happens
        // before the interruptibility check, so it works even beside a non-interruptible action.
        for(int i = 0; i < mActionList.Count; ++i)
        {
            FUnitActionMove ma = mActionList[i] as FUnitActionMove;
            if(ma != null && ma.Parameters != null && ma.Parameters.IsCompatible(parms))
            {
                ma.SteeringDir = steeringDir;
                ma.SteeringDirWorld = steeringDirWorld;
                return ma;
            }
        }
        
        if(!CanInterruptActions())
        {
            return null;
        }

        FUnitActionMove a = new FUnitActionMove(this, commandID, steeringDir, steeringDirWorld, parms);
        if(!AddAction(a, false))
        {
            return null;
        }

        return a;
    }
    
    /// <summary>
    /// Stops all control actions, not only the move, and returns true on finding a steering move
    /// even if the unforced stop was refused.
    /// </summary>
    public bool StopSteeringMove()
    {
        for(int i = 0; i < mActionList.Count; ++i)
        {
            FUnitActionMove ma = mActionList[i] as FUnitActionMove;
            if(ma != null && ma.Parameters != null && ma.Parameters.Steering)
            {
                DoStop(false);
                return true;
            }
        }
        return false;
    }

    public FUnitActionMove DoMove(int commandID, FUnit targetUnit, Vector3 position, float range)
    {
        return DoMove(commandID, targetUnit, position, range, new FMoveParameters());
    }
    
    public FUnitActionMove DoMove(int commandID, FUnit targetUnit, Vector3 position, float range, FMoveParameters parms)
    {
        if(!CanMove)
        {
            return null;
        }

        // -1 stands for a move with no target unit.
        int targetID = -1;
        if(targetUnit != null)
        {
            targetID = targetUnit.ID;
        }
        
        for(int i = 0; i < mActionList.Count; ++i)
        {
            FUnitActionMove ma = mActionList[i] as FUnitActionMove;
            // A compatible running move is retargeted in place instead of replaced.
            if(ma != null && ma.Parameters != null && ma.Parameters.IsCompatible(parms))
            {
                ma.SetTarget(targetID, position, range);
                return ma;
            }
        }

        if(!CanInterruptActions())
        {
            return null;
        }

        // If one of the actions is a steering move, make sure to stop it first.
        StopSteeringMove();

        FUnitActionMove a = new FUnitActionMove(this, commandID, targetID, position, range, parms);
        if(!AddAction(a, false))
        {
            return null;
        }

        return a;
    }

    public bool DoPush(Vector3 direction, float speed, float tiles)
    {
        // Rooted or rooting units cannot be pushed.
        if(IsRooted || IsRooting) return false;

        // Only proto units with the pushable tag react.
        if(ProtoUnit == null || !ProtoUnit.IsTag(FSimTagManager.PushableTagID))
        {
            return false;
        }

        // The stop and the add are both forced, so a push interrupts any action.
        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionPush knockBack = new FUnitActionPush(this, -1, direction, speed, tiles);
        if(!AddAction(knockBack, true))
        {
            return false;
        }

        return true;
    }

    public bool GetKnockedBackBy(int unitID)
    {
        // Looks through ActionList rather than mActionList, for a knockback started by that unit
        // ID.
        for(int i = 0; i < ActionList.Count; ++i)
        {
            FUnitActionKnockBack knockBack = ActionList[i] as FUnitActionKnockBack;
            if(knockBack != null && knockBack.InitiatingUnitID == unitID)
            {
                return true;
            }
        }
        return false;
    }
    
    public bool DoKnockBack(int initiatingUnitID, float knockbackStrength, Vector3 direction, float distance, float velocity, float stunStrength = 0.0f, float stunTime = 0.0f)
    {
        if(IsRooted || IsRooting) return false;

        // Strength of 1 or more always passes; below 1 it must reach the resistance, so 0.5
        // against 0.7 is refused and 0.8 passes.
        if(knockbackStrength < 1 && knockbackStrength < KnockbackResistance.Value)
        {
            return false;
        }

        if(!IsAliveAndWell)
        {
            return false;
        }

        if(!CanEverMove)
        {
            return false;
        }

        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionKnockBack knockBack = new FUnitActionKnockBack(this, -1, initiatingUnitID, direction, knockbackStrength, distance, velocity, stunStrength, stunTime);
        if(!AddAction(knockBack, true))
        {
            return false;
        }

        return true;
    }

    public bool DoKnockBackPostDeath(int initiatingUnitID, Vector3 direction, float distance, float velocity)
    {
        if(!CanEverMove)
        {
            return false;
        }

        // Only applies to a unit that is no longer alive and well and whose first control action
        // is a death action.
        if(IsAliveAndWell)
        {
            return false;
        }

        FUnitActionDeath deathAction = GetFirstControlAction() as FUnitActionDeath;
        if(deathAction == null)
        {
            return false;
        }
        // Attack info and death parameters are read before the forced stop removes the death
        // action, so they can be passed on afterward.
        FAttackInfo attackInfo = deathAction.AttackInfo;
        FDeathParams deathParams = deathAction.DeathParams;

        if(!DoStop(true))
        {
            return false;
        }

        // Strength 1 skips the resistance logic used by DoKnockBack and there is no stun.
        FUnitActionKnockBack knockBack = new FUnitActionKnockBack(this, -1, initiatingUnitID, direction, 1, distance, velocity, 0, 0);
        if(!AddAction(knockBack, true))
        {
            return false;
        }

        // The death is replayed once the knockback is over, with the initiating unit looked up by
        // ID.
        knockBack.DoDeathAfterKnockBack(World.GetUnit(initiatingUnitID), attackInfo, deathParams);

        return true;
    }
    
    public Vector3 GetDirectionToSimPos(Vector3 simPos)
    {
        Vector3 diff = simPos - SimPosition;
        // Height is dropped so the direction lies in the XZ plane; Unity's Normalize gives a zero
        // vector when both positions match.
        diff.y = 0;
        diff.Normalize();
        return diff;
    }

    public Vector3 GetDirectionToUnit(FUnit targetUnit)
    {
        if(targetUnit == null)
        {
            return Vector3.zero;
        }

        return GetDirectionToSimPos(targetUnit.SimPosition);
    }

    public bool DoSpecialAbility(int commandID, FUnit targetUnit, Vector3 direction, bool allowTargetSearch)
    {
        // If we're in the middle of a non-interruptible action, bail out.
        if(!CanInterruptActions())
        {
            return false;
        }

        // The player's attack dummy stands in as target when none is given, so a spell can still
        // be chosen.
        FUnit t = targetUnit;
        if(t == null)
        {
            t = Player.AttackDummy;
        }

        FSpell spell = null;
        FUnit gear = null;
        if(!GetDoWorkInfo("Special", t, true, true, null, null, out gear, out spell))
        {
            return false;
        }
        if(spell == null)
        {
            return false;
        }

        // The discount lowers the cost and it is clamped at zero, so cost 10 with discount 3 needs
        // 7 energy, and discount 12 makes it free.
        float cost = spell.EnergyCost;
        cost -= SpecialAbilityDiscount.Value;
        if(cost < 0.0f)
        {
            cost = 0.0f;
        }
        if(cost > 0 && mEnergy < cost)
        {
            // Costs above 1 show the amount in the error; smaller non-zero costs show a plain
            // message.
            if(cost > 1)
            {
                FlyoffError(FLoc.Format("NoPowerUse.Quip.Cost", cost));
            }
            else
            {
                FlyoffError(FLoc.GetString("NoPowerUse.Quip"));
            }
            PlaySoundSet("UIFail");
            return false;
        }

        if(spell.ActionType == "Work")
        {
            // A work spell with no given target may search through the AI; without search
            // permission or an AI it fails.
            if(targetUnit == null)
            {
                if(!allowTargetSearch || AI == null)
                {
                    return false;
                }
                
                targetUnit = AI.FindTargetToAttack();
                if(targetUnit == null)
                {
                    targetUnit = Player.AttackDummy;
                    // Look for dummy on buddy, move onto control character if no dummy.
                    if(spell.BuddyFallbackTargetTagID >= 0 && IsBuddy())
                    {
                        System.Func<FUnit, bool> isRealTargetChecker = delegate(FUnit unit)
                        {
                            return unit.IsTag(spell.BuddyFallbackTargetTagID);
                        };

                        // The pooled list is released in finally so it returns to the pool even if
                        // a search throws.
                        List<FUnit> unitList = FListPool<FUnit>.Get();
                        try
                        {
                            if(FApp.World?.SoloUnit != null)
                            {
                                // First, search for a target near the control character.
                                FApp.World.GetUnitsInArea(FApp.World.SoloUnit.SimPosition, 5.0f, unitList, isRealTargetChecker);
                            }

                            if(unitList.Count == 0)
                            {
                                // If the control character doesn't have a target, check near the buddy.
                                FApp.World.GetUnitsInArea(SimPosition, 5.0f, unitList, isRealTargetChecker);
                            }

                            if(unitList.Count > 0 && unitList[0] != null)
                            {
                                targetUnit = unitList[0];
                            }
                        }
                        finally
                        {
                            FListPool<FUnit>.Release(unitList);
                        }
                    }
                }
            }

            // With mouse input, a fake ground attack on the dummy with a non-zero direction spawns
            // a proxy dummy owned by the enemy player at the projected point.
            if(!FInputManager.GamepadMode && targetUnit == Player.AttackDummy && spell.FakeAttackGround && FUtil.sqrMagnitudeXZ(direction) > FUtil.Epsilon)
            {
                // The marker sits AirAttackProjectionDistance along the direction from this unit's
                // position.
                Vector3 markerPos = SimPosition + direction * ProtoUnit.AirAttackProjectionDistance;
                FPlayer dummyPlayer = World.GetPlayer(World.GetEnemyPlayerID(Player));
                if(dummyPlayer != null)
                {
                    FUnit dummy = World.CreateUnit(FProtoUnitManager.GetProtoUnit("BaseAttackDummy"), dummyPlayer.Name, markerPos, Facing, true, "");
                    if(dummy != null)
                    {
                        dummy.IsProxyTarget = true;
                        targetUnit = dummy;
                    }
                }
            }

            // Energy is spent only when the work action is created; the cast truncates, so a cost
            // of 2.5 takes 2 energy.
            if(DoWork(commandID, "Special", targetUnit, true, true, null, null, null) != null)
            {
                SetEnergy(mEnergy - (int)cost);
                return true;
            }
            return false;
        }

        bool retVal = false;
        // An action type not listed here leaves retVal false, so no energy is spent.
        switch(spell.ActionType)
        {
        case "Charge": 
            // Movement-based abilities are refused while rooted, with a fail sound.
            if(IsRooted)
            {
                PlaySoundSet("UIFail");
                return false;
            }
            retVal = DoCharge(commandID, spell, direction);
            break;
        case "WhirlWind": 
            if(IsRooted)
            {
                PlaySoundSet("UIFail");
                return false;
            }
            retVal = DoWhirlwind(commandID, spell, direction);
            break;
        case "Taunt": 
            retVal = DoTaunt(commandID, spell);
            break;
        case "GroupStun":
            retVal = DoGroupStun(commandID, spell);
            break;
        case "DeathBlossom": 
            if(IsRooted)
            {
                PlaySoundSet("UIFail");
                return false;
            }
            retVal = DoDeathBlossom(commandID, spell);
            break;
        case "Medic":
            retVal = DoMedic(commandID, spell);
            break;
        }

        if(retVal)
        {
            // Energy is deducted only for a positive cost after the ability started.
            if(cost > 0)
            {
                SetEnergy(mEnergy - (int)cost);            
            }
            return true;
        }

        return false;
    }

    public bool DoCharge(int commandID, FSpell spell, Vector3 direction)
    {
        // Each ability method force-stops current control actions and force-adds its own action,
        // so abilities override non-interruptible actions.
        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionCharge chargeAction = new FUnitActionCharge(this, commandID, spell);
        // A near-zero XZ direction leaves the action to pick its own heading.
        if(FUtil.sqrMagnitudeXZ(direction) > FUtil.Epsilon)
        {
            chargeAction.ForceDirection(direction);
        }
        if(!AddAction(chargeAction, true))
        {
            return false;
        }

        return true;
    }

    public bool DoWhirlwind(int commandID, FSpell spell, Vector3 direction)
    {
        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionWhirlwind whirlwindAction = new FUnitActionWhirlwind(this, commandID, spell);
        if(FUtil.sqrMagnitudeXZ(direction) > FUtil.Epsilon)
        {
            whirlwindAction.ForceDirection(direction);
        }
        if(!AddAction(whirlwindAction, true))
        {
            return false;
        }

        return true;
    }
    
    public bool DoTaunt(int commandID, FSpell spell)
    {
        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionTaunt tauntAction = new FUnitActionTaunt(this, commandID, spell);
        if(!AddAction(tauntAction, true))
        {
            return false;
        }

        return true;
    }

    public bool DoGroupStun(int commandID, FSpell spell)
    {
        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionGroupStun seismicAction = new FUnitActionGroupStun(this, commandID, spell);
        if(!AddAction(seismicAction, true))
        {
            return false;
        }

        return true;
    }

    public bool DoDeathBlossom(int commandID, FSpell spell)
    {
        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionDeathBlossom deathBlossomAction = new FUnitActionDeathBlossom(this, commandID, spell);
        if(!AddAction(deathBlossomAction, true))
        {
            return false;
        }

        return true;
    }

    public bool DoMedic(int commandID, FSpell spell)
    {
        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionMedic action = new FUnitActionMedic(this, commandID, spell);
        if(!AddAction(action, true))
        {
            return false;
        }

        return true;
    }

    public bool DoBlock(int commandID, FUnit targetUnit)
    {
        FUnit t = targetUnit;
        if(t == null)
        {
            t = Player.AttackDummy;
        }

        FSpell spell = null;
        FUnit gear = null;
        // Block needs a spell found for the Block input; the dummy stands in when no target is
        // given.
        if(!GetDoWorkInfo("Block", t, true, true, null, null, out gear, out spell) || spell == null)
        {
            // A failed block during non-interruptible actions is remembered in
            // TriedToBlockDuringActionLock; a successful block clears it.
            if(!CanInterruptActions())
            {
                TriedToBlockDuringActionLock = true;
            }

            return false;
        }

        if(!DoStop(true))
        {
            return false;
        }

        FUnitActionBlock blockAction = new FUnitActionBlock(this, commandID, spell);
        if(!AddAction(blockAction, true))
        {
            return false;
        }

        TriedToBlockDuringActionLock = false;

        return true;
    }

    public bool EndBlock()
    {
        // Ends a block only if it is the first control action, returning the block's own End
        // result.
        FUnitActionBlock blockAction = GetFirstControlAction() as FUnitActionBlock;
        if(blockAction == null)
        {
            return false;
        }

        if(!blockAction.End())
        {
            return false;
        }

        return true;
    }
    
    public bool HitByLaser(FPoint2 laserDirection, bool takeDamage)
    {
        if(!IsAliveAndWell)
        {
            return false;
        }
        
        if(!DoStop(true))
        {
            return false;
        }
        
        // The preferred push is perpendicular to the laser and away from the last move on that
        // axis: laser along x with last move z of 1 gives (0, -1).
        FPoint2 preferredDir = FPoint2.zero;
        if(laserDirection.x != 0)
        {
            preferredDir.z = -mLastMoveDirectionOnAxis.z;
        }
        else if(laserDirection.z != 0)
        {
            preferredDir.x = -mLastMoveDirectionOnAxis.x;
        }
        
        // Without a last move on that axis the laser's components are swapped, so a laser of (1,
        // 0) gives a push of (0, 1).
        if(preferredDir == FPoint2.zero)
        {
            preferredDir.x = laserDirection.z;
            preferredDir.z = laserDirection.x;
        }
        
        PushOffTile(preferredDir);

        if(takeDamage)
        {
            // Damage is one point of the default type with no source unit.
            TakeDamage(null, FDamageTypeManager.DefaultDamageTypeID, 1f);
        }

        return true;
    }
    
    public void PushOffTile(FPoint2 preferredDirection)
    {
        // The preferred tile is tried first, then the opposite one; if neither is passable or
        // present, no push happens.
        FTile preferredTile = World.GetTile(TilePosition + preferredDirection);
        if(preferredTile == null || !preferredTile.GetPassable())
        {
            preferredTile = World.GetTile(TilePosition - preferredDirection);
            if(preferredTile != null && !preferredTile.GetPassable())
            {
                preferredTile = null;
            }
        }
        
        if(preferredTile != null)
        {
            Vector3 forceTarget = preferredTile.GetGameObjectPosition();
            Vector3 ourPos = SimPosition;
            Vector3 hitDir = forceTarget - ourPos;
            // The knockback uses strength 1, so resistance cannot block it, and -1 as initiator,
            // with a short fixed distance, speed and stun.
            DoKnockBack(-1, 1f, hitDir, 1.5f, 10f, 1f, 0.4f);
        }
    }

    public FUnitActionProjectile DoProjectile(FUnit owner, FUnit target, FSpell spell, FAttackInfo attackInfo)
    {
        // Every action is cleared unconditionally and the projectile action is added directly,
        // bypassing AddAction's control checks.
        RemoveActions();

        FUnitActionProjectile projAction;
        // Firework mode picks the firework subclass; every other mode uses the plain projectile
        // action.
        switch(spell.ProjectileMode)
        {
            case FSpell.ProjectileModes.Firework:
            projAction = new FUnitActionFireworkProjectile(this, owner, target, spell, attackInfo);
            break;
        default:
            projAction = new FUnitActionProjectile(this, owner, target, spell, attackInfo);
            break;
        }

        mActionList.Add(projAction);
        projAction.OnAddedToUnit(this);

        return projAction;
    }
}
