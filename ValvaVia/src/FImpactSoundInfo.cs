/*
 * Pairs a sound set name with the minimum relative impact speed that plays it.
 */
using System;
using UnityEngine;

[Serializable]
public class FImpactSoundInfo
{
	public string SoundSetName;

	public float MinImpactSpeed = 1f;
}
