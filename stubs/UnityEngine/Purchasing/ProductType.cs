// Stand-in for the Unity engine: Purchasing.ProductType.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		NonConsumable,
	}
}
