/*
 * Pairs a gear unit with a spell and an integer priority, recycling instances through one static
 * pool. Release runs Reset, which nulls both references and zeroes Priority before reuse.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class FGearSpellPriority : IComparable {

    public FUnit GearUnit { get; set; }
    public FSpell Spell { get; set; }
    public int Priority { get; set; }

    protected static FObjectPool<FGearSpellPriority> mPool =
            new FObjectPool<FGearSpellPriority>(null, gsp => gsp.Reset());

    public static FGearSpellPriority Get() {
        return mPool.Get();
    }

    public static void Release(FGearSpellPriority gsp) {
        mPool.Release(gsp);
    }

    public void Release() {
        Release(this);
    }

    public void Reset() {
        GearUnit = null;
        Spell = null;
        Priority = 0;
    }

    /// <summary>
    /// Sorts in descending order: priority 5 against 2 returns -1, so 5 comes first; equal
    /// priorities return 0.
    /// </summary>
    public int CompareTo(object obj) {
        var p2 = obj as FGearSpellPriority;
        if (p2 == null) {
            throw new ArgumentException("Comparing to null FGearSpellPriority");
        }

        if (Priority > p2.Priority) {
            return -1;
        }
        else if (Priority < p2.Priority) {
            return 1;
        }

        return 0;
    }
}
