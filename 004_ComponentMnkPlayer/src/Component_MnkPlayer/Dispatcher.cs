/*
 * Queues actions from any thread and runs them in the Update of one Dispatcher object, on Unity's
 * main thread. Create must run once before any Run call, since the static instance is null until
 * then. The two-action Run starts a new thread for the first action and queues the second when it
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Component_MnkPlayer
{
    public class Dispatcher : MonoBehaviour
    {
        private static Dispatcher instance;
        public static void Create() => instance = new GameObject("Dispatcher").AddComponent<Dispatcher>();
        public static void Run(Action action) => instance.Add(action);

        public static void Run(Action inAnotherThread, Action afterInMainThread)
        {
            new Thread(() =>
            {
                inAnotherThread.Invoke();
                Run(afterInMainThread);
            }).Start();
        }

        private readonly object locker = new object();
        private readonly Queue<Action> queue = new Queue<Action>();

        private void Add(Action action)
        {
            lock (locker)
            {
                queue.Enqueue(action);
            }
        }

        private void Update()
        {
            lock (locker)
            {
                if (queue.Count > 0)
                {
                    while (queue.Count > 0)
                    {
                        // Actions run while the lock is held, so Add calls from other threads wait
                        // until the whole batch is done.
                        queue.Dequeue().Invoke();
                    }
                }
            }
        }
    }
}
