// Stand-in for the Unity engine: SceneManagement.Scene, a handle on a loaded scene of SceneManager.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal int mHandle;

		internal Scene(int handle) { mHandle = handle; }

		internal SceneManager.SceneData Data { get { return SceneManager.GetData(mHandle); } }

		public int handle { get { return mHandle; } }
		public string name { get { SceneManager.SceneData d = Data; return d != null ? d.Name : null; } }
		public bool IsValid() { return Data != null; }

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			GetRootGameObjects(roots);
			return roots.ToArray();
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			foreach (GameObject go in EngineLoop.SceneObjects())
				if (go.transform.parent == null && go.mScene.mHandle == mHandle) rootGameObjects.Add(go);
		}

		public static bool operator ==(Scene lhs, Scene rhs) { return lhs.mHandle == rhs.mHandle; }
		public static bool operator !=(Scene lhs, Scene rhs) { return lhs.mHandle != rhs.mHandle; }
		public override bool Equals(object other) { return other is Scene && ((Scene)other).mHandle == mHandle; }
		public override int GetHashCode() { return mHandle; }
	}
}
