// Stand-in for the Unity engine: AnimationClip, a holder of its length and wrap mode.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}
}
