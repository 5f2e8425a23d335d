/*
 * Shows a single objective line, in a 600x128 label, over a black sliced background. Setting the
 * text also decides visibility: null or empty text hides the whole panel. The panel registers for
 * the update signal while on stage.
 */
using UnityEngine;

public class FPanelObjective : FNode
{
	public static readonly Vector2 cSize = new Vector2(600, 128);
	public static readonly Vector2 cBackgroundSize = new Vector2(600, 128);


	protected FSlicedSprite mBackground;
	protected FLabel mObjectiveText;

	/// <summary>
	/// Returns an empty string when the label is missing.
	/// </summary>
	public string Text { get { return mObjectiveText != null ? mObjectiveText.Text : ""; } }




	public FPanelObjective()
		: base("PanelObjective")
	{
		mBackground = new FSlicedSprite("BlackSquare.png");
		mBackground.SetParent(this);
		mBackground.DockInside(this, InnerDock.Center, cBackgroundSize, 0.0f, 0.0f);

		mObjectiveText = new FLabel(
			"DefaultStyle",
			"",
			36.0f,
		true, true, false
			);
		mObjectiveText.SetParent(this);
		mObjectiveText.ClipAndWrap(true);
		mObjectiveText.DockInside(this, InnerDock.Center, cSize, 0.0f, 0.0f);
	}

	protected void HandleHintButton(FUIButton button)
	{
	}

	public void StartGame()
	{
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Removing before adding keeps HandleUpdate from being registered twice if the panel is
		// added to the stage again.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	public void SetObjectiveText(FPlayer visPlayer, string text, string hintText)
	{
		mObjectiveText.Text = text;
		Visible = !string.IsNullOrEmpty(text);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	/// <summary>
	/// This sets visibility directly; the next SetObjectiveText call recomputes it from the text.
	/// </summary>
	public void Show(bool show)
	{
		Visible = show;
	}
}
