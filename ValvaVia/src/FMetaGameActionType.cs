/// <summary>
/// Meta-game actions: visit, select, tap, play and close, with None as zero.
/// </summary>
public enum FMetaGameActionType
{
	None,
	Visit,
	Select,
	Tap,
	Play,
	Close
}
