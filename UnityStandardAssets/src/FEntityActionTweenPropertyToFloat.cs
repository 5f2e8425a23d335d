/*
 * Tweens a float property to an absolute target. The easing function gets target minus start as
 * its change, so the value runs from the start to mTweenValue over Duration. Besides the
 * GoEaseType overloads, one constructor takes a custom easing delegate directly.
 */
using System;
using UnityEngine;

public class FEntityActionTweenPropertyToFloat : FEntityActionTweenProperty<float>
{
    public FEntityActionTweenPropertyToFloat(float duration, string propertyName, float tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, tweenValue, easeType)
    {
    }
    
    public FEntityActionTweenPropertyToFloat(float duration, string propertyName, float initialValue, float tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, initialValue, tweenValue, easeType)
    {
    }

    /// <summary>
    /// Takes a custom easing delegate instead of a GoEaseType. Like the overload above, it fixes
    /// the start value, so OnStart does not read it from the target.
    /// </summary>
    public FEntityActionTweenPropertyToFloat(float duration, string propertyName, float initialValue, float tweenValue,
                                             Func<float, float, float, float, float> easeFunc)
        : base(duration, propertyName, initialValue, tweenValue, easeFunc)
    {
    }

    /// <summary>
    /// Linear example: with start 2, target 10, Duration 2 and Elapsed 0.5, the result is 2 + 8 ×
    /// 0.25 = 4. The property is set before the end check, so the finishing update still applies
    /// its value.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        var value = mEaseFunction(Elapsed, mInitialValue, mTweenValue - mInitialValue, Duration);

        mPropertySetter(value);
        
        if (Elapsed < Duration - FEntityAction.DeltaTimeThreshhold)
            return true;

        return false;
    }

    /// <summary>
    /// The order is tween value, then start, matching the two floats LoadInternal reads.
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
