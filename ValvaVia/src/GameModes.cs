/// <summary>
/// Game modes, from campaign and challenge to multiplayer, arena and ManualServer; carries
/// SaveEnum.
/// </summary>
[SaveEnum]
public enum GameModes
{
	None,
	Campaign,
	Challenge,
	SoloSkirmish,
	Practice,
	Multiplayer,
	Arena,
	ManualServer
}
