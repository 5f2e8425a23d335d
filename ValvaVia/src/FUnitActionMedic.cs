/*
 * Runs a unit's medic action. On the first update the unit faces down and plays its Medic
 * animation, or Idle if it has none. The animation's attack tag rolls the MaxMedic loot table with
 * the unit as source and applies the results, and a loop or end tag marks the action as a success.
 * The action needs unit control and cannot be interrupted.
 */
using System;
using System.Collections.Generic;

[SaveVersion(0)]
public class FUnitActionMedic : FUnitAction
{
	[SaveEnum]
	public enum States
	{
		None,
		Medic,
		Success,
		Fail
	}

	protected States mState;

	protected FSpell mSpell;

	public override bool IsSuccess => mState == States.Success;

	public override bool IsFail => mState == States.Fail;

	public override bool IsComplete => IsFail || IsSuccess;

	public FUnitActionMedic()
	{
	}

	public FUnitActionMedic(FUnit unit, int commandID, FSpell spell)
		: base(unit, commandID)
	{
		mSpell = spell;
	}

	public override void Dump(string indention, string indent, Action<string> log)
	{
		log(indention + "Medic: ID=" + ID + ", State=" + mState);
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
		if (newState == States.Medic)
		{
			Unit.SetFacing(FAnim2DEntry.AnimFacing.Down);
			string text = "Medic";
			if (!Unit.HasAnimation(text))
			{
				text = "Idle";
			}
			Unit.PlayAnim(text, ID);
		}
		mState = newState;
	}

	public override void OnUpdate(float deltaTime)
	{
		// While the action is queued for removal it does nothing, and IsFirstUpdate stays set
		// until a tick runs without that flag.
		if (!IsQueuedForRemoval)
		{
			if (IsFirstUpdate)
			{
				IsFirstUpdate = false;
				SetState(States.Medic);
			}
		}
	}

	public override bool HandleAttackTag(FAnimTagAttack tag)
	{
		List<FProtoUnit> lootTableResults = FLootHelper.RollLootTable(Unit.CreateContextAsSource(), "MaxMedic");
		FLootHelper.ApplyLootTableResultsFromUnit(Unit, Unit.World, lootTableResults);
		return true;
	}

	/// <summary>
	/// Loop and end tags both finish the action, so a looping animation ends after its first pass.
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

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		// Only the state is saved; after a load, mSpell is not restored.
		writer.WriteEnum(mState);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		mState = reader.ReadEnum(States.None);
	}
}
