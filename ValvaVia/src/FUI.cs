using UnityEngine;

/// <summary>
/// Shared layout values and helpers for the game's UI pages.
/// </summary>
public static class FUI
{
	public static class InnerDocks
	{
		// Docked in the middle at the full size of the reference node, so it fills it.
		public const FNode.InnerDock Fill = FNode.InnerDock.Center;
		public const FNode.InnerDock TopFill = FNode.InnerDock.Top;
		public const FNode.InnerDock BottomFill = FNode.InnerDock.Bottom;
		public const FNode.InnerDock Top = FNode.InnerDock.Top;
		public const FNode.InnerDock TopRight = FNode.InnerDock.TopRight;
	}

	public static class OuterDocks
	{
		public const FNode.OuterDock CenterBelow = FNode.OuterDock.Bottom;
	}

	public static class Screens
	{
		/// <summary>
		/// Height of one letterbox bar (see FUIPage.AnimateLetterboxBars).
		/// </summary>
		public const float cLetterboxHeight = 150.0f;

		public static Vector2 LetterboxSize
		{
			get { return new Vector2(Futile.Screen.Width, cLetterboxHeight); }
		}

		public static float ScreenHeightMinusLetterboxes
		{
			get { return Futile.Screen.Height - cLetterboxHeight * 2.0f; }
		}
	}

	public static class Buttons
	{
		public static readonly Vector2 BackButtonSize = new Vector2(64.0f, 64.0f);
		public static readonly Vector2 BackButtonOffset = new Vector2(-16.0f, -16.0f);

		/// <summary>
		/// A standard text button. The text is the localized string of the id, or the id itself
		/// when it has no localization (so already localized text can be passed too).
		/// </summary>
		public static FUIButton AllocateStandardButton(string name, string stringEntryID, System.Action<FUIButton> handler)
		{
			FUIButton button = new FUIButton(name);
			button.SetBackground("Button001.png");
			button.SetForegroundColor(FColorNames.Get("UI.ButtonBase"));
			button.SetLabelColor(FColorNames.Get("UI.ButtonBase"));
			if (handler != null)
			{
				button.AddHandleRelease(handler);
			}

			string text = "";
			if (!string.IsNullOrEmpty(stringEntryID))
			{
				text = FLoc.GetString(stringEntryID, false);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = stringEntryID ?? "";
			}
			button.SetText(text, "DefaultStyle", FUIPage.cTextSize, 8.0f);
			return button;
		}
	}
}
