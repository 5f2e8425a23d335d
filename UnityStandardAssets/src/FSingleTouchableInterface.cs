/*
 * Contract for an object that follows one touch through its began, moved, ended and canceled
 * stages and can also take extra touches, which it signals through WantAdditionalTouches.
 */
using UnityEngine;

public interface FSingleTouchableInterface
{
    /// <summary>
    /// Returns a bool, and ignoreTouchable defaults to null when it is omitted.
    /// </summary>
    bool HandleSingleTouchBegan(FTouch touch, FSingleTouchableInterface ignoreTouchable = null);

    void HandleSingleTouchMoved(FTouch touch);

    void HandleSingleTouchEnded(FTouch touch);

    void HandleSingleTouchCanceled(FTouch touch);

    void HandleAdditionalTouch(FTouch touch);

    string LogName
    {
        get;
    }

    FNode SingleTouchableNode
    {
        get;
    }

    bool WantAdditionalTouches
    {
        get;
    }
}
