/*
 * Turns one player's gamepad stick input into steering and targeting for their control unit. Stick
 * values build up and are deadzone-filtered once per update into a target direction. That
 * direction steers the unit and ranks nearby units into a priority-sorted list of pooled possible
 * targets. The first target that is not blocked becomes the hint unit, whose prompt glyph and
 * outline are matched to the spell the control unit would use on it. Update also stores the
 * control unit's proto unit in the player's HUD recall list after a few seconds of control or a
 * tile change, and only steers and targets in gamepad mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using ValvaVia;

public class FWorldPlayerController
{

    /// <summary>
    /// Extra reach added in IsTargetUnitWithinRange when the chosen spell's maximum range is below
    /// 1 and the control unit can attack the target. The constructor sets it to 1.
    /// </summary>
    readonly float cBonusMeleeAttackTargetRange;
    /// <summary>
    /// Radius Update uses each frame when it gathers possible targets around the control unit.
    /// </summary>
    const float cMaxTargetSearchDist = 10.0f;
    public const uint cMaxTrackedLastHeroes = 3;
    /// <summary>
    /// Seconds the same proto unit must stay controlled before Update stores it as a recall
    /// character.
    /// </summary>
    const float cAutoStoreRecallCharacterTime = 3.0f;
    /// <summary>
    /// Action whose prompt glyph is shown when the best spell for the hint unit has no entry in
    /// EquippedSpells.
    /// </summary>
    const int cInteractActionID = 8;

    public Rewired.Player RewiredPlayer { get; protected set; }
    public FPlayer Player { get; protected set; }

    /// <summary>
    /// Raw scroll stick components. They are filtered only when GetScrollDir reads them and are
    /// never reset here.
    /// </summary>
    Vector2 mScrollDir;
    /// <summary>
    /// Raw move stick components written by SetHorizVal and SetVertVal. UpdateTargetDir consumes
    /// and zeroes them, so the input must be set again before every update.
    /// </summary>
    Vector2 mGamepadDir;
    /// <summary>
    /// Deadzone-filtered stick direction from the last UpdateTargetDir. It is zero when the stick
    /// is inside the deadzone.
    /// </summary>
    Vector2 mTargetDir;
    /// <summary>
    /// Keeps the last direction above epsilon, so targeting and GetPlayerInputDirection still have
    /// a direction after the stick is released.
    /// </summary>
    Vector2 mLastNonZeroTargetDir;
    float mTargetDirMag;

    StringBuilder mStringBuilder;
    /// <summary>
    /// Unit currently given this player's prompt and outline, or FSimID.Invalid when there is none.
    /// </summary>
    FSimID mHintUnitID;

    /// <summary>
    /// Pooled entries rebuilt on every targeting pass and sorted from highest to lowest priority.
    /// </summary>
    List<PossibleTarget> mPossibleTargets;
    /// <summary>
    /// Unit IDs that CanBePossibleTarget rejects until stick movement in Update or a switch to
    /// keyboard mode clears the list.
    /// </summary>
    List<int> mIgnoredTargets;

    protected List<FPoint2> mTileCollisionList;

    public readonly KeyCode[] cAllKeyboardShortcuts;
    public readonly int[] cAllGamepadShortcuts;

    public List<KeyCode> ActiveKeyboardShortcuts { get; protected set; }
    public List<int> ActiveGamepadShortcuts { get; protected set; }

    /// <summary>
    /// Proto unit seen as controlled on the last update. Update restarts the recall timer and the
    /// recorded tile whenever this changes.
    /// </summary>
    FProtoUnit mCurrentControlProtoUnit;
    /// <summary>
    /// Seconds the current proto unit has been controlled, compared against
    /// cAutoStoreRecallCharacterTime.
    /// </summary>
    float mCurrentControlProtoUnitTime;
    /// <summary>
    /// Tile recorded when the proto unit changed or when a tile move last triggered a recall store.
    /// </summary>
    FPoint2 mCurrentControlUnitTilePosition;

    /// <summary>
    /// Starts with no hint unit and no possible targets. Melee attacks get one extra unit of reach
    /// when hinting attackable units.
    /// </summary>
    public FWorldPlayerController(FPlayer player, Rewired.Player rewiredPlayer)
    {
        Player = player;
        RewiredPlayer = rewiredPlayer;
        cBonusMeleeAttackTargetRange = 1.0f;
        mStringBuilder = new StringBuilder();
        mHintUnitID = FSimID.Invalid;
        mPossibleTargets = new List<PossibleTarget>();
        mIgnoredTargets = new List<int>();
        EquippedSpells = new List<EquippedSpellInfo>();
    }

    /// <summary>
    /// Scoring record for one candidate: dist is the distance from the control unit, dot is the dot
    /// product of the input direction with the direction to the unit, and pri is the sort key.
    /// </summary>
    public class PossibleTarget
    {
        /// <summary>
        /// A single static pool shared by every controller, so entries from all players are
        /// recycled through it.
        /// </summary>
        protected static FObjectPool<PossibleTarget> mPool = new FObjectPool<PossibleTarget>(null, null);

        public static PossibleTarget Get()
        {
            return mPool.Get();
        }

        public static void Release(PossibleTarget pt)
        {
            mPool.Release(pt);
        }

        /// <summary>
        /// Returns this instance to the pool. The caller must not use it afterwards, because the
        /// pool can hand it out again.
        /// </summary>
        public void Release()
        {
            Release(this);
        }

        public FSimID unitID;
        public Vector3 pos;
        public float dist;
        public float dot;
        public float pri;
    }

    /// <summary>
    /// Links an equipped spell to its slot index, gear ID, and the action ID and key that activate
    /// it. SyncPromptAndOutline uses the action ID to pick prompt glyphs.
    /// </summary>
    public class EquippedSpellInfo
    {
        public int Index { get; protected set; }
        public int ActivateActionID { get; protected set; }
        public int GearID { get; protected set; }
        public KeyCode ActivateKeyCode { get; protected set; }
        public FSpell Spell { get; protected set; }

        public EquippedSpellInfo(int _index, int _activateActionID, int _gearID, KeyCode _activateKeyCode, FSpell _spell)
        {
            Index = _index;
            ActivateActionID = _activateActionID;
            GearID = _gearID;
            ActivateKeyCode = _activateKeyCode;
            Spell = _spell;
        }
    };

    public List<EquippedSpellInfo> EquippedSpells { get; protected set; }

    /// <summary>
    /// True only when the proto unit's name is in this player's HUD recall list. It is false when
    /// the proto unit, its name, the HUD or the player is missing.
    /// </summary>
    public bool IsRecallCharacter(FProtoUnit pu)
    {
        if (pu == null)
            return false;

        if (String.IsNullOrEmpty(pu.Name))
            return false;

        if (FApp.HUD == null)
            return false;

        if (Player == null)
            return false;

        List<string> recallCharcaters = FApp.HUD.GetRecallCharacters(Player.ID) as List<string>;
        return recallCharcaters.Contains(pu.Name);
    }

    /// <summary>
    /// Scans the recall list from the end, so the most recently stored name that is not empty and
    /// not in excludeList wins; returns null when none qualifies. Example: for the list A, B, C
    /// with C excluded, the loop checks C, skips it, and returns B.
    /// </summary>
    public string GetFirstAvailableRecallCharacter(List<string> excludeList)
    {
        if (Player == null)
            return null;

        if (FApp.HUD == null)
            return null;

        List<string> recallCharcaters = FApp.HUD.GetRecallCharacters(Player.ID) as List<string>;
        for (int i = recallCharcaters.Count - 1; i >= 0; i--)
        {
            if (!String.IsNullOrEmpty(recallCharcaters[i]) && !excludeList.Contains(recallCharcaters[i]))
                return recallCharcaters[i];
        }

        return null;
    }

    /// <summary>
    /// Keeps the HUD recall list ordered by most recent use. An existing name is moved to the end
    /// and written back with SetRecallCharacters; a new name is appended. Example: storing A into
    /// A, B, C gives B, C, A, so GetFirstAvailableRecallCharacter would return A first.
    /// </summary>
    public bool StoreRecallCharacter(string recallCharacter)
    {
        if (String.IsNullOrEmpty(recallCharacter))
            return false;

        if (FApp.HUD == null)
            return false;

        List<string> recallCharcaters = FApp.HUD.GetRecallCharacters(Player.ID) as List<string>;

        if (FApp.HUD.GetRecallCharacters(Player.ID).Contains(recallCharacter))
        {
            // Move it to the end
            recallCharcaters.Remove(recallCharacter);
            recallCharcaters.Add(recallCharacter);
            FApp.HUD.SetRecallCharacters(Player.ID, recallCharcaters);
        }
        else
        {
            // A new name is appended straight to the list the HUD returns, without a
            // SetRecallCharacters call.
            FApp.HUD.GetRecallCharacters(Player.ID).Add(recallCharacter);
        }

        return true;
    }

    /// <summary>
    /// Stores the unit under its proto unit name; a null unit stores nothing and returns false.
    /// </summary>
    public bool StoreRecallCharacter(FUnit cu)
    {
        if (cu == null)
            return false;

        return StoreRecallCharacter(cu.ProtoUnitName);
    }

    /// <summary>
    /// Matches events by reference to this controller's Rewired player, so events with no player
    /// never match.
    /// </summary>
    public bool IsEventForThisController(FGamepadEvent e)
    {
        if (e == null)
            return false;

        if (e.RewiredPlayer == null)
            return false;

        if (e.RewiredPlayer != this.RewiredPlayer)
            return false;

        return true;
    }

    /// <summary>
    /// Linear search by reference over EquippedSpells; returns null for a null or unequipped spell.
    /// </summary>
    public EquippedSpellInfo GetEquippedSpellInfo(FSpell spell)
    {
        if (spell == null)
            return null;

        for (int i = 0; i < EquippedSpells.Count; i++)
        {
            EquippedSpellInfo ess = EquippedSpells[i];
            if (ess.Spell == spell)
                return ess;
        }

        return null;
    }

    /// <summary>
    /// Looks the hint unit up by ID on every call instead of holding a unit reference, and returns
    /// null when there is no world.
    /// </summary>
    public FUnit GetHintUnit()
    {
        FWorld world = FApp.World;
        if (world != null)
            return world.GetUnit(mHintUnitID);

        return null;
    }

    /// <summary>
    /// A unit qualifies only if it is not ignored, exists in the world, is not dying and is alive
    /// and well.
    /// </summary>
    bool CanBePossibleTarget(int unitID)
    {
        if (mIgnoredTargets.Contains(unitID))
            return false;

        FWorld world = FApp.World;
        if (world == null)
            return false;

        FUnit unit = world.GetUnit(unitID);
        if (unit == null)
            return false;

        if (unit.IsDying)
            return false;

        if (!unit.IsAliveAndWell)
            return false;

        return true;
    }

    /// <summary>
    /// Hides this player's prompt and outline on the old hint unit before dropping its ID, so no
    /// hint visuals stay on a unit that is no longer hinted.
    /// </summary>
    public void ClearHintUnit()
    {
        FUnit currentHintUnit = GetHintUnit();
        if (currentHintUnit != null)
        {
            currentHintUnit.SetPromptNodeVisible(Player, false);
            currentHintUnit.TurnOffOutline(Player);
        }
        mHintUnitID = FSimID.Invalid;
    }

    /// <summary>
    /// Switching to a different ID first clears the old unit's visuals. If the new unit fails
    /// CanBePossibleTarget, the hint stays cleared and no sync happens. Passing the current ID only
    /// re-syncs the prompt and outline.
    /// </summary>
    void SetHintUnit(FSimID newHintUnitID)
    {
        if (FApp.World == null)
            return;

        if (newHintUnitID != mHintUnitID)
        {
            ClearHintUnit();

            if (!CanBePossibleTarget(newHintUnitID.ID))
                return;

            mHintUnitID = newHintUnitID;
        }

        SyncPromptAndOutline();
    }

    /// <summary>
    /// Gives the hint unit the prompt glyph of the action that would fire the control unit's best
    /// spell on it. It does nothing when there is no hint unit, no valid control unit or no usable
    /// spell, so old visuals are left as they were.
    /// </summary>
    protected void SyncPromptAndOutline()
    {
        if (FApp.World == null)
            return;

        FUnit hintUnit = GetHintUnit();
        if (hintUnit == null)
            return;

        FWorld world = FApp.World;
        FUnit cu;
        if (!ValidateControlUnit(world, out cu))
            return;

        FUnit gearToUse;
        FSpell spellToUse;
        cu.FindBestGearAndSpell(null, hintUnit, false, false, out gearToUse, out spellToUse);

        if (spellToUse == null)
            return;

        FUnit cuTarget = cu.GetCurrentTargetUnit();
        // Reference comparison. A hint unit that is already the control unit's target gets the
        // secondary glyph for the same action.
        bool unitIsCurrentTarget = (cuTarget != null && cuTarget == hintUnit);

        EquippedSpellInfo essi = GetEquippedSpellInfo(spellToUse);

        Sprite promptSprite = null;
        if (unitIsCurrentTarget)
        {
            if (essi != null)
                promptSprite = FInputManager.Instance.GetSecondaryPromptSpriteGlyph(essi.ActivateActionID, RewiredPlayer);
            else
                promptSprite = FInputManager.Instance.GetSecondaryPromptSpriteGlyph(cInteractActionID, RewiredPlayer);
        }
        else
        {
            if (essi != null)
                promptSprite = FInputManager.Instance.GetPromptSpriteGlyph(essi.ActivateActionID, RewiredPlayer);
            else
                promptSprite = FInputManager.Instance.GetPromptSpriteGlyph(cInteractActionID, RewiredPlayer);
        }

        // Either the spell or the unit's proto unit can hide the prompt. When it is hidden, the
        // outline is not turned on here either.
        bool showPrompt = (!spellToUse.HidePrompt && !hintUnit.ProtoUnit.HidePrompt);

        if (showPrompt && promptSprite != null)
        {
            hintUnit.SetPromptNodeVisible(Player, true);
            hintUnit.SetPromptSprite(Player.ID, promptSprite);

        }
        else
        {
            hintUnit.SetPromptNodeVisible(Player, false);
        }

        if (showPrompt)
        {
            hintUnit.TurnOnOutline(Player);
        }
    }

    /// <summary>
    /// Leaving gamepad mode drops the ignore list and the hint unit, and returns every
    /// possible-target entry to the pool before clearing the list. Entering gamepad mode changes
    /// nothing here.
    /// </summary>
    void OnInputModeChanged(bool gamepad)
    {
        if (!gamepad)
        {
            mIgnoredTargets.Clear();
            ClearHintUnit();

            for (int i = 0; i < mPossibleTargets.Count; i++)
            {
                mPossibleTargets[i].Release();
            }
            mPossibleTargets.Clear();
        }
    }

    /// <summary>
    /// Re-syncs so the hint unit's glyph matches the new prompt art.
    /// </summary>
    void OnPromptArtChanged()
    {
        SyncPromptAndOutline();
    }

    /// <summary>
    /// Builds a debug text snapshot of the control unit, the stick direction, the hint unit and the
    /// possible targets. The hint unit's row is framed with asterisks, and entries whose unit no
    /// longer exists are left out.
    /// </summary>
    public string Dump()
    {
        // Resets the shared builder so each call starts empty without allocating a new one.
        mStringBuilder.Length = 0;

        mStringBuilder.AppendLine(String.Format("PLAYER CONTROLLER {0} MODE\n", RewiredPlayer.id));

        FWorld world = FApp.World;
        if (world == null)
        {
            mStringBuilder.AppendLine("NULL WORLD");
            return mStringBuilder.ToString();
        }

        FUnit cu;
        // The return value is ignored. If the control unit exists but is not alive and well, cu
        // still holds it and its position is printed.
        ValidateControlUnit(world, out cu);
        if (cu != null)
        {
           mStringBuilder.AppendFormat("CU: Position: {0}\n", cu.SimPosition);
        }
        else
        {
            mStringBuilder.AppendFormat("CU is not valid.");
        }

        mStringBuilder.AppendFormat("TargetDir: {0}, TargetDirMag:{1}\n", mTargetDir, mTargetDirMag);
        mStringBuilder.AppendFormat("FInputManager GamepadMode: {0}\n", FInputManager.GamepadMode);

        FUnit hintUnit = GetHintUnit();
        if (hintUnit == null)
        {
            mStringBuilder.AppendLine("HintUnit: NULL");
        }
        else
        {
            mStringBuilder.AppendFormat("HintUnit: Name:{0}, Pos:{1}\n", hintUnit.LogName, hintUnit.SimPosition);
        }


        int numPossibleUnits = mPossibleTargets.Count;
        mStringBuilder.AppendFormat("\nNumPossibleUnits: {0}\n\n", numPossibleUnits);
        for (int i = 0; i < numPossibleUnits; i++)
        {
            PossibleTarget pt = mPossibleTargets[i];

            FUnit unit = world.GetUnit(mPossibleTargets[i].unitID);

            if (unit != null)
            {
                if (pt.unitID == mHintUnitID)
                {
                    mStringBuilder.AppendFormat("*****Unit #{0}: Name:{1}, Pos:{2}, Dist:{3}, Dot:{4}, Pri:{5}*****\n", i + 1, unit.LogName, pt.pos, pt.dist, pt.dot, pt.pri);
                }
                else
                {
                    mStringBuilder.AppendFormat("     Unit #{0}: Name:{1}, Pos:{2}, Dist:{3}, Dot:{4}, Pri:{5}\n", i + 1, unit.LogName, pt.pos, pt.dist, pt.dot, pt.pri);
                }
            }
        }

        return mStringBuilder.ToString();
    }

    public void SetHorizVal(float val)
    {
        mGamepadDir.x = val;
    }

    public void SetVertVal(float val)
    {
        mGamepadDir.y = val;
    }

    /// <summary>
    /// Filters the accumulated stick through the radial deadzone into direction and magnitude, and
    /// records the direction as the last non-zero one when it is above epsilon. It then zeroes the
    /// accumulator, so a stick held still must keep reporting its value every frame.
    /// </summary>
    public void UpdateTargetDir()
    {
        mTargetDir = FInputManager.RadialDeadzoneFilter(mGamepadDir, FInputManager.cDefaultGamepadMoveDeadzone, out mTargetDirMag);
        if (mTargetDir.sqrMagnitude > FUtil.Epsilon)
        {
            mLastNonZeroTargetDir = mTargetDir;
        }

        mGamepadDir = Vector2.zero; // Clear the accumulating value
    }

    /// <summary>
    /// Consumes the stick input, clears the hint unit once it stops qualifying, and removes
    /// possible targets whose units no longer qualify. Entries whose unit cannot be found are
    /// skipped, not removed.
    /// </summary>
    protected void UpdateForDeadUnits(FWorld world, FUnit controlUnit)
    {
        if (world == null)
            return;

        if (controlUnit == null)
            return;

        UpdateTargetDir();

        // If the hintUnit is no longer valid, null it out.
        if (!CanBePossibleTarget(mHintUnitID.ID))
        {
            ClearHintUnit();
        }

        // Remove any possible target that is no longer valid
        for (int i = mPossibleTargets.Count - 1; i >= 0; i--)
        {
            FUnit unit = world.GetUnit(mPossibleTargets[i].unitID);
            if (unit == null)
                continue;

            if (!CanBePossibleTarget(unit.ID))
            {
                mPossibleTargets.RemoveAt(i);
            }
        }
    }

    public void SetHorizScrollVal(float val)
    {
        mScrollDir.x = val;
    }

    public void SetVertScrollVal(float val)
    {
        mScrollDir.y = val;
    }

    /// <summary>
    /// Filters on read and leaves the raw scroll value unchanged.
    /// </summary>
    public Vector2 GetScrollDir()
    {
        Vector2 filtered = FInputManager.RadialDeadzoneFilter(mScrollDir, FInputManager.cDefaultGamepadMoveDeadzone);
        return filtered;
    }
           
    /// <summary>
    /// Checks the raw accumulator, so it reports movement only between the Set calls and the next
    /// UpdateTargetDir.
    /// </summary>
    public bool HasGamePadMovement()
    {
        if (mGamepadDir.sqrMagnitude > FUtil.Epsilon)
            return true;

        return false;
    }

    /// <summary>
    /// Succeeds only with a world, a control player and a control unit that is alive and well. On
    /// the last failure, controlUnit still holds the unit that was not well rather than null.
    /// </summary>
    public bool ValidateControlUnit(FWorld world, out FUnit controlUnit)
    {
        controlUnit = null;

        if (world == null)
            return false;

        // If this player controller is not is control of anything, then early out.
        if (Player == null || !Player.IsControlPlayer)
            return false;

        controlUnit = Player.ControlUnit;
        if (controlUnit == null || !controlUnit.IsAliveAndWell)
            return false;

        return true;
    }

    /// <summary>
    /// (update) Called each visual update. Super low level stuff. We like to try to keep this small and fast as it can be called many times per frame.
    /// </summary>
    public void Update(float deltaTime)
    {
        FWorld world = FApp.World;
        FUnit controlUnit;
        if (!ValidateControlUnit(world, out controlUnit))
            return;

        // Runs before steering so the target direction is fresh and stale hints are gone.
        UpdateForDeadUnits(world, controlUnit);

        // A new proto unit restarts the recall timer and records the current tile instead of
        // storing anything.
        if (this.mCurrentControlProtoUnit != controlUnit.ProtoUnit)
        {
            mCurrentControlProtoUnit = controlUnit.ProtoUnit;
            mCurrentControlProtoUnitTime = 0.0f;
            mCurrentControlUnitTilePosition = controlUnit.TilePosition;

        }
        else
        {
            mCurrentControlProtoUnitTime += deltaTime;

            // After 3 seconds under the same proto unit it is stored once; later frames skip it
            // because IsRecallCharacter then returns true.
            if ((mCurrentControlProtoUnitTime >= cAutoStoreRecallCharacterTime))
            {
                if (!IsRecallCharacter(controlUnit.ProtoUnit))
                {
                    StoreRecallCharacter(controlUnit);
                }
            }
        }

        // A tile change also stores the proto unit. The recorded tile only advances when a store
        // happens, so once the proto unit is stored, later moves leave it unchanged.
        if ((mCurrentControlUnitTilePosition != controlUnit.TilePosition))
        {
            if (!IsRecallCharacter(controlUnit.ProtoUnit))
            {
                StoreRecallCharacter(controlUnit);

                mCurrentControlUnitTilePosition = controlUnit.TilePosition;
            }
        }

        // In keyboard mode the controller does no steering and no target generation.
        if (!FInputManager.GamepadMode)
            return;

        controlUnit.GetMoveAction(true, false);
        FUnitAction controlAction = controlUnit.GetFirstControlAction();

        // Having a first control action counts as halted. That action's target unit, if any,
        // decides whether the stick steers.
        bool cuHalted = controlAction != null;
        FUnit targetUnit = cuHalted ? controlAction.GetTargetUnit() : null;
        bool cuHasTarget = targetUnit != null;
        bool hasControllerMovement = !FUtil.Approximately(mTargetDir, Vector2.zero);

        //Turn off steering when using attacks, because steering off will override
        //the play of the sounds for the attack.
        //The attack complete will restart steering when the attack finishes.
        if (controlUnit.IsDoingBeam == true)
        {
            hasControllerMovement = false;
        }

        // Any stick movement clears the ignored targets.
        if (hasControllerMovement)
        {
            mIgnoredTargets.Clear();

            Vector2 intendedDir = mTargetDir.normalized;
            Vector3 worldDir = FWorld.ConvertGamepadDirToWorldDir(intendedDir);

            bool userTargetDirToTarget = true;

            // If it looks like we are moving towards the intended target, then don't steer.
            if (cuHalted && cuHasTarget)
            {
                // A positive dot means the stick points less than 90 degrees away from the current
                // target. In that case no steering move is issued, so the unit is not pulled off
                // its target.
                if (Vector3.Dot((targetUnit.SimPosition - controlUnit.SimPosition).normalized, worldDir) > 0f)
                {
                    userTargetDirToTarget = false;
                }
            }

            if (userTargetDirToTarget)
            {
                FMoveParameters moveParams = new FMoveParameters();
                moveParams.Steering = true;
                controlUnit.DoSteeringMove(-1, intendedDir, worldDir, moveParams);
            }

        }
        else
        {
            // Runs when the stick is idle or a beam is active.
            controlUnit.StopSteeringMove();
        }

        // Possible targets are regenerated on every gamepad update with no input name.
        GeneratePossibleTargets(controlUnit, controlUnit.SimPosition, cMaxTargetSearchDist, null);
    }

    /// <summary>
    /// Picks the first entry in the sorted list whose unit is not blocked from the control unit's
    /// position. It falls back to Invalid when every entry is blocked or the list is empty.
    /// </summary>
    void DoAutoHintUnitSelection(FWorld world, FUnit controlUnit)
    {
        if (world == null || controlUnit == null)
            return;

        FSimID newHintUnitID = FSimID.Invalid;

        for (int i = 0; i < mPossibleTargets.Count; i++)
        {
            FUnit possibleUnit = world.GetUnit(mPossibleTargets[i].unitID);
            if (possibleUnit == null)
                continue;

            bool targetBlocked = FTileHelper.IsUnitBlocked(world, controlUnit.SimPosition, possibleUnit);
            if (!targetBlocked)
            {
                newHintUnitID = mPossibleTargets[i].unitID;
                break;
            }
        }

        // A changed choice, or a current hint that no longer qualifies, clears the old visuals
        // before SetHintUnit applies the new hint.
        if (mHintUnitID != newHintUnitID)
        {
            ClearHintUnit();
        }
        else
        {
            // If the current hint unity object is about to end its life stewardship, then clear it out and pick a new one.
            if (!CanBePossibleTarget(mHintUnitID.ID))
            {
                ClearHintUnit();
            }
        }

        SetHintUnit(newHintUnitID);
    }

    public void GeneratePossibleTargets(FUnit commandUnit, string inputName)
    {
        if (commandUnit == null)
            return;

        GeneratePossibleTargets(commandUnit, commandUnit.SimPosition, cMaxTargetSearchDist, inputName);
    }

    /// <summary>
    /// Gathers units of any alliance within the radius that pass
    /// GeneratePossibleTargetsValidateUnit into a pooled list, scores them, then releases the list.
    /// A null unit or a radius of zero or less leaves the existing targets and hint untouched.
    /// </summary>
    public void GeneratePossibleTargets(FUnit commandUnit, Vector3 centerPosition, float radius, string inputName)
    {
        if (commandUnit == null)
            return;

        if (radius <= 0.0f)
            return;

        List<FUnit> unitsInRadius = FListPool<FUnit>.Get();

        commandUnit.World.GetUnitsByWorldPosition(false, commandUnit.Player, FPlayer.Alliances.Any, centerPosition, radius, GeneratePossibleTargetsValidateUnit, null, unitsInRadius);
        GeneratePossibleTargetsAutoMode(commandUnit, centerPosition, inputName, unitsInRadius);

        FListPool<FUnit>.Release(unitsInRadius);
    }

    /// <summary>
    /// Rejects units that are not alive and well, any player's control unit, unselectable units and
    /// units without the searchable tag.
    /// </summary>
    public bool GeneratePossibleTargetsValidateUnit(FUnit unit)
    {
        if (unit == null || !unit.IsAliveAndWell)
            return false;

        if (unit.IsAPlayerControlUnit())
            return false;

       if (unit.Selectable == false || !unit.IsTag(FSimTagManager.SearchableTagID))
            return false;

        return true;
    }

    /// <summary>
    /// Picks the best gear and spell for the unit, then tests its distance against that spell's
    /// range band. Units past maximum range can still pass through a facing-based bonus range. All
    /// outputs are zeroed first, so callers get defined values on every return path.
    /// </summary>
    bool IsTargetUnitWithinRange(
        string inputName,
        FUnit controlUnit,
        FUnit unit,
        out FUnit gearToUse, out FSpell spellToUse,
        out float distance, out float minRangeForTarget, out float maxRangeForTarget)
    {
        gearToUse = null;
        spellToUse = null;
        distance = 0.0f;
        minRangeForTarget = 0.0f;
        maxRangeForTarget = 0.0f;

        if (controlUnit == null)
            return false;

        if (unit == null)
            return false;

        if (controlUnit == unit)
            return false;

        controlUnit.FindBestGearAndSpell(inputName, unit, false, false, out gearToUse, out spellToUse);

        if (gearToUse == null || spellToUse == null)
            return false;

        float spellMinRange = 0;
        float spellMaxRange = 0;

        if (spellToUse != null)
        {
            spellMinRange = spellToUse.MinimumRange;
            spellMaxRange = spellToUse.MaximumRange;
        }

        float aaMaxRange = spellMaxRange;

        // Example: a spell with maximum range 0.5 on an attackable unit gives 1.5, so a unit at
        // distance 1.2 passes.
        if (spellMaxRange < 1.0f)
        {
            if (controlUnit.CanAttack(unit) == true)
            {
                aaMaxRange += cBonusMeleeAttackTargetRange;
            }
        }

        minRangeForTarget = spellMinRange;
        maxRangeForTarget = aaMaxRange;

        distance = controlUnit.GetDistanceToUnit(unit, false);

        // Is this target inside of the min spell range?
        if (distance < spellMinRange)
            return false;

        // Is this target outside the max range?
        if (distance > aaMaxRange)
        {
            bool considerHintingBonusRange = true;

            Vector3 controlUnitToTargetDir = (unit.SimPosition - controlUnit.SimPosition).normalized;
            // A positive value means the unit lies less than 90 degrees from the control unit's
            // facing.
            float dotFacing = Vector3.Dot(controlUnitToTargetDir, controlUnit.Forward.normalized);

            // Only apply the bonus range when the target is in front of the control unit.
            if (dotFacing > 0f)
            {
                // Intent is to use the vector projection of the unit's facing direction with the controlUnitToTarget vector as 
                // a mask to apply the bonus angle to. The extra angle is only applied in 0 to 90 degrees so that the player
                // can't attack things behind them.
                Vector3 projUnitFacingOntoControlUnitToTargetDir = Vector3.Project(controlUnit.Forward, controlUnitToTargetDir);

                // 2) Rotate the controlUnit's forward vector in the XZ plane by 45 degrees to use as a mask.
                float maskFactor = Mathf.Abs(Vector3.Dot(controlUnit.Forward, new Vector3(-0.707f, 0f, 0.707f)));

                // Link together the projUnitFacingOntoControlUnitToTargetDir magnitude to the bonus range so that there's a
                // sharp change in the cutoff area when facing the target directly but more muted change when facing away.
                float effectiveBonusRange = maxRangeForTarget + FMeta.GameVariables.VerticalScreenSpaceHintingBonusRange * projUnitFacingOntoControlUnitToTargetDir.magnitude * maskFactor;
                // Example: with maximum range 2, facing the unit directly along +Z with
                // unit-length Forward and a bonus variable of 4, the effective range is about 2 +
                // 4 × 0.707 ≈ 4.83.
                if (distance <= effectiveBonusRange)
                {
                    considerHintingBonusRange = false;
                }
            }

            // Is this target even outside our vertical bonus range?
            if (considerHintingBonusRange)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Rebuilds mPossibleTargets from the candidates. It filters them by screen, rooting, dummy
    /// ownership, range, angle and line of sight, scores the rest, sorts by priority, and then
    /// picks the hint unit. A null control unit or world leaves the list empty and the hint
    /// unchanged.
    /// </summary>
    void GeneratePossibleTargetsAutoMode(FUnit controlUnit, Vector3 controlUnitPos, string inputName, List<FUnit> possibleTargetUnits)
    {
        for (int i = 0; i < mPossibleTargets.Count; i++)
        {
            mPossibleTargets[i].Release();
        }
        mPossibleTargets.Clear();


        if (controlUnit == null)
            return;

        FWorld world = controlUnit.World;
        if (world == null)
            return;


        // Scores against the last stick direction, falling back to the unit's facing when the
        // stick has never left the deadzone.
        Vector2 controlUnitDir = mLastNonZeroTargetDir;
        if (controlUnitDir.sqrMagnitude < FUtil.Epsilon)
        {
            controlUnitDir = controlUnit.GetDirFromFacing();
        }

        controlUnitDir.Normalize();
        Vector3 worldDir = FWorld.ConvertGamepadDirToWorldDir(controlUnitDir);

        List<FUnit> ignoredCollisionUnits = new List<FUnit>();

        for (int j = 0; j < possibleTargetUnits.Count; j++)
        {
            FUnit unit = possibleTargetUnits[j];
            if (unit == null)
                continue;

            // Attack dummies skip the on-screen test but count only when they are this player's
            // own dummy.
            if (!unit.IsTag(FSimTagManager.AttackDummyTagID))
            {
                if (!world.IsUnitOnScreen(unit))
                    continue;
            }

            // The unit rooting the control unit is never a candidate.
            if (controlUnit.RootedByUnitID == unit.ID)
                continue;

            if (unit.IsTag(FSimTagManager.AttackDummyTagID))
            {
                if (controlUnit.Player.AttackDummy != unit)
                {
                    continue;
                }
            }

            FUnit gearToUse;
            FSpell spellToUse;
            float distance;
            float minRangeForTarget;
            float maxRangeForTarget;

            if (!IsTargetUnitWithinRange(inputName, controlUnit, unit, out gearToUse, out spellToUse, out distance, out minRangeForTarget, out maxRangeForTarget))
                continue;

            Vector3 controlUnitToTargetDir = (unit.SimPosition - controlUnitPos).normalized;

            // Get the angle between the world input
            float angle = Vector3.Angle(worldDir, controlUnitToTargetDir);

            if (!unit.IsTag(FSimTagManager.AttackDummyTagID))
            {
                // Is the target too far away. For far away targets, the target needs to be in a smaller cone
                // for it to be considered a valid target to help filter out intersects where the terrain blocks the line of site.
                if (maxRangeForTarget > 1.0f && !spellToUse.HintLikeMelee)
                {
                    if (angle > 60.0f)
                        continue;

                    // Ignore targets that that have blocking terrain between the control unit
                    // and the target.
                    ignoredCollisionUnits.Clear();
                    for (int i = 0; i < world.PotentialControlPlayers.Count; i++)
                    {
                        if (world.PotentialControlPlayers[i].ControlUnit != null)
                        {
                            ignoredCollisionUnits.Add(world.PotentialControlPlayers[i].ControlUnit);
                        }
                    }
                    ignoredCollisionUnits.Add(unit);

                    FTile col;
                    int collisionIntersectIndex;
                    if (controlUnit.World.CheckForCollision(controlUnit.SimPosition, unit.SimPosition, 0.1f, 0.1f, true, true, ignoredCollisionUnits, out col, out collisionIntersectIndex))
                        continue;
                }
                else
                {
                    // For melee targets force the target to be more in the chosen vector for sticky targetting.
                    // Do not apply this rule if the melee target is actually the current hint unit or actual attack target to
                    // ensure that constant movement still allowed intended target.
                    if (distance > 1.0f && angle > 105.0f && unit.ID != mHintUnitID.ID)
                    {
                        continue;
                    }
                }
            }


            // Create the possible target.
            PossibleTarget pt = PossibleTarget.Get();
            pt.unitID = unit.SimID;
            mPossibleTargets.Add(pt);

            // Weight them with distance from the controlUnit.
            pt.dist = distance;
            pt.pos = unit.SimPosition;
            pt.dot = Vector3.Dot(worldDir, controlUnitToTargetDir);


            // The facing term maps angle 0 to 1 and 180 to 0 and adds HintBonus before the
            // exponent. The proximity term maps distance 0 to 1 and 20 or more to 0. Example:
            // angle 90, distance 10, HintBonus 0, exponents and multipliers of 1 give 0.5 + 0.5 =
            // 1.
            float priorityTargetFacingBonus = Mathf.Pow(Mathf.InverseLerp(180f, 0f, angle) + unit.HintBonus, FMeta.GameVariables.TargetFacingPriorityBonusExponent) * FMeta.GameVariables.TargetFacingPriorityBonusMultiplier;           
            float priorityProximityBonus = Mathf.Pow(Mathf.Clamp01(Mathf.InverseLerp(20f, 0f, distance)), FMeta.GameVariables.TargetProximityPriorityBonusExponent) * FMeta.GameVariables.TargetProximityPriorityBonusMultiplier;                       
            pt.pri = priorityTargetFacingBonus + priorityProximityBonus;


            // Mobs get a special bonus
            if (unit.IsTag(FSimTagManager.MobTagID))
            {
                // The fixed bonuses far outweigh the facing and proximity score, so category
                // decides the order first. A mob that is the current melee hint gets 100000 more
                // to stay sticky; other mobs targeting the control unit get 2000.
                pt.pri += 10000.0f;
                
                if (maxRangeForTarget < 1 && unit.ID == mHintUnitID.ID)
                {
                    pt.pri += 100000.0f;
                } else
                {
                    FUnit currentCombatTarget = unit.CurrentTargetUnit;
                    if (currentCombatTarget == controlUnit)
                    {
                        pt.pri += 2000;
                    }
                }                           
            }
            else if (unit.IsTag(FSimTagManager.PickupTagID) && !unit.IsTag(FSimTagManager.AutoPickupTagID))
            {
                // Loot gets a a similar special bonus.
                pt.pri += 1000.0f;
                if (!FLootHelper.CanPickup(controlUnit, unit, false))
                {
                    // Loot the control unit cannot pick up drops below every other scored
                    // candidate except attack dummies.
                    pt.pri = -9999999.0f;
                }
            }
            else if (unit.IsTag(FSimTagManager.AttackDummyTagID))
            {
                // The attack dummy is only valid when explicitly selected
                pt.pri = float.MinValue;
            }
        }

        // Sort them by desired priority
        mPossibleTargets.Sort((a, b) =>
        {
            if (a.pri > b.pri)
            {
                return -1;
            }

            if (b.pri > a.pri)
            {
                return 1;
            }

            return 0;
        });

        // Select a hint unit.
        DoAutoHintUnitSelection(FApp.World, controlUnit);
    }

    /// <summary>
    /// Gamepad only. Id 0 plays a full-strength 0.085-second pulse on motor 1, and id 1 plays a
    /// 0.4-strength 0.2-second pulse on motor 0. Other ids do nothing.
    /// </summary>
    public void HackRumbleTest(int id = 0)
    {
        if (!FInputManager.GamepadMode)
            return;

        if (RewiredPlayer == null)
            return;

        if (id == 0)
        {
            RewiredPlayer.SetVibration(1, 1.0f, 0.085f, false);
        }
        if (id == 1)
        {
            RewiredPlayer.SetVibration(0, 0.4f, 0.2f, false);
        }
    }

    /// <summary>
    /// Gamepad only; stops every motor on this player's device.
    /// </summary>
    public void StopRumble()
    {
        if (!FInputManager.GamepadMode)
            return;

        if (RewiredPlayer == null)
            return;

        RewiredPlayer.StopVibration();
    }

    /// <summary>
    /// The unit stays ignored until stick movement or keyboard mode clears the list. Adding the
    /// same unit twice stores its ID twice.
    /// </summary>
    public void AddIgnoreTarget(FUnit unit)
    {
        if (unit == null)
            return;

        mIgnoredTargets.Add(unit.ID);
    }

    /// <summary>
    /// Returns the last non-zero stick direction, normalized and converted to world space. It
    /// returns false with a zero vector when the stick has never left the deadzone.
    /// </summary>
    public bool GetPlayerInputDirection(out Vector3 direction)
    {
        if (this.mLastNonZeroTargetDir.sqrMagnitude < FUtil.Epsilon)
        {
            direction = Vector3.zero;
            return false;
        }

        Vector2 playerDir = this.mLastNonZeroTargetDir;
        playerDir.Normalize();
        direction = FWorld.ConvertGamepadDirToWorldDir(playerDir);
        return true;
    }
}
