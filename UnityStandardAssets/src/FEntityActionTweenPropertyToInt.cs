/*
 * Tweens an int property to an absolute target. The change term is target minus start, and the
 * eased float is truncated to an int before it is set.
 */
using UnityEngine;

public class FEntityActionTweenPropertyToInt : FEntityActionTweenProperty<int>
{
    public FEntityActionTweenPropertyToInt(float duration, string propertyName, int tweenValue,
                                           GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, tweenValue, easeType)
    {
    }

    public FEntityActionTweenPropertyToInt(float duration, string propertyName, int initialValue, int tweenValue,
                                           GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, initialValue, tweenValue, easeType)
    {
    }

    /// <summary>
    /// Truncation is toward zero: with start 0 and target 5, halfway gives 2.5, which is written as
    /// 2; with target -5, halfway gives -2.5, which is written as -2. Updates continue while
    /// Elapsed is below Duration minus DeltaTimeThreshhold.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        var value = (int)mEaseFunction(Elapsed, mInitialValue, mTweenValue - mInitialValue, Duration);

        mPropertySetter(value);
        
        if (Elapsed < Duration - FEntityAction.DeltaTimeThreshhold)
            return true;

        return false;
    }
    
    /// <summary>
    /// Writes the tween value and then the start after the base data; LoadInternal reads two ints
    /// in that order.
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
        mTweenValue = reader.ReadInt();
        mInitialValue = reader.ReadInt();
    }
}
