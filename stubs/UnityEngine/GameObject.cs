// Stand-in for the Unity engine: GameObject, a named holder of components in the scene.
// A new GameObject joins the active scene at once; prefab templates loaded by Resources stay out of
// the scene (no messages, not found by Find) until Instantiate clones them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Scene object of this stub: it keeps a component list that starts with its Transform,
	/// registers itself and each added MonoBehaviour with EngineLoop, and answers component
	/// lookups, messages and Find by walking that list and the Transform tree.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal Transform mTransform;
		internal bool mActiveSelf = true;
		internal bool mInScene;
		internal SceneManagement.Scene mScene;
		string mName;
		string mTag = "Untagged";
		int mLayer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool inScene)
		{
			mName = name;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (inScene) EngineLoop.RegisterGameObject(this);
		}

		internal override string GetName() { return mName; }
		internal override void SetName(string value) { mName = value; }

		public Transform transform { get { return mTransform; } }

		/// <summary>
		/// Any tag string is accepted here, and null becomes Untagged; Unity instead throws when
		/// the tag is not defined in its tag settings.
		/// </summary>
		public string tag { get { return mTag; } set { mTag = value ?? "Untagged"; } }
		public bool CompareTag(string tag) { return mTag == tag; }

		public int layer
		{
			get { return mLayer; }
			set
			{
				if (value < 0 || value > 31) { Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); return; }
				mLayer = value;
			}
		}

		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!mActiveSelf || mDestroyed) return false;
				Transform p = mTransform.mParent;
				return p == null || p.mGameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			mActiveSelf = value;
			EngineLoop.RefreshHierarchy(this);
		}

		// Components

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent with a type that is not a component: " + componentType);
				return null;
			}
			if (componentType == typeof(Transform) || componentType == typeof(RectTransform) && mTransform is RectTransform) return mTransform;
			if (componentType == typeof(RectTransform))
			{
				// As in the engine, the RectTransform takes the Transform's place.
				RectTransform rect = new RectTransform();
				mTransform.MoveTo(rect);
				mComponents[mComponents.IndexOf(mTransform)] = rect;
				mTransform = rect;
				return rect;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			}
			if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
			{
				Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
				return null;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.mGameObject = this;
			mComponents.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) EngineLoop.RegisterBehaviour(mb);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in mComponents)
				if (!c.mDestroyed && c is T) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
				if (!c.mDestroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			GetComponents<T>(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in mComponents)
				if (!c.mDestroyed && c is T) results.Add((T)(object)c);
		}

		// Self first, then children depth first; inactive objects only when asked for.
		void CollectInChildren(Type type, bool includeInactive, List<Component> into, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in mComponents)
			{
				if (!c.mDestroyed && type.IsInstanceOfType(c))
				{
					into.Add(c);
					if (firstOnly) return;
				}
			}
			foreach (Transform child in mTransform.mChildren.ToArray())
			{
				child.mGameObject.CollectInChildren(type, includeInactive, into, firstOnly);
				if (firstOnly && into.Count > 0) return;
			}
		}

		static T[] Cast<T>(List<Component> list)
		{
			T[] result = new T[list.Count];
			for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
			return result;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, true);
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list, false);
			return Cast<T>(list);
		}

		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren<T>(false, results); }

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public T GetComponentInParent<T>()
		{
			Component c = GetComponentInParent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = mTransform; t != null; t = t.mParent)
			{
				if (!t.mGameObject.activeInHierarchy) continue;
				Component c = t.mGameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		// Messages by name

		void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in mComponents.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.mDestroyed) continue;
				MethodInfo m = MonoBehaviour.FindMethod(mb.GetType(), methodName);
				if (m == null) continue;
				received = true;
				try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { value }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }

		/// <summary>
		/// The options argument is ignored, so no error is logged when nothing receives the
		/// message, unlike Unity, which logs one under RequireReceiver.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in mTransform.mChildren.ToArray())
				child.mGameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}

		// Finding scene objects

		// Active scene objects only. A name with '/' is a path from a root ("/A/B") or from any object ("A/B").
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in EngineLoop.SceneObjects())
					if (go.mName == name && go.activeInHierarchy) return go;
				return null;
			}
			bool rooted = name.StartsWith("/");
			string path = rooted ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? null : path.Substring(slash + 1);
			foreach (GameObject go in EngineLoop.SceneObjects())
			{
				if (go.mName != first || (rooted && go.mTransform.mParent != null)) continue;
				Transform t = rest == null ? go.mTransform : go.mTransform.Find(rest);
				if (t != null && t.mGameObject.activeInHierarchy) return t.mGameObject;
			}
			return null;
		}

	}
}
