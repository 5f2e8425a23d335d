/*
 * A modal page that shows one of several named modes, chosen by a row of tab buttons, inside a
 * centred panel that slides on and off the screen. The constructor builds the node tree (dialog,
 * whole node, contents, tab strip) and calls AddTabs, which subclasses override to register modes
 * and buttons before calling FinishAddTabs. On the first HandleAddedToStage the page lays itself
 * out, applies a deferred or default mode, and slides in. SetMode gives focus to the tab button
 * whose Data equals the new mode, then OnSetMode re-tints the tabs and lays out the content again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FPageTabbed : FUIPage 
{
	protected const float cPageTransitionTotalTime = 0.4f;
	public static float cGridScale = 0.728f;
	public static float cDefaultContentsHeight = 940; 
	
	/// <summary>
	/// Set on the first HandleAddedToStage, so LayoutPage runs only once through that path and
	/// later stage additions reuse the layout.
	/// </summary>
	protected bool mInitialLayout = false;
	protected Vector2 mWholeNodeSize = Vector2.zero;
	protected Vector2 mWholeNodePosition = Vector2.zero;
	protected Vector2 mContentsPosition = Vector2.zero;
	protected Vector2 mContentsSize = Vector2.zero;
	
	protected FNode mWholeNode;
	protected FNode mContents;
	
	protected int mDefaultMode;
	/// <summary>
	/// A value of -1 means no mode has been chosen yet; HandleAddedToStage treats any negative
	/// value as the cue to apply mDefaultMode.
	/// </summary>
	protected int mMode = -1;
	/// <summary>
	/// Holds a mode requested through SetMode with immediate set to false; it is applied and reset
	/// to -1 on the next HandleAddedToStage.
	/// </summary>
	protected int mNextAddedToStageMode = -1;
	/// <summary>
	/// A mode's ID is its index in this list; AddMode refuses duplicate names, so each ID maps to a
	/// distinct name.
	/// </summary>
	protected List<string> mModes = new List<string>();
	
	protected FNode mDialog;
	protected FSprite mBackground;

	protected FNode mButtonTabNode;
	protected FNodeStack mButtonTabStack;
	protected bool mShowTabs = true;
	protected List<FUIButton> mButtonTabs = new List<FUIButton>();
	/// <summary>
	/// Parallel to mButtonTabs by index; a badge is only touched when mButtonTabNewLabels has a
	/// non-null entry at that index.
	/// </summary>
	protected List<FSprite> mButtonTabNewBackgrounds = new List<FSprite>();
	protected List<FLabel> mButtonTabNewLabels = new List<FLabel>();
	
	protected FPageOkDialog mWaitDialog;
	
	/// <summary>
	/// Resting positions are captured once, in the first TransitionIn, and every later slide uses
	/// them as its target or origin.
	/// </summary>
	protected bool mSetNodePositions = false;

	protected bool mFullScreen = false;

	protected TransitionStyles mTransitionInStyle = TransitionStyles.Left;
	protected TransitionStyles mTransitionOutStyle = TransitionStyles.Left;

	public TransitionStyles TransitionInStyle
	{
		get { return mTransitionInStyle; }
		set { mTransitionInStyle = value; }
	}

	public TransitionStyles TransitionOutStyle
	{
		get { return mTransitionOutStyle; }
		set { mTransitionOutStyle = value; }
	}

	public int Mode
	{
		get { return mMode; }
	}
	
	/// <summary>
	/// AddTabs runs at the end of this base constructor, so an override runs before the subclass
	/// constructor body has executed.
	/// </summary>
	public FPageTabbed(string name, bool fullScreen = false) : base(name)
	{
		Modal = true;
		SetDefaultTransitionInFade();
		
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		
		mWholeNode = new FNode(Name + ".WholeNode");
		mWholeNode.SetParent(mDialog);
		
		mContents = new FNode(Name + ".Contents");
		mContents.SetParent(mWholeNode);
		
		mButtonTabNode = new FNode(Name + ".ButtonTabNode");
		// The tab strip stays unparented until FinishAddTabs or ShowTabs attaches it to mContents.
		mButtonTabStack = new FNodeStack(Name + ".ButtonTabStack", FNodeStack.Modes.Horizontal, 32);
		mButtonTabStack.SetParent(mButtonTabNode);
		mButtonTabStack.ExpandToFill(mButtonTabNode);

		mFullScreen = fullScreen;
		
		AddTabs();
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mDialog.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size, 0, 0);

		// The panel is 65% of the screen width by 90% of its height; for example, a 1920x1080
		// screen gives 1248x972.
		mWholeNodeSize = new Vector2(Futile.Screen.Width * 13f / 20f, Futile.Screen.Height * 0.9f);

        if (FApp.OnIPhoneX())
            mWholeNodeSize.x -= FApp.cIPhoneXNotchSize.x;

        // When the notch is on the right, the panel is docked to the centre-right with an offset
        // of the notch width instead of being centred.
        if (FApp.OnIPhoneX() && !FApp.GetIPhoneXNotchOnLeft())
        {
            mWholeNode.DockInside(mDialog, FNode.InnerDock.CenterRight, mWholeNodeSize, -FApp.cIPhoneXNotchSize.x + 0, 0);
        }
        else
        {
            mWholeNode.DockInside(mDialog, FNode.InnerDock.Center, mWholeNodeSize, 0, 0);
        }

		float contentsVMargin = 0;

		SetContentSize();
		mContents.DockInside(mWholeNode, FNode.InnerDock.TopCenter, mContentsSize, 0, contentsVMargin);

		// Tabs and content are laid out only after SetContentSize, because both depend on the
		// final contents size.
		LayoutTabs();
		LayoutContent();
		
		MarkDirtyRecursive();
	}

	protected void SetContentSize()
	{
		float contentsHMargin = 0;
		// The tab strip takes 0.0888… of the screen height unless the page is full screen; at 1080
		// pixels high this is 96, so a 972-high panel leaves 876 for the contents.
		float tabsHeight = mFullScreen ? 0 : 0.08888889f * Futile.Screen.Height;
		float titleHeight = 0;
		
		mContentsSize = new Vector2(Mathf.Floor(mWholeNodeSize.x - contentsHMargin * 2),
									Mathf.Floor(mWholeNodeSize.y - tabsHeight - titleHeight));
	}

	protected virtual void LayoutContent()
	{
	}

	protected int GetTabIndex()
	{
		return mMode;
	}

	/// <summary>
	/// Data is set to index, and SetMode compares Data with the mode, so index should be the mode
	/// ID. An empty stringID leaves the button without text. The returned button is not added to
	/// mButtonTabs here.
	/// </summary>
	public FUIButton AllocateTabButton(string stringID, int index, Action<FUIButton> onRelease)
	{
		FUIButton button = new FUIButton(Name + ".Button." + stringID);

		button.SetBackground("Button001.png");
		button.SetForegroundColor(FColorNames.Get("UI.ButtonBase"));
		button.SetLabelColor(FColorNames.Get("UI.ButtonBase"));
		if (!String.IsNullOrEmpty(stringID))
			button.SetText(FLoc.GetString(stringID), "DefaultStyle", 36);
		button.AddHandleRelease(onRelease);
		button.ScalePressed = new Vector2(0.95f, 0.95f);
		button.BackgroundColorPressed = Color.white;
		button.ForegroundColorPressed = Color.white;
		button.Data = index;
		
		return button;
	}
	
	protected virtual void AddTabs()
	{
	}
	
	protected virtual void FinishAddTabs()
	{
		// Strip width is count × 300 plus (count + 1) × spacing; for example, 3 tabs with a
		// spacing of 32 give 900 + 128 = 1028, with a fixed height of 128.
		Vector2 tabSize = new Vector2(300, 96);

		float tabSpacing = mButtonTabStack.BetweenItemDefaultMargin;
		
		Vector2 buttonTabNodeSize = new Vector2(mButtonTabs.Count * tabSize.x + (mButtonTabs.Count + 1) * tabSpacing, 128);
		
		// With no tabs, or with tabs hidden, the strip is detached from the tree instead of
		// docked.
		if (mButtonTabs.Count <= 0 || !mShowTabs)
		{
			mButtonTabNode.Unparent();
		}
		else
		{
			mButtonTabNode.DockInside(mContents, FNode.InnerDock.TopCenter,
				buttonTabNodeSize, 0, 48);
			mButtonTabNode.SetParent(mContents);
				
			for (int i = 0; i < mButtonTabs.Count; i++)
			{
				mButtonTabStack.StackChild(mButtonTabs[i], tabSize);
			}
		}
	}
	
	/// <summary>
	/// Only reparents the strip; it does not dock it again or restack the buttons.
	/// </summary>
	public void ShowTabs(bool v)
	{
		mShowTabs = v;
		if (mShowTabs) mButtonTabNode.SetParent(mContents);
		else mButtonTabNode.Unparent();
	}
	
	protected virtual bool TabHasNewThing(int modeID)
	{
		return false;
	}

	protected virtual int GetTabNewThingCount(int modeID)
	{
		return 0;
	}
		
	/// <summary>
	/// Tints by list position: the tab at index mMode is white and the others are grey, unlike
	/// SetMode, which matches on button Data.
	/// </summary>
	protected void LayoutTabs()
	{
		if (mButtonTabs.Count <= 0) return;

		for(int i = 0; i < mButtonTabs.Count; i++)
		{
			if (i == mMode)
			{
				mButtonTabs[i].SetForegroundColor(FColorNames.Get("White"));
				mButtonTabs[i].SetLabelColor(FColorNames.Get("White"));
			}
			else
			{
				mButtonTabs[i].SetForegroundColor(FColorNames.Get("Grey"));
				mButtonTabs[i].SetLabelColor(FColorNames.Get("Grey"));
			}
		}

		UpdateTabNewCounts();
	}
	
	/// <summary>
	/// When a tab has more than zero new things, its 48x48 badge is docked to the tab's top-right
	/// corner and shows the count; otherwise the badge is detached. mButtonTabNewBackgrounds needs
	/// an entry wherever the label list has one.
	/// </summary>
	protected void UpdateTabNewCounts()
	{
		for(int i = 0; i < mButtonTabs.Count; i++)
		{
			if (mButtonTabNewLabels.Count > i && 
				mButtonTabNewLabels[i] != null)
			{
				int newCount = GetTabNewThingCount(i);
				if (newCount > 0)
				{
					mButtonTabNewBackgrounds[i].SetParent(mButtonTabs[i]);
					mButtonTabNewBackgrounds[i].DockInside(mButtonTabs[i], FNode.InnerDock.TopRight, 48, 48, 16, 8);
					mButtonTabNewLabels[i].Text = newCount.ToString();
				}
				else
				{
					mButtonTabNewBackgrounds[i].Unparent();
				}
			}
		}
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// The order matters: layout happens first, so the mode and tab tints are applied to sized
		// nodes before the slide-in starts.
		if (!mInitialLayout)
		{
			mInitialLayout = true;
			LayoutPage();
		}
		
		// A deferred mode takes priority over both the current mode and the default mode.
		if (mNextAddedToStageMode >= 0)
		{
			SetMode (mNextAddedToStageMode, false);
			mNextAddedToStageMode = -1;
			LayoutContent();
		}
		else if (mMode < 0)
		{
			SetMode(mDefaultMode, false);
			LayoutContent();
		}
		
		LayoutTabs();
		
		if (mDialog != null)
		{
			TransitionIn(mDialog);
		}
	}
	
	/// <summary>
	/// The new ID is the count before adding, so the third distinct name gets 2; a duplicate name
	/// returns -1 and adds nothing.
	/// </summary>
	public int AddMode(string modeName)
	{
		if (mModes.Contains(modeName)) 
			return -1;
		
		int modeID = mModes.Count;
		mModes.Add(modeName);
		
		return modeID;
	}
	
	public string GetModeName(int modeID)
	{
		// An out-of-range ID returns an empty string.
		if (modeID < 0 || modeID >= mModes.Count) 
			return "";
		
		return mModes[modeID];
	}
	
	public virtual int GetModeID(string modeName)
	{
		for (int i = 0; i < mModes.Count; i++) 
		{
			if (mModes[i] == modeName)
				return i;
		}

		return -1;
	}
	
	public bool SetMode(string modeName, bool force)
	{
		return SetMode(modeName, true, force);
	}
	
	public bool SetMode(string modeName, bool immediate, bool force)
	{
		int modeID = GetModeID(modeName);
		if (modeID < 0)
			return false;
		// Returns true without any change when the mode is already current, even when force is
		// true, and clears no pending deferred mode.
		if (mMode == modeID)
			return true;
		
		if (immediate)
			SetMode(modeID, force);
		else
			mNextAddedToStageMode = modeID;
		
		return true;
	}

	public void SetMode(int newMode, bool force)
	{
		// force lets the current mode re-run the focus update and OnSetMode.
		if (!force && newMode == mMode)
			return;
		
		int oldMode = mMode;
		mMode = newMode;
		
		for (int i = 0; i < mButtonTabs.Count; i++)
		{
			if (mButtonTabs[i].Data == mMode)
			{
				mButtonTabs[i].OnGetFocus();
			}
			else
			{
				mButtonTabs[i].OnLoseFocus();
			}
		}
		
		OnSetMode(oldMode, mMode);
		// Badges are refreshed after OnSetMode, so an override that skips the base call still
		// updates them.
		UpdateTabNewCounts();
	}
	
	/// Called every time the mode is changed.
	protected virtual void OnSetMode(int oldMode, int currentMode)
	{
		LayoutTabs();
		LayoutContent();
	}
	
	protected void ClearWaitDialog()
	{
		if (mWaitDialog != null)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}
	}
	
	/// <summary>
	/// Turns an open wait dialog into a message with an OK button, then drops the reference without
	/// closing it, so a later ClearWaitDialog leaves the dialog open for the user.
	/// </summary>
	protected void EndWaitWithMessage(string message)
	{
		if (mWaitDialog != null)
		{
			mWaitDialog.SetButton0Visible(true);
			mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
			mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
			mWaitDialog.SetBodyText(message);
			mWaitDialog.TurnOffSpinner();
			mWaitDialog = null;
		}
	}
	
	protected void ShowWaitDialog(string title, string body, Action cancelPress = null)
	{
		if (mWaitDialog == null)
		{
			// Escape and the cancel button are wired only when cancelPress is given.
			mWaitDialog = FApp.HUD.OpenWaitDialog(title, body, cancelPress: cancelPress, returnPress: null, escapePress: cancelPress,
				transition: TransitionStyles.Fade, cancelButton: cancelPress != null ? true : false);
		}
	}

	protected override void TransitionIn(FNode dialog)
	{
		// Pending constraints are resolved first, so the positions captured below are final.
		if (mWholeNode.Dirty)
			mWholeNode.ResizeConstraintsInGraph();
		
		if (!mSetNodePositions)
		{
			mContentsPosition = mContents.Position;
			mWholeNodePosition = mWholeNode.Position;
			
			mSetNodePositions = true;
		}
		
		mContents.Position = mContentsPosition;
		
		TransitionInInProgress = true;
		
		Vector2 belowPosition;
		
		// The panel starts off screen: one screen height plus one above or below it, or by default
		// its own width plus one to the left. It then eases back to rest over 0.2 seconds.
		switch(mTransitionInStyle)
		{
		case TransitionStyles.Top:
			belowPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y + Futile.Screen.Height + 1);
			break;
			
		case TransitionStyles.Bottom:
			belowPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y - Futile.Screen.Height - 1);
			break;
		
		default:
			belowPosition = new Vector2(mWholeNodePosition.x - mWholeNode.Extents.width - 1, mWholeNodePosition.y);
			break;
		}
		
		mWholeNode.Position = belowPosition;
		
		float tweenTime = 0.2f;
		
		GoTween goTween = Go.to(mWholeNode, tweenTime, new GoTweenConfig()
			.vector2Prop("Position", mWholeNodePosition)
			.setEaseType(GoEaseType.BackIn));

		OnCompleteTransitionIn(goTween);

		FApp.SoundManager.PlaySoundSet("UI.PanelSlide");
		
		// The background stays hidden for the length of the tween.
		if (mBackground != null)
		{
			mBackground.Visible = false;
			FGameUtil.DelayExecute(tweenTime, delegate()
			{
				mBackground.Visible = true;
			});
		}
	}
	
	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);
	}
	
	protected override void TransitionOut(FNode dialog)
	{
		if (mWholeNode.Dirty)
			mWholeNode.ResizeConstraintsInGraph();
		
		if (mBackground != null)
		{
			mBackground.Visible = true;
		}

		TransitionOutInProgress = true;
		
		float tweenTime = 0.2f;
		
		Vector2 belowPosition;
		
		switch(mTransitionOutStyle)
		{
		case TransitionStyles.Top:
			belowPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y + Futile.Screen.Height + 1);
			break;
			
		case TransitionStyles.Bottom:
			belowPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y - Futile.Screen.Height - 1);
			break;
		
		default:
			// The default exit moves the panel a full screen width plus one to the left; the entry
			// offset uses the panel's own width instead.
			belowPosition = new Vector2(mWholeNodePosition.x - Futile.Screen.Width - 1, mWholeNodePosition.y);
			break;
		}

		GoTween goTween = Go.to(mWholeNode, tweenTime, new GoTweenConfig()
			.vector2Prop("Position", belowPosition)
			.setEaseType(GoEaseType.Linear)
			.onComplete(OnCompleteTransitionOut));
	}
}
