/*
 * Shows one character slot in a cipher guess, either as a fixed grey character or as an editable
 * guess with up and down arrows. An editable slot holds an index into
 * FPanelCipherMinigame.cSymbols, and -1 means unguessed, shown as an underscore. The arrows, and
 * callers that call HandleGuessUp or HandleGuessDown, step that index around a loop that includes
 * the blank. Layout must be called after construction to size the label and to place the arrows.
 */
using System;
using UnityEngine;

public class FCipherGuessInput : FNode
{
    protected FLabel mGuessLabel;

    /// <summary>
    /// Index into FPanelCipherMinigame.cSymbols; -1 is the blank state.
    /// </summary>
    protected int mGuessIdx = -1;

    protected FUIButton mUpArrow;

    protected FUIButton mDownArrow;

    public Vector2 Size { get; protected set; }

    public char CurrentGuess { get; protected set; }

    public FCipherGuessInput(string name) : base(name)
    {
        this.mGuessLabel = new FLabel(name + ".Label", "DefaultStyle", "", 64f, true, true, false);
        this.mGuessLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
        this.mGuessLabel.SetParent(this);
        this.mUpArrow = new FUIButton(name + ".Up");
        this.mUpArrow.SetForeground("ScrollArrowUp.png", true);
        this.mUpArrow.AddHandleRelease(new Action<FUIButton>(this.HandleUpButton));
        this.mDownArrow = new FUIButton(name + ".Down");
        this.mDownArrow.SetForeground("ScrollArrowDown.png", true);
        this.mDownArrow.AddHandleRelease(new Action<FUIButton>(this.HandleDownButton));
    }

    public void Layout(Vector2 size)
    {
        this.Size = size;
        // The arrows are 32 by 16 and sit just outside the node, above and below, so they do not
        // cover the character.
        this.mGuessLabel.ExpandToFill(this, 0f, 0f);
        Vector2 size2 = new Vector2(32f, 16f);
        this.mUpArrow.DockOutside(this, FNode.OuterDock.Above, size2, 0f, 0f);
        this.mDownArrow.DockOutside(this, FNode.OuterDock.Below, size2, 0f, 0f);
    }

    /// <summary>
    /// A fixed slot takes no input: its arrows are detached and its index is left unchanged.
    /// </summary>
    public void SetStatic(char value)
    {
        this.CurrentGuess = value;
        this.mGuessLabel.Text = value.ToString();
        this.mGuessLabel.Color = Color.grey;
        this.mUpArrow.Unparent();
        this.mDownArrow.Unparent();
    }

    public void SetAsGuess()
    {
        this.SetGuessValue(-1);
    }

    protected void SetGuessValue(int value)
    {
        this.mGuessIdx = value;
        // CurrentGuess is what GetGuesses in FCipherGuessNode collects; '_' is also what it tests
        // to see whether every blank is filled.
        this.CurrentGuess = ((value == -1) ? '_' : FPanelCipherMinigame.cSymbols[value]);
        this.mGuessLabel.Text = this.CurrentGuess.ToString();
    }

    protected void HandleUpButton(FUIButton button)
    {
        this.HandleGuessUp();
    }

    public void HandleGuessUp()
    {
        // Stepping up from the last symbol wraps to blank. For example, with four symbols, index 3
        // goes to -1, and the next step up goes to 0.
        if (this.mGuessIdx >= FPanelCipherMinigame.cSymbols.Length - 1)
        {
            this.SetGuessValue(-1);
            return;
        }
        this.SetGuessValue(this.mGuessIdx + 1);
    }

    protected void HandleDownButton(FUIButton button)
    {
        this.HandleGuessDown();
    }

    public void HandleGuessDown()
    {
        // Stepping down from blank wraps to the last symbol, which closes the loop that
        // HandleGuessUp walks the other way.
        if (this.mGuessIdx <= -1)
        {
            this.SetGuessValue(FPanelCipherMinigame.cSymbols.Length - 1);
            return;
        }
        this.SetGuessValue(this.mGuessIdx - 1);
    }

    public void ShowArrows(bool show)
    {
        if (show)
        {
            this.mUpArrow.SetParent(this);
            this.mDownArrow.SetParent(this);
            return;
        }
        this.mUpArrow.Unparent();
        this.mDownArrow.Unparent();
    }
}
