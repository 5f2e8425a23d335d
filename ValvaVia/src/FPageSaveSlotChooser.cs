/// <summary>
/// Modal chooser that resolves Task with the slot the player picked, or Slot.None when closed, and
/// offers only the slots whose saves exist.
/// </summary>
public class FPageSaveSlotChooser : FUIPage {

	#region Data
	public enum Slot
	{
		None,
		Normal,
		NewGamePlus
	}

	/// <summary>
	/// Gets the task.
	/// </summary>
	/// <value>The task.</value>
	public System.Threading.Tasks.Task<Slot> Task
	{
		// The task completes once per source, so callers should read Task again after Reset rather
		// than keep an older reference.
		get { return mTaskSource.Task; }
	}
	
	/// <summary>
	/// The task source.
	/// </summary>
	protected System.Threading.Tasks.TaskCompletionSource<Slot> mTaskSource = new System.Threading.Tasks.TaskCompletionSource<Slot>();
	#endregion Data

	#region Nodes
	/// <summary>
	/// The collider.
	/// </summary>
	protected FUICollider mCollider;
	
	/// <summary>
	/// The dialog.
	/// </summary>
	protected FNode mDialog;
	
	/// <summary>
	/// The background.
	/// </summary>
	protected FSlicedSprite mBackground;
	
	/// <summary>
	/// The close button.
	/// </summary>
	protected FUIButton mButtonClose;
	
	/// <summary>
	/// The title text.
	/// </summary>
	protected FLabel mTitleText;
	
	/// <summary>
	/// The title background.
	/// </summary>
	protected FSprite mTitleBackground;

	/// <summary>
	/// The close glyph.
	/// </summary>
	protected FSprite mCloseGlyph;

	/// <summary>
	/// The close label.
	/// </summary>
	protected FLabel mCloseLabel;

	/// <summary>
	/// The buttons.
	/// </summary>
	protected FUIButtonSelectionNode mButtons;

	/// <summary>
	/// The normal game button.
	/// </summary>
	protected FUIButtonSelection mNormalGameButton;

	/// <summary>
	/// The new game plus button.
	/// </summary>
	protected FUIButtonSelection mNewGamePlusButton;

	#endregion Nodes

	#region Construction
	/// <summary>
	/// Initializes a new instance of the <see cref="FPageSaveSlotChooser"/> class.
	/// </summary>
	/// <param name="name">Name.</param>
	public FPageSaveSlotChooser( string name ) : base( name )
	{
		// Modal
		Modal = true;

		// Set Transition Style
		TransitionStyle = TransitionStyles.Scale;

		mCollider = new FUICollider( Name + ".Collider" );
		mCollider.SetParent(this);

		SepiaUnder = true;

		// Dialog
		mDialog = new FNode( Name + ".Dialog" );
		mDialog.SetParent(mCollider);
		
		// Background
		mBackground = new FSlicedSprite( Name + ".Background", "Dialog002.png" );
		mBackground.SetParent(mDialog);

		// Close glyph
		mCloseGlyph = new FSprite( 
			Name + ".CloseGlyph",
			FInputManager.Instance.GetSmallGlyph( (int)FGamepadCoreButton.B, FInputManager.RewiredPlayerForHumanPlayerA ) );
		mCloseGlyph.SetParent( mDialog );
 
		// Close label
		mCloseLabel = new FLabel( Name + ".CloseLabel", "DefaultStyle", FLoc.GetString( "CloseButton" ), 36, true );
		mCloseLabel.Justify( FNode.Sides.Right, FNode.Sides.CenterY );
		mCloseLabel.SetParent( mDialog );

		// Close button
		mButtonClose = new FUIButton( Name + ".CloseButton" );
		mButtonClose.SetBackground( "ButtonClose.png" );
		mButtonClose.AddHandleRelease( HandleCloseButton );
		mButtonClose.SetParent( mDialog );

		// Set buttons
		mButtons = new FUIButtonSelectionNode(
			Name + ".Buttons"
			);
		mButtons.SetParent( mDialog );
		mButtons.SelectedButtonScale = 1.05f;
		mButtons.SelectedButtonLabelColor = FColorNames.Get( "UI.SelectedButtonForeground" );
		mButtons.UnselectedButtonLabelColor = FColorNames.Get( "UI.UnselectedButtonForeground" );

		mNormalGameButton = new FUIButtonSelection(
			Name + ".NormalSlotButton" );
		mNormalGameButton.SetParent( mDialog );
		mNormalGameButton.AddHandleRelease( HandleNormalSlotButton );
		mNormalGameButton.SetText(
			FLoc.GetString( "NewGame.Normal.Title.Caps" ),
			"DefaultStyle",
			48.0f );
		mNormalGameButton.JustifyText( FNode.Sides.Left, FNode.Sides.CenterY );
		mNormalGameButton.PromptGlyphOffset = new UnityEngine.Vector2(
			-mNormalGameButton.PromptGlyphSize.x,
			0.0f );

		mNewGamePlusButton = new FUIButtonSelection(
			Name + ".NewGamePlusSlotButton" );
		mNewGamePlusButton.SetParent( mDialog );
		mNewGamePlusButton.AddHandleRelease( HandleNGPSlotButton );
		mNewGamePlusButton.SetText(
			FLoc.GetString( "NewGame.Eliminator.Title.Caps" ),
			"DefaultStyle",
			48.0f );
		mNewGamePlusButton.JustifyText( FNode.Sides.Left, FNode.Sides.CenterY );
		mNewGamePlusButton.PromptGlyphOffset = new UnityEngine.Vector2(
			-mNewGamePlusButton.PromptGlyphSize.x,
			0.0f );

		// Title
		mTitleBackground = new FSprite( Name + ".TitleBackground", "BlackSquare.png" );
		mTitleBackground.SetParent( mDialog );
		mTitleText = new FLabel( "DefaultStyle", FLoc.GetString( "SelectSaveSlot.Title" ), 64 );
		mTitleText.Color = FColorNames.Get( "UI.Title" );
		mTitleText.SetParent( mDialog );
	}

	/// <summary>
	/// Layouts the page.
	/// </summary>
	public override void LayoutPage()
	{
		base.LayoutPage();

		mCollider.DockInside( this, FNode.InnerDock.Middle, Futile.Screen.Size );
		mDialog.DockInside( this, FNode.InnerDock.Middle, Futile.Screen.Size );

		int padding = 12;

		UnityEngine.Vector2 dialogSize = new UnityEngine.Vector2( 950, 550 );
		UnityEngine.Vector2 buttonSize = new UnityEngine.Vector2( 500, 96 );
		UnityEngine.Vector2 titleSize = new UnityEngine.Vector2( dialogSize.x * 0.8f, 100 );

		mBackground.DockInside(
			mDialog,
			FNode.InnerDock.Middle,
			dialogSize );

		// Title bar is 80% of the dialog width (760 of 950) and sits 48 units below the top edge
		// (padding 12 × 4).
		mTitleBackground.DockInside(
			mBackground,
			FNode.InnerDock.TopCenter,
			titleSize,
			0.0f,
			-padding * 4.0f
			);
		mTitleText.DockInside(
			mTitleBackground,
			FNode.InnerDock.Middle,
			titleSize,
			0.0f,
			0.0f
			);

		// Shifts the buttons right by half the prompt glyph width. With PromptGlyphOffset at minus
		// the glyph width, the glyph and text stay centred on the dialog together.
		UnityEngine.Vector2 offset = new UnityEngine.Vector2( mNormalGameButton.PromptGlyphSize.x * 0.5f, 0.0f );
		
		mNormalGameButton.DockInside(
			mBackground,
			FNode.InnerDock.Middle,
			buttonSize,
			offset
			);

		// Places the second button under the first with a 24-unit gap (2 × padding) instead of
		// docking it to the dialog, so it moves with the first one.
		mNewGamePlusButton.DockOutside(
			mNormalGameButton,
			FNode.OuterDock.Bottom,
			buttonSize,
			0.0f,
			-2.0f * padding
			);
		

		mButtonClose.DockInside(
				mBackground,
			FNode.InnerDock.BottomRight,
			FUI.Buttons.BackButtonSize,
			FUI.Buttons.BackButtonOffset
		);

		mCloseGlyph.DockInside(
				mBackground,
				FNode.InnerDock.BottomRight,
				FUI.Buttons.BackButtonSize,
				FUI.Buttons.BackButtonOffset );

		mCloseLabel.DockOutside(
				mCloseGlyph,
				FNode.OuterDock.Right,
				new UnityEngine.Vector2( 128.0f, FUI.Buttons.BackButtonSize.y ),
				-8.0f );

		// This page runs again on every input mode change, so each slot that exists is added to
		// mButtons again here.
		if( FFateSaveGameManager.CachedNormalGameExists )
		{
			mButtons.AddSelectableNode( mNormalGameButton );
			mNormalGameButton.Enable( true, true );
		}
		else
		{
			// A missing save keeps its button visible but disabled and never adds it to the
			// selection node, so gamepad navigation skips it.
			mNormalGameButton.Enable( false, true );
		}
		
		if( FFateSaveGameManager.CachedNGPGameExists )
		{
			mButtons.AddSelectableNode( mNewGamePlusButton );
			mNewGamePlusButton.Enable( true, true );
		}
		else
		{
			mNewGamePlusButton.Enable( false, true );
		}

		// Index 0 is the first slot that exists, the normal game when both exist. If neither
		// exists, nothing was added and the index has no button behind it.
		mButtons.SetSelectedButton( 0, true, true );
		if( FInputManager.GamepadMode )
		{
			// Selection is applied a second time with different flags only in gamepad mode, so a
			// highlighted button appears only when a gamepad is driving.
			mButtons.SetSelectedButton( 0, false, true );
			
			// Gamepad mode shows the B glyph and label in place of the clickable close button, and
			// pointer mode shows the reverse. The two never appear together.
			mCloseGlyph.SetParent( mDialog );
			mCloseLabel.SetParent( mDialog );
			mButtonClose.Unparent();
		
		}
		else
		{
			mCloseGlyph.Unparent();
			mCloseLabel.Unparent();
			mButtonClose.SetParent( mDialog );
		}

		// Set again after layout as well as in the constructor, so each relayout leaves the sepia
		// layer under the page.
		SepiaUnder = true;

		this.MarkDirtyRecursive();
	}

	#endregion Construction

	#region Life Cycle
	/// <summary>
	/// Handles the added to stage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Layout runs on each add to the stage so the slot availability and input mode are read
		// fresh every time the dialog opens.
		LayoutPage();

		TransitionIn( mDialog );

		// Each add registered here is paired with a remove when the page leaves the stage, so
		// handlers never pile up across openings.
		FInputManager.AddOnInputModeChanged( OnInputModeChanged );
		FInputManager.AddOnPromptArtChanged( OnPromptArtChanged );
	}

	/// <summary>
	/// Handles the removed from stage.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		FInputManager.RemoveOnInputModeChanged( OnInputModeChanged );
		FInputManager.RemoveOnPromptArtChanged( OnPromptArtChanged );
	}

	/// <summary>
	/// Raises the input mode changed event.
	/// </summary>
	/// <param name="gamepad">If set to <c>true</c> gamepad.</param>
	protected void OnInputModeChanged( bool gamepad )
	{
		LayoutPage();
	}

	/// <summary>
	/// Raises the prompt art changed event.
	/// </summary>
	protected void OnPromptArtChanged()
	{
		// The same lookup as in the constructor, repeated so the close glyph follows a change of
		// controller art while the page is open.
		string glyphName = FInputManager.Instance.GetSmallGlyph( (int)FGamepadCoreButton.B, FInputManager.RewiredPlayerForHumanPlayerA );
		mCloseGlyph.SetSprite( glyphName );
	}

	#endregion Life Cycle

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// A completed TaskCompletionSource cannot be set again, so reuse of the page needs a fresh
		// source. Without this call every later TrySetResult does nothing and awaiters see the
		// first result.
		mTaskSource = new System.Threading.Tasks.TaskCompletionSource<Slot>();
	}

	#region Input
	/// <summary>
	/// Raises the gamepad event event.
	/// </summary>
	/// <param name="deltaTime">Delta time.</param>
	/// <param name="e">E.</param>
	public override void HandleGamepadEvent( float deltaTime, FGamepadEvent e )
	{
		if( null == e )
		{
			return;
		}
		
		// Only B is consumed here. Every other gamepad event is left for the selection node and
		// its buttons.
		if( e.ConsumeMatchingGamepadEvent( this, (int)(FGamepadCoreButton.B) ) )
		{
			TransitionOut( mDialog );
			// TrySetResult rather than SetResult, because several handlers can fire before the
			// transition ends and a second SetResult would throw.
			mTaskSource.TrySetResult( Slot.None );
			return;
		}
	
		return;
	}

	/// <summary>
	/// The back key (Escape) closes the chooser as its close button does.
	/// </summary>
	public override bool HandleBackKey()
	{
		HandleCloseButton( null );
		return true;
	}

	#endregion Input

	protected void HandleCloseButton( FUIButton button )
	{
		TransitionOut( mDialog );
		// Closing by pointer resolves the same way as the B button, so the caller cannot tell the
		// two apart.
		mTaskSource.TrySetResult( Slot.None );
	}

	/// <summary>
	/// Handles the normal slot button.
	/// </summary>
	/// <param name="button">Button.</param>
	protected void HandleNormalSlotButton( FUIButton button )
	{
		TransitionOut( mDialog );
		mTaskSource.TrySetResult( Slot.Normal );
	}

	/// <summary>
	/// Handles the NGP slot button.
	/// </summary>
	/// <param name="button">Button.</param>
	protected void HandleNGPSlotButton( FUIButton button )
	{
		TransitionOut( mDialog );
		mTaskSource.TrySetResult( Slot.NewGamePlus );
	}
}
