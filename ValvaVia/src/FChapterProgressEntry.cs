/*
 * Shows an icon beside a localized "current of total" count label. Each time the node's extents
 * are recomputed, the icon becomes a square that fills the height minus margins, and the label is
 * docked to the icon's right.
 */
using UnityEngine;

public class FChapterProgressEntry : FNode
{
    protected FSprite mIcon;
    protected FLabel mCountLabel;

    protected float mMargin = 8.0f;
    protected Vector2 mSize = Vector2.zero;

    public FChapterProgressEntry(string icon, int currentCount, int totalCount)
    {
        mIcon = new FSprite(icon);
        mIcon.SetParent(this);

        mCountLabel = new FLabel("DefaultStyle", "", 36.0f, true);
        mCountLabel.Text = FLoc.Format("XOfY", currentCount, totalCount);
        mCountLabel.JustificationX = Sides.Left;
        mCountLabel.SetParent(this);
    }

    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents();

        // Cache the size.
        mSize = Extents.size;

        // Calculate the sizes.
        var iconSize = new Vector2(mSize.y - (mMargin * 2.0f), mSize.y - (mMargin * 2.0f));
        // Example: extents of 300x64 with an 8 margin give a 48x48 icon and a 236x48 count area
        // (300 - 48 - 16).
        var countSize = new Vector2(mSize.x - iconSize.x - (mMargin * 2.0f), mSize.y - (mMargin * 2.0f));

        // Set the sizes and select stuff.
        mIcon.DockInside(this, InnerDock.Left, iconSize, mMargin, 0.0f);
        mCountLabel.DockOutside(mIcon, OuterDock.Right, countSize, mMargin, 0.0f);
    }
}
