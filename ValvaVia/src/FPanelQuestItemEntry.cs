/*
 * Shows the text of one visible requirement of a quest's completion trigger and keeps it current
 * by polling every frame while on stage. When the text changes it relayouts itself and then calls
 * the size-changed callback given by its owning row, so the row can reflow around the new height.
 */
using System;
using UnityEngine;

public class FPanelQuestItemEntry : FNode
{
    public Vector2 DesiredSize { get; set; }
    public Vector2 Size { get; protected set; }

    protected event Action mSizeChanged;

    protected FLabel mText;
    protected string mStaticText = "";
    protected int mRequirementIndex = -1;
    protected FProtoQuest mProtoQuest;

    public FPanelQuestItemEntry(FProtoQuest quest, string staticText, int requirementIndex, Action sizeChanged)
    {
        mProtoQuest = quest;
        mStaticText = staticText;
        mRequirementIndex = requirementIndex;

        mText = new FLabel(Name + ".Title", "DefaultStyle", staticText, 36.0f);
        mText.SetParent(this);
        mText.Wrap = true;
        mText.JustificationX = Sides.Left;

        // Removing before adding keeps at most one copy of the callback subscribed.
        mSizeChanged -= sizeChanged;
        mSizeChanged += sizeChanged;
    }

    public void Layout()
    {
        RefreshSize();

        mText.DockInside(this, InnerDock.Center, Size, 0.0f, 0.0f);
    }

    public void RefreshSize()
    {
        // Clip width must be set before TextHeight is read so the height reflects wrapping; e.g. a
        // desired (1500, 42) with text that wraps to 80 gives a size of (1500, 80).
        mText.ClipWidth = DesiredSize.x;
        float height = Math.Max(DesiredSize.y, mText.TextHeight);
        Size = new Vector2(DesiredSize.x, height);
    }

    protected void UpdateText()
    {
        // Entries with fixed text, or without a requirement index, have nothing to poll.
        if (string.IsNullOrEmpty(mStaticText) == false || mRequirementIndex < 0)
            return;

        if (mProtoQuest == null || FApp.World == null || FApp.World.Triggers == null)
            return;

        FTrigger trigger = null;
        if (FApp.World.Triggers.TryGetTrigger(mProtoQuest.CompleteTriggerName, out trigger) == false)
            return;

        var req = trigger.GetRequirementByIndex(mRequirementIndex);
        // A hidden or missing requirement blanks the line.
        if (req == null || req.Visible == false)
        {
            mText.Text = "";
            return;
        }

        string details = FLoc.GetString("Quest." + mProtoQuest.Name + "." + req.DetailString);
        string visibleString = req.ReplaceStringTokens(FApp.World.Triggers.Context, details);

        bool sizeWillChange = false;
        // Compared before assigning, so relayout and the callback happen only when the text
        // actually changed.
        if (mText.Text != visibleString)
            sizeWillChange = true;
        mText.Text = visibleString;

        if (sizeWillChange)
        {
            // Own layout runs first so the owner reads the new Size when its callback fires.
            Layout();

            if (mSizeChanged != null)
                mSizeChanged();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Polling is registered only while the entry is on stage.
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        UpdateText();
    }
}
