/*
 * Drives the buddy unit that follows the world's solo unit. Update forces Stay mode back to Follow
 * where Stay is not allowed. When the solo unit has reached a new tile during an unfinished follow
 * move, it issues a new follow order, then runs the base update. CheckThink attacks a target found
 * near the solo unit while either of them is in combat, and otherwise follows. Leashing is turned
 * off, and damage taken while idle leads either to a short retreat or to a think request.
 */
using UnityEngine;

[SaveVersion(0)]
public class FUnitAIBuddy : FUnitAI
{
    /// <summary>
    /// Tile of the solo unit when the last follow order succeeded; SaveInternal writes only base
    /// fields, so it is not saved.
    /// </summary>
    protected FPoint2 mLastBuddyFollowTile = FPoint2.invalid;

    public FUnitAIBuddy()
    {
    }

    public override void HandleSwitch()
    {
        // Removes the "ControlUnit" tag from the unit.
        mUnit.RemoveTag("ControlUnit");
    }

    public override void Update(float deltaTime)
    {
        if (!mUnit.IsAliveAndWell)
        {
            return;
        }

        FWorld world = mUnit.World;
        if (world != null && world.BuddyMode == FWorld.BuddyModes.Stay && !world.IsBuddyModeStayAllowed())
        {
            // this happens if we set the buddy mode to Stay but then enter a combat dungeon
            // change the buddy mode back to Follow
            world.SetBuddyMode(FWorld.BuddyModes.Follow);
        }

        // A new order is forced only while an unfinished follow move is the first control action
        // and the solo unit has changed tile since the last order.
        FUnitActionMove moveAction = mUnit.GetFirstControlAction() as FUnitActionMove;
        if (moveAction != null && moveAction.Parameters != null && moveAction.Parameters.Follow && !moveAction.IsComplete && (mUnit.World.SoloUnit != null))
        {
            // we are following, and the solo unit has moved since last check
            if (mLastBuddyFollowTile != mUnit.World.SoloUnit.TilePosition)
            {
                CheckFollowBuddy(true);
            }
        }

        base.Update(deltaTime);
    }

    /// <summary>
    /// Empty override: the buddy never returns to a leash point through CheckLeash.
    /// </summary>
    protected override void CheckLeash()
    {
    }

    protected override void CheckThink()
    {
        mNeedThink = false;

        // Nothing happens while this unit, or the solo unit, is missing or not alive and well.
        if (!mUnit.IsAliveAndWell || (mUnit.World.SoloUnit == null) || !mUnit.World.SoloUnit.IsAliveAndWell)
        {
            return;
        }

        FLoiterZoneEntry loiterZoneEntry = mUnit.World.SoloUnit.GetSharedLoiterZoneEntry(mUnit);
        // A unit on a pressure plate inside a loiter zone it shares with the solo unit stays where
        // it is.
        if (loiterZoneEntry != null && Unit.IsOnAPressurePlate())
        {
            //Don't move if this unit is on a pressure plate and within a loiter zone
            return;
        }

        FUnit attackTarget = null;
        if (mUnit.ProtoUnit.AutoAttacks)
        {
            if ((mUnit.World.SoloUnit.InCombat) || (mUnit.InCombat))
            {
                // Passing the solo unit as the avoid unit makes the buddy prefer targets the solo
                // unit is not already working on.
                attackTarget = FindTargetToAttack(mUnit.World.SoloUnit);
            }
        }

        if (attackTarget != null)
        {
            if (mUnit.CurrentTargetUnit == attackTarget)
            {
                return;
            }

            if (mUnit.CanDoWork("", attackTarget))
            {
                // If stopping or starting the work fails, the buddy falls back to following.
                if (mUnit.DoStop() && (mUnit.DoWork(-1, attackTarget, null) != null))
                {
                    return;
                }
            }
        }

        CheckFollowBuddy();
    }

    /// <summary>
    /// Takes the larger of the proto's follow distance and the shared loiter zone's, plus 1 when
    /// this unit is its player's escort. Example: proto 3, zone 5 and escort give 6.
    /// </summary>
    protected float GetFollowDistance()
    {
        float followDistance = mUnit.ProtoUnit.FollowDistance;
        if (mUnit.World.SoloUnit == null)
        {
            return followDistance;
        }

        FLoiterZoneEntry loiterZoneEntry = mUnit.World.SoloUnit.GetSharedLoiterZoneEntry(mUnit);
        if (loiterZoneEntry != null)
        {
            if (loiterZoneEntry.FollowDistance > followDistance)
            {
                followDistance = loiterZoneEntry.FollowDistance;
            }
        }

        if (Unit.Player != null && Unit.Player.EscortUnit == Unit)
        {
            // add an additional follow distance for escorting monster
            followDistance += 1.0f;
        }

        return followDistance;
    }

    /// <summary>
    /// Gives no order when the solo unit is missing or not alive and well, in Stay mode, or while
    /// input is disabled. Without force, it also gives none while the buddy is within the follow
    /// distance, comparing squared distances in XZ. The tolerance is followDistance - 1, at least
    /// 1. Example: follow distance 4 starts a follow beyond 4 and ends it within 3.
    /// </summary>
    protected bool CheckFollowBuddy(bool force = false)
    {
        FUnit soloUnit = Unit.World.SoloUnit;
        if (soloUnit == null || !soloUnit.IsAliveAndWell)
        {
            return false;
        }

        if (Unit.World.BuddyMode == FWorld.BuddyModes.Stay)
        {
            return false;
        }

        if (!Unit.World.IsInputEnabled())
        {
            return false;
        }

        float followDistance = GetFollowDistance();
        
        if (!force)
        {
            float dist = FUtil.sqrMagnitudeXZ(soloUnit.SimPosition - mUnit.SimPosition);
            float followDistanceSqr = followDistance * followDistance;
            if (dist < followDistanceSqr)
            {
                return false;
            }
        }

        Vector3 targetPos = soloUnit.SimPosition;
        FMoveParameters parameters = new FMoveParameters();
        parameters.Follow = true;
        parameters.CanRun = true;
        parameters.SubtileEndpoint = false;
        float followTolerance = followDistance - 1.0f;
        if (followTolerance < 1.0f)
        {
            followTolerance = 1.0f;
        }

        if (mUnit.DoMove(-1, null, targetPos, followTolerance, parameters) == null)
        {
            return false;
        }

        mLastBuddyFollowTile = soloUnit.TilePosition;
        return true;
    }

    /// <summary>
    /// Ignored during a leash action; health bars are refreshed on every hit that gets this far.
    /// Only an idle buddy reacts.
    /// </summary>
    public override void DoTakeDamage(int attackerUnitID)
    {
        FUnitAction firstControlAction = mUnit.GetFirstControlAction();
        if (firstControlAction != null && firstControlAction.IsLeash)
        {
            return;
        }

        mUnit.World.PageVisWorld.UpdateHealthBars(mUnit.ID);
        if (mUnit.GetIsIdle(true))
        {
            FUnit attackerUnit = mUnit.World.GetUnit(attackerUnitID);
            if (attackerUnit != null && attackerUnit.IsTag(FSimTagManager.BasePoolTagID))
            {
                // ignore this as a pool, so forcing a run away...
                DoRunAwayFromAttacker(1.0f, true);
                return;
            }

            mNeedThink = true;
        }
    }

    /// <summary>
    /// Stay shows a quip. Follow picks its quip by whether a path to the solo unit exists and then
    /// attempts an unforced follow.
    /// </summary>
    public override void OnBuddyModeChange(FWorld.BuddyModes newMode)
    {
        if (newMode == FWorld.BuddyModes.Stay)
        {
            if (FApp.PageWorld != null)
            {
                FApp.PageWorld.ShowQuip(Unit, "", "BuddyModeChange.Stay", true);
            }
        }
        else if (newMode == FWorld.BuddyModes.Follow)
        {
            bool canPathToSoloUnit = false;
            if (Unit.World != null)
            {
                float endPointBlockedAdjustment = 0;
                canPathToSoloUnit = Unit.World.CanPathToUnit(Unit, Unit.World.SoloUnit, 0.0f, out endPointBlockedAdjustment);
            }

            if (FApp.PageWorld != null)
            {
                if (canPathToSoloUnit)
                {
                    FApp.PageWorld.ShowQuip(Unit, "", "BuddyModeChange.Follow", true);
                }
                else
                {
                    FApp.PageWorld.ShowQuip(Unit, "", "BuddyModeChange.Stuck", true);
                }
            }

            CheckFollowBuddy();
        }
    }

    /// <summary>
    /// Adds no fields of its own, so the stream matches the base layout.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
    }
}
