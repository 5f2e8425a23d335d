using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Linq;

using Newtonsoft.Json;


//---------------------------------------------------------------------
// FMetachange
//
// Representation of a *single* change to the player's meta state.
// It is represented by one or more tokens in a LootBoard,
// and uses a "LootString" to represent itself one of those individual tokens.
//---------------------------------------------------------------------
public abstract class FMetaChange
{
    /// <summary>
    /// Written first in every binary record by Write; Read consumes it but does not branch on it
    /// yet.
    /// </summary>
    const uint cCurrentBaseVersion = 0;

    //  -----------------------------------
    //  --- Required handlings
    //  -----------------------------------
    // Parse the detail strings of a lootstring; return false if parse failed.
    public abstract bool ParseDetail(MetaChangeVerb verb, List<string>detail, int quantity);

    // Implement this function in the child class to read in detail from a binary stream
    public abstract bool ReadChildData(FBinReader reader);

    // Write out detail as a binary stream
    public abstract void WriteChildData(FBinWriter writer);


    //  -------------------------------
    //  --- Basic data
    //  -------------------------------
    // What entity do we modify?
    [JsonProperty]
    public MetaChangeEntity Entity { get; private set; }                        // This value is set once at creation time, and cannot be changed.

    // What verb are we performing to this entity?
    [JsonProperty]
    public MetaChangeVerb Verb { get; protected set; }
    /// <summary>
    /// May be negative; GetAbsoluteQuantity drops the sign, so -3 and 3 both report 3.
    /// </summary>
    public int Quantity { get; set; }                                           // Additional number representing verb. Ex.  Verb=Add, Quantity=2 --> Add 2.


    //  --------------------------------
    //  --- Loot API
    //  --------------------------------
    public virtual uint GetAbsoluteQuantity()
    {
        // Math.Abs throws OverflowException for int.MinValue.
        return (uint)Math.Abs(Quantity);
    }


    // Return a string that will reproicate this change.   
    public virtual string GetLootString()
    {
        // Produces only "Entity.Verb" with no detail; children that carry detail must override to
        // round-trip through CreateFromLootString.
        return String.Format("{0}.{1}", Entity.ToString(), Verb.ToString());
    }


    // Is this change basically the same as another?  Used by the loot board to know if any extra processing needs to be done.
    // This is a pretty basic check; children should implement it if they have any parameters that need checking.
    public virtual bool IsSimilarTo(FMetaChange other)
    {
        // Throws NullReferenceException if other is null.
        if (other.GetType() != this.GetType()) { return false; }   // If these aren't the same type they're definitely not the same.

        // Now check basic values; this is base checking.
        if(this.Quantity != other.Quantity) {  return false; };   // If two entities require different amounts of change, then they're not similar.

        // Entity is not compared here because equal types map to one entity through the type map.
        return true;
    }


    //  ------------------------------
    //  --- Small API
    //  ------------------------------
    public bool IsComplex() { return IsVerbComplex(Verb); }






    // ---------------------------------
    // ---       STATICS
    // ---------------------------------
    protected static volatile object sTypeMapCreateLock = new object();
    /// <summary>
    /// Both maps are built together under the lock and only read afterwards; sTypeMap non-null is
    /// the signal that both are ready.
    /// </summary>
    protected static Dictionary<MetaChangeEntity, Type>sTypeMap = null;
    protected static Dictionary<Type, MetaChangeEntity>sTypeToEntityMap = null;

    // Return a dictionary of meta change types, keyed by their "MetaChangeEntity.XXXX" identifier.
    public static Dictionary<MetaChangeEntity, Type> GetTypeMap()
    {
        EnsureTypeMap();
        return sTypeMap;
    }

    // Given a type, return the entity associated with it.
    public static MetaChangeEntity? GetEntityByType(Type type)
    {
        EnsureTypeMap();
        MetaChangeEntity entity;
        if(sTypeToEntityMap.TryGetValue(type, out entity))
        {
            return entity;
        }
        return null;
    }

    public static bool IsVerbComplex(MetaChangeVerb verb)
    {
        // Verb numbering is the contract: any verb added with a value below 1000 counts as
        // complex, 1000 and above as simple.
        return ((int)verb < 1000);       // All complex verbs are defined below 1000, so keep our list of "complex" verb's consolidated here.
    }

    //  ------------------------------
    //  ---   Factory functions
    //  ------------------------------
    // Create a change from a loot string.
    public static FMetaChange CreateFromLootString(string lootString, int quantity)
    {
        EnsureTypeMap();
        MetaChangeEntity entity;
        MetaChangeVerb verb;
        List<string> detail;

        if (!ParseLootString(lootString, out entity, out verb, out detail))
        {
            FCoreUtil.Warning("Don't know how to parse loot string '{0}'", lootString);
            return null;
        }
        Type type;
        if(!sTypeMap.TryGetValue(entity, out type))
        {
            FCoreUtil.Warning("No type mapped for entity {0} in loot string '{1}'", entity.ToString(), lootString);
            return null;
        }
        // Needs a public parameterless constructor on the mapped type, or this throws.
        FMetaChange change = (FMetaChange)Activator.CreateInstance(type);
        change.Entity = entity;
        // A detail parse failure only warns; the partly filled change is still returned, unlike
        // Read which returns null on child-data failure.
        if(!change.ParseDetail(verb, detail, quantity))
        {
            FCoreUtil.Warning("Failed to parse detail of loot string '{0}'", lootString);
        }

        return change;
    }






    //  -----------------------------
    //  ---   BINARY LOAD/SAVE
    //  -----------------------------
    public static List<FMetaChange> ReadList(FBinReader reader, bool nullForEmpty = false)
    {
        if(reader == null) { return null;}
        List<FMetaChange> changes;
        int count = reader.ReadInt();
        // A count of zero or less yields null only when requested; otherwise an empty list, and a
        // negative count reads nothing.
        if(count <= 0 && nullForEmpty)
        {
            changes = null;
        }
        else
        {
            changes = new List<FMetaChange>();
            for(int i=0; i<count; i++)
            {
                // A failed entry stops the read, since the stream position is no longer known.
                FMetaChange change = FMetaChange.Read(reader);
                if (change == null) { break; }
                changes.Add(change);
            }
        }
        return changes;
    }

    public static FMetaChange Read(FBinReader reader)
    {
        FMetaChange change = null;
        uint baseVersion = reader.ReadUInt();         // Base version.

        // Read entity type
        MetaChangeEntity entity = MetaChangeEntity.None;
        // On a bad entity or verb, null is returned with the stream left mid-record.
        if(!reader.ReadUnremappedEnumFromInt<MetaChangeEntity>(out entity, MetaChangeEntity.None)) { return change; }

        // Read verb type
        MetaChangeVerb verb = MetaChangeVerb.None;
        if(!reader.ReadUnremappedEnumFromInt<MetaChangeVerb>(out verb, MetaChangeVerb.None)) { return change; }

        // Read quantity
        int quantity = reader.ReadInt();

        // Find type, instantiate
        EnsureTypeMap();
        Type type;
        if(!sTypeMap.TryGetValue(entity, out type))
        {
            FCoreUtil.Warning("No type mapped for entity {0} in given binary data", entity.ToString());
            return change;
        }

        change = (FMetaChange)Activator.CreateInstance(type);
        // Entity, verb and quantity are set after construction, overriding the values the
        // constructor derived from the type map.
        change.Entity = entity;
        change.Verb = verb;
        change.Quantity = quantity;

        // Read child data.
        if(!change.ReadChildData(reader)) { return null; }

        return change;
    }


    public static void WriteList(FBinWriter writer, List<FMetaChange> list)
    {
        if(writer == null) { return; }
        // A null list is written as count 0, which ReadList turns back into an empty list or null.
        int count = (list == null) ? 0 : list.Count;
        writer.Write(count);
        for(int i=0; i<count; i++)
        {
            list[i].Write(writer);
        }
    }


    public void Write(FBinWriter writer)
    {
        // Field order here must match Read exactly: version, entity, verb, quantity, then child
        // data.
        writer.Write(cCurrentBaseVersion);      // Write current version (base)
        writer.Write((int)Entity);      // Write entity
        writer.Write((int)Verb);        // Write verb
        writer.Write(Quantity);         // Write quantity
        WriteChildData(writer);
    }



    //  ------------------------------------------
    //  ---       CONSTRUCTORS
    //  ------------------------------------------
    protected FMetaChange()
    {
        // Entity comes from the MetaChangeAttribute of the concrete class; a class without one
        // keeps the default entity.
        EnsureTypeMap();

        MetaChangeEntity entity;
        if(sTypeToEntityMap.TryGetValue(this.GetType(), out entity))
        {
            this.Entity = entity;
        }
    }

    /// <summary>
    /// DeepCopy finds this constructor by reflection, so every concrete child needs a public
    /// constructor taking its own type (or FMetaChange) that copies its detail.
    /// </summary>
    public FMetaChange(FMetaChange other)
    {
        this.Entity = other.Entity;
        this.Verb = other.Verb;
        this.Quantity = other.Quantity;
    }

    public FMetaChange(MetaChangeVerb verb, int quantity) : this()
    {
        this.Verb = verb;
        this.Quantity = quantity;
    }

    protected bool ParseBase(MetaChangeVerb verb, int quantity)
    {
        this.Verb = verb;
        this.Quantity = quantity;
        return true;
    }
    public virtual MetaChangeBucket GetBucket() { return MetaChangeBucket.None; }


    //  ----------------------------------------
    //  ---     DEEP COPY
    //  ----------------------------------------
    public FMetaChange DeepCopy()
    {
        return (FMetaChange)Activator.CreateInstance(this.GetType(), new object[]{this});
    }

    





    //  -------------------------------
    //  ---     STATIC UTILITIES
    //  -------------------------------
    protected static void EnsureTypeMap()
    {
        // Double-checked lock: the fast path skips locking once built; the second check inside
        // stops two threads building twice.
        if (sTypeMap != null)
        {
            return;
        }
        lock (sTypeMapCreateLock)
        { 
            if (sTypeMap == null)
            {
                Dictionary<MetaChangeEntity, Type> typeMap = new Dictionary<MetaChangeEntity, Type>();
                Dictionary<Type, MetaChangeEntity> typeToEntityMap = new Dictionary<Type, MetaChangeEntity>();

                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                Type metaAttribType = typeof(MetaChangeAttribute);
                
                // Now they said they wanted to load everything, so we'll load everything
                foreach (Assembly asm in assemblies)

                {
                    Type[] types;
                    // Assemblies that fail to enumerate types are skipped instead of aborting the
                    // scan.
                    try { types = asm.GetTypes(); } catch { continue; }
                    foreach (Type type in types)
                    {
                        object[] attribs = type.GetCustomAttributes(metaAttribType, false);
                        if (attribs.Length == 1)
                        {
                            MetaChangeAttribute thisMetaAnnotation = attribs[0] as MetaChangeAttribute;
                            // For duplicate entities the first class found wins, which depends on
                            // assembly and type enumeration order.
                            if(typeMap.ContainsKey(thisMetaAnnotation.Entity))
                            {
                                FCoreUtil.Warning("Class {0} has MetaChangeAttribute for entity {1}, but that entity is already registered for class {2}.",
                                    type.Name, thisMetaAnnotation.Entity, typeMap[thisMetaAnnotation.Entity].Name);
                            }
                            else
                            {
                                typeMap.Add(thisMetaAnnotation.Entity, type);
                                typeToEntityMap.Add(type, thisMetaAnnotation.Entity);
                            }
                        }
                    }

                }
                sTypeToEntityMap = typeToEntityMap;
                Thread.MemoryBarrier();
                sTypeMap = typeMap;
            }    
        }
    }


    // Parse a loot string into its component entity, verb, and first-level detail strings.
    protected static bool ParseLootString(string lootString, out MetaChangeEntity entity, out MetaChangeVerb verb, out List<string> detail)
    {
        entity = MetaChangeEntity.None;
        verb = MetaChangeVerb.None;
        detail = null;

        if (lootString == null) { return false; }

        // Find the entity
        int sIdx = 0;
        int fIdx = lootString.IndexOf('.');
        // A leading dot or no dot at all fails; an unknown entity name only warns and continues
        // with None.
        if (fIdx <= 0) { return false; }
        try { entity = (MetaChangeEntity)Enum.Parse(typeof(MetaChangeEntity), lootString.Substring(sIdx, fIdx)); }
        catch (Exception)
        {
            FCoreUtil.Warning("Could not figure out an entity for loot string '{0}'", lootString);
            entity = MetaChangeEntity.None;
        }

        // Find the verb
        sIdx = fIdx + 1;
        // If there is no second dot, the verb runs to the end and the detail is empty, e.g.
        // "Player.Add".
        fIdx = lootString.IndexOf('.', sIdx);
        if (fIdx < 0) { fIdx = lootString.Length; }
        try { verb = (MetaChangeVerb)Enum.Parse(typeof(MetaChangeVerb), lootString.Substring(sIdx, fIdx - sIdx)); }
        catch (Exception)
        {
            FCoreUtil.Warning("Could not figure out a verb for loot string '{0}'", lootString);
            verb = MetaChangeVerb.None;
        }

        // Now parse the rest
        detail = ParseDetailString((fIdx < lootString.Length) ? lootString.Substring(fIdx + 1, lootString.Length - fIdx - 1) : String.Empty);

        return true;
    }


    // Parse a detail string, creating various fragments where chained details are [seperated] and regular detail is parsed individually.
    protected static List<string> ParseDetailString(string detailString)
    {
        List<string> ret = new List<string>();
        int cur = 0;
        int next = 0;
        int lastValidNext = detailString.Length;
        while (cur < detailString.Length)
        {
            // Chained detail?
            if (detailString[cur] == '[')
            {
                cur++;
                lastValidNext = detailString.IndexOf(']', cur);
                if (lastValidNext < 0) { return null; }                         // An open chained detail indicates a parse failure
                // Skips the closing bracket and the dot after it: for "[a.b].c" the pieces are
                // "a.b" then "c".
                next = lastValidNext + 2;
            }
            else // I guess they expected detail
            {
                lastValidNext = detailString.IndexOf('.', cur);
                if (lastValidNext < 0) { lastValidNext = detailString.Length; }    // If there's no 'next' detail, then the current is the last, so we point it to the last available character
                next = lastValidNext + 1;
            }
            // Either way, we know where our detail starts and ends, so parse it.
            ret.Add(detailString.Substring(cur, lastValidNext - cur));
            cur = next;
        }
        return ret;
    }
}
