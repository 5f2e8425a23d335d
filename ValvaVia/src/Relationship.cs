/// <summary>
/// Relationship as Player, Ally or Enemy, with None as the zero default.
/// </summary>
public enum Relationship
{
	None,
	Player,
	Ally,
	Enemy
}
