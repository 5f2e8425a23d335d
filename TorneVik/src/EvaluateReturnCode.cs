[SaveEnum]
public enum EvaluateReturnCode
{
	/// <summary>
	/// NA is zero and False is one, so values do not map to bool.
	/// </summary>
	NA,
	False,
	True,
	// Could not be evaluated (missing context or data); Evaluate reads both as false
	Fatal,
	WARNING,
	// Names the game's requirements use
	Success = True, OK = True, Failure = False, Fail = False, ERROR = Fatal,
}
