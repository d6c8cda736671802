using Rebar.Saving;
using Rebar.Util;
using System;

namespace Rebar.Sauron {
	/// <summary>
	/// A full-screen ad point. It reports to the ad manager when an ad arrives, when none could be
	/// loaded, when a shown ad grants its reward and when it closes.
	/// </summary>
	public class InterstitialAdPoint : AdPoint {
		public bool Incentivized { get; private set; }

		private AdAdapter displayed;
		private Action runWhenDone;

		public InterstitialAdPoint(string adPointName, bool incentivized) : base(adPointName) {
			Incentivized = incentivized;
			NotificationCenter.DefaultCenter.AddObserver(IncentivizedActionCompleted, AdAdapter.IncentivizedActionCompletedNotification);
			NotificationCenter.DefaultCenter.AddObserver(AdapterDidHideModal, AdAdapter.AdapterDidHideModalNotification);
		}

		public bool IsInterstitialAdReady() {
			return CurrentAdapter != null && CurrentAdapter.AdReady && displayed == null;
		}

		public void RequestInterstitialAd() {
			RequestAd();
		}

		/// <summary>
		/// Returns false, after running runWhenDone at once, when no ad is ready; otherwise
		/// runWhenDone runs when the ad closes.
		/// </summary>
		public bool ShowInterstitialAd(Action runWhenDone = null) {
			if (!IsInterstitialAdReady()) {
				if (runWhenDone != null) runWhenDone();
				return false;
			}
			displayed = CurrentAdapter;
			this.runWhenDone = runWhenDone;
			((InterstitialAdAdapter)displayed).Show();
			return true;
		}

		public InterstitialAdPointStatus GetStatus() {
			return new InterstitialAdPointStatus(AdPointName, Incentivized, IsInterstitialAdReady(),
			                                     CurrentAdapter == null ? null : CurrentAdapter.Type,
			                                     LoadingAdapter == null ? null : LoadingAdapter.Type, ConfigNames(), ValidConfigNames());
		}

		protected override bool Fits(AdAdapter adapter) {
			return adapter is InterstitialAdAdapter;
		}

		protected override void AdLoaded() {
			AdManager.Instance.AdDidReceiveAd(this);
		}

		protected override void NoAdLoaded() {
			AdManager.Instance.AdFailedToLoadAd(this);
		}

		private void IncentivizedActionCompleted(Notification note) {
			if (displayed != null && note.Sender == displayed) {
				AdManager.Instance.AdDidCompleteIncentivizedAction(this, note.UserInfo.Get(AdAdapter.IncentivizedActionExtraRewardKey) as AwardData);
			}
		}

		private void AdapterDidHideModal(Notification note) {
			if (displayed != null && note.Sender == displayed) {
				displayed = null;
				AdManager.Instance.AdDidHideModal(this);
				var done = runWhenDone;
				runWhenDone = null;
				if (done != null) done();
			}
		}
	}
}
