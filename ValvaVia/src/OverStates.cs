/// <summary>
/// How a game ended: win, two kinds of loss, quit or disconnect; None is zero.
/// </summary>
[SaveEnum]
public enum OverStates
{
	None,
	Win,
	LoseObjective,
	LoseDefeat,
	Quit,
	Disconnected
}
