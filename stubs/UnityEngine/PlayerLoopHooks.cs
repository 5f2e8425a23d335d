// Stand-in for the Unity engine: the per-frame step of the engine's own players (timeline
// director, video player). A hidden object, made on first use, calls Frame once per frame.
using System;

namespace UnityEngine
{
	internal class PlayerLoopHooks : MonoBehaviour
	{
		static PlayerLoopHooks sInstance;
		static event Action sFrame;

		internal static event Action Frame
		{
			add
			{
				if (sInstance == null)
				{
					GameObject go = new GameObject("PlayerLoopHooks");
					go.hideFlags = HideFlags.HideAndDontSave;
					DontDestroyOnLoad(go);
					sInstance = go.AddComponent<PlayerLoopHooks>();
				}
				sFrame += value;
			}
			remove { sFrame -= value; }
		}

		void Update()
		{
			sFrame?.Invoke();
		}
	}
}
