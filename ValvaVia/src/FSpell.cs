using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// FSpell - an action that can be performed by a unit.
[SaveVersion(9)]
public class FSpell : ISaveRef
{
    [SaveEnum]
    public enum CastModes
    {
        None,
        Self,
        Unit
    };

    [SaveEnum]
    public enum OwnerTypes
    {
        None,
        Unit,
        Gear,
        Trigger,
        Harvest
    };

    [SaveEnum]
    public enum ProjectileModes
    {
        Ballistic,
        Firework
    };

    public enum CanApplyStatus
    {
        Success,
        Fail
    };

    public string Name { get; protected set; }        // A unique name for reference.
    public string Parent { get; protected set; }      // A name of another spell to run its effects first.
    public float MinimumRange { get; protected set; } // Minimum distance from target this spell should be used.
    protected float mMaximumRange;
    protected float mControllerMaximumRange = -1;           // The max range when playing with a controller. (Allows keyboard to go close range, controller mid range)

    public float MaximumRange { get { return GetMaximumRange(); } }

    public float ProjectileLifeRangeAddition { get; protected set; }                // Maximum distance that this spell can reach (in relation to the cast range) before it dies.
    public float ProjectileHeightFactor { get; protected set; }       // How high the projectile should be while flying.
    private ProjectileModes mProjectileMode = ProjectileModes.Ballistic; // What kind of projectile the spell generates.
    public ProjectileModes ProjectileMode { get { return mProjectileMode; } protected set { mProjectileMode = value; } }        // What kind of projectile the spell generates.
    public string LaunchBone { get; protected set; }     // Launch bone of the caster that this spell launches from.
    public float ROF { get; protected set; }          // How quickly can you perform the spell.
    public string Animation { get; protected set; }   // Animation clip of the spell.
    public string ProjectileProtoUnit { get; protected set; }     // Proto unit to load to represent the projectile.
    public string BeamPrefab { get; protected set; }     // Prefab of a beam to become active between target and owner of this spell.
    public bool WorkImmediate { get; protected set; } // Set to false to delay the initial work until the cast frame of the attack

    public float Cooldown { get; protected set; }     // The amount of time that must past before this spell can by cast again. (-1 means none)
    public string CooldownAlias { get; protected set; }     // Same as Cooldown but shared with spells with the same Alias.
    public string CooldownImpactEffect { get; protected set; }

    public int Priority { get; protected set; }       // The priority of this spell over other spells (default 0).
    public bool ForceOrthoLastMove { get; protected set; }        // Force last move to an ortho direction so no diagonals.

    public bool HidePrompt { get; protected set; } // True to disable the window UI for the spell
    public bool CanRun { get { return RunDistance != 0; } }
    public float RunDistance { get; protected set; }

    // A list of requirements that must be checked before this spell can be cast.
    // This does not include the cooldown time which is dynamic to the unit whereas
    // requirements should be static and check for a value.
    protected List<FRequirement<FContext>> mRequirements = new List<FRequirement<FContext>>();

    // A list of effects that should take place when this spell takes place.
    protected FEffectList mEffects = new FEffectList();

    public FSpell()
    {
        Init();
    }

    public void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "Name=" + Name + ", Parent=" + Parent + ", MinRange=" + MinimumRange + ", MaxRange=" + MaximumRange + ", ROF=" + ROF + ", Anim=" + Animation + ", " + mRequirements.Count + " Requirements.");

        log(indention + indent + "Owner=" + OwnerName + ", OwnerType=" + OwnerType);
        for (int r = 0; r < mRequirements.Count; ++r)
            mRequirements[r].Dump(indention + indent, indent, log);
    }

    public void Init()
    {
        Name = "";
        Parent = "";
        MinimumRange = 0;
        mMaximumRange = 0.1f;
        mControllerMaximumRange = -1;

        ProjectileLifeRangeAddition = 1f;
        ProjectileHeightFactor = 0f;
        ProjectileMode = ProjectileModes.Ballistic;
        LaunchBone = "";
        ROF = 0;
        Animation = "";
        ProjectileProtoUnit = "";
        BeamPrefab = "";
        WorkImmediate = false;
        Cooldown = -1;
        CooldownAlias = "";
        CooldownImpactEffect = "";
        Priority = 0;
        ForceOrthoLastMove = false;

        mRequirements.Clear();
        mEffects.Clear();

        OwnerName = "";
        OwnerType = OwnerTypes.None;
        SpellInvokeSoundSet = "";
        Cursor = null;
        HidePrompt = false;
        Autocast = true;

        PowerUpTime = 0;
        PowerUpAnim = "";
        PowerUpFx = "";

        mIsWork = true;
    }

    // DeepCopy - Make a deep copy instead of just a reference, useful for
    // when we're overriding/adding to an existing spell.
    public FSpell DeepCopy()
    {
        FSpell copy = new FSpell();

        copy.Name = Name;
        copy.Parent = Parent;
        copy.MinimumRange = MinimumRange;
        copy.mMaximumRange = mMaximumRange;
        copy.mControllerMaximumRange = mControllerMaximumRange;
        copy.ProjectileLifeRangeAddition = ProjectileLifeRangeAddition;
        copy.ProjectileHeightFactor = ProjectileHeightFactor;
        copy.ProjectileMode = ProjectileMode;
        copy.LaunchBone = LaunchBone;
        copy.ROF = ROF;
        copy.Animation = Animation;
        copy.ProjectileProtoUnit = ProjectileProtoUnit;
        copy.BeamPrefab = BeamPrefab;
        copy.WorkImmediate = WorkImmediate;
        copy.Cooldown = Cooldown;
        copy.CooldownAlias = CooldownAlias;
        copy.CooldownImpactEffect = CooldownImpactEffect;
        copy.Priority = Priority;
        for (int r = 0; r < mRequirements.Count; ++r)
            copy.mRequirements.Add(mRequirements[r].CreateDeepCopy());
        copy.ForceOrthoLastMove = ForceOrthoLastMove;
        // DeepCopyInto is called on the copy's empty list with this spell's effects as the
        // argument.
        copy.mEffects.DeepCopyInto(mEffects);
        copy.OwnerName = OwnerName;
        copy.OwnerType = OwnerType;
        copy.SpellInvokeSoundSet = SpellInvokeSoundSet;
        copy.Cursor = Cursor;
        copy.HidePrompt = HidePrompt;
        copy.RunDistance = RunDistance;

        copy.InputName = InputName;
        copy.ActionType = ActionType;
        copy.ActionParams = ActionParams;
        copy.Autocast = Autocast;

        copy.PowerUpAnim = PowerUpAnim;
        copy.PowerUpTime = PowerUpTime;
        copy.PowerUpFx = PowerUpFx;

        // This copies the combined IsWork value (mIsWork and Autocast), not the raw mIsWork field.
        copy.mIsWork = IsWork;

        copy.InterruptOnDamage = InterruptOnDamage;
        copy.EnergyCost = EnergyCost;

        copy.MakeFakeTargetIfNoTargetOnImpact = MakeFakeTargetIfNoTargetOnImpact;
        copy.FinishProjectileWhenAtMaxDistance = FinishProjectileWhenAtMaxDistance;
        copy.BuddyFallbackTargetTagID = BuddyFallbackTargetTagID;
        copy.HintLikeMelee = HintLikeMelee;
        copy.FakeAttackGround = FakeAttackGround;

        return copy;
    }

    // LoadXml - Parse an XmlElement into the attributes and requirements.
    public bool LoadXml(XmlElement root, string ownerName, OwnerTypes ownerType, string defaultName)
    {
        bool success = true;

        OwnerName = ownerName;
        OwnerType = ownerType;

        Name = root.GetAttrib("Name", Name);
        Parent = root.GetAttrib("Parent", Parent);
        MinimumRange = root.GetAttrib("MinimumRange", MinimumRange);
        mMaximumRange = root.GetAttrib("MaximumRange", mMaximumRange);
        mControllerMaximumRange = root.GetAttrib("ControllerMaximumRange", mControllerMaximumRange);
        ProjectileLifeRangeAddition = root.GetAttrib("ProjectileLifeRangeAddition", ProjectileLifeRangeAddition);
        ProjectileHeightFactor = root.GetAttrib("ProjectileHeightFactor", ProjectileHeightFactor);
        root.GetAttribEnum("ProjectileMode", ref mProjectileMode);
        LaunchBone = root.GetAttrib("LaunchBone", LaunchBone);
        ROF = root.GetAttrib("ROF", ROF);
        Animation = root.GetAttrib("Animation", Animation);
        ProjectileProtoUnit = root.GetAttrib("ProjectileProtoUnit", ProjectileProtoUnit);
        BeamPrefab = root.GetAttrib("BeamPrefab", BeamPrefab);

        WorkImmediate = root.GetAttrib("WorkImmediate", WorkImmediate);
        Cooldown = root.GetAttrib("Cooldown", Cooldown);
        CooldownAlias = root.GetAttrib("CooldownAlias", CooldownAlias);
        CooldownImpactEffect = root.GetAttrib("CooldownImpactEffect", CooldownImpactEffect);
        Priority = root.GetAttrib("Priority", Priority);
        ForceOrthoLastMove = root.GetAttrib("ForceOrthoLastMove", ForceOrthoLastMove);
        HidePrompt = root.GetAttrib("HidePrompt", HidePrompt);
        RunDistance = root.GetAttrib("RunDistance", RunDistance);

        InputName = root.GetAttrib("InputName", InputName);
        ActionType = root.GetAttrib("ActionType", ActionType);
        ActionParams = root.GetAttrib("ActionParams", ActionParams);
        Autocast = root.GetAttrib("Autocast", Autocast);

        PowerUpTime = root.GetAttrib("PowerUpTime", PowerUpTime);
        PowerUpAnim = root.GetAttrib("PowerUpAnim", PowerUpAnim);
        PowerUpFx = root.GetAttrib("PowerUpFx", PowerUpFx);
        
        mIsWork = root.GetAttrib("IsWork", mIsWork);
        SpellInvokeSoundSet = root.GetAttrib("InvokeSound", SpellInvokeSoundSet);

        InterruptOnDamage = root.GetAttrib("InterruptOnDamage", InterruptOnDamage);
        EnergyCost = root.GetAttrib("EnergyCost", EnergyCost);

        MakeFakeTargetIfNoTargetOnImpact = root.GetAttrib("MakeFakeTargetIfNoTargetOnImpact", MakeFakeTargetIfNoTargetOnImpact);
        FinishProjectileWhenAtMaxDistance = root.GetAttrib("FinishProjectileWhenAtMaxDistance", FinishProjectileWhenAtMaxDistance);

        string buddyFallbackTag = root.GetAttrib("BuddyFallbackTargetTag", "");
        if (!string.IsNullOrEmpty(buddyFallbackTag))
        {
            BuddyFallbackTargetTagID = FSimTagManager.GetOrCreateTagID(buddyFallbackTag, false);
        }

        HintLikeMelee = root.GetAttrib("HintLikeMelee", HintLikeMelee);
        FakeAttackGround = root.GetAttrib("FakeAttackGround", FakeAttackGround);

        // if work is false, we should definitely not be able to cast this spell manually. and if we're casting it it should be on autopilot.
        if (!mIsWork)
        {
            InputName = "None";
        }

        // Cursor entries are resolved only while playing, so in the editor Cursor stays null.
        if (UnityEngine.Application.isPlaying)
        {
            String cursorName = root.GetAttrib("Cursor");
            if (!String.IsNullOrEmpty(cursorName))
            {
                Cursor = FCursor.GetEntry(cursorName);
            }
        }

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;
                if (child.Name == "Require")
                {
                    FRequirement<FContext> req = FRequirement<FContext>.CreateFromXml(child);
                    if (req == null)
                    {
                        success = false;
                    }
                    else
                    {
                        req.Init();
						if (!req.LoadXml(child))
						{
							success = false;
						}
						else
						{
                        	mRequirements.Add(req);
						}
                    }
                }
                else if (child.Name == "ClearEffects")
                {
                    mEffects.Clear();
                }
            }
        }

		// Effects load after requirements and after any ClearEffects, so they are added to
		// whatever survived the clear.
		mEffects.LoadXml(root);

        return success;
    }

    // CanApply - Checks to see if this spell can be applied to the params.
    // returns Success if so.
    public CanApplyStatus CanApply(FWorld world, FRandom random, FSpellTargetData parms, int targetCheckLimit = -1)
    {
        // A parent naming this spell itself is skipped, which stops a one-step loop; longer parent
        // chains are not guarded. The parent's requirements are checked first and its failure is
        // returned unchanged.
        if (!String.IsNullOrEmpty(Parent) && Parent != Name)
        {
            FSpell parentSpell = FSpellManager.GetNamedSpell(Parent);
            // An unknown parent name is ignored rather than treated as a failure.
            if (parentSpell != null)
            {
                var canApplyParent = parentSpell.CanApply(world, random, parms, targetCheckLimit);
                if (canApplyParent != CanApplyStatus.Success)
                {
                    return canApplyParent;
                }
            }
        }

        // With no requirements the source and targets are never looked at, so any target list
        // passes.
        if (mRequirements.Count == 0)
            return CanApplyStatus.Success;

        FPlayer player = null;
        FUnit sourceUnit = null;

        // If the caster is a unit, fill in the player.
        if (parms.SourceID.IDType == FSimID.IDTypes.Unit)
        {
            sourceUnit = world.GetUnit(parms.SourceID.ID);
            if (sourceUnit != null)
            {
                player = sourceUnit.Player;
            }
        }

        // The context is pooled by the world; the finally block returns it even on an early Fail.
        FContext context = world.CreateContext();
        try
        {
            context.Source = sourceUnit;
            context.Player = player;

            if (context.Player != null)
            {
                context.CameraID = context.Player.ID;
            }
            
            // Store source and player in the context
            // test basic requirements
            for (int r = 0; r < mRequirements.Count; ++r)
            {
                // Every requirement is tested against every unit target. Targets that are not
                // units are skipped, so a target list with no units passes all requirements.
                for (int i = 0; i < parms.Targets.Count; ++i)
                {
                    if (parms.Targets[i].IDType == FSimID.IDTypes.Unit)
                    {
                        // GetUnit may yield null for a stale ID; the requirement then sees a null
                        // Target.
                        context.Target = world.GetUnit(parms.Targets[i].ID);

                        // If any requirement fails for any target, we cannot use this spell.
                        if (!mRequirements[r].Evaluate(context))
                            return CanApplyStatus.Fail;
                    }
                }
            }
            return CanApplyStatus.Success;
        }
        finally
        {
            context.Release();
        }
    }

    // Apply - Applies the spell effect (if all the requirements match).  Applies to targets
    // that are units only.
    public bool Apply(FWorld world, FSpellTargetData parms, bool checkCanApply = false)
    {
        // Must have a spell target data!
        if (parms == null)
            return false;

        // This quick check will not check target requirements, so if something fails, it is
        // most likely at the target and the spell will fail anyway maybe after imparting some
        // effects partially.
        if (checkCanApply && CanApply(world, FRandom.Generic, parms, -1) != CanApplyStatus.Success)
        {
            return false;
        }
        
        // Parent effects run before this spell's own effects, and without a second requirement
        // check because the parent's were already covered by CanApply above.
        if (!String.IsNullOrEmpty(Parent) && Parent != Name)
        {
            FSpell parentSpell = FSpellManager.GetNamedSpell(Parent);
            if (parentSpell != null)
            {
                parentSpell.Apply(world, parms, false);
            }
        }

        // Make the context and apply our effects.
        FContext context = world.CreateContext();
        // The source ID is looked up as a unit without checking its type; a non-unit source leaves
        // Source and Player unset.
        FUnit source = world.GetUnit(parms.SourceID.ID);
        if (source != null)
        {
            context.Source = source;
            context.Player = source.Player;
        }
        // CameraID comes from the parameters here, whereas CanApply takes it from the source's
        // player.
        context.CameraID = parms.CameraID;
        mEffects.Apply(context, parms);
        return true;
    }

    /// <summary>
    /// The field order here must match LoadInternal exactly. LaunchBone is written last because it
    /// was added in version 7 and is read last. Several members, such as the power-up and energy
    /// fields, are not saved and fall back to their defaults on load.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(Name);
        writer.Write(Parent);
        writer.Write(MinimumRange);
        writer.Write(mMaximumRange);
        writer.Write(mControllerMaximumRange);
        writer.Write(ProjectileLifeRangeAddition);
        writer.Write(ProjectileHeightFactor);
        writer.WriteEnum<ProjectileModes>(ProjectileMode);
        writer.Write(ROF);
        writer.Write(Animation);
        writer.Write(ProjectileProtoUnit);
        writer.Write(BeamPrefab);
        writer.Write(WorkImmediate);
        writer.Write(Cooldown);
        writer.Write(CooldownAlias);
        writer.Write(Priority);
        writer.Write(ForceOrthoLastMove);
        writer.WriteRef(mEffects);
        writer.Write(OwnerName);
        writer.WriteEnum<OwnerTypes>(OwnerType);
        writer.Write(HidePrompt);
        writer.Write(RunDistance);
        writer.Write(InputName);
        writer.Write(ActionType);
        writer.Write(LaunchBone);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        Name = reader.ReadString();
        // Version gates below follow the order fields were added: ProjectileMode in 9,
        // ForceOrthoLastMove in 4, HidePrompt in 6, InputName and ActionType in 8, LaunchBone in
        // 7. Any new field must be appended to SaveInternal and gated by a raised SaveVersion.
        int version = reader.GetVersion(typeof(FSpell));
        Parent = reader.ReadString();
        MinimumRange = reader.ReadFloat();
        mMaximumRange = reader.ReadFloat();
        mControllerMaximumRange = reader.ReadFloat();
        ProjectileLifeRangeAddition = reader.ReadFloat();
        ProjectileHeightFactor = reader.ReadFloat();
        if (version >= 9)
        {
            ProjectileMode = reader.ReadEnum<ProjectileModes>(ProjectileModes.Ballistic);
        }
        ROF = reader.ReadFloat();
        Animation = reader.ReadString();
        ProjectileProtoUnit = reader.ReadString();
        BeamPrefab = reader.ReadString();
        WorkImmediate = reader.ReadBool();
        Cooldown = reader.ReadFloat();
        CooldownAlias = reader.ReadString();
        Priority = reader.ReadInt();
        if (version >= 4)
        {
            ForceOrthoLastMove = reader.ReadBool();
        }
        mEffects = reader.ReadRef<FEffectList>();
        OwnerName = reader.ReadString();
        OwnerType = reader.ReadEnum<OwnerTypes>(OwnerTypes.None);
        if (version == 5)
        {
            // Obsolete value only present in this version.
            reader.ReadBool();
        }
        if (version >= 6)
        {
            HidePrompt = reader.ReadBool();
        }
        RunDistance = reader.ReadFloat();
        if (version >= 8)
        {
            InputName = reader.ReadString();
            ActionType = reader.ReadString();
        }
        else
        {
            // Before version 8, a single float sat where InputName and ActionType now are; it is
            // read and discarded to keep the stream aligned.
            reader.ReadFloat();
        }
        if (version >= 7)
        {
            LaunchBone = reader.ReadString();
        }
    }

    public string OwnerName { get; set; }

    public OwnerTypes OwnerType { get; protected set; }

    public string SpellInvokeSoundSet { get; protected set; }

    protected string mVisibleName = null;
    /// <summary>
    /// The result is cached on first use, including an empty string when no localisation exists, so
    /// later changes to Name are not reflected.
    /// </summary>
    public string VisibleName { get { if (mVisibleName == null) { mVisibleName = ""; if (!String.IsNullOrEmpty(Name)) { string loctext = FLoc.GetString("Spell.VisibleName." + Name, true); if (loctext != null) mVisibleName = loctext; } } return mVisibleName; } }

    public FCursor.FCursorEntry Cursor;

    // GetMaximumRange - Gets the range of the spell. It uses the controller range if one is set and gamepad mode is active.
    public float GetMaximumRange()
    {
		// A negative controller range, -1 by default, means none is set. For example, with
		// MaximumRange 2 and ControllerMaximumRange 5, gamepad mode gives 5 and keyboard gives 2.
		if (mControllerMaximumRange >= 0 && FInputManager.GamepadMode)
			return mControllerMaximumRange;

        return mMaximumRange;
    }

    // GetCooldownName - Gets the name of the cooldown for this spell (could be shared among a spell-chain).
    public string GetCooldownName()
    {
        if (!String.IsNullOrEmpty(CooldownAlias))
        {
            return CooldownAlias;
        }
        return Name;
    }

    public string InputName { get; protected set; } = "Interact";
    public string ActionType { get; protected set; } = "Work";
    public string ActionParams { get; protected set; } = "";
    public bool Autocast { get; protected set; } = true;
    public float PowerUpTime { get; protected set; }
    public string PowerUpAnim { get; protected set; }
    public string PowerUpFx { get; protected set; }

    protected bool mIsWork;
    /// <summary>
    /// A spell counts as work only if both the IsWork attribute and Autocast are true.
    /// </summary>
    public bool IsWork { get { return mIsWork && Autocast; } }

    public bool InterruptOnDamage { get; protected set; }

    public int EnergyCost { get; protected set; } = 1;

    public bool MakeFakeTargetIfNoTargetOnImpact { get; protected set; }
    public bool FinishProjectileWhenAtMaxDistance { get; protected set; }

    public int BuddyFallbackTargetTagID { get; protected set; } = -1;

    public bool HintLikeMelee { get; protected set; }
    public bool FakeAttackGround { get; protected set; }

    public List<FRequirement<FContext>> Requirements { get { return mRequirements; } }
    public FEffectList Effects { get { return mEffects; } }
}
