/*
 * A scroll-list entry that shows one paragraph of text, optionally headed by a title, and reports
 * its own height to the list. The constructor builds a title label and a wrapping description
 * label, then calls RefreshItemSize so ItemSize is set before the list positions items. Layout
 * then docks the description under the title. Only a first paragraph counts its title toward the
 * height, and only a last paragraph adds trailing spacing, so the paragraphs of one entry stack
 * closely.
 */
using UnityEngine;

public class FAboutListItem : FUIScrollListItem
{
	private const float cTitleBorder = 15.0f;
	private const float cTextBorder = 40.0f;

	protected readonly float cTitleLabelWidth;
	protected readonly float cTextLabelWidth;
	protected const float cBetweenItemSpacing = 20.0f;

	protected readonly float cItemWidth;

	protected FLabel mTitleLabel;
	protected FLabel mDescriptionLabel;

	protected bool mIsFirstParagraph;
	protected bool mIsLastParagraph;

	public FAboutListItem(Vector2 size, string title, string description, bool isFirstParagraph, bool isLastParagraph)
	{
		cItemWidth = size.x;

		// Both widths inset the item width on each side; for a 1168-wide item the title gets 1168
		// - 30 = 1138 and the text 1168 - 80 = 1088.
		cTitleLabelWidth = size.x - cTitleBorder - cTitleBorder;
		cTextLabelWidth = size.x - cTextBorder - cTextBorder;

		mTitleLabel = new FLabel("DefaultStyle", string.Empty, 48.0f, false, true, false);
		mTitleLabel.SetParent(this);
		mTitleLabel.Color = FColorNames.Get("UI.Emphasis");
		mTitleLabel.JustificationX = Sides.Left;
		mTitleLabel.JustificationY = Sides.Top;
		mTitleLabel.Text = title;

		mDescriptionLabel = new FLabel("DefaultStyle", string.Empty, 36.0f, false, false, false);
		mDescriptionLabel.SetParent(this);

		mDescriptionLabel.Color = Color.white;

		mDescriptionLabel.JustificationX = Sides.Left;
		mDescriptionLabel.JustificationY = Sides.Top;
		mDescriptionLabel.Wrap = true;
		mDescriptionLabel.Text = description;

		mIsFirstParagraph = isFirstParagraph;
		mIsLastParagraph = isLastParagraph;

		RefreshItemSize();
	}

	/// <summary>
	/// The body is empty and does not call the base, so no base handling of the parent collider
	/// runs for this item.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}

	public override void Layout()
	{
		// Both heights come from the labels' current text, so Layout has to run again after either
		// text changes.
		mTitleLabel.DockInside(this, InnerDock.Top, cTitleLabelWidth, mTitleLabel.TextHeight, 0.0f, -cTitleBorder);
		mDescriptionLabel.DockOutside(mTitleLabel, OuterDock.Bottom, cTextLabelWidth, mDescriptionLabel.TextHeight, 0.0f, -cTitleBorder);
	}

	public void RefreshItemSize()
	{
		// Example: a first and last paragraph with a 48-high title and 100-high text gives 48 + 15
		// + 100 + 20 = 183, while a middle paragraph gets only its text height. A first paragraph
		// still gets the 15-unit border when its title is empty.
		float titleSpace = 0.0f;
		if (mIsFirstParagraph)
		{
			if (!string.IsNullOrEmpty(mTitleLabel.Text))
			{
				titleSpace = mTitleLabel.TextHeight;
			}
		}

		float descriptionSpace = 0.0f;
		if (!string.IsNullOrEmpty(mDescriptionLabel.Text))
		{
			descriptionSpace = mDescriptionLabel.TextHeight;
		}

		float itemHeight = 0f;

		if (mIsFirstParagraph)
		{
			itemHeight += titleSpace + cTitleBorder;
		}

		itemHeight += descriptionSpace;

		if (mIsLastParagraph)
		{
			itemHeight += cBetweenItemSpacing;
		}

		ItemSize = new Vector2(cItemWidth, itemHeight);
	}
}
