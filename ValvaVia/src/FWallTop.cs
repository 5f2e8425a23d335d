using UnityEngine;

/// <summary>
/// The top of a wall tile: a copy of the tile's floor sprite raised by the proto's wall top offset
/// (in pixels) and sorted at the wall's base, so it draws over units standing behind the wall.
/// </summary>
public class FWallTop
{
	protected const float cPixelsPerUnit = 64.0f;

	protected FTile mTile;
	protected GameObject mGO;

	public FWallTop(FTile tile)
	{
		mTile = tile;
	}

	/// <summary>
	/// Does nothing for a tile without a GameObject or floor sprite.
	/// </summary>
	public void Setup(int offset)
	{
		if (mTile.GO == null)
		{
			return;
		}
		SpriteRenderer floor = mTile.GO.GetComponent<SpriteRenderer>();
		if (floor == null || floor.sprite == null)
		{
			return;
		}

		mGO = new GameObject("WallTop");
		mGO.transform.parent = mTile.GO.transform;
		mGO.transform.localPosition = new Vector3(0.0f, offset / cPixelsPerUnit, 0.0f);

		SpriteRenderer spr = mGO.AddComponent<SpriteRenderer>();
		spr.sprite = floor.sprite;
		spr.sharedMaterial = floor.sharedMaterial;
		spr.color = floor.color;
		spr.sortingOrder = FWorld.SortingOrderForPos(mTile.GO.transform.position);
	}
}
