/*
 * Shows a full-size dungeon map panel: a dialog frame holding a title, a map view drawn by its own
 * cloned camera, a rotating gameplay tip, a gamepad scroll hint and icons for the world's map
 * markers. Layout sizes the dialog from the page's panel size. When the world blocks the map,
 * Layout swaps the map view for a "void" message. While on stage the panel gets per-frame updates
 * that cycle the tip and create, show, hide and place the marker icons. The first Redraw after
 * each addition to stage recentres the map camera on player one's camera, and Escape, pause and
 * map-cancel input close the carousel while page input moves to a neighbouring panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class FPanelDungeonMap : FUIButtonSelectionNode
{
    //----------------------------------------------------------------

	//----------------------------------------------------------------
    protected Vector2 mSize = Vector2.zero;
    public Vector2 Size
    {
        get { return mSize; }
    }

    //----------------------------------------------------------------
    public FPageWorld.PanelOrder PanelOrder { get; protected set; } = FPageWorld.PanelOrder.DungeonMap;

    //----------------------------------------------------------------
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FLabel mTitle;
    protected FLabel mVoidLabel;
    protected FLabel mHintLabel;
    protected FLabel mTipLabel;
    protected FNodeDungeonView mMap;

    static protected Vector2 sCoOpSizeRatio = new Vector2( 0.5f, 1f );

    /// <summary>
    /// The tip label changes at most once per this interval; GameTipChangeTime starts at
    /// DateTime.MinValue, so the first update picks a tip at once.
    /// </summary>
    protected TimeSpan GameTipMinTimeSpan  = new TimeSpan( 0, 0, 10 );
    protected DateTime GameTipChangeTime   = DateTime.MinValue;

    /// <summary>
    /// Holds one sprite for each marker drawn on the map; UpdateMarkers adds entries for new world
    /// markers and cleans up and removes sprites whose marker is no longer in the world's list.
    /// </summary>
    private Dictionary<FDungeonMapMarker, FSprite> mMarkerIcons = new Dictionary<FDungeonMapMarker, FSprite>();

    //----------------------------------------------------------------
    public FPanelDungeonMap( string name ) : base( name )
    {
        //----------------
        mDialog = new FNode( name + ".Dialog" );
        mDialog.SetParent( this );

		//----------------
        mDialogBackground = new FSlicedSprite( "DialogTabBody.png" );
        mDialogBackground.SetParent( mDialog );
        mDialogBackground.ExpandToFill( mDialog );

		//----------------
        mMap = new FNodeDungeonView( name + ".DungeonView" );
        mMap.SetParent( mDialogBackground );
        // The map view renders through its own camera cloned from a prefab; MapCamera reads it
        // back, and Redraw moves it to follow the player.
        Camera mapCamera = FUtil.ClonePrefab( "Prefabs/System/DungeonMapCamera" ).GetComponent<Camera>();
        mMap.Camera = mapCamera;
        // These are the same margins Layout reapplies when it reattaches the map view.
        mMap.ExpandToFillWithMargins( mDialogBackground, 100f, 100f + 14f, 14f, 14f );

        //----------------
        string mapName = FLoc.GetString( "PanelDungeonMap.Title" );
        // Without a world the localized generic title is kept; a world prototype with no visible
        // name shows its internal name behind a DEBUG prefix instead.
        if ( FApp.World != null && FApp.World.ProtoWorld != null )
        {
            string visibleName = FApp.World.ProtoWorld.VisibleName;
            if ( !string.IsNullOrEmpty( visibleName ) )
            {
                mapName = visibleName;
            }
            else
            {
                mapName = "DEBUG: " + FApp.World.ProtoWorld.Name;
            }
        }

        mTitle = new FLabel( "DefaultStyle", mapName, 48f );
        mTitle.SetParent( mDialog );

		//----------------
        mHintLabel = new FLabel( Name + ".ScrollHint", "DefaultStyle", FLoc.GetString( "PanelDungeonMap.ScrollHint" ), 36f );
        mHintLabel.JustificationX = FNode.Sides.Right;
        mHintLabel.SetParent( mDialog );

		//----------------
        mTipLabel = new FLabel( "DefaultStyle", "", 36f );
        mTipLabel.Color = FColorNames.Get( "UI.Detail" );
        mTipLabel.Justify(FNode.Sides.Center, FNode.Sides.Middle);
        mTipLabel.Wrap = true;
        mTipLabel.SetParent( mDialog );

        //----------------
        mVoidLabel = new FLabel("DefaultStyle", FLoc.GetString("PanelDungeonMap.VoidMap"), 48f);
	}

    /// <summary>
    /// Positions the dialog and its labels for the current panel size and chooses between the map
    /// view and the void message; each branch reparents or unparents the node it needs, so Layout
    /// can run again after the state changes.
    /// </summary>
    public void Layout()
    {
        mSize = FPageWorld.PanelSize;

        mDialog.DockInside( this, FNode.InnerDock.Center, mSize, 0f, FPageWorld.cPanelMargin );

        int margin = 24;
        Vector2 titleSize = new Vector2( 400f, 56f );
        Vector2 hintSize = new Vector2( 600f, 56f );

        mTitle.DockInside( mDialog, FNode.InnerDock.Top, titleSize, 0f, -margin );
        mHintLabel.DockInside( mDialog, FNode.InnerDock.Bottom, hintSize, -16f, -margin );
        mTipLabel.DockCustom(mDialog, FNode.HorizSide.Left, 0f, mDialog, FNode.HorizSide.Right, 0f, mDialog, FNode.VertSide.Top, 114f, mDialog, FNode.VertSide.Top, 14f);

        // When the world prototype blocks the map, the void message is centred on top of the
        // dialog and the map view is detached, taking its marker icons with it; otherwise the
        // message is removed and the map is reattached with its constructor margins.
        if (FApp.World?.ProtoWorld != null && FApp.World.ProtoWorld.BlockMap)
        {
            Vector2 size = new Vector2(400f, 56f);
            mVoidLabel.SetParent(mDialog);
            mVoidLabel.DockInside(mDialog, FNode.InnerDock.Middle, size, Vector2.zero);
            mVoidLabel.MoveToTop();

            mMap.Unparent();
        }
        else
        {
            mVoidLabel.Unparent();

            mMap.SetParent( mDialogBackground );
            mMap.ExpandToFillWithMargins( mDialogBackground, 100f, 114f, 14f, 14f );
        }
    }

    /// <summary>
    /// The scroll hint is attached only in gamepad mode; HandleAddedToStage calls this once with
    /// the current mode so the hint is correct when the panel opens, and afterwards it runs on each
    /// input mode change.
    /// </summary>
    protected void OnInputModeChanged( bool gamepad )
    {
        if ( gamepad )
        {
            mHintLabel.SetParent( mDialog );
        }
        else
        {
            mHintLabel.Unparent();
        }
    }

	//----------------------------------------------------------------
    public override void HandleAddedToStage()
    {
        // Hides the page's carousel and HUD elements while the map is open and moves the panel
        // above its siblings; the update and input-mode subscriptions made here are undone in
        // HandleRemovedFromStage.
        if ( FApp.PageWorld != null )
        {
            FApp.PageWorld.ShowCarousel( false );
        }

        MoveToTop();
        base.HandleAddedToStage();

        Futile.Instance.AddSignalUpdate(HandleUpdate);

        FInputManager.AddOnInputModeChanged( OnInputModeChanged );
        OnInputModeChanged( FInputManager.GamepadMode );

        // Arms the one-time camera recentring in Redraw for this stay on stage.
        HackFirstRedrawSinceAddedToStage = true;

        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.HideHudElements(false);
        }
    }

    /// <summary>
    /// True until the first Redraw after the panel is added to stage; Redraw clears it after
    /// recentring the map camera.
    /// </summary>
    protected bool HackFirstRedrawSinceAddedToStage = true;

    public override void HandleRemovedFromStage()
    {
        // Unsubscribes what HandleAddedToStage subscribed and shows the HUD elements it hid.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        FInputManager.RemoveOnInputModeChanged( OnInputModeChanged );

        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.ShowHudElements();
        }

        base.HandleRemovedFromStage();
    }

	//----------------------------------------------------------------
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // If GetRandomTip yields null, the change time is not advanced and the next update tries
        // again; otherwise the new tip stays for at least ten seconds.
        if ( DateTime.UtcNow > GameTipChangeTime )
        {
            FTip tip = FTipManager.GetRandomTip();
            if ( tip != null )
            {
                mTipLabel.Text      = tip.Details;
                GameTipChangeTime = DateTime.UtcNow + GameTipMinTimeSpan;
            }
        }

        // Markers are refreshed every frame so that icons follow moving units and keep up with
        // markers added to or removed from the world.
        UpdateMarkers();
    }

	//----------------------------------------------------------------
    public void Close()
    {
        // Closing plays the page-close sound and closes the whole carousel, not only this panel.
        FApp.SoundManager.PlaySoundSet( "UIPage.Close" );
        FApp.PageWorld.CloseCarousel();
    }

    public override void HandleKeyEvent( float deltaTime, FKeyEvent e )
    {
        if ( e == null ) {
            return;
        }

        if ( e.ConsumeMatchingKeyEvent( this, KeyCode.Escape ) ) {
            Close();
            return;
        }
    }

    public override void HandleGamepadEvent( float deltaTime, FGamepadEvent e )
    {
        if ( e == null ) {
            return;
        }

        if ( e.RewiredPlayer == null ) {
            return;
        }

        if ( FApp.World == null ) {
            return;
        }

        // Each matched event is consumed and the handler returns, so one gamepad event triggers at
        // most one action; pause and map-cancel both close before the page-world check, and
        // unmatched events fall through to the base selection handling.
        if ( e.ConsumeMatchingGamepadEvent( this, FInput.UI_Pause ) ) {
            Close();
            return;
        }

        if ( e.ConsumeMatchingGamepadEvent( this, FInput.UI_MapCancel ) ) {
            Close();
            return;
        }

        if ( FApp.PageWorld == null ) {
            return;
        }

        // Page buttons move to the neighbouring carousel panel instead of closing.
        if ( e.ConsumeMatchingGamepadEvent( this, FInput.PrevPage ) ) {
            FApp.PageWorld.PreviousPanel();
            return;
        }

        if ( e.ConsumeMatchingGamepadEvent( this, FInput.NextPage ) ) {
            FApp.PageWorld.NextPanel();
            return;
        }

        base.HandleGamepadEvent( deltaTime, e );
    }

    protected void HandleColliderTap( FUICollider collider, FTouch touch )
    {
        // A tap closes the map only on mobile platforms.
        if ( FApp.OnMobile() )
        {
            Close();
        }
    }

    //----------------------------------------------------------------
    protected void UpdateMarkers()
    {
        //----------------
        if ( FApp.World == null ) {
            return;
        }

        // Syncing runs in two passes: the first pass only collects stale markers, because removing
        // entries from mMarkerIcons while enumerating it would invalidate the enumerator, and the
        // stale set is created only when something is stale.
        var markers = FApp.World.DungeonMapMarkers;

        HashSet<FDungeonMapMarker> staleMarkers = null;
        foreach ( var entry in mMarkerIcons )
        {
            FDungeonMapMarker marker = entry.Key;
            FSprite sprite = entry.Value;

            //----------------
            if ( !markers.Contains( marker ) )
            {
                if ( staleMarkers == null )
                {
                    staleMarkers = new HashSet<FDungeonMapMarker>();
                }

                staleMarkers.Add( marker );

                // The sprite is cleaned up at once; its dictionary entry is dropped after the
                // loop.
                FNode.Cleanup( sprite );
            }
        }

        if ( staleMarkers != null )
        {
            foreach ( var marker in staleMarkers )
            {
                mMarkerIcons.Remove( marker );
            }
        }

        //----------------
        foreach ( var marker in markers )
        {
            // A marker without a sprite gets one made from its sprite name and parented to the map
            // view, so the sprite is drawn and placed in map-local space.
            FSprite icon = mMarkerIcons.Get( marker );

            //----------------
            if ( icon == null )
            {
                icon = new FSprite( marker.SpriteName );
                icon.SetParent( mMap );
                mMarkerIcons[ marker ] = icon;
            }

            //----------------
            if ( marker.Unit != null && marker.Unit.Room != null && marker.Unit.ProtoUnit != null )
            {
                // For a unit with a room and a prototype, units flagged to show in hidden rooms
                // stay visible, and other units are hidden while their room is Hidden; markers
                // without such a unit keep whatever visibility they had.
                if ( marker.Unit.ProtoUnit.ShowInHiddenRooms )
                {
                    icon.Visible = true;
                }
                else
                {
                    icon.Visible = marker.Unit.Room.State != FRoom.RoomStates.Hidden;
                }
            }
            // A blocked map hides every icon, whatever the room checks above decided.
            if (FApp.World?.ProtoWorld != null && FApp.World.ProtoWorld.BlockMap)
            {
                icon.Visible = false;
            }

            //----------------
            Vector3 simPosition;
            // Unit markers follow the unit's visual position, and other markers convert their
            // stored simulation position to visual space; the result is projected by the map
            // camera to the screen and then into the map view's local coordinates.
            if ( marker.Unit != null )
            {
                simPosition = marker.Unit.VisPosition;
            }
            else
            {
                simPosition = FWorld.SimToVis( marker.NonUnitSimPosition );
            }

            Vector3 screenPosition = MapCamera.WorldToScreenPoint( simPosition );
            Vector2 localPosition  = mMap.ScreenToLocal( screenPosition );

            //----------------
            if ( marker.Unit != null && marker.Unit.IsTag(FSimTagManager.QuestInWorldMarkerID) )
            {
                // Quest markers are held inside the map view: the horizontal bounds are inset 32
                // units on each side, so x extents from -500 to 500 give -468 to 468, and the
                // closing clamps force the position into the box even when the slope step is
                // skipped because the direction from the centre is nearly horizontal or vertical.
                Rect extents = mMap.Extents;

                float minX = extents.xMin + 32f;
                float maxX = extents.xMax - 32f;
                float minY = extents.yMin + 64f + 14f;
                float maxY = extents.yMax + 14f;

                bool clampMinX = localPosition.x < minX;
                bool clampMaxX = localPosition.x > maxX;
                bool clampMinY = localPosition.y < minY;
                bool clampMaxY = localPosition.y > maxY;

                if ( clampMinX || clampMaxX || clampMinY || clampMaxY )
                {
                    Vector2 center    = extents.center;
                    Vector2 direction = localPosition - center;

                    if ( !Mathf.Approximately( direction.x, 0f ) && !Mathf.Approximately( direction.y, 0f ) )
                    {
                        float slope = direction.y / direction.x;

                        if ( clampMinX )
                        {
                            localPosition.y = slope * minX;
                        }
                        if ( clampMaxX ) {
                            localPosition.y = slope * maxX;
                        }
                        if ( clampMaxY ) {
                            localPosition.x = maxY / slope;
                        }
                        if ( clampMinY ) {
                            localPosition.x = minY / slope;
                        }
                    }
                }

                localPosition.x = Mathf.Clamp( localPosition.x, minX, maxX );
                localPosition.y = Mathf.Clamp( localPosition.y, minY, maxY );
            }

            //----------------
            float multiplier = 1f;
            // Icons are 64 units square times the unit prototype's map size multiplier, so 1.5
            // gives 96 by 96; markers without a unit or a prototype stay at 64.
            if ( marker.Unit != null && marker.Unit.ProtoUnit != null )
            {
                multiplier = marker.Unit.ProtoUnit.DungeonMapSizeMultiplier;
            }

            icon.DockInside( mMap, FNode.InnerDock.Middle, new Vector2( 64f * multiplier, 64f * multiplier ), localPosition );
        }
    }

    public override void Redraw( bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth )
    {
        base.Redraw( shouldForceDirty, parentMatrixDirty, shouldUpdateDepth );

        // Only the first redraw after the panel is added to stage moves the camera; later redraws
        // leave it where it is.
        if ( !HackFirstRedrawSinceAddedToStage )
        {
            return;
        }

        HackFirstRedrawSinceAddedToStage = false;

        Camera mapCamera = MapCamera;
        if ( mapCamera != null && FApp.World != null )
        {
            Vector3 playerWorldPos    = FApp.World.GetCameraForPlayerID(1).transform.position;
            // The map camera is placed at player one's camera position plus the offset between its
            // own position and the world point at the centre of its viewport; the map view is then
            // sized to the world.
            Vector3 mapCameraWorldPos = mapCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0f));

            Vector3 mapOffset         = mapCamera.transform.position - mapCameraWorldPos;

            mapCamera.transform.position = playerWorldPos + mapOffset;

            mMap.SizeForWorld( FApp.World );
        }
    }

    /// <summary>
    /// Null when there is no map view.
    /// </summary>
    protected Camera MapCamera
    {
        get
        {
            if ( mMap == null ) {
                return null;
            }

            return mMap.Camera;
        }
    }

    //----------------------------------------------------------------
    public override int RequiredInputMapCategoryID
    {
        get { return  4; }
    }

    //----------------------------------------------------------------
}
