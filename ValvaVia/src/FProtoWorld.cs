/*
 * Builds one game world's static layout from an XML world entry and, when there is one, a Tiled
 * map file. LoadXml reads attributes and simple child elements and keeps the XML root. Init later
 * reads that root again to load the map: tile layers become int grids, room layers become
 * FProtoRoom objects, and typed map objects become start, entry, point, unit, door and
 * additive-world records. Non-additive worlds then hand doors, entries, additive-world starts and
 * units to the rooms that contain them and empty the unit and door lists. Worlds built from a
 * Unity scene get their rooms from PostSceneLoad instead and lose them again in OnWorldDestroy.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using TorneVik;
using TiledSharp;

public class FProtoWorld
{
	public const int cTileWidth = 32;
	public const int cTileHeight = 32;

	// Returns true if the ProtoWorld's init has been run on it successfully and is ready to be used.
	public bool Initialized { get { return mInitialized; } }
	protected bool mInitialized = false;
	
	public string Name { get; protected set; }
	
	public string VisibleName { get; protected set; }
	
	public int ID { get; protected set; }
	
	// FPoint2.invalid is used instead of null, as that would allow us to make it a value type
	public FPoint2 Start { get; protected set; }
	
	public int Height { get; protected set; }
	
	public int Width { get; protected set; }

	public float TimeOfDayOverride { get; protected set; }

	public string ThemeMusic { get; protected set; }

	public bool OtherSide {get; protected set; }

	public string Tileset { get; protected set; }

	public string TintColor { get; protected set; }
	
	public bool DebugDisableSave { get; protected set; }

    public bool EncounterMap { get; protected set; }

	public bool NoSave { get; protected set; }

	public string SpecialMapType { get; protected set; }

	public string MinigameName { get; protected set; }
	public string MinigameDestination { get; protected set; }

	public string SceneName { get; protected set; }

	public bool IsFromScene { get { return !String.IsNullOrEmpty(SceneName); } }

	public string MapFile { get; protected set; }
	
	public string TriggerFile { get; protected set; }
	
	public bool BlockMap { get; protected set; }

	/// <summary>
	/// Falls back to Name when LoadData holds no MapPack entry, e.g. a world named Cave with no
	/// such entry reports Cave.
	/// </summary>
	public string MapPack { get { return LoadData.ContainsKey("MapPack") ? LoadData["MapPack"] : Name; } }

	// Expanded into a 2d array of ints for each individual tile in the collision map
	// First array is indexed by 'y', while the second gives an array of every individual x in that row.
	public int[][] TileMap { get { return mTileMap; } }
	/// <summary>
	/// Stays null until a layer named "Tiles" is loaded; Init treats null here, with no scene name,
	/// as failure.
	/// </summary>
	protected int[][] mTileMap = null;
  
  	public List<FProtoUnitStartData> ProtoUnitStartDatas { get { return mProtoUnitStartDatas; } }
	protected List<FProtoUnitStartData> mProtoUnitStartDatas = new List<FProtoUnitStartData>();
  
  	public List<FProtoDoorStartData> ProtoDoorStartDatas { get { return mProtoDoorStartDatas; } }
	protected List<FProtoDoorStartData> mProtoDoorStartDatas = new List<FProtoDoorStartData>();
  
  	public List<FEntryData> EntryDatas { get { return mEntryDatas; } }
	protected List<FEntryData> mEntryDatas = new List<FEntryData>();

    public List<FPointData> PointDatas { get { return mPointDatas; } }
	protected List<FPointData> mPointDatas = new List<FPointData>();

	public Dictionary<string, string> LoadData = new Dictionary<string, string>();

	public List<int[][]> CosmeticTileLayers = new List<int[][]>();
	/// <summary>
	/// Keyed by the index a layer got in CosmeticTileLayers; layers without a SortLayer property
	/// have no entry.
	/// </summary>
	public Dictionary<int, string> CosmeticTileLayerSortingMap = new Dictionary<int, string>();
	
	public List<FProtoRoom> ProtoRooms { get { return mProtoRooms; } }
	protected List<FProtoRoom> mProtoRooms = new List<FProtoRoom>();

	public FProtoRoom OverallRoom { get; protected set; }
  
	public Dictionary<string, int> TilesetInfo { get { return mTilesetInfo; } }
	/// <summary>
	/// Maps each tileset name to its first global tile id; null until Init reads a map file.
	/// </summary>
	protected Dictionary<string, int> mTilesetInfo = null;
  
	public List<FAdditiveWorldStartData> AdditiveWorldMapStartDatas { get { return mAdditiveWorldMapStartDatas; } }
	protected List<FAdditiveWorldStartData> mAdditiveWorldMapStartDatas = new List<FAdditiveWorldStartData>();
	public bool Additive { get; set; }
	public string StartRoom { get; protected set; }
	
	/// <summary>
	/// Kept by LoadXml so Init can read the MapFile and Scene children later, so LoadXml must run
	/// before Init.
	/// </summary>
	protected XmlElement mRootXML;
	
	/// <summary>
	/// Always returns true. EncounterMap, Triggers and BlockMap default to their current values, so
	/// a missing attribute keeps what was set before instead of resetting it; ThemeMusic and
	/// SpecialMapType likewise change only when the child has a non-empty Name.
	/// </summary>
	public bool LoadXml(XmlElement root, int id)
	{				
		ID = id;
		
		Name = root.GetAttrib("Name", "");
		VisibleName = FLoc.GetString("World.VisibleName." + Name, true);
		OtherSide = root.GetAttrib("OtherSide", false);
		TintColor = root.GetAttribute("TintColor", "");
		
		// The default here is false, like NoSave and OtherSide, so a world without the attribute
		// keeps saving enabled.
		DebugDisableSave = root.GetAttrib("DebugDisableSave", false);
    	EncounterMap = root.GetAttrib("EncounterMap", EncounterMap);
    	TimeOfDayOverride = root.GetAttrib("TimeOfDayOverride", -1f);
		NoSave = root.GetAttrib("NoSave", false);
		
		Start = FPoint2.invalid; // The Tiled World file cares where the Start is, the Xml does not
		
		Additive = root.GetAttrib("Additive", false);
		
		TriggerFile = root.GetAttrib("Triggers", TriggerFile);
		
		BlockMap = root.GetAttrib("BlockMap", BlockMap);
		
		mRootXML = root;
		
		foreach(XmlNode child in mRootXML.ChildNodes)
		{
			var childElement = child as XmlElement;

			if (childElement != null)
			{
				if (childElement.Name == "ThemeMusic")
				{
					var themeMusic = childElement.GetAttribute("Name", "");
					if (!String.IsNullOrEmpty(themeMusic))
					{
						ThemeMusic = themeMusic;
					}
				}
				else if (childElement.Name == "SpecialMapType")
				{
					var specialMapType = childElement.GetAttribute("Name", "");
					if (!String.IsNullOrEmpty(specialMapType))
					{
						SpecialMapType = specialMapType;
					}
				}
				else if (childElement.Name == "LoadData")
				{					
					// Each attribute becomes a key; a later LoadData element with the same
					// attribute name overwrites the earlier value, and empty values are skipped.
					foreach(XmlAttribute attribute in childElement.Attributes)
					{
						if(!string.IsNullOrEmpty(attribute.Name) && !string.IsNullOrEmpty(attribute.Value))
						{
							LoadData[attribute.Name] = attribute.Value;
						}
					}
				}
				else if (childElement.Name == "Minigame")
				{
					MinigameName = childElement.GetAttribute("Name", "");
					MinigameDestination = childElement.GetAttribute("Destination", "");
				}
			}
		}
		
		return true;
	}
  
	/// <summary>
	/// Returns true at once after a successful run. Returns false when the map text is missing, or
	/// when neither a "Tiles" layer nor a Scene child was found.
	/// </summary>
	public bool Init()
	{
		if (mInitialized)
		{
			return true;
		}
		
		// Minigame worlds have no map to load and report success without setting mInitialized, so
		// Initialized stays false for them.
		if (!String.IsNullOrEmpty(MinigameName))
		{
			return true;
		}

		foreach (XmlNode child in mRootXML.ChildNodes)
		{
			var childElement = child as XmlElement;
			if (childElement != null)
			{
				if (childElement.Name == "MapFile")
				{
					var mapFile = childElement.GetAttribute("Name", "");
					if (!String.IsNullOrEmpty(mapFile))
					{
						MapFile = mapFile; 
						var mapFileText = FUtil.LoadTextAsset("Data/Maps/" + mapFile);

						if (String.IsNullOrEmpty(mapFileText))
						{
							return false;							
						}

						TmxMap tmxMap = new TmxMap(System.Xml.Linq.XDocument.Load(new StringReader(mapFileText)));

						if (tmxMap == null)
						{
							return false;
						}

						// Height and Width must be set before the layers are read, since
						// LoadTileLayer sizes its grids and flips rows with them and LoadObjects
						// flips object positions with Height.
						Height = tmxMap.Height;
						Width = tmxMap.Width;

						// The overall room is added before any room layer is processed, so it sits
						// at index 0, which GetRoomForTile relies on as its fallback.
						FProtoRoom overallRoom = new FProtoRoom(this, "Overall", new UnityEngine.Rect(0, 0, Width, Height));
						overallRoom.OverallRoom = true;

						mProtoRooms.Add(overallRoom);

						OverallRoom = overallRoom;

						ProcessLayers(tmxMap.Layers);
						ProcessObjectGroups(tmxMap.ObjectGroups);
						ProcessGroups(tmxMap.Groups);

						// The tilesets give the proto tile of each global tile id in the layers.
						mTilesetInfo = new Dictionary<string, int>();
						// Each tileset's tiles are registered in the shared
						// FTilesetManager.Tilesets under the tileset name, replacing any earlier
						// entry with that name. Tile ids there are local to the tileset, so
						// FirstGid is needed to map a layer Gid back: FirstGid 101 and Gid 105
						// give local id 4.
						foreach (TmxTileset tileset in tmxMap.Tilesets)
						{
							mTilesetInfo[tileset.Name] = tileset.FirstGid;
							Dictionary<int, FProtoTile> tiles = new Dictionary<int, FProtoTile>();
							foreach (TmxTilesetTile tile in tileset.Tiles.Values)
							{
								FProtoTile protoTile = new FProtoTile(tile.Id);
								protoTile.LoadProperties(tile.Properties);
								tiles[tile.Id] = protoTile;
							}
							FTilesetManager.Tilesets[tileset.Name] = tiles;
						}
					}
				}
				else if (childElement.Name == "Scene")
				{
					SceneName = childElement.GetAttrib("Name");
				}
			}
		}
		
		// If this failed, the file didn't exist or something
		if (mTileMap == null && SceneName == null)
		{
			return false;
		}

		// Additive worlds stop here, leaving doors, entries, units and additive-world starts in
		// the flat lists instead of handing them to rooms.
		if (Additive)
		{
			mInitialized = true;
			return true;
		}

		// Rooms are walked from last to first, so when rooms overlap the later-listed room takes a
		// door or additive-world start first; each claimed record is removed so no earlier room
		// gets it too.
		for (int i = mProtoRooms.Count - 1; i >= 0; i--)
		{
			var room = mProtoRooms[i];
			List<FProtoDoorStartData> storage = new List<FProtoDoorStartData>();
			foreach (var d in mProtoDoorStartDatas)
			{
				if (room.Contains(d.Position.x, d.Position.z))
				{
					room.AddProtoDoorStartData(d);
					d.Position = new FPoint2(d.Position.x, d.Position.z);
					d.Room = room.Name;

					storage.Add(d);
				}
			}

			// Removal happens after the scan because removing from a List inside its own foreach
			// throws InvalidOperationException.
			foreach (var s in storage) 
			{
				mProtoDoorStartDatas.Remove(s);
			}

			// Don't need to repeat this for every room
			if (i == 0)
			{
				// Only index 0, the overall room, receives entries; entries it does not contain
				// stay in mEntryDatas.
				var entriesToRemove = new List<FEntryData>();

				foreach (var d in mEntryDatas)
				{
					if (room.Contains(d.Position.x, d.Position.z))
					{
						room.AddEntryData(d);
						d.Position = new FPoint2(d.Position.x, d.Position.z);

						entriesToRemove.Add(d);
					}
				}

				foreach(var s in entriesToRemove)
				{
					mEntryDatas.Remove(s);
				}
			}

			List<FAdditiveWorldStartData> storage2 = new List<FAdditiveWorldStartData>();
			foreach (var d in mAdditiveWorldMapStartDatas)
			{
				if (room.Contains(d.Position.x, d.Position.z))
				{
					room.AdditiveWorldStartDatas.Add(d);
	
					storage2.Add(d);
				}
			}

			foreach (var s in storage2) 
			{
				mAdditiveWorldMapStartDatas.Remove(s);
			}
			
			// Every room containing Start overwrites StartRoom, so with the downward loop the
			// lowest-index containing room wins.
			if (room.Contains(Start.x, Start.z))
			{
				StartRoom = room.Name;
			}
		}

		// Lastly, add everything to leftover room
		foreach (var u in mProtoUnitStartDatas)
		{
			// Units go through GetRoomForTile, which scans upward from index 1 and takes the first
			// containing room, unlike the downward scan used for doors.
			FProtoRoom r = GetRoomForTile(u.Position.x, u.Position.z);
			r.AddProtoUnitStartData(u);
			u.Position = new FPoint2(u.Position.x, u.Position.z);
			u.Room = r.Name;
		}
		
		// Clear these out since it's pointless to keep them around after this.
		mProtoUnitStartDatas.Clear();
		// Doors still listed here were in no room and are dropped.
		mProtoDoorStartDatas.Clear();
		
		mInitialized = true;
		
		return true;
	}

	/// <summary>
	/// A layer whose IsRoom property is true becomes a room and is never read as tiles. The layer
	/// named "Tiles" fills the collision grid, and a second such layer replaces the first. Every
	/// other layer is stored as a cosmetic grid.
	/// </summary>
	protected void ProcessLayers(TmxList<TmxLayer> layers)
	{
		if (layers == null)
		{
			return;
		}

		foreach (TmxLayer layer in layers)
		{
			if (layer.Properties.Get("IsRoom", false))
			{
				ProcessRoomLayer(layer);
				continue;
			}

			var layerName = layer.Name;
			if (layerName == "Tiles")
			{
				LoadTileLayer(layer.Tiles, out mTileMap);
			}
			else
			{
				int[][] cosmeticLayerRef = null;
				LoadTileLayer(layer.Tiles, out cosmeticLayerRef);

				CosmeticTileLayers.Add(cosmeticLayerRef);

				if (layer.Properties.ContainsKey("SortLayer"))
				{
					// Count - 1 is the index of the layer just added, e.g. the third cosmetic
					// layer maps to key 2.
					CosmeticTileLayerSortingMap[CosmeticTileLayers.Count - 1] = layer.Properties.Get<string, string>("SortLayer", null);
				}
			}
		}
	}

	protected void ProcessRoomLayer(TmxLayer layer)
	{
		FProtoRoom pr = new FProtoRoom(this, layer);
		mProtoRooms.Add(pr);
	}

	protected void ProcessObjectGroups(TmxList<TmxObjectGroup> objectGroups)
	{
		if (objectGroups == null)
		{
			return;
		}

		foreach (TmxObjectGroup objectGroup in objectGroups)
		{
			LoadObjects(objectGroup);
		}
	}

	protected void ProcessGroups(TmxList<TmxGroup> groups)
	{
		if (groups == null)
		{
			return;
		}

		foreach (TmxGroup group in groups)
		{
			ProcessGroup(group);
		}
	}

	/// <summary>
	/// Recurses through nested groups, so layers and objects at any depth are read the same way as
	/// top-level ones.
	/// </summary>
	protected void ProcessGroup(TmxGroup group)
	{
		if (group == null)
		{
			return;
		}

		ProcessLayers(group.Layers);
		ProcessObjectGroups(group.ObjectGroups);
		ProcessGroups(group.Groups);
	}
	
	/// <summary>
	/// Returns false only for a missing group or object list; objects with an unrecognised type are
	/// ignored.
	/// </summary>
	protected bool LoadObjects(TmxObjectGroup group)
	{
		if (group == null || group.Objects == null)
		{
			return false;
		}
		
		foreach (TmxObject obj in group.Objects)
		{
			var type = obj.Type;

			if (FCoreUtil.Valid(type))
			{
				// Converts Tiled pixel coordinates to tiles and flips the vertical axis: with
				// Height 20, an object at X 64, Y 96 lands at x 2, z 20 - 1 - 3 = 16. Math.Round
				// rounds halves to even, so X 80 (2.5 tiles) gives 2 and X 112 (3.5) gives 4.
				var posX = (int)Math.Round(obj.X / cTileWidth);
				var posZ = Height - 1 - (int)Math.Round((obj.Y / cTileHeight));
				
				if (type == "Start")
				{
					// A later Start object replaces an earlier one.
					Start = new FPoint2(posX, posZ);
				}
				else if (type == "Entry")
				{
					var name = obj.Name;

					if (FCoreUtil.Valid(name))
					{
						var width = (float)obj.Width;
						var height = (float)obj.Height;
						var leadsTo = obj.Properties.Get<string>("LeadsTo", null);

						mEntryDatas.Add(new FEntryData { Name = obj.Name, Position = new FPoint2(posX, posZ), Width = width, Height = height, LeadsTo = leadsTo });
					}
				}
				else if (type == "Point")
				{
					var pointName = obj.Name;

					if (FCoreUtil.Valid(pointName))
					{
						mPointDatas.Add(new FPointData { Name = pointName, Position = new FPoint2(posX, posZ) });
					}
				}
                else if (type == "Unit")
                {
					var unitData = GetUnitStartData(obj);
					
					if (unitData == null) 
					{
						continue;
					}
					
					unitData.FromMap = true;
					
					if (string.IsNullOrEmpty(unitData.Name)) 
					{
						// Unnamed units get the proto name plus the count of units loaded so far,
						// e.g. proto Guard with three units already loaded becomes Guard3.
						unitData.Name = unitData.GetProtoUnit.Name + mProtoUnitStartDatas.Count;
					}
					
					mProtoUnitStartDatas.Add(unitData);
                }
                else if (type == "Door")
                {
					// Doors are parsed with the unit reader, so a door object also needs a Proto
					// property naming a known proto unit or it is skipped.
					var doorData = GetUnitStartData(obj);
					
					if (doorData == null) 
					{
						continue;
					}
					
					var facing = FAnim2DEntry.AnimFacing.None;
					var facingStr = doorData.GetObjectProperty<string>("Facing", null);
					if(FCoreUtil.Valid(facingStr))
					{
						// Facing must spell an AnimFacing member exactly, since this Enum.Parse
						// call is case-sensitive and throws on unknown names.
						facing = (FAnim2DEntry.AnimFacing)(Enum.Parse(typeof(FAnim2DEntry.AnimFacing), facingStr));
					}

					mProtoDoorStartDatas.Add(
						new FProtoDoorStartData
						{
							Name = doorData.Name,
							Position = doorData.Position,
							ProtoUnit = doorData.ProtoUnit,
							Locked = doorData.GetObjectProperty<bool>("Locked", false),
							UnlockPersists = doorData.GetObjectProperty<bool>("UnlockPersists", false),
							Facing = facing,
							PropertyKeys = doorData.PropertyKeys,
							PropertyValues = doorData.PropertyValues,
							Toggleable = doorData.GetObjectProperty<bool>("Toggleable", false),
							ItemToUnlock = doorData.GetObjectProperty<string>("ItemToUnlock", null),
							NumPlatesNeeded = doorData.GetObjectProperty<int>("NumPlatesNeeded", 0),
							PressurePlate01 = doorData.GetObjectProperty<string>("PressurePlate01", null),
							PressurePlate02 = doorData.GetObjectProperty<string>("PressurePlate02", null),
							PressurePlate03 = doorData.GetObjectProperty<string>("PressurePlate03", null),
							PressurePlate04 = doorData.GetObjectProperty<string>("PressurePlate04", null),
							RevealsRoom = doorData.GetObjectProperty<string>("RevealsRoom", null),
							AISignals = doorData.AISignals
						}
					);
                }
				else if (type == "AdditiveWorld")
				{
					var mapData = new FAdditiveWorldStartData();
					
					mapData.WorldName = obj.Properties.Get<string, string>("WorldName", null);
					mapData.SpawnRequire = obj.Properties.Get<string, string>("SpawnRequire", null);

					if(FCoreUtil.Valid(mapData.WorldName))
					{
						// Same pixel-to-tile conversion as posX and posZ above; an object without
						// a valid WorldName is dropped.
						mapData.Position = new FPoint2((int)Math.Round(obj.X / cTileWidth), Height - 1 - (int)Math.Round((obj.Y / cTileHeight)));  
						mAdditiveWorldMapStartDatas.Add(mapData);
					}
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Returns null when the object has no properties, no Proto property, or a Proto that
	/// FProtoUnitManager does not return; every other property is optional.
	/// </summary>
	protected FProtoUnitStartData GetUnitStartData(TmxObject unitInfo)
	{
		var properties = unitInfo.Properties;

		if (properties == null)
		{
			return null;
		}

		FProtoUnitStartData unitData = new FProtoUnitStartData();

		// Keys and Values of one Dictionary enumerate in matching order, so PropertyKeys[i] pairs
		// with PropertyValues[i].
		unitData.PropertyKeys = properties.Keys.ToArray();
		unitData.PropertyValues = properties.Values.ToArray();

		string protoName = unitData.GetObjectProperty<string>("Proto", null);

		if (string.IsNullOrEmpty(protoName))
		{
			return null;
		}

		FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(protoName);

		if (protoUnit == null)
		{
			return null;
		}

		int posX = (int)Math.Round(unitInfo.X / cTileWidth);
		int posZ = Height - 1 - (int)Math.Round((unitInfo.Y / cTileHeight));

		unitData.ProtoUnit = protoUnit.Name;
		unitData.Position = new FPoint2(posX, posZ);
		unitData.Name = unitInfo.Name;
		unitData.LootTableOverride = unitData.GetObjectProperty<string>("LootTableOverride", null);
		unitData.OverrideDialogID = unitData.GetObjectProperty<string>("OverrideDialogID", null);
		unitData.Width = (float)unitInfo.Width;
		unitData.Height = (float)unitInfo.Height;

		var facing = unitData.GetObjectProperty<string>("Facing", null);
		if (FCoreUtil.Valid(facing))
		{
			unitData.Facing = (FAnim2DEntry.AnimFacing)(Enum.Parse(typeof(FAnim2DEntry.AnimFacing), facing));
		}

		// Patrol
		const int cMaxPoints = 10;
		// Reads PatrolPoint0 to PatrolPoint9 and stops at the first gap: with PatrolPoint0,
		// PatrolPoint1 and PatrolPoint3 set, only the first two are kept.
		for (int i = 0; i < cMaxPoints; ++i)
		{
			string patrolPoint = unitData.GetObjectProperty<string>("PatrolPoint" + i, null);

			if (string.IsNullOrEmpty(patrolPoint))
			{
				break;
			}

			unitData.PatrolPoints.Add(patrolPoint);
		}

		// Fallback to the single patrol point property
		if (unitData.PatrolPoints.Count <= 0)
		{
			string patrolPoint = unitData.GetObjectProperty<string>("PatrolPoint", null);

			if (!string.IsNullOrEmpty(patrolPoint))
			{
				unitData.PatrolPoints.Add(patrolPoint);
			}
		}

		// AISignals
		for (int i = 0; i < 10; ++i)
		{
			string signalFromName = unitData.GetObjectProperty<string>(string.Format("Signal{0}.From", i), null);
			string signalToName = unitData.GetObjectProperty<string>(string.Format("Signal{0}.To", i), null);

			if (string.IsNullOrEmpty(signalFromName) || string.IsNullOrEmpty(signalToName))
			{
				continue;
			}

			var protoSignalAddress = FProtoSignalAddress.Create(signalFromName, signalToName);

			if (protoSignalAddress == null)
			{
				continue;
			}

			if (unitData.AISignals == null)
			{
				unitData.AISignals = new List<FProtoSignalAddress>();
			}

			unitData.AISignals.Add(protoSignalAddress);
		}

		unitData.ProtoCollectible = unitData.GetObjectProperty<string>("Collectible", null);

		var purchasePriceStr = unitData.GetObjectProperty<string>("PurchasePrice", null);
		if (!string.IsNullOrEmpty(purchasePriceStr))
		{
			// Convert.ToInt32 throws FormatException on non-numeric text; zero or negative prices
			// leave PurchasePrice unchanged.
			var purchasePrice = Convert.ToInt32(purchasePriceStr);
			if (purchasePrice > 0)
			{
				unitData.PurchasePrice = purchasePrice;
			}
		}

		return unitData;
	}

	/// <summary>
	/// Returns the first point with that exact name, or null.
	/// </summary>
	public FPointData GetPointData(string name)
	{
		for (int i = 0; i < PointDatas.Count; ++i)
		{
			if (mPointDatas[i].Name == name)
			{
				return PointDatas[i];
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns the smallest distance among all points with that name, or 20000 when none match.
	/// </summary>
	public float GetDistanceToPoint(string name, FPoint2 testPos)
	{
		float ret = 20000;

		foreach(FPointData pd in PointDatas)
		{
			if(pd.Name == name)
			{
				float currPdDist = pd.Position.DistanceTo(testPos);
				if(currPdDist < ret)
				{
					ret = currPdDist;
				}
			}
		}

		return ret;
	}
	
	/// <summary>
	/// Cells not covered by a tile stay 0. Rows are flipped like object positions: with Height 20,
	/// tile Y 0 is stored in row 19. Tiles outside the map bounds are ignored, and the method
	/// always returns true.
	/// </summary>
	protected bool LoadTileLayer(System.Collections.ObjectModel.Collection<TmxLayerTile> tiles, out int[][] layer)
	{
		layer = new int[Height][];
		
		for (int i = 0; i < Height; ++i)
		{
			layer[i] = new int[Width];
		}

		foreach (var tile in tiles)
		{
			if (tile.Y < 0 || tile.X < 0)
			{
				continue;
			}
			else if (tile.Y >= Height || tile.X >= Width)
			{
				continue;
			}

			layer[Height - 1 - tile.Y][tile.X] = tile.Gid;
		}
		
		return true;
	}
	
	// The first entry is always the overall fallback, so we want to start off checking the second entry in the list rather than the first
	public FProtoRoom GetRoomForTile(int x, int y)
	{
		for (int i = 1; i < mProtoRooms.Count; ++i)
		{
			var room = mProtoRooms[i];
			if (room.Contains(x, y))
			{
				return room;
			}
		}
		
		// Needs at least one room; mProtoRooms is empty until Init or PostSceneLoad adds one.
		return mProtoRooms[0];
	}

	/// <summary>
	/// Only scene worlds use this. Size and Start come from the scene's FIsoHolderObject, and the
	/// room list is rebuilt from its room infos. The first scene room becomes OverallRoom, and a
	/// synthetic overall room is made only when the scene has none.
	/// </summary>
	public void PostSceneLoad()
	{
		if (!IsFromScene)
		{
			return;
		}

		// Returns without changes when the scene has no FIsoHolderObject, leaving the earlier
		// size, start and rooms in place.
		var sceneHolderObject = UnityEngine.Object.FindObjectOfType<FIsoHolderObject>();

		if (sceneHolderObject == null)
		{
			return;
		}

		Width = sceneHolderObject.GetZeroBasedWidth();
		Height = sceneHolderObject.GetZeroBasedHeight();

		Start = new FPoint2(sceneHolderObject.StartX, sceneHolderObject.StartZ);
		
		mProtoRooms.Clear();

		FProtoRoom firstProtoRoom  = null;

		for (int i = 0; i < sceneHolderObject.Rooms.Count; ++i)
		{
			FProtoRoomInfo protoRoomInfo = sceneHolderObject.Rooms[i];

			FProtoRoom protoRoom = new FProtoRoom(this, protoRoomInfo);

			if (i == 0)
			{
				firstProtoRoom = protoRoom;
			}

			mProtoRooms.Add(protoRoom);
		}
		
		// If we didn't load any Rooms, add in a overall room
		if (firstProtoRoom == null)
		{
			firstProtoRoom = new FProtoRoom(this, "Overall", new UnityEngine.Rect(0, 0, Width, Height));
			firstProtoRoom.OverallRoom = true;
			mProtoRooms.Add(firstProtoRoom);
		}

		OverallRoom = firstProtoRoom;
	}

	public void OnWorldDestroy()
	{
		// Map file rooms are read once in Init; only scene rooms are rebuilt, by PostSceneLoad.
		if (!IsFromScene)
		{
			return;
		}
		mProtoRooms.Clear();
		OverallRoom = null;
	}
}
