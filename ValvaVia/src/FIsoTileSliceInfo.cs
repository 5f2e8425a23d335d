/*
 * One slice of a tile: a child sprite named after a proto tile that appears in its parent's slice
 * list. DoFixup checks the slice against the parent's proto tile and copies its sprite, sorting
 * layer and sort order, offset by the slice's index. Whenever a required piece is missing, it
 * destroys its own GameObject and returns false. UpdateSliceVisibility then turns the slice on
 * when slices are shown, and directional slices only when the neighbouring cell in their test
 * direction is a floor tile.
 */
using System;
using UnityEngine;

public class FIsoTileSliceInfo : MonoBehaviour
{
    [ReadOnlyInspector]
    public string ProtoTileName;

    /// <summary>
    /// This is set only by DoFixup. Unity does not serialize it, since it is protected without
    /// SerializeField.
    /// </summary>
    protected FProtoTile.SliceData.TestDirection mTestDirection;

    // dev mode only
    public FProtoTile GetProtoTile() {
        return FProtoTileManager.GetProtoTile(ProtoTileName);
    }

    // returns true unless this slice has some kind of problem that warrants
    // it no longer being used as a slice for its parent tile
    public bool DoFixup(FProtoTile parentProto, SpriteRenderer parentSprite) {
        // Each failure path destroys this GameObject and returns false, so EnsureSlicesExist knows
        // to create a replacement.
        if (parentProto == null || parentSprite == null) {
            DestroyOurselves();
            return false;
        }

        FProtoTile sliceProto = FProtoTileManager.GetProtoTile(ProtoTileName);
        if (sliceProto != null) {
            FProtoTile.SliceData sliceData = null;
            int sliceIdx = 0;
            // The match is by exact name, and sliceIdx is reused below as the sort offset.
            for (; sliceIdx < parentProto.Slices.Count; sliceIdx++) {
                if (parentProto.Slices[sliceIdx].Tile == ProtoTileName) {
                    sliceData = parentProto.Slices[sliceIdx];
                    break;
                }
            }

            if (sliceData == null) {
                DestroyOurselves();
                return false;
            }

            mTestDirection = sliceData.Test;

            SpriteRenderer r = GetComponent<SpriteRenderer>();
            if (r == null) {
                DestroyOurselves();
                return false;
            }

            if (sliceProto.Sprite == null) {
                DestroyOurselves();
                return false;
            }

            r.sprite = sliceProto.Sprite;
            r.sortingLayerID = parentSprite.sortingLayerID;

            // Example: a parent sort order of 120 and slice index 2 give 122, so later slices draw
            // above earlier ones and all of them draw above the parent.
            r.sortingOrder = parentSprite.sortingOrder + sliceIdx;			
        }
        else {
            DestroyOurselves();
            return false;
        }

        return true;
    }

    /// <summary>
    /// When show is false the slice is always deactivated. A slice with TestDirection None is
    /// always active when shown. A directional slice needs both a parent and a floor test,
    /// otherwise it hides. It checks the neighbour of the parent's (X, Y), where Z directions move
    /// along y: for example, a parent at (4, 7) with ZMinus tests (4, 6).
    /// </summary>
    public void UpdateSliceVisibility(bool show, FIsoTileInfo parent, System.Func<int, int, bool> CheckForFloorTile) {
        if (show) {
            if (mTestDirection == FProtoTile.SliceData.TestDirection.None) {
                gameObject.SetActive(true);
            }
            else if (parent != null && CheckForFloorTile != null) {
                int x = parent.X;
                int y = parent.Y;
                bool activate = false;

                switch (mTestDirection) {
                    case FProtoTile.SliceData.TestDirection.XPlus: {
                            if (CheckForFloorTile(x + 1, y)) {
                                activate = true;
                            }
                            break;
                        }
                    case FProtoTile.SliceData.TestDirection.XMinus: {
                            if (CheckForFloorTile(x - 1, y)) {
                                activate = true;
                            }
                            break;
                        }
                    case FProtoTile.SliceData.TestDirection.ZPlus: {
                            if (CheckForFloorTile(x, y + 1)) {
                                activate = true;
                            }
                            break;
                        }
                    case FProtoTile.SliceData.TestDirection.ZMinus: {
                            if (CheckForFloorTile(x, y - 1)) {
                                activate = true;
                            }
                            break;
                        }
                }

                // A direction not handled by the switch leaves activate false, so the slice hides.
                gameObject.SetActive(activate);
            }
            else {
                gameObject.SetActive(false);
            }

        }
        else {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The whole slice GameObject is removed, immediately in the editor and deferred in play mode.
    /// </summary>
    protected void DestroyOurselves() {
        if (Application.isPlaying) {
            Destroy(gameObject);
        }
        else {
            DestroyImmediate(gameObject);
        }
    }

}
