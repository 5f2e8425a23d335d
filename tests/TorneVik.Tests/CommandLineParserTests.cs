using Xunit;

public class CommandLineParserTests
{
	[Fact]
	public void SwitchesTakeInlineOrFollowingValuesOrTheDefault()
	{
		FMultiDictionary<string, string> args = FCommandLineParser.Parse(
			new[] { "-Verbose", "--size=4", "-name", "\"Bob Smith\"", "stray", "-tag=a", "-tag='b'", "--last" }, true, "yes");

		Assert.Equal("yes", args.GetFirst("verbose"));
		Assert.Equal("4", args.GetFirst("size"));
		Assert.Equal("Bob Smith", args.GetFirst("name"));
		Assert.Equal(new[] { "a", "b" }, args.GetList("tag"));
		Assert.Equal("yes", args.GetFirst("last"));
		Assert.Equal(0, args.GetCount("stray"));
	}
}
