/*
 * Byte-backed enum of Generic and Inventory; carries SaveEnum.
 */
namespace ValvaVia
{
	[SaveEnum]
	public enum NewThingCategory : byte
	{
		Generic,
		Inventory
	}
}
