using System.IO;
using Xunit;
using static PlatformTestUtil;

// Cloud saves.
[Collection("Game")]
public class PlatformCloudSaveTests
{
	static bool LocalPlayerDataHas(string text)
	{
		FSaveFile file = new FSaveFile(FPlayerData.cDefaultFilename, true, true, true, true);
		return file.Load() && file.DataAsUTF8String.Contains(text);
	}

	/// <summary>
	/// A Steam user's storage is Steam Remote Storage; with the cloud refusing, the player data is
	/// saved to and reloaded from the local file. Signed out, saves go nowhere.
	/// </summary>
	[Fact]
	public void CloudRefusedSavesGoToLocalFileAndSignedOutSavesAreDiscarded()
	{
		int tipBefore = FApp.PlayerData.TipIndex;
		int tip = tipBefore + 7;
		MenusTestUtil.WaitPlayerDataSaved();
		try
		{
			FUserManager.RegisterSingleUser(new FPlatformSteamUser(1));
			Assert.False(FSaveFile.PlatformSave.IsAvailable);
			FApp.PlayerData.TipIndex = tip;
			FApp.PlayerData.RealSave();
			MenusTestUtil.WaitPlayerDataSaved();
			Assert.True(LocalPlayerDataHas("<TipIndex>" + tip + "</TipIndex>"), "player data not in the local file");

			FApp.PlayerData.TipIndex = tipBefore;
			FUserManager.RegisterSingleUser(new FPlatformSteamUser(2));
			Assert.Equal(tip, FApp.PlayerData.TipIndex);

			FUserManager.RegisterSingleUser(null);
			Assert.IsType<FPlatformSaveDiscard>(FSaveFile.PlatformSave);
			FSaveFile discarded = new FSaveFile("PlatformTest.Discarded.xml");
			discarded.Save("<Discarded/>");
			Assert.True(WaitFor(() => !discarded.SaveInProgess));
			Assert.False(File.Exists(Path.Combine(GameFixture.DataPath, "PlatformTest.Discarded.xml.bin")));
			Assert.False(new FSaveFile("PlatformTest.Discarded.xml").Load());
		}
		finally
		{
			// The fixture's state: no user, and no platform storage, so FSaveFile uses local files.
			FUserManager.RegisterSingleUser(null);
			FSaveFile.PlatformSave = null;
			FApp.PlayerData.TipIndex = tipBefore;
			FApp.PlayerData.RealSave();
			MenusTestUtil.WaitPlayerDataSaved();
			Assert.True(LocalPlayerDataHas("<TipIndex>" + tipBefore + "</TipIndex>"));
		}
	}
}
