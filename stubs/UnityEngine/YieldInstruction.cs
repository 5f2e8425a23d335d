// Stand-in for the Unity engine: YieldInstruction, the base of the engine's coroutine waits.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
