/*
 * Runs one row of a cipher guess: a horizontal stack of FCipherGuessInput slots, plus a submit
 * button that is later replaced by a result readout. SetAsCurrentGuess builds the slots and marks
 * which ones are editable. Keyboard, gamepad stick or on-screen arrows then change the guesses
 * until all blanks are filled and the player submits, which calls back to the owner. The owner
 * then calls SetAsFinishedGuess with the score, and that freezes the row. Selection is an index
 * into the blank list, and the value one past the last blank stands for the submit button. This
 * lets left and right walk across the blanks and then onto submit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FCipherGuessNode : FNode
{
    protected FSlicedSprite mBackground;

    protected FNodeStack mGuessStack;

    protected FUIButton mSubmitButton;

    protected FCipherGuessResult mGuessResult;

    /// <summary>
    /// Supplied by SetAsCurrentGuess and called with this node on submit, so the owner can read
    /// GetGuesses and score them.
    /// </summary>
    protected Action<FCipherGuessNode> mSubmitCallback;

    /// <summary>
    /// Positions within mGuesses that are editable; the selection index counts through this list,
    /// not through mGuesses.
    /// </summary>
    protected List<int> mBlankIndexes;

    protected List<FCipherGuessInput> mGuesses = new List<FCipherGuessInput>();

    /// <summary>
    /// Ranges from 0 to the blank count, where the top value selects the submit button; -1 is set
    /// briefly to force a reselect.
    /// </summary>
    protected int mSelectedBlank;

    /// <summary>
    /// Earliest time at which the stick may change the selection again; this limits a held stick to
    /// one step per cSelectionChangeInterval.
    /// </summary>
    protected DateTime mSelectionChangeCooldown = DateTime.MinValue;

    protected bool mActive;

    /// <summary>
    /// Latest stick values from HandleGamepadEvent; each axis stays set until its release event
    /// zeroes it, and HandleUpdate reads it every frame.
    /// </summary>
    protected Vector2 mNav;

    public Vector2 Size { get; protected set; }

    public static readonly float cMargin = 20f;

    public static readonly float cMarginBetweenGuesses = 10f;

    public static readonly float cResultsWidth = 150f;

    public static readonly float cGuessInputWidth = 50f;

    public static readonly float cSelectionChangeInterval = 0.2f;

    public FCipherGuessNode(string name) : base(name)
    {
        this.mBackground = new FSlicedSprite(name + ".Background", "Dialog001.png", -1f);
        this.mBackground.SetParent(this);
        this.mGuessStack = new FNodeStack(name + ".InputStack", FNodeStack.Modes.Horizontal, cMarginBetweenGuesses);
        this.mSubmitButton = new FUIButton(name + ".Submit");
        this.mSubmitButton.SetBackground("Button001.png");
        this.mSubmitButton.SetText(FLoc.GetString("PanelCipher.SubmitGuess", false), "DefaultStyle", 32f, 8f);
        this.mSubmitButton.AddHandleRelease(new Action<FUIButton>(this.HandleSubmitButton));
        this.mGuessResult = new FCipherGuessResult(name + ".Result");
    }

    public void Layout(Vector2 size)
    {
        this.Size = size;
        this.mBackground.ExpandToFill(this, 0f, 0f);
        // The stack gets the width left after the results column and three margins. For example, a
        // width of 800 leaves 800 - 150 - 60 = 590.
        this.mGuessStack.DockInside(this, FNode.InnerDock.Left, size.x - cResultsWidth - cMargin * 3f, size.y - cMargin * 2f, cMargin, 0f);
        // Submit and result share the same right-hand slot, and only one of them is parented at a
        // time.
        this.mSubmitButton.DockInside(this, FNode.InnerDock.Right, cResultsWidth, 80f, -cMargin, 0f);
        this.mGuessResult.DockInside(this, FNode.InnerDock.Right, cResultsWidth, 80f, -cMargin, 0f);
    }

    /// <summary>
    /// Clears the slot list and detaches everything but the background, so the row can be reused by
    /// a later SetAsCurrentGuess.
    /// </summary>
    public void SetInactive()
    {
        this.mGuesses.Clear();
        this.mGuessStack.ClearStack(false);
        this.mGuessStack.Unparent();
        this.mSubmitButton.Unparent();
        this.mGuessResult.Unparent();
        this.mActive = false;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Registration here has to be matched by the removals in HandleRemovedFromStage, or the
        // callbacks would keep firing on a detached node.
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);
        FInputManager.AddOnInputModeChanged(this.OnInputModeChanged);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
        FInputManager.RemoveOnInputModeChanged(this.OnInputModeChanged);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        if (this.mActive)
        {
            // While the stick stays out of the deadzone, one step fires right away and then one
            // step per 0.2 seconds.
            Vector2 a = FInputManager.RadialDeadzoneFilter(this.mNav, 0.25f);
            if (!FUtil.Approximately(a, Vector2.zero))
            {
                DateTime now = DateTime.Now;
                if (now >= this.mSelectionChangeCooldown)
                {
                    this.mSelectionChangeCooldown = now.AddSeconds((double)cSelectionChangeInterval);
                    // The dominant axis decides the action. For example, a filtered stick of (0.3,
                    // -0.8) is mostly vertical and downward, so it steps the selected slot's guess
                    // down.
                    if (Mathf.Abs(a.x) >= Mathf.Abs(a.y))
                    {
                        if (a.x < 0f)
                        {
                            this.SelectBlank(this.mSelectedBlank - 1);
                        }
                        else
                        {
                            this.SelectBlank(this.mSelectedBlank + 1);
                        }
                    }
                    else if (this.mSelectedBlank >= 0 && this.mSelectedBlank < this.mBlankIndexes.Count)
                    {
                        if (a.y < 0f)
                        {
                            this.mGuesses[this.mBlankIndexes[this.mSelectedBlank]].HandleGuessDown();
                        }
                        else
                        {
                            this.mGuesses[this.mBlankIndexes[this.mSelectedBlank]].HandleGuessUp();
                        }
                    }
                }
            }
            // Submit is enabled only when no blank still shows '_'; this is rechecked every frame,
            // so arrow or mouse changes are picked up too.
            bool enable = true;
            foreach (int index in this.mBlankIndexes)
            {
                if (this.mGuesses[index].CurrentGuess == '_')
                {
                    enable = false;
                    break;
                }
            }
            this.mSubmitButton.Enable(enable, false);
        }
    }

    /// <summary>
    /// correctGuess sets the slot count and supplies the fixed characters. Each index in blanks
    /// becomes an editable slot that starts empty.
    /// </summary>
    public void SetAsCurrentGuess(List<char> correctGuess, List<int> blanks, Action<FCipherGuessNode> onSubmit)
    {
        this.mActive = true;
        this.mSubmitCallback = onSubmit;
        this.mBlankIndexes = blanks;
        this.mGuessStack.SetParent(this);
        this.mSubmitButton.SetParent(this);
        Vector2 size = new Vector2(cGuessInputWidth, 80f);
        for (int i = 0; i < correctGuess.Count; i++)
        {
            var fcipherGuessInput = new FCipherGuessInput(Name + ".Input." + i);
            if (blanks.Contains(i))
            {
                fcipherGuessInput.SetAsGuess();
            }
            else
            {
                fcipherGuessInput.SetStatic(correctGuess[i]);
            }
            this.mGuesses.Add(fcipherGuessInput);
            fcipherGuessInput.Layout(size);
            this.mGuessStack.StackChild(fcipherGuessInput, size, default(Vector2));
        }
        // Applies the current input mode at once, so gamepad mode gets an initial selection and
        // mouse mode shows all arrows.
        this.OnInputModeChanged(FInputManager.GamepadMode);
    }

    protected void SelectBlank(int idx)
    {
        // Clamps to the range 0 to the blank count. For example, with 3 blanks, moving right from
        // submit (3) asks for 4, is clamped back to 3 and returns unchanged.
        if (idx < 0)
        {
            idx = 0;
        }
        if (idx >= this.mBlankIndexes.Count + 1)
        {
            idx = this.mBlankIndexes.Count;
        }
        if (idx == this.mSelectedBlank)
        {
            return;
        }
        // Undoes the highlight of the old selection: its slot's arrows are hidden.
        if (this.mSelectedBlank >= 0)
        {
            if (this.mSelectedBlank == this.mBlankIndexes.Count)
            {
                this.mSubmitButton.SetBackground("Button001.png");
            }
            else
            {
                this.mGuesses[this.mBlankIndexes[this.mSelectedBlank]].ShowArrows(false);
            }
        }
        this.mSelectedBlank = idx;
        if (this.mSelectedBlank == this.mBlankIndexes.Count)
        {
            this.mSubmitButton.SetBackground("Button001.png");
            return;
        }
        // Only the selected blank shows arrows while selection-based input is in use.
        this.mGuesses[this.mBlankIndexes[this.mSelectedBlank]].ShowArrows(true);
    }

    /// <summary>
    /// Hides every arrow, stops input handling and swaps the submit button for the result. The
    /// result uses the blank count as the total it reports against.
    /// </summary>
    public void SetAsFinishedGuess(int fullyCorrect, int halfCorrect)
    {
        this.mActive = false;
        foreach (FCipherGuessInput fcipherGuessInput in this.mGuesses)
        {
            fcipherGuessInput.ShowArrows(false);
        }
        this.mSubmitButton.Unparent();
        this.mGuessResult.SetParent(this);
        this.mGuessResult.LayoutResult(this.mBlankIndexes.Count, fullyCorrect, halfCorrect);
    }

    protected void HandleSubmitButton(FUIButton button)
    {
        this.HandleSubmit();
    }

    protected void HandleSubmit()
    {
        if (this.mSubmitCallback != null)
        {
            this.mSubmitCallback(this);
        }
    }

    /// <summary>
    /// Returns every slot's character in order, fixed ones included, so the list lines up position
    /// by position with correctGuess.
    /// </summary>
    public List<char> GetGuesses()
    {
        List<char> list = new List<char>();
        foreach (FCipherGuessInput fcipherGuessInput in this.mGuesses)
        {
            list.Add(fcipherGuessInput.CurrentGuess);
        }
        return list;
    }

    protected void OnInputModeChanged(bool gamepad)
    {
        if (this.mActive)
        {
            if (gamepad)
            {
                // Resets to -1 first because SelectBlank returns early when the index does not
                // change, and the highlight must be redrawn.
                this.mSelectedBlank = -1;
                this.SelectBlank(0);
                return;
            }
            // In mouse mode every blank shows its arrows so each one can be clicked directly.
            foreach (int index in this.mBlankIndexes)
            {
                this.mGuesses[index].ShowArrows(true);
            }
            this.mSubmitButton.SetBackground("Button001.png");
        }
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }
        if (this.mActive)
        {
            if (e.ConsumeMatchingKeyEvent(this, KeyCode.LeftArrow, EventModifiers.None, true, true))
            {
                this.SelectBlank(this.mSelectedBlank - 1);
                return;
            }
            if (e.ConsumeMatchingKeyEvent(this, KeyCode.RightArrow, EventModifiers.None, true, true))
            {
                this.SelectBlank(this.mSelectedBlank + 1);
                return;
            }
            if (e.ConsumeMatchingKeyEvent(this, KeyCode.UpArrow, EventModifiers.None, true, true))
            {
                if (this.mSelectedBlank >= 0 && this.mSelectedBlank < this.mBlankIndexes.Count)
                {
                    this.mGuesses[this.mBlankIndexes[this.mSelectedBlank]].HandleGuessUp();
                }
                return;
            }
            if (e.ConsumeMatchingKeyEvent(this, KeyCode.DownArrow, EventModifiers.None, true, true))
            {
                if (this.mSelectedBlank >= 0 && this.mSelectedBlank < this.mBlankIndexes.Count)
                {
                    this.mGuesses[this.mBlankIndexes[this.mSelectedBlank]].HandleGuessDown();
                }
                return;
            }
            // Return submits only while the submit entry is selected.
            if (e.ConsumeMatchingKeyEvent(this, KeyCode.Return, EventModifiers.None, true, true) && this.mSelectedBlank == this.mBlankIndexes.Count)
            {
                this.HandleSubmit();
            }
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
        {
            return;
        }
        if (this.mActive)
        {
            // Each axis event either stores the pressed value or, on release, zeroes that axis, so
            // HandleUpdate sees no stick movement after release.
            if (e.ConsumeMatchingGamepadEvent(this, 11, true, false))
            {
                this.mNav.x = e.Val;
                return;
            }
            if (e.ConsumeMatchingGamepadEvent(this, 11, false, true))
            {
                this.mNav.x = 0f;
                return;
            }
            if (e.ConsumeMatchingGamepadEvent(this, 10, true, false))
            {
                this.mNav.y = e.Val;
                return;
            }
            if (e.ConsumeMatchingGamepadEvent(this, 10, false, true))
            {
                this.mNav.y = 0f;
                return;
            }
            // A gamepad submit also requires the submit button to be enabled, that is, every blank
            // filled.
            if (e.ConsumeMatchingGamepadEvent(this, 12, true, true) && this.mSelectedBlank == this.mBlankIndexes.Count && this.mSubmitButton.Enabled)
            {
                this.HandleSubmit();
            }
        }
    }
}
