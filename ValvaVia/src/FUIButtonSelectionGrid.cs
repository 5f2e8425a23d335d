/*
 * Moves the button selection through a scroll grid in response to a navigation vector. The
 * vector's angle becomes an input direction, the grid supplies the index step for that direction,
 * and the result is clamped to the item range before it is selected.
 */
using UnityEngine;

public class FUIButtonSelectionGrid : FUIButtonSelectionNode
{
	protected FUIScrollListGrid Grid { get; set; }

	public FUIButtonSelectionGrid(string name, FUIScrollListGrid grid) : base(name)
	{
		Grid = grid;
	}

	protected override void HandleNavUI(Vector2 dir)
	{
		if (Grid == null)
			return;
		
		int buttonCount = mSelectableButtons.Count;

		if (buttonCount == 0)
			return;

		if (mSelectedButtonIndex < 0 || mSelectedButtonIndex >= buttonCount)
			return;

		if (mSelectableButtons[mSelectedButtonIndex] == null)
			return;
	
		FNode node = (mSelectableButtons[mSelectedButtonIndex].GetParent() == null) ? 
						mSelectableButtons[mSelectedButtonIndex].GetNode() : mSelectableButtons[mSelectedButtonIndex].GetParent();

		Vector2 loc = mSelectableButtons[mSelectedButtonIndex].GetPosition();
        node.LocalToScreen(loc);

		FInputManager.InputDir inputDir = FInputManager.RadiansToInputDir(Mathf.Atan2(dir.y, dir.x));

		if (inputDir == FInputManager.InputDir.None)
			return;

		int deltaIndex = Grid.GetDeltaIndexForInputDir(inputDir, mSelectedButtonIndex);
		
		// For example, with item 5 selected in an 8-item grid, a step of +4 gives 9, which is
		// clamped to 7.
		int newIndex = Mathf.Clamp(mSelectedButtonIndex + deltaIndex, 0, Grid.NumberItems - 1);
		
		SetSelectedButton(newIndex, false, true);
	}
}
