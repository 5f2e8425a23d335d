using System;
using System.Collections.Generic;
using System.Xml;

// A class for holding a list of spells for a gear.
public class FSpellList : ISaveRef
{
    public string Name { get; protected set; }

    public FSpell.OwnerTypes OwnerType { get; protected set; }
    public string OwnerName { get; set; }

    protected List<FSpell> mSpells = new List<FSpell>();

    public FSpellList(string name, FSpell.OwnerTypes ownerType, string ownerName)
    {
        Init();
        Name = name;
        OwnerType = ownerType;
        OwnerName = ownerName;
    }

    public void Init()
    {
        Name = "";
        OwnerType = FSpell.OwnerTypes.None;
        OwnerName = "";
    }

    // This version returns a list so the caller can sort by priority to get the highest first.
    // That means we just return them here and if allocating a list is acceptable for the user
    // then it is fine.
    public void GetValidSpells(FWorld world, ref int minSpellPriority, FSpellTargetData parms, FUnit unit, FUnit gearUnit, string inputName, List<FGearSpellPriority> spells)
    {
        foreach (FSpell spell in mSpells)
        {
            int gearSpellPriority = gearUnit.ProtoUnit.Gear.Priority + spell.Priority;

            // Cast only matches the cast control
            if (minSpellPriority <= gearSpellPriority)
            {
                // With no input name given, only spells bound to "Interact" qualify.
                if (!string.IsNullOrEmpty(inputName))
                {
                    if (spell.InputName != inputName)
                    {
                        continue;
                    }
                }
                else if (spell.InputName != "Interact")
                {
                    continue;
                }

                // The cooldown is checked before CanApply so the more costly requirement check is
                // skipped for spells still cooling down.
                if (unit.IsOnCooldown(gearUnit, spell))
                {
                    continue;
                }

                // Then make sure the spell can be applied before we allow it to be added.
                if(spell.CanApply(world, FRandom.Generic, parms, -1) == FSpell.CanApplyStatus.Success)
                {
                    FGearSpellPriority spellPair = FGearSpellPriority.Get();
                    spellPair.GearUnit = gearUnit;
                    spellPair.Spell = spell;
                    spellPair.Priority = gearSpellPriority;
                    spells.Add(spellPair);
                    if (gearSpellPriority > minSpellPriority)
                    {
                        minSpellPriority = gearSpellPriority;
                    }
                }
            }
        }
    }

    public void GetValidSpellNames(FWorld world, FSpellTargetData parms, List<string> spellNames)
    {
        foreach (FSpell spell in mSpells)
        {
            if (!string.IsNullOrEmpty(spell.Name))
            {
                // Then make sure the spell can be applied before we allow it to be added.
                if (spell.CanApply(world, FRandom.Generic, parms, -1) == FSpell.CanApplyStatus.Success)
                {
                    // The same name from several spells is listed only once.
                    if (!spellNames.Contains(spell.Name))
                        spellNames.Add(spell.Name);
                }
            }
        }
    }

    // Get a spell by name, only if it can be applied.
    public FSpell GetAndValidateSpell(FWorld world, FSpellTargetData parms, string spellName)
    {
        FSpell foundSpell = null;
        foreach (FSpell spell in mSpells)
        {
            if (spell.Name == spellName)
            {
                foundSpell = spell;
                break;
            }
        }

        if (foundSpell == null)
            return null;

        if (foundSpell.CanApply(world, FRandom.Generic, parms, -1) != FSpell.CanApplyStatus.Success)
            return null;

        return foundSpell;
    }

    // GetSpell - Get the spell on this list by name.  Will return null if the spell
    // is not in the list.
    public FSpell GetSpell(string name)
    {
        foreach (FSpell spell in mSpells)
        {
            if (spell.Name == name)
                return spell;
        }
        return null;
    }

    /// <summary>
    /// Any spell that fails to load aborts the rest of the list, and spells already added stay in
    /// it. A Clear child drops the spells read so far. With requireUniqueNames set, empty or
    /// duplicate names also cause a failure.
    /// </summary>
    public bool LoadXml(XmlElement root, bool requireUniqueNames)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;
                if (child.Name == "Spell")
                {
                    FSpell spell = new FSpell();
                    if (!spell.LoadXml(child, OwnerName, OwnerType, Name))
                        return false;

                    if(requireUniqueNames)
                    {
                        if (String.IsNullOrEmpty(spell.Name))
                            return false;

                        if (GetSpell(spell.Name) != null)
                            return false;
                    }

                    mSpells.Add(spell);
                }
                else if (child.Name == "Clear")
                {
                    mSpells.Clear();
                }
            }
        }
        return true;
    }

    // Clear - Clears any loaded spells.
    public void Clear()
    {
        mSpells.Clear();
    }

    // GetFirstSpellByActionType - Returns the first spell with the given action type, or null.
    public FSpell GetFirstSpellByActionType(string actionType)
    {
        foreach (FSpell spell in mSpells)
        {
            if (spell.ActionType == actionType)
            {
                return spell;
            }
        }
        return null;
    }

    public void AddSpellsByActionType(string actionType, List<FSpell> spells)
    {
        if (spells == null)
        {
            return;
        }

        foreach (FSpell spell in mSpells)
        {
            if (spell.ActionType == actionType)
            {
                spells.Add(spell);
            }
        }
    }

    public FSpellList DeepCopy(string ownerName)
    {
        // Each copied spell is given the new owner name so it matches its list.
        FSpellList copy = new FSpellList(Name, OwnerType, ownerName);
        foreach (FSpell spell in mSpells)
        {
            FSpell spellCopy = spell.DeepCopy();
            spellCopy.OwnerName = ownerName;
            copy.mSpells.Add(spellCopy);
        }
        return copy;
    }

	public void SaveInternal(FSavegameWriter writer)
	{
		writer.Write(Name);
        writer.Write(OwnerName);
        writer.WriteEnum<FSpell.OwnerTypes>(OwnerType);
		writer.WriteRefList(mSpells);
	}

	public void LoadInternal(FSavegameReader reader)
    {
        // This reads the FSpell version rather than an FSpellList one, and the value is not used.
        reader.GetVersion(typeof(FSpell));

        Name = reader.ReadString();
        OwnerName = reader.ReadString();
        OwnerType = reader.ReadEnum<FSpell.OwnerTypes>(FSpell.OwnerTypes.None);
        mSpells = reader.ReadRefList<FSpell>();
    }
}
