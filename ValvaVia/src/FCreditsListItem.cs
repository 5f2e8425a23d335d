/*
 * Builds a credits entry from a title label and a wrapping description label. It sizes itself from
 * their measured text heights, so the scroll list can stack entries of different heights.
 */
using UnityEngine;

public class FCreditsListItem : FUIScrollListItem {
    private const float cTitleBorder = 15f;
    private const float cTextBorder = 40f;

    protected readonly float cTitleLabelWidth;
    protected readonly float cTextLabelWidth;

    protected FLabel mTitleLabel;
    protected FLabel mDescriptionLabel;

    protected readonly float cItemWidth;
    protected const float cBetweenItemSpacing = 20f;

    /// <summary>
    /// With a width of 1168, the title gets 1168 − 2×15 = 1138 and the description 1168 − 2×40 =
    /// 1088; size.y is not used, because the height comes from the text.
    /// </summary>
    public FCreditsListItem(Vector2 size, string title, string description) {
        cItemWidth = size.x;
        cTitleLabelWidth = size.x - cTitleBorder - cTitleBorder;
        cTextLabelWidth = size.x - cTextBorder - cTextBorder;

        mTitleLabel = new FLabel("DefaultStyle", string.Empty, 48.0f, false, true, false);
        mTitleLabel.Color = FColorNames.Get("UI.Emphasis");
        mTitleLabel.JustificationX = FNode.Sides.Left;
        mTitleLabel.JustificationY = FNode.Sides.Top;
        mTitleLabel.Text = title;
        mTitleLabel.SetParent(this);

        mDescriptionLabel = new FLabel("DefaultStyle", string.Empty, 36.0f, false, true, false);
        mDescriptionLabel.SetParent(this);
        mDescriptionLabel.Color = Color.white;
        mDescriptionLabel.JustificationX = FNode.Sides.Left;
        mDescriptionLabel.JustificationY = FNode.Sides.Top;
        mDescriptionLabel.Wrap = true;
        mDescriptionLabel.Text = description;

        // Runs after both texts are set, since the height is taken from their TextHeight.
        RefreshItemSize();
    }

    public override void SetParentContainerCollider(FUICollider parentCollider) {
    }

    public override void Layout() {
        // The description is placed relative to the title, not the item, so it moves down with the
        // title's height.
        mTitleLabel.DockInside(this, InnerDock.TopLeft, cTitleLabelWidth, mTitleLabel.TextHeight, 0.0f, -cTitleBorder);
        mDescriptionLabel.DockOutside(mTitleLabel, OuterDock.Below, cTextLabelWidth, mDescriptionLabel.TextHeight, 0.0f, -cTitleBorder);
    }

    /// <summary>
    /// A null or empty label adds no height; for example, a 48-unit title and a 72-unit description
    /// give 48 + 15 + 72 + 20 = 155.
    /// </summary>
    public void RefreshItemSize() {
        float titleHeight = 0.0f;
        if (mTitleLabel != null && !string.IsNullOrEmpty(mTitleLabel.Text)) {
            titleHeight = mTitleLabel.TextHeight;
        }

        float descriptionHeight = 0.0f;
        if (mDescriptionLabel != null && !string.IsNullOrEmpty(mDescriptionLabel.Text)) {
            descriptionHeight = mDescriptionLabel.TextHeight;
        }
        ItemSize = new Vector2(cItemWidth, titleHeight + cTitleBorder + descriptionHeight + cBetweenItemSpacing);
    }
}
