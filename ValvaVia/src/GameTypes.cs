/// <summary>
/// Game types CoOp, PVP, Campaign and Challenge; values differ from GameModes, so don't cast
/// between them.
/// </summary>
public enum GameTypes
{
	None,
	CoOp,
	PVP,
	Campaign,
	Challenge
}
