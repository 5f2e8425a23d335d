/*
 * Shows the quest page as a dialog holding a quest list and, on mobile only, a button for buying
 * the next chapter. Adding it to stage hides the carousel and HUD elements, refreshes and relays
 * the quest list, and decides whether the purchase button appears; removing it restores the HUD.
 * Gamepad input closes the page or moves between panels. The purchase button opens a yes/no dialog
 * whose yes action buys the stored chapter and then rechecks the button.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPanelQuest : FUIButtonSelectionNode
{
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FPanelQuestSub mQuests;
    /// <summary>
    /// The button is created only on mobile and is null elsewhere; Layout and
    /// CheckPurhaseChapterButtonState both test for null before using it.
    /// </summary>
    protected FUIButton mPurchaseChapterButton;

    public Vector2 Size { get; protected set; }
    public override int RequiredInputMapCategoryID { get { return 2; } }

    /// <summary>
    /// Key is what BuyChapter receives, and an empty Key means nothing to buy. Value is the chapter
    /// number shown in the texts, and a negative Value shows blank on the button.
    /// </summary>
    private KeyValuePair<string, int> mCurrentChapterToPurchase = new KeyValuePair<string, int>("", -1);

    public FPanelQuest(string name) : base(name)
    {
        mDialog = new FNode(name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite("DialogTabBody.png");
        mDialogBackground.SetParent(mDialog);
        mDialogBackground.ExpandToFill(mDialog);
        
        mQuests = new FPanelQuestSub(Name + ".Quests");
        mQuests.SetParent(mDialog);

        if (FApp.OnMobile())
        {
            mPurchaseChapterButton = new FUIButton(Name + ".PurchaseChapter");
            mPurchaseChapterButton.SetBackground("Button004.png");
            // The button starts with empty text; ShowUnlockChapterButton fills it in.
            mPurchaseChapterButton.SetText("", "DefaultStyle", 36f, 8f);
            mPurchaseChapterButton.SetParent(mDialog);

            mPurchaseChapterButton.AddHandleRelease(HandlePurchaseChapterButton);
        }
    }

    public void Layout()
    {
        Size = FPageWorld.PanelSize;

        int margin = 24;
        mDialog.DockInside(this, FNode.InnerDock.Bottom, Size, 0f, FPageWorld.cPanelMargin);

        // Example: a panel size of 1000 by 600 gives an inner quest area of 952 by 552, docked 24
        // up from the dialog's bottom.
        Vector2 innerSize = new Vector2(Size.x - margin * 2, Size.y - margin * 2);
        mQuests.Layout(innerSize);
        mQuests.DockInside(mDialog, FNode.InnerDock.Bottom, innerSize, 0f, margin);

        if (mPurchaseChapterButton != null)
        {
            Vector2 buttonSize = new Vector2(500f, 96f);
            // The button sits inside the quest list's top-left corner, inset by the margin on both
            // axes.
            mPurchaseChapterButton.DockInside(mQuests, FNode.InnerDock.TopLeft, buttonSize, margin, -margin);
        }
    }

    public override void HandleAddedToStage()
    {
        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.ShowCarousel(false);
        }

        MoveToTop();

        base.HandleAddedToStage();
        Futile.Instance.AddSignalUpdate(HandleUpdate);
        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        OnInputModeChanged(FInputManager.GamepadMode);
        // The list is refreshed first and then laid out again at its existing size, so the new
        // entries are placed.
        mQuests.RefreshQuests();
        mQuests.Layout(mQuests.Size);

        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.HideHudElements(false);
        }

        // The purchase state is re-evaluated every time the page appears.
        CheckPurhaseChapterButtonState();
    }

    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);

        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.ShowHudElements();
        }

        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

    /// <summary>
    /// Two event codes close the page. The two paging codes are consumed only while a page world
    /// exists, and any other event goes to the base handler.
    /// </summary>
    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
        {
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, 6, true))
        {
            Close();
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, 26, true))
        {
            Close();
            return;
        }

        if (FApp.PageWorld == null)
        {
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, 4, true))
        {
            FApp.PageWorld.NextPanel();
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, 5, true))
        {
            FApp.PageWorld.PreviousPanel();
            return;
        }

        base.HandleGamepadEvent(deltaTime, e);
    }

    protected void OnInputModeChanged(bool gamepad)
    {
    }

    protected void HandleCloseButton(FUIButton button)
    {
        Close();
    }

    /// <summary>
    /// Tapping the collider closes the page only on mobile.
    /// </summary>
    protected void HandleColliderTap(FUICollider collider, FTouch touch)
    {
        if (FApp.OnMobile())
        {
            Close();
        }
    }

    public void Close()
    {
        FApp.SoundManager.PlaySoundSet("UIPage.Close");

        FApp.PageWorld.CloseCarousel();
    }

    /// <summary>
    /// The button shows only when there are no current quests and a next chapter key exists. If
    /// UnityPurchaser is null, the previously stored chapter is kept.
    /// </summary>
    public void CheckPurhaseChapterButtonState() // to check if we should show the unlock chapter buttons
    {
        if (mPurchaseChapterButton == null)
        {
            return;
        }

        if (FApp.UnityPurchaser != null)
        {
            mCurrentChapterToPurchase = FApp.UnityPurchaser.NextChapterToPurchase();
        }

        bool hasQuests = FApp.PlayerMeta?.PlayerQuestManager?.CurrentQuests != null && FApp.PlayerMeta.PlayerQuestManager.CurrentQuests.Count > 0;

        if (hasQuests || string.IsNullOrEmpty(mCurrentChapterToPurchase.Key)) // no next chapter to purchase
        {
            HideUnlockChapterButton();
        }
        else
        {
            ShowUnlockChapterButton();
        }
    }

    protected void ShowUnlockChapterButton()
    {
        mPurchaseChapterButton.SetParent(mDialog);

        // A negative chapter value formats the button text with an empty string instead of a
        // number.
        if (mCurrentChapterToPurchase.Value >= 0)
        {
            mPurchaseChapterButton.SetText(FLoc.Format("UnlockChapterButton", mCurrentChapterToPurchase.Value), "DefaultStyle", 64f, 8f);
        }
        else
        {
            mPurchaseChapterButton.SetText(FLoc.Format("UnlockChapterButton", ""), "DefaultStyle", 64f, 8f);
        }

        MarkDirtyRecursive();
    }

    protected void HideUnlockChapterButton()
    {
        mPurchaseChapterButton.Unparent();
        MarkDirtyRecursive();
    }

    protected void HandlePurchaseChapterButton(FUIButton button)
    {
        // This runs only when the player confirms. It buys the stored chapter and then rechecks
        // state, so the button can hide once no further chapter remains.
        System.Action action = () =>
        {
            if (FApp.UnityPurchaser != null && string.IsNullOrEmpty(mCurrentChapterToPurchase.Key) == false)
            {
                FApp.UnityPurchaser.BuyChapter(mCurrentChapterToPurchase.Key);
            }

            CheckPurhaseChapterButtonState();
        };

        // Without a chapter key, pressing the button opens no dialog.
        if (string.IsNullOrEmpty(mCurrentChapterToPurchase.Key) == false)
        {
            string title = FLoc.Format("UnlockChapter.Title", mCurrentChapterToPurchase.Value);
            string description = FLoc.Format("UnlockChapter.Description", mCurrentChapterToPurchase.Value);
            string yes = FLoc.GetString("YesButton");
            string no = FLoc.GetString("NoButton");

            FApp.HUD.OpenYesNoDialog(title, description, yes, action, no, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1, false);
        }
    }
}
