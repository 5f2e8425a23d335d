// Stand-in for the Unity engine: Purchasing.PurchaseProcessingResult.
namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult
	{
		Complete,
	}
}
