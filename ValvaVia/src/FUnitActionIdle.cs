/*
 * Drives a unit's idle animations as a small state machine that never completes by itself, since
 * IsSuccess and IsFail are always false. The first OnUpdate enters Start or Idle. While in Idle,
 * OnUpdate advances two timers: the idle timeout calls Unit.DoThink, and the bored timeout either
 * starts a pending special animation or flags a bored animation. Animation loop and end tags go
 * through HandleLoopTag, which moves the action back to Idle or into Special or Bored. Damage,
 * dodge, talk, hitpoint and gear events switch animations through SetState, which plays the
 * animation for each transition.
 */
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionIdle : FUnitAction {
	[SaveEnum]
	public enum States {
		None,
		Start,
		Idle,
		Special,
		Bored,
		Damage,
		Dodge,
		Talk,
	}
	
	// ---- Data ---- //
	public FUnitActionIdle.States State { get { return mState; } }
	/// <summary>
	/// Stays None until the first OnUpdate picks Start or Idle.
	/// </summary>
	protected FUnitActionIdle.States mState = States.None;
	protected float mIdleTimer = 0.0f;
	/// <summary>
	/// A negative value (-1 from CalculateIdleTimeout) turns off the periodic DoThink in OnUpdate.
	/// </summary>
	protected float mIdleTimeout = 0.0f;
	protected float mBoredTimeout = 0.0f;
	protected float mBoredTimer = 0.0f;
	/// <summary>
	/// Set when the bored timer expires with no special pending, or by ForceBoredAnimation; the
	/// next loop tag reads it and switches to Bored.
	/// </summary>
	protected bool mDoBored = false;
	/// <summary>
	/// While true, a Special state is kept across loop tags instead of returning to Idle.
	/// </summary>
	protected bool mSpecialAnimationHold = false;
	protected string mCurrentAnimationName = "";
	protected string mSpecialAnimationName = "";
	/// <summary>
	/// -1 means no owner; StopSpecialAnimation only ends a special whose ID matches.
	/// </summary>
	protected int mSpecialAnimationUnitID = -1;
	/// <summary>
	/// Filled by OnDamageTaken; when empty, GetDamageAnimationName uses "Hit". It is not saved.
	/// </summary>
	protected string mDamageAnimationName = "";
	
	// ---- Accessors ---- //
	public override bool IsSuccess { get { return false; } }
	public override bool IsFail { get { return false; } }
	
	// ---- Constructor ---- //
	public FUnitActionIdle() { }
	public FUnitActionIdle(FUnit unit, int commandID)
									: base(unit, commandID) { }
	public override void Dump(string indention, string indent, System.Action<string> log)
	{
		log(indention + "Idle: " + "Anim=" + mCurrentAnimationName + ", State=" + mState + ", IdleTimer=" + mIdleTimer.ToString("F3") + ", IdleTimeout=" + mIdleTimeout.ToString("F3") + ", " + ", BrdTimer=" + mBoredTimer.ToString("F3") + ", BrdTimeout=" + mBoredTimeout.ToString("F3") + ", DmgAnim=" + mDamageAnimationName + ", SpecAnim=" + mSpecialAnimationName + ", SpecActionUID=" + mSpecialAnimationUnitID + ", Hold=" + mSpecialAnimationHold.ToString() + ".");
	} // Dump()
	
	// ---- Methods ---- //
	public override void OnAddedToUnit(FUnit unit)
	{
		if (unit != null)
		{
			bool animLoops = false;
			// A spawn animation is played with animLoops left false; the idle animation uses the
			// prototype's loop setting.
			if (CanPlaySpawnAnimation())
			{
				mCurrentAnimationName = Unit.ProtoUnit.SpawnAnimation;
			}
			else
			{
				mCurrentAnimationName = GetIdleAnimationName();
				animLoops = unit.ProtoUnit.IdleAnimationLoops;
			}
			
			// Skipping a name that is already playing keeps the animation from restarting.
			if (unit.IsPlayingAnim(mCurrentAnimationName) == false)
			{
				unit.PlayAnim(mCurrentAnimationName, ID, animLoops);
			}
		}
	}
	
	public bool CanPlaySpawnAnimation()
	{
		// The spawn animation needs a non-empty name and a cleared PlayedSpawnAnimation flag;
		// SetState(Start) sets that flag, so the spawn animation plays at most once.
		return string.IsNullOrEmpty(Unit.ProtoUnit.SpawnAnimation) == false && Unit.PlayedSpawnAnimation == false;
	}
	public string GetStartAnimationName()
	{
		if (CanPlaySpawnAnimation())
		{
			return Unit.ProtoUnit.SpawnAnimation;
		}
		return Unit.GetEquippedItemAnimation("Start");
	}
	
	public string GetIdleAnimationName()
	{
		// For example, max 7 gives threshold ceil(3.5) = 4, so 4 or fewer hitpoints selects the
		// hurt idle. The max > 1 check means a unit with 1 max hitpoint never uses it.
		int threshold = Mathf.CeilToInt(Unit.MaximumHitpoints.Value / 2.0f);
		if (Unit.MaximumHitpoints.Value > 1.0f && Unit.Hitpoints <= threshold)
		{
			string equippedAnim = Unit.GetEquippedItemAnimation("IdleHurt");
			if (string.IsNullOrEmpty(equippedAnim) == false && Unit.HasAnimation(equippedAnim) == true)
			{
				return equippedAnim;
			}
		}
		
		// Reached only when no usable hurt idle was found, so a hurt idle takes priority over
		// "Broken".
		if (Unit.AI != null)
		{
			FLogicChunkBreakable breakable = Unit.AI.GetOneLogicChunk<FLogicChunkBreakable>();
			if (breakable != null && breakable.State == FLogicChunkBreakable.eState.Broken)
			{
				return "Broken";
			}
		}
		
		return Unit.GetEquippedItemAnimation("Idle");
	}
	public string GetBoredAnimationName()
	{
		return Unit.GetEquippedItemAnimation("Bored");
	}
	
	public string GetTalkAnimationName()
	{
		return Unit.GetEquippedItemAnimation("Talk");
	}
	
	public string GetDamageAnimationName()
	{
		// A react animation passed in through OnDamageTaken is still resolved through the
		// equipped-item lookup.
		if (string.IsNullOrEmpty(mDamageAnimationName) == false)
		{
			return Unit.GetEquippedItemAnimation(mDamageAnimationName);
		}
		else
		{
			return Unit.GetEquippedItemAnimation("Hit");
		}
	}
	public string GetDodgeAnimationName()
	{
		return Unit.GetEquippedItemAnimation("Dodge");
	}
	public string GetDeathAnimationName()
	{
		return Unit.GetEquippedItemAnimation("Death");
	}
	
	public float CalculateIdleTimeout()
	{
		float baseTimeout = Unit.ProtoUnit.IdleTimeout;
		// Units with buddy AI use their own base timeout.
		if (Unit.AI is FUnitAIBuddy)
		{
			baseTimeout = Unit.ProtoUnit.BuddyIdleTimeout;
		}
		
		// A negative base means "never" and returns -1. A variance below epsilon returns the base
		// value unchanged.
		if (baseTimeout < 0.0f)
		{
			return -1.0f;
		}
		else if (Unit.ProtoUnit.IdleTimeoutVariance < FUtil.Epsilon)
		{
			return baseTimeout;
		}
		
		// The variance is the full width. For example, base 10 and variance 4 give a value in [8,
		// 12].
		float variance = Unit.ProtoUnit.IdleTimeoutVariance / 2.0f;
		return baseTimeout + FRandom.Generic.RangeFloat(-variance, variance);
	}
	
	/// <summary>
	/// Uses the same negative and variance rules as CalculateIdleTimeout, without the buddy
	/// override.
	/// </summary>
	public float CalculateBoredTimeout()
	{
		if (Unit.ProtoUnit.BoredTimeout < 0.0f)
		{
			return -1.0f;
		}
		else if (Unit.ProtoUnit.BoredTimeoutVariance < FUtil.Epsilon)
		{
			return Unit.ProtoUnit.BoredTimeout;
		}
		
		float variance = Unit.ProtoUnit.BoredTimeoutVariance / 2.0f;
		return Unit.ProtoUnit.BoredTimeout + FRandom.Generic.RangeFloat(-variance, variance);
	}
	/// <summary>
	/// Talk, Damage and Dodge return early when the unit lacks the animation, which leaves mState
	/// unchanged. Bored still sets mState when its animation is missing.
	/// </summary>
	protected void SetState(FUnitActionIdle.States newState)
	{
		switch (newState)
		{
		case States.Start:
			mIdleTimer = 0.0f;
			mBoredTimer = 0.0f;
			mCurrentAnimationName = GetStartAnimationName();
			Unit.PlayAnim(mCurrentAnimationName, ID);
			// Set even when the start animation was not the spawn one.
			Unit.PlayedSpawnAnimation = true;
			break;
		case States.Idle:
			// Entering Idle drops any pending special animation and rerolls both timeouts.
			mSpecialAnimationName = "";
			mSpecialAnimationUnitID = -1;
			mSpecialAnimationHold = false;
			
			mIdleTimer = 0.0f;
			mIdleTimeout = CalculateIdleTimeout();
			mBoredTimer = 0.0f;
			mBoredTimeout = CalculateBoredTimeout();
			
			mCurrentAnimationName = GetIdleAnimationName();
			if (Unit.IsPlayingAnim(mCurrentAnimationName) == false)
			{
				Unit.PlayAnim(mCurrentAnimationName, ID, Unit.ProtoUnit.IdleAnimationLoops);
			}
			break;
		case States.Special:
			mCurrentAnimationName = mSpecialAnimationName;
			Unit.PlayAnim(mCurrentAnimationName, ID);
			break;
		case States.Bored:
			// The flag is cleared even if no bored animation exists; the next loop tag of the
			// current animation then returns the action to Idle.
			mDoBored = false;
			string animName = GetBoredAnimationName();
			if (Unit.HasAnimation(animName))
			{
				mCurrentAnimationName = animName;
				Unit.PlayAnim(mCurrentAnimationName, ID);
			}
			break;
		case States.Talk:
			// return if unit does not have the talk animation
			string talkAnimName = GetTalkAnimationName();
			if (Unit.HasAnimation(talkAnimName) == false) return;
			
			mCurrentAnimationName = talkAnimName;
			Unit.PlayAnim(mCurrentAnimationName, ID);
			break;
		case States.Damage:
			string damageAnimName = GetDamageAnimationName();
			if (Unit.HasAnimation(damageAnimName) == false) return;
			
			mCurrentAnimationName = damageAnimName;
			Unit.PlayAnim(mCurrentAnimationName, ID, false);
			break;
		case States.Dodge:
			string dodgeAnimName = GetDodgeAnimationName();
			if (Unit.HasAnimation(dodgeAnimName) == false) return;
			
			mCurrentAnimationName = dodgeAnimName;
			// Dodge plays through Play3DAnim, unlike the other states.
			Unit.Play3DAnim(mCurrentAnimationName, 1.0f, ID);
			break;
		}
		
		mState = newState;
	} // SetState()
	
	public override void OnUpdate(float deltaTime)
	{
		if (IsQueuedForRemoval) return;
		
		// Start is chosen only if the unit has the start animation (spawn or equipped "Start");
		// otherwise the action goes straight to Idle.
		if (IsFirstUpdate)
		{
			string spawnAnim = GetStartAnimationName();
			
			if (Unit.HasAnimation(spawnAnim))
			{
				SetState(States.Start);
			}
			else
			{
				SetState(States.Idle);
			}
			
			IsFirstUpdate = false;
		}
		
		// Only Idle advances timers. The other states wait for animation tags through
		// HandleLoopTag.
		switch (mState)
		{
		case States.Idle:
			mIdleTimer += deltaTime;
			mBoredTimer += deltaTime;
			
			// The idle check comes first. If both timers expire in the same frame, the bored timer
			// keeps counting and fires on a later frame.
			if (mIdleTimeout >= 0.0f && mIdleTimer >= mIdleTimeout)
			{
				mIdleTimer = 0.0f;
				mIdleTimeout = CalculateIdleTimeout();
				Unit.DoThink();
			}
			else if (mBoredTimeout > 0.0f && mBoredTimer >= mBoredTimeout)
			{
				mBoredTimer = 0.0f;
				mBoredTimeout = CalculateBoredTimeout();
				
				// A special animation delayed by PlaySpecialAnimation is started here in place of
				// the bored animation.
				if (string.IsNullOrEmpty(mSpecialAnimationName) == false)
				{
					SetState(States.Special);
				}
				else
				{
					mDoBored = true;
				}
			}
			break;
		}
	} // OnUpdate()
	
	public override void OnDamageTaken(bool doDamageAnim, string reactAnimation)
	{
		if (doDamageAnim == false) return;
		
		mDamageAnimationName = reactAnimation;
		// Further hits during Damage only update the name; the running animation is not restarted.
		if (mState != States.Damage)
		{
			SetState(States.Damage);
		}
	} // OnDamageTaken()
	
	public override void OnDodge()
	{
		if (mState != States.Dodge)
		{
			SetState(States.Dodge);
		}
	} // OnDodge()
	
	public override void OnMaximumHitpointsChange(float oldHitpoints, float newHitpoints)
	{
		SyncIdleAnimation();
	} // OnMaximumHitpointsChange()
	
	public override void OnHitpointsChange(float oldHitpoints, float newHitpoints)
	{
		SyncIdleAnimation();
	} // OnHitpointsChange()
	
	public override void OnGearChange()
	{
		SyncIdleAnimation();
	} // OnGearChange()
	
	protected void SyncIdleAnimation()
	{
		// Re-enters Idle when hitpoints, gear or broken state change which idle animation applies;
		// this also pulls a Bored unit back to Idle.
		if ((mState == States.Idle || mState == States.Bored) && GetIdleAnimationName() != mCurrentAnimationName)
		{
			SetState(States.Idle);
		}
	} // SyncIdleAnimation()
	
	public override bool HandleLoopTag()
	{
		switch (mState)
		{
		case States.Start:
			SetState(States.Idle);
			return true;
		case States.Special:
			if (mSpecialAnimationHold == false)
			{
				SetState(States.Idle);
			}
			return true;
		default:
			if (string.IsNullOrEmpty(mSpecialAnimationName) == false)
			{
				SetState(States.Special);
				return true;
			}
			
			// Uses the prototype's IdleTimeout even for buddy units. With timeouts disabled, the
			// unit thinks once per loop tag instead.
			if (Unit.ProtoUnit.IdleTimeout < 0.0f)
			{
				Unit.DoThink();
			}
			
			// Bored takes precedence; otherwise any state other than Idle, including Talk, Damage,
			// Dodge, Bored and None, returns to Idle.
			if (mDoBored)
			{
				SetState(States.Bored);
			}
			else if (mState != States.Idle)
			{
				SetState(States.Idle);
			}
			return true;
		}
	} // HandleLoopTag()
	
	public override bool HandleEndTag()
	{
		return HandleLoopTag();
	}
	
	/// <summary>
	/// Uses fallbackAnimationName when the unit lacks the preferred animation; the fallback is
	/// still checked by the overload.
	/// </summary>
	public bool PlaySpecialAnimation(string animationName, string fallbackAnimationName, int unitID, bool hold, float delay)
	{
		if (Unit.HasAnimation(animationName))
		{
			return PlaySpecialAnimation(animationName, unitID, hold, delay);
		}
		else
		{
			return PlaySpecialAnimation(fallbackAnimationName, unitID, hold, delay);
		}
	}
	
	public void DoTalk()
	{
		SetState(States.Talk);
	}
	
	/// <summary>
	/// Returns false and leaves all state untouched when the animation is missing. A delay of zero
	/// plays the special now. Otherwise the bored timer is reused as a countdown: with delay 2, the
	/// special starts after 2 seconds in Idle. Entering Idle clears the pending special.
	/// </summary>
	public bool PlaySpecialAnimation(string animationName, int unitID, bool hold, float delay)
	{
		if (Unit.HasAnimation(animationName) == false) return false;
		
		mSpecialAnimationName = animationName;
		mSpecialAnimationUnitID = unitID;
		mSpecialAnimationHold = hold;
		
		if (delay < Mathf.Epsilon)
		{
			SetState(States.Special);
		}
		else
		{
			mBoredTimer = 0.0f;
			mBoredTimeout = delay;
		}
		
		return true;
	}
	
	public bool StopSpecialAnimation(int unitID)
	{
		// Hold is cleared even when the ID does not match, so a held special owned by another ID
		// still ends at its next loop tag.
		mSpecialAnimationHold = false;
		
		if (mState != States.Special || unitID != mSpecialAnimationUnitID) return false;
		
		SetState(States.Idle);
		return true;
	}
	
	public void ForceBoredAnimation()
	{
		// Takes effect at the next loop tag, not immediately.
		if (mState == States.Idle)
		{
			mDoBored = true;
		}
	} // ForceBoredAnimation()
	
	// ---- Save and Load ---- //
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		// The field order must match LoadInternal exactly.
		writer.WriteNullableString(mCurrentAnimationName);
		writer.WriteEnum<FUnitActionIdle.States>(mState);
		writer.Write(mIdleTimer);
		writer.Write(mIdleTimeout);
		writer.Write(mBoredTimeout);
		writer.Write(mBoredTimer);
		writer.Write(mDoBored);
		writer.WriteNullableString(mSpecialAnimationName);
		writer.Write(mSpecialAnimationUnitID);
		writer.Write(mSpecialAnimationHold);
	} // SaveInternal()
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		mCurrentAnimationName = reader.ReadNullableString();
		mState = reader.ReadEnum<FUnitActionIdle.States>(FUnitActionIdle.States.None);
		mIdleTimer = reader.ReadFloat();
		mIdleTimeout = reader.ReadFloat();
		mBoredTimeout = reader.ReadFloat();
		mBoredTimer = reader.ReadFloat();
		mDoBored = reader.ReadBool();
		mSpecialAnimationName = reader.ReadNullableString();
		mSpecialAnimationUnitID = reader.ReadInt();
		mSpecialAnimationHold = reader.ReadBool();
	} // LoadInternal()
}
