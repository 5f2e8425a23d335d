// Stand-in for the Unity engine: RenderTexture, a blank picture holder (nothing is drawn into it).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
	}
}
