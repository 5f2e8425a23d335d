using System.Linq;
using UnityEngine;
using Xunit;
using static MenusTestUtil;

[Collection("Game")]
public class MenusGraphicsTests
{
	static FPageOptionsGraphics OpenGraphics()
	{
		Click(Field<FUIButtonSelection>(FApp.HUD.PageMainMenu, "mOptionsButton"));
		Assert.True(WaitOnTop(FApp.HUD.PagePregameOptions));
		Click(Field<FUIButtonSelection>(FApp.HUD.PagePregameOptions, "mOptionsGraphicsButton"));
		Assert.True(WaitOnTop(FApp.HUD.PageOptionsGraphics));
		return FApp.HUD.PageOptionsGraphics;
	}

	static FPageOkDialog KeepDialog()
	{
		FPageOkDialog dialog = FApp.HUD.TopPage as FPageOkDialog;
		Assert.NotNull(dialog);
		Assert.Equal(FLoc.GetString("Resolution.Title"), Field<FLabel>(dialog, "mTitleLabel").Text);
		Assert.True(WaitOnTop(dialog));
		return dialog;
	}

	// The full-screen toggle applies at once and asks to keep the mode; left alone, the
	// dialog counts down and after 15 s reverts the mode in the screen and the profile. Reverted,
	// then toggled again and kept, the mode stays past the first countdown, and OK stores it and
	// closes the page.
	[Fact]
	public void FullScreenToggleKeepOrRevert()
	{
		try
		{
			FPageOptionsGraphics graphics = OpenGraphics();
			FUIToggleButton fullScreen = Field<FUIToggleButtonSelection>(graphics, "mFullScreenButton");
			Assert.True(Screen.fullScreen);
			Assert.True(fullScreen.Checked);

			Click(fullScreen);
			Assert.False(Screen.fullScreen);
			FPageOkDialog dialog = KeepDialog();
			Assert.Equal(FLoc.Format("Resolution.BodyText", 15), Field<FLabel>(dialog, "mBodyLabel").Text);
			EngineLoop.Step(60 * 5);
			Assert.Equal(FLoc.Format("Resolution.BodyText", 10), Field<FLabel>(dialog, "mBodyLabel").Text);
			Assert.True(FApp.HUD.PageOpen(dialog));
			Assert.True(WaitGone(dialog, 60 * 12));
			Assert.True(Screen.fullScreen);
			Assert.True(FApp.PlayerData.FullScreen);
			EngineLoop.Step();
			Assert.True(fullScreen.Checked);

			Click(fullScreen);
			dialog = KeepDialog();
			Click(Field<FUIButton>(dialog, "mButton1"));
			Assert.True(WaitGone(dialog));
			Assert.True(Screen.fullScreen);
			Click(fullScreen);
			dialog = KeepDialog();
			Click(Field<FUIButton>(dialog, "mButton0"));
			Assert.True(WaitGone(dialog));
			EngineLoop.Step(60 * 16);
			Assert.False(Screen.fullScreen);
			Assert.False(FApp.PlayerData.FullScreen);

			Click(Field<FUIButtonSelection>(graphics, "mOkButton"));
			Assert.True(WaitGone(graphics));
			Assert.False(ReadStoredPlayerData().FullScreen);
			Press(KeyCode.Escape);
			AssertMainMenuOnTop();
		}
		finally
		{
			BackToMainMenu();
			Screen.SetResolution(1920, 1080, true);
			FApp.PlayerData.SetResolution(1920, 1080, 60, true);
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
		}
	}

	// Change Resolution lists the display's modes, the last one first; picking one sets it
	// in the profile and on the screen, and once kept the graphics page shows it.
	[Fact]
	public void ResolutionPickerSetsAndKeepsResolution()
	{
		try
		{
			FPageOptionsGraphics graphics = OpenGraphics();
			Click(Field<FUIButtonSelection>(graphics, "mChangeResolutionButton"));
			FPageResolutionPicker picker = FApp.HUD.PageResolutionPicker;
			Assert.True(WaitOnTop(picker));
			FUIScrollListItem[] items = Field<FUIScrollListGrid>(picker, "mItemList").ListItems.ToArray();
			Assert.Equal(Screen.resolutions.Reverse(), items.Select(i => Field<Resolution>(i, "mResolution")));

			FUIScrollListItem item720 = items.Single(i => Field<Resolution>(i, "mResolution").height == 720);
			Click(Field<FUIButtonSelection>(item720, "mButton"));
			Assert.Equal(1280, FApp.PlayerData.ResolutionWidth);
			Assert.Equal(720, FApp.PlayerData.ResolutionHeight);
			Assert.Equal(1280, Screen.width);
			FPageOkDialog dialog = KeepDialog();
			Click(Field<FUIButton>(dialog, "mButton0"));
			Assert.True(WaitGone(dialog));
			Assert.True(WaitGone(picker));
			EngineLoop.Step(60 * 16);
			Assert.Equal(720, Screen.height);
			Assert.Equal(FLoc.Format("GraphicsOptions.Resolution", 1280, 720, 60), Field<FUIButtonSelection>(graphics, "mChangeResolutionButton").Label.Text);
			Press(KeyCode.Escape);
			Assert.True(WaitGone(graphics));
			Press(KeyCode.Escape);
			AssertMainMenuOnTop();
		}
		finally
		{
			BackToMainMenu();
			Screen.SetResolution(1920, 1080, true);
			FApp.PlayerData.SetResolution(1920, 1080, 60, true);
			EngineLoop.Step(5);
		}
	}
}
