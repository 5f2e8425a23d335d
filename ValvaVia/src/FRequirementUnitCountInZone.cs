/*
 * Counts the units in a named zone that match a tag filter, and hands that number to the two-value
 * int operator base class for comparison. The zone name and tags come from the XML attributes Zone
 * and Tags, or from a savegame stream. DeepCopy and the save/load pair carry the same two fields.
 * Each evaluation looks up the zone by name in the context's world. When the context has a source
 * unit, that unit and its player are passed to the zone's tag matching.
 */
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// LoadInternal reads Zone only when the stored version for this type is at least 1, so this number
/// and that check must change together.
/// </summary>
[SaveVersion(1)]
public class FRequirementUnitCountInZone : FRequirementTwoValueIntOperator
{
    public FTargetTags Tags { get; protected set; }
    public string Zone { get; protected set; }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        // base.DeepCopy has already run, so base fields may be copied even when the type check
        // fails and false is returned.
        FRequirementUnitCountInZone o = otherRequirement as FRequirementUnitCountInZone;
        if (o == null)
        {
            return false;
        }
        // Tags gets its own copy, while the Zone string is simply assigned, so the source's Tags
        // must be non-null here.
        Tags = o.Tags.DeepCopy();
        Zone = o.Zone;
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitCountInZone r = new FRequirementUnitCountInZone();
        r.DeepCopy(this);
        return r;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        // A missing Zone attribute keeps the current value, but Tags is always rebuilt; a missing
        // Tags attribute is parsed as an empty string.
        Zone = root.GetAttrib("Zone", Zone);
        string saveTags = root.GetAttrib("Tags", "");
        Tags = new FTargetTags();
        Tags.ParseTags(saveTags);
        return true;
    }

    public override EvaluateReturnCode EvaluateQuantity(FContext context, out int quantity)
    {
        quantity = 0;
        if (context == null)
        {
            return EvaluateReturnCode.ERROR;
        }

        FWorld world = context.World;
        if (world == null)
        {
            return EvaluateReturnCode.ERROR;
        }

        if (Tags == null)
        {
            return EvaluateReturnCode.ERROR;
        }

        FPlayer player = null;
        FUnit srcUnit = null;
        List<FSimID> tagsIDScratchpad = new List<FSimID>();
        // Without a source unit, both player and srcUnit stay null when the zone counts matches.
        if (context.Source != null)
        {
            srcUnit = context.Source;
            player = srcUnit.Player;
        }

        FZone triggerZone = world.GetZone(Zone);
        if (triggerZone == null)
        {
            // An unknown zone name gives WARNING with quantity 0 rather than ERROR.
            return EvaluateReturnCode.WARNING;
        }

        quantity = triggerZone.CountUnitsMatchingTags(player, srcUnit, Tags, tagsIDScratchpad);
        return EvaluateReturnCode.OK;
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteRef(Tags);
        writer.WriteNullableString(Zone);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        Tags = reader.ReadRef<FTargetTags>();
        // Saves from version 0 hold no Zone.
        if (reader.GetVersion(typeof(FRequirementUnitCountInZone)) >= 1)
        {
            Zone = reader.ReadNullableString();
        }
    }


    public override string ToString()
    {
        return base.ToString() + string.Format("Tags[{0}], Zone={1}", Tags.ToString(), Zone);
    }

}
