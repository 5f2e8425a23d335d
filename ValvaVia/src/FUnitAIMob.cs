/*
 * Drives hostile mobs. Damage requests a think, and CheckThink picks a target, toggles the search
 * area object, may send the unit to an alarm switch, tries beam and charge specials, and otherwise
 * attacks, patrols or wanders. The state can be normal, no aggro or doing nothing. A taunt steers
 * target finding toward the taunting unit, or toward the world's solo or coop unit once that unit
 * is gone. mSpecialActionID tracks the running beam or charge, so new specials and ordinary
 * attacks wait until it completes.
 */
using System.Collections.Generic;

using UnityEngine;

[SaveVersion(0)]
public class FUnitAIMob : FUnitAI
{
	public enum States
	{
		Normal,
		NoAggro,
		DoNothing
	}

	public enum TauntState
	{
		None,
		SoloUnit,
		CoopUnit
	}

	protected States mState;
	/// <summary>
	/// Set once the mob heads for an alarm switch. It keeps the mob seeking a switch on later
	/// thinks even without a target, until its room's alarm is on.
	/// </summary>
	protected bool mNeedAlarm;

	protected TauntState mTauntState;

	public States State
	{
		get	{ return mState; }
	}

	protected int mSpecialActionID	= -1;
	protected int mTauntUnitID	= -1;

	public FUnitAIMob()
	{
	}

	protected override void CheckThink()
	{
		if (!mUnit.World.IsInputEnabled())
		{
			return;
		}

		// Both early returns come before mNeedThink is cleared, so a pending think survives until
		// input is enabled and actions can be interrupted.
		if (!mUnit.CanInterruptActions())
		{
			return;
		}

		mNeedThink = false;
		
		if (mState == States.DoNothing)
		{
			return;
		}

		// Mobs in a hidden room do nothing, though the think request has already been consumed.
		if (Unit.Room != null && Unit.Room.State == FRoom.RoomStates.Hidden)
		{
			return;
		}

		if (mNeedAlarm && mUnit.Room.AlarmOn)
		{
			mNeedAlarm = false;
		}

		FUnit currentTarget = Unit.CurrentTargetUnit;
		// A mob already targeting an alarm switch keeps at it rather than re-evaluating.
		if (currentTarget != null && currentTarget.IsTag(FSimTagManager.AlarmSwitchTagID))
		{
			return;
		}

		FUnit unitToAttack = null;
		// NoAggro leaves unitToAttack null, so the mob goes on to specials, patrol or wander.
		if (mState != States.NoAggro && mUnit.ProtoUnit.AutoAttacks)
		{
			unitToAttack = FindTargetToAttack(null, GetTauntUnit());
		}

		//handle searching unit state
		{
			if (Unit.SearchAreaGO != null)
			{
				// The search area is shown only while the mob has no target and its room's alarm
				// is off.
				if (unitToAttack != null || (Unit.Room != null && Unit.Room.AlarmOn))
				{
					//turning off search unit
					Unit.SearchAreaGO.SetActive(false);
				}
				else
				{
					//activate search unit
					Unit.SearchAreaGO.SetActive(true);
				}
			}
		}

		if (unitToAttack != null || mUnit.InCombat || mNeedAlarm)
		{
			if (mUnit.ProtoUnit.SetsOffAlarm && mUnit.Room != null && !mUnit.Room.AlarmOn)
			{
				FUnit alarmSwitch = FindAlarmSwitch();
				if (alarmSwitch != null)
				{
					mNeedAlarm = true;

					// A failed stop ends this think. A work order that returns null falls through
					// to specials and attacking.
					if (!mUnit.DoStop())
					{
						return;
					}

					if (mUnit.DoWork(-1, alarmSwitch) != null)
					{
						return;
					}
				}
			}
		}

		if (CheckThinkSpecials())
		{
			return;
		}

		if (unitToAttack == null)
		{
			if (DoPatrol())
			{
				CheckThinkPatrol();
				return;
			}

			if (mUnit.ProtoUnit.Wanders)
			{
				DoWander();
				return;
			}
		}
		else
		{
			// Work on the current target is not re-issued, so the ongoing attack is not restarted.
			if (mUnit.CurrentTargetUnit == unitToAttack)
			{
				return;
			}

			if (!mUnit.DoStop())
			{
				return;
			}

			
			mUnit.DoWork(-1, unitToAttack);
		}
	}

	protected override void CheckThinkPatrol()
	{
		FUnit unitToAttack = null;
		if (mUnit.ProtoUnit.AutoAttacks)
		{
			unitToAttack = FindTargetToAttack(null, GetTauntUnit());
		}

		if (unitToAttack == null)
		{
			return;
		}

		if (mUnit.ProtoUnit.SetsOffAlarm && mUnit.Room != null && !mUnit.Room.AlarmOn)
		{
			FUnit alarmSwitch = FindAlarmSwitch();
			if (alarmSwitch != null)
			{
				if (!mUnit.DoStop())
				{
					return;
				}

				if (mUnit.DoWork(-1, alarmSwitch) != null)
				{
					return;
				}
			}
		}

		if (mUnit.CurrentTargetUnit == unitToAttack)
		{
			return;
		}

		if (!mUnit.DoStop())
		{
			return;
		}

		mUnit.DoWork(-1, unitToAttack);
	}

	protected bool CheckThinkCharge()
	{
		if (!mUnit.IsTag(FSimTagManager.AutoChargesTagID))
		{
			return false;
		}

		Vector3 hitPoint = Vector3.zero;

		FUnit gearSlot = Unit.EquippedItems.GetFast(FGearSlot.Slots.Weapon);
		FSpell chargeSpell = null;

		List<FSpell> spellList = FListPool<FSpell>.Get();
		try
		{
			gearSlot?.ProtoUnit.Gear.UseSpell.AddSpellsByActionType("Charge", spellList);

			// Among autocast, off-cooldown Charge spells, the highest Priority wins, and ties keep
			// the earlier spell. Example: priorities 3, 5, 5 pick the first 5.
			int highestPriority = int.MinValue;
			foreach (FSpell spell in spellList)
			{
				if (spell == null)
				{
					continue;
				}

				if (!spell.Autocast || Unit.IsOnCooldown(gearSlot, spell))
				{
					continue;
				}

				// save for later
				if (spell.Priority <= highestPriority)
				{
					continue;
				}

				// check spell params
				FUnitActionParamsCharge spellParams = FUnitActionParamsManager.GetUnitActionParams<FUnitActionParamsCharge>(spell.ActionParams, spell.ActionType);
				// A spell that names a game state variable is skipped unless that variable exists,
				// is non-null and holds at least MinimumGSVValue.
				if (spellParams != null && !string.IsNullOrEmpty(spellParams.MinimumGSVName))
				{
					FGameStateVariable gsv = null;

					if (!FApp.PlayerMeta.GameStateVariables.TryGetValue(spellParams.MinimumGSVName, out gsv) || gsv == null || gsv.Value < spellParams.MinimumGSVValue)
					{
						continue;
					}
				}

				// we can charge
				chargeSpell = spell;
				highestPriority = spell.Priority;
			}
		}
		finally
		{
			// The pooled list goes back in finally, even if a spell check throws.
			FListPool<FSpell>.Release(spellList);
		}

		if (chargeSpell == null)
		{
			return false;
		}

		FUnitActionParamsCharge chargeParams = FUnitActionParamsManager.GetUnitActionParams<FUnitActionParamsCharge>(chargeSpell.ActionParams, chargeSpell.ActionType);
		FUnit targetUnit = FUnitActionCharge.FindChargeTarget(Unit, chargeParams, chargeSpell.MaximumRange, out hitPoint);
		if (targetUnit == null)
		{
			// When the first search finds nothing, a second search passes true to FindChargeTarget
			// as a fallback.
			targetUnit = FUnitActionCharge.FindChargeTarget(Unit, chargeParams, chargeSpell.MaximumRange, out hitPoint, true);
			if (targetUnit == null)
			{
				return false;
			}
		}

		float distance = Unit.GetDistanceToUnit(targetUnit);
		if (!FUnitAction.IsTargetInRange(Unit, targetUnit, chargeSpell.MaximumRange, chargeSpell.MinimumRange))
		{
			return false;
		}

		FSpellTargetData spellData = FSpellTargetData.Get();
		spellData.SourceID = Unit.SimID;
		spellData.AddTarget(targetUnit.SimID, World);
		spellData.CameraID = Unit.PlayerID;

		if (chargeSpell.CanApply(World, FRandom.Generic, spellData) == FSpell.CanApplyStatus.Fail)
		{
			return false;
		}

		int commandID = Unit.IsAPlayerControlUnit() ? World.GetAndIncrementNextCommandID() : -1;

		Unit.StartCooldown(gearSlot, chargeSpell);
		FUnitActionCharge action = new FUnitActionCharge(Unit, commandID, chargeSpell);
		Unit.AddAction(action);
		mSpecialActionID = action.ID;

		return true;
	}

	protected bool CheckThinkBeam()
	{
		if (!mUnit.IsTag(FSimTagManager.AutoBeamsTagID))
		{
			return false;
		}

		FUnit weaponGear = Unit.EquippedItems.GetFast(FGearSlot.Slots.Weapon);
		FSpell beamSpell = weaponGear?.ProtoUnit.Gear.UseSpell.GetFirstSpellByActionType("Beam");

		if (beamSpell == null || !beamSpell.Autocast || Unit.IsOnCooldown(weaponGear, beamSpell))
		{
			return false;
		}

		FUnitActionParamsBeam beamParams = FUnitActionParamsManager.GetUnitActionParams<FUnitActionParamsBeam>(beamSpell.ActionParams, beamSpell.ActionType);
		FUnit targetUnit = FUnitActionBeam.FindBeamTarget(mUnit, beamSpell, beamParams);
		if (targetUnit == null)
		{
			return false;
		}

		FSpellTargetData spellData = FSpellTargetData.Get();
		spellData.SourceID = Unit.SimID;
		spellData.AddTarget(targetUnit.SimID, World);
		spellData.CameraID = Unit.PlayerID;

		if (beamSpell.CanApply(World, FRandom.Generic, spellData) == FSpell.CanApplyStatus.Fail)
		{
			return false;
		}

		int commandID = Unit.IsAPlayerControlUnit() ? World.GetAndIncrementNextCommandID() : -1;

		Unit.StartCooldown(weaponGear, beamSpell);
		FUnitActionBeam action = new FUnitActionBeam(Unit, targetUnit, commandID, beamSpell);
		// The cooldown starts before the action and is refunded if the beam later fails or if
		// AddAction rejects it.
		action.OnFail += delegate
		{
			Unit.ClearCooldown(weaponGear, beamSpell);
		};

		if (!Unit.AddAction(action))
		{
			Unit.ClearCooldown(weaponGear, beamSpell);
			return false;
		}

		mSpecialActionID = action.ID;

		return true;
	}

	protected bool CheckThinkSpecials()
	{
		// Blocks new specials while a beam or charge is still running, and also blocks the normal
		// attack logic, because the caller returns on true.
		if (mSpecialActionID != -1)
		{
			FUnitAction action = Unit.GetAction(mSpecialActionID);
			if (action != null)
			{
				if (action is FUnitActionBeam ||
					action is FUnitActionCharge)
				{					
					if (!action.IsComplete)
					{
						return true;
					}
				}
			}
		}

		// Beam is tried before charge, so a mob with both ready uses the beam.
		if (CheckThinkBeam())
		{
			return true;
		}

		if (CheckThinkCharge())
		{
			return true;
		}

		return false;
	}

	public override void DoTakeDamage(int attackerUnitID)
	{
		FUnit attackerUnit = Unit.World.GetUnit(attackerUnitID);
		FUnitAction action = mUnit.GetFirstControlAction();
		// While leashing, damage triggers a think only when the attacker stands within
		// LeashDistance of the leash position; otherwise only idle mobs respond.
		if (action != null && action.IsLeash && attackerUnit != null)
		{
			if (attackerUnit.GetDistanceToPoint(Unit.LeashPosition) <= Unit.ProtoUnit.LeashDistance)
			{
				mNeedThink = true;
			}

			return;
		}

		if (mUnit.GetIsIdle())
		{
			mNeedThink = true;
		}
	}

	protected FUnit FindAlarmSwitch()
	{
		if (mUnit.Room == null)
		{
			return null;
		}

		float shortestDistance = float.MaxValue;
		FUnit candidateUnit = null;
		for (int i = 0; i < mUnit.Room.Units.Count; i++)
		{
			FUnit unit = mUnit.Room.Units[i];
			if (!unit.IsTag(FSimTagManager.AlarmSwitchTagID))
			{
				continue;
			}

			if (!mUnit.CanDoWork(null, unit))
			{
				continue;
			}

			float resultDistance = 0;
			if (!mUnit.World.CanPathToUnit(mUnit, unit, 0, out resultDistance))
			{
				continue;
			}
			
			// Picks the switch with the shortest path distance among those the mob can work on and
			// path to. The null check also admits a first switch whose distance equals
			// float.MaxValue.
			if (resultDistance < shortestDistance || candidateUnit == null)
			{
				shortestDistance = resultDistance;
				candidateUnit = unit;
			}
		}

		return candidateUnit;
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
			// Changing state stops current actions, while setting the same state keeps them. An
			// unparsable name leaves the state unchanged and returns false.
			mUnit.DoStop();
		}

		mState = newState;
		return true;
	}

	public override string GetState()
	{
		return mState.ToString();
	}

	public FUnit GetTauntUnit()
	{
		// mTauntUnitID wins while the world still returns a unit for it. Otherwise the remembered
		// taunt kind falls back to the world's current solo or coop unit.
		if (mTauntUnitID < 0 && mTauntState == TauntState.None)
		{
			return null;
		}

		FUnit tauntUnit = Unit.World.GetUnit(mTauntUnitID);
		if (tauntUnit != null)
		{
			return tauntUnit;
		}

		if (mTauntState == TauntState.SoloUnit)
		{
			return Unit.World.SoloUnit;
		}

		if (mTauntState == TauntState.CoopUnit)
		{
			return Unit.World.CoopUnit;
		}

		return null;
	}

	public override void TauntedBy(FUnit unit)
	{
		if (unit == null)
		{
			return;
		}
		mTauntUnitID = unit.ID;

		// Any taunter other than the world's solo unit counts as coop.
		if (unit == Unit.World.SoloUnit)
		{
			mTauntState = TauntState.SoloUnit;
		}
		else
		{
			mTauntState = TauntState.CoopUnit;
		}
	}

	public override bool ObeyTargetEngagementLimits(FUnit unit)
	{
		FUnit tauntUnit = GetTauntUnit();
		// The taunting unit is exempt from engagement limits; every other unit obeys them.
		if (unit == tauntUnit)
		{
			return false;
		}

		return true;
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
