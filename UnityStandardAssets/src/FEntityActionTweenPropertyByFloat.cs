/*
 * Tweens a float property by a relative amount. The tween value is passed to the easing function
 * as the change, so the property runs from its start to start plus mTweenValue.
 */
using UnityEngine;

public class FEntityActionTweenPropertyByFloat : FEntityActionTweenProperty<float>
{
    public FEntityActionTweenPropertyByFloat(float duration, string propertyName, float tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, tweenValue, easeType)
    {
    }
    
    public FEntityActionTweenPropertyByFloat(float duration, string propertyName, float initialValue, float tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, initialValue, tweenValue, easeType)
    {
    }

    /// <summary>
    /// Linear example: with start 5, tween value 3, Duration 2 and Elapsed 1, the result is 5 + 3 ×
    /// 1/2 = 6.5, and it reaches 8 at the end. The value is set before the end check, so the
    /// finishing update still applies it.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        var value = mEaseFunction(Elapsed, mInitialValue, mTweenValue, Duration);

        mPropertySetter(value);
        
        if (Elapsed < Duration - FEntityAction.DeltaTimeThreshhold)
            return true;

        return false;
    }

    /// <summary>
    /// The order is tween value, then start; LoadInternal reads two floats in the same order.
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
