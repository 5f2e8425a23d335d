/*
 * Plays a group-stun animation and, when that animation raises its attack tag, casts the action's
 * spell on every valid nearby enemy that is not blocked from the unit. OnUpdate only starts the
 * animation on the first update. After that, animation tags drive progress: the attack tag
 * triggers StunGroup, and a loop or end tag marks Success. Fail is never set here.
 */
using UnityEngine;
using System.Collections.Generic;

[SaveVersion(0)]
public class FUnitActionGroupStun : FUnitAction
{
    [SaveEnum]
    public enum States
    {
        None,
        Stunning,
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

    protected States mState = States.None;
    protected float mTimer = 0;
    protected FSpell mSpell = null;

    public FUnitActionGroupStun() : base()
    {
    }

    public FUnitActionGroupStun(FUnit unit, int commandID, FSpell spell) : base(unit, commandID)
    {
        mSpell = spell;
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "GroupStun: ID=" + ID + ", State=" + mState);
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
        if (newState == States.Stunning)
        {
            // Falls back to Idle when the unit has no GroupStun animation, and the tags that drive
            // this action then come from Idle.
            string anim = "GroupStun";
            if (!Unit.HasAnimation(anim))
            {
                anim = "Idle";
            }
            Unit.PlayAnim(anim, ID, false, null, true);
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
            SetState(States.Stunning);

        }
    }

    /// <summary>
    /// Filter passed to the world query. A unit must be alive, selectable, stunnable and not an
    /// attack dummy, and if it is in a room, that room's state must differ from the enum's default
    /// value.
    /// </summary>
    public bool StunTargetValidation(FUnit unit)
    {
        if (unit == null || !unit.IsAliveAndWell || !unit.Selectable)
        {
            return false;
        }
        if (!unit.IsTag(FSimTagManager.StunnableTagID) || unit.IsTag(FSimTagManager.AttackDummyTagID))
        {
            return false;
        }
        if (unit.Room != null && unit.Room.State == default(FRoom.RoomStates))
        {
            return false;
        }
        return true;
    }

    protected void StunGroup()
    {
        if (mSpell == null)
        {
            return;
        }
        List<FUnit> units = FListPool<FUnit>.Get();
        try
        {
            // Collects enemies of the unit's player within 8 units that pass StunTargetValidation.
            Unit.World.GetUnitsByWorldPosition(
                false,
                Unit.Player,
                FPlayer.Alliances.Enemy,
                Unit.SimPosition,
                8f,
                StunTargetValidation,
                null,
                units);
            for (int i = 0; i < units.Count; ++i)
            {
                FUnit target = units[i];
                // Each target is also checked for blocking from the unit's position before the
                // spell is cast on it.
                if (!FTileHelper.IsUnitBlocked(Unit.World, Unit.SimPosition, target))
                {
                    Unit.DoSpellOn(mSpell, target);
                }
            }
        }
        finally
        {
            // The pooled list is returned even if a spell call throws.
            FListPool<FUnit>.Release(units);
        }

    }

    /// <summary>
    /// Every attack tag casts again, so an animation with several attack tags stuns several times.
    /// </summary>
    public override bool HandleAttackTag(FAnimTagAttack tag)
    {
        StunGroup();
        return true;
    }

    /// <summary>
    /// Loop and end tags both finish the action with Success.
    /// </summary>
    public override bool HandleLoopTag()
    {
        return HandleAnimationEnd();
    }

    public override bool HandleEndTag()
    {
        return HandleAnimationEnd();
    }

    protected bool HandleAnimationEnd()
    {
        SetState(States.Success);
        return true;
    }

    /// <summary>
    /// mTimer is written after the state, and LoadInternal reads both back in this order.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(mState);
        writer.Write(mTimer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mState = reader.ReadEnum<States>(States.None);
        mTimer = reader.ReadFloat();
    }
}
