// Stand-in for the Unity engine: Rendering.CameraEvent.
namespace UnityEngine.Rendering
{
	public enum CameraEvent
	{
		AfterForwardAlpha = 17,
		AfterImageEffects = 19,
	}
}
