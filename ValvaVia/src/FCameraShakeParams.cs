/*
 * Holds a camera shake's duration, frequency and magnitude read from XML attributes, and hands
 * them with a position to the world's camera shake whenever a world exists.
 */
using System.Xml;
using UnityEngine;

public class FCameraShakeParams
{
	protected float mDuration;

	protected float mFrequency = 1f;

	protected float mMagnitude;

	public bool LoadXml(XmlElement root)
	{
		// Each attribute falls back to the current field value, so missing attributes keep the
		// defaults: zero duration and magnitude, frequency 1.
		mDuration = root.GetAttrib("Duration", mDuration);
		mFrequency = root.GetAttrib("Frequency", mFrequency);
		mMagnitude = root.GetAttrib("Magnitude", mMagnitude);
		return true;
	}

	public void Apply(Vector3 position)
	{
		if (FApp.World != null)
		{
			FApp.World.ShakeCamera(position, mDuration, mFrequency, mMagnitude);
		}
	}
}
