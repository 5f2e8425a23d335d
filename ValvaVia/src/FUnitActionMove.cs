/*
 * Moves a unit toward a target unit, a fixed position or a waypoint list, or along a steering
 * direction, as a state machine that OnUpdate advances once per call. The Path states ask the
 * world pathfinder for a route into mPath, Move walks that route waypoint by waypoint, and
 * SetState runs entry side effects that may redirect or veto a transition. User waypoints are
 * taken one at a time, and each becomes a fresh target with its own path. Whether the unit runs is
 * decided anew on every update. SaveInternal and LoadInternal persist the state in a fixed field
 * order.
 */
using TorneVik;
using UnityEngine;
using System;
using System.Collections.Generic;
using ValvaVia;

public class FUnitActionMove : FUnitAction
{
	[SaveEnum]
	public enum States
	{
		None,
		Path,
		PathWaitFrame,
		Move,
		Steering,
		Fail,
		Success,
	}
	protected States mState = States.None;
	public States State { get { return mState; } }

	protected bool mInRangeAtStart = false;

	public static float cNoTargetWalkDistanceLimit = 1f;
	public static float cTargetWalkDistanceLimit = 3f;

	public static float cRepathDistance = 1f;

	/*
	 * User interactable things
	 */
	protected int mTargetID = -1;
	/// <summary>
	/// Negative infinity marks "no target position"; the path constructor also uses it when given
	/// an empty waypoint list.
	/// </summary>
	protected Vector3 mTargetPosition = Vector3.negativeInfinity;
	/// <summary>
	/// Target unit position last used for pathing; NeedToRepath measures how far the target has
	/// drifted from it.
	/// </summary>
	protected Vector3 mLastTargetPosition = Vector3.negativeInfinity;
	protected float mRange;
	protected FPath mPath = new FPath();
	protected int mCurrentWaypointIndex = -1;
	/// <summary>
	/// Pending user waypoints. The Path state removes the first one each time and makes it the new
	/// target.
	/// </summary>
	protected FPath mUserPath = new FPath();
	public Vector3 FakeTargetPosition { get; set; }
	public Vector3 FakeTargetSurfaceNormal { get; set; } = Vector3.up;
	public Vector2 SteeringDir { get; set; } = Vector2.zero;
	public Vector3 SteeringDirWorld { get; set; } = Vector3.zero;

	protected bool mOnAUserWaypoint;
	public bool OnUserWaypoint { get { return mOnAUserWaypoint; } }
	public bool ForceOrthoLastMove { get; set; }
	/// <summary>
	/// Speed multiplier. It stays 1 for world-control units, and other units reroll it in the range
	/// 0.8 to 1.2 on every entry to Move.
	/// </summary>
	protected float mMovementSpeedVariance = 1f;

	/*
	 * Internal stuff.
	 */
	protected bool mCanRunNow;
	protected FMoveParameters mParameters;

	public override bool IsSuccess
	{
		get
		{
			if (mState == States.Success)
				return true;
			return false;
		}
	}

	public override bool IsFail
	{
		get
		{
			if (mState == States.Fail)
				return true;
			return false;
		}
	}

	public Vector3 TargetPosition { get { return GetTargetPosition(); } }

	public float Range { get { return mRange; } }

	public bool InRangeAtStart { get { return mInRangeAtStart; } }

	public FMoveParameters Parameters { get { return mParameters; } }

	public FUnitActionMove() : base() { }

	//Position Constructor
	public FUnitActionMove(FUnit unit, int commandID, int targetID, Vector3 targetPosition, float range, FMoveParameters parms) : base(unit, commandID)
	{
		SetTargetUnit(targetID);
		mTargetPosition = targetPosition;
		this.FakeTargetPosition = mTargetPosition;
		mRange = range;
		mParameters = parms;
		mPath.Clear();
	}

	//Path Constructor
	public FUnitActionMove(FUnit unit, int commandID, int targetID, List<Vector3> waypoints, bool userWaypoints, float range, FMoveParameters parms) : base(unit, commandID)
	{
		SetTargetUnit(targetID);
		mRange = range;

		mUserPath.Clear();
		mPath.Clear();
		if (userWaypoints == true)
		{
			mUserPath.AddWaypoints(waypoints);
			if (waypoints.Count > 0)
				mTargetPosition = waypoints[0];
			else
				mTargetPosition = Vector3.negativeInfinity;
		}
		else
		{
			mPath.AddWaypoints(waypoints);
			if (waypoints.Count > 0)
				mTargetPosition = waypoints[waypoints.Count - 1];
			else
				mTargetPosition = Vector3.negativeInfinity;
		}

		this.FakeTargetPosition = mTargetPosition;
		mParameters = parms;
	}

	//Steering constructor
	public FUnitActionMove(FUnit unit, int commandID, Vector2 steeringDir, Vector3 steeringDirWorld, FMoveParameters parms) : base(unit, commandID)
	{
		this.SteeringDir = steeringDir;
		this.SteeringDirWorld = steeringDirWorld;
		mParameters = parms;
	}

	public override void Dump(string indention, string indent, Action<string> log)
	{
		log(indention + "Move: ID=" + ID + ", CommandID=" + CommandID + ", State=" + mState + ", CurWPTIndex=" + mCurrentWaypointIndex +
			", Range=" + mRange + ", TargetID=" + mTargetID + ".");

		if (mParameters != null)
		{
			log(indention + "  Leash=" + mParameters.Leash + ", Patrol=" + mParameters.Patrol + ", Wander=" + mParameters.Wander +
				", Follow=" + mParameters.Follow + ", Steer=" + mParameters.Steering + ", CanWalk=" + mParameters.CanWalk + ", CanRun=" + mParameters.CanRun);
		}

		// A path is logged only when it has at least two waypoints.
		if (mPath != null && mPath.Waypoints != null && mPath.Waypoints.Count > 1)
		{
			int pathMax = mPath.Waypoints.Count;
			log(indention + "  Path: NumWaypoints=" + pathMax + ", Start=" + mPath.Waypoints[0] + ", End=" + mPath.Waypoints[pathMax - 1]);
		}
	}

	/// <summary>
	/// Snaps the route's final waypoint to the center of its tile. On an empty path it sets pos to
	/// zero and returns false.
	/// </summary>
	public bool GetLastValidTilePosition(ref Vector3 pos)
	{
		pos = Vector3.zero;
		if (mPath.NumberWaypoints > 0)
		{
			FPoint2 tilePos = FWorld.SimToTile(mPath.LastWaypoint);
			Vector3 tilePosSim = FWorld.TileCenterToSim(tilePos.x, tilePos.z);
			pos = tilePosSim;
			return true;
		}

		return false;
	}

	public Vector3 GetTargetPosition()
	{
		return mTargetPosition;
	}

	public override FUnit GetTargetUnit()
	{
		if (mTargetID < 0)
			return null;

		return Unit.World.GetUnit(mTargetID);
	}

	public override void RemoveTargetUnit()
	{
		mTargetID = -1;
	}

	/// <summary>
	/// Stores the current position of the new target as the repath baseline. It needs Unit to be
	/// set already, which the base constructor does.
	/// </summary>
	protected void SetTargetUnit(int newTargetID)
	{
		mTargetID = newTargetID;
		FUnit targetUnit = Unit.World.GetUnit(mTargetID);
		if (targetUnit != null)
			mLastTargetPosition = targetUnit.SimPosition;
	}

	/// <summary>
	/// Forces a fresh path search on the next update. The new target replaces any target already
	/// set.
	/// </summary>
	public void SetTarget(int targetID, Vector3 targetPos, float range)
	{
		SetTargetUnit(targetID);
		mTargetPosition = targetPos;
		mRange = range;

		SetState(States.Path);
	}

	public override bool GetIsLeash()
	{
		if (mParameters == null)
			return false;

		return mParameters.Leash;
	}

	/// <summary>
	/// Runs entry logic for the new state, then stores it. A false return means the transition was
	/// vetoed and replaced, and callers such as OnUpdate check this before calling UpdateMove.
	/// </summary>
	protected bool SetState(States newState)
	{
		switch (newState)
		{
			case States.Path:
			case States.PathWaitFrame:
			{
				bool isInCinematic = false;
				if (FApp.CinematicManager != null)
					isInCinematic = FApp.CinematicManager.InCinematicMode;

				// A buddy told to stay cannot start pathing outside a cinematic, so the move turns
				// into Fail.
				if (Unit.IsBuddy() && Unit.World.BuddyMode == FWorld.BuddyModes.Stay && isInCinematic == false)
				{
					SetState(States.Fail);
					return false;
				}
				break;
			}

			case States.Move:
			{
				if (Unit.IsAWorldControlUnit() == false)
					mMovementSpeedVariance = FRandom.Generic.RangeFloat(0.8f, 1.2f);

				mCurrentWaypointIndex = 0;
				// Units without the control tag skip leading waypoints on the tile they already
				// stand on. If every waypoint shares that tile, the index ends at Count, and the
				// next UpdateMove goes straight to OutOfWaypoints.
				if (Unit.IsTag(FSimTagManager.ControlUnitTagID) == false)
				{
					mCurrentWaypointIndex = 0;

					while (mCurrentWaypointIndex < mPath.Waypoints.Count)
					{
						if (FWorld.SimToTile(mPath.Waypoints[mCurrentWaypointIndex]) != this.Unit.TilePosition)
							break;
						mCurrentWaypointIndex++;
					}
				}
				else
				{
					if (mPath.Waypoints.Count > 1)
					{
						Vector3 p0 = mPath.Waypoints[0];
						Vector3 p1 = mPath.Waypoints[1];

						// The predicates below return true for the mover itself and for attack
						// dummies. When the mover is the solo, coop, escort or a player-control
						// unit, they also return true for any other unit of those kinds.
						bool sourceIsPassThrough = (this.Unit == Unit.World.SoloUnit || this.Unit == Unit.World.CoopUnit || this.Unit.IsTag(FSimTagManager.EscortUnitTagID) || this.Unit.IsAPlayerControlUnit());
						if (!FTileHelper.IsPathSegmentObstructed(Unit.World, Unit.SimPosition, p1,
							(FUnit u) =>
							{
								if (u == Unit)
									return true;
								if (u.IsTag(FSimTagManager.AttackDummyTagID))
									return true;

								if (sourceIsPassThrough == true)
								{
									if (u == Unit.World.SoloUnit || u == Unit.World.CoopUnit || u.IsTag(FSimTagManager.EscortUnitTagID) || u.IsAPlayerControlUnit())
										return true;
								}
								return false;
							}
						))
						{
							mPath.Waypoints[0] = Unit.SimPosition;
						}
						else
						{
							//only do this if we have to to avoid a bunch of pointless work.
							Vector3 vecP1 = p1 - Unit.SimPosition;
							Vector3 wayPointPosNew = Unit.SimPosition + 0.0001f * (vecP1);

							//now check next segment.
							Vector3 nextWay = vecP1;
							Vector3 wayPointPosNewEnd = Unit.SimPosition + 0.9999f * nextWay;

							if (!FTileHelper.IsPathSegmentObstructed(Unit.World, wayPointPosNew, wayPointPosNewEnd,
							(FUnit u) =>
							{
								if (u == Unit)
									return true;
								if (u.IsTag(FSimTagManager.AttackDummyTagID))
									return true;

								if (sourceIsPassThrough == true)
								{
									if (u == Unit.World.SoloUnit || u == Unit.World.CoopUnit || u.IsTag(FSimTagManager.EscortUnitTagID) || u.IsAPlayerControlUnit())
										return true;
								}
								return false;
							}
					))
							{
								mPath.Waypoints[0] = Unit.SimPosition;
							}
							else
							{
								// Projects the unit onto p0 to p1, but the dot product is a
								// distance that is clamped to at most 1 unit. For example, p0 at
								// the origin, p1 at (4,0,0) and the unit at (2.5,0,1) give 2.5,
								// which clamps to 1, so waypoint 0 becomes (1,0,0).
								Vector3 segmentDir = (p1 - p0).normalized;
								float dist = Mathf.Clamp01(Vector3.Dot(Unit.SimPosition - p0, segmentDir));
								mPath.Waypoints[0] = p0 + segmentDir * dist;
							}

						}
					}
				}
				break;
			}

			case States.Success:
			{
				if (mParameters.Steering == false)
				{
					// Reaching a user waypoint is not final while more remain; a successful
					// re-entry into Path replaces Success.
					if (mUserPath.NumberWaypoints > 0)
					{
						if (SetState(States.Path))
							return true;
					}

					if (mParameters.Patrol)
					{
						Unit.AI.DoNeedThink();
					}
				}

				break;
			}
		}

		mState = newState;
		return true;
	}

	public override void OnUpdate(float deltaTime)
	{
		if (IsQueuedForRemoval)
			return;

		if (!Unit.CanMove)
		{
			SetState(States.Fail);
			return;
		}

		if (mParameters == null)
		{
			SetState(States.Fail);
			return;
		}

		FUnit target = GetTargetUnit();

		// Player-control and escort units apply extra run rules; all other units simply run
		// whenever the parameters allow it.
		if (Unit.IsAPlayerControlUnit() || Unit.IsTag(FSimTagManager.EscortUnitTagID))
		{
			if (Unit.IsAWorldControlUnit())
			{
				if (Unit.WantsToRun && mParameters.CanRun)
				{
					if (Unit.Stamina < FUtil.Epsilon)
					{
						mCanRunNow = false;
					}
					else
					{
						// Once stamina is empty, running resumes only after it refills to a fifth
						// of the maximum. For example, with a maximum of 100, running restarts at
						// 20.
						if (mCanRunNow == false && Unit.Stamina >= Unit.MaximumStamina / 5f)
							mCanRunNow = true;
					}

					if (mCanRunNow)
					{
						// Running drains StaminaOverTime times 5 per second of deltaTime.
						Unit.SetStamina(Unit.Stamina - Unit.ProtoUnit.StaminaOverTime * 5f * deltaTime);
						if (Unit.Stamina < FUtil.Epsilon)
							mCanRunNow = false;
					}
				}
				else
					mCanRunNow = false;
			}
			else
			{
				if (mParameters.CanRun)
				{
					mCanRunNow = true;
				}
				else
				{
					//if AI unit and CTRL is holding shift
					if (Unit.IsAWorldControlUnit() == false)
						mCanRunNow = Unit.World.SoloUnit.GetIsRunning();
					else
						mCanRunNow = false;
				}
			}
		}
		else
		{
			mCanRunNow = mParameters.CanRun;
		}

		switch (mState)
		{
			default:
				break;

			case States.None:
				IsFirstUpdate = false;

				if (mParameters.Steering)
					SetState(States.Steering);
				else
				{
					if (mPath.NumberWaypoints > 0)
						SetState(States.Move);
					else if (mUserPath.NumberWaypoints > 0)
						SetState(States.Move);
					else
						SetState(States.Path);
				}
				break;

			case States.Steering:
				UpdateSteering(deltaTime);
				break;

			case States.Path:
			{
				// Flying units skip pathfinding and go straight to Move with whatever mPath holds.
				if (Unit.ProtoUnit.IsTag(FSimTagManager.FlyingTagID))
				{
					if (SetState(States.Move) == true)
					{
						UpdateMove(deltaTime);
						break;
					}
				}

				if (mUserPath.NumberWaypoints > 0)
				{
					// The next user waypoint is popped and becomes the target, so each user
					// waypoint gets its own path search.
					mTargetPosition = mUserPath.FirstWaypoint;
					mUserPath.RemoveWaypoint(0);
					FakeTargetPosition = mTargetPosition;
					CalcFakeTargetSurfaceNormal();
					mOnAUserWaypoint = true;
				}
				else if (target != null)
				{
					mTargetPosition = target.SimPosition;
					// Refreshing the baseline here is what stops NeedToRepath from firing again
					// until the target moves once more.
					mLastTargetPosition = mTargetPosition;
					FakeTargetPosition = mTargetPosition;
					CalcFakeTargetSurfaceNormal();
					mOnAUserWaypoint = false;
				}
				else
					mOnAUserWaypoint = false;

				// mPath is cleared and handed to FindPath. If it is still empty afterward, the
				// search counts as failed below.
				mPath.Clear();
				mCurrentWaypointIndex = -1;

				List<int> ignoreUnitIDs = GetIgnoreUnits();

				// Only player-control or escort units that are not world-control units ask
				// FindPath for a safe tile.
				bool useSafeTile = false;
				if (Unit.IsAPlayerControlUnit() || Unit.IsTag(FSimTagManager.EscortUnitTagID))
				{
					if (!Unit.IsAWorldControlUnit())
						useSafeTile = true;
				}

				FPather.PathResult result = Unit.World.FindPath(Unit, Unit.SimPosition, target, mTargetPosition, mRange, ignoreUnitIDs, mPath, this.ForceOrthoLastMove, useSafeTile, mParameters.SubtileEndpoint);

				switch (result)
				{
					// Already within range, so the move succeeds without walking and
					// InRangeAtStart records this.
					case FPather.PathResult.InRangeAtStart:
						mInRangeAtStart = true;
						SetState(States.Success);
						return;

					case FPather.PathResult.Complete:
						break;
				}


				if (mParameters.ZeroOutMaxRangeIfNotInRangeAtStart == true)
				{
					// Searches again with range 0, so the unit walks to the exact target. mRange
					// stays 0 for later success checks in UpdateMove and OutOfWaypoints.
					mRange = 0;
					result = Unit.World.FindPath(Unit, Unit.SimPosition, target, mTargetPosition, mRange, ignoreUnitIDs, mPath, this.ForceOrthoLastMove, useSafeTile, mParameters.SubtileEndpoint);
				}

				if (result == FPather.PathResult.None ||
					result == FPather.PathResult.Fail ||
					mPath.NumberWaypoints <= 0
				)
				{
					SetState(States.Fail);
					break;
				}

				// Moving in the same update that found the path keeps the unit from standing still
				// for a frame.
				if (SetState(States.Move))
					UpdateMove(deltaTime);
				break;
			}

			case States.PathWaitFrame:
			{
				// Same as Path, except it takes no user waypoint, does not refresh the target, and
				// does not clear mPath before searching.
				if (Unit.ProtoUnit.IsTag(FSimTagManager.FlyingTagID))
				{
					if (SetState(States.Move) == true)
					{
						UpdateMove(deltaTime);
						break;
					}
				}

				List<int> ignoreUnitIDs = GetIgnoreUnits();

				bool useSafeTile = false;
				if (Unit.IsAPlayerControlUnit() || Unit.IsTag(FSimTagManager.EscortUnitTagID))
				{
					if (!Unit.IsAWorldControlUnit())
						useSafeTile = true;
				}

				FPather.PathResult result = Unit.World.FindPath(Unit, Unit.SimPosition, target, mTargetPosition, mRange, ignoreUnitIDs, mPath, this.ForceOrthoLastMove, useSafeTile, mParameters.SubtileEndpoint);

				switch (result)
				{
					case FPather.PathResult.InRangeAtStart:
						mInRangeAtStart = true;
						SetState(States.Success);
						return;

					case FPather.PathResult.Complete:
						break;
				}


				if (mParameters.ZeroOutMaxRangeIfNotInRangeAtStart == true)
				{
					mRange = 0;
					result = Unit.World.FindPath(Unit, Unit.SimPosition, target, mTargetPosition, mRange, ignoreUnitIDs, mPath, this.ForceOrthoLastMove, useSafeTile, mParameters.SubtileEndpoint);
				}

				if (result == FPather.PathResult.None ||
					result == FPather.PathResult.Fail ||
					mPath.NumberWaypoints <= 0
				)
				{
					SetState(States.Fail);
					break;
				}

				if (SetState(States.Move))
					UpdateMove(deltaTime);
				break;
			}

			case States.Move:
				UpdateMove(deltaTime);
				break;
		}
	}

	/// <summary>
	/// Returns the unit IDs passed to FindPath. A non-player escort gets null, a mob gets a list
	/// holding only its target or null, and every other unit gets the world's main units.
	/// </summary>
	protected List<int> GetIgnoreUnits()
	{
		if (Unit.IsAPlayerControlUnit() == false && Unit.IsTag(FSimTagManager.EscortUnitTagID) == true)
			return null;

		FUnit target = GetTargetUnit();
		if (Unit.IsTag(FSimTagManager.MobTagID))
		{
			if (target != null)
			{
				List<int> ret = new List<int>();
				ret.Add(target.ID);
				return ret;
			}

			return null;
		}
		else
		{
			return Unit.World.MainUnitsAsInts;
		}
	}

	/// <summary>
	/// Per-unit version of GetIgnoreUnits for tile checks in UpdateMove, applied only to patrolling
	/// NPCs. Every other unit ignores nobody.
	/// </summary>
	protected bool IsIgnoreUnit(FUnit unit)
	{
		if (Unit.IsTag(FSimTagManager.NPCTagID) && mParameters != null && mParameters.Patrol)
		{
			if (Unit.IsAPlayerControlUnit() == false && Unit.IsTag(FSimTagManager.EscortUnitTagID) == true)
				return false;

			FUnit target = GetTargetUnit();
			if (Unit.IsTag(FSimTagManager.MobTagID))
			{
				if (target == unit)
				{
					return true;
				}

				return false;
			}
			else
			{
				if (Unit.World.MainUnits.Contains(unit))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Chooses walk or run speed and animation like UpdateMove, without the RunDistance rule. A
	/// false result from the base steering update fails the action.
	/// </summary>
	protected void UpdateSteering(float deltaTime)
	{
		float speed = Unit.GetWalkSpeed();
		string anim = Unit.GetEquippedItemAnimation("Walk");

		if (mCanRunNow)
		{
			float runSpeed = Unit.GetRunSpeed();
			if (runSpeed > 0)
			{
				string runAnim = Unit.GetEquippedItemAnimation("Run");
				if (string.IsNullOrEmpty(runAnim) == false && Unit.HasAnimation(runAnim) == true)
					anim = runAnim;

				speed = runSpeed;
			}
		}

		speed *= mMovementSpeedVariance;

		if (UpdateSteering(deltaTime, this.SteeringDir, this.SteeringDirWorld, anim, speed) == false)
		{
			SetState(States.Fail);
			return;
		}
	}

	/// <summary>
	/// Advances the unit along mPath by speed times deltaTime, possibly passing several waypoints
	/// in one call. Velocity ends up as this frame's displacement divided by deltaTime.
	/// </summary>
	protected void UpdateMove(float deltaTime)
	{
		Unit.Velocity = Vector3.zero;
		Vector3 curPos = Unit.SimPosition;
		FUnit target = null;

		// Completion is checked only when the current destination is not a user waypoint; user
		// waypoints finish through OutOfWaypoints.
		if (mOnAUserWaypoint == false)
		{
			target = GetTargetUnit();

			Vector3 targetPos = TargetPosition;
			Vector3 curPosition = Unit.SimPosition;
			float dist = (targetPos - curPosition).magnitude;

			if (target != null)
			{
				if (NeedToRepath() == true)
				{
					SetState(States.Path);
					return;
				}

				// A live target ends the move once it is within mRange, and the route does not
				// have to be finished.
				if (Unit.GetDistanceToUnit(target, mParameters.IgnoreObstructionRadius) <= mRange)
				{
					SetState(States.Success);
					return;
				}
			}
			else if (mCurrentWaypointIndex >= (mPath.NumberWaypoints - 1) && dist <= mRange)
			{
				SetState(States.Success);
				return;
			}
		}

		float walkAnimSpeed = -1f;
		float speed = Unit.GetWalkSpeed();
		string anim = Unit.GetEquippedItemAnimation("Walk");
		if (mCanRunNow)
		{
			bool isTargetInRange = true;
			// A negative RunDistance allows running at any distance. Zero blocks running, and a
			// positive value allows it only while a target unit is that close. A world-control
			// unit on a user waypoint with a current target may run regardless.
			if (isTargetInRange && mParameters.RunDistance >= 0)
			{
				if (mParameters.RunDistance > 0 && target != null)
				{
					if (Unit.GetDistanceToUnit(target) <= mParameters.RunDistance)
						isTargetInRange = true;
					else
						isTargetInRange = false;
				}
				else
					isTargetInRange = false;
			}

			if (isTargetInRange || (OnUserWaypoint == true && Unit.IsAWorldControlUnit() == true && Unit.GetCurrentTargetUnit() != null))
			{
				float runSpeed = Unit.GetRunSpeed();
				if (runSpeed > 0)
				{
					string runAnim = Unit.GetEquippedItemAnimation("Run");
					if (string.IsNullOrEmpty(runAnim) == false && Unit.HasAnimation(runAnim) == true)
						anim = runAnim;
					speed = runSpeed;
					walkAnimSpeed = Unit.GetRunAnimSpeed();
					// The run animation is scaled by how far the actual run speed differs from the
					// prototype's. For example, runSpeed 6 against a prototype 4 multiplies the
					// animation speed by 1.5.
					if (runSpeed != Unit.ProtoUnit.RunSpeed && Unit.ProtoUnit.RunSpeed > 0)
						walkAnimSpeed *= runSpeed / Unit.ProtoUnit.RunSpeed;
				}
			}
		}

		speed *= mMovementSpeedVariance;

		float animSpeedScale;
		if (walkAnimSpeed > 0)
			animSpeedScale = walkAnimSpeed * mMovementSpeedVariance;
		else
			animSpeedScale = speed / Unit.GetWalkSpeed();

		float moveDist = speed * deltaTime;
		// Zero speed or zero deltaTime would never make progress, so the action fails instead.
		if (moveDist <= 0)
		{
			SetState(States.Fail);
			return;
		}

		if (!Unit.IsPlayingAnim(anim))
			Unit.PlayAnim(anim, ID, true, null, true);

		Unit.SetAnimationSpeed(ID, animSpeedScale);

		while (moveDist > 0)
		{
			if (mCurrentWaypointIndex >= mPath.NumberWaypoints)
			{
				OutOfWaypoints();
				return;
			}

			Vector3 target3 = mPath.GetWaypoint(mCurrentWaypointIndex);
			FPoint2 targetTile = FWorld.SimToTile(target3);

			Vector3 move3 = target3 - Unit.SimPosition;
			// Distances are horizontal, but reaching a waypoint snaps to its full position, height
			// included.
			move3.y = 0;

			// With smoothing on, passability is checked on the tile one step ahead instead of the
			// waypoint's own tile.
			if (Unit.IsTag(FSimTagManager.ControlUnitTagID) == true && ValvaVia.FMeta.GameVariables != null && ValvaVia.FMeta.GameVariables.PatherWaypointSmoothing == true)
				targetTile = FWorld.SimToTile(Unit.SimPosition + moveDist * move3.normalized);

			if (!Unit.World.CheckTilePassability(targetTile, Unit, target, (FUnit u) =>
				{
					return IsIgnoreUnit(u);
				}
			))
			{
				// A blocked tile triggers a fresh path search on the next update; the unit does
				// not move any further this frame.
				SetState(States.Path);
				break;
			}

			if (Unit.IsAPlayerControlUnit() || Unit.IsTag(FSimTagManager.EscortUnitTagID))
			{
				if (!Unit.IsAWorldControlUnit())
				{
					FTile tile = Unit.World.GetTile(targetTile);
					if (tile != null)
					{
						// Player-side units stop outright in front of an active security camera
						// tile.
						if (tile.ActiveSecurityCamera == true)
						{
							Unit.DoStop();
							break;
						}
					}
				}
			}

			float move = move3.magnitude;
			if (move > float.Epsilon)
			{
				move3 *= (1.0f / move);
				Unit.FacePosition(target3);
				// Not enough distance to reach the waypoint, so the unit moves partway and the
				// frame ends here.
				if (moveDist < move)
				{
					Vector3 newPosition = Unit.SimPosition + moveDist * move3;
					Unit.SetSimPosition(newPosition);

					if (Unit.IsAWorldControlUnit() == true || mParameters.Patrol == true || IsCommand == true || mParameters.Follow == true)
						Unit.SetLeashPosition(newPosition);

					Unit.Velocity = (Unit.SimPosition - curPos) / deltaTime;
					return;
				}
			}

			// The waypoint is reached: snap to it, subtract its distance, and carry the remainder
			// on. For example, moveDist 1 with a waypoint 0.4 away leaves 0.6 for the next
			// waypoint.
			Unit.SetSimPosition(target3);
			if (Unit.IsAWorldControlUnit() == true || mParameters.Patrol == true || IsCommand == true)
				Unit.SetLeashPosition(Unit.SimPosition); //might need to revisit for patrols or friends/companions and stuff
			moveDist -= move;
			mCurrentWaypointIndex++;
		}

		Unit.Velocity = (Unit.SimPosition - curPos) / deltaTime;
	}


	/// <summary>
	/// Sums the horizontal lengths of the route from the current waypoint onward, not counting the
	/// leg from the unit to that waypoint. On the last waypoint it uses the straight distance to
	/// TargetPosition instead. Past the end it calls OutOfWaypoints, which can change state.
	/// </summary>
	public bool DistanceToTarget(out float distance)
	{
		bool ret = false;
		distance = 0;

		if (mCurrentWaypointIndex >= mPath.NumberWaypoints)
		{
			OutOfWaypoints();
			return ret;
		}

		Vector3 lastWaypoint = mPath.GetWaypoint(mCurrentWaypointIndex);
		for (int i = mCurrentWaypointIndex + 1; i < mPath.NumberWaypoints; ++i)
		{
			Vector3 curWaypoint = mPath.GetWaypoint(i);
			distance += Dist2D.PointPoint(lastWaypoint, curWaypoint);
			lastWaypoint = curWaypoint;
			ret = true;
		}

		if (mPath.NumberWaypoints > 0 && mCurrentWaypointIndex + 1 == mPath.NumberWaypoints)
		{
			//last waypoint
			ret = true;
			distance = (Unit.SimPosition - TargetPosition).magnitude;
		}

		return ret;
	}

	protected bool NeedToRepath()
	{
		if (mTargetID < 0)
			return false;

		FUnit unit = Unit.World.GetUnit(mTargetID);
		if (unit == null)
			return false;

		// Compares the squared horizontal drift to cRepathDistance, so with the value 1 the
		// threshold is 1 unit of horizontal movement.
		if (FUtil.sqrMagnitudeXZ((unit.SimPosition - mLastTargetPosition)) > FUnitActionMove.cRepathDistance)
			return true;

		return false;
	}

	/// <summary>
	/// Checked in order: more user waypoints or a moved target means a new path; otherwise an empty
	/// path fails, and a final waypoint within mRange succeeds.
	/// </summary>
	protected void OutOfWaypoints()
	{
		if (mUserPath.NumberWaypoints > 0)
		{
			SetState(States.Path);
			return;
		}

		if (NeedToRepath() == true)
		{
			SetState(States.Path);
			return;
		}

		if (mPath.NumberWaypoints <= 0)
		{
			SetState(States.Fail);
			return;
		}

		if (((mPath.LastWaypoint - Unit.SimPosition).magnitude <= mRange))
		{
			SetState(States.Success);
			return;
		}

		SetState(States.Fail);
	}

	protected void CalcFakeTargetSurfaceNormal()
	{
		FakeTargetSurfaceNormal = Vector3.up;
	}

	public override void QueueForRemoval()
	{
		base.QueueForRemoval();
		if (FApp.PageWorld != null && Unit.IsAWorldControlUnit())
			FApp.PageWorld.RemoveTapIndicator();
	}

	public override void ActionFinished()
	{
		if (FApp.PageWorld != null && Unit.IsAWorldControlUnit())
			FApp.PageWorld.RemoveTapIndicator();
	}

	/// <summary>
	/// The write order must match LoadInternal exactly. SteeringDirWorld, mParameters and
	/// mCanRunNow are not part of this record.
	/// </summary>
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.WriteEnum<States>(mState);
		writer.Write(mInRangeAtStart);
		writer.Write(mTargetID);
		writer.Write(mTargetPosition);
		writer.Write(mLastTargetPosition);
		writer.Write(mRange);
		FSaveRef.WriteRef<FPath>(writer, mPath);
		writer.Write(mCurrentWaypointIndex);
		FSaveRef.WriteRef<FPath>(writer, mUserPath);
		writer.Write(this.FakeTargetPosition);
		writer.Write(this.FakeTargetSurfaceNormal);
		writer.Write(this.SteeringDir);
		writer.Write(mMovementSpeedVariance);
		writer.Write(mOnAUserWaypoint);
		writer.Write(this.ForceOrthoLastMove);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mState = reader.ReadEnum<States>(States.None);
		mInRangeAtStart = reader.ReadBool();
		mTargetID = reader.ReadInt();
		mTargetPosition = reader.ReadVector3();
		mLastTargetPosition = reader.ReadVector3();
		mRange = reader.ReadFloat();
		mPath = FSaveRef.ReadRef<FPath>(reader, null);
		mCurrentWaypointIndex = reader.ReadInt();
		mUserPath = FSaveRef.ReadRef<FPath>(reader, null);
		this.FakeTargetPosition = reader.ReadVector3();
		this.FakeTargetSurfaceNormal = reader.ReadVector3();
		this.SteeringDir = reader.ReadVector2();
		mMovementSpeedVariance = reader.ReadFloat();
		mOnAUserWaypoint = reader.ReadBool();
		this.ForceOrthoLastMove = reader.ReadBool();
	}
}
