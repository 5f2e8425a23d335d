using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
#if UNITY_EDITOR
using UnityEditorInternal;
using UnityEditor;
#endif

/// <summary>
/// FUnitPlacement is used to place sim object at the root of prefabs, like player characters, memories, and such
/// </summary>
[ExecuteInEditMode]
public class FUnitPlacement : FSignalEndpoint, FGOTreeItemInterface, ISerializationCallbackReceiver
{
    public string ProtoUnit;
    public string UnitName;

    [SerializeField]
    [HideInInspector]
    byte[] mSerializedGuid;
    public Guid Guid;

    public string PlayerName;

    public FAnim2DEntry.AnimFacing Facing = FAnim2DEntry.AnimFacing.None;

    protected FRequirementAnd mSpawnRequirements = new FRequirementAnd();

    [TooltipAttribute("Set this to -1 to get a random randomizer on load.  Set to a specific number to force a consistent randomizer")]
    public int ForceRandomizer = -1;

    public int Randomizer
    {
        get
        {
            if ( ForceRandomizer >= 0 )
            {
                return ForceRandomizer;
            }

            return mRandomizer;
        }
    }
    protected int mRandomizer = FRandom.Generic.NextInt();

    // serialized version for backwards compatible loading
    [SerializeField]
    [HideInInspector]
    protected int mVersion = -1;
    protected const int cCurrentVersion = 2;

    [TooltipAttribute("Select this if you want the object to be automatically spawned in the scene")]
    public bool SpawnAutomatically = true;

    [Serializable]
    public class FUnitPlacementTag
    {
        public string Name;
        public bool Unique;
    }
    public List<FUnitPlacementTag> CustomTags;

    public int Hitpoints;
    public int Quantity;

    public FTriggerPath PatrolPath;

    public string SpawnRequirementsXML;
    protected bool mHasLoadedSpawnRequirements = false;

    public string LootTableOverride;

    public string OverrideDungeonMapIcon;
    public bool DungeonMapMarkerStartsVisible;
    public string DungeonMapMarkerAttachToUnitName;
    public string Conversation;
    public string Quip;
    public float QuipProximity;
    public float HintBonus;
    public bool ForceCelebrateOnPickup;
    public string StartRoomOverride;

    protected bool mLogicChunkParamsDirty;

    public void SetLogicChunkParamsDirty()
    {
        mLogicChunkParamsDirty = true;
    }

    public FProtoUnit GetProtoUnit()
    {
        return FProtoUnitManager.GetProtoUnit(this.ProtoUnit);
    }

    public void Awake()
    {
    }

    public void Start()
    {
    }

    protected void LoadRequirements()
    {
        if (mHasLoadedSpawnRequirements)
        {
            return;
        }

        mHasLoadedSpawnRequirements = true;

        if (string.IsNullOrEmpty(SpawnRequirementsXML))
        {
            return;
        }

        var aXml = FCoreUtil.LoadXmlString("<Require Type=\"And\">" + SpawnRequirementsXML + "</Require>");

        if (aXml == null)
        {
            return;
        }

        if ( !mSpawnRequirements.LoadXml(aXml))
        {
            mSpawnRequirements = null;
            return;
        }
    }

    public bool ShouldSpawn()
    {
        if (FApp.World == null)
        {
            return false;
        }

        LoadRequirements();

        return mSpawnRequirements == null || mSpawnRequirements.Evaluate(FApp.World.CreateContext());
    }

    public void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "FUnitPlacementIcon");
    }

    public void OnDrawGizmosSelected()
    {
    }

    /// <summary>
    /// Return a list of tag names that must be unique
    /// </summary>
    public HashSet<string> GetUniqueTagNames()
    {
        var ret = new HashSet<string>();

        if ( ProtoUnit != null )
        {
            FProtoUnit aProtoUnit = FProtoUnitManager.GetProtoUnit(ProtoUnit);

            if (aProtoUnit != null)
            {
                ret = FSimTagManager.GetTagNames(FSimTagManager.ContainerGetUniqueTags(aProtoUnit));
            }
        }

        if (CustomTags != null && CustomTags.Count > 0)
        {
            for (int i = 0; i < CustomTags.Count; ++i)
            {
                if (CustomTags[i].Unique)
                {
                    ret.Add(CustomTags[i].Name);
                }
            }
        }

        return ret;
    }

    public FUnit Spawn(FWorld world, bool destroy = true, bool doPostLoad = false )
    {
        FProtoUnit aProto = null;

        if (aProto == null && !string.IsNullOrEmpty(ProtoUnit))
        {
            aProto = FProtoUnitManager.GetProtoUnit(ProtoUnit);
        }

        if (aProto == null)
        {
            return null;
        }

        var campaign = FFateSaveGameManager.CurrentGame?.Campaign;

        if (campaign != null && campaign.Worlds?.Get(world.WorldName)?.HaveRemovedUnit(Guid) == true)
        {
            if (!campaign.ShouldPartiallyReset(world.WorldName) || !aProto.IsTag(FSimTagManager.ResetOnWorldMapLoad))
            {
                if (!world.RemovedUnitsToSave.Contains(Guid))
                {
                    world.RemovedUnitsToSave.Add(Guid);
                }

                return null;
            }
        }

        if (string.IsNullOrEmpty(PlayerName))
        {
            PlayerName = aProto.DefaultPlayer;
        }
        FPlayer aPlayer = world.GetPlayer(PlayerName);


        if (aPlayer == null)
        {
            return null;
        }

        foreach (int aTag in FSimTagManager.ContainerGetUniqueTags(aProto) )
        {
            if (FApp.World.HaveAnyUnitsWithTag(aTag))
            {
                FSimTagManager.GetTagName(aTag);
            }
        }

        var aSpawnPoint = FWorld.VisToSim(transform.position);

        FUnit aDuplicatedUnit = world.CreateUnit(this, aPlayer.Name, aSpawnPoint, doPostLoad );

        if (aDuplicatedUnit == null || aDuplicatedUnit.ProtoUnit == null)
        {
            return null;
        }

        aDuplicatedUnit.Facing = Facing;
        aDuplicatedUnit.PatrolPath = PatrolPath;

        if (!string.IsNullOrEmpty(OverrideDungeonMapIcon))
        {
            aDuplicatedUnit.DungeonMapIcon = OverrideDungeonMapIcon;
        }

        aDuplicatedUnit.DungeonMapMarkerVisible = DungeonMapMarkerStartsVisible;

        if (!string.IsNullOrEmpty(DungeonMapMarkerAttachToUnitName))
        {
            aDuplicatedUnit.DungeonMapMarkerAttachToUnitName = DungeonMapMarkerAttachToUnitName;
        }

        if (!string.IsNullOrEmpty(Conversation))
        {
            aDuplicatedUnit.Conversation = Conversation;
        }

        if (!string.IsNullOrEmpty(Quip))
        {
            aDuplicatedUnit.Quip = Quip;
        }

        if (QuipProximity>0.0f)
        {
            aDuplicatedUnit.QuipProximity = QuipProximity;
        }

        if (HintBonus != 0)
        {
            aDuplicatedUnit.HintBonus = HintBonus;
        }

        FGameStateVariable aDifficultyVariable = FApp.PlayerMeta.GetVariable(FWorld.cDifficultyLevelHealthMultiplier);

        var aHpMultiplier = 1.0f;

        if (aDifficultyVariable != null && FWorld.CanApplyDifficultyLevel(aProto))
        {
            aHpMultiplier = aDifficultyVariable.Value / 100.0f;
        }

        if ( Hitpoints > 0)
        {
            var aHpOverride = (float)Hitpoints;

            if (aHpOverride > aDuplicatedUnit.MaximumHitpoints.Value)
            {
                aDuplicatedUnit.MaximumHitpoints.SetDefaultValue(aHpOverride);
            }
            aDuplicatedUnit.SetHitpoints(aHpOverride * aHpMultiplier);
        }
        else
        {
            if (aHpMultiplier != 1.0f)
            {
                var aHpOverride = aDuplicatedUnit.MaximumHitpoints.Value * aHpMultiplier;

                aDuplicatedUnit.MaximumHitpoints.SetDefaultValue(aHpOverride);
                aDuplicatedUnit.SetHitpoints(aHpOverride);
            }
        }

        if (Quantity > 0)
        {
            aDuplicatedUnit.Quantity = Quantity;
        }

        if (!string.IsNullOrEmpty(StartRoomOverride))
        {
            FRoom aStartRoom = world.GetRoomByName(StartRoomOverride);

            if (aStartRoom != null)
            {
                aDuplicatedUnit.SetRoom(aStartRoom);

                // if the room is on, turn on the unit
                if (aStartRoom.State != FRoom.RoomStates.Hidden && aStartRoom.State != FRoom.RoomStates.Inactive)
                {
                    aDuplicatedUnit.TurnOn();
                }
            }
        }

        //custom tags
        {
            for (int i = 0; CustomTags != null && i < CustomTags.Count; ++i)
            {
                if (string.IsNullOrEmpty(CustomTags[i].Name) == false)
                {
                    int aTag = FSimTagManager.GetOrCreateTagID(CustomTags[i].Name, CustomTags[i].Unique);
                    aDuplicatedUnit.AddTag(aTag);
                }
            }
        }

        if (destroy)
        {
            if (GetComponent<FTriggerPath>() != null)
            {
                Destroy(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        return aDuplicatedUnit;
    }

    public void OnDestroy()
    {
    }

    public bool HasCustomTag(string name)
    {
        if ( CustomTags != null )
        {
            foreach (var aCustomTag in CustomTags)
            {
                if (aCustomTag.Name == name)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void OnBeforeSerialize()
    {
        mVersion = cCurrentVersion;
        if (Guid != Guid.Empty)
        {
            mSerializedGuid = Guid.ToByteArray();
        }
    }

    public void OnAfterDeserialize()
    {
        if ( mVersion < 1 )
        {
            Facing = FAnim2DEntry.GetFacingFromOldVersion(Facing);
        }
        else if ( mVersion == 1 )
        {
            Facing = FAnim2DEntry.GetFacingFromOldVersion2(Facing);
        }

        if (mSerializedGuid != null && mSerializedGuid.Length == 16)
        {
            Guid = new Guid(mSerializedGuid);
        }
    }
}
