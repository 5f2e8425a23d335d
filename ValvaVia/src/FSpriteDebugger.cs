/*
 * Holds debug details about how a sprite was placed: its draw path, tile, offsets, layer and
 * sorting values, all set together by SetData. SpriteName fetches the SpriteRenderer lazily and
 * returns "" when there is no renderer or sprite.
 */
using UnityEngine;

public class FSpriteDebugger : MonoBehaviour {
	public enum SpriteType {
		Floor,
		Decoration,
		Unit,
	}
	public SpriteType DrawPath { get; set; }
	public FPoint2 TilePos { get; set; }
	public float ProtoOffset { get; set; }
	public float InstanceOffset { get; set; }
	public int Layer { get; set; }
	public int SortOrder { get; set; }
	public string SortLayer { get; set; }
	public Vector3 Position { get { return transform.position; } }
	public string SpriteName {
		get {
			if (mRenderer == null) {
				mRenderer = GetComponent<SpriteRenderer>();
			}
			if (mRenderer == null || mRenderer.sprite == null) {
				return "";
			}
			return mRenderer.sprite.name;
		}
	}
	protected SpriteRenderer mRenderer;
	public void SetData(SpriteType path, FPoint2 tilePos, float protoOffset, int sortOrder, float instanceOffset = 0, int layer = 0, string sortLayer = "Default") {
		DrawPath = path;
		TilePos = tilePos;
		ProtoOffset = protoOffset;
		SortOrder = sortOrder;
		InstanceOffset = instanceOffset;
		Layer = layer;
		SortLayer = sortLayer;
	}
}
