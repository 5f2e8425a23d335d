/*
 * A modal text-entry dialog node. The constructor builds every child: a screen-wide collider,
 * background, title bar, optional randomize button, text field, instruction label and OK button.
 * Layout must then be called to size and place them; on its first call it also puts the default
 * text into the field. Results leave through the one callback given to SetHandleDone, as the text
 * plus a bool: OK and Return send the entered text with false, Escape sends it with true, and the
 * title bar's close button sends an empty string with true. A tap on the screen collider calls
 * Close, which detaches the panel and drops the callback without calling it.
 */
using System;
using UnityEngine;

public class FPanelTextEntry : FNode
{	
	protected FUICollider mScreenCollider;
	
	protected FUICollider mBackgroundCollider;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FSlicedSprite mTextBackground;
	protected FTextEntry mText;
	/// <summary>
	/// Set in the constructor and cleared by the first Layout, so the default text goes in exactly
	/// once. Later Layout calls keep whatever is in the field, but a SetText made before the first
	/// Layout is replaced by the default.
	/// </summary>
	protected bool mNeedToSetDefaultText;
	protected FLabel mInstruction;
    protected FUIButton mRandomizeButton;
	protected FUIButton mOkButton;
	
    public Vector2 Size
    {
        get
        {
            return mSize;
        }
    }
	
	public FPanelTextEntry(string titleString, string defaultTextString, string instructionString, bool showRandomButton, FKeyboardOptions keyboardOptions, 
	                       int maxInputLength) : base("FPanelTextEntry")
	{
		mDefaultTextString = defaultTextString;
		mInstructionString = instructionString;
		mScreenCollider = new FUICollider(Name + ".ScreenCollider", false);
		mScreenCollider.SetParent(this);
		mScreenCollider.AddSignalPress(HandleScreenCollider);
		
		mBackgroundCollider = new FUICollider(Name + ".Collider", false);
		mBackgroundCollider.SetParent(this);
		mBackgroundCollider.ExpandToFill(this);
		
		mBackground = new FSlicedSprite(Name + ".Background", "Dialog002.png");
		mBackground.SetParent(this);
		
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(titleString);
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(this);

		// The Randomize button has a fixed size, so it's not localized at this time.
        if (showRandomButton && FLoc.UILanguageShort == "en")
        {
			mRandomizeButton = new FUIButton(Name + ".RandomizeButton");
			mRandomizeButton.SetParent(this);
			mRandomizeButton.SetBackground("BlackSquare.png");
			mRandomizeButton.AddHandleRelease(HandleRandomizeButton);
			
			const int buttondim = 72;
			const int padding = 16;
			
			// This placement is provisional, because Layout docks the button again beside the text
			// box.
			mRandomizeButton.DockInside(this, InnerDock.TopRight, new Vector2(buttondim, buttondim), -padding, -padding);
        }
		
		mTextBackground = new FSlicedSprite("WhiteSquare.png");
		mTextBackground.Color = FColorNames.Get("DarkGray");
		mTextBackground.SetParent(this);
		
		mText = new FTextEntry(Name + ".TextEntry", "DefaultStyle", 72, 
                               HorizSide.Left, VertSide.Bottom, maxInputLength, false, true);
		mText.SetParent(this);
        mText.KeyboardOptions = keyboardOptions;
		
		mNeedToSetDefaultText = true;

		mInstruction = new FLabel(Name + ".Instruction", "DefaultStyle", mInstructionString, 36, true, true, false);
		mInstruction.SetParent(this);
        mInstruction.Color = FColorNames.Get("UI.Emphasis");
		mInstruction.Wrap = true;
		mInstruction.Justify(Sides.Left, Sides.Center);

		mOkButton = new FUIButton(Name + ".CloseButton");
		mOkButton.SetBackground("Button001.png");
        mOkButton.SetForegroundColor(FColorNames.Get("UI.Title"));
        mOkButton.SetLabelColor(FColorNames.Get("UI.Title"));
		mOkButton.SetText(FLoc.GetString("OkButton"), "DefaultStyle", 36, 8);
		mOkButton.AddHandleRelease(HandleButtonOk);
		mOkButton.SetParent(this);
		
		SepiaUnder = true;
	}

	public void Layout()
	{
		const int padding = 24;
		
		// The collider is twice the screen size and centred on the panel, so it covers the whole
		// screen as long as the panel's centre is on screen. Its press handler closes the dialog.
		mScreenCollider.DockInside(this, InnerDock.MiddleCenter, Futile.Screen.Size * 2, 0, 0);

		mSize = new Vector2(768, 512);
		
		Vector2 titlebarsize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
		
		Vector2 textbgsize = new Vector2(mSize.x - padding * 4, 96);
		if (mRandomizeButton != null)
		{
			// Makes room for the 72-pixel button plus one padding gap. The width is 768 - 96 = 672
			// without the button and 576 with it.
			textbgsize.x -= 72 + padding;
		}

		// Bottom row: OK button at the bottom. Instruction text occupying the remaining space between the textbox and the Ok button
		// The first row is a fixed height. The remaining size collapses around it.
		Vector2 okbuttonsize = new Vector2(300, 96);
		// The height is what remains after the 32 bottom margin, the OK button, a 32 gap, the 160
		// offset used for the text box and the text box itself. That gives 512 - 32 - 96 - 32 -
		// 160 - 96 = 96 pixels.
		Vector2 instructionsize = new Vector2(mSize.x - padding * 4, mSize.y - 32 - okbuttonsize.y - 32 - 160 - textbgsize.y);

		mBackground.DockInside(this, InnerDock.MiddleCenter, mSize, 0, 0);
		mTitleBar.Layout(titlebarsize);
		mTitleBar.DockInside(this, InnerDock.TopCenter, titlebarsize, 0, -mTitleBar.ExteriorMargin);
		// 48 pixels in from the left and 160 down from the top. The 160 must match the term
		// subtracted for instructionsize above.
		mTextBackground.DockInside(this, InnerDock.TopLeft, textbgsize, padding * 2, -160);
		mText.DockInside(mTextBackground, InnerDock.MiddleCenter, textbgsize, 0, 0);
		if (mRandomizeButton != null)
		{
            const int buttondim = 72;

			// Sits 24 to the right of the 576-wide text box: 48 + 576 + 24 + 72 = 720, which
			// leaves a 48-pixel right margin in the 768-wide panel.
			mRandomizeButton.DockOutside(mTextBackground, OuterDock.TopRight, new Vector2(buttondim, buttondim), padding, 0);
		}

		mOkButton.DockInside(this, InnerDock.BottomCenter, okbuttonsize, 0, 32);
		mInstruction.DockOutside(mOkButton, OuterDock.TopCenter, instructionsize, 0, 0);
		
		if (mNeedToSetDefaultText)
		{
			mNeedToSetDefaultText = false;
			mText.SetText(mDefaultTextString, false);
		}
	}
	
	public void SetText(string text)
	{
		mText.SetText(text, false);
	}
	
	/// <summary>
	/// Does nothing when no callback is set, for example after Close.
	/// </summary>
	protected void HandleButtonOk(FUIButton button)
	{
		if (mHandleDone != null && mText != null)
		{
			mHandleDone(mText.Text, false);
		}
	}

	/// <summary>
	/// Only Escape and Return are consumed here; every other key event is left for other handlers.
	/// </summary>
	public override void HandleKeyEvent (float deltaTime, FKeyEvent e)
	{
		if (e == null)
		{
			return;
		}
		
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
		{
			if (mHandleDone != null)
			{
				mHandleDone(mText.Text, true);
			}
			return;
		}
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Return))
		{
			if (mHandleDone != null)
			{
				mHandleDone(mText.Text, false);
			}
			return;
		}
	}

    protected void HandleRandomizeButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mText.SetText(FApp.NameGenerator.GetName(), false);
    }
	
	/// <summary>
	/// Wired to the title bar's close button. It reports an empty string rather than the typed
	/// text.
	/// </summary>
	protected void CloseDialog()
	{
		if (mHandleDone != null)
		{
			mHandleDone("", true);
		}
	}
	
	public void HandleScreenCollider(FUICollider collider, FTouch touch)
	{
		Close();
	}
	
	/// <summary>
	/// The callback is cleared after detaching, so no later key or button press on this panel
	/// reaches the old callback.
	/// </summary>
	public void Close()
	{
		Unparent();
		mHandleDone = null;
	}
	
	/// <summary>
	/// Assignment replaces any earlier handler instead of adding to it.
	/// </summary>
	public void SetHandleDone(System.Action<string, bool> d)
	{
		mHandleDone = d;
	}
	
	protected event System.Action<string, bool> mHandleDone;
	protected Vector2 mSize = Vector2.zero;
	protected string mDefaultTextString = "";
	protected string mInstructionString = "";
}
