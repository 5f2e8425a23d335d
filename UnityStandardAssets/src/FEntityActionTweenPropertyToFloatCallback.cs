/*
 * Tweens a float property toward a target that may move. A callback supplies the target; it is
 * read once during construction and again on every update. Each frame eases from the fixed start
 * toward whatever the callback returns at that moment.
 */
using System;
using UnityEngine;

public class FEntityActionTweenPropertyToFloatCallback : FEntityActionTweenProperty<float>
{
    /// <summary>
    /// Must not be null, because each constructor invokes it to pass the first target to the base
    /// class.
    /// </summary>
    protected Func<float> mTweenCallback;
    
    public FEntityActionTweenPropertyToFloatCallback(float duration, string propertyName, Func<float> tweenCallback,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, tweenCallback(), easeType)
    {
        mTweenCallback = tweenCallback;
    }
    
    public FEntityActionTweenPropertyToFloatCallback(float duration, string propertyName, float initialValue, Func<float> tweenCallback,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, initialValue, tweenCallback(), easeType)
    {
        mTweenCallback = tweenCallback;
    }

    public FEntityActionTweenPropertyToFloatCallback(float duration, string propertyName, float initialValue, Func<float> tweenCallback,
                                             Func<float, float, float, float, float> easeFunc)
        : base(duration, propertyName, initialValue, tweenCallback(), easeFunc)
    {
        mTweenCallback = tweenCallback;
    }

    /// <summary>
    /// Reading the target again on each update makes the change term follow it. For example, with
    /// start 0 and a target that has grown from 10 to 20, a linear tween at halfway writes 10
    /// instead of 5. The value is set before the end check.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        mTweenValue = mTweenCallback();
        var value = mEaseFunction(Elapsed, mInitialValue, mTweenValue - mInitialValue, Duration);

        mPropertySetter(value);
        
        if (Elapsed < Duration - FEntityAction.DeltaTimeThreshhold)
            return true;

        return false;
    }

    /// <summary>
    /// The saved tween value is the last one the callback returned; the callback itself is not
    /// written.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(mTweenValue);
        writer.Write(mInitialValue);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mTweenValue = reader.ReadFloat();
        mInitialValue = reader.ReadFloat();
    }
}
