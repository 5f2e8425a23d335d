/*
 * Tracks one participant of a world: its type, names, an alliance table keyed by other player IDs,
 * the units it owns, which of them are the control and escort unit, and medkit and coffee cooldown
 * timers. Init resets the player and binds it to input through a FWorldPlayerController, and Setup
 * then gives it a name and type. Update, called with a frame delta, drives the controller, keeps
 * the attack dummy ahead of the control unit and counts the cooldowns down. The alliance queries
 * all read the same dictionary, and the tag and proto-name searches walk the unit list in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;

[SaveVersion(0)]
public class FPlayer : ISaveRef
{
	[SaveEnum]
	public enum Types
	{
		None = 0,
		World,
		Human,
		Bot,
	}

	/// <summary>
	/// GetAlliance's callers look for Self, Ally, Enemy and Neutral as stored values in mAlliances,
	/// while IsValidAlliance also accepts AllyNonSelf, NonAlly and Any as relations to test.
	/// </summary>
	[SaveEnum]
	public enum Alliances
	{
		None = 0,
		Self,
		Ally,
		AllyNonSelf,
		NonAlly,
		Enemy,
		Neutral,
		Any,
	}

	public FWorld World { get; protected set; }

	protected FSimID mSimID = FSimID.Invalid;
	public FSimID SimID { get { return this.mSimID; } set { this.mSimID = value; } }
	public int ID { get { return this.mSimID.ID; } set { this.mSimID.ID = value; } }

	protected Types mType = Types.None;
	public Types Type { get { return this.mType; } }

	public bool IsWorld { get { return this.Type == Types.World; } }
	public bool IsHuman { get { return this.Type == Types.Human; } }
	public bool IsBot { get { return this.Type == Types.Bot; } }
	public bool IsControlPlayer { get; set; }

	public string Name { get; protected set; }
	public string VisibleName { get; protected set; }
	public string GuildTag { get; protected set; }
	public string GuildName { get; protected set; }
	public string FriendlyNameWithGuildTag { get { return this.FriendlyName; } }
	public string FriendlyName { get { return "FriendlyName"; } }
	public string Avatar { get { return "BlackSquare.png"; } }

	/// <summary>
	/// Maps another player's ID to how this player regards that player; SetAlliance writes only
	/// this instance's table, so an entry here says nothing about the other player's view.
	/// </summary>
	protected Dictionary<int, Alliances> mAlliances = new Dictionary<int, Alliances>() { };
	protected List<FUnit> mUnits = new List<FUnit>();
	protected FUnit mControlUnit = null;
	protected FUnit mEscortUnit = null;
	protected FUnit mAttackDummy = null;
	public FUnit ControlUnit { get { return this.mControlUnit; } }
	public FUnit EscortUnit { get { return this.mEscortUnit; } }
	public FUnit AttackDummy { get { return this.mAttackDummy; } }

	/// <summary>
	/// Seconds left on each cooldown; -1 means the cooldown has not started, and Update can push a
	/// value up to one frame's delta below zero, which the getters report as 0.
	/// </summary>
	protected float mMedkitCooldownDurationRemaining = -1f;
	protected float mCoffeeCooldownDurationRemaining = -1f;

	public FWorldPlayerController PlayerController { get; protected set; }
	public Rewired.Player RewiredPlayer { get { return (this.PlayerController != null) ? this.PlayerController.RewiredPlayer : null; } }

	protected Color? mOutlineColor;
	/// <summary>
	/// The result is computed once and cached in mOutlineColor, so a later change of ID does not
	/// change the colour; ID 1 and ID 3 each get their own configured colour and every other ID
	/// gets the default.
	/// </summary>
	public Color OutlineColor
	{
		get
		{
			if(this.mOutlineColor != null)
				return (Color)this.mOutlineColor;

			string htmlString;
			Color newColor;

			if(this.ID == 1)
				htmlString = FConfig.SoloPlayerHoverColor;
			else if(this.ID == 3)
				htmlString = FConfig.CoopPlayerHoverColor;
			else
				htmlString = FConfig.DefaultHoverColor;

			ColorUtility.TryParseHtmlString(htmlString, out newColor);
			this.mOutlineColor = newColor;

			return newColor;
		}
	}

	public FPlayer() { }
	public FPlayer(FWorld world, int playerID, Rewired.Player rewiredPlayer)
	{
		Init(world, playerID, rewiredPlayer);
	}

	public override string ToString()
	{
		if(this.VisibleName != null)
			return "Player" + ID + "(" + this.VisibleName + ")";
		else
			return "Player" + ID;
	}

	/// <summary>
	/// Resets ownership, alliances and names so a pooled or reused instance starts empty; Setup
	/// must follow to give the player a name and type.
	/// </summary>
	public void Init(FWorld world, int playerID, Rewired.Player rewiredPlayer)
	{
		this.World = world;
		this.ID = playerID;
		this.mType = Types.None;
		this.IsControlPlayer = false;
		this.Name = "";
		this.GuildTag = "";
		this.GuildName = "";
		this.mAlliances.Clear();
		this.mUnits.Clear();
		this.mControlUnit = null;
		this.mEscortUnit = null;

		// Every FRewiredPlayer wrapping this Rewired player is told the new player ID before the
		// controller is built; with a null rewiredPlayer the existing PlayerController is left
		// unchanged.
		if(rewiredPlayer != null)
		{
			foreach(FRewiredPlayer p in FInputManager.RewiredPlayers)
				if(p.RewiredPlayer == rewiredPlayer)
					p.SetPlayerID(playerID);

			this.PlayerController = new FWorldPlayerController(this, rewiredPlayer);
		}
	}

	/// <summary>
	/// VisibleName copies Name here, and ToString uses VisibleName to add the name in brackets
	/// after "Player" and the ID.
	/// </summary>
	public void Setup(string name, Types type)
	{
		this.Name = name;
		this.VisibleName = this.Name;
		this.mType = type;
	}

	public void ChangeType(Types newType)
	{
		this.mType = newType;
	}

	public int GetNumberDumpPages()
	{
		return 1;
	}

	/// <summary>
	/// Always writes one summary line; the alliance line is added only when pageNumber is 0 or
	/// less, and GetNumberDumpPages reports a single page.
	/// </summary>
	public void Dump(string indention, string indent, int pageNumber, Action<string> log)
	{
		string controlUnitString = "NO CONTROLUNIT";
		string escortUnitString = "No EscortUnit";
		if(this.mControlUnit != null)
			controlUnitString = "CONTROLUNIT=" + this.mControlUnit.LogName;
		if(this.mEscortUnit != null)
			escortUnitString = "EscortUnit=" + this.mEscortUnit.LogName;

		log(indention + "Player: " + this.Name + ", ID=" + this.ID + ", Type=" + this.Type + ", #Units=" + this.mUnits.Count + ", " + controlUnitString + ", " + escortUnitString);
		if(pageNumber <= 0)
		{
			string alliances = "Alliances: ";
			for(int i = 0; i < this.mAlliances.Count; i++)
			{
				if(i > 0)
					alliances += ", ";
				alliances += "Player" + i + "=" + this.mAlliances[i];
			}
			log(indention + indent + alliances);
		}
	}

	public void StartGame()
	{
	}

	/// <summary>
	/// Matches enum names exactly and case-sensitively, e.g. "Enemy" gives Enemy but "enemy" or an
	/// invalid string gives None.
	/// </summary>
	public static Alliances GetAllianceFromString(string alliance)
	{
		if(FCoreUtil.Valid(alliance) == false)
			return Alliances.None;

		if(Enum.IsDefined(typeof(Alliances), alliance))
			return (Alliances)Enum.Parse(typeof(Alliances), alliance);
		else
			return Alliances.None;
	}

	public void SetAlliance(int playerID, Alliances a)
	{
		this.mAlliances[playerID] = a;
	}

	public Alliances GetAlliance(FPlayer player) { return (player == null) ? Alliances.None : GetAlliance(player.mSimID.ID); }
	/// <summary>
	/// A player with no entry in the table, including this player itself, yields None; Self is only
	/// returned if it was set explicitly.
	/// </summary>
	public Alliances GetAlliance(int playerID)
	{
		if(this.mAlliances == null)
			return Alliances.None;

		if(this.mAlliances.ContainsKey(playerID) == false)
			return Alliances.None;

		return this.mAlliances[playerID];
	}

	public bool IsAlly(FPlayer player) { return (player == null) ? false : IsAlly(player.mSimID.ID); }
	/// <summary>
	/// Only Self and Ally entries count, so a player with no entry is not an ally.
	/// </summary>
	public bool IsAlly(int playerID)
	{
		Alliances a = GetAlliance(playerID);
		if(a == Alliances.Self || a == Alliances.Ally)
			return true;
		return false;
	}

	public bool IsEnemy(FPlayer player) { return (player == null) ? false : IsEnemy(player.mSimID.ID); }
	public bool IsEnemy(int playerID)
	{
		if(GetAlliance(playerID) == Alliances.Enemy)
			return true;
		return false;
	}

	public bool IsNeutral(FPlayer player) { return (player == null) ? false : IsNeutral(player.mSimID.ID); }
	public bool IsNeutral(int playerID)
	{
		if(GetAlliance(playerID) == Alliances.Neutral)
			return true;
		return false;
	}

	public bool IsValidAlliance(FPlayer player, Alliances relation) { return (player == null) ? false : IsValidAlliance(player.ID, relation); }
	/// <summary>
	/// Any and None short-circuit before the switch; any relation not handled in the switch falls
	/// through to false.
	/// </summary>
	public bool IsValidAlliance(int playerID, Alliances relation)
	{
		if(relation == Alliances.Any)
			return true;
		if(relation == Alliances.None)
			return false;

		switch(relation)
		{
			// Self is decided by comparing IDs, not by the alliance table.
			case Alliances.Self:
				if(this.ID == playerID)
					return true;
				break;
			case Alliances.Ally:
				if(IsAlly(playerID))
					return true;
				break;
			case Alliances.AllyNonSelf:
				if(IsAlly(playerID) && (this.ID != playerID))
					return true;
				break;
			case Alliances.Enemy:
				if(IsEnemy(playerID))
					return true;
				break;
			// Also true when no entry exists, e.g. an unknown player 5 has GetAlliance None, so
			// NonAlly is true while Ally, Enemy and Neutral are all false.
			case Alliances.NonAlly:
				if(IsAlly(playerID) == false)
					return true;
				break;
			case Alliances.Neutral:
				if(IsNeutral(playerID) == true)
					return true;
				break;
		}

		return false;
	}

	/// <summary>
	/// Consumes only a leading Alliance tag and checks it from referencePlayer's point of view
	/// towards this player; if the next tag is of another type nothing is taken and the result is
	/// true.
	/// </summary>
	public bool IsTags(FPlayer referencePlayer, FTargetTags tags)
	{
		if(referencePlayer == null)
			return false;

		FTargetTag curTag;
		if(tags.PeekType() == FTargetTag.TagTypes.Alliance)
		{
			curTag = tags.Take();
			Alliances requiredAlliance = curTag.GetData<Alliances>();

			if(referencePlayer.IsValidAlliance(this, requiredAlliance) == false)
				return false;
		}

		return true;
	}

	/// <summary>
	/// The unit must already belong to this player through AddUnit, otherwise the call does
	/// nothing.
	/// </summary>
	public void SetControlUnit(FUnit unit, bool removeOldUnit)
	{
		if(this.mUnits.Contains(unit) == false)
			return;

		// Zones of the old control unit are notified before it is removed, while it is still the
		// control unit.
		if(this.mControlUnit != null)
		{
			foreach(FZone zone in this.mControlUnit.Zones)
				zone.NotifyUnitSwapped(this.mControlUnit, unit);
		}

		// Sync is passed as false here so World.SyncControlUnits runs once, at the end, after the
		// new unit is in place.
		RemoveControlUnit(removeOldUnit, false);
		this.mControlUnit = unit;

		if(unit.Room != null)
			unit.Room.PlayerEnteredRoom(unit.ID);

		if(unit.World != null && unit.World.PageVisWorld != null)
		{
			// Removing each handler before adding it keeps a unit that becomes the control unit
			// again from having UpdateHealthBars subscribed twice.
			unit.OnHealthChangeAction -= unit.World.PageVisWorld.UpdateHealthBars;
			unit.OnHealthChangeAction += unit.World.PageVisWorld.UpdateHealthBars;
			unit.OnEnergyChangeAction -= unit.World.PageVisWorld.UpdateHealthBars;
			unit.OnEnergyChangeAction += unit.World.PageVisWorld.UpdateHealthBars;

			unit.World.PageVisWorld.UpdateHealthBars(unit.ID, false);
		}

		this.World.SyncControlUnits();
	}

	public void RemoveControlUnit(bool removeUnit, bool syncControlUnits)
	{
		// Returns without clearing when the stored unit's PlayerID no longer matches this player's
		// ID.
		if(this.mControlUnit == null)
			return;
		else if(this.mControlUnit.PlayerID != this.ID)
			return;

		if(this.mControlUnit.Room != null)
			this.mControlUnit.Room.PlayerLeftRoom(this.mControlUnit.ID);

		if(this.mControlUnit.World != null && this.mControlUnit.World.PageVisWorld != null)
		{
			this.mControlUnit.OnHealthChangeAction -= this.mControlUnit.World.PageVisWorld.UpdateHealthBars;
			this.mControlUnit.OnEnergyChangeAction -= this.mControlUnit.World.PageVisWorld.UpdateHealthBars;
		}

		if(removeUnit)
			this.mControlUnit.QueueForRemoval();

		this.mControlUnit = null;
		if(syncControlUnits)
			this.World.SyncControlUnits();
	}

	/// <summary>
	/// Only assigns when no escort is set or when clearing with null; to replace one escort with
	/// another, clear it with null first.
	/// </summary>
	public void SetEscortUnit(FUnit unit)
	{
		if(this.mEscortUnit == unit)
			return;
		else if(this.mEscortUnit != null && (this.mEscortUnit != unit) && unit != null)
			return;

		this.mEscortUnit = unit;
	}

	public void CreateAttackDummies(FPlayer enemyPlayer)
	{
		if(enemyPlayer == null)
			return;

		FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit("BaseAttackDummy");
		if(protoUnit == null)
			return;

		// Spawns the dummy at the origin, and UpdateAttackDummies moves it each frame; calling
		// this again replaces the reference held in mAttackDummy.
		this.mAttackDummy = this.World.CreateUnit(protoUnit, enemyPlayer.Name, Vector3.zero, FAnim2DEntry.AnimFacing.UpLeft, true);
	}

	public void UpdateAttackDummies()
	{
		if(this.mControlUnit == null)
			return;

		// Places the dummy along the control unit's Forward at AirAttackProjectionDistance, e.g.
		// position (0,0,0), forward (1,0,0) and distance 2 give (2,0,0).
		Vector3 forward = this.mControlUnit.Forward;
		if(this.mAttackDummy != null)
			this.mAttackDummy.SetSimPosition(this.mControlUnit.SimPosition + forward * this.mControlUnit.ProtoUnit.AirAttackProjectionDistance);
	}

	public void AddUnit(FUnit unit)
	{
		if(this.mUnits.Contains(unit))
			return;

		this.mUnits.Add(unit);
	}

	/// <summary>
	/// Control and escort roles are cleared before the membership check, so they are released even
	/// when the unit is not in mUnits; the return value only reports removal from the list.
	/// </summary>
	public bool RemoveUnit(FUnit unit)
	{
		if(this.mControlUnit == unit)
			RemoveControlUnit(false, true);
		if(this.mEscortUnit == unit)
			SetEscortUnit(null);

		if(this.mUnits.Contains(unit) == false)
			return false;

		this.mUnits.Remove(unit);
		return true;
	}

	public void UnitDied(FUnit unit) { }
	public void UnitGoneIdle(FUnit unit) { }

	/// <summary>
	/// Each owned unit counts at most once: either it targets the unit, or it is stunned or knocked
	/// back by it.
	/// </summary>
	public int GetNumberUnitsEngagedWithUnit(int unitID)
	{
		int numberEngaged = 0;
		for(int i = 0; i < this.mUnits.Count; i++)
		{
			FUnit curUnit = this.mUnits[i].CurrentTargetUnit;
			if(curUnit != null && curUnit.ID == unitID)
				numberEngaged++;
			else if(this.mUnits[i].GetStunnedBy(unitID) || this.mUnits[i].GetKnockedBackBy(unitID))
				numberEngaged++;
		}

		return numberEngaged;
	}

	/// <summary>
	/// Uses this player as the reference player with no reference unit and returns the first match
	/// in list order, or null.
	/// </summary>
	public FUnit GetUnitByTag(FTargetTags targetTags)
	{
		List<FUnit> results = new List<FUnit>();
		GetUnitsByTag(this, null, targetTags, results);

		if(results.Count > 0)
			return results[0];
		else
			return null;
	}

	public void GetUnitsByTag(FPlayer referencePlayer, FUnit referenceUnit, FTargetTags targetTags, List<FUnit> results) { GetUnitsByTag(referencePlayer, referenceUnit, targetTags, results, null); }
	/// <summary>
	/// Appends to results without clearing it, so callers can collect matches from several players
	/// into one list.
	/// </summary>
	public void GetUnitsByTag(FPlayer referencePlayer, FUnit referenceUnit, FTargetTags targetTags, List<FUnit> results, Func<FUnit, bool> validateFunc)
	{
		for(int i = 0; i < this.mUnits.Count; i++)
		{
			FUnit curUnit = this.mUnits[i];
			// IsTags advances the tag cursor, so the cursor is rewound before each unit is tested.
			targetTags.ResetCurrentTagIndex();
			if(curUnit.IsTags(referencePlayer, referenceUnit, targetTags, null))
				if((validateFunc == null) || validateFunc(curUnit))
					results.Add(curUnit);
		}
	}

	public FUnit GetUnitByProtoName(string name, Func<FUnit, bool> validateFunc)
	{
		List<FUnit> resultList = new List<FUnit>();
		GetUnitsByProtoName(name, resultList, validateFunc);

		if(resultList.Count > 0)
			return resultList[0];
		else
			return null;
	}
	/// <summary>
	/// Units without a ProtoUnit are skipped, and names are compared exactly.
	/// </summary>
	public void GetUnitsByProtoName(string name, List<FUnit> results, Func<FUnit, bool> validateFunc)
	{
		for(int i = 0; i < this.mUnits.Count; i++)
		{
			FUnit curUnit = this.mUnits[i];

			if(curUnit.ProtoUnit == null)
				continue;

			if(curUnit.ProtoUnit.Name != name)
				continue;

			if((validateFunc == null) || validateFunc(curUnit))
				results.Add(curUnit);
		}
	}

	/// <summary>
	/// Cooldowns only count down while positive, so the initial -1 stays untouched until a
	/// Start…Cooldown call sets them.
	/// </summary>
	public void Update(float deltaTime)
	{
		if(this.PlayerController != null)
			this.PlayerController.Update(deltaTime);

		UpdateAttackDummies();

		if(this.mMedkitCooldownDurationRemaining > 0f)
			this.mMedkitCooldownDurationRemaining -= deltaTime;

		if(this.mCoffeeCooldownDurationRemaining > 0f)
			this.mCoffeeCooldownDurationRemaining -= deltaTime;
	}

	/// <summary>
	/// LoadInternal reads the same fields in this exact order, so both methods must change
	/// together; cooldowns, the attack dummy, IsControlPlayer and the controller are not written.
	/// </summary>
	public void SaveInternal(FSavegameWriter writer)
	{
		FSaveRef.WriteRef(writer, this.World);
		FSaveNonRef.Write(writer, this.mSimID);

		writer.WriteEnum(this.mType);

		writer.WriteNullableString(this.Name);
		writer.WriteNullableString(this.VisibleName);
		writer.WriteNullableString(this.GuildTag);
		writer.WriteNullableString(this.GuildName);

		FSaveRef.WriteRef(writer, this.mControlUnit);
		FSaveRef.WriteRef(writer, this.mEscortUnit);
		writer.WriteDictValType(this.mAlliances, (w, k) => w.Write(k), (w, v) => w.WriteEnum(v));
		FSaveRef.WriteRefList(writer, this.mUnits);
	}

	public void LoadInternal(FSavegameReader reader)
	{
		this.World = FSaveRef.ReadRef<FWorld>(reader, null);
		this.mSimID = FSaveNonRef.Read<FSimID>(reader);
		this.mType = reader.ReadEnum(Types.None);

		this.Name = reader.ReadNullableString();
		this.VisibleName = reader.ReadNullableString();
		this.GuildTag = reader.ReadNullableString();
		this.GuildName = reader.ReadNullableString();

		this.mControlUnit = FSaveRef.ReadRef<FUnit>(reader, null);
		this.mEscortUnit = FSaveRef.ReadRef<FUnit>(reader, null);
		this.mAlliances = reader.ReadDictValType(r => reader.ReadInt(), r => reader.ReadEnum(Alliances.None));
		this.mUnits = FSaveRef.ReadRefList<FUnit>(reader, null);
	}

	public FRewiredPlayer GetFRewiredPlayer()
	{
		return FInputManager.GetFRewiredPlayerFromRewiredPlayer(this.RewiredPlayer);
	}

	public void StartMedkitCooldown()
	{
		mMedkitCooldownDurationRemaining = this.GetMedkitCooldown();
	}

	public void StartCoffeeCooldown()
	{
		mCoffeeCooldownDurationRemaining = this.GetCoffeeCooldown();
	}

	/// <summary>
	/// 
	/// Returns cooldown duration as a float in seconds. 0 if attempting to use a medkit is invalid.
	/// 
	/// </summary>
	public float GetMedkitCooldown()
	{
		// The duration comes from the current difficulty level's settings; without settings for
		// that level it is 0.
		FDifficultySpecifics difficulty = ValvaVia.FMeta.GameVariables.GetDifficultySpecifics(FApp.PlayerMeta.GetDifficultyLevel());
		if(difficulty == null)
			return 0;

		return difficulty.MedkitCooldown;
	}

	/// <summary>
	/// 
	/// Returns cooldown duration as a float in seconds. 0 if attempting to use a coffee is invalid.
	/// 
	/// </summary>
	public float GetCoffeeCooldown()
	{
		FDifficultySpecifics difficulty = ValvaVia.FMeta.GameVariables.GetDifficultySpecifics(FApp.PlayerMeta.GetDifficultyLevel());
		if(difficulty == null)
			return 0;

		return difficulty.CoffeeCooldown;
	}

	/// <summary>
	/// 
	/// Returns medkit cooldown duration remaining as a float in seconds.
	/// 
	/// </summary>
	public float GetMedkitCooldownDurationRemaining()
	{
		if(this.mMedkitCooldownDurationRemaining <= 0.0f)
			return 0.0f;

		return this.mMedkitCooldownDurationRemaining;
	}

	/// <summary>
	/// 
	/// Returns coffee cooldown duration remaining as a float in seconds.
	/// 
	/// </summary>
	public float GetCoffeeCooldownDurationRemaining()
	{
		if(this.mCoffeeCooldownDurationRemaining <= 0.0f)
			return 0.0f;

		return this.mCoffeeCooldownDurationRemaining;
	}

	/// <summary>
	/// 
	/// Returns medkit cooldown duration remaining as a fraction (0 to 1).
	/// 
	/// </summary>
	public float GetMedkitCooldownFractionRemaining()
	{
		// Divides the remaining time by the full duration, e.g. 12 of 30 seconds left gives 0.4; a
		// duration of 0 or less returns 0 instead of dividing.
		float cooldown = this.GetMedkitCooldown();
		if(cooldown <= 0.0f)
			return 0.0f;

		return this.GetMedkitCooldownDurationRemaining() / cooldown;
	}
	
	/// <summary>
	/// 
	/// Returns coffee cooldown duration remaining as a fraction (0 to 1).
	/// 
	/// </summary>
	public float GetCoffeeCooldownFractionRemaining()
	{
		float cooldown = this.GetCoffeeCooldown();
		if(cooldown <= 0.0f)
			return 0.0f;

		return this.GetCoffeeCooldownDurationRemaining() / cooldown;
	}
}
