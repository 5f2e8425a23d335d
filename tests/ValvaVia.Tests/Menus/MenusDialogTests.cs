using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static MenusTestUtil;

[Collection("Game")]
public class MenusDialogTests
{
	// The HUD's dialogs: an OK dialog answers Return with its OK action and closes; a yes/no
	// dialog's No button answers false; a wait dialog with no cancel button ignores the keys and
	// closes when its task completes.
	[Fact]
	public void OkYesNoAndWaitDialogs()
	{
		try
		{
			int oks = 0;
			FPageOkDialog ok = FApp.HUD.OpenOkDialog("Saved", "The game was saved.", () => oks++, () => oks++);
			Assert.True(WaitOnTop(ok));
			Assert.Equal("The game was saved.", Field<FLabel>(ok, "mBodyLabel").Text);
			Press(KeyCode.Return);
			Assert.True(WaitGone(ok));
			Assert.Equal(1, oks);

			Task<bool> answer = FApp.HUD.OpenYesNoDialogAsync("Sure?", "Really?", "Yes", "No");
			FPageOkDialog yesNo = (FPageOkDialog)FApp.HUD.TopPage;
			Assert.True(WaitOnTop(yesNo));
			Click(Field<FUIButton>(yesNo, "mButton1"));
			Assert.True(WaitGone(yesNo));
			Assert.True(answer.IsCompleted);
			Assert.False(answer.Result);

			TaskCompletionSource<bool> work = new TaskCompletionSource<bool>();
			Task waiting = FApp.HUD.OpenWaitDialogForAsync("Wait", "Working...", work.Task);
			FPageOkDialog wait = (FPageOkDialog)FApp.HUD.TopPage;
			Assert.True(WaitOnTop(wait));
			Press(KeyCode.Escape);
			Press(KeyCode.Return);
			EngineLoop.Step(30);
			Assert.True(wait.OnStage);
			Assert.False(Field<FUIButton>(wait, "mButton0").Visible);
			work.SetResult(true);
			Assert.True(WaitGone(wait));
			Assert.True(waiting.IsCompleted);
			AssertMainMenuOnTop();
		}
		finally
		{
			FApp.HUD.CloseOkDialogs();
			BackToMainMenu();
		}
	}

	static IEnumerator Loading(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			yield return null;
		}
	}

	// The load screen shows its title, body and a loading tip and goes once the work it
	// waits for is done; the generic error page shows its message and goes after its 2 s; a toast
	// fades in on the UI stage and removes itself after about 3 s.
	[Fact]
	public void LoadScreenErrorAndToast()
	{
		try
		{
			FPageLoad load = FApp.HUD.PageLoad;
			FApp.HUD.ShowLoadScreen("Loading", "Please wait", true, Loading(60));
			Assert.True(FApp.HUD.PageOpen(load));
			Assert.Equal("Loading", Field<FLabel>(load, "mTitleLabel").Text);
			Assert.Equal("Please wait", Field<FLabel>(load, "mBodyLabel").Text);
			string tip = Field<FUIButton>(load, "mTipButton").Label.Text;
			Assert.Contains(tip, new[] { FLoc.GetString("Tip.0000"), FLoc.GetString("Tip.0001") });
			EngineLoop.Step(20);
			Assert.True(load.OnStage);
			Assert.True(WaitGone(load, 300));

			FPageGenericError error = FApp.HUD.PageGenericError;
			error.TurnOnError("Something failed", false);
			Assert.True(error.OnStage);
			Assert.Equal("Something failed", Field<FLabel>(error, "mErrorLabel").Text);
			EngineLoop.Step(60);
			Assert.True(error.OnStage);
			Assert.True(WaitGone(error, 120));

			FApp.HUD.ShowToast("Game saved");
			FNode toast = FApp.HUD.UIStage.GetChildAt(FApp.HUD.UIStage.GetChildCount() - 1);
			Assert.Equal("PageToast", toast.Name);
			EngineLoop.Step(60);
			Assert.True(toast.Alpha > 0.9f);
			Assert.True(EngineLoop.RunUntil(() => toast.Parent == null, 60 * 4));
			AssertMainMenuOnTop();
		}
		finally
		{
			BackToMainMenu();
		}
	}
}
