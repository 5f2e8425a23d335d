/*
 * Draws a left-justified, title-coloured header label as a scroll list item; RefreshItemSize sets
 * the item's size from the label's text height.
 */
using UnityEngine;

public class FPanelQuestHeader : FUIScrollListItem
{
    protected readonly float cHeaderWidth;
    protected FLabel mHeaderLabel;

    public FPanelQuestHeader(string text)
    {
        mHeaderLabel = new FLabel("DefaultStyle", string.Empty, 48f, false, true);
        mHeaderLabel.SetParent(this);
        mHeaderLabel.JustificationX = Sides.Left;
        mHeaderLabel.Color = FColorNames.Get("UI.Title");
        mHeaderLabel.Text = text;

        RefreshItemSize();
    }

    /// <summary>
    /// The override is empty, so the header does not use any parent container collider.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
    }

    public override void Layout()
    {
        mHeaderLabel.DockInside(this, FNode.InnerDock.CenterLeft, cHeaderWidth, mHeaderLabel.TextHeight);
    }

    /// <summary>
    /// The width is fixed at 1500. The height is the label's text height, or 0 when the text is
    /// null or empty, so an empty header takes no vertical space.
    /// </summary>
    public void RefreshItemSize()
    {
        float textHeight = 0f;
        if (string.IsNullOrEmpty(mHeaderLabel.Text) == false)
        {
            textHeight = mHeaderLabel.TextHeight;
        }

        ItemSize = new Vector2(1500f, textHeight);
    }
}
