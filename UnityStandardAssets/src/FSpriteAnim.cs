/*
 * Loads named sprite animations from XML, each a duration plus an ordered list of frames that
 * point to atlas elements. Playback time is mapped to a frame by wrapping it into the duration and
 * scaling it across the frame list.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FSpriteAnimFrame
{
	public FAtlasElement Element;

	public bool LoadXml(XmlElement xmlRoot)
	{
		string attribute = xmlRoot.GetAttribute("Element");
		if (string.IsNullOrEmpty(attribute))
		{
			return false;
		}
		Element = Futile.AtlasManager.GetElementWithName(attribute, true);
		if (Element == null)
		{
			return false;
		}
		return true;
	}
}
public class FSpriteAnim
{
	public List<FSpriteAnimFrame> Frames = new List<FSpriteAnimFrame>();

	public string Name;

	protected float mDuration;

	protected float mRecipDuration;

	public float Duration
	{
		get
		{
			return mDuration;
		}
		set
		{
			// Clamped to at least 0.01 so the reciprocal stays finite.
			mDuration = Mathf.Max(value, 0.01f);
			mRecipDuration = 1f / mDuration;
		}
	}

	public float RecipDuration => mRecipDuration;

	public bool LoadXml(XmlElement xmlRoot)
	{
		Name = xmlRoot.GetAttribute("Name");
		if (string.IsNullOrEmpty(Name))
		{
			return false;
		}
		if (!xmlRoot.GetAttrib("Duration", ref mDuration))
		{
			return false;
		}
		// Assigning through the property applies the clamp and computes mRecipDuration for the
		// value GetAttrib just read.
		Duration = mDuration;
		bool result = true;
		foreach (XmlNode childNode in xmlRoot.ChildNodes)
		{
			if (childNode.NodeType != XmlNodeType.Element || childNode.Name != "Frame")
			{
				continue;
			}
			FSpriteAnimFrame fSpriteAnimFrame = new FSpriteAnimFrame();
			if (fSpriteAnimFrame.LoadXml(childNode as XmlElement))
			{
				Frames.Add(fSpriteAnimFrame);
			}
			else
			{
				// A bad frame marks the load as failed, but the remaining frames are still read.
				result = false;
			}
		}
		return result;
	}

	public float GetWrappedTime(float unwrappedTime)
	{
		return unwrappedTime % Duration;
	}

	public int GetFrameIndexForWrappedTime(float wrappedTime)
	{
		// Scales 0..Duration onto 0..Count-1 and rounds. With 5 frames and Duration 2, time 0.9
		// gives 0.9*0.5*4 = 1.8, which is frame 2. The first and last frames each cover half the
		// span of the others.
		return (int)Mathf.Round(wrappedTime * mRecipDuration * (float)(Frames.Count - 1));
	}

	public FSpriteAnimFrame GetFrameForTime(float t)
	{
		int frameIndexForWrappedTime = GetFrameIndexForWrappedTime(GetWrappedTime(t));
		return Frames[frameIndexForWrappedTime];
	}
}
