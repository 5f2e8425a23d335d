public enum FConsoleHistoryType
{
	Command,
	SavedCommand,
	Output,
	Warning,
	Error,
}
