/*
 * Loads and shows AdMob interstitials and maps the InterstitialAd events onto the AdAdapter
 * lifecycle. LoadAd creates one InterstitialAd lazily, wires its events and sends a request;
 * success and failure go to LoadedAd and FailedToLoadAd, and open, close and leave-application
 * events become modal notifications. Showing moves the ad to displayingAd and clears ad, so the
 * next load builds a new one while the shown one is destroyed on close. In-app purchases started
 * from an ad buy the matching store item.
 */
using GoogleMobileAds.Api;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rebar.Sauron
{
	public class AdMobInterstitialAdapter : InterstitialAdAdapter, ICustomInAppPurchaseProcessor
	{
		/// <summary>
		/// When set, this is used instead of the adapter as the purchase processor for ads created
		/// afterwards.
		/// </summary>
		public static ICustomInAppPurchaseProcessor InAppPurchaseProcessor { get; set; }

		private string adUnitID;

		private InterstitialAd ad;
		private InterstitialAd displayingAd;

		public AdMobInterstitialAdapter(Dictionary<string, object> config) : base(config)
		{
			ConfigureAdMobInterstitialAdapter(config);
		}

		private void ConfigureAdMobInterstitialAdapter(Dictionary<string, object> config)
		{
			adUnitID = GetConfigValue(config, "key");
			
			if(AdManager.Instance.ShouldLoadSampleAds())
			{
				adUnitID = "YOUR_SAMPLE_AD_UNIT_ID";
			}
		}

		internal override void LoadAd()
		{
			if (string.IsNullOrEmpty(adUnitID))
			{
				// Reported with dontRetry set, since every later attempt would fail the same way.
				FailedToLoadAd("No Ad Unit ID provided", true, AdLoadFailureType.MiscFail);
				return;
			}
			
			if (ad == null)
			{
				ad = new InterstitialAd(adUnitID);
				ad.OnAdLoaded += HandleAdLoaded;
				ad.OnAdFailedToLoad += HandleAdFailedToLoad;
				ad.OnAdOpening += HandleAdOpened;
				ad.OnAdClosed += HandleAdClosed;
				ad.OnAdLeavingApplication += HandleAdLeftApplication;

				ad.SetInAppPurchaseProcessor(InAppPurchaseProcessor ?? this);
			}

			AdRequest.Builder builder = new AdRequest.Builder();
			builder.AddTestDevice("YOUR_TEST_DEVICE_ID");

			ad.LoadAd(builder.Build());
		}

		public override string Type
		{
			get
			{
				return "AdMobInterstitial";
			}
		}

		protected override void ShowInterstitial()
		{
			WillShowModalView();

			if (ad != null && ad.IsLoaded())
			{
				displayingAd = ad;
				ad = null;
				displayingAd.Show();
			}
		}
		
		#region Events
		private void HandleAdLoaded(object sender, EventArgs e)
		{
			LoadedAd();
		}

		private void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
		{
			// Any message containing "fill", in any letter case, counts as NotFilled; every other
			// failure counts as MiscFail, and both stay retryable.
			if (e.Message.ToLower().IndexOf("fill") > -1)
			{
				FailedToLoadAd(e.Message, false, AdLoadFailureType.NotFilled);
			}
			else
			{
				FailedToLoadAd(e.Message, false, AdLoadFailureType.MiscFail);
			}
		}

		private void HandleAdOpened(object sender, EventArgs e)
		{
			DidShowModalView();
		}

		private void HandleAdClosed(object sender, EventArgs e)
		{
			WillHideModalView();

			if (displayingAd != null)
			{
				displayingAd.Destroy();
				displayingAd = null;
			}

			DidHideModalView();
		}

		private void HandleAdLeftApplication(object sender, EventArgs e)
		{
			// Leaving the app is reported as a full hide, posting both hide notifications;
			// displayingAd is not destroyed here.
			WillHideModalView();
			DidHideModalView();
		}
		#endregion

		public void ProcessInAppPurchase(ICustomInAppPurchase purchase)
		{
			EvaluatorVariables context = new EvaluatorVariables();
			var saveGame = AbstractSaveManager.AbstractInstance.CurrentSaveGameBase;
			saveGame.AddToContext(context);
			context["iapAd"] = 1;
			
			string sku = purchase.ProductId;
			// SingleOrDefault gives null when no purchasable item matches the product ID, which is
			// recorded as InvalidProduct; more than one match throws InvalidOperationException.
			StoreItem storeItem = ConfigurationFile.Instance.Store.SingleOrDefault(e => e.Product != null && !e.HasInvalidProduct() && e.Product.ProductId == sku && e.CanPurchase(saveGame, context));
			if (storeItem == null)
			{
				purchase.RecordResolution(PurchaseResolutionType.InvalidProduct);
				return;
			}
			
			IPurchaseResult result = storeItem.Purchase(saveGame, "iapAd", 1, context);
			result.HandlePurchaseResult(saveGame, 
			                            () => purchase.RecordResolution(PurchaseResolutionType.Success),
			                            () => purchase.RecordResolution(PurchaseResolutionType.Failure),
			                            () => purchase.RecordResolution(PurchaseResolutionType.Cancelled));
		}
	}
}
