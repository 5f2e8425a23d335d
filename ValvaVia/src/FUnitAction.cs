/*
 * Base behaviour for a unit's actions: each instance belongs to one FUnit, takes its ID from that
 * unit and may carry a command ID. Update is the per-tick entry point: it skips work while the
 * world is paused (except for idle actions), runs the subclass's OnUpdate, then calls
 * ActionFinished whenever IsComplete holds. Movement goes through UpdateSteering, which scales a
 * direction into a step and hands it to UpdateSteeringMovement for passability checks and sliding
 * along obstructions. HandleTag routes animation tags to overridable handlers, and SaveInternal
 * and LoadInternal persist the shared fields in a fixed order that subclasses extend.
 */
using System;
using System.Diagnostics;
using ValvaVia;
using UnityEngine;
using Debug = UnityEngine.Debug;

#pragma warning disable 1591

[SaveVersion(1)]
public class FUnitAction : ISaveRef
{
    /// <summary>
    /// Taken from the unit's running counter in the constructor and reset to -1 by Init; also used
    /// as the owner key when playing animations and setting animation speed.
    /// </summary>
    public int            ID          { get; protected set; }
    public FUnit          Unit        { get; protected set; }
    /// <summary>
    /// Starts true from Init; FUnitActionAlert clears it on its first OnUpdate to run one-time
    /// setup, and it is saved so a loaded action does not repeat that setup.
    /// </summary>
    public bool           IsFirstUpdate { get; protected set; }
    public bool           IsQueuedForRemoval { get; protected set; }
    public int            CommandID { get; protected set; }

    /// <summary>
    /// Init sets CommandID to -1, so only actions built with a non-negative command ID count as
    /// commands.
    /// </summary>
    public bool           IsCommand       { get { return this.CommandID >= 0; } }

    public bool RequiresUnitControl { get { return this.GetRequiresUnitControl(); } }
    public bool IsInterruptible { get { return this.GetIsInterruptible(); } }
    public bool IsLeash { get { return this.GetIsLeash(); } }

    public FUnitActionParams ActionParams { get; protected set; }


    /// <summary>
    /// With the base IsSuccess and IsFail both returning true, an action that overrides neither is
    /// complete on its first unpaused Update; a subclass must override them to stay active for
    /// longer.
    /// </summary>
    public virtual bool IsComplete  { get { return this.IsSuccess || this.IsFail; } }
    public virtual bool IsSuccess   { get { return true; } }
    public virtual bool IsFail      { get { return true; } }


    public virtual FUnitActionMove GetChildMoveAction()
    {
        return null;
    }

    /// <summary>
    /// Leaves every property at its type default without calling Init; the two-argument constructor
    /// is the one that assigns an ID.
    /// </summary>
    public FUnitAction() {}
    public FUnitAction(FUnit unit, int commandID)
    {
        // Init runs first so ID, CommandID and the flags start from known values before the
        // unit-specific ones overwrite them; unit must not be null because its ID counter is read
        // next.
        this.Init();
        this.Unit = unit;
        this.ID = this.Unit.GetNextActionID();
        this.CommandID = commandID;
    }


    public void Init()
    {
        this.ID = -1;
        this.Unit = null;
        this.CommandID = -1;
        this.IsFirstUpdate = true;
        this.IsQueuedForRemoval = false;
    }


    public virtual void OnAddedToUnit(FUnit unit)
    {

    }

    public virtual void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "ID=" + this.ID);
    }

    /// <summary>
    /// Conditional on the symbol FALSE, so calls to Log, including building the message string, are
    /// dropped from builds that do not define it.
    /// </summary>
    [Conditional("FALSE")]
    public virtual void Log(string text)
    {
        this.Unit.Log("UA:: (ID=" + this.ID + ", Type=" + this.GetType() + "):  " + text);
    }

    public virtual FUnit GetTargetUnit()
    {
        return null;
    }

    public virtual void RemoveTargetUnit() {}

    public virtual bool GetRequiresUnitControl()
    {
        return true;
    }

    public virtual bool GetIsInterruptible()
    {
        return true;
    }

    public virtual bool GetIsLeash()
    {
        return false;
    }

    public virtual void Update(float deltaTime)
    {
        // Idle actions keep updating during PAUSED and LOGIC_PAUSED, and so does every action when
        // there is no world; all others return without calling OnUpdate.
        if (!(this is FUnitActionIdle) && !(FApp.World == null)) {
            if (FApp.World.State == FWorld.GameState.PAUSED || FApp.World.State == FWorld.GameState.LOGIC_PAUSED) {
                return;
            }
        }

        this.OnUpdate(deltaTime);
        // Checked after OnUpdate in the same call, so ActionFinished runs on every Update in which
        // the action reports complete, not only the first.
        if (this.IsComplete) {
            this.ActionFinished();
        }
    }

    public virtual void OnUpdate(float deltaTime)
    {
    }
    
    /// <summary>
    /// Returns false only when the requested step is effectively zero; otherwise true, even when
    /// the unit could not move at all. It first tries the full step, then, if blocked and the step
    /// leaves the current quadrant, tries one or two axis-aligned slides picked by how closely they
    /// match the step.
    /// </summary>
    protected virtual bool UpdateSteeringMovement(Vector3 deltaMove, Predicate<FUnit> ignoreUnitPredicate)
    {
        if (FUtil.Approximately(deltaMove, Vector3.zero)) {
            return false;
        }
        float deltaMagnitude = deltaMove.magnitude;
        Vector3 oldPos = this.Unit.SimPosition;
        Vector3 newPos = oldPos + deltaMove;
        FUnit targetUnit = this.GetTargetUnit(); // why target unit? this lets us correctly travel to the target even if the target is on an obstructed tile
        FPoint2 newTile = FWorld.SimToTile(newPos);
        FPoint2 newQuadrant = FWorld.GetTileQuadrant(newPos);
        bool passable = this.Unit.World.CheckTileQuadrantPassability(newPos, this.Unit, targetUnit, ignoreUnitPredicate);
        FPoint2 currTile = FWorld.SimToTile(this.Unit.SimPosition);
        FPoint2 currQuadrant = FWorld.GetTileQuadrant(this.Unit.SimPosition);
        // A step that stays within the current tile and quadrant is judged only on terrain, so
        // unit occupancy cannot pin a unit inside the quadrant it already stands in.
        if (!passable && newTile == currTile && newQuadrant == currQuadrant) {
            passable = this.Unit.World.CheckTileTerrainPassability(newTile);
            // handle terrain-only obstructions
        }

        // Applies after the terrain fallback above, so a step that cuts past a diagonal
        // obstruction is refused even when the destination itself is passable.
        if (FTileHelper.IsCrossingTouchingDiagonalObstruction(currTile, newTile, this.Unit, targetUnit, ignoreUnitPredicate)) {
            passable = false;
        }

        if (passable) {
            this.Unit.SetSimPosition(newPos, true);
        } else {
            // Only a change of quadrant after this conversion produces a slide; when both map to
            // the same quadrant the blocked unit does not move this call.
            FPoint2 newQuadrant2 = FWorld.ToQuadrantSpaceForDirectionCalculations(newTile, newQuadrant);
            FPoint2 currQuadrant2 = FWorld.ToQuadrantSpaceForDirectionCalculations(currTile, currQuadrant);

            if (newQuadrant2 != currQuadrant2) {
                Vector3 newDeltaMove1 = Vector3.zero;
                Vector3 newDeltaMove2 = Vector3.zero;
                bool doubleStep = false;
                // The candidates are unit axis vectors along the boundary being crossed: opposite
                // directions for a straight crossing, two perpendicular ones for a diagonal, where
                // doubleStep allows trying the second if the first fails.
                if (newQuadrant2.x == currQuadrant2.x) {
                    // vertical step (z axis - quadrants southwest/southeast)
                    newDeltaMove1 = new Vector3(-1, 0, 0);
                    newDeltaMove2 = new Vector3(1, 0, 0);
                } else if (newQuadrant2.z == currQuadrant2.z) {
                    // horizontal step (x axis - quadrants northeast/southeast)
                    newDeltaMove1 = new Vector3(0, 0, -1);
                    newDeltaMove2 = new Vector3(0, 0, 1);
                } else if (newQuadrant2.x > currQuadrant2.x && newQuadrant2.z > currQuadrant2.z) {
                    // diagonal step (ne)
                    newDeltaMove1 = new Vector3(1, 0, 0);
                    newDeltaMove2 = new Vector3(0, 0, 1);
                    doubleStep = true;
                } else if (newQuadrant2.x < currQuadrant2.x && newQuadrant2.z < currQuadrant2.z) {
                    // diagonal step (sw)
                    newDeltaMove1 = new Vector3(-1, 0, 0);
                    newDeltaMove2 = new Vector3(0, 0, -1);
                    doubleStep = true;
                } else if (newQuadrant2.x < currQuadrant2.x && newQuadrant2.z > currQuadrant2.z) {
                    // diagonal step (nw)
                    newDeltaMove1 =  new Vector3(-1, 0, 0);
                    newDeltaMove2 = new Vector3(0, 0, 1);
                    doubleStep = true;

                } else if (newQuadrant2.x > currQuadrant2.x && newQuadrant2.z < currQuadrant2.z) {
                    // diagonal step (se)
                    newDeltaMove1 = new Vector3(1, 0, 0);
                    newDeltaMove2 = new Vector3(0, 0, -1);
                    doubleStep = true;
                }

                Vector3 alt1;
                Vector3 alt2;
                // With alternate steering each candidate keeps only the step's component along its
                // axis; otherwise it gets the step's full length. Example: deltaMove (0.3, 0, 0.4)
                // with candidate (1, 0, 0) gives (0.3, 0, 0) projected, or (0.5, 0, 0) at full
                // length.
                if (this.CanUseAltSteering(oldPos, newPos)) {
                    alt1 = Vector3.Project(deltaMove, newDeltaMove1);
                    alt2 = Vector3.Project(deltaMove, newDeltaMove2);
                } else {
                    alt1 = newDeltaMove1 * deltaMagnitude;
                    alt2 = newDeltaMove2 * deltaMagnitude;
                }

                // The dot products rank the candidates by alignment with the step; for (0.3, 0,
                // 0.4) against (-1, 0, 0) and (1, 0, 0) they are -0.3 and 0.3, so the +x slide is
                // tried. Equal values match neither branch and leave the unit where it is.
                float angle1 = Vector3.Dot(deltaMove, newDeltaMove1);
                float angle2 = Vector3.Dot(deltaMove, newDeltaMove2);

                if (angle1 > angle2) {
                    Vector3 alt1Pos = oldPos + alt1;
                    bool passableAlt1 = this.Unit.World.CheckTileQuadrantPassability(alt1Pos, this.Unit, targetUnit, ignoreUnitPredicate);
                    if (passableAlt1) {
                        FPoint2 alt1Tile = FWorld.SimToTile(alt1Pos);
                        if (FTileHelper.IsCrossingTouchingDiagonalObstruction(currTile, alt1Tile, this.Unit, targetUnit, ignoreUnitPredicate)) {
                            passableAlt1 = false;
                        } else {
                            this.Unit.SetSimPosition(alt1Pos, true);
                        }
                    }

                    // Only diagonal crossings get a fallback: the other candidate is tried from
                    // the original position with the same passability and diagonal-obstruction
                    // checks.
                    if (doubleStep && passableAlt1 == false) {
                        alt1Pos = oldPos + alt2;
                        passableAlt1 = this.Unit.World.CheckTileQuadrantPassability(alt1Pos, this.Unit, targetUnit, ignoreUnitPredicate);
                        if (passableAlt1) {
                            FPoint2 alt2Tile = FWorld.SimToTile(alt1Pos);
                            if (FTileHelper.IsCrossingTouchingDiagonalObstruction(currTile, alt2Tile, this.Unit, targetUnit, ignoreUnitPredicate)) {
                                passableAlt1 = false;
                            } else {
                                this.Unit.SetSimPosition(alt1Pos, true);
                            }
                        }
                    }
                } else if (angle2 > angle1) {
                    Vector3 alt2Pos = oldPos + alt2;
                    bool passableAlt1 = this.Unit.World.CheckTileQuadrantPassability(alt2Pos, this.Unit, targetUnit, ignoreUnitPredicate);
                    if (passableAlt1) {
                        FPoint2 alt2Tile = FWorld.SimToTile(alt2Pos);
                        if (FTileHelper.IsCrossingTouchingDiagonalObstruction(currTile, alt2Tile, this.Unit, targetUnit, ignoreUnitPredicate)) {
                            passableAlt1 = false;
                        } else {
                            this.Unit.SetSimPosition(alt2Pos, true);
                        }
                    }

                    // Mirror of the branch above with the two candidates swapped.
                    if (doubleStep && passableAlt1 == false) {
                        alt2Pos = oldPos + alt1;
                        passableAlt1 = this.Unit.World.CheckTileQuadrantPassability(alt2Pos, this.Unit, targetUnit, ignoreUnitPredicate);
                        if (passableAlt1) {
                            FPoint2 alt2Tile = FWorld.SimToTile(alt2Pos);
                            if (FTileHelper.IsCrossingTouchingDiagonalObstruction(currTile, alt2Tile, this.Unit, targetUnit, ignoreUnitPredicate)) {
                                passableAlt1 = false;
                            } else {
                                this.Unit.SetSimPosition(alt2Pos, true);
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Alternate steering is off when the game variables are absent or disable it, and also when
    /// the destination tile or its neighbour one tile along the step's dominant axis holds an open
    /// door.
    /// </summary>
    protected bool CanUseAltSteering(Vector3 oldPos, Vector3 newPos)
    {
        if (FMeta.GameVariables == null || !FMeta.GameVariables.AltSteeringAlongObstructions) {
            return false;
        }

        FPoint2 newTile = FWorld.SimToTile(newPos);

        FTile newFTile = this.Unit.World?.GetTile(newTile);

        if (this.TileHasOpenDoor(newFTile)) {
            return false;
        }

        FPoint2 delta = FPoint2.zero;
        Vector3 move = newPos - oldPos;
        // The dominant axis picks the neighbour, and a tie between |x| and |z| goes to z. Example:
        // move (0.2, 0, -0.5) gives delta (0, -1), the tile one lower in z.
        if (Mathf.Abs(move.x) > Mathf.Abs(move.z)) {
            if (newPos.x < oldPos.x) {
                delta.x = -1;
            } else {
                delta.x = 1;
            }
        } else {
            if (newPos.z < oldPos.z) {
                delta.z = -1;
            } else {
                delta.z = 1;
            }
        }

        FTile deltaTile = this.Unit.World?.GetTile(newTile + delta);

        // Compared by reference so the same tile is not checked twice; when World is null both
        // lookups are null and the check is skipped.
        if (newFTile != deltaTile) {
            if (this.TileHasOpenDoor(deltaTile)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An open door is any non-null unit on the tile tagged as a door whose BlocksProjectiles is
    /// false; a null tile or unit list counts as no door.
    /// </summary>
    protected bool TileHasOpenDoor(FTile tile)
    {
        if (tile == null) {
            return false;
        }

        if (tile.Units == null) {
            return false;
        }

        foreach (FUnit unit in tile.Units) {
            if (unit != null) {
                if (unit.IsTag(FSimTagManager.DoorTagID)) {
                    if (unit.BlocksProjectiles == false) {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Always returns true and ignores whether the movement step moved the unit; facing, animation
    /// and animation speed are updated regardless.
    /// </summary>
    protected virtual bool UpdateSteering(float deltaTime, Vector2 direction, Vector3 directionWorld, string animation, float movementSpeed)
    {
        // think of direction as -y, y is y for above direction, x is x for direction facing
        Vector3 deltaMove = directionWorld * deltaTime * movementSpeed;
        
        // The step is directionWorld scaled by time and speed, e.g. (1, 0, 0) over 0.1 s at speed
        // 5 is a 0.5 step.
        this.UpdateSteeringMovement(deltaMove, null);

        // set direction then start updating animation, this way you play the run backwards and forwards like a real player
        if (FUtil.Approximately(direction, Vector2.zero) == false) {
            // Facing changes only when the 2D direction is non-zero, so a stationary unit keeps
            // its last facing; the new facing comes from the world direction with the old one
            // passed in.
            FAnim2DEntry.AnimFacing oldFacing = this.Unit.Facing;
            FAnim2DEntry.AnimFacing newFacing = FUnit.GetFacingFromDir(directionWorld, oldFacing);

            this.Unit.SetFacing(newFacing);
        }

        // Started only when not already playing, so calling this every update does not restart the
        // animation.
        if (string.IsNullOrEmpty(animation) == false && this.Unit.IsPlayingAnim(animation) == false) {
            this.Unit.PlayAnim(animation, this.ID, true);
        }

        // Playback rate is relative to walk speed: moving at 2.5 with a walk speed of 5 plays the
        // animation at 0.5.
        float speed = movementSpeed / this.Unit.GetWalkSpeed(); 
        this.Unit.SetAnimationSpeed(this.ID, speed);

        return true;
    }

    public virtual void OnDamageTaken(bool doDamageAnim, string reactAnimation)
    {
    }

    public virtual void OnDodge()
    {
        
    }

    public virtual void OnMaximumHitpointsChange(float oldHitpoints, float newHitpoints)
    {
    }

    public virtual void OnHitpointsChange(float oldHitpoints, float newHitpoints)
    {
    }

    public virtual void OnGearChange()
    {
    }

 	public virtual void QueueForRemoval()
    {
        // The flag is set before ActionFinished runs, so overrides of ActionFinished already see
        // IsQueuedForRemoval as true.
        this.IsQueuedForRemoval = true;
        this.ActionFinished();
    }

    /// <summary>
    /// Returns the handler's result, or false for tag types not listed; each case casts with as, so
    /// a tag whose object type does not match its TagType reaches its handler as null. Spawn and
    /// the three detach cases always return true.
    /// </summary>
    public virtual bool HandleTag(FAnimTag tag)
    {
        switch (tag.TagType) {
            case AnimTagTypes.Sound:            return this.PlaySoundTag(tag as FAnimTagSound);
            case AnimTagTypes.ImpactEffect:         return this.HandleImpactEffectTag(tag as FAnimTagImpactEffect);
            case AnimTagTypes.Spawn:
                FAnimTagSpawn spawnTag = tag as FAnimTagSpawn;                
                if (spawnTag != null) this.Unit.ProcessSpawnTag(spawnTag, this.Unit);
                return true;

            case AnimTagTypes.DetachSkinnedAttachment:      this.Unit.ProcessDetachSkinnedAttachmentTag(tag as FAnimTagDetachSkinnedAttachment); return true;
            case AnimTagTypes.DetachSkinnedAttachmentsByTag:this.Unit.ProcessDetachSkinnedAttachmentsByTagTag(tag as FAnimTagDetachSkinnedAttachmentsByTag); return true;
            case AnimTagTypes.DetachSkinnedAttachments:     this.Unit.ProcessDetachSkinnedAttachmentsTag(tag as FAnimTagDetachSkinnedAttachments); return true;

            case AnimTagTypes.Attack:               return this.HandleAttackTag(tag as FAnimTagAttack);
            case AnimTagTypes.PowerStartEffect:     return this.HandlePowerStartEffectTag(tag as FAnimTagPowerStartEffect);
            case AnimTagTypes.PowerEndEffect:       return this.HandlePowerEndEffectTag(tag as FAnimTagPowerEndEffect);
            case AnimTagTypes.StartSlide:           return this.HandleStartSlideTag(tag as FAnimTagStartSlide);
            case AnimTagTypes.ModifyDamageResistance: return this.HandleModifyDamageResistanceTag(tag as FAnimTagModifyDamageResistance);
            case AnimTagTypes.SetBone:              return this.HandleSetBoneTag(tag as FAnimTagSetBone);
            case AnimTagTypes.BreakBreakables:      return this.HandleBreakBreakablesTag(tag as FAnimTagBreakBreakables);
            case AnimTagTypes.InterruptOverride:    return this.HandleInterruptOverrideTag(tag as FAnimTagInterruptOverride);
            case AnimTagTypes.KnockAwayUnits:       return this.HandleKnockAwayUnitsTag(tag as FAnimTagKnockAwayUnits);
        }
        return false;
    }

    public virtual bool HandleLoopTag()
    {
        return false;
    }

    public virtual bool HandleEndTag()
    {
        return false;
    }

    /// <summary>
    /// Hook run after PlaySoundTag has started audio; its result becomes PlaySoundTag's result.
    /// </summary>
    public virtual bool HandleSoundTagPlayed(FAnimTagSound tag, FAudioHelper audio)
    {
        return true;
    }

    public virtual bool HandleAttackTag(FAnimTagAttack tag)
    {
        return false;
    }

    public virtual bool HandleImpactEffectTag(FAnimTagImpactEffect tag)
    {
        if (tag != null) {
            this.Unit.ProcessImpactEffectTag(tag, this.Unit, this.GetTargetUnit());
        }
        return true;
    }

    public virtual bool HandlePowerStartEffectTag(FAnimTagPowerStartEffect tag)
    {
        return false;
    }

    public virtual bool HandlePowerEndEffectTag(FAnimTagPowerEndEffect tag)
    {
        return false;
    }

    public virtual bool HandleStartSlideTag(FAnimTagStartSlide tag)
    {
        return false;
    }

    public virtual bool HandleModifyDamageResistanceTag(FAnimTagModifyDamageResistance tag)
    {
        return false;
    }

    public virtual bool HandleSetBoneTag(FAnimTagSetBone tag)
    {
        return Unit != null && Unit.ProcessSetBoneTag(tag);
    }

    public virtual bool HandleBreakBreakablesTag(FAnimTagBreakBreakables tag)
    {
        return this.Unit.ProcessBreakBreakablesTag(tag);
    }

    public virtual bool HandleInterruptOverrideTag(FAnimTagInterruptOverride tag)
    {
        return false;
    }

    public virtual bool HandleKnockAwayUnitsTag(FAnimTagKnockAwayUnits tag)
    {
        return this.Unit.ProcessKnockAwayUnitsTag(tag);
    }

    /// <summary>
    /// Returns false for an invalid name or missing unit; with a GameObject the sound set is played
    /// at that object, otherwise at the unit's visual position.
    /// </summary>
    public bool PlaySoundSet(string soundSetName)
    {
        if (!FCoreUtil.Valid(soundSetName) || this.Unit == null) {
            return false;
        }

        if (this.Unit.GO != null) {
            FApp.SoundManager.PlaySoundSetAtGameObject(soundSetName, this.Unit.GO);
        } else {
            FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, this.Unit.VisPosition);
        }
        return true;
    }

    public bool PlaySoundTag(FAnimTagSound tag)
    {
        FAudioHelper audio = null;

        // A null tag counts as handled and returns true without playing anything.
        if (tag == null) {
            return true;
        }

        // The voice-over set replaces the normal one only when voice-over is enabled in player
        // data and the tag names one.
        string soundSetName = FApp.PlayerData.EnableVO && !string.IsNullOrEmpty(tag.SoundSetNameVO)
                            ? tag.SoundSetNameVO
                            : tag.SoundSetName;
        
        if (string.IsNullOrEmpty(soundSetName) == false) {
            // HasPlayed is set as soon as a sound set name exists, before the validity and
            // playback checks below, so a one-shot tag that fails to play is still treated as
            // played next time.
            if (tag.Oneshot == true && tag.HasPlayed == true) {
                return false;
            }

            tag.HasPlayed = true;
        }

        if (!FCoreUtil.Valid(soundSetName) || this.Unit == null) {
            return false;
        }

        // Unlike PlaySoundSet, both branches play at a fixed point: the GameObject's current
        // transform position or the unit's visual position.
        if (this.Unit.GO != null) {
            audio = FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, this.Unit.GO.transform.position);
        } else {
            audio = FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, this.Unit.VisPosition);
        }

        if (audio == null) {
            return false;
        }

        return this.HandleSoundTagPlayed(tag, audio);
    }

    public virtual void NotifyEvent(FSimID sourceID, string eventString)
    {
    }

    public virtual void ActionFinished()
    {
    }

    public virtual bool Retarget(FUnit newTarget)
    {
        return false;
    }

    public override string ToString()
    {
        return "Action ";
    }

    //--------------------------------------------------    
    public static bool IsTargetInRange(FUnit unit, FUnit targetUnit, float range, float minRange)
    {
        if (unit == null || targetUnit == null) {
            return false;
        }

        float distance = unit.GetDistanceToUnit(targetUnit); // no add size because that should be accounted for when determining range and min range
        // Bounds are inclusive: float.Epsilon is the smallest positive float, so adding it changes
        // values only near zero. Example: range 5 and minRange 1 accept distances 1 through 5 and
        // reject 0.5 or 5.1.
        if (distance > range + float.Epsilon) {
            return false;
        }

        if (distance + float.Epsilon < minRange) {
            return false;
        }

        return true;
    }

    // returns True if target can be attacked and is valid otherwise returns False
    public static bool BasicAttackableTargetValidation(FUnit unit) {
        if (unit == null || !unit.IsAliveAndWell) {
            return false;
        }

        if (!unit.Selectable) {
            return false;
        }

        // does a check for the character being a target for the player
        if (!unit.IsTag(FSimTagManager.AttackableTagID)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Field order here must match LoadInternal exactly; subclasses such as FUnitActionAlert call
    /// the base first and append their own fields after. The unit is written as a save reference
    /// rather than inline.
    /// </summary>
    public virtual void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(this.ID);
        FSaveRef.WriteRef(writer, this.Unit);
        writer.Write(this.IsFirstUpdate);
        writer.Write(this.IsQueuedForRemoval);
        writer.Write(this.CommandID);
    }

    public virtual void LoadInternal(FSavegameReader reader)
    {
        this.ID = reader.ReadInt();
        this.Unit = FSaveRef.ReadRef<FUnit>(reader);
        this.IsFirstUpdate = reader.ReadBool();
        this.IsQueuedForRemoval = reader.ReadBool();
        this.CommandID = reader.ReadInt();
    }
}

#pragma warning restore 1591
