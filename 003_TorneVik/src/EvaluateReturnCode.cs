[SaveEnum]
public enum EvaluateReturnCode
{
	/// <summary>
	/// NA is zero and False is one, so values do not map to bool.
	/// </summary>
	NA,
	False,
	True,
}
