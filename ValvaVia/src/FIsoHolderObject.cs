/*
 * Keeps every tile of a scene in per-layer dictionaries keyed by a packed (x, y) cell index. It
 * also holds the scene's rooms and zones, plus child holder objects for unit placements and
 * signals. Tiles enter through AddOrReplaceGameObject, which destroys whatever that layer already
 * had at the cell and can parent the new object under the room covering it. Lookup, removal, erase
 * queries and transfers all rebuild the same packed index from coordinates. Before Unity
 * serializes the object, the inclusive min/max bounds are recomputed from the stored keys, and
 * BuildTileMap sizes its zero-based FTile grid from them. Copy and paste move tiles and units into
 * another holder with TransferTilesTo/TransferUnitsTo, then replay them through callbacks with
 * PaintTiles/PaintUnitPlacements at an origin offset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HideInInspector = UnityEngine.HideInInspector;
using SerializeField = UnityEngine.SerializeField;

///
/// An object that contains all tiles for a given scene, organized into layer "channels."
/// 
/// It's OK to call AddOrReplaceTile with the same (x,y) coords and different layerNames.
///
[ExecuteInEditMode]
public class FIsoHolderObject : MonoBehaviour, ISerializationCallbackReceiver
{
    #region serialized fields ////////////////////////////////////////

    /// <summary>
    /// Maps a layer name to that layer's index, which maps a packed cell key to the tile
    /// GameObject. Entries are only created by AddOrReplaceGameObject, and only for non-empty layer
    /// names.
    /// </summary>
    [SerializeField, HideInInspector]
    protected FIsoLayers mIsoLayers = new FIsoLayers();

    public List<FProtoRoomInfo> Rooms { get { return mRooms; } }

    /// <summary>
    /// GetRoomForTile falls back to element 0 without checking the count, so tiles can only be
    /// added once this list holds at least one room.
    /// </summary>
    [SerializeField, HideInInspector]
    protected List<FProtoRoomInfo> mRooms = new List<FProtoRoomInfo>();

    public List<FZoneInfo> Zones { get { return mZones; } }
    [SerializeField, HideInInspector]
    protected List<FZoneInfo> mZones = new List<FZoneInfo>();

    /// <summary>
    /// Its children are the unit placements. It is created on demand by GetOrCreateUnitHolder and
    /// read directly by TransferUnitsTo.
    /// </summary>
    [SerializeField, HideInInspector]
    protected GameObject mUnitHolder;

    [SerializeField, HideInInspector]
    protected GameObject mSignalHolder;

    /// <summary>
    /// The bounds are inclusive and are rewritten by OnBeforeSerialize from every stored key; all
    /// four are 0 when no tile is stored. BuildTileMap may also reset them to 0.
    /// </summary>
    [SerializeField, HideInInspector]
    protected int mMinX = 0;

    public int MinX { get { return mMinX; } }

    [SerializeField, HideInInspector]
    protected int mMaxX = 0;

    public int MaxX { get { return mMaxX; } }

    [SerializeField, HideInInspector]
    protected int mMinY = 0;

    public int MinY { get { return mMinY; } }

    [SerializeField, HideInInspector]
    protected int mMaxY = 0;

    public int MaxY { get { return mMaxY; } }

    // treat the min and max as inclusive.
    public int GetZeroBasedWidth() { return MaxX + 1; }
    /// <summary>
    /// Both zero-based sizes count from cell 0 and ignore the minimum; for example, MaxX 9 gives
    /// width 10 even when MinX is 4. The used sizes span only the occupied range, so MinX 4 and
    /// MaxX 9 give 6.
    /// </summary>
    public int GetZeroBasedHeight() { return MaxY + 1; }
    public int GetUsedWidth() { return MaxX - MinX + 1; }
    public int GetUsedHeight() { return MaxY - MinY + 1; }

    public int StartX = 50;
    public int StartZ = 50;

    public bool IsMovable = true;

    #endregion ///////////////////////////////////////

    #region non-serialized fields ////////////////////////////////////

    protected GameObject mStartTileMarker;
    protected bool mStartTileMarkerDirty = true; // initial state causes recomputation/build of this marker

    public GameObject AttachToCamerasPrefab;

    public string AmbientSoundSet;

    /// <summary>
    /// This is only consulted outside play mode; ShouldShowSlices ignores it while playing.
    /// </summary>
    protected bool mShowSlices;

    #endregion ////////////////////////////////////////////////////////

    #region FFoundation API

    public void Awake()
    {

    }

    #endregion  ////////////////////////////////////////////////

    #region naming and indexing convention for tile info

    /// <summary>
    /// The FPoint2 overload passes its z component as y. Example: ("Floor", 3, 4) gives "Floor (3,
    /// 4)".
    /// </summary>
    public static string GetObjectName(string layerName, FPoint2 pos)
    {
        return GetObjectName(layerName, pos.x, pos.z);
    }
    public static string GetObjectName(string layerName, int x, int y)
    {
        return string.Format("{0} ({1}, {2})", layerName, x, y);
    }
    /// <summary>
    /// Only the low 16 bits of x survive, and y is shifted into the high half. For example, (3, 2)
    /// packs to 0x00020003 and (-1, 0) packs to 0x0000FFFF. Coordinates outside -32768..32767 wrap
    /// onto other cells.
    /// </summary>
    protected static uint GetIndexFromCoords(int x, int y) {
        // pack both upper 16 for y, lower 16 for x.
        return (uint)((y << 16) | (x & 0xffff));
    }
    protected static void GetCoordsFromIndex(uint index, out int x, out int y) {
        // unpack both upper 16 for y, lower 16 for x, as signed 16-bit values.
        x = (short)(index & 0xffff);
        // The shift on a uint brings in zeros, so the cast to short is what restores a negative y.
        // For example, 0xFFFF0003 unpacks to x = 3, y = -1.
        y = (short)(index >> 16);
    }

    protected static FPoint2 GetCoordsFromIndex(uint index) {
        int x, y;
        GetCoordsFromIndex(index, out x, out y);
        return new FPoint2(x, y);
    }

    /// <summary>
    /// The results are ordered by column: x-1 at y-1, y, y+1; then x at y-1 and y+1; then x+1 at
    /// y-1, y, y+1. The centre cell is excluded, and cells at the 16-bit edge wrap around.
    /// </summary>
    protected static uint[] GetNeighboringIndices(uint index) {
        uint[] idx = new uint[8];
        int x, y;
        GetCoordsFromIndex(index, out x, out y);
        idx[0] = GetIndexFromCoords(x - 1, y - 1);
        idx[1] = GetIndexFromCoords(x - 1, y);
        idx[2] = GetIndexFromCoords(x - 1, y + 1);

        idx[3] = GetIndexFromCoords(x, y - 1);
        idx[4] = GetIndexFromCoords(x, y + 1);

        idx[5] = GetIndexFromCoords(x + 1, y - 1);
        idx[6] = GetIndexFromCoords(x + 1, y);
        idx[7] = GetIndexFromCoords(x + 1, y + 1);

        return idx;
    }
    #endregion ////////////////////////////////////////

    #region utility

    /// <summary>
    /// In play mode with a live world, the answer comes from FWorld. Otherwise every layer is
    /// scanned at the cell: the result is true only if some tile's proto tile sits on the "Floor"
    /// painting layer and no tile on any layer is a wall. A wall on one layer therefore overrides a
    /// floor on another.
    /// </summary>
    public bool CheckForFloorTile(int x, int y) {
        if (Application.isPlaying && FApp.World != null) {
            return FApp.World.CheckForFloorTile(x, y);
        }

        uint index = GetIndexFromCoords(x, y);
        bool checkFloor = false;
        bool checkWall = false;

        foreach (FIsoLayerIndex layer in mIsoLayers.Values) {
            if (layer.ContainsKey(index)) {
                FIsoTileInfo tileInfo = layer[index].GetComponent<FIsoTileInfo>();
                if (tileInfo != null) {
                    var ptile = tileInfo.GetProtoTile();
                    if (ptile != null) {
                        if (ptile.Wall) {
                            checkWall = true;
                        }
                        if (ptile.PaintingLayer != null && ptile.PaintingLayer.Name == "Floor") {
                            checkFloor = true;
                        }
                    }
                }
            }
        }

        if (checkFloor && !checkWall) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// This is always true while playing; in the editor it follows mShowSlices.
    /// </summary>
    public bool ShouldShowSlices() {
        return Application.isPlaying || mShowSlices;
    }

    #endregion /////////////////

    #region manage per-tile tile and unit placement info

    /// <summary>
    /// A null object or an empty layer name leaves everything unchanged. Different layers can hold
    /// objects at the same cell, but within one layer the previous object at that cell is destroyed
    /// immediately before the new one is recorded.
    /// </summary>
    public void AddOrReplaceGameObject(int x, int y, string layerName, GameObject go, bool undoable) {
        if (go == null) {
            return;
        }

        // IMPORTANT: if we allow names with <= 0 length to create FIsoLayerIndex objects entries, we'll 
        // be responsible for cleaning up the dictionary after each use; for now we just bail early and
        // refuse to make new entries.
        if (string.IsNullOrEmpty(layerName)) {
            return;
        }

        // The per-layer index is created lazily the first time a layer name is used.
        FIsoLayerIndex layerIndex = mIsoLayers.Get(layerName, null);
        if (layerIndex == null) {
            layerIndex = new FIsoLayerIndex();
            mIsoLayers[layerName] = layerIndex;
        }

        uint coordIndex = GetIndexFromCoords(x, y);

        GameObject oldGO = layerIndex.Get(coordIndex, null);
        if (oldGO != null) {
            DestroyImmediate(oldGO);
        }
        layerIndex[coordIndex] = go;

        // set the parent to whichever room we're overlapping
        FProtoRoomInfo room = GetRoomForTile(x, y);

        // The object is parented under the overlapping room's TileParent only when undoable is
        // false; otherwise its parent is left as it was.
        if (!undoable) {
            go.transform.parent = room.TileParent.transform;
        }
    }

    public GameObject RemoveGameObject(FPoint2 pos, string layerName) {
        return RemoveGameObject(pos.x, pos.z, layerName);
    }

    /// <summary>
    /// The object is only unregistered from the layer index and is not destroyed. Ownership passes
    /// to the caller. The result is null when the layer or cell is empty.
    /// </summary>
    public GameObject RemoveGameObject(int x, int y, string layerName) {
        FIsoLayerIndex layerIndex = mIsoLayers.Get(layerName, null);
        if (layerIndex == null) {
            return null;
        }

        uint coordIndex = GetIndexFromCoords(x, y);

        GameObject go = layerIndex.Get(coordIndex, null);
        if (go != null) {
            layerIndex.Remove(coordIndex);
        }

        return go;
    }

    public GameObject GetGameObject(FPoint2 pos, string layerName) {
        return GetGameObject(pos.x, pos.z, layerName);
    }
    /// <summary>
    /// This is a pure lookup: it creates no layer entry and returns null for an unknown layer or an
    /// empty cell.
    /// </summary>
    public GameObject GetGameObject(int x, int y, string layerName) {
        FIsoLayerIndex layerIndex = mIsoLayers.Get(layerName, null);
        if (layerIndex == null) {
            return null;
        }

        uint coordIndex = GetIndexFromCoords(x, y);
        GameObject go = layerIndex.Get(coordIndex, null);

        return go;
    }

    /// <summary>
    /// Collects, without destroying or unregistering anything, the tiles at one cell whose painting
    /// layer's Order bit is set in layerMask. Layers with no registered painting layer are never
    /// included.
    /// </summary>
    public List<GameObject> EraseTiles(int x, int y, FDynamicBitArray layerMask) {
        List<GameObject> toErase = new List<GameObject>();

        foreach (var kvPair in mIsoLayers) {
            string layerName = kvPair.Key;
            var layerValues = kvPair.Value;
            FPaintingLayer pl = FPaintingLayerManager.GetPaintingLayer(layerName);
            if (pl != null) {
                var plOrder = pl.Order;
                if (layerMask.IsBitSet(plOrder)) {
                    GameObject go = layerValues.Get(GetIndexFromCoords(x, y), null);
                    if (go != null) {
                        toErase.Add(go);
                    }
                }
            }
        }

        return toErase;
    }

    public delegate void DelegateLayerErase(FPoint2 position, string layerName);

    /// <summary>
    /// Clones each tile found at the given positions on the given layers into destination, at the
    /// position minus originPos. Passing null for layerNames means every registered painting layer.
    /// Example: originPos (10, 10) and pos (12, 15) place the copy at (2, 5) in destination.
    /// </summary>
    public HashSet<string> TransferTilesTo(
        FIsoHolderObject destination,
        FPoint2 originPos,
        IEnumerable<FPoint2> positions,
        IEnumerable<string> layerNames,
        DelegateLayerErase layerEraseCallback) {

        // NOTE: if user explicitly passes in an empty collection, they're asking for
        // this operation to be their noop.
        if (layerNames == null) {
            layerNames = new List<string>(FPaintingLayerManager.PaintingLayers);
        }

        HashSet<string> layersAffected = new HashSet<string>();
        foreach (string layerName in layerNames) {
            FIsoLayerIndex layerIndex;
            if (mIsoLayers.TryGetValue(layerName, out layerIndex)) {
                // Count() enumerates positions once per layer, and an empty set skips the layer so
                // it is not reported as affected.
                if (positions.Count() == 0) {
                    continue;
                }
                // A layer is reported as soon as it exists here and positions is non-empty, even
                // if none of those cells holds a tile on it.
                layersAffected.Add(layerName);
                foreach (FPoint2 pos in positions) {
                    FPoint2 pos2 = pos - originPos;
                    GameObject goCopy = null;
                    GameObject orig = this.GetGameObject(pos, layerName);
                    if (orig == null) {
                        continue;
                    }

                    // The copy exists before the erase callback runs, so the callback can remove
                    // or destroy the original without affecting it.
                    goCopy = GameObject.Instantiate(orig);

                    if (layerEraseCallback != null) {
                        layerEraseCallback(pos, layerName);
                    }

                    // Both the copy's world position and its name use the destination-relative
                    // cell, not the source cell.
                    goCopy.transform.position = FWorld.TileCenterToVis(pos2.x, pos2.z);
                    goCopy.name = GetObjectName(layerName, pos2);

                    // Passing undoable false makes destination parent the copy under its own room
                    // for that cell.
                    destination.AddOrReplaceGameObject(pos2.x, pos2.z, layerName, goCopy, false);
                }
            }
        }

        // return the set of painting layers that we've affected
        return layersAffected;
    }

    public delegate void DelegateUnitErase(FUnitPlacement placement);

    /// <summary>
    /// Copies unit placements standing on the given tiles into destination, keeping each one's
    /// offset from the origin tile's centre. It returns the number copied. A tile listed twice in
    /// tilePositions has its units copied twice.
    /// </summary>
    public int TransferUnitsTo(
        FIsoHolderObject destination,
        FPoint2 originPos,
        IEnumerable<FPoint2> tilePositions,
        DelegateUnitErase unitEraseCallback) {

        int numberTransfered = 0;

        // This method does not create mUnitHolder; without one there are no units to transfer.
        if (this.mUnitHolder == null) {
            return 0;
        }
        int unitPlacementCount = this.mUnitHolder.transform.childCount;

        // stage 1: find all unit placements and group them
        // by tile that they're located over.
        Dictionary<FPoint2, HashSet<Transform>> tileToUnitsMap = new Dictionary<FPoint2, HashSet<Transform>>();
        // Stage 1 buckets every child of the unit holder by the tile under its world position.
        // Each requested tile is then found with a single dictionary lookup.
        for (int i = 0; i < unitPlacementCount; i++) {
            Transform unit = mUnitHolder.transform.GetChild(i);
            FPoint2 tilePos = FWorld.VisToTile(unit.position);

            HashSet<Transform> units;
            if (!tileToUnitsMap.TryGetValue(tilePos, out units)) {
                units = new HashSet<Transform>();
                tileToUnitsMap.Add(tilePos, units);
            }
            units.Add(unit);
        }

        // This is the world position of the origin tile's centre, and it is subtracted from each
        // unit's world position.
        Vector3 originDisplacement = FWorld.TileCenterToVis(originPos.x, originPos.z);

        foreach (FPoint2 pos in tilePositions) {
            HashSet<Transform> units;
            if (tileToUnitsMap.TryGetValue(pos, out units)) {
                foreach (Transform unit in units) {
                    FUnitPlacement unitPlace = unit.GetComponent<FUnitPlacement>();
                    // Children without an FUnitPlacement are grouped in stage 1 but never copied
                    // or counted.
                    if (unitPlace == null) {
                        continue;
                    }

                    Vector3 visDispl = unit.position - originDisplacement;
                    GameObject goCopy = GameObject.Instantiate(unitPlace.gameObject);

                    // give the caller the chance to remove the placement from world
                    if (unitEraseCallback != null) {
                        unitEraseCallback(unitPlace);
                    }

                    destination.AddUnitPlacement(goCopy);
                    // AddUnitPlacement keeps the world position, so the offset must be applied
                    // afterwards as a local position. That places the unit at the same
                    // displacement from the destination's unit holder as it had from the origin
                    // tile.
                    goCopy.transform.localPosition = visDispl;
                    numberTransfered++;
                }
            }
        }

        return numberTransfered;
    }

    // Our "main" painting-populate function; could be used to reapply any copy/paste operations,
    // using paintCallback as the route to actually placing tiles.
    public void PaintTiles(FPoint2 originPos, System.Action<FPoint2, FProtoTile, string> paintCallback,
        HashSet<string> pasteLayers) {
        // Only layers named in pasteLayers are replayed; a null set paints nothing. For each
        // stored cell, the callback gets the cell plus originPos, the proto tile looked up by
        // name, and the layer name.
        foreach (var kvPair in mIsoLayers) {
            string layerName = kvPair.Key;
            FIsoLayerIndex layerValues = kvPair.Value;

            if (pasteLayers != null && pasteLayers.Contains(layerName)) {
                foreach (var kv in layerValues) {
                    uint loc = kv.Key;
                    // This reverses the subtraction in TransferTilesTo. For example, a stored (2,
                    // 5) with origin (10, 10) is painted at (12, 15).
                    FPoint2 destPos = GetCoordsFromIndex(loc) + originPos;

                    GameObject go = kv.Value;
                    FIsoTileInfo isoInfo = go.GetComponent<FIsoTileInfo>();
                    if (isoInfo == null) {
                        FCoreUtil.Warning("Didn't find an FIsoTileInfo component on pasted tile with name " + go.name);
                        continue;
                    }

                    string ptileName = isoInfo.ProtoTileName;
                    FProtoTile ptile = FProtoTileManager.GetProtoTile(ptileName);
                    // A missing proto tile only produces a warning; the callback still runs and
                    // receives null for it.
                    if (ptile == null) {
                        FCoreUtil.Warning("Didn't find an FprotoTile for protoTileName=" + ptileName +
                            " from pasted tile with name " + go.name);
                    }

                    paintCallback(destPos, ptile, layerName);
                }
            }
        }
    }

    /// <summary>
    /// Creates the unit holder if it is missing. It clones every placement, passes the clone's
    /// FUnitPlacement (null when absent) to the callback, and then sets the clone's world position
    /// to the source's. Any position the callback sets is therefore overwritten.
    /// </summary>
    public void PaintUnitPlacements(FPoint2 originPos, System.Action<FUnitPlacement> paintCallback) {
        GameObject placementHolder = GetOrCreateUnitHolder();
        int unitPlaceCount = placementHolder.transform.childCount;
        for (int i = 0; i < unitPlaceCount; i++) {
            Transform childTrans = placementHolder.transform.GetChild(i);

            GameObject go = GameObject.Instantiate(childTrans.gameObject);
            FUnitPlacement u = go.GetComponent<FUnitPlacement>();
            paintCallback(u);
            go.transform.position = childTrans.position;
        }
    }

    /// <summary>
    /// Rooms from index 1 onward are tested in list order, and the first one containing the tile
    /// wins. Room 0 is the default and is never tested with ContainsTile; an empty list throws.
    /// </summary>
    public FProtoRoomInfo GetRoomForTile(int x, int y) {
        // if we find an intersection with specific overlapping rooms, return that, else, the default.
        for (int i = 1; i < mRooms.Count; i++) {
            if (mRooms[i].ContainsTile(x, y)) {
                return mRooms[i];
            }
        }

        return mRooms[0];
    }
    #endregion

    #region bounds and consistency functions

    /// <summary>
    /// The bounds are recomputed from every key in every layer, including keys whose GameObject has
    /// since been destroyed. Example: keys (3, 4) and (-2, 7) give MinX -2, MaxX 3, MinY 4, MaxY 7.
    /// </summary>
    public void OnBeforeSerialize() {
        mMinX = int.MaxValue;
        mMaxX = int.MinValue;
        mMinY = int.MaxValue;
        mMaxY = int.MinValue;

        foreach (FIsoLayerIndex layerIdx in this.mIsoLayers.Values) {
            foreach (var kv in layerIdx) {
                int val;
                int _;
                GetCoordsFromIndex(kv.Key, out val, out _);
                mMinX = Mathf.Min(val, mMinX);
                mMaxX = Mathf.Max(val, mMaxX);

                GetCoordsFromIndex(kv.Key, out _, out val);
                mMinY = Mathf.Min(val, mMinY);
                mMaxY = Mathf.Max(val, mMaxY);
            }
        }

        // MinX still holding int.MaxValue means no key was seen, so all four bounds fall back to
        // 0.
        if (mMinX == int.MaxValue) {
            mMinX = 0;
            mMaxX = 0;
            mMinY = 0;
            mMaxY = 0;
        }
    }

    public void OnAfterDeserialize() {
    }

    #endregion

    #region FWorld interface

    /// <summary>
    /// Produces a grid indexed map[y][x] with MaxY+1 rows of MaxX+1 cells. Layers are merged in
    /// ascending painting-layer order: the first usable tile at a cell creates the FTile, and later
    /// tiles at that cell are reparented under its GameObject. Wall and passability flags
    /// accumulate across layers. Cells with negative coordinates have no slot and are skipped.
    /// </summary>
    public FTile[][] BuildTileMap() {
        int zeroBasedWidth = GetZeroBasedWidth();
        int zeroBasedHeight = GetZeroBasedHeight();

        // invalid size? Default to zero, with contents deactivated.
        if ((zeroBasedWidth < 0) ||
            (zeroBasedHeight < 0) ||
            (zeroBasedWidth > short.MaxValue) ||
            (zeroBasedHeight > short.MaxValue)) {
            // This also overwrites the stored bounds. Example: if every tile has a negative x,
            // MaxX may be -5, which gives width -4, so the map becomes empty.
            zeroBasedWidth = 0;
            zeroBasedHeight = 0;
            mMinX = 0;
            mMaxX = 0;
            mMinY = 0;
            mMaxY = 0;
        }

        // the tile map we're building...
        FTile[][] map = new FTile[zeroBasedHeight][];
        for (int y = 0; y < zeroBasedHeight; y++) {
            map[y] = new FTile[zeroBasedWidth];
        }

        int numBadData = 0;

        List<System.Tuple<int, FIsoLayerIndex>> sortedLayers = new List<System.Tuple<int, FIsoLayerIndex>>();

        foreach (var kvPair in mIsoLayers) {
            string layerName = kvPair.Key;
            FIsoLayerIndex layerValues = kvPair.Value;

            // A layer with no registered painting layer sorts at order 0 and is therefore treated
            // as primary.
            int layerOrder = 0;
            FPaintingLayer pl = FPaintingLayerManager.GetPaintingLayer(layerName);
            if (pl != null) {
                layerOrder = pl.Order;
            }

            sortedLayers.Add(new System.Tuple<int, FIsoLayerIndex>(layerOrder, layerValues));
        }
        // The sort is ascending by Order. List.Sort is not stable, so layers with equal Order can
        // be merged in any order.
        sortedLayers.Sort((x, y) => x.Item1 - y.Item1);

        foreach (var layerPair in sortedLayers) {
            // only tiles on the lowest layer carry their ProtoTile into the underlying FTile.
            bool primary = (layerPair.Item1 == 0);

            foreach (var kv in layerPair.Item2) {
                GameObject go = kv.Value;
                if (go == null)
                    continue;
                FIsoTileInfo isoTileInfo = go.GetComponent<FIsoTileInfo>();
                if (isoTileInfo == null) {
                    continue;
                }

                // Tiles flagged by FIsoTileInfo.DoFixup as bad data are deactivated and contribute
                // nothing to the map.
                if (isoTileInfo.HasBadData) {
                    numBadData++;
                    go.SetActive(false);
                    continue;
                }

                string protoTileName = isoTileInfo.ProtoTileName;
                FProtoTile ptile = FProtoTileManager.GetProtoTile(protoTileName);
                if (ptile != null) {
                    int x, y;
                    GetCoordsFromIndex(kv.Key, out x, out y);

                    // bail if we're being asked to place a tile outside of the zero-based width + height bounds.
                    if (x < 0 || y < 0 || x >= zeroBasedWidth || y >= zeroBasedHeight) {
                        continue;
                    }

                    // it's legal to overwrite primed tiles, since we run through them in layer priority order
                    FTile realTile = map[y][x];
                    // The first tile to reach the cell owns the FTile, and its GameObject becomes
                    // the parent for any later tiles there.
                    if (realTile == null) {
                        if (primary) {
                            realTile = new FTile(ptile, x, y);
                        } else {
                            realTile = new FTile(null, x, y);
                        }
                        realTile.SetGO(go);
                        map[y][x] = realTile;
                    } else {
                        // re-parent any "slices" to the unique tile prefab...otherwise, we won't
                        // get accurate picking results in the editor.
                        if (realTile.GO != null) {
                            // Reparenting is what lets FIsoTileInfo.EnsureSlicesExist skip these
                            // nested tiles when it reconciles slice children.
                            go.transform.parent = realTile.GO.transform;
                        }
                    }

                    // we use the underlying unique tile to store these settings,
                    // but tiles on any layer can also set them.
                    if (ptile.Wall) {
                        // Each flag is only ever set toward the restrictive value, so a later
                        // layer cannot clear a wall or a blocked setting made by an earlier one.
                        realTile.Wall = ptile.Wall;
                    }
                    if (!ptile.Passable) {
                        realTile.TerrainPassable = ptile.Passable;
                    }
                    if (!ptile.PassableToProjectiles) {
                        realTile.PassableToProjectiles = ptile.PassableToProjectiles;
                    }
                }
            }
        }

        return map;
    }

    public GameObject GetOrCreateUnitHolder() {
        // Unity's overloaded null check also treats a destroyed holder as missing, so the holder
        // is rebuilt as a child at the local origin.
        if (mUnitHolder == null) {
            mUnitHolder = new GameObject("UnitHolder");
            mUnitHolder.transform.parent = transform;
            mUnitHolder.transform.localPosition = Vector3.zero;
        }

        return mUnitHolder;
    }

    public GameObject GetOrCreateSignalHolder() {
        if (mSignalHolder == null) {
            mSignalHolder = new GameObject("SignalHolder");
            // Unlike the unit holder, its local position is not zeroed. Setting the parent keeps
            // the new object's world position, which is the world origin.
            mSignalHolder.transform.parent = transform;
        }

        return mSignalHolder;
    }

    public void AddUnitPlacement(GameObject unitPlacement) {
        var unitHolder = GetOrCreateUnitHolder();
        // Passing true keeps the placement's world position; TransferUnitsTo overrides it
        // afterwards.
        unitPlacement.transform.SetParent(unitHolder.transform, true);
    }

    public void RemoveUnitPlacement(FUnitPlacement placement) {
        GameObject unitHolder = GetOrCreateUnitHolder();
        int uhCount = unitHolder.transform.childCount;
        for (int i = 0; i < uhCount; i++) {
            Transform child = unitHolder.transform.GetChild(i);
            if (placement.gameObject == child.gameObject) {
                return;
            }
        }
    }

    public void AddSignal(GameObject signal) {
        GameObject signalHolder = GetOrCreateSignalHolder();
        signal.transform.parent = signalHolder.transform;
    }

    public int GetRoomCount() {
        return mRooms.Count;
    }

    public FProtoRoomInfo GetRoom(int roomIndex) {
        // An index out of range returns null instead of throwing; GetZone below behaves the same
        // way.
        if (roomIndex < 0 || roomIndex >= mRooms.Count) {
            return null;
        }

        return mRooms[roomIndex];
    }

    public int GetZoneCount() {
        return mZones.Count;
    }

    public FZoneInfo GetZone(int zoneIndex) {
        if (zoneIndex < 0 || zoneIndex >= mZones.Count) {
            return null;
        }

        return mZones[zoneIndex];
    }
    #endregion
}
