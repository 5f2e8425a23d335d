/*
 * Collects keyboard, text, scroll-wheel, mouse and touch input from Unity, and gamepad input from
 * Rewired through two FRewiredPlayer wrappers, and holds it in queues. Each Update then hands
 * every queued event to the registered root input handlers in priority order, stopping at the
 * handler that consumes it. Between filling and draining the queues, it decides from what they
 * hold whether the game is in gamepad or mouse mode, drops events that don't fit that mode, and
 * fires static mode, prompt-art, input-map, join and controller events. It also resolves glyphs
 * and controller sprites for an action by passing the active joystick's binding through a
 * controller database loaded from XML in Awake. It runs single-touch capture and tests whether a
 * collider is the topmost one under the mouse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Rewired;

//! @brief  Delegate type for handling single touch touchables.
public delegate void SingleTouchableActionDelegate(FTouch touch);

/// <summary>
/// Only one component is expected. Instance points at the last one to run Awake, and the player
/// list, events and GamepadMode are static, so every instance shares them.
/// </summary>
public class FInputManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake. The keyboard glyph, loc-string and hotkey lookups read the controller
	/// database through this reference rather than through the object they are called on.
	/// </summary>
	public static FInputManager Instance = null;
	/// <summary>
	/// Radius as a fraction of full stick travel. With 0.25, the inner quarter of deflection reads
	/// as zero once it passes through RadialDeadzoneFilter.
	/// </summary>
	public const float cAnalogAxisDeadzone = 0.25f;
	public const float cDefaultGamepadMoveDeadzone = cAnalogAxisDeadzone;
	/// <summary>
	/// The touchable that owns the single touch. ProcessSingleTouch sets it when a Began touch is
	/// accepted and clears it on Ended or Canceled, so only one touchable holds the touch at a
	/// time.
	/// </summary>
	private FSingleTouchableInterface mTheSingleTouchable;
	/// <summary>
	/// Fired with the touch after the owning touchable has handled an Ended or Canceled phase.
	/// </summary>
	private FWeakEvent<FTouch> mSingleTouchEndedAction = new FWeakEvent<FTouch>();
	/// <summary>
	/// OnGUI, the touch API and the injected key events add to these queues between frames, and
	/// Update empties them, so an event waits here until the next Update.
	/// </summary>
	private Queue<FTouch> mPendingTouchEvents = new Queue<FTouch>();
	private Queue<FKeyEvent> mPendingKeyEvents = new Queue<FKeyEvent>();
	private Queue<FTextEntryEvent> mPendingTextEntryEvents = new Queue<FTextEntryEvent>();
	private Queue<FScrollWheelEvent> mPendingScrollWheelEvents = new Queue<FScrollWheelEvent>();
	public static bool GamePause { get; protected set; } = false;
	public ControllerDatabase mControllerDB = new ControllerDatabase();
	/// <summary>
	/// Once sorted, higher GetRootInputHandlerPriority values sit first. Register and unregister
	/// only set mInputHandlersDirty, and the sort runs at the start of the next Update.
	/// </summary>
	private List<FRootInputHandlerInterface> mInputHandlers = new List<FRootInputHandlerInterface>();
	private bool mInputHandlersDirty;
	bool mInputModeDirty = true; //! @brief Input mode is tracked, not calculated dynamically on each Update
	/// <summary>
	/// These static events are shared by every instance. CheckGamepadModeAndPromptArtStuff fires
	/// the mode and prompt-art events, Update fires the input-map event, and the join and
	/// controller events are fired from the join-state and controller callbacks.
	/// </summary>
	protected static FWeakEvent<bool> mOnInputModeChanged = new FWeakEvent<bool>();
	protected static FWeakEvent mOnPromptArtChanged = new FWeakEvent();
	protected static FWeakEvent<Rewired.Player, InputMapCategory> mOnInputMapChanged = new FWeakEvent<Rewired.Player, InputMapCategory>();
	protected static FWeakEvent mOnJoinStateChanged = new FWeakEvent();
	protected static FWeakEvent mOnControllerChanged = new FWeakEvent();
	/// <summary>
	/// Awake adds the wrapper for Rewired player 0 at index 0 and the one for player 1 at index 1.
	/// SetControllerLayout and SetAllControllerLayouts index this list.
	/// </summary>
	public static List<FRewiredPlayer> RewiredPlayers = new List<FRewiredPlayer>();
	/// <summary>
	/// Maps the current GamepadMode to whether the game is paused. It is set through
	/// SetCheckPausedFunc and read in Update and whenever the mode changes.
	/// </summary>
	protected static Func<bool, bool> mCheckPausedFunc;
	/// <summary>
	/// Mouse position from the previous Update. Update compares it with the current position to
	/// decide whether to show the cursor again while in gamepad mode.
	/// </summary>
	Vector3 mLastRawMousePosition = Vector3.zero;

	/// <summary>
	/// Integer key codes that OnGUI has seen go down and not yet come up. OnGUI uses this set to
	/// tell a first press from a repeat, and IsKeyDown reads it.
	/// </summary>
	HashSet<int> mKeyDownStatus = new HashSet<int>();
	//! @brief  Singleton accessor for the FTouchManager - This is a singleton in the sense that there's only one native touch system.
	public FSingleTouchableInterface TheSingleTouchable {
		get {
			return mTheSingleTouchable;
		} set {
			mTheSingleTouchable = value;
		}
	}

	/// <summary>
	/// Changed only in CalculateGamepadMode, and every change there is followed by
	/// CheckGamepadModeAndPromptArtStuff, so listeners and GamePause stay in step with it.
	/// </summary>
	public static bool GamepadMode {
		get;
		protected set;
	}

	/// <summary>
	/// Setting the flag is enough; SortDirtyRootInputHandlers re-sorts the list before the next
	/// dispatch.
	/// </summary>
	public void MarkInputHandlersDirty()
	{
		mInputHandlersDirty = true;
	}

	public static Player RewiredPlayerForHumanPlayerA
	{
		// Rewired player id 0, which Awake wraps as the first FRewiredPlayer and
		// CalculateGamepadMode uses to seed the mode.
		get { return ReInput.players.GetPlayer(0); }
	}

	public static Player RewiredPlayerForHumanPlayerB
	{
		get { return ReInput.players.GetPlayer(1); }
	}

	/// <summary>
	/// Marks the mode dirty so the first Update sets GamepadMode from player 0's joystick count,
	/// then subscribes to Rewired controller events, creates the two player wrappers and loads the
	/// controller database.
	/// </summary>
	protected void Awake()
	{
		Instance = this;

		mInputModeDirty = true;
		UnityEngine.Input.multiTouchEnabled = true;

		ReInput.ControllerConnectedEvent += OnControllerConnected;
		ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
		ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;

		int inputActionCount = 1;
		int? temp = ReInput.mapping.Actions.Max(a => a.id);
		if (temp != null && temp > inputActionCount)
			inputActionCount = (int)temp;

		AddOnInputMapChanged(HandleInputMapChanged);

		// The two wrappers are created in this order, so list positions 0 and 1 match Rewired ids
		// 0 and 1.
		FRewiredPlayer humanPlayer1 = new FRewiredPlayer(RewiredPlayerForHumanPlayerA);
		FRewiredPlayer humanPlayer2 = new FRewiredPlayer(RewiredPlayerForHumanPlayerB);
		RewiredPlayers.Add(humanPlayer1);
		RewiredPlayers.Add(humanPlayer2);

		if (FConfigCore.ForceProController)
		{
			//! @note We need a little hack here to force the Pro Controller for handholding during initial review process.
			mControllerDB.InitializeFromXML("Data/ControllerDatabaseForceProController");
		}
		else
		{
			mControllerDB.InitializeFromXML("Data/ControllerDatabase");
		}
	}

	//! @brief Used for debugging who disabled/unjoined/reenabled/rejoined
	public static void LogJoystickEvent(string info)
	{
	}

	/// <summary>
	/// After a connection, joins player 0 only when player 0 has a joystick and player 1 has none,
	/// then notifies controller listeners.
	/// </summary>
	private void OnControllerConnected(ControllerStatusChangedEventArgs args)
	{
		LogJoystickEvent("OnControllerConnected " + args.name);

		//! @brief Join the first player when only the first player has a controller
		Player player0 = RewiredPlayerForHumanPlayerA;
		Player player1 = RewiredPlayerForHumanPlayerB;
		// For example, with joystick counts of 1 and 0 player 0 joins, with 1 and 1 nobody is
		// joined here, and with 0 and 1 nobody is joined either.
		if(player0.controllers.joystickCount > 0 && player1.controllers.joystickCount == 0)
		{
			FRewiredPlayer igplayer = GetFRewiredPlayerFromRewiredPlayer(player0);
			if(igplayer != null) igplayer.Join();
		}

		OnControllerChanged();
	}

	private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
	{
		LogJoystickEvent("OnControllerDisconnected " + args.name);
		OnControllerChanged();
	}

	public void OnJoinStateChanged(FRewiredPlayer frwp)
	{
		LogJoystickEvent("OnJoinStateChanged");
		mOnJoinStateChanged.Fire();
	}

	public void OnControllerChanged()
	{
		LogJoystickEvent("OnControllerChanged");
		mOnControllerChanged.Fire();
	}

	/// <summary>
	/// Runs before Rewired finishes the disconnect, while the joystick's assignment to a player can
	/// still be queried.
	/// </summary>
	private void OnControllerPreDisconnect(ControllerStatusChangedEventArgs args)
	{
		LogJoystickEvent("OnControllerPreDisconnect " + args.name);

		//! @brief Unjoin the player on this controller when he disconnects
		if (args.controllerType == ControllerType.Joystick)
		{
			bool controller0 = ReInput.controllers.IsJoystickAssignedToPlayer(args.controllerId, 0);
			bool controller1 = ReInput.controllers.IsJoystickAssignedToPlayer(args.controllerId, 1);

			Player player0 = RewiredPlayerForHumanPlayerA;
			Player player1 = RewiredPlayerForHumanPlayerB;

			FRewiredPlayer fplayer0 = GetFRewiredPlayerFromRewiredPlayer(player0);
			FRewiredPlayer fplayer1 = GetFRewiredPlayerFromRewiredPlayer(player1);

			// Because of the else-if, at most one player is unjoined. If the joystick were
			// assigned to both players, only player 0 would be unjoined.
			if (controller0 && fplayer0 != null)
			{
				fplayer0.Unjoin();
			}
			else if (controller1 && fplayer1 != null)
			{
				fplayer1.Unjoin();
			}
		}
	}

	/// <summary>
	/// Unsubscribes the handlers added in Awake so Rewired stops calling into a destroyed
	/// component.
	/// </summary>
	private void OnDestroy()
	{
		ReInput.ControllerConnectedEvent -= OnControllerConnected;
		ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
		ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnect;
	}

	public static void ClearInputMapCategoryStacks()
	{
		foreach (FRewiredPlayer frp in RewiredPlayers)
		{
			frp.ClearInputMapCategoryStack();
		}
	}

	/// <summary>
	/// Linear search by reference over RewiredPlayers. Returns null for a null argument or for a
	/// player with no wrapper.
	/// </summary>
	public static FRewiredPlayer GetFRewiredPlayerFromRewiredPlayer(Player rewiredPlayer)
	{
		if (rewiredPlayer == null)
		{
			return null;
		}

		foreach (FRewiredPlayer frp in RewiredPlayers)
		{
			if (frp.RewiredPlayer == rewiredPlayer)
			{
				return frp;
			}
		}

		return null;
	}

	/// <summary>
	/// Same search as GetFRewiredPlayerFromRewiredPlayer, but returns the wrapper's PlayerID, or -1
	/// when the argument is null or has no wrapper.
	/// </summary>
	public static int GetPlayerIDFromRewiredPlayer(Player rewiredPlayer)
	{
		if (rewiredPlayer == null)
		{
			return -1;
		}

		foreach (FRewiredPlayer frp in RewiredPlayers)
		{
			if (frp.RewiredPlayer == rewiredPlayer)
			{
				return frp.PlayerID;
			}
		}

		return -1;
	}

	protected void HandleInputMapChanged(Player rwp, InputMapCategory newMapCategoryForPlayer)
	{
		if (rwp != null)
		{
		}
	}

	public void ShowControllerApplet()
	{
	}

	/// <summary>
	/// OnGUI can run several times per frame. Each call only converts the current GUI event into a
	/// queued key, text, scroll or touch event, and Update dispatches them later.
	/// </summary>
	public void OnGUI()
	{
		Event e = Event.current;

		if (e.isKey)
		{
			int uKeyCode = (int)e.keyCode;
			bool wasKeyDown = mKeyDownStatus.Contains(uKeyCode);

			if (e.keyCode != KeyCode.None)
			{
				bool isDown = e.type == EventType.KeyDown;
				// True on a state change. A first press (down, not previously down) and a release
				// (up, previously down) give true; an OS key repeat (down, already down) gives
				// false.
				bool isHeldByChoice = isDown != wasKeyDown;

				FKeyEvent keyEvent = FKeyEvent.CreateKeyEvent(e, isDown, isHeldByChoice);
				mPendingKeyEvents.Enqueue(keyEvent);

				if (isDown)
				{
					// Keeping this set current is what lets the next event for the same key be
					// recognised as a repeat or a release.
					mKeyDownStatus.Add(uKeyCode);
				}
				else
				{
					mKeyDownStatus.Remove(uKeyCode);
				}
			}

			// Text is queued only on a first press, so repeats of a key whose code is tracked
			// don't type again. Character events whose keyCode is None look up code 0, which is
			// never added to the set, so they are queued every time.
			if (e.character != '\0' && e.type == EventType.KeyDown && wasKeyDown == false)
			{
				FTextEntryEvent textEntryEvent = FTextEntryEvent.CreateTextEntryEvent(e);
				mPendingTextEntryEvents.Enqueue(textEntryEvent);
			}
		}
		else if (e.isScrollWheel)
		{
			FScrollWheelEvent scrollWheelEvent = FScrollWheelEvent.CreateScrollWheelEvent(e);
			mPendingScrollWheelEvents.Enqueue(scrollWheelEvent);
		}
		else if (e.isMouse && e.type != EventType.MouseEnterWindow && e.type != EventType.MouseLeaveWindow)
		{
			// Screen-space offset of the root container. For example, OriginX 0.5 and PixelWidth
			// 1920 give x = -960. The z component carries 1 / DisplayScale for CreateTouchEvent
			// rather than a depth.
			Vector3 rootContainerOrigin = new Vector3();
			rootContainerOrigin.x = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
			rootContainerOrigin.y = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;
			rootContainerOrigin.z = 1.0f / Futile.DisplayScale;
			FTouch touch = FTouch.CreateTouchEvent(e, rootContainerOrigin);

			// CreateTouchEvent may return null, and such events are dropped rather than queued.
			if (touch != null)
			{
				mPendingTouchEvents.Enqueue(touch);
			}
		}
	}

	//! @brief Use the best controller for this player.
	public Controller GetActiveController(Player rwp)
	{
		if (rwp == null)
			return null;

		Player.ControllerHelper controllers = rwp.controllers;

		// 1. check for last active
		Controller lastActive = rwp.controllers.GetLastActiveController();
		// The last active controller may be the keyboard or mouse. Callers that cast the result to
		// Joystick then take their no-joystick fallback path.
		if (lastActive != null)
			return lastActive;
			
		// 2. check for joystick
		if (controllers.joystickCount > 0)
			return controllers.Joysticks[0];

		// 3. check for keyboard
		if (rwp.controllers.hasKeyboard)
			return controllers.Keyboard;

		return null;
	}

	/// <summary>
	/// Finds the database entry for the controller element bound to actionID. The binding comes
	/// from the active joystick's maps, or else from the default-GUID joystick map for the player's
	/// map category and layout. Returns null at the first missing piece.
	/// </summary>
	private ControllerElementInfo GetControllerElementInfo(int actionID, Player rwp, int overrideCategory = -1)
	{
		if (rwp == null)
		{
			return null;
		}

		Joystick joystick = GetActiveController(rwp) as Joystick;
		ActionElementMap actionElementMap = null;

		Guid guid = Guid.Empty;
		// A null joystick covers both "no controller" and "active controller is not a joystick",
		// such as the keyboard.
		if (joystick == null)
		{
			guid = sDefaultControllerGuid;
			if (guid == Guid.Empty)
			{
				return null;
			}

			FRewiredPlayer frp = GetFRewiredPlayerFromRewiredPlayer(rwp);

			if (frp == null)
			{
				return null;
			}

			int inputMapCategoryID = frp.GetInputMapCategoryID();

			// The override replaces the player's current category only for this lookup, for
			// example to show the glyph for a menu category while gameplay maps are active.
			if (overrideCategory != -1)
			{
				inputMapCategoryID = overrideCategory;
			}

			JoystickMap jsMap = ReInput.mapping.GetJoystickMapInstance(guid, inputMapCategoryID, frp.LayoutID);
			if (jsMap == null)
			{
				return null;
			}

			actionElementMap = jsMap.GetFirstElementMapWithAction(actionID);
			if(actionElementMap == null)
			{
				//! @brief Some actions have the same binding on the joystick in every layout
				actionElementMap = jsMap.GetFirstElementMapWithAction(actionID, false);
			}
		}
		else
		{
			guid = joystick.hardwareTypeGuid;
			// The lookup runs first with the flag true and then again with false, so a binding the
			// first pass skips is still found.
			actionElementMap = rwp.controllers.maps.GetFirstElementMapWithAction(joystick, actionID, true);
			if (actionElementMap == null)
			{
				actionElementMap = rwp.controllers.maps.GetFirstElementMapWithAction(joystick, actionID, false);
			}
		}

		if (actionElementMap == null)
		{
			return null;
		}

		// The database is keyed by hardware type GUID, so every pad of the same model shares its
		// element info.
		ControllerInfo controllerInfo = mControllerDB.GetControllerInfoFromGuid(guid);

		if (controllerInfo == null)
		{
			return null;
		}

		return controllerInfo.GetElementInfo(actionElementMap.elementIdentifierId);
	}

	/// <summary>
	/// Returns the glyph file name for the element bound to actionID, or "BlackSquare.png" when
	/// there is no element info or its Glyph is empty.
	/// </summary>
	public string GetGlyph(int actionID, Player rwp, int overrideCategory = -1)
	{
		string returnVal = "BlackSquare.png";

		ControllerElementInfo cei = GetControllerElementInfo(actionID, rwp, overrideCategory);
		if (cei != null && !string.IsNullOrEmpty(cei.Glyph))
		{
			returnVal = cei.Glyph ?? "BlackSquare.png";
		}

		return returnVal;
	}

	public string GetKeyboardGlyph(string actionName)
	{
		int id = ReInput.mapping.GetActionId(actionName);
		return GetKeyboardGlyph(id);
	}

	/// <summary>
	/// Keyboard glyphs come from a per-action alias table in the controller database rather than
	/// from Rewired maps. Returns null when the action has no alias.
	/// </summary>
	public string GetKeyboardGlyph(int actionID)
	{
		return FInputManager.Instance.mControllerDB.mActionToGlyphAlias.Get(actionID, null);
	}

	/// <summary>
	/// Same alias-table lookup as GetKeyboardGlyph, returning null when the action has no
	/// localisation key.
	/// </summary>
	public string GetKeyboardLocString(int actionID)
	{
		return FInputManager.Instance.mControllerDB.mActionToLocStringAlias.Get(actionID, null);
	}

	public string GetKeyboardLocString(string actionName)
	{
		int id = ReInput.mapping.GetActionId(actionName);
		return FInputManager.Instance.mControllerDB.mActionToLocStringAlias.Get(id, null);
	}

	/// <summary>
	/// Returns the hotkey alias for the action, or null when none is listed.
	/// </summary>
	public string GetKeyboardHotkey(int actionID)
	{
		return FInputManager.Instance.mControllerDB.mActionToHotkeyAlias.Get(actionID, null);
	}

	public string GetKeyboardHotkey(string actionName)
	{
		int id = ReInput.mapping.GetActionId(actionName);
		return FInputManager.Instance.mControllerDB.mActionToHotkeyAlias.Get(id, null);
	}

	public string GetGlyph(string actionName, Player rwp, int overrideCategory = -1)
    {
		int id = ReInput.mapping.GetActionId(actionName);
		return GetGlyph(id, rwp, overrideCategory);
	}

	/// <summary>
	/// Same as GetGlyph but reads SmallGlyph, with no category override.
	/// </summary>
	public string GetSmallGlyph(int actionID, Player rwp)
	{
		string returnVal = "BlackSquare.png";

		ControllerElementInfo cei = GetControllerElementInfo(actionID, rwp);
		if (cei != null && !string.IsNullOrEmpty(cei.SmallGlyph))
		{
			returnVal = cei.SmallGlyph ?? "BlackSquare.png";
		}

		return returnVal;
	}

	public string GetSmallGlyph(string actionName, Player rwp)
	{
		int id = ReInput.mapping.GetActionId(actionName);
		return GetSmallGlyph(id, rwp);
	}

	/// <summary>
	/// Starts from the database's default prompt sprite and keeps it when the element has no
	/// PromptSprite name or when that name resolves to no sprite.
	/// </summary>
	public Sprite GetPromptSpriteGlyph(int actionID, Player rwp)
	{
		Sprite returnVal = mControllerDB.DefaultPromptSprite;

		ControllerElementInfo cei = GetControllerElementInfo(actionID, rwp);
		if (cei != null && !string.IsNullOrEmpty(cei.PromptSprite))
		{
			returnVal = mControllerDB.GetPromptSprite(cei.PromptSprite) ?? mControllerDB.DefaultPromptSprite;
		}

		return returnVal;
	}

	public Sprite GetSecondaryPromptSpriteGlyph(int actionID, Player rwp)
	{
		// The primary prompt sprite stays as the result unless the element names a secondary
		// sprite. A secondary name that doesn't resolve gives the default sprite rather than the
		// primary one.
		Sprite returnVal = GetPromptSpriteGlyph(actionID, rwp);
		ControllerElementInfo cei = GetControllerElementInfo(actionID, rwp);
		if (cei != null && !string.IsNullOrEmpty(cei.SecondaryPromptSprite))
		{
			returnVal = mControllerDB.GetPromptSprite(cei.SecondaryPromptSprite) ?? mControllerDB.DefaultPromptSprite;
		}

		return returnVal;
	}

	/// <summary>
	/// Picks the hardware GUID the same way as GetControllerElementInfo and returns the database's
	/// menu-button sprite for it. Every failure gives "ButtonMenu.png".
	/// </summary>
	public string GetMenuButtonSprite(Player rwp)
	{
		Joystick joystick = GetActiveController(rwp) as Joystick;

		Guid guid = Guid.Empty;
		if (joystick == null)
		{
			if (sDefaultControllerGuid == Guid.Empty)
			{
				return "ButtonMenu.png";
			}

			guid = sDefaultControllerGuid;
		}
		else
		{
			guid = joystick.hardwareTypeGuid;
		}

		ControllerInfo controllerInfo = mControllerDB.GetControllerInfoFromGuid(guid);

		if (controllerInfo != null && !string.IsNullOrEmpty(controllerInfo.MenuButtonSprite))
		{
			return controllerInfo.MenuButtonSprite;
        }

        return "ButtonMenu.png";
	}

	/// <summary>
	/// Same GUID selection as GetMenuButtonSprite; every failure gives "ButtonClose.png".
	/// </summary>
	public string GetCloseButtonSprite(Player rwp)
	{
		Joystick joystick = GetActiveController(rwp) as Joystick;

		Guid guid = Guid.Empty;
		if (joystick == null)
		{
			if (sDefaultControllerGuid == Guid.Empty)
			{
				return "ButtonClose.png";
			}

			guid = sDefaultControllerGuid;
		}
		else
		{
			guid = joystick.hardwareTypeGuid;
		}

		ControllerInfo controllerInfo = mControllerDB.GetControllerInfoFromGuid(guid);

		if (controllerInfo != null && !string.IsNullOrEmpty(controllerInfo.CloseButtonSprite))
		{
			return controllerInfo.CloseButtonSprite;
		}

		return "ButtonClose.png";
	}

	/// <summary>
	/// Same GUID selection; falls back to "BlackSquare.png".
	/// </summary>
	public string GetControllerSprite(Player rwp)
	{
		Joystick joystick = GetActiveController(rwp) as Joystick;

		Guid guid = Guid.Empty;
		if (joystick == null)
		{
			if (sDefaultControllerGuid == Guid.Empty)
			{
				return "BlackSquare.png";
			}

			guid = sDefaultControllerGuid;
		}
		else
		{
			guid = joystick.hardwareTypeGuid;
		}

		ControllerInfo controllerInfo = mControllerDB.GetControllerInfoFromGuid(guid);

		if (controllerInfo != null && !string.IsNullOrEmpty(controllerInfo.ControllerSprite))
		{
			return controllerInfo.ControllerSprite;
		}

		return "BlackSquare.png";
	}

	/// <summary>
	/// Same GUID selection; falls back to "BlackSquare.png" when no D-pad sprite is listed.
	/// </summary>
	public string GetDPadSprite(Player rwp)
	{
		Joystick joystick = GetActiveController(rwp) as Joystick;

		Guid guid = Guid.Empty;
		if (joystick == null)
		{
			if (sDefaultControllerGuid == Guid.Empty)
			{
				return "BlackSquare.png";
			}

			guid = sDefaultControllerGuid;
		}
		else
		{
			guid = joystick.hardwareTypeGuid;
		}

		ControllerInfo controllerInfo = mControllerDB.GetControllerInfoFromGuid(guid);

		if (controllerInfo != null && !string.IsNullOrEmpty(controllerInfo.DPadSprite))
		{
			return controllerInfo.DPadSprite;
		}

		return "BlackSquare.png";
	}

	/// <summary>
	/// Same GUID selection; returns an empty string when no name is known.
	/// </summary>
	public string GetControllerName(Player rwp)
	{
		Joystick joystick = GetActiveController(rwp) as Joystick;

		Guid guid = Guid.Empty;
		if (joystick == null)
		{
			if (sDefaultControllerGuid == Guid.Empty)
			{
				return string.Empty;
			}

			guid = sDefaultControllerGuid;
		}
		else
		{
			guid = joystick.hardwareTypeGuid;
		}

		ControllerInfo controllerInfo = mControllerDB.GetControllerInfoFromGuid(guid);

		if (controllerInfo != null && !string.IsNullOrEmpty(controllerInfo.Name))
		{
			return controllerInfo.Name;
		}

		return string.Empty;
	}

	//! @brief  The following are a series of functions which take the raw axis for each joystick axis and process it to determine which direction the player intends with their input.
	public static Vector2 RadialDeadzoneFilter(Vector2 xy, float deadzone)
	{
		// Rescales the stick so the deadzone edge maps to 0 and full travel maps to 1. With
		// deadzone 0.25, (0.625, 0) has magnitude 0.625 and becomes (0.375 / 0.75) = (0.5, 0).
		Vector2 sample = (xy.magnitude <= deadzone)
				? Vector2.zero
				: xy.normalized * (xy.magnitude - deadzone) / (1f - deadzone);
		if (FUtil.Approximately(sample, Vector2.zero))  { return Vector2.zero; }
		// Clamping caps diagonal overshoot. (1, 1) has magnitude 1.414, which rescales to 1.55 and
		// is clamped to 1, giving about (0.707, 0.707).
		float mag2 = Mathf.Clamp01(Mathf.Sqrt(sample.x * sample.x + sample.y * sample.y));
		float angle2 = Mathf.Atan2(sample.y, sample.x);
		sample.x = mag2 * Mathf.Cos(angle2);
		sample.y = mag2 * Mathf.Sin(angle2);
		return sample;
	}

	public enum InputDir
	{
		None,
		Right,
		UpRight,
		Up,
		UpLeft,
		Left,
		DownLeft,
		Down,
		DownRight
	}

	/// <summary>
	/// Wraps the angle into [0, 2π), then splits it into eight sectors of π/4, each centred on its
	/// direction. For example, π/2 gives bucket 4, which is Up, and -π/4 wraps to 7π/4, giving
	/// bucket 14, which is DownRight.
	/// </summary>
	public static InputDir RadiansToInputDir(float angle)
	{
		float twoPi = Mathf.PI * 2.0f;
		while(angle < 0.0f)
		{
			angle += twoPi;
		}

		while(angle >= twoPi)
		{
			angle -= twoPi;
		}

		float eighth = Mathf.PI / 8.0f;
		float bucket = angle / eighth;
		// Buckets count sixteenths of the circle, so each direction covers two of them. Right
		// takes the two that straddle 0, bucket 15 and above or below 1.
		if(bucket >= 1.0f && bucket < 3.0f)
		{
			return InputDir.UpRight;
		}
		else if(bucket >= 3.0f && bucket < 5.0f)
		{
			return InputDir.Up;
		}
		else if(bucket >= 5.0f && bucket < 7.0f)
		{
			return InputDir.UpLeft;
		}
		else if(bucket >= 7.0f && bucket < 9.0f)
		{
			return InputDir.Left;
		}
		else if(bucket >= 9.0f && bucket < 11.0f)
		{
			return InputDir.DownLeft;
		}
		else if(bucket >= 11.0f && bucket < 13.0f)
		{
			return InputDir.Down;
		}
		else if(bucket >= 13.0f && bucket < 15.0f)
		{
			return InputDir.DownRight;
		}
		else if(bucket >= 15.0f || bucket < 1.0f)
		{
			return InputDir.Right;
		}
		else
		{
			// Reached only when no comparison holds, which happens for a NaN angle, so NaN yields
			// None.
			return InputDir.None;
		}
	}

	/// <summary>
	/// Same filter as the two-argument form, also reporting the eight-way direction of the filtered
	/// stick, or None inside the deadzone.
	/// </summary>
	public static Vector2 RadialDeadzoneFilter(Vector2 xy, float deadzone, out InputDir outDir)
	{
		Vector2 sample = (xy.magnitude <= deadzone)
				? Vector2.zero
				: xy.normalized * (xy.magnitude - deadzone) / (1f - deadzone);
		if(FUtil.Approximately(sample, Vector2.zero))
		{
			outDir = InputDir.None;
			return Vector2.zero;
		}

		float mag2 = Mathf.Clamp01(Mathf.Sqrt(sample.x * sample.x + sample.y * sample.y));
		float angle2 = Mathf.Atan2(sample.y, sample.x);
		outDir = RadiansToInputDir(angle2);
		sample.x = mag2 * Mathf.Cos(angle2);
		sample.y = mag2 * Mathf.Sin(angle2);
		return sample;
	}

	/// <summary>
	/// Same filter, also returning the clamped magnitude in [0, 1], or 0 inside the deadzone.
	/// </summary>
	public static Vector2 RadialDeadzoneFilter(Vector2 xy, float deadzone, out float outMag)
	{
		Vector2 sample = (xy.magnitude <= deadzone)
				? Vector2.zero
				: xy.normalized * (xy.magnitude - deadzone) / (1f - deadzone);
		if (FUtil.Approximately(sample, Vector2.zero)) {
			outMag = 0.0f;
			return Vector2.zero;
		}
		
		float mag2 = Mathf.Clamp01(Mathf.Sqrt(sample.x * sample.x + sample.y * sample.y));
		float angle2 = Mathf.Atan2(sample.y, sample.x);
		sample.x = mag2 * Mathf.Cos(angle2);
		sample.y = mag2 * Mathf.Sin(angle2);
		outMag = mag2;
		return sample;
	}

	/// <summary>
	/// Same filter, also returning the magnitude and the Atan2 angle in radians in (-π, π]; both
	/// are 0 inside the deadzone.
	/// </summary>
	public static Vector2 RadialDeadzoneFilter(Vector2 xy, float deadzone, out float outMag, out float outAngle)
	{
		Vector2 sample = (xy.magnitude <= deadzone)
				? Vector2.zero
				: xy.normalized * (xy.magnitude - deadzone) / (1f - deadzone);
		
		if (FUtil.Approximately(sample, Vector2.zero)) {
			outMag = 0.0f;
			outAngle = 0.0f;
			return Vector2.zero;
		}

		float mag2 = Mathf.Clamp01(Mathf.Sqrt(sample.x * sample.x + sample.y * sample.y));
		float angle2 = Mathf.Atan2(sample.y, sample.x);
		sample.x = mag2 * Mathf.Cos(angle2);
		sample.y = mag2 * Mathf.Sin(angle2);
		outMag = mag2;
		outAngle = angle2;
		return sample;
	}

	public void AddSingleTouchEndedAction(Action<FTouch> action)
	{
		mSingleTouchEndedAction.AddHandler(action);
	}

	public void RemoveSingleTouchEndedAction (Action<FTouch> action)
	{
		mSingleTouchEndedAction.RemoveHandler(action);
	}

	/// <summary>
	/// Removing before adding keeps a handler in the list at most once. The list is re-sorted
	/// before the next dispatch.
	/// </summary>
	public void RegisterInputHandler(FRootInputHandlerInterface handler)
	{
		if (handler == null)
		{
			return;
		}

		mInputHandlers.Remove(handler);
		mInputHandlers.Add(handler);
		MarkInputHandlersDirty();
	}

	public void UnregisterInputHandler(FRootInputHandlerInterface handler)
	{
		if (handler == null)
		{
			return;
		}

		mInputHandlers.Remove(handler);
		MarkInputHandlersDirty();
	}

	/// <summary>
	/// Sorts in descending priority; for example, priorities 5 and 10 come out as 10 then 5.
	/// List.Sort is unstable, so handlers with equal priority have no guaranteed relative order.
	/// </summary>
	int CompareRootInputHandlers(FRootInputHandlerInterface a, FRootInputHandlerInterface b)
	{
		int lhs = a.GetRootInputHandlerPriority();
		int rhs = b.GetRootInputHandlerPriority();

		//! @note We have more urgent handlers at the front of the array.
		if (lhs < rhs)
		{
			return 1;
		}
		else if (lhs > rhs)
		{
			return -1;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Offers the event to each handler from the highest priority down and stops at the first one
	/// that marks it Consumed. The handler count is read once before the loop.
	/// </summary>
	private void RouteKeyEventToRootHandlers(float deltaTime, FKeyEvent e)
	{
		int handlerCount = mInputHandlers.Count;

		for (int i = 0; i < handlerCount; i++)
		{
			mInputHandlers[i].HandleKeyEvent(deltaTime, e);
			if (e.Consumed)
			{
				break;
			}
		}
	}

	private void RouteTextEntryEventToRootHandlers(float deltaTime, FTextEntryEvent e)
	{
		int handlerCount = mInputHandlers.Count;

		for (int i = 0; i < handlerCount; i++)
		{
			mInputHandlers[i].HandleTextEntryEvent(deltaTime, e);
			if (e.Consumed)
			{
				break;
			}
		}
	}

	private void RouteScrollWheelEventToRootHandlers(float deltaTime, FScrollWheelEvent e)
	{
		int handlerCount = mInputHandlers.Count;

		for (int i = 0; i < handlerCount; i++)
		{
			mInputHandlers[i].HandleScrollWheelEvent(deltaTime, e);
			if (e.Consumed)
			{
				break;
			}
		}
	}

	private void RouteTouchEventToRootHandlers(float deltaTime, FTouch t)
	{
		int handlerCount = mInputHandlers.Count;

		for (int i = 0; i < handlerCount; i++)
		{
			mInputHandlers[i].HandleTouchEvent(deltaTime, t);
			if (t.Consumed)
			{
				break;
			}
		}
	}

	private void RouteGamepadEventToRootHandlers(float deltaTime, FGamepadEvent e)
	{
		int handlerCount = mInputHandlers.Count;

		for (int i = 0; i < handlerCount; i++)
		{
			mInputHandlers[i].HandleGamepadEvent(deltaTime, e);
			if (e.Consumed)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Adds key events for left and right Shift and for mouse buttons 2 to 6, which OnGUI doesn't
	/// receive. Each frame sends a release, a first press, or a held event with the last flag
	/// false.
	/// </summary>
	void InjectMissingKeyEventsThanksUnity()
	{
		// Thank you unity for not passing us left/right shift events on the PC
		// meaning we have to come up with a special hack


		// Basically if we detect an up or a down thats not natively signified by unity
		// then inject the fake event into the queue
		if (UnityEngine.Input.GetKeyUp(KeyCode.LeftShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.LeftShift, EventModifiers.None, false, true));
		}
		else if (UnityEngine.Input.GetKeyDown(KeyCode.LeftShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.LeftShift, EventModifiers.None, true, true));
		}
        else if (UnityEngine.Input.GetKey(KeyCode.LeftShift))
        {
            mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.LeftShift, EventModifiers.None, true, false));
        }

        if (UnityEngine.Input.GetKeyUp(KeyCode.RightShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.RightShift, EventModifiers.None, false, true));
		}
		else if (UnityEngine.Input.GetKeyDown(KeyCode.RightShift))
		{
			mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.RightShift, EventModifiers.None, true, true));
		}
        else if (UnityEngine.Input.GetKey(KeyCode.RightShift))
        {
            mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.RightShift, EventModifiers.None, true, false));
        }

        // Mouse0 + i maps button index i to its KeyCode, so i = 2 gives Mouse2. Buttons 0 and 1
        // are left to OnGUI's mouse events, which become touches.
        for(int i = 2; i < 7; ++i)
		{
			if(UnityEngine.Input.GetMouseButtonUp(i))
			{
				mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.Mouse0 + i, EventModifiers.None, false, true));
			}
			else if(UnityEngine.Input.GetMouseButtonDown(i))
			{
				mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.Mouse0 + i, EventModifiers.None, true, true));
			}
            else if (UnityEngine.Input.GetMouseButton(i))
            {
                mPendingKeyEvents.Enqueue(FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.Mouse0 + i, EventModifiers.None, true, false));
            }
        }
    }

	/// <summary>
	/// Converts each active touch from Unity's touch API into an FTouch, using the same
	/// root-container offset as OnGUI's mouse path.
	/// </summary>
	void GenerateTouchesFromInputSystem()
	{
		Vector3 rootContainerOrigin = new Vector3();
		rootContainerOrigin.x = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
		rootContainerOrigin.y = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;
		rootContainerOrigin.z = 1.0f / Futile.DisplayScale;

		for (int i = 0; i < UnityEngine.Input.touchCount; ++i)
		{
			FTouch touch = FTouch.CreateTouchEvent(UnityEngine.Input.GetTouch(i), rootContainerOrigin);

			if (touch != null)
			{
				mPendingTouchEvents.Enqueue(touch);
			}
		}
	}

	/// <summary>
	/// Any player whose joystick GUID changed marks the input mode dirty. CalculateGamepadMode,
	/// later in the same Update, then resets the mode from player 0's joystick count.
	/// </summary>
	void UpdateJoysticks()
	{
		foreach (FRewiredPlayer frwp in RewiredPlayers)
		{
			frwp.UpdateJoystick();

			if (frwp.JoystickGuidChanged)
			{
				mInputModeDirty = true;
			}
		}
	}

	void GenerateGamepadEvents()
	{
		foreach (FRewiredPlayer frwp in RewiredPlayers)
		{
			frwp.GenerateGamepadEvents();
		}
	}

	/// <summary>
	/// The order matters. Player updates come first so input-map changes are reported, and the
	/// queues are filled before CalculateGamepadMode reads them. The mode is decided before
	/// ClearEventsForWrongMode drops events, and only then are the queues dispatched.
	/// </summary>
	void Update()
	{
		float deltaTime = Time.deltaTime;

		foreach (FRewiredPlayer frewiredPlayer in RewiredPlayers)
		{
			frewiredPlayer.Update();
		}

		foreach (FRewiredPlayer frewiredPlayer in RewiredPlayers)
		{
			if (frewiredPlayer.InputMapChangedThisUpdate == true)
			{
				// PrevInputMapCategoryID is passed as the map category to mOnInputMapChanged
				// listeners.
				InputMapCategory newMap = ReInput.mapping.GetMapCategory(frewiredPlayer.PrevInputMapCategoryID);
				mOnInputMapChanged.Fire(frewiredPlayer.RewiredPlayer, newMap);
			}
		}

		if (mCheckPausedFunc != null)
		{
			// this passes a mapping of isGamepadMode => should be paused so we don't pause accidentally due to mouse bounce
            GamePause = mCheckPausedFunc(GamepadMode);
		}

		SortDirtyRootInputHandlers();
		InjectMissingKeyEventsThanksUnity();
		UpdateJoysticks();
		GenerateGamepadEvents();
		GenerateTouchesFromInputSystem();
		CalculateGamepadMode();
		ClearEventsForWrongMode();

		while (mPendingKeyEvents.Count > 0)
		{
			FKeyEvent keyEvent = mPendingKeyEvents.Dequeue();
			RouteKeyEventToRootHandlers(deltaTime, keyEvent);
		}

		while (mPendingTextEntryEvents.Count > 0)
		{
			FTextEntryEvent textEntryEvent = mPendingTextEntryEvents.Dequeue();
			RouteTextEntryEventToRootHandlers(deltaTime, textEntryEvent);
		}

		while (mPendingScrollWheelEvents.Count > 0)
		{
			FScrollWheelEvent scrollWheelEvent = mPendingScrollWheelEvents.Dequeue();
			RouteScrollWheelEventToRootHandlers(deltaTime, scrollWheelEvent);
		}

		// Counted before the gamepad queues are drained; the cursor check below uses it.
		int gamepadEventCount = 0;

		foreach(FRewiredPlayer frwp in RewiredPlayers)
		{
			gamepadEventCount += frwp.PendingGamepadEvents.Count;

			while (frwp.PendingGamepadEvents.Count > 0)
			{
				FGamepadEvent gamepadEvent = frwp.PendingGamepadEvents.Dequeue();
				RouteGamepadEventToRootHandlers(deltaTime, gamepadEvent);
			}
		}

		while (mPendingTouchEvents.Count > 0)
		{
			FTouch touch = mPendingTouchEvents.Dequeue();
			RouteTouchEventToRootHandlers(deltaTime, touch);
		}

		Vector3 rawMousePosition = FUtil.mousePosition;
		// In gamepad mode a mouse move larger than the configured threshold shows the cursor
		// again, but only in a frame with no gamepad events. The mode itself doesn't change until
		// a touch or scroll event arrives.
		if (GamepadMode && UnityEngine.Input.mousePresent && gamepadEventCount == 0 && !FCursor.IsVisible && Vector3.Distance(mLastRawMousePosition, rawMousePosition) > FConfigCore.MouseMoveShowCursorThreshold)
		{
			FCursor.SetVisible(true);
		}
		mLastRawMousePosition = rawMousePosition;
	}

	/// <summary>
	/// Gamepad mode drops pending scroll and touch events. Mouse mode drops every player's pending
	/// gamepad events. Key and text events pass in both modes.
	/// </summary>
	void ClearEventsForWrongMode()
	{
		if (GamepadMode)
		{
			mPendingScrollWheelEvents.Clear();
			mPendingTouchEvents.Clear();
		}
		else
		{
			// In mouse mode, there shouldn't be any gamepad events
			// But there could be some from earlier frames when the mode was set
			// incorrectly. So we just clear out the pending gamepad events to
			// prevent them from being fired
			foreach (FRewiredPlayer frwp in RewiredPlayers)
			{
				frwp.PendingGamepadEvents.Clear();
			}
		}
	}

	void SortDirtyRootInputHandlers()
	{
		if (mInputHandlersDirty)
		{
			mInputHandlers.Sort(CompareRootInputHandlers);
			mInputHandlersDirty = false;
		}
	}

	/// <summary>
	/// True if any pending event is a first button press or an axis pushed past 0.7 either way. For
	/// example, an axis value of -0.8 counts, while 0.7 exactly doesn't.
	/// </summary>
	bool ContainsInitialButtonPressOrMaxAxis(FRewiredPlayer frwp)
	{
		if (frwp == null)
		{
			return false;
		}

		foreach (FGamepadEvent gamepadEvent in frwp.PendingGamepadEvents)
		{
			// Gamepad mode is activated if...

			// ...any initial button is pressed (including the D-Pad)
			if (gamepadEvent.Type == FGamepadEvent.GamepadEventType.Button && gamepadEvent.Down && gamepadEvent.Initial)
			{
				return true;
			}

			// ...or any axis is set to full up or full down, regardless of directionality
			if (gamepadEvent.Type == FGamepadEvent.GamepadEventType.Axis && gamepadEvent.Down && Mathf.Abs(gamepadEvent.Val) > 0.7f)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A dirty mode is recomputed from player 0's joystick count, and no events are inspected that
	/// frame. Otherwise a strong gamepad event switches to gamepad mode, and a pending touch or
	/// scroll event with a mouse present switches to mouse mode. Keyboard events never change the
	/// mode.
	/// </summary>
	void CalculateGamepadMode()
	{
		if (mInputModeDirty)
		{
			mInputModeDirty = false;

			Player player0 = RewiredPlayerForHumanPlayerA;
			if (player0 == null)
			{
				return;
			}

			GamepadMode = player0.controllers.joystickCount > 0;
			CheckGamepadModeAndPromptArtStuff();
			return;
		}

		bool foundStateChangingButtonPressedOrAxisAtMax = false;

		foreach (FRewiredPlayer frwp in RewiredPlayers)
		{
			// The || short-circuits, so players after the first match are not scanned.
			foundStateChangingButtonPressedOrAxisAtMax = foundStateChangingButtonPressedOrAxisAtMax || ContainsInitialButtonPressOrMaxAxis(frwp);
		}

		if (foundStateChangingButtonPressedOrAxisAtMax)
		{
			if (GamepadMode == false)
			{
				GamepadMode = true;
				CheckGamepadModeAndPromptArtStuff();
			}
			else
			{
				// Shouldn't really ever have the cursor visible in this situation but just in case
				if (FCursor.IsVisible && FConfigCore.HideCursorInGamepadMode)
				{
					FCursor.SetVisible(false);
				}
			}
		}
		else if (UnityEngine.Input.mousePresent)
		{
			if (mPendingTouchEvents.Count > 0 || mPendingScrollWheelEvents.Count > 0)
			{
				if (GamepadMode == true)
				{
					GamepadMode = false;
					CheckGamepadModeAndPromptArtStuff();
				}
			}
		}
	}

	protected void FireOnInputModeChanged()
	{
		mOnInputModeChanged.Fire(GamepadMode);
	}

	/// <summary>
	/// Recomputes GamePause for the new mode, then fires the mode-changed event with the current
	/// GamepadMode and the prompt-art event so that glyphs are refreshed.
	/// </summary>
	public void CheckGamepadModeAndPromptArtStuff()
	{
		if (mCheckPausedFunc != null)
		{
			GamePause = mCheckPausedFunc(GamepadMode);
		}

		if (mOnInputModeChanged != null)
		{
			FireOnInputModeChanged();
		}

		if (mOnPromptArtChanged != null)
		{
			mOnPromptArtChanged.Fire();
		}
	}

	/// <summary>
	/// Moves the single-touch capture through the touch's phases. Touches with a nonzero finger id
	/// are offered to the current owner, if it wants them, and Began lets a candidate claim the
	/// touch. Ended and Canceled notify the owner and clear it, and other phases are forwarded as
	/// moves. inProgressTouchable reports who holds the touch after this call.
	/// </summary>
	public void ProcessSingleTouch(FTouch touch, FSingleTouchableInterface singleTouchableToProcess, ref FSingleTouchableInterface inProgressTouchable, FSingleTouchableInterface ignoreMe = null, FNode requiredAncestor = null, bool setSingleTouchable = true)
	{
		if (touch.FingerID != 0)
		{
			if (mTheSingleTouchable != null && mTheSingleTouchable.WantAdditionalTouches)
			{
				mTheSingleTouchable.HandleAdditionalTouch(touch);
				inProgressTouchable = mTheSingleTouchable;
			}
			else
			{
				inProgressTouchable = null;
			}

			touch.Consume(mTheSingleTouchable);
		}
		else if (touch.Phase == TouchPhase.Began)
		{
			FSingleTouchableInterface singleTouchableCandidate = singleTouchableToProcess;
			// The candidate must exist and not be ignoreMe. When requiredAncestor is given, its
			// node must also sit under that ancestor.
			if ((singleTouchableCandidate != null) && (singleTouchableCandidate != ignoreMe) && ((requiredAncestor == null) || ((singleTouchableCandidate.SingleTouchableNode != null) && singleTouchableCandidate.SingleTouchableNode.HasParentInHierarchy(requiredAncestor))))
			{
				if (singleTouchableCandidate.HandleSingleTouchBegan(touch, ignoreMe))
				{
					// With setSingleTouchable false, the caller learns of the capture through
					// inProgressTouchable while the manager's owner stays unchanged.
					if (setSingleTouchable)
					{
						mTheSingleTouchable = singleTouchableCandidate;
					}
					inProgressTouchable = singleTouchableCandidate;
					touch.Consume(mTheSingleTouchable);
				}
			}
		}
		else if (touch.Phase == TouchPhase.Ended)
		{
			// Both ends clear the owner and fire mSingleTouchEndedAction, even for a cancel. An
			// owner equal to ignoreMe is cleared without being notified.
			if ((mTheSingleTouchable != null) && (mTheSingleTouchable != ignoreMe)) // Support Ended for ignoreMe
			{
				mTheSingleTouchable.HandleSingleTouchEnded(touch);
				mSingleTouchEndedAction.Fire(touch);
			}
			mTheSingleTouchable = null;
			inProgressTouchable = null;
			touch.Consume(mTheSingleTouchable);
		}
		else if (touch.Phase == TouchPhase.Canceled)
		{
			if ((mTheSingleTouchable != null) && (mTheSingleTouchable != ignoreMe)) // Support Canceled for ignoreMe
			{
				mTheSingleTouchable.HandleSingleTouchCanceled(touch);
				mSingleTouchEndedAction.Fire(touch);
			}
			mTheSingleTouchable = null;
			inProgressTouchable = null;
			touch.Consume(mTheSingleTouchable);
		}
		else
		{
			// Moved, Stationary and any other phase go to HandleSingleTouchMoved, and
			// inProgressTouchable keeps pointing at the current owner.
			if ((mTheSingleTouchable != null) && (mTheSingleTouchable != ignoreMe))
			{
				mTheSingleTouchable.HandleSingleTouchMoved(touch);
			}
			inProgressTouchable = mTheSingleTouchable;
			touch.Consume(mTheSingleTouchable);
		}
	}

	/// <summary>
	/// True only if a mouse is present, the collider is enabled, contains the mouse point, and no
	/// other blocking collider above it in the scene tree also contains the point.
	/// </summary>
	public bool TestColliderTouchAtCurrentMousePosition(FUICollider collider, bool childrenCanBlock = false)
	{
		if (collider == null)
		{
			return false;
		}

		if (!UnityEngine.Input.mousePresent)
		{
			return false;
		}

		if (collider.Enabled == false)
		{
			return false;
		}

		Vector2 mousePos = Futile.GetMousePosition();

		if (!collider.ContainsPoint(mousePos))
		{
			return false;
		}

		// A null result means the walk from the root met neither the target nor a blocker, and
		// that counts as false.
		bool? result = RecurseTestCollidersProcessTouch(Futile.Root, collider, mousePos, childrenCanBlock);

		if (result.HasValue && result.Value)
		{
			return true;
		}

		return false;
	}
    /// <summary>
    /// Three-valued depth-first walk. True means the target was reached first, false means a
    /// blocker was found first, and null means keep searching. Children are visited from the last
    /// index to the first, and before the node itself, so later and deeper nodes win.
    /// </summary>
    private bool? RecurseTestCollidersProcessTouch(FNode n, FUICollider collider, Vector2 mousePos, bool childrenCanBlock)
    {
		// A null child ends the whole search with false rather than being skipped.
		if(n == null)
		{
			return false;
		}

		if(collider == null)
		{
			return false;
		}

		for (int i = n.GetChildCount() - 1; i >= 0; i--)
        {
			bool? result = RecurseTestCollidersProcessTouch(n.GetChildAt(i), collider, mousePos, childrenCanBlock);
			if (result.HasValue)
			{
				return result.Value;
			}
        }

        if(!(n is FUICollider))
		{
            return null;
		}

		FUICollider nAsCollider = (FUICollider)n;
        
        if(nAsCollider == collider)
		{
            return true;
		}
        
        if(nAsCollider.Enabled == false)
		{
            return null;
        }
        
        // Disabled and pass-through colliders never block.
        if(nAsCollider.PassThrough == true)
		{
			return null;
        }

        if(nAsCollider.ContainsPoint(mousePos))
        {
            // When childrenCanBlock is false, colliders that sit under the target's parent are
            // ignored; this covers the target's siblings and their subtrees, including the
            // target's own children. Any other collider containing the point blocks the target.
            if(!childrenCanBlock && nAsCollider.HasParentInHierarchy(collider.Parent))
                return null;
            else
                return false;
        }

        return null;
    }

    ///////////////////////////////////
    // DEBUG/DIAGNOSTIC INFO
    ///////////////////////////////////

    public static string DumpRewiredInfo(Player rp)
    {
        // Each call clears and reuses the one static builder, so the returned string must be taken
        // before the next call to this method or to AppendJoystickInfo.
        StringBuilder sb = mStringBuilder;
        sb.Length = 0;
        sb.AppendFormat("REWIRED INPUT - GamepadMode: {0}\n", GamepadMode);

        if(rp == null)
        {
            mStringBuilder.AppendFormat("NO PLAYER DETECTED\n");
            return sb.ToString();
        }

        foreach(ControllerMap map in rp.controllers.maps.GetAllMaps())
        {
            int id = map.id;
            bool enabled = map.enabled;
            string name = ReInput.mapping.GetMapCategory(map.categoryId).name;
            sb.AppendFormat("  Map: ID={0}, Enabled={1}, Name={2}\n", id, enabled, name);
        }
        sb.AppendLine("");
        sb.AppendFormat("Rewired Player: ID:{0}, Name:{1}, DescriptiveName:{2}, IsPlaying:{3}\n", rp.id, rp.name, rp.descriptiveName, rp.isPlaying);
        sb.AppendFormat("Joystick Count: {0}\n", rp.controllers.joystickCount);
        sb.AppendFormat("Custom Controller Count: {0}\n", rp.controllers.customControllerCount);
        sb.AppendFormat("Keyboard Assigned: {0}\n", rp.controllers.hasKeyboard);
        sb.AppendFormat("Mouse Assigned: {0}\n\n", rp.controllers.hasMouse);


        // Joystick entries are numbered from 1 in the output while the loop index starts at 0.
        for(int i = 0; i < rp.controllers.joystickCount; ++i)
        {
            AppendJoystickInfo(rp.controllers.Joysticks[i], i);
        }

        return mStringBuilder.ToString();
    }

    static void AppendJoystickInfo(Joystick js, int index)
    {
        if(js == null)
        {
            return;
        }

        mStringBuilder.AppendFormat("Joystick #{0}\n", index + 1);
        mStringBuilder.AppendFormat("  ID: {0}, Name: {1}, Type: {2}, IsConnected: {3}, SupportsVibration: {4}\n", js.id, js.name, js.type, js.isConnected, js.supportsVibration);
        mStringBuilder.AppendFormat("  HardwareName: {0}\n", js.hardwareName);
        mStringBuilder.AppendFormat("  HardwareIdentifier: {0}\n", js.hardwareIdentifier);
        mStringBuilder.AppendFormat("  HardwareTypeGuid: {0}\n", js.hardwareTypeGuid);
        mStringBuilder.AppendFormat("  DeviceInstanceGuid: {0}\n", js.deviceInstanceGuid);
        mStringBuilder.AppendFormat("  ButtonCount: {0}\n", js.buttonCount);
        for(int i = 0; i < js.buttonCount; ++i)
        {
            Controller.Button btn = js.Buttons[i];
            mStringBuilder.Append(string.Format("    Btn#{0}, ID:{1}, Name:{2}, EID:{3}, Val:{4}, PVal:{5}, DP:{6}, TDn:{7}, TUp:{8}\n", i + 1, btn.id, btn.name, btn.elementIdentifier.name, btn.value, btn.valuePrev, btn.doublePressedAndHeld, btn.timePressed, btn.timeUnpressed));
        }
    }

    /// <summary>
    /// Starts with 1024 characters of capacity and grows as needed.
    /// </summary>
    private static StringBuilder mStringBuilder = new StringBuilder(1024);
    public static readonly Guid sDefaultControllerGuid = Guid.Empty;

    ////////////////////////////////
    // KEYBOARD PASSTHROUGH METHODS
    ///////////////////////////////
    public bool IsKeyDown(KeyCode keyCode)
    {
        // Reflects only the key events OnGUI has seen, not the injected Shift or mouse-button
        // events.
        return mKeyDownStatus.Contains((int)keyCode);
    }

    public static void AddOnInputModeChanged(Action<bool> v)
    {
        mOnInputModeChanged.AddHandler(v);
    }

    public static void RemoveOnInputModeChanged(Action<bool> v)
    {
        mOnInputModeChanged.RemoveHandler(v);
    }

    /// <summary>
    /// Replaces any earlier function. Passing null stops GamePause from being updated.
    /// </summary>
    public static void SetCheckPausedFunc(Func<bool, bool> f)
    {
        mCheckPausedFunc = f;
    }

    public static void AddOnPromptArtChanged(Action v)
    {
        mOnPromptArtChanged.AddHandler(v);
    }

    public static void RemoveOnPromptArtChanged(Action v)
    {
        mOnPromptArtChanged.RemoveHandler(v);
    }

    public static void AddOnInputMapChanged(Action<Player, InputMapCategory> v)
    {
        mOnInputMapChanged.AddHandler(v);
    }

    public static void RemoveOnInputMapChanged(Action<Player, InputMapCategory> v)
    {
        mOnInputMapChanged.RemoveHandler(v);
    }

    public static void AddOnJoinStateChanged(Action v)
    {
        mOnJoinStateChanged.AddHandler(v);
    }

    public static void RemoveOnJoinStateChanged(Action v)
    {
        mOnJoinStateChanged.RemoveHandler(v);
    }

    public static void AddOnControllerChanged(Action v)
    {
        mOnControllerChanged.AddHandler(v);
    }

    public static void RemoveOnControllerChanged(Action v)
    {
        mOnControllerChanged.RemoveHandler(v);
    }

    /// <summary>
    /// playerID indexes RewiredPlayers, not Rewired's ids, and out-of-range values are ignored.
    /// GetControllerElementInfo uses the layout when it reads the default joystick map.
    /// </summary>
    public static void SetControllerLayout(int playerID, int layoutID)
    {
        if(playerID < 0 || playerID >= RewiredPlayers.Count)
        {
            return;
        }

        RewiredPlayers[playerID].LayoutID = layoutID;
    }

    /// <summary>
    /// Applies the same layout to every wrapped player.
    /// </summary>
    public static void SetAllControllerLayouts(int layoutID)
    {
        for(int i = 0; i < RewiredPlayers.Count; i++)
        {
            RewiredPlayers[i].LayoutID = layoutID;
        }
    }
}
