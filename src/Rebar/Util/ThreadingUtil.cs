using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>
    /// Runs work later on the engine's frame loop. The singleton lives on its own GameObject that
    /// survives scene loads, created on first use. Work handed over from other threads waits in a
    /// queue that Update drains.
    /// </summary>
    public class ThreadingUtil : MonoBehaviour
    {
        private static ThreadingUtil instance;
        private static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        private readonly Queue<Action> mainThreadQueue = new Queue<Action>();

        /// <summary>
        /// The receipt RunLater hands back; CancelRunLater takes it.
        /// </summary>
        private class Receipt
        {
            public bool Canceled;
            public Coroutine Routine;
        }

        public static ThreadingUtil Instance
        {
            get
            {
                if (!instance)
                {
                    var go = new GameObject("ThreadingUtil");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<ThreadingUtil>();
                }
                return instance;
            }
        }

        /// <summary>
        /// The main thread is the one that runs Update; before the first frame it is the thread that
        /// first used this class.
        /// </summary>
        public bool IsMainThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; }
        }

        /// <summary>
        /// Queues the action for the next frame, even when called on the main thread. A delay above
        /// zero counts from that frame.
        /// </summary>
        public void RunOnUnityMainThread(Action action, float delay = 0f)
        {
            Action run = delay > 0f ? () => RunLater(action, delay) : action;
            lock (mainThreadQueue)
            {
                mainThreadQueue.Enqueue(run);
            }
        }

        /// <summary>
        /// Runs the action after delay seconds of game time, or on the next frame when the delay is
        /// zero. Returns a receipt for CancelRunLater.
        /// </summary>
        public object RunLater(Action action, float delay = 0f)
        {
            return Schedule(Delayed(delay, action, null));
        }

        /// <summary>
        /// Starts the coroutine after delay seconds of game time, or on the next frame when the delay
        /// is zero. Returns a receipt for CancelRunLater.
        /// </summary>
        public object RunLater(IEnumerator routine, float delay = 0f)
        {
            return Schedule(Delayed(delay, null, routine));
        }

        /// <summary>
        /// Stops a pending or running RunLater. Cancelling twice, or after it finished, does nothing.
        /// </summary>
        public void CancelRunLater(object receipt)
        {
            var r = receipt as Receipt;
            if (r == null)
                return;
            r.Canceled = true;
            if (IsMainThread && r.Routine != null)
                StopCoroutine(r.Routine);
        }

        /// <summary>
        /// Runs nested IEnumerators inline, so a coroutine yielding another one does not lose a frame
        /// for each level.
        /// </summary>
        public static IEnumerator FlattenCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                var nested = top.Current as IEnumerator;
                if (nested != null)
                    stack.Push(nested);
                else
                    yield return top.Current;
            }
        }

        private object Schedule(IEnumerator body)
        {
            var receipt = new Receipt();
            IEnumerator guarded = Guarded(receipt, body);
            if (IsMainThread)
                receipt.Routine = StartCoroutine(guarded);
            else
                RunOnUnityMainThread(() =>
                {
                    if (!receipt.Canceled)
                        receipt.Routine = StartCoroutine(guarded);
                });
            return receipt;
        }

        private static IEnumerator Guarded(Receipt receipt, IEnumerator body)
        {
            while (!receipt.Canceled && body.MoveNext())
                yield return body.Current;
        }

        private static IEnumerator Delayed(float delay, Action action, IEnumerator routine)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);
            else
                yield return null;
            if (action != null)
                action();
            else
                while (routine.MoveNext())
                    yield return routine.Current;
        }

        private void Update()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            while (true)
            {
                Action next;
                lock (mainThreadQueue)
                {
                    if (mainThreadQueue.Count == 0)
                        break;
                    next = mainThreadQueue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
