/// <summary>
/// Exposes an award's optional GDBID, its award type and an unsigned quantity.
/// </summary>
public interface IAwardable
{
	ulong? GetGDBID();

	HardAwardTypes GetHardAwardType();

	uint GetAbsoluteQuantity();
}
