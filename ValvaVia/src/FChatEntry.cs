/// <summary>
/// Holds one chat line as a public user name and message; the parameterless constructor leaves both
/// null.
/// </summary>
public class FChatEntry
{
    public string UserName;

    public string Message;

    public FChatEntry()
    {
    }

    public FChatEntry(string userName, string message)
    {
        this.UserName = userName;
        this.Message = message;
    }
}
