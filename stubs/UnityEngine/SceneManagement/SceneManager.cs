// Stand-in for the Unity engine: SceneManagement.SceneManager. The run starts in an empty scene named
// "Boot" where the host puts its objects. Loading a scene (LoadScene or
// LoadSceneAsync) takes effect at the start of the next frame: in Single mode every object not kept
// by DontDestroyOnLoad is destroyed; the new scene is filled from the text file
// Resources/Scenes/<name>.scene if there is one (<Scene> holding <GameObject> elements in the prefab
// form of Resources), and is empty otherwise. UnloadSceneAsync destroys
// the objects of that scene at the next frame.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public class SceneManager
	{
		internal sealed class SceneData
		{
			public int Handle;
			public string Name;
		}

		static readonly List<SceneData> sScenes = new List<SceneData>();
		static readonly Dictionary<int, SceneData> sByHandle = new Dictionary<int, SceneData>();
		static readonly List<AsyncOperation> sPending = new List<AsyncOperation>();
		static int sNextHandle;
		static SceneData sActive;
		internal static Scene sDontDestroyOnLoadScene;

		static SceneManager() { Reset(); }

		internal static void Reset()
		{
			sScenes.Clear();
			sByHandle.Clear();
			sPending.Clear();
			sNextHandle = 0;
			sDontDestroyOnLoadScene = new Scene(NewScene("DontDestroyOnLoad", false).Handle);
			sActive = NewScene("Boot", true);
		}

		static SceneData NewScene(string name, bool listed)
		{
			SceneData d = new SceneData { Handle = ++sNextHandle, Name = name };
			sByHandle[d.Handle] = d;
			if (listed) sScenes.Add(d);
			return d;
		}

		internal static SceneData GetData(int handle)
		{
			SceneData d;
			return sByHandle.TryGetValue(handle, out d) ? d : null;
		}

		public static int sceneCount { get { return sScenes.Count; } }

		public static Scene GetActiveScene() { return new Scene(sActive.Handle); }
		public static Scene GetSceneAt(int index) { return new Scene(sScenes[index].Handle); }

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneData d in sScenes)
				if (d.Name == name) return new Scene(d.Handle);
			return new Scene(0);
		}

		public static bool SetActiveScene(Scene scene)
		{
			SceneData d = scene.Data;
			if (d == null || !sScenes.Contains(d)) return false;
			sActive = d;
			return true;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation(false);
			op.mOnActivate = () => DoLoad(sceneName, mode);
			sPending.Add(op);
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			SceneData d = scene.Data;
			if (d == null || !sScenes.Contains(d) || sScenes.Count <= 1) return null;
			AsyncOperation op = new AsyncOperation(false);
			op.mOnActivate = () => DoUnload(d);
			sPending.Add(op);
			return op;
		}

		// Called by EngineLoop at the start of each frame.
		internal static void ProcessPending()
		{
			if (sPending.Count == 0) return;
			AsyncOperation[] ops = sPending.ToArray();
			sPending.Clear();
			foreach (AsyncOperation op in ops)
			{
				if (!op.allowSceneActivation) { sPending.Add(op); continue; }
				op.Complete();
			}
		}

		static void DoLoad(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData old in sScenes.ToArray()) DoUnload(old, true);
			}
			SceneData d = NewScene(name, true);
			SceneData previousActive = sActive;
			sActive = d;
			try { PrefabReader.LoadScene(name); }
			finally { if (mode == LoadSceneMode.Additive) sActive = previousActive; }
		}

		static void DoUnload(SceneData d) { DoUnload(d, false); }

		static void DoUnload(SceneData d, bool force)
		{
			if (!force && sScenes.Count <= 1) return;
			Scene scene = new Scene(d.Handle);
			foreach (GameObject root in scene.GetRootGameObjects()) EngineLoop.DestroyNow(root);
			sScenes.Remove(d);
			if (sActive == d && sScenes.Count > 0) sActive = sScenes[0];
		}
	}
}
