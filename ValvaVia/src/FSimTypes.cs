/*
 * Defines three save-serializable simulation value types: target-search parameters (tags, count,
 * uniqueness mode) loaded from XML, a typed identifier struct with value equality, ordering and
 * two separate binary layouts, and a named sequence. Each save/load pair must read fields in
 * exactly the order they were written. Both classes offer DeepCopy, which builds a fresh object so
 * the copy never shares the source's tag list.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;


[SaveVersion(0)]
public class FSimFindTargetData : ISaveRef
{
    protected List<string>      mTags = new List<string>();

    [SaveEnum]
    public enum UniqueTypes
    {
        None     ,
        Unique     ,
        UniqueIfPossible       ,
    }


    /// <summary>
    /// Returns the internal list itself, so a caller adding to or clearing it changes this object.
    /// </summary>
    public List<string> Tags                { get { return mTags; } }
    public int Count                        { get; protected set; }
    public UniqueTypes UniqueType           { get; protected set; }


    public FSimFindTargetData()
    {
        Init();
    }


    public void Dump(string indention, string indent, Action<string> log)
    {
        // Tags are joined with '.', the same separator LoadXml splits on, e.g. tags A and B give
        // "A.B".
        string tagsStr = "";
        for (int i = 0; i < mTags.Count; i++)
        {
            if (!string.IsNullOrEmpty(tagsStr))
            {
                tagsStr += ".";
            }
            tagsStr += mTags[i];
        }

        log(indention + "FindTarget: Tags=" + tagsStr + ", UniqueType=" + UniqueType);
    }


    /// <summary>
    /// Defaults are Count -1 and UniqueIfPossible; the constructor calls this, so a fresh object
    /// starts with these values.
    /// </summary>
    public void Init()
    {
        mTags.Clear();
        Count       = -1;
        UniqueType  = UniqueTypes.UniqueIfPossible;
    }


    public FSimFindTargetData DeepCopy()
    {
        FSimFindTargetData result = new FSimFindTargetData();

        for (int i = 0; i < mTags.Count; i++)
        {
            result.mTags.Add(mTags[i]);
        }
        result.Count        = Count;
        result.UniqueType   = UniqueType;

        return result;
    }


    public bool LoadXml(XmlElement root)
    {
        // The current Count is passed as the default, so a missing attribute leaves it unchanged.
        Count               = root.GetAttrib("Count", Count);

        // A missing attribute falls back to the current value's name, which parses back to the
        // same value; an unknown name returns false after Count has already been updated.
        string uniqueTypeStr = root.GetAttrib("UniqueType", UniqueType.ToString());
        UniqueTypes uniqueType = UniqueType;
        if (!FEnum.TryParse(uniqueTypeStr, ref uniqueType))
        {
            FSim.Error("FSimSpellFindTargetData::LoadXml: Error, invalid unique '" + uniqueTypeStr + "'.");
            return(false);
        }
        UniqueType = uniqueType;

        // Tags are appended without clearing first, so loading into an object that already holds
        // tags keeps the old ones; call Init to replace them.
        string tagsStr = root.GetAttrib("Tags", "");
        if (!string.IsNullOrEmpty(tagsStr))
        {
            // Split keeps empty segments, so "A..B" yields A, an empty string and B.
            string[] tags = tagsStr.Split('.');
            if (tags.Length == 0)
            {
                FSim.Error("FSimSpellFindTargetData::LoadXml: Tags string is empty.");
                return(false);
            }

            for (int i = 0; i < tags.Length; i++)
            {
                mTags.Add(tags[i]);
            }
        }

        return(true);
    }


    /// <summary>
    /// Field order here (tags, Count, UniqueType) must match LoadInternal.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(mTags);
        writer.Write(Count);
        writer.WriteEnum(UniqueType);
    }


    public void LoadInternal(FSavegameReader reader)
    {
        // Replaces the list object rather than filling the existing one, so lists handed out
        // earlier by Tags no longer reflect this object.
        mTags       = reader.ReadStringList();
        Count       = reader.ReadInt();
        UniqueType  = reader.ReadEnum(UniqueTypes.None);
    }
}


[SaveVersion(0)]
public struct FSimID : ISaveNonRef, IBinReadWrite, IEquatable<FSimID>
{
    [SaveEnum]
    public enum IDTypes
    {
        None = 0,
        Player,
        Unit,
        SimEffect,
        Tile,
        Gear,
        World,
        Squad,
        WorldPosition,
        ProtoUnit,
        PlayerMeta,
        DBPosition,
    }


    /// <summary>
    /// IDType and ID identify the object; SimPosition also takes part in equality, so the same ID
    /// at two positions is unequal.
    /// </summary>
    public IDTypes IDType;
    public int ID;
    public Vector3 SimPosition;


    public FSimID(IDTypes type, int id)
    {
        IDType      = type;
        ID          = id;
        SimPosition = Vector3.zero;
    }


    public FSimID(IDTypes type, int id, Vector3 worldPosition)
    {
        IDType      = type;
        ID          = id;
        SimPosition = worldPosition;
    }


    /// <summary>
    /// Leaves the fields equal to Invalid, so an initialised ID compares == to FSimID.Invalid.
    /// </summary>
    public void Init()
    {
        IDType      = IDTypes.None;
        ID          = -1;
        SimPosition = Vector3.zero;
    }


    public override string ToString()
    {
        // Prints "Invalid" for the sentinel, otherwise "id:type:position", e.g. "5:Unit:(...)".
        if (this == FSimID.Invalid) { return("Invalid"); }

        return(ID + ":" + IDType.ToString() + ":" + SimPosition.ToString());
    }


    public override bool Equals(System.Object obj)
    {
        return(obj is FSimID && ((FSimID)obj).IDType == IDType && ((FSimID)obj).ID == ID && ((FSimID)obj).SimPosition == SimPosition);
    }


    /// <summary>
    /// Hashes ID only, which stays consistent with Equals because equal values always share ID; IDs
    /// of different types can share a hash bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return(ID.GetHashCode());
    }


    public bool Equals(FSimID other)
    {
        return(IDType == other.IDType && ID == other.ID && SimPosition == other.SimPosition);
    }


    /// <summary>
    /// Orders by IDType enum value first, then ID, ignoring SimPosition; e.g. (Unit, 9) sorts
    /// before (Tile, 1) because Unit is 2 and Tile is 4.
    /// </summary>
    public int CompareTo(FSimID other)
    {
        if (IDType != other.IDType)
        {
            return(IDType.CompareTo(other.IDType));
        }
        else
        {
            return(ID.CompareTo(other.ID));
        }
    }


    public static bool operator ==(FSimID x, FSimID y)
    {
        return(x.IDType == y.IDType && x.ID == y.ID && x.SimPosition == y.SimPosition);
    }


    public static bool operator !=(FSimID x, FSimID y)
    {
        return(x.IDType != y.IDType || x.ID != y.ID || x.SimPosition != y.SimPosition);
    }


    /// <summary>
    /// Like CompareTo these ignore SimPosition, so two IDs differing only in position are neither
    /// &lt; nor &gt; each other yet are !=.
    /// </summary>
    public static bool operator >(FSimID x, FSimID y)
    {
        if (x.IDType != y.IDType)
        {
            return((int)x.IDType > (int)y.IDType);
        }
        else
        {
            return(x.ID > y.ID);
        }
    }


    public static bool operator >=(FSimID x, FSimID y)
    {
        if (x.IDType != y.IDType)
        {
            return((int)x.IDType >= (int)y.IDType);
        }
        else
        {
            return(x.ID >= y.ID);
        }
    }


    public static bool operator <(FSimID x, FSimID y)
    {
        if (x.IDType != y.IDType)
        {
            return((int)x.IDType < (int)y.IDType);
        }
        else
        {
            return(x.ID < y.ID);
        }
    }


    public static bool operator <=(FSimID x, FSimID y)
    {
        if (x.IDType != y.IDType)
        {
            return((int)x.IDType <= (int)y.IDType);
        }
        else
        {
            return(x.ID <= y.ID);
        }
    }


    /// <summary>
    /// Savegame layout is type, ID, position; the binary layout below puts ID first, so the two
    /// formats cannot read each other's data.
    /// </summary>
    public void Save(FSavegameWriter writer)
    {
        writer.WriteEnum(IDType);
        writer.Write(ID);
        writer.Write(SimPosition);
    }


    public void Load(FSavegameReader reader)
    {
        IDType      = reader.ReadEnum(IDTypes.None);
        ID          = reader.ReadInt();
        SimPosition = reader.ReadVector3();
    }




    // IBinarySerialize interface

    public bool BinRead(FBinReader reader)
    {
        ID          = reader.ReadInt();
        // Any int is cast straight to the enum, so values outside the named members are kept as
        // unnamed enum values.
        IDType      = (IDTypes)reader.ReadInt();
        SimPosition = reader.ReadVector3();
        return true;
    }


    public void BinWrite(FBinWriter writer)
    {
        writer.Write(ID);
        writer.Write((int)IDType);
        writer.Write(SimPosition);
    }


    /// <summary>
    /// Invalid and Ignore share type None and differ only by ID, -1 versus -2.
    /// </summary>
    public static readonly FSimID Invalid  = new FSimID(IDTypes.None, -1, Vector3.zero);
    public static readonly FSimID Ignore   = new FSimID(IDTypes.None, -2, Vector3.zero);
}


[SaveVersion(0)]
public class FSimSequence : ISaveRef
{
    protected string                mName;
    public string Name              { get { return mName; } set { mName=value; } }

   
    public bool LoadXml(XmlElement root)
    {
        // A missing Name attribute keeps the current name.
        mName       = root.GetAttrib("Name", mName);
        return(true);
    }

    
    public FSimSequence DeepCopy()
    {
        FSimSequence sequence   = new FSimSequence();
        sequence.mName          = this.mName;
        return(sequence);
    }


    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(mName);
    }


    public void LoadInternal(FSavegameReader reader)
    {
        mName = reader.ReadString();
    }
}
