/// <summary>
/// Replaces define names in raw attribute text with their values before the text is parsed.
/// </summary>
public interface IResolveDefines
{
	string ResolveDefines(string value);
}
