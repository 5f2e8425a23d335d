// Stand-in for the Unity engine: Component, a part attached to a GameObject.
// Its name and component look-ups are those of its GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject != null ? mGameObject.mTransform : null; } }

		/// <summary>
		/// With no GameObject, this stub reads the name as "" and ignores a new one; in Unity every
		/// component belongs to a GameObject.
		/// </summary>
		internal override string GetName() { return mGameObject != null ? mGameObject.name : ""; }
		internal override void SetName(string value) { if (mGameObject != null) mGameObject.name = value; }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }
	}
}
