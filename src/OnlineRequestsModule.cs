/*
 * Runs a single background thread that takes queued requests in first-in, first-out order. For
 * each one it attaches callbacks, processes the request, detaches callbacks and marks it finished.
 * The constructor stores itself as the static instance and starts the thread. The loop stops once
 * GameMaster.gm becomes null, and then sets threadEnded.
 */
using System.Collections.Generic;
using System.Threading;
using System;
using UnityEngine;

public class OnlineRequestsModule
{
    static OnlineRequestsModule instance;

    private Thread thread;

    public static OnlineRequestsModule Get
    {
        get { return instance; }
    }

    private List<OnlineRequest> queue = new List<OnlineRequest>();
   
    public bool threadEnded = false;

    public OnlineRequestsModule()
    {
        instance = this;
        Initialize();
    }

    public void AddRequest(OnlineRequest request)
    {
        lock (queue)
        {
            queue.Add(request);
        }
    }

    public void Initialize()
    {
        thread = new Thread(ProcessRequestsThread);
        thread.Start();
    }

    public void ProcessRequestsThread()
    {
        try
        {
            while (GameMaster.gm != null)
            {
                OnlineRequest request = null;
                // The lock covers only the dequeue, so a Process call that blocks does not stop
                // other threads from adding requests.
                lock (queue)
                {
                    if (queue.Count > 0)
                    {
                        request = queue[0];
                        queue.RemoveAt(0);
                    }
                }
                if (request != null)
                {
                    try
                    {
                        request.AttachCallbacks();
                        request.Process();
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                    }
                    finally
                    {
                        request.DetachCallbacks();
                        request.IsFinished = true;
                    }
                }
                // The 10 ms pause keeps the idle loop from spinning when the queue is empty.
                Thread.Sleep(10);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        threadEnded = true;
    }
    
}
