/// <summary>
/// Plain struct holding a tag's name, integer ID and Unique flag, all public and mutable.
/// </summary>
public struct FSimTag
{
	public string Name;

	public int ID;

	public bool Unique;
}
