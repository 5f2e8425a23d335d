/*
 * Drives a unit in a straight-line charge. Start picks a direction, by default toward the
 * best-aligned visible enemy, then either powers up (ChargeUp, re-aiming for a limited time) or
 * moves at once. Move advances each frame at a speed shaped by CalculateVelocity and hits each
 * unit met once with the spell, recording IDs in mUnitsAffected. It stops on terrain, on a unit
 * that cannot be pushed aside, or past MaxDistance. TransitionOut then plays an exit animation or,
 * if the charge went only a short way, sends the unit to a fallback zone; Success may ask the AI
 * to think again.
 */
using UnityEngine;
using System.Collections.Generic;

[SaveVersion(3)]
public class FUnitActionCharge : FUnitAction
{
	[SaveEnum]
	public enum States
	{
		None,
		Start,
		ChargeUp,
		Move,
		TransitionOut,
		Success,
		Fail
	}

	public enum CollisionResult
	{
		None,
		CollisionTerrain,
		CollisionUnit
	}

	protected States mState;

	protected float mSpeed;

	protected float mDistanceTraveled;

	protected bool mForcedDirection;

	protected FSpell mSpell;

	protected float mChargeUpRemaining;

	/// <summary>
	/// Counts down from VelocityTime while moving; CalculateVelocity uses the time spent to ramp
	/// speed up.
	/// </summary>
	protected float mVelocityTimer;

	protected Vector3 mDirection = Vector3.zero;

	/// <summary>
	/// IDs of units already hit, so a unit touched over several frames takes the spell only once.
	/// </summary>
	protected List<int> mUnitsAffected = new List<int>();

	public override bool IsSuccess => mState == States.Success;

	public override bool IsFail => mState == States.Fail;

	public override bool IsComplete => IsFail || IsSuccess;

	public FUnitActionParamsCharge ChargeParams
	{
		get
		{
			return base.ActionParams as FUnitActionParamsCharge;
		}
		protected set
		{
			base.ActionParams = value;
		}
	}

	protected System.Predicate<FUnit> mIgnoreUnitsPredicate = (FUnit u) => false;

	public FUnitActionCharge()
	{
	}

	public FUnitActionCharge(FUnit unit, int commandID, FSpell spell)
		: base(unit, commandID)
	{
		mSpell = spell;
		ActionParams = FUnitActionParamsManager.GetUnitActionParams<FUnitActionParamsCharge>(spell.ActionParams, spell.ActionType);
	}

	public override void Dump(string indention, string indent, System.Action<string> log)
	{
		log(indention + "Charge: ID=" + ID + ", State=" + mState);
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
	/// Call before the first update: a forced direction skips target search in Start and re-aiming
	/// in ChargeUp.
	/// </summary>
	public void ForceDirection(Vector3 direction)
	{
		this.mDirection = direction;
		this.mForcedDirection = true;
	}

	protected void SetState(States newState)
	{
		mState = newState;
		switch (newState)
		{
		case States.Start:
			if (!mForcedDirection)
			{
				FindChargeTarget(Unit, ChargeParams, mSpell.MaximumRange, out mDirection);
			}
			Unit.FaceDirectionNew(mDirection);
			mVelocityTimer = ChargeParams.VelocityTime;
			// Power-up runs only when both a power-up time and a valid power-up animation are set;
			// otherwise the charge moves at once.
			if (mSpell.PowerUpTime > 0f && FCoreUtil.Valid(mSpell.PowerUpAnim))
			{
				SetState(States.ChargeUp);
			}
			else
			{
				SetState(States.Move);
			}
			break;
		case States.ChargeUp:
			if (Unit.HasAnimation(mSpell.PowerUpAnim))
			{
				Unit.PlayAnim(mSpell.PowerUpAnim, ID);
			}
			if (FCoreUtil.Valid(mSpell.PowerUpFx))
			{
				Unit.SpawnImpactEffect(mSpell.PowerUpFx);
			}
			mChargeUpRemaining = mSpell.PowerUpTime;
			break;
		case States.Move:
			mSpeed = Unit.ProtoUnit.RunSpeed;
			if (Unit.HasAnimation("Charge"))
			{
				Unit.PlayAnim("Charge", ID);
			}
			else if (Unit.HasAnimation("Run"))
			{
				Unit.PlayAnim("Run", ID);
			}
			else if (Unit.HasAnimation("Walk"))
			{
				Unit.PlayAnim("Walk", ID);
			}
			else
			{
				SetState(States.Fail);
			}
			break;
		// A short charge may hand off to the emergency fallback move and finish straight away.
		// Otherwise the exit animation plays only if the unit has it for its current facing, else
		// the charge succeeds at once.
		case States.TransitionOut:
		{
			bool flag = true;
			if (DoEmergencyFallback())
			{
				SetState(States.Success);
				break;
			}
			FAnim2DSet animSet = Unit.AnimDef.GetAnimSet(FAnim2DDefManager.GetAnimTypeID("ChargeTransitionOut"));
			if (animSet != null)
			{
				FAnim2DEntry.AnimFacing facing = Unit.Facing;
				if (animSet.GetAnimEntryByFacing(facing) != null)
				{
					flag = false;
					Unit.PlayAnim("ChargeTransitionOut", ID, false);
				}
			}
			if (flag)
			{
				SetState(States.Success);
			}
			break;
		}
		case States.Success:
			if (ChargeParams != null && ChargeParams.ResetThinkWhenDone)
			{
				Unit?.AI?.DoNeedThink();
			}
			break;
		}
	}

	/// <summary>
	/// Active only when the charge covered less than MaxDistanceForEmergencyFallback (0 turns it
	/// off). It finds the tile of the FallbackMove zone nearest the unit, then stops the unit,
	/// finishes its cooldowns and orders a move there. It returns false when there is no world,
	/// zone or tile.
	/// </summary>
	protected bool DoEmergencyFallback()
	{
		if (!WithinEmergencyFallbackDistance())
		{
			return false;
		}
		if (Unit.World == null)
		{
			return false;
		}
		FZone zone = Unit.World.GetZone("FallbackMove");
		if (zone == null)
		{
			return false;
		}
		List<FPoint2> list = FListPool<FPoint2>.Get();
		try
		{
			zone.GetTiles(list);
			if (list.Count == 0)
			{
				return false;
			}
			float num = float.PositiveInfinity;
			Vector3 zero = Vector3.zero;
			bool result = false;
			for (int i = 0; i < list.Count; i++)
			{
				FPoint2 fPoint = list[i];
				Vector3 vector = FWorld.TileCenterToSim(fPoint.x, fPoint.z);
				float distanceToPoint = Unit.GetDistanceToPoint(vector);
				if (distanceToPoint < num)
				{
					result = true;
					num = distanceToPoint;
					zero = vector;
				}
			}
			if (result)
			{
				Unit.DoStop();
				Unit.FinishAllCooldowns();
				Unit.DoMove(-1, null, zero, 2f);
				return true;
			}
			return false;
		}
		finally
		{
			FListPool<FPoint2>.Release(list);
		}
	}

	public override void OnUpdate(float deltaTime)
	{
		if (IsComplete || IsQueuedForRemoval)
		{
			return;
		}
		if (IsFirstUpdate)
		{
			IsFirstUpdate = false;
			SetState(States.Start);
		}
		switch (mState)
		{
		case States.ChargeUp:
			if (!mForcedDirection)
			{
				FindChargeTarget(Unit, ChargeParams, mSpell.MaximumRange, out mDirection);
				// Re-aiming lasts only while time spent powering up is within MaxFaceTargetTime:
				// with PowerUpTime 1 and MaxFaceTargetTime 0.3 the unit tracks its target for 0.3
				// s, then the direction locks. A negative limit locks it on the first update.
				if (ChargeParams.MaxFaceTargetTime >= 0f && mSpell.PowerUpTime - mChargeUpRemaining <= ChargeParams.MaxFaceTargetTime)
				{
					Unit.FaceDirectionNew(mDirection);
				}
				else
				{
					mForcedDirection = true;
				}
			}
			mChargeUpRemaining -= deltaTime;
			if (mChargeUpRemaining <= 0f)
			{
				SetState(States.Move);
			}
			break;
		case States.Move:
		{
			// Projects this frame's step and collects any units it would run into, using the
			// predicate that ignores no unit.
			float num = CalculateVelocity() * deltaTime;
			Vector3 vector = mDirection * num;
			vector += Unit.SimPosition;
			List<FUnit> units = new List<FUnit>();
			FWorld.UnitCollisionResult unitCollisionResult = Unit.World.ProjectForCollisions(this, Unit, Unit.SimPosition, vector, 0f, true, units, mIgnoreUnitsPredicate, false);
			if (unitCollisionResult == FWorld.UnitCollisionResult.CollisionTerrain)
			{
				if (ChargeParams.SecondaryCollision != null && ChargeParams.SecondaryCollision.CollideTerrain)
				{
					TrySecondaryCollision(null);
				}
				SetState(States.TransitionOut);
				break;
			}
			bool flag = false;
			if (unitCollisionResult == FWorld.UnitCollisionResult.CollisionUnit)
			{
				for (int i = 0; i < units.Count; i++)
				{
					FUnit fUnit = units[i];
					// A unit already hit is not hit again, but it still halts the charge if it is
					// a blocker: alive and either unable to move, pushable or an NPC.
					if (mUnitsAffected.Contains(fUnit.ID))
					{
						if (fUnit.IsAliveAndWell && (!fUnit.CanEverMove || fUnit.IsTag(FSimTagManager.PushableTagID) || fUnit.IsTag(FSimTagManager.NPCTagID)))
						{
							flag = true;
						}
						continue;
					}
					Unit.DoSpellOn(mSpell, fUnit);
					TrySecondaryCollision(fUnit);
					mUnitsAffected.Add(fUnit.ID);
					if (fUnit.IsAliveAndWell && (!fUnit.CanEverMove || fUnit.IsTag(FSimTagManager.PushableTagID) || fUnit.IsTag(FSimTagManager.NPCTagID)))
					{
						TrySecondaryCollision(null);
						flag = true;
					}
				}
			}
			if (flag)
			{
				SetState(States.TransitionOut);
				break;
			}
			UpdateSteeringMovement(mDirection * num, mIgnoreUnitsPredicate);
			// Distance grows by the planned step, so MaxDistance limits the path attempted rather
			// than measured movement.
			mDistanceTraveled += num;
			if (mDistanceTraveled > ChargeParams.MaxDistance)
			{
				SetState(States.TransitionOut);
			}
			else if (mVelocityTimer > 0f)
			{
				mVelocityTimer -= deltaTime;
			}
			break;
		}
		case States.TransitionOut:
			if (!Unit.IsPlayingAnim("ChargeTransitionOut"))
			{
				SetState(States.Success);
			}
			break;
		}
	}

	protected bool WithinEmergencyFallbackDistance()
	{
		if (ChargeParams == null)
		{
			return false;
		}
		if (ChargeParams.MaxDistanceForEmergencyFallback == 0f)
		{
			return false;
		}
		return mDistanceTraveled < ChargeParams.MaxDistanceForEmergencyFallback;
	}

	/// <summary>
	/// A null unit stands for the charge being halted. It applies the secondary effects with no
	/// target unless the emergency fallback will take over. With a unit, effects apply only if its
	/// tags match, and nothing applies when Tags is null.
	/// </summary>
	protected void TrySecondaryCollision(FUnit collisionUnit)
	{
		if (collisionUnit == null && WithinEmergencyFallbackDistance())
		{
			return;
		}
		if (ChargeParams.SecondaryCollision != null)
		{
			bool flag = false;
			if (collisionUnit == null)
			{
				flag = true;
			}
			else if (ChargeParams.SecondaryCollision.Tags != null)
			{
				ChargeParams.SecondaryCollision.Tags.ResetCurrentTagIndex();
				flag = collisionUnit.IsTags(Unit.Player, Unit, ChargeParams.SecondaryCollision.Tags, null);
			}
			if (flag)
			{
				FContext context = FContext.Get();
				context.Source = Unit;
				context.Target = collisionUnit;
				context.World = Unit.World;
				FSpellTargetData target = FSpellTargetData.Get();
				if (collisionUnit != null)
				{
					target.AddTarget(collisionUnit.SimID, collisionUnit.World);
				}
				target.SourceID = Unit.SimID;
				ChargeParams.SecondaryCollision.Effects.Apply(context, target);
			}
		}
	}

	/// <summary>
	/// Starts from the unit's forward direction and keeps the candidate with the smallest angle
	/// within AngleLimit that has a clear line from the unit. A larger angle may replace a current
	/// best tagged as an attack dummy. Off-screen candidates are skipped when IgnoreOffscreen is
	/// set, as are candidates at the unit's own position. Returns null with chargeDirection still
	/// forward when none qualifies.
	/// </summary>
	public static FUnit FindChargeTarget(FUnit unit, FUnitActionParamsCharge prams, float radius, out Vector3 chargeDirection, bool useBasicAttackableTargetValdation = false)
	{
		Vector3 simPosition = unit.SimPosition;
		Vector3 forward = unit.Forward;
		float angleLimit = prams.AngleLimit;
		chargeDirection = forward;
		List<FUnit> list = new List<FUnit>();
		System.Func<FUnit, bool> unitFilter = AttackableChargeTargetValidation;
		if (useBasicAttackableTargetValdation)
		{
			unitFilter = FUnitAction.BasicAttackableTargetValidation;
		}
		unit.World.GetUnitsByWorldPosition(false, unit.Player, FPlayer.Alliances.Enemy, simPosition, radius, unitFilter, null, list);
		FUnit result = null;
		float num = float.MaxValue;
		List<FUnit> list2 = new List<FUnit>();
		for (int i = 0; i < list.Count; i++)
		{
			FUnit fUnit = list[i];
			Vector3 normalized = fUnit.SimPosition - simPosition;
			if ((!unit.World.IsUnitOnScreen(fUnit) && prams.IgnoreOffscreen) || FUtil.sqrMagnitudeXZ(normalized) < FUtil.Epsilon)
			{
				continue;
			}
			normalized.Normalize();
			float num2 = Vector3.Angle(forward, normalized);
			if (num2 > angleLimit || (num2 > num && !result.IsTag(FSimTagManager.AttackDummyTagID)))
			{
				continue;
			}
			list2.Clear();
			prams.CollisionIgnoreTags.ResetCurrentTagIndex();
			unit.World.GetUnitsByTags(unit.Player, unit, prams.CollisionIgnoreTags, null, false, list2);
			if (!list2.Contains(unit))
			{
				list2.Add(unit);
			}
			if (!list2.Contains(fUnit))
			{
				list2.Add(fUnit);
			}
			FTile collisionCoord = null;
			int dstUnitID = -1;
			if (!unit.World.CheckForCollision(unit.SimPosition, fUnit.SimPosition, 0.1f, 0.1f, true, false, list2, out collisionCoord, out dstUnitID))
			{
				result = fUnit;
				num = num2;
				chargeDirection = normalized;
			}
		}
		return result;
	}

	/// <summary>
	/// Speed scales with the share of VelocityTime spent: VelocityTime 1 with 0.5 s left gives 0.5,
	/// so Linear yields half speed and Quadratic a quarter. At a share near zero full speed is
	/// returned.
	/// </summary>
	public float CalculateVelocity()
	{
		float num = (ChargeParams.VelocityTime - mVelocityTimer) / ChargeParams.VelocityTime;
		if (num < float.Epsilon)
		{
			return mSpeed;
		}
		switch (ChargeParams.VelocityFunction)
		{
		case FUnitActionParamsCharge.VelocityFunc.Constant:
			return mSpeed;
		case FUnitActionParamsCharge.VelocityFunc.Linear:
			return mSpeed * num;
		case FUnitActionParamsCharge.VelocityFunc.Quadratic:
			return mSpeed * num * num;
		default:
			return mSpeed;
		}
	}

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(mState);
        writer.Write(mDirection);
        writer.Write(mSpeed);
        writer.Write(mDistanceTraveled);
        writer.Write(mVelocityTimer);
        FSaveRef.WriteRef(writer, ChargeParams);
        FSaveRef.WriteRef(writer, mSpell);
        writer.Write(mChargeUpRemaining);
        writer.Write(mForcedDirection);
        writer.Write(mUnitsAffected);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mState = reader.ReadEnum(States.None);
        mDirection = reader.ReadVector3();
        mSpeed = reader.ReadFloat();
        mDistanceTraveled = reader.ReadFloat();
        mVelocityTimer = reader.ReadFloat();
        ChargeParams = FSaveRef.ReadRef<FUnitActionParamsCharge>(reader);
        // Saves before version 3 hold neither the spell nor the charge-up, aim and hit state.
        if (reader.GetVersion(typeof(FUnitActionCharge)) >= 3)
        {
            mSpell = FSaveRef.ReadRef<FSpell>(reader);
            mChargeUpRemaining = reader.ReadFloat();
            mForcedDirection = reader.ReadBool();
            mUnitsAffected = reader.ReadIntList();
        }
    }

	/// <summary>
	/// Beyond the basic attackable check, buddy units are never chosen as charge targets.
	/// </summary>
	public static bool AttackableChargeTargetValidation(FUnit unit)
	{
		if (!BasicAttackableTargetValidation(unit))
		{
			return false;
		}
		if (unit.IsBuddy())
		{
			return false;
		}
		return true;
	}
}
