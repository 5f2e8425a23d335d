/*
 * A label that, when added to the stage, sets its text to the localized Version string formatted
 * with the build's version.
 */
using System;
using UnityEngine;

public class FVersionLabel : FLabel
{
	public FVersionLabel() : base("DefaultStyle", string.Empty, 24f, true, true, false)
	{
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		this.Text = FVersionLabel.GetVersionString();
	}

	public static string GetVersionString()
	{
		return FLoc.Format("Version", new object[]
		{
			FVersionInfo.GetVersionString()
		});
	}

	public static Vector2 cVersionLabelSize = new Vector2(500f, 48f);
}
