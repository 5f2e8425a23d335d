/*
 * Records the atlases referenced while baking 3D nodes. IncrementAtlas notes every atlas in a
 * global set and, while an external tracking item is current, reserves each atlas once on that
 * item by raising its use count. Release lowers those counts and empties the item. Both do nothing
 * while atlas unloading is disabled. ResetAtlasUseCount3d clears the 3D counts of every noted
 * atlas.
 */
using System.Collections.Generic;

public class ExternalAtlasTrackingItem
{
	public Dictionary<FAtlas, bool> mReservedAtlases;

	public void Release()
	{
		if(!FAtlasManager.AtlasUnloadingEnabled) return;

		if (mReservedAtlases != null)
		{
			var itr = mReservedAtlases.GetEnumerator();

			while(itr.MoveNext())
			{
				itr.Current.Key.DecrementUseCount(true);
			}

			mReservedAtlases.Clear();
		}
	}
}

public class F3DTrackerAtlasHelper
{
	public static F3DTracker CurrentlyBakingTopNode = null;

	public static ExternalAtlasTrackingItem CurrentExternalAtlasTrackingItem = null;

	public static Dictionary<FAtlas,bool> mAllReferencedAtlases = new Dictionary<FAtlas,bool>();

	public static void IncrementAtlas(FAtlas atlas)
	{
		if(!FAtlasManager.AtlasUnloadingEnabled) return;

		mAllReferencedAtlases[atlas] = true;

		if (CurrentExternalAtlasTrackingItem != null)
		{	
			if (CurrentExternalAtlasTrackingItem.mReservedAtlases == null)
			{
				CurrentExternalAtlasTrackingItem.mReservedAtlases = new Dictionary<FAtlas, bool>();
			}

			// Reserves each atlas only once per item, so the single decrement in Release balances
			// it.
			if (!CurrentExternalAtlasTrackingItem.mReservedAtlases.ContainsKey(atlas))
			{
				atlas.IncrementUseCount(true);

				CurrentExternalAtlasTrackingItem.mReservedAtlases[atlas] = true;
			}
		}
	}

	public static void ResetAtlasUseCount3d()
	{
		var itr = mAllReferencedAtlases.GetEnumerator();

		while(itr.MoveNext())
		{
			itr.Current.Key.ClearUseCount3D();
		}

		mAllReferencedAtlases.Clear();
	}
}
