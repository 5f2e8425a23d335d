/*
 * Slides a unit along a fixed direction over a set distance, then ends in Success or Fail. The
 * first OnUpdate enters Slide, which picks a react animation. Each frame moves velocity times
 * deltaTime, capped by the remaining distance, and checks the move for collisions. Terrain,
 * immovable units, pushable units and controlled units cause a Fail. Other movable units get a
 * deflected secondary knockback and slow the slide by 20%. Success and Fail both end in a stun, a
 * think, or a death deferred through DoDeathAfterKnockBack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionKnockBack : FUnitAction {
	[SaveEnum]
	public enum States {
		None,
		Slide,
		Fail,
		Success,
	}
	
	// ---- Data ---- //
	public FUnitActionKnockBack.States State { get { return mState; } }
	protected FUnitActionKnockBack.States mState = States.None;
	/// <summary>
	/// Resolved again on each SetState through World.GetUnit and may no longer exist.
	/// </summary>
	protected int mInitiatingUnitID = -1;
	protected Vector3 mDirection = Vector3.zero;
	/// <summary>
	/// Used only to scale the strength of secondary knockbacks passed on to hit units.
	/// </summary>
	protected float mOriginalKnockBackStrength = 0.0f;
	protected float mOriginalDistance = 0.0f;
	/// <summary>
	/// Counts down from mOriginalDistance as the unit moves; mOriginalDistance keeps the start
	/// value for scaling secondary knockbacks.
	/// </summary>
	protected float mDistance = 0.0f;
	protected float mVelocity = 0.0f;
	protected float mStunTime = 0.0f;
	protected float mStunStrength = 0.0f;
	
	/// <summary>
	/// When set, the end of the slide kills the unit instead of stunning it or letting it think.
	/// </summary>
	protected FUnit mKillingUnit = null;
	protected FAttackInfo mAttackInfo = null;
	protected FDeathParams mDeathParams = null;
	
	protected string mReactAnimationName = "Hit";
	public string ReactAnimationName { get { return mReactAnimationName; } set { mReactAnimationName = value; } }
	
	protected FPath mTempPath = new FPath();
	
	/// <summary>
	/// Returns false for units that obstruct, can never move and are not breakable, and true for
	/// all others. UpdateSteeringMovement receives it on every slide frame.
	/// </summary>
	protected Predicate<FUnit> mIgnoreUnitsPredicate = (u) =>
	{
		// If the unit is solid and we cant move them and they are not a breakable, then ignore them.
		if (u.Obstructs && !u.CanEverMove && !u.IsTag(FSimTagManager.BreakableTagID)) { return false; }
		return true;
	};
	
	// ---- Accessors ---- //
	public override bool IsSuccess { get { return mState == States.Success; } }
	public override bool IsFail { get { return mState == States.Fail; } }
	public int InitiatingUnitID { get { return mInitiatingUnitID; } }
	
	// ---- Constructor ---- //
	public FUnitActionKnockBack() { }
	public FUnitActionKnockBack(FUnit unit, int commandID,
														int initiatingUnitID, Vector3 direction, float originalKnockBackStrength,
														float distance, float velocity,
														float stunStrength, float stunTime)
									: base(unit, commandID)
	{
		mInitiatingUnitID = initiatingUnitID;
		mDirection = direction;
		mOriginalKnockBackStrength = originalKnockBackStrength;
		mOriginalDistance = distance;
		mDistance = distance;
		mVelocity = velocity;
		mStunTime = stunTime;
		mStunStrength = stunStrength;
	}
	
	public override void Dump(string indention, string indent, System.Action<string> log)
	{
		log(indention + "KnockBack: " + "ID=" + ID + ", State=" + mState + ", Vel=" + mVelocity + ", Distance=" + mDistance);
	} // Dump()
	
	// ---- Methods ---- //
	public void DoDeathAfterKnockBack(FUnit killingUnit, FAttackInfo attackInfo, FDeathParams deathParams)
	{
		mKillingUnit = killingUnit;
		mAttackInfo = attackInfo;
		mDeathParams = deathParams;
	}
	
	public override bool GetRequiresUnitControl()
	{
		return true;
	}
	
	public override bool GetIsInterruptible()
	{
		return false;
	}
	
	/// <summary>
	/// Set the state of the action.
	/// The bool return is only valid when the state is set to States.Slide.
	/// </summary>
	protected bool SetState(FUnitActionKnockBack.States newState)
	{
		// Looked up before the switch, so it happens for Fail and Success as well.
		FUnit initiatingUnit = Unit.World.GetUnit(mInitiatingUnitID);
		
		switch (newState)
		{
		case States.Slide:
			// A massless or immovable unit fails at once. The nested call runs the end-of-slide
			// handling and sets mState to Fail; this call then returns before overwriting it.
			if (Unit.ProtoUnit.HasMass == false || Unit.CanMove == false)
			{
				SetState(States.Fail);
				return false;
			}
			
			// Point their forward direction at the enemy at all times
			if (initiatingUnit != null)
			{
				Unit.FaceUnit(initiatingUnit);
			}
			else
			{
				Unit.FaceDirectionNew(-mDirection);
			}
			
			// Decide the animation.
			string reactAnimationName = "Hit";
			
			if (mKillingUnit != null && Unit.HasAnimation("DeathThrow"))
			{
				reactAnimationName = "DeathThrow";
			}
			else if (Unit.HasAnimation("Broken"))
			{
				reactAnimationName = "Broken";
			}
			else if (Unit.HasAnimation(mReactAnimationName))
			{
				reactAnimationName = mReactAnimationName;
			}
			else
			{
				reactAnimationName = "Idle";
			}
			
			Unit.PlayAnim(reactAnimationName, ID, false, null);
			break;
		case States.Fail:
		case States.Success:
			// Fail and Success are handled the same way. A live unit with no pending death is
			// stunned when mStunTime > 0, otherwise it thinks; every other unit is stopped and
			// killed with the stored arguments.
			if (mKillingUnit == null && Unit.IsAliveAndWell)
			{
				if (mStunTime > 0.0f)
				{
					Unit.DoStun(mInitiatingUnitID, mStunStrength, mStunTime);
				}
				else
				{
					Unit.DoThink();
				}
			}
			else
			{
				Unit.DoStop(true);
				Unit.DoDeath(mKillingUnit, mAttackInfo, mDeathParams);
			}
			break;
		}
		
		mState = newState;
		return true;
	} // SetState()
	
	public override void OnUpdate(float deltaTime)
	{
		if (IsFirstUpdate)
		{
			IsFirstUpdate = false;
			SetState(States.Slide);
		}
		
		if (mState == States.Slide)
		{
			// The slide ends successfully once the remaining distance or the velocity runs out.
			if (mDistance < FUtil.Epsilon)
			{
				SetState(States.Success);
				return;
			}
			else if (mVelocity < FUtil.Epsilon)
			{
				SetState(States.Success);
				return;
			}
			
			// For example, velocity 10, deltaTime 0.1 and 0.6 remaining give moveDist 1, which is
			// capped to 0.6; the distance becomes 0 and the next frame ends in Success.
			float moveDist = mVelocity * deltaTime;
			if (moveDist > mDistance)
			{
				moveDist = mDistance;
				mDistance = 0.0f;
			}
			else
			{
				mDistance -= moveDist;
			}
			
			Vector3 moveVec = mDirection * moveDist;
			Vector3 goalPosition = Unit.SimPosition + moveVec;
			
			// Only the XZ length is measured, so a purely vertical or zero direction ends the
			// slide.
			if (FUtil.sqrMagnitudeXZ(moveVec) < FUtil.Epsilon)
			{
				SetState(States.Success);
				return;
			}
			
			List<FUnit> collisionUnitList = new List<FUnit>();
			FWorld.UnitCollisionResult collisionUnitResult = Unit.World.ProjectForCollisions(this, Unit, Unit.SimPosition, goalPosition, 0.1f, true, collisionUnitList);
			if (collisionUnitResult == FWorld.UnitCollisionResult.CollisionTerrain)
			{
				SetState(States.Fail);
				return;
			}
			else if (collisionUnitResult == FWorld.UnitCollisionResult.CollisionUnit)
			{
				bool failState = false;
				// The loop checks every collider even after a failure is found, so movable units
				// later in the list are still knocked back this frame.
				foreach (FUnit collisionUnit in collisionUnitList)
				{
					if (collisionUnit.IsTag(FSimTagManager.BaseControlUnitTagID) && Unit.IsTag(FSimTagManager.MobTagID))
					{
						failState = true;
					}
					// Not just the player units, but monsters that are under our unit player command.
					else if (collisionUnit.IsTag(FSimTagManager.ControlUnitTagID))
					{
						failState = true;
					}
					else if (collisionUnit.IsTag(FSimTagManager.PushableTagID))
					{
						// The unit was pushable, so we can stop outselves and let it move.
						failState = true;
					}
					else if (collisionUnit.CanEverMove == false)
					{
						failState = true;
					}
					else
					{
						// Do a fancy knockback directional spazz.
						// We should only do this once per unit though.
						CollisionUnitKnockback(collisionUnit);
					}
				}
				
				if (failState)
				{
					SetState(States.Fail);
					return;
				}
				
				// Each non-failing unit collision reduces velocity by 20% (10, then 8, then 6.4);
				// once it drops below epsilon the slide succeeds.
				mVelocity *= 0.8f;
			}
			
			// Movement still goes through steering after a unit collision that did not fail.
			UpdateSteeringMovement(moveVec, mIgnoreUnitsPredicate);
		}
	} // OnUpdate()
	
	protected void CollisionUnitKnockback(FUnit collisionUnit)
	{
		// Its already got a knockback, so bail out.
		if (collisionUnit.ActionList.Exists( (x) => x is FUnitActionKnockBack )) { return; }
		
		// If the unit wasn't knocked back yet, then get knocked back.
		Vector3 tempDirection = (collisionUnit.SimPosition - Unit.SimPosition);
		// Flattened to XZ before normalizing, so height differences do not tilt the side test.
		tempDirection.y = 0.0f;
		tempDirection.Normalize();
		// The sign of the cross product's y shows which side of the path the hit unit is on. The
		// new direction is the knockback direction turned 40 degrees toward that side, not the
		// line between the two centres.
		if (Vector3.Cross(mDirection, tempDirection).y < 0.0f)
		{
			tempDirection = Quaternion.Euler(0.0f, -40.0f, 0.0f) * mDirection;
		}
		else
		{
			tempDirection = Quaternion.Euler(0.0f, 40.0f, 0.0f) * mDirection;
		}
		
		// For example, an original distance of 5 gives 2.5 to 3.5. The current, possibly reduced,
		// velocity is passed on with no stun.
		float knockbackDist = FRandom.Generic.RangeFloat(mOriginalDistance * 0.5f, mOriginalDistance * 0.7f);
		float knockbackStrength = FRandom.Generic.RangeFloat(mOriginalKnockBackStrength * 0.5f, mOriginalKnockBackStrength * 0.7f);
		collisionUnit.DoKnockBack(Unit.ID, knockbackStrength, tempDirection, knockbackDist, mVelocity, 0.0f, 0.0f);
	} // CollisionUnitKnockback()
	
	public override void OnDamageTaken(bool doDamageAnim, string reactAnimation)
	{
		if (doDamageAnim == false || string.IsNullOrEmpty(reactAnimation)) return;
		
		if (mState == States.Slide)
		{
			// Only change the animation if the unit's current non-blend animation is appropriate.
			string animName = Unit.GetCurrentAnimName(false);
			// During Slide only an Idle or Hit animation is replaced, so DeathThrow or Broken
			// keeps playing.
			if (animName != "Idle" && animName != "Hit") return;
			
			if (Unit.HasAnimation(reactAnimation))
			{
				mReactAnimationName = reactAnimation;
				Unit.PlayAnim(reactAnimation, ID, false, null);
			}
		} else {
			// Only change the animation if scheduled animation is appropriate.
			if (mReactAnimationName != "Idle" && mReactAnimationName != "Hit") return;
			
			mReactAnimationName = reactAnimation;
		}
	} // OnDamageTaken()
	
	// ---- Save and Load ---- //
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		// The field order must match LoadInternal. The react name is written with Write and read
		// back with ReadString.
		writer.WriteEnum<FUnitActionKnockBack.States>(mState);
		writer.Write(mInitiatingUnitID);
		writer.Write(mDirection);
		writer.Write(mOriginalDistance);
		writer.Write(mDistance);
		writer.Write(mVelocity);
		writer.Write(mStunTime);
		writer.Write(mStunStrength);
		writer.WriteRef<FUnit>(mKillingUnit);
		writer.WriteRef<FAttackInfo>(mAttackInfo);
		writer.WriteRef<FDeathParams>(mDeathParams);
		writer.Write(mReactAnimationName);
	} // SaveInternal()
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		mState = reader.ReadEnum<FUnitActionKnockBack.States>(FUnitActionKnockBack.States.None);
		mInitiatingUnitID = reader.ReadInt();
		mDirection = reader.ReadVector3();
		mOriginalDistance = reader.ReadFloat();
		mDistance = reader.ReadFloat();
		mVelocity = reader.ReadFloat();
		mStunTime = reader.ReadFloat();
		mStunStrength = reader.ReadFloat();
		mKillingUnit = reader.ReadRef<FUnit>();
		mAttackInfo = reader.ReadRef<FAttackInfo>();
		mDeathParams = reader.ReadRef<FDeathParams>();
		mReactAnimationName = reader.ReadString();
	} // LoadInternal()
}
