// Stand-in for the Unity engine: Purchasing.InitializationFailureReason.
namespace UnityEngine.Purchasing
{
	public enum InitializationFailureReason
	{
	}
}
