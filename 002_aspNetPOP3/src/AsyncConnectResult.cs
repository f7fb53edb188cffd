/*
 * Stands in as the IAsyncResult for a proxied connect. It starts out completed; MarkPending stores
 * the caller's state and clears completion, and MarkCompleted drops the state and sets it again.
 * Each call also resets or signals the wait handle if one was already made.
 */
using System;
using System.Threading;

internal class AsyncConnectResult : IAsyncResult
{
    internal bool isCompleted = true;

    private object state;

    private ManualResetEvent waitHandle;

    public bool IsCompleted => isCompleted;

    public bool CompletedSynchronously => false;

    public object AsyncState => state;

    public WaitHandle AsyncWaitHandle
    {
        get
        {
            // The handle is made only on first request and starts signaled if the work is already
            // done, so a late waiter never blocks.
            if (waitHandle == null)
            {
                waitHandle = new ManualResetEvent(isCompleted);
            }
            return waitHandle;
        }
    }

    internal void MarkPending(object e)
    {
        state = e;
        isCompleted = false;
        if (waitHandle != null)
        {
            waitHandle.Reset();
        }
    }

    internal void MarkCompleted()
    {
        state = null;
        isCompleted = true;
        if (waitHandle != null)
        {
            waitHandle.Set();
        }
    }
}
