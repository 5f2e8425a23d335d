using System.IO;
using UnityEngine;
using Xunit;
using static MenusTestUtil;

[Collection("Game")]
public class MenusProfileTests
{
	// With no platform (Steam refused, FApp.Platform null) nobody signs in: the main menu
	// offers neither Sign In nor Switch Profile, and the profile is kept by FPlatformSaveNone's
	// fallback, signed files in the persistent data folder, which the profile reload
	// (PreLoad + Load, as FUserManager.RegisterSingleUser does) reads back.
	[Fact]
	public void WithoutPlatformTheProfileLivesInLocalFiles()
	{
		FPageMainMenu menu = FApp.HUD.PageMainMenu;
		Assert.Null(FApp.Platform);
		Assert.Null(FUserManager.SingleUser);
		Assert.False(Field<FUIButtonSelection>(menu, "mSignInButton").OnStage);
		Assert.False(Field<FUIButtonSelection>(menu, "mSwitchProfileButton").OnStage);
		Assert.True(Field<FUIButtonSelection>(menu, "mOptionsButton").OnStage);
		Assert.IsType<FPlatformSaveNone>(FSaveFile.PlatformSave);

		string oldName = FApp.PlayerData.BugReportName;
		try
		{
			FApp.PlayerData.BugReportName = "Local Profile";
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
			Assert.NotEmpty(Directory.GetFiles(GameFixture.DataPath, "PlayerData_Online.xml*.bin"));
			Assert.NotEmpty(Directory.GetFiles(GameFixture.DataPath, "PlayerData_Online.xml*.sig"));

			FApp.PlayerData.BugReportName = "not saved";
			FApp.PlayerData.PreLoad();
			FApp.PlayerData.Load();
			Assert.Equal("Local Profile", FApp.PlayerData.BugReportName);
		}
		finally
		{
			FApp.PlayerData.BugReportName = oldName;
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
		}
	}

	// A volume changed on the options page is stored in PlayerData_Online.xml when the page
	// closes and read back by the boot's load; a key rebinding is stored in PlayerOptions.xml and
	// read back by FUserOptions.Init, and the keymapper prefers it to the default until cleared.
	[Fact]
	public void OptionsAndKeymapAreStoredAndReadBack()
	{
		float oldMaster = FApp.PlayerData.MasterVolume;
		try
		{
			Click(Field<FUIButtonSelection>(FApp.HUD.PageMainMenu, "mOptionsButton"));
			FPagePregameOptions options = FApp.HUD.PagePregameOptions;
			Assert.True(WaitOnTop(options));
			FUISliderBar master = Field<FUISliderBarSelection>(options, "mMasterVolumeSlider");
			Drag(Field<FUIButton>(master, "mSliderButton"), new Vector2(-1000, 0));
			Assert.Equal(0f, FApp.PlayerData.MasterVolume);
			Assert.Equal(0f, FApp.SoundManager.MasterVolume);

			Press(KeyCode.Escape);
			Assert.True(WaitGone(options));
			Assert.Equal(0f, ReadStoredPlayerData().MasterVolume);
			AssertMainMenuOnTop();
		}
		finally
		{
			FApp.PlayerData.MasterVolume = oldMaster;
			FApp.SoundManager.MasterVolume = oldMaster;
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
			BackToMainMenu();
		}

		FSaveFile optionsFile = Field<FSaveFile>(typeof(FUserOptions), "sSaveFile");
		try
		{
			Assert.Equal(KeyCode.M, FApp.Keymapper.GetKey("ShowMap"));
			FUserOptions.ChangeUserKeymapping(new System.Collections.Generic.Dictionary<string, KeyCode> { { "ShowMap", KeyCode.F2 } });
			Assert.True(WaitReal(() => !optionsFile.SaveInProgess));
			FUserOptions.UserKeymapping.Clear();
			FUserOptions.Init();
			Assert.Equal(KeyCode.F2, FUserOptions.UserKeymapping["ShowMap"]);
			Assert.Equal(KeyCode.F2, FApp.Keymapper.GetKey("ShowMap"));
			Assert.False(FApp.Keymapper.IsKeyMapped(KeyCode.M));
		}
		finally
		{
			FUserOptions.ClearUserKeymapping();
			Assert.True(WaitReal(() => !Field<FSaveFile>(typeof(FUserOptions), "sSaveFile").SaveInProgess));
		}
		FUserOptions.Init();
		Assert.Empty(FUserOptions.UserKeymapping);
		Assert.Equal(KeyCode.M, FApp.Keymapper.GetKey("ShowMap"));
	}
}
