// The start. It does what the engine's player does for the boot scene and no more: it creates the
// scene's objects (the bootstrap, and the named objects that the code looks up), then runs frames
// until Application.Quit() is asked for.
using UnityEngine;
using UnityEngine.Playables;

public static class Program
{
	public static int Main(string[] args)
	{
		CreateSceneObjects();
		new GameObject("Bootstrap").AddComponent<FBootstrap>();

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
}
