/*
 * Holds one asset bundle's local file, SHA-1 hashes and load state.
 * PreLoadBundleFromLocalFileAsync starts one async load. LoadBundleFromLocalFileAsync's result is
 * taken up by LoadBundleFromLocalFile, which falls back to a synchronous load. A successful load
 * maps each asset name in the bundle to this bundle in a shared dictionary.
 * LoadExistingHashIfPossible reads a cached hash from a sidecar file, or else hashes the file and
 * writes that cache.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System;

public class FAssetBundleEntry
{
	public int Phase = -1;
	
	public string Name;
	public string Url;
	public string LocalFilename;
	public byte[] Sha1;
	public byte[] ExistingFileSha1;

	public long FileSize;

	public bool AlwaysStream;
	public AssetBundle Bundle;

	public bool DontPreload;
	public bool FileDownloaded;
	/// <summary>
	/// Starts true and is cleared only at the end of a successful load.
	/// </summary>
	public bool Unloaded = true;
	public bool BundleKnownGood;
	public bool DelayLoading;
	public bool ExistingHashFoundThisSession;
	public AssetBundleCreateRequest mBundleRequest;

	/// <summary>
	/// Filled only when FConfigCore.AssetBundleUnloading is on, and cleared on each successful
	/// load.
	/// </summary>
	public List<string> mStrippedNames = new List<string>();
	
	/// <summary>
	/// For example, "ui.bundle" gives "ui.bundle.hash".
	/// </summary>
	public string HashFilename { get { return LocalFilename + ".hash"; } }
	public string Sha1String { get { return FCoreUtil.HexString(Sha1); } }

	public AssetBundleCreateRequest PreLoadBundleFromLocalFileAsync()
	{
		// Repeated calls return the same request, so the file is opened only once.
		if (mBundleRequest != null)
		{
			return mBundleRequest;
		}

		mBundleRequest = AssetBundle.LoadFromFileAsync(LocalFilename);
		return mBundleRequest;
	}
	
	public bool LoadBundleFromLocalFile(Dictionary<string, AssetBundle> assetPathToBundleMap, Dictionary<string, string> sceneNameMap, bool forceLoad, bool allowCache = false, string otherPath = "")
	{
		// Unless forced, a DontPreload entry is not opened: it records whether the file is present
		// (or otherPath is given) and reports success with Bundle null.
		if (DontPreload && !forceLoad)
		{
			if (otherPath != "")
			{
				FileDownloaded = true;
			}
			else if (File.Exists(LocalFilename))
			{
				FileDownloaded = true;
			}
			Bundle = null;
			return true;
		}
		
		// A pending async preload is used: reading its bundle waits for it to finish, as the file
		// cannot be loaded a second time while the request holds it. The request is then cleared.
		if (mBundleRequest != null)
		{
			Bundle = mBundleRequest.assetBundle;
			mBundleRequest = null;
		}
		
		if (Bundle == null)
		{
			Bundle = AssetBundle.LoadFromFile(LocalFilename);
		}

		// Both the preload and the synchronous load gave no bundle; no flags change.
		if (Bundle == null)
		{
			return false;
		}
		
		BundleKnownGood = true;
		FileDownloaded = true;
		
		mStrippedNames.Clear();
		
		foreach (string assetNameFromBundle in Bundle.GetAllAssetNames())
		{
			// For example, "assets/ui/icon.png" becomes "ui/icon"; a name already in the map is
			// overwritten by this bundle.
			string assetName = assetNameFromBundle;
			assetName = FCoreUtil.RemovePrefix(assetName, "assets/");
			assetName = Path.ChangeExtension(assetName, null);
			
			assetPathToBundleMap[assetName] = Bundle;
			
			if (FConfigCore.AssetBundleUnloading) 
			{
				mStrippedNames.Add(assetName);
			}
		}
		
		Unloaded = false;
		return true;
	}

	public void LoadExistingHashIfPossible()
	{
		ExistingFileSha1 = null;

		// The cached hash is read only if the bundle file also exists; a read error falls through
		// to hashing.
		if (File.Exists(LocalFilename) && File.Exists(HashFilename))
		{
			try
			{
				ExistingFileSha1 = File.ReadAllBytes(HashFilename);
			}
			catch (System.Exception)
			{
				ExistingFileSha1 = null;
			}
		}

		if (ExistingFileSha1 != null)
		{
			ExistingHashFoundThisSession = true;
			return;
		}

		try
		{
			ExistingFileSha1 = FCoreUtil.SHA1HashFile(LocalFilename);
		}
		catch(System.Exception)
		{
			ExistingFileSha1 = null;
		}

		if (ExistingFileSha1 != null)
		{
			try
			{
				// A write failure is ignored; the hash stays in memory, and the next call will
				// hash the file again.
				File.WriteAllBytes(HashFilename, ExistingFileSha1);
			}
			catch(System.Exception)
			{
			}
		}
	}
}
