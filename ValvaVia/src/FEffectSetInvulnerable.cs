/*
 * Sets the context target's invulnerability to a configured value, and can undo it. With `Restore`
 * set, `Apply` remembers the target's prior state in this instance and `Unapply` puts it back.
 * Without `Restore`, `Unapply` does nothing and reports success.
 */
using System.Xml;
using UnityEngine;

public class FEffectSetInvulnerable : FEffect<FContext>
{
    public bool Value
    {
        get;
        protected set;
    }

    public bool Restore
    {
        get;
        protected set;
    }

    /// <summary>
    /// Instance state written by `Apply`, so the same instance must receive the matching `Unapply`.
    /// `DeepCopyData` does not copy it.
    /// </summary>
    protected bool mOriginalValue;

    public FEffectSetInvulnerable()
    {
        Value = false;
        Restore = false;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        Value = root.GetAttrib( "Value", Value );
        Restore = root.GetAttrib( "Restore", Restore );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectSetInvulnerable casted = (FEffectSetInvulnerable)effect;
        casted.Value = Value;
        casted.Restore = Restore;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.Target == null)) { return false; }

        // Captured before the change, so, for example, a target that was already invulnerable
        // stays invulnerable after the undo.
        if (Restore)
        {
            mOriginalValue = context.Target.IsInvulnerable;
        }
        context.Target.SetInvulnerable( Value );

        return true;
    }

    public override bool Unapply(FContext context)
    {
        // Checked before the context, so a non-restoring effect succeeds even with a null context.
        if (!Restore)
        {
            return true;
        }

        if ((context == null) || (context.Target == null)) { return false; }

        context.Target.SetInvulnerable( mOriginalValue );

        return true;
    }
}
