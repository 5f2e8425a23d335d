using UnityEngine;
using Xunit;

public class UIButtonTests : FutileFixture
{
	// A mouse click on the button goes engine event -> FInputManager -> Futile -> the button's
	// collider, and calls the tap handler (with the point in the button's space) and the release
	// handler.
	[Fact]
	public void ClickCallsTapAndReleaseHandlers()
	{
		FUIButton button = new FUIButton("Ok");
		button.SetBackground("Box.png");
		mStage.AddChild(button);
		button.DockInside(mStage, FNode.InnerDock.Center, 200, 80, 100, 50);
		Vector2 tapPoint = Vector2.zero;
		int taps = 0, releases = 0;
		button.AddHandleTap((b, p) => { taps++; tapPoint = p; });
		button.AddHandleRelease(b => releases++);
		EngineLoop.Step();

		Input.SimulateMousePosition(new Vector3(Screen.width / 2f + 120, Screen.height / 2f + 60, 0));
		Input.SimulateClick(0);
		EngineLoop.Step(3);

		Assert.Equal(1, taps);
		Assert.Equal(new Vector2(20, 10), tapPoint);
		Assert.Equal(1, releases);
	}

	// A press dragged far off the button ends in the cancel handler, not the release handler; a
	// click beside the button reaches none of them.
	[Fact]
	public void FarReleaseCancelsAndClickBesideDoesNothing()
	{
		FUIButton button = new FUIButton("Ok");
		mStage.AddChild(button);
		button.DockInside(mStage, FNode.InnerDock.Center, 200, 80, 100, 50);
		int taps = 0, releases = 0, cancels = 0;
		button.AddHandleTap((b, p) => taps++);
		button.AddHandleRelease(b => releases++);
		button.AddHandleCancel(b => cancels++);
		EngineLoop.Step();

		Input.SimulateMousePosition(new Vector3(Screen.width / 2f + 120, Screen.height / 2f + 60, 0));
		Input.SimulateMouseButtonDown(0);
		EngineLoop.Step(2);
		Input.SimulateMousePosition(new Vector3(Screen.width / 2f + 600, Screen.height / 2f + 60, 0));
		Input.SimulateMouseButtonUp(0);
		EngineLoop.Step(2);
		Assert.Equal(1, taps);
		Assert.Equal(0, releases);
		Assert.Equal(1, cancels);

		Input.SimulateMousePosition(new Vector3(Screen.width / 2f + 250, Screen.height / 2f + 60, 0));
		Input.SimulateClick(0);
		EngineLoop.Step(3);
		Assert.Equal(1, taps);
		Assert.Equal(0, releases);
		Assert.Equal(1, cancels);
	}
}
