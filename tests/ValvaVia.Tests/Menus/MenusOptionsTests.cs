using System;
using UnityEngine;
using Xunit;
using static MenusTestUtil;

[Collection("Game")]
public class MenusOptionsTests
{
	// Resetting options (FApp.DoResetOptions, what the options reset handlers call) puts the
	// volumes and options back to their defaults, live in the sound manager and on the options
	// sliders, and keeps the e-mail address and the player id; resetting progress clears the
	// chapter progress and keeps the options.
	[Fact]
	public void ResetOptionsAndResetProgress()
	{
		FPlayerData data = FApp.PlayerData;
		Guid guid = data.PlayerGuid;
		string oldEmail = data.EmailAddress;
		int oldChapter = data.LastChapterStarted;
		using (LogCapture log = new LogCapture())
		{
			try
			{
				data.MasterVolume = FApp.SoundManager.MasterVolume = 0.2f;
				data.MusicVolume = FApp.SoundManager.MusicVolume = 0.1f;
				data.BugReportName = "Someone";
				data.EmailAddress = "player@example.org";
				data.LastChapterStarted = 3;

				FApp.DoResetOptions(true, false, false);
				Assert.Equal(FPlayerData.DefaultMasterVolume, data.MasterVolume);
				Assert.Equal(FPlayerData.DefaultMusicVolume, data.MusicVolume);
				Assert.Equal(FPlayerData.DefaultMusicVolume, FApp.SoundManager.MusicVolume);
				Assert.Equal(FPlayerData.DefaultMasterVolume, Field<FUISliderBarSelection>(FApp.HUD.PagePregameOptions, "mMasterVolumeSlider").GetSliderValue());
				Assert.NotEqual("Someone", data.BugReportName);
				Assert.Equal("player@example.org", data.EmailAddress);
				Assert.Equal(guid, data.PlayerGuid);
				Assert.Equal(FPlayerData.DefaultMasterVolume, ReadStoredPlayerData().MasterVolume);

				data.MusicVolume = FApp.SoundManager.MusicVolume = 0.1f;
				data.LastChapterStarted = 3;
				FApp.DoResetOptions(false, true, false);
				Assert.Equal(-1, data.LastChapterStarted);
				Assert.Equal(0.1f, data.MusicVolume);
				Assert.Equal("player@example.org", data.EmailAddress);
				Assert.False(log.Has("[Exception]"), string.Join("\n", log.Lines));
				AssertMainMenuOnTop();
			}
			finally
			{
				data.EmailAddress = oldEmail;
				data.LastChapterStarted = oldChapter;
				data.MusicVolume = FApp.SoundManager.MusicVolume = FPlayerData.DefaultMusicVolume;
				data.Save();
				WaitPlayerDataSaved();
				BackToMainMenu();
			}
		}
	}

	// The pregame options hub, opened from the main menu: its effects and music sliders set
	// the sound manager and the profile, and its Graphics, Controller Layout, About and Credits
	// buttons open their pages (each closed again with Escape).
	[Fact]
	public void PregameOptionsHubSlidersAndButtons()
	{
		float oldFx = FApp.PlayerData.EffectVolume, oldMusic = FApp.PlayerData.MusicVolume;
		FPagePregameOptions hub = FApp.HUD.PagePregameOptions;
		try
		{
			Click(Field<FUIButtonSelection>(FApp.HUD.PageMainMenu, "mOptionsButton"));
			Assert.True(WaitOnTop(hub));

			Drag(Field<FUIButton>(Field<FUISliderBarSelection>(hub, "mFXVolumeSlider"), "mSliderButton"), new Vector2(-1000, 0));
			Drag(Field<FUIButton>(Field<FUISliderBarSelection>(hub, "mMusicVolumeSlider"), "mSliderButton"), new Vector2(1000, 0));
			Assert.Equal(0f, FApp.SoundManager.EffectVolume);
			Assert.Equal(0f, FApp.PlayerData.EffectVolume);
			Assert.Equal(1f, FApp.SoundManager.MusicVolume);
			Assert.Equal(1f, FApp.PlayerData.MusicVolume);

			var buttons = new (string field, FUIPage page)[]
			{
				("mOptionsGraphicsButton", FApp.HUD.PageOptionsGraphics),
				("mControllerLayoutButton", FApp.HUD.PageControllerLayout),
				("mAboutButton", FApp.HUD.PageAbout),
				("mCreditsButton", FApp.HUD.PageCredits),
			};
			foreach (var (field, page) in buttons)
			{
				Click(Field<FUIButtonSelection>(hub, field));
				Assert.True(WaitOnTop(page), field + " did not open " + page.Name);
				Press(KeyCode.Escape);
				Assert.True(WaitGone(page), page.Name + " did not close");
				Assert.True(WaitOnTop(hub));
			}

			Press(KeyCode.Escape);
			Assert.True(WaitGone(hub));
			AssertMainMenuOnTop();
		}
		finally
		{
			FApp.PlayerData.EffectVolume = FApp.SoundManager.EffectVolume = oldFx;
			FApp.PlayerData.MusicVolume = FApp.SoundManager.MusicVolume = oldMusic;
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
			BackToMainMenu();
		}
	}

	// The in-game options page, reached in a world from Pause → Options: its music slider
	// sets the sound manager and the profile, its Graphics button opens the graphics page, and
	// closing it saves the profile and goes back to the pause page.
	[Fact]
	public void InGameOptionsFromPause()
	{
		float oldMusic = FApp.PlayerData.MusicVolume;
		FPageOptions options = FApp.HUD.PageOptions;
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		try
		{
			WorldTestHelpers.OpenPause();
			Click(Field<FUIButtonSelection>(FApp.HUD.PagePause, "mOptionsButton"));
			Assert.True(WaitOnTop(options));

			Drag(Field<FUIButton>(Field<FUISliderBarSelection>(options, "mMusicVolumeSlider"), "mSliderButton"), new Vector2(-1000, 0));
			Assert.Equal(0f, FApp.SoundManager.MusicVolume);
			Assert.Equal(0f, FApp.PlayerData.MusicVolume);

			Click(Field<FUIButtonSelection>(options, "mOptionsGraphicsButton"));
			Assert.True(WaitOnTop(FApp.HUD.PageOptionsGraphics));
			Press(KeyCode.Escape);
			Assert.True(WaitGone(FApp.HUD.PageOptionsGraphics));

			Click(Field<FUIButton>(options, "mCloseButton"));
			Assert.True(WaitGone(options));
			Assert.Equal(0f, ReadStoredPlayerData().MusicVolume);
			Assert.True(WaitOnTop(FApp.HUD.PagePause));
			Assert.True(FApp.World.Paused);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
			FApp.PlayerData.MusicVolume = FApp.SoundManager.MusicVolume = oldMusic;
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
			BackToMainMenu();
		}
		AssertMainMenuOnTop();
	}
}
