/*
 * Static tile queries over an FWorld grid: ring and radius searches that collect tiles around a
 * point, random or nearest picks built on those searches, and tests that map a sim-space segment
 * onto the tiles it crosses. GetConcentricTilesForRadius underlies every radius search, and
 * AddValidTileToList applies its passability and neighbour filters. The segment tests all scan the
 * tile bounding box of the two endpoints and keep only tiles whose square the segment really
 * crosses. IsUnitBlocked and IsPathSegmentObstructed then judge those tiles for walls and units,
 * taking a pooled list and returning it in a finally block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FTileHelper {
    /// <summary>
    /// A position with no tile (GetTile returns null) counts as not passable, as does a null world.
    /// </summary>
    public static bool IsTileValidAndPassable(FWorld world, FPoint2 tilePos) {
        if (world == null) return false;

        FTile tile = world.GetTile(tilePos);
        if (tile == null) return false;

        // we don't actually have a 'can walk on' but we do have a 'can walk through' check
        if (!tile.GetPassable()) return false;

        return true;
    }

    /// <summary>
    /// Appends the tile at tilePos only if it exists and passes the filters; a null world or list,
    /// or a missing tile, adds nothing and raises no error.
    /// </summary>
    public static void AddValidTileToList(FWorld world, List<FTile> list, FPoint2 tilePos, bool requirePassable, bool requireVisibleTiles) {
        if (world == null) return;
        if (list == null) return;

        FTile tile = world.GetTile(tilePos);
        if (tile == null) return;

        if (requirePassable && !tile.GetPassable()) return;

        // The visibility filter rejects the tile when any existing neighbour at (x, z-1), (x+1,
        // z-1) or (x+1, z) is impassable; neighbours off the map do not reject it.
        if (requireVisibleTiles) {
            FTile nTile = world.GetTile(tilePos.x, tilePos.z - 1);
            if (nTile != null && !nTile.GetPassable()) return;

            nTile = world.GetTile(tilePos.x + 1, tilePos.z - 1);
            if (nTile != null && !nTile.GetPassable()) return;

            nTile = world.GetTile(tilePos.x + 1, tilePos.z);
            if (nTile != null && !nTile.GetPassable()) return;
        }

        list.Add(tile);
    }

    /// <summary>
    /// Walks the perimeter of the square ring at Chebyshev distance radiusInTiles from pos, so ring
    /// r has 8 * r candidate tiles and r = 0 has just pos; rings for different radii never overlap,
    /// which lets callers fill an area ring by ring.
    /// </summary>
    public static List<FTile> GetConcentricTilesForRadius(FWorld world, FPoint2 pos, int radiusInTiles, bool shuffleResults, bool requirePassableTiles, bool requireVisibleTiles) {
        List<FTile> rtn = new List<FTile>();
        if (world == null) return rtn;

        // A negative radius is treated as 0, giving only the centre tile.
        if (radiusInTiles < 0) radiusInTiles = 0;
        // The walk starts at the corner with the lowest x and z.
        FPoint2 walkPos = pos - new FPoint2(radiusInTiles, radiusInTiles);
        int initialCount = radiusInTiles * 2;
        // Each side takes 2r steps corner to corner, but the last side stops one short so the
        // start corner is not added twice. Trace for r = 1 around (5,5): start (4,4), then (5,4),
        // (6,4), (6,5), (6,6), (5,6), (4,6), and last (4,5), 8 tiles. For r = 0 the counts are 0
        // and -1, so no while loop runs.
        int[] wallWalkCounts = { initialCount, initialCount, initialCount, initialCount - 1 };
        // Directions in order +x, +z, -x, -z, matching the counts above.
        FPoint2[] wallWalkDirs = { new FPoint2(1, 0), new FPoint2(0, 1), new FPoint2(-1, 0), new FPoint2(0, -1) };
        AddValidTileToList(world, rtn, walkPos, requirePassableTiles, requireVisibleTiles);
        for (int dir = 0; dir < 4; ++dir) {
            while (wallWalkCounts[dir] > 0) {
                walkPos += wallWalkDirs[dir];
                AddValidTileToList(world, rtn, walkPos, requirePassableTiles, requireVisibleTiles);
                --(wallWalkCounts[dir]);
            }
        }
        // Without shuffling, the list follows the walk order above.
        if (shuffleResults) {
            rtn.Shuffle();
        }

        return rtn;
    }

    /// <summary>
    /// Fills rings outward from r = 0 and stops once maxTileResults tiles are gathered, so results
    /// are ordered by ring but random within each ring, and a ring cut short contributes a random
    /// subset. Example: radius 1 with a maximum of 5 gives the centre (if passable when required)
    /// plus 4 of the 8 ring tiles. The visibility filter is always off, and maxTileResults &lt;= 0
    /// returns an empty list.
    /// </summary>
    public static List<FTile> GetManyConcentricTilesWithinRadius(FWorld world, FPoint2 pos, int maxTileRadius, int maxTileResults, bool requirePassableTiles) {
        List<FTile> rtn = new List<FTile>();
        if (world == null) return rtn;

        for (int r = 0; r <= maxTileRadius && rtn.Count < maxTileResults; ++r) {
            var tiles = GetConcentricTilesForRadius(world, pos, r, true, requirePassableTiles, false);
            while (tiles.Count > 0 && rtn.Count < maxTileResults) {
                rtn.Add(tiles[0]);
                tiles.RemoveAt(0);
            }
        }

        return rtn;
    }

    /// <summary>
    /// Pools every tile from rings minTileRadius through maxTileRadius and picks one index with
    /// FRandom.Generic.RangeInt, so outer rings, having more tiles, are chosen more often. If
    /// minTileRadius exceeds maxTileRadius no ring is scanned and the result is null.
    /// </summary>
    public static FTile GetRandomTileWithinTileRadius(FWorld world, FPoint2 pos, int minTileRadius, int maxTileRadius, bool requirePassableTiles = true, bool preferVisibleTiles = true) {
        List<FTile> tiles = new List<FTile>();
        if (world == null) return null;
        for (int r = minTileRadius; r <= maxTileRadius; ++r) {
            var circle = GetConcentricTilesForRadius(world, pos, r, true, requirePassableTiles, preferVisibleTiles);
            while (circle.Count > 0) {
                tiles.Add(circle[0]);
                circle.RemoveAt(0);
            }
        }


        // preferVisibleTiles is a soft filter: when it leaves nothing, the same rings are gathered
        // again without it before giving up with null.
        if (tiles.Count <= 0) {
            if (preferVisibleTiles) {
                for (int r = minTileRadius; r <= maxTileRadius; ++r) {
                    var circle = GetConcentricTilesForRadius(world, pos, r, true, requirePassableTiles, false);
                    while (circle.Count > 0) {
                        tiles.Add(circle[0]);
                        circle.RemoveAt(0);
                    }
                }
            }

            if (tiles.Count <= 0) {
                return null;
            }
        }

        int idx = FRandom.Generic.RangeInt(0, tiles.Count - 1);
        return tiles[idx];
    }

    /// <summary>
    /// Scans rings outward and returns the tile whose centre is nearest simPos within the first
    /// ring holding any eligible tile, so a closer tile in a later ring is never considered. With
    /// avoidSecurityCameras, tiles with an active or inactive camera are skipped, and a ring whose
    /// tiles are all skipped moves the search on to the next ring.
    /// </summary>
    public static FTile GetClosestTileWithinTileRadiusToSimPos(FWorld world, Vector3 simPos, FPoint2 pos, int minTileRadius, int maxTileRadius, bool requirePassableTiles, bool avoidSecurityCameras = false) {
        if (world == null) return null;
        for (int r = minTileRadius; r <= maxTileRadius; ++r) {
            var circleTiles = GetConcentricTilesForRadius(world, pos, r, true, requirePassableTiles, false);
            if (circleTiles.Count > 0) {
                FTile closestTile = null;
                for (int i = 0; i < circleTiles.Count; i++) {
                    FTile tile = circleTiles[i];
                    if (avoidSecurityCameras && (tile.ActiveSecurityCamera || tile.InactiveSecurityCamera)) continue;

                    if (closestTile == null) {
                        closestTile = tile;
                    }
                    else {
                        // Distances compare FWorld.TileCenterToSim centres with simPos; on a tie
                        // the earlier tile in the shuffled ring stays, so ties resolve randomly.
                        Vector3 currSimPos = FWorld.TileCenterToSim(tile.Position.x, tile.Position.z);
                        Vector3 closestSimPos = FWorld.TileCenterToSim(closestTile.Position.x, closestTile.Position.z);
                        float closestDistance = Vector3.Distance(simPos, closestSimPos);
                        if (Vector3.Distance(simPos, currSimPos) < closestDistance)
                            closestTile = tile;

                    }

                }
                if (closestTile != null) {
                    return closestTile;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the neighbouring coordinate for a facing: DownRight, UpLeft, UpRight and DownLeft
    /// step along one axis, while Up, Right, Down and Left step diagonally, e.g. Right from (2,2)
    /// gives (3,3). Any other facing returns tilePos unchanged.
    /// </summary>
    public static FPoint2 GetTilePosInDirection(FPoint2 tilePos, FAnim2DEntry.AnimFacing facing) {
        switch (facing) {
            case FAnim2DEntry.AnimFacing.DownRight:
                tilePos = tilePos + new FPoint2(1, 0);
                break;
            case FAnim2DEntry.AnimFacing.UpLeft:
                tilePos = tilePos + new FPoint2(-1, 0);
                break;
            case FAnim2DEntry.AnimFacing.UpRight:
                tilePos = tilePos + new FPoint2(0, 1);
                break;
            case FAnim2DEntry.AnimFacing.DownLeft:
                tilePos = tilePos + new FPoint2(0, -1);
                break;
            case FAnim2DEntry.AnimFacing.Up:
                tilePos = tilePos + new FPoint2(-1, 1);
                break;
            case FAnim2DEntry.AnimFacing.Right:
                tilePos = tilePos + new FPoint2(1, 1);
                break;
            case FAnim2DEntry.AnimFacing.Down:
                tilePos = tilePos + new FPoint2(1, -1);
                break;
            case FAnim2DEntry.AnimFacing.Left:
                tilePos = tilePos + new FPoint2(-1, -1);
                break;
        }
        return tilePos;
    }

    /// <summary>
    /// Like GetRandomTileWithinTileRadius but with no visibility filter or fallback, and each clamp
    /// flag drops tiles on that side of pos. Tiles level with pos on an axis are kept, so clampPosX
    /// with clampPosZ keeps x &lt;= pos.x and z &lt;= pos.z including the edges; all four flags
    /// leave only pos itself, and only when the radius range includes 0.
    /// </summary>
    public static FTile GetRandomTileWithinTileRadiusAxisClamped(FWorld world, FPoint2 pos, int minTileRadius, int maxTileRadius, bool requirePassableTiles, bool clampPosX, bool clampNegX, bool clampPosZ, bool clampNegZ) {
        List<FTile> tiles = new List<FTile>(); ;
        if (world == null) return null;
        for (int r = minTileRadius; r <= maxTileRadius; ++r) {
            var circle = GetConcentricTilesForRadius(world, pos, r, true, requirePassableTiles, false);
            while (circle.Count > 0) {
                FTile tile = circle[0];
                circle.RemoveAt(0);
                // if in quadrant, add it to list
                if (clampPosX && tile.Position.x > pos.x) continue;
                if (clampNegX && tile.Position.x < pos.x) continue;
                if (clampPosZ && tile.Position.z > pos.z) continue;
                if (clampNegZ && tile.Position.z < pos.z) continue;
                tiles.Add(tile);
                continue;
            }
        }

        if (tiles.Count <= 0) {
            return null;
        }

        int idx = FRandom.Generic.RangeInt(0, tiles.Count - 1);
        return tiles[idx];
    }

    /// <summary>
    /// Returns true when the segment between two sim positions crosses a blocking tile: one missing
    /// from the map, a wall, blocked by a wall or with impassable terrain. Only blocking tiles
    /// inside the endpoints' tile bounding box run the exact intersection test; endpoints in tiles
    /// (0,0) and (10,3) scan 11 x 4 = 44 tiles.
    /// </summary>
    public static bool DoesLineSegmentHitAnyImpassableTiles(FWorld world, Vector3 simPos1, Vector3 simPos2, bool skipEndpoints = false) {
        if (world == null) return false;

        FPoint2 tilePos1 = FWorld.SimToTile(simPos1);
        FPoint2 tilePos2 = FWorld.SimToTile(simPos2);
        int minX = Math.Min(tilePos1.x, tilePos2.x);
        int minZ = Math.Min(tilePos1.z, tilePos2.z);
        int maxX = Math.Max(tilePos1.x, tilePos2.x);
        int maxZ = Math.Max(tilePos1.z, tilePos2.z);

        for (int x = minX; x <= maxX; ++x) {
            for (int z = minZ; z <= maxZ; ++z) {
                FTile tile = world.GetTile(x, z);

                // Skip endpoints so closets don't partially block you from attacking people who are standing in the closet.
                if (skipEndpoints && tile != null && (tile.Position == tilePos1 || tile.Position == tilePos2)) {
                    continue;
                }

                // Missing tiles are tested too, so a segment leaving the map counts as blocked;
                // skipEndpoints cannot skip a missing endpoint tile because its check needs a
                // tile.
                if (tile == null || tile.Wall || tile.BlockedByWall || !tile.TerrainPassable) {
                    if (DoesSimLineSegmentIntersectTileCoords(simPos1, simPos2, x, z)) return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Tests the segment in the x/z plane, with y dropped, against the one-unit square that starts
    /// at the tile's FWorld.TileOriginToSim corner; the hit point is discarded.
    /// </summary>
    private static bool DoesSimLineSegmentIntersectTileCoords(Vector3 simPos1, Vector3 simPos2, int x, int z) {
        Vector2 start = new Vector2(simPos1.x, simPos1.z);
        Vector2 end = new Vector2(simPos2.x, simPos2.z);
        Vector3 tileSim = FWorld.TileOriginToSim(x, z);
        Vector2 max = new Vector2(tileSim.x, tileSim.z);
        Vector2 min = new Vector2(tileSim.x + 1, tileSim.z + 1);
        Vector2 hit = Vector2.zero;
        return FUtil.IntersectLineAABB(start, end, max, min, ref hit);
    }

    /// <summary>
    /// Tests the segment against one half-unit quarter of tile (x, z), built from the tile
    /// coordinates directly: xQuad and zQuad pick the upper half on each axis, so tile (3,5) with
    /// xQuad true and zQuad false uses the square from (3.5, 5) to (4, 5.5). A Dist2D.SegmentAABB
    /// distance of zero or less means the segment touches or enters it.
    /// </summary>
    private static bool DoesSimLineSegmentIntersectTileCoordsQuadrant(Vector3 simPos1, Vector3 simPos2, int x, int z, bool xQuad, bool zQuad) {
        float minX = (xQuad ? (x + 0.5f) : x);
        float minZ = (zQuad ? (z + 0.5f) : z);
        float sizeX = 0.5f;
        float sizeY = 0.5f;
        return Dist2D.SegmentAABB(simPos1, simPos2, new Rect(minX, minZ, sizeX, sizeY)) <= 0;
    }

    /// <summary>
    /// Replaces the contents of results with the tiles on the segment: both endpoint tiles whenever
    /// they exist, and other tiles in the bounding box only if the segment crosses their square.
    /// Missing tiles are skipped, and the list is ordered by x then z, not along the segment.
    /// </summary>
    public static void GetLineSegmentTiles(FWorld world, Vector3 simPos1, Vector3 simPos2, List<FTile> results) {
        if ((world == null) || (results == null)) return;
        results.Clear();

        FPoint2 tilePos1 = FWorld.SimToTile(simPos1);
        FPoint2 tilePos2 = FWorld.SimToTile(simPos2);
        int minX = Math.Min(tilePos1.x, tilePos2.x);
        int minZ = Math.Min(tilePos1.z, tilePos2.z);
        int maxX = Math.Max(tilePos1.x, tilePos2.x);
        int maxZ = Math.Max(tilePos1.z, tilePos2.z);

        for (int x = minX; x <= maxX; ++x) {
            for (int z = minZ; z <= maxZ; ++z) {
                FTile tile = world.GetTile(x, z);
                if (tile == null) continue;
                if (tile.Position == tilePos1) {
                    results.Add(tile);
                    continue;
                }
                if (tile.Position == tilePos2) {
                    results.Add(tile);
                    continue;
                }
                if (DoesSimLineSegmentIntersectTileCoords(simPos1, simPos2, x, z)) {
                    results.Add(tile);
                }
            }
        }
    }

    /// <summary>
    /// Same scan as GetLineSegmentTiles, but stops at the first crossed tile found in tiles. Each
    /// Contains is a linear search, so cost grows with bounding-box area times list length; a null
    /// or empty list gives false.
    /// </summary>
    public static bool DoesLineSegmentIntersectAnyTiles(FWorld world, Vector3 simPos1, Vector3 simPos2, List<FTile> tiles) {
        if ((world == null) || (tiles == null) || (tiles.Count == 0)) return false;

        FPoint2 tilePos1 = FWorld.SimToTile(simPos1);
        FPoint2 tilePos2 = FWorld.SimToTile(simPos2);
        int minX = Math.Min(tilePos1.x, tilePos2.x);
        int minZ = Math.Min(tilePos1.z, tilePos2.z);
        int maxX = Math.Max(tilePos1.x, tilePos2.x);
        int maxZ = Math.Max(tilePos1.z, tilePos2.z);

        for (int x = minX; x <= maxX; ++x) {
            for (int z = minZ; z <= maxZ; ++z) {
                FTile tile = world.GetTile(x, z);
                if (tile == null) continue;
                if (tile.Position == tilePos1) {
                    if (tiles.Contains(tile)) {
                        return true;
                    }
                    continue;
                }
                if (tile.Position == tilePos2) {
                    if (tiles.Contains(tile)) {
                        return true;
                    }
                    continue;
                }
                if (DoesSimLineSegmentIntersectTileCoords(simPos1, simPos2, x, z)) {
                    if (tiles.Contains(tile)) {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Decides whether the line from sourcePos to the target's SimPosition is blocked. A null world
    /// or target counts as blocked, and a target tagged as an attack dummy never is.
    /// </summary>
    public static bool IsUnitBlocked(FWorld world, Vector3 sourcePos, FUnit potentialTarget) {
        if (world == null) return true;
        if (potentialTarget == null) return true;

        if (potentialTarget.IsTag(FSimTagManager.AttackDummyTagID)) return false;

        // The pooled list is released in finally, so the return inside the try releases it as
        // well.
        List<FTile> tiles = FListPool<FTile>.Get();
        try {
            GetLineSegmentTiles(world, sourcePos, potentialTarget.SimPosition, tiles);
            bool blocked = false;
            foreach (var tile in tiles) {
                // Only tiles that are both walls and terrain-impassable block here; a wall with
                // passable terrain, or a BlockedByWall tile, does not.
                if (!tile.TerrainPassable && tile.Wall) {
                    blocked = true;
                    break;
                }
                // A unit blocks only if it is not the target, blocks projectiles and carries the
                // door tag; other projectile-blocking units are ignored.
                foreach (var unit in tile.Units) {
                    if (unit == potentialTarget) continue;
                    if (!unit.BlocksProjectiles) continue;
                    if (!unit.IsTag(FSimTagManager.DoorTagID)) continue;
                    blocked = true;
                    break;
                }
                if (blocked) break;
            }

            return blocked;
        }
        finally {
            FListPool<FTile>.Release(tiles);
        }
    }

    /// <summary>
    /// Checks whether a movement segment is obstructed, stopping at the first blocking tile. Unlike
    /// IsUnitBlocked, any of impassable terrain, a wall or BlockedByWall blocks, as does any unit
    /// with Obstructs unless ignoreUnitPredicate accepts it; a null predicate ignores no unit. A
    /// null world counts as obstructed.
    /// </summary>
    public static bool IsPathSegmentObstructed(FWorld world, Vector3 sourcePos, Vector3 targetPos, Predicate<FUnit> ignoreUnitPredicate) {
        if (world == null) return true;

        List<FTile> tiles = FListPool<FTile>.Get();
        try {
            GetLineSegmentTiles(world, sourcePos, targetPos, tiles);
            foreach (var tile in tiles) {
                // Terrain Blocks
                if (!tile.TerrainPassable || tile.Wall || tile.BlockedByWall) return true;

                // Unit Blocks
                foreach (FUnit unit in tile.Units) {
                    if (ignoreUnitPredicate != null && ignoreUnitPredicate(unit)) continue;
                    if (unit.Obstructs) return true;
                }

                // Tile Quadrant Blocks
                if (DoesSimLineSegmentIntersectTileCoordsQuadrant(sourcePos, targetPos, tile.Position.x, tile.Position.z, false, false)) {
                    if (!world.CheckTileQuadrantPassability(tile.Position, null, null, ignoreUnitPredicate, false, false)) return true;
                }
                if (DoesSimLineSegmentIntersectTileCoordsQuadrant(sourcePos, targetPos, tile.Position.x, tile.Position.z, false, true)) {
                    if (!world.CheckTileQuadrantPassability(tile.Position, null, null, ignoreUnitPredicate, false, true)) return true;
                }
                if (DoesSimLineSegmentIntersectTileCoordsQuadrant(sourcePos, targetPos, tile.Position.x, tile.Position.z, true, false)) {
                    if (!world.CheckTileQuadrantPassability(tile.Position, null, null, ignoreUnitPredicate, true, false)) return true;
                }
                if (DoesSimLineSegmentIntersectTileCoordsQuadrant(sourcePos, targetPos, tile.Position.x, tile.Position.z, true, true)) {
                    if (!world.CheckTileQuadrantPassability(tile.Position, null, null, ignoreUnitPredicate, true, true)) return true;
                }
            }

            return false;
        }
        finally {
            FListPool<FTile>.Release(tiles);
        }
    }

    // Relax pathfinding so that a unit can move freely between two adjacent diagonal tiles as long as those tiles aren't blocked.
    // Note: this should only block units from BlocksMob() tiles and such.
    public static bool IsCrossingTouchingDiagonalObstruction(FPoint2 oldTile, FPoint2 newTile, FUnit unit, FUnit targetUnit, Predicate<FUnit> ignoreUnitPredicate) {
        // The world comes from FApp.World rather than a parameter; with no world the move is never
        // treated as blocked.
        FWorld world = FApp.World;
        if (world != null) {
            // Check whether the new tile is diagonally adjacent to the old tile.
            int dx = newTile.x - oldTile.x;
            int dz = newTile.z - oldTile.z;
            // Squares stand in for absolute values: both at most 1 and summing to 2 means dx and
            // dz are each +1 or -1. Example: (4,4) to (5,3) gives dx = 1, dz = -1, so the checks
            // below look at (5,4) and (4,3).
            int adx = dx * dx;
            int adz = dz * dz;
            if (adx <= 1 && adz <= 1 && adx + adz == 2) {
                // Check if any of the two adjacent tiles is passable.
                FPoint2 adjacentTile = oldTile + new FPoint2(dx, 0);
                if (world.CheckTilePassability(adjacentTile, unit, targetUnit, ignoreUnitPredicate)) return false; // Do not skip.

                adjacentTile = oldTile + new FPoint2(0, dz);
                if (world.CheckTilePassability(adjacentTile, unit, targetUnit, ignoreUnitPredicate)) return false; // Do not skip.

                return true; // We're crossing a diagonal rectangle with obstructions on both sides, so we need to pretend there's a wall.
            }
        }
        return false; // Do not skip.
    }
}
