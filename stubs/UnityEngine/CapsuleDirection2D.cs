// Stand-in for the Unity engine: CapsuleDirection2D.
namespace UnityEngine
{
	public enum CapsuleDirection2D
	{
		Horizontal,
	}
}
