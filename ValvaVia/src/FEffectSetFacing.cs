/*
 * Turns the context target to a facing parsed from XML. Loading fails when the text parses to
 * `Invalid`, including when the attribute is missing and "None" is parsed. `Apply` succeeds
 * whenever a target exists.
 */
using System.Xml;
using UnityEngine;

public class FEffectSetFacing : FEffect<FContext>
{
    public FAnim2DEntry.AnimFacing Facing
    {
		get;
		protected set;
	} = FAnim2DEntry.AnimFacing.Invalid;

    public FEffectSetFacing()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        string facingStr = root.GetAttrib( "Facing", "None" );
        // Unrecognized text falls back to `Invalid`, which then fails the load.
        Facing = FEnum.Parse<FAnim2DEntry.AnimFacing>( facingStr, FAnim2DEntry.AnimFacing.Invalid );
        if (Facing == FAnim2DEntry.AnimFacing.Invalid) { return false; }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectSetFacing casted = (FEffectSetFacing)effect;
        casted.Facing = Facing;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.Target == null)) { return false; }

        // Loaded instances never hold `Invalid`; instances that skip `LoadXml` keep the `Invalid`
        // default.
        context.Target.SetFacing( Facing );

        return true;
    }
}
