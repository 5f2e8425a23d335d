using UnityEngine;
using Xunit;

public class NodeTreeTests : FutileFixture
{
	// A sprite docked in a moved and scaled container: its stage position, the way back, the quad
	// the renderer is given, and the quad going away while the container is hidden.
	[Fact]
	public void ChildIsPlacedAndDrawnThroughItsContainer()
	{
		FContainer box = new FContainer("Box");
		mStage.AddChild(box);
		FSprite sprite = new FSprite("Box.png");
		box.AddChild(sprite);
		sprite.DockInside(box, FNode.InnerDock.Center, 32, 32, 10, 5);
		EngineLoop.Step();

		box.Position = new Vector2(100, 50);
		box.Scale = 2f;
		EngineLoop.Step();

		Assert.Equal(new Vector2(120, 60), sprite.LocalToGlobal(Vector2.zero));
		Assert.Equal(new Vector2(10, 5), box.GlobalToLocal(new Vector2(120, 60)));
		FNode.RLTracking quad = Assert.Single(sprite.mRenderLayerTracking);
		FRenderLayerSpriteAtlas layer = (FRenderLayerSpriteAtlas)quad.mLayer;
		Assert.Equal(new Vector3(88, 92, 0), layer.vertices[quad.mStartingVert]);
		Assert.Equal(new Vector3(152, 28, 0), layer.vertices[quad.mStartingVert + 2]);

		box.Visible = false;
		EngineLoop.Step();
		Assert.Empty(sprite.mRenderLayerTracking);
	}

	// An update handler that removes the one after it (a panel closing another) leaves that one
	// out, and the handlers after it still run in the same frame.
	[Fact]
	public void SignalUpdateRemovedByAnEarlierHandlerIsSkippedAndTheRestRun()
	{
		string calls = "";
		System.Action b = () => calls += "B";
		System.Action a = () => { calls += "A"; Futile.Instance.RemoveSignalUpdate(b); };
		System.Action c = () => calls += "C";
		Futile.Instance.AddSignalUpdate(a);
		Futile.Instance.AddSignalUpdate(b);
		Futile.Instance.AddSignalUpdate(c);

		EngineLoop.Step();

		Assert.Equal("AC", calls);
	}

	// A node added to another container leaves its first one and joins the new one, at the end or
	// at the given place, and stays on stage.
	[Fact]
	public void AddingAChildOfAnotherContainerMovesIt()
	{
		FContainer first = new FContainer("First");
		FContainer second = new FContainer("Second");
		mStage.AddChild(first);
		mStage.AddChild(second);
		FNode a = new FNode("A");
		FNode b = new FNode("B");
		first.AddChild(a);
		first.AddChild(b);

		second.AddChild(a);
		Assert.Same(second, a.Parent);
		Assert.True(a.OnStage);
		second.AddChildAtIndex(b, 0);
		Assert.Same(b, second.GetChildAt(0));
		Assert.Same(a, second.GetChildAt(1));
		Assert.Equal(0, first.GetChildCount());
	}
}
