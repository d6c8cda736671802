/*
 * Reads a device identifier through a Java helper class over Unity's Android bridge, along with
 * whether it is an advertising ID and an opt-out flag. The result is cached in a static field.
 * CacheDeviceUIDNow clears that cache and asks the Java side to recompute. GetCachedDeviceUID
 * blocks until DoGetDeviceIDFromAndroid, run on the Unity main thread, fills the cache and pulses
 * waiters. GetDeviceUIDNonBlocking only reads what the Java side already holds.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class DeviceUID
	{
		#region Fields
		/// <summary>
		/// Null means either nothing has been fetched yet or CacheDeviceUIDNow has just cleared the
		/// value.
		/// </summary>
		private static DeviceUID cachedDeviceUID;
		/// <summary>
		/// Guards cachedDeviceUID and also serves as the monitor for Wait and PulseAll.
		/// </summary>
		private static object lockObject = new object();
		#endregion Fields

		#region Constructors
		private DeviceUID(bool usingAdvertisingID, bool optedOut, string id)
		{
			UsingAdvertisingID = usingAdvertisingID;
			OptedOut = optedOut;
			ID = id;
		}
		#endregion Constructors

		#region Properties
		public bool UsingAdvertisingID
		{
			get;
			private set;
		}
		
		public bool OptedOut
		{
			get;
			private set;
		}
		
		public string ID
		{
			get;
			private set;
		}
		#endregion Properties

		#region Methods
		public static void CacheDeviceUIDNow()
		{
			lock(lockObject)
			{
				// Clearing first makes later GetCachedDeviceUID calls wait for a fresh value
				// instead of returning the old one.
				cachedDeviceUID = null;
				var deviceUIDHelper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
				deviceUIDHelper.CallStatic("cacheDeviceUIDNow");
			}
		}

		public static bool HasCachedDeviceUID
		{
			get { return cachedDeviceUID != null; }
		}
		
		public static DeviceUID GetCachedDeviceUID()
		{
			bool noCachedDeviceUID;
			lock(lockObject) noCachedDeviceUID = cachedDeviceUID == null;
			
			bool hasStartedExecution = false;
			while(noCachedDeviceUID)
			{
				// Only the first pass starts a fetch. On the main thread it fetches inline and
				// returns, because waiting there would block the thread the queued delegate has to
				// run on.
				if(!hasStartedExecution)
				{
					hasStartedExecution = true;
					if(ThreadingUtil.Instance.IsMainThread)
					{
						DoGetDeviceIDFromAndroid();
						return cachedDeviceUID;
					}
					ThreadingUtil.Instance.RunOnUnityMainThread(delegate {
						DoGetDeviceIDFromAndroid();
					}, 0f);
				}
				lock(lockObject)
				{
					// Waits at most 1000 ms per pass, or less if PulseAll wakes it. It keeps
					// looping until a value appears and has no overall limit.
					Monitor.Wait(lockObject, 1000);
					noCachedDeviceUID = cachedDeviceUID == null;
				}
			}
			
			return cachedDeviceUID;
		}
		
		public static DeviceUID GetDeviceUIDNonBlocking()
		{
			if(cachedDeviceUID == null)
			{
				try
				{
					using (var deviceUIDHelper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper"))
					using (var deviceUID = deviceUIDHelper.CallStatic<AndroidJavaObject>("getCachedDeviceUID"))
					{
						// The Java side may have nothing cached yet. In that case this returns
						// null without blocking, and the same happens if any bridge call throws.
						if (deviceUID != null)
						{
                            cachedDeviceUID = new DeviceUID(	deviceUID.Call<bool>("getUsingAdvertisingID"),
                                                                deviceUID.Call<bool>("getOptedOut"),
                                                             	deviceUID.Call<string>("getID"));
						}
					}
				}
				catch
				{
					return null;
				}
			}
			
			return cachedDeviceUID;
		}

		public static string GetStandardDeviceID()
		{
			return GetAndroidID();
		}

		public static Dictionary<string, string> GetAllDeviceIDs()
		{
			using(var deviceUIDHelper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper")) {
				string[] deviceIDs = deviceUIDHelper.CallStatic<string[]>("getAllIDs");
				Dictionary<string, string> result = new Dictionary<string, string>();
				foreach(string deviceID in deviceIDs) {
					if(!string.IsNullOrEmpty(deviceID)) {
						// Entries look like "name:value" and are split at the first colon only, so
						// "a:b:c" gives key "a" and value "b:c". Entries without a colon are
						// skipped, and a repeated key keeps its last value.
						string[] split = deviceID.Split(new char[]{':'}, 2);
						if(split.Length == 2)
							result[split[0]] = split[1];
					}
				}
				return result;
			}
		}
		
		public static string GetAndroidID()
		{
			using (var deviceUIDHelper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper"))
			{
				return deviceUIDHelper.CallStatic<string>("getPersistentID");
			}
		}
		
		static void DoGetDeviceIDFromAndroid()
		{
			lock(lockObject)
			{
				var deviceUIDHelper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
				var deviceUID = deviceUIDHelper.CallStatic<AndroidJavaObject>("getCacheDeviceUIDNow");
				cachedDeviceUID = new DeviceUID(	deviceUID.Call<bool>("getUsingAdvertisingID"),
				                                    deviceUID.Call<bool>("getOptedOut"),
				                                    deviceUID.Call<string>("getID"));
				// Wakes every thread waiting in GetCachedDeviceUID; each one rechecks the cache
				// under the lock.
				Monitor.PulseAll(lockObject);
			}
		}
		#endregion Methods
	}
}
