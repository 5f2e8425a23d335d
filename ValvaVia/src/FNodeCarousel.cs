/*
 * Modal tab bar docked at the top of the screen, with one tab button for each
 * FPageWorld.PanelOrder value between 0 and Max. Releasing a tab asks PageWorld to switch from the
 * current panel to that one. A full-screen collider behind the bar closes it on a tap, but only on
 * mobile. While on stage it watches input mode and prompt art to switch between gamepad glyphs and
 * a mouse close button. Adding it to the stage hides the HUD and pauses the world, and removal
 * restores both. It closes itself whenever a popup appears, and it maps keys to other pages.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FNodeCarousel : FNode
{
    //====================================================================
    //	Variables
    //====================================================================
    protected FUICollider mWholeScreenCollider;

    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FSprite mPreviousButton;
    protected FSprite mNextButton;

    protected FUIButton mButtonClose;
    protected FSprite mCloseGlyph;
    protected FLabel mCloseLabel;

    //====================================================================
    //	Variables
    //====================================================================
    protected Vector2 mSize = Vector2.zero;
    protected Vector2 mColliderSize = Vector2.zero;

    /// <summary>
    /// Tabs in enum order; each button's Data holds its PanelOrder as an int.
    /// </summary>
    protected List<FUIButton> mTabs = new List<FUIButton>();
    protected Vector2 mTabSize = Vector2.zero;

    public Vector2 Size
    {
        get { return mSize; }
    }

    public override int RequiredInputMapCategoryID
    {
        get { return 2; }
    }

    public FNodeCarousel(string name) : base(name)
    {
        mWholeScreenCollider = new FUICollider("", false);
        mWholeScreenCollider.AddSignalRelease(HandleWholeScreenCollider);
        mWholeScreenCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite(Name + ".CarouselItemGridBackground", "DialogTabBar.png");
        mDialogBackground.SetParent(mDialog);

        // Previous, next and close glyphs are looked up for human player A.
        mPreviousButton = new FSprite(Name + ".PreviousButton", FInputManager.Instance.GetSmallGlyph(5, FInputManager.RewiredPlayerForHumanPlayerA));
        mPreviousButton.SetParent(mDialog);
        
        mNextButton = new FSprite(Name + ".NextButton", FInputManager.Instance.GetSmallGlyph(4, FInputManager.RewiredPlayerForHumanPlayerA));
        mNextButton.SetParent(mDialog);

        mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph(6, FInputManager.RewiredPlayerForHumanPlayerA));
        mCloseGlyph.SetParent(mDialog);

        mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton"), 36, true, true);
        mCloseLabel.Justify(FNode.Sides.Left, FNode.Sides.Middle);
        mCloseLabel.SetParent(mDialog);

        // Value 0 is skipped and the loop stops at Max, so no tab is made for 0, for Max, or for
        // anything after Max. For example, values 0, 1, 2, 3 with Max = 3 give tabs for 1 and 2.
        FPageWorld.PanelOrder[] panelOrders = (FPageWorld.PanelOrder[])Enum.GetValues(typeof(FPageWorld.PanelOrder));

        foreach (var panelOrder in panelOrders)
        {
            if ((int)panelOrder == 0)
            {
                continue;
            }

            if (panelOrder == FPageWorld.PanelOrder.Max)
            {
                break;
            }

            var button = new FUIButton(Name + ".Button." + panelOrder.ToString());
            button.SetParent(mDialog);
            button.SetBackground("ButtonTabSelected.png");
            button.SetText("", "DefaultStyle", 36.0f, 8.0f);
            button.ScalePressed = Vector2.one;
            button.Data = (int)panelOrder;
            button.AddHandleRelease(HandlePanelButtonRelease);
            mTabs.Add(button);
        }

        mButtonClose = new FUIButton(Name + ".CloseButton");
        mButtonClose.SetBackground("ButtonCloseInner.png");
        mButtonClose.AddHandleRelease(HandleCloseButton);
        mButtonClose.SetParent(mDialog);

        Modal = true;

        // Layout indexes mTabs[0] and the last tab, so at least one tab must exist by this point.
        Layout();
    }

    //====================================================================
    //	Layout
    //====================================================================
    protected void Layout()
    {
        // The bar takes the panel width and a fixed height of 128, while the collider covers the
        // whole screen.
        mSize = new Vector2(FPageWorld.PanelSize.x, 128);
        mColliderSize = Futile.Screen.Size;

        mWholeScreenCollider.DockInside(this, InnerDock.Center, mColliderSize, 0.0f, 0.0f);
        mDialog.DockInside(this, InnerDock.MiddleTop, mSize, 0.0f, -FPageWorld.cPanelMargin);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, mSize, 0, 0.0f);

        mTabSize = new Vector2(256.0f, 96.0f);

        // Tab centres are spread symmetrically around the middle. With 3 tabs of width 256, offset
        // starts at 256, giving x positions -256, 0 and 256.
        float offset = mTabSize.x * 0.5f * (mTabs.Count - 1);

        for (int i = 0; i < mTabs.Count; ++i)
        {
            mTabs[i].DockInside(mDialog, InnerDock.MiddleBottom, mTabSize, -offset, 0.0f);
            offset -= mTabSize.x;
        }

        Vector2 panelArrowButtonSize = new Vector2(96.0f, 96.0f);

        // The arrow glyphs sit just outside the first and last tabs.
        mPreviousButton.DockOutside(mTabs[0], OuterDock.Left, panelArrowButtonSize, 0.0f, 0.0f);
        mNextButton.DockOutside(mTabs[mTabs.Count - 1], OuterDock.Right, panelArrowButtonSize, 0.0f, 0.0f);

        // The close button and close glyph share one spot; OnInputModeChanged keeps only one of
        // them parented.
        mButtonClose.DockInside(mDialog, InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);            
        mCloseGlyph.DockInside(mDialog, InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        mCloseLabel.DockOutside(mCloseGlyph, OuterDock.Left, new Vector2(128.0f, FUI.Buttons.BackButtonSize.y), -8.0f, 0.0f);
    }

    /// <summary>
    /// In gamepad mode the arrow and close glyphs and the close label are shown, and otherwise they
    /// are removed. The clickable close button appears only when not in gamepad mode and not on
    /// mobile.
    /// </summary>
    protected void OnInputModeChanged(bool gamepad)
    {
        if (gamepad)
        {
            mPreviousButton.SetParent(mDialog);
            mNextButton.SetParent(mDialog);
            mCloseGlyph.SetParent(mDialog);
            mCloseLabel.SetParent(mDialog);
        }
        else
        {
            mPreviousButton.Unparent();
            mNextButton.Unparent();
            mCloseGlyph.Unparent();
            mCloseLabel.Unparent();
        }

        if (gamepad || FApp.OnMobile())
        {
            mButtonClose.Unparent();
        }
        else
        {
            mButtonClose.SetParent(mDialog);
        }
    }

    /// <summary>
    /// Only the close glyph is re-fetched when the prompt art changes.
    /// </summary>
    protected void OnPromptArtChanged()
    {
        string closeGlyph = FInputManager.Instance.GetSmallGlyph(6, FInputManager.RewiredPlayerForHumanPlayerA);

        mCloseGlyph.SetSprite(closeGlyph);
    }

    //====================================================================
    //	Open & Close
    //====================================================================

    public override void HandleAddedToStage()
    {
        // The current input mode is applied right after subscribing so the visible controls are
        // correct before any change event arrives. HandleRemovedFromStage undoes each
        // subscription, the HUD hiding and the pause.
        base.HandleAddedToStage();

        Futile.Instance.AddSignalUpdate(HandleUpdate);

        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        OnInputModeChanged(FInputManager.GamepadMode);

        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

        FApp.PageWorld.HideHudElements(false);

        if (FApp.World != null)
        {
            FApp.World.RequestPauseGame(false);
        }

        RefreshButtons();
    }

    /// <summary>
    /// These move the whole dialog in and out, while the full-screen collider stays parented.
    /// </summary>
    public void ShowButtons()
    {
        mDialog.SetParent(this);
    }

    public void HideButtons()
    {
        mDialog.Unparent();
    }

    /// <summary>
    /// Titles come from PageWorld. The current panel's tab gets the selected background, colour and
    /// 48-point text, and the others get the unselected look at 36 points.
    /// </summary>
    public void RefreshButtons()
    {
        foreach (var button in mTabs)
        {
            var value = (FPageWorld.PanelOrder)button.Data;
            var text = FApp.PageWorld.GetPanelTitle(value);
            button.SetText(text, "DefaultStyle", 48.0f, 8.0f);

            if (value == FPageWorld.CurrentPanel)
            {
                button.SetBackground("ButtonTabSelected.png");
                button.SetLabelColor(FColorNames.Get("UI.SelectedButtonForeground"));
                button.SetTextPointSize(48.0f);
            }
            else
            {
                button.SetBackground("ButtonTabUnselected.png");
                button.SetLabelColor(FColorNames.Get("UI.UnselectedButtonForeground"));

                button.SetTextPointSize(36.0f);
            }

            button.MarkDirtyRecursive();
        }
    }
    //====================================================================
    //	Remove
    //====================================================================
    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.ShowHudElements();
        }

        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);

        if (FApp.World != null)
        {
            FApp.World.RequestResumeGame();
        }

        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Runs every frame while on stage, because the update signal is added on stage and removed on
    /// removal.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if ((FApp.PageWorld != null) && FApp.PageWorld.AnyPopupsOnStage())
        {
            Close();
        }
    }

    /// <summary>
    /// Plays the close sound, then leaves the actual closing to PageWorld.CloseCarousel.
    /// </summary>
    public void Close()
    {
        FApp.SoundManager.PlaySoundSet("UIPage.Close");
        FApp.PageWorld.CloseCarousel();
    }

    //====================================================================
    //	Input
    //====================================================================

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }

        // Escape or the key mapped to "Journal" closes the carousel.
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape) ||
            e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("Journal")))
        {
            Close();
            return;
        }

        // Each shortcut opens another page for player A, and each branch returns, so one event
        // triggers at most one page.
        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowInventory"), EventModifiers.FunctionKey, true, false))
        {
            FApp.PageWorld?.ShowInventory(FInputManager.RewiredPlayerForHumanPlayerA, false);
            return;
        }

        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowMap"), EventModifiers.FunctionKey, true, false))
        {
            FApp.PageWorld?.ShowDungeonMap(FInputManager.RewiredPlayerForHumanPlayerA, false);
            return;
        }

        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowQuests"), EventModifiers.FunctionKey, true, false))
        {
            FApp.PageWorld?.ShowQuests(FInputManager.RewiredPlayerForHumanPlayerA, false);
            return;
        }

        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowCrafting"), EventModifiers.FunctionKey, true, false))
        {
            FApp.PageWorld?.ShowCrafting(FInputManager.RewiredPlayerForHumanPlayerA, false, true);
            return;
        }

        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowParty"), EventModifiers.FunctionKey, true, false))
        {
            FApp.PageWorld?.ShowParty(FInputManager.RewiredPlayerForHumanPlayerA, false);
            return;
        }
    }

    //====================================================================
    //	Private
    //====================================================================

    protected void HandleWholeScreenCollider(FUICollider collider, FTouch touch)
    {
        if (FApp.OnMobile())
        {
            Close();
        }
    }

    /// <summary>
    /// Data is cast back to PanelOrder, and PageWorld moves from the current panel to the chosen
    /// one.
    /// </summary>
    protected void HandlePanelButtonRelease(FUIButton button)
    {
        if (button == null)
        {
            return;
        }

        var panelOrder = (FPageWorld.PanelOrder)button.Data;

        FApp.PageWorld.UpdatePanels(FPageWorld.CurrentPanel, panelOrder);
    }

    protected void HandleCloseButton(FUIButton button)
    {
        Close();
    }
}
