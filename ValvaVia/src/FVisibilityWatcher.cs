using UnityEngine;
using System;

//Helper Class that will watch for changes in the visibility
// of a Renderer and fire events accordingly.
public class FVisibilityWatcher : MonoBehaviour {
    //Event To Watch Visibility Changes (true = visible, false = not visible)
    protected event Action<bool> mVisibilityChangedAction;
    public event Action<bool> VisibilityChangedAction
    {
        add
        {
            // Removing first keeps one subscription per handler, even if it is added twice.
            mVisibilityChangedAction -= value;
            mVisibilityChangedAction += value;
        }
        remove
        {
            mVisibilityChangedAction -= value;
        }
    }

    //Mono Behavior Events
    #region MB Events
    void OnBecameVisible()
    {
        if (mVisibilityChangedAction != null)
        {
            mVisibilityChangedAction.Invoke(true);
        }
    }


    void OnBecameInvisible()
    {
        if (mVisibilityChangedAction != null)
        {
            mVisibilityChangedAction.Invoke(false);
        }
    }
    #endregion
}
