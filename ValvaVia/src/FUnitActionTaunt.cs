/*
 * Makes a unit perform a taunt. On its first update it plays a taunt animation, shows a random
 * quip and pulls nearby enemies onto itself with a debuff, then reports success when the animation
 * reaches a loop or end tag. State moves from None to Taunt to Success. OnUpdate only starts the
 * taunt, and the animation tag handlers finish it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionTaunt : FUnitAction
{
    [SaveEnum]
	public enum States
	{
		None,
		Taunt,
		Success,
		Fail	
	}

    protected States mState;
    protected float mTimer;
    protected FSpell mSpell;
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

    public FUnitActionTaunt() {}

    public FUnitActionTaunt( FUnit unit, int commandID, FSpell spell ) :
        base( unit, commandID )
    {
        mSpell = spell;
    }

	public override void Dump(string indention, string indent, Action< string > log)
	{
		log(indention + "Taunt: " +
            "ID=" + ID + 
            ", State=" + mState + 
            ", Timer=" + mTimer);
	}

    public override bool GetRequiresUnitControl()
    {
        return true;
    }

    public override bool GetIsInterruptible()
    {
        return false;
    }

    protected void SetState( States newState )
	{
        // Entering Taunt is where all the side effects happen; any other state only records the
        // new value.
        if (newState == States.Taunt)
        {
            string tauntAnim = "Taunt";
            // Units without a Taunt clip fall back to Idle, so an animation is still started for
            // the action.
            if (!Unit.HasAnimation(tauntAnim))
            {
                tauntAnim = "Idle";
            }
            Unit.PlayAnim( tauntAnim, ID, false, null, true );


            // The quip is skipped when no world page exists. The key is MikeTaunt.Quip followed by
            // a random index from RangeIntExclusive(0, 10).
            if (FApp.PageWorld != null)
            {
                int mikeQuipNumber = FRandom.Generic.RangeIntExclusive(0, 10);
                FApp.PageWorld.ShowQuip(Unit, "", "MikeTaunt.Quip" + mikeQuipNumber);
            }

            PullMobs();
        }

        mState = newState;
    }

    public override void OnUpdate( float deltaTime )
	{
        if (IsQueuedForRemoval)
        {
            return;
        }
        // Only the first update does work. Completion comes from HandleLoopTag or HandleEndTag,
        // not from OnUpdate.
        if ( IsFirstUpdate ) 
		{
			IsFirstUpdate = false;
            SetState(States.Taunt);
        }
	}

    public bool TauntTargetValidation(FUnit unit)
    {
        if (unit == null || !unit.IsAliveAndWell || !unit.Selectable)
        {
            return false;
        }

        if (!unit.IsTag(FSimTagManager.AttackableTagID) || unit.IsTag(FSimTagManager.AttackDummyTagID))
            return false;

        // Enemies that tiles block from the taunter's position are not pulled.
        if (FTileHelper.IsUnitBlocked(Unit.World, Unit.SimPosition, unit))
            return false;

        return true;
    }

    protected void PullMobs()
    {
        const float kTauntPullRadius = 8f;
        List<FUnit> results = new List<FUnit>();
        // Collects enemies of this unit's player within 8 world units that pass
        // TauntTargetValidation.
        Unit.World.GetUnitsByWorldPosition(false, Unit.Player, FPlayer.Alliances.Enemy, Unit.SimPosition, kTauntPullRadius, TauntTargetValidation, null, results);
        for (int i = 0; i < results.Count; ++i)
        {
            FUnit opponent = results[i];
            // The buff names carry the taunter's level. For example, TauntLevel 2 applies
            // TauntDebuff2 to each enemy and TauntBuff2 to the taunter.
            opponent.ApplyBuff(Unit, "TauntDebuff" + Unit.TauntLevel.Value);
            opponent.TauntedBy(Unit);
            
            // Enemies already targeting the taunter are left alone. Others are redirected only if
            // they are idle or DoStop succeeds, and are then ordered to work on the taunter.
            if (opponent.CurrentTargetUnit != Unit)
            {
                if (opponent.GetIsIdle() || opponent.DoStop(false))
                {
                    opponent.DoWork(-1, Unit, null);
                }
            }
        }
        Unit.ApplyBuff(Unit, "TauntBuff" + Unit.TauntLevel.Value);
    }
    
    public override bool HandleLoopTag()
    {
        return HandleAnimationEnd();
    }

    public override bool HandleEndTag()
	{	
        return HandleAnimationEnd();
    }

    /// <summary>
    /// Either tag ends the action as a success; nothing in this class sets Fail.
    /// </summary>
    protected bool HandleAnimationEnd()
    {
        SetState(States.Success);

        return true;
    }

    /// <summary>
    /// Writes the state and then the timer, and LoadInternal must read them in that same order.
    /// </summary>
    public override void SaveInternal( FSavegameWriter writer )
	{
        base.SaveInternal(writer);

		writer.WriteEnum( mState );
        writer.Write(mTimer);
    }
	
	public override void LoadInternal( FSavegameReader reader )
	{
        base.LoadInternal(reader);

        mState = reader.ReadEnum(States.None);
        mTimer = reader.ReadFloat();
	} 
}
