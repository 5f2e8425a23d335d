/*
 * A scroll-list row that shows two build numbers with their captions, a creation date, a size
 * value and a comment, all positioned relative to the row's ItemSize. It can pulse a looping
 * highlight tint, and releasing it opens a localized yes/no dialog whose Yes choice calls
 * DoResetData. Layout reads every label field except mStatsSize and mCreatedOnLabel, so those
 * fields must be assigned before it runs.
 */
using UnityEngine;

public class FFrozenStateListEntry : FUIScrollListItem
{
	/// <summary>
	/// x is the horizontal gap between elements and the row edges, y the vertical gap; each
	/// half-height element loses one y.
	/// </summary>
	public static readonly UnityEngine.Vector2 cMargin = new UnityEngine.Vector2(12, 4);

	protected FPageOptionsReset mEntryRecipient;

	protected string mUniqueKey;

	protected FUICollider mCollider;
	protected FNode mBackground;

	protected FLabel mCommentText;

	protected FLabel mAccountBuildNumberLabel;
	protected FLabel mServerBuildNumberLabel;

	protected FLabel mAccountBuildNumber;
	protected FLabel mServerBuildNumber;

	protected FLabel mCreatedOn;
	protected FLabel mMetaSize;
	protected FLabel mStatsSize;

	protected int mIndex = -1;
	protected FLabel mCreatedOnLabel;

	public override void Layout()
	{
		Vector2 labelSize = new Vector2(70, ItemSize.y / 2 - cMargin.y);
		Vector2 buildSize = new Vector2(30, ItemSize.y / 2 - cMargin.y);
		Vector2 dateSize = new Vector2(130, ItemSize.y / 2 - cMargin.y);
		Vector2 labelSize2 = new Vector2(50, ItemSize.y / 2 - cMargin.y);

		// Width kept for the right-hand column, for example 12*2 + max(130, 50) = 154.
		float bottomTextWidth = cMargin.x * 2 + System.Math.Max(dateSize.x, labelSize2.x);
		// With ItemSize (500, 112) the comment gets 500 - 154 - 70 - 30 - 36 = 210 wide and 112 -
		// 8 = 104 high.
		Vector2 commentSize = new Vector2(ItemSize.x - bottomTextWidth - labelSize.x - buildSize.x - cMargin.x * 3, ItemSize.y - cMargin.y * 2);

		// West-side docks pass -cMargin and east-side docks +cMargin; each caption is docked east
		// of its number, so the two follow each other.
		mAccountBuildNumber.DockInside(this, InnerDock.NorthWest, buildSize, -cMargin);
		mAccountBuildNumberLabel.DockOutside(mAccountBuildNumber, OuterDock.East, labelSize, -cMargin.x, 0);

		mServerBuildNumber.DockInside(this, InnerDock.SouthWest, buildSize, -cMargin);
		mServerBuildNumberLabel.DockOutside(mServerBuildNumber, OuterDock.East, labelSize, -cMargin.x, 0);

		mCreatedOn.DockInside(this, InnerDock.NorthEast, dateSize, cMargin);
		mMetaSize.DockInside(this, InnerDock.SouthEast, dateSize, cMargin);

		// The comment is offset by bottomTextWidth from the west edge.
		mCommentText.DockInside(this, InnerDock.West, commentSize, bottomTextWidth, 0);
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		// Forwarding happens only when a collider exists.
		if (mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	public void Flash(bool flash)
	{
		// Existing tweens are stopped first, so repeated calls never stack two pulses on this
		// node.
		Go.killAllTweensWithTarget(this);

		// Reset to transparent black, so Flash(false) leaves the row with no tint.
		AdditiveTintColor = new UnityEngine.Color(0, 0, 0, 0);

		if (flash)
		{
			// An iteration count of -1 with PingPong loops indefinitely, swinging between no tint
			// and FUIButton.HintTint every half second.
			Go.to(this, 0.5f, new GoTweenConfig().colorProp("AdditiveTintColor", FUIButton.HintTint, false).setIterations(-1, GoLoopType.PingPong));
		}
	}

	protected void HandlePress(FUICollider collider, FTouch touch)
	{
	}

	protected void HandleCancel(FUICollider collider, FTouch touch)
	{
	}

	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		// Yes and the later callback slot both receive DoResetData; No gets null.
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetDataTitle"),
								FLoc.GetString("ResetDataDescription"),
								FLoc.GetString("YesButton"), DoResetData,
								FLoc.GetString("NoButton"), null,
								DoResetData, null, FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1, false);
	}

	protected void DoResetData()
	{
	}
}
