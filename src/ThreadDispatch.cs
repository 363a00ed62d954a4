using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions queued by worker threads on the main thread, in order, in Update.
/// </summary>
public class ThreadDispatch : MonoBehaviour
{
    private static ThreadDispatch _instance;
    private readonly Queue<Action> _queue = new Queue<Action>();

    public static ThreadDispatch Instance()
    {
        return _instance;
    }

    void Awake()
    {
        _instance = this;
    }

    public void Enqueue(Action action)
    {
        // Worker threads enqueue while Update dequeues on the main thread, so both sides lock.
        lock (_queue)
        {
            _queue.Enqueue(action);
        }
    }

    void Update()
    {
        while (true)
        {
            Action action;
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    return;
                }
                action = _queue.Dequeue();
            }
            // Run outside the lock so that workers are never held up by an action.
            action();
        }
    }
}
