using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

//=============================================================================
// Class: FWorld
//=============================================================================
/// <summary>
/// FWorld represents the whole game world. Responsible for game-wide
/// managment of controllable resources (Units & Players & Focuses).  Does not have unique knowledge 
/// about its contents -- is customized via FGameInfo and ProtoWorld subclasses.
/// </summary>
public partial class FWorld : MonoBehaviour, ISaveRef, FRootInputHandlerInterface
{
    ///----------------------------------------------------------------------------
    /// <summary>
    /// Scan through all the units, and check if their quip should be triggered
    /// by being close to the player.
    /// </summary>
    protected void UpdateQuips()
    {
        // Entry condition fires once on the transition from out of range to in range, so a quip
        // never repeats while a control unit lingers nearby; leaving range and re-entering shows
        // it again.
        Dictionary<int, FUnit>.ValueCollection units = mUnits.Values;
        foreach (FUnit unit in units)
        {
            // If the unit doesn't have a quip set, skip it.
            if (unit.QuipProximity < FUtil.Epsilon)
                continue;

            // Record whether the unit was previously in range.
            bool bWasInRange = unit.InQuipRange;

            // Assume the unit isn't in range, unless we find otherwise when we scan through players.
            unit.InQuipRange = false;

            // Scan through controlled units to see if they're close enough to show the quip.
            for (int i = 0; i < mControlUnits.Count; ++i)
            {
                // The unit counts as in range if any single control unit is within QuipProximity;
                // the first hit is enough, so the loop stops there.
                if (mControlUnits[i].GetDistanceToUnit(unit, false) <= unit.QuipProximity)
                {
                    unit.InQuipRange = true;
                    break;
                }
            }

            // If this unit was out of range before, and we're in range now, show the quip.
            if (unit.InQuipRange && !bWasInRange)
            {
                // Runs after InQuipRange has been recomputed for this frame, so the previous value
                // captured above is the only record of the edge.
                FApp.PageWorld.ShowQuip(unit, unit.Conversation, unit.Quip, true, true);
            }
        }
    }

    //=============================================
    // FWorld input handling
    //=============================================
    #region Input Handling
    
    public bool IsInputEnabled()
    {
        // With no world page there is nothing to route input to, so input counts as disabled.
        if (FApp.PageWorld == null)
            return false;

        return FApp.PageWorld.GetWorldInputEnabled();
    }


    // Turns interactive input on or off
    public void EnableInput(bool enable, bool cinematicMode, bool letterBox)
    {

        // pause everything
        Dictionary<int, FUnit>.ValueCollection units = mUnits.Values;
        // Every unit is paused while input is off and resumed when it comes back on, so scripted
        // sequences run with the simulation frozen.
        foreach (FUnit unit in units)
        {
            unit.Pause(!enable);
        }

        if (PageVisWorld != null)
        {
            PageVisWorld.EnableWorldInput(enable);
        }

        // Like the call above, these two calls run only when PageVisWorld is set.
        if (enable && PageVisWorld != null)
        {
            PageVisWorld.ExitCinematicMode(null);
        }
        else if (cinematicMode && PageVisWorld != null)
        {
            // Cinematic mode is entered only when input is being disabled and the caller asks for
            // it; disabling without cinematicMode leaves the current cinematic state alone.
            PageVisWorld.EnterCinematicMode(false, false, 0, 0, letterBox, 0.1f, true, false);
        }
    }

    #region FRootInputHandlerInterface 

    public int GetRootInputHandlerPriority()
    {
        return cRootInputHandlerPriority;
    }

    public string InputHandlerName
    {
        get
        {
            return "FWorld";
        }
    }

    /// <summary>
    /// Routes one gamepad event to the first control player whose controller claims it, then tries
    /// each action in a fixed order. Each branch returns after consuming, so one event triggers at
    /// most one action. Press checks come before release checks for the same button.
    /// </summary>
    public void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
        {
            return;
        }
        // A modal UI element has taken the hit, so the world ignores the event.
        if (Futile.Instance.HitModal)
        {
            return;
        }

        FWorldPlayerController worldPlayerController = null;
        FPlayer player = null;
        foreach (FPlayer playerCheck in mControlPlayers)
        {
            if (playerCheck.PlayerController != null)
            {
                if (playerCheck.PlayerController.IsEventForThisController(e) == true)
                {
                    worldPlayerController = playerCheck.PlayerController;
                    player = playerCheck;
                    break;
                }
            }
        }

        // Events from controllers not bound to any control player are dropped here.
        if ( (worldPlayerController == null) ||
             (player == null) )
        {
            return;
        }
        
        // If this page isn't accepting input, return.
        if (FApp.PageWorld != null &&
            !FApp.PageWorld.GetWorldInputEnabled(player.ID))
            return;
  
        // Control Unit
        FUnit controllerUnit = player.ControlUnit;
        if (controllerUnit == null)
        {
            return;
        }

        // Camera
        FCameraHelper cameraHelper = null;
        // In coop each player has their own camera, found by player ID; in solo the one shared
        // camera is used.
        if (CoopCamerasActive == true)
        {
            foreach (FCameraHelper cameraHelperCheck in CoopCameras)
            {
                if (cameraHelperCheck.PlayerID == player.ID)
                {
                    cameraHelper = cameraHelperCheck;
                    break;
                }
            }
        }
        else
        {
            cameraHelper = SoloCamera;
        }

        if (cameraHelper == null)
        {
            return;
        }

        // Focus
        if ( (cameraHelper.FocusUnit != null) ||
            (cameraHelper.FocusSimPos.HasValue == true) )
        {
            return;
        }

        // Activate
        if (e.ConsumeMatchingGamepadEvent(this, 8, true, true))
        {
            // Targets are rebuilt before the hint unit is read, so DoWorkUnit gets the hint
            // computed for this press.
            worldPlayerController.GeneratePossibleTargets(controllerUnit, null);
            // We want the AI to pick whatever is the best target and
            // let us know afterwards.
            DoWorkUnit(GetAndIncrementNextCommandID(), null, controllerUnit, worldPlayerController.GetHintUnit());
            return;
        }

        // On release, the event falls through to later checks unless EndInteract reports that it
        // handled it.
        if (e.ConsumeMatchingGamepadEvent(this, 8, false, true))
        {
            if (controllerUnit.EndInteract() == true)
            {
                return;
            }
        }

        // Special
        if (e.ConsumeMatchingGamepadEvent(this, 29, true, true))
        {
            worldPlayerController.GeneratePossibleTargets(controllerUnit, "Special");
            controllerUnit.DoSpecialAbility(GetAndIncrementNextCommandID(), worldPlayerController.GetHintUnit(), controllerUnit.Forward, false);
            return;
        }

        // Block
        if (e.ConsumeMatchingGamepadEvent(this, 39, true, !controllerUnit.TriedToBlockDuringActionLock))
        {
            controllerUnit.DoBlock(GetAndIncrementNextCommandID(), null);
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, 39, false, true))
        {
            if (controllerUnit.EndBlock() == true)
            {
                return;
            }
        }

        // Left Stick Horizontal
        if (e.ConsumeMatchingGamepadEvent(this, 2, true, false))
        {
            worldPlayerController.SetHorizVal(e.Val);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, 2, false, true) == true)
        {
            worldPlayerController.SetHorizVal(0.0f);
            return;
        }

        // Left Stick Vertical
        if (e.ConsumeMatchingGamepadEvent(this, 3, true, false))
        {
            worldPlayerController.SetVertVal(e.Val);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, 3, false, true) == true)
        {
            worldPlayerController.SetVertVal(0.0f);
            return;
        }

        // Right Stick Horizontal
        if (e.ConsumeMatchingGamepadEvent(this, 14, true, false))
        {
            worldPlayerController.SetHorizScrollVal(e.Val);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, 14, false, true) == true)
        {
            worldPlayerController.SetHorizScrollVal(0.0f);
            return;
        }

        // Right Stick Vertical
        if (e.ConsumeMatchingGamepadEvent(this, 13, true, false))
        {
            worldPlayerController.SetVertScrollVal(e.Val);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, 13, false, true) == true)
        {
            worldPlayerController.SetVertScrollVal(0.0f);
            return;
        }
    }

    /// <summary>
    /// Keyboard, scroll wheel and text entry events are not acted on by the world; only the modal
    /// and null checks run.
    /// </summary>
    public void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }
        if (Futile.Instance.HitModal)
        {
            return;
        }
    }

    public void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
    {
        if (e == null)
        {
            return;
        }
        if (Futile.Instance.HitModal)
        {
            return;
        }
    }

    public void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
    {
        if (Futile.Instance.HitModal)
        {
            return;
        }
    }

    /// <summary>
    /// Touches go to TouchInterface when one exists; with no interface set, the touch is ignored.
    /// </summary>
    public void HandleTouchEvent(
        float deltaTime,
        FTouch t)
    {
        if (Futile.Instance.HitModal)
        {
            return;
        }

        if (TouchInterface != null)
        {
            FSingleTouchableInterface firstHit = null;
            FInputManager.Instance.ProcessSingleTouch(t, TouchInterface, ref firstHit);

            if (t.Consumed == true)
            {
                return;
            }
        }
    }

    #endregion

    #endregion

    #region Updating

    /// <summary>
    /// Only unit-sourced events are delivered, to the unit with that ID. Other ID types, and
    /// ignoreSimID and forceEventStart, have no effect here.
    /// </summary>
    public void NotifyEvent(FSimID sourceID, string eventString, bool ignoreSimID = false, bool forceEventStart = false)
    {
        if (sourceID == FSimID.Invalid)
        {
            return;
        }

        if (sourceID.IDType == FSimID.IDTypes.Unit)
        {
            FUnit unit = GetUnit(sourceID.ID);
            if (unit != null)
            {
                unit.NotifyEvent(sourceID, eventString);
            }
        }
    }

    /// <summary>
    /// Switches the coop player between human and bot control and swaps its control unit's AI to
    /// match. The unit's AI is replaced only when its current type differs, so calling this twice
    /// in a row does no extra work.
    /// </summary>
    protected void OnCoopChanged(bool isNowCoop)
    {
        FPlayer coopPlayer = GetPlayer(mCoopPlayerID);
        FPlayer soloPlayer = GetPlayer(mSoloPlayerID);
        if (coopPlayer == null)
        {
            return;
        }

        FUnit controlUnit = coopPlayer.ControlUnit;
        if (controlUnit == null)
        {
            return;
        }

        if (isNowCoop)
        {
            coopPlayer.ChangeType(FPlayer.Types.Human);

            if (!(controlUnit.AI is FUnitAIControlUnit))
            {
                controlUnit.SwitchUnitAI("ControlUnit");
            }
        }
        else
        {
            coopPlayer.ChangeType(FPlayer.Types.Bot);

            if (!(controlUnit.AI is FUnitAIBuddy))
            {
                controlUnit.SwitchUnitAI("Buddy");
            }
        }

        // Control players must be re-synced after the type change and before the cameras switch,
        // so camera activation sees the new player set.
        SyncControlPlayers();

        if (coopPlayer.PlayerController != null)
        {
            coopPlayer.PlayerController.ClearHintUnit();
        }

        // Unlike coopPlayer, soloPlayer is not checked for null before this access.
        if (soloPlayer.PlayerController != null)
        {
            soloPlayer.PlayerController.ClearHintUnit();
        }

        // Off-screen markers depend on which cameras are live, so they are cleared before the
        // camera layout changes.
        ClearOffScreenMarkers();
        ActivateCoopCameras(isNowCoop);
    }

    public void ClearOffScreenMarkers()
    {
        Dictionary<int, FUnit>.ValueCollection units = mUnits.Values;
        foreach (FUnit unit in units)
        {
            unit.ClearAllOffScreenMarkers();
        }
    }

    #endregion

    //
    //
    //     QUERY AND MANIPULATION FUNCTIONS
    //
    //
    #region Player Management

    /// <summary>
    /// Request a player by id.
    /// </summary>
    /// <param name="id">The id of the player to request.</param>
    /// <returns>The player or null if the id is out of range.</returns>
    public FPlayer GetPlayer(int id)
    {
        // Player IDs are indexes into mPlayers, so an ID of -1 or one past the end gives null.
        if (id < 0 || id >= mPlayers.Count)
        {
            return null;
        }

        return mPlayers[id];
    }

    /// <summary>
    /// Request a player by name.
    /// </summary>
    /// <param name="name">The name of the player to request.</param>
    /// <returns>The player or null if no player has that name.</returns>
    public FPlayer GetPlayer(string name)
    {
        int count = mPlayers.Count;
        for (int i = 0; i < count; ++i)
        {
            // Returns the first player with a matching name; later duplicates are never found.
            if (mPlayers[i].Name == name)
            {
                return mPlayers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the control player that uses the given Rewired player.
    /// </summary>
    /// <param name="rewiredPlayer">The Rewired player to look for.</param>
    /// <returns>The matching control player or null.</returns>
    public FPlayer GetPlayerByRewiredPlayer(Rewired.Player rewiredPlayer)
    {
        if (rewiredPlayer == null)
        {
            return null;
        }

        // Only control players are searched, not every player.
        foreach (FPlayer player in ControlPlayers)
        {
            if (player != null && player.RewiredPlayer == rewiredPlayer)
            {
                return player;
            }
        }

        return null;
    }

    #endregion

    #region Unit Management

    /// <summary>
    /// Request a unit's reference by id. The unit might be null.
    /// </summary>
    /// <param name="id">The id of the unit to request.</param>
    /// <returns>The unit associated with this ID or null if invalid.</returns>
    public FUnit GetUnit(
        int id)
    {
        return mUnits.Get(id);
    }

    public FUnit GetUnit(
        FSimID simID)
    {
        if (simID.IDType == FSimID.IDTypes.Unit)
        {
            return mUnits.Get(simID.ID);
        }

        return null;
    }

    
    /// <summary>
    /// Gets a FUnit for a GameObject from its FUnitInfo component.
    /// </summary>
    public FUnit GetUnitFromGO(GameObject go)
    {
        FUnitInfo unitInfo = go.GetComponent<FUnitInfo>();
        if (unitInfo == null)
        {
            return null;
        }

        return GetUnit(unitInfo.ID);
    }

    /// <summary>
    /// Request a unit's reference by its unique name
    /// </summary>
    /// <param name="uniqueName">The name of the unit to request a reference for.</param>
    /// <returns>The unit reference or null if it does not exist.</returns>
    public FUnit GetUnitByUniqueName(string uniqueName)
    {
        // An unknown name maps to -1, which GetUnit is expected to resolve to null.
        int unitID = mUnitUniqueNameToIDMap.Get(uniqueName, -1);

        return GetUnit(unitID);
    }

    /// <summary>
    /// Retrieves the IDs of all Control Units, optionally filtered to exclude a specific unit.
    /// </summary>
    /// <param name="excludeUnit">If not null, will exclude this unit from the returned results.</param>
    /// <returns>List of unit IDs.</returns>
    public List<int> GetControlUnitIDs(FUnit excludeUnit = null)
    {
        List<int> result = new List<int>();

        for (int i = 0; i < mControlUnits.Count; ++i)
        {
            // Compared by reference; a null excludeUnit excludes nothing, since entries in
            // mControlUnits are never null.
            if (mControlUnits[i] != excludeUnit)
            {
                result.Add(mControlUnits[i].ID);
            }
        }

        return result;
    }

    /// <summary>
    /// Retrieves the IDs of Solo and Coop player Control Units, optionally filtered to exclude a specific unit.
    /// </summary>
    /// <param name="excludeUnit">If not null, will exclude this unit from the returned results.</param>
    /// <returns>List of unit IDs.</returns>
    public List<int> GetSoloCoopPlayerControlUnitIDs(FUnit excludeUnit = null)
    {
        // The list we'll actually put the IDs into.
        List<int> result = new List<int>();

        // Get the IDs for any active control units.
        FUnit soloUnit = SoloUnit;
        if (soloUnit != null &&
            soloUnit != excludeUnit)
        {
            result.Add(soloUnit.ID);
        }

        // Check the coop unit, if it exists.
        FUnit coopUnit = CoopUnit;
        if (coopUnit != null &&
            coopUnit != excludeUnit)
        {
            result.Add(coopUnit.ID);
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the derived unit lists from the players. mControlUnits holds the control units of
    /// active control players only. The main-unit lists hold the control and escort units of every
    /// potential control player. The old main units lose their tag before the lists are cleared, so
    /// no unit keeps a stale main-unit tag.
    /// </summary>
    public void SyncControlUnits()
    {
        mControlUnits.Clear();
        for (int i = 0; i < mControlPlayers.Count; i++)
        {
            if (mControlPlayers[i].ControlUnit != null)
            {
                mControlUnits.Add(mControlPlayers[i].ControlUnit);
            }
        }

        // Tags are removed from the previous set first; a unit that stays a main unit is tagged
        // again below.
        for (int i = 0; i < mMainUnits.Count; i++)
        {
            mMainUnits[i].RemoveTag(FSimTagManager.MainUnitTagID);
        }

        mMainUnits.Clear();
        mMainUnitsAsInts.Clear();
        for (int i = 0; i < mPotentialControlPlayers.Count; ++i)
        {
            FUnit unit = mPotentialControlPlayers[i].ControlUnit;
            if (unit != null)
            {
                mMainUnits.Add(unit);
                mMainUnitsAsInts.Add(unit.ID);
                unit.AddTag(FSimTagManager.MainUnitTagID);
            }

            unit = mPotentialControlPlayers[i].EscortUnit;
            if (unit != null)
            {
                mMainUnits.Add(unit);
                mMainUnitsAsInts.Add(unit.ID);
                unit.AddTag(FSimTagManager.MainUnitTagID);
            }
        }
    }

    public void AddUnit(FUnit unit)
    {
        // An existing entry with the same ID is overwritten, not duplicated.
        mUnits[unit.ID] = unit;
        FPlayer playerForUnit = GetPlayer(unit.PlayerID);
        if(playerForUnit != null)
            playerForUnit.AddUnit(unit);

        AddDebugInfo(unit);
    }

    /// <summary>
    /// Cleanup on the unit runs on every call, even if the unit is already queued. The player
    /// removal and queueing happen only once per ID, so repeated calls never remove the unit from
    /// its player twice.
    /// </summary>
    public void QueueUnitForRemoval(FUnit unit)
    {
        if (unit == null)
        {
            return;
        }

        // Execute any remaining actions the unit may have.
        unit.FinishActions();

        // Remove any reservations this unit has.
        unit.RemoveAttackReservation();

        // Remove their tile associations.
        unit.RemoveFromTile();

        if (!mUnitsToRemove.Contains(unit.ID))
        {
            FPlayer player = unit.Player;
            if(player != null)
                player.RemoveUnit(unit);

            mUnitsToRemove.Add(unit.ID);
        }
    }

    public void QueueDetachedSkinnedAttachmentForRemoval(GameObject attachmentGO)
    {
        // The Contains check keeps the same attachment from being queued twice.
        if (attachmentGO == null ||
            mAttachmentsToRemove.Contains(attachmentGO))
        {
            return;
        }

        mAttachmentsToRemove.Enqueue(attachmentGO);
    }
    #endregion
    
    #region Destruction

    /// <summary>
    /// Tears the world down in order: stop input and quest callbacks first so nothing reaches a
    /// half-destroyed world, notify listeners, release unit resources and attachments, then remove
    /// the render stage before the GameObject itself is destroyed.
    /// </summary>
    public void Destroy()
    {
        // Unregister for input.
        FInputManager.Instance.UnregisterInputHandler(this);

        // Stop listening to  quest events.
        FPlayerQuestManager.QuestStartedAction -= HandleQuestStarted;
        FPlayerQuestManager.QuestCompletedAction -= HandleQuestCompleted;
        FPlayerQuestManager.QuestAbandonedAction -= HandleQuestAbandoned;
        
        if (GlobalOnVisWorldDestroy != null)
        {
            GlobalOnVisWorldDestroy(this);
        }
        
        // Free everything owned by the units.
        Dictionary<int, FUnit>.ValueCollection units = mUnits.Values;
        foreach (FUnit unit in units)
        {
            if (unit != null)
            {
                unit.ReleaseStuff();
            }
        }

        RemoveAttachments();

        // Iterates backwards so RemoveAt does not shift the entries still to be visited.
        for (int i = mBeamHelpers.Count - 1; i >= 0; --i)
        {
            FBeamHelper helper = mBeamHelpers[i];
            if (helper != null)
            {
                helper.RemoveBeams(0, false);
            }
            mBeamHelpers.RemoveAt(i);
        }

        if (mTouchInterface != null)
        {
            mTouchInterface.StopUpdating();
            mTouchInterface = null;
        }

        Futile.RemoveStage(mRenderStage);

        FUnit.sInstancesToRemove.Clear();

        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.OnWorldDestroy();
        }

        if (ProtoWorld != null)
        {
            ProtoWorld.OnWorldDestroy();
        }

        FApp.CoopChangedEvent -= OnCoopChanged;

        // Unregister for user event delegates
        UnregisterUserEvents();
        
        Destroy(gameObject);
    }

    #endregion

    #region Targetting

    /// <summary>
    /// Appends matching units to results without clearing it first. Dead units are kept only when
    /// includeDead is set, and validateFunc, if given, filters last.
    /// </summary>
    public void GetUnitsByTags(
        FPlayer referencePlayer,
        FUnit referenceUnit,
        FTargetTags targetTags,
        List<FSimID> targetIDs,
        bool includeDead,
        List<FUnit> results,
        Func<FUnit, bool> validateFunc = null)
    {
        Dictionary<int, FUnit>.ValueCollection units = mUnits.Values;

        // Store the index from the query
        int parentIndex = targetTags.Index;

        foreach(FUnit unitCheck in units)
        {
            if (unitCheck != null)
            {
                if (includeDead || unitCheck.IsAliveAndWell)
                {
                    // Restore the state of the index because each check modifies it.
                    targetTags.Index = parentIndex;
                    // IsTags advances targetTags.Index, so each unit is tested from the same
                    // starting index.
                    if (unitCheck.IsTags(referencePlayer, referenceUnit, targetTags, targetIDs))
                    {
                        if (validateFunc == null || validateFunc(unitCheck))
                        {
                            results.Add(unitCheck);
                        }
                    }
                }
            }
        }
    }

    public bool HaveAnyUnitsWithTag(int tagId)
    {
        Dictionary<int, FUnit>.ValueCollection units = mUnits.Values;
        foreach (FUnit unitCheck in units)
        {
            if (unitCheck != null)
            {
                if (unitCheck.IsAlive == true &&
                    unitCheck.IsTag(tagId) == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Get the closest unit to a position
    /// </summary>
    /// <param name="position">simulation position</param>
    /// <param name="distanceLimit">If not negative, distance limit from the point</param>
    public FUnit GetUnitByWorldPosition(FPlayer referencePlayer, FPlayer.Alliances relation, Vector3 position, float distanceLimit, FUnit commandUnit, Func<FUnit, FUnit, bool> validateFunc, List<FUnit> ignoreList)
    {
        // A negative distanceLimit still squares to a positive number, which is why the limit
        // check below also tests distanceLimit >= 0. For example, a limit of 3 allows squared XZ
        // distances up to 9.
        float closestDistSqrd = distanceLimit * distanceLimit;
        float tempDistSqrd = float.MaxValue;

        FUnit hit = null;

        foreach (FUnit unitCompare in mUnits.Values)
        {
            if (unitCompare.Selectable)
            {
                if (unitCompare.IsAlive &&
                    !unitCompare.IsDying)
                {
                    if (ignoreList == null || !ignoreList.Contains(unitCompare))
                    {
                        if (referencePlayer == null ||
                            referencePlayer.IsValidAlliance(unitCompare.Player, relation))
                        {
                            if (validateFunc == null || validateFunc(commandUnit, unitCompare))
                            {
                                // Distance ignores height; only the X and Z axes count.
                                float unitDistanceSqrd = FUtil.sqrMagnitudeXZ(unitCompare.SimPosition - position);

                                if (distanceLimit >= 0 && unitDistanceSqrd > closestDistSqrd)
                                    continue;
                                // Ties keep the later unit, since only a strictly larger distance
                                // is skipped; with equal distances the result depends on
                                // dictionary enumeration order.
                                if (unitDistanceSqrd > tempDistSqrd)
                                    continue;

                                tempDistSqrd = unitDistanceSqrd;
                                hit = unitCompare;
                            }
                        }
                    }
                }
            }
        }

        return hit;
    }

    /// <summary>
    /// Get all the units near a position
    /// </summary>
    /// <param name="position">simulation position</param>
    /// <param name="distanceLimit">If not negative, distance limit from the point</param>
    public void GetUnitsByWorldPosition(
        bool alsoCheckMoveTargetPositions,
        FPlayer referencePlayer, 
        FPlayer.Alliances relation, 
        Vector3 position, 
        float distanceLimit, 
        Func<FUnit, bool> validateFunc, 
        List<FUnit> ignoreList, 
        List<FUnit> results)
    {
        // Appends to results without clearing it. A unit outside the limit can still be included
        // if alsoCheckMoveTargetPositions is set and its move target lies inside the limit. A unit
        // without a move target is then treated as infinitely far.
        float closestDistSqrd = distanceLimit * distanceLimit;

        Vector3 moveTargetPos = Vector3.zero;

        foreach (FUnit unitCheck in mUnits.Values)
        {
            if (unitCheck.Selectable)
            {
                if (unitCheck.IsAliveAndWell)
                {
                    if (ignoreList == null || !ignoreList.Contains(unitCheck))
                    {
                        // Alliances.Any skips the alliance check, unlike in
                        // GetUnitByWorldPosition.
                        if (referencePlayer == null || relation == FPlayer.Alliances.Any || referencePlayer.IsValidAlliance(unitCheck.Player, relation))
                        {
                            if (distanceLimit >= 0)
                            {
                                float unitDistanceSqrd = FUtil.sqrMagnitudeXZ(unitCheck.SimPosition - position);
                                if (unitDistanceSqrd > closestDistSqrd)
                                {
                                    if (alsoCheckMoveTargetPositions)
                                    {
                                        if (unitCheck.GetMoveTargetPosition(ref moveTargetPos))
                                        {
                                            unitDistanceSqrd = FUtil.sqrMagnitudeXZ(moveTargetPos - position);
                                        }
                                        else
                                        {
                                            unitDistanceSqrd = float.MaxValue;
                                        }

                                        if (unitDistanceSqrd > closestDistSqrd)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }

                            if (validateFunc == null || validateFunc(unitCheck))
                            {
                                results.Add(unitCheck);
                            }
                        }
                    }
                }
            }
        }
    }

    public void ClearAllSelection()
    {
        UnselectAllUnits(true);
        // (-1, -1) marks "no tap recorded".
        mInitialTapPoint = new Vector2(-1, -1);
        mIgnoreTapEnd = false;

        mLastTapPoint = new Vector2(-1, -1);
    }

    public void UnselectAllUnits(bool callSelectionChanged = true)
    {
        foreach (FUnit unit in mSelectedUnits)
        {
            unit.Select(false);
        }
        mSelectedUnits.Clear();

        if (callSelectionChanged == true)
        {
            SelectionChanged();
        }
    }

    public bool SelectUnit(FUnit unit, bool callSelectionChanged = true)
    {
        if (unit == null)
        {
            return false;
        }

        // Adding a unit already in the list is rejected, so mSelectedUnits holds no duplicates and
        // SelectionChanged is not raised for it.
        if (mSelectedUnits.Contains(unit) == true)
        {
            return false;
        }

        if (unit.CanSelect() == false)
        {
            return false;
        }

        mSelectedUnits.Add(unit);
        unit.Select(true);

        if (callSelectionChanged == true)
        {
            SelectionChanged();
        }

        return true;
    }

    public void UnselectUnit(FUnit unit, bool callSelectionChanged = true)
    {
        if (unit == null)
        {
            return;
        }

        // Select(false) is called even when the unit was not in the selection.
        mSelectedUnits.Remove(unit);
        unit.Select(false);

        if (callSelectionChanged == true)
        {
            SelectionChanged();
        }
    }

    public FUnit GetSelectedUnit(int index)
    {
        if (index < 0 || index >= mSelectedUnits.Count)
        {
            return null;
        }

        return mSelectedUnits[index];
    }

    public void UpdateSelectedPlayers()
    {
        // Rebuilt from scratch, with each player listed once however many of its units are
        // selected.
        mSelectedPlayers.Clear();

        foreach (FUnit unit in mSelectedUnits)
        {
            if (!mSelectedPlayers.Contains(unit.Player))
            {
                mSelectedPlayers.Add(unit.Player);
            }
        }
    }

    public void SelectionChanged()
    {
        UpdateSelectedPlayers();
    }

    #endregion

    //
    //
    //     INTERFACE TILE HELPER FUNCTIONS
    //
    //
    #region Interface Helper Functions
    // Test to see if the user just tapped on a tile.
    public bool TestTerrainTap(Camera camera, Vector3 screenPoint, out FTile tile, out Vector3 visPos)
    {
        tile = null;
        visPos = Vector3.zero;

        if (camera == null)
        {
            return false;
        }

        // The screen point is projected at z = 0 and read as a 2D visual position.
        visPos = camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
        FPoint2 point = VisToTile(visPos);

        // Unity Housekeeping - use overlap2D to get a list of objects the are under the screen point.
        Collider2D[] hits = Physics2D.OverlapPointAll(visPos);
        int hitLength = hits.Length;

        // Iterate through the visual points and process visual objects
        for (int i = 0; i < hitLength; ++i)
        {
            Collider2D hit = hits[i];
            // When several tile colliders overlap the point, the last one in the hit array wins.
            FTile overlapOne = GetTileFromGO(hit.gameObject);
            if (overlapOne != null)
            {
                tile = overlapOne;
            }
        }

        // Falls back to the coordinate-derived tile when no collider names a tile.
        if (tile == null)
        {
            tile = GetTile(point);
        }

        if (tile == null)
        {
            return false;
        }

        return true;
    }

    public FTile GetTileFromGO(GameObject go)
    {
        // Tile GameObjects are looked up by parsing their name as a tile coordinate; a name that
        // does not parse gives null.
        FPoint2 tilePos = FPoint2.Parse(go.name);
        if (tilePos == FPoint2.invalid)
        {
            return null;
        }

        return GetTile(tilePos);
    }
    #endregion

    //
    //
    //     MISC FUNCTIONS
    //
    //

    #region Misc
    /// <summary>
    /// Experimental function to turn off all of the hitpoint bars in the game. This is used to give
    /// the world a cinematic feel on occasion.
    /// </summary>
    public void TurnOffHitpointBars()
    {
        // This has been deprecated.
    }

    /// <summary>
    /// Plays ground tap particles at desired position
    /// </summary>
    public void PlayTapGroundFX(
        Vector3 position,
        bool explosion)
    {
        FImpactEffect particles = null;
        // Create and add the particle systems for the effects.
        if (explosion)
        {
            particles = FImpactEffectManager.GetImpactEffect(mGroundExplosionFX);
        }
        else
        {
            particles = FImpactEffectManager.GetImpactEffect("TapGround");
        }

        if (particles != null)
        {
            particles.SpawnAtPosition(position);
        }
    }

    /// <summary>
    /// Adds a GameObject as a child-component of the World.
    /// </summary>
    /// <param name="attachGOW">Game object wrapper being attached to the World.</param>
    public bool AddAttachment(FGameObjectWrapper attachGOW)
    {
        // The wrapper is reparented under the world so it is cleaned up with it; AttachedToWorld
        // stays true until a RemoveAttachment call.
        attachGOW.GO.transform.parent = gameObject.transform;
        attachGOW.AttachedToWorld = true;
        mAttachedGOWs.Add(attachGOW);
        return true;
    }

    public void RemoveAttachment(FGameObjectWrapper gow, bool dispose)
    {
        if (mAttachedGOWs.Contains(gow))
        {
            gow.AttachedToWorld = false;
            mAttachedGOWs.Remove(gow);

            // A wrapper whose GameObject is already gone is detached but not disposed.
            if (dispose && (gow.GO != null))
            {
                gow.Dispose();
            }
        }
    }

    /// <summary>
    /// Detaches and disposes all game objects attached to the World.
    /// </summary>
    public void RemoveAttachments()
    {
        for (int i = 0; i < mAttachedGOWs.Count; ++i)
        {
            if (mAttachedGOWs[i] != null)
            {
                mAttachedGOWs[i].AttachedToWorld = false;
                mAttachedGOWs[i].Dispose();
            }
        }

        mAttachedGOWs.Clear();
    }

    #endregion
   
    #region Game Camera 
    /// <summary>
    /// Shake the world camera.
    /// </summary>
    /// <param name="visPosition">The position to use when shaking the camera</param>
    public void ShakeCamera(Vector3 visPosition, float duration, float frequency, float magnitude, bool useFade = true)
    {
        if (CoopCamerasActive == false)
        {
            if (mSoloCamera != null && mSoloCamera.CameraShake != null)
            {
                mSoloCamera.CameraShake.StartShake(visPosition, duration, frequency, magnitude, useFade);
            }
        }
        else
        {
            int count = mCoopCameras.Count;
            for (int i=0; i<count; ++i)
            {
                if (mCoopCameras[i].CameraShake != null)
                {
                    mCoopCameras[i].CameraShake.StartShake(visPosition, duration, frequency, magnitude, useFade);
                }
            }
        }
    }

    #endregion

    //
    //
    //     COMMANDS & ORDERS
    //
    //

    #region Commands

    public int GetAndIncrementNextCommandID()
    {
        // Post-increment: returns the current ID and advances the counter, so the first call gives
        // the initial value of mNextCommandID.
        mNextCommandID++;
        return mNextCommandID-1;
    }

    public bool CanSendCommand()
    {
        return false;
    }

    /// <summary>
    /// Called when the actual scene has been loaded and it is time to start the match.
    /// </summary>
    public void StartGameplay()
    {

    }
    #endregion

    //
    //
    //     COORDINATE CONVERSION FUNCTIONS
    //
    //

    #region Map Functions
    /// <summary>
    /// Gets a tile based upon its world position
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="z">The z coordinate.</param>
    /// <returns>The tile at the coordinate.</returns>
    public FTile GetTile(int x, int z)
    {
        return GetTile(new FPoint2(x, z));
    }

    /// <summary>
    /// Gets a tile based upon its world position
    /// </summary>
    /// <param name="position">The world position (x=x, y=z). Use this instead of simulation point,
    /// it is more precise.</param>
    /// <returns>The tile at the position passed in.</returns>
    public FTile GetTile(FPoint2 position)
    {
        if (mTileMap == null)
        {
            return null;
        }

        // mTileMap is indexed row first ([z][x]); bounds come from ProtoWorld, and anything
        // outside them gives null rather than throwing.
        if (position.z < 0 || position.z >= ProtoWorld.Height)
        {
            return null;
        }

        if (position.x < 0 || position.x >= ProtoWorld.Width)
        {
            return null;
        }

        return mTileMap[position.z][position.x];
    }

    /// <summary>
    /// Retrieves the tile at a simulation position
    /// </summary>
    /// <param name="simPos">The simulation position (x, z).</param>
    /// <returns>The tile at the simulation position</returns>
    public FTile GetTile(Vector3 simPos)
    {
        FPoint2 point = SimToTile(simPos);
        return GetTile(point);
    }
    #endregion

    //
    //
    //     OTHER FUNCTIONS
    //
    //

    #region Helper Functions
    public Vector3 GetWorldPosition(Vector3 screenPos)
    {
        return Futile.ScreenToWorldPosition(DefaultCamera, screenPos, 0.0f);
    }

    /// <summary>
    /// Method to convert a 3D world point to a 2D screen space position.
    /// </summary>
    /// <param name="position">The position (must be in tangible units).</param>
    /// <returns>The point on the screen (units in pixels).</returns>
    public Vector3 GetScreenPosition(Vector3 position)
    {
        return Futile.WorldPositionToScreen(DefaultCamera, position);
    }

    /// <summary>
    /// Method to convert a 3D world point to a 2D screen space position.
    /// </summary>
    /// <param name="camera">The camera to use instead of the default camera. Uses the default if
    /// the camera is null.</param>
    /// <param name="position">The position (must be in tangible units).</param>
    /// <returns>The point on the screen (units in pixels).</returns>
    public Vector3 GetScreenPosition(Camera camera, Vector3 position)
    {
        // Falls back to the default camera both for null and for a disabled camera.
        if (camera == null || camera.isActiveAndEnabled == false)
        {
            return Futile.WorldPositionToScreen(DefaultCamera, position);
        }

        return Futile.WorldPositionToScreen(camera, position);
    }

    /// <summary>
    /// Method to convert a 2D screen point to a 2D UI position.
    /// </summary>
    /// <param name="screenPos">The position in screen units.</param>
    /// <returns>The position in UI units (centered at 0,0).</returns>
    public Vector3 GetUIPosition(Vector3 screenPos)
    {
        return Futile.ScreenPositionToUI(screenPos);
    }

    /// <summary>
    /// Method to convert a 2D UI posiiton to a 2D screen position.
    /// </summary>
    /// <param name="uiPos">The position in UI units (centered at 0,0).</param>
    /// <returns>The position in screen units.</returns>
    public Vector3 GetScreenPositionUI(Vector3 uiPos)
    {
        return Futile.UIPositionToScreen(uiPos);
    }

    /// <summary>
    /// Method to query how wide the world in UI space.
    /// </summary>
    /// <returns>The width of the world in UI units.</returns>
    public float GetUIWidth()
    {
        return Futile.Screen.Width;
    }

    /// <summary>
    /// Method to query how high the world in UI space.
    /// </summary>
    /// <returns>The height of the world in UI units.</returns>
    public float GetUIHeight()
    {
        return Futile.Screen.Height;
    }

    /// <summary>
    /// Converts a screen position to viewport coordinates and centers it. Useful for determining
    /// how far the position is from the center of the screen.
    /// </summary>
    /// <param name="camera">The camera.</param>
    /// <param name="position">The position.</param>
    /// <returns>The viewport position with a range of (-0.5 - 0.5) for x & y.</returns>
    public Vector2 GetViewportPointFromScreenPoint(Camera camera, Vector3 position)
    {
        if (camera == null)
        {
            return new Vector2();
        }

        // Shifts viewport space from 0..1 to -0.5..0.5. For example, the screen center maps to (0,
        // 0) and the top-right corner to (0.5, 0.5).
        return (Vector2)camera.ScreenToViewportPoint(position) - new Vector2(0.5f, 0.5f);
    }

    /// <summary>
    /// Converts a world position to viewport coordinates and centers it. Useful for determining
    /// how far the position is from the center of the screen.
    /// </summary>
    /// <param name="camera">The camera.</param>
    /// <param name="position">The position.</param>
    /// <returns>The viewport position with a range of (-0.5 - 0.5) for x & y.</returns>
    public Vector2 GetViewportPoint(Camera camera, Vector3 position)
    {
        if (camera == null)
        {
            return new Vector2();
        }

        // Points behind the camera are not excluded; only x and y are kept.
        return (Vector2)camera.WorldToViewportPoint(position) - new Vector2(0.5f, 0.5f);
    }

    /// <summary>
    /// Determines if the unit is on the screen.
    /// </summary>
    /// <param name="unit">The unit to test with.</param>
    /// <returns>True if it is on screen, false otherwise.</returns>
    public bool IsUnitOnScreen(FUnit unit)
    {
        if (unit == null)
        {
            return false;
        }

        // In coop a unit counts as on screen if any coop camera sees it.
        if (CoopCamerasActive == false)
        {
            return IsUnitOnScreen(mSoloCamera.Camera, unit);
        }
        else
        {
            int countCam = mCoopCameras.Count;
            for (int i = 0; i < countCam; ++i)
            {
                if (IsUnitOnScreen(mCoopCameras[i].Camera, unit) == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsUnitOnScreenForPlayer(FUnit unit, int cameraID)
    {
        if (unit == null)
        {
            return false;
        }

        if (CoopCamerasActive == false)
        {
            return IsUnitOnScreen(mSoloCamera.Camera, unit);
        }
        else
        {
            int countCam = mCoopCameras.Count;
            for (int i = 0; i < countCam; ++i)
            {
                // Only cameras whose PlayerID matches cameraID are tested, so an ID with no camera
                // gives false.
                if (mCoopCameras[i].PlayerID == cameraID)
                {
                    if (IsUnitOnScreen(mCoopCameras[i].Camera, unit) == true)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Determines if the unit is on the screen.
    /// </summary>
    /// <param name="camera">The camera to use in the determination.</param>
    /// <param name="unit">The unit to test with.</param>
    /// <returns>True if it is on screen, false otherwise.</returns>
    public bool IsUnitOnScreen(Camera camera, FUnit unit)
    {
        if (unit == null)
        {
            return false;
        }

        Vector2 viewportPoint = GetViewportPoint(camera, SimToVis(unit.SimPosition));

        // Bounds are inclusive, so a unit exactly on the screen edge counts as on screen.
        return (Mathf.Abs(viewportPoint.x) <= 0.5f &&
            Mathf.Abs(viewportPoint.y) <= 0.5f);
    }

    /// <summary>
    /// Changes the default camera's orthographic size. No effect if the camera isn't present.
    /// </summary>
    /// <param name="v">Delta for the orthographic size.</param>
    public void OrthoZoom(float v)
    {
        Camera camera = DefaultCamera;
        if (camera == null)
        {
            return;
        }

        // Pixel-perfect scaling is turned off so it does not override the manual size; it is not
        // re-enabled here.
        FCameraPixelPerfect pixelPerfect = mSoloCamera.gameObject.GetComponent<FCameraPixelPerfect>();
        if (pixelPerfect != null)
        {
            pixelPerfect.enabled = false;
        }

        float size = camera.orthographicSize;
        size += v;

        // make sure we're not zooming in too close.
        if (size < 0.5f)
        {
            size = 0.5f;
        }

        camera.orthographicSize = size;
    }
    #endregion

    //
    //
    //     CONVERTERS
    //
    //

    #region Common Conversions
    public static Vector3 ConvertFutileTouchToScreenPos(FTouch touch)
    {
        return ConvertFutilePosToScreenPos(touch.Position);
    }

    public static Vector3 ConvertFutilePosToScreenPos(Vector2 screenPoint)
    {
        // Scales the Futile point by the display scale and offsets it by the screen origin in
        // pixels. For example, with a scale of 2, OriginX of 0.5 and a width of 1000 pixels, x =
        // 10 maps to 10 * 2 + 500 = 520.
        screenPoint.x = screenPoint.x * Futile.DisplayScale + Futile.Screen.OriginX * Futile.Screen.PixelWidth;
        screenPoint.y = screenPoint.y * Futile.DisplayScale + Futile.Screen.OriginY * Futile.Screen.PixelHeight;

        return screenPoint;
    }
    #endregion

    //
    //
    //     UNITY OVERRIDES
    //
    //

    #region Overrides
    public void OnDestroy()
    {
        StopAllCoroutines();
        InventoryChanged = null;
    }
    #endregion

    //
    //
    //     GAME SPEED
    //
    //

    #region GameSpeed
    public void SetGameSpeed(float v)
    {
        // Clamped to the range cGameSpeedMinimum to cGameSpeedMaximum before the change test, so
        // out-of-range requests that clamp to the current speed do nothing.
        float trueValue = v;
        if (trueValue < cGameSpeedMinimum)
        {
            trueValue = cGameSpeedMinimum;
        }
        else if (trueValue > cGameSpeedMaximum)
        {
            trueValue = cGameSpeedMaximum;
        }

        if (Mathf.Abs(trueValue - mGameSpeed) < Mathf.Epsilon)
        {
            return;
        }

        float prevGameSpeed = mGameSpeed;
        mGameSpeed = trueValue;

        Dictionary<int, FUnit>.ValueCollection units = mUnits.Values;
        foreach (FUnit unit in units)
        {
            // Units receive both the old and new speed so they can rescale any timing already in
            // progress.
            unit.PropagateGameSpeed(prevGameSpeed, mGameSpeed);
        }

    }
    #endregion

    //
    //
    //     wait dialog after leaving a game 
    //
    //
    #region WaitDialog
    protected void ClearWaitDialog()
    {
        if (mWaitDialog == null)
        {
            return;
        }

        mWaitDialog.Close();
        mWaitDialog = null;
    }


    /// <summary>
    /// Turns the open spinner dialog into an OK message and releases this world's reference to it.
    /// The user closes it from there, and later ShowWaitDialog calls can open a new one. Both
    /// buttons call the same action.
    /// </summary>
    protected void EndWaitWithMessage(string message, System.Action button0Action = null)
    {
        if (mWaitDialog == null)
        {
            return;
        }

        mWaitDialog.SetButton0Visible(true);
        mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
        mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

        mWaitDialog.SetBodyText(message);
        mWaitDialog.TurnOffSpinner();

        mWaitDialog.Button0Press += button0Action;
        mWaitDialog.Button1Press += button0Action;

        mWaitDialog = null;

    }

    protected void ShowWaitDialog(string title, string body, System.Action cancelPress = null)
    {
        // Only one wait dialog at a time; a request while one is open is ignored.
        if (mWaitDialog != null)
        {
            return;
        }

        // cancelPress is passed for both cancel slots; the final argument shows the cancel option
        // only when a callback exists.
        mWaitDialog = FApp.HUD.OpenWaitDialog(title, body, cancelPress, null, cancelPress, FUIPage.TransitionStyles.Fade, cancelPress != null);
    }

    protected void CancelWaitForPlayer()
    {
        FApp.QuitGame();
    }
    #endregion
    #region GpuReliantImageEffects Workaround
    public void Concede()
    {
        if (FPerformanceManager.LowMemoryMode == true)
        {
            FApp.FreeResources();
        }
    }
    #endregion
    public bool DidControlPlayerWin()
    {
        return mOverState == OverStates.Win;
    }
}
