/*
 * Shows one sprite, centered, as an entry in a scroll list; the item's size comes from the
 * constructor argument, and Layout docks the sprite at that same size.
 */
using UnityEngine;

public class FCreditsListImageItem : FUIScrollListItem {

    protected FSprite mSprite;
    protected FLabel mDescriptionLabel;

    protected readonly float cItemWidth;
    protected const float cBetweenItemSpacing = 20f;

    public FCreditsListImageItem(Vector2 size, string spriteName) {
        ItemSize = size;

        mSprite = new FSprite("CreditsListImage", spriteName);
        mSprite.SetParent(this);

        RefreshItemSize();
    }

    public override void SetParentContainerCollider(FUICollider parentCollider) {
    }

    public override void Layout() {
        mSprite.DockInside(this, InnerDock.Center, ItemSize, 0.0f, 0.0f);
    }

    public void RefreshItemSize() {
    }
}
