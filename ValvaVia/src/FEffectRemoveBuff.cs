/*
 * Removes a named buff from the context target. The `All` flag is passed to the unit's removal
 * call. `Apply` requires both source and target in the context and returns the unit's own result,
 * so failure reported by the unit fails the effect.
 */
using System.Xml;
using UnityEngine;

public class FEffectRemoveBuff : FEffect<FContext>
{
    public string Buff
    {
        get;
        protected set;
    }

    public bool All
    {
        get;
        protected set;
    }

    public FEffectRemoveBuff()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if(!base.LoadXml(root))
        {
            return false;
        }

        Buff = root.GetAttrib("Buff", Buff);
        // Defaults to false when the attribute is absent.
        All = root.GetAttrib("All", All);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectRemoveBuff casted = (FEffectRemoveBuff)effect;
        casted.Buff = this.Buff;
        casted.All = this.All;
    }

    public override bool Apply(FContext context)
    {
        // The source is required here although only the target is changed.
        if((context == null) || (context.Source==null) || (context.Target==null))
        {
            return false;
        }

        return context.Target.RemoveBuff(Buff, All);
    }
}
