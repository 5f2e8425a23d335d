using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Shared helpers for tests that play in a world: start a new game from the main menu through the
/// game's own pages (StartNewGame), and quit back to the main menu through the pause page
/// (QuitToMainMenu, or EnsureMainMenu in a finally block). The new game's world is "Start"
/// (Data/Worlds.xml, map Data/Maps/Start.xml): 7 x 5 tiles, floor inside a border of impassable
/// tiles; the player's unit (Hopper) starts on tile (3, 2), the buddy (Joyce) beside it.
/// </summary>
public static class WorldTestHelpers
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
	/// Holds a key down for the given number of frames, then lets it go.
	/// </summary>
	public static void HoldKey(KeyCode key, int frames)
	{
		Input.SimulateKeyDown(key);
		EngineLoop.Step(frames);
		Input.SimulateKeyUp(key);
		EngineLoop.Step(5);
	}

	/// <summary>
	/// Clicks Yes (button 0) or No (button 1) of the yes/no dialog on top of the HUD.
	/// </summary>
	public static void AnswerTopDialog(bool yes)
	{
		FPageOkDialog dialog = FApp.HUD.TopPage as FPageOkDialog;
		Assert.NotNull(dialog);
		EngineLoop.Step(30);
		Click(Field<FUIButton>(dialog, yes ? "mButton0" : "mButton1"));
		Assert.True(EngineLoop.RunUntil(() => !dialog.OnStage, 120), "the dialog did not close");
	}

	/// <summary>
	/// Waits, running no frame, until no save written on its own thread is in progress
	/// (FFateSaveGameManager.mSaveFiles, as FApp waits on them).
	/// </summary>
	public static void WaitForSaveThreads()
	{
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		while (FFateSaveGameManager.mSaveFiles.Values.Any(f => f.SaveInProgess))
		{
			Assert.True(watch.Elapsed.TotalSeconds < 20, "the save threads did not end");
			System.Threading.Thread.Sleep(1);
		}
	}

	/// <summary>
	/// Writes obj into a savegame in memory and reads it back. The shared objects stand for the
	/// rest of the saved world: the writer meets them before obj and the reader is given them under
	/// the same ids, so obj's references to them come back as these same objects.
	/// </summary>
	public static T SaveAndLoad<T>(T obj, params object[] shared) where T : class, ISaveRef, new()
	{
		byte[] bytes;
		using (FBinWriter binWriter = new FBinWriter())
		{
			using (FSavegameWriter writer = new FSavegameWriter(binWriter, false, "save", FSavegameCompressionMode.None))
			{
				bool isNew;
				foreach (object o in shared)
				{
					writer.GetSaveRef(o, out isNew);
				}
				writer.WriteRef(obj);
			}
			bytes = binWriter.GetBytes();
		}
		using (FSavegameReader reader = new FSavegameReader(new FBinReader(bytes), true, "save", 0))
		{
			for (int i = 0; i < shared.Length; i++)
			{
				reader.AddLoadRef(i, shared[i]);
			}
			return reader.ReadRef<T>();
		}
	}

	/// <summary>
	/// The unit that player A (the solo player) controls, or null.
	/// </summary>
	public static FUnit PlayerUnit()
	{
		FPlayer player = FApp.World != null ? FApp.World.GetPlayer(FApp.World.SoloPlayerID) : null;
		return player != null ? player.ControlUnit : null;
	}

	/// <summary>
	/// The world is loaded, the player's unit is placed and controlled, and the world page is on stage.
	/// </summary>
	public static bool InPlayableWorld()
	{
		return FApp.World != null && FApp.World.InitComplete && FApp.World.IsLoaded
			&& PlayerUnit() != null && FApp.PageWorld != null && FApp.PageWorld.OnStage
			&& !FApp.HUD.PageLoad.OnStage;
	}

	/// <summary>
	/// Main menu → "Reset and Play" (confirms the overwrite if a save exists) → difficulty button →
	/// waits until the world is playable.
	/// </summary>
	public static void StartNewGame(FWorld.GameDifficultyLevel difficulty)
	{
		FPageMainMenu menu = FApp.HUD.PageMainMenu;
		Assert.True(menu.OnStage, "not at the main menu");
		Click(Field<FUIButton>(menu, "mResetAndPlayButton"));
		if (FApp.HUD.TopPage is FPageOkDialog)
		{
			AnswerTopDialog(true);
		}
		FPageGameModeChooser chooser = FApp.HUD.PageGameModeChooser;
		Assert.True(EngineLoop.RunUntil(() => chooser.OnStage, 120), "the game mode chooser did not open");
		EngineLoop.Step(30);
		string button = difficulty == FWorld.GameDifficultyLevel.Easy ? "mDifficultyEasyButton"
			: difficulty == FWorld.GameDifficultyLevel.Hard ? "mDifficultyHardButton" : "mDifficultyStandardButton";
		Click(Field<FUIButton>(chooser, button));
		WaitForWorld();
	}

	public static void WaitForWorld()
	{
		Assert.True(EngineLoop.RunUntil(InPlayableWorld, 1200), "the world did not become playable");
		EngineLoop.Step(10);
	}

	/// <summary>
	/// The world's menu button opens the pause page.
	/// </summary>
	public static void OpenPause()
	{
		Click(Field<FUIButton>(FApp.PageWorld, "mMenuButton"));
		Assert.True(EngineLoop.RunUntil(() => FApp.HUD.PagePause.OnStage, 120), "the pause page did not open");
		EngineLoop.Step(30);
	}

	/// <summary>
	/// Pause → Main Menu → Yes; waits until the main menu is back on top and no world is left.
	/// </summary>
	public static void QuitToMainMenu()
	{
		if (!FApp.HUD.PagePause.OnStage)
		{
			OpenPause();
		}
		// FApp.QuitGame ignores a second quit within 3 s of game time of the last one.
		float debounce = (float)typeof(FApp).GetField("mQuitGameDebounce", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		Assert.True(EngineLoop.RunUntil(() => Time.time > debounce, 600));
		// A save begun on a thread before the quit (a new game's first save, an autosave) ends first.
		WaitForSaveThreads();
		Click(Field<FUIButton>(FApp.HUD.PagePause, "mMainMenuButton"));
		Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage is FPageOkDialog, 120), "the quit dialog did not open");
		AnswerTopDialog(true);
		Assert.True(EngineLoop.RunUntil(() => FApp.World == null && FApp.HUD.PageMainMenu.OnStage && FApp.HUD.TopPage == FApp.HUD.PageMainMenu, 1200), "did not return to the main menu");
		EngineLoop.Step(30);
	}

	/// <summary>
	/// For a finally block: quits to the main menu if a world is still up, and closes pages left
	/// open above the main menu.
	/// </summary>
	public static void EnsureMainMenu()
	{
		if (FApp.World != null)
		{
			QuitToMainMenu();
		}
		for (int i = 0; i < 10 && FApp.HUD.TopPage != null && FApp.HUD.TopPage != FApp.HUD.PageMainMenu; i++)
		{
			FApp.HUD.PopPage(FApp.HUD.TopPage);
			EngineLoop.Step(30);
		}
	}
}
