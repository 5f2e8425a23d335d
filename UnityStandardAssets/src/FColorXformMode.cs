/// <summary>
/// Colour transform applied to a spawned effect. Parsed by name from the ColorXformMode attribute
/// of a spawn tag; None leaves the colours as they are.
/// </summary>
public enum FColorXformMode
{
	None,
}
