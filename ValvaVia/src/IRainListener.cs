/// <summary>
/// Receives a rain amount as a float through SetRain.
/// </summary>
public interface IRainListener
{
	void SetRain(float rain);
}
