// The start. It does what the engine's player does for the boot scene and no more: it creates the
// scene's objects (the bootstrap, and the named objects that the code looks up), then runs frames
// until Application.Quit() is asked for.
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public static class Program
{
	public static int Main(string[] args)
	{
		CreateSceneObjects();
		CreateBootstrap();

		EngineLoop.Run();
		return 0;
	}

	/// <summary>
	/// The boot scene's named objects that the code looks up.
	/// </summary>
	public static void CreateSceneObjects()
	{
		// FCinematicManager finds its director by this name.
		new GameObject("TimelineManager").AddComponent<PlayableDirector>();

		// The pregame scene with its one area, which the main menu activates.
		GameObject pregameScene = new GameObject("PregameScene");
		GameObject backgroundScene = new GameObject("BackgroundScene");
		backgroundScene.transform.SetParent(pregameScene.transform);
		FPregameSceneManager pregameSceneManager = pregameScene.AddComponent<FPregameSceneManager>();
		pregameSceneManager.Scene = pregameScene;
		pregameSceneManager.AreaRoots.Add(backgroundScene);
	}

	/// <summary>
	/// The boot scene's bootstrap object: FBootstrap and its loading screen, a canvas (hidden until
	/// FBootstrap shows it) with a blank background, the percentage, download percentage, tip and
	/// version texts, the error panel with its text and Retry button, and the Bug button, handed to
	/// FBootstrap in its fields as the scene does. The canvas goes with the bootstrap when the boot
	/// is done.
	/// </summary>
	public static FBootstrap CreateBootstrap()
	{
		// The scene's objects are all in place before their scripts wake.
		GameObject go = new GameObject("Bootstrap");
		go.SetActive(false);
		FBootstrap bootstrap = go.AddComponent<FBootstrap>();

		bootstrap.LoadingCanvas = new GameObject("LoadingCanvas").AddComponent<Canvas>();
		Transform canvas = bootstrap.LoadingCanvas.transform;
		canvas.SetParent(go.transform, false);
		canvas.gameObject.SetActive(false);
		bootstrap.BackgroundDisplay = CreateUI<RawImage>("Background", canvas);
		bootstrap.PercentInitializedText = CreateUI<Text>("PercentInitializedText", canvas);
		bootstrap.DownloadingPercentText = CreateUI<Text>("DownloadingPercentText", canvas);
		bootstrap.GameTipText = CreateUI<Text>("GameTipText", canvas);
		bootstrap.GameTipText2 = CreateUI<Text>("GameTipText2", canvas);
		bootstrap.VersionText = CreateUI<Text>("VersionText", canvas);
		bootstrap.ErrorPanel = CreateUI<Image>("ErrorPanel", canvas).gameObject;
		bootstrap.ErrorText = CreateUI<Text>("ErrorText", bootstrap.ErrorPanel.transform);
		bootstrap.ErrorButton = CreateButton("ErrorButton", bootstrap.ErrorPanel.transform);
		bootstrap.BugButton = CreateButton("BugButton", canvas);

		go.SetActive(true);
		return bootstrap;
	}

	static T CreateUI<T>(string name, Transform parent) where T : Component
	{
		T ui = new GameObject(name).AddComponent<T>();
		ui.transform.SetParent(parent, false);
		return ui;
	}

	// A button as the engine makes one: an image with a text label under it.
	static Button CreateButton(string name, Transform parent)
	{
		Button button = CreateUI<Image>(name, parent).gameObject.AddComponent<Button>();
		CreateUI<Text>("Text", button.transform);
		return button;
	}
}
