// Stand-in for the Unity engine: CharacterInfo, the metrics and texture corners of one glyph.
namespace UnityEngine
{
	public struct CharacterInfo
	{
		public int index;
		public int advance;
		public int minX;
		public int maxX;
		public int minY;
		public int maxY;
		public Vector2 uvBottomLeft;
		public Vector2 uvBottomRight;
		public Vector2 uvTopLeft;
		public Vector2 uvTopRight;

		public int glyphWidth { get { return maxX - minX; } }
		public int glyphHeight { get { return maxY - minY; } }
	}
}
