using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FAnim2DDefManager
{
	public const string cXmlFilename = "Data/AnimDefs";
	
	// Filled in by the DefManager
	protected static Dictionary<string, int> mAnimTypeIDs = new Dictionary<string, int>();
	protected static Dictionary<int, string> mAnimReverseTypeIDs = new Dictionary<int, string>();

	protected static Dictionary<string, FAnim2DDef> mAnimDefs = new Dictionary<string, FAnim2DDef>();
	
	public static string mCurrentXmlData;
	
	public static byte[] mXmlHash;
	public static byte[] mCanonicalXmlHash;

	public static string FullFilename
	{
		get
		{
			return Application.dataPath + @"/Resources/" + cXmlFilename + ".xml";
		}
	}

	public static Material DefaultSpriteMaterial;

	static FAnim2DDefManager()
	{
		DefaultSpriteMaterial = FAssetBundleManager.Get<Material>("Materials/SpriteOutline");

		SetupCanonicalTypes();
	}

	protected static void SetupCanonicalTypes()
	{
		// Load all the animation types first, since other classes depend on it for static xml loading.
		
		foreach (string anim in System.Enum.GetNames(typeof(AnimTypes)))
		{
			GetOrCreateAnimTypeID(anim);
		}
	}

	protected static void Clear()
	{
		mAnimTypeIDs.Clear();
		mAnimReverseTypeIDs.Clear();
		mAnimDefs.Clear();

		SetupCanonicalTypes();
	}

	public static bool Init(bool canonicalFileChanged = false)
	{
		// Skips reloading when the current hash already matches the canonical file's hash. Once
		// data restored by LoadData has changed mXmlHash, the canonical file is loaded again.
		if (!canonicalFileChanged &&
			mXmlHash != null &&
			mCanonicalXmlHash.CompareByteArrays(mXmlHash))
		{
			// Up to date. No worries.
			return true;
		}

		XmlElement root = FUtil.LoadXmlAsset(cXmlFilename, ref mCanonicalXmlHash);

		if (root == null)
		{
			return false;
		}

		mXmlHash = mCanonicalXmlHash;
		mCurrentXmlData = null;

		return LoadXml(root);
	}

	public static bool LoadXml(XmlElement root)
	{
		// Clear also resets the type IDs, so IDs that are not canonical are assigned again in the
		// order this XML lists them.
		Clear();

		foreach (System.Xml.XmlNode xmlDef in root.ChildNodes)
		{
			if (xmlDef.NodeType != XmlNodeType.Element)
				continue;
			
			FAnim2DDef def = new FAnim2DDef(DefaultSpriteMaterial);

			if (def.LoadXml(xmlDef as XmlElement))
			{
				// A def loaded later with the same Name makes Dictionary.Add throw.
				mAnimDefs.Add(def.Name, def);
			}
		}

		return true;
	}

	public static FAnim2DDef GetAnimDef(string name)
	{
		if (name == null)
		{
			return null;
		}

		FAnim2DDef def;
		
		if (!mAnimDefs.TryGetValue(name, out def))
		{
			return null;
		}
		
		return def;
	}


	public static int GetAnimTypeID(string name)
	{
		if (name == null)
		{
			return -1;
		}
		
		if (name.Length == 0)
		{
			return -1;
		}
		
		int result = -1;
		
		if (mAnimTypeIDs.TryGetValue(name, out result))
		{
			return result;
		}
		
		return -1;
	}
	
	public static int GetOrCreateAnimTypeID(string name)
	{
		if (name == null)
		{
			return -1;
		}
		
		if (name.Length == 0)
		{
			return -1;
		}
		
		int result = -1;
		
		if (mAnimTypeIDs.TryGetValue(name, out result))
		{
			return result;
		}
		
		// The new ID equals the current count, which keeps IDs contiguous from 0 as long as
		// nothing is removed singly.
		int newType = mAnimTypeIDs.Count;

		mAnimTypeIDs.Add (name, newType);
		mAnimReverseTypeIDs.Add(newType, name);

		return newType;
	}
	
	public static string GetAnimTypeByID(int typeID)
	{
		string result = "";
		
		if(mAnimReverseTypeIDs.TryGetValue(typeID, out result))
		{
			return result;
		}
		
		return "";
	}

	public static void SaveData(FBinWriter writer)
	{
		writer.BeginChunk("AnimDefs xml");

		// We could load from file, but most likely we're creating this since we know it is out
		// of date. Don't require a loading a file. Note that we could double-check that it's the
		// same to optimize but it is really not worth the effort.

		string xmlData;

		// When mCurrentXmlData is null, the data comes from the canonical file, so the saved hash
		// and text correspond to what is loaded.
		if (mCurrentXmlData == null)
		{
			xmlData = FUtil.LoadTextAsset(cXmlFilename);
		}
		else
		{
			xmlData = mCurrentXmlData;
		}

		writer.Write(mXmlHash, true);
		writer.Write(xmlData);

		writer.EndChunk("AnimDefs xml");
	}
	
	public static void LoadData(FBinReader reader)
	{
		try
		{
			if (!reader.BeginChunk("AnimDefs xml", true))
			{
				throw new IOException();
			}
			
			byte[] thisHash = reader.ReadByteArray();

			// When the hashes match, the defs already loaded are kept and the stored text is
			// skipped.
			if(thisHash.CompareByteArrays(mXmlHash))
			{
				// Up to date. No worries.
				reader.SkipRestOfChunk("AnimDefs xml", true);
				return;
			}
			
			mXmlHash = thisHash;	// Store the latest hash. We'll either reload or we're loading this verison, so both equal the latest.
			mCurrentXmlData = reader.ReadString();

			XmlElement root = FCoreUtil.LoadXmlString(mCurrentXmlData);

			if (root == null)
			{
				throw new IOException();
			}

			if (!LoadXml(root))
			{
				throw new IOException();
			}

			if (!reader.EndChunk("AnimDefs xml", true))
			{
				throw new IOException();
			}
		}
		catch
		{
			RevertToCanonicalData();
			throw;
		}
	}
	
	public static void RevertToCanonicalData()
	{
		Init();
	}
	
};
