/*
 * Describes one room of a proto world: its name, its bounds, the set of tiles it covers, power,
 * flicker and alarm settings, and lists of unit, door, entry and additive start data. A room is
 * built either from a Tiled layer, from an FProtoRoomInfo zone, or from a name and bounds. Add*
 * methods and the additive lists fill the protected raw lists. SyncPublicResources then builds the
 * public lists from them, expanding additive worlds into offset copies of their contents.
 * SaveInternal and LoadInternal write and read the same fields in the same order, gated by the
 * SaveVersion.
 */
using System.Collections.Generic;
using TiledSharp;
using UnityEngine;

[SaveVersion(4)]
public class FProtoRoom : ISaveRef
{
	public string Name { get; protected set; }

	public Rect Bounds { get; protected set; }

	public string AreaName { get; set; }

	public bool HiddenUntilVisited { get; set; } = true;

	public bool InitPoweredOn { get; protected set; }

	public string PowerOffLootTable { get; protected set; } = string.Empty;

	public bool FlickerLightsOn { get; protected set; } = true;

	public bool InitFlickering { get; protected set; }

	public float AlarmDuration { get; protected set; }

	public string RoomFlickerInfo { get; protected set; } = string.Empty;

	public List<FPoint2> TileCoords { get; protected set; } = new List<FPoint2>();

	public List<FProtoUnitStartData> ProtoUnitStartDatas { get; protected set; }

	public List<FProtoDoorStartData> ProtoDoorStartDatas { get; protected set; }

	public List<FEntryData> EntryDatas { get; protected set; }

	/// <summary>
	/// Returns the synced list once SyncPublicResources has run, and the raw list otherwise.
	/// Assigning a value replaces the raw list and discards the synced one, so a new sync is needed
	/// to see the change expanded.
	/// </summary>
	public List<FAdditiveWorldStartData> AdditiveWorldStartDatas
	{
		get
		{
			return mSyncedAdditiveWorldStartDatas ?? mAdditiveWorldStartDatas;
		}
		set
		{
			mAdditiveWorldStartDatas = value;
			mSyncedAdditiveWorldStartDatas = null;
		}
	}

	public List<FAdditiveUnitStartData> AdditiveUnitStartDatas
	{
		get
		{
			return mAdditiveUnitStartDatas;
		}
		set
		{
			mAdditiveUnitStartDatas = value;
		}
	}

	public FProtoRoomInfo RoomInfo { get; protected set; }

	public bool OverallRoom;

	public FProtoWorld ProtoWorld;

	/// <summary>
	/// Raw per-room data. The public lists built from these stay null until SyncPublicResources or
	/// LoadInternal sets them.
	/// </summary>
	protected List<FProtoUnitStartData> mProtoUnitStartDatas = new List<FProtoUnitStartData>();

	protected List<FProtoDoorStartData> mProtoDoorStartDatas = new List<FProtoDoorStartData>();

	protected List<FEntryData> mEntryDatas = new List<FEntryData>();

	protected List<FAdditiveWorldStartData> mAdditiveWorldStartDatas = new List<FAdditiveWorldStartData>();

	private List<FAdditiveWorldStartData> mSyncedAdditiveWorldStartDatas;

	protected List<FAdditiveUnitStartData> mAdditiveUnitStartDatas = new List<FAdditiveUnitStartData>();

	protected FBitGrid mTiles = new FBitGrid();

	public FProtoRoom()
	{
	}

	public FProtoRoom(FProtoWorld protoWorld, string name, Rect bounds)
	{
		ProtoWorld = protoWorld;
		Name = name;
		Bounds = bounds;
	}

	public FProtoRoom(FProtoWorld protoWorld, TmxLayer layer)
	{
		ProtoWorld = protoWorld;
		Name = layer.Name;
		// A layer-based room spans the whole world. Which cells it covers is decided by the tiles
		// added below.
		Bounds = new Rect(0f, 0f, ProtoWorld.Width, ProtoWorld.Height);
		HiddenUntilVisited = FUtil.Get(layer.Properties, "HiddenUntilVisited", val: true);
		FlickerLightsOn = FUtil.Get(layer.Properties, "FlickerLightsOn", FlickerLightsOn);
		AlarmDuration = layer.Properties.Get<string, string>("AlarmDuration", null).ParseFloat(AlarmDuration);
		foreach (TmxLayerTile tile in layer.Tiles)
		{
			if (tile.Gid > 0)
			{
				// Only tiles with a Gid above zero are added, and the row is flipped. With Height
				// 10, Tiled row 0 becomes y 9 and row 9 becomes y 0.
				AddTile(tile.X, ProtoWorld.Height - 1 - tile.Y);
			}
		}
	}

	public FProtoRoom(FProtoWorld protoWorld, FProtoRoomInfo roomInfo)
	{
		RoomInfo = roomInfo;
		ProtoWorld = protoWorld;
		Name = roomInfo.RoomName;
		OverallRoom = roomInfo.OverallRoom;
		HiddenUntilVisited = roomInfo.HiddenUntilVisited;
		InitPoweredOn = RoomInfo.InitPoweredOn;
		PowerOffLootTable = RoomInfo.PowerOffLootTable;
		FlickerLightsOn = roomInfo.FlickerLightsOn;
		InitFlickering = roomInfo.InitFlickering;
		AlarmDuration = roomInfo.AlarmDuration;
		RoomFlickerInfo = roomInfo.RoomFlickerInfo;
		// A minx of int.MaxValue is taken to mean the zone has no set bits, which gives an empty
		// rect.
		roomInfo.Zone.Tiles.GetMinMaxSetBits(out var minx, out var miny, out var maxx, out var maxy);
		if (minx == int.MaxValue)
		{
			Bounds = new Rect(0f, 0f, 0f, 0f);
		}
		else
		{
			// Bounds are inclusive extents. For example, bits set at x 3..5 and y 2..2 give
			// Rect(3, 2, 3, 1).
			int width = maxx - minx + 1;
			int height = maxy - miny + 1;
			Bounds = new Rect(minx, miny, width, height);
		}
		mTiles = roomInfo.Zone.Tiles;
		// OverallRoom is assigned before this loop, so for an overall room Contains checks Bounds
		// rather than the tiles. Coordinates are collected with x as the outer loop and y as the
		// inner loop.
		for (int i = minx; i <= maxx; i++)
		{
			for (int j = miny; j <= maxy; j++)
			{
				if (Contains(i, j))
				{
					TileCoords.Add(new FPoint2(i, j));
				}
			}
		}
	}

	public FProtoUnitStartData GetUnitStartData(string name)
	{
		// Reads the synced public list, so SyncPublicResources or LoadInternal must have run
		// first.
		for (int i = 0; i < ProtoUnitStartDatas.Count; i++)
		{
			if (ProtoUnitStartDatas[i].Name == name)
			{
				return ProtoUnitStartDatas[i];
			}
		}
		return null;
	}

	/// <summary>
	/// These add only to the raw lists. The public lists show the new entry after the next
	/// SyncPublicResources call.
	/// </summary>
	public void AddProtoUnitStartData(FProtoUnitStartData data)
	{
		mProtoUnitStartDatas.Add(data);
	}

	public void AddProtoDoorStartData(FProtoDoorStartData data)
	{
		mProtoDoorStartDatas.Add(data);
	}

	public void AddEntryData(FEntryData data)
	{
		mEntryDatas.Add(data);
	}

	public void SyncPublicResources()
	{
		// Each public list begins as a copy of its raw list, so the expansion below never grows
		// the raw data.
		List<FProtoUnitStartData> list = new List<FProtoUnitStartData>(mProtoUnitStartDatas);
		List<FProtoDoorStartData> list2 = new List<FProtoDoorStartData>(mProtoDoorStartDatas);
		List<FEntryData> list3 = new List<FEntryData>(mEntryDatas);
		List<FAdditiveWorldStartData> list4 = new List<FAdditiveWorldStartData>(mAdditiveWorldStartDatas);
		List<FAdditiveUnitStartData> list5 = new List<FAdditiveUnitStartData>(mAdditiveUnitStartDatas);
		// Each additive unit becomes a unit start entry with only its unit name and position set.
		for (int i = 0; i < mAdditiveUnitStartDatas.Count; i++)
		{
			FProtoUnitStartData fProtoUnitStartData = new FProtoUnitStartData();
			fProtoUnitStartData.ProtoUnit = mAdditiveUnitStartDatas[i].UnitName;
			fProtoUnitStartData.Position = mAdditiveUnitStartDatas[i].Position;
			list.Add(fProtoUnitStartData);
		}
		// Additive worlds whose spawn requirements fail, or whose world name FApp.WorldManager
		// cannot resolve, are skipped.
		foreach (FAdditiveWorldStartData mAdditiveWorldStartData in mAdditiveWorldStartDatas)
		{
			if (!mAdditiveWorldStartData.CheckSpawnRequirements())
			{
				continue;
			}
			FProtoWorld protoWorld = FApp.WorldManager.GetProtoWorld(mAdditiveWorldStartData.WorldName);
			if (protoWorld == null)
			{
				continue;
			}
			FPoint2 position = mAdditiveWorldStartData.Position;
			FPointData pointData = protoWorld.GetPointData("Origin");
			FPoint2 position2 = ((pointData == null) ? FPoint2.zero : pointData.Position);
			// The offset is the placement position minus the other world's "Origin" point, or zero
			// if that point is missing. For example, placed at (10,5) with origin (2,1), the
			// offset is (8,4), so a unit at (3,3) in that world lands at (11,7).
			position -= position2;
			// The offset is applied to new objects built from each entry, leaving the other
			// world's own lists untouched.
			List<FProtoUnitStartData> list6 = protoWorld.ProtoUnitStartDatas.ConvertAll((FProtoUnitStartData d) => new FProtoUnitStartData(d));
			foreach (FProtoUnitStartData item in list6)
			{
				item.Position += position;
			}
			list.AddRange(list6);
			List<FProtoDoorStartData> list7 = protoWorld.ProtoDoorStartDatas.ConvertAll((FProtoDoorStartData d) => new FProtoDoorStartData(d));
			foreach (FProtoDoorStartData item2 in list7)
			{
				item2.Position += position;
			}
			list2.AddRange(list7);
			List<FEntryData> list8 = protoWorld.EntryDatas.ConvertAll((FEntryData d) => new FEntryData(d));
			foreach (FEntryData item3 in list8)
			{
				item3.Position += position;
			}
			list3.AddRange(list8);
			// The nested world's additive entries are appended to the synced list, but they are
			// not expanded in this pass.
			List<FAdditiveWorldStartData> list9 = protoWorld.AdditiveWorldMapStartDatas.ConvertAll((FAdditiveWorldStartData d) => new FAdditiveWorldStartData(d));
			foreach (FAdditiveWorldStartData item4 in list9)
			{
				item4.Position += position;
			}
			list4.AddRange(list9);
		}
		ProtoUnitStartDatas = list;
		ProtoDoorStartDatas = list2;
		EntryDatas = list3;
		// This is written straight to the field rather than through the setter, so the raw
		// additive world list is kept. The additive unit setter only swaps in a copy of the raw
		// unit list.
		mSyncedAdditiveWorldStartDatas = list4;
		AdditiveUnitStartDatas = list5;
	}

	public bool Contains(int x, int y)
	{
		// For an overall room this uses Unity's Rect.Contains, which includes the min edge and
		// excludes the max edge. For example, Rect(2,3,3,2) covers x 2..4 and y 3..4.
		if (OverallRoom)
		{
			return Bounds.Contains(new Vector2(x, y));
		}
		return mTiles.IsBitSet(x, y);
	}

	/// <summary>
	/// Keeps the bit grid and TileCoords in step for tiles added one at a time.
	/// </summary>
	public void AddTile(int x, int y)
	{
		mTiles.SetBit(x, y, val: true);
		TileCoords.UniqueAdd(new FPoint2(x, y));
	}

	public void SaveInternal(FSavegameWriter writer)
	{
		// The world is stored by name and resolved through FApp.WorldManager when loading, so that
		// world must already be registered when a save is read.
		string value = ProtoWorld.Name;
		writer.WriteNullableString(value);
		writer.WriteNullableString(Name);
		writer.Write(Bounds);
		writer.WriteNullableString(AreaName);
		writer.Write(HiddenUntilVisited);
		writer.Write(InitPoweredOn);
		writer.Write(InitFlickering);
		writer.WriteNullableString(PowerOffLootTable);
		writer.Write(AlarmDuration);
		writer.WriteNullableString(RoomFlickerInfo);
		FSaveRef.WriteRef(writer, mTiles);
		writer.WriteNonRefList(TileCoords, delegate(FSavegameWriter w, FPoint2 tc)
		{
			writer.Write(tc);
		});
		writer.Write(OverallRoom);
		// Both the raw and the synced lists are written, except the synced additive world list,
		// which a later sync rebuilds.
		FSaveRef.WriteRefList(writer, mProtoUnitStartDatas);
		FSaveRef.WriteRefList(writer, ProtoUnitStartDatas);
		FSaveRef.WriteRefList(writer, mProtoDoorStartDatas);
		FSaveRef.WriteRefList(writer, ProtoDoorStartDatas);
		FSaveRef.WriteRefList(writer, mEntryDatas);
		FSaveRef.WriteRefList(writer, EntryDatas);
		FSaveRef.WriteRefList(writer, mAdditiveWorldStartDatas);
		FSaveRef.WriteRefList(writer, mAdditiveUnitStartDatas);
	}

	public void LoadInternal(FSavegameReader reader)
	{
		// Fields introduced in later versions are read only when the save's version is high
		// enough. Older saves keep the constructor defaults, for example PowerOffLootTable stays
		// empty below version 2. The read order must match SaveInternal exactly.
		int version = reader.GetVersion(typeof(FProtoRoom));
		string name = reader.ReadNullableString();
		ProtoWorld = FApp.WorldManager.GetProtoWorld(name);
		Name = reader.ReadNullableString();
		Bounds = reader.ReadRect();
		AreaName = reader.ReadNullableString();
		HiddenUntilVisited = reader.ReadBool();
		if (version >= 1)
		{
			InitPoweredOn = reader.ReadBool();
		}
		if (version >= 4)
		{
			InitFlickering = reader.ReadBool();
		}
		if (version >= 2)
		{
			PowerOffLootTable = reader.ReadNullableString();
		}
		AlarmDuration = reader.ReadFloat();
		if (version >= 4)
		{
			RoomFlickerInfo = reader.ReadNullableString();
		}
		mTiles = FSaveRef.ReadRef<FBitGrid>(reader, null);
		if (version >= 3)
		{
			TileCoords = reader.ReadNonRefList((FSavegameReader r) => r.ReadFPoint2());
		}
		OverallRoom = reader.ReadBool();
		mProtoUnitStartDatas = FSaveRef.ReadRefList<FProtoUnitStartData>(reader, null);
		ProtoUnitStartDatas = FSaveRef.ReadRefList<FProtoUnitStartData>(reader, null);
		mProtoDoorStartDatas = FSaveRef.ReadRefList<FProtoDoorStartData>(reader, null);
		ProtoDoorStartDatas = FSaveRef.ReadRefList<FProtoDoorStartData>(reader, null);
		mEntryDatas = FSaveRef.ReadRefList<FEntryData>(reader, null);
		EntryDatas = FSaveRef.ReadRefList<FEntryData>(reader, null);
		mAdditiveWorldStartDatas = FSaveRef.ReadRefList<FAdditiveWorldStartData>(reader, null);
		// Clears any previous synced additive world list, so AdditiveWorldStartDatas returns the
		// loaded raw list until the next sync.
		mSyncedAdditiveWorldStartDatas = null;
		mAdditiveUnitStartDatas = FSaveRef.ReadRefList<FAdditiveUnitStartData>(reader, null);
	}
}
