/*
 * Shows the world map as a page of location buttons, lets the player pick a destination, animates
 * a dotted path with a pair of mugshots walking along it, and then loads the chosen map.
 * RefreshMap builds one FWorldMapItem per location and records the player's current location.
 * Selection changes call GenerateTravelWaypoints, which fills mTravelNodes and the timing fields.
 * TravelAction and SetState(TravelAfterEncounter) then start MapTravelCoroutine, which reads those
 * same fields. mState gates input, path generation and travel, and must still be Selection
 * whenever a new path is generated.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using ValvaVia;

public class FPageWorldMap : FUIPage
{
	//
	// Constants
	//
	protected const string cGenericMugshot = "IconHeadGeneric.32.png";
	protected const string cTraveledWaypointIcon = "TraveledWaypoint.png";
	protected const string cUntraveledWaypointIcon = "UntraveledWaypoint.png";
	protected const string cEncounterWaypointIcon = "EncounterWaypoint.png";

	protected static readonly Vector2 WaypointSize = new Vector2(32.0f, 32.0f);
	/// <summary>
	/// Used to offset a waypoint sprite so that its center lands on the path position.
	/// </summary>
	protected static readonly Vector2 HalfWaypointSize = WaypointSize / 2f;
	/// <summary>
	/// Interior waypoints are jittered by up to ±12 units on each axis. The two end waypoints are
	/// not jittered.
	/// </summary>
	protected static readonly Vector2 MaxWaypointNoise = new Vector2(12, 12);

	protected static readonly Vector2 MarkerSize = new Vector2(128.0f, 64.0f);
	protected static readonly Vector2 HalfMarkerSize = MarkerSize / 2f;

    protected static readonly Vector2 MugshotSize = new Vector2(64.0f, 64.0f);

    protected const int cMinWaypoints = 3;

    /// <summary>
    /// Waypoint count is max(floor(distance / 50), 3). A distance of 230 gives 4 steps and 5
    /// sprites. A distance of 100 gives 2, which is raised to 3 steps and 4 sprites.
    /// </summary>
    protected const float cDistPerWaypoint = 50.0f;
	protected const float cMinTravelTime = 1.0f;
	protected const float cMaxTravelTime = 5.0f;
	/// <summary>
	/// Each sprite gets 0.25s by default, and the total is then clamped to the 1–5s range above.
	/// </summary>
	protected const float cDefaultWaypointTravelTime = 0.25f;

	//
	// Member Variables
	//
	protected readonly float mMargin = 16.0f;
	/// <summary>
	/// RefreshMap overwrites this with each location's size, so after a refresh it holds the last
	/// location's size. HalfButtonSize and MarkerOffset are recomputed alongside it.
	/// </summary>
	protected Vector2 ButtonSize = new Vector2(256.0f, 256.0f);
	protected Vector2 HalfButtonSize = Vector2.one;
	/// <summary>
	/// Raises the mugshot marker by half a button height above the button center.
	/// </summary>
	protected Vector2 MarkerOffset = Vector2.one;

	protected List<FWorldMapItem> mMapNodes = new List<FWorldMapItem>();
	
	/// <summary>
	/// Each pair is a path sprite and its unoffset center position, which is what the marker lerps
	/// between.
	/// </summary>
	protected List<FTuple<FSprite, Vector2>> mTravelNodes = new List<FTuple<FSprite, Vector2>>();
	protected float mTravelElapsedTime;
	protected float mPerWaypointTravelTime;
	protected float mTotalTravelTime;

	/// <summary>
	/// Index of the last waypoint reached, the one being approached, and the final one (Count - 1).
	/// </summary>
	protected int mTravelWaypointIndex;
	protected int mTravelWaypointNextIndex;
	protected int mTravelWaypointLastIndex;

	public enum eState
	{
		None,
		Selection,
		Travel,
		TravelAfterEncounter
	}
	protected eState mState = eState.Selection;
	public eState State { get { return mState; } }

	/// <summary>
	/// Only sets the state, skipping the reparenting, path generation and coroutine work that
	/// SetState does.
	/// </summary>
	public void HackSetState(eState s)
	{
		mState = s;
	}

	public void SetState(eState s)
	{
		mState = s;
		if (s == eState.Selection)
		{
			// Remembers the highlighted button so it can be restored after the selection node is
			// reparented.
			int btnIdx = -1;
			if (mSelectionNode != null)
			{
				btnIdx = mSelectionNode.SelectedButtonIndex;
			}

			mSelectionNode.SetParent(mSelectionLayer);
			if (btnIdx >= 0)
			{
				mSelectionNode.SetSelectedButton(btnIdx);
			}

			// Rebuilds the preview path now that the state is Selection; GenerateTravelWaypoints
			// does nothing in any other state.
			GenerateTravelWaypoints();

			// With a gamepad the close button is hidden, and UICancel in HandleGamepadEvent closes
			// the page instead.
			if (FInputManager.GamepadMode == true)
			{
				mCloseButton.Unparent();
			}
			else
			{
				mCloseButton.SetParent(mBackground);
			}
		}
		if (s == eState.Travel)
		{
			mSelectionNode.Unparent();

			mCloseButton.Unparent();
		}
		if (s == eState.TravelAfterEncounter)
		{
			mSelectionNode.Unparent();

			mCloseButton.Unparent();

			// Resumes using whatever path and progress are still in mTravelNodes and the timing
			// fields, because no new path is generated here. isEncounter is false, so the walk
			// runs to the end and then loads the post-encounter map.
			string mapToLoad = FMeta.WorldMapManager.AfterEncounterMapName;
			FPlayerStartParams startParams = FMeta.WorldMapManager.AfterEncounterStartParams;
			mapTravelCoroutine = FGameUtil.StartCoroutine(MapTravelCoroutine(mapToLoad, false, startParams));

			// The coroutine has already received the map name and start params, so clearing the
			// encounter afterwards does not affect this trip.
			FMeta.WorldMapManager.ClearRandomEncounter();
		}
	}

	protected FNode mMugshotNode = new FNode("MugshotNode");
	protected FSprite mMugshotA = new FSprite("MugshotA", cGenericMugshot);
	protected FSprite mMugshotB = new FSprite("MugshotB", cGenericMugshot);

	protected FNode mLayers = new FNode("Layers");
	protected FNode mMapLayer = new FNode("MapLayer");
	protected FNode mWaypointLayer = new FNode("WaypointLayer");
	protected FNode mMugshotLayer = new FNode("MugshotLayer");
	protected FNode mSelectionLayer = new FNode("SelectionLayer");

	protected FUICollider mCollider;
	protected FSprite mBackground;
	protected FLabel mMapTitle;
	protected FUIButton mCloseButton;
	//
	// Member Methods
	//
	public FPageWorldMap(string name) : base(name)
	{
		mCollider = new FUICollider("MapCollider", true);
		mCollider.ExpandToFill(this);
		mCollider.SetParent(this);

        // Moved to the bottom so the full-screen black fill draws behind every other child of the
        // page.
        mBlackout = new FSlicedSprite(Name + ".FullScreenSkipFade", "BlackSquare.png");
        mBlackout.SetParent(this);
        mBlackout.MoveToBottom();

		mBackground = new FSprite("MapBackground", "WorldMapBG.png");
		mBackground.ExpandToFill(mCollider);
		mBackground.SetParent(mCollider);

		mCloseButton = new FUIButton("ButtonClose");
		mCloseButton.SetParent(mBackground);
		mCloseButton.SetBackground("ButtonClose.png");
		mCloseButton.AddHandleRelease(HandleBackButton);

		mMapTitle = new FLabel("DefaultStyle", FLoc.GetString("PageWorldMap.Title"), 48, false);
		mMapTitle.SetParent(mBackground);

		mLayers.SetParent(mBackground);
		mLayers.ExpandToFill(mBackground);
		mLayers.ExpandToFill(mBackground);

		// Layers are added in this order, so in Futile waypoints draw over map buttons, mugshots
		// over waypoints, and the selection layer on top.
		mMapLayer.SetParent(mLayers);
		mMapLayer.ExpandToFill(mLayers);
		
		mWaypointLayer.SetParent(mLayers);
		mWaypointLayer.ExpandToFill(mLayers);

		mMugshotLayer.SetParent(mLayers);
		mMugshotLayer.ExpandToFill(mLayers);
		
		mSelectionLayer.SetParent(mLayers);
		mSelectionLayer.ExpandToFill(mLayers);

		mSelectionNode = new FUIButtonSelectionNode(Name + ".SelectionNode");
		mSelectionNode.SetParent(mSelectionLayer);

		mSelectionNode.AllowClearDuringUpdate = false;
		mSelectionNode.SelectedButtonScale = 1;
		mSelectionNode.UnselectedButtonForegroundColor = Color.white;
		mSelectionNode.UnselectedButtonLabelColor = Color.white;

		mMugshotNode.SetParent(mMugshotLayer);
		mMugshotA.SetParent(mMugshotNode);
		// The two mugshots sit at the left and right of the marker, each pulled inward by a sixth
		// of its width (about 10.7 units).
		mMugshotA.DockInside(mMugshotNode, InnerDock.MiddleLeft, MugshotSize, MugshotSize.x / 6, 0);
		mMugshotB.SetParent(mMugshotNode);
		mMugshotB.DockInside(mMugshotNode, InnerDock.MiddleRight, MugshotSize, -MugshotSize.x / 6, 0);

		// mMargin is readonly but may still be assigned here in the constructor; the larger value
		// applies only on iPhone X.
		mMargin = 16.0f;
		if (FApp.OnIPhoneX())
		{
			mMargin = 64.0f;
		}

		// Defaults derived from the 256 button: half size 128, and a marker offset of (0, 128).
		HalfButtonSize = ButtonSize / 2f;
		MarkerOffset = new Vector2(0f, HalfButtonSize.y);

		Modal = true;
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		// Fits a 16:9 area inside the screen. On a 2560x1080 screen (aspect 2.37) the height binds
		// and gives 1920x1080. On a 1024x768 screen (aspect 1.33) the width binds and gives
		// 1024x576.
		var requestedScreenSize = new Vector2(1920, 1080);
		float requestScreenAspectRatio = requestedScreenSize.x / requestedScreenSize.y;
        float currentAspectRatio = (float)Futile.Screen.Width / (float)Futile.Screen.Height;
		Vector2 scaledScreenSize = Vector2.zero;
		if (currentAspectRatio > requestScreenAspectRatio)
		{
			scaledScreenSize = new Vector2(requestedScreenSize.x * Futile.Screen.Height / requestedScreenSize.y, Futile.Screen.Height);
		}
		else
		{
			scaledScreenSize = new Vector2(Futile.Screen.Width, requestedScreenSize.y * Futile.Screen.Width / requestedScreenSize.x);
		}

		int closeButtonMargins = 24;

        mBlackout.DockInside(this, InnerDock.MiddleCenter, Futile.Screen.Size, 0f, 0f);
		mBackground.DockInside(this, InnerDock.MiddleCenter, scaledScreenSize, 0, 0);
		mMapTitle.DockInside(mBackground, InnerDock.BottomCenter, new Vector2(512.0f, 64.0f), 0.0f, -mMargin);

		// Old selectables are dropped here because RefreshMap below re-adds every location button.
		mSelectionNode.ClearSelectableNodes(true);

		mCloseButton.DockInside(mBackground, InnerDock.TopRight, new Vector2(48, 48), -closeButtonMargins, -closeButtonMargins);

		if (FInputManager.GamepadMode == true)
		{
			mCloseButton.Unparent();

			// Provisional selection; RefreshMap then moves it to the player's current location
			// when one is found.
			mSelectionNode.SetSelectedButton(0);
		}
		else
		{
			if (State == eState.Selection)
			{
				mCloseButton.SetParent(mBackground);
			}
			else
			{
				mCloseButton.Unparent();
			}

			mSelectionNode.ClearSelectedButton();
		}

		RefreshMap();
	}

	protected void GenerateTravelWaypoints()
	{
		// Only the selection screen previews paths. TravelAction depends on this running before it
		// switches to Travel.
		if (mState != eState.Selection)
		{
			return;
		}

		if (FInputManager.GamepadMode == true)
		{
			// In gamepad mode, the destination follows whichever button is highlighted.
			mCurrentDestinationNode = mSelectionNode.SelectedButton as FWorldMapItem;
		}

		for (int i = 0; i < mTravelNodes.Count; ++i)
		{
			FNode.Cleanup(mTravelNodes[i].Item1);
		}
		mTravelNodes.Clear();

		// With no location, no destination, or the same button for both, mTravelNodes stays empty.
		// MapTravelCoroutine then skips the animation.
		if (mCurrentLocationNode == null || mCurrentDestinationNode == null || mCurrentLocationNode == mCurrentDestinationNode)
		{
			return;
		}

		Vector2 start = mCurrentLocationNode.ProtoMapLocation.Position + HalfButtonSize;
		Vector2 delta = mCurrentDestinationNode.ProtoMapLocation.Position + HalfButtonSize - start;
		// Because waypointCount is at least 3, the path is either empty or has at least 4 sprites.
		int waypointCount = Mathf.Max(Mathf.FloorToInt(delta.magnitude / cDistPerWaypoint), cMinWaypoints);
		FSprite node;
		Vector2 noise;
		Vector2 position;
		// The loop is inclusive, so waypointCount + 1 sprites are created. t runs from 0 to 1,
		// with the ends exactly on the two button centers.
		for (int i = 0; i <= waypointCount; ++i)
		{
			// Compute our position in the straight path
			float t = (float)i / (float)waypointCount;

			// Add some noise
			noise = Vector2.zero;
			if (i > 0 && i < waypointCount) {
				noise = FUtil.RangeVector2(FRandom.Generic, -MaxWaypointNoise, MaxWaypointNoise);
			}

			// Compute our actual position
			position = start + (t * delta) + noise;

			// Create our waypoint
			node = new FSprite(cUntraveledWaypointIcon);
			// Subtracting the half size centers the 32x32 icon on the path position.
			node.DockInside(mWaypointLayer, InnerDock.MiddleCenter, WaypointSize, position - HalfWaypointSize);

			// Store our info
			mTravelNodes.Add(new FTuple<FSprite, Vector2>(node, position));
		}

		// Generate our timing stuff
		mTravelElapsedTime = 0.0f;
		mPerWaypointTravelTime = cDefaultWaypointTravelTime;
		// Example: 5 sprites × 0.25s = 1.25s, which is within range. 30 sprites would give 7.5s,
		// so the per-sprite time becomes 5/30 ≈ 0.167s.
		mTotalTravelTime = mTravelNodes.Count * mPerWaypointTravelTime;
		if (mTotalTravelTime < cMinTravelTime)
		{
			mPerWaypointTravelTime = cMinTravelTime / (float)mTravelNodes.Count;
			mTotalTravelTime = mPerWaypointTravelTime * mTravelNodes.Count;
		}
		else if (mTotalTravelTime > cMaxTravelTime)
		{
			mPerWaypointTravelTime = cMaxTravelTime / (float)mTravelNodes.Count;
			mTotalTravelTime = mPerWaypointTravelTime * mTravelNodes.Count;
		}

		mTravelWaypointIndex = 0;
		mTravelWaypointNextIndex = 1;
		mTravelWaypointLastIndex = mTravelNodes.Count - 1;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Starts the map music loop; the ?. skips this when there is no sound manager.
		FApp.SoundManager?.PlayMusic("MainMenuLoop", 0.25f, 0.25f, true, 0f);

		// These subscriptions are paired with the removals in HandleRemovedFromStage.
		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
		// Each change of highlighted button redraws the path preview.
		mSelectionNode.AddOnSelectedButtonIndexChanged(GenerateTravelWaypoints);

		OnInputModeChanged(FInputManager.GamepadMode);
		OnPromptArtChanged();

		string leftMugshot = cGenericMugshot;
		string rightMugshot = cGenericMugshot;

		// Close leaves the state at None, so reopening the page returns it to Selection.
		if (State == eState.None)
		{
			SetState(eState.Selection);
		}

		FWorld world = FApp.World;
		if (world != null)
		{
			// Paired with RequestResumeGame in HandleRemovedFromStage.
			world.RequestPauseGame(false);
			// Player slots 1 and 3 supply the left and right mugshots. The generic head is used
			// when a slot has no unit or no icon.
			var leftUnit = world.GetPlayer(1).ControlUnit;
			if (leftUnit != null && string.IsNullOrEmpty(leftUnit.ProtoUnit.DungeonMapIcon) == false)
			{
				leftMugshot = leftUnit.ProtoUnit.DungeonMapIcon;
			}
			var rightUnit = world.GetPlayer(3).ControlUnit;
			if (rightUnit != null && string.IsNullOrEmpty(rightUnit.ProtoUnit.DungeonMapIcon) == false)
			{
				rightMugshot = rightUnit.ProtoUnit.DungeonMapIcon;
			}
		}
		mMugshotA.SetSprite(leftMugshot);
		mMugshotB.SetSprite(rightMugshot);

		LayoutPage();

		// Delays gamepad selection briefly after opening the page.
		mSelectionNode.DelaySelection(0.3f);
		TransitionIn(mBackground);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
		mSelectionNode.RemoveOnSelectedButtonIndexChanged(GenerateTravelWaypoints);
		// Stops the looping traverse sound if the page leaves mid-trip.
		mTravelSound?.FadeOut(0.1f, true, true);
		mTravelSound = null;

		if (mapTravelCoroutine != null)
		{
			// Stopping the coroutine halts an unfinished trip before it reaches StartLocalGame.
			FGameUtil.StopCoroutine(mapTravelCoroutine);
		}

		if (FApp.World != null)
		{
			FApp.World.RequestResumeGame();
		}
	}

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);

		// Shows the world map tutorial only once; the flag is saved immediately.
		if (FApp.PlayerData.HaveSeenWorldMapNotif == false)
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("Tutorial.WorldMap.Title"), FLoc.GetString("Tutorial.WorldMap.1"));

			FApp.PlayerData.HaveSeenWorldMapNotif = true;
			FApp.PlayerData.Save();
		}
	}

	protected void OnInputModeChanged(bool gamepad)
	{
		LayoutPage();
	}

	protected void RefreshMap()
	{
		// Destroys the previous buttons because every refresh creates fresh ones.
		if (mMapNodes != null)
		{
			for (int i = 0; i < mMapNodes.Count; ++i)
			{
				FNode.Cleanup(mMapNodes[i]);
			}
		}
		mMapNodes.Clear();

		if (FMeta.WorldMapManager == null || FMeta.WorldMapManager.WorldMapLocations == null) { return; }

		// The context is passed to GetWorldMapInfo so each location can decide whether it appears.
		FContext context = null;
		if (FApp.World == null)
		{
			context = new FContext();
		}
		else
		{
			context = FApp.World.CreateContext();
		}

		if (context == null) { return; }

		int count = 0;
		int selected = -1;
		for (int i = 0; i < FMeta.WorldMapManager.WorldMapLocations.Count; ++i)
		{
			FProtoWorldMapLocation proto = FMeta.WorldMapManager.WorldMapLocations[i];

			if (proto == null) { continue; }

			string name = string.Empty;
			string mapToLoad = string.Empty;
			string worldMap = string.Empty;
			Vector2 buttonSize = Vector2.one;
			if (proto.GetWorldMapInfo(context, out name, out mapToLoad, out worldMap, out buttonSize) == false)
			{
				continue;
			}

			// Only the part of the name before the first dot is compared with the current world
			// name, so "A.B" matches world "A".
			var comp = name.Split('.');
			if (comp.Length < 1)
				return;
			var worldName = comp[0];
			var playerOn = FApp.World != null && FApp.World.WorldName == worldName;

			ButtonSize = buttonSize;
			HalfButtonSize = ButtonSize / 2f;
			MarkerOffset = new Vector2(0f, HalfButtonSize.y);
			// Tells the item whether its location lies in the left half of the background.
			var bLeft = (float)proto.Position.x < mBackground.Extents.width / 2;
			// The loop index is included in the node name so that generated names stay distinct.
			FWorldMapItem node = new FWorldMapItem(string.Format("{0}.MapLocation{1}.{2}", Name, i, name), playerOn, TravelAction, Close, bLeft);
			node.SetParent(mMapLayer);
			node.DockInside(mMapLayer, InnerDock.MiddleCenter, ButtonSize, proto.Position);

			// count is incremented for every node added here, so it matches the node's index in
			// the selection node.
			mSelectionNode.AddSelectableNode(node);

			node.SetProto(proto);

			mMapNodes.Add(node);

			if (playerOn == true)
			{
				selected = count;
				mCurrentLocationNode = node;
				// Places the mugshot marker above the button center of the player's current
				// location.
				mMugshotNode.DockInside(mMugshotLayer, InnerDock.MiddleCenter, MarkerSize, mCurrentLocationNode.ProtoMapLocation.Position + HalfButtonSize - HalfMarkerSize + MarkerOffset);
			}
			
			count++;
		}

		// Gamepad mode highlights the current location, or the first button if none matched; mouse
		// mode starts with nothing selected.
		if (FInputManager.GamepadMode == true)
		{
			if (mState == eState.Selection)
			{
				if (selected >= 0)
				{
					mSelectionNode.SetSelectedButton(selected);
				}
				else
				{
					mSelectionNode.SetSelectedButton(0);
				}
			}
			else
			{
				mSelectionNode.ClearSelectedButton();
			}
		}
		else
		{
			mSelectionNode.ClearSelectedButton();
		}

		RefreshQuestMarkers();
	}

	protected void RefreshQuestMarkers()
	{
		if (mMapNodes == null)
		{
			return;
		}

		foreach (var mapItem in mMapNodes)
		{
			// Every marker is cleared first, so only markers for the active quest remain
			// afterwards.
			mapItem.DisableQuestMarker();
		}

		FPlayerQuestManager playerQuestManager = null;
		if (FApp.PlayerMeta != null)
		{
			playerQuestManager = FApp.PlayerMeta.PlayerQuestManager;
		}

		if (playerQuestManager != null)
		{
			foreach (int questDBID in playerQuestManager.CurrentQuests)
			{
				FProtoQuest proto = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
				if (proto != null)
				{
					// Only the single active quest among the current quests places markers.
					if (playerQuestManager.IsTheActiveQuest(questDBID) == true)
					{
						foreach (var markerInfo in proto.WorldMapMarkerUnits)
						{
							if (markerInfo != null && string.IsNullOrEmpty(markerInfo.WorldName) == false)
							{
								FContext context = null;
								if (FApp.World == null)
								{
									context = new FContext();
								}
								else
								{
									context = FApp.World.CreateContext();
								}

								if (context == null) { continue; }

								// A marker appears only when its requirements pass in a fresh
								// context, and only on the location whose proto Name equals its
								// WorldName.
								if (markerInfo.CheckRequirements(context) == false) { continue; }

								FWorldMapItem mapItem = GetMapItemByName(markerInfo.WorldName);
								if (mapItem != null)
								{
									mapItem.EnableQuestMarker(proto.Errand);
								}
							}
						}
					}
				}
			}
		}
	}

    public FWorldMapItem GetMapItemByName(string name)
    {
        if (mMapNodes == null)
        {
            return null;
        }

		// Linear search that returns the first location whose proto Name matches, or null.
		foreach (var item in mMapNodes)
		{
			var pwmItem = item.ProtoMapLocation;

			// risky business, comparing sibling's names manually like this
			if (pwmItem != null && name == pwmItem.Name)
			{
				return item;
			}
		}

		return null;
	}

	protected void HandleBackButton(FUIButton button)
	{
		Close();
	}

	protected void Close()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Setting None blocks TravelAction and gamepad input while the page transitions out.
		SetState(eState.None);
		TransitionOut(mBackground);
	}

	protected FAudioHelper mTravelSound = null;
	protected Coroutine mapTravelCoroutine = null;
    protected FSlicedSprite mBlackout;
    protected FWorldMapItem mCurrentLocationNode;
    protected FWorldMapItem mCurrentDestinationNode;
    protected FUIButtonSelectionNode mSelectionNode;

    private IEnumerator MapTravelCoroutine(string mapToLoad, bool isEncounter, FPlayerStartParams startParams)
	{
        // Looping traverse sound, stopped after the walk or when the page is removed.
        mTravelSound = FApp.SoundManager?.PlaySoundSet("UIMap.Traverse", 1, 1, true);

        // A generated path always has at least 4 sprites, so this skips only the empty case.
        if (mTravelNodes.Count >= cMinWaypoints)
		{
			bool reachedEncounter = false;
			if (mTravelNodes.Count > 0)
			{
				mTravelNodes[0].Item1.SetSprite(cTraveledWaypointIcon);
				mTravelNodes[0].Item1.SetParent(mWaypointLayer);
			}

			while (mTravelElapsedTime < mTotalTravelTime)
			{
				// Travel time advances only while this page is on top, so a dialog opened over it
				// pauses the walk.
				if (IsTopPage == true)
				{
					mTravelElapsedTime += Time.deltaTime;
				}
				float overallTravelPercent = Mathf.Clamp01(mTravelElapsedTime / mTotalTravelTime);

				// Marks every waypoint whose fraction index/last has been passed, possibly several
				// in one long frame. With 5 sprites (last = 4), waypoint 2 is marked at 50% of the
				// total time.
				while (mTravelWaypointNextIndex < mTravelNodes.Count && overallTravelPercent >= (float)mTravelWaypointNextIndex / (float)mTravelWaypointLastIndex)
				{
					// During an encounter trip, the first waypoint crossed at or after the halfway
					// point gets the encounter icon and ends the walk there.
					reachedEncounter = isEncounter && State == eState.Travel && overallTravelPercent >= 0.5f;

					string newWaypointSprite = reachedEncounter ? cEncounterWaypointIcon : cTraveledWaypointIcon;

					mTravelNodes[mTravelWaypointNextIndex].Item1.SetSprite(newWaypointSprite);
					mTravelNodes[mTravelWaypointNextIndex].Item1.SetParent(mWaypointLayer);

					mTravelWaypointIndex++;
					mTravelWaypointNextIndex++;

					if (isEncounter && reachedEncounter)
					{
						break;
					}
				}

				// Lerp the mugshot between the last waypoint and the next waypoint
				if (mTravelWaypointNextIndex >= mTravelWaypointLastIndex)
				{
					// Hit the end of our waypoints, just dock it to the last waypoint
					mMugshotNode.DockInside(mMugshotLayer, InnerDock.MiddleCenter, MarkerSize, mTravelNodes[mTravelWaypointLastIndex].Item2 - HalfMarkerSize + MarkerOffset);
				}
				else
				{
					// Lerp it between the last waypoint we hit and the next waypoint to hit
					float lastWaypointTravelPercent = (float)mTravelWaypointIndex / (float)mTravelWaypointLastIndex;
					float nextWaypointTravelPercent = (float)mTravelWaypointNextIndex / (float)mTravelWaypointLastIndex;
					// Fraction of the current segment. With last = 4 and indices 1→2, an overall
					// progress of 37.5% gives (0.375 - 0.25) / 0.25 = 0.5, so the marker sits
					// midway.
					float waypointTravelPercent = Mathf.Clamp01((overallTravelPercent - lastWaypointTravelPercent) / (nextWaypointTravelPercent - lastWaypointTravelPercent));

					Vector2 markerPos = Vector2.Lerp(mTravelNodes[mTravelWaypointIndex].Item2, mTravelNodes[mTravelWaypointNextIndex].Item2, waypointTravelPercent);
					mMugshotNode.DockInside(mMugshotLayer, InnerDock.MiddleCenter, MarkerSize, markerPos - HalfMarkerSize + MarkerOffset);
				}

				// Leaves the walk with elapsed time and indices where they are;
				// TravelAfterEncounter later continues from them.
				if (isEncounter && reachedEncounter)
				{
					break;
				}

				yield return null;
			}

            mTravelSound?.FadeOut(0.1f, true, true);
            mTravelSound = null;

            if (isEncounter && reachedEncounter)
			{
				// Holds on the encounter icon for one second before loading.
				yield return new WaitForSeconds(1.0f);
			}
		}

        // Saves progress, then loads the requested map. This runs whether or not the walk was
        // animated.
        FApp.PlayerData.Save();
        FFateSaveGameManager.UpdateCurrentGame();
        FApp.DoPostLoadSave = true;

		FApp.StartLocalGame(mapToLoad, startParams);
	}

	protected void TravelAction(FWorldMapItem worldMapItem, string mapToLoad, bool isEncounter, FPlayerStartParams startParams)
	{
		// Travel is ignored during transitions and after Close.
		if (TransitionInInProgress == true || TransitionOutInProgress == true || State == eState.None)
		{
			return;
		}

		mCurrentDestinationNode = worldMapItem;
		// Must run before SetState(Travel), because GenerateTravelWaypoints returns early outside
		// Selection.
		GenerateTravelWaypoints();

        FApp.SoundManager?.PlaySoundSet("UIMap.Travel");

        SetState(eState.Travel);
        mapTravelCoroutine = FGameUtil.StartCoroutine(MapTravelCoroutine(mapToLoad, isEncounter, startParams));
	}

	protected void OnPromptArtChanged()
	{
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e == null) { return; }

		if (TransitionInInProgress == true || TransitionOutInProgress == true || State == eState.None)
		{
			return;
		}

		if (State == eState.Selection)
		{
			// UIMenu is consumed so it does nothing on this page; UICancel closes it.
			if (e.ConsumeMatchingGamepadEvent(this, FPlatformControl.UIMenu, true, true))
			{
				return;
			}
			else if (e.ConsumeMatchingGamepadEvent(this, FPlatformControl.UICancel, true, true))
			{
				Close();
				return;
			}
		}
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		UpdateHoverItem();
	}

	public void UpdateHoverItem()
	{
		// Mouse hover drives selection only outside gamepad mode.
		if (FInputManager.GamepadMode == true)
		{
			return;
		}

		if (mMapNodes == null)
		{
			return;
		}

		if (TransitionInInProgress == true || TransitionOutInProgress == true)
		{
			return;
		}

		Vector2 mousePosition = Futile.GetMousePosition();
		// Outside the collider the current selection is left unchanged.
		bool inBounds = mCollider.ContainsPoint(mousePosition);
		if (inBounds == true)
		{
			bool anyHovered = false;
			foreach (var item in mMapNodes)
			{
				// Outside Selection nothing counts as hovered, so every item is deselected and the
				// selection is cleared.
				bool isOver = State == eState.Selection && item.IsMouseOver();
				item.SetSelected(isOver);

				if (isOver == true && mSelectionNode != null)
				{
					anyHovered = true;

					mSelectionNode.SetSelectedButton(item);
					// Only the first hovered item is selected, and the remaining items keep their
					// previous highlight state.
					break;
				}
			}

			if (!anyHovered && mSelectionNode != null)
			{
				mSelectionNode.ClearSelectedButton();
			}
		}
	}
}
