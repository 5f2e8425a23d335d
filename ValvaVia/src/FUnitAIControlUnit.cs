/*
 * Lets an idle unit strike back: damage taken while idle requests a think, and the think starts
 * work against the first listed attacker that still exists and is within search distance.
 */
using UnityEngine;

[SaveVersion(0)]
public class FUnitAIControlUnit : FUnitAI
{
	public FUnitAIControlUnit()
	{
	}

	public override void HandleSwitch()
	{
		mUnit.AddTag("ControlUnit");
	}

	protected override void CheckThink()
	{
		// Cleared before the idle check, so a think that finds the unit busy is dropped until new
		// damage arrives while it is idle.
		mNeedThink = false;
		
		if (!mUnit.GetIsIdle())
		{
			return;
		}

		if (mUnit.ProtoUnit.RespondToAttacks)
		{
			for (int i = 0; i < mUnit.AttackingUnitIDs.Count; i++)
			{
				FUnit unit = mUnit.World.GetUnit(mUnit.AttackingUnitIDs[i]);
				if (unit == null)
				{
					continue;
				}

				if (mUnit.GetDistanceToUnit(unit) >= mUnit.ProtoUnit.SearchDistance)
				{
					continue;
				}

				mUnit.DoWork(-1, unit, null);
				return;
			}
		}
	}

	public override void DoTakeDamage(int attackerUnitID)
	{
		if (!mUnit.GetIsIdle())
		{
			return;
		}

		mNeedThink = true;
	}
}
