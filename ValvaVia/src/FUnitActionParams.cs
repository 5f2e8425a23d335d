using System.Xml;
using TorneVik;

/// <summary>
/// Base settings for unit actions, loaded from XML or defaults and copied per use.
/// </summary>
[SaveVersion(0)]
public class FUnitActionParams : ISaveRef
{
	public string Name { get; protected set; }

	//Called when using default values.
	public FUnitActionParams()
	{
		Name = "";
	}

	public virtual void LoadDefault()
	{
		Name = "Default";
	}

	public virtual bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", "");
		// An element without a Name attribute, or with an empty one, is rejected.
		if (Name == "")
			return false;

		return true;
	}

	/// <summary>
	/// Subclasses with their own fields override this and DeepCopyData together so copies keep
	/// their type and data.
	/// </summary>
	public virtual FUnitActionParams DeepCopy()
	{
		//if you have params, override and return your version, with that
		//  version also overriding this function
		FUnitActionParams e = new FUnitActionParams();
		DeepCopyData(e);

		return e;
	}

	protected virtual void DeepCopyData(FUnitActionParams e)
	{
		e.Name = Name;
	}

	public virtual void LoadInternal(FSavegameReader reader)
	{
	}

	public virtual void SaveInternal(FSavegameWriter writer)
	{
	}

	public static void CreateFromXml(XmlElement root)
	{
	}
}
