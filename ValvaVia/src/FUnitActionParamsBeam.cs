/*
 * Holds the settings for a beam unit action: four animation names, a break-damage threshold with
 * OnBreak effects, OnStart effects, obstruction-ignore tags, a prefab name, an interruptible flag
 * and a sticky range. The constructor sets every default. LoadXml then overrides those defaults
 * from attributes and from OnBreak and OnStart child elements. DeepCopy builds a fresh instance
 * and copies the base data first, then the beam data. A save stores only Name. Loading looks that
 * name up in FUnitActionParamsManager, falling back to the "Beam" type default, and copies the
 * template's values back into this instance.
 */
using System.Xml;

[SaveVersion(1)]
public class FUnitActionParamsBeam : FUnitActionParams
{
	public int CastNumber { get; protected set; } = 0;

	public string BeamIdleAnim { get; protected set; }
	public string BeamStartAnim { get; protected set; }
	public string BeamCompleteAnim { get; protected set; }

	public string BeamBreakAnim { get; protected set; }
	public float BreakDamage { get; protected set; } = float.MaxValue;
	public FEffectList OnBreak { get; protected set; } = null;

	public FEffectList OnStart { get; protected set; } = null;

	public FTargetTags ObstructIgnoreTags{get;protected set;} = new FTargetTags();

  public bool IsInterruptible  { get; protected set; } = true;

  public string BeamPrefab { get; protected set; }

  public float StickyRange  { get; protected set; }

  public FUnitActionParamsBeam()
	{
    Name = "BeamDefault";
    BeamIdleAnim = "";
		BeamBreakAnim = "";
		BeamStartAnim = "";
		BeamCompleteAnim = "";

		BreakDamage = float.MaxValue;
		OnBreak = null;
		OnStart = null;

		// LoadXml never reads these tags, so an instance keeps "Unit.Attackable" unless
		// DeepCopyData overwrites it with another instance's tags.
		ObstructIgnoreTags.ParseTags( "Unit.Attackable" );

    BeamPrefab = "";

    IsInterruptible = true;
    StickyRange = 1;
	}

	public override bool LoadXml( XmlElement root )
	{
		base.LoadXml( root );

		// Each GetAttrib is given the current value as its fallback, so an attribute that is
		// missing from the XML leaves the constructor default in place.
		CastNumber = root.GetAttrib( "CastNumber", CastNumber );

		BeamIdleAnim = root.GetAttrib( "BeamIdleAnim", BeamIdleAnim );
		BeamBreakAnim = root.GetAttrib( "BeamBreakAnim", BeamBreakAnim );
		BeamCompleteAnim = root.GetAttrib( "BeamCompleteAnim", BeamCompleteAnim );
		BeamStartAnim = root.GetAttrib( "BeamStartAnim", BeamStartAnim );

		BreakDamage = root.GetAttrib( "BreakDamage", BreakDamage );

		BeamPrefab = root.GetAttrib( "BeamPrefab", BeamPrefab );

    IsInterruptible = root.GetAttrib( "IsInterruptible", IsInterruptible );

    StickyRange = root.GetAttrib( "StickyRange", StickyRange );

		// Elements other than OnBreak and OnStart are skipped. A repeated element replaces the
		// earlier list, and a failed parse returns false after the attributes above are already
		// set.
		foreach( XmlNode childNode in root.ChildNodes )
		{
			if( childNode.NodeType != XmlNodeType.Element )
				continue;

			XmlElement childElement = childNode as XmlElement;

			if( childElement.Name == "OnBreak" )
			{
				if( !ParseOnBreak( childElement ) )
					return false;
			}

		  if( childElement.Name == "OnStart" )
		  {
		    if( !ParseOnStart( childElement ) )
		      return false;
		  }
    }

		return true;
	}

	protected bool ParseOnBreak( XmlElement root )
	{
		// The result is stored before it is checked, so a failed parse leaves OnBreak null.
		OnBreak = FEffectList.CreateFromXml( root );

		if( OnBreak == null )
			return false;

		return true;
	}

  protected bool ParseOnStart( XmlElement root )
  {
    OnStart = FEffectList.CreateFromXml( root );

    if( OnStart == null )
      return false;

    return true;
  }

	public override FUnitActionParams DeepCopy()
	{
		// The clone starts from constructor defaults, and both copy passes then overwrite them.
		FUnitActionParams clone = new FUnitActionParamsBeam();

		//Copy base data
		base.DeepCopyData( clone );

		//Copy derived type data
		DeepCopyData( clone );

		return clone;
	}

	/// <summary>
	/// Copies the beam fields assigned here, including OnStart, StickyRange, IsInterruptible and
	/// ObstructIgnoreTags.
	/// </summary>
	protected override void DeepCopyData( FUnitActionParams untypedOtherAction )
	{
		FUnitActionParamsBeam otherAction = ( FUnitActionParamsBeam )untypedOtherAction;

		otherAction.CastNumber = CastNumber;

		otherAction.BeamIdleAnim = BeamIdleAnim;

		otherAction.BreakDamage = BreakDamage;
		otherAction.BeamStartAnim = BeamStartAnim;
		otherAction.BeamBreakAnim = BeamBreakAnim;
		otherAction.BeamCompleteAnim = BeamCompleteAnim;

		// An effect list is copied through DeepCopy only when it is present, and a null list stays
		// null in the clone.
		otherAction.OnBreak = ( OnBreak == null ? null : OnBreak.DeepCopy() );

		otherAction.BeamPrefab = BeamPrefab;

		otherAction.OnStart = ( OnStart == null ? null : OnStart.DeepCopy() );
		otherAction.ObstructIgnoreTags = ObstructIgnoreTags.DeepCopy();
		otherAction.IsInterruptible = IsInterruptible;
		otherAction.StickyRange = StickyRange;
	}

	public override void LoadInternal( FSavegameReader reader )
	{
		base.LoadInternal( reader );
		// The name must be read right after the base data, the same order SaveInternal writes it
		// in.
		string savedName = reader.ReadString();
		FUnitActionParamsBeam unitActionParams = FUnitActionParamsManager.GetUnitActionParams<FUnitActionParamsBeam>(savedName, "Beam");
		// Passing this as the target copies the template's fields into this instance. DeepCopyData
		// does not touch Name, so Name is set explicitly afterwards, which keeps the saved key
		// even when the type default was used.
		unitActionParams.DeepCopyData(this);
		Name = savedName;
	}

	public override void SaveInternal( FSavegameWriter writer )
	{
		base.SaveInternal( writer );
		// Only the name is written, so any beam field outside the registered template is rebuilt
		// from that template on load.
		writer.Write(Name);
	}
}
