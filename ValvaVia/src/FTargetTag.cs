/*
 * Represents one typed targeting tag: a kind, a boxed value and an inverse flag. Parse fills the
 * value from one text word, for a kind chosen by the caller. BinWrite stores the kind, a
 * kind-specific payload and the inverse flag in that order, and BinRead reads them back in the
 * same order; the savegame hooks just forward to these two. GetData casts the boxed value back
 * out.
 */
using System;
using System.Globalization;
using UnityEngine;
public class FTargetTag : ISaveRef, IBinReadWrite
{
    public enum TagTypes
    {
        None,

        KeyWord,

        String,
        Int,
        Float,
        Vector3,

        Alliance
    }

    /// <summary>
    /// Set only by the constructor, a successful Parse or BinRead; a failed Parse leaves the
    /// previous kind in place.
    /// </summary>
    public TagTypes TagType { get; protected set; }
    public object Data { get; protected set; }
    public bool Inverse { get; protected set; }

    public FTargetTag() { }
    public FTargetTag(TagTypes type, object data, bool inverse)
    {
        TagType = type;
        Data = data;
        Inverse = inverse;
    }

    /// <summary>
    /// Inverse is set before the word is checked, so a failed parse of "!x" still leaves Inverse
    /// true, and Parse never sets it back to false. For TagTypes.None the switch does nothing, and
    /// the call succeeds with Data unchanged.
    /// </summary>
    public bool Parse(TagTypes expectedType, string tag)
    {
        //Handle inverse tags
        if (tag != null && tag.Length > 0 && tag[0] == '!')
        {
            tag = tag.Remove(0, 1);
            Inverse = true;
        }

        switch (expectedType)
        {
            case TagTypes.KeyWord:
                {
                    FTargetTags.KeyWords value = FTargetTags.KeyWords.None;
                    if (FEnum.TryParse(tag, ref value))
                    {
                        Data = value;
                    }
                    else
                    {
                        return false;
                    }
                    break;
                }
            case TagTypes.String:
                Data = tag;
                break;
            case TagTypes.Float:
                float f = 0f;
                // Commas become dots, so "2,5" reads as 2.5; float.TryParse uses the invariant
                // culture.
                tag = tag.Replace(",", ".");
                if (float.TryParse(tag, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                {
                    Data = f;
                }
                else
                {
                    return false;
                }
                break;
            case TagTypes.Int:
                int i = 0;
                // Unlike the float case, this uses the current culture and accepts only whole
                // numbers, so "2.5" fails here.
                if (int.TryParse(tag, out i))
                {
                    Data = i;
                }
                else
                {
                    return false;
                }
                break;
            case TagTypes.Vector3:
                Vector3 v = Vector3.zero;
                // On failure this returns false without touching Data; the accepted text format is
                // whatever FParseUnityTypes takes.
                if (FParseUnityTypes.TryParseVector3(tag, out v, Vector3.zero))
                {
                    Data = v;
                }
                else
                {
                    return false;
                }
                break;
            case TagTypes.Alliance:
                FPlayer.Alliances all = FPlayer.Alliances.None;
                if (FEnum.TryParse(tag, ref all))
                {
                    Data = all;
                }
                else
                {
                    return false;
                }
                break;
            default:
                break;
        }

        // Reached only when the value parsed, so TagType changes together with Data.
        TagType = expectedType;
        return true;
    }

    public FTargetTag DeepCopy()
    {
        // Data is assigned, not cloned, so both tags share a mutable object that was passed to the
        // constructor.
        return new FTargetTag()
        {
            TagType = this.TagType,
            Data = this.Data,
            Inverse = this.Inverse
        };
    }

    public T GetData<T>()
    {
        // A null Data or a value of another type yields default(T): GetData<int>() on a Float tag
        // holding 2.5 returns 0, not 2.
        if (!(Data is T))
        {
            return default(T);
        }
        return (T)Data;
    }

    public override string ToString()
    {
        if (Inverse)
        {
            // Output looks like "!(Float)2.5" or "(KeyWord)Radius"; this is not the word syntax
            // that Parse reads.
            return String.Format("!({0}){1}",TagType.ToString(), Data.ToString());
        }
        return String.Format("({0}){1}", TagType.ToString(), Data.ToString());
    }


    #region Serialization
    public bool BinRead(FBinReader reader)
    {
        TagTypes d;
        // If the kind can't be read as TagTypes it becomes None. BinWrite writes no payload for
        // None either, so the next field read is the inverse flag.
        if(reader.ReadUnremappedEnumFromInt<TagTypes>(out d))
        {
            TagType = d;
        }
        else
        {
            TagType = TagTypes.None;
        }
        
        switch(TagType)
        {
            case TagTypes.KeyWord:
                FTargetTags.KeyWords k;
                // An unreadable keyword falls back to KeyWords.None rather than failing the read.
                if(reader.ReadUnremappedEnumFromInt<FTargetTags.KeyWords>(out k))
                { 
                    Data = k;
                }
                else
                {
                    Data = FTargetTags.KeyWords.None;
                }
                break;
            case TagTypes.String:
                Data = reader.ReadNullableString();
                break;
            case TagTypes.Int:
                Data = reader.ReadInt();
                break;
            case TagTypes.Float:
                Data = reader.ReadFloat();
                break;
            case TagTypes.Vector3:
                Data = reader.ReadVector3();
                break;
            case TagTypes.Alliance:
                FPlayer.Alliances al;
                if (reader.ReadUnremappedEnumFromInt<FPlayer.Alliances>(out al))
                {
                    Data = al;
                }
                else
                {
                    Data = FTargetTags.KeyWords.None;
                }
                break;
        }
        // The inverse flag follows the payload for every kind, mirroring BinWrite.
        Inverse = reader.ReadBool();

        // Returns true even when the kind or an enum value fell back to None.
        return true;
    }
    public void BinWrite(FBinWriter writer)
    {
        writer.Write((int)TagType);
        switch(TagType)
        {
            case TagTypes.String:
                writer.WriteNullableString((string)Data);
                break;
            case TagTypes.KeyWord:
            case TagTypes.Alliance:
                // Both enum kinds are written as their int value; BinRead turns the value back
                // into KeyWords or FPlayer.Alliances according to the kind it read first.
                writer.Write((int)Data);
                break;
            case TagTypes.Int:
                writer.Write((int)Data);
                break;
            case TagTypes.Float:
                writer.Write((float)Data);
                break;
            case TagTypes.Vector3:
                writer.Write((Vector3)Data);
                break;
        }

        writer.Write(Inverse);
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        BinWrite(writer.BinWriter);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // BinRead's result is discarded.
        BinRead(reader.BinReader);
    }
    #endregion
}
