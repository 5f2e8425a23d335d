// Stand-in for the Unity engine: Rendering.BuiltinRenderTextureType.
namespace UnityEngine.Rendering
{
	public enum BuiltinRenderTextureType
	{
		CurrentActive = 1,
		CameraTarget = 2,
	}
}
