/// <summary>
/// An entry in a string picker list.
/// </summary>
public class FStringPickerEntry : FUIScrollListItem {

	/// <summary>
	/// One row of a string picker list. The constructor builds a collider, a sliced background, an
	/// optional icon, a name label, a details label and an optional new label. Text is grey when
	/// the row cannot be chosen, emphasis-colored when it matches the page's current choice, and
	/// detail-colored otherwise. Sizes and margins come from the owning page's EntrySize and
	/// EntryMargin, which are read again each time layout runs. SetParentContainerCollider
	/// positions the icon and labels, and Layout sizes the background. A release on the collider
	/// reports the row's index and name back to the page through SelectEntry.
	/// </summary>
	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected string mEntryName;
	protected FLabel mEntryLabel;
	protected FLabel mDetailsLabel;
	protected FSprite mIcon;
	protected UnityEngine.Vector2 mDefaultIconSize = UnityEngine.Vector2.zero;
	protected FPageStringPicker mPageStringPickerParent;
	/// <summary>
	/// Position of the row in the page's choice list. The page passes -1 for its random row;
	/// SelectEntry treats that as out of range and falls back to the page's DefaultChoice.
	/// </summary>
	protected int mIndex = -1;
	protected bool mSelectable = true;
	protected FLabel mNewLabel;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="FStringPickerEntry"/> class.
	/// </summary>
	/// <param name="parent">Parent.</param>
	/// <param name="index">Index.</param>
	/// <param name="name">Name.</param>
	/// <param name="details">Details.</param>
	/// <param name="icon"> Icon.</param>
	public FStringPickerEntry( FPageStringPicker parent,
		int index,
		string name,
		string visibleName,
		string details,
		string icon,
		UnityEngine.Vector2 defaultIconSize,
		bool current,
		bool selectable,
		bool isNew ) {
		mPageStringPickerParent = parent;
		mIndex = index;
		mEntryName = name;
		mSelectable = selectable;
		
		// ItemSize is a Vector2 copied once here. Layout and SetParentContainerCollider read the
		// page's EntrySize again when they run.
		ItemSize = mPageStringPickerParent.EntrySize;

		mDefaultIconSize = defaultIconSize;

		mCollider = new FUICollider( "StringPicker." + index + ".Collider" );
		mCollider.SetParent( this );
		mCollider.AddSignalRelease( HandleRelease );
		mCollider.ExpandToFill( this, 0, 0 );
		
		mBackground = new FSlicedSprite( "StringPicker." + index + ".Background", "Dialog002.png" );
		mBackground.SetParent( this );

		// The icon is created only when the name is non-empty and the atlas has an element with
		// that name. Otherwise mIcon stays null and layout takes the branch without an icon.
		if(( !string.IsNullOrEmpty( icon ) ) &&
			( null != Futile.AtlasManager.GetElementWithName( icon ) ) )
		{
			mIcon = new FSprite();
			mIcon.Name = "StringPicker." + index + ".Icon";
			mIcon.SetParent( this );
			mIcon.SetSprite( icon );

			if( !mSelectable )
			{
				mIcon.Color = UnityEngine.Color.grey;
			}
			else
			{
				mIcon.Color = UnityEngine.Color.white;
			}
		}

		mEntryLabel = new FLabel(
			"StringPicker." + index + ".EntryLabel",
			"DefaultStyle", "", 36,
			false );
		mEntryLabel.SetParent( this );

		if( !mSelectable )
		{
			mEntryLabel.Color = UnityEngine.Color.grey;
		}
		else if( current )
		{
			mEntryLabel.Color = FColorNames.Get( "UI.Emphasis" );
		}
		else
		{
			mEntryLabel.Color = FColorNames.Get( "UI.Detail" );
		}

		mEntryLabel.Text = visibleName;
		mEntryLabel.ShrinkToFitContainer( true );

		if( isNew )
		{
			mNewLabel = FApp.HUD.AllocateNewLabel(
				"StringPicker." + index + ".NewLabel"
				);
			mNewLabel.SetParent( this );
		}

		// A null details string becomes an empty string, so the label is always given non-null
		// text.
		string entryDetails = ( !string.IsNullOrEmpty( details ) ) ? details : string.Empty;
		mDetailsLabel = new FLabel(
			"StringPicker." + index + ".Details",
			"DefaultStyle",
			entryDetails, 24,
			false );
		mDetailsLabel.SetParent( this );
		mDetailsLabel.Wrap = true;

		if( !mSelectable )
		{
			mDetailsLabel.Color = UnityEngine.Color.grey;
		}
		else if( current )
		{
			mDetailsLabel.Color = FColorNames.Get( "UI.Emphasis" );
		}
		else
		{
			mDetailsLabel.Color = FColorNames.Get( "UI.Detail" );
		}
	}

	/// <summary>
	/// Sets the parent container collider.
	/// </summary>
	/// <param name="parentCollider">Parent collider.</param>
	public override void SetParentContainerCollider( FUICollider parentCollider )
	{
		if( null != mCollider )
		{
			mCollider.SetParentContainerCollider( parentCollider );
		}
		
		if( mIcon != null )
		{
			// The icon starts as a square slightly shorter than the row. With the default entry
			// height of 160, each side is 152.
			UnityEngine.Vector2 iconSize = 
				new UnityEngine.Vector2( mPageStringPickerParent.EntrySize.y - 8,
				                        mPageStringPickerParent.EntrySize.y - 8 );

			// The default icon size sets the aspect ratio. For 128x64, x is larger, so the height
			// becomes 152 * 0.5 = 76, giving 152x76. Equal sides keep the icon square.
			if( mDefaultIconSize.x != mDefaultIconSize.y )
			{
				if( mDefaultIconSize.x > mDefaultIconSize.y )
				{
					iconSize.y *= (mDefaultIconSize.y / mDefaultIconSize.x );
				}
				else
				{
					iconSize.x *= (mDefaultIconSize.x / mDefaultIconSize.y );
				}
			}

			mIcon.DockInside(
				this,
				FNode.InnerDock.CenterLeft,
				iconSize,
				2.0f * mPageStringPickerParent.EntryMargin.x );
			
			// The first dock gives the label a 48-unit-tall box. The second dock repeats it using
			// TextHeight read after that placement, so the details label below starts directly
			// under the text.
			mEntryLabel.DockCustom(
				mIcon,
				FNode.HorizSide.Right,
				mPageStringPickerParent.EntryMargin.x,
				this,
				FNode.HorizSide.Right,
				-mPageStringPickerParent.EntryMargin.x,
				mBackground,
				FNode.VertSide.Top,
				-mPageStringPickerParent.EntryMargin.y,
				mBackground,
				FNode.VertSide.Top,
				-48 - mPageStringPickerParent.EntryMargin.y );

			mEntryLabel.DockCustom(
				mIcon,
				FNode.HorizSide.Right,
				mPageStringPickerParent.EntryMargin.x,
				this,
				FNode.HorizSide.Right,
				-mPageStringPickerParent.EntryMargin.x,
				mBackground,
				FNode.VertSide.Top,
				-mPageStringPickerParent.EntryMargin.y,
				mBackground,
				FNode.VertSide.Top,
				-mEntryLabel.TextHeight - mPageStringPickerParent.EntryMargin.y );

			// The details text is clipped to the width left beside the icon. With the default
			// sizes, 608 - 152 - 24 = 432.
			mDetailsLabel.TextParams.ClipWidth=mPageStringPickerParent.EntrySize.x-mIcon.Width - 2.0f * mPageStringPickerParent.EntryMargin.x;
			mDetailsLabel.DockCustom(
				mIcon,
				FNode.HorizSide.Right,
				mPageStringPickerParent.EntryMargin.x,
				this,
				FNode.HorizSide.Right,
				-mPageStringPickerParent.EntryMargin.x,
				mEntryLabel,
				FNode.VertSide.Bottom,
				0,
				this,
				FNode.VertSide.Bottom,
				mPageStringPickerParent.EntryMargin.y );
		}
		else
		{
			// The same two-step label docking as above, but anchored to the row's left edge
			// because there is no icon.
			mEntryLabel.DockCustom(
				this,
				FNode.HorizSide.Left,
				mPageStringPickerParent.EntryMargin.x,
				this,
				FNode.HorizSide.Right,
				-mPageStringPickerParent.EntryMargin.x,
				mBackground,
				FNode.VertSide.Top,
				-mPageStringPickerParent.EntryMargin.y,
				mBackground,
				FNode.VertSide.Top,
				-48 - mPageStringPickerParent.EntryMargin.y );
			
			mEntryLabel.DockCustom(
				this,
				FNode.HorizSide.Left,
				mPageStringPickerParent.EntryMargin.x,
				this,
				FNode.HorizSide.Right,
				-mPageStringPickerParent.EntryMargin.x,
				mBackground,
				FNode.VertSide.Top,
				-mPageStringPickerParent.EntryMargin.y,
				mBackground,
				FNode.VertSide.Top,
				-mEntryLabel.TextHeight - mPageStringPickerParent.EntryMargin.y );

			mDetailsLabel.DockCustom(
				this,
				FNode.HorizSide.Left,
				mPageStringPickerParent.EntryMargin.x,
				this,
				FNode.HorizSide.Right,
				-mPageStringPickerParent.EntryMargin.x,
				mEntryLabel,
				FNode.VertSide.Bottom,
				0,
				this,
				FNode.VertSide.Bottom,
				mPageStringPickerParent.EntryMargin.y );
		}

		if( null != mNewLabel )
		{
			// The new label fills the lower half of the row and is anchored at its bottom-right
			// corner.
			mNewLabel.DockInside(
				this,
				FNode.InnerDock.BottomRight,
				ItemSize.x,
				ItemSize.y / 2,
				0,
				0
				);
		}
	}
		/// <summary>
		/// Layout the specified node.
		/// </summary>
	public override void Layout()
	{
		// Only the background is sized here. The icon and labels are placed in
		// SetParentContainerCollider.
		mBackground.DockInside( this, FNode.InnerDock.Middle,
								mPageStringPickerParent.EntrySize );
	}
		/// <summary>
		/// Handles the release.
		/// </summary>
		/// <param name="collider">Collider.</param>
		/// <param name="touch">Touch.</param>
	protected void HandleRelease( FUICollider collider, FTouch touch )
	{
		// Unselectable rows ignore releases here. SelectEntry also rejects in-range indices whose
		// choice is not selectable.
		if( ( null != mPageStringPickerParent ) &&
			mSelectable )
		{
			mPageStringPickerParent.SelectEntry( mIndex, mEntryName );
		}
	}


}
