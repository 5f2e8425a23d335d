using System;
using System.IO;
using UnityEngine;
using Xunit;
using static MenusTestUtil;

[Collection("Game")]
public class MenusAppTests
{
	// The main menu's Quit button asks first; Escape (the back key) answers no and the game
	// goes on, Yes quits the application.
	[Fact]
	public void QuitButtonAsksThenQuits()
	{
		FUIButton quit = Field<FUIButtonSelection>(FApp.HUD.PageMainMenu, "mQuitButton");
		try
		{
			Click(quit);
			FPageOkDialog dialog = FApp.HUD.TopPage as FPageOkDialog;
			Assert.NotNull(dialog);
			Assert.Equal(FLoc.GetString("PagePause.QuitGameTitle"), Field<FLabel>(dialog, "mTitleLabel").Text);
			Assert.True(WaitOnTop(dialog));
			Press(KeyCode.Escape);
			Assert.True(WaitGone(dialog));
			Assert.False(EngineLoop.QuitRequested);

			Click(quit);
			dialog = FApp.HUD.TopPage as FPageOkDialog;
			Assert.True(WaitOnTop(dialog));
			Click(Field<FUIButton>(dialog, "mButton0"));
			Assert.True(EngineLoop.QuitRequested);
			EngineLoop.ClearQuitRequest();
			AssertMainMenuOnTop();
		}
		finally
		{
			EngineLoop.ClearQuitRequest();
			BackToMainMenu();
		}
	}

	// The plugin relay writes the profile in its Update when it is dirty; pausing the app
	// writes it at once and notes the time, resuming clears it; focus is tracked; the config
	// editor's FAppConfigSaved message re-reads UserConfig.txt. Links sent by the native plugin
	// wait until AppInitComplete; then fate:// links are the game's own (not opened) and other
	// links open in the browser.
	[Fact]
	public void PluginRelaySavesOnUpdateAndPauseAndRoutesLinks()
	{
		int oldTip = FApp.PlayerData.TipIndex;
		try
		{
			FApp.PlayerData.TipIndex = 11;
			FApp.PlayerData.Save();
			EngineLoop.Step();
			Assert.False(FApp.PlayerData.NeedSave);
			Assert.Equal(11, ReadStoredPlayerData().TipIndex);

			FApp.PlayerData.TipIndex = 12;
			EngineLoop.SendApplicationPause(true);
			Assert.True((DateTime.UtcNow - FApp.TimeUserMultitaskedOut).TotalSeconds < 60);
			Assert.Equal(12, ReadStoredPlayerData().TipIndex);
			EngineLoop.SendApplicationPause(false);
			Assert.Equal(DateTime.MaxValue, FApp.TimeUserMultitaskedOut);

			EngineLoop.SendApplicationFocus(false);
			Assert.False(FPluginRelay.AppHasFocus);
			EngineLoop.SendApplicationFocus(true);
			Assert.True(FPluginRelay.AppHasFocus);
		}
		finally
		{
			FApp.PlayerData.TipIndex = oldTip;
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
		}

		GameObject relay = GameObject.Find("zPluginRelay");
		string oldConfig = File.Exists(FApp.UserConfigFilename) ? File.ReadAllText(FApp.UserConfigFilename) : null;
		float oldAutoSave = FConfig.AutoSaveGameMinTime;
		try
		{
			File.WriteAllText(FApp.UserConfigFilename, "AutoSaveGameMinTime = 90\n");
			relay.BroadcastMessage("FAppConfigSaved", "");
			Assert.Equal(90f, FConfig.AutoSaveGameMinTime);
		}
		finally
		{
			if (oldConfig == null) File.Delete(FApp.UserConfigFilename);
			else File.WriteAllText(FApp.UserConfigFilename, oldConfig);
			FConfig.AutoSaveGameMinTime = oldAutoSave;
		}

		try
		{
			using (LogCapture log = new LogCapture())
			{
				relay.BroadcastMessage("HandleCustomURL", "https://example.org/early");
				relay.BroadcastMessage("HandleCustomURL", "fate://open/chapter2");
				Assert.False(log.Has("Application.OpenURL"));
				relay.BroadcastMessage("AppInitComplete");
				Assert.True(log.Has("Application.OpenURL: https://example.org/early"));
				Assert.False(log.Has("fate://"));
				relay.BroadcastMessage("HandleCustomURL", "https://example.org/late");
				Assert.True(log.Has("Application.OpenURL: https://example.org/late"));
				Assert.False(log.Has("[Exception]"));
			}
		}
		finally
		{
			// As no part of the game sends AppInitComplete, the shared game had not received it.
			typeof(FPluginRelay).GetField("mReadyForURLs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(FPluginRelay.Instance, false);
		}
	}
}
