/*
 * Holds one candidate action on a board tile: its kind, tile, target id and power name, plus an
 * optional indicator GameObject. The indicator is tinted through _Xform2 and faded through its
 * alpha. RemoveIndicator hands it back to FApp.PrefabPool, either at once or after a fade.
 */
using System;
using UnityEngine;

public class FPotentialAction
{
	/// <summary>
	/// Each kind except None has a Taken twin. The Is* properties group a kind with its twin, and
	/// IsTaken is true for any Taken value whatever the kind.
	/// </summary>
	public enum Types
	{
		None,
		Move,
		MoveTaken,
		Power,
		PowerTaken,
		PowerAlly,
		PowerAllyTaken,
		Summon,
		SummonTaken,
		Empty,
		EmptyTaken
	}

	protected Types             mType = Types.None;
	public Types                Type { 
		get {
			return mType; 	
		}
		set {
			mType = value;
		}
	}
	public bool                 IsMove { get { return (mType == Types.Move || mType == Types.MoveTaken); } }
	public bool                 IsPower { get { return (mType == Types.Power || mType == Types.PowerTaken || mType == Types.PowerAlly || mType == Types.PowerAllyTaken); } }
	public bool                 IsSummon { get { return (mType == Types.Summon || mType == Types.SummonTaken); } }
	public bool                 IsEmpty { get { return (mType == Types.Empty || mType == Types.EmptyTaken); } }

	public bool                 IsTaken { 
		get {
			return (mType == Types.MoveTaken || mType == Types.PowerTaken || mType == Types.PowerAllyTaken || mType == Types.EmptyTaken || mType == Types.SummonTaken ); 
		} 
	}

	protected FPoint2           mTile = FPoint2.zero;
	public FPoint2              Tile { 
		get { return mTile; } 
		set { mTile = value; }
	}
	protected GameObject        mIndicator = null;
	public GameObject           Indicator { get { return mIndicator; } }
	protected int               mTargetID = -1;
	public int                  TargetID {
		get { return mTargetID; }
		set { mTargetID = value; } 
	}
	protected string            mPowerName = "";
	public string               PowerName {
		get { return mPowerName; }
		set { mPowerName = value; } 
	}

	public string FadeOutPrefab = null;
	public Color Xform2Color;
	
	
	public float                IndicatorAlpha
	{
		get
		{
			// With no indicator, or when the _Color lookup returns no value, the alpha reads as
			// fully opaque 1.0.
			if (Indicator == null) return 1.0f;
			Color? c = Indicator.GetMaterialColorRecursive("_Color", true);
			if (!c.HasValue)
				return 1.0f;
			return c.Value.a;
		}
		set
		{
			if (Indicator == null)
				return;
			
			Indicator.SetAlphaRecursive(value, true, true);
		}
	}
	
	/// <summary>
	/// The color is kept in Xform2Color so that a fade-out replacement created later in
	/// RemoveIndicator can be given the same tint.
	/// </summary>
	public void  SetIndicator(GameObject indicator, Color xform2Color)
	{
		mIndicator = indicator;
		Xform2Color = xform2Color;
		UpdateXform2();
	}
	
	protected void UpdateXform2()
	{
		if (mIndicator == null)
		return;

		mIndicator.SetMaterialColorRecursive("_Xform2", Xform2Color);
	}
	
	public void RemoveIndicator(float fadeTime)
	{
		if (mIndicator == null)
		return;

		// Any fadeTime below FMath.Epsilon, including zero or negative values, releases the
		// indicator at once with no fade.
		if (fadeTime < FMath.Epsilon)
		{
			FApp.PrefabPool.ReleaseObject(Indicator);
			mIndicator = null;
			return;
		}
		
		// We support a fadeout specialty indicator, so if we have one, we'll spawn that and switch from our current
		// to the fadeout and then continue and fade the fadeout
		if (FadeOutPrefab != null)
		{
			// The position is read before the release so the replacement can be placed where the
			// old indicator stood.
			Vector3 oldPos = mIndicator.transform.position;
			FApp.PrefabPool.ReleaseObject(Indicator);
			
			GameObject cloned = FApp.PrefabPool.GetObject(FadeOutPrefab);
			if (cloned != null)
			{
				mIndicator = null;
				mIndicator = cloned;
				mIndicator.transform.position = oldPos;
				UpdateXform2();
			}
			else
			{
				// The old indicator is already released here, so the reference is cleared and no
				// fade runs.
				mIndicator = null;
				return;
			}
		}

		// The fade's callback returns the object to the pool. Clearing mIndicator right away ends
		// this action's hold on it, so IndicatorAlpha then reads 1.0.
		mIndicator.FadeLifespan(0.0f, fadeTime, 0.0f, false, null, delegate(GameObject x) { FApp.PrefabPool.ReleaseObject(x); });
		mIndicator = null;
	}
}
