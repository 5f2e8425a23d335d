/*
 * Loads and copies only the base effect data. Apply succeeds when the context has a source, a
 * target and a world, and acts on none of them in the code shown.
 */
using System.Xml;
using UnityEngine;

public class FEffectBeam : FEffect<FContext>
{
    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
    }

    public override bool Apply(FContext context)
    {
        // A missing source, target or world makes the effect report failure.
        if (context == null || context.Source == null || context.Target == null || context.World == null)
        {
            return false;
        }

        return true;
    }
}
