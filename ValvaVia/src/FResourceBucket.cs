/*
 * Holds one amount and one optional maximum for each resource type known to FApp.ResourceManager.
 * Entries are kept in a list whose index is the type's ID. SetAmount clamps an amount to zero or
 * more and, when a maximum of zero or more is set, to at most that maximum. Every adjust,
 * subtract, multiply and pay method goes through SetAmount. A negative maximum means no cap.
 * Buckets save to XML as one attribute pair per type, and to JSON through
 * FResourceBucketSerializer as an object that maps indices to amounts. The entries are built from
 * the manager's types at construction, so the manager has to be loaded first.
 */
using TorneVik;
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;

#region FResourceEntry
[SaveVersion(0)]
public class FResourceEntry
{
    /// <summary>
    /// Gives -1 when the entry has no type, the same value FResourceManager.GetID uses for an
    /// unknown name.
    /// </summary>
    public int ID
    {
        get
        {
            if (Type == null)
            {
                return -1;
            }
            return Type.ID;
        }
    }

    public FResourceType Type
    {
        set;
        get;
    }

    public float Amount
    {
        set;
        get;
    }

    public float Maximum
    {
        set;
        get;
    }

    /// <summary>
    /// The FResourceType reference is shared with the copy, not duplicated.
    /// </summary>
    public FResourceEntry DeepCopy()
    {
        FResourceEntry c = new FResourceEntry();

        c.Type = Type;
        c.Amount = Amount;
        c.Maximum = Maximum;

        return c;
    }
};
#endregion

[JsonConverter(typeof(FResourceBucketSerializer))]
[SaveVersion(0)]
public class FResourceBucket
{
    /// <summary>
    /// Initialize appends the types in ID order, so index i in this list is the type whose ID is i.
    /// </summary>
    protected List<FResourceEntry> mResources;

    /// <summary>
    /// Counts the manager's types rather than this list; the JSON writer loops up to this count.
    /// </summary>
    public int NumberResources
    {
        get
        {
            return FApp.ResourceManager.ResourceTypes.Count;
        }
    }

    #region Construction
    public FResourceBucket()
    {
        mResources = null;
        Initialize();
    }
    #endregion

    public void Initialize()
    {
        // On a bucket that already has entries, only the amounts are reset; maximums and types are
        // kept.
        if (mResources != null)
        {
            for (int i = 0; i < mResources.Count; ++i)
            {
                mResources[i].Amount = 0;
            }
            return;
        }

        mResources = new List<FResourceEntry>();

        for (int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; ++i)
        {
            var rs = FApp.ResourceManager.GetType(i);
            if (rs != null)
            {
                FResourceEntry r = new FResourceEntry();

                r.Type = rs;
                r.Amount = 0;
                // -1 marks the entry as uncapped.
                r.Maximum = -1;

                mResources.Add(r);
            }
        }
    }

    public Dictionary<string, float> ToDictionary()
    {
        // Keys are type names, so the result can be looked up by name rather than by index.
        Dictionary<string, float> d = new Dictionary<string, float>(mResources.Count);

        for (int i = 0; i < mResources.Count; i++)
        {
            var kvp = mResources[i];
            d.Add(kvp.Type.Name, kvp.Amount);
        }

        return d;
    }

    #region Serialization

    public void SaveXML(XmlElement root, string createParentName = null)
    {
        // With a parent name the attributes go on a new child element; without one they go on root
        // itself.
        if (!string.IsNullOrEmpty(createParentName))
        {
            root = FXmlElementExtensions.AddChild(root, createParentName, null);
        }

        for (int i = 0; i < FApp.ResourceManager.NumberResources; i++)
        {
            var rs = FApp.ResourceManager.ResourceTypes[i];

            string rs_name = rs.Name;
            float UserRes = GetAmount(i);
            float UserMax = GetMaximum(i);

            // Writes two attributes per type, for example Wood="5" and WoodMax="-1" for an
            // uncapped amount of 5.
            FXmlElementExtensions.AddAttribute(root, rs_name, UserRes);
            FXmlElementExtensions.AddAttribute(root, rs_name + "Max", UserMax);
        }
    }

    public void LoadXML(XmlElement root, string findParentName = null)
    {
        if (root == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(findParentName))
        {
            root = root.GetChild(findParentName);
            if (root == null)
            {
                return;
            }
        }

        for (int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; ++i)
        {
            var rs = FApp.ResourceManager.ResourceTypes[i];

            float amount = root.GetAttrib(rs.Name, 0.0f);
            // Only positive amounts are applied; a missing or zero attribute leaves the current
            // amount as it is.
            if (amount > 0)
            {
                SetAmount(i, amount);
            }

            float max = root.GetAttrib(rs.Name + "Max", -1.0f);
            // A missing maximum reads as -1 and is ignored. The amount is set first, against the
            // old cap, and SetMaximum then clamps it to the new one.
            if (max >= 0)
            {
                SetMaximum(i, max);
            }
        }
    }
    #endregion

    public FResourceBucket DeepCopy()
    {
        // The copy builds fresh entries from the manager and copies amount and maximum by index;
        // types are not copied.
        FResourceBucket c = new FResourceBucket();

        for (int i = 0; i < mResources.Count; i++)
        {
            c.mResources[i].Amount = mResources[i].Amount;
            c.mResources[i].Maximum = mResources[i].Maximum;
        }

        return c;
    }

    public void ClearAmounts()
    {
        for (int i = 0; i < mResources.Count; ++i)
        {
            mResources[i].Amount = 0.0f;
        }
    }

    public int GetNumberNonZeroResources()
    {
        int c = 0;

        for (int i = 0; i < mResources.Count; ++i)
        {
            if (mResources[i].Amount > 0.0f)
            {
                c++;
            }
        }

        return c;
    }

    /// <summary>
    /// index counts only entries with a positive amount. With amounts [0, 3, 0, 7], index 1 gives
    /// resourceID 3 and amount 7.
    /// </summary>
    public bool GetNonZeroResource(int index, out int resourceID, out float resourceAmount)
    {
        int cid = 0;
        for (int i = 0; i < mResources.Count; ++i)
        {
            if (mResources[i].Amount > 0.0f)
            {
                if (cid == index)
                {
                    resourceID = i;
                    resourceAmount = mResources[i].Amount;
                    return true;
                }
                cid++;
            }
        }
        resourceID = -1;
        resourceAmount = 0.0f;
        return false;
    }

    /// <summary>
    /// Same result as GetNonZeroResource with index 0.
    /// </summary>
    public bool GetFirstNonZeroResource(out int resourceID, out float resourceAmount)
    {
        for (int i = 0; i < mResources.Count; ++i)
        {
            if (mResources[i].Amount > 0.0f)
            {
                resourceID = i;
                resourceAmount = mResources[i].Amount;
                return true;
            }
        }
        resourceID = -1;
        resourceAmount = 0.0f;
        return false;
    }

    public float GetAmount(int id)
    {
        if (id >= 0 && id < mResources.Count)
        {
            return mResources[id].Amount;
        }
        return 0.0f;
    }

    public float GetAmount(string name)
    {
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return 0.0f;
        }
        return GetAmount(resourceType.ID);
    }

    public bool HasAnything()
    {
        for (int i = 0; i < mResources.Count; ++i)
        {
            if (mResources[i].Amount > 0.0f)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasMaximum(int id)
    {
        if (id < 0 || id >= mResources.Count)
        {
            return false;
        }

        // A maximum of exactly zero counts as a cap, pinning the amount to zero.
        if (mResources[id].Maximum >= 0.0f)
        {
            return true;
        }

        return false;
    }

    public bool SetAmount(int id, float v)
    {
        if (id >= 0 && id < mResources.Count)
        {
            mResources[id].Amount = v;

            // With maximum 10, setting 12 stores 10 and setting -3 stores 0; an uncapped entry is
            // only floored at zero.
            if (mResources[id].Amount < 0.0f)
            {
                mResources[id].Amount = 0.0f;
            }
            else if (HasMaximum(id) && mResources[id].Amount > mResources[id].Maximum)
            {
                mResources[id].Amount = mResources[id].Maximum;
            }

            return true;
        }
        return false;
    }

    public bool SetAmount(string name, float v)
    {
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return false;
        }
        return SetAmount(resourceType.ID, v);
    }

    public bool AdjustAmount(int id, float v)
    {
        // The range test short-circuits, so an invalid id returns false before the list is
        // indexed.
        return id >= 0 && id < mResources.Count && SetAmount(id, mResources[id].Amount + v);
    }

    public bool AdjustAmount(string name, float v)
    {
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return false;
        }
        return AdjustAmount(resourceType.ID, v);
    }

    public bool AdjustAmount(FResourceBucket amount)
    {
        if (amount == null)
        {
            return false;
        }

        for (int i = 0; i < mResources.Count; ++i)
        {
            // The other bucket returns 0 for indices it lacks, so those entries are unchanged.
            AdjustAmount(i, amount.GetAmount(i));
        }

        return true;
    }

    public bool SubtractAmount(int id, float v)
    {
        return id >= 0 && id < mResources.Count && SetAmount(id, mResources[id].Amount - v);
    }

    public bool SubtractAmount(string name, float v)
    {
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return false;
        }
        return SubtractAmount(resourceType.ID, v);
    }

    public bool SubtractAmount(FResourceBucket amount)
    {
        if (amount == null)
        {
            return false;
        }

        for (int i = 0; i < mResources.Count; ++i)
        {
            // There is no affordability check here; each amount just floors at zero.
            SubtractAmount(i, amount.GetAmount(i));
        }

        return true;
    }

    public bool MultiplyAmount(int id, float factor)
    {
        // Through the clamp in SetAmount, a negative factor leaves the amount at zero.
        return id >= 0 && id < mResources.Count && SetAmount(id, mResources[id].Amount * factor);
    }

    public bool MultiplyAmount(float factor)
    {
        for (int i = 0; i < mResources.Count; ++i)
        {
            MultiplyAmount(i, factor);
        }

        return true;
    }

    public bool IsMaxed(int id)
    {
        if (id >= 0 && id < mResources.Count)
        {
            if (!HasMaximum(id))
            {
                return false;
            }

            float r = mResources[id].Maximum;
            float c = mResources[id].Amount;

            // Counts as maxed when the amount is within float.Epsilon of the cap, or above it.
            // Because SetAmount clamps, this normally means amount equals maximum, for example 10
            // and 10 giving 0.
            if (r - c < float.Epsilon)
            {
                return true;
            }

            return false;
        }
        return false;
    }

    public bool IsMaxed(string name)
    {
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return false;
        }
        return IsMaxed(resourceType.ID);
    }

    public float GetMaximum(int id)
    {
        if (id >= 0 && id < mResources.Count)
        {
            return mResources[id].Maximum;
        }
        return 0.0f;
    }

    public float GetMaximum(string name)
    {
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return 0.0f;
        }
        return GetMaximum(resourceType.ID);
    }

    public bool SetMaximum(string name, float v)
    {
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return false;
        }
        return SetMaximum(resourceType.ID, v);
    }

    public bool SetMaximum(int id, float v)
    {
        if (id >= 0 && id < mResources.Count)
        {
            mResources[id].Maximum = v;

            // Lowering the cap pulls the amount down to it. A negative value removes the cap and
            // leaves the amount untouched.
            if (mResources[id].Maximum >= 0 && mResources[id].Amount > mResources[id].Maximum)
            {
                mResources[id].Amount = mResources[id].Maximum;
            }

            return true;
        }
        return false;
    }

    public bool AdjustMaximum(int id, float v)
    {
        // Adding to an uncapped -1 can create a cap: -1 adjusted by 5 becomes a maximum of 4.
        return id >= 0 && id < mResources.Count && SetMaximum(id, mResources[id].Maximum + v);
    }

    public bool AdjustMaximum(string name, float v)
    {
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return false;
        }
        return AdjustMaximum(resourceType.ID, v);
    }

    public bool CanPayAmount(FResourceBucket b)
    {
        if (b == null)
        {
            return true;
        }

        for (int i = 0; i < mResources.Count; ++i)
        {
            float a = b.GetAmount(i);

            // Requirements below float.Epsilon, meaning zero or negative ones, are never checked
            // against this bucket.
            if (!(a < float.Epsilon) && GetAmount(i) < a)
            {
                return false;
            }
        }
        return true;
    }

    public bool CanPayAmount(int id, float amount)
    {
        // There is no range check; an invalid id reads as 0, so it is payable only when amount is
        // 0 or less.
        if (GetAmount(id) < amount)
        {
            return false;
        }

        return true;
    }

    public bool PayAmount(FResourceBucket b)
    {
        if (b == null)
        {
            return true;
        }

        if (!CanPayAmount(b))
        {
            return false;
        }

        for (int i = 0; i < mResources.Count; ++i)
        {
            // All entries are deducted only after the whole bucket has passed CanPayAmount, so a
            // payment is either applied in full or not at all.
            AdjustAmount(i, -b.GetAmount(i));
        }

        return true;
    }

    public bool PayAmount(int id, float amount)
    {
        if (!CanPayAmount(id, amount))
        {
            return false;
        }

        AdjustAmount(id, -amount);

        return true;
    }

    /// <summary>
    /// Accepts a null bucket and returns 0, as it does for an unknown name.
    /// </summary>
    public static float GetAmount(FResourceBucket bucket, string name)
    {
        if (bucket == null)
        {
            return 0;
        }
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return 0;
        }
        return bucket.GetAmount(resourceType.ID);
    }

    public static bool SetAmount(FResourceBucket bucket, string name, float value)
    {
        if (bucket == null)
        {
            return false;
        }
        var resourceType = FApp.ResourceManager.GetType(name);
        if (resourceType == null)
        {
            return false;
        }
        return bucket.SetAmount(resourceType.ID, value);
    }
};

public class FResourceBucketSerializer : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        FResourceBucket bucket = value as FResourceBucket;
        if (bucket == null)
        {
            writer.WriteNull();
            return;
        }

        // Only non-zero amounts are written, keyed by index as text, for example {"1": 3.0};
        // maximums are not saved.
        Dictionary<int, float> d = new Dictionary<int, float>(bucket.NumberResources);

        for (int i = 0; i < bucket.NumberResources; ++i)
        {
            var amount = bucket.GetAmount(i);
            if (amount != 0.0f)
            {
                d.Add(i, amount);
            }
        }

        writer.WriteStartObject();

        foreach (var kvp in d)
        {
            writer.WritePropertyName(kvp.Key.ToString());
            serializer.Serialize(writer, kvp.Value);
        }

        writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        FResourceBucket bucket = new FResourceBucket();
        // The constructor has already built the entries, so this call only sets every amount to
        // zero.
        bucket.Initialize();

        // Moves from the start of the object to the first key. Each pass of the loop reads a key,
        // moves to its value, then moves on to the next key or the end of the object.
        reader.Read();
        while (reader.TokenType != JsonToken.EndObject)
        {
            string key = (string)reader.Value;
            reader.Read();

            int amountType;
            if (int.TryParse(key, out amountType))
            {
                // Keys that are not numbers or lie outside the type range are skipped. Values go
                // through SetAmount, so a negative one loads as zero.
                if (amountType >= 0 && amountType < bucket.NumberResources)
                {
                    bucket.SetAmount(amountType, Convert.ToSingle(reader.Value));
                }
            }

            reader.Read();
        }

        return bucket;
    }

    public override bool CanConvert(Type objectType)
    {
        // Also accepts types derived from FResourceBucket.
        return typeof(FResourceBucket).IsAssignableFrom(objectType);
    }
};
