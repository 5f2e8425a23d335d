using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;
using static MenusTestUtil;

[Collection("Game")]
public class MenusBugReportTests
{
	static FPageBugReport Open()
	{
		FPageBugReport page = FApp.HUD.PageBugReport;
		FPluginRelay.ReportBug();
		Assert.True(WaitOnTop(page));
		return page;
	}

	static void SelectAllAndType(string text)
	{
		Input.SimulateKeyDown(KeyCode.LeftControl);
		Input.SimulateKeyPress(KeyCode.A);
		EngineLoop.Step(2);
		Input.SimulateKeyUp(KeyCode.LeftControl);
		EngineLoop.Step();
		Input.SimulateString(text);
		EngineLoop.Step(3);
	}

	// The bug report (opened by the bug buttons' FPluginRelay.ReportBug) needs a name and
	// details before Submit does anything; Submit stores the name, zips a screenshot and the
	// profile export, and (BugButtonOpensForum, the default) opens the forum page instead of
	// mailing.
	[Fact]
	public void BugReportSubmitZipsTheReportAndOpensTheForum()
	{
		string oldName = FApp.PlayerData.BugReportName;
		Assert.True(FConfig.BugButtonOpensForum);
		string[] zipsBefore = Directory.GetFiles(GameFixture.DataPath, "BugReport-*.zip");
		try
		{
			FPageBugReport page = Open();
			FUIButton submit = Field<FUIButton>(page, "mSubmitButton");
			FTextEntry name = Field<FTextEntry>(page, "mNameTextEntry");
			Assert.True(Futile.IsFocusNode(name));
			SelectAllAndType("Tester");
			Assert.Equal("Tester", name.Text);

			using (LogCapture log = new LogCapture())
			{
				Click(submit);
				Assert.True(page.OnStage);
				Assert.False(log.Has("Application.OpenURL"));

				Press(KeyCode.Tab);
				Assert.True(Futile.IsFocusNode(Field<FTextEntry>(page, "mDetailsTextEntry")));
				Input.SimulateString("The door does not open");
				EngineLoop.Step(3);
				Click(submit);
				Assert.True(WaitGone(page));
				Assert.True(EngineLoop.RunUntil(() => log.Has("Application.OpenURL: http://example.com"), 300));
				Assert.False(log.Has("[Exception]"), string.Join("\n", log.Lines));
			}
			Assert.Equal("Tester", FApp.PlayerData.BugReportName);
			AssertMainMenuOnTop();

			string zip = Directory.GetFiles(GameFixture.DataPath, "BugReport-*.zip").Except(zipsBefore).Single();
			using (ZipArchive archive = ZipFile.OpenRead(zip))
			{
				string[] entries = archive.Entries.Select(e => e.Name).ToArray();
				Assert.Contains(entries, e => e.StartsWith("Screenshot ") && e.EndsWith(".jpg"));
				ZipArchiveEntry export = archive.Entries.Single(e => e.Name.StartsWith("PlayerData_export"));
				using (StreamReader reader = new StreamReader(export.Open()))
				{
					Assert.Contains("<BugReportName>Tester</BugReportName>", reader.ReadToEnd());
				}
			}
		}
		finally
		{
			FApp.PlayerData.BugReportName = oldName;
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
			BackToMainMenu();
		}
	}

	// Typing in the bug report's name field (FTextEntry): keys type and Backspace erases,
	// the field keeps at most its 32 characters, typing over all of it works wherever the cursor
	// sat, Return stores the name in the profile, and Escape puts the stored name back and closes
	// the page.
	[Fact]
	public void TextEntryTypingInTheNameField()
	{
		string oldName = FApp.PlayerData.BugReportName;
		try
		{
			FPageBugReport page = Open();
			FTextEntry name = Field<FTextEntry>(page, "mNameTextEntry");
			Futile.SetFocusNode(name);

			SelectAllAndType("Ann");
			Press(KeyCode.Backspace);
			Input.SimulateString("a Lee");
			EngineLoop.Step(3);
			Assert.Equal("Ana Lee", name.Text);

			Input.SimulateString(new string('x', 40));
			EngineLoop.Step(3);
			Assert.Equal(FPlayerData.cBugReportNameMaxLength, name.Text.Length);
			Assert.StartsWith("Ana Leexx", name.Text);

			Press(KeyCode.LeftArrow);
			SelectAllAndType("Bo");
			Press(KeyCode.Backspace);
			Assert.Equal("B", name.Text);

			SelectAllAndType("Ana");
			Press(KeyCode.Return);
			Assert.Equal("Ana", FApp.PlayerData.BugReportName);
			Assert.True(page.OnStage);

			SelectAllAndType("Bob");
			Press(KeyCode.Escape);
			Assert.True(WaitGone(page));
			Assert.Equal("Ana", name.Text);
			Assert.Equal("Ana", FApp.PlayerData.BugReportName);
			AssertMainMenuOnTop();
		}
		finally
		{
			FApp.PlayerData.BugReportName = oldName;
			FApp.PlayerData.Save();
			WaitPlayerDataSaved();
			BackToMainMenu();
		}
	}
}
