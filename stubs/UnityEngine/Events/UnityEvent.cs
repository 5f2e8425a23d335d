// Stand-in for the Unity engine: Events.UnityEvent, a list of callbacks raised by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		List<UnityAction> mListeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			mListeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in mListeners.ToArray())
				call();
		}
	}
}
