/*
 * MonoBehaviour holding animation curves for color channels, local position and local scale, plus
 * a length, with a static table mapping animated property paths to those field names.
 */
using UnityEngine;
using System.Collections.Generic;

public class FAnimToCurveHelper : MonoBehaviour, ISerializationCallbackReceiver
{
	public AnimationCurve ColorR;
	public AnimationCurve ColorG;
	public AnimationCurve ColorB;
	public AnimationCurve ColorA;

	public AnimationCurve PositionX;
	public AnimationCurve PositionY;
	public AnimationCurve PositionZ;

	public AnimationCurve ScaleX;
	public AnimationCurve ScaleY;
	public AnimationCurve ScaleZ;

	public float Length;

	/// <summary>
	/// Maps ten animated property paths (material color channels, local position and scale axes) to
	/// the names of the matching curve fields above.
	/// </summary>
	protected static Dictionary<string, string> sRemapNames = new Dictionary<string, string>()
	{
		{"material._Color.r", "ColorR"},
		{"material._Color.g", "ColorG"},
		{"material._Color.b", "ColorB"},
		{"material._Color.a", "ColorA"},

		{"m_LocalPosition.x", "PositionX"},
		{"m_LocalPosition.y", "PositionY"},
		{"m_LocalPosition.z", "PositionZ"},

		{"m_LocalScale.x", "ScaleX"},
		{"m_LocalScale.y", "ScaleY"},
		{"m_LocalScale.z", "ScaleZ"},
	};

	public void OnAfterDeserialize()
	{
	}

	public void OnBeforeSerialize()
	{
	}
}
