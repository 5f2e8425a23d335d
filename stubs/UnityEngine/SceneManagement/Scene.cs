// Stand-in for the Unity engine: SceneManagement.Scene, a handle on a loaded scene of SceneManager.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// The roots of an unloaded or unknown scene come back empty here, where Unity throws.
	/// </summary>
	public struct Scene
	{
		internal int mHandle;

		internal Scene(int handle) { mHandle = handle; }

		internal SceneManager.SceneData Data { get { return SceneManager.GetData(mHandle); } }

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

		public override bool Equals(object other) { return other is Scene && ((Scene)other).mHandle == mHandle; }
		public override int GetHashCode() { return mHandle; }
	}
}
