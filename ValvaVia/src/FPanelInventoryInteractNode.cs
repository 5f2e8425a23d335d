/*
 * An interaction prompt that can be clicked or triggered from a gamepad. It builds two alternative
 * views: a standard button for mouse and keyboard, and a controller node holding a glyph and a
 * label. Only one of the two is attached at a time, and the input mode decides which. While the
 * node is on stage it listens for input-mode and prompt-art changes and stops listening when it
 * leaves. Releasing the button plays a sound and then runs the supplied callback.
 */
using System;
using UnityEngine;
using Rewired;

#pragma warning disable 414

public class FPanelInventoryInteractNode : FNode
{
	/// <summary>
	/// Read only in HandleButtonRelease; when false, the "UIButton" sound set is skipped but the
	/// callback still runs.
	/// </summary>
	public bool PlayInteractAudio { get; set; } = true;
	
	protected FUIButton mButton;
	protected FNode mControllerNode;
	protected FSlicedSprite mControllerNodeBackground;
	protected FSprite mControllerGlyph;
	protected FLabel mControllerLabel;
	protected Action mOnInteract;
	/// <summary>
	/// Passed to GetSmallGlyph to choose the controller glyph sprite; the constructor always
	/// replaces the -1 default.
	/// </summary>
	protected int mGamepadActionID = -1;
	
	public FPanelInventoryInteractNode(string stringEntryID, int gamepadActionID, Action onInteract, bool showControllerNodeBackground = false) : base("InteractNode")
	{
		mGamepadActionID = gamepadActionID;
		
		// The controller node is sized to fill this node but is not attached here;
		// OnInputModeChanged attaches it when gamepad mode is on.
		mControllerNode = new FNode(Name + ".ControllerNode");
		mControllerNode.ExpandToFill(this, 0.0f, 0.0f);
		
		if (showControllerNodeBackground)
		{
			mControllerNodeBackground = new FSlicedSprite(Name + ".ControllerNodeBackground", "Button004.png");
			mControllerNodeBackground.SetParent(mControllerNode);
			mControllerNodeBackground.ExpandToFill(mControllerNode, 0.0f, 0.0f);
		}
		
		// the label displays interaction text
		mControllerLabel = new FLabel(
			Name + ".Node.Label",
			"DefaultStyle",
			FLoc.GetString(stringEntryID),
			36.0f,
			true,
			true,
			false);
		mControllerLabel.Color = FColorNames.Get("UI.ButtonBase");
		mControllerLabel.JustificationX = FNode.Sides.Left;
		mControllerLabel.SetParent(mControllerNode);
		
		// the glyph displays which key represents the action that led to the interaction
		mControllerGlyph = new FSprite();
		mControllerGlyph.SetParent(mControllerNode);
		
		// the keyboard button handles mouse clicks when not in gamepad mode
		mButton = FUI.Buttons.AllocateStandardButton(Name + ".Button", stringEntryID, HandleButtonRelease);
		mButton.SetBackground("Button004.png");
		mButton.SetParent(this);
		mButton.ExpandToFill(this, 0.0f, 0.0f);
		
		// A null callback leaves mOnInteract null, and HandleButtonRelease checks for that before
		// invoking.
		if (null != onInteract)
		{
			mOnInteract = onInteract;
		}
	}
	
	protected void HandleButtonRelease(FUIButton button)
	{
		if (true == PlayInteractAudio)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
		
		if (null != mOnInteract)
		{
			mOnInteract();
		}
	}
	
	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		
		Vector2 nodeSize = Extents.size;
		int glyphMarginX = 24;
		int labelMarginX = 12;
		// The glyph is square, with its side equal to the node height minus twice its margin. For
		// example, a 400x100 node gives a 52x52 glyph, and the label gets 400-52-24-24 = 300 wide
		// by 100-24 = 76 high.
		Vector2 glyphSize = new Vector2(nodeSize.y - (glyphMarginX * 2), nodeSize.y - (glyphMarginX * 2));
		Vector2 labelSize = new Vector2(nodeSize.x - glyphSize.x - glyphMarginX - (labelMarginX * 2), nodeSize.y - (labelMarginX * 2));
		
		mControllerGlyph.DockInside(mControllerNode, InnerDock.Left, glyphSize, glyphMarginX);
		mControllerLabel.DockInside(mControllerNode, InnerDock.Right, labelSize, -labelMarginX);
	}
	
	/// <summary>
	/// After this runs, exactly one of the button and the controller node is a child of this node.
	/// </summary>
	protected void OnInputModeChanged(bool gamepad)
	{
		if (true == gamepad)
		{
			mButton.Unparent();
			mControllerNode.SetParent(this);
		}
		else
		{
			mButton.SetParent(this);
			mControllerNode.Unparent();
		}
	}
	
	protected void OnPromptArtChanged()
	{
		// The glyph is always looked up for player 1. If the world, that player or its Rewired
		// player is missing, the current sprite is kept.
		FWorld world = FApp.World;
		if (null == world)
		{
			return;
		}
		
		FPlayer player = world.GetPlayer(1);
		if (null == player)
		{
			return;
		}
		
		var rewiredPlayer = player.RewiredPlayer;
		if (null == rewiredPlayer)
		{
			return;
		}
		
		string glyphAssetName = FInputManager.Instance.GetSmallGlyph(mGamepadActionID, rewiredPlayer);
		// A returned "BlackSquare.png" is not applied, so the previously set glyph stays.
		if (glyphAssetName == "BlackSquare.png")
		{
			return;
		}
		
		mControllerGlyph.SetSprite(glyphAssetName);
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
		
		// Both handlers run once here so the node matches the current mode and glyph as soon as it
		// is added.
		OnInputModeChanged(FInputManager.GamepadMode);
		OnPromptArtChanged();
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		// These are the same delegates added in HandleAddedToStage, so the subscriptions last only
		// while the node is on stage.
		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
	}
	
	/// <summary>
	/// The controller node has no button of its own, so disabling it only tints it gray.
	/// </summary>
	public void Enable(bool value)
	{
		mButton.Enable(value, false);
		if (true == value)
		{
			mControllerNode.Color = Color.white;
		}
		else
		{
			mControllerNode.Color = Color.gray;
		}
	}
	
	/// <summary>
	/// Both views get the same text, so it is correct whichever one is attached.
	/// </summary>
	public void SetText(string text)
	{
		mControllerLabel.Text = text;
		mButton.SetText(text);
	}
}
