/// <summary>
/// Rumble patterns for FWorldPlayerController.HackRumbleTest.
/// </summary>
public static class HackRumbleType
{
	// The longer, softer rumble on the low-frequency motor.
	public const int LOW_FREQUENCY = 1;
}
