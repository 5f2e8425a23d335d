/*
 * Builds and runs a modal pause dialog. A full-screen collider holds a dialog node with a sliced
 * background, a title strip, labels for world name, running time and difficulty, and a centred
 * stack of selectable buttons. The constructor creates every node once. LayoutPage recomputes
 * sizes, label texts and which buttons appear, and rebuilds both the visual stack and the
 * selection list; it runs when the page is added to the stage and on each input-mode change.
 * Button handlers call into FApp, FApp.HUD, FInputManager and FUserManager to resume, quit to the
 * main menu, open other pages, or join or drop out a player.
 */
using System;
using UnityEngine;
using Rewired;

public class FPagePause : FUIPage
{
	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	
	protected FUIButton mButtonClose;
	protected FSprite mTitleBackground;
	protected FLabel mTitleText;
	protected FUIButtonSelectionNode mButtons;
	protected FNodeStack mButtonStack;
	protected FUIButtonSelection mMainMenuButton;
	protected FUIButtonSelection mControllerLayoutButton;
	protected FUIButtonSelection mConsoleButton;
	protected FUIButtonSelection mOptionsButton;
	protected FUIButtonSelection mDebugButton;
	protected FUIButtonSelection mResumeButton;
	
	/// <summary>
	/// Both join/unjoin buttons share one handler, which tells them apart by reference comparison
	/// with these fields.
	/// </summary>
	protected FUIButtonSelection mPlayerAJoinUnjoinButton;
	protected FUIButtonSelection mPlayerBJoinUnjoinButton;
	
	protected FLabel mWorldNameText;
	protected FLabel mRunningTimeText;
	protected FLabel mDifficultyText;
	
	public FPagePause( string name ) : base( name )
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		
		mCollider = new FUICollider( "Pause" );
		mCollider.SetParent( this );
		
		SepiaUnder = true;
		
		mDialog = new FNode( "DialogPause" );
		mDialog.SetParent( mCollider );
		
		mBackground = new FSlicedSprite( Name + ".Background", "Dialog002.png" );
		mBackground.SetParent( mDialog );
		
		mButtonClose = new FUIButton( "CloseButton" );
		mButtonClose.SetBackground( "ButtonClose.png" );
		mButtonClose.AddHandleRelease( HandleResumeButton );
		mButtonClose.Data = -1;
		mButtonClose.SetParent( mDialog );
		
		mTitleBackground = new FSprite( Name + ".TitleBackground", "BlackSquare.png" );
		mTitleBackground.SetParent( mDialog );
		
		mTitleText = new FLabel( "DefaultStyle", FLoc.GetString( "PagePause.Title" ), 64.0f );
		mTitleText.Color = FColorNames.Get( "UI.Title" );
		mTitleText.SetParent( mDialog );
		
		mWorldNameText = new FLabel( "DefaultStyle", "", 48.0f );
		mWorldNameText.SetParent( mDialog );
		
		mRunningTimeText = new FLabel( "DefaultStyle", "0:00:00", 36.0f );
		mRunningTimeText.SetParent( mDialog );
		
		mDifficultyText = new FLabel( "DefaultStyle", "", 36.0f );
		mDifficultyText.SetParent( mDialog );
		
		mButtons = new FUIButtonSelectionNode( Name + ".Button" );
		mButtons.SetParent( mDialog );
		mButtons.SelectedButtonScale = 1.05f;
		mButtons.SelectedButtonLabelColor = FColorNames.Get( "UI.SelectedButtonForeground" );
		mButtons.UnselectedButtonLabelColor = FColorNames.Get( "UI.UnselectedButtonForeground" );
		
		mButtonStack = new FNodeStack( Name + ".Buttons", FNodeStack.Modes.Center );
		mButtonStack.SetParent( mDialog );
		
		mMainMenuButton = AllocateButton( "PagePause.MainMenuButton", HandleMainMenuButton );
		mControllerLayoutButton = AllocateButton( "ControllerLayoutButton", HandleControllerLayoutButton );
		mOptionsButton = AllocateButton( "PagePause.OptionsButton", HandleOptionsButton );
		mDebugButton = AllocateButton( "PagePause.BugButton", HandleDebugButton );
		mConsoleButton = AllocateButton( "PagePause.ConsoleButton", HandleConsoleButton );
		mResumeButton = AllocateButton( "PagePause.ResumeButton", HandleResumeButton );
		
		// Empty text because LayoutPage sets each label from who is joined and which unit or user
		// they control.
		mPlayerAJoinUnjoinButton = AllocateButton( "", HandleJoinUnjoinButton );
		mPlayerBJoinUnjoinButton = AllocateButton( "", HandleJoinUnjoinButton );
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();
		
		mCollider.DockInside( this, FUI.InnerDocks.Fill, Futile.Screen.Size );
		
		mDialog.DockInside( this, FUI.InnerDocks.Fill, Futile.Screen.Size );
		
		// largeSize chooses between the full dialog and a narrow 200-wide layout where the title,
		// info labels, background, close button and sepia are hidden and the buttons take the
		// whole dialog height.
		bool largeSize = true;
		
		// Name lookup falls back in order: the proto world's visible name, then the world's own
		// WorldName, then an empty string when there is no world.
		string worldName = FApp.World?.ProtoWorld?.VisibleName;
		if( string.IsNullOrEmpty( worldName ) )
		{
			if( FApp.World != null )
			{
				worldName = FApp.World.WorldName;
			}
			else
			{
				worldName = "";
			}
		}
		mWorldNameText.Text = worldName;
		
		
		mRunningTimeText.Text = FGameUtil.NewGamePlusElapsedTimeToShortString( FApp.RunningTimeTotal );
		
		string difficultyText2 = "";
		// A null PlayerMeta counts as a normal game, not New Game Plus.
		if( FApp.PlayerMeta == null || !FApp.PlayerMeta.IsNewGamePlus )
		{
			difficultyText2 = FLoc.GetString( "NewGame.Normal.Title" );
		}
		else
		{
			difficultyText2 = FLoc.GetString( "NewGame.Plus.Title" );
		}
		
		string difficultyText = FApp.HUD.GetDifficultyText();
		mDifficultyText.Text = difficultyText2 + " : " + difficultyText;
		
		// Worked sizes with the large layout: the dialog is 600x900, or 600x996 in gamepad mode.
		// The button group height is 900 - 80 - 48 - 48 - 24 = 700, or 796 in gamepad mode. The
		// title width leaves room for two back-button widths plus 48 of padding.
		int padding = 12;
		Vector2 dialogSize = new Vector2( 600.0f, 900.0f );
		if( FInputManager.GamepadMode )
		{
			dialogSize.y += 96;
		}
		if( !largeSize )
		{
			dialogSize.x = 200.0f;
		}
		Vector2 timeSize = new Vector2( 400.0f, 72.0f );
		Vector2 titleSize = new Vector2( dialogSize.x - padding * 4 - FUI.Buttons.BackButtonSize.x * 2.0f, 80.0f );
		Vector2 worldNameSize = new Vector2( titleSize.x, 48 );
		Vector2 difficultyInfoSize = new Vector2( titleSize.x, 48 );
		Vector2 buttonGroupSize = new Vector2( dialogSize.x, dialogSize.y - titleSize.y - worldNameSize.y - difficultyInfoSize.y - padding * 2 );
		
		
		if( !largeSize )
		{
			timeSize = new Vector2( dialogSize.x, 72 );
			buttonGroupSize = new Vector2( dialogSize.x, dialogSize.y );
		}
		
		mBackground.Visible = largeSize;
		if( largeSize )
		{
			mBackground.DockInside( mDialog, FUI.InnerDocks.Fill, dialogSize );
		}
		else
		{
			mBackground.DockInside( mDialog, FUI.InnerDocks.TopFill, dialogSize );
		}
		
		
		mTitleBackground.Visible = largeSize;
		// The negative offset of 24 pushes the title strip down from the background's top edge.
		mTitleBackground.DockInside( mBackground, FUI.InnerDocks.Top, titleSize, 0, -padding * 2 );
		
		mTitleText.Visible = largeSize;
		mTitleText.DockInside( mTitleBackground, FUI.InnerDocks.Fill, titleSize );
		
		mWorldNameText.Visible = largeSize;
		mWorldNameText.DockOutside( mTitleBackground, FUI.OuterDocks.CenterBelow, worldNameSize );
		
		mRunningTimeText.Visible = largeSize;
		// The running-time label is sized with difficultyInfoSize, so it is 48 high like the
		// difficulty label below it.
		mRunningTimeText.DockOutside( mWorldNameText, FUI.OuterDocks.CenterBelow, difficultyInfoSize );
		
		mDifficultyText.Visible = largeSize;
		mDifficultyText.DockOutside( mRunningTimeText, FUI.OuterDocks.CenterBelow, difficultyInfoSize );
				
		// The close button is attached only in mouse/keyboard mode with the large layout.
		// Otherwise it is unparented, so in gamepad mode only the stacked buttons and the pad
		// events can resume.
		if( !FInputManager.GamepadMode && largeSize )
		{
			mButtonClose.SetParent( mDialog );
			mButtonClose.DockInside( mBackground, FUI.InnerDocks.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset );
		}
		else
		{
			mButtonClose.Unparent();
		}
		
		// LayoutPage runs many times, so both the selection list and the stack are cleared first.
		// Buttons are then re-added in the same order to both, which keeps selection indices
		// matching stack positions.
		mButtons.ClearSelectableNodes( true, false );
		
		mButtons.DockInside( mBackground, FUI.InnerDocks.BottomFill, buttonGroupSize, 0, padding );
		
		mButtonStack.DockInside( mBackground, FUI.InnerDocks.BottomFill, buttonGroupSize, 0, padding );
		
		mButtonStack.ClearStack( false );
		
		// Every stacked button uses timeSize (400x72) as its slot size.
		mButtonStack.StackChild( mResumeButton, timeSize );
		mButtons.AddSelectableNode( mResumeButton );
		
		mButtonStack.StackChild( mMainMenuButton, timeSize );
		mButtons.AddSelectableNode( mMainMenuButton );
		
		mButtonStack.StackChild( mControllerLayoutButton, timeSize );
		mButtons.AddSelectableNode( mControllerLayoutButton );
		
		mButtonStack.StackChild( mOptionsButton, timeSize );
		mButtons.AddSelectableNode( mOptionsButton );
		
		// Index 0 is the Resume button, since it was added first. It is selected before the join
		// buttons are appended.
		mButtons.SetSelectedButton( 0, false, true );
		
		
		Rewired.Player playerA = FInputManager.RewiredPlayerForHumanPlayerA;
		Rewired.Player playerB = FInputManager.RewiredPlayerForHumanPlayerB;
		FRewiredPlayer frewiredPlayerA = FInputManager.GetFRewiredPlayerFromRewiredPlayer( playerA );
		FRewiredPlayer frewiredPlayerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer( playerB );
		
		// Player A can only be dropped when both players are joined, so at least one always
		// remains. The label is chosen by override: a registered SingleUser's name beats the
		// controlled unit's name, which beats the plain P1 text.
		if( frewiredPlayerA.IsJoined && frewiredPlayerB.IsJoined && FApp.World != null )
		{
			string str = FLoc.GetString( "DropOut.P1" );
			
			FUnit unit = FApp.World.GetPlayer( 1 ).ControlUnit;
			if( unit != null )
			{
				str = FLoc.Format( "DropOut.ControlUnit", unit.ProtoUnit.VisibleName );
			}
			
			if( FUserManager.SingleUser != null )
			{
				str = FLoc.Format( "DropOut.ControlUnit", FUserManager.SingleUser.InGameName );
			}
			
			mPlayerAJoinUnjoinButton.Enable();
			mPlayerAJoinUnjoinButton.SetText( str );
			
			mButtonStack.StackChild( mPlayerAJoinUnjoinButton, timeSize );
			mButtons.AddSelectableNode( mPlayerAJoinUnjoinButton );
		}
		else
		{
			mPlayerAJoinUnjoinButton.Enable( false );
			mPlayerAJoinUnjoinButton.Unparent();
		}
		
		// Player B has three cases. If joined, the button offers drop-out. If not joined but a
		// joystick is assigned, it offers to join. Otherwise the button is disabled and removed
		// from the dialog.
		if( frewiredPlayerB.IsJoined && FApp.World != null )
		{
			string str = FLoc.GetString( "DropOut.P2" );
			
			FUnit unit = FApp.World.GetPlayer( 3 ).ControlUnit;
			if( unit != null )
			{
				str = FLoc.Format( "DropOut.ControlUnit", unit.ProtoUnit.VisibleName );
			}
			
			if( FUserManager.CoopUser != null )
			{
				str = FLoc.Format( "DropOut.ControlUnit", FUserManager.CoopUser.InGameName );
			}
			
			mPlayerBJoinUnjoinButton.Enable();
			mPlayerBJoinUnjoinButton.SetText( str );
			
			mButtonStack.StackChild( mPlayerBJoinUnjoinButton, timeSize );
			mButtons.AddSelectableNode( mPlayerBJoinUnjoinButton );
		}
		else if( playerB.controllers.joystickCount > 0 && FApp.World != null )
		{
			string str = FLoc.GetString( "Join.P2" );
			
			FUnit unit = FApp.World.GetPlayer( 3 ).ControlUnit;
			if( unit != null )
			{
				str = FLoc.Format( "Join.ControlUnit", unit.ProtoUnit.VisibleName );
			}
			
			mPlayerBJoinUnjoinButton.Enable();
			mPlayerBJoinUnjoinButton.SetText( str );
			
			mButtonStack.StackChild( mPlayerBJoinUnjoinButton, timeSize );
			mButtons.AddSelectableNode( mPlayerBJoinUnjoinButton );
		}
		else
		{
			mPlayerBJoinUnjoinButton.Enable( false );
			mPlayerBJoinUnjoinButton.Unparent();
		}
		
		// Sepia behind the page follows the same large/small choice as the dialog chrome.
		SepiaUnder = largeSize;
		
		// Flags the whole subtree as dirty so the rebuilt layout and texts are redrawn.
		MarkDirtyRecursive();
	}

	
	/// <summary>
	/// Animates the dialog node rather than the page, mirroring the TransitionIn call in
	/// HandleAddedToStage.
	/// </summary>
	public override void TransitionOut()
	{
		TransitionOut( mDialog );
	}
	
	/// <summary>
	/// Layout runs before TransitionIn so the animation starts from the arranged dialog.
	/// Registering the input-mode callback and then calling it once lays the page out again for the
	/// current mode.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn( mDialog );
		
		FInputManager.AddOnInputModeChanged( OnInputModeChanged );
		OnInputModeChanged( FInputManager.GamepadMode );
	}
	
	/// <summary>
	/// Unregisters first so a page that is off stage no longer relays out when the input mode
	/// changes.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		FInputManager.RemoveOnInputModeChanged( OnInputModeChanged );
		
		base.HandleRemovedFromStage();
	}
	
	protected void OnInputModeChanged( bool gamepad )
	{
		LayoutPage();
	}
	
	/// <summary>
	/// Replaces the base update with nothing, so the page has no per-frame work of its own.
	/// </summary>
	protected override void HandleUpdate() {}
	
	public override void HandleGamepadEvent( float deltaTime, FGamepadEvent e )
	{
		if(e == null)
		{
			return;
		}
		
		// A matching pad event toggles the menu through the world page, the same as Escape does in
		// HandleKeyEvent.
		if( e.ConsumeMatchingGamepadEvent( this, new int[] { 15, 6 } ) )
		{
			if( FApp.PageWorld != null )
			{
				FApp.PageWorld.ToggleMenuButton();
			}
		}
	}
	
	public override void HandleKeyEvent( float deltaTime, FKeyEvent e )
	{
		if(e == null)
		{
			return;
		}
		
		if( e.ConsumeMatchingKeyEvent( this, KeyCode.Escape, EventModifiers.None ) )
		{
			if( FApp.PageWorld != null )
			{
				FApp.PageWorld.ToggleMenuButton();
			}
		}
	}
	
	/// <summary>
	/// Resume acts on both the world page and any minigame page. If both exist, both are toggled or
	/// unpaused.
	/// </summary>
	protected void HandleResumeButton( FUIButton button )
	{
		if( FApp.World != null && FApp.World.PageVisWorld != null )
		{
			FApp.World.PageVisWorld.ToggleMenuButton();
		}
		
		if( FApp.MinigamePage != null )
		{
			FApp.MinigamePage.Unpause();
		}
	}

	/// <summary>
	/// Each branch rechecks the join state at press time with the same conditions LayoutPage used.
	/// For player A, nothing happens unless both players are still joined. The matching user
	/// registration is cleared before the unjoin.
	/// </summary>
	protected void HandleJoinUnjoinButton( FUIButton button )
	{
		if( button == mPlayerAJoinUnjoinButton )
		{
			Rewired.Player playerA = FInputManager.RewiredPlayerForHumanPlayerA;
			Rewired.Player playerB = FInputManager.RewiredPlayerForHumanPlayerB;
			FRewiredPlayer frewiredPlayerA = FInputManager.GetFRewiredPlayerFromRewiredPlayer( playerA );
			FRewiredPlayer frewiredPlayerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer( playerB );
			
			if( frewiredPlayerA.IsJoined && frewiredPlayerB.IsJoined )
			{
				FUserManager.RegisterSingleUser( null );
				frewiredPlayerA.Unjoin();
			}
		}
		else if( button == mPlayerBJoinUnjoinButton )
		{
			Rewired.Player playerA = FInputManager.RewiredPlayerForHumanPlayerA;
			Rewired.Player playerB = FInputManager.RewiredPlayerForHumanPlayerB;
			FRewiredPlayer frewiredPlayerA = FInputManager.GetFRewiredPlayerFromRewiredPlayer( playerA );
			FRewiredPlayer frewiredPlayerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer( playerB );
			
			if( frewiredPlayerB.IsJoined )
			{
				FUserManager.RegisterCoopUser( null );
				frewiredPlayerB.Unjoin();
			}
			else if( playerB.controllers.joystickCount > 0 )
			{
				frewiredPlayerB.Join();
			}
		}
	}
	
	protected void HandleMainMenuButton( FUIButton button )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		
		string title = FLoc.GetString( "PagePause.QuitGameTitle" );
		string description = FLoc.GetString( "PagePause.QuitGameDescription" );
		string yes = FLoc.GetString( "YesButton" );
		string no = FLoc.GetString( "NoButton" );
		Action yesAction = () =>
		{
			ConfirmMainMenu( -1 );
		};
		
		// yesAction is passed twice, so the dialog's final callback also confirms the quit; the
		// restart dialog passes null there instead.
		FApp.HUD.OpenYesNoDialog( title, description, yes, yesAction, no, null, yesAction );
	}
	
	/// <summary>
	/// The int parameter is ignored. In New Game Plus, a solo or coop unit that is not alive and
	/// well counts as dead, with the solo unit checked first. With 2 or fewer unlocked characters
	/// it calls NewGamePlusReallyOver and returns without quitting. With 3 or more it calls
	/// NewGamePlusDeathQuit and then continues into the normal quit below.
	/// </summary>
	protected void ConfirmMainMenu( int foo )
	{
		if( FApp.PlayerMeta != null && FApp.PlayerMeta.IsNewGamePlus )
		{
			if( FApp.World != null )
			{
				FUnit diedUnit = null;
				
				if( FApp.World.SoloUnit != null && !FApp.World.SoloUnit.IsAliveAndWell )
				{
					diedUnit = FApp.World.SoloUnit;
				}
				else if( FApp.World.CoopUnit != null && !FApp.World.CoopUnit.IsAliveAndWell )
				{
					diedUnit = FApp.World.CoopUnit;
				}
				
				if( diedUnit != null )
				{
					if( FApp.PlayerMeta.UnlockedPlayerCharacters.Count <= 2 )
					{
						diedUnit.NewGamePlusReallyOver();
						return;
					}
					else
					{
						diedUnit.NewGamePlusDeathQuit();
					}
				}
			}
		}
		
		// The world map is reset to its Selection state before the app quits the game.
		if( FApp.HUD != null && FApp.HUD.PageWorldMap != null )
		{
			FApp.HUD.PageWorldMap.SetState( FPageWorldMap.eState.Selection );
		}
		FApp.QuitGame();
		
		TransitionOut( mDialog );
	}
	
	protected void HandleOptionsButton( FUIButton button )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		FApp.HUD.PushPage( FApp.HUD.PageOptions, true );
	}
	
	protected void HandleConsoleButton( FUIButton button )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		FApp.HUD.PageDebug.ToggleConsole();
	}
	
	/// <summary>
	/// Shows a restart confirmation. Confirming only runs ConfirmRestart, which transitions the
	/// dialog out.
	/// </summary>
	protected void HandleRestartButton( FUIButton button )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		
		string title = FLoc.GetString( "PagePause.RestartGameTitle" );
		string description = FLoc.GetString( "PagePause.RestartGameDescription" );
		string yes = FLoc.GetString( "YesButton" );
		string no = FLoc.GetString( "NoButton" );
		Action yesAction = () =>
		{
			ConfirmRestart( -1 );
		};
		
		FApp.HUD.OpenYesNoDialog( title, description, yes, yesAction, no, null, null );
	}
	
	protected void ConfirmRestart( int foo )
	{
		TransitionOut( mDialog );
	}
	
	protected void HandleDebugButton( FUIButton button )
	{
		FPluginRelay.ReportBug();
	}
	
	protected void HandleControllerLayoutButton( FUIButton button )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		FApp.HUD.PushPage( FApp.HUD.PageControllerLayout, true );
	}
	
	
	/// <summary>
	/// Both screenshot toggles act only while the page is on stage, so calls made off stage leave
	/// Visible unchanged.
	/// </summary>
	public void ScreenShotOn()
	{
		if( OnStage )
		{
			Visible = false;
		}
	}
	
	public void ScreenShotOff()
	{
		if( OnStage )
		{
			Visible = true;
		}
	}
}
