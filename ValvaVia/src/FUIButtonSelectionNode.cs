/*
 * Keeps an ordered list of selectable UI elements and moves one highlighted selection among them
 * from gamepad input. HandleGamepadEvent only records left-stick values. HandleUpdate runs each
 * frame while the node is on stage, filters those values and rate-limits moves with a DateTime
 * cooldown. It then calls HandleNavUI, which picks the nearest element on screen in the stick's
 * direction and hands it to SetSelectedButton. SetSelectedButton and ClearSelectedButton restyle
 * every element and raise the index-changed event. The A button activates the selected element
 * according to its concrete type, and outside gamepad mode the selection is cleared every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FUIButtonSelectionNode : FNode
{
    protected List<IButtonSelectionInterface> mSelectableButtons = new List<IButtonSelectionInterface>();

    /// <summary>
    /// Index into mSelectableButtons, or -1 for no selection; every reader checks bounds, so any
    /// out-of-range value acts as no selection.
    /// </summary>
    protected int mSelectedButtonIndex;

    /// <summary>
    /// Earliest time the next stick-driven move may happen. DelaySelection pushes it forward, and a
    /// resting stick resets it to now.
    /// </summary>
    protected DateTime mSelectionChangeCooldown = DateTime.MinValue;
    public float SelectionChangeRepeatDelay { get; set; } = 0.3f;
    public float SelectionChangeInterval { get; set; } = 0.2f;
    /// <summary>
    /// Set while the stick rests, so the first move after a fresh push is followed by
    /// SelectionChangeRepeatDelay (0.3 s by default). Later moves with no resting frame between
    /// them wait SelectionChangeInterval (0.2 s).
    /// </summary>
    protected bool mUseSelectionChangeRepeatDelay = false;

    /// <summary>
    /// Latest left-stick axis values from HandleGamepadEvent; HandleUpdate zeroes them once they
    /// clear the deadzone.
    /// </summary>
    protected Vector2 mNav = Vector2.zero;
    public bool AllowClearDuringUpdate { get; set; } = true;
    public bool AllowSelectionEffects { get; set; } = true;

    public float SelectedButtonScale { get; set; } = 1f;
    public Color SelectedButtonForegroundColor { get; set; } = Color.white;
    public Color UnselectedButtonForegroundColor { get; set; } = new Color(0.9f, 0.9f, 0.9f);
    public Color SelectedButtonLabelColor { get; set; } = FColorNames.Get("UI.SelectedButtonForeground");
    public Color UnselectedButtonLabelColor { get; set; } = FColorNames.Get("UI.UnselectedButtonForeground");

    public bool ResetSelectedButtonOnAddedToStage { get; set; } = true;
        
    public FUIButtonSelectionNode(string n) : base(n) {}

    #region Nav limitation
    /// <summary>
    /// Minimum cosine between the stick direction and the direction to a candidate; 0.75 accepts
    /// candidates within about 41 degrees of the push.
    /// </summary>
    public virtual float MaxDotForNav { get { return 0.75f; } }
    public void ZeroNav() { mNav = Vector2.zero; }
    #endregion
    #region Input Handlers
    public int NumSelectableButtons
    {
        get { return mSelectableButtons.Count; }
    }

    public int SelectedButtonIndex
    {
        get { return mSelectedButtonIndex; }
    }

    public IButtonSelectionInterface SelectedButton
    {
        get
        {
            if (mSelectedButtonIndex >= 0
                && mSelectedButtonIndex < mSelectableButtons.Count)
            {
                return mSelectableButtons[mSelectedButtonIndex];
            }

            return null;
        }
    }

    /// <summary>
    /// Index-changed fires from SetSelectedButton, ClearSelectedButton and RemoveSelectableNode;
    /// pressed fires from PressSelectedButton before the element is activated.
    /// </summary>
    protected event System.Action mOnSelectionButtonIndexChanged;
    protected event System.Action mOnSelectionButtonPressed;


    /// <summary>
    /// Registers HandleUpdate for per-frame calls, which HandleRemovedFromStage undoes; without
    /// that pairing the callback would keep running off stage.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        if (ResetSelectedButtonOnAddedToStage)
        {
            // In gamepad mode the first element is highlighted if the list is non-empty; otherwise
            // every element is unstyled.
            if (FInputManager.GamepadMode)
            {
                // pick the first button
                if(mSelectableButtons.Count > 0)
                    SetSelectedButton(0);
            }
            else
            {
                // don't highlight anything
                ClearSelectedButton();
            }
        }

        // Register for gathering nav over time
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // De-register for gathering nav over time
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        if (FInputManager.GamepadMode)
        {
            // Values inside a radius of 0.25 count as zero, so stick drift takes the reset branch
            // instead of moving the selection.
            Vector2 filtered = FInputManager.RadialDeadzoneFilter(mNav, 0.25f);

            DateTime now = DateTime.Now;
            if (!filtered.Approximately(Vector2.zero))
            {
                // With the cooldown in the future, the move is skipped but the nav is still
                // consumed below.
                if (now >= mSelectionChangeCooldown)
                {
                    HandleNavUI(filtered);

                    // Should we use the repeat delay before a follow-up change?
                    float delay = mUseSelectionChangeRepeatDelay ? SelectionChangeRepeatDelay : SelectionChangeInterval;

                    mUseSelectionChangeRepeatDelay = false;
                    mSelectionChangeCooldown = now.AddSeconds(delay);
                }
                // If there is changes started to be called repeatedly, keep moving but consume the axis while its held down
                ZeroNav();
            }
            else
            {
                // A resting stick arms the longer delay and lets the next push move at once.
                mUseSelectionChangeRepeatDelay = true;
                mSelectionChangeCooldown = now;
            }
        }
        else
        {
            // Without a gamepad, the highlight is wiped every frame unless AllowClearDuringUpdate
            // is off.
            if (AllowClearDuringUpdate)
                ClearSelectedButton();
        }
    }

    /// <summary>
    /// The chain handles one event per call. Left-stick axes set mNav on press and zero it on
    /// release. HOR_JOY and VERT_JOY go to the selected element only if it is an
    /// FUISliderBarSelection, and A presses the selected element.
    /// </summary>
    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        DateTime now = DateTime.Now;

        // X - nav
        if (e.ConsumeMatchingGamepadEvent(this, FGamepad.AXIS_JOYL_X, true))
        {
            mNav.x = e.Val;
            // may have occurred from button press while being held
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FGamepad.AXIS_JOYL_X, false, true))
        {
            mNav.x = 0;
            // may have occurred from button release while being held
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FGamepad.AXIS_JOYL_Y, true))
        {
            mNav.y = e.Val;
            // may have occurred from button press while being held
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FGamepad.AXIS_JOYL_Y, false, true))
        {
            mNav.y = 0;
            // may have occurred from button release while being held
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FGamepad.HOR_JOY, true))
        {
            // The bounds check covers index -1, so with nothing selected the slider input is
            // dropped.
            var c = mSelectedButtonIndex >= 0 && mSelectedButtonIndex < mSelectableButtons.Count
                ? mSelectableButtons[mSelectedButtonIndex] as FUISliderBarSelection : null;
            if (c != null)
                c.SetNavX(e.Val);
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FGamepad.HOR_JOY, false, true))
        {
            var c = mSelectedButtonIndex >= 0 && mSelectedButtonIndex < mSelectableButtons.Count
                ? mSelectableButtons[mSelectedButtonIndex] as FUISliderBarSelection : null;
            if (c != null)
                c.SetNavX(0);
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FGamepad.VERT_JOY, true))
        {
            var c = mSelectedButtonIndex >= 0 && mSelectedButtonIndex < mSelectableButtons.Count
                ? mSelectableButtons[mSelectedButtonIndex] as FUISliderBarSelection : null;
            if (c != null)
                c.SetNavY(e.Val);
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FGamepad.VERT_JOY, false, true))
        {
            var c = mSelectedButtonIndex >= 0 && mSelectedButtonIndex < mSelectableButtons.Count
                ? mSelectableButtons[mSelectedButtonIndex] as FUISliderBarSelection : null;
            if (c != null)
                c.SetNavY(0);
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FGamepad.A, true, true))
        {
            PressSelectedButton();
        }
    }

    /// <summary>
    /// Does nothing without a valid selection. FUIToggleButton is tested first so a toggle flips
    /// Checked and refreshes its visuals before its release handler runs; an FUIButton only gets
    /// the release handler, and an FUIScrollListItem is selected.
    /// </summary>
    protected virtual void PressSelectedButton()
    {
        if (mSelectedButtonIndex < 0
            || mSelectedButtonIndex >= mSelectableButtons.Count)
        {
            return;
        }

        mOnSelectionButtonPressed?.Invoke();

        FUIToggleButton toggleButton = mSelectableButtons[mSelectedButtonIndex] as FUIToggleButton;
        if (toggleButton != null)
        {
            toggleButton.Checked = !toggleButton.Checked;
            toggleButton.SetToggleVisibility();
            toggleButton.CheckHandleRelease();
        }
        else
        {
            FUIButton fuiButton = mSelectableButtons[mSelectedButtonIndex] as FUIButton;
            if(fuiButton != null)
            {
                fuiButton.CheckHandleRelease();
            }
            else
            {
                FUIScrollListItem item = mSelectableButtons[mSelectedButtonIndex] as FUIScrollListItem;
                if(item != null)
                {
                    item.Select(true, true);
                }
            }
            
        }
    }
    #endregion

    #region Input Controls
    /// <summary>
    /// FindIndex yields -1 for a button not in the list, which the index overload ignores, so the
    /// selection stays as it was.
    /// </summary>
    public virtual void SetSelectedButton(IButtonSelectionInterface button, bool force = false, bool showPrompt = true)
    {
        int idx = mSelectableButtons.FindIndex(x => x == button);

        SetSelectedButton(idx, force, showPrompt);
    }

    /// <summary>
    /// Out-of-range indices are ignored, and re-selecting the current index does nothing unless
    /// force is set. A forced re-select restyles and raises the event but plays no hover sound,
    /// because the sound needs the index to change.
    /// </summary>
    public virtual void SetSelectedButton(int selection, bool force = false, bool showPrompt = true)
    {
        int numSelectableButtons = mSelectableButtons.Count;

        if (selection < 0
            || selection >= numSelectableButtons)
        {
            return;
        }

        if (!force
            && selection == mSelectedButtonIndex)
        {
            return;
        }

        if (FApp.SoundManager != null && mSelectedButtonIndex != selection)
        {
            FApp.SoundManager.PlaySoundSet("UIHover");
        }

        mSelectedButtonIndex = selection;

        mOnSelectionButtonIndexChanged?.Invoke();

        // Restyles every non-null element. The selected one gets the selected scale and colours
        // when effects are allowed and shows or hides its prompt per showPrompt. All others return
        // to scale 1 and the unselected colours, and their prompts are hidden.
        for (int i = 0; i < numSelectableButtons; ++i)
        {
            IButtonSelectionInterface selectable = mSelectableButtons[i];
            if (selectable == null)
            {
                continue;
            }

            if (i == mSelectedButtonIndex)
            {
                if (AllowSelectionEffects)
                {
                    selectable.GetNode().Scale = SelectedButtonScale;
                    selectable.SetForegroundColor(SelectedButtonForegroundColor);
                    selectable.SetLabelColor(SelectedButtonLabelColor);
                }

                if (showPrompt)
                {
                    selectable.ShowPrompt();
                }
                else
                {
                    selectable.HidePrompt();
                }

                selectable.SetSelected(true);
            }
            else
            {
                if (AllowSelectionEffects)
                {
                    selectable.GetNode().Scale = 1f;
                    selectable.SetForegroundColor(UnselectedButtonForegroundColor);
                    selectable.SetLabelColor(UnselectedButtonLabelColor);
                }

                selectable.HidePrompt();

                selectable.SetSelected(false);
            }
        }
    }

    /// <summary>
    /// Removing before adding keeps a delegate from being subscribed twice; the same applies to
    /// AddOnSelectedButtonPressed.
    /// </summary>
    public void AddOnSelectedButtonIndexChanged(System.Action v)
    {
        mOnSelectionButtonIndexChanged -= v;
        mOnSelectionButtonIndexChanged += v;
    }

    public void RemoveOnSelectedButtonIndexChanged(System.Action v)
    {
        mOnSelectionButtonIndexChanged -= v;
    }

    public void AddOnSelectedButtonPressed(System.Action v)
    {
        mOnSelectionButtonPressed -= v;
        mOnSelectionButtonPressed += v;
    }

    public void RemoveOnSelectedButtonPressed(System.Action v)
    {
        mOnSelectionButtonPressed -= v;
    }

    /// <summary>
    /// Sets the index to -1 and raises the event even if nothing was selected. Every element
    /// returns to scale 1 and white; label colours are reset only when resetLabelColor is true.
    /// </summary>
    public virtual void ClearSelectedButton(bool resetLabelColor = false)
    {
        int numSelectableButtons = mSelectableButtons.Count;

        mSelectedButtonIndex = -1;

        mOnSelectionButtonIndexChanged?.Invoke();

        for (int i = 0; i < numSelectableButtons; ++i)
        {
            IButtonSelectionInterface selectable = mSelectableButtons[i];
            if (selectable == null)
            {
                continue;
            }

            selectable.GetNode().Scale = 1f;
            selectable.SetColor(Color.white);

            if (resetLabelColor)
            {
                selectable.SetLabelColor(UnselectedButtonLabelColor);
            }

            selectable.HidePrompt();

            selectable.SetSelected(false);
        }
    }

    /// <summary>
    /// Needs a valid current selection. The current element's own offset is zero, so its normalized
    /// dot is 0 and it never picks itself. Candidates beyond 2000 screen units are ignored.
    /// Example: for dir (1,0), a candidate at offset (100,50) has dot 0.894 and distance 111.8, so
    /// it wins unless a nearer one qualifies. With no match newIndex stays -1 and SetSelectedButton
    /// leaves the selection alone.
    /// </summary>
    protected virtual void HandleNavUI(Vector2 dir)
    {
        int selectable = mSelectableButtons.Count;
        if (selectable == 0)
            return;
        if (mSelectedButtonIndex < 0 || mSelectedButtonIndex >= selectable)
            return;
        if (mSelectableButtons[mSelectedButtonIndex] == null)
            return;

        // Positions are converted to screen space through the parent when there is one, else
        // through the element's own node, matching the candidate loop below.
        FNode parent = mSelectableButtons[mSelectedButtonIndex].GetParent() == null
                ? mSelectableButtons[mSelectedButtonIndex].GetNode() : mSelectableButtons[mSelectedButtonIndex].GetParent();

        Vector2 myPos = parent.LocalToScreen(mSelectableButtons[mSelectedButtonIndex].GetPosition());

        float minDist = 2000;
        int newIndex = -1;
        int i = 0;
        foreach (IButtonSelectionInterface s in mSelectableButtons)
        {
            // Hidden or off-stage elements are skipped, though i still advances so indices stay
            // aligned with the list.
            if (s.GetNode().OnStage && s.GetNode().Visible)
            {
                Vector2 newPos = s.GetParent() == null
                    ? s.GetNode().LocalToScreen(s.GetPosition())
                    : s.GetParent().LocalToScreen(s.GetPosition());


                Vector2 vectorDif = newPos - myPos;
                if (Vector2.Dot(vectorDif.normalized, dir.normalized) >= MaxDotForNav && (minDist > vectorDif.magnitude))
                {
                    minDist = vectorDif.magnitude;
                    newIndex = i;
                }
            }

            i++;
        }

        SetSelectedButton(newIndex);
    }

    #endregion

    #region Button List
    /// <summary>
    /// Duplicates are ignored. Insertion order sets the indices, and index 0 is what
    /// HandleAddedToStage selects in gamepad mode.
    /// </summary>
    public void AddSelectableNode(IButtonSelectionInterface node)
    {
        if (mSelectableButtons.Contains(node))
        {
            return;
        }

        mSelectableButtons.Add(node);
    }

    /// <summary>
    /// Keeps the index on the same element: with 3 selected, removing index 1 makes it 2. Removing
    /// the selected element clears the selection, and removing a later one changes nothing.
    /// </summary>
    public void RemoveSelectableNode(IButtonSelectionInterface node)
    {
        if (!mSelectableButtons.Contains(node))
        {
            return;
        }

        int indexOf = mSelectableButtons.IndexOf(node);
        if (indexOf == mSelectedButtonIndex)
        {
            ClearSelectedButton();
        }
        else if (indexOf < mSelectedButtonIndex)
        {
            mSelectedButtonIndex -= 1;

            mOnSelectionButtonIndexChanged?.Invoke();
        }

        mSelectableButtons.Remove(node);
    }

    /// <summary>
    /// Clearing runs before the list is emptied so the elements are still there to be restyled.
    /// With clearSelectedButton false, the old index remains and readers treat it as no selection.
    /// </summary>
    public void ClearSelectableNodes(bool clearSelectedButton = true, bool resetLabelColor = false)
    {
        if (clearSelectedButton)
        {
            ClearSelectedButton(resetLabelColor);
        }

        mSelectableButtons.Clear();
    }

    /// <summary>
    /// Blocks stick moves for the given seconds. In gamepad mode a resting stick resets the
    /// cooldown to now on the next update, so the delay holds only against a stick that is already
    /// pushed.
    /// </summary>
    public void DelaySelection(float seconds)
    {
        DateTime now = DateTime.Now;
        mSelectionChangeCooldown = now.AddSeconds(seconds);
    }
    #endregion
}
