/*
 * Keeps a process-wide registry that gives each tag name a sequential integer ID, and answers
 * which tags an ISimTagContainer carries. The static constructor builds the data-file list with
 * LoadXml as its callback, then calls Init, which registers the built-in names and stores their
 * IDs in the static properties. Further names arrive through AddTags, whose data files feed
 * LoadXml, or directly through GetOrCreateTagID. Every ID is also the tag's index in mTagList, and
 * the int lookups rely on that. Clear drops everything and rebuilds only the built-ins, so tags
 * from data files are gone until they are added again.
 */
using System.Collections.Generic;
using System.Xml;

public class FSimTagManager
{
    /// <summary>
    /// Separator used by JoinTags and SplitTags, so ["Mob", "Flying"] joins to "Mob.Flying".
    /// </summary>
    public const string cTagDelimiter = ".";
    /// <summary>
    /// mTagsByName maps a name to its ID, and mTagList holds tags in ID order, so mTagList[id].ID
    /// == id. Both grow together in GetOrCreateTagID and are null only between Clear and Init.
    /// </summary>
    protected static Dictionary<string, int> mTagsByName;
    protected static List<FSimTag> mTagList;
    /// <summary>
    /// Created with LoadXml as its callback and fed through AddTags.
    /// </summary>
    protected static FDataFileList mDataFiles;

    /// <summary>
    /// The value -1 means not registered. Init assigns every one of these ID properties, and Clear
    /// calls Init again, which reassigns them.
    /// </summary>
    public static int AllTagID
    {
        get;
        protected set;
    } = -1;

    public static int NoneTagID
    {
        get;
        protected set;
    } = -1;
    public static int AttackDummyTagID
    {
        get;
        protected set;
    } = -1;
    public static int MobTagID
    {
        get;
        protected set;
    } = -1;
    public static int NPCTagID
    {
        get;
        protected set;
    } = -1;
    public static int SearchableTagID
    {
        get;
        protected set;
    } = -1;
    public static int AttackableTagID
    {
        get;
        protected set;
    } = -1;
    public static int PickupTagID
    {
        get;
        protected set;
    } = -1;
    public static int BlinkOutPowerUpTagID
    {
        get;
        protected set;
    } = -1;

    public static int AutoPickupTagID
    {
        get;
        protected set;
    } = -1;
    public static int MoneyUnitTagID
    {
        get;
        protected set;
    } = -1;
    public static int ShowDamageFlyoffTagID
    {
        get;
        protected set;
    } = -1;
    public static int PlayerCharacterTagID
    {
        get;
        protected set;
    } = -1;
    public static int MainUnitTagID
    {
        get;
        protected set;
    } = -1;
    public static int AlarmSwitchTagID
    {
        get;
        protected set;
    } = -1;
    public static int EscortUnitTagID
    {
        get;
        protected set;
    } = -1;
    public static int MuteHintTagID
    {
        get;
        protected set;
    } = -1;
    public static int PowerUseTagID
    {
        get;
        protected set;
    } = -1;
    public static int HealUnitTagID
    {
        get;
        protected set;
    } = -1;
    public static int DisableLightingTagID
    {
        get;
        protected set;
    } = -1;
    public static int EnergyPickupTagID
    {
        get;
        protected set;
    } = -1;
    public static int ProjectileTagID
    {
        get;
        protected set;
    } = -1;
    public static int AutoChargesTagID
    {
        get;
        protected set;
    } = -1;
    public static int AutoBeamsTagID
    {
        get;
        protected set;
    } = -1;
    public static int StunnableTagID
    {
        get;
        protected set;
    } = -1;

    public static int QuestInWorldMarkerID
    {
        get;
        protected set;
    } = -1;

    public static int SideQuestInWorldMarkerTagID
    {
        get;
        protected set;
    } = -1;

    public static int CanWarpTagID
    {
        get;
        protected set;
    } = -1;

    public static int VentTagID
    {
        get;
        protected set;
    } = -1;

    public static int IsAStoreTagID
    {
        get;
        protected set;
    } = -1;

    public static int IsAFenceTagID
    {
        get;
        protected set;
    } = -1;

    public static int CanSellTagID
    {
        get;
        protected set;
    } = -1;

    public static int IsACraftingStationTagID
    {
        get;
        protected set;
    } = -1;

    public static int BaseHealthPickupTagID
    {
        get;
        protected set;
    } = -1;

    public static int FriendlyCharacterTagID
    {
        get;
        protected set;
    } = -1;

    public static int EnemyCharacterTagID
    {
        get;
        protected set;
    } = -1;

    public static int EmittedTagID
    {
        get;
        protected set;
    } = -1;

    public static int BreakableTagID
    {
        get;
        protected set;
    } = -1;

    public static int CanDashTagID
    {
        get;
        protected set;
    } = -1;

    public static int AllowDashTagID
    {
        get;
        protected set;
    } = -1;

    public static int BasePoolTagID
    {
        get;
        protected set;
    } = -1;

    public static int BaseBuildingTagID
    {
        get;
        protected set;
    } = -1;

    public static int DoorTagID
    {
        get;
        protected set;
    } = -1;

    public static int HackingSkillsTagID
    {
        get;
        protected set;
    } = -1;

    public static int NeedsHackingSkillsTagID
    {
        get;
        protected set;
    } = -1;
    public static int PickupImmediatelyTagID
    {
        get;
        protected set;
    } = -1;

    public static int PushableTagID
    {
        get;
        protected set;
    } = -1;

    public static int BoltCutterTagID
    {
        get;
        protected set;
    } = -1;

    public static int NeedsBoltCutterTagID
    {
        get;
        protected set;
    } = -1;

    public static int FlyingTagID
    {
        get;
        protected set;
    } = -1;

    public static int BaseControlUnitTagID
    {
        get;
        protected set;
    } = -1;

    public static int GearTagID
    {
        get;
        protected set;
    } = -1;

    /// <summary>
    /// Init registers this under the same name as QuestInWorldMarkerID. GetOrCreateTagID therefore
    /// returns the existing ID, and both properties hold the same number.
    /// </summary>
    public static int QuestInWorldMarkerTagID
    {
        get;
        protected set;
    } = -1;

    public static int BaseTrinketTagID
    {
        get;
        protected set;
    } = -1;

    /// <summary>
    /// Holds a tag ID like the properties around it, registered under the name
    /// "ResetOnWorldMapLoad".
    /// </summary>
    public static int ResetOnWorldMapLoad
    {
        get;
        protected set;
    } = -1;

    public static int GnomeTagID
    {
        get;
        protected set;
    } = -1;

    public static int ExplodesBouldersTagID
    {
        get;
        protected set;
    } = -1;

    public static int ExplodableTagID
    {
        get;
        protected set;
    } = -1;

    public static int BossCameraTagID
    {
        get;
        protected set;
    } = -1;

    /// <summary>
    /// Unlike the protected setters above, this one and the three that follow have private setters,
    /// so subclasses cannot assign them.
    /// </summary>
    public static int ExcludeFromSaveTagID
    {
        get;
        private set;
    } = -1;

    public static int BillyBossIgnoreSourceObstructionRadius
    {
        get;
        private set;
    } = -1;

    public static int ControlUnitTagID
    {
        get;
        private set;
    } = -1;

    public static int LootHighlightTagID
    {
        get;
        private set;
    } = -1;

    /// <summary>
    /// The next ID to hand out. It equals mTagList.Count whenever the list exists, because each new
    /// tag takes this value and then increments it, and Clear resets it along with the list.
    /// </summary>
    protected static int mNextTagID = 0;

    /// <summary>
    /// Runs once, before the class is first used, so the tables and built-in IDs exist by the time
    /// any member is touched. Because Init already runs here, a later Init call without Clear only
    /// logs an error.
    /// </summary>
    static FSimTagManager()
    {
        FSimTagManager.mDataFiles = new FDataFileList("FSimTagManager", new System.Func<System.Xml.XmlElement, bool>(LoadXml));
        Init();
    }

    public static void Init()
    {
        // Reallocating would discard every existing tag. Clear sets the list to null first so that
        // its own Init call gets past this check.
        if (mTagList != null)
        {
            FSim.Error("FSimTagManager::Init: Error, tags are already allocated.");
            return;
        }

        mTagList = new List<FSimTag>();
        mTagsByName = new Dictionary<string, int>();

        // IDs follow call order starting at 0, so "All" is 0 and "None" is 1. Inserting or
        // reordering a line here shifts the ID of every tag registered after it, including tags
        // from data files.
        AllTagID = GetOrCreateTagID("All", false);
        NoneTagID = GetOrCreateTagID("None", false);
        AttackDummyTagID = GetOrCreateTagID("AttackDummy", false);
        MobTagID = GetOrCreateTagID("Mob", false);
        NPCTagID = GetOrCreateTagID("NPC", false);
        SearchableTagID = GetOrCreateTagID("Searchable", false);
        AttackableTagID = GetOrCreateTagID("Attackable", false);
        PickupTagID = GetOrCreateTagID("Pickup", false);
        BlinkOutPowerUpTagID = GetOrCreateTagID("BlinkOutPowerUp", false);
        AutoPickupTagID = GetOrCreateTagID("AutoPickup", false);
        MoneyUnitTagID = GetOrCreateTagID("MoneyUnit", false);
        ShowDamageFlyoffTagID = GetOrCreateTagID("ShowDamageFlyoff", false);
        PlayerCharacterTagID = GetOrCreateTagID("PlayerCharacter", false);
        MainUnitTagID = GetOrCreateTagID("MainUnit", false);
        AlarmSwitchTagID = GetOrCreateTagID("AlarmSwitch", false);
        EscortUnitTagID = GetOrCreateTagID("EscortUnit", false);
        MuteHintTagID = GetOrCreateTagID("MuteHint", false);
        PowerUseTagID = GetOrCreateTagID("PowerUseUnit", false);
        HealUnitTagID = GetOrCreateTagID("HealUnit", false);
        DisableLightingTagID = GetOrCreateTagID("DisableLighting", false);
        EnergyPickupTagID = GetOrCreateTagID("EnergyPickup", false);
        ProjectileTagID = GetOrCreateTagID("Projectile", false);
        AutoChargesTagID = GetOrCreateTagID("AutoCharges", false);
        AutoBeamsTagID = GetOrCreateTagID("AutoBeams", false);
        StunnableTagID = GetOrCreateTagID("Stunnable", false);
        QuestInWorldMarkerID = GetOrCreateTagID("QuestInWorldMarker", false);
        CanWarpTagID = GetOrCreateTagID("CanWarp", false);
        VentTagID = GetOrCreateTagID("Vent", false);
        IsAStoreTagID = GetOrCreateTagID("IsAStore", false);
        IsAFenceTagID = GetOrCreateTagID("IsAFence", false);
        CanSellTagID = GetOrCreateTagID("CanSell", false);
        IsACraftingStationTagID = GetOrCreateTagID("IsACraftingStation", false);
        BaseHealthPickupTagID = GetOrCreateTagID("BaseHealthPickup", false);
        FriendlyCharacterTagID = GetOrCreateTagID("FriendlyCharacter", false);
        EnemyCharacterTagID = GetOrCreateTagID("EnemyCharacter", false);
        EmittedTagID = GetOrCreateTagID("Emitted", false);
        BreakableTagID = GetOrCreateTagID("Breakable", false);
        CanDashTagID = GetOrCreateTagID("CanDash", false);
        AllowDashTagID = GetOrCreateTagID("AllowDash", false);
        BasePoolTagID = GetOrCreateTagID("BasePool", false);
        BaseBuildingTagID = GetOrCreateTagID("BaseBuilding", false);
        DoorTagID = GetOrCreateTagID("Door", false);
        HackingSkillsTagID = GetOrCreateTagID("HackingSkills", false);
        NeedsHackingSkillsTagID = GetOrCreateTagID("NeedsHackingSkills", false);
        PickupImmediatelyTagID = GetOrCreateTagID("PickupImmediately", false);
        PushableTagID = GetOrCreateTagID("Pushable", false);
        BoltCutterTagID = GetOrCreateTagID("BoltCutter", false);
        NeedsBoltCutterTagID = GetOrCreateTagID("NeedsBoltCutter", false);
        FlyingTagID = GetOrCreateTagID("Flying", false);
        BaseControlUnitTagID = GetOrCreateTagID("BaseControlUnit", false);
        GearTagID = GetOrCreateTagID("Gear", false);
        QuestInWorldMarkerTagID = GetOrCreateTagID("QuestInWorldMarker", false);
        SideQuestInWorldMarkerTagID = GetOrCreateTagID("SideQuestInWorldMarker", false);
        BaseTrinketTagID = GetOrCreateTagID("BaseTrinket", false);
        ResetOnWorldMapLoad = GetOrCreateTagID("ResetOnWorldMapLoad", false);
        GnomeTagID = GetOrCreateTagID("BaseGardenGnome", false);
        ExplodesBouldersTagID = GetOrCreateTagID("ExplodesBoulders", false);
        ExplodableTagID = GetOrCreateTagID("Explodable", false);
        BossCameraTagID = GetOrCreateTagID("BossCamera", false);
        ExcludeFromSaveTagID = GetOrCreateTagID("ExcludeFromSave", false);
        BillyBossIgnoreSourceObstructionRadius = GetOrCreateTagID("BillyBossIgnoreSourceObstructionRadius", false);
        ControlUnitTagID = GetOrCreateTagID("ControlUnit", false);
        LootHighlightTagID = GetOrCreateTagID("LootHighlight", false);
    }

    public static bool AddTags(string filename)
    {
        int prevTagNumber = mNextTagID;
        mDataFiles.AddCanonicalFile(filename);
        // The logged count is the rise in mNextTagID across the AddCanonicalFile call, that is,
        // the tags created during that call. The method returns true regardless of what LoadXml
        // reported.
        FSim.LogFile("FSimTagManager::AddTags: Complete, loaded " + (mNextTagID - prevTagNumber) + " tags from '" + filename + "'.");
        return true;
    }

    /// <summary>
    /// Walks only the direct children that are elements, and skips a child whose Name comes back
    /// empty. A name that is already registered, including any built-in, is logged as an error and
    /// makes the result false. The loop still continues, so the rest of the file loads. New names
    /// are created as non-unique.
    /// </summary>
    public static bool LoadXml(XmlElement root)
    {
        bool success = true;
        foreach (XmlNode curr in root.ChildNodes)
        {
            if (curr.NodeType == XmlNodeType.Element)
            {
                string tagName = (curr as XmlElement).GetAttrib("Name", "");
                if (!string.IsNullOrEmpty(tagName))
                {
                    int id = GetTagID(tagName);
                    if (id >= 0)
                    {
                        // This is an error.  The tag is already loaded.  We must always maintain the integrity of the tag list.
                        FSim.Error("FSimTagManager::LoadXML: '" + tagName + "' already exists.");
                        success = false;
                    }
                    else
                    {
                        GetOrCreateTagID(tagName, false);
                    }
                }
            }
        }

        return success;
    }

    public static string GetTagName(int id)
    {
        // Out-of-range IDs, including the -1 used for unknown tags, return null instead of
        // throwing.
        if ((id < 0) || (id >= mTagList.Count))
        {
            return null;
        }
        return mTagList[id].Name;
    }

    /// <summary>
    /// Duplicate IDs collapse into one name, and all invalid IDs together add a single null entry.
    /// </summary>
    public static HashSet<string> GetTagNames(IEnumerable<int> ids)
    {
        HashSet<string> names = new HashSet<string>();
        foreach(int id in ids)
        {
            names.Add(GetTagName(id));
        }
        return names;
    }

    /// <summary>
    /// Both outputs are filled in every case. On failure, name is null and unique is false.
    /// </summary>
    public static bool TryGetTagNameAndUniqueness(int id, out string name, out bool unique)
    {
        FSimTag? tag = GetSimTag(id);
        if(tag != null)
        {
            name = tag.Value.Name;
            unique = tag.Value.Unique;
            return true;
        }
        name = null;
        unique = false;
        return false;
    }

    /// <summary>
    /// An unknown ID counts as not unique.
    /// </summary>
    public static bool TagIsUnique(int id)
    {
        FSimTag? tag = GetSimTag(id);
        if (tag == null) return false;
        return tag.Value.Unique;
    }

    public static int GetTagID(string name)
    {
        // -1 is passed as the fallback, matching the -1 sentinel the ID properties start with.
        return mTagsByName.Get(name, -1);
    }

    /// <summary>
    /// A null or empty name returns -1 and creates nothing. An existing name returns its ID and
    /// ignores unique, so the flag only takes effect when the tag is first created. For example,
    /// with mNextTagID at 70, a new name gets ID 70 at index 70 of mTagList, and the counter moves
    /// to 71.
    /// </summary>
    public static int GetOrCreateTagID(string name, bool unique = false)
    {
        if (string.IsNullOrEmpty(name))
        {
            return -1;
        }

        var tag = GetSimTag(name);
        if (tag != null)
        {
            return tag.Value.ID;
        }

        FSimTag newTag = new FSimTag();
        newTag.Name = name;
        newTag.ID = mNextTagID;
        newTag.Unique = unique;
        // Adding to the list and the dictionary together, with the ID equal to the list index,
        // keeps GetSimTag(int) and GetTagID in step.
        mTagList.Add(newTag);
        mTagsByName.Add(newTag.Name, newTag.ID);
        ++mNextTagID;
        return newTag.ID;
    }

    public static FDataFileList GetDataFiles()
    {
        return mDataFiles;
    }

    public static string JoinTags(List<string> tags)
    {
        return string.Join(cTagDelimiter, tags.ToArray());
    }

    public static List<string> SplitTags(string tagString)
    {
        List<string> tags;
        if (!string.IsNullOrEmpty(tagString))
        {
            // "Mob.Flying" splits into ["Mob", "Flying"]. Repeated or trailing dots yield empty
            // strings, so "Mob..Flying" gives three entries with an empty middle one.
            tags = new List<string>(tagString.Split(cTagDelimiter.ToCharArray()));
        }
        else
        {
            // Null or empty input gives an empty list, not a list holding one empty string.
            tags = new List<string>();
        }
        return tags;
    }

    /// <summary>
    /// Nulling the tables lets Init pass its guard and rebuild the built-ins from ID 0. Init
    /// reassigns every ID property, including any not reset here. Tags added from data files or
    /// through GetOrCreateTagID are gone afterwards.
    /// </summary>
    public static void Clear()
    {
        mTagList = null;
        mTagsByName = null;
        mNextTagID = 0;
        AllTagID = -1;
        NoneTagID = -1;
        AttackDummyTagID = -1;
        MobTagID = -1;
        NPCTagID = -1;
        SearchableTagID = -1;
        AttackableTagID = -1;
        PickupTagID = -1;
        AutoPickupTagID = -1;
        MoneyUnitTagID = -1;
        ShowDamageFlyoffTagID = -1;
        PlayerCharacterTagID = -1;
        MainUnitTagID = -1;
        AlarmSwitchTagID = -1;
        EscortUnitTagID = -1;
        MuteHintTagID = -1;
        PowerUseTagID = -1;
        HealUnitTagID = -1;
        DisableLightingTagID = -1;
        EnergyPickupTagID = -1;
        ProjectileTagID = -1;
        AutoChargesTagID = -1;
        AutoBeamsTagID = -1;
        StunnableTagID = -1;
        QuestInWorldMarkerID = -1;
        CanWarpTagID = -1;
        VentTagID = -1;
        IsAStoreTagID = -1;
        IsAFenceTagID = -1;
        CanSellTagID = -1;
        IsACraftingStationTagID = -1;
        BaseHealthPickupTagID = -1;
        FriendlyCharacterTagID = -1;
        EnemyCharacterTagID = -1;
        EmittedTagID = -1;
        BreakableTagID = -1;
        CanDashTagID = -1;
        AllowDashTagID = -1;
        BasePoolTagID = -1;
        BaseBuildingTagID = -1;
        DoorTagID = -1;
        HackingSkillsTagID = -1;
        NeedsHackingSkillsTagID = -1;
        PickupImmediatelyTagID = -1;
        PushableTagID = -1;
        BoltCutterTagID = -1;
        NeedsBoltCutterTagID = -1;
        FlyingTagID = -1;
        BaseControlUnitTagID = -1;
        GearTagID = -1;
        QuestInWorldMarkerTagID = -1;
        BaseTrinketTagID = -1;
        ResetOnWorldMapLoad = -1;
        GnomeTagID = -1;
        ExplodesBouldersTagID = -1;
        LootHighlightTagID = -1;

        Init();
    }

    public static bool ContainerIsTag(ISimTagContainer container, int id)
    {
        // -1 is the unknown-tag sentinel, so it never matches, even if a container's set held it.
        if (id == -1)
        {
            return false;
        }

        // A null container or a null tag set counts as carrying no tags.
        if (container != null)
        {
            HashSet<int> tags = container.Tags;
            if (tags != null)
            {
                return tags.Contains(id);
            }
        }

        return false;
    }

    /// <summary>
    /// An empty tagIDs returns true, and any -1 among the IDs makes the result false.
    /// </summary>
    public static bool ContainerHasAllTags(ISimTagContainer container, IEnumerable<int> tagIDs)
    {
        foreach (int tag in tagIDs)
        {
            if (!ContainerIsTag(container, tag))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An empty tagIDs returns false.
    /// </summary>
    public static bool ContainerHasAnyTag(ISimTagContainer container, IEnumerable<int> tagIDs)
    {
        foreach (int tag in tagIDs)
        {
            if (ContainerIsTag(container, tag))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a new set holding only the container's tags that were flagged unique when created.
    /// IDs unknown to the registry are left out.
    /// </summary>
    public static HashSet<int> ContainerGetUniqueTags(ISimTagContainer container)
    {
        HashSet<int> unique = new HashSet<int>();
        foreach(int tag in container.Tags)
        {
            if(TagIsUnique(tag))
            {
                unique.Add(tag);
            }
        }
        return unique;
    }

    /// <summary>
    /// FSimTag? requires FSimTag to be a value type, so callers get a copy of the entry. The bounds
    /// check relies on an ID being its own index in mTagList.
    /// </summary>
    private static FSimTag? GetSimTag(int id)
    {
        if ((id < 0) || (id >= mTagList.Count))
        {
            return null;
        }
        return mTagList[id];
    }

    /// <summary>
    /// An unknown name becomes -1 through GetTagID, so this returns null.
    /// </summary>
    private static FSimTag? GetSimTag(string name)
    {
        return GetSimTag(GetTagID(name));
    }
}
