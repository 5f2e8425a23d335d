/*
 * A coroutine yield instruction that queues the action on the shared work queue and keeps waiting
 * until that queue's completion callback clears the flag.
 */
using UnityEngine;

public class FWaitForWorkQueueItem : CustomYieldInstruction
{
    public bool ShouldKeepWaiting = true;

    public FWaitForWorkQueueItem(System.Action workAction)
    {
        FUnityServices.WorkQueue.DoWork(workAction, () =>
        {
            ShouldKeepWaiting = false;
        });
    }

    public override bool keepWaiting
    {
        get
        {
            return ShouldKeepWaiting;
        }
    }
}
