/// <summary>
/// Difficulty levels Normal and Hard, with None as zero; carries SaveEnum.
/// </summary>
[SaveEnum]
public enum GameDifficulties
{
	None,
	Normal,
	Hard
}
