/*
 * Defines gear slots and a prototype unit's gear: the slot it fills, a priority, a spell list
 * named UseSpell, the tag allowed to equip it, and a map from animation state to animation name.
 * LoadXML reads these from an element and keeps the current values for any missing attributes, so
 * running it on a DeepCopy of a parent's gear lets the XML override only what it names. DeepCopy
 * moves the copy and its spell list to a new owner name and copies the animation map into a new
 * dictionary. FGearSlot pairs a slot with a unit.
 */
using System.Collections.Generic;
using System.Xml;

public class FGearSlot
{
    [SaveEnum]
    public enum Slots
    {
        None = 0,
        Weapon,
        Head,
        Common,
    };

    public FGearSlot.Slots Slot
    {
        get;
        set;
    }

    public FUnit Unit
    {
        get;
        set;
    }
}

public class FProtoUnitGear
{
    public string OwnerName
    {
        get;
        protected set;
    }

    public FGearSlot.Slots GearSlot
    {
        get;
        protected set;
    }

    public int Priority
    {
        get;
        protected set;
    }

    public FSpellList UseSpell
    {
        get;
        protected set;
    } = new FSpellList("UseSpell", FSpell.OwnerTypes.Gear, "null.Gear");

    public string EquippableByTag
    {
        get;
        protected set;
    } = "All";

    /// <summary>
    /// Stays -1 until LoadXML looks up EquippableByTag through FSimTagManager.
    /// </summary>
    public int EquippableByTagID
    {
        get;
        protected set;
    } = -1;

    public FProtoUnitGear()
    {
    }

    /// <summary>
    /// The spell list is deep-copied under owner + ".Gear" so it is not shared, and the animation
    /// entries are copied one by one into the copy's own dictionary.
    /// </summary>
    public FProtoUnitGear DeepCopy(string owner)
    {
        FProtoUnitGear protoUnitGear = new FProtoUnitGear();
        protoUnitGear.OwnerName = owner;
        protoUnitGear.UseSpell = this.UseSpell.DeepCopy(owner + ".Gear");
        protoUnitGear.GearSlot = this.GearSlot;
        protoUnitGear.Priority = this.Priority;
        protoUnitGear.EquippableByTag = this.EquippableByTag;
        protoUnitGear.EquippableByTagID = this.EquippableByTagID;
        foreach (KeyValuePair<string, string> animation in this.mAnimations)
        {
            protoUnitGear.mAnimations.Add(animation.Key, animation.Value);
        }

        return protoUnitGear;
    }

    public bool LoadXML(XmlElement root, string owner)
    {
        this.OwnerName = owner;
        // Here the spell list takes the same owner name as the gear, while DeepCopy gives it owner
        // + ".Gear".
        this.UseSpell.OwnerName = owner;
        // The fallback is the name of the current slot, so a missing Slot attribute keeps the
        // slot; a value that cannot be parsed also leaves the slot unchanged, because the result
        // is only applied when parsing succeeds.
        string attrib = root.GetAttrib("Slot", this.GearSlot.ToString());
        FGearSlot.Slots value = FGearSlot.Slots.None;
        if (FEnum.TryParse<FGearSlot.Slots>(attrib, ref value))
        {
            this.GearSlot = value;
        }

        // Priority and EquippableByTag fall back to their current values in the same way, and the
        // tag ID is then looked up again from the resulting tag name, which is "All" unless set.
        this.Priority = root.GetAttrib("Priority", this.Priority);
        this.EquippableByTag = root.GetAttrib("EquippableByTag", this.EquippableByTag);
        this.EquippableByTagID = FSimTagManager.GetTagID(this.EquippableByTag);
        foreach (XmlNode item in root.ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement xmlElement = item as XmlElement;
            if (xmlElement.Name == "UseSpell")
            {
                this.UseSpell.LoadXml(xmlElement, true);
            }
            else if (xmlElement.Name == "Animation")
            {
                string attrib2 = xmlElement.GetAttrib("State", "");
                string attrib3 = xmlElement.GetAttrib("Name", "");
                // Animations with no State or Name are skipped. A State already in the table,
                // whether from the parent copy or from an earlier element, is overridden.
                if (!string.IsNullOrEmpty(attrib2) && !string.IsNullOrEmpty(attrib3))
                {
                    this.mAnimations[attrib2] = attrib3;
                }
            }
        }

        // Returns true in every case.
        return true;
    }

    public FSpell GetSpell(string name)
    {
        return this.UseSpell.GetSpell(name);
    }

    /// <summary>
    /// A state with no mapped animation gives null.
    /// </summary>
    public string GetAnimation(string stateName)
    {
        if (!this.mAnimations.ContainsKey(stateName))
        {
            return null;
        }

        return this.mAnimations[stateName];
    }

    protected Dictionary<string, string> mAnimations = new Dictionary<string, string>();
}
