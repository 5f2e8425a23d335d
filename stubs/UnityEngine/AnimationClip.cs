// Stand-in for the Unity engine: AnimationClip, a holder of its length.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
	}
}
