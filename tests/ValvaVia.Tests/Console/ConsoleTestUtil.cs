using System.Reflection;
using UnityEngine;

/// <summary>
/// Shared helpers of the console-area tests: clicks on a node's screen position and reads protected
/// fields of the pages.
/// </summary>
public static class ConsoleTestUtil
{
	public static T Field<T>(object owner, string name)
	{
		for (System.Type type = owner.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				return (T)field.GetValue(owner);
			}
		}
		throw new System.ArgumentException("No field " + name);
	}

	/// <summary>
	/// Moves the mouse to the node's centre on screen and clicks the left button there.
	/// </summary>
	public static void Click(FNode node)
	{
		Vector2 screen = node.LocalToScreen(Vector2.zero);
		Input.SimulateMousePosition(new Vector3(screen.x, screen.y, 0f));
		EngineLoop.Step(2);
		Input.SimulateClick(0);
		EngineLoop.Step(3);
	}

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
		foreach (FUIScrollListItem item in Field<FUIScrollListGrid>(console, "mHistoryList").ListItems)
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
		FSaveFile saveFile = Field<FSaveFile>(FApp.PlayerData, "mSaveFile");
		EngineLoop.RunUntil(() => !FApp.PlayerData.NeedSave && !saveFile.SaveInProgess, 600);
	}
}
