/*
 * Tweens an int property by a relative amount, taking the float easing result and truncating it to
 * an int.
 */
using UnityEngine;

public class FEntityActionTweenPropertyByInt : FEntityActionTweenProperty<int>
{
    public FEntityActionTweenPropertyByInt(float duration, string propertyName, int tweenValue,
                                           GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, tweenValue, easeType)
    {
    }

    public FEntityActionTweenPropertyByInt(float duration, string propertyName, int initialValue, int tweenValue,
                                           GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, initialValue, tweenValue, easeType)
    {
    }

    /// <summary>
    /// The cast truncates toward zero. With start 0 and tween value 5, halfway gives 2.5, which is
    /// written as 2; a result of -2.5 becomes -2. Updates continue while Elapsed is below Duration
    /// minus DeltaTimeThreshhold.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        var value = (int)mEaseFunction(Elapsed, mInitialValue, mTweenValue, Duration);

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
