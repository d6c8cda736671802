/*
 * Reports whether the device is a test device by asking an Android helper class once and caching
 * the result for later calls. On the Unity main thread the query runs directly. From any other
 * thread the query is queued to the main thread, and the caller blocks on lockObject until
 * DoGetTestDeviceFromAndroid stores the value and pulses the waiters.
 */
using System.Threading;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
    public class TestDevice
    {
        public TestDevice()
        {
        }

        private static object lockObject = new object();
        /// <summary>
        /// Meaningful only once hasCachedTestDevice is true; both are written together under
        /// lockObject.
        /// </summary>
        private static bool cachedTestDeviceValue;

        private static bool hasCachedTestDevice;

        public static bool IsTestDevice()
        {
            bool checkedFromMainThread = false;

            bool gettingValue; 
            lock (lockObject)
            {
                gettingValue = !hasCachedTestDevice;
            }

            // A background caller queues one query, then waits in one-second slices and rechecks
            // the flag until the main thread has run the query; there is no overall timeout.
            while (gettingValue)
            {
                if (!checkedFromMainThread)
                {
                    checkedFromMainThread = true;
                    if (ThreadingUtil.Instance.IsMainThread)
                    {
                        // Queries directly, since a main-thread caller waiting for work queued to
                        // that same thread would never see it run.
                        DoGetTestDeviceFromAndroid();
                        return cachedTestDeviceValue;
                    }
                    else
                    {
                        ThreadingUtil.Instance.RunOnUnityMainThread(() => DoGetTestDeviceFromAndroid());
                    }
                }

                lock (lockObject)
                {
                    Monitor.Wait(lockObject, 1000); // Check every second if the value's been changed

                    gettingValue = !hasCachedTestDevice;
                }
            }
            return cachedTestDeviceValue;
        }

        private static void DoGetTestDeviceFromAndroid()
        {
            lock (lockObject)
            {
                // Calls the static isTestDevice method of the Java helper class; PulseAll then
                // wakes any threads waiting in IsTestDevice.
                var jClass = new AndroidJavaClass("com.valdarel.unityjavabridge.TestDeviceHelper");
                cachedTestDeviceValue = jClass.CallStatic<bool>("isTestDevice");
                hasCachedTestDevice = true;
                Monitor.PulseAll(lockObject);
            }
        }
    }
}
