/*
 * A leaderboard row with a full-size progress bar as its backdrop and two labels on top: the guild
 * name on the left and the level on the right. SetInfo stores the rank and texts. Layout then uses
 * the rank to pick the row height and docks both labels into halves of the row.
 */
using System;
using UnityEngine;


/// <summary>
/// A leaderboard row for the FNodeScrollList showing a guild name, level and progress.
/// </summary>
public class FNodeLeaderboardEntry : FUIScrollListItem
{
	protected FUIProgressBar mProgress;
	protected FUICollider mCollider;
	protected FLabel mName;
	protected FLabel mScore;
	protected uint mRank;

	public FNodeLeaderboardEntry( string name ) : base()
	{
		mProgress = new FUIProgressBar( Name + ".Progress", "HitPointBack.png", "HitPointFront.png", false, false, false );
		mProgress.SetInternalMargins( 4, 4, 4, 4 );
		mProgress.SetBackgroundColor( FColorNames.Get( "UI.Emphasis" ) );
		mProgress.DefaultForegroundColor = FColorNames.Get( "UI.Emphasis" );
		mProgress.SetParent( this );
		mProgress.ExpandToFill( this );

		mName = new FLabel( name + ".Name", "DefaultStyle", "", 48, false, false, true );
		mName.JustificationX = FNode.Sides.Left;
		mName.SetParent( this );

		mScore = new FLabel( name + ".Score", "DefaultStyle", "", 48, false, false, true );
		mScore.JustificationX = FNode.Sides.Right;
		mScore.SetParent( this );
	}

	public override void Layout()
	{
		if ( mRank > 0 )
		{
			// Ranks 1 to 3 get 96-tall rows and all others 72; rank 0 keeps the current item size,
			// so SetInfo must run before Layout.
			Vector2 size = new Vector2( ItemSize.x, mRank < 4 ? 96 : 72 );
			SetCustomItemSize( size );
		}

		// Each label takes half the row width and is inset 10 units from its own edge.
		mName.DockInside( this, InnerDock.Left, new Vector2( ItemSize.x / 2, 48 ), 10, 0 );
		mScore.DockInside( this, InnerDock.Right, new Vector2( ItemSize.x / 2, 48 ), -10, 0 );
	}

	// Override the SetParentContainerCollider to propagate it down to the collider
	public override void SetParentContainerCollider( FUICollider parentCollider )
	{
		if ( mCollider != null )
		{
			mCollider.SetParentContainerCollider( parentCollider );
		}
	}

	public void SetInfo( string guildName, uint score, uint rank, float progressFill )
	{
		mRank = rank;
		mProgress.SetPercentage( progressFill, false, false );

		mName.Text = guildName;
		// The score is shown through a localized format string, not as a bare number.
		mScore.Text = FLoc.Format( "Leaderboards.Guild.GuildLevel", score );
	}
}
