using System;
using System.Collections;
using System.Text;
using UnityEngine;


namespace Rebar.Util
{
    /// <summary>
    /// Checks the availability of the API. Note that it periodically updates, so it does not attempt to check each
    /// time a request is made (it also defeats cheat-y behavior when local clock is changed).
    /// </summary>
    public class ReachabilityChecker
    {
        /// <summary>
        /// Null until the first check finishes, and again while each check runs.
        /// </summary>
        public bool? IsReachable { get; private set; }
        /// <summary>
        /// True only when the body passed every check but the test header is missing or differs;
        /// false whenever unreachable.
        /// </summary>
        public bool? HeadersMangled { get; private set; }
        public static string TestInternetConnectivityURL = "https://connectivity.example/ConnectionTest.txt";
        readonly string TestInternetConnectivityExpectedResult = "Success!";
        readonly string TestInternetConnectivityHeaderKey = "x-amz-meta-test-header";
        readonly string TestInternetConnectivityExpectedHeaderValue = "correct";

        readonly TimeSpan CheckPeriod = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Seconds of real time; a request still running after this counts as unreachable.
        /// </summary>
        readonly float CheckTimeout = 15f;

        bool Checking = false;
        DateTime LastChecked;
        Action<bool> ReachabilityDeterminedCallback;

        private static ReachabilityChecker instance;
        public static ReachabilityChecker Instance
        {
            get
            {
                if (instance == null)
                    instance = new ReachabilityChecker();
                return instance;
            }
        }

        private ReachabilityChecker()
        {
            Aragog.Instance.OnResume += ResetReachability;
        }

        private void ResetReachability()
        {
            // MinValue makes the stored result stale, so CheckNow starts a fresh check on resume.
            LastChecked = DateTime.MinValue;
            CheckNow();
        }

        /// <summary>
        /// Checks whether the API is reachable, takes a callback that takes a bool that states the answer. This callback is guaranteed to be called after the
        /// check is finished.
        /// </summary>
        public void CheckNow(Action<bool> callback = null)
        {
            // While a check is running this branch still applies, so a new callback joins the
            // pending check instead of starting a second one.
            if (LastChecked < DateTime.Now.Subtract(CheckPeriod) || IsReachable == null || Checking)
            {
                // MaxValue keeps the age test false until DoCheck stamps the finish time.
                LastChecked = DateTime.MaxValue;
                ReachabilityDeterminedCallback += callback;
                if (!Checking)
                    ThreadingUtil.Instance.RunLater(DoCheck(), 0f);
            }
            else
            {
                // IsReachable cannot be null here, because the condition above catches null.
                if (callback != null)
                    callback((bool)IsReachable);
            }
        }

        private IEnumerator DoCheck()
        {
            IsReachable = null;

            Checking = true;
            LastChecked = DateTime.MaxValue;

            var check = new WWW(TestInternetConnectivityURL);

            var start = Time.realtimeSinceStartup;
            // realtimeSinceStartup ignores the device clock, so changing the clock cannot stretch
            // or cut the timeout.
            while (!check.isDone && Time.realtimeSinceStartup < start + CheckTimeout)
                yield return null;

            // The two-minute period counts from when the check ends, not when it starts.
            LastChecked = DateTime.Now;

            var reachable = check.isDone;

            // See if the request succeeded
            if (reachable)
                reachable = string.IsNullOrEmpty(check.error);

            // #1 thing that would fail us is content length being too long.
            if (reachable)
                reachable = check.bytesDownloaded == Encoding.UTF8.GetByteCount(TestInternetConnectivityExpectedResult);

            // Next, check the text that comes back
            if (reachable)
                reachable = check.text == TestInternetConnectivityExpectedResult;

            // Lastly, make sure the response header is good
            HeadersMangled = reachable && (!check.responseHeaders.ContainsKey(TestInternetConnectivityHeaderKey)
                              || check.responseHeaders[TestInternetConnectivityHeaderKey] != TestInternetConnectivityExpectedHeaderValue);

            IsReachable = reachable;

            // Cleared before callbacks run, so a CheckNow made from a callback gets the fresh
            // result at once.
            Checking = false;

            // Callbacks are detached before they run, so any callback added during them waits for
            // the next check and is never run twice.
            var callback = ReachabilityDeterminedCallback;
            ReachabilityDeterminedCallback = null;
            if (callback != null)
                callback((bool)IsReachable);
        }
    }
}
