/*
 * Runs one spell as a beam from a unit to a single target, casting it again each time the
 * rate-of-fire timer runs out until a cast count is reached. The first update enters Start, which
 * plays an opening animation and parks the action in AnimPlaying with Beam queued in mNextState.
 * HandleLoopTag applies that queued state when the animation reports a loop or end. Beam and
 * WaitForROF then alternate each update. Done and BeamBreak both play an animation that leads to
 * Success, while Fail only raises OnFail. Enough damage taken (OnHitpointsChange) or losing the
 * target after a hit breaks the beam.
 */
using System;
using System.Collections.Generic;

[SaveVersion(3)]
public class FUnitActionBeam : FUnitAction
{
	[SaveEnum]
	public enum States
	{
		None,
		Start,
		Beam,
		WaitForROF,
		BeamBreak,
		AnimPlaying,
		Done,
		Success,
		Fail
	}

	protected States mState;

	protected FSpell mSpell;

	protected FUnit mTarget;

	/// <summary>
	/// Count of casts landed so far; compared against BeamParams.CastNumber, so with CastNumber 3
	/// the third cast moves the action to Done.
	/// </summary>
	protected int mSpellApplied;

	/// <summary>
	/// State to enter when the current animation loops or ends; None means no transition is
	/// pending.
	/// </summary>
	protected States mNextState;

	protected FBeamHelper mBeamHelper;

	/// <summary>
	/// Running total of hitpoints lost while this action runs, compared against
	/// BeamParams.BreakDamage.
	/// </summary>
	protected float mDamageTaken;

	/// <summary>
	/// Set after the first cast lands; it decides whether losing the target is a BeamBreak (true)
	/// or a Fail (false).
	/// </summary>
	protected bool mBeamApplied;

	public Action OnFail;

	public override bool IsSuccess => mState == States.Success;

	public override bool IsFail => mState == States.Fail;

	public FUnitActionParamsBeam BeamParams
	{
		get
		{
			return (FUnitActionParamsBeam)base.ActionParams;
		}
		protected set
		{
			base.ActionParams = value;
		}
	}

	public FUnitActionBeam()
	{
	}

	public FUnitActionBeam(FUnit unit, FUnit target, int commandID, FSpell spell)
		: base(unit, commandID)
	{
		mSpell = spell;
		mTarget = target;
		BeamParams = FUnitActionParamsManager.GetUnitActionParams<FUnitActionParamsBeam>(spell.ActionParams, spell.ActionType);
	}

	public override bool GetIsInterruptible()
	{
		return BeamParams.IsInterruptible;
	}

	/// <summary>
	/// Only Beam and WaitForROF do work each frame; every other state waits for an animation tag or
	/// an outside call.
	/// </summary>
	public override void OnUpdate(float deltaTime)
	{
		if (IsQueuedForRemoval)
		{
			return;
		}
		if (IsFirstUpdate)
		{
			SetState(States.Start);
			IsFirstUpdate = false;
		}
		switch (mState)
		{
		case States.Beam:
			OnUpdateBeam(deltaTime);
			break;
		case States.WaitForROF:
			OnUpdateWaitForROF(deltaTime);
			break;
		}
	}

	protected void OnUpdateBeam(float deltaTime)
	{
		// For a world-control unit the beam lasts only while the player holds the gamepad button
		// or keeps a tap going; letting go ends it as Done.
		if (Unit.IsAWorldControlUnit())
		{
			if (FInputManager.GamepadMode)
			{
				Rewired.Player rewiredPlayerForHumanPlayerA = FInputManager.RewiredPlayerForHumanPlayerA;
				if (rewiredPlayerForHumanPlayerA != null && !rewiredPlayerForHumanPlayerA.GetButton(8))
				{
					SetState(States.Done);
					return;
				}
			}
			else if (!FApp.PageWorld.TapInProgress)
			{
				SetState(States.Done);
				return;
			}
		}
		mBeamHelper?.OnUpdate(deltaTime);
		if (Unit.ProtoUnit.CanRotateDuringActions)
		{
			Unit.FaceUnit(mTarget);
		}
		// Passes true for stickyRange, so a target already held may drift up to StickyRange beyond
		// the spell's maximum range before the beam drops.
		if (!ValidateBeamTarget(Unit, mTarget, mSpell, BeamParams, true))
		{
			if (mBeamApplied)
			{
				SetState(States.BeamBreak);
			}
			else
			{
				SetState(States.Fail);
			}
			return;
		}
		// A target that fails this check does not count as a cast, yet the step below still moves
		// on to Done or WaitForROF.
		if (mTarget != null && mTarget.IsAliveAndWell)
		{
			if (!Unit.DoSpellOn(mSpell, mTarget))
			{
				SetState(States.Fail);
				return;
			}
			if (mSpellApplied == 0 && BeamParams.OnStart != null && BeamParams.OnStart != null)
			{
				FContext context = FContext.Get();
				context.Source = Unit;
				context.Target = mTarget;
				context.World = Unit.World;
				FSpellTargetData target = FSpellTargetData.Get();
				target.AddTarget(mTarget.SimID, mTarget.World);
				target.SourceID = Unit.SimID;
				BeamParams.OnStart.Apply(context, target);
			}
			mBeamApplied = true;
			mSpellApplied++;
		}
		// Before the cast count is reached the action waits for the rate of fire; a ROF of zero
		// sets no timer, so the next Beam entry goes ahead at once.
		if (mSpellApplied >= BeamParams.CastNumber)
		{
			SetState(States.Done);
		}
		else
		{
			if (mSpell.ROF > 0f)
			{
				Unit.SetROFTimer(mSpell.ROF);
			}
			SetState(States.WaitForROF);
		}
	}

	protected void OnUpdateWaitForROF(float deltaTime)
	{
		if (Unit.ProtoUnit.CanRotateDuringActions)
		{
			Unit.FaceUnit(mTarget);
		}
		if (Unit.ROFTimer <= 0f)
		{
			SetState(States.Beam);
		}
	}

	/// <summary>
	/// Ends the beam early only from the Beam state; during WaitForROF or an animation it returns
	/// false and changes nothing.
	/// </summary>
	public bool EndBeam()
	{
		if (mState == States.Beam)
		{
			SetState(States.Done);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Re-entrant: the state handlers call SetState again, so after SetState(Start) the stored
	/// state is AnimPlaying, not Start. States with no case here are just stored.
	/// </summary>
	protected void SetState(States newState)
	{
		mState = newState;
		switch (newState)
		{
		case States.Start:
			SetStateStart();
			break;
		case States.Beam:
			SetStateBeam();
			break;
		case States.WaitForROF:
			SetStateWaitForROF();
			break;
		case States.Done:
			SetStateDone();
			break;
		case States.BeamBreak:
			SetStateBeamBreak();
			break;
		case States.Fail:
			SetStateFail();
			break;
		}
	}

	protected void SetStateStart()
	{
		string name = "Idle";
		if (Unit.HasAnimation(BeamParams.BeamStartAnim))
		{
			name = BeamParams.BeamStartAnim;
		}
		else if (Unit.HasAnimation("Attack"))
		{
			name = "Attack";
		}
		if (FCoreUtil.Valid(BeamParams.BeamPrefab))
		{
			mBeamHelper = new FBeamHelper(Unit, new List<FUnit> { mTarget }, BeamParams.BeamPrefab, "");
			mBeamHelper?.OnUpdate(0f);
		}
		PlayStateAnim(name, States.Beam);
		Unit.SetInvulnerable(false);
	}

	protected void SetStateBeamBreak()
	{
		string name = "Idle";
		if (Unit.HasAnimation(BeamParams.BeamBreakAnim))
		{
			name = BeamParams.BeamBreakAnim;
		}
		else if (Unit.HasAnimation("Hit"))
		{
			name = "Hit";
		}
		PlayStateAnim(name, States.Success);
		mBeamHelper?.RemoveBeams();
		if (BeamParams.OnBreak != null && mBeamApplied)
		{
			FContext context = FContext.Get();
			context.Source = Unit;
			context.Target = mTarget;
			context.World = Unit.World;
			FSpellTargetData target = FSpellTargetData.Get();
			target.AddTarget(mTarget.SimID, mTarget.World);
			target.SourceID = Unit.SimID;
			BeamParams.OnBreak.Apply(context, target);
		}
	}

	protected void SetStateWaitForROF()
	{
		string text = "Idle";
		if (Unit.HasAnimation(BeamParams.BeamIdleAnim))
		{
			Unit.PlayAnim(BeamParams.BeamCompleteAnim, ID);
		}
		else if (Unit.HasAnimation("Attack"))
		{
			text = "Attack";
		}
		Unit.PlayAnim(text, ID);
	}

	/// <summary>
	/// Arriving while the unit's ROF timer is still running sends the action back to WaitForROF
	/// instead of firing.
	/// </summary>
	protected void SetStateBeam()
	{
		if (Unit.ROFTimer > 0f)
		{
			SetState(States.WaitForROF);
			return;
		}
		string name = "Idle";
		if (Unit.HasAnimation(BeamParams.BeamIdleAnim))
		{
			name = BeamParams.BeamIdleAnim;
		}
		else if (Unit.HasAnimation("Attack"))
		{
			name = "Attack";
		}
		Unit.PlayAnim(name, ID);
	}

	protected void SetStateDone()
	{
		string name = "Idle";
		if (Unit.HasAnimation(BeamParams.BeamCompleteAnim))
		{
			name = BeamParams.BeamCompleteAnim;
		}
		PlayStateAnim(name, States.Success);
		mBeamHelper?.RemoveBeams();
	}

	protected void SetStateFail()
	{
		OnFail?.Invoke();
	}

	protected void PlayStateAnim(string name, States nextState)
	{
		mNextState = nextState;
		Unit.PlayAnim(name, ID);
		SetState(States.AnimPlaying);
	}

    public override void ActionFinished()
    {
        Unit.SetInvulnerable(true);
    }

	/// <summary>
	/// BreakDamage is crossed at most once: with BreakDamage 50, hits of 30 then 25 give 30 &lt; 50
	/// and 55 &gt;= 50, so the second hit breaks the beam and later hits start from 55 and do
	/// nothing.
	/// </summary>
	public override void OnHitpointsChange(float oldHitpoints, float newHitpoints)
	{
		if (newHitpoints < oldHitpoints)
		{
			float previousDamage = mDamageTaken;
			mDamageTaken += oldHitpoints - newHitpoints;
			if (previousDamage < BeamParams.BreakDamage && mDamageTaken >= BeamParams.BreakDamage && !IsSuccess && !IsFail)
			{
				SetState(States.BeamBreak);
			}
		}
	}

	/// <summary>
	/// Picks uniformly at random among enemies within the spell's maximum range that pass
	/// ValidateBeamTarget without sticky range; returns null when there are none.
	/// </summary>
	public static FUnit FindBeamTarget(FUnit source, FSpell spell, FUnitActionParamsBeam parms)
	{
		List<FUnit> list = new List<FUnit>();
		source.World.GetUnitsByWorldPosition(false, source.Player, FPlayer.Alliances.Enemy, source.SimPosition, spell.MaximumRange, (FUnit target) => ValidateBeamTarget(source, target, spell, parms, stickyRange: false), null, list);
		if (list.Count == 0)
		{
			return null;
		}
		return list[FRandom.Generic.RangeIntExclusive(0, list.Count)];
	}

	/// <summary>
	/// A target is valid if attackable, within range (max range 10 and StickyRange 2 give 12 when
	/// sticky), and the line to it is clear. Units matching ObstructIgnoreTags, plus the source and
	/// target, are left out of the line check. On a collision, a tile that stops projectiles fails,
	/// and otherwise the target is valid only if the unit hit exists and does not block
	/// projectiles. The pooled list goes back in the finally block on every return path.
	/// </summary>
	public static bool ValidateBeamTarget(FUnit source, FUnit target, FSpell spell, FUnitActionParamsBeam parms, bool stickyRange)
	{
		if (!BasicAttackableTargetValidation(target))
		{
			return false;
		}
		float num = spell.MaximumRange + (stickyRange ? parms.StickyRange : 0f);
		if (!FUnitAction.IsTargetInRange(source, target, num, spell.MinimumRange))
		{
			return false;
		}
		FTile collisionCoord = null;
		int dstUnitID = -1;
		List<FUnit> list = FListPool<FUnit>.Get();
		parms.ObstructIgnoreTags.ResetCurrentTagIndex();
		source.World.GetUnitsByTags(source.Player, target, parms.ObstructIgnoreTags, null, false, list);
		list.Add(source);
		list.Add(target);
		try
		{
			if (source.World.CheckForCollision(source.SimPosition, target.SimPosition, 0.1f, 0.1f, true, false, list, out collisionCoord, out dstUnitID))
			{
				if (collisionCoord != null && collisionCoord.ProtoTile != null && !collisionCoord.ProtoTile.PassableToProjectiles)
				{
					return false;
				}
				FUnit fUnit = null;
				if (dstUnitID != -1)
				{
					fUnit = source.World.GetUnit(dstUnitID);
				}
				if (fUnit != null && fUnit.ProtoUnit != null && !fUnit.ProtoUnit.BlocksProjectiles)
				{
					return true;
				}
				return false;
			}
			return true;
		}
		finally
		{
			FListPool<FUnit>.Release(list);
		}
	}

	/// <summary>
	/// Used for both loop and end tags; it clears mNextState before SetState, since that call may
	/// queue another state through PlayStateAnim.
	/// </summary>
	public override bool HandleLoopTag()
	{
		if (mNextState != 0)
		{
			States statetransition = mNextState;
			mNextState = States.None;
			SetState(statetransition);
		}
		return true;
	}

	public override bool HandleEndTag()
	{
		return HandleLoopTag();
	}

    /// <summary>
    /// The write order here must match the read order in LoadInternal.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(mState);
        writer.WriteEnum(mNextState);
        writer.Write(mDamageTaken);
        FSaveRef.WriteRef<FUnitActionParamsBeam>(writer, this.BeamParams);
        FSaveRef.WriteRef(writer, mSpell);
        FSaveRef.WriteRef(writer, mTarget);
        writer.Write(mSpellApplied);
        writer.Write(mBeamApplied);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mState = reader.ReadEnum(States.None);
        mNextState = reader.ReadEnum(States.None);
        mDamageTaken = reader.ReadFloat();
        BeamParams = FSaveRef.ReadRef<FUnitActionParamsBeam>(reader);
        // Saves before version 3 hold neither the spell, the target nor the hits so far.
        if (reader.GetVersion(typeof(FUnitActionBeam)) >= 3)
        {
            mSpell = FSaveRef.ReadRef<FSpell>(reader);
            mTarget = FSaveRef.ReadRef<FUnit>(reader);
            mSpellApplied = reader.ReadInt();
            mBeamApplied = reader.ReadBool();
        }
    }
}
