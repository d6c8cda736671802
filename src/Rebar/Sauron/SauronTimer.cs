/*
 * Schedules repeated SauronClient.Send calls through ThreadingUtil. Start sends at once, each
 * finished send schedules the next after normalDelaySeconds while running, and Stop ends the cycle
 * with one last send that has a short timeout. runLaterReceipt holds the currently scheduled send,
 * or null while a send is in progress or nothing is pending; Start, Stop, Trigger and Send change
 * it under lockObject. Trigger, ResumeForTesting and the testing hook replace a pending send
 * rather than add a second one.
 */
using System.Collections;
using Rebar.Util;

namespace Rebar.Sauron
{
    public class SauronTimer
    {
        /// <summary>
        /// Delay between the end of one send and the next while running, 300 seconds by default; it
        /// is static, so a change applies to every timer.
        /// </summary>
        private static float normalDelaySeconds = 5 * 60; // Exposed for testing

        SauronClient client;
        object lockObject = new object();
        bool running = false, pausedForTesting = false;

        /// <summary>
        /// Handle of the pending scheduled send, used to cancel it; Send clears it when it starts,
        /// so it is null while a send is in flight or when none is scheduled.
        /// </summary>
        object runLaterReceipt = null;

        public SauronTimer(SauronClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Calling Start again while running replaces any pending send with an immediate one, so it
        /// also works as a forced send.
        /// </summary>
        public void Start()
        {
            lock (lockObject)
            {
                if (!running)
                {
                    running = true;
                }

                if (runLaterReceipt != null)
                {
                    ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                }
                this.runLaterReceipt = ThreadingUtil.Instance.RunLater( ThreadingUtil.FlattenCoroutine(Send(timeout: 15)) );
            }
        }

        /// <summary>
        /// When a send is pending it is swapped for an immediate one with a 5-second timeout;
        /// because running is now false, that send does not reschedule. If a send is already in
        /// flight, nothing new is scheduled and that send just does not reschedule. A paused timer
        /// ignores Stop.
        /// </summary>
        public void Stop()
        {
            lock (lockObject)
            {
                if (!running || pausedForTesting)
                {
                    return;
                }
                running = false;

                if (runLaterReceipt != null)
                {
                    ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                    this.runLaterReceipt = ThreadingUtil.Instance.RunLater( ThreadingUtil.FlattenCoroutine(Send(timeout: 5)) );
                }
            }
        }

        /// <summary>
        /// Only moves a pending send forward; while a send is in flight, or when nothing is
        /// pending, it does nothing.
        /// </summary>
        public void Trigger()
        {
            lock (lockObject)
            {
                if (runLaterReceipt != null)
                {
                    ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                    this.runLaterReceipt = ThreadingUtil.Instance.RunLater( ThreadingUtil.FlattenCoroutine(Send(timeout: 15)) );
                }
            }
        }

        /// <summary>
        /// Clears the receipt first so other methods see that no send is pending, submits any
        /// recent referrer, and waits for the client's request. It then schedules the next send
        /// only if the timer is still running.
        /// </summary>
        IEnumerator Send(float timeout=15)
        {
            lock (lockObject)
            {
                runLaterReceipt = null;
            }

            SauronBehaviour.SubmitReferrerIfRecentlyReceived();
        
            yield return client.Send(timeout);

            lock (lockObject)
            {
                if (running)
                {
                    if (runLaterReceipt != null)
                    {
                        ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                    }
                    // Cancels any receipt that Start may have set while the request ran, so at
                    // most one follow-up send is pending.
                    this.runLaterReceipt = ThreadingUtil.Instance.RunLater( ThreadingUtil.FlattenCoroutine(Send(timeout: 15)), normalDelaySeconds );
                }
            }
        }

        public void PauseForTesting()
        {
            this.pausedForTesting = true;
        }

        public void ResumeForTesting()
        {
            pausedForTesting = false;
            if (runLaterReceipt != null)
            {
                ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                this.runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send(timeout: 15)));
            }
        }

        /// <summary>
        /// Changes the shared delay and schedules a send after it, even when the timer is not
        /// running.
        /// </summary>
        public void TestingSetNormalDelayAsSeconds(int seconds)
        {
            normalDelaySeconds = seconds;
            lock (lockObject)
            {
                if (runLaterReceipt != null)
                {
                    ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                }
                this.runLaterReceipt = ThreadingUtil.Instance.RunLater( ThreadingUtil.FlattenCoroutine(Send(timeout: 15)), normalDelaySeconds );
            }
        }

        public bool IsRunning()
        {
            return running;
        }

        public bool UnitTestRunLaterReceiptIsNull()
        {
            return this.runLaterReceipt == null;
        }

        public object UnitTestGetLockObject()
        {
            return this.lockObject;
        }
    }
}
