/*
 * Projectile definitions are read from XML elements into FProjectile objects, which hold flight
 * and targeting settings plus effect lists keyed by event name, and FProjectileManager indexes
 * them in two static dictionaries, one by name and one by DBID. FProjectileManager.LoadXml is
 * passed to an FDataFileList as its parse callback, so files registered through AddProjectiles
 * reach it through that list. At run time the OnStart, OnUpdate, OnCollide, OnDamageTaken,
 * OnComplete and OnTag calls all go through OnEvent, which applies the stored effect list for that
 * event to the given targets, with the projectile added to the context. SaveInternal and
 * LoadInternal write and read the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

[SaveVersion(0)]
public class FProjectile : ISaveRef
{
    [SaveEnum]
    public enum MovementTypes { Standard, Rolling };

    public int DBID { get; protected set; }
    public string Name { get; protected set; }
    public string GOTree { get; protected set; }
    public FPlayer.Alliances TargetType { get; protected set; }
    public float UpdateInterval { get; protected set; }
    public float FlightTime { get; protected set; }
    public float MaxRange { get; protected set; }
    public float MoveSpeed { get; protected set; }
    public int MaxCollisions { get; protected set; }
    public bool HitTargetOnly { get; protected set; }
    public MovementTypes MovementType { get { return mMovementType; } set { mMovementType = value; } }
    /// <summary>
    /// Backing field for MovementType, which starts as Standard.
    /// </summary>
    protected MovementTypes mMovementType = MovementTypes.Standard;
    public float LeadPercent { get; protected set; }
    public float LeadJitter { get; protected set; }

    /// <summary>
    /// Effect lists keyed by event element name; OnTag entries are keyed by "OnTag" plus the node's
    /// Type attribute, so Type="Explode" is stored as "OnTagExplode". Events without an entry make
    /// OnEvent return false.
    /// </summary>
    protected Dictionary<string, FEffectList> mEffects = new Dictionary<string, FEffectList>();

    /// <summary>
    /// These defaults are also the fallbacks LoadXml passes for any attribute the XML leaves out.
    /// </summary>
    public FProjectile()
    {
        DBID = -1;
        Name = "";
        GOTree = "";
        TargetType = FPlayer.Alliances.Self;
        UpdateInterval = 0.0f;
        MaxRange = -1.0f;
        MoveSpeed = 0.0f;
        FlightTime = -1.0f;
        MaxCollisions = 1;
        HitTargetOnly = true;
        LeadPercent = 0.0f;
        LeadJitter = 0.0f;
    }

    /// <summary>
    /// Each field is read from an attribute with its current value passed as the fallback. The
    /// method returns false only when root is null. Some attribute names differ from the property
    /// names: Duration feeds FlightTime and UseCollision feeds HitTargetOnly.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        if (root == null)
        {
            return false;
        }

        DBID = root.GetAttrib("DBID", DBID);
        Name = root.GetAttrib("Name", Name);
        GOTree = root.GetAttrib("GOTree", GOTree);
        TargetType = root.GetAttribEnum("TargetType", TargetType);
        MaxRange = root.GetAttrib("MaxRange", MaxRange);
        FlightTime = root.GetAttrib("Duration", FlightTime);
        MoveSpeed = root.GetAttrib("MoveSpeed", MoveSpeed);
        MaxCollisions = root.GetAttrib("MaxCollisions", MaxCollisions);
        HitTargetOnly = root.GetAttrib("UseCollision", HitTargetOnly);
        MovementType = root.GetAttribEnum("MovementType", MovementType);
        LeadPercent = root.GetAttrib("LeadPercent", LeadPercent);
        LeadJitter = root.GetAttrib("LeadJitter", LeadJitter);

        // Only children with one of these names become effect lists; any other child element is
        // ignored.
        string[] validEventNodeNames = {
            "OnStart",
            "OnUpdate",
            "OnCollide",
            "OnDamageTaken",
            "OnComplete",
            "OnTag",
        };

        // Each child is compared against every valid name. A match builds an FEffectList from that
        // child, and a list with no effects is not stored.
        foreach (XmlElement node in root.Elements())
        {
            foreach (string elementName in validEventNodeNames)
            {
                if (node.Name == elementName)
                {
                    FEffectList effectList = new FEffectList();
                    effectList.LoadXml(node);
                    if (effectList.GetNumEffects() == 0)
                    {
                        // This continues the inner loop, so an empty list is dropped and no key is
                        // added for it.
                        continue;
                    }

                    string key = elementName;
                    if (elementName == "OnTag")
                    {
                        key = key + node.GetAttrib("Type", "");
                    }

                    // Dictionary.Add throws ArgumentException on a repeated key, for example two
                    // OnStart children, or two OnTag children with the same Type.
                    mEffects.Add(key, effectList);
                }

                // This tests node.Name rather than elementName, so an OnUpdate child sets
                // UpdateInterval in later passes of the inner loop even when its effect list was
                // empty and skipped.
                if (node.Name == "OnUpdate")
                {
                    UpdateInterval = node.GetAttrib("UpdateInterval", UpdateInterval);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Builds one effect per Effect child through FEffect.CreateFromXmlNode and drops null results;
    /// a null root gives an empty list.
    /// </summary>
    public List<FEffect<FContext>> LoadXmlForEvent(XmlElement root)
    {
        List<FEffect<FContext>> toReturn = new List<FEffect<FContext>>();
        if (root == null)
        {
            return toReturn;
        }

        foreach (XmlElement node in root.Elements())
        {
            if (node.Name == "Effect")
            {
                FEffect<FContext> effect = FEffect<FContext>.CreateFromXmlNode(node);
                if (effect != null)
                {
                    toReturn.Add(effect);
                }
            }
        }

        return toReturn;
    }

    public bool OnStart(FUnit referenceUnit, List<FSimID> targetIDs, FUnit projectile)
    {
        return OnEvent("OnStart", referenceUnit, targetIDs, projectile);
    }

    public bool OnComplete(FUnit referenceUnit, List<FSimID> targetIDs, FUnit projectile)
    {
        return OnEvent("OnComplete", referenceUnit, targetIDs, projectile);
    }

    public bool OnUpdate(FUnit referenceUnit, List<FSimID> targetIDs, FUnit projectile, float deltaTime)
    {
        return OnEvent("OnUpdate", referenceUnit, targetIDs, projectile);
    }

    public bool OnCollide(FUnit referenceUnit, List<FSimID> targetIDs, FUnit projectile)
    {
        return OnEvent("OnCollide", referenceUnit, targetIDs, projectile);
    }

    public bool OnDamageTaken(FUnit referenceUnit, List<FSimID> targetIDs, FUnit projectile)
    {
        return OnEvent("OnDamageTaken", referenceUnit, targetIDs, projectile);
    }

    /// <summary>
    /// The tag name is appended with no separator, so it must equal the Type attribute that LoadXml
    /// used to build the key.
    /// </summary>
    public bool OnTag(string name, FUnit referenceUnit, List<FSimID> targetIDs, FUnit projectile)
    {
        return OnEvent("OnTag" + name, referenceUnit, targetIDs, projectile);
    }

    /// <summary>
    /// Returns false when no list was stored for the event. Otherwise it builds target data with
    /// referenceUnit as the source and its player's ID as CameraID, creates a context sourced from
    /// referenceUnit, exposes the projectile under the name "Projectile", applies the list and
    /// returns true. referenceUnit must not be null, because its SimID and Player are read.
    /// </summary>
    protected bool OnEvent(string name, FUnit referenceUnit, List<FSimID> targetIDs, FUnit projectile)
    {
        FEffectList effectList = mEffects.Get(name, null);
        if (effectList == null)
        {
            return false;
        }

        FSpellTargetData targetData = new FSpellTargetData();
        targetData.SourceID = referenceUnit.SimID;
        targetData.AddTargets(targetIDs);
        targetData.CameraID = referenceUnit.Player.ID;

        FContext context = referenceUnit.CreateContextAsSource();
        context.AddNamedUnit("Projectile", projectile);
        FSpell spell = null;

        effectList.Apply(context, targetData);
        return true;
    }

    /// <summary>
    /// The write order is the save layout; LoadInternal reads the same fields with the same types
    /// in the same order, so a new field must be added to both at the same position.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(DBID);
        writer.Write(Name);
        writer.Write(GOTree);
        writer.WriteEnum(TargetType);
        writer.Write(UpdateInterval);
        writer.Write(FlightTime);
        writer.Write(MaxRange);
        writer.Write(MoveSpeed);
        writer.Write(MaxCollisions);
        writer.Write(HitTargetOnly);
        writer.WriteEnum(mMovementType);
        writer.Write(LeadPercent);
        writer.Write(LeadJitter);
        writer.WriteStringRefDict(mEffects);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        DBID = reader.ReadInt();
        Name = reader.ReadString();
        GOTree = reader.ReadString();
        // The enum reader is given None as its fallback, which differs from the constructor
        // default of Self.
        TargetType = reader.ReadEnum(FPlayer.Alliances.None);
        UpdateInterval = reader.ReadFloat();
        FlightTime = reader.ReadFloat();
        MaxRange = reader.ReadFloat();
        MoveSpeed = reader.ReadFloat();
        MaxCollisions = reader.ReadInt();
        HitTargetOnly = reader.ReadBool();
        mMovementType = reader.ReadEnum(MovementTypes.Standard);
        LeadPercent = reader.ReadFloat();
        LeadJitter = reader.ReadFloat();
        // This replaces the whole dictionary instead of merging into the existing one.
        mEffects = reader.ReadStringRefDict<FEffectList>();
    }
}

/// <summary>
/// Static registry of loaded projectiles; all of its state lives in static fields shared across the
/// program.
/// </summary>
public class FProjectileManager
{
    /// <summary>
    /// Both indexes hold the same FProjectile objects, and Clear empties both.
    /// </summary>
    protected static Dictionary<string, FProjectile> mProjectilesByName = new Dictionary<string, FProjectile>();
    protected static Dictionary<int, FProjectile> mProjectilesByDBID = new Dictionary<int, FProjectile>();

    /// <summary>
    /// Registers the static LoadXml as the parse callback for the data files tracked under this
    /// name.
    /// </summary>
    protected static FDataFileList mDataFiles = new FDataFileList("FProjectileManager", LoadXml);

    /// <summary>
    /// Only registers filename with mDataFiles; parsing happens when the list invokes LoadXml. The
    /// result is always true.
    /// </summary>
    public static bool AddProjectiles(string filename)
    {
        mDataFiles.AddCanonicalFile(filename);
        return true;
    }

    /// <summary>
    /// Converts a DBID-keyed count map into a name-keyed one: {5: 3} becomes {"Arrow": 3} when
    /// projectile 5 is named Arrow. Unknown DBIDs are dropped, and a null input gives an empty
    /// dictionary.
    /// </summary>
    public static Dictionary<string, int> ToNames(Dictionary<int, int> asDbids)
    {
        Dictionary<string, int> toReturn = new Dictionary<string, int>();
        if (asDbids != null)
        {
            foreach (KeyValuePair<int, int> kvp in asDbids)
            {
                FProjectile projectile = GetProjectileByDBID(kvp.Key);
                if (projectile != null)
                {
                    toReturn.Add(projectile.Name, kvp.Value);
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Reverse of ToNames: names not found by exact-case lookup are dropped, and a null input gives
    /// an empty dictionary.
    /// </summary>
    public static Dictionary<int, int> ToDBIDs(Dictionary<string, int> asNames)
    {
        Dictionary<int, int> toReturn = new Dictionary<int, int>();
        if (asNames != null)
        {
            foreach (KeyValuePair<string, int> kvp in asNames)
            {
                FProjectile projectile = GetProjectile(kvp.Key);
                if (projectile != null)
                {
                    toReturn.Add(projectile.DBID, kvp.Value);
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Parses each Projectile child element and adds it to both indexes; non-element nodes and
    /// other element names are ignored. A duplicate Name or DBID makes Add throw, and because the
    /// name entry is added first, a DBID clash leaves the projectile in the name index only. Always
    /// returns true.
    /// </summary>
    public static bool LoadXml(XmlElement root)
    {
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = child as XmlElement;

                if (element.Name == "Projectile")
                {
                    FProjectile projectile = new FProjectile();
                    if (!projectile.LoadXml(element))
                    {
                        FSim.Error("FSimProtoCardManager::LoadXml: Error, LoadXml failed on Projectile.");
                    }
                    else
                    {
                        mProjectilesByName.Add(projectile.Name, projectile);
                        mProjectilesByDBID.Add(projectile.DBID, projectile);
                    }
                }
            }
        }

        return true;
    }
    public static FProjectile GetProjectile(string name)
    {
        if (name == null)
        {
            return null;
        }

        FProjectile ret;
        if (!mProjectilesByName.TryGetValue(name, out ret))
        {
            return null;
        }

        return ret;
    }

    /// <summary>
    /// Linear scan using an ordinal ignore-case comparison. If several keys differ only by case,
    /// the one returned depends on the dictionary's enumeration order.
    /// </summary>
    public static FProjectile GetProjectileCaseInsensitive(string name)
    {
        if (name == null)
        {
            return null;
        }

        foreach (string key in mProjectilesByName.Keys)
        {
            if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
            {
                return mProjectilesByName[key];
            }
        }

        return null;
    }

    /// <summary>
    /// TryGetValue leaves projectile null when the DBID is absent, so unknown IDs return null.
    /// </summary>
    public static FProjectile GetProjectileByDBID(int dbid)
    {
        FProjectile projectile = null;
        mProjectilesByDBID.TryGetValue(dbid, out projectile);
        return projectile;
    }

    public static FDataFileList GetDataFiles()
    {
        return mDataFiles;
    }

    /// <summary>
    /// Empties both indexes but leaves the file registrations in mDataFiles untouched.
    /// </summary>
    public static void Clear()
    {
        mProjectilesByDBID.Clear();
        mProjectilesByName.Clear();
    }
}
