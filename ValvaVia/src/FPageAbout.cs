/*
 * A modal About dialog that fills a vertical scroll list with text entries read from an XML asset,
 * and closes by button, Escape or a gamepad action. On its first arrival on stage it builds the
 * list items, then hooks input manager events, attaches the close controls that suit the current
 * input mode, lays out and fades the dialog in. Each About entry is split on line breaks into one
 * list item per paragraph, and only the first item carries the title. LayoutPage resizes every
 * item before the list lays out its contents, then scrolls back to the top.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;

public class FPageAbout : FUIPage
{
	protected const float cScrollSpeed = 1500;

	protected static readonly Vector2 cDialogSize = new Vector2(1280, 900);

	protected static readonly Vector2 cTitleLabelSize = new Vector2(740, 72);
	protected static readonly Vector2 cTitleLabelOffset = new Vector2(0, -32);

	protected static readonly Vector2 cScrollListSize = new Vector2(1200, 740);
	protected static readonly Vector2 cScrollListOffset = new Vector2(0, 32);
	/// <summary>
	/// Items are 32 narrower than the list, 1200 - 32 = 1168 wide. The 200 height is only a
	/// starting value, because each item sets its own height in RefreshItemSize.
	/// </summary>
	protected static readonly Vector2 cScrollListItemSize = new Vector2(cScrollListSize.x - 32, 200);

	protected static readonly Vector2 cNextButtonSize = new Vector2(200, 64);

	protected FUICollider mCollider;

	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FLabel mTitleLabel;

	protected FUIButton mCloseButton;
	protected FSprite mCloseGlyph;
	protected FLabel mCloseLabel;

	protected FUIScrollListGrid mScrollList;

	protected int mItemIndex = 0;
	protected List<FAboutListItem> mItems = new List<FAboutListItem>();

	public FPageAbout(string name) : base(name)
	{
		Modal = true;

		SepiaUnder = true;

		mCollider = new FUICollider("AboutCollider");
		mCollider.SetParent(this);

		mDialog = new FNode("AboutDialog");
		mDialog.SetParent(this);

		mBackground = new FSlicedSprite("Dialog002.png");
		mBackground.SetParent(mDialog);
		mBackground.ExpandToFill(mDialog, 0, 0);

		mTitleLabel = new FLabel("DefaultStyle", FLoc.GetString("About.Title"), 72.0f);
		mTitleLabel.Color = FColorNames.Get("UI.Title");
		mTitleLabel.Justify(Sides.Center, Sides.Middle);
		mTitleLabel.Text = FLoc.GetString("About.Title");
		mTitleLabel.SetParent(mDialog);

		mCloseButton = new FUIButton(Name + "CloseButton");
		mCloseButton.SetParent(mDialog);
		mCloseButton.SetBackground("ButtonClose.png");
		mCloseButton.AddHandleRelease(HandleCloseButton);

		// The glyph shows gamepad action 6, the same action HandleGamepadEvent consumes to close
		// the dialog.
		mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph(6, FInputManager.RewiredPlayerForHumanPlayerA));
		mCloseGlyph.SetParent(mDialog);

		mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton"), 36.0f, true, true, false);
		mCloseLabel.Justify(Sides.Right, Sides.Middle);
		mCloseLabel.SetParent(mDialog);

		mScrollList = new FUIScrollListGrid("AboutScrollList", FUIScrollListGrid.Orientations.Vertical, true);
		mScrollList.UpdateSizes(cScrollListSize, cScrollListItemSize, new Vector2(32, cScrollListSize.y));
		mScrollList.SetParent(mDialog);

		TransitionStyle = TransitionStyles.Fade;
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);

		mDialog.DockInside(this, InnerDock.Center, cDialogSize, 0, 0);

		mTitleLabel.DockInside(mDialog, InnerDock.Top, cTitleLabelSize, cTitleLabelOffset);

		mCloseButton.DockInside(mDialog, InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		mCloseGlyph.DockInside(mDialog, InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		// The close label sits left of the glyph with an 8-unit gap, so it follows wherever the
		// glyph is docked.
		mCloseLabel.DockOutside(mCloseGlyph, OuterDock.Left, new Vector2(128, FUI.Buttons.BackButtonSize.y), -8.0f);

		mScrollList.DockInside(mDialog, InnerDock.Bottom, cScrollListSize, cScrollListOffset);

		// Item heights are refreshed before LayoutListContents so the list places items at their
		// current text heights. The cast skips any item that is not an About item.
		var num = mScrollList.NumberItems;
		for (var i = 0; i < num; ++i)
		{
			FAboutListItem aboutItem = mScrollList.GetItem(i) as FAboutListItem;
			if (aboutItem != null)
			{
				aboutItem.RefreshItemSize();
				aboutItem.DisableRenderLayerSharingRecursive(true);
			}
		}
		mScrollList.LayoutListContents(true, false);

		MarkDirtyRecursive();

		mScrollList.ScrollToTop();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Items are built only when the list is empty, so later visits reuse the items built the
		// first time.
		if (mScrollList.NumberItems <= 0)
		{
			AddAboutItemsToList();
		}

		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
		// Called once directly so the close controls match the current mode before the first
		// layout.
		OnInputModeChanged(FInputManager.GamepadMode);

		LayoutPage();
		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
	}

	protected void HandleCloseButton(FUIButton button)
	{
		CloseDialog();
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");

		TransitionOut(mDialog);
	}

	private void AddAboutItemsToList()
	{
		// The list is emptied first, so calling this again rebuilds the items instead of appending
		// to them.
		mScrollList.RemoveItems(true);

		// If the asset does not load, the list stays empty but is still laid out and scrolled to
		// the top.
		XmlElement root = FUtil.LoadXmlAsset("Data/TextNuggets");
		if (root != null)
		{
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					XmlElement element = node as XmlElement;

					string category = element.GetAttrib("Category");
					// The category match ignores case, so "about" and "ABOUT" both qualify.
					if (!string.IsNullOrEmpty(category) && string.Compare(category, "About", StringComparison.OrdinalIgnoreCase) == 0)
					{
						string title = element.GetAttrib("Title");
						string locTitle = element.GetAttrib("LocTitle");

						// If got no normal title, then use the locTitle.
						if (!FCoreUtil.Valid(title) && FCoreUtil.Valid(locTitle))
							title = FLoc.GetString(locTitle);
						
						// An inline Text child takes priority. LocText is looked up only when that
						// child is missing or its text fails FCoreUtil.Valid.
						string text = null;
						XmlElement textElement = element.GetChild("Text");
						if (textElement != null)
							text = textElement.InnerText;

						string locText = element.GetAttrib("LocText");
						if (!FCoreUtil.Valid(text) && FCoreUtil.Valid(locText))
							text = FLoc.GetString(locText);

						if (!string.IsNullOrEmpty(text))
						{
							// Regex.Unescape turns escape sequences written in the data, such as
							// \n, into real characters so they split into paragraphs below. An
							// invalid escape sequence makes it throw.
							text = Regex.Unescape(text);
						}

						// Example: "A\n\nB" splits into "A", "" and "B", giving three items, and
						// the empty middle one adds no description height. With no text at all,
						// one empty paragraph still yields a single item that carries the title.
						var paragraphs = (text ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
						var paragraphCount = paragraphs.Length;
						for (int i = 0; i < paragraphCount; i++)
						{
							bool isFirstParagraph = (i == 0);
							bool isLastParagraph = (i == paragraphCount - 1);

							FAboutListItem aboutItemGroup = new FAboutListItem(cScrollListItemSize, title, paragraphs[i], isFirstParagraph, isLastParagraph);
							mScrollList.AddItem(aboutItemGroup);

							// Clearing the title after the first item keeps later paragraphs from
							// showing it.
							title = null;
						}
					}
				}
			}
		}

		mScrollList.LayoutListContents(true, false);
		mScrollList.MarkDirtyRecursive();

		mScrollList.ScrollToTop();
	}

	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if (e == null)
			return;

		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
		{
			CloseDialog();
			return;
		}
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e == null)
			return;

		if (e.ConsumeMatchingGamepadEvent(this, 6, true, true))
		{
			CloseDialog();
			return;
		}
			
		if (e.ConsumeMatchingGamepadEvent(this, 10, true, false))
		{
			// Scrolling scales with the event value and frame time: a value of 0.5 over a 0.016 s
			// frame passes 0.5 * -1500 * 0.016 = -12 to ScrollDown.
			mScrollList.ScrollDown(e.Val * -cScrollSpeed * deltaTime);
			return;
		}
	}

	protected void OnInputModeChanged(bool gamepad)
	{
		if (gamepad)
		{
			mCloseGlyph.SetParent(mDialog);
			mCloseLabel.SetParent(mDialog);
		}
		else
		{
			mCloseGlyph.Unparent();
			mCloseLabel.Unparent();
		}

		// The close button is attached only for non-gamepad input on non-mobile platforms. The
		// glyph and label depend on gamepad mode alone.
		if (gamepad || FApp.OnMobile())
		{
			mCloseButton.Unparent();
		}
		else
		{
			mCloseButton.SetParent(mDialog);
		}
	}

	protected void OnPromptArtChanged()
	{
		// Only the glyph sprite is refreshed when prompt art changes; the close button and label
		// are left as they are.
		string closeGlyphName = FInputManager.Instance.GetSmallGlyph(6, FInputManager.RewiredPlayerForHumanPlayerA);
		mCloseGlyph.SetSprite(closeGlyphName);
	}
}
