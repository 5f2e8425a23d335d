/*
 * FUnit holds the runtime state of one unit: its sim ID, proto unit, owning player, health, energy
 * and stamina, combat stats, rooting, zones, inventory links and map-marker settings. Many getters
 * derive their answer from other state instead of storing it: stun, beam and movement checks scan
 * the current action list, and movement permission combines proto flags, root state and walk
 * speed. Several setters hand the value to a Set method instead of writing the field, so changes
 * to player, hitpoints, energy, stamina, facing, leash and fire-rate timer go through one path. A
 * unit is built by the world/player/id constructor, then SetPlacement copies the placement data
 * onto it, and PostCreate runs once everything is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// FUnit - Real-world unit.
[SaveVersion(3)]
public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity, ISimTagContainer, ISaveRef {
	// === Properties
	public FSimID SimID { get { return mSimID; } }
	/// <summary>
	/// The number comes from mSimID, so a unit that never went through the world/player/id
	/// constructor reports the ID of FSimID.Invalid.
	/// </summary>
	public int ID { get { return mSimID.ID; } }
	public override int LogID { get { return mSimID.ID; } }
	/// <summary>
	/// Starts as FSimID.Invalid, and only the world/player/id constructor replaces it.
	/// </summary>
	private FSimID mSimID = FSimID.Invalid;
	public string mUniqueName;
	public List<string> TriggerNames;
	public List<FUnit> TriggerUnits;
	public FUnitPlacement Placement { get; protected set; }
	public Guid Guid { get; protected set; }

	public string LootTableOverride { get; protected set; } = string.Empty;

	protected FProtoUnit mProtoUnit;
	protected FAnimationController mAnimController;
	protected Dictionary<string, FAnimationController> mAnimLayers;
	protected FPlayer mPlayer;
	protected int mBaseSortingOrder;
	protected bool mPostLoaded;
	protected int mNextActionID;
	protected FUnitAI mAI;
	protected FUnitInventory mInventory;
	protected FUnitInfo mFVisUnitInfo;
	protected FAnim2DEntry.AnimFacing mFacing;
	protected float mHitpoints;

	// Name as given when created. Required for Quests.
	public string UniqueName
	{
		get
		{
			return mUniqueName;
		}
		// A non-empty name is rejected if another unit already has it, or if it matches an
		// existing tag that is not unique. In both cases the stored name becomes null and the
		// method returns before touching any tags. If the name is accepted, the tag for the old
		// name is removed, the new name is stored, and a tag with that name is added. For example,
		// setting "Gate" while another unit is already named "Gate" leaves this unit with a null
		// name.
		set
		{
			// Allow Unique Name to be cleared for dynamically spawned units.
			if (!String.IsNullOrEmpty(value))
			{
				// Check for other units with that name.
				FUnit foundUnit = World.GetUnitByUniqueName(value);
				if (foundUnit != null)
				{
					mUniqueName = null;
					return;
				}

				// A negative tag ID counts as no existing tag, so the name is accepted.
				int tagID = FSimTagManager.GetTagID(value);
				if (tagID >= 0 && FSimTagManager.TagIsUnique(tagID) == false)
				{
					mUniqueName = null;
					return;
				}
			}

			// Remove previous tag if it's changing.
			if (String.IsNullOrEmpty(mUniqueName) == false)
			{
				// The old tag has to be removed before mUniqueName is overwritten, because after
				// that the old name is no longer known.
				RemoveTag(mUniqueName);
			}

			mUniqueName = value;

			// Add new tag.
			if (String.IsNullOrEmpty(mUniqueName) == false)
			{
				AddTag(mUniqueName, true);
			}
		}
	}


	public FProtoUnit ProtoUnit
	{
		get
		{
			return mProtoUnit;
		}
	}
	public int ProtoUnitID
	{
		get
		{
			if (mProtoUnit == null)
			{
				return -1;
			}

			return mProtoUnit.ID;
		}
	}
	public string ProtoUnitName
	{
		get
		{
			if (mProtoUnit == null)
			{
				return "";
			}

			return mProtoUnit.Name;
		}
	}
	public string SoundSetProtoUnitName
	{
		get
		{
			string name = ProtoUnitName;
			// Replace removes every occurrence of the prefix, not only the leading one. For
			// example, "FTUEGoblin" becomes "Goblin".
			if (name.StartsWith("FTUE"))
			{
				return name.Replace("FTUE", "");
			}

			return name;
		}
	}
	public FAnimationController AnimController
	{
		get
		{
			return mAnimController;
		}
	}

	public string LogName
	{
		get
		{
			// Built as ID, then a colon, then the proto name, for example "42:Goblin". With no
			// proto unit it becomes "42:". InventoryName below uses the same format.
			return ID.ToString() + ":" + ProtoUnitName;
		}
	}

	public string InventoryName
	{
		get
		{
			return ID.ToString() + ":" + ProtoUnitName;
		}
	}

	public string VisibleName
	{
		get
		{
			if (mProtoUnit == null)
			{
				return "";
			}

			return mProtoUnit.VisibleName;
		}
	}
	public int PlayerID
	{
		get
		{
			// Reads mPlayer directly, so it relies on the constructor having set a player.
			return mPlayer.ID;
		}
	}
	public FPlayer Player
	{
		get
		{
			return mPlayer;
		}
		set
		{
			// Player changes go through SetPlayer with its flag set to true; they never write
			// mPlayer directly.
			SetPlayer(value, true);
		}
	}

	public int SortOrder
	{
		get
		{
			return mBaseSortingOrder;
		}
	}
	public float SortOffsetY;

	public List<FUnitAction> ActionList
	{
		get
		{
			return mActionList;
		}
	}

	public List<FUnitAction> FutureActionList
	{
		get
		{
			return mFutureActionList;
		}
	}
	public FUnitAI AI
	{
		get
		{
			return mAI;
		}
	}

	public Vector3 LeashPosition
	{
		get
		{
			return mLeashPosition;
		}
		set
		{
			SetLeashPosition(value);
		}
	}

	// A unit's inventory. Could be items, could contain something like a gun.
	public FUnitInventory Inventory
	{
		get
		{
			return mInventory;
		}
	}

	// The unit that has this unit in it's inventory. Only valid when IsInInventory is true.
	public int InInventoryOfUnitID
	{
		get
		{
			return mInInventoryOfUnitID;
		}
	}

	// Is this unit in an inventory of some other unit?
	public bool IsInInventory
	{
		get
		{
			// mInInventoryOfUnitID starts at -1, so any negative value means the unit is not held
			// by another unit.
			return mInInventoryOfUnitID >= 0;
		}
	}

	public FAnim2DEntry.AnimFacing Facing
	{
		get
		{
			return mFacing;
		}
		set
		{
			SetFacing(value, false);
		}
	}
	public bool Selected
	{
		get;
		protected set;
	}
	public bool HideUIElements
	{
		get;
		set;
	}
	public float Hitpoints
	{
		get
		{
			return mHitpoints;
		}
		set
		{
			SetHitpoints(value);
		}
	}
	public Action<int, bool> OnHealthChangeAction;
	public Action<int, bool> OnStaminaChangeAction;
	public Action<int, bool> OnEnergyChangeAction;

	public float TotalDamageDealt
	{
		get;
		set;
	}

	public float TotalDamageTaken
	{
		get;
		protected set;
	}

	public float TotalHealingTaken
	{
		get;
		protected set;
	}

	public FDeltaFloat MaximumHitpoints
	{
		get;
		protected set;
	} = new FDeltaFloat(0.0f);

	public float HitpointPercentage
	{
		get
		{
			// A maximum of zero or less returns 0 rather than dividing by it. The result is not
			// clamped: for example, 30 of 120 gives 0.25, while 150 of 120 gives 1.25.
			if (MaximumHitpoints.Value <= 0.0f)
			{
				return 0.0f;
			}
			return (Hitpoints / MaximumHitpoints.Value);
		}
	}

	public bool IsAlive
	{
		get
		{
			// Alive means strictly above zero, so exactly 0 hitpoints counts as dead.
			return (Hitpoints > 0.0f);
		}
	}
	public bool IsDying
	{
		get;
		protected set;
	}
	public bool IsAliveAndWell
	{
		get
		{
			// A unit that is still above zero hitpoints but flagged IsDying counts as alive but
			// not well.
			return IsAlive && IsDying == false;
		}
	}

	public bool IsFullHealth
	{
		get
		{
			return Hitpoints >= MaximumHitpoints.Value;
		}
	}
	public bool IsFullMoney
	{
		get
		{
			if (Inventory == null)
			{
				return false;
			}

			// The Money proto unit is looked up by name on every call. If there is no inventory or
			// no such proto, the answer is false. Otherwise the held quantity is compared against
			// the game's MaxMoney value.
			FProtoUnit money = FProtoUnitManager.GetProtoUnit("Money");

			if (money == null)
			{
				return false;
			}

			return Inventory.GetQuantity(money) >= ValvaVia.FMeta.GameVariables.MaxMoney;
		}
	}

	protected int mMaximumEnergy;
	protected int mEnergy;
	protected float mMaximumStamina;
	protected float mStamina;
	protected float mHealOverTime;

	public int MaximumEnergy
	{
		get
		{
			return mMaximumEnergy;
		}
		set
		{
			mMaximumEnergy = value;
		}
	}
	public int Energy
	{
		get
		{
			return mEnergy;
		}
		set
		{
			SetEnergy(value);
		}
	}
	public FDeltaFloat WalkSpeed
	{
		get;
		protected set;
	} = new FDeltaFloat(2.0f);
	public FDeltaFloat RunSpeed
	{
		get;
		protected set;
	} = new FDeltaFloat(4.0f);
	public float MaximumStamina
	{
		get
		{
			return mMaximumStamina;
		}
		set
		{
			mMaximumStamina = value;
		}
	}
	public float Stamina
	{
		get
		{
			return mStamina;
		}
		set
		{
			SetStamina(value);
		}
	}
	public float StaminaPercentage
	{
		get
		{
			// Same guard as HitpointPercentage: a maximum of zero or less gives 0, and the result
			// is not clamped to 1.
			if (MaximumStamina <= 0.0f)
			{
				return 0.0f;
			}
			return (Stamina / MaximumStamina);
		}
	}
	public bool IsStunned
	{
		get
		{
			// No actions means we can't be stunned.
			if (ActionList.Count == 0)
			{
				return false;
			}

			// If any action are stunned, we are stunned.
			return ActionList.Any(a =>
			{
				return a is FUnitActionStunned;
			});
		}
	}

	public float HealOverTime
	{
		get
		{
			return mHealOverTime;
		}
		set
		{
			mHealOverTime = value;
		}
	}

	public Dictionary<int, FDeltaFloat> BaseDamage
	{
		get;
		protected set;
	} = new Dictionary<int, FDeltaFloat>();

	public FDeltaFloat Pierce
	{
		get;
		protected set;
	} = new FDeltaFloat(0.0f);

	public FDeltaFloat Armor
	{
		get;
		protected set;
	} = new FDeltaFloat(0.0f);

	public FDeltaInt AbilityProjectileCount
	{
		get;
		protected set;
	} = new FDeltaInt(0);

	public FDeltaInt AbilityChainCount
	{
		get;
		protected set;
	} = new FDeltaInt(0);

	public FDeltaFloat CriticalChance
	{
		get;
		protected set;
	} = new FDeltaFloat(0.0f);

	public FDeltaFloat CriticalDamageModifier
	{
		get;
		protected set;
	} = new FDeltaFloat(0.0f);

	public FDeltaFloat StunnedDamageModifier
	{
		get;
		protected set;
	} = new FDeltaFloat(1.0f);

	public FDeltaFloat SpecialAbilityDiscount
	{
		get;
		protected set;
	} = new FDeltaFloat(0.0f);

	public FDeltaFloat StunDurationBonus
	{
		get;
		protected set;
	} = new FDeltaFloat(0.0f);

	public FDeltaFloat BlockDuration
	{
		get;
		protected set;
	} = new FDeltaFloat(0.0f);

	public FDeltaInt BlockCounterBuffIndex
	{
		get;
		protected set;
	} = new FDeltaInt(1);

	public FDeltaInt SlowdownBuffIndex
	{
		get;
		protected set;
	} = new FDeltaInt(1);

	public FDeltaInt EnergyOrbBonus
	{
		get;
		protected set;
	} = new FDeltaInt(0);

	public FDeltaInt TauntLevel
	{
		get;
		protected set;
	} = new FDeltaInt(1);

	public FDeltaFloat DamageTakenBonus
	{
		get;
		protected set;
	} = new FDeltaFloat(1.0f);

	public float MinimumRange
	{
		get;
		set;
	}

	public float MaximumRange
	{
		get;
		set;
	}

	public float mDodge;
	public float Dodge
	{
		get
		{
			return mDodge;
		}
		set
		{
			mDodge = value;
		}
	}

	// The current target we are actively going after or attacking.
	public FUnit CurrentTargetUnit
	{
		get
		{
			return GetCurrentTargetUnit();
		}
	}

	protected int mCurrentPatrolPointIndex = -1;
	public int CurrentPatrolPointIndex
	{
		get
		{
			return mCurrentPatrolPointIndex;
		}
		set
		{
			mCurrentPatrolPointIndex = value;
		}
	}

	public FTriggerPath PatrolPath
	{
		get;
		set;
	}

	public bool IsDoingBeam
	{
		get
		{
			// No actions means we can't be doing a beam.
			if (ActionList.Count == 0)
			{
				return false;
			}

			// If any action are beams, we are doing it.
			return ActionList.Any(a =>
			{
				return a is FUnitActionBeam;
			});
		}
	}
	public bool TriedToBlockDuringActionLock
	{
		get;
		protected set;
	}

	protected FVisObject mTrackedEffect;
	protected FVisObject mChemDOT;
	private Quaternion mStartingRotation;
	private Quaternion mGoalRotation;
	private float mRotateCurrentTime;
	private bool mAnimatingRotation;
	protected FOutlineHelper mOutlineHelper;
	private bool mDebugMe;
	protected FBezierDrawer mBezier;
	protected bool mBlocksProjectiles;
	protected HashSet<int> mTags;
	protected FEntityActionList mEntityActionList;

	// A tracked effect is a single visual effect that follow this unit around. The unit may or may not control
	// where this effect is, depending on the type of effect it is. Use this visual effect for status effects
	// and such.
	public FVisObject TrackedEffect
	{
		get
		{
			return mTrackedEffect;
		}
		set
		{
			mTrackedEffect = value;
		}
	}

	public bool DebugMe
	{
		get
		{
			return mDebugMe;
		}
		set
		{
			mDebugMe = value;
		}
	}

	// Should this unit block projectiles or not?
	public bool BlocksProjectiles
	{
		get
		{
			// The flag has to be on first. After that, any animator whose current animation's anim
			// set has DisableProjectileBlocking turns blocking off. Animators with a null link
			// anywhere along that chain are skipped.
			if (mBlocksProjectiles == false)
			{
				return false;
			}

			if (mAnimController != null && mAnimController.Animators != null)
			{
				foreach (FAnimator animator in mAnimController.Animators)
				{
					if (animator == null)
					{
						continue;
					}

					if (animator.CurrentAnimation == null)
					{
						continue;
					}

					if (animator.CurrentAnimation.AnimEntry == null)
					{
						continue;
					}

					if (animator.CurrentAnimation.AnimEntry.AnimSet == null)
					{
						continue;
					}

					if (animator.CurrentAnimation.AnimEntry.AnimSet.DisableProjectileBlocking)
					{
						return false;
					}
				}
			}

			return mBlocksProjectiles;
		}
		set
		{
			mBlocksProjectiles = value;
		}
	}

	public HashSet<int> Tags
	{
		get
		{
			// The unit's own set wins if it exists. Otherwise this returns the proto unit's set
			// object itself, which other units of the same proto can also read, so changing it
			// through here would reach them too. With neither available it returns null.
			if (mTags != null)
			{
				return mTags;
			}
			else if (mProtoUnit != null)
			{
				return mProtoUnit.Tags;
			}

			return null;
		}
	}

	// Returns whether this unit is allowed to move or not.
	public bool CanMove
	{
		get
		{
			// Can't move without a proto-unit that lets us.
			if(ProtoUnit == null)
			{
				return false;
			}

			if(ProtoUnit.Moveable == false)
			{
				return false;
			}

			// Can't move if we're rooted.
			if (IsRooted)
			{
				return false;
			}

			// Can't move if we're rooting
			if (IsRooting)
			{
				return false;
			}

			// Can't move if we can't move faster than walking speed.
			if(WalkSpeed.Value < float.Epsilon)
			{
				return false;
			}

			return true;
		}
	}

	// Is this unit currently moving?
	public bool IsMoving
	{
		get
		{
			// True when GetMoveAction, called with these flags, finds a move action.
			if (GetMoveAction(true, false) != null)
			{
				return true;
			}

			return false;
		}
	}

	// Can we ever move; moveable flag set to true.
	public bool CanEverMove
	{
		get
		{
			// Can't move without a proto-unit that lets us.
			if(ProtoUnit == null)
			{
				return false;
			}

			if(ProtoUnit.Moveable == false)
			{
				return false;
			}

			return true;
		}
	}


	protected bool mObstructs;
	public bool Obstructs
	{
		get
		{
			return mObstructs;
		}
		set
		{
			mObstructs = value;
		}
	}

	protected float mDamageInvulnerableTimer;
	protected bool mInvulnerable;

	public bool IsInvulnerable
	{
		get
		{
			// Either the permanent flag or a damage invulnerability timer still above zero makes
			// the unit invulnerable.
			if(mInvulnerable)
			{
				return true;
			}

			if(mDamageInvulnerableTimer > 0.0f)
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// These cooldowns are static and writable, so one change affects every unit.
	/// </summary>
	public static float cCombatCooldown = 3.0f;
	public static float cCombatDamageCooldown = 5.0f;
	protected bool mInCombat;
	public static float cHealCooldown = 3.0f;
	protected bool mRecentlyHealed;
	protected float mROFTimer;
	protected HashSet<Action<FUnit>> mOnReleaseHandlers;
	protected HashSet<Action<FUnit>> mOnDeathHandlers;
	protected float mFlyingHeight;
	protected FAnimationController mShadowAnimator;
	protected FAnimationController mSearchAreaAnimator;
	protected static Color cOutlineFlashOffColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	protected static Color cSelfDestructFlashOnColor = new Color(1.0f, 0.2f, 0.2f, 1.0f);
	protected float mDamageFlashTimer;
	protected float mOutlineFlashTimer;
	protected string mDungeonMapIcon;
	protected string mDungeonMapMarkerAttachToUnitName;
	protected string mConversation;
	protected string mQuip;
	protected bool mSoloPlayerOutline;
	protected bool mCoopPlayerOutline;

	public bool InCombat
	{
		get
		{
			return mInCombat;
		}
	}
	public List<int> AttackingUnitIDs
	{
		get
		{
			return mAttackingUnitIDs;
		}
	}
	public List<int> WorkingUnitIDs
	{
		get
		{
			return mWorkingUnitIDs;
		}
	}
	public bool RecentlyHealed
	{
		get
		{
			return mRecentlyHealed;
		}
	}

	// What quantity we represent (defaults to 1).
	public int Quantity
	{
		get;
		set;
	}

	// Tracking to only let us apply our loot effect once.
	public bool AppliedLootEffect
	{
		get;
		protected set;
	}

	public Dictionary<FGearSlot.Slots, FUnit> EquippedItems
	{
		get
		{
			return mEquippedItems;
		}
	}

	// Triggers if this unit was created from a trigger zone.
	// Zone triggers don't work when some units are spawned all at once,
	// so localizing the grouping of them works better.
	public FTriggerManager Triggers
	{
		get;
		protected set;
	}
	public float ROFTimer
	{
		get
		{
			return mROFTimer;
		}
		set
		{
			SetROFTimer(value);
		}
	}

	public FRoom Room
	{
		get;
		protected set;
	}
	public FPoint2 TilePosition
	{
		get
		{
			return mTilePosition;
		}
	}
	public FPoint2 PreviousTilePosition
	{
		get
		{
			return mPreviousTilePosition;
		}
	}
	public FPoint2 LastTilePosition
	{
		get;
		protected set;
	}
	public List<FTile> TilesOccupying
	{
		get
		{
			return mTilesOccupying;
		}
	}
	public Vector3 SpawnPosition
	{
		get;
		set;
	}

	public bool IsFlashing
	{
		get
		{
			return mDamageFlashes.Count > 0;
		}
	}

	public bool IsOutlined
	{
		get
		{
			return mOutlineFlashes.Count > 0;
		}
	}

	public Vector3 Velocity
	{
		get;
		set;
	}

	public bool WantsToRun
	{
		get;
		set;
	}

	public GameObject SearchAreaGO
	{
		get;
		protected set;
	}

	public float ReviveGameTime
	{
		get
		{
			return mReviveGameTime;
		}
	}

	public FDungeonMapMarker DungeonMapMarker
	{
		get;
		protected set;
	}

	protected Dictionary<Camera, FSprite> OffScreenMarkers
	{
		get;
		set;
	}
	protected float cOffScreenMarkerSize = 128.0f;

	public bool DungeonMapMarkerVisible
	{
		get
		{
			return mDungeonMapMarkerVisible;
		}
		set
		{
			// Returning early when the value is unchanged keeps a repeated assignment from
			// creating a second marker or removing one that was never made.
			if (value == mDungeonMapMarkerVisible)
			{
				return;
			}

			mDungeonMapMarkerVisible = value;
			if (mDungeonMapMarkerVisible)
			{
				CreateDungeonMapMarker();
			}
			else
			{
				RemoveDungeonMapMarker();
			}
		}
	}

	public string DungeonMapIcon
	{
		get
		{
			return mDungeonMapIcon;
		}
		set
		{
			// The field is written first so the recreated marker picks up the new icon. The marker
			// is removed and rebuilt even when the new value equals the old one.
			mDungeonMapIcon = value;

			RemoveDungeonMapMarker();
			CreateDungeonMapMarker();
		}
	}
	public string DungeonMapMarkerAttachToUnitName
	{
		get
		{
			return mDungeonMapMarkerAttachToUnitName;
		}
		set
		{
			mDungeonMapMarkerAttachToUnitName = value;

			RemoveDungeonMapMarker();
			CreateDungeonMapMarker();
		}
	}

	public string Conversation
	{
		get
		{
			return mConversation;
		}
		set
		{
			SetConversation(value);
		}
	}

	public string Quip
	{
		get
		{
			return mQuip;
		}
		set
		{
			SetQuip(value);
		}
	}

	public bool InQuipRange
	{
		get;
		set;
	}
	public float QuipProximity
	{
		get;
		set;
	}
	public float HintBonus
	{
		get;
		set;
	}


	// Does this unit want to celebrate with effects?
	public bool ForceCelebrateWhenPickedUp
	{
		get;
		set;
	}
	public bool CelebrateWhenPickedUp
	{
		get
		{
			// When celebration is not forced, ProtoUnit is dereferenced, so a proto unit is
			// needed.
			if (ForceCelebrateWhenPickedUp)
			{
				return true;
			}

			return (ProtoUnit.CelebrateWhenPickedUp);
		}
	}

	// Rooted
	protected int mRootedByUnitID = -1;
	public int RootedByUnitID
	{
		get
		{
			return mRootedByUnitID;
		}
	}
	public int RootingUnitID
	{
		get;
		set;
	} = -1;

	public bool IsRooted
	{
		get
		{
			// -1 is the default, and any negative ID means no unit is rooting this one. IsRooting
			// uses the same rule on RootingUnitID.
			return mRootedByUnitID >= 0;
		}
	}

	public bool IsRooting
	{
		get
		{
			return RootingUnitID >= 0;
		}
	}


	// Knockback
	public FDeltaFloat KnockbackResistance
	{
		get;
		set;
	} = new FDeltaFloat(0.0f);

	// Damage Resistance
	public Dictionary<int, FDeltaFloat> DamageResistance
	{
		get;
		protected set;
	} = new Dictionary<int, FDeltaFloat>();
	
	// Stunned
	public FDeltaFloat StunResistance
	{
		get;
		set;
	} = new FDeltaFloat(0.0f);

	// Lifespan
	protected float mLifespanTimer = -1.0f;
	public float Lifespan
	{
		get;
		set;
	} = -1.0f;

	// Loiter Zone
	protected List<FLoiterZoneEntry> mLoiterZones = new List<FLoiterZoneEntry>();
	public List<FLoiterZoneEntry> LoiterZones
	{
		get
		{
			return mLoiterZones;
		}
	}
	public bool InLoiterZone
	{
		get
		{
			// The unit counts as inside a loiter zone while the list holds at least one entry.
			if (mLoiterZones.Count > 0)
			{
				return true;
			}

			return false;
		}
	}

	// Prevent Auto Save Zone
	protected List<FZone> mPreventAutoSaveZones = new List<FZone>();
	public bool InPreventAutoSaveZone
	{
		get
		{
			if (mPreventAutoSaveZones.Count > 0)
			{
				return true;
			}

			return false;
		}

	}

	// Hint tracking
	public bool HasHint
	{
		get;
		protected set;
	}

	// Conversation tracking
	public bool HasConversation
	{
		get;
		protected set;
	}

	public bool PlayedSpawnAnimation
	{
		get;
		set;
	}

	public bool Looted
	{
		get;
		set;
	}

	public bool IsProxyTarget
	{
		get;
		set;
	}

	public List<FUnit> PendingReceiveLoot = new List<FUnit>();

	protected Vector3 mLastPromptNodeUnitPosition = Vector3.zero;
	protected Vector3 mLastHintIconPosition = Vector3.zero;

	/// <summary>
	/// The vectors are unit length. The four straight facings point along screen diagonals; for
	/// example Left is (-1,-1) normalized, about (-0.707,-0.707). The four diagonal facings point
	/// along a single axis instead.
	/// </summary>
	public static readonly Vector2 FacingLeftNormalized = new Vector2(-1.0f, -1.0f).normalized;
	public static readonly Vector2 FacingRightNormalized = new Vector2(1.0f, 1.0f).normalized;
	public static readonly Vector2 FacingUpNormalized = new Vector2(-1.0f, 1.0f).normalized;
	public static readonly Vector2 FacingDownNormalized = new Vector2(1.0f, -1.0f).normalized;
	public static readonly Vector2 FacingDownLeftNormalized = new Vector2(0.0f, -1.0f).normalized;
	public static readonly Vector2 FacingUpLeftNormalized = new Vector2(-1.0f, 0.0f).normalized;
	public static readonly Vector2 FacingDownRightNormalized = new Vector2(1.0f, 0.0f).normalized;
	public static readonly Vector2 FacingUpRightNormalized = new Vector2(0.0f, 1.0f).normalized;

	/// <summary>
	/// Pairs each facing with its direction vector: the four straight facings first, then the four
	/// diagonals. Calling normalized again on already-unit vectors leaves them at length 1.
	/// </summary>
	public static readonly List<FTuple<FAnim2DEntry.AnimFacing, Vector2>> FacingsAndVectors = new List<FTuple<FAnim2DEntry.AnimFacing, Vector2>>()
	{
		new FTuple<FAnim2DEntry.AnimFacing,Vector2>(FAnim2DEntry.AnimFacing.Left, FUnit.FacingLeftNormalized),
		new FTuple<FAnim2DEntry.AnimFacing,Vector2>(FAnim2DEntry.AnimFacing.Right, FUnit.FacingRightNormalized),
		new FTuple<FAnim2DEntry.AnimFacing,Vector2>(FAnim2DEntry.AnimFacing.Up, FUnit.FacingUpNormalized),
		new FTuple<FAnim2DEntry.AnimFacing,Vector2>(FAnim2DEntry.AnimFacing.Down, FUnit.FacingDownNormalized),
		new FTuple<FAnim2DEntry.AnimFacing,Vector2>(FAnim2DEntry.AnimFacing.DownLeft, FUnit.FacingDownLeftNormalized.normalized),
		new FTuple<FAnim2DEntry.AnimFacing,Vector2>(FAnim2DEntry.AnimFacing.UpLeft, FUnit.FacingUpLeftNormalized.normalized),
		new FTuple<FAnim2DEntry.AnimFacing,Vector2>(FAnim2DEntry.AnimFacing.DownRight, FUnit.FacingDownRightNormalized.normalized),
		new FTuple<FAnim2DEntry.AnimFacing,Vector2>(FAnim2DEntry.AnimFacing.UpRight, FUnit.FacingUpRightNormalized.normalized)			
	};

	/// <summary>
	/// Static, so this one list is shared by every unit.
	/// </summary>
	public static List<FUnitBuffInstance> sInstancesToRemove = new List<FUnitBuffInstance>();

	// === Behavior

	protected List<FAnimationController> mAnimLayersToRemove = new List<FAnimationController>();
	protected List<FUnitAction> mActionList = new List<FUnitAction>();
	protected List<FUnitAction> mFutureActionList = new List<FUnitAction>();
	protected List<FUnitAction> mActionsToRemove = new List<FUnitAction>();
	protected Vector3 mLeashPosition = Vector3.zero;
	/// <summary>
	/// -1 is the default here, and IsInInventory reads any negative value as not held by another
	/// unit.
	/// </summary>
	protected int mInInventoryOfUnitID = -1;
	private float mRotateTime = 0.3f;

	protected HashSet<FUnitBuffInstance> mBuffInstances = new HashSet<FUnitBuffInstance>();
	protected float mLastTimeInCombat = -1.0f;
	protected float mLastTimeDamaged = -1.0f;
	protected List<int> mAttackingUnitIDs = new List<int>();
	protected List<int> mWorkingUnitIDs = new List<int>();
	protected float mLastTimeHealed = -1.0f;
	protected Dictionary<FGearSlot.Slots, FUnit> mEquippedItems = new Dictionary<FGearSlot.Slots, FUnit>();
	protected FPoint2 mTilePosition = FPoint2.invalid;
	protected FPoint2 mPreviousTilePosition = FPoint2.invalid;
	protected List<FTile> mTilesOccupying = new List<FTile>();
	/// <summary>
	/// Defaults to one tile by one tile.
	/// </summary>
	protected FPoint2 mObstructionSize = new FPoint2(1, 1);
	protected FPoint2 mLastMoveDirectionOnAxis = FPoint2.zero;
	protected List<FDamageOverTimeEntry> mDOTs = new List<FDamageOverTimeEntry>();
	protected List<FGearSpellCooldown> mSpellCooldowns = new List<FGearSpellCooldown>();
	protected int mAttackReservationTargetID = -1;
	protected Dictionary<int, FAttackReservation> mAttackReservations = new Dictionary<int, FAttackReservation>();
	protected Color mRoomColor = Color.white;
	protected float mReviveGameTime = -1.0f;

	public List<FZone> Zones
	{
		get;
		protected set;
	} = new List<FZone>();

	public FDeltaFloat TintColorRed
	{
		get;
		set;
	} = new FDeltaFloat(1.0f);

	public FDeltaFloat TintColorGreen
	{
		get;
		set;
	} = new FDeltaFloat(1.0f);

	public FDeltaFloat TintColorBlue
	{
		get;
		set;
	} = new FDeltaFloat(1.0f);

	protected Color mLastTintColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	protected List<FUnit.FFlashParameters> mDamageFlashes = new List<FUnit.FFlashParameters>();
	protected List<FUnit.FFlashParameters> mOutlineFlashes = new List<FUnit.FFlashParameters>();
	protected bool mHackyVisibleFlagOn = true;
	protected bool mDungeonMapMarkerVisible = true;

	// === Constructors
	public FUnit()
	{
	}

	/// <summary>
	/// Init runs first, so while it runs mSimID is still FSimID.Invalid and mPlayer is not yet
	/// assigned.
	/// </summary>
	public FUnit(FWorld world, FPlayer player, int id) : base(world)
	{
		Init();

		mSimID = new FSimID(FSimID.IDTypes.Unit, id);
		mPlayer = player;
	}
	// Everything finished, do any last steps
	public void PostCreate()
	{
		// The AI's PostCreate step only runs for units that have an AI.
		if (mAI != null)
		{
			mAI.PostCreate();
		}
	}

	public void SetPlacement(FUnitPlacement placement)
	{
		// Placement is stored before anything else because SetPropertiesFromPlacement reads it.
		Placement = placement;
		if (placement != null)
		{
			// Goes through the UniqueName setter, so the duplicate and tag checks apply and the
			// name may end up null.
			UniqueName = placement.UnitName;
		}
		HintBonus = placement.HintBonus;

		SetPropertiesFromPlacement();
	}

	protected void SetPropertiesFromPlacement()
	{
		// Relies on both ProtoUnit and Placement being set.
		Obstructs = ProtoUnit.Obstructs;
		// A placement without a facing gets one written back into it, so later reads of
		// Placement.Facing see the chosen value. Attackable units get a random facing from
		// RangeInt(1, 4), cast to AnimFacing; all other units face Down.
		if (Placement.Facing == FAnim2DEntry.AnimFacing.None)
		{
			if (IsTag(FSimTagManager.AttackableTagID))
			{
				Placement.Facing = ((FAnim2DEntry.AnimFacing)FRandom.Generic.RangeInt(1, 4));
			}
			else
			{
				Placement.Facing = FAnim2DEntry.AnimFacing.Down;
			}
		}
		SetFacing(Placement.Facing, false);
		Guid = Placement.Guid;
		LootTableOverride = Placement.LootTableOverride;
		ForceCelebrateWhenPickedUp = Placement.ForceCelebrateOnPickup;

		// Runs last, after facing, Guid, loot table override and celebrate flag have been copied
		// from the placement.
		CalculateHasHintConversation();
	}

	public void SetPropertiesFromBoolean(FSignalBoolean boolean)
	{
		// Only the Guid is copied from the signal boolean; no other placement properties are
		// applied.
		Guid = boolean.Guid;
	}

}
