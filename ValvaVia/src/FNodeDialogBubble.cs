/*
 * Builds a speech bubble node. Its sliced background is sized around either wrapped text or, for
 * taunts, a single image. It also adds a screen-wide tap collider, a bubble collider and, when
 * modal, a continue button. TransitionIn fades and slides the bubble into place, then runs the
 * in-action, which is the taunt wobble for taunt bubbles. Every tap on the screen, the bubble or
 * the continue button goes through HandleContinue, which starts TransitionOut once; the caller's
 * out-action runs when that fade finishes. The transition flags and mPressed are the shared state
 * that keeps input from interrupting an animation.
 */
using UnityEngine;
using System;
using System.Xml.Linq;


/// <summary>
/// Handles the creation and animation of a dialog bubble.
/// </summary>
public class FNodeDialogBubble : FNode
{
	/// <summary>
	/// Starting size of the background before ExpandToFill refits it around the text or taunt
	/// image.
	/// </summary>
	public static readonly Vector2 cBGSize = new Vector2(570, 160);
	public static readonly Vector2 cTabSize = new Vector2(220, 120);
	/// <summary>
	/// Box the label first wraps into, so the text size it then reports is the wrapped size.
	/// </summary>
	public static readonly Vector2 cTextMaxSize = new Vector2(400, 300);

	protected FUICollider mScreenCollider;
	protected FSlicedSprite mBackground;
	protected FUICollider mCollider;
	protected FSprite mSingleImage;
	protected FSprite mTab;
	protected FLabel mText;
	protected float mDuration;
	protected FGameObjectNode mButtonContinueHighlight;
	protected FUIButton mButtonContinue;
	/// <summary>
	/// Set while an in or out animation runs; HandleContinue ignores input while either flag is
	/// true.
	/// </summary>
	protected bool mTransitioningIn;
	protected bool mTransitioningOut;
	/// <summary>
	/// Set by the first accepted tap and never cleared here, so each bubble is dismissed only once.
	/// </summary>
	protected bool mPressed;

	protected event System.Action mTransitionOutAction;
	protected event System.Action mTransitionInAction;

	public FNodeDialogBubble( string name, string locString, System.Action transitionOutAction, bool modal ) : base( name )
	{
		InitBubble( locString, transitionOutAction, modal );
	}

	public FNodeDialogBubble( string name, FDialogBubbleData bubbleData, System.Action transitionOutAction, bool modal ) : base( name )
	{
		if ( !bubbleData.Taunt )
		{
			// Mobile text is used only on mobile and only when it is non-empty; otherwise the
			// regular text is shown.
			bool useMobileString = FApp.OnMobile() && !string.IsNullOrEmpty( bubbleData.MobileText );
			if ( useMobileString )
			{
				InitBubble( bubbleData.MobileText, transitionOutAction, modal, bubbleData.ShouldLocalize );
			}
			else
			{
				InitBubble( bubbleData.Text, transitionOutAction, modal, bubbleData.ShouldLocalize );
			}

			return;
		}

		// Taunts get no label; the localized string is parsed as an XML element whose name
		// attribute picks the sprite.
		InitBubble( null, transitionOutAction, modal );

		XElement element = XElement.Parse( FLoc.GetString( bubbleData.Text, false ) );
		XAttribute nameAttr = element.Attribute( "name" );
		// Without a name attribute the bubble keeps its default size and gets no taunt animation.
		if ( nameAttr == null )
			return;

		mSingleImage = new FSprite( "Taunt", nameAttr.Value );
		mSingleImage.SetParent( this );
		mSingleImage.DockInside( this, InnerDock.Center, mSingleImage.Width, mSingleImage.Height );

		// The background is refit around the image with 80 and 24 margins, so the collider that
		// InitBubble sized to the old background must be refit as well.
		mBackground.ExpandToFill( mSingleImage, 80, 24 );

		mCollider.ExpandToFill( mBackground );

		// Runs from TransitionInDone, after the fade-in has finished.
		mTransitionInAction = AnimateTaunt;
	}

	protected void InitBubble( string locString, System.Action transitionOutAction, bool modal, bool shouldLocalize = true )
	{
		Modal = modal;
		mScreenCollider = new FUICollider( this.Name + ".ScreenCollider", false );
		mScreenCollider.AddSignalPress( HandleScreenCollider );
		mScreenCollider.SetParent( this );
		// Twice the screen size and centered on the bubble, so a press anywhere on screen reaches
		// HandleContinue even when the bubble is off center.
		mScreenCollider.DockInside( this, InnerDock.Center, Futile.Screen.Size * 2 );
		mScreenCollider.PassThrough = true;

		mBackground = new FSlicedSprite( "TextBubble01.png" );
		mBackground.SetParent( this );
		mBackground.DockInside( this, InnerDock.Center, cBGSize );
		mBackground.SetShouldSortByZ( true );

		// Add the text of the dialog
		if ( locString != null )
		{
			if ( shouldLocalize )
			{
				locString = FLoc.GetString( locString, false );
			}

			mText = new FLabel( "BubbleText", "DefaultStyle", locString, 48, true, true );
			mText.ClipAndWrap( true );
			mText.SetParent( this );
			mText.Color = FColorNames.Get( "Black" );
			// First docking uses the maximum box so the label wraps and can report its measured
			// text size.
			mText.DockInside( this, InnerDock.Center, cTextMaxSize );

			// Floor for the label box; for example, text measuring 300 by 40 ends up in a 300 by
			// 56 box.
			Vector2 minSize = new Vector2( 208, 56 );
			// Grow the minimum size so it holds the whole text
			if ( !string.IsNullOrEmpty( mText.Text ) )
			{

				if ( mText.TextWidth > minSize.x )
					minSize.x = mText.TextWidth;
				if ( mText.TextHeight > minSize.y )
					minSize.y = mText.TextHeight;
			}

			mText.DockInside( this, InnerDock.Center, minSize );

			// The background is fitted to the final label box with 48 and 24 margins.
			mBackground.ExpandToFill( mText, 48, 24 );
		}

		// Created after the background has its text-based size, so ExpandToFill matches the final
		// bubble.
		mCollider = new FUICollider( "DialogBubbleCollider", false );
		mCollider.SetParent( this );
		mCollider.ExpandToFill( mBackground );
		mCollider.AddSignalRelease( HandleColliderRelease );
		mCollider.PassThrough = true;

		if ( Modal )
		{
			mButtonContinueHighlight = new FGameObjectNode( "Prefabs/UI/FXConversationNextHighlight" );
			mButtonContinueHighlight.SetParent( this );

			mButtonContinue = new FUIButton( this.Name + ".ContinueButton" );
			mButtonContinue.SetParent( this );
			mButtonContinue.SetBackground( "ConversationNextButton.png" );
			mButtonContinue.AddHandleRelease( HandleContinueButtonRelease );
			// Doubles the button's touch area beyond its 96 by 96 art.
			mButtonContinue.ColliderScale = new Vector2( 2f, 2f );

			// Highlight and button use the same dock, size and offset, so the highlight sits
			// exactly on the button.
			mButtonContinueHighlight.DockInside( mBackground, InnerDock.BottomRight, new Vector2( 96, 96 ), 48 );
			mButtonContinue.DockInside( mBackground, InnerDock.BottomRight, new Vector2( 96, 96 ), 48 );
		}

		mTransitionOutAction = transitionOutAction;
	}

	protected void AnimateTaunt()
	{
		// Three chained rotation tweens of 0.1, 0.2 and 0.1 seconds; the last two swing it by -30
		// and then 15.
		FEntityActionSequence anim = new FEntityActionSequence( 
		new FEntityActionSpawn(
			new FEntityActionTweenPropertyByFloat( 0.1f, "Rotation", 0, 15, GoEaseType.QuadOut )
		),
		new FEntityActionSpawn(
			new FEntityActionTweenPropertyByFloat( 0.2f, "Rotation", -30, GoEaseType.QuadInOut )
		),
		new FEntityActionSpawn(
			new FEntityActionTweenPropertyByFloat( 0.1f, "Rotation", 15, GoEaseType.QuadInOut )
		) );
		mSingleImage.AddAction( anim );
	}

	public Vector2 GetBubbleSize()
	{
		// Reports the background's extents, which already reflect the text or taunt sizing.
		if ( mBackground != null )
		{
			return new Vector2( mBackground.Extents.width, mBackground.Extents.height );
		}
		return Vector2.zero;
	}

	public void FlipBubble( bool flipx, bool flipy )
	{
		// Only the background flips; the tab is flipped separately in SetTabLocation.
		if ( flipx || flipy )
			mBackground.FlipSprite( flipx, flipy );
	}

	public void SetTabLocation( OuterDock type, float xOffset, float yOffset, bool flipx, bool flipy )
	{
		// The tab is created on the first call and reused, so later calls only re-dock it.
		if ( mTab == null )
		{
			mTab = new FSprite( "TextBubbleTab01.png" );
			mTab.SetParent( this );
		}

		mTab.DockOutside( this, type, cTabSize, xOffset, yOffset );

		if ( flipx || flipy )
			mTab.FlipSprite( flipx, flipy );
	}

	public void TransitionIn( float yOffset )
	{
		mTransitioningIn = true;

		FApp.SoundManager.PlaySoundSet( "UIBubbleOpen" );

		// Record the current position of the node since we don't want to record where it starts its animation
		float yPosition = y;
		// Starts offset by yOffset and tweens back to the recorded y; for example, y 200 with
		// yOffset -50 starts at 150 and ends at 200.
		y += yOffset;

		// Hide it for right now
		Alpha = 0f;

		FEntityActionSequence anim = new FEntityActionSequence( 
			new FEntityActionSpawn(
				new FEntityActionTweenPropertyToFloat( 0.2f, "Alpha", 1, GoEaseType.Linear )
				, new FEntityActionTweenPropertyToFloat( 0.2f, "y", yPosition, GoEaseType.Linear )
			),
			new FEntityActionCallMethod( TransitionInDone )
		);
		// TransitionInDone runs after both 0.2 second tweens, clearing the flag so taps are
		// accepted again.
		AddAction( anim );
	}

	protected void TransitionInDone()
	{
		mTransitioningIn = false;

		if ( mTransitionInAction != null )
			mTransitionInAction();
	}

	public void TransitionOut()
	{
		mTransitioningOut = true;

		// Fades out while dropping 100 units from the current y, then calls TransitionOutDone.
		FEntityActionSequence anim = new FEntityActionSequence( 
			new FEntityActionSpawn(
				new FEntityActionTweenPropertyToFloat( 0.2f, "Alpha", 0, GoEaseType.Linear )
				, new FEntityActionTweenPropertyToFloat( 0.2f, "y", y - 100, GoEaseType.Linear )
			),
			new FEntityActionCallMethod( TransitionOutDone )
		);
		AddAction( anim );
	}

	public void TransitionOutDone()
	{
		mTransitioningOut = false;

		// The out-action from InitBubble runs only once the fade-out has completed.
		if ( mTransitionOutAction != null )
			mTransitionOutAction();
	}

	// Dismiss the dialog bubble 
	public void HandleScreenCollider( FUICollider collider, FTouch touch )
	{
		HandleContinue();
	}

	// Dismiss the dialog bubble 
	protected void HandleContinueButtonRelease( FUIButton button )
	{
		HandleContinue();
	}

	// Dismiss the dialog bubble 
	public void HandleColliderRelease( FUICollider collider, FTouch touch )
	{
		HandleContinue();
	}

	// Dismiss the dialog bubble 
	public void HandleContinue()
	{
		// Taps during either transition are dropped, and mPressed blocks every tap after the
		// first.
		if ( mPressed || mTransitioningIn || mTransitioningOut )
			return;

		mPressed = true;

		TransitionOut();
	}
}
