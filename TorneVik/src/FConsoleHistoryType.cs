/// <summary>
/// Five history entry kinds, valued zero to four in declaration order.
/// </summary>
public enum FConsoleHistoryType
{
	Command,
	CommandFromSave,
	Output,
	Warning,
	Error,
}
