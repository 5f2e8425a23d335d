using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Shared helpers of the script-area tests: typing a line into the debug console, and loading a
/// map through the console's Load command as a player of the debug build does.
/// </summary>
public static class ScriptTestUtil
{
	/// <summary>
	/// Opens the debug console with the backquote key, types the line, presses Return and closes
	/// the console again.
	/// </summary>
	public static void TypeInConsole(string line)
	{
		FPanelConsole console = FApp.HUD.PageDebug.Console;
		Input.SimulateKeyPress(KeyCode.BackQuote);
		EngineLoop.Step(3);
		Assert.True(console.OnStage, "the backquote key did not open the console");
		Input.SimulateString(line);
		EngineLoop.Step(2);
		Input.SimulateKeyPress(KeyCode.Return);
		EngineLoop.Step(3);
		Input.SimulateKeyPress(KeyCode.BackQuote);
		EngineLoop.Step(3);
		Assert.False(console.OnStage, "the backquote key did not close the console");
	}

	/// <summary>
	/// From the main menu: "Load" and the map name in the console, then waits until the world is
	/// playable.
	/// </summary>
	public static void LoadMap(string map)
	{
		Assert.True(FApp.HUD.PageMainMenu.OnStage, "not at the main menu");
		TypeInConsole("Load " + map);
		WorldTestHelpers.WaitForWorld();
		Assert.Equal(map, FApp.World.ProtoWorld.Name);
	}

	/// <summary>
	/// The world page's conversation panel.
	/// </summary>
	public static FPanelConversation ConversationPanel()
	{
		return WorldTestHelpers.Field<FPanelConversation>(FApp.PageWorld, "mConversationPanel");
	}

	/// <summary>
	/// From the start tile (3, 2) of the Script world, walks in diagonal steps (S, D) to (5, 2),
	/// within reach of the talker on (7, 2).
	/// </summary>
	public static void WalkToTalker()
	{
		for (int i = 0; i < 3; i++)
		{
			WorldTestHelpers.HoldKey(KeyCode.S, 20);
			WorldTestHelpers.HoldKey(KeyCode.D, 20);
		}
		Assert.Equal(new FPoint2(5, 2), WorldTestHelpers.PlayerUnit().TilePosition);
	}

	/// <summary>
	/// Presses Interact (E) next to the talker and waits for the conversation panel; then lets the
	/// panel's first input block pass.
	/// </summary>
	public static void Talk()
	{
		FPanelConversation panel = ConversationPanel();
		Input.SimulateKeyPress(KeyCode.E);
		Assert.True(EngineLoop.RunUntil(() => panel.OnStage, 60), "Interact did not open the conversation");
		EngineLoop.Step(60);
	}

	/// <summary>
	/// The text of the single line the panel shows.
	/// </summary>
	public static string SingleLine()
	{
		return WorldTestHelpers.Field<FUIButtonSelection>(ConversationPanel(), "mSingleChoiceButton").Text;
	}

	/// <summary>
	/// The choices the panel shows, in order.
	/// </summary>
	public static List<string> Choices()
	{
		List<string> choices = new List<string>();
		foreach (FUIButtonSelection button in WorldTestHelpers.Field<List<FUIButtonSelection>>(ConversationPanel(), "mMultiChoiceSelectionButtons"))
		{
			if (button.OnStage)
			{
				choices.Add(button.Text);
			}
		}
		return choices;
	}

	/// <summary>
	/// Select (Space) on a single line: the first press shows the whole text, the next one goes on.
	/// </summary>
	public static void NextLine()
	{
		FUIButtonSelection single = WorldTestHelpers.Field<FUIButtonSelection>(ConversationPanel(), "mSingleChoiceButton");
		for (int i = 0; i < 2 && single.OnStage; i++)
		{
			Input.SimulateKeyPress(KeyCode.Space);
			EngineLoop.Step(30);
		}
	}

	/// <summary>
	/// Moves the selection to the choice (each further choice sits left of the one before) and
	/// picks it with Select (Space).
	/// </summary>
	public static void Choose(int index)
	{
		FUIButtonSelectionNode selection = WorldTestHelpers.Field<FUIButtonSelectionNode>(ConversationPanel(), "mSelectionNode");
		for (int i = 0; i < index; i++)
		{
			WorldTestHelpers.HoldKey(KeyCode.A, 3);
		}
		Assert.Equal(index, selection.SelectedButtonIndex);
		Input.SimulateKeyPress(KeyCode.Space);
		EngineLoop.Step(2);
	}
}
