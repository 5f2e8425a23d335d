/// <summary>
/// Where a level start came from, such as new, saved game, world map or console.
/// </summary>
[SaveEnum]
public enum LevelStartOrigin
{
	None,
	New,
	SavedGame,
	WorldMap,
	Zone,
	BootLevel,
	Minigame,
	Console
}
