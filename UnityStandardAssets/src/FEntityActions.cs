/*
 * Builds timed entity behaviours out of composable actions. Each action has a target, an optional
 * parent, a duration (Indeterminate when unknown, Infinite when unbounded) and an elapsed time.
 * Update advances an action, clamps time at its duration and returns the unused remainder, which
 * containers pass on to the next child. Sequence runs children in order, Spawn runs them together
 * and Repeat reruns one child, while the leaf actions play animations, wait, poll a condition or
 * call a method. SaveInternal and LoadInternal write and read fields in matching order, base class
 * first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// --------------------------------------------------------------------------
[SaveVersion(1)]
public abstract class FEntityAction : ISaveRef
{
	static public float DeltaTimeThreshhold = 0.000001f;
	/// <summary>
	/// Marks a length that is not known ahead of time; actions with it skip the end-of-duration
	/// clamp in Update and return no remainder.
	/// </summary>
	static public float Indeterminate = float.MinValue;
	static public float Infinite = float.MaxValue;

	protected IEntity mTarget;
	protected FEntityAction mParent;
	
	protected float mDuration = Indeterminate;
	protected float mElapsed;
	
	protected FEntityActionState mState;
	
	public IEntity Target { get { return mTarget; } }
	
	public FEntityAction Parent { get { return mParent; } }
	
	public float Duration { get { return mDuration; } }
	public bool InfiniteLength {  get { return mDuration == FEntityAction.Infinite; } }
	public bool IndeterminateLength {  get { return mDuration == FEntityAction.Indeterminate; } }
	public bool UseScaledTime { get; set; }

	public float Elapsed { get { return mElapsed; } }
	
	public FEntityActionState State { get { return mState; } }
	
	public bool IgnoreStopOnDamage { get; set; }
	
	// METHODS
	public virtual void SetTarget(IEntity target)
	{
		mTarget = target;
		OnSetTarget();
	}
	public virtual void OnSetTarget()
	{
	}
	
	public virtual void SetParent(FEntityAction parent)
	{
		mParent = parent;
		OnSetParent();
	}
	public virtual void OnSetParent()
	{
	}
	
	public virtual float Update(float deltaTime)
	{
        // When UseScaledTime is false, the passed-in delta is replaced by Time.deltaTime, so a
        // remainder handed down by a parent is not used.
        if (!UseScaledTime)
        {
            deltaTime = Time.deltaTime;
        }

		// An action that is stopped or not yet started uses none of the time and hands all of it
		// back.
		if (State != FEntityActionState.Running)
			return deltaTime;
		
		mElapsed += deltaTime;
		
		float remainder = 0f;
		if (!IndeterminateLength)
		{
			// Example: with duration 1, elapsed 0.9 and delta 0.3, elapsed becomes 1.2, so the
			// remainder is 0.2, elapsed is clamped to 1, OnUpdate gets 0.1 and 0.2 is returned.
			if (mElapsed > mDuration)
			{
				remainder = mElapsed - mDuration;
				mElapsed = mDuration;
				deltaTime -= remainder;
			}
		}
		
		// OnUpdate returning false ends the action, even before its duration is reached.
		if (!OnUpdate(deltaTime))
			Stop();
		
		return remainder;
	}

	/// <summary>
	/// Returns true to keep running and false to stop.
	/// </summary>
	public abstract bool OnUpdate(float deltaTime);
	
	public virtual void Start()
	{
		// Restarting a running action is ignored, but a stopped one can be started again with
		// elapsed reset; Repeat relies on this.
		if (State == FEntityActionState.Running)
			return;
			
		mState = FEntityActionState.Running;
		mElapsed = 0f;
		OnStart();
	}
	
	public virtual void OnStart()
	{
	}
	
	public virtual void Stop()
	{
		if (State == FEntityActionState.Stopped)
			return;
		
		// OnStop runs before the state changes, so overrides can still see whether the action had
		// ever started.
		OnStop();
		mState = FEntityActionState.Stopped;
		
		// Only a top-level action detaches itself from the target; children stay owned by their
		// container.
		if (mParent == null)
            mTarget.RemoveAction(this);
	}
	
	public virtual void Finish()
	{
		if (State == FEntityActionState.Stopped)
			return;
			
		if (State == FEntityActionState.NotStarted)
			Start();
		
		Update(Duration);
	}
	
	public virtual void OnStop()
	{
	}

	// SAVING STUFF
	

	public virtual void SaveInternal(FSavegameWriter writer)
	{
		// The target is written as a value container, because an entity need not be a saveable
		// reference.
		FSaveNonRef.Write(writer, new FEntityRefContainer(mTarget));
		FSaveRef.WriteRef(writer, mParent);
		writer.Write(mDuration);
		writer.Write(mElapsed);
		writer.WriteEnum(mState);
		writer.Write(this.IgnoreStopOnDamage);
		writer.Write(this.UseScaledTime);
	}
	
	public virtual void LoadInternal(FSavegameReader reader)
	{
		// This is the FEntityAction layout version in the save; fields added later are read only
		// for newer versions.
		int version = reader.GetVersion(typeof(FEntityAction));

		FEntityRefContainer container = FSaveNonRef.Read<FEntityRefContainer>(reader);
		mTarget = container.Entity;

		mParent = FSaveRef.ReadRefUnchecked<FEntityAction>(reader);
		mDuration = reader.ReadFloat();
		mElapsed = reader.ReadFloat();
		mState = reader.ReadEnum(FEntityActionState.NotStarted);
		this.IgnoreStopOnDamage = reader.ReadBool();

		// Version 0 saves lack this flag, so the property keeps its current value.
		if (version >= 1)
		{
			this.UseScaledTime = reader.ReadBool();
		}
	}
}

// --------------------------------------------------------------------------
public abstract class FEntityActionSingleContainer : FEntityAction
{
	protected FEntityAction mChild;
	
	public FEntityAction Child { get { return mChild; } }
	
	/// <summary>
	/// Setting the parent here means the child never removes itself from the target when it stops.
	/// </summary>
	public FEntityActionSingleContainer(FEntityAction child)
	{
		mChild = child;
		child.SetParent(this);
	}
	
	public override void OnSetTarget()
	{
		base.OnSetTarget();
		
		// Passing the target down lets each child compute its duration; subclasses call this base
		// first and then read those durations.
		mChild.SetTarget(mTarget);
	}
	
	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		FSaveRef.WriteRef(writer, mChild);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mChild = FSaveRef.ReadRefUnchecked<FEntityAction>(reader);
	}
}

// --------------------------------------------------------------------------
public abstract class FEntityActionContainer : FEntityAction
{
	protected List<FEntityAction> mChildren = new List<FEntityAction>();
	
	public List<FEntityAction> Children { get { return mChildren; } }
	
	public FEntityActionContainer()
	{
	}
	
	public FEntityActionContainer(params FEntityAction[] actions)
	{
		for (int i = 0; i < actions.Length; i++)
		{
			mChildren.Add(actions[i]);
			actions[i].SetParent(this);
		}
	}
	
	public void AddAction(FEntityAction action)
	{
		mChildren.Add(action);
		action.SetParent(this);
	}
	
	public override void OnSetTarget()
	{
		base.OnSetTarget();
		
		for (int i = 0; i < mChildren.Count; i++)
			mChildren[i].SetTarget(mTarget);
	}
	
	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		FSaveRef.WriteRefListUnchecked<FEntityAction>(writer, mChildren);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mChildren = FSaveRef.ReadRefListUnchecked<FEntityAction>(reader);
	}
}

// --------------------------------------------------------------------------
public class FEntityActionRepeat : FEntityActionSingleContainer
{
	/// <summary>
	/// A count of zero or less gives an Infinite duration, and a negative count also repeats
	/// without end in OnUpdate.
	/// </summary>
	protected int mRepeatCount;
	protected int mIteration;
	
	public int RepeatCount { get { return mRepeatCount; } }
	public int Iteration { get { return mIteration; } }
	
	public FEntityActionRepeat(int repeatCount, FEntityAction child) : base(child)
	{
		mRepeatCount = repeatCount;
	}
	
	public override void OnSetTarget()
	{
		base.OnSetTarget();
		
		if (RepeatCount > 0)
		{
			if (mChild.IndeterminateLength)
			{
				mDuration = FEntityAction.Indeterminate;
			}
			else
			{
				// Example: 3 repeats of a 0.5-second child give 1.5 seconds.
				mDuration = mRepeatCount * mChild.Duration;
			}
		}
		else
		{
			mDuration = FEntityAction.Infinite;
		}
	}
	
	public override bool OnUpdate(float deltaTime)
	{
		float remainder = mChild.Update(deltaTime);
		if (mChild.State == FEntityActionState.Stopped)
		{
			mIteration += 1;
			// Iteration counts finished runs; with a count of 3, the third stop makes it 3 and
			// ends the repeat.
			if ((mRepeatCount < 0) || (Iteration < mRepeatCount))
			{
				mChild.Start();
				// The restarted child gets the time left over from the run that just ended, so no
				// time is lost at the boundary.
				mChild.Update(remainder);
			}
			else
			{
				return false;
			}
		}
		
		return true;
	}
	
	public override void OnStart()
	{
		mIteration = 0;
		mChild.Start();
	}
	
	public void MarkForStoppage()
	{
		// Makes the current run the last one: at iteration 2 the count becomes 3, and when the
		// running child stops the iteration reaches 3 and the repeat ends.
		mRepeatCount = mIteration + 1;
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(mRepeatCount);
		writer.Write(mIteration);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mRepeatCount = reader.ReadInt();
		mIteration = reader.ReadInt();
	}
}

// --------------------------------------------------------------------------
public class FEntityActionSequence : FEntityActionContainer
{
	protected int mCurrentIndex;
	
	public FEntityActionSequence()
	{
	}
	
	public FEntityActionSequence(params FEntityAction[] actions) : base(actions)
	{
	}
	
	public override void OnSetTarget()
	{
		base.OnSetTarget();
		
		// Sums the child durations, so children of 1 and 2 seconds give 3. One indeterminate child
		// makes the whole sequence indeterminate, and later children are then not added.
		mDuration = 0;
		for (int i = 0; i < mChildren.Count; i++)
		{
			if (mChildren[i].IndeterminateLength)
			{
				mDuration = FEntityAction.Indeterminate;
			}
			else if (IndeterminateLength == false)
			{
				mDuration += mChildren[i].Duration;
			}
		}
	}
	
	public override bool OnUpdate(float deltaTime)
	{
		// An empty sequence, or one already past its last child, stops on its first update.
		if (mCurrentIndex >= mChildren.Count)
			return false;
		
		float remainder = 0f;
		// Loops so that a finished child's leftover time flows into the next child. Example: child
		// A at 0.9 of 1 second gets 0.3, returns 0.2 and stops; child B is then started and
		// updated with 0.2 in the same call.
		do
		{
			remainder = mChildren[mCurrentIndex].Update(deltaTime);
		
			if (mChildren[mCurrentIndex].State == FEntityActionState.Stopped)
			{
				mCurrentIndex++;
				if (mCurrentIndex < mChildren.Count)
				{
					mChildren[mCurrentIndex].Start();
					deltaTime = remainder;
				}
				else
				{
					return false;
				}
			}
		} while (remainder > 0 && mCurrentIndex < mChildren.Count);
		
		return true;
	}
	
	public override void OnStart()
	{
		mCurrentIndex = 0;
		
		if (mChildren.Count > 0)
		{
			mChildren[0].Start();
		}
	}
	
	public override void OnStop()
	{
		// When the sequence is cut short, children it has not reached are still started and
		// updated once, so their OnStart effects, such as method calls or animations, still
		// happen.
		for (int i = mCurrentIndex; i < mChildren.Count; i++)
		{
			if (mChildren[i].State == FEntityActionState.NotStarted)
			{
				mChildren[i].Start();
				mChildren[i].Update(0f);
			}
		}
	}
	
	public override void Finish()
	{
		// Calls Finish on every child, and children that already stopped ignore it. base.Finish is
		// not called, so this method does not change the sequence's own state.
		foreach (FEntityAction action in Children)
			action.Finish();
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(mCurrentIndex);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		
		mCurrentIndex = reader.ReadInt();
	}
}

// --------------------------------------------------------------------------
public class FEntityActionSpawn : FEntityActionContainer
{
	public FEntityActionSpawn(params FEntityAction[] actions) : base(actions)
	{
	}
	
	public override void OnSetTarget()
	{
		base.OnSetTarget();
		
		// The duration is the longest child's, so children of 1 and 2.5 seconds give 2.5. Any
		// indeterminate child makes the duration indeterminate.
		mDuration = 0;
		for (int i = 0; i < mChildren.Count; i++)
		{
			if (mChildren[i].IndeterminateLength)
			{
				mDuration = FEntityAction.Indeterminate;
				break;
			}
            mDuration = Mathf.Max(mDuration, mChildren[i].Duration);
		}
	}
	
	public override bool OnUpdate(float deltaTime)
	{
		bool complete = true;
		// Every child gets the same delta on each update, and stopped children return early and do
		// nothing. The spawn ends once every child has stopped, and an empty spawn ends on its
		// first update.
		for (int i = 0; i < mChildren.Count; i++)
		{
			mChildren[i].Update(deltaTime);
			if (mChildren[i].State != FEntityActionState.Stopped)
				complete = false;
		}
		
		return !complete;
	}
	
	public override void OnStart()
	{
		for (int i = 0; i < mChildren.Count; i++)
			mChildren[i].Start();
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
	}
}

// --------------------------------------------------------------------------
public class FEntityActionPlayRawAnim : FEntityAction
{
	protected string mAnimName;
	protected bool mRecursive;
	protected bool mZeroDuration;
	
	public string AnimName { get { return mAnimName; } }
	public bool Recursive { get { return mRecursive; } }
	public bool ZeroDuration { get { return mZeroDuration; } }
	
	public FEntityActionPlayRawAnim(string animName, bool recursive, bool zeroDuration = false)
	{
		mAnimName = animName;
		mRecursive = recursive;
		mZeroDuration = zeroDuration;
	}
	
	public override void OnSetTarget()
	{
		base.OnSetTarget();
		
		// The length is read when the target is set, so SetTarget must come before Start for
		// Duration to be known; a zero-duration action keeps the Indeterminate length.
		if (!mZeroDuration)
			mDuration = mTarget.GetAnimLength(mAnimName, mRecursive);
	}
	
	public override void OnStart()
	{
		mTarget.PlayAnim(mAnimName, mRecursive);
	}
	
	public override bool OnUpdate(float deltaTime)
	{
		// A zero-duration action starts the animation and ends on its first update.
		if (mZeroDuration)
			return false;
		
		// Update clamps Elapsed to Duration, so this check turns false on the update that reaches
		// the end.
		if (Elapsed < Duration)
			return true;
		
		return false;
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.WriteNullableString(mAnimName);
		writer.Write(mRecursive);
		writer.Write(mZeroDuration);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mAnimName = reader.ReadNullableString();
		mRecursive = reader.ReadBool();
		mZeroDuration = reader.ReadBool();
	}
}

// --------------------------------------------------------------------------
public class FEntityActionPlayAnimType : FEntityAction
{
	protected int mAnimType;
	protected float mAnimSpeed;
	protected bool mRecursive;
	protected bool mSpinOnStoppedAnim;
	protected bool mZeroDuration;
	protected IAnimTagResponder mTagResponder;
	
	/// <summary>
	/// OnStart sets this from the target, and OnUpdate reads it to decide when the animation has
	/// ended.
	/// </summary>
	public FAnimState mAnimState;

	public int AnimType { get { return mAnimType; } }
	public float AnimSpeed { get { return mAnimSpeed; } }
	public bool Recursive { get { return mRecursive; } }
	public bool SpinOnStoppedAnim { get { return mSpinOnStoppedAnim; } }
	public bool ZeroDuration { get { return mZeroDuration; } }
	public IAnimTagResponder TagResponder { get { return mTagResponder; } }
	
	public FEntityActionPlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder tagResponder, bool zeroDuration = false, bool spinOnStoppedAnim = false)
	{
		mAnimType = animType;
		mAnimSpeed = animSpeed;
		mRecursive = recursive;
		mTagResponder = tagResponder;
		mZeroDuration = zeroDuration;
		mSpinOnStoppedAnim = spinOnStoppedAnim;
	}
	
	public FEntityActionPlayAnimType(AnimTypes animType, float animSpeed, bool recursive, IAnimTagResponder tagResponder, bool zeroDuration = false, bool spinOnStoppedAnim = false)
		: this((int)animType, animSpeed, recursive, tagResponder, zeroDuration, spinOnStoppedAnim)
	{
	}
	
	/// <summary>
	/// No duration is set, so it stays Indeterminate, and any Sequence, Spawn or Repeat holding
	/// this action becomes indeterminate too.
	/// </summary>
	public override void OnSetTarget()
	{
		base.OnSetTarget();
	}
	
	public override void OnStart()
	{
		mAnimState = mTarget.PlayAnimType(mAnimType, mAnimSpeed, mRecursive, mTagResponder);
	}
	
	public override bool OnUpdate(float deltaTime)
	{
		if (mZeroDuration)
			return false;
		
		if (mAnimState == null)
			return false;
		
		if (!mAnimState.Enabled)
			return false;
		
		// A stopped animation ends the action unless SpinOnStoppedAnim is set, in which case the
		// action keeps waiting.
		if (!SpinOnStoppedAnim && mAnimState.Speed < FMath.Epsilon)
			return false;
		
		if (mAnimState.CurrentTime >= mAnimState.Duration)
			return false;
		
		return true;
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(mAnimType);
		writer.Write(mAnimSpeed);
		writer.Write(mRecursive);
		writer.Write(mSpinOnStoppedAnim);
		writer.Write(mZeroDuration);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mAnimType = reader.ReadInt();
		mAnimSpeed = reader.ReadFloat();
		mRecursive = reader.ReadBool();
		mSpinOnStoppedAnim = reader.ReadBool();
		mZeroDuration = reader.ReadBool();
	}
}

// --------------------------------------------------------------------------
public class FEntityActionDelay : FEntityAction
{
	protected bool mCheckIfPaused;
	/// <summary>
	/// Shared by every delay, but only delays built with checkIfPaused consult it.
	/// </summary>
	protected static bool sPaused;
	
	public static void SetPaused(bool which)
	{
		sPaused = which;
	}
	
	public FEntityActionDelay(float delayTime, bool checkIfPaused = false)
	{
		mDuration = delayTime;
		mCheckIfPaused = checkIfPaused;
	}

	public override float Update(float deltaTime)
	{
		// While paused, no time is used and no remainder is handed back, so a parent sequence
		// waits on this child until the pause ends.
		if (mCheckIfPaused && sPaused)
			return 0f; // returning zero to make sure nothing is updated
		
		return base.Update(deltaTime);
	}

	public override bool OnUpdate(float deltaTime)
	{
		// Because Update clamps Elapsed, the delay ends on the update that reaches delayTime, and
		// leftover time goes back to the parent.
		if (Elapsed < Duration)
		{
			return true;
		}
		
		return false;
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(mCheckIfPaused);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mCheckIfPaused = reader.ReadBool();
	}
}

// --------------------------------------------------------------------------
public class FEntityActionDelayUntil : FEntityAction
{
	protected Func<bool> mConditionFunc;
	
	/// <summary>
	/// The duration stays Indeterminate, since the wait has no known end.
	/// </summary>
	public FEntityActionDelayUntil(Func<bool> conditionFunc)
	{
		mConditionFunc = conditionFunc;
	}
	
	public override bool OnUpdate(float deltaTime)
	{
		// The condition is polled once per update, and the action ends on the first update where
		// it is true, not on Start.
		if (mConditionFunc())
		{
			return false;
		}
		
		return true;
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
	}
}

// --------------------------------------------------------------------------
public class FEntityActionCallMethod : FEntityAction
{
	protected Action mMethod;
	protected bool mCallMethodIfCanceled;
	
	public FEntityActionCallMethod(Action method, bool callMethodIfCanceled = false)
	{
		mMethod = method;
		mCallMethodIfCanceled = callMethodIfCanceled;
	}
	
	public override void OnStart()
	{
		mMethod();
	}
	
	public override void OnStop()
	{
		if (mCallMethodIfCanceled)
		{
			// OnStop runs before the state becomes Stopped, so NotStarted here means the action is
			// being stopped without ever having started; the flag makes the method run anyway.
			if (State == FEntityActionState.NotStarted)
			{
				mMethod();
			}
		}
	}
	
	public override bool OnUpdate(float deltaTime)
	{
		// Ends on its first update. Its length is Indeterminate, so it returns no remainder, and a
		// sequence's next child is started but not updated until the following call.
		return false;
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		
		writer.Write(mCallMethodIfCanceled);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mCallMethodIfCanceled = reader.ReadBool();
	}
}

// --------------------------------------------------------------------------
public abstract class FEntityActionSetAnimatorParam<T> : FEntityAction
{
	protected string mParameterName;
	protected T mParameterValue;
	protected bool mRecursive;
	
	public string ParameterName { get { return mParameterName; } }
	public T ParameterValue { get { return mParameterValue; } }
	public bool Recursive { get { return mRecursive; } }
	
	public FEntityActionSetAnimatorParam(string parameterName, T parameterValue, bool recursive = true)
	{
		mParameterName = parameterName;
		mParameterValue = parameterValue;
		mRecursive = recursive;
	}

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		// Only the name and the recursive flag are written, and LoadInternal reads them back in
		// the same order.
		writer.Write(mParameterName);
		writer.Write(mRecursive);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mParameterName = reader.ReadString();
		mRecursive = reader.ReadBool();
		
	}
}

// --------------------------------------------------------------------------
public abstract class FEntityActionTweenPropertyBase : FEntityAction
{
	protected string mPropertyName;
	
	public string PropertyName { get { return mPropertyName; } }

	// SAVING STUFF
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		// Written as nullable so that a property name that was never set survives the round trip.
		writer.WriteNullableString(mPropertyName);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mPropertyName = reader.ReadNullableString();
	}
}
