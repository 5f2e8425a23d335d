using System;
using UnityEngine;

/// <summary>
///  A FEntityActionDesc is an FEntity action and the parameters it'll be run with.  Never scripted viz FBuildingActionDesc but
///  instead fully production-driven
/// </summary>
public class FEntityActionDesc
{
    /// <summary>
    ///  The node to apply the action to
    /// </summary>
    public FNode Node { get; set; }

    /// <summary>
    ///  The action itself to perform
    /// </summary>
    public FEntityAction Action { get; set; }

    /// <summary>
    ///  The time passage to wait until performing the action from the start point of when .Start() is called on the event
    /// </summary>
    public float Delay { get; set; }

    /// <summary>
    ///  A simple wrapper to allow .Start() to call the underlying actions .Start function properly
    /// </summary>
    public void Start()
    {
        // Delay is not used here; the action is queued on the node at once.
        Node.AddAction(Action);
    }

    public void Stop()
    {
        // A finished action is left alone. Otherwise every action on the node is removed, not just
        // this one.
        if (Action.State != FEntityActionState.Stopped) {
            Node.RemoveAllActions();
        }
    }
}
