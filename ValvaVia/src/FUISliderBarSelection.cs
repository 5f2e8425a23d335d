/*
 * Makes the slider usable as a menu selection item, with selection state, colors and a prompt
 * glyph for one input action. The glyph sprite is built once in the constructor; after that it is
 * only given new art, and ShowPrompt and HidePrompt attach it to or detach it from the slider.
 * Input-mode and prompt-art listeners are registered while the slider is on stage and removed when
 * it leaves. The prompt is hidden whenever gamepad mode turns off.
 */
using UnityEngine;

public class FUISliderBarSelection : FUISliderBar, IButtonSelectionInterface
{
    public FUISliderBarSelection(string name, int promptActionID = cDefaultPromptActionID) : base(name)
    {
        mPromptActionID = promptActionID;
        string glyph = FInputManager.Instance.GetGlyph(mPromptActionID, FInputManager.RewiredPlayerForHumanPlayerA, -1);
        mPromptGlyph = new FSprite(Name + ".PromptGlyph", glyph);
    }

    public void SetLabel(FLabel label)
    {
        mLabel = label;
    }

    public void SetSelected(bool selected)
    {
        // Being the current selection item is one of the two conditions that let the base class
        // accept gamepad input.
        IsCurrentSelectionNodeItem = selected;
    }

    public void SetColor(Color color)
    {
        Color = color;
    }

    public void SetForegroundColor(Color color)
    {
        if (mSliderButton != null) mSliderButton.Color = color;
        // The bar keeps its own tint, multiplied by the given color.
        if (mSliderBarSprite != null) mSliderBarSprite.Color = color * mSliderBarColor;
    }

    public void SetLabelColor(Color color)
    {
        if (mLabel != null) mLabel.Color = color;
    }

    public FNode GetParent()
    {
        return Parent;
    }
    
    public FNode GetNode()
    {
        return this;
    }
    
    public Vector3 GetPosition()
    {
        return Position;
    }

    public override void HandleAddedToStage ()
    {
        base.HandleAddedToStage ();

        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

        // The current mode and art are applied at once, since they may have changed while the
        // slider was off stage and unsubscribed.
        OnInputModeChanged(FInputManager.GamepadMode);
        OnPromptArtChanged();
    }

    public override void HandleRemovedFromStage ()
    {
        base.HandleRemovedFromStage ();
        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
    }

    public void OnInputModeChanged(bool gamepadMode)
    {
        if (!gamepadMode) HidePrompt();
    }

    public void OnPromptArtChanged()
    {
        if (mPromptGlyph != null) mPromptGlyph.SetSprite(FInputManager.Instance.GetGlyph(mPromptActionID, FInputManager.RewiredPlayerForHumanPlayerA, -1));
    }

    public void ShowPrompt()
    {
        if (mPromptGlyph != null)
        {
            mPromptGlyph.SetParent(this);
            // The glyph is docked outside the slider's top-left corner at 64 by 64.
            mPromptGlyph.DockOutside(this, FNode.OuterDock.TopLeft, 64, 64);
        }
    }

    public void HidePrompt()
    {
        if (mPromptGlyph != null)
        {
            mPromptGlyph.Unparent();
        }
    }

    protected const int cDefaultPromptActionID = 14;
    
    protected FSprite mPromptGlyph;
    protected FLabel mLabel;
    protected int mPromptActionID = cDefaultPromptActionID;
}
