/// <summary>
/// Kinds of token that console statement text is classified into.
/// </summary>
public enum FConsoleTokenType
{
	Whitespace,
	EndOfStatement,
	OpenParen,
	CloseParen,
	Comma,
	Backslash,
	Symbol,
	QuotedString,
	Comment
}
