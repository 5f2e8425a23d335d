using System.Text.RegularExpressions;

/// <summary>
/// Structure containing an individual token definition
/// </summary>
public class FConsoleTokenDef
{
    public Regex TokenRegex;
    public FConsoleTokenType TokenType;

    // name for an the portion of the regex that defines this token
    public string ContentsGroup;

    public FConsoleTokenDef(string regexStr, FConsoleTokenType tokenType, string contentsGroup = null)
    {
        // \G pins the match to startPos, so text further along is never taken for a token here.
        TokenRegex = new Regex(string.Format(@"\G{0}", regexStr)); // make sure the match begins at the start position
        TokenType = tokenType;

        ContentsGroup = contentsGroup;
    }

    /// <summary>
    /// Returns the characters consumed, or 0 for no match; a pattern matching empty text also
    /// returns 0.
    /// </summary>
    public int TryMatch(string str, int startPos, out string contents)
    {
        contents = null;

        Match m = TokenRegex.Match(str, startPos);
        if (!m.Success)
            return 0;
        
        if(ContentsGroup != null)
        {
            var group = m.Groups[ContentsGroup];
            if(group == null)
                return 0;

            contents = group.Value;
        }
        else
        {
            contents = str.Substring(startPos, m.Length);
        }
        
        return m.Length;
    }
}
