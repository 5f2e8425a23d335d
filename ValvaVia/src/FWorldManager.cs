/*
 * Reads a world list from XML into a dictionary of FProtoWorld keyed by world name, and keeps the
 * name given by any Default element. LoadWorlds then initializes those worlds in batches across
 * calls, with mLoadedWorldCount tracking progress between them, so LoadXml must run first.
 * GetProtoWorld looks worlds up by name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Linq;
using UnityEngine;

public class FWorldManager
{
	public Dictionary<string, FProtoWorld> ProtoWorlds
	{
		get { return mProtoWorlds; }
	}

	protected Dictionary<string, FProtoWorld> mProtoWorlds = new Dictionary<string, FProtoWorld>();
	protected string mFilename;
	protected int mNextWorldID = 0;
	protected int mLoadedWorldCount = 0;
	protected Material mBlitMat = null;

	public string DefaultWorldName
	{
		get;
		protected set;
	}

	public static FWorldManager CreateFromFile(string filename)
	{
		FWorldManager rval = new FWorldManager();
		rval.LoadXml(filename);
		return rval;
	}

	public bool LoadXml(string filename)
	{
		mFilename = filename;
		mBlitMat = Resources.Load<Material>("Materials/BlitMat");


		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null)
		{
			return false;
		}

		return LoadXml(root);
	}

	public bool LoadXml(XmlElement root)
	{
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.NodeType == XmlNodeType.Element)
			{
				XmlElement element = node as XmlElement;
				if(element.Name == "World")
				{
					FProtoWorld protoWorld = new FProtoWorld();
					// The id is taken before LoadXml runs, so a world that fails to load still
					// uses up an id.
					int id = mNextWorldID++;
					if(protoWorld.LoadXml(element, id))
					{
						// Dictionary.Add throws if two worlds share a name.
						mProtoWorlds.Add(protoWorld.Name, protoWorld);
					}
				}
				else if(element.Name == "Default")
				{
					DefaultWorldName = element.GetAttrib("Name", DefaultWorldName);
				}
			}
		}

		return true;
	}

	public IEnumerator LoadWorlds(int count)
	{
		if(mProtoWorlds == null || mProtoWorlds.Count == 0)
		{
			yield break;
		}

		// Example: six worlds, count 4 gives indices 0 to 3, then 4 and 5 on the next call, where
		// Count stops the loop.
		for(int i = mLoadedWorldCount; 
			i < mLoadedWorldCount + count && 
			i < mProtoWorlds.Count; 
			i++)
		{
			mProtoWorlds.ElementAt(i).Value.Init();
		}

		// This grows by the full count even when fewer worlds remained.
		mLoadedWorldCount += count;
	}

	public FProtoWorld GetProtoWorld(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}
		
		if(mProtoWorlds.ContainsKey(name))
		{
			return mProtoWorlds[name];
		}

		// Try the lower case version of the world name
		string tryLowerName = name.ToLowerInvariant();
		// If no exact key matches, the names are scanned ignoring case, and the first match is
		// returned.
		foreach(var pair in mProtoWorlds)
		{
			if(pair.Key.ToLowerInvariant() == tryLowerName)
			{
				return pair.Value;
			}
		}

		return null;
	}
}
