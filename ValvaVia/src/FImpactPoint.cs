/*
 * Marks a spot on an object that can be hit from chosen sides; on damage it spawns gibs and the
 * named impact effect at its own position.
 */
using UnityEngine;

public class FImpactPoint : MonoBehaviour
{
	public bool Front;

	public bool Back;

	public bool Left;

	public bool Right;

	public FGibInfo GibInfo;

	public string ImpactFX;

	/// <summary>
	/// Each flag accepts one incoming direction: Front matches South, Back North, Left West and
	/// Right East.
	/// </summary>
	public bool IsValidForDirection(Cardinal incomingDirection)
	{
		if (Front && incomingDirection == Cardinal.South)
		{
			return true;
		}
		if (Back && incomingDirection == Cardinal.North)
		{
			return true;
		}
		if (Left && incomingDirection == Cardinal.West)
		{
			return true;
		}
		if (Right && incomingDirection == Cardinal.East)
		{
			return true;
		}
		return false;
	}

	public void TookDamage()
	{
		GibInfo.SpawnGibs(base.gameObject, null, base.transform.forward);
		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(ImpactFX);
		if (impactEffect != null)
		{
			impactEffect.SpawnAtPosition(base.transform.position);
		}
	}
}
