/// <summary>
/// Prompt outcome of Success, Failure or Cancelled; Success is the zero default.
/// </summary>
public enum ePromptBoolResult
{
	Success,
	Failure,
	Cancelled
}
