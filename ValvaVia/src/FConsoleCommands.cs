/// <summary>
/// Console commands that load a map, return to the main menu or clear the console history.
/// </summary>
public static class FConsoleCommands
{
	[ConsoleCommand("Loads the specifed map (with Normal difficulty).")]
	public static void Load(string mapName, bool ngp = false, bool useInMemorySave = true)
	{
		if (!FCoreUtil.Valid(mapName))
		{
			FConsoleCore.Error("Empty map name.");
			return;
		}
		if (!FSim.DoesSimMapExist(mapName))
		{
			FConsoleCore.Error("Invalid map name.");
			return;
		}

		// Uses the in-memory game when one exists and is allowed. Otherwise it loads the default
		// save file, passing ngp, and creates a new game if loading fails.
		if (FFateSaveGameManager.HaveCurrentGame && useInMemorySave)
		{
			FFateSaveGameManager.UpdateCurrentGame();
		}
		else
		{
			FFateSaveGameManager.SetCurrentFilename(FFateSaveGameManager.DefaultFilename);
			if (!FFateSaveGameManager.LoadCurrentGame(-1, ngp))
			{
				FFateSaveGameManager.CreateGame();
			}
		}

		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.Reset();
		}

		FPlayerStartParams tPlayerStartParams = new FPlayerStartParams();
		tPlayerStartParams.Origin = LevelStartOrigin.Console;
		
		FApp.StartLocalGame(mapName, tPlayerStartParams);
	}

	[ConsoleCommand("Goes to main menu.")]
	public static void MainMenu()
	{
		FApp.DestroyVisWorld();
		FApp.HUD.RemoveAllUIPages();
		FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
	}

	[ConsoleCommand("Clear the text from the console")]
	public static void Clear()
	{
		FConsoleCore.History.Clear();
		// Marks the visible console dirty so it redraws the emptied history.
		if (FApp.HUD?.PageDebug?.Console != null)
		{
			FApp.HUD.PageDebug.Console.HistoryDirty = true;
		}
	}
}
