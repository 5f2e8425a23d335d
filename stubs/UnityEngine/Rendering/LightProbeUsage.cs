// Stand-in for the Unity engine: Rendering.LightProbeUsage.
namespace UnityEngine.Rendering
{
	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
	}
}
