/*
 * Lets other code react when a GameObject is destroyed, enabled or disabled, without adding its
 * own script to that object. The component turns Unity's OnDestroy, OnEnable and OnDisable
 * messages into three events, and each event passes the subscriber the GameObject it fired on. The
 * extension methods add the component on demand when subscribing, while unsubscribing only touches
 * a component that already exists.
 */
using System;
using UnityEngine;

public class FExecuteOnOther : MonoBehaviour
{
    protected event Action<GameObject> mOnDestroyEvent;
    protected event Action<GameObject> mOnEnableEvent;
    protected event Action<GameObject> mOnDisableEvent;

    /// <summary>
    /// Removing before adding keeps a delegate from being registered twice, so repeated calls with
    /// the same handler still fire it once per message.
    /// </summary>
    public void AddOnDestroyEvent(Action<GameObject> func)
    {
        mOnDestroyEvent -= func;
        mOnDestroyEvent += func;
    }

    public void RemoveOnDestroyEvent(Action<GameObject> func)
    {
        mOnDestroyEvent -= func;
    }

    /// <summary>
    /// Unity sends this when the component is destroyed, including when its GameObject is
    /// destroyed. The null check skips the call when nobody has subscribed.
    /// </summary>
    public void OnDestroy()
    {
        if (mOnDestroyEvent != null)
            mOnDestroyEvent(this.gameObject);
    }

    public void AddOnEnableEvent(Action<GameObject> func)
    {
        mOnEnableEvent -= func;
        mOnEnableEvent += func;
    }
    
    public void RemoveOnEnableEvent(Action<GameObject> func)
    {
        mOnEnableEvent -= func;
    }

    /// <summary>
    /// Unity sends this each time the component becomes enabled and active, so subscribers hear
    /// about every re-enable, not only the first one.
    /// </summary>
    public void OnEnable()
    {
        if (mOnEnableEvent != null)
            mOnEnableEvent(this.gameObject);
    }
    
    public void AddOnDisableEvent(Action<GameObject> func)
    {
        mOnDisableEvent -= func;
        mOnDisableEvent += func;
    }
    
    public void RemoveOnDisableEvent(Action<GameObject> func)
    {
        mOnDisableEvent -= func;
    }

    public void OnDisable()
    {
        if (mOnDisableEvent != null)
            mOnDisableEvent(this.gameObject);
    }

}

public static class FExecuteOnOtherExtensions
{
    /// <summary>
    /// Obtains the component through GetOrCreateComponent, so the first subscription on an object
    /// attaches it.
    /// </summary>
    public static void AddOnDestroyEvent(this GameObject go, Action<GameObject> func)
    {
        go.GetOrCreateComponent<FExecuteOnOther>().AddOnDestroyEvent(func);
    }

    /// <summary>
    /// Does not add the component just to unsubscribe; an object that never had a handler is left
    /// untouched.
    /// </summary>
    public static void RemoveOnDestroyEvent(this GameObject go, Action<GameObject> func)
    {
        var comp = go.GetComponent<FExecuteOnOther>();
        if (comp == null)
            return;
        comp.RemoveOnDestroyEvent(func);
    }
    
    public static void AddOnEnableEvent(this GameObject go, Action<GameObject> func)
    {
        go.GetOrCreateComponent<FExecuteOnOther>().AddOnEnableEvent(func);
    }
    
    public static void RemoveOnEnableEvent(this GameObject go, Action<GameObject> func)
    {
        var comp = go.GetComponent<FExecuteOnOther>();
        if (comp == null)
            return;
        comp.RemoveOnEnableEvent(func);
    }
    
    public static void AddOnDisableEvent(this GameObject go, Action<GameObject> func)
    {
        go.GetOrCreateComponent<FExecuteOnOther>().AddOnDisableEvent(func);
    }
    
    public static void RemoveOnDisableEvent(this GameObject go, Action<GameObject> func)
    {
        var comp = go.GetComponent<FExecuteOnOther>();
        if (comp == null)
            return;
        comp.RemoveOnDisableEvent(func);
    }

}
