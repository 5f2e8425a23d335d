/*
 * Turns screen input on the world view and HUD buttons into unit commands, and manages the HUD
 * panels layered over the world. A world tap starts a tap record: StartTap picks the solo camera
 * and unit, the code then collides units under the pointer, and GetTappedUnit picks a target. The
 * target gets a work or special-ability command, and a tap with no target becomes a move or ground
 * ability. The release handler ends the tap and places the tap indicator, using the last move
 * position and mLastTappedUnit saved by the tap. The same partial class keeps pooled bolt-cutter
 * panels and per-player hacking panels, with lookups by initiating unit that damage handling uses
 * to fail them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rewired;
using ValvaVia;


public partial class FPageWorld : FUIPage
{
    //---------------------------
    // Public Methods
    //---------------------------

    public void SyncPlayerPanels()
    {
        // Called on world start, to reset the panels to current players/units etc
        
        if (FApp.World == null)
        {
            return;
        }

        // Panel 0 always belongs to the solo player; its third argument carries the co-op unit
        // only while that unit reports itself as a buddy, so the buddy shows inside the solo
        // panel.
        FPlayer solo = FApp.World.GetPlayer(FApp.World.SoloPlayerID);
        if (solo != null)
        {
            FUnit coopUnit = FApp.World.CoopUnit;
            if (coopUnit != null && coopUnit.IsBuddy())
            {
                mPlayerPanels[0].SetData(solo.RewiredPlayer, solo.ControlUnit, coopUnit, true);
            }
            else
            {
                mPlayerPanels[0].SetData(solo.RewiredPlayer, solo.ControlUnit, null, true);
            }
        }

        // The co-op player fills two panels: index 1 with its control unit and index 2 with its
        // escort unit, which has no Rewired player. mPlayerPanels must therefore hold at least
        // three entries.
        FPlayer coop = FApp.World.GetPlayer(FApp.World.CoopPlayerID);
        if (coop != null)
        {
            mPlayerPanels[1].SetData(coop.RewiredPlayer, coop.ControlUnit, null, false);
            mPlayerPanels[2].SetData(null, coop.EscortUnit, null, false);
        }

        // The panels of players with a unit are shown, the others taken down.
        for (int i = 0; i < mPlayerPanels.Count; i++)
        {
            // UnitID of -1 marks a panel that SetData left without a unit; those are removed, and
            // the rest are parented to the HUD container only if not already on stage, so repeat
            // calls don't re-parent.
            if (mPlayerPanels[i].UnitID == -1) mPlayerPanels[i].Unparent();
            else if (!mPlayerPanels[i].OnStage) mPlayerPanels[i].SetParent(mHUDContainer);
        }

        if (FApp.World.SoloUnit != null)
        {
            // An empty or null AbilityIcon falls back to the default button art, so the button
            // always gets a background whenever a solo unit exists.
            if (!string.IsNullOrEmpty(FApp.World.SoloUnit.ProtoUnit.AbilityIcon))
            {
                mPlayerAbilityButton.SetBackground(FApp.World.SoloUnit.ProtoUnit.AbilityIcon);
            }
            else
            {
                mPlayerAbilityButton.SetBackground("ButtonSpecial.png");
            }
        }

        if (FApp.World.CoopUnit != null)
        {
            if (!string.IsNullOrEmpty(FApp.World.CoopUnit.ProtoUnit.AbilityIcon))
            {
                mBuddyAbilityButton.SetBackground(FApp.World.CoopUnit.ProtoUnit.AbilityIcon);
            }
            else
            {
                mBuddyAbilityButton.SetBackground("ButtonBuddySpecial.png");
            }
        }

        // Buddy state art is refreshed last so it matches the world's current BuddyMode after a
        // world start.
        SyncBuddyStateButtonArt();
    }

    //---------------------------
    // Protected Methods
    //---------------------------

    protected void HandleMenuButton(FUIButton button)
    {
        // The button argument is ignored; keyboard or other callers can use DoHandleMenuButton
        // directly.
        DoHandleMenuButton();
    }

    protected void DoHandleMenuButton()
    {
        if (FApp.World == null)
        {
            return;
        }

        // While pausing is disallowed the press does nothing at all: no sound and no block
        // release.
        if (!mAllowPausing)
        {
            return;
        }
        
        // Blocking is ended on every control unit before the pause toggle, so no unit is left
        // holding a block across pause and resume.
        FApp.World.EndBlockOnAllControlUnits();
        FApp.SoundManager.PlaySoundSet("UIButton");

        // The pause page being on stage decides the direction of the toggle: on stage resumes, off
        // stage pauses.
        if (FApp.HUD.PagePause.OnStage)
        {
            FApp.World.RequestResumeGame();
        }
        else
        {
            FApp.World.RequestPauseGame(true);
        }
    }

    protected void HandleMapButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIPage.Open");
        // The map always opens for the Rewired player mapped to human player A, whichever player
        // pressed.
        ShowDungeonMap(FInputManager.RewiredPlayerForHumanPlayerA, true);
    }

    public void HandleButtonPlayerAbility(FUIButton button)
    {
        if (FApp.World == null || FApp.World.SoloUnit == null)
        {
            return;
        }

        // Passes -1 as the command ID and the unit's own Forward as the direction, unlike the
        // block button, which draws a fresh command ID.
        FApp.World.SoloUnit.DoSpecialAbility(-1, null, FApp.World.SoloUnit.Forward, true);
    }

    public void HandleButtonBlockStart(FUIButton button, Vector2 localOffset)
    {
        if (FApp.World == null || FApp.World.SoloUnit == null)
        {
            return;
        }

        FApp.World.SoloUnit.DoBlock(FApp.World.GetAndIncrementNextCommandID(), null);
    }

    public void HandleButtonBlockEnd(FUIButton button)
    {
        if (FApp.World == null || FApp.World.SoloUnit == null)
        {
            return;
        }

        FApp.World.SoloUnit.EndBlock();
    }

    public void HandleButtonBuddyAbility(FUIButton button)
    {
        // Delegates with no target and a zero direction; targeted buddy specials come from
        // shift-right-click in HandleWorldTap.
        HandleBuddySpecial(null, Vector3.zero);
    }

    public void HandleButtonBuddyState(FUIButton button)
    {
        if (FApp.World == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        // Only Follow switches to Stay; any other mode switches to Follow.
        if (FApp.World.BuddyMode == FWorld.BuddyModes.Follow)
        {
            FApp.World.SetBuddyMode(FWorld.BuddyModes.Stay);
        }
        else
        {
            FApp.World.SetBuddyMode(FWorld.BuddyModes.Follow);
        }

        SyncBuddyStateButtonArt();
    }

    protected void SyncBuddyStateButtonArt()
    {
        // Assumes FApp.World is set; SyncPlayerPanels and HandleButtonBuddyState both check the
        // world before calling here.
        if (FApp.World.BuddyMode == FWorld.BuddyModes.Stay)
        {
            mBuddyStateButton.SetBackground("ButtonStay.png");
        }
        else
        {
            mBuddyStateButton.SetBackground("ButtonFollow.png");
        }
    }

    public float GetSelectionRadius()
    {
        // Scales the player's saved radius by three; a saved radius of 0.5 gives 1.5.
        return 3f * FApp.PlayerData.SelectionRadius;
    }

    /// <summary>
    /// The screen position is not used: the solo camera is always returned, and commandUnitID is
    /// the solo unit's ID or -1 when there is no solo unit.
    /// </summary>
    protected Camera FigureOutCamera(Vector3 position, out int commandUnitID)
    {
        commandUnitID = -1;
        Camera result = FApp.World.SoloCamera.Camera;

        if (FApp.World.SoloUnit != null)
        {
            commandUnitID = FApp.World.SoloUnit.ID;
        }

        return result;
    }

    protected void StartTap(Vector3 position)
    {
        mTapInProgress = true;
        // mTapID rises by one per tap and is passed to DoMoveUnit, so every move order carries the
        // ID of the tap that made it.
        mTapID++;
        mTapStart = position;
        mTapStartTime = Time.time;
        mTapStartFrame = Time.frameCount;
        // The command unit ID chosen here is read back by HandleWorldTap and HandleWorldRelease
        // through mTapCommandUnitID.
        mTapCamera = FigureOutCamera(position, out mTapCommandUnitID);
    }

    public int GetCurrentTapID()
    {
        // Returns -1 between taps so callers can tell that no tap is in progress.
        if (!mTapInProgress)
        {
            return -1;
        }

        return mTapID;
    }

    protected void StopTap()
    {
        // Clears the camera and command unit ID together; HandleWorldRelease then finds no command
        // unit unless a new tap started.
        mTapInProgress = false;
        mTapCamera = null;
        mTapCommandUnitID = -1;
    }

    /// <summary>
    /// Rejects, in order: null, unselectable units, player control units, the unit currently
    /// rooting the command unit, and any unit the command unit has no spell for. With a null
    /// command unit only the first three checks apply.
    /// </summary>
    public bool DefaultNormalTappedUnitValidation(FUnit commandUnit, FUnit unit)
    {
        if (unit == null)
        {
            return false;
        }

        if (!unit.Selectable)
        {
            return false;
        }

        if (unit.IsAPlayerControlUnit())
        {
            return false;
        }

        // This rooting check is the only difference from NormalHoverUnitValidation, so a unit that
        // roots the player can be hovered but not tapped.
        if (commandUnit != null && commandUnit.RootedByUnitID == unit.ID)
        {
            return false;
        }

        if (commandUnit != null)
        {
            FUnit gearUnit = null;
            FSpell spell = null;
            // The gear result is discarded; only whether some spell can act on the unit matters
            // here.
            commandUnit.FindBestGearAndSpell(null, unit, false, false, out gearUnit, out spell);
            if (spell == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same checks as DefaultNormalTappedUnitValidation except that a unit rooting the command unit
    /// is still accepted.
    /// </summary>
    public bool NormalHoverUnitValidation(FUnit commandUnit, FUnit unit)
    {
        if (unit == null)
        {
            return false;
        }

        if (!unit.Selectable)
        {
            return false;
        }

        if (unit.IsAPlayerControlUnit())
        {
            return false;
        }

        if (commandUnit != null)
        {
            FUnit gearUnit = null;
            FSpell spell = null;
            commandUnit.FindBestGearAndSpell(null, unit, false, false, out gearUnit, out spell);
            if (spell == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Picks a target in three passes: the strict raycast results filtered by normalValidation,
    /// then the loose results filtered by looseValidation, then a world-position lookup for enemies
    /// of the command unit's player. A null validator accepts every unit in its pass.
    /// </summary>
    public FUnit GetTappedUnit(FUnit commandUnit, Vector3 worldPosition, Func<FUnit, FUnit, bool> normalValidation, Func<FUnit, FUnit, bool> looseValidation, Func<FUnit, FUnit, int> sortMethod)
    {
        // Both raycast lists are filled beforehand by CollideUnitsAtScreenPos; this method only
        // reads them.
        List<FUnit> validUnits = new List<FUnit>();

        //Look to see if physics says we're targeting somebody
        if (mRaycastUnitResults.Count > 0)
        {
            for (int i = 0; i < mRaycastUnitResults.Count; i++)
            {
                FUnit unit = mRaycastUnitResults[i];
                if (normalValidation == null || normalValidation(commandUnit, unit))
                {
                    validUnits.Add(unit);
                }
            }

            // A single match is returned as is; with several, sortMethod orders them and the first
            // wins. With no sortMethod the raycast order decides.
            if (validUnits.Count == 1)
            {
                return validUnits[0];
            }
            if (validUnits.Count > 1)
            {
                if (sortMethod != null)
                {
                    validUnits.Sort(new Comparison<FUnit>(sortMethod));
                }
                return validUnits[0];
            }
        }

        // This pass is reached only when the first pass found no valid unit, so validUnits is
        // empty on entry and the first loose-valid unit is returned at once.
        if (mRaycastVisUnitLooseResults.Count > 0)
        {
            //pass with the loose validation
            for (int n = 0; n < mRaycastVisUnitLooseResults.Count; n++)
            {
                FUnit unit = mRaycastVisUnitLooseResults[n];
                if (looseValidation == null || looseValidation(commandUnit, unit))
                {
                    validUnits.Add(unit);

                    if (validUnits.Count == 1)
                    {
                        return validUnits[0];
                    }
                    if (validUnits.Count > 1)
                    {
                        if (sortMethod != null)
                        {
                            validUnits.Sort(new Comparison<FUnit>(sortMethod));
                        }
                        return validUnits[0];
                    }
                }
            }
        }

        // With no command unit the player is null, and the lookup is given no player to judge
        // alliance from.
        FPlayer validPlayer = null;
        if (commandUnit != null)
        {
            validPlayer = commandUnit.Player;
        }

        // Only normalValidation is forwarded, so the fallback applies the strict rules even when a
        // loose validator was given.
        return FApp.World.GetUnitByWorldPosition(validPlayer, FPlayer.Alliances.Enemy, worldPosition, 1.0f, commandUnit, normalValidation, null);
    }
    
    public void RemoveTapIndicator()
    {
        // Nothing to do without an indicator; the world check keeps GetTile from being called on a
        // null world.
        if (mTapIndicator == null || FApp.World == null)
        {
            return;
        }

        FTile tile = FApp.World.GetTile(mTapIndicator.TilePosition);
        if (tile != null)
        {
            // The indicator is detached from its tile before it is queued for removal; clearing
            // the field then lets a later tap create a new one.
            tile.RemoveUnit(mTapIndicator);
        }

        mTapIndicator.QueueForRemoval();
        mTapIndicator = null;
    }

    protected void ShowTapIndicator(FUnit commandUnit)
    {
        // The null-conditional keeps a null command unit from throwing; the check below then
        // handles both nulls.
        FUnitActionMove moveAction = commandUnit?.GetMoveAction(false, true);
        // No indicator is shown when the last tap hit a unit, when the unit has no move action, or
        // when indicators are blocked this frame; any existing one is removed.
        if (commandUnit == null || moveAction == null || mLastTappedUnit != null || preventTapIndicatorThisFrame)
        {
            RemoveTapIndicator();
            return;
        }

        Vector3 targetPosition = Vector3.zero;
        // When the move action has no valid tile, the tile of the last tap's move position is
        // used, built from its tile x and z with y of zero.
        if (!moveAction.GetLastValidTilePosition(ref targetPosition))
        {
            FPoint2 pos2 = FWorld.SimToTile(mTapLastMoveWorldPosition);
            targetPosition = new Vector3(pos2.x, 0f, pos2.z);
        }

        ShowTapIndicatorAtPosition(targetPosition);
    }

    protected void ShowTapIndicatorAtPosition(Vector3 targetPosition)
    {
        if (preventTapIndicatorThisFrame)
        {
            return;
        }

        // Without a TapIndicator proto unit nothing is shown, and no error is raised.
        FProtoUnit flagProto = FProtoUnitManager.GetProtoUnit("TapIndicator");
        if (flagProto == null)
        {
            return;
        }

        FPoint2 newTilePos = FWorld.SimToTile(targetPosition);

        // A new indicator is created only when none exists and none has been made for the current
        // tap; HandleWorldRelease clears that flag before calling here.
        if (mTapIndicator == null && !mTapIndicatorCreatedForThisTap)
        {
            mTapIndicator = FApp.World.CreateUnit(flagProto, "World", targetPosition, FAnim2DEntry.AnimFacing.Down, true);
            if (mTapIndicator == null)
            {
                return;
            }

            mTapIndicator.DoIdle();
        }
        else if (mTapIndicator != null && mTapIndicator.TilePosition != newTilePos)
        {
            RemoveTapIndicator();
            mTapIndicatorCreatedForThisTap = true;
        }
    }

    public void HandleWorldTap(FUICollider collider, FTouch touch)
    {
        HandleWorldTap(touch);
    }

    /// <summary>
    /// Returns true when the tap produced a command or world input is disabled for the player, and
    /// false when it was rejected or did nothing; the collider overload discards this result.
    /// </summary>
    public bool HandleWorldTap(FTouch touch)
    {
        if (FApp.World == null)
        {
            return false;
        }

        if (FApp.World.GameOver)
        {
            return false;
        }

        // Cleared on every tap; it is set again only when a unit command succeeds.
        mDragStartedOnEnemyID = -1;

        // The mouse button is read from the touch, which is routed a frame after its press. A
        // touch with no mouse button skips the whole combat and ground-command block and ends at
        // StopTap.
        bool rightClick = touch.ButtonID == 1;
        bool leftClick = touch.ButtonID == 0;

        Vector3 position = touch.RawPosition;
        // These three fields are written again by StartTap with the same values.
        mTapStart = position;
        mTapStartTime = Time.time;
        mTapStartFrame = Time.frameCount;

        StartTap(position);

        FUnit commandUnit = FApp.World.GetUnit(mTapCommandUnitID);
        // A dead or missing command unit, or one that cannot interrupt its current action, ends
        // the tap and reports it unhandled.
        if (commandUnit == null || !commandUnit.IsAliveAndWell)
        {
            StopTap();
            return false;
        }

        if (!commandUnit.CanInterruptActions())
        {
            StopTap();
            return false;
        }

        // Disabled world input still consumes the tap, returning true so the touch is not passed
        // on.
        if (!GetWorldInputEnabled(commandUnit.PlayerID))
        {
            StopTap();
            return true;
        }

        Vector3 tileVisPosition;
        FTile tertiaryTile = null;
        // tileVisPosition is filled even when the terrain test fails, and both branches below use
        // it.
        bool terrainTapIsValid = FApp.World.TestTerrainTap(mTapCamera, position, out tertiaryTile, out tileVisPosition);

        bool commandWasSuccessful = false;

        //Update which units are being clicked on
        CollideUnitsAtScreenPos(commandUnit, mTapCamera, position);
        
        // Commanding a unit could kill the level and send us to another scene so don't evaluate the rest of this method
        if (FApp.World.GameMaybeOver)
        {
            return false;
        }

        //Do Combat Commands?
        if (leftClick || rightClick)
        {
            mTapHandled = false;

            RemoveTapIndicator();

            //Re-collide with the original mouse point at all times (disregard touch offset)
            CollideUnitsAtScreenPos(commandUnit, mTapCamera, FUtil.mousePosition);
                
            //Normal selection rules, find a unit to target
            Func<FUnit, FUnit, bool> normalValidation = DefaultNormalTappedUnitValidation;
            // FUnitSort breaks ties among several raycast hits; the loose pass is disabled by the
            // null validator.
            FUnit unit = GetTappedUnit(commandUnit, tileVisPosition, normalValidation, null, FUnitSort);
            // Tapping the command unit itself is treated like tapping nothing: flashing stops and
            // the ground logic still runs.
            if (unit != null && unit != commandUnit)
            {
                //Don't Ground Tap if we Unit Tapped
                terrainTapIsValid = false;

                if (leftClick)
                {
                    // A left click gives the work order; what it does with the target depends on
                    // the world's work handling.
                    commandWasSuccessful = FApp.World.DoWorkUnit(FApp.World.GetAndIncrementNextCommandID(), null, commandUnit, unit);

                    // set up auto attack
                    if (commandWasSuccessful
                        && FMeta.GameVariables != null
                        && FMeta.GameVariables.ClickHoldAutoAttack
                        && CanAutoAttack(commandUnit, unit))
                    {
                        mAutoAttackTargetID = unit.ID;
                        // The interval is added to the running timer rather than replacing it;
                        // with an interval of 0.5 and a timer of 0.2 the next auto attack waits
                        // 0.7.
                        if (FMeta.GameVariables.AutoAttackInterval > 0f)
                        {
                            mTimeUntilNextAutoAttack += FMeta.GameVariables.AutoAttackInterval;
                        }
                    }
                }
                else if (rightClick)
                {
                    if (!FApp.HUD.IsShiftDown)
                    {
                        // Flattening y before normalizing keeps the ability direction horizontal;
                        // a target 3 up and 4 east gives direction (1, 0, 0).
                        Vector3 delta = unit.SimPosition - commandUnit.SimPosition;
                        delta.y = 0;
                        delta.Normalize();

                        commandWasSuccessful = commandUnit.DoSpecialAbility(FApp.World.GetAndIncrementNextCommandID(), unit, delta, false);
                    }
                    else if (!FApp.World.CoopCamerasActive)
                    {
                        Vector3 delta = unit.SimPosition - FApp.World.CoopUnit.SimPosition;
                        delta.y = 0;
                        delta.Normalize();
                        commandWasSuccessful = HandleBuddySpecial(unit, delta);
                    }
                }

                // The old target stops flashing before the new one starts, so at most one unit
                // flashes.
                if (mLastTappedUnit != unit && mLastTappedUnit != null)
                {
                    mLastTappedUnit.StopFlashing();
                }

                // On success the target becomes the saved move position and drag target, and
                // mLastTappedUnit stays set, which keeps ShowTapIndicator from placing a ground
                // flag.
                if (commandWasSuccessful)
                {
                    unit.StartOutlineFlash();   
                    mTapLastMoveWorldPosition = unit.SimPosition;
                    mTapHandled = true;
                    mDragStartedOnEnemyID = unit.ID;
                    mLastTappedUnit = unit;
                    return true;
                }
            }
            else
            {
                if (mLastTappedUnit != null)
                {
                    mLastTappedUnit.StopFlashing();
                }
            }
            // Reached when no command succeeded; the unit, or null, is stored so the indicator
            // logic knows whether the last tap hit a unit.
            mLastTappedUnit = unit;

            //Do Ground Command?
            if (terrainTapIsValid && !commandWasSuccessful)
            {
                // The tap snaps to its tile's centre, so taps anywhere on one tile give the same
                // move target.
                FPoint2 tilePosition = FWorld.VisToTile(tileVisPosition);
                Vector3 worldPosition = FWorld.TileCenterToSim(tilePosition.x, tilePosition.z);

                // The FX plays before the command is tried, so it appears even if the move or
                // ability fails.
                PlayTapFX(mTapCamera, position, tileVisPosition);

                if (leftClick)
                {
                    if (FApp.World.DoMoveUnit(commandUnit, mTapID, worldPosition))
                    {
                        mTapLastMoveWorldPosition = worldPosition;
                        mTapHandled = true;
                        return true;
                    }
                }
                else if (rightClick)
                {
                    if (!FApp.HUD.IsShiftDown)
                    {
                        Vector3 delta = commandUnit.GetDirectionToSimPos(worldPosition);
                        // The tap's success is the ability's result; a false result falls through
                        // to StopTap and returns false.
                        mTapHandled = commandUnit.DoSpecialAbility(FApp.World.GetAndIncrementNextCommandID(), null, delta, true);
                    }
                    else if (!FApp.World.CoopCamerasActive)
                    {
                        Vector3 delta = FApp.World.CoopUnit.GetDirectionToSimPos(worldPosition);
                        mTapHandled = HandleBuddySpecial(null, delta);
                    }

                    if (mTapHandled)
                    {
                        return true;
                    }

                }
            }
            else if (!terrainTapIsValid && !commandWasSuccessful)
            {
                //Off the ground TAP?  (will move to closest ground point)
                Vector3 worldPosition = FWorld.VisToSim(tileVisPosition);
                if (FApp.World.DoMoveUnit(commandUnit, mTapID, worldPosition))
                {
                    mTapLastMoveWorldPosition = worldPosition;
                    mTapHandled = true;
                    commandUnit.PlaySoundSet("MoveHere");
                    return true;
                }
            }

        }

        // Taps with no mouse button, or whose commands all failed, end here unhandled.
        StopTap();
        return false;
    }

    protected bool CanAutoAttack(FUnit commandUnit, FUnit targetUnit)
    {
        // A unit or target without a player cannot auto attack, so the alliance check below never
        // sees null players.
        if (commandUnit == null || commandUnit.Player == null || targetUnit == null || targetUnit.Player == null)
        {
            return false;
        }

        if (!targetUnit.IsTag(FSimTagManager.AttackableTagID))
        {
            return false;
        }

        // Allies are excluded even when they carry the attackable tag.
        if (commandUnit.Player.IsAlly(targetUnit.Player))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Orders units with higher selection priority first, then higher SortOrder first; priorities 5
    /// and 2 put the 5 ahead, and equal priorities with SortOrder 3 and 1 put the 3 ahead.
    /// </summary>
    protected int FUnitSort(FUnit unitA, FUnit unitB)
    {
        int priorityA = unitA.GetSelectionPriority();
        int priorityB = unitB.GetSelectionPriority();
        if (priorityA < priorityB)
        {
            return 1;
        }
        else if (priorityA > priorityB)
        {
            return -1;
        }
        if (unitA.SortOrder < unitB.SortOrder)
        {
            return 1;
        }
        else if (unitA.SortOrder > unitB.SortOrder)
        {
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// A specificPlayerID of -1 counts popups from any player; conversations are checked first.
    /// </summary>
    public bool AnyPopupsOnStage(int specificPlayerID = -1)
    {
        if (AnyConversationsOnStage(specificPlayerID))
        {
            return true;
        }
        if (AnyPromptsOnStage(specificPlayerID))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// specificPlayerID is not used: the single conversation panel counts for every player.
    /// </summary>
    public bool AnyConversationsOnStage(int specificPlayerID)
    {
        if (FApp.World == null)
        {
            return false;
        }

        if (mConversationPanel.OnStage)
        {
            return true;
        }

        return false;
    }

    public bool AnyPromptsOnStage(int specificPlayerID)
    {
        if (FApp.World == null)
        {
            return false;
        }

        foreach (FPanelBoltCutter panel in mBoltCutterPanels)
        {
            if (panel.OnStage)
            {
                // With a non-negative player ID only panels that player started count; a negative
                // ID counts the first on-stage panel.
                if (specificPlayerID >= 0)
                {
                    if (specificPlayerID != panel.InitiatingPlayerID)
                    {
                        continue;
                    }

                    return true;
                }

                return true;
            }
        }

        foreach (FPanelMinigameHacking panel in mHackPanels)
        {
            if (panel.OnStage)
            {
                if (specificPlayerID >= 0)
                {
                    if (specificPlayerID != panel.InitiatingPlayerID)
                    {
                        continue;
                    }

                    return true;
                }

                return true;
            }
        }
        
        return false;
    }

    public void TurnOffPopups()
    {
        TurnOffConversationPanel();
    }

    /// <summary>
    /// A null source unit turns the subtitle off instead of showing it.
    /// </summary>
    public void TurnOnSubtitlePanel(FUnit sourceUnit, string stringEntryName, bool showIcon = false, bool showInLetterBox=true)
    {
        if (sourceUnit == null)
        {
            TurnOffSubtitlePanel();
            return;
        }

        if (mSubtitlePanel.SetDataAndLayout(sourceUnit, stringEntryName, showIcon, showInLetterBox))
        {
            // In cinematic mode the panel is parented to the page itself, otherwise to the HUD
            // container.
            if (FApp.CinematicManager.InCinematicMode)
            {
                mSubtitlePanel.SetParent(this);
            }
            else
            {
                mSubtitlePanel.SetParent(mHUDContainer);
            }
        }
    }

    public void TurnOffSubtitlePanel()
    {
        if (mSubtitlePanel != null)
        {
            mSubtitlePanel.Unparent();
        }
    }

    public bool TurnOnConversationPanel(FUnit initiatingUnit, FUnit targetUnit, string conversationName, string singleLineStringID, bool iconOnLeft)
    {
        // Only one conversation runs at a time; a second request is refused while one is in
        // progress.
        if (mConversationPanel.HasCurrentConversation)
        {
            return false;
        }

        if (initiatingUnit == null)
        {
            TurnOffConversationPanel();
            return false;
        }

        // Sound choice falls from the target's open sound to its hint sound to the generic dialog
        // sound; the sound plays before layout, so it is heard even if layout then fails.
        if (targetUnit != null && FCoreUtil.Valid(targetUnit.ProtoUnit.ConvoOpenSound))
        {
            targetUnit.PlaySoundSet(targetUnit.ProtoUnit.ConvoOpenSound);
        }
        else if (targetUnit != null && FCoreUtil.Valid(targetUnit.ProtoUnit.HintSound))
        {
            targetUnit.PlaySoundSet(targetUnit.ProtoUnit.HintSound);
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIDialogStart");
        }

        if (!mConversationPanel.SetDataAndLayout(initiatingUnit, targetUnit, conversationName, singleLineStringID, iconOnLeft))
        {
            return false;
        }

        if (FApp.CinematicManager.InCinematicMode)
        {
            mConversationPanel.SetParent(this);
        }
        else
        {
            mConversationPanel.SetParent(mHUDContainer);
        }
        // The panel is raised to the top and the rest of the UI darkened around it;
        // TurnOffConversationPanel undoes the darkening.
        mConversationPanel.MoveToTop();
        HackDarkenUI(true, mConversationPanel);
        return true;
    }

    public void TurnOffConversationPanel()
    {
        // The target must be read before the panel is unparented, because
        // GetConversationPanelTargetUnit returns null once the panel is off stage.
        FUnit convoTarget = GetConversationPanelTargetUnit();
        if (convoTarget != null && FCoreUtil.Valid(convoTarget.ProtoUnit.ConvoCloseSound))
        {
            convoTarget.PlaySoundSet(convoTarget.ProtoUnit.ConvoCloseSound);
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIPage.Close");
        }

        if (mConversationPanel.OnStage)
        {
            mConversationPanel.Unparent();
        }
        // Darkening is cleared even when no conversation panel was on stage.
        HackDarkenUI(false, null);
    }

    public FUnit GetConversationPanelTargetUnit()
    {
        if (FApp.World == null)
        {
            return null;
        }

        if (!mConversationPanel.OnStage)
        {
            return null;
        }

        return FApp.World.GetUnit(mConversationPanel.TargetUnitID);
    }

    /// <summary>
    /// Refused during cinematics, with a missing unit, or when the initiating player already has an
    /// active bolt-cutter panel; each player gets at most one.
    /// </summary>
    public bool TurnOnBoltCutterPanel(FUnit initiatingUnit, FUnit targetUnit, float timeLimit, float timeLimitDecay, int numberPhases, float windowSize, float windowDecay, Action<ePromptBoolResult> resultHandler)
    {
        if (FApp.CinematicManager.InCinematicMode)
        {
            return false;
        }

        if (initiatingUnit == null || targetUnit == null)
        {
            return false;
        }

        foreach (FPanelBoltCutter panel in mBoltCutterPanels)
        {
            if (panel.InitiatingPlayerID == initiatingUnit.PlayerID)
            {
                return false;
            }
        }

        FPanelBoltCutter newPanel = null;
        // Panels returned by TurnOffBoltCutterPanel are reused from the front of the unused list
        // before a new one is made.
        if (mUnusedBoltCutterPanels.Count > 0)
        {
            newPanel = mUnusedBoltCutterPanels[0];
            mUnusedBoltCutterPanels.RemoveAt(0);
        }
        else
        {
            newPanel = new FPanelBoltCutter();
        }

        if (!newPanel.SetDataAndLayout(initiatingUnit, targetUnit, timeLimit, timeLimitDecay, numberPhases, windowSize, windowDecay, resultHandler))
        {
            return false;
        }

        // Only a panel whose layout succeeded is tracked and shown; the player check above relies
        // on this list.
        mBoltCutterPanels.Add(newPanel);
        newPanel.SetParent(mHUDContainer);
        newPanel.MoveToTop();

        return true;
    }

    public void TurnOffBoltCutterPanel(int playerID)
    {
        for (int n = 0; n < mBoltCutterPanels.Count; n++)
        {
            // Only the first panel for the player is removed and moved back to the unused pool for
            // later reuse.
            if (mBoltCutterPanels[n].InitiatingPlayerID == playerID)
            {
                FPanelBoltCutter panel = mBoltCutterPanels[n];
                mBoltCutterPanels.RemoveAt(n);

                panel.Unparent();
                mUnusedBoltCutterPanels.Add(panel);
                return;
            }
        }
    }

    public bool TurnOnHackPanel(FUnit initiatingUnit, FUnit targetUnit, float timeLimit, int segmentCount, int symbolsPerSegment, Action<ePromptBoolResult> resultHandler)
    {
        if (FApp.CinematicManager.InCinematicMode)
        {
            return false;
        }

        if (initiatingUnit == null || targetUnit == null)
        {
            return false;
        }

        foreach (FPanelMinigameHacking panel in mHackPanels)
        {
            if (panel.InitiatingPlayerID == initiatingUnit.PlayerID)
            {
                return false;
            }
        }

        // A reused panel keeps the segment and symbol counts it was built with; those counts reach
        // only newly constructed panels.
        FPanelMinigameHacking newPanel = null;
        if (mUnusedHackPanels.Count > 0)
        {
            newPanel = mUnusedHackPanels[0];
            mUnusedHackPanels.RemoveAt(0);
        }
        else
        {
            newPanel = new FPanelMinigameHacking(segmentCount, symbolsPerSegment);
        }

        if (!newPanel.SetDataAndLayout(initiatingUnit, targetUnit, timeLimit, resultHandler))
        {
            return false;
        }

        mHackPanels.Add(newPanel);
        newPanel.SetParent(mHUDContainer);
        newPanel.MoveToTop();

        return true;
    }

    /// <summary>
    /// Unlike bolt-cutter panels, closed hacking panels are disposed rather than pooled.
    /// </summary>
    public void TurnOffHackPanel(int playerID)
    {
        for (int n = 0; n < mHackPanels.Count; n++)
        {
            if (mHackPanels[n].InitiatingPlayerID == playerID)
            {
                FPanelMinigameHacking panel = mHackPanels[n];
                mHackPanels.RemoveAt(n);

                panel.Unparent();
                panel.Dispose();
                break;
            }
        }
    }

    /// <summary>
    /// Matches by initiating unit ID, unlike the Turn methods, which match by player ID.
    /// </summary>
    public bool IsHacking(int unitID)
    {
        for (int n = 0; n < mHackPanels.Count; n++)
        {
            if (mHackPanels[n].InitiatingUnitID == unitID)
            {
                return true;
            }
        }
        return false;
    }

    public void FailHack(int unitID)
    {
        for (int n = 0; n < mHackPanels.Count; n++)
        {
            if (mHackPanels[n].InitiatingUnitID == unitID)
            {
                mHackPanels[n].FailHack();
                return;
            }
        }
    }

    public void CancelHack(int unitID)
    {
        for (int n = 0; n < mHackPanels.Count; n++)
        {
            if (mHackPanels[n].InitiatingUnitID == unitID)
            {
                mHackPanels[n].CancelHack();
                return;
            }
        }
    }

    public bool IsBoltCutting(int unitID)
    {
        for (int n = 0; n < mBoltCutterPanels.Count; n++)
        {
            if (mBoltCutterPanels[n].InitiatingUnitID == unitID)
            {
                return true;
            }
        }
        return false;
    }

    public void FailBoltCutting(int unitID)
    {
        for (int n = 0; n < mBoltCutterPanels.Count; n++)
        {
            if (mBoltCutterPanels[n].InitiatingUnitID == unitID)
            {
                mBoltCutterPanels[n].FailBoltCutting();
                return;
            }
        }
    }

    public void CancelBoltCutting(int unitID)
    {
        for (int n = 0; n < mBoltCutterPanels.Count; n++)
        {
            if (mBoltCutterPanels[n].InitiatingUnitID == unitID)
            {
                mBoltCutterPanels[n].CancelBoltCutting();
                return;
            }
        }
    }

    /// <summary>
    /// Bolt-cutter panels are searched before hacking panels; -1 means the unit is doing neither.
    /// </summary>
    public int GetTargetIDForControlUnit(int controlUnitID)
    {
        for (int n = 0; n < mBoltCutterPanels.Count; n++)
        {
            if (mBoltCutterPanels[n].InitiatingUnitID == controlUnitID)
            {
                return mBoltCutterPanels[n].TargetUnitID;
            }
        }

        for (int n = 0; n < mHackPanels.Count; n++)
        {
            if (mHackPanels[n].InitiatingUnitID == controlUnitID)
            {
                return mHackPanels[n].TargetUnitID;
            }
        }

        return -1;
    }

    /// <summary>
    /// Damage to the initiating unit fails both minigames if both are active for it.
    /// </summary>
    public void OnDamageTaken(int unitID)
    {
        if (IsHacking(unitID))
        {
            FailHack(unitID);
        }
        if (IsBoltCutting(unitID))
        {
            FailBoltCutting(unitID);
        }
    }

    /// <summary>
    /// The loop does not stop at a match, so if several panels share a source unit the last one in
    /// the list is returned.
    /// </summary>
    public FPanelInteractable GetInteractablePanelForUnit(FUnit sourceUnit)
    {
        FPanelInteractable result = null;
        foreach (FPanelInteractable panel in mInteractablePanels)
        {
            if (panel.SourceUnit == sourceUnit)
            {
                result = panel;
            }
        }
        return result;
    }

    public Tuple<FPanelInteractable, FPanelInteractable> TurnOnInteractablePanel(FUnit sourceUnit, string stringEntryName, OuterDock docking, bool showIcon, float duration, string color, bool forSolo = true, bool forCoop = true)
    {
        if (sourceUnit == null)
        {
            return null;
        }

        // An idle source unit plays its talk action when the panel opens.
        if (sourceUnit.GetIsIdle(true))
        {
            FUnitActionIdle action = sourceUnit.GetIdleAction();
            if (action != null)
            {
                action.DoTalk();
            }
        }

        // Existing panels for this source are closed for both cameras before new ones are made, so
        // repeated calls do not stack text.
        TurnOffInteractablePanel(sourceUnit, null);

        FUnit soloUnit = sourceUnit.World.SoloUnit;
        FPanelInteractable soloPanel = null;
        // One panel is built per camera unit: the solo unit when forSolo is set, and the co-op
        // unit only while co-op cameras are active and forCoop is set.
        if (soloUnit != null && forSolo)
        {
            soloPanel = new FPanelInteractable();
            mInteractablePanels.Add(soloPanel);
            soloPanel.SetDataAndLayout(soloUnit, sourceUnit, stringEntryName, docking, showIcon, duration, color);
        }
        FUnit coopUnit = sourceUnit.World.CoopUnit;
        FPanelInteractable coopPanel = null;
        if (sourceUnit.World.CoopCamerasActive && coopUnit != null && forCoop)
        {
            coopPanel = new FPanelInteractable();
            mInteractablePanels.Add(coopPanel);
            coopPanel.SetDataAndLayout(coopUnit, sourceUnit, stringEntryName, docking, showIcon, duration, color);
        }
        // Either tuple item may be null when that camera got no panel; a null source returns null
        // instead of a tuple.
        return new Tuple<FPanelInteractable, FPanelInteractable>(soloPanel, coopPanel);
    }

    public void TurnOnInteractablePanelFromAI(FUnit sourceUnit, FUnit targetUnit, string text)
    {
        // A missing target, or a world with no control units, closes the source's panels instead
        // of showing one.
        if (targetUnit == null || FApp.World.ControlUnits.Count <= 0)
        {
            TurnOffInteractablePanel(sourceUnit, null);
            return;
        }

        // An existing panel for the source is reused rather than closed, unlike
        // TurnOnInteractablePanel.
        FPanelInteractable panel = GetInteractablePanelForUnit(sourceUnit);
        if (panel == null)
        {
            panel = new FPanelInteractable();
            mInteractablePanels.Add(panel);
        }

        // The generic quip sound plays only when the target has no valid hint sound.
        if (targetUnit == null || !FCoreUtil.Valid(targetUnit.ProtoUnit.HintSound))
        {
            FApp.SoundManager.PlaySoundSet("UIGameQuip");
        }

        panel.SetDataAndLayout(sourceUnit, sourceUnit, targetUnit, text);
    }

    public void TurnOffInteractablePanel(FUnit sourceUnit, FUnit cameraUnit)
    {
        // mSoloQuip is cleared on every call, whatever source unit is passed.
        mSoloQuip = null;
        foreach (FPanelInteractable panel in mInteractablePanels)
        {
            if (panel.SourceUnit == sourceUnit)
            {
                // A null cameraUnit closes the source's panels on every camera; otherwise only the
                // panel shown for that camera closes. Closed panels stay in mInteractablePanels.
                if (cameraUnit == null || cameraUnit == panel.CameraUnit)
                {
                    panel.Close();
                }
            }
        }
    }

    public void TurnOnQuestsPanel()
    {
    }

    public void SyncQuestPanelOnScreen()
    {
    }

    public void TurnOffQuestsPanel()
    {
    }
    
    protected bool PlayTapFX(Camera camera, Vector3 screenPoint, Vector3 worldPosition)
    {
        if (FApp.World == null)
        {
            return false;
        }

        if (camera == null)
        {
            return false;
        }
        // Hits farther than the camera-to-target distance are ignored, so only objects in front of
        // the tapped ground point count.
        float distanceToTarget = Vector3.Distance(camera.transform.position, worldPosition);

        Ray ray = camera.ScreenPointToRay(screenPoint);
        // The ray is cast up to 1000 units against the Default layer only.
        RaycastHit[] hits = Physics.RaycastAll(ray, 1000f, FPhysicsLayers.GetLayerMask(Layers.Default));
        if (hits != null && hits.Length > 0)
        {
            int hitIndex = -1;
            float hitDistance = distanceToTarget;
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].distance < hitDistance)
                {
                    hitDistance = hits[i].distance;
                    hitIndex = i;
                }
            }

            // If every hit lies beyond the target, no effect plays and false is returned; an empty
            // hit list instead falls through to the ground effect.
            if (hitIndex < 0)
            {
                return false;
            }

            FObjectSpawner spawner = hits[hitIndex].collider.gameObject.GetComponent<FObjectSpawner>();
            // The nearest hit spawns its own effect at the hit point and normal when it carries a
            // spawner set to spawn on touch; otherwise the ground effect plays.
            if (spawner != null && spawner.SpawnOnTouch)
            {
                spawner.DoSpawn(hits[hitIndex].point, hits[hitIndex].normal);
                return true;
            }
        }

        FApp.World.PlayTapGroundFX(worldPosition, true);
        return true;
    }

    public void HandleWorldMove(FUICollider collider, FTouch touch)
    {
    }

    public void HandleWorldCancel(FUICollider collider, FTouch touch)
    {
        // A cancelled touch ends the tap without a release, so no indicator is shown.
        StopTap();
    }

    public void HandleWorldRelease(FUICollider collider, FTouch touch)
    {
        if (FApp.World == null)
        {
            return;
        }

        FUnit commandUnit = FApp.World.GetUnit(mTapCommandUnitID);
        // When world input is disabled the release returns before StopTap, leaving the tap state
        // as it was.
        if (commandUnit != null && !GetWorldInputEnabled(commandUnit.PlayerID))
        {
            return;
        }
        StopTap();

        // Map dragging is turned off while the game may be ending, and the rest of the release is
        // skipped.
        if (FApp.World.GameMaybeOver)
        {
            mMapDragOn = false;
            return;
        }

        if (commandUnit != null)
        {
            commandUnit.EndInteract();
        }

        // Clearing the flag lets ShowTapIndicatorAtPosition create one indicator for the tap just
        // released.
        mTapIndicatorCreatedForThisTap = false;
        ShowTapIndicator(commandUnit);

        if (mTapHandled)
        {
            return;
        }

        // Middle-mouse release ends map dragging only when the tap did not produce a command.
        if (Input.GetMouseButtonUp(2))
        {
            mMapDragOn = false;
        }
    }
        
    public void CollideUnitsAtScreenPos(FUnit commandUnit, Camera camera, Vector3 screenPosition)
    {
        if (FApp.World == null)
        {
            return;
        }

        if (camera == null)
        {
            return;
        }

        // The strict results are cleared here before CollideUnitsAtWorldPos runs, so GetTappedUnit
        // never sees hits from an earlier tap in that list.
        mRaycastUnitResults.Clear();

        //Collide with units
        Vector3 mouse = screenPosition;
        // With a depth of zero, ScreenToWorldPoint returns a point at zero distance from the
        // camera, on the camera's plane.
        mouse.z = 0;
        Vector3 mouseToWorldPosition = camera.ScreenToWorldPoint(mouse);

        CollideUnitsAtWorldPos(commandUnit, camera, mouseToWorldPosition);
    }
}
