// Stand-in for the Unity engine: EventSystems.UIBehaviour, the base of the UI components.
using UnityEngine;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}
}
