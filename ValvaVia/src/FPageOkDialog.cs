/*
 * Builds a modal dialog page that can hold a background, title, body text, one or two buttons, a
 * custom visual, bug and option buttons and a full-screen collider. Callers first use the Setup
 * methods, which only create the pieces and store sizes and callbacks. Finish then runs Layout,
 * which parents and docks every piece inside the mDialog node. Button, gamepad and Return/Escape
 * input goes through handlers that check mAllowUserInput, may play a sound, run the stored
 * callback and transition mDialog out. While on stage the page asks the world to pause, and it
 * asks it to resume when removed.
 */
using System;
using UnityEngine;

public class FPageOkDialog : FUIPage {
	/// <summary>
	/// HandleEscapeKeyPress reads this only when no escape action is set, to pick which button's
	/// callback Escape runs instead.
	/// </summary>
	public enum AndroidBackButtonType {
		None =	0,
		Button0 =	1,
		Button1 =	2
	}

	protected Vector2 mSize = Vector2.zero;
	protected int mBorderMargin = 32;
	protected int mTitlePointSize = 72;
	protected Vector2 mTitleSize = Vector2.zero;
	protected int mBodyPointSize = 48;
	/// <summary>
	/// A negative x in mBodySize makes Layout compute the body area itself; the -1 defaults select
	/// that path.
	/// </summary>
	protected Vector2 mBodySize = new Vector2(-1f, -1f);
	protected Vector2 mBodyOffset = new Vector2(-1f, -1f);
	protected InnerDock mBodyDock = InnerDock.Middle;
	protected bool mFinalized = false;
	protected FUICollider mScreenCollider;
	/// <summary>
	/// The add accessor removes the delegate before adding it, so subscribing the same handler
	/// twice leaves one copy. The Setup methods append to the backing fields directly and skip this
	/// step.
	/// </summary>
	protected event System.Action mScreenColliderPress;
	public event System.Action ScreenColliderPress {
		add {
			mScreenColliderPress -= value;
			mScreenColliderPress += value;
		}
		remove {
			mScreenColliderPress -= value;
		}
	}
	/// <summary>
	/// When false, HandleScreenColliderTouchRelease ignores taps entirely.
	/// </summary>
	protected bool mColliderAcceptInput;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;
	protected FSprite mTitleBackground;
	protected FLabel mTitleLabel;
	protected FLabel mBodyLabel;
	protected FUISpinner mSpinner = null;
	protected FNode mVisualNode;
	protected Vector2 mVisualSize = Vector2.zero;
	protected Vector2 mVisualOffset = Vector2.zero;
	protected FUIButton mBugButton;
	protected FUIButton mOptionButton;
	protected FUIButton mButton0;
	protected bool mButton0CustomSize = false;
	protected Vector2 mButton0Size = Vector2.zero;
	protected FNodeAlignment mButton0Alignment = null;
	protected event System.Action mButton0Press;
	public event System.Action Button0Press {
		add {
			mButton0Press -= value;
			mButton0Press += value;
		}
		remove {
			mButton0Press -= value;
		}
	}
	protected FSprite mButton0Controller;
	protected FUIButton mButton1;
	protected bool mButton1CustomSize = false;
	protected Vector2 mButton1Size = Vector2.zero;
	protected FNodeAlignment mButton1Alignment = null;
	protected event System.Action mButton1Press;
	public event System.Action Button1Press {
		add {
			mButton1Press -= value;
			mButton1Press += value;
		}
		remove {
			mButton1Press -= value;
		}
	}
	protected FSprite mButton1Controller;
	/// <summary>
	/// Set only by SetupDoubleButtonTwoRows; it makes Layout stack the two buttons vertically
	/// instead of side by side.
	/// </summary>
	protected bool mTwoButtonRows = false;
	/// <summary>
	/// Each setup call replaces these two actions rather than appending to them.
	/// </summary>
	protected event System.Action mReturnPress;
	protected event System.Action mEscapePress;
	/// <summary>
	/// Gates the button, Return, Escape and gamepad paths; the screen collider release does not
	/// read it.
	/// </summary>
	protected bool mAllowUserInput = true;
	public bool PlaySounds { get; set; }
	public bool ClipContents { get; set; }
	public AndroidBackButtonType AndroidBackButton { get; set; }

	/// <summary>
	/// The collider and dialog container are built here so Layout can dock them without null
	/// checks. They are named from Name after the "OkDialog" default is applied, so that default
	/// must come first.
	/// </summary>
	public FPageOkDialog(string name) : base(name) {
		if (string.IsNullOrEmpty(Name)) {
			Name =	"OkDialog";
		}
		
		Modal =	true;
		SepiaUnder =	true;
		PlaySounds =	true;
		ClipContents =	false;
		AndroidBackButton =	AndroidBackButtonType.None;

		mScreenCollider =	new FUICollider(Name + ".ScreenCollider", false);
		mScreenCollider.SetParent(this);
		mScreenCollider.AddSignalRelease(HandleScreenColliderTouchRelease);
		
		mDialog =	new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
	}
	
	/// <summary>
	/// Empty borderName leaves mBackgroundBorder null, so no border is drawn.
	/// </summary>
	public void SetupBackground() {
		SetupBackground(new Vector2(800f, 600f), "Dialog002.png", "", 32);
	}

	public void SetupBackground(Vector2 size) {
		SetupBackground(size, "Dialog002.png", "", 32);
	}

	/// <summary>
	/// Stores sizes and creates sprites only; parenting and docking wait for Layout. Call this
	/// before SetupDoubleButtonTwoRows, which reads mSize, and before Finish.
	/// </summary>
	public void SetupBackground(Vector2 size, string backgroundName, string borderName, int borderMargin) {
		mSize =	size;
		mBorderMargin =	borderMargin;
		
		if (!string.IsNullOrEmpty(backgroundName)) {
			mBackground =	new FSlicedSprite(Name + ".Background", backgroundName, -1f);
		}

		if (!string.IsNullOrEmpty(borderName)) {
			mBackgroundBorder =	new FSlicedSprite(Name + ".BackgroundBorder", borderName, -1f);
		}
	}

	public void SetupText(string titleText, string bodyText) {
		// The -1 body size and offset select Layout's automatic body area.
		SetupText(titleText, 72, FColorNames.Get("UI.Title"), true, bodyText, 36, FColorNames.Get("UI.Detail"), true, new Vector2(-1f, -1f), new Vector2(-1f, -1f), InnerDock.TopLeft);
	}

	/// <summary>
	/// The title background sprite is always created together with the title label, because Layout
	/// docks it whenever mTitleLabel is set. The body label clips and wraps to whatever area Layout
	/// gives it.
	/// </summary>
	public void SetupText(string titleText, int titlePointSize, Color titleTextColor, bool titleTextMarkup, string bodyText, int bodyPointSize, Color bodyTextColor, bool bodyTextMarkup, Vector2 bodySize, Vector2 bodyOffset, InnerDock bodyDock) {
		mTitlePointSize =	titlePointSize;
		
		mTitleBackground =	new FSprite(Name + ".TitleBackground", "BlackSquare.png");
		
		mTitleLabel =	new FLabel(Name + ".Title", "DefaultStyle", titleText, mTitlePointSize, true, titleTextMarkup, false);
		mTitleLabel.Color =	titleTextColor;
		
		mBodyPointSize =	bodyPointSize;
		mBodySize =	bodySize;
		mBodyOffset =	bodyOffset;
		mBodyDock =	bodyDock;
		
		mBodyLabel =	new FLabel(Name + ".Body", "DefaultStyle", bodyText, mBodyPointSize, true, bodyTextMarkup, false);
		mBodyLabel.Color =	bodyTextColor;
		mBodyLabel.ClipAndWrap(true);
	}

	/// <summary>
	/// These setters do nothing before SetupText has created the labels.
	/// </summary>
	public void SetTitleText(string text) {
		if (mTitleLabel != null) {
			mTitleLabel.Text =	text;
		}
	}

	public void SetBodyJustification(FNode.Sides justificationX, FNode.Sides justificationY) {
		if (mBodyLabel != null) {
			mBodyLabel.JustificationX =	justificationX;
			mBodyLabel.JustificationY =	justificationY;
		}
	}

	public void SetBodyText(string text) {
		if (mBodyLabel != null) {
			mBodyLabel.Text =	text;
		}
	}

	/// <summary>
	/// The same delegate serves as the click and Return action. Escape is left null, so Escape
	/// falls back to AndroidBackButton.
	/// </summary>
	public void SetupSingleButton(string buttonText, System.Action press) {
		SetupSingleButton(buttonText, FColorNames.Get("UI.Title"), "Button004.png", new Vector2(300f, 96f), press, press, null);
	}

	/// <summary>
	/// The press delegate is appended each call, so calling this twice with one handler runs it
	/// twice.
	/// </summary>
	public void SetupScreenCollider(bool acceptInput, System.Action press) {
		mColliderAcceptInput =	acceptInput;

		if (press != null) {
			mScreenColliderPress +=	press;
		}
	}

	/// <summary>
	/// The controller glyph exists only if gamepad mode is on when this runs. Return and Escape
	/// actions are overwritten, not merged.
	/// </summary>
	public void SetupSingleButton(string buttonText, Color buttonForegroundColor, string buttonBackgroundName, Vector2 buttonSize0, System.Action press, System.Action returnPress, System.Action escapePress) {
		mButton0 =	new FUIButton(Name + ".Button0");
		mButton0.SetBackground(buttonBackgroundName);
		mButton0.SetForegroundColor(buttonForegroundColor);
		mButton0.SetLabelColor(buttonForegroundColor);
		mButton0.SetText(buttonText, "DefaultStyle", 36f, 8f);
		mButton0.AddHandleRelease(HandleButton0Release);
		mButton0Size =	buttonSize0;

		if (FInputManager.GamepadMode) {
			mButton0Controller =	new FSprite(Name + ".Button0Controller", FInputManager.Instance.GetGlyph(RewiredConsts.Action.Select, FInputManager.RewiredPlayerForHumanPlayerA, RequiredInputMapCategoryID));
			mButton0Controller.SetParent(mButton0);
		}

		if (press != null) {
			mButton0Press +=	press;
		}
		
		mReturnPress =	returnPress;
		mEscapePress =	escapePress;
	}

	public void SetupDoubleButton(string buttonText0, System.Action press0, string buttonText1, System.Action press1, System.Action returnPress, System.Action escapePress) {
		SetupDoubleButton(buttonText0, FColorNames.Get("UI.ButtonBase"), "Button004.png", new Vector2(300f, 96f), press0, buttonText1, FColorNames.Get("UI.ButtonBase"), "Button004.png", new Vector2(300f, 96f), press1, returnPress, escapePress);
	}

	/// <summary>
	/// Buttons span the dialog's inner width: for an 800-wide dialog with margin 32, 800 - 64 =
	/// 736. mSize must already be set, or the width goes negative.
	/// </summary>
	public void SetupDoubleButtonTwoRows(string buttonText0, System.Action press0, string buttonText1, System.Action press1, System.Action returnPress, System.Action escapePress) {
		Vector2 buttonSize =	new Vector2(mSize.x - 2 * mBorderMargin, 96f);

		mTwoButtonRows =	true;

		SetupDoubleButton(buttonText0, FColorNames.Get("UI.ButtonBase"), "Button004.png", buttonSize, press0, buttonText1, FColorNames.Get("UI.ButtonBase"), "Button004.png", buttonSize, press1, returnPress, escapePress);
	}

	public void SetupDoubleButton(string buttonText0, Color buttonForegroundColor0, string buttonBackgroundName0, Vector2 buttonSize0, System.Action press0, string buttonText1, Color buttonForegroundColor1, string buttonBackgroundName1, Vector2 buttonSize1, System.Action press1, System.Action returnPress, System.Action escapePress) {
		mButton0 =	new FUIButton(Name+ ".Button0");
		mButton0.SetBackground(buttonBackgroundName0);
		mButton0.SetForegroundColor(buttonForegroundColor0);
		mButton0.SetLabelColor(buttonForegroundColor0);
		mButton0.SetText(buttonText0, "DefaultStyle", 36f, 8f);
		mButton0.AddHandleRelease(HandleButton0Release);
		mButton0Size =	buttonSize0;
		
		if (FInputManager.GamepadMode) {
			mButton0Controller =	new FSprite(Name + ".Button0Controller", FInputManager.Instance.GetGlyph(RewiredConsts.Action.Select, FInputManager.RewiredPlayerForHumanPlayerA, RequiredInputMapCategoryID));
			mButton0Controller.SetParent(mButton0);
		}
		
		if (press0 != null) {
			mButton0Press +=	press0;
		}
		
		mButton1 =	new FUIButton(Name+ ".Button0");
		mButton1.SetBackground(buttonBackgroundName1);
		mButton1.SetForegroundColor(buttonForegroundColor1);
		mButton1.SetLabelColor(buttonForegroundColor1);
		mButton1.SetText(buttonText1, "DefaultStyle", 36f, 8f);
		mButton1.AddHandleRelease(HandleButton1Release);
		mButton1Size =	buttonSize1;

		if (FInputManager.GamepadMode) {
			// Button 1 shows the Cancel glyph, matching HandleGamepadEvent, which routes Cancel to
			// button 1.
			mButton1Controller =	new FSprite(Name + ".Button1Controller", FInputManager.Instance.GetGlyph(RewiredConsts.Action.Cancel, FInputManager.RewiredPlayerForHumanPlayerA, RequiredInputMapCategoryID));
			mButton1Controller.SetParent(mButton1);
		}
		
		if (press1 != null) {
			mButton1Press +=	press1;
		}

		mReturnPress =	returnPress;
		mEscapePress =	escapePress;
	}

	public void SetButton0Text(string text) {
		if (mButton0 != null) {
			mButton0.SetText(text);
		}
	}
	
	/// <summary>
	/// With two buttons, Layout uses these alignments only when both buttons have one; otherwise
	/// both fall back to the default placement.
	/// </summary>
	public void SetButton0Aligment(Vector2 size, Vector2 offset, InnerDock dock) {
		mButton0Alignment =	new FNodeAlignment();
		mButton0Alignment.Size = size;
		mButton0Alignment.Offset = offset;
		mButton0Alignment.Dock = dock;
	}
	
	public void SetButton1Aligment(Vector2 size, Vector2 offset, InnerDock dock) {
		mButton1Alignment =	new FNodeAlignment();
		mButton1Alignment.Size = size;
		mButton1Alignment.Offset = offset;
		mButton1Alignment.Dock = dock;
	}
	
	public void SetButton1Background(string background) {
		if (mButton1 != null) {
			mButton1.SetBackground(background);
		}
	}
	
	/// <summary>
	/// Visibility also drives TurnOnSpinner's choice of margin.
	/// </summary>
	public void SetButton0Visible(bool visible) {
		if (mButton0 != null) {
			mButton0.Visible = visible;
			mButton0.Enable(visible, false);
		}
	}

	public void SetupBugAndOptionButton() {
		mBugButton =	new FUIButton("OkDialogBugButton");
		mBugButton.SetBackground("ButtonBug.png");
		mBugButton.AddHandleRelease(HandleBugButton);
		
		mOptionButton =	new FUIButton("OkDialogOptionButton");
		mOptionButton.SetBackground("ButtonMenu.png");
		mOptionButton.AddHandleRelease(HandleOptionButton);
	}

	/// <summary>
	/// Copies the current delegate values. Handlers subscribed to Button0Press or Button1Press
	/// afterwards are not picked up by Return or Escape.
	/// </summary>
	public void SetupDefaultKeyActions() {
		mReturnPress =	mButton0Press;
		mEscapePress =	mButton1Press;
	}

	public void SetupKeyActions(System.Action returnPress, System.Action escapePress) {
		if (mDialog != null) {
			mReturnPress =	returnPress;
			mEscapePress =	escapePress;
		}
	}
	
	/// <summary>
	/// A null visual is ignored and keeps any earlier one.
	/// </summary>
	public void SetupVisual(FNode visualNode, Vector2 visualSize, Vector2 visualOffset) {
		if (visualNode == null) {
			return;
		}
		mVisualNode = visualNode;
		mVisualSize = visualSize;
		mVisualOffset = visualOffset;
	}
	
	/// <summary>
	/// Docks the full-screen collider and the dialog first, then the background, visual, title,
	/// buttons, body, bug and option buttons, and finally the border. Every piece except the
	/// collider and dialog is skipped if its setup was never called.
	/// </summary>
	public void Layout() {
		mScreenCollider.DockInside(this, InnerDock.Middle, Futile.Screen.Size, 0f ,0f);
		
		mDialog.DockInside(this, InnerDock.Middle, mSize, 0f, 0f);
		mDialog.ClipToExtents =	ClipContents;
		
		if (mBackground != null) {
			mBackground.SetParent(mDialog);
			mBackground.DockInside(mDialog, InnerDock.TopLeft, new Vector2(mSize.x, mSize.y), 0f, 0f);
		}
		
		if (mVisualNode != null) {
			mVisualNode.SetParent(mDialog);
			mVisualNode.DockInside(mDialog, InnerDock.Middle, mVisualSize, mVisualOffset.x, mVisualOffset.y);
		}
		
		// Title height is point size plus 8: with 72 it is 80; width is the inner width, e.g. 736.
		Vector2 titleSize =	new Vector2(mSize.x - mBorderMargin * 2, mTitlePointSize + 8);
		
		if (mTitleLabel != null) {
			mTitleBackground.SetParent(mDialog);
			mTitleBackground.DockInside(mDialog, InnerDock.TopLeft, titleSize, 0f, -mBorderMargin);

			mTitleLabel.SetParent(mDialog);
			mTitleLabel.DockInside(mTitleBackground, InnerDock.Middle, titleSize, 0f, 0f);
		}
		
		float controllerIconRatio =	0.5f; // Half the size of the button.

		if (mButton0 != null && mButton1 != null) {
			mButton0.SetParent(mDialog);
			mButton1.SetParent(mDialog);

			Vector2 button0ControllerIconSize;
			Vector2 button1ControllerIconSize;
			
			if (mButton0Alignment != null && mButton1Alignment != null) {
				mButton0.DockInside(mDialog, mButton0Alignment.Dock, mButton0Alignment.Size, mButton0Alignment.Offset.x, mButton0Alignment.Offset.y);
				mButton1.DockInside(mDialog, mButton1Alignment.Dock, mButton1Alignment.Size, mButton1Alignment.Offset.x, mButton1Alignment.Offset.y);

				// Glyph side is half the button height, floored: 96 gives 48.
				button0ControllerIconSize =	new Vector2(Mathf.FloorToInt(mButton0Alignment.Size.y * controllerIconRatio), Mathf.FloorToInt(mButton0Alignment.Size.y * controllerIconRatio));
				button1ControllerIconSize =	new Vector2(Mathf.FloorToInt(mButton1Alignment.Size.y * controllerIconRatio), Mathf.FloorToInt(mButton1Alignment.Size.y * controllerIconRatio));
			} else if (mTwoButtonRows) {
				// Button 1 sits on the bottom margin, and button 0 above it by button 1's height
				// plus 1.5 margins. With a 96 height and margin 32 that is 96 + 48 = 144.
				mButton1.DockInside(mDialog, InnerDock.BottomLeft, mButton1Size, 0f, mBorderMargin);
				mButton0.DockInside(mDialog, InnerDock.BottomLeft, mButton0Size, 0f, mButton1Size.y + 1.5f * mBorderMargin);

				button0ControllerIconSize =	new Vector2(Mathf.FloorToInt(mButton0Size.y * controllerIconRatio), Mathf.FloorToInt(mButton0Size.y * controllerIconRatio));
				button1ControllerIconSize =	new Vector2(Mathf.FloorToInt(mButton1Size.y * controllerIconRatio), Mathf.FloorToInt(mButton1Size.y * controllerIconRatio));
			} else {
				// Side by side, the offsets are plus and minus (margin + width / 2). For 300-wide
				// buttons and margin 32, button 0 gets x 182 and button 1 gets -182.
				mButton0.DockInside(mDialog, InnerDock.BottomLeft, mButton0Size, mBorderMargin + mButton0Size.x / 2f, mBorderMargin);
				mButton1.DockInside(mDialog, InnerDock.BottomLeft, mButton1Size, -mBorderMargin - mButton1Size.x / 2f, mBorderMargin);

				button0ControllerIconSize =	new Vector2(Mathf.FloorToInt(mButton0Size.y * controllerIconRatio), Mathf.FloorToInt(mButton0Size.y * controllerIconRatio));
				button1ControllerIconSize =	new Vector2(Mathf.FloorToInt(mButton1Size.y * controllerIconRatio), Mathf.FloorToInt(mButton1Size.y * controllerIconRatio));
			}

			if (mButton0Controller != null) {
				// The glyph sits 20 units in from the button's middle-left.
				mButton0Controller.DockInside(mButton0, InnerDock.MiddleLeft, button0ControllerIconSize, 20f, 0f);
			}

			if (mButton1Controller != null) {
				mButton1Controller.DockInside(mButton1, InnerDock.MiddleLeft, button1ControllerIconSize, 20f, 0f);
			}
		} else if (mButton0 != null) {
			mButton0.SetParent(mDialog);

			Vector2 button0ControllerIconSize;

			if (mButton0Alignment != null) {
				mButton0.DockInside(mDialog, mButton0Alignment.Dock, mButton0Alignment.Size, mButton0Alignment.Offset.x, mButton0Alignment.Offset.y);

				button0ControllerIconSize =	new Vector2(Mathf.FloorToInt(mButton0Alignment.Size.y * controllerIconRatio), Mathf.FloorToInt(mButton0Alignment.Size.y * controllerIconRatio));
			} else {
				mButton0.DockInside(mDialog, InnerDock.BottomLeft, mButton0Size, 0f, mBorderMargin);

				button0ControllerIconSize =	new Vector2(Mathf.FloorToInt(mButton0Size.y * controllerIconRatio), Mathf.FloorToInt(mButton0Size.y * controllerIconRatio));
			}

			if (mButton0Controller != null) {
				mButton0Controller.DockInside(mButton0, InnerDock.MiddleLeft, button0ControllerIconSize, 20f, 0f);
			}
		}

		if (mBodyLabel != null) {
			mBodyLabel.SetParent(mDialog);
			// Automatic body area example: 800x600 with margin 32 gives 736x536. A 72-point title
			// removes 72 + 8 + 32 = 112, giving a height of 424 and a y offset of -144. A 96-high
			// button removes 128 more, giving 296. Only mButton0Size.y is subtracted, whatever the
			// button arrangement.
			if (mBodySize.x < 0f) {
				Vector2 bodySize =	new Vector2(mSize.x - mBorderMargin * 2, mSize.y - mBorderMargin * 2);
				float bodyOffsetY =	-mBorderMargin;
				
				if (mTitleLabel != null) {
					bodySize.y -= mTitlePointSize + 8 + mBorderMargin;
					bodyOffsetY -= mTitlePointSize + 8 + mBorderMargin;
				}
				
				if (mButton0 != null) {
					bodySize.y -= mButton0Size.y + mBorderMargin;
				}
				
				mBodyLabel.DockInside(mDialog, InnerDock.TopLeft, bodySize, 0f, bodyOffsetY);
			} else {
				mBodyLabel.DockInside(mDialog, mBodyDock, mBodySize, mBodyOffset.x, mBodyOffset.y);
			}
		}

		if (mBugButton != null) {
			mBugButton.SetParent(mDialog);
			// The bug and option buttons are 64x64 and sit outside the dialog's top-right corner.
			// The option button is offset 96 lower.
			mBugButton.DockOutside(mDialog, OuterDock.TopRight, new Vector2(64f, 64f), 8f, 0f);
		}

		if (mOptionButton != null) {
			mOptionButton.SetParent(mDialog);
			mOptionButton.DockOutside(mDialog, OuterDock.TopRight, new Vector2(64f, 64f), 8f, -96f);
		}

		if (mBackgroundBorder != null) {
			mBackgroundBorder.SetParent(mDialog);
			// The border is 16 units shorter than the dialog.
			mBackgroundBorder.DockInside(mDialog, InnerDock.TopLeft, new Vector2(mSize.x, mSize.y - 16), 0f, 0f);
		}
	}
	
	/// <summary>
	/// Call this after all Setup calls. MarkDirtyRecursive follows Layout so the new docking
	/// reaches every child.
	/// </summary>
	public void Finish() {
		Layout();
		MarkDirtyRecursive();
		mFinalized =	true;
	}

	/// <summary>
	/// Pause on add and resume on removal are paired, so each shown dialog holds one pause request.
	/// </summary>
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();

		TransitionIn(mDialog);
		
		if (FApp.World != null) {
			FApp.World.RequestPauseGame(false);
		}
	}
	
	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();
		
		if (FApp.World != null) {
			FApp.World.RequestResumeGame();
		}
	}

	/// <summary>
	/// Runs the callback and closes without checking mAllowUserInput or playing a sound.
	/// </summary>
	protected void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch) {
		if (mColliderAcceptInput) {
			if (mScreenColliderPress != null) {
				mScreenColliderPress();
			}

			TransitionOut(mDialog);
		}
	}
	
	protected override void HandleUpdate() {
		base.HandleUpdate();
	}

	/// <summary>
	/// Each consumed event returns at once, so one event triggers at most one action. Select always
	/// goes to the button 0 path, which closes the dialog even if no button 0 was set up. Cancel
	/// goes to button 1 if it exists, otherwise to the Escape path.
	/// </summary>
	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e) {
		base.HandleGamepadEvent(deltaTime, e);

		if (e == null) {
			return;
		}
		
		if (e.ConsumeMatchingGamepadEvent(this, (int)RewiredConsts.Action.Select, down: true, initialOnly: false)) {
			HandleButton0Release(null);

			return;
		}

		if (e.ConsumeMatchingGamepadEvent(this, (int)RewiredConsts.Action.Cancel, down: true, initialOnly: false)) {
			if (mButton1 != null) {
				HandleButton1Release(null);
			} else {
				HandleEscapeKeyPress();
			}
			
			return;
		}
	}
	
	public override void HandleKeyEvent(float deltaTime, FKeyEvent e) {
		if (e == null) {
			return;
		}
		
		// Return closes the dialog even when no return action is set.
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Return, EventModifiers.None, down: true, initialOnly: false)) {
			HandleReturnKeyPress();
			
			return;
		}
			
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, down: true, initialOnly: false)) {
			HandleEscapeKeyPress();

			return;
		}
	}
	
	protected void HandleBugButton(FUIButton button) {
		FPluginRelay.ReportBug();
	}

	/// <summary>
	/// Pushes the options page over this one; this dialog stays open.
	/// </summary>
	protected void HandleOptionButton(FUIButton button) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageOptions, true, false);
	}
	
	/// <summary>
	/// Closes without running any callback or sound.
	/// </summary>
	public void Close() {
		TransitionOut(mDialog);
	}

	/// <summary>
	/// The handler checks the gate and plays the sound, then delegates. The public DoButton0Action
	/// skips both, so code can trigger the action directly.
	/// </summary>
	protected void HandleButton0Release(FUIButton button) {
		if (!mAllowUserInput) {
			return;
		}

		if (PlaySounds) {
			FApp.SoundManager.PlaySoundSet("UIButton");
		}

		DoButton0Action();
	}

	public void DoButton0Action() {
		if (mButton0Press != null) {
			mButton0Press();
		}
		
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// The sound plays only when an action exists, but the dialog closes either way.
	/// </summary>
	protected void HandleReturnKeyPress() {
		if (!mAllowUserInput) {
			return;
		}

		if (mReturnPress != null) {
			if (PlaySounds) {
				FApp.SoundManager.PlaySoundSet("UIButton");
			}
			
			mReturnPress();
		}

		TransitionOut(mDialog);
	}
	
	protected void HandleButton1Release(FUIButton button) {
		if (!mAllowUserInput) {
			return;
		}

		if (PlaySounds) {
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
		
		DoButton1Action();
	}

	public void DoButton1Action() {
		if (mButton1Press != null) {
			mButton1Press();
		}
		
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// Priority is the explicit escape action, then the AndroidBackButton target, then closing
	/// alone. With SetupSingleButton and AndroidBackButton set to Button0, Escape runs button 0's
	/// callback.
	/// </summary>
	protected void HandleEscapeKeyPress() {
		if (!mAllowUserInput) {
			return;
		}

		if (mEscapePress != null) {
			if (PlaySounds) {
				FApp.SoundManager.PlaySoundSet("UIButton");
			}

			mEscapePress();
		} else if (AndroidBackButton == AndroidBackButtonType.Button0) {
			if (PlaySounds) {
				FApp.SoundManager.PlaySoundSet("UIButton");
			}

			if (mButton0Press != null) {
				mButton0Press();
			}
		}  else  if (AndroidBackButton == AndroidBackButtonType.Button1) {
			if (PlaySounds) {
				FApp.SoundManager.PlaySoundSet("UIButton");
			}

			if (mButton1Press != null) {
				mButton1Press();
			}
		}

		TransitionOut(mDialog);
	}

	protected void HandleScreenPress(FUICollider collider, FTouch touch) {
		Flash();
	}

	/// <summary>
	/// Flashes only when button 0 exists and is on stage.
	/// </summary>
	protected void Flash() {
		if (mButton0 != null && mButton0.OnStage) {
			mButton0.Flash(1, 0.2f);
		}
	}
	
	/// <summary>
	/// Builds the spinner once; further calls do nothing until TurnOffSpinner clears it. The
	/// spinner box is 64 wide around the centre. Vertically it runs from 32 + margin to margin - 32
	/// above the bottom: with a visible button, 224 and 160.
	/// </summary>
	public void TurnOnSpinner() {
		if (mSpinner == null) {
			mSpinner =	new FUISpinner();
			if (mSpinner != null) {
				mSpinner.InitializeSpinner();
				mSpinner.SetParent(mDialog);
				int margin =	(mButton0 != null && mButton0.Visible) ? 192 : 128;
				mSpinner.DockCustom(mDialog, HorizSide.Center, -32f, mDialog, HorizSide.Center, 32f, mDialog, VertSide.Bottom, 32f + margin, mDialog, VertSide.Bottom, -32f + margin);
			}
		}
	}
	
	public void TurnOffSpinner() {
		FNode.Cleanup(mSpinner);
		// Clearing the reference lets TurnOnSpinner build a new spinner later.
		mSpinner = null;
	}

	/// <summary>
	/// Drops every button, Return and Escape callback, including ones added through the public
	/// events. The screen collider action is kept.
	/// </summary>
	public void ClearActions() {
		mButton0Press = null;
		mButton1Press = null;
		mReturnPress = null;
		mEscapePress = null;
	}

	/// <summary>
	/// Disabling blocks the button, key and gamepad paths but not the screen collider.
	/// </summary>
	public void EnableUserInput(bool enabled) {
		mAllowUserInput =	enabled;
	}
}
