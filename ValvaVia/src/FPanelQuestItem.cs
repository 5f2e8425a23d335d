/*
 * Builds one scrollable row of the quest panel for a single quest: a toggle button, a title, short
 * and long description labels, and one FPanelQuestItemEntry for each visible requirement of the
 * quest's completion trigger. Releasing the toggle or the row-wide collider makes this quest the
 * player's active one, then asks the owning FPanelQuestSub to recheck the toggles of all rows.
 * Layout must run before RefreshItemSize, which reads the extents that Layout produced. Entries
 * call HandleSizeChanged when their text changes, which reruns Layout for the whole row.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPanelQuestItem : FUIScrollListItem
{
    /// <summary>
    /// Fixed width shared by the row, its title and every entry; all label widths in Layout are
    /// derived from it.
    /// </summary>
    public const float cDesiredWidth = 1500.0f;

    public Vector2              Size { get; protected set; }
    public FUIToggleButtonSelection MakeActiveButton { get; protected set; }
    public bool                 ErrandQuest { get; protected set; }
    public FProtoQuest          ProtoQuest { get; protected set; }

    protected FUICollider                       mCollider;
    protected FLabel                            mTitle;
    protected FLabel                            mDetails;
    protected FLabel                            mLongDetails;
    protected FPanelQuestSub                    mParentPanel;
    protected List<FPanelQuestItemEntry>        mEntries = new List<FPanelQuestItemEntry>();

    public FPanelQuestItem(string name, FPanelQuestSub parentPanel, FProtoQuest quest, bool isActiveQuest)
    {
        ProtoQuest = quest;
        mParentPanel = parentPanel;
        ErrandQuest = quest.Errand;

        // Collider is used to make it so that it's possible to click anywhere in the quest panel
        mCollider = new FUICollider("Collider", false);
        mCollider.SetParent(this);
        mCollider.AddSignalRelease(HandleColliderRelease);

        MakeActiveButton = new FUIToggleButtonSelection("Button.MakeActive", 12);
        // Errand quests get the side-quest button art and title color; every other quest uses the
        // main ones.
        if (quest.Errand)
        {
            MakeActiveButton.SetForeground("ButtonSideQuestOn.png", true);
            MakeActiveButton.SetForegroundUnchecked("ButtonSideQuestOff.png");
        }
        else
        {
            MakeActiveButton.SetForeground("ButtonQuestOn.png", true);
            MakeActiveButton.SetForegroundUnchecked("ButtonQuestOff.png");
        }

        // The toggle flips itself on release; MakeThisQuestActive then sets the real active quest
        // and the parent rewrites Checked on every row, so only the active quest's button stays
        // checked.
        MakeActiveButton.AddHandleRelease(MakeThisQuestActive);
        MakeActiveButton.Checked = isActiveQuest;
        MakeActiveButton.SetParent(this);

        // A null VisibleName is shown as an empty title.
        mTitle = new FLabel(Name + ".Title", "DefaultStyle", quest.VisibleName ?? "", 48.0f);
        if (quest.Errand)
            mTitle.Color = FColorNames.Get("UI.SideQuest.Title");
        else
            mTitle.Color = FColorNames.Get("UI.Title");
        mTitle.SetParent(this);
        mTitle.JustificationX = FNode.Sides.Left;

        string desc = quest.Details;
        mDetails = new FLabel(Name + ".Details", "DefaultStyle", desc, 36.0f);
        mDetails.Color = FColorNames.Get("UI.Detail");
        mDetails.Wrap = true;
        mDetails.SetParent(this);
        mDetails.JustificationX = FNode.Sides.Left;

        string fullDesc = quest.LongDetails;
        mLongDetails = new FLabel(Name + ".LongDetails", "DefaultStyle", fullDesc, 36.0f);
        mLongDetails.Color = FColorNames.Get("UI.Detail");
        mLongDetails.Wrap = true;
        mLongDetails.SetParent(this);
        mLongDetails.JustificationX = FNode.Sides.Left;

        // Runs last because it reads ProtoQuest; the entries it creates are not parented until
        // Layout.
        SetupEntries();
    }

    protected void MakeThisQuestActive(FUIButton b)
    {
        // Ignores releases from any button other than this row's own toggle.
        if (b != MakeActiveButton)
            return;

        var questManager = FApp.PlayerMeta?.PlayerQuestManager;
        // Without player data nothing changes and no sound plays.
        if (questManager == null)
            return;

        FApp.SoundManager.PlaySoundSet("UIPage.QuestSwitch");
        questManager.SetActiveQuestDBID(ProtoQuest.DBID);
        mParentPanel.RefreshActiveToggleButtons();
    }

    public void HandleColliderRelease(FUICollider collider, FTouch touch)
    {
        // Same steps as MakeThisQuestActive, reached by releasing the collider that covers the
        // row.
        if (collider != mCollider)
            return;

        var questManager = FApp.PlayerMeta?.PlayerQuestManager;
        if (questManager == null)
            return;

        FApp.SoundManager.PlaySoundSet("UIPage.QuestSwitch");
        questManager.SetActiveQuestDBID(ProtoQuest.DBID);
        mParentPanel.RefreshActiveToggleButtons();
    }

    protected void SetupEntries()
    {
        if (ProtoQuest == null)
            return;

        // Without the world's trigger set, or if the completion trigger is not found, the row gets
        // no requirement lines.
        if (FApp.World == null || FApp.World.Triggers == null)
            return;

        FTrigger trigger = null;
        // Only visible requirements get entries, each with its index among all requirements, so
        // with requirements [visible, hidden, visible] the entries get indices 0 and 2.
        if (FApp.World.Triggers.TryGetTrigger(ProtoQuest.CompleteTriggerName, out trigger))
        {
            int i = 0;
            foreach (var req in trigger.Requirements)
            {
                if (req != null && req.Visible)
                {
                    FPanelQuestItemEntry entry = new FPanelQuestItemEntry(ProtoQuest, "", i, HandleSizeChanged);
                    mEntries.Add(entry);
                }
                ++i;
            }
        }
    }

    public override void Layout()
    {
        // The top band is 64 high and the button is a 64 by 64 square; title and entry rows use
        // 42.
        Vector2 desiredSize = new Vector2(cDesiredWidth, 64.0f);
        Vector2 buttonSize = new Vector2(desiredSize.y, desiredSize.y);
        Vector2 desiredTitleSize = new Vector2(cDesiredWidth, 42.0f);
        Vector2 desiredEntrySize = new Vector2(cDesiredWidth, 42.0f);

        float totalEntryHeight = 0.0f;
        for (int i = 0; i < mEntries.Count; ++i)
        {
            mEntries[i].DesiredSize = desiredEntrySize;
            mEntries[i].Layout();
            totalEntryHeight += mEntries[i].Size.y;
        }
        Vector2 totalEntrySize = new Vector2(cDesiredWidth, totalEntryHeight);

        // Height is 64 plus 42 plus the summed entry heights, e.g. two 42-high entries give 64 +
        // 42 + 84 = 190.
        Size = new Vector2(cDesiredWidth, desiredSize.y + desiredTitleSize.y + totalEntrySize.y);

        mCollider.ExpandToFill(this, 0.0f, 0.0f);
        MakeActiveButton.DockInside(this, InnerDock.TopLeft, buttonSize, 100.0f, -16.0f);
        // Title, details and long details share a width of 1500 - 64 - 32 - 16 = 1388.
        mTitle.DockOutside(MakeActiveButton, OuterDock.Right, desiredSize.x - buttonSize.x - 32.0f - 16.0f, desiredSize.y, 16.0f, 0.0f);

        // Each description label takes its own wrapped text height and docks under the label above
        // it.
        mDetails.DockOutside(mTitle, OuterDock.BottomLeft, desiredSize.x - buttonSize.x - 32.0f - 16.0f, mDetails.TextHeight, 0.0f, 0.0f);

        mLongDetails.DockOutside(mDetails, OuterDock.BottomLeft, desiredSize.x - buttonSize.x - 32.0f - 16.0f, mLongDetails.TextHeight, 0.0f, 0.0f);

        FNode entryParent = mLongDetails;

        // Entries are re-parented and chained on every call, each docked below the previous one
        // starting under the long details, so a taller entry pushes all later ones down.
        for (int i = 0; i < mEntries.Count; ++i)
        {
            mEntries[i].SetParent(this);
            mEntries[i].DockOutside(entryParent, OuterDock.BottomLeft, mEntries[i].Size, 0.0f, 0.0f);
            entryParent = mEntries[i];
        }

        // Marks the subtree for redraw once all children have moved.
        MarkDirtyRecursive();
    }

    public void RefreshItemSize()
    {
        // Width follows the title's extents; height is a 16 margin plus the title, both
        // description text heights and each entry's extents, so it reflects the last Layout.
        Vector2 size = Vector2.zero;

        size.x = mTitle.Extents.size.x;
        size.y += 16;

        size.y += mTitle.Extents.size.y;
        size.y += mDetails.TextHeight;
        size.y += mLongDetails.TextHeight;
        for (int i = 0; i < mEntries.Count; ++i)
            size.y += mEntries[i].Extents.size.y;

        // ItemSize, unlike Size, includes the heights of both description labels.
        ItemSize = size;
    }


    /// <summary>
    /// Passed to every entry as its size-changed callback, so a requirement line whose text rewraps
    /// relayouts the whole row.
    /// </summary>
    public void HandleSizeChanged()
    {
        Layout();
    }

    /// <summary>
    /// Forwards the container's collider to the row-wide collider, skipping it if that collider
    /// does not exist.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if (mCollider != null)
            mCollider.SetParentContainerCollider(parentCollider);
    }
}
