/*
 * Adapter whose LoadAd always reports an AdditionalFail failure with an "is not included" message,
 * so loading never succeeds through it, and whose ShowInterstitial does nothing. Its public
 * string-message methods map interstitial events onto base-class calls: loaded, failed, expanded
 * as a click, and dismissed as a hide.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Sauron;

namespace Rebar.Sauron
{
	public class AmazonInterstitialAdapter : InterstitialAdAdapter
	{
        public AmazonInterstitialAdapter(Dictionary<string, object> config) : base(config) {
            ConfigureAmazonInterstitialAdapter(config);
        }

        public override string Type { get { return "Amazon"; } }

        void ConfigureAmazonInterstitialAdapter(Dictionary<string, object> config) {
        }

        internal override void LoadAd () {
            FailedToLoadAd("Amazon Ads is not included", true, AdLoadFailureType.AdditionalFail);
        }

        protected override void ShowInterstitial () {
        }

        public void InterstitialAdLoaded (string message) {
            LoadedAd();
        }

        public void InterstitialFailedToLoadAd (string message) {
            // "fill" anywhere in the message, in any case, marks the failure as NotFilled; other
            // messages are MiscFail.
            if (message.ToLower().Contains("fill"))
            {
                FailedToLoadAd(message, false, AdLoadFailureType.NotFilled);
            } else {
                FailedToLoadAd(message, false, AdLoadFailureType.MiscFail);
            }

        }

        public void InterstitialAdExpanded (string message) {
            AdClicked();
        }

        public void InterstitialAdDismissed (string message) {
            WillHideModalView();
            DidHideModalView();
        }

	}
}
