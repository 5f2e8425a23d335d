using System.Linq;
using Xunit;

[Collection("Game")]
public class MenusBootTests
{
	// Job 1: the loading screen's tips. The boot's FTipManager.Init read the shipped Tip.NNNN
	// strings (stopping at the first missing number); the loading screen draws a random one of
	// them, and every one can come up.
	[Fact]
	public void LoadingScreenTipsAreTheShippedTips()
	{
		string[] shipped = { FLoc.GetString("Tip.0000"), FLoc.GetString("Tip.0001") };
		Assert.All(shipped, s => Assert.False(string.IsNullOrEmpty(s)));
		Assert.Equal("", FLoc.GetString("Tip.0002"));

		FTip[] drawn = Enumerable.Range(0, 200).Select(_ => FTipManager.GetRandomTip()).ToArray();

		Assert.All(drawn, t => Assert.NotNull(t));
		Assert.Equal(shipped, drawn.Select(t => t.Details).Distinct().OrderBy(d => d == shipped[0] ? 0 : 1));
		Assert.Equal(new[] { "Tip.0000", "Tip.0001" }, drawn.Select(t => t.Name).Distinct().OrderBy(n => n));
	}
}
