/*
 * Runs a modal bug-report dialog where the player types a name and a description, then passes both
 * to FPluginRelay.ReportBug. The constructor builds the node tree once, and LayoutPage docks it
 * from a fixed 1200 x 800 dialog size. HandleAddedToStage then fills the fields from the saved
 * name and focuses one of them. HandleUpdate enables the submit button only while both fields hold
 * text. Closing is always a transition of mDialog: removal from stage resumes the world, unpauses
 * any minigame page and clears focus. The last submitted name is kept in FApp.PlayerData and saved
 * only when it changes.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Rewired;
using Action = RewiredConsts.Action;

public class FPageBugReport : FUIPage 
{
	// UI structure
	protected FUICollider mCollider;
	
	/// <summary>
	/// Root of everything visible; transitions, layout and the screenshot hide/show all act on this
	/// node, while the full-screen collider sits beside it under the page.
	/// </summary>
	protected FNode mDialog;
		protected FSlicedSprite mBackground;
		
	protected FNode mTitleBar; // contains title elements
			protected FSprite mTitleBackground;
			protected FUIButton mCloseButton;
			protected FLabel mTitleLabel;

	/// <summary>
	/// Vertical stack that holds the name row, the details block and the submit button in that
	/// order; LayoutPage refills it on every pass.
	/// </summary>
	protected FNodeStack mContents;

	protected FNode mNameNode;
	protected FLabel mNameLabel;
	protected FSlicedSprite mNameTextBackground;
	protected FTextEntry mNameTextEntry;

	protected FNode mDetailsNode;
	protected FLabel mDetailsLabel;
	protected FSlicedSprite mDetailsTextBackground;
	protected FTextEntry mDetailsTextEntry;

	protected FUIButton mSubmitButton;
			
	/// <summary>
	/// Builds the whole node tree once. Sizes and positions are left to LayoutPage, which runs on
	/// every add to stage.
	/// </summary>
	public FPageBugReport(string name) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		mCollider = new FUICollider(Name+ ".Collider", false);	
		mCollider.SetParent(this);
		
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		
		mBackground = new FSlicedSprite(Name + ".Background", "Dialog002.png", -1f);
		mBackground.SetParent(mDialog);
		

		mTitleBar = new FNode(Name + ".TitleBar");
		mTitleBar.SetParent(mDialog);
		mCloseButton = new FUIButton(Name + ".TitleBar.CloseButton");
		mCloseButton.SetParent(mTitleBar);
		mCloseButton.SetBackground("ButtonClose.png");
		mCloseButton.WantsFocus = true;
		mCloseButton.AddHandleRelease(HandleCloseButton);

		mTitleBackground = new FSprite(Name + ".TitleBackground", "BlackSquare.png");
		mTitleBackground.SetParent(mTitleBar);

		mTitleLabel = new FLabel(Name + ".TitleBar.TitleLabel", "DefaultStyle", "", 72f, true, true, false);
		mTitleLabel.SetParent(mTitleBar);
		mTitleLabel.Text = FLoc.GetString("PageBugReport.TitleLabel", false);
		mTitleLabel.Color = FColorNames.Get("UI.Title");

		// make this a node stack
		mContents = new FNodeStack(Name + ".Contents",FNodeStack.Modes.Vertical,8);
		mContents.SetParent(mDialog);

		mNameNode = new FNode(Name + ".NameNode");
		mNameLabel = new FLabel(Name + ".NameNode.NameLabel", "DefaultStyle", "", 36f, true, true, false);
		mNameLabel.SetParent(mNameNode);
		mNameLabel.Justify(FNode.Sides.LEFT, FNode.Sides.CENTER);
		mNameLabel.Text = FLoc.GetString("PageBugReport.NameLabel", false);
		mNameLabel.Color = FColorNames.Get("UI.Title");

		mNameTextBackground = new FSlicedSprite(Name + ".NameNode.NameTextBackground", "WhiteSquare.png", -1f);
		mNameTextBackground.Color = FColorNames.Get("DarkDarkGrey");
		mNameTextBackground.SetParent(mNameNode);

		mNameTextEntry = new FTextEntry(Name + ".NameNode.TextEntry", "DefaultStyle", 48f, HorizSide.LEFT, VertSide.CENTER, FPlayerData.cBugReportNameMaxLength, false, false);
		mNameTextEntry.SetParent(mNameNode);

		mDetailsNode = new FNode(Name + ".DetailsNode");
		mDetailsLabel = new FLabel(Name + ".DetailsNode.DetailsLabel", "DefaultStyle", "", 36f, true, true, false);
		mDetailsLabel.Justify(FNode.Sides.LEFT, FNode.Sides.CENTER);
		mDetailsLabel.SetParent(mDetailsNode);
		mDetailsLabel.Text = FLoc.GetString("PageBugReport.DetailsLabel", false);
		mDetailsLabel.Color = FColorNames.Get("UI.Title");

		mDetailsTextBackground = new FSlicedSprite(Name + ".DetailsNode.DetailsTextBackground", "WhiteSquare.png", -1f);
		mDetailsTextBackground.Color = FColorNames.Get("DarkDarkGrey");
		mDetailsTextBackground.SetParent(mDetailsNode);

		mDetailsTextEntry = new FTextEntry(Name + ".DetailsNode.TextEntry", "DefaultStyle", 48f, HorizSide.LEFT, VertSide.TOP, 512, true, false);
		mDetailsTextEntry.SetParent(mDetailsNode);

		mSubmitButton = FUI.Buttons.AllocateStandardButton("PageBugReport.SubmitButton", "PageBugReport.SubmitButton", HandleSubmitButton);
		mSubmitButton.SetParent(mDialog);

		// Tab order runs name, details, submit, then close. The close button is last even though
		// it sits in the title bar.
		AddToTabOrder(mNameTextEntry);
		AddToTabOrder(mDetailsTextEntry);
		AddToTabOrder(mSubmitButton);
		AddToTabOrder(mCloseButton);
	}

	public override void LayoutPage()
	{
		// Worked sizes with Margin 16: the title bar is 1168 x 80 and the title area is 1200 - 64
		// minus two back-button widths.
		int Margin = 16;
		base.LayoutPage();

		Vector2 DialogSize = new Vector2(1200, 800);

		// Page collider
		mCollider.DockInside(this, FNode.InnerDock.CENTER, Futile.Screen.Size);
		
		// Dialog
		mDialog.DockInside(this, FNode.InnerDock.CENTER, DialogSize);

		// Background
		mBackground.DockInside(mDialog, FNode.InnerDock.CENTER, DialogSize);

		Vector2 TitleBarSize = new Vector2(DialogSize.x - Margin * 2, 80);
		Vector2 TitleSize = new Vector2(DialogSize.x - Margin * 4 - FUI.Buttons.BackButtonSize.x * 2, 80);

		// Title node
		mTitleBar.DockInside(mDialog, FNode.InnerDock.TOP, TitleBarSize, new Vector2(0, -Margin));
		// Title bar close button
		mCloseButton.DockInside(mBackground, FNode.InnerDock.RIGHT,FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		// Title bar background
		mTitleBackground.DockInside(mTitleBar, FNode.InnerDock.CENTER, TitleSize);
		mTitleLabel.DockInside(mTitleBackground, FNode.InnerDock.CENTER, TitleSize);

		// Contents
		Vector2 ContentsSize = new Vector2(DialogSize.x - Margin * 4, DialogSize.y - Margin - TitleBarSize.y - Margin - Margin - 48);
		// ContentsSize is 1136 x 624, that is 800 minus margins of 16 + 16 + 16, the 80-high title
		// bar and a further 48, docked 16 up from the dialog bottom.
		mContents.DockInside(mDialog, FNode.InnerDock.BOTTOM, ContentsSize, new Vector2(0, Margin));
		// Empties the stack before restacking, because LayoutPage runs on every add to stage and
		// would otherwise stack the same children again.
		mContents.ClearStack(false);

		Vector2 LabelSize = new Vector2(ContentsSize.x, 80);
		Vector2 TextSize = new Vector2(400, 96);

		mContents.StackChild(mNameNode, LabelSize);
		// The name label takes 20% of the 1136 row (227.2) and the text field takes the remaining
		// 908.8, docked to the right.
		Vector2 NameLabelSize = new Vector2(LabelSize.x * .2f, LabelSize.y);
		mNameLabel.DockInside(mNameNode, FNode.InnerDock.LEFT, NameLabelSize);
		Vector2 NameTextSize = new Vector2(LabelSize.x - NameLabelSize.x, LabelSize.y);
		mNameTextBackground.DockInside(mNameNode, FNode.InnerDock.RIGHT, NameTextSize);
		mNameTextEntry.DockInside(mNameNode, FNode.InnerDock.RIGHT, NameTextSize);


		// Details height is 624 - 80 - 16 - 96 - 16 = 416. This leaves room for the name row, the
		// 96-high submit button and two margins; the text area below its 80-high label is 336
		// high.
		Vector2 DetailsNodeSize = new Vector2(ContentsSize.x, ContentsSize.y - LabelSize.y - Margin - TextSize.y - Margin);
		mContents.StackChild(mDetailsNode, DetailsNodeSize);
		Vector2 DetailsLabelSize = new Vector2(DetailsNodeSize.x, LabelSize.y);
		mDetailsLabel.DockInside(mDetailsNode, FNode.InnerDock.TOP_LEFT, DetailsLabelSize);
		Vector2 DetailsTextSize = new Vector2(DetailsNodeSize.x, DetailsNodeSize.y - DetailsLabelSize.y);
		mDetailsTextBackground.DockInside(mDetailsNode, FNode.InnerDock.BOTTOM, DetailsTextSize);
		mDetailsTextEntry.DockInside(mDetailsNode, FNode.InnerDock.BOTTOM, DetailsTextSize);
		
		mContents.StackChild(mSubmitButton, TextSize);

		// Make everything dirty so it updates
		MarkDirtyRecursive();
	}

	/// <summary>
	/// True exactly while the page is on stage, so callers can tell that keyboard text is being
	/// typed into this dialog.
	/// </summary>
	public bool IsTextEntryOn()
	{
		return OnStage;
	}

	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Layout must run before TransitionIn so the dialog animates from its final docked size.
	/// Details are cleared on every open, while the name is restored from player data.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);

		// default set focus to name text entry
		if (mNameTextEntry != null && mDetailsTextEntry != null)
		{
			mNameTextEntry.SetText(FApp.PlayerData.BugReportName , false);
			mDetailsTextEntry.SetText("" , false);

			// Focus goes to the name field when it is empty or still shows the "Enter Name Please"
			// text; otherwise the name is already known and the cursor goes straight to details.
			if ((string.IsNullOrEmpty(mNameTextEntry.Text)) || (mNameTextEntry.Text.Contains("Enter Name Please")))
			{
				Futile.SetFocusNode(mNameTextEntry);
			}
			else
			{
				Futile.SetFocusNode(mDetailsTextEntry);	
			}
		}

		if(FApp.World != null)
		{
			// Pauses the world while the report is written; HandleRemovedFromStage makes the
			// matching resume request.
			FApp.World.RequestPauseGame(false);
		}
	}

	/// <summary>
	/// Undoes the pause from HandleAddedToStage, also unpauses a running minigame page, and drops
	/// keyboard focus so it does not stay on a removed text entry.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		if (FApp.World != null)
		{
			FApp.World.RequestResumeGame();
		}

		if(FApp.MinigamePage != null)
		{
			FApp.MinigamePage.Unpause();
		}
		base.HandleRemovedFromStage();

		Futile.ClearFocusNode();
	}

	/// <summary>
	/// Re-checks every frame, so the submit button turns on as soon as both fields have text and
	/// off again if either is emptied.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	
		if (mNameTextEntry != null && mDetailsTextEntry != null && mSubmitButton != null)
		{
			if ((string.IsNullOrEmpty(mNameTextEntry.Text)) || (string.IsNullOrEmpty(mDetailsTextEntry.Text)))
			{
				mSubmitButton.Disable();
			}
			else
			{
				mSubmitButton.Enable();
			}
		}
	}

	protected void HandleCloseButton(FUIButton button)
	{
		CloseDialog();
	}

	/// <summary>
	/// Plays the button sound, then CloseDialog plays the close sound as well. SubmitBug returns
	/// without reporting if either field is empty.
	/// </summary>
	protected void HandleSubmitButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		SubmitBug();
		CloseDialog();
	}

	/// <summary>
	/// Swallows every text-entry event so typing in this modal never reaches pages beneath it.
	/// </summary>
	public override void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
	{
		if(e != null)
		{
			e.Consume(this);
		}
	}
	
	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e != null)
		{
			if (e.ConsumeMatchingGamepadEvent(this, (int)Action.Cancel, true, true))
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				CloseDialog();
			}
			else
			{
				base.HandleGamepadEvent(deltaTime, e);
			}
		}
	}

	/// <summary>
	/// Return acts on the focused control. In an empty name field it restores the saved name, in a
	/// filled one it saves it, and on close or submit it acts like pressing that button. Return in
	/// the details field only plays the sound.
	/// </summary>
	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if(e != null)
		{

			if (e.ConsumeMatchingKeyEvent(this, KeyCode.Return))
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				if (Futile.IsFocusNode(mNameTextEntry))
				{
					// reset name field
					if(string.IsNullOrEmpty(mNameTextEntry.Text))
					{
						mNameTextEntry.SetText(FApp.PlayerData.BugReportName, false);
					}
					else
					{
						SaveBugReporterName();
					}
				}
				else if (Futile.IsFocusNode(mCloseButton))
				{
					CloseDialog();
				}
				else if (Futile.IsFocusNode(mSubmitButton))
				{
					SubmitBug();
					CloseDialog();
				}
			}
			else if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				// Escape first restores the focused field, the saved name or an empty details
				// text, then always closes.
				if (Futile.IsFocusNode(mNameTextEntry))
				{
					// reset name field
					mNameTextEntry.SetText(FApp.PlayerData.BugReportName, false);
				}
				else if (Futile.IsFocusNode(mDetailsTextEntry))
				{
					// reset details field
					mDetailsTextEntry.SetText("", false);
				}

				CloseDialog();
			}
			else
			{
				// Any other key goes to the base handling and is then consumed, if still
				// unconsumed, so it cannot fall through the modal page.
				base.HandleKeyEvent(deltaTime, e);

				// consume it
				if(e.Consumed == false)
				{
					e.Consume(this);
				}
			}
		}
	}

	/// <summary>
	/// Builds a one-line summary of world state, e.g. "GameSpeed=1.0000, WorldName=...,
	/// GameTime=12.50, ControlPlayerIDs: 1, 2", or "NONE" when there are no control players. It
	/// then calls Dump on the solo and co-op units that exist. It returns at once when there is no
	/// world.
	/// </summary>
	protected void DumpControlUnitInfo()
	{
		if (FApp.World == null)
			return;

		string data = "GameSpeed=" + FApp.World.GameSpeed.ToString("F4") + ", WorldName=" + FApp.World.WorldName + ", GameTime=" + FApp.World.GameTime.ToString("F2");
		data += ", ControlPlayerIDs: ";
		if (FApp.World.ControlPlayers.Count > 0)
		{
			for (int i = 0; i < FApp.World.ControlPlayers.Count; i++)
			{
				if (i != 0)
					data += ", ";
				
				data += FApp.World.ControlPlayers[i].ID.ToString();
			}
		}
		else
			data += "NONE";

		if (FApp.World.SoloUnit != null)
			FApp.World.SoloUnit.Dump("  ", "  ", (s) =>{});

		if (FApp.World.CoopUnit != null)
			FApp.World.CoopUnit.Dump("  ", "  ", (s) =>{});
	}

	/// <summary>
	/// Writes and saves player data only when the field differs from the stored name, so repeated
	/// submits with the same name do not save again.
	/// </summary>
	protected void SaveBugReporterName()
	{
		if(mNameTextEntry == null)
			return;

		if(mNameTextEntry.Text == FApp.PlayerData.BugReportName)
			return;

		FApp.PlayerData.BugReportName = mNameTextEntry.Text;
		FApp.PlayerData.Save();
	}

	/// <summary>
	/// Hides the dialog while it is on stage; ScreenShotOff shows it again. Both do nothing when
	/// the page is off stage.
	/// </summary>
	public void ScreenShotOn()
	{
		if(OnStage)
		{
			mDialog.Visible = false;
		}
	}

	public void ScreenShotOff()
	{
		if(OnStage)
		{
			mDialog.Visible = true;
		}
	}
	
	/// <summary>
	/// Requires both fields to be non-empty, the same rule HandleUpdate uses for the button,
	/// because the keyboard Return path can call this directly. The order is world dump, then name
	/// save, then report.
	/// </summary>
	protected void SubmitBug()
	{
		if(mNameTextEntry == null || mDetailsTextEntry == null)
		{
			return;
		}

		if(string.IsNullOrEmpty(mNameTextEntry.Text) || string.IsNullOrEmpty(mDetailsTextEntry.Text))
		{
			return;
		}

		DumpControlUnitInfo();

		SaveBugReporterName();
		FPluginRelay.ReportBug(mNameTextEntry.Text , mDetailsTextEntry.Text);
	}

	/// <summary>
	/// Every exit path goes through here: close sound, then transition of mDialog out.
	/// </summary>
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
}
