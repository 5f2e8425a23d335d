using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


/// <summary>
/// Helper for FObjectManager. Keeps track of lists of objects to help object pooling.
/// </summary>
public class FObjectList
{
	public GameObject Prefab;
	public List<GameObject> Objects = new List<GameObject>();
	public bool KeepActive;
	public bool IsKinematic;
	public bool Reparent = true;

	public FObjectList( GameObject templateObject, bool keepActive, bool kinematic, bool reparent )
	{
		Prefab = templateObject;
		KeepActive = keepActive;
		IsKinematic = kinematic;
		Reparent = reparent;
	}
}

/// <summary>
/// Handles prefab instantiation (try to pool prefabs, please!).
/// </summary>
public class FObjectManager : MonoBehaviour
{
	protected List<FObjectList> ObjectLists = new List<FObjectList>();
	protected Dictionary<string, int> PrefabIndexNames = new Dictionary<string, int>();
	protected Dictionary<GameObject, int> PrefabIndices = new Dictionary<GameObject, int>();

	private void Awake()
	{
		FApp.ObjectManager = this;

		// The pool must outlive scene loads because pooled objects are parented under this object.
		DontDestroyOnLoad( gameObject );

		XmlElement element = FUtil.LoadXmlAsset( "ObjectPool" );
		if ( element == null )
		{
			return;
		}

		LoadXml( element );
	}

	public bool LoadXml( XmlElement root )
	{
		bool success = true;
		foreach ( XmlNode childNode in root.ChildNodes )
		{
			if ( childNode.NodeType == XmlNodeType.Element )
			{
				XmlElement childElement = childNode as XmlElement;
				string name = childElement.GetAttribute( "name" );
				// Entries without a name, without a parseable count, or whose prefab does not load
				// are skipped without changing the returned result.
				if ( name == null || name.Length == 0 )
				{
					continue;
				}

				int count = 0;
				if ( !FParse.TryParseInt( childElement.GetAttribute( "count" ), out count ) )
				{
					continue;
				}

				GameObject template = FAssetBundleManager.Get<UnityEngine.GameObject>( "Prefabs/" + name );
				if ( template == null )
				{
					continue;
				}

				// Pools are keyed by the last path segment, e.g. "Fx/Spark" becomes "Spark";
				// entries with different folders but the same final name share one pool.
				int i = name.LastIndexOf( '/' );
				if ( i > 0 )
				{
					name = name.Substring( i + 1 );
				}

				bool keepActive = childElement.GetAttrib( "KeepActive", false );
				bool reparent = childElement.GetAttrib( "Reparent", true );

				AddPrefab( name, template, count, keepActive, reparent );
				int autoMagnetCount = childElement.GetAttrib( "AutoMagnetCount", 0 );
				if ( autoMagnetCount > 0 )
				{
					GameObject newPrefab = CreateAutoMagnetVariation( template );
					AddPrefab( newPrefab.name, newPrefab, autoMagnetCount, keepActive, reparent );
				}
			}
		}

		return success;
	}

	public static GameObject CreateAutoMagnetVariation( GameObject originalPrefab )
	{
		return null;
	}

	public static int AddPrefab( string name, GameObject templateObject, int count, bool keepActive, bool reparent )
	{
		int prefabIndex = -1;
		// When the name is already registered, the new objects join the existing pool, and the
		// template and flags from the first registration stay in use.
		if ( !FApp.ObjectManager.PrefabIndexNames.TryGetValue( name, out prefabIndex ) )
		{
			prefabIndex = FApp.ObjectManager.ObjectLists.Count;
			FApp.ObjectManager.PrefabIndexNames.Add( name, prefabIndex );
			Rigidbody rigidbody = templateObject.transform.GetComponent<Rigidbody>();
			bool kinematic = false;
			// Records whether the prefab starts kinematic; GetObject still turns physics on for
			// every keep-active object that has a Rigidbody.
			if ( rigidbody != null && rigidbody.isKinematic )
			{
				kinematic = true;
			}

			FApp.ObjectManager.ObjectLists.Add( new FObjectList( templateObject, keepActive, kinematic, reparent ) );
		}

		for ( int i = 0; i < count; ++i )
		{
			GameObject gameObject = Instantiate( templateObject ) as GameObject;
			// Each instance is mapped to its pool index so ReleaseObject can find its pool; adding
			// the same instance twice throws.
			FApp.ObjectManager.PrefabIndices.Add( gameObject, prefabIndex );
			gameObject.transform.parent = FApp.ObjectManager.transform;

			// New instances go through the normal release path so they start deactivated or
			// parked, just like returned objects.
			FObjectManager.ReleaseObject( gameObject );
		}

		return prefabIndex;
	}

	/// <summary>
	/// Get a previously created prefab. Either retrieves it from the list
	/// of available objects or optionally instantiates a new one.
	/// </summary>
	/// <param name="name">The name of the object to get.</param>
	/// <param name="growPoolIfNeeded">Whether or not to create a new object
	/// and put it in that pool if no objects are available to return.</param>
	/// <param name="position">Position.</param>
	/// <returns>The object, or null if you're out and the grow flag was false.</returns>
	public static GameObject GetObject( string name, bool growPoolIfNeeded = false, Vector3? position = null )
	{
		int prefabIndex = -1;
		if ( FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndexNames.TryGetValue( name, out prefabIndex ) )
		{
			return null;
		}

		FObjectList prefabStack = FApp.ObjectManager.ObjectLists[prefabIndex];
		// The pool works as a stack, taking the most recently released object first.
		int indexOfLast = prefabStack.Objects.Count - 1;
		if ( indexOfLast < 0 )
		{
			if ( !growPoolIfNeeded )
			{
				return null;
			}

			// Growing adds exactly one instance, which is released into the empty list and ends up
			// at index 0.
			AddPrefab( name, FApp.ObjectManager.ObjectLists[prefabIndex].Prefab, 1, prefabStack.KeepActive, prefabStack.Reparent );
			indexOfLast = 0;
		}

		GameObject availableObject = FApp.ObjectManager.ObjectLists[prefabIndex].Objects[indexOfLast];
		FApp.ObjectManager.ObjectLists[prefabIndex].Objects.RemoveAt( indexOfLast );
		// Keep-active objects stay enabled and are only parked out of view; everything else is
		// deactivated while in the pool.
		if ( !prefabStack.KeepActive )
		{
			if ( prefabStack.Reparent )
			{
				availableObject.transform.parent = null;
			}

			if ( position != null )
			{
				availableObject.transform.position = position.Value;
			}

			availableObject.SetActive( true );
		}
		else
		{
			if ( prefabStack.Reparent )
			{
				availableObject.transform.parent = null;
			}

			if ( position != null )
			{
				availableObject.transform.position = position.Value;
			}

			Rigidbody rigidbody = availableObject.transform.GetComponent<Rigidbody>();
			if ( rigidbody != null )
			{
				rigidbody.isKinematic = false;
			}
		}

		RecursiveNotifyGet( availableObject );
		return availableObject;
	}

	/// <summary>
	/// Releases the prefab for future reuse.
	/// </summary>
	/// <returns><c>true</c>, if the object was valid, <c>false</c> otherwise.</returns>
	/// <param name="o">The GameObject instance to release.</param>
	public static bool ReleaseObject( GameObject o )
	{
		int prefabIndex = -1;
		// Objects that were not created by the pool are rejected and returned false.
		if ( FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndices.TryGetValue( o, out prefabIndex ) )
		{
			return false;
		}

		RecursiveNotifyRelease( o );

		// Add back to the list
		FObjectList objectList = FApp.ObjectManager.ObjectLists[prefabIndex];
		if ( !objectList.KeepActive )
		{
			o.SetActive( false );
			if ( objectList.Reparent )
			{
				o.transform.parent = FApp.ObjectManager.transform;
			}
		}
		else
		{
			// Parks each active pooled object at its own spot, spaced by 2 units per pool along x
			// and per list slot along y, so parked physics objects don't overlap.
			o.transform.position = new Vector3( -1000 + ( 2 * prefabIndex ), -1000 + ( 2 * objectList.Objects.Count ), 0 );

			Rigidbody rigidbody = o.transform.GetComponent<Rigidbody>();
			if ( rigidbody != null && !rigidbody.isKinematic )
			{
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
				rigidbody.isKinematic = true;
				rigidbody.Sleep();
			}
			if ( objectList.Reparent )
			{
				o.transform.parent = FApp.ObjectManager.transform;
			}
		}

		o.ResetMaterialsRecursive( objectList.Prefab );
		objectList.Objects.Add( o );

		return true;
	}

	// Allow objects with the component FObjectManagerEventHandler (automatically added if needed,
	// FObjectManagerEventHandler.EventHandler) to be notified to run extra setup code.
	public static void RecursiveNotifyGet( GameObject o )
	{
		var eventHandler = o.GetComponent<FObjectManagerEventHandler>();
		if ( eventHandler != null )
		{
			eventHandler.OnGetObject();
		}
		foreach ( Transform child in o.transform )
		{
			RecursiveNotifyGet( child.gameObject );
		}
	}

	// Allow objects with the component FObjectManagerEventHandler (automatically added if needed,
	// FObjectManagerEventHandler.EventHandler) to be notified to run extra cleanup code.
	public static void RecursiveNotifyRelease( GameObject o )
	{
		var eventHandler = o.GetComponent<FObjectManagerEventHandler>();
		if ( eventHandler != null )
		{
			eventHandler.OnReleaseObject();
		}
		foreach ( Transform child in o.transform )
		{
			RecursiveNotifyRelease( child.gameObject );
		}
	}

	// Get the FObjectManagerEventHandler component of a gameobject.
	// If it doesn't exist, create a new one (which will sit around for reuse,
	// no need to worry about leaking minor components).
	public static FObjectManagerEventHandler GetEventHandler( GameObject target )
	{
		FObjectManagerEventHandler eventHandler = target.GetComponent<FObjectManagerEventHandler>();
		if ( eventHandler != null )
		{
			return eventHandler;
		}

		eventHandler = target.AddComponent<FObjectManagerEventHandler>();
		return eventHandler;
	}

	/// <summary>
	/// Spawn the specified prefab at the given position.
	/// </summary>
	/// <param name="name">Fury string name of the prefab</param>
	/// <param name="position">The position to spawn the prefab at.</param>
	/// <param name="playParticles">If set to <c>true</c>, we play the prefab's particle systems and trails (turning on their emmitters).</param>
	/// <param name="soundSet">String name of a sound set to play an audio clip from at this position.</param>
	public static GameObject Spawn( string name, Vector3 position, bool playParticles = true, string soundSet = null )
	{
		// The pool is not grown here, so when it is empty this returns null and no sound plays.
		GameObject retval = GetObject( name );
		if ( retval == null )
		{
			return null;
		}

		retval.transform.position = position;
		if ( playParticles )
		{
			retval.PlayParticleSystemsAndTrailsRecursive();
		}

		FApp.SoundManager.PlaySoundSetAtPoint( soundSet, position, 1.0f, 1.0f, false, true );
		return retval;
	}
}

public class FObjectManagerEventHandler : MonoBehaviour
{
	public delegate void EventHandler();
	public event EventHandler GetObject;
	public event EventHandler ReleaseObject;

	public void OnGetObject()
	{
		if ( GetObject != null )
		{
			GetObject();
		}
	}

	public void OnReleaseObject()
	{
		if ( ReleaseObject != null )
		{
			ReleaseObject();
		}
	}
}
