/*
 * Checks whether the units a selector picks are inside a named zone, and caches the result. Enter
 * and exit listeners on that zone in the app's current world mark the cache dirty. While it is
 * clean, evaluation returns the cached code without selecting units. mUnitsInsideZone remembers
 * units found inside on earlier computations, so a unit counts as a match on the pass where it is
 * first recorded, and on later passes only when ValidOnStay is set. ValidOnAny chooses between one
 * match and all matches. The tracked list is saved, but the cache and listener state are not.
 */
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Requires that the unit ist inside a specific zone
/// </summary>
public class FRequirementUnitInsideZone : FContextRequirement
{
    /// <summary>
    /// These are the IDs of units found inside the zone on earlier computations; the swap listener
    /// replaces IDs in place.
    /// </summary>
    protected List<int> mUnitsInsideZone = new List<int>();
    /// <summary>
    /// It starts true so that the first evaluation computes a result.
    /// </summary>
    protected bool mIsDirty = true;
    /// <summary>
    /// Holds the result of the last computed evaluation; a clean pass returns it.
    /// </summary>
    protected EvaluateReturnCode mCachedResult;

    public FUnitSelector UnitSelector { get; protected set; }
    public string Zone { get; protected set; }
    public bool ValidOnAny { get; protected set; } = true;
    /// <summary>
    /// For example, when unit A enters, the next computation records A and counts it, giving OK. A
    /// later dirty computation with A still inside counts A only if this flag is true.
    /// </summary>
    public bool ValidOnStay { get; protected set; } = false;

    /// <summary>
    /// This is the world whose zone listeners were added; it is compared with FApp.World so
    /// listeners are added once per world.
    /// </summary>
    protected FWorld mEventsHookedWorld;

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        List<FUnitSelector> selectorList = FUnitSelector.LoadXml(root, 1, this);
        if (selectorList.Count != 1)
        {
            return false;
        }
        UnitSelector = selectorList[0];
        Zone = root.GetAttrib("Zone", Zone);
        ValidOnAny = root.GetAttrib("ValidOnAny", ValidOnAny);
        ValidOnStay = root.GetAttrib("ValidOnStay", ValidOnStay);
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitInsideZone r = new FRequirementUnitInsideZone();
        r.DeepCopy(this);
        return r;
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementUnitInsideZone o = otherRequirement as FRequirementUnitInsideZone;
        if (o == null)
        {
            return false;
        }
        UnitSelector = o.UnitSelector.DeepCopy();
        Zone = o.Zone;
        ValidOnAny = o.ValidOnAny;
        ValidOnStay = o.ValidOnStay;
        return true;
    }

    protected void HookEvents()
    {
        // The comparison is against FApp.World, not the context's world.
        if (mEventsHookedWorld == FApp.World)
        {
            return;
        }
        mEventsHookedWorld = FApp.World;
        // Moving to another world, or to none, forces a fresh computation.
        mIsDirty = true;
        if (mEventsHookedWorld == null)
        {
            return;
        }
        // If the zone is not found, no listeners are added, and because mEventsHookedWorld is
        // already set, later calls with the same world do not look again.
        FZone zone = mEventsHookedWorld.GetZone(Zone);
        if (zone != null)
        {
            // Both listeners ignore the unit and only mark the cache dirty.
            zone.AddOnUnitEnterListener((unit) => { mIsDirty = true; });
            zone.AddOnUnitExitListener((unit) => { mIsDirty = true; });
            zone.AddOnUnitSwappedListener(HandleUnitSwapped);
        }
    }

    protected void HandleUnitSwapped(FUnit previousUnit, FUnit currentUnit)
    {
        // A swap replaces the previous ID with the current one in the tracked list without marking
        // the cache dirty; the Add runs even if prevID was not tracked.
        int prevID = previousUnit.ID;
        int currentID = currentUnit.ID;

        mUnitsInsideZone.Remove(prevID);
        mUnitsInsideZone.Add(currentID);
    }


    public override EvaluateReturnCode EvaluateCore(FContext data)
    {
        // This check comes before HookEvents, so invalid input neither hooks listeners nor touches
        // the cache.
        if (data == null || data.World == null || UnitSelector == null)
        {
            return EvaluateReturnCode.ERROR;
        }
        HookEvents();
        // Changes that raise no zone event, such as a different selector result, are not seen
        // until the next enter, exit or world change.
        if (!mIsDirty)
        {
            return mCachedResult;
        }
        // The flag is cleared before computing, so every early return below still leaves the cache
        // clean with its new result.
        mIsDirty = false;
        List<FSimID> unitIDs = FListPool<FSimID>.Get();
        try
        {
            UnitSelector.SelectUnits(data, unitIDs);

            FZone zone = data.World.GetZone(Zone);
            if (unitIDs.Count <= 0 || zone == null)
            {
                // An empty selection or an unknown zone forgets all tracked units.
                mUnitsInsideZone.Clear();
                return mCachedResult = EvaluateReturnCode.WARNING;
            }

            int matchesFound = 0;
            for (int i = 0; i < unitIDs.Count; i++)
            {
                FUnit unit = data.World.GetUnit(unitIDs[i].ID);
                if (unitIDs[i].IDType != FSimID.IDTypes.Unit || unit == null)
                {
                    // A bad ID stops the pass with WARNING, leaving the tracked list updated only
                    // for the units before it.
                    return mCachedResult = EvaluateReturnCode.WARNING;
                }
                if (zone.ContainsUnit(unit))
                {
                    if (!mUnitsInsideZone.Contains(unit.ID))
                    {
                        mUnitsInsideZone.Add(unit.ID);
                        matchesFound++;
                    }
                    else if (ValidOnStay)
                    {
                        matchesFound++;
                    }
                    continue;
                }
                // Units outside the zone are dropped from tracking, so re-entering counts as new
                // again.
                mUnitsInsideZone.Remove(unit.ID);
            }

            // For example, with ValidOnAny false and 3 selected units, where 2 newly entered and 1
            // is outside, 2 < 3 gives WARNING.
            if (ValidOnAny)
            {
                if (matchesFound > 0)
                {
                    return mCachedResult = EvaluateReturnCode.OK;
                }
            }
            else if (matchesFound >= unitIDs.Count)
            {
                return mCachedResult = EvaluateReturnCode.OK;
            }

            return mCachedResult = EvaluateReturnCode.WARNING;
        }
        finally
        {
            FListPool<FSimID>.Release(unitIDs);
        }
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteRef(UnitSelector);
        writer.Write(Zone);
        writer.Write(ValidOnAny);
        writer.Write(ValidOnStay);
        // The tracked IDs are saved, but mIsDirty, mCachedResult and mEventsHookedWorld are not
        // written.
        writer.Write(mUnitsInsideZone);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        UnitSelector = reader.ReadRef<FUnitSelector>();
        Zone = reader.ReadString();
        ValidOnAny = reader.ReadBool();
        ValidOnStay = reader.ReadBool();
        mUnitsInsideZone = reader.ReadIntList();
    }


    public override string ToString()
    {
        return base.ToString() + string.Format("Unit[{0}], Zone={1}, ValidOnAny={2}, ValidOnStay={3}", UnitSelector.ToString(), Zone, ValidOnAny, ValidOnStay);
    }
}
