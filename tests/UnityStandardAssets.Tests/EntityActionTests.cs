using UnityEngine;
using Xunit;

public class EntityActionTests : FutileFixture
{
	// A property tween on a node on stage runs with the frames and leaves when done.
	[Fact]
	public void TweenMovesNodeOverFrames()
	{
		FNode node = new FNode("Mover");
		mStage.AddChild(node);
		node.AddAction(new FEntityActionTweenPropertyToVector2(0.5f, "Position", new Vector2(100, 0)));

		EngineLoop.Step(15);
		Assert.Equal(50f, node.x, 2);

		EngineLoop.Step(20);
		Assert.Equal(new Vector2(100, 0), node.Position);
		Assert.Equal(0, node.EntityActionList.Count);
	}
}
