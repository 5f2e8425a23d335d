using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runtime zone built from an FZoneInfo: knows its tiles, keeps the units standing inside it and
/// tells listeners (zone actions, requirements) when units enter, leave or are swapped.
/// </summary>
public class FZone
{
    public string Name { get; protected set; }
    public FAnim2DEntry.AnimFacing SpawnFacing { get; protected set; }
    public List<FUnit> UnitsInside { get { return mUnitsInside; } }

    protected FZoneInfo mInfo;
    protected List<FUnit> mUnitsInside = new List<FUnit>();
    protected Action<FUnit> mOnUnitEnter;
    protected Action<FUnit> mOnUnitExit;
    protected Action<FUnit, FUnit> mOnUnitSwapped;

    /// <summary>
    /// The zone actions on the info's object are hooked to the new zone.
    /// </summary>
    public FZone(FZoneInfo info)
    {
        mInfo = info;
        Name = info.ZoneName;
        SpawnFacing = info.SpawnFacing;

        foreach (FZoneAction action in info.gameObject.GetComponents<FZoneAction>())
        {
            action.SetZone(this);
        }
    }

    #region Tiles
    public bool ContainsTile(FPoint2 tilePos)
    {
        return mInfo.Tiles.IsBitSet(tilePos.x, tilePos.z);
    }

    /// <summary>
    /// Appends the zone's tiles to tiles without clearing it.
    /// </summary>
    public void GetTiles(List<FPoint2> tiles)
    {
        mInfo.Tiles.GetTiles(tiles);
    }

    /// <summary>
    /// Any tile of the zone, each with equal chance; (-1, -1) for an empty zone.
    /// </summary>
    public FPoint2 GetRandomTile()
    {
        int x, z;
        mInfo.Tiles.GetRandom(out x, out z);
        return new FPoint2(x, z);
    }

    /// <summary>
    /// A random tile of the zone that is not in excludeTiles, or null when none is left.
    /// </summary>
    public FPoint2? GetRandomTile(List<FPoint2> excludeTiles)
    {
        List<FPoint2> tiles = new List<FPoint2>();
        GetTiles(tiles);
        if (excludeTiles != null)
        {
            tiles.RemoveAll(p => excludeTiles.Contains(p));
        }
        if (tiles.Count == 0)
        {
            return null;
        }
        return tiles[FRandom.Generic.RangeIntExclusive(0, tiles.Count)];
    }

    /// <summary>
    /// A random tile of the zone that the unit could stand on, or null when there is none.
    /// </summary>
    public FTile GetRandomPassableTile(FWorld world, FUnit unit)
    {
        List<FPoint2> tiles = new List<FPoint2>();
        GetTiles(tiles);
        tiles.RemoveAll(p => !world.CheckTilePassability(p, unit, null, null));
        if (tiles.Count == 0)
        {
            return null;
        }
        return world.GetTile(tiles[FRandom.Generic.RangeIntExclusive(0, tiles.Count)]);
    }
    #endregion

    #region Units
    public bool ContainsUnit(FUnit unit)
    {
        return mUnitsInside.Contains(unit);
    }

    /// <summary>
    /// Enter listeners are told only the first time a unit is added.
    /// </summary>
    public void AddUnit(FUnit unit)
    {
        if (unit == null || mUnitsInside.Contains(unit))
        {
            return;
        }
        mUnitsInside.Add(unit);
        if (mOnUnitEnter != null)
        {
            mOnUnitEnter(unit);
        }
    }

    public void RemoveUnit(FUnit unit)
    {
        if (!mUnitsInside.Remove(unit))
        {
            return;
        }
        if (mOnUnitExit != null)
        {
            mOnUnitExit(unit);
        }
    }

    /// <summary>
    /// The current unit takes over the previous unit's place inside the zone, without enter or
    /// exit events.
    /// </summary>
    public void NotifyUnitSwapped(FUnit previousUnit, FUnit currentUnit)
    {
        if (previousUnit == null || currentUnit == null || !mUnitsInside.Contains(previousUnit))
        {
            return;
        }
        mUnitsInside.Remove(previousUnit);
        if (!mUnitsInside.Contains(currentUnit))
        {
            mUnitsInside.Add(currentUnit);
        }
        if (mOnUnitSwapped != null)
        {
            mOnUnitSwapped(previousUnit, currentUnit);
        }
    }

    public int CountUnitsMatchingTags(FPlayer referencePlayer, FUnit referenceUnit, FTargetTags targetTags, List<FSimID> targetIDs)
    {
        return targetTags.CountUnitsMatching(mUnitsInside, referencePlayer, referenceUnit, targetIDs);
    }
    #endregion

    #region Listeners
    public void AddOnUnitEnterListener(Action<FUnit> listener)
    {
        mOnUnitEnter += listener;
    }

    public void RemoveOnUnitEnterListener(Action<FUnit> listener)
    {
        mOnUnitEnter -= listener;
    }

    public void AddOnUnitExitListener(Action<FUnit> listener)
    {
        mOnUnitExit += listener;
    }

    public void RemoveOnUnitExitListener(Action<FUnit> listener)
    {
        mOnUnitExit -= listener;
    }

    public void AddOnUnitSwappedListener(Action<FUnit, FUnit> listener)
    {
        mOnUnitSwapped += listener;
    }
    #endregion
}
