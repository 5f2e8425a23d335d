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
