/// <summary>
/// Two lowercase members, tile at 0 and screenpos at 1.
/// </summary>
public enum QueryInfo
{
	tile,
	screenpos
}
