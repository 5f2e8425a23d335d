using System.Collections.Generic;

/// <summary>
/// Plain data for one choice. The fields are copied into an FStringPickerEntry each time the list
/// is filled.
/// </summary>
public class FPageStringPickerString {
		
	/// <summary>
	/// The name.
	/// </summary>
	public string Name;

	/// <summary>
	/// Visible name
	/// </summary>
	public string VisibleName;

	/// <summary>
	/// Details.
	/// </summary>
	public string Details = null;

	/// <summary>
	/// The icon.
	/// </summary>
	public string Icon = null;

	/// <summary>
	/// The default size of the icon.
	/// </summary>
	public UnityEngine.Vector2 DefaultIconSize;

	/// <summary>
	/// The selectable.
	/// </summary>
	public bool Selectable;

	/// <summary>
	/// The new label.
	/// </summary>
	public bool IsNew;

	/// <summary>
	/// Initializes a new instance of the
	/// <see cref="FPageStringPickerString"/> class.
	/// </summary>
	/// <param name="n">N.</param>
	/// <param name="v">V.</param>
	/// <param name="d">D.</param>
	public FPageStringPickerString(string n,
		string v,
		string d,
		string icon,
		UnityEngine.Vector2 defaultIconSize,
		bool selectable,
		bool isNew )
		{
		Name=n;
		VisibleName=v;
		Details=d;
		Icon = icon;
		DefaultIconSize=defaultIconSize;
		Selectable=selectable;
		IsNew=isNew;
		}

}
/// <summary>
/// Page to choose between a set of strings.
/// </summary>
public class FPageStringPicker : FUIPage {
	/// <summary>
	/// The size of the scroll.
	/// </summary>
	protected static UnityEngine.Vector2 mScrollSize=new UnityEngine.Vector2(640,544);
	protected UnityEngine.Vector2 mDialogSize=UnityEngine.Vector2.zero;
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUIScrollListGrid mEntryList;
	protected List<FStringPickerEntry> mEntries=new List<FStringPickerEntry>();
	protected FLabel mTitle;
	protected FLabel mEmptyLabel;
	protected FUIButton mBackButton;
	protected string mTitleText="";
	protected bool mAddRandomChoice;
	protected string mDefaultChoice="Random";
	protected string mCurrentChoice="";
	protected List< FPageStringPickerString > mChoices = new List< FPageStringPickerString >();
	/// <summary>
	/// Rows are 32 units narrower than the 640-unit scroll area, leaving 608 units, which matches
	/// the 32-unit strip passed to UpdateSizes.
	/// </summary>
	protected UnityEngine.Vector2 mEntrySize=new UnityEngine.Vector2( mScrollSize.x - 32, 160 );
	protected UnityEngine.Vector2 mEntryMargin=new UnityEngine.Vector2( 12, 8 );
	protected event System.Action<string,int> mChoiceChangedEvent;

		/// <summary>
		/// Gets or sets the size of the entry.
		/// </summary>
		/// <value>The size of the entry.</value>
		public UnityEngine.Vector2 EntrySize
		{
		get { return mEntrySize; }
		set { mEntrySize=value; }
		}
		/// <summary>
		/// Gets or sets the entry margin.
		/// </summary>
		/// <value>The entry margin.</value>
		public UnityEngine.Vector2 EntryMargin
		{
		get { return mEntryMargin; }
		set { mEntryMargin=value; }
		}
	public string TitleText
	{
		get { return mTitleText; }
		set { mTitleText=value;
		if (null!=mTitle)
		{
			mTitle.Text=value;
		}
		}
	}

	public bool AddRandomChoice
	{
		get { return mAddRandomChoice; }
		set { mAddRandomChoice=value; }
	}

	public string DefaultChoice
	{
		get { return mDefaultChoice; }
		set { mDefaultChoice=value; }
	}

	public string CurrentChoice
	{
		get { return mCurrentChoice; }
		set { mCurrentChoice=value; }
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="FPageStringPicker"/> class.
	/// </summary>
			/// <param name="name">Name.</param>
	public FPageStringPicker( string name ) : base( name )
	{
		// Set transition style
		TransitionDialogInEaseType = GoEaseType.BackIn;
		TransitionDialogOutEaseType = GoEaseType.QuadIn;
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime=0.1f;
		TransitionFadeOutTime=0.1f;
		TransitionStyle = TransitionStyles.ScalePosition;
		Modal=true;

		SepiaUnder=true;

		mBackground = new FUICollider( "StringPickerBackground" );
		mBackground.SetParent( this );
		
		mDialog=new FNode("StringPickerDialog");
		mDialog.SetParent(this);

		mDialogBackground=new FSlicedSprite("Dialog002.png");
		mDialogBackground.SetParent(mDialog);

		mTitle=new FLabel("DefaultStyle",mTitleText,72);
		mTitle.SetParent(mDialog);

		mEmptyLabel=new FLabel("DefaultStyle",
		                       "",48);
		mEmptyLabel.SetParent(mDialog);
		mEmptyLabel.ClipAndWrap(true);

		mEntryList = new FUIScrollListGrid(
										   "StringPickerEntryList",
		                                   FUIScrollListGrid.Orientations.Vertical,
		                                   true );
		mEntryList.UpdateSizes( mScrollSize,
		                       mEntrySize,
		                       new UnityEngine.Vector2( 32, mScrollSize.y ) );
		mEntryList.SetParent(mDialog);
		
		mBackButton=new FUIButton("BackButton");
		mBackButton.SetParent(mDialog);
		mBackButton.AddHandleRelease(HandleBackButton);
		mBackButton.SetBackground("ButtonClose.png");

	}
	/// <summary>
	/// Layouts the page.
	/// </summary>
	public override void LayoutPage()
	{
				base.LayoutPage();
		
		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(
				this,
				FNode.InnerDock.Middle,
				Futile.Screen.Size);

		// The dialog is always 800 wide and 200 units shorter than the screen. On a 1080-high
		// screen that is 880 units.
		mDialogSize=new UnityEngine.Vector2(800,Futile.Screen.Height-200);
		mDialog.DockInside(
				this,
				FNode.InnerDock.Middle,
				mDialogSize);

		mDialogBackground.DockInside(
				mDialog,
				FNode.InnerDock.Middle,
				mDialogSize);

		mTitle.Color = FColorNames.Get( "UI.Title" );
		mTitle.DockInside( mDialog, FNode.InnerDock.TopCenter, 480, 72, 0,-32 );
		mEmptyLabel.Color = FColorNames.Get( "UI.Title" );
		mEmptyLabel.DockOutside( mTitle, FNode.OuterDock.Bottom, 480, 300, 0, -32 );

		// Runs on every layout, so repeated layouts register this deselect handler again each
		// time.
		mEntryList.AddSignalDeselect(HandleDeselect,mEntrySize.x*0.5f);
		mEntryList.DockCustom(
				mDialog,
				FNode.HorizSide.Left,
				32,
				mDialog,
				FNode.HorizSide.Right,
				-32,
				mDialog,
				FNode.VertSide.Top,
				-160,
				mDialog,
				FNode.VertSide.Bottom,
				64);
		mBackButton.DockInside(
				mDialog,
				FNode.InnerDock.BottomLeft,
				new UnityEngine.Vector2(72,72),
				32,
				-32
				);

		mEntryList.LayoutListContents(true,false);
		mEntryList.MarkDirtyRecursive();

		mEntryList.ScrollToTop();
	}
		/// <summary>
		/// Handles the added to stage.
		/// </summary>
		public override void HandleAddedToStage()
	{
	base.HandleAddedToStage();

	// Entries are rebuilt from mChoices on every add, so choices and CurrentChoice set before
	// showing the page are what appear.
	FillEntries();
	mEntryList.ScrollToTop();

		// Transition in
		TransitionIn( mDialog );

		// The empty label is hidden on each opening, so AddEmptyLabel has to be called after the
		// page is on the stage to show it.
		if( null != mEmptyLabel )
		{
			mEmptyLabel.Unparent();
		}
	}
		/// <summary>
		/// Fills the entries.
		/// </summary>
	protected void FillEntries()
	{
		// Clears both the local list and the scroll list before adding rows, so refilling never
		// duplicates choices.
		mEntries.Clear();
		
		// Remove old entries, disconnect from render system.
		mEntryList.RemoveItems(true);
		
		FStringPickerEntry entry=null;

		if( mAddRandomChoice )
		{
			// Create the entry, add it to the list, add it to the local list.
			entry=new FStringPickerEntry( this,
										 -1,
			                             "Random",
			                             FLoc.GetString( "Map.Random.VisibleName" ),
			                             FLoc.GetString( "Map.Random.Details" ), "",
			                             new UnityEngine.Vector2( 128.0f, 128.0f ),
			                             (mCurrentChoice=="Random"),
			                             true,
			                             false );
			mEntryList.AddItem( entry );
			entry.DockInside( mEntryList, FNode.InnerDock.Middle, mEntrySize );
			
			mEntries.Add( entry );
		}
		// Fill with new entries.
		for( int i=0; i<mChoices.Count; i++ )
		{
			// Create the entry, add it to the list, add it to the local list.
			entry=new FStringPickerEntry( this,
										 	i,
			                              mChoices[i].Name,
			                              mChoices[i].VisibleName, mChoices[i].Details,
			                              mChoices[i].Icon, mChoices[i].DefaultIconSize,
			                              (mChoices[i].Name==mCurrentChoice),
			                              mChoices[i].Selectable,
			                              mChoices[i].IsNew );
			mEntryList.AddItem( entry );
			entry.DockInside( mEntryList, FNode.InnerDock.Middle, mEntrySize );

			mEntries.Add( entry );
		}


		mEntryList.LayoutListContents(true,false);
		mEntryList.MarkDirtyRecursive();
		mEntryList.ScrollToTop();
	}
		/// <summary>
		/// Handles the back button.
		/// </summary>
		/// <param name="button">Button.</param>
	protected void HandleBackButton( FUIButton button )
	{
		// Close the dialog.
		CloseDialog();
	}
		/// <summary>
		/// Closes the dialog.
		/// </summary>
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet( "UIButtonClose" );
		TransitionOut(mDialog);
	}
		/// <summary>
		/// Handles the deselect.
		/// </summary>
	protected void HandleDeselect()
	{
	}

		/// <summary>
		/// Handles the key event.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		/// <param name="e">E.</param>
	public override void HandleKeyEvent( float deltaTime, FKeyEvent e )
	{
		if( null == e )
		{
		return;
		}
		
		if( e.ConsumeMatchingKeyEvent( this, UnityEngine.KeyCode.Escape ) )
		{
		CloseDialog();
		return;
		}
	}
		/// <summary>
		/// Selects the entry.
		/// </summary>
		/// <param name="slotIndex">Slot index.</param>
	public void SelectEntry( int slotIndex, string name )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		// Starts from DefaultChoice, so an index outside mChoices, such as -1 from the random row,
		// reports the default name.
		mCurrentChoice=mDefaultChoice;
		// Normal entry
		if( ( slotIndex >= 0 ) &&
			( slotIndex < mChoices.Count ) )
		{
			// Can't select this.
			if( !mChoices[ slotIndex ].Selectable )
			{
				// Returns before the event and the transition, so the dialog stays open on an
				// unselectable pick.
				return;
			}
			mCurrentChoice=mChoices[slotIndex].Name;
		}

		if(null!=mChoiceChangedEvent)
		{
			// The index is passed through unchanged, so listeners receive -1 for the random entry.
			mChoiceChangedEvent(mCurrentChoice,slotIndex);
		}

		TransitionOut(mDialog);
	}

	public void AddChoiceChangedEvent( System.Action<string,int> d )
	{
		// Removing before adding keeps a delegate subscribed at most once, however often it is
		// registered.
		mChoiceChangedEvent-=d;
		mChoiceChangedEvent+=d;
	}

	public void ClearChoices()
	{
		mChoices.Clear();
	}

			public void AddChoice( string name, 
							   string visibleName,
							   string details,
							   string icon,
							   bool selectable,
							   bool isNew )
	{
	// This overload assumes a square 128×128 default icon, so the icon keeps the full square size
	// of the row.
	mChoices.Add(new FPageStringPickerString(name,
			                                 visibleName,
			                                 details,
			                                 icon,
			                                 new UnityEngine.Vector2( 128.0f, 128.0f ),
			                                 selectable,
			                                 isNew)  );
	}

		public void AddChoice( string name, 
							   string visibleName,
							   string details,
							   string icon,
							   UnityEngine.Vector2 defaultIconSize,
							   bool selectable,
							   bool isNew )
	{
	mChoices.Add(new FPageStringPickerString(name,
			                                 visibleName,
			                                 details,
			                                 icon,
			                                 defaultIconSize,
			                                 selectable,
			                                 isNew)  );
	}

	/// <summary>
	/// The text updates at once, but the label is attached only while the page is showing. The next
	/// HandleAddedToStage detaches it again.
	/// </summary>
	public void AddEmptyLabel( string text )
	{
		if( null != mEmptyLabel )
		{
			mEmptyLabel.Text=text;
			mEmptyLabel.SetParent(mDialog);
		}
	}
}
