/*
 * Either clears world camera focus or focuses a camera on the context target with a lerp. `Clear`
 * selects the branch. `LerpDuration` is clamped at load so it is never negative.
 */
using System;
using System.Xml;
using UnityEngine;

public class FEffectSetCameraTarget : FEffect<FContext>
{
    protected bool Clear
    {
        get;
        set;
    }

    public float LerpDuration
    {
        get;
        protected set;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        Clear = root.GetAttrib( "Clear", Clear );
        // Example: -1 becomes 0; 0.25 is kept.
        LerpDuration = Math.Max( root.GetAttrib( "LerpDuration", LerpDuration ), 0.0f );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectSetCameraTarget casted = (FEffectSetCameraTarget)effect;
        casted.Clear = this.Clear;
        casted.LerpDuration = this.LerpDuration;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.World == null)) { return false; }

        if (Clear)
        {
            // Clearing ignores `context.CameraID` and passes a fixed argument.
            context.World.ClearCameraFocus( -1 );
        }
        else
        {
            // The target may be null here; its handling is left to the world.
            context.World.SetCameraFocusUnit( context.Target, context.CameraID, LerpDuration );
        }

        return true;
    }
}
