/*
 * Adds a controller prompt glyph to a toggle button so it can serve as a selectable menu item. The
 * glyph sprite is built for one input action and refreshed whenever the prompt art changes. While
 * on stage, the button follows the input mode: gamepad hides the background, and any other mode
 * hides the glyph and shows the background. ShowPrompt docks the glyph to the label, or to the
 * collider when there is no label, using the dock, size and offset properties.
 */
using System;
using UnityEngine;

public class FUIToggleButtonSelection : FUIToggleButton, IButtonSelectionInterface
{
	public bool DockGlyphOutside { get; set; } = true;

	public FNode.InnerDock PromptGlyphDock { get; set; } = FNode.InnerDock.MiddleLeft;

	public FNode.OuterDock PromptGlyphOuterDock { get; set; } = FNode.OuterDock.MiddleRight;

	public Vector2 PromptGlyphSize { get; set; } = new Vector2(64f, 64f);

	public Vector2 PromptGlyphOffset { get; set; } = new Vector2(0f, 0f);

	public FUIToggleButtonSelection(string name, int promptActionID = 12) : base(name)
	{
		this.mPromptActionID = promptActionID;
		this.mPromptGlyph = new FSprite(base.Name + ".PromptGlyph", FInputManager.Instance.GetGlyph(this.mPromptActionID, FInputManager.RewiredPlayerForHumanPlayerA, -1));
	}

	public void SetSelected(bool selected)
	{
		this.IsCurrentSelectionNodeItem = selected;
	}

	public void SetColor(Color color)
	{
		this.Color = color;
	}

	public FNode GetParent()
	{
		return this.Parent;
	}

	public FNode GetNode()
	{
		return this;
	}

	public Vector3 GetPosition()
	{
		return this.Position;
	}

	/// <summary>
	/// Subscribes to input-mode and prompt-art changes, then applies both once so the button
	/// matches the current mode at once; HandleRemovedFromStage unsubscribes the same two handlers.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		FInputManager.AddOnInputModeChanged(new Action<bool>(this.OnInputModeChanged));
		FInputManager.AddOnPromptArtChanged(new Action(this.OnPromptArtChanged));
		this.OnInputModeChanged(FInputManager.GamepadMode);
		this.OnPromptArtChanged();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FInputManager.RemoveOnInputModeChanged(new Action<bool>(this.OnInputModeChanged));
		FInputManager.RemoveOnPromptArtChanged(new Action(this.OnPromptArtChanged));
	}

	/// <summary>
	/// Gamepad mode only hides the background here; showing the glyph is left to ShowPrompt.
	/// </summary>
	public void OnInputModeChanged(bool gamepadMode)
	{
		if (gamepadMode)
		{
			if (this.mBackground != null)
			{
				this.mBackground.Visible = false;
				return;
			}
		}
		else
		{
			this.HidePrompt();
			if (this.mBackground != null)
			{
				this.mBackground.Visible = true;
			}
		}
	}

	public void OnPromptArtChanged()
	{
		if (this.mPromptGlyph != null)
		{
			this.mPromptGlyph.SetSprite(FInputManager.Instance.GetGlyph(this.mPromptActionID, FInputManager.RewiredPlayerForHumanPlayerA, -1));
		}
	}

	/// <summary>
	/// With DockGlyphOutside set, the glyph uses the outer dock relative to the anchor; otherwise
	/// it uses the inner PromptGlyphDock.
	/// </summary>
	public void ShowPrompt()
	{
		if (this.mPromptGlyph != null)
		{
			this.mPromptGlyph.SetParent(this);
			FNode fnode = this.mCollider;
			if (this.mLabel != null)
			{
				fnode = this.mLabel;
			}
			if (this.DockGlyphOutside)
			{
				this.mPromptGlyph.DockOutside(fnode, this.PromptGlyphOuterDock, this.PromptGlyphSize, this.PromptGlyphOffset);
				return;
			}
			this.mPromptGlyph.DockInside(fnode, this.PromptGlyphDock, this.PromptGlyphSize, this.PromptGlyphOffset);
		}
	}

	public void HidePrompt()
	{
		if (this.mPromptGlyph != null)
		{
			this.mPromptGlyph.Unparent();
		}
	}

	void IButtonSelectionInterface.SetForegroundColor(Color color)
	{
		this.SetForegroundColor(color);
	}

	void IButtonSelectionInterface.SetLabelColor(Color color)
	{
		this.SetLabelColor(color);
	}

	protected const int cDefaultPromptActionID = 12;

	protected FSprite mPromptGlyph;

	protected int mPromptActionID = 12;
}
