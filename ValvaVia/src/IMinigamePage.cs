/// <summary>
/// Pause, unpause and query the pause state of a minigame page.
/// </summary>
public interface IMinigamePage
{
	void Pause();

	void Unpause();

	bool IsPaused();
}
