/// <summary>
/// Console commands that read, set and list the config values of FConfigSystem.
/// </summary>
public static class FConsoleCommandsConfig
{
	[ConsoleCommand("Sets a config value.")]
	public static void Set(string name, string value)
	{
		if (!FConfigSystem.SetFromString(name, value, false, false, false))
		{
			FConsoleCore.Error(string.Format("Cannot set config '{0}' to '{1}'.", name, value));
			return;
		}

		FConsoleCore.Output(string.Format("{0} = {1}", name, FConfigSystem.GetAsString(name)));
	}

	[ConsoleCommand("Shows a config value.")]
	public static void Get(string name)
	{
		string value = FConfigSystem.GetAsString(name);
		if (value == null)
		{
			FConsoleCore.Error(string.Format("No config named '{0}'.", name));
			return;
		}

		FConsoleCore.Output(string.Format("{0} = {1}", name, value));
	}

	/// <summary>
	/// The filter keeps names that contain it, ignoring case.
	/// </summary>
	[ConsoleCommand("Lists the config values (optionally only names containing the filter).")]
	public static void List(string filter = "")
	{
		foreach (string name in FConfigSystem.GetNames())
		{
			if (string.IsNullOrEmpty(filter) || name.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
			{
				FConsoleCore.Output(string.Format("{0} = {1}", name, FConfigSystem.GetAsString(name)));
			}
		}
	}
}
