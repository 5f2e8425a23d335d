using System.Collections.Generic;
using Xunit;

public class ConsoleTokenTests
{
	static readonly FConsoleTokenDef[] Defs =
	{
		new FConsoleTokenDef(@"\s+", FConsoleTokenType.Whitespace),
		new FConsoleTokenDef(@"//.*", FConsoleTokenType.Comment),
		new FConsoleTokenDef(@";", FConsoleTokenType.EndOfStatement),
		new FConsoleTokenDef(@"\(", FConsoleTokenType.OpenParen),
		new FConsoleTokenDef(@"\)", FConsoleTokenType.CloseParen),
		new FConsoleTokenDef(@",", FConsoleTokenType.Comma),
		new FConsoleTokenDef("\"(?<text>[^\"]*)\"", FConsoleTokenType.QuotedString, "text"),
		new FConsoleTokenDef(@"[^\s(),;""]+", FConsoleTokenType.Symbol),
	};

	static List<FConsoleToken> Tokenize(string line)
	{
		List<FConsoleToken> tokens = new List<FConsoleToken>();
		int pos = 0;
		while (pos < line.Length)
		{
			int length = 0;
			foreach (FConsoleTokenDef def in Defs)
			{
				string contents;
				length = def.TryMatch(line, pos, out contents);
				if (length > 0)
				{
					if (def.TokenType != FConsoleTokenType.Whitespace && def.TokenType != FConsoleTokenType.Comment)
						tokens.Add(new FConsoleToken(def.TokenType, contents));
					break;
				}
			}
			Assert.True(length > 0, "no token at " + pos);
			pos += length;
		}
		return tokens;
	}

	[Fact]
	public void CommandLineSplitsIntoTokens()
	{
		List<FConsoleToken> tokens = Tokenize("Load(\"Map 1\", true); MainMenu() // go");

		Assert.Equal(new[] { "Load", "(", "Map 1", ",", "true", ")", ";", "MainMenu", "(", ")" }, tokens.ConvertAll(t => t.TokenContents));
		Assert.Equal(FConsoleTokenType.Symbol, tokens[0].TokenType);
		Assert.Equal(FConsoleTokenType.QuotedString, tokens[2].TokenType);
		Assert.Equal(FConsoleTokenType.EndOfStatement, tokens[6].TokenType);

		// A token further along is not taken for one at the start position
		string unused;
		Assert.Equal(0, Defs[7].TryMatch("  abc", 0, out unused));
	}
}
