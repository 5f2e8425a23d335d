using System;
using System.IO;
using UnityEngine;

// Sets up what FApp.Init sets up for the framework (input manager, Futile with the HD resolution
// level and centred origin, the test atlas and fonts, one stage) on a fresh engine stand-in, and
// takes it down again. The test data is this project's Resources folder, copied to the output.
public abstract class FutileFixture : IDisposable
{
	protected readonly FStage mStage;
	protected readonly string mPersistentPath;

	protected FutileFixture()
	{
		mPersistentPath = Path.Combine(Path.GetTempPath(), "fwtests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("VALVAVIA_RESOURCES", null);
		Environment.SetEnvironmentVariable("VALVAVIA_PERSISTENT_DATA_PATH", mPersistentPath);
		EngineLoop.Reset();

		FConfigCore.DynamicFonts = false;
		FFont.SpriteFontsDisabled = false;
		FInputManager.RewiredPlayers.Clear();
		new GameObject("InputManager").AddComponent<FInputManager>();
		new GameObject("Futile").AddComponent<Futile>();

		FutileParams fp = new FutileParams(true, true, false, false, ScreenOrientation.LandscapeRight);
		fp.AddResolutionLevel(1080.0f, 1f, 1f, "HD");
		fp.Origin = new Vector2(0.5f, 0.5f);
		Futile.Instance.Init(fp);
		FInputManager.Instance.RegisterInputHandler(Futile.Instance);

		Futile.AtlasManager.LoadAtlas("Atlases/TestAtlas");
		Futile.AtlasManager.LoadFonts();

		mStage = new FStage("UI");
		Futile.AddStage(mStage, true);
		EngineLoop.Step();
	}

	public virtual void Dispose()
	{
		foreach (FStage stage in Futile.Stages.ToArray())
		{
			Futile.RemoveStage(stage);
		}
		EngineLoop.Reset();
		if (Directory.Exists(mPersistentPath))
		{
			Directory.Delete(mPersistentPath, true);
		}
	}
}
