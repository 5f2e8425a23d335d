/*
 * A clickable power icon with a caption, bound to one unit and one gamepad action, that also acts
 * as a selectable item through IButtonSelectionInterface. SetData stores the unit, action and
 * enabled state, then ResetAll looks the unit up again by ID, swaps in the controller glyph when a
 * usable one comes back, reapplies the enabled tint and lays out again at the last stored size.
 * While on stage it listens to input manager events, so a prompt-art change repeats that refresh;
 * the listeners are removed when it leaves the stage.
 */
using UnityEngine;

public class FNodePower : FNode, IButtonSelectionInterface
{
	public FPanelPowers.PowerIndex InputIndex { get; protected set; }

	/// <summary>
	/// -1 marks no bound unit; SetData resets it to this value when given a null unit.
	/// </summary>
	public int UnitID { get; protected set; } = -1;

	protected FUIButton mButton;
	protected FLabel mLabel;

	protected int mGamepadActionID = -1;

	protected Vector2 mSize = Vector2.zero;

	protected bool mEnabled;

	public FNodePower(string name, string buttonSprite)
	{
		Name = name;

		mButton = new FUIButton(Name + ".Button");
		mButton.SetParent(this);
		mButton.SetBackground(buttonSprite);

		mLabel = new FLabel(Name + ".Title", "DefaultStyle", "", 24, true);
		mLabel.Color = FColorNames.Get("UI.SelectedButtonForeground");
		mLabel.JustificationY = Sides.Bottom;
		mLabel.SetParent(mButton);
	}

	public void SetData(FUnit unit, int gamepadActionID, FPanelPowers.PowerIndex inputIndex, string iconName, string name, bool enabled)
	{
		// A null unit only clears UnitID; the icon, caption, action, index and enabled state keep
		// their previous values.
		if (unit == null)
		{
			UnitID = -1;
			return;
		}

		mButton.SetBackground(iconName);

		UnitID = unit.ID;
		SetOwnerPlayerID(unit.Player.ID);
		mGamepadActionID = gamepadActionID;
		InputIndex = inputIndex;
		mEnabled = enabled;

		mLabel.Text = name;

		ResetAll();
	}

	protected void ResetAll()
	{
		FUnit unit = null;

		if (FApp.World != null)
		{
			unit = FApp.World.GetUnit(UnitID);
		}

		if (unit != null && unit.Player != null && unit.Player.RewiredPlayer != null)
		{
			string name = FInputManager.Instance.GetSmallGlyph(mGamepadActionID, unit.Player.RewiredPlayer);

			// The glyph replaces the icon set in SetData unless the input manager returns
			// BlackSquare.png, in which case the icon stays.
			if (name != "BlackSquare.png")
			{
				mButton.SetBackground(name);
			}
		}

		SyncEnabled();

		// Uses mSize from the last Layout call; before any Layout call it is zero, which gives a
		// caption width of 0 - 8 = -8.
		Layout(mSize);
	}

	public void Layout(Vector2 size)
	{
		mSize = size;

		Vector2 buttonSize = new Vector2(48, 48);
		Vector2 labelSize = new Vector2(mSize.x - 8, 32);

		mButton.DockInside(this, InnerDock.Top, buttonSize);
		// Justification is set again before each dock so the caption stays bottom-aligned inside
		// the 48 by 48 button.
		mLabel.JustificationY = Sides.Bottom;
		mLabel.DockInside(mButton, InnerDock.Bottom, labelSize, 0.0f, -16.0f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

		// Refreshes on arrival because prompt art may have changed while the node was off stage
		// and its handler was detached.
		ResetAll();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		// These removals must pair with the additions in HandleAddedToStage, or the input manager
		// keeps calling ResetAll on a node that is no longer shown.
		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
	}

	public void SetEnabled(bool v)
	{
		mEnabled = v;
		SyncEnabled();
	}

	/// <summary>
	/// Tints the whole node. SetColor through the selection interface overwrites this tint until
	/// the next sync.
	/// </summary>
	protected void SyncEnabled()
	{
		if (mEnabled)
		{
			Color = Color.white;
		}
		else
		{
			Color = FColorNames.Get("Gray");
		}
	}

	protected void OnInputModeChanged(bool gamepad)
	{
	}

	protected void OnPromptArtChanged()
	{
		ResetAll();
	}

	#region IButtonSelectionInterface
	/// <summary>
	/// Of the interface methods, only selection state, color, parent, node and position do
	/// anything; the foreground, label color, prompt and effect methods have empty bodies.
	/// </summary>
	public void SetSelected(bool selected)
	{
		IsCurrentSelectionNodeItem = selected;
	}

	public void SetColor(Color color)
	{
		Color = color;
	}

	public void SetForegroundColor(Color color)
	{
	}

	public void SetLabelColor(Color color)
	{
	}

	public FNode GetParent()
	{
		return Parent;
	}

	public FNode GetNode()
	{
		return this;
	}

	public Vector3 GetPosition()
	{
		return Position;
	}

	public void ShowPrompt()
	{
	}
	
	public void HidePrompt()
	{
	}

	public void AttachUIEffect(FUIEffect effect)
	{
	}
	#endregion
}
