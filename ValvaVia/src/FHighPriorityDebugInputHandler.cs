/*
 * Root input handler at a fixed priority of 40 that lets the backquote key toggle the debug
 * console on the HUD's debug page. Every other event kind is received and ignored.
 */
using System;
using UnityEngine;

public class FHighPriorityDebugInputHandler : FRootInputHandlerInterface
{
    private const int cRootInputHandlerPriority = 40;

    public int GetRootInputHandlerPriority()
    {
        return cRootInputHandlerPriority;
    }

    public string InputHandlerName
    {
        get
        {
            return "FHighPriorityDebugInputHandler";
        }
    }

    // Console will toggle when you press the backquote key.
    public void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.BackQuote))
        {
            FHUD hud = FApp.HUD;
            // Without a HUD or a debug page the key press does nothing.
            if (hud == null)
            {
                return;
            }
            FPageDebug debug = hud.PageDebug;
            debug?.ToggleConsole();
        }
    }

    /// <summary>
    /// The empty handlers mean this class reacts only to keys.
    /// </summary>
    public void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
    {
    }

    public void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
    {
    }

    public void HandleTouchEvent(float deltaTime, FTouch t)
    {
    }

    public void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
    }
}
