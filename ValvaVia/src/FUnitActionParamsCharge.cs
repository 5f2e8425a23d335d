/*
 * Holds the settings for a charge unit action: collision-ignore tags, angle and facing-time
 * limits, distances, an offscreen flag, a velocity curve, a GSV minimum and an optional
 * secondary-collision effect block. The constructor sets numeric defaults but leaves
 * CollisionIgnoreTags null. LoadDefault supplies the default tags and name. LoadXml reads
 * attributes, using the current values as fallbacks, and then reads any OnSecondaryCollision child
 * element. Saving and loading work by name, as for beams: the stored name is resolved through
 * FUnitActionParamsManager, with "Charge" as the type fallback.
 */
using System;
using System.Xml;

[SaveVersion( 1 )]
public class FUnitActionParamsCharge : FUnitActionParams
{
	/// <summary>
	/// This string serves both as the tags parsed in LoadDefault and as the attribute fallback in
	/// LoadXml, so omitting CollisionIgnoreTags still yields these tags.
	/// </summary>
	protected const string cCollisionIgnoreDefault = "Alliance.NonAlly.Attackable";

	public FTargetTags CollisionIgnoreTags { get; protected set; } = null;

	public float AngleLimit { get; protected set; }

	public float MaxFaceTargetTime { get; protected set; }

	public bool IgnoreOffscreen { get; protected set; }

	public float MaxDistance { get; protected set; }

	public bool ResetThinkWhenDone { get; protected set; }

	public string MinimumGSVName { get; protected set; }
	public int MinimumGSVValue { get; protected set; }

	public enum VelocityFunc
	{
		Constant,
		Linear,
		Quadratic
	};
	/// <summary>
	/// This is a field rather than a property because LoadXml passes it by ref to GetAttribEnum,
	/// and a property cannot be passed by ref.
	/// </summary>
	public VelocityFunc VelocityFunction;
	public float VelocityTime;

	/// <summary>
	/// Describes effects to run on a secondary collision, triggered by target tags, by terrain, or
	/// by both.
	/// </summary>
	public class OnSecondary
	{
		public FEffectList Effects { get; protected set; }

		public FTargetTags Tags { get; protected set; }

		public bool CollideTerrain { get; protected set; }

		public OnSecondary()
		{
			Effects = null;

			Tags = null;
			CollideTerrain = false;
		}

		public bool LoadXml( XmlElement root )
		{
			CollideTerrain = root.GetAttrib( "CollideTerrain", CollideTerrain );

			string tags = root.GetAttrib( "Tags", "" );

			// At least one trigger is required. For example, CollideTerrain false with an empty
			// Tags attribute fails the load.
			if( !CollideTerrain && !FCoreUtil.Valid( tags ) )
				return false;

			// Tags are created whenever the string is non-empty, but they are parsed and checked
			// only when terrain collision is off. With CollideTerrain true and Tags="X", the
			// instance holds an unparsed FTargetTags.
			if( !String.IsNullOrEmpty( tags ) )
			{
				Tags = new FTargetTags( );

				if( !CollideTerrain && !Tags.ParseTags( tags ) )
					return false;
			}

			// Effects come from the same element, and a null list fails the load.
			Effects = FEffectList.CreateFromXml( root );
			if( Effects == null )
				return false;

			return true;
		}

		public OnSecondary DeepCopy()
		{
			OnSecondary clone = new OnSecondary();

			DeepCopyData( clone );

			return clone;
		}

		protected void DeepCopyData( OnSecondary other )
		{
			// Effects is copied without a null check, so this must only run on an instance whose
			// LoadXml succeeded.
			other.Effects = Effects.DeepCopy();

			other.CollideTerrain = CollideTerrain;

			other.Tags = ( Tags == null ? null : Tags.DeepCopy() );
		}
	}

	public OnSecondary SecondaryCollision;
	public float MaxDistanceForEmergencyFallback;

	public FUnitActionParamsCharge()
	{
		SecondaryCollision = null;
		// DeepCopyData calls DeepCopy on this, so LoadDefault or LoadXml must set it before any
		// copy.
		CollisionIgnoreTags = null;

		AngleLimit = 360;

		MaxFaceTargetTime = -1;

		IgnoreOffscreen = true;

		MaxDistance = 6f;
		MaxDistanceForEmergencyFallback = 0f;

		ResetThinkWhenDone = false;

		MinimumGSVName = "";
		MinimumGSVValue = 0;

		VelocityFunction = VelocityFunc.Constant;
		VelocityTime = -1;
	}

	public override void LoadDefault()
	{
		base.LoadDefault();

		Name = "ChargeDefault";

		CollisionIgnoreTags = new FTargetTags();
		CollisionIgnoreTags.ParseTags( cCollisionIgnoreDefault );
	}

	public override bool LoadXml( XmlElement root )
	{
		if( !base.LoadXml( root ) )
			return false;

		// When the attribute is absent, the default string is parsed. When FCoreUtil.Valid rejects
		// the string, the block is skipped and the tags already set, such as those from
		// LoadDefault, stay.
		string collideTags = root.GetAttrib( "CollisionIgnoreTags", cCollisionIgnoreDefault );
		if( FCoreUtil.Valid( collideTags ) )
		{
			CollisionIgnoreTags = new FTargetTags();

			if( !CollisionIgnoreTags.ParseTags( collideTags ) )
				return false;
		}

		AngleLimit = root.GetAttrib( "AngleLimit", AngleLimit );

		MaxFaceTargetTime = root.GetAttrib( "MaxFaceTargetTime", MaxFaceTargetTime );

		IgnoreOffscreen = root.GetAttrib( "IgnoreOffscreen", IgnoreOffscreen );

		MaxDistance = root.GetAttrib( "MaxDistance", MaxDistance );

		MaxDistanceForEmergencyFallback = root.GetAttrib( "MaxDistanceForEmergencyFallback", MaxDistanceForEmergencyFallback );

		ResetThinkWhenDone = root.GetAttrib( "ResetThinkWhenDone", ResetThinkWhenDone );

		MinimumGSVName = root.GetAttrib( "MinimumGSVName", MinimumGSVName );
		MinimumGSVValue = root.GetAttrib( "MinimumGSVValue", MinimumGSVValue );

		VelocityTime = root.GetAttrib( "VelocityTime", VelocityTime );
		root.GetAttribEnum<VelocityFunc>("VelocityFunction",ref VelocityFunction);

		foreach( XmlNode childNode in root.ChildNodes )
		{
			if( childNode.NodeType != XmlNodeType.Element )
				continue;

			XmlElement childElement = childNode as XmlElement;

			// Each OnSecondaryCollision element replaces the previous one. On failure the
			// half-loaded object stays assigned and the method returns false.
			if( childElement.Name == "OnSecondaryCollision" )
			{
				SecondaryCollision = new OnSecondary();
				if( !SecondaryCollision.LoadXml( childElement ) )
					return false;
			}
		}

		return true;
	}

	public override FUnitActionParams DeepCopy()
	{
		// The clone starts with null CollisionIgnoreTags, and copying from this instance fills
		// them in.
		FUnitActionParams clone = new FUnitActionParamsCharge();

		//Copy base data
		base.DeepCopyData( clone );

		//Copy derived type data
		DeepCopyData( clone );

		return clone;
	}

	/// <summary>
	/// AngleLimit, MaxFaceTargetTime and the velocity fields are copied along with the rest.
	/// </summary>
	protected override void DeepCopyData( FUnitActionParams untypedOtherAction )
	{
		FUnitActionParamsCharge otherAction = ( FUnitActionParamsCharge )untypedOtherAction;

		otherAction.SecondaryCollision = ( SecondaryCollision == null ? null : SecondaryCollision.DeepCopy() );

		otherAction.CollisionIgnoreTags = CollisionIgnoreTags.DeepCopy();

		otherAction.AngleLimit = AngleLimit;
		otherAction.MaxFaceTargetTime = MaxFaceTargetTime;
		otherAction.VelocityFunction = VelocityFunction;
		otherAction.VelocityTime = VelocityTime;

		otherAction.IgnoreOffscreen = IgnoreOffscreen;

		otherAction.MaxDistance = MaxDistance;
		otherAction.MaxDistanceForEmergencyFallback = MaxDistanceForEmergencyFallback;
		otherAction.ResetThinkWhenDone = ResetThinkWhenDone;

		otherAction.MinimumGSVName = MinimumGSVName;
		otherAction.MinimumGSVValue = MinimumGSVValue;
	}

	public override void LoadInternal( FSavegameReader reader )
	{
		base.LoadInternal( reader );
		// The name must follow the base data, matching the write order in SaveInternal.
		string savedName = reader.ReadString();
		FUnitActionParamsCharge unitActionParams = FUnitActionParamsManager.GetUnitActionParams<FUnitActionParamsCharge>(savedName, "Charge");
		// This copies the template's fields into this instance. Name is not among them, so the
		// saved name is restored afterwards.
		unitActionParams.DeepCopyData(this);
		Name = savedName;
	}

	public override void SaveInternal( FSavegameWriter writer )
	{
		base.SaveInternal( writer );
		// Only the name is persisted, and every other charge field comes back from the registered
		// template.
		writer.Write(Name);
	}
}
