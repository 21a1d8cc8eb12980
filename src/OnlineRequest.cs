/*
 * Base for queued online requests. WaitForCallback polls every 100 ms until a handler clears
 * waitingForCallback, failure is set, or GameMaster.gm becomes null.
 */
using System.Threading;
using UnityEngine;

public abstract class OnlineRequest
{
    protected bool waitingForCallback = false;
    public bool failure = false;
    public bool IsFinished = false;

    public abstract void Process();

    protected void WaitForCallback()
    {
        while (waitingForCallback && failure == false && GameMaster.gm != null)
        {
            Thread.Sleep(100);
        }
    }

    public virtual void AttachCallbacks()
    {
    }

    public virtual void DetachCallbacks()
    {
    }
}
