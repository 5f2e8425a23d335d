/*
 * Pairs a damage type ID with an amount. The private constructor forces creation through the
 * factories, which check the ID or name against FDamageTypeManager and return null when no type
 * matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class FDamageInfo
{
    /// <summary>
    /// Readonly data
    /// </summary>
    public int DamageTypeID { get; protected set; }

    public float Amount { get; set; }

    private FDamageInfo()
    {
    }

    public static FDamageInfo CreateDamageInfo(int damageTypeID, float amount)
    {
        FDamageInfo info = null;

        // Make sure the prototypes exist
        FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(damageTypeID);
        if (damageType != null)
        {
            info = new FDamageInfo();

            info.DamageTypeID = damageType.ID;
            info.Amount = amount;
        }

        return info;
    }

    /// <summary>
    /// Skips the manager lookup, so the ID is stored unchecked and the result is never null.
    /// </summary>
    public static FDamageInfo CreateDamageInfoFast(int damageTypeID, float amount)
    {
        FDamageInfo info = new FDamageInfo();

        info.DamageTypeID = damageTypeID;
        info.Amount = amount;

        return info;
    }

    public static FDamageInfo CreateDamageInfo(string damageTypeName, float amount)
    {
        FDamageInfo info = null;

        FDamageType damageType = FDamageTypeManager.GetDamageTypeByName(damageTypeName);
        if (damageType != null)
        {
            info = new FDamageInfo();

            info.DamageTypeID = damageType.ID;
            info.Amount = amount;
        }

        return info;
    }

    public static void CopyData(List<FDamageInfo> source, List<FDamageInfo> copy)
    {
        // Copy is cleared first, so passing the same list as both source and copy leaves it empty;
        // each entry is recreated as a new object.
        copy.Clear();

        for (int i = 0; i < source.Count; i++)
        {
            FDamageInfo newInfo = CreateDamageInfoFast(source[i].DamageTypeID, source[i].Amount);
            copy.Add(newInfo);
        }
    }
}
