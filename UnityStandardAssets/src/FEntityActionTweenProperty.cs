/*
 * Generic base for tweens that drive one named property of the action's target using an easing
 * function. OnSetTarget looks up a setter for the property name on the target. OnStart reads the
 * current value as the start, unless a start was given to the constructor. Subclasses compute each
 * frame's value in OnUpdate from mInitialValue, mTweenValue, Elapsed and Duration, and they save
 * their two values after the flag saved here.
 */
using UnityEngine;
using System;

public abstract class FEntityActionTweenProperty<T> : FEntityActionTweenPropertyBase
{
    /// <summary>
    /// Resolved from mTarget and mPropertyName in OnSetTarget, and called by subclasses on each
    /// update.
    /// </summary>
    protected System.Action<T> mPropertySetter;
    /// <summary>
    /// True unless a constructor took an explicit start value; in that case OnStart leaves
    /// mInitialValue as given.
    /// </summary>
    protected bool mGetInitialValueOnStart = true;
	
	// the delegate that runs our easing equation. Linear by default.
	protected Func<float,float,float,float,float> mEaseFunction = GoEaseLinear.EaseNone;
	
	// the end value
	protected T mTweenValue;
    protected T mInitialValue;

    public System.Action<T> PropertySetter
    {
      get { return mPropertySetter; }
    }
    public T TweenValue
    {
      get { return mTweenValue; }
    }
    public T InitialValue
    {
      get { return mInitialValue; }
    }
    protected bool GetInitialValueOnStart
    {
      get { return mGetInitialValueOnStart; }
    }
    public System.Func<float,float,float,float,float> EaseFunction
    {
        get { return mEaseFunction; }
        set { mEaseFunction = value; }
    }

    /// <summary>
    /// Splits the easing at a fraction of the duration. Before cutover*d, ease1 covers cutover of
    /// the change; after that, ease2 covers the rest, starting from where ease1 stopped. With d 2,
    /// c 10 and cutover 0.25, t1 is 0.5 and c1 is 2.5, so t 1 calls ease2(0.5, b+2.5, 7.5, 1.5).
    /// </summary>
    public static float TestEaseOut(float t, float b, float c, float d, Func<float,float,float,float,float> ease1, Func<float,float,float,float,float> ease2, float cutover)
    {
      var t1 = cutover * d;
      var c1 = c * cutover;
		if (t < t1)
        return ease1(t, b, c1, t1);
		return ease2(t -= t1, b + c1, c - c1, d - t1);
	}
    public FEntityActionTweenProperty(float duration, string propertyName, T tweenValue, Func<float,float,float,float,float> easeFunc)
    {
        mPropertyName = propertyName;
        mTweenValue = tweenValue;
        mDuration = duration;
        mEaseFunction = easeFunc;
    }

    /// <summary>
    /// Turns the ease type into a delegate through GoTweenUtils.easeFunctionForType and chains to
    /// the delegate constructor.
    /// </summary>
    public FEntityActionTweenProperty(float duration, string propertyName, T tweenValue, GoEaseType easeType)
        :this(duration, propertyName, tweenValue, GoTweenUtils.easeFunctionForType(easeType))
    {
    }

        
    /// <summary>
    /// Keeps the given start value and turns off reading the start from the target.
    /// </summary>
    public FEntityActionTweenProperty(float duration, string propertyName, T initialValue, T tweenValue, Func<float,float,float,float,float> easeFunc)
        :this(duration, propertyName, tweenValue, easeFunc)
    {
        mInitialValue = initialValue;
        mGetInitialValueOnStart = false;
    }
    
    public FEntityActionTweenProperty(float duration, string propertyName, T initialValue, T tweenValue, GoEaseType easeType)
        :this(duration, propertyName, tweenValue, easeType) 
    {
        mInitialValue = initialValue;
        mGetInitialValueOnStart = false;
    }
    
    
  public override void OnSetTarget()
  {
      base.OnSetTarget();
	mPropertySetter = GoTweenUtils.setterForProperty<System.Action<T>>( mTarget, mPropertyName );
  }

  /// <summary>
  /// If the property has no getter, the start falls back to default(T), for example 0 for a float.
  /// </summary>
  public override void OnStart()
  {
      base.OnStart();
      if (mGetInitialValueOnStart)
      {
          var getter = GoTweenUtils.getterForProperty<System.Func<T>>(mTarget, mPropertyName);
          if(getter != null)
            mInitialValue = getter();
          else
            mInitialValue = default(T);
      }
  }
	
	/// <summary>
	/// Progress as a fraction, found by easing with start 0 and change 1. With the linear ease,
	/// Elapsed 0.5 and Duration 2, it is 0.25.
	/// </summary>
	public float EasedT { get { return mEaseFunction( (float)this.Elapsed, 0, 1, (float)Duration ); } }

    
    /// <summary>
    /// Only the flag is written here. Each subclass writes mTweenValue and mInitialValue after this
    /// call, and LoadInternal reads them back in the same order.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(mGetInitialValueOnStart);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mGetInitialValueOnStart = reader.ReadBool();
    }
}
