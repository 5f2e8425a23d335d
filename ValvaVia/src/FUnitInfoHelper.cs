/*
 * Extension method that maps a GameObject to its simulation unit. It looks for an FUnitInfo on the
 * object or its children first, then in its parents, and looks that ID up in the world. It returns
 * null when no info component is found.
 */
using UnityEngine;

public static class FUnitInfoHelper
{
    public static FUnit GetUnit(this GameObject go)
    {
        FUnitInfo info = go.GetComponentInChildren<FUnitInfo>();
        if (info == null)
        {
            info = go.GetComponentInParents<FUnitInfo>();
            if (info == null)
            {
                return null;
            }
        }
        return FApp.World.GetUnit(info.ID);
    }
}
