/*
 * Tweens a Color property by an offset. The tween value itself goes to the lerp as the second
 * argument, where the To variant passes target minus start. The colour therefore moves from its
 * start by mTweenValue scaled by eased progress.
 */
using UnityEngine;

public class FEntityActionTweenPropertyByColor : FEntityActionTweenProperty<Color>
{
    public FEntityActionTweenPropertyByColor(float duration, string propertyName, Color tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, tweenValue, easeType)
    {
    }
    
    public FEntityActionTweenPropertyByColor(float duration, string propertyName, Color initialValue, Color tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, initialValue, tweenValue, easeType)
    {
    }

    /// <summary>
    /// The value is written before the end check, so the update that ends the tween still applies
    /// it. The method returns true until Elapsed comes within DeltaTimeThreshhold of Duration.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        var value = GoTweenUtils.unclampedColorLerp(mInitialValue , (mTweenValue), EasedT);
        mPropertySetter(value);
        
        if (Elapsed < Duration - FEntityAction.DeltaTimeThreshhold)
            return true;

        return false;
    }

    /// <summary>
    /// Writes the tween value and then the start after the base data; LoadInternal reads both back
    /// as colours in that order.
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
        mTweenValue = reader.ReadColor();
        mInitialValue = reader.ReadColor();
    }
}
