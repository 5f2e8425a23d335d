/*
 * Keeps a unit busy with a celebration while a picked-up unit moves to a display point beside it,
 * then finishes the pickup. The first update sets up the pickup's visuals and the unit's animation
 * and enters Celebration. Later updates move the pickup closer until CelebrateTime has passed,
 * then call CompletePickup and set Success. If the pickup unit cannot be found, the action fails.
 * Removing the action also completes the pickup. The state, the pickup id and the elapsed time are
 * saved.
 */
using System;
using UnityEngine;

[SaveVersion( 0 )]
public class FUnitActionPickupCelebration : FUnitAction
{
	[SaveEnum]
	public enum States
	{
		None,
		Celebration,
		Success,
		Fail
	}
	protected States mState = States.None;
	public States State{ get { return mState; } }
	protected float mStateElapsedTime = 0f;

	public override bool IsSuccess
	{
		get { return mState == States.Success; }
	}

	public override bool IsFail
	{
		get { return mState == States.Fail; }
	}

	protected const float cDisplayHeight = 2.5f;
	public int mPickupID = -1;

	public FUnitActionPickupCelebration()
	{ }

	public FUnitActionPickupCelebration( int commandID, FUnit unit, int pickupID ) : base( unit, commandID )
	{
		mPickupID = pickupID;
	}

	public override void Dump( string indention, string indent, Action<string> log )
	{
		log(indention + "PickupCelebration: ID=" + ID + ", PickupID=" + mPickupID);
	}

	public override bool GetRequiresUnitControl()
	{
		return true;
	}

	public override bool GetIsInterruptible()
	{
		return false;
	}

	protected bool SetState( States newState )
	{
		switch( newState )
		{
			case States.None:
				break;
			case States.Celebration:
				break;
			case States.Success:
				break;
			case States.Fail:
				break;
		}

		// Elapsed time restarts on every state change, so each state's timer counts from its own
		// entry.
		mStateElapsedTime = 0;
		mState = newState;

		return true;
	}

	public override void OnUpdate( float deltaTime )
	{
		// The lookup runs every update, so a pickup that disappears during the celebration fails
		// the action.
		FUnit pickup = Unit.World.GetUnit(mPickupID);
		if (pickup == null)
		{
			SetState(States.Fail);
			return;
		}
		// The pickup reaches its target at 80% of CelebrateTime, and the scale tween uses 70% of
		// that span. For example, a CelebrateTime of 2 gives 1.6 s for the move and 1.12 s for the
		// scale.
		float LerpTimeFactor = ValvaVia.FMeta.GameVariables.CelebrateTime * 0.8f;
		if (IsFirstUpdate)
		{
			IsFirstUpdate = false;
			pickup.SortOffsetY -= 2f;
			pickup.PlayAnim("Idle", ID, true);
			pickup.SetSimPosition(Unit.SimPosition, true);
			pickup.SetPromptNodeVisible(false);
			pickup.GO.transform.localScale = new Vector3(0.5f, 0.5f, 0);
			pickup.GO.transform.scaleTo(LerpTimeFactor * 0.7f, 1.0f, false);
			if (Unit.HasAnimation("Celebrate"))
			{
				Unit.PlayAnim("Celebrate", ID, false);
			}
			else
			{
				Unit.PlayAnim("Idle", ID, false);
			}
			PlaySoundSet("PickupCelebrate");
			SetState(States.Celebration);
		}

		mStateElapsedTime += deltaTime;
		if (State == States.Celebration)
		{
			// The timer must strictly exceed CelebrateTime before the pickup is completed.
			if (mStateElapsedTime > ValvaVia.FMeta.GameVariables.CelebrateTime)
			{
				CompletePickup();
				SetState(States.Success);
			}
			else
			{
				// Each lerp starts from the pickup's current position, so every frame covers a
				// share of the remaining gap. When t is clamped to 1 at LerpTimeFactor, the pickup
				// snaps onto the target.
				float t = Mathf.Clamp01(mStateElapsedTime / LerpTimeFactor);
				// Since 0.7072 is about 1/√2, the offset is roughly (-1.77, 0, 1.77), which puts
				// the pickup about cDisplayHeight (2.5) away on the diagonal.
				Vector3 target = Unit.SimPosition + new Vector3(-cDisplayHeight, 0, cDisplayHeight) * 0.7072f;
				Vector3 currX = Vector3.Lerp(pickup.SimPosition, target, t);

				pickup.SetSimPosition(currX, true);
			}
		}
	}

	protected void CompletePickup()
	{
		FUnit pickup = Unit.World.GetUnit(mPickupID);

		if( pickup == null )
			return;

		// Pickups with instanced inventory only release their game object. All other pickups are
		// queued for removal from the world.
		if( pickup.ProtoUnit.InstancedInventory )
			pickup.ReleaseGO();
		else
			Unit.World.QueueUnitForRemoval( pickup );

		mPickupID = -1;
	}

	public override void QueueForRemoval()
	{
		base.QueueForRemoval();

		// An action removed before Success still finishes the pickup.
		CompletePickup();
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		// The write order here must match the read order in LoadInternal.
		writer.WriteEnum<States>(mState);
		writer.Write(mPickupID);
		writer.Write(mStateElapsedTime);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		mState = reader.ReadEnum<States>(States.None);
		mPickupID = reader.ReadInt();
		mStateElapsedTime = reader.ReadFloat();
	}
}
