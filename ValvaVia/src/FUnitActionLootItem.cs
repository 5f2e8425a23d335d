/*
 * Moves a loot item through a state machine: it flies in an arc from the dropping unit, or from
 * where it stands, to a landing spot, then either finishes at once or, if it carries the
 * auto-pickup tag, waits on the ground until a main unit qualifies to collect it. OnUpdate runs
 * Start on the first tick, advances the state timer on later ticks, and dispatches on the current
 * state. SetState resets that timer and runs the entry work for the new state. A pickup hands the
 * item to the recipient through FLootHelper and ends as Success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionLootItem : FUnitAction
{
	[SaveEnum]
	public enum States
	{
		None,
		Drop,
		InactiveOnGround,
		ReadyForPickup,
		Pickup,
		Fail,
		Success
	}

	protected States mState;

	protected bool mAutoPickup;

	protected bool mPickupImmediately;

	protected FUnit mRecipient;

	protected FUnit mAutoPickupRecipient;

	/// <summary>
	/// Seconds since the last SetState, which zeroes it; OnUpdate adds deltaTime on every tick
	/// except the first.
	/// </summary>
	protected float mStateElapsedTime;

	/// <summary>
	/// Peak of the flight arc above the start, half the horizontal drop distance, or zero when the
	/// item lands where it started.
	/// </summary>
	protected float mMaxHeight;

	protected const float cDropTime = 0.3f;

	/// <summary>
	/// Set only when the item lands on its start spot, so DropUpdate shows a small bob instead of a
	/// flat, zero-height arc.
	/// </summary>
	protected bool mDoDropOffsetY;

	protected const float cFlyPositionOffsetY = 1.1f;

	protected int mDroppingUnitID = -1;

	protected Vector3 mStartPosition = Vector3.zero;

	/// <summary>
	/// A negative x means no landing spot was given, and StartDrop then picks one.
	/// </summary>
	protected Vector3 mTargetPosition = new Vector3(-1f, -1f, -1f);

	protected Vector3 mFlyDirection = Vector3.zero;

	protected int mDisplayOrder = -1;

	/// <summary>
	/// Units already tested while inside pickup range, so a unit is checked once per entry into
	/// range rather than on every tick.
	/// </summary>
	protected List<FUnit> mControlUnitsInRange = new List<FUnit>();

	/// <summary>
	/// Seconds the item must spend InactiveOnGround before it becomes collectable.
	/// </summary>
	protected float mPickupWaitTime = 0.2f;

	public States State => mState;

	public override bool IsSuccess => mState == States.Success;

	public override bool IsFail => mState == States.Fail;

	/// <summary>
	/// With a dropping unit, the flight starts at that unit and its tags decide auto or immediate
	/// pickup; targetUnit becomes the preferred recipient only when one of those applies.
	/// </summary>
	public FUnitActionLootItem(FUnit unit, int commandID, FUnit targetUnit, FUnit droppingUnit, Vector3 targetPosition)
		: base(unit, commandID)
	{
		if (droppingUnit != null)
		{
			mDroppingUnitID = droppingUnit.ID;
			mStartPosition = droppingUnit.SimPosition;
		}
		else
		{
			mStartPosition = unit.SimPosition;
		}
		mTargetPosition = targetPosition;
		if (droppingUnit != null && droppingUnit.ProtoUnit != null)
		{
			mAutoPickup = droppingUnit.IsTag(FSimTagManager.AutoPickupTagID);
			mPickupImmediately = droppingUnit.ProtoUnit.IsTag(FSimTagManager.PickupImmediatelyTagID);
			if (mAutoPickup || mPickupImmediately)
			{
				mAutoPickupRecipient = targetUnit;
			}
		}
	}

	public override void Dump(string indention, string indent, Action<string> log)
	{
		log(indention + "LootItem: ID=" + ID + ", State=" + mState);
	}

	/// <summary>
	/// Only the flight and the pickup hand-off block interruption.
	/// </summary>
	public override bool GetIsInterruptible()
	{
		if (mState == States.Drop || mState == States.Pickup)
		{
			return false;
		}
		return true;
	}

	public void SetState(States newState)
	{
		// Grounded FX belong to both waiting states, so they are removed only on a move to some
		// other state.
		switch (mState)
		{
		case States.ReadyForPickup:
		case States.InactiveOnGround:
			if (newState != States.InactiveOnGround && newState != States.ReadyForPickup)
			{
				RemoveGroundedFX();
			}
			break;
		}
		mState = newState;
		switch (newState)
		{
		case States.Drop:
			StartDrop();
			break;
		case States.InactiveOnGround:
			SetupGroundedFX();
			break;
		case States.ReadyForPickup:
			// Every entry here lowers SortOffsetY by another 0.18; the preferred recipient is then
			// tried before any scan.
			Unit.SortOffsetY -= 0.18f;
			Unit.UpdateSortingOrder();
			CheckForTargetedPickup();
			break;
		case States.Pickup:
			PickupSetup();
			if (Unit != null && Unit.ProtoUnit != null && !string.IsNullOrEmpty(Unit.ProtoUnit.PickupSound))
			{
				PlaySoundSet(Unit.ProtoUnit.PickupSound);
			}
			break;
		}
		// mState is assigned before the entry work runs, so a state set by a nested SetState call
		// from that work is kept; the timer is zeroed after it.
		mStateElapsedTime = 0f;
	}

	protected bool Start(FUnit owner)
	{
		if (owner == null)
		{
			return false;
		}
		Unit.PlayAnim("Idle", ID, loop: true);
		SetState(States.Drop);
		return true;
	}

	public void UpdateDisplayOrder(int order)
	{
		mDisplayOrder = order;
	}

	public override void OnUpdate(float deltaTime)
	{
		// Without a game object or a world the action cannot continue, so it fails.
		if (Unit.GO == null || Unit.World == null)
		{
			SetState(States.Fail);
			return;
		}
		if (IsFirstUpdate)
		{
			Start(Unit);
			IsFirstUpdate = false;
		}
		else
		{
			mStateElapsedTime += deltaTime;
		}
		switch (mState)
		{
		case States.Drop:
			DropUpdate(deltaTime);
			break;
		case States.InactiveOnGround:
			if (mStateElapsedTime >= mPickupWaitTime)
			{
				SetState(States.ReadyForPickup);
			}
			break;
		case States.ReadyForPickup:
			{
				// Main units are tested in list order, and the first one that passes wins.
				for (int i = 0; i < Unit.World.MainUnits.Count; i++)
				{
					FUnit fUnit = Unit.World.MainUnits[i];
					if (CheckForPickup(fUnit))
					{
						mRecipient = fUnit;
						SetState(States.Pickup);
						break;
					}
				}
				break;
			}
		case States.Pickup:
			CompletePickup();
			break;
		}
	}

	protected void StartDrop()
	{
		// With no target, land on a random tile within LootDropRadius of the start tile. If there
		// is no dropping unit or no tile is found, land at the start with no arc. For example, a
		// tile 4 units away across the ground gives mMaxHeight 2.
		if (mTargetPosition.x < 0f)
		{
			bool flag = false;
			if (mDroppingUnitID >= 0)
			{
				FPoint2 tileCenter = FWorld.SimToTile(mStartPosition);
				FTile randomTileWithinTileRadius = FTileHelper.GetRandomTileWithinTileRadius(Unit.World, tileCenter, 0, Unit.ProtoUnit.LootDropRadius);
				if (randomTileWithinTileRadius != null)
				{
					Vector3 vector = FWorld.TileRandomToSim(randomTileWithinTileRadius.Position.x, randomTileWithinTileRadius.Position.z);
					float num = FUtil.magnitudeXZ(vector - mStartPosition);
					mMaxHeight = 0.5f * num;
					flag = true;
					mTargetPosition = vector;
				}
			}
			if (!flag)
			{
				mTargetPosition = mStartPosition;
				mMaxHeight = 0f;
				mDoDropOffsetY = true;
			}
		}
		if (Unit.GO != null)
		{
			Unit.GO.SetKinematicRecursive(kinematic: true);
		}
		Unit.SetSimPosition(mStartPosition);
		Unit.GO.transform.localScale = new Vector3(0.5f, 0.5f, 0f);
		Unit.GO.transform.scaleTo(0.3f, 1f);
	}

	protected void DropUpdate(float deltaTime)
	{
		// After 0.3 s the item snaps to its target. Only items with the auto-pickup tag wait on
		// the ground; all others finish as Success at once.
		if (!(mStateElapsedTime < 0.3f))
		{
			Unit.SetSimPosition(mTargetPosition, true, false);
			if (Unit.IsTag(FSimTagManager.AutoPickupTagID))
			{
				SetState(States.InactiveOnGround);
			}
			else
			{
				SetState(States.Success);
			}
			return;
		}
		float t = Mathf.Clamp01(mStateElapsedTime / 0.3f);
		float num = 0f;
		if (mDoDropOffsetY)
		{
			// The bob peaks at 0.3 halfway through, and SortOffsetY takes its negative.
			num = Mathf.Sin(t * (float)Math.PI) * 0.3f;
			Unit.SortOffsetY = 0f - num;
		}
		Vector3 pos = Vector3.Lerp(mStartPosition, mTargetPosition, t) + new Vector3(0f, num, 0f);
		// 4t(1 - t) is 0 at both ends and 1 at t = 0.5, so the arc peaks mMaxHeight above the
		// start at mid-flight; at t = 0.25 it gives 0.75.
		float num2 = -4f * t * t + 4f * t;
		pos.y = mStartPosition.y + num2 * mMaxHeight;
		Unit.SetSimPosition(pos, true, false);
	}

	protected void SetupGroundedFX()
	{
	}

	protected void RemoveGroundedFX()
	{
	}

	/// <summary>
	/// The preferred recipient gets one try when the item becomes collectable. If that try fails,
	/// the preference is dropped and later scans treat every main unit alike.
	/// </summary>
	protected void CheckForTargetedPickup()
	{
		if (mAutoPickupRecipient != null)
		{
			if (CheckForPickup(mAutoPickupRecipient))
			{
				mRecipient = mAutoPickupRecipient;
				SetState(States.Pickup);
			}
			else
			{
				mAutoPickupRecipient = null;
			}
		}
	}

	protected bool CanPickupCheck(FUnit recipient)
	{
		return FLootHelper.CanPickup(recipient, Unit, true);
	}

	protected bool RecipientInPickupRange(FUnit recipient)
	{
		if (recipient == null || recipient.ProtoUnit == null)
		{
			return false;
		}
		if (Unit == null || Unit.ProtoUnit == null)
		{
			return false;
		}
		// Either rule is enough: the unit-to-unit distance within the recipient's walkover range,
		// or the distance between positions within the item's own range.
		if (Unit.GetDistanceToUnit(recipient) <= recipient.ProtoUnit.WalkoverPickupDistance)
		{
			return true;
		}
		if (Vector3.Distance(Unit.SimPosition, recipient.SimPosition) <= Unit.ProtoUnit.WalkoverPickupDistance)
		{
			return true;
		}
		return false;
	}

	protected bool AddToUnitInRangeList(FUnit recipient)
	{
		if (mControlUnitsInRange.Contains(recipient))
		{
			return false;
		}
		mControlUnitsInRange.Add(recipient);
		return true;
	}

	protected void RemoveFromUnitInRangeList(FUnit unit)
	{
		if (mControlUnitsInRange.Contains(unit))
		{
			mControlUnitsInRange.Remove(unit);
		}
	}

	protected void ShowInventoryFail(FUnit recipient)
	{
		if (recipient != null && recipient.IsOwnedByAControlPlayer())
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
		}
	}

	protected bool CheckForPickup(FUnit recipient)
	{
		if (FApp.PageWorld == null)
		{
			return false;
		}
		if (recipient == null || !recipient.IsAliveAndWell)
		{
			return false;
		}
		if (!FApp.PageWorld.GetWorldInputEnabled(recipient.PlayerID))
		{
			return false;
		}
		// Immediate pickup ignores range. If the capacity check fails, the flag is cleared, the
		// fail sound plays, and later checks fall back to the range rule.
		if (mPickupImmediately)
		{
			if (CanPickupCheck(recipient))
			{
				return true;
			}
			mPickupImmediately = false;
			ShowInventoryFail(recipient);
		}
		else
		{
			if (RecipientInPickupRange(recipient))
			{
				// A unit already in the list was tested on an earlier tick and is skipped until it
				// leaves range and comes back.
				if (!AddToUnitInRangeList(recipient))
				{
					return false;
				}
				if (CanPickupCheck(recipient))
				{
					return true;
				}
				ShowInventoryFail(recipient);
				return false;
			}
			RemoveFromUnitInRangeList(recipient);
		}
		return false;
	}

	protected void CompletePickup()
	{
		if (mRecipient != null)
		{
			// The pending entry is removed and the action succeeds even if ReceiveLoot fails; only
			// the effect depends on it.
			if (FLootHelper.ReceiveLoot(Unit.World, mRecipient, Unit))
			{
				FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(Unit.ProtoUnit.PickupEffect);
				if (impactEffect != null)
				{
					impactEffect.SpawnOnTarget(Unit, Unit);
				}
			}
			mRecipient.PendingReceiveLoot.Remove(Unit);
			SetState(States.Success);
		}
	}

	protected void PickupSetup()
	{
		if (mRecipient != null && Unit != null)
		{
			Unit.RemoveTag("Pickup");
			Unit.StopFlashing();
			FLootHelper.ApplyLootEffect(mRecipient, Unit);
			Unit.SortOffsetY = -1.1f;
			Unit.UpdateSortingOrder();
			if (mRecipient.CurrentTargetUnit == Unit)
			{
				mRecipient.RemoveTargetUnit(Unit);
			}
			// A celebrating item leaves Pickup right away: Success if the recipient starts
			// celebrating, otherwise back to ReadyForPickup.
			if (Unit.CelebrateWhenPickedUp)
			{
				if (mRecipient.DoPickupCelebrate(Unit))
				{
					SetState(States.Success);
				}
				else
				{
					SetState(States.ReadyForPickup);
				}
			}
		}
	}

	/// <summary>
	/// Fields are written in the same order LoadInternal reads them. The preferred recipient and
	/// the in-range list are not saved, so they are empty after a load.
	/// </summary>
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.WriteEnum(mState);
		writer.Write(mDroppingUnitID);
		writer.Write(mAutoPickup);
		writer.Write(mPickupImmediately);
		FSaveRef.WriteRef(writer, mRecipient);
		writer.Write(mStartPosition);
		writer.Write(mTargetPosition);
		writer.Write(mFlyDirection);
		writer.Write(mStateElapsedTime);
		writer.Write(mDisplayOrder);
		writer.Write(mDoDropOffsetY);
		writer.Write(mPickupWaitTime);
		writer.Write(mMaxHeight);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		mState = reader.ReadEnum(States.None);
		mDroppingUnitID = reader.ReadInt();
		mAutoPickup = reader.ReadBool();
		mPickupImmediately = reader.ReadBool();
		mRecipient = FSaveRef.ReadRef<FUnit>(reader);
		mStartPosition = reader.ReadVector3();
		mTargetPosition = reader.ReadVector3();
		mFlyDirection = reader.ReadVector3();
		mStateElapsedTime = reader.ReadFloat();
		mDisplayOrder = reader.ReadInt();
		mDoDropOffsetY = reader.ReadBool();
		mPickupWaitTime = reader.ReadFloat();
		mMaxHeight = reader.ReadFloat();
	}
}
