using System.IO;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ConsoleStartupTests
{
	[Fact]
	public void UserCommandsScriptRunsAtBootstrapComplete()
	{
		float savedTime = FConfig.AutoSaveGameMinTime;
		string savedDemo = FConfig.DemoName;
		try
		{
			File.WriteAllText(FApp.UserCommandsFilename,
				"// Startup script\n" +
				"Set AutoSaveGameMinTime 45\n" +
				"Set(DemoName, \"Script Demo\"); Get DemoName\n");

			FApp.BootstrapComplete();

			Assert.Equal(45f, FConfig.AutoSaveGameMinTime);
			Assert.Equal("Script Demo", FConfig.DemoName);
			Assert.Contains("Set(DemoName, \"Script Demo\")", ConsoleTestUtil.History(FConsoleHistoryType.CommandFromSave));
			Assert.Contains("DemoName = Script Demo", ConsoleTestUtil.History(FConsoleHistoryType.Output));
		}
		finally
		{
			File.Delete(FApp.UserCommandsFilename);
			FConfig.AutoSaveGameMinTime = savedTime;
			FConfig.DemoName = savedDemo;
		}
	}

	[Fact]
	public void ConfigSourcesApplyInOrder()
	{
		float savedTime = FConfig.AutoSaveGameMinTime;
		string savedDemo = FConfig.DemoName;
		string savedEmail = FConfig.SupportEmail;
		string savedLocale = FConfig.ForceLocale;
		string serverConfig = Path.Combine(Application.streamingAssetsPath, "ServerConfig.txt");
		try
		{
			Directory.CreateDirectory(Application.streamingAssetsPath);
			File.WriteAllText(serverConfig, "SupportEmail = server@test.example\nDemoName = ServerDemo\n");
			File.WriteAllText(FApp.UserConfigFilename, "# user settings\nAutoSaveGameMinTime = 60\nDemoName = \"User Demo\"\n");
			FApp.CommandLineParameters = FCommandLineParser.Parse(new string[] { "-AutoSaveGameMinTime=75" }, false);
			FConfig.ForceLocale = null;

			FApp.ParseConfigs();

			// GameConfig asset, then ServerConfig.txt, UserConfig.txt and the -key=value arguments.
			Assert.Equal("en-US", FConfig.ForceLocale);
			Assert.Equal("server@test.example", FConfig.SupportEmail);
			Assert.Equal("User Demo", FConfig.DemoName);
			Assert.Equal(75f, FConfig.AutoSaveGameMinTime);
		}
		finally
		{
			File.Delete(serverConfig);
			File.Delete(FApp.UserConfigFilename);
			FApp.CommandLineParameters = FCommandLineParser.Parse(new string[0], false);
			FConfig.AutoSaveGameMinTime = savedTime;
			FConfig.DemoName = savedDemo;
			FConfig.SupportEmail = savedEmail;
			FConfig.ForceLocale = savedLocale;
		}
	}
}
