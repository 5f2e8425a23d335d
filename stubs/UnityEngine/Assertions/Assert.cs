// Stand-in for the Unity engine: Assertions.Assert; a failed assertion is logged as the engine does in a player.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition) { if (!condition) Debug.LogAssertion("Assertion failure. Value was False"); }
		public static void IsTrue(bool condition, string message) { if (!condition) Debug.LogAssertion("Assertion failure. " + message); }
	}
}
