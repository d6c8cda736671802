// Stand-in for the Google Mobile Ads Unity plugin's API (GoogleMobileAds.Api): no ad is available unless a test's own call makes one available; nothing calls the network.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api {
	public class AdRequest {
		AdRequest() {
		}

		public class Builder {
			public Builder AddTestDevice(string deviceId) {
				return this;
			}

			public AdRequest Build() {
				return new AdRequest();
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs {
		public string Message { get; set; }
	}

	public class Reward : EventArgs {
		public string Type { get; set; }
		public double Amount { get; set; }
	}

	/// <summary>
	/// A load fails with "No fill" unless a test made an ad available for the ad unit; a shown ad opens and
	/// closes. Events are raised at once on the caller's (main) thread.
	/// </summary>
	public class InterstitialAd {
		static readonly List<string> availableAds = new List<string>();

		readonly string adUnitId;
		bool loaded;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public InterstitialAd(string adUnitId) {
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) {
			if (!loaded && !availableAds.Remove(adUnitId)) {
				OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
				return;
			}
			loaded = true;
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		public bool IsLoaded() {
			return loaded;
		}

		public void Show() {
			if (!loaded) {
				return;
			}
			loaded = false;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}

		public void Destroy() {
			loaded = false;
		}

		/// <summary>
		/// The processor would handle an ad's in-app purchase offer, which the stand-in's ads never make. Its type
		/// is the game framework's, so it is taken as object.
		/// </summary>
		public void SetInAppPurchaseProcessor(object processor) {
		}

		// Test-only (not Google Mobile Ads API): makes one ad available to the next load of this ad unit.
		public static void TestMakeAdAvailable(string adUnitId) {
			availableAds.Add(adUnitId);
		}
	}

	/// <summary>
	/// A load fails with "No fill" unless a test made an ad available for the ad unit; a shown ad opens,
	/// rewards the reward it was made available with, and closes. Events are raised at once on the caller's
	/// (main) thread.
	/// </summary>
	public class RewardBasedVideoAd {
		static readonly List<KeyValuePair<string, Reward>> availableAds = new List<KeyValuePair<string, Reward>>();

		public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

		Reward loadedReward;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		RewardBasedVideoAd() {
		}

		public void LoadAd(AdRequest request, string adUnitId) {
			if (loadedReward == null) {
				int index = availableAds.FindIndex(e => e.Key == adUnitId);
				if (index < 0) {
					OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
					return;
				}
				loadedReward = availableAds[index].Value;
				availableAds.RemoveAt(index);
			}
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		public bool IsLoaded() {
			return loadedReward != null;
		}

		public void Show() {
			Reward reward = loadedReward;
			if (reward == null) {
				return;
			}
			loadedReward = null;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			OnAdRewarded?.Invoke(this, reward);
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}

		// Test-only (not Google Mobile Ads API): makes one ad with this reward available to the next load of this ad unit.
		public static void TestMakeAdAvailable(string adUnitId, string rewardType, double rewardAmount) {
			availableAds.Add(new KeyValuePair<string, Reward>(adUnitId, new Reward { Type = rewardType, Amount = rewardAmount }));
		}
	}
}
