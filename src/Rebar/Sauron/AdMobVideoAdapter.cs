/*
 * Wraps the Google Mobile Ads rewarded video singleton as an interstitial adapter. The constructor
 * reads the ad unit ID from config and hooks the singleton's events to handlers that turn them
 * into base-class load, show, hide and reward calls. LoadAd sends a request only while no request
 * is held in ad. A load failure or a show clears ad, so the next LoadAd requests again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using Rebar;
using Rebar.Util;
using Rebar.Sauron;
using Rebar.Saving;


namespace Rebar.Sauron
{
    public class AdMobVideoAdapter : InterstitialAdAdapter
    {
        /// <summary>
        /// Read from the "key" config entry; a null or empty value makes each LoadAd fail at once.
        /// </summary>
        string adUnitID;
        /// <summary>
        /// Set when a request is sent and cleared on failure or show, so it keeps requests from
        /// overlapping.
        /// </summary>
        GoogleMobileAds.Api.RewardBasedVideoAd ad;

        public AdMobVideoAdapter(Dictionary<string, object> config): base(config)
        {
            ConfigureAdMobVideoAdapter(config);
        }
		
        public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Interstitial; } }

        void ConfigureAdMobVideoAdapter(Dictionary<string, object> config)
        {
            RewardBasedVideoAd rewardBasedAd = null;
            adUnitID = GetConfigValue<string>(config, "key", null);

            // Get singleton reward based video ad reference.
            rewardBasedAd = RewardBasedVideoAd.Instance;
			
            // Called when the user has been rewarded
            rewardBasedAd.OnAdRewarded += HandleAdRewarded;
            // Called when an ad request has successfully loaded.
            rewardBasedAd.OnAdLoaded += HandleAdLoaded;
            // Called when an ad request failed to load.
            rewardBasedAd.OnAdFailedToLoad += HandleAdFailedToLoad;
            // Called when an ad is shown.
            rewardBasedAd.OnAdOpening += HandleAdOpened;
            // Called when the ad is closed.
            rewardBasedAd.OnAdClosed += HandleAdClosed;
            // Called when the ad click caused the user to leave the application.
            rewardBasedAd.OnAdLeavingApplication += HandleAdLeftApplication;
        }

        internal override void LoadAd()
        {
            if (String.IsNullOrEmpty(adUnitID))
            {
                FailedToLoadAd("No Ad Unit ID provided", true, AdLoadFailureType.MiscFail);
                return;
            }

            // A repeated LoadAd while a request is pending does nothing; the result arrives
            // through HandleAdLoaded or HandleAdFailedToLoad.
            if (ad == null)
            {
                ad = RewardBasedVideoAd.Instance;
                AdRequest.Builder builder = new AdRequest.Builder();
                AdRequest request = builder.Build();
                ad.LoadAd(request, adUnitID);
            }
        }


        public override string Type { get { return "AdMobVideo"; } }
		
        protected override void ShowInterstitial()
        {
            WillShowModalView();
            if (ad != null && ad.IsLoaded()) 
            { 
                ad.Show();
                ad = null; // This only works once
            }
        }

        void HandleAdLoaded (object sender, EventArgs e)
        {
            LoadedAd();
        }

        void HandleAdFailedToLoad (object sender, AdFailedToLoadEventArgs e)
        {
            // Clearing ad lets the next LoadAd send a fresh request.
            ad = null;
            // The match ignores case, so a message such as "No fill" is reported as NotFilled and
            // anything else as MiscFail.
            if (e.Message.ToLower().IndexOf("fill") > -1)
            {
                FailedToLoadAd(e.Message, false, AdLoadFailureType.NotFilled);
            } else {
                FailedToLoadAd(e.Message, false, AdLoadFailureType.MiscFail);
            }
        }

        void HandleAdOpened (object sender, EventArgs e)
        {
            DidShowModalView();
        }

        void HandleAdClosed (object sender, EventArgs e)
        {
            WillHideModalView();
            DidHideModalView();
        }

        /// <summary>
        /// Leaving the application is handled like a close, so the modal view is hidden either way.
        /// </summary>
        void HandleAdLeftApplication (object sender, EventArgs e)
        {
            WillHideModalView();
            DidHideModalView();
        }

        void HandleAdRewarded (object sender, Reward reward)
        {
            IncentivizedActionCompleted(ParseReward(reward));
        }

        /// <summary>
        /// Builds a one-entry dictionary keyed by the reward type and passes it to the shared award
        /// parser; for example, Type "coins" with Amount 5 gives {"coins": 5}. A null reward or a
        /// negative amount yields null award data.
        /// </summary>
        AwardData ParseReward(Reward reward)
        {
            if (reward == null || reward.Amount < 0)
                return null;

            Dictionary<string,object> dict = new Dictionary<string,object>() {{reward.Type, reward.Amount}};

            return AwardDataParser.Instance.ConstructFromDictionary(dict, null);
        }
    }
}
