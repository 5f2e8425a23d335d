using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ConsoleDebugConsoleTests
{
	[Fact]
	public void BackquoteOpensConsoleAndTypedCommandRuns()
	{
		FPageDebug debug = FApp.HUD.PageDebug;
		Assert.NotNull(debug);
		FPanelConsole console = debug.Console;
		Assert.False(console.OnStage);
		float saved = FConfig.AutoSaveGameMinTime;
		try
		{
			ConsoleTestUtil.PressBackquote();
			Assert.True(console.OnStage, "The backquote key did not open the console");

			ConsoleTestUtil.TypeLine("Set AutoSaveGameMinTime 90");
			Assert.Equal(90f, FConfig.AutoSaveGameMinTime);
			Assert.Contains("AutoSaveGameMinTime = 90", ConsoleTestUtil.ConsoleLines(console));
			Assert.Equal("Set AutoSaveGameMinTime 90", FApp.PlayerData.ConsoleCommands[FApp.PlayerData.ConsoleCommands.Count - 1]);

			// The up arrow brings the last command back from the kept history.
			FTextEntry entry = WorldTestHelpers.Field<FTextEntry>(console, "mCommandLineEntry");
			Assert.Equal("", entry.Text);
			Input.SimulateKeyPress(KeyCode.UpArrow);
			EngineLoop.Step(3);
			Assert.Equal("Set AutoSaveGameMinTime 90", entry.Text);

			ConsoleTestUtil.PressBackquote();
			Assert.False(console.OnStage, "The backquote key did not close the console");
		}
		finally
		{
			FConfig.AutoSaveGameMinTime = saved;
			if (console.OnStage)
			{
				debug.ToggleConsole();
			}
			ConsoleTestUtil.WaitForPlayerDataSaved();
		}
	}

	[Fact]
	public void MistypedCommandIsReported()
	{
		FPanelConsole console = FApp.HUD.PageDebug.Console;
		float saved = FConfig.AutoSaveGameMinTime;
		try
		{
			ConsoleTestUtil.PressBackquote();
			ConsoleTestUtil.TypeLine("Stet AutoSaveGameMinTime 91");

			Assert.Contains("Unknown command 'Stet'", ConsoleTestUtil.ConsoleLines(console));
			Assert.Equal("Unknown command 'Stet'", ConsoleTestUtil.History(FConsoleHistoryType.Error)[ConsoleTestUtil.History(FConsoleHistoryType.Error).Count - 1]);
			Assert.Equal(saved, FConfig.AutoSaveGameMinTime);
		}
		finally
		{
			if (console.OnStage)
			{
				ConsoleTestUtil.PressBackquote();
			}
			ConsoleTestUtil.WaitForPlayerDataSaved();
		}
		Assert.False(console.OnStage);
	}

	[Fact]
	public void MainMenuAndClearCommandsFromConsole()
	{
		FHUD hud = FApp.HUD;
		FPanelConsole console = hud.PageDebug.Console;
		try
		{
			WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButtonSelection>(hud.PageMainMenu, "mOptionsButton"));
			Assert.True(EngineLoop.RunUntil(() => hud.PagePregameOptions.OnStage, 120));

			ConsoleTestUtil.PressBackquote();
			ConsoleTestUtil.TypeLine("MainMenu");
			Assert.False(hud.PagePregameOptions.OnStage);
			Assert.Same(hud.PageMainMenu, hud.PageStack[0]);

			ConsoleTestUtil.TypeLine("Clear");
			Assert.Empty(ConsoleTestUtil.ConsoleLines(console));
			Assert.Empty(FConsoleCore.History);
		}
		finally
		{
			if (console.OnStage)
			{
				ConsoleTestUtil.PressBackquote();
			}
			ConsoleTestUtil.WaitForPlayerDataSaved();
		}
		// The main menu's save-slot check runs behind a wait dialog when the page is pushed.
		Assert.True(EngineLoop.RunUntil(() => hud.TopPage == hud.PageMainMenu && hud.PageStack.Count == 1, 300));
	}

	// The console's parser: brackets or spaces around the arguments, quoted text with escapes, ';'
	// between statements, a comment at the line end, a '\' joining the next line, and a stray quote.
	[Fact]
	public void CommandLineSplitsIntoStatements()
	{
		string saved = FConfig.DemoName;
		try
		{
			Assert.True(FConsoleCore.Execute("Set(DemoName, \"Say \\\"hi\\\"\"); Get DemoName // Set DemoName x\nSet DemoName \\\n Joined", true));
			List<string> output = ConsoleTestUtil.History(FConsoleHistoryType.Output);
			Assert.Equal(new[] { "DemoName = Say \"hi\"", "DemoName = Say \"hi\"", "DemoName = Joined" }, output.GetRange(output.Count - 3, 3));
			List<string> commands = ConsoleTestUtil.History(FConsoleHistoryType.Command);
			Assert.Equal("Get DemoName", commands[commands.Count - 2]);

			Assert.False(FConsoleCore.Execute("Get \"DemoName", true));
			Assert.Contains("Unexpected character '\"'", ConsoleTestUtil.History(FConsoleHistoryType.Error));
		}
		finally
		{
			FConfig.DemoName = saved;
		}
	}

	// The console keeps its last cDefaultHistorySize entries: a full history drops the oldest.
	[Fact]
	public void FullHistoryDropsTheOldest()
	{
		for (int i = 0; i <= FConsole.cDefaultHistorySize; i++)
		{
			FConsoleCore.Output("Line " + i);
		}
		Assert.Equal(FConsole.cDefaultHistorySize, FConsoleCore.History.Size);
		Assert.Equal("Line 1", FConsoleCore.History.Peek(FConsole.cDefaultHistorySize).Text);
		Assert.Equal("Line " + FConsole.cDefaultHistorySize, FConsoleCore.History.Peek(1).Text);
	}

	[Fact]
	public void ConfigCommandFaultsAreReported()
	{
		float saved = FConfig.AutoSaveGameMinTime;

		FConsoleCore.Execute("Set AutoSaveGameMinTime abc", true);
		Assert.Equal(saved, FConfig.AutoSaveGameMinTime);
		Assert.Contains("Cannot set config 'AutoSaveGameMinTime' to 'abc'.", ConsoleTestUtil.History(FConsoleHistoryType.Error));

		Assert.False(FConsoleCore.Execute("Set(AutoSaveGameMinTime)", true));
		Assert.Contains("Set: missing argument 'value'", ConsoleTestUtil.History(FConsoleHistoryType.Error));

		Assert.False(FConsoleCore.Execute("Get AutoSaveGameMinTime 1", true));
		Assert.Contains("Get takes at most 1 argument(s)", ConsoleTestUtil.History(FConsoleHistoryType.Error));
		Assert.Equal(saved, FConfig.AutoSaveGameMinTime);
	}
}
