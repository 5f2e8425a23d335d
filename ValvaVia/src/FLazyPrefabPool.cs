/*
 * Creates and recycles instances of prefabs listed in an XML asset, where each element gives a
 * Name, a Prefab path, an optional Count and an FTUE flag. Entries are found by Name, but idle
 * instances are stacked per prefab path in mPrefabInstances, so entries with the same path share
 * one stack. Pooled instances carry FLazyPrefabPoolHelper and are recorded in mUsedInstances;
 * ReleaseObject parks recorded objects under the holder and destroys anything else.
 * TryInitializingPools re-runs InitializePool on every entry, loading prefabs that were missing
 * and refilling empty stacks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using TorneVik;

public class FLazyPrefabPool
{
  // Helper class
    protected class FPoolEntry
    {
        /// <summary>
        /// Loaded on demand from PrefabPath, so it stays null until FAssetBundleManager returns the
        /// asset.
        /// </summary>
        public GameObject Prefab;         // The actual prefab
        /// <summary>
        /// Set only by InitializePool when DesiredCount is positive. Without it, instances are
        /// neither reused nor registered, so ReleaseObject destroys them.
        /// </summary>
        public bool ActuallyPool;
        public Stack<GameObject> Instances = new Stack<GameObject>();
        public string PrefabPath;         // The prefab path
        /// <summary>
        /// Taken from the Count attribute; it is -1 when the attribute is absent, which leaves the
        /// entry unpooled.
        /// </summary>
        public int DesiredCount;
        public bool FTUERequired;

        public GameObject CreateInstance(FLazyPrefabPool pool)
        {
            if (Prefab == null)
            {
                Prefab = FAssetBundleManager.Get<GameObject>(PrefabPath);
                if (Prefab == null)
                {
                    return null;
                }
            }

            // DontDestroyOnLoad keeps instances across scene loads, matching the holder they get
            // parked under.
            GameObject go = GameObject.Instantiate<GameObject>(Prefab);
            GameObject.DontDestroyOnLoad(go);

            // Add the helper if we're pooling
            if (ActuallyPool)
            {
                FUtil.GetOrCreateComponent<FLazyPrefabPoolHelper>(go);

                // Registration happens at creation rather than at hand-out, so parked instances
                // are recorded too; the helper drops the record when the object is destroyed.
                pool.AddUsedInstance(this, go);
            }

            return go;
        }

        public GameObject GetInstance(FLazyPrefabPool pool)
        {
            // A parked instance is reactivated and unparented. A new one is instantiated only when
            // pooling is off or the stack is empty.
            if (ActuallyPool && (Instances.Count > 0))
            {
                GameObject instance = Instances.Pop();
                if (instance != null)
                {
                    instance.SetActive(true);
                    instance.transform.parent = null;
                }
                return instance;
            }
            else
            {
                return CreateInstance(pool);
            }
        }


        public void ReturnInstance(FLazyPrefabPool pool, GameObject go)
        {
            // Needs the holder made by LoadXml(string); with no holder, the object is left as it
            // is and not stacked.
            if (go == null || pool.HolderObject == null)
            {
                return;
            }

            go.SetActive(false);
            go.transform.parent = pool.HolderObject.transform;

            Instances.Push(go);
        }


        public void InitializePool(FLazyPrefabPool pool, Dictionary<string, Stack<GameObject>> prefabInstances)
        {
            if (Prefab == null)
            {
                Prefab = FAssetBundleManager.Get<GameObject>(PrefabPath);
                	
                if (Prefab == null)
                {
                    return;
                }
            }

	        // A non-empty stack ends the call, so repeat calls cost little. If every instance is
	        // checked out, the stack is empty and DesiredCount more are created.
	        if (Instances.Count > 0)
	        {
	            return;
            }

	        // If the count is non-zero, pool the instances
	        if (DesiredCount > 0)
	        {
				ActuallyPool = true;

	            // Sees if the prefab instances already exist
	            Stack<GameObject> allInstances = prefabInstances.Get(PrefabPath, null);
	            if (allInstances == null)
	            {
	                allInstances = new Stack<GameObject>();
	                prefabInstances[PrefabPath] = allInstances;
	            }
	            // Instances now points at the shared stack, so pushes from any entry with this
	            // path land in the same stack.
	            Instances = allInstances;

	            // Fill out the rest of the array
	            for (int i = allInstances.Count; i < DesiredCount; i++)
	            {
	                // The loop starts at the count already stacked. With Count 3 and one instance
	                // already parked by another entry on the same path, only two are made, named
	                // with "(1)" and "(2)".
	                GameObject go = CreateInstance(pool);
	                if (go != null)
	                {
	                    go.name += "(" + i.ToString() + ")";
	                    ReturnInstance(pool, go);
	                }
	            }
	        }
	    }
  }

  // Members
    protected Dictionary<GameObject, FPoolEntry> mUsedInstances = new Dictionary<GameObject, FPoolEntry>();
    /// <summary>
    /// Maps each prefab path to its shared stack of idle instances; it is handed to InitializePool
    /// so entries with the same path reuse one stack.
    /// </summary>
    public Dictionary<string, Stack<GameObject>> mPrefabInstances = new Dictionary<string, Stack<GameObject>>();
    protected Dictionary<string, FPoolEntry> mEntries;
    protected string mFilename;   // Info
    protected GameObject mHolderObject; // A dummy object holding all of the non-active pooled objects


    public GameObject HolderObject
    {
        get
        {
            return mHolderObject;
        }
    }


    public static FLazyPrefabPool CreateFromXmlFile(string filename)
    {
        FLazyPrefabPool loader = new FLazyPrefabPool();
        loader.LoadXml(filename);
        return loader;
    }


    public bool LoadXml(string filename)
    {
        mFilename = filename;

        // Create the holder object
        mHolderObject = new GameObject("PrefabPoolHolder");
        // The holder is made before parsing because InitializePool parks the new instances under
        // it.
        GameObject.DontDestroyOnLoad(mHolderObject);

        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return false;
        }

        return LoadXml(root);
    }


    public bool LoadXml(XmlElement root)
    {
        // mEntries is created only here, so GetPrefab, GetObject, GetFTUEPrefabs and
        // TryInitializingPools need LoadXml to have run. Elements lacking a Name or Prefab are
        // dropped. A repeated Name makes Dictionary.Add throw after that entry's pool was already
        // filled.
        mEntries = new Dictionary<string, FPoolEntry>();
        bool success = true;

        foreach (XmlNode n in root.ChildNodes)
        {
            if (n.NodeType == XmlNodeType.Element)
            {
                XmlElement e = n as XmlElement;
                string name = e.GetAttribute("Name");
                if (!System.String.IsNullOrEmpty(name))
                {
                    FPoolEntry entry = new FPoolEntry();

                    string prefabPath = e.GetAttribute("Prefab");
                    entry.PrefabPath = prefabPath;
                    if (!String.IsNullOrEmpty(prefabPath))
                    {
                        entry.DesiredCount = e.GetAttrib("Count", -1);
                        entry.InitializePool(this, mPrefabInstances);

                        entry.FTUERequired = (e.GetAttrib("FTUE", false));

                        mEntries.Add(name, entry);
                    }
                }
            }
        }

        return success;
    }


    public GameObject GetPrefab(string prefabName)
    {
        // An unknown name gives null, and so does a known entry whose asset has not loaded yet.
        FPoolEntry entry = mEntries.Get(prefabName, null);
        if (entry == null)
        {
            return null;
        }

        return entry.Prefab;
    }


    public GameObject GetObject(string prefabName)
    {
        FPoolEntry entry = mEntries.Get(prefabName, null);
        if (entry == null)
        {
            return null;
        }

        return entry.GetInstance(this);
    }


    /// Releases a pooled object to the pool, destroys it if it isn't pooled
    public void ReleaseObject(GameObject o)
    {
        // Unregistered objects, including every instance of an unpooled entry, are destroyed
        // rather than kept.
        FPoolEntry entry = mUsedInstances.Get(o, null);
        if (entry != null)
        {
            entry.ReturnInstance(this, o);
        }
        else
        {
            GameObject.Destroy(o);
        }
    }


    public void ObjectDestroyed(GameObject o)
    {
        mUsedInstances.Remove(o);
    }


    protected void AddUsedInstance(FPoolEntry entry, GameObject o)
    {
        mUsedInstances[o] = entry;
    }


    /// <summary>
    /// Returns prefab paths, not entry names, for entries whose FTUE attribute was true.
    /// </summary>
    public string[] GetFTUEPrefabs()
    {
        List<string> ret = new List<string>();
        foreach(System.Collections.Generic.KeyValuePair<string, FPoolEntry> kvp in mEntries)
        {
            if (kvp.Value.FTUERequired)
            {
                ret.Add(kvp.Value.PrefabPath);
            }
        }
        return ret.ToArray();
    }

    public void TryInitializingPools()
    {
        foreach (System.Collections.Generic.KeyValuePair<string, FPoolEntry> kvp in mEntries)
        {
            kvp.Value.InitializePool(this, mPrefabInstances);
        }
    }
}
