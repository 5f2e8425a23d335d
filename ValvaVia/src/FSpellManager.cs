/*
 * Keeps a static, process-wide table of spells keyed by name, filled from data files.
 * AddNamedSpells registers a file with the data-file list, which was built with LoadXml as its
 * loader. GetNamedSpell is how FSpell resolves its Parent spell.
 */
using System;
using System.Collections.Generic;
using System.Xml;

// SpellManager - A singleton managing spells for runtime use (either testing or playing).
public class FSpellManager
{
    protected static Dictionary<string, FSpell> mNamedSpells = new Dictionary<string, FSpell>();
    protected static FDataFileList mDataFiles = new FDataFileList("FSpellManager", LoadXml);

    public static bool AddNamedSpells(string filename)
    {
        return mDataFiles.AddCanonicalFile(filename);
    }

    public static bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;
                if (child.Name == "Spell")
                {
                    FSpell spell = new FSpell();
                    if (spell.LoadXml(child, "NamedSpells", FSpell.OwnerTypes.None, ""))
                    {
                        // The first spell loaded under a name wins. Later duplicates, unnamed
                        // spells, and spells whose LoadXml failed are dropped silently, and the
                        // method still returns true.
                        if (!String.IsNullOrEmpty(spell.Name) && !mNamedSpells.ContainsKey(spell.Name))
                        {
                            mNamedSpells.Add(spell.Name, spell);
                        }
                    }
                }
            }
        }
        return true;
    }

    public static FSpell GetNamedSpell(string name)
    {
        // Returns null for unknown names, so callers must check before use.
        if (mNamedSpells.ContainsKey(name))
        {
            return mNamedSpells[name];
        }
        return null;
    }
}
