/*
 * Root input handler at priority 0 that ignores scroll, text, touch and gamepad input and reacts
 * to only one key. Pressing U toggles the world page's UI: it is turned off when shown and turned
 * back on when hidden.
 */
using UnityEngine;
using Rewired;

public class FLowPriorityDebugInputHandler : FRootInputHandlerInterface
{
    private const int cRootInputHandlerPriority = 0;

    public int GetRootInputHandlerPriority()
    {
        return cRootInputHandlerPriority;
    }

    public string InputHandlerName
    {
        get { return "FDebugInputHandler"; }
    }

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

    /// <summary>
    /// A matched U returns even when PageWorld is null, so the key is handled either way. Any other
    /// key falls through untouched.
    /// </summary>
    public void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }

        if (e.ConsumeMatchingKeyEvent(this, KeyCode.U))
        {
            if (FApp.PageWorld != null)
            {
                if (!FApp.PageWorld.HideUI)
                {
                    FApp.PageWorld.TurnOff(true);
                }
                else
                {
                    FApp.PageWorld.TurnOn();
                }
            }

            return;
        }
    }
}
