/// <summary>
/// A basic message used for logging history in the console
/// </summary>
public class FConsoleHistoryEntry
{
    public FConsoleHistoryType TextType;
    public string Text;

    /// <summary>
    /// Text is stored as given, and null is not rejected.
    /// </summary>
    public FConsoleHistoryEntry(FConsoleHistoryType textType, string text)
    {
        TextType = textType;
        Text = text;
    }
}
