using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class InputManagerTests : FutileFixture
{
	class Handler : FRootInputHandlerInterface
	{
		public readonly int Priority;
		public readonly List<FKeyEvent> Keys = new List<FKeyEvent>();
		public Handler(int priority) { Priority = priority; }
		public int GetRootInputHandlerPriority() { return Priority; }
		public string InputHandlerName { get { return "Handler" + Priority; } }
		public void HandleKeyEvent(float deltaTime, FKeyEvent e) { Keys.Add(e); e.Consume(this); }
		public void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e) { }
		public void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e) { }
		public void HandleTouchEvent(float deltaTime, FTouch t) { }
		public void HandleGamepadEvent(float deltaTime, FGamepadEvent e) { }
	}

	// Futile (priority 20) is registered by the fixture; the handler above it gets the key, and
	// the one below it never does once the key is consumed.
	[Fact]
	public void KeyGoesToHighestPriorityRootHandler()
	{
		Handler low = new Handler(10);
		Handler high = new Handler(30);
		FInputManager.Instance.RegisterInputHandler(low);
		FInputManager.Instance.RegisterInputHandler(high);

		Input.SimulateKeyPress(KeyCode.Space);
		EngineLoop.Step(3);

		Assert.Equal(2, high.Keys.Count);
		Assert.Equal(KeyCode.Space, high.Keys[0].KeyCode);
		Assert.True(high.Keys[0].Down && high.Keys[0].Initial);
		Assert.True(high.Keys[1].Up);
		Assert.Equal("Handler30", high.Keys[0].ConsumedBy);
		Assert.Empty(low.Keys);
	}

	class KeyNode : FNode
	{
		public int Keys;
		readonly bool mConsume;
		public KeyNode(string name, bool consume, bool modal = false) : base(name) { mConsume = consume; Modal = modal; }
		public override void HandleKeyEvent(float deltaTime, FKeyEvent e) { if (e.Down) Keys++; if (mConsume) e.Consume(this); }
	}

	// Through Futile's root handler, a key goes to the topmost nodes first: a hidden node is
	// passed over, a modal dialog and its contents get it, and the page under the dialog does not.
	[Fact]
	public void ModalNodeKeepsKeysFromNodesUnderIt()
	{
		KeyNode page = new KeyNode("Page", false);
		KeyNode dialog = new KeyNode("Dialog", false, true);
		KeyNode dialogButton = new KeyNode("DialogButton", false);
		KeyNode hidden = new KeyNode("Hidden", true);
		mStage.AddChild(page);
		mStage.AddChild(dialog);
		dialog.AddChild(dialogButton);
		mStage.AddChild(hidden);
		hidden.Visible = false;
		EngineLoop.Step();

		Input.SimulateKeyPress(KeyCode.Return);
		EngineLoop.Step(3);

		Assert.Equal(0, hidden.Keys);
		Assert.Equal(1, dialogButton.Keys);
		Assert.Equal(1, dialog.Keys);
		Assert.Equal(0, page.Keys);
	}
}
