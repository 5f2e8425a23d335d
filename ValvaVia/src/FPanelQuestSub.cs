/*
 * Quest tab content: a vertical scroll list of FPanelQuestItem rows grouped under a story header
 * and an errand header, plus a footer instruction line or a no-quests message. RefreshQuests
 * rebuilds the whole list from the player's current quests, orders rows by quest-chain order and
 * registers each selectable row's toggle as a gamepad selectable node. SetSelectedButton maps a
 * selectable index to a scroll list index by counting header items. Rows call
 * RefreshActiveToggleButtons after a quest is made active, and input mode changes swap the
 * instruction text and whether a button is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FPanelQuestSub : FUIButtonSelectionNode
{
    public Vector2					Size { get; protected set; }
    public FUIScrollListGrid        ScrollList { get; protected set; }

    /// <summary>
    /// Row counts per group, kept for the header offsets in SetSelectedButton.
    /// </summary>
    protected int					mNumStoryQuests;
    protected int					mNumErrandQuests;
    public FLabel					mInstructions;
    public FLabel					mNoQuestsLabel;

    public FPanelQuestSub(string name) : base(name)
    {
        ScrollList = new FUIScrollListGrid("QuestScrollList", FUIScrollListGrid.Orientations.Vertical, true);
        ScrollList.ItemMargin = new Vector2(0.0f, 50.0f);
        ScrollList.SetParent(this);

        mInstructions = new FLabel(Name + ".Instructions", "DefaultStyle", FLoc.GetString("Quest.Instructions.Gamepad"), 36.0f, true);
        mInstructions.Color = FColorNames.Get("White");
        mInstructions.SetParent(this);

        mNoQuestsLabel = new FLabel(Name + ".NoQuestsLabel", "DefaultStyle", FLoc.GetString("PanelQuests.NoQuests"), 48.0f, true);
        mNoQuestsLabel.Color = FColorNames.Get("Gray");
        mNoQuestsLabel.SetParent(this);
    }

    public void RefreshQuests()
    {
        // Everything is rebuilt: old rows, headers and selectable nodes are dropped first.
        ScrollList.RemoveItems(true);
        ClearSelectableNodes(true, false);

        var questManager = FApp.PlayerMeta?.PlayerQuestManager;
        var activeQuestDBIDs = questManager?.CurrentQuests;

        // Assign the quest chain order to all the quests
        var questChainNames = questManager?.ChainOrder;

        List<FPanelQuestItem> questItems = new List<FPanelQuestItem>();

        // Set up quests based on current and past active quest id list
        if (activeQuestDBIDs != null)
        {
            // Quest IDs with no matching proto quest are skipped, and each row's toggle starts
            // checked only for the active quest.
            foreach(var protoQuestDBID in activeQuestDBIDs)
            {
                FProtoQuest protoQuest = ValvaVia.FMeta.QuestManager.GetProtoQuestByDBID(protoQuestDBID);
                if (protoQuest != null)
                {
                    bool isQuestActive = questManager.IsTheActiveQuest(protoQuestDBID);
                    FPanelQuestItem questItem = new FPanelQuestItem(Name + ".QuestItem", this, protoQuest, isQuestActive);
                    questItems.Add(questItem);
                }
            }
        }
        
        int currentIndex = 0;
        // Maps each non-empty chain name to its position among non-empty names in ChainOrder, so
        // ["A", "", "B"] gives A 0 and B 1. Dictionary.Add throws if the same name appears twice.
        var chainNameToOrderIndex = new Dictionary<string, int>();
        if (questChainNames != null)
        {
            // Set up quests chain order
            foreach (string questChainName in questChainNames)
            {
                if (!string.IsNullOrEmpty(questChainName))
                {
                    chainNameToOrderIndex.Add(questChainName, currentIndex);
                    ++currentIndex;
                }
            }
        }

        // Rows sort by their chain's position, with int.MaxValue passed as the fallback for chains
        // not in the map. List.Sort is not stable, so rows in the same chain have no guaranteed
        // relative order.
        questItems.Sort((a, b) =>
        {
            string aChain = a.ProtoQuest.QuestChain;
            int aIndex = chainNameToOrderIndex.Get(aChain, int.MaxValue);
            string bChain = b.ProtoQuest.QuestChain;
            int bIndex = chainNameToOrderIndex.Get(bChain, int.MaxValue);

            if (aIndex < bIndex)
                return -1;

            if (aIndex > bIndex)
                return 1;

            return 0;
        });

        // Sort quest items into story and errands lists
        List<FPanelQuestItem> storyItems = FListPool<FPanelQuestItem>.Get();
        // Pooled lists are used only to split the sorted rows; the rows themselves stay in the
        // scroll list after the lists are released.
        List<FPanelQuestItem> errandItems = FListPool<FPanelQuestItem>.Get();

        foreach (var questItem in questItems)
        {
            if (questItem.ErrandQuest)
                errandItems.Add(questItem);
            else
                storyItems.Add(questItem);
        }

        // Add the story items to the list
        if (storyItems.Count > 0)
        {
            // A header is added only when its group has rows, which is why SetSelectedButton
            // checks the counts.
            FPanelQuestHeader storyHeader = new FPanelQuestHeader(FLoc.GetString("Quest.Header.StoryMissions"));
            ScrollList.AddItem(storyHeader);
        }
        mNumStoryQuests = storyItems.Count;

        for (int i = 0; i < storyItems.Count; ++i)
        {
            // Layout comes before RefreshItemSize, since the latter reads the extents that Layout
            // set.
            storyItems[i].Layout();
            storyItems[i].RefreshItemSize();

            ScrollList.AddItem(storyItems[i]);

            // Quests not selectable as focus quests are still listed, but their toggles get no
            // gamepad selection.
            if (storyItems[i].ProtoQuest.SelectableAsFocusQuest)
                AddSelectableNode(storyItems[i].MakeActiveButton);
        }

        // Add the errands items to the list
        if (errandItems.Count > 0)
        {
            FPanelQuestHeader errandHeader = new FPanelQuestHeader(FLoc.GetString("Quest.Header.Errands"));
            ScrollList.AddItem(errandHeader);
        }
        mNumErrandQuests = errandItems.Count;

        for (int i = 0; i < errandItems.Count; ++i)
        {
            errandItems[i].Layout();
            errandItems[i].RefreshItemSize();

            ScrollList.AddItem(errandItems[i]);

            if (errandItems[i].ProtoQuest.SelectableAsFocusQuest)
                AddSelectableNode(errandItems[i].MakeActiveButton);
        }

        FListPool<FPanelQuestItem>.Release(storyItems);
        FListPool<FPanelQuestItem>.Release(errandItems);

        ScrollList.ScrollToTop();

        // Selects the first selectable toggle and scrolls to it.
        SetSelectedButton(0, false, true);
        
        // Headers count as items, so zero items means no quest rows at all; the instructions are
        // then replaced by the no-quests label.
        if (ScrollList.NumberItems <= 0)
        {
            mInstructions.Unparent();
            mNoQuestsLabel.SetParent(this);
        }
        else
        {
            mInstructions.SetParent(this);
            mNoQuestsLabel.Unparent();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

        // Applied once right away so the text and selection match the current mode before any
        // change event.
        OnInputModeChanged(FInputManager.GamepadMode);
        OnPromptArtChanged();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
    }

    protected void OnInputModeChanged(bool gamepad)
    {
        if (gamepad)
        {
            // Gamepad mode selects the first toggle; keyboard mode clears the selection.
            // ForceRefresh follows each text change.
            SetSelectedButton(0, false, true);
            mInstructions.Text = FLoc.GetString("Quest.Instructions.Gamepad");
            mInstructions.ForceRefresh();
        }
        else
        {
            ClearSelectedButton(false);
            mInstructions.Text = FLoc.GetString("Quest.Instructions.Keyboard");
            mInstructions.ForceRefresh();
        }
    }

    protected void OnPromptArtChanged()
    {
        
    }

    // Override to be able to scroll the list
    public override void SetSelectedButton(int selection, bool force = false, bool showPrompt = true)
    {
        base.SetSelectedButton(selection, force, showPrompt);

        // The base selection always runs; scrolling happens only for a valid index.
        if (selection < 0 || selection >= mSelectableButtons.Count)
            return;

        // The offsets skip header items: with 2 story and 3 errand quests the list is [header, s0,
        // s1, header, e0, e1, e2], so selection 2 becomes 3 and then, being past the 2 story
        // quests, 4, which is e0.
        if (mNumStoryQuests > 0)
            selection += 1;
        if (mNumErrandQuests > 0 && selection > mNumStoryQuests)
            selection += 1;

        ScrollList.ScrollToIndex(selection, true);
    }

    public void RefreshActiveToggleButtons()
    {
        var questManager = FApp.PlayerMeta?.PlayerQuestManager;
        var itemList = ScrollList.ListItems;
        for (int i = 0; i < itemList.Count; ++i)
        {
            // Header items fail the cast and are skipped; with no player data every toggle is
            // unchecked.
            FPanelQuestItem item = itemList[i] as FPanelQuestItem;
            if (item != null)
            {
                bool isActiveQuest = questManager != null && questManager.IsTheActiveQuest(item.ProtoQuest.DBID);
                item.MakeActiveButton.Checked = isActiveQuest;
            }
        }
    }

    public void Layout(Vector2 size)
    {
        // A 100-high footer strip for the instructions is taken off the given size, e.g. (1600,
        // 900) leaves a list area of (1600, 800).
        float footerSize = 100.0f;

        Size = size - new Vector2(0.0f, footerSize);

        ScrollList.DockInside(this, InnerDock.Top, Size, 0.0f, -footerSize);
        mInstructions.DockInside(this, InnerDock.Top, Size.x, footerSize, 0.0f, 0.0f);
        mNoQuestsLabel.DockInside(this, InnerDock.Top, Size, 0.0f, -footerSize);
        // The second size keeps the list width with a height of 106; the third is 32 wide and the
        // list's full height.
        ScrollList.UpdateSizes(Size, new Vector2(Size.x, 106.0f), new Vector2(32.0f, Size.y));
        ScrollList.LayoutListContents(true, false);
        MarkDirtyRecursive();
        ScrollList.ScrollToTop();
    }
}
