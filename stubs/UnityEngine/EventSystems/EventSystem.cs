// Stand-in for the Unity engine: EventSystems.EventSystem, a holder (sends no UI events).
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
	}
}
