/*
 * On Start, plays AnimName on this object, deferred until end of frame.
 */
using UnityEngine;

public class FPlayAnim : MonoBehaviour
{
    public string AnimName;

    public void Start()
    {
        FGameUtil.ExecuteAtEndOfFrame(() => gameObject.PlayAnim(AnimName));
    }
}
