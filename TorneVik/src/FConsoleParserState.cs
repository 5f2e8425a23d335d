/// <summary>
/// Stages of parsing a console statement: command, its parameters, then end.
/// </summary>
public enum FConsoleParserState
{
	Command,
	WaitForParams,
	Param,
	WaitForNextParam,
	WaitForEnd,
}
