/*
 * Plays a named animation on the context target, optionally jumping to a time and turning to a
 * facing. `LoadXml` requires an animation name and a facing that parses to a valid enum value.
 * `Apply` does nothing while the target has queued actions.
 */
using System.Xml;
using UnityEngine;

public class FEffectPlayAnim : FEffect<FContext>
{
    public string AnimName
    {
        get;
        protected set;
    }

    public float Speed
    {
        get;
        protected set;
    }

    public float Time
    {
        get;
        protected set;
    }

    public FAnim2DEntry.AnimFacing Facing
    {
		get;
		protected set;
	} = FAnim2DEntry.AnimFacing.Invalid;

    public FEffectPlayAnim()
    {
        AnimName = "";
        Speed = 1.0f;
        // Negative means "do not set the animation time"; `Apply` tests for `Time >= 0`.
        Time = -1.0f;
        Facing = FAnim2DEntry.AnimFacing.Invalid;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        AnimName = root.GetAttrib( "Anim", AnimName );
        if (!AnimName.Valid()) { return false; }

        Speed = root.GetAttrib( "Speed", Speed );
        Time = root.GetAttrib( "Time", Time );

        // A missing `Facing` attribute parses "None"; any text that parses to `Invalid` makes
        // loading fail.
        string facingStr = root.GetAttrib( "Facing", "None" );
        Facing = FEnum.Parse<FAnim2DEntry.AnimFacing>( facingStr, FAnim2DEntry.AnimFacing.Invalid );
        if (Facing == FAnim2DEntry.AnimFacing.Invalid) { return false; }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectPlayAnim casted = (FEffectPlayAnim)effect;
        casted.AnimName = AnimName;
        casted.Speed = Speed;
        casted.Time = Time;
        casted.Facing = Facing;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.Target == null) || (context.World == null)) { return false; }
        // Any queued action blocks the animation, so it cannot override an action in progress.
        if (context.Target.ActionList.Count > 0) { return false; }

        // If the unit cannot play the animation, time and facing are left unchanged.
        if (!context.Target.PlayAnim( AnimName, -1, false, null, true )) { return false; }

        // `Speed` is used only together with an explicit time; with the default `Time` of -1,
        // neither is applied.
        if (Time >= 0.0f)
        {
            context.Target.SetAnimTime( Time, Speed );
        }

        if(Facing != FAnim2DEntry.AnimFacing.Invalid)
        {
            context.Target.SetFacing( Facing );
        }

        return true;
    }
}
