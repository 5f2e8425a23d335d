// Stand-in for GoKit's tween properties: one named property of the tween's target, moved from its
// start value (read when the tween starts) to the end value (or by it, when relative). The value
// is read and written through the property's reflected getter and setter.
using System;
using UnityEngine;

public abstract class AbstractTweenProperty
{
	protected GoTween mOwnerTween;
	protected Func<float, float, float, float, float> mEaseFunction;

	public string propertyName { get; protected set; }
	public bool isRelative { get; protected set; }

	public virtual void init(GoTween owner)
	{
		mOwnerTween = owner;
		mEaseFunction = owner.easeFunction;
	}

	/// <summary>Reads the start value; called when the tween starts.</summary>
	public abstract void prepareForUse();

	/// <summary>Sets the value for this time into the tween (0 to the tween's duration).</summary>
	public abstract void tick(float totalElapsedTime);

	/// <summary>The eased progress from 0 to 1 (beyond for eases that overshoot).</summary>
	protected float EasedFactor(float elapsed)
	{
		float duration = mOwnerTween.duration;
		if (duration <= 0f)
			return 1f;
		return mEaseFunction(elapsed, 0f, 1f, duration);
	}

	/// <summary>Two properties are the same when they drive the same property name.</summary>
	public bool drivesSameProperty(AbstractTweenProperty other)
	{
		return other != null && other.propertyName == propertyName;
	}
}

/// <summary>A property of type T with its own subtract and unclamped lerp.</summary>
public class ReflectedTweenProperty<T> : AbstractTweenProperty
{
	readonly T mEndValue;
	readonly Func<T, T, T> mSubtract;
	readonly Func<T, T, float, T> mLerp;
	Action<T> mSetter;
	T mStartValue;
	T mDiffValue;

	public ReflectedTweenProperty(string propertyName, T endValue, bool isRelative, Func<T, T, T> subtract, Func<T, T, float, T> lerp)
	{
		this.propertyName = propertyName;
		this.isRelative = isRelative;
		mEndValue = endValue;
		mSubtract = subtract;
		mLerp = lerp;
	}

	public override void prepareForUse()
	{
		object target = mOwnerTween.target;
		mSetter = GoTweenUtils.setterForProperty<Action<T>>(target, propertyName);
		Func<T> getter = GoTweenUtils.getterForProperty<Func<T>>(target, propertyName);
		mStartValue = getter != null ? getter() : default(T);
		mDiffValue = isRelative ? mEndValue : mSubtract(mEndValue, mStartValue);
	}

	public override void tick(float totalElapsedTime)
	{
		if (mSetter != null)
			mSetter(mLerp(mStartValue, mDiffValue, EasedFactor(totalElapsedTime)));
	}
}

internal static class TweenProperties
{
	public static AbstractTweenProperty Float(string name, float end, bool relative)
	{
		return new ReflectedTweenProperty<float>(name, end, relative, (a, b) => a - b, (from, diff, t) => from + diff * t);
	}

	public static AbstractTweenProperty Vector2(string name, Vector2 end, bool relative)
	{
		return new ReflectedTweenProperty<Vector2>(name, end, relative, (a, b) => a - b, GoTweenUtils.unclampedVector2Lerp);
	}

	public static AbstractTweenProperty Vector3(string name, Vector3 end, bool relative)
	{
		return new ReflectedTweenProperty<Vector3>(name, end, relative, (a, b) => a - b, GoTweenUtils.unclampedVector3Lerp);
	}

	public static AbstractTweenProperty Color(string name, Color end, bool relative)
	{
		return new ReflectedTweenProperty<Color>(name, end, relative, (a, b) => a - b, GoTweenUtils.unclampedColorLerp);
	}
}
