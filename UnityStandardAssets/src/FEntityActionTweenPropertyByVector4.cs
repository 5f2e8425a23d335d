/*
 * Tweens a Vector4 property by an offset. The lerp receives mTweenValue unchanged, where the To
 * variant gives it target minus start, so the vector moves from its start by mTweenValue scaled by
 * eased progress.
 */
using UnityEngine;

public class FEntityActionTweenPropertyByVector4 : FEntityActionTweenProperty<Vector4>
{
    public FEntityActionTweenPropertyByVector4(float duration, string propertyName, Vector4 tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, tweenValue, easeType)
    {
    }
    
    public FEntityActionTweenPropertyByVector4(float duration, string propertyName, Vector4 initialValue, Vector4 tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, initialValue, tweenValue, easeType)
    {
    }

    /// <summary>
    /// The value is written first, and only then is the end tested, so the finishing update still
    /// applies it. The method returns true while Elapsed is more than DeltaTimeThreshhold below
    /// Duration.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        var value = GoTweenUtils.unclampedVector4Lerp(mInitialValue , (mTweenValue), EasedT);
        mPropertySetter(value);
        
        if (Elapsed < Duration - FEntityAction.DeltaTimeThreshhold)
            return true;

        return false;
    }

    /// <summary>
    /// Writes the tween value and then the start after the base data; LoadInternal reads two
    /// Vector4 values in that order.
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
        mTweenValue = reader.ReadVector4();
        mInitialValue = reader.ReadVector4();
    }
}
