/*
 * Holds the settings a game is started with, plus the players keyed by player ID, and writes them
 * to or reads them from a binary savegame. FGameStartData.Save writes a player count, then each ID
 * followed by that player's own FGameStartPlayerData chunk, and Load reads them back in the same
 * order. Player randomization needs two calls in order: SetPlayersToRandomize picks which IDs take
 * part, then RandomizePlayers shuffles those players' data among those IDs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


/// <summary>
/// One player's start entry; Save and Load wrap its three fields in a chunk named after the class,
/// and Load throws FSavegameLoadException when the chunk markers do not match.
/// </summary>
[DataContract] [SaveVersion(0)]
public class FGameStartPlayerData
{
	[DataMember] public string	PlayerName;
	public bool					LocalPlayer;

	[DataMember] public int									FactionID = -1;

	public void Save(FBinWriter writer)
	{
		writer.BeginChunk("FGameStartPlayerData");
		writer.Write(PlayerName);
		writer.Write(LocalPlayer);
		writer.Write(FactionID);
		writer.EndChunk("FGameStartPlayerData");
	}

	public void Load(FBinReader reader)
	{
		if (!reader.BeginChunk("FGameStartPlayerData")) { throw new FSavegameLoadException(); }
		PlayerName = reader.ReadString();
		LocalPlayer = reader.ReadBool();
		FactionID = reader.ReadInt();
		if (!reader.EndChunk("FGameStartPlayerData")) { throw new FSavegameLoadException(); }
	}



}

[DataContract] [SaveVersion(1)]
public class FGameStartData
{
	public const int cMinVersionForPlayerRandomization = 1;

	[DataMember] public Guid				GameStateID { get; set; }
	
	[DataMember] public string				CampaignName { get; set; }
	[DataMember] public string				MapFilename { get; set; }

	[DataMember] public MultiplayerMode		MultiplayerMode { get; set; }						//Multiplayer game type

	[DataMember] public GameModes			GameMode { get; set; }								// Story or Skirmish
	[DataMember] public GameDifficulties	GameDifficulty { get; set; }
	[DataMember] public float				DifficultyModifier { get; set; }
	[DataMember] public GameTypes			GameType { get; set; }
	[DataMember] public int					ChallengeIndex { get; set; }													// Used for timetrial
	[DataMember] public int					ChallengeIndexDefault { get; set; }												// Used for timetrial
	[DataMember] public int					ChallengeIndexMin { get; set; }													// Used for timetrial
	[DataMember] public int					ChallengeIndexMax { get; set; }													// Used for timetrial
	[DataMember] public int					ChallengeDropshipLevel { get; set; }											// Used for timetrial
	[DataMember] public bool				TrackGameRecord { get; set; }
	[DataMember] public Dictionary<int, FGameStartPlayerData> Players = new Dictionary<int,FGameStartPlayerData>();	//Playerdata by Player ID
	public List<int> PlayersToRandomize = new List<int>();	//PlayerIDs to be randomized during connection
	public int Seed = -1;
	public string GameGUID;
	public bool				SkipPregame;


	/// <summary>
	/// A non-null reader marks this start as loading a savegame, which is all IsSavegame checks.
	/// </summary>
	public FBinReader		SavegameReader;
	public bool				IsSavegame
	{
		get { return SavegameReader != null; }
	}

	/// <summary>
	/// Replaces the list rather than appending to it. Duplicates and IDs not already keys in
	/// Players are dropped, so Players must be filled before this call; a null array leaves the
	/// list empty.
	/// </summary>
	public void SetPlayersToRandomize(int[] playerIDs)
	{
		PlayersToRandomize = new List<int>();
		if (playerIDs != null)
		{
			for(int i = 0, imax = playerIDs.Length; i < imax; i++)
			{
				int playerID = playerIDs[i];
				if(PlayersToRandomize.Contains(playerID) == false && Players.ContainsKey(playerID) == true)
				{
					PlayersToRandomize.Add(playerID);
				}
			}
		}
	}

	public void RandomizePlayers()
	{
		// With fewer than two IDs there is nothing to permute, so Players is left as is.
		if(PlayersToRandomize != null && PlayersToRandomize.Count > 1)
		{
			// A non-negative Seed gives a generator built from that seed; otherwise the shared
			// FRandom.Generic is used.
			FRandom rng = Seed >= 0 ? new FRandom(this.Seed) : FRandom.Generic;

			List<int> current = PlayersToRandomize;

			List<int> newIDs = new List<int>(this.PlayersToRandomize);
			newIDs.Shuffle(rng);

			// Maps each old ID to its new ID. For IDs [1,2,3] shuffled to [3,1,2], the map is 1→3,
			// 2→1, 3→2, so the data stored under 1 ends up under 3.
			Dictionary<int, int> swap = new Dictionary<int, int>();

			for(int i = 0; i < this.PlayersToRandomize.Count; i++)
			{
				swap.Add(current[i], newIDs[i]);
			}

			// Built as a new dictionary because keys cannot be renamed in place; IDs outside the
			// randomized set keep their key. Since the map is a permutation of the same ID set, no
			// two entries collide.
			Dictionary<int, FGameStartPlayerData> players = new Dictionary<int, FGameStartPlayerData>();
			foreach(KeyValuePair<int, FGameStartPlayerData> pair in this.Players)
			{
				int swapID = -1;
				if(swap.TryGetValue(pair.Key, out swapID))
				{
					players.Add(swapID, pair.Value);
				}
				else
				{
					players.Add(pair.Key, pair.Value);
				}
			}
			this.Players = players;
		}
	}

	/// <summary>
	/// Defaults are Normal difficulty, a modifier of 1 and record tracking on; the other
	/// constructor chains here first.
	/// </summary>
	public FGameStartData()
	{
		GameDifficulty = GameDifficulties.Normal;
		DifficultyModifier = 1.0f;
		TrackGameRecord = true;
	}

	public FGameStartData(string campaignname, string filename, GameModes mode, GameDifficulties difficulty = GameDifficulties.Normal)
	:
	this()
	{
		this.CampaignName = campaignname;
		this.MapFilename = filename;

		this.GameMode = mode;
		this.GameDifficulty = difficulty;
		this.DifficultyModifier = 1.0f;
		this.TrackGameRecord = true;
	}

	public bool GetIsMultiplayer()
	{
		return this.GameMode == GameModes.Multiplayer;
	}

	public static FGameStartData CreateGenericStartData(string campaignname, string filename, GameModes mode, GameDifficulties difficulty = GameDifficulties.Normal)
	{
		//Setup start data
		FGameStartData startdata = new FGameStartData(campaignname, filename, mode, difficulty);
		startdata.DifficultyModifier = 1.0f;
		
		//Add local player
		FGameStartPlayerData playerdata = new FGameStartPlayerData();
		// Every generic start gets one default player entry under ID 1.
		startdata.Players[1] = playerdata;

		return startdata;
	}

	public static FGameStartData CreateGenericStartDataPractice(string filename, GameModes mode)
	{
		//Setup start data
		FGameStartData startdata = new FGameStartData(null, filename, mode, GameDifficulties.Normal);

		//Add local player
		FGameStartPlayerData playerdata = new FGameStartPlayerData();
		startdata.Players[1] = playerdata;
		// Practice starts are the only factory that turns off record tracking, and they pass no
		// campaign name.
		startdata.TrackGameRecord = false;

		return startdata;
	}

	/// <summary>
	/// Passes null as the fallback for an ID with no entry.
	/// </summary>
	public FGameStartPlayerData GetData(int playerID)
	{
		return Players.Get(playerID, null);
	}

	/// <summary>
	/// Only the fields written here survive a save; Load must read them in exactly this order.
	/// GameMode, GameDifficulty, GameType, MultiplayerMode, GameStateID, ChallengeIndexDefault and
	/// SkipPregame are not part of the chunk.
	/// </summary>
	public void Save(FBinWriter writer)
	{
		writer.BeginChunk("FGameStartData");
		{
			writer.Write(CampaignName);
			writer.Write(MapFilename);

			writer.Write(Players.Count);
			foreach(var v in Players)
			{
				writer.Write(v.Key);
				v.Value.Save(writer);
			}

			writer.Write(PlayersToRandomize);
			writer.Write(Seed);
			writer.Write(GameGUID);
			writer.Write(DifficultyModifier);

			writer.Write(ChallengeIndex);
			writer.Write(ChallengeIndexMin);
			writer.Write(ChallengeIndexMax);
			writer.Write(ChallengeDropshipLevel);
			writer.Write(TrackGameRecord);
		}

		writer.EndChunk("FGameStartData");
	}

	public void Load(FBinReader reader)
	{
		if (!reader.BeginChunk("FGameStartData")) { throw new FSavegameLoadException(); }

		CampaignName = reader.ReadString();
		MapFilename = reader.ReadString();

		// Players is not cleared first, so loaded entries overwrite existing ones with the same ID
		// and other entries stay.
		int count = reader.ReadInt();
		for(int i = 0; i < count; i++) 
		{
			int playerId = reader.ReadInt();
			FGameStartPlayerData data = new FGameStartPlayerData();
			data.Load(reader);

			Players[playerId] = data;
		}
		PlayersToRandomize = reader.ReadIntList(false);
		Seed = reader.ReadInt();
		GameGUID = reader.ReadString();
		DifficultyModifier = reader.ReadFloat();

		ChallengeIndex = reader.ReadInt();
		ChallengeIndexMin = reader.ReadInt();
		ChallengeIndexMax = reader.ReadInt();
		ChallengeDropshipLevel = reader.ReadInt();
		TrackGameRecord = reader.ReadBool();

		if (!reader.EndChunk("FGameStartData")) { throw new FSavegameLoadException(); }
	}
}
