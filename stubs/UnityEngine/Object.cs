// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
// A destroyed object compares equal to null (==, != and the bool conversion), as in the engine.
// Instantiate clones a GameObject with its children and components (see EngineLoop.Clone);
// Destroy takes effect at the end of the frame, DestroyImmediate at once.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int sNextInstanceID;
		static readonly List<WeakReference<Object>> sAllObjects = new List<WeakReference<Object>>();
		static int sAllObjectsCompactAt = 1024;

		int mInstanceID;
		string mName = "";
		internal bool mDestroyed;

		public Object()
		{
			mInstanceID = Interlocked.Increment(ref sNextInstanceID);
			lock (sAllObjects)
			{
				if (sAllObjects.Count >= sAllObjectsCompactAt)
				{
					sAllObjects.RemoveAll(w => { Object o; return !w.TryGetTarget(out o) || o.mDestroyed; });
					sAllObjectsCompactAt = Math.Max(1024, sAllObjects.Count * 2);
				}
				sAllObjects.Add(new WeakReference<Object>(this));
			}
		}

		// Gives a copied object its own identity (see EngineLoop.CloneAsset).
		internal void InitClone()
		{
			mInstanceID = Interlocked.Increment(ref sNextInstanceID);
			mDestroyed = false;
			lock (sAllObjects) sAllObjects.Add(new WeakReference<Object>(this));
		}

		/// <summary>
		/// In this stub the name of a destroyed object can still be read or set, and the getter
		/// gives the last name; the engine throws a MissingReferenceException instead.
		/// </summary>
		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return mName; }
		internal virtual void SetName(string value) { mName = value; }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return mInstanceID; }
		public override int GetHashCode() { return mInstanceID; }
		/// <summary>
		/// This is plain reference equality, so Equals(null) on a destroyed object gives false
		/// here. The engine's Equals treats a destroyed object as null and gives true, as == does
		/// in this stub.
		/// </summary>
		public override bool Equals(object other) { return base.Equals(other); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o.mDestroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		// Every live object (scene objects, assets, inactive ones), for Resources.FindObjectsOfTypeAll.
		internal static List<Object> AllLiveObjects()
		{
			List<Object> result = new List<Object>();
			lock (sAllObjects)
			{
				foreach (WeakReference<Object> w in sAllObjects)
				{
					Object o;
					if (w.TryGetTarget(out o) && !o.mDestroyed) result.Add(o);
				}
			}
			return result;
		}

		public static Object Instantiate(Object original) { return EngineLoop.Instantiate(original, null, false, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EngineLoop.Instantiate(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { EngineLoop.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target) { EngineLoop.DontDestroyOnLoad(target); }

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}

		// Objects on active scene GameObjects (not assets, not inactive objects), as in the engine.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in EngineLoop.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				if (typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
				{
					foreach (Component c in go.mComponents)
						if (!c.mDestroyed && type.IsInstanceOfType(c)) result.Add(c);
				}
			}
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
			{
				foreach (Object o in AllLiveObjects())
					if (!(o is GameObject) && !(o is Component) && type.IsInstanceOfType(o)) result.Add(o);
			}
			return result.ToArray();
		}
	}
}
