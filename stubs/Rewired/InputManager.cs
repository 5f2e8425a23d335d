// Stand-in for Rewired.InputManager, the component the input prefab carries: it starts the input
// system when it wakes.
using UnityEngine;

namespace Rewired
{
	public class InputManager : MonoBehaviour
	{
		void Awake()
		{
			ReInput.Initialize();
		}
	}
}
