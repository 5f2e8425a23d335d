using UnityEngine;
using System;
using System.Collections.Generic;


public class FTile {
	public const int cSoftImpassableThreshold = 100;
	public const int cFXSortOrder = 200;
	public const int cPlayerSortOrder = 0;
	public const int cFriendlyUnitSortOrder = 0;
	public const int cEnemyUnitSortOrder = 0;
	public const int cEmittedUnitSortOrder = -50;


	public FPoint2 Position { get; protected set; }
	public FProtoTile ProtoTile { get; protected set; }
	public bool TerrainPassable { get; set; }
    public bool PassableToProjectiles { get; set; }
    public bool Wall { get; set; }
    public bool BlockedByWall { get; protected set; }
    public bool ActiveSecurityCamera { get; set; }
    public bool InactiveSecurityCamera { get; set; }
	public List<FUnit> Units { get { return mUnits; } }
	public GameObject GO { get { return mGO; } }
	public int AdditionalPathingCost { get { return mAdditionalPathingCost; } }
	public FRoom Room { get; protected set; }
	public List<FRoom> IntermediateTileRooms { get { return mIntermediateTileRooms; } }
	public bool IsIntermediateTile { get { return mIntermediateTileRooms.Count == 2; } }


	protected List<FUnit> mUnits = new List<FUnit>();
	protected List<int> mUnitsNotAffectingPathingCost = new List<int>();
    protected int mSortingOrder = -1;
	protected GameObject mWorldGO;
	protected GameObject mGO;
	protected int mAdditionalPathingCost;
	protected List<FTileVisual> mTileVisuals = new List<FTileVisual>();
    protected List<FQueuedCosmeticTileData> mQueuedCosmeticTiles;
    protected Rect mRoomBounds = Rect.zero;
    protected FWallTop mWallTop;
	protected List<FRoom> mIntermediateTileRooms = new List<FRoom>();
	protected bool mVisualInitialized;


	public FTile() {
		Position = FPoint2.invalid;
		TerrainPassable = false;
		mGO = null;
		mUnits.Clear();
	}


	public FTile( FProtoTile proto, int x, int y ) {
		ProtoTile = proto;

		if ( ProtoTile != null ) {
			TerrainPassable = ProtoTile.Passable;
            PassableToProjectiles = ProtoTile.PassableToProjectiles;
		} else {
			TerrainPassable = false;
		}

		Position = new FPoint2( x, y );
		mUnits.Clear();
	}

	public void SetGO(GameObject go) {
		mGO = go;
	}

	public void Create(GameObject worldGO) {
		// Tiles without a proto get no GameObject or collider.
		if ( ProtoTile == null ) {
			return;
		}

		mWorldGO = worldGO;

		if ( mGO == null ) {
			mGO = FUtil.ClonePrefab("Prefabs/World/TilePrefab", default(Vector3) );
			mGO.name = string.Format("{0}, {1}", Position.x, Position.z );
			mGO.transform.parent = mWorldGO.transform;
			Vector3 pos = FWorld.TileCenterToVis( Position.x, Position.z );
			// Unless tile-sort testing is on, tiles sit at z = 1.
			if ( !FConfig.TestTileSort ) {
				pos.z = 1;
			}
			mGO.transform.position = pos;

			FVisibilityWatcher watcher = FUtil.GetOrCreateComponent<FVisibilityWatcher>( mGO );
			watcher.VisibilityChangedAction += VisibilityChanged;
		}
		// The collider is synced even when the GameObject was supplied through SetGO.
		SyncCollider( ProtoTile );
	}

	public void SetRoom(FRoom room) {
		Room = room;
	}

	public FRoom.LightingState LightingState(out Color c) {
		// Return the room info for the tile with the highest lighting state
		if ( IsIntermediateTile ) {
			Color r1Color = mIntermediateTileRooms[0].CurrentLightingColor;
			Color r2Color = mIntermediateTileRooms[1].CurrentLightingColor;

			FRoom.LightingState r1State = mIntermediateTileRooms[0].CurrentLightingState;
			FRoom.LightingState r2State = mIntermediateTileRooms[1].CurrentLightingState;

			// If one of the rooms is lit, just use it
			if ( r1State == FRoom.LightingState.None ) {
				c = r2Color;
				return r2State;
			} else if ( r2State == FRoom.LightingState.None ) {
				c = r1Color;
				return r1State;
			}

			// When both rooms are lit, the higher enum value wins, and a tie goes to the first
			// room.
			if ( r1State < r2State ) {
				c = r2Color;
				return r2State;
			} else {
				c = r1Color;
				return r1State;
			}
		} else if ( Room != null ) {
			c = Room.CurrentLightingColor;
			return Room.CurrentLightingState;
		}
		// A tile with no room falls back to white with no lighting state.
		c = Color.white;
		return FRoom.LightingState.None;
	}

	public void CheckRoomAdjacency() {
		if ( ProtoTile == null || ProtoTile.Sprite == null ) {
			return;
		}

		if ( Room == null || Room.ProtoRoom == null ) {
			return;
		}

		if ( !Room.ProtoRoom.OverallRoom ) {
			return;
		}

		// Check to see if we're an intermediate tile
		// General strategy for this:
		// 1. Search left and right for rooms, if we find one room on the largest axis, search the opposite direction
		// 2. Do the same on the vertical axis
		// 3. Save off the two rooms we found.  Generally the closest one will be first in the list
		// 4. More complex rooms like desks might not add properly, so might need more iterations on this behavior

		FRoom left = Room.World.GetRoomForTile( Position.x - 1, Position.z );
		// The horizontal pair is tried first, and only when it fails is the vertical pair checked.
		// Both neighbours must be distinct rooms, and both must differ from this tile's room.
		if ( left != null && left != Room ) {
			FRoom right = Room.World.GetRoomForTile( Position.x + 1, Position.z );
			if ( right != null && right != Room && right != left ) {
				// Exactly two rooms are added, which is what IsIntermediateTile tests. A second
				// call on the same tile would push the count past two.
				mIntermediateTileRooms.Add( left );
				mIntermediateTileRooms.Add( right );
				return;
			}
		}

		FRoom up = Room.World.GetRoomForTile( Position.x, Position.z - 1 );
		if ( up != null && up != Room ) {
			FRoom down = Room.World.GetRoomForTile( Position.x, Position.z + 1 );
			if ( down != null && down != Room && down != up ) {
				mIntermediateTileRooms.Add( up );
				mIntermediateTileRooms.Add( down );
				return;
			}
		}
	}
	
	// All the visuals can be optimized by only being inited once visible
	// Call this to skip that lazy visual init
	public void ForceSetupVisual() {	
		VisibilityChanged( true );
	}

	protected void VisibilityChanged( bool visible ) {
		// Visuals are initialized at most once, whether triggered by the watcher or by
		// ForceSetupVisual.
		if ( mVisualInitialized ) {
			return;
		}

		// The flag is set before the early returns, so scene-authored tiles and tiles without a
		// GameObject never retry.
		mVisualInitialized = true;

		// Collider and sprite are in the scene
		if ( FApp.World.ProtoWorld.IsFromScene || mGO == null ) {
			return;
		}

		SpriteRenderer spr = FUtil.GetOrCreateComponent<SpriteRenderer>( mGO );
		spr.sprite = ProtoTile != null ? ProtoTile.Sprite : null;
		spr.sortingLayerName = "Floor";
		if ( ProtoTile == null || !ProtoTile.Visible ) {
			spr.enabled = false;

			// Do not set the GameObject inactive; because that breaks lighting
			Collider2D col = mGO.GetComponent<Collider2D>();
			if ( col != null ) {
				col.enabled = false;
			}
		}

		// UVs may not be setup, disable rendering of this tile as there's no image on it anyway
		if ( spr.sprite == null ) {
			spr.enabled = false;
		}

		if ( spr.sortingLayerName == "Floor" && ProtoTile != null ) {
			spr.sortingOrder = ProtoTile.PaintingLayer.Order;
		} else {
			spr.sortingOrder = FWorld.SortingOrderForPos( spr.transform.position );
		}

		FTileVisual vis = new FTileVisual( this, ProtoTile, mGO );
		mTileVisuals.Add( vis );

		if ( mQueuedCosmeticTiles == null ) {
			return;
		}

		// Cosmetic tiles queued before initialization are replayed here. By now mVisualInitialized
		// is true, so AddCosmeticTile builds them instead of queueing again.
		foreach ( FQueuedCosmeticTileData data in mQueuedCosmeticTiles ) {
			AddCosmeticTile( data.mProtoTile, data.mLayer, data.mSortingLayer );
		}
	}

	public Vector3 GetGameObjectPosition() {
		if ( mGO == null ) {
			return Vector3.zero;
		}
		return mGO.transform.position;
	}

	protected void SyncCollider( FProtoTile protoTile ) {
		PolygonCollider2D col = mGO.GetComponent<PolygonCollider2D>();
		// A passable tile keeps no polygon collider at all; any collider already on it is
		// destroyed.
		if ( TerrainPassable ) {
			if ( col != null ) {
				UnityEngine.Object.Destroy( col );
			}
		} else {
			if ( col == null ) {
				// Grab the reference to the sprite (if it has one),
				// set it to null, and after adding a collider
				// restore the sprite if it existed.
				// This prevents it from generating a default (square) collider
				// that gets baked into a C# array
				SpriteRenderer spr = mGO.GetComponent<SpriteRenderer>();
				Sprite s = null;
				if ( spr != null ) {
					s = spr.sprite;
					spr.sprite = null;
				}

				// The sprite must be detached before this AddComponent call. If it isn't, the
				// collider is built from the sprite outline and those paths would survive next to
				// the ones set below.
				col = mGO.AddComponent<PolygonCollider2D>();

				// Setting sprite to null above will cause a generated default collider,
				// replace default collider that gets generated with our data instead
				col.pathCount = 0;

				// Restore sprite if we had one
				if ( spr != null ) {
					spr.sprite = s;
				}
			}

			Vector2[] points = null;

			if ( protoTile.ColliderPoints != null ) {
				// Conversion from the user made collider points (designed in photoshop)
				// Collider coordinates are in native Unity space (0, 0) in BL corner, going CCW
				// Also need to convert [0-32] pixel coordinates to [-0.5, 0.5] unit coordinates
				int i = 0;
				points = new Vector2[protoTile.ColliderPoints.Length];
				foreach ( Vector2 pt in protoTile.ColliderPoints ) {
					// Maps a 32-pixel-wide source point to tile units with y flipped: x' = x/32 -
					// 0.5 and y' = 0.5 - y/32. For example (0, 0) becomes (-0.5, 0.5) and (32, 32)
					// becomes (0.5, -0.5).
					points[i] = new Vector2( pt.x / 32f + 0.5f - 1, ( pt.y * -1 ) / 32f + 0.5f );
					i++;
				}
			} else {
				// Default collider goes CCW starting in the BL corner
				points = new Vector2[4];
				points[0] = new Vector2( -0.5f, -0.5f );
				points[1] = new Vector2( -0.5f, 0.5f );
				points[2] = new Vector2( 0.5f, 0.5f );
				points[3] = new Vector2( 0.5f, -0.5f );
			}

			// Step through all paths in collider, make sure the new
			// installed one is unique.
			bool found = false;
			for ( int p = 0; p < col.pathCount; p++ ) {
				Vector2[] colliderPoints = col.GetPath( p );
				if ( colliderPoints.Length == points.Length ) {
					bool hasDiff = false;
					for ( int i = 0; i < colliderPoints.Length; i++ ) {
						if ( colliderPoints[i] != points[i] ) {
							hasDiff = true;
							break;
						}
					}
					if ( !hasDiff ) {
						found = true;
						break;
					}
				}
			}

			if ( !found ) {
				// The paths already on the collider are kept, so each impassable cosmetic layer
				// adds its own shape beside the base tile's shape.
				col.pathCount++;
				col.SetPath( col.pathCount - 1, points );
			}
		}
	}

	// Used for adding props or tripwires or extra lines
	public void AddCosmeticTile( FProtoTile newProto, int layer, string sortingLayer = "" ) {
		if ( mGO == null ) {
			return;
		}
		// Passability only ever narrows: a cosmetic layer can make the tile impassable or
		// projectile-blocking, or mark it as a wall, but never the reverse.
		if ( TerrainPassable && !newProto.Passable ) {
			TerrainPassable = false;

			// Possibly property changed, recreate collider
			SyncCollider( newProto );
		}
		if ( !newProto.PassableToProjectiles ) {
			PassableToProjectiles = false;
		}
		if ( !Wall && newProto.Wall ) {
			Wall = true;
		}

		// Gameplay flags above are applied immediately, even when the visuals are deferred.
		if ( !mVisualInitialized ) {
			// Delay the addition, tiles can be added first then changed

			if ( mQueuedCosmeticTiles == null ) {
				mQueuedCosmeticTiles = new List<FQueuedCosmeticTileData>();
			}
			FQueuedCosmeticTileData queueTileData = new FQueuedCosmeticTileData();
			queueTileData.mProtoTile = newProto;
			queueTileData.mLayer = layer;
			queueTileData.mSortingLayer = sortingLayer;
			mQueuedCosmeticTiles.Add( queueTileData );
			return;
		}

		// Slices
		List<FProtoTile> slicePrototiles = new List<FProtoTile>();
		// A proto with no slices is drawn as itself. Slice ids that resolve to no proto are
		// dropped, and the layer offsets of the remaining slices close up.
		if ( newProto.Slices.Count == 0 ) {
			slicePrototiles.Add( newProto );
		} else {
			foreach ( FProtoTile.SliceData item in newProto.Slices ) {
				FProtoTile p = FProtoTileManager.GetProtoTile( item.Tile );
				if ( p != null ) {
					slicePrototiles.Add( p );
				}
			}
		}

		// Each slice gets the next layer offset, so the slices of one prop stack in list order.
		for ( int i = 0; i < slicePrototiles.Count; ++i ) {
			FProtoTile vis = slicePrototiles[i];
			GameObject childSprGO = CreateVisualGO( vis, layer + i, sortingLayer );
			FUtil.GetOrCreateComponent<SpriteRenderer>( childSprGO );
		}
	}

	public GameObject CreateVisualGO( FProtoTile vis, int layer, string sortingLayer ) {
		GameObject visGO = FUtil.ClonePrefab("Prefabs/World/TilePrefab", default(Vector3) );
		string spriteName = "invisible";
		if ( vis.Sprite != null ) {
			spriteName = vis.Sprite.name;
		}

		visGO.name = string.Format("{0} [{1}, {2}, {3}]", spriteName, Position.x, Position.z, mGO.transform.childCount );
		visGO.transform.parent = mGO.transform;
		visGO.transform.localPosition = Vector3.zero;

		SpriteRenderer childSprGO = FUtil.GetOrCreateComponent<SpriteRenderer>( visGO );
		FTileVisual tileVis = CreateVisual( vis, childSprGO, layer, sortingLayer );
		mTileVisuals.Add( tileVis );
		return visGO;
	}

	public FTileVisual CreateVisual( FProtoTile proto, SpriteRenderer spr, int layerOffset, string sortingLayer = "" ) {
		if ( proto == null || spr == null ) {
			return null;
		}

		spr.sprite = proto.Sprite;
		spr.sharedMaterial = proto.SpriteMaterial;
		if ( !string.IsNullOrEmpty( sortingLayer ) ) {
			spr.sortingLayerName = sortingLayer;
		}

		Vector3 pos = spr.transform.position;
		// The sort position is shifted by SortOffsetY tiles plus half a tile. Only this local copy
		// moves; the transform itself is unchanged.
		pos.y += FWorld.cTileHeight * proto.SortOffsetY + FWorld.cHalfTileHeight;
		// Floor-layer sprites sort by painting layer. All other layers sort by screen position
		// plus the layer offset.
		if ( spr.sortingLayerName == "Floor" ) {
			spr.sortingOrder = proto.PaintingLayer.Order;
		} else {
			spr.sortingOrder = FWorld.SortingOrderForPos( pos ) + layerOffset;
		}

		return new FTileVisual( this, proto, spr.gameObject );
	}

	public SpriteRenderer CreateSimpleSpriteGO() {
		GameObject go = FUtil.ClonePrefab("Prefabs/World/SimpleSprite", default(Vector3) );
		go.name = "SimpleGO";
		go.transform.parent = mGO.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		go.transform.localRotation = Quaternion.identity;

		return FUtil.GetOrCreateComponent<SpriteRenderer>( go );
	}


	public bool AddUnit( FUnit unit ) {
		// Check if we already contain this unit
		if ( mUnits.Contains( unit ) ) {
			return false;
		}

		mUnits.Add( unit );

		UpdatePathingCost();

		// There are some units that should always sort first, such as Player 
		// Others, like friendlies and enemies, should sort at the same order
		for ( int i = 0; i < mUnits.Count; i++ ) {
			FUnit testUnit = mUnits[i];

			if ( !FConfig.TestTileSort ) {
				int orderOffset = GetSortingOrderOffset( testUnit );
				if ( mSortingOrder < 0 ) {
					// The order is computed once, from the room bounds height and the tile
					// position, then cached for the tile's lifetime. mRoomBounds is Rect.zero
					// unless it is set elsewhere, so the height term is then 0. For example, tile
					// (3, 5) gives 0 - 5 + 30 = 25.
					mSortingOrder = (int)mRoomBounds.height - Position.z + Position.x * 10;
				}
				// Adding the list index gives each unit on the same tile a distinct order, and
				// later arrivals draw above earlier ones.
				testUnit.SetSortingOrder( mSortingOrder + orderOffset + i );
			}
		}

		return true;
	}

	public void SendMessageToAllUnits(string message, int senderID = -1) {
	}

	public void AddPathingCost(FUnit unit) {
	}

	public void SubtractPathingCost(FUnit unit) {
	}

	public void SetUnitAffectsPathingCost( FUnit unit, bool affects ) {
		if ( affects ) {
			if ( mUnitsNotAffectingPathingCost.Contains( unit.ID ) ) {
				mUnitsNotAffectingPathingCost.Remove( unit.ID );
			}
		} else {
			if ( !mUnitsNotAffectingPathingCost.Contains( unit.ID ) ) {
				mUnitsNotAffectingPathingCost.Add( unit.ID );
			}
		}

		UpdatePathingCost();
	}

	protected void UpdatePathingCost() {
		// The cost is rebuilt from scratch on every change, so adds and removals never accumulate
		// drift. Units whose IDs are in the exclusion list contribute nothing.
		mAdditionalPathingCost = 0;

		foreach ( FUnit unit in Units ) {
			if ( !mUnitsNotAffectingPathingCost.Contains( unit.ID ) ) {
				AddPathingCost( unit );
			}
		}
	}

	protected int GetSortingOrderOffset( FUnit unit ) {
		if ( unit.IsAWorldControlUnit() ) {
			return cPlayerSortOrder;
		}

		if ( unit.IsTag( FSimTagManager.FriendlyCharacterTagID ) ) {
			return cFriendlyUnitSortOrder;
		}

		if ( unit.IsTag( FSimTagManager.EnemyCharacterTagID ) ) {
			return cEnemyUnitSortOrder;
		}

		if ( unit.IsTag( FSimTagManager.EmittedTagID ) ) {
			return cEmittedUnitSortOrder;
		}

		return 0;
	}

	public bool RemoveUnit( FUnit unit ) {
		// Check if we contains this unit
		if ( !mUnits.Contains( unit ) ) {
			return false;
		}

		mUnits.Remove( unit );

		UpdatePathingCost();

		return true;
	}

	public void SetTileColor( Color color, bool includeUnits = false, bool animate = false ) {
		if ( mGO == null ) {
			return;
		}

		foreach ( SpriteRenderer spr in mGO.GetComponentsInChildren<SpriteRenderer>() ) {
			if ( spr == null ) {
				continue;
			}
			if ( animate ) {
				Go.killAllAbstractTweensWithTarget( spr );
			} else {
				spr.color = color;
			}
		}

		if ( includeUnits ) {
			for ( int unitIndex = 0; unitIndex < Units.Count; unitIndex++ ) {
				// The unit loop stops at the first unit without a GameObject.
				if ( Units[unitIndex].GO == null ) {
					return;
				}
			}
		}
	}

	public bool GetPassable() {
		return GetPassable( null, null, false, true );
	}

	public bool GetPassable( FUnit unit, List<int> ignoreUnits = null, bool includeNonObstructingUnits = false, bool includeUnits = true ) {
		// Terrain and wall checks come first, so unit lists are only scanned for tiles that could
		// be passable.
		if ( !TerrainPassable ) {
			return false;
		}

		if ( BlockedByWall ) {
			return false;
		}

		if ( includeUnits ) {
			for ( int i = 0; i < mUnits.Count; ++i ) {
				// A unit is skipped when it is the querying unit or its ID is in ignoreUnits.
				// Otherwise it blocks the tile if it obstructs, or if non-obstructing units are
				// included.
				if ( mUnits[i] != unit && ( mUnits[i].Obstructs || includeNonObstructingUnits ) && ( ignoreUnits == null || !ignoreUnits.Contains( mUnits[i].ID ) ) ) {
					return false;
				}
			}
		}

		return true;
	}

	// This function is used for passability checking with regards to corpses and hoover gibs.
	// It will only return false for corpses and gibs if:
	// - the tile is blocked by a wall
	// - there are units that obstruct on the tile
	//
	// It explicitly ignores:
	// - units that are dead or gibs (via mUnits[i].IsAliveAndWell)
	public bool IsPassableToGib() {
		if ( BlockedByWall ) {
			return false;
		}

		// Dead units and gibs never block here, even if they obstruct. Terrain passability is not
		// consulted.
		for ( int i = 0; i < mUnits.Count; ++i ) {
			if ( mUnits[i].Obstructs &&
				 mUnits[i].IsAliveAndWell ) {
				return false;
			}
		}

		return true;
	}

	public void SetBlockedByWall( bool blocked ) {
		BlockedByWall = blocked;
	}

	public void SetupWallTops( int offset ) {
		if ( mWallTop == null ) {
			mWallTop = new FWallTop( this );
			mWallTop.Setup( offset );
		}

		// The floor sprite is cleared once wall tops are set up. The wall top object itself is
		// created and set up only once, so later offsets are ignored.
		if ( ProtoTile != null && GO != null ) {
			SpriteRenderer spr = GO.GetComponent<SpriteRenderer>();
			if ( spr != null ) {
				spr.sprite = null;
			}
		}
	}
}
