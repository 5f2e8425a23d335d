/*
 * Pans a world camera to a unit named in XML, using configured delays and lerp time. `LoadXml`
 * requires a target name. `DeepCopyData` carries all five tuning values to copies, and `Apply`
 * resolves the name against the context's world each time it runs.
 */
using System;
using System.Xml;
using UnityEngine;

public class FEffectPanCameraToUnit : FEffect<FContext>
{
    public float InitialDelay
    {
        get;
        protected set;
    }

    public float PreCallbackDelay
    {
        get;
        protected set;
    }

    public float PostCallbackDelay
    {
        get;
        protected set;
    }

    public float LerpDuration
    {
        get;
        protected set;
    }

    public Action OnCompleteCamera
    {
		get;
		protected set;
	}

    public string TargetUnitName
    {
		get;
		protected set;
	} = string.Empty;

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        InitialDelay = root.GetAttrib( "InitialDelay", InitialDelay );
        PreCallbackDelay = root.GetAttrib( "PreCallbackDelay", PreCallbackDelay );
        PostCallbackDelay = root.GetAttrib( "PostCallbackDelay", PostCallbackDelay );
        // Negative durations are clamped: `LerpDuration="-2"` becomes 0, and 0.5 stays 0.5.
        LerpDuration = Math.Max( root.GetAttrib( "LerpDuration", LerpDuration ), 0.0f );
        TargetUnitName = root.GetAttrib( "TargetUnitName", TargetUnitName );

        // Loading fails without a target unit name, so a loaded instance always has one.
        if (string.IsNullOrEmpty( TargetUnitName )) { return false; }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectPanCameraToUnit casted = (FEffectPanCameraToUnit)effect;
        casted.InitialDelay = InitialDelay;
        casted.PreCallbackDelay = PreCallbackDelay;
        casted.PostCallbackDelay = PostCallbackDelay;
        casted.LerpDuration = LerpDuration;
        casted.TargetUnitName = TargetUnitName;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.World == null)) { return false; }

        // Also guards instances built in code without going through `LoadXml`.
        if (string.IsNullOrEmpty( TargetUnitName ))
        {
            return false;
        }

        FUnit targetUnit = context.World.GetUnitByUniqueName( TargetUnitName );

        if (targetUnit == null)
        {
            return false;
        }

        // The camera comes from the context; no completion callback is passed.
        context.World.PanCameraToUnit( targetUnit, context.CameraID, InitialDelay, PreCallbackDelay, PostCallbackDelay, LerpDuration, null );

        return true;
    }
}
