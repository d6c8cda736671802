/*
 * Bridges Tapjoy placements into the ad adapter model. A single notifier instance subscribes to
 * Tapjoy's static placement events and reposts each one as a NotificationCenter notification whose
 * sender is the placement. It also pauses game audio while content is shown and polls the currency
 * balance after a dismissal. Each adapter creates its own placement in LoadAd and observes those
 * notifications filtered to that placement, turning them into base-class load, show, hide and
 * reward calls.
 */
using TapjoyUnity;
using Rebar.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Sauron
{
	public class TapjoyPlacementNotifier
	{
		public const string ContentDismissed = "TapjoyPlacementNotifierContentDismissed";
		public const string ContentReady = "TapjoyPlacementNotifierContentReady";
		public const string ContentShown = "TapjoyPlacementNotifierContentShown";
		public const string RequestFailed = "TapjoyPlacementNotifierRequestFailed";
		public const string ErrorKey = "error";

		public const string RequestSucceeded = "TapjoyPlacementNotifierRequestSucceeded";
		
		/// <summary>
		/// Created with the class, so the static Tapjoy event subscriptions in the private
		/// constructor are made once, when the class is first used.
		/// </summary>
		public static readonly TapjoyPlacementNotifier Instance = new TapjoyPlacementNotifier();
		private TapjoyPlacementNotifier()
		{
			TJPlacement.OnContentDismiss += HandleContentDismiss;
			TJPlacement.OnContentReady += HandleContentReady;
			TJPlacement.OnContentShow += HandleContentShow;
			TJPlacement.OnRequestFailure += HandleRequestFailure;
			TJPlacement.OnRequestSuccess += HandleRequestSuccess;
			Tapjoy.OnGetCurrencyBalanceResponse += OnGetCurrencyBalanceResponse;
		}

		/// <summary>
		/// Called by each adapter before it requests content; it opens a connection only when none
		/// is open.
		/// </summary>
		public void EnsureInitialized()
		{
			if (!Tapjoy.IsConnected)
				Tapjoy.Connect();
		}

		private void HandleContentDismiss(TJPlacement placement)
		{
			AudioListener.pause = false;
			NotificationCenter.DefaultCenter.PostNotification(ContentDismissed, placement);
			// Each dismissal starts a new balance check with a fresh retry count.
			RefreshCurrencyNow();
		}

		private void HandleContentReady(TJPlacement placement)
		{
			NotificationCenter.DefaultCenter.PostNotification(ContentReady, placement);
		}

		private void HandleContentShow(TJPlacement placement)
		{
			AudioListener.pause = true;
			NotificationCenter.DefaultCenter.PostNotification(ContentShown, placement);
		}
		
		private void HandleRequestFailure(TJPlacement placement, string error)
		{
			NotificationCenter.DefaultCenter.PostNotification(RequestFailed, placement, new Dictionary<string, object>() { { ErrorKey, error } });
		}

		private void HandleRequestSuccess(TJPlacement placement)
		{
			NotificationCenter.DefaultCenter.PostNotification(RequestSucceeded, placement);
		}
		
		/// <summary>
		/// Cancels any scheduled retry and resets the retry count before asking for the balance, so
		/// only one retry chain runs at a time.
		/// </summary>
		private void RefreshCurrencyNow()
		{
			if (refreshBalanceRunReceipt != null)
            {
                ThreadingUtil.Instance.CancelRunLater(refreshBalanceRunReceipt);
                refreshBalanceRunReceipt = null;
			}
			tries = 0;
			Tapjoy.GetCurrencyBalance();
		}

		/// <summary>
		/// A changed balance is recorded and ends the chain; an unchanged one schedules another
		/// request after the next delay. Because lastBalance starts at -1, the first response only
		/// sets the baseline. Example: with 100 already recorded, five unchanged replies retry
		/// after 3, 7, 10, 15 and 25 seconds, then stop.
		/// </summary>
		private void OnGetCurrencyBalanceResponse(string currencyName, int balance)
        {
			if (refreshBalanceRunReceipt != null)
            {
                ThreadingUtil.Instance.CancelRunLater(refreshBalanceRunReceipt);
                refreshBalanceRunReceipt = null;
            }
			if (balance != lastBalance)
            {
				lastBalance = balance;
			} else if (tries < Delays.Length) {
                refreshBalanceRunReceipt = ThreadingUtil.Instance.RunLater(Tapjoy.GetCurrencyBalance, Delays[tries++]);
            }
		}

		private readonly float[] Delays = {3f, 7f, 10f, 15f, 25f};
        private int lastBalance = -1;
        private int tries;
        private object refreshBalanceRunReceipt;
	}
	
	public class TapjoyInterstitialAdapter : InterstitialAdAdapter
	{
		internal TapjoyInterstitialAdapter(Dictionary<string, object> config, AdPoint adPoint) : base(config)
		{
			ConfigureTapjoy(config, adPoint);
		}

		TJPlacement tapjoyEvent;
		string eventName;
		bool cantDisplayAds;
		bool cantDisplayAdsBehaviorSucceed;

		void ConfigureTapjoy(Dictionary<string, object> config, AdPoint adPoint)
		{
			eventName = config.Get<string, string, object>("placement", null);
			// Defaults to true for the ad point named "offerwall" unless its settings set
			// "tapjoyOnly" explicitly.
			cantDisplayAdsBehaviorSucceed = adPoint.GetConfigDict().GetChildDictionary("settings").Get<bool, string, object>("tapjoyOnly", adPoint.AdPointName == "offerwall");
		}

		internal override void LoadAd()
		{
			if (string.IsNullOrEmpty(eventName))
			{
				FailedToLoadAd("No eventName for Tapjoy ad", true, AdLoadFailureType.AdditionalFail);
				return;
			}

			// When ads can't be displayed, loading goes on only if the succeed behavior is set;
			// RequestSucceeded then reports the load without waiting for content.
			if (cantDisplayAds && !cantDisplayAdsBehaviorSucceed)
			{
				FailedToLoadAd("Limited Advertising Enabled", true, AdLoadFailureType.MiscFail);
				return;
			}

            tapjoyEvent = TJPlacement.CreatePlacement(eventName);
			TapjoyPlacementNotifier.Instance.EnsureInitialized();

            // Observers are filtered by the new placement object, so notifications for other
            // adapters' placements are ignored.
            NotificationCenter.DefaultCenter.AddObserver(RequestSucceeded, TapjoyPlacementNotifier.RequestSucceeded, tapjoyEvent, false);
            NotificationCenter.DefaultCenter.AddObserver(RequestFailed, TapjoyPlacementNotifier.RequestFailed, tapjoyEvent, false);
            NotificationCenter.DefaultCenter.AddObserver(ContentReady, TapjoyPlacementNotifier.ContentReady, tapjoyEvent, false);
            NotificationCenter.DefaultCenter.AddObserver(ContentDidAppear, TapjoyPlacementNotifier.ContentShown, tapjoyEvent, false);
            NotificationCenter.DefaultCenter.AddObserver(ContentDidDisappear, TapjoyPlacementNotifier.ContentDismissed, tapjoyEvent, false);

			if (Tapjoy.IsConnected)
			{
				tapjoyEvent.RequestContent();	
			} else {
				FailedToLoadAd("Tapjoy not connected", false, AdLoadFailureType.AdditionalFail);
			}
		}

		public override string Type { get { return "TapjoyInterstitial"; } }

		protected override void ShowInterstitial()
		{
			WillShowModalView();
			tapjoyEvent.ShowContent();
		}

		/// <summary>
		/// A request with neither ready nor available content is reported as NotFilled; otherwise
		/// the load is reported later by ContentReady.
		/// </summary>
		void RequestSucceeded(Notification note)
		{
			if (!tapjoyEvent.IsContentReady() && !tapjoyEvent.IsContentAvailable())
				FailedToLoadAd("Tapjoy succeeded but had no content", false, AdLoadFailureType.NotFilled);
			if (cantDisplayAds)
				LoadedAd();
		}

		void RequestFailed(Notification note)
		{
			FailedToLoadAd(note.UserInfo.Get<string, string, object>(TapjoyPlacementNotifier.ErrorKey, "No error specified"), false, AdLoadFailureType.MiscFail);
		}

		void ContentReady(Notification note)
		{
			if (tapjoyEvent.IsContentReady())
			{
				LoadedAd();
			}
		}

		void ContentDidAppear(Notification note)
		{
			DidShowModalView();
			// Subscribed only while content is on screen and removed in ContentDidDisappear, so a
			// video completion credits this adapter only during its own display.
			Tapjoy.OnVideoComplete += HandleVideoAdCompleted;
		}

		void HandleVideoAdCompleted()
		{
			IncentivizedActionCompleted(null);
		}

		public void ContentDidDisappear(Notification note)
		{
			WillHideModalView();
			DidHideModalView();
			Tapjoy.OnVideoComplete -= HandleVideoAdCompleted;
		}
	}
}
