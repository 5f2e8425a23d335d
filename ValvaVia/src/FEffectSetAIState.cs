/*
 * Sets a named AI state on one unit chosen from the context. `ApplyToSource` takes precedence and
 * picks the source. Otherwise a non-empty `OverrideTargetName` picks a world unit by unique name.
 * Failing both, the context target is used. `Apply` logs a warning when no unit is found and
 * returns the unit's own result.
 */
using System.Xml;
using UnityEngine;

public class FEffectSetAIState : FEffect<FContext>
{
    public string StateName
    {
        get;
        protected set;
    }

    public string OverrideTargetName
    {
        get;
        protected set;
    }

    public bool ApplyToSource
    {
        get;
        protected set;
    }

    public FEffectSetAIState()
    {
        StateName = "";
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        StateName = root.GetAttrib( "State", StateName );
        OverrideTargetName = root.GetAttrib( "OverrideTargetName", OverrideTargetName );

        ApplyToSource = root.GetAttrib( "ApplyToSource", ApplyToSource );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectSetAIState casted = (FEffectSetAIState)effect;
        casted.StateName = StateName;
        casted.OverrideTargetName = OverrideTargetName;
        casted.ApplyToSource = ApplyToSource;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.World == null)) { return false; }
        
        FUnit unitTarget = context.Target;
        // Precedence example: with `ApplyToSource` true and a name also set, the source is used
        // and the name is ignored.
        if (ApplyToSource)
        {
            unitTarget = context.Source;
        }
        else if (!string.IsNullOrEmpty( OverrideTargetName ))
        {
            // A name with no matching unit yields null here, which leads to the warning below
            // instead of falling back to the target.
            unitTarget = context.World.GetUnitByUniqueName( OverrideTargetName );
        }

        if (unitTarget == null)
        {
            FCoreUtil.Warning( FTypeUtils.ExpandGenericName( this ) + " not passed context.Target and OverrideTargetName not specified or not found" );
            return false;
        }

        // The state name is not checked here, so the unit's result decides success.
        return unitTarget.SetAIState( StateName );
    }
}
