/*
 * Plays one sound set when a collision is fast enough, picking the entry with the highest
 * threshold the impact speed reaches, and allows at most one sound per 0.2 seconds of real time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FImpactSound : MonoBehaviour
{
	public List<FImpactSoundInfo> ImpactSoundInfos;

	protected const float cMinTimeBetweenSounds = 0.2f;

	protected float mLastPlayedTime = float.MinValue;

	private void Start()
	{
		// Sorts by descending MinImpactSpeed so the first match in OnCollisionEnter is the highest
		// threshold met.
		ImpactSoundInfos.Sort((FImpactSoundInfo x, FImpactSoundInfo y) => y.MinImpactSpeed.CompareTo(x.MinImpactSpeed));
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (Time.realtimeSinceStartup - mLastPlayedTime < 0.2f)
		{
			return;
		}
		float magnitude = collision.relativeVelocity.magnitude;
		foreach (FImpactSoundInfo impactSoundInfo in ImpactSoundInfos)
		{
			if (magnitude >= impactSoundInfo.MinImpactSpeed)
			{
				FApp.SoundManager.PlaySoundSetAtPoint(impactSoundInfo.SoundSetName, base.transform.position);
				mLastPlayedTime = Time.realtimeSinceStartup;
				break;
			}
		}
	}
}
