/*
 * Extension methods that fetch localized display text for a proto unit, building each key from the
 * unit's Name. Details can append an extra-details string, wrapped in its own format key, but only
 * when that string is not empty.
 */
using UnityEngine;

public static class FLocUtil
{
    public static string VisibleName(this FProtoUnit r)
    {
        return FLoc.GetString("ProtoUnit.VisibleName." + r.Name);
    }

    public static string Details(this FProtoUnit r, bool addExtra = false)
    {
        string s = FLoc.GetString("ProtoUnit.Details." + r.Name);
        if (addExtra == true)
        {
            string extra = FLoc.GetString("ProtoUnit.ExtraDetails." + r.Name, true);
            if (!string.IsNullOrEmpty(extra))
            {
                s += FLoc.Format("ProtoUnit.ExtraDetails.Format", extra);
            }
        }
        return s;
    }
}
