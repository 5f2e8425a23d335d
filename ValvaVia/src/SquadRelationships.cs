/// <summary>
/// Self, ally or enemy crossed with squad or building; SelfSquad is zero.
/// </summary>
public enum SquadRelationships
{
	SelfSquad,
	SelfBuilding,
	AllySquad,
	AllyBuilding,
	EnemySquad,
	EnemyBuilding
}
