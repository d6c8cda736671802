using System;
using System.Collections.Generic;
using System.Timers;

using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// Decides when to show the native ratings prompt and stores the player's answer in
	/// PlayerPrefs.
	/// </summary>
	public class RatingsPromptManager
	{
		
		private const string lastPromptedTimeKey = "RatingsPromptManager:lastPromptedTime";
		private const string lastRatedVersionKey = "RatingsPromptManager:lastRatedVersion";
		private const string choseLaterKey = "RatingsPromptManager:choseLater";
		private const string dontShowAgainKey = "RatingsPromptManager:dontShowAgain";
		
		/// <summary>
		/// Showing needs over 20 minutes of total session time, over 15 minutes since the last
		/// prompt, and 2 minutes since launch.
		/// </summary>
		const long requiredFirstTimeMillis  = 20 * 60 * 1000; // 20 minutes in milliseconds
		const long millisBetweenShowing = 15 * 60 * 1000; // 15 minutes in milliseconds
		const long requiredSessionMillisAfterLaunch = 2 * 60 * 1000; // 2 minutes in milliseconds
		
		private long lastSessionMillis;
		private bool popupCanBeShown = false;
		
		private RatingsPromptManager()
		{
			Instance = this;
			
			// Restores the session time of the last prompt, so the 15 minute gap carries across
			// launches.
			lastSessionMillis = PlayerPrefs.GetInt(lastPromptedTimeKey);
			popupCanBeShown = CanShowPopupForThisVersion();

		}
		
		public static RatingsPromptManager Instance {get; private set;}
		
		internal static void Initialize()
		{
			new RatingsPromptManager();
		}
		
		public static void Show(bool force = false)
		{
			if (Instance == null)
			{
				return;
			}
			Instance.ShowRatingsPromptMessage(force);
		}
		
		public void ShowRatingsPromptMessage(bool force = false)
		{
			// force skips the remote flag, the version checks and all timing.
			if (force || ShouldShowRatingsPrompt())
			{
				// The prompt's PlayerPrefs and native calls are made on the Unity main thread.
				ThreadingUtil.Instance.RunOnUnityMainThread(() =>
	             {
	                	DoShowRatingsPrompt();
				}, 0);
			}		
		}
		
		private bool ShouldShowRatingsPrompt()
		{
			// The remote flag defaults to "false", so the prompt stays off unless the app
			// dictionary enables it.
			return Sauron.Instance.GetAppDictionary().Get("ratingsPromptEnabled", "false").Equals("true") && popupCanBeShown && SufficientSessionTimeElapsed();
		}
		
		private bool ShouldShowFirstPrompt()
		{
			bool firstPromptEnabled = Sauron.Instance.GetAppDictionary().Get("ratingsPromptFirstMessageEnabled", "true").Equals("true");
			bool alreadyLiked = AlreadyLikedThisVersion();
			return firstPromptEnabled && !alreadyLiked;
		}
		
		private void DoShowRatingsPrompt()
		{
			// Recorded before showing, so even an unanswered prompt restarts the 15 minute gap.
			lastSessionMillis = TimeUtil.AppTotalSessionTime;
			PlayerPrefs.SetInt(lastPromptedTimeKey, (int)lastSessionMillis);

			// The first message is skipped when the player chose Later on this version.
			bool showFirstPrompt = ShouldShowFirstPrompt();
		
			using (AndroidJavaClass cls = new AndroidJavaClass("com.valdarel.unityjavabridge.RatingsPrompt")) {
				cls.CallStatic("showRatingsPrompt", showFirstPrompt, 
				               Aragog.Instance.RegisterOneShotCallback(NativeCodeComplete));
			}
		}
		
		private void NativeCodeComplete(Dictionary<string, object> message)
		{
			string choice = message.Get("thoughts", String.Empty);
			string postChoice = message.Get("rate", String.Empty);
			
			// "skipped" is handled the same as a positive answer.
			if (choice == "Love it!" || choice == "Like it" || choice == "skipped")
			{
				//User liked the app, ask them to rate it in the app store
				if (postChoice == "No")
				{
					//User didn't want to rate, never show this version's ratings ever again
					DisallowPopupForever();
				} 
				else if (postChoice == "OK")
				{
					//User wants to rate, take them to the app store, only show ratings again when the app updates
					AppStoreExtensions.OpenStore(Sauron.Instance.GetAppInstanceManager().AppVariation.Store, null);
					DisallowPopupInThisVersion();
				}
				else
				{
					//User selected "Later", show this version's ratings again after a suitable time passes
					ChoseLater();
				}
			}
			else if (choice == "Not crazy about it" || choice == "Hate it")
			{
				//User didn't like the app, never show this version's ratings ever again
				DisallowPopupForever();
			}
			else
			{
				//User dismissed the prompt, only show ratings again when the app updates
				DisallowPopupInThisVersion();
			}	
		}
		
		private bool CanShowPopupForThisVersion()
		{
			string doNotShow = PlayerPrefs.GetString(dontShowAgainKey);
			if (doNotShow.Equals("true"))
			{
				//User doesn't want to see this popup ever again, no version
				return false;
			}
			string versionWhichWasRated = PlayerPrefs.GetString(lastRatedVersionKey);
			if (versionWhichWasRated == null)
			{
				return true;
			}
			//Return true if this is not the version the user rated
			string currentVersion = Application.version;
			return !versionWhichWasRated.Equals(currentVersion);
		}
		
		private bool SufficientSessionTimeElapsed()
		{
			// If app just launched(ie less than 2 mins) no need to show the ratings. 
			if ((Time.unscaledTime * 1000) < requiredSessionMillisAfterLaunch)
			{
				return false;
			}

			long sessionMillis = TimeUtil.AppTotalSessionTime;
			// Example: 1,500,000 ms in total with the last prompt at 500,000. That is over
			// 1,200,000, and the gap of 1,000,000 is over 900,000, so it shows.
			return sessionMillis > requiredFirstTimeMillis && (sessionMillis - lastSessionMillis) > millisBetweenShowing;
		}
		
		private bool AlreadyLikedThisVersion()
		{
			// Matches the version stored by ChoseLater.
			return PlayerPrefs.GetString(choseLaterKey) == Application.version;
		}
		
		private void ChoseLater()
		{
			PlayerPrefs.SetString(choseLaterKey, Application.version);
		}
		
		private void DisallowPopupInThisVersion()
		{			
			// The in-memory flag blocks every prompt until restart, while the stored version
			// blocks only this version.
			popupCanBeShown = false;
			PlayerPrefs.SetString(lastRatedVersionKey, Application.version);
		}
		
		private void DisallowPopupForever()
		{
			DisallowPopupInThisVersion();
			// dontShowAgain is checked before the version and blocks every version.
			PlayerPrefs.SetString(dontShowAgainKey, "true");
		}
	}
}
