/*
 * Effect that either stuns the target unit or ends its stun, depending on the Stun flag. Duration,
 * Strength, additivity and whether the source unit is credited come from XML, with Strength
 * defaulting to 1. When stunning, the result of DoStun becomes the result of Apply; clearing a
 * stun always reports success.
 */
using System.Xml;
using UnityEngine;

public class FEffectStunUnit : FEffect<FContext>    
{
    #region Instance Properties
    public bool Stun { get; protected set; }
    public float Duration { get; protected set; }
    public float Strength { get; protected set; }
    public bool IsAdditive { get; protected set; }
    public bool StunFromSourceUnit { get; protected set; }
    #endregion

    public FEffectStunUnit()
    {
        IsAdditive = false;
        StunFromSourceUnit = false;
        Strength = 1.0f;
    }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion
        
        Stun = root.GetAttrib("Stun", Stun);
        Duration = root.GetAttrib("Duration", Duration);
        Strength = root.GetAttrib("Strength", Strength);
        IsAdditive = root.GetAttrib("IsAdditive", IsAdditive);
        StunFromSourceUnit = root.GetAttrib("StunFromSourceUnit", StunFromSourceUnit);

        return true;        
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {            
        base.DeepCopyData(effect);
        FEffectStunUnit castEffect = (FEffectStunUnit)effect;
        castEffect.Stun = this.Stun;
        castEffect.Duration = this.Duration;
        castEffect.Strength = this.Strength;
        castEffect.IsAdditive = this.IsAdditive;
        castEffect.StunFromSourceUnit = this.StunFromSourceUnit;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.Target == null) { return false; }
        #endregion

        if (this.Stun)
        {
            // Calculate the duration of the stun.
            float stunDuration = this.Duration;
            if (context.Source != null)
            {
                // For example, a Duration of 2 with a source bonus of 0.5 stuns for 2.5; without a
                // source unit, the base duration is used unchanged.
                stunDuration += context.Source.StunDurationBonus.Value;
            }
            // -1 is passed when the stun is not credited to a source, either because
            // StunFromSourceUnit is off or because there is no source.
            int sourceUnitId = StunFromSourceUnit && context.Source != null ? context.Source.ID : -1;
            return context.Target.DoStun(sourceUnitId, this.Strength, stunDuration, "", "", false, IsAdditive);
        }
        else
        {
            // With Stun false, Duration, Strength and the other settings are ignored.
            context.Target.StopStun();
        }                        

        return true;            
    }        
}
