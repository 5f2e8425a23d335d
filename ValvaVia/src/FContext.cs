/*
 * Provides a pooled, saveable bag of references for one effect or conversation evaluation: world,
 * player, the two fixed units Target and Source, extra units by name, attack info and two ids.
 * Callers Get a context, fill it, and Release it back. Clear resets every field so a reused
 * context carries nothing from the last use. SaveInternal and LoadInternal must keep the same
 * field order.
 */
using System.Collections.Generic;

[SaveVersion(0)]
public class FContext : ISaveRef
{
	/// <summary>
	/// The pool is given Clear as its reset callback, so contexts it hands out start empty.
	/// </summary>
	protected static FObjectPool<FContext> mPool = new FObjectPool<FContext>(null, (context) => { context.Clear(); });

	public const string cTargetName = "Target";
	public const string cSourceName = "Source";

	// Not saving world as in all uses of context we can get the world from elsewhere
	public FWorld World;

	public FPlayer Player;
	public FUnit Target;
	public FUnit Source;
	public Dictionary<string, FUnit> NamedUnits;
	public FAttackInfo AttackInfo;
	public int CameraID = -1;
	public int BuffInstanceID = -1;

	public static FContext Get()
	{
		return mPool.Get();
	}

	public static void Release(FContext context)
	{
		mPool.Release(context);
	}

	public void Release()
	{
		Release(this);
	}

	public void Clear()
	{
		World = null;
		Player = null;
		Target = null;
		Source = null;
		if (NamedUnits != null)
		{
			NamedUnits.Clear();
		}
		AttackInfo = null;
		CameraID = -1;
		BuffInstanceID = -1;
	}

	/// <summary>
	/// "Target" and "Source" always map to the fields, so a NamedUnits entry under those names is
	/// never returned. For other names the dictionary result is returned as is; with no dictionary
	/// the unit is null and false is returned.
	/// </summary>
	public bool TryGetNamedUnit(string contextualName, out FUnit unit)
	{
		switch (contextualName)
		{
			case cTargetName:
				unit = Target;
				break;

			case cSourceName:
				unit = Source;
				break;

			default:
				if (NamedUnits != null)
				{
					return NamedUnits.TryGetValue(contextualName, out unit);
				}
				unit = null;
				break;
		}

		return unit != null;
	}

	public FUnit GetNamedUnit(string contextualName)
	{
		FUnit unit;
		TryGetNamedUnit(contextualName, out unit);
		return unit;
	}

	/// <summary>
	/// The first unit added under a name wins; later adds with that name are ignored.
	/// </summary>
	public void AddNamedUnit(string name, FUnit unit)
	{
		if (NamedUnits == null)
		{
			NamedUnits = new Dictionary<string, FUnit>();
		}
		else if (NamedUnits.ContainsKey(name)) // No dupes!
		{
			return;
		}

		NamedUnits.Add(name, unit);
	}

	public void SaveInternal(FSavegameWriter writer)
	{
		writer.WriteRef(World);
		writer.WriteRef(Player);
		writer.WriteRef(Target);
		writer.WriteRef(Source);
		writer.WriteStringRefDict(NamedUnits);
		writer.WriteRef(AttackInfo);
		writer.Write(CameraID);
		writer.Write(BuffInstanceID);
	}

	public void LoadInternal(FSavegameReader reader)
	{
		World = reader.ReadRef<FWorld>();
		Player = reader.ReadRef<FPlayer>();
		Target = reader.ReadRef<FUnit>();
		Source = reader.ReadRef<FUnit>();
		NamedUnits = reader.ReadStringRefDict<FUnit>();
		AttackInfo = reader.ReadRef<FAttackInfo>();
		CameraID = reader.ReadInt();
		BuffInstanceID = reader.ReadInt();
	}
}
