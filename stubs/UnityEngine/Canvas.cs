// Stand-in for the Unity engine: Canvas, a holder (draws nothing).
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
	}
}
