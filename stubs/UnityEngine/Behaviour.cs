// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
// Enabling/disabling a MonoBehaviour sends OnEnable/OnDisable through EngineLoop.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null) EngineLoop.Refresh(mb);
			}
		}

		public bool isActiveAndEnabled { get { return mEnabled && mGameObject != null && mGameObject.activeInHierarchy; } }
	}
}
