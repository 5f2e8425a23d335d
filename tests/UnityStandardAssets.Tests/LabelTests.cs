using UnityEngine;
using Xunit;

public class LabelTests : FutileFixture
{
	// Test font (Resources/Atlases/TestFont.fnt): line height 20; 'A' 10 wide at x offset 1,
	// advance 12; 'B' 9 wide, advance 11; kerning A->B -2.
	[Fact]
	public void LaysOutTextWithFontMetricsAndMarkup()
	{
		FLabel label = new FLabel("TestStyle", "AB<br/><color hex=\"FF0000\">A</color>", 20, false, true, false);
		mStage.AddChild(label);
		EngineLoop.Step();

		Assert.Equal("TestFont", label.Font.Name);
		Assert.Equal(3, label.GetTotalQuadCount());
		Assert.Equal(20f, label.TextWidth);   // 'A' at 1, then 12 - 2 kerning + 11 = 21
		Assert.Equal(40f, label.TextHeight);  // two lines
		FNode.RLTracking firstLine = label.mRenderLayerTracking[0];
		FNode.RLTracking secondLine = label.mRenderLayerTracking[1];
		FRenderLayerSpriteAtlas layer = (FRenderLayerSpriteAtlas)firstLine.mLayer;
		Vector3 a = layer.vertices[firstLine.mStartingVert];
		Vector3 b = layer.vertices[firstLine.mStartingVert + 4];
		Assert.Equal(9f, b.x - a.x);          // advance 12 - kerning 2 - A's offset 1
		Assert.Equal(Color.white, layer.colors[firstLine.mStartingVert]);
		Assert.Equal(Color.red, layer.colors[secondLine.mStartingVert]);
		Assert.Equal(20f, a.y - layer.vertices[secondLine.mStartingVert].y);
	}

	// With Wrap on, a line that would pass ClipWidth breaks at the last space: "AB " (26 wide)
	// and "BA" under each other.
	[Fact]
	public void WrapsAtSpaceWithinClipWidth()
	{
		FLabel label = new FLabel("TestStyle", "AB BA", 20, false, true, false);
		label.Wrap = true;
		label.ClipWidth = 30;
		mStage.AddChild(label);
		EngineLoop.Step();

		Assert.Equal(40f, label.TextHeight);
		Assert.Equal(26f, label.TextWidth);
		Assert.Equal(5, label.GetTotalQuadCount());
	}
}
