using System.Linq;
using UnityEngine;

public class FUISpinner : FSprite
{
    public FUISpinner() : base("Spinner.png")
    {
    }

	/// <summary>
	/// Starts an endless linear spin of 360 degrees every 1.5 s. A repeat count of -1 repeats
	/// forever.
	/// </summary>
	public void InitializeSpinner()
	{
		// clear any existing tween actions so we can call InitializeSpinner() multiple times to take the spinner from any state to the start spin action
		this.RemoveAllActions();

		FEntityActionTweenPropertyByFloat rotate = new FEntityActionTweenPropertyByFloat(1.5f, "Rotation", 360, GoEaseType.Linear);
		if (rotate == null) return;

		FEntityActionRepeat repeat = new FEntityActionRepeat(-1, rotate);
		if (repeat == null) return;

		this.AddAction(repeat);
	}
}
