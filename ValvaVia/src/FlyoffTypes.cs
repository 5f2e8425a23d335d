/// <summary>
/// Flyoff kinds such as dodge, critical, damage, health, loot and error.
/// </summary>
public enum FlyoffTypes
{
	None,
	Dodge,
	Critical,
	Damage,
	Health,
	Loot,
	Error
}
