/// <summary>
/// Spread kinds, with Unknown rather than None as the zero default.
/// </summary>
public enum SpreadTypes
{
	Unknown,
	All,
	Next,
	OnEvent,
	Random,
	Remaining,
	Reset
}
