/*
 * Holds the placement and per-instance settings of one unit: the name of the prototype it uses,
 * where it stands and which way it faces, its size, key/value properties, patrol points, AI
 * signals, shop, loot and dialog overrides, and spawn flags. The prototype is looked up by name
 * only when asked for, through FProtoUnitManager. Properties live in two parallel string arrays;
 * GetObjectProperty finds a key by index and converts its value, and the trigger helpers split
 * comma-separated property values. The binary save writes every field in one order, and
 * LoadInternal reads them back in that same order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[Serializable]
[XmlInclude(typeof(FProtoDoorStartData))]
[SaveVersion(1)]
public class FProtoUnitStartData : ISaveRef
{
    public string ProtoUnit
    {
        get;
        set;
    }

    /// <summary>
    /// Looks the name up on every read; gives null when FCoreUtil.Valid rejects the name or no
    /// prototype with that name is registered.
    /// </summary>
    public FProtoUnit GetProtoUnit
    {
        get
        {
            if (!FCoreUtil.Valid(this.ProtoUnit))
            {
                return null;
            }

            return FProtoUnitManager.GetProtoUnit(this.ProtoUnit);
        }
    }

    public FPoint2 Position
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public FAnim2DEntry.AnimFacing Facing
    {
        get;
        set;
    }

    public float Width
    {
        get;
        set;
    }

    public float Height
    {
        get;
        set;
    }

    public string[] PropertyKeys
    {
        get;
        set;
    }

    public string[] PropertyValues
    {
        get;
        set;
    }

    /// <summary>
    /// Only a getter, but the returned list can still be changed; the copy constructor and
    /// LoadInternal replace the list behind it.
    /// </summary>
    public List<string> PatrolPoints
    {
        get
        {
            return this.mPatrolPoints;
        }
    }

    /// <summary>
    /// Given a list at creation so that the constructor's Clear call has something to work on.
    /// </summary>
    public List<FProtoSignalAddress> AISignals
    {
        get;
        set;
    } = new List<FProtoSignalAddress>();

    public string ProtoCollectible
    {
        get;
        set;
    }

    public int PurchasePrice
    {
        get;
        set;
    }

    public string LootTableOverride
    {
        get;
        set;
    }

    public string OverrideDialogID
    {
        get;
        set;
    }

    public bool IsFanfareReveal
    {
        get;
        set;
    }

    public bool DoFanfare
    {
        get;
        set;
    }

    public string World
    {
        get;
        set;
    }

    public string Room
    {
        get;
        set;
    }

    public bool DidSpawn
    {
        get;
        set;
    }

    public bool SpawnPersists
    {
        get;
        set;
    }

    public bool FromMap
    {
        get;
        set;
    }

    /// <summary>
    /// Facing is set to -1, the same value LoadInternal passes to ReadEnum as its default. Width,
    /// Height and both property arrays are left at 0 and null, which GetObjectProperty handles by
    /// returning the default.
    /// </summary>
    public FProtoUnitStartData()
    {
        this.ProtoUnit = null;
        this.Position = FPoint2.invalid;
        this.Name = "";
        this.Facing = (FAnim2DEntry.AnimFacing)(-1);
        this.PatrolPoints.Clear();
        this.ProtoCollectible = "";
        this.PurchasePrice = 0;
        this.LootTableOverride = "";
        this.OverrideDialogID = "";
        this.IsFanfareReveal = false;
        this.DoFanfare = false;
        this.World = "";
        this.Room = "";
        this.DidSpawn = false;
        this.SpawnPersists = false;
        this.FromMap = false;
        this.AISignals.Clear();
    }

    /// <summary>
    /// Lists and arrays are assigned, not copied, so the new object shares PatrolPoints, AISignals,
    /// PropertyKeys and PropertyValues with other, and a change made through one shows in both; the
    /// other fields are copied one by one.
    /// </summary>
    public FProtoUnitStartData(FProtoUnitStartData other)
    {
        this.ProtoUnit = other.ProtoUnit;
        this.Position = other.Position;
        this.Name = other.Name;
        this.Facing = other.Facing;
        this.mPatrolPoints = other.PatrolPoints;
        this.ProtoCollectible = other.ProtoCollectible;
        this.PurchasePrice = other.PurchasePrice;
        this.LootTableOverride = other.LootTableOverride;
        this.OverrideDialogID = other.OverrideDialogID;
        this.IsFanfareReveal = other.IsFanfareReveal;
        this.DoFanfare = other.DoFanfare;
        this.World = other.World;
        this.Room = other.Room;
        this.DidSpawn = other.DidSpawn;
        this.SpawnPersists = other.SpawnPersists;
        this.FromMap = other.FromMap;
        this.PropertyKeys = other.PropertyKeys;
        this.PropertyValues = other.PropertyValues;
        this.Width = other.Width;
        this.Height = other.Height;
        this.AISignals = other.AISignals;
    }

    /// <summary>
    /// Finds the first exact match in PropertyKeys and takes the value at the same index in
    /// PropertyValues, so the two arrays must stay parallel. If either array is null or the key is
    /// missing, defaultValue is used. A value that is already a T is returned as it is; otherwise
    /// Convert.ChangeType converts it, so key Count with value "3" and T int gives 3, while a value
    /// that cannot be converted makes ChangeType throw.
    /// </summary>
    public T GetObjectProperty<T>(string propName, T defaultValue = default(T))
    {
        object obj = (object)defaultValue;
        if (this.PropertyKeys == null || this.PropertyValues == null)
        {
            return (T)obj;
        }

        int num = 0;
        string[] propertyKeys = this.PropertyKeys;
        foreach (string text in propertyKeys)
        {
            if (text == propName)
            {
                obj = (object)this.PropertyValues[num];
                break;
            }

            num++;
        }

        // A null default for a reference type fails this test, and Convert.ChangeType then returns
        // null for it, so the trigger helpers get null back for a missing key.
        if (obj is T)
        {
            return (T)obj;
        }

        return (T)Convert.ChangeType(obj, typeof(T));
    }

    /// <summary>
    /// Reads the TriggerUnit property as a comma-separated list. It gives null when the property is
    /// missing or not valid, and otherwise the trimmed names with empty pieces dropped, so "A, B,,C
    /// " gives A, B and C; a piece made only of spaces still comes out as an empty string, because
    /// trimming happens after the split.
    /// </summary>
    public string[] GetTriggerUnits()
    {
        string objectProperty = this.GetObjectProperty<string>("TriggerUnit", null);
        if (!FCoreUtil.Valid(objectProperty))
        {
            return null;
        }

        string[] array = objectProperty.Split(new char[1]
        {
            ','
        }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = array[i].Trim();
        }

        return array;
    }

    /// <summary>
    /// Parses the TriggerMessage property the same way GetTriggerUnits parses TriggerUnit.
    /// </summary>
    public string[] GetTriggerMessages()
    {
        string objectProperty = this.GetObjectProperty<string>("TriggerMessage", null);
        if (!FCoreUtil.Valid(objectProperty))
        {
            return null;
        }

        string[] array = objectProperty.Split(new char[1]
        {
            ','
        }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = array[i].Trim();
        }

        return array;
    }

    /// <summary>
    /// The order of the writes here is the binary layout; LoadInternal must read the same fields in
    /// the same order, and changing one field shifts every field after it.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(ProtoUnit);
        ((FBinWriter)writer).Write(Position);
        writer.WriteNullableString(Name);
        writer.WriteEnum(Facing);
        ((FBinWriter)writer).Write(Width);
        ((FBinWriter)writer).Write(Height);
        ((FBinWriter)writer).Write(PropertyKeys);
        ((FBinWriter)writer).Write(PropertyValues);
        ((FBinWriter)writer).Write(mPatrolPoints);
        writer.WriteNullableString(ProtoCollectible);
        ((FBinWriter)writer).Write(PurchasePrice);
        writer.WriteNullableString(LootTableOverride);
        writer.WriteNullableString(OverrideDialogID);
        ((FBinWriter)writer).Write(IsFanfareReveal);
        ((FBinWriter)writer).Write(DoFanfare);
        writer.WriteNullableString(World);
        writer.WriteNullableString(Room);
        ((FBinWriter)writer).Write(DidSpawn);
        ((FBinWriter)writer).Write(SpawnPersists);
        ((FBinWriter)writer).Write(FromMap);
        FSaveRef.WriteRefList<FProtoSignalAddress>(writer, AISignals);
    }

    /// <summary>
    /// Reads in exactly the order SaveInternal writes. Nothing branches on the stored version, so
    /// every save read here must already have the current layout.
    /// </summary>
    public void LoadInternal(FSavegameReader reader)
    {
        ProtoUnit = ((FBinReader)reader).ReadNullableString();
        Position = ((FBinReader)reader).ReadFPoint2();
        Name = ((FBinReader)reader).ReadNullableString();
        Facing = reader.ReadEnum<FAnim2DEntry.AnimFacing>((FAnim2DEntry.AnimFacing)(-1));
        Width = ((FBinReader)reader).ReadFloat();
        Height = ((FBinReader)reader).ReadFloat();
        PropertyKeys = ((FBinReader)reader).ReadStringArray(nullForEmpty: false);
        PropertyValues = ((FBinReader)reader).ReadStringArray(nullForEmpty: false);
        mPatrolPoints = ((FBinReader)reader).ReadStringList(nullForEmpty: false);
        ProtoCollectible = ((FBinReader)reader).ReadNullableString();
        PurchasePrice = ((FBinReader)reader).ReadInt();
        LootTableOverride = ((FBinReader)reader).ReadNullableString();
        OverrideDialogID = ((FBinReader)reader).ReadNullableString();
        IsFanfareReveal = ((FBinReader)reader).ReadBool();
        DoFanfare = ((FBinReader)reader).ReadBool();
        World = ((FBinReader)reader).ReadNullableString();
        Room = ((FBinReader)reader).ReadNullableString();
        DidSpawn = ((FBinReader)reader).ReadBool();
        SpawnPersists = ((FBinReader)reader).ReadBool();
        FromMap = ((FBinReader)reader).ReadBool();
        // AISignals and the patrol list are replaced by the lists that were read, not refilled, so
        // lists shared through the copy constructor are no longer shared after a load.
        AISignals = FSaveRef.ReadRefList<FProtoSignalAddress>(reader, null);
    }

    protected List<string> mPatrolPoints = new List<string>();
}
