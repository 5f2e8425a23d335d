/*
 * Drives a boss whose only self-started behaviour is an automatic charge with its weapon. Init
 * caches the weapon, its first Charge spell and that spell's parameters. Update runs CheckThink
 * when damage has flagged it or when the prototype's forced think timeout elapses. CheckThink
 * waits while input is disabled, while the BillyBossPhase variable is missing, null or equal to 2
 * or 4, while the last charge is still running, or while stunned. It then tries CheckThinkCharge,
 * which checks tag, autocast, cooldown, target, range and the spell's own permission before
 * starting the cooldown and the charge.
 */
using UnityEngine;

[SaveVersion(0)]
public class FUnitAIFlayedBillyBoss : FUnitAI
{
	public enum States
	{
		Normal
	}

	public enum Stage
	{
		Stage1,
		Stage2,
		Stage3
	}

	protected States mState;

	protected FUnit mWeaponGear;
	protected FSpell mChargeSpell;
	protected FUnitActionParamsCharge mChargeParams;

	public States State
	{
		get	{ return mState; }
	}

	protected int mSpecialActionID	= -1;

	public FUnitAIFlayedBillyBoss()
	{
	}

	public override void Init(FUnit unit)
	{
		base.Init(unit);

		mWeaponGear = Unit.EquippedItems.GetFast(FGearSlot.Slots.Weapon);
		// With no weapon equipped the null-conditional chain leaves the spell null, and
		// CheckThinkCharge then returns false at its spell check.
		mChargeSpell = mWeaponGear?.ProtoUnit.Gear.UseSpell.GetFirstSpellByActionType("Charge");
		mChargeParams = FUnitActionParamsManager.GetUnitActionParams<FUnitActionParamsCharge>(mChargeSpell?.ActionParams, mChargeSpell?.ActionType);
	}

	public override void Update(float deltaTime)
	{
		if (mUnit.ProtoUnit == null)
		{
			return;
		}

		if (!mUnit.IsAliveAndWell)
		{
			return;
		}

		// The timer only advances while the unit has a prototype and is alive. A timeout of zero
		// or less disables forced thinks, which leaves damage as the only trigger.
		mForcedThinkTimer += deltaTime;

		if (mNeedThink || (mUnit.ProtoUnit.ForcedThinkTimeout > 0.0f && mForcedThinkTimer >= mUnit.ProtoUnit.ForcedThinkTimeout))
		{
			CheckThink();
			mForcedThinkTimer = 0.0f;
		}
	}

	protected override void CheckThink()
	{
		if (!mUnit.World.IsInputEnabled())
		{
			return;
		}

		// Cleared only after the input check, so a flagged think stays pending until input is
		// enabled again.
		mNeedThink = false;

		if (!FApp.PlayerMeta.GameStateVariables.ContainsKey("BillyBossPhase"))
		{
			return;
		}
		FGameStateVariable billyBossPhaseGSV = FApp.PlayerMeta.GameStateVariables["BillyBossPhase"];
		if (billyBossPhaseGSV == null || billyBossPhaseGSV.Value == 2 || billyBossPhaseGSV.Value == 4)
		{
			return;
		}

		FUnitActionCharge chargeAction = Unit.GetAction(mSpecialActionID) as FUnitActionCharge;
		if (chargeAction != null && !chargeAction.IsComplete)
		{
			return;
		}
		// Reached when the tracked action is gone, is complete, or is not a charge, so the stale
		// ID is dropped.
		mSpecialActionID = -1;

		if (Unit.IsStunned)
		{
			return;
		}

		if (CheckThinkCharge())
		{
			return;
		}
	}

	protected bool CheckThinkCharge()
	{
		if (!mUnit.IsTag(FSimTagManager.AutoChargesTagID))
		{
			return false;
		}

		if (mChargeSpell == null || !mChargeSpell.Autocast || Unit.IsOnCooldown(mWeaponGear, mChargeSpell))
		{
			return false;
		}

		Vector3 hitPoint = Vector3.zero;
		FUnit targetUnit = FUnitActionCharge.FindChargeTarget(Unit, mChargeParams, mChargeSpell.MaximumRange, out hitPoint);
		if (targetUnit == null)
		{
			return false;
		}

		float distance = Unit.GetDistanceToUnit(targetUnit);
		if (!FUnitAction.IsTargetInRange(Unit, targetUnit, mChargeSpell.MaximumRange, mChargeSpell.MinimumRange))
		{
			return false;
		}

		FSpellTargetData spellData = FSpellTargetData.Get();
		spellData.SourceID = Unit.SimID;
		spellData.AddTarget(targetUnit.SimID, World);
		spellData.CameraID = Unit.PlayerID;

		if (mChargeSpell.CanApply(World, FRandom.Generic, spellData) == FSpell.CanApplyStatus.Fail)
		{
			return false;
		}

		// Player control units take a fresh command ID from the world counter; other units use -1.
		int commandID = Unit.IsAPlayerControlUnit() ? World.GetAndIncrementNextCommandID() : -1;

		Unit.StartCooldown(mWeaponGear, mChargeSpell);
		FUnitActionCharge action = new FUnitActionCharge(Unit, commandID, mChargeSpell);
		Unit.AddAction(action);

		mSpecialActionID = action.ID;

		return true;
	}

	public override void DoTakeDamage(int attackerUnitID)
	{
		if (mUnit.GetIsIdle())
		{
			mNeedThink = true;
		}
	}

	public override bool SetState(string newStateName)
	{
		States newState = States.Normal;
		if (!FEnum.TryParse(newStateName, ref newState))
		{
			return false;
		}

		if (mState != newState)
		{
			mUnit.DoStop();
		}

		mState = newState;
		return true;
	}

	public override string GetState()
	{
		return mState.ToString();
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
	}
}
