/*
 * Effect that converts the context target to the proto unit named by its XML attribute.
 */
using UnityEngine;
using System.Xml;

public class FEffectConvertProtoUnit : FEffect<FContext>
{
    // FullInspector Serialization
    public string NewProtoUnit { get; protected set; } = "";

    public FEffectConvertProtoUnit()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;

        NewProtoUnit = root.GetAttrib("NewProtoUnit", NewProtoUnit);
        // A missing or empty NewProtoUnit fails the load, so a loaded effect has a name to convert
        // to.
        if (string.IsNullOrEmpty(NewProtoUnit))
            return false;

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        ((FEffectConvertProtoUnit)effect).NewProtoUnit = NewProtoUnit;
    }

    public override bool Apply(FContext context)
    {
        // Fails when there is no context or target.
        if (context == null || context.Target == null)
            return false;

        context.Target.ConvertProtoUnit(NewProtoUnit);

        return true;
    }
}
