public enum FConsoleTokenType
{
    /// <summary>
    /// Error is the default value, so a token from the empty constructor reads as Error.
    /// </summary>
    Error,
    Command,
    Identifier,
    OpenParen,
    CloseParen,
    Comma,
    LiteralB,
    LiteralI,
    LiteralF,
    LiteralS,
}

/// <summary>
/// Structure containing a single unit of parsed console arguments
/// </summary>
public class FConsoleToken
{
    public FConsoleTokenType TokenType;
    public string TokenContents;

    public FConsoleToken()
    {
    }

    public FConsoleToken(FConsoleTokenType tokenType, string tokenContents)
    {
        TokenType = tokenType;
        TokenContents = tokenContents;
    }
}
