/*
 * Runs one rectangular room of the world as a Unity component. Create copies the bounds and the
 * initial power, flicker and alarm settings from the proto room and builds holders for movable
 * units, static units and tiles. Each DoUpdate works out the visibility state again from the
 * control units present, the power and the alarm. SetRoomState shows or hides the holders and
 * swaps the lighting coroutine, which runs on World and reports color changes through
 * OnLightingStateChange. Power, flicker and alarm signals change flags and may switch state, roll
 * loot, start world timers and fire trigger groups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FRoom : MonoBehaviour, ISaveRef
{
	/// <summary>
	/// Visual lighting mode; SetLightingState maps each value except None to a color, and None is
	/// only the starting value, so the first real state always counts as a change.
	/// </summary>
	public enum LightingState
	{
		Hidden,
		Powered,
		Unpowered,
		Inactive,
		Alarm,
		None
	}

	/// <summary>
	/// Room visibility states; a request for Inactive is turned by SetRoomState into one of the
	/// Active variants based on power and alarm.
	/// </summary>
	[SaveEnum]
	public enum RoomStates
	{
		Hidden,
		Inactive,
		Active,
		ActiveUnpowered,
		ActiveAlarm,
	}

	public enum SpawnUnitResult
	{
		None,
		Success,
		Obstructed,
		Failure,
		Ignored,
		OffScreen
	}

	/// <summary>
	/// Tints applied by SetLightingState; Powered uses white and Hidden uses black instead of
	/// these.
	/// </summary>
	public static Color cInactiveColor = new Color( 0.7f, 0.7f, 0.7f );
	public static Color cUnpoweredColor = new Color( 0.5f, 0.5f, 0.9f );
	public static Color cAlarmColor = new Color( 1.0f, 0.4f, 0.4f );


	#region Properties

	public string Name {
		get {
			return ProtoRoom.Name;
		}
	}

	public int ID {
		get;
		protected set;
	}

	public FWorld World {
		get;
		protected set;
	}

	public FProtoRoom ProtoRoom {
		get;
		protected set;
	}

	public FPoint2 RoomPosition {
		get;
		protected set;
	}

	public int X {
		get {
			return RoomPosition.x;
		}
	}

	/// <summary>
	/// Room rows are kept in the z component of FPoint2, so Y reads z.
	/// </summary>
	public int Y {
		get {
			return RoomPosition.z;
		}
	}

	public int Height {
		get;
		protected set;
	}

	public int Width {
		get;
		protected set;
	}

	public string AlarmTimerName {
		get {
			return mAlarmTimerName;
		}
	}

	public bool AlarmOn {
		get {
			return mAlarmOn;
		}
	}

	public RoomStates State {
		get;
		protected set;
	}

	public List<FUnit> Units {
		get {
			return mUnits;
		}
	}

	public Transform TileParent {
		get {
			return mTileParent;
		}
	}

	public MeshRenderer RoomSprite {
		get {
			return mRoomSprite;
		}
	}

	public Color CurrentLightingColor {
		get {
			return mLightingColor;
		}
	}

	/// <summary>
	/// Current lighting state for the room.
	/// </summary>
	public LightingState CurrentLightingState { get; protected set; } = LightingState.None;
	#endregion


	#region Construction / Destuction
	/// <summary>
	/// Creates an unparented GameObject with only this component; Create, or LoadInternal followed
	/// by PostDeserialize, must run before the room is used.
	/// </summary>
	public static FRoom Allocate()
	{
		GameObject go = new GameObject();
		return go.AddComponent<FRoom>();
	}

	public static FRoom Allocate( string name )
	{
		GameObject go = new GameObject( name );
		return go.AddComponent<FRoom>();
	}


	/// <summary>
	/// Bounds floats are truncated by the int casts, e.g. Bounds (3.7, 2, 5.9, 4) gives position
	/// (3,2), width 5 and height 4.
	/// </summary>
	public void Create(FProtoRoom protoRoom, FWorld world, int id )
	{
		ID = id;
		ProtoRoom = protoRoom;
		mPowered = ProtoRoom.InitPoweredOn;
		mFlickering = ProtoRoom.InitFlickering;
		mAlarmDuration = protoRoom.AlarmDuration;
		World = world;
		RoomPosition = new FPoint2( (int)protoRoom.Bounds.x, (int)protoRoom.Bounds.y );
		Width = (int)protoRoom.Bounds.width;
		Height = (int)protoRoom.Bounds.height;

		// Must run before SetRoomState below, because showing or hiding units uses the holders
		// built here.
		CreateAndConfigureGOs();

		mTimesSpawned = 0;
		// Every map pack except "WorldMap" lets hidden rooms deactivate and fade; the Hidden
		// branch of SetRoomState and FadeRoom read this flag.
		mRoomShouldFade = World.ProtoWorld.MapPack != "WorldMap";
		ProtoRoom.SyncPublicResources();

		// Forced because State already holds Hidden, the enum's zero value; without force the
		// redundancy check would return early and the Hidden holders and lighting would never be
		// applied.
		SetRoomState(RoomStates.Hidden, true, false);
	}

	/// <summary>
	/// Reveals first so that the room is in an Active variant when OnPowerSignal checks State; the
	/// alarm fields are assigned directly, so no timer, effects or trigger groups are started here.
	/// </summary>
	public void UpdateFromSave( FFateSaveGameRoom roomSave )
	{
		if ( roomSave.Revealed ) {
			RevealRoom();
		}

		OnPowerSignal( roomSave.Powered );
		OnFlickerSignal( roomSave.Flickering );
		mAlarmTimerName = roomSave.AlarmTimerName;
		mAlarmOn = roomSave.AlarmOn;
	}

	/// <summary>
	/// Also called from PostDeserialize after a load, so it depends only on World, ProtoRoom and
	/// RoomPosition being set.
	/// </summary>
	protected void CreateAndConfigureGOs()
	{
		// parent
		transform.parent = World.transform;
		// The grid z coordinate becomes Unity's local y, placing rooms on the XY plane.
		transform.localPosition = new Vector3( (float)RoomPosition.x, (float)RoomPosition.z );

		// create unit holder...
		mMovableUnitHolder = new GameObject( "Unit_Holder" ).transform;
		mMovableUnitHolder.parent = transform;
		mMovableUnitHolder.localPosition = Vector3.zero;
		mMovableUnitHolder.localEulerAngles = Vector3.zero;

		// create static unit holder...
		mStaticUnitHolder = new GameObject( "Static_Unit_Holder" ).transform;
		mStaticUnitHolder.parent = transform;
		mStaticUnitHolder.localPosition = Vector3.zero;
		mStaticUnitHolder.localRotation = Quaternion.identity;

		// create holder for the tiles
		if ( ProtoRoom.RoomInfo != null ) {
			mTileParent = ProtoRoom.RoomInfo.TileParent.transform;
		}
		else {
			mTileParent = new GameObject( "TileParent" ).transform;
			mTileParent.localPosition = Vector3.zero;
			mTileParent.localEulerAngles = Vector3.zero;
		}

		mTileParent.parent = transform;
		// Resumes the alarm sound and timer pulsing if the alarm flag is already set when the
		// holders are built.
		if (mAlarmOn) StartAlarmEffects();
	}

	/// <summary>
	/// Stops looping alarm audio with a zero fade so it does not outlive the room.
	/// </summary>
	void OnDestroy()
	{
		if (mAlarmAudio == null) return;

		mAlarmAudio?.FadeOut(0);
		mAlarmAudio = null;
	}

	/// <summary>
	/// Lets each non-null unit release its resources; the unit list itself is not cleared.
	/// </summary>
	public void Release()
	{
		for ( int i = 0; i < mUnits.Count; ++i ) {
			if ( mUnits[i] != null ) {
				mUnits[i].ReleaseStuff();
			}
		}
	}
	#endregion

	

	#region Public Methods / Accessors (External)
	public bool IsPowered()
	{
		return mPowered;
	}

	public bool IsFlickering()
	{
		return mFlickering;
	}
	#endregion

	#region Public Methods (Private / Protected)
	/// <summary>
	/// Inactive is resolved with power first and alarm second: powered gives Active even with the
	/// alarm on, unpowered with alarm gives ActiveAlarm, otherwise ActiveUnpowered. A change, or
	/// force, stops the fade coroutine and the lighting coroutine before the new visibility and
	/// lighting are applied.
	/// </summary>
	public void SetRoomState( RoomStates state, bool force = false, bool immediate = false )
	{
		if ( state == RoomStates.Inactive ) {
			if ( IsPowered() ) {
				state = RoomStates.Active;
			} else {
				if (AlarmOn) {
					state = RoomStates.ActiveAlarm;
				} else {
					state = RoomStates.ActiveUnpowered;
				}
			}
		}

		// check for redundancy
		if ( state == State
			&& force == false ) {
			return;
		}

		State = state;

		if ( mFadeRoomRoutine != null ) {
			if ( World != null ) {
				World.StopCoroutine( mFadeRoomRoutine );
			}
			mFadeRoomRoutine = null;
		}

		// Stops the old lighting first so two coroutines never set lighting at the same time.
		SetLightingRoutine( null );

		switch ( State ) {
			case RoomStates.Active:
				gameObject.SetActive( true );
				ShowMovableUnits( true );
				ShowStaticUnits( true );
				// Must come after State is assigned, because the routine is chosen from State and
				// would be null otherwise.
				IEnumerator activeRoutine = GetActiveRoomStateLightingRoutine();
				SetLightingRoutine( activeRoutine );
				break;
			case RoomStates.ActiveUnpowered:
				gameObject.SetActive( true );
				ShowMovableUnits( true );
				ShowStaticUnits( true );
				SetLightingRoutine( LightingRoutine_Unpowered() );
				break;
			case RoomStates.ActiveAlarm:
				gameObject.SetActive( true );
				ShowMovableUnits( true );
				ShowStaticUnits( true );
				SetLightingRoutine( LightingRoutine_Alarm() );
				break;
			case RoomStates.Inactive:
				gameObject.SetActive( true );
				ShowMovableUnits( false );
				ShowStaticUnits( true );
				SetLightingRoutine( LightingRoutine_Inactive() );
				break;
			case RoomStates.Hidden:
				// Only non-overall rooms in fading map packs deactivate; other rooms stay active
				// with both holders hidden.
				if ( ProtoRoom.OverallRoom == false && mRoomShouldFade == true ) {
					gameObject.SetActive( false );
				}
				ShowMovableUnits( false );
				ShowStaticUnits( false );
				SetLightingRoutine( LightingRoutine_Hidden() );
				break;
		}
	}

	/// <summary>
	/// Coroutines run on World, not on this object, so they keep running while this GameObject is
	/// deactivated; with no World the new routine is dropped.
	/// </summary>
	protected void SetLightingRoutine( IEnumerator newLightingRoutine )
	{
		if ( mLightingRoutine != null ) {
			if ( World != null ) {
				World.StopCoroutine( mLightingRoutine );
			}
			mLightingRoutine = null;
		}
		if ( newLightingRoutine != null
			&& World != null ) {
			mLightingRoutine = World.StartCoroutine( newLightingRoutine );
		}
	}

	/// <summary>
	/// Turn-on flicker plays only when the lighting was Unpowered and the proto room enables it;
	/// e.g. restoring power in a flickering room gives the turn-on sequence and then persistent
	/// flicker. Outside Active this returns null, which SetLightingRoutine treats as no routine.
	/// </summary>
	protected IEnumerator GetActiveRoomStateLightingRoutine()
	{
		bool powerLightsOn = CurrentLightingState == LightingState.Unpowered && ProtoRoom.FlickerLightsOn;
		bool isFlickering = mFlickering;
		if ( State == RoomStates.Active ) {
			if ( powerLightsOn && isFlickering ) {
				return LightingRoutine_InitialTurnOnFlicker_Then_PersistentFlicker();
			} else if ( powerLightsOn ) {
				return LightingRoutine_InitialTurnOnFlicker();
			} else if ( isFlickering ) {
				return LightingRoutine_PersistentFlicker();
			} else {
				return LightingRoutine_Powered();
			}
		}

		return null;
	}

	/// <summary>
	/// Sets the lighting once and ends; StartCoroutine runs it up to the first yield at once, so
	/// the change is immediate.
	/// </summary>
	protected IEnumerator LightingRoutine_Powered()
	{
		SetLightingState( LightingState.Powered );
		yield break;
	}

	protected IEnumerator LightingRoutine_Unpowered()
	{
		SetLightingState( LightingState.Unpowered );
		yield break;
	}

	protected IEnumerator LightingRoutine_Hidden()
	{
		SetLightingState( LightingState.Hidden );
		yield break;
	}

	protected IEnumerator LightingRoutine_Inactive()
	{
		SetLightingState( LightingState.Inactive );
		yield break;
	}

	/// <summary>
	/// Toggles over 0.4 s in total (0.1 + 0.15 + 0.1 + 0.05) and ends Powered.
	/// </summary>
	protected IEnumerator LightingRoutine_InitialTurnOnFlicker()
	{
		SetLightingState( LightingState.Powered );
		yield return new WaitForSeconds( 0.1f );
		SetLightingState( LightingState.Unpowered );
		yield return new WaitForSeconds( 0.15f );
		SetLightingState( LightingState.Powered );
		yield return new WaitForSeconds( 0.1f );
		SetLightingState( LightingState.Unpowered );
		yield return new WaitForSeconds( 0.05f );
		SetLightingState( LightingState.Powered );
	}

	/// <summary>
	/// Repeats forever: a long on, a number of short off/on pulses, a long off, then short on/off
	/// pulses, with every duration and count drawn fresh from the named flicker info. If no info
	/// matches the name, the room just stays Powered.
	/// </summary>
	protected IEnumerator LightingRoutine_PersistentFlicker()
	{
		FRoomFlickerInfo rfi = FRoomFlickerInfoManager.GetRoomFlickerInfoByName( ProtoRoom.RoomFlickerInfo );
		if (rfi == null)
		{
			SetLightingState(LightingState.Powered);
			yield break;
		}

		while ( true ) {
			SetLightingState( LightingState.Powered );
			float longOn = FRandom.Generic.RangeFloat( rfi.LongOnMin, rfi.LongOnMax );
			yield return new WaitForSeconds( longOn );
			int numShortPulses = FRandom.Generic.RangeInt( rfi.MinShortPulses, rfi.MaxShortPulses );
			for ( int i = 0; i < numShortPulses; ++i ) {
				SetLightingState( LightingState.Unpowered );
				float shortOff = FRandom.Generic.RangeFloat( rfi.ShortOffMin, rfi.ShortOffMax );
				yield return new WaitForSeconds( shortOff );
				SetLightingState( LightingState.Powered );
				float shortOn = FRandom.Generic.RangeFloat( rfi.ShortOnMin, rfi.ShortOnMax );
				yield return new WaitForSeconds( shortOn );
			}
			SetLightingState( LightingState.Unpowered );
			float longOff = FRandom.Generic.RangeFloat( rfi.LongOffMin, rfi.LongOffMax );
			yield return new WaitForSeconds( longOff );
			numShortPulses = FRandom.Generic.RangeInt( rfi.MinShortPulses, rfi.MaxShortPulses );
			for ( int i = 0; i < numShortPulses; ++i ) {
				SetLightingState( LightingState.Powered );
				float shortOn = FRandom.Generic.RangeFloat( rfi.ShortOnMin, rfi.ShortOnMax );
				yield return new WaitForSeconds( shortOn );
				SetLightingState( LightingState.Unpowered );
				float shortOff = FRandom.Generic.RangeFloat( rfi.ShortOffMin, rfi.ShortOffMax );
				yield return new WaitForSeconds( shortOff );
			}
		}
	}

	/// <summary>
	/// Unity runs a yielded IEnumerator to completion, so the turn-on sequence finishes before
	/// persistent flicker begins.
	/// </summary>
	protected IEnumerator LightingRoutine_InitialTurnOnFlicker_Then_PersistentFlicker()
	{
		yield return LightingRoutine_InitialTurnOnFlicker();
		yield return LightingRoutine_PersistentFlicker();
	}

	/// <summary>
	/// Alternates alarm color for 0.2 s and white for 0.3 s, a 0.5 s cycle, until it is stopped.
	/// </summary>
	protected IEnumerator LightingRoutine_Alarm()
	{
		while ( true ) {
			SetLightingState( LightingState.Alarm );
			yield return new WaitForSeconds( 0.2f );
			SetLightingState( LightingState.Powered );
			yield return new WaitForSeconds( 0.3f );
		}
	}

	/// <summary>
	/// Raises the cover toward 0.5 over delay seconds of world game time, checking every second
	/// frame, then hides both unit holders. E.g. delay 2 starting at GameTime 10: at 11 the value
	/// is Lerp(0, 0.5, 0.5) = 0.25. A delay of 0 skips the loop, so nothing is divided by it.
	/// </summary>
	protected IEnumerator FadeRoom( float delay )
	{
		if ( FApp.World == null ) {
			yield break;
		}

		float finalAlpha = 0.5f;

		float gameTime = (float)FApp.World.GameTime;
		float delayTime = gameTime + delay;
		while ( gameTime < delayTime ) {
			yield return null;
			yield return null;

			if ( FApp.World == null ) {
				break;
			}
			gameTime = (float)FApp.World.GameTime;

			if ( mRoomShouldFade ) {
				SetCoverAlpha( Mathf.Lerp( 0.0f, finalAlpha, 1.0f - ( delayTime - gameTime ) / delay ) );
			}
		}
		if ( mRoomShouldFade ) {
			SetCoverAlpha( finalAlpha );
		}

		ShowMovableUnits( false );
		ShowStaticUnits( false );
	}

	/// <summary>
	/// Per-frame driver: visibility is updated first, then the alarm timer.
	/// </summary>
	public void DoUpdate( float deltaTime )
	{
		UpdateVisibility();
		UpdateAlarm();
	}

	/// <summary>
	/// Overall rooms are kept Active whatever is inside them. For other rooms, no control unit
	/// means a request for Inactive. When a control unit is present and the room is Active, the
	/// alarm wins over lost power; when it comes from Inactive or Hidden, power wins over the
	/// alarm.
	/// </summary>
	protected void UpdateVisibility()
	{
		if ( ProtoRoom.OverallRoom ) {
			if ( State != RoomStates.Active ) {
				SetRoomState( RoomStates.Active );
			}
			return;
		}

		bool hasControlUnit = mControlUnitsInRoom.Count > 0;
		bool isPowered = IsPowered();

		switch ( State ) {
			case RoomStates.Active:
				if ( hasControlUnit == false ) {
					SetRoomState( RoomStates.Inactive );
				} else if (AlarmOn) {
					SetRoomState( RoomStates.ActiveAlarm );
				} else if ( isPowered == false ) {
					SetRoomState( RoomStates.ActiveUnpowered );
				}
				break;
			case RoomStates.ActiveUnpowered:
				if ( hasControlUnit == false ) {
					SetRoomState( RoomStates.Inactive );
				} else if ( isPowered ) {
					SetRoomState( RoomStates.Active );
				} else if (AlarmOn) {
					SetRoomState( RoomStates.ActiveAlarm );
				}
				break;
			case RoomStates.ActiveAlarm:
				if ( hasControlUnit == false ) {
					SetRoomState( RoomStates.Inactive );
				} else if ( AlarmOn == false ) {
					SetRoomState( RoomStates.Active );
				}
				break;
			case RoomStates.Inactive:
				if ( hasControlUnit ) {
					if ( isPowered ) {
						SetRoomState( RoomStates.Active );
					} else if (AlarmOn) {
						SetRoomState( RoomStates.ActiveAlarm );
					} else {
						SetRoomState( RoomStates.ActiveUnpowered );
					}
				}
				break;
			case RoomStates.Hidden:
				if ( hasControlUnit ) {
					if ( isPowered ) {
						SetRoomState( RoomStates.Active );
					} else if (AlarmOn) {
						SetRoomState( RoomStates.ActiveAlarm );
					} else {
						SetRoomState( RoomStates.ActiveUnpowered );
					}
				}
				break;
		}
	}

	/// <summary>
	/// Returns FPoint2.invalid for a null or empty list; OrderBy is stable, so ties go to the
	/// earliest entrance in the list.
	/// </summary>
	public FPoint2 GetClosestEntranceToPoint(FPoint2 point)
	{
		if(mEntrances == null || mEntrances.Count == 0) {
			return FPoint2.invalid;
		}

		return mEntrances.OrderBy(e => e.DistanceTo(point)).First();
	}

	/// <summary>
	/// No duplicate check; RemoveUnit removes only the first matching entry.
	/// </summary>
	public void AddUnit( FUnit unit )
	{
		mUnits.Add( unit );
	}

	public void RemoveUnit( FUnit unit )
	{
		mUnits.Remove( unit );
	}

	/// <summary>
	/// Keeps each control unit ID once; UpdateVisibility treats a non-empty list as an occupied
	/// room.
	/// </summary>
	public void PlayerEnteredRoom( int unitID )
	{
		if ( mControlUnitsInRoom.Contains( unitID ) == false ) {
			mControlUnitsInRoom.Add( unitID );
		}
	}

	public void PlayerLeftRoom( int unitID )
	{
		if ( mControlUnitsInRoom.Contains( unitID ) ) {
			mControlUnitsInRoom.Remove( unitID );
		}
	}

	protected void ShowMovableUnits( bool show )
	{
		mMovableUnitHolder.gameObject.SetActive( show );
	}

	protected void ShowStaticUnits( bool show )
	{
		mStaticUnitHolder.gameObject.SetActive( show );
	}

	/// <summary>
	/// Skips unchanged states unless forced, so listeners hear only real changes; None leaves the
	/// previous color in place.
	/// </summary>
	protected void SetLightingState( LightingState ls, bool force = false )
	{
		// easy outs
		if ( !force && CurrentLightingState == ls ) {
			return;
		}

		CurrentLightingState = ls;

		switch ( CurrentLightingState ) {
			case LightingState.Hidden:
				mLightingColor = Color.black;
				break;
			case LightingState.Powered:
				mLightingColor = Color.white;
				break;
			case LightingState.Unpowered:
				mLightingColor = cUnpoweredColor;
				break;
			case LightingState.Inactive:
				mLightingColor = cInactiveColor;
				break;
			case LightingState.Alarm:
				mLightingColor = cAlarmColor;
				break;
		}

		OnLightingStateChange?.Invoke( this );
	}

	/// <summary>
	/// Inverts the given value for the cover sprite: 0.5 gives a cover alpha of 0.5, and 1 gives
	/// alpha 0 and deactivates the whole room object. Does nothing if there is no sprite.
	/// </summary>
	protected void SetCoverAlpha( float alpha )
	{
		if ( mRoomSprite == null ) {
			return;
		}

		alpha = 1.0f - alpha;
		mRoomSprite.gameObject.SetColorRecursive( new Color( 1.0f, 1.0f, 1.0f, alpha ) );
		gameObject.SetActive( alpha > 0.0f );
	}

	/// <summary>
	/// Clamps to the room's inclusive cell range, e.g. X=4 and Width=3 allow x from 4 to 6, so x=9
	/// becomes 6.
	/// </summary>
	public FPoint2 ClampPoint( FPoint2 point )
	{
		return new FPoint2( Mathf.Clamp( point.x, X, X + Width - 1 ), Mathf.Clamp( point.z, Y, Y + Height - 1 ) );
	}

	public FPoint2 GetRandomPoint()
	{
		// Uses the same last-cell bounds as ClampPoint, X+Width-1 and Y+Height-1.
		return new FPoint2( FRandom.Generic.RangeInt( X, X + Width - 1 ), FRandom.Generic.RangeInt( Y, Y + Height - 1 ) );
	}

	/// <summary>
	/// Half-open test that matches ClampPoint: with X=4 and Width=3, x=7 lies outside.
	/// </summary>
	public bool ContainsFPoint( FPoint2 point )
	{
		return point.x >= X
			&& point.x < ( X + Width )
			&& point.z >= Y
			&& point.z < ( Y + Height );
	}

	/// <summary>
	/// Applies the cover for the current state: full for Hidden, half for Inactive; other states
	/// leave it unchanged.
	/// </summary>
	public void SetTexture( Texture2D texture )
	{
		if ( State == RoomStates.Hidden ) {
			SetCoverAlpha( 1.0f );
		} else if ( State == RoomStates.Inactive ) {
			SetCoverAlpha( 0.5f );
		}
	}

	public bool HasTexture()
	{
		return mRoomSprite != null;
	}

	/// <summary>
	/// Null tiles are ignored; a tile without a GameObject still gets its room assigned.
	/// </summary>
	public void AddTile( FTile tile )
	{
		if ( tile == null ) {
			return;
		}

		tile.SetRoom( this );

		if ( tile.GO != null ) {
			tile.GO.transform.parent = mTileParent;
		}
	}

	/// <summary>
	/// Removing before adding keeps a single subscription per handler, even when this is called
	/// repeatedly.
	/// </summary>
	public void AddLightingChangeHandler( System.Action<FRoom> handler )
	{
		OnLightingStateChange -= handler;
		OnLightingStateChange += handler;
	}

	public void RemoveLightingChangeHandler( System.Action<FRoom> handler )
	{
		OnLightingStateChange -= handler;
	}

	/// <summary>
	/// Rooms not marked hidden-until-visited show at once, with Inactive resolved as in
	/// SetRoomState.
	/// </summary>
	public void PostInit()
	{
		if ( ProtoRoom.HiddenUntilVisited == false ) {
			SetRoomState( RoomStates.Inactive );
		}
	}

	/// <summary>
	/// Only Active and ActiveUnpowered switch state here; other states wait for UpdateVisibility.
	/// Each loss of power also rolls the power-off loot table, if the proto room has one.
	/// </summary>
	public void OnPowerSignal( bool powered )
	{
		if ( mPowered == powered ) {
			return;
		}

		mPowered = powered;

		// Turn On / Off Room Lights
		switch ( State ) {
			case RoomStates.Active:
				if ( powered == false ) {
					SetRoomState( RoomStates.ActiveUnpowered );
				}
				break;
			case RoomStates.ActiveUnpowered:
				if ( powered ) {
					SetRoomState( RoomStates.Active );
				}
				break;
		}

		if ( mPowered == false
			&& string.IsNullOrEmpty(ProtoRoom.PowerOffLootTable) == false) {
			// With no World the loot roll gets a null context.
			FContext context = null;
			if (World != null) {
				context = World.CreateContext();
			}
			List<FProtoUnit> loot = FLootHelper.RollLootTable( context, ProtoRoom.PowerOffLootTable );
			FLootHelper.ApplyLootTableResultsFromRoom( this, World, loot);
		}
	}

	/// <summary>
	/// Restarts the lighting only while the room is Active; other states pick up the flag the next
	/// time SetRoomState enters Active.
	/// </summary>
	public void OnFlickerSignal( bool flicker )
	{
		if ( mFlickering == flicker ) {
			return;
		}

		mFlickering = flicker;
		if ( State == RoomStates.Active ) {
			IEnumerator activeRoutine = GetActiveRoomStateLightingRoutine();
			SetLightingRoutine( activeRoutine );
		}
	}

	/// <summary>
	/// With a duration above 0, turning the alarm on creates a world timer named after the room and
	/// starts the sound and pulsing, and turning it off hides and stops that timer. AlarmOn or
	/// AlarmOff trigger groups fire on every change. The room state is not switched here;
	/// UpdateVisibility sees the flag on the next update.
	/// </summary>
	public void OnAlarmSignal( bool alarmOn )
	{
		if (mAlarmOn == alarmOn) return;

		mAlarmOn = alarmOn;

		if (mAlarmDuration > 0)
		{
			if (mAlarmOn)
			{
				mAlarmTimerName = "Rooms."+Name+".Alarm";
				World.CreateTimer(mAlarmTimerName, mAlarmDuration, true, true, true, "Alarm.Countdown.Title");
				StartAlarmEffects();
            }
			else if (!string.IsNullOrEmpty(mAlarmTimerName))
			{
				FApp.PageWorld.ShowTimerPanel(false, mAlarmTimerName, "");
				World.StopTimer(mAlarmTimerName);
				mAlarmTimerName = "";
				StopAlarmEffects();
			}
		}

		// Alarm On state triggers
		if (World.Triggers != null) {
			string triggerStartString = "Rooms." + Name + ".Alarm";

			if (alarmOn) triggerStartString += "On";
			else triggerStartString += "Off";

			World.Triggers.ActivateTriggerGroup(triggerStartString);
		}
	}

	/// <summary>
	/// Fades the alarm audio over 0.5 s and stops the timer panel pulsing; the null-conditional
	/// calls allow for a missing page or panel.
	/// </summary>
	protected void StopAlarmEffects()
	{
		mAlarmAudio?.FadeOut(0.5f);
		mAlarmAudio = null;

		FApp.PageWorld?.PanelTimer?.StopPulsing();
	}

	/// <summary>
	/// The null check stops a second looping alarm sound from starting.
	/// </summary>
	protected void StartAlarmEffects()
	{
		FApp.PageWorld.PanelTimer?.StartPulsing(0.5f, new Color(1, 1, 1));

		if (mAlarmAudio == null)
		mAlarmAudio = FApp.SoundManager.PlaySoundSet("RoomAlarm", 1, 1, true);
	}

	/// <summary>
	/// Acts only on a timed alarm that is on and has a timer name. The timer is paused while world
	/// input is disabled and resumed when input returns. When its percentage falls below epsilon,
	/// the AlarmExpire trigger group fires and the timer is hidden, stopped and its name cleared,
	/// so later calls return early. The alarm flag itself stays on.
	/// </summary>
	protected void UpdateAlarm()
	{
		if (mAlarmOn == false || mAlarmDuration < FUtil.Epsilon || string.IsNullOrEmpty(mAlarmTimerName)) return;

		if (World.Triggers == null) return;

		FWorldTimer wt = World.GetTimer(mAlarmTimerName);
		if (wt != null) {
			if (World.IsInputEnabled() == false) {
				wt.Stopped = true;
			}
			else if (wt.Stopped) {
				wt.Stopped = false;
			}
		}

		if (wt == null || wt.Stopped) {
			return;
		}

		if (wt.GetPercentage() < FUtil.Epsilon)
		{
			string triggerStartString = "Rooms." + Name + ".AlarmExpire";
			World.Triggers.ActivateTriggerGroup(triggerStartString);

			FApp.PageWorld.ShowTimerPanel(false, mAlarmTimerName, "");
			World.StopTimer(mAlarmTimerName);
			mAlarmTimerName = "";
			StopAlarmEffects();
		}
	}

	/// <summary>
	/// Affects only Hidden rooms; the Inactive request is resolved to an Active variant by
	/// SetRoomState.
	/// </summary>
	public void RevealRoom()
	{
		if ( State == RoomStates.Hidden ) {
			SetRoomState( RoomStates.Inactive );
		}
	}
	#endregion


	#region Serialization
	/// <summary>
	/// Field order must match LoadInternal exactly; the power, flicker and alarm flags are not
	/// written to this stream.
	/// </summary>
	public void SaveInternal( FSavegameWriter writer )
	{
		FSaveRef.WriteRef( writer, ProtoRoom );
		writer.Write( ID );
		FSaveRef.WriteRef( writer, World );
		writer.Write( RoomPosition );
		writer.Write( Height );
		writer.Write( Width );
		writer.WriteEnum( State );
		writer.Write( mUnitRemovedThisFrame );
		writer.Write( mTimesSpawned );
		writer.Write( mRoomShouldFade );
		writer.Write( mNeedsFullReset );
		FSaveRef.WriteRefList( writer, mUnits );
		writer.Write( mEntrances );
		writer.Write( mUnitsWaitingForReset );
	}

	/// <summary>
	/// Restores data only; PostDeserialize must run afterward to rebuild the holders and reparent
	/// the units.
	/// </summary>
	public void LoadInternal( FSavegameReader reader )
	{
		ProtoRoom = FSaveRef.ReadRef<FProtoRoom>( reader, null );
		ID = reader.ReadInt();
		World = FSaveRef.ReadRef( reader, FWorld.Allocate );
		RoomPosition = reader.ReadFPoint2();
		Height = reader.ReadInt();
		Width = reader.ReadInt();
		State = reader.ReadEnum<RoomStates>( RoomStates.Hidden );
		mUnitRemovedThisFrame = reader.ReadBool();
		mTimesSpawned = reader.ReadInt();
		mRoomShouldFade = reader.ReadBool();
		mNeedsFullReset = reader.ReadBool();
		mUnits = FSaveRef.ReadRefList<FUnit>( reader, null );
		mEntrances = reader.ReadFPoint2List(false);
		mUnitsWaitingForReset = reader.ReadIntList(false);
	}

	/// <summary>
	/// Units with no proto, or a moveable proto, go under the movable holder and all others under
	/// the static holder, so SetRoomState's show and hide calls cover them.
	/// </summary>
	public void PostDeserialize()
	{
		name = ProtoRoom.Name;
		CreateAndConfigureGOs();

		foreach ( FUnit unit in mUnits ) {
			if ( unit.ProtoUnit == null || unit.ProtoUnit.Moveable ) {
				unit.GO.transform.parent = mMovableUnitHolder;
			} else {
				unit.GO.transform.parent = mStaticUnitHolder;
			}
		}
	}
	#endregion


	#region Rooms Done Cheap
	/// <summary>
	/// Count all the units in the room that match the specified tags.
	/// </summary>
	/// <returns>The number of units in the room that match the tags.</returns>
	/// <param name="targetTags">The tags to match.</param>
	public int CountUnitsMatchingTags( FPlayer referencePlayer, FUnit referenceUnit, FTargetTags targetTags, List<FSimID> targetIDs)
	{
		return targetTags.CountUnitsMatching( mUnits, referencePlayer, referenceUnit, targetIDs);
	}

	/// <summary>
	/// Returns true if the room contains the unit.
	/// </summary>
	/// <param name="unit"></param>
	/// <returns></returns>
	public bool ContainsUnit(FUnit unit)
	{
		return mUnits.Contains(unit);
	}
	#endregion


	#region Members
	/// <summary>
	/// Current power flag, taken from the proto room and then changed by OnPowerSignal.
	/// </summary>
	protected bool mPowered;
	protected bool mFlickering;
	protected float mAlarmDuration;
	protected bool mAlarmOn;
	protected FAudioHelper mAlarmAudio;
	protected FEntityActionRepeat mAlarmPulsing;
	/// <summary>
	/// Coroutine handles started on World; they are kept so they can be stopped there.
	/// </summary>
	protected Coroutine mLightingRoutine;
	protected Coroutine mFadeRoomRoutine;
	protected bool mUnitRemovedThisFrame;
	protected Transform mMovableUnitHolder;
	protected Transform mStaticUnitHolder;
	protected Transform mTileParent;
	protected MeshRenderer mRoomSprite;
	#endregion


	#region Serialization
	protected int mTimesSpawned;						// mannnn this thing is just useless
	protected bool mNeedsFullReset;						// i don't even know what this is, it's always false
	/// <summary>
	/// Empty when no timed alarm timer is running; OnAlarmSignal and UpdateAlarm test for this.
	/// </summary>
	protected string mAlarmTimerName = "";
	protected List< FUnit > mUnits = new List< FUnit >();
	protected List <FPoint2> mEntrances = new List<FPoint2>();
	protected List<int> mUnitsWaitingForReset = new List<int>();
	#endregion

	/// <summary>
	/// Invoked with this room after every lighting change; AddLightingChangeHandler avoids
	/// duplicate subscriptions.
	/// </summary>
	public System.Action< FRoom > OnLightingStateChange;
	/// <summary>
	/// Default overwritten by both Create and LoadInternal.
	/// </summary>
	protected bool mRoomShouldFade = true;
	protected Color mLightingColor = Color.white;
	/// <summary>
	/// IDs of the control units currently inside the room.
	/// </summary>
	protected List<int> mControlUnitsInRoom = new List<int>();
}
