/*
 * A button whose label shares space with a controller prompt glyph for one input action. In
 * gamepad mode the glyph is shown and the label squeezed to the west; otherwise the glyph is
 * removed and the label recentred, driven by input-manager callbacks registered only while on
 * stage. AllocateStandard builds the common styled variant with localised text.
 */
using System;
using UnityEngine;

public class FUIGlyphButton : FUIButton {
	public static FUIGlyphButton AllocateStandard(string name, string stringID, int actionID, Action<FUIButton> onRelease) {
		var button = new FUIGlyphButton(name, actionID);
		button.SetBackground("Button001.png");
		button.SetForegroundColor(FColorNames.Get("UI.ButtonBase"));
		button.SetLabelColor(FColorNames.Get("UI.ButtonBase"));
		if(onRelease != null) {
			button.AddHandleRelease(onRelease);
		}
		// If localisation gives nothing, the string ID itself becomes the text, so a missing entry
		// shows its key.
		string text = FLoc.GetString(stringID, quiet : false);
		text = string.IsNullOrEmpty(text) ? stringID : text;
		button.SetText(text, "DefaultStyle", 36, 8);
		return button;
	}
	
	protected int mPromptActionID = -1;
	protected int mBorderMargin = 16;
	protected Vector2 mPromptGlyphSize = new Vector2(48, 48);
	protected FSprite mPromptGlyph;

	public FUIGlyphButton(string name, int promptActionID) : base(name) {
		this.mPromptActionID = promptActionID;
		// The initial glyph is for human player A; OnPromptArtChanged later uses the owning
		// player's Rewired player.
		this.mPromptGlyph = new FSprite(this.Name + ".PromptGlyph", FInputManager.Instance.GetGlyph(this.mPromptActionID, FInputManager.RewiredPlayerForHumanPlayerA));
	}

	/// <summary>
	/// The new size is used from the next ShowPrompt call.
	/// </summary>
	public void SetPromptGlyphSize(Vector2 size) {
		this.mPromptGlyphSize = size;
	}
	
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();

		FInputManager.AddOnInputModeChanged(this.OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(this.OnPromptArtChanged);
		this.OnInputModeChanged(FInputManager.GamepadMode);
		this.OnPromptArtChanged();
	}
	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();

		FInputManager.RemoveOnInputModeChanged(this.OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(this.OnPromptArtChanged);
	}

	public void OnInputModeChanged(bool gamepadMode) {
		if(!gamepadMode) {
			this.HidePrompt();
		} else {
			this.ShowPrompt();
		}
	}
	/// <summary>
	/// A missing world, player or Rewired player leaves the current sprite unchanged.
	/// </summary>
	public void OnPromptArtChanged() {
		FWorld world = FApp.World;
		if(world == null) {
			return;
		}
		FPlayer player = world.GetPlayer(this.OwnerPlayerID);
		if(player == null) {
			return;
		}

		Rewired.Player rewiredPlayer = player.RewiredPlayer;
		if(rewiredPlayer == null) {
			return;
		}

		this.mPromptGlyph.SetSprite(FInputManager.Instance.GetGlyph(this.mPromptActionID, rewiredPlayer));
	}

	public void ShowPrompt() {
		this.OnPromptArtChanged();

		this.mPromptGlyph.SetParent(mScalableContents);
		this.mPromptGlyph.DockInside(mScalableContents, FNode.InnerDock.East, this.mPromptGlyphSize, this.mBorderMargin, 0);
		// Label width subtracts both margins, the glyph and half a margin: a 300 by 80 button with
		// the 48 glyph gives 300 - 32 - 48 - 8 = 212 by 48.
		Vector2 textSize = new Vector2(
			this.Extents.width - this.mBorderMargin * 2 - this.mPromptGlyphSize.x - this.mBorderMargin/2,
			this.Extents.height - this.mBorderMargin * 2
		);
		this.mLabel.DockInside(mScalableContents, FNode.InnerDock.West, textSize, -this.mBorderMargin, 0);
	}

	public void HidePrompt() {
		this.mPromptGlyph.Unparent();
		// Without the glyph the label is centred in the button minus both margins, 268 by 48 for
		// the same 300 by 80 button.
		Vector2 textSize = new Vector2(
			this.Extents.width - this.mBorderMargin * 2,
			this.Extents.height - this.mBorderMargin * 2
		);
		this.mLabel.DockInside(mScalableContents, FNode.InnerDock.Center, textSize, 0, 0);
	}
}
