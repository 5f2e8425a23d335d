/*
 * Wraps one Rewired player. It tracks join state and picks which joystick maps are enabled, using
 * a stack of input map categories together with the current layout. Update compares the category
 * on top of the stack with the last one applied. It switches maps only when the two differ.
 * DisableInputMaps resets that record to -1, which forces the next Update to apply the maps again.
 * Unjoin can move player B's joystick to player A when A is not joined. GenerateGamepadEvents
 * turns each action's state this frame into events in PendingGamepadEvents. UpdateJoystick
 * reapplies maps when the first joystick's hardware type changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

public class FRewiredPlayer
{
    /// <summary>
    /// The category used whenever the stack is empty.
    /// </summary>
    private const int cDefaultInputMapCategoryID = 2;

    public int PlayerID { get; protected set; } = -1;
    public Rewired.Player RewiredPlayer { get; protected set; }
    public bool IsJoined { get; protected set; }
    /// <summary>
    /// Holds the last category applied by Update, or -1 when none is applied. Setting -1 makes the
    /// next Update switch maps again.
    /// </summary>
    public int PrevInputMapCategoryID = -1;
    public Guid PreviousJoystickGuid;
    /// <summary>
    /// Set only by Update. GenerateButtonEvent uses it to flag held buttons as initial on the frame
    /// the maps changed.
    /// </summary>
    public bool InputMapChangedThisUpdate;
    public bool JoystickGuidChanged;
    /// <summary>
    /// Events are appended in action order, one per active or just-released action.
    /// </summary>
    public Queue<FGamepadEvent> PendingGamepadEvents = new Queue<FGamepadEvent>();

	private int mLayoutID;
	private Stack<int> mInputMapCategoryStack = new Stack<int>();
	
    public int LayoutID
    {
        get { return mLayoutID; }
        // The setter ignores an unchanged value. Otherwise it clears the applied category and
        // calls Update at once, so the new layout's maps are enabled without waiting a frame.
        set
        {
            if (mLayoutID == value)
                return;

            mLayoutID = value;
            PrevInputMapCategoryID = -1;

            Update();
        }
    }

    public FRewiredPlayer(Rewired.Player player)
    {
        RewiredPlayer = player;
    }

    public void ClearInputMapCategoryStack()
    {
        mInputMapCategoryStack.Clear();
    }

    /// <summary>
    /// -1 is never pushed, so the stack only ever holds real category ids.
    /// </summary>
    public void AddInputMapCategoryToStack(int inputMapCategoryID)
    {
        if (inputMapCategoryID != -1)
            mInputMapCategoryStack.Push(inputMapCategoryID);
    }

    public void SetPlayerID(int playerID)
    {
        PlayerID = playerID;
    }

    /// <summary>
    /// Calling Join twice has no extra effect: the manager is told only on the change from unjoined
    /// to joined.
    /// </summary>
    public void Join()
    {
        if (IsJoined)
            return;

        IsJoined = true;

        if (RewiredPlayer == FInputManager.RewiredPlayerForHumanPlayerA)
            FInputManager.LogJoystickEvent("PlayerA.Join()");
        else
        if (RewiredPlayer == FInputManager.RewiredPlayerForHumanPlayerB)
            FInputManager.LogJoystickEvent("PlayerB.Join()");

        FInputManager.Instance.OnJoinStateChanged(this);
    }

    public void Unjoin()
    {
        // The maps are disabled before the joined check, so an already unjoined player still gets
        // its maps cleared.
        DisableInputMaps();

        if (!IsJoined)
            return;

        IsJoined = false;

        if (RewiredPlayer == FInputManager.RewiredPlayerForHumanPlayerA)
            FInputManager.LogJoystickEvent("PlayerA.Unjoin()");
        else
        if (RewiredPlayer == FInputManager.RewiredPlayerForHumanPlayerB)
            FInputManager.LogJoystickEvent("PlayerB.Unjoin()");

        // Check for Joystick Shuffling
        var PlayerA = FInputManager.RewiredPlayerForHumanPlayerA;
        var PlayerB = FInputManager.RewiredPlayerForHumanPlayerB;
        var fPlayerA = FInputManager.GetFRewiredPlayerFromRewiredPlayer(PlayerA);
        var fPlayerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer(PlayerB);

        // If A is not joined and B owns a joystick, B's first joystick goes to A and the remaining
        // joysticks are auto-assigned. The joined flags are then swapped directly rather than
        // through Join or Unjoin, so no extra join notifications fire for A or B. B's maps are
        // disabled.
        if (!fPlayerA.IsJoined && PlayerB.controllers.joystickCount > 0)
        {
            FInputManager.LogJoystickEvent("Do The Joystick Shuffle");
            var joystick = PlayerB.controllers.Joysticks[0];

            PlayerA.controllers.ClearControllersOfType<Joystick>();
            PlayerB.controllers.ClearControllersOfType<Joystick>();

            PlayerA.controllers.AddController(joystick, true);
            
            Rewired.ReInput.controllers.AutoAssignJoysticks();

            fPlayerB.IsJoined = false;
            fPlayerA.IsJoined = true;

            fPlayerB.DisableInputMaps();
        }

        FInputManager.Instance.OnJoinStateChanged(this);
    }

    /// <summary>
    /// Returns the top of the stack without removing it, or the default category when the stack is
    /// empty.
    /// </summary>
    public int GetInputMapCategoryID()
    {
        if (mInputMapCategoryStack.Count > 0)
            return mInputMapCategoryStack.Peek();

        return cDefaultInputMapCategoryID;
    }

    public void Update()
    {
        var mcID = GetInputMapCategoryID();
        var mapCategory = Rewired.ReInput.mapping.GetMapCategory(mcID);
        InputMapChangedThisUpdate = false;

        // Switches maps only for a category Rewired knows that differs from the last one applied.
        // For example, with 5 on top of the stack and a previous value of -1, the maps switch and
        // 5 is recorded; the next frame does nothing.
        if (mapCategory != null && mcID != PrevInputMapCategoryID)
        {
            InputMapChangedThisUpdate = true;

            DisableInputMaps();
            EnableInputMaps(mcID);

            PrevInputMapCategoryID = mcID;

            FInputManager.Instance.CheckGamepadModeAndPromptArtStuff();
        }
    }

    /// <summary>
    /// Only maps whose layout equals LayoutID and whose category is in the list are enabled. Maps
    /// from other layouts are left alone.
    /// </summary>
    public void EnableInputMaps(params int[] mapCategories)
    {
        foreach (var map in RewiredPlayer.controllers.maps.GetAllMaps())
        {
            if (map.layoutId == LayoutID && mapCategories.Contains(map.categoryId))
                map.enabled = true;
        }
    }

    /// <summary>
    /// Joystick maps are cleared and the defaults reloaded. Those in the current layout are then
    /// left disabled, and the applied category is reset so Update will enable them again.
    /// </summary>
    public void DisableInputMaps()
    {
        PrevInputMapCategoryID = -1;

        RewiredPlayer.controllers.maps.ClearMaps(ControllerType.Joystick, true);
        RewiredPlayer.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);

        foreach (var map in RewiredPlayer.controllers.maps.GetAllMaps())
        {
            if (map.layoutId == LayoutID)
                map.enabled = false;
        }
    }

    void EnqueueGamepadAxisEvent(Rewired.Player rwp, float val, int actionID, bool down, bool initial)
    {
        var evt = FGamepadEvent.CreateGamepadAxisEvent(rwp, val, actionID, down, initial);
        if (evt != null)
            PendingGamepadEvents.Enqueue(evt);
    }

    void EnqueueGamepadButtonEvent(Rewired.Player rwp, int actionID, bool down, bool initial)
    {
        var evt = FGamepadEvent.CreateGamepadButtonEvent(rwp, actionID, down, initial);
        if (evt != null)
            PendingGamepadEvents.Enqueue(evt);
    }

    void GenerateAxisEvent(InputAction a)
    {
        if (a == null)
            return;

        var axisValue = RewiredPlayer.GetAxis(a.id);
        var prevAxisValue = RewiredPlayer.GetAxisPrev(a.id);
        // Approximate comparison makes values very close to zero count as released.
        var axisActive = !Mathf.Approximately(axisValue, 0f);
        var prevAxisActive = !Mathf.Approximately(prevAxisValue, 0f);

        // Tracing an axis: moving from 0 to 0.7 sends down and initial. Moving from 0.7 to 0.8
        // sends down but not initial. Falling from 0.8 to 0 sends one event with value 0, down
        // false and initial true, and staying at 0 sends nothing.
        if (axisActive)
        {
            EnqueueGamepadAxisEvent(RewiredPlayer, axisValue, a.id, true, !prevAxisActive);
        }
        else
        if (prevAxisActive)
        {
            EnqueueGamepadAxisEvent(RewiredPlayer, 0f, a.id, false, true);
        }
    }

    void GenerateButtonEvent(InputAction a)
    {
        // A press frame takes the first branch, held frames the second, and the release frame the
        // third, so each frame yields at most one event per button.
        if (RewiredPlayer.GetButtonDown(a.id))
        {
            EnqueueGamepadButtonEvent(RewiredPlayer, a.id, true, true);
        }
        else
        if (RewiredPlayer.GetButton(a.id))
        {
            // A held button counts as initial only if the maps switched this update and the button
            // was not down in the previous frame.
            var initial = (InputMapChangedThisUpdate && !RewiredPlayer.GetButtonPrev(a.id));
            EnqueueGamepadButtonEvent(RewiredPlayer, a.id, true, initial);
        }
        else
        if (RewiredPlayer.GetButtonUp(a.id))
        {
            EnqueueGamepadButtonEvent(RewiredPlayer, a.id, false, true);
        }
    }

    public void GenerateGamepadEvents()
    {
        // Only Axis and Button actions produce events; any other action type is skipped.
        var actions = Rewired.ReInput.mapping.Actions;

        for (int i = 0; i < actions.Count; i++)
        {
            if (actions[i].type == Rewired.InputActionType.Axis)
                GenerateAxisEvent(actions[i]);
            else
            if (actions[i].type == Rewired.InputActionType.Button)
                GenerateButtonEvent(actions[i]);
        }
    }

    /// <summary>
    /// Guid.Empty stands for no joystick. Unplugging the only joystick, or plugging one in,
    /// therefore also counts as a change.
    /// </summary>
    public void UpdateJoystick()
    {
        JoystickGuidChanged = false;
        Guid joystickGuid = Guid.Empty;

        if (RewiredPlayer.controllers.joystickCount > 0)
            joystickGuid = RewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid;

        if (joystickGuid != PreviousJoystickGuid)
        {
            PreviousJoystickGuid = joystickGuid;
            OnJoystickGuidChanged(joystickGuid);
            JoystickGuidChanged = true;
        }
    }

    /// <summary>
    /// Reapplies the maps for the current category; the new guid itself is not used.
    /// </summary>
    void OnJoystickGuidChanged(Guid newGuid)
    {
        var mcID = GetInputMapCategoryID();

        DisableInputMaps();
        EnableInputMaps(mcID);
    }
}
