/*
 * Shows a timed speech or hint bubble anchored above a unit in the world, with an optional speaker
 * portrait. A caller fills it through one of the SetDataAndLayout overloads, which pick the text,
 * record the camera, source and anchor units and size the label. While the panel is on stage,
 * HandleUpdate re-runs Layout each frame so the bubble follows the anchor's screen position. It
 * closes the bubble once the display time runs out or the source unit is gone, and Layout
 * reparents the panel to the page, a co-op camera clip or the HUD, depending on which camera sees
 * the unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPanelInteractable : FNode
{
    //--------------------------------
    // Panel
    //--------------------------------
    protected FNode mFakeUnitNode;
    protected FNode mDialogNode;
    protected FLabel mTextLabel;
    protected FSprite mIcon;

    //--------------------------------
    protected const float cSecondsAutoClose = 2.75f;
    /// <summary>
    /// Seconds since the bubble was shown or last refilled; Reset and HandleAddedToStage zero it,
    /// and SwapLayout preserves it.
    /// </summary>
    protected float mTimeDisplayed;

    protected float mIconOffsetX;

    //--------------
    // Source
    //--------------
    protected FUnit mSourceUnit;
    /// <summary>
    /// The anchor is the unit the bubble is drawn over: the source unit for localized-string
    /// bubbles and the interactable for interaction bubbles. The camera unit selects which screen
    /// camera places the bubble.
    /// </summary>
    protected FUnit mAnchorUnit;
    protected FUnit mCameraUnit;
    public FUnit SourceUnit
    {
        get { return mSourceUnit; }
    }
    public FUnit CameraUnit
    {
        get { return mCameraUnit; }
    }

    //--------------------------------
    protected Vector2 mSize = Vector2.zero;
    protected Vector2 mTextSize = Vector2.zero;
    protected Vector2 mIconSize = new Vector2( 192f, 192f );

    /// <summary>
    /// Estimated unit size in world units, used to build the box the dialog docks against; the
    /// height is replaced by the prototype's quip height when one is available.
    /// </summary>
    protected const float cEstimatedUnitWidth = 0.45f;
    protected const float cEstimatedUnitHeight = 0.9f;

    protected float mBorderMargin_Top = 8f;
    protected float mBorderMargin_Bottom = 24f;

    protected float mPadding = 8f;
    protected float mIconMargin = 32f;

    protected float cDialogOffsetY = 1f;
    protected float cDistanceAutoClose = 2f;

    protected Vector3 mPositionWhenInteracted = Vector2.zero;

    protected OuterDock mTextLabelDock = OuterDock.Room_Above;
    protected OuterDock mIconDock = OuterDock.Below_Left;

    static protected Color cDefaultColor = Color.white;

    /// <summary>
    /// Custom display time; zero or below means the cSecondsAutoClose default of 2.75 seconds
    /// applies.
    /// </summary>
    protected float mDisplaySeconds = -1f;

    //--------------------------------
    public FPanelInteractable()
        : base( "PanelInteractable" )
    {
        //--------------------------------
        mDialogNode = new FNode( Name + ".Dialog" );
        mDialogNode.SetParent( this );

        // Stands in for the unit on screen: Layout sizes it and centres it over the anchor so the
        // dialog can dock outside it.
        mFakeUnitNode = new FNode( Name + ".FakeUnitNode" );
        mFakeUnitNode.SetParent( this );

        // The icon is attached to the dialog only when a speaker portrait is requested and one
        // exists.
        mIcon = new FSprite();

        mTextLabel = new FLabel( "DefaultStyle", "", 48f, false );
        mTextLabel.Color = cDefaultColor;
        mTextLabel.Wrap = true;
        mTextLabel.Justify( FNode.Sides.Center, FNode.Sides.Middle );
        mTextLabel.SetParent( mDialogNode );
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        if ( mSourceUnit != null )
        {
            // Records where the source unit stood when the bubble appeared; Reset does the same
            // for the previous source before clearing it.
            mPositionWhenInteracted = mSourceUnit.SimPosition;
        }

        mTimeDisplayed = 0f;

        Futile.Instance.AddSignalUpdate( HandleUpdate );
    }

    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate( HandleUpdate );

        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        //--------------------------------
        mTimeDisplayed += Time.deltaTime;

        // With mDisplaySeconds set to 4 the bubble closes after 4 seconds; with -1 it closes after
        // 2.75.
        float seconds = cSecondsAutoClose;
        if ( mDisplaySeconds > 0f )
        {
            seconds = mDisplaySeconds;
        }

        if ( mTimeDisplayed >= seconds )
        {
            Close();
            return;
        }

        // A bubble with no source unit closes instead of laying out; otherwise it is laid out
        // again at its current size, so it follows the anchor as the unit or the camera moves.
        if ( mSourceUnit == null )
        {
            Close();
            return;
        }

        //--------------------------------
        Layout( mSize );

        //--------------------------------
        base.HandleUpdate();
    }

    /// <summary>
    /// Fills the bubble from a localization key. It returns false if either unit is missing, the
    /// key is null or the key localizes to empty text. Otherwise it resets state, anchors to the
    /// source unit, applies the requested dock, duration and named colour, and lays out at the
    /// measured text size.
    /// </summary>
    public bool SetDataAndLayout( FUnit cameraUnit, FUnit sourceUnit, string stringEntryName, FNode.OuterDock docking, bool showIcon, float Duration, string color )
    {
        if ( cameraUnit == null || sourceUnit == null )
        {
            return false;
        }

        // The label is owned by player one unless the source belongs to the second human player.
        int displayPlayerID = 1;
        if ( sourceUnit.PlayerID == FWorld.cPlayerIDHumanB )
        {
            displayPlayerID = FWorld.cPlayerIDHumanB;
        }

        mTextLabel.SetOwnerPlayerID( displayPlayerID );

        //--------------------------------
        if ( stringEntryName == null )
        {
            return false;
        }

        string text = FLoc.GetString( stringEntryName );

        if ( string.IsNullOrEmpty( text ) )
        {
            return false;
        }
        //--------------------------------
        mDisplaySeconds = Duration;

        // Reset clears the units, the timer and the dock, so the units and the dock must be
        // assigned after it, as the next lines do.
        Reset();

        mCameraUnit = cameraUnit;
        mSourceUnit = sourceUnit;
        mAnchorUnit = mSourceUnit;

        // The portrait comes from the conversation speaker registered under the source unit's
        // prototype name; without a speaker, or with showIcon false, the icon is detached.
        FConversationSpeaker speaker = FApp.ConversationManager.GetSpeaker( sourceUnit.ProtoUnitName );

        if ( showIcon == true && speaker != null )
        {
            mIcon.SetSprite( speaker.Icon );
            mIcon.SetParent( mDialogNode );
        }
        else
        {
            mIcon.Unparent();
        }

        mTextLabelDock = docking;

        UpdateSize( text );

        Layout( mTextSize );

        //--------------------------------
        Color useColor = cDefaultColor;

        // An empty or null colour name gives the white default; a previous bubble's colour is
        // overwritten either way.
        if ( !String.IsNullOrEmpty( color ) )
        {
            useColor = FColorNames.Get( color );
        }
        mTextLabel.Color = useColor;

        return true;
    }

    /// <summary>
    /// Fills the bubble for an interaction with another unit. The text is chosen in this order: the
    /// first line of the interactable's conversation, then its quip, then the given text, then a
    /// localized "Hint." entry for its prototype name. It returns false when there is neither text
    /// nor any conversation line.
    /// </summary>
    public bool SetDataAndLayout( FUnit cameraUnit, FUnit sourceUnit, FUnit interactableUnit, string text )
    {
        //--------------------------------
        if ( cameraUnit == null || sourceUnit == null || interactableUnit == null )
        {
            return false;
        }

        int displayPlayerID = 1;
        if ( sourceUnit.PlayerID == FWorld.cPlayerIDHumanB )
        {
            displayPlayerID = FWorld.cPlayerIDHumanB;
        }

        mTextLabel.SetOwnerPlayerID( displayPlayerID );

        //--------------------------------
        if ( string.IsNullOrEmpty( text ) )
        {
            text = FLoc.GetString( "Hint." + interactableUnit.ProtoUnit.Name, true );
        }

        List<FConversationLine> lines = new List<FConversationLine>();
        string                  quip  = "";

        // A named conversation takes precedence over a quip; when neither yields anything, lines
        // are looked up by the interactable's prototype name.
        if ( !string.IsNullOrEmpty( interactableUnit.Conversation ) )
        {
            FApp.ConversationManager.GetLines( interactableUnit.Conversation, lines );
        }
        else if ( !string.IsNullOrEmpty( interactableUnit.Quip ) )
        {
            quip = FLoc.GetString( interactableUnit.Quip );
        }

        if ( lines.Count <= 0 && string.IsNullOrEmpty( quip ) )
        {
            FApp.ConversationManager.GetLines( interactableUnit.ProtoUnitName, lines );
        }

        if ( string.IsNullOrEmpty( text ) && lines.Count <= 0 )
        {
            return false;
        }

        //--------------------------------
        Reset();

        mCameraUnit = cameraUnit;
        mSourceUnit = sourceUnit;
        mAnchorUnit = interactableUnit;

        if ( lines.Count > 0 )
        {
            // Using the first conversation line applies its effects in a context built from the
            // source and the interactable, and then its localized string replaces the text.
            FContext context = sourceUnit.World.CreateContext( sourceUnit, interactableUnit, sourceUnit );

            lines[ 0 ].ApplyEffects( context );

            text = FLoc.GetString( lines[ 0 ].StringID );
        }
        else if ( !string.IsNullOrEmpty( quip ) )
        {
            text = quip;
        }

        UpdateSize( text );

        Layout( mTextSize );

        return true;
    }


    /// <summary>
    /// The width is a share of the screen width, half or 0.3 when co-op cameras are active, so a
    /// 1920-wide screen gives 960 or 576. The height starts at 64 and grows to the wrapped text
    /// height once the label's clip width is set.
    /// </summary>
    protected void UpdateSize( string text )
    {
        //--------------------------------

        float height = 64f;

        float maxWidthPercent = 0.5f;

        if ( FApp.World != null && FApp.World.CoopCamerasActive )
        {
            maxWidthPercent = 0.3f;
        }

        mTextSize = new Vector2( Futile.Screen.Size.x * maxWidthPercent, height );

        //--------------------------------
        mTextLabel.Text = text;
        mTextLabel.ClipWidth = mTextSize.x;

        mTextSize.y = Math.Max( height, mTextLabel.TextHeight );
    }

    /// <summary>
    /// Picks the text justification, the icon dock and the icon's sideways offset from the label
    /// centre, all from the current dialog dock.
    /// </summary>
    protected void SetupLayout()
    {
        if ( mTextLabelDock == FNode.OuterDock.Right_Above ||
            mTextLabelDock == FNode.OuterDock.Right_Center ||
            mTextLabelDock == FNode.OuterDock.Right_Below ||
            mTextLabelDock == FNode.OuterDock.Above_Right ||
            mTextLabelDock == FNode.OuterDock.Below_Right ||
            mTextLabelDock == FNode.OuterDock.Below_Center ||
            mTextLabelDock == FNode.OuterDock.Below_Left )
        {
            mTextLabel.JustificationX = FNode.Sides.Right;
            mIconDock = FNode.OuterDock.Center_Above;
            // With a 960-wide text size and the 192-wide icon, the offset is (960 + 192) / 2 + 32
            // = 608; the second group of docks uses -608, and any other dock bases the offset on
            // the actual text width instead.
            mIconOffsetX = ( ( mSize.x + mIconSize.x ) * 0.5f ) + mIconMargin;
        }
        else if ( mTextLabelDock == FNode.OuterDock.Left_Above ||
                  mTextLabelDock == FNode.OuterDock.Left_Center ||
                  mTextLabelDock == FNode.OuterDock.Left_Below ||
                  mTextLabelDock == FNode.OuterDock.Center_Below ||
                  mTextLabelDock == FNode.OuterDock.Above_Center ||
                  mTextLabelDock == FNode.OuterDock.Above_Left ||
                  mTextLabelDock == FNode.OuterDock.Center_Above )
        {
            mTextLabel.JustificationX = FNode.Sides.Left;
            mIconDock = FNode.OuterDock.Below_Left;
            mIconOffsetX = ( ( mSize.x + mIconSize.x ) * -0.5f ) - mIconMargin;
        }
        else
        {
            mTextLabel.JustificationX = FNode.Sides.Center;
            mIconDock = FNode.OuterDock.Below_Left;
            mIconOffsetX = ( ( mTextLabel.TextWidth + mIconSize.x ) * -0.5f ) - mIconMargin;
        }
    }

    /// <summary>
    /// Places the bubble for the given text size; it returns without change while the camera,
    /// source or anchor unit, or the camera unit's world, is missing.
    /// </summary>
    public void Layout( Vector2 size )
    {
        //--------------------------------
        if ( mCameraUnit == null ||
             mCameraUnit.World == null ||
             mSourceUnit == null ||
             mAnchorUnit == null )
        {
            return;
        }

        mSize = size;

        SetupLayout();

        //--------------------------------
        Vector3 simPos = FWorld.SimToVis( mAnchorUnit.SimPosition );

        //--------------------------------
        FUnit controlUnit = mCameraUnit.World.SoloUnit; // For now this is only valid for Solo mode

        // The controlling unit of the camera unit's player selects the camera, falling back to the
        // world's solo unit.
        if ( mCameraUnit.Player != null && mCameraUnit.Player.ControlUnit != null )
        {
            controlUnit = mCameraUnit.Player.ControlUnit;
        }

        Camera cameraForUnit = mCameraUnit.World.GetCameraForControlUnit( controlUnit );

        //--------------------------------
        FNode parent;
        // In cinematics the bubble sits directly on the page; otherwise it goes under the clip
        // node of whichever co-op camera renders the control unit, or under the HUD when neither
        // camera matches.
        if (FApp.CinematicManager.InCinematicMode)
        {
            parent = FApp.PageWorld;
        }
       else if (mCameraUnit.World.CoopCameras.Count >= 1 && cameraForUnit == mCameraUnit.World.CoopCameras[0].Camera)
        {
            parent = FApp.PageWorld.CoopPlayer1CameraClip;
        }
        else if (mCameraUnit.World.CoopCameras.Count >= 2 && cameraForUnit == mCameraUnit.World.CoopCameras[1].Camera)
        {
            parent = FApp.PageWorld.CoopPlayer2CameraClip;
        }
        else
        {
            parent = FApp.PageWorld.HUDContainer;
        }

        // Reparenting only when the target changes keeps the per-frame Layout from detaching and
        // reattaching the panel on every update.
        if (ReferenceEquals(parent, Parent) == false)
        {
            Unparent();

            SetParent(parent);
        }

        //--------------------------------
        float unitHeight = cEstimatedUnitHeight;

        if ( mSourceUnit?.ProtoUnit != null )
        {
            unitHeight = mSourceUnit.ProtoUnit.QuipHeight;
        }

        Vector2 dialogCenter = GlobalToLocal( mCameraUnit.World.GetScreenPosition( cameraForUnit, new Vector3( simPos.x, simPos.y, 0f ) ) );
        // The fake unit size is the screen-space extent of a box of estimated unit width and quip
        // height, found as the difference between projecting that box corner and projecting the
        // origin.
        Vector2 fakeUnitSize = mCameraUnit.World.GetScreenPosition( new Vector3( cEstimatedUnitWidth, unitHeight, 0f ) ) - FApp.World.GetScreenPosition( new Vector3( 0f, 0f, 0f ) );

        // The fake node is centred on the anchor's screen position and raised by 40% of its
        // height, so a 100-unit-tall box is lifted 40 units; the dialog then docks outside it and
        // the label fills the dialog.
        mFakeUnitNode.DockInside( this, InnerDock.Middle, fakeUnitSize, dialogCenter.x, dialogCenter.y + ( fakeUnitSize.y * 0.4f ));
        mDialogNode.DockOutside( mFakeUnitNode, mTextLabelDock, size );
        mTextLabel.DockInside( mDialogNode, InnerDock.Middle, size );

        // The icon sits level with the label and is shifted sideways by the offset SetupLayout
        // computed.
        mIcon.DockInside( mTextLabel, InnerDock.Middle, mIconSize, mIconOffsetX, 0f );
    }

    //----------------------------------------------------------------
    protected virtual void HandleWholeScreenCollider( FUICollider collider, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButtonClose" );

        Close();
    }

	//----------------------------------------------------------------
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

    /// <summary>
    /// Clears the per-bubble state so that a refill starts from the default dock with a zero timer;
    /// the units stay null until the caller assigns them.
    /// </summary>
    protected void Reset()
    {

        if ( mSourceUnit != null )
        {
            mPositionWhenInteracted = mSourceUnit.SimPosition;
        }

        mTextLabelDock = OuterDock.Room_Above;

        mSourceUnit = null;
        mAnchorUnit = null;
        mCameraUnit = null;

        mTimeDisplayed = 0f;
    }

    public void Close()
    {
        // Closing only detaches the panel from its parent.
        Unparent();
    }

    public void SwapLayout( FUnit cameraUnit, FUnit sourceUnit, FUnit interactableUnit )
    {
        // SetDataAndLayout resets the timer, so the elapsed time is saved and restored to keep the
        // retargeted bubble's original auto-close deadline; the current label text is passed back
        // in as the text.
        float timeDisplayed = mTimeDisplayed;

        SetDataAndLayout( cameraUnit, sourceUnit, interactableUnit, mTextLabel.Text );

        mTimeDisplayed = timeDisplayed;
    }
}
