// Stand-in for the Unity engine: Canvas, a holder (draws nothing); its object gets a RectTransform,
// as in the engine.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
	}
}
