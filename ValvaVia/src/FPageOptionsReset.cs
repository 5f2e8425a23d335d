/*
 * A modal page with a full-screen background collider, a dialog with a titled header and close
 * button, and a vertical scroll grid placed below that header. LayoutPage sizes the dialog to a
 * fixed 768 x 1024 and derives the list and row sizes from that size. mNeedToFill is raised on
 * construction and on each add to stage unless mFetching is set. StartSpinner and StopSpinner
 * create and dispose one centered spinner inside the dialog. Closing via the title bar or gamepad
 * button 6 fades the dialog out.
 */
using UnityEngine;

public class FPageOptionsReset : FUIPage
{
	protected FUICollider mBackground;

	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar mTitleBar;
	protected FUIScrollListGrid mList;

	protected FUISpinner mSpinner;
	protected FUIButton mCreateButton;
	protected FLabel mCreateLabel;
	protected FTextEntry mCreateTextEntry;

	/// <summary>
	/// Set on construction and on each add to stage while no fetch is running.
	/// </summary>
	protected bool mNeedToFill = false;
	protected bool mFetching = false;

	protected UnityEngine.Vector2 mSize = Vector2.zero;
	protected UnityEngine.Vector2 mHeaderSize = Vector2.zero;
	protected UnityEngine.Vector2 mListSize = Vector2.zero;
	protected UnityEngine.Vector2 mListEntrySize = Vector2.zero;
	protected bool mShowScrollbar = true;

	public FPageOptionsReset(string name)
		: base(name)
	{
		TransitionStyle = TransitionStyles.Fade;

		Modal = true;
		SepiaUnder = true;

		// Sized and centered to the whole screen in LayoutPage, behind the dialog.
		mBackground = new FUICollider("Reset", false);
		mBackground.SetParent(this);

		mDialog = new FNode("DialogOptionsReset");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite("Dialog002.png", -1.0f);
		mDialogBackground.ExpandToFill(mDialog, 0, 0);
		mDialogBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Reset.Title"));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		mCreateLabel = new FLabel("DefaultStyle", "DefaultStyle", "", 48, true, true, false);
		mCreateLabel.SetParent(mDialog);

		mCreateTextEntry = new FTextEntry("CreateFrozenStateEntry", "DefaultStyle", 48, HorizSide.Left, VertSide.Top, 200, false, true);
		mCreateTextEntry.SetParent(mCreateLabel);

		mList = new FUIScrollListGrid(Name + ".List", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
		mList.SetParent(this);
		mList.ClipToExtents = true;
		mNeedToFill = true;
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if(e == null)
			return;

		if(e.ConsumeMatchingGamepadEvent(this, 6))
		{
			FApp.SoundManager.PlaySoundSet("UIButtonClose");
			TransitionOut(mDialog);
			return;
		}
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mSize = new Vector2(768, 1024);
		Vector2 headerSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);

		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, mSize);

		mTitleBar.Layout(headerSize);
		mTitleBar.DockInside(mDialog, InnerDock.North, headerSize, 0, -mTitleBar.ExteriorMargin);

		Vector2 createSize = new Vector2(300, 96);

		//Use this formula because we want FrozenStates to be 3 across when screen size = 768 and 4 across when screen size = 1024.
		//Referance screen size is the original scrollbox size of 424 wide.
		float sizeScale = mSize.x/424;
		UnityEngine.Vector2 referanceScrollBoxSize = new Vector2(384, 800);
		// The list height is what remains of 1024 after the 96-high create area, the title bar
		// height and its exterior margin.
		mListSize = new Vector2(Mathf.Floor(referanceScrollBoxSize.x * sizeScale), mSize.y - createSize.y - headerSize.y - mTitleBar.ExteriorMargin);

		UnityEngine.Vector2 mListScrollBarSize = new Vector2(32, mListSize.y);
		// With the scrollbar shown, rows get 695 - 32 = 663 in width and a fixed height of 112.
		float listEntryWidth = mShowScrollbar ? mListSize.x - mListScrollBarSize.x : mListSize.x;
		mListEntrySize = new UnityEngine.Vector2(listEntryWidth, 112);

		// The create label and its text entry are detached from the dialog on every layout.
		mCreateLabel.Unparent();
		mCreateTextEntry.Unparent();

		mList.UpdateSizes(mListSize, mListEntrySize, mListScrollBarSize);
		mList.ItemMargin = new Vector2(0, 4);
		// The second argument is half the row width, 331.5 with the sizes above.
		mList.AddSignalDeselect(HandleEntryDeselect, mListEntrySize.x * 0.5f);
		// The list hangs directly under the title bar with no offset.
		mList.DockOutside(mTitleBar, OuterDock.South, mListSize, 0, 0);
		mList.LayoutListContents();

		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		//Will we need to refetch?
		if (!mFetching)
		{
			// While a fetch is in progress the flag is left as it is.
			mNeedToFill = true;
		}

		LayoutPage();

		TransitionIn(mDialog);
	}

	private void StartSpinner()
	{
		// Repeated calls reuse the existing spinner; a new 96 x 96 one is created only after
		// StopSpinner has cleared it.
		if (mSpinner == null)
		{
			mSpinner = new FUISpinner();
			if (mSpinner != null)
			{
				mSpinner.InitializeSpinner();
				mSpinner.SetParent(mDialog);
				mSpinner.DockInside(mDialog, InnerDock.Center, 96, 96, 0, 0);
			}
		}

		MarkDirtyRecursive();
	}

	private void StopSpinner()
	{
		if (mSpinner != null)
		{
			FNode.Cleanup(mSpinner);
			// Cleared after cleanup, so the next StartSpinner builds a fresh spinner.
			mSpinner = null;
		}
	}

	private void HandleEntryDeselect()
	{
	}

	/// <summary>
	/// Given to the title bar as its close callback; it fades the dialog out like gamepad button 6,
	/// but with the plain button sound.
	/// </summary>
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}
}
