// Stand-in for the Unity engine: the player loop. This class is the stand-in's own (the engine has
// no such class); the host and the tests drive the game with it:
// - EngineLoop.Run(): runs frames until Application.Quit() is asked for, then sends OnApplicationQuit,
//   destroys the scene (OnDisable/OnDestroy) and returns.
// - EngineLoop.Step() / Step(frames): runs one frame (or several); RunUntil(condition, maxFrames) runs
//   frames until the condition holds (true) or maxFrames/quit (false).
// - EngineLoop.Reset(): a clean slate (drops every object without messages; resets Time, Input,
//   scenes, Screen, Resources cache and the quit request).
// - EngineLoop.SendApplicationPause(bool) / SendApplicationFocus(bool): send those messages.
// - EngineLoop.ClearQuitRequest(): forgets a quit asked for with Application.Quit(), so a test that
//   drives a quitting path (the Steam licence check) leaves the shared game running.
// One frame, in the engine's order: Time advances by 1/60 s; input of the frame is applied; pending
// scene loads complete; Start for scripts not yet started; FixedUpdate (every fixedDeltaTime of
// scaled time); Update; coroutines resumed (null, WaitForSeconds, AsyncOperation, nested coroutines);
// LateUpdate; rendering (each active camera by depth sends OnPreCull, OnPreRender and OnPostRender to
// the scripts on its object; nothing is drawn); OnGUI (once per input event of the frame with
// Event.current, then Repaint); WaitForEndOfFrame coroutines; then the Destroy calls of the frame
// take effect.
// Awake and OnEnable are sent when a script is added to an active object or its object becomes
// active; OnDisable when it is disabled or its object deactivated. An exception in a message is
// logged (Debug.LogException) and the frame goes on, as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static bool sQuitRequested;
		static readonly List<GameObject> sObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
		static float sFixedAccumulator;
		static bool sInStep;

		public static bool QuitRequested { get { return sQuitRequested; } }

		public static void ClearQuitRequest()
		{
			sQuitRequested = false;
		}

		// The loop

		public static void Run()
		{
			while (!sQuitRequested) Step();
			Shutdown();
		}

		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !sQuitRequested; i++)
			{
				if (condition()) return true;
				Step();
			}
			return condition();
		}

		public static void Step()
		{
			if (sInStep) throw new InvalidOperationException("EngineLoop.Step called from inside a frame");
			sInStep = true;
			try
			{
				Application.sMainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
				Time.AdvanceFrame();
				Input.BeginFrame();
				Application.FlushThreadedLogs();
				SceneManager.ProcessPending();
				RunStarts();

				sFixedAccumulator += Time.deltaTime;
				// At most five FixedUpdate steps run in one frame, and any backlog still larger
				// than one step afterwards is dropped. The engine instead limits catch-up through
				// Time.maximumDeltaTime.
				for (int i = 0; i < 5 && sFixedAccumulator >= Time.fixedDeltaTime; i++)
				{
					sFixedAccumulator -= Time.fixedDeltaTime;
					Time.sFixedTime += Time.fixedDeltaTime;
					Time.sInFixedUpdate = true;
					try { SendToAll(m => m.FixedUpdate); }
					finally { Time.sInFixedUpdate = false; }
				}
				if (sFixedAccumulator > Time.fixedDeltaTime) sFixedAccumulator = 0f;

				SendToAll(m => m.Update);
				ResumeCoroutines(false);
				SendToAll(m => m.LateUpdate);
				RenderCameras();
				SendGuiEvents();
				ResumeCoroutines(true);
				ProcessDestroys();
				sObjects.RemoveAll(go => go.mDestroyed);
				sBehaviours.RemoveAll(mb => mb.mDestroyed);
				sCoroutines.RemoveAll(c => c.mDone);
			}
			finally
			{
				sInStep = false;
			}
		}

		static void RunStarts()
		{
			// Start is sent in up to ten passes, so a script created by another script's Start
			// also starts this frame. One that first appears after the tenth pass waits for the
			// next Step; the engine has no such pass limit.
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in sBehaviours.ToArray())
				{
					if (mb.mDestroyed || mb.mStarted || !mb.mOnEnableSent) continue;
					mb.mStarted = true;
					any = true;
					MethodInfo start = mb.mMessages.Start;
					if (start == null) continue;
					try
					{
						object result = start.Invoke(mb, null);
						IEnumerator routine = result as IEnumerator;
						if (routine != null) StartCoroutine(mb, routine);
					}
					catch (Exception e) { LogException(e); }
				}
				if (!any) break;
			}
		}

		static void SendToAll(Func<Messages, Action> pick)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
			{
				if (mb.mDestroyed || !mb.mStarted || !mb.mOnEnableSent) continue;
				Action a = pick(mb.mMessages);
				if (a != null) Call(a);
			}
		}

		// The camera messages, in the order the engine sends them for each camera it renders.
		static void RenderCameras()
		{
			foreach (Camera cam in Camera.allCameras)
			{
				if (!cam.mGameObject.mInScene) continue;
				MonoBehaviour[] scripts = sBehaviours.FindAll(mb => mb.mGameObject == cam.mGameObject).ToArray();
				// Only these three messages are sent, and only to scripts on the camera's own
				// object. The engine also sends rendering messages such as OnWillRenderObject,
				// OnRenderObject and OnRenderImage.
				foreach (Func<Messages, Action> pick in new Func<Messages, Action>[] { m => m.OnPreCull, m => m.OnPreRender, m => m.OnPostRender })
					foreach (MonoBehaviour mb in scripts)
					{
						if (mb.mDestroyed || !mb.mStarted || !mb.mOnEnableSent) continue;
						Action a = pick(mb.mMessages);
						if (a != null) Call(a);
					}
			}
		}

		// OnGUI once per input event of the frame, then once for Repaint, with Event.current set.
		static void SendGuiEvents()
		{
			List<Event> events = new List<Event>(Input.sFrameEvents);
			// No Layout event is sent. The engine calls OnGUI with a Layout event before each
			// other event, so GUI code here sees only the frame's input events and this Repaint.
			events.Add(new Event { type = EventType.Repaint });
			try
			{
				foreach (Event e in events)
				{
					Event.current = e;
					SendToAll(m => m.OnGUI);
				}
			}
			finally
			{
				Event.current = null;
			}
		}

		static void Shutdown()
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
			{
				if (mb.mDestroyed || !mb.mGameObject.activeInHierarchy || mb.mMessages.OnApplicationQuit == null) continue;
				Call(mb.mMessages.OnApplicationQuit);
			}
			foreach (GameObject go in sObjects.ToArray())
				if (!go.mDestroyed && go.mTransform.mParent == null) DestroyNow(go);
			sObjects.RemoveAll(go => go.mDestroyed);
			sBehaviours.RemoveAll(mb => mb.mDestroyed);
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
				if (!mb.mDestroyed && mb.mOnEnableSent && mb.mMessages.OnApplicationPause != null) Call(() => mb.mMessages.OnApplicationPause(paused));
		}

		public static void SendApplicationFocus(bool focused)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
				if (!mb.mDestroyed && mb.mOnEnableSent && mb.mMessages.OnApplicationFocus != null) Call(() => mb.mMessages.OnApplicationFocus(focused));
		}

		public static void Reset()
		{
			foreach (GameObject go in sObjects)
			{
				foreach (Component c in go.mComponents) c.mDestroyed = true;
				go.mDestroyed = true;
			}
			foreach (Coroutine c in sCoroutines) c.mDone = true;
			sObjects.Clear();
			sBehaviours.Clear();
			sCoroutines.Clear();
			sDestroyQueue.Clear();
			sFixedAccumulator = 0f;
			sQuitRequested = false;
			Time.Reset();
			Input.Reset();
			SceneManager.Reset();
			Screen.Reset();
			Resources.Reset();
		}

		static void Call(Action a)
		{
			try { a(); }
			catch (Exception e) { LogException(e); }
		}

		static void LogException(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Debug.LogException(e);
		}

		// Messages found by reflection (private ones too, the most derived declaration wins).

		internal sealed class Messages
		{
			public Action Awake, OnEnable, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit, OnPreCull, OnPreRender, OnPostRender;
			public Action<bool> OnApplicationPause, OnApplicationFocus;
			public MethodInfo Start;
		}

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> sMessageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static readonly string[] sMessageNames = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnGUI", "OnDisable", "OnDestroy", "OnApplicationQuit", "OnApplicationPause", "OnApplicationFocus", "OnPreCull", "OnPreRender", "OnPostRender" };

		static Dictionary<string, MethodInfo> FindMessages(Type type)
		{
			Dictionary<string, MethodInfo> found;
			if (sMessageCache.TryGetValue(type, out found)) return found;
			found = new Dictionary<string, MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (found.ContainsKey(m.Name) || Array.IndexOf(sMessageNames, m.Name) < 0 || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					bool wantsBool = m.Name == "OnApplicationPause" || m.Name == "OnApplicationFocus";
					if (wantsBool ? (ps.Length == 1 && ps[0].ParameterType == typeof(bool)) : ps.Length == 0) found[m.Name] = m;
				}
			}
			sMessageCache[type] = found;
			return found;
		}

		static Action MakeAction(Dictionary<string, MethodInfo> found, string name, object target)
		{
			MethodInfo m;
			if (!found.TryGetValue(name, out m)) return null;
			if (m.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), target, m);
			return () => m.Invoke(target, null);
		}

		static Action<bool> MakeBoolAction(Dictionary<string, MethodInfo> found, string name, object target)
		{
			MethodInfo m;
			if (!found.TryGetValue(name, out m)) return null;
			if (m.ReturnType == typeof(void)) return (Action<bool>)Delegate.CreateDelegate(typeof(Action<bool>), target, m);
			return b => m.Invoke(target, new object[] { b });
		}

		// Objects

		internal static void RegisterGameObject(GameObject go)
		{
			go.mInScene = true;
			go.mScene = SceneManager.GetActiveScene();
			sObjects.Add(go);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			for (int i = 0; i < sObjects.Count; i++)
				if (!sObjects[i].mDestroyed) yield return sObjects[i];
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			Dictionary<string, MethodInfo> found = FindMessages(mb.GetType());
			Messages m = new Messages();
			m.Awake = MakeAction(found, "Awake", mb);
			m.OnEnable = MakeAction(found, "OnEnable", mb);
			m.Update = MakeAction(found, "Update", mb);
			m.LateUpdate = MakeAction(found, "LateUpdate", mb);
			m.FixedUpdate = MakeAction(found, "FixedUpdate", mb);
			m.OnGUI = MakeAction(found, "OnGUI", mb);
			m.OnDisable = MakeAction(found, "OnDisable", mb);
			m.OnDestroy = MakeAction(found, "OnDestroy", mb);
			m.OnApplicationQuit = MakeAction(found, "OnApplicationQuit", mb);
			m.OnPreCull = MakeAction(found, "OnPreCull", mb);
			m.OnPreRender = MakeAction(found, "OnPreRender", mb);
			m.OnPostRender = MakeAction(found, "OnPostRender", mb);
			m.OnApplicationPause = MakeBoolAction(found, "OnApplicationPause", mb);
			m.OnApplicationFocus = MakeBoolAction(found, "OnApplicationFocus", mb);
			found.TryGetValue("Start", out m.Start);
			mb.mMessages = m;
			if (!mb.mGameObject.mInScene) return;
			sBehaviours.Add(mb);
			Refresh(mb);
		}

		// Brings a script's Awake/OnEnable/OnDisable state in line with its object's active state.
		internal static void Refresh(MonoBehaviour mb)
		{
			if (mb.mDestroyed || mb.mGameObject == null || mb.mMessages == null) return;
			GameObject go = mb.mGameObject;
			bool active = go.mInScene && go.activeInHierarchy;
			if (active && !mb.mAwoken)
			{
				mb.mAwoken = true;
				if (mb.mMessages.Awake != null) Call(mb.mMessages.Awake);
				if (mb.mDestroyed) return;
				active = go.mInScene && go.activeInHierarchy;
			}
			bool want = active && mb.mEnabled;
			if (want && !mb.mOnEnableSent)
			{
				mb.mOnEnableSent = true;
				if (mb.mMessages.OnEnable != null) Call(mb.mMessages.OnEnable);
			}
			else if (!want && mb.mOnEnableSent)
			{
				mb.mOnEnableSent = false;
				if (mb.mMessages.OnDisable != null) Call(mb.mMessages.OnDisable);
			}
			if (!active && go.mInScene) StopCoroutines(mb, c => true);
		}

		static void CollectHierarchy(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.mTransform.mChildren) CollectHierarchy(child.mGameObject, into);
		}

		internal static void RefreshHierarchy(GameObject root)
		{
			if (!root.mInScene) return;
			List<GameObject> all = new List<GameObject>();
			CollectHierarchy(root, all);
			foreach (GameObject go in all)
			{
				foreach (Component c in go.mComponents.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) Refresh(mb);
				}
			}
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component comp = target as Component;
			if (comp != null) go = comp.mGameObject;
			if (go == null || !go.mInScene) return;
			go.mTransform.root.mGameObject.mScene = SceneManager.sDontDestroyOnLoadScene;
		}

		// Destroy

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (obj == null) return;
			if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
				return;
			}
			GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).mGameObject : null);
			if (go != null && !go.mInScene)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			sDestroyQueue.Add(new KeyValuePair<Object, float>(obj, delay > 0f ? Time.time + delay : float.NegativeInfinity));
		}

		static void ProcessDestroys()
		{
			for (int pass = 0; pass < 10 && sDestroyQueue.Count > 0; pass++)
			{
				List<Object> due = new List<Object>();
				for (int i = sDestroyQueue.Count - 1; i >= 0; i--)
				{
					if (sDestroyQueue[i].Value <= Time.time)
					{
						due.Insert(0, sDestroyQueue[i].Key);
						sDestroyQueue.RemoveAt(i);
					}
				}
				if (due.Count == 0) break;
				foreach (Object o in due) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) SendDestroyMessages(mb);
				c.mDestroyed = true;
				if (c.mGameObject != null) c.mGameObject.mComponents.Remove(c);
				return;
			}
			obj.mDestroyed = true;
		}

		static void SendDestroyMessages(MonoBehaviour mb)
		{
			if (mb.mOnEnableSent)
			{
				mb.mOnEnableSent = false;
				if (mb.mMessages != null && mb.mMessages.OnDisable != null) Call(mb.mMessages.OnDisable);
			}
			StopCoroutines(mb, c => true);
			if (mb.mAwoken && mb.mMessages != null && mb.mMessages.OnDestroy != null)
			{
				mb.mAwoken = false;
				Call(mb.mMessages.OnDestroy);
			}
		}

		static void DestroyGameObject(GameObject root)
		{
			if (root.mDestroyed) return;
			List<GameObject> all = new List<GameObject>();
			CollectHierarchy(root, all);
			foreach (GameObject go in all)
				foreach (Component c in go.mComponents.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.mDestroyed) SendDestroyMessages(mb);
				}
			foreach (GameObject go in all)
			{
				foreach (Component c in go.mComponents) c.mDestroyed = true;
				go.mDestroyed = true;
			}
			Transform parent = root.mTransform.mParent;
			if (parent != null) parent.mChildren.Remove(root.mTransform);
		}

		// Instantiate

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcComp != null) srcGo = srcComp.mGameObject;
			if (srcGo == null) return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneHierarchy(srcGo, map, pairs);
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				ISerializationCallbackReceiver src = p.Key as ISerializationCallbackReceiver;
				if (src != null) src.OnBeforeSerialize();
				ObjectCopier.CopyFields(p.Key, p.Value, map);
				ISerializationCallbackReceiver dst = p.Value as ISerializationCallbackReceiver;
				if (dst != null) dst.OnAfterDeserialize();
			}
			clone.name = srcGo.name + "(Clone)";

			List<GameObject> all = new List<GameObject>();
			CollectHierarchy(clone, all);
			foreach (GameObject go in all) RegisterGameObject(go);
			Transform t = clone.mTransform;
			if (parent != null)
			{
				if (worldSpace && !position.HasValue)
				{
					Vector3 pos = srcGo.mTransform.position;
					Quaternion rot = srcGo.mTransform.rotation;
					t.SetParent(parent, false);
					t.position = pos;
					t.rotation = rot;
				}
				else t.SetParent(parent, false);
			}
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				MonoBehaviour mb = p.Value as MonoBehaviour;
				if (mb != null) RegisterBehaviour(mb);
			}
			RefreshHierarchy(clone);
			return srcComp != null ? map[srcComp] : clone;
		}

		static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name, false);
			dst.mActiveSelf = src.mActiveSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.hideFlags = src.hideFlags;
			RectTransform srcRect = src.mTransform as RectTransform;
			if (srcRect != null)
			{
				RectTransform rect = dst.AddComponent<RectTransform>();
				rect.anchorMin = srcRect.anchorMin;
				rect.anchorMax = srcRect.anchorMax;
			}
			map[src] = dst;
			map[src.mTransform] = dst.mTransform;
			dst.mTransform.localPosition = src.mTransform.localPosition;
			dst.mTransform.localRotation = src.mTransform.localRotation;
			dst.mTransform.localScale = src.mTransform.localScale;
			foreach (Component c in src.mComponents)
			{
				if (c is Transform || c.mDestroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.mGameObject = dst;
				dst.mComponents.Add(nc);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in src.mTransform.mChildren)
			{
				GameObject cc = CloneHierarchy(child.mGameObject, map, pairs);
				cc.mTransform.mParent = dst.mTransform;
				dst.mTransform.mChildren.Add(cc.mTransform);
			}
			return dst;
		}

		// Other assets (materials, textures...): a copy of all their fields.
		static Object CloneAsset(Object original)
		{
			Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
			ObjectCopier.CopyAllFields(original, copy);
			copy.InitClone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started because the routine is null");
				return null;
			}
			if (owner.mDestroyed || !owner.mGameObject.mInScene || !owner.mGameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine);
			sCoroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in sCoroutines.ToArray())
			{
				if (c.mDone || c.mOwner != owner || c.mNestedParent != null || !match(c)) continue;
				Stop(c);
			}
		}

		static void Stop(Coroutine c)
		{
			c.mDone = true;
			if (c.mChild != null && c.mChild.mNestedParent == c) Stop(c.mChild);
		}

		static void Advance(Coroutine c)
		{
			if (c.mStepping) return;
			c.mStepping = true;
			try
			{
				while (!c.mDone)
				{
					bool more;
					object current = null;
					try
					{
						more = c.mRoutine.MoveNext();
						if (more) current = c.mRoutine.Current;
					}
					catch (Exception e)
					{
						LogException(e);
						more = false;
					}
					if (c.mDone) return;
					if (!more) { Finish(c); return; }
					c.mWait = current;
					c.mYieldFrame = Time.frameCount;
					c.mChild = null;
					WaitForSeconds wfs = current as WaitForSeconds;
					if (wfs != null) c.mResumeTime = Time.time + wfs.m_Seconds;
					IEnumerator nested = current as IEnumerator;
					Coroutine other = current as Coroutine;
					if (nested != null)
					{
						Coroutine child = new Coroutine(c.mOwner, nested);
						child.mNestedParent = c;
						child.mWaiters.Add(c);
						c.mChild = child;
						sCoroutines.Add(child);
						Advance(child);
						if (child.mDone) continue;
					}
					else if (other != null && !other.mDone)
					{
						c.mChild = other;
						other.mWaiters.Add(c);
					}
					return;
				}
			}
			finally
			{
				c.mStepping = false;
			}
		}

		static void Finish(Coroutine c)
		{
			c.mDone = true;
			foreach (Coroutine w in c.mWaiters.ToArray())
				if (!w.mDone && w.mChild == c && !w.mStepping) Advance(w);
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in sCoroutines.ToArray())
			{
				if (c.mDone || c.mStepping) continue;
				if (c.mChild != null && !c.mChild.mDone) continue;
				MonoBehaviour owner = c.mOwner;
				if (owner.mDestroyed || !owner.mGameObject.activeInHierarchy) { Stop(c); continue; }
				object w = c.mWait;
				if (endOfFrame)
				{
					if (w is WaitForEndOfFrame) Advance(c);
					continue;
				}
				if (w is WaitForEndOfFrame || c.mYieldFrame >= Time.frameCount) continue;
				if (w is WaitForSeconds && Time.time < c.mResumeTime) continue;
				AsyncOperation op = w as AsyncOperation;
				if (op != null && !op.isDone) continue;
				Advance(c);
			}
		}
	}
}
