/*
 * Manages ads for named ad points. Banner and interstitial points are created on first use and
 * cached, and ad network adapters are built from configuration and shared per network type.
 * Interstitials are rate-limited by a configurable interval. Config refreshes and app pause/resume
 * are forwarded to every ad point. Incentivized ads keep one pending callback per ad point, and
 * adapter events drive that entry until one result is delivered. Initialize must run before
 * Instance is used, because the constructor is what sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using Rebar.Analytics;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Sauron {
	public class AdManager {

		/// <summary>
		/// OnlyOne shares one adapter instance across all ad points. OnePerAdPoint keeps a separate
		/// instance for each ad point name.
		/// </summary>
		private enum CreationRule {
			OnlyOne,
			OnePerAdPoint
		}

		public const string RatedChangedNotification = "AdManagerRatedChangedNotification";
		private const string LastRatedVersionKey = "lastRatedVersion";

		public static AdManager Instance { get; private set; }
		
		private bool rated;

		/// <summary> Store of each @AdPoint, keyed by @AdPointName, with the @AdPointKey going to the @AdPoint's properties </summary>
		private Dictionary<string, InterstitialAdPoint> interstitialPoints;
		private Dictionary<string, BannerAdPoint> bannerPoints;

		/// <summary>
		/// Maps a network type to its adapters. The inner key is the ad point name under
		/// OnePerAdPoint and the empty string under OnlyOne.
		/// </summary>
		private Dictionary<string,Dictionary<string,AdAdapter>> loadedAdapters;
		private Dictionary<string, CreationRule> creationRules = new Dictionary<string, CreationRule>() {
			{"AdMobInterstitial", CreationRule.OnePerAdPoint},
			{"TapjoyInterstitial", CreationRule.OnePerAdPoint}
		};

		/// <summary>
		/// Holds at most one pending incentivized request per ad point name. An entry is removed
		/// once its result is queued or it is cancelled.
		/// </summary>
		private Dictionary<string, IncentivizedAdInfo> incentivizedAdCallbacks = new Dictionary<string, IncentivizedAdInfo>();
	
		/// <summary>
		/// Starts at the creation time, so the first interstitial also waits out the interval.
		/// ShowInterstitial zeroes it after the first timed show.
		/// </summary>
		private float zerothInterstitialDisplayedTime;
		/// <summary>
		/// Stays zero until an interstitial is shown through the timer. GetInterstitialAdTimeout
		/// uses that to choose the start-of-app interval.
		/// </summary>
		private float lastInterstitialDisplayedTime;

		private AdManager() {
			Instance = this;

			loadedAdapters = new Dictionary<string, Dictionary<string, AdAdapter>>();
			interstitialPoints = new Dictionary<string, InterstitialAdPoint>();
			bannerPoints = new Dictionary<string, BannerAdPoint>();
			
			zerothInterstitialDisplayedTime = Time.unscaledTime;
			Aragog.Instance.OnResume += () => HandleOnApplicationPauseEvent(true);
			Aragog.Instance.OnPause += () => HandleOnApplicationPauseEvent(false);

			NotificationCenter.DefaultCenter.AddObserver( new NotificationCenter.NotificationHandler( AppConfigRefreshed ), 
			                                             "ConfigurationLoadedNotification", null, false );
			Sauron.Instance.GetConfig(false);
		}
		
		internal static void Initialize() {
			var manager = new AdManager();
		}
		
		/// <summary>
		/// Walks each ad point's configs, builds the adapter from the first entry whose "type"
		/// matches, and then stops. Missing sections read as empty dictionaries, so nothing happens
		/// when no entry matches.
		/// </summary>
		private void ForceLoadAdapter( string type ) {
			var dict = Sauron.Instance.GetConfig(false);
			var emptyDict = new Dictionary<string,object>();
			var adPointDict = dict.Get("adPoints", emptyDict);
			
			foreach( var key in adPointDict.Keys ) {
				if (ForceLoadAdapter(type, adPointDict.Get(key, emptyDict), emptyDict)) {
					break;
				}
			}
		}
			
		/// <summary>
		/// Returns true at the first matching config entry, which stops the caller from scanning
		/// further ad points. The adapter is requested with no ad point.
		/// </summary>
		private bool ForceLoadAdapter(string type, Dictionary<string,object> adPointInfo, Dictionary<string,object> emptyDict) {
			var adConfigDict = adPointInfo.Get("configs", emptyDict);
			
			foreach( var key in adConfigDict.Keys ) {
				var subDict = adConfigDict.Get( key, emptyDict );
				var subtype = subDict.Get("type", string.Empty);
				if ( subtype.Equals(type)) {
					GetAdapter( null, type, subDict );
					return true;
				}
			}
			return false;
		}

		private CreationRule GetCreationRule(string type) {
			CreationRule rule;
			if (creationRules.TryGetValue(type, out rule)) {
				return rule;	
			}
			return CreationRule.OnlyOne;
		}

		/// <summary>
		/// Returns the cached adapter for this type, keyed by ad point under OnePerAdPoint, or
		/// builds one from config. Example: two ad points asking for "AdMob" share one instance,
		/// while two asking for "AdMobInterstitial" get one each. An unknown type returns null and
		/// caches nothing.
		/// </summary>
		internal AdAdapter GetAdapter(AdPoint adPoint, string type, Dictionary<string,object> config)
		{
			CreationRule rule = GetCreationRule(type);
			Dictionary<string, AdAdapter> adapterByAdPoint;
			if (!loadedAdapters.TryGetValue(type, out adapterByAdPoint)) {
				adapterByAdPoint = new Dictionary<string, AdAdapter>();
			}
			AdAdapter adapter = null;
			if (rule == CreationRule.OnlyOne) {
				adapterByAdPoint.TryGetValue(string.Empty, out adapter);
			} else if (rule == CreationRule.OnePerAdPoint) {
				adapterByAdPoint.TryGetValue(adPoint.AdPointName, out adapter);
			}

			if( adapter == null ) {
				if (type.Equals("TapjoyInterstitial")) {
					adapter = new TapjoyInterstitialAdapter(config, adPoint);
				}
				else if (type.Equals("AmazonInterstitial")) {
					adapter = new AmazonInterstitialAdapter(config);
				} else if (type.Equals("InMobiInterstitial")) {
					adapter = new InMobiInterstitialAdapter(config);
				} else if (type.Equals("AdMob")) {
					adapter = new AdMobBannerAdapter(config);
				} else if (type.Equals("AdMobInterstitial")) {
					adapter = new AdMobInterstitialAdapter(config);
				} else if (type.Equals("AdMobVideo")) {
					adapter = new AdMobVideoAdapter(config);
				} else if (type.Equals("iAd")) {
					adapter = new iAdBannerAdapter(config);
				} else if (type.Equals("ConcreteAdInterstitial")) {
					adapter = new ConcreteInterstitialAdapter(config, adPoint);
				} else if (type.Equals("ConcreteAd")) {
					adapter = new ConcreteBannerAdapter(config, adPoint);
				} else if (type.Equals("Unity")) {
					adapter = new UnityInterstitialAdapter(config);
				}

				// The per-type dictionary is stored only once an adapter exists.
				if (adapter != null) {
					if (rule == CreationRule.OnlyOne) {
						adapterByAdPoint[string.Empty] = adapter;
					} else if (rule == CreationRule.OnePerAdPoint) {
						adapterByAdPoint[adPoint.AdPointName] = adapter;
					}
					loadedAdapters[type] = adapterByAdPoint;
				}
			}
			return adapter;
		}

		//
		// AdPointManagement
		//

		private void AppConfigRefreshed(Notification note) {
			foreach (var adPoint in bannerPoints.Values) {
				adPoint.AppConfigRefreshed();
			}
			foreach (var adPoint in interstitialPoints.Values) {
				adPoint.AppConfigRefreshed();
			}
		}
		
		private void HandleOnApplicationPauseEvent(bool resumed) {
			foreach (var adPoint in bannerPoints.Values) {
				adPoint.HandleOnApplicationPauseEvent(resumed);
			}
			foreach (var adPoint in interstitialPoints.Values) {
				adPoint.HandleOnApplicationPauseEvent(resumed);
			}
		}

		/// <summary>
		/// Returns an banner ad point. This point can be used to request a new banner, 
		/// but you must request the banner somewhere.
		/// </summary>
		public BannerAdPoint GetBannerAdPoint( string adPointName, int maxBannerWidth, int maxBannerHeight ) {
			// Repeated calls with the same name return the first point. Later width and height
			// arguments are then ignored.
			var point = bannerPoints.Get(adPointName);
			if (point == null) {
				point = new BannerAdPoint(adPointName, maxBannerWidth, maxBannerHeight);
				bannerPoints[adPointName] = point;
			}
			return point;
		}

		/// <summary>
		/// Makes sure an interstitial is loading if possible, nothing happens otherwise.
		/// </summary>
		public void EnsureInterstitialLoading( string adPointName ) {
			// On an existing point this also asks for a new ad. It throws if the name was
			// registered as incentivized.
			GetOrCreateInterstitialAdPoint( adPointName, false );
		}
		
		/// <summary>
		/// Determines if there is an interstitial ready to show.
		/// </summary>
		public bool IsInterstitialReady(string adPointName) {
			var point = interstitialPoints.Get(adPointName);
			return point != null && point.IsInterstitialAdReady();
		}
			
		/// <summary>
		/// Shows the interstitial.
		/// </summary>
		/// <param name="forceDisplay">Forces the interstitial to show, even if there are no adapters that 
		/// support it. Rarely is this appropriate. Use with caution.</param>
		public void ShowInterstitial( string adPointName, System.Action runWhenDone, bool forceDisplay, bool skipTimer = false ) {
			var interstitialPoint = GetOrCreateInterstitialAdPoint(adPointName, false);
			var config = GetConfigForAdPoint(adPointName);
			var timeout = GetInterstitialAdTimeout(config);
			
			var now = Time.unscaledTime;
			// The later of the two timestamps governs the wait. Example with a 60 second interval:
			// a manager created at t=5 cannot show until t>65, and after a show at t=100 the next
			// timed show needs t>160.
			var lastDisplayed = Math.Max(lastInterstitialDisplayedTime, zerothInterstitialDisplayedTime);
			var timeSinceLast = now - lastDisplayed;
			if (skipTimer || timeSinceLast > timeout) {
				// Timestamps change only when the point reports a show. skipTimer shows leave them
				// untouched, so they do not delay the next timed show.
				if (interstitialPoint.ShowInterstitialAd(runWhenDone)) {
					if (!skipTimer) {
						zerothInterstitialDisplayedTime = 0;
						lastInterstitialDisplayedTime = now;
					}
					// The reload delay is this interval minus 60, with a floor of 10 seconds: 300
					// gives 240, and 60 gives 10.
					var timeoutToSet = GetInterstitialAdTimeout(config);
					// We wait a bit longer to load a new ad after showing it.  This helps ensure that all adapters 
					// get a chance to be used
					ThreadingUtil.Instance.RunLater(interstitialPoint.RequestInterstitialAd, Math.Max(timeoutToSet-60, 10));
				}
			} else {
				// While the interval has not passed, the caller's continuation runs at once
				// without an ad.
				if (runWhenDone != null) runWhenDone();
			}
		}
		
		/// <summary>
		/// Once an incentivized interstitial is loaded it will be displayed automatically.
		/// </summary>
		public void EnsureIncentivizedInterstitialLoading( string adPointName ) {
			GetOrCreateInterstitialAdPoint( adPointName, incentivized: true );
		}
				
		public InterstitialAdPointStatus GetAdPointStatus( string adPointName ) {
			var point = interstitialPoints.Get(adPointName);
			if (point == null) {
				return null;
			}
			return point.GetStatus();
		}

		/// <summary>
		/// Gets, or creates if one does not exist, the specified ad point.
		/// </summary>
		InterstitialAdPoint GetOrCreateInterstitialAdPoint( string adPointName, bool incentivized )
		{
			// A new point takes the given flag. An existing point is asked for another ad, and
			// using it with the other flag throws, since one name is either incentivized or not.
			var point = interstitialPoints.Get(adPointName);
			if (point == null) {
				point = new InterstitialAdPoint(adPointName, incentivized);
				interstitialPoints[adPointName] = point;
			} else {
				if (point.Incentivized != incentivized) {
					throw new InvalidOperationException( "Ad point "+adPointName+" earlier initialized as "+
					                                    (incentivized ? "a non-" : "an ")+"incentivized ad point "+
					                                    "is being used as "+(!incentivized ? "a non-" : "an ")+"incentivized ad point. "+
					                                    "This is not supported or allowed." );
				}
				point.RequestInterstitialAd();
			}
			return point;
		}
		
		private int GetLastBuildNumber() {
			return 995;
		}
		
		/// <summary>
		/// Reads the "app" dictionary under adPoints and the ad point name. Returns null when there
		/// is no config.
		/// </summary>
		public static Dictionary<string, object> GetConfigForAdPoint(string adPointName) {
			var config = Sauron.Instance.GetConfig(false);
			if (config != null) {
				return config.GetChildDictionary("adPoints",adPointName,"app");
			}
			return null;
		}
		
		/// <summary>
		/// The interval is in seconds, matching Time.unscaledTime. It is built from app.adInfo
		/// merged with the ad point's config, or from either alone when the other is missing.
		/// </summary>
		private int GetInterstitialAdTimeout(Dictionary<string, object> configForAdPoint) {
			var timeInterval = -1;
			var config = Sauron.Instance.GetConfig(false);
			if (config != null) {
				config = config.GetChildDictionary("app", "adInfo");
			}
			if (config == null) {
				config = configForAdPoint;
			} else {
				config = config.MergeDictionary(configForAdPoint);
			}
			if (config != null) {
					// Before any timed show, startAppTimeInterval applies; firstTimeInterval is
					// read only when GetLastBuildNumber returns 0. timeInterval is read only if
					// these leave -1.
					if (lastInterstitialDisplayedTime == 0) {
					if (GetLastBuildNumber() == 0) {
						timeInterval = config.Get("firstTimeInterval", -1);
					}
					if (timeInterval == -1) {
						timeInterval = config.Get("startAppTimeInterval", -1);
					}
				}
				if (timeInterval == -1) {
					timeInterval = config.Get("timeInterval", -1);
				}
			}
			// Missing or non-positive values end at 60. Example: no keys gives -1 and then 60, and
			// a startAppTimeInterval of 0 also gives 60 without reading timeInterval.
			if (timeInterval < 1) {
				timeInterval = 60;
			}
			return timeInterval;
		}

		
		#region  MISC

		public bool ShouldLoadSampleAds() {
			return false;
		}
		
		public bool IsAnyNetworkHandlingTouches() {
			return false;
		}

		#endregion

		/// <summary>
		/// With no callback nothing happens, not even analytics. A pending request on the same
		/// point is answered Canceled synchronously before it is replaced. A ready ad is shown now;
		/// otherwise AdDidReceiveAd shows it when one loads.
		/// </summary>
		public void LoadAndShowIncentivizedInterstitial(CurrencyType currency, string adPoint, Action<IncentivizedAdResult, AwardData> callback) {
			if (callback == null) {
				return;
			}
			RebarAnalyticsEvents.StartIncentivizedAd(currency, adPoint);
			IncentivizedAdInfo lastInfo;
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out lastInfo)) {
				lastInfo.Callback(IncentivizedAdResult.Canceled, null);
			}
			var info = new IncentivizedAdInfo();
			info.AdPointName = adPoint;
			info.Callback = callback;
			info.Displayed = false;
			incentivizedAdCallbacks[adPoint] = info;
			var point = GetOrCreateInterstitialAdPoint(adPoint, true);
			if (point.IsInterstitialAdReady()) {
				info.Displayed = true;
				point.ShowInterstitialAd(null);
			}
		}
		
		public void CancelLoadAndShowIncentivizedInterstitial(string adPoint) {
			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out info)) {
				// We can only cancel the callback if we haven't displayed it yet
				if (!info.Displayed) {
					// The entry is removed before the callback runs, so the callback can start a
					// new request for the same point.
					incentivizedAdCallbacks.Remove(adPoint);
					info.Callback(IncentivizedAdResult.Canceled, null);
				}
			}
		}

		#region  ADAPTER CALLBACK LISTENING

		internal void AdDidReceiveAd(AdPoint adPoint) {
			IncentivizedAdInfo info;
			// Only a pending request that has not been shown triggers display. Displayed blocks a
			// second show when several load events arrive.
			if (incentivizedAdCallbacks.TryGetValue(adPoint.AdPointName, out info) && !info.Displayed) {
				info.Displayed = true;
				var point = GetOrCreateInterstitialAdPoint(adPoint.AdPointName, true);
				point.ShowInterstitialAd(null);
			}
		}

		internal void AdFailedToLoadAd(AdPoint adPoint) {
			// Analytics record the miss only when an incentivized request was pending.
			if (DoIncentivizedAdCallback(adPoint.AdPointName, null, IncentivizedAdResult.ContentUnavailable)) {
				RebarAnalyticsEvents.AdNotDisplayed(adPoint, AnalyticsAdCategory.Incentivized);
			}
		}

		internal void AdDidHideModal(AdPoint adPoint) {
			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue(adPoint.AdPointName, out info)) {
				// Reports Finished only if AdDidCompleteIncentivizedAction ran for this request
				// before the ad closed; otherwise it reports Canceled.
				DoIncentivizedAdCallback(adPoint.AdPointName, null, info.Completed ? IncentivizedAdResult.Finished : IncentivizedAdResult.Canceled);
			}
		}

		internal void AdDidCompleteIncentivizedAction(AdPoint adPoint, AwardData extraReward = null) {
			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue(adPoint.AdPointName, out info)) {
				info.Completed = true;
				info.ExtraReward = extraReward;
			}
		}

		/// <summary>
		/// State of one pending incentivized request. Displayed blocks cancelling and double
		/// showing, Completed picks Finished on close, and ExtraReward is passed to the callback.
		/// </summary>
		private class IncentivizedAdInfo
		{
			public string AdPointName;
			public Action<IncentivizedAdResult, AwardData> Callback;
			public bool Displayed;
			public bool Completed;
			public AwardData ExtraReward;
		}

		/// <summary>
		/// Removes the entry first, then defers the callback through RunLater with zero delay, so a
		/// new request started inside the callback is not erased. Returns false when nothing was
		/// pending.
		/// </summary>
		private bool DoIncentivizedAdCallback(string adPoint, string adType, IncentivizedAdResult result) {
			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out info)) {
				incentivizedAdCallbacks.Remove(adPoint);
				ThreadingUtil.Instance.RunLater( () => {
					info.Callback(result, info.ExtraReward);
				
				}, 0);
				return true;
			}
			return false;
		}
		#endregion
	}
}
