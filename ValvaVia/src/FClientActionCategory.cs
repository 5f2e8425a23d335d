/// <summary>
/// Categories of client action, from installation and FTUE steps to several error kinds.
/// </summary>
public enum FClientActionCategory
{
	None,
	Installation,
	FTUEStep,
	MetaGameEvent,
	BattleEvent,
	DynamicHint,
	TechEvent,
	PostDragError,
	SummonCardError,
	ShowError
}
