/*
 * Builds a consumable slot button bound to one input action, showing a hotkey glyph or keyboard
 * label, a count and a cooldown shade. The constructor creates the children and Layout sizes them.
 * The stage handlers follow input mode and prompt art changes, and callers push state through
 * SetCount and SetCooldownPercentage.
 */
using System;
using Rewired;
using UnityEngine;

public class FPanelPlayerConsumableButton : FNode
{
	protected FSlicedSprite mBorder;

	protected FUIButton mButton;

	protected FLabel mCount;

	protected FSprite mGlyph;

	protected FLabel mGlyphLabel;

	protected string mHoverStringID;

	protected FSprite mCooldownOverlay;

	protected FSprite mCooldownLeadingEdge;

	public Vector2 Size { get; protected set; }

	public Vector2 ButtonSize { get; protected set; }

	public FPanelPlayer PanelPlayer { get; protected set; }

	public int RewiredActionID { get; protected set; } = -1;


	public Player RewiredPlayer { get; protected set; }

	public FPanelPlayerConsumableButton(FPanelPlayer parent, string name, int rewiredActionID, Player rewiredPlayer, string backgroundSprite, Action<FUIButton> releaseAction, string hoverStringID)
		: base(name)
	{
		PanelPlayer = parent;
		RewiredActionID = rewiredActionID;
		RewiredPlayer = rewiredPlayer;
		mHoverStringID = hoverStringID;
		mButton = new FUIButton(base.Name + ".Button");
		mButton.SetParent(this);
		mButton.AddHandleRelease(releaseAction);
		mButton.SetBackground(backgroundSprite);
		mGlyph = new FSprite(base.Name + ".Glyph", FInputManager.Instance.GetSmallGlyph(RewiredActionID, RewiredPlayer));
		mGlyph.SetParent(mButton);
		// Stays empty when the action has no keyboard hotkey, and an empty label later stops a
		// tooltip from being created.
		string text = "";
		string keyboardHotkey = FInputManager.Instance.GetKeyboardHotkey(RewiredActionID);
		if (!string.IsNullOrEmpty(keyboardHotkey))
		{
			text = FLoc.GetString(keyboardHotkey);
		}
		mGlyphLabel = new FLabel(base.Name + ".KeyboardGlyph", "DefaultStyle", text, 20f);
		mGlyphLabel.Color = FColorNames.Get("UI.Hotkey");
		mGlyphLabel.Justify(Sides.Left, Sides.Bottom);
		mGlyphLabel.SetParent(mButton);
		mCooldownOverlay = new FSprite(base.Name + ".CooldownOverlay", "BlackSquare.png");
		mCooldownOverlay.Alpha = 0.92f;
		mCooldownOverlay.SetParent(mButton);
		mCooldownLeadingEdge = new FSprite(base.Name + ".CooldownLeadingEdge", "WhiteSquare.png");
		mCooldownLeadingEdge.SetParent(mButton);
		mCount = new FLabel(base.Name + ".Count", "DefaultStyle", "", 24f);
		mCount.Justify(Sides.Right, Sides.Bottom);
		mCount.SetParent(mButton);
		mBorder = new FSlicedSprite(base.Name + ".Background", "PlayerPanelOverlayBorder.png");
		mBorder.ExpandToFill(this, 0f, 0f);
		mBorder.SetParent(this);
	}

	public void Layout(Vector2 size)
	{
		Size = size;
		int num = 8;
		// Insets the button by 8 on each side, so for an 80x80 size ButtonSize is 64x64 and the
		// count label box is 16x36.
		ButtonSize = new Vector2(Size.x - num * 2, size.y - num * 2);
		Vector2 vector = new Vector2(48f, 48f);
		Vector2 vector2 = new Vector2(ButtonSize.x - vector.x, 36f);
		Vector2 vector3 = new Vector2(ButtonSize.x, 4f);
		Vector2 buttonSize = ButtonSize;
		mButton.DockInside(this, InnerDock.Center, ButtonSize, 0f, 0f);
		if (FInputManager.GamepadMode)
		{
			mCount.DockInside(mButton, InnerDock.TopRight, vector2, 2f, 2f);
		}
		else
		{
			mCount.DockInside(mButton, InnerDock.TopRight, vector2, 2f, -2f);
		}
		mGlyph.DockInside(mButton, InnerDock.BottomLeft, vector, -2f, -10f);
		mGlyphLabel.DockInside(mButton, InnerDock.BottomLeft, vector2, 3f, -1f);
		mCooldownOverlay.DockInside(mButton, InnerDock.Top, buttonSize, 0f, 0f);
		mCooldownLeadingEdge.DockInside(mCooldownOverlay, InnerDock.Bottom, vector3, 0f, 0f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
		// Calls both handlers right away so a newly staged button matches the current input mode
		// and glyph art without waiting for a change event.
		OnInputModeChanged(FInputManager.GamepadMode);
		OnPromptArtChanged();
	}

	public override void HandleRemovedFromStage()
	{
		// Unsubscribing keeps the input manager from calling back into a button that is off the
		// stage.
		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
		base.HandleRemovedFromStage();
	}

	protected void OnPromptArtChanged()
	{
		mGlyph.SetSprite(FInputManager.Instance.GetSmallGlyph(RewiredActionID, RewiredPlayer));
	}

	protected void OnInputModeChanged(bool gamepad)
	{
		// Branches on FInputManager.GamepadMode: gamepad mode attaches only the glyph and removes
		// any tooltip, and any other mode attaches only the keyboard label.
		if (FInputManager.GamepadMode)
		{
			mGlyph.SetParent(mButton);
			mGlyphLabel.Unparent();
			mButton.Collider.DestroyTooltip();
			return;
		}
		mGlyphLabel.SetParent(mButton);
		mGlyph.Unparent();
		if (!FApp.OnMobile())
		{
			// A tooltip is allocated only once, and only when both a hover string and a hotkey
			// label exist; on mobile it is destroyed instead.
			if (!mButton.Collider.HasTooltip && !string.IsNullOrEmpty(mHoverStringID) && !string.IsNullOrEmpty(mGlyphLabel.Text))
			{
				mButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.Panel, OuterDock.Bottom, HorizSide.Left, FLoc.Format(mHoverStringID, mGlyphLabel.Text));
				mButton.Collider.SetTooltipOffset(0, 16);
			}
		}
		else
		{
			mButton.Collider.DestroyTooltip();
		}
	}

	public void SetRewiredPlayer(Player newPlayer)
	{
		RewiredPlayer = newPlayer;
		// Refreshes the glyph because the glyph lookup takes the player as an argument.
		OnPromptArtChanged();
	}

	public void SetCount(int count)
	{
		mCount.Text = count.ToString();
	}

	public void SetCooldownPercentage(float percentage)
	{
		// Below FUtil.Epsilon the cooldown counts as finished, so the colors reset to white and
		// both overlay sprites are hidden.
		if (percentage < FUtil.Epsilon)
		{
			mButton.Color = Color.white;
			mGlyph.Color = Color.white;
			mCooldownOverlay.Visible = false;
			mCooldownLeadingEdge.Visible = false;
			return;
		}
		mCooldownOverlay.Visible = true;
		mCooldownLeadingEdge.Visible = true;
		Vector2 vector = new Vector2(ButtonSize.x, 4f);
		// Overlay height scales with percentage and its offset is the uncovered height: with
		// ButtonSize.y 64 and 0.25, the overlay is 16 tall and offset by 48, and the 4-tall
		// leading edge is docked at its bottom.
		Vector2 vector2 = new Vector2(ButtonSize.x, ButtonSize.y * percentage);
		float yOffset = ButtonSize.y * (1f - percentage);
		mCooldownOverlay.DockInside(mButton, InnerDock.Bottom, vector2, 0f, yOffset);
		mCooldownLeadingEdge.DockInside(mCooldownOverlay, InnerDock.Bottom, vector, 0f, 0f);
		float num = ((percentage == 0f) ? 1f : 0.8f);
		// Dims the button and glyph to 0.8 of white, with alpha forced back to 1.
		Color color = (Color.white * num).CloneWithNewAlpha(1f);
		mButton.Color = color;
		mGlyph.Color = color;
	}
}
