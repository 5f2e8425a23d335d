/*
 * Wraps a MetaChangeGroup in a reference type with value equality, so two buckets built separately
 * for the same group are Equal and hash alike, which lets them serve as dictionary or set keys.
 * Static shared instances cover the common groups, and FMetaChange.GetBucket returns
 * MetaChangeBucket.None unless a subclass overrides it.
 */
using System;

public class MetaChangeBucket : IEquatable<MetaChangeBucket>
{
    public readonly MetaChangeGroup Group;
    public MetaChangeBucket(MetaChangeGroup group)
    {
        Group = group;
    }
    //  -----------------------------
    //  --- Object overrides
    //  -----------------------------
    public override int GetHashCode() { return Group.GetHashCode(); }
    public override bool Equals(object other)
    {
        // The is check already fails for null, so the null test after it adds nothing to the
        // result.
        if (!(other is MetaChangeBucket) || other == null) { return false; }
        return Equals((MetaChangeBucket)other);
    }
    /// <summary>
    /// No == operator is defined, so == between two buckets compares references; use Equals to
    /// compare groups.
    /// </summary>
    public bool Equals(MetaChangeBucket other)
    {
        if (other == null) { return false; }
        return Group == other.Group;
    }

    public override string ToString()
    {
        // Output is just the group name, e.g. "Inventory".
        return System.String.Format("{0}", Group.ToString());
    }
    //  -------------------------------
    //  --- Static changes
    //  -------------------------------

    public static MetaChangeBucket Inventory = new MetaChangeBucket(MetaChangeGroup.Inventory);
    /// <summary>
    /// Shared instances; a bucket built with new MetaChangeBucket for the same group is Equal to
    /// these but not the same reference.
    /// </summary>
    public static MetaChangeBucket None = new MetaChangeBucket(MetaChangeGroup.None);
    public static MetaChangeBucket Player = new MetaChangeBucket(MetaChangeGroup.Player);
    public static MetaChangeBucket NewThings = new MetaChangeBucket(MetaChangeGroup.NewThings);
    public static MetaChangeBucket RandomSeedQueue = new MetaChangeBucket(MetaChangeGroup.RandomSeedQueue);
    public static MetaChangeBucket Pack = new MetaChangeBucket(MetaChangeGroup.Pack);
    public static MetaChangeBucket Level = new MetaChangeBucket(MetaChangeGroup.Level);
    public static MetaChangeBucket Reward = new MetaChangeBucket(MetaChangeGroup.Reward);
    public static MetaChangeBucket Individual = new MetaChangeBucket(MetaChangeGroup.Individual);
    public static MetaChangeBucket Quest = new MetaChangeBucket(MetaChangeGroup.Quest);
    public static MetaChangeBucket CraftingStation = new MetaChangeBucket(MetaChangeGroup.CraftingStation);
}
