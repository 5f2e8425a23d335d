/*
 * Tags a tile GameObject with its proto tile name, a bad-data flag and its cell. In the editor it
 * rebuilds the tile's sprite, sorting and child slice objects from that proto tile. DoFixup
 * refreshes the sprite and sort order, or flags the tile as bad and destroys its children when the
 * proto tile cannot be found. EnsureSlicesExist makes the FIsoTileSliceInfo children match the
 * proto tile's slice list. UpdateSliceVisibility shows either the tile's own sprite or its slices,
 * and the slices decide for themselves from neighbouring floor tiles.
 * FIsoHolderObject.BuildTileMap deactivates and skips any tile whose HasBadData is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class FIsoTileInfo : MonoBehaviour, ISerializationCallbackReceiver
{
    #region serialized members; automatically and properly dump w/ prefabs

    [ReadOnlyInspector]
    public string ProtoTileName;

    [ReadOnlyInspector]
    public bool HasBadData = false;

    /// <summary>
    /// X and Y stay int.MinValue until something assigns them. Slices read them as the tile's cell
    /// when testing neighbours.
    /// </summary>
    [ReadOnlyInspector]
    public int X = int.MinValue;
    [ReadOnlyInspector]
    public int Y = int.MinValue;

    #endregion

    #region non serialized

    // dev mode only; call explicitly, never via hidden play methods
    public void DoFixup() {
        // In play mode this does nothing.
        if (Application.isPlaying) {
            return;
        }

        FProtoTile pTile = GetProtoTile();
        if (pTile != null) {
            HasBadData = false;

            // The stored name is replaced by the found proto tile's SpriteName.
            ProtoTileName = pTile.SpriteName;

            SpriteRenderer r = FUtil.GetOrCreateComponent<SpriteRenderer>(gameObject);
            r.sprite = pTile.Sprite;

            int paintingLayerOrder = 0;
            if (pTile.PaintingLayer != null) {
                paintingLayerOrder = pTile.PaintingLayer.Order;
            }

            // The sort order is the position-based order, taken SortOffsetY tile heights higher up
            // the screen, plus the painting layer's Order, or 0 when there is no painting layer.
            r.sortingOrder = FWorld.SortingOrderForPos(transform.position + Vector3.up * FWorld.cTileHeight * pTile.SortOffsetY) + paintingLayerOrder;

            // The sorting layer is changed only when the name is non-empty and NameToID gives a
            // non-zero id; otherwise the renderer keeps its current one.
            if (!string.IsNullOrEmpty(pTile.SortingLayer) && SortingLayer.NameToID(pTile.SortingLayer) != 0) {
                r.sortingLayerName = pTile.SortingLayer;
            }
        }
        else {
            HasBadData = true;

            // The loop runs backwards because DestroyImmediate removes the child from the list at
            // once, which would shift the later indices.
            for (int i = transform.childCount - 1; i >= 0; i--) {
                DestroyChild(transform.GetChild(i).gameObject);
            }
        }
    }

    // called from editor only, to populate or modify slices at a given tile position
    public void EnsureSlicesExist(FProtoTile protoTile, SpriteRenderer goSprite) {
        // Reconciles child slices with protoTile.Slices. Listed slices whose DoFixup succeeds are
        // kept, unlisted children are deleted, and a new slice is created for each name still
        // missing.
        if (protoTile == null || goSprite == null) {
            return;
        }

        HashSet<string> shouldHave = new HashSet<string>();
        foreach (var elem in protoTile.Slices) {
            shouldHave.Add(elem.Tile);
        }

        List<GameObject> markedForDeletion = new List<GameObject>();
        for (int i = 0; i < transform.childCount; i++) {
            // Child tiles are skipped and never deleted; BuildTileMap nests tiles from other
            // layers under this one.
            if (transform.GetChild(i).GetComponent<FIsoTileInfo>() != null) {
                continue;
            }

            var childSlice = transform.GetChild(i).GetComponent<FIsoTileSliceInfo>();
            if (childSlice == null || !shouldHave.Contains(childSlice.ProtoTileName)) {
                markedForDeletion.Add(transform.GetChild(i).gameObject);
            }
            else {
                // what remains in shouldHave afterwards still needs to be created
                if (childSlice.DoFixup(protoTile, goSprite)) {
                    shouldHave.Remove(childSlice.ProtoTileName);
                }
            }
        }

        // Deletion waits until after the scan so that destroying children does not shift the
        // indices being read.
        foreach (var elem in markedForDeletion) {
            DestroyChild(elem);
        }

        // The result of DoFixup is not checked here; a new slice that fails simply destroys
        // itself.
        foreach (var elem in shouldHave) {
            var newSlice = CreateSliceObject(elem);
            newSlice.DoFixup(protoTile, goSprite);
        }
    }

    public void UpdateSliceVisibility() {
        // A tile with no children is left as it is.
        if (transform.childCount > 0) {
            bool showSlices = true;
            FIsoHolderObject iso = GetComponentInParent<FIsoHolderObject>();
            if (iso != null) {
                showSlices = iso.ShouldShowSlices();
            }

            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

            // The floor test comes from the enclosing holder, or else from an enclosing FWorld.
            // When neither exists it stays null, and directional slices then hide.
            System.Func<int, int, bool> CheckForFloorTile = null;
            if (iso != null) {
                CheckForFloorTile = iso.CheckForFloorTile;
            }
            else {
                FWorld w = GetComponentInParent<FWorld>();
                if (w != null) {
                    CheckForFloorTile = w.CheckForFloorTile;
                }
            }

            if (showSlices) {
                // slices on, hide parent tile
                if (spriteRenderer != null) {
                    spriteRenderer.enabled = false;
                }

                for (int i = 0; i < transform.childCount; i++) {
                    FIsoTileSliceInfo sliceInfo = transform.GetChild(i).GetComponent<FIsoTileSliceInfo>();
                    if (sliceInfo != null) {
                        sliceInfo.UpdateSliceVisibility(true, this, CheckForFloorTile);
                    }
                }
            }
            else {
                if (spriteRenderer != null) {
                    spriteRenderer.enabled = true;
                }

                for (int i = 0; i < transform.childCount; i++) {
                    FIsoTileSliceInfo sliceInfo = transform.GetChild(i).GetComponent<FIsoTileSliceInfo>();
                    if (sliceInfo != null) {
                        sliceInfo.UpdateSliceVisibility(false, this, CheckForFloorTile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Play mode needs the deferred Destroy, while edit mode must use DestroyImmediate.
    /// </summary>
    protected void DestroyChild(GameObject child) {
        if (Application.isPlaying) {
            Destroy(child);
        }
        else {
            DestroyImmediate(child);
        }
    }

    protected FIsoTileSliceInfo CreateSliceObject(string sliceName) {
        // Everything after the last '/' is kept. For example, "Walls/Brick" gives "Slice [Brick]",
        // and a name with no slash is used whole because LastIndexOf returns -1.
        string shortenedSliceName = sliceName.Substring(sliceName.LastIndexOf('/') + 1);

        GameObject newChild = FUtil.ClonePrefab("Prefabs/World/TilePrefab", default(Vector3));
        newChild.name = string.Format("Slice [{0}]", shortenedSliceName);
        newChild.transform.parent = transform;
        newChild.transform.localScale = Vector3.one;
        newChild.transform.localPosition = Vector3.zero;
        newChild.transform.localRotation = Quaternion.identity;

        FIsoTileSliceInfo tsInfo = FUtil.GetOrCreateComponent<FIsoTileSliceInfo>(newChild);
        // The slice keeps the full name, because EnsureSlicesExist and DoFixup match on it.
        tsInfo.ProtoTileName = sliceName;

        return tsInfo;
    }

    public void OnBeforeSerialize() {
    }

    public void OnAfterDeserialize() {
    }
    #endregion

    public void Awake() {
        SpriteRenderer r = gameObject.GetComponent<SpriteRenderer>();
        // Floor-layer tiles get the painting layer's Order alone as their sort order, with no
        // position-based part.
        if (r != null && r.sortingLayerName == "Floor") {
            FProtoTile ptile = GetProtoTile();
            if (ptile != null) {
                r.sortingOrder = ptile.PaintingLayer.Order;
            }
        }
    }

    public FProtoTile GetProtoTile() {
        return FProtoTileManager.GetProtoTile(ProtoTileName);
    }
}
