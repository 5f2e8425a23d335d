/// <summary>
/// Lists quest event kinds; None is zero, so it is the default value.
/// </summary>
public enum QuestEventType
{
	None,
	Started,
	Updated,
	Completed,
	Cancelled
}
