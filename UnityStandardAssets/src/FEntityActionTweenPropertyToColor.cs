/*
 * Tweens a Color property to an absolute target. The lerp gets the difference between target and
 * start, so the colour runs from its start to mTweenValue as eased progress goes from 0 to 1.
 */
using UnityEngine;

public class FEntityActionTweenPropertyToColor : FEntityActionTweenProperty<Color>
{
    public FEntityActionTweenPropertyToColor(float duration, string propertyName, Color tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, tweenValue, easeType)
    {
    }
    
    public FEntityActionTweenPropertyToColor(float duration, string propertyName, Color initialValue, Color tweenValue,
                                             GoEaseType easeType = GoEaseType.Linear)
        :base(duration, propertyName, initialValue, tweenValue, easeType)
    {
    }

    /// <summary>
    /// With start (0,0,0,1) and target (1,1,1,1), the difference is (1,1,1,0), so EasedT 0.5 writes
    /// (0.5,0.5,0.5,1). The value is set before the end check, and updates continue until Elapsed
    /// is within DeltaTimeThreshhold of Duration.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        var value = GoTweenUtils.unclampedColorLerp(mInitialValue , (mTweenValue-mInitialValue), EasedT);
        mPropertySetter(value);
        
        if (Elapsed < Duration - FEntityAction.DeltaTimeThreshhold)
            return true;

        return false;
    }

    /// <summary>
    /// Tween value and then start are saved after the base data, and LoadInternal reads them back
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
