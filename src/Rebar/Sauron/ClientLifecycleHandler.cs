/*
 * Hooks this handler to Aragog's pause, resume and shutdown events, and builds an AppInstance
 * snapshot of the app version, OS version, device model and screen size. The app and OS versions
 * can each be replaced by a PlayerPrefs value. This lets a test present a chosen version.
 */
using System;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
	
	/**
	 * ClientLifecycleHandler
	 * 
	 * Handles the various app lifecycle method calls that occur at run-time. 
	 */
	public class ClientLifecycleHandler : LifecycleHandler
	{

		/**
		 * Constructors
		 */
		public ClientLifecycleHandler()
			: base()
		{

		}

		/**
		 * Public Methods (API) 
		 */
		
		protected override void InitInternal()
		{
			// Each call adds another subscription, so running InitInternal twice would call each
			// handler twice per event.
			Aragog.Instance.OnPause += this.AppPaused;
			Aragog.Instance.OnResume += this.AppResumed;
			Aragog.Instance.OnShutdown += this.AppDestroyed;
		}

		/**
		 * Called by AppInstanceManager to retrieve what the current app instance context values are.
		 */
		public override AppInstance GetCurrentAppInstance()
		{
			string testingOverrideVersion = PlayerPrefs.GetString(TestingOverrideVersionPreference, "false");
			// Only the exact, case-sensitive string "true" turns the override on. A missing flag
			// defaults to "false" and falls back to Application.version.
			string appVersion = testingOverrideVersion.Equals("true") ? PlayerPrefs.GetString(TestingOverrideVersionValue) : Application.version;
			long versionCode = AppInstance.EncodeVersion(appVersion);
	
			string deviceName = SystemInfo.deviceModel;
			
			string testingOverrideOS = PlayerPrefs.GetString (TestingOverrideOSPreference, "false");
			string osVersion = testingOverrideOS.Equals("true") ? PlayerPrefs.GetString(TestingOverrideOSValue) : GetOSVersionName();
			long osVersionCode = AppInstance.EncodeVersion(osVersion);

			int w, h, bw, bh;
			w = Screen.currentResolution.width;
			h = Screen.currentResolution.height;
			bw = Screen.currentResolution.width;
			bh = Screen.currentResolution.height;
			
			return new AppInstance(versionCode, appVersion, deviceName,
					osVersionCode, osVersion, w, h, bw, bh);
		}
		
		private string GetOSVersionName()
		{
			string operatingSystem = SystemInfo.operatingSystem;
			char[] characters = operatingSystem.ToCharArray();
			// Scans backward for the trailing run of digits and dots and returns it, e.g. "Android
			// OS 4.4.2" gives "4.4.2". If the last character is neither a digit nor a dot, the
			// result is "0". If the whole string is digits and dots, the loop never finds a stop
			// character and the result is also "0".
			for (int i = operatingSystem.Length - 1; i >= 0; --i)
			{
				if(!Char.IsDigit(characters[i]) && !characters[i].Equals('.'))
				{
					if(i == operatingSystem.Length - 1)
					{
						return "0";
					}
					return operatingSystem.Substring(i+1);
				}
			}
			return "0";
		}

		#region Constants
		public const string TestingOverrideOSPreference = "OSOverride";
		public const string TestingOverrideOSValue = "OSValue";

		public const string TestingOverrideVersionPreference = "VersionOverride";
		public const string TestingOverrideVersionValue = "VersionValue";
		#endregion
	}
}
