/*
 * Caches FAnimation frame lists per unit name and per entry-and-section key, loading sprites from
 * Resources the first time one is requested. Each request, cached or not, adds one to the unit's
 * usage count. ClearLeastUsedUnits drops the units with the lowest counts until at most 20 remain,
 * then resets all counts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FAnimationManager
{
	private static Dictionary<string, Dictionary<string, FAnimation>> mAnimations = new Dictionary<string, Dictionary<string, FAnimation>>();

	private static Dictionary<string, int> mUnitUsages = new Dictionary<string, int>();

	public static FAnimation GetOrCreateAnimation(string unitName, FAnim2DEntry animEntry, int section)
	{
		Dictionary<string, FAnimation> orCreateUnitDict = GetOrCreateUnitDict(unitName);
		// Key example: entry "Walk" in section 1 becomes "Walk_1".
		string key = $"{animEntry.Name}_{section}";
		if (!orCreateUnitDict.ContainsKey(key))
		{
			Sprite[] sprites;
			// Section 0 loads the plain sheet plus an optional second sheet appended after it, and
			// falls back to the "_0" sheet when both are empty; other sections load only the
			// suffixed sheet.
			if (section == 0)
			{
				sprites = Resources.LoadAll<Sprite>($"SpriteSheets/{unitName}/{animEntry.SpriteSheet}").ToArray();
				if (!string.IsNullOrEmpty(animEntry.SecondSpriteSheet))
				{
					Sprite[] second = Resources.LoadAll<Sprite>($"SpriteSheets/{unitName}/{animEntry.SecondSpriteSheet}").ToArray();
					sprites = ((IEnumerable<Sprite>)sprites).Concat((IEnumerable<Sprite>)second).ToArray();
				}
				if (sprites.Length == 0)
				{
					sprites = Resources.LoadAll<Sprite>($"SpriteSheets/{unitName}/{animEntry.SpriteSheet}_{section}").ToArray();
				}
			}
			else
			{
				sprites = Resources.LoadAll<Sprite>($"SpriteSheets/{unitName}/{animEntry.SpriteSheet}_{section}").ToArray();
			}
			List<Sprite> list = new List<Sprite>();
			if (sprites.Length != 0)
			{
				// A FrameStart or FrameEnd of -1 means the first or last sprite. Example: 10
				// sprites, start -1, end 3, Loops 2 gives frames 0 to 3 twice, eight in all;
				// Reversed walks each copy from end to start.
				int num = ((animEntry.FrameStart > -1) ? animEntry.FrameStart : 0);
				int num2 = ((animEntry.FrameEnd > -1) ? animEntry.FrameEnd : (sprites.Length - 1));
				for (int i = 0; i < animEntry.Loops; i++)
				{
					if (animEntry.Reversed)
					{
						for (int num3 = num2; num3 >= num; num3--)
						{
							list.Add(sprites[num3]);
						}
					}
					else
					{
						for (int j = num; j <= num2; j++)
						{
							list.Add(sprites[j]);
						}
					}
				}
				// Tag frames on the shared entry are clamped to the built list's range.
				animEntry.ClampTagFrames(0, list.Count - 1);
			}
			// Stored even when no sprites were found, as a zero-frame animation that later calls
			// return without reloading.
			orCreateUnitDict[key] = new FAnimation(animEntry.Name, list.ToArray(), animEntry);
		}
		if (!mUnitUsages.ContainsKey(unitName))
		{
			mUnitUsages.Add(unitName, 0);
		}
		mUnitUsages[unitName]++;
		return orCreateUnitDict[key];
	}

	public static void ClearLeastUsedUnits()
	{
		// Units with no recorded count sort as 0 and are evicted first.
		List<KeyValuePair<string, int>> list = mAnimations.Keys.Select((string k) => new KeyValuePair<string, int>(k, mUnitUsages.ContainsKey(k) ? mUnitUsages[k] : 0)).OrderBy((KeyValuePair<string, int> u) => u.Value).ToList();
		while (mAnimations.Count > 20)
		{
			string key = list.ElementAt(0).Key;
			mAnimations.Remove(key);
			mUnitUsages.Remove(key);
			list.RemoveAt(0);
		}
		mUnitUsages = new Dictionary<string, int>();
	}

	public static FAnimation GetAnimation(string unitName, string anim, int section)
	{
		if (!HasAnimation(unitName, anim, section))
		{
			return null;
		}
		Dictionary<string, FAnimation> orCreateUnitDict = GetOrCreateUnitDict(unitName);
		// For section 0 a bare anim key is tried before the suffixed one.
		if (section == 0)
		{
			if (orCreateUnitDict.ContainsKey(anim))
			{
				return orCreateUnitDict[anim];
			}
			return orCreateUnitDict[$"{anim}_{section}"];
		}
		return orCreateUnitDict[$"{anim}_{section}"];
	}

	private static Dictionary<string, FAnimation> GetOrCreateUnitDict(string unitName)
	{
		if (!mAnimations.ContainsKey(unitName))
		{
			mAnimations[unitName] = new Dictionary<string, FAnimation>();
		}
		return mAnimations[unitName];
	}

	public static bool HasAnimation(string unitName, string anim, int section)
	{
		// Only looks up, without creating the unit dictionary.
		if (!mAnimations.ContainsKey(unitName))
		{
			return false;
		}
		if (!mAnimations[unitName].ContainsKey(anim) && !mAnimations[unitName].ContainsKey($"{anim}_{section}"))
		{
			return false;
		}
		return true;
	}

	public static void Clear()
	{
		mAnimations.Clear();
		mUnitUsages.Clear();
	}
}
