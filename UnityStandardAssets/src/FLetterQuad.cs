/*
 * Holds one glyph or inline image as a screen quad. CalculateVectors turns the stored rect plus an
 * offset into four corner positions, and pooled instances are partly reset with ResetDefaults
 * before they are reused.
 */
using UnityEngine;

public class FLetterQuad
{
	public FCharInfo charInfo;

	public Rect rect;

	public Vector2 topLeft;

	public Vector2 topRight;

	public Vector2 bottomRight;

	public Vector2 bottomLeft;

	public Vector2 uvTopLeft;

	public Vector2 uvTopRight;

	public Vector2 uvBottomRight;

	public Vector2 uvBottomLeft;

	public float rotation;

	public FShader shader;

	public bool IsImage;

	public float trimLeftNormalized;

	public float trimBottomNormalized;

	public float trimWidthNormalized;

	public float trimHeightNormalized;

	/// <summary>
	/// Midpoint of the bottom-left and top-right corners, so it only has meaning after
	/// CalculateVectors has run.
	/// </summary>
	public Vector2 Center => new Vector2(0.5f * (bottomLeft.x + topRight.x), 0.5f * (bottomLeft.y + topRight.y));

	public void CalculateVectors(float offsetX, float offsetY, float textScale)
	{
		float num = 0f;
		float num2 = 0f;
		// For images the quad shrinks to the trimmed part of the rect. For example, rect x=10, w=8
		// with offsetX 100, trimLeft 0.25 and trimWidth 0.5 gives left 112 and right 116, a width
		// of 8*0.5.
		if (IsImage)
		{
			offsetX += rect.width * trimLeftNormalized;
			offsetY += rect.height * trimBottomNormalized;
			num = (0f - rect.width) * (1f - trimWidthNormalized);
			num2 = (0f - rect.height) * (1f - trimHeightNormalized);
		}
		float num3 = rect.xMin + offsetX;
		float num4 = rect.xMax + offsetX + num;
		float num5 = rect.yMax + offsetY + num2;
		float num6 = rect.yMin + offsetY;
		topLeft.x = num3;
		topLeft.y = num5;
		topRight.x = num4;
		topRight.y = num5;
		bottomRight.x = num4;
		bottomRight.y = num6;
		bottomLeft.x = num3;
		bottomLeft.y = num6;
	}

	/// <summary>
	/// Clears only these three fields. Rect, corners, uvs and trims keep their old values until the
	/// next user overwrites them.
	/// </summary>
	public void ResetDefaults()
	{
		IsImage = false;
		rotation = 0f;
		shader = null;
	}
}
