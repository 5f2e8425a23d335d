using UnityEngine;

/// <summary>
/// Shared helpers of the console-area tests (clicks and field reads are WorldTestHelpers').
/// </summary>
public static class ConsoleTestUtil
{
	/// <summary>
	/// Types the line into the focused text entry and presses Return.
	/// </summary>
	public static void TypeLine(string line)
	{
		Input.SimulateString(line);
		EngineLoop.Step(2);
		Input.SimulateKeyPress(KeyCode.Return);
		EngineLoop.Step(3);
	}

	/// <summary>
	/// Presses the backquote key (the debug console's toggle).
	/// </summary>
	public static void PressBackquote()
	{
		Input.SimulateKeyPress(KeyCode.BackQuote);
		EngineLoop.Step(3);
	}

	/// <summary>
	/// The lines the console panel shows in its history list.
	/// </summary>
	public static System.Collections.Generic.List<string> ConsoleLines(FPanelConsole console)
	{
		System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
		foreach (FUIScrollListItem item in WorldTestHelpers.Field<FUIScrollListGrid>(console, "mHistoryList").ListItems)
		{
			lines.Add(((FConsoleHistoryItem)item).Text);
		}
		return lines;
	}

	/// <summary>
	/// The console core's history lines of one kind, oldest first.
	/// </summary>
	public static System.Collections.Generic.List<string> History(FConsoleHistoryType type)
	{
		System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
		foreach (FConsoleHistoryEntry entry in FConsoleCore.History)
		{
			if (entry.TextType == type)
			{
				lines.Add(entry.Text);
			}
		}
		return lines;
	}

	/// <summary>
	/// Runs frames until the player data the console saved is written, so no write is left running
	/// when the test run ends and the data folder goes.
	/// </summary>
	public static void WaitForPlayerDataSaved()
	{
		FSaveFile saveFile = WorldTestHelpers.Field<FSaveFile>(FApp.PlayerData, "mSaveFile");
		EngineLoop.RunUntil(() => !FApp.PlayerData.NeedSave && !saveFile.SaveInProgess, 600);
	}
}
