/*
 * Counts how many units from a fixed list of unique names match a tag filter, and hands that count
 * to the two-value int operator base for comparison. The names come from a Units attribute split
 * on '.', and each evaluation resolves them in the context's world. Names with no matching unit
 * are skipped. When the context has a source unit, that unit and its player are passed to the tag
 * matching.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class FRequirementUnitsInListWithTags : FRequirementTwoValueIntOperator
{
    public List<string> UnitNames { get; set; }

    public FTargetTags Tags { get; protected set; }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementUnitsInListWithTags o = otherRequirement as FRequirementUnitsInListWithTags;
        if (o == null)
        {
            return false;
        }
        // The UnitNames list reference is shared between the two requirements, while Tags gets its
        // own copy.
        UnitNames = o.UnitNames;
        Tags = o.Tags.DeepCopy();
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitsInListWithTags r = new FRequirementUnitsInListWithTags();
        r.DeepCopy(this);
        return r;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        string saveString = root.GetAttrib("Units", "");
        // For example, "Guard.Captain" yields the names Guard and Captain.
        string[] stringArray = saveString.Split('.');
        UnitNames = new List<string>(stringArray);

        string saveTags = root.GetAttrib("Tags", "");
        Tags = new FTargetTags();
        Tags.ParseTags(saveTags);
        return true;
    }

    /// <summary>
    /// This list is reused across evaluations and cleared at the start of each one.
    /// </summary>
    protected List<FUnit> mUnitsScratchpad = new List<FUnit>();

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
        // Without a source unit, both player and srcUnit stay null during matching.
        if (context.Source != null)
        {
            srcUnit = context.Source;
            player = srcUnit.Player;
        }

        mUnitsScratchpad.Clear();
        foreach (var name in UnitNames)
        {
            FUnit unit = world.GetUnitByUniqueName(name);
            if (unit != null)
            {
                mUnitsScratchpad.Add(unit);
            }
        }

        // Only resolved units are counted, so the quantity ranges from 0 to the number of names
        // found.
        quantity = Tags.CountUnitsMatching(mUnitsScratchpad, player, srcUnit, tagsIDScratchpad);

        return EvaluateReturnCode.OK;
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(UnitNames);
        writer.WriteRef(Tags);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        UnitNames = reader.ReadStringList();
        Tags = reader.ReadRef<FTargetTags>();
    }


    public override string ToString()
    {
        return base.ToString() + UnitNames + "." + Tags.ToString();
    }

}
