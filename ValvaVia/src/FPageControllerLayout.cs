/*
 * Shows a modal dialog of controls. In keyboard mode it lists key-to-action rows in a scrolling
 * grid. In gamepad mode it draws a controller image with lines leading to localized action labels.
 * SetData picks the mode, fills the content and sets mControllerImageSize. LayoutPage reads that
 * size to place the controller graphic and sizes the grid from the dialog, so SetData must run
 * first. While on stage, the page listens for input-mode changes, which close it, and prompt-art
 * changes, which rebuild it or close it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Rewired;
using Action = RewiredConsts.Action;

/// <summary>
/// One labelled callout on a controller image: a line from ControllerPos to EndPos and a label for
/// Action near EndPos. The two justifications say which side of EndPos the label sits on.
/// </summary>
public class ControllerItem
{
	public Vector2 ControllerPos { get; set; }
	public Vector2 EndPos { get; set; }
	public Vector2 LabelSize { get; set; }
	public string Action { get; set; }
	public FNode.Sides JustificationX { get; set; }
	public FNode.Sides JustificationY { get; set; }
	public bool DrawLine = true;
}

/// <summary>
/// Draws one ControllerItem. A null item leaves the node empty, with no line and no label, and
/// Layout then does nothing.
/// </summary>
public class FControllerItemNode : FNode
{
	protected ControllerItem Item;
	protected FLineNode Line;
	protected FLabel Label;
	protected Vector2 Size = Vector2.one;		// Starting Size

	public FControllerItemNode(ControllerItem item , Vector2 size, string name) : base(name)
	{
		Item = item;
		Size = size;

		if (item == null)
			return;

		if(item.DrawLine)
		{
			Line = new FLineNode(1);
			Line.SetParent(this);

			Line.LineWidth = 4;
			Line.AddPoint(item.ControllerPos, Color.white);
			Line.AddPoint(item.EndPos, Color.white);
		}

		Label = new FLabel("DefaultStyle", "", 36f, true, true, false);
		Label.Color = FColorNames.Get("UI.Detail");
		Label.Justify(Item.JustificationX, Item.JustificationY);
		Label.Text = FLoc.GetString("Controller.Action." + item.Action, false);
		Label.SetParent(this);
	}

	/// <summary>
	/// Places the label beside EndPos. With JustificationX LEFT, EndPos.x 100 and LabelSize.x 200,
	/// the centre goes to 100 + 100 + 8 = 208, so the label's left edge is 8 past the end point.
	/// With JustificationY TOP, EndPos.y 50 and LabelSize.y 40, the centre goes to 50 - 20 - 8 =
	/// 22. Any other side centres on EndPos.
	/// </summary>
	public void Layout()
	{
		if (Item == null)
			return;

		if(Line != null)
			Line.DockInside(this, FNode.InnerDock.CENTER, Size);

		Vector2 offsetPos = new Vector2(0, 0);
		float M = 8;	// margin

		switch(Item.JustificationX)
		{			
			case FNode.Sides.LEFT:
				offsetPos.x = Item.EndPos.x + Item.LabelSize.x * .5f + M;
				break;

			case FNode.Sides.RIGHT:
				offsetPos.x = Item.EndPos.x - Item.LabelSize.x * .5f - M;
				break;

			default:
				offsetPos.x = Item.EndPos.x;
				break;
		}	

		switch(Item.JustificationY)
		{
			case FNode.Sides.TOP:
				offsetPos.y = Item.EndPos.y - Item.LabelSize.y * .5f - M;
				break;

			case FNode.Sides.BOTTOM:
				offsetPos.y = Item.EndPos.y + Item.LabelSize.y * .5f + M;
				break;	

			default:
				offsetPos.y = Item.EndPos.y;
				break;
		}


		Label.DockInside(this, FNode.InnerDock.CENTER, Item.LabelSize, offsetPos);
	}

}

/// <summary>
/// One keyboard row: the key name on the left and the action it triggers on the right. The pair's
/// Key is the action and its Value is the key.
/// </summary>
public class FNodeKeyboardItem : FUIScrollListItem
{
	protected FLabel mButton;
	protected FLabel mLabel;

	public FNodeKeyboardItem(KeyValuePair<string,string> element , int index)
	{
		mButton = new FLabel(Name + ".Title", "DefaultStyle", FLoc.GetString("Controller.Key." + element.Value), 48, false, true, true);
		mButton.Justify(FNode.Sides.MIDDLE, FNode.Sides.CENTER);
		mButton.SetParent(this);

		mLabel = new FLabel(Name + ".Title", "DefaultStyle", FLoc.GetString("Controller.Action." + element.Key), 48, false, true, true);
		mLabel.Justify(FNode.Sides.LEFT, FNode.Sides.CENTER);
		mLabel.SetParent(this);
	}

	/// <summary>
	/// The key column is fixed at 256 wide with a 48 gap. With a 1296-wide item, the action label
	/// is 1296 - 256 - 48 = 992 wide.
	/// </summary>
	public override void Layout()
	{
		Vector2 ButtonSize = new Vector2(256, ItemSize.y);
		Vector2 LabelSize = new Vector2(ItemSize.x - ButtonSize.x - 48	, ItemSize.y);

		mButton.DockInside(this, FNode.InnerDock.LEFT, ButtonSize);
		mLabel.DockInside(this, FNode.InnerDock.RIGHT, LabelSize);
	}

	/// <summary>
	/// Ignores the collider the scroll list passes in.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}
}

public class FPageControllerLayout : FUIPage 
{
	// UI structure
	protected FUICollider mCollider;
	
	protected FNode mDialog;
		protected FSlicedSprite mBackground;

		protected FLabel	mTitleLabel;
		protected FUIButton mCloseButton;		
		protected FSprite	mCloseGlyph;
		protected FLabel mCloseLabel;
		
		protected FNode	mControllerNode; 
		protected FSprite mControllerImage;
		
		protected FSlicedSprite mGridBackground;
		protected FUIScrollListGrid mItemGrid;
	
		/// <summary>
		/// Default image size; LayoutPage also compares against it to tell the small default layout
		/// from the 700 x 700 one.
		/// </summary>
		protected readonly static Vector2 cControllerImageSize = new Vector2(440, 320);
		protected readonly static Vector2 cTitleLabelSize = new Vector2(740, 72);
		protected readonly static Vector2 cTitleLabelOffset = new Vector2(0, -32);

		protected Vector2	mDialogSize = Vector2.zero;
		/// <summary>
		/// Set by SetData to 700 x 700 for the three recognised controller sprites, otherwise to
		/// the default.
		/// </summary>
		protected Vector2	mControllerImageSize = cControllerImageSize;
		/// <summary>
		/// Callout nodes for the current gamepad; SetData cleans them up and rebuilds them.
		/// </summary>
		protected List<FControllerItemNode> ControllerItemNodes	= new List<FControllerItemNode>();					

		/// <summary>
		/// Size of one keyboard row, computed in LayoutPage from the dialog size.
		/// </summary>
		protected Vector2				mItemSize = Vector2.zero; 
		protected List<FNodeKeyboardItem> mItems = new List<FNodeKeyboardItem>();

	public FPageControllerLayout(string name) : base(name)
	{
		Modal = true;	    // Modal dialog won't process pages below it
		
		mCollider = new FUICollider("ControllerLayoutCollider", false);	
		mCollider.SetParent(this);
		
		mDialog = new FNode("ControllerLayoutDialog");
		mDialog.SetParent(this);
		
		mBackground = new FSlicedSprite("Dialog002.png", -1f);
		mBackground.SetParent(mDialog);
		mBackground.ExpandToFill(mDialog);

		mTitleLabel = new FLabel("DefaultStyle", "", 72f, false, true, false);
		mTitleLabel.Color = FColorNames.Get("UI.Title");
		mTitleLabel.Justify(FNode.Sides.MIDDLE, FNode.Sides.CENTER);
		mTitleLabel.Text = FLoc.GetString("ControllerLayout.Title", false);
		mTitleLabel.SetParent(mDialog);
	
		mCloseButton = new FUIButton(Name +"CloseButton");
		mCloseButton.SetParent(mDialog);
		mCloseButton.SetBackground("ButtonClose.png");
		mCloseButton.AddHandleRelease(HandleCloseButton);

		mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph((int)Action.Cancel, FInputManager.RewiredPlayerForHumanPlayerA));
		mCloseGlyph.SetParent(mDialog);

		mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton", false), 36f, true, true, false);		
		mCloseLabel.Justify(FNode.Sides.RIGHT, FNode.Sides.CENTER);
		mCloseLabel.SetParent(mDialog);

		// need a parent node so we can manage it's dock position
		mControllerNode = new FNode(Name + ".ControllerNode");
		mControllerNode.SetParent(mDialog);

		mControllerImage = new FSprite("ControllerImage", "DualShock_Controller.png");
		mControllerImage.SetParent(mDialog);

		mGridBackground = new FSlicedSprite(name + ".GridBackground", "Dialog001.png", -1f);
		mGridBackground.SetParent(mDialog);
		
		mItemGrid = new FUIScrollListGrid(Name + ".ItemGrid", FUIScrollListGrid.Orientations.Vertical, true);
		mItemGrid.ItemMargin = new Vector2(8, 8);
		mItemGrid.ItemInitPositionOffset = new Vector2(8, -4);
		mItemGrid.ClipToExtents = true;
		mItemGrid.SetParent(mDialog);

		TransitionStyle = TransitionStyles.Fade;

		// Fixed at construction: 75% of screen width by 80% of screen height, e.g. 1440 x 864 on a
		// 1920 x 1080 screen.
		mDialogSize = new Vector2(Futile.Screen.Width * 15f / 20f, Futile.Screen.Height * 0.8f);
	}

	/// <summary>
	/// Worked sizes for a 1440 x 864 dialog, margin 24 and title 96: the area is 1392 x 720, the
	/// grid is 1344 x 672, and each row is 1344 - 16 - 32 = 1296 x 96, leaving a 32-wide scroll
	/// bar.
	/// </summary>
	public override void LayoutPage()
	{
		base.LayoutPage();

		// Full size collider
		mCollider.DockInside(this, FNode.InnerDock.CENTER, Futile.Screen.Size);
		
		// Dialog
		mDialog.DockInside(this, FNode.InnerDock.CENTER, mDialogSize);

		mTitleLabel.DockInside(mDialog, FNode.InnerDock.TOP, cTitleLabelSize, cTitleLabelOffset);
		mCloseButton.DockInside(mDialog, FNode.InnerDock.TOP_RIGHT, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);

		mCloseGlyph.DockInside(mDialog, FNode.InnerDock.TOP_RIGHT, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		mCloseLabel.DockOutside(mCloseGlyph, FNode.OuterDock.LEFT, new Vector2(128, FUI.Buttons.BackButtonSize.y), -8, 0);
	
		int margin = 24;
		float titleHeight = 96;

		// List of actions and buttons
		Vector2 AreaSize = new Vector2(mDialogSize.x - margin * 2, mDialogSize.y - (margin * 2 ) - titleHeight);
		Vector2 ItemGridSize = new Vector2(AreaSize.x - (margin * 2) , AreaSize.y - (margin * 2));
		Vector2 ItemGridScrollBarSize = new Vector2(32, ItemGridSize.y);
		mItemSize = new Vector2(ItemGridSize.x - 16 - ItemGridScrollBarSize.x, 96); //item width , height

		
		// Sort the graphics out
		if(mControllerImageSize != cControllerImageSize)
		{
			// The large 700 x 700 image is docked 24 up from the dialog bottom in a node the width
			// of the area.
			mControllerNode.DockInside(mDialog, FNode.InnerDock.BOTTOM, AreaSize.x, mControllerImageSize.y, 0, margin );
			mControllerImage.DockInside(mControllerNode, FNode.InnerDock.CENTER, mControllerImageSize);
		}
		else
		{
			// The default image is docked under the title, in a node AreaSize.y - 150 high (570 in
			// the example) that is pushed down by 24 + 96 + 150.
			float ControlImageHeight = 150;													// height of zone controller graphic
			mControllerNode.DockInside(mDialog, FNode.InnerDock.TOP, AreaSize.x, AreaSize.y - ControlImageHeight , 0, -margin - titleHeight - ControlImageHeight); // under title
			mControllerImage.DockInside(mControllerNode, FNode.InnerDock.CENTER, mControllerImageSize);
		}

		// Attach this after the image
		mGridBackground.DockInside(mDialog, FNode.InnerDock.TOP, AreaSize, 0, -margin - titleHeight);

		mItemGrid.DockInside(mGridBackground, FNode.InnerDock.CENTER, ItemGridSize);
		mItemGrid.UpdateSizes(ItemGridSize, mItemSize, ItemGridScrollBarSize);
		
		// Rows are laid out again because mItemSize may have changed, before the grid positions
		// them.
		foreach	(FNodeKeyboardItem item in mItems)
		{
			item.Layout();
		}
		
		mItemGrid.LayoutListContents(false , false);
		mItemGrid.ScrollToTop();

		MarkDirtyRecursive();
	}	

	/// <summary>
	/// Clears both modes, then fills one. It returns false when keyboard elements are missing or
	/// the connected controller has no entry in ControllerElements. In those cases the image stays
	/// detached and no callouts are added.
	/// </summary>
	protected bool SetData()
	{
		// Clear lists
		mControllerImage.Unparent();
		
		foreach (FControllerItemNode node in ControllerItemNodes)
		{
			FNode.Cleanup(node);
		}
		
		mItems.Clear();
		mItemGrid.RemoveItems(true);
		mGridBackground.Unparent();

		// In keyboard mode, only the grid is shown and the controller image is not reattached.
		if (!FInputManager.GamepadMode)
		 	return SetupKeyboardData();

		
		string controllerSprite = FInputManager.Instance.GetControllerSprite(FInputManager.RewiredPlayerForHumanPlayerA);
		
		mControllerImage.SetSprite(controllerSprite);
		
		FNode childNode = mControllerNode;

		// For these three sprites the callouts are parented to the image itself rather than to the
		// controller node, and the larger size is used.
		if(controllerSprite == "DualShock_Controller.png" || controllerSprite == "SwitchPro_Controller.png" || controllerSprite == "XBox_Controller.png")
		{
			mControllerImageSize = new Vector2(700 , 700 );
			childNode = mControllerImage;
		}
		else
		{
			mControllerImageSize = cControllerImageSize;
		}

		string controllerType = FInputManager.Instance.GetControllerName(FInputManager.RewiredPlayerForHumanPlayerA);

		//Check if we have info for this controller
		if (!ValvaVia.FMeta.ControllerLayoutManager.ControllerElements.ContainsKey(controllerType))
		{
			// An unknown controller type leaves the image detached; OnPromptArtChanged closes the
			// page when this happens.
			return false;
		}

		List<ControllerItem> controllerItemData;

		controllerItemData = ValvaVia.FMeta.ControllerLayoutManager.ControllerElements[controllerType];
		
		if (ControllerItemNodes == null)
		{
			return false;
		}

		mControllerImage.SetParent(mControllerNode);		

		foreach	(FControllerItemNode node in ControllerItemNodes)
		{
			FNode.Cleanup(node);
		}		
		ControllerItemNodes.Clear();	

		if(controllerItemData != null)
		{
			foreach(ControllerItem item in controllerItemData)
			{
				// Each callout is sized to the whole dialog and named after its action.
				FControllerItemNode node = new FControllerItemNode(item , mDialogSize , item.Action);
				ControllerItemNodes.Add(node);
			}			
		}


		// Every callout is centred on its parent in a dialog-sized frame, so ControllerPos and
		// EndPos are measured from that centre.
		foreach (FControllerItemNode node in ControllerItemNodes)
		{
			node.SetParent(childNode);		
			node.DockInside(childNode, FNode.InnerDock.CENTER, mDialogSize);
			node.Layout();
		}
		
		return true;
	}

	public bool SetupKeyboardData()
	{
		mGridBackground.SetParent(mDialog);
		mItemGrid.SetParent(mDialog);

		mItems.Clear();
		mItemGrid.RemoveItems(true);
		
		if (ValvaVia.FMeta.ControllerLayoutManager.KeyboardElements == null)
		{
			return false;
		}

		foreach (KeyValuePair<string , string> element in ValvaVia.FMeta.ControllerLayoutManager.KeyboardElements)
		{
			AddItem(element);
		}
		
		mItemGrid.ScrollToTop();
		
		return true;
	}

	protected void AddItem(KeyValuePair<string,string> element)
	{
		int Index = mItemGrid.NumberItems;
		
		FNodeKeyboardItem item = new FNodeKeyboardItem(element , Index);
		
		mItems.Add(item);
		mItemGrid.AddItem(item);

		item.Layout();
	}

	/// <summary>
	/// SetData runs before LayoutPage because layout reads mControllerImageSize and mItems. The two
	/// input callbacks added here are removed in HandleRemovedFromStage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		SetData();
		LayoutPage();
		TransitionIn(mDialog);

		CheckGamePadMode();
		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
	}


	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
	}

	/// <summary>
	/// Gamepad mode shows the Cancel glyph with a "close" label in place of the clickable close
	/// button; mouse mode does the reverse.
	/// </summary>
	protected void CheckGamePadMode()
	{
		if(FInputManager.GamepadMode)
		{
			// hide close button
			mCloseButton.Unparent();
			// Add glyph
			mCloseGlyph.SetParent(mDialog);
			mCloseLabel.SetParent(mDialog);

		}
		else
		{
			// mouse mode
			mCloseButton.SetParent(mDialog);
			mCloseGlyph.Unparent();
			mCloseLabel.Unparent();
		}
	}

	/// <summary>
	/// Any switch between gamepad and keyboard closes the page rather than rebuilding it.
	/// </summary>
	protected void OnInputModeChanged(bool gamepad)
	{
		CloseDialog();
	}

	/// <summary>
	/// A change of controller art rebuilds the callouts. If no layout exists for the new
	/// controller, the page closes.
	/// </summary>
	protected void OnPromptArtChanged()
	{
		bool worked = SetData();
		if(!worked)
		{
			CloseDialog();
		}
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

	/// <summary>
	/// Only Escape is handled here, and it closes the page. Other keys are neither consumed nor
	/// passed to the base handler.
	/// </summary>
	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if(e != null)
		{	
			if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
			{
				CloseDialog();
			}	
		}	
	}
	
	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e != null)
		{
			if (e.ConsumeMatchingGamepadEvent(this, (int)Action.Cancel, true, true))
			{
				CloseDialog();
			}		
		}
	}
}
