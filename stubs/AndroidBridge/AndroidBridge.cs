// Stand-in for the device side of the Android Java plugins the game calls through AndroidJavaClass: the device-ID, test-device and
// ratings-prompt helpers, the Unity player activity, Tapjoy's push switch and the ad SDK's life-cycle forwarder. There is no device:
// the device ID is a random ID kept in the data folder, another app plays music only while the host or a test says so, and nobody
// answers the ratings prompt.
using System;
using System.IO;
using UnityEngine;

namespace AndroidBridge
{
	[JavaClass("DeviceUIDHelper")]
	public static class DeviceUIDHelper
	{
		public class CachedDeviceUID
		{
			public bool getUsingAdvertisingID() { return false; }
			public bool getOptedOut() { return false; }
			public string getID() { return getPersistentID(); }
		}

		public static void cacheDeviceUIDNow()
		{
		}

		public static CachedDeviceUID getCachedDeviceUID()
		{
			return new CachedDeviceUID();
		}

		public static CachedDeviceUID getCacheDeviceUIDNow()
		{
			return new CachedDeviceUID();
		}

		public static string[] getAllIDs()
		{
			return new[] { "androidID:" + getPersistentID() };
		}

		public static string getPersistentID()
		{
			string file = Path.Combine(Application.persistentDataPath, "device-id.txt");
			if (!File.Exists(file))
				File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			return File.ReadAllText(file);
		}
	}

	[JavaClass("TestDeviceHelper")]
	public static class TestDeviceHelper
	{
		/// <summary>Test-only: a test marks this machine as a test device; nothing in the stand-ins sets it.</summary>
		public static bool MarkedAsTestDevice;

		public static bool isTestDevice()
		{
			return MarkedAsTestDevice;
		}
	}

	[JavaClass("RatingsPrompt")]
	public static class RatingsPrompt
	{
		public static void showRatingsPrompt(bool showFirstPrompt, string callbackID)
		{
			Debug.Log("Ratings prompt shown (first message: " + showFirstPrompt + "); nobody answers it on this machine");
		}
	}

	[JavaClass("UnityPlayer")]
	public static class UnityPlayer
	{
		/// <summary>Host/test-only (device state, like Input): whether another app is playing music.</summary>
		public static bool OtherMusicActive;

		public class Activity
		{
			public bool isOtherMusicActive() { return OtherMusicActive; }
		}

		public static Activity currentActivity
		{
			get { return new Activity(); }
		}
	}

	[JavaClass("Tapjoy")]
	public static class TapjoyPushSwitch
	{
		public static bool PushNotificationDisabled;

		public static void setPushNotificationDisabled(bool disabled)
		{
			PushNotificationDisabled = disabled;
		}
	}

	[JavaClass("ChartboostUnityAdMobMediationEventForwarder")]
	public static class AdLifecycleForwarder
	{
		public static void registerAppLifecycleCallbacks()
		{
		}
	}
}
