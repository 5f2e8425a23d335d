/*
 * A selectable button that can show a controller prompt glyph for one input action, optionally
 * with a text label beside the glyph, and that exposes itself through IButtonSelectionInterface.
 * While on stage it tracks input mode: outside gamepad mode the prompt is removed and the
 * background shown, in gamepad mode the background is hidden. The prompt itself is attached only
 * by ShowPrompt, which docks the glyph inside or outside the scalable contents according to
 * DockGlyphOutside and then places the text relative to the glyph.
 */
using UnityEngine;

public class FUIButtonSelection : FUIButton, IButtonSelectionInterface {
	public bool DockGlyphOutside {get;set;}
	/// <summary>
	/// These layout settings are read when ShowPrompt runs, so changes apply from the next
	/// ShowPrompt call.
	/// </summary>
	public FNode.InnerDock PromptGlyphDock {get;set;} = FNode.InnerDock.East;
	public FNode.OuterDock PromptGlyphOuterDock {get;set;} = FNode.OuterDock.East;
	public UnityEngine.Vector2 PromptGlyphSize {get;set;} = new Vector2(64,64);
	public UnityEngine.Vector2 PromptGlyphOffset {get;set;} = new Vector2(16,0);
	public FNode.OuterDock PromptTextDock {get;set;} = FNode.OuterDock.West;
	public UnityEngine.Vector2 PromptTextSize {get;set;} = new Vector2(256,64);
	public UnityEngine.Vector2 PromptTextOffset {get;set;} = new Vector2(8,0);
	protected const int cDefaultPromptActionID = 12;
	protected int mPromptActionID = cDefaultPromptActionID;

	protected FSprite mPromptGlyph;
	protected FLabel mPromptText;

	public FUIButtonSelection(string name, int promptActionID = cDefaultPromptActionID) : base(name) {
		this.mPromptActionID = promptActionID;
		// The glyph is created but not attached, resolved for human player A's Rewired player.
		this.mPromptGlyph = new FSprite(this.Name + ".PromptGlyph", FInputManager.Instance.GetGlyph(this.mPromptActionID, FInputManager.RewiredPlayerForHumanPlayerA));
	}

	/// <summary>
	/// Repeated calls reuse the same label and only change its text and horizontal justification;
	/// the label is not attached until ShowPrompt.
	/// </summary>
	public void AddPromptText(string text, string fontStyle, float pointSize, FNode.Sides justifyX) {
		if(this.mPromptText == null) {
			this.mPromptText = new FLabel(this.Name + ".PromptText", fontStyle, "", pointSize, true, true, false);
		}
		this.mPromptText.Text = text;
		this.mPromptText.Justify(justifyX, FNode.Sides.Center);
	}

	public virtual void SetSelected(bool selected) {
		this.IsCurrentSelectionNodeItem = selected;
	}
	public void SetColor(Color color) {
		this.Color = color;
	}
	public FNode GetParent() {
		return this.Parent;
	}
	public FNode GetNode() {
		return this;
	}
	public Vector3 GetPosition() {
		return this.Position;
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

	/// <summary>
	/// Entering gamepad mode does not call ShowPrompt; the prompt appears only when ShowPrompt is
	/// called.
	/// </summary>
	public void OnInputModeChanged(bool gamepadMode) {
		if(!gamepadMode) {
			this.HidePrompt();
			if(this.mBackground != null) {
				this.mBackground.Visible = true;
			}
		} else {
			if(this.mBackground != null) {
				this.mBackground.Visible = false;
			}
		}
	}
	/// <summary>
	/// The sprite is refreshed even while the glyph is detached.
	/// </summary>
	public void OnPromptArtChanged() {
		if(this.mPromptGlyph != null) {
			this.mPromptGlyph.SetSprite(FInputManager.Instance.GetGlyph(this.mPromptActionID, FInputManager.RewiredPlayerForHumanPlayerA));
		}
	}

	public void ShowPrompt() {
		if(this.mPromptGlyph != null) {
			this.mPromptGlyph.SetSprite(FInputManager.Instance.GetGlyph(this.mPromptActionID, FInputManager.RewiredPlayerForHumanPlayerA));
			this.mPromptGlyph.SetParent(mScalableContents);
			if(DockGlyphOutside) {
				this.mPromptGlyph.DockOutside(mScalableContents, this.PromptGlyphOuterDock, this.PromptGlyphSize, this.PromptGlyphOffset);
			} else {
				this.mPromptGlyph.DockInside(mScalableContents, this.PromptGlyphDock, this.PromptGlyphSize, this.PromptGlyphOffset);
			}
		}
		if(this.mPromptText != null) {
			this.mPromptText.SetParent(mScalableContents);
			// The text is docked against the glyph using the PromptText settings.
			this.mPromptText.DockOutside(this.mPromptGlyph, this.PromptTextDock, this.PromptTextSize, this.PromptTextOffset);
		}
	}

	public void HidePrompt() {
		if(this.mPromptGlyph != null) {
			this.mPromptGlyph.Unparent();
		}
		if(this.mPromptText != null) {
			this.mPromptText.Unparent();
		}
	}

	/// <summary>
	/// Shrinks and shifts the button's text so it clears the glyph: with the default 64 glyph and
	/// 16 offset, a 400-wide button gets text 400 - 64 - 48 = 288 wide, shifted by 32 + 8 = 40,
	/// then left-aligned and vertically centred.
	/// </summary>
	public void SetupTextForPrompt() {
		Vector2 promptSpaceTextSize = new Vector2(
			this.Extents.width - this.PromptGlyphSize.x - this.PromptGlyphOffset.x * 3,
			this.Extents.height
		);
		Vector2 promptSpaceTextOffset = new Vector2(
			this.PromptGlyphSize.x/2 + this.PromptGlyphOffset.x/2,
			0
		);
		this.SetTextExtents(promptSpaceTextSize, promptSpaceTextOffset);
		this.JustifyText(FNode.Sides.West, FNode.Sides.Center);
	}

	/// <summary>
	/// These explicit interface members call SetForegroundColor and SetLabelColor by name, which
	/// resolves to the class's accessible methods rather than back to these implementations.
	/// </summary>
	void IButtonSelectionInterface.SetForegroundColor(Color color) {
		this.SetForegroundColor(color);
	}
	void IButtonSelectionInterface.SetLabelColor(Color color) {
		this.SetLabelColor(color);
	}
}
