/// <summary>
/// Values follow declaration order from zero; reordering changes each member's number.
/// </summary>
public enum Cardinal
{
    Left,
    Right,
    Front,
    Back,
    // Compass names: an incoming South hits the front
    South = Front, North = Back, West = Left, East = Right,
}
