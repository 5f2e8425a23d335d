// Stand-in for GoKit's Go: the tween manager. A hidden GameObject carries it; each frame its
// Update moves every running tween on by Time.deltaTime (times the tween's timeScale) and removes
// finished and killed tweens.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
	public static GoEaseType defaultEaseType = GoEaseType.Linear;
	public static GoDuplicatePropertyRuleType duplicatePropertyRule = GoDuplicatePropertyRuleType.None;

	static Go sInstance;
	readonly List<AbstractGoTween> mTweens = new List<AbstractGoTween>();

	public static Go instance
	{
		get
		{
			if (sInstance == null)
			{
				GameObject holder = new GameObject("GoKit Tween Manager");
				holder.hideFlags = HideFlags.HideInHierarchy;
				sInstance = holder.AddComponent<Go>();
				DontDestroyOnLoad(holder);
			}
			return sInstance;
		}
	}

	void Update()
	{
		if (mTweens.Count == 0)
			return;

		float deltaTime = Time.deltaTime;
		foreach (AbstractGoTween tween in mTweens.ToArray())
		{
			if (tween.state == GoTweenState.Destroyed)
			{
				mTweens.Remove(tween);
				continue;
			}
			if (tween.state != GoTweenState.Running)
				continue;
			if (tween.update(deltaTime * tween.timeScale))
				mTweens.Remove(tween);
		}
	}

	/// <summary>Makes a tween of the target's properties to the config's values and starts it.</summary>
	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	/// <summary>
	/// Starts the tween. Under RemoveRunningProperty, running tweens of the same target give up
	/// the properties the new tween drives (they still run out their time and complete).
	/// </summary>
	public static void addTween(AbstractGoTween tween)
	{
		List<AbstractGoTween> tweens = instance.mTweens;
		if (tweens.Contains(tween) || tween.state == GoTweenState.Destroyed)
			return;

		GoTween goTween = tween as GoTween;
		if (goTween != null && duplicatePropertyRule != GoDuplicatePropertyRuleType.None)
		{
			foreach (GoTween running in tweensWithTarget(goTween.target))
			{
				foreach (AbstractTweenProperty prop in goTween.allTweenProperties())
				{
					if (!running.containsTweenProperty(prop))
						continue;
					foreach (AbstractTweenProperty old in running.allTweenProperties())
					{
						if (old.drivesSameProperty(prop))
							running.removeTweenProperty(old);
					}
				}
			}
		}

		tweens.Add(tween);
	}

	public static bool removeTween(AbstractGoTween tween)
	{
		return sInstance != null && sInstance.mTweens.Remove(tween);
	}

	public static List<GoTween> tweensWithTarget(object target)
	{
		List<GoTween> found = new List<GoTween>();
		if (sInstance == null)
			return found;
		foreach (AbstractGoTween tween in sInstance.mTweens)
		{
			GoTween goTween = tween as GoTween;
			if (goTween != null && goTween.state != GoTweenState.Destroyed && ReferenceEquals(goTween.target, target))
				found.Add(goTween);
		}
		return found;
	}

	/// <summary>Kills every tween of this target; their complete handlers do not fire.</summary>
	public static void killAllTweensWithTarget(object target)
	{
		foreach (GoTween tween in tweensWithTarget(target))
			tween.destroy();
	}

	/// <summary>Kills every tween of any kind that drives this target.</summary>
	public static void killAllAbstractTweensWithTarget(object target)
	{
		killAllTweensWithTarget(target);
	}
}
