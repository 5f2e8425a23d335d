/*
 * Finds tile paths over the world tile map with an A*-style search and turns them into world-space
 * waypoints. The constructor sizes a reusable pool of per-tile points, a min-heap and three
 * bitsets. FindPath seeds the heap with the start tile and repeatedly extracts the minimum point.
 * It records the point nearest the goal in mBest and opens neighbours through AddOpenNode after
 * bounds, passability, corner and camera checks. BuildPath then follows PrevPoint links back to
 * the start. FindPath can also trim camera tiles, smooth the path and append the exact goal. State
 * persists between calls, and mClean decides whether FindPath resets it first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//see https://en.wikipedia.org/wiki/A*_search_algorithm
[SaveVersion(0)]
public class FPather : ISaveRef
{
#region Static
    /// <summary>
    /// Fail means nothing usable was built. Partial means the path ends at the closest explored
    /// tile. Complete means the goal or the stop range was reached. InRangeAtStart means no search
    /// ran.
    /// </summary>
    [SaveEnum]
    public enum PathResult : int
    {
        None,
        Fail,
        Partial,
        Complete,
        InRangeAtStart
    }

    /// <summary>
    /// Indexed by the direction a point was entered with (cDirNone for the start). Each entry is
    /// tested against DirectionFlags to decide which of the eight neighbour directions are expanded
    /// from that point.
    /// </summary>
    private static readonly int[] ValidNextDirMask =
    {
	    0x1fe,
        0x18e,
        0x11e,
	    0x3e,
	    0x7c,
	    0xf8,
	    0x1f0,
	    0x1e2,
	    0x1c6,
    };

    /// <summary>
    /// Holds 1 &lt;&lt; index for each direction index 0–8, the same values as the cDirFlag
    /// constants.
    /// </summary>
    private static readonly int[] DirectionFlags = { 1, 2, 4, 8, 16, 32, 64, 128, 256 };
#endregion

#region Variables
    //====================MIN HEAP=========================
    protected FMinHeap<FPatherPoint> mOpenPoints;
    /// <summary>
    /// Each bitset holds one bit per tile index: the word is index &gt;&gt; cIndexShift and the bit
    /// is index &amp; cBitMask. For example, tile 70 is word 2, bit 6.
    /// </summary>
    protected int[] mClosedPoints;
    /// <summary>
    /// Set when a tile is inserted into the heap, so each tile is opened at most once per search.
    /// </summary>
    protected int[] mProcessedPoints;
    /// <summary>
    /// Tiles registered through AddPassablePoint; for these, only the terrain is checked, not the
    /// units on them.
    /// </summary>
    protected int[] mPassablePoints;
    /// <summary>
    /// One reusable point per tile index, so opening a tile overwrites whatever its slot held
    /// earlier.
    /// </summary>
    protected FPatherPoint[] mPoints;
    protected List<int> mIgnoreUnits;
    /// <summary>
    /// The extracted point with the lowest Manhattan estimate so far; a partial path ends there.
    /// CleanUp resets mBestEstimate to int.MaxValue.
    /// </summary>
    protected FPatherPoint mBest;
    protected float mBestEstimate;
    protected FPoint2 mStart;
    protected FPoint2 mGoal;
    /// <summary>
    /// Negative values turn off the stop-range exit inside the search loop.
    /// </summary>
    protected int mStopRange = -1;
    protected int mTerrainLayer;

    public Action<FUnit, string> mLog;
    /// <summary>
    /// True after CleanUp and false once FindPath starts; FindPath only resets state when this is
    /// false.
    /// </summary>
    protected bool mClean;

    //=========================GRID================
    protected FWorld mWorld;
    protected int mSizeX;
    protected int mSizeZ;
    protected int mGridSize;
    protected FTile[][] mTileMap;

    private const int cIndexShift = 5;
    private const int cBitMask = 0x1F;

    public const int cDirNone = 0;
    public const int cDirE = 1;
    public const int cDirNE = 2;
    public const int cDirN = 3;
    public const int cDirNW = 4;
    public const int cDirW = 5;
    public const int cDirSW = 6;
    public const int cDirS = 7;
    public const int cDirSE = 8;

    public const int cDirFlagNone = 1 << cDirNone;
    public const int cDirFlagE = 1 << cDirE;
    public const int cDirFlagNE = 1 << cDirNE;
    public const int cDirFlagN = 1 << cDirN;
    public const int cDirFlagNW = 1 << cDirNW;
    public const int cDirFlagW = 1 << cDirW;
    public const int cDirFlagSW = 1 << cDirSW;
    public const int cDirFlagS = 1 << cDirS;
    public const int cDirFlagSE = 1 << cDirSE;

    /// <summary>
    /// Grid step for each direction index, with north as +z. The odd indices from E are orthogonal
    /// and the even ones are diagonal, and cDirNone is (0, 0).
    /// </summary>
    private static readonly int[] cDeltasByDirX = { 0, 1, 1, 0, -1, -1, -1, 0, 1 };
    private static readonly int[] cDeltasByDirZ = { 0, 0, 1, 1, 1, 0, -1, -1, -1 };
#endregion

    /// <summary>
    /// Leaves all grid state unset; only LoadInternal fills it in this class.
    /// </summary>
    public FPather()
    {

    }

    /// <summary>
    /// Everything is sized from the proto world. For example, a 20×10 world gives 200 points, a
    /// heap of capacity 200 and bitsets of (200 + 31) / 32 = 7 ints.
    /// </summary>
    public FPather(FWorld world)
    {
        mWorld = world;
        mSizeX = mWorld.ProtoWorld.Width;
        mSizeZ = mWorld.ProtoWorld.Height;
        mGridSize = mSizeX * mSizeZ;

        mTileMap = mWorld.TileMap;

        //Initialize MinHeap
        mOpenPoints = new FMinHeap<FPatherPoint>(mGridSize);
        mClosedPoints = new int[((mGridSize + cBitMask) / 32)];
        mProcessedPoints = new int[((mGridSize + cBitMask) / 32)];
        mPassablePoints = new int[((mGridSize + cBitMask) / 32)];
        mPoints = new FPatherPoint[mGridSize];

        for (int i = 0; i < mGridSize; i++)
        {
            mPoints[i] = new FPatherPoint();
            mPoints[i].Init();
        }

        mIgnoreUnits = new List<int>(cDirFlagNW);

        mStart.Invalidate();
        mGoal.Invalidate();

        CleanUp();
    }

#region CleanUp
    /// <summary>
    /// Clears the heap, the bitsets, the ignore list, the best point and the stop range,
    /// invalidates the start and goal, and drops mLog. The pool points are not reset here; the
    /// open-node methods call Init on each slot as they reuse it.
    /// </summary>
    public void CleanUp()
    {
        mOpenPoints.Clear();
        {
            // Set all to 0
            Array.Clear(mClosedPoints, 0, mClosedPoints.Length);
            Array.Clear(mProcessedPoints, 0, mProcessedPoints.Length);
            Array.Clear(mPassablePoints, 0, mPassablePoints.Length);
        }
        mIgnoreUnits.Clear();
        mBest = null;
        mBestEstimate = int.MaxValue;
        mStart.Invalidate();
        mGoal.Invalidate();
        mStopRange = -1;
        mTerrainLayer = 0;
        mClean = true;
        
        mLog = null;
    }
#endregion

    /// <summary>
    /// The mark lasts until the next CleanUp, so it must be added after any cleaning call and
    /// before FindPath. Out-of-range indices are clamped into the array.
    /// </summary>
    public void AddPassablePoint(FPoint2 p)
    {
        int x = p.x;
        int z = p.z;
        int index = GetTileIndex(x, z);
        if(index > mPoints.Length)
        {
            index = mPoints.Length - 1;
        }
        else if(index < 0)
        {
            index = 0;
        }
        mPassablePoints[index >> cIndexShift] |= (1 << (index & cBitMask));
    }

    /// <summary>
    /// Row-major: in a 20-wide map, (3, 2) gives 2 * 20 + 3 = 43, and GetTileCoords(43) returns (3,
    /// 2).
    /// </summary>
    public int GetTileIndex(int x, int z)
    {
        return (z * mSizeX) + x;
    }

    public FPoint2 GetTileCoords(int index)
    {
        return new FPoint2(index % mSizeX, index / mSizeX);
    }

#region IsTilePassable
    /// <summary>
    /// A null tile counts as blocked.
    /// </summary>
    protected bool IsTerrainTilePassable(int x, int z)
    {
        FTile tile = mTileMap[z][x];
        if (tile == null)
        {
            return false;
        }        
        return tile.TerrainPassable;
    }
    
    /// <summary>
    /// With checkUnits the tile decides, using the ignore list; without it, only the terrain
    /// counts.
    /// </summary>
    protected bool IsTilePassable(int x, int z, List<int> ignoreUnits, bool checkUnits)
    {
        FTile tile = mTileMap[z][x];
        if (tile == null)
        {
            return false;
        }
        if (checkUnits == false)
        {
            return tile.TerrainPassable;
        }
        else
        {
            return tile.GetPassable(null, ignoreUnits, false, true);
        }
    }
#endregion

    /// <summary>
    /// Manhattan distance. With singleAxis, a tile not on the goal's row or column reports 1000:
    /// (2, 3) to (5, 7) gives 7 normally but 1000 here, so only aligned tiles can pass a range
    /// check.
    /// </summary>
    protected int DistanceToGoal(FPoint2 point, FPoint2 goal, bool singleAxis = false)
    {
        int dist = point.ManhattanDistanceTo(goal);
        if(singleAxis)
        {
            if (point.x != goal.x && point.z != goal.z)
            {
                dist = 1000; // just use a huge number to disable this direction being checked for being closer if we don't want the units to move diagonally.
            }
        }
        return dist;

    }
    
    public void SetStopRange(int v)
    {
        mStopRange = v;
    }

    public void SetTerrainLayer(int v)
    {
        mTerrainLayer = v;
    }

    public void AddIgnoreUnit(FUnit ignoreUnit, bool clean)
    {
        AddIgnoreUnit(ignoreUnit.ID, clean);
    }

    /// <summary>
    /// Can run a full CleanUp first; an ID already in the list is not added twice.
    /// </summary>
    public void AddIgnoreUnit(int ignoreUnitID, bool clean)
    {
        if(clean)
        {
            CleanUp();
        }

        if(mIgnoreUnits.Contains(ignoreUnitID) == false)
        {
            mIgnoreUnits.Add(ignoreUnitID);
        }
    }

    /// <summary>
    /// Unlike AddIgnoreUnit, IDs are appended without a duplicate check.
    /// </summary>
    public void AddIgnoreUnits(List<FUnit> ignoreUnits, bool clean)
    {
        if (clean)
        {
            CleanUp();
        }

        for(int i = 0; i < ignoreUnits.Count; i++)
        {
            mIgnoreUnits.Add(ignoreUnits[i].ID);
        }
    }

    public void AddIgnoreUnits(List<int> ignoreUnitIds, bool clean)
    {
        if (clean)
        {
            CleanUp();
        }

        for (int i = 0; i < ignoreUnitIds.Count; i++)
        {
            mIgnoreUnits.Add(ignoreUnitIds[i]);
        }
    }

    /// <summary>
    /// stopRange ends the search at a tile that close to the goal, and a negative value turns this
    /// off. minTile and maxTile bound the search inclusively, but only when both are valid.
    /// singleAxis forbids diagonal steps, forceOrthroLastMove forbids entering the goal diagonally,
    /// and allowSubtileEndpoint appends goalPos itself.
    /// </summary>
    public PathResult FindPath(Vector3 startPos, Vector3 goalPos, FUnit sourceUnit, FUnit targetUnit, FPath path, 
        int stopRange, 
        bool smooth,
        FPoint2 minTile, FPoint2 maxTile, 
        bool singleAxis,
        bool checkUnits = true,
        bool forceOrthroLastMove = false,
        bool avoidSecurityCameras = false,
        bool allowSubtileEndpoint = false)
    {
        // A reset happens only if CleanUp has not run since the last search, so ignore units and
        // passable points added after a cleaning call are kept.
        if(!mClean)
        {
            CleanUp();
        }

        // The tile map is not saved, so after loading it is fetched here.
        if (mTileMap == null)
        {
            mTileMap = mWorld.TileMap;
        }

        FPoint2 start = FWorld.SimToTile(startPos);
        FPoint2 goal = FWorld.SimToTile(goalPos);        

        mClean = false;
        mStart = start;
        mGoal = goal;
        mStopRange = stopRange;

        // The source unit and every unit on its start tile go into the ignore list, so
        // IsTilePassable does not treat them as blockers.
        if(sourceUnit != null)
        {
            AddIgnoreUnit(sourceUnit, false);

            //we should also ignore units standing on our tile.
            FTile sourceTile = mWorld.GetTile(new FPoint2(start.x, start.z));
            if(sourceTile != null)
            {
                for(int i = 0; i < sourceTile.Units.Count; i++)
                {
                    AddIgnoreUnit(sourceTile.Units[i], false);
                }
            }
        }

        if(targetUnit != null)
        {
            AddIgnoreUnit(targetUnit, false);
        }

        // Used by AddOpenNode to keep world-control units off high-cost tiles.
        bool isPlayer = sourceUnit != null ? sourceUnit.IsAWorldControlUnit() : false;

        float distToGoal = DistanceToGoal(start, goal, singleAxis);
        // When both units are known, the distance between the units replaces the tile distance.
        if (sourceUnit != null && targetUnit != null)
        {
            distToGoal = sourceUnit.GetDistanceToUnit(targetUnit, false);
        }

        // For tile distances, which are never negative, a stopRange of -1 never triggers this.
        if (distToGoal <= stopRange)
        {
            return PathResult.InRangeAtStart;
        }

        AddFirstOpenNode(start.x, start.z);
        AddPassablePoint(start);

        bool found = false;
        bool mostEndpoint = false;
        int grindStopper = 0;
        // Each pass closes one point; after 10000 passes the loop stops and the best point found
        // so far is used.
        while (mOpenPoints.Count > 0 && grindStopper < 10000)
        {
            FPatherPoint p = mOpenPoints.ExtractMin();

            // Checked with no ignore list, and used only to decide whether this point may become
            // mBest.
            bool currPointPassable = IsTilePassable(p.Point.x, p.Point.z, null, checkUnits);

            // The start and goal always qualify even when occupied. Other points qualify only with
            // a strictly lower estimate and a passable tile. The start is extracted first, so
            // mBest is set from the first pass onward.
            if ((p.Point == mGoal || p.Point == mStart) || ((p.Estimate < mBestEstimate) && currPointPassable))
            {
                mBest = p;
                mBestEstimate = p.Estimate;

                int distFromGoal = DistanceToGoal(p.Point, goal, singleAxis);
                
                if (distFromGoal <= 0 || p.Point == mGoal) 
                {
                    found = true; //we found the goal
                    break;
                }

                // The start is excluded so the search still moves at least one step toward the
                // goal.
                if (mStopRange >= 0 &&
                    (((distFromGoal <= mStopRange) && p.Point != mStart)))
                {
                    mostEndpoint = true;
                    break;
                }
            }

            int i = p.Point.x;
            int j = p.Point.z;
            int x = GetTileIndex(i, j);
            int dir = p.Direction;
            for (int dirCheck = FPather.cDirE; dirCheck <= FPather.cDirSE; dirCheck++)
            {
                if ((ValidNextDirMask[dir] & DirectionFlags[dirCheck]) > 0) // this bitmask is set to respresent all but the dir we just came from.
                {
                    int newX = i + cDeltasByDirX[dirCheck];
                    int newZ = j + cDeltasByDirZ[dirCheck];
                    // Skips only a diagonal step that lands exactly on the goal, so the final move
                    // into the goal is orthogonal.
                    if(forceOrthroLastMove == false || cDeltasByDirX[dirCheck] == 0 || cDeltasByDirZ[dirCheck] == 0 || goal.x != newX || goal.z != newZ)
                    {
                        if (singleAxis && cDeltasByDirX[dirCheck] != 0 && cDeltasByDirZ[dirCheck] != 0)
                        {
                            // do not add diagonal additions if we only want a single axis.
                        }
                        else
                        {
                            if(newX < 0 
                                || newX >= mSizeX 
                                || newZ < 0 
                                || newZ >= mSizeZ)
                            {
                                // we're outside of the map
                            }
                            else if ((minTile != FPoint2.invalid) && (maxTile != FPoint2.invalid) 
                                && (newX < minTile.x || newX > maxTile.x || newZ < minTile.z || newZ > maxTile.z)) // we're outside of our set boundaries
                            {
                                //we're outside of our boundaries
                            }
                            else
                            {
                                int idx = GetTileIndex(newX, newZ);
                                // Tiles already opened are skipped, so a tile keeps the cost from
                                // the first time it was reached.
                                if ((mProcessedPoints[idx >> cIndexShift] & (1 << (idx & cBitMask))) == 0) // we have not been processed yet.
                                {                                    
                                    if((mPassablePoints[idx >> cIndexShift] & (1 << (idx & cBitMask))) != 0)
                                    {
                                        //if it's a marked passable point we just need to make sure the terrain is passable. 
                                        if(IsTerrainTilePassable(newX, newZ) == false)
                                        {
                                            continue;
                                        }                                        
                                    }
                                    else if (!IsTilePassable(newX, newZ, mIgnoreUnits, checkUnits))
                                    {
                                        continue;
                                    }

                                    if ((dirCheck == FPather.cDirN || dirCheck == FPather.cDirS) || (dirCheck == FPather.cDirE || dirCheck == FPather.cDirW))
                                    {
                                        // do nothing.
                                    }
                                    else                                        
                                    {                                        
                                        // A diagonal step needs both orthogonal neighbours to be
                                        // passable terrain. For example, moving NE from (4, 4)
                                        // checks (4, 5) and (5, 4).
                                        if (IsTerrainTilePassable(p.Point.x, newZ) == false || IsTerrainTilePassable(newX, p.Point.z) == false)
                                        {
                                            continue;
                                        } //it's a diagonal so we need to double check we don't cut through a rock, otherwise no passy.
                                    }

                                    if(FTileHelper.IsCrossingTouchingDiagonalObstruction(p.Point, new FPoint2(newX, newZ), sourceUnit, null, null))
                                    {
                                        // The angles here make it so you can touch the corner of say an object block and we won't allow it.
                                        continue;
                                    }

                                    // This tests the tile being expanded from, not the neighbour.
                                    // A point on an active camera opens no neighbours, so a path
                                    // may end there but cannot pass through it.
                                    if (avoidSecurityCameras)
                                    {                                        
                                        FTile currTile = mTileMap[j][i];
                                        if (currTile != null && currTile.ActiveSecurityCamera)
                                        {
                                            continue; // do not open this node as it will allow us to path through an active camera tile.
                                        }
                                    }

                                    AddOpenNode(newX, newZ, p, dirCheck, goal, isPlayer);
                                }
                            }
                        }
                    }
                }
            }

            // x is the current point's tile index; for example, index 70 sets bit 6 of word 2.
            int index = x >> cIndexShift;
            if (index > mClosedPoints.Length)
            {
                index = mClosedPoints.Length - 1;
            }
            else if(index < 0)
            {
                index = 0;
            }
            mClosedPoints[index] |= 1 << (x & cBitMask); // and stick it on the closed list.

            grindStopper++;
        }

        // Only possible when no start point was seeded, because the start always becomes mBest on
        // the first pass.
        if(mBest == null)
        {
            return PathResult.Fail;
        }

        // The path runs from the start tile's centre to mBest's tile centre.
        BuildPath(mBest, path);

        // Walk backwards in the path removing waypoints that are on a security camera. 
        if (avoidSecurityCameras)
        {
            // Trailing waypoints on tiles with an active or inactive camera are dropped until a
            // tile without a camera is reached.
            while (path.NumberWaypoints > 0)
            {                               
                FTile tile = mWorld.GetTile(path.LastWaypoint);
                if (tile == null || (!tile.ActiveSecurityCamera && !tile.InactiveSecurityCamera))
                {
                    break;
                }
                else
                {
                    path.RemoveWaypoint(path.NumberWaypoints - 1);
                }
            }
        }

        // With no goal and no range reached, a path of at most one waypoint (just the start)
        // counts as failure.
        if (found == false && mostEndpoint == false && path.NumberWaypoints <= 1)
        {
            return PathResult.Fail;
        }

        // Smoothing uses sourceUnit's world, so smooth requires a non-null sourceUnit.
        if (smooth)
        {
            SmoothPath(path, sourceUnit);
        }

        // Appends the exact target only when its tile was reached and the tile centre is more than
        // 0.1 from it.
        if (allowSubtileEndpoint
            && found && Vector3.Distance(path.LastWaypoint, goalPos) > 0.1f) 
        {
			path.AddWaypoint(goalPos); //subtile pos, and this will finish the path off with the actual movement target position the command has
        }

        // Otherwise the path leads to mBest, the explored tile closest to the goal.
        if (found || mostEndpoint)
        {
            return PathResult.Complete;
        }
        
		return PathResult.Partial;
    }

    /// <summary>
    /// For each waypoint, tries the farthest later waypoint first. The first one reachable in a
    /// straight line with no impassable tiles and no unit collision lets every waypoint between
    /// them be removed. The list is borrowed from FListPool and returned in finally.
    /// </summary>
    protected void SmoothPath(FPath path, FUnit sourceUnit)
    {
        List<FUnit> checkedUnits = FListPool<FUnit>.Get();
        List<FTile> tilesAlongLine = FListPool<FTile>.Get();
        try
        {
            //brute force
            for (int sci = 0; sci < (path.NumberWaypoints - 1); sci++)
            {
                for (int eni = path.NumberWaypoints - 1; eni > sci; eni--)
                {
                    Vector3 start = path.Waypoints[sci];
                    Vector3 end = path.Waypoints[eni];

                    if (FTileHelper.DoesLineSegmentHitAnyImpassableTiles(sourceUnit.World, start, end, true) == false)
                    {
                        checkedUnits.Clear();
                        FWorld.UnitCollisionResult projResult = FApp.World.ProjectForCollisions(null, sourceUnit, end, start, 0, false, checkedUnits, null, true);
                        if (projResult == FWorld.UnitCollisionResult.None)
                        {
                            // k-- and k++ cancel, so k stays at sci + 1 while eni drops once per
                            // removal. For example, sci = 0 and eni = 3 removes index 1 twice,
                            // which deletes the original waypoints 1 and 2.
                            for (int k = sci + 1; k < eni; eni--, k--, k++)
                            {
                                path.RemoveWaypoint(k);
                            }

                            break;
                        }
                    }
                }
            }
        }
        finally
        {
            FListPool<FUnit>.Release(checkedUnits);
            FListPool<FTile>.Release(tilesAlongLine);
        }
    }

    /// <summary>
    /// Prepends tile centres while walking PrevPoint links back to the start, so the start ends up
    /// first.
    /// </summary>
    protected void BuildPath(FPatherPoint end, FPath waypoints)
    {
        waypoints.InsertWaypoint(0, FWorld.TileCenterToSim(end.Point.x, end.Point.z));
        FPatherPoint point = end;

        while(point.PrevPoint != null)
        {
            point = point.PrevPoint;
            waypoints.InsertWaypoint(0, FWorld.TileCenterToSim(point.Point.x, point.Point.z)); //sim to world
        }
    }

    protected bool CanUnitsSeeEachother(FUnit unit1, FUnit unit2, float distance, bool checkUnits)
    {        
        return false;
    }

    /// <summary>
    /// Cost adds 1 for an orthogonal step or 1.414 for a diagonal one, plus the tile's
    /// AdditionalPathingCost. For example, a cost of 2 plus a diagonal step onto a tile with extra
    /// cost 3 gives 6.414. A skipped high-cost tile is neither inserted nor marked as processed.
    /// </summary>
    protected void AddOpenNode(int x, int z, FPatherPoint prev, int direction, FPoint2 goalPoint, bool isPlayer)
    {
        int p = GetTileIndex(x, z);
        if(p > mPoints.Length)
        {
            p = mPoints.Length - 1;
        }
        FPatherPoint point = mPoints[p];
        point.Init();
        point.Point.x = x;
        point.Point.z = z;
        point.Direction = direction;
        point.PrevPoint = prev;
        point.Cost = prev.Cost + ((x != prev.Point.x && z != prev.Point.z) ? 1.414f : 1f);
        FTile tile = mTileMap[z][x];
        if (tile != null)
        {
            if (isPlayer && tile.AdditionalPathingCost >= 100 && goalPoint != point.Point)
            {
                return; // Player will never path through these tiles if they're not the goal.
            }
            point.Cost += tile.AdditionalPathingCost;
        }
        // The estimate is the Manhattan distance to the search goal, also used to choose mBest.
        point.Estimate = Math.Abs(x - mGoal.x) + Math.Abs(z - mGoal.z);
        mOpenPoints.Insert(point);
        
        //Set Processed
        mProcessedPoints[p >> 5] |= (1 << (p & 0x1f));
    }

    /// <summary>
    /// The start gets cost 0 and direction cDirNone, so ValidNextDirMask[cDirNone] governs which
    /// directions it expands to.
    /// </summary>
    protected void AddFirstOpenNode(int x, int z)
    {
        if (mPoints == null || mPoints.Length == 0)
        {
            return;
        }
                
        int p = GetTileIndex(x, z);
        if(p > mPoints.Length)
        {
            p = mPoints.Length - 1;
        }
        else if(p < 0)
        {
            p = 0;
        }
        FPatherPoint point = mPoints[p];
        point.Init();
        point.Point.x = x;
        point.Point.z = z;
        point.Direction = cDirNone;
        point.PrevPoint = null;
        point.Cost = 0;
        point.Estimate = Math.Abs(x - mGoal.x) + Math.Abs(z - mGoal.z);
        mOpenPoints.Insert(point);
        
        //Set Processed
        mProcessedPoints[p >> 5] |= (1 << (p & 0x1f));
    }
    
    protected bool CheckUnits(FPoint2 start, FPoint2 end, bool sourceIsPlayer)
    {
        return true;

    }
    
    /// <summary>
    /// The write order must match LoadInternal's read order exactly. mTileMap and mLog are not
    /// written.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        FSaveRef.WriteRef(writer, mOpenPoints);
        writer.Write(mClosedPoints);
        writer.Write(mProcessedPoints);
        writer.Write(mPassablePoints);
        FSaveRef.WriteRefArray(writer, mPoints);
        writer.Write(mIgnoreUnits);
        FSaveRef.WriteRef(writer, mBest);
        writer.Write(mBestEstimate);
        writer.Write(mStart);
        writer.Write(mGoal);
        writer.Write(mStopRange);
        writer.Write(mTerrainLayer);
        writer.Write(mClean);
        FSaveRef.WriteRef(writer, mWorld);
        writer.Write(mSizeX);
        writer.Write(mSizeZ);
        writer.Write(mGridSize);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        mOpenPoints = FSaveRef.ReadRef<FMinHeap<FPatherPoint>>(reader, null);
        mClosedPoints = reader.ReadIntArray();
        mProcessedPoints = reader.ReadIntArray();
        mPassablePoints = reader.ReadIntArray();
        mPoints = FSaveRef.ReadRefArray<FPatherPoint>(reader, null);
        mIgnoreUnits = reader.ReadIntList();
        mBest = FSaveRef.ReadRef<FPatherPoint>(reader, null);
        mBestEstimate = reader.ReadFloat();
        mStart = reader.ReadFPoint2();
        mGoal = reader.ReadFPoint2();
        mStopRange = reader.ReadInt();
        mTerrainLayer = reader.ReadInt();
        mClean = reader.ReadBool();
        mWorld = FSaveRef.ReadRef<FWorld>(reader, FWorld.Allocate);
        mSizeX = reader.ReadInt();
        mSizeZ = reader.ReadInt();
        mGridSize = reader.ReadInt();
    }
}
