/*
 * Builds a companion command panel with two alternative child trees: a gamepad tree (D-pad sprite
 * plus four localized labels) and a mouse tree (a row stack of ability and state buttons, each
 * with a hotkey label). SetData stores only the unit's ID, and ResetAll looks the unit up again
 * through the world on every call. ResetAll picks which tree is parented by input mode, rebuilds
 * the ability tooltip and icon, then calls Layout to dock both trees. Stage add and remove
 * subscribe and unsubscribe the update signal and the input-mode and prompt-art events.
 * HandleUpdate recolours the labels or swaps the state button art when the world's buddy mode
 * changes, and button releases are forwarded to the world page.
 */
using System;                                                                       // Action<T>
using System.Collections.Generic;                                                   // List<T>
using UnityEngine;                                                                  // Vector2

/// <summary>
/// Companion command panel. It shows a D-pad hint with labels in gamepad mode, or clickable ability
/// and state buttons with hotkey labels for mouse and keyboard.
/// </summary>
public class FPanelBuddyCommands : FNode
{
    /// <summary>
    /// Action IDs passed to GetKeyboardHotkey to find the bound keyboard key for each button's
    /// label.
    /// </summary>
    protected const int cAbilityAction = 32;
    protected const int cStateAction = 36;

    /// <summary>
    /// Starts at zero and is only set by Layout, which the constructor does not call, so it reads
    /// zero until the first reset.
    /// </summary>
    public Vector2 Size { get; protected set; } = Vector2.zero;

    public const int cAdditionalWidth = -20;
    public const int cAdditionalHeight = -23;

    /// <summary>
    /// The constructor parents both mGamepadNode and mMouseNode to this, so both are attached until
    /// the first ResetAll unparents one of them.
    /// </summary>
    protected FNode mGamepadNode;
    protected FSprite mDPAD;
    protected FLabel mSpecialLabel;
    protected FLabel mStayLabel;
    protected FLabel mFollowLabel;
    protected FLabel mSwapLabel;

    protected FNode mMouseNode;
    protected FNodeStack mButtonStack;
    protected FUIButton mAbilityButton;
    protected FUIButton mStateButton;                                           // Follow/Stay

    protected FLabel mAbilityHotkeyLabel;
    protected FLabel mStateHotkeyLabel;

    /// <summary>
    /// -1 means no unit; the panel keeps only the ID and asks FApp.World for the unit whenever it
    /// needs it.
    /// </summary>
    public int UnitID { get; protected set; } = -1;

    /// <summary>
    /// Starts as Unknown, so a Follow or Stay mode always differs from it on the first update.
    /// </summary>
    protected FWorld.BuddyModes mLastBuddyMode = FWorld.BuddyModes.Unknown;
    /// <summary>
    /// Order here is the stacking order in Layout and sets the stack width: ability button first,
    /// then state button.
    /// </summary>
    protected List<FUIButton> mButtons = new List<FUIButton>();

    public FPanelBuddyCommands(string name)
        : base(name)
    {
        mGamepadNode = new FNode(Name + ".GamepadNode");
        mGamepadNode.SetParent(this);

        mDPAD = new FSprite(Name + ".DPAD", "BlackSquare.png");
        mDPAD.SetParent(mGamepadNode);

        mSpecialLabel = new FLabel(Name + ".SpecialLabel", "DefaultStyle", FLoc.GetString("Controller.Action.LastCharacter"), 24, true, false, false);
        mSpecialLabel.Color = FColorNames.Get("UI.Hotkey");
        mSpecialLabel.SetParent(mGamepadNode);

        mStayLabel = new FLabel(Name + ".StayLabel", "DefaultStyle", FLoc.GetString("StayButton"), 24, true, false, false);
        mStayLabel.Color = FColorNames.Get("UI.Hotkey");
        mStayLabel.SetParent(mGamepadNode);

        mFollowLabel = new FLabel(Name + ".FollowLabel", "DefaultStyle", FLoc.GetString("FollowButton"), 24, true, false, false);
        mFollowLabel.Color = FColorNames.Get("UI.Hotkey");
        mFollowLabel.SetParent(mGamepadNode);

        mSwapLabel = new FLabel(Name + ".SwapLabel", "DefaultStyle", FLoc.GetString("SwapButton"), 24, true, false, false);
        mSwapLabel.Color = FColorNames.Get("UI.Hotkey");
        mSwapLabel.SetParent(mGamepadNode);

        mMouseNode = new FNode(Name + ".MouseNode");
        mMouseNode.SetParent(this);

        mButtonStack = new FNodeStack(Name + ".ButtonStack", FNodeStack.Modes.Row, 8);
        mButtonStack.SetParent(mMouseNode);

        mAbilityButton = new FUIButton(Name + ".AbilityButton");
        mAbilityButton.AddHandleRelease(HandleButtonAbility);
        mAbilityButton.SetBackground("ButtonBuddySpecial.png");
        // These are defaults; ResetAll replaces the background with the unit's AbilityIcon when it
        // has one.
        mAbilityButton.SetForeground("IconAttackFrame.png");
        mButtons.Add(mAbilityButton);

        // The hotkey label text is only localized when a key is bound; an unbound action leaves
        // the label empty, which later suppresses the ability tooltip.
        string abilityHotkey = FInputManager.Instance.GetKeyboardHotkey(cAbilityAction);
        if (!String.IsNullOrEmpty(abilityHotkey))
        {
            abilityHotkey = FLoc.GetString(abilityHotkey);
        }

        mAbilityHotkeyLabel = new FLabel(Name + ".AbilityHotkeyLabel", "DefaultStyle", abilityHotkey, 20, true, true, false);
        mAbilityHotkeyLabel.Color = FColorNames.Get("UI.Hotkey");
        mAbilityHotkeyLabel.SetParent(mAbilityButton);
        mAbilityHotkeyLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);

        string stateHotkey = FInputManager.Instance.GetKeyboardHotkey(cStateAction);
        if (!String.IsNullOrEmpty(stateHotkey))
        {
            stateHotkey = FLoc.GetString(stateHotkey);
        }

        mStateButton = new FUIButton(Name + ".StateButton");
        mStateButton.AddHandleRelease(HandleButtonState);
        mStateButton.SetBackground("ButtonFollow.png");
        mButtons.Add(mStateButton);

        // The state tooltip text depends only on the hotkey, so it is built once here; with no
        // bound key the button gets no tooltip.
        if (!String.IsNullOrEmpty(stateHotkey))
        {
            mStateButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.TooltipOnly, OuterDock.TopRight, HorizSide.Right, new string[]
            {
                FLoc.Format("Hover.BuddyState", stateHotkey)
            });
        }

        mStateHotkeyLabel = new FLabel(Name + ".StateHotkeyLabel", "DefaultStyle", stateHotkey, 20, true, true, false);
        mStateHotkeyLabel.Color = FColorNames.Get("UI.Hotkey");
        mStateHotkeyLabel.SetParent(mStateButton);
        mStateHotkeyLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
    }

    public void SetData(FUnit unit)
    {
        // A null unit clears the ID and returns without ResetAll, so the current art and tooltip
        // stay until the next reset.
        if (unit == null)
        {
            UnitID = -1;
            return;
        }

        UnitID = unit.ID;

        // Refreshes at once when the panel is already on stage; HandleAddedToStage also calls
        // ResetAll when it is added later.
        ResetAll();
    }

    /// <summary>
    /// Adapter so ResetAll can subscribe to the input mode event, which passes a bool.
    /// </summary>
    protected void ResetAllBool(bool whatever)
    {
        ResetAll();
    }

    /// <summary>
    /// Swaps the gamepad and mouse nodes by reparenting, so only one is ever on stage. The tooltip
    /// is destroyed first so a rebuilt one never stacks on an old one.
    /// </summary>
    protected void ResetAll()
    {
        // Stays null when there is no world or no unit with UnitID, including -1; then the ability
        // tooltip stays destroyed and the button background is not changed.
        FUnit unit = null;
        if (FApp.World != null)
        {
            unit = FApp.World.GetUnit(UnitID);
        }

        if (FInputManager.GamepadMode)
        {
            mGamepadNode.SetParent(this);
            mMouseNode.Unparent();

            // The D-pad art is always taken from human player A's Rewired player, not from the
            // unit's owner.
            mDPAD.SetSprite(FInputManager.Instance.GetDPadSprite(FInputManager.RewiredPlayerForHumanPlayerA));
        }
        else
        {
            mGamepadNode.Unparent();
            mMouseNode.SetParent(this);

            mAbilityButton.Collider.DestroyTooltip();

            if (unit != null)
            {
                // A tooltip is only allocated when both the localized ability name and the hotkey
                // label text are non-empty.
                string abilityName = FLoc.GetString(unit.ProtoUnit.AbilityStringID);
                if (!String.IsNullOrEmpty(abilityName) && !String.IsNullOrEmpty(mAbilityHotkeyLabel.Text))
                {
                    mAbilityButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.TooltipOnly, OuterDock.TopRight, HorizSide.Right, new string[]
                    {
                        FLoc.Format("Hover.Ability", abilityName, mAbilityHotkeyLabel.Text)
                    });
                }
            }
        }

        if (unit != null)
        {
            if (!String.IsNullOrEmpty(unit.ProtoUnit.AbilityIcon))
            {
                mAbilityButton.SetBackground(unit.ProtoUnit.AbilityIcon);
            }
            else
            {
                // Falls back to the default art so an icon from a previously shown unit is not
                // left on the button.
                mAbilityButton.SetBackground("ButtonBuddySpecial.png");
            }
        }

        // Layout runs on every reset and docks both trees, whichever one is parented, so a later
        // mode switch needs no extra layout.
        Layout();
    }

    public void Layout()
    {
        Size = new Vector2(128, 128);

        Vector2 labelSize = new Vector2(Size.x, 36); // Special, Stay, Follow and Swap 
        // With Size.x 128, xMargin is 32 and the Stay/Follow labels are 96 wide, shifted 32
        // outward so they sit beside the D-pad.
        int xMargin = (int)(Size.x / 4.0f);
        Vector2 halfLabelSize = new Vector2(Size.x / 2 + xMargin, 36); // Stay, Follow
        Vector2 buttonSize = new Vector2(96, 96);
        // Each button takes its width plus the stack spacing of 8. For two buttons that is 208 by
        // 96.
        Vector2 stackSize = new Vector2((buttonSize.x + 8) * mButtons.Count, buttonSize.y);
        Vector2 hotkeyLabelSize = new Vector2(48, 36);

        // Both the D-pad sprite and the gamepad node are docked at the full 128 by 128 panel size,
        // with the labels placed over them.
        mGamepadNode.DockInside(this, InnerDock.Center, Size);

        mDPAD.DockInside(mGamepadNode, InnerDock.Center, Size);
        mSpecialLabel.DockInside(mGamepadNode, InnerDock.TopCenter, labelSize);
        mStayLabel.DockInside(mGamepadNode, InnerDock.Left, halfLabelSize, -xMargin);
        mFollowLabel.DockInside(mGamepadNode, InnerDock.Right, halfLabelSize, xMargin);
        mSwapLabel.DockInside(mGamepadNode, InnerDock.BottomCenter, labelSize);

        mMouseNode.DockInside(this, InnerDock.Right, stackSize);

        mButtonStack.DockInside(mMouseNode, InnerDock.Center, stackSize);
        // The stack is cleared before restacking so that repeated Layout calls from ResetAll do
        // not add the buttons twice.
        mButtonStack.ClearStack();
        for (int i = 0; i < mButtons.Count; ++i)
        {
            mButtonStack.StackChild(mButtons[i], buttonSize);
        }
        // Each hotkey label is 48 by 36, docked at the bottom-left corner of its 96 by 96 button
        // and offset by 11 and 7.
        mAbilityHotkeyLabel.DockInside(mAbilityButton, InnerDock.BottomLeft, hotkeyLabelSize, 11, 7);
        mStateHotkeyLabel.DockInside(mStateButton, InnerDock.BottomLeft, hotkeyLabelSize, 11, 7);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.Instance.AddSignalUpdate(HandleUpdate);
        // ResetAllBool and ResetAll are the same delegates removed in HandleRemovedFromStage, so
        // the subscriptions pair up.
        FInputManager.AddOnInputModeChanged(ResetAllBool);
        FInputManager.AddOnPromptArtChanged(ResetAll);
        // Runs once on add so the correct tree is shown and laid out before the first update.
        ResetAll();
    }

    public override void HandleRemovedFromStage()
    {
        // Unsubscribes before calling the base, the reverse of the order used when the panel is
        // added.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        FInputManager.RemoveOnInputModeChanged(ResetAllBool);
        FInputManager.RemoveOnPromptArtChanged(ResetAll);
        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Label colours and button art only change when BuddyMode differs from mLastBuddyMode.
        if (FApp.World != null && FApp.World.BuddyMode != mLastBuddyMode)
        {
            switch (FApp.World.BuddyMode)
            {
                // In gamepad mode Follow gives the follow label the Emphasis colour and the stay
                // label the selected-button colour; in mouse mode only the state button art
                // changes.
                case FWorld.BuddyModes.Follow:
                    if (FInputManager.GamepadMode)
                    {
                        mStayLabel.Color = FColorNames.Get("UI.SelectedButtonForeground");
                        mFollowLabel.Color = FColorNames.Get("UI.Emphasis");
                    }
                    else
                    {
                        mStateButton.SetBackground("ButtonFollow.png");
                    }
                    break;

                // Stay mirrors the Follow case: the stay label gets Emphasis and the state button
                // shows the stay art.
                case FWorld.BuddyModes.Stay:
                    if (FInputManager.GamepadMode)
                    {
                        mStayLabel.Color = FColorNames.Get("UI.Emphasis");
                        mFollowLabel.Color = FColorNames.Get("UI.SelectedButtonForeground");
                    }
                    else
                    {
                        mStateButton.SetBackground("ButtonStay.png");
                    }
                    break;
            }
        }
    }

    public void HandleButtonAbility(FUIButton button)
    {
        // The button argument is not used; null is forwarded, and nothing happens when PageWorld
        // is null.
        FApp.PageWorld?.HandleButtonBuddyAbility(null);
    }

    public void HandleButtonState(FUIButton button)
    {
        // Same forwarding as the ability button, to the page world's buddy state handler.
        FApp.PageWorld?.HandleButtonBuddyState(null);
    }
}
