/*
 * Drives one tile sprite's lighting from the LightingState of rooms. SetupRoomHandlers picks a
 * reference tile, registers RoomLightingChangeHandler with its room, its intermediate rooms and
 * any rooms seen through valid masks, then applies lighting once. Each later room change reruns
 * the handler, which shows the sprite with a mask blending two room colours, draws it solid in the
 * reference colour, or hides it. Setup waits until the tile has a room, so it may need calling
 * again after construction; once past that check it never runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Intended to be an immediate child of the tile gameobject.
/// Often handles lighting masking.
/// </summary>
public class FTileVisual {
    public FTile ParentTile { get; protected set; }
    public FProtoTile ProtoTile { get; protected set; }
    public GameObject GO { get; protected set; }
    public SpriteRenderer Renderer { get; protected set; }

    /// <summary>
    /// Set as soon as setup passes its null checks, so setup does not retry even when no lighting
    /// data is found afterwards.
    /// </summary>
    protected bool mSetupComplete = false;
    /// <summary>
    /// Tile whose lighting state and colour drive this visual; the handler does nothing while it is
    /// null.
    /// </summary>
    protected FTile mReferenceTile = null;
    protected FProtoTileLightingData mLightingData = null;
    /// <summary>
    /// When true, masks are never evaluated and only solid or hidden lighting is used.
    /// </summary>
    protected bool mSkipSampling = false;

    public FTileVisual(FTile tile, FProtoTile proto, GameObject go) {
        ParentTile = tile;
        ProtoTile = proto;
        GO = go;

        if (GO != null) {
            Renderer = GO.GetComponent<SpriteRenderer>();
        }

        // Has no effect when the tile has no room yet, leaving setup for a later call.
        SetupRoomHandlers();
    }

    public void SetupRoomHandlers() {
        if (mSetupComplete) return;
        if ((ParentTile == null) || (ParentTile.Room == null) || (ProtoTile == null)) return;
        mSetupComplete = true;

        FPoint2 pos = ParentTile.Position;

        // Tiles without a lighting name follow their own tile's rooms only and skip mask sampling.
        if (String.IsNullOrEmpty(ProtoTile.Lighting)) {
            mReferenceTile = ParentTile;
            mSkipSampling = true;
            mLightingData = null;

            ParentTile.Room.AddLightingChangeHandler(RoomLightingChangeHandler);

            if (ParentTile.IsIntermediateTile) {
                foreach (FRoom intermediateRoom in ParentTile.IntermediateTileRooms) {
                    intermediateRoom.AddLightingChangeHandler(RoomLightingChangeHandler);
                }
            }

            RoomLightingChangeHandler(ParentTile.Room);
            return;
        }

        // A name with no lighting data leaves the visual with no handlers, so room changes never
        // update it.
        mLightingData = FProtoTileManager.GetLightingData(ProtoTile.Lighting);
        if (mLightingData == null) return; // No lighting data if lighting is "false" in protowalls.xml

        // Special Case: World boundary tiles on edge of map, use parent tiles for lighting
        if (mLightingData.Name == "3WayUpRightSide" && ParentTile.Room == null) {
            return;
        }

        // Determine the reference tile.
        FPoint2 refPos = pos + mLightingData.ReferenceOffset;
        // A zero offset, or an offset pointing off the map, makes the tile its own reference.
        if (mLightingData.ReferenceOffset == FPoint2.zero) {
            mReferenceTile = ParentTile;
        }
        else {
            mReferenceTile = ParentTile.Room.World.GetTile(refPos);
            if (mReferenceTile == null) {
                mReferenceTile = ParentTile;
            }
        }

        mReferenceTile.Room.AddLightingChangeHandler(RoomLightingChangeHandler);
        if (mReferenceTile.IsIntermediateTile) {
            foreach (FRoom intermediateRoom in mReferenceTile.IntermediateTileRooms) {
                intermediateRoom.AddLightingChangeHandler(RoomLightingChangeHandler);
            }
        }

        bool hasValidMask = false;
        HashSet<FRoom> observedRooms = new HashSet<FRoom>();
        // A mask is valid here when every sample tile exists with a sprite and either lies in a
        // different room from the reference tile or is an intermediate tile while the reference is
        // not; any other sample in the reference's room rules the mask out. Rooms seen by valid
        // masks also get the handler, so lighting changes next to the tile refresh it.
        foreach (FProtoTileLightingData.Mask mask in mLightingData.Masks) {
            observedRooms.Clear();
            bool valid = true;

            foreach (FPoint2 sample in mask.Samples) {
                FPoint2 samplePos = pos + sample;
                FTile tile = ParentTile.Room.World.GetTile(samplePos);
                if ((tile == null) || (tile.ProtoTile == null) || (tile.ProtoTile.Sprite == null)) {
                    valid = false;
                    break;
                }

                if (tile.Room != mReferenceTile.Room) {
                    observedRooms.Add(tile.Room);
                    continue;
                }

                if (tile.IsIntermediateTile && !(mReferenceTile.IsIntermediateTile)) {
                    foreach (FRoom intermediateRoom in tile.IntermediateTileRooms) {
                        observedRooms.Add(intermediateRoom);
                    }
                    continue;
                }

                valid = false;
                break;
            }

            if (valid) {
                hasValidMask = true;
                foreach (FRoom room in observedRooms) {
                    room.AddLightingChangeHandler(RoomLightingChangeHandler);
                }
            }
        }

        // With no valid mask the tile only ever uses solid or hidden lighting.
        if (!hasValidMask) {
            mSkipSampling = true;
        }

        RoomLightingChangeHandler(mReferenceTile.Room);
    }

    /// <summary>
    /// Recomputes lighting from scratch on each call; the room argument is not used. The first mask
    /// in declared order whose samples all qualify wins; if none does, a reference state of None
    /// hides the sprite and any other state draws it solid in the reference colour.
    /// </summary>
    public void RoomLightingChangeHandler(FRoom room) {
        if ((ParentTile == null) || (mReferenceTile == null) || (mReferenceTile.Room == null)) return;

        Color referenceColor;
        FRoom.LightingState referenceState = mReferenceTile.LightingState(out referenceColor);

        if (mLightingData != null && !mSkipSampling) {
            FProtoTileLightingData.Mask bestMask = null;
            Color bestReferenceColor = Color.white;

            foreach (FProtoTileLightingData.Mask mask in mLightingData.Masks) {
                FRoom.LightingState sampleState = referenceState;
                Color sampleColor = Color.white;
                // valid ends up true when a sample disqualifies this mask, and false when every
                // sample qualifies.
                bool valid = false;
                bool picked = false;

                foreach (FPoint2 sample in mask.Samples) {
                    FPoint2 samplePos = ParentTile.Position + sample;
                    FTile tile = mReferenceTile.Room.World.GetTile(samplePos);
                    if ((tile == null) || (tile.ProtoTile == null) || (tile.ProtoTile.Sprite == null)) {
                        valid = true;
                        break;
                    }

                    Color currentColor;
                    FRoom.LightingState currentState = tile.LightingState(out currentColor);
                    int delta = 0;
                    if (mLightingData.Invert) {
                        delta = ((int)referenceState) - ((int)currentState);
                    }
                    else {
                        delta = ((int)currentState) - ((int)referenceState);
                    }

                    // A sample disqualifies the mask when its state is None or not strictly below
                    // the reference state (strictly above with Invert). Example without Invert:
                    // reference state value 3 and samples with values 2 and 1, neither None, give
                    // deltas -1 and -2, so the mask qualifies.
                    if ((currentState == FRoom.LightingState.None) || (delta >= 0)) {
                        valid = true;
                        break;
                    }

                    // Among qualifying samples, the colour of the one with the lowest state value
                    // becomes the mask's second colour.
                    if (!picked || (currentState < sampleState)) {
                        picked = true;
                        sampleState = currentState;
                        sampleColor = currentColor;
                    }
                }

                // A mask with no samples qualifies at once, with white as its second colour.
                if (!valid) {
                    bestMask = mask;
                    bestReferenceColor = sampleColor;
                    break;
                }
            }

            if (bestMask != null) {
                SetLightingMask(bestMask, referenceColor, bestReferenceColor);
                return;
            }
        }

        if (referenceState == FRoom.LightingState.None) {
            SetHidden();
        }
        else {
            SetLightingSolid(referenceColor);
        }
    }

    public void SetHidden() {
        if (Renderer == null) return;
        Renderer.enabled = false;
    }

    /// <summary>
    /// Shows the sprite with the mask texture and both colours set as per-renderer properties; a
    /// missing renderer or sprite leaves everything unchanged.
    /// </summary>
    public void SetLightingMask(FProtoTileLightingData.Mask mask, Color referenceColor, Color sampleColor) {
        if ((Renderer == null) || (Renderer.sprite == null)) return;

        Renderer.enabled = true;
        // Loading the renderer's own block first keeps its other properties and replaces what the
        // shared block held for the previous renderer.
        Renderer.GetPropertyBlock(sTempPropertyBlock);

        sTempPropertyBlock.SetTexture("_MaskTex", mask.Sprite.texture);
        sTempPropertyBlock.SetColor("_Color", referenceColor);
        sTempPropertyBlock.SetColor("_Color2", sampleColor);

        Renderer.SetPropertyBlock(sTempPropertyBlock);
    }

    public void SetLightingSolid(Color referenceColor) {
        if ((Renderer == null) || (Renderer.sprite == null)) return;

        Renderer.enabled = true;
        Renderer.GetPropertyBlock(sTempPropertyBlock);

        // A plain white mask with both colour slots set to one colour, through the same shader
        // properties as the masked case.
        sTempPropertyBlock.SetTexture("_MaskTex", Texture2D.whiteTexture);
        sTempPropertyBlock.SetColor("_Color", referenceColor);
        sTempPropertyBlock.SetColor("_Color2", referenceColor);

        Renderer.SetPropertyBlock(sTempPropertyBlock);
    }

    /// <summary>
    /// One block shared by every instance so no call allocates; each use refills it from the
    /// renderer before writing.
    /// </summary>
    protected static MaterialPropertyBlock sTempPropertyBlock = new MaterialPropertyBlock();
}
