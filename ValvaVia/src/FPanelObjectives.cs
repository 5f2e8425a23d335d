/*
 * Builds a vertical stack with one entry row per objective in an FMapObjectives. While on stage,
 * it calls Update on every row at each update tick. Initialize empties both the row list and the
 * stack first, so it can be called again to rebuild the rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPanelObjectives : FNode
{
	protected FLabel mTitle;
	protected FNodeStack mObjectiveStack;
	protected FNode mAttackNode;
	protected FSlicedSprite mAttackNodeBackground;
	protected FLabel mAttackNodeLabel;

	protected List<FPanelObjectiveEntry> mObjectives = new List<FPanelObjectiveEntry>();

	/// <summary>
	/// A Vector3 passed to Layout(Vector2), so the z component is dropped.
	/// </summary>
	public static Vector3 sObjectiveSize = new Vector3(170, 72, 0);

	public Vector2 Size { get; protected set; }

	public FPanelObjectives(string name)
		: base(name)
	{
		mObjectiveStack = new FNodeStack(Name + ".ObjectiveStack", FNodeStack.Modes.Vertical);
		mObjectiveStack.SetParent(this);
	}

	public void Layout(Vector2 size)
	{
		Size = size;
	}

	public override void HandleAddedToStage()
	{
		// Removing before adding keeps HandleUpdate registered only once across repeated stage
		// additions.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);

		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		base.HandleRemovedFromStage();
	}

	public void Initialize(FMapObjectives objectives)
	{
		int gap = 8;
		mObjectives.Clear();
		mObjectiveStack.ClearStack(false);

		mObjectiveStack.BetweenItemDefaultMargin = gap;

		// The stack fills this node as it is at Initialize time; Layout only records Size and does
		// not resize the stack.
		mObjectiveStack.ExpandToFill(this, 0, 0);

		foreach (FMapObjectiveState state in objectives.Objectives)
		{
			FPanelObjectiveEntry view = new FPanelObjectiveEntry(Name + ".Objective." + state.Title, state);
			mObjectives.Add(view);

			view.Layout(sObjectiveSize);

			mObjectiveStack.StackChild(view, view.Size);
		}
	}

	protected override void HandleUpdate()
	{
		foreach (FPanelObjectiveEntry entry in mObjectives)
		{
			entry.Update();
		}
	}
}
