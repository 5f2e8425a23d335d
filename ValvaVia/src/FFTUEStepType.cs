/// <summary>
/// Kinds of FTUE step, such as dialog, game action, load screen or FTUEAI.
/// </summary>
public enum FFTUEStepType
{
	None,
	Dialog,
	GameAction,
	MetaGameAction,
	LoadScreen,
	IntroSequence,
	FTUEAI
}
