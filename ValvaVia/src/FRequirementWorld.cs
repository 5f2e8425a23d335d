/*
 * Passes when the name of the context's world equals the configured WorldName. The comparison
 * result is handed to the base class's bool overload, which turns it into a return code.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// Requires the current world to have a specific name.
/// </summary>
public class FRequirementWorld : FRequirement<FContext>
{
    public string WorldName { get; protected set; }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementWorld o = otherRequirement as FRequirementWorld;
        if (o == null)
        {
            return false;
        }
        WorldName = o.WorldName;
        return true;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        // A missing attribute gives an empty name rather than keeping the previous value.
        WorldName = root.GetAttrib("WorldName", "");
        return true;
    }

    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (context == null)
        {
            return EvaluateReturnCode.ERROR;
        }

        FWorld world = context.World;
        if (world == null)
        {
            return EvaluateReturnCode.ERROR;
        }

        string toMatch = WorldName;

        // The string == operator compares ordinally and is case-sensitive, so World1 does not
        // match world1.
        return EvaluateCore(world.WorldName == toMatch);
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteNullableString(WorldName);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        // The nullable read pairs with WriteNullableString in SaveInternal.
        WorldName = reader.ReadNullableString();
    }


    public override string ToString()
    {
        return base.ToString() + string.Format("({0})", WorldName);
    }
}
