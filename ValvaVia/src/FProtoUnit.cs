/*
 * Holds one unit template that is loaded from XML and read by the instances built from it. The
 * intended order is Init(id), which resets most values, then LoadXml(root). In LoadXml nearly
 * every attribute read passes the current value as its fallback, so a missing attribute keeps what
 * Init or an earlier load set. Child elements are handed to small Parse helpers that fill the tag
 * set, logic chunks, pins, signals, spells, gear and starting items. Tags are held as integer IDs
 * from FSimTagManager and are queried through IsTag and MatchesSearchString. DeepCopy builds a
 * separate template with a new SimID from the same data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TorneVik;
using UnityEngine;




/// <summary>
/// Data template for one kind of unit, read from XML. Instances take their stats, sounds, spells,
/// tags and logic wiring from it. Init resets every field to its default, LoadXml overlays
/// attributes on top, and DeepCopy clones a template under a new ID.
/// </summary>
public class FProtoUnit : ISimTagContainer
{
  /// <summary>
  /// Set only by an InInventoryBuff child element, which replaces any earlier buff with a newly
  /// created one. Init does not change it, and DeepCopy passes the same reference on.
  /// </summary>
  public FBuff InInventoryBuff;
  /// <summary>
  /// Read from the attribute of the same name in LoadXml and copied by DeepCopy. Init does not
  /// change it.
  /// </summary>
  public bool UseDeathParamsFX;

  /// <summary>
  /// Built by Init and by DeepCopy with the ProtoUnit ID type. ID below reads through it, so one of
  /// those two has to run before ID is asked for.
  /// </summary>
  public FSimID SimID
  {
    get;
    protected set;
  }
  public int ID
  {
    get { return SimID.ID; }
  }
  /// <summary>
  /// Empty after Init and replaced by the Name attribute. It feeds the base tag, the spell and gear
  /// load names, the localisation key, IsBase, ToString and the GOTree fallback.
  /// </summary>
  public string Name
  {
    get;
    protected set;
  }
  public string VisibleName
  {
    // Builds the localisation key from Name. For example, Name "Goblin" gives the key
    // "ProtoUnit.VisibleName.Goblin".
    get { return FLoc.GetString("ProtoUnit.VisibleName." + Name, true); }
  }
  /// <summary>
  /// The tag that LoadXml creates from Name and adds to Tags. It stays -1 from Init until LoadXml
  /// runs.
  /// </summary>
  public int BaseTagID
  {
    get;
    protected set;
  }
  /// <summary>
  /// LoadXml does not read this. Only Init, which clears it to empty, and the public setter change
  /// it.
  /// </summary>
  public string ParentName
  {
    get;
    set;
  }
  /// <summary>
  /// Dump turns a value of zero or more into a tag name through FSimTagManager. Only Init and the
  /// public setter change it.
  /// </summary>
  public int ParentTagID
  {
    get;
    set;
  }

  // Tags are basically all of the tags that are carried by instances of this ProtoSimObject.
  public HashSet<int> Tags
  {
    get { return mTags; }
  }

  /// <summary>
  /// Changed only by a Tag child element with ClassTag="true". The last such element wins, and
  /// Init's -1 means no class tag.
  /// </summary>
  public int ClassTagID
  {
    get;
    protected set;
  }
  /// <summary>
  /// Starts true from its initialiser. Init does not reset it, so a template that is loaded again
  /// keeps the last value read.
  /// </summary>
  public bool RespondToAttacks
  {
    get;
    protected set;
  } = true;
  public bool AutoAttacks
  {
    get;
    protected set;
  } = true;
  /// <summary>
  /// Init sets "World", and the DefaultPlayer attribute replaces it.
  /// </summary>
  public string DefaultPlayer
  {
    get;
    protected set;
  }
  public bool ForceToWorld
  {
    get;
    protected set;
  }
  public bool Moveable
  {
    get;
    protected set;
  }
  public bool Obstructs
  {
    get;
    protected set;
  }
  public bool BonusObstruct
  {
    get;
    protected set;
  }
  public bool Selectable
  {
    get;
    protected set;
  }
  public bool HasIdleActions
  {
    get;
    protected set;
  }
  /// <summary>
  /// Init sets -1 here and for BuddyIdleTimeout, and sets 0 for IdleTimeoutVariance.
  /// </summary>
  public float IdleTimeout
  {
    get;
    protected set;
  }
  public float IdleTimeoutVariance
  {
    get;
    protected set;
  }
  public float BuddyIdleTimeout
  {
    get;
    protected set;
  }
  public string AIType
  {
    get;
    protected set;
  }
  public bool SetsOffAlarm
  {
    get;
    protected set;
  }
  public string SpawnAnimation
  {
    get;
    protected set;
  }
  public bool IdleAnimationLoops
  {
    get;
    protected set;
  } = true;
  public float BoredTimeout
  {
    get;
    protected set;
  }
  public float BoredTimeoutVariance
  {
    get;
    protected set;
  }
  public float SearchDistance
  {
    get;
    protected set;
  }
  public string SearchAreaGO
  {
    get;
    protected set;
  }
  /// <summary>
  /// Starts at -1 from its initialiser, and Init sets -1 again.
  /// </summary>
  public float SearchMinDot
  {
    get;
    protected set;
  } = -1.0f;
  public bool SearchThroughWalls
  {
    get;
    protected set;
  }
  public float LeashDistance
  {
    get;
    protected set;
  }
  public bool Leashes
  {
    // A LeashDistance of 0 turns leashing off, and Init sets 0.
    get { return LeashDistance > 0.0f; }
  }
  public float ForcedThinkTimeout
  {
    get;
    protected set;
  }
  public float WanderTimeout
  {
    get;
    protected set;
  }
  public float WanderTimeoutVariance
  {
    get;
    protected set;
  }
  public float WanderDistance
  {
    get;
    protected set;
  }
  public bool Wanders
  {
    // A distance of 0 still counts as wandering, and only a negative value turns it off.
    get { return WanderDistance >= 0.0f; }
  }
  public float FollowDistance
  {
    get;
    protected set;
  }
  public bool TryToDeoverlap
  {
    get;
    protected set;
  }
  /// <summary>
  /// Starts at -1 from its initialiser. Init does not reset it, while LoadXml and DeepCopy carry it
  /// over.
  /// </summary>
  public int TargetEngagementLimit
  {
    get;
    protected set;
  } = -1;
  public bool RandomRotation
  {
    get;
    protected set;
  }
  public bool NoRotation
  {
    get;
    protected set;
  }
  /// <summary>
  /// Read as a Vector3 through the Unity-type attribute helper. Init sets Vector3.zero.
  /// </summary>
  public Vector3 FixedRotation
  {
    get;
    protected set;
  }
  public bool CanRotateDuringActions
  {
    get;
    protected set;
  }
  /// <summary>
  /// Read from the attribute named "GOTree". When this is empty, GetActualGOTreeName falls back to
  /// Name, and SetGoTreeName can replace it later.
  /// </summary>
  public string GOTreeName
  {
    get;
    protected set;
  }
  /// <summary>
  /// After loading, a non-empty value without ".png" anywhere in it gets ".png" appended.
  /// </summary>
  public string Icon
  {
    get;
    protected set;
  }
  /// <summary>
  /// Init sets 5. ProjectileTurnSpeed starts at -1 and ProjectileRadius at 0.5.
  /// </summary>
  public float ProjectileSpeed
  {
    get;
    protected set;
  }
  public float ProjectileFlyHeight
  {
    get;
    protected set;
  }
  public float ProjectileTurnSpeed
  {
    get;
    protected set;
  }
  public float ProjectileRadius
  {
    get;
    protected set;
  }
  public bool BlocksProjectiles
  {
    get;
    protected set;
  }
  public bool DoPickupFlyoff
  {
    get;
    protected set;
  } = true;
  public bool CelebrateWhenPickedUp
  {
    get;
    protected set;
  }
  /// <summary>
  /// Init sets "GenericDeathPoof", so a unit with no DeathFX attribute still has a death effect
  /// name.
  /// </summary>
  public string DeathFX
  {
    get;
    protected set;
  }
  public string HitFX
  {
    get;
    protected set;
  }
  public string HitTargetFX
  {
    get;
    protected set;
  }
  /// <summary>
  /// Init sets this one to null, whereas the sound strings below are reset to "".
  /// </summary>
  public string DamageTakenSoundSet
  {
    get;
    protected set;
  }
  public string ExplosionFX
  {
    get;
    protected set;
  }
  public string TalkSound
  {
    get;
    protected set;
  }
  public string SelectSound
  {
    get;
    protected set;
  }
  public string PickupSound
  {
    get;
    protected set;
  }
  public string OpenSound
  {
    get;
    protected set;
  }
  public string LockedSound
  {
    get;
    protected set;
  }
  public string BreakSound
  {
    get;
    protected set;
  }
  public string SwitchOnSound
  {
    get;
    protected set;
  }
  public string SwitchOffSound
  {
    get;
    protected set;
  }
  public string WhileOnSound
  {
    get;
    protected set;
  }
  public string ButtonSound
  {
    get;
    protected set;
  }
  public string HintSound
  {
    get;
    protected set;
  }
  public string InteractSound
  {
    get;
    protected set;
  }
  public string PushSound
  {
    get;
    protected set;
  }
  public string ConvoOpenSound
  {
    get;
    protected set;
  }
  public string ConvoCloseSound
  {
    get;
    protected set;
  }
  public string ItemRequirementMetSound
  {
    get;
    protected set;
  }
  public string PickupEffect
  {
    get;
    protected set;
  }
  public bool ConsumeUnlockItem
  {
    get;
    protected set;
  }
  public bool SpawnAtLootSourcePosition
  {
    get;
    protected set;
  }
  public bool SpawnAtLootSourceGroundPosition
  {
    get;
    protected set;
  }
  /// <summary>
  /// Init sets 0, so a unit keeps zero hitpoints unless the XML gives a value.
  /// </summary>
  public float MaximumHitpoints
  {
    get;
    protected set;
  }
  public float MaximumStamina
  {
    get;
    protected set;
  }
  public float StaminaOverTime
  {
    get;
    protected set;
  }
  /// <summary>
  /// Neither the energy values nor the stamina values are reset by Init. Only LoadXml and DeepCopy
  /// set them.
  /// </summary>
  public int MaximumEnergy
  {
    get;
    protected set;
  }
  public int StartingEnergy
  {
    get;
    protected set;
  }
  public float MinimumRange
  {
    get;
    protected set;
  }
  public float MaximumRange
  {
    get;
    protected set;
  }
  public bool Invulnerable
  {
    get;
    protected set;
  }
  public bool CanBeRooted
  {
    get;
    protected set;
  }
  public bool CanBeBackstabbed
  {
    get;
    protected set;
  }
  /// <summary>
  /// Starts at 1 from its initialiser. Init does not reset it.
  /// </summary>
  public float KnockbackResistance
  {
    get;
    protected set;
  } = 1.0f;
  public float StunResistance
  {
    get;
    protected set;
  }
  public bool UnstunnableByOthers
  {
    get;
    protected set;
  }
  /// <summary>
  /// Keyed by damage type ID. Init adds a 0 entry for each type known to FDamageTypeManager, and
  /// each BaseDamage child element overwrites the entry for its type.
  /// </summary>
  public Dictionary<int, float> BaseDamage
  {
    get;
    protected set;
  } = new Dictionary<int, float>();
  /// <summary>
  /// Looks the ID up through Get and passes 0 as the fallback argument.
  /// </summary>
  public float GetBaseDamage(int damageTypeID)
  {
    return BaseDamage.Get(damageTypeID, 0.0f);
  }
  public float BaseHeal
  {
    get;
    protected set;
  }
  public float Armor
  {
    get;
    protected set;
  }
  /// <summary>
  /// Only a strictly positive Armor counts, so both 0 and negative values give false.
  /// </summary>
  public bool HasArmor
  {
    get { return Armor > 0.0f; }
  }
  /// <summary>
  /// Has the same shape and fill rules as BaseDamage. DeamageResistance child elements write into
  /// it.
  /// </summary>
  public Dictionary<int, float> DamageResistance
  {
    get;
    protected set;
  } = new Dictionary<int, float>();
  public float ObstructionRadius
  {
    get;
    protected set;
  }
  public bool HasFootprintObstruction
  {
    get;
    protected set;
  }
  /// <summary>
  /// Init sets -1, and RunAnimSpeed starts at -1 from its initialiser.
  /// </summary>
  public float RunSpeed
  {
    get;
    protected set;
  }
  public float RunAnimSpeed
  {
    get;
    protected set;
  } = -1.0f;
  public float WalkSpeed
  {
    get;
    protected set;
  }
  public float FlyingHeight
  {
    get;
    protected set;
  }
  public float CriticalChance
  {
    get;
    protected set;
  }
  /// <summary>
  /// Starts at 2 from its initialiser. Init does not reset it.
  /// </summary>
  public float CriticalDamageModifier
  {
    get;
    protected set;
  } = 2.0f;
  public float AdditionalCritChanceIfBehindTarget
  {
    get;
    protected set;
  }
  public float StunnedDamageModifier
  {
    get;
    protected set;
  } = 1.0f;
  public float HealOverTime
  {
    get;
    protected set;
  }
  public float DeathFadeDelay
  {
    get;
    protected set;
  }
  public float DeathFadeTime
  {
    get;
    protected set;
  }
  /// <summary>
  /// BlockDuration starts at 1 and BlockFailStunDuration at 3, both from their initialisers and
  /// untouched by Init.
  /// </summary>
  public float BlockDuration
  {
    get;
    protected set;
  } = 1.0f;
  public float BlockFailStunDuration
  {
    get;
    protected set;
  } = 3.0f;
  /// <summary>
  /// Read before SellPrice in LoadXml, because the SellPrice fallback is worked out from it.
  /// </summary>
  public int Cost
  {
    get;
    protected set;
  }
  /// <summary>
  /// Without a SellPrice attribute, LoadXml recomputes this from Cost on every load.
  /// </summary>
  public int SellPrice
  {
    get;
    protected set;
  }
  /// <summary>
  /// Starts at -1 from its initialiser, and Init does not reset it.
  /// </summary>
  public int MaxStackSize
  {
    get;
    protected set;
  } = -1;
  public int MaxNumberStacks
  {
    get;
    protected set;
  } = 1; // This is sort of a default value for explicitly non stackable objects
  public bool CanBeTasked
  {
    get;
    protected set;
  }
  public float AttackImpactVerticalOffset
  {
    get;
    protected set;
  }
  public float ProjectileImpactRadius
  {
    get;
    protected set;
  }
  /// <summary>
  /// Read as a Vector2. When the attribute is missing, the Single.MinValue marker from Init stays
  /// in place.
  /// </summary>
  public Vector2 ColliderSizeOverride
  {
    get;
    protected set;
  }
  public bool HasColliderSizeOverride
  {
    get
    {
      // Init fills both components with Single.MinValue to mean "no override". Any component above
      // that value means the XML supplied one, so a single real component is enough to count.
      if ( ColliderSizeOverride.x > Single.MinValue || ColliderSizeOverride.y > Single.MinValue )
      {
        return true;
      }
      return false;
    }
  }
  public Vector2 ColliderOffsetOverride
  {
    get;
    protected set;
  }
  public bool HasColliderOffsetOverride
  {
    get
    {
      // Uses the same Single.MinValue rule as HasColliderSizeOverride, with the value set in Init.
      if ( ColliderOffsetOverride.x > Single.MinValue || ColliderOffsetOverride.y > Single.MinValue )
      {
        return true;
      }
      return false;
    }
  }
  /// <summary>
  /// Init sets an empty array. A PolygonColliderPoints child element replaces it with the points it
  /// lists.
  /// </summary>
  public Vector2[] PolygonColliderPoints
  {
    get;
    protected set;
  }
  public bool HasMass
  {
    // A Mass of 0 means no mass, which is the value Init sets.
    get { return Mass > 0; }
  }
  /// <summary>
  /// Init sets 0. HasMass above needs a strictly positive value.
  /// </summary>
  public float Mass
  {
    get;
    protected set;
  }
  public float WalkoverPickupDistance
  {
    get;
    protected set;
  }
  public float DamageInvulnerableTime
  {
    get;
    protected set;
  }
  public string DamageLinkTag
  {
    get;
    protected set;
  }
  /// <summary>
  /// Null means the unit has no collect spell. Each spell property here is created on the first
  /// matching child element and loaded again by later ones.
  /// </summary>
  public FSpell CollectSpell
  {
    get;
    protected set;
  }
  public FSpell ConsumeSpell
  {
    get;
    protected set;
  }
  public FSpell DeathSpell
  {
    get;
    protected set;
  }
  public string DeathLootTable
  {
    get;
    protected set;
  }
  public string UseLootTable
  {
    get;
    protected set;
  }
  /// <summary>
  /// LootDropRadius starts at 1. AbilityProjectileCount and AbilityChainCount below start at 3, all
  /// from initialisers that Init does not reset.
  /// </summary>
  public int LootDropRadius
  {
    get;
    protected set;
  } = 1;
  public int AbilityProjectileCount
  {
    get;
    protected set;
  } = 3;
  public int AbilityChainCount
  {
    get;
    protected set;
  } = 3;
  public string ConsumeSound
  {
    get;
    protected set;
  }
  public FSpell ExplosionSpell
  {
    get;
    protected set;
  }
  public FSpell PlaceSpell
  {
    get;
    protected set;
  }
  /// <summary>
  /// Null after Init. LoadTriggers creates the manager on the first Triggers element, and DeepCopy
  /// copies it only when it is set.
  /// </summary>
  public FTriggerManager Triggers
  {
    get;
    protected set;
  }
  public bool InstancedInventory
  {
    get;
    protected set;
  }
  public bool HiddenInInventory
  {
    get;
    protected set;
  }
  /// <summary>
  /// Has a public setter. Init sets 1, and the DefaultQuantity attribute replaces it.
  /// </summary>
  public int DefaultQuantity
  {
    get;
    set;
  }
  public bool SkipActualPickup
  {
    get;
    protected set;
  }
  public bool Droppable
  {
    get;
    protected set;
  }
  public string PickupAlias
  {
    get;
    protected set;
  }
  public bool RestoreSavedPosition
  {
    get;
    protected set;
  }
  public bool UseSharedInventory
  {
    get;
    protected set;
  }
  public bool StoreInSharedInventory
  {
    get;
    protected set;
  }
  public string InventoryIcon
  {
    get;
    protected set;
  }

  /// <summary>
  /// Null after Init and created by the first Gear element. A failed gear load is logged but leaves
  /// the object in place.
  /// </summary>
  public FProtoUnitGear Gear
  {
    get;
    protected set;
  }

  /// <summary>
  /// Maps each gear slot to the name of the gear that starts in it. LoadXml keeps one entry per
  /// slot and never stores Slots.None.
  /// </summary>
  protected Dictionary<FGearSlot.Slots, string> mStartingGearNames = new Dictionary<FGearSlot.Slots, string>();
  public Dictionary<FGearSlot.Slots, string> StartingGearNames
  {
    get { return mStartingGearNames; }
  }

  // Explosions are hardcoded here rather than being a normal spell
  // with its own FX component.
  public float BaseExplosionDamage
  {
    get;
    protected set;
}
  public float ExplosionRadius
  {
    get;
    protected set;
}

  /// <summary>
  /// Backs Tags. It holds the base tag, the All tag and whatever Tag elements add or remove.
  /// </summary>
  protected HashSet<int> mTags = new HashSet<int>();

  /// <summary>
  /// Filled from the Item children of Inventory elements. Init clears the same list instance.
  /// </summary>
  public List<FStartingItemInfo> StartingInventoryItems
  {
    get;
    protected set;
  } = new List<FStartingItemInfo>();

  /// <summary>
  /// Chunk names are unique within this list. Init swaps in a new list, so a reference taken before
  /// Init still holds the old chunks.
  /// </summary>
  public List<FProtoLogicChunk> ProtoLogicChunks
  {
    get;
    protected set;
  } = new List<FProtoLogicChunk>();
  /// <summary>
  /// ParsePinNode keeps names unique across this list and PublicOutputPins together.
  /// </summary>
  public List<FProtoPinAlias> PublicInputPins
  {
    get;
    protected set;
  } = new List<FProtoPinAlias>();
  public List<FProtoPinAlias> PublicOutputPins
  {
    get;
    protected set;
  } = new List<FProtoPinAlias>();
  /// <summary>
  /// Signals are not checked for duplicates, so every Signal element that Create accepts is kept.
  /// </summary>
  public List<FProtoSignalAddress> ProtoSignals
  {
    get;
    protected set;
  } = new List<FProtoSignalAddress>();

  /// <summary>
  /// Init sets -1.
  /// </summary>
  public int InstanceLimit
  {
    get;
    protected set;
  }

  public bool ShowInEditorPalette
  {
    get;
    protected set;
  } = true;

  public bool ShowHitpointBar
  {
    get;
    protected set;
  }
  public bool AllowAttackReservations
  {
    get;
    protected set;
  }

  /// <summary>
  /// Null means no outline colour. LoadXml reads it as a hex string through FUtil.ColorFromHex.
  /// </summary>
  public Color? OutlineColor
  {
    get;
    protected set;
  }

  public string ShadowName
  {
    get;
    protected set;
  }

  /// <summary>
  /// Holds sort offsets indexed by section. It is null after Init, has one entry after a
  /// SortOffsetY attribute, and has the highest listed section plus one entries after a SortOffsets
  /// element.
  /// </summary>
  public float[] SortOffsetY { get; protected set; }
  public bool HidePrompt { get; protected set; }
  public bool MaintainTargetAfterWork { get; protected set; }

  public string DungeonMapIcon { get; protected set; }
  /// <summary>
  /// Starts at 1 from its initialiser, and Init does not reset it.
  /// </summary>
  public float DungeonMapSizeMultiplier { get; protected set; } = 1f;
  public bool ShowOnDungeonMap { get; protected set; }
  public bool ShowInHiddenRooms { get; protected set; }

  public float AirAttackProjectionDistance { get; protected set; } = 1f;
  public float BonusRangeAtAttackTag { get; protected set; }
  public bool LoopBrokenAnimation { get; protected set; }
  public bool SuppressDamageFlash { get; protected set; }

  public string Conversation { get; protected set; }
  public string Quip { get; protected set; }
  /// <summary>
  /// QuipProximity and Lifespan start at -1 from their initialisers. QuipHeight gets 0.9 from Init.
  /// </summary>
  public float QuipProximity { get; protected set; } = -1f;
  public float QuipHeight { get; protected set; }
  public float Lifespan { get; protected set; } = -1;

  public string AttackStringID { get; protected set; }
  public string AttackIcon { get; protected set; }
  public string AbilityStringID { get; protected set; }
  public string AbilityIcon { get; protected set; }


  /// <summary>
  /// Leaves every value at its property initialiser, so the damage-type dictionaries are empty and
  /// Name and SimID are unset until Init or DeepCopy fills them.
  /// </summary>
  public FProtoUnit()
  { }



  /// <summary>
  /// Writes a readable description through the log callback. indention is the current prefix and
  /// indent is added once for each nesting level, so nested spells and triggers are printed with
  /// two indents.
  /// </summary>
  public void Dump(string indention, string indent, System.Action<string> log)
  {
    // Print the name, then the id, then the tags.
    if (ParentTagID < 0)
    {
      // A negative ParentTagID means no parent, matching the -1 that Init sets.
      log(indention + "Name=" + Name + ", ID=" + ID + ", NoParent.");
    }
    else
    {
      log(indention + "Name=" + Name + ", ID=" + ID + ", Parent=" + FSimTagManager.GetTagName(ParentTagID) + ".");
    }

    string curLine = "";
    // Tags are written six per log line. The counter resets after the sixth name, and any
    // remainder is flushed after the loop.
    int line = 0;
    foreach (var t in mTags)
    {
      if (line > 0)
      {
        curLine += ", ";
      }
      curLine += FSimTagManager.GetTagName(t);
      ++line;
      // The check is true after the sixth name. For example, 14 tags give lines of 6, 6 and 2
      // names, and the last line is written after the loop.
      if (line > 5)
      {
        log(indention + indent + "Tags=" + curLine);
        curLine = "";
        line = 0;
      }
    }

    if (line > 0)
    {
      log(indention + indent + "Tags=" + curLine);
    }

    log(indention + indent + "MaxHP=" + MaximumHitpoints + ", MaxStamina=" + MaximumStamina + ", MinRange=" + MinimumRange + ", MaxRange=" + MaximumRange);
    string baseDamageStr = "";
    // Entries are joined with no separator. For example, two types A and B with damage 0 and 2
    // give "A(0)B(2)".
    foreach (var damageType in FDamageTypeManager.DamageTypes)
    {
      var bd = BaseDamage.Get(damageType.ID, 0.0f);
      baseDamageStr += string.Format("{0}({1})", damageType.Name, bd);
    }

    string resistDamageStr = "";
    foreach (var damageType in FDamageTypeManager.DamageTypes)
    {
      var dr = DamageResistance.Get(damageType.ID, 0.0f);
      resistDamageStr += string.Format("{0}({1})", damageType.Name, dr);
    }

    // The format puts a space between the prefix and "BaseDamage", unlike the lines built by
    // concatenation.
    log(string.Format("{0} BaseDamage={1}, DamageResistance={2}, BaseHeal={3}, Armor={4}",
      indention + indent, baseDamageStr, resistDamageStr, BaseHeal, Armor));

    log(indention + indent + "ForceToWorld=" + ForceToWorld + ", Moveable=" + Moveable);
    log(indention + indent + "InstanceLimit=" + InstanceLimit);

    // Only the collect, consume and place spells are printed here, and only when they are set.
    // DeathSpell and ExplosionSpell are left out of the dump.
    if (CollectSpell != null)
    {
      log(indention + indent + "CollectSpell:");
      CollectSpell.Dump(indention + indent + indent, indent, log);
    }

    if (ConsumeSpell != null)
    {
      log(indention + indent + "Consume Spell:");
      ConsumeSpell.Dump(indention + indent + indent, indent, log);
    }

    if (PlaceSpell != null)
    {
      log(indention + indent + "Place Spell:");
      PlaceSpell.Dump(indention + indent + indent, indent, log);
    }

    if (Triggers != null)
    {
      log(indention + indent + "Triggers:");
      Triggers.Dump(true, true, indention + indent + indent, indent, log);
    }
  }

  /// <summary>
  /// StartsWith here compares case-sensitively, so a name such as "baseGoblin" does not count.
  /// </summary>
  public bool IsBase()
  {
    // The check is by name prefix only. For example, "BaseGoblin" and "MobRat" both count as base.
    if (Name.StartsWith("Base") || Name.StartsWith("Mob"))
    {
      return true;
    }
    return false;
  }

  //! Initialize.
  public bool Init(int id)
  {
    // Resets every field to its default before a load. The per-type dictionaries get one zero
    // entry for each known damage type, so lookups and Dump see every type.
    SimID = new FSimID(FSimID.IDTypes.ProtoUnit, id);
    Name = "";
    BaseTagID = -1;
    ParentName = "";
    ParentTagID = -1;
    ClassTagID = -1;
    // Clear keeps the same set instance, so a reference obtained from Tags before Init sees the
    // emptied set.
    mTags.Clear();
    DefaultPlayer = "World";

    ForceToWorld = false;
    Moveable = false;
    Obstructs = true;
    BonusObstruct = false;
    Invulnerable = false;
    CanBeRooted = true;
    CanBeBackstabbed = true;

    CanBeTasked = true;

    AttackImpactVerticalOffset = 0.0f;
    ProjectileImpactRadius = FUtil.Epsilon; // Don't allow projectiles to hit us until we explicitly set one

    // Single.MinValue in both components is the no-override marker that HasColliderSizeOverride
    // and HasColliderOffsetOverride test.
    ColliderSizeOverride = new Vector2(Single.MinValue, Single.MinValue);
    ColliderOffsetOverride = new Vector2(Single.MinValue, Single.MinValue);
    // An empty array rather than null, so DeepCopy can read its Length.
    PolygonColliderPoints = new Vector2[0];

    Mass = 0.0f;
    WalkoverPickupDistance = 0.5f;
    DamageInvulnerableTime = 0f;
    DamageLinkTag = "";

    TryToDeoverlap = true;

    MaximumHitpoints = 0.0f;
    MinimumRange = 0.0f;
    MaximumRange = 0.0f;
    // Clear keeps the dictionary instance, and the loop then adds a zero entry for each damage
    // type that FDamageTypeManager lists at this point.
    BaseDamage.Clear();
    foreach (var damageType in FDamageTypeManager.DamageTypes)
    {
      BaseDamage[damageType.ID] = 0.0f;
    }

    DamageResistance.Clear();
    foreach (var damageType in FDamageTypeManager.DamageTypes)
    {
      DamageResistance[damageType.ID] = 0.0f;
    }
    BaseHeal = 0.0f;
    Armor = 0.0f;

    Selectable = true;
    CollectSpell = null;
    ConsumeSpell = null;
    ConsumeSound = "";
    DeathSpell = null;
    ExplosionSpell = null;
    PlaceSpell = null;
    Triggers = null;
    // New list objects replace the old ones rather than clearing them.
    ProtoLogicChunks = new List<FProtoLogicChunk>();
    PublicInputPins = new List<FProtoPinAlias>();
    PublicOutputPins = new List<FProtoPinAlias>();
    ProtoSignals = new List<FProtoSignalAddress>();

    ObstructionRadius = 0.5f;
    HasFootprintObstruction = false;

    // A RunSpeed of -1 is the unset value, not a real speed.
    RunSpeed = -1.0f;
    WalkSpeed = 1.0f;
    FlyingHeight = 0.0f;

    SearchDistance = 0.0f;
    // SearchAreaGO is reset to null, not to an empty string.
    SearchAreaGO = null;
    SearchMinDot = -1.0f;
    SearchThroughWalls = false;
    LeashDistance = 0;
    ForcedThinkTimeout = 0.0f;
    WanderTimeout = 0.0f;
    WanderTimeoutVariance = 0.0f;
    // With -1 the unit does not wander, because Wanders needs WanderDistance >= 0.
    WanderDistance = -1.0f;
    // Init sets a follow distance of 2, while wandering stays off through the -1 below.
    FollowDistance = 2.0f;
    HasIdleActions = true;
    IdleTimeout = -1.0f;
    IdleTimeoutVariance = 0.0f;
    BuddyIdleTimeout = -1.0f;

    // Both loot tables are null after Init, meaning no table has been named.
    DeathLootTable = null;
    UseLootTable = null;
    AIType = "";
    HealOverTime = 0.0f;
    // After death the unit waits 5 and then fades over 1, unless the XML supplies DeathFadeDelay
    // or DeathFadeTime.
    DeathFadeDelay = 5f;
    DeathFadeTime = 1f;

    InstancedInventory = false;
    HiddenInInventory = false;
    InventoryIcon = "";
    DefaultQuantity = 1;
    StoreInSharedInventory = false;
    UseSharedInventory = false;
    RestoreSavedPosition = false;
    BaseExplosionDamage = 0.0f;
    ExplosionRadius = 0.0f;
    TalkSound = "";
    SelectSound = "";
    PickupSound = "";
    PickupEffect = "";
    OpenSound = "";
    LockedSound = "";
    BreakSound = "";
    SwitchOnSound = "";
    SwitchOffSound = "";
    WhileOnSound = "";
    ButtonSound = "";
    HintSound = "";
    InteractSound = "";
    PushSound = "";
    ConvoOpenSound = "";
    ConvoCloseSound = "";
    ItemRequirementMetSound = "";
    ConsumeUnlockItem = false;

    ProjectileSpeed = 5.0f;
    ProjectileTurnSpeed = -1.0f;
    ProjectileRadius = 0.5f;
    BlocksProjectiles = true;
    CelebrateWhenPickedUp = false;

    GOTreeName = "";
    Icon = "";

    // The bored timeout starts at 45 with a variance of 10.
    BoredTimeout = 45f;
    BoredTimeoutVariance = 10f;

    Cost = 0;
    SellPrice = 0;
    RandomRotation = false;
    NoRotation = false;
    FixedRotation = Vector3.zero;
    CanRotateDuringActions = true;
    DeathFX = "GenericDeathPoof";
    HitFX = "";
    HitTargetFX = "";
    DamageTakenSoundSet = null;
    ExplosionFX = "";

    // Gear is reset to null, so the next Gear element builds a fresh object.
    Gear = null;
    mStartingGearNames.Clear();
    StartingInventoryItems.Clear();

    InstanceLimit = -1;

    AllowAttackReservations = false;

    ShowHitpointBar = true;

    OutlineColor = null;

    ShadowName = "";

    // Null means no sort offsets. DeepCopy keeps it null for the copy as well.
    SortOffsetY = null;
    HidePrompt = false;
    MaintainTargetAfterWork = true;

    ShowInHiddenRooms = true;

    QuipHeight = 0.9f;

    // Init has no failure path and always returns true.
    return true;
  }

  /// <summary>
  /// Builds an independent clone under a new SimID but keeps the same Name. Dictionaries, arrays,
  /// spells, triggers, logic chunks, pins, signals, gear and starting items are all copied, so
  /// editing the clone leaves this template unchanged.
  /// </summary>
  public FProtoUnit DeepCopy(int newID)
  {
    // Built with the constructor rather than Init, so the lists come from the property
    // initialisers and the copy's dictionaries are replaced below.
    FProtoUnit newCopy = new FProtoUnit();
    // Only the ID changes. Name, and therefore the gear name and the GOTree fallback, stay the
    // same as the source's.
    newCopy.SimID = new FSimID(FSimID.IDTypes.ProtoUnit, newID);
    newCopy.Name = Name;
    newCopy.BaseTagID = BaseTagID;
    newCopy.ClassTagID = ClassTagID;
    // Tags are added one by one into the copy's own set, so adding or removing a tag on one
    // template does not affect the other.
    foreach (int tagID in mTags)
    {
      newCopy.mTags.Add(tagID);
    }

    newCopy.DefaultPlayer = DefaultPlayer;

    newCopy.ForceToWorld = ForceToWorld;
    newCopy.Moveable = Moveable;
    newCopy.Obstructs = Obstructs;
    newCopy.BonusObstruct = BonusObstruct;
    newCopy.Invulnerable = Invulnerable;
    newCopy.CanBeRooted = CanBeRooted;
    newCopy.CanBeTasked = CanBeTasked;
    newCopy.CanBeBackstabbed = CanBeBackstabbed;

    newCopy.AttackImpactVerticalOffset = AttackImpactVerticalOffset;
    newCopy.ProjectileImpactRadius = ProjectileImpactRadius;
    
    newCopy.KnockbackResistance = KnockbackResistance;
    newCopy.StunResistance = StunResistance;
    newCopy.UnstunnableByOthers = UnstunnableByOthers;
    // A new dictionary, so resistance edits on the copy do not reach the source.
    newCopy.DamageResistance = new Dictionary<int, float>(DamageResistance);

    newCopy.ColliderSizeOverride = ColliderSizeOverride;
    newCopy.ColliderOffsetOverride = ColliderOffsetOverride;
    // Vector2 is a value type, so the new array holds separate point values.
    newCopy.PolygonColliderPoints = new Vector2[PolygonColliderPoints.Length];
    PolygonColliderPoints.CopyTo(newCopy.PolygonColliderPoints, 0);

    newCopy.Mass = Mass;
    newCopy.WalkoverPickupDistance = WalkoverPickupDistance;
    newCopy.DamageInvulnerableTime = DamageInvulnerableTime;
    newCopy.DamageLinkTag = DamageLinkTag;

    newCopy.TryToDeoverlap = TryToDeoverlap;
    newCopy.TargetEngagementLimit = TargetEngagementLimit;

    newCopy.MaximumHitpoints = MaximumHitpoints;
    newCopy.MaximumStamina = MaximumStamina;
    newCopy.StaminaOverTime = StaminaOverTime;
    newCopy.MaximumEnergy = MaximumEnergy;
    newCopy.StartingEnergy = StartingEnergy;
    newCopy.MinimumRange = MinimumRange;
    newCopy.MaximumRange = MaximumRange;
    // A new dictionary, like DamageResistance, so damage edits on the copy stay on the copy.
    newCopy.BaseDamage = new Dictionary<int, float>(BaseDamage);
    newCopy.BaseHeal = BaseHeal;
    newCopy.Armor = Armor;

    newCopy.CriticalChance = CriticalChance;
    newCopy.CriticalDamageModifier = CriticalDamageModifier;
    newCopy.AdditionalCritChanceIfBehindTarget = AdditionalCritChanceIfBehindTarget;
    newCopy.StunnedDamageModifier = StunnedDamageModifier;

    newCopy.Selectable = Selectable;
    // Each spell is cloned through its own DeepCopy, so the two templates never share an FSpell.
    if (CollectSpell != null)
    {
      newCopy.CollectSpell = CollectSpell.DeepCopy();
    }
    else
    {
      newCopy.CollectSpell = null;
    }

    newCopy.SkipActualPickup = SkipActualPickup;
    newCopy.Droppable = Droppable;
    newCopy.PickupAlias = PickupAlias;

    newCopy.ConsumeSound = ConsumeSound;

    if (ConsumeSpell != null)
    {
      newCopy.ConsumeSpell = ConsumeSpell.DeepCopy();
    }
    else
    {
      newCopy.ConsumeSpell = null;
    }

    if (DeathSpell != null)
    {
      newCopy.DeathSpell = DeathSpell.DeepCopy();
    }
    else
    {
      newCopy.DeathSpell = null;
    }

    if (ExplosionSpell != null)
    {
      newCopy.ExplosionSpell = ExplosionSpell.DeepCopy();
    }
    else
    {
      newCopy.ExplosionSpell = null;
    }

    if (PlaceSpell != null)
    {
      newCopy.PlaceSpell = PlaceSpell.DeepCopy();
    }
    else
    {
      newCopy.PlaceSpell = null;
    }

    // With no else branch, the copy keeps the null it was constructed with when the source has no
    // triggers.
    if (Triggers != null)
    {
      newCopy.Triggers = Triggers.DeepCopy();
    }

    // The lists are fresh from the constructor, so Clear only guards the fill. Chunks are cloned
    // in source order.
    newCopy.ProtoLogicChunks.Clear();
    for (int i = 0; i < ProtoLogicChunks.Count; ++i)
    {
      FProtoLogicChunk newLogicChunk = ProtoLogicChunks[i].DeepCopy();
      newCopy.ProtoLogicChunks.Add(newLogicChunk);
    }

    newCopy.PublicInputPins.Clear();
    for (int i = 0; i < PublicInputPins.Count; ++i)
    {
      // Pins and signals are duplicated through their static Clone helpers and keep the source
      // order.
      var newInputPin = FProtoPinAlias.Clone(PublicInputPins[i]);
      newCopy.PublicInputPins.Add(newInputPin);
    }
    newCopy.PublicOutputPins.Clear();
    for (int i = 0; i < PublicOutputPins.Count; ++i)
    {
      var newOutputPin = FProtoPinAlias.Clone(PublicOutputPins[i]);
      newCopy.PublicOutputPins.Add(newOutputPin);
    }
    newCopy.ProtoSignals.Clear();
    for (int i = 0; i < ProtoSignals.Count; ++i)
    {
      var newProtoSignal = FProtoSignalAddress.Clone(ProtoSignals[i]);
      newCopy.ProtoSignals.Add(newProtoSignal);
    }

    newCopy.RunSpeed = RunSpeed;
    newCopy.RunAnimSpeed = RunAnimSpeed;
    newCopy.WalkSpeed = WalkSpeed;
    newCopy.FlyingHeight = FlyingHeight;
    newCopy.ObstructionRadius = ObstructionRadius;
    newCopy.HasFootprintObstruction = HasFootprintObstruction;
    newCopy.SearchDistance = SearchDistance;
    newCopy.SearchAreaGO = SearchAreaGO;
    newCopy.SearchMinDot = SearchMinDot;
    newCopy.SearchThroughWalls = SearchThroughWalls;
    newCopy.LeashDistance = LeashDistance;
    newCopy.ForcedThinkTimeout = ForcedThinkTimeout;
    newCopy.WanderTimeout = WanderTimeout;
    newCopy.WanderTimeoutVariance = WanderTimeoutVariance;
    newCopy.WanderDistance = WanderDistance;
    newCopy.FollowDistance = FollowDistance;
    newCopy.HasIdleActions = HasIdleActions;
    newCopy.IdleTimeout = IdleTimeout;
    newCopy.IdleTimeoutVariance = IdleTimeoutVariance;
    newCopy.BuddyIdleTimeout = BuddyIdleTimeout;
    newCopy.RespondToAttacks = RespondToAttacks;
    newCopy.AutoAttacks = AutoAttacks;
    newCopy.DeathLootTable = DeathLootTable;
    newCopy.UseLootTable = UseLootTable;
    newCopy.LootDropRadius = LootDropRadius;
    newCopy.AbilityProjectileCount = AbilityProjectileCount;
    newCopy.AbilityChainCount = AbilityChainCount;
    newCopy.TalkSound = TalkSound;
    newCopy.SelectSound = SelectSound;
    newCopy.PickupSound = PickupSound;
    newCopy.DoPickupFlyoff = DoPickupFlyoff;
    newCopy.PickupEffect = PickupEffect;
    newCopy.OpenSound = OpenSound;
    newCopy.LockedSound = LockedSound;
    newCopy.BreakSound = BreakSound;
    newCopy.SwitchOffSound = SwitchOffSound;
    newCopy.SwitchOnSound = SwitchOnSound;
    newCopy.WhileOnSound = WhileOnSound;
    newCopy.ButtonSound = ButtonSound;
    newCopy.HintSound = HintSound;
    newCopy.InteractSound = InteractSound;
    newCopy.PushSound = PushSound;
    newCopy.ConvoOpenSound = ConvoOpenSound;
    newCopy.ConvoCloseSound = ConvoCloseSound;
    newCopy.ItemRequirementMetSound = ItemRequirementMetSound;
    newCopy.ConsumeUnlockItem = ConsumeUnlockItem;
    newCopy.SpawnAtLootSourcePosition = SpawnAtLootSourcePosition;
    newCopy.SpawnAtLootSourceGroundPosition = SpawnAtLootSourceGroundPosition;
    newCopy.UseSharedInventory = UseSharedInventory;
    newCopy.RestoreSavedPosition = RestoreSavedPosition;
    newCopy.StoreInSharedInventory = StoreInSharedInventory;
    newCopy.CelebrateWhenPickedUp = CelebrateWhenPickedUp;
    newCopy.GOTreeName = GOTreeName;
    newCopy.Icon = Icon;
    newCopy.ProjectileSpeed = ProjectileSpeed;
    newCopy.ProjectileFlyHeight = ProjectileFlyHeight;
    newCopy.ProjectileTurnSpeed = ProjectileTurnSpeed;
    newCopy.ProjectileRadius = ProjectileRadius;
    newCopy.BlocksProjectiles = BlocksProjectiles;
    newCopy.BoredTimeout = BoredTimeout;
    newCopy.BoredTimeoutVariance = BoredTimeoutVariance;
    newCopy.Cost = Cost;
    newCopy.SellPrice = SellPrice;
    newCopy.RandomRotation = RandomRotation;
    newCopy.NoRotation = NoRotation;
    newCopy.FixedRotation = FixedRotation;
    newCopy.CanRotateDuringActions = CanRotateDuringActions;
    newCopy.DeathFX = DeathFX;
    newCopy.DamageTakenSoundSet = DamageTakenSoundSet;
    newCopy.HitFX = HitFX;
    newCopy.HitTargetFX = HitTargetFX;
    newCopy.ExplosionFX = ExplosionFX;

    newCopy.AIType = AIType;
    newCopy.SetsOffAlarm = SetsOffAlarm;
    newCopy.SpawnAnimation = SpawnAnimation;
    newCopy.IdleAnimationLoops = IdleAnimationLoops;

    newCopy.HealOverTime = HealOverTime;
    newCopy.DeathFadeTime = DeathFadeTime;
    newCopy.DeathFadeDelay = DeathFadeDelay;
    newCopy.BlockDuration = BlockDuration;
    newCopy.BlockFailStunDuration = BlockFailStunDuration;

    newCopy.InstancedInventory = InstancedInventory;
    newCopy.HiddenInInventory = HiddenInInventory;
    newCopy.InventoryIcon = InventoryIcon;
    newCopy.MaxStackSize = MaxStackSize;
    newCopy.MaxNumberStacks = MaxNumberStacks;
    newCopy.DefaultQuantity = DefaultQuantity;
    newCopy.BaseExplosionDamage = BaseExplosionDamage;
    newCopy.ExplosionRadius = ExplosionRadius;

    newCopy.InstanceLimit = InstanceLimit;
    newCopy.ShowHitpointBar = ShowHitpointBar;
    newCopy.AllowAttackReservations = AllowAttackReservations;
    // OutlineColor is a nullable value type, so the copy gets its own colour value.
    newCopy.OutlineColor = OutlineColor;
    newCopy.ShadowName = ShadowName;
    newCopy.HidePrompt = HidePrompt;
    newCopy.MaintainTargetAfterWork = MaintainTargetAfterWork;

    newCopy.ShowInEditorPalette = ShowInEditorPalette;

    newCopy.DungeonMapIcon = DungeonMapIcon;
    newCopy.DungeonMapSizeMultiplier = DungeonMapSizeMultiplier;
    newCopy.ShowOnDungeonMap = ShowOnDungeonMap;
    newCopy.ShowInHiddenRooms = ShowInHiddenRooms;

    newCopy.AirAttackProjectionDistance = AirAttackProjectionDistance;
    newCopy.BonusRangeAtAttackTag = BonusRangeAtAttackTag;
    newCopy.LoopBrokenAnimation = LoopBrokenAnimation;
    newCopy.SuppressDamageFlash = SuppressDamageFlash;

    newCopy.Conversation = Conversation;
    newCopy.Quip = Quip;
    newCopy.QuipProximity = QuipProximity;
    newCopy.QuipHeight = QuipHeight;
    newCopy.Lifespan = Lifespan;

    // The buff is assigned by reference, so both templates share one FBuff.
    newCopy.InInventoryBuff = InInventoryBuff;
    newCopy.UseDeathParamsFX = UseDeathParamsFX;

    newCopy.AttackStringID = AttackStringID;
    newCopy.AttackIcon = AttackIcon;
    newCopy.AbilityStringID = AbilityStringID;
    newCopy.AbilityIcon = AbilityIcon;

    // A null or empty SortOffsetY stays null on the copy.
    if (SortOffsetY != null && SortOffsetY.Length > 0)
    {
      newCopy.SortOffsetY = new float[SortOffsetY.Length];
      Array.Copy(SortOffsetY, newCopy.SortOffsetY, SortOffsetY.Length);
    }

    if (Gear != null)
    {
      // The gear copy is given this template's Name.
      newCopy.Gear = Gear.DeepCopy(Name);
    }
    else
    {
      newCopy.Gear = null;
    }

    // Keys are enum values and values are strings, so copying each pair gives a fully separate
    // map.
    foreach (KeyValuePair<FGearSlot.Slots, string> kvp in mStartingGearNames)
    {
      newCopy.mStartingGearNames.Add(kvp.Key, kvp.Value);
    }

    // Each starting item goes through its own DeepCopy before it is added.
    for( int i = 0; i < StartingInventoryItems.Count; ++i )
    {
      newCopy.StartingInventoryItems.Add( StartingInventoryItems[i].DeepCopy() );
    }

    return newCopy;
  }


  //! Load this data from an XML element.
  public bool LoadXml(XmlElement root)
  {
    // Name
    Name = root.GetAttrib("Name", Name);

    // The base tag is made from Name, so Name has to be read first. With Init's empty Name, every
    // unnamed template would share one tag.
    BaseTagID = FSimTagManager.GetOrCreateTagID(Name);
    // Adding to a set means a repeat load with the same Name adds nothing new. A load with a
    // different Name adds a second base tag and keeps the first.
    mTags.Add(BaseTagID);
    mTags.Add(FSimTagManager.AllTagID); // This should make it so that things match when we search for 'All'

    // From here on each read passes the current value as its fallback, so an attribute missing
    // from the XML keeps what Init or an earlier LoadXml left.
    DefaultPlayer = root.GetAttrib("DefaultPlayer", DefaultPlayer);

    ForceToWorld = root.GetAttrib("ForceToWorld", ForceToWorld);
    Moveable = root.GetAttrib("Moveable", Moveable);
    Obstructs = root.GetAttrib("Obstructs", Obstructs);
    BonusObstruct = root.GetAttrib("BonusObstruct", BonusObstruct);
    Invulnerable = root.GetAttrib("Invulnerable", Invulnerable);
    CanBeRooted = root.GetAttrib("CanBeRooted", CanBeRooted);
    CanBeBackstabbed = root.GetAttrib("CanBeBackstabbed", CanBeBackstabbed);
    CanBeTasked = root.GetAttrib("CanBeTasked", CanBeTasked);

    AttackImpactVerticalOffset = root.GetAttrib("AttackImpactVerticalOffset", AttackImpactVerticalOffset);
    ProjectileImpactRadius = root.GetAttrib("ProjectileImpactRadius", ProjectileImpactRadius);

    KnockbackResistance = root.GetAttrib("KnockbackResistance", KnockbackResistance);
    StunResistance = root.GetAttrib("StunResistance", StunResistance);
    UnstunnableByOthers = root.GetAttrib("UnstunnableByOthers", UnstunnableByOthers);

    // Both vectors are read through the Unity-type attribute helper. Without the attribute, the
    // MinValue marker keeps the matching Has…Override property false.
    ColliderSizeOverride = FXmlElementExtensionsUnityTypes.GetAttrib(root, "ColliderSizeOverride", ColliderSizeOverride);
    ColliderOffsetOverride = FXmlElementExtensionsUnityTypes.GetAttrib(root, "ColliderOffsetOverride", ColliderOffsetOverride);

    Mass = root.GetAttrib("Mass", Mass);
    WalkoverPickupDistance = root.GetAttrib("WalkoverPickupDistance", WalkoverPickupDistance);
    DamageInvulnerableTime = root.GetAttrib("DamageInvulnerableTime", DamageInvulnerableTime);
    DamageLinkTag = root.GetAttrib("DamageLinkTag", DamageLinkTag);

    TryToDeoverlap = root.GetAttrib("TryToDeoverlap", TryToDeoverlap);
    TargetEngagementLimit = root.GetAttrib("TargetEngagementLimit", TargetEngagementLimit);

    MaximumHitpoints = root.GetAttrib("MaximumHitpoints", MaximumHitpoints);
    MaximumStamina = root.GetAttrib("MaximumStamina", MaximumStamina);
    StaminaOverTime = root.GetAttrib("StaminaOverTime", StaminaOverTime);

    MaximumEnergy = root.GetAttrib("MaximumEnergy", MaximumEnergy);
    StartingEnergy = root.GetAttrib("StartingEnergy", StartingEnergy);

    MinimumRange = root.GetAttrib("MinimumRange", MinimumRange);
    MaximumRange = root.GetAttrib("MaximumRange", MaximumRange);

    BaseHeal = root.GetAttrib("BaseHeal", BaseHeal);
    Armor = root.GetAttrib("Armor", Armor);

    CriticalChance = root.GetAttrib("CriticalChance", CriticalChance);
    CriticalDamageModifier = root.GetAttrib("CriticalDamageModifier", CriticalDamageModifier);
    AdditionalCritChanceIfBehindTarget = root.GetAttrib("AdditionalCritChanceIfBehindTarget", AdditionalCritChanceIfBehindTarget);
    StunnedDamageModifier = root.GetAttrib("StunnedDamageModifier", StunnedDamageModifier);
    BlockDuration = root.GetAttrib("BlockDuration", BlockDuration);
    BlockFailStunDuration = root.GetAttrib("BlockFailStunDuration", BlockFailStunDuration);

    Selectable = root.GetAttrib("Selectable", Selectable);

    ObstructionRadius = root.GetAttrib("ObstructionRadius", ObstructionRadius);
    HasFootprintObstruction = root.GetAttrib("HasFootprintObstruction", HasFootprintObstruction);
    // With no RunSpeed attribute, the -1 unset value from Init stays.
    RunSpeed = root.GetAttrib("RunSpeed", RunSpeed);
    RunAnimSpeed = root.GetAttrib("RunAnimSpeed", RunAnimSpeed);
    WalkSpeed = root.GetAttrib("WalkSpeed", WalkSpeed);
    FlyingHeight = root.GetAttrib("FlyingHeight", FlyingHeight);

    SearchDistance = root.GetAttrib("SearchDistance", SearchDistance);
    SearchAreaGO = root.GetAttrib("SearchAreaGO", SearchAreaGO);
    SearchMinDot = root.GetAttrib("SearchMinDot", SearchMinDot);
    SearchThroughWalls = root.GetAttrib("SearchThroughWalls", SearchThroughWalls);
    LeashDistance = root.GetAttrib("LeashDistance", LeashDistance);
    ForcedThinkTimeout = root.GetAttrib("ForcedThinkTimeout", ForcedThinkTimeout);
    WanderTimeout = root.GetAttrib("WanderTimeout", WanderTimeout);
    WanderTimeoutVariance = root.GetAttrib("WanderTimeoutVariance", WanderTimeoutVariance);
    WanderDistance = root.GetAttrib("WanderDistance", WanderDistance);
    FollowDistance = root.GetAttrib("FollowDistance", FollowDistance);
    HasIdleActions = root.GetAttrib("HasIdleActions", HasIdleActions);
    IdleTimeout = root.GetAttrib("IdleTimeout", IdleTimeout);
    IdleTimeoutVariance = root.GetAttrib("IdleTimeoutVariance", IdleTimeoutVariance);
    BuddyIdleTimeout = root.GetAttrib("BuddyIdleTimeout", BuddyIdleTimeout);
    RespondToAttacks = root.GetAttrib("RespondToAttacks", RespondToAttacks);
    AutoAttacks = root.GetAttrib("AutoAttacks", AutoAttacks);
    DeathLootTable = root.GetAttrib("DeathLootTable", DeathLootTable);
    UseLootTable = root.GetAttrib("UseLootTable", UseLootTable);
    LootDropRadius = root.GetAttrib("LootDropRadius", LootDropRadius);
    AbilityProjectileCount = root.GetAttrib("AbilityProjectileCount", AbilityProjectileCount);
    AbilityChainCount = root.GetAttrib("AbilityChainCount", AbilityChainCount);

    AIType = root.GetAttrib("AIType", AIType);
    SetsOffAlarm = root.GetAttrib("SetsOffAlarm", SetsOffAlarm);
    IdleAnimationLoops = root.GetAttrib("IdleAnimationLoops", IdleAnimationLoops);
    SpawnAnimation = root.GetAttrib("SpawnAnimation", SpawnAnimation);

    HealOverTime = root.GetAttrib("HealOverTime", HealOverTime);
    DeathFadeTime = root.GetAttrib("DeathFadeTime", DeathFadeTime);
    DeathFadeDelay = root.GetAttrib("DeathFadeDelay", DeathFadeDelay);

    InstancedInventory = root.GetAttrib("InstancedInventory", InstancedInventory);
    HiddenInInventory = root.GetAttrib("HiddenInInventory", HiddenInInventory);
    InventoryIcon = root.GetAttrib("InventoryIcon", InventoryIcon);
    MaxStackSize = root.GetAttrib("MaxStackSize", MaxStackSize);
    MaxNumberStacks = root.GetAttrib("MaxNumberStacks", MaxNumberStacks);
    DefaultQuantity = root.GetAttrib("DefaultQuantity", DefaultQuantity);
    BaseExplosionDamage = root.GetAttrib("BaseExplosionDamage", BaseExplosionDamage);
    ExplosionRadius = root.GetAttrib("ExplosionRadius", ExplosionRadius);

    InstanceLimit = root.GetAttrib("InstanceLimit", InstanceLimit);
    ShowHitpointBar = root.GetAttrib("ShowHitpointBar", ShowHitpointBar);
    AllowAttackReservations = root.GetAttrib("AllowAttackReservations", AllowAttackReservations);

    TalkSound = root.GetAttrib("TalkSound", TalkSound);
    SelectSound = root.GetAttrib("SelectSound", SelectSound);
    PickupSound = root.GetAttrib("PickupSound", PickupSound);
    DoPickupFlyoff = root.GetAttrib("DoPickupFlyoff", DoPickupFlyoff);
    PickupEffect = root.GetAttrib("PickupEffect", PickupEffect);
    OpenSound = root.GetAttrib("OpenSound", OpenSound);
    LockedSound = root.GetAttrib("LockedSound", LockedSound);
    BreakSound = root.GetAttrib("BreakSound", BreakSound);
    SwitchOnSound = root.GetAttrib("SwitchOnSound", SwitchOnSound);
    SwitchOffSound = root.GetAttrib("SwitchOffSound", SwitchOffSound);
    WhileOnSound = root.GetAttrib("WhileOnSound");
    ButtonSound = root.GetAttrib("ButtonSound", ButtonSound);
    HintSound = root.GetAttrib("HintSound", HintSound);
    InteractSound = root.GetAttrib("InteractSound", InteractSound);
    PushSound = root.GetAttrib("PushSound", PushSound);
    ConvoOpenSound = root.GetAttrib("ConvoOpenSound", ConvoOpenSound);
    ConvoCloseSound = root.GetAttrib("ConvoCloseSound", ConvoCloseSound);
    ItemRequirementMetSound = root.GetAttrib("ItemRequirementMetSound", ItemRequirementMetSound);
    ConsumeUnlockItem = root.GetAttrib("ConsumeUnlockItem", ConsumeUnlockItem);
    SpawnAtLootSourcePosition = root.GetAttrib("SpawnAtLootSourcePosition", SpawnAtLootSourcePosition);
    SpawnAtLootSourceGroundPosition = root.GetAttrib("SpawnAtLootSourceGroundPosition", SpawnAtLootSourceGroundPosition);

    SkipActualPickup = root.GetAttrib("SkipActualPickup", SkipActualPickup);
    Droppable = root.GetAttrib("Droppable", Droppable);
    PickupAlias = root.GetAttrib("PickupAlias", PickupAlias);
    UseDeathParamsFX = root.GetAttrib("UseDeathParamsFX", UseDeathParamsFX);

    if (root.HasAttribute("SortOffsetY"))
    {
      // A plain SortOffsetY attribute gives a one-entry array. Child elements are parsed later in
      // this method, so a SortOffsets element replaces this array.
      SortOffsetY = new float[1];
      // 0 is the fallback handed to GetAttrib for this read.
      SortOffsetY[0] = root.GetAttrib("SortOffsetY", 0f);
    }

    // A missing attribute leaves any earlier colour in place. An attribute that is present but
    // blank clears it back to null.
    string outlineColorHex = root.GetAttrib("OutlineColor");
    if (outlineColorHex != null)
    {
      if (outlineColorHex.Trim().Length > 0)
      {
        // A non-blank string is turned into a colour through FUtil.ColorFromHex.
        OutlineColor = FUtil.ColorFromHex(outlineColorHex);
      }
      else
      {
        OutlineColor = null;
      }
    }

    // Children are handled in document order, which matters for Tag removal, for repeated elements
    // where the last one wins, and for SortOffsets replacing the attribute array. Non-element
    // nodes and unknown element names are skipped.
    foreach (XmlNode childNode in root.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement childElement = childNode as XmlElement;
        if (childElement.Name == "Tag")
        {
          // Tag elements are applied in order, so a Remove only affects tags added before it.
          ParseTagNode(childElement);
        }
        else if (childElement.Name == "LogicChunk")
        {
          ParseLogicChunkNode(childElement);
        }
        else if (childElement.Name == "InputPin")
        {
          ParsePinNode(childElement, isInputPin: true);
        }
        else if (childElement.Name == "OutputPin")
        {
          ParsePinNode(childElement, isInputPin: false);
        }
        else if (childElement.Name == "Signal")
        {
          ParseSignalNode(childElement);
        }
        else if (childElement.Name == "CollectSpell")
        {
          // An existing spell object is reused, so a second CollectSpell element loads into the
          // same instance. A spell load failure aborts the whole unit load.
          if (CollectSpell == null)
          {
            CollectSpell = new FSpell();
          }
          // The spell is loaded with this unit's Name as owner and with Name plus ".Collect" as
          // its key. The other spell branches use ".Consume", ".Death", ".Explosion" and ".Place".
          if (!CollectSpell.LoadXml(childElement, Name, FSpell.OwnerTypes.Unit, Name + ".Collect"))
          {
            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for collect spell.");
            return false;
          }
        }
        else if (childElement.Name == "ConsumeSpell")
        {
          if (ConsumeSpell == null)
          {
            ConsumeSpell = new FSpell();
          }
          if (!ConsumeSpell.LoadXml(childElement, Name, FSpell.OwnerTypes.Unit, Name + ".Consume"))
          {
            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for consume spell.");
            return false;
          }
          // The consume sound is read from the ConsumeSpell element, not from the unit root.
          ConsumeSound = childElement.GetAttrib("Sound", ConsumeSound);
        }
        else if (childElement.Name == "DeathSpell")
        {
          if (DeathSpell == null)
          {
            DeathSpell = new FSpell();
          }
          if (!DeathSpell.LoadXml(childElement, Name, FSpell.OwnerTypes.Unit, Name + ".Death"))
          {
            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for death spell.");
            return false;
          }
        }
        else if (childElement.Name == "ExplosionSpell")
        {
          if (ExplosionSpell == null)
          {
            ExplosionSpell = new FSpell();
          }
          if (!ExplosionSpell.LoadXml(childElement, Name, FSpell.OwnerTypes.Unit, Name + ".Explosion"))
          {
            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for explosion spell.");
            return false;
          }
        }
        else if (childElement.Name == "PlaceSpell")
        {
          if (PlaceSpell == null)
          {
            PlaceSpell = new FSpell();
          }
          if (!PlaceSpell.LoadXml(childElement, Name, FSpell.OwnerTypes.Unit, Name + ".Place"))
          {
            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for place spell.");
            return false;
          }
        }
        else if (childElement.Name == "Gear")
        {
          if (Gear == null)
          {
            Gear = new FProtoUnitGear();
          }
          // A Gear load failure is only logged, and loading continues, unlike the spell elements.
          if (!Gear.LoadXML(childElement, Name))
          {
            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for Gear Data.");
          }
        }
        else if (childElement.Name == "StartingGear")
        {
          // Both reads pass no fallback, so a missing Slot goes into TryParse as whatever
          // GetAttrib returns.
          string startingGearName = childElement.GetAttrib("Name");
          string slotAsString = childElement.GetAttrib("Slot");

          // Each slot may appear once. Slot None, an unparsable slot and a repeated slot all abort
          // the load.
          FGearSlot.Slots slot = FGearSlot.Slots.None;
          // TryParse writes the parsed slot through ref. When it returns false, the load is
          // aborted.
          if (FEnum.TryParse(slotAsString, ref slot))
          {
            if (slot == FGearSlot.Slots.None)
            {
              FSim.Error("FSimProtoUnit::LoadXml: Invalid starting gear slot for '" + startingGearName + "' on '" + Name + "'.");
              return false;
            }
            else
            {
              if (mStartingGearNames.ContainsKey(slot))
              {
                FSim.Error("FSimProtoUnit::LoadXml: Multiple starting gear specified for '" + slot + "' for '" + Name + "'.");
                return false;
              }
              else
              {
                mStartingGearNames.Add(slot, startingGearName);
              }
            }
          }
          else
          {
            FSim.Error("FSimProtoUnit::LoadXml: No slot specified for '" + startingGearName + "' on '" + Name + "'.");
            return false;
          }
        }
        else if (childElement.Name == "Inventory")
        {
          ParseInventoryNode(childElement);
        }
        else if (childElement.Name == "Triggers")
        {
          LoadTriggers(childElement);
        }
        else if (childElement.Name == "InInventoryBuff")
        {
          // Each InInventoryBuff element replaces the buff with a new one built by
          // FBuff.CreateFromXml.
          InInventoryBuff = FBuff.CreateFromXml(childElement);
        }
        else if (childElement.Name == "BaseDamage")
        {
          string damageTypeName = childElement.GetAttrib("DamageType", null);
          // An unknown or missing DamageType name aborts the whole LoadXml with false, and fields
          // already read keep their new values.
          FDamageType damageType = FDamageTypeManager.GetDamageTypeByName(damageTypeName);
          if( damageType == null )
          {
            FSim.Error("FProtoUnit.LoadXml: Invalid BaseDamage DamageType '" + damageTypeName + "' specified.");
            return false;
          }
          // A missing Amount counts as 0. Negative amounts abort the load. A later element for the
          // same damage type overwrites the earlier one.
          float amount = childElement.GetAttrib("Amount", 0.0f);
          if (amount < 0.0f)
          {
            FSim.Error("FProtoUnit.LoadXml: Negative BaseDamage damage amount '" + amount +"' specified.");
            return false;
          }
          BaseDamage[damageType.ID] = amount;
        }
        else if ( childElement.Name == "DamageResistance")
        {
          string damageTypeName = childElement.GetAttrib("DamageType", null);
          FDamageType damageType = FDamageTypeManager.GetDamageTypeByName(damageTypeName);
          if (damageType == null)
          {
            FSim.Error("FProtoUnit.LoadXml: Invalid DamageResistance DamageType '" + damageTypeName + "' specified.");
            return false;
          }
          // Follows the same rules as BaseDamage: 0 when Amount is missing, negatives rejected,
          // and the last entry wins.
          float amount = childElement.GetAttrib("Amount", 0.0f);
          if (amount < 0.0f)
          {
            FSim.Error("FProtoUnit.LoadXml: Negative DamageResistance damage amount '" + amount + "' specified.");
            return false;
          }
          DamageResistance[damageType.ID] = amount;
        }
        else if (childElement.Name == "PolygonColliderPoints")
        {
          List<Vector2> storedPoints = new List<Vector2>();
          // Each element child adds its Position attribute, or zero when that is missing, whatever
          // the child's name. An element with no element children leaves the earlier points in
          // place.
          foreach (XmlNode pointNode in childElement.ChildNodes)
          {
            if (pointNode.NodeType == XmlNodeType.Element)
            {
              XmlElement element = pointNode as XmlElement;
              storedPoints.Add(FXmlElementExtensionsUnityTypes.GetAttrib(element, "Position", Vector2.zero));
              PolygonColliderPoints = storedPoints.ToArray();
            }
          }
        }
        else if (childElement.Name == "SortOffsets")
        {
          // The pooled list goes back to the pool at the end of this branch. No early return sits
          // between Get and Release.
          var sortOffsets = FListPool<Tuple<int, float>>.Get();
          foreach (XmlNode pointNode in childElement.ChildNodes)
          {
            if (pointNode.NodeType == XmlNodeType.Element)
            {
              XmlElement element = pointNode as XmlElement;
              // Section defaults to -1, which the next check treats as no section, while Y
              // defaults to 0.
              int section = element.GetAttrib("Section", -1);
              float sortY = element.GetAttrib("Y", 0.0f);
              if (section != -1)
              {
                sortOffsets.Add(new Tuple<int, float>(section, sortY));
              }
            }
          }

          if (sortOffsets.Count > 0)
          {
            // The array is sized to the highest section plus one, and sections with no entry stay
            // 0. For example, sections 0 and 3 give a length of 4, with slots 1 and 2 left at 0.
            // An entry whose Section is -1, or has no Section, is dropped.
            int maxIndex = sortOffsets.Select(t => t.Item1).Max() + 1;
            // This replaces any one-entry array set from the SortOffsetY attribute earlier in the
            // same load.
            SortOffsetY = new float[maxIndex];
            foreach (var offset in sortOffsets)
            {
              SortOffsetY[offset.Item1] = offset.Item2;
            }
          }

          FListPool<Tuple<int, float>>.Release(sortOffsets);
        }
      }
    }

    // These three shared-inventory attributes are read after the child elements. Nothing in the
    // child loop sees their new values.
    UseSharedInventory = root.GetAttrib("UseSharedInventory", UseSharedInventory);
    RestoreSavedPosition = root.GetAttrib("RestoreSavedPosition", RestoreSavedPosition);
    StoreInSharedInventory = root.GetAttrib("StoreInSharedInventory", StoreInSharedInventory);


    // The attribute name here is "GOTree", not the property name.
    GOTreeName = root.GetAttrib("GOTree", GOTreeName);
    Icon = root.GetAttrib("Icon", Icon);
    // Any value without ".png" in it gets the extension appended. For example, "Sword" becomes
    // "Sword.png".
    if (string.IsNullOrEmpty(Icon) == false)
    {
      var isPngIcon = Icon.Contains(".png");
      if (isPngIcon == false)
      {
        Icon += ".png";
      }
    }
    // Projectile values keep the Init defaults of speed 5, turn speed -1 and radius 0.5 when
    // absent.
    ProjectileSpeed = root.GetAttrib("ProjectileSpeed", ProjectileSpeed);
    ProjectileFlyHeight = root.GetAttrib("ProjectileFlyHeight", ProjectileFlyHeight);
    ProjectileTurnSpeed = root.GetAttrib("ProjectileTurnSpeed", ProjectileTurnSpeed);
    ProjectileRadius = root.GetAttrib("ProjectileRadius", ProjectileRadius);
    BlocksProjectiles = root.GetAttrib("BlocksProjectiles", BlocksProjectiles);
    CelebrateWhenPickedUp = root.GetAttrib("CelebrateWhenPickedUp", CelebrateWhenPickedUp);
    BoredTimeout = root.GetAttrib("BoredTimeout", BoredTimeout);
    BoredTimeoutVariance = root.GetAttrib("BoredTimeoutVariance", BoredTimeoutVariance);
    // Cost has to be assigned before the SellPrice read that follows.
    Cost = root.GetAttrib("Cost", Cost);
    // Cost is read on the line above, so this default sees the loaded value. With no SellPrice
    // attribute, the price is a tenth of Cost, rounded up. For example, a Cost of 25 gives 2.5,
    // which becomes 3.
    SellPrice = root.GetAttrib("SellPrice", Mathf.CeilToInt(Cost * 0.1f));
    RandomRotation = root.GetAttrib("RandomRotation", RandomRotation);
    NoRotation = root.GetAttrib("NoRotation", NoRotation);
    // A Vector3 attribute, read through the same Unity-type helper as the collider vectors.
    FixedRotation = FXmlElementExtensionsUnityTypes.GetAttrib(root, "FixedRotation", FixedRotation);
    CanRotateDuringActions = root.GetAttrib("CanRotateDuringActions", CanRotateDuringActions);
    DeathFX = root.GetAttrib("DeathFX", DeathFX);
    HitFX = root.GetAttrib("HitFX", HitFX);
    HitTargetFX = root.GetAttrib("HitTargetFX", HitTargetFX);
    DamageTakenSoundSet = root.GetAttrib("DamageTakenSoundSet", DamageTakenSoundSet);
    ExplosionFX = root.GetAttrib("ExplosionFX", ExplosionFX);
    ShadowName = root.GetAttrib("ShadowName", ShadowName);
    HidePrompt = root.GetAttrib("HidePrompt", HidePrompt);
    MaintainTargetAfterWork = root.GetAttrib("MaintainTargetAfterWork", MaintainTargetAfterWork);
    ShowInEditorPalette = root.GetAttrib("ShowInEditorPalette", ShowInEditorPalette);
    DungeonMapIcon = root.GetAttrib("DungeonMapIcon", DungeonMapIcon);
    DungeonMapSizeMultiplier = root.GetAttrib("DungeonMapSizeMultiplier", DungeonMapSizeMultiplier);
    ShowOnDungeonMap = root.GetAttrib("ShowOnDungeonMap", ShowOnDungeonMap);
    ShowInHiddenRooms = root.GetAttrib("ShowInHiddenRooms", ShowInHiddenRooms);
    AirAttackProjectionDistance = root.GetAttrib("AirAttackProjectionDistance", AirAttackProjectionDistance);
    BonusRangeAtAttackTag = root.GetAttrib("BonusRangeAtAttackTag", BonusRangeAtAttackTag);
    LoopBrokenAnimation = root.GetAttrib("LoopBrokenAnimation", LoopBrokenAnimation);
    SuppressDamageFlash = root.GetAttrib("SuppressDamageFlash", SuppressDamageFlash);

    Conversation = root.GetAttrib("Conversation", Conversation);
    Quip = root.GetAttrib("Quip", Quip);
    QuipProximity = root.GetAttrib("QuipProximity", QuipProximity);
    QuipHeight = root.GetAttrib("QuipHeight", QuipHeight);
    Lifespan = root.GetAttrib("Lifespan", Lifespan);

    AttackStringID = root.GetAttrib("AttackStringID", AttackStringID);
    AttackIcon = root.GetAttrib("AttackIcon", AttackIcon);
    // Unlike Icon, this checks the suffix. For example, "a.png.x" becomes "a.png.x.png".
    if (string.IsNullOrEmpty(AttackIcon) == false)
    {
      var isPngIcon = AttackIcon.EndsWith(".png");
      if (isPngIcon == false)
      {
        AttackIcon += ".png";
      }
    }
    // AbilityIcon gets the same ".png" suffix handling as AttackIcon below.
    AbilityStringID = root.GetAttrib("AbilityStringID", AbilityStringID);
    AbilityIcon = root.GetAttrib("AbilityIcon", AbilityIcon);
    if (string.IsNullOrEmpty(AbilityIcon) == false)
    {
      var isPngIcon = AbilityIcon.EndsWith(".png");
      if (isPngIcon == false)
      {
        AbilityIcon += ".png";
      }
    }


    // Reached only when no spell, starting gear or damage element has aborted the load.
    return true;
  }

  /// <summary>
  /// The manager is created on the first Triggers element. Later Triggers elements load into the
  /// same manager, always with global set to false.
  /// </summary>
  protected void LoadTriggers(XmlElement unitTriggers)
  {
    if (Triggers == null)
    {
      Triggers = new FTriggerManager();
    }
    Triggers.LoadXml(unitTriggers, global: false);
  }

  //! Load the ProtoLogicChunk contained in the given xml root element.
  protected void ParseLogicChunkNode(XmlElement root)
  {
    // A chunk that fails to parse is skipped. The first chunk with a given name is kept, and later
    // ones with the same name are ignored without notice.
    FProtoLogicChunk curProtoLogicChunk = FProtoLogicChunk.CreateFromXML(root);
    if (curProtoLogicChunk == null)
    {
      return;
    }

    // Check if a logic chunk of this name is already on this protosimobject.
    bool dupePin = false;
    for (int i = 0; i < ProtoLogicChunks.Count; ++i)
    {
      if (ProtoLogicChunks[i].Name == curProtoLogicChunk.Name)
      {
        dupePin = true;
        break;
      }
    }
    if (dupePin)
    {
      return;
    }

    // If this logic chunk doesn't already exist, add it.
    ProtoLogicChunks.Add(curProtoLogicChunk);
  }

  /// <summary>
  /// A null or empty name returns null without searching. Otherwise the first input pin with that
  /// name is returned, or null.
  /// </summary>
  public FProtoPinAlias GetInputPinAliasByName(string name)
  {
    if (String.IsNullOrEmpty(name))
    {
      return null;
    }
    // Find returns the first pin whose Name equals the query, comparing case-sensitively.
    return PublicInputPins.Find(x => x.Name == name);
  }

  protected void ParsePinNode(XmlElement root, bool isInputPin)
  {
    // Pin names must be unique across inputs and outputs together. A later pin that reuses a name
    // is dropped without notice, even when it is of the other kind.
    FProtoPinAlias protoPin = FProtoPinAlias.CreateFromXML(root);
    if (protoPin == null)
    {
      return;
    }

    // Check if a pin with the same name exist on this protosimobject.
    bool dupePin = false;
    for (int i = 0; i < PublicInputPins.Count; ++i)
    {
      if (PublicInputPins[i].Name == protoPin.Name)
      {
        dupePin = true;
        break;
      }
    }
    if (!dupePin)
    {
      for (int i = 0; i < PublicOutputPins.Count; ++i)
      {
        if (PublicOutputPins[i].Name == protoPin.Name)
        {
          dupePin = true;
          break;
        }
      }
    }
    if (dupePin)
    {
      return;
    }

    // If it doesn't already exists, add it.
    if (isInputPin)
    {
      PublicInputPins.Add(protoPin);
    }
    else
    {
      PublicOutputPins.Add(protoPin);
    }
  }

  protected void ParseSignalNode(XmlElement root)
  {
    // Missing From or To attributes become empty strings. If Create returns null, nothing is
    // added.
    string fromName = root.GetAttrib("From", string.Empty);
    string toName = root.GetAttrib("To", string.Empty);
    FProtoSignalAddress signal = FProtoSignalAddress.Create(fromName, toName);

    if (signal == null)
    {
      return;
    }

    ProtoSignals.Add(signal);
  }

  //! Load the tag contained in the given xml root element, create it if it doesn't exist.
  protected void ParseTagNode(XmlElement root)
  {
    // A missing Name gives "". The Unique flag is passed to FSimTagManager when the tag is first
    // created.
    string tagName = root.GetAttrib("Name", "");
    bool isUnique = root.GetAttrib("Unique", false);
    int tagID = FSimTagManager.GetOrCreateTagID(tagName, isUnique);
    bool shouldRemoveTag = root.GetAttrib("Remove", false);
    // Remove takes the tag out of the set, for example one added by an earlier Tag element or an
    // earlier load. The tag ID is still looked up or created first.
    if (shouldRemoveTag == true)
    {
      mTags.Remove(tagID);
    }
    else
    {
      mTags.Add(tagID);
    }

    // Only an explicit ClassTag="true" changes ClassTagID. False or a missing attribute keeps
    // whatever class tag was set before.
    if (root.HasAttribute("ClassTag") == true)
    {
      if (root.GetAttrib("ClassTag", false) == true)
      {
        ClassTagID = tagID;
      }
    }
  }

  /// <summary>
  /// Delegates to FSimTagManager.ContainerIsTag with this template as the container. The matching
  /// rules live in that manager.
  /// </summary>
  public bool IsTag(int id)
  {
    return FSimTagManager.ContainerIsTag(this, id);
  }

  protected void ParseInventoryNode(XmlElement root)
  {
    // Only Item children are read. Each one adds a new entry, so repeated Inventory elements add
    // up.
    foreach (XmlNode childNode in root.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement childElement = childNode as XmlElement;

        if( childElement.Name == "Item" )
        {
          // Each Item element is parsed by a new FStartingItemInfo and appended, even when an
          // equal item is already listed.
          var item = new FStartingItemInfo();
          item.ParseXml( childElement );
          StartingInventoryItems.Add( item );
        }
      }
    }
  }

  /// <summary>
  /// Collects each tag name containing "Explanation", with that word removed. For example,
  /// "FireExplanation" gives "Fire". Names already in r are not added again.
  /// </summary>
  public void GetExplanationTags(System.Collections.Generic.List<string> r)
  {
    foreach (var t in mTags)
    {
      string tagName = FSimTagManager.GetTagName(t);
      if (tagName.Contains("Explanation"))
      {
        // Replace removes every occurrence. For example, "ExplanationFireExplanation" gives
        // "Fire".
        string noExplanationName = tagName.Replace("Explanation", "");
        if (!r.Contains(noExplanationName))
        {
          r.Add(noExplanationName);
        }
      }
    }
  }

  /// <summary>
  /// Returns the loaded Cost without any change.
  /// </summary>
  public int GetCost()
  {
    return Cost;
  }

  /// <summary>
  /// Returns the stored price, which may be the tenth-of-Cost value worked out in LoadXml.
  /// </summary>
  public int GetSellPrice()
  {
    return SellPrice;
  }

  /// <summary>
  /// Passing null or an empty string sends GetActualGOTreeName back to Name.
  /// </summary>
  public void SetGoTreeName(string name)
  {
    GOTreeName = name;
  }

  /// <summary>
  /// An empty GOTreeName falls back to the template Name.
  /// </summary>
  public string GetActualGOTreeName()
  {
    if (string.IsNullOrEmpty(GOTreeName) == true)
    {
      return Name;
    }
    return GOTreeName;
  }

  /// <summary>
  /// Whether a unit can be consumed depends only on whether a ConsumeSpell element was loaded.
  /// </summary>
  public bool CanBeConsumed()
  {
    if (ConsumeSpell == null)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Requires both instanced inventory and the gear tag.
  /// </summary>
  public bool CanBeEquipped()
  {
    // Checked before the tag lookup, so templates without instanced inventory never ask
    // FSimTagManager.
    if (InstancedInventory == false)
    {
      return false;
    }

    if (IsTag(FSimTagManager.GearTagID) == false)
    {
      return false;
    }

    return true;
  }

  public override string ToString()
  {
    // For example, Name "Goblin" with ID 12 gives "ProtoUnit Goblin ID: 12".
    return "ProtoUnit " + Name + " ID: " + ID;
  }

  /// <summary>
  /// An empty query matches everything. The name matches on a case-insensitive substring, while a
  /// tag must equal the query, ignoring case.
  /// </summary>
  public bool MatchesSearchString(string searchString)
  {
    if (string.IsNullOrEmpty(searchString) == true)
    {
      return true;
    }

    // The query is lowered once and each candidate is lowered before comparing.
    searchString = searchString.ToLower();
    if (Name.ToLower().Contains(searchString) == true)
    {
      return true;
    }

    // Tags must match in full. For example, the query "gear" matches a tag named "Gear" but not
    // one named "GearSlot", unless the unit's Name contains "gear".
    foreach (int tag in Tags)
    {
      if( FSimTagManager.GetTagName( tag ).ToLower() == searchString )
      {
        return true;
      }
    }

    return false;
  }
}
