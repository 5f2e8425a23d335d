using UnityEngine;

/// <summary>
/// Layout and texture data of one glyph. Sprite fonts fill it from the font config ("char" lines:
/// position in the font picture, size, offsets from the pen and advance). Dynamic fonts fill it
/// with Init from the Unity glyph, scaled from the size the glyph was rendered at to the size it
/// is shown at. offsetY is measured down from the top of the line to the top of the glyph.
/// </summary>
public class FCharInfo
{
	public char charID;
	public float x;
	public float y;
	public float width;
	public float height;
	public float offsetX;
	public float offsetY;
	public float xadvance;

	public Vector2 uvTopLeft;
	public Vector2 uvTopRight;
	public Vector2 uvBottomRight;
	public Vector2 uvBottomLeft;

	// Shown size over rendered size, for dynamic glyphs; 0 for sprite-font glyphs.
	public float DynamicScaleMult;
	public FFont mFont;

	/// <summary>
	/// Fills this from a Unity glyph rendered at dynamicFontRequestSize, for text shown at
	/// dynamicFontSize. The baseline sits dynamicFontSize below the top of the line.
	/// </summary>
	public void Init(CharacterInfo ci, FFont font, int dynamicFontSize, int dynamicFontRequestSize)
	{
		mFont = font;
		float scale = dynamicFontRequestSize > 0 ? (float)dynamicFontSize / dynamicFontRequestSize : 1f;
		DynamicScaleMult = scale;

		charID = (char)ci.index;
		x = 0;
		y = 0;
		width = ci.glyphWidth * scale;
		height = ci.glyphHeight * scale;
		offsetX = ci.minX * scale;
		offsetY = dynamicFontSize - ci.maxY * scale;
		xadvance = ci.advance * scale;

		uvTopLeft = ci.uvTopLeft;
		uvTopRight = ci.uvTopRight;
		uvBottomRight = ci.uvBottomRight;
		uvBottomLeft = ci.uvBottomLeft;
	}
}
